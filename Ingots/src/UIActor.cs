using System;
using System.Collections.Generic;
using PSSCommon;
using Sce.PlayStation.Core;

namespace Ingots
{
	/// <summary>
	/// Base for every on-screen menu element: size and centre are recomputed by DoLayout from the
	/// parent's bounds, and animation only changes the rendered position, scale and alpha, never
	/// the layout values.
	/// </summary>
	public class UIActor : Entity, ITouchable
	{
		public bool			autoFill = false;
		public bool			sizeToFitContent = true;
		public bool			keepInsideContainer = true;
		public bool			visible = true;

		public Vector2		positionInContainer = new Vector2( 0.5f, 0.5f );	// centre
		public Vector2		autoFillScale = new Vector2( 1.0f, 1.0f );
		/// <summary>
		/// Example: with an aspect of 2 and a 300 by 100 fill area, the height is kept and the
		/// width becomes 200, so the result always fits inside the fill area.
		/// </summary>
		public float		autoFillAspect = -1.0f;						// if greater than zero then when fitting to container we maintain this aspect.
		public Vector2		centrePos = Vector2.Zero;					// this is centre in the container, not necessarily the centre of mass, does not take into account animation
		public Vector2		size = new Vector2( 100.0f, 100.0f );		// the size of the ui element before animation
		public Vector4		padding = Vector4.Zero;						// padding around the outside of the element, before animation
		public UIAnimation	animation = null;
		public object		userData = null;			// can be used by owner only

		public UIActor()
		{
			this.RenderSortKey = -10.0f;
		}

		/// <summary>
		/// Registers this actor as a child, so the parent's layout, world add/remove and recursive
		/// calls all reach it.
		/// </summary>
		public UIActor( UIContainer parent )
		{
			this.RenderSortKey = -10.0f;
			parent.children.Add( this );
		}
	
		// EntityWorld overrides

		public override void GetRenderBounds( out Vector3 min, out Vector3 max, out bool coversEntireScreen, out bool boundsAre2D )
		{
			// Uses layout bounds rather than render bounds, so an animated scale or offset is not
			// reflected here.
			min = topLeftPos.Xy0;
			max = bottomRightPos.Xy0;
			coversEntireScreen = false;
			boundsAre2D = true;
		}

		// ITouchable overrides

		public void GetTouchBounds( out Vector3 minBounds, out Vector3 maxBounds, out bool boundsAre2D )
		{
			minBounds = topLeftPos.Xy0;
			maxBounds = bottomRightPos.Xy0;
			boundsAre2D = true;
		}
		
		public Matrix4 GetTouchMatrix()
		{
			return Matrix4.Identity;
		}

		/// <summary>
		/// Returning true lets the touch pass on; subclasses return false to take ownership of it.
		/// </summary>
		public virtual bool NotifyInitialTouch( TouchManager.Touch touch )
		{
			return true;	// swallow
		}
		
		public override void Simulate()
		{
			if( visible == false )
			{
				return;
			}

			base.Simulate();

			// An auto-removing animation is dropped on the first frame after it finishes, so it
			// never simulates again.
			if( animation != null )
			{
				if( animation.autoRemove && animation.finished )
				{
					animation = null;
				}
				else
				{
					animation.Simulate();
				}
			}
		}

		public override void Render()
		{
			if( visible == false )
			{
				return;
			}

			base.Render();
		}

		/// <summary>
		/// Scales only the top byte as alpha and clamps it to 0..255; the low 24 bits pass through
		/// unchanged. Example: 0xff102030 at 0.5 gives 0x7f102030.
		/// </summary>
		static public uint BlendAlpha( uint colour, float alpha )
		{
			int a = (int) ( colour >> 24 ) & 0xff;
			a = (int) (a * alpha);
			a = Math.Min( Math.Max( a, 0 ), 0xff );
			return (uint) ( a << 24 ) | ( colour & 0xffffff );
		}

