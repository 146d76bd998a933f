/*
 * Runs the random-match readiness phase of an internet league battle as a nested state machine
 * inside an outer FSM. On entry it registers send and receive callbacks with NetworkManager and
 * starts matchmaking. Each outer execute then ticks the inner _fsm through finding a match,
 * waiting for members, syncing, character select, closing the room and the move to the battle
 * scene. Station-count changes send it back to resync or reopening, and too few stations lead
 * through PRE_DISCONNECT to a disconnect state. _syncDatas and _hostData are written by the
 * receive callbacks and read by the sync and battle states, while _sendData feeds the send
 * callbacks. exit unregisters everything that entry installed.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ランダムマッチの準備フェーズの制御用ステート.
/// </summary>
public class InetLeagueReadyState : IFsmState, InternetReadyUI.IInteractionMsgReceiver
{
	/// <summary>
	/// ステート名.
	/// </summary>
	public const string STATE_NAME = "inetLeagueReadyState";
	/// <summary>開始可能になる最小ステーション数.</summary>
	public const int CREATE_ROOM_STATION_MIN = 2;
	/// <summary>1回の通信で送れるプレイヤー数.</summary>
	public const int PLAYER_COUNT_IN_STATION = 1;
	/// <summary>最大プレイヤー数.</summary>
	public const int PLAYER_MAX = 4;


	/// <summary>終了タイプ.</summary>
	public enum DISCONNECT_TYPE
	{
		/// <summary>上位画面.</summary>
		FOR_TOP = 0,
		/// <summary>ルーム壊滅.</summary>
		ROOM_DISSOLUTION,
		/// <summary>回線失敗.</summary>
		FAILED,
	}


	/// <summary>ステート.</summary>
	private struct STATE
	{
		/// <summary>ステート:Init.</summary>
		public const string INIT = "init";
		/// <summary>ステート:UI操作待ち.</summary>
		public const string WAIT_UI = "waitUI";
		/// <summary>ステート:ランダムマッチ.</summary>
		public const string RANDOM_MATCH = "randomMatch";
		/// <summary>ステート:ルーム完成から同期待ち開始待ち.</summary>
		public const string WAIT_READY_FOR_RESYNC = "waitReadyForResync";
		/// <summary>ステート:人数待ち.</summary>
		public const string WAIT_MEMBERS = "waitMembers";
		/// <summary>ステート:人数待ち後同期待ち前.</summary>
		public const string PRE_WAIT_SYNC = "preWaitSync";
		/// <summary>ステート:同期待ち.</summary>
		public const string WAIT_SYNC = "waitSync";
		/// <summary>ステート:同期後前.</summary>
		public const string PRE_SYNC = "preSync";
		/// <summary>ステート:同期.</summary>
		public const string SYNC = "sync";
		/// <summary>ステート:バトルへのルーム封鎖.</summary>
		public const string CLOSE_ROOM_FOR_BATTLE = "closeRoomForBattle";
		/// <summary>ステート:バトルへのルーム封鎖待ち.</summary>
		public const string WAIT_CLOSE_ROOM_FOR_BATTLE = "waitCloseRoomForBattle";
		/// <summary>ステート:バトルへ.</summary>
		public const string GOTO_BATTLE = "gotoBattle";
		/// <summary>ステート:同期終了とバトルへ.</summary>
		public const string END_SYNC_GOTO_BATTLE = "endSyncGotoBattle";
		/// <summary>ステート:人数待ちへの再構成事前.</summary>
		public const string PRE_OPEN_ROOM_FOR_WAIT_MEMBERS = "preOpenRoomForWaitMembers";
		/// <summary>ステート:人数待ちへの再構成.</summary>
		public const string OPEN_ROOM_FOR_WAIT_MEMBERS = "openRoomForWaitMembers";
		/// <summary>ステート:終了事前.</summary>
		public const string PRE_DISCONNECT = "preDisconnect";
		/// <summary>ステート:終了から上位画面.</summary>
		public const string DISCONNECT_FOR_TOP = "disconnectForTop";
		/// <summary>ステート:終了からルーム壊滅.</summary>
		public const string DISCONNECT_BY_DISSOLUTION = "disconnectByDissolution";
		/// <summary>ステート:終了から回線失敗.</summary>
		public const string DISCONNECT_BY_FAILED = "disconnectByFailed";
		/// <summary>ステート:終了.</summary>
		public const string END = "end";
	}


	/// <summary>Wait UI待ち時間.</summary>
	private const float WAIT_INIT_DIALOG_SEC = 0.5f;

	/// <summary>ルーム同期開始待ち時間.</summary>
	private const int MOVE_SCENE_SYNC_WAIT = 30;

	/// <summary>探す試行回数.</summary>
	private const int SEARCH_RETRY_COUNT = 3;
	/// <summary>探す失敗した後待つ時間.</summary>
	private const float SEARCH_RETRY_WAIT = 7.0f;
	/// <summary>
	/// Seconds loaded into _tmpTimer when the sync state is entered.
	/// </summary>
	private const float GET_ROOM_INFO_INTERVAL = 10.0f;
	/// <summary>ホストの場合メンバ待ち状態移行に必要なステーション待ち時間.</summary>
	private const float WAIT_MEMBER_TIME_MIN = 3.0f;
    
	/// <summary>
	/// WAIT_SYNC moves on only once the network frame count is above 32, so frame 33 is the
	/// earliest, leaving time for every station's data to arrive.
	/// </summary>
	private const int SYNC_START_FRAME = 32;
	/// <summary>ゲーム進行開始のために必要な同期の回数.</summary>
	private const int PRE_SYNC_WAIT_FRAME = 64;

	/// <summary>
	/// Seed bounds for UnityEngine.Random.Range(int, int), whose upper bound is exclusive, so the
	/// seed falls between 0 and int.MaxValue - 1.
	/// </summary>
	private const int RANDOM_SEED_MIN = 0;
	/// <summary>
	/// Kept at int.MaxValue so the seed always fits the int that onSendRandSeed writes.
	/// </summary>
	private const int RANDOM_SEED_MAX = int.MaxValue;

	/// <summary>バトルシーンへ遷移するシーン.</summary>
	private const string PREVIOUS_SCENE = "MainMenu";

	/// <summary>切断タイプとステートの対応表.</summary>
	private static readonly Hashtable DISCONNECT_STATE_TBL = new Hashtable()
	{
		{ (int)DISCONNECT_TYPE.FOR_TOP, STATE.DISCONNECT_FOR_TOP },
		{ (int)DISCONNECT_TYPE.ROOM_DISSOLUTION, STATE.DISCONNECT_BY_DISSOLUTION },
		{ (int)DISCONNECT_TYPE.FAILED, STATE.DISCONNECT_BY_FAILED },
	};


	/// <summary>UI.</summary>
	private InternetReadyUI _ui = null;
	/// <summary>シーン.</summary>
	private InternetReadyScene _scene = null;
	/// <summary>準備フェーズのステート.</summary>
	private FsmSystem _fsm = new FsmSystem();

	/// <summary>同期データ.</summary>
	private InternetReadyScene.SyncData[] _syncDatas = new InternetReadyScene.SyncData[8];
	/// <summary>ホストデータ.</summary>
	private InternetReadyScene.HostData _hostData = new InternetReadyScene.HostData();
	/// <summary>
	/// Values this station offers to the others (seed and input delay) through the send callbacks;
	/// the values actually used for battle are the ones received into _hostData.
	/// </summary>
	private InternetReadyScene.HostData _sendData = new InternetReadyScene.HostData();
	/// <summary>ルーム情報.</summary>
	private NetworkManager.RoomGameInfo _roomInfo = default(NetworkManager.RoomGameInfo);
	/// <summary>ニックネーム.</summary>
	private NetworkManager.ScreenName[] _nicknames = new NetworkManager.ScreenName[8];

	/// <summary>キャラ選択タイマー.</summary>
	private InternetReadyScene.CharacterSelectTimer _timeLimit = new InternetReadyScene.CharacterSelectTimer();

	/// <summary>
	/// Station-count snapshot taken on entering PRE_WAIT_SYNC, WAIT_SYNC and CLOSE_ROOM_FOR_BATTLE;
	/// later ticks compare the live count against it to detect a join or a drop.
	/// </summary>
	private int _stationCnt = 0;
	/// <summary>
	/// Countdown in seconds shared by PRE_WAIT_SYNC, the sync entry and END_SYNC_GOTO_BATTLE; only
	/// one of these states is active at a time, so each one sets it again on entry.
	/// </summary>
	private float _tmpTimer = 0.0f;
	/// <summary>
	/// Tick countdown used only by PRE_OPEN_ROOM_FOR_WAIT_MEMBERS.
	/// </summary>
	private int _tmpCounter = 0;
	/// <summary>
	/// One-element array handed to showCharacterSelect, holding this station's own player index.
	/// </summary>
	private int[] _tmpIndexes = new int[1];

	/// <summary>終了方法.</summary>
	private DISCONNECT_TYPE _disconnectType = DISCONNECT_TYPE.FOR_TOP;

	// isSync用.
	private sbyte[] _tmpPlayers = new sbyte[8];
	// sendCtrlEnable用フラグ.
	private bool[] _ctrlEnable = new bool[]
	{
		true,	// 親.
		false,	// 子.
	};


	//=========================================================================
	// 公開関数.
	//=========================================================================
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public InetLeagueReadyState(InternetReadyScene scene, InternetReadyUI ui)
	{
		// Both references may be null; most methods check _ui before use, and a missing UI makes
		// cancel leave the room at once.
		_scene = scene;
		_ui = ui;
		// INIT, WAIT_UI and END have no callbacks and simply hold the machine. WAIT_UI parks it
		// while a dialog waits for the player. The sync checks compare received state indexes with
		// curStateIndex, treating a larger index as further along, so the order of this list
		// matters to them.
		_fsm.init(new IFsmState[]
		{
			new FsmState(STATE.INIT, null, null, null),
			new FsmState(STATE.WAIT_UI, null, null, null),
			new FsmState(STATE.RANDOM_MATCH, entryRandomMatch, execRandomMatch, null),
			new FsmState(STATE.WAIT_READY_FOR_RESYNC, entryWaitReadyForResync, execWaitReadyForResync, null),
			new FsmState(STATE.WAIT_MEMBERS, entryWaitMembers, execWaitMembers, null),
			new FsmState(STATE.PRE_WAIT_SYNC, entryPreWaitSync, execPreWaitSync, null),
			new FsmState(STATE.WAIT_SYNC, entryWaitSync, execWaitSync, null),
			new FsmState(STATE.PRE_SYNC, null, execPreSync, null),
			new FsmState(STATE.SYNC, entrySync, execSync, null),
			new FsmState(STATE.CLOSE_ROOM_FOR_BATTLE, entryCloseRoomForBattle, execCloseRoomForBattle, null),
			new FsmState(STATE.WAIT_CLOSE_ROOM_FOR_BATTLE, null, execWaitCloseRoomForBattle, null),
			new FsmState(STATE.GOTO_BATTLE, entryGotoBattle, execGotoBattle, null),
			new FsmState(STATE.END_SYNC_GOTO_BATTLE, entryEndSyncGotoBattle, execEndSyncGotoBattle, null),
			new FsmState(STATE.PRE_OPEN_ROOM_FOR_WAIT_MEMBERS, entryPreOpenRoomForWaitMembers, execPreOpenRoomForWaitMembers, null),
			new FsmState(STATE.OPEN_ROOM_FOR_WAIT_MEMBERS, entryOpenRoomForWaitMembers, execOpenRoomForWaitMembers, null),
			new FsmState(STATE.PRE_DISCONNECT, null, execPreDisconnect, null),
			new FsmState(STATE.DISCONNECT_FOR_TOP, entryDisconnectShowConnecting, execDisconnectForTop, null),
			new FsmState(STATE.DISCONNECT_BY_DISSOLUTION, entryDisconnect, execDisconnectByDissolution, null),
			new FsmState(STATE.DISCONNECT_BY_FAILED, entryDisconnect, execDisconnectByFailed, null),
			new FsmState(STATE.END, null, null, null),
		});
	}


	//=========================================================================
	// IFsmState実装.
	//=========================================================================
	/// <summary>
	/// ステート名.
	/// </summary>
	public string name
	{
		// The outer FsmSystem identifies this state by this constant.
		get { return STATE_NAME; }
	}
	/// <summary>
	/// ステートに入ったときのコールバック.
	/// </summary>
	public void entry(FsmSystem fsm)
	{
		// コールバック設定.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 送信系.
		NetworkManager.SendCBs sendCBs = new NetworkManager.SendCBs();
		// NetworkManager calls these to fill outgoing data: the current state index, the character
		// choice, control permission, the seed and the input delay.
		sendCBs.sceneState = onSendSceneState;
		sendCBs.playerInfo = onSendPlayerInfo;
		sendCBs.ctrlEnable = onSendCtrlEnable;
		sendCBs.randSeed = onSendRandSeed;
		sendCBs.inputDelay = onSendInputDelay;
		// Registration here is undone in exit and again in execEndSyncGotoBattle before the scene
		// change.
		network.setSendCBs(sendCBs);

		// 受信系.
		NetworkManager.RecieveCBs recieveCBs = new NetworkManager.RecieveCBs();
		// The receive side writes per-player data into _syncDatas and the host-wide seed and input
		// delay into _hostData.
		recieveCBs.sceneState	= onRecieveSceneState;
		recieveCBs.playerInfo	= onRecievePlayerInfo;
		recieveCBs.randSeed		= onRecieveRandSeed;
		recieveCBs.inputDelay	= onRecieveInputDelay;
		network.setRecieveCBs(recieveCBs);

		// 回線切断通知.
		network.setOnDisconnectByOS(onDisconnectByOS);

		if(_ui != null)
		{
			// Dialog choices arrive back through onInteractionMsg.
			_ui.registerInteractionMsgReceiver(this);
		}

		//一旦仮のタイマー設定を行います。
		InetBattleDefData inetBattleDef = SingletonBase<DefineManager>.getInstance().inetBattleDef;
		if(inetBattleDef != null)
		{
			// Provisional count of 2 so the countdown can be shown before matching; entrySync
			// calls init again with the real station count.
			int playerNum = 2;
			_timeLimit.init(inetBattleDef.leagueCharaSelectTimeLimit, PLAYER_MAX, playerNum, inetBattleDef.leagueCharaSelectTimeLimitMin);
		}

		if(_ui != null)
		{
			_ui.setActiveCountDownTimer(true);
			// Shows the initial remaining time straight away, before any sync frame has run.
			_ui.setCountDownTimer(_timeLimit.remainingSecond);
		}

		// Matchmaking starts here; the network work itself begins in entryRandomMatch.
		_fsm.setState(STATE.RANDOM_MATCH);
	}
	/// <summary>
	/// 実行中のコールバック.
	/// </summary>
	public FsmSystem.ACTION execute(FsmSystem fsm)
	{
		// 上位シーンに移るため準備中に終わる場合.
		if(_scene.isInvited == true && this.isDisconnecting() == false)
		{
			// An invitation moves the player to the top screen. The isDisconnecting guard stops
			// this from setting PRE_DISCONNECT again on every frame, which would restart the
			// disconnect sequence.
			disconnect(DISCONNECT_TYPE.FOR_TOP);
		}

		// All phase logic runs inside the inner machine; this call ticks the current state once.
		_fsm.execute();

		// Always END, so the outer FSM stays here; leaving happens through the scene moves started
		// by gotoBattle or toTop.
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// ステートから去るときのコールバック.
	/// </summary>
	public void exit(FsmSystem fsm)
	{
		if(_ui != null)
		{
			// Stops dialog messages from reaching this object once the state is left.
			_ui.unregisterInteractionReceiver();
		}

		// シーン切り替え前にやっておくこと.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Callbacks are cleared so the network manager no longer calls into this object after the
		// state is left.
		network.setOnDisconnectByOS(null);
		network.setRecieveCBs(null);
		network.setSendCBs(null);

		// Parks the inner machine in INIT, which has no callbacks, so a later entry starts from a
		// neutral state.
		_fsm.setState(STATE.INIT);
		_fsm.execute();
	}


	//=========================================================================
	// Inheritance List IInteractionMsgReceiver
	//=========================================================================
	/// <summary>
	///	UI側からのメッセージを受け取るコールバック.
	/// </summary>
	public void onInteractionMsg(InternetReadyUI.INTERACTION_MSG msg, InternetReadyUI.IInteractionMsgParam param)
	{
		switch(msg)
		{
			case InternetReadyUI.INTERACTION_MSG.CANCEL_CHARACTER_SELECT:
			// Once the timer reports isTimeUpBefore, a cancel from character select is ignored and
			// no exit dialog opens.
			if(_timeLimit != null && _timeLimit.isTimeUpBefore)
			{
				break;
			}
			onCancelCharacterSelect();
			break;
			case InternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM:
			// Confirming the exit dialog disconnects toward the top screen.
			onDecideExitRoom();
			break;
			case InternetReadyUI.INTERACTION_MSG.CANCEL_EXIT_ROOM:
			onCancelExitRoom();
			break;
			case InternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE:
			// Acknowledging the "disconnected" message is how the machine leaves WAIT_UI after an
			// OS-level disconnect.
			onDecideExitRoomMessage();
			break;
			case InternetReadyUI.INTERACTION_MSG.CANCEL_RANDOM_MATCHING:
			// A cancel during the search is honored only after the network reports ready (see
			// onCancelRandomMatching).
			onCancelRandomMatching();
			break;
		}
	}


	//=========================================================================
	//=========================================================================
	/// <summary>
	/// 切断中かどうかを取得.
	/// </summary>
	private bool isDisconnecting()
	{
		// These four states form the disconnect path; entering it again while on it would restart
		// the sequence.
		return _fsm.isState(STATE.PRE_DISCONNECT)
			|| _fsm.isState(STATE.DISCONNECT_FOR_TOP)
			|| _fsm.isState(STATE.DISCONNECT_BY_DISSOLUTION)
			|| _fsm.isState(STATE.DISCONNECT_BY_FAILED);
	}
	/// <summary>
	/// 接続を切って終了にするためのステート遷移関数.
	/// </summary>
	public void disconnect(DISCONNECT_TYPE type)
	{
		// The type must be stored before the state change, because execPreDisconnect reads it on
		// its next tick to choose the disconnect state.
		_disconnectType = type;
		_fsm.setState(STATE.PRE_DISCONNECT);
	}
	/// <summary>
	/// キャラクターセレクト画面でキャンセル時に呼ばれるコールバック.
	/// </summary>
	private void onCancelCharacterSelect()
	{
		if(_ui != null)
		{
			// Any open dialog blocks a second one from stacking on top of it.
			if(_ui.isOpenAnyDialog)
			{
				return;
			}
			_ui.showExitRoomDialog();
		}
		// 直接削除のときUIがないので.
		else if(_scene != null)
		{
			// Without a UI no confirmation is possible, so cancel leaves immediately.
			disconnect(DISCONNECT_TYPE.FOR_TOP);
		}
	}
	/// <summary>
	/// 離脱決定.
	/// </summary>
	private void onDecideExitRoom()
	{
		if(_ui != null)
		{
			_ui.closeExitRoomDialog(true);
		}
		if(_scene != null)
		{
			// Closes the dialog first, then disconnects toward the top screen.
			disconnect(DISCONNECT_TYPE.FOR_TOP);
		}
	}
	/// <summary>
	/// 離脱キャンセル.
	/// </summary>
	private void onCancelExitRoom()
	{
		if(_ui != null)
		{
			_ui.closeExitRoomDialog(false);
		}
	}
	/// <summary>
	/// 離脱メッセージのOK処理.
	/// </summary>
	private void onDecideExitRoomMessage()
	{
		if(_ui != null)
		{
			_ui.closeExitRoomMessage();
		}
		disconnect(DISCONNECT_TYPE.FOR_TOP);
	}
	/// <summary>
	/// ランダムマッチング中にキャンセルしたら呼ばれるコールバック.
	/// </summary>
	private void onCancelRandomMatching()
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// A cancel before the network reports ready is ignored, and the search keeps running.
		if(network.isReady == false)
		{
			return;
		}

		if(_ui != null)
		{
			_ui.closeRandomMatchRoomSearch();
		}
		disconnect(DISCONNECT_TYPE.FOR_TOP);
	}
	/// <summary>
	/// OS依存の回線切断を検知したら呼ばれるコールバック.
	/// </summary>
	private void onDisconnectByOS()
	{
		// Clears whichever search dialogs may be open before showing the disconnect message.
		if(_ui != null)
		{
			// 色々消す.
			_ui.closeRandomMatchRoomSearch();
			_ui.closeSearchingDialog();
			// 切断されました表示.
			_ui.showExitRoomMessage();
		}

		// Parks the machine until the player confirms the message, which calls
		// onDecideExitRoomMessage and disconnects toward the top screen.
		_fsm.setState(STATE.WAIT_UI);
	}
	/// <summary>
	/// ランダム検索開始.
	/// </summary>
	private void entryRandomMatch(FsmSystem fsm)
	{
		// Without a scene or UI no match is started, and execRandomMatch keeps polling isReady.
		if(_scene == null || _ui == null)
		{
			return;
		}

		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// ランゲージに変換.
		LocaleManager.LANGUAGE lang = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());

		// ルーム情報初期化.
		_roomInfo = new NetworkManager.RoomGameInfo
		{
			name			= SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname(),
			lang			= (byte)lang,
			playerCount		= 0,
			playerMax		= PLAYER_MAX,
			stationMax		= PLAYER_MAX,
			isOpened		= true,
		};
		// ルール.
		_roomInfo.setRule(BattleDef.STD_INET_LEAGUE_BATTLE_RULE);
		// 確定情報も入れておく.
		setSettingFromRoomInfo();

		// 勝利点マッチ用のスコアマッチング.
		uint score = 0;
		// With no save data the matching score stays 0.
		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;
		if(systemData != null && _scene != null)
		{
			// The player's stored league score is the base for matching.
			score = systemData.leagueScore;
			// ランク制で行うマッチングの幅.
			LeagueDataTable.LeagueData currentLeagueData =
				SingletonBase<LeagueManager>.getInstance().findStdLeagueByScore(score);
			if(currentLeagueData != null)
			{
				// Adds a random offset from the current league's range. For example, a score of
				// 1000 with a range of -50 to 50 gives 950 to 1049, since the int upper bound is
				// exclusive; a score of 20 offset by -40 gives -20, which is clamped to 0.
				int tmp = (int)score + UnityEngine.Random.Range(currentLeagueData.matchScoreRandMin, currentLeagueData.matchScoreRandMax);
				// 0より下にいかないように.
				if(tmp < 0)
				{
					tmp = 0;
				}
				score = (uint)tmp;
			}
		}
		// コールバックに渡す通信マッチング情報.
		string countryCode = LocaleManager.getLocationName();
		// The locale's location name is converted to a country code for the match settings.
		countryCode = SingletonBase<LocaleManager>.getInstance().exchangeLocationNameToCountryCode(countryCode);
		NetworkManager.RandomMatchSettings randomMatchSettings = new NetworkManager.RandomMatchSettings
		{
			type		= _scene.getRandomMatchingType(),
			countryCode	= countryCode,
			ratingValue	= score,
		};

		// _roomInfo is passed by ref, so any change the call makes lands in the field whose roomId
		// is later read by startCharacterSelect and fixHostData.
		network.startStdLeagueMatch(ref _roomInfo, randomMatchSettings);

		// The search dialog stays open until entrySync, a cancel or a disconnect closes it.
		_ui.showRandomMatchRoomSearch();
	}
	/// <summary>
	/// ランダム検索中.
	/// </summary>
	private FsmSystem.ACTION execRandomMatch(FsmSystem fsm)
	{
		// isReady turning true is the signal that matchmaking has produced a session.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if(network.isReady == false)
		{
			// 見つかるまで待つ.
			return FsmSystem.ACTION.END;
		}

		if(_ui != null)
		{
			_ui.setActiveRandomMatchBackIndicator(true);
		}

		// Even a found match waits in WAIT_MEMBERS until at least CREATE_ROOM_STATION_MIN stations
		// are present.
		fsm.setState(STATE.WAIT_MEMBERS);
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 再同期のためのメンバー待ち.
	/// </summary>
	private void entryWaitReadyForResync(FsmSystem fsm)
	{
		// The current sync session is ended so a fresh one can be started through WAIT_SYNC.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// 再同期のために一度セッションを終了する.
		network.endSync();
	}
	/// <summary>
	/// 再同期のためのメンバー待ち.
	/// </summary>
	private FsmSystem.ACTION execWaitReadyForResync(FsmSystem fsm)
	{
		// While the network is not ready this state keeps waiting rather than deciding.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// 切断していたら終わる.
		if(network.isReady == false)
		{
			return FsmSystem.ACTION.END;
		}
		// 2人以上集まったら.
		if(network.getStationCount() >= CREATE_ROOM_STATION_MIN)
		{
			// 次に同期状態へストレートに行くように連絡.
			startCharacterSelect();
			fsm.setState(STATE.WAIT_MEMBERS);
			return FsmSystem.ACTION.END;
		}
		// それでも維持できなかったら終了.
		else
		{
			disconnect(DISCONNECT_TYPE.ROOM_DISSOLUTION);
			return FsmSystem.ACTION.END;
		}
	}
	/// <summary>
	/// メンバー待ち.
	/// </summary>
	private void entryWaitMembers(FsmSystem fsm)
	{
		// 情報クリア.
		for(int i = 0; i < _syncDatas.Length; ++i)
		{
			// Clears all eight slots so data from a previous session cannot count as ready.
			_syncDatas[i] = InternetReadyScene.SyncData.create();
		}
	}
	/// <summary>
	/// メンバー待ち.
	/// </summary>
	private FsmSystem.ACTION execWaitMembers(FsmSystem fsm)
	{
		// Polls every tick until at least two stations are present.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 2人以上集まるまで.
		if(network.getStationCount() < CREATE_ROOM_STATION_MIN)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.PRE_WAIT_SYNC);
		// Returns CONTINUE here, unlike most transitions in this class.
		return FsmSystem.ACTION.CONTINUE;
	}
	/// <summary>
	/// 同期待ち前.
	/// </summary>
	private void entryPreWaitSync(FsmSystem fsm)
	{
		// 数秒待つ.
		_tmpTimer = WAIT_MEMBER_TIME_MIN;

		// 人数が変わらないかチェック.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// The count snapshot is the baseline for the stability check in execPreWaitSync.
		_stationCnt = network.getStationCount();
	}
	/// <summary>
	/// 同期待ち前.
	/// </summary>
	private FsmSystem.ACTION execPreWaitSync(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int stationCountTmp = network.getStationCount();
		// 再チョイス.
		if(_stationCnt != stationCountTmp)
		{
			// Any change in count resets the 3-second wait. For example, with 2 stations at entry
			// and a third joining at 1.2 s, the timer goes back to 3.0 and needs another full 3 s
			// of no change.
			_stationCnt = stationCountTmp;
			_tmpTimer = WAIT_MEMBER_TIME_MIN;
			return FsmSystem.ACTION.END;
		}

		// 規定タイマー経過したら次へ.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if(_tmpTimer > 0.0f)
		{
			return FsmSystem.ACTION.END;
		}

		// 同期待ちへ.
		fsm.setState(STATE.WAIT_SYNC);
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 同期待ちへ.
	/// </summary>
	private void entryWaitSync(FsmSystem fsm)
	{
		// Received data is reset and a new seed picked before startSyncInReady, so the seed is
		// ready when onSendRandSeed is first called.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// リセット.
		resetRecieveData();

		// 同期開始時にランダムで決めた値を振り分ける.
		// とりあえず0と2147483647の間.
		_sendData.randSeed = UnityEngine.Random.Range(RANDOM_SEED_MIN, RANDOM_SEED_MAX);

		// 通信人数.
		_stationCnt = network.getStationCount();

		// WAIT
		network.startSyncInReady(CREATE_ROOM_STATION_MIN);
	}
	/// <summary>
	/// 同期待ちへ.
	/// </summary>
	private FsmSystem.ACTION execWaitSync(FsmSystem fsm)
	{
		// A count different from the entry snapshot means someone joined or left, so the session
		// is rebuilt through WAIT_READY_FOR_RESYNC.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		int stationCountTmp = network.getStationCount();
		// 再チョイス.
		if(stationCountTmp != _stationCnt)
		{
			fsm.setState(STATE.WAIT_READY_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}

		// 回線切り.
		if(network.getStationCount() < CREATE_ROOM_STATION_MIN)
		{
			// This branch is reached when the snapshot itself was below two, for example when a
			// station left during PRE_WAIT_SYNC and the count then stayed stable.
			disconnect(DISCONNECT_TYPE.ROOM_DISSOLUTION);
			return FsmSystem.ACTION.END;
		}

		// しばらくはデータがそろってないので次へ行かない.
		if(network.getFrameCount() <= SYNC_START_FRAME)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.PRE_SYNC);
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 同期へ.
	/// </summary>
	private FsmSystem.ACTION execPreSync(FsmSystem fsm)
	{
		// PRE_SYNC repeats the count check so a change in the extra wait still triggers a resync.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		int stationCountTmp = network.getStationCount();
		// 再チョイス.
		if(stationCountTmp != _stationCnt)
		{
			fsm.setState(STATE.WAIT_READY_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}

		// 実際に同期する前に少し詰め待ち.
		if(network.getFrameCount() <= PRE_SYNC_WAIT_FRAME)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.SYNC);
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 同期へ.
	/// </summary>
	private void entrySync(FsmSystem fsm)
	{
		// Entering sync closes the search dialogs and begins the timed character select.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// ここでタイマーの更新をしておきます。
		InetBattleDefData inetBattleDef = SingletonBase<DefineManager>.getInstance().inetBattleDef;
		if(inetBattleDef != null)
		{
			// Reinitializes the timer with the real station count in place of the provisional 2
			// used in entry.
			_timeLimit.init(inetBattleDef.leagueCharaSelectTimeLimit, PLAYER_MAX ,network.getStationCount(),inetBattleDef.leagueCharaSelectTimeLimitMin);
		}

		if(_ui != null)
		{
			_ui.closeRandomMatchRoomSearch();
			_ui.closeWaitMemberDialog();
			// Passes false when closing, the same value used on the cancel path.
			_ui.closeExitRoomDialog(false);

			//カウントダウン開始
			_ui.setActiveCountDownTimer(true);
		}

		// キャラ選択開始.
		startCharacterSelect();

		// タイマー.
		_tmpTimer = GET_ROOM_INFO_INTERVAL;

		// Clears the recorded round-trip maxima so the values read in entryGotoBattle cover the
		// period from here on.
		network.clearAllMaxRtt();
	}
	/// <summary>
	/// 同期時.
	/// </summary>
	private FsmSystem.ACTION execSync(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 自分以外のステーションがなくなったら.
		if(network.getStationCount() <= 1)
		{
			disconnect(DISCONNECT_TYPE.ROOM_DISSOLUTION);
			return FsmSystem.ACTION.END;
		}
		// 通信落ち.
		if(network.isSync == false)
		{
			fsm.setState(STATE.WAIT_READY_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}
		// On frames where the network manager withholds a game update, nothing advances, not even
		// the timer.
		if(network.allowGameUpdate() == false)
		{
			return FsmSystem.ACTION.END;
		}

		// もらったデータを UI へ反映.
		recieveDatasToUI();

		// 残り時間更新.
		_timeLimit.update();

		// タイマー更新.
		if(_ui != null)
		{
			_ui.setCountDownTimer(_timeLimit.remainingSecond);
		}

		// すべての人が固定したかどうかの確認.
		FixedArraySByte8 playerIndices = network.getPlayerIndices();
		int readyPlayerCount = 0;
		for(int i = 0; i < playerIndices.Length; ++i)
		{
			sbyte playerIndex = playerIndices[i];

			// 値が適正かどうか(つまりいくつまで通信しているか)を検査して、プレイヤーインデックスの数だけ確認をとる.
			if(ArrayExtension.isValidIndex(_syncDatas, playerIndex) == false)
			{
				continue;
			}
			readyPlayerCount++;

			InternetReadyScene.SyncData playerData = _syncDatas[(int)playerIndex];
			// 他の人がまだ準備中.
			if(playerData.state < _fsm.curStateIndex || playerData.isFixed == false)
			{
				// A single valid player who is behind or not fixed resets the count to zero, and
				// the check fails for this frame.
				readyPlayerCount = 0;
				break;
			}
		}
		// Ready needs every valid player index to be fixed and to have reached at least this
		// state's index, with at least one valid entry for each connected station.
		bool isReady = readyPlayerCount >= network.getStationCount() * PLAYER_COUNT_IN_STATION;

		if(_ui != null)
		{
			_ui.setAllFix(isReady, true);
		}

		// 時間オーバー.
		if(_timeLimit.isTimeUp || isReady)
		{
			fsm.setState(STATE.CLOSE_ROOM_FOR_BATTLE);
			return FsmSystem.ACTION.CONTINUE;
		}

		// サーバーが送ってくるまでは毎回リセット.
		resetRecieveData();

		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// バトルにいけるように Close.
	/// </summary>
	private void entryCloseRoomForBattle(FsmSystem fsm)
	{
		// UI.
		if(_ui != null)
		{
			// Hides the countdown and any open exit dialog once the room starts closing for
			// battle.
			_ui.setActiveCountDownTimer(false);
			_ui.closeExitRoomDialog(false);

			_ui.setGotoBattle(true);
		}

		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// This snapshot is what checkErrorWhenGotoBattle compares against from here on.
		_stationCnt = network.getStationCount();
		// プレイヤー配置を取得しておく.
		FixedArraySByte8 playerIndices = network.getPlayerIndices();
		// The index layout is copied at this moment, so the next state checks the players present
		// at close even if the live layout changes.
		for(int i = 0; i < playerIndices.Length; ++i)
		{
			_tmpPlayers[i] = playerIndices[i];
		}

		// 送信データ確定.
		network.fixHostData(_ctrlEnable, _roomInfo.roomId);

		// 情報をためていく.
		network.startCloseSession();
	}
	/// <summary>
	/// バトルにいけるように Close.
	/// </summary>
	private FsmSystem.ACTION execCloseRoomForBattle(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// Waits until the close-session request reports success.
		if(network.isCloseSessionSucceed() == false)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.WAIT_CLOSE_ROOM_FOR_BATTLE);
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// バトルにいけるようになるまで情報が危ないかどうか確認.
	/// </summary>
	private FsmSystem.ACTION execWaitCloseRoomForBattle(FsmSystem fsm)
	{
		// Falling below two stations during closing dissolves the room.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// ステーション数が足りなくなったら終わる.
		if(network.getStationCount() < CREATE_ROOM_STATION_MIN)
		{
			// UI.
			if(_ui != null)
			{
				_ui.setActiveGotoBattleText(false);
			}

			disconnect(DISCONNECT_TYPE.ROOM_DISSOLUTION);
			return FsmSystem.ACTION.END;
		}
		// エラーチェック.
		if(checkErrorWhenGotoBattle(fsm))
		{
			// UI.
			if(_ui != null)
			{
				// checkErrorWhenGotoBattle has already moved the machine to reopen the room; this
				// only hides the going-to-battle text.
				_ui.setActiveGotoBattleText(false);
			}
			return FsmSystem.ACTION.END;
		}

		// すべての人がバトルへの遷移フラグを固定したかどうかの確認.
		int readyPlayerCount = 0;
		// Only state progress is checked here, not isFixed. For example, with copied indices {0,
		// 1, -1, ...}, if player 1 still reports an earlier state index the count drops to 0 and
		// this state waits.
		for(int i = 0; i < _tmpPlayers.Length; ++i)
		{
			// 値が適正かどうか(つまりいくつまで通信しているか)を検査して、プレイヤーインデックスの数だけ確認をとる.
			var index = _tmpPlayers[i];
			if(ArrayExtension.isValidIndex(_syncDatas, index) == false)
			{
				continue;
			}
			readyPlayerCount++;

			InternetReadyScene.SyncData playerData = _syncDatas[index];
			// 他の人がまだ準備中.
			if(playerData.state < _fsm.curStateIndex)
			{
				readyPlayerCount = 0;
				break;
			}
		}
		// Ready when at least one valid index was seen and none was behind.
		bool isReady = readyPlayerCount >= 1;
		if(isReady == false)
		{
			return FsmSystem.ACTION.END;
		}
				
		// Even when everyone is ready, the move waits for a frame where a game update is allowed.
		if(network.allowGameUpdate() == false)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.GOTO_BATTLE);
		return FsmSystem.ACTION.CONTINUE;
	}
	/// <summary>
	/// バトルへ.
	/// </summary>
	private void entryGotoBattle(FsmSystem fsm)
	{
		// 上位セッションは締めているので、タイマーを確定させます。//
		// timeLimitで指定された値より2秒前方調整することで、固定しているメンバーが一人でもいれば、INPUTDELAY中に
		// バトルに移行できると予想されるので、そのための調整を行います。//
		_timeLimit.setTimeDirect(Mathf.Max((SingletonBase<DefineManager>.getInstance().inetBattleDef.freeCharaSelectTimeLimitWhenAllFix - 2.0f), 3.0f));

		// Slots whose received character is INVALID_ID have their name cleared on screen.
		if(_ui != null)
		{
			// 接続していないプレイヤーの表示を見えなくする.
			for(int i = 0; i < _syncDatas.Length && i < 8; ++i)
			{
				InternetReadyScene.SyncData data = _syncDatas[i];
				BattleDef.CONTROL_TYPE ctrlType =
					(data.charaId == CharacterDataManager.CharacterID.INVALID_ID ? BattleDef.CONTROL_TYPE.COM : BattleDef.CONTROL_TYPE.PLAYER);
				if(ctrlType == BattleDef.CONTROL_TYPE.COM)
				{
					_ui.setPlayerNameNone(i);
				}
			}
			// UI.
			_ui.setActiveGotoBattleText(true);
		}

		// 最大RTT時間取得.
		int maxRtt = 0;
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Takes the largest round-trip time over the eight slots; values not above the current
		// maximum, including 0 when none was measured, are skipped. For example, {0, 80, 120, 0,
		// ...} gives 120.
		for(int i = 0; i < 8; ++i)
		{
			int tmpMaxRtt = network.getPlayerMaxRtt(i);

			// 0なのは負荷が高いので値が取れていない.
			if(tmpMaxRtt <= maxRtt )
			{
				continue;
			}
			maxRtt = tmpMaxRtt;
		}
		// The converted delay goes out through onSendInputDelay, but the battle uses the value
		// received into _hostData.
		_sendData.inputDelay = NetworkManager.convStdInetRttToInputDelay(maxRtt);
	}
	/// <summary>
	/// バトルへ.
	/// </summary>
	private FsmSystem.ACTION execGotoBattle(FsmSystem fsm)
	{
		// The same station-count and error checks as in closing are repeated here on every tick.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		if(network.getStationCount() < CREATE_ROOM_STATION_MIN)
		{
			// UI.
			if(_ui != null)
			{
				_ui.setActiveGotoBattleText(false);
			}

			disconnect(DISCONNECT_TYPE.ROOM_DISSOLUTION);
			return FsmSystem.ACTION.END;
		}
		// エラーチェック.
		if(checkErrorWhenGotoBattle(fsm))
		{
			// UI.
			if(_ui != null)
			{
				_ui.setActiveGotoBattleText(false);
			}
			return FsmSystem.ACTION.END;
		}
		// The timer only advances on frames where a game update is allowed.
		if(network.allowGameUpdate() == false)
		{
			return FsmSystem.ACTION.END;
		}

		// 残り時間更新.
		_timeLimit.update();

		// 演出待ち.
		if(_timeLimit.isTimeUp == false)
		{
			return FsmSystem.ACTION.END;
		}

		// シーン切り替えパラメータ.
		GameSceneManager gameSceneMng = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager chaMng = SingletonBase<CharacterDataManager>.getInstance();
		// 前のシーンで保持した値をクリア.
		gameSceneMng.param.resetCharacterParams();
		gameSceneMng.param.multiplayParam.reset();
		gameSceneMng.param.resetItems();
		int playerCount = 0;

		//設定を行います。
		for(int i = 0; i < _syncDatas.Length && i < 8; ++i)
		{
			InternetReadyScene.SyncData data = _syncDatas[i];
			CharacterInfoDataTable.CharacterInfoData charaInfo = chaMng.getCharacterInfo(data.charaId);
			int statusId = 0;
			// Without character info the status id stays 0.
			if(charaInfo != null)
			{
				statusId = charaInfo.normalStatusId;
			}

			// Empty slots get NONE here, while the UI in entryGotoBattle treated them as COM.
			BattleDef.CONTROL_TYPE ctrlType =
				(data.charaId == CharacterDataManager.CharacterID.INVALID_ID ? BattleDef.CONTROL_TYPE.NONE : BattleDef.CONTROL_TYPE.PLAYER);
			gameSceneMng.param.characterParams[i] = new MoveSceneParam.CharacterParam
			{
				controlType	= ctrlType,
				characterId	= data.charaId,
				topKnotId	= data.acceId,
				statusId	= statusId,
			};

			gameSceneMng.param.multiplayParam.playerParams[i] = new MoveSceneParam.MultiplayParam.PlayerParam
			{
				playerName		= _nicknames[i].name,
				playerNameLang	= _nicknames[i].lang,
				winCount		= 0,
			};

			// Only slots with a character count toward playerCount. Empty slots (no control) still
			// get parameters written, with an empty name taken from the nicknames.
			if(ctrlType != BattleDef.CONTROL_TYPE.PLAYER)
			{
				continue;
			}
			playerCount++;
		}
		// For example, three slots with characters give playerCount 3; the NPC count is always set
		// to 0.
		gameSceneMng.param.playerCount = playerCount;
		gameSceneMng.param.npcCount = 0;

		gameSceneMng.param.multiBattleScoreParam.resetPlayerLeagueScores();

		uint[] scores = gameSceneMng.param.multiBattleScoreParam.playerLeagueScores;
		if(scores != null)
		{
			// Copies each slot's received rating, bounded by both array lengths.
			for(int i = 0; i < _syncDatas.Length && i < scores.Length; ++i)
			{
				scores[i] = _syncDatas[i].ratingValue;
			}
		}

		// Uses the seed received through onRecieveRandSeed rather than this station's own pick in
		// _sendData.
		int seed = _hostData.randSeed;

		// バトル用非同期乱数.
		SingletonBase<RandomManager>.getInstance().init(seed);
		// デフォルト値.
		gameSceneMng.param.netBattleParam.inputDelay = _hostData.inputDelay;

		// Reapplies rule and map; setSettingFromRoomInfo picks a random map again on each call.
		setSettingFromRoomInfo();

		fsm.setState(STATE.END_SYNC_GOTO_BATTLE);
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 同期終了してバトルにいけるだけの時間待つ.
	/// </summary>
	private void entryEndSyncGotoBattle(FsmSystem fsm)
	{
		// Waiting time is the all-fix limit minus 3 seconds, but at least 2. For example, a limit
		// of 6 gives 3 s, and a limit of 4 gives 1, which becomes 2 s.
		_tmpTimer = Mathf.Max((SingletonBase<DefineManager>.getInstance().inetBattleDef.freeCharaSelectTimeLimitWhenAllFix - 3.0f), 2.0f);

	}
	/// <summary>
	/// 同期終了してバトルにいけるだけの時間待つ.
	/// </summary>
	private FsmSystem.ACTION execEndSyncGotoBattle(FsmSystem fsm)
	{
		// タイマー.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if(_tmpTimer > 0.0f)
		{
			return FsmSystem.ACTION.END;
		}

		// 送受信コールバックを消してつぎのシーンにいくようにしておく.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Callbacks are removed and sync ended before the scene move, so no packet handler runs
		// against this state afterward.
		network.setSendCBs(null);
		network.setRecieveCBs(null);
		// 同期もとめるのは終了.
		network.endSync();

		gotoBattle();
		// END has no callbacks, so the machine idles while the scene changes.
		fsm.setState(STATE.END);
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 人数待ちのための通信再構築用.
	/// </summary>
	private void entryPreOpenRoomForWaitMembers(FsmSystem fsm)
	{
		// CallBack内でStartSessionが同時に走ることを防ぐため待機を入れることとする.
		_tmpCounter = 1;
	}
	/// <summary>
	/// 人数待ちのための通信再構築用.
	/// </summary>
	private FsmSystem.ACTION execPreOpenRoomForWaitMembers(FsmSystem fsm)
	{
		// Waits while the network is not ready, without touching the counter.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if(network.isReady == false)
		{
			return FsmSystem.ACTION.END;
		}

		_tmpCounter--;
		// With the counter starting at 1, the first ready tick brings it to 0 and moves on; a
		// larger start value would add that many ready ticks.
		if(_tmpCounter > 0)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.OPEN_ROOM_FOR_WAIT_MEMBERS);
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 人数待ちのための通信再構築用.
	/// </summary>
	private void entryOpenRoomForWaitMembers(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Asks the network manager to reopen the session so membership can change.
		network.startOpenSession();
	}
	/// <summary>
	/// 人数待ちのための通信再構築用.
	/// </summary>
	private FsmSystem.ACTION execOpenRoomForWaitMembers(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 開くまで待つ.
		if(network.isOpenSessionSucceed() == false)
		{
			return FsmSystem.ACTION.END;
		}

		if(_ui != null)
		{
			_ui.setGotoBattle(false);
		}

		// Clears the host data fixed in entryCloseRoomForBattle before members are gathered again.
		network.setFixHostDataDisable();

		// メンバー待ちへ行く.
		_fsm.setState(STATE.WAIT_READY_FOR_RESYNC);

		return FsmSystem.ACTION.END;
	}


	/// <summary>
	/// 切断事前ステート実行.
	/// </summary>
	private FsmSystem.ACTION execPreDisconnect(FsmSystem fsm)
	{
		// 種類で場合分け.
		int key = (int)_disconnectType;
		// Maps the stored type to its disconnect state.
		if(DISCONNECT_STATE_TBL.ContainsKey(key))
		{
			fsm.setState((string)DISCONNECT_STATE_TBL[key]);
		}
		else
		{
			// 保険.
			fsm.setState(STATE.DISCONNECT_FOR_TOP);
		}

		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 終了から上位画面開始.
	/// </summary>
	private void entryDisconnectShowConnecting(FsmSystem fsm)
	{
		// UI.
		if(_ui != null)
		{
			// Shows the connecting dialog while the disconnect completes.
			_ui.showConnectDialog();
		}

		// 通信終了命令.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// 非同期で上記終了コールバックは呼ばれる.
		network.disconnect(false);
	}
	/// <summary>
	/// 終了から上位画面.
	/// </summary>
	private FsmSystem.ACTION execDisconnectForTop(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Waits until the network manager reports isStarted.
		if(network.isStarted == false)
		{
			return FsmSystem.ACTION.END;
		}

		// UI.
		if(_ui != null)
		{
			_ui.closeConnectDialog();
		}

		// スタートモード.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.internetReadyStartType = InternetReadyScene.START_TYPE.START;
		// 上位シーンに遷移.
		if(_scene != null)
		{
			// No state change follows here, so this state stays current after calling toTop.
			_scene.toTop();
		}

		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 終了から上位画面開始.
	/// </summary>
	private void entryDisconnect(FsmSystem fsm)
	{
		// 通信終了命令.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// 非同期で上記終了コールバックは呼ばれる.
		network.disconnect(false);
	}
	/// <summary>
	/// 終了からルーム壊滅.
	/// </summary>
	private FsmSystem.ACTION execDisconnectByDissolution(FsmSystem fsm)
	{
		// Holds until isStarted is true before showing the dissolution message.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if(network.isStarted == false)
		{
			return FsmSystem.ACTION.END;
		}

		if(_ui != null)
		{
			_ui.closeSearchingDialog();
			_ui.closeRandomMatchRoomSearch();
			_ui.showRoomDissolutionMsg();
		}

		// Parks the machine until the player acknowledges the message.
		fsm.setState(STATE.WAIT_UI);

		return FsmSystem.ACTION.CONTINUE;
	}
	/// <summary>
	/// 終了から回線失敗.
	/// </summary>
	private FsmSystem.ACTION execDisconnectByFailed(FsmSystem fsm)
	{
		// Holds until isStarted is true before showing the failure notice.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if(network.isStarted == false)
		{
			return FsmSystem.ACTION.END;
		}

		if(_ui != null)
		{
			_ui.closeSearchingDialog();
			_ui.showMissConnectionNotification(null);
		}

		fsm.setState(STATE.WAIT_UI);

		return FsmSystem.ACTION.CONTINUE;
	}
	/// <summary>
	/// 本番へのシーンに入る時にエラーになりうるチェック.
	/// 台数が変化したら通信再構成へ.
	/// </summary>
	private bool checkErrorWhenGotoBattle(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// No error only while still synced and the station count matches the snapshot from
		// entryCloseRoomForBattle.
		if(network.isSync == true && _stationCnt == network.getStationCount())
		{
			return false;
		}

		// Otherwise the room is reopened, and true tells the caller to stop work for this tick.
		fsm.setState(STATE.PRE_OPEN_ROOM_FOR_WAIT_MEMBERS);
		return true;
	}


	/// <summary>
	/// キャラ選択開始.
	/// </summary>
	private void startCharacterSelect()
	{
		int myIndex = -1;
		int hostIndex = -1;
		int stationCnt = 0;
		int playerMax = 0;
		string roomNumber = string.Empty;
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Indices and counts are read fresh from the network manager each time character select
		// starts.
		myIndex = network.getMyIndex();
		hostIndex = network.getHostIndex();
		stationCnt = network.getPlayerCount();
		playerMax = _roomInfo.playerMax;
		roomNumber = _roomInfo.roomId.ToString();

		// The nickname cache is filled for every slot even without a UI, because execGotoBattle
		// reads it when building player parameters.
		for(int i = 0; i < _nicknames.Length; ++i)
		{
			_nicknames[i] = network.getPlayerScreenName(i);
		}

		if(_ui == null)
		{
			return;
		}

		// プレイヤー名.
		for(int i = 0; i < 8; ++i)
		{
			setPlayerNameFromNickname(i);
			setPlayerLeagueName(i);
		}

		_tmpIndexes[0] = myIndex;
		_ui.setLeagueCharacterSelect();
		// Opens the panel with this station's own index, the room's player maximum and the
		// network's player count.
		_ui.showCharacterSelect(_tmpIndexes, playerMax, stationCnt);
		_ui.setHostPlayer(hostIndex);
		_ui.setRoomNumber(roomNumber);
	}


	//=========================================================================
	// 送受信コールバック.
	//=========================================================================
	/// <summary>ステートを送信するためのコールバック.</summary>
	private bool onSendSceneState(int playerIndex, ref byte sceneStateIndex)
	{
		// Each station sends its current inner state index, which the ready checks compare against
		// their own.
		sceneStateIndex = (byte)_fsm.curStateIndex;
		return true;
	}
	/// <summary>キャラデータを送信するためのコールバック.</summary>
	private bool onSendPlayerInfo(int subIndex, ref NetworkManager.PlayerInfo playerInfo)
	{
		// Returns false while the panel or a selection is missing.
		if(_ui == null || _ui.characterSelectPanel == null)
		{
			return false;
		}

		InternetCharacterInfo chaInfo = _ui.characterSelectPanel.getCharacterInfo(subIndex);
		if(chaInfo == null || chaInfo.characterList == null || chaInfo.topKnotList == null)
		{
			return false;
		}
        
		CharacterInfoDataTable.CharacterInfoData characterInfo = chaInfo.characterList.getSelectedCharaInfo();
		TopKnotInfoDataTable.TopKnotInfoData topKnotinfo = chaInfo.topKnotList.getSelectedTopKnotInfo();
		if(characterInfo == null || topKnotinfo == null)
		{
			return false;
		}

		// 0は「レーティングが決まっていない」.
		uint rating = 0;
		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;
		// Without save data the rating sent is 0.
		if(systemData != null)
		{
			rating = systemData.leagueScore;
		}

		// サブインデックス1は最大値を送る.
		if(subIndex == 1)
		{
			// Sub-index 1 always sends uint.MaxValue as its rating.
			rating = uint.MaxValue;
		}

		// まずはランキングと独立で自分の情報を送信.
		playerInfo.characterId.contentType = characterInfo.contentType;
		playerInfo.characterId.characterId = characterInfo.charId;

		playerInfo.topKnotId.contentType = topKnotinfo.contentType;
		playerInfo.topKnotId.topKnotId = topKnotinfo.topKnotId;
		playerInfo.ratingValue = rating;

		// A choice counts as fixed only when confirmed and the panel is not in setting mode.
		playerInfo.isFixed = (chaInfo.isFix && _ui.characterSelectPanel.isSetting == false);
		playerInfo.isGotoNext = _ui.characterSelectPanel.isGoToBattle;
		return true;
	}
	/// <summary>操作権限を送る.</summary>
	private bool onSendCtrlEnable(int subIndex, ref bool isEnable)
	{
		// 基本は子がオフ.
		isEnable = (subIndex == 0);
		return true;
	}
	/// <summary>ランダムシード値を送る.</summary>
	private bool onSendRandSeed(ref int seed)
	{
		// 送信.
		seed = _sendData.randSeed;
		// Sends this station's own seed choice made in entryWaitSync.
		return true;
	}
	/// <summary>インプットディレイを送る.</summary>
	private bool onSendInputDelay(ref byte inputDelay)
	{
		// 送信.
		inputDelay = _sendData.inputDelay;
		return true;
	}
	/// <summary>ステートを受信した.</summary>
	private void onRecieveSceneState(int playerIndex, byte sceneStateIndex)
	{
		// 今はインデックスだけ使っているので数値チェックだけ.
		if(_syncDatas == null || ArrayExtension.isValidIndex(_syncDatas, playerIndex) == false)
		{
			// Indices outside _syncDatas are dropped.
			return;
		}
		_syncDatas[playerIndex].state = sceneStateIndex;
	}
	/// <summary>キャラデータを受信した.</summary>
	private void onRecievePlayerInfo(int playerIndex, NetworkManager.PlayerInfo playerInfo)
	{
		// 数値チェックと違和感を減らすため値の保存.
		if(_syncDatas == null || ArrayExtension.isValidIndex(_syncDatas, playerIndex) == false)
		{
			return;
		}
		// Overwrites the whole per-player record from the packet; the state field is set
		// separately by onRecieveSceneState.
		_syncDatas[playerIndex].charaId = playerInfo.characterId;
		_syncDatas[playerIndex].acceId = playerInfo.topKnotId;
		_syncDatas[playerIndex].isFixed = playerInfo.isFixed;
		_syncDatas[playerIndex].isGotoBattle = playerInfo.isGotoNext;
		_syncDatas[playerIndex].ratingValue = playerInfo.ratingValue;
	}
	/// <summary>ランダムシード値を受信した.</summary>
	private void onRecieveRandSeed(int seed)
	{
		// The last received seed wins; execGotoBattle reads it for the battle random number
		// generator.
		_hostData.randSeed = seed;
	}
	/// <summary>インプットディレイを受信した.</summary>
	private void onRecieveInputDelay(byte inputDelay)
	{
		// The last received delay wins and becomes the battle's input delay.
		_hostData.inputDelay = inputDelay;
	}


	/// <summary>ニックネームからプレイヤー名と言語を指定する.</summary>
	private void setPlayerNameFromNickname(int playerIndex)
	{
		// An index outside the cache leaves the UI unchanged.
		if(ArrayExtension.isValidIndex(_nicknames, playerIndex) == false)
		{
			return;
		}

		NetworkManager.ScreenName screenName = _nicknames[playerIndex];
		if(_ui != null)
		{
			_ui.setPlayerName(playerIndex, screenName.name, screenName.lang);
		}
	}
	/// <summary>
	/// 指定プレイヤーのリーグ名前.
	/// </summary>
	private void setPlayerLeagueName(int playerIndex)
	{
		if(_ui == null)
		{
			return;
		}

		int myIndex = -1;
		int subIndex = -1;
		int stationCount = 1;

		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		myIndex = network.getMyIndex();
		subIndex = network.getSubIndex();
		stationCount = network.getStationCount();


		// The checks run in order: this station shows its own saved score, the sub index and a
		// lone station show an empty label, and others show their received rating only when a
		// character was received; any other slot keeps its current label.
		if(playerIndex == myIndex)
		{
			_ui.setLeagueName(playerIndex, SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.leagueScore);
		}
		else if(playerIndex == subIndex)
		{
			_ui.setLeagueName(playerIndex, string.Empty);
		}
		// 自分しかいないので、ほかのプレイヤーは非表示.
		else if(stationCount == 1)
		{
			_ui.setLeagueName(playerIndex, string.Empty);
		}
		else if(ArrayExtension.isValidIndex(_syncDatas, playerIndex) && _syncDatas[playerIndex].charaId != CharacterDataManager.CharacterID.INVALID_ID)
		{
			_ui.setLeagueName(playerIndex, _syncDatas[playerIndex].ratingValue);
		}
	}

	/// <summary>リセットする.</summary>
	private void resetRecieveData()
	{
		// クリア.
		for(int i = 0; i < _syncDatas.Length; ++i)
		{
			// Sets every slot back to the value from SyncData.create.
			_syncDatas[i] = InternetReadyScene.SyncData.create();
		}
	}

	/// <summary>受信情報をもとにUIを更新する.</summary>
	private void recieveDatasToUI()
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = network.getMyIndex();
		int subIndex = network.getSubIndex();

		for(int i = 0; i < _syncDatas.Length; ++i)
		{
			// This station's own slots are refreshed from local data, not from received data.
			if(i == myIndex || i == subIndex)
			{
				setPlayerNameFromNickname(i);
				setPlayerLeagueName(i);
				continue;
			}

			InternetReadyScene.SyncData data = _syncDatas[i];

			CharacterDataManager.CharacterID charaId = data.charaId;
			CharacterDataManager.TopKnotID acceId = data.acceId;
			// The team is always passed as INVALID.
			TeamInfoTypedef.TEAM_TYPE teamType = TeamInfoTypedef.TEAM_TYPE.INVALID;
			bool isCharaSet = (charaId != CharacterDataManager.CharacterID.INVALID_ID);
			bool isFixed = data.isFixed;

			_ui.setOtherPlayerInfo(i, isCharaSet, charaId, acceId, teamType, isFixed);

			// プレイヤー名.
			if(isCharaSet)
			{
				setPlayerNameFromNickname(i);
				setPlayerLeagueName(i);
			}
			else
			{
				// A slot without a received character gets a blank name tagged EN_US and an empty
				// league label.
				_ui.setPlayerName(i, string.Empty, LocaleManager.LANGUAGE.EN_US);
				_ui.setLeagueName(i, string.Empty);
			}
		}

		// The map shown here comes from _roomInfo, while setSettingFromRoomInfo shows the randomly
		// picked map.
		_ui.setBattleSetting(
			_roomInfo.getRule(),
			_roomInfo.getNetRoomSetting(),
			_roomInfo.getMultiMap());
	}
	/// <summary>バトルへ離脱.</summary>
	private void gotoBattle()
	{
		// Without a scene no move happens.
		if(_scene == null)
		{
			return;
		}

		// GameScene へ.
		_scene.moveScene("InetLeagueBattle");
	}

	/// <summary>roomInfoからセッティング部分への反映.</summary>
	private void setSettingFromRoomInfo()
	{
		// Rule and room setting come from _roomInfo, but the map is chosen at random on each call,
		// so the caller in entryRandomMatch and the one in execGotoBattle can set different maps.
		MoveSceneParam.RuleParam ruleParam = _roomInfo.getRule();
		MoveSceneParam.NetBattleRoomSetting netBattleRoomSetting = _roomInfo.getNetRoomSetting();
		// シーン切り替えパラメータ.
		GameSceneManager gameSceneMng = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneMng.param.ruleParam = ruleParam;
		MultiMapInfoDataTable.MultiMapInfoData mapInfo =
			SingletonBase<MapDataManager>.getInstance().getRandomMultiMapInfo();
		gameSceneMng.param.mapParam.set(mapInfo);
		// The map's own maxPlayer value overrides the multiplay player limit.
		gameSceneMng.param.multiplayParam.maxPlayer = mapInfo.maxPlayer;

		if(_ui != null)
		{
			_ui.setBattleSetting(ruleParam, netBattleRoomSetting, MapDataManager.getMultiMapId(mapInfo));
		}
	}
}
