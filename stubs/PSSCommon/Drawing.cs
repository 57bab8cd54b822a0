// Stand-in for the engine's drawing and camera (PSSCommon.DrawingTools, Camera, HSPrimitive):
// nothing is drawn. Each 2D quad, projected 3D quad and text is recorded in DrawLog with its screen
// rectangle; the camera's view and projection are real.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace PSSCommon
{
	public static class DrawLog
	{
		public static readonly List<string> Entries = new List<string>();

		public static void Clear() { Entries.Clear(); }

		static string Rect(Vector2 min, Vector2 max)
		{
			return string.Format("({0:0},{1:0})-({2:0},{3:0})", Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Max(min.X, max.X), Math.Max(min.Y, max.Y));
		}

		public static void Image(HSTexture tex, Vector2 min, Vector2 max, string region = "")
		{
			Entries.Add("image " + (tex == null ? "(none)" : tex.Name) + region + " " + Rect(min, max));
		}

		public static void Text(string text, Vector2 min, Vector2 max)
		{
			Entries.Add("text \"" + text.Replace("\n", "\\n") + "\" " + Rect(min, max));
		}

		/// <summary>A quad of the given size centred on the matrix's origin, projected to the screen;
		/// a part of the texture is named by its first texture coordinate.</summary>
		public static void Image3D(HSTexture tex, Matrix4 m, Vector2 size, Vector2 uv0 = new Vector2(), Vector2 uv1 = new Vector2())
		{
			Camera cam = Camera.GetActiveCamera();
			if (cam == null) return;
			Vector2 min = new Vector2(float.MaxValue), max = new Vector2(float.MinValue);
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = new Vector3(((i & 1) - 0.5f) * size.X, ((i >> 1) - 0.5f) * size.Y, 0f);
				Vector2 p = cam.Project(m.TransformPoint(corner)).Xy;
				min = min.Min(p);
				max = max.Max(p);
			}
			Image(tex, min, max, uv0 == Vector2.Zero && (uv1 == Vector2.One || uv1 == Vector2.Zero) ? "" : string.Format("@{0:0.###},{1:0.###}", uv0.X, uv0.Y));
		}
	}

	public static class DrawingTools
	{
		public static void Draw2DQuad(Vector3 pos, Vector2 size, HSTexture tex, uint colour)
		{
			DrawLog.Image(tex, pos.Xy, pos.Xy + size);
		}

		public static void Draw2DQuad(Vector3 pos, Vector2 size, HSTexture tex, uint colour, Vector2 uv0, Vector2 uv1, Shader shader)
		{
			DrawLog.Image(tex, pos.Xy, pos.Xy + size);
		}

		public static void Draw2DQuadCentred(Vector3 pos, Vector2 size, HSTexture tex, uint colour)
		{
			DrawLog.Image(tex, pos.Xy - size * 0.5f, pos.Xy + size * 0.5f);
		}

		public static void Draw2DQuadRotated(Vector3 pos, float rotation, Vector2 size, HSTexture tex, uint colour)
		{
			DrawLog.Image(tex, pos.Xy, pos.Xy + size);
		}

		public static void Draw2DQuadNoTex(Vector3 pos, Vector2 size, uint colour) { }

		public static void Draw3DQuad(Matrix4 m, Vector2 size, HSTexture tex, uint colour)
		{
			DrawLog.Image3D(tex, m, size);
		}

		public static void Draw3DCube(Matrix4 m, Vector3 size, HSTexture tex, uint colour, Vector2 uv0, Vector2 uv1)
		{
			DrawLog.Image3D(tex, m, size.Xy, uv0, uv1);
		}
	}

	/// <summary>Sprites from a sheet of frames, drawn in an actor's space.</summary>
	public static class SpriteDrawingTools
	{
		static Matrix4 matrix;
		static HSTexture sheet;

		public static void StartDrawingSprites(Matrix4 m, HSTexture tex, int columns, int rows)
		{
			matrix = m;
			sheet = tex;
		}

		public static void DrawSprite(Vector2 pos, Vector2 size, int frame, int unused, uint colour)
		{
			DrawLog.Image3D(sheet, matrix * Matrix4.Translation(new Vector3(pos, 0f)), size);
		}

		public static void EndDrawingSprites() { sheet = null; }
	}

	public class Camera
	{
		static Camera active;

		public float NearClipPlane = 0.1f;
		public float FarClipPlane = 1000f;
		/// <summary>Vertical field of view in degrees.</summary>
		public float FOV = 45f;

		Vector3 eye = new Vector3(0f, 0f, 10f), target = Vector3.Zero, up = new Vector3(0f, 1f, 0f);

		public static Camera GetActiveCamera() { return active; }

		public void Activate() { active = this; }

		public void Deactivate() { if (active == this) active = null; }

		public void SetLookAt(Vector3 eye, Vector3 target, Vector3 up)
		{
			this.eye = eye;
			this.target = target;
			this.up = up;
		}

		public Vector3 Position { get { return eye; } }

		public Matrix4 ViewMatrix { get { return Matrix4.LookAt(eye, target, up); } }

		public Matrix4 ProjectionMatrix
		{
			get { return Matrix4.Perspective(FOV * (float)Math.PI / 180f, DisplayManager.MainDisplayAspectRatio, NearClipPlane, FarClipPlane); }
		}

		/// <summary>World point to screen pixels (top-left origin); Z is the depth in 0..1.</summary>
		public Vector3 Project(Vector3 world)
		{
			Vector4 clip = (ProjectionMatrix * ViewMatrix) * new Vector4(world, 1f);
			Vector3 ndc = clip.Xyz / clip.W;
			return new Vector3((ndc.X + 1f) * 0.5f * DisplayManager.MainDisplayWidth, (1f - ndc.Y) * 0.5f * DisplayManager.MainDisplayHeight, (ndc.Z + 1f) * 0.5f);
		}

		/// <summary>The ray from the eye through a screen pixel, in world space.</summary>
		public void GetRay(Vector2 screen, out Vector3 origin, out Vector3 direction)
		{
			Matrix4 inv = (ProjectionMatrix * ViewMatrix).Inverse();
			float x = screen.X / DisplayManager.MainDisplayWidth * 2f - 1f;
			float y = 1f - screen.Y / DisplayManager.MainDisplayHeight * 2f;
			Vector4 near = inv * new Vector4(x, y, -1f, 1f);
			Vector4 far = inv * new Vector4(x, y, 1f, 1f);
			origin = near.Xyz / near.W;
			direction = (far.Xyz / far.W - origin).Normalize();
		}

		internal static Vector3 ProjectWithActive(Vector3 world)
		{
			return active == null ? world : active.Project(world);
		}
	}

	public class HSPrimitive
	{
		public enum PrimitiveType { Triangles, TriangleList, TriangleStrip }

		public HSPrimitive(VertexFormat format, PrimitiveType type) { }
		public void SetData<T>(ref T[] vertices, int count) { }
		public void Render() { }
		public void Dispose() { }
	}

	public class HSDynamicPrimitive : HSPrimitive
	{
		public HSDynamicPrimitive(VertexFormat format, PrimitiveType type) : base(format, type) { }
	}

	public class VertexFormat { }

	public struct VertexPCT
	{
		public static readonly VertexFormat Format = new VertexFormat();
		public Vector3 Position;
		public uint Colour;
		public Vector2 TexCoords0;
	}
}
