/*
 * Stacks children from top to bottom in a single column of this container's full width. Slots are
 * either equal or sized by each child's content size, and the column can be centred.
 * CalculateContentSize reports the widest child and the summed heights.
 */
using System;
using Sce.PlayStation.Core;

namespace Ingots
{
	public class UIContainerVertical : UIContainer
	{
		public bool 	centreItems = false;
		public bool		spaceEvenly = true;
		public Vector4	itemPadding = Vector4.Zero;
		
		public UIContainerVertical() : base()
		{
		}
		
		public UIContainerVertical( UIContainer parent ) : base( parent )
		{
		}
		
		// UIContainer overrides

		public override void DoLayout( Vector4 parentBounds )
		{
			base.DoLayout( parentBounds );

			if( children.Count < 1 )
			{
				return;
			}
	
			Vector2 pos = topLeftPos;
			
			// Centring applies only to content-sized slots; the column starts so that the summed
			// heights plus item padding sit centred on centrePos.Y.
			if( centreItems == true && spaceEvenly == false )
			{
				// figure out the height
				
				float height = 0.0f;
				foreach( UIActor child in children )
				{
					height += child.CalculateContentSize().Y;
					height += itemPadding.Y + itemPadding.W;
				}
				
				pos.Y = centrePos.Y - height * 0.5F;
			}
			
			Vector2 newSize;

			// Each equal slot is size / count. For example, size 200x300 with three children and
			// itemPadding of 5 top and bottom gives slots 100 high; each box shrinks to 200x90, is
			// inset 5 down, and pos advances 100 per child.
			Vector2 defSize = size * ( 1.0f / children.Count );

			foreach( UIActor child in children )
			{
				newSize = spaceEvenly ? defSize : child.CalculateContentSize();
				// The -1 no-content result is carried in the width, so a negative X here gives the
				// child an equal slot.
				if( newSize.X < 0.0f )
				{
                    newSize = defSize;
				}
				newSize.X = size.X;

				if( spaceEvenly == true )
				{
					newSize -= itemPadding.Xy + itemPadding.Zw;
				}

				child.DoLayout( new Vector4( pos + itemPadding.Xy, pos + itemPadding.Xy + newSize ) );
				pos.Y += newSize.Y + itemPadding.Y + itemPadding.W;
			}
		}

		public override Vector2 CalculateContentSize()
		{
			Vector2 contentSize = Vector2.Zero;

			foreach( UIActor child in children )
			{
				Vector2 childSize = child.CalculateContentSize();
				childSize += itemPadding.Xy + itemPadding.Zw;
				contentSize.X = Math.Max( contentSize.X, childSize.X );
				contentSize.Y += childSize.Y;
			}
			contentSize += padding.Xy + padding.Zw;
			return contentSize;
		}
	}
}
