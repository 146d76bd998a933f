/*
 * Runs the multiplayer battle scene: it builds battle units (one per player, or one per team when
 * the rule's team flag is set) and a referee that picks a winner from who is still alive, then
 * plays the result sequence through the nested ResultState. ResultState drives its own inner state
 * machine (start, rotateWinners, wait, end) and calls the subclass hooks in order: onStartResult
 * once, updateResult every frame, then onEndResult. Along the way the scene fills a shared
 * BattleLog with battle time, each player's action log and death reports, which the gems condition
 * later reads. createReferee expects the array that createBattleUnits returned under the same rule
 * flag.
 */
using System;
using UnityEngine;
using System.Linq;

/// <summary>
/// Implements Player.IActionListener with empty virtual handlers that subclasses may override; only
/// onPreDyingPlayer does work here.
/// </summary>
public abstract class AbstractMultiBattleSceneBase : AbstractBattleSceneBase, Player.IActionListener
{
	//=========================================================================
	// 定数宣言
	//=========================================================================
	protected class ResultState : IFsmState
	{
		//=========================================================================
		// 定数宣言
		//=========================================================================
		// Fsmの状態
		private struct STATE
		{
			/// <summary>
			/// Registered in this order in the ResultState constructor, so END sits at index 4 of
			/// the inner state array.
			/// </summary>
			public static readonly string INIT           = "init";
			public static readonly string START          = "start";
			public static readonly string ROTATE_WINNERS = "rotateWinners";
			public static readonly string WAIT           = "wait";
			public static readonly string END            = "end";
		}

		// サウンド
		private struct SE
		{
			/// <summary>
			/// Passed to the scene's playSe or to SoundManager.playAsBGM in execStart, depending on
			/// the outcome.
			/// </summary>
			public static readonly string SETTLEMENT = "SE_jingle_03";
			public static readonly string DRAW       = "SE_jingle_04";
			public static readonly string TIME_UP    = "SE_jingle_05";
			public static readonly string WIN        = "SE_jingle_07";
			public static readonly string LOSE       = "SE_jingle_08";
		}

		//=========================================================================
		// 変数宣言
		//=========================================================================
		// 結果演出のリザルトに表示される情報など
		public struct ResultParam
		{
			/// <summary>
			/// Used in the no-winner path as the set of players from which a random draw voice is
			/// picked.
			/// </summary>
			public Bit8 participatingPlayerIds;
			/// <summary>
			/// Null means no unit won; execStart then plays the draw or time-up presentation
			/// instead of the win one.
			/// </summary>
			public IBattleUnit winner;
			/// <summary>
			/// Only checked against zero in the no-winner path: above zero picks TIME_UP, otherwise
			/// DRAW.
			/// </summary>
			public float remainingTime;

			/// <summary>
			/// Called from ResultState.exit so a stale winner cannot carry over into the next
			/// result.
			/// </summary>
			public void reset()
			{
				participatingPlayerIds.clear();
				winner = null;
				remainingTime = 0.0f;
			}
		}

		// Fsm終了ステート
		private readonly int END_STATE_INDEX = 4;

		/// <summary>
		/// _fsm is this state's own inner state machine, separate from the outer FsmSystem passed
		/// into entry/execute/exit.
		/// </summary>
		private string _name = string.Empty;
		private AbstractMultiBattleSceneBase _scene = null;
		private FsmSystem _fsm = new FsmSystem();
		/// <summary>
		/// Held by value and replaced whole by setResultParam.
		/// </summary>
		private ResultParam _resultParam = default(ResultParam);

		/// <summary>
		/// _timer is shared by the rotate and wait steps and counts down in seconds of TimeAdapter
		/// delta time.
		/// </summary>
		private float _timer = 0.0f;
		/// <summary>
		/// Total length of the presentation. The rotate step uses _startPlayerAnimDelay of it and
		/// the wait step the rest, e.g. waitTime 5 and delay 2 give 2 s then 3 s.
		/// </summary>
		private float _waitTime = 0.0f;
		private float _startPlayerAnimDelay = 0.0f;
		/// <summary>
		/// Multiplied by frame delta time to get the Quaternion.Lerp factor, e.g. 5 × 0.02 s = 0.1
		/// per frame.
		/// </summary>
		private float _rotLerpBySec = 0.0f;

		// 勝敗が決まった際に鳴らすジングルのフェードアウトにかける時間
		private const float RESULT_JINGLE_FADE_TIME = 0.1f;


		/// <summary>
		/// The array order sets the state indices 0 to 4 that isState compares against.
		/// </summary>
		public ResultState()
		{
			_fsm.init( new FsmState[]
			{
				new FsmState( STATE.INIT,           null,               null,                null             ),
				new FsmState( STATE.START,          null,               execStart,           null             ),
				new FsmState( STATE.ROTATE_WINNERS, entryRotateWinners, execRotateWinners,   exitRotateWinners ),
				new FsmState( STATE.WAIT,           entryWait,          execWait,            null             ),
				new FsmState( STATE.END,            entryEnd,           null,                null             ),
			} );

			// Must match STATE.END's position in the array above, or execute would never see the
			// end state.
			this.END_STATE_INDEX = 4;

			_fsm.execute();							// scene側ではinitステートが破棄されるため1回更新しておく
		}

