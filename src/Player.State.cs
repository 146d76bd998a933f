using UnityEngine;

public partial class Player
{
	//--------------------------------------------------------------------------------
	// 定数
	//--------------------------------------------------------------------------------
	/// <summary>How far an effect is moved away to hide it (PlayerEffect.setVisibleByPosition).</summary>
	private static readonly Vector3 INVISIBLE_BY_POSITION_OFFSET = new Vector3( 0.0f, -10000.0f, 0.0f );

	//--------------------------------------------------------------------------------
	// エフェクトの設定
	//--------------------------------------------------------------------------------
	private partial struct EffectParam
	{
		/// <param name="isParentRoot">The effect hangs under the players' root (stays where it was played), not under the model.</param>
		/// <param name="isAutoSwitchActive">Playing the effect activates its object.</param>
		public EffectParam( bool isParentRoot, bool isAutoSwitchActive )
		{
			this.isParentRoot = isParentRoot;
			this.isAutoSwitchActive = isAutoSwitchActive;
		}
	}

	//--------------------------------------------------------------------------------
	// ステート
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Asks for the state. With isSendEvent the change is taken at once: the left state's exit
	/// and the new state's entry run now. The skills pass false, as they ask from within a run of
	/// the player's machine (or of their own), and the next run takes the change.
	/// </summary>
	private void setState( int stateIndex, bool isSendEvent = true )
	{
		_fsm.setState( stateIndex );
		if( isSendEvent ) {
			_fsm.execute();
		}
	}

	private bool isState( int stateIndex )
	{
		return _fsm.isState( stateIndex );
	}

	/// <summary>
	/// Hands the player over to something that carries it (a trampoline, a scene's production),
	/// only from a state in allowStates; a running skill must allow it. The skills hear of it
	/// (requestSkillReset asks them to start over) and the player leaves the map until endEntrust.
	/// </summary>
	private bool startEntrust( bool requestSkillReset, Bit32 allowStates )
	{
		int curState = _fsm.curStateIndex;
		if( curState < 0 || !allowStates.isUp( curState ) ) {
			return false;
		}
		if( curState == STATE.NORMAL_SKILL && !_normalSkillState.entrustEnable ) {
			return false;
		}
		if( curState == STATE.SPECIAL_SKILL && !_specialSkillState.entrustEnable ) {
			return false;
		}

		_status.onStartEntrust( requestSkillReset );
		_fsm.setState( STATE.ENTRUST );
		_fsm.execute();
		return true;
	}

	//--------------------------------------------------------------------------------
	// イベント
	//--------------------------------------------------------------------------------
	/// <summary>The invincible time ran out: its effect stops.</summary>
	private void onEndInvincible()
	{
		stopEffect( EFF.INVINCIBLE );
	}

	/// <summary>A special skill was asked for and refused: a sound, and the listeners hear of it.</summary>
	private void onFailedToInvokeSpecialSkill()
	{
		playSe( SE.FAILED_INVOKE_SPECIAL_SKILL );

		if( _aListeners != null ) {
			for( int i = 0; i < _aListeners.Length; i++ ) {
				IActionListener e = _aListeners[i];
				if( e == null ) { continue; }
				e.onFailedToInvokeSpecialSkill( _playerIndex );
			}
		}
	}

	/// <summary>
	/// The body's trigger (boss robot battle) met a collider: the boss robot's attack, or the
	/// blast of its bombs, kills the player (the requests decide, e.g. not while invincible).
	/// </summary>
	private void onTriggerEnter( Collider self, Collider eventCollider )
	{
		if( eventCollider == null ) { return; }

		if( eventCollider.CompareTag( "BossRobotAttackCollider" ) ||
			eventCollider.CompareTag( "BossRobotBombExplosionAttackCollider" ) ) {
			dieRequestByOther( COD.LAND );
		}
	}

