//------------------------------------------------------
/// <summary>
/// Battle log definitions.
/// </summary>
public static class BattleLogTypedef
{
	/// <summary>
	/// Kind of field log; named by BattleLog's alias only.
	/// </summary>
	public enum FIELD_TYPE
	{
	}
}
