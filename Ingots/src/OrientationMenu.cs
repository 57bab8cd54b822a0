/*
 * Offers the same label twice, once upright and once rotated by π, so the player taps whichever
 * reads the right way up. Tapping the upright one just returns to the parent menu. Tapping the
 * rotated one fades in a full-screen black image, flips the saved orientation flag, fades back out
 * and then returns.
 */
using System;
using Sce.PlayStation.Core;
using PSSCommon;
namespace Ingots
{
	// Choosing which way up the screen is shown
	public class OrientationMenu : Menu
	{
		UIPage page;

		UIIngotsButton normal;
		UIIngotsButton reverse;
		
		/// <summary>
		/// A full-screen black image that auto-fills the page and stays fully transparent (colour
		/// 0) except while the flip is running.
		/// </summary>
		UIImage blackout;
		
		public OrientationMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu)
		{
			page = new UIPage();
			
			var vert = new UIContainerVertical(page);
			vert.autoFillScale = new Vector2(1.0f, 0.5f);
			vert.positionInContainer = new Vector2(0.5f, 0.5f);
			vert.spaceEvenly = false;
			vert.centreItems = true;
			vert.itemPadding = new Vector4(0.0f, 4.0f, 0.0f, 4.0f);
			
			blackout = new UIImage(page, Assets.Common.BlackTexture);
			blackout.autoFill = true;
			blackout.RenderSortKey = -100.0f;
			blackout.colour = 0x00000000;
			
			normal = new UIIngotsButton(vert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%THIS_WAY_UP%");
			reverse = new UIIngotsButton(vert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%THIS_WAY_UP%");
			// Rotating the text by π radians turns it upside down, so it reads upright on a
			// flipped screen.
			reverse.textAngle = (float)Math.PI;

			// The upright button keeps the current orientation and only slides out back to the
			// parent.
			normal.activated += delegate(object sender, EventArgs e) {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				if (Ingots.Settings.OptionsMenuHasNoLogo)
				{
					var scene = HSScene.GetActiveScene() as Ingots.MenuScene;
					if (scene != null) {
						scene.TransitionOutCommon();
					}
				}
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					parent.TransitionIn();
				};
			};
			
			reverse.activated += delegate(object sender, EventArgs e) {
				Assets.Common.MenuTap.PlayOneShot();
				// The image is made opaque before FadeIn starts, and it is set back to 0 after the
				// fade-out so it does not cover the page on later visits.
				blackout.colour = 0xff000000;
				blackout.animation = UIAnimationFade.FadeIn(blackout, 1.0f);
				blackout.animation.Completed += delegate(object sender2, EventArgs e2) {
					
					// Set new orientation
					GameState.Current.reverseOrientation = !GameState.Current.reverseOrientation;
					GameState.ApplyGameData();
					GameState.SaveGameData();
					
					// Both buttons are hidden while the screen is black, so the fade-out reveals
					// an empty page before the menu returns to its parent.
					normal.visible = false;
					reverse.visible = false;
					
					blackout.animation = UIAnimationFade.FadeOut(blackout, 1.0f);
					blackout.animation.Completed += delegate(object sender3, EventArgs e3) {
						// Reset to normal before going back
						blackout.colour = 0x00000000;
						blackout.animation = null;
						
						TransitionOut();
						if (Ingots.Settings.OptionsMenuHasNoLogo)
						{
							var scene = HSScene.GetActiveScene() as Ingots.MenuScene;
							if (scene != null) {
								scene.TransitionOutCommon();
							}
						}
						page.AnimationComplete += delegate(object sender4, EventArgs e4) {
							parent.TransitionIn();
						};
					};
				};
			};
			
			page.DoLayoutFullscreen();
			page.SetVisibleRecursively(false);
			page.AddAllToWorld(world);
		}
		
		public override void TransitionIn()
		{
			Assets.Common.FE_threegoldbars_in.PlayOneShot();
			float length = 0.5f;
			
			page.SetVisibleRecursively(true);
			
			// Animate in from the edge of the page
			normal.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(normal, UIAnimationMoveCurve.ScreenEdge.Left, length);
			reverse.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(reverse, UIAnimationMoveCurve.ScreenEdge.Right, length);
			
			StaggerAnimations(page, 0.5f, false);
		}
		
		/// <summary>
		/// As in the other menus, only buttons without an animation get an exit animation, and the
		/// completion handler resets and hides the page.
		/// </summary>
		public override void TransitionOut()
		{
			Assets.Common.FE_Goldbar_buttonpress.PlayOneShot();
			float length = 0.5f;
			
			// Animate out to the edge of the page
			if (normal.animation == null)
				normal.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(normal, UIAnimationMoveCurve.ScreenEdge.Left, length);
			if (reverse.animation == null)
				reverse.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(reverse, UIAnimationMoveCurve.ScreenEdge.Right, length);

			StaggerAnimations(page, 0.5f, false);
			
			page.AnimationComplete += delegate(object sender, EventArgs e) {
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}
	}
}
