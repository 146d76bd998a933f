//------------------------------------------------------
/// <summary>
/// Story reward definitions.
/// </summary>
public static class StoryRewardTypedef
{
	/// <summary>
	/// Condition for the reward.
	/// </summary>
	public enum CONDITION
	{
		NONE,
		STAR_ALL,	//!< every target world cleared with all stars
	}

	/// <summary>
	/// What the reward releases.
	/// </summary>
	public enum REWARD_TYPE
	{
		CHARACTER,
		ACCESSORY,
		STAGE,
	}
}
