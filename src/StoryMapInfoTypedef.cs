//------------------------------------------------------
/// <summary>
/// Story stage definitions.
/// </summary>
public static class StoryMapInfoTypedef
{
	/// <summary>
	/// How the stage's goal behaves.
	/// </summary>
	public enum GOAL_TYPE
	{
		NORMAL,						//!< a goal tile that opens when the condition is met
		FORCE_GOAL_WHEN_CLEARED,	//!< no goal tile; clearing the condition ends the stage
	}

	/// <summary>
	/// Condition that opens the goal, in the order of the story battle texts.
	/// </summary>
	public enum OPEN_GOAL_TYPE
	{
		ANNIHILATE_THE_ENEMY,
		TIME,
		START_THE_SWITCH,
		ESCORT,
		COLLECT_ITEM,
		DEFEAT_THE_BOSS_NPC,
		DEFEAT_THE_BOSS_ROBOT,
	}

	/// <summary>
	/// Boss that appears on the stage.
	/// </summary>
	public enum APPEAR_BOSS_TYPE
	{
		NONE,
		NPC,
		ROBOT,
	}
}
