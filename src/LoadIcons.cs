using UnityEngine;

/// <summary>
/// The icons shown on the loading screen while a scene loads.
/// </summary>
public class LoadIcons : MonoBehaviour
{
	/// <summary>Shows or hides the icons.</summary>
	public void setActive( bool isActive )
	{
		gameObject.SetActive( isActive );
	}
}
