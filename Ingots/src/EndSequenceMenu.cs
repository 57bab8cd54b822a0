/*
 * Shows a congratulation screen after a quest set, puzzle set or vault is cleared. It fills a
 * fixed set of label slots with translated text and marks in the saved progress that this ending
 * was shown. TransitionIn records the type, loads a gem set, fills the slots and slides everything
 * in. A tap anywhere saves progress, then either chains straight into the full-clear ending or
 * slides out and hands control back. The hand-back goes to finishHandler when one is set;
 * otherwise it goes to the parent menu, or to the story select menu after a vault.
 */
namespace Ingots 
{
	using System;
	
	
	public class EndSequenceMenu : Menu
	{
		
		/// <summary>
		/// The tap handler treats Vault0Clear through Vault6Clear as one range tested with &gt;=
		/// and &lt;=, so new vault values must stay contiguous between those two.
		/// </summary>
		public enum EndSequenceType
		{
			
			QuestClear,
			
			PuzzleClear,
			
			FullClear,
			
			Vault0Clear,
			
			Vault1Clear,
			
			Vault2Clear,
			
			Vault3Clear,
			
			Vault4Clear,
			
			Vault5Clear,
			
			Vault6Clear,
		}
		
		/// <summary>
		/// Invoked at most once per assignment: the tap handler calls it after the slide-out and
		/// then clears the field.
		/// </summary>
		public delegate void EndSequenceFinishedHandler();
		
		/// <summary>
		/// The number of label and image slots.
		/// </summary>
		private const int numItems = 5;
		
		private UIPage page;
		
		/// <summary>
		/// Parallel slot arrays; SetupState shows or hides each slot's label and image
		/// independently.
		/// </summary>
		private UILabel[] labels = new UILabel[numItems];
		
		private UIImage[] images = new UIImage[numItems];
		
		private UILabel tapToContinue;
		
		/// <summary>
		/// Set by TransitionIn and read by the tap handler and by WantCoinWaterfall.
		/// </summary>
		private EndSequenceMenu.EndSequenceType currentType;
		
		/// <summary>
		/// When set, this replaces the default return to a menu after the slide-out. It is cleared
		/// after use, so a later ending falls back to returnToMenu unless a new handler is
		/// assigned.
		/// </summary>
		public EndSequenceMenu.EndSequenceFinishedHandler finishHandler;

