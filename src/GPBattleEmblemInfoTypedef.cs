//------------------------------------------------------
/// <summary>
/// Grand-prix emblem definitions.
/// </summary>
public static class GPBattleEmblemInfoTypedef
{
	/// <summary>
	/// Content kind; the index of EmblemDataManager's emblem tables. MAX marks an invalid emblem ID.
	/// </summary>
	public enum CONTENT_TYPE
	{
		BUILTIN	= 0,
		DLC		= 1,
		MAX		= 2,
	}
}
