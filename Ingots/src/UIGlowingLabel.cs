/*
 * Pulses a label's font colour between colourA and colourB along a sine wave, advancing its own
 * clock every simulated frame.
 */
using System;
using PSSCommon;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;


namespace Ingots
{
	public class UIGlowingLabel : UILabel
	{
		public float time;

		public uint colourA = 0x40ffffff;
		public uint colourB = 0xffffffff;
		public float pulseSpeed = 2f;
		
		
		public UIGlowingLabel():base()
		{
		}
		
		
		public UIGlowingLabel (UIContainer parent,  SimpleFont messageFont, string message) : base(parent, messageFont, message)
		{
		}
		
		
		public override void Simulate()
		{
			base.Simulate();

			time += Time.FrameTime;

			// l is 0.5 at time 0 and sweeps between 0 (colourA) and 1 (colourB). Raising
			// pulseSpeed shortens the cycle, which is 2π/pulseSpeed seconds.
			float l = (float)Math.Sin(time * pulseSpeed) * 0.5f + 0.5f;

			fontColour = LerpColour(colourA, colourB, l);
		}
		
	}
}