		//================================================================================
		// プロパティ
		//================================================================================
		public string name
		{
			get { return _name; }
		}

		//================================================================================
		// MonoBehaviourライク関数(Interface IFsmStateで定義)
		//================================================================================
		public void init( string stateName, AbstractMultiBattleSceneBase scene )
		{
			// Must be called before the state is entered, since every step returns early or skips
			// work while _scene is null.
			_name = stateName;
			_scene = scene;
		}

		/// <summary>
		/// Set the outcome here before the outer machine enters this state; execStart reads it on
		/// its first step.
		/// </summary>
		public void setResultParam( ResultParam resultParam )
		{
			_resultParam = resultParam;
		}

		/// <summary>
		/// Starts the presentation from START each time the outer machine enters this state.
		/// </summary>
		public void entry( FsmSystem fsm )
		{
			// initステートからのstart
			_fsm.setState( STATE.START );
		}

		/// <summary>
		/// Steps the inner machine once per outer tick until it reaches the END state; after that
		/// it no longer steps.
		/// </summary>
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{
			if ( _fsm.isState( this.END_STATE_INDEX ) )
			{
				return FsmSystem.ACTION.END;
			}
			else
			{
				_fsm.execute();
				return FsmSystem.ACTION.END;
			}
		}

		/// <summary>
		/// Puts the inner machine back at INIT and clears the result data, so a later entry begins
		/// again from START with fresh data.
		/// </summary>
		public void exit( FsmSystem fsm )
		{
			_fsm.setState( STATE.INIT );
			_fsm.execute();
			_fsm.execute();										// initから
			_resultParam.reset();
		}

		//================================================================================
		// 勝敗演出ステート
		//================================================================================
		private FsmSystem.ACTION execStart( FsmSystem param )
		{
			// Ends immediately if init was never called with a scene.
			if ( _scene == null )
			{
				return FsmSystem.ACTION.END;
			}

			// バトルログの収集
			collectBattleLogs();

			PlayerController player = _scene.player;
			BattleDefData data = DefineManager.getInstance().battleDef;

			// 全員生存してるかを見て、playerのanimを切り替える
			string seResultName = string.Empty;
			string seBgmName = string.Empty;
			IBattleUnit winner = _resultParam.winner;
			// No winner: a draw or time-out. Every live, started player gets the lose animation,
			// and the draw timings and LOSE jingle are used.
			if ( winner == null )
			{
				if ( _resultParam.remainingTime > 0.0f )
				{
					seResultName = ResultState.SE.TIME_UP;
				}
				else
				{
					seResultName = ResultState.SE.DRAW;

					// トロフィー用関数呼び出し
					TrophyManager.getInstance().FuncTimeOut();
				}

				for ( int i = 0; i < player.playerMax; i++ )
				{
					Player p = player.getPlayer( i );
					// Skips empty slots, players still flagged isInit and dead players, so only
					// active players are driven.
					if ( p == null || p.isInit || p.isDead )
					{
						continue;
					}
					// Hands control of the player to the presentation before any animation trigger
					// is set while entrusted.
					p.forceStartEntrustForProduction();
					p.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_LOSE );
				}

				// リザルトパラメータの設定（全滅時は別の設定を使用する）
				{
					// The draw timings come from battleDef's draw settings instead of the win
					// ones.
					_waitTime = data.multiDrawResultWaitTime;
					_startPlayerAnimDelay = data.multiDrawResultStartPlayerAnimDelay;
					_rotLerpBySec = data.multiDrawResultRotLerpBySec;
				}

				// 引き分け／全滅ボイス（誰かの）
				_scene.playPlayerVoiceRandom( Player.VOICE_TYPE.DRAW, _resultParam.participatingPlayerIds );
				seBgmName = ResultState.SE.LOSE;
			}
			else
			{
				// Winner case: members of the winning unit get a reset trigger and everyone else
				// the lose trigger. The win trigger comes later, in exitRotateWinners.
				seResultName = ResultState.SE.SETTLEMENT;

				// デフォルト
				for ( int i = 0; i < player.playerMax; i++ )
				{
					Player p = player.getPlayer( i );
					if ( p == null || p.isInit || p.isDead )
					{
						continue;
					}

					p.forceStartEntrustForProduction();

					// For example, a team unit holding players 0 and 2 resets players 0 and 2 and
					// gives players 1 and 3 the lose trigger.
					int ANIM_TRIG = ( winner.isExistPlayer(i) ) ? Player.ANIM.TRIG_RESET
																: Player.ANIM.TRIG_LOSE;
					p.setAnimTriggerWhileEntruct( ANIM_TRIG );
					// Bombs are removed only in the winner path, not in the draw path above.
					p.removeBombWhenEntrust();
				}

				// リザルトパラメータの設定
				{
					_waitTime = data.multiWinResultWaitTime;
					_startPlayerAnimDelay = data.multiWinResultStartPlayerAnimDelay;
					_rotLerpBySec = data.multiWinResultRotLerpBySec;
				}

				seBgmName = ResultState.SE.WIN;
			}

