/*
 * A tappable button that draws a background texture, an optional centred icon and optional
 * localised text, and raises activated when a press is released over it. Touches arrive through
 * NotifyInitialTouch, which records them and switches to the pushed look. Each Simulate then
 * rechecks the recorded touches against the button's bounds and decides whether the button stays
 * pushed, fires or goes idle. Render picks the background from state and disabled.
 * CalculateContentSize supplies the size that UIActor.DoLayout uses when sizeToFitContent is on.
 */
using System;
using System.Collections.Generic;
using PSSCommon;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;

namespace Ingots
{
	public class UIButton : UIActor
	{
		public float			backgroundScale = 1.0f;
		public float			iconScale = 1.0f;

		public HSTexture		background;
		public HSTexture		pushedBackground;
		public HSTexture		disabledBackground;
		public HSTexture		icon;
		
		public SimpleFont		font = Assets.Common.TitleFont;
		public float			fontScale = 1.0f;
		public uint				fontColour = 0xffffffff;
		public string			text = "";
		public float			textAngle = 0.0f;
		
		public uint				backgroundColour = 0xffffffff;
		public uint				iconColour = 0xffffffff;
		
		public bool				disabled = false;
		public bool				noTextWhenDisabled = false;
		public bool				useBackgroundSize = true;

		/// <summary>
		/// Pushed is set by an accepted touch or by any recorded touch still down inside the
		/// bounds; it selects pushedBackground in Render, and only a pushed button can fire on
		/// release.
		/// </summary>
		public State state = State.Idle;

		/// <summary>
		/// Touches accepted by NotifyInitialTouch; inactive ones are pruned at the end of each
		/// Simulate, so the list keeps only presses still in progress.
		/// </summary>
		private List<TouchManager.Touch>	activeTouches = new List<TouchManager.Touch>();

		public enum State
		{
			Idle,
			Pushed
		}
	
		public UIButton() : base()
		{
		}
		
		/// <summary>
		/// The one background texture also serves as the pushed and disabled look.
		/// </summary>
		public UIButton( UIContainer parent, HSTexture backgroundTex, SimpleFont messageFont, string message ) : base( parent )
		{
			background = backgroundTex;
			pushedBackground = backgroundTex;
			disabledBackground = backgroundTex;
			font = messageFont;
			text = message;
		}
		
		public UIButton( UIContainer parent, HSTexture backgroundTex, HSTexture pushedBackgroundTex, SimpleFont messageFont, string message ) : base( parent )
		{
			background = backgroundTex;
			pushedBackground = pushedBackgroundTex;
			disabledBackground = backgroundTex;
			font = messageFont;
			text = message;
		}

		public UIButton( UIContainer parent, HSTexture backgroundTex, HSTexture pushedBackgroundTex, HSTexture iconTex ) : base( parent )
		{
			background = backgroundTex;
			pushedBackground = pushedBackgroundTex;
			disabledBackground = backgroundTex;
			icon = iconTex;
		}
	
		// EntityWorld overrides

		public event EventHandler activated;

		public override void Simulate()
		{
			if( visible == false )
			{
				return;
			}

			base.Simulate();

			// An animating or disabled button drops its touches, so a press begun before that can
			// never fire afterwards.
			if( IsAnimating() || disabled == true )
			{
				state = State.Idle;
				activeTouches.Clear();
			}

			bool stillPressed = false;
			bool didRelease = false;
			// Touches outside the bounds count for nothing: a finger slid off and lifted elsewhere
			// leaves both flags false, and the button goes idle without firing.
			foreach( TouchManager.Touch touch in activeTouches )
			{
				if( IsPositionInside( touch.Position ) == true )
				{
					if( touch.Active == true )
					{
						stillPressed = true;
					}
					else
					{
						didRelease = true;
					}
				}
			}
			activeTouches.RemoveAll( x => !x.Active );

			if( stillPressed == true )
			{
				state = State.Pushed;
			}
			else 
			{
				// Fires only on the Simulate where a pushed button sees an inside release and no
				// other inside touch is still down; with two fingers inside, lifting one keeps it
				// pushed and nothing fires.
				if( state == State.Pushed )
				{
					if( didRelease == true )
					{
						HandleActivation();
					}
				}
				state = State.Idle;
			}
		}

