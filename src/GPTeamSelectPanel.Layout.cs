using UnityEngine;

/// <summary>
/// The team panel's set-up, which its scene holds: a slot for each of the six players.
/// </summary>
public partial class GPTeamSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// Six team slots, one a player, in display order (blue side 0-2, red side 3-5).
	/// </summary>
	public void layout()
	{
		_teamSelectors = new GPTeamSelector[BattleDef.GP_PLAYER_MAX];
		for( int i = 0; i < _teamSelectors.Length; ++i ) {
			GameObject go = new GameObject( "TeamSelector" + i, typeof(RectTransform) );
			go.transform.SetParent( transform, false );
			_teamSelectors[i] = go.AddComponent<GPTeamSelector>();
		}
	}
}
