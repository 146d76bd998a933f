//------------------------------------------------------
/// <summary>
/// Definitions of how a built-in character's state is read from save data.
/// </summary>
public static class BuiltinCharacterSaveDataReferenceInfoTypedef
{
	/// <summary>
	/// Where the state comes from.
	/// </summary>
	public enum TYPE
	{
		ALLWAYS_ENABLE,
		ALLWAYS_DISABLE,
		REFERENCE_SAVE_DATA,	//!< the save-data bit named by the row
	}

	/// <summary>
	/// Which save-data bits the row refers to: the common ones or the platform-specific ones.
	/// </summary>
	public enum PLATFORM_TYPE
	{
		COMMON,
		UNIQUE,
	}
}
