using System;

public static partial class ArrayExtension
{
	/// <summary>
	/// Whether the array exists and holds at least one element.
	/// </summary>
	public static bool isValid( this Array array )
	{
		return array != null && array.Length > 0;
	}
}
