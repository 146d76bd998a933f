namespace USnd
{
	//---------------------------------------------------------
	/// <summary>
	/// The sound library's shared values.
	/// </summary>
	//---------------------------------------------------------
	public static class AudioDefine
	{
		/// <summary>
		/// The instance id that Play returns when nothing was started.
		/// </summary>
		public const int INSTANCE_ID_ERROR = -1;

		/// <summary>
		/// The state of a played instance.
		/// </summary>
		public enum INSTANCE_STATUS
		{
			NONE,	// no such instance (never played, or ended)
			PLAY,	// playing (or waiting out its delay)
			PAUSE,	// paused
			STOP,	// fading out to its stop
		}
	}
}
