/*
 * Builds a grid of 30 puzzle stage buttons in three difficulty groups of two rows of five, each
 * paired with a new-stage indicator at the same position. Stage keys are stored in userData as
 * 1000 plus the zero-based stage number. On every TransitionIn, UpdateState uses that key to read
 * GameState and show, disable, recolour and animate the buttons. A stage button slides the page
 * out and, when AnimationComplete fires, starts a puzzle game with the same 1000-based index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using PSSCommon;
namespace Ingots
{
	// Selecting a puzzle stage to play
	public class PuzzleSelectMenu : GameLauncherMenu
	{
		UIPage page;
		UIIngotsButton backButton;
		
		/// <summary>
		/// Filled in grid order from stage 0, and UpdateState's stagger delays follow this order.
		/// </summary>
		List<UIIngotsButton> buttons = new List<UIIngotsButton>();
		List<UIGlowingImage> newStageIndicators = new List<UIGlowingImage>();

		public PuzzleSelectMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu)
		{
			page = new UIPage();
			
			// The page title is only added on displays at least 960 tall.
			if (DisplayManager.MainDisplayHeight >= 960) {
				var title = new UILabel(page, Assets.Common.TitleFont, "%PUZZLE_PUZZLES%");
				title.positionInContainer = new Vector2(0.5f, 0.15f);
				title.RenderSortKey = -50.0f;
			}
			
			var groupVert = new UIContainerVertical(page);
			groupVert.autoFillScale = new Vector2(1.0f, 0.5f);
			groupVert.positionInContainer = new Vector2(0.5f, 0.5f);
			groupVert.spaceEvenly = false;
			groupVert.centreItems = true;
			groupVert.itemPadding = new Vector4(0.0f, 2.0f, 0.0f, 2.0f);
			
			float buttonScale = 0.75f;
			
			for(int levelGroup = 0; levelGroup < 3; levelGroup++)
			{
				string levelName = "";
				switch(levelGroup)
				{
					case 0: levelName = "%PUZZLE_EASY%"; break;
					case 1: levelName = "%PUZZLE_MEDIUM%"; break;
					case 2: levelName = "%PUZZLE_HARD%"; break;
				}
				
				var title = new UILabel(groupVert, Assets.Common.TitleFont, levelName);
				title.RenderSortKey = -45.0f;
				
				for(int horizRow = 0; horizRow < 2; horizRow++)
				{
					var horiz = new UIContainerFree(groupVert);
					horiz.autoFill = false;
					horiz.sizeToFitContent = false;
					
					float maxSize = 0.0f;
					
					for(int levelNum = 0; levelNum < 5; levelNum++)
					{
						// Example: group 1 (medium), row 1, column 2 gives 10 + 5 + 2 = 17,
						// labelled "18", with userData 1017.
						int stage = levelGroup * 10 + horizRow * 5 + levelNum;
					
						var button = new UIIngotsButton(horiz, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.TitleFont, ""+(stage+1));
						// Columns sit at x = 0.1, 0.3, 0.5, 0.7 and 0.9, which centres five
						// buttons across the row.
						button.positionInContainer = new Vector2((float)levelNum / 5.0f + 0.1f, 0.5f);
						button.disabledBackground = Assets.Common.StageButtonDisabledTexture;
						button.userData = 1000 + stage;
						button.noTextWhenDisabled = true;
						button.glowTexture = Assets.Common.StageButtonGlowTexture;
						button.backgroundScale = buttonScale;
						button.iconScale = buttonScale;
						button.fontScale = buttonScale;
						
						// Tracks the tallest button content in the row, which sets the row
						// container's height below.
						maxSize = Math.Max(maxSize, button.CalculateContentSize().Y);
						
						// stage is declared inside the loop body, so each handler captures its own
						// value instead of the last one.
						button.activated += delegate(object sender, EventArgs e) {
							Assets.Common.MenuTap.PlayOneShot();
							TransitionOut();
							page.AnimationComplete += delegate {
								gameParams = new GameScene.GameParameters();
								gameParams.StageIndex = 1000 + stage;
								gameParams.gameType = GameScene.GameType.Puzzle;
								StartGame();
							};
						};
						
						buttons.Add(button);
						
						// New stage indicator
						var newIndicator = new UIGlowingImage(horiz, Assets.Common.NewPuzzleStageIndicator);
						newIndicator.positionInContainer = button.positionInContainer;
						newIndicator.scale = buttonScale * 0.8f;
						newIndicator.userData = 1000 + stage;
						// The small per-stage subtraction gives each indicator its own sort key;
						// stage 17 gets -20.17.
						newIndicator.RenderSortKey = -20.0f - ((float)stage * 0.01f);
						newStageIndicators.Add(newIndicator);
					}
					
					// The free container does not size itself, so each row is set to the display
					// width and to 8 more than its tallest button.
					horiz.size = new Vector2(DisplayManager.MainDisplayWidth, maxSize + 8.0f);
				}
			}
			
			backButton = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.BackButtonIcon);
			backButton.positionInContainer = new Vector2(0.5f, 1.0f);
			backButton.padding = new Vector4(0.0f, 0.0f, 0.0f, 8.0f);
			backButton.glowTexture = Assets.Common.StageButtonGlowTexture;

			backButton.activated += delegate(object sender, EventArgs e) {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					parent.TransitionIn();
				};
			};
			
			page.DoLayoutFullscreen();
			page.SetVisibleRecursively(false);
			page.AddAllToWorld(world);
		}
		
		/// <summary>
		/// Compares each stage's current state with the state last shown. Each difference is queued
		/// on the button's StateChangeAnimTrigger, and the last-shown fields are updated and saved,
		/// so each change is animated once.
		/// </summary>
		void UpdateState()
		{
			int staggerCount = 0;
			bool saveState = false;
			
			foreach(var but in buttons)
			{
				int stage = (int)but.userData;
				var data = GameState.Current.GetStage(stage);
				// A stage with no data has its button hidden.
				if (data != null)
				{
					but.visible = true;
					
					bool makeAnim = false;
					
					// The button shows the last displayed lock state until the change animation
					// triggers.
					but.disabled = data.lastDisplayedUnlockState == GameData.StageUnlockState.Locked;
					if (data.lastDisplayedUnlockState != data.unlockState)
					{
						var actualButton = but;
						but.StateChangeAnimTrigger += delegate {
							actualButton.disabled = data.unlockState == GameData.StageUnlockState.Locked;
						};
						data.lastDisplayedUnlockState = data.unlockState;
						saveState = true;
						makeAnim = true;
					}
					
					if (data.lastDisplayedClearedState) {
						but.background = Assets.Common.StageButtonClearedTexture;
					} else {
						but.background = Assets.Common.StageButtonTexture;
					}
					
					// Cleared state follows the same pattern: show the last-shown background now
					// and swap it when the trigger fires.
					if (data.IsCleared() != data.lastDisplayedClearedState)
					{
						var actualButton = but;
						but.StateChangeAnimTrigger += delegate {
							if (data.IsCleared()) {
								actualButton.background = Assets.Common.StageButtonClearedTexture;
							} else {
								actualButton.background = Assets.Common.StageButtonTexture;
							}
						};
						makeAnim = true;
						data.lastDisplayedClearedState = data.IsCleared();
						saveState = true;
					}
					
					if (makeAnim)
					{
						but.stateChangeAnimLength = 0.5f;
						but.stateChangeAnimTime = but.stateChangeAnimLength;
						// Each changed button waits 0.1 s longer than the changed button before
						// it, so the third changed button waits 0.2 s; unchanged buttons do not
						// advance the count.
						but.stateChangeAnimDelay = (float)staggerCount * 0.1f;
						staggerCount++;
					}
				} else {
					but.visible = false;
				}
			}
			
			// Game data is saved only when at least one last-shown field changed.
			if(saveState)
				GameState.SaveGameData();
			
			foreach (var newInd in newStageIndicators)
			{
				int stage = (int)newInd.userData;
				var data = GameState.Current.GetStage(stage);
				if (data != null) {
					switch(data.unlockState)
					{
						case GameData.StageUnlockState.Locked:
							newInd.visible = false;
							break;
						
						case GameData.StageUnlockState.NewlyUnlocked:
						case GameData.StageUnlockState.Unlocked:
							// The indicator shows on any unlocked stage not yet cleared, judged by
							// current state rather than last-shown state.
							newInd.visible = !data.IsCleared();
							break;
					}
				} else {
					newInd.visible = false;
				}
			}
		}
		
		public override void TransitionIn()
		{
			Assets.Common.FE_threegoldbars_in.PlayOneShot();
			float length = 0.5f;
			
			// Set before the loop so its null check leaves the back button sliding in from the
			// bottom while every other item comes from the right.
			backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, length);
			var allActors = new List<UIActor>();
			page.GetListOfNonContainers(allActors);
			
			foreach (var act in allActors)
			{
				if (act.animation == null)
					act.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(act, UIAnimationMoveCurve.ScreenEdge.Right, length);
			}
			
			StaggerAnimations(page, 0.5f, false);
			page.SetVisibleRecursively(true);

			// Called after SetVisibleRecursively(true) so its per-button and per-indicator
			// visibility choices are not overwritten.
			UpdateState();
		}
		
		/// <summary>
		/// Exit animations mirror TransitionIn, and items that already have an animation keep it.
		/// </summary>
		public override void TransitionOut()
		{
			Assets.Common.FE_Goldbar_buttonpress.PlayOneShot();
			float length = 0.5f;
			
			// Animate out to the edge of the page
			if (backButton.animation == null)
				backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, length);
			
			var allActors = new List<UIActor>();
			page.GetListOfNonContainers(allActors);
			
			foreach (var act in allActors)
			{
				if (act.animation == null)
					act.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(act, UIAnimationMoveCurve.ScreenEdge.Right, length);
			}
			
			StaggerAnimations(page, 0.5f, false);
			
			page.AnimationComplete += delegate(object sender, EventArgs e) {
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}
		
		public bool IsVisible()
		{
			return page.visible;
		}
	}
}
