using System;
using PSSCommon;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;


namespace Ingots
{
	public class UIBouncingImage : UIImage
	{
		float bounceTime;
		public float bounceHeight = 20f;
		public float bounceSpeed = 4f;
		
		public Vector2 direction;
		
		public UIBouncingImage():base()
		{
		}
		
		public UIBouncingImage (UIContainer parent,  HSTexture imageTex) : base(parent, imageTex)
		{
		}
		
		public override void Render()
		{
			if (!visible) {
				return;
			}

			if (texture != null) {
				RenderStateManager.DisableDepthTest();
				
				// Overscan Xyzw are left, top, right and bottom margins excluded from the
				// texture's visible area.
				Vector2 textureSize = new Vector2(texture.Width - (overScan.X + overScan.Z), texture.Height - (overScan.Y + overScan.W));
				
				Vector2 overscanScale = size/textureSize;
				
				Vector2 modifiedSize = size + (overScan.Xy + overScan.Zw) * overscanScale;
				
				float angleRot = 0f;
				
				// A vertical direction rotates the quad a quarter turn, negative for up and
				// positive for down; a purely horizontal direction leaves it unrotated.
				if (direction.Y < 0) {
					angleRot = (float)Math.PI * -0.5f; 
				}
				if (direction.Y > 0) {
					angleRot = (float)Math.PI * 0.5f; 
				}

				DrawingTools.Draw2DQuadRotated(new Vector3(topLeftRenderPos - overScan.Xy * overscanScale * renderScale, 0.01f), angleRot, modifiedSize * renderScale, texture, BlendAlpha(colour, renderAlpha));
				
				RenderStateManager.EnableDepthTest();
			}
			
		}
		
		public override void Simulate()
		{
			base.Simulate();
			bounceTime += Time.FrameTime;
			// Abs of sine keeps the offset between 0 and bounceHeight, so it bounces one way along
			// direction and never crosses back. The image moves by half the trailing padding, so
			// the padding is twice the offset.
			float bounceOffset = bounceHeight * (float)Math.Abs(Math.Sin(bounceTime * bounceSpeed));

			padding.Z = direction.X * bounceOffset * 2.0f;
			padding.W = direction.Y * bounceOffset * 2.0f;
		}
	}
}
