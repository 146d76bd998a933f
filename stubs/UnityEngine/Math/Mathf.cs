// Stand-in for the engine's Mathf and Random: float math helpers and a seedable xorshift128 generator.
using System;

namespace UnityEngine
{
	/// <summary>Float math as the engine has it (Round rounds half to even).</summary>
	public static class Mathf
	{
		/// <summary>
		/// Mathf is a static class here, whereas Unity declares it as a struct, so code that uses
		/// Mathf as a type (a variable, field or generic argument) compiles against Unity but not
		/// against this stub.
		/// </summary>
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		//---------------------------------------------------------------------------
		// plain functions
		//---------------------------------------------------------------------------
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Log10(float f) { return (float)Math.Log10(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		//---------------------------------------------------------------------------
		// min / max / clamp
		//---------------------------------------------------------------------------
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Min(params float[] values) { float r = values.Length > 0 ? values[0] : 0f; foreach (float v in values) { r = v < r ? v : r; } return r; }
		public static int Min(params int[] values) { int r = values.Length > 0 ? values[0] : 0; foreach (int v in values) { r = v < r ? v : r; } return r; }
		public static float Max(params float[] values) { float r = values.Length > 0 ? values[0] : 0f; foreach (float v in values) { r = v > r ? v : r; } return r; }
		public static int Max(params int[] values) { int r = values.Length > 0 ? values[0] : 0; foreach (int v in values) { r = v > r ? v : r; } return r; }

		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
		public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
		public static float Clamp01(float value) { return value < 0f ? 0f : (value > 1f ? 1f : value); }

		//---------------------------------------------------------------------------
		// interpolation
		//---------------------------------------------------------------------------
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float InverseLerp(float a, float b, float value) { return a != b ? Clamp01((value - a) / (b - a)) : 0f; }

		/// <summary>t wrapped into [0, length).</summary>
		public static float Repeat(float t, float length) { return Clamp(t - Floor(t / length) * length, 0f, length); }

		public static float LerpAngle(float a, float b, float t)
		{
			float d = Repeat(b - a, 360f);
			if (d > 180f) { d -= 360f; }
			return a + d * Clamp01(t);
		}

		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(0.000001f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}
	}

	//---------------------------------------------------------------------------
	// Random
	//---------------------------------------------------------------------------
	/// <summary>Seedable xorshift128 generator; starts from seed 0 so every run is the same run.</summary>
	public static class Random
	{
		/// <summary>
		/// The state here starts from seed 0, while Unity seeds its generator randomly at startup,
		/// so without an InitState call Unity's sequences differ between runs and these repeat;
		/// value is also private here, whereas Unity exposes Random.value publicly.
		/// </summary>
		private static uint _x, _y, _z, _w;

		static Random() { InitState(0); }

		/// <summary>Back to seed 0 (EngineRuntime.reset, between runs).</summary>
		internal static void resetState() { InitState(0); }

		public static void InitState(int seed)
		{
			_x = (uint)seed;
			_y = _x * 1812433253u + 1u;
			_z = _y * 1812433253u + 1u;
			_w = _z * 1812433253u + 1u;
		}

		private static uint next()
		{
			uint t = _x ^ (_x << 11);
			_x = _y; _y = _z; _z = _w;
			_w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
			return _w;
		}

		/// <summary>In [0, 1], both ends included.</summary>
		private static float value { get { return (next() & 0x7FFFFFu) / 8388607f; } }

		/// <summary>Float in [min, max], both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>Int in [min, max), max excluded; min when they are equal.</summary>
		public static int Range(int min, int max)
		{
			if (min == max) { return min; }
			long span = Math.Abs((long)max - min);
			long off = (long)(next() % (ulong)span);
			return (int)(max > min ? min + off : min - off);
		}
	}
}
