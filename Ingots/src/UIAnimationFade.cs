/*
 * An animation that changes a UI actor's alpha in one direction over its duration. FadeIn and
 * FadeOut set the duration and direction, and GetRenderAlpha maps the base class interpolation to
 * alpha. HiscoreEntryMenu uses FadeIn to bring a key back after it is pressed.
 */
using Sce.PlayStation.Core;

using PSSCommon;

namespace Ingots
{
    public class UIAnimationFade : UIAnimation
    {
        /// <summary>
        /// Defaults to false, so FadeOut only needs to set the duration.
        /// </summary>
        bool fadeIn;

        public UIAnimationFade(UIActor parentActor) : base(parentActor)
        {
        }

        static public UIAnimationFade FadeIn(UIActor parentActor, float duration)
        {
            UIAnimationFade ret = new UIAnimationFade(parentActor);
            ret.duration = duration;
            ret.fadeIn = true;
            return ret;
        }

        static public UIAnimationFade FadeOut(UIActor parentActor, float duration)
        {
            UIAnimationFade ret = new UIAnimationFade(parentActor);
            ret.duration = duration;
            return ret;
        }

		/// <summary>
		/// For an interpolation of 0.25, a fade-in returns 0.25 and a fade-out returns 0.75.
		/// </summary>
		public override float GetRenderAlpha()
		{
            if(!fadeIn)
            {
                return 1.0f - GetInterpolation();
            }
            else
            {
                return GetInterpolation();
            }
		}
    }
}
