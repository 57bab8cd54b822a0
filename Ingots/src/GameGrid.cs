using System;
using System.Collections.Generic;
using PSSCommon;
using Sce.PlayStation.Core;

namespace Ingots
{
	/// <summary>
	/// The play field: 10 columns of 80 cells, row 0 at the bottom. A block is a master cell (its
	/// bottom-left) with a width and height; its other cells are slaves pointing at it. In the world
	/// a cell is one unit, the floor is at y = -40 and the columns are centred on x = 0 plus the
	/// base offset, on the plane z = 0.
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
			
			// Master cells only.
			public bool landed;			// has settled once, so its next landing is reported
			public int distance;		// cells moved since it last settled
			public float offset;		// how far it is drawn behind its cells, along the gravity
			public float speed;
			public float timer;			// seconds left while Exploding
			public string creditsText;
		}

		public const int gridWidth = 10;
		public const int gridHeight = 80;
		
		const float FallAcceleration	= 90.0f;	// cells per second per second
		const float MaxFallSpeed		= 30.0f;	// one cell a frame at most
		const float BombEffectLength	= 0.75f;
		const float StoneEffectLength	= 1.0f;

		public Cell[,] cells = new Cell[gridWidth, gridHeight];
		public int playareaHeight = 40;
		public bool fallingAllowed = false;
		public Direction gravityDirection = Direction.Down;
		public bool muteCombineSounds = false;
		public bool anyFalling = false;
		public float bombEffectTime = 0.0f;
		public List<Vector2> activePhilosophersStones = new List<Vector2>();
		public int creditsPage = 0;
		public static string[][] creditsStrings = new string[][]
		{
			new string[] { "CREDITS", "GAME DESIGN", "PROGRAMMING", "ART" },
			new string[] { "MUSIC", "SOUND EFFECTS", "STAGE DESIGN", "TESTING" },
			new string[] { "LOCALISATION", "PRODUCTION", "THANK YOU FOR PLAYING" },
		};
		
		private Vector3 basePosOffset;
		private Vector3 bombPos;
		private List<TouchManager.Touch> touchesDown = new List<TouchManager.Touch>();

		public GameGrid()
		{
			Clear(true);
		}
		
		private GameScene Scene
		{
			get { return HSScene.GetActiveScene() as GameScene; }
		}
		
		private static bool IsMetal( CellType type )
		{
			return type >= CellType.Bronze && type <= CellType.Gold;
		}
		
		private bool IsMaster( int x, int y )
		{
			return cells[x,y].type != CellType.Empty && cells[x,y].type != CellType.Slave;
		}

		public void Clear(bool full)
		{
			Array.Clear( cells, 0, cells.Length );
			
			if( full )
			{
				gravityDirection	= Direction.Down;
				bombEffectTime		= 0;
				activePhilosophersStones.Clear();
				basePosOffset		= Vector3.Zero;
			}
		}
		
		/// <summary>
		/// Rows of random metal cells above the play area, to drop in like a stage.
		/// </summary>
		public void GenerateStage(int rows)
		{
			for( int y = playareaHeight; y < Math.Min( playareaHeight + rows, gridHeight ); y++ )
			{
				for( int x = 0; x < gridWidth; x++ )
				{
					SetupCell( x, y, (CellType)HSSystem.GenericPRNG.Next( (int)CellType.Bronze, (int)CellType.Gold + 1 ) );
				}
			}
		}
		
		public void DropSpecialBlock(float worldX, CellSpecial special)
		{
			int x	= Math.Min( Math.Max( (int)Math.Floor( worldX - basePosOffset.X + gridWidth*0.5f ), 0 ), gridWidth-1 );
			
			if( cells[x,playareaHeight].type != CellType.Empty )
			{
				if( special == CellSpecial.Bomb )
				{
					Scene.NotifyBombWasted();
				}
				return;
			}
			
			SetupCell( x, playareaHeight, CellType.Single, special );
		}
		
		/// <summary>
		/// The lowest metal left in the grid, or Empty.
		/// </summary>
		public CellType GetMinCellType()
		{
			CellType min	= CellType.Empty;
			
			foreach( Cell c in cells )
			{
				if( IsMetal( c.type ) && ( min == CellType.Empty || c.type < min ) )
				{
					min	= c.type;
				}
			}
			return min;
		}
		
		public void ResolveToMaster(ref int x, ref int y)
		{
			if( cells[x,y].type == CellType.Slave )
			{
				int masterX	= cells[x,y].masterX;
				y	= cells[x,y].masterY;
				x	= masterX;
			}
		}
		
		public bool IsGridEmpty()
		{
			return GetMinCellType() == CellType.Empty;
		}
		
		public CellState GetActualCellState(int x, int y)
		{
			ResolveToMaster( ref x, ref y );
			return cells[x,y].state;
		}
		
		public CellType GetActualCellType(int x, int y)
		{
			ResolveToMaster( ref x, ref y );
			return cells[x,y].type;
		}
		
		/// <summary>
		/// The world position of a cell's centre.
		/// </summary>
		public Vector3 GetWorldSpaceCellPos(int x, int y)
		{
			return basePosOffset + new Vector3( x - gridWidth*0.5f + 0.5f, y - playareaHeight + 0.5f, 0 );
		}
		
		/// <summary>
		/// Where a screen pixel's ray through the active camera meets the grid's plane. False if it
		/// misses, or, unless ignoreBounds, if the point is outside the grid's columns and rows.
		/// </summary>
		public bool ResolveTouchPoint(Vector2 screen, out Vector2 world, bool ignoreBounds)
		{
			Vector3 origin, direction;
			Camera.GetActiveCamera().GetRay( screen, out origin, out direction );
			
			world	= ( origin - direction*( origin.Z/direction.Z ) ).Xy;
			
			Vector3 min, max;
			GetBoundingBox( out min, out max );
			
			return direction.Z < 0 && ( ignoreBounds || ( world.X >= min.X && world.X < max.X && world.Y >= min.Y && world.Y < max.Y ) );
		}
		
		/// <summary>
		/// Gives the current credits page's lines to the blocks, in reading order.
		/// </summary>
		public void AssignCreditsTextIndices()
		{
			var	blocks	= new List<int>();
			
			for( int y = 0; y < gridHeight; y++ )
			{
				for( int x = 0; x < gridWidth; x++ )
				{
					cells[x,y].creditsText	= null;
					if( IsMaster( x, y ) )
					{
						blocks.Add( y*gridWidth + x );
					}
				}
			}
			
			// Top edge first, then left to right.
			blocks.Sort( (a, b) =>
			{
				int topA	= a/gridWidth + cells[a%gridWidth,a/gridWidth].height;
				int topB	= b/gridWidth + cells[b%gridWidth,b/gridWidth].height;
				return topA != topB ? topB.CompareTo( topA ) : ( a%gridWidth ).CompareTo( b%gridWidth );
			} );
			
			string[] lines	= creditsStrings[creditsPage];
			
			for( int i = 0; i < Math.Min( lines.Length, blocks.Count ); i++ )
			{
				cells[blocks[i]%gridWidth,blocks[i]/gridWidth].creditsText	= lines[i];
			}
		}
		
		/// <summary>
		/// What NotifyCellDestroyed would score for every block left, with a multiplier of 1.
		/// </summary>
		public int GetScoreTotalOfCurrentBlocks()
		{
			int total	= 0;
			
			foreach( Cell c in cells )
			{
				if( IsMetal( c.type ) )
				{
					int size	= c.width*c.height;
					total	+= size*size*(int)c.type*10;
				}
			}
			return total;
		}
		
		public void SetupCell(int x, int y, CellType type, CellSpecial special = CellSpecial.None)
		{
			cells[x,y]	= new Cell { type = type, special = special, width = 1, height = 1, masterX = x, masterY = y };
		}
		
		public void SetupSlaveCell(int x, int y, int masterX, int masterY)
		{
			cells[x,y]	= new Cell { type = CellType.Slave, masterX = masterX, masterY = masterY };
		}
		
		/// <summary>
		/// Throws if a block's rectangle is not made of its own slaves, or a slave has no block.
		/// </summary>
		public void ValidateCells()
		{
			for( int y = 0; y < gridHeight; y++ )
			{
				for( int x = 0; x < gridWidth; x++ )
				{
					int masterX	= x;
					int masterY	= y;
					ResolveToMaster( ref masterX, ref masterY );
					Cell master	= cells[masterX,masterY];
					
					bool valid	= IsMaster( masterX, masterY ) && x < masterX + master.width && y < masterY + master.height;
					
					if( IsMaster( x, y ) )
					{
						for( int j = 0; j < master.height && valid; j++ )
						{
							for( int i = 0; i < master.width && valid; i++ )
							{
								int slaveX	= x + i;
								int slaveY	= y + j;
								ResolveToMaster( ref slaveX, ref slaveY );
								valid	= slaveX == x && slaveY == y;
							}
						}
					}
					
					if( cells[x,y].type != CellType.Empty && !valid )
					{
						throw new Exception( "Malformed block at " + x + "," + y + "!" );
					}
				}
			}
		}
		
		public void SetBasePosOffset(Vector3 offset)
		{
			basePosOffset	= offset;
		}
		
		public override void GetBoundingBox(out Vector3 min, out Vector3 max)
		{
			min	= GetWorldSpaceCellPos( 0, 0 ) - new Vector3( 0.5f );
			max	= GetWorldSpaceCellPos( gridWidth-1, gridHeight-1 ) + new Vector3( 0.5f );
		}
		
		public override void Simulate()
		{
			base.Simulate();
			
			if( Scene.gamePaused )
			{
				touchesDown.Clear();
				return;
			}
			
			// A tap is a touch that went down while the grid was running and lifted near where it
			// went down; anything else is a drag.
			foreach( var touch in TouchManager.ActiveTouches )
			{
				Vector2 world;
				
				if( touch.New )
				{
					touchesDown.Add( touch );
				}
				else if( !touch.Active && touchesDown.Remove( touch ) &&
					( touch.Position - touch.InitialPosition ).Length() <= Settings.TapRadius &&
					ResolveTouchPoint( touch.Position, out world, false ) )
				{
					Vector3 local	= world.Xy0 - GetWorldSpaceCellPos( 0, 0 );
					TapCell( (int)Math.Floor( local.X + 0.5f ), (int)Math.Floor( local.Y + 0.5f ) );
				}
			}
			
			UpdateEffects();
			
			anyFalling	= false;
			
			if( fallingAllowed )
			{
				UpdateFalling();
			}
			
			for( int y = 0; y < gridHeight; y++ )
			{
				for( int x = 0; x < gridWidth; x++ )
				{
					if( cells[x,y].needsCombine && cells[x,y].state == CellState.Ok && cells[x,y].landed )
					{
						cells[x,y].needsCombine	= TryCombine( x, y );
					}
				}
			}
		}
		
		private void TapCell( int x, int y )
		{
			if( cells[x,y].type == CellType.Empty )
			{
				return;
			}
			
			ResolveToMaster( ref x, ref y );
			Cell c	= cells[x,y];
			
			if( c.type == CellType.Solid || c.type == CellType.SolidFixed || c.state != CellState.Ok )
			{
				return;
			}
			
			int hallmarks	= 0;
			for( int j = 0; j < c.height; j++ )
			{
				for( int i = 0; i < c.width; i++ )
				{
					if( cells[x+i,y+j].special == CellSpecial.Hallmark )
					{
						hallmarks++;
					}
				}
			}
			
			GameScene gameScene	= Scene;
			
			if( !gameScene.VerifyCellTap( c.type, c.width, c.height, hallmarks ) )
			{
				return;
			}
			
			muteCombineSounds	= false;
			gameScene.NotifyCellTapped( c.type );
			
			switch( c.type == CellType.Single ? c.special : CellSpecial.None )
			{
			case CellSpecial.Bomb:
			{
				TriggerBomb( x, y );
				break;
			}
			case CellSpecial.PhilosophersStone:
			{
				Assets.Common.PhilosophersStonePowerup.PlayOneShot();
				cells[x,y].state	= CellState.Exploding;
				cells[x,y].timer	= StoneEffectLength;
				activePhilosophersStones.Add( new Vector2( x, y ) );
				break;
			}
			case CellSpecial.GravityLeft:
			case CellSpecial.GravityRight:
			{
				Assets.Common.GravityPowerup.PlayOneShot();
				gravityDirection	= c.special == CellSpecial.GravityLeft ? Direction.Left : Direction.Right;
				RemoveBlock( x, y, true );
				break;
			}
			default:
			{
				RemoveBlock( x, y, true );
				break;
			}
			}
		}
		
		/// <summary>
		/// The shockwave reaches the metal blocks within two cells: those one cell away go at half
		/// time, those two away at the end, when the bomb itself goes.
		/// </summary>
		private void TriggerBomb( int bombX, int bombY )
		{
			int targets	= 0;
			
			for( int d = 1; d <= 2; d++ )
			{
				for( int y = Math.Max( bombY-d, 0 ); y <= Math.Min( bombY+d, gridHeight-1 ); y++ )
				{
					for( int x = Math.Max( bombX-d, 0 ); x <= Math.Min( bombX+d, gridWidth-1 ); x++ )
					{
						int masterX	= x;
						int masterY	= y;
						ResolveToMaster( ref masterX, ref masterY );
						
						if( IsMetal( cells[masterX,masterY].type ) && cells[masterX,masterY].state != CellState.Exploding )
						{
							cells[masterX,masterY].state	= CellState.Exploding;
							cells[masterX,masterY].timer	= BombEffectLength*d*0.5f;
							targets++;
						}
					}
				}
			}
			
			cells[bombX,bombY].state	= CellState.Exploding;
			cells[bombX,bombY].timer	= BombEffectLength;
			bombEffectTime				= BombEffectLength;
			bombPos						= GetWorldSpaceCellPos( bombX, bombY );
			
			Assets.Common.Shockwave_Start.PlayOneShot();
			
			if( targets > 0 )
			{
				Assets.Common.Shockwave_Split[Math.Min( targets, 3 )-1].PlayOneShot();
				Scene.NotifyBombUsed();
			}
			else
			{
				Scene.NotifyBombWasted();
			}
		}
		
		/// <summary>
		/// Counts down exploding blocks: shockwave targets and bombs are destroyed, stones turn
		/// the metal blocks touching them one grade up and go.
		/// </summary>
		private void UpdateEffects()
		{
			bombEffectTime	= Math.Max( bombEffectTime - Time.FrameTime, 0 );
			
			for( int y = 0; y < gridHeight; y++ )
			{
				for( int x = 0; x < gridWidth; x++ )
				{
					if( !IsMaster( x, y ) || cells[x,y].state != CellState.Exploding )
					{
						continue;
					}
					
					cells[x,y].timer	-= Time.FrameTime;
					
					if( cells[x,y].timer > 0 )
					{
						continue;
					}
					
					if( cells[x,y].special == CellSpecial.Bomb )
					{
						Assets.Common.Shockwave_LastTileFall.PlayOneShot();
					}
					else if( cells[x,y].special == CellSpecial.PhilosophersStone )
					{
						int[] touching	= { x-1, y, x+1, y, x, y-1, x, y+1 };
						
						for( int i = 0; i < touching.Length; i += 2 )
						{
							int blockX	= touching[i];
							int blockY	= touching[i+1];
							
							if( blockX >= 0 && blockX < gridWidth && blockY >= 0 && blockY < gridHeight )
							{
								ResolveToMaster( ref blockX, ref blockY );
								
								if( cells[blockX,blockY].type == CellType.Bronze || cells[blockX,blockY].type == CellType.Silver )
								{
									cells[blockX,blockY].type++;
									cells[blockX,blockY].needsCombine	= true;
								}
							}
						}
						
						activePhilosophersStones.Remove( new Vector2( x, y ) );
					}
					
					RemoveBlock( x, y, true );
				}
			}
		}
		
		/// <summary>
		/// Moves every loose block a cell along the gravity when its way is clear, nearest blocks
		/// first so stacks move together, and lands those that stop.
		/// </summary>
		private void UpdateFalling()
		{
			int dx	= gravityDirection == Direction.Left ? -1 : gravityDirection == Direction.Right ? 1 : 0;
			int dy	= dx == 0 ? -1 : 0;
			
			for( int i = 0; i < gridWidth*gridHeight; i++ )
			{
				int x	= dy < 0 ? i%gridWidth : dx < 0 ? i/gridHeight : gridWidth-1 - i/gridHeight;
				int y	= dy < 0 ? i/gridWidth : i%gridHeight;
				
				if( !IsMaster( x, y ) || cells[x,y].type == CellType.SolidFixed || cells[x,y].state == CellState.Exploding )
				{
					continue;
				}
				
				if( cells[x,y].state == CellState.Falling )
				{
					cells[x,y].speed	= Math.Min( cells[x,y].speed + FallAcceleration*Time.FrameTime, MaxFallSpeed );
					cells[x,y].offset	-= cells[x,y].speed*Time.FrameTime;
					
					if( cells[x,y].offset > 0 )
					{
						anyFalling	= true;
						continue;
					}
				}
				
				if( CanMove( x, y, dx, dy ) )
				{
					cells[x,y].state	= CellState.Falling;
					cells[x,y].offset	+= 1;
					cells[x,y].distance++;
					MoveBlock( x, y, dx, dy );
					anyFalling	= true;
				}
				else if( cells[x,y].state == CellState.Falling || !cells[x,y].landed )
				{
					Land( x, y );
				}
			}
			
			if( !anyFalling )
			{
				gravityDirection	= Direction.Down;
			}
		}
		
		private bool CanMove( int x, int y, int dx, int dy )
		{
			// The first cell of the row or column the block would move into.
			int nextX	= dx > 0 ? x + cells[x,y].width : x + dx;
			int nextY	= y + dy;
			
			if( nextX < 0 || nextX >= gridWidth || nextY < 0 )
			{
				return false;
			}
			
			for( int i = 0; i < ( dx == 0 ? cells[x,y].width : cells[x,y].height ); i++ )
			{
				if( cells[dx == 0 ? nextX + i : nextX, dx == 0 ? nextY : nextY + i].type != CellType.Empty )
				{
					return false;
				}
			}
			return true;
		}
		
		private void MoveBlock( int x, int y, int dx, int dy )
		{
			int width	= cells[x,y].width;
			int height	= cells[x,y].height;
			var block	= new Cell[width, height];
			
			for( int j = 0; j < height; j++ )
			{
				for( int i = 0; i < width; i++ )
				{
					block[i,j]	= cells[x+i,y+j];
					cells[x+i,y+j]	= new Cell();
				}
			}
			
			for( int j = 0; j < height; j++ )
			{
				for( int i = 0; i < width; i++ )
				{
					block[i,j].masterX	= x + dx;
					block[i,j].masterY	= y + dy;
					cells[x+dx+i,y+dy+j]	= block[i,j];
				}
			}
		}
		
		private void Land( int x, int y )
		{
			Cell c	= cells[x,y];
			
			cells[x,y].state		= CellState.Ok;
			cells[x,y].offset		= 0;
			cells[x,y].speed		= 0;
			cells[x,y].distance		= 0;
			cells[x,y].landed		= true;
			cells[x,y].needsCombine	= IsMetal( c.type );
			
			if( c.distance == 0 )
			{
				return;
			}
			
			if( c.type == CellType.Single )
			{
				Assets.Common.SpecialBlockLand.PlayOneShot();
			}
			else if( gravityDirection == Direction.Down )
			{
				Assets.Common.BlockLand.PlayOneShot();
			}
			else
			{
				Assets.Common.BlockLandSideways.PlayOneShot();
			}
			
			// The first drop into the grid is not reported.
			if( c.landed )
			{
				bool explode;
				Scene.NotifyCellFall( x, y, c.type, c.distance, out explode );
				
				if( explode )
				{
					RemoveBlock( x, y, false );
				}
			}
		}
		
		/// <summary>
		/// Merges a settled metal block with a settled neighbour of its metal when the two make an
		/// exact rectangle; the merged block is checked again.
		/// </summary>
		private bool TryCombine( int x, int y )
		{
			Cell c	= cells[x,y];
			int[] neighbours	= { x + c.width, y, x - 1, y, x, y + c.height, x, y - 1 };
			
			for( int n = 0; n < neighbours.Length; n += 2 )
			{
				int otherX	= neighbours[n];
				int otherY	= neighbours[n+1];
				
				if( otherX < 0 || otherX >= gridWidth || otherY < 0 || otherY >= gridHeight )
				{
					continue;
				}
				
				ResolveToMaster( ref otherX, ref otherY );
				Cell other	= cells[otherX,otherY];
				
				if( other.type != c.type || other.state != CellState.Ok || !other.landed )
				{
					continue;
				}
				
				int left	= Math.Min( x, otherX );
				int bottom	= Math.Min( y, otherY );
				int width	= Math.Max( x + c.width, otherX + other.width ) - left;
				int height	= Math.Max( y + c.height, otherY + other.height ) - bottom;
				
				if( width*height != c.width*c.height + other.width*other.height )
				{
					continue;
				}
				
				// Specials (hallmarks) stay on their cells.
				for( int j = 0; j < height; j++ )
				{
					for( int i = 0; i < width; i++ )
					{
						cells[left+i,bottom+j].type		= CellType.Slave;
						cells[left+i,bottom+j].masterX	= left;
						cells[left+i,bottom+j].masterY	= bottom;
						cells[left+i,bottom+j].needsCombine	= false;
					}
				}
				
				cells[left,bottom].type			= c.type;
				cells[left,bottom].width		= width;
				cells[left,bottom].height		= height;
				cells[left,bottom].creditsText	= c.creditsText ?? other.creditsText;
				
				if( !muteCombineSounds )
				{
					Assets.Common.BlockFormed[Math.Min( width*height, 6 )-2].PlayOneShot();
				}
				
				// The merged block is checked again: through this cell's flag when it is the new
				// master, else through the flag set here.
				cells[left,bottom].needsCombine	= true;
				return left == x && bottom == y;
			}
			return false;
		}
		
		/// <summary>
		/// Empties a block's cells, scoring it through the scene when notify is set, with an
		/// explosion for metal.
		/// </summary>
		private void RemoveBlock( int x, int y, bool notify )
		{
			Cell c	= cells[x,y];
			GameScene gameScene	= Scene;
			Vector3 min	= GetWorldSpaceCellPos( x, y ) - new Vector3( 0.5f, 0.5f, 0 );
			Vector3 max	= GetWorldSpaceCellPos( x + c.width-1, y + c.height-1 ) + new Vector3( 0.5f, 0.5f, 0 );
			
			if( notify )
			{
				gameScene.NotifyCellDestroyed( c.type, 1, c.width, c.height, ( min + max )*0.5f, new Vector4( min.X, min.Y, max.X, max.Y ) );
			}
			
			ParticleSystem explosion	= c.type == CellType.Gold ? gameScene.goldExplosion : c.type == CellType.Silver ? gameScene.silverExplosion : gameScene.bronzeExplosion;
			
			for( int j = 0; j < c.height; j++ )
			{
				for( int i = 0; i < c.width; i++ )
				{
					if( IsMetal( c.type ) )
					{
						explosion.Emit( GetWorldSpaceCellPos( x+i, y+j ), 10 );
					}
					cells[x+i,y+j]	= new Cell();
				}
			}
		}
		
		/// <summary>
		/// A block's centre in the world, where it is drawn.
		/// </summary>
		private Vector3 GetBlockCentre( int x, int y )
		{
			Cell c	= cells[x,y];
			Vector3 behind	= gravityDirection == Direction.Left ? new Vector3( 1, 0, 0 ) : gravityDirection == Direction.Right ? new Vector3( -1, 0, 0 ) : new Vector3( 0, 1, 0 );
			return ( GetWorldSpaceCellPos( x, y ) + GetWorldSpaceCellPos( x + c.width-1, y + c.height-1 ) )*0.5f + behind*c.offset;
		}
		
		public override void Render()
		{
			base.Render();
			
			for( int y = 0; y < gridHeight; y++ )
			{
				for( int x = 0; x < gridWidth; x++ )
				{
					if( !IsMaster( x, y ) )
					{
						continue;
					}
					
					Cell c	= cells[x,y];
					Matrix4 m	= Matrix4.Translation( GetBlockCentre( x, y ) );
					
					Shader.ActiveShader	= c.state == CellState.Exploding ? Assets.Common.ExplodingTileShader : Assets.Common.TileShader;
					
					if( c.type == CellType.Single )
					{
						HSTexture tex	= Assets.Common.PrizeBomb;
						switch( c.special )
						{
						case CellSpecial.PhilosophersStone:	tex	= Assets.Common.PrizePhilosophersStone;	break;
						case CellSpecial.GravityLeft:		tex	= Assets.Common.PrizeGravityLeft;		break;
						case CellSpecial.GravityRight:		tex	= Assets.Common.PrizeGravityRight;		break;
						}
						DrawingTools.Draw3DCube( m, Vector3.One, tex, 0xffffffff, Vector2.Zero, Vector2.One );
					}
					else
					{
						// The tiles texture holds one tile per cell type, in a row, Bronze first.
						float u	= ( (int)c.type - 1 )/8.0f;
						DrawingTools.Draw3DCube( m, new Vector3( c.width, c.height, 1 ), Assets.Gems.Tiles, 0xffffffff, new Vector2( u, 0 ), new Vector2( u + 1/8.0f, 1 ) );
					}
					
					Shader.ActiveShader	= c.state == CellState.Exploding ? Assets.Common.ExplodingHallmarkShader : Assets.Common.HallmarkShader;
					
					for( int j = 0; j < c.height; j++ )
					{
						for( int i = 0; i < c.width; i++ )
						{
							if( cells[x+i,y+j].special == CellSpecial.Hallmark )
							{
								Vector3 pos	= GetBlockCentre( x, y ) + new Vector3( i - ( c.width-1 )*0.5f, j - ( c.height-1 )*0.5f, 0.51f );
								DrawingTools.Draw3DQuad( Matrix4.Translation( pos ), Vector2.One, Assets.Gems.Tiles, 0xffffffff );
							}
						}
					}
					
					if( c.creditsText != null )
					{
						// The line is centred on the block and shrunk to fit its width.
						Camera camera	= Camera.GetActiveCamera();
						SimpleFont font	= Assets.Common.TitleFont;
						Vector3 centre	= camera.Project( GetBlockCentre( x, y ) );
						Vector3 right	= camera.Project( GetBlockCentre( x, y ) + new Vector3( c.width*0.45f, 0, 0 ) );
						Vector2 extents	= font.GetTextExtents( c.creditsText, 1.0f );
						float scale		= Math.Min( 1.0f, ( right.X - centre.X )*2/extents.X );
						
						font.DrawText( c.creditsText, centre.X - extents.X*scale*0.5f, centre.Y - extents.Y*scale*0.5f, 0.0f, 0xffffffff, scale, 1.0f );
					}
				}
			}
		}
		
		/// <summary>
		/// The bomb's shockwave and the glow of active stones, drawn by GameGridEffectProxy.
		/// </summary>
		public void RenderEffects()
		{
			if( bombEffectTime > 0 )
			{
				float radius	= 2.5f*( 1 - bombEffectTime/BombEffectLength );
				DrawingTools.Draw3DQuad( Matrix4.Translation( bombPos + new Vector3( 0, 0, 1 ) ), new Vector2( radius*2 ), Assets.Common.RingGlowTexture, 0xffffffff );
			}
			
			foreach( Vector2 stone in activePhilosophersStones )
			{
				DrawingTools.Draw3DQuad( Matrix4.Translation( GetWorldSpaceCellPos( (int)stone.X, (int)stone.Y ) + new Vector3( 0, 0, 1 ) ), new Vector2( 3 ), Assets.Common.RingGlowTexture, 0xffffffff );
			}
		}
	}
}
