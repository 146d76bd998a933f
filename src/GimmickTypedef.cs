//------------------------------------------------------
/// <summary>
/// Stage gimmick definitions.
/// </summary>
public static class GimmickTypedef
{
	/// <summary>
	/// Gimmick kind; the index of BlockController's gimmick data cache, which has one slot per
	/// member, so the values run from 0 without gaps.
	/// </summary>
	public enum TYPE
	{
		NONE					= 0,
		SLOPE,
		MAGNET,
		TRAMPOLINE,
		ENEMY_GATE,
		OPEN_GOAL_SWITCH,
		SHAFT_SWITCH,
		SHAFT_BLOCK_HORIZONTAL,
		SHAFT_BLOCK_VERTICAL,
		SLIPPERY_FLOOR,
		MOVE_FLOOR,
		BELT_CONVEYOR,
	}
}
