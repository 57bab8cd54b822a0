/*
 * Runs the in-game pause overlay: three stacked text buttons, a gem values image, and an options
 * icon button at the bottom edge. The page is built and added to the world hidden, then shown when
 * TransitionIn slides each item in from an edge. Each button plays a tap sound and starts
 * TransitionOut. Its real action waits for the page's AnimationComplete event, and then acts on
 * the active GameScene or opens the options menu. While the menu is shown the game's ambience is
 * muted, and both exit paths set it back to full volume.
 */
using System;

using PSSCommon;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace Ingots {
	public class PauseMenu : Menu {

		UIPage page;

		UIIngotsButton resume;
		UIIngotsButton retry;
		UIIngotsButton quit;
		UIIngotsButton options;
		UIImage gemValues;

		public OptionsMenu optionsMenu;
		
		public PauseMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu) {

			// Has this menu as its parent; GetTutorialMenu reaches the tutorial menu through this
			// field.
			optionsMenu = new OptionsMenu(world, this, true);

			//	Create the UI
			page = new UIPage();

			// Fills the full page width and half its height, with the buttons packed together and
			// centred rather than spread over that space.
			var mainVert = new UIContainerVertical(page) {
				autoFillScale = new Vector2(1f, 0.5f),
				spaceEvenly = false,
				centreItems = true,
				itemPadding = new Vector4(0f, 4f, 0f, 4f),
			};

			resume = new UIIngotsButton(mainVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%PAUSE_RESUME%");
			retry = new UIIngotsButton(mainVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%PAUSE_RETRY%");
			quit = new UIIngotsButton(mainVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%PAUSE_QUIT%");
			gemValues = new UIImage(mainVert, Assets.Gems.ValuesGSB) {
				padding = new Vector4(0f, 16f, 0f, 0f),
			};

			// Parented to the page rather than the vertical container, so positionInContainer
			// (0.5, 1) places it at bottom centre with 8 units of padding below.
			options = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.OptionsIconTexture) {
				glowTexture = Assets.Common.StageButtonGlowTexture,
				positionInContainer = new Vector2(0.5f, 1f),
				padding = new Vector4(0f, 0f, 0f, 8f),
			};
	
			resume.activated += (sender, e) => {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				// Deferred until the slide-out finishes, so the game resumes only once the buttons
				// are off screen.
				page.AnimationComplete += (sender2, e2) => {
					// If the active scene is not a GameScene, the handler does nothing.
					GameScene gs = HSScene.GetActiveScene() as GameScene;
					if (gs != null) {
						gs.Unpause();
					}
				};
			};

			retry.activated += (sender, e) => {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => {
					GameScene gs = HSScene.GetActiveScene() as GameScene;
					if (gs != null) {
						// Retry runs before Unpause, so the restarted game is what resumes.
						gs.Retry();
						gs.Unpause();
					}
				};
			};

			quit.activated += (sender, e) => {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => {
					GameScene gs = HSScene.GetActiveScene() as GameScene;
					if (gs != null) {
						gs.ReturnToMainMenu(true, false);
					}
				};
			};

			options.activated += (sender, e) => {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => {
					optionsMenu.TransitionIn();
				};
			};

			// Layout runs once here, and the animations later move each item to or from the
			// default position this computes.
			page.DoLayoutFullscreen();
			
			// Kept invisible but present in the world, so TransitionIn only needs to flip
			// visibility and attach animations.
			page.SetVisibleRecursively(false);
			
			page.AddAllToWorld(world);
		}
		public override void TransitionIn() {
			GameScene gs = HSScene.GetActiveScene() as GameScene;
			if (gs != null) {
				if (gs.Ambience != null) {
					// Muted while paused; TransitionOut and ForceTransitionOutNow restore it to 1.
					gs.Ambience.Volume = 0f;
				}
			}

			Assets.Common.FE_threegoldbars_in.PlayOneShot(false);

			float transTime = 0.5f;

			page.SetVisibleRecursively(true);

			//	Set animations
			resume.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(resume, UIAnimationMoveCurve.ScreenEdge.Left, transTime);
			retry.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(retry, UIAnimationMoveCurve.ScreenEdge.Right, transTime);
			quit.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(quit, UIAnimationMoveCurve.ScreenEdge.Left, transTime);
			gemValues.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(gemValues, UIAnimationMoveCurve.ScreenEdge.Right, transTime);
			options.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(options, UIAnimationMoveCurve.ScreenEdge.Bottom, transTime);
			StaggerAnimations(page, 0.5f, false, null);
		}
		/// <summary>
		/// Hides the menu at once, with no animation, sound or AnimationComplete wait, clearing
		/// pending animations and any pushed button state.
		/// </summary>
		public void ForceTransitionOutNow() {
			GameScene gs = HSScene.GetActiveScene() as GameScene;
			if (gs != null) {
				if (gs.Ambience != null) {
					gs.Ambience.Volume = 1f;
				}
			}

			page.RemoveAllAnimations();

			page.ResetAllButtonStates();
			page.SetVisibleRecursively(false);
		}
		public override void TransitionOut() {
			GameScene gs = HSScene.GetActiveScene() as GameScene;
			if (gs != null) {
				if (gs.Ambience != null) {
					gs.Ambience.Volume = 1f;
				}
			}

			Assets.Common.FE_Goldbar_buttonpress.PlayOneShot(false);

			float transTime = 0.5f;

			// Only actors with no animation get an out-curve, so one still attached from
			// TransitionIn is left in place.
			if (resume.animation == null) resume.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(resume, UIAnimationMoveCurve.ScreenEdge.Left, transTime);
			if (retry.animation == null) retry.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(retry, UIAnimationMoveCurve.ScreenEdge.Right, transTime);
			if (quit.animation == null) quit.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(quit, UIAnimationMoveCurve.ScreenEdge.Left, transTime);
			if (gemValues.animation == null) gemValues.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(gemValues, UIAnimationMoveCurve.ScreenEdge.Right, transTime);
			if (options.animation == null) options.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(options, UIAnimationMoveCurve.ScreenEdge.Bottom, transTime);

			StaggerAnimations(page, 0.5f, false, null);
			// Clearing the animations here lets the null checks above attach fresh out-curves the
			// next time the menu closes.
			page.AnimationComplete += (object sender, EventArgs e) => {
				page.RemoveAllAnimations();

				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}

		public TutorialMenu GetTutorialMenu() {
			return optionsMenu.tutorialsMenu.tutorialMenu;
		}
	}
}
