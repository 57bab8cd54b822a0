/*
 * Checks the Quick Play hiscore table after a game. A score that beats the tenth entry opens name
 * entry on the menu's key buttons, and the name is saved at its rank and highlighted. A score only
 * equal to the tenth shows the table with no entry and writes no save file.
 */
using System.IO;
using System.Linq;
using PSSCommon;
using Sce.PlayStation.Core;
using Xunit;

namespace Ingots.Tests
{
	public class HiscoreTests
	{
		[Fact]
		public void ANameTypedOnTheKeysGoesInAtItsRankMarkedAndSaved()
		{
			Game.FreshStart();
			// As GameScene leaves it after a Quick Play game over that beats the 10th entry.
			GameState.Current.lastScoreAttackScore = 35000;
			HSScene.SetActiveScene(new MenuScene(MenuScene.MenuState.HiscoreEntry));
			Game.Frames(90);
			// The "<" key deletes the B, so the name entered is ACD.
			foreach (string key in new[] { "A", "B", "<", "C", "D", "E" }) Game.Press(key, 30);
			Game.Press("OK");

			GameData.HiscoreData[] table = GameData.Load(Game.SavePath).scoreAttackHiscores;
			// After Skip(3), 35000 falls between 40000 and 30000 at index 7, and the old tenth
			// entry drops off the end.
			Assert.Equal(new[] { 80000, 70000, 50000, 40000, 35000, 30000, 20000 }, table.Skip(3).Select(h => h.score));
			Assert.Equal("ACD", table[7].name);
			UIGlowingLabel row = HSScene.GetActiveScene().World.AllEntities.OfType<UIGlowingLabel>().Single(l => l.visible && l.text == "ACD");
			// The new row is drawn in two different colours, which marks it among the others.
			Assert.NotEqual(row.colourA, row.colourB);
			Assert.True(Game.Button("%HISCORE_PLAY%").visible);
		}

		[Fact]
		public void AScoreEqualToTheTenthShowsTheTableWithNoEntryAndSavesNothing()
		{
			Game.FreshStart();
			GameScene.GameParameters quickPlay = new GameScene.GameParameters();
			quickPlay.StageIndex = -1;
			quickPlay.gameType = GameScene.GameType.ScoreAttack;
			GameScene game = new GameScene(quickPlay);
			HSScene.SetActiveScene(game);
			// Gives the game its score directly, without playing frames, before returning to the
			// menu.
			game.NotifyCellDestroyed(GameGrid.CellType.Bronze, 1000, 1, 1, Vector3.Zero, Vector4.Zero);
			game.ReturnToMainMenu(false, false);
			Game.Frames(90);

			MainMenu menu = Game.Scene<MenuScene>().mainMenu;
			Assert.True(menu.hiscoreDisplayMenu.IsVisible());
			Assert.False(menu.hiscoreEntryMenu.IsVisible());
			// No file at save slot 1 means nothing was written, and the tenth entry keeps its
			// 10000.
			Assert.False(File.Exists(Game.SavePath + "1"));
			Assert.Equal(10000, GameState.Current.scoreAttackHiscores[9].score);
		}
	}
}