		/// <summary>
		/// Blends each of the four bytes separately. Lerp is clamped to 0..1, so 0 gives colourA
		/// and 1 gives colourB.
		/// </summary>
		static public uint LerpColour( uint colourA, uint colourB, float lerp )
		{
			int a = (int) ( colourA        & 0xff );
			int b = (int) ( colourA >>  8  & 0xff );
			int c = (int) ( colourA >> 16 & 0xff );
			int d = (int) ( colourA >> 24 & 0xff );
			
			int e = (int) ( colourB        & 0xff );
			int f = (int) ( colourB >>  8  & 0xff );
			int g = (int) ( colourB >> 16 & 0xff );
			int h = (int) ( colourB >> 24 & 0xff );
			
			lerp = Math.Min( Math.Max( lerp, 0.0f ), 1.0f );
			float t = 1.0f - lerp;
			int aa = (int) ( a * t + e * lerp  );
			int bb = (int) ( b * t + f * lerp );
			int cc = (int) ( c * t + g * lerp );
			int dd = (int) ( d * t + h * lerp );
			
			return (uint) ( aa | bb << 8 | cc << 16 | dd << 24 );
		}

		// set sizes and positions of containers and all content to fit the new parent bounds

		public virtual void DoLayout( Vector4 parentBounds )
		{
			// automatically set our size based on our content, if required

			if( autoFill == true )
			{
				size = new Vector2( parentBounds.Z - parentBounds.X, parentBounds.W - parentBounds.Y ) * autoFillScale;

				// The size.Y check avoids a divide by zero when the parent has no height.
				if( autoFillAspect > 0.0f && size.Y > 0.0f )
				{
					float aspect = size.X / size.Y;
					if( aspect > autoFillAspect )
					{
						size.X = size.Y * autoFillAspect;
					}
					else
					{
						size.Y = size.X / autoFillAspect;
					}
				}
			}
			else if( sizeToFitContent == true )
			{
				Vector2 calculatedSize = CalculateContentSize();
				// A negative width means the actor has no measurable content, so the previous size
				// is kept.
				if (calculatedSize.X >= 0.0f)
					size = calculatedSize;
			}

			// set our centre in our parent

			centrePos = new Vector2( parentBounds.X + ( parentBounds.Z - parentBounds.X ) * positionInContainer.X, parentBounds.Y + ( parentBounds.W - parentBounds.Y ) * positionInContainer.Y );

			// move our left and or top position to fit inside our parent container bounds, this must
			// be done before container layout, don't forget to take the padding into account
			// For example when the button is short and wide we don't want to scale before checking.

			if( keepInsideContainer == true )
			{
				// An element as wide as its parent, or wider, cannot fit, so it is centred rather
				// than pushed against one edge.
				if( sizeIncludingPadding.X >= parentBounds.Z - parentBounds.X )
				{
					centrePos.X = ( parentBounds.X + parentBounds.Z ) * 0.5f;
				}
				else if( topLeftPosIncludingPadding.X < parentBounds.X )
				{
					topLeftPosIncludingPadding = new Vector2( parentBounds.X, topLeftPosIncludingPadding.Y );
				}
				else if( bottomRightPosIncludingPadding.X > parentBounds.Z )
				{
					bottomRightPosIncludingPadding = new Vector2( parentBounds.Z, bottomRightPosIncludingPadding.Y );
				}

				// now check the Y axis

				if( sizeIncludingPadding.Y >= parentBounds.W - parentBounds.Y )
				{
					centrePos.Y = ( parentBounds.Y + parentBounds.W ) * 0.5f;
				}
				else if( topLeftPosIncludingPadding.Y < parentBounds.Y )
				{
					topLeftPosIncludingPadding = new Vector2( topLeftPosIncludingPadding.X, parentBounds.Y );
				}
				else if( bottomRightPosIncludingPadding.Y > parentBounds.W )
				{
					bottomRightPosIncludingPadding = new Vector2( bottomRightPosIncludingPadding.X, parentBounds.W );
				}
			}
		}

