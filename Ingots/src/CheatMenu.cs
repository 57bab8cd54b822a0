/*
 * Builds a debug menu whose buttons either act on the running game scene or rewrite and save
 * stored progress. The inGame flag picks between these two button sets once, at construction. The
 * page is laid out and added to the world hidden. TransitionIn slides its actors in and shows the
 * page; TransitionOut slides them off and hides the page when it reports its animation complete.
 * The back button links the two: it starts this menu's slide-out, can also call the menu scene's
 * TransitionOutCommon, and slides the parent menu back in when the slide-out ends.
 */
namespace Ingots 
{
	using System;
	
	
	public class CheatMenu : Menu
	{
		
		/// <summary>
		/// Root of every widget this menu creates; layout, visibility and slide animations are all
		/// driven through it.
		/// </summary>
		private UIPage page;
		
		/// <summary>
		/// Kept as a field because both transitions give it a bottom-edge slide, while every other
		/// actor slides from the right.
		/// </summary>
		private UIIngotsButton backButton;
		
		/// <summary>
		/// inGame is read only here, so the button set cannot change later; a menu for the other
		/// context needs a new instance.
		/// </summary>
		public CheatMenu(PSSCommon.EntityWorld forWorld, Menu parentMenu, bool inGame) : 
				base(forWorld, parentMenu)
		{
			page = new UIPage();
			UIContainerVertical content = new UIContainerVertical(page);
			content.autoFillScale = new Sce.PlayStation.Core.Vector2(1f, 0.5f);
			content.positionInContainer = new Sce.PlayStation.Core.Vector2(0.5f, 0.55f);
			// Buttons are stacked at their own heights rather than spread out, each with 4 units
			// of padding above and below.
			content.spaceEvenly = false;
			content.centreItems = true;
			content.itemPadding = new Sce.PlayStation.Core.Vector4(0f, 4f, 0f, 4f);
			if (inGame)
			{
				UIIngotsButton button_ClearGrid = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Clear grid");
				button_ClearGrid.activated += delegate(object sender, System.EventArgs e) {
					// The cast relies on a GameScene being active whenever the menu was built with
					// inGame true; a null active scene is skipped rather than acted on.
					Ingots.GameScene gameScene = (Ingots.GameScene)PSSCommon.HSScene.GetActiveScene();
					if (gameScene != null)
					{
						gameScene.CheatClearGrid();
					}
				};
				UIIngotsButton button_PrimaryOK = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Primary OK");
				button_PrimaryOK.activated += delegate(object sender, System.EventArgs e) {
					Ingots.GameScene gameScene = (Ingots.GameScene)PSSCommon.HSScene.GetActiveScene();
					if (gameScene != null)
					{
						gameScene.CheatPrimaryTargetOK();
					}
				};
				UIIngotsButton button_SecondaryOK = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Secondary OK");
				button_SecondaryOK.activated += delegate(object sender, System.EventArgs e) {
					Ingots.GameScene gameScene = (Ingots.GameScene)PSSCommon.HSScene.GetActiveScene();
					if (gameScene != null)
					{
						gameScene.CheatSecondaryTargetOK();
					}
				};
				UIIngotsButton button_PrimaryFail = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Primary Fail");
				button_PrimaryFail.activated += delegate(object sender, System.EventArgs e) {
					Ingots.GameScene gameScene = (Ingots.GameScene)PSSCommon.HSScene.GetActiveScene();
					if (gameScene != null)
					{
						gameScene.CheatPrimaryTargetFail();
					}
				};
				UIIngotsButton button_SecondaryFail = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Secondary Fail");
				button_SecondaryFail.activated += delegate(object sender, System.EventArgs e) {
					Ingots.GameScene gameScene = (Ingots.GameScene)PSSCommon.HSScene.GetActiveScene();
					if (gameScene != null)
					{
						gameScene.CheatSecondaryTargetFail();
					}
				};
			}
			else
			{
				UIIngotsButton button_ResetSave = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Reset save");
				button_ResetSave.activated += delegate(object sender, System.EventArgs e) {
					// Replaces the whole progress record with a new GameData and writes it at
					// once. Every cheat in this branch saves immediately rather than waiting for a
					// later save.
					GameState.Current = new GameData();
					GameState.SaveGameData();
				};
				UIIngotsButton button_UnlockAll = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Unlock all");
				button_UnlockAll.activated += delegate(object sender, System.EventArgs e) {
					// Only unlock states change here; cleared objectives are left as they were,
					// unlike the clear buttons below.
					for (int i = 0; i < Settings.NumStoryStages; i++)
					{
						GameState.Current.storyStage[i].unlockState = GameData.StageUnlockState.Unlocked;
					}
					for (int i = 0; i < Settings.NumPuzzleStages; i++)
					{
						GameState.Current.puzzleStage[i].unlockState = GameData.StageUnlockState.Unlocked;
					}
					GameState.SaveGameData();
				};
				UIIngotsButton button_ClearQuests = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Clear quests");
				button_ClearQuests.activated += delegate(object sender, System.EventArgs e) {
					// This button handles stages 0 to 29, and the bonus button handles 30 up to
					// NumStoryStages, so together they cover every story stage. Each stage touched
					// is also unlocked so it stays reachable.
					for (int i = 0; i < 30; i++)
					{
						GameState.Current.storyStage[i].unlockState = GameData.StageUnlockState.Unlocked;
						GameState.Current.storyStage[i].primaryObjectiveCleared = true;
						GameState.Current.storyStage[i].secondaryObjectiveCleared = true;
					}
					GameState.SaveGameData();
				};
				UIIngotsButton button_ClearQuestBonuses = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Clear bonus quests");
				button_ClearQuestBonuses.activated += delegate(object sender, System.EventArgs e) {
					for (int i = 30; i < Settings.NumStoryStages; i++)
					{
						GameState.Current.storyStage[i].unlockState = GameData.StageUnlockState.Unlocked;
						GameState.Current.storyStage[i].primaryObjectiveCleared = true;
						GameState.Current.storyStage[i].secondaryObjectiveCleared = true;
					}
					GameState.SaveGameData();
				};
				UIIngotsButton button_ClearPuzzles = new UIIngotsButton(content, Ingots.Assets.Common.ButtonTexture, Ingots.Assets.Common.ButtonPushedTexture, Ingots.Assets.Common.TitleFont, "Clear puzzles");
				button_ClearPuzzles.activated += delegate(object sender, System.EventArgs e) {
					// Marks every puzzle stage unlocked, with both objectives cleared.
					for (int i = 0; i < Settings.NumPuzzleStages; i++)
					{
						GameState.Current.puzzleStage[i].unlockState = GameData.StageUnlockState.Unlocked;
						GameState.Current.puzzleStage[i].primaryObjectiveCleared = true;
						GameState.Current.puzzleStage[i].secondaryObjectiveCleared = true;
					}
					GameState.SaveGameData();
				};
			}
			// Added to the page rather than the column, so it sits bottom-centre outside the
			// button stack, with 8 units of padding below.
			backButton = new UIIngotsButton(page, Ingots.Assets.Common.StageButtonTexture, Ingots.Assets.Common.StageButtonPushedTexture, Ingots.Assets.Common.BackButtonIcon);
			backButton.positionInContainer = new Sce.PlayStation.Core.Vector2(0.5f, 1f);
			backButton.padding = new Sce.PlayStation.Core.Vector4(0f, 0f, 0f, 8f);
			backButton.glowTexture = Ingots.Assets.Common.StageButtonGlowTexture;
			backButton.activated += delegate (object sender, EventArgs e)
			{
				Ingots.Assets.Common.MenuTap.PlayOneShot();
				// Starts this menu's slide-out first; the parent is brought back only once the
				// page reports that animation finished.
				TransitionOut();
				// With this setting on, the menu scene's shared elements are transitioned out too,
				// but only when the active scene really is a MenuScene.
				if (Ingots.Settings.OptionsMenuHasNoLogo)
				{
					MenuScene scene = PSSCommon.HSScene.GetActiveScene() as MenuScene;
					if (scene != null)
					{
						scene.TransitionOutCommon();
					}
				}
				// The page runs this once when its slide-out ends, and the button takes no taps
				// while it animates, so each visit adds one handler.
				page.AnimationComplete += delegate(object sender2, EventArgs e2)
				{
					// parent is the menu passed to the constructor, so the back button always
					// returns there.
					parent.TransitionIn();
				};
			};
			// Layout runs once, after every button exists; the page then stays hidden until
			// TransitionIn.
			page.DoLayoutFullscreen();
			page.SetVisibleRecursively(false);
			page.AddAllToWorld(this.world);
		}
		
