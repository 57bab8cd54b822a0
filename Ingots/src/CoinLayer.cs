/*
 * Simulates up to 400 falling coins in a layer and merges settled ones into a persistent
 * render-target texture, so the pile can keep growing while the number of live coins stays
 * bounded. SpawnCoin fills a free slot. Simulate applies gravity and bounces coins off the side
 * walls; layer-0 coins also bounce off or settle on a 256-column heightfield, and each settled
 * coin raises the column under it and is marked for stamping. The next Render calls UpdateTexture,
 * which stamps every marked coin into the pile texture and frees its slot, then draws the pile
 * quad and the loose layer-0 coins. Coins in higher layers drop into the next layer down when they
 * fall out of the bottom. UpdateSounds fades looping and one-shot coin audio according to whether
 * any coin hit the pile this frame.
 */
using System;
using PSSCommon;

namespace Ingots
{
	// Layer containing a pile of a fixed width settled from a large number of coins.
	// Assumes a fixed layered camera parallax as well (so the window doesn't shift)
	public class CoinLayer : Actor
	{
		/// <summary>
		/// Capacity of every per-coin array; a slot is reused once its settled coin has been
		/// stamped into the pile texture.
		/// </summary>
		private const int maxCoins = 400;

		// Number of distinct sprites in the coin texture
		private const int numSpritesOnPageX = 8;
		private const int numSpritesOnPageY = 1;

		// Size of our coin accumulation target
		private const int pileTexWidth = 512;
		/// <summary>
		/// Square render target, so effectiveTexHeight works out equal to the layer width.
		/// </summary>
		private const int pileTexHeight = 512;

		// Size of our heightfield
		private const int pileHeightfieldWidth = 256;

		// Sprite size, in world space
		Sce.PlayStation.Core.Vector2 coinSize = new Sce.PlayStation.Core.Vector2(0.5f, 0.5f);

		// Size of layer
		public float width;
		public float height;
		/// <summary>
		/// Local space is centred on the layer, so x runs from -halfWidth to halfWidth and y from
		/// -halfHeight to halfHeight.
		/// </summary>
		float halfWidth;
		float halfHeight;

		// Height of actual coin pile portion of layer
		float effectiveTexHeight;

		// Active flags
		bool[] coinActive = new bool[maxCoins];
		/// <summary>
		/// A coin with both flags set has settled and waits for UpdateTexture to stamp it; physics
		/// and RenderLooseCoins skip it.
		/// </summary>
		bool[] coinNeedsTextureUpdate = new bool[maxCoins];

		// Physics
		byte[] coinBounceCount = new byte[maxCoins];
		/// <summary>
		/// Frames left during which heightfield collision is ignored; set to 4 after each bounce so
		/// the coin can leave the surface.
		/// </summary>
		byte[] coinNoCollisionTimer = new byte[maxCoins];
		/// <summary>
		/// Layer 0 collides with the pile; higher values pass through it and move down one layer
		/// when they fall out of the bottom.
		/// </summary>
		byte[] coinLayer = new byte[maxCoins];

		// World space pos
		Sce.PlayStation.Core.Vector2[] coinPos = new Sce.PlayStation.Core.Vector2[maxCoins];
		// Velocity, in world space units
		Sce.PlayStation.Core.Vector2[] coinVel = new Sce.PlayStation.Core.Vector2[maxCoins];

		// World space is easy, just add this to localspace x
		// Scaled by the aspect ratio
		Sce.PlayStation.Core.Vector2 localToTexScale;
		/// <summary>
		/// Shifts the centred local origin to the layer's bottom-left corner before scaling to
		/// texture pixels.
		/// </summary>
		Sce.PlayStation.Core.Vector2 localToTexOffset;
		/// <summary>
		/// Coin sprite size in pile-texture pixels.
		/// </summary>
		Sce.PlayStation.Core.Vector2 coinTexSize;

