public static partial class BattleDef
{
	/// <summary>
	/// The team of a player in no team (team battle off, or an empty seat): the value
	/// MoveSceneParam's player params start with.
	/// </summary>
	public const int INVALID_MULTIPLAY_TEAM = -1;
}