		public override void Render()
		{
			if( visible == false )
			{
				return;
			}

			base.Render();

			RenderStateManager.DisableDepthTest();

			HSTexture tex = background;

			if( state == State.Pushed )
			{
				tex = pushedBackground;
			}
			
			// Disabled is checked last so that it overrides the pushed texture.
			if( disabled == true )
			{
				tex = disabledBackground;
			}

			if( tex != null )
			{
				DrawingTools.Draw2DQuad( new Vector3( topLeftRenderPos, 0.01F ), size * renderScale, tex, BlendAlpha( backgroundColour, renderAlpha ) );
			}

			if ( icon != null )
			{
				// The icon keeps its texture size times iconScale rather than stretching to the
				// button size.
				Vector2 iconSize = new Vector2( icon.Width, icon.Height ) * iconScale;
				DrawingTools.Draw2DQuadCentred( new Vector3( centreRenderPos, 0.01F ), iconSize * renderScale, icon, BlendAlpha( iconColour, renderAlpha ) );
			}

			if( font != null )
			{
			    // Text is skipped only when noTextWhenDisabled and disabled are both set.
			    if( noTextWhenDisabled == false || disabled == false  )
			    {
			        uint col = BlendAlpha( fontColour, renderAlpha );
			        string txt = LocalisationManager.Translate( text );
			        if( textAngle != 0.0f )
			        {
			            Vector2 size = font.GetTextExtents( txt, fontScale * renderScale );
			            Vector2 pos = centreRenderPos + size * 0.5F;

			            Matrix4 matrix = Matrix4.Translation( new Vector3( pos, 0.01f ) ) * Matrix4.RotationZ( textAngle );
			            font.DrawText( matrix, txt, 0, 0F, 0F, col, fontScale * renderScale );
			        }
			        else
			        {
			            Vector2 pos = centreRenderPos;
			            font.DrawCentredText( txt, pos.X, pos.Y, 0.01f, col, fontScale * renderScale );
			        }
			    }
            }

			RenderStateManager.EnableDepthTest();
		}

		// could override in derived classes

		public override Vector2 CalculateContentSize()
		{
			// Takes the largest of the text extents, the icon size and the scaled background in
			// each axis, then adds padding on both sides. For example, text of 80x20, an icon of
			// 32x32 and a background of 64x64 at scale 1 give 80x64, and padding of 4 on every
			// side makes 88x72.
			Vector2 retSize = Vector2.Zero;

			if ( font != null )
			{
				Vector2 size = font.GetTextExtents( LocalisationManager.Translate( text ), fontScale, 1 );
				retSize.X = Math.Max( retSize.X, size.X );
				retSize.Y = Math.Max( retSize.Y, size.Y );
			}

			if ( icon != null )
			{
				Vector2 iconSize = new Vector2( icon.Width, icon.Height ) * iconScale;
				retSize.X = Math.Max( retSize.X, iconSize.X );
				retSize.Y = Math.Max( retSize.Y, iconSize.Y );
			}

			if( useBackgroundSize == true && background != null )
			{
				retSize.X = Math.Max( retSize.X, background.Width * backgroundScale );
				retSize.Y = Math.Max( retSize.Y, background.Height * backgroundScale );
			}

			retSize += padding.Xy + padding.Zw;

			return retSize;
		}

		// touch behaviour

		public override bool NotifyInitialTouch( TouchManager.Touch touch )
		{
			// Returns true without recording the touch when the button can't be pressed, and false
			// after recording it. This is the reverse of the base UIActor, which returns true for
			// every touch.
			if( visible == false || disabled == true || IsAnimating() == true )
			{
				return true;	// don't consume if not visible or disabled / cant be pressed right now
			}

			activeTouches.Add( touch );
			state = State.Pushed;
			return false;
		}

		// raise click
		
		protected virtual void HandleActivation()
		{
			OnActivated();
		}

		/// <summary>
		/// The null check covers the case where nothing has subscribed.
		/// </summary>
		protected void OnActivated()
		{
			if( activated != null )
			{
				activated( this, EventArgs.Empty );
			}
		}
		
		public override string ToString()
		{
			return this.GetType().Name + "[" + text + ", " + centrePos + ( visible ? "" : ", invisible" ) + "]";
		}
	}
}