		// Update needed
		bool textureUpdateNeeded = true;
		/// <summary>
		/// The pile texture is cleared only on its first update; after that, stamps accumulate, so
		/// it is the only record of settled coins.
		/// </summary>
		bool textureClearNeeded = true;

		private System.Random prng = new System.Random();

		/// <summary>
		/// Map local x to a heightfield column as (x + halfWidth) * 256 / width.
		/// </summary>
		float localXToHeightfieldScale;
		float localXToHeightfieldOffset;
		/// <summary>
		/// Pile surface height per column, in local y; after construction it is only raised,
		/// through Math.Max, as coins settle.
		/// </summary>
		float[] pileHeightfield = new float[pileHeightfieldWidth];
		/// <summary>
		/// Per-column bounce threshold: the mean of 16 neighbouring heightfield columns plus 0.3,
		/// rebuilt on every Simulate.
		/// </summary>
		float[] pileCollisionCutoff = new float[pileHeightfieldWidth];

		// Optimisation: Scan for new coins, wrapping, from this pos
		int freeCoinScanPos;
		/// <summary>
		/// Frame counter added to each coin's sprite index, so coins cycle through the 8 sprites
		/// out of step with each other.
		/// </summary>
		int coinAnim;
		/// <summary>
		/// Coins merged into the pile; above highSoundCountThreshold the audio switches to the high
		/// sample set and the glitter loop.
		/// </summary>
		int numCoinsInHeightfield;

		// Rendering
		VertexPCT[] verts = new VertexPCT[maxCoins * 6];
		HSDynamicPrimitive prim;
		HSTexture pileTex;
		Sce.PlayStation.Core.Graphics.FrameBuffer pileFB;

		// Audio
		const int numDropSounds = 4;
		AudioInstance[] dropSound = new AudioInstance[numDropSounds];
		/// <summary>
		/// Time each idle voice must wait before it may play again.
		/// </summary>
		float[] dropSoundCooldown = new float[numDropSounds];

		AudioInstance coinDropLoop = null;
		AudioInstance coinGlitterLoop = null;
		float coinDropLoopVolume = 0;
		float coinGlitterLoopVolume = 0;
		const int highSoundCountThreshold = 1500;

		/// <summary>
		/// Derives the texture and heightfield mappings from the layer size and lays down the
		/// initial floor. Example: width 10 and height 20 give effectiveTexHeight 10, 51.2 texture
		/// pixels per unit, and 25.6 heightfield columns per unit.
		/// </summary>
		public CoinLayer(float layerWidth, float layerHeight, bool curved)
		{
			width = layerWidth;
			height = layerHeight;
			halfWidth = width * 0.5f;
			halfHeight = height * 0.5f;

			// Turn off all coins
			for (int i = 0; i < maxCoins; i++)
				coinActive[i] = false;

			prim = new HSDynamicPrimitive(VertexPCT.Format, HSPrimitive.PrimitiveType.Triangles);

			// Render target texture
			pileTex = HSTexture.CreateRenderTarget("Coin target",
				pileTexWidth, pileTexHeight,
				Sce.PlayStation.Core.Graphics.PixelFormat.Rgba);
			pileFB = new Sce.PlayStation.Core.Graphics.FrameBuffer();
			pileFB.SetColorTarget(pileTex.PSSTexture, 0);
			// No depth buffer is attached, because the pile is built only from 2D sprite stamps.
			pileFB.SetDepthTarget(null);

			// The amount of space our texture can cover, scaled with the aspect ratio of the texture
			effectiveTexHeight = width * ((float)pileTex.Height / (float)pileTex.Width);

			localToTexOffset = new Sce.PlayStation.Core.Vector2(halfWidth, halfHeight);
			localToTexScale = new Sce.PlayStation.Core.Vector2((float)pileTex.Width / width,
															   (float)pileTex.Height / effectiveTexHeight);

			coinTexSize = coinSize * localToTexScale;

			// Local space x only needs to be shifted over to reach the heightfield's coordinate system
			localXToHeightfieldOffset = halfWidth;
			localXToHeightfieldScale = pileHeightfieldWidth / width;

			// Set up initial heightfield
			float layerMargin = 4.0f;
			if (!curved)
			{
				for (int i = 0; i < pileHeightfieldWidth; i++)
				{
					pileHeightfield[i] = -halfHeight + layerMargin;
				}
			}
			else
			{
				// The curved floor adds (1 - sin(i * pi / 256)) * 1.5, which is 1.5 at the edges
				// and 0 at column 128, forming a bowl.
				float gradient = (float)Math.PI / pileHeightfieldWidth;
				float curveDepth = 1.5f;

				for (int i = 0; i < pileHeightfieldWidth; i++)
				{
					pileHeightfield[i] = -halfHeight + layerMargin + ((1 - (float)Math.Sin(i * gradient)) * curveDepth);
				}
			}
		}
		/// <summary>
		/// Each resource is nulled after release, so a second call skips it; looping sounds are
		/// stopped before they are disposed.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			if (prim != null)
			{
				prim.Dispose();
				prim = null;
			}

