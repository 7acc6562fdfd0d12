// A plain stand-in for the Unity engine, not Unity: vectors, rectangles, matrices, colours and
// the maths helpers that the scripts call.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public void Set(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void Set(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator /(Vector3 a, float d)
		{
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}
	}

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public void Set(float x, float y, float width, float height)
		{
			this = new Rect(x, y, width, height);
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		/// <summary>
		/// Degrees about z, then x, then y, as Unity applies them.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z)
		{
			double r = Math.PI / 360;
			float cx = (float)Math.Cos(x * r), sx = (float)Math.Sin(x * r);
			float cy = (float)Math.Cos(y * r), sy = (float)Math.Sin(y * r);
			float cz = (float)Math.Cos(z * r), sz = (float)Math.Sin(z * r);
			return new Quaternion {
				x = cy * sx * cz + sy * cx * sz,
				y = sy * cx * cz - cy * sx * sz,
				z = cy * cx * sz - sy * sx * cz,
				w = cy * cx * cz + sy * sx * sz
			};
		}
	}

	/// <summary>
	/// Row-major; every operation makes a new matrix.
	/// </summary>
	public struct Matrix4x4
	{
		/// <summary>
		/// A default Matrix4x4 has no array here, so reading it throws, unlike Unity, whose default
		/// matrix is all zeros.
		/// </summary>
		private float[] m;

		private Matrix4x4(params float[] m)
		{
			this.m = m;
		}

		public float this[int row, int column]
		{
			get { return this.m[row * 4 + column]; }
		}

		public static Matrix4x4 identity
		{
			get { return Scale(new Vector3(1, 1, 1)); }
		}

		public static Matrix4x4 Translate(Vector3 v)
		{
			return new Matrix4x4(1, 0, 0, v.x, 0, 1, 0, v.y, 0, 0, 1, v.z, 0, 0, 0, 1);
		}

		public static Matrix4x4 Scale(Vector3 v)
		{
			return new Matrix4x4(v.x, 0, 0, 0, 0, v.y, 0, 0, 0, 0, v.z, 0, 0, 0, 0, 1);
		}

		public static Matrix4x4 Rotate(Quaternion q)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			return new Matrix4x4(
				1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w), 0,
				2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w), 0,
				2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y), 0,
				0, 0, 0, 1);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			float[] r = new float[16];
			for (int i = 0; i < 16; i++)
			{
				for (int k = 0; k < 4; k++) r[i] += a[i / 4, k] * b[k, i % 4];
			}
			return new Matrix4x4(r);
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
				this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
				this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color(Color32 c)
		{
			return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		}
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color32(Color c)
		{
			return new Color32(toByte(c.r), toByte(c.g), toByte(c.b), toByte(c.a));
		}

		private static byte toByte(float v)
		{
			return (byte)Math.Round(Mathf.Clamp(v, 0f, 1f) * 255f);
		}
	}

	public static class Mathf
	{
		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		public static float Round(float f)
		{
			return (float)Math.Round(f);
		}

		public static float Max(float a, float b)
		{
			return Math.Max(a, b);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}
	}

	public static class Random
	{
		private static System.Random Source = new System.Random();

		/// <summary>
		/// From min up to, not including, max.
		/// </summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : Source.Next(min, max);
		}
	}

	public static class Debug
	{
		/// <summary>
		/// This writes to standard output, unlike Unity, which logs to its console and log file;
		/// here the message lands among the host's frame lines.
		/// </summary>
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}
}

namespace UnityEngine.U2D
{
	/// <summary>
	/// Holds Unity's 2D namespace open for the scripts that name it; nothing in them calls it.
	/// </summary>
	public class SpriteAtlas : Object
	{
	}
}
