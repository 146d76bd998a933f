/*
 * Runs a grand-prix team battle scene as one outer state machine. It loads and builds the stage,
 * plays a start demo that drops each team's characters in, runs timed rounds and shows each
 * round's result. It then either resets the stage for another round or plays the match result
 * demo. Each phase is a nested IFsmState with its own inner FsmSystem, and a phase moves the outer
 * machine on by calling back into the scene: startBattle, startBattleResult, startMatchResult,
 * startReset, startRematch. All phases share the Controllers bundle, rule and UI wired in
 * entryInit, and the demo phases borrow player models and return them on exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GPTEAM_TYPE = MoveSceneParam.GPTeamParam.TEAM_TYPE;

/// <summary>
/// GPのバトルシーン基底
/// ここでステートを切り替えて、バトルの流れを作る
/// </summary>
abstract public class AbstractGPBattleSceneBase : AbstractBattleSceneBase
{
	/// <summary>
	/// 各ステートの名前
	/// </summary>
	private struct STATE
	{
		/// <summary>
		/// These names label the outer states, are passed to the nested phase objects and creation
		/// states as their names, and are what moveScene tests when it checks for START_DEMO and
		/// END.
		/// </summary>
		public static readonly string LOAD					= "load";
		public static readonly string INIT					= "init";
		public static readonly string LOAD_NPC_AI			= "loadNpcAi";
		public static readonly string PRE_CREATE			= "preCreate";
		public static readonly string CREATE_BLOCK_TABLE	= "createBattleBlock";
		public static readonly string CREATE_STAGE			= "createBattleStage";
		public static readonly string CREATE_UNIT			= "createBattleUnit";
		public static readonly string POST_CREATE			= "postCreate";
		public static readonly string START_DEMO			= "startDemo";
		public static readonly string BATTLE				= "battle";
		public static readonly string BATTLE_RESULT			= "battleResult";
		public static readonly string MATCH_RESULT			= "matchResult";
		public static readonly string RESET					= "reset";
		public static readonly string REMATCH				= "rematch";
		public static readonly string END					= "end";
	};

	/// <summary>
	/// 三重記号が付いたSE再生ラベル
	/// </summary>
	private struct SE
	{
		/// <summary>
		/// Started by playCheerLoopSe at the end of the start demo and stopped through the stored
		/// id by stopCheerLoopSe, either in the match result demo or when the scene closes.
		/// </summary>
		public const string CHEER_LOOP = "SE_btl_kasnei_03";
	}

	/// <summary>
	/// 各コントローラーまとめ
	/// </summary>
	protected struct Controllers
	{
		/// <summary>
		/// Filled once in entryInit and handed by value to the battle, battle result, match result
		/// and reset phases; the struct is copied, but every field is a reference, so all phases
		/// act on the same controller objects.
		/// </summary>
		public BattleInputController	battleInput;
		public PlayerRespawnController	playerRespawn;
		public InstantController		instant;
		public BlockController			block;
		public ItemController			item;
		public BombController			bomb;
		public FireController			fire;
		public PlayerController			player;
		public PlayerItemDropController	playerItemDrop;
		public BattleCameraController	battleCamera;
		public InfluenceMap				influenceMap;
		public NPCController			npc;
		public GPBattleEffectController	battleEffect;

		/// <summary>
		/// 引数用情報作成
		/// </summary>
		/// <returns>作成したシーン情報</returns>
		public static Controllers create()
		{
			// Starts with every checked reference null, so a phase that never received controllers
			// fails isValid and its entry returns without starting its inner flow.
			return new Controllers()
			{
				battleInput		= null,
				playerRespawn	= null,
				instant			= null,
				block			= null,
				item			= null,
				bomb			= null,
				fire			= null,
				player			= null,
				playerItemDrop	= null,
				battleCamera	= null,
				influenceMap	= null,
				npc				= null,
			};
		}
		/// <summary>
		/// 中身がないものがあったらエラーを表示して無効にする
		/// </summary>
		/// <returns>true:正常</returns>
		public bool isValid()
		{
			// Used as a gate by every phase entry and by pause and resume; a single null
			// controller in the checked list makes the whole bundle invalid.
			return
				battleInput			!= null &&
				playerRespawn		!= null &&
				instant				!= null &&
				block				!= null &&
				item				!= null &&
				bomb				!= null &&
				fire				!= null &&
				player				!= null &&
				playerItemDrop		!= null &&
				battleCamera		!= null &&
				influenceMap		!= null &&
				npc					!= null;
		}
		/// <summary>
		/// 有効じゃないものの確認用
		/// </summary>
		/// <param name="errorMessagePrefix">エラーメッセージの先頭に置くメッセージ</param>
		public void dumpError( string errorMessagePrefix )
		{
		}
	};

	/// <summary>
	/// バトル終了時のプレイヤー情報
	/// </summary>
	protected struct BattleResultParam
	{
		/// <summary>
		/// 勝利したチーム
		/// </summary>
		public GPTEAM_TYPE	winnerTeam;
		/// <summary>
		/// パーフェクトチーム
		/// </summary>
		public GPTEAM_TYPE	perfectTeam;

		/// <summary>
		/// 引数用情報作成
		/// </summary>
		/// <returns>作成したシーン情報</returns>
		public static BattleResultParam create()
		{
			// After reset both teams are INVALID, which the battle result phase reads as a drawn
			// round and as no perfect team.
			BattleResultParam brp = new BattleResultParam();
			brp.reset();
			return brp;
		}
		/// <summary>
		/// リセット
		/// </summary>
		public void reset()
		{
			// INVALID is also what judgeBattle leaves when the round has no winner, so the two
			// cases look the same to the result phase.
			winnerTeam	= GPTEAM_TYPE.INVALID;
			perfectTeam	= GPTEAM_TYPE.INVALID;
		}
	}


	/// <summary>
	/// Switches one demo camera, its animator and a row of per-slot listeners between a stop state
	/// and a play state; StartDemoState and AbstractMatchResultState each own one and swap demo
	/// settings in through initDemoSettings.
	/// </summary>
	private class GPDemoPlayer
	{
		/// <summary>
		/// Holds the indices returned by add in the constructor; the field is readonly, so those
		/// indices can only be set there.
		/// </summary>
		private readonly State STATE;
		/// <summary>
		/// デモ中の状態
		/// </summary>
		private struct State
		{
			public int STOP;
			public int PLAY;
		}

		/// <summary>
		/// デモイベントリスナー
		/// Indexはプレイヤーのインデックスを参照
		/// </summary>
		public interface IDemoEventListener
		{
			/// <summary>
			/// 開始時処理
			/// </summary>
			void onDemoPlayStart();
			/// <summary>
			/// 更新処理
			/// </summary>
			void onDemoPlayUpdate();
			/// <summary>
			/// 停止時の処理
			/// </summary>
			void onDemoStop();
			/// <summary>
			/// ポーズ時の処理
			/// </summary>
			void onDemoPause();
			/// <summary>
			/// ポーズ解除時の処理
			/// </summary>
			void onDemoResume();
		}

		/// <summary>
		/// 準備用データ
		/// </summary>
		public struct DemoSettings
		{
			/// <summary>
			/// カメラアニメーション
			/// </summary>
			public Animator	cameraAnim;
			/// <summary>
			/// カメラ
			/// </summary>
			public Camera	camera;
			/// <summary>
			/// イベントリスナー
			/// </summary>
			public IDemoEventListener[]	eventListeners;

			/// <summary>
			/// 作成
			/// </summary>
			/// <returns>デモ設定</returns>
			public static DemoSettings create()
			{
				return new DemoSettings(){
					camera			= null,
					cameraAnim		= null,
					eventListeners	= null,
				};
			}

			/// <summary>
			/// リセット
			/// </summary>
			public void reset()
			{
				camera			= null;
				cameraAnim		= null;
				eventListeners	= null;
			}
		}

		/// <summary>
		/// The owner calls update every frame; play and stop switch this machine and execute it
		/// straight away.
		/// </summary>
		private FsmSystem _fsm = new FsmSystem();
		private DemoSettings _demoSettings = DemoSettings.create();

		/// <summary>
		/// Set only by pause and resume, and only when a camera animator exists; while set,
		/// execPlay stops forwarding updates, so listener timers and falls freeze together with the
		/// camera animation.
		/// </summary>
		private bool _isPause;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GPDemoPlayer()
		{
			// Stop has no exec, so a stopped demo does nothing per frame; play has no exit, so all
			// stop handling lives in entryStop.
			_fsm.init( 2 );
			STATE.STOP	= _fsm.add( new FsmState( "stop",	entryStop,		null,		null ) );
			STATE.PLAY	= _fsm.add( new FsmState( "play",	entryPlay,		execPlay,	null ) );
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void update()
		{
			// The owning phases call this before their own inner machine, so listener updates land
			// before that phase's timers in the same frame.
			_fsm.execute();
		}

		/// <summary>
		/// イベントなどの初期化
		/// </summary>
		/// <param name="demoSettings">デモの設定情報</param>
		public void initDemoSettings( DemoSettings demoSettings )
		{
			// 演じてる状態をとめる
			stop();

			// いったん設定して、演じてる状態を通す
			_demoSettings = demoSettings;
		}
		/// <summary>
		/// リセット
		/// </summary>
		public void reset()
		{
			// Stops while the old settings are still set, so their camera and listeners get their
			// stop handling, then drops the references and the pause flag.
			stop();
			_demoSettings.reset();
			_isPause = false;
		}
		/// <summary>
		/// 開始
		/// </summary>
		public void play()
		{
			// execute follows setState directly so the play entry (demo camera on, onDemoPlayStart
			// for every listener) is processed in this call instead of on the owner's next update.
			_fsm.setState( STATE.PLAY );
			_fsm.execute();
		}
		/// <summary>
		/// 終了
		/// </summary>
		public void stop()
		{
			// Same pattern as play; entryStop runs with whatever settings are current, which is
			// why initDemoSettings stops before it replaces them.
			_fsm.setState( STATE.STOP );
			_fsm.execute();
		}
		/// <summary>
		/// ポーズ
		/// </summary>
		public void pause()
		{
			// Without a camera animator the method returns before touching anything else, so
			// neither the pause flag nor the listeners change.
			Animator camAnim = _demoSettings.cameraAnim;
			if( camAnim == null )
			{
				return;
			}
			// Speed 0 freezes the camera animation where it stands; resume puts it back to speed
			// 1.
			camAnim.speed = 0;

			_isPause = true;

			IDemoEventListener[] eventListeners = _demoSettings.eventListeners;
			if( eventListeners == null )
			{
				return;
			}
			// Null slots are skipped because copyToDemoSettings leaves a slot empty when the demo
			// data has no pivot for that index.
			for( int i = 0; i < eventListeners.Length; ++i )
			{
				IDemoEventListener listner = eventListeners[i];
				if( listner == null )
				{
					continue;
				}
				listner.onDemoPause();
			}
		}
		/// <summary>
		/// ポーズ解除
		/// </summary>
		public void resume()
		{
			// Mirrors pause: with no camera animator nothing is resumed, including the listeners
			// and the pause flag.
			Animator camAnim = _demoSettings.cameraAnim;
			if( camAnim == null )
			{
				return;
			}
			camAnim.speed = 1;

			_isPause = false;

			IDemoEventListener[] eventListeners = _demoSettings.eventListeners;
			if( eventListeners == null )
			{
				return;
			}
			for( int i = 0; i < eventListeners.Length; ++i )
			{
				IDemoEventListener listner = eventListeners[i];
				if( listner == null )
				{
					continue;
				}
				listner.onDemoResume();
			}
		}

		/// <summary>
		/// Entering stop hides the demo camera and animator and sends each listener back to its own
		/// init state.
		/// </summary>
		private void entryStop( FsmSystem fsm )
		{
			setCameraActive( false );

			IDemoEventListener[] eventListeners = _demoSettings.eventListeners;
			if( eventListeners == null )
			{
				return;
			}
			for( int i = 0; i < eventListeners.Length; ++i )
			{
				IDemoEventListener listner = eventListeners[i];
				if( listner == null )
				{
					continue;
				}
				listner.onDemoStop();
			}
		}
		/// <summary>
		/// Entering play shows the demo camera and animator, then lets each listener show its model
		/// and pick its first state.
		/// </summary>
		private void entryPlay( FsmSystem fsm )
		{
			setCameraActive( true );

			IDemoEventListener[] eventListeners = _demoSettings.eventListeners;
			if( eventListeners == null )
			{
				return;
			}
			for( int i = 0; i < eventListeners.Length; ++i )
			{
				IDemoEventListener listner = eventListeners[i];
				if( listner == null )
				{
					continue;
				}
				listner.onDemoPlayStart();
			}
		}
		/// <summary>
		/// Called once per update while playing; when paused it returns before forwarding, so no
		/// listener advances.
		/// </summary>
		private FsmSystem.ACTION execPlay( FsmSystem fsm )
		{
			if( _isPause )
			{
				return FsmSystem.ACTION.END;
			}

			IDemoEventListener[] eventListeners = _demoSettings.eventListeners;
			if( eventListeners == null )
			{
				return FsmSystem.ACTION.END;
			}
			for( int i = 0; i < eventListeners.Length; ++i )
			{
				IDemoEventListener listner = eventListeners[i];
				if( listner == null )
				{
					continue;
				}
				listner.onDemoPlayUpdate();
			}

			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// Both camera and animator must be present; if either one is missing neither is switched.
		/// </summary>
		private void setCameraActive( bool active )
		{
			Camera			cam			= _demoSettings.camera;
			Animator		camAnim		= _demoSettings.cameraAnim;
			if( cam == null || camAnim == null )
			{
				return;
			}
			cam.enabled		= active;
			camAnim.enabled	= active;
		}
	};  // private class GPDemoPlayer


	/// <summary>
	/// スタートデモのイベンドリスナー
	/// 落ちてくるディレクションを担当する
	/// </summary>
	private class StartDemoEventListener : GPDemoPlayer.IDemoEventListener
	{
		private readonly State STATE;
		/// <summary>
		/// スタートデモ中の状態
		/// </summary>
		private struct State
		{
			public int	INIT;
			public int	FALL_DOWN;
			public int	LANDING;
		}

		private struct SE
		{
			public const string LANDING = "SE_btl_cmn_54";
		}

		/// <summary>
		/// Borrowed from a player by StartDemoState.entry; this listener only shows, moves and
		/// animates it and never gives it back.
		/// </summary>
		private Player.CharacterModel	_playerModel;
		private Transform				_playerPivot;

		private FsmSystem _fsm = new FsmSystem();

		/// <summary>
		/// Seconds since the fall began; the fall speed is proportional to it, so the model
		/// accelerates.
		/// </summary>
		private float	_fallTime;
		/// <summary>
		/// Height above the pivot where the model starts; copyToDemoSettings reads it from
		/// playerHeightsWhenStartDemo for this slot, or uses 0.
		/// </summary>
		private float	_fallHight;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="playerModel">キャラモデル</param>
		/// <param name="playerPivot">ピポットトランスフォーム</param>
		/// <param name="fallHight">落下させる高さ</param>
		public StartDemoEventListener( Player.CharacterModel playerModel, Transform playerPivot, float fallHight )
		{
			_playerModel	= playerModel;
			_playerPivot	= playerPivot;
			_fallHight		= fallHight;

			// States are added in fall order because execFallDown advances with next() from the
			// fall into the landing state.
			_fsm.init( 3 );
			STATE.INIT		= _fsm.add( new FsmState( "init",		null,			null,			null ) );
			STATE.FALL_DOWN	= _fsm.add( new FsmState( "fallDown",	entryFallDown,	execFallDown,	null ) );
			STATE.LANDING	= _fsm.add( new FsmState( "landing",	entryLanding,	null,			null ) );
		}

		/// <summary>
		/// デモ開始時処理
		/// </summary>
		public void onDemoPlayStart()
		{
			// The model was hidden when StartDemoState detached it, so it is activated and made
			// visible by scale before the fall.
			if( _playerModel != null )
			{
				GameObject activeModel = _playerModel.model;
				if( activeModel != null )
				{
					activeModel.SetActive( true );
				}
				_playerModel.setVisibleByScale( true );
			}

			// Only selects the state; the fall entry runs on the next onDemoPlayUpdate, when
			// GPDemoPlayer forwards its update.
			_fsm.setState( STATE.FALL_DOWN );
		}
		/// <summary>
		/// デモ中処理
		/// </summary>
		public void onDemoPlayUpdate()
		{
			_fsm.execute();
		}
		/// <summary>
		/// デモ停止時処理
		/// </summary>
		public void onDemoStop()
		{
			// Init has no handlers, so returning to it stops the fall and leaves the model where
			// it is.
			_fsm.setState( STATE.INIT );
			_fsm.execute();
		}

		/// <summary>
		/// デモポーズ時処理
		/// </summary>
		public void onDemoPause()
		{
			if( _playerModel == null )
			{
				return;
			}
			// Speed 0 freezes the character animation; the fall itself is frozen separately
			// because execPlay stops forwarding updates while paused.
			_playerModel.setAnimSpeed( 0 );
		}
		/// <summary>
		/// デモポーズ解除時処理
		/// </summary>
		public void onDemoResume()
		{
			if( _playerModel == null )
			{
				return;
			}
			_playerModel.setAnimSpeed( 1.0f );
		}

		/// <summary>
		/// The fall clock is reset even when there is no model, so a later play starts from zero.
		/// </summary>
		private void entryFallDown( FsmSystem fsm )
		{
			_fallTime = 0;
			if( _playerModel == null )
			{
				return;
			}
			// Starts the bounce animation that entryLanding ends with its own trigger.
			_playerModel.setAnimTrigger( Player.ANIM.TRIG_START_BOUND );

			if( _playerPivot == null )
			{
				return;
			}

			GameObject modelObj = _playerModel.model;
			if( modelObj == null )
			{
				return;
			}
			Transform modelTransform = modelObj.transform;
			if( modelTransform == null )
			{
				return;
			}

			// Places the model straight above its pivot with the pivot's rotation. Example: a
			// pivot at y 2 with a fall height of 8 puts the model at y 10.
			Vector3 beforeFallPos = _playerPivot.position;
			beforeFallPos.y += _fallHight;
			modelTransform.position = beforeFallPos;
			modelTransform.rotation = _playerPivot.rotation;
		}
		private FsmSystem.ACTION execFallDown( FsmSystem fsm )
		{
			if( _playerModel == null || _playerPivot == null )
			{
				return FsmSystem.ACTION.END;
			}
			GameObject modelObj = _playerModel.model;
			if( modelObj == null )
			{
				return FsmSystem.ACTION.END;
			}
			Transform modelTransform = modelObj.transform;
			if( modelTransform == null )
			{
				return FsmSystem.ACTION.END;
			}

			// Uses Unity's Time.deltaTime, not the TimeAdapter the scene phases use.
			_fallTime += Time.deltaTime;
			float power = 0;
			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			if( def != null )
			{
				// Speed is gravity times elapsed time, so the drop is about gravity·t²/2, and the
				// model only moves down when gravityWhenStartDemo is negative. Example: gravity
				// -16 and a height of 8 reach the pivot after about 1 second. Without define data
				// the speed stays 0 and the model hangs in the air.
				power = def.gravityWhenStartDemo * _fallTime;
			}

			Vector3 pos = modelTransform.position;
			pos.y += power * Time.deltaTime;

			Vector3 pivotPos = _playerPivot.position;
			// A step that reaches or passes the pivot is clamped to the pivot exactly, and the
			// landing is entered with next(), returning CONTINUE where a normal frame returns END.
			if( pos.y <= pivotPos.y )
			{
				// プレイヤーからピタッと止める
				modelTransform.position = pivotPos;
				fsm.next();
				return FsmSystem.ACTION.CONTINUE;
			}
			modelTransform.position = pos;

			return FsmSystem.ACTION.END;
		}
		private void entryLanding( FsmSystem fsm )
		{
			// Plays the landing sound once per landing and ends the bounce animation.
			SingletonBaseWithGameObject<SoundManager>.getInstance().play( SE.LANDING );
			if( _playerModel != null )
			{
				_playerModel.setAnimTrigger( Player.ANIM.TRIG_END_BOUND );
			}
		}
	};  // private class StartDemoEventListener : GPDemoPlayer.IDemoEventListener

	/// <summary>
	/// リザルト中のイベントリスナー
	/// 待機させてから勝利モーションさせるのを担当する
	/// </summary>
	private class ResultDemoEventListener : GPDemoPlayer.IDemoEventListener
	{
		private readonly State STATE;
		/// <summary>
		/// リザルトデモ中の状態
		/// </summary>
		private struct State
		{
			public int INIT;
			public int IDLE;
			public int WIN;
		}

		private readonly Player.CharacterModel	_playerModel;
		private readonly Transform				_playerPivot;
		/// <summary>
		/// Seconds the model idles at its pivot before the win animation, taken per slot from
		/// winPauseWaitTimesWhenResultDemo, or 0.
		/// </summary>
		private readonly float					_winPauseWaitTime;
		/// <summary>
		/// Only slot 0 receives a speaker, so one win voice plays per demo.
		/// </summary>
		private readonly Player					_speaker;

		private FsmSystem	_fsm = new FsmSystem();

		private float	_tmpTimer;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="playerModel">キャラモデル</param>
		/// <param name="playerPivot">ピポットトランスフォーム</param>
		/// <param name="winPauseWaitTime">勝利後、モデルを止める待ち時間</param>
		/// <param name="speaker">このデモ終了時に再生する音声の再生主</param>
		public ResultDemoEventListener( Player.CharacterModel playerModel, Transform playerPivot, float winPauseWaitTime, Player speaker )
		{
			_playerModel		= playerModel;
			_playerPivot		= playerPivot;
			_winPauseWaitTime	= winPauseWaitTime;
			_speaker			= speaker;

			// Idle leads to win with next() when its timer runs out; win has no exec, so the model
			// stays in the win animation until stop.
			_fsm.init( 3 );
			STATE.INIT	= _fsm.add( new FsmState( "init",	null,		null,		null ) );
			STATE.IDLE	= _fsm.add( new FsmState( "idle",	entryIdle,	execIdle,	null ) );
			STATE.WIN	= _fsm.add( new FsmState( "win",	entryWin,	null,		null ) );
		}

		/// <summary>
		/// デモ開始時処理
		/// </summary>
		public void onDemoPlayStart()
		{
			if( _playerModel != null )
			{
				GameObject activeModel = _playerModel.model;
				if( activeModel != null )
				{
					activeModel.SetActive( true );
				}
				_playerModel.setVisibleByScale( true );
			}

			// Only selects the idle state; it is entered on the next forwarded update.
			_fsm.setState( STATE.IDLE );
		}
		/// <summary>
		/// デモ中処理
		/// </summary>
		public void onDemoPlayUpdate()
		{
			_fsm.execute();
		}
		/// <summary>
		/// デモ停止時処理
		/// </summary>
		public void onDemoStop()
		{
			_fsm.setState( STATE.INIT );
			_fsm.execute();
		}

		/// <summary>
		/// デモポーズ時処理
		/// </summary>
		public void onDemoPause()
		{
			if( _playerModel == null )
			{
				return;
			}
			_playerModel.setAnimSpeed( 0 );
		}
		/// <summary>
		/// デモポーズ解除時処理
		/// </summary>
		public void onDemoResume()
		{
			if( _playerModel == null )
			{
				return;
			}
			_playerModel.setAnimSpeed( 1.0f );
		}

		/// <summary>
		/// Starts the countdown before the model checks, so a missing model still waits its full
		/// time before the win voice.
		/// </summary>
		private void entryIdle( FsmSystem fsm )
		{
			_tmpTimer = _winPauseWaitTime;
			if( _playerModel == null )
			{
				return;
			}
			// The reset trigger clears whatever animation the model had in battle before it is
			// posed on the pivot.
			_playerModel.setAnimTrigger( Player.ANIM.TRIG_RESET );

			GameObject modelObj = _playerModel.model;
			if( modelObj == null )
			{
				return;
			}
			Transform modelTransform = modelObj.transform;
			if( modelTransform == null || _playerPivot == null )
			{
				return;
			}

			// Snaps the model onto the pivot with the pivot's rotation.
			modelTransform.position = _playerPivot.position;
			modelTransform.rotation = _playerPivot.rotation;
		}
		private FsmSystem.ACTION execIdle( FsmSystem fsm )
		{
			// Counts down with Unity's Time.deltaTime; a wait of 0 or less moves on at the first
			// update. Example: a wait of 0.5 at 60 frames per second reaches win on about the 30th
			// update.
			_tmpTimer -= Time.deltaTime;
			if( _tmpTimer > 0 )
			{
				return FsmSystem.ACTION.END;
			}
			fsm.next();
			return FsmSystem.ACTION.END;
		}
		private void entryWin( FsmSystem fsm )
		{
			if( _playerModel != null )
			{
				_playerModel.setAnimTrigger( Player.ANIM.TRIG_WIN );
			}

			if( _speaker != null )
			{
				// The speaker is the first player of the winning team found by
				// AbstractMatchResultState.onScreenClose, or null.
				_speaker.playVoice( Player.VOICE_TYPE.MATCH_WIN );
			}
		}
	};  // private class ResultDemoEventListener : GPDemoPlayer.IDemoEventListener


	/// <summary>
	/// チームのデモ
	/// 移動してきたエンブレムをスクリーン中央で止め
	/// プレイヤーネームを表示する
	/// </summary>
	private class TeamDemoState : IFsmState
	{
		/// <summary>
		/// Callback時に呼ばれるデリゲート
		/// </summary>
		public delegate void OnScreenOpen();
		/// <summary>
		/// Callback時に呼ばれるデリゲート
		/// </summary>
		public delegate void OnScreenClose();

		/// <summary>
		/// Callback情報
		/// </summary>
		public struct Callbacks
		{
			/// <summary>
			/// 開いた時
			/// </summary>
			public OnScreenOpen onScreenOpen;
			/// <summary>
			/// 閉じた時
			/// </summary>
			public OnScreenClose onScreenClose;

			/// <summary>
			/// 作成
			/// </summary>
			/// <returns>Callback情報</returns>
			public static Callbacks create()
			{
				// Null callbacks are allowed; every call site checks before invoking.
				return new Callbacks(){
					onScreenOpen	= null,
					onScreenClose	= null,
				};
			}
		}
		/// <summary>
		/// 待ち時間設定
		/// </summary>
		public struct TimerParams
		{
			/// <summary>
			/// エンブレムをスライドインさせたあと待つ時間
			/// </summary>
			public float	emblemSlideInWaitTime;
			/// <summary>
			/// 名前を出したあと待つ時間
			/// </summary>
			public float	dispNameWaitTime;
			/// <summary>
			/// チームのデモ待ち時間
			/// </summary>
			public float	demo3dWaitTime;

			/// <summary>
			/// 作成
			/// </summary>
			/// <returns>待ち時間設定</returns>
			public static TimerParams create()
			{
				// All waits default to 0, which makes each timed step end on its first update.
				return new TimerParams(){
					emblemSlideInWaitTime	= 0f,
					dispNameWaitTime		= 0f,
					demo3dWaitTime			= 0f,
				};
			}
		}

		private readonly State STATE;
		private struct State
		{
			public int INIT;
			public int EMBLEM_SLIDE_IN;
			public int EMBLEM_SLIDE_OUT;
			public int DISP_NAME;
			public int WAIT_DEMO_3D;
			public int END;
		};

		/// <summary>
		/// Returned by name so the owning machine can identify this state.
		/// </summary>
		private string	_name			= string.Empty;
		private FsmSystem _fsm = new FsmSystem();

		/// <summary>
		/// The UI draws the emblem slides and player names; with a null UI the timing and callbacks
		/// still run.
		/// </summary>
		private AbstractGPMultiBattleUIBase		_ui				= null;
		private GPTEAM_TYPE						_targetTeam		= GPTEAM_TYPE.INVALID;
		private Callbacks						_callbacks		= Callbacks.create();
		private TimerParams						_timerParams	= TimerParams.create();
		private float	_tmpTimer;
		/// <summary>
		/// True makes the UI slide the emblem from the opposite side; StartDemoState sets it for
		/// the blue team only.
		/// </summary>
		private bool	_isReverseEmblemSlide;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TeamDemoState(
				string stateName,
				AbstractGPMultiBattleUIBase ui,
				TimerParams timerParams,
				Callbacks callbacks )
		{
			_name			= stateName;
			_ui				= ui;
			_timerParams	= timerParams;
			_callbacks		= callbacks;

			// Inner order through next(): slide in, slide out, show names, wait, end.
			// onScreenClose fires on leaving the slide-in and onScreenOpen on entering the
			// slide-out, so the owner swaps and starts the demo while the emblem covers the
			// screen.
			_fsm.init( 6 );
			STATE.INIT				= _fsm.add( new FsmState( "init",				null,					null,				null ) );
			STATE.EMBLEM_SLIDE_IN	= _fsm.add( new FsmState( "emblemSlideIn",		entryEmblemSlideIn,		execWaitTime,		exitEmblemSlideIn ) );
			STATE.EMBLEM_SLIDE_OUT	= _fsm.add( new FsmState( "emblemSlideOut",		entryEmblemSlideOut,	execImmediateNext,	null ) );
			STATE.DISP_NAME			= _fsm.add( new FsmState( "dispName",			entryDispName,			execWaitTime,		exitDispName ) );
			STATE.WAIT_DEMO_3D		= _fsm.add( new FsmState( "waitDemo3D",			entryWaitDemo3D,		execWaitTime,		null ) );
			STATE.END				= _fsm.add( new FsmState( "end",				null,					null,				null ) );

			// Runs the inner machine once after registration, before the state is ever entered.
			_fsm.execute();
		}

		/// <summary>
		/// この状態の名前を取得
		/// </summary>
		/// <value>状態名</value>
		public string	name { get{ return _name; } }

		/// <summary>
		/// デモさせるチームをセット
		/// </summary>
		/// <param name="targetTeam">対象チーム</param>
		public void setTargetTeam( GPTEAM_TYPE targetTeam )
		{
			// Read when the slide-in, slide-out and name steps run, so it has to be set before
			// entry.
			_targetTeam = targetTeam;
		}
		/// <summary>
		/// デモさせるチームの逆側からでのエンブレムスライドをセット
		/// </summary>
		public void setReverseEmblemSlide( bool isReverse )
		{
			_isReverseEmblemSlide = isReverse;
		}

		/// <summary>
		/// 開始処理
		/// </summary>
		/// <param name="fsm">管理しているFSM</param>
		public void entry( FsmSystem fsm )
		{
			// Only selects the first inner state; the slide-in entry runs on the next execute.
			_fsm.setState( STATE.EMBLEM_SLIDE_IN );
		}
		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="fsm">管理しているFSM</param>
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{
			_fsm.execute();

			// Reaching the inner end advances the owner to the state registered after this one,
			// for example from the blue team demo to the red one in StartDemoState.
			if( _fsm.isState( STATE.END ) )
			{
				fsm.next();
			}
			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// 終了処理
		/// </summary>
		/// <param name="fsm">管理しているFSM</param>
		/// <remarks>終了処理直後にexecuteで直ちに効果を出したいので2回回す</remarks>
		public void exit( FsmSystem fsm )
		{
			// Forcing init means the next entry starts again from the slide-in.
			_fsm.setState( STATE.INIT );
			_fsm.execute();
			_fsm.execute();
		}

		private void entryEmblemSlideIn( FsmSystem fsm )
		{
			if( _ui != null )
			{
				_ui.slideInTeam( _targetTeam, _isReverseEmblemSlide );
			}
			// Loaded after the slide starts, so the wait counts from the start of the slide.
			_tmpTimer = _timerParams.emblemSlideInWaitTime;
		}
		private void exitEmblemSlideIn( FsmSystem fsm )
		{
			// Fires when the slide-in wait ends, that is while the emblem covers the screen.
			if( _callbacks.onScreenClose != null )
			{
				_callbacks.onScreenClose();
			}
		}

		private void entryEmblemSlideOut( FsmSystem fsm )
		{
			// Fires before the slide-out starts, so the demo is already playing when the emblem
			// uncovers it.
			if( _callbacks.onScreenOpen != null )
			{
				_callbacks.onScreenOpen();
			}
			if( _ui != null )
			{
				_ui.slideOutTeam( _targetTeam, _isReverseEmblemSlide );
			}
		}

		private void entryDispName( FsmSystem fsm )
		{
			// The name step first waits its time; the names appear only when it exits.
			_tmpTimer = _timerParams.dispNameWaitTime;
		}
		private void exitDispName( FsmSystem fsm )
		{
			if( _ui != null )
			{
				// Shown on leaving the wait, so the final demo3d wait runs with the names on
				// screen.
				_ui.dispTeamPlayerNames( _targetTeam );
			}
		}

		private void entryWaitDemo3D( FsmSystem fsm )
		{
			_tmpTimer = _timerParams.demo3dWaitTime;
		}

		/// <summary>
		/// The slide-out has no wait of its own; it moves on to the name step at once and returns
		/// CONTINUE.
		/// </summary>
		private FsmSystem.ACTION execImmediateNext( FsmSystem fsm )
		{
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}
		/// <summary>
		/// Shared by the three timed steps; each entry loads _tmpTimer first. Example: a wait of
		/// 1.0 at a 1/60 step reaches next() on about the 60th call, and a wait of 0 or less moves
		/// on at the first call.
		/// </summary>
		private FsmSystem.ACTION execWaitTime( FsmSystem fsm )
		{
			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _tmpTimer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.END;
		}
	}; // private class TeamDemoState : IFsmState


	/// <summary>
	/// 開始デモ中の状態
	/// </summary>
	private class StartDemoState : IFsmState
	{
		private readonly State STATE;
		/// <summary>
		/// 状態の種類
		/// </summary>
		private struct State
		{
			public int INIT;
			public int BLUE_TEAM_DEMO;
			public int RED_TEAM_DEMO;
			public int BLACK_BOARD_SLIDE_IN;
			public int END;
		}

		/// <summary>
		/// サウンド再生種類
		/// </summary>
		private struct SE
		{
			public const string CHEER = "SE_btl_kasnei_01";
		}
		/// <summary>
		/// サウンド再生種類
		/// </summary>
		private struct BGM
		{
			public const string RED_TEAM_START_DEMO = "SE_Jingle_gra_entry_a";
			public const string BLUE_TEAM_START_DEMO = "SE_Jingle_gra_entry_b";
		}

		/// <summary>
		/// Reached for the player controller, character root, team adapter, battle camera, sounds
		/// and finally startBattle.
		/// </summary>
		private AbstractGPBattleSceneBase _scene	= null;
		private AbstractGPMultiBattleUIBase _ui		= null;

		/// <summary>
		/// Scene objects holding each team's demo camera, animator and player pivots; set by
		/// setDemoData from the environment scene and switched active while that team is shown.
		/// </summary>
		private GPDemoDataComponent _blueTeamDemoData	= null;
		private GPDemoDataComponent _redTeamDemoData	= null;

		private FsmSystem _fsm = new FsmSystem();
		private string _name	= string.Empty;
		private float _tmpTimer;

		/// <summary>
		/// One demo player serves both teams; the screen-close callbacks swap the blue or red
		/// settings into it.
		/// </summary>
		private GPDemoPlayer _gpDemoPlayer = new GPDemoPlayer();
		private GPDemoPlayer.DemoSettings _blueTeamDemoSettings = GPDemoPlayer.DemoSettings.create();
		private GPDemoPlayer.DemoSettings _redTeamDemoSettings = GPDemoPlayer.DemoSettings.create();
		/// <summary>
		/// Indexed by player index, six slots, so exit can give every borrowed model back to the
		/// player it came from.
		/// </summary>
		private Player.CharacterModel[] _playerModels = new Player.CharacterModel[ 6 ];

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public StartDemoState(
				string stateName,
				AbstractGPBattleSceneBase scene,
				AbstractGPMultiBattleUIBase ui )
		{
			_name = stateName;
			_scene = scene;
			_ui = ui;

			// Both team demos share one set of wait times read from the start-demo define values;
			// all three stay 0 without define data.
			var timerParams = AbstractGPBattleSceneBase.TeamDemoState.TimerParams.create();
			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			if( def != null )
			{
				timerParams.emblemSlideInWaitTime	= def.emblemSlideInWaitTimeWhenStartDemo;
				timerParams.dispNameWaitTime		= def.dispNameWaitTimeWhenStartDemo;
				timerParams.demo3dWaitTime			= def.demo3dWaitTimeWhenStartDemo;
			}

			// Both teams start playback with the same onScreenOpen; their onScreenClose callbacks
			// differ, blue's preparing the first demo and red's swapping blue's out.
			var blueDemoCallbacks = new AbstractGPBattleSceneBase.TeamDemoState.Callbacks()
			{
				onScreenOpen	= onScreenOpen,
				onScreenClose	= onScreenCloseToBlue,
			};

			var redDemoCallbacks = new AbstractGPBattleSceneBase.TeamDemoState.Callbacks()
			{
				onScreenOpen	= onScreenOpen,
				onScreenClose	= onScreenCloseToRed,
			};

			var blueTeamDemoState = new AbstractGPBattleSceneBase.TeamDemoState("blueTeamDemo", ui, timerParams, blueDemoCallbacks );
			blueTeamDemoState.setTargetTeam( GPTEAM_TYPE.BLUE );
			// Blue's emblem slides in from the reversed side; red keeps the default.
			blueTeamDemoState.setReverseEmblemSlide( true );
			var redTeamDemoState = new AbstractGPBattleSceneBase.TeamDemoState("redTeamDemo", ui, timerParams, redDemoCallbacks );
			redTeamDemoState.setTargetTeam( GPTEAM_TYPE.RED );

			// Order matters: after the blue demo next() leads to red, after red to the black board
			// slide-in, and after that to end.
			_fsm.init( 5 );
			STATE.INIT						= _fsm.add( new FsmState( "init",				null,				null,			null ) );
			STATE.BLUE_TEAM_DEMO			= _fsm.add( blueTeamDemoState );
			STATE.RED_TEAM_DEMO				= _fsm.add( redTeamDemoState );
			STATE.BLACK_BOARD_SLIDE_IN		= _fsm.add( new FsmState( "blackBoardSlideIn",	entryBlackBoardSlideIn,	execWaitTime,	exitBlackBoardSlideIn ) );
			STATE.END						= _fsm.add( new FsmState( "end",				entryEnd,			null,			null ) );

			// Runs the inner machine once so it starts out in init.
			_fsm.execute();
		}

		/// <summary>
		/// この状態の名がを取得
		/// </summary>
		/// <value>状態名</value>
		public string	name { get{ return _name; } }

		/// <summary>
		/// 開始処理
		/// </summary>
		/// <param name="fsm">管理しているFSM</param>
		public void entry( FsmSystem fsm )
		{
			// 準備中演出テキストに切り替える
			if( _ui != null )
			{
				// Switches the UI to its start-demo display before any model is moved.
				_ui.changeAppearDemoState();
			}

			// 各プレイヤーのキャラモデルをデモ3Dに移す
			PlayerController playerCtrl = _scene.player;
			GPBattleInfoAdapter gp = _scene._battleInfoAdapter;
			// Each team list holds at most three models in player order; a fourth model of one
			// team is still detached and kept in _playerModels but takes no part in the demo.
			Player.CharacterModel[] bluePlayerModels = new Player.CharacterModel[ 3 ];
			int blueModelCount = 0;
			Player.CharacterModel[] redPlayerModels = new Player.CharacterModel[ 3 ];
			int redModelCount = 0;
			if( _scene != null )
			{
				GameObject chaRoot = _scene.chaRoot;
				if( playerCtrl != null && chaRoot != null )
				{
					for( int i = 0; i < playerCtrl.playerMax; ++i )
					{
						Player player = playerCtrl.getPlayer( i );
						if( player == null )
						{
							continue;
						}
						// Detaching takes the model from the player until exit attaches it back;
						// it is then reparented under the scene's character root.
						Player.CharacterModel chaModel = player.detachModel();
						if( chaModel == null )
						{
							continue;
						}
						chaModel.setContentParent( chaRoot.transform );
						_playerModels[ i ] = chaModel;
						// A player whose team is neither blue nor red is detached and hidden but
						// appears in neither demo.
						switch( gp.getTeamTypeByPlayerIndex( i ) )
						{
						case	GPTEAM_TYPE.BLUE:
							// isValidIndex guards the three-slot list, so extra team members are
							// skipped rather than written out of range.
							if( !bluePlayerModels.isValidIndex( blueModelCount ) )
							{
								break;
							}
							bluePlayerModels[ blueModelCount ] = chaModel;
							blueModelCount++;
							break;
						case	GPTEAM_TYPE.RED:
							if( !redPlayerModels.isValidIndex( redModelCount ) )
							{
								break;
							}
							redPlayerModels[ redModelCount ] = chaModel;
							redModelCount++;
							break;
						}

						GameObject model = chaModel.model;
						if( model != null )
						{
							// Hidden now; each StartDemoEventListener activates its own model when
							// its team's demo starts.
							model.SetActive( false );
						}
					}
				}
			}

			// デモ再生情報のセット
			copyToDemoSettings( ref _blueTeamDemoSettings, _blueTeamDemoData, bluePlayerModels );
			// Settings are built once on entry; the screen-close callbacks only hand the prebuilt
			// blue or red copy to the demo player.
			copyToDemoSettings( ref _redTeamDemoSettings, _redTeamDemoData, redPlayerModels );

			// 画面フェードを黒くする
			GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			// Resets the scene transition; the local comment above marks this as turning the
			// screen fade black.
			gameSceneManager.resetTransition();

			// 開始
			_fsm.setState( STATE.BLUE_TEAM_DEMO );
		}
		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="fsm">管理しているFSM</param>
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{
			// The demo player updates before the inner machine so the listeners move before the
			// team demo's timers in the same frame.
			_gpDemoPlayer.update();
			_fsm.execute();

			// A pending invitation cuts the team demos short by jumping to the black board
			// slide-in, whose exit restores the battle camera and sound before the battle starts.
			NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if( network.hasPendingInvitation )
			{
				if( _fsm.isState( STATE.RED_TEAM_DEMO ) ||
					_fsm.isState( STATE.BLUE_TEAM_DEMO ) )
				{
					_fsm.setState( STATE.BLACK_BOARD_SLIDE_IN );
				}
			}

			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// 終了処理
		/// </summary>
		/// <param name="fsm">管理しているFSM</param>
		public void exit( FsmSystem fsm )
		{
			// Stopping the demo first sends every listener back to init before its model is handed
			// back.
			_gpDemoPlayer.reset();

			// 各プレイヤーのキャラモデルをプレイヤーに戻す
			PlayerController playerCtrl = _scene.player;

			if( playerCtrl != null )
			{
				// Slots are matched by player index; a slot whose player is gone keeps its model
				// reference and is not cleared.
				for( int i = 0; i < _playerModels.Length; ++i )
				{
					Player player = playerCtrl.getPlayer( i );
					if( player == null )
					{
						continue;
					}

					Player.CharacterModel chaModel = _playerModels[ i ];
					_playerModels[ i ] = null;
					if( chaModel == null )
					{
						continue;
					}

					GameObject model = chaModel.model;
					if( model != null )
					{
						// The model's world pose is zeroed before reattaching so it does not keep
						// its demo pivot pose.
						model.transform.position = Vector3.zero;
						model.transform.rotation = Quaternion.identity;
					}

					player.attachCharaModel( chaModel );
				}
			}

			// ステートのリセット
			_fsm.setState( STATE.INIT );
			// Leaves the inner machine in init, so the next entry starts again from the blue team
			// demo.
			_fsm.execute();
			_fsm.execute();
		}

		/// <summary>
		/// 使用するデモデータのセット
		/// </summary>
		/// <param name="blueTeamDemoData">青チームのデモデータ</param>
		/// <param name="redTeamDemoData">赤チームのデモデータ</param>
		public void setDemoData( GPDemoDataComponent blueTeamDemoData, GPDemoDataComponent redTeamDemoData )
		{
			_blueTeamDemoData	= blueTeamDemoData;
			_redTeamDemoData	= redTeamDemoData;
		}

		/// <summary>
		/// Builds exactly three listener slots; a slot stays null when the demo data has fewer
		/// pivots, while a missing model or height still gives a listener with a null model or a
		/// fall height of 0.
		/// </summary>
		private void copyToDemoSettings( ref GPDemoPlayer.DemoSettings settings, GPDemoDataComponent demoData, Player.CharacterModel[] models )
		{
			Transform[] playerPivots = null;
			if( demoData != null )
			{
				// Without demo data the camera and animator are left as they were, which is null
				// for settings made with create.
				settings.camera	= demoData.demoCamera;
				settings.cameraAnim	= demoData.cameraAnim;
				playerPivots		= demoData.playerPivots;
			}

			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			float[] heightsWhenStartDemo = null;
			if( def != null )
			{
				// Heights are per slot: slot 0 uses the first entry, slot 1 the second, and so on.
				heightsWhenStartDemo = def.playerHeightsWhenStartDemo;
			}

			GPDemoPlayer.IDemoEventListener[] eventListeners = new GPDemoPlayer.IDemoEventListener[ 3 ];
			for( int playerIndex = 0; playerIndex < eventListeners.Length; ++playerIndex )
			{
				Player.CharacterModel charaModel = null;
				if( models != null && models.isValidIndex( playerIndex ) )
				{
					charaModel = models[ playerIndex ];
				}

				float fallHight = 0;
				if( heightsWhenStartDemo != null && heightsWhenStartDemo.isValidIndex( playerIndex ) )
				{
					fallHight = heightsWhenStartDemo[ playerIndex ];
				}

				if( playerPivots != null && playerPivots.isValidIndex( playerIndex ) )
				{
					eventListeners[ playerIndex ] = new StartDemoEventListener( charaModel, playerPivots[ playerIndex ], fallHight );
				}
			}
			// The array replaces any earlier listeners, so building the settings again gives fresh
			// listeners in their init state.
			settings.eventListeners = eventListeners;
		}

		/// <summary>
		/// Shared by both teams; starting play again after a swap runs entryPlay with the newly set
		/// settings.
		/// </summary>
		private void onScreenOpen()
		{
			// デモを再生する
			_gpDemoPlayer.play();
		}

		/// <summary>
		/// Called when blue's slide-in wait ends: the black screen goes, blue's demo stage appears
		/// and the battle camera is switched off so only the demo camera renders.
		/// </summary>
		private void onScreenCloseToBlue()
		{
			// 黒板を隠す
			if( _ui != null )
			{
				_ui.hideBlackScreen();
			}

			if( _blueTeamDemoData != null )
			{
				_blueTeamDemoData.gameObject.SetActive( true );
			}

			if( _scene != null )
			{
				_scene.battleCamera.setCameraActive( false );
				// The cheer sound goes through the scene's own playSe.
				_scene.playSe( SE.CHEER );
			}

			// initDemoSettings stops the demo player first, then takes blue's settings; play
			// follows when the emblem slides out.
			_gpDemoPlayer.initDemoSettings( _blueTeamDemoSettings );
			// Starts the demo music as BGM with a 0.5 crossfade argument; exitBlackBoardSlideIn
			// later calls popBGM.
			SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM( BGM.RED_TEAM_START_DEMO, 0.5f );
		}

		/// <summary>
		/// Called when red's slide-in wait ends; blue's names and stage are hidden, and
		/// initDemoSettings stops the blue demo while its settings are still active before red's
		/// take over.
		/// </summary>
		private void onScreenCloseToRed()
		{
			// 青チームのプレイヤー名を隠す
			if( _ui != null )
			{
				_ui.hideTeamPlayerNames( GPTEAM_TYPE.BLUE );
			}

			if( _blueTeamDemoData != null )
			{
				_blueTeamDemoData.gameObject.SetActive( false );
			}

			if( _redTeamDemoData != null )
			{
				_redTeamDemoData.gameObject.SetActive( true );
			}

			_gpDemoPlayer.initDemoSettings( _redTeamDemoSettings );
			// Changes the BGM that the blue step started, so only one popBGM is needed at the end
			// of the demo.
			SingletonBaseWithGameObject<SoundManager>.getInstance().changeBGM( BGM.BLUE_TEAM_START_DEMO, 0.5f );
		}

		/// <summary>
		/// Without a scene the inner machine drops back to init, so this phase never calls
		/// startBattle.
		/// </summary>
		private void entryBlackBoardSlideIn( FsmSystem fsm )
		{
			if( _scene == null )
			{
				fsm.setState( STATE.INIT );
				return;
			}

			if( _ui != null )
			{
				// The black board slides over the red demo before the battle setup is restored
				// behind it.
				_ui.slideInBlack();
			}

			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			if( def != null )
			{
				// Without define data _tmpTimer keeps whatever value it last had.
				_tmpTimer = def.blackBoardSlideInWaitTimeWhenStartDemo;
			}
		}
		/// <summary>
		/// Runs when the black board wait ends and undoes the demo in order: music, screen, demo
		/// playback, red names, board, red stage, then the battle camera and the looping cheer.
		/// </summary>
		private void exitBlackBoardSlideIn( FsmSystem fsm )
		{
			// 演出BGM終了
			SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM( false, 0.5f );

			// 黒画面に戻す
			GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			// Closes the screen with a zero-length fade; the battle phase's open step fades it
			// back in.
			gameSceneManager.close( SceneTransition.TransitionType.FADE, 0f, false );

			// デモを停止する
			_gpDemoPlayer.stop();

			if( _ui != null )
			{
				_ui.hideTeamPlayerNames( GPTEAM_TYPE.RED );
				_ui.slideResetBlack();
			}

			// 赤チームのデモを消す
			if( _redTeamDemoData != null )
			{
				_redTeamDemoData.gameObject.SetActive( false );
			}

			if( _scene != null )
			{
				_scene.battleCamera.setCameraActive( true );
				// Starts the crowd loop that stays on through the battle until the match result
				// demo or the scene close stops it.
				_scene.playCheerLoopSe();
			}
		}

		private FsmSystem.ACTION execWaitTime( FsmSystem fsm )
		{
			// Uses the TimeAdapter step like the other scene timers; reaching zero advances to
			// end.
			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _tmpTimer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.END;
		}

		private void entryEnd( FsmSystem fsm )
		{
			// デモ演出テキストに切り替える
			if( _ui != null )
			{
				// Switches the UI to its waiting display before the battle phase takes over.
				_ui.changeWaitState();
			}

			// メモリ不足になるので消す
			GC.Collect();
			// Collect, wait for finalizers, collect again: objects released by finalizers after
			// the first pass are reclaimed by the second.
			GC.WaitForPendingFinalizers();
			GC.Collect();

			if( _scene == null )
			{
				fsm.setState( STATE.INIT );
				return;
			}

			// Switches the outer machine to the battle phase; leaving this phase runs exit, which
			// returns the models to their players.
			_scene.startBattle();
		}
	}; // private class StartDemoState : IFsmState

	/// <summary>
	/// バトル中の状態
	/// シーンのvirtual関数を呼び出している
	/// </summary>
	abstract protected class AbstractBattleState : IFsmState, BattleInput.IInputListener, Player.IActionListener, PlayerRespawn.IPlayerRespawnCondition
	{
		/// <summary>
		/// 状態の種類
		/// </summary>
		private readonly State STATE;
		private struct State
		{
			public int INIT;
			public int INIT_BATTLE;
			public int OPEN;
			public int UI_IN;
			public int CAMERA_DEMO_WAIT;
			public int READY;
			public int PRE_COUNT_DOWN;
			public int START_COUNT_DOWN;
			public int BATTLE;
			public int BATTLE_HURRY;
			public int END;
		};

		/// <summary>
		/// サウンド再生種類
		/// </summary>
		private struct SE
		{
			public const string COUNT_DOWN_BEFORE_READY	= "SE_btl_announce_ready";
			public const string COUNT_DOWN_AFTER_GO		= "SE_btl_announce_go";
			public const string BATTLE_START			= "SE_Jingle_gra_start";
			public const string HURRY_UP				= "SE_jingle_02";
			public const string SUPPLY_BLOCK_WARNING	= "SE_btl_cmn_53";
			public const string CHEER					= "SE_btl_kasnei_02";
		}

		private FsmSystem _fsm = new FsmSystem();
		/// <summary>
		/// A second machine, run only from updateBattle, that schedules random block refills while
		/// the round is live.
		/// </summary>
		private readonly SupplyBlockState SUPPLY_BLOCK_STATE;
		private struct SupplyBlockState
		{
			public int	DONT_SUPPLY_BLOCK;
			public int	SUPPLY_BLOCK_DETERMINATE;
			public int	SUPPLY_BLOCK_WAIT;
			public int	SUPPLY_BLOCK;
		}
		private FsmSystem _supplyBlockFsm = new FsmSystem();

		/// <summary>
		/// A third machine, run only during the start countdown, that plays a random battle-start
		/// voice after a delay.
		/// </summary>
		private readonly CountDownState COUNT_DOWN_STATE;
		private struct CountDownState
		{
			public int INIT;
			public int WAIT_PLAY_CHARA_VOICE;
			public int PLAY_CHARA_VOICE;
		}
		private FsmSystem _countDownFsm = new FsmSystem();

		/// <summary>
		/// バトルシーン開始時のコントローラー情報
		/// </summary>
		private Controllers	_ctrls		= Controllers.create();
		private string		_name		= string.Empty;
		/// <summary>
		/// Round clock counting down from _battleTimeSec; its timer value holds the seconds left.
		/// </summary>
		private Timer		_timer		= new Timer();
		/// <summary>
		/// Camera targets and table data applied to the scene when the round is set up.
		/// </summary>
		private CameraParams _cameraParams	= new CameraParams();
		/// <summary>
		/// バトル終了時のプレイヤー情報
		/// </summary>
		private BattleResultParam _battleResultParam	= BattleResultParam.create();
		/// <summary>
		/// Filters player input; it is set to NONE, READY or BATTLE as the round advances.
		/// </summary>
		private CommandSetterFromBattleInput _btlCtrlsCmdSetter	= new CommandSetterFromBattleInput();
		/// <summary>
		/// Counts the interval to the next block refill; paused and resumed together with the game.
		/// </summary>
		private Timer _supplyBlockTimer	= new Timer();

		private AbstractGPMultiBattleUIBase	_ui					= null;
		private AbstractGPBattleSceneBase	_scene				= null;
		private IBattleInfoListener			_biListener			= null;
		private AbstractGPRule				_rule				= null;
		private float						_battleTimeSec		= 0f;
		/// <summary>
		/// Scene setting read on each entry; false keeps the refill machine idle for the whole
		/// round.
		/// </summary>
		private bool						_isSupplyBlockActive= false;
		/// <summary>
		/// Chosen by the scene: the plain black fade at first and after a rematch, the side-change
		/// effect after a round reset.
		/// </summary>
		private IScreenFadeProcess			_screenFadeProcess	= null;

		/// <summary>
		/// False until the first opening finishes; while false the opening plays the camera demo
		/// and the UI entrance, afterwards rounds go straight to the ready text. resetToRematch
		/// clears it.
		/// </summary>
		private bool _isEndedStartBattlePruduction	= false;
		/// <summary>
		/// Tracks the pause request itself, set even when the subclass does not allow pausing the
		/// game.
		/// </summary>
		private bool _isPause						= false;
		/// <summary>
		/// Set only when allowPauseGame permits; updateBattle skips the whole simulation while it
		/// is set.
		/// </summary>
		private bool _isPauseGame					= false;
		/// <summary>
		/// Set when the hurry music is started so execEnd pops it exactly once per round.
		/// </summary>
		private bool _needPopBgm					= false;

		/// <summary>
		/// Shared by the timed steps uiIn, ready and startCountDown, each loading it on entry.
		/// </summary>
		private float _tmpTimer;
		/// <summary>
		/// Separate from _tmpTimer because the voice delay runs inside the start countdown, which
		/// uses _tmpTimer for its own length.
		/// </summary>
		private float _charaVoiceTimer;

		/// <summary>
		/// ゲームのポーズを許可するか
		/// </summary>
		abstract protected bool allowPauseGame { get; }

		/// <summary>
		/// 入力を受け取る
		/// </summary>
		/// <param name="inputIndex">入力インデックス</param>
		/// <param name="inData">入力データ</param>
		abstract public void onInput( int inputIndex, BattleInput.InputData inData );
		abstract protected void entryPreCountDown( FsmSystem fsm );
		abstract protected FsmSystem.ACTION execPreCountDown( FsmSystem fsm );
		abstract protected void initBattleInternal();
		abstract protected void updateInput();
		abstract protected void updateAi();
		abstract protected bool allowGameUpdate();
		abstract protected void updateAllowGameUpdate();
		abstract protected void updateNotAllowGameUpdate();
		abstract protected int getVinbrationControllerIndex( int playerIndex );

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="name">自分の名前</param>
		/// <param name="scene">シーン</param>
		/// <param name="ui">ゲームのUI</param>
		protected AbstractBattleState( string name, AbstractGPBattleSceneBase scene, AbstractGPMultiBattleUIBase ui )
		{
			_name	= name;
			_scene	= scene;
			_ui		= ui;

			// Inner order through next(): initBattle, open, uiIn, cameraDemoWait, ready,
			// preCountDown, startCountDown, battle, battleHurry. Open jumps straight to ready on
			// later rounds, battle jumps to hurry by the clock, and both battle states jump to
			// end.
			_fsm.init( 11 );
			STATE.INIT					= _fsm.add( new FsmState( "init",				null,				null,				null ) );
			STATE.INIT_BATTLE			= _fsm.add( new FsmState( "initBattle",			entryInitBattle,	null,				null ) );
			STATE.OPEN					= _fsm.add( new FsmState( "open",				entryOpen,			execOpen,		 	null ) );
			STATE.UI_IN					= _fsm.add( new FsmState( "uiIn",				entryUIIn,			execUIIn,		 	null ) );
			STATE.CAMERA_DEMO_WAIT		= _fsm.add( new FsmState( "cameraDemoWait",		null,				execCameraDemoWait,	null ) );
			STATE.READY					= _fsm.add( new FsmState( "ready",				entryReady,			execReady,			null ) );
			STATE.PRE_COUNT_DOWN		= _fsm.add( new FsmState( "preCountDown",		entryPreCountDown,	execPreCountDown,	null ) );
			STATE.START_COUNT_DOWN		= _fsm.add( new FsmState( "startCountDown",		entryStartCountDown,execStartCountDown,	null ) );
			STATE.BATTLE				= _fsm.add( new FsmState( "battle",				entryBattle,		execBattle,	 		null ) );
			STATE.BATTLE_HURRY			= _fsm.add( new FsmState( "battleHurry",		entryBattleHurry,	execBattleHurry,	null ) );
			STATE.END					= _fsm.add( new FsmState( "end",				null,				execEnd,			null ) );
			_fsm.execute();

			// Refill cycle: the check state tests the time left, the wait state counts one
			// interval, the refill state triggers a drop and goes back to the check; dontSupply
			// ends the cycle.
			_supplyBlockFsm.init( 4 );
			SUPPLY_BLOCK_STATE.DONT_SUPPLY_BLOCK			= _supplyBlockFsm.add( new FsmState( "dontSupply",						null,					null,					null ) );
			SUPPLY_BLOCK_STATE.SUPPLY_BLOCK_DETERMINATE	= _supplyBlockFsm.add( new FsmState( "supplyBlockDeterminate",	null,					execSupplyBlockDeterminate,	null ) );
			SUPPLY_BLOCK_STATE.SUPPLY_BLOCK_WAIT			= _supplyBlockFsm.add( new FsmState( "supplyBlockWait",			entrySupplyBlockWait,	execSupplyBlockWait,		null ) );
			SUPPLY_BLOCK_STATE.SUPPLY_BLOCK				= _supplyBlockFsm.add( new FsmState( "supplyBlock",				entrySupplyBlock,		null,	null ) );
			_supplyBlockFsm.execute();

			// Countdown voice: init is idle, the wait state counts the delay, the play state
			// speaks once and goes back to init.
			_countDownFsm.init( 3 );
			COUNT_DOWN_STATE.INIT					= _countDownFsm.add( new FsmState( "init",				null,					null,							null ) );
			COUNT_DOWN_STATE.WAIT_PLAY_CHARA_VOICE	= _countDownFsm.add( new FsmState( "waitPlayCharaVoice",	entryWaitPlayCharaVoice,	execWaitPlayCharaVoice,			null ) );
			COUNT_DOWN_STATE.PLAY_CHARA_VOICE		= _countDownFsm.add( new FsmState( "playCharaVoice",		null,						execPlayCharaVoice,	null ) );
			_countDownFsm.execute();
		}
		/// <summary>
		/// 開始処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public void entry( FsmSystem fsm )
		{
			// Any missing prerequisite leaves the inner machine in init, so the phase sits idle
			// instead of starting a round.
			if( !_ctrls.isValid() )
			{
				_ctrls.dumpError( "failed start battle" );
				return;
			}
			if( _scene == null )
			{
				return;
			}
			if( _rule == null )
			{
				return;
			}
			_fsm.setState( STATE.INIT_BATTLE );

			// The refill cycle is chosen per round from the scene setting, before the first battle
			// frame.
			if( !_isSupplyBlockActive )
			{
				_supplyBlockFsm.setState( SUPPLY_BLOCK_STATE.DONT_SUPPLY_BLOCK );
			}
			else
			{
				_supplyBlockFsm.setState( SUPPLY_BLOCK_STATE.SUPPLY_BLOCK_DETERMINATE );
			}
		}
		/// <summary>
		/// 自分の名前を取得
		/// </summary>
		/// <value>自分の名前</value>
		public string	name { get{ return _name; } }
		/// <summary>
		/// コントローラー
		/// </summary>
		protected Controllers ctrls { get { return _ctrls; } }
		/// <summary>
		/// 入力からのコマンド設定
		/// </summary>
		protected CommandSetterFromBattleInput btlCtrlsCmdSetter { get { return _btlCtrlsCmdSetter; } }
		/// <summary>
		/// ポーズ中か
		/// </summary>
		protected bool isPause { get { return _isPause; } }
		/// <summary>
		/// 初期状態か
		/// </summary>
		protected bool isInit { get { return _fsm.isState( STATE.INIT ); } }
		/// <summary>
		/// コントローラーをセットする
		/// </summary>
		/// <param name="ctrls">コントローラー</param>
		public void setControllers( Controllers ctrls )
		{
			// Stored by value; the phases receive separate copies of the same references.
			_ctrls = ctrls;
		}
		/// <summary>
		/// バトル用の情報をセット
		/// </summary>
		public void setRule( AbstractGPRule rule, float battleTimeSec )
		{
			_rule = rule;
			// Used as the clock length in entryInitBattle and to compute the time used in
			// endBattle.
			_battleTimeSec = battleTimeSec;
		}
		/// <summary>
		/// 各種カメラのパラメータをセット
		/// </summary>
		/// <param name="cameraParams">カメラパラメータ</param>
		public void setCameraParams( CameraParams cameraParams )
		{
			_cameraParams = cameraParams;
		}
		/// <summary>
		/// バトル情報のイベントリスナーを登録する
		/// </summary>
		/// <param name="biListener">リスナー</param>
		public void registerBattleInfoListener( IBattleInfoListener biListener )
		{
			_biListener = biListener;
		}
		/// <summary>
		/// ブロックの補充遊戯が有効かをセット
		/// </summary>
		/// <param name="isSupplyBlockActive">ブロック補充遊戯が有効か</param>
		public void setSupplyBlockActive( bool isSupplyBlockActive )
		{
			_isSupplyBlockActive = isSupplyBlockActive;
		}
		/// <summary>
		/// 画面の遷移演出コールバックを登録する
		/// </summary>
		/// <param name="screenFadeProcess">画面遷移演出コールバック</param>
		public void setScreenFadeProcess( IScreenFadeProcess screenFadeProcess )
		{
			_screenFadeProcess = screenFadeProcess;
		}

		/// <summary>
		/// ポーズ処理
		/// </summary>
		public void pause()
		{
			// The pause request is recorded even when game pausing is off, so endBattle still
			// closes the pause if a round ends paused.
			_isPause = true;
			if( !allowPauseGame )
			{
				return;
			}
			_isPauseGame = true;
			if( _ctrls.isValid() )
			{
				// Only the simulation controllers are paused; input, camera, respawn and NPCs keep
				// their own update paths.
				_ctrls.instant.pause();
				_ctrls.block.pause();
				_ctrls.item.pause();
				_ctrls.bomb.pause();
				_ctrls.fire.pause();
				_ctrls.player.pause();
			}
			else
			{
				_ctrls.dumpError( "Failed pause" );
			}

			// The refill clock is paused too, so pausing does not shorten the interval.
			_supplyBlockTimer.pause = true;
		}
		/// <summary>
		/// ポーズ解除
		/// </summary>
		public void resume()
		{
			_isPause = false;
			if( !allowPauseGame )
			{
				return;
			}
			_isPauseGame = false;
			if( _ctrls.isValid() )
			{
				// Controllers resume in the reverse of the pause order.
				_ctrls.player.resume();
				_ctrls.fire.resume();
				_ctrls.bomb.resume();
				_ctrls.item.resume();
				_ctrls.block.resume();
				_ctrls.instant.resume();
			}
			else
			{
				_ctrls.dumpError( "Failed resume" );
			}
			_supplyBlockTimer.pause = false;
		}
		/// <summary>
		/// アップデート前の処理
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{
			// When the subclass disallows updates only its own hook runs; the inner flow and the
			// clock do not advance that frame.
			if( !allowGameUpdate() )
			{
				updateNotAllowGameUpdate();
				return FsmSystem.ACTION.END;
			}

			updateAllowGameUpdate();
			_fsm.execute();

			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// 終了処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public void exit( FsmSystem fsm )
		{
			// Runs the end step only if a round was started; that step cleans up the controllers
			// and music and returns the machine to init.
			if( !_fsm.isState( STATE.INIT ) )
			{
				_fsm.setState( STATE.END );
				_fsm.execute();
				_fsm.execute();
			}

			// The refill cycle is always parked, even for a round that never started.
			_supplyBlockFsm.setState( SUPPLY_BLOCK_STATE.DONT_SUPPLY_BLOCK );
			_supplyBlockFsm.execute();
		}

		//通知されるイベントは処理をしないが、イベントリスナーへセットするために必要
		public void onStartPlayer( int playerIndex )
		{
		}
		public void onGetItem( int playerIndex, ItemTypedef.TYPE itemType, bool isPosi )
		{
		}
		public void onDropItem( int playerIndex, ItemTypedef.TYPE itemType )
		{
		}
		public void onPutBomb( int playerIndex )
		{
		}
		public void onPutSpecialBomb( int playerIndex )
		{
		}
		/// <summary>
		/// プレイヤー死亡通知
		/// </summary>
		/// <param name="playerIndex">殺されたプレイヤー</param>
		/// <param name="cause">死因</param>
		/// <param name="killerIndex">責任があるプレイヤー</param>
		/// <param name="deadPointIndex">死亡場所(ブロック座標)</param>
		public void onPreDyingPlayer( int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex )
		{
			// 事故表示以外ならキラージャッジ
			if( cause != Player.COD.LEAP || (killerIndex != -1 && playerIndex != killerIndex) )
			{
				// Counted for every cause except LEAP, and for LEAP only when another player is
				// responsible. Example: a LEAP with killer -1, or with the dying player as killer,
				// is not counted; a LEAP with killer 2 for player 0 is.
				_scene._battleLog.addDeadByOtherPlayer( 1 );
			}

			// 自分が殺された場合は振動出力する。
			if( !_ctrls.npc.isNpc( playerIndex ) )
			{
				// Only human players vibrate, and only when the subclass maps the player to a
				// controller; -1 means no controller.
				int controllerIndex = getVinbrationControllerIndex( playerIndex );
				if( controllerIndex != -1 )
				{
					Player.vibrationOnDead( controllerIndex, cause );
				}
			}
		}
		/// <summary>
		/// プレイヤー死亡通知
		/// </summary>
		/// <param name="playerIndex">死亡したプレイヤー</param>
		/// <param name="cause">死因</param>
		/// <param name="killerIndex">責任があるプレイヤー</param>
		/// <param name="deadPointIndex">死亡場所(ブロック座標)</param>
		public void onDeadPlayer( int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex )
		{
		}
		public void onHitFire( int playerIndex, int fireInvokerIndex )
		{
		}

		//イベントを元に作るもの
		public void onKickBomb( int playerIndex )
		{
		}
		public void onPunchBomb( int playerIndex )
		{
		}
		public void onLiftBomb( int playerIndex )
		{
		}
		public void onThrowBomb( int playerIndex )
		{
		}
		public void onFailedToInvokeSpecialSkill( int playerIndex )
		{
		}

		/// <summary>
		/// 復活できるか判定
		/// </summary>
		/// <param name="playerIndex">プレイヤーインデックス</param>
		/// <returns>true:復活可能 false:復活不可</returns>
		public bool isResurrectablePlayer( int playerIndex )
		{
			// A rule refusal also tells the network layer the player is out of this battle before
			// returning false.
			if( _rule != null && !_rule.isResurrectablePlayer( playerIndex ) )
			{
				// チームの全員が死亡している(負け条件)
				NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				network.notifyInBattle( false, playerIndex );

				return false;
			}
			// Spectating players that are not participating never respawn, whatever the rule says.
			Player player = _ctrls.player.getPlayer( playerIndex );
			if( player == null || !player.isParticipatingGame )
			{
				// バトルの様子を見てるだけなら復活しない
				return false;
			}
			return true;
		}

		public bool isNowBattle()
		{
			// The hurry state still counts as battle, so pausing stays possible in the last
			// minute.
			return _fsm.isState( STATE.BATTLE ) || _fsm.isState( STATE.BATTLE_HURRY );
		}

		public void resetToRematch()
		{
			// Makes the next opening play the camera demo and UI entrance again, as for the first
			// round.
			_isEndedStartBattlePruduction = false;
		}

		private void entryInitBattle( FsmSystem fsm )
		{
			// ルールの情報をセット
			{
				// The clock restarts at the full limit every round, and the listener gets the
				// fresh value before the first tick.
				_timer.init( _battleTimeSec );
				if( _biListener != null )
				{
					_biListener.onChangeBattleTime( _timer );
				}

				// The rule and the battle effects are started before players are placed, since the
				// rule picks each start point.
				_rule.startBattle();
				_ctrls.battleEffect.startBattle();
			}

			// 各プレイヤーの情報を初期化 (初期位置、初期方向は、ルールに依存するので、ここで初期化する)
			PlayerDefData playerDef = SingletonBase<DefineManager>.getInstance().playerDef;
			RuntimeMapData.PlayerStartPointData[] startPoints = _scene._startPoints;

			// Start points come from the copy taken in execPostCreate; the rule chooses which
			// point each player index uses, and that same point becomes the player's respawn
			// point.
			for( int i = 0; i < startPoints.Length; ++i )
			{
				Player player = _ctrls.player.getPlayer( i );
				if( player == null )
				{
					continue;
				}
				RuntimeMapData.PlayerStartPointData startPoint = _rule.getPlayerStartPoint( startPoints, i );
				player.start(
					startPoint.index,
					startPoint.direction,
					0f,
					false
				);
				PlayerRespawn respawn = _ctrls.playerRespawn.getPlayerRespawnByPlayerIndex( i );
				if( respawn == null )
				{
					continue;
				}
				respawn.setRespawnInfo( new PlayerRespawn.PlayerRespawnInfo(){
					respawnIndex			= startPoint.index,
					respawnDirection		= startPoint.direction,
					respawnInvincibleTime	= playerDef.respawnInvincibleTime,
				} );
			}

			// NPCの所持アイテム情報を更新時に、プレイヤーの所持アイテム情報を反映する必要
			for( int i = 0; i < _ctrls.player.playerMax; ++i )
			{
				// Only players driven by an NPC that has both a player object and an NPC object
				// get their initial and limit item parameters copied.
				if( !_ctrls.npc.isNpc( i ) )
				{
					continue;
				}

				Player player = _ctrls.player.getPlayer( i );
				if( player == null )
				{
					continue;
				}

				NPC npc = _ctrls.npc.getNpcByPlayerIndex( i );
				if( npc == null )
				{
					continue;
				}

				npc.setItemInfos(
					player.status.initialParam,
					player.status.limitParam
				);
			}

			// Input is fully blocked through the opening and ready text; the countdown allows
			// READY input and the battle allows BATTLE input.
			_btlCtrlsCmdSetter.setInputAllowType( CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.NONE );
			_scene.setCameraSettings( _cameraParams );
			// The camera is set to this round's params and moved to its start position before the
			// scene and subclass prepare the round.
			_scene.cameraMoveToStartPos();

			// シーンに固有の準備
			_scene.setupBattle();
			// Scene-specific setup comes first, then the subclass's own per-round setup.
			initBattleInternal();

			// initBattle has no exec; advancing from its entry moves on to the opening.
			fsm.next();
		}
		private void entryOpen( FsmSystem fsm )
		{
			// 画面フェード演出開始
			if( _screenFadeProcess != null )
			{
				// The fade process in use decides the look: a plain fade, or the side-change slide
				// after a round reset.
				_screenFadeProcess.startFadeIn();
			}

			if( !_isEndedStartBattlePruduction )
			{
				// カメラの初期データを設定
				Vector3 min = Vector3.one * float.MaxValue;
				// Min and max start at the extreme float values so the first player's position
				// replaces both.
				Vector3 max = Vector3.one * float.MinValue;
				PlayerController players = _ctrls.player;
				for( int i = 0, n = players.playerMax; i < n; ++i )
				{
					Player player = players.getPlayer( i );
					if( player == null )
					{
						continue;
					}
					max = Vector3.Max( player.pos, max );
					min = Vector3.Min( player.pos, min );
				}
				// The demo camera centres on the midpoint of the players' bounding box. Example:
				// players at (0,0,0) and (10,0,4) give (5,0,2).
				Vector3 demoRootPos = Vector3.Lerp( min, max, 0.5f );

				// カメラを有効にする
				_ctrls.battleCamera.setCameraActive( true );

				// フェードイン演出開始と、カメラを開幕位置へ移動させる
				_ctrls.battleCamera.setDemoRootPos( demoRootPos );
				_ctrls.battleCamera.playDemo();
			}
		}
		private FsmSystem.ACTION execOpen( FsmSystem fsm )
		{
			_ctrls.battleCamera.update();
			// Waits while the fade process still reports fading; with no fade process the opening
			// goes on at once.
			if( _screenFadeProcess != null && _screenFadeProcess.isFadeIn() )
			{
				return FsmSystem.ACTION.END;
			}

			// Only the first opening goes to the UI entrance; later rounds skip it and the camera
			// demo wait.
			if( !_isEndedStartBattlePruduction )
			{
				// UIインへ
				fsm.setState( STATE.UI_IN );
				_isEndedStartBattlePruduction = true;
			}
			else
			{
				// レディーへ
				fsm.setState( STATE.READY );
			}

			return FsmSystem.ACTION.END;
		}
		private void entryUIIn( FsmSystem fsm )
		{
			if( _scene != null )
			{
				_scene.playSe( SE.BATTLE_START );
				// Tells the subclass the match has started; this happens only on the first opening
				// or after a rematch.
				_scene.onStartMatch();
			}

			// The UI entrance wait is read fresh from the define data each time.
			_tmpTimer = SingletonBase<DefineManager>.getInstance().gpBattleDef.uiInWaitTime;
			if( _ui != null )
			{
				_ui.startCockpitAnimation();
			}
		}

		private FsmSystem.ACTION execUIIn( FsmSystem fsm )
		{
			_ctrls.battleCamera.update();

			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _tmpTimer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();
			return FsmSystem.ACTION.END;
		}
		private FsmSystem.ACTION execCameraDemoWait( FsmSystem fsm )
		{
			_ctrls.battleCamera.update();

			// Waits for the opening camera demo to finish, then returns CONTINUE after next() as
			// the other untimed steps do.
			if( _ctrls.battleCamera.isPlayingDemoCamera )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryReady( FsmSystem fsm )
		{
			// Ready lasts uiRuleDispTime seconds while the ready text plays.
			_tmpTimer = SingletonBase<DefineManager>.getInstance().gpBattleDef.uiRuleDispTime;

			// 静的オブジェクトのカリング開始
			if( _scene != null )
			{
				GPEnvScene env = _scene.mapEnvScene as GPEnvScene;
				if( env != null )
				{
					// Static culling starts here and is ended by the battle result phase.
					env.startStaticCulling();
				}
			}

			if( _ui != null )
			{
				_ui.startReadyTextAnimation();
			}
		}
		private FsmSystem.ACTION execReady( FsmSystem fsm )
		{
			_ctrls.battleCamera.update();

			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _tmpTimer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();
			return FsmSystem.ACTION.END;
		}

		private void entryStartCountDown( FsmSystem fsm )
		{
			// The countdown length comes from the define data; the voice delay runs alongside it
			// in its own machine.
			_tmpTimer = SingletonBase<DefineManager>.getInstance().gpBattleDef.uiBattleStartCountDownTime;
			if( _scene != null )
			{
				_scene.playSe( SE.CHEER );
				_scene.playSe( SE.COUNT_DOWN_BEFORE_READY );
			}

			_btlCtrlsCmdSetter.setInputAllowType( CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.READY );

			if( _ui != null )
			{
				_ui.startBattleStartCountDownAnimationControl();
				_ui.changeCountDownState();
			}

			// Arms the voice machine; it is executed only from execStartCountDown.
			_countDownFsm.setState( COUNT_DOWN_STATE.WAIT_PLAY_CHARA_VOICE );
		}
		private FsmSystem.ACTION execStartCountDown( FsmSystem fsm )
		{
			// During the countdown players can respawn and move and the camera follows, but
			// blocks, bombs, items and AI do not update.
			updateReady();
			_countDownFsm.execute();

			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _ui != null )
			{
				_ui.updateStartBattleCountDownAnimation( deltaTime );
			}

			// Example: a countdown of 3 seconds with a voice delay of 1 speaks after about 1
			// second and ends after about 3.
			_tmpTimer -= deltaTime;
			if( _tmpTimer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			if( _ui != null )
			{
				// The countdown UI is closed before the go sound plays and the battle starts.
				_ui.endStartBattleCountDownAnimationControl();
			}

			if( _scene != null )
			{
				_scene.playSe( SE.COUNT_DOWN_AFTER_GO );
			}

			fsm.next();

			return FsmSystem.ACTION.END;
		}

		private void entryBattle( FsmSystem fsm )
		{
			// Normal battle music starts with a 0.5 crossfade argument.
			SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM( _scene.normalBgmName, 0.5f );

			_btlCtrlsCmdSetter.setInputAllowType( CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.BATTLE );

			// Items start only now, after the countdown.
			_ctrls.item.startBattle();

			if( _ui != null )
			{
				_ui.startGoTextAnimation();
				_ui.changeMainState();
			}

		}
		private FsmSystem.ACTION execBattle( FsmSystem fsm )
		{
			// The rule's verdict is checked before the clock, so a decided round ends even with
			// time left.
			if( updateBattle() )
			{
				// バトルが終了した場合の処理
				return endBattle( fsm );
			}

			// Switches to hurry once 60 seconds or less remain. Example: a 180 second limit enters
			// hurry after 120 seconds; a limit of 60 or less enters it on the first battle frame.
			if( _timer.timer <= 60f )
			{
				fsm.setState( STATE.BATTLE_HURRY );
				return FsmSystem.ACTION.END;
			}
			return FsmSystem.ACTION.END;
		}

		private void entryBattleHurry( FsmSystem fsm )
		{
			// Pinch music uses the battle define's crossfade time, unlike the fixed 0.5 used
			// elsewhere.
			SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM( _scene.pinchBgmName, SingletonBase<DefineManager>.getInstance().battleDef.bgmCrossFadeSec );
			// Marks that execEnd must pop one BGM.
			_needPopBgm = true;
			if( _scene != null )
			{
				_scene.playSe( SE.HURRY_UP );
				// The bit mask covers all player slots; the scene picks a random speaker among
				// them.
				_scene.playPlayerVoiceRandom( Player.VOICE_TYPE.SUDDEN_DEATH, BattleDef.ALL_PLAYER_BITS8 );
			}
		}
		private FsmSystem.ACTION execBattleHurry( FsmSystem fsm )
		{
			if( updateBattle() )
			{
				// バトルが終了した場合の処理
				return endBattle( fsm );
			}

			// Time running out ends the round even when the rule has not decided; the result then
			// holds whatever judgeBattle last wrote.
			if( _timer.timer <= 0f )
			{
				// 終了した場合の処理
				return endBattle( fsm );
			}
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execEnd( FsmSystem fsm )
		{
			// Cleanup always runs on the end step, whether the round ended by verdict, by time or
			// by leaving the phase.
			_ctrls.item.resetRequest();
			_ctrls.player.resetRequest();
			_ctrls.item.endBattle();
			_ctrls.battleEffect.endBattle();
			_rule.endBattle();

			// Pause flags are cleared here, so the next round starts unpaused.
			_isPause		= false;
			_isPauseGame	= false;
			_battleResultParam.reset();
			_btlCtrlsCmdSetter.setInputAllowType( CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.NONE );
			if( _needPopBgm )
			{
				SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM( false, 0.5f );
				_needPopBgm = false;
			}

			// Returns to init and CONTINUE; exit then sees init and skips the end step a second
			// time.
			fsm.setState( STATE.INIT );

			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execSupplyBlockDeterminate( FsmSystem fsm )
		{
			GPBattleDefData def = SingletonBase<DefineManager>.getInstance().gpBattleDef;
			// Schedules a refill only when more than one interval is left. Example: an interval of
			// 30 starting with 100 left refills at about 70, 40 and 10 left, then at 10 left the
			// cycle stops.
			if( _timer.timer > def.supplyBlockInterval )
			{
				fsm.next();
				return FsmSystem.ACTION.CONTINUE;
			}
			fsm.setState( SUPPLY_BLOCK_STATE.DONT_SUPPLY_BLOCK );
			return FsmSystem.ACTION.END;
		}
		private void entrySupplyBlockWait( FsmSystem fsm )
		{
			GPBattleDefData def = SingletonBase<DefineManager>.getInstance().gpBattleDef;
			// Restarts the interval clock for each refill.
			_supplyBlockTimer.init( def.supplyBlockInterval );
		}
		private FsmSystem.ACTION execSupplyBlockWait( FsmSystem fsm )
		{
			// This clock advances only here and is paused by pause, so the interval follows game
			// time.
			_supplyBlockTimer.update();
			if( _supplyBlockTimer.timer > 0f )
			{
				return FsmSystem.ACTION.END;
			}
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}
		private void entrySupplyBlock( FsmSystem fsm )
		{
			GPBattleDefData def = SingletonBase<DefineManager>.getInstance().gpBattleDef;
			// Drop rates, delays and marker interval all come from the battle define data.
			_ctrls.block.randomRepop(
				def.repopBlockPutRate,
				def.repopBlockItemPutRate,
				def.repopBlockDelay,
				def.repopBlockInterval,
				def.repopBlockFallMarkerInteval
			);

			// Back to the check state, so the next refill is only scheduled when enough time is
			// left.
			fsm.setState( SUPPLY_BLOCK_STATE.SUPPLY_BLOCK_DETERMINATE );

			if( _ui != null )
			{
				_ui.startWarningTextAnimation();
			}
			if( _scene != null )
			{
				_scene.playSe( SE.SUPPLY_BLOCK_WARNING );
			}
		}

		private void entryWaitPlayCharaVoice( FsmSystem fsm )
		{
			// Delay before the battle-start voice during the countdown.
			_charaVoiceTimer = SingletonBase<DefineManager>.getInstance().gpBattleDef.playCharaVoiceDelay;
		}

		private FsmSystem.ACTION execWaitPlayCharaVoice( FsmSystem fsm )
		{
			_charaVoiceTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _charaVoiceTimer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execPlayCharaVoice( FsmSystem fsm )
		{
			if( _scene != null )
			{
				// Any player may be picked to speak.
				_scene.playPlayerVoiceRandom( Player.VOICE_TYPE.BATTLE_START, BattleDef.ALL_PLAYER_BITS8 );
			}
			// Returning to init makes the voice play once per countdown.
			fsm.setState( COUNT_DOWN_STATE.INIT );

			return FsmSystem.ACTION.CONTINUE;
		}

		/// <summary>
		/// 準備中の更新
		/// </summary>
		private void updateReady()
		{
			// Subclass input first so players act on this frame's input.
			updateInput();
			_ctrls.playerRespawn.update();	// ゲームオーバーした人のモデルを復活させるために必要
			_ctrls.player.update();			// 入力などの状況更新、演出での挙動指示に必要
			_ctrls.battleCamera.update();	// 対象の移動に追従させるために必要
		}

		/// <summary>
		/// バトル中の更新
		/// </summary>
		/// <returns>終了したか</returns>
		private bool updateBattle()
		{
			// A paused game freezes the simulation, the clock and the refill cycle, and cannot end
			// the round.
			if( _isPauseGame )
			{
				return false;
			}

			updateInput();
			updateAi();

			_ctrls.playerRespawn.update();	// リスポーン地点の予測線を出すために必要
			_ctrls.block.update();			// ブロックNew、壊れたフラグクリア、爆風から守られるための配置等に必要
			_ctrls.instant.update();		// 爆弾が壊す壁を置くために必要
			_ctrls.item.update();			// アイテムが壊れないためにこれより前に更新 方向転換の判定はこれより後に更新する
			_ctrls.bomb.update();			// 入力などの状況更新、演出での挙動指示に必要
			_ctrls.fire.update();			// 爆風が燃える判定を有効にするのが、これより後ならOK
			_ctrls.player.update();			// 入力などの状況更新、演出での挙動指示に必要
			_ctrls.playerItemDrop.update();	// 壊れる前に更新
			_ctrls.battleCamera.update();	// 対象の移動に追従させるために必要
			_ctrls.battleEffect.update(); 	// ポイント演出用

			// バトルの情報
			{
				// The clock ticks after all controllers; the listener then shows the new time.
				_timer.update();
				if( _biListener != null )
				{
					_biListener.onChangeBattleTime( _timer
					);
				}
			}

			// Runs after the clock update, so the refill check reads this frame's time left.
			_supplyBlockFsm.execute();

			// 終了判定を返す
			return _rule.judgeBattle( out _battleResultParam.winnerTeam, out _battleResultParam.perfectTeam );
		}

		/// <summary>
		/// バトルを終了する
		/// </summary>
		private FsmSystem.ACTION endBattle( FsmSystem fsm )
		{
			// Without a scene the round cannot end; the state stays in battle.
			if( _scene == null )
			{
				return FsmSystem.ACTION.END;
			}

			// 使用した時間を計る
			_scene._battleLog.addBattleTime( _battleTimeSec - _timer.timer );

			// 行動を参照しないように操作無効を命令する
			_btlCtrlsCmdSetter.setInputAllowType( CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.NONE );

			// Leaving a paused round resumes the controllers and closes the pause UI before the
			// result starts.
			if( _isPause )
			{
				_scene.endPause();
			}
			// The result param is a struct, so the scene receives a copy and the reset below does
			// not touch it.
			_scene.startBattleResult( _battleResultParam );
			_battleResultParam.reset();

			// Moves the inner machine to its end step, which does the cleanup; CONTINUE is
			// returned rather than END.
			fsm.setState( STATE.END );

			return FsmSystem.ACTION.CONTINUE;
		}
	};

	/// <summary>
	/// バトル終了リザルト中の状態
	/// シーンのvirtual関数を呼び出している
	/// </summary>
	abstract protected class AbstractBattleResultState : IFsmState, BattleCameraController.ITargets
	{
		/// <summary>
		/// 状態の種類
		/// </summary>
		private readonly State STATE;
		private struct State
		{
			public int INIT;
			public int PRE_RESULT;
			public int RESULT;
			public int WAIT_ROTATE_CHARACTER_AND_UI;
			public int WAIT_ANIMATE_CHARACTER;
			public int PRE_END;
			public int END;
		};

		/// <summary>
		/// サウンド再生種類
		/// </summary>
		private struct SE
		{
			public const string BATTLE_END = "SE_btl_count_04";
			public const string CHEER = "SE_btl_kasnei_04";
			public const string DRAW = "SE_Jingle_gra_draw";
			public const string SETTLEMENT = "SE_Jingle_gra_end";
		}

		/// <summary>
		/// ジングルの音量を0にするために、下げているとき用フェード
		/// </summary>
		private const float JINGLE_FADE_TIME = 0.1f;

		/// <summary>
		/// マッチの結果情報
		/// </summary>
		private struct MatchParam
		{
			/// <summary>
			/// 作成
			/// </summary>
			/// <returns></returns>
			public static MatchParam create()
			{
				// Going through reset means a new value reads as match not ended, no winner and no
				// settlement cause.
				MatchParam matchParam = new MatchParam();
				matchParam.reset();
				return matchParam;
			}

			/// <summary>
			/// データを初期化する
			/// </summary>
			public void reset()
			{
				isEndMatch			= false;
				winnerTeam			= GPTEAM_TYPE.INVALID;
				causeOfSettlement	= AbstractGPRule.CAUSE_OF_SETTLEMENT.INVALID;
			}

			/// <summary>
			/// マッチが終了したか
			/// </summary>
			public bool isEndMatch;
			/// <summary>
			/// マッチを勝利したチーム
			/// </summary>
			public GPTEAM_TYPE winnerTeam;
			/// <summary>
			/// 勝敗が決まった原因
			/// </summary>
			public AbstractGPRule.CAUSE_OF_SETTLEMENT causeOfSettlement;
		};

		/// <summary>
		/// Inner machine for the result flow; the outer scene machine drives it through execute.
		/// </summary>
		private FsmSystem _fsm = new FsmSystem();

		/// <summary>
		/// バトルシーン開始時のコントローラー情報
		/// </summary>
		private Controllers					_ctrls					= Controllers.create();
		private string						_name					= string.Empty;
		/// <summary>
		/// Used when the round has a winner; its targets point at this state, which reports the
		/// best living winner.
		/// </summary>
		private CameraParams				_settlementCameraParams	= new CameraParams();
		/// <summary>
		/// Used on a drawn round; it looks at the map outline.
		/// </summary>
		private CameraParams				_drawCameraParams		= new CameraParams();
		private BattleResultParam			_battleResultParam		= BattleResultParam.create();
		private MatchParam					_matchParam				= MatchParam.create();
		/// <summary>
		/// Filled by the rule with winner-team player indices, best contributor first; -1 marks the
		/// end, so all eight are cleared before each use.
		/// </summary>
		private int[]						_tmpPlayerIndices		= new int[ 8 ];

		private AbstractGPMultiBattleUIBase	_ui				= null;
		private AbstractGPBattleSceneBase		_scene			= null;
		private AbstractGPRule				_rule			= null;
		private GPBattleInfoAdapter			_battleInfoAdapter		= null;
		/// <summary>
		/// Fallback target provider when there is no living winner to frame.
		/// </summary>
		private GetCameraTargetMapOutline	_getCameraTargetMapOutline	= null;

		/// <summary>
		/// Shared by the two timed steps, each loading it on entry.
		/// </summary>
		private float				_timer;
		/// <summary>
		/// Best living contributor of the winning team; null on a draw or when none is alive, which
		/// makes the camera frame the map outline.
		/// </summary>
		private Player				_cameraTargetPlayer	= null;

		abstract protected void entryPreResult( FsmSystem fsm );
		abstract protected FsmSystem.ACTION execPreResult( FsmSystem fsm );
		abstract protected void entryPreEnd( FsmSystem fsm );
		abstract protected FsmSystem.ACTION execPreEnd( FsmSystem fsm );

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected AbstractBattleResultState( string name, AbstractGPBattleSceneBase scene, AbstractGPMultiBattleUIBase ui )
		{
			_name	= name;
			_scene	= scene;
			_ui		= ui;

			// Inner order through next(): preResult (subclass), result, rotate and UI wait,
			// animation wait, preEnd (subclass), end.
			_fsm.init( 7 );
			STATE.INIT						= _fsm.add( new FsmState( "init",							null,				null,			null ) );
			STATE.PRE_RESULT				= _fsm.add( new FsmState( "preResult",						entryPreResult,		execPreResult,	null ) );
			STATE.RESULT					= _fsm.add( new FsmState( "result",							entryResult,		execResult,		null ) );
			STATE.WAIT_ROTATE_CHARACTER_AND_UI
											= _fsm.add( new FsmState( "waitRotateCharacterAndUi",		entryWaitRotateCharacterAndUi,	execWaitRotateCharacterAndUi,	null ) );
			STATE.WAIT_ANIMATE_CHARACTER	= _fsm.add( new FsmState( "waitAnimateCharacter",			entryWaitAnimateCharacter,		execWaitAnimateCharacter,		null ) );
			STATE.PRE_END					= _fsm.add( new FsmState( "preEnd",							entryPreEnd,		execPreEnd,		null ) );
			STATE.END						= _fsm.add( new FsmState( "end",							null,				execEnd,		null ) );
			_fsm.execute();
		}
		/// <summary>
		/// 開始処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public void entry( FsmSystem fsm )
		{
			// Any missing prerequisite leaves the inner machine in init, so no result runs.
			if( !_ctrls.isValid() )
			{
				_ctrls.dumpError( "failed start battle result" );
				return;
			}
			if( _scene == null )
			{
				return;
			}
			if( _rule == null )
			{
				return;
			}
			if( _battleInfoAdapter == null )
			{
				return;
			}
			_fsm.setState( STATE.PRE_RESULT );
		}
		/// <summary>
		/// 自分の名前を取得
		/// </summary>
		/// <value>自分の名前</value>
		public string	name { get{ return _name; } }
		/// <summary>
		/// コントローラーをセットする
		/// </summary>
		/// <param name="ctrls">コントローラー</param>
		public void setControllers( Controllers ctrls, GPBattleInfoAdapter battleInfoAdapter )
		{
			_ctrls				= ctrls;
			_battleInfoAdapter	= battleInfoAdapter;
		}
		public void setRule( AbstractGPRule rule )
		{
			_rule = rule;
		}
		/// <summary>
		/// 各種カメラのパラメータをセット
		/// </summary>
		/// <param name="cameraParams">カメラパラメータ</param>
		public void setCameraParams( CameraParams settlementCameraParams, CameraParams drawCameraParams, GetCameraTargetMapOutline getCameraTargetMapOutline )
		{
			_settlementCameraParams		= settlementCameraParams;
			_drawCameraParams			= drawCameraParams;
			_getCameraTargetMapOutline	= getCameraTargetMapOutline;
		}

		/// <summary>
		/// バトル結果の情報をセットする
		/// </summary>
		/// <param name="battleResultParam">バトル結果のデータ</param>
		public void setBattleResultParam( BattleResultParam battleResultParam )
		{
			_battleResultParam = battleResultParam;
		}

		/// <summary>
		/// アップデート前の処理
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{
			_fsm.execute();

			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// 終了処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public void exit( FsmSystem fsm )
		{
			// Skips the end step when the flow never started or already reached init through
			// execEnd.
			if( _fsm.isState( STATE.INIT ) )
			{
				// 既に初期化済みの場合は何もしない
				return;
			}

			_fsm.setState( STATE.END );
			_fsm.execute();
			_fsm.execute();
		}

		/// <summary>
		/// カメラの注視対象
		/// </summary>
		/// <param name="targets">カメラの注視対象が格納される配列 (バトルカメラコントローラーがnewして渡して来る)</param>
		/// <param name="startIndex">配列の格納始点</param>
		/// <returns>格納数</returns>
		public int getCameraTargets( ref Vector3[] targets, int startIndex )
		{
			// Returns how many positions were written. Example: with a live target player it
			// writes that player's position at startIndex and returns 1; otherwise it asks the map
			// outline provider, or returns 0 without one.
			if( targets == null || startIndex >= targets.Length )
			{
				return 0;
			}

			if( _cameraTargetPlayer == null || _cameraTargetPlayer.isInit || _cameraTargetPlayer.isDead )
			{
				// プレイヤーが存在しないとき、外延のボードを狙う
				return _getCameraTargetMapOutline == null ? 0 : _getCameraTargetMapOutline.getCameraTargets( ref targets, startIndex );
			}
			else
			{
				// プレイヤーが存在する時、プレイヤーを狙う
				targets[ startIndex ] = _cameraTargetPlayer.pos; 
				return 1;
			}
		}

		private void entryResult( FsmSystem fsm )
		{
			// Puts the block controller in result mode; the reset phase ends it.
			_ctrls.block.startResult();

			_cameraTargetPlayer = null;
			for( int i = 0; i < _tmpPlayerIndices.Length; ++i )
			{
				_tmpPlayerIndices[ i ] = -1;
			}
			// A round with no winner team is a draw.
			bool isDraw = _battleResultParam.winnerTeam == GPTEAM_TYPE.INVALID;

			// 試合が終了するかを判定
			if( _rule != null )
			{
				// The match verdict is taken once here and used only when the animation wait ends.
				_matchParam.isEndMatch = _rule.judgeMatch( out _matchParam.winnerTeam, out _matchParam.causeOfSettlement );
				if( !isDraw )
				{
					// The camera target is the first listed winner who is neither in init nor
					// dead; on a draw no target is picked.
					_rule.getPlayerIndicesSortByContribution( _battleResultParam.winnerTeam, ref _tmpPlayerIndices );
					for( int i = 0; i < _tmpPlayerIndices.Length; ++i )
					{
						int index = _tmpPlayerIndices[ i ];
						if( index == -1 )
						{
							break;
						}

						Player player = _ctrls.player.getPlayer( index );
						if( player == null || player.isInit || player.isDead )
						{
							continue;
						}

						_cameraTargetPlayer = player;
						break;
					}
				}
			}

			// カメラのセット
			if( _scene != null )
			{
				// Draws frame the map outline; decided rounds use the params whose target is this
				// state, that is the chosen player.
				CameraParams cameraParams = isDraw ? _drawCameraParams : _settlementCameraParams;
				_scene.setCameraSettings( cameraParams );

				GPEnvScene env = _scene.mapEnvScene as GPEnvScene;
				if( env != null )
				{
					// Ends the culling started by the battle phase's ready step.
					env.endStaticCulling();
				}

				_scene.playSe( SE.CHEER );
			}

			// サウンド
			{
				SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
				string jingleLabel = isDraw ? SE.DRAW : SE.SETTLEMENT;
				// BGM fades out over 0.1 seconds while the end sound and the draw or settlement
				// jingle start.
				soundMgr.stopBGM( JINGLE_FADE_TIME );
				soundMgr.play( SE.BATTLE_END );
				soundMgr.play( jingleLabel );
			}

			// エントラストの準備
			for( int i = 0; i < _ctrls.player.playerMax; ++i )
			{
				Player player = _ctrls.player.getPlayer( i );
				if( player == null )
				{
					continue;
				}

				// 自分の行動ログ取得
				if( _scene != null )
				{
					Player.ActionLog actionLog = player.getActionLog();
					// Action logs are collected for every existing player, dead ones included,
					// before the alive check.
					_scene._battleLog.addPlayerActionLog( i, actionLog );
				}

				if( player.isInit || player.isDead )
				{
					continue;
				}
				// Live players are put under scripted control for the staging and lose any bomb
				// they carried.
				player.forceStartEntrustForProduction();

				player.removeBombWhenEntrust();
			}
		}

		private FsmSystem.ACTION execResult( FsmSystem fsm )
		{
			// The result step only advances; CONTINUE lets the rotate and UI wait begin without
			// waiting on END.
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryWaitRotateCharacterAndUi( FsmSystem fsm )
		{
			// 絵柄を回転させて、キャラクターを静止させて、強調画面と結果を一部文字を加えて表示する時間分待つ
			GPBattleResultDefData def = SingletonBase<DefineManager>.getInstance().gpBattleResultDef;
			// Example: a round finish wait of 2, a perfect text wait of 1 and a point wait of 0.5
			// give 3.5 seconds for a perfect round with the bonus effect, 3 without the effect and
			// 2 when no team is perfect.
			_timer = def.waitRoundFinishUiTime;
			if( _battleResultParam.perfectTeam != GPTEAM_TYPE.INVALID )
			{
				// パーフェクト演出
				_timer += def.waitParfectUiTextWaitTime;
				if( _ui != null && _ui.isEnableBonusPointEffect() )
				{
					_timer += def.waitParfectUiPointWaitTime;
				}
			}

			// リザルトラウンド系UIへ切り替える
			if( _ui != null )
			{
				_ui.changeWaitState();

				// The value passed is the perfect team, INVALID when none, together with the
				// rule's current set count or 0.
				GPTEAM_TYPE winnerTeam		= _battleResultParam.perfectTeam;
				int setCount		= _rule != null ? _rule.currentSetCount : 0;
				_ui.changeRoundFinishState( winnerTeam, setCount );
			}
		}
		private FsmSystem.ACTION execWaitRotateCharacterAndUi( FsmSystem fsm )
		{
			updateResult();

			// ゆっくりプレイヤーが回転させること
			GPBattleResultDefData def = SingletonBase<DefineManager>.getInstance().gpBattleResultDef;
			// Each frame turns each scripted player a fraction lv·deltaTime of the way toward
			// facing the camera on the horizontal plane. Example: lv 3 at a 1/60 step moves 5% of
			// the remaining angle per frame.
			float lv = def.charaRotLerpBySec;
			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			Vector3 camPos = _ctrls.battleCamera.position;
			for( int i = 0; i < _ctrls.player.playerMax; ++i )
			{
				Player target = _ctrls.player.getPlayer( i );
				if( target == null || !target.isEntrust )
				{
					continue;
				}
				Vector3 playerPos = target.pos;
				Vector3 dir = camPos - playerPos;
				// Flattening the direction keeps players upright while they turn.
				dir.y = 0f;

				Quaternion toRot = Quaternion.LookRotation( dir.normalized, Vector3.up );
				Quaternion rot = Quaternion.Lerp( target.rot, toRot, lv * deltaTime );
				target.setRotWhileEntruct( rot );
			}

			_timer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _timer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.END;
		}

		private void entryWaitAnimateCharacter( FsmSystem fsm )
		{
			// 勝敗分のアニメーションを再生する時間分待つ
			GPBattleResultDefData def = SingletonBase<DefineManager>.getInstance().gpBattleResultDef;
			// The animation wait length comes from the result define data.
			_timer = def.waitCharacterAnimationTime;

			// 勝敗のアニメーションを設定
			Bit8 winnerPlayers;
			winnerPlayers = new Bit8();
			Bit8 losePlayers;
			losePlayers = new Bit8();
			for( int i = 0; i < _ctrls.player.playerMax; ++i )
			{
				Player player = _ctrls.player.getPlayer( i );
				if( player == null || player.isInit || player.isDead )
				{
					continue;
				}
				GPTEAM_TYPE playerTeam = _battleInfoAdapter.getTeamTypeByPlayerIndex( i );
				// On a draw winnerTeam is INVALID, so every live player gets the lose trigger and
				// is added to losePlayers.
				if( playerTeam == _battleResultParam.winnerTeam )
				{
					player.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_START_SP_IDLE );
				}
				else
				{
					player.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_LOSE );
					losePlayers.up( i );
				}
			}

			// セリフの設定
			if( _cameraTargetPlayer != null )
			{
				// Only the camera target speaks the win line; when the winning team has no live
				// player the draw voice plays from losePlayers instead.
				winnerPlayers.up( _cameraTargetPlayer.playerIndex );
			}

			if( winnerPlayers.count > 0 )
			{
				// 勝敗を決した場合
				_scene.playPlayerVoiceRandom( Player.VOICE_TYPE.BATTLE_WIN, winnerPlayers );
			}
			else if( losePlayers.count > 0 )
			{
				// 引き分けの場合
				_scene.playPlayerVoiceRandom( Player.VOICE_TYPE.DRAW, losePlayers );

			}

		}
		private FsmSystem.ACTION execWaitAnimateCharacter( FsmSystem fsm )
		{
			updateResult();

			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			_timer -= deltaTime;
			if( _timer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			// マッチの勝敗が着いていたら、マッチリザルトへ。着いていなかったら、リセットへ
			if( _scene != null )
			{
				// The verdict taken in entryResult decides where the scene goes next; the call
				// switches the outer machine away from this phase.
				if( _matchParam.isEndMatch )
				{
					// マッチリザルトへ
					_scene.startMatchResult( _matchParam.winnerTeam, _battleResultParam.winnerTeam, _matchParam.causeOfSettlement );
				}
				else
				{
					// リセットへ
					_scene.startReset();
				}
			}

			// Moves the inner machine to the subclass preEnd step.
			fsm.next();

			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execEnd( FsmSystem fsm )
		{
			// Clears everything per round, so the next round starts with no winner, no target and
			// no match verdict.
			_battleResultParam.reset();
			_cameraTargetPlayer = null;
			_matchParam.reset();

			fsm.setState( STATE.INIT );

			return FsmSystem.ACTION.CONTINUE;
		}

		private void updateResult()
		{
			// Same update order as a battle frame, without respawn, AI, input, effects or the
			// clock, so blasts and items settle during the staging.
			_ctrls.block.update();			// ブロックNew、壊れたフラグクリア、爆風から守られるための配置等に必要
			_ctrls.instant.update();		// 爆弾が壊す壁を置くために必要
			_ctrls.item.update();			// アイテムが壊れないためにこれより前に更新 方向転換の判定はこれより後に更新する
			_ctrls.bomb.update();			// 入力などの状況更新、演出での挙動指示に必要
			_ctrls.fire.update();			// 爆風が燃える判定を有効にするのが、これより後ならOK
			_ctrls.player.update();			// 入力などの状況更新、演出での挙動指示に必要
			_ctrls.playerItemDrop.update();	// 壊れる前に更新
			_ctrls.battleCamera.update();	// 対象の移動に追従させるために必要
		}
	}; // abstract protected class AbstractBattleResultState : IFsmState

	/// <summary>
	/// Shows the end of the match: a wait after the last round, then either the winner team's
	/// presentation with a 3D demo or the draw text, then the result UI, which holds until the
	/// scene leaves; exit gives the borrowed models back.
	/// </summary>
	abstract protected class AbstractMatchResultState : IFsmState
	{
		/// <summary>
		/// マッチ終了時のプレイヤー情報
		/// </summary>
		public struct MatchResultParam
		{
			/// <summary>
			/// マッチの勝者チーム
			/// </summary>
			public GPTEAM_TYPE	matchWinnerTeamType;
			/// <summary>
			/// マッチを終わらせるラストバトルに勝者となったチーム
			/// </summary>
			public GPTEAM_TYPE	lastBattleWinnerTeamType;
			/// <summary>
			/// Copied from the rule's match verdict by startMatchResult.
			/// </summary>
			public AbstractGPRule.CAUSE_OF_SETTLEMENT	causeOfSettlement;

			/// <summary>
			/// 作成
			/// </summary>
			/// <returns>シーン情報</returns>
			public static MatchResultParam create()
			{
				MatchResultParam mrp = new MatchResultParam();
				mrp.reset();
				return mrp;
			}

			/// <summary>
			/// リセット
			/// </summary>
			public void reset()
			{
				matchWinnerTeamType			= GPTEAM_TYPE.INVALID;
				lastBattleWinnerTeamType	= GPTEAM_TYPE.INVALID;
				causeOfSettlement			= AbstractGPRule.CAUSE_OF_SETTLEMENT.INVALID;
			}
		}

		/// <summary>
		/// 状態の種類
		/// </summary>
		private readonly State STATE;
		private struct State
		{
			public int INIT;
			public int BATTLE_FINISH;
			public int DRAW_DETERMINATE;
			public int DRAW_SLIDE_IN;
			public int TEAM_DEMO;
			public int RESULT_SLIDE_IN;
			public int END;
		}

		/// <summary>
		/// サウンド再生種類
		/// </summary>
		private struct SE
		{
			public const string CHEER = "SE_btl_kasnei_05";
		}

		/// <summary>
		/// バックミュージック
		/// </summary>
		private struct BGM
		{
			public const string RESULT_DEMO = "BGM_gra_result";
		}

		/// <summary>
		/// Inner machine for the match result flow, driven by execute.
		/// </summary>
		private FsmSystem _fsm = new FsmSystem();

		/// <summary>
		/// バトルシーン開始時のコントローラー情報
		/// </summary>
		private Controllers				_ctrls					= Controllers.create();
		private string					_name					= string.Empty;
		private CameraParams			_settlementCameraParams	= new CameraParams();
		private CameraParams			_drawCameraParams		= new CameraParams();
		private MatchResultParam		_matchResultParam		= MatchResultParam.create();

		private AbstractGPMultiBattleUIBase	_ui			= null;
		private AbstractGPBattleSceneBase	_scene			= null;
		private AbstractGPRule			_rule			= null;
		/// <summary>
		/// Shared team presentation whose target team is the match winner; setMatchResultParam
		/// keeps it in step.
		/// </summary>
		private TeamDemoState			_teamDemoState	= null;

		/// <summary>
		/// 待ち時間用のタイマー
		/// </summary>
		private float				_timer;

		/// <summary>
		/// Scene object with the result demo camera, animator and pivots; shown from screen close
		/// until the end step.
		/// </summary>
		private GPDemoDataComponent					_demoData		= null;
		/// <summary>
		/// Indexed by player index so the end step returns each model to its own player.
		/// </summary>
		private Player.CharacterModel[]				_playerModels	= new Player.CharacterModel[ 6 ];

		private GPDemoPlayer	_gpDemoPlayer = new GPDemoPlayer();

		abstract protected void entryInternal();
		abstract protected void exitInternal();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected AbstractMatchResultState( string name, AbstractGPBattleSceneBase scene, AbstractGPMultiBattleUIBase ui )
		{
			_name	= name;
			_scene	= scene;
			_ui		= ui;

			// Wait times for the winner's presentation; the last wait uses
			// undispNameWaitTimeWhenResultDemo.
			var timerParams = TeamDemoState.TimerParams.create();
			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			if( def != null )
			{
				timerParams.emblemSlideInWaitTime	= def.emblemSlideInWaitTimeWhenResultDemo;
				timerParams.dispNameWaitTime		= def.dispNameWaitTimeWhenResultDemo;
				timerParams.demo3dWaitTime			= def.undispNameWaitTimeWhenResultDemo;
			}

			_teamDemoState = new TeamDemoState("teamDemo", ui, timerParams, new TeamDemoState.Callbacks()
				{
					onScreenOpen	= onScreenOpen,
					onScreenClose	= onScreenClose,
				}
			);

			// Flow: battleFinish waits, drawDeterminate goes to teamDemo for a winner or to
			// drawSlideIn for a draw, both reach resultSlideIn, which has no exec and holds until
			// the scene leaves this phase; the end step restores the models.
			_fsm.init( 7 );
			STATE.INIT				= _fsm.add( new FsmState( "init",			null,				null,				null ) );
			STATE.BATTLE_FINISH		= _fsm.add( new FsmState( "battleFinish",	entryBattleFinish,	execWaitTime,		null ) );
			STATE.DRAW_DETERMINATE	= _fsm.add( new FsmState( "drawDeterminate",null,				execDrawDeterminate,null ) );
			STATE.DRAW_SLIDE_IN		= _fsm.add( new FsmState( "drawSlideIn",	entryDrawTextSlideIn,execDrawTextSlideIn,null ) );
			STATE.TEAM_DEMO			= _fsm.add( _teamDemoState );
			STATE.RESULT_SLIDE_IN	= _fsm.add( new FsmState( "resultSlideIn",	entryResultSlideIn,	null,				null ) );
			STATE.END				= _fsm.add( new FsmState( "end",			null,				execEnd,			null ) );
			_fsm.execute();
		}
		/// <summary>
		/// 自分の名前を取得
		/// </summary>
		/// <value>自分の名前</value>
		public string	name { get{ return _name; } }
		/// <summary>
		/// コントローラーをセットする
		/// </summary>
		/// <param name="ctrls">コントローラー</param>
		public void setControllers( Controllers ctrls )
		{
			_ctrls = ctrls;
		}
		public void setRule( AbstractGPRule rule )
		{
			_rule = rule;
		}
		/// <summary>
		/// 使用のデモデータをセットする
		/// </summary>
		/// <param name="demoData">使用するデモデータ</param>
		public void setDemoData( GPDemoDataComponent demoData )
		{
			_demoData		= demoData;
		}
		/// <summary>
		/// 各種カメラのパラメータをセット
		/// </summary>
		/// <param name="cameraParams">カメラパラメータ</param>
		public void setCameraParams( CameraParams settlementCameraParams, CameraParams drawCameraParams )
		{
			_settlementCameraParams		= settlementCameraParams;
			_drawCameraParams			= drawCameraParams;
		}
		/// <summary>
		/// マッチ結果の情報をセットする
		/// </summary>
		/// <param name="matchResultParam">マッチ結果のデータ</param>
		public void setMatchResultParam( MatchResultParam matchResultParam )
		{
			_matchResultParam = matchResultParam;
			if( _teamDemoState != null )
			{
				// The presentation's target team follows every new result param, so it must be set
				// before this phase is entered.
				_teamDemoState.setTargetTeam( _matchResultParam.matchWinnerTeamType );
			}
		}
		/// <summary>
		/// 開始処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public void entry( FsmSystem fsm )
		{
			if( !_ctrls.isValid() )
			{
				_ctrls.dumpError( "failed start match result" );
				return;
			}
			if( _scene == null )
			{
				return;
			}
			if( _rule == null )
			{
				return;
			}

			// The subclass hook runs before the first inner state is chosen.
			entryInternal();

			_fsm.setState( STATE.BATTLE_FINISH );
		}
		/// <summary>
		/// アップデート前の処理
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{
			// The demo player updates before the inner machine, so listeners move before the
			// presentation's timers.
			_gpDemoPlayer.update();

			_fsm.execute();

			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// 終了処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public void exit( FsmSystem fsm )
		{
			// exitInternal and the demo reset run even when the flow never started; the end step
			// runs only when it did.
			exitInternal();

			_gpDemoPlayer.reset();
			if( _fsm.isState( STATE.INIT ) )
			{
				// 既に初期化済みの場合は何もしない
				return;
			}

			_fsm.setState( STATE.END );
			_fsm.execute();
			_fsm.execute();
		}

		/// <summary>
		/// Builds three result listeners from the winner models; a slot stays null when there are
		/// fewer pivots, and a missing wait time counts as 0.
		/// </summary>
		private void copyToDemoSettings( ref GPDemoPlayer.DemoSettings settings, GPDemoDataComponent demoData, Player.CharacterModel[] models, Player winVoiceSpeaker )
		{
			Transform[] playerPivots = null;
			if( demoData != null )
			{
				settings.camera	= demoData.demoCamera;
				settings.cameraAnim	= demoData.cameraAnim;
				playerPivots		= demoData.playerPivots;
			}

			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			float[] winPauseWaitTimes = null;
			if( def != null )
			{
				winPauseWaitTimes = def.winPauseWaitTimesWhenResultDemo;
			}

			GPDemoPlayer.IDemoEventListener[] eventListeners = new GPDemoPlayer.IDemoEventListener[ 3 ];
			for( int playerIndex = 0; playerIndex < eventListeners.Length; ++playerIndex )
			{
				Player.CharacterModel charaModel = null;
				if( models != null && models.isValidIndex( playerIndex ) )
				{
					charaModel = models[ playerIndex ];
				}

				float winPauseWaitTime = 0;
				if( winPauseWaitTimes != null && winPauseWaitTimes.isValidIndex( playerIndex ) )
				{
					winPauseWaitTime = winPauseWaitTimes[ playerIndex ];
				}

				if( playerPivots != null && playerPivots.isValidIndex( playerIndex ) )
				{
					// Only slot 0 gets the speaker, so one win voice plays.
					bool isFirst = playerIndex == 0;
					eventListeners[ playerIndex ] = new ResultDemoEventListener(
						charaModel,
						playerPivots[ playerIndex ],
						winPauseWaitTime,
						isFirst ? winVoiceSpeaker : null
					);
				}
			}

			settings.eventListeners = eventListeners;
		}

		private void onScreenOpen()
		{
			// Starts the result music and the demo when the emblem begins to slide out; the end
			// step pops the music.
			SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM( BGM.RESULT_DEMO, 0.5f );
			// デモを再生する
			_gpDemoPlayer.play();
		}

		/// <summary>
		/// Runs when the winner's emblem covers the screen: shows the result stage, hides the
		/// battle, borrows every player model and fills up to three winner slots in player order.
		/// </summary>
		private void onScreenClose()
		{
			if( _demoData != null )
			{
				_demoData.gameObject.SetActive( true );
			}

			// バトルカメラを無効にする
			_ctrls.battleCamera.setCameraActive( false );

			// デモ再生情報のセット
			GPDemoPlayer.DemoSettings demoSettings = GPDemoPlayer.DemoSettings.create();

			GameObject chaRoot = null;
			if( _scene != null )
			{
				_scene.playSe( SE.CHEER );
				// The crowd loop started after the start demo stops here, with its longer stop
				// fade.
				_scene.stopCheerLoopSe();

				chaRoot = _scene.chaRoot;
			}

			Player.CharacterModel[] playerModels = new Player.CharacterModel[ 3 ];
			int winnerModelCount = 0;
			PlayerController playerCtrl = _ctrls.player;
			GPBattleInfoAdapter gp = _scene._battleInfoAdapter;
			Player firstPlayer = null;
			if( playerCtrl != null && chaRoot != null )
			{
				for( int i = 0; i < playerCtrl.playerMax; ++i )
				{
					Player player = playerCtrl.getPlayer( i );
					if( player == null )
					{
						continue;
					}

					// Every player's model is taken, not just the winners', and all are hidden
					// below.
					Player.CharacterModel chaModel = player.detachModel();
					if( chaModel == null )
					{
						continue;
					}
					chaModel.setContentParent( chaRoot.transform );
					_playerModels[ i ] = chaModel;

					GPTEAM_TYPE hitTeam = gp.getTeamTypeByPlayerIndex( i );
					// Models of the winning team go into the demo slots in player order.
					if( hitTeam == _matchResultParam.matchWinnerTeamType )
					{
						if ( !playerModels.isValidIndex( winnerModelCount ) )
						{
							// A fourth winner ends the loop.
							break;
						}
						playerModels[ winnerModelCount ] = chaModel;
						winnerModelCount++;
						// The first winner found speaks the win voice through slot 0.
						if( firstPlayer == null )
						{
							firstPlayer = player;
						}
					}

					GameObject model = chaModel.model;
					if( model != null )
					{
						model.SetActive( false );
					}
				}
			}

			// デモ再生情報をセットする
			copyToDemoSettings( ref demoSettings, _demoData, playerModels, firstPlayer );
			// Stops any current demo before taking these settings; play starts in onScreenOpen.
			_gpDemoPlayer.initDemoSettings( demoSettings );

			// リザルト終了演出で、典型作業を行う
			{
				ItemController item = _ctrls.item;
				if( item != null )
				{
					// Leftover items and bombs are cleared while the screen is covered.
					item.removeAll();
				}

				BombController bomb = _ctrls.bomb;
				if( bomb != null )
				{
					bomb.resetAll();
				}
			}

			// リザルト用UIのセッティング
			setupResultUI();

			// リザルト用UIへ切り替える
			if( _ui != null )
			{
				_ui.changeResultState();
			}
		}

		/// <summary>
		/// リザルトUIのセッティング
		/// </summary>
		private void setupResultUI()
		{
			// Needs both UI and rule; otherwise the result UI keeps its old values.
			if( _ui == null || _rule == null )
			{
				return;
			}

			// Team totals and per-member scores are pushed for every GP team.
			int length = BattleDef.GP_TEAMS.Length;
			for( int i = 0; i < length; ++i )
			{
				GPTEAM_TYPE team = (GPTEAM_TYPE)BattleDef.GP_TEAMS[ i ];
				int teamPoint = _rule.getTeamPoint( team );
				int teamDeathCount = _rule.getTeamMemberTotalDeathCount( team );
				_ui.setTeamPoint( team, teamPoint );
				_ui.setTeamDeathCount( team, teamDeathCount );

				// Three member slots are filled for each team, whatever the team size.
				for( int j = 0; j < 3; ++j )
				{
					int point = _rule.getMemberPoint( team, j );
					int deathCount = _rule.getMemberDeathCount( team, j );
					_ui.setPoint( team, j, point, deathCount );
				}
			}
		}

		private void entryBattleFinish( FsmSystem fsm )
		{
			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			if( def != null )
			{
				// Without define data the wait keeps its previous value.
				_timer = def.undispBattleFinishWaitTime;
			}

			// Blocks switch to result mode for the match staging as they do for a round.
			_ctrls.block.startResult();

			GPBattleInfoAdapter gp = _scene._battleInfoAdapter;

			// A match draw uses the draw camera; a decided match uses the settlement camera.
			CameraParams cameraParams = _matchResultParam.matchWinnerTeamType == GPTEAM_TYPE.INVALID ? _drawCameraParams : _settlementCameraParams;
			_scene.setCameraSettings( cameraParams );
			for( int i = 0; i < _ctrls.player.playerMax; ++i )
			{
				Player player = _ctrls.player.getPlayer( i );
				if( player == null )
				{
					continue;
				}

				GPTEAM_TYPE playerTeam = gp.getTeamTypeByPlayerIndex( i );
				// On a match draw, players of the team that won the last round play the lose
				// animation.
				if( _matchResultParam.matchWinnerTeamType == GPTEAM_TYPE.INVALID )
				{
					if( _matchResultParam.lastBattleWinnerTeamType == playerTeam )
					{
						player.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_LOSE );
					}
				}
			}

			// The subclass is told the winner, or INVALID on a draw, before the wait runs.
			_scene.onStartMatchResult( _matchResultParam.matchWinnerTeamType );
		}

		private FsmSystem.ACTION execDrawDeterminate( FsmSystem fsm )
		{
			// A winner gets the team presentation; a draw skips it and fills the result UI right
			// away.
			if( _matchResultParam.matchWinnerTeamType != GPTEAM_TYPE.INVALID )
			{
				_fsm.setState( STATE.TEAM_DEMO );
			}
			else
			{
				setupResultUI();

				if( _ui != null )
				{
					_ui.changeResultWhenDrawState();
				}

				_fsm.setState( STATE.DRAW_SLIDE_IN );
			}
			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryDrawTextSlideIn( FsmSystem fsm )
		{
			GPDemoDefData def = SingletonBase<DefineManager>.getInstance().gpDemoDef;
			if( def != null )
			{
				_timer = def.drawTextSlideInWaitTimeWhenResultDemo;
			}

			// The draw text starts together with its wait.
			_ui.startDrawTextAnimation();
		}

		private FsmSystem.ACTION execDrawTextSlideIn( FsmSystem fsm )
		{
			_timer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _timer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			// The draw path goes straight to the result UI, skipping the team presentation.
			fsm.setState( STATE.RESULT_SLIDE_IN );

			return FsmSystem.ACTION.END;
		}

		private void entryResultSlideIn( FsmSystem fsm )
		{
			if( _ui != null )
			{
				// Hides the winner's names left by the presentation, then starts the result UI.
				_ui.hideTeamPlayerNames( _matchResultParam.matchWinnerTeamType );
				_ui.startResult( _matchResultParam.matchWinnerTeamType, _matchResultParam.causeOfSettlement );
			}
		}

		private FsmSystem.ACTION execEnd( FsmSystem fsm )
		{
			// デモの去り際
			if( _demoData != null )
			{
				// Hides the result stage before the models are handed back.
				_demoData.gameObject.SetActive( false );
			}

			// ダミーカメラを有効にする
			if( _scene != null )
			{
				// The dummy camera takes over rendering; the reset phase turns it off again.
				_scene.setDummyCameraActive( true );
			}

			// 各プレイヤーのキャラモデルをプレイヤーに戻す
			PlayerController playerCtrl = _ctrls.player;

			if( playerCtrl != null )
			{
				for( int i = 0; i < _playerModels.Length; ++i )
				{
					Player player = playerCtrl.getPlayer( i );
					if( player == null )
					{
						continue;
					}

					Player.CharacterModel chaModel = _playerModels[ i ];
					_playerModels[ i ] = null;
					if( chaModel == null )
					{
						continue;
					}
					
					// Ends the terminal animation before the model goes back to its player.
					chaModel.exitTerminalAnim();

					GameObject model = chaModel.model;
					if( model != null )
					{
						// The world pose is zeroed so the model does not keep its demo pivot pose.
						model.transform.position	= Vector3.zero;
						model.transform.rotation	= Quaternion.identity;
					}

					player.attachCharaModel( chaModel );
				}
			}

			_timer = 0f;
			_matchResultParam.reset();

			// Pops the result music pushed in onScreenOpen.
			SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM( false, 0.5f );

			fsm.setState( STATE.INIT );

			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execWaitTime( FsmSystem fsm )
		{
			// Fire keeps updating during the wait, so blasts from the last round still burn out.
			_ctrls.fire.update();

			_timer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if( _timer > 0f )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.END;
		}
	}; // AbstractMatchResultState

	/// <summary>
	/// Hooks for the concrete scene: match start and match result notices, the three phase
	/// factories Awake calls, the ready scene name, the input delay and building AI map info.
	/// </summary>
	abstract protected void onStartMatch();
	abstract protected void onStartMatchResult( GPTEAM_TYPE matchWinnerTeamType );
	abstract protected AbstractBattleState createBattleState( string name );
	abstract protected AbstractBattleResultState createBattleResultState( string name );
	abstract protected AbstractMatchResultState createMatchResultState( string name );
	abstract protected string readySceneName { get; }
	abstract protected uint inputDelay { get; }
	abstract protected void createMapInfoForAI();

	/// <summary>
	/// リセット中の状態
	/// </summary>
	private class ResetState : IFsmState
	{
		private readonly State STATE;
		/// <summary>
		/// 状態の種類
		/// </summary>
		private struct State
		{
			public int INIT;
			public int CLOSE;
			public int CLOSING_PRODUCTION;
			public int PRE_RESET;
			public int CREATE_STAGE;
			public int POST_RESET;
			public int END;
		};

		/// <summary>
		/// リセット後の次の状態タイプ
		/// </summary>
		public enum NEXT_STATE_TYPE
		{
			BATTLE,
			APPEAR_DEMO,
		}

		/// <summary>
		/// Handed to the stage creation state so it returns here after rebuilding the stage.
		/// </summary>
		private static readonly string	STATE_NAME_POST_RESET	= "postReset";

		private FsmSystem _fsm = new FsmSystem();

		private Controllers							_ctrls				= Controllers.create();
		private string								_name				= string.Empty;

		private AbstractGPBattleSceneBase					_scene				= null;
		private CreateBattleStageState				_createBattleStageState	= null;	// ステージ生成に切り替えるのに必要
		private Map									_map				= null;			
		private AbstractGPMultiBattleUIBase				_ui					= null;
		/// <summary>
		/// Set by the scene before each reset: BATTLE after a round, APPEAR_DEMO after a rematch.
		/// </summary>
		private NEXT_STATE_TYPE						_nextStateType;
		private IScreenFadeProcess					_screenFadeProcess	= null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ResetState( string name, AbstractGPBattleSceneBase scene, CreateBattleStageState createBattleStageState, AbstractGPMultiBattleUIBase ui )
		{
			_name					= name;
			_scene					= scene;
			_createBattleStageState	= createBattleStageState;
			_ui						= ui;

			// Inner order through next(): close, closing effect, pre-reset, the shared stage
			// creation state, post-reset, end.
			_fsm.init( 7 );
			STATE.INIT						= _fsm.add( new FsmState( "init",					null,				null,				null ) );
			STATE.CLOSE						= _fsm.add( new FsmState( "close",					entryClose,			execClose,			null ) );
			STATE.CLOSING_PRODUCTION		= _fsm.add( new FsmState( "closingProduction",		entryClosingProduction,execClosingProduction,null ) );
			STATE.PRE_RESET					= _fsm.add( new FsmState( "preReset",				null,				execPreReset,		null ) );
			// The same stage creation object is also a state of the scene's outer machine;
			// pre-reset redirects its next state name to postReset before it runs here.
			STATE.CREATE_STAGE				= _fsm.add( _createBattleStageState );
			STATE.POST_RESET				= _fsm.add( new FsmState( STATE_NAME_POST_RESET,	entryPostReset,		execPostReset,		null ) );
			STATE.END						= _fsm.add( new FsmState( "end",					null,				null,				null ) );
			_fsm.execute();
		}
		/// <summary>
		/// 自分の名前を取得
		/// </summary>
		/// <value>自分の名前</value>
		public string	name { get{ return _name; } }
		/// <summary>
		/// コントローラーをセットする
		/// </summary>
		/// <param name="ctrls">コントローラー</param>
		public void setControllers( Controllers ctrls, Map map )
		{
			_ctrls	= ctrls;
			_map	= map;
		}
		/// <summary>
		/// リセット後の次の状態タイプを設定する
		/// </summary>
		/// <param name="nextStateType">リセット後の状態タイプ</param>
		public void setNextStateType( NEXT_STATE_TYPE nextStateType )
		{
			_nextStateType = nextStateType;
		}
		/// <summary>
		/// 画面の遷移演出コールバックを登録する
		/// </summary>
		/// <param name="screenFadeProcess">画面遷移演出コールバック</param>
		public void setScreenFadeProcess( IScreenFadeProcess screenFadeProcess )
		{
			_screenFadeProcess = screenFadeProcess;
		}
		/// <summary>
		/// 開始処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public void entry( FsmSystem fsm )
		{
			// Any missing prerequisite leaves the inner machine in init and no reset happens.
			if( !_ctrls.isValid() )
			{
				_ctrls.dumpError( "failed start reset" );
				return;
			}
			if( _createBattleStageState == null )
			{
				return;
			}
			if( _map == null )
			{
				return;
			}
			_fsm.setState( STATE.CLOSE );
		}
		/// <summary>
		/// アップデート前の処理
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{
			_fsm.execute();

			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// 終了処理を呼ぶ
		/// </summary>
		/// <param name="fsm">管理しているのFSM</param>
		/// <remarks>終了処理直後にexecuteで直ちに効果を出したいので2回回す</remarks>
		public void exit( FsmSystem fsm )
		{
			_fsm.setState( STATE.INIT );
			_fsm.execute();
			_fsm.execute();
		}

		private void entryClose( FsmSystem fsm )
		{
			if( _screenFadeProcess == null )
			{
				return;
			}
			// Without a fade process the close step ends on its first update.
			_screenFadeProcess.startFadeOut();
		}
		private FsmSystem.ACTION execClose( FsmSystem fsm )
		{
			// Fire keeps updating while the screen closes.
			_ctrls.fire.update();

			// Waits while the fade process reports closing.
			if( _screenFadeProcess != null && _screenFadeProcess.isFadeOut() )
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.CONTINUE;
		}
		private void entryClosingProduction( FsmSystem fsm )
		{
			if( _screenFadeProcess == null )
			{
				return;
			}
			_screenFadeProcess.startClosingProduction();
		}
		private FsmSystem.ACTION execClosingProduction( FsmSystem fsm )
		{
			// Waits for the closing effect; the plain fade has none and passes straight through.
			if( _screenFadeProcess != null && _screenFadeProcess.isClosingProduction() )
			{
				return FsmSystem.ACTION.END;
			}


			// Checks eight player slots.
			for( int i = 0; i < 8; ++i )
			{
				Player player = _ctrls.player.getPlayer( i );
				if( player == null )
				{
					continue;
				}
				if( !player.isEntrust )
				{
					continue;
				}
				// Ends the terminal animation of every scripted player before the controllers are
				// reset.
				player.endTerminalAnimWhileEntruct();
			}

			fsm.next();

			return FsmSystem.ACTION.CONTINUE;
		}

		private FsmSystem.ACTION execPreReset( FsmSystem fsm )
		{
			// 念のため呼ぶ
			Resources.UnloadUnusedAssets();

			// 各コントローラー初期化
			_ctrls.item.removeAll();
			// Items, blocks, bombs, fire, players, drops, respawn and NPCs are all cleared before
			// the map itself.
			_ctrls.item.resetAll();
			_ctrls.block.endResult();
			_ctrls.block.removeAll();
			_ctrls.bomb.resetAll();
			_ctrls.fire.resetAll();
			// Player reset flags are passed through as they stand; their meaning lies with the
			// player controller.
			_ctrls.player.resetAll( true, true, true, false );
			_ctrls.playerItemDrop.resetAll();
			_ctrls.playerRespawn.resetAll();
			_ctrls.npc.resetAll();
			// The map and influence map are rebuilt by the stage creation that follows.
			_map.clear();
			_ctrls.influenceMap.destory();
			_ctrls.battleEffect.reset();

			// UIのリセット
			if( _ui != null )
			{
				// UI is reset together with the controllers.
				_ui.reset();
			}

			if( _scene != null )
			{
				// ダミーカメラを無効にする
				_scene.setDummyCameraActive( false );
			}

			// ステージの再生成へ
			_createBattleStageState.setNextStateName( STATE_NAME_POST_RESET );

			// Moves on to the stage creation state, which returns to postReset by name.
			fsm.next();

			return FsmSystem.ACTION.END;
		}

		private void entryPostReset( FsmSystem fsm )
		{
			if( _scene == null )
			{
				return;
			}
			// AI map info is rebuilt for the new stage before the next battle.
			_scene.createMapInfoForAI();
		}
		private FsmSystem.ACTION execPostReset( FsmSystem fsm )
		{
			// Any value other than the two listed falls back to the ready scene.
			switch( _nextStateType )
			{
			case	NEXT_STATE_TYPE.BATTLE:
				// Goes to the battle phase after swapping the team UI.
				_scene.startReBattle();
				break;
			case	NEXT_STATE_TYPE.APPEAR_DEMO:
				_scene.startAppearDemo();
				break;
			default:
				_scene.backToReadyScene();
				break;
			}

			// Moves to end; the scene has already switched phases and exit then returns to init.
			fsm.next();

			return FsmSystem.ACTION.CONTINUE;
		}
	}; // private class ResetState : IFsmState

	/// <summary>
	/// 画面フェードのみ演出
	/// </summary>
	private class ScreenFadeBlack : IScreenFadeProcess
	{
		/// <summary>
		/// Both fades last an eighth of a second.
		/// </summary>
		private const float FADE_DURATION = 0.125f;

		public ScreenFadeBlack()
		{
		}

		public void startFadeIn()
		{
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().open( SceneTransition.TransitionType.FADE, FADE_DURATION, true );
		}

		public bool isFadeIn()
		{
			// isFadeIn and isFadeOut both return the scene manager's isFade flag, so callers wait
			// while any fade is running.
			return SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade;
		}

		public void startFadeOut()
		{
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().close( SceneTransition.TransitionType.FADE, FADE_DURATION, true );
		}

		public bool isFadeOut()
		{
			return SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade;
		}

		public void startClosingProduction()
		{
		}

		public bool isClosingProduction()
		{
			// No closing effect: it reports done at once, so the reset goes straight on.
			return false;
		}
	};

	/// <summary>
	/// 画面フェード演出
	/// </summary>
	private class ScreenFadeChangeSideEffect : IScreenFadeProcess
	{
		/// <summary>
		/// サウンド再生種類
		/// </summary>
		private struct SE
		{
			public const string CLOSE = "SE_btl_cmn_55_a";
			public const string CHANGE = "SE_btl_cmn_55_b";
			public const string OPEN = "SE_btl_cmn_55_c";
		}

		private AbstractGPMultiBattleUIBase _ui = null;

		public ScreenFadeChangeSideEffect( AbstractGPMultiBattleUIBase ui )
		{
			_ui = ui;
		}

		public void startFadeIn()
		{
			// 演出開始
			if( _ui != null )
			{
				_ui.respawnChangeSlideOut();
			}

			// 演出SE再生
			playSe( SE.OPEN );
		}

		public bool isFadeIn()
		{
			if( _ui == null )
			{
				return false;
			}
			// Still fading in until the UI reports OPEND; without a UI it reports done.
			return _ui.respawnChangeState != AbstractGPMultiBattleUIBase.RESPAWN_CHANGE_STATE.OPEND;
		}

		public void startFadeOut()
		{
			// 演出開始
			if( _ui != null )
			{
				_ui.respawnChangeSlideIn();
			}

			// 演出SE再生
			playSe( SE.CLOSE );
		}

		public bool isFadeOut()
		{
			if( _ui == null )
			{
				return false;
			}
			// Still fading out until the UI reports CLOSED.
			return _ui.respawnChangeState != AbstractGPMultiBattleUIBase.RESPAWN_CHANGE_STATE.CLOSED;
		}

		public void startClosingProduction()
		{
			// 演出SE再生
			playSe( SE.CHANGE );
		}

		public bool isClosingProduction()
		{
			if( _ui == null )
			{
				return false;
			}
			// The closing effect lasts until the UI reports CHANGE_EFFECT_END.
			return _ui.respawnChangeState != AbstractGPMultiBattleUIBase.RESPAWN_CHANGE_STATE.CHANGE_EFFECT_END;
		}

		/// <summary>
		/// SE再生
		/// </summary>
		/// <param name="label">ラベル</param>
		private int playSe( string label )
		{
			// An empty label plays nothing and returns the invalid id.
			if( string.IsNullOrEmpty( label ) )
			{
				return SoundManager.INVALID_ID;
			}
			return SingletonBaseWithGameObject<SoundManager>.getInstance().play( label );
		}
	}
	/// <summary>
	/// スクリーンフェード演出
	/// </summary>
	protected interface IScreenFadeProcess
	{
		/// <summary>
		/// 画面を表示する
		/// </summary>
		void startFadeIn();
		/// <summary>
		/// 表示し終わったか
		/// </summary>
		/// <returns>true:終わった</returns>
		bool isFadeIn();
		/// <summary>
		/// 画面を隠す
		/// </summary>
		void startFadeOut();
		/// <summary>
		/// 隠し終わったか
		/// </summary>
		/// <returns>true:終わった</returns>
		bool isFadeOut();
		/// <summary>
		/// 閉幕演出開始
		/// </summary>
		void startClosingProduction();
		/// <summary>
		/// 閉幕演出を終えたか
		/// </summary>
		/// <returns>true:終わった</returns>
		bool isClosingProduction();
	}

	/// <summary>
	/// バトル情報のイベントリスナー
	/// </summary>
	public interface IBattleInfoListener
	{
		/// <summary>
		/// 時間を更新した
		/// </summary>
		/// <param name="timer">経過時間(デクリメント</param>
		void onChangeBattleTime( Timer timer );
	};

	/// <summary>
	/// バトルUI
	/// </summary>
	[SerializeField]
	protected AbstractGPMultiBattleUIBase _ui;

	/// <summary>
	/// Outer scene machine; its state array is built in Awake and executed every mainUpdate.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();

	/// <summary>
	/// Owned by the scene and passed to the phases through the Controllers bundle.
	/// </summary>
	private PlayerRespawnController	_playerRespawn	= new PlayerRespawnController();
	private PlayerItemDropController	_playerItemDrop	= new PlayerItemDropController();
	private InfluenceMap				_influenceMap	= new InfluenceMap();
	private NPCController			_npc			= new NPCController();

	/// <summary>
	/// Handle of the NPC AI pack loaded in entryLoadNpcAi and read in execPostCreate; released on
	/// destroy.
	/// </summary>
	private IHandle _npcAiResHdl = null;

	/// <summary>
	/// バトルレンダーテクスチャ
	/// </summary>
	private RenderTextures	_render3dTargets = new RenderTextures();

	/// <summary>
	/// Indices into the outer machine, set in Awake to the array positions of the matching phases.
	/// </summary>
	private int				START_DEMO_STATE_INDEX	= 0;
	private StartDemoState			_startDemoState			= null;
	private int				BATTLE_STATE_INDEX		= 0;
	private AbstractBattleState		_battleState			= null;
	private int				BATTLE_RESULT_STATE_INDEX	= 0;
	private AbstractBattleResultState	_battleResultState		= null;
	private int				MATCH_RESULT_STATE_INDEX	= 0;
	private AbstractMatchResultState	_matchResultState		= null;
	private int				RESET_STATE_INDEX		= 0;
	private ResetState				_resetState				= null;
	private int				REMATCH_STATE_INDEX		= 0;

	/// <summary>
	/// Copy of the map's start points taken in execPostCreate and used by every round's setup.
	/// </summary>
	private RuntimeMapData.PlayerStartPointData[] _startPoints = null;

	/// <summary>
	/// Created in entryInit and shared by the battle, battle result and match result phases.
	/// </summary>
	private AbstractGPRule			_rule = null;
	/// <summary>
	/// ゲージアクワイアズ条件
	/// </summary>
	private MultiBattleGemsAcquisitionCondition _gemsAcquisitionCondition = null;

	/// <summary>
	/// Maps player indices to teams; filled in entryInit from each slot's multiplay team.
	/// </summary>
	private GPBattleInfoAdapter				_battleInfoAdapter		= new GPBattleInfoAdapter();
	private GPBattleEffectController			_battleEffect			= new GPBattleEffectController();

	/// <summary>
	/// Collects battle time, kills by others and action logs; gem eligibility is judged from it.
	/// </summary>
	private BattleLog _battleLog = new BattleLog();

	/// <summary>
	/// 黒画面フェード演出状態
	/// </summary>
	private ScreenFadeBlack _screenFadeBlack = null;
	/// <summary>
	/// キャラクターの入れ替え演出
	/// </summary>
	private ScreenFadeChangeSideEffect _screenFadeChangeSide = null;


	/// <summary>
	/// リザルト演出中の再度ボタンを押したときの、暗転演出時間
	/// </summary>
	private const float REMATCH_FADE_DURATION = 0.125f;
	/// <summary>
	/// CheerLoopSEが重なるので、すこし早めに消す
	/// </summary>
	private const float CHEER_LOOP_STOP_FADE_DURATION = 1f;

	/// <summary>
	/// 応援のLoop再生SE 特殊に停止までのフェード処理をさせたいので、永続的にこの値を引数に渡す
	/// </summary>
	private int _cheerLoopSeId = SoundManager.INVALID_ID;

	/// <summary>
	/// Read access for subclasses; the fields themselves are set in Awake and entryInit.
	/// </summary>
	protected AbstractGPRule rule { get { return _rule; } }
	protected AbstractBattleState battleState { get { return _battleState; } }
	protected GPBattleInfoAdapter battleInfoAdapter { get { return _battleInfoAdapter; } }
	protected FsmSystem fsm { get{ return _fsm; } }
	protected InfluenceMap influenceMap { get { return _influenceMap; } }

	/// <summary>
	/// チーム情報のセット
	/// </summary>
	/// <param name="infos">バトル情報</param>
	/// <param name="gp">gpのバトルアダプター</param>
	/// <param name="env">環境ラベル</param>
	private static void setupTeamInfos(
		ref AbstractCreateBattleState.Infos infos,
		GPBattleInfoAdapter gp,
		GPEnvScene env
	)
	{
		// Needs the adapter and a GP environment scene; without them models keep their default
		// shader parameters.
		if( gp == null || env == null )
		{
			return;
		}
		AbstractCreateBattleState.PlayerInstances[] playerInstances = infos.playerInstances;
		if( playerInstances == null )
		{
			return;
		}
		for( int i = 0; i < playerInstances.Length; ++i )
		{
			Player.CharacterModel model = playerInstances[ i ].charaModel;
			if( model == null )
			{
				continue;
			}
			// Each model's outline comes from its team's environment setting.
			GPTEAM_TYPE team = gp.getTeamTypeByPlayerIndex( i );
			// アウトラインパラメータをセット
			Player.CharacterModel.ShaderOutlineParam ol = env.getOutlineParam( team );
			model.setShaderParam( ol );
			// Parameters are loaded but outline and rim-light style both start disabled.
			model.setShaderEnableOutline( false );
			// リムライトパラメータをセット
			Player.CharacterModel.ShaderRimLightStyleParam rim = env.rimLightStype;
			model.setShaderParam( rim );
			model.setShaderEnableRimLightStyle( false );
		}
	}

	protected override void Awake()
	{
		// Base setup runs first, which provides the creation states used below.
		base.Awake();

		// バトルルール
		_startDemoState			= new StartDemoState( STATE.START_DEMO, this, _ui );
		// Battle, battle result and match result phases come from the subclass; start demo and
		// reset are built here.
		_battleState			= createBattleState( STATE.BATTLE );
		_battleResultState		= createBattleResultState( STATE.BATTLE_RESULT );
		_matchResultState		= createMatchResultState( STATE.MATCH_RESULT );
		// Reset reuses createStageState, the same object added below as a state of this machine.
		_resetState				= new ResetState( STATE.RESET, this, createStageState, _ui );

		// Each creation state is told its own name and the state that follows it.
		createBlockTableState.init( STATE.CREATE_BLOCK_TABLE, STATE.CREATE_STAGE );
		createStageState.init( STATE.CREATE_STAGE, STATE.CREATE_UNIT );
		createUnitState.init( STATE.CREATE_UNIT, STATE.POST_CREATE );

		// The array order fixes the state indices, and the hard-coded indices below must match it.
		_fsm.init( new IFsmState[]{
			new FsmState( STATE.LOAD,			entryLoad,		execLoad,				null ),
			new FsmState( STATE.INIT,			entryInit,		null,					null ),
			new FsmState( STATE.LOAD_NPC_AI,	entryLoadNpcAi,	execLoadNpcAi,			null ),
			new FsmState( STATE.PRE_CREATE,		null,			execPreCreate,			null ),
			createBlockTableState,
			createStageState,
			createUnitState,
			new FsmState( STATE.POST_CREATE,	null,			execPostCreate,			null ),
			_startDemoState,
			_battleState,
			_battleResultState,
			_matchResultState,
			_resetState,
			new FsmState( STATE.REMATCH,		entryRematch,	execRematch,			null ),
			new FsmState( STATE.END,			null,			null,					null ),
		} );

		// ステートのIDをセット
		START_DEMO_STATE_INDEX			= 8;
		// These numbers are positions in the array above: load 0, init 1, NPC AI 2, pre-create 3,
		// block table 4, stage 5, unit 6, post-create 7, start demo 8, battle 9, battle result 10,
		// match result 11, reset 12, rematch 13; inserting a state before them shifts all of them.
		BATTLE_STATE_INDEX				= 9;
		BATTLE_RESULT_STATE_INDEX		= 10;
		MATCH_RESULT_STATE_INDEX		= 11;
		RESET_STATE_INDEX				= 12;
		REMATCH_STATE_INDEX				= 13;

		_screenFadeBlack = new ScreenFadeBlack();
		_screenFadeChangeSide = new ScreenFadeChangeSideEffect( _ui );
		// The plain black fade is the default until a round reset switches to the side-change
		// effect.
		setScreenFadeProcess( _screenFadeBlack );
	}
	protected override void mainStart()
	{
		base.mainStart();
		// Fixed 60 mode is set on start and again on destroy.
		SingletonBase<TimeAdapter>.getInstance().setMode( TimeAdapter.MODE.FIX_60 );
	}
	protected override void mainDestroy()
	{
		SingletonBase<TimeAdapter>.getInstance().setMode( TimeAdapter.MODE.FIX_60 );

		// Render targets, respawn and influence data are released before the sound listener and
		// the NPC AI pack.
		_render3dTargets.clear();

		_playerRespawn.destroy();
		_influenceMap.destory();
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if( soundMgr != null )
		{
			soundMgr.unregisterQuasi3DSoundListner();
		}

		ResourceManager rm = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if( rm != null )
		{
			unloadRes( rm, ref _npcAiResHdl );
		}
		if( _ui != null )
		{
			_ui.unregisterInteractionReceiver();
		}
		base.mainDestroy();
	}

	protected override void mainUpdate()
	{
		if( isInvited )
		{
			if( !fd )
			{
				moveToMainMenuForInvitation();
			}
		}

		base.mainUpdate();

		// The outer machine runs after the base update each frame.
		_fsm.execute();
	}

	protected void entryInit( FsmSystem fsm )
	{
		// Reads everything from the scene parameters left by the previous scene.
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// プレイヤー情報
		int playerCount = gameSceneManager.param.playerCount;
		MoveSceneParam.CharacterParam[] characterParams = gameSceneManager.param.characterParams;
		MoveSceneParam.MultiplayParam.PlayerParam[] playerMultipleParams = gameSceneManager.param.multiplayParam.playerParams;

		//プレイヤーインデックスを指定する
		initPlayerIndices();

		Bit8 npcBits;
		npcBits = new Bit8();

		// Team per slot: the multiplay team for player and COM slots, -1 cast to the team type for
		// anything else.
		GPTEAM_TYPE[] playerTeamTypes = new GPTEAM_TYPE[ playerCount ];
		// COM slots are listed in slot order; this order matches npcInfos built in execPostCreate.
		int[] npcPlayerIndices = new int[ gameSceneManager.param.npcCount ];
		int npcIndexCount = 0;

		for( int loop = 0; loop < playerCount; ++loop )
		{
			BattleDef.CONTROL_TYPE controlType = characterParams[ loop ].controlType;

			bool isNpc = controlType == BattleDef.CONTROL_TYPE.COM;
			bool isPlayer = controlType == BattleDef.CONTROL_TYPE.PLAYER || isNpc;

			playerTeamTypes[ loop ] = (GPTEAM_TYPE)( isPlayer ? playerMultipleParams[ loop ].team : -1 );

			if( isNpc )
			{
				npcBits.up( loop );
				// The NPC bits feed the gem acquisition condition.
				npcPlayerIndices[ npcIndexCount ] = loop;
				npcIndexCount++;
			}
		}

		// UIからのリスナー取得
		AbstractGPMultiBattleUIBase.MultiBattleListenerInfo listenerInfo = new AbstractGPMultiBattleUIBase.MultiBattleListenerInfo();
		if( _ui != null )
		{
			// Read before _ui.init for the battle and player listeners, and read again after it
			// for the rule listeners.
			listenerInfo = _ui.getMultiBattleListenerInfo();
		}

		// バトルコントローラーにリスナーをセット
		_battleState.registerBattleInfoListener( listenerInfo.battleInfoListener );

		// プレイヤーコントローラー用のリスナーのセット
		Player.IActionListener[] playerActionListeners = {
			_battleState,
			_battleInfoAdapter,
			_playerRespawn,
			_npc,
			listenerInfo.cockpitActionListener,
			listenerInfo.namePlateActionListener,
		};
		// Listeners for parameter changes: the NPC controller and the UI's cockpit and name
		// plates.
		Player.IChangeParamsListener[] playerChangeParamsListeners = {
			_npc,
			listenerInfo.cockpitPlayerChangeParamsListener,
			listenerInfo.namePlatePlayerChangeParamsListener,
		};

		// Respawn listeners are the NPC controller and the cockpit.
		PlayerRespawn.IActionListener[] respawnActionListeners = {
			 _npc,
			 listenerInfo.cockpitPlayerRespawnActionListener,
		};

		bool isClassic			= mapData.isClassic;
		MapDataManager.GPMapID mapId	= gameSceneManager.param.mapParam.gpMapId;
		GPMapInfoDataTable.GPMapInfoData	gpMapInfo	= SingletonBase<MapDataManager>.getInstance().getGpMapInfo( mapId );

		// 各コントローラー初期化
		PlayerController.Controllers	playerControllers = new PlayerController.Controllers()
		{
			instantCtrl			= instant,
			bombCtrl			= bomb,
			enemyCtrl			= null,
			playerItemDropCtrl	= _playerItemDrop,
			itemCtrl			= item,
			fireCtrl			= fire,
		};
		PlayerRespawn.PlayerResetInfo playerResetInfo = new PlayerRespawn.PlayerResetInfo()
		{
			needResetStatus			= false,
			needResetEffect			= false,
			needResetActionLog		= false,
			needResetParticipatingGame	= false,
		};

		// The battle state is the input listener and also the respawn condition passed below, so
		// respawn asks it through isResurrectablePlayer.
		battleInput.init( _battleState, playerIndices );
		block.init( map, null, player, null, item );
		instant.init( map );
		bomb.init( isClassic, map, player, null, fire, instant, battleCamera );
		fire.init( map, player, instant );
		item.init( itemInfos, isClassic, map, player );
		// Players are initialised for the grand-prix scene type with the subclass's input delay.
		player.init( map, playerControllers, playerIndices, playerChangeParamsListeners, playerActionListeners, PlayerController.SCENE_TYPE.GRAND_PRIX, inputDelay, true );
		// Respawn time comes from the GP battle define data.
		_playerRespawn.init( playerIndices, player, playerResetInfo, SingletonBase<DefineManager>.getInstance().gpBattleDef.playerRespawnTime, respawnActionListeners, _battleState );
		_playerItemDrop.init( map, block, item, playerIndices, PlayerItemDropController.SCENE_TYPE.GRAND_PRIX );
		// NPCs get the COM slot list built above.
		_npc.init( map, _influenceMap, player, null, _playerRespawn, npcPlayerIndices );
		_influenceMap.init( map, block, bomb );

		// Team types must be set before the rule and the UI use them.
		_battleInfoAdapter.init( playerTeamTypes );
		_battleEffect.init( player );

		// Gem eligibility is decided from the map info and which slots are NPCs.
		_gemsAcquisitionCondition = MultiBattleGemsAcquisitionConditionFactory.createGetGemsAcquisitionCondition(
			gpMapInfo,
			SingletonBase<MapDataManager>.getInstance(),
			npcBits
		);

		// ルール
		GPMapInfoTypedef.RULE_TYPE ruleType = GPMapInfoTypedef.RULE_TYPE.INVALID;
		if( gpMapInfo != null )
		{
			ruleType = gpMapInfo.ruleType;
		}

		//ルールファクトリー
		GPRuleFactory gpRuleFactory = new GPRuleFactory();

		// Battle effects listen to team changes whether or not there is a UI.
		gpRuleFactory.addTeamInfoListener( new AbstractGPRule.ITeamInfoListenerBase[]{
			_battleEffect,
		} );

		//UI設定
		if( _ui != null )
		{
			// The UI is initialised before its rule listeners are fetched.
			_ui.init( playerIndices, enablePausePlayers, player, battleCamera, ruleType );
			listenerInfo = _ui.getMultiBattleListenerInfo();

			gpRuleFactory.addMemberInfoListener( new AbstractGPRule.IMemberInfoListenerBase[] {
				listenerInfo.cockpitMemberInfoListener,
			} );
			gpRuleFactory.addMemberInfoListener( new AbstractGPRule.IMemberInfoListenerBase[] {
				listenerInfo.namePlateMemberInfoListener,
			} );
			gpRuleFactory.addTeamInfoListener( new AbstractGPRule.ITeamInfoListenerBase[] {
				listenerInfo.teamInfoListener,
			} );
			gpRuleFactory.addTeamInfoListener( new AbstractGPRule.ITeamInfoListenerBase[] {
				listenerInfo.namePlateTeamInfoListener,
			} );
			gpRuleFactory.addRuleInfoListener( new AbstractGPRule.IRuleInfoListenerBase[] {
				listenerInfo.ruleInfoListener,
			} );
		}

		//ルールインスタンスの作成
		_rule = gpRuleFactory.createRule( new GPRuleFactory.CreateRuleParam
		{
			gpMapInfo			= gpMapInfo,
			playerTeamTypes		= playerTeamTypes,
			gpBattleInfoAdapter	= _battleInfoAdapter,
			controllers			= new GPRuleFactory.Controllers()
			{
				block	= block,
				item	= item,
				bomb	= bomb,
				fire	= fire,
				player	= player,
			},
			setCount = gameSceneManager.param.ruleParam.getSetCount()
		} );

		//＜＜＜もろもろインスタンスの初期化終了＞＞＞

		// 環境ラベルを見て、演出物と演出用テーブルをセットする
		GPEnvScene env = mapEnvScene as GPEnvScene;
		if( env != null )
		{
			if( _startDemoState != null )
			{
				// Demo stages come from the environment scene; without one the demos run with null
				// demo data.
				_startDemoState.setDemoData( env.startBlueTeamDemoDataComponent, env.startRedTeamDemoDataComponent );
			}
			if( _matchResultState != null )
			{
				_matchResultState.setDemoData( env.resultDemoDataComponent );
			}
		}

		// バトルの設定
		float			timeLimitSec	= MathUtility.minToSec( gameSceneManager.param.ruleParam.getTimeLimit() );
		// The time limit is converted from minutes to seconds before it reaches the battle phase.
		bool			isSupplyBlockSetting	= gameSceneManager.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_SUPPLY_BLOCK );
		// Each phase gets the same rule; the battle phase also gets the time limit and the refill
		// setting.
		_battleState.setRule( _rule, timeLimitSec );
		_battleState.setSupplyBlockActive( isSupplyBlockSetting );

		// バトルリザルトの設定
		_battleResultState.setRule( _rule );

		//マッチリザルトの設定
		_matchResultState.setRule( _rule );

		// UNITの生成情報セット
		AbstractCreateBattleState.Controllers controllers = new AbstractCreateBattleState.Controllers()
		{
			map		= map,
			player	= player,
			block	= block,
			bomb	= bomb,
			fire	= fire,
			item	= item,
		};
		// Unit creation gets its controllers before its infos.
		createUnitState.setControllers( controllers );

		AbstractCreateBattleState.Infos infos;
		UIResource[] uiResources;
		// Creates player instances and UI resources from the scene parameters.
		createInfos( out infos, out uiResources );

		// 各チーム情報をセット
		setupTeamInfos( ref infos, _battleInfoAdapter, env );

		// Infos get their team shader settings before unit creation uses them.
		createUnitState.setInfos( infos );

		// UIのセットアップ
		setupUI( uiResources );

		// ステートごとの引数
		Controllers battleStateCtrls = new Controllers()
		{
			battleInput		= this.battleInput,
			playerRespawn	= _playerRespawn,
			instant			= this.instant,
			block			= this.block,
			item			= this.item,
			bomb			= this.bomb,
			fire			= this.fire,
			player			= this.player,
			playerItemDrop	= _playerItemDrop,
			battleCamera	= this.battleCamera,
			influenceMap	= _influenceMap,
			npc				= _npc,
			battleEffect	= _battleEffect,
		};
		// Every phase gets the same controller bundle; the battle result phase also gets the team
		// adapter and the reset phase the map.
		_battleState.setControllers( battleStateCtrls );
		_battleResultState.setControllers( battleStateCtrls, _battleInfoAdapter );
		_matchResultState.setControllers( battleStateCtrls );
		_resetState.setControllers( battleStateCtrls, map );

		// UIの初期データをセットする
		if( _ui != null )
		{
			ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
			CharacterDataManager charaDataMgr = SingletonBase<CharacterDataManager>.getInstance();
			EmblemDataManager emblem = SingletonBase<EmblemDataManager>.getInstance();

			MoveSceneParam.MultiplayParam.PlayerParam[] playerArray = gameSceneManager.param.multiplayParam.playerParams;
			for( int i = 0; i < playerArray.Length; ++i )
			{
				string charName = string.Empty;

				if( characterParams.isValidIndex( i ) && charaDataMgr != null )
				{
					MoveSceneParam.CharacterParam cha = characterParams[ i ];
					// Slots that are neither player nor COM get no name, icon or status.
					if( cha.controlType != BattleDef.CONTROL_TYPE.COM && cha.controlType != BattleDef.CONTROL_TYPE.PLAYER )
					{
						continue;
					}

					CharacterInfoDataTable.CharacterInfoData chaInfo = charaDataMgr.getCharacterInfo( cha.characterId );
					if( chaInfo != null )
					{
						charName = chaInfo.charName;
					}
				}

				MoveSceneParam.MultiplayParam.PlayerParam param = playerArray[ i ];
				// The name, its language and the character name go to the UI per slot.
				_ui.setPlayerName( i, param.playerName, param.playerNameLang, charName );
				CharacterStatusDataTable.CharacterStatusData status = charaDataMgr.getCharacterStatus( characterParams[ i ].statusId ); 
				if( status != null )
				{
					_ui.setSkillIcon( i, resMgr.getAsset<Sprite>( comUIResHdl, status.skillIconPath ), resMgr.getAsset<Sprite>( comUIResHdl, status.cooldownIconPath ) );
				}
			}

			for( int i = 0; i < BattleDef.GP_TEAMS.Length; ++i )
			{
				GPTEAM_TYPE team = (GPTEAM_TYPE)BattleDef.GP_TEAMS[ i ];
				// Teams without a team param entry keep their default emblems.
				if( !gameSceneManager.param.gpTeamParams.isValidIndex( (int)team ) )
				{
					continue;
				}
				EmblemDataManager.EmblemID emblemId = gameSceneManager.param.gpTeamParams[ (int)team ].emblemId;
				Sprite normal = emblem.getEmblemIcon( emblemId, EmblemDataManager.EMBLEM_TYPE.NORMAL );
				Sprite gray = emblem.getEmblemIcon( emblemId, EmblemDataManager.EMBLEM_TYPE.GRAY );
				Sprite outline = emblem.getEmblemIcon( emblemId, EmblemDataManager.EMBLEM_TYPE.OUTLINE );
				// Three emblem variants are set per team.
				_ui.setTeamEmblem( team, normal, gray, outline );
			}
		}

		// 各コントローラーのセットアップが終了後、次の状態へ遷移
		fsm.next();
	}

	/// <summary>
	/// Starts loading the NPC AI pack; the exec step waits until it is loaded.
	/// </summary>
	private void entryLoadNpcAi( FsmSystem fsm )
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// NPC
		_npcAiResHdl		= resMgr.load( "npc_ai_pack" );
	}
	private FsmSystem.ACTION execLoadNpcAi( FsmSystem fsm )
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// リソースのロードがまだ終わってない場合はこの更新を終了
		if( !resMgr.isLoaded( _npcAiResHdl ) )
		{
			// Stays in this state until the pack has loaded.
			return FsmSystem.ACTION.END;
		}

		fsm.next();

		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// 生成前の準備 カメラ情報を初期化する
	/// </summary>
	/// <param name="fsm">管理しているのFSM</param>
	protected override FsmSystem.ACTION execPreCreate( FsmSystem fsm )
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// 一時ロード解除
		_render3dTargets.mobile	= null;
		_render3dTargets.tv		= null;

		// カメラ情報の初期化
		battleCamera.init( cameras, null, null, !SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getVariousSetting( SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA ), true );
		// The battle camera is registered as the listener for quasi-3D sound.
		SingletonBaseWithGameObject<SoundManager>.getInstance().registerQuasi3DSoundListner( battleCamera );

		base.execPreCreate( fsm );

		// Advances to block table creation after the base pre-create work.
		fsm.next();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 全プレイヤーが生成する情報のセットを呼ぶ ステージの素材生成後に開始される
	/// </summary>
	/// <param name="fsm">管理しているのFSM</param>
	protected virtual FsmSystem.ACTION execPostCreate( FsmSystem fsm )
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager charaMgr = SingletonBase<CharacterDataManager>.getInstance();

		// プレイヤー位置を最初にとっておくことで、ゲーム中にNULLを参照してクラッシュする恐れをなくす
		_startPoints = mapData.playerStartPointDatas.Clone() as RuntimeMapData.PlayerStartPointData[];

		// カメラ用パラメータの構築
		bool isFixMultiBattleCamera = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getVariousSetting( SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA );
		GetCameraTargetMapOutline camTargetMapOutline = new GetCameraTargetMapOutline( mapData );
		// A fixed camera looks at the map outline; otherwise it looks at the players and keeps
		// players, bombs and items in view.
		CameraParams battleCameraParams = new CameraParams()
		{
			lookAtTargets	= ( isFixMultiBattleCamera ? new BattleCameraController.ITargets[] { camTargetMapOutline } : new BattleCameraController.ITargets[] { player } ),
			inViewTargets	= ( isFixMultiBattleCamera ? new BattleCameraController.ITargets[] { camTargetMapOutline } : new BattleCameraController.ITargets[] { player, bomb, item } ),
		};
		// The battle result phase is its own camera target provider for decided rounds.
		CameraParams battleSettlementCameraParams = new CameraParams()
		{
			lookAtTargets	= new BattleCameraController.ITargets[] { _battleResultState },
			inViewTargets	= new BattleCameraController.ITargets[] { _battleResultState },
		};
		CameraParams battleResultCameraParams = new CameraParams()
		{
			lookAtTargets	= new BattleCameraController.ITargets[] { camTargetMapOutline },
			inViewTargets	= new BattleCameraController.ITargets[] { camTargetMapOutline },
		};
		CameraParams matchCameraParams = new CameraParams()
		{
			lookAtTargets	= new BattleCameraController.ITargets[] { camTargetMapOutline },
			inViewTargets	= new BattleCameraController.ITargets[] { camTargetMapOutline },
		};
		CameraParams matchResultCameraParams = new CameraParams()
		{
			lookAtTargets	= new BattleCameraController.ITargets[] { camTargetMapOutline },
			inViewTargets	= new BattleCameraController.ITargets[] { camTargetMapOutline },
		};
		MapDataManager.GPMapID mapId	= gameSceneManager.param.mapParam.gpMapId;
		GPMapInfoDataTable.GPMapInfoData	gpMapInfo	= SingletonBase<MapDataManager>.getInstance().getGpMapInfo( mapId );
		BattleCameraDataTable battleCameraDataTable = resMgr.getAsset<BattleCameraDataTable>( comBattleResHdl, "BattleCameraDataTable" );
		// Every result and match camera uses battleResultCameraParamName; the table is destroyed
		// after the lookups.
		if( battleCameraDataTable != null && battleCameraDataTable.initTable() )
		{
			if( gpMapInfo != null )
			{
				battleCameraParams.cameraParamData				= battleCameraDataTable.findByName( gpMapInfo.battleCameraParamName );
				battleSettlementCameraParams.cameraParamData	= battleCameraDataTable.findByName( gpMapInfo.battleResultCameraParamName );
				battleResultCameraParams.cameraParamData		= battleCameraDataTable.findByName( gpMapInfo.battleResultCameraParamName );
				matchCameraParams.cameraParamData				= battleCameraDataTable.findByName( gpMapInfo.battleResultCameraParamName );
				matchResultCameraParams.cameraParamData			= battleCameraDataTable.findByName( gpMapInfo.battleResultCameraParamName );
			}

			battleCameraDataTable.destroyTable();
		}

		// BattleStateへのカメラ情報初期化
		if( _battleState != null )
		{
			// Each phase receives its camera params only when it exists.
			_battleState.setCameraParams( battleCameraParams );
		}
		// BattleResultStateへのカメラ情報初期化
		if( _battleResultState != null )
		{
			_battleResultState.setCameraParams( battleSettlementCameraParams, battleResultCameraParams, camTargetMapOutline );
		}
		// MatchStateへのカメラ情報初期化
		if( _matchResultState != null )
		{
			_matchResultState.setCameraParams( matchCameraParams, matchResultCameraParams );
		}

		// NPC情報の生成
		GPMapInfoTypedef.RULE_TYPE ruleType = GPMapInfoTypedef.RULE_TYPE.INVALID;
		if( gpMapInfo != null )
		{
			ruleType = gpMapInfo.ruleType;
		}

		// Eight NPC info slots, filled in COM order rather than by player index.
		NPC.Info[] npcInfos = new NPC.Info[ 8 ];

		MoveSceneParam.CharacterParam[] characters		= gameSceneManager.param.characterParams;
		CharacterDataManager.NPC_AI_TYPE npcAiType	= CharacterDataManager.NPC_AI_TYPE.INVALID;
		// Out-of-range values leave the AI type INVALID.
		int npcAiTypeIndex							= (int)gameSceneManager.param.localBattleRuleParam.npcType;
		if( CHARACTER_NPC_AI_TYPES.isValidIndex( npcAiTypeIndex ) )
		{
			npcAiType = CHARACTER_NPC_AI_TYPES[ npcAiTypeIndex ];
		}

		// チームごとのビット演算を計算
		Bit32[] teamMemberPlayerBits = new Bit32[ 2 ];
		// One bit per player index for each of the two teams; team numbers outside 0 and 1, such
		// as the -1 of non-players, are skipped.
		for( int i = 0; i < player.playerMax; ++i )
		{
			Player pl = player.getPlayer( i );
			if( pl == null )
			{
				continue;
			}
			int teamTypeNo = (int)_battleInfoAdapter.getTeamTypeByPlayerIndex( i );
			if( !teamMemberPlayerBits.isValidIndex( teamTypeNo ) )
			{
				continue;
			}
			teamMemberPlayerBits[ teamTypeNo ].up( i );
		}

		// n counts COM slots and is bumped before any lookup can fail, so the k-th COM always maps
		// to npcInfos[k]. Example: slots PLAYER, COM, PLAYER, COM fill npcInfos[0] for player 1
		// and npcInfos[1] for player 3.
		for( int i = 0, n = 0; i < characters.Length && n < characters.Length; ++i )
		{
			MoveSceneParam.CharacterParam	param	= characters[ i ];
			if( param.controlType != BattleDef.CONTROL_TYPE.COM )
			{
				// COM以外は無視
				continue;
			}

			int cnt = n++;
			CharacterInfoDataTable.CharacterInfoData	charaInfo	= charaMgr.getCharacterInfo( param.characterId );
			if( charaInfo == null )
			{
				continue;
			}
			GPCharacterNpcAiInfoDataTable.GPCharacterNpcAiInfoData	npcAiInfo	= charaMgr.getGpCharacterNpcAiInfo( npcAiType, charaInfo.charKey, ruleType );
			if( npcAiInfo == null )
			{
				continue;
			}

			// チーム情報を取得して、チームリーダーか
			int teamMemberIndex = _battleInfoAdapter.getTeamMemberIndexByPlayerIndex( i );
			// Team member index 0 is the leader and loads the leader AI data.
			bool isTeamLeader = teamMemberIndex == 0;

			// チームリーダーかで、読み込むデータが違う
			string playerAiDataPath = isTeamLeader ? npcAiInfo.teamLeaderPlayerAiPath : npcAiInfo.teamMemberPlayerAiPath;
			string playerRespawnAiDataPath = isTeamLeader ? npcAiInfo.teamLeaderPlayerRespawnAiPath : npcAiInfo.teamMemberPlayerRespawnAiPath;

			// An empty path leaves that AI data null instead of loading it.
			npcInfos[ cnt ].playerAiData = string.IsNullOrEmpty( playerAiDataPath ) ? null : resMgr.getAsset<NPCAIData>( _npcAiResHdl, playerAiDataPath );
			npcInfos[ cnt ].playerRespawnAiData = string.IsNullOrEmpty( playerRespawnAiDataPath ) ? null : resMgr.getAsset<NPCAIData>( _npcAiResHdl, playerRespawnAiDataPath );
			// Every created NPC averages empty counts.
			npcInfos[ cnt ].calcEmptyCountAvg = true;

			int teamTypeNo = (int)_battleInfoAdapter.getTeamTypeByPlayerIndex( i );
			if( teamMemberPlayerBits.isValidIndex( teamTypeNo ) )
			{
				npcInfos[ cnt ].teamMemberPlayerBits = teamMemberPlayerBits[ teamTypeNo ];
			}
		}

		// NPC情報をセットして、生成
		_npc.create( npcInfos );

		// マップ情報に定数を追加する
		createMapInfoForAI();

		// BGMを止める
		SingletonBaseWithGameObject<SoundManager>.getInstance().stopBGM( 0.5f );

		// パフォーマンスモードを取得して、レンダーターゲットに反映させる
		MessageReciever.PERFORMANCE performance = MessageReciever.getPerformance();
		// Applies the current performance mode to the render targets right after creation.
		onPerformanceChanged( performance );

		// 使用キャラクターのステータスを強制的に上書き
		setupStatusParamByCharacterStatus();

		// 使用アイテムのセットアップ
		setupEquipmentItem();

		//メモリ対策
		GC.Collect();
		// Collect, wait for finalizers, collect again, as at the end of the start demo.
		GC.WaitForPendingFinalizers();
		GC.Collect();

		// バトルログをリセット
		_battleLog.reset();

		// ステートセットアップ終了、スタートデモステートへ
		fsm.setState( START_DEMO_STATE_INDEX );
		fd = false;

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// リザルトデモ中にリマッチを押して、リザルトに使用したデータをリセットする
	/// </summary>
	/// <param name="fsm">管理しているのFSM</param>
	private void entryRematch( FsmSystem fsm )
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Fades to black; execRematch waits for the fade to finish.
		gameSceneManager.close( SceneTransition.TransitionType.FADE, REMATCH_FADE_DURATION, true );
	}
	private FsmSystem.ACTION execRematch( FsmSystem fsm )
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Holds until the fade is done.
		if( gameSceneManager.isFade )
		{
			return FsmSystem.ACTION.END;
		}

		// ルールをリマッチ中のものに更新
		_rule.resetToRematch();
		// Rule and battle phase both go back to the start of a match; the next battle opening
		// plays the camera demo again.
		_battleState.resetToRematch();

		// バトルログをリセット
		_battleLog.reset();

		// UIをリマッチ中表示に
		if( _ui != null )
		{
			_ui.changeRematchState();
		}

		// A reset after a rematch leads to the start demo instead of straight into battle.
		_resetState.setNextStateType( ResetState.NEXT_STATE_TYPE.APPEAR_DEMO );
		fsm.setState( RESET_STATE_INDEX );

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 開始デモからバトルへ
	/// </summary>
	private void startBattle()
	{
		// Called by the start demo's end step.
		_fsm.setState( BATTLE_STATE_INDEX );
	}

	/// <summary>
	/// バトル中からバトルリザルト中へ
	/// </summary>
	/// <param name="battleResultParam">リザルトステートへセットする情報</param>
	private void startBattleResult( BattleResultParam battleResultParam )
	{
		if( _battleResultState != null )
		{
			// The result param is passed before the switch so the result phase reads it on entry.
			_battleResultState.setBattleResultParam( battleResultParam );
		}

		_fsm.setState( BATTLE_RESULT_STATE_INDEX );
	}

	/// <summary>
	/// バトルリザルトから、マッチリザルトへ
	/// </summary>
	private void startMatchResult( GPTEAM_TYPE matchWinnerTeamType, GPTEAM_TYPE lastBattleWinnerTeamType, AbstractGPRule.CAUSE_OF_SETTLEMENT causeOfSettlement )
	{
		if( _matchResultState != null )
		{
			// Built from the verdict the battle result phase took when the round ended.
			AbstractMatchResultState.MatchResultParam matchResultParam = new AbstractMatchResultState.MatchResultParam()
			{
				matchWinnerTeamType			= matchWinnerTeamType,
				lastBattleWinnerTeamType	= lastBattleWinnerTeamType,
				causeOfSettlement			= causeOfSettlement,
			};

			_matchResultState.setMatchResultParam( matchResultParam );
		}
		// Switching the outer state runs the battle result phase's exit.
		_fsm.setState( MATCH_RESULT_STATE_INDEX );
	}

	/// <summary>
	/// バトルリザルトから、リセットへ
	/// </summary>
	private void startReset()
	{
		// Round resets use the side-change effect both for the closing and for the next battle's
		// opening.
		setScreenFadeProcess( _screenFadeChangeSide );
		_resetState.setNextStateType( ResetState.NEXT_STATE_TYPE.BATTLE );
		_fsm.setState( RESET_STATE_INDEX );
	}
	/// <summary>
	/// リセットからバトルへ 死んでる人を有効にしてから
	/// </summary>
	private void startReBattle()
	{
		// チームの切り替え操作を行う
		if( _ui != null )
		{
			// Swaps the team UI before the next round starts.
			_ui.swapTeamUI();
		}
		_fsm.setState( BATTLE_STATE_INDEX );
	}

	/// <summary>
	/// リセットからリマッチへ
	/// </summary>
	protected void startRematch()
	{
		// Restores the plain black fade for the rematch and the reset after it.
		setScreenFadeProcess( _screenFadeBlack );
		_fsm.setState( REMATCH_STATE_INDEX );
	}

	/// <summary>
	/// リセットから開始演出へ
	/// </summary>
	private void startAppearDemo()
	{
		_fsm.setState( START_DEMO_STATE_INDEX );
	}

	/// <summary>
	/// スタートシーンへ戻る
	/// </summary>
	protected void backToReadyScene()
	{
		// One BGM is popped when going back to the ready scene.
		moveScene( 1, readySceneName );
	}

	/// <summary>
	/// トップシーンへもどる
	/// </summary>
	protected void backToTopScene()
	{
		// Two BGMs are popped when going back to the top scene.
		moveScene( 2, "GPMainMenu" );
	}

	protected void moveToMainMenuForInvitation()
	{
		if( isInvitedToGP )
		{
			// Invitations lead to the GP main menu or the general main menu; both pop two BGMs.
			moveScene( 2, "GPMainMenu" );
		}
		else
		{
			moveScene( 2, "MainMenu" );
		}
	}

	/// <summary>
	/// シーン移動
	/// </summary>
	/// <param name="bgmPopCount">BGMをポップする回数</param>
	/// <param name="sceneName">移動するシーン名</param>
	private void moveScene( int bgmPopCount, string sceneName )
	{
		// Leaving is refused during the start demo.
		if( _fsm.isState( STATE.START_DEMO ) )
		{
			// スタートデモ中に抜ける場合、効果音やアニメーションが開始されている
			return;
		}

		if( _fsm.isState( STATE.END ) || _fsm.isState( STATE.START_DEMO ) || !moveScene( sceneName, false ) )
		{
			return;
		}

		// ポップ
		for( int i = 0; i < bgmPopCount; ++i )
		{
			// Pops as many BGM entries as the caller asked for, each with a 0.5 fade argument.
			SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM( false, 0.5f );
		}

		// The outer machine ends here, so no phase runs after the scene change is requested.
		_fsm.setState( AbstractGPBattleSceneBase.STATE.END );
	}

	/// <summary>
	/// バトル中かを調べる
	/// </summary>
	/// <returns>true:バトル中</returns>
	protected bool isNowBattle()
	{
		// Without a battle phase there is no battle.
		if( _battleState == null )
		{
			return false;
		}
		// リザルト演出中とかの、バトル画面は表示されてても、システムは演出中ってことで、false扱いにしてます
		return _fsm.isState( BATTLE_STATE_INDEX ) && _battleState.isNowBattle();
	}

	protected override void setupUI( UIResource[] uiResources )
	{
		if( _ui == null || uiResources == null )
		{
			return;
		}

		// Icons are set by slot in the order of the resources.
		for( int n = 0; n < uiResources.Length; ++n )
		{
			UIResource uiResource = uiResources[ n ];

			// ゲーム内
			_ui.setCharacterIcon( n, uiResource.mainIcon, uiResource.deadIcon );

			// リザルト
			_ui.setResultIcon( n, uiResource.resultIcon );
		}
	}

	protected override string getCharacterCockpitIconName( CharacterInfoDataTable.CharacterInfoData characterInfo )
	{
		if( characterInfo == null )
		{
			return string.Empty;
		}

		// The cockpit uses the character's horizontal icon; a missing character gives an empty
		// name.
		return characterInfo.horizontalIcon;
	}

	protected override void createCharaModel(
		ref AbstractCreateBattleState.PlayerInstances dst,
		MoveSceneParam.CharacterParam charaParam,
		CharacterInfoDataTable.CharacterInfoData charaInfo,
		CharaResHdl charaResHdl
	)
	{
		base.createCharaModel( ref dst, charaParam, charaInfo, charaResHdl );

		// シェーダーの設定(主に顔トゥーン導入の為)
		Player.CharacterModel charaModel = dst.charaModel;
		if( charaModel == null )
		{
			return;
		}

		// Renderers are collected before the shader names are read.
		charaModel.collectRenderers();

		string [] shaderNames = charaModel.useShaderNames;
		if( shaderNames == null )
		{
			return;
		}
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// Maps each original shader name to its GP character replacement; duplicates are skipped
		// and names without a replacement are left out, so changeShaders only receives convertible
		// ones.
		Dictionary<string, Shader> shaders = new Dictionary<string, Shader>( shaderNames.Length );
		for( int i = 0; i < shaderNames.Length; ++i )
		{
			string shaderName = shaderNames[ i ];
			if( shaders.ContainsKey( shaderName ) )
			{
				continue;
			}

			// 変換できなかった場合抜ける
			string convedShName;
			if( !CustomShaderTable.STANDARD_TO_GP_CHARACTER_SHADER_NAMES.TryGetValue( shaderName, out convedShName ) )
			{
				continue;
			}

			Shader convedSh = resMgr.getAsset<Shader>( shaderResHdl, convedShName );
			// The replacement is loaded from the shader resource handle by its converted name.
			shaders.Add( shaderName, convedSh );
		}
		charaModel.changeShaders( shaders );
	}

	protected override void createRevengeCartInfo(
		ref RevengeCart.Info dst,
		MoveSceneParam.CharacterParam charaParam,
		CharacterInfoDataTable.CharacterInfoData charaInfo,
		CharaResHdl charaResHdl
	)
	{
		// マルチでは使用しない
	}

	protected override void createUIInfo( ref UIResource dst, MoveSceneParam.CharacterParam charaParam, CharacterInfoDataTable.CharacterInfoData charaInfo )
	{
		base.createUIInfo( ref dst, charaParam, charaInfo );
		if( charaInfo == null )
		{
			return;
		}
		ContentManager contentMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();

		// リザルト用
		Sprite resultIcon = contentMgr.getCharacterIcon( charaParam.characterId, charaInfo.smallResultIcon );
		// The result icon uses the character's small result icon.
		dst.resultIcon	= resultIcon;
	}

	protected override void onPerformanceChanged( MessageReciever.PERFORMANCE mode )
	{
		// パフォーマンスモードに応じてバトルカメラのレンダーテクスチャを変更する
		RenderTexture next = ( mode == MessageReciever.PERFORMANCE.BOOST ) ? _render3dTargets.tv : _render3dTargets.mobile;
		battleCamera.setRenderTarget( next );
		if( _ui != null )
		{
			_ui.setRender3dTexture( next );
		}
	}

	/// <summary>
	/// ポーズ画面へ遷移
	/// </summary>
	/// <param name="pausePlayerIndex">ポーズしたプレイヤー</param>
	protected void startPause( int pausePlayerIndex )
	{
		// Pausing is only possible while the outer and inner machines are both in battle.
		if( !isNowBattle() )
		{
			return;
		}

		_battleState.pause();

		if( _ui != null )
		{
			_ui.openPause( pausePlayerIndex );
		}
	}

	/// <summary>
	/// ポーズを解除する
	/// </summary>
	protected void endPause()
	{
		// endBattle also calls this when a round ends while paused.
		_battleState.resume();

		if( _ui != null )
		{
			_ui.endPause();
		}
	}

	/// <summary>
	/// 使用アイテム(フィニッシュアイテム、リボ復活アイテム、デコアイテム)のセットアップ
	/// </summary>
	protected void setupEquipmentItem()
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		for( int i = 0; i < player.playerMax; ++i )
		{
			Player p = player.getPlayer( i );
			if( p == null )
			{
				continue;
			}
			PlayerItemBattle playerItemBattle = new PlayerItemBattle();
			// Items are read by player index from the scene parameters.
			playerItemBattle.copyFrom( gameSceneManager.param.items[ i ] );
			p.setEquipmentItem( playerItemBattle );
		}
	}

	/// <summary>
	/// コインをアクワイアズ出来たかを調べる
	/// </summary>
	/// <returns>true:コインゲットできた</returns>
	private bool isMeetGemsAcquisition()
	{
		if( _battleLog == null || _gemsAcquisitionCondition == null )
		{
			return false;
		}
		// Judged from the battle log against the condition created in entryInit.
		return _gemsAcquisitionCondition.isEnable( _battleLog );
	}

	/// <summary>
	/// ギフトを参加できたかでセットする用
	/// </summary>
	protected MoveSceneParam.MultiBattleScoreParam.GemsBonus getGemsBonusByParticipatedInBattle()
	{
		MoveSceneParam.MultiBattleScoreParam.GemsBonus gb = new MoveSceneParam.MultiBattleScoreParam.GemsBonus();
		// Starts from a reset bonus; the participation bonus is added only when the condition is
		// met.
		gb.reset();

		MultiBattleDefData multiBattleDef = SingletonBase<DefineManager>.getInstance().multiBattleDef;
		if( isMeetGemsAcquisition() )
		{
			gb.participateInMultiBattleBonus = multiBattleDef.battleParticipationGemsBonus;
		}

		return gb;
	}

	/// <summary>
	/// 画面の遷移演出コールバックを登録する
	/// </summary>
	/// <param name="screenFadeProcess">画面遷移演出コールバック</param>
	private void setScreenFadeProcess( IScreenFadeProcess screenFadeProcess )
	{
		// The battle and reset phases always share the same fade process.
		if( _battleState != null )
		{
			_battleState.setScreenFadeProcess( screenFadeProcess );
		}
		if( _resetState != null )
		{
			_resetState.setScreenFadeProcess( screenFadeProcess );
		}
	}

	protected override void closeScene()
	{
		// The crowd loop stops before the scene closes.
		stopCheerLoopSe();

		// バトルシーンの終了要望
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if( gameSceneManager == null )
		{
			return;
		}
		// Closes the scene with a 0.5 second slide.
		gameSceneManager.close( SceneTransition.TransitionType.SLIDE, 0.5f, false );
	}

	protected override void sendMoveSceneMessage( string sceneName )
	{
		// シーンの遷移
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene( sceneName, SceneTransition.TransitionType.SLIDE );
	}

	/// <summary>
	/// NPCのAIタイプ
	/// </summary>
	private static readonly CharacterDataManager.NPC_AI_TYPE[] CHARACTER_NPC_AI_TYPES = {
		CharacterDataManager.NPC_AI_TYPE.INVALID,
		CharacterDataManager.NPC_AI_TYPE.WEAK,
		CharacterDataManager.NPC_AI_TYPE.NORMAL,
		CharacterDataManager.NPC_AI_TYPE.STRONG,
	};

	/// <summary>
	/// サウンド再生種類
	/// </summary>
	private static readonly string[] CUSTOM_SOUND_PACK_NAME = {
		"sound/bgm/snd_bgm_gp_result",
		"sound/snd_se_gp_pack",
	};
	protected override string[] getCustomSoundPackNames()
	{
		return CUSTOM_SOUND_PACK_NAME;
	}

	private void playCheerLoopSe()
	{
		// Keeps the id so the loop can be stopped later with its own fade.
		_cheerLoopSeId = playSe( SE.CHEER_LOOP );
	}
	private void stopCheerLoopSe()
	{
		if( _cheerLoopSeId == SoundManager.INVALID_ID )
		{
			return;
		}
		// Stops the loop with a one second fade.
		stopSe( _cheerLoopSeId, CHEER_LOOP_STOP_FADE_DURATION );
	}

	/// <summary>
	/// チームのゲーム参加プレイヤー数を調べる
	/// </summary>
	protected int getParticipatingGameTeamMemberCount( GPTEAM_TYPE team )
	{
		PlayerController player = this.player;

		if( _battleInfoAdapter == null || player == null )
		{
			return 0;
		}

		int count = 0;
		// Example: with players 0 and 2 on BLUE and player 2 only watching, BLUE counts 1.
		for( int i = 0; i < player.playerMax; ++i )
		{
			GPTEAM_TYPE eachTeam = _battleInfoAdapter.getTeamTypeByPlayerIndex( i );
			if( eachTeam != team )
			{
				continue;
			}

			Player eachPlayer = player.getPlayer( i );
			if( eachPlayer == null || !eachPlayer.isParticipatingGame )
			{
				continue;
			}

			count += 1;
		}

		return count;
	}

	protected override void onInvitation()
	{
		// 各GPでオーバーライドします
	}
};
