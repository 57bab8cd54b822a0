/*
 * Shows end-of-stage or pause controls over a running game. A back button sits at bottom left, and
 * up to two buttons at bottom right retry the stage or start the next one. TransitionIn picks
 * which of these appear from whether retry is allowed and whether next-stage parameters were
 * given. When both right-hand buttons show, it squashes and restacks them to fit the display. The
 * right-hand buttons slide the page out and then act on the active GameScene, while the back
 * button only raises the tapped flag.
 */
namespace Ingots 
{
	using System;

	
	public class IngameMenu : Menu
	{
		
		private UIPage page;
		
		/// <summary>
		/// Second retry button, shown above retryOrNext only when that button has become Next.
		/// </summary>
		private UIIngotsButton altRetry;
		
		private UIIngotsButton retryOrNext;
		
		/// <summary>
		/// Captured once from the constructor's layout, for the squashing done in TransitionIn.
		/// </summary>
		private float retryOrNextHeight;
		
		private UIIngotsButton backButton;
		
		/// <summary>
		/// Parameters for the stage the Next button starts; null means there is no next stage.
		/// </summary>
		private GameScene.GameParameters nextStage;
		
		/// <summary>
		/// The back button only sets this flag and starts no transition itself; TransitionIn clears
		/// it.
		/// </summary>
		public bool tapped;
		
		/// <summary>
		/// Decides what retryOrNext does once the slide-out ends. When true it calls Retry on the
		/// current scene; otherwise it fades out and queues a GameScene built from nextStage.
		/// </summary>
		private bool retryOrNextIsRetry = true;
		
