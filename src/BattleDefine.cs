/// <summary>
/// Battle sizes that the network data is laid out by.
/// </summary>
public static class BattleDefine
{
	/// <summary>
	/// Players of one station; the sync data ids of their battle data follow their ready data ids.
	/// </summary>
	public const int MAX_PLAYER = NetworkManager.PLAYER_MAX_IN_STATION;
}