		public EndSequenceMenu(PSSCommon.EntityWorld forWorld, Menu parentMenu) : 
				base(forWorld, parentMenu)
		{
			this.page = new UIPage();
			UIContainerFree topLevel = new UIContainerFree(page);
			topLevel.autoFillScale = new Sce.PlayStation.Core.Vector2(1f, 1f);
			topLevel.positionInContainer = new Sce.PlayStation.Core.Vector2(0.5f, 0.5f);
			// Keeps the inner container at the background texture's width-to-height ratio.
			topLevel.autoFillAspect = ((float)Ingots.Assets.Common.EndSequenceBackground.Width / (float)Ingots.Assets.Common.EndSequenceBackground.Height);
			UIImage background = new UIImage(page, Ingots.Assets.Common.EndSequenceBackground);
			background.autoFill = true;
			background.RenderSortKey = -10f;
			// A button with no textures or text, stretched over the whole page, turns a tap
			// anywhere into the continue action.
			UIButton fullscreenButton = new UIButton(page, null, null, null, "");
			fullscreenButton.autoFill = true;
			UIContainerVertical content = new UIContainerVertical(topLevel);
			content.autoFillScale = new Sce.PlayStation.Core.Vector2(0.9f, 0.7f);
			content.positionInContainer = new Sce.PlayStation.Core.Vector2(0.5f, 0.6f);
			content.centreItems = true;
			content.spaceEvenly = false;
			// Labels and images are created alternately, so the column stacks label 0, image 0,
			// label 1 and so on, with the continue prompt last.
			for (int i = 0; i < numItems; i++)
			{
				this.labels[i] = new UILabel(content, Ingots.Assets.Common.TitleFont, "");
				this.labels[i].visible = false;
				this.labels[i].fontScale = 0.75f;
				this.labels[i].RenderSortKey = -15f;
				this.images[i] = new UIImage(content, null);
				this.images[i].visible = false;
				this.images[i].RenderSortKey = -12f;
			}
			this.tapToContinue = new UILabel(content, Ingots.Assets.Common.TitleFont, "%TAP_TO_CONTINUE%");
			this.tapToContinue.padding = new Sce.PlayStation.Core.Vector4(0f, 8f, 0f, 0f);
			this.tapToContinue.RenderSortKey = -20f;
			this.page.DoLayoutFullscreen();
			this.page.SetVisibleRecursively(false);
			this.page.AddAllToWorld(this.world);
			// Wrapping is set only after DoLayoutFullscreen, because the column's width is known
			// only then; a 600-unit column wraps text at 568.
			for (int i = 0; i < numItems; i++)
			{
				this.labels[i].wordWrap = true;
				this.labels[i].wrapWidth = content.size.X - 32f;
			}
			fullscreenButton.activated += delegate(object sender, System.EventArgs e)
			{
				Ingots.Assets.Common.MenuTap.PlayOneShot();
				// Saving here writes the shown-ending flag that SetupState set when this screen
				// appeared.
				GameState.SaveGameData();
				bool showFullClearNext = false;
				// The full-clear ending is chained only after a vault ending, only if it has not
				// been shown before, and only when every quest and bonus stage is clear.
				if (this.currentType >= EndSequenceMenu.EndSequenceType.Vault0Clear &&
				    this.currentType <= EndSequenceMenu.EndSequenceType.Vault6Clear &&
				    !GameState.Current.shownQuestFullEnding &&
				    GameState.Current.AreAllQuestStagesClear() &&
				    GameState.Current.AreAllBonusStagesClear())
				{
					showFullClearNext = true;
				}
				
				Menu returnToMenu = this.parent;
				// Vault endings return to the story select menu when the active scene is a
				// MenuScene; every other type returns to the parent.
				if (this.currentType >= EndSequenceMenu.EndSequenceType.Vault0Clear &&
				    this.currentType <= EndSequenceMenu.EndSequenceType.Vault6Clear)
				{
					MenuScene scene = PSSCommon.HSScene.GetActiveScene() as MenuScene;
					if (scene != null)
					{
						returnToMenu = scene.mainMenu.storySelectMenu;
					}
				}
				
				if (showFullClearNext)
				{
					// Chaining slides out without calling TransitionInCommon, then reopens this
					// screen as FullClear with the default gem set. The next tap sees FullClear,
					// which is outside the vault range, and returns to the parent.
					TransitionOut(false, false);
					this.page.AnimationComplete += delegate (object sender2, EventArgs e2)
					{
						TransitionIn(EndSequenceMenu.EndSequenceType.FullClear, null);
					};
				}
				else
				{
					// The second argument is true only when returning to the parent, and it is
					// passed through to the menu scene's TransitionInCommon.
					TransitionOut(true, returnToMenu == this.parent);
					this.page.AnimationComplete += delegate (object sender2, EventArgs e2)
					{
						if (this.finishHandler != null)
						{
							this.finishHandler.Invoke();
							this.finishHandler = null;
						}
						else
						{
							returnToMenu.TransitionIn();
						}
					};
				}
			};
		}
		
		private void SetupState(EndSequenceType type)
		{
			// Every slot starts null; each case fills only the texts it needs, and the loop below
			// hides the rest.
			PSSCommon.HSTexture[] newImages = new PSSCommon.HSTexture[numItems];
			string[] newTexts = new string[numItems];
			
			switch (type)
			{
			case EndSequenceType.QuestClear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS_QUEST%");
				newTexts[2] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS_THANKS%");
				// Flags are set in memory here and written to storage only when the screen is
				// tapped.
				GameState.Current.shownQuestEnding = true;
				break;
			case EndSequenceType.PuzzleClear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS_PUZZLE%");
				newTexts[2] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS_THANKS%");
				GameState.Current.shownPuzzleEnding = true;
				break;
			case EndSequenceType.FullClear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS_QUEST_FULL%");
				newTexts[2] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS_THANKS%");
				GameState.Current.shownQuestFullEnding = true;
				break;
			case EndSequenceType.Vault0Clear:
				// Only this case puts an empty string rather than the congratulations text in slot
				// 0.
				newTexts[0] = "";
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%BONUS_VAULT_CLEAR_TORONTO%");
				GameState.Current.shownBonusVaultEnding[0] = true;
				break;
			case EndSequenceType.Vault1Clear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%BONUS_VAULT_CLEAR_HM%");
				GameState.Current.shownBonusVaultEnding[1] = true;
				break;
			case EndSequenceType.Vault2Clear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%BONUS_VAULT_CLEAR_CLEVELAND%");
				GameState.Current.shownBonusVaultEnding[2] = true;
				break;
			case EndSequenceType.Vault3Clear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%BONUS_VAULT_CLEAR_SWISS%");
				GameState.Current.shownBonusVaultEnding[3] = true;
				break;
			case EndSequenceType.Vault4Clear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%BONUS_VAULT_CLEAR_NEW_YORK%");
				GameState.Current.shownBonusVaultEnding[4] = true;
				break;
			case EndSequenceType.Vault5Clear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%BONUS_VAULT_CLEAR_DIAMOND%");
				GameState.Current.shownBonusVaultEnding[5] = true;
				break;
			case EndSequenceType.Vault6Clear:
				newTexts[0] = PSSCommon.LocalisationManager.Translate("%CONGRATULATIONS%");
				newTexts[1] = PSSCommon.LocalisationManager.Translate("%BONUS_VAULT_CLEAR_ENGLAND%");
				GameState.Current.shownBonusVaultEnding[6] = true;
				break;
			}
			
			for (int i = 0; i < numItems; i++)
			{
				// A non-null text, even an empty one, keeps its label visible; a null text blanks
				// the label and hides it.
				if (newTexts[i] != null)
				{
					this.labels[i].text = newTexts[i];
					this.labels[i].visible = true;
				}
				else
				{
					this.labels[i].text = "";
					this.labels[i].visible = false;
				}
				if (newImages[i] != null)
				{
					this.images[i].texture = newImages[i];
					this.images[i].visible = true;
				}
				else
				{
					this.images[i].texture = null;
					this.images[i].visible = false;
				}
			}
			
			// Layout is redone because label texts and visibility have changed.
			page.DoLayoutFullscreen();
		}
		
