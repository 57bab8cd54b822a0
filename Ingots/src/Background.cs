/*
 * Draws the current vault's background mesh at a fixed scale and offset, with its mountain parts
 * scrolled over time. Simulate advances scrollTime every frame, and Render reads it as a shader
 * offset. Render also picks the scale from Vault.VaultIndex and renders the mesh in up to two
 * passes, so the mountain parts are drawn after every other part.
 */
using System;
using PSSCommon;
using Sce.PlayStation.Core;
using static Ingots.Assets;

namespace Ingots
{
	public class Background : Actor
	{
		public Background ()
		{
			
			// Sets the same uniform 6.5 scale and translation that Render rebuilds every frame, so
			// it only matters until the first Render.
			Matrix4 m = Matrix4.Scale(new Vector3(6.5f));
			m.AxisW = new Vector3(0f,-41f,-40.5f);
			
			this.Matrix = m;
			
			this.renderOpaque = true;
		}
		
		
		public float Light = 1f; // default
		
		public int max_iterations;
		public int iter;
		public float scrollTime;
		
		public Vector3 backPolyPos = new Vector3(0f, -57.9f, -6.8f);
		
		public override void GetRenderBounds(out Vector3 min, out Vector3 max, out bool coversEntireScreen, out bool boundsAre2D)
		{
			min = Vector3.Zero;
			max = Vector3.Zero;
			// Zero bounds are returned because the full-screen flag already marks the background
			// as always visible.
			coversEntireScreen = true; // don't bother with complex screen-coverage checks
			boundsAre2D = false;
		}
		
		public override void Simulate()
		{
			// scroll mountain bg
			scrollTime += Time.FrameTime;
		}
		
		public override void Render()
		{
			Matrix4 m = Matrix4.Scale(new Vector3(6.5f));
			
			m.AxisW = new Vector3(0,-41f,-40.5f);

			// Vaults 2 and 3 stretch only Y by 10% (6.5 becomes 7.15). Vault 8 scales every axis
			// to 7.15, and all other vaults keep the uniform 6.5. The translation is the same in
			// every case.
			if (Vault.VaultIndex == 2 || Vault.VaultIndex == 3) {
				m = Matrix4.Scale(new Vector3(6.5f,7.15f,6.5f));
				m.AxisW = new Vector3(0,-41f,-40.5f);
			} else if (Vault.VaultIndex == 8) {
				m = Matrix4.Scale(new Vector3(7.15f,7.15f,7.15f));
				m.AxisW = new Vector3(0,-41f,-40.5f);
			} else {
				m.AxisW = new Vector3(0,-41f,-40.5f);
			}
			
			
			this.Matrix = m;
				
			// Sorts the parts in ascending order of the lowest Y of their bounds, which sets the
			// order the passes below visit them.
			if (Vault.BackgroundMesh != null)
				Vault.BackgroundMesh.Parts.Sort((x,y) => x.minBounds.Y.CompareTo(y.minBounds.Y));
			
			base.Render();
			
			m = this.Matrix;
			
			LightManager.LightSetup ls = new LightManager.LightSetup();
			
			GameScene gameScene = HSScene.GetActiveScene() as GameScene;
			// The black quad is drawn only in the Story game type, and only when the active scene
			// is a GameScene.
			if (gameScene != null && gameScene.GameParams.gameType == GameScene.GameType.Story) {
				// draw the black background to cover the test pattern
				Matrix4 backPolyMatrix = Matrix4.Translation(backPolyPos);
				DrawingTools.Draw3DQuad(backPolyMatrix, new Vector2(30,30), Common.BlackTexture, uint.MaxValue);
			}
			
			// render mountain separately so we can do scroll effect
			max_iterations = 1;
			
			if (Vault.BackgroundMesh != null) {
				
				// max_iterations starts at 1. The callback raises it to 2 when it meets a mountain
				// part, and the loop re-reads it, so a second pass runs. Without a mountain part,
				// only one pass runs.
				for (iter = 0; iter < max_iterations; ++iter) {
					Vault.BackgroundMesh.Render(ref m, ls, null, (part) => {
						// Mountain parts draw only on pass 1, with depth writes off and a Y offset
						// of -scrollTime. All other parts draw only on pass 0, with depth writes
						// on.
						if (part.DiffuseTex.Name.EndsWith("ountain.png")) {
							RenderStateManager.SetDepthWrite(false);
							Shader.ActiveShader.SetUniform(Shader.ShaderUniform.ModelTranslation , new Vector4(0,-scrollTime,1f,1f));
							max_iterations = 2; // draw twice, once for sky, once for bg
							return iter == 1; // only draw second time
						} else {
							RenderStateManager.SetDepthWrite(true);
							return iter == 0; // only draw first time
						}
					});
				}
			}
			
			// The last part visited may have turned depth writes off, so they are turned back on
			// for later drawing.
			RenderStateManager.SetDepthWrite(true);
		}
	}
}
