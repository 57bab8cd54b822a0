using System.Linq;
using PSSCommon;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Services;
using Xunit;

namespace Ingots.Tests
{
	/// <summary>Quest and Puzzle modes, the store, the endings and the editor link.</summary>
	public class ModesTests : System.IDisposable
	{
		/// <summary>Every test forgets what the store stand-in was told was paid.</summary>
		public void Dispose()
		{
			InAppPurchaseDialog.ClearPaidForTest();
		}

		static MainMenu Main { get { return Game.Scene<MenuScene>().mainMenu; } }

		/// <summary>Behind the purchase check: the store stand-in answers this label paid, and the
		/// game's own store visit (sell screen, Continue) restores it and says so.</summary>
		static void Restore(string label, string mode)
		{
			InAppPurchaseDialog.MarkPaidForTest(label);
			Game.StartMenu(MenuScene.MenuState.MainMenu);
			Game.Press(mode);
			Game.Press("%CONTINUE%");
			Assert.Contains(DrawLog.Entries, e => e.Contains("been restored."));
			Game.Press("%CONTINUE%");
		}

		/// <summary>The mode's button, then its first-time tutorial, to its stage menu.</summary>
		static void Enter(string mode)
		{
			Game.Press(mode);
			Game.Press("%CONTINUE%");
		}

		static UIIngotsButton StageButton(int stage)
		{
			return Game.Scene<MenuScene>().World.AllEntities.OfType<UIIngotsButton>().First(b => (b.userData as int?) == stage);
		}

		/// <summary>Starts a stage from its menu button (its stage file is missing, so it is random),
		/// loads a one-block stage in its place as a stage file would, passes the stage tutorial if one
		/// shows, clears it with one tap on the block and leaves the result menu by its back button, or by Next.</summary>
		static void PlayStage(int stage, bool tutorial, bool next = false)
		{
			Game.Tap(StageButton(stage).centrePos);
			for (int i = 0; i < 300 && Game.Scene<GameScene>() == null; i++) Game.Frames(1);
			GameScene game = Game.Scene<GameScene>();
			Assert.Equal(7500, ((GameScene.ScoreTarget)game.GetAllTargets()[0]).score);
			Assert.True(game.grid.GetScoreTotalOfCurrentBlocks() > 0);
			game.LoadStage(new[] { "StartAtBottom", "TargetScore 40", "Data B*000000" }, false);
			Assert.Equal(tutorial, game.State == GameScene.FlowState.IntroTutorial);
			if (tutorial)
			{
				Game.Frames(60);
				Game.Press("%CONTINUE%", 0);
			}
			for (int i = 0; i < 300 && game.State != GameScene.FlowState.Playing; i++) Game.Frames(1);
			Game.Tap(Camera.GetActiveCamera().Project(game.grid.GetWorldSpaceCellPos(0, 0)).Xy);
			Game.Frames(150);
			Assert.Equal(GameScene.FlowState.GameOver, game.State);
			Assert.True(game.IsPrimaryObjectiveAchieved());
			if (next)
			{
				Game.Press("%GAME_NEXT%", 150);
				return;
			}
			Game.Tap(new Vector2(40, 920));
			Game.Frames(150);
		}

		[Fact]
		public void LockedModesShowTheSellScreenAndTheStoreAnswersUnpaid()
		{
			Game.StartMenu(MenuScene.MenuState.MainMenu);
			Game.Press("%QUEST_MODE%");
			Game.Press("%CONTINUE%");
			Assert.True(Main.iapMenu.IsVisible());
			Game.Press(string.Format(LocalisationManager.Translate("%IAP_QUEST_MODE%"), "0.79"));
			Assert.False(Main.iapMenu.IsVisible());
			Assert.True(Game.Button("%QUEST_MODE%").visible);

			Game.Press("%PUZZLE_MODE%");
			Game.Press("%CONTINUE%");
			Game.Press("");	// the store's back button, its only visible one without text
			Assert.False(Main.iapMenu.IsVisible());
			Assert.True(Game.Button("%PUZZLE_MODE%").visible);
			GameData saved = GameData.Load(Game.SavePath);
			Assert.False(GameState.Current.questUnlocked || GameState.Current.puzzleUnlocked || saved.questUnlocked || saved.puzzleUnlocked);
		}

		[Fact]
		public void ARestoredPurchaseOpensQuest()
		{
			Restore("QUESTM", "%QUEST_MODE%");
			Enter("%QUEST_MODE%");
			Assert.True(GameData.Load(Game.SavePath).questUnlocked);
			Assert.False(GameState.Current.puzzleUnlocked);
			Assert.True(Main.storySelectMenu.IsVisible());
			Assert.True(StageButton(1).disabled);
			Assert.False(StageButton(30).visible);
		}

