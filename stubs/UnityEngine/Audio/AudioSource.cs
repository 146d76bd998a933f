// Stand-in for the engine's AudioSource, AudioClip and AudioListener: play state over the clip's length, no sound.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	/// <summary>A sound placeholder: a name and a length in seconds (1 by default).</summary>
	public class AudioClip : Object
	{
		public AudioClip() { }
		public float length { get; set; } = 1f;
	}

	/// <summary>The ears of the scene: a global volume and pause.</summary>
	public class AudioListener : Behaviour
	{
		public AudioListener() { }
		public static float volume { get; set; } = 1f;
		/// <summary>While true, every source's time stands still.</summary>
		public static bool pause { get; set; }
		/// <summary>Back to the defaults (for EngineRuntime.reset).</summary>
		internal static void resetState() { volume = 1f; pause = false; }
	}

	/// <summary>
	/// Plays a clip: playing until the clip's length has passed (for ever when loop), time running at pitch on unscaled
	/// time; one-shots play alongside and keep isPlaying true until they end.
	/// </summary>
	public class AudioSource : Behaviour
	{
		bool _playing, _paused;
		float _delay;
		readonly List<float> _oneShots = new List<float>();

		public AudioSource() { }

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;
		public float panStereo { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		/// <summary>Seconds into the clip.</summary>
		public float time { get; set; }

		public bool isPlaying { get { return !_paused && (_playing || _oneShots.Count > 0); } }

		public void Play() { PlayDelayed(0f); }
		public void PlayDelayed(float delay)
		{
			if (clip == null) { return; }
			_playing = true; _paused = false; _delay = delay; time = 0f;
		}
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip != null) { _oneShots.Add(clip.length); } }
		public void Stop() { _playing = false; _paused = false; _oneShots.Clear(); time = 0f; }
		public void Pause() { _paused = true; }
		public void UnPause() { _paused = false; }

		void Update()
		{
			if (_paused || AudioListener.pause) { return; }
			float dt = Time.unscaledDeltaTime * Mathf.Abs(pitch);
			for (int i = _oneShots.Count - 1; i >= 0; --i) {
				_oneShots[i] -= dt;
				if (_oneShots[i] <= 0f) { _oneShots.RemoveAt(i); }
			}
			if (!_playing) { return; }
			if (_delay > 0f) { _delay -= dt; return; }
			float length = clip != null ? clip.length : 0f;
			time += dt;
			if (time < length) { return; }
			if (loop && length > 0f) { time %= length; } else { _playing = false; time = 0f; }
		}
	}
}
