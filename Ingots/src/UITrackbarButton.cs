/*
 * A slider control for a value between minValue and maxValue, drawn as a background, an optional
 * icon, left-aligned text and a row of numTicks tick marks on the right. NotifyInitialTouch
 * captures a single touch, and Simulate follows it each frame. Dragging sideways changes the value
 * smoothly and clamps it. A release that moved under 16 pixels without sliding steps the value to
 * the next tick and wraps from the top back to minValue. Every change raises changed.
 */
using System;
using System.Linq;
using Sce.PlayStation.Core;
using PSSCommon;

namespace Ingots
{
	public class UITrackbarButton : UIActor
	{
		public enum State
		{
			Idle = 0,
			Pushed
		};
		/// <summary>
		/// Render draws pushedBackground while this is Pushed. A touch sets it, and a release, an
		/// animation or disabling clears it.
		/// </summary>
		public State state;

		public HSTexture background;
		public HSTexture pushedBackground;
		public HSTexture disabledBackground;
		public HSTexture litTick;
		public HSTexture unlitTick;
		public HSTexture icon;

		/// <summary>
		/// The tick maths divides by (maxValue - minValue) and by numTicks, so equal limits or zero
		/// ticks give a zero divisor.
		/// </summary>
		public float currentValue;
		public float minValue;
		public float maxValue = 1.0f;
		public int numTicks = 4;
		/// <summary>
		/// This is the value change per pixel of horizontal drag, so at 0.005 a 200-pixel drag
		/// covers the default range of 0 to 1.
		/// </summary>
		public float sensitivity = 0.005f;
		public float textStandoff = 8.0f;
		public float tickStandoff = 8.0f;
		public float tickSpacing = 2.0f;
		public SimpleFont font = Assets.Common.TitleFont;
		public float fontScale = 1.0f;
		public UInt32 fontColour = 0xffffffff;
		public UInt32 backgroundColour = 0xffffffff;
		public UInt32 iconColour = 0xffffffff;
		public string text = "";
		public bool disabled = false;
		public bool noTextWhenDisabled = false;

		public event EventHandler changed;

		protected TouchManager.Touch activeTouch;
		/// <summary>
		/// Records whether the current drag actually changed the value, so the release is not
		/// treated as a tap.
		/// </summary>
		private bool activeTouchIsSliding = false;

		public bool useBackgroundSize = true;

		public UITrackbarButton() {}

		public UITrackbarButton(UIContainer parent, HSTexture backgroundTex, HSTexture pushedBackgroundTex, HSTexture unlitTickTex, HSTexture litTickTex, SimpleFont messageFont, string message) : base(parent)
		{
			this.background = backgroundTex;
			this.pushedBackground = pushedBackgroundTex;
			// A disabled trackbar shows the normal background unless disabledBackground is set
			// afterwards.
			this.disabledBackground = backgroundTex;
			this.unlitTick = unlitTickTex;
			this.litTick = litTickTex;
			this.font = messageFont;
			this.text = message;
		}

		public override void Simulate ()
		{
			if (!visible) return;
			base.Simulate ();

			// While animating or disabled, the touch is dropped every frame, so such a touch never
			// changes the value.
			if(IsAnimating() || disabled)
			{
				state = State.Idle;
				activeTouch = null;
				activeTouchIsSliding = false;
			}

			if(activeTouch != null)
			{
				if (!activeTouch.Active)
				{
					float MovementTolerance = 16.0f;
					if ((activeTouch.Position - activeTouch.InitialPosition).Length() < MovementTolerance && !activeTouchIsSliding )
					{
						float oldValue = currentValue;
						// For example, with range 0 to 1, 4 ticks and value 0.6, the tick is
						// round(2.4) = 2, the next is 3 and the value becomes 0.75. From 1.0 the
						// next tick is 5, which wraps to 0. A value set by dragging snaps to a
						// tick this way.
						int clickedTick = (int)Math.Round((currentValue - minValue) * numTicks / (maxValue - minValue));
						clickedTick += 1;
						if (clickedTick > numTicks)
						{
							clickedTick = 0;
						}
						currentValue = minValue + clickedTick * (maxValue - minValue) / numTicks;

						if (oldValue != currentValue)
						{
							OnChanged();
						}
					}
					activeTouch = null;
					state = State.Idle;
				}
				else
				{
					state = State.Pushed;

					float oldValue = currentValue;
					// Moves by the horizontal change since the last frame. At a limit the value
					// does not change, so the sliding flag stays false and a short release there
					// still counts as a tap.
					currentValue += (activeTouch.Position.X - activeTouch.LastPosition.X) * sensitivity;
					currentValue = Math.Min(Math.Max(currentValue, minValue), maxValue);
					if (oldValue != currentValue)
					{
						activeTouchIsSliding = true;
						OnChanged ();
					}
				}
			}
		}

