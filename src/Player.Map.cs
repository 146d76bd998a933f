using UnityEngine;

public partial class Player
{
	//--------------------------------------------------------------------------------
	// 定数
	//--------------------------------------------------------------------------------
	/// <summary>Where the name label sits over the feet: UI_ATTACHED_HEIGHT cells up.</summary>
	private static readonly Vector3 PLAYER_UI_POSITION = MapUtility.indexToPos( new IntVector3( 0, UI_ATTACHED_HEIGHT, 0 ) );

	//--------------------------------------------------------------------------------
	// マップへの登録
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Puts the player in the cell at index: it becomes the current index and the cell holds the
	/// player's bit. A change of cell marks the player as straddling cells for this frame. An item
	/// lying in the cell is asked for: the item controller hands it over on its next update (one
	/// taker when several players reach it together).
	/// </summary>
	private void entryMap( IntVector3 index )
	{
		if( index != _curIndex ) {
			_straddleIndex = true;
		}
		_curIndex = index;

		if( _map == null ) { return; }
		Map.MapElement elem = _map.getMapElement( index );
		if( elem != null ) {
			elem.entryPlayer( _playerIndex );
			if( elem.isExistItem && _item != null ) {
				_item.addItemToPlayerRequest( elem.item, _playerIndex );
			}
		}
	}

	/// <summary>
	/// Takes the player's bit out of its current cell; that cell becomes the previous index, which
	/// the next entryMap leaves as it is.
	/// </summary>
	private void exitMap()
	{
		if( _map != null ) {
			Map.MapElement elem = _map.getMapElement( _curIndex );
			if( elem != null ) {
				elem.exitPlayer( _playerIndex );
			}
		}
		_prevIndex = _curIndex;
	}

	/// <summary>The players (bit = player index) in the player's cell; false when the cell is outside the map.</summary>
	private bool getCurIndexPlayerBits( ref Bit32 playerBits )
	{
		if( _map == null ) { return false; }
		Map.MapElement elem = _map.getMapElement( _curIndex );
		if( elem == null ) { return false; }
		playerBits = elem.playerBits;
		return true;
	}

	//--------------------------------------------------------------------------------
	// 足元・移動判定
	//--------------------------------------------------------------------------------
	/// <summary>The block the player stands on (in the cell right below), or null in the air.</summary>
	private Block getGroundBlock()
	{
		if( _map == null ) { return null; }
		Map.MapElement elem = _map.getMapElement( _curIndex - IntVector3.AXIS_Y );
		if( elem == null || !elem.isExistBlock ) { return null; }
		return elem.block;
	}

	/// <summary>The effect of the floor under the player; NORMAL in the air.</summary>
	private Block.EFFECT_TYPE getGroundEffectType()
	{
		Block ground = getGroundBlock();
		return ground != null ? ground.effectType : Block.EFFECT_TYPE.NORMAL;
	}

	/// <summary>Whether a walk from index one cell toward dir meets nothing (isHit).</summary>
	private bool canMove( IntVector3 index, MapDef.DIR dir )
	{
		IntVector3 nextIndex;
		return isHit( index, dir, out nextIndex ) == COH.NON;
	}

	/// <summary>Whether a slide from index one cell toward dir meets nothing (isSlipHit).</summary>
	private bool canSlipMove( IntVector3 index, MapDef.DIR dir )
	{
		IntVector3 nextIndex;
		return !isSlipHit( index, dir, out nextIndex );
	}

	/// <summary>
	/// Whether the player can drop down the column from index: going down, the first block met
	/// must carry units or be a hole (hell). A column with no block down to the map's edge cannot
	/// be dropped into.
	/// </summary>
	private bool canFall( IntVector3 index )
	{
		if( _map == null ) { return false; }
		for( ; ; --index.y ) {
			Map.MapElement elem = _map.getMapElement( index );
			if( elem == null ) { return false; }
			if( elem.isExistBlock ) {
				Block block = elem.block;
				return block.ridable || block.isHell;
			}
		}
	}

