//------------------------------------------------------
/// <summary>
/// Character definitions.
/// </summary>
public static class CharacterInfoTypedef
{
	/// <summary>
	/// Content kind; the index of the per-content character tables, kept as a signed byte in save
	/// data and in network packets.
	/// </summary>
	public enum CONTENT_TYPE
	{
		INVALID	= -1,
		BUILTIN	= 0,
		DLC		= 1,
		MAX		= 2,
	}
}
