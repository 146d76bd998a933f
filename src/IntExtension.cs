/// <summary>
/// Helpers called on int values.
/// </summary>
public static class IntExtension
{
	/// <summary>
	/// value wrapped into min..max (max exclusive), as MathUtility.repeat.
	/// </summary>
	public static int repeat(this int value, int min, int max)
	{
		return MathUtility.repeat(value, min, max);
	}
}
