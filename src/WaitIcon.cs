using UnityEngine;

/// <summary>
/// An icon shown while waiting, e.g. for a player to join.
/// </summary>
public class WaitIcon : MonoBehaviour
{
	public void disp()
	{
		gameObject.SetActive( true );
	}

	public void undisp()
	{
		gameObject.SetActive( false );
	}
}
