//------------------------------------------------------
/// <summary>
/// Versus map definitions.
/// </summary>
public static class MultiMapInfoTypedef
{
	/// <summary>
	/// Content kind; the index of MapDataManager's map tables. MAX marks an invalid map ID.
	/// </summary>
	public enum CONTENT_TYPE
	{
		BUILTIN	= 0,
		DLC		= 1,
		MAX		= 2,
	}

	/// <summary>
	/// Map list tab that shows the map.
	/// </summary>
	public enum DISPLAY_TYPE
	{
		NORMAL	= 0,
		SPECIAL	= 1,
		MAX		= 2,
	}
}
