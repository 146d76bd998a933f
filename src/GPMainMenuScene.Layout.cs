using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The grand prix main menu's set-up, which its scene holds: the pages (multiplay and prologue) and
/// the multiplay selection of offline, local and online battle.
/// </summary>
public partial class GPMainMenuScene
{
	[SerializeField] private GPMainMenuUI _gpMainMenuUI;

	//---------------------------------------------------------
	/// <summary>
	/// The multiplay page is selected first; it opens the selection (offline, local, online left
	/// to right, under UIRoot/BgCanvas/MovableObjects/MultiMenu where entryInit looks for them),
	/// whose cancel closes it again. The prologue page, to its right, plays the prologue; the pages
	/// slide between them, the page marker following. Cancel on a page goes back to the title.
	/// </summary>
	protected override AbstractMainMenuUI layoutUI( GameObject firstSelected )
	{
		GPMainMenuUI ui = _gpMainMenuUI;
		if( ui == null ) {
			return null;
		}
		Transform multiMenu = SceneLayout.child( SceneLayout.child( SceneLayout.child( SceneLayout.child( transform, "UIRoot" ), "BgCanvas" ), "MovableObjects" ), "MultiMenu" );
		Button offline = SceneLayout.button( SceneLayout.child( multiMenu, "Offline" ).gameObject, ui.moveToOfflineBattle );
		Button local = SceneLayout.button( SceneLayout.child( multiMenu, "Local" ).gameObject, ui.moveToLocalBattle );
		Button online = SceneLayout.button( SceneLayout.child( multiMenu, "Online" ).gameObject, ui.selectOnlineBattle );
		Button multi = layoutMultiPlay( ui, firstSelected, offline, local, online );
		Button prologue = SceneLayout.button( firstSelected.transform.parent, "Prologue", ui.moveToPrologue );
		OnMoveMenuItem[] pages = SceneLayout.slides( false, multi.gameObject, prologue.gameObject );
		SceneLayout.link( ui, "_mainMenuItems", pages );
		for( int i = 0; i < pages.Length; ++i ) {
			int page = i;
			SceneLayout.on( pages[i].gameObject, EventTriggerType.Cancel, ui.onCancel );
			SceneLayout.on( pages[i].gameObject, EventTriggerType.Select, () => ui.onSelectPage( page ) );
		}
		SceneLayout.row( offline, local, online );
		ui.layoutDialogs();
		return ui;
	}
}
