//------------------------------------------------------
/// <summary>
/// Team definitions.
/// </summary>
public static class TeamInfoTypedef
{
	/// <summary>
	/// Team colour; BattleDef.TEAM_MAX (7) teams. INVALID is NetworkManager's INVALID_TEAM_TYPE (-1).
	/// </summary>
	public enum TEAM_TYPE
	{
		INVALID		= -1,
		WHITE		= 0,
		BLACK		= 1,
		BLUE		= 2,
		RED			= 3,
		YELLOW		= 4,
		GREEN		= 5,
		LIGHTBLUE	= 6,
	}
}
