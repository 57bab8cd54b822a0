/*
 * Gives UI actors a list of children and passes each tree-wide operation down the tree, applying
 * it to the container first and then to every child in turn. These operations include adding to or
 * removing from a world, visibility and animation control. Containers fill their parent by
 * default, and the placing of children is done by subclasses.
 */
using System.Collections.Generic;
using PSSCommon;

namespace Ingots
{
	public class UIContainer : UIActor
	{
		/// <summary>
		/// The UIActor(parent) constructor appends to this list, and the row and column subclasses
		/// lay children out in this order.
		/// </summary>
		public List<UIActor> children = new List<UIActor>();

		public UIContainer()
		{
			autoFill = true;
		}

		public UIContainer( UIContainer parent )
			: base( parent )
		{
			autoFill = true;
		}

		// UIActor overrides

		public override void AddAllToWorld( EntityWorld world )
		{
			base.AddAllToWorld( world );
			foreach( UIActor child in children )
			{
				child.AddAllToWorld( world );
			}
		}
		
		public override void RemoveAllFromWorld()
		{
			base.RemoveAllFromWorld();
			foreach( UIActor child in children )
			{
				child.RemoveAllFromWorld();
			}
		}
		
		public override void SetVisibleRecursively( bool isVisible )
		{
			base.SetVisibleRecursively( isVisible );
			foreach( UIActor child in children )
			{
				child.SetVisibleRecursively( isVisible );
			}
		}

		/// <summary>
		/// Does not add the container itself, so the result holds only the leaf actors of the whole
		/// subtree.
		/// </summary>
		public override void GetListOfNonContainers( List<UIActor> results )
		{
			foreach( UIActor child in children )
			{
				child.GetListOfNonContainers( results );
			}
		}

		/// <summary>
		/// Stops at the first animating actor found, checking this container before its children.
		/// </summary>
		public override bool IsAnythingAnimatingRecursive()
		{
			if( base.IsAnythingAnimatingRecursive() )
			{
				return true;
			}
			foreach( UIActor child in children )
			{
				if( child.IsAnythingAnimatingRecursive() )
				{
					return true;
				}
			}
			return false;
		}

		public override void RemoveAllAnimations()
		{
			base.RemoveAllAnimations();
			foreach( UIActor child in children )
			{
				child.RemoveAllAnimations();
			}
		}

		public override void ResetAllButtonStates()
		{
			base.ResetAllButtonStates();
			foreach( UIActor child in children )
			{
				child.ResetAllButtonStates();
			}
		}

		public override void SkipAllAnimations()
		{
			base.SkipAllAnimations();
			foreach( UIActor child in children )
			{
				child.SkipAllAnimations();
			}
		}
	}
}
