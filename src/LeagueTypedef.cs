//------------------------------------------------------
/// <summary>
/// Standard league definitions.
/// </summary>
public static class LeagueTypedef
{
	/// <summary>
	/// League, from lowest to highest: a higher league has a greater value.
	/// </summary>
	public enum TYPE
	{
		INVALID		= -1,
		BABY_B		= 0,
		BABY_A,
		NOVIS_B,
		NOVIS_A,
		AMATEUR_B,
		AMATEUR_A,
		PRO_B,
		PRO_A,
		CHAMPION_B,
		CHAMPION_A,
		GOD_B,
		GOD_A,
	}
}
