using UnityEngine;

/// <summary>
/// Small helpers over the engine for the scenes; here, logging.
/// </summary>
public static class UnityUtil
{
	public static void logError( string message )
	{
		Debug.LogError( message );
	}

	public static void logWarning( string message )
	{
		Debug.LogWarning( message );
	}
}
