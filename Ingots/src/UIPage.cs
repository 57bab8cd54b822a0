/*
 * Acts as a root container that lays itself out over the whole display and gives each child its
 * box. It also raises AnimationComplete once: either when no actor in its tree is animating any
 * more, or at once when animations are skipped.
 */
using System;
using PSSCommon;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

namespace Ingots
{
	public class UIPage : UIContainer
	{
		public event EventHandler AnimationComplete;
		
		public UIPage() : base()
		{
		}

		public UIPage( UIContainer parent ) : base( parent )
		{
		}
		
		public void DoLayoutFullscreen()
		{
			DoLayout( new Vector4( 0.0f, 0.0f, DisplayManager.MainDisplayWidth, DisplayManager.MainDisplayHeight ) );
		}
		
		// UIContainer overrides

		public override void DoLayout( Vector4 parentBounds )
		{
			base.DoLayout( parentBounds );

			foreach( UIActor child in children )
			{
				// Children get the unpadded box and place themselves in it by their
				// positionInContainer.
				child.DoLayout( new Vector4( topLeftPos, bottomRightPos ) );
			}
		}

		public override void Simulate()
		{
			if( visible == false )
			{
				return;
			}

			base.Simulate();

			if( AnimationComplete != null && IsAnythingAnimatingRecursive() == false )
			{
				// The handler list is cleared before it runs, so each subscription fires once, and
				// a handler may subscribe again to wait for the next completion.
				EventHandler temp = AnimationComplete;
				AnimationComplete = null;
				temp( this, EventArgs.Empty );
			}
		}

		public override void SkipAllAnimations()
		{
			base.SkipAllAnimations();
			if( AnimationComplete != null )
			{
				EventHandler temp = AnimationComplete;
				AnimationComplete = null;
				temp( this, EventArgs.Empty );
			}
		}
	}
}
