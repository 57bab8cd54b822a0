/*
 * Base for menus that hold a parent menu and an entity world, with empty transition hooks for
 * subclasses and a helper that staggers a page's actor animations by height.
 */
using Sce.PlayStation.Core;
using PSSCommon;
using System.Collections.Generic;
using System;

namespace Ingots
{
	public class Menu
	{
		public Menu parent;
		public EntityWorld world;

		public Menu(EntityWorld forWorld, Menu parentMenu)
		{
			this.world = forWorld;
			this.parent = parentMenu;
		}

		public virtual void TransitionIn()
		{
		}
		public virtual void TransitionOut()
		{
		}

		/// <summary>
		/// Ignored actors are taken out before the height range is measured, so they neither get
		/// delays nor widen the range. An empty list leaves every animation unchanged.
		/// </summary>
		protected void StaggerAnimations(UIPage page, float stagger, bool flipped = false, UIActor[] ignoreList = null)
		{
			List<UIActor> actors = new List<UIActor>();
			page.GetListOfNonContainers(actors);

			if (ignoreList != null)
			{
				foreach (UIActor actor in ignoreList)
					actors.Remove(actor);
			}

			// Stagger the animations by the vertical position of each actor.
			float topY = float.MaxValue;
			float bottomY = float.MinValue;
			foreach (UIActor actor in actors)
			{
				topY = Math.Min(topY, actor.centrePos.Y);
				bottomY = Math.Max(bottomY, actor.centrePos.Y);
			}
			foreach (UIActor actor in actors)
			{
				if (actor.animation != null)
				{
					// With every actor at the same height they all start first, as 0/0 would give NaN.
					float delayT = bottomY > topY ? (actor.centrePos.Y - topY) / (bottomY - topY) : 0.0f;
					if (flipped)
						delayT = 1.0f - delayT;
					actor.animation.startDelay = delayT * stagger;
					actor.animation.endDelay = stagger - actor.animation.startDelay;
				}

			}
		}
	}
}
