using UnityEngine;

public partial class Player
{
	//--------------------------------------------------------------------------------
	// ボムの探索
	//--------------------------------------------------------------------------------
	/// <summary>
	/// The bomb in the cell next to index toward dir, looked for in height cells upward (the
	/// player's reach). Phantom bombs count only with isIncludePhantom: a punch finds them, a kick
	/// does not (the player walks through them).
	/// </summary>
	private Bomb findBomb( IntVector3 index, IntVector3 dir, int height, bool isIncludePhantom )
	{
		if( _map == null ) { return null; }

		IntVector3 idx = index + dir;
		for( int h = 0; h < height; ++h, ++idx.y ) {
			Map.MapElement elem = _map.getMapElement( idx );
			if( elem != null && elem.isExistBomb( isIncludePhantom ) ) {
				return elem.bomb;
			}
		}
		return null;
	}

	/// <summary>The bomb at the player's feet (its own cell), or null.</summary>
	private Bomb getCurIndexBomb( bool isIncludePhantom )
	{
		if( _map == null ) { return null; }
		Map.MapElement elem = _map.getMapElement( _curIndex );
		if( elem == null || !elem.isExistBomb( isIncludePhantom ) ) { return null; }
		return elem.bomb;
	}

	//--------------------------------------------------------------------------------
	// 持ち上げたボム
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Throws the held bomb toward the player's facing; the hands are empty afterwards either way
	/// (a throw that cannot go lets the bomb drop). Returns whether it flew; the listeners then hear
	/// onThrowBomb.
	/// </summary>
	private bool throwLiftBomb()
	{
		if( _liftBomb == null ) { return false; }

		Bomb bomb = _liftBomb;
		_liftBomb = null;
		if( _charaModel != null ) {
			_charaModel.setAnimBool( ANIM.BOOL_HAS_BOMB, false );
		}

		if( !bomb.throwing( pos, _curIndex, fixForward ) ) { return false; }

		if( _aListeners != null ) {
			for( int i = 0; i < _aListeners.Length; i++ ) {
				IActionListener e = _aListeners[i];
				if( e == null ) { continue; }
				e.onThrowBomb( _playerIndex );
			}
		}
		return true;
	}

	/// <summary>Lets go of the held bomb: it falls down at the player's cell.</summary>
	private void dropLiftBomb()
	{
		if( _liftBomb == null ) { return; }

		if( _charaModel != null ) {
			_charaModel.setAnimBool( ANIM.BOOL_HAS_BOMB, false );
		}
		_liftBomb.drop( _curIndex );
		_liftBomb = null;
	}

	//--------------------------------------------------------------------------------
	// 置いたボムの管理 (Bomb.IInvoker から)
	//--------------------------------------------------------------------------------
	/// <summary>
	/// A bomb the player asked for is on the map: it takes a slot of its count (normal or special),
	/// the count goes up, so no bomb more than the stock can be put, and the listeners hear of a
	/// normal or a special bomb.
	/// </summary>
	private void onBombPut( int id, bool isNormalCount, bool isNormalBomb )
	{
		int[] slots = isNormalCount ? _putBombs : _putSpecialBombs;
		if( slots != null ) {
			for( int i = 0; i < slots.Length; i++ ) {
				if( slots[i] != -1 ) { continue; }
				slots[i] = id;
				break;
			}
		}

		_status.incBombCount( isNormalCount );
		_actionLog.putBombCount++;

		if( _aListeners != null ) {
			for( int i = 0; i < _aListeners.Length; i++ ) {
				IActionListener e = _aListeners[i];
				if( e == null ) { continue; }
				if( isNormalBomb ) {
					e.onPutBomb( _playerIndex );
				}
				else {
					e.onPutSpecialBomb( _playerIndex );
				}
			}
		}
	}

	/// <summary>A bomb of the normal count is gone (it went off or fizzled): its slot and its count are free again.</summary>
	private void onBombVanish( int id )
	{
		releaseBomb( _putBombs, id, true );
	}

	/// <summary>A bomb of the special count is gone: its slot and its count are free again.</summary>
	private void onSpecialBombVanish( int id )
	{
		releaseBomb( _putSpecialBombs, id, false );
	}

	private void releaseBomb( int[] slots, int id, bool isNormalCount )
	{
		if( slots != null ) {
			for( int i = 0; i < slots.Length; i++ ) {
				if( slots[i] == id ) {
					slots[i] = -1;
				}
			}
		}
		_status.decBombCount( isNormalCount );

		// A bomb gone from the hands leaves them empty (execLift then goes back to play).
		if( _liftBomb != null && _liftBomb.id == id ) {
			_liftBomb = null;
		}
	}

	//--------------------------------------------------------------------------------
	// アイテムを落とす
	//--------------------------------------------------------------------------------
	/// <summary>Drops the skull the player holds in front of it; false when it holds none or it could not be put.</summary>
	private bool tryDropSkull()
	{
		AbstractPlayerItemDrop itemDrop = ( _playerItemDrop != null ) ? _playerItemDrop.getPlayerItemDrop( _playerIndex ) : null;
		if( itemDrop == null ) { return false; }
		return itemDrop.dropSkull( this );
	}

	/// <summary>
	/// A stunned player loses one of its items (never a skull): it is thrown off from the first
	/// free cell at or above idx, where the player stands. Nothing drops off the map.
	/// </summary>
	private void putMyItemByStun( IntVector3 idx )
	{
		if( _map == null || !_map.isValidIndex( idx ) ) { return; }
		AbstractPlayerItemDrop itemDrop = ( _playerItemDrop != null ) ? _playerItemDrop.getPlayerItemDrop( _playerIndex ) : null;
		if( itemDrop == null ) { return; }
		itemDrop.dropItemExcludeSkull( this );
	}
}
