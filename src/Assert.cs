using UnityEngine;

/// <summary>
/// The game's own assertions: an error is logged and the caller goes on.
/// </summary>
public static class Assert
{
	//---------------------------------------------------------
	/// <summary>
	/// While enabled, logs an error (with the formatted message, where one is given) when the
	/// condition holds.
	/// </summary>
	public static void raiseErrorIf(bool enabled, bool condition, string format = null, params object[] args)
	{
		if (enabled && condition) {
			Debug.LogError("Assert: " + (format == null ? "condition failed" : string.Format(format, args)));
		}
	}
}
