// Stand-in for the engine's AnimationCurve, Keyframe and Gradient: keyed curves evaluated over time.
using System;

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
		/// <summary>
		/// The keys are a plain public managed array that Evaluate reads directly, unlike Unity,
		/// where the curve is native and reached through the keys property. Evaluate assumes this
		/// array stays sorted by time, which only the constructor ensures.
		/// </summary>
		public Keyframe[] m_Curve = new Keyframe[0];

		public AnimationCurve(params Keyframe[] keys)
		{
			m_Curve = (Keyframe[])keys.Clone();
			Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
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

		public Color Evaluate(float time)
		{
			int n = colorKeys == null ? 0 : colorKeys.Length;
			Func<int, float> at = i => colorKeys[i].time;
			return new Color(
				sample(n, at, i => colorKeys[i].color.r, time), sample(n, at, i => colorKeys[i].color.g, time), sample(n, at, i => colorKeys[i].color.b, time),
				sample(alphaKeys == null ? 0 : alphaKeys.Length, i => alphaKeys[i].time, i => alphaKeys[i].alpha, time));
		}

		private float sample(int n, Func<int, float> timeOf, Func<int, float> valueOf, float time)
		{
			if (n == 0) { return 1f; }
			if (time <= timeOf(0)) { return valueOf(0); }
			for (int i = 1; i < n; i++) {
				if (time <= timeOf(i)) {
					if (mode == GradientMode.Fixed) { return valueOf(i); }
					float span = timeOf(i) - timeOf(i - 1);
					return Mathf.Lerp(valueOf(i - 1), valueOf(i), span <= 0f ? 1f : (time - timeOf(i - 1)) / span);
				}
			}
			return valueOf(n - 1);
		}
	}
}