			// Both names are always set by the branches above; the empty checks only guard the
			// calls.
			if ( !string.IsNullOrEmpty( seResultName ) )
			{
				_scene.playSe( seResultName );
			}
			// The jingle is played as BGM with a 0.1 s fade, replacing whatever BGM was playing.
			if ( !string.IsNullOrEmpty( seBgmName ) )
			{
				// BGMは仕切り直し
				SoundManager.getInstance().playAsBGM( seBgmName, RESULT_JINGLE_FADE_TIME );
			}

			// リザルト開始
			_scene.onStartResult( _resultParam );

			// 次のステートへ進む
			param.next();

			// Returns CONTINUE after next(), while the timer-waiting branches of later steps
			// return END.
			return FsmSystem.ACTION.CONTINUE;
		}

		// 勝利（敗北）ダンス
		private void entryRotateWinners( FsmSystem param )
		{
			// タイマーのリセット
			_timer = _startPlayerAnimDelay;
		}

		/// <summary>
		/// Each frame it calls the subclass's updateResult, turns the winners toward the camera and
		/// counts down the start delay before moving on.
		/// </summary>
		private FsmSystem.ACTION execRotateWinners( FsmSystem param )
		{
			if ( _scene == null )
			{
				return FsmSystem.ACTION.END;
			}

			// リザルトの更新
			_scene.updateResult();

			float elapsedTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			// With no winner nothing is rotated; only the delay timer runs.
			if ( _resultParam.winner != null )
			{
				UnityEngine.Vector3 cameraPos = _scene.battleCamera.position;
				PlayerController pctrl = _scene.player;
				for ( int i = 0; i < pctrl.playerMax; i++ )
				{
					if ( !_resultParam.winner.isExistPlayer( i ) )
					{
						continue;
					}

					Player player = pctrl.getPlayer( i );
					if ( player == null )
					{
						continue;
					}

					// カメラの方で回転をさせる
					UnityEngine.Vector3 vec = cameraPos - player.pos;
					// Zeroing y keeps the turn horizontal, so players turn only around the
					// vertical axis.
					vec.y = 0.0f;
					UnityEngine.Quaternion lookRot = UnityEngine.Quaternion.LookRotation( vec.normalized, UnityEngine.Vector3.up );
					// Quaternion.Lerp clamps its factor to 0..1, so a large _rotLerpBySec or a
					// long frame snaps straight to facing the camera.
					UnityEngine.Quaternion rot = UnityEngine.Quaternion.Lerp( player.rot, lookRot, _rotLerpBySec * elapsedTime );
					player.setRotWhileEntruct( rot );
				}
			}

			// The timer started at _startPlayerAnimDelay in entryRotateWinners. At zero or below
			// the machine moves to WAIT.
			_timer -= elapsedTime;
			if ( _timer > 0.0f )
			{
				return FsmSystem.ACTION.END;
			}

			// 次のステートに進む
			param.next();

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Snaps each winner straight to facing the camera and fires the win trigger as the step
		/// ends, because the animation switch happens within one frame.
		/// </summary>
		private void exitRotateWinners( FsmSystem param )
		{
			if ( _scene == null || _resultParam.winner == null )
			{
				return;
			}

			// 1フレ中にdance->danceBattleの移行となるため、この時点で回転させておく
			IBattleUnit winner = _resultParam.winner;
			UnityEngine.Vector3 cameraPos = _scene.battleCamera.position;
			PlayerController pctrl = _scene.player;
			for ( int i = 0; i < pctrl.playerMax; i++ )
			{
				if ( !winner.isExistPlayer( i ) )
				{
					continue;
				}

				Player player = pctrl.getPlayer( i );
				if ( player == null )
				{
					continue;
				}

				// カメラの方で回転をさせる
				UnityEngine.Vector3 vec = cameraPos - player.pos;
				vec.y = 0.0f;
				UnityEngine.Quaternion lookRot = UnityEngine.Quaternion.LookRotation( vec.normalized, UnityEngine.Vector3.up );

				player.setRotWhileEntruct( lookRot );
				player.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_WIN );
			}
		}