		public override void Render ()
		{
			if (!visible) return;
			base.Render ();

			// Depth testing is off for the flat quads and text and turned back on at the end.
			RenderStateManager.DisableDepthTest();

			HSTexture backgroundToRender = background;
			if (state == State.Pushed)
			{
				backgroundToRender = pushedBackground;
			}
			// The disabled check comes after the pushed check, so the disabled background wins.
			if (disabled)
			{
				backgroundToRender = disabledBackground;
			}

			if (backgroundToRender != null)
			{
				DrawingTools.Draw2DQuad (new Vector3 (topLeftRenderPos, 0.01f), size*renderScale, backgroundToRender, BlendAlpha(backgroundColour, renderAlpha));
			}

			if (icon != null)
			{
				Vector2 iconSize = new Vector2 (icon.Width, icon.Height);
				DrawingTools.Draw2DQuadCentred (new Vector3 (centreRenderPos, 0.01f), iconSize * renderScale, icon, BlendAlpha(iconColour, renderAlpha));
			}

			if (font != null)
			{
				if (!noTextWhenDisabled || !disabled)
				{
					string renderText = LocalisationManager.Translate (text);
					Vector2 textSize = font.GetTextExtents (renderText, fontScale * renderScale);
					Vector2 textPosition = topLeftRenderPos;
					textPosition.X += textStandoff * renderScale.X;
					textPosition.Y = centreRenderPos.Y - textSize.Y * 0.5f;
					
					UInt32 textColour = BlendAlpha (fontColour, renderAlpha);
					font.DrawText (renderText, textPosition.X, textPosition.Y, 0.01f, textColour, fontScale*renderScale);
				}
			}

			if (litTick != null && unlitTick != null)
			{
				Vector2 tickSize = new Vector2 (unlitTick.Width, unlitTick.Height);
				int litTicks = (int)Math.Round((currentValue - minValue) * numTicks / (maxValue - minValue));

				Vector2 tickTopLeft = topLeftRenderPos;
				// Ticks are laid right to left from the right edge. With 16-pixel ticks, spacing
				// 2, 4 ticks and standoff 8, the first tick starts 8 + 72 = 80 pixels left of the
				// right edge.
				tickTopLeft.X = bottomRightRenderPos.X - tickStandoff;
				tickTopLeft.X -= (tickSize.X + tickSpacing) * numTicks;
				tickTopLeft.Y = centreRenderPos.Y - tickSize.Y * 0.5f;

				for (int i=0; i<numTicks; i++)
				{
					HSTexture tickTex = i < litTicks ? litTick : unlitTick;
					Vector2 tickCentre = tickTopLeft + tickSize * 0.5f;
					DrawingTools.Draw2DQuadCentred(new Vector3(tickCentre, 0.01f), tickSize*renderScale, tickTex, BlendAlpha (iconColour, renderAlpha));
					tickTopLeft.X += (tickSize.X + tickSpacing);
				}
			}

			RenderStateManager.EnableDepthTest();
		}

		/// <summary>
		/// The size is the largest of the text, icon and background sizes, not their sum, plus
		/// padding on both sides.
		/// </summary>
		public override Vector2 CalculateContentSize ()
		{
			Vector2 maxSize = Vector2.Zero;
			if (font != null)
			{
				Vector2 textSize = font.GetTextExtents (LocalisationManager.Translate (text), fontScale, 1.0f);
				maxSize.X = Math.Max (maxSize.X, textSize.X);
				maxSize.Y = Math.Max (maxSize.Y, textSize.Y);
			}
			if (icon != null)
			{
				Vector2 iconSize = new Vector2(icon.Width, icon.Height);
				maxSize.X = Math.Max (maxSize.X, iconSize.X);
				maxSize.Y = Math.Max (maxSize.Y, iconSize.Y);
			}
			if (useBackgroundSize && background != null)
			{
				maxSize.X = Math.Max (maxSize.X, background.Width);
				maxSize.Y = Math.Max (maxSize.Y, background.Height);
			}
			maxSize += padding.Xy + padding.Zw;
			return maxSize;
		}

		public override bool NotifyInitialTouch (TouchManager.Touch touch)
		{
			// A hidden trackbar (its page is off screen) passes the touch on, as UIButton does.
			if (activeTouch != null || !visible)
			{
				//don't accept multi-touch buttons
				return true;
			}

			activeTouch = touch;
			// The flag is reset so a drag from an earlier touch cannot suppress this touch's tap.
			activeTouchIsSliding = false;
			state = State.Pushed;
			
			//never consume touches, you may want a button next to this one!
			return false;
		}

		void OnChanged()
		{
			if (changed != null)
			{
				changed(this, EventArgs.Empty);
			}
		}

		public override string ToString ()
		{
			return string.Format("{0}[{1}, {2}{3}]", this.GetType().Name, text, centrePos, visible ? "" : ", invisible" );
		}
	}
}
