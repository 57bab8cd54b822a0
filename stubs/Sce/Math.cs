// Stand-in for the device SDK's math types (Sce.PlayStation.Core): real vector and matrix
// arithmetic. Matrix4 uses column vectors: (A * B) applies B first, and AxisW is the translation.
using System;

namespace Sce.PlayStation.Core
{
	public struct Vector2
	{
		public float X, Y;
		public Vector2(float x, float y) { X = x; Y = y; }
		public Vector2(float v) { X = v; Y = v; }
		public static readonly Vector2 Zero = new Vector2(0f, 0f);
		public static readonly Vector2 One = new Vector2(1f, 1f);
		public Vector3 Xy0 { get { return new Vector3(X, Y, 0f); } }
		public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
		public float LengthSquared() { return X * X + Y * Y; }
		public Vector2 Abs() { return new Vector2(Math.Abs(X), Math.Abs(Y)); }
		public Vector2 Min(Vector2 o) { return new Vector2(Math.Min(X, o.X), Math.Min(Y, o.Y)); }
		public Vector2 Max(Vector2 o) { return new Vector2(Math.Max(X, o.X), Math.Max(Y, o.Y)); }
		public Vector2 Normalize() { float l = Length(); return l > 0f ? this / l : this; }
		public float Distance(Vector2 o) { return (this - o).Length(); }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
		public static Vector2 operator *(float s, Vector2 a) { return new Vector2(a.X * s, a.Y * s); }
		public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
		public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector2 && (Vector2)o == this; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 1); }
		public override string ToString() { return "(" + X + "," + Y + ")"; }
	}

	public struct Vector3
	{
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
		public Vector3(float v) { X = v; Y = v; Z = v; }
		public Vector3(Vector2 xy, float z) { X = xy.X; Y = xy.Y; Z = z; }
		public static readonly Vector3 Zero = new Vector3(0f);
		public static readonly Vector3 One = new Vector3(1f);
		public Vector2 Xy { get { return new Vector2(X, Y); } set { X = value.X; Y = value.Y; } }
		public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
		public float LengthSquared() { return X * X + Y * Y + Z * Z; }
		public Vector3 Abs() { return new Vector3(Math.Abs(X), Math.Abs(Y), Math.Abs(Z)); }
		public Vector3 Min(Vector3 o) { return new Vector3(Math.Min(X, o.X), Math.Min(Y, o.Y), Math.Min(Z, o.Z)); }
		public Vector3 Max(Vector3 o) { return new Vector3(Math.Max(X, o.X), Math.Max(Y, o.Y), Math.Max(Z, o.Z)); }
		public Vector3 Normalize() { float l = Length(); return l > 0f ? this / l : this; }
		public float Dot(Vector3 o) { return X * o.X + Y * o.Y + Z * o.Z; }
		public Vector3 Cross(Vector3 o) { return new Vector3(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
		public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
		public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
		public static Vector3 operator *(float s, Vector3 a) { return a * s; }
		public static Vector3 operator /(Vector3 a, Vector3 b) { return new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z); }
		public static Vector3 operator /(Vector3 a, float s) { return new Vector3(a.X / s, a.Y / s, a.Z / s); }
		public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector3 && (Vector3)o == this; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 1) ^ (Z.GetHashCode() << 2); }
		public override string ToString() { return "(" + X + "," + Y + "," + Z + ")"; }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;
		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
		public Vector4(float v) { X = v; Y = v; Z = v; W = v; }
		public Vector4(Vector3 xyz, float w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }
		public Vector4(Vector2 xy, float z, float w) { X = xy.X; Y = xy.Y; Z = z; W = w; }
		public static readonly Vector4 Zero = new Vector4(0f);
		public static readonly Vector4 One = new Vector4(1f);
		public Vector4(Vector2 xy, Vector2 zw) { X = xy.X; Y = xy.Y; Z = zw.X; W = zw.Y; }
		public Vector2 Xy { get { return new Vector2(X, Y); } }
		public Vector2 Zw { get { return new Vector2(Z, W); } }
		public Vector3 Xyz { get { return new Vector3(X, Y, Z); } }
		public float Dot(Vector4 o) { return X * o.X + Y * o.Y + Z * o.Z + W * o.W; }
		public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
		public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W); }
		public static Vector4 operator *(Vector4 a, Vector4 b) { return new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W); }
		public static Vector4 operator *(Vector4 a, float s) { return new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s); }
		public static Vector4 operator *(float s, Vector4 a) { return a * s; }
		public static Vector4 operator /(Vector4 a, float s) { return new Vector4(a.X / s, a.Y / s, a.Z / s, a.W / s); }
		public override string ToString() { return "(" + X + "," + Y + "," + Z + "," + W + ")"; }
	}

	public struct Matrix4
	{
		public Vector4 ColumnX, ColumnY, ColumnZ, ColumnW;

		public Matrix4(Vector4 x, Vector4 y, Vector4 z, Vector4 w) { ColumnX = x; ColumnY = y; ColumnZ = z; ColumnW = w; }

		public static readonly Matrix4 Identity = new Matrix4(new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0, 0, 0, 1));

		public Vector3 AxisX { get { return ColumnX.Xyz; } set { ColumnX = new Vector4(value, ColumnX.W); } }
		public Vector3 AxisY { get { return ColumnY.Xyz; } set { ColumnY = new Vector4(value, ColumnY.W); } }
		public Vector3 AxisZ { get { return ColumnZ.Xyz; } set { ColumnZ = new Vector4(value, ColumnZ.W); } }
		public Vector3 AxisW { get { return ColumnW.Xyz; } set { ColumnW = new Vector4(value, ColumnW.W); } }

		Vector4 Row(int r)
		{
			switch (r)
			{
				case 0: return new Vector4(ColumnX.X, ColumnY.X, ColumnZ.X, ColumnW.X);
				case 1: return new Vector4(ColumnX.Y, ColumnY.Y, ColumnZ.Y, ColumnW.Y);
				case 2: return new Vector4(ColumnX.Z, ColumnY.Z, ColumnZ.Z, ColumnW.Z);
				default: return new Vector4(ColumnX.W, ColumnY.W, ColumnZ.W, ColumnW.W);
			}
		}

		public static Vector4 operator *(Matrix4 m, Vector4 v)
		{
			return m.ColumnX * v.X + m.ColumnY * v.Y + m.ColumnZ * v.Z + m.ColumnW * v.W;
		}

		public static Matrix4 operator *(Matrix4 a, Matrix4 b)
		{
			return new Matrix4(a * b.ColumnX, a * b.ColumnY, a * b.ColumnZ, a * b.ColumnW);
		}

		public Vector3 TransformPoint(Vector3 p) { return (this * new Vector4(p, 1f)).Xyz; }

		public static Matrix4 Translation(Vector3 t) { Matrix4 m = Identity; m.AxisW = t; return m; }
		public static Matrix4 Translation(float x, float y, float z) { return Translation(new Vector3(x, y, z)); }
		public static Matrix4 Scale(Vector3 s) { return new Matrix4(new Vector4(s.X, 0, 0, 0), new Vector4(0, s.Y, 0, 0), new Vector4(0, 0, s.Z, 0), new Vector4(0, 0, 0, 1)); }
		public static Matrix4 Scale(float x, float y, float z) { return Scale(new Vector3(x, y, z)); }

		public static Matrix4 RotationX(float a)
		{
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			return new Matrix4(new Vector4(1, 0, 0, 0), new Vector4(0, c, s, 0), new Vector4(0, -s, c, 0), new Vector4(0, 0, 0, 1));
		}

		public static Matrix4 RotationY(float a)
		{
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			return new Matrix4(new Vector4(c, 0, -s, 0), new Vector4(0, 1, 0, 0), new Vector4(s, 0, c, 0), new Vector4(0, 0, 0, 1));
		}

		public static Matrix4 RotationZ(float a)
		{
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			return new Matrix4(new Vector4(c, s, 0, 0), new Vector4(-s, c, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0, 0, 0, 1));
		}

		public static Matrix4 RotationXyz(Vector3 r) { return RotationZ(r.Z) * RotationY(r.Y) * RotationX(r.X); }

		public static Matrix4 Ortho(float left, float right, float bottom, float top, float near, float far)
		{
			return new Matrix4(new Vector4(2f / (right - left), 0, 0, 0), new Vector4(0, 2f / (top - bottom), 0, 0), new Vector4(0, 0, -2f / (far - near), 0),
				new Vector4(-(right + left) / (right - left), -(top + bottom) / (top - bottom), -(far + near) / (far - near), 1));
		}

		public static Matrix4 Perspective(float fovY, float aspect, float near, float far)
		{
			float f = 1f / (float)Math.Tan(fovY * 0.5f);
			return new Matrix4(new Vector4(f / aspect, 0, 0, 0), new Vector4(0, f, 0, 0), new Vector4(0, 0, (far + near) / (near - far), -1), new Vector4(0, 0, 2f * far * near / (near - far), 0));
		}

		public static Matrix4 LookAt(Vector3 eye, Vector3 target, Vector3 up)
		{
			Vector3 z = (eye - target).Normalize();
			Vector3 x = up.Cross(z).Normalize();
			Vector3 y = z.Cross(x);
			return new Matrix4(new Vector4(x.X, y.X, z.X, 0), new Vector4(x.Y, y.Y, z.Y, 0), new Vector4(x.Z, y.Z, z.Z, 0), new Vector4(-x.Dot(eye), -y.Dot(eye), -z.Dot(eye), 1));
		}

		/// <summary>General 4x4 inverse (cofactor expansion).</summary>
		public Matrix4 Inverse()
		{
			float[] m = new float[16];
			for (int r = 0; r < 4; r++) { Vector4 row = Row(r); m[r * 4] = row.X; m[r * 4 + 1] = row.Y; m[r * 4 + 2] = row.Z; m[r * 4 + 3] = row.W; }
			float[] inv = new float[16];
			for (int i = 0; i < 16; i++)
			{
				int r = i / 4, c = i % 4;
				inv[c * 4 + r] = ((r + c) % 2 == 0 ? 1f : -1f) * Minor(m, r, c);
			}
			float det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
			Matrix4 result = new Matrix4();
			for (int c = 0; c < 4; c++)
			{
				Vector4 col = new Vector4(inv[c], inv[4 + c], inv[8 + c], inv[12 + c]) / det;
				if (c == 0) result.ColumnX = col; else if (c == 1) result.ColumnY = col; else if (c == 2) result.ColumnZ = col; else result.ColumnW = col;
			}
			return result;
		}

		static float Minor(float[] m, int row, int col)
		{
			float[] s = new float[9];
			int k = 0;
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					if (r != row && c != col) s[k++] = m[r * 4 + c];
			return s[0] * (s[4] * s[8] - s[5] * s[7]) - s[1] * (s[3] * s[8] - s[5] * s[6]) + s[2] * (s[3] * s[7] - s[4] * s[6]);
		}
	}
}