	//--------------------------------------------------------------------------------
	// コマンド
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Takes a MOV_CMD.POS order: the player is put at the position (and its cell) at once, and
	/// the position buffer starts over there. Returns whether there was one.
	/// </summary>
	private bool updateMovePosCmd()
	{
		if( _cmd.movCmd != MOV_CMD.POS ) { return false; }

		Vector3 movPos = _cmd.movPos;
		_cmd.resetMov();
		movePos( movPos );
		return true;
	}

	/// <summary>
	/// Takes a MOV_CMD.DIFF order: the player walks along the stick at its speed for this frame,
	/// unless a status effect holds it, and the legs go as fast as the stick is tilted. Without an
	/// order the legs wind down.
	/// </summary>
	private void updateMoveDiffCmd( FsmSystem fsm )
	{
		float deltaTime = TimeAdapter.getInstance().deltaTime;

		if( _cmd.movCmd != MOV_CMD.DIFF ) {
			if( _moveAnimSpd > 0.0f ) {
				setMoveAnimSpeed( Mathf.Max( 0.0f, _moveAnimSpd - MOVE_ANIM_DECAY * deltaTime ) );
			}
			return;
		}

		Vector3 stick = _cmd.movDiff;
		stick.y = 0.0f;
		bool isDelay = _cmd.isMovDelay;
		_cmd.resetMov();

		if( !_status.isMovable() || stick.sqrMagnitude < float.Epsilon ) {
			return;
		}

		moveDiff( stick.normalized * _status.getSpeed() * deltaTime, isDelay );
		setMoveAnimSpeed( stick.magnitude );
	}

	/// <summary>Takes a DIR_CMD.SET order: the player turns to the direction, unless a status effect forbids it.</summary>
	private void updateDirCmd()
	{
		if( _cmd.dirCmd != DIR_CMD.SET ) { return; }

		Vector3 dir = _cmd.dir;
		_cmd.resetDir();

		if( !_status.isDirectionChangeable() ) { return; }
		dir.y = 0.0f;
		if( dir.sqrMagnitude < float.Epsilon ) { return; }
		setLookAt( pos + dir );
	}

	/// <summary>Fills the position buffer with where the player is now, so no old position lags behind.</summary>
	private void resetPosBufferWithCurrentPos()
	{
		_posBuffer.setAll( pos );
	}

	/// <summary>Stops the legs at once.</summary>
	private void resetMoveAnimSpeed()
	{
		setMoveAnimSpeed( 0.0f );
	}

	private void setMoveAnimSpeed( float speed )
	{
		_moveAnimSpd = speed;
		if( _charaModel != null ) {
			_charaModel.setAnimFloat( ANIM.FLOAT_SPEED, speed );
		}
	}

