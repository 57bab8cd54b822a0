/*
 * Shows a framed tutorial panel of up to five text or image rows plus a continue button, with the
 * rows filled for each TutorialType by SetupState. TransitionIn makes sure a GameScene is
 * available for the background, loading a gem set if another scene is active. It then fills the
 * rows and slides every non-container actor in from the right. TransitionOut slides them back out,
 * hides the page, and may restore the menu scene's logo. Continuing calls finishHandler once and
 * clears it, or returns to the parent menu when no handler is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PSSCommon;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace Ingots {
	public class TutorialMenu : Menu {

		public delegate void TutorialFinishedHandler();

		/// <summary>
		/// StageTutorial0 to StageTutorial15 must stay consecutive, because SetupState gets the
		/// stage number by subtracting StageTutorial0.
		/// </summary>
		public enum TutorialType {
			GamePlay,
			QuestMode,
			PuzzleMode,

			Magnets,
			Bombs,
			PhilosophersStone,
			Hallmarks,
			BonusObjective,
			BonusVault,

			StageTutorial0,
			StageTutorial1,
			StageTutorial2,
			StageTutorial3,
			StageTutorial4,
			StageTutorial5,
			StageTutorial6,
			StageTutorial7,
			StageTutorial8,
			StageTutorial9,
			StageTutorial10,
			StageTutorial11,
			StageTutorial12,
			StageTutorial13,
			StageTutorial14,
			StageTutorial15,

			SellScreen
		}
		/// <summary>
		/// Number of rows; each row is one label followed by one image in the vertical container.
		/// </summary>
		const int numItems = 5;

		UIPage page;

		/// <summary>
		/// Added in pairs, so the container order is label0, image0, label1, image1 and so on.
		/// </summary>
		UILabel[] labels = new UILabel[numItems];
		UIImage[] images = new UIImage[numItems];
		UIIngotsButton tapToContinue;

		public bool FromTutorials = false;
		public TutorialFinishedHandler finishHandler = null;

		public TutorialMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu) {

			page = new UIPage();

			// Fills the page while keeping the tutorial frame's width-to-height ratio, so the
			// content lines up with the frame drawn behind it.
			var topLevel = new UIContainerFree(page) {
				autoFillScale = new Vector2(1f, 1f),
				positionInContainer = new Vector2(0.5f, 0.5f),
				autoFillAspect = (float)Assets.Common.TutorialFrame.Width / (float)Assets.Common.TutorialFrame.Height,
			};
			var background = new UIImage(page, Assets.Common.TutorialFrame) {
				autoFill = true,
				RenderSortKey = -10f,
			};
			var mainContainer = new UIContainerVertical(topLevel) {
				autoFillScale = new Vector2(0.9f, 0.9f),
				positionInContainer = new Vector2(0.5f, 0.5f),
				centreItems = true,
				spaceEvenly = false,
			};
			for(int i = 0;i < numItems;i++) {
				labels[i] = new UILabel(mainContainer, Assets.Common.TitleFont, "") {
					visible = false,
					fontScale = 0.75f,
					RenderSortKey = -15f
				};
				images[i] = new UIImage(mainContainer, null) {
					visible = false,
					RenderSortKey = -12f
				};
			}
			// Icon is drawn at 0.75 scale on displays narrower than 500 pixels.
			tapToContinue = new UIIngotsButton(mainContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%CONTINUE%") {
				padding = new Vector4(0f, 16f, 0f, 0f),
				RenderSortKey = -20f,
				iconScale = (DisplayManager.MainDisplayWidth < 500) ? 0.75f : 1f,
			};
			
			page.DoLayoutFullscreen();
			
			page.SetVisibleRecursively(false);
			
			page.AddAllToWorld(world);

			// Set after DoLayoutFullscreen so mainContainer.size holds its laid-out width; a
			// 600-wide container, for example, wraps text at 568.
			for(int i = 0;i < numItems;i++) {
				labels[i].wordWrap = true;
				labels[i].wrapWidth = mainContainer.size.X - 32f;
			}

			tapToContinue.activated += (sender, e) => {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => {
					// The handler runs only once and is then cleared, so a later tutorial opened
					// without one falls back to the parent menu.
					if(finishHandler != null) {
						finishHandler();
						finishHandler = null;
					}else {
						parent.TransitionIn();
					}
				};
			};
		}
		/// <summary>
		/// Every row starts empty, and each case fills only the rows it needs. Rows left null are
		/// hidden, with empty text or no texture, so nothing from the previous tutorial shows
		/// through.
		/// </summary>
		void SetupState(TutorialType type) {

			HSTexture[] sideTextures = new HSTexture[numItems] { null, null, null, null, null };
			String[] sideStrings = new String[numItems] { null, null, null, null, null };
			float scale = 0.75f;
			bool smallScreen = (DisplayManager.MainDisplayWidth < 500);

			switch(type) {
				case TutorialType.GamePlay:
					// Only GamePlay uses a smaller 0.6 label scale on small screens; every other
					// type keeps 0.75.
					scale = smallScreen ? 0.6f : 0.75f;
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_SCORE1%");
					sideTextures[0] = null;
					sideStrings[1] = LocalisationManager.Translate("%TUTORIAL_SCORE2%");
					sideTextures[1] = Assets.Common.TutorialGameplay1;
					sideStrings[2] = LocalisationManager.Translate("%TUTORIAL_SCORE3%");
					sideTextures[2] = Assets.Common.TutorialGameplay2;
					sideStrings[3] = LocalisationManager.Translate("%TUTORIAL_SCORE4%");
					sideTextures[3] = Assets.Common.TutorialGameplay3;
					sideStrings[4] = LocalisationManager.Translate("%TUTORIAL_GOOD_LUCK%");
					sideTextures[4] = null;
					break;
				case TutorialType.Bombs:
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_BOMB1%");
					sideStrings[1] = LocalisationManager.Translate("%TUTORIAL_BOMB2%");
					break;
				case TutorialType.Magnets:
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_MAGNETS1%");
					sideStrings[1] = LocalisationManager.Translate("%TUTORIAL_MAGNETS2%");
					break;
				case TutorialType.PhilosophersStone:
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_STONE%");
					break;
				case TutorialType.Hallmarks:
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_HALLMARK%");
					break;
				case TutorialType.PuzzleMode:
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_PUZZLE%");
					break;
				case TutorialType.QuestMode:
					// The image goes in row 0 and the text in row 1, so the picture appears above
					// the description.
					sideTextures[0] = Assets.Common.QuestTutorialIntro;
					sideStrings[1] = LocalisationManager.Translate("%TUTORIAL_QUEST%");
					break;
				case TutorialType.BonusObjective:
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_BONUS_OBJECTIVES%");
					break;
				case TutorialType.BonusVault:
					sideStrings[0] = LocalisationManager.Translate("%TUTORIAL_BONUS_VAULT1%");
					sideStrings[1] = LocalisationManager.Translate("%TUTORIAL_BONUS_VAULT2%");
					break;
				case TutorialType.StageTutorial0:
				case TutorialType.StageTutorial1:
				case TutorialType.StageTutorial2:
				case TutorialType.StageTutorial3:
				case TutorialType.StageTutorial4:
				case TutorialType.StageTutorial5:
				case TutorialType.StageTutorial6:
				case TutorialType.StageTutorial7:
				case TutorialType.StageTutorial8:
				case TutorialType.StageTutorial9:
				case TutorialType.StageTutorial10:
				case TutorialType.StageTutorial11:
				case TutorialType.StageTutorial12:
				case TutorialType.StageTutorial13:
				case TutorialType.StageTutorial14:
				case TutorialType.StageTutorial15: {
						// Example: StageTutorial3 gives 3 and the key "%QUEST_STAGE0003_FULL%". If
						// the QuestTutorials array is shorter than the stage number, row 0 stays
						// hidden.
						int tutorialID = (int)type - (int)TutorialType.StageTutorial0;
						sideStrings[1] = LocalisationManager.Translate("%QUEST_STAGE" + tutorialID.ToString("d4") + "_FULL%");
						if(tutorialID < Assets.Common.QuestTutorials.Length) {
							sideTextures[0] = Assets.Common.QuestTutorials[tutorialID];
						}
					}
					break;

				case TutorialType.SellScreen: {
						// numLines packs only the lines that apply into the top rows. With both
						// modes locked, rows 0 to 2 are used; with only puzzle locked, row 0 gets
						// IAP_SELL_1.
						int numLines = 0;
						if(!GameState.Current.questUnlocked) {
							sideStrings[numLines++] = LocalisationManager.Translate("%IAP_SELL_0%");
						}
						if(!GameState.Current.puzzleUnlocked) {
							sideStrings[numLines++] = LocalisationManager.Translate("%IAP_SELL_1%");
						}
						if(!GameState.Current.questUnlocked && !GameState.Current.puzzleUnlocked) {
							sideStrings[numLines++] = LocalisationManager.Translate("%IAP_SELL_2%");
						}
						break;
					}
			}

			for(int i = 0;i < numItems;i++) {
				//	Strings
				if(sideStrings[i] != null) {
					labels[i].text = sideStrings[i];
					labels[i].visible = true;
				}else {
					labels[i].text = "";
					labels[i].visible = false;
				}
				labels[i].fontScale = scale;
				//	Textures
				if(sideTextures[i] != null) {
					images[i].texture = sideTextures[i];
					images[i].visible = true;
				}else {
					images[i].texture = null;
					images[i].visible = false;
				}
			}
			// Layout runs again because text, scale and visibility changes alter the row sizes.
			page.DoLayoutFullscreen();
		}
		/// <summary>
		/// The parameterless version shows the GamePlay tutorial with no game parameters.
		/// </summary>
		public override void TransitionIn() {
			TransitionIn(TutorialType.GamePlay, null);
		}
		public void TransitionIn(TutorialType type, GameScene.GameParameters forGameParams = null) {
			// Reset on every open, so a caller that wants the tutorials-menu behaviour in
			// TransitionOut must set it after this call.
			FromTutorials = false;

			Assets.Common.FE_LargeGreyMetalbox_in.PlayOneShot(false);

			//	Set the various possible texts
			page.SetVisibleRecursively(true);

			//	Make sure a GameScene exists that can display the game in the background needed for these tutorials
			if(!(HSScene.GetActiveScene() is GameScene)) {
				// Without parameters, the background falls back to a ScoreAttack game on stage 0.
				if(forGameParams != null) {
					GameScene.LoadGemSet(forGameParams);
				}else {
					GameScene.LoadGemSet(new GameScene.GameParameters() { gameType = GameScene.GameType.ScoreAttack, StageIndex = 0 });
				}
			}

			//	Setup which texts to show and where for this type of tutorial
			SetupState(type);

			//	Animate them from the right
			float transTime = 0.5f;

			// Only leaf actors are animated; an actor that already has an animation keeps it.
			List<UIActor> all = new List<UIActor>();
			page.GetListOfNonContainers(all);
			foreach(UIActor a in all) {
				if(a.animation == null) {
					a.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(a, UIAnimationMoveCurve.ScreenEdge.Right, transTime);
				}
			}
			StaggerAnimations(page, 0.5f, false, null);
		}
		public override void TransitionOut() {
			Assets.Common.FE_LargeGreyMetalBox_out.PlayOneShot(false);

			//	Animate them all off screen to the right
			float transTime = 0.5f;

			List<UIActor> all = new List<UIActor>();
			page.GetListOfNonContainers(all);
			foreach(UIActor a in all) {
				if(a.animation == null) {
					a.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(a, UIAnimationMoveCurve.ScreenEdge.Right, transTime);
				}
			}
			StaggerAnimations(page, 0.5f, false, null);
			page.AnimationComplete += (object sender, EventArgs e) => {
				page.RemoveAllAnimations();

				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);

				// The logo is restored unless the menu was opened from the tutorials list and
				// Settings.OptionsMenuHasNoLogo is set, and only when a MenuScene is the active
				// scene.
				if(!FromTutorials || !Settings.OptionsMenuHasNoLogo) {
					MenuScene ms = HSScene.GetActiveScene() as MenuScene;
					//	Restore the logo
					if(ms != null) {
						ms.TransitionInCommon(false);
					}
				}
			};
		}
	}
}
