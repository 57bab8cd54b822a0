// Stand-in for the engine's touch input (PSSCommon.TouchManager): touches are fed by the device
// console (or a test) and kept as one object per finger, updated in place across frames.
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace PSSCommon
{
	public static class TouchManager
	{
		public class Touch
		{
			public Vector2 Position;
			public Vector2 LastPosition;
			public Vector2 InitialPosition;
			public bool Active;
			public bool New;
		}

		static readonly List<Touch> touches = new List<Touch>();
		static readonly Dictionary<int, Touch> fingers = new Dictionary<int, Touch>();
		static readonly Dictionary<int, Vector2?> pending = new Dictionary<int, Vector2?>();

		/// <summary>The touches of this frame, a released one included on the frame it lifts.</summary>
		public static List<Touch> ActiveTouches { get { return new List<Touch>(touches); } }

		/// <summary>Finger id goes down or moves to pos this frame.</summary>
		public static void SetFinger(int id, Vector2 pos) { pending[id] = pos; }

		/// <summary>Finger id lifts this frame.</summary>
		public static void ReleaseFinger(int id) { pending[id] = null; }

		/// <summary>Called at the start of each frame.</summary>
		public static void Advance()
		{
			touches.RemoveAll(t => !t.Active);
			foreach (Touch t in touches)
			{
				t.New = false;
				t.LastPosition = t.Position;
			}
			foreach (KeyValuePair<int, Vector2?> p in pending)
			{
				Touch t;
				fingers.TryGetValue(p.Key, out t);
				if (p.Value.HasValue)
				{
					if (t == null)
					{
						t = new Touch { Position = p.Value.Value, LastPosition = p.Value.Value, InitialPosition = p.Value.Value, Active = true, New = true };
						fingers[p.Key] = t;
						touches.Add(t);
					}
					else t.Position = p.Value.Value;
				}
				else if (t != null)
				{
					t.Active = false;
					fingers.Remove(p.Key);
				}
			}
			pending.Clear();
		}

		/// <summary>True only on the frame a touch goes down inside the rectangle.</summary>
		public static bool WasPointPressed(Vector2 min, Vector2 max)
		{
			foreach (Touch t in touches)
			{
				if (t.New && t.Position.X >= min.X && t.Position.Y >= min.Y && t.Position.X <= max.X && t.Position.Y <= max.Y) return true;
			}
			return false;
		}
	}
}
