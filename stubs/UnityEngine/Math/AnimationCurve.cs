// Stand-in for the engine's AnimationCurve, Keyframe and Gradient: keyed curves evaluated over time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>One key of an AnimationCurve: a value at a time and the slopes on each side.</summary>
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>Cubic Hermite curve through its keys; clamped to the end values outside them.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] m_Curve = new Keyframe[0];

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys {
			get { return (Keyframe[])m_Curve.Clone(); }
			set {
				m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Curve.Length; } }
		public Keyframe this[int index] { get { return m_Curve[index]; } }

		/// <summary>Inserts the key in time order; -1 when a key already has that time.</summary>
		public int AddKey(Keyframe key)
		{
			List<Keyframe> list = new List<Keyframe>(m_Curve);
			int i = 0;
			while (i < list.Count && list[i].time < key.time) { i++; }
			if (i < list.Count && list[i].time == key.time) { return -1; }
			list.Insert(i, key);
			m_Curve = list.ToArray();
			return i;
		}

		public float Evaluate(float time)
		{
			Keyframe[] k = m_Curve;
			if (k.Length == 0) { return 0f; }
			if (time <= k[0].time) { return k[0].value; }
			if (time >= k[k.Length - 1].time) { return k[k.Length - 1].value; }
			int i = 0;
			while (time > k[i + 1].time) { i++; }
			Keyframe a = k[i], b = k[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) { return b.value; }
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) { return a.value; }
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float s = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
		}
	}

	//---------------------------------------------------------------------------
	// Gradient
	//---------------------------------------------------------------------------
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha, time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public enum GradientMode { Blend = 0, Fixed = 1 }

	/// <summary>Color and alpha keys over 0..1, blended or stepped.</summary>
	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		public GradientMode mode = GradientMode.Blend;

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = colorKeys == null ? 0 : colorKeys.Length;
			for (int ch = 0; ch < 3; ch++) {
				c[ch] = sample(n, i => colorKeys[i].time, i => colorKeys[i].color[ch], time, c[ch]);
			}
			c.a = sample(alphaKeys == null ? 0 : alphaKeys.Length, i => alphaKeys[i].time, i => alphaKeys[i].alpha, time, 1f);
			return c;
		}

		private float sample(int n, Func<int, float> timeOf, Func<int, float> valueOf, float time, float fallback)
		{
			if (n == 0) { return fallback; }
			if (time <= timeOf(0)) { return valueOf(0); }
			for (int i = 1; i < n; i++) {
				if (time <= timeOf(i)) {
					if (mode == GradientMode.Fixed) { return valueOf(i); }
					float span = timeOf(i) - timeOf(i - 1);
					return Mathf.LerpUnclamped(valueOf(i - 1), valueOf(i), span <= 0f ? 1f : (time - timeOf(i - 1)) / span);
				}
			}
			return valueOf(n - 1);
		}
	}
}
