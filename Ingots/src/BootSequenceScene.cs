using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

using System.Diagnostics;
using PSSCommon;

namespace Ingots {
	/// <summary>
	/// Splash scene that shows the boot screen for at least minDisplayTime, fades for
	/// transitionTime, then loads the main menu.
	/// </summary>
	public class BootSequenceScene : HSScene {

		const float transitionTime = 0.5f;
		const float minDisplayTime = 3f;

		Stopwatch displayTimer = new Stopwatch();
		float transitionTimer = 0f;

		bool doneTransition = false;
		int animCount = 0;

		public BootSequenceScene() : base() {

		}
		protected override void Activate() {
			base.Activate();
			displayTimer.Start();
		}
		protected override void Deactivate() {
			Assets.Boot.BootScreen.Dispose();
			base.Deactivate();
		}

		public override void Simulate() {
			base.Simulate();
			// Uses a Stopwatch, so the minimum display time counts real time and ignores frame
			// time.
			if(displayTimer.Elapsed.TotalSeconds >= minDisplayTime) {
				if(transitionTimer <= transitionTime) {
					transitionTimer += Time.FrameTime;
				}else {
					// Guards against queuing the menu scene more than once while the frames go on
					// after the fade.
					if(!doneTransition) {
						GameState.ApplyGameData();
						QueueNewActiveScene(new MenuScene(MenuScene.MenuState.MainMenu));
						doneTransition = true;
					}
				}
			}
		}

		public override void Render() {
			base.Render();
			RenderStateManager.DisableDepthTest();

			//	Calculate fade in/out
			float overlayFade = 1f - (transitionTimer / transitionTime);
			overlayFade = Math.Min(Math.Max(overlayFade, 0f), 1f);
			overlayFade = 0.5f - (float)(Math.Cos(overlayFade * Math.PI) * 0.5f);

			//	Render the boot screen texture (do a simple but not great FIT on it)
			Vector2 disSize = new Vector2((float)DisplayManager.MainDisplayWidth, (float)DisplayManager.MainDisplayHeight);
			HSTexture bootTex = Assets.Boot.BootScreen;
			DrawingTools.Draw2DQuad(new Vector3(0f, 0f, 0.1f), disSize, bootTex, 0xffffffff, Vector2.Zero, Vector2.Zero, Shaders.Standard2D);

			Vector2 bootSize = new Vector2((float)bootTex.Width, (float)bootTex.Height);
			// Scales the texture down to fit the display while keeping its aspect ratio. It is
			// never scaled up.
			if(bootSize.X > disSize.X) {
				bootSize.Y = disSize.X * (bootSize.Y / bootSize.X);
				bootSize.X = disSize.X;
			}
			if(bootSize.Y > disSize.Y) {
				bootSize.X = disSize.Y * (bootSize.X / bootSize.Y);
				bootSize.Y = disSize.Y;
			}
			DrawingTools.Draw2DQuadCentred(new Vector3(disSize * 0.5f, 0.01f), bootSize, bootTex, 0xffffffff);

			//	Draw a quad over the top so we can fade it out in a smooth but subtle way
			int alpha = (int)((1f - overlayFade) * 255f);
			DrawingTools.Draw2DQuad(new Vector3(0f, 0f, 0.1f), disSize, bootTex, (uint)(alpha << 24), Vector2.Zero, Vector2.Zero, Shaders.Standard2D);

			//	Increment the animation counter, and draw a few other rotating ingots
			//	NOTE:	animCount is int intentionally so it wraps around anyway when it overflows
			RenderLoadCircle(animCount++, overlayFade);

			RenderStateManager.EnableDepthTest();
		}

		/// <summary>
		/// c is a frame counter. Twelve steps make one full turn, so each frame turns the icon by
		/// 30 degrees.
		/// </summary>
		public static void RenderLoadCircle(int c, float fade) {

			//	Do a local rotation and apply that as a 2D quad rotation with a texture and alpha component each to make it look wheeled properly
			float rotation = (float)(((c % 12) / 6f) * Math.PI);
			// The alpha rises by 40 per frame, scaled by fade, and is capped at 255. It reaches
			// full opacity after 7 frames at fade 1.
			uint colour = (uint)(Math.Min((uint)(c * 40 * fade), 255) << 24) | 0x00ffffff;

			DrawingTools.Draw2DQuadRotated(new Vector3(DisplayManager.MainDisplayWidth * 0.5f, DisplayManager.MainDisplayHeight * 0.5f + 244f, 0.01f), -rotation, new Vector2(128f, 128f), Assets.Boot.LoadIcon, colour);
		}
	}
}