		//================================================================================
		// 完了演出ステート
		//================================================================================
		private void entryWait( FsmSystem param )
		{
			// Only the part of _waitTime not already spent in the rotate step remains. If the
			// delay is longer than the wait, this goes negative and execWait advances on its first
			// tick.
			_timer = _waitTime - _startPlayerAnimDelay;

			IBattleUnit winner = _resultParam.winner;
			// The timer is set even without a winner, so draws still wait before END.
			if ( _scene == null || winner == null )
			{
				return;
			}

			// 勝利ボイス
			_scene.playPlayerVoiceRandom( Player.VOICE_TYPE.BATTLE_WIN, winner.getPlayerIds() );

			//トロフィー[功績]：勝利数を増やす場所
			Bit8 ids = winner.getPlayerIds();
			int idkeep = 0;
			// Walks indices upward, clearing each set bit it finds until none remain. With ids
			// {1,3}, indices 0 to 3 are visited, players 1 and 3 are credited, and the loop stops.
			while( ids.isUpAnyBit() ){
				if( ids.isUp(idkeep) ){
					ids.drop(idkeep);
					Player pl = _scene.player.getPlayer(idkeep);
					// Only players whose checkTrophy flag is set count toward the trophy.
					if( pl != null && pl.checkTrophy ){
						TrophyManager.getInstance().FuncPlayerWin(pl);
					}
				}
				idkeep++;
			}
		}

		/// <summary>
		/// Keeps calling updateResult until the remaining wait time runs out, then moves to END.
		/// </summary>
		private FsmSystem.ACTION execWait( FsmSystem param )
		{
			if ( _scene == null )
			{
				return FsmSystem.ACTION.END;
			}

			// リザルトの更新
			_scene.updateResult();

			// 経過時間を減らしていく
			_timer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

			// Returns END while waiting and CONTINUE once next() has been called.
			if ( _timer > 0.0f )
			{
				return FsmSystem.ACTION.END;
			}

			// 次のステートに進む
			param.next();

			return FsmSystem.ACTION.CONTINUE;
		}

		//================================================================================
		// 終了ステート
		//================================================================================
		private void entryEnd( FsmSystem param )
		{
			// onEndResult runs once, on entry to the END state.
			if ( _scene == null )
			{
				return;
			}

			// リザルト終了
			_scene.onEndResult();
		}

