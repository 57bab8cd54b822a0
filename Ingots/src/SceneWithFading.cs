/*
 * Adds a timed fade to a scene: each Simulate step moves a fade level between 0 and 1 over half a
 * second, DrawFade covers the screen with black whose alpha falls as the level rises, and FadeOut
 * lowers the level, fades the music, then runs one callback.
 */
namespace Ingots
{
	using System;
	using Sce.PlayStation.Core;
	using Sce.PlayStation.Core.Environment;
	using Sce.PlayStation.Core.Audio;
	using Sce.PlayStation.Core.Graphics;
	using Sce.PlayStation.Core.Imaging;
	using Math = System.Math;
	using Random = System.Random;
	
	using PSSCommon;
	
	public class SceneWithFading : HSScene
	{
		public delegate void FadeCompleteDelegate();
		public enum FadeState
		{
			NotFading = 0,
			FadingIn,
			FadingOut
		}
		
		FadeCompleteDelegate currentFadeCompleteEvent;
		
		FadeState currentFadeState;
		float currentFade;
		
		public SceneWithFading ()
		{
			// start by fading in
			currentFadeState = FadeState.FadingIn;
			currentFade = 0;
		}
		
		public override void Simulate()
		{
			base.Simulate();
			
			float fadeTime = 0.5f;
			switch( currentFadeState )
			{
			case FadeState.FadingIn:
				// At 30 ms per frame the level rises about 0.06 each frame, reaching 1 after about
				// 17 frames.
				currentFade += Time.FrameTime / fadeTime;
				if( currentFade >= 1.0f )
				{
					// done fading in
					currentFadeState = FadeState.NotFading;
				}
				break;
			case FadeState.FadingOut:
				currentFade -= Time.FrameTime / fadeTime;
				AudioManager.BGMFade = Math.Max(0,currentFade);
				if( currentFade <= 0.0f )
				{	
					AudioManager.StopBGM();
					// done fading out
					currentFadeState = FadeState.NotFading;
					
					// call the on complete
					if( currentFadeCompleteEvent != null )
					{
						currentFadeCompleteEvent();
						// Cleared so the callback runs once per FadeOut.
						currentFadeCompleteEvent = null;
					}
				}
				break;
			}
			// Clamping stops overshoot, so a level of 1.06 is stored as 1 and DrawFade skips the
			// overlay.
			currentFade = Math.Min(Math.Max(currentFade, 0.0f), 1.0f);
		}
		
		public void DrawFade()
		{
			if( currentFade < 1.0f )
			{
				RenderStateManager.DisableDepthTest();
				// Level 0.25 gives alpha (0.75*255)=191 in the top byte, with black RGB.
				uint FadeColor = ((uint)((1.0f - currentFade)*255)) <<24;
				DrawingTools.Draw2DQuadNoTex( new Vector3(0,0,0.01f), new Vector2(DisplayManager.MainDisplayWidth,DisplayManager.MainDisplayHeight), FadeColor );
				RenderStateManager.EnableDepthTest();
			}
		}
		
		public bool IsFading()
		{
			return( currentFadeState != FadeState.NotFading );
		}
		
		public void FadeOut(FadeCompleteDelegate completionEvent)
		{
			currentFadeCompleteEvent = completionEvent;
			currentFadeState = FadeState.FadingOut;
		}
		
	}
	
}