			if (pileTex != null)
			{
				pileTex.Dispose();
				pileTex = null;
			}
			if (pileFB != null)
			{
				pileFB.Dispose();
				pileFB = null;
			}

			if (coinDropLoop != null)
			{
				coinDropLoop.Stop();
				coinDropLoop.Dispose();
				coinDropLoop = null;
			}
			if (coinGlitterLoop != null)
			{
				coinGlitterLoop.Stop();
				coinGlitterLoop.Dispose();
				coinGlitterLoop = null;
			}
		}
		/// <summary>
		/// Releases the textures, primitive and sounds as soon as the layer leaves the world.
		/// </summary>
		public override void DetachFromWorld()
		{
			base.DetachFromWorld();

			Dispose();
		}

		/// <summary>
		/// Thin slab that spans the layer's width and height around its origin.
		/// </summary>
		public override void GetBoundingBox(out Sce.PlayStation.Core.Vector3 min, out Sce.PlayStation.Core.Vector3 max)
		{
			min = new Sce.PlayStation.Core.Vector3(-width * 0.5f, -height * 0.5f, -0.01f);
			max = new Sce.PlayStation.Core.Vector3(width * 0.5f, height * 0.5f, 0.01f);
		}

		/// <summary>
		/// Removes only the layer's translation; any rotation or scale in Matrix is not undone.
		/// </summary>
		public Sce.PlayStation.Core.Vector2 WorldSpaceToLocalSpace(Sce.PlayStation.Core.Vector2 pos)
		{
			return pos - Matrix.ColumnW.Xy;
		}

		/// <summary>
		/// Activates one free slot at pos with a small random velocity (x within ±0.02, y within
		/// ±0.2). If all 400 slots are busy, the loop ends after one full lap and no coin is
		/// spawned.
		/// </summary>
		public void SpawnCoin(Sce.PlayStation.Core.Vector2 pos, int layer)
		{
			// Find a free slot - linear search, but with a scan start position so we don't have to start from 0 each time
			for (int i = 0; i < maxCoins; i++)
			{
				if (!coinActive[freeCoinScanPos])
				{
					coinActive[freeCoinScanPos] = true;
					// A fresh coin is live physics, not waiting for a stamp.
					coinNeedsTextureUpdate[freeCoinScanPos] = false;

					coinBounceCount[freeCoinScanPos] = 0;
					coinNoCollisionTimer[freeCoinScanPos] = 0;
					coinPos[freeCoinScanPos] = pos;
					coinLayer[freeCoinScanPos] = (byte)layer;

					// Apply some random variation to the initial velocity
					coinVel[freeCoinScanPos] = new Sce.PlayStation.Core.Vector2(
						((float)prng.NextDouble() - 0.5f) * 0.04f,
						((float)prng.NextDouble() - 0.5f) * 0.4f);

					// The scan position stays on the slot just used, so the next call moves past
					// it on its first check.
					break;
				}

				freeCoinScanPos++;
				if (freeCoinScanPos >= maxCoins)
					freeCoinScanPos = 0;
			}
		}

