using System;
using System.Collections.Generic;
using PSSCommon;
using Sce.PlayStation.Core;

namespace Ingots
{
	/// <summary>
	/// The play field: 10 columns of 80 cells, row 0 at the bottom. A block is a master cell (its
	/// bottom-left) with a width and height; its other cells are slaves pointing at it.
	/// </summary>
	public class GameGrid : Actor
	{
		public enum CellType { Empty, Bronze, Silver, Gold, Single, Solid, SolidFixed, Slave }
		public enum CellSpecial { None, Hallmark, Bomb, PhilosophersStone, GravityLeft, GravityRight }
		public enum CellState { Ok, Falling, Exploding }
		public enum Direction { Down, Left, Right }

		public struct Cell
		{
			public CellType type;
			public CellSpecial special;
			public CellState state;
			public bool needsCombine;
			public int width;
			public int height;
			public int masterX;
			public int masterY;
		}

		public const int gridWidth = 10;
		public const int gridHeight = 80;

		public Cell[,] cells = new Cell[gridWidth, gridHeight];
		public int playareaHeight = 40;
		public bool fallingAllowed = false;
		public Direction gravityDirection = Direction.Down;
		public bool muteCombineSounds = false;
		public bool anyFalling = false;
		public float bombEffectTime = 0.0f;
		public List<Vector2> activePhilosophersStones = new List<Vector2>();
		public int creditsPage = 0;
		public static string[][] creditsStrings = new string[][] { new string[] { } };

		public GameGrid()
		{
			Clear(true);
		}

		public void Clear(bool full) { }
		public void GenerateStage(int rows) { }
		public void DropSpecialBlock(float worldX, CellSpecial special) { }
		public CellType GetMinCellType() { return CellType.Empty; }
		public void ResolveToMaster(ref int x, ref int y) { }
		public bool IsGridEmpty() { return true; }
		public CellState GetActualCellState(int x, int y) { return CellState.Ok; }
		public CellType GetActualCellType(int x, int y) { return CellType.Empty; }
		public Vector3 GetWorldSpaceCellPos(int x, int y) { return Vector3.Zero; }
		public bool ResolveTouchPoint(Vector2 screen, out Vector2 world, bool ignoreBounds) { world = Vector2.Zero; return false; }
		public void AssignCreditsTextIndices() { }
		public int GetScoreTotalOfCurrentBlocks() { return 0; }
		public void SetupCell(int x, int y, CellType type, CellSpecial special = CellSpecial.None) { }
		public void SetupSlaveCell(int x, int y, int masterX, int masterY) { }
		public void ValidateCells() { }
		public void SetBasePosOffset(Vector3 offset) { }
		public void RenderEffects() { }
	}
}
