//------------------------------------------------------
/// <summary>
/// Shop product definitions.
/// </summary>
public static class ProductTypedef
{
	/// <summary>
	/// Product kind; the index of the shop tabs, one per member.
	/// </summary>
	public enum TYPE
	{
		ACCESSORY	= 0,
		CHARACTER	= 1,
		STAGE		= 2,
	}
}