	//--------------------------------------------------------------------------------
	// スキル
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Makes the skill of this type for the player; it runs in the fsm state stateIndex, and
	/// assetsKey names the skill's assets (null for the normal skill). NONE makes no skill.
	/// </summary>
	private ISkill createSkill( SKILL_TYPE skillType, string assetsKey, int stateIndex, Transform root )
	{
		switch( skillType )
		{
		case SKILL_TYPE.NORMAL_BOMB:			return new SkillNormalBomb();
		case SKILL_TYPE.MAGNET_BOMB:			return new SkillMagnetBomb();
		case SKILL_TYPE.GOLEM_BOMB:				return new SkillGolemBomb();
		case SKILL_TYPE.PHANTOM_BOMB:			return new SkillPhantomBomb();
		case SKILL_TYPE.SEXY_BOMB:				return new SkillSexyBomb();
		case SKILL_TYPE.PLASMA_BOMB:			return new SkillPlasmaBomb();
		case SKILL_TYPE.ATTRACT:				return new SkillAttract( assetsKey, stateIndex, this );
		case SKILL_TYPE.SPEED_UP:				return new SkillSpeedUp( assetsKey, stateIndex, this );
		case SKILL_TYPE.KILLER:					return new SkillKiller( assetsKey, this );
		case SKILL_TYPE.TRACE:					return new SkillTrace( assetsKey, stateIndex, this, root );
		case SKILL_TYPE.SHIELD:					return new SkillShield( assetsKey, stateIndex, this, root );
		case SKILL_TYPE.TEMPTEATION_FIELD:		return new SkillTemptationField( assetsKey, stateIndex, this, root );
		case SKILL_TYPE.WARP:					return new SkillWarp( assetsKey, stateIndex, this, root );
		case SKILL_TYPE.SWAP_WARP:				return new SkillSwapWarp( assetsKey, stateIndex, this, root );
		case SKILL_TYPE.CONTINUOUS_BOMB:		return new SkillContinuousBomb( assetsKey, stateIndex, this );
		case SKILL_TYPE.BOMB_SLIDE_MINE:		return new SkillBombSlideMine( assetsKey, stateIndex, this, root );
		case SKILL_TYPE.GRANT_FIRE_TOLERANCE:	return new SkillGrantFireTolerance( assetsKey, stateIndex, this );
		case SKILL_TYPE.SOURCE_OF_SICK:			return new SkillSourceOfSick( this );
		case SKILL_TYPE.BOMB_EXPLOSION_SHOT:	return new SkillBombExplosionShot( assetsKey, stateIndex, this, root );
		case SKILL_TYPE.BOMB_INVALIDATE_SHOT:	return new SkillBombInvalidateShot( assetsKey, stateIndex, this, root );
		default:								return null;
		}
	}

	//--------------------------------------------------------------------------------
	// サウンド
	//--------------------------------------------------------------------------------
	/// <summary>Plays the sound at the player's position; returns its id (SoundManager.INVALID_ID when it did not start).</summary>
	private int playSe( string label )
	{
		SoundManager sm = SoundManager.getInstance();
		int id = sm.play( label );
		if( id != SoundManager.INVALID_ID ) {
			sm.setQuasi3DSoundSourcePos( id, pos );
		}
		return id;
	}

	/// <summary>Plays one of the sounds, picked at random, at the player's position.</summary>
	private int playSeRandom( string[] labels )
	{
		SoundManager sm = SoundManager.getInstance();
		int id = sm.playRandom( labels );
		if( id != SoundManager.INVALID_ID ) {
			sm.setQuasi3DSoundSourcePos( id, pos );
		}
		return id;
	}

	/// <summary>Fades the sound out if it still plays; the id is cleared either way.</summary>
	private void stopSe( ref int id, float fadeTime )
	{
		if( id == SoundManager.INVALID_ID ) { return; }

		SoundManager sm = SoundManager.getInstance();
		if( sm != null && sm.isPlaying( id ) ) {
			sm.stop( id, fadeTime );
		}
		id = SoundManager.INVALID_ID;
	}

	/// <summary>The character's voice lines for the moment, or null when it has none.</summary>
	private string[] getVoiceLabels( VOICE_TYPE voiceType )
	{
		switch( voiceType )
		{
		case VOICE_TYPE.BATTLE_START:						return _voice.startBattle;
		case VOICE_TYPE.STUN:								return _voice.fear;
		case VOICE_TYPE.KNOCK_BACK:							return _voice.knockBack;
		case VOICE_TYPE.BOMB_THROW:							return _voice.bombThrow;
		case VOICE_TYPE.IDLE:								return _voice.idle;
		case VOICE_TYPE.DEAD:								return _voice.dead;
		case VOICE_TYPE.EXPLOSIVE_DEATH:					return _voice.explosiveDeath;
		case VOICE_TYPE.RESURRECTION_FROM_REVENGE_CART:		return _voice.resurrectionFromOutside;
		case VOICE_TYPE.SUDDEN_DEATH:						return _voice.suddenDeath;
		case VOICE_TYPE.PRESSURE_DEATH:						return _voice.pressureDeath;
		case VOICE_TYPE.GET_SKULL_ITEM:						return _voice.getSkullItem;
		case VOICE_TYPE.BATTLE_WIN:							return _voice.battleWin;
		case VOICE_TYPE.MATCH_WIN:							return _voice.matchWin;
		case VOICE_TYPE.DRAW:								return _voice.draw;
		case VOICE_TYPE.GOAL:								return _voice.goal;
		case VOICE_TYPE.JUMP:								return _voice.jump;
		case VOICE_TYPE.GENERIC_ACTION:						return _voice.genericAction;
		default:											return null;
		}
	}
}
