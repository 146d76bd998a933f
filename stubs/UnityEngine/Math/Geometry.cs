// Stand-in for the engine's Rect, Bounds, Ray and LayerMask.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>2D rectangle from (x, y) with width and height; the edge setters keep the opposite edge.</summary>
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
		public float xMin { get { return x; } set { float xm = xMax; x = value; width = xm - x; } }
		public float yMin { get { return y; } set { float ym = yMax; y = value; height = ym - y; } }
		public float xMax { get { return x + width; } set { width = value - x; } }
		public float yMax { get { return y + height; } set { height = value - y; } }
		public bool Contains(Vector2 point) { return point.x >= x && point.x < xMax && point.y >= y && point.y < yMax; }

		public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
		public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }
		public bool Equals(Rect o) { return x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height); }
		public override bool Equals(object other) { return other is Rect r && Equals(r); }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }

		public override string ToString()
		{
			return "(x:" + x.ToString("F2", CultureInfo.InvariantCulture) + ", y:" + y.ToString("F2", CultureInfo.InvariantCulture) + ", width:" + width.ToString("F2", CultureInfo.InvariantCulture) + ", height:" + height.ToString("F2", CultureInfo.InvariantCulture) + ")";
		}
	}

	//---------------------------------------------------------------------------
	// Bounds
	//---------------------------------------------------------------------------
	/// <summary>Axis-aligned box by center and extents (half the size).</summary>
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		private Vector3 _center, _extents;

		public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }

		public Vector3 center { get { return _center; } set { _center = value; } }
		public Vector3 extents { get { return _extents; } set { _extents = value; } }
		public Vector3 size { get { return _extents * 2f; } set { _extents = value * 0.5f; } }
		public Vector3 min { get { return _center - _extents; } }
		public Vector3 max { get { return _center + _extents; } }

		public void SetMinMax(Vector3 min, Vector3 max) { _extents = (max - min) * 0.5f; _center = min + _extents; }

		public static bool operator ==(Bounds a, Bounds b) { return a._center == b._center && a._extents == b._extents; }
		public static bool operator !=(Bounds a, Bounds b) { return !(a == b); }
		public bool Equals(Bounds o) { return _center.Equals(o._center) && _extents.Equals(o._extents); }
		public override bool Equals(object other) { return other is Bounds b && Equals(b); }
		public override int GetHashCode() { return _center.GetHashCode() ^ (_extents.GetHashCode() << 2); }
		public override string ToString() { return "Center: " + _center.ToString() + ", Extents: " + _extents.ToString(); }
	}

	//---------------------------------------------------------------------------
	// Ray
	//---------------------------------------------------------------------------
	/// <summary>Half-line from origin along a normalized direction.</summary>
	public struct Ray
	{
		private Vector3 _origin, _direction;

		public Ray(Vector3 origin, Vector3 direction) { _origin = origin; _direction = direction.normalized; }

		public Vector3 origin { get { return _origin; } set { _origin = value; } }
		public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return _origin + _direction * distance; }
		public override string ToString() { return "Origin: " + _origin.ToString() + ", Dir: " + _direction.ToString(); }
	}

	//---------------------------------------------------------------------------
	// LayerMask
	//---------------------------------------------------------------------------
	/// <summary>Bit mask of layers; the layer names are the engine's built-in ones and the project's own.</summary>
	[Serializable]
	public struct LayerMask
	{
		/// <summary>
		/// The layer names are this fixed table, unlike Unity, which reads them from the project's
		/// tag and layer settings, so renaming or adding a layer means editing this table.
		/// </summary>
		private static readonly Dictionary<int, string> LAYER_NAMES = new Dictionary<int, string> {
			{ 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" },
			{ 8, "Player" }, { 9, "BlockNormal" }, { 10, "RT" },
		};

		private int _mask;

		public int value { get { return _mask; } set { _mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask._mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { _mask = intVal }; }

		/// <summary>-1 when no layer has that name.</summary>
		public static int NameToLayer(string layerName)
		{
			foreach (KeyValuePair<int, string> kv in LAYER_NAMES) { if (kv.Value == layerName) { return kv.Key; } }
			return -1;
		}
	}
}
