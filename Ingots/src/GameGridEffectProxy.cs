using PSSCommon;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;

namespace Ingots
{
	// cheesy hack so I can use tweening to animate the position of the components of the GameGrid
	// while preserving the original coverage of the GameGrid for bounding box queries
	public class GameGridEffectProxy : Actor
	{
		private GameGrid parent;
		
		public GameGridEffectProxy (GameGrid parentGrid) : base()
		{
			parent = parentGrid;
		}
		
		public override void GetBoundingBox (out Vector3 min, out Vector3 max)
		{
			// Reports the parent grid's bounds so queries ignore the tweened component positions.
			parent.GetBoundingBox(out min, out max);
		}
		
		public override void UpdateRenderSortKey()
		{
			// Subtracts from the key already set rather than assigning, so the proxy stays 90
			// below whatever base value was computed.
			RenderSortKey -= 90f; // must always be drawn before parent, regardlesss of its state
		}
		
		public override void Render()
		{
			base.Render();
			
			parent.RenderEffects();
		}
		
	}
}
