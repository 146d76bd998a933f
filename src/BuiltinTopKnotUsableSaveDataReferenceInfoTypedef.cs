//------------------------------------------------------
/// <summary>
/// Definitions of how a built-in top-knot's usable state is read from save data.
/// </summary>
public static class BuiltinTopKnotUsableSaveDataReferenceInfoTypedef
{
	/// <summary>
	/// Kind of reference; the table keeps the value as read, and no reader names a member.
	/// </summary>
	public enum TYPE
	{
	}
}
