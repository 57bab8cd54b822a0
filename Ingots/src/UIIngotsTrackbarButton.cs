/*
 * Adds the same touch-centred additive glow to a trackbar button: Simulate follows the active
 * touch and ramps glowAlpha, and RenderPostProcess draws the glow while it is above zero.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using PSSCommon;

namespace Ingots
{
	public class UIIngotsTrackbarButton : UITrackbarButton, IIngotsRenderPostProcess
	{
		public PSSCommon.HSTexture glowTexture = Assets.Common.ButtonGlowTexture;

		private Vector2 touchPoint;
		private float glowAlpha = 0;


		public UIIngotsTrackbarButton()
		{
		}

		public UIIngotsTrackbarButton(UIContainer parent, HSTexture backgroundTex, HSTexture pushedBackgroundTex, HSTexture unlitTickTex, HSTexture litTickTex, SimpleFont messageFont, string message) : base (parent, backgroundTex, backgroundTex, unlitTickTex, litTickTex, messageFont, message)
		{
		}

		public override void Simulate()
		{
			if (!visible)
				return;

			base.Simulate();

			// The glow point follows the active touch and keeps its last position after release,
			// so the fade-out stays where the finger lifted.
			if (activeTouch != null)
				touchPoint = activeTouch.Position;

			if (state == State.Pushed)
			{
				// Ramps at 2 per second: half a second from off to full.
				glowAlpha += Time.FrameTime * 2.0f;
				glowAlpha = Math.Min(glowAlpha, 1);
			}
			else
			{
				glowAlpha -= Time.FrameTime * 2.0f;
				glowAlpha = Math.Max(glowAlpha, 0);
			}
		}

		public void RenderPostProcess()
		{
			if (!visible)
				return;

			// Returning here leaves depth test and blending untouched when there is nothing to
			// draw.
			if (glowAlpha <= 0)
				return;

			RenderStateManager.DisableDepthTest();

			// Glow.
			if (glowAlpha > 0.0f)
			{
				Vector2 fullSize = this.size * this.renderScale;

				Shader.ActiveShader = Assets.Common.ButtonGlowShader;

				// There is no activation zoom here, so the reach is a fixed quarter of the
				// diagonal times glowAlpha; a 200 by 40 trackbar (diagonal about 204) reaches 51
				// at full glow.
				float touchDistance = fullSize.Length() * 0.25f;

				float glowCenter = -16.0f;
				float glowDistance = glowAlpha * touchDistance;

				Shader.ActiveShader.SetUniform(Shader.ShaderUniform.CentrePointAndDistance, new Vector4(touchPoint, glowCenter, glowDistance));

				RenderStateManager.SetAdditiveBlending();
				Vector3 glowCentre = new Vector3(this.centreRenderPos, 0.01f);
				Vector2 overlaySize = new Vector2(this.glowTexture.Width, this.glowTexture.Height) * this.renderScale;
				uint glowColour = UIActor.BlendAlpha(this.backgroundColour, this.glowAlpha * this.renderAlpha * 0.5f);
				DrawingTools.Draw2DQuad(glowCentre - (overlaySize * 0.5f).Xy0, overlaySize, this.glowTexture, glowColour, new Vector2(0, 1), new Vector2(1, 0), Shader.ActiveShader);
				RenderStateManager.SetNormalBlending();
			}

			RenderStateManager.EnableDepthTest();
		}

		public override void ResetAllButtonStates()
		{
			base.ResetAllButtonStates();
			// Clears the glow so a reset button does not start lit.
			glowAlpha = 0;
		}

	}
}
