using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A swipe selector's set-up, which its scene holds: the button prefab that init copies into the ring.
/// </summary>
public abstract partial class AbstractParamSelector
{
	//---------------------------------------------------------
	/// <summary>
	/// The button prefab is a selection button with its rect, button, item info, text and locale
	/// string, kept inactive under the selector as a template; a blank one is made into it.
	/// </summary>
	private void Awake()
	{
		if( _buttonPrefab != null && _buttonPrefab.GetComponent<SelectionButton>() != null ) {
			return;
		}
		if( _buttonPrefab == null ) {
			_buttonPrefab = (RectTransform)SceneLayout.child( transform, "ButtonPrefab" );
		}
		GameObject template = _buttonPrefab.gameObject;
		template.SetActive( false );
		SelectionButton selection = template.AddComponent<SelectionButton>();
		SceneLayout.link( selection, "_rect", _buttonPrefab );
		SceneLayout.link( selection, "_button", template.AddComponent<Button>() );
		SceneLayout.link( selection, "_buttonInfo", template.AddComponent<ListItemBase>() );
		SceneLayout.link( selection, "_text", template.AddComponent<Text>() );
		SceneLayout.link( selection, "_locale", template.AddComponent<LocaleString>() );
	}
}
