using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The emblem panel's set-up, which its scene holds: an emblem slot for each of the two teams.
/// </summary>
public partial class GPEmblemSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// Two emblem slots, blue then red, each a ring of emblem buttons (made from the selector's
	/// button template), the emblem shown and its fixed mark.
	/// </summary>
	public void layout()
	{
		_emblemSelectors = selectors<GPEmblemSelector>( transform );
	}

	/// <summary>
	/// The two emblem slots of type T under panel.
	/// </summary>
	internal static GPEmblemSelector[] selectors<T>( Transform panel ) where T : GPEmblemSelector
	{
		GPEmblemSelector[] emblemSelectors = new GPEmblemSelector[2];
		for( int i = 0; i < emblemSelectors.Length; ++i ) {
			GameObject go = new GameObject( "EmblemSelector" + i, typeof(RectTransform) );
			go.transform.SetParent( panel, false );
			T selector = go.AddComponent<T>();
			SceneLayout.link( selector, "_contentTransform", part( go.transform, "Content" ) );
			SceneLayout.link( selector, "_selectedObjectPosition", part( go.transform, "SelectedPosition" ) );
			SceneLayout.link( selector, "_emblemImage", part( go.transform, "Emblem" ).gameObject.AddComponent<Image>() );
			SceneLayout.link( selector, "_fixImage", part( go.transform, "Fix" ).gameObject.AddComponent<Image>() );
			emblemSelectors[i] = selector;
		}
		return emblemSelectors;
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
