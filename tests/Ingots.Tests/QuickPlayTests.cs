/*
 * Exercises Quick Play by driving the Game harness with presses, taps and frame waits.
 * StartQuickPlay goes from the main menu to a round whose state is Playing. TapBlock swaps the
 * grid for one square block and taps it. Target and ScoreShown then read the outcome back: Target
 * takes the first target's score, and ScoreShown checks the draw log. The tests share game and
 * save state, so starting with firstTime false only works once a main menu is already active and
 * the tutorial flag has been saved.
 */
using System.Linq;
using PSSCommon;
using Sce.PlayStation.Core;
using Xunit;

namespace Ingots.Tests
{
	/// <summary>Quick Play, its pause menu and its result menu, from the main menu's button.</summary>
	public class QuickPlayTests
	{
		/// <summary>Main menu > Quick Play > (the tutorial's Continue) > the hiscore table's Play > a round in play.</summary>
		static GameScene StartQuickPlay(bool firstTime = true)
		{
			// The tutorial's Continue appears only the first time, so with firstTime false the
			// caller must already have put up the main menu.
			if (firstTime)
			{
				Game.StartMenu(MenuScene.MenuState.MainMenu);
			}
			Game.Press("%QUICK_PLAY%", 150);
			if (firstTime)
			{
				Game.Press("%CONTINUE%", 150);
			}
			Game.Press("%HISCORE_PLAY%", 60);
			GameScene scene = Game.Scene<GameScene>();
			// Waits out the round's opening before checking that play has begun.
			Game.Frames(150);
			Assert.Equal(GameScene.FlowState.Playing, scene.State);
			return scene;
		}

		static int Target(GameScene scene)
		{
			// Assumes the first target is the score target; the cast throws if it is not.
			return ((GameScene.ScoreTarget)scene.GetAllTargets()[0]).score;
		}

		static bool ScoreShown(int score)
		{
			// A score counts as shown only when a text entry starts with exactly its
			// currency-formatted string, so 180 matches the formatted 180 and not a longer number.
			return DrawLog.Entries.Any(e => e.StartsWith("text \"" + GameUtils.FormatCurrency(score) + "\""));
		}

		/// <summary>Leaves a square block at the bottom left (and a gold bar at the right unless it is the last), taps it and lets the grid settle.</summary>
		static void TapBlock(GameScene scene, GameGrid.CellType type, int size, bool last = false)
		{
			// With the gold cell kept at column 9, the grid is not empty after the tapped block
			// goes.
			scene.grid.Clear(false);
			if (!last)
			{
				scene.grid.SetupCell(9, 0, GameGrid.CellType.Gold);
			}
			// The loop also makes (0,0) a slave, so the SetupCell below must come after it to turn
			// that corner into the block's master.
			for (int x = 0; x < size; x++)
			{
				for (int y = 0; y < size; y++)
				{
					scene.grid.SetupSlaveCell(x, y, 0, 0);
				}
			}
			scene.grid.SetupCell(0, 0, type);
			scene.grid.cells[0, 0].width = size;
			scene.grid.cells[0, 0].height = size;
			Game.Frames(5);
			// Projects the block's world position to screen space so the tap lands on it.
			Game.Tap(Camera.GetActiveCamera().Project(scene.grid.GetWorldSpaceCellPos(0, 0)).Xy);
			Game.Frames(30);
		}

		[Fact]
		public void QuickPlayStartsFromTheMainMenuAndItsTutorialIsShownOnce()
		{
			GameScene scene = StartQuickPlay();
			Assert.Equal(GameScene.GameType.ScoreAttack, scene.GameParams.gameType);
			// A first round's target is 7500.
			Assert.Equal(7500, Target(scene));
			// Reading the save file shows that the tutorial flag is stored on disk, not just in
			// memory.
			Assert.True(GameData.Load(Game.SavePath).shownScoreAttackTutorial);

			// Returns straight to the main menu so that the second start can skip the tutorial's
			// Continue.
			HSScene.SetActiveScene(new MenuScene(MenuScene.MenuState.MainMenu));
			Game.Frames(90);
			Assert.Equal(GameScene.GameType.ScoreAttack, StartQuickPlay(false).GameParams.gameType);
		}

		[Fact]
		public void PauseResumesRetriesWithTheScoreResetAndQuitsToTheMainMenu()
		{
			GameScene scene = StartQuickPlay();
			TapBlock(scene, GameGrid.CellType.Silver, 1);
			TapBlock(scene, GameGrid.CellType.Bronze, 2);
			// Together, the 1×1 silver and 2×2 bronze taps put 180 on the display.
			Assert.True(ScoreShown(180));

			// Taps 8 pixels in from the top-right corner, where the pause button is.
			Game.Tap(new Vector2(DisplayManager.MainDisplayWidth - 8, 8));
			Game.Frames(60);
			Assert.True(scene.gamePaused);
			Game.Press("%PAUSE_RESUME%");
			Assert.False(scene.gamePaused);
			Assert.True(ScoreShown(180));

			Game.Tap(new Vector2(DisplayManager.MainDisplayWidth - 8, 8));
			Game.Frames(60);
			Game.Press("%PAUSE_RETRY%", 150);
			Assert.False(scene.gamePaused);
			// Retry restarts the round, so the displayed score drops from 180 to 0.
			Assert.True(ScoreShown(0));

			Game.Tap(new Vector2(DisplayManager.MainDisplayWidth - 8, 8));
			Game.Frames(60);
			Game.Tap(Game.Button("%PAUSE_QUIT%").centrePos);
			// Steps one frame at a time for up to 90 frames until the fade begins, so the music
			// check lands partway through the fade.
			for (int i = 0; i < 90 && !scene.IsFading(); i++) Game.Frames(1);
			Game.Frames(5);
			Assert.InRange(AudioManager.BGMFade, 0.1f, 0.9f);	// the music fades out with the picture
			Game.Frames(60);
			Assert.NotNull(Game.Scene<MenuScene>());
			Game.Frames(60);
			Assert.True(Game.Button("%QUICK_PLAY%").visible);
		}

		[Fact]
		public void AWonRoundLeadsToRoundTwoWithTheTargetDoubledAndALostOneToTheResultMenu()
		{
			GameScene scene = StartQuickPlay();
			// With no gold bar left beside it, a 4×4 gold block is the grid's last, and its 7680
			// beats the 7500 target.
			TapBlock(scene, GameGrid.CellType.Gold, 4, true);
			Assert.True(ScoreShown(7680));
			Game.Frames(150);
			// Round two's target is double the first: 7500 × 2 = 15000.
			Assert.Equal(15000, Target(scene));
			Assert.True(scene.grid.GetScoreTotalOfCurrentBlocks() > 0);

			Game.Frames(150);
			// A lone 1×1 bronze is too little to reach 15000, so the round ends in GameOver.
			TapBlock(scene, GameGrid.CellType.Bronze, 1, true);
			Game.Frames(150);
			Assert.Equal(GameScene.FlowState.GameOver, scene.State);
			Game.Press("%PAUSE_RETRY%", 150);
			// Retrying from the result menu starts again at round one's 7500 target.
			Assert.Equal(7500, Target(Game.Scene<GameScene>()));
		}
	}
}
