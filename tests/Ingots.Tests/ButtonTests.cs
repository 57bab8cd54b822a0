/*
 * Checks a UIIngotsButton placed on a fullscreen page in the active scene. A tap on its centre
 * activates it. Touches it does not take go to the world's UnhandledTouch event: a second tap
 * straight after the first, a press dragged off before release, and a tap while disabled.
 */
using PSSCommon;
using Sce.PlayStation.Core;
using Xunit;

namespace Ingots.Tests
{
	public class ButtonTests
	{
		[Fact]
		public void AButtonActivatesOnAReleaseInsideAndPassesTouchesOnWhenItCannotBePressed()
		{
			Game.Load();
			HSScene scene = new HSScene();
			HSScene.SetActiveScene(scene);
			UIPage page = new UIPage();
			UIIngotsButton button = new UIIngotsButton(page, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "OK");
			page.DoLayoutFullscreen();
			page.AddAllToWorld(scene.World);
			int activated = 0, unhandled = 0;
			button.activated += delegate { activated++; };
			scene.World.UnhandledTouch += delegate { unhandled++; };

			Game.Tap(button.centrePos);
			Assert.Equal(1, activated);

			// Tapped again at once, the button does not activate; the touch is counted as
			// unhandled, and 30 frames run before the next press.
			Game.Tap(button.centrePos);
			Assert.Equal(1, unhandled);
			Game.Frames(30);

			TouchManager.SetFinger(0, button.centrePos);
			Game.Frames(2);
			// The finger moves to (2, 2), off the button, before release, so the release is
			// outside and activated stays at 1.
			TouchManager.SetFinger(0, new Vector2(2, 2));
			Game.Frames(2);
			TouchManager.ReleaseFinger(0);
			Game.Frames(2);
			Assert.Equal(1, activated);

			// A disabled button passes the tap on, so unhandled goes from 1 to 2 while activated
			// stays 1.
			button.disabled = true;
			Game.Tap(button.centrePos);
			Assert.Equal(1, activated);
			Assert.Equal(2, unhandled);
		}
	}
}