		// use the current contents to determine a size, override for containing container
		// or actors with actual content that can be sized

		public virtual Vector2 CalculateContentSize()
		{
			return new Vector2( -1.0f, -1.0f );
		}

		public Vector2 sizeIncludingPadding
		{
			get { return size + padding.Xy + padding.Zw; }
			// Setting this keeps the padding fixed and changes only size.
			set { size = value - ( padding.Xy + padding.Zw ); }
		}

		public Vector2 topLeftPos
		{
			get { return centrePos - size * 0.5f; }
			// These setters move centrePos and never change size.
			set { centrePos = value + size * 0.5f; }
		}

		public Vector2 bottomRightPos
		{
			get { return centrePos + size * 0.5f; }
			set { centrePos = value - size * 0.5f; }
		}

		public Vector2 topLeftPosIncludingPadding
		{
			get { return centrePos - sizeIncludingPadding * 0.5f; }
			set { centrePos = value + sizeIncludingPadding * 0.5f; }
		}

		public Vector2 bottomRightPosIncludingPadding
		{
			get { return centrePos + sizeIncludingPadding * 0.5f; }
			set { centrePos = value - sizeIncludingPadding * 0.5f; }
		}

		public Vector2 centreRenderPos
		{
			get
			{
				if( animation != null )
				{
					// The content sits in the padded box, so its centre moves by half the difference
					// between the leading and trailing padding; equal padding leaves it unmoved.
					return animation.GetRenderCenterPos() + ( padding.Xy - padding.Zw ) * 0.5f;
				}
				return centrePos + ( padding.Xy - padding.Zw ) * 0.5f;
			}
		}
		
		public Vector2 topLeftRenderPos
		{
			get { return centreRenderPos - size * 0.5f * renderScale; }
		}
		
		public Vector2 bottomRightRenderPos
		{
			get { return centreRenderPos + size * 0.5f * renderScale; }
		}

		public Vector2 renderScale
		{
			get
			{
				if( animation != null )
				{
					return animation.GetRenderScale();
				}
				return Vector2.One;
			}
		}

		public float renderAlpha
		{
			get
			{
				if( animation != null )
				{
					return animation.GetRenderAlpha();
				}
				return 1.0f;
			}
		}

		public bool IsPositionInside( Vector2 pos )
		{
			// The test is half-open, so a point on the bottom or right edge counts as outside.
			if( pos.X >= topLeftPos.X && pos.X < bottomRightPos.X && pos.Y >= topLeftPos.Y && pos.Y < bottomRightPos.Y )
			{
				return true;
			}
			return false;
		}

		// should add to world, can override of course

		public virtual void AddAllToWorld( EntityWorld world )
		{
			world.Add( this );
		}

		public virtual void RemoveAllFromWorld()
		{
			World.Remove( this );
		}

		public virtual void SetVisibleRecursively( bool isVisible )
		{
			visible = isVisible;
		}

		public virtual void GetListOfNonContainers( List<UIActor> results )
		{
			results.Add( this );
		}

		/// <summary>
		/// A hidden actor never reports that it is animating, so a hidden subtree cannot hold up a
		/// page's completion event.
		/// </summary>
		public bool IsAnimating()
		{
			if( animation == null )
			{
				return false;
			}

			if( visible == false )
			{
				return false;
			}

			return !animation.finished;
		}

		public virtual bool IsAnythingAnimatingRecursive()
		{
			return IsAnimating();
		}

		public virtual void RemoveAllAnimations()
		{
			animation = null;
		}

		public virtual void ResetAllButtonStates()
		{
		}

		public virtual void SkipAllAnimations()
		{
			if( animation != null )
			{
				animation.Skip();
			}
		}

		public override string ToString()
		{
			return this.GetType().Name + "[" + centrePos + ( visible ? "" : ", invisible" ) + "]";
		}
	}
}