		public override void Simulate()
		{
			base.Simulate();

			// Never run if the game is paused
			GameScene gameScene = HSScene.GetActiveScene() as GameScene;
			if (gameScene != null && gameScene.gamePaused == true)
				return;

			// Update heightfield collision
			float averageHeight = 0;
			float margin = 0;

			// Seed the running sum with columns 0 to 15.
			for (int i = 0; i < 16; i++)
			{
				averageHeight += pileHeightfield[i];
			}

			// Slide the 16-column window: after step i it covers columns i+1 to i+16, wrapping at
			// the end, and its mean plus 0.3 becomes the cutoff for column i+8. The same pass sums
			// every column into margin.
			for (int i = 0; i < pileHeightfieldWidth; i++)
			{
				margin += pileHeightfield[i];

				averageHeight += pileHeightfield[(i + 16) % pileHeightfieldWidth];
				averageHeight -= pileHeightfield[i];

				// Calculate the debounce threshold
				pileCollisionCutoff[(i + 8) % pileHeightfieldWidth] = averageHeight * 0.0625f + 0.3f;
			}

			// margin is now the mean pile height across all 256 columns.
			margin *= 1.0f / pileHeightfieldWidth;

			// Set when any coin touches the pile this frame; it drives the sound update.
			bool coinHit = false;

			for (int i = 0; i < maxCoins; i++)
			{
				// Ignore this one - it's a ghost
				if (!coinActive[i] || coinNeedsTextureUpdate[i])
					continue;

				// Gravity in units per frame, added before the move.
				coinVel[i].Y -= 0.015f;

				coinPos[i] += coinVel[i];

				// X: clamp by bouncing, no friction.

				if (coinPos[i].X < -halfWidth)
				{
					// Reflect the overshoot: with halfWidth 5, x = -5.3 becomes -4.7 and the x
					// velocity turns positive.
					coinPos[i].X = -halfWidth + (-halfWidth - coinPos[i].X);
					coinVel[i].X = Math.Abs(coinVel[i].X);
				}
				if (coinPos[i].X > halfWidth)
				{
					coinPos[i].X = halfWidth - (coinPos[i].X - halfWidth);
					coinVel[i].X = -Math.Abs(coinVel[i].X);
				}

				bool doneDropping = false;

				const float coinEffectiveHeight = 0.15f;		// Must be a shade above our sprite so it touches.

				float dropPosHeight = 0.0f;

				int xIndex = 0;

				// Only the bottom layer collides with the pile. Example column: width 10 and x = 0
				// give (0 + 5) * 25.6 = column 128, and the clamp keeps edge values within 0 to
				// 255.
				if (coinLayer[i] == 0)
				{
					// Heightfield collide

					xIndex = (int)((coinPos[i].X + localXToHeightfieldOffset) * localXToHeightfieldScale);
					xIndex = Math.Min(Math.Max(xIndex, 0), pileHeightfieldWidth - 1);

					dropPosHeight = pileHeightfield[xIndex];

					// A coin more than 0.3 above the local mean is on a peak, so it bounces
					// instead of settling.
					bool aboveCutoff = coinPos[i].Y > pileCollisionCutoff[xIndex];

					float heightDiff = dropPosHeight - coinPos[i].Y;
					// heightDiff > 0 means the coin is below the surface of its column.
					if (heightDiff > 0 && coinNoCollisionTimer[i] == 0)
					{
						coinHit = true;

						// Collision!

						if (coinBounceCount[i] == 0 || aboveCutoff)
						{
							// First contact, or contact above the cutoff: the coin bounces up at a
							// fifth of its vertical speed, gets a random x kick of up to ±0.1, and
							// ignores collisions for 4 frames.
							if (heightDiff < coinVel[i].Y * 5)
							{
								coinPos[i].Y = dropPosHeight;
							}

							coinVel[i].X += ((float)prng.NextDouble() - 0.5f) * 0.2f;
							coinVel[i].Y = Math.Abs(coinVel[i].Y) * 0.2f;
							coinBounceCount[i]++;
							coinNoCollisionTimer[i] = 4;
						}
						else if (coinPos[i].Y > margin)
						{
							// Below the cutoff but above the pile's mean height, a coin that is
							// fast and deep in the surface glances off with reversed, halved x
							// speed; otherwise it settles here.
							if (heightDiff > coinVel[i].Y * 1.5f && Math.Abs(coinVel[i].Y) > 0.2f)
							{
								coinVel[i].X = -coinVel[i].X * 0.5f;
								coinVel[i].Y *= 0.2f;
							}
							else
							{
								// We've got a good set-rest position
								// settled. Move on to next stage, move it to the heightfield
								doneDropping = true;
							}
						}
						else
						{
							// We're settled, go to heightfield
							doneDropping = true;
						}
					}
				}

				// A coin in any layer that leaves the bottom of the layer stops dropping.
				if (coinPos[i].Y < -halfHeight)
				{
					doneDropping = true;
				}

				if (coinNoCollisionTimer[i] > 0)
					coinNoCollisionTimer[i]--;

				if (doneDropping)
				{
					// A higher-layer coin re-enters one layer down at the same x, shifted up by
					// the layer height.
					if (coinLayer[i] > 0)
					{
						coinLayer[i]--;
						coinPos[i].Y += height;
					}
					else
					{
						// A layer-0 coin less than 0.6 below the surface is snapped onto it.
						if (dropPosHeight - coinPos[i].Y < 0.6f)
						{
							coinPos[i].Y = dropPosHeight;
						}

						float effectiveHeight = coinEffectiveHeight;
						// Coins that settle below the mean height raise their column 1.5 times as
						// much (0.225 instead of 0.15), so low areas fill faster.
						if (coinPos[i].Y < margin)
						{
							effectiveHeight *= 1.5f;
						}

						// From here the coin is no longer simulated; it is stamped and freed on
						// the next Render.
						coinNeedsTextureUpdate[i] = true;
						textureUpdateNeeded = true;

						// Only the column under the coin rises; its neighbours are left as they
						// were.
						pileHeightfield[xIndex] = Math.Max(pileHeightfield[xIndex], coinPos[i].Y + effectiveHeight);

						// Animate our cascade
						if (gameScene != null && gameScene.cascade != null)
							gameScene.cascade.Push(coinPos[i].X);

						numCoinsInHeightfield++;
					}
				}
			}

			UpdateSounds(coinHit);
			coinAnim++;
		}
		/// <summary>
		/// Each loop fades in by 4 × Time.FrameTime per frame while coins hit and fades out by 1 ×
		/// Time.FrameTime otherwise, capped at 0.5. A loop is created when first needed and is
		/// stopped and disposed once it reaches 0 with no hits.
		/// </summary>
		void UpdateSounds(bool wantCoinSFX)
		{
			GameScene gameScene = HSScene.GetActiveScene() as GameScene;
			if (gameScene == null)
				return;

			bool highCoinCount = numCoinsInHeightfield > highSoundCountThreshold;

			// Drop-loop
			if (wantCoinSFX || coinDropLoopVolume > 0)
			{
				if (wantCoinSFX)
				{
					coinDropLoopVolume += Time.FrameTime * 4;
				}
				else
				{
					coinDropLoopVolume -= Time.FrameTime;
				}
				coinDropLoopVolume = Math.Min(Math.Max(coinDropLoopVolume, 0), 0.5f);

				if (coinDropLoop == null)
					coinDropLoop = Assets.Common.CoinDropLoopBase.PlayLoop(coinDropLoopVolume);

				coinDropLoop.Volume = coinDropLoopVolume;
			}
			else if (coinDropLoop != null)
			{
				coinDropLoop.Stop();
				coinDropLoop.Dispose();
				coinDropLoop = null;
			}

			// High coin-count glitter loop - fade out last
			if (highCoinCount)
			{
				// The glitter loop is updated only once more than 1500 coins have settled; below
				// that it is neither started nor faded.
				if (wantCoinSFX || coinGlitterLoopVolume > 0)
				{
					if (wantCoinSFX)
					{
						coinGlitterLoopVolume += Time.FrameTime * 4;
					}
					else
					{
						coinGlitterLoopVolume -= Time.FrameTime;
					}
					coinGlitterLoopVolume = Math.Min(Math.Max(coinGlitterLoopVolume, 0), 0.5f);

					if (coinGlitterLoop == null)
						coinGlitterLoop = Assets.Common.CoinGlitterAmbient.PlayLoop(coinGlitterLoopVolume);

					coinGlitterLoop.Volume = coinGlitterLoopVolume;
				}
				else if (coinGlitterLoop != null)
				{
					coinGlitterLoop.Stop();
					coinGlitterLoop.Dispose();
					coinGlitterLoop = null;
				}
			}

			// Poor-FX-man's coins
			AudioSample[] coinSet = highCoinCount ? Assets.Common.CoinDropHigh : Assets.Common.CoinDropLow;

			// Each of the four voices works alone: an idle voice first waits out its cooldown,
			// then may play a random sample at half volume and starts a new cooldown of 0.5 to
			// 1.5. The cooldown runs only while the voice is idle, so it counts from the end of
			// the sound.
			bool playedSound = false;
			for (int i = 0; i < numDropSounds; i++)
			{
				if (dropSound[i] == null || !dropSound[i].IsPlaying())
				{
					if (dropSoundCooldown[i] > 0)
					{
						dropSoundCooldown[i] -= Time.FrameTime;
						continue;
					}

					// Limit to one sound/frame
					if (!wantCoinSFX || playedSound)
						continue;

					int soundNum = prng.Next(0, coinSet.Length);
					dropSound[i] = coinSet[soundNum].PlayOneShot();
					dropSound[i].Volume *= 0.5f;
					dropSoundCooldown[i] = (float)prng.NextDouble() + 0.5f;
					playedSound = true;
				}
			}
		}

