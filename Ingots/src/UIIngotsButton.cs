/*
 * Draws a menu button whose press shows a glow at the touch point and whose activation dissolves
 * it outward from that point, plus a pulse that scales the button and fires a one-shot callback
 * midway. Simulate advances the touch point, pulse timers and glow alpha; Render draws background,
 * icon and text; RenderPostProcess adds the additive glow and bursts from that same state. When
 * the activation animation completes, fullyActivated hides the button until ResetAllButtonStates
 * clears it.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using PSSCommon;

namespace Ingots
{
	public class UIIngotsButton : UIButton, IIngotsRenderPostProcess
	{
		public delegate void StateChangeAnimDelegate();
		/// <summary>
		/// Raised once, halfway through the state change pulse, after which all handlers are
		/// removed.
		/// </summary>
		public event StateChangeAnimDelegate StateChangeAnimTrigger;

		public PSSCommon.HSTexture glowTexture = Assets.Common.ButtonGlowTexture;

		private Vector2 touchPoint;
		private float glowAlpha = 0;
		/// <summary>
		/// Set when the activation animation completes; Render then draws nothing and the glow
		/// stops.
		/// </summary>
		public bool fullyActivated = false;

		/// <summary>
		/// Pulse timing in seconds: a positive stateChangeAnimTime starts a pulse, which is held
		/// back while this delay is positive and then counts down to zero over
		/// stateChangeAnimLength.
		/// </summary>
		public float stateChangeAnimDelay = 0.0f;
		public float stateChangeAnimTime = 0.0f;
		public float stateChangeAnimLength = 1.0f;


		public UIIngotsButton()
		{
		}

		public UIIngotsButton(UIContainer parent, HSTexture backgroundTex, SimpleFont messageFont, string message) : base (parent, backgroundTex, messageFont, message)
		{
		}
		public UIIngotsButton(UIContainer parent, HSTexture backgroundTex, HSTexture pushedBackgroundTex, SimpleFont messageFont, string message) : base (parent, backgroundTex, pushedBackgroundTex, messageFont, message)
		{
		}
		public UIIngotsButton(UIContainer parent, HSTexture backgroundTex, HSTexture pushedBackgroundTex, HSTexture iconTex) : base (parent, backgroundTex, pushedBackgroundTex, iconTex)
		{
		}

		public override void Simulate()
		{
			if (!visible)
				return;

			base.Simulate();
			
			// Touch tracking and the pulse pause while a UI animation runs. Of several touches
			// inside the button, the last one in ActiveTouches wins; with none, the old point
			// stays.
			if (!IsAnimating())
			{
				// Select a touch position to use for dissolve and glow.
				foreach (TouchManager.Touch touch in TouchManager.ActiveTouches)
				{
					if (IsPositionInside(touch.Position))
						touchPoint = touch.Position;
				}

				// Trigger animation (the one that happens once the transition animation is complete).
				if (stateChangeAnimDelay > 0.0f)
				{
					stateChangeAnimDelay -= Time.FrameTime;
				}
				else if (stateChangeAnimTime > 0)
				{
					float prevAnimTime = stateChangeAnimTime;

					stateChangeAnimTime -= Time.FrameTime;

					// Half way through the stage clear animation, trigger the update.
					float triggerTime = stateChangeAnimLength * 0.5f;
					// Comparing against the previous time makes the trigger fire on the one frame
					// that crosses the midpoint, even with a long frame. With length 1, a frame
					// going from 0.52 to 0.48 fires it.
					if ((stateChangeAnimTime < triggerTime) && (prevAnimTime >= triggerTime))
					{
						if (StateChangeAnimTrigger != null)
						{
							StateChangeAnimTrigger();
							StateChangeAnimTrigger = null;
						}
					}
				}
			}

			if (state == State.Pushed ||
				animation is UIAnimationIngotsButtonActivation ||
				fullyActivated)
			{
				// Ramps at 2 per second, so the glow takes 0.5 s from off to full and the same to
				// fade out.
				glowAlpha += Time.FrameTime * 2.0f;
				glowAlpha = Math.Min(glowAlpha, 1);
			}
			else
			{
				glowAlpha -= Time.FrameTime * 2.0f;
				glowAlpha = Math.Max(glowAlpha, 0);
			}
		}

		public override void Render()
		{
			if (!visible)
				return;

			if (fullyActivated)
				return;

			float activationAnimT = 0.0f;
			if (this.animation is UIAnimationIngotsButtonActivation)
				activationAnimT = this.animation.GetInterpolation();

			// The pulse scales background, icon and text up to 25% larger at its peak.
			float stateChangeAnim = GetStateChangeAnim();
			float animScalar = 1.0f + stateChangeAnim * 0.25f;

			RenderStateManager.DisableDepthTest();

			// Background.
			HSTexture background = this.background;
			if (disabled)
				background = this.disabledBackground;
			if (background != null)
			{
				Vector2 buttonSize = this.size * this.renderScale * this.iconScale * animScalar;

				Vector2 startPos = this.centreRenderPos - (buttonSize * 0.5f);

				// During activation the background dissolves outward from touchPoint through the
				// dissolve texture, with a reach that grows with the animation. A 100 by 100
				// button has diagonal 141.4 and touchDistance 318.2, so at T 0.5 the centre is
				// 79.5 and the distance 159.1.
				if (activationAnimT > 0.0f)
				{
					Shader.ActiveShader = Assets.Common.ButtonShader;

					const float DISSOLVE_OUT_DISTANCE_MULTIPLIER = 2.25f;
					float touchDistance = buttonSize.Length() * DISSOLVE_OUT_DISTANCE_MULTIPLIER;

					float dissolveCenter = activationAnimT * touchDistance * 0.5f;
					float dissolveDistance = activationAnimT * touchDistance;

					Shader.ActiveShader.SetUniform(Shader.ShaderUniform.CentrePointAndDistance, new Vector4(touchPoint, dissolveCenter, dissolveDistance));

					Shader.ActiveShader.SetUniform(Shader.ShaderUniform.Texture0, 1, Assets.Common.DissolveTexture);

					PSSCommon.DrawingTools.Draw2DQuad(new Vector3(startPos, 0.01f), buttonSize, background, UIActor.BlendAlpha(this.backgroundColour, renderAlpha), new Vector2(0, 1), new Vector2(1, 0), Shader.ActiveShader);
				}
				else
				{
					Shader.ActiveShader = PSSCommon.Shaders.Standard2D;
					PSSCommon.DrawingTools.Draw2DQuad(new Vector3(startPos, 0.01f), buttonSize, background, UIActor.BlendAlpha(this.backgroundColour, renderAlpha), new Vector2(0, 1), new Vector2(1, 0), Shader.ActiveShader);
				}
			}

			// Icon.
			if (icon != null)
			{
				Vector2 iconSize = new Vector2(icon.Width, icon.Height) * this.iconScale * animScalar;
				DrawingTools.Draw2DQuadCentred(new Vector3(this.centreRenderPos, 0.01f), iconSize * this.renderScale, icon, UIActor.BlendAlpha(this.iconColour, renderAlpha));
			}

			// Text.
			if (font != null)
			{
				if (!noTextWhenDisabled || !disabled)
				{
					uint col = UIActor.BlendAlpha(fontColour, renderAlpha);

					string displayText = PSSCommon.LocalisationManager.Translate(text);

					if (this.textAngle != 0.0f)
					{
						Vector2 textExtents = font.GetTextExtents(displayText, this.fontScale * this.renderScale);
						Vector2 textPos = this.centreRenderPos + (textExtents * 0.5f);
						// Rotated text is drawn from a point offset by half its extents, rotated
						// and then moved to that point.
						Matrix4 matrix = Matrix4.Translation(new Vector3(textPos, 0.01f)) * Matrix4.RotationZ(this.textAngle);
						font.DrawText(matrix, displayText, 0, 0, 0, col, this.fontScale * this.renderScale * animScalar);
					}
					else
					{
						Vector2 textPos = this.centreRenderPos;

						font.DrawCentredText(displayText, textPos.X, textPos.Y, 0.01f, col, this.fontScale * this.renderScale * animScalar);
					}
				}
			}

			RenderStateManager.EnableDepthTest();
		}

		/// <summary>
		/// Returns a sine bump over the pulse: 0 outside it, rising to 1 at the midpoint. With
		/// length 1 and 0.75 s left, progress 0.25 gives sin(0.25π) ≈ 0.71, a scale of about 1.18.
		/// </summary>
		private float GetStateChangeAnim()
		{
			float stateChangeAnim = 0.0f;

			if ((stateChangeAnimTime > 0.0f) && (stateChangeAnimDelay <= 0.0f))
			{
				stateChangeAnim = 1.0f - (stateChangeAnimTime / stateChangeAnimLength);
				stateChangeAnim = (float)Math.Sin(stateChangeAnim * Math.PI);
			}

			return stateChangeAnim;
		}

		public void RenderPostProcess()
		{
			if (!visible)
				return;

			float stateChangeAnim = GetStateChangeAnim();
			float animScalar = 1.0f + stateChangeAnim * 0.25f;

			// Glow.
			if ((glowAlpha > 0.0f) &&
				!fullyActivated)
			{
				float zoomT = 0.0f;
				if (animation is UIAnimationIngotsButtonActivation)
					zoomT = this.animation.GetInterpolation();

				RenderStateManager.DisableDepthTest();

				if (glowAlpha > 0.0f)
				{
					Vector2 buttonSize = this.size * this.renderScale * this.iconScale * animScalar;

					Shader.ActiveShader = Assets.Common.ButtonGlowShader;

					// The reach factor goes from 0.25 at rest to 2.25 at full activation, matching
					// the dissolve multiplier in Render, so glow and dissolve grow together.
					float touchDistance = buttonSize.Length() * ((zoomT * 2.0f) + 0.25f);

					float glowCenter = -16.0f;
					if (zoomT > 0.0f)
						glowCenter = zoomT * touchDistance * 0.5f;
					float glowDistance = glowAlpha * touchDistance;

					Shader.ActiveShader.SetUniform(Shader.ShaderUniform.CentrePointAndDistance, new Vector4(touchPoint, glowCenter, glowDistance));

					RenderStateManager.SetAdditiveBlending();
					Vector3 glowCentre = new Vector3(this.centreRenderPos, 0.01f);
					// The glow texture is scaled by the same ratio as size to background texture,
					// so its border stays in proportion to the button.
					Vector2 bgScale = this.size / new Vector2(this.background.Width, this.background.Height);
					Vector2 overlaySize = new Vector2(this.glowTexture.Width, this.glowTexture.Height) * bgScale * this.renderScale * this.iconScale;
					uint glowColour = UIActor.BlendAlpha(this.backgroundColour, this.glowAlpha * this.renderAlpha * 0.5f);
					DrawingTools.Draw2DQuad(glowCentre - (overlaySize * 0.5f).Xy0, overlaySize, this.glowTexture, glowColour, new Vector2(0, 1), new Vector2(1, 0), Shader.ActiveShader);
					RenderStateManager.SetNormalBlending();
				}

				RenderStateManager.EnableDepthTest();
			}

			// Bursts.
			if (stateChangeAnim > 0.0f)
			{
				Shader.ActiveShader = Shaders.Standard2D;

				RenderStateManager.DisableDepthTest();
				RenderStateManager.SetAdditiveBlending();
				// Three additive copies of the glow texture at 1.0, 1.1 and 1.2 times the pulsed
				// size, each with 60% of the pulse value as alpha.
				for (int layer = 0; layer < 3; ++layer)
				{
					Vector2 buttonSize = this.size * this.renderScale * this.iconScale * animScalar;
					buttonSize *= 1.0f + (layer * 0.1f);
					Vector2 startPos = this.centreRenderPos - (buttonSize * 0.5f);

					PSSCommon.DrawingTools.Draw2DQuad(new Vector3(startPos, 0.01f), buttonSize, this.glowTexture, UIActor.BlendAlpha(uint.MaxValue, stateChangeAnim * 0.6f), new Vector2(0, 1), new Vector2(1, 0), Shader.ActiveShader);
				}
				RenderStateManager.SetNormalBlending();
				RenderStateManager.EnableDepthTest();
			}
		}


		/// <summary>
		/// Installs a 0.5 s activation animation, which Render and RenderPostProcess detect by type
		/// to dissolve the background and widen the glow; on completion the button is marked fully
		/// activated.
		/// </summary>
		protected override void HandleActivation()
		{
			this.animation = new UIAnimationIngotsButtonActivation(this);
			this.animation.duration = 0.5f;

			this.animation.Completed += delegate
			{
				this.fullyActivated = true;
			};

			base.HandleActivation();
		}

		public override void ResetAllButtonStates()
		{
			base.ResetAllButtonStates();

			// Clearing these lets a reused button draw again without a leftover glow.
			fullyActivated = false;
			glowAlpha = 0;
		}

	}


	public class UIAnimationIngotsButtonActivation : UIAnimation
	{
		public UIAnimationIngotsButtonActivation(UIActor parentActor) : base(parentActor) {}

		/// <summary>
		/// Alpha stays 1 until interpolation 0.75, then falls linearly to 0: at 0.9, (1 − 0.9) × 4
		/// = 0.4.
		/// </summary>
		public override float GetRenderAlpha ()
		{
			float alpha = 1.0f - this.GetInterpolation();
			return Math.Min(alpha * 4.0f, 1.0f);
		}
	}
}
