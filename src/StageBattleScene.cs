/// <summary>
/// Names shared by the stage battle's scene and UI.
/// </summary>
public static class StageBattleScene
{
	/// <summary>The player slots of a story stage: the first player, and the second who may join.</summary>
	public enum ACTIVE_PLAYERS_INDEX : int
	{
		FIRST = 0,
		SECOND,
	}
}
