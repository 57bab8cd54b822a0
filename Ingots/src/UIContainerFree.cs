/*
 * Lays each child out over this container's whole unpadded box, so children overlap and each one
 * places itself by its own positionInContainer.
 */
using Sce.PlayStation.Core;

namespace Ingots
{
	public class UIContainerFree : UIContainer
	{
		public UIContainerFree() : base()
		{
		}
		
		public UIContainerFree( UIContainer parent ) : base( parent )
		{
		}
		
		// UIContainer overrides
		
		public override void DoLayout( Vector4 parentBounds )
		{
			base.DoLayout( parentBounds );

			foreach( UIActor child in children )
			{
				child.DoLayout( new Vector4( topLeftPos, bottomRightPos ) );
			}
		}
        
        /// <summary>
        /// Without autoFill, the current size counts as content, so a hand-set size is kept; with
        /// autoFill, the base -1 result signals that there is no content size.
        /// </summary>
        public override Vector2 CalculateContentSize()
        {
            if (autoFill)
                return base.CalculateContentSize();
            else
                return size;
        }
	}
}
