/*
 * Runs the online-battle lobby scene as a string-keyed state machine. mainStart registers the
 * states and mainUpdate runs the machine once per frame. Control passes from league-icon loading,
 * a wait on GameSceneManager and an optional controller-recommendation dialog to connection
 * start-up. From there it goes to the internet top menu or straight into a league or free ready
 * state, chosen by a start type stored in GameSceneManager params. Once error handling is switched
 * on, a NetworkManager error outside the error and scene-move states forces the error state, which
 * leads back to the main menu or to a room-full notice. UI code and the ready-state objects drive
 * transitions through the public methods, and the nested timer class works out a character-select
 * countdown from local time or from shared network frames.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InternetReadyScene : SceneBase, InternetReadyUI.IInteractionMsgReceiver
{
	// ========================================
	// constant

	public const uint SUBINDEX_LEAGUE_SCORE = 0xffffffff;

	/// <summary>
	/// Used twice: as the open-transition time in entryPreInit and as the delay execInit waits
	/// before it goes on.
	/// </summary>
	private const float WAIT_INIT_DIALOG_SEC = 0.5f;
	/// <summary>
	/// Scene that backToMainMenu returns to when not invited to GP; also stored in _previousScene
	/// when PRE_INIT is entered.
	/// </summary>
	private const string PREVIOUS_SCENE = "MainMenu";
	private const int ONLINE_MANUAL_URL_LOCALE = 1307;

	public const float WAIT_GOTO_BATTLE_SYNC_MIN = 3.0f;
	public const float WAIT_GOTO_BATTLE_ASYNC_MIN = 2.0f;

	/// <summary>
	/// start() casts this value to int and indexes START_STATE_TABLE, so member order must match
	/// the table; for example LEAGUE_TOP is 2 and selects INIT_DIRECT_LEAGUE.
	/// </summary>
	public enum START_TYPE
	{
		START,
		INET_TOP,
		LEAGUE_TOP,
		FREE_TOP,
		FREE_REMATCH
	}

	/// <summary>
	/// Each name keys one FsmState registered in mainStart; setState and isState match on these
	/// strings, so a name here and its registration must agree.
	/// </summary>
	private struct STATE
	{
		public const string LOAD = "load";
		public const string CREATE = "create";
		public const string PRE_INIT = "preInit";
		public const string INIT = "init";
		public const string ILLIGAL_DISCONNECTION_MSG = "illigalDisconnectionMsg";
		public const string INIT_NET = "initNet";
		public const string INIT_DIRECT_TOP = "initDirectTop";
		public const string INIT_DIRECT_LEAGUE = "initDirectLeague";
		public const string INIT_DIRECT_FREE_TOP = "initDirectFreeTop";
		public const string INIT_DIRECT_FREE_REMATCH = "initDirectFreeRematch";
		public const string WAIT_UI = "waitUI";
		public const string INTERNET_TOP = "internetTop";
		public const string FREE_READY = "freeReady";
		public const string ERROR = "error";
		public const string ERROR_ROOM_MAX = "errorRoomMax";
		public const string PRE_MOVE_SCENE = "preMoveScene";
		public const string MOVE_SCENE = "moveScene";
	}

	/// <summary>
	/// Parallel to START_TYPE by position; an index outside its five entries makes start() fall
	/// back to INIT_NET.
	/// </summary>
	private static readonly string[] START_STATE_TABLE = { STATE.INIT_NET, STATE.INIT_DIRECT_TOP, STATE.INIT_DIRECT_LEAGUE, STATE.INIT_DIRECT_FREE_TOP, STATE.INIT_DIRECT_FREE_REMATCH };

	// ========================================
	// struct

	public struct SyncData
	{
		public CharacterDataManager.CharacterID	charaId;
		public CharacterDataManager.TopKnotID		acceId;
		public byte			state;				// state flag
		public bool				isFixed;			// charaId/acceId fixed flag
		public bool				isGotoBattle;			// waitTime and waitFrame calc flag
		public uint				ratingValue;

		/// <summary>
		/// Sets the id fields to INVALID_ID explicitly; default(SyncData) would leave them at the
		/// enums' zero value instead.
		/// </summary>
		public static SyncData create()
		{
			return new SyncData
			{
				charaId		= CharacterDataManager.CharacterID.INVALID_ID,
				acceId		= CharacterDataManager.TopKnotID.INVALID_ID,
				state		= 0,
				isFixed		= false,
				isGotoBattle	= false,
				ratingValue	= 0
			};
		}
	}

	/// <summary>
	/// Character-select countdown. With one station or fewer it subtracts frame delta time.
	/// Otherwise it derives elapsed time from NetworkManager's frame count, counted from the frame
	/// captured at init, so the result follows the network frames rather than local time.
	/// </summary>
	public class CharacterSelectTimer
	{
		/// <summary>
		/// NetworkManager frame count captured at init; update measures elapsed frames from this
		/// baseline.
		/// </summary>
		private uint _waitFrameCount;
		private float _timeLimit;
		private float _remainingTime;
		/// <summary>
		/// Whole seconds left, truncated from _remainingTime; isTimeUp becomes true once this
		/// reaches 0, that is when under one second remains.
		/// </summary>
		private uint _remainingSecond;

		/// <summary>
		/// 残り時間(Sec) 整数値
		/// </summary>
		public uint remainingSecond{ get{ return _remainingSecond; } }

		/// <summary>
		/// 時間切れかどうか
		/// </summary>
		public bool isTimeUp{ get{ return _remainingSecond == 0; } }

		/// <summary>
		/// 時間切れ2秒前かどうか （演出で使用）
		/// </summary>
		public bool isTimeUpBefore{ get{ return _remainingTime < 2.0f; } }

		public void init( float timePerStation, int stationMax, int stationCount, float timeMin )
		{
			// Fewer stations give more time, floored at timeMin. Example: 10 s per station,
			// stationMax 4, stationCount 2 gives 10*3 = 30 s; with stationCount 4 it gives 10 s,
			// which a timeMin of 20 raises to 20 s.
			var timeLimit = Mathf.Max( timePerStation * ( stationMax - stationCount + 1 ), timeMin );
			this.init( timeLimit );
		}

		/// <summary>
		/// キャラ選択の残り時間を直接設定する
		/// </summary>
		public void setTimeDirect( float timeLimit )
		{
			// Goes through the same private init, so it also resets the frame baseline, not only
			// the limit.
			this.init( timeLimit );
		}

		/// <summary>
		/// Must be called each frame; remainingSecond and isTimeUp only change here or in init.
		/// </summary>
		public void update()
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			// Local path: subtracts frame delta time with no lower clamp.
			if( networkManager.getStationCount() <= 1 )
			{
				_remainingTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			}
			else
			{
				uint frameCount = networkManager.getFrameCount();
				
				// Network frame 0 leaves every field unchanged, so the countdown holds at its
				// initial value.
				if( frameCount == 0 )
				{
					// 初めの1fをどんくさく行うと早くstationCountが減るので、ネゴで待つ
					return;
				}

				var frameRate = SingletonBase<TimeAdapter>.getInstance().frameRate;
				var elapsedFrame = frameCount - _waitFrameCount;
				// Frames divided by frame rate, with 0.0f passed as the fallback result; for
				// example 600 frames at 60 fps gives 10 s.
				var elapsedTime = MathUtility.safeDivide( elapsedFrame, frameRate, 0.0f );
				// Clamping elapsed time to the limit keeps the network-path remaining time at zero
				// or above; for example a 40 s limit with 45 s elapsed gives 0.
				var elapsedTimeOpt = Math.Min( elapsedTime, _timeLimit ); //最後40秒のうち30秒-39秒のタイミングに通信遅延により相手のフレームが止まり、タイム切れしないことがあったため修正。

				_remainingTime = _timeLimit - elapsedTimeOpt;
				
			}
			
			// Truncation: 2.7 s gives 2, and 0.9 s gives 0, which makes isTimeUp true.
			_remainingSecond = (uint)_remainingTime;
		}

		private void init( float timeLimit )
		{
			// Shared by both public setters; captures the baseline frame and fills all the
			// counters from one limit.
			_waitFrameCount	= SingletonBaseWithGameObject<NetworkManager>.getInstance().getFrameCount(); 
			_timeLimit		= timeLimit;
			_remainingTime	= _timeLimit;
			_remainingSecond= (uint)_timeLimit;
		}

	}

	public struct HostData
	{
		public int		randSeed;	// ロビーでランダム化したシード
		public byte		inputDelay;	// ロビーで取得した回線速度(1フレーム分の入力遅延)
	}

	// ========================================
	// field

	/**	entityComponent. */
	[SerializeField]
	private InternetReadyUI _ui;

	/// <summary>
	/// States are registered in mainStart; mainUpdate calls execute every frame and moveScene also
	/// calls it directly.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();

	/// <summary>
	/// Kept as fields so the public methods and entry handlers can set the free state's start type
	/// before switching to it.
	/// </summary>
	private InetLeagueReadyState _inetLeagueReadyState;
	private InetFreeReadyState _inetFreeReadyState;

	/// <summary>
	/// Written by moveScene, read and then cleared by entryMoveScene.
	/// </summary>
	private string _nextSceneName = string.Empty;
	/// <summary>
	/// False until start() or entryInitNet runs; until then mainUpdate ignores
	/// NetworkManager.isError.
	/// </summary>
	private bool _enableErrorHandling;
	/// <summary>
	/// Countdown used only by INIT to delay its checks by WAIT_INIT_DIALOG_SEC.
	/// </summary>
	private float _tmpTimer;
	/// <summary>
	/// Gate for execError. It is set true right away when no notification is shown, or by the
	/// miss-connection notification's callback.
	/// </summary>
	private bool _tmpFlag;

	// ========================================
	// public method

	public void moveScene( string toSceneName )
	{
		// The name is stored before the state change because entryMoveScene reads it later.
		// execute runs the machine at once instead of waiting for the next mainUpdate.
		_nextSceneName = toSceneName;
		_fsm.setState( STATE.PRE_MOVE_SCENE );
		_fsm.execute();
	}

	public void toTop()
	{
		// Switches with no guard, from any state.
		_fsm.setState( STATE.INTERNET_TOP );
	}

	public void toLeagueReady()
	{
        // Only acts from the top menu and only while NetworkManager reports no error; otherwise
        // the call is ignored.
        if( !_fsm.isState( STATE.INTERNET_TOP )     || SingletonBaseWithGameObject<NetworkManager>.getInstance().isError )
        {
            // ネットワークエラー時に強制準備完了へ移行する動作を強制的に防ぐ。(表示が途中で止まってしまうバグ対策)
            return;
        }

        _fsm.setState( InetLeagueReadyState.STATE_NAME );
	}

	public void toFreeReady()
	{
        if( !_fsm.isState( STATE.INTERNET_TOP )     || SingletonBaseWithGameObject<NetworkManager>.getInstance().isError )
        {
            // ネットワークエラー時に強制準備完了へ移行する動作を強制的に防ぐ。(表示が途中で止まってしまうバグ対策)
            return;
        }

        // The start type has to be set before setState so the free ready state enters in TOP mode.
        if( _inetFreeReadyState != null )
        {
            _inetFreeReadyState.setStartType( InetFreeReadyState.START_TYPE.TOP );
        }
        _fsm.setState( STATE.FREE_READY );
	}

	public void backToMainMenu()
	{
		// The network session is ended before the fade-out begins.
		SingletonBaseWithGameObject<NetworkManager>.getInstance().end();

		string moveSceneName = PREVIOUS_SCENE;
		// GP invitations return to "GPMainMenu" instead of PREVIOUS_SCENE.
		if( isInvitedToGP )
		{
			moveSceneName = "GPMainMenu";
		}

		moveScene(moveSceneName);
	}

	public void selectOnlineDocument()
	{
	}

	public void onCancelInTop()
	{
		// Cancel is ignored in every state except the top menu.
		if( !_fsm.isState( STATE.INTERNET_TOP ) )
		{
			return;
		}

		backToMainMenu();
	}

	// ランダムマッチングの検索タイプ
	public NetworkManager.RandomMatchSettings.TYPE getRandomMatchingType()
	{
		// The save-data value is cast straight to the enum, with no range check.
		return (NetworkManager.RandomMatchSettings.TYPE)SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.networkRandomMatchingType;
	}

    public void setInvitationRoom(bool isInvitation)
    {
        Console.WriteLine("setInvitationRoom={0}", isInvitation);
        // 招待避けならVALIDで通常、招待受けかつINVALIDならINVITEE維持、招待受の続けて通常部屋しにきたら招待避けへ
	    var param = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;
	    // true sets INVITEE. false resets only an INVITEE room to INVALID, and leaves any other
	    // room type as it is.
	    if (isInvitation)
	    {
		    param.netBattleRoomSetting.roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVITEE;
	    }
	    else if (param.netBattleRoomSetting.roomType == MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVITEE)
	    {
		    param.netBattleRoomSetting.roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVALID;
	    }
    }
    public bool isInInvitationRoom()
    {
		// True only for INVITEE; every other room type gives false.
		var roomType = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.netBattleRoomSetting.roomType;
	    if(roomType == MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVITEE)
                {
            return true;
        }
        return false;
    }
    // ========================================
    // MonoBehaviour methods

    private void Awake()
	{
        {
            // Objects are found by absolute hierarchy path, and each one not found is skipped. For
            // Password and SearchFriendRoom the main icon is hidden and the sub icon shown.
            var base_path = "/InternetReady/UIRoot/Canvas/FreeBattleTopPanel/MenuButton/";

            /// 遅かったので、直接設定しないといけなかった
            //パスワード
            GameObject obj;
            obj = GameObject.Find(base_path + "Password/IconMain");
            // Unity's Object conversion to bool treats destroyed or missing objects as false.
            if ((UnityEngine.Object)obj)
            {
                obj.SetActive(false);
            }

            obj = GameObject.Find(base_path + "Password/IconSub");
            if ((UnityEngine.Object)obj)
            {
                obj.SetActive(true);
            }

            //検索
            obj = GameObject.Find(base_path + "SearchFriendRoom/IconMain");
            if ((UnityEngine.Object)obj)
            {
                obj.SetActive(false);
            }

            obj = GameObject.Find(base_path + "SearchFriendRoom/IconSub");
            if ((UnityEngine.Object)obj)
            {
                obj.SetActive(true);
            }

            //パスワード設定の文字を変更。
            obj = GameObject.Find(base_path + "Password/Text");
            if ((UnityEngine.Object)obj)
            {
                LocaleString text0;
                text0 = obj.GetComponent<LocaleString>();
                // Swaps the Password button's label to a different locale key.
                text0.setLocaleString("NETWORKREADY_ROOMSEARCH_NUMBER", null);
            }
        }

        //ゲームのおすすめコントローラ
        {
			GameObject ConfirmationText = GameObject.Find("/InternetReady/UIRoot/Dialogs/RecommendControllerCanvas/Panel/ConfirmationText");
			if (ConfirmationText != null)
			{
				uGUITextCustom uGUITextCustom = ConfirmationText.GetComponent<uGUITextCustom>();
				if (uGUITextCustom != null)
				{
					// Setting the max resize size to the min size leaves the best-fit text a
					// single size.
					uGUITextCustom.resizeTextMaxSize = uGUITextCustom.resizeTextMinSize;
				}
			}
        }
	}

	protected override void mainStart()
	{
		base.mainStart();
		
		// The ready-state objects are built after base.mainStart and get this scene and the UI, so
		// they can call the public transition methods.
		_inetLeagueReadyState	= new InetLeagueReadyState(this, _ui);
		_inetFreeReadyState		= new InetFreeReadyState(STATE.FREE_READY, this, _ui);

		// WAIT_UI has no handlers and stays put until setState is called from elsewhere. The
		// INIT_DIRECT states and MOVE_SCENE have only entry handlers.
		_fsm.init(
			new FsmState( STATE.LOAD, entryLoad, execLoad, null ),
			new FsmState( STATE.CREATE, null, execCreate, null ),
			new FsmState( STATE.PRE_INIT, entryPreInit, execPreInit, exitPreInit ),
			new FsmState( STATE.INIT, entryInit, execInit, null ),
			new FsmState( STATE.ILLIGAL_DISCONNECTION_MSG, entryIlligalDisconnectionMsg, execIlligalDisconnectionMsg, null ),
			new FsmState( STATE.INIT_NET, entryInitNet, execInitNet, null ),
			new FsmState( STATE.INIT_DIRECT_TOP, entryInitDirectTop ),
			new FsmState( STATE.INIT_DIRECT_LEAGUE, entryInitDirectLeague ),
			new FsmState( STATE.INIT_DIRECT_FREE_TOP, entryInitDirectFreeTop ),
			new FsmState( STATE.INIT_DIRECT_FREE_REMATCH, entryInitDirectFreeRematch ),
			new FsmState( STATE.WAIT_UI, null, null, null ),
			new FsmState( STATE.INTERNET_TOP, entryInternetTop, execInternetTop, null ),
			_inetLeagueReadyState,
			_inetFreeReadyState,
			new FsmState( STATE.ERROR, entryError, execError, null ),
			new FsmState( STATE.ERROR_ROOM_MAX, entryErrorRoomMax, execErrorRoomMax, null ),
			new FsmState( STATE.PRE_MOVE_SCENE, entryPreMoveScene, execPreMoveScene, null ),
			new FsmState( STATE.MOVE_SCENE, entryMoveScene )
		);
	}
		
	protected override void mainUpdate()
	{
		base.mainUpdate();

		// The machine runs before the error check, so the check sees any state change made during
		// this frame.
		_fsm.execute();

		if( ! _enableErrorHandling )
		{
			return;
		}

		// No monitoring in the error and scene-move states, so ERROR is not entered again while
		// the error or the scene exit is being handled.
		if(_fsm.isState(STATE.ERROR)
			|| _fsm.isState(STATE.ERROR_ROOM_MAX)
			|| _fsm.isState(STATE.PRE_MOVE_SCENE)
			|| _fsm.isState(STATE.MOVE_SCENE)
		)
		{
			return;
		}

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if( networkManager.isError )
		{
			_fsm.setState( STATE.ERROR );
		}
	}

	protected override void mainDestroy()
	{
		// The network callbacks are cleared so NetworkManager keeps no handlers from this scene
		// after it is destroyed.
		_inetFreeReadyState = null;
		
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if( networkManager != null )
		{
			networkManager.setOnDisconnectByOS(null);
			networkManager.setSendCBs( null );
			networkManager.setRecieveCBs( null );
		}
		
		base.mainDestroy();
	}

	// ========================================
	// private method

	// ----------------------------------------

	private void entryLoad( FsmSystem fsm )
	{
		LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
		// Starts the icon load; execLoad polls for completion.
		leagueManager.startLoadStdLeagueIcon();
	}

	private FsmSystem.ACTION execLoad( FsmSystem fsm )
	{
		LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
		if( ! leagueManager.isLoadedStdLeagueIcon() )
		{
			// Returns END while the icons are loading, and CONTINUE after advancing with next().
			return FsmSystem.ACTION.END;
		}
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execCreate( FsmSystem fsm )
	{
		// Moves to PRE_INIT only once GameSceneManager reports isWait.
		if( ! SingletonBaseWithGameObject<GameSceneManager>.getInstance().isWait )
		{
			return FsmSystem.ACTION.END;
		}
		fsm.setState( STATE.PRE_INIT );
		return FsmSystem.ACTION.CONTINUE;
	}

	// ----------------------------------------

	private void entryPreInit( FsmSystem fsm )
	{
        // BGM and UI set-up come first. An already-confirmed recommendation or an invitation skips
        // straight to INIT; otherwise the controller dialog opens.
        SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM( "BGM_sys_mainmenu_01", 0.5f );

		_previousScene = PREVIOUS_SCENE;

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// UI初期化
		if( _ui != null ){
			_ui.init( this );
		}

		if( gameSceneManager.param.recommendController.isOpenOnline
		|| isInvited )
		{
			// 確認済みの場合は初期化状態へ
			fsm.setState( STATE.INIT );
		}
		else
		{
			if( _ui != null ){
				// 確認状態の場合は確認ダイアログを表示
				_ui.openControllerDialog();
			}
		}
			// The scene opens in both branches.
			gameSceneManager.open( SceneTransition.TransitionType.SAME_CLOSE, WAIT_INIT_DIALOG_SEC );
	}

	private FsmSystem.ACTION execPreInit( FsmSystem fsm )
	{
		// Waits until the controller dialog is open and idle; then any input confirms it with the
		// submit sound.
		if( _ui == null ||
			! _ui.isOpenIdleControllerDialog() )
		{
			return FsmSystem.ACTION.END;
		}
		if( UIUtility.isInputAny() )
		{
			_ui.playSubmitSE();
			fsm.setState( STATE.INIT );
		}
		return FsmSystem.ACTION.END;	
	}

	private void exitPreInit( FsmSystem fsm )
	{
		// On leaving PRE_INIT the flag is marked so the dialog is not offered again, input is
		// re-enabled and the dialog closes.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.recommendController.isOpenOnline = true;
		
		// 入力受付を有効に
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive( eventSystem, true );

		if( _ui != null ){
			_ui.closeControllerDialog();
		}

	}

	private void entryInit( FsmSystem fsm )
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		
		// RoomJoin時の切断検知イベント(即OFFラインにする)処理(NetworkManager実装済み)
		networkManager.setOSHookInfo(new NetworkManager.OSHookInfo()
		{
			timing = NetworkManager.OSHookInfo.TIMING.ROOM,
			process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT
		});

		// 陣営 UI初期化
		setLeagueInfoUI();

		if( _ui != null ){
			_ui.showConnectDialog();
			_ui.setActiveSimpleLeagueInfo( true );
		}

		// Starts the delay that execInit counts down.
		_tmpTimer = WAIT_INIT_DIALOG_SEC;
	}

	private FsmSystem.ACTION execInit( FsmSystem fsm )
	{
		// Checks run in order: delay elapsed, not disconnected, no character load in progress.
		// Only then does it look at the leftover league-battle flag.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if ( _tmpTimer > 0.0f )
		{
			return FsmSystem.ACTION.END;
		}
		_tmpTimer = 0.0f;

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if( networkManager.isDisconnect )
		{
			return FsmSystem.ACTION.END;
		}

		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();
		if (contentManager.isLoadingCharacter)
		{
			// キャラクターのロード中ならここで止める
			return FsmSystem.ACTION.END;
		}

		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;
		// The flag branch needs both the UI and the save data; without either, start() runs
		// directly.
		if( _ui != null &&
			systemData != null &&
			systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.DURING_LEAGUE_BATTLE) )
		{
			fsm.setState( STATE.ILLIGAL_DISCONNECTION_MSG );
			return FsmSystem.ACTION.END;
		}

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// The stored start type is cast without a check; start() deals with values outside the
		// table.
		START_TYPE startType = (START_TYPE)gameSceneManager.param.internetReadyStartType;
		start( fsm, startType );

		return FsmSystem.ACTION.END;
	}

	private void entryIlligalDisconnectionMsg( FsmSystem fsm )
	{
		// With no UI, this goes to INIT_NET without showing the message and without clearing the
		// flag.
		if( _ui == null )
		{
			// フラグクリアのこすかいで ネットワーク初期化状態にしたいので無理に
			_fsm.setState( STATE.INIT_NET );
			return;
		}

		// After the message is shown, the flag is cleared and saved, so the message shows only
		// once per flagged session.
		_ui.showIlligalDisconnectionMsg();

		// 不正切断フラグリセット
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData systemData = saveDataManager.systemData;
		if( systemData != null )
		{
			systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.DURING_LEAGUE_BATTLE, false );
			saveDataManager.startSystemSave();
		}
	}

	private FsmSystem.ACTION execIlligalDisconnectionMsg( FsmSystem fsm )
	{
		if( _ui.isOpenIlligalDisconnectionDialog )
		{
			return FsmSystem.ACTION.END;
		}

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		START_TYPE startType = (START_TYPE)gameSceneManager.param.internetReadyStartType;
		// Once the dialog closes, it continues with the same start-type dispatch that execInit
		// uses.
		start( fsm, startType );
		
		return FsmSystem.ACTION.END;
	}

	// ----------------------------------------

	private void entryInitNet( FsmSystem fsm )
	{
		// Set here as well because start()'s fallback and the no-UI message path reach INIT_NET
		// without enabling error handling.
		_enableErrorHandling = true;

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Starts a synchronous, full-mesh internet session; execInitNet polls isStarted.
		networkManager.start(new NetworkManager.StartParam()
		{
			netType		= NetworkManager.NET_TYPE.INET,
			readyType	= NetworkManager.READY_TYPE.SYNC,
			meshType	= NetworkManager.MESH_TYPE.FULL
		});
		
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// The network map parameters replace the current map parameters for the battles that
		// follow.
		gameSceneManager.param.mapParam = gameSceneManager.param.networkMapParam;
	}

	private FsmSystem.ACTION execInitNet( FsmSystem fsm )
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if( ! networkManager.isStarted )
		{
			return FsmSystem.ACTION.END;
		}

		if( _ui != null ){
			_ui.closeConnectDialog();
		}
		
		fsm.setState( STATE.INTERNET_TOP );

		return FsmSystem.ACTION.END;
	}

	private void entryInitDirectTop( FsmSystem fsm )
	{
		// Goes to the top menu without starting NetworkManager.
		fsm.setState( STATE.INTERNET_TOP );
	}

	private void entryInitDirectLeague( FsmSystem fsm )
	{
		if( _ui != null ){
			_ui.closeConnectDialog();
		}
		
		fsm.setState( InetLeagueReadyState.STATE_NAME );
	}

	private void entryInitDirectFreeTop( FsmSystem fsm )
	{
		if( _ui != null ){
			_ui.closeConnectDialog();
		}

		if( _inetFreeReadyState != null )
		{
			// The start type is set before switching so FREE_READY enters in TOP mode.
			_inetFreeReadyState.setStartType( InetFreeReadyState.START_TYPE.TOP );
		}
		fsm.setState( STATE.FREE_READY );
	}

	private void entryInitDirectFreeRematch( FsmSystem fsm )
	{
		if( _inetFreeReadyState != null )
		{
			// REMATCH mode; unlike the other direct starts, the connect dialog is not closed here.
			_inetFreeReadyState.setStartType( InetFreeReadyState.START_TYPE.REMATCH );
		}
		fsm.setState( STATE.FREE_READY );
	}


    private void entryInternetTop( FsmSystem fsm )
	{
		if( _ui != null ){
			
			// Every entry to the top menu resets the panel and character selection and shows both
			// league info views.
			_ui.toTopPanel();
			_ui.resetCharacterSelectPanel();

			// 陣営 UI表示
			_ui.setActiveLeagueInfo( true );
			_ui.setActiveSimpleLeagueInfo( true );
		}
	}

	private FsmSystem.ACTION execInternetTop( FsmSystem fsm )
	{
		// Invited players skip the menu. GP invitations leave through backToMainMenu, and others
		// go to FREE_READY in TOP mode.
		if( isInvited )
		{
			// 招待の対戦では最初のメニュー画面はスキップ
			if( isInvitedToGP )
			{
				backToMainMenu();
				return FsmSystem.ACTION.END;
			}

			if( _inetFreeReadyState != null )
			{
				_inetFreeReadyState.setStartType( InetFreeReadyState.START_TYPE.TOP );
			}
            
        fsm.setState( STATE.FREE_READY );
        }
        return FsmSystem.ACTION.END;
    }


	// ----------------------------------------

	private void entryError( FsmSystem fsm )
	{
		// エラーダイアログの表示をしてくれる
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// showErrorApplet returns the error type. INVALID, or a missing UI, sets the gate right
		// away so execError can go on.
		NetworkManager.ERROR_TYPE errorType = networkManager.showErrorApplet();

		if( errorType != NetworkManager.ERROR_TYPE.INVALID &&
			_ui != null  )
		{
			// A full room has its own state; startErrorHandling below still runs in that branch.
			if( errorType == NetworkManager.ERROR_TYPE.ROOM_MAX )
			{
				fsm.setState( STATE.ERROR_ROOM_MAX );
			}
			else
			{
				// The gate is cleared before the notification is shown, and its callback sets it
				// again, so execError waits for the notice to finish.
				setTmpFlagFalse();
				_ui.showMissConnectionNotification( setTmpFlagTrue );
				_ui.closeSearchingDialog();
				_ui.closeNoRoomNotification();
			}

		}
		else
		{
			setTmpFlagTrue();
		}
		
		networkManager.startErrorHandling();
	}

	private FsmSystem.ACTION execError( FsmSystem fsm )
	{
		// Once the gate is open, any of the error, started or init network states leads to
		// backToMainMenu; if none holds, it keeps waiting.
		if( ! isTmpFlagTrue() )
		{
			return FsmSystem.ACTION.END;
		}
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// 回復仕切っていないとき
		if( networkManager.isError )
		{
			// TOPに戻る
			backToMainMenu();
			return FsmSystem.ACTION.END;
		}
		// 小部屋状態に戻ってきたとき
		else if( networkManager.isStarted )
		{
			// TOPに戻る
			backToMainMenu();
		}
		// State.isInit(WaitAttention)に戻ってきたとき
		else if( networkManager.isInit )
		{
			// TOPに戻る
			backToMainMenu();
		}
		return FsmSystem.ACTION.END;
	}
	
	// ----------------------------------------
	
	private void entryErrorRoomMax( FsmSystem fsm )
	{
		if( _ui != null ){
			// Registration is needed for DECIDE_ROOM_NOT_FOUND to reach onInteractionMsg.
			_ui.registerInteractionMsgReceiver( this );
		}
	}

	private FsmSystem.ACTION execErrorRoomMax( FsmSystem fsm )
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// If the error persists, it goes back to ERROR. A return to init shows a notice whose
		// callback goes to the main menu. A return to the started state shows the no-room notice.
		// The last two park in WAIT_UI.
		if( networkManager.isError )
		{
			fsm.setState( STATE.ERROR );
			return FsmSystem.ACTION.END;
		}
		// State.isInit(WaitAttention)に戻ってきたとき
		else if( networkManager.isInit )
		{
			// TOPに戻る
			_ui.showMissConnectionNotification( backToMainMenu );
			fsm.setState( STATE.WAIT_UI );
			return FsmSystem.ACTION.END;
		}
		// 小部屋状態に戻ってきたときにROOM_MAXフラグを処理
		else if( networkManager.isStarted )
		{
			if( _ui != null ){
				_ui.closeSearchingDialog();
				_ui.showNoRoomNotification( 196 );
			}
			fsm.setState( STATE.WAIT_UI );
			return FsmSystem.ACTION.END;
		}

		return FsmSystem.ACTION.END;
	}

	// ----------------------------------------

	private void entryPreMoveScene( FsmSystem fsm )
	{
		// Fades out and disables input so no UI action starts during the exit.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().close( SceneTransition.TransitionType.FADE );
		
		// 入力受付を無効に
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive( eventSystem, false );
	}

	private FsmSystem.ACTION execPreMoveScene( FsmSystem fsm )
	{
		// Waits for the fade to finish, returns the character model, then advances with next().
		if( SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade )
		{
			return FsmSystem.ACTION.END;
		}

		if( _ui != null && _ui.characterSelectPanel != null )
		{
			_ui.characterSelectPanel.returnCharacterModel();
		}

		fsm.next();
		return FsmSystem.ACTION.END;
	}

	private void entryMoveScene( FsmSystem fsm )
	{
		// With no scene name set, nothing happens and the scene stays.
		if( string.IsNullOrEmpty(_nextSceneName) )
		{
			return;
		}
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene( _nextSceneName, SceneTransition.TransitionType.FADE );
		// Cleared so that entering this state again does not repeat the move.
		_nextSceneName = string.Empty;
	}

	// ----------------------------------------
	
	/// <summary>
	/// 引数のタイプを見て、その状態に応じて開始部分を分ける。
	/// </summary>
	private void start(FsmSystem fsm, START_TYPE type)
	{
		int idx = (int)type;
		if (ArrayExtension.isValidIndex(START_STATE_TABLE, idx) == false)
		{
			fsm.setState(STATE.INIT_NET);
			return;
		}
		// Enabled only on the table path; the fallback relies on entryInitNet to enable it.
		_enableErrorHandling = true;

		fsm.setState(START_STATE_TABLE[idx]);
	}

	private void setTmpFlagTrue()
	{
		_tmpFlag = true;
	}
	
	private bool isTmpFlagTrue()
	{
		return _tmpFlag;
	}
	
	private void setTmpFlagFalse()
	{
		_tmpFlag = false;
	}

	// 陣営 UI初期化
	private void setLeagueInfoUI()
	{
		// Without a UI, nothing is set. Without a league found for the score, both league info
		// views are hidden.
		if( _ui == null )
		{
			return;
		}

		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

		uint leagueScore = systemData.leagueScore;
		LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
		LeagueDataTable.LeagueData leagueData =
			leagueManager.findStdLeagueByScore( leagueScore );
		if (leagueData == null)
		{
			_ui.setActiveLeagueInfo(false);
			_ui.setActiveSimpleLeagueInfo(false);
			return;
		}

		// スコアバーに必要な情報
		uint gaugeScoreValue = leagueScore - (leagueData.scoreBorder - leagueData.necessaryScore);

		string nickName = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname();
		LocaleManager.LANGUAGE language = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());

		_ui.setPlayerNameInSimpleInfo( nickName, language );
		_ui.setPlayerLeagueName( leagueScore );
		_ui.setScoreGauge( leagueData.necessaryScore, gaugeScoreValue );
		// Wins still needed for the streak: the border minus the current count, for example 5 - 3
		// = 2.
		_ui.setWinningStreakText(
			(int)( SingletonBase<DefineManager>.getInstance().inetBattleDef.leagueWinningStreakCountBorder - systemData.leagueWinningStreakCount )
		);

		uint rankUpSoonMessageThreshold = leagueData.rankUpSoonMessageThreshold;
		// A threshold of 0 turns the rank-up-soon message off; otherwise it shows once the gauge
		// progress reaches the threshold.
		if (rankUpSoonMessageThreshold != 0 &&
			gaugeScoreValue >= rankUpSoonMessageThreshold) {
			_ui.setActiveRankUpSoonMessage(true);
		} else {
			_ui.setActiveRankUpSoonMessage(false);
		}
	}

	// ネットワークホストを招待してもらうと
	protected override void onInvitation()
	{
		// An invitation closes every lobby dialog and ends the free state's in-room setting.
		_ui.closeRandomMatchRoomSearch();
		_ui.closeRoomDissolutionMSg();
		_ui.closeIlligalDisconnectionMsg();
		_ui.closeSearchExtendDialog();
		_ui.closeSearchingDialog();
		_ui.closeNoRoomNotification();
		_ui.closeRoomTypeNotificationDialog();
		_ui.closeExitRoomDialog( false );
		if( _inetFreeReadyState != null )
		{
			_inetFreeReadyState.onEndSettingInRoom();
		}
	}

	public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg, InternetReadyUI.IInteractionMsgParam param )
	{
		// Only DECIDE_ROOM_NOT_FOUND is handled. It acts only when the network has searched or
		// started; it then closes the notice, unregisters this receiver and returns to the top
		// menu, and otherwise the message is ignored.
		switch( msg )
		{
			case InternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
			{
				{
					NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

					//検索中じゃないかも。。
					if(networkManager.isSearched || networkManager.isStarted )
					{
						if( _ui != null )
						{
							_ui.closeNoRoomNotification();
							_ui.unregisterInteractionReceiver();
						}
						_fsm.setState( STATE.INTERNET_TOP );
					}
				}
				break;
			}
		}
	}

	// ========================================
	// each other member variable or property

}	 // class InternetReadyScene