		/// <summary>
		/// Stamps settled coins first, so a coin that settled this frame appears in the texture
		/// instead of vanishing. Layer-1 loose coins are drawn by CoinLayerRenderProxy through
		/// RenderLooseCoins.
		/// </summary>
		public override void Render()
		{
			base.Render();

			UpdateTexture();

			// Lowers the quad so its bottom meets the layer's bottom: with height 20 and
			// effectiveTexHeight 10, its centre moves to y = -5, and it sits 0.1 back in z.
			Sce.PlayStation.Core.Matrix4 finalMatrix = Matrix *
				Sce.PlayStation.Core.Matrix4.Translation(0, -((height - effectiveTexHeight) * 0.5f), -0.1f);

			DrawingTools.Draw3DQuad(finalMatrix,
				new Sce.PlayStation.Core.Vector2(width, effectiveTexHeight),
				pileTex, 0xffffffff);

			RenderLooseCoins(Matrix, 0);
		}

		/// <summary>
		/// Draws every coin waiting for a stamp into the pile render target, frees its slot, and
		/// restores the caller's framebuffer, viewport and scissor afterwards. Nothing happens on
		/// frames when no coin settled.
		/// </summary>
		void UpdateTexture()
		{
			if (!textureUpdateNeeded)
				return;

			Sce.PlayStation.Core.Graphics.FrameBuffer lastFrameBuffer = Renderer.Context.GetFrameBuffer();
			Sce.PlayStation.Core.Imaging.ImageRect lastViewport = Renderer.Context.GetViewport();
			Sce.PlayStation.Core.Imaging.ImageRect lastScissor = Renderer.Context.GetScissor();

			Renderer.Context.SetFrameBuffer(pileFB);
			Renderer.Context.SetViewport(0, 0, pileFB.Width, pileFB.Height);
			Renderer.Context.SetScissor(0, 0, pileFB.Width, pileFB.Height);
			// Depth testing is off because the target has no depth buffer; it is turned back on
			// unconditionally at the end.
			Renderer.Context.Disable(Sce.PlayStation.Core.Graphics.EnableMode.DepthTest);

			// Set up a 2D render target matrix that respects the texture size.
			Sce.PlayStation.Core.Matrix4 texProj = Sce.PlayStation.Core.Matrix4.Ortho(0.0f, pileFB.Width - 1, pileFB.Height - 1, 0.0f, 0.0f, -1.0f);
			RenderStateManager.SetViewMatrix2D(ref texProj);

			if (textureClearNeeded)
			{
				// Clear
				Renderer.Context.SetClearColor(0, 0, 0, 0);
				Renderer.Context.Clear();
			}

			int vertIndex = 0;
			for (int i = 0; i < maxCoins; i++)
			{
				if (coinActive[i] && coinNeedsTextureUpdate[i])
				{
					// Stamps the sprite frame showing at this moment; & 7 wraps the index to the 8
					// sprites.
					int spriteIndex = (coinAnim + i) & 7;
					// Local to texture pixels: with width 10 and height 20, local (0, -10) maps to
					// ((0 + 5) * 51.2, (-10 + 10) * 51.2) = (256, 0).
					Sce.PlayStation.Core.Vector2 uncentredPos = (coinPos[i] + localToTexOffset) * localToTexScale;
					AddSprite(ref verts, ref vertIndex, uncentredPos, coinTexSize, spriteIndex, 0xffffffff);
					coinNeedsTextureUpdate[i] = false;
					// Freeing the slot here is what makes settled coins' slots available to
					// SpawnCoin again.
					coinActive[i] = false;
				}
			}
			if (vertIndex > 0)
			{
				prim.SetData(ref verts, vertIndex);

				Shader.ActiveShader = Shaders.Standard2D;
				Sce.PlayStation.Core.Matrix4 mtx = Sce.PlayStation.Core.Matrix4.Translation(0, 0, 0.1f);
				RenderStateManager.SetWorldMatrix2D(ref mtx);
				
				Shader.ActiveShader.SetUniform(Shader.ShaderUniform.Texture0, 0, Assets.Common.Coins);
				Shader.ActiveShader.SetUniformCol(Shader.ShaderUniform.MaterialCol, 0xffffffff);
				Shader.ActiveShader.SetUniform(Shader.ShaderUniform.MaterialUV, new Sce.PlayStation.Core.Vector4(0, 0, 1, 1));

				prim.Render();
			}

			Renderer.Context.SetFrameBuffer(lastFrameBuffer);
			Renderer.Context.SetViewport(lastViewport);
			Renderer.Context.SetScissor(lastScissor);
			Renderer.Context.Enable(Sce.PlayStation.Core.Graphics.EnableMode.DepthTest);

			// Reset 2D transforms
			RenderStateManager.SetDefault2DTransforms(DisplayManager.MainDisplayWidth, DisplayManager.MainDisplayHeight);
			textureUpdateNeeded = false;
			textureClearNeeded = false;
		}

