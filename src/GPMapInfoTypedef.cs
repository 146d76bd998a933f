//------------------------------------------------------
/// <summary>
/// Grand-prix map definitions.
/// </summary>
public static class GPMapInfoTypedef
{
	/// <summary>
	/// Content kind; the index of MapDataManager's two GP map table slots. MAX marks an invalid map ID.
	/// </summary>
	public enum CONTENT_TYPE
	{
		NONE	= -1,	//!< a row with no content kind
		BUILTIN	= 0,
		MAX		= 2,
	}

	/// <summary>
	/// Rule of a GP map; the index of the four rule groups (0 to MAX-1). BATTLE is only a key of
	/// the NPC AI table, which uses the member name.
	/// </summary>
	public enum RULE_TYPE
	{
		INVALID		= -1,
		NONE		= INVALID,	//!< a row with no rule
		CRYSTAL		= 0,
		CLASSIC		= 1,
		ESCORT		= 2,
		CHECK_POINT	= 3,
		MAX			= 4,
		BATTLE		= 5,
	}
}