		//================================================================================
		// プライベート関数
		//================================================================================
		private void collectBattleLogs()
		{
			// Copies each existing player's action log into the scene's BattleLog under that
			// player's index.
			if ( _scene == null )
			{
				return;
			}

			PlayerController playerController = _scene.player;
			if ( playerController != null )
			{
				for ( int i = 0; i < playerController.playerMax; i++ )
				{
					Player player = playerController.getPlayer( i );
					if ( player == null )
					{
						continue;
					}

					Player.ActionLog actLog = player.getActionLog();
					_scene.setPlayerActionLog( i, actLog );
				}
			}
		}
	}



	//=========================================================================
	// 変数宣言
	//=========================================================================
	private ResultState _resultState = new ResultState();
	/// <summary>
	/// Gathers battle time, per-player action logs and death counts, and is passed whole to the
	/// gems condition in isMeetGemsAcquisition.
	/// </summary>
	private BattleLog _battleLog = new BattleLog();

	/// <summary>
	/// Stays null until createGemsAcquisitionCondition succeeds; while null, isMeetGemsAcquisition
	/// returns false.
	/// </summary>
	private MultiBattleGemsAcquisitionCondition _gemsAcquisitionCondition;

	//=========================================================================
	// プロパティ
	//=========================================================================
	protected ResultState resultState { get { return _resultState; } }

	//=========================================================================
	// ハンドラ
	//=========================================================================
	//--------------------------------------------------------------------
	// Player.IActionListener
	//--------------------------------------------------------------------
	public virtual void onStartPlayer( int playerIndex )			{}
	/// <summary>
	/// Empty default handlers, so subclasses override only the events they need.
	/// </summary>
	public virtual void onGetItem( int playerIndex, ItemTypedef.TYPE itemType, bool isPosi )					{}
	public virtual void onDropItem( int playerIndex, ItemTypedef.TYPE itemType )				{}
	public virtual void onPutBomb( int playerIndex )				{}
	public virtual void onPutSpecialBomb( int playerIndex )			{}
	public virtual void onFailedToInvokeSpecialSkill( int playerIndex ) {}
	public virtual void onKickBomb( int playerIndex )				{}
	public virtual void onPunchBomb( int playerIndex )				{}
	public virtual void onLiftBomb( int playerIndex )				{}
	public virtual void onThrowBomb( int playerIndex )				{}
	public virtual void onHitFire( int playerIndex, int fireInvokerIndex )		{}
	/// <summary>
	/// Records one death by another player in the battle log for every death except the excluded
	/// LEAP cases.
	/// </summary>
	public virtual void onPreDyingPlayer( int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex )	{
		// True for any cause other than LEAP, or for LEAP with a valid killer who is not the
		// victim. For example, LEAP with killer -1 gives false, and LEAP with killer 2 and victim
		// 0 gives true.
		Boolean isNotSuicide = cause != Player.COD.LEAP ||
							   ( killerIndex != -1 && playerIndex != killerIndex );
		if ( isNotSuicide )
		{
			// バトルログの機能追加：他人によるPreDye noticeをレポート
			_battleLog.addDeadByOtherPlayer(1);
		}
	}
	public virtual void onDeadPlayer( int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex )	{}


	//=========================================================================
	// protectedメンバ関数
	//=========================================================================
	protected abstract void onStartResult( ResultState.ResultParam resultParam );
	/// <summary>
	/// Called every frame by the rotate and wait steps of ResultState.
	/// </summary>
	protected abstract void updateResult();
	protected abstract void onEndResult();

	/// <summary>
	/// Returns BattleUnitTeam[] or BattleUnitIndividual[]; createReferee depends on that array type
	/// to pick a matching referee.
	/// </summary>
	protected IBattleUnit[] createBattleUnits()
	{
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();

		// チーム戦かどうかでユニット作成分岐
		bool isTeam = gameSceneManager.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );
		if ( isTeam )
		{
			return createTeamBattleUnits();
		}
		else
		{
			return createIndividualBattleUnits();
		}
	}

	/// <summary>
	/// Casts the array with as. An array built under the other rule setting fails the cast, and the
	/// referee comes back null.
	/// </summary>
	protected IBattleReferee createReferee( IBattleUnit[] battleUnits )
	{
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();

		// チーム戦かどうかでユニット作成分岐
		bool isTeam = gameSceneManager.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );
		if ( isTeam )
		{
			return createTeamReferee( battleUnits );
		}
		else
		{
			return createIndividualReferee( battleUnits );
		}
	}

	/// <summary>
	/// Returns the win count of the first unit containing the player, or 0 when no unit holds them
	/// or the array is null.
	/// </summary>
	protected int getPlayerWinCount( IBattleUnit[] battleUnits, int playerIndex )
	{
		if ( battleUnits == null )
		{
			return 0;
		}

		for ( int i = 0; i < battleUnits.Length; ++i )
		{
			IBattleUnit unit = battleUnits[i];
			if ( unit == null || !unit.isExistPlayer( playerIndex ) )
			{
				continue;
			}

			return unit.winCount;
		}

		return 0;
	}

	/// <summary>
	/// Linear search that skips null units, since unused team slots and missing players leave null
	/// entries.
	/// </summary>
	protected IBattleUnit findBattleUnitByPlayerIndex( IBattleUnit[] battleUnits, int playerIndex )
	{
		if ( battleUnits == null )
		{
			return null;
		}

		for ( int i = 0; i < battleUnits.Length; ++i )
		{
			IBattleUnit unit = battleUnits[i];
			if ( unit == null || !unit.isExistPlayer( playerIndex ) )
			{
				continue;
			}

			return unit;
		}

		return null;
	}

	//================================================================================
	// プライベート関数
	//================================================================================
	//-------------------------------------------------
	// バトルタイマー関連
	//-------------------------------------------------
	protected void addBattleTime( float time )
	{
		// Adds to the log's battle time, which the gems condition can read.
		_battleLog.addBattleTime( time );
	}

	//-------------------------------------------------
	// 操作ログ関連
	//-------------------------------------------------
	private void setPlayerActionLog( int playerIndex, Player.ActionLog actLog )
	{
		// Private, but ResultState reaches it because a nested class can access its outer class's
		// private members.
		_battleLog.setPlayerActionLog( playerIndex, actLog );
	}

	//-------------------------------------------------
	// GEMS演出判定関連
	//-------------------------------------------------
	protected void createGemsAcquisitionCondition( MultiMapInfoDataTable.MultiMapInfoData mapInfo, Bit8 npcIndecies )
	{
		// Without map info no condition is created, and gems acquisition then always reports
		// false.
		if ( mapInfo == null )
		{
			return;
		}

		_gemsAcquisitionCondition = MultiBattleGemsAcquisitionConditionFactory.createGetGemsAcquisitionCondition( mapInfo, SingletonBase<MapDataManager>.getInstance(), npcIndecies );
	}

	/// <summary>
	/// Evaluates the condition against the current battle log contents.
	/// </summary>
	protected bool isMeetGemsAcquisition()
	{
		if ( _gemsAcquisitionCondition == null )
		{
			return false;
		}

		return _gemsAcquisitionCondition.isEnable( _battleLog );
	}

	//================================================================================
	// プライベート関数
	//================================================================================
	//-------------------------------------------------
	// バトルユニット作成関連
	//-------------------------------------------------
	private BattleUnitTeam[] createTeamBattleUnits()
	{
		// Two passes: the first counts players per team to size each team array, the second fills
		// them, then a unit is made for each team that has players.
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();
		MoveSceneParam.MultiplayParam.PlayerParam[] plParams = gameSceneManager.param.multiplayParam.playerParams;
		MoveSceneParam.CharacterParam[] charaParams = gameSceneManager.param.characterParams;

		// まずは、チームごとにプレイヤーを分ける
		int[] teamPlayerCounts = new int[(int)TeamIndex.Num];
		// The loop stops at the shorter of the two parameter arrays.
		for ( int i = 0; i < plParams.Length && i < charaParams.Length; ++i )
		{
			if ( plParams == null || !plParams.isValidIndex( i ) ||
				 charaParams == null || !charaParams.isValidIndex( i ) )
			{
				continue;
			}

			BattleDef.CONTROL_TYPE controlType = charaParams[i].controlType;
			// Slots whose control type is INVALID or NONE are left out of every team.
			if ( controlType == BattleDef.CONTROL_TYPE.INVALID || controlType == BattleDef.CONTROL_TYPE.NONE )
			{
				continue;
			}

			int team = plParams[i].team;
			// Team numbers outside 0..TeamIndex.Num-1 are ignored. For example, teams 0, 1, 0 plus
			// one NONE slot give counts [2, 1].
			if ( !teamPlayerCounts.isValidIndex( team ) )
			{
				continue;
			}

			++teamPlayerCounts[team];
		}
		// Teams with no players keep a null entry here and later in the unit array.
		Player[][] teams = new Player[(int)TeamIndex.Num][];
		for ( int i = 0; i < teamPlayerCounts.Length; ++i )
		{
			int teamPlayerCount = teamPlayerCounts[i];	// ※コピー代入のため今のうちに保存しておく
			// Reusing the counter as a fill cursor means the second pass writes slots 0, 1, ... in
			// player-index order.
			teamPlayerCounts[i] = 0;					// このループで0初期化しておく

			if ( teamPlayerCount <= 0 )
			{
				continue;
			}

			teams[i] = new Player[teamPlayerCount];
		}

		// そしてチームごとに分けたプレイヤーを代入していく
		for ( int i = 0; i < plParams.Length && i < charaParams.Length; ++i )
		{
			if ( plParams == null || !plParams.isValidIndex( i ) ||
				 charaParams == null || !charaParams.isValidIndex( i ) )
			{
				continue;
			}

			BattleDef.CONTROL_TYPE controlType = charaParams[i].controlType;
			if ( controlType == BattleDef.CONTROL_TYPE.INVALID || controlType == BattleDef.CONTROL_TYPE.NONE )
			{
				continue;
			}

			int team = plParams[i].team;
			// Applies the same skip rules as the counting pass, so the counts and the filled slots
			// stay in step.
			if ( !teams.isValidIndex( team ) || !teamPlayerCounts.isValidIndex( team ) )
			{
				continue;
			}

			Player[] players = teams[team];
			int current = teamPlayerCounts[team];
			if ( players == null || !players.isValidIndex( current ) )
			{
				continue;
			}

			// The slot gets the live Player at index i from the scene's player controller.
			teams[team][current] = player.getPlayer( i );

			++teamPlayerCounts[team];								// 次にこのチームが出た場合のために+1
		}

		// 最後にチームを作って詰め込む
		BattleUnitTeam[] battleUnits = new BattleUnitTeam[(int)TeamIndex.Num];
		// Empty teams leave null entries. The referee and the lookup helpers skip nulls, so their
		// indices still match team numbers.
		for ( int i = 0; i < teams.Length; ++i )
		{
			Player[] teamPlayers = teams[i];
			if ( teamPlayers == null )
			{
				continue;
			}

			battleUnits[i] = new BattleUnitTeam( i, teamPlayers );
		}

		return battleUnits;
	}

	//-------------------------------------------------
	// 装備系アイテム
	//-------------------------------------------------
	protected void setupEquipmentItem()
	{
		// Looks up the current map's equipment item and adds it on top of each player's battle
		// items.
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();

		// マップの情報を引いてから
		MultiBattleEquipmentItemDataTable.MultiBattleEquipmentItemData equipmentItem = null;
		MultiBattleEquipmentItemDataTable equipTable = ResourceManager.getInstance().getAsset<MultiBattleEquipmentItemDataTable>( comBattleResHdl,"MultiBattleEquipmentItemDataTable" );
		if ( equipTable != null )
		{
			// The table is initialised only for this lookup and destroyed right after.
			equipTable.initTable();
			MapDataManager.MultiMapID mapId = gameSceneManager.param.mapParam.multiMapId;
			MultiMapInfoDataTable.MultiMapInfoData mapInfo = SingletonBase<MapDataManager>.getInstance().getMultiMapInfo( mapId );
			if ( mapInfo != null )
			{
				equipmentItem = equipTable.findByEquipmentItemKey( mapInfo.equipmentItem );
			}
			equipTable.destroyTable();
		}

		// バトルで持っていたアイテムに装備系アイテムを加算
		for ( int i = 0; i < player.playerMax; ++i )
		{
			Player p = player.getPlayer( i );
			if ( p == null )
			{
				continue;
			}

			PlayerItemBattle addedItem = new PlayerItemBattle();
			// Starts from a copy of the scene parameter's items for the same player index, so the
			// stored parameters are not changed by the addition.
			addedItem.copyFrom( gameSceneManager.param.items[i] );
			addedItem.addFrom( equipmentItem );

			p.setEquipmentItem( addedItem );
		}
	}

	//-------------------------------------------------
	// バトルユニット作成関連
	//-------------------------------------------------
	private BattleUnitIndividual[] createIndividualBattleUnits()
	{
		// Sized to playerMax, so the array index equals the player index. Missing players leave
		// nulls there.
		BattleUnitIndividual[] battleUnits = new BattleUnitIndividual[player.playerMax];
		for ( int i = 0; i < battleUnits.Length; ++i )
		{
			Player p = player.getPlayer( i );
			if ( p == null )
			{
				continue;
			}

			battleUnits[i] = new BattleUnitIndividual( p );
		}

		return battleUnits;
	}

	//-------------------------------------------------
	// Referee作成関連
	//-------------------------------------------------
	private BattleRefereeTeam createTeamReferee( IBattleUnit[] battleUnits )
	{
		// Fails with null when the units were built in individual mode.
		BattleUnitTeam[] teams = battleUnits as BattleUnitTeam[];
		if ( teams == null )
		{
			return null;
		}

		BattleRefereeTeam referee = new BattleRefereeTeam( teams );
		return referee;
	}

	private BattleRefereeIndividual createIndividualReferee( IBattleUnit[] battleUnits )
	{
		BattleUnitIndividual[] players = battleUnits as BattleUnitIndividual[];
		if ( players == null )
		{
			return null;
		}

		BattleRefereeIndividual referee = new BattleRefereeIndividual( players );
		return referee;
	}

	//-------------------------------------------------
	// オーバーライド
	//-------------------------------------------------
	protected override string getCharacterCockpitIconName( CharacterInfoDataTable.CharacterInfoData characterInfo )
	{
		// A null entry gives an empty icon name.
		if ( characterInfo == null )
		{
			return string.Empty;
		}
		return characterInfo.smallIcon;
	}

	/// <summary>
	/// Common view of a fighting side (one player or one team) used by the referee, the result
	/// sequence and the battle camera.
	/// </summary>
	protected interface IBattleUnit : BattleCameraController.ITargets
	{
		// ユニットのインデックス
		int unitIndex
		{
			get;
		}

		// 勝ち数
		int winCount
		{
			get;
		}

		// 勝ち数を増減する
		void addWinCount( int winCount );

		// 所属プレイヤーのインデックス群を返す
		Bit8 getPlayerIds();

		// 指定のプレイヤーが所属しているかを返す
		bool isExistPlayer( int playerIndex );
	}

	/// <summary>
	/// A single-player unit; its unit index is that player's index.
	/// </summary>
	protected class BattleUnitIndividual : IBattleUnit
	{
		private Player _player;
		private int _winCount;

		//--------------------------------------------------------------------
		// コンストラクタ
		//--------------------------------------------------------------------
		public BattleUnitIndividual( Player player )
		{
			_player = player;
		}

		//--------------------------------------------------------------------
		// プロパティ
		//--------------------------------------------------------------------
		public int unitIndex { get { return _player == null ? (int)InvalidIndex.VALUE : _player.playerIndex; } }
		public int winCount { get { return _winCount; } }
		/// <summary>
		/// A unit without a player reports not dead. Such units are never built, because
		/// createIndividualBattleUnits skips null players.
		/// </summary>
		public bool isDead { get { return _player == null ? false : _player.isDead; } }

		//------------------------------------------------------
		// IBattleUnit
		//------------------------------------------------------
		public void addWinCount( int winCount )
		{
			// Clamped at zero, so a negative amount can lower but never go below 0, e.g. 1 plus -3
			// gives 0.
			_winCount = Mathf.Max( _winCount + winCount, 0 );
		}

		public Bit8 getPlayerIds()
		{
			Bit8 ids = new Bit8();
			if ( _player == null )
			{
				return ids;
			}

			// Sets only this player's bit, which is empty when there is no player.
			ids.up(_player.playerIndex);
			return ids;
		}

		public bool isExistPlayer( int playerIndex )
		{
			if ( _player == null )
			{
				return false;
			}

			return _player.playerIndex == playerIndex;
		}

		//------------------------------------------------------
		// ITragets
		//------------------------------------------------------
		public int getCameraTargets( ref Vector3[] targets, int startIndex )
		{
			// Adds at most one camera target and returns how many were written.
			if ( targets == null || startIndex >= targets.Length ||
				 _player == null || _player.isInit || _player.isDead )
			{
				return 0;
			}

			targets[startIndex] = _player.pos;
			return 1;
		}
	}

	protected class BattleUnitTeam : IBattleUnit
	{
		/// <summary>
		/// The team index equals this unit's position in the array from createTeamBattleUnits.
		/// </summary>
		private int _teamIndex;
		private Player[] _members;

		private int _winCount;

		//--------------------------------------------------------------------
		// コンストラクタ
		//--------------------------------------------------------------------
		public BattleUnitTeam( int teamIndex, Player[] players )
		{
			_teamIndex = teamIndex;
			_members = players;
		}

		//--------------------------------------------------------------------
		// プロパティ
		//--------------------------------------------------------------------
		public int unitIndex { get { return _teamIndex; } }
		public int winCount { get { return _winCount; } }
		public Player[] members { get { return _members; } }

		//------------------------------------------------------
		// IBattleUnit
		//------------------------------------------------------
		public void addWinCount( int winCount )
		{
			// Same zero floor as the individual unit.
			_winCount = Mathf.Max( _winCount + winCount, 0 );
		}

		public Bit8 getPlayerIds()
		{
			Bit8 ids = new Bit8();
			if ( _members == null )
			{
				return ids;
			}

			// Null member slots are skipped when building the set.
			for ( int i = 0; i < _members.Length; ++i )
			{
				Player player = _members[i];
				if ( player == null )
				{
					continue;
				}

				ids.up(player.playerIndex);
			}

			return ids;
		}

		public bool isExistPlayer( int playerIndex )
		{
			if ( _members == null )
			{
				return false;
			}

			for ( int i = 0; i < _members.Length; ++i )
			{
				Player player = _members[i];
				if ( player == null || player.playerIndex != playerIndex )
				{
					continue;
				}

				return true;
			}

			return false;
		}

		//------------------------------------------------------
		// ITragets
		//------------------------------------------------------
		public int getCameraTargets( ref Vector3[] targets, int startIndex )
		{
			if ( targets == null || startIndex >= targets.Length || _members == null )
			{
				return 0;
			}

			// 初期化されていない or 死亡しているプレイヤーは注視しない
			int registed = 0;
			// Stops once the targets array is full. With length 4, startIndex 3 and two live
			// members, it writes one position and returns 1.
			for ( int i = 0; i < _members.Length && startIndex + registed < targets.Length; ++i )
			{
				Player player = _members[i];
				if ( player == null || player.isInit || player.isDead )
				{
					continue;
				}
				else
				{
					targets[startIndex + registed] = player.pos;
					++registed;
				}
			}

			return registed;
		}

		// 生存しているプレイヤー数を返す
		public int getLiveCount()
		{
			// Unlike getCameraTargets, this counts players still flagged isInit as alive; only
			// null and dead members are excluded.
			if ( _members == null )
			{
				return 0;
			}

			int count = 0;
			for ( int i = 0; i < _members.Length; ++i )
			{
				Player player = _members[i];
				if ( player == null || player.isDead )
				{
					continue;
				}

				++count;
			}

			return count;
		}
	}

	/// <summary>
	/// The true/false result tells whether the battle is over; a null winner with true means a
	/// draw.
	/// </summary>
	protected interface IBattleReferee
	{
		// 勝者を判定する なお、決着が付かなかった場合はfalseを返し、この時、winnerはnullとなる
		bool judge( out IBattleUnit winner );
	}

	protected class BattleRefereeIndividual : IBattleReferee
	{
		private BattleUnitIndividual[] _players;

		//--------------------------------------------------------------------
		// コンストラクタ
		//--------------------------------------------------------------------
		public BattleRefereeIndividual( BattleUnitIndividual[] players )
		{
			_players = players;
		}

		//--------------------------------------------------------------------
		// IBattleReferee
		//--------------------------------------------------------------------
		public bool judge( out IBattleUnit winner )
		{
			// Set first so every return path leaves winner assigned.
			winner = null;

			if ( _players == null )
			{
				return false;
			}

			// With one unit alive, that unit wins. With none alive, the result is true with a null
			// winner (a draw). With two or more alive, the result is false and the battle goes on.
			int aliveCount = 0;
			BattleUnitIndividual maybeWinner = null;
			for ( int i = 0; i < _players.Length; ++i )
			{
				BattleUnitIndividual p = _players[i];
				if ( p == null || p.isDead )
				{
					continue;
				}

				maybeWinner = p;
				++aliveCount;
			}

			// ２人以上残っていたらまだまだってことで
			if ( aliveCount == 1 )
			{
				winner = maybeWinner;
			}

			return aliveCount < 2;
		}
	}

	protected class BattleRefereeTeam : IBattleReferee
	{
		private BattleUnitTeam[] _teams;

		//--------------------------------------------------------------------
		// コンストラクタ
		//--------------------------------------------------------------------
		public BattleRefereeTeam( BattleUnitTeam[] teams )
		{
			_teams = teams;
		}

		//--------------------------------------------------------------------
		// IBattleReferee
		//--------------------------------------------------------------------
		public bool judge( out IBattleUnit winner )
		{
			// Same rule as the individual referee, with a team counting as alive while
			// getLiveCount is above zero.
			winner = null;

			if ( _teams == null )
			{
				return false;
			}

			int aliveCount = 0;
			BattleUnitTeam maybeWinner = null;
			for ( int i = 0; i < _teams.Length; ++i )
			{
				BattleUnitTeam t = _teams[i];
				// Null entries from empty teams are skipped.
				if ( t == null || t.getLiveCount() <= 0 )
				{
					continue;
				}

				++aliveCount;
				maybeWinner = t;
			}

			// ２人以上残っていたらまだまだってことで
			if ( aliveCount == 1 )
			{
				winner = maybeWinner;
			}

			return aliveCount < 2;
		}
	}
}
