using PSSCommon;
using Sce.PlayStation.Core;

namespace Ingots
{
	/// <summary>
	/// A UI element that represents a texture.
	/// It can be resized to match its container's size, or fit its contents' size.
	/// It will be clipped if the area available is smaller. It can't resize to make a larger texture for obvious reasons.
	/// </summary>
	
	public class UIImage : UIActor
	{
		public HSTexture		texture;
		public uint				colour = 0xffffffff;
		public float			scale = 1.0f;
		public Vector4			overScan = new Vector4( 0.0f, 0.0f, 0.0f, 0.0f );
		
		public UIImage() : base()
		{
		}
		
		public UIImage( UIContainer parent, HSTexture imageTex ) : base( parent )
		{
			texture = imageTex;
		}
		
		public override void Render()
		{
			if( visible == false )
			{
				return;
			}

			base.Render();

			if( texture != null )
			{
				RenderStateManager.DisableDepthTest();
				Vector2 imageSize = new Vector2( texture.Width - ( overScan.X + overScan.Z ), texture.Height - ( overScan.Y + overScan.W ) );
				// Example: a 120-wide texture with 10-pixel overscan on each side in a 200-wide
				// box gives a scale of 2, so 40 pixels are drawn beyond the box in total.
				Vector2 overScale = size / imageSize;
				Vector2 drawSize = size + ( overScan.Xy + overScan.Zw ) * overScale;
				DrawingTools.Draw2DQuad(
					new Vector3( topLeftRenderPos - overScan.Xy * overScale * renderScale, 0.01f ),
					drawSize * renderScale,
					texture, 
					BlendAlpha( colour, renderAlpha )
					);
				RenderStateManager.EnableDepthTest();
			}
		}

		// could override in derived classes
		
		public override Vector2 CalculateContentSize()
		{
			Vector2 retSize = Vector2.Zero;

			if ( texture != null )
			{
				// Content size excludes the overscan margins, so the margins never take up layout
				// space.
				retSize = new Vector2( texture.Width - ( overScan.X + overScan.Z ), texture.Height - ( overScan.Y + overScan.W ) ) * scale;
			}

			retSize += padding.Xy + padding.Zw;

			return retSize;
		}
	}
}
