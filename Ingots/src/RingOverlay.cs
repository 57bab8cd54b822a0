/*
 * Draws a 3 by 3 ring-glow quad at the actor's matrix. The quad fades in over a few frames and
 * fades out across its five-second lifetime, after which the actor is flagged to die.
 */
using System;
using System.Linq;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;
using PSSCommon;
using static Ingots.Assets;

namespace Ingots
{
	public class RingOverlay : Actor
	{
		public float alpha = 0;
		private const float ringLifeTime = 5;
		public float lifeTime = ringLifeTime;
		
		
		public RingOverlay ()
		{
		
		}
		
		public override void Simulate()
		{
			base.Simulate();
			
			
			// Alpha rises by 0.1 per simulated frame, so it reaches full after ten frames whatever
			// the frame time.
			alpha += 0.1f;
			alpha = Math.Min(alpha, 1);
			
			lifeTime -= Time.FrameTime;
			if (lifeTime <= 0) {
				ShouldDie = true;
			}
			
		}
		
		public override void UpdateRenderSortKey()
		{
			RenderSortKey = 0;
		}
		
		public override void GetBoundingBox (out Vector3 min, out Vector3 max)
		{
			min = new Vector3(0, 0, 0);
			max = new Vector3(3f, 3f, 0.1f);
		}
		
		public override void Render()
		{
			base.Render();
			
			// fade falls from 1 to 0 across the lifetime. For example, with 2.5 s left and full
			// alpha, a is 0.5, and 127 goes into the top byte over white RGB.
			float fade = lifeTime / ringLifeTime;
			fade = Math.Min(Math.Max(fade, 0), 1);
			
			float a = alpha * fade;

			uint blendCol = (((uint)(a * 255f)) << 24) | 0x00FFFFFF;
			
			DrawingTools.Draw3DQuad(this.Matrix, new Vector2(3f,3f), Common.RingGlowTexture, blendCol);			
			
		}
		
	}
}
