/*
 * Feeds stage text to GameScene.LoadStage and checks the targets and grid cells it builds. It also
 * checks that a command missing its argument throws.
 */
using System;
using System.Linq;
using Xunit;

namespace Ingots.Tests
{
	public class StageTests
	{
		static GameScene NewQuestScene()
		{
			Game.FreshStart();
			// A fresh save and a Story scene for stage 20 give LoadStage a scene to fill.
			return new GameScene(new GameScene.GameParameters { gameType = GameScene.GameType.Story, StageIndex = 20 });
		}

		[Fact]
		public void StageTextBuildsTargetsAndBlocks()
		{
			GameScene scene = NewQuestScene();
			// The comment line and the whitespace-only line are skipped. With StartAtBottom, the
			// last Data line becomes row 0 and earlier lines sit above it, as the row checks below
			// show.
			scene.LoadStage(new[] { "# a stage", " \t", "TargetScore 5000", "SecondaryTargetBlockSize 2 2", "StartAtBottom", "Data B*000001", "Data B*000000SH+" }, false);

			GameScene.Target[] targets = scene.GetAllTargets();
			Assert.Equal(5000, ((GameScene.ScoreTarget)targets[0]).score);
			// The secondary target is a block-size target marked optional.
			Assert.True(targets[1] is GameScene.BlockSizeTarget && targets[1].optional);

			GameGrid.Cell[,] cells = scene.grid.cells;
			Assert.Equal(GameGrid.CellType.Bronze, cells[0, 0].type);
			Assert.Equal(2, cells[0, 0].width);
			Assert.Equal(GameGrid.CellType.Slave, cells[1, 0].type);
			Assert.Equal(GameGrid.CellType.Silver, cells[2, 0].type);
			Assert.Equal(GameGrid.CellSpecial.Hallmark, cells[2, 0].special);
			Assert.Equal(GameGrid.CellType.SolidFixed, cells[3, 0].type);
			Assert.Equal(GameGrid.CellType.Bronze, cells[0, 1].type);
			Assert.Equal(GameGrid.CellType.Slave, cells[1, 1].type);
		}

		[Fact]
		public void AMalformedStageCommandThrows()
		{
			GameScene scene = NewQuestScene();
			// TargetScore with no number throws a plain Exception.
			Assert.Throws<Exception>(() => scene.LoadStage(new[] { "TargetScore" }, false));
		}
	}
}
