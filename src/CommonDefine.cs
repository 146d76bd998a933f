/// <summary>
/// Sizes shared by the screens.
/// </summary>
public static class CommonDefine
{
	/// <summary>
	/// Controllers of one station in local play: its player and the sub player.
	/// </summary>
	public const int CONTROLLER_NUM = 2;
}
