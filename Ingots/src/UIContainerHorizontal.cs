/*
 * Lays children out left to right in a single row of this container's full height. Slots are
 * either equal or sized by each child's content size, and the row can be centred.
 * CalculateContentSize reports the summed widths and the tallest child.
 */
using System;
using Sce.PlayStation.Core;

namespace Ingots
{
	public class UIContainerHorizontal : UIContainer
	{
		public bool 	centreItems = false;
		public bool		spaceEvenly = true;
		public Vector4	itemPadding = Vector4.Zero;
		
		public UIContainerHorizontal() : base()
		{
		}

		public UIContainerHorizontal( UIContainer parent ) : base( parent )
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

			// Centring applies only to content-sized slots; the row starts so that the summed
			// widths plus item padding sit centred on centrePos.X.
			if( centreItems == true && spaceEvenly == false )
			{
				// figure out the width
				
				float width = 0.0f;
				foreach( UIActor child in children )
				{
					width += child.CalculateContentSize().X;
					width += itemPadding.X + itemPadding.Z;
				}
				
				pos.X = centrePos.X - width * 0.5F;
			}

			Vector2 newSize;

			// Each equal slot is size / count. For example, size 300x50 with three children and
			// itemPadding of 5 left and right gives slots 100 wide; each box shrinks to 90x50, is
			// inset by 5, and pos advances 100 per child.
			Vector2 defSize = size * ( 1.0f / children.Count );

			foreach( UIActor child in children )
			{
				newSize = spaceEvenly ? defSize : child.CalculateContentSize();
				// A negative width is the -1 no-content result, so that child gets an equal slot
				// instead.
				if( newSize.X < 0.0f )
				{
                    newSize = defSize;
				}
				newSize.Y = size.Y;

				if( spaceEvenly == true )
				{
					newSize -= itemPadding.Xy + itemPadding.Zw;
				}

				child.DoLayout( new Vector4( pos + itemPadding.Xy, pos + itemPadding.Xy + newSize ) );
				pos.X += newSize.X + itemPadding.X + itemPadding.Z;
			}
		}

		public override Vector2 CalculateContentSize()
		{
			Vector2 contentSize = Vector2.Zero;

			foreach( UIActor child in children )
			{
				Vector2 childSize = child.CalculateContentSize();
				childSize += itemPadding.Xy + itemPadding.Zw;
				contentSize.X += childSize.X;
				contentSize.Y = Math.Max( contentSize.Y, childSize.Y );
			}
			contentSize += padding.Xy + padding.Zw;
			return contentSize;
		}
	}
}