		/// <summary>
		/// Batches all active, unsettled coins of one layer into a single primitive drawn with the
		/// given world matrix; Render draws layer 0 and the proxy draws layer 1.
		/// </summary>
		public void RenderLooseCoins(Sce.PlayStation.Core.Matrix4 matrix, int renderLayer)
		{
			int vertIndex = 0;
			for (int i = 0; i < maxCoins; i++)
			{
				if (coinActive[i] && !coinNeedsTextureUpdate[i] && coinLayer[i] == renderLayer)
				{
					int spriteIndex = (coinAnim + i) & 7;
					AddSprite(ref verts, ref vertIndex, coinPos[i], coinSize, spriteIndex, 0xffffffff);
				}
			}
			if (vertIndex > 0)
			{
				prim.SetData(ref verts, vertIndex);

				Shader.ActiveShader = Shaders.Standard3DUnlit;
				RenderStateManager.SetWorldMatrix(ref matrix);
				RenderStateManager.SetDefaultDepthWrite();
				LightManager.SetLightUniformsForNoLighting();

				Shader.ActiveShader.SetUniform(Shader.ShaderUniform.Texture0, 0, Assets.Common.Coins);
				Shader.ActiveShader.SetUniformCol(Shader.ShaderUniform.MaterialCol, 0xffffffff);
				Shader.ActiveShader.SetUniform(Shader.ShaderUniform.MaterialUV, new Sce.PlayStation.Core.Vector4(0, 0, 1, 1));

				prim.Render();
			}
		}

