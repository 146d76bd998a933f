using System.Reflection;
using System.Text;


public static class StringBuilderExtension
{
	/// <summary>
	/// Clear the specified sb.
	/// </summary>
	/// <param name="sb">StringBuilder instance</param>
	public static void clear( this StringBuilder sb )
	{
		// Length is zeroed before the fill so the nulls overwrite the buffer from index 0.
		// Afterwards the builder is empty and keeps its capacity.
		sb.Length			= 0;

		// N.B.
		// Fill the whole capacity with '\0' so that no old content remains in the buffer.
		for( int i=0; i<sb.Capacity; ++i )
		{
			sb.Append( '\0' );
		}

		// reset
		sb.Length			= 0;
	}

	/// <summary>
	/// returns the resulting string.
	/// Caution: this method reads the internal string of the StringBuilder via reflection.
	/// </summary>
	/// <param name="sb">StringBuilder instance</param>
	/// <returns>resulting string</returns>
	public static string getString( this StringBuilder sb )
	{
		// Reads the runtime's private instance field _str where it has one; without it the
		// builder's own ToString gives the string.
		object val		= _strFieldInfo != null ? _strFieldInfo.GetValue( sb ) : sb.ToString();
		return val as string;
	}

	private static FieldInfo	_strFieldInfo		= typeof( StringBuilder ).GetField( "_str", BindingFlags.Instance | BindingFlags.NonPublic );
}
