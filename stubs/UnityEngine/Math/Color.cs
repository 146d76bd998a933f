// Stand-in for the engine's Color and Color32: RGBA colors as floats and as bytes.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>RGBA color with float channels (0..1); == compares as Vector4 (within 1e-5).</summary>
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		//---------------------------------------------------------------------------
		// named colors
		//---------------------------------------------------------------------------
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		/// <summary>sRGB to linear, alpha kept.</summary>
		public Color linear { get { return new Color(toLinear(r), toLinear(g), toLinear(b), a); } }

		private static float toLinear(float c) { return c <= 0.04045f ? c / 12.92f : (float)Math.Pow((c + 0.055f) / 1.055f, 2.4f); }

		//---------------------------------------------------------------------------
		// static helpers
		//---------------------------------------------------------------------------
		public static Color Lerp(Color a, Color b, float t) { t = Mathf.Clamp01(t); return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }

		/// <summary>Hue, saturation, value (all 0..1) to an opaque color.</summary>
		public static Color HSVToRGB(float H, float S, float V, bool hdr = true)
		{
			Color c = white;
			if (S == 0f) { c.r = c.g = c.b = V; }
			else if (V == 0f) { c.r = c.g = c.b = 0f; }
			else {
				float h = H * 6f;
				int i = (int)Math.Floor(h);
				float f = h - i, p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
				switch (((i % 6) + 6) % 6) {
				case 0: c.r = V; c.g = t; c.b = p; break;
				case 1: c.r = q; c.g = V; c.b = p; break;
				case 2: c.r = p; c.g = V; c.b = t; break;
				case 3: c.r = p; c.g = q; c.b = V; break;
				case 4: c.r = t; c.g = p; c.b = V; break;
				default: c.r = V; c.g = p; c.b = q; break;
				}
				if (!hdr) { c.r = Mathf.Clamp01(c.r); c.g = Mathf.Clamp01(c.g); c.b = Mathf.Clamp01(c.b); }
			}
			return c;
		}

		//---------------------------------------------------------------------------
		// operators
		//---------------------------------------------------------------------------
		public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
		public static Color operator -(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		public static Color operator *(Color a, float f) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		public static Color operator *(float f, Color a) { return a * f; }
		public static Color operator /(Color a, float f) { return new Color(a.r / f, a.g / f, a.b / f, a.a / f); }
		public static bool operator ==(Color a, Color b) { return (Vector4)a == (Vector4)b; }
		public static bool operator !=(Color a, Color b) { return !(a == b); }
		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
		public override bool Equals(object other) { return other is Color c && Equals(c); }
		public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }
		public override string ToString() { return ToString("F3"); }
		public string ToString(string format) { return "RGBA(" + r.ToString(format, CultureInfo.InvariantCulture) + ", " + g.ToString(format, CultureInfo.InvariantCulture) + ", " + b.ToString(format, CultureInfo.InvariantCulture) + ", " + a.ToString(format, CultureInfo.InvariantCulture) + ")"; }
	}

	//---------------------------------------------------------------------------
	// Color32
	//---------------------------------------------------------------------------
	/// <summary>RGBA color with byte channels; converts implicitly to and from Color.</summary>
	[Serializable]
	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
		public static implicit operator Color32(Color c) { return new Color32(toByte(c.r), toByte(c.g), toByte(c.b), toByte(c.a)); }
		private static byte toByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

		public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
	}
}
