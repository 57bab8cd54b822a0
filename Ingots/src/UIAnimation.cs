using System;
using Sce.PlayStation.Core;

namespace Ingots
{
	/// <summary>
	/// One of the animations that can be applied to UIActors.
	/// </summary>
	public class UIAnimation
	{
		public float startDelay;
		public float duration = 1.0f;
		public float endDelay;
		public bool running = true;
		public bool finished;
		public bool autoRemove = true;

		private UIActor actor;
		private float timer;

		/// <summary>
		/// Subscribe to this event to be notified when the animation finishes.
		/// </summary>
		public event EventHandler Completed;

		public UIAnimation (UIActor parentActor)
		{
			this.actor = parentActor;
		}

		/// <summary>
		/// Updates the animation's timer and calls OnCompleted when it has finished.
		/// </summary>
		public virtual void Simulate()
		{
			if (!running || finished)
			{
				return;
			}
			// Phases run in order, one per frame: start delay, then the timer up to duration, then
			// the end delay, then completion. Each frame advances only one phase, so leftover
			// frame time is not carried over.
			if (startDelay > 0.0f)
			{
				startDelay -= PSSCommon.Time.FrameTime;
			}
			else if (timer < duration)
			{
				timer += PSSCommon.Time.FrameTime;
			}
			else if (endDelay > 0.0f)
			{
				endDelay -= PSSCommon.Time.FrameTime;
			}
			else
			{
				// Set before firing Completed so a handler that calls Simulate or Skip cannot fire
				// it a second time.
				finished = true;
				OnCompleted();
			}
		}

		/// <summary>
		/// Fetches the position of the actor's center, offset by any effects of the animation.
		/// </summary>
		/// <returns>The render center position.</returns>
		public virtual Vector2 GetRenderCenterPos()
		{
			return actor.centrePos;
		}

		/// <summary>
		/// Fetches the size of the actor, scaled by any effects of the animation.
		/// </summary>
		/// <returns>The render size.</returns>
		public virtual Vector2 GetRenderScale()
		{
			return new Vector2(1.0f, 1.0f);
		}

		/// <summary>
		/// Fetches the alpha of the actor's render color, modulated by any effects of the animation.
		/// </summary>
		/// <returns>The render alpha, in the range 0-1.</returns>
		public virtual float GetRenderAlpha()
		{
			return 1.0f;
		}

		/// <summary>
		/// Fetches how far through the animation we are, in the range of 0-1.
		/// </summary>
		public float GetInterpolation()
		{
			// A zero duration counts as already at the end, as 0/0 would give NaN.
			float interpolation = duration > 0.0f ? timer / duration : 1.0f;
			interpolation = Math.Min(Math.Max(interpolation, 0.0f), 1.0f);
			return interpolation;
		}

		/// <summary>
		/// Reset the timer to the start of the animation.
		/// </summary>
		public void ResetToStart()
		{
			// The delays are not restored, so an animation that already used them replays without
			// them.
			timer = 0.0f;
			finished = false;
		}

		/// <summary>
		/// Skip to the end of the animation. Any eventhandlers attached to the Completed event will be activated.
		/// </summary>
		public void Skip()
		{
			// An animation that has already finished has fired Completed, so it is not fired again.
			if (running && !finished)
			{
				timer = duration;
				startDelay = 0.0f;
				endDelay = 0.0f;
				finished = true;
				OnCompleted();
			}
		}

		void OnCompleted()
		{
			if (Completed != null)
			{
				Completed(this, EventArgs.Empty);
			}
		}
	}
}
