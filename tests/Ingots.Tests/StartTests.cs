/*
 * Boots from a fresh save through the splash screen. It then checks the loaded game state, the
 * main menu's three mode buttons and the options button's drawing.
 */
using PSSCommon;
using Xunit;

namespace Ingots.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheBootSplashHandsOverToTheMainMenuWithTheSaveLoaded()
		{
			Game.FreshStart();
			double seconds = Game.Boot();
			// The splash must hand over after 3 to 10 seconds.
			Assert.InRange(seconds, 3, 10);
			Game.Frames(60);

			Assert.NotNull(GameState.Current);
			Assert.True(Game.Button("%QUICK_PLAY%").visible);
			Assert.True(Game.Button("%QUEST_MODE%").visible);
			Assert.True(Game.Button("%PUZZLE_MODE%").visible);
			Assert.Contains(DrawLog.Entries, e => e.StartsWith("image OptionsIcon.png"));
			// The options button's 8-pixel bottom padding keeps it drawn 8 pixels above the edge.
			Assert.Contains(DrawLog.Entries, e => e.StartsWith("image StageButton.png") && e.EndsWith("," + (DisplayManager.MainDisplayHeight - 8) + ")"));
		}
	}
}