		public override void TransitionIn()
		{
			// The parameterless form shows the quest ending with the default gem set.
			this.TransitionIn(EndSequenceMenu.EndSequenceType.QuestClear, null);
		}
		
		public void TransitionIn(EndSequenceType type, GameScene.GameParameters forGameParams)
		{
			// Recorded first, so a tap during the slide-in already sees the new type.
			this.currentType = type;
			// Shown before SetupState runs, so SetupState's per-slot hiding is not undone by this
			// recursive show.
			page.SetVisibleRecursively(true);
			if (forGameParams != null)
			{
				GameScene.LoadGemSet(forGameParams);
			}
			else
			{
				// Without parameters, the gem set for the ScoreAttack game type at stage 0 is
				// loaded.
				GameScene.LoadGemSet(new GameScene.GameParameters()
				        {
					gameType = GameScene.GameType.ScoreAttack,
					StageIndex = 0,
				});
			}
			SetupState(type);
			float animationTime = 0.5f;
			System.Collections.Generic.List<UIActor> list = new System.Collections.Generic.List<UIActor>();
			this.page.GetListOfNonContainers(list);
			// Every actor without an animation slides up from the bottom edge, then
			// StaggerAnimations offsets them.
			foreach (Ingots.UIActor actor in list)
			{
				if (actor.animation == null)
				{
					actor.animation = Ingots.UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(actor, Ingots.UIAnimationMoveCurve.ScreenEdge.Bottom, animationTime);
				}
			}
			StaggerAnimations(this.page, 0.5f, false);
		}
		
		public override void TransitionOut()
		{
			this.TransitionOut(true, true);
		}
		
		/// <summary>
		/// goingBackToMenu decides whether the menu scene's TransitionInCommon runs after the page
		/// hides; goingBackToMainMenu is passed through to it.
		/// </summary>
		public void TransitionOut(bool goingBackToMenu, bool goingBackToMainMenu)
		{
			float animationTime = 0.5f;
			System.Collections.Generic.List<UIActor> list = new System.Collections.Generic.List<UIActor>();
			this.page.GetListOfNonContainers(list);
			foreach (UIActor actor in list)
			{
				if (actor.animation == null)
				{
					// Leaves through the top edge, opposite the bottom edge used on entry.
					actor.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(actor, UIAnimationMoveCurve.ScreenEdge.Top, animationTime);
				}
			}
			StaggerAnimations(this.page, 0.5f, false);
			page.AnimationComplete += delegate(object sender, EventArgs e)
			{
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
				if (goingBackToMenu)
				{
					MenuScene scene = PSSCommon.HSScene.GetActiveScene() as MenuScene;
					if (scene != null)
					{
						scene.TransitionInCommon(goingBackToMainMenu);
					}
				}
			};
		}
		
		public bool IsVisible()
		{
			return page.visible;
		}
		
		/// <summary>
		/// True only while the page is visible and the ending is a quest, puzzle or full-clear
		/// ending; vault endings never request it.
		/// </summary>
		public bool WantCoinWaterfall()
		{
			if (!IsVisible())
			{
				return false;
			}
			return currentType == EndSequenceType.FullClear ||
				currentType == EndSequenceType.QuestClear ||
					currentType == EndSequenceType.PuzzleClear;
		}
	}
}
