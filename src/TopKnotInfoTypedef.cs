//------------------------------------------------------
/// <summary>
/// Top-knot (accessory) definitions.
/// </summary>
public static class TopKnotInfoTypedef
{
	/// <summary>
	/// Content kind; the index of the per-content tables, kept as a signed byte in save data.
	/// Must match TopKnotCategoryInfoTypedef.CONTENT_TYPE.
	/// </summary>
	public enum CONTENT_TYPE
	{
		INVALID	= -1,
		BUILTIN	= 0,
		DLC		= 1,
		COUNT	= 2,
	}
}
