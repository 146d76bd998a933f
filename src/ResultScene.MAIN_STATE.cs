public partial class ResultScene
{
	/// <summary>
	/// The main state by name, for the network result scenes that watch for errors while in it.
	/// </summary>
	protected struct MAIN_STATE
	{
		public const string MAIN = STATE.MAIN;
	}
}
