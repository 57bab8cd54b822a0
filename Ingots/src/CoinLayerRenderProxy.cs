using PSSCommon;

namespace Ingots
{
	// Used to move the rendering of a layer in the middle of the camera stack into
	// the correct position.
	public class CoinLayerRenderProxy : Actor
	{
		CoinLayer parent;

		/// <summary>
		/// Holds a layer so its layer-1 loose coins can be drawn at another point in the render
		/// order.
		/// </summary>
		public CoinLayerRenderProxy(CoinLayer parentLayer)
		{
			parent = parentLayer;
		}

		public override void GetBoundingBox(out Sce.PlayStation.Core.Vector3 min, out Sce.PlayStation.Core.Vector3 max)
		{
			min = new Sce.PlayStation.Core.Vector3(-parent.width * 0.5f, -parent.height * 0.5f, -0.01f);
			max = new Sce.PlayStation.Core.Vector3(parent.width * 0.5f, parent.height * 0.5f, 0.01f);
		}

		public override void UpdateRenderSortKey()
		{
			// Lowers the sort key by 100 each update, moving the proxy in the draw order away from
			// its parent.
			RenderSortKey -= 100.0f;
		}

		public override void Render()
		{
			base.Render();
			parent.RenderLooseCoins(Matrix, 1);
		}
	}
}