		public IngameMenu(PSSCommon.EntityWorld forWorld, Menu parentMenu) : 
				base(forWorld, parentMenu)
		{
			this.page = new UIPage();
			this.backButton = new UIIngotsButton(this.page, Ingots.Assets.Common.StageButtonTexture, Ingots.Assets.Common.StageButtonPushedTexture, Ingots.Assets.Common.BackButtonIcon);
			this.backButton.positionInContainer = new Sce.PlayStation.Core.Vector2(0f, 1f);
			this.backButton.padding = new Sce.PlayStation.Core.Vector4(8f, 0f, 0f, 8f);
			this.backButton.glowTexture = Ingots.Assets.Common.StageButtonGlowTexture;
			this.backButton.activated += delegate(object sender, System.EventArgs e)
			{
				this.tapped = true;
			};
			this.retryOrNext = new UIIngotsButton(this.page, Ingots.Assets.Common.PlayButtonTexture, Ingots.Assets.Common.PlayButtonTexture, Ingots.Assets.Common.TitleFont, "%PAUSE_RETRY%");
			this.retryOrNext.positionInContainer = new Sce.PlayStation.Core.Vector2(1f, 1f);
			this.retryOrNext.padding = new Sce.PlayStation.Core.Vector4(0f, 0f, 8f, 8f);
			this.retryOrNext.glowTexture = Ingots.Assets.Common.PlayButtonGlowTexture;
			this.retryOrNext.activated += delegate(object sender, System.EventArgs e)
			{
				Ingots.Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					GameScene scene = PSSCommon.HSScene.GetActiveScene() as GameScene;
					if (scene != null)
					{
						if (retryOrNextIsRetry)
						{
							scene.Retry();
						}
						else
						{
							// The new scene is queued only from the fade-out callback, so the
							// scene switch happens after the fade.
							scene.FadeOut(delegate {
							    PSSCommon.HSScene.QueueNewActiveScene(new GameScene(nextStage));
							});
						}
					}
				};
			};
			this.altRetry = new UIIngotsButton(this.page, Ingots.Assets.Common.PlayButtonTexture, Ingots.Assets.Common.PlayButtonTexture, Ingots.Assets.Common.TitleFont, "%PAUSE_RETRY%");
			this.altRetry.positionInContainer = new Sce.PlayStation.Core.Vector2(1f, 1f);
			this.altRetry.padding = new Sce.PlayStation.Core.Vector4(0f, 0f, 8f, 8f);
			this.altRetry.glowTexture = Ingots.Assets.Common.PlayButtonGlowTexture;
			this.altRetry.activated += delegate(object sender, System.EventArgs e)
			{
				Ingots.Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					GameScene scene = PSSCommon.HSScene.GetActiveScene() as GameScene;
					if (scene != null)
					{
						scene.Retry();
					}
				};
			};
			// For French, the Retry button on the pause menu has a string too long to fit on the button. Set the font scale to be smaller
			if (PSSCommon.LocalisationManager.currentLanguage == "French") {
				altRetry.fontScale = 0.75f;
			}
			this.page.DoLayoutFullscreen();
			this.page.SetVisibleRecursively(false);
			this.page.AddAllToWorld(this.world);
			// After layout, altRetry takes retryOrNext's width and a font scale fitted to three
			// quarters of that width. For example, a 200-wide button with text 180 wide at scale 1
			// gives 150/180, about 0.83, and Min keeps any smaller scale already set, such as
			// 0.75. altRetry is then placed directly above retryOrNext with an 8-unit gap.
			altRetry.size.X = retryOrNext.size.X;
			retryOrNextHeight = retryOrNext.size.Y;
			// Font scale calculation is performed only after all layout has been completed.
			altRetry.fontScale = Math.Min(altRetry.fontScale, (altRetry.size.X * 3f / 4f) / altRetry.font.GetTextExtents(PSSCommon.LocalisationManager.Translate(altRetry.text), Sce.PlayStation.Core.Vector2.One).X);
			// overlap fix on smaller resolution screens
			altRetry.topLeftPos = retryOrNext.topLeftPos - new Sce.PlayStation.Core.Vector2(0f, altRetry.size.Y + 8f);
		}
		
		public override void TransitionIn()
		{
			// The parameterless form shows Retry with no next stage.
			this.TransitionIn(true, null);
		}
		
		public void TransitionIn(bool showRetryButton, GameScene.GameParameters nextStageParams)
		{
			float animationTime = 0.5f;
			nextStage = nextStageParams;
			// Everything is shown first, so the branches below only need to hide the buttons they
			// don't use.
			page.SetVisibleRecursively(true);
			this.backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.backButton, UIAnimationMoveCurve.ScreenEdge.Left, animationTime);
			// With a next stage and retry, retryOrNext becomes Next and altRetry keeps the retry
			// role above it. With only a next stage, altRetry hides; with only retry, retryOrNext
			// itself retries; with neither, both right-hand buttons hide.
			if (nextStage != null && showRetryButton)
			{
				this.retryOrNextIsRetry = false;
				this.retryOrNext.text = "%GAME_NEXT%";
				this.retryOrNext.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.retryOrNext, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				this.altRetry.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.altRetry, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				// Reset to 1 so a French 0.75 left from an earlier retry showing does not carry
				// into the Next label; the fit below can still lower it.
				this.retryOrNext.fontScale = 1f;
			}
			else if (nextStage != null)
			{
				this.retryOrNextIsRetry = false;
				this.retryOrNext.text = "%GAME_NEXT%";
				this.retryOrNext.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.retryOrNext, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				this.altRetry.visible = false;
				this.retryOrNext.fontScale = 1f;
			}
			else if (showRetryButton)
			{
				this.retryOrNextIsRetry = true;
				this.retryOrNext.text = "%PAUSE_RETRY%";
				this.retryOrNext.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.retryOrNext, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				this.altRetry.visible = false;
				if (PSSCommon.LocalisationManager.currentLanguage == "French") {
					this.retryOrNext.fontScale = 0.75f;
				} else {
					this.retryOrNext.fontScale = 1f;
				}
			}
			else
			{
				this.retryOrNext.visible = false;
				this.altRetry.visible = false;
			}
			// altRetry is still visible only in the next-and-retry case.
			if (this.altRetry.visible)
			{
				// On a 720-high display the main button is halved and on 900 to 999 it is cut to
				// three quarters, so two buttons plus the 8-pixel gap fit. The laid-out height is
				// the base, so repeated showings squash it only once.
				if (PSSCommon.DisplayManager.MainDisplayHeight < 900) {
					// Portrait on 720p displays (PlayStation TV) are too small for just fontScale 0.75, have to squash button 
					this.retryOrNext.size.Y = retryOrNextHeight * 0.5f;
				} else if (PSSCommon.DisplayManager.MainDisplayHeight < 1000) {
					this.retryOrNext.size.Y = retryOrNextHeight * 0.75f;
				}
				this.altRetry.size = this.retryOrNext.size;
				// Both buttons are re-anchored at the page's bottom-right, with altRetry above by
				// its height plus 8. A 100-high button on a 720-high display becomes 50, so the
				// pair takes 108.
				this.retryOrNext.topLeftPos = this.page.bottomRightPosIncludingPadding - this.retryOrNext.size;
				this.retryOrNext.centrePos = this.retryOrNext.topLeftPos + this.retryOrNext.size * 0.5f;
				this.altRetry.topLeftPos = this.retryOrNext.topLeftPos + new Sce.PlayStation.Core.Vector2(0f, -this.altRetry.size.Y - 8f);
				this.altRetry.centrePos = this.altRetry.topLeftPos + this.altRetry.size * 0.5f;
				// The slide-in curve is rebuilt here, after the resize and move.
				this.altRetry.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.altRetry, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				// Estimating text size. 'fontScale * 0.75f' should be the scaling of the actual text based on testing.
				this.altRetry.fontScale = Math.Min(this.altRetry.fontScale, (this.altRetry.size.X * 3f / 4f) / this.altRetry.font.GetTextExtents(PSSCommon.LocalisationManager.Translate(this.altRetry.text), Sce.PlayStation.Core.Vector2.One).X);
			}
			if (this.retryOrNext.visible)
			{
				this.retryOrNext.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(this.retryOrNext, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
				// Estimating text size. 'fontScale * 0.75f' should be the scaling of the actual text based on testing.
				this.retryOrNext.fontScale = Math.Min(this.retryOrNext.fontScale, (this.retryOrNext.size.X * 3f / 4f) / this.retryOrNext.font.GetTextExtents(PSSCommon.LocalisationManager.Translate(this.retryOrNext.text), Sce.PlayStation.Core.Vector2.One).X);
			}
			StaggerAnimations(this.page, 0.5f, false);
			// Cleared on each showing so an earlier back tap is not read again.
			this.tapped = false;
		}
		
		public override void TransitionOut()
		{
			float animationTime = 0.5f;
			if (this.backButton.animation == null)
			{
				this.backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(this.backButton, UIAnimationMoveCurve.ScreenEdge.Left, animationTime);
			}
			if (this.retryOrNext.animation == null)
			{
				this.retryOrNext.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(this.retryOrNext, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
			}
			// altRetry gets a slide-out only when visible; a hidden altRetry is left without one.
			if (this.altRetry.visible && this.altRetry.animation == null)
			{
				this.altRetry.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(this.altRetry, UIAnimationMoveCurve.ScreenEdge.Right, animationTime);
			}
			StaggerAnimations(this.page, 0.5f, false);
			// Hides the page once the slide-out ends; the retry and next handlers add their own
			// completion handlers after calling this.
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
