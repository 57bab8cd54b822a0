/*
 * Pulses a UI image's colour between colourA and colourB along a sine wave, advancing its own time
 * every simulated frame.
 */
using System;
using PSSCommon;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;


namespace Ingots
{
	public class UIGlowingImage : UIImage
	{
		public float time;

		public uint colourA = 0x40ffffff;
		public uint colourB = 0xffffffff;
		public float pulseSpeed = 2f;
		
		
		public UIGlowingImage():base()
		{
		}
		
		
		public UIGlowingImage (UIContainer parent,  HSTexture imageTex) : base(parent, imageTex)
		{
		}
		
		
		public override void Simulate()
		{
			base.Simulate();

			time += Time.FrameTime;

			// Shifting the sine into 0..1 makes l swing between the two colours. At pulseSpeed 2,
			// one full cycle takes pi seconds.
			float l = (float)Math.Sin(time * pulseSpeed) * 0.5f + 0.5f;

			colour = LerpColour(colourA, colourB, l);
		}
		
	}
}
