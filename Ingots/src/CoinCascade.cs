/*
 * Draws and animates a cascade of scrolling coin strips, loose falling coin sprites and up to
 * three prize cubes, and hands landed prizes to the grid. Push is the input: it nudges one strip's
 * texture scroll, spawns a loose coin in that strip and shoves resting prizes over it toward
 * positive Z until they pass Z 0 and start falling. Simulate advances the coin and prize pools
 * each tick unless the active GameScene is paused. A falling prize that drops below Y -3 is
 * awarded through the grid's DropSpecialBlock and its slot is freed. Render only reads the pools
 * and scroll values.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using PSSCommon;

namespace Ingots
{
	/// <summary>
	/// 3D effect of fire-and-forget coins appearing at bottom of screen above grid,
	/// meant for player feedback from swapping a combo of gems.
	/// </summary>
	public class CoinCascade : Actor
	{
		readonly Vector2 coinSize = new Vector2( 0.5f, 0.5f );
		
		const int numStrips = 6;		// How many physical strips there are in the cascade (mustn't change this)
		/// <summary>
		/// Texture scroll amount per strip, one entry per strip. Push raises one entry and Render
		/// feeds its negation into the UV offset.
		/// </summary>
		float[] stripScroll;
		
		/// <summary>
		/// Pool slot for a falling coin sprite in the cascade's local 2D space. animFrame counts
		/// ticks and is wrapped onto 8 sprite frames when drawn.
		/// </summary>
		struct LooseCoin
		{
			public bool active;
			public Vector2 pos;
			public Vector2 vel;
			public float animFrame;
		}
		/// <summary>
		/// When every slot is active, SpawnLooseCoin drops the new coin.
		/// </summary>
		const int maxLooseCoins = 20;	// maximum loose coins to allow
		LooseCoin[] coins;
		
		public float width;		// width of coin cascade in pixels (must be multiple of numStrips)
		public float height;		// coin strip height (texture is tiled)

		/// <summary>
		/// Also used as the Y at which TrySpawnPrize places prizes.
		/// </summary>
		const float barOffset = 0.5f;
		const float barHeight = 0.5f;
		
		/// <summary>
		/// matrix holds the prize's orientation and keeps its position in AxisW. scale grows from 0
		/// to 1 after spawning and sizes the drawn cube.
		/// </summary>
		struct Prize
		{
			public bool active;
			public bool falling;
			public Matrix4 matrix;
			public Vector3 vel;
			public Vector3 rotVel;
			public float scale;
			public GameGrid.CellSpecial type;
		}
		
		public const int maxPrizes = 3;
		const float prizeSize = 1.0f;
		Prize[] prizes;
		
		System.Random prng;
		
		HSPrimitive prim;

		public CoinCascade( float cascadeWidth, float cascadeHeight )
		{
			stripScroll = new float[numStrips];
			
			coins = new LooseCoin[maxLooseCoins];
			
			prizes = new Prize[maxPrizes];
			
			prng = new System.Random();
			
			// save cascade dimensions
			width = cascadeWidth;
			height = cascadeHeight;
			
			// make mesh
			float stripWidth = width / numStrips;
			float wrapX = 0.25f;
			// Each strip quad is widened by a quarter strip on each side, so neighbouring strips
			// overlap. For example, width 6 gives stripWidth 1, extraX 0.25 and a quad spanning
			// -0.25 to 1.25 before Render moves it into place.
			float extraX = stripWidth * wrapX;
			prim = new HSPrimitive( VertexPCT.Format, HSPrimitive.PrimitiveType.TriangleList );
			// Two quads of two triangles each, stacked along -Z: the first runs from Z 0 to
			// -height with V going from wrapX down to 0, and the second runs from -height to
			// -2*height.
			VertexPCT[] v = new VertexPCT[12];
			Vector3 pos = new Vector3( -extraX, 0.0f, 0.0f );
			Vector3 xaxis = new Vector3( stripWidth + extraX*2.0f, 0.0f, 0.0f );
			Vector3 zaxis = new Vector3( 0.0f, 0.0f, -height );
			float u = 0.0f;
			float v1 = wrapX;
			float u2 = 1.0f;
			float v2 = 0.0f;
			uint transparentWhite = 0x00ffffff;
			uint normal = 0xffffffff;
			int numVerts = 0;
			// Each strip gets a random starting scroll from the shared generator, so the strips do
			// not line up.
			for( int i = 0; i < stripScroll.Length; i++ )
			{
				stripScroll[i] = (float)HSSystem.GenericPRNG.NextDouble();
			}
			v[numVerts].Position = pos;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u, v1 );
			numVerts++;
			v[numVerts].Position = pos + xaxis;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u2, v1 );
			numVerts++;
			v[numVerts].Position = pos + zaxis;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u, v2 );
			numVerts++;
			v[numVerts].Position = pos + xaxis;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u2, v1 );
			numVerts++;
			v[numVerts].Position = pos + zaxis;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u, v2 );
			numVerts++;
			v[numVerts].Position = pos + xaxis + zaxis;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u2, v2 );
			numVerts++;
			// Shifts V down by wrapX, so 0.25..0 becomes 0..-0.25 and the second quad's texture
			// continues where the first ended. The origin then moves to the first quad's far edge.
			v2 -= v1;
			v1 -= v1;
			pos += zaxis;
			v[numVerts].Position = pos;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u, v1 );
			numVerts++;
			v[numVerts].Position = pos + xaxis;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u2, v1 );
			numVerts++;
			v[numVerts].Position = pos + zaxis;
			// Far-edge vertices of the second quad use transparentWhite, whose top byte is zero,
			// while its near edge keeps normal, so the colour blends across that quad.
			v[numVerts].Colour = transparentWhite;
			v[numVerts].TexCoords0 = new Vector2( u, v2 );
			numVerts++;
			v[numVerts].Position = pos + xaxis;
			v[numVerts].Colour = normal;
			v[numVerts].TexCoords0 = new Vector2( u2, v1 );
			numVerts++;
			v[numVerts].Position = pos + zaxis;
			v[numVerts].Colour = transparentWhite;
			v[numVerts].TexCoords0 = new Vector2( u, v2 );
			numVerts++;
			v[numVerts].Position = pos + xaxis + zaxis;
			v[numVerts].Colour = transparentWhite;
			v[numVerts].TexCoords0 = new Vector2( u2, v2 );
			numVerts++;	
			prim.SetData<VertexPCT>( ref v, numVerts );
			
			
			// set all loose coins to be inactive
			for( int i = 0; i < maxLooseCoins; i++ )
			{
				coins[i].active = false;
			}
			
			for( int i = 0; i < maxPrizes; i++ )
			{
				prizes[i].active = false;
			}
		}
		
		/// <summary>
		/// X spans ±0.75*width, matching the bar's 1.5*width. Z runs from the first quad's far edge
		/// (-height) to 3.
		/// </summary>
		public override void GetBoundingBox( out Vector3 min, out Vector3 max )
		{
			min = new Vector3( -width*0.75f, -5.0f, -height );
			max = new Vector3(  width*0.75f,  5.0f,  3.0f );
		}
		
		public override void UpdateRenderSortKey()
		{
			// Shifts the key by 200 from its current value, which changes where this actor is
			// ordered among others.
			RenderSortKey += 200.0f;
		}

		// receives a screen X position
		// adds a falling coin
		public void Push( float x )
		{
			float stripWidth = width / numStrips;

			// Converts the centred X (-width/2..width/2) to a strip index and clamps it. For
			// example, width 6 and x 0.4 give (0.4+3)/1 = 3, and x 5 gives 8, which is clamped to
			// 5.
			int strip = (int)( ( x + width * 0.5f ) / stripWidth );
			strip = Math.Min( Math.Max( strip, 0 ), numStrips - 1 );
			const float stripMove = 0.25f;
			// randomPush is in [0, 0.01). The strip scroll moves by a quarter of it and prizes in
			// the strip move by randomPush*height, so both advance with the same random draw.
			float randomPush = (float)prng.NextDouble() * 0.01f;
			stripScroll[strip] += randomPush * stripMove;
			
			float coinLeft = strip * stripWidth - width * 0.5f;
			float coinRight = coinLeft + stripWidth;
			// The loose coin starts at Y 0 at a random X inside the strip's bounds.
			SpawnLooseCoin( new Vector2( coinLeft + (float)prng.NextDouble() * (coinRight - coinLeft), 0.0f ) );
			
			float pushDistance = randomPush * height;
			
			// check for prizes
			for( int i = 0; i < maxPrizes; i++ )
			{
				if( prizes[i].active && !prizes[i].falling )
				{
					Vector3 pos = prizes[i].matrix.AxisW;
					// Only prizes whose X lies in this strip's half-open range move, but every
					// resting prize is then tested for falling.
					if( pos.X >= coinLeft && pos.X < coinRight )
					{
						pos.Z += pushDistance;
					}
					prizes[i].matrix.AxisW = pos;
					
					// check for fall off
					if( pos.Z > 0.0f )
					{
						prizes[i].falling = true;
						prizes[i].rotVel = new Vector3( ((float)prng.NextDouble()-0.5f)*0.1f, ((float)prng.NextDouble()-0.5f)*0.1f, ((float)prng.NextDouble()-0.5f)*0.1f );
					}
				}
			}
		}
		
		public override void Simulate()
		{
			base.Simulate();
			
			// With no active GameScene the cascade keeps simulating, but landed prizes are not
			// awarded.
			GameScene gameScene = HSScene.GetActiveScene() as GameScene;
			
			// if game is paused, freeze cascade
			if( gameScene != null )
			{
				if( gameScene.gamePaused )
				{
					// Returns before any movement, so coins and prizes stay frozen in place.
					return;
				}
			}
			
			// coins bounce down the slope
			for( int i = 0; i < maxLooseCoins; i++ )
			{
				if( coins[i].active )
				{
					// Gravity of 0.015 per tick acts on Y only. Spawned coins start with zero
					// velocity, so they fall straight down and are freed once below Y -3.
					coins[i].vel.Y -= 0.015f;
					coins[i].pos += coins[i].vel;
					coins[i].animFrame += 1.0f;
					if( coins[i].pos.Y < -3.0f )
					{
						coins[i].active = false;
					}
				}
			}
			
			for( int i = 0; i < maxPrizes; i++ )
			{
				if( prizes[i].active )
				{
					// handle scale
					if( prizes[i].scale < 1.0f )
					{
						// Grows the prize by 0.1 per tick, reaching full size after about 10
						// ticks.
						prizes[i].scale += 0.1f;
					}
					// handle falling
					if( prizes[i].falling )
					{
						Vector3 pos = prizes[i].matrix.AxisW;
						prizes[i].vel.Y -= 0.015f;
						pos += prizes[i].vel;
						if( pos.Y < -3.0f )
						{
							// award prize
							if( gameScene != null )
							{
								// The prize is awarded at its X at the moment it passes Y -3.
								gameScene.grid.DropSpecialBlock( pos.X, prizes[i].type );
							}
							prizes[i].active = false;
						}
						prizes[i].matrix.AxisW = pos;
						// Spin accumulates by post-multiplying the rotation each tick, after the
						// new position is written back to AxisW.
						prizes[i].matrix *= Matrix4.RotationXyz( prizes[i].rotVel );
					}
				}
			}
		}
		
		/// <summary>
		/// Takes the first inactive slot. A random start frame from 0 to 7 keeps coins out of step,
		/// and if the pool is full nothing is spawned.
		/// </summary>
		private void SpawnLooseCoin( Vector2 pos )
		{
			for( int i = 0; i < maxLooseCoins; i++ )
			{
				if( !coins[i].active )
				{
					coins[i].pos = pos;
					coins[i].vel = Vector2.Zero;
					coins[i].animFrame = (float)prng.Next(8);
					coins[i].active = true;
					return;
				}
			}
		}
		
		/// <summary>
		/// Counts every active prize, including those currently falling.
		/// </summary>
		public int GetNumPrizes()
		{
			int numPrizes = 0;
			for( int i = 0; i < maxPrizes; i++ )
			{
				if( prizes[i].active )
				{
					numPrizes++;
				}
			}
			return numPrizes;
		}
		
		/// <summary>
		/// Builds a matrix from a random Y rotation in [0, π) and a translation with X in
		/// [-width/2, width/2), Y at barOffset and Z in [-7, -4). Returns false without retrying
		/// when all slots are used or the spot is within 2*prizeSize (distance squared under 4) of
		/// any active prize.
		/// </summary>
		public bool TrySpawnPrize( GameGrid.CellSpecial type )
		{
			for( int i = 0; i < maxPrizes; i++ )
			{
				if( !prizes[i].active )
				{
					Matrix4 m = Matrix4.RotationY( (float)(prng.NextDouble() * Math.PI) );
					float prizeZ = (float)prng.NextDouble() * 3.0f - 7.0f;
					m = Matrix4.Translation( ((float)prng.NextDouble()-0.5f) * width, barOffset, prizeZ ) * m;
					
					// check prize is far enough away from other prizes
					Vector3 pos = m.AxisW;
					float minSepSquared = prizeSize * prizeSize * 4.0f;
					for( int j = 0; j < maxPrizes; j++ )
					{
						if( prizes[j].active )
						{
							Vector3 otherPos = prizes[j].matrix.AxisW;
							float distSq = (pos-otherPos).LengthSquared();
							if( distSq < minSepSquared )
							{
								return false;
							}
						}
					}
					
					prizes[i].matrix = m;
					prizes[i].vel = Vector3.Zero;
					prizes[i].type = type;
					prizes[i].falling = false;
					// Starting at scale 0 lets Simulate grow the prize into view.
					prizes[i].scale = 0.0f;
					prizes[i].active = true;
					return true;
				}
			}
			return false;
		}
		
		public override void Render()
		{
			base.Render();
		
			Shader.ActiveShader = Shaders.Standard3D;
			LightManager.SetLightUniformsForNoLighting();

			
			HSTexture coinCascade = Assets.Common.CoinCascadeTexture;
			
			// set world matrix
			float stripWidth = width / numStrips;
			float stripDepthOffset = 0.01f;
			for( int i = 0; i < numStrips; i++ )
			{
				// adjust depth of each strip so the wrap around the ends doesn't clip
				float strip_zdelta = stripDepthOffset * i;
				// Strip i starts at i*stripWidth - width/2 and is lifted 0.01*i in Y. Together
				// with the overlap built into the mesh, this puts each strip at a slightly
				// different depth.
				Matrix4 world = base.Matrix * Matrix4.Translation( i * stripWidth - width * 0.5f, strip_zdelta, 0.0f );
				RenderStateManager.SetWorldMatrix( ref world );

				Shader.ActiveShader.SetUniform( Shader.ShaderUniform.MainTexture, 0, coinCascade );
				Shader.ActiveShader.SetUniformCol( Shader.ShaderUniform.MaterialAmbient, 0xffffffff );
				// The negated stripScroll goes into the UV scale/offset uniform at scale 1, so
				// each Push slides that strip's tiled texture.
				Shader.ActiveShader.SetUniform( Shader.ShaderUniform.PrimaryUVscaleOffset, new Vector4( 0.0f, -stripScroll[i], 1.0f, 1.0f ) );
				
				prim.Render();
			}
			
			// render coins
			SpriteDrawingTools.StartDrawingSprites( base.Matrix, Assets.Common.Coins, 8, 1 );
			for( int i = 0; i < maxLooseCoins; i++ )
			{
				if( coins[i].active )
				{
					// The mask wraps the tick counter onto the 8 frames of the 8x1 sheet. For
					// example, animFrame 13 gives frame 5.
					int frame = ( (int)coins[i].animFrame ) & 7;
					SpriteDrawingTools.DrawSprite( coins[i].pos, coinSize, frame, 1, 0xffffffff );
				}
			}
			SpriteDrawingTools.EndDrawingSprites();
			
			for( int i = 0; i < maxPrizes; i++ )
			{
				if( prizes[i].active )
				{
					Matrix4 world = base.Matrix * prizes[i].matrix;
					// Prize types without a case below keep this texture.
					HSTexture tex = Assets.Common.CascadeBarTexture;
					
					switch( prizes[i].type )
					{
						case GameGrid.CellSpecial.Bomb:					tex = Assets.Common.PrizeBomb;				break;
						case GameGrid.CellSpecial.PhilosophersStone:	tex = Assets.Common.PrizePhilosophersStone;break;
						case GameGrid.CellSpecial.GravityLeft:			tex = Assets.Common.PrizeGravityLeft;		break;
						case GameGrid.CellSpecial.GravityRight:			tex = Assets.Common.PrizeGravityRight;		break;
					}
					
					// The cube edge grows with the prize's spawn scale.
					float prizeSizeScale = prizeSize*prizes[i].scale;
					DrawingTools.Draw3DCube( world, new Vector3( prizeSizeScale, prizeSizeScale, prizeSizeScale ), tex, 0xffffffff, new Vector2( 0.0f, 0.0f ), new Vector2( 1.0f, 1.0f ) );
				}
			}
			
			// bar
			Matrix4 barWorld = base.Matrix * Matrix4.Translation( 0.0f, barOffset, 1.0f );
			// The bar is 1.5*width wide, matching the bounding box's X extent.
			DrawingTools.Draw3DQuad( barWorld, new Vector2( width*1.5f, barHeight ), Assets.Common.CascadeBarTexture, 0xffffffff );
		}
	}
}
