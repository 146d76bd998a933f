//------------------------------------------------------
/// <summary>
/// Top-knot category definitions.
/// </summary>
public static class TopKnotCategoryInfoTypedef
{
	/// <summary>
	/// Content kind; the index of the category tables. Must match TopKnotInfoTypedef.CONTENT_TYPE.
	/// </summary>
	public enum CONTENT_TYPE
	{
		BUILTIN	= 0,
		DLC		= 1,
		COUNT	= 2,
	}

	/// <summary>
	/// Which save-data bits a category uses: the common ones or the platform-specific ones.
	/// </summary>
	public enum PLATFORM_TYPE
	{
		COMMON,
		UNIQUE,
	}
}
