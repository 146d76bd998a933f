/// <summary>
/// The character panel's set-up, which its scene holds.
/// </summary>
public partial class OfflineCharacterSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// A player's selection area for each character viewer, in seat order.
	/// </summary>
	public void layoutPlayerInfos()
	{
		if( _playerInfos != null && _playerInfos.Length > 0 ) {
			return;
		}
		_playerInfos = new CharacterSelectPlayerInfo[_characterViewers.Length];
		for( int i = 0; i < _playerInfos.Length; ++i ) {
			_playerInfos[i] = SceneLayout.part<CharacterSelectPlayerInfo>( transform, "_playerInfos_" + i );
		}
	}
}