		/// <summary>
		/// Appends one quad of six vertices centred on pos, in whatever space pos and size use, and
		/// advances vertIndex; the caller must leave room for six vertices.
		/// </summary>
		void AddSprite(ref VertexPCT[] verts, ref int vertIndex, Sce.PlayStation.Core.Vector2 pos, Sce.PlayStation.Core.Vector2 size, int spriteIndex, uint col)
		{
			int spX = spriteIndex % numSpritesOnPageX;
			int spY = -(spriteIndex / numSpritesOnPageX);

			// Each sprite takes one eighth of the coin texture's width; the half-texel inset keeps
			// filtering from sampling the neighbouring sprite.
			float uMin = (spX & 7) * 0.125f + (0.5f / Assets.Common.Coins.Width);
			float uMax = ((spX & 7) + 1) * 0.125f - (0.5f / Assets.Common.Coins.Width);
			// v runs from just under 1 at the quad's bottom to just above 0 at its top, covering
			// the single sprite row.
			float vMin = (spY + 1) * 1f - (0.5f / Assets.Common.Coins.Height);
			float vMax = (spY) * 1f + (0.5f / Assets.Common.Coins.Height);

			Sce.PlayStation.Core.Vector3 start = (pos.Xy0 - (size * 0.5f).Xy0);
			Sce.PlayStation.Core.Vector3 right = new Sce.PlayStation.Core.Vector3(size.X, 0, 0);
			Sce.PlayStation.Core.Vector3 up = new Sce.PlayStation.Core.Vector3(0, size.Y, 0);

			// Two triangles: (start, right, up) and (right, up, right + up).
			verts[vertIndex].Position = start;
			verts[vertIndex].Colour = col;
			verts[vertIndex].TexCoords0 = new Sce.PlayStation.Core.Vector2(uMin, vMin);
			vertIndex++;

			verts[vertIndex].Position = start + right;
			verts[vertIndex].Colour = col;
			verts[vertIndex].TexCoords0 = new Sce.PlayStation.Core.Vector2(uMax, vMin);
			vertIndex++;

			verts[vertIndex].Position = start + up;
			verts[vertIndex].Colour = col;
			verts[vertIndex].TexCoords0 = new Sce.PlayStation.Core.Vector2(uMin, vMax);
			vertIndex++;

			verts[vertIndex].Position = start + right;
			verts[vertIndex].Colour = col;
			verts[vertIndex].TexCoords0 = new Sce.PlayStation.Core.Vector2(uMax, vMin);
			vertIndex++;

			verts[vertIndex].Position = start + up;
			verts[vertIndex].Colour = col;
			verts[vertIndex].TexCoords0 = new Sce.PlayStation.Core.Vector2(uMin, vMax);
			vertIndex++;

			verts[vertIndex].Position = start + right + up;
			verts[vertIndex].Colour = col;
			verts[vertIndex].TexCoords0 = new Sce.PlayStation.Core.Vector2(uMax, vMax);
			vertIndex++;
		}
	}
}
