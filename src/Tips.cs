using UnityEngine;

/// <summary>
/// The hint shown on the loading screen: show puts the hint of a locale key on screen, hide takes
/// it away.
/// </summary>
public class Tips : MonoBehaviour
{
	/// <summary>ヒントの文章</summary>
	[SerializeField]
	private LocaleString _text = null;

	/// <summary>Shows the hint text of this locale key.</summary>
	public void show( string localeKey )
	{
		if( _text != null )
		{
			_text.setLocaleString( localeKey );
		}
		gameObject.SetActive( true );
	}

	public void hide()
	{
		gameObject.SetActive( false );
	}
}
