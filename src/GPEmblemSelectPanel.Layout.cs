using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The emblem panel's set-up, which its scene holds: an emblem slot for each of the two teams.
/// </summary>
public partial class GPEmblemSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// Two emblem slots, blue then red, each a ring of emblem buttons made from one button
	/// template (kept inactive, as a template), the emblem shown and its fixed mark.
	/// </summary>
	public void layout()
	{
		GameObject template = new GameObject( "EmblemButton", typeof(RectTransform) );
		template.transform.SetParent( transform, false );
		template.SetActive( false );
		SelectionButton selection = template.AddComponent<SelectionButton>();
		SceneLayout.link( selection, "_rect", template.transform );
		SceneLayout.link( selection, "_button", template.AddComponent<Button>() );
		SceneLayout.link( selection, "_buttonInfo", template.AddComponent<ListItemBase>() );
		SceneLayout.link( selection, "_locale", template.AddComponent<LocaleString>() );
		SceneLayout.link( selection, "_text", template.AddComponent<Text>() );

		_emblemSelectors = new GPEmblemSelector[2];
		for( int i = 0; i < _emblemSelectors.Length; ++i ) {
			GameObject go = new GameObject( "EmblemSelector" + i, typeof(RectTransform) );
			go.transform.SetParent( transform, false );
			GPEmblemSelector selector = go.AddComponent<GPEmblemSelector>();
			SceneLayout.link( selector, "_contentTransform", part( go.transform, "Content" ) );
			SceneLayout.link( selector, "_selectedObjectPosition", part( go.transform, "SelectedPosition" ) );
			SceneLayout.link( selector, "_buttonPrefab", template.transform );
			SceneLayout.link( selector, "_emblemImage", part( go.transform, "Emblem" ).gameObject.AddComponent<Image>() );
			SceneLayout.link( selector, "_fixImage", part( go.transform, "Fix" ).gameObject.AddComponent<Image>() );
			_emblemSelectors[i] = selector;
		}
	}

	/// <summary>
	/// A new part named name under parent.
	/// </summary>
	private static RectTransform part( Transform parent, string name )
	{
		GameObject go = new GameObject( name, typeof(RectTransform) );
		go.transform.SetParent( parent, false );
		return (RectTransform)go.transform;
	}
}
