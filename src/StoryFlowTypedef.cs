//------------------------------------------------------
/// <summary>
/// Story flow definitions.
/// </summary>
public static class StoryFlowTypedef
{
	/// <summary>
	/// What a story flow step does.
	/// </summary>
	public enum EVENT_TYPE
	{
		WORLD_MAP,
		STAGE_SETUP,
		BATTLE,
		WORLD_RESULT,
		INTERLUDE,		//!< plays the step's movie
		END,
		NEXT_WORLD,
	}
}
