/*
 * Plays puzzle rounds built from stage text and checks the grid's rules through cell contents and
 * draw-log entries. Play starts fresh, creates a Puzzle GameScene, loads the stage and runs 120
 * intro frames. TapCell turns a cell into a screen point through the active camera and taps it
 * there. ScoreShown looks for drawn score text. Cells are read as cells[x, y], with y = 0 the
 * bottom row.
 */
using System.Linq;
using PSSCommon;
using Xunit;
using CellType = Ingots.GameGrid.CellType;

namespace Ingots.Tests
{
	/// <summary>
	/// The play field's rules, played through a puzzle round: a stage from stage text, frames and
	/// taps at the blocks' screen positions.
	/// </summary>
	public class GameGridTests
	{
		/// <summary>
		/// Set by Play; Grid and TapCell read it, so every test calls Play first.
		/// </summary>
		GameScene scene;

		GameGrid Grid { get { return scene.grid; } }

		/// <summary>Loads the stage (its last Data line is row 0) and plays the intro.</summary>
		void Play(params string[] stage)
		{
			Game.FreshStart();
			scene = new GameScene(new GameScene.GameParameters { gameType = GameScene.GameType.Puzzle, StageIndex = 1000 });
			HSScene.SetActiveScene(scene);
			// The given lines replace the stage the scene started with; the assertion after 120
			// frames requires the intro to have reached Playing.
			scene.LoadStage(stage, false);
			Game.Frames(120);
			Assert.Equal(GameScene.FlowState.Playing, scene.State);
		}

		void TapCell(int x, int y, int settleFrames = 30)
		{
			// Maps the cell's world position through the active camera to the screen; Xy drops
			// depth so Tap gets a touch point.
			Game.Tap(Camera.GetActiveCamera().Project(Grid.GetWorldSpaceCellPos(x, y)).Xy);
			Game.Frames(settleFrames);
		}

		void AssertBlock(int x, int y, CellType type, int width, int height)
		{
			Assert.Equal(type, Grid.cells[x, y].type);
			Assert.Equal(width, Grid.cells[x, y].width);
			Assert.Equal(height, Grid.cells[x, y].height);
		}

		static bool ScoreShown(int score)
		{
			// Matches a drawn text entry that starts with the quoted dollar amount, e.g. score 320
			// matches entries beginning text "$320".
			return DrawLog.Entries.Any(e => e.StartsWith("text \"$" + score + "\""));
		}

		[Fact]
		public void ATappedBlockIsScoredByItsAreaSquaredAndTheBlocksAboveFall()
		{
			// The bottom Data line is row 0, so the silver lands at (0,0) as a 2x2 block, with the
			// gold two rows up.
			Play("StartAtBottom",
				"Data G.........",
				"Data *000000*000000",
				"Data S*000000");
			AssertBlock(0, 0, CellType.Silver, 2, 2);
			Assert.Contains(DrawLog.Entries, e => e.StartsWith("image Tiles"));

			// Tapping (1,1), inside the 2x2 silver, removes the whole block: area squared times
			// 20, 4 * 4 * 20 = 320; the gold then falls to (0,0), leaving (1,0) empty.
			TapCell(1, 1);
			Assert.True(ScoreShown(2 * 2 * (2 * 2) * 20));
			AssertBlock(0, 0, CellType.Gold, 1, 1);
			Assert.Equal(CellType.Empty, Grid.cells[1, 0].type);
		}

		[Fact]
		public void SettledBlocksOfOneMetalMergeOnlyIntoRectangles()
		{
			// Column 8 holds three gold cells in an L: a 2x1 bottom row and one cell above. An L
			// is no rectangle, so they stay as two blocks.
			Play("StartAtBottom",
				"Data B*000001......G.",
				"Data B*000000......G*008000");
			AssertBlock(0, 0, CellType.Bronze, 2, 2);
			// (1,1) is covered by the 2x2 bronze at (0,0), so its own type is Slave, not Bronze.
			Assert.Equal(CellType.Slave, Grid.cells[1, 1].type);
			AssertBlock(8, 0, CellType.Gold, 2, 1);
			AssertBlock(8, 1, CellType.Gold, 1, 1);
		}

		[Fact]
		public void RemoveInOrderRefusesATapOnAHigherMetal()
		{
			// Under TargetRemoveInOrder a tap on the silver at (2,0) is refused while bronze
			// remains; the bronze at (0,0) can then be removed.
			Play("TargetRemoveInOrder", "StartAtBottom", "Data B.S.......");
			TapCell(2, 0);
			AssertBlock(2, 0, CellType.Silver, 1, 1);
			TapCell(0, 0);
			Assert.Equal(CellType.Empty, Grid.cells[0, 0].type);
		}

		[Fact]
		public void ABombDestroysAndScoresTheMetalWithinTwoCells()
		{
			Play("StartAtBottom",
				"Data B.........",
				"Data B!S..G....");
			// With one settle frame the bomb effect is caught still running; the 40 frames after
			// it let it reach 0.
			TapCell(1, 0, 1);
			Assert.True(Grid.bombEffectTime > 0);
			Game.Frames(40);
			Assert.Equal(0, Grid.bombEffectTime);
			Assert.Equal(CellType.Empty, Grid.cells[0, 0].type);
			Assert.Equal(CellType.Empty, Grid.cells[1, 0].type);
			Assert.Equal(CellType.Empty, Grid.cells[2, 0].type);
			// The gold at x = 5 lies more than two cells from the bomb at x = 1 and survives.
			AssertBlock(5, 0, CellType.Gold, 1, 1);
			// The bronze column (area 2, 2 * 2 * 10 = 40) plus the 1x1 silver (20) gives 60.
			Assert.True(ScoreShown(2 * 2 * 10 + 20));
		}

		[Fact]
		public void AMagnetTurnsTheBlocksTouchingItOneGradeUpAndTheyMerge()
		{
			Play("StartAtBottom", "Data SBPG......");
			// One settle frame, so the P cell's effect is still listed as active before 60 more
			// frames clear it.
			TapCell(2, 0, 1);
			Assert.Single(Grid.activePhilosophersStones);
			Game.Frames(60);
			Assert.Empty(Grid.activePhilosophersStones);
			Assert.Equal(CellType.Empty, Grid.cells[2, 0].type);
			// The bronze at (1,0) goes up to silver and merges with the silver at (0,0) into a 2x1
			// block; the gold at (3,0) stays a 1x1 gold.
			AssertBlock(0, 0, CellType.Silver, 2, 1);
			AssertBlock(3, 0, CellType.Gold, 1, 1);
		}

		[Fact]
		public void ABlockFallingFurtherThanTheMaxDropExplodes()
		{
			// The three silvers merge into a 1x3 at (0,1). Removing it drops the gold from row 4
			// to row 1, three rows, which is more than the max drop of 2, so the gold explodes and
			// the target fails.
			Play("TargetMaxDrop 2", "StartAtBottom",
				"Data G.........",
				"Data S.........",
				"Data S.........",
				"Data S.........",
				"Data B.........");
			AssertBlock(0, 1, CellType.Silver, 1, 3);
			TapCell(0, 2, 60);
			Assert.True(ScoreShown(3 * 3 * 20));
			AssertBlock(0, 0, CellType.Bronze, 1, 1);
			Assert.Equal(CellType.Empty, Grid.cells[0, 1].type);
			Assert.DoesNotContain(Grid.cells.Cast<GameGrid.Cell>(), c => c.type == CellType.Gold);
			Assert.True(scene.GetAllTargets()[0].failed);
		}
	}
}
