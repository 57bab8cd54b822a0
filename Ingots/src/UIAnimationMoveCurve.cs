using System;
using Sce.PlayStation.Core;
using PSSCommon;
using System.Collections.Generic;
using System.Linq;

namespace Ingots
{
	public class UIAnimationMoveCurve : UIAnimation
	{
		/// <summary>
		/// Length is the distance from the previous point in the list; the first control point
		/// keeps zero.
		/// </summary>
		class CurvePoint
		{
			public Vector2 pos;
			public float length;
		}
		
		List<CurvePoint> points = new List<CurvePoint>();
		float curveLength;
		
		bool slowStart;
		bool slowEnd;

		public UIAnimationMoveCurve (UIActor parentActor) : base(parentActor)
		{
		}

		public enum ScreenEdge { Left, Top, Right, Bottom };

		/// <summary>
		/// Returns an animation that will move the actor from offscreen to its default position.
		/// </summary>
		/// <param name="parentActor">The actor to move.</param>
		/// <param name="edge">The screen edge to start the animation on.</param>
		/// <param name="duration">The duration of the animation.</param>
		public static UIAnimationMoveCurve LineFromOffscreenToDefaultPos(UIActor parentActor, ScreenEdge edge, float duration)
		{
			Vector2 startPosition = parentActor.centrePos;
			switch(edge)
			{
			case ScreenEdge.Left:
				startPosition.X -= DisplayManager.MainDisplayWidth;
				break;
			case ScreenEdge.Top:
				startPosition.Y -= DisplayManager.MainDisplayHeight;
				break;
			case ScreenEdge.Right:
				startPosition.X += DisplayManager.MainDisplayWidth;
				break;
			case ScreenEdge.Bottom:
				startPosition.Y += DisplayManager.MainDisplayHeight;
				break;
			default:
				throw new Exception("Unknown screen edge");
			}
			// The start is one full display width or height from the default position, so the
			// actor begins entirely offscreen.
			return CurveToDefaultPos(parentActor, new Vector2[]{startPosition}, duration, true, true);
		}

		/// <summary>
		/// Returns an animation that will move the actor from default pos to offscreen.
		/// The animation is flagged to prevent the actor from being removed on completion.
		/// </summary>
		/// <param name="parentActor">The actor to move</param>
		/// <param name="edge">The screen edge to end the animation on.</param>
		/// <param name="duration">The duration of the animation.</param>
		public static UIAnimationMoveCurve LineFromDefaultPosToOffscreen(UIActor parentActor, ScreenEdge edge, float duration)
		{
			Vector2 endPosition = parentActor.centrePos;
			switch(edge)
			{
			case ScreenEdge.Left:
				endPosition.X -= DisplayManager.MainDisplayWidth;
				break;
			case ScreenEdge.Top:
				endPosition.Y -= DisplayManager.MainDisplayHeight;
				break;
			case ScreenEdge.Right:
				endPosition.X += DisplayManager.MainDisplayWidth;
				break;
			case ScreenEdge.Bottom:
				endPosition.Y += DisplayManager.MainDisplayHeight;
				break;
			default:
				throw new Exception("Unknown screen edge");
			}
			UIAnimationMoveCurve curve = CurveFromDefaultPos(parentActor, new Vector2[]{endPosition}, duration, true, true);
			// Keeps the actor in place after the exit animation rather than letting it be removed.
			curve.autoRemove = false;
			return curve;
		}

		/// <summary>
		/// Returns an animation that moves the actor from default position to a specified point,
		/// with linear movement and no easing in or out. The animation is flagged to prevent the
		/// actor from being removed on completion.
		/// </summary>
		/// <param name="parentActor">The parent actor to move.</param>
		/// <param name="point">The position to move the actor to.</param>
		/// <param name="duration">The duration of the animation.</param>
		public static UIAnimationMoveCurve LineFromDefaultPos(UIActor parentActor, Vector2 point, float duration)
		{
			UIAnimationMoveCurve animation = CurveFromDefaultPos(parentActor, new Vector2[]{point}, duration, false, false);
			animation.autoRemove = false;
			return animation;
		}
		
		/// <summary>
		/// Returns an animation that moves the actor to default position from a specified point,
		/// with linear movement and no easing in or out.
		/// </summary>
		/// <param name="parentActor">The parent actor to move.</param>
		/// <param name="point">The position to move the actor from.</param>
		/// <param name="duration">The duration of the animation.</param>
		public static UIAnimationMoveCurve LineToDefaultPos(UIActor parentActor, Vector2 point, float duration)
		{
			return CurveToDefaultPos(parentActor, new Vector2[]{point}, duration, false, false);
		}

		/// <summary>
		/// Returns an animation that moves the actor from default position to a specified point along a curve.
		/// </summary>
		/// <param name="parentActor">The parent actor to move.</param>
		/// <param name="points">The positions of the waypoints along the curve.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="slowStart">If true, use easing to make the actor accelerate at the start and decelerate at the end.</param>
		public static UIAnimationMoveCurve CurveFromDefaultPos(UIActor parentActor, Vector2[] points, float duration, bool slowStart, bool slowEnd)
		{
			UIAnimationMoveCurve curve = new UIAnimationMoveCurve(parentActor);
			List<Vector2> linePositions = new List<Vector2>();
			linePositions.Add(parentActor.centrePos);
			linePositions.AddRange(points);
			curve.SetPoints(linePositions.ToArray(), slowStart, slowEnd);
			curve.duration = duration;
			return curve;
		}

