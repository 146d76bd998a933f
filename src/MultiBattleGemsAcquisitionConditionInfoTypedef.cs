//------------------------------------------------------
/// <summary>
/// Definitions of the conditions for earning gems in versus battles.
/// </summary>
public static class MultiBattleGemsAcquisitionConditionInfoTypedef
{
	/// <summary>
	/// What the condition measures.
	/// </summary>
	public enum CONDITION_TYPE
	{
		TIME,
		PUT_BOMB_COUNT,
		MOVING_DISTANCE,
		DEAD_BY_OTHER_PLAYER,
	}
}
