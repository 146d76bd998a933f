/*
 * Holds the player's status logic and the bases for its skills. Status checks and applies changes
 * to the total parameters and tells every listener when one changes. It works out move speed from
 * skill and status-effect speed parameters, counts placed bombs, and decides whether a normal or
 * special skill may begin, based on status effects and a special-skill cooldown. Each frame,
 * update and postUpdate drive the status effect, the cooldown, the invincibility timer and both
 * skills in a fixed order. AbstractSkillShot runs a state machine that fires a line of bullets
 * cell by cell. AbstractSkillState turns a cooldown requested during a skill state into a real
 * cooldown when the player leaves that state.
 */
using UnityEngine;

// プレイヤー
public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
	public partial class Status : IStatus
	{
		/// <summary>
		/// Rejects the change when equipment already grants lifting at start, when the limit
		/// forbids it, or when the value would not change. It returns true only when the total was
		/// written and listeners were told, so lifting granted by equipment can never be switched
		/// off here.
		/// </summary>
		public bool setLiftable( bool liftable )
		{
			if( _paramData.initWithEq.param.liftable ) {
				return false;
			}
			if( !_paramData.limit.param.liftable ) {
				return false;
			}
			if( _paramData.total.param.liftable == liftable ) {
				return false;
			}

			_paramData.total.param.liftable = liftable;

			// The listener array may be null and may hold null entries; both are skipped.
			if( _pListeners != null ) {
				for( int i = 0; i < _pListeners.Length; ++i ) {
					IChangeParamsListener listener = _pListeners[i];
					if( listener == null ) {
						continue;
					}
					listener.onChangePlayerLiftable( _playerIndex, liftable );
				}
			}
			return true;
		}

		/// <summary>
		/// Follows the same three refusal rules as setLiftable, so an unchanged value returns false
		/// and fires no callback.
		/// </summary>
		public bool setFullFire( bool fullFire )
		{
			if( _paramData.initWithEq.param.fullFire ) {
				return false;
			}
			if( !_paramData.limit.param.fullFire ) {
				return false;
			}
			if( _paramData.total.param.fullFire == fullFire ) {
				return false;
			}

			_paramData.total.param.fullFire = fullFire;

			if( _pListeners != null ) {
				for( int i = 0; i < _pListeners.Length; ++i ) {
					IChangeParamsListener listener = _pListeners[i];
					if( listener == null ) {
						continue;
					}
					listener.onChangePlayerFullFire( _playerIndex, fullFire );
				}
			}
			return true;
		}

		public bool setBombType( Bomb.TYPE bombType )
		{
			// The bomb type the player starts with is always allowed; any other type needs its bit
			// up in the limit's allowed set. Even then, the normal skill has the final say in
			// setNormalSkillBombType.
			if( _paramData.initWithEq.bombType != bombType && !_paramData.limit.allowBombTypes.isUp( (int)bombType ) ) {
				return false;
			}
			return setNormalSkillBombType( bombType );
		}

		public void resetBombType()
		{
			// Goes straight to setNormalSkillBombType, so it skips the allowed-type check used by
			// setBombType.
			setNormalSkillBombType( _paramData.initWithEq.bombType );
		}

		public BaseParam getTotalParam()
		{
			return _paramData.total.param;
		}

		public float getSpeed()
		{
			// A speed source that is null falls back to SpeedParam.INVALID. Overrides are checked
			// in priority order special, normal, then status effect, and the first one found ends
			// the calculation.
			SpeedParam specialParam = _specialSkill != null ? _specialSkill.getSpeedParam() : SpeedParam.INVALID;
			if( specialParam.type == SpeedParam.TYPE.OVERRIDE ) {
				return specialParam.spd;
			}

			SpeedParam normalParam = _normalSkill != null ? _normalSkill.getSpeedParam() : SpeedParam.INVALID;
			if( normalParam.type == SpeedParam.TYPE.OVERRIDE ) {
				return normalParam.spd;
			}

			SpeedParam effectParam = _statusEffect != null ? _statusEffect.getSpeedParam() : SpeedParam.INVALID;
			if( effectParam.type == SpeedParam.TYPE.OVERRIDE ) {
				return effectParam.spd;
			}

			// With no override, additive values are summed onto the base speed. For example, base
			// 4 with special +1 and effect -0.5 gives 4.5. If the normal skill had an override of
			// 2, the result would be 2 and the special +1 would be ignored.
			float spd = _paramData.total.speed;
			if( specialParam.type == SpeedParam.TYPE.ADDITIONAL ) {
				spd += specialParam.spd;
			}
			if( normalParam.type == SpeedParam.TYPE.ADDITIONAL ) {
				spd += normalParam.spd;
			}
			if( effectParam.type == SpeedParam.TYPE.ADDITIONAL ) {
				spd += effectParam.spd;
			}
			return spd;
		}

		public bool puttableBomb( bool isNormalCount )
		{
			// Normal bombs are capped by the player's bombMax, and special bombs by the global
			// maxSpecialBombMax. With bombMax 3 and three bombs already out, this returns false.
			int count = isNormalCount ? _bombCount : _specialBombCount;
			int max = isNormalCount ? _paramData.total.param.bombMax : SingletonBase<DefineManager>.getInstance().playerDef.maxSpecialBombMax;
			if( count >= max ) {
				return false;
			}
			return true;
		}

		public int getPutBombFirepower()
		{
			PlayerDefData def = SingletonBase<DefineManager>.getInstance().playerDef;
			// Full fire replaces the player's own firepower with the defined maximum.
			return _paramData.total.param.fullFire ? def.maxFirePower : _paramData.total.param.firepower;
		}

		/// <summary>
		/// There is no upper clamp here, so callers are expected to check puttableBomb first.
		/// </summary>
		public void incBombCount( bool isNormalCount )
		{
			if( isNormalCount ) {
				_bombCount++;
			}
			else {
				_specialBombCount++;
			}
		}

		public void decBombCount( bool isNormalCount )
		{
			// Clamped at zero so an extra decrement cannot leave a negative count that would let
			// puttableBomb allow too many bombs.
			if( isNormalCount ) {
				_bombCount--;
				if( _bombCount < 0 ) {
					_bombCount = 0;
				}
			}
			else {
				_specialBombCount--;
				if( _specialBombCount < 0 ) {
					_specialBombCount = 0;
				}
			}
		}

		public void beginNormalSkill( Player player, bool actDelay )
		{
			// Begin and end are silently ignored when there is no normal skill or the current
			// status effect forbids normal skills.
			if( _normalSkill != null && _statusEffect.isUsableNormalSkill() ) {
				_normalSkill.begin( player, actDelay );
			}
		}

		public void endNormalSkill( Player player, bool actDelay )
		{
			if( _normalSkill != null && _statusEffect.isUsableNormalSkill() ) {
				_normalSkill.end( player, actDelay );
			}
		}

		public void beginSpecialSkill( Player player, bool actDelay )
		{
			// With no special skill at all, the player gets no failure callback.
			if( _specialSkill == null ) {
				return;
			}

			bool invoked = false;
			// Being blocked by a status effect, being in cooldown, or begin returning false all
			// count as failure. In each case the player is told through
			// onFailedToInvokeSpecialSkill.
			if( _statusEffect.isUsableSpecialSkill() && !_specialSkillCoolTime.isCoolDown() ) {
				invoked = _specialSkill.begin( player, actDelay );
			}
			if( !invoked ) {
				player.onFailedToInvokeSpecialSkill();
			}
		}

		public void endSpecialSkill( Player player, bool actDelay )
		{
			// Uses the same gate as beginSpecialSkill but reports nothing when blocked.
			if( _specialSkill != null && _statusEffect.isUsableSpecialSkill() && !_specialSkillCoolTime.isCoolDown() ) {
				_specialSkill.end( player, actDelay );
			}
		}

		public bool startStatusEffect( StatusEffect.TYPE type, StatusEffectOption option, StatusEffect.IStatusEffectListener seListener )
		{
			return _statusEffect.start( type, option, seListener );
		}

		public void endStatusEffect( StatusEffect.TYPE type )
		{
			_statusEffect.end( type );
		}

		public void endCurStatusEffect()
		{
			_statusEffect.endCurEffect();
		}

		public bool isStatusEffect( StatusEffect.TYPE type )
		{
			return _statusEffect.isStatusEffect( type );
		}

		public void startInvincible( float time )
		{
			// Overwrites any time still left rather than adding to it; update counts the timer
			// down.
			_invincibleTimer = time;
		}

		public void endInvincible()
		{
			// Clearing the timer here skips the onEndInvincible callback, which update fires only
			// when the countdown itself crosses zero.
			_invincibleTimer = 0f;
		}

		public bool isInvincible()
		{
			return _invincibleTimer > 0f;
		}

		public bool isInvincibleToEnemy()
		{
			// This comes from status effects only and is separate from the timed invincibility
			// checked by isInvincible.
			return _statusEffect.isInvincibleToEnemy();
		}

		public bool isInvincibleToFire()
		{
			return _statusEffect.isInvincibleToFire();
		}

		public void startSpecialSkillCoolDown( float coolTime )
		{
			// A cool time of zero or less is ignored by CoolTime.start, so no cooldown begins.
			_specialSkillCoolTime.start( coolTime );
		}

		public bool isMovable()
		{
			return _statusEffect.isMovable();
		}

		public bool isDirectionChangeable()
		{
			return _statusEffect.isDirectionChangeable();
		}

		public bool isPunchable()
		{
			return _statusEffect.isPunchable();
		}

		public bool isKickStopable()
		{
			return _statusEffect.isKickStopable();
		}

		public bool isAllowEntryFire( MapDef.DIR myDir, MapDef.DIR entryDir )
		{
			return _mapInterference.isAllowEntryFire( myDir, entryDir );
		}

		public void upProtectAttackDirBit( MapDef.DIR dir )
		{
			// These direction bits are cleared in postUpdate every frame, so they must be raised
			// again each frame, before the checks that read them.
			_protectAttackDirs.up( (int)dir );
		}

		public bool isProtectAttackDir( MapDef.DIR dir )
		{
			return _protectAttackDirs.isUp( (int)dir );
		}

		public void update( Player playerInstance )
		{
			// Order per frame: status effect, cooldown, invincibility timer, then the two skills.
			_statusEffect.update( playerInstance );
			_specialSkillCoolTime.update();

			if( _invincibleTimer > 0f ) {
				// Once the timer reaches zero it is clamped and the player is told exactly once.
				// For example, 0.05 left with a deltaTime of 0.1 gives -0.05, which is set to 0
				// and triggers onEndInvincible.
				_invincibleTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
				if( _invincibleTimer <= 0f ) {
					_invincibleTimer = 0f;
					if( playerInstance != null ) {
						playerInstance.onEndInvincible();
					}
				}
			}

			if( _normalSkill != null ) {
				_normalSkill.update();
			}
			if( _specialSkill != null ) {
				_specialSkill.update();
			}
		}

		public void postUpdate()
		{
			// For shot skills, the skill's postUpdate is where its inner state machine and bullets
			// advance. The protected directions are cleared only after that.
			_statusEffect.postUpdate();
			if( _normalSkill != null ) {
				_normalSkill.postUpdate();
			}
			if( _specialSkill != null ) {
				_specialSkill.postUpdate();
			}
			_protectAttackDirs.clear();
		}

		public void onPause()
		{
			if( _normalSkill != null ) {
				_normalSkill.onPause();
			}
			if( _specialSkill != null ) {
				_specialSkill.onPause();
			}
		}

		public void onResume()
		{
			if( _normalSkill != null ) {
				_normalSkill.onResume();
			}
			if( _specialSkill != null ) {
				_specialSkill.onResume();
			}
		}

		public void onStartEntrust( bool requestSkillReset )
		{
			if( _normalSkill != null ) {
				_normalSkill.onStartEntrust( requestSkillReset );
			}
			if( _specialSkill != null ) {
				_specialSkill.onStartEntrust( requestSkillReset );
			}
		}

		public void onEndEntrust()
		{
			if( _normalSkill != null ) {
				_normalSkill.onEndEntrust();
			}
			if( _specialSkill != null ) {
				_specialSkill.onEndEntrust();
			}
		}

		public void resetSkills()
		{
			if( _normalSkill != null ) {
				_normalSkill.reset();
			}
			if( _specialSkill != null ) {
				_specialSkill.reset();
			}
			// Unlike cancelSkills, a reset also ends any running special-skill cooldown.
			_specialSkillCoolTime.reset();
		}

		public void cancelSkills()
		{
			if( _normalSkill != null ) {
				_normalSkill.cancel();
			}
			if( _specialSkill != null ) {
				_specialSkill.cancel();
			}
		}

		public void copyFrom( StatusParamData paramData )
		{
			// The previous totals are saved before the swap so each listener hears only about the
			// fields that actually differ. Seven fields are compared; bomb type and speed changes
			// are not reported here. With no listeners, the data is still replaced.
			BaseParam prevParam = _paramData.total.param;
			_paramData = paramData;

			if( _pListeners == null ) {
				return;
			}

			BaseParam nextParam = paramData.total.param;
			for( int i = 0; i < _pListeners.Length; ++i ) {
				IChangeParamsListener listener = _pListeners[i];
				if( listener == null ) {
					continue;
				}

				if( prevParam.speedLv != nextParam.speedLv ) {
					listener.onChangePlayerSpeedLv( _playerIndex, nextParam.speedLv );
				}
				if( prevParam.firepower != nextParam.firepower ) {
					listener.onChangePlayerFirepower( _playerIndex, nextParam.firepower );
				}
				if( prevParam.bombMax != nextParam.bombMax ) {
					listener.onChangePlayerBombMax( _playerIndex, nextParam.bombMax );
				}
				if( prevParam.kickable != nextParam.kickable ) {
					listener.onChangePlayerKickable( _playerIndex, nextParam.kickable );
				}
				if( prevParam.punchable != nextParam.punchable ) {
					listener.onChangePlayerPunchable( _playerIndex, nextParam.punchable );
				}
				if( prevParam.liftable != nextParam.liftable ) {
					listener.onChangePlayerLiftable( _playerIndex, nextParam.liftable );
				}
				if( prevParam.fullFire != nextParam.fullFire ) {
					listener.onChangePlayerFullFire( _playerIndex, nextParam.fullFire );
				}
			}
		}

		public void copyTo( out StatusParamData paramData )
		{
			// Hands out the current parameter data so a later copyFrom can restore it.
			paramData = _paramData;
		}

		private bool setNormalSkillBombType( Bomb.TYPE bombType )
		{
			// Fails when there is no normal skill or the skill rejects the type; shot and warp
			// skills always reject it. Listeners are told only on success.
			if( _normalSkill == null || !_normalSkill.setBombType( bombType ) ) {
				return false;
			}

			if( _pListeners != null ) {
				for( int i = 0; i < _pListeners.Length; ++i ) {
					IChangeParamsListener listener = _pListeners[i];
					if( listener == null ) {
						continue;
					}
					listener.onChangePlayerBombType( _playerIndex, bombType );
				}
			}
			return true;
		}

		/// <summary>
		/// Clamps val to the range min to max, but when min is greater than max only the lower
		/// bound applies. With min 3 and max 4, val 5 gives 4. With min 6 and max 4, val 5 gives 6
		/// and val 7 stays 7.
		/// </summary>
		private int clampPriorityMin( int val, int min, int max )
		{
			if( val < min ) {
				return min;
			}
			if( val > max ) {
				return min > max ? val : max;
			}
			return val;
		}

		/// <summary>
		/// A two-state machine: being in COOL_DOWN is what isCoolDown reports. Entering COOL_DOWN,
		/// each countdown tick, and leaving COOL_DOWN each notify the listeners.
		/// </summary>
		private class CoolTime : ICoolTime
		{
			private readonly State STATE;
			private Player _player;
			private IChangeParamsListener[] _pListeners;
			private float _coolTime;
			private float _remainingTime;
			private FsmSystem _fsm = new FsmSystem();

			public CoolTime()
			{
				// The state ids come from registration order and are stored in STATE; the first
				// execute settles the machine into its starting state.
				_fsm.init( 2 );
				STATE.INIT      = _fsm.add( new FsmState( "init", null, null, null ) );
				STATE.COOL_DOWN = _fsm.add( new FsmState( "coolDown", entryCoolDown, execCoolDown, exitCoolDown ) );
				_fsm.execute();
			}

			public float remainingTime { get { return _remainingTime; } }

			public float coolTime { get { return _coolTime; } }

			public void init( Player player, IChangeParamsListener[] paramListeners )
			{
				_player = player;
				_pListeners = paramListeners;
			}

			public void start( float coolTime )
			{
				if( coolTime <= 0f ) {
					return;
				}

				_coolTime = coolTime;
				// One frame's deltaTime is added so that the first countdown tick still shows the
				// full cool time. For example, coolTime 5 with deltaTime 0.02 is stored as 5.02
				// and is first reported as 5.
				_remainingTime = coolTime + SingletonBase<TimeAdapter>.getInstance().deltaTime;
				_fsm.setState( STATE.COOL_DOWN );
				_fsm.execute();
			}

			public void reset()
			{
				// Drives the switch to INIT through execute right away instead of waiting for
				// update. Leaving COOL_DOWN this way still runs exitCoolDown.
				_fsm.setState( STATE.INIT );
				_fsm.execute();
				_fsm.execute();
			}

			public bool isCoolDown()
			{
				return _fsm.isState( STATE.COOL_DOWN );
			}

			public void update()
			{
				_fsm.execute();
			}

			private void entryCoolDown( FsmSystem fsm )
			{
				// Listeners first get the start event, then the initial remaining and total time.
				if( _player != null && _pListeners != null ) {
					int playerIndex = _player.playerIndex;
					for( int i = 0; i < _pListeners.Length; ++i ) {
						IChangeParamsListener listener = _pListeners[i];
						if( listener == null ) {
							continue;
						}
						listener.onStartPlayerSkillCoolTime( playerIndex );
						listener.onChangePlayerSkillCoolTime( playerIndex, _remainingTime, _coolTime );
					}
				}
			}

			private FsmSystem.ACTION execCoolDown( FsmSystem fsm )
			{
				float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
				// The remaining time is clamped at zero so listeners never receive a negative
				// value.
				_remainingTime = Mathf.Max( _remainingTime - deltaTime, 0f );

				if( _player != null && _pListeners != null ) {
					for( int i = 0; i < _pListeners.Length; ++i ) {
						IChangeParamsListener listener = _pListeners[i];
						if( listener == null ) {
							continue;
						}
						listener.onChangePlayerSkillCoolTime( _player.playerIndex, _remainingTime, _coolTime );
					}
				}

				// While time remains, the machine waits for the next frame. At zero it plays the
				// sound, switches to INIT and continues, so exitCoolDown runs in the same tick.
				if( _remainingTime > 0f ) {
					return FsmSystem.ACTION.END;
				}

				if( _player != null ) {
					_player.playSe( "SE_btl_cmn_58" );
				}
				fsm.setState( STATE.INIT );
				return FsmSystem.ACTION.CONTINUE;
			}

			private void exitCoolDown( FsmSystem fsm )
			{
				// The end effect and the listener callbacks both need a player, because the player
				// index comes from it.
				if( _player != null ) {
					_player.playEffect( EFF.END_COOL_TIME );
					if( _pListeners != null ) {
						for( int i = 0; i < _pListeners.Length; ++i ) {
							IChangeParamsListener listener = _pListeners[i];
							if( listener == null ) {
								continue;
							}
							listener.onEndPlayerSkillCoolTime( _player.playerIndex );
						}
					}
				}
			}

			private struct State
			{
				public int INIT;
				public int COOL_DOWN;
			}
		}
	}

	public class MapInterference
	{
		/// <summary>
		/// Each bit is a direction relative to the player's facing, and a raised bit means fire may
		/// enter from there.
		/// </summary>
		private Bit8 _fireEntryAllowDir = default(Bit8);

		public MapInterference()
		{
			init();
		}

		private static bool isAllowEntry( MapDef.DIR myDir, MapDef.DIR entryDir, Bit8 allowBits )
		{
			// The absolute entry direction is first converted to one relative to myDir, so the
			// mask turns with the player.
			MapDef.DIR relativeDir = MapDef.convRelative( myDir, entryDir );
			return allowBits.isUp( (int)relativeDir );
		}

		public void init()
		{
			// Raises every direction, so fire may enter from anywhere by default. This only raises
			// bits and does not clear any.
			MapDef.DIR[] dirs = MapDef.DIRS;
			for( int i = 0; i < dirs.Length; ++i ) {
				_fireEntryAllowDir.up( (int)dirs[i] );
			}
		}

		public bool isAllowEntryFire( MapDef.DIR myDir, MapDef.DIR entryDir )
		{
			return isAllowEntry( myDir, entryDir, _fireEntryAllowDir );
		}

		public void setFireEntryAllowDir( Bit8 allowBits )
		{
			// Replaces the whole mask, and a later init only adds bits back.
			_fireEntryAllowDir = allowBits;
		}
	}

	/// <summary>
	/// A special skill that fires bullets one cell at a time along the facing direction. The
	/// player's state machine enters this state, and a separate inner machine handles prepare,
	/// first shot, the repeating pre-shot and shot steps, waiting for bullets, and the end.
	/// </summary>
	private abstract class AbstractSkillShot : AbstractSkillState, ISkill, ISKillInfo
	{
		private readonly State STATE;
		public const int INVALID_BULLET_INDEX = -1;
		/// <summary>
		/// getRange may be larger than this, but shots beyond index 7 fire no bullet because
		/// execShot checks the index first.
		/// </summary>
		public const int BULLET_MAX = 8;
		private AbstractBullet[] _bullets;
		private float _tmpTimer;
		private int _curRange;
		private int _stateIndex = -1;
		private FsmSystem _fsm = new FsmSystem();
		private IntVector3 _idx = MapDef.INVALID_INDEX;
		private MapDef.DIR _dir = MapDef.DIR.MAX;
		/// <summary>
		/// A one-element buffer, so the fire simulation looks only at the first cell in the
		/// direction.
		/// </summary>
		private FireController.ExplosionResult[] _tmpResult = new FireController.ExplosionResult[1];

		public abstract SKILL_TYPE skillType { get; }
		public abstract AbstractPlayerSkillAssets skillAssets { get; }

		protected abstract AbstractBullet createBullet();
		protected abstract void onStartShot();
		protected abstract void onStartBullet( int bulletIndex, IntVector3 shotMapIdx );
		protected abstract void onHitBullet();
		protected abstract float getPrepareTime();
		protected abstract int getRange();
		protected abstract float getPreShotTime();
		protected abstract float getShotTime();
		protected abstract float getCoolTime();

		public AbstractSkillShot( int stateIndex, Player player ) : base( player )
		{
			_stateIndex = stateIndex;
			_bullets = createBullets( player.playerIndex, player.map, player.player, player.enemy, player._bomb );

			// The states are registered in order. fsm.next() in execPrepare, execPreShot and
			// execWaitEnd relies on that order to reach START_SHOT, SHOT and END.
			_fsm.init( 7 );
			STATE.INIT       = _fsm.add( new FsmState( "init", null, null, null ) );
			STATE.PREPARE    = _fsm.add( new FsmState( "prepare", entryPrepare, execPrepare, null ) );
			STATE.START_SHOT = _fsm.add( new FsmState( "startShot", null, execStartShot, null ) );
			STATE.PRE_SHOT   = _fsm.add( new FsmState( "preShot", entryPreShot, execPreShot, null ) );
			STATE.SHOT       = _fsm.add( new FsmState( "shot", null, execShot, null ) );
			STATE.WAIT_END   = _fsm.add( new FsmState( "waitEnd", null, execWaitEnd, null ) );
			STATE.END        = _fsm.add( new FsmState( "end", null, execEnd, null ) );
			_fsm.execute();
		}

		public bool chargeable { get { return false; } }

		public float chargeRate { get { return 0f; } }

		public Bomb.TYPE bombType { get { return Bomb.TYPE.INVALID; } }

		public override void destroy()
		{
			reset();
			_stateIndex = -1;
			base.destroy();
		}

		public void reset()
		{
			// Moves the inner machine back to INIT and switches off every bullet.
			_fsm.setState( STATE.INIT );
			_fsm.execute();
			_fsm.execute();
			resetTmpParams();
		}

		public void cancel()
		{
			reset();
		}

		public virtual void update()
		{
		}

		public void postUpdate()
		{
			// The inner machine is advanced here, not in update. Bullets are ticked only while a
			// sequence is running, and onHitBullet fires once per frame however many bullets hit.
			_fsm.execute();
			if( _fsm.isState( STATE.INIT ) ) {
				return;
			}

			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			bool isAnyHit = false;
			for( int i = 0; i < _bullets.Length; ++i ) {
				AbstractBullet bullet = _bullets[i];
				if( bullet == null ) {
					continue;
				}
				bool isHit = false;
				bullet.update( out isHit, deltaTime );
				isAnyHit |= isHit;
			}

			if( isAnyHit ) {
				onHitBullet();
			}
		}

		public bool begin( Player player, bool isDelay )
		{
			IntVector3 targetIdx = MapDef.INVALID_INDEX;
			_dir = MapDef.getDir( player.fixForward );
			// Checks that the first cell ahead can take a shot. If it cannot, returning false
			// makes Status report a failed special skill. The target found here is thrown away and
			// worked out again in execStartShot.
			if( !getShotTargetIdx( player.idx, out targetIdx ) ) {
				return false;
			}
			player.setState( _stateIndex, false );
			return true;
		}

		public void end( Player player, bool isDelay )
		{
		}

		public virtual void onPause()
		{
		}

		public virtual void onResume()
		{
		}

		public void onStartEntrust( bool requestSkillReset )
		{
			reset();
		}

		public void onEndEntrust()
		{
		}

		public bool setBombType( Bomb.TYPE bombType )
		{
			return false;
		}

		public SpeedParam getSpeedParam()
		{
			return SpeedParam.INVALID;
		}

		public override void entry( FsmSystem fsm )
		{
			base.entry( fsm );

			// A lifted bomb is dropped before the skill starts. base.entry clears any stale
			// cooldown request.
			Player player = getPlayerInstance();
			if( player != null ) {
				if( player.isLift ) {
					player.dropLiftBomb();
				}
				player.resetMoveAnimSpeed();
			}

			_fsm.setState( STATE.PREPARE );
			resetTmpParams();
		}

		public override FsmSystem.ACTION execute( FsmSystem fsm )
		{
			Player player = getPlayerInstance();
			if( player == null ) {
				return FsmSystem.ACTION.END;
			}

			// A move command sends the player back to PLAY, and leaving this state through exit
			// resets the shot sequence.
			if( player.updateMovePosCmd() ) {
				fsm.setState( player.STATE.PLAY );
				return FsmSystem.ACTION.END;
			}

			player.updateForceMove();
			player.updateByMap( fsm );
			return FsmSystem.ACTION.END;
		}

		public override void exit( FsmSystem fsm )
		{
			Player player = getPlayerInstance();
			if( player != null ) {
				CharacterModel charaModel = player._charaModel;
				if( charaModel != null ) {
					charaModel.setAnimBool( ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, false );
				}
			}

			// reset does not touch the base cooldown request, so base.exit still starts the
			// cooldown requested in execStartShot.
			reset();
			base.exit( fsm );
		}

		private AbstractBullet[] createBullets( int myPlayerIndex, Map map, PlayerController player, EnemyController enemy, BombController bomb )
		{
			AbstractBullet[] bullets = new AbstractBullet[BULLET_MAX];
			for( int i = 0; i < bullets.Length; ++i ) {
				AbstractBullet bullet = createBullet();
				// An empty slot is allowed; every loop over _bullets skips nulls.
				if( bullet == null ) {
					continue;
				}
				bullet.init( i, this, myPlayerIndex, map, player, enemy, bomb );
				bullets[i] = bullet;
			}
			return bullets;
		}

		private void entryPrepare( FsmSystem fsm )
		{
			_tmpTimer = getPrepareTime();

			Player player = getPlayerInstance();
			if( player != null ) {
				// Snaps the player to the centre of its cell and turns the model to face
				// fixForward before the shot.
				player.setPos( MapUtility.indexToPos( player.idx ), true );

				GameObject model = player._model;
				if( model != null ) {
					model.transform.LookAt( player.pos + MapUtility.indexToPos( player.fixForward ) );
				}

				CharacterModel charaModel = player._charaModel;
				if( charaModel != null ) {
					charaModel.setAnimBool( ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, true );
				}
			}
		}

		private FsmSystem.ACTION execPrepare( FsmSystem fsm )
		{
			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _tmpTimer > 0f ) {
				return FsmSystem.ACTION.END;
			}
			// CONTINUE lets START_SHOT run in the same execute.
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execStartShot( FsmSystem fsm )
		{
			// The cooldown is requested before the target check, so it applies even when the shot
			// is blocked here.
			requestCoolDown( getCoolTime() );

			Player player = getPlayerInstance();
			if( player != null ) {
				_dir = MapDef.getDir( player.fixForward );
				// Direction and target are worked out again from the current cell. A blocked path
				// skips to waiting for bullets already in flight.
				if( !getShotTargetIdx( player.idx, out _idx ) ) {
					fsm.setState( STATE.WAIT_END );
					return FsmSystem.ACTION.END;
				}
			}

			onStartShot();
			fsm.setState( STATE.SHOT );
			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryPreShot( FsmSystem fsm )
		{
			_tmpTimer = getPreShotTime();
		}

		private FsmSystem.ACTION execPreShot( FsmSystem fsm )
		{
			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _tmpTimer > 0f ) {
				return FsmSystem.ACTION.END;
			}

			// Steps one cell further on from the last target. A blocked cell ends the sequence
			// early.
			if( !getShotTargetIdx( _idx, out _idx ) ) {
				fsm.setState( STATE.WAIT_END );
				return FsmSystem.ACTION.CONTINUE;
			}

			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execShot( FsmSystem fsm )
		{
			// _curRange is both the number of shots fired and the index of the bullet to use. With
			// getRange 3, bullets 0, 1 and 2 fire with a pre-shot delay between them, and then the
			// machine moves to WAIT_END.
			if( ArrayExtension.isValidIndex( _bullets, _curRange ) ) {
				AbstractBullet bullet = _bullets[_curRange];
				if( bullet != null ) {
					bullet.start( _idx, getShotTime() );
				}
			}

			_curRange++;
			if( _curRange >= getRange() ) {
				fsm.setState( STATE.WAIT_END );
			}
			else {
				fsm.setState( STATE.PRE_SHOT );
			}
			// END makes the next step wait for the next frame.
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execWaitEnd( FsmSystem fsm )
		{
			// Stays here while any bullet is still active, meaning its lifetime has not run out.
			for( int i = 0; i < _bullets.Length; ++i ) {
				AbstractBullet bullet = _bullets[i];
				if( bullet == null || !bullet.isEnable ) {
					continue;
				}
				return FsmSystem.ACTION.END;
			}

			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execEnd( FsmSystem fsm )
		{
			Player player = getPlayerInstance();
			if( player != null ) {
				// Returning to PLAY triggers exit, which resets this machine and applies the
				// cooldown.
				player.setState( player.STATE.PLAY, false );
			}
			fsm.setState( STATE.INIT );
			return FsmSystem.ACTION.CONTINUE;
		}

		private void resetTmpParams()
		{
			_tmpTimer = 0f;
			_idx = MapDef.INVALID_INDEX;
			_dir = MapDef.DIR.MAX;
			_curRange = 0;

			for( int i = 0; i < _bullets.Length; ++i ) {
				AbstractBullet bullet = _bullets[i];
				if( bullet == null ) {
					continue;
				}
				bullet.reset();
			}
		}

		private bool getShotTargetIdx( IntVector3 baseIdx, out IntVector3 targetIdx )
		{
			targetIdx = MapDef.INVALID_INDEX;

			Player player = getPlayerInstance();
			if( player == null ) {
				return false;
			}

			FireController fire = player._fire;
			if( fire == null ) {
				return false;
			}

			BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
			// Simulates a single fire cell from baseIdx in _dir, with the bomb climb and fall
			// height limits. Only a PUT_FIRE result with a valid index counts.
			int resultNum = fire.simulateEmitXZ( baseIdx, _dir, _tmpResult.Length, false, bombDef.canBlastClimbHeight, bombDef.canBlastFallHeight, _tmpResult );
			FireController.ExplosionResult result = _tmpResult[0];
			if( resultNum <= 0 || result.result != FireController.ExplosionResult.RESULT.PUT_FIRE || result.idx == MapDef.INVALID_INDEX ) {
				return false;
			}

			Map map = player.map;
			if( map == null ) {
				return false;
			}

			// 弾の高さ分、ブロックが無いか確認する
			IntVector3 checkIdx = result.idx;
			for( int h = 0; h < AbstractBullet.HEIGHT; ++h ) {
				Map.MapElement element = map.getMapElement( checkIdx );
				if( element == null || element.isExistBlock ) {
					return false;
				}
				checkIdx.y++;
			}

			targetIdx = result.idx;
			return true;
		}

		/// <summary>
		/// A bullet covers HEIGHT stacked cells starting at its index and strikes them every frame
		/// until its time runs out.
		/// </summary>
		protected abstract class AbstractBullet
		{
			public const int HEIGHT = 2;
			private AbstractSkillShot _parent;
			private Map _map;
			private PlayerController _player;
			private EnemyController _enemy;
			private BombController _bomb;
			private bool _enable;
			private float _time;
			private int _bulletIndex = INVALID_BULLET_INDEX;
			private int _ownPlayerIndex = -1;
			private IntVector3 _idx = MapDef.INVALID_INDEX;

			protected abstract void striking( out bool isHit, Map.MapElement mapElem, PlayerController player, EnemyController enemy, BombController bomb, int myPlayerIndex );

			protected AbstractBullet()
			{
			}

			public bool isEnable { get { return _enable; } }

			public void init( int bulletIndex, AbstractSkillShot parent, int ownPlayerIndex, Map map, PlayerController player, EnemyController enemy, BombController bomb )
			{
				_bulletIndex = bulletIndex;
				_parent = parent;
				_ownPlayerIndex = ownPlayerIndex;
				_map = map;
				_player = player;
				_enemy = enemy;
				_bomb = bomb;
			}

			public void start( IntVector3 idx, float time )
			{
				// A bullet that was never given a map by init cannot start.
				if( _map == null ) {
					return;
				}

				reset();
				_enable = true;
				_idx = idx;
				_time = time;
				_parent.onStartBullet( _bulletIndex, _idx );
			}

			public void reset()
			{
				resetInternal();
			}

			public void update( out bool isHit, float deltaTime )
			{
				isHit = false;
				if( _map == null || !_enable ) {
					return;
				}

				_time -= deltaTime;

				IntVector3 checkIdx = _idx;
				for( int h = 0; h < HEIGHT; ++h ) {
					bool hit = false;
					// The map element may be null; handling it is up to striking.
					striking( out hit, _map.getMapElement( checkIdx ), _player, _enemy, _bomb, _ownPlayerIndex );
					isHit |= hit;
					checkIdx.y++;
				}

				// The strike happens before the expiry check, so a bullet also hits on the frame
				// its time runs out. For example, a time of 0.3 with deltaTime 0.1 strikes on
				// three frames.
				if( _time > 0f ) {
					return;
				}
				resetInternal();
			}

			private void resetInternal()
			{
				_enable = false;
				_idx = MapDef.INVALID_INDEX;
				_time = 0f;
			}
		}

		private struct State
		{
			public int INIT;
			public int PREPARE;
			public int START_SHOT;
			public int PRE_SHOT;
			public int SHOT;
			public int WAIT_END;
			public int END;
		}
	}

	/// <summary>
	/// Base for special-skill player states. A subclass may request a cooldown while the state
	/// runs, and it starts only when the state exits.
	/// </summary>
	private abstract class AbstractSkillState : ISkillState
	{
		private Player _playerInst;
		private CoolDownRequest _coolDownRequest = CoolDownRequest.create();

		public abstract FsmSystem.ACTION execute( FsmSystem fsm );

		public AbstractSkillState( Player player )
		{
			_playerInst = player;
		}

		public virtual bool entrustEnable { get { return true; } }

		public virtual bool isInfluenceTheFloor { get { return true; } }

		public virtual void destroy()
		{
			_playerInst = null;
		}

		public virtual void entry( FsmSystem fsm )
		{
			_coolDownRequest.reset();
		}

		public virtual void exit( FsmSystem fsm )
		{
			// A request of zero or less means no cooldown; the request is cleared once applied.
			if( _playerInst == null || !_coolDownRequest.isValid() ) {
				return;
			}
			_playerInst._status.startSpecialSkillCoolDown( _coolDownRequest.coolTime );
			_coolDownRequest.reset();
		}

		protected Player getPlayerInstance()
		{
			return _playerInst;
		}

		protected void requestCoolDown( float coolTime )
		{
			_coolDownRequest.coolTime = coolTime;
		}

		/// <summary>
		/// A coolTime of zero means no request is pending.
		/// </summary>
		private struct CoolDownRequest
		{
			public float coolTime;

			public static CoolDownRequest create()
			{
				CoolDownRequest request = new CoolDownRequest();
				request.reset();
				return request;
			}

			public void reset()
			{
				coolTime = 0f;
			}

			public bool isValid()
			{
				return coolTime > 0f;
			}
		}
	}

	private abstract partial class AbstractSkillWarp : AbstractSkillState, ISkill, ISKillInfo
	{
		/// <summary>
		/// Its isExistWarpableTarget decides whether the warp skill may begin.
		/// </summary>
		private PreWarpState _preWarpState;
		private Map _map;
		private PlayerController _playerCtrl;
		private int _stateIndex = -1;
		private Player[] _tmpTargets = new Player[8];

		public abstract SKILL_TYPE skillType { get; }
		public abstract AbstractPlayerSkillAssets skillAssets { get; }

		public abstract void reset();
		public abstract void cancel();
		public abstract void update();
		public abstract void onPause();
		public abstract void onResume();
		protected abstract void onFoundWarpableTarget( WarpPointInfo warpSrc, Player warpableTarget );

		public AbstractSkillWarp( int stateIndex, Player player ) : base( player )
		{
			_stateIndex = stateIndex;
			if( player != null ) {
				_playerCtrl = player.player;
				_map = player._map;
			}
			_preWarpState = new PreWarpState( "preWarpState", this, player );
		}

		public bool chargeable { get { return false; } }

		public float chargeRate { get { return 0f; } }

		public Bomb.TYPE bombType { get { return Bomb.TYPE.INVALID; } }

		protected PreWarpState preWarpState { get { return _preWarpState; } }

		protected Map map { get { return _map; } }

		public override void destroy()
		{
			reset();
			_stateIndex = -1;
			base.destroy();
		}

		public void postUpdate()
		{
		}

		public virtual bool begin( Player player, bool isDelay )
		{
			// begin fails, and Status reports the failure, when no warpable target is known.
			if( _preWarpState == null || !_preWarpState.isExistWarpableTarget ) {
				return false;
			}
			player.setState( _stateIndex, false );
			return true;
		}

		public void end( Player player, bool isDelay )
		{
		}

		public void onStartEntrust( bool requestSkillReset )
		{
		}

		public void onEndEntrust()
		{
		}

		public bool setBombType( Bomb.TYPE bombType )
		{
			return false;
		}

		public SpeedParam getSpeedParam()
		{
			return SpeedParam.INVALID;
		}
	}
}
