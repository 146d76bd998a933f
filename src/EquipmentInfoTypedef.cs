//------------------------------------------------------
/// <summary>
/// Equipment purchase definitions.
/// </summary>
public static class EquipmentInfoTypedef
{
	/// <summary>
	/// What equipment is paid with.
	/// </summary>
	public enum TYPE
	{
		NONE,	//!< a row with no cost kind
		GEM,	//!< the gems kept in save data
		POINT,	//!< points given by the rule
		TICKET,
	}
}