		/// <summary>
		/// Returns an animation that moves the actor from a specified point to default position along a curve.
		/// </summary>
		/// <param name="parentActor">The parent actor to move.</param>
		/// <param name="points">The positions of the waypoints along the curve.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="slowStart">If true, use easing to make the actor accelerate at the start and decelerate at the end.</param>
		public static UIAnimationMoveCurve CurveToDefaultPos(UIActor parentActor, Vector2[] points, float duration, bool slowStart, bool slowEnd)
		{
			UIAnimationMoveCurve curve = new UIAnimationMoveCurve(parentActor);
			List<Vector2> linePositions = new List<Vector2>();
			linePositions.AddRange(points);
			linePositions.Add(parentActor.centrePos);
			curve.SetPoints(linePositions.ToArray(), slowStart, slowEnd);
			curve.duration = duration;
			return curve;
		}

		
		/// <summary>
		/// Requests the interpolated position of the actor at this point in the animation.
		/// </summary>
		/// <returns>The current position of the actor.</returns>
		public override Vector2 GetRenderCenterPos()
		{
			float curveT = GetInterpolation();
			if (slowStart && slowEnd)
			{
				// Cosine easing for both ends: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero slope
				// at both ends.
				curveT = (1.0f - (float)Math.Cos(curveT * Math.PI)) * 0.5f;
			}
			else if (slowStart && !slowEnd)
			{
				// Quarter cosine: slope is zero at t=0 and largest at t=1.
				curveT = 1.0f - (float)Math.Cos(curveT * Math.PI * 0.5);
			}
			else if (!slowStart && slowEnd)
			{
				// Quarter sine: slope is largest at t=0 and zero at t=1.
				curveT = (float)Math.Sin(curveT * Math.PI * 0.5);
			}
			float distance = curveT * curveLength;
			// The list is [control, p0, p1, ..., pn, control]. Segment i runs from points[i-1] to
			// points[i] for i from 2 to Count-2, so the control points are skipped. Motion is
			// straight-line lerp; the Catmull-Rom helper is not called.
			for (int i=2; i<points.Count-1; i++)
			{
				if (distance < points[i].length)
				{
					// Fraction along this segment. With a 100-unit segment and 30 units remaining,
					// the position is 70% of the previous point plus 30% of this one.
					float curvePart = distance / points[i].length;
					return points[i-1].pos * (1.0f - curvePart) + points[i].pos * curvePart;
				}
				distance -= points[i].length;
			}
			// Reached when distance equals or passes the total length, for example at t=1: this is
			// the last real waypoint.
			return points[points.Count-2].pos;
		}
		
		/// <summary>
		/// Unused, always returns 1,1.
		/// </summary>
		public override Vector2 GetRenderScale()
		{
			return new Vector2(1.0f, 1.0f);
		}
		
		/// <summary>
		/// Unused, always returns 1.
		/// </summary>
		public override float GetRenderAlpha()
		{
			return 1.0f;
		}

		/// <summary>
		/// Uniform Catmull-Rom: the curve passes through b at t=0 and c at t=1, and a and d only
		/// shape the tangents.
		/// </summary>
		static Vector2 CatmullRomInterpolate(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
		{
			float tt = t * t;
			float ttt = t * t * t;
			return
				(
				 (b * 2)
				 + (c - a) * t
				 + (a * 2 - b * 5 + c * 4 - d) * tt
				 + (-a + b * 3 - c * 3 + d) * ttt
				 ) * 0.5f;
		}

		/// <summary>
		/// Set up the positions and lengths of waypoints in the animation.
		/// </summary>
		/// <param name="positions">The list of waypoints to visit. Must be at least two.</param>
		/// <param name="useSlowStart">If false, start the animation roughly linearly instead of accelerating into it. Used for continuous animations.</param>
		/// <param name="useSlowEnd">If false, end the animation roughly linearly instead of decelerating into it. Used for continuous animations.</param>
		public void SetPoints(Vector2[] positions, bool useSlowStart, bool useSlowEnd)
		{
			if (positions.Length < 2)
			{
				// At least two points are needed; the mirrored control points below read
				// positions[1] and positions[^2].
				throw new Exception("Curve must have at least two points");
			}

			this.slowStart = useSlowStart;
			this.slowEnd = useSlowEnd;

			// Without slow start, the control point mirrors p1 through p0. For example, p0=(0,0)
			// and p1=(10,0) give (-10,0).
			Vector2 startCP = slowStart ? positions[0] : (positions[0] - (positions[1] - positions[0]));
			Vector2 endCP = slowEnd ? positions[positions.Length-1] : (positions[positions.Length-1] + (positions[positions.Length-1] - positions[positions.Length-2]));
			
			CurvePoint startControlPoint = new CurvePoint();
			startControlPoint.pos = startCP;
			// points is never cleared, so a second call appends to the old list and breaks the
			// segment indexing.
			points.Add(startControlPoint);

			for (int i=0; i<positions.Length; i++)
			{
				CurvePoint point = new CurvePoint();
				point.pos = positions[i];
				points.Add(point);
			}

			CurvePoint endControlPoint = new CurvePoint();
			endControlPoint.pos = endCP;
			points.Add(endControlPoint);

			curveLength = 0.0f;
			//start at 1 and go to count-1, ignore the control points
			//because they have 0 length
			for (int i=1; i<points.Count-1; i++)
			{
				Vector2 lineVector = points[i].pos - points[i-1].pos;
				
				points[i].length = lineVector.Length();
				
				// Segment 1 runs from the start control point to p0 and is not part of the path,
				// so it is left out of the total.
				if (i > 1)
				{
					this.curveLength += points[i].length;
				}
			}
		}
	}
}
