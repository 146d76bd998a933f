using UnityEngine;

/// <summary>
/// The shake test scene's set-up, which its scene holds.
/// </summary>
public partial class ShakeTest
{
	//---------------------------------------------------------
	/// <summary>
	/// The scene's values: a one-second cycle of a shake one unit wide at one hertz, dying down by
	/// half over the cycle.
	/// </summary>
	private void Awake()
	{
		_time = 1.0f;
		_shake = new Shake( 1.0f, 1.0f, 0.5f );
	}
}
