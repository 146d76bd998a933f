/*
 * Defines the nested data and helper types behind Player, plus the Status class that holds its
 * numeric abilities. Voice, ActionLog and the parameter structs are value holders filled from data
 * tables or the definition file. KnockBackState, the bomb invokers and EffectEventInvoker forward
 * game events back into the owning Player or its effects. Request collects die, break, stun,
 * knockback and status-effect requests between frames and applies them in one fixed-priority pass
 * through the player's FsmSystem. Status keeps a working copy of the parameters next to an
 * equipment-inclusive baseline and a limit, and reports every change to the registered
 * IChangeParamsListener array.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

/// <summary>
/// プレイヤークラス
/// </summary>
public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink {
	/// <summary>
	/// ボイスデータ
	/// </summary>
	public partial struct Voice {
		/// <summary>
		/// Copies each voice entry from the table row; a null row returns early and keeps the
		/// values already held. Voice is a struct, so calling this on a copy changes only that
		/// copy, never the stored field.
		/// </summary>
		public void set( CharacterVoiceDataTable.CharacterVoiceData voiceData ) {
			if ( voiceData == null ) {
				return;
			}

			this.startBattle					= voiceData.startBattle;
			this.fear							= voiceData.fear;
			this.knockBack						= voiceData.knockBack;
			this.bombThrow						= voiceData.bombThrow;
			this.idle							= voiceData.idle;
			this.dead							= voiceData.dead;
			this.explosiveDeath					= voiceData.explosiveDeath;
			this.resurrectionFromOutside		= voiceData.resurrectionFromOutside;
			this.suddenDeath					= voiceData.suddenDeath;
			this.pressureDeath					= voiceData.pressureDeath;
			this.getSkullItem					= voiceData.getSkullItem;
			this.battleWin						= voiceData.battleWin;
			this.matchWin						= voiceData.matchWin;
			this.draw							= voiceData.draw;
			this.goal							= voiceData.goal;
			this.jump							= voiceData.jump;
			this.genericAction					= voiceData.genericAction;
			this.spIdleSe						= voiceData.spIdleSe;
		}
	}

	/// <summary>
	/// リザルト用ログ格納構造体
	/// </summary>
	public struct ActionLog {
		public int	putBombCount;			///< ボム設置回数
		public float moveDistance;			///< 移動距離

		/// <summary>
		/// 初期化して取得
		/// </summary>
		public static ActionLog create() {
			// Both counters start at zero, the same state reset produces.
			return new ActionLog { putBombCount = 0, moveDistance = 0.0f };
		}

		/// <summary>
		/// リセット
		/// </summary>
		public void reset() {
			this.putBombCount = 0;
			this.moveDistance = 0.0f;
		}

		/// <summary>
		/// 引数で渡された分を加算していく
		/// </summary>
		public void add(ActionLog actionLog) {
			// Sums both counters so per-round logs can be folded into a total; for example {3
			// bombs, 12.5} plus {2, 4.0} gives {5, 16.5}.
			this.putBombCount += actionLog.putBombCount;
			this.moveDistance += actionLog.moveDistance;
		}
	}

	/// <summary>
	/// One knockback request: direction, remaining distance and speed. KnockBackState multiplies
	/// spd by the frame delta time and subtracts each step from len until it is used up.
	/// </summary>
	public struct KnockBackParam {
		public Vector3	dir;							// ノックバック方向
		public float	len;							// ノックバック距離
		public float	spd;							// ノックバックスピード

		public static KnockBackParam create() {
			return new KnockBackParam {
				dir = Vector3.zero,
				len = 0.0f,
				spd = 0.0f
			};
		}
	}

	/// <summary>
	/// Maps a string key to an array of effects so that animation events can start or stop them
	/// through the event's string parameter.
	/// </summary>
	private class EffectEventInvoker : AnimEventReceiver.IEffectEventInvoker {
		private Hashtable	_effects;

		public EffectEventInvoker() {
		}

		/// <summary>
		/// A null array returns before the table is touched, so any table built by an earlier call
		/// stays in place.
		/// </summary>
		public void init( AbstractUnitComponent.EffectInfo[] effectInfos ) {
			if ( effectInfos == null ) {
				return;
			}

			// The table is sized to the entry count, though skipped entries leave it with fewer
			// keys.
			this._effects = new Hashtable( effectInfos.Length );

			for ( int i = 0; i < effectInfos.Length; i++ ) {
				AbstractUnitComponent.EffectInfo effectInfo = effectInfos[ i ];

				// Entries with an empty key or a null effect array are skipped, and for a repeated
				// key the first entry is kept and later ones are dropped.
				if ( string.IsNullOrEmpty( effectInfo.key ) ) {
					continue;
				}
				if ( effectInfo.effects == null ) {
					continue;
				}
				if ( this._effects.ContainsKey( effectInfo.key ) ) {
					continue;
				}

				this._effects.Add( effectInfo.key, effectInfo.effects );
			}
		}

		/// <summary>
		/// After this call getEffects finds no table, so emitEffect and stopEffect do nothing until
		/// init runs again.
		/// </summary>
		public void destroy() {
			if ( this._effects == null ) {
				return;
			}

			this._effects.Clear();
			this._effects = null;
		}

		/// <summary>
		/// Plays every non-null effect mapped to the event's key; an unknown or empty key does
		/// nothing.
		/// </summary>
		public void emitEffect( AnimationEvent animEvent ) {
			Effect[] effects = this.getEffects( animEvent );
			if ( effects == null ) {
				return;
			}

			for ( int i = 0; i < effects.Length; i++ ) {
				Effect effect = effects[ i ];

				if ( effect == null ) {
					continue;
				}

				effect.play();
			}
		}

		public void stopEffect( AnimationEvent animEvent ) {
			Effect[] effects = this.getEffects( animEvent );
			if ( effects == null ) {
				return;
			}

			for ( int i = 0; i < effects.Length; i++ ) {
				Effect effect = effects[ i ];

				if ( effect == null ) {
					continue;
				}

				effect.stop();
			}
		}

		/// <summary>
		/// Returns null when the event, the table or the key is missing. The as-cast also yields
		/// null if the stored value is not an Effect array.
		/// </summary>
		private Effect[] getEffects( AnimationEvent animEvent ) {
			if ( animEvent == null ) {
				return null;
			}
			if ( this._effects == null ) {
				return null;
			}

			string key = animEvent.stringParameter;
			if ( string.IsNullOrEmpty( key ) ) {
				return null;
			}

			if ( !this._effects.ContainsKey( key ) ) {
				return null;
			}

			var effects = this._effects[ key ];
			return ( effects as Effect[] );
		}
	}

	/// <summary>
	/// Ring buffer of positions that wraps its index by masking with size - 1. This works as a ring
	/// only when size is a power of two: with size 8 the mask 7 covers every slot, but with size 6
	/// the mask 5 reaches only slots 0, 1, 4 and 5.
	/// </summary>
	private class PosBuffer {
		private Vector3[]	_buffer;
		private int			_mask;
		/// <summary>
		/// Starts at -1 so that the first add writes slot 0, since (-1 + 1) &amp; mask is 0.
		/// </summary>
		private int			_curIndex = -1;

		/// <summary>
		/// A size of zero or less leaves _buffer null. Every method then returns early, and get
		/// returns Vector3.zero.
		/// </summary>
		public PosBuffer( int size ) {
			if ( size <= 0 ) {
				return;
			}

			this._buffer = new Vector3[ size ];
			this._mask = size - 1;
		}

		public void add( Vector3 pos ) {
			if ( this._buffer == null ) {
				return;
			}
			
			// Steps forward and wraps; with size 8 and _curIndex 7, (7 + 1) & 7 gives slot 0,
			// overwriting the oldest entry.
			int nextIndex = ( this._curIndex + 1 ) & this._mask;

			this._buffer[ nextIndex ] = pos;

			this._curIndex = nextIndex;
		}

		public Vector3 get( int offset ) {
			if ( this._buffer == null ) {
				return Vector3.zero;
			}

			// The offset is relative to the newest entry, and a negative offset reaches older ones
			// through two's-complement masking. For example, size 8, _curIndex 1 and offset -3
			// give -2 & 7 = 6.
			int index = ( this._curIndex + offset ) & this._mask;

			return this._buffer[ index ];
		}

		public void set( Vector3 value, int offset ) {
			if ( this._buffer == null ) {
				return;
			}

			int index = ( this._curIndex + offset ) & this._mask;

			this._buffer[ index ] = value;
		}

		/// <summary>
		/// Fills every slot but leaves _curIndex where it is, so later offsets still count from the
		/// same newest slot.
		/// </summary>
		public void setAll( Vector3 value ) {
			if ( this._buffer == null ) {
				return;
			}

			for ( int i = 0; i < this._buffer.Length; i++ ) {
				this._buffer[ i ] = value;
			}
		}
	}

	/// <summary>
	/// Bomb.IInvoker base class that keeps the owning Player and lets subclasses choose which
	/// Player handler runs when a bomb vanishes.
	/// </summary>
	private abstract class AbstractBombInvoker : Bomb.IInvoker {
		private Player _player;

		protected AbstractBombInvoker( Player player ) {
			this._player = player;
		}

		public int playerIndex {
			// Reports -1 when no player was given.
			get { return ( this._player == null ? -1 : this._player.playerIndex ); }
		}

		protected Player player {
			get { return this._player; }
		}

		public abstract void onPutBomb( int id, Bomb.OnPutBombCallParam onPutBombCallParam );
		public abstract void onVanishBomb( int id );

		/// <summary>
		/// Direct lifts produce no callback to the player from either subclass.
		/// </summary>
		public void onDirectLiftBomb( int id ) {
		}
	}

	/// <summary>
	/// Put events go to Player.onBombPut, and vanish events go to Player.onBombVanish.
	/// </summary>
	private class BombInvokerNormalCount : AbstractBombInvoker {
		public BombInvokerNormalCount( Player player ) : base( player ) {
		}

		public override void onPutBomb( int id, Bomb.OnPutBombCallParam onPutBombCallParam ) {
			if ( this.player == null ) {
				return;
			}

			this.player.onBombPut( id, onPutBombCallParam.isNormalCount, onPutBombCallParam.isNormalBomb );
		}

		public override void onVanishBomb( int id ) {
			if ( this.player == null ) {
				return;
			}

			this.player.onBombVanish( id );
		}
	}
	
	/// <summary>
	/// Put handling is identical to BombInvokerNormalCount; only the vanish event differs, going to
	/// Player.onSpecialBombVanish instead.
	/// </summary>
	private class BombInvokerSpecialCount : AbstractBombInvoker {
		public BombInvokerSpecialCount( Player player ) : base( player ) {
		}

		public override void onPutBomb( int id, Bomb.OnPutBombCallParam onPutBombCallParam ) {
			if ( this.player == null ) {
				return;
			}

			this.player.onBombPut( id, onPutBombCallParam.isNormalCount, onPutBombCallParam.isNormalBomb );
		}

		public override void onVanishBomb( int id ) {
			if ( this.player == null ) {
				return;
			}

			this.player.onSpecialBombVanish( id );
		}
	}

	private class KnockBackState : IFsmState {
		private Player			_player;
		/// <summary>
		/// Cleared again in init and exit, so the distance and speed of one knockback cannot carry
		/// over into the next entry.
		/// </summary>
		private KnockBackParam	_param = KnockBackParam.create();

		public KnockBackState() {
		}

		public string name {
			get { return "knockBack"; }
		}

		/// <summary>
		/// Must run before the state is used. Without a player, entry returns early and execute
		/// ends the frame at once.
		/// </summary>
		public void init( Player player ) {
			this._player = player;
			this._param = KnockBackParam.create();
		}

		public void setParam( KnockBackParam param ) {
			this._param = param;
			// The incoming direction goes through IntVector3.fixVec and then MapUtility.indexToPos
			// before it is stored, so movement uses that converted vector rather than the raw one.
			this._param.dir = MapUtility.indexToPos( IntVector3.fixVec( this._param.dir ) );
		}

		/// <summary>
		/// Resets the stun and slip-end triggers before setting slip-start, so a trigger left
		/// pending by an earlier state cannot fire over the slip. It then clears the has-bomb flag,
		/// throws any lifted bomb and cancels running skills.
		/// </summary>
		public void entry( FsmSystem fsm ) {
			if ( this._player == null ) {
				return;
			}
			
			var characterModel = this._player._charaModel;

			if ( characterModel != null ) {
				characterModel.resetAnimTrigger( Player.ANIM.TRIG_START_STUN );
				characterModel.resetAnimTrigger( Player.ANIM.TRIG_END_SLIP );
				characterModel.resetAnimTrigger( Player.ANIM.TRIG_END_STUN );
				characterModel.setAnimTrigger( Player.ANIM.TRIG_START_SLIP );
				characterModel.setAnimBool( Player.ANIM.BOOL_HAS_BOMB, false );
			}

			this._player.throwLiftBomb();

			// スキル処理中断
			this._player._status.cancelSkills();
		}

		public FsmSystem.ACTION execute( FsmSystem fsm ) {
			if ( this._player == null ) {
				return FsmSystem.ACTION.END;
			}

			// Hands control back to PLAY when updateMovePosCmd returns true or the speed is not
			// positive. A zero speed would otherwise never use up len and the state would never
			// end.
			if ( this._player.updateMovePosCmd() || this._param.spd <= 0.0f ) {
				// プレイヤー操作に遷移
				fsm.setState( this._player.STATE.PLAY );

				return FsmSystem.ACTION.END;
			}

			float deltaTime = SingletonBase< TimeAdapter >.getInstance().deltaTime;

			// Caps the step at the remaining distance; for example, spd 8, delta 0.02 and len 0.1
			// give min(0.16, 0.1) = 0.1, and len then drops to 0.
			float moveLen = Mathf.Min( this._param.spd * deltaTime, this._param.len );
			Vector3 movePos = ( this._param.dir * moveLen );
			
			// slipMove may change movePos through ref and is called again until it returns true.
			// Between tries updateByMap runs, and if it reports a state change the frame ends with
			// len untouched.
			bool isMoveBlocked = false;

			// 移動
			while ( !this._player.slipMove( ref movePos, out isMoveBlocked ) ) {
				// マップからの相互作用でステート変更される場合があるので
				if ( this._player.updateByMap( fsm ) ) {
					return FsmSystem.ACTION.END;
				}
			}

			// Subtracts the planned step, not the length of movePos after slipMove adjusted it.
			this._param.len -= moveLen;

			// 入力優先チェック
			bool isEnd = ( this._param.len <= float.Epsilon );
			// If the knockback is blocked before its distance is spent, the player is stunned by
			// their own index and a sound plays. slipMove sets isMoveBlocked true when nothing was
			// cut, so a blocked move reads false here.
			if ( !isEnd && !isMoveBlocked ) {
				// 入力優先で操作を奪われる
				this._player.playSe( "SE_btl_cmn_50" );

				this._player.stunRequestByPlayer( this._player.playerIndex );
			}

			// 向き補正
			GameObject playerModel = this._player._model;
			if ( playerModel != null ) {
				// Points the model's forward direction opposite to the knockback direction.
				playerModel.transform.rotation = Quaternion.LookRotation( -this._param.dir );
			}

			// マップからの相互作用でステート変更される場合があるので
			if ( this._player.updateByMap( fsm ) || !isEnd ) {
				return FsmSystem.ACTION.END;
			}

			// プレイヤー操作に遷移
			fsm.setState( this._player.STATE.PLAY );

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Sets the slip-end trigger that entry held back, and clears the parameters for the next
		/// knockback.
		/// </summary>
		public void exit( FsmSystem fsm ) {
			var characterModel = this._player._charaModel;

			if ( characterModel != null ) {
				characterModel.setAnimTrigger( Player.ANIM.TRIG_END_SLIP );
			}

			this._param = KnockBackParam.create();
		}
	}

	/// <summary>
	/// Collects requests from other systems between frames and resolves them in calcRequests. Die,
	/// knockback and status-effect requests each have one slot per buffer index, and when several
	/// are pending one of them is drawn at random. Break and stun requests have a single slot.
	/// </summary>
	private class Request {
		private RequestDie				_requestDie;
		private RequestBreak			_requestBreak;
		private RequestStun				_requestStun;
		private RequestKnockBack		_requestKB;
		private RequestStatusEffect		_requestSE;

		/// <summary>
		/// A size of zero or less creates no sub-requests.
		/// </summary>
		public Request( int bufferSize ) {
			if ( bufferSize <= 0 ) {
				return;
			}

			this._requestDie		= new RequestDie( bufferSize );
			this._requestBreak		= new RequestBreak();
			this._requestStun		= new RequestStun();
			this._requestKB			= new RequestKnockBack( bufferSize );
			this._requestSE			= new RequestStatusEffect( bufferSize );
		}

		/// <summary>
		/// The buffer index picks the slot. A second die request on an occupied slot is refused
		/// until a reset.
		/// </summary>
		public void die( int bufferIndex, CauseOfDeath cause ) {
			Param p = new Param();
			p.enable = true;
			p.dieParam = cause;

			this._requestDie.set( bufferIndex, p );
		}

		public void breakState() {
			Param p = new Param();
			p.enable = true;

			this._requestBreak.set( p );
		}

		public void stun() {
			Param p = new Param();
			p.enable = true;

			this._requestStun.set( p );
		}

		/// <summary>
		/// The knockback data is stored at the same slot index and later handed to
		/// KnockBackState.setParam.
		/// </summary>
		public void knockBack( int bufferIndex, KnockBackParam param ) {
			Param p = new Param();
			p.enable = true;
			p.kbParam = param;

			this._requestKB.set( bufferIndex, p );
		}
		
		/// <summary>
		/// Returns false when that slot already holds a pending status effect; in that case the
		/// listener is not stored.
		/// </summary>
		public bool statusEffect( int bufferIndex, StatusEffect.TYPE type, StatusEffectOption option, IRequestStatusEffectListener listener ) {
			Param p = new Param();
			p.enable = true;
			p.statusEffectType = type;
			p.statusEffectOption = option;

			return this._requestSE.set( bufferIndex, p, listener );
		}

		/// <summary>
		/// Clears every request except status effects, and also clears die requests unless
		/// ignoreDie is true.
		/// </summary>
		public void reset( bool ignoreDie ) {
			if ( !ignoreDie ) {
				this._requestDie.reset();
			}
			this._requestBreak.reset();
			this._requestStun.reset();
			this._requestKB.reset();

			// 状態異常リクエストはリセットされない
		}

		/// <summary>
		/// Resolves pending requests in priority order. Status effects go first, then the dead
		/// check, the invincibility check, die, the entrust check, and finally break, knockback and
		/// stun. Returns true when the player is dead or dying, or when a die, break, knockback or
		/// stun request changed state; returns false when requests were discarded because of
		/// invincibility or entrust, or when nothing applied.
		/// </summary>
		public bool calcRequests( Player player, FsmSystem fsm ) {
			// 状態異常リクエストを一番初めに捌く
			if ( this._requestSE.calc( player, fsm ) ) {
				this._requestSE.reset();
			}

			// 死亡や他リクエストでの変更を受け付けない場合
			if ( player.isDead || ( player._causeOfDeath.cause != Player.COD.NONE ) ) {
				this.reset( false );

				// 色々ダメ
				return true;
			}

			// 無敵中は死亡リクエスト以外を受け付けない
			if ( player.isInvincible() && !this._requestDie.isIgnoreInvincible() ) {
				this.reset( false );

				return false;
			}

			// 死亡は優先度最高
			if ( this._requestDie.calc( player, fsm ) ) {
				this.reset( false );

				return true;
			}

			// エンストラスト中は操作を受け付けない
			if ( player.isEntrust ) {
				this.reset( false );
				
				return false;
			}
			
			// 各種リクエスト処理
			// 破壊(ソフトブロックに強制当てボムや軌道ブロック破壊等)
			bool isRequested = false;
			if ( this._requestBreak.calc( player, fsm ) ) {
				this._requestBreak.reset();
				isRequested = true;
			}

			// ノックバック(黒ボム当たり)
			if ( this._requestKB.calc( player, fsm ) ) {
				this._requestKB.reset();
				isRequested = true;
			}

			// スタン(爆風当たり等)
			if ( this._requestStun.calc( player, fsm ) ) {
				this._requestStun.reset();
				isRequested = true;
			}

			return isRequested;
		}

		/// <summary>
		/// Every request kind uses the same Param type. dieParam, kbParam and statusEffectType all
		/// start at offset 1, and statusEffectOption starts at offset 5. Each request method fills
		/// only the fields its consumer reads, so only those fields of a given Param carry meaning.
		/// </summary>
		[StructLayout( LayoutKind.Explicit )]
		private struct Param {
			[FieldOffset( 0 )]
			public bool						enable;
			[FieldOffset( 1 )]
			public CauseOfDeath				dieParam;
			[FieldOffset( 1 )]
			public KnockBackParam			kbParam;
			[FieldOffset( 1 )]
			public StatusEffect.TYPE		statusEffectType;
			[FieldOffset( 5 )]
			public StatusEffectOption		statusEffectOption;

			/// <summary>
			/// Marks an empty slot; getRnd also returns it when nothing is drawn.
			/// </summary>
			public static readonly Param	INVALID = new Param { enable = false };
		}

		/// <summary>
		/// Fixed array of request slots plus _count, the number of enabled slots, which getRnd uses
		/// to pick one at random.
		/// </summary>
		private class ParamBuffer {
			public const int				INVALID_BUFFER_INDEX	= -1;

			private Param[]					_buffers;
			private int						_count;

			public ParamBuffer( int size ) {
				this._buffers = new Param[ size ];
				for ( int i = 0; i < this._buffers.Length; i++ ) {
					this._buffers[ i ] = Param.INVALID;
				}
			}

			public Param[] buffers {
				get { return this._buffers; }
			}

			/// <summary>
			/// Refuses an index whose slot is already enabled, so the first request per index wins
			/// until that slot is reset. _count grows only when the stored Param is enabled.
			/// </summary>
			public bool set( int index, Param p ) {
				if ( this._buffers == null ) {
					return false;
				}

				// 既にリクエストがきてるか
				Param pOld = this._buffers[ index ];
				if ( pOld.enable ) {
					return false;
				}

				this._buffers[ index ] = p;

				// 有効なリクエストが増えた
				if ( !pOld.enable && p.enable ) {
					this._count++;
				}

				return true;
			}

			/// <summary>
			/// Clears one slot and decrements _count only if that slot was enabled, so _count keeps
			/// matching the number of enabled slots.
			/// </summary>
			public void reset( int index ) {
				if ( this._buffers == null ) {
					return;
				}

				Param pOld = this._buffers[ index ];
				this._buffers[ index ] = Param.INVALID;

				// 有効なリクエストが減った
				if ( pOld.enable ) {
					this._count--;
				}
			}

			/// <summary>
			/// Clears only the enable flags and sets _count to zero. Payload fields stay in the
			/// slots until they are overwritten.
			/// </summary>
			public void reset() {
				for ( int i = 0; i < this._buffers.Length; i++ ) {
					this._buffers[ i ].enable = false;
				}
				this._count = 0;
			}

			// ランダムに1個取る
			public int getRnd( out Param dst ) {
				// Returns the slot index and writes its Param to dst, or returns
				// INVALID_BUFFER_INDEX with dst set to INVALID.
				dst = Param.INVALID;

				if ( this._count <= 0 ) {
					return INVALID_BUFFER_INDEX;
				}

				// 個数が多い場合のみランダム要素を気にする
				int rndCount = 0;
				// With a single pending request no random draw is made, so rndCount stays 0 and
				// the first enabled slot is returned.
				if ( this._count > 1 ) {
					rndCount = SingletonBase< RandomManager >.getInstance().range( 0, this._count );
				}

				// リクエストを走査する
				int curCount = 0;
				// Walks the slots and counts only the enabled ones until it reaches the drawn
				// ordinal. For example, slots [off, on, off, on, on] with rndCount 2 return index
				// 4.
				for ( int i = 0; i < this._buffers.Length; i++ ) {
					Param p = this._buffers[ i ];

					if ( !p.enable ) {
						continue;
					}
					
					// 目的の箇所へ到達していたら
					if ( curCount == rndCount ) {
						dst = p;
						return i;
					}

					curCount++;
				}

				return INVALID_BUFFER_INDEX;
			}
		}

		private class RequestDie {
			/// <summary>
			/// Raised by a block-press death request and cleared only by reset, so it stays on
			/// until the next discard.
			/// </summary>
			private bool			_ignoreInvincible;		// 無敵を無視するか
			private ParamBuffer 	_buffer;

			public RequestDie( int bufferSize ) {
				this._buffer = new ParamBuffer( bufferSize );
			}

			public bool isIgnoreInvincible() {
				return this._ignoreInvincible;
			}

			/// <summary>
			/// Raises the flag before the buffer decides whether to accept the request, so the flag
			/// is set even when the slot is already taken.
			/// </summary>
			public void set( int bufferIndex, Request.Param p ) {
				// ブロック圧死は無敵を無視する
				if ( p.dieParam.cause == COD.PRESS_FROM_BLOCK ) {
					this._ignoreInvincible = true;
				}
				
				this._buffer.set( bufferIndex, p );
			}

			/// <summary>
			/// Draws one pending request. A draw with no enabled slot, or with a cause of NONE,
			/// changes nothing; otherwise it records the cause on the player and moves the FSM to
			/// PRE_DYING.
			/// </summary>
			public bool calc( Player player, FsmSystem fsm ) {
				Param p;

				this._buffer.getRnd( out p );

				CauseOfDeath dieParam = p.dieParam;

				// 有効なリクエストがない or 死因がない
				if ( !p.enable || ( dieParam.cause == COD.NONE ) ) {
					return false;
				}

				// 死亡する
				player._causeOfDeath = dieParam;
				fsm.setState( player.STATE.PRE_DYING );

				return true;
			}

			public void reset() {
				this._ignoreInvincible = false;
				this._buffer.reset();
			}
		}

		/// <summary>
		/// Single-slot request without a source index: set overwrites whatever is pending, so the
		/// last caller before calcRequests wins.
		/// </summary>
		private abstract class AbstractRequestAnyone {
			private Param _param = Param.INVALID;

			protected AbstractRequestAnyone() {
			}

			public void set( Param p ) {
				this._param = p;
			}

			public bool calc( Player player, FsmSystem fsm ) {
				if ( !this._param.enable ) {
					return false;
				}

				return this.onRequest( player, fsm );
			}

			protected abstract bool onRequest( Player player, FsmSystem fsm );

			public void reset() {
				this._param = Param.INVALID;
			}
		}

		private class RequestStun : AbstractRequestAnyone {
			public RequestStun() {
			}

			protected override bool onRequest( Player player, FsmSystem fsm ) {
				fsm.setState( player.STATE.STUN );
				
				return true;
			}
		}

		private class RequestBreak : AbstractRequestAnyone {
			public RequestBreak() {
			}

			protected override bool onRequest( Player player, FsmSystem fsm ) {
				fsm.setState( player.STATE.BREAK );

				return true;
			}
		}

		/// <summary>
		/// Knockback requests, one per buffer index, with one drawn at random when several are
		/// pending.
		/// </summary>
		private class RequestKnockBack {
			private ParamBuffer _buffer;

			public RequestKnockBack( int bufferSize ) {
				this._buffer = new ParamBuffer( bufferSize );
			}

			public void set( int bufferIndex, Request.Param p ) {
				this._buffer.set( bufferIndex, p );
			}

			public bool calc( Player player, FsmSystem fsm ) {
				Param p;
				this._buffer.getRnd( out p );

				if ( !p.enable ) {
					return false;
				}

				// The parameters are handed to the state before the transition, so KnockBackState
				// already holds them when it starts running.
				player._knockBackState.setParam( p.kbParam );
				fsm.setState( player.STATE.KNOCK_BACK );

				return true;
			}

			public void reset() {
				this._buffer.reset();
			}
		}

		/// <summary>
		/// Status-effect requests with one optional listener per slot. Each listener is told
		/// whether its effect started.
		/// </summary>
		private class RequestStatusEffect {
			private ParamBuffer						_buffer;
			private Player.IRequestStatusEffectListener[] _listeners;

			public RequestStatusEffect( int bufferSize ) {
				if ( bufferSize <= 0 ) {
					return;
				}

				this._buffer = new ParamBuffer( bufferSize );
				this._listeners = new Player.IRequestStatusEffectListener[ bufferSize ];
			}

			/// <summary>
			/// The listener is stored only when the buffer accepted the request, so a refused call
			/// never replaces the listener already waiting in that slot.
			/// </summary>
			public bool set( int bufferIndex, Param p, IRequestStatusEffectListener listener ) {
				if ( !this._buffer.set( bufferIndex, p ) ) {
					return false;
				}

				if ( this._listeners.isValidIndex( bufferIndex ) ) {
					this._listeners[ bufferIndex ] = listener;
				}

				return true;
			}

			/// <summary>
			/// Applies one randomly drawn request, notifies that slot's listener with the result
			/// and clears both the listener and the slot. Returns true even when startStatusEffect
			/// fails, so calcRequests then clears the remaining requests.
			/// </summary>
			public bool calc( Player player, FsmSystem fsm ) {
				Param p;
				int bufferIndex = this._buffer.getRnd( out p );

				if ( !p.enable ) {
					return false;
				}

				bool isSuccess = player._status.startStatusEffect( p.statusEffectType, p.statusEffectOption, null );

				if ( this._listeners.isValidIndex( bufferIndex ) ) {
					var listener = this._listeners[ bufferIndex ];
					if ( listener != null ) {
						listener.onRequestStartStatusEffectCalc( isSuccess, player, p.statusEffectType, p.statusEffectOption );
					}
					this._listeners[ bufferIndex ] = null;
				}

				// バッファをリセットしてしまう
				this._buffer.reset( bufferIndex );

				return true;
			}

			/// <summary>
			/// Each enabled slot's listener is told the effect failed, with a null player, before
			/// all slots and listeners are cleared.
			/// </summary>
			public void reset() {
				var buffers = this._buffer.buffers;

				for ( int i = 0; i < buffers.Length; i++ ) {
					var p = buffers[ i ];
					if ( !p.enable || !this._listeners.isValidIndex( i ) ) {
						continue;
					}

					var listener = this._listeners[ i ];
					if ( listener == null ) {
						continue;
					}

					listener.onRequestStartStatusEffectCalc( false, null, p.statusEffectType, p.statusEffectOption );
				}
				this._buffer.reset();

				for ( int i = 0; i < this._listeners.Length; i++ ) {
					this._listeners[ i ] = null;
				}
			}
		}
	}

    /// <summary>
    /// プレイヤーが持つパラメータ情報
    /// </summary>
    public struct BaseParam {
		public int			speedLv;		///< スピードレベル
		public int			firepower;		///< 爆風火力
		public int			bombMax;		///< 所持爆弾数
		public bool			kickable;		///< 爆弾キック可能か
		public bool			punchable;		///< 爆弾パンチ可能か
		public bool			liftable;		///< 爆弾持ち上げ投げ可能か
		public bool			fullFire;		///< FULL火力か

		/// <summary>
		/// All values are zero or false. The total, initial and limit sets start from this until
		/// the definition or status data is applied.
		/// </summary>
		public static BaseParam create() {
			return new BaseParam{
				speedLv = 0,
				firepower = 0,
				bombMax = 0,
				kickable = false,
				punchable = false,
				liftable = false,
				fullFire = false
			};
		}
    }
	
    /// <summary>
    /// プレイヤーの各種パラメータ
    /// </summary>
    public struct Param {
		public BaseParam	param;		///< 基礎情報
		/// <summary>
		/// Derived from param.speedLv; it changes only when calcSpeed runs.
		/// </summary>
		public float		speed;		///< 算出した最終移動スピード

		public static Param create() {
			return new Param { param = BaseParam.create(), speed = 0.0f };
		}

		/// <summary>
		/// Speed is the base speed plus one speed step per level. For example, baseSpeed 3,
		/// addSpeed 0.5 and speedLv 4 give 5. Null data leaves the previous speed in place.
		/// </summary>
		public void calcSpeed( PlayerDefData data ) {
			if ( data == null ) {
				return;
			}

			this.speed = data.baseSpeed + ( data.addSpeed * this.param.speedLv );
		}
   }

    /// <summary>
    /// プレイヤーの初期パラメータ情報
    /// </summary>
    public struct ParamInit {
		public BaseParam		param;		///< 基礎情報
		public Bomb.TYPE		bombType;	///< 爆弾タイプ

		public static ParamInit create() {
			return new ParamInit { param = BaseParam.create(), bombType = Bomb.TYPE.NORMAL };
		}

		/// <summary>
		/// Takes the starting numbers from the definition data but always starts with no kick,
		/// punch, lift or full-fire, and with the NORMAL bomb type.
		/// </summary>
		public void setFromDefData( PlayerDefData data ) {
			if ( data == null ) {
				return;
			}

			this.param.speedLv	= data.baseSpeedLv;
			this.param.firepower = data.baseFirePower;
			this.param.bombMax	= data.baseBombMax;
			this.param.kickable = false;
			this.param.punchable = false;
			this.param.liftable	= false;
			this.param.fullFire	= false;
			this.bombType		= Bomb.TYPE.NORMAL;
		}

		/// <summary>
		/// Takes every starting value, including the ability flags and the bomb type, from the
		/// character's status data row.
		/// </summary>
		public void setFromStatusData( CharacterStatusDataTable.CharacterStatusData data ) {
			if ( data == null ) {
				return;
			}

			this.param.speedLv	= data.initSpeedLv;
			this.param.firepower = data.initFirepower;
			this.param.bombMax	= data.initBombCount;
			this.param.kickable = data.initKickable;
			this.param.punchable = data.initPunchable;
			this.param.liftable	= data.initThrowable;
			this.param.fullFire	= data.initFullFire;
			this.bombType		= data.initBombType;
		}
    }

    /// <summary>
    /// プレイヤーの制限情報
    /// </summary>
    public struct ParamLimit {
		public BaseParam		param;			///< 登録できるレベル値
		public Bit8				allowBombTypes;	///< 取得OKなボムタイプ一覧

		public static ParamLimit create() {
			return new ParamLimit { param = BaseParam.create(), allowBombTypes = new Bit8() };
		}

		/// <summary>
		/// Takes the maximum numbers from the definition data and allows every ability.
		/// </summary>
		public void setFromDefData( PlayerDefData data ) {
			if ( data == null ) {
				return;
			}

			this.param.speedLv	= data.maxSpeedLv;
			this.param.firepower	= data.maxFirePower;
			this.param.bombMax	= data.maxBombMax;
			this.param.kickable	= true;
			this.param.punchable = true;
			this.param.liftable	= true;
			this.param.fullFire	= true;

			this.allowBombTypes.clear();
			// Raises bits 0 through 8 of the allowed bomb-type set.
			int bombTypeNum = 9;
			for ( int i = 0; i < bombTypeNum; i++ ) {
				this.allowBombTypes.up( i );
			}
		}

		/// <summary>
		/// Clears the allowed bomb-type set, then raises one bit per listed type using its enum
		/// value. A null list leaves no type allowed.
		/// </summary>
		public void setFromStatusData( CharacterStatusDataTable.CharacterStatusData data ) {
			if ( data == null ) {
				return;
			}

			this.param.speedLv		= data.maxSpeedLv;
			this.param.firepower		= data.maxFirepower;
			this.param.bombMax		= data.maxBombCount;
			this.param.kickable		= data.gettableKick;
			this.param.punchable		= data.gettablePunch;
			this.param.liftable		= data.gettableThrow;
			this.param.fullFire		= data.gettableFullFire;

			this.allowBombTypes.clear();
			Bomb.TYPE[] types = data.gettableBombTypes;
			if ( types != null ) {
				for ( int i = 0; i < types.Length; i++ ) {
					int t = (int)types[ i ];
					this.allowBombTypes.up( t );
				}
			}
		}
    }

	/// <summary>
	/// プレイヤーの各種初期設定済みパラメータ情報群
	/// </summary>
	public struct StatusParamData {
		/// <summary>
		/// total holds the working values during play. initWithEq is both the value reset restores
		/// and the value passed to clampPriorityMin as the baseline, and limit is the value passed
		/// as the upper bound.
		/// </summary>
		public Param		total;			///< 総計(バフなし)
		public ParamInit	initial;		///< 初期値
		public ParamInit	initWithEq;		///< 初期値+装備値
		public ParamLimit	limit;			///< 限界値

		public static StatusParamData create() {
			return new StatusParamData {
				total = Param.create(),
				initial = ParamInit.create(),
				initWithEq = ParamInit.create(),
				limit = ParamLimit.create()
			};
		}
	}

	/// <summary>
	/// 移動パラメータ
	/// </summary>
	public struct SpeedParam {
		public enum TYPE {
			INVALID,
			OVERRIDE,		// 上書き
			ADDITIONAL,		// 加算
		}

		public TYPE		type;		///< 変更タイプ
		public float	spd;		///< 変更分のスピードを入れる

		/// <summary>
		/// A SpeedParam with TYPE.INVALID and zero speed.
		/// </summary>
		public static readonly SpeedParam INVALID = new SpeedParam { type = TYPE.INVALID, spd = 0.0f };
	}

    public partial class Status : IStatus {
		/// <summary>
		/// Stays -1 until init gets a player, and is passed to every listener callback.
		/// </summary>
		private int	_playerIndex = -1;

		/// <summary>
		/// Both bomb counters are set back to zero by reset.
		/// </summary>
		private int					_bombCount;						// 設置した通常カウント値
		private int					_specialBombCount;				// 設置した特殊カウント値
		private float				_invincibleTimer;				// 無敵タイマー

		private ISkill				_normalSkill;					// 通常スキル
		private ISkill				_specialSkill;					// 特殊スキル

		/// <summary>
		/// Created with Status itself, so the mapInterence property never returns null.
		/// </summary>
		private MapInterference		_mapInterference = new MapInterference();
		private StatusParamData		_paramData = StatusParamData.create();
		/// <summary>
		/// May be null. Every notification loop checks for that and skips null entries.
		/// </summary>
		private IChangeParamsListener[] _pListeners;

		private StatusEffect				_statusEffect = new StatusEffect();

		private CoolTime			_specialSkillCoolTime = new CoolTime();	// 特殊スキルクールタイム

		private Bit8				_protectAttackDirs = new Bit8();	// 攻撃方向から保護する方向

	//--------------------------------------------------------------
	// 公開メソッド
	//--------------------------------------------------------------
		public Status() {
		}
		
		public int firepower {
			// Comes from getPutBombFirepower, not straight from the stored total firepower.
			get { return this.getPutBombFirepower(); }
		}

		public int bombCount {
			get { return this._bombCount; }
		}

		public int specialBombCount {
			get { return this._specialBombCount; }
		}

		public int bombMax {
			get { return this._paramData.total.param.bombMax; }
		}

		public int speedLv {
			get { return this._paramData.total.param.speedLv; }
		}

		public float speed {
			get { return this._paramData.total.speed; }
		}

		public bool kickable {
			get { return this._paramData.total.param.kickable; }
		}

		public bool punchable {
			get { return this._paramData.total.param.punchable; }
		}

		public bool liftable {
			get { return this._paramData.total.param.liftable; }
		}

		public Bomb.TYPE normalSkillBombType {
			// Casts -1 to Bomb.TYPE when no normal skill is set.
			get { return (Bomb.TYPE)(this._normalSkill == null ? -1 : (int)this._normalSkill.bombType); }
		}
		
		public ParamInit initialParam {
			get { return this._paramData.initial; }
		}

		public ParamLimit limitParam {
			get { return this._paramData.limit; }
		}

		public ISKillInfo normalSkillInfo {
			get { return this._normalSkill; }
		}

		public ISKillInfo specialSkillInfo {
			get { return this._specialSkill; }
		}

		public bool haveSpecialSkill {
			get { return ( this._specialSkill != null ); }
		}

		public ICoolTime specialSkillCoolTime {
			get { return this._specialSkillCoolTime; }
		}

		public IStatusEffect statusEffect {
			get { return this._statusEffect; }
		}

		public MapInterference mapInterence {
			get { return this._mapInterference; }
		}

		
		/// <summary>
		/// 通常スキルを登録する
		/// </summary>
		public void setNormalSkill( ISkill skill ) {
			this._normalSkill = skill;
		}

		public void setSpecialSkill( ISkill skill ) {
			this._specialSkill = skill;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void init( Player player, IChangeParamsListener[] paramsListeners ) {
			// The cooldown and status-effect objects get the same player and listeners, so they
			// can report to the same targets.
			this._playerIndex = ( player == null ? -1 : player.playerIndex );
			this._pListeners = paramsListeners;
			this._specialSkillCoolTime.init( player, paramsListeners );
			this._statusEffect.init( player, paramsListeners );
			
			// とりあえず今は初期値定義ファイルから引っ張る
			PlayerDefData data = SingletonBase< DefineManager >.getInstance().playerDef;
			
			// Loads both the initial values and the limit from the definition data, copies the
			// initial values into initWithEq, and then lets reset build total from that copy.
			this._paramData.initial.setFromDefData( data );
			this._paramData.limit.setFromDefData( data );

			this._paramData.initWithEq = this._paramData.initial;

			// パラメータリセット
			this.reset();
		}
		
		/// <summary>
		/// 終了
		/// </summary>
		public void destroy() {
			// Resets the parameters before destroying both skills. The skill references are
			// cleared, so haveSpecialSkill reads false afterwards.
			this.reset();

			if ( this._normalSkill != null ) {
				this._normalSkill.destroy();
				this._normalSkill = null;
			}
			if ( this._specialSkill != null ) {
				this._specialSkill.destroy();
				this._specialSkill = null;
			}
		}

		/// <summary>
		/// 状態をリセットする
		/// </summary>
		public void reset() {
			// Restores the start-of-life state: zero bomb counts, no status effects, total copied
			// back from initWithEq with speed recalculated, and the bomb type reset through
			// resetBombType.
			this._bombCount = 0;
			this._specialBombCount = 0;

			// ステータス補正系はリセットしてしまう
			this._statusEffect.reset();

			PlayerDefData data = SingletonBase< DefineManager >.getInstance().playerDef;
			
			// Gains made since the last reset are lost here, while anything captured by
			// setEquipmentByCurrent stays.
			this._paramData.total.param = this._paramData.initWithEq.param;
			this._paramData.total.calcSpeed( data );

			this.resetBombType();

			// リスナー通知
			if ( this._pListeners != null ) {
				for ( int i = 0; i < this._pListeners.Length; i++ ) {
					IChangeParamsListener pListener = this._pListeners[ i ];
					if ( pListener == null ) {
						continue;
					}

					pListener.onChangePlayerSpeedLv( this._playerIndex, this._paramData.total.param.speedLv );
					pListener.onChangePlayerFirepower( this._playerIndex, this._paramData.total.param.firepower );
					pListener.onChangePlayerBombMax( this._playerIndex, this._paramData.total.param.bombMax );
					pListener.onChangePlayerKickable( this._playerIndex, this._paramData.total.param.kickable );
					pListener.onChangePlayerPunchable( this._playerIndex, this._paramData.total.param.punchable );
					pListener.onChangePlayerLiftable( this._playerIndex, this._paramData.total.param.liftable );
				}
			}
		}

		/// <summary>
		/// Replaces both the initial and the equipment-inclusive baseline. total does not change
		/// until reset runs.
		/// </summary>
		public void setParamInitial( ParamInit initial ) {
			this._paramData.initial = initial;
			this._paramData.initWithEq = initial;
		}

		public void setParamLimit( ParamLimit limit ) {
			this._paramData.limit = limit;
		}

		/// <summary>
		/// 現在の状態を、装備込みの初期状態として設定
		/// </summary>
		public void setEquipmentByCurrent() {
			// Captures the current total and the normal skill's bomb type as the new baseline that
			// reset returns to and that clamping uses.
			this._paramData.initWithEq.param = this._paramData.total.param;
			this._paramData.initWithEq.bombType = this.normalSkillBombType;
		}

		/// <summary>
		/// アイテムを所持
		/// </summary>
		public bool addItem( ItemTypedef.TYPE type, StatusEffectOption option ) {
			// The item type is mapped to a process by ItemEffect.getProcess; an unknown type
			// returns false without changing anything.
			ItemEffect.IProcess process = ItemEffect.getProcess( type );
			if ( process == null ) {
				return false;
			}

			return process.exec( this, option );
		}

		/// <summary>
		/// アイテムを紛失
		/// </summary>
		public void lostItem( ItemTypedef.TYPE type ) {
			ItemEffect.IProcess process = ItemEffect.getProcess( type );
			if ( process == null ) {
				return;
			}

			process.lost( this );
		}

		/// <summary>
		/// 火力値上げ
		/// </summary>
		public bool addFirepower( int val ) {
			// The sum is passed to clampPriorityMin along with the baseline and the limit. If the
			// result equals the current value, no listener is called and false is returned.
			int valBefore = this._paramData.total.param.firepower;
			int valEquip = this._paramData.initWithEq.param.firepower;
			int valLimit = this._paramData.limit.param.firepower;
			
			int valAfter = clampPriorityMin( valBefore + val, valEquip, valLimit );

			if ( valBefore == valAfter ) {
				return false;
			}

			// Speed is not recalculated here; only addSpdLv does that.
			this._paramData.total.param.firepower = valAfter;

			if ( this._pListeners != null ) {
				for ( int i = 0; i < this._pListeners.Length; i++ ) {
					IChangeParamsListener pListener = this._pListeners[ i ];
					if ( pListener == null ) {
						continue;
					}

					pListener.onChangePlayerFirepower( this._playerIndex, valAfter );
				}
			}

			return true;
		}

		/// <summary>
		/// ボム個数増加
		/// </summary>
		public bool addBomb( int val ) {
			// Same flow as addFirepower, applied to the maximum bomb count.
			int valBefore = this._paramData.total.param.bombMax;
			int valEquip = this._paramData.initWithEq.param.bombMax;
			int valLimit = this._paramData.limit.param.bombMax;

			int valAfter = clampPriorityMin( valBefore + val, valEquip, valLimit );

			if ( valBefore == valAfter ) {
				return false;
			}

			this._paramData.total.param.bombMax = valAfter;

			if ( this._pListeners != null ) {
				for ( int i = 0; i < this._pListeners.Length; i++ ) {
					IChangeParamsListener pListener = this._pListeners[ i ];
					if ( pListener == null ) {
						continue;
					}

					pListener.onChangePlayerBombMax( this._playerIndex, valAfter );
				}
			}

			return true;
		}

		/// <summary>
		/// スピードレベル上昇
		/// </summary>
		public bool addSpdLv( int val ) {
			int valBefore = this._paramData.total.param.speedLv;
			int valEquip = this._paramData.initWithEq.param.speedLv;
			int valLimit = this._paramData.limit.param.speedLv;

			int valAfter = clampPriorityMin( valBefore + val, valEquip, valLimit );

			if ( valBefore == valAfter ) {
				return false;
			}

			// Speed is recalculated right after the level changes, so the speed property stays in
			// step with speedLv.
			PlayerDefData data = SingletonBase< DefineManager >.getInstance().playerDef;

			this._paramData.total.param.speedLv = valAfter;
			this._paramData.total.calcSpeed( data );
			
			if ( this._pListeners != null ) {
				for ( int i = 0; i < this._pListeners.Length; i++ ) {
					IChangeParamsListener pListener = this._pListeners[ i ];
					if ( pListener == null ) {
						continue;
					}

					pListener.onChangePlayerSpeedLv( this._playerIndex, valAfter );
				}
			}

			return true;
		}

		/// <summary>
		/// 爆弾キックを設定する
		/// </summary>
		public bool setKickable( bool kickable ) {
			// 既に設定されている場合は無視
			if ( this._paramData.initWithEq.param.kickable ) {
				// When the baseline already grants kick, this call can neither grant it again nor
				// take it away.
				return false;
			}
			
			// 許可されないレベルなら無視
			if ( !this._paramData.limit.param.kickable ) {
				// The limit has to allow kick before either value can be set.
				return false;
			}
			
			bool valBefore = this._paramData.total.param.kickable;
			bool valAfter = kickable;

			// 変化なし
			if ( valBefore == valAfter ) {
				return false;
			}

			// Only a real change reaches the listeners; they receive the new flag value.
			this._paramData.total.param.kickable = valAfter;

			// 通知
			if ( this._pListeners != null ) {
				for ( int i = 0; i < this._pListeners.Length; i++ ) {
					IChangeParamsListener pListener = this._pListeners[ i ];
					if ( pListener == null ) {
						continue;
					}

					pListener.onChangePlayerKickable( this._playerIndex, valAfter );
				}
			}

			return true;
		}

		/// <summary>
		/// 爆弾パンチを設定する
		/// </summary>
		public bool setPunchable( bool punchable ) {
			// 既に設定されている場合は無視
			if ( this._paramData.initWithEq.param.punchable ) {
				// Mirrors setKickable: a punch flag granted by the baseline stays fixed, and a
				// disallowed limit or an unchanged value returns false without notifying anyone.
				return false;
			}

			// 許可されないレベルなら無視
			if ( !this._paramData.limit.param.punchable ) {
				return false;
			}
			
			bool valBefore = this._paramData.total.param.punchable;
			bool valAfter = punchable;

			// 変化なし
			if ( valBefore == valAfter ) {
				return false;
			}

			this._paramData.total.param.punchable = valAfter;

			// 通知
			if ( this._pListeners != null ) {
				for ( int i = 0; i < this._pListeners.Length; i++ ) {
					IChangeParamsListener pListener = this._pListeners[ i ];
					if ( pListener == null ) {
						continue;
					}

					pListener.onChangePlayerPunchable( this._playerIndex, valAfter );
				}
			}

			return true;
		}
    }
}
