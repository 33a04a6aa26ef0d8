// Stand-in for the Unity engine: vectors, rotations and the math helpers that the game's scripts
// call. Not Unity; written from the scripts' use.
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public override string ToString() => $"({x:F2}, {y:F2})";
	}

	public struct Vector3 {
		const float Epsilon = 1e-5f;
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

		internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
		internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		internal static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
		internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		internal Vector3 normalized => magnitude > Epsilon ? this / magnitude : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		// Equal within a tiny tolerance, as Unity compares.
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < Epsilon;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		/// <summary>Degrees; applied about z, then x, then y, as Unity does.</summary>
		public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);
		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

		static Quaternion Axis(float ax, float ay, float az, float degrees) {
			double half = degrees * Math.PI / 360;
			float s = (float)Math.Sin(half);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
		}

		public Vector3 eulerAngles {
			get {
				float sinX = Math.Clamp(2 * (w * x - y * z), -1f, 1f);
				double ex = Math.Asin(sinX);
				double ey = Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y));
				double ez = Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z));
				return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
			}
			set => this = Euler(value);
		}

		static float Degrees(double radians) => (float)((radians * 180 / Math.PI + 360) % 360);

		internal Quaternion Inverse() => new Quaternion(-x, -y, -z, w);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		// The rotation formula leaves a vector as it is under an all-zero quaternion.
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			float xx = q.x * q.x * 2, yy = q.y * q.y * 2, zz = q.z * q.z * 2;
			float xy = q.x * q.y * 2, xz = q.x * q.z * 2, yz = q.y * q.z * 2;
			float wx = q.w * q.x * 2, wy = q.w * q.y * 2, wz = q.w * q.z * 2;
			return new Vector3(
				(1 - yy - zz) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1 - xx - zz) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1 - xx - yy) * v.z);
		}
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct LayerMask {
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public static class Mathf {
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		// Halves round to the even neighbour, as Unity's does.
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);

		/// <summary>
		/// 2D gradient noise in about 0..1: each grid corner has a pseudo-random gradient, and the
		/// corners' ramps are blended with a smooth fade. Whole-number points give 0.5.
		/// </summary>
		public static float PerlinNoise(float x, float y) {
			// Values come from this stub's own hash and gradients, so they differ point by point
			// from Unity's Mathf.PerlinNoise; only the rough 0..1 range and the smoothness are
			// alike.
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			float u = Fade(fx), v = Fade(fy);
			float bottom = Lerp(Ramp(x0, y0, fx, fy), Ramp(x0 + 1, y0, fx - 1, fy), u);
			float top = Lerp(Ramp(x0, y0 + 1, fx, fy - 1), Ramp(x0 + 1, y0 + 1, fx - 1, fy - 1), u);
			return 0.5f + 0.7071f * Lerp(bottom, top, v);
		}

		static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
		static float Lerp(float a, float b, float t) => a + (b - a) * t;

		static float Ramp(int cx, int cy, float dx, float dy) {
			uint h = unchecked((uint)(cx * 73856093) ^ (uint)(cy * 19349663));
			h = unchecked((h ^ (h >> 13)) * 0x5bd1e995u);
			double angle = (h ^ (h >> 15)) % 3600 * Math.PI / 1800;
			return (float)(Math.Cos(angle) * dx + Math.Sin(angle) * dy);
		}
	}

	/// <summary>
	/// Int Range with max below min gives min here, while Unity returns a value between the two.
	/// Unlike Unity's Random, this stub has no InitState, so its sequence cannot be seeded.
	/// </summary>
	public static class Random {
		static readonly System.Random source = new System.Random();
		/// <summary>The maximum is excluded.</summary>
		public static int Range(int min, int max) => max > min ? source.Next(min, max) : min;
		/// <summary>Both ends included.</summary>
		public static float Range(float min, float max) => min + source.Next(0, (1 << 24) + 1) / (float)(1 << 24) * (max - min);
	}
}