		[Fact]
		public void AClearedQuestStageUnlocksTheNextStagesSavesThemAndNextStartsTheNext()
		{
			Restore("QUESTM", "%QUEST_MODE%");
			Enter("%QUEST_MODE%");
			PlayStage(0, true, true);

			GameData saved = GameData.Load(Game.SavePath);
			Assert.True(saved.GetStage(0).IsCleared());
			Assert.Equal(GameData.StageUnlockState.NewlyUnlocked, saved.GetStage(3).unlockState);
			Assert.Equal(GameData.StageUnlockState.Locked, saved.GetStage(4).unlockState);
			Assert.Equal(1, Game.Scene<GameScene>().GameParams.StageIndex);
		}

		[Fact]
		public void AClearedPuzzleStageUnlocksItsNeighbours()
		{
			Restore("PUZZLE", "%PUZZLE_MODE%");
			Enter("%PUZZLE_MODE%");
			Assert.True(Game.Button("7").disabled);
			PlayStage(1000, false);

			Assert.False(Game.Button("2").disabled);
			Assert.False(Game.Button("6").disabled);
			Assert.True(Game.Button("7").disabled);
			Assert.True(GameData.Load(Game.SavePath).GetStage(1000).IsCleared());
		}

		[Fact]
		public void AVaultEndingIsShownOnceAndATapLeavesIt()
		{
			Restore("QUESTM", "%QUEST_MODE%");
			GameState.Current.UnlockStage(49);	// as clearing stage 28's bonus objective does
			Enter("%QUEST_MODE%");
			PlayStage(49, false);
			Assert.True(Main.endSequenceMenu.IsVisible());
			Assert.Contains(DrawLog.Entries, e => e.Contains("England"));

			Game.Tap(new Vector2(272, 480));
			Game.Frames(150);
			Assert.False(Main.endSequenceMenu.IsVisible());
			Assert.True(Main.storySelectMenu.IsVisible());
			Assert.True(GameData.Load(Game.SavePath).shownBonusVaultEnding[6]);

			PlayStage(49, false);
			Assert.False(Main.endSequenceMenu.IsVisible());
			Assert.True(Main.storySelectMenu.IsVisible());
		}

		[Fact]
		public void TheLastQuestStagesUnlockNoBonusStage()
		{
			GameData data = new GameData();
			data.UnlockStage(Progression.GetStagePrimaryUnlock(28));
			Assert.Equal(GameData.StageUnlockState.NewlyUnlocked, data.GetStage(29).unlockState);
			Assert.Equal(GameData.StageUnlockState.Locked, data.GetStage(30).unlockState);
		}

		[Fact]
		public void AStageFromTheEditorLinkRestartsTheGameWithIt()
		{
			Game.StartMenu(MenuScene.MenuState.MainMenu);
			Game.Press("%QUICK_PLAY%");
			Game.Press("%CONTINUE%");
			Game.Press("%HISCORE_PLAY%", 150);
			GameScene game = Game.Scene<GameScene>();

			DebugComms.SetPendingMessage("# from the editor\nStartAtBottom\nTargetBlockSize 3 2\nSecondaryTargetScore 5000\n"
				+ "Data ..+....<..\nData BH.-.*004000*004000...G\nData ...!S*004000G.P.\n");
			Game.Frames(1);
			Assert.Equal(GameScene.FlowState.RoundIntro, game.State);
			GameScene.Target[] targets = game.GetAllTargets();
			Assert.Equal(3, ((GameScene.BlockSizeTarget)targets[0]).width);
			Assert.Equal(5000, ((GameScene.ScoreTarget)targets[1]).score);
			Assert.True(targets[1].optional);
			GameGrid.Cell[,] cells = game.grid.cells;
			Assert.Equal(GameGrid.CellSpecial.Hallmark, cells[0, 1].special);
			Assert.Equal(GameGrid.CellType.Solid, cells[2, 1].type);
			Assert.Equal(GameGrid.CellType.SolidFixed, cells[2, 2].type);
			Assert.Equal(GameGrid.CellSpecial.GravityLeft, cells[7, 2].special);
			Assert.Equal(GameGrid.CellType.Silver, cells[4, 0].type);
			Assert.Equal(2, cells[4, 0].width);
			Assert.Equal(2, cells[4, 0].height);
		}
	}
}
