using UnityEngine;

/// <summary>
/// The stage set-up's set-up, which its scene holds: the players' selection areas of the
/// character dialog and the dialog asking whether to go back.
/// </summary>
public partial class StageSetupUI
{
	//---------------------------------------------------------
	/// <summary>
	/// Each player's selection area is a whole part of the dialog (its lists and controls, which
	/// lie deeper than the scene's placeholders reach). The back confirmation's yes goes back to
	/// the main menu, its no closes it.
	/// </summary>
	private void OnEnable()
	{
		if( _charaDialog == null || _scene != null ) {
			return;
		}
		StageSetupPlayerInfo[] infos = new StageSetupPlayerInfo[2];
		for( int i = 0; i < infos.Length; ++i ) {
			Transform old = _charaDialog.transform.Find( "_playerInfos_" + i );
			if( old != null ) {
				Destroy( old.gameObject );
			}
			infos[i] = SceneLayout.part<StageSetupPlayerInfo>( _charaDialog.transform, "_playerInfos_" + i );
		}
		SceneLayout.link( _charaDialog, "_playerInfos", infos );

		Transform confirmation = _charaDialog.transform.Find( "_dialog" );
		if( confirmation != null ) {
			Dialog dialog = confirmation.GetComponent<Dialog>();
			SceneLayout.yesNo( dialog, backToMainMenu, () => closeDialog( dialog ) );
		}
	}
}
