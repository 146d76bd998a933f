// Stand-in for the engine's VideoPlayer and VideoClip: a play clock over the clip's length, no pictures.
namespace UnityEngine.Video
{
	/// <summary>A movie placeholder: a length in seconds (3 by default).</summary>
	public class VideoClip : Object
	{
		public VideoClip() { }
		public double length { get; set; } = 3.0;
	}

	/// <summary>
	/// Plays the clip (or the url, taken as 3 seconds long) on unscaled time: at the end it fires loopPointReached and
	/// either starts over (isLooping) or stops.
	/// </summary>
	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		bool _playing;

		public VideoPlayer() { }

		public bool playOnAwake { get; set; } = true;
		public string url { get; set; }
		public VideoClip clip { get; set; }
		public bool isLooping { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		/// <summary>Seconds into the movie.</summary>
		public double time { get; set; }
		public double length { get { return clip != null ? clip.length : 3.0; } }
		public bool isPlaying { get { return _playing; } }
		public event EventHandler loopPointReached;

		public void Play() { _playing = true; }
		public void Pause() { _playing = false; }
		public void Stop() { _playing = false; time = 0.0; }

		void Update()
		{
			if (!_playing) { return; }
			time += Time.unscaledDeltaTime * playbackSpeed;
			if (time < length) { return; }
			if (isLooping) { time %= length; } else { _playing = false; time = length; }
			if (loopPointReached != null) { loopPointReached(this); }
		}
	}
}