	//--------------------------------------------------------------------------------
	// マップからの影響
	//--------------------------------------------------------------------------------
	/// <summary>
	/// What the cells do to the player after it moved, in this order: off the map it is lost;
	/// fire in its cell or the one above throws it away (unless invincible); an enemy there kills
	/// it (unless invincible to enemies); a hole under it swallows it; with nothing under it, it
	/// falls; stepping onto ice from a walk starts a slip toward its facing. Returns true when the
	/// state was changed, so the caller stops there.
	/// </summary>
	private bool updateByMap( FsmSystem fsm )
	{
		if( _map == null || isDead ) { return false; }

		if( !_map.isValidIndex( _curIndex ) ) {
			dieByMap( fsm, COD.FALL, IntVector3.ZERO, INVALID_PLAYER_INDEX );
			return true;
		}

		bool isInvincible = this.isInvincible();

		// 爆風
		for( int h = 0; h < PLAYER_HEIGHT; ++h ) {
			Map.MapElement elem = _map.getMapElement( _curIndex + IntVector3.AXIS_Y * h );
			if( elem == null || !elem.isExplosion ) { continue; }
			if( isInvincible || _status.isInvincibleToFire() ) { break; }

			Fire fire = elem.strongestFire;
			Player invoker = ( fire != null ) ? fire.invoker as Player : null;
			int invokerIndex = ( invoker != null ) ? invoker.playerIndex : INVALID_PLAYER_INDEX;

			if( _aListeners != null ) {
				for( int i = 0; i < _aListeners.Length; i++ ) {
					IActionListener e = _aListeners[i];
					if( e == null ) { continue; }
					e.onHitFire( _playerIndex, invokerIndex );
				}
			}

			dieByMap( fsm, COD.LEAP, ( fire != null ) ? fire.dir : elem.threatDir, invokerIndex );
			return true;
		}

		// 敵
		if( !isInvincible && !_status.isInvincibleToEnemy() ) {
			for( int h = 0; h < PLAYER_HEIGHT; ++h ) {
				Map.MapElement elem = _map.getMapElement( _curIndex + IntVector3.AXIS_Y * h );
				if( elem == null || !elem.isExistEnemies ) { continue; }
				dieByMap( fsm, COD.LAND, elem.threatDir, INVALID_PLAYER_INDEX );
				return true;
			}
		}

		// 足元
		Block ground = getGroundBlock();
		if( ground != null && ground.isHell ) {
			dieByMap( fsm, COD.FALL, IntVector3.ZERO, INVALID_PLAYER_INDEX );
			return true;
		}
		if( ground == null ) {
			Map.MapElement under = _map.getMapElement( _curIndex - IntVector3.AXIS_Y );
			if( under != null ) {
				fsm.setState( STATE.FALL );
				return true;
			}
			return false;
		}

		// 氷の床に踏み込んだら滑る
		if( _straddleIndex && ground.effectType == Block.EFFECT_TYPE.SLIP &&
			( _fsm.isState( STATE.PLAY ) || _fsm.isState( STATE.LIFT ) || _fsm.isState( STATE.POST_SLIP ) ) ) {
			_slipDir = fixForward;
			fsm.setState( STATE.SLIP );
			return true;
		}

		return false;
	}

	/// <summary>
	/// Starts the player's death by something in its cells. threatDir is where the threat went
	/// (zero when it had none: the player is then taken as hit from the front). Fire throws the
	/// player along it, at leapDeadAngle above the ground; the animation tells a hit in the back
	/// from one in the face, and the body turns to fly head or back first.
	/// </summary>
	private void dieByMap( FsmSystem fsm, COD cause, IntVector3 threatDir, int killerIndex )
	{
		IntVector3 forward = fixForward;
		threatDir.y = 0;
		if( threatDir == IntVector3.ZERO ) {
			threatDir = -forward;
		}
		bool isFromBack = IntVector3.dot( forward, threatDir ) > 0;

		CauseOfDeath causeOfDeath = new CauseOfDeath();
		causeOfDeath.cause			= cause;
		causeOfDeath.deadPointIndex	= _curIndex;
		causeOfDeath.killerIndex	= killerIndex;
		causeOfDeath.dir			= Vector3.zero;
		causeOfDeath.iv				= Vector3.zero;

		switch( cause )
		{
		case COD.LEAP :
			{
				PlayerDefData def = DefineManager.getInstance().playerDef;
				Vector3 flight = MapUtility.indexToPos( threatDir ).normalized;
				float angle = def.leapDeadAngle * Mathf.Deg2Rad;
				causeOfDeath.iv		= ( flight * Mathf.Cos( angle ) + Vector3.up * Mathf.Sin( angle ) ) * def.leapDeadIV;
				causeOfDeath.dir	= isFromBack ? flight : -flight;
				causeOfDeath.animTrg = isFromBack ? ANIM.TRIG_LEAP_DEADH_BY_BACK : ANIM.TRIG_LEAP_DEADH_BY_FRONT;
			}
			break;
		case COD.FALL :
			causeOfDeath.animTrg = ANIM.TRIG_FALL_DEATH;
			break;
		default :
			causeOfDeath.animTrg = isFromBack ? ANIM.TRIG_LAND_DEADH_BY_BACK : ANIM.TRIG_LAND_DEADH_BY_FRONT;
			break;
		}

		_causeOfDeath = causeOfDeath;
		fsm.setState( STATE.PRE_DYING );
	}
}
