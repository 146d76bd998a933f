using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menu's set-up, which its scene holds: the mode buttons, the multiplay selection and
/// the texts of the player's gems and name.
/// </summary>
public partial class MainMenuScene
{
	//---------------------------------------------------------
	/// <summary>
	/// Story, multiplay, shop and option, top to bottom, story first; cancel on them goes back
	/// to the title. Multiplay opens the selection of offline, local and online battle, top to
	/// bottom under UIRoot/Canvas/MovableObjects/MultiMenu, whose cancel closes it again. The UI
	/// on UIRoot wakes with them in place: it hides local and links offline and online.
	/// </summary>
	protected override AbstractMainMenuUI layoutUI( GameObject firstSelected )
	{
		GameObject root = new GameObject( "UIRoot", typeof(RectTransform) );
		root.SetActive( false );
		root.transform.SetParent( transform, false );
		MainMenuUI ui = null;
		Transform canvas = SceneLayout.child( root.transform, "Canvas" );
		Transform multiMenu = SceneLayout.child( SceneLayout.child( canvas, "MovableObjects" ), "MultiMenu" );
		Button offline = SceneLayout.button( SceneLayout.child( multiMenu, "Offline" ), "Offline", () => ui.moveToOfflineBattle() );
		Button local = SceneLayout.button( SceneLayout.child( multiMenu, "Local" ), "Local", () => ui.moveToLocalBattle() );
		Button online = SceneLayout.button( SceneLayout.child( multiMenu, "Online" ), "Online", () => ui.selectOnlineBattle() );
		SceneLayout.column( offline, local, online );
		ui = root.AddComponent<MainMenuUI>();
		EngineRuntime.fillPlaceholders( ui );
		root.SetActive( true );
		Button story = SceneLayout.button( firstSelected, ui.moveToStory );
		Button multi = layoutMultiPlay( ui, SceneLayout.child( canvas, "MultiPlay" ).gameObject, offline, local, online );
		Button shop = SceneLayout.button( canvas, "Shop", ui.moveToShop );
		Button option = SceneLayout.button( canvas, "Option", ui.moveToOption );
		SceneLayout.column( story, multi, shop, option );

		foreach( Button b in new[] { story, multi, shop, option } ) {
			SceneLayout.on( b.gameObject, EventTriggerType.Cancel, ui.onCancel );
		}
		ui.layoutDialogs();
		return ui;
	}

	/// <summary>
	/// Shows the player's gems and name.
	/// </summary>
	protected override void entryInit( FsmSystem fsm )
	{
		base.entryInit( fsm );
		if( _gemsText != null ) {
			_gemsText.text = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getGems().ToString();
		}
		if( _gamerTagText != null ) {
			_gamerTagText.text = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname();
		}
	}
}
