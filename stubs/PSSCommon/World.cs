// Stand-in for the maker's engine library (PSSCommon): entities, actors, the entity world with its
// touch dispatch, and scenes with their frame order. Nothing is rendered; see DrawLog.
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;

namespace PSSCommon
{
	public class Entity
	{
		public float RenderSortKey;
		public bool ShouldDie;
		public bool renderOpaque;
		public EntityWorld World { get; internal set; }

		public virtual void Simulate() { }
		public virtual void Render() { }
		public virtual void UpdateRenderSortKey() { }
		public virtual void DetachFromWorld() { }
		public virtual void Dispose() { }

		public virtual void GetRenderBounds(out Vector3 min, out Vector3 max, out bool coversEntireScreen, out bool boundsAre2D)
		{
			min = Vector3.Zero;
			max = Vector3.Zero;
			coversEntireScreen = true;
			boundsAre2D = false;
		}
	}

	public class Actor : Entity
	{
		public Matrix4 Matrix = Matrix4.Identity;

		public virtual void GetBoundingBox(out Vector3 min, out Vector3 max)
		{
			min = new Vector3(-0.5f);
			max = new Vector3(0.5f);
		}

		public override void GetRenderBounds(out Vector3 min, out Vector3 max, out bool coversEntireScreen, out bool boundsAre2D)
		{
			GetBoundingBox(out min, out max);
			min = Matrix.TransformPoint(min);
			max = Matrix.TransformPoint(max);
			coversEntireScreen = false;
			boundsAre2D = false;
		}
	}

	public interface ITouchable
	{
		void GetTouchBounds(out Vector3 minBounds, out Vector3 maxBounds, out bool boundsAre2D);
		Matrix4 GetTouchMatrix();
		/// <summary>True passes the touch on to the next one; false takes it.</summary>
		bool NotifyInitialTouch(TouchManager.Touch touch);
	}

	public class EntityWorld
	{
		readonly List<Entity> entities = new List<Entity>();

		public bool Paused = false;
		public bool AllowTouch = true;
		public float totalRuntime = 0f;

		public delegate void UnhandledTouchDelegate(TouchManager.Touch touch);
		public event UnhandledTouchDelegate UnhandledTouch;

		/// <summary>A snapshot, so handlers may change the world while it is iterated.</summary>
		public List<Entity> AllEntities { get { return new List<Entity>(entities); } }

		public void Add(Entity e)
		{
			if (e == null || entities.Contains(e)) return;
			entities.Add(e);
			e.World = this;
		}

		public void Remove(Entity e)
		{
			if (entities.Remove(e)) e.World = null;
		}

		public void Reset()
		{
			foreach (Entity e in AllEntities)
			{
				entities.Remove(e);
				e.World = null;
				e.DetachFromWorld();
			}
		}

		public void Simulate()
		{
			totalRuntime += Time.FrameTime;
			if (AllowTouch)
			{
				foreach (TouchManager.Touch touch in TouchManager.ActiveTouches)
				{
					if (touch.New) DispatchTouch(touch);
				}
			}
			if (!Paused)
			{
				foreach (Entity e in AllEntities)
				{
					if (e.World == this) e.Simulate();
				}
			}
			entities.RemoveAll(e => { if (!e.ShouldDie) return false; e.World = null; return true; });
		}

		void DispatchTouch(TouchManager.Touch touch)
		{
			// Top-most first: the lowest render sort key is drawn last.
			foreach (Entity e in SortedForRender().Reverse<Entity>())
			{
				ITouchable t = e as ITouchable;
				if (t == null) continue;
				Vector3 min, max;
				bool is2D;
				t.GetTouchBounds(out min, out max, out is2D);
				Vector2 p = touch.Position;
				if (!is2D)
				{
					Vector3 a = Camera.ProjectWithActive(t.GetTouchMatrix().TransformPoint(min));
					Vector3 b = Camera.ProjectWithActive(t.GetTouchMatrix().TransformPoint(max));
					min = a.Min(b);
					max = a.Max(b);
				}
				if (p.X < min.X || p.Y < min.Y || p.X > max.X || p.Y > max.Y) continue;
				if (!t.NotifyInitialTouch(touch)) return;
			}
			if (UnhandledTouch != null) UnhandledTouch(touch);
		}

		List<Entity> SortedForRender()
		{
			List<Entity> list = AllEntities;
			foreach (Entity e in list)
			{
				// An actor's key starts each frame as its distance from the camera; UI entities keep theirs.
				Actor actor = e as Actor;
				if (actor != null && Camera.GetActiveCamera() != null) actor.RenderSortKey = (actor.Matrix.AxisW - Camera.GetActiveCamera().Position).Length();
				e.UpdateRenderSortKey();
			}
			// Stable sort: descending key, so a lower key is drawn later (on top).
			return list.Select((e, i) => new { e, i }).OrderByDescending(x => x.e.RenderSortKey).ThenBy(x => x.i).Select(x => x.e).ToList();
		}

		public void Render()
		{
			foreach (Entity e in SortedForRender()) e.Render();
		}
	}

	public class HSScene
	{
		static HSScene activeScene;
		static HSScene queuedScene;

		public EntityWorld World { get; private set; }

		public HSScene()
		{
			World = new EntityWorld();
		}

		public static HSScene GetActiveScene() { return activeScene; }

		public static void SetActiveScene(HSScene scene)
		{
			if (activeScene != null) activeScene.Deactivate();
			activeScene = scene;
			if (activeScene != null) activeScene.Activate();
		}

		/// <summary>Switches at the start of the next frame; the last call wins.</summary>
		public static void QueueNewActiveScene(HSScene scene) { queuedScene = scene; }

		internal static void SwitchQueuedScene()
		{
			if (queuedScene == null) return;
			HSScene next = queuedScene;
			queuedScene = null;
			SetActiveScene(next);
		}

		protected virtual void Activate() { }
		protected virtual void Deactivate() { }
		public virtual void Update() { }
		public virtual void Simulate() { World.Simulate(); }
		public virtual void Render() { World.Render(); }
		public virtual void Dispose() { }
	}

	public static class Time
	{
		public static float FrameTime { get { return 1f / 30f; } }
	}
}
