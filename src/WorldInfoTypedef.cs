//------------------------------------------------------
/// <summary>
/// Story world definitions.
/// </summary>
public static class WorldInfoTypedef
{
	/// <summary>
	/// Planetary system of a world; readers only compare two worlds' values.
	/// </summary>
	public enum PLANETARY_SYSTEM
	{
	}
}
