using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The grand prix main menu's set-up, which its scene holds: the multiplay page and its selection
/// of offline, local and online battle.
/// </summary>
public partial class GPMainMenuScene
{
	[SerializeField] private GPMainMenuUI _gpMainMenuUI;

	//---------------------------------------------------------
	/// <summary>
	/// The multiplay page is selected first; it opens the selection (offline, local, online left
	/// to right, under UIRoot/BgCanvas/MovableObjects/MultiMenu where entryInit looks for them),
	/// whose cancel closes it again. Cancel on the page goes back to the title.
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
		SceneLayout.on( multi.gameObject, EventTriggerType.Cancel, ui.onCancel );
		SceneLayout.row( offline, local, online );
		ui.layoutDialogs();
		return ui;
	}
}