		public override void TransitionIn()
		{
			Ingots.Assets.Common.FE_threegoldbars_in.PlayOneShot(false);
			float animationTime = 0.5f;
			// The back button gets its bottom-edge curve first. The loop below only fills actors
			// whose animation is null, so it skips the back button and gives every other actor a
			// right-edge slide of the same half second.
			this.backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, animationTime);
			System.Collections.Generic.List<UIActor> list = new System.Collections.Generic.List<UIActor>();
			this.page.GetListOfNonContainers(list);
			foreach (UIActor actor in list)
			{
				if (actor.animation == null)
				{
					actor.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(actor, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				}
			}
			// Shown only after all curves are assigned.
			this.page.SetVisibleRecursively(true);
		}
		
		public override void TransitionOut()
		{
			Ingots.Assets.Common.FE_Goldbar_buttonpress.PlayOneShot(false);
			float animationTime = 0.5f;
			// An animation still set on an actor is kept; only actors without one get the
			// off-screen curve.
			if (this.backButton.animation == null)
			{
				this.backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(this.backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, animationTime);
			}
			System.Collections.Generic.List<UIActor> list = new System.Collections.Generic.List<UIActor>();
			this.page.GetListOfNonContainers(list);
			foreach (UIActor actor in list)
			{
				if (actor.animation == null)
				{
					actor.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(actor, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				}
			}
			// When the slide-out ends, animations are dropped, pressed states reset and the page
			// hidden. The next TransitionIn therefore starts from null animations and unpressed
			// buttons.
			page.AnimationComplete += delegate(object sender, EventArgs e)
			{
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}
	}
}
