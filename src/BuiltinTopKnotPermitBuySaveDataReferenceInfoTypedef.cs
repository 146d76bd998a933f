//------------------------------------------------------
/// <summary>
/// Definitions of how a built-in top-knot's purchase permission is read from save data.
/// </summary>
public static class BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef
{
	/// <summary>
	/// Where the permission comes from.
	/// </summary>
	public enum TYPE
	{
		ALLWAYS_ENABLE,
		ALLWAYS_DISABLE,
		REFERENCE_SAVE_DATA,	//!< the save-data bit named by the row
	}
}
