/// <summary>
/// Helpers called on float values.
/// </summary>
public static class FloatExtension
{
	/// <summary>
	/// value / divisor, or 1 when divisor is 0 (a progress over no time is complete).
	/// </summary>
	public static float safeDivide(this float value, float divisor)
	{
		return MathUtility.safeDivide(value, divisor, 1.0f);
	}
}
