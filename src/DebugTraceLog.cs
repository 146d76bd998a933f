using UnityEngine;

/// <summary>
/// The blocks' trace log: errors and warnings go to the engine's log.
/// </summary>
public static class DebugTraceLog
{
	public static void LogError( string message )
	{
		Debug.LogError( message );
	}

	public static void LogWarning( string message )
	{
		Debug.LogWarning( message );
	}
}
