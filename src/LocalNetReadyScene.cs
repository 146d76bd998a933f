/*
 * Runs the lobby that comes before a local-network battle. It starts the network, creates or
 * searches for a room, waits for members, synchronizes stations, and lets players pick characters
 * and vote. It then hands settings, nicknames, seed and input delay to the battle scene. A main
 * state machine (_fsm) holds the flow, and a sub state machine (_fsmSub) runs the asynchronous
 * room operations (get or set room info, open or close the session); it falls back to "init" when
 * each finishes, and the main states poll for that before moving on. UI callbacks from
 * LocalNetReadyUI change main states, while the network send and receive callbacks registered in
 * entryInit publish this station's choices and collect peers' choices into _syncDatas and
 * _hostData. mainUpdate runs the main machine, then the sub machine, then checks for network
 * errors once entryInitNet has enabled error handling.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;


/// <summary>
/// ローカルネット対戦人数選択シーン
/// </summary>
public class LocalNetReadyScene : SceneBase
{
	//------------------------------------------------------
	// 定数(private)
	//------------------------------------------------------
	/** ダイアログ消えるまでの内部待ち */
	private const float WAIT_INIT_DIALOG_SEC = 0.5f;

	/** シーン移動時に同期とる数 */
	private const int MOVE_SCENE_SYNC_WAIT = 30;

	/// <summary>サーチ試行回数</summary>
	private const int SEARCH_RETRY_COUNT = 3;

	/// <summary>サーチ再挑戦待ち秒数</summary>
	private const float SEARCH_RETRY_WAIT = 7.0f;

	/// <summary>部屋情報の取得間隔[秒]</summary>
	private const float GET_ROOM_INFO_INTERVAL = 10.0f;

	/// <summary>メンバー待ち時間の最低秒数</summary>
	private const float WAIT_MEMBER_TIME_MIN = 3.0f;

	/// <summary>CreateRoom時のStation最低数</summary>
	private const int CREATE_ROOM_STATION_MIN = 2;

	/// <summary>SyncがStartするフレーム数</summary>
	private const int SYNC_START_FRAME = 32;

	/// <summary>StartSync->SyncStartFrame->PreSyncWaitFrame->WaitSub->OpenRoom->Sync</summary>
	private const int PRE_SYNC_WAIT_FRAME = 64;

	/// <summary>ランダムシードの最小値</summary>
	private const int RANDOM_SEED_MIN = 0;

	/// <summary>ランダムシードの最大値</summary>
	private const int RANDOM_SEED_MAX = int.MaxValue;

	/// <summary>前に表示したシーン名</summary>
	private const string PREVIOUS_SCENE = "MainMenu";

	/// <summary>内部から初期化する時のネットの開始方法</summary>
	private static readonly NetworkManager.NET_TYPE[] INIT_NET_TYPES;

	/// <summary>リマッチ時のネットの開始方法</summary>
	private static readonly Hashtable REMATCH_START_TYPES;

	/// <summary>ディスコネクトのステート対応表</summary>
	private static readonly Hashtable DISCONNECT_STATE_TBL;


	//------------------------------------------------------
	// フィールド(private)
	//------------------------------------------------------
	/** スタートメニューのUI */
	[SerializeField] private LocalNetReadyUI _ui = null;

	/** シーンステートシステム */
	private FsmSystem _fsm = new FsmSystem();

	/** サブステートシステム */
	private FsmSystem _fsmSub = new FsmSystem();
	
	/** このシーンでやり取りするデータ */
	private SyncData[] _syncDatas = new SyncData[NetworkManager.PLAYER_NUM];

	/** 部屋側の設定はホスト情報に置き換わっている可能性があるため */
	private HostData _hostData = new HostData();

	/** 部屋側の設定はホストで受信した情報に置き換えるが、ホストは送信開始しないとないため */
	private HostData _sendData = new HostData();

	/** 対戦設定やマップ選択時の情報の反映用の情報 */
	private NetworkManager.RoomGameInfo _roomInfo = new NetworkManager.RoomGameInfo();

	/** メンバーが見つからずタイムアウトした時の離脱理由 */
	private enum DISCONNECT_TYPE {
		/** トップに戻るため */
		FOR_TOP = 0,

		/** ルーム（接続）がいっぱいのため */
		ROOM_MAX,

		/** 一時的な失敗で */
		FIALED,
	}

	/** ネットの開始方法 */
	public enum START_TYPE {
		/// <summary>
		/// entryInitNet casts the stored localNetReadyStartType to int and uses it as an index into
		/// INIT_NET_TYPES. LOCAL (0), LAN (1) and INTERNET (2) start a fresh network of that type.
		/// REMATCH (3) is out of range and takes the rematch path, which rewrites the stored value
		/// back to one of the first three.
		/// </summary>
		LOCAL = 0,
		LAN,
		INTERNET,
		REMATCH,
	}

	/// <summary>ステート名</summary>
	private struct STATE {
		/// <summary>
		/// These names are the keys passed to setState. Registration order in Awake matters:
		/// execPreMoveScene advances with fsm.next(), and PRE_MOVE_SCENE is registered directly
		/// before MOVE_SCENE.
		/// </summary>
		public const string INIT = "init";
		public const string INIT_NET = "initNet";
		public const string LOCAL_TOP = "localTop";
		public const string WAIT_UI = "waitUI";
		public const string WAIT_READY_FOR_OPEN_ROOM = "waitReadyForOpenRoom";
		public const string WAIT_SUB_STATE_FOR_OPEN_ROOM = "waitSubStateForOpenRoom";
		public const string OPEN_ROOM_FOR_REMATCH = "openRoomForRematch";
		public const string SEARCH_ROOM_BY_NAME = "searchRoomByName";
		public const string WAIT_FOR_RESEARCH = "waitForResearch";
		public const string PRE_DISCONNECT = "preDisconnect";
		public const string DISCONNECT_FOR_TOP = "disconnectForTop";
		public const string DISCONNECT_BY_MAX = "disconnectByMax";
		public const string DISCONNECT_BY_FAILED = "disconnectByFailed";
		public const string WAIT_READY = "waitReady";
		public const string WAIT_SUB_FOR_RESYNC = "waitSubForResync";
		public const string WAIT_READY_FOR_RESYNC = "waitReadyForResync";
		public const string WAIT_SUB_STATE_FOR_OPEN_ROOM_BEFORE_WAIT_MEMBERS = "waitSubStateForOpenRoomBeforeWaitMembers";
		public const string OPEN_ROOM_FOR_WAIT_MEMBERS = "openRoomForWaitMembers";
		public const string WAIT_MEMBERS = "waitMembers";
		public const string PRE_START_SYNC = "prStartSync";
		public const string START_SYNC = "startSync";
		public const string WAIT_SYNC = "waitSync";
		public const string PRE_SYNC = "preSync";
		public const string WAIT_SUB_STATE_FOR_OPEN_ROOM_BEFORE_SYNC = "waitSubStateForOpenRoomBeforeSync";
		public const string OPEN_ROOM_FOR_SYNC = "openRoomForSync";
		public const string SYNC = "sync";
		public const string CLOSE_ROOM_FOR_BATTLE = "closeRoomForBattle";
		public const string GOTO_BATTLE = "gotoBattle";
		public const string ERROR = "error";
		public const string ERROR_ROOM_MAX = "errorRoomMax";
		public const string PRE_MOVE_SCENE = "preMoveScene";
		public const string MOVE_SCENE = "moveScene";
		public const string DISP_CONTROLLER = "dispController";
	}

	/// <summary>サブステート名</summary>
	private struct SUB_STATE {
		/// <summary>
		/// "init" is the idle sub state. Each other sub state's exec returns to it when its request
		/// completes, and main states wait on isState(SUB_STATE.INIT) before issuing a new request.
		/// Those exec methods set STATE.INIT, which is the same "init" string.
		/// </summary>
		public const string INIT = "init";
		public const string GET_ROOM_INFO = "getRoomInfo";
		public const string SET_ROOM_INFO = "setRoomInfo";
		public const string OPEN_ROOM = "openRoom";
		public const string CLOSE_ROOM = "closeRoom";
	}
	
	/// <summary>
	/// 同期するデータ
	/// </summary>
	private struct SyncData {
		/// <summary>
		/// Latest character, topKnotId, team and vote flags received for the player at this index,
		/// written by onRecievePlayerInfo.
		/// </summary>
		public NetworkManager.PlayerInfo playerInfo;

		/// <summary>
		/// Main-state index last reported by that player through onRecieveSceneState. execSync
		/// refuses to start while any player's value is below this station's curStateIndex.
		/// </summary>
		public byte state;
		
		/// <summary>
		/// Returns an empty entry (default player info, state 0). It clears all votes in
		/// entryWaitMembers and after each unfinished tally in execSync.
		/// </summary>
		public static SyncData create() {
			return new SyncData() {
				playerInfo = NetworkManager.PlayerInfo.create(),
				state = 0,
			};
		}
	}

	/** ホストが送信する情報 */
	private struct HostData {
		/// <summary>
		/// Seed drawn in entryStartSync. The outgoing copy lives in _sendData; the received copy in
		/// _hostData seeds RandomManager in execGotoBattle.
		/// </summary>
		public int randSeed;
		/// <summary>
		/// Delay derived in execSync from the worst measured RTT and sent through onSendInputDelay;
		/// the received copy becomes netBattleParam.inputDelay.
		/// </summary>
		public byte inputDelay;
	}

	//------------------------------------------------------
	// フィールド(private)
	//------------------------------------------------------
	/** 離脱理由 */
	private DISCONNECT_TYPE _disconnectType;
	/** ネットワーク参加しているプレイヤー人数の最後の確認 */
	private int _playerCnt = 0;
	/** ネットワークのステーション数の最後の確認 */
	private int _stationCnt = 0;
	/** カウンター */
	private int _tmpCounter = 0;
	/** タイマー */
	private float _tmpTimer = 0.0f;
	/** フラグ保存 */
	private bool _tmpFlag = false;
	/** キャラ決定後に投票設定に戻った場合 */
	private bool _isSettingInRoom = false;
	/** エラーハンドリングするか否か */
	private bool _enableErrorHandling = false;
	/** コントローラのコネクト状態 */
	private bool[] _ctrlEnable = new bool[NetworkManager.CTRL_ENABLE_NUM] { true, false, };
	/// <summary>
	/// Screen names per player index, refreshed from the network in startCharacterSelect and copied
	/// into the battle's multiplay parameters in execGotoBattle.
	/// </summary>
	private NetworkManager.ScreenName[] _nicknames = new NetworkManager.ScreenName[NetworkManager.PLAYER_NUM];
    /// <summary>
    /// Scratch array for showCharacterSelect: slot 0 holds this station's main player index and
    /// slot 1 its sub index.
    /// </summary>
    private int[] _tmpIndexes = new int[CommonDefine.CONTROLLER_NUM];
	/** 開始済みかどうか */
	private bool _isInit = false;
	/** 次に表示するシーンの名前（nullやstring.Emptyなら表示しない） */
	private string _nextSceneName = string.Empty;
	/// <summary>
	/// Whether the room session is open. startOpenRoom does nothing while true and startCloseRoom
	/// does nothing while false, so repeated calls are no-ops. It is set true in entryTop and after
	/// a successful open, and false after a successful close and in the rematch branch of
	/// entryInitNet.
	/// </summary>
	private bool _isOpenedSession = true;


	/** 静的テーブルの初期化 */
	static LocalNetReadyScene()
	{
		// Order must match START_TYPE so that LOCAL, LAN and INTERNET index the matching network
		// type.
		INIT_NET_TYPES = new NetworkManager.NET_TYPE[] {
			NetworkManager.NET_TYPE.LOCAL,
			NetworkManager.NET_TYPE.LAN,
			NetworkManager.NET_TYPE.INET,
		};

		// Reverse lookup from the running network type to the START_TYPE that created it. On
		// rematch entryInitNet writes the result back, so a later INIT_NET after leaving the room
		// restarts the same kind of network.
		REMATCH_START_TYPES = new Hashtable();
		REMATCH_START_TYPES.Add((int)INIT_NET_TYPES[2], START_TYPE.INTERNET);
		REMATCH_START_TYPES.Add((int)INIT_NET_TYPES[1], START_TYPE.LAN);
		REMATCH_START_TYPES.Add((int)INIT_NET_TYPES[0], START_TYPE.LOCAL);

		// Maps each DISCONNECT_TYPE to the state execPreDisconnect moves to once the sub machine
		// is idle.
		DISCONNECT_STATE_TBL = new Hashtable();
		DISCONNECT_STATE_TBL.Add((int)DISCONNECT_TYPE.FOR_TOP, STATE.DISCONNECT_FOR_TOP);
		DISCONNECT_STATE_TBL.Add((int)DISCONNECT_TYPE.ROOM_MAX, STATE.DISCONNECT_BY_MAX);
		DISCONNECT_STATE_TBL.Add((int)DISCONNECT_TYPE.FIALED, STATE.DISCONNECT_BY_FAILED);
	}


	#region Callback from UI
	//------------------------------------------------------
	// Callback from UI
	//------------------------------------------------------
	/** トップでキャンセル */
	public void onCancelInTop()
	{
		// Ignored outside LOCAL_TOP, so a late button press during another step cannot leave the
		// scene.
		if (!_fsm.isState(STATE.LOCAL_TOP)) return;

		backToMainMenu();
	}

	/** 部屋作成を選択 */
	public void onSelectCreateRoom()
	{
		if (!_fsm.isState(STATE.LOCAL_TOP)) return;

		if (_ui != null) {
			_ui.showRuleSetting(_isSettingInRoom);
		}
		// WAIT_UI has no entry or exec handler, so the main machine idles until a UI callback or
		// an error moves it.
		_fsm.setState(STATE.WAIT_UI);
	}

	/** 部屋検索を選択 */
	public void onSelectSearchRoom()
	{
		if (!_fsm.isState(STATE.LOCAL_TOP)) return;

		if (_ui != null) {
			_ui.showSoftwareKeyboardDialog(4u);
		}
		_fsm.setState(STATE.WAIT_UI);
	}

	/** ルール設定決定 */
	public void onDecideRuleSetting()
	{
		// Only advances the UI to stage selection; the main state stays unchanged until
		// onDecideStageSelect.
		if (_ui != null) {
			_ui.showStageSelect();
		}
	}

	/** ルール設定キャンセル */
	public void onCancelRuleSetting()
	{
		// True only when the host reopened the settings inside the room through onUtility01.
		// Clearing it first lets startCharacterSelect run instead of returning early.
		if (_isSettingInRoom) {
			_isSettingInRoom = false;
			startCharacterSelect();
		}
		else {
			backToTop();
		}
	}

	/** ステージ選択決定 */
	public void onDecideStageSelect()
	{
		if (_ui != null) {
			_ui.setStageInfos();
		}

		// In-room edit: the host's new rule and map are pushed to the existing room instead of
		// creating a new one.
		if (_isSettingInRoom) {
			_isSettingInRoom = false;

			// 選択解除
			EventSystem eventSystem = EventSystem.current;
			if (eventSystem != null) {
				eventSystem.SetSelectedGameObject(null);
			}

			// ルーム情報を更新
			_fsmSub.setState(SUB_STATE.SET_ROOM_INFO);
			_fsmSub.execute();

			// If the room was already synchronized, going back to WAIT_MEMBERS reruns
			// entryWaitMembers. That clears every player's vote, so the new settings must be
			// accepted again.
			if (_fsm.isState(STATE.SYNC)) {
				if (_ui != null) {
					_ui.showConnectDialog();
				}
				_fsm.setState(STATE.WAIT_MEMBERS);
			}
			else {
				// Otherwise character selection reopens directly; the flag was cleared above, so
				// startCharacterSelect does not bail out.
				startCharacterSelect();
			}
		}
		else {
			// 部屋作成
			getRoomInfoFromSetting(ref _roomInfo);
			NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			network.createStdLocalRoom(ref _roomInfo);

			if (_ui != null) {
				_ui.setBattleSetting(_roomInfo.getRule(), _roomInfo.getNetRoomSetting(), _roomInfo.getMultiMap());
			}
			_fsm.setState(STATE.WAIT_READY);
		}
	}

	/** ステージ選択キャンセル */
	public void onCancelStageSelect()
	{
		if (_ui != null) {
			_ui.showRuleSetting(_isSettingInRoom);
		}
	}

	/** 部屋番号入力決定 */
	public void onDecideInputRoomName()
	{
		if (!_fsm.isState(STATE.WAIT_UI)) return;

		if (_ui != null) {
			_ui.closeSoftwareKeyboardDialog();

			// 未入力なら見つからない扱い
			string roomNumber = _ui.getSearchRoomNumber();
			// An empty room number counts as no room found, so no search is sent and the machine
			// stays in WAIT_UI. Without a UI the search proceeds with room ID 0.
			if (string.IsNullOrEmpty(roomNumber)) {
				_ui.showNoRoomNotification((int)MessageWindow.LOCAL_NET_MESSAGE.NO_ROOM_ERROR);
				_fsm.setState(STATE.WAIT_UI);
				return;
			}
		}

		// 検索開始
		_tmpCounter = SEARCH_RETRY_COUNT;
		_fsm.setState(STATE.SEARCH_ROOM_BY_NAME);
	}

	/** 部屋番号入力キャンセル */
	public void onCancelInputRoomName()
	{
		if (_ui != null) {
			_ui.closeSoftwareKeyboardDialog();
		}
		// Returning to LOCAL_TOP reruns entryTop, which resets the panels.
		_fsm.setState(STATE.LOCAL_TOP);
	}

	/** 検索結果から部屋を選択 */
	public void onDecideSelectRoom(int buttonIndex)
	{
		// Without a UI, the button index is used as the room index unchanged.
		uint roomIndex = (uint)buttonIndex;
		if (_ui != null) {
			roomIndex = _ui.getSearchRoomIndex(buttonIndex);

			// 満員の部屋は選べない
			if (_ui.isFullSelectedRoom((int)roomIndex)) {
				_ui.playInactiveSE();
				return;
			}
			_ui.playSubmitSE();
			_ui.closeSearchRoomResult();
		}

		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Copies the chosen room's info into _roomInfo and applies its rule and map to the local
		// settings. It then joins with the room's player maximum; WAIT_READY waits for the join to
		// become ready.
		network.getFindRoomInfo(roomIndex, ref _roomInfo);
		setSettingFromRoomInfo();
		network.joinSession(roomIndex, _roomInfo.playerMax);
		_fsm.setState(STATE.WAIT_READY);
	}

	/** 検索結果キャンセル */
	public void onCancelSelectRoom()
	{
		backToTop();
	}

	/** 対戦設定の表示・変更 */
	public void onUtility01()
	{
		// Ignored without a UI or while any dialog is open.
		if (_ui == null || _ui.isOpenAnyDialog) return;

		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Host: the button first closes the settings panel if it is shown. Otherwise it reopens
		// rule setting inside the room, with _isSettingInRoom blocking startCharacterSelect until
		// onDecideStageSelect or onCancelRuleSetting clears it.
		if (network.isHost) {
			// 表示中なら閉じるだけ
			if (_ui.isShowBattleSettingPanel()) {
				_ui.setBattleSettingPanelDisplay(false);
				return;
			}

			// ホストは部屋の設定をやり直す
			_isSettingInRoom = true;
			if (_ui.characterSelectPanel != null) {
				_ui.characterSelectPanel.isSetting = true;
			}
			UIUtility.playUISE("SE_sys_cmn_00");

			// The room's current rule, player maximum and map are copied into the scene
			// parameters, so the rule screen opens on the values the room is using.
			GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			gameSceneManager.param.ruleParam = _roomInfo.getRule();
			gameSceneManager.param.multiplayParam.maxPlayer = _roomInfo.playerMax;
			gameSceneManager.param.mapParam.multiMapId = _roomInfo.getMultiMap();
			_ui.showRuleSetting(_isSettingInRoom);
		}
		else {
			// Non-host stations cannot change settings here; they only toggle the settings panel.
			_ui.switchBattleSettingPanelDisplay();
		}
	}

	/** キャラ選択キャンセル */
	public void onCancelCharacterSelect()
	{
		// With a UI, leaving asks for confirmation and onDecideExitRoom performs it; without one,
		// the scene disconnects straight away.
		if (_ui != null) {
			if (_ui.isOpenAnyDialog) return;
			_ui.showExitRoomDialog();
		}
		else {
			_disconnectType = DISCONNECT_TYPE.FOR_TOP;
			_fsm.setState(STATE.PRE_DISCONNECT);
		}
	}

	/** 退室決定 */
	public void onDecideExitRoom()
	{
		if (_ui != null) {
			_ui.closeExitRoomDialog(true);
		}
		// FOR_TOP leads through PRE_DISCONNECT to DISCONNECT_FOR_TOP, which waits for the network
		// to come back and then reruns INIT.
		_disconnectType = DISCONNECT_TYPE.FOR_TOP;
		_fsm.setState(STATE.PRE_DISCONNECT);
	}

	/** 退室キャンセル */
	public void onCancelExitRoom()
	{
		if (_ui != null) {
			_ui.closeExitRoomDialog(false);
		}
	}

	/** 退室メッセージ決定 */
	public void onDecideExitRoomMessage()
	{
		if (_ui != null) {
			_ui.closeExitRoomMessage();
		}
		// Reached after onDisconnectByOS showed its message. Restarting from INIT_NET brings the
		// network back up before the top menu is shown.
		_fsm.setState(STATE.INIT_NET);
	}
	#endregion Callback from UI


	/** 
	 * 初期化
	 */
	void Awake()
	{
		// ステートの登録
		_fsm.init(new IFsmState[] {
			// 初期化
			new FsmState(STATE.INIT,             entryInit,             execInit,           null),
			new FsmState(STATE.INIT_NET,         entryInitNet,          execInitNet,        null),
			new FsmState(STATE.LOCAL_TOP,        entryTop,              null,               null),

			// 入力待ち
			new FsmState(STATE.WAIT_UI,          null,                  null,               null),

			// トップ再設定→開始
			new FsmState(STATE.WAIT_READY_FOR_OPEN_ROOM,       null, execWaitReadyForOpenRoom,       null),
			new FsmState(STATE.WAIT_SUB_STATE_FOR_OPEN_ROOM,   null, execWaitSubStateForOpenRoom,    null),
			new FsmState(STATE.OPEN_ROOM_FOR_REMATCH,  entryOpenRoomForRematch, execOpenRoomForRematch, null),
			new FsmState(STATE.SEARCH_ROOM_BY_NAME,        entrySearchRoomByName,                  execSearchRoomByName,                null),
			new FsmState(STATE.WAIT_FOR_RESEARCH,        entryWaitForResearch,                  execWaitForResearch,                null),

			// 通信終了
			new FsmState(STATE.PRE_DISCONNECT,   null,                  execPreDisconnect,  null),
			new FsmState(STATE.DISCONNECT_FOR_TOP,   entryDisconnectShowConnecting,              execDisconnectForTop,  null),
			new FsmState(STATE.DISCONNECT_BY_MAX,   entryDisconnect,              execDisconnectByMax,  null),
			new FsmState(STATE.DISCONNECT_BY_FAILED,   entryDisconnect,              execDisconnectByFailed,  null),

			// 投票待ち
			new FsmState(STATE.WAIT_READY,       entryWaitReady,        execWaitReady,      null),

			// やり直し
			new FsmState(STATE.WAIT_SUB_FOR_RESYNC, null, execWaitSubForResync, null),
			new FsmState(STATE.WAIT_READY_FOR_RESYNC, entryWaitReadyForResync, execWaitReadyForResync, null),

			// メンバー待ち
			new FsmState(STATE.WAIT_SUB_STATE_FOR_OPEN_ROOM_BEFORE_WAIT_MEMBERS,   null, execWaitSubStateForOpenRoomBeforeWaitMembers,    null),
			new FsmState(STATE.OPEN_ROOM_FOR_WAIT_MEMBERS,  entryOpenRoomForWaitMembers, execOpenRoomForWaitMembers, null),
			new FsmState(STATE.WAIT_MEMBERS,     entryWaitMembers,      execWaitMembers,    null),

			// 開始同期待ち
			new FsmState(STATE.PRE_START_SYNC,   entryPreStartSync,     execPreStartSync,   null),
			new FsmState(STATE.START_SYNC,       entryStartSync,        execStartSync,      null),

			// 同期待ち
			new FsmState(STATE.WAIT_SYNC,        null,                  execWaitSync,       null),
			new FsmState(STATE.PRE_SYNC,        null,                  execPreSync,       null),

			// キャラ決定後の同期込み
			new FsmState(STATE.WAIT_SUB_STATE_FOR_OPEN_ROOM_BEFORE_SYNC, null, execWaitSubStateForOpenRoomBeforeSync, null),
			new FsmState(STATE.OPEN_ROOM_FOR_SYNC,                       entryOpenRoomForSync, execOpenRoomForSync, null),
			new FsmState(STATE.SYNC,             entrySync,             execSync,           null),

			// 戦い開始
			new FsmState(STATE.CLOSE_ROOM_FOR_BATTLE, entryCloseRoomForBattle, execCloseRoomForBattle,           null),
			new FsmState(STATE.GOTO_BATTLE,      entryGotoBattle,       execGotoBattle,     null),

			// エラーハンドリング
			new FsmState(STATE.ERROR,            entryError,            execError,          null),
			new FsmState(STATE.ERROR_ROOM_MAX,             null,                  execErrorRoomMax,             null),

			// シーン移動待ち
			new FsmState(STATE.PRE_MOVE_SCENE,   entryPreMoveScene,     execPreMoveScene,   null),
			new FsmState(STATE.MOVE_SCENE,       entryMoveScene,        null,               null),

			// おすすめコントローラ表示
			new FsmState(STATE.DISP_CONTROLLER,     entryDispController,        execDispController,    exitDispController),
		});

		// サブステートの登録
		_fsmSub.init(new IFsmState[] {
			// 初期化
			new FsmState(SUB_STATE.INIT,     null,                        null,                  null),
			new FsmState(SUB_STATE.GET_ROOM_INFO,  entryGetRoomInfo,    execGetRoomInfo,        null),
			new FsmState(SUB_STATE.SET_ROOM_INFO,  entrySetRoomInfo,    execSetRoomInfo,        null),
			new FsmState(SUB_STATE.OPEN_ROOM,  entryOpenRoom,    execOpenRoom,        null),
			new FsmState(SUB_STATE.CLOSE_ROOM,  entryCloseRoom,    execCloseRoom,        null),
		});
	}
	

	/**
	 * 更新
	 */
	protected override void mainUpdate()
	{
		base.mainUpdate();

		// 各ステートの実行権が許可されている場合のみ更新する
		_fsm.execute();
		// The main machine runs before the sub machine, so a sub state that a main exec sets in
		// this frame is also executed in this frame.
		_fsmSub.execute();

		// 内部エラー処理が無効か、処理してる最中または渡した後は、ここで終わる
		if (!_enableErrorHandling || _fsm.isState(STATE.ERROR) || _fsm.isState(STATE.ERROR_ROOM_MAX) || _fsm.isState(STATE.MOVE_SCENE)) return;
		
		// 内部エラー発生チェック
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Error polling is skipped until entryInitNet sets _enableErrorHandling. It is also
		// skipped while in ERROR, ERROR_ROOM_MAX or MOVE_SCENE, so an error already being handled
		// does not restart ERROR every frame.
		if (network.isError) {
			_fsm.setState(STATE.ERROR);
		}
	}



	/**
	 * 開放時
	 */
	protected override void mainDestroy()
	{
		// ネットワーク終了
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Detaches the OS disconnect hook and the send and receive callbacks, so the network
		// manager no longer holds delegates into this destroyed scene.
		if (network != null) {
			// コールバック登録
			network.setOnDisconnectByOS(null);
			network.setSendCBs(null);
			network.setRecieveCBs(null);
		}

		base.mainDestroy();
	}


	#region Fsm
	//--------------------
	// シーンステート
	//--------------------
	/** コンテンツの読み込みと情報のリセット */
	private void entryInit(FsmSystem fsm)
	{
		// マネージャ取得
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// Setup runs only on the first entry. Later returns to INIT, from DISCONNECT_FOR_TOP or
		// DISP_CONTROLLER, skip straight to the connect dialog and timer below.
		if (!_isInit) {
            // BGMを再生する
            SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM("BGM_sys_mainmenu_01", 0.5f);

			// 変数初期化
			_previousScene = PREVIOUS_SCENE;
			
			// UI初期化
			if (_ui != null) {
				_ui.init(this, EquipmentInfoTypedef.TYPE.GEM, gameSceneManager.param.ruleParam.getEquipmentItemPoint());
			}
			
			// コールバック登録
			NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// Outgoing callbacks read this scene's state index, UI selection, controller flags,
			// seed and input delay. Incoming ones store peers' data in _syncDatas and the host's
			// seed and delay in _hostData.
			network.setSendCBs(
				new NetworkManager.SendCBs()
				{
					sceneState			= onSendSceneState,
					playerInfo			= onSendPlayerInfo,
					ctrlEnable			= onSendCtrlEnable,
					randSeed			= onSendRandSeed,
					inputDelay			= onSendInputDelay,
				}
			);
			network.setRecieveCBs(
				new NetworkManager.RecieveCBs()
				{
					sceneState			= onRecieveSceneState,
					playerInfo			= onRecievePlayerInfo,
					randSeed			= onRecieveRandSeed,
					inputDelay			= onRecieveInputDelay,
				}
			);
			// onDisconnectByOS shows the exit message and parks the main machine in WAIT_UI.
			network.setOnDisconnectByOS(onDisconnectByOS);

            // OSの終了受け取りの有効化
            network.setOSHookInfo(
				new NetworkManager.OSHookInfo()
                {
                    timing  = NetworkManager.OSHookInfo.TIMING.SYNC,
                    process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT,
				}
			);
			
			// 開始
			_isInit = true;

			// オープン
            gameSceneManager.open(
				SceneTransition.TransitionType.SAME_CLOSE,
				WAIT_INIT_DIALOG_SEC,
				false	// スリープ解除しない
            );

			// おすすめコントローラ画面
			if (!gameSceneManager.param.recommendController.isOpenLocal) {
                // 遷移して終了
                fsm.setState(STATE.DISP_CONTROLLER);
                // Returning skips the connect dialog. exitDispController marks the screen as seen,
                // and execDispController comes back to INIT, where the setup above is skipped.
                return;
			}
		}

		// 接続中表示
		if (_ui != null) {
			_ui.showConnectDialog();
		}

		// 内部初期化待ちカウンタ
		_tmpTimer = WAIT_INIT_DIALOG_SEC;
	}


	/** 内部初期化待ち+データロード */
	private FsmSystem.ACTION execInit(FsmSystem fsm)
	{
		// Counts down WAIT_INIT_DIALOG_SEC (0.5 s, about 30 frames at 60 fps) before checking the
		// network and content.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0.0f) return FsmSystem.ACTION.END;
		_tmpTimer = 0.0f;

		// 切れたら戻る
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// While the network reports disconnected, or characters are still loading, this state
		// keeps waiting on later frames.
		if (network.isDisconnect) return FsmSystem.ACTION.END;

		// キャラクタロード待ち
		ContentManager content = SingletonBaseWithGameObject<ContentManager>.getInstance();
		if (content.isLoadingCharacter) return FsmSystem.ACTION.END;

        // 初期化のために通信処理開始
        fsm.setState(STATE.INIT_NET);
		return FsmSystem.ACTION.END;
	}


	/** 通信開始 */
	private void entryInitNet(FsmSystem fsm)
	{
		_enableErrorHandling = true;

		// モード取得
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// For example, LAN is stored as 1 and selects NET_TYPE.LAN; REMATCH is 3 and fails the
		// range check below.
		int modeIndex = (int)gameSceneManager.param.localNetReadyStartType;

        // 内部から初期化
        NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        if (INIT_NET_TYPES.isValidIndex(modeIndex)) {
			// 開始
			NetworkManager.NET_TYPE netType = INIT_NET_TYPES[modeIndex];
            network.start(new NetworkManager.StartParam() {
				netType = netType,
				readyType = NetworkManager.READY_TYPE.SYNC,
				meshType = NetworkManager.MESH_TYPE.FULL,
			});

            // マップ情報の復元
            gameSceneManager.param.mapParam = gameSceneManager.param.networkMapParam;
            // A fresh start ends here; execInitNet waits for isStarted before showing the top
            // menu.
            return;
        }

		// リマッチ
		int networkTypeNum = (int)network.netType;
		if (REMATCH_START_TYPES.ContainsKey(networkTypeNum)) {
			gameSceneManager.param.localNetReadyStartType = ((START_TYPE)REMATCH_START_TYPES[networkTypeNum]);
		}
		else {
			Debug.AssertFormat(false, "Invalid Network Type(NetType={0}).", networkTypeNum);
		}

		// 設定を取得
		getRoomInfoFromSetting(ref _roomInfo);
		_roomInfo.roomId = network.getTmpRoomId();

		// 切断端末のコントローラのコネクト状態を引き継ぐ
		for (int i=0; i<_ctrlEnable.Length; ++i) {
			// Controller enable flags are carried over from the previous session instead of the
			// default { true, false }.
			_ctrlEnable[i] = network.isTmpCtrlEnable(i);
		}

		// 受け取り開始がない場合は送信開始し始める
		if (!network.isStarting && !network.isStarted) {
			fsm.setState(STATE.WAIT_READY_FOR_OPEN_ROOM);
		}

		// ホストは既に開始した扱い
		_isOpenedSession = false;
	}

	/** 通信開始待ち */
	private FsmSystem.ACTION execInitNet(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!network.isStarted) return FsmSystem.ACTION.END;

		// UI更新
		if (_ui != null) {
			_ui.closeConnectDialog();
		}

        // トップに戻る
        fsm.setState(STATE.LOCAL_TOP);
		return FsmSystem.ACTION.END;
	}


	/** トップ */
	private void entryTop(FsmSystem fsm)
	{
		// UI更新
		if (_ui != null) {
			_ui.toTopPanel();
			_ui.resetCharacterSelectPanel();
		}

		// キャラ決定後投票設定に来た場合か
		_isSettingInRoom = false;

		// セッションオープン済み
		_isOpenedSession = true;
	}

	/** リマッチ時の準備待ち */
	private FsmSystem.ACTION execWaitReadyForOpenRoom(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!network.isReady) return FsmSystem.ACTION.END;
		// A host that is still alone (fewer than CREATE_ROOM_STATION_MIN, that is two, stations)
		// reopens the room so others can join. Otherwise members are already present and the flow
		// goes straight to WAIT_MEMBERS.
		if (network.isHost && network.getStationCount() < CREATE_ROOM_STATION_MIN) {
			fsm.setState(STATE.WAIT_SUB_STATE_FOR_OPEN_ROOM);
			return FsmSystem.ACTION.END;
		}

		_ui.closeConnectDialog();
		_ui.showWaitMemberDialog();
		fsm.setState(STATE.WAIT_MEMBERS);

		return FsmSystem.ACTION.END;
	}

	/** サブステート終了待ち */
	private FsmSystem.ACTION execWaitSubStateForOpenRoom(FsmSystem fsm)
	{
		// startOpenRoom does nothing while the sub machine is busy, so this state waits for it to
		// go idle first.
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		fsm.setState(STATE.OPEN_ROOM_FOR_REMATCH);
		return FsmSystem.ACTION.END;
	}

	/** 部屋を開く */
	private void entryOpenRoomForRematch(FsmSystem fsm)
	{
		startOpenRoom();
	}

	/** 部屋を開くのを待つ */
	private FsmSystem.ACTION execOpenRoomForRematch(FsmSystem fsm) {
		// The sub machine is idle again once the open finished, or at once if the open was skipped
		// because the session was already open.
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		network.setFixHostDataDisable();

		fsm.setState(STATE.WAIT_READY);
		return FsmSystem.ACTION.END;
	}


	/** 検索開始 */
	private void entrySearchRoomByName(FsmSystem fsm)
	{
		// パスワードは今回はいれない
		uint roomId = 0;

		// UI更新
		if (_ui != null) {
			// 検索名入力
			string roomNumber = _ui.getSearchRoomNumber();
			// Non-numeric input leaves roomId at 0. For example, "12a" fails TryParse, while
			// "1234" searches for 1234.
			uint result;
			if (uint.TryParse(roomNumber, out result)) {
				roomId = result;
			}

			_ui.showSearchingDialog();
		}

		// リクエスト開始
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		network.searchStdLocal(
			roomId,			// パスワード
			4
		);
	}

	/** 検索待ち */
	private FsmSystem.ACTION execSearchRoomByName(FsmSystem fsm)
	{
		// 検索待ち
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Exactly one match is joined without showing a list. Several matches fill the result list
		// and wait for onDecideSelectRoom. No match goes to the retry wait.
		if (!network.isSearched) return FsmSystem.ACTION.END;

		// 1部屋だけならそのまま参加
		uint roomNum = network.getSessionCount();
		if (roomNum == 1) {
			_ui.closeSearchingDialog();
			network.getFindRoomInfo(0, ref _roomInfo);
			setSettingFromRoomInfo();
			network.joinSession(0, _roomInfo.playerMax);
			fsm.setState(STATE.WAIT_READY);
		}
		else if (roomNum > 0) {

			// ルーム一覧に表示
			_ui.closeSearchingDialog();
			_ui.setSearchRoomCount((int)roomNum);

			NetworkManager.RoomGameInfo roomInfo = new NetworkManager.RoomGameInfo();
			for (uint i=0; i<roomNum; ++i) {
				// Rooms whose info cannot be read are skipped and get no row data.
				if (!network.getFindRoomInfo(i, ref roomInfo)) continue;
				_ui.setSearchRoomInfo((int)i, roomInfo.name, (LocaleManager.LANGUAGE)roomInfo.lang, roomInfo.playerMax, roomInfo.playerCount, 0, -1);
			}
			_ui.showSearchRoomResult();
			fsm.setState(STATE.WAIT_UI);
		}
		else {
			// 0で再挑戦待ち
			fsm.setState(STATE.WAIT_FOR_RESEARCH);
		}

		return FsmSystem.ACTION.CONTINUE;
	}

	/** 検索待ち */
	private void entryWaitForResearch(FsmSystem fsm)
	{
		// Each retry waits SEARCH_RETRY_WAIT (7 s) before searching again.
		_tmpTimer = SEARCH_RETRY_WAIT;
	}

	/** 検索待ち */
	private FsmSystem.ACTION execWaitForResearch(FsmSystem fsm)
	{
		// 試行回数終了
		if (_tmpCounter <= 0) {
			// With _tmpCounter starting at 3, the search runs four times with three 7-second waits
			// between them (3→2→1→0). The fourth empty result lands here with the counter at 0 and
			// shows the search-failed notice.
			_ui.closeSearchingDialog();
			_ui.showNoRoomNotification((int)MessageWindow.LOCAL_NET_MESSAGE.SEARCH_ROOM_FAILED);
			fsm.setState(STATE.WAIT_UI);
			return FsmSystem.ACTION.CONTINUE;
		}

		// 時間待ち
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0.0f) return FsmSystem.ACTION.END;
		// The counter drops only after the wait completes, so it counts retries actually
		// performed.
		_tmpCounter--;

		// 再挑戦
		fsm.setState(STATE.SEARCH_ROOM_BY_NAME);
		return FsmSystem.ACTION.END;
	}


	/** 切断前のサブステート終了待ち */
	private FsmSystem.ACTION execPreDisconnect(FsmSystem fsm)
	{
		// 終了待ち
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		// ネット終止
		int disconnectType = (int)_disconnectType;
		// Disconnecting starts only once the sub machine is idle, so an open, close or room-info
		// request is not cut off. The reason then picks the disconnect state; an unknown value
		// asserts and falls back to DISCONNECT_FOR_TOP.
		if (DISCONNECT_STATE_TBL.ContainsKey(disconnectType)) {
			fsm.setState((string)DISCONNECT_STATE_TBL[disconnectType]);
		}
		else {
			Debug.AssertFormat(false, "Invalid Disconnect Type({0}).", disconnectType);
			// トップに戻る
			fsm.setState(STATE.DISCONNECT_FOR_TOP);
		}

		return FsmSystem.ACTION.END;
	}
	/** 接続中表示して切断 */
	private void entryDisconnectShowConnecting(FsmSystem fsm)
	{
		if (_ui != null) {
			// Unlike entryDisconnect, this variant keeps the connect dialog up until
			// execDisconnectForTop closes it.
			_ui.showConnectDialog();
		}

		// ネット終止
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		network.disconnect(false);
	}

	/** 切断待ち（トップへ） */
	private FsmSystem.ACTION execDisconnectForTop(FsmSystem fsm)
	{
		// 終了待ち
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// The disconnect is treated as finished when the network reports started again. INIT then
		// reruns without its one-time setup and leads back through INIT_NET.
		if (!network.isStarted) return FsmSystem.ACTION.END;

		// UI更新
		if (_ui != null) {
			_ui.closeConnectDialog();
		}

		// 最初に戻る
		fsm.setState(STATE.INIT);
		return FsmSystem.ACTION.END;
	}


	/** 切断 */
	private void entryDisconnect(FsmSystem fsm)
	{
		// ネット終止
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		network.disconnect(false);
	}

	/** 切断待ち（満員） */
	private FsmSystem.ACTION execDisconnectByMax(FsmSystem fsm)
	{
		// 終了待ち
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Full room: once the network is back, the searching dialog is replaced by the no-room
		// notice and input returns to WAIT_UI.
		if (!network.isStarted) return FsmSystem.ACTION.END;

		// UI更新
		if (_ui != null) {
			_ui.closeSearchingDialog();
			_ui.showNoRoomNotification((int)MessageWindow.LOCAL_NET_MESSAGE.NO_ROOM_ERROR);
		}

		// とじた後戻る
		fsm.setState(STATE.WAIT_UI);
		return FsmSystem.ACTION.CONTINUE;
	}

	/** 切断待ち（失敗） */
	private FsmSystem.ACTION execDisconnectByFailed(FsmSystem fsm)
	{
		// 終了待ち
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Connection failure: same wait, then a generic connection-failure notice with no close
		// callback.
		if (!network.isStarted) return FsmSystem.ACTION.END;

		// UI更新
		if (_ui != null) {
			_ui.closeSearchingDialog();
			_ui.showMissConnectionNotification(null);
		}

		// とじた後戻る
		fsm.setState(STATE.WAIT_UI);
		return FsmSystem.ACTION.CONTINUE;
	}

	//--------------------
	// トップへ
	//--------------------
	/** 準備待ち開始 */
	private void entryWaitReady(FsmSystem fsm)
	{
		if (_ui != null) {
			NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// Two or more stations mean others are already in the room, so the wait-for-members
			// dialog replaces the connect dialog.
			if (network.getStationCount() >= CREATE_ROOM_STATION_MIN) {
				_ui.closeConnectDialog();
				_ui.showWaitMemberDialog();
			}
			else {
				_ui.showConnectDialog();
			}
		}
	}

	/** 準備待ち */
	private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Ready means the create or join completed; member counting continues in WAIT_MEMBERS.
		if (!network.isReady) return FsmSystem.ACTION.END;

		fsm.setState(STATE.WAIT_MEMBERS);

		return FsmSystem.ACTION.END;
	}

	//--------------------
	// やり直し
	//--------------------
	private FsmSystem.ACTION execWaitSubForResync(FsmSystem fsm)
	{
		// Resync waits for any pending room request before ending the sync.
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		fsm.setState(STATE.WAIT_READY_FOR_RESYNC);
		return FsmSystem.ACTION.END;
	}

	/** 同期やり直し開始 */
	private void entryWaitReadyForResync(FsmSystem fsm)
	{
		// 同期やり直し
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Ends the current sync; execWaitReadyForResync then waits for the network to report
		// ready.
		network.endSync();
	}
	
	/** 同期やり直しの準備待ち */
	private FsmSystem.ACTION execWaitReadyForResync(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!network.isReady) return FsmSystem.ACTION.END;

		// ホストのみ
		if (network.isHost && _fsmSub.isState(SUB_STATE.INIT)) {
			// The host republishes its room settings after a resync. This is set before the
			// station check, so the open-room wait states reached below wait for it.
			_fsmSub.setState(SUB_STATE.SET_ROOM_INFO);
		}

		// 人数不足の場合
		if (network.getStationCount() < CREATE_ROOM_STATION_MIN) {
			// Fewer than two stations: reopen the room, then wait for members. Otherwise, wait for
			// members with the room as it is.
			fsm.setState(STATE.WAIT_SUB_STATE_FOR_OPEN_ROOM_BEFORE_WAIT_MEMBERS);
		}
		else {
			fsm.setState(STATE.WAIT_MEMBERS);
		}

		return FsmSystem.ACTION.END;
	}


	/** サブステート終了待ち */
	private FsmSystem.ACTION execWaitSubStateForOpenRoomBeforeWaitMembers(FsmSystem fsm)
	{
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		fsm.setState(STATE.OPEN_ROOM_FOR_WAIT_MEMBERS);
		return FsmSystem.ACTION.END;
	}

	/** 部屋を開く */
	private void entryOpenRoomForWaitMembers(FsmSystem fsm)
	{
		startOpenRoom();
	}

	/** 部屋を開くのを待つ */
	private FsmSystem.ACTION execOpenRoomForWaitMembers(FsmSystem fsm) {
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		fsm.setState(STATE.WAIT_MEMBERS);
		return FsmSystem.ACTION.END;
	}

	/** メンバー待ち開始 */
	private void entryWaitMembers(FsmSystem fsm)
	{
		// ※エラー後にウェイトメンバーに戻ることを想定してデータ初期化
		for (int i=0; i<_syncDatas.Length; ++i) {
			// Votes from before an error or resync are cleared, so stale fixed flags cannot start
			// a battle.
			_syncDatas[i] = SyncData.create();
		}
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// A lone host gets character selection at once, with the waiting dialogs closed, while
		// others are still missing.
		if (network.isHost && network.getStationCount() < CREATE_ROOM_STATION_MIN) {
			if (_ui != null) {
				_ui.closeConnectDialog();
				_ui.closeWaitMemberDialog();
				_ui.closeExitRoomDialog(false);
			}
			startCharacterSelect();
		}

		// 数記憶
		_playerCnt = network.getPlayerCount();
	}

	/**
	 * 開始最低人数がそろうのを待つ
	 */
	private FsmSystem.ACTION execWaitMembers(FsmSystem fsm)
	{
		// イベント待ちサブステートの場合
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		// ネット参加しているプレイヤーの数で判定
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// A change in player count since the last check makes the host reopen character selection,
		// so the slot list matches.
		int playerCnt = network.getPlayerCount();
		// 参加者が変更されたら再度キャラ決定する
		if (network.isHost && _playerCnt != playerCnt) {
			startCharacterSelect();
			_playerCnt = playerCnt;
		}

		// 開始最低人数
		if (network.getStationCount() < CREATE_ROOM_STATION_MIN) return FsmSystem.ACTION.END;
		// Two stations are enough to begin synchronizing.
		fsm.setState(STATE.PRE_START_SYNC);
		return FsmSystem.ACTION.CONTINUE;
	}

	/**
	 * 投票確定（キャラ未確定）待ち
	 */
	private void entryPreStartSync(FsmSystem fsm)
	{
		// ※停止したら認識されないので最初を待つ
		_tmpTimer = WAIT_MEMBER_TIME_MIN;
	}

	/** 同期開始前の時間待ち */
	private FsmSystem.ACTION execPreStartSync(FsmSystem fsm)
	{
		// For WAIT_MEMBER_TIME_MIN (3 s), the host keeps tracking joins before synchronization
		// starts.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// ネット参加しているプレイヤーの数で判定
		int playerCnt = network.getPlayerCount();
		// 参加者が変更されたら再度キャラ決定する
		if (network.isHost && _playerCnt != playerCnt) {
			startCharacterSelect();

			_playerCnt = playerCnt;
		}

		// 時間待ち
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0.0f) return FsmSystem.ACTION.END;

		fsm.setState(STATE.START_SYNC);
		return FsmSystem.ACTION.END;
	}

	//--------------------
	// 同期待ち
	//--------------------
	/**
	 * 同期開始
	 */
	private void entryStartSync(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// UnityEngine.Random.Range with int bounds excludes the maximum, so the seed lies between
		// 0 and int.MaxValue - 1.
		_sendData.randSeed = Random.Range(RANDOM_SEED_MIN, RANDOM_SEED_MAX);
		// Counts captured here are the baseline that WAIT_SYNC and PRE_SYNC compare against to
		// detect a leave or join.
		_playerCnt = network.getPlayerCount();
		_stationCnt = network.getStationCount();

		// 開始
		network.startSyncInReady(2);
	}


	/**
	 * 同期待ちへ
	 */
	private FsmSystem.ACTION execStartSync(FsmSystem fsm)
	{
		// Moves on at once; the sync started in the entry is polled in WAIT_SYNC.
		fsm.setState(STATE.WAIT_SYNC);
		return FsmSystem.ACTION.END;
	}


	/**
	 * 同期待ち
	 */
	private FsmSystem.ACTION execWaitSync(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 準備状態に戻った（開始できない条件になった場合）
		if (network.isReady) {
			// Falling back to ready means the sync could not proceed, so the flow restarts through
			// WAIT_SUB_FOR_RESYNC.
			fsm.setState(STATE.WAIT_SUB_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}

		// 途中で切られたらやり直し
		int stationCnt = network.getStationCount();
		// Any change in station count since entryStartSync restarts the sync.
		if (stationCnt != _stationCnt) {
			fsm.setState(STATE.WAIT_SUB_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}

		// ネット参加しているプレイやの数で判定
		int playerCnt = network.getPlayerCount();
		// 参加者が変更されたら再度キャラ決定する
		if (network.isHost && _playerCnt != playerCnt) {
			startCharacterSelect();
			_playerCnt = playerCnt;
		}

		// 開始済みでなければ同期開始までは待つ
		if (network.getFrameCount() <= SYNC_START_FRAME) return FsmSystem.ACTION.END;

		// 同期できたことチェック
		if (network.getMyIndex() == -1
		&&	network.getSubIndex() == -1) {
			// Past SYNC_START_FRAME (32) frames, a station that got neither a main nor a sub
			// player index found no free slot. It leaves with the full-room notice.
			_disconnectType = DISCONNECT_TYPE.ROOM_MAX;
			fsm.setState(STATE.PRE_DISCONNECT);
			return FsmSystem.ACTION.CONTINUE;
		}

		// キャラ決定後やり直しで再度存在する投票を中止しないようにする
		fsm.setState(STATE.PRE_SYNC);
		return FsmSystem.ACTION.END;
	}

	/**
	 * キャラ決定の猶予待ち
	 */
	private FsmSystem.ACTION execPreSync(FsmSystem fsm)
	{
		// Repeats WAIT_SYNC's checks while the frame count climbs from past 32 to past
		// PRE_SYNC_WAIT_FRAME (64). That gives about 32 more frames before the room is reopened
		// and character selection begins.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 準備状態に戻った（開始できない条件になった場合）
		if (network.isReady) {
			fsm.setState(STATE.WAIT_SUB_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}

		// 途中で切られたらやり直し
		int stationCnt = network.getStationCount();
		if (stationCnt != _stationCnt) {
			fsm.setState(STATE.WAIT_SUB_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}

		// ネット参加しているプレイやの数で判定
		int playerCnt = network.getPlayerCount();
		// 参加者が変更されたら再度キャラ決定する
		if (network.isHost && _playerCnt != playerCnt) {
			startCharacterSelect();
			_playerCnt = playerCnt;
		}

		// キャラ決定の猶予時間
		if (network.getFrameCount() <= PRE_SYNC_WAIT_FRAME) return FsmSystem.ACTION.END;

		// サブ待ち（OpenRoomのもの）
		fsm.setState(STATE.WAIT_SUB_STATE_FOR_OPEN_ROOM_BEFORE_SYNC);
		return FsmSystem.ACTION.END;
	}


	/** サブステート終了待ち */
	private FsmSystem.ACTION execWaitSubStateForOpenRoomBeforeSync(FsmSystem fsm)
	{
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		fsm.setState(STATE.OPEN_ROOM_FOR_SYNC);
		return FsmSystem.ACTION.END;
	}

	/** 部屋を開く */
	private void entryOpenRoomForSync(FsmSystem fsm)
	{
		startOpenRoom();
	}

	/** 部屋を開くのを待つ */
	private FsmSystem.ACTION execOpenRoomForSync(FsmSystem fsm) {
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		fsm.setState(STATE.SYNC);
		return FsmSystem.ACTION.END;
	}

	//--------------------
	// 同期済み
	//--------------------
	/**
	 * 同期済み開始
	 */
	private void entrySync(FsmSystem fsm)
	{
		if (_ui != null) {
			_ui.closeConnectDialog();
			_ui.closeWaitMemberDialog();
			_ui.closeExitRoomDialog(false);
		}

		// キャラ決定
		startCharacterSelect();

		// 定期的に部屋情報取得
		_tmpTimer = GET_ROOM_INFO_INTERVAL;

		// エラー判定用のreset
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Max RTT records are cleared when the synchronized phase begins, so the input delay
		// computed in execSync is measured from this point.
		network.clearAllMaxRtt();
	}

	/** 同期済み */
	private FsmSystem.ACTION execSync(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// Losing sync sends the flow back through resync.
		if (!network.isSync) {
			fsm.setState(STATE.WAIT_SUB_FOR_RESYNC);
			return FsmSystem.ACTION.END;
		}

		// 途中から来たクライアントの待ち
		if (!network.isHost && _fsmSub.isState(SUB_STATE.INIT)) {
			// 部屋情報に定期取得リクエスト
			_tmpTimer -= Time.deltaTime;
			// Non-host stations request the room info every GET_ROOM_INFO_INTERVAL (10 s) while
			// the sub machine is idle, picking up host setting changes. This timer uses
			// Time.deltaTime, unlike the others, which use TimeAdapter.
			if (_tmpTimer <= 0.0f) {
				_fsmSub.setState(SUB_STATE.GET_ROOM_INFO);
				_tmpTimer = GET_ROOM_INFO_INTERVAL;
			}
		}

		// ネット参加しているプレイヤーの数で判定
		int playerCnt = network.getPlayerCount();
		// 参加者が変更されたら再度キャラ決定する
		if (_playerCnt != playerCnt) {
			// Unlike the waiting states, every station here, host or not, reopens character
			// selection when the player count changes.
			startCharacterSelect();
			_playerCnt = playerCnt;
		}

		// 受け取ったIndexを元にUIに転送
		if (!network.allowGameUpdate()) return FsmSystem.ACTION.END;
		// Received data is shown, and the tally below runs, only on frames where allowGameUpdate
		// permits it.
		recieveDatasToUI();

		// 全員の状態がFixになったらスタート
		FixedArraySByte8 playerIndices = network.getPlayerIndices();
		// Tally: each valid player index adds one, but a single player whose reported state index
		// is below ours, or who has not fixed, resets the count to 0. Example: indices 0 and 1 are
		// both fixed and at our state, and player 1 pressed go, so the count is 2 and gotoNext is
		// true. If player 1 were unfixed, the count would be 0.
		int fixedPlayerCnt = 0;
		bool gotoNext = false;
		for (int i=0; i<playerIndices.Length; ++i) {
			sbyte playerIndex = playerIndices[i];
			// Negative or out-of-range entries in the index list are skipped.
			if (!ArrayExtension.isValidIndex(_syncDatas, playerIndex)) continue;
			fixedPlayerCnt++;
 
			// 遷移先が投票が先の場合はNG
			SyncData syncData = _syncDatas[playerIndex];
			if (syncData.state < _fsm.curStateIndex || !syncData.playerInfo.isFixed) {
				fixedPlayerCnt = 0;
				break;
			}

            // いずれかが戦いに行くと宣言した場合、戦いに行く
            if (syncData.playerInfo.isGotoNext) {
                // Once everyone has fixed, one player asking to go is enough.
                gotoNext = true;
            }
		}

		// 一人以上かどうか
		bool isAllFixed = fixedPlayerCnt > 1;

		// 全員投票完了を伝える
		if (_ui != null)
		{
			// The count must exceed 1, so a single fixed player never counts as all fixed.
			_ui.setAllFix(isAllFixed);
		}

        // 全員投票済み && OKが１人以上の場合
		if ( isAllFixed && gotoNext ) {

			// 送信データの取得のうち自分の投票時点のものは信頼できないので変更する
			int mostBadRtt = 0;
			// Takes the largest per-player max RTT (for example, 30, 80 and 50 give 80) and
			// converts it to an input delay stored in _sendData for onSendInputDelay. Values at or
			// below 0 leave the maximum at 0.
			for (int i=0; i<NetworkManager.PLAYER_NUM; ++i) {
				int maxRtt = network.getPlayerMaxRtt(i);
				if (maxRtt <= mostBadRtt) continue;

				mostBadRtt = maxRtt;
			}
			_sendData.inputDelay = NetworkManager.convStdLocalRttToInputDelay(mostBadRtt);

			// RoomIDの修正
			fsm.setState(STATE.CLOSE_ROOM_FOR_BATTLE);
			return FsmSystem.ACTION.CONTINUE;
		}
		else {
			// 投票をクリアしておく
			for (int i = 0; i<_syncDatas.Length; ++i) {
				// Votes are wiped after each unsuccessful tally, so the next tally counts only
				// data received after this frame.
				_syncDatas[i] = SyncData.create();
			}
		}

		return FsmSystem.ACTION.END;
	}
	
	//--------------------
	// 戦い開始
	//--------------------
	/**
	 * RoomID修正処理+Roomクローズ
	 */
	private void entryCloseRoomForBattle(FsmSystem fsm) {
		// UI更新
		if (_ui != null) {
			_ui.setGotoBattle(true);
		}
		
		// HostDataの更新
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Fixes the host data with the controller enable flags and room ID before the session is
		// closed for the battle.
		network.fixHostData(_ctrlEnable, _roomInfo.roomId);

		// 部屋をクローズ
		startCloseRoom();
	}

	private FsmSystem.ACTION execCloseRoomForBattle(FsmSystem fsm)
	{
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		fsm.setState(STATE.GOTO_BATTLE);
		return FsmSystem.ACTION.END;
	}

	/** 戦い開始 */
	private void entryGotoBattle(FsmSystem fsm)
	{
		// シーン移動時の同期のためのカウンタ
		_tmpCounter = MOVE_SCENE_SYNC_WAIT;

		// サブステート終了している場合も処理する
		if (_fsmSub.isState(SUB_STATE.INIT)) {
			// The room info is fetched once more, so non-host stations apply the final rule and
			// map. If a sub request is already running, it is left to finish instead.
			_fsmSub.setState(SUB_STATE.GET_ROOM_INFO);
			_fsmSub.execute();
		}
	}

	/** 戦い開始待ち */
	private FsmSystem.ACTION execGotoBattle(FsmSystem fsm)
	{
		// 同期確立後にしか実行されない
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// The 30-frame MOVE_SCENE_SYNC_WAIT countdown advances only on frames where
		// allowGameUpdate is true, and the room-info fetch must also be done.
		if (!network.allowGameUpdate()) return FsmSystem.ACTION.END;
		
		// シーン移動時の同期のためのウェイト
		_tmpCounter--;
		if (_tmpCounter > 0) return FsmSystem.ACTION.END;
		_tmpCounter = 0;

		// ルーム取得待ち
		if (!_fsmSub.isState(SUB_STATE.INIT)) return FsmSystem.ACTION.END;

		// コールバック登録を削除、理由は使い回しに備えて
		network.setSendCBs(null);
		// Send and receive callbacks are set to null before the battle parameters are built from
		// _syncDatas. The seed and input delay applied further down come from _hostData, the
		// values received from the host.
		network.setRecieveCBs(null);
		
		// ネット通信で受け取った文字列を使うのでコードとしては次に行かない
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager charMgr = SingletonBase<CharacterDataManager>.getInstance();

		// 戦闘設定引き継ぎ
		gameSceneManager.param.playerCount = _playerCnt;
		// No NPCs are added; empty slots become COM through the character ID check below.
		gameSceneManager.param.npcCount = 0;

		// キャラクターパラメータ初期化
		gameSceneManager.param.resetCharacterParams();

		// マルチプレイパラメータ初期化
		gameSceneManager.param.multiplayParam.reset();

		// アイテムを消しておく
		gameSceneManager.param.resetItems();

		// 各プレイヤーのニックネーム設定
		for (int i = 0; i < _syncDatas.Length && i < NetworkManager.PLAYER_NUM; i++) {
			// A player whose character ID is INVALID_ID is set to COM control. A missing character
			// info entry leaves statusId at 0.
			SyncData data = _syncDatas[i];
			CharacterInfoDataTable.CharacterInfoData charInfo = charMgr.getCharacterInfo(data.playerInfo.characterId);

			// ステータス
			int statusId = 0;
			if (charInfo != null) {
				statusId = charInfo.normalStatusId;
			}

			BattleDef.CONTROL_TYPE controlType = (data.playerInfo.characterId==CharacterDataManager.CharacterID.INVALID_ID) ? BattleDef.CONTROL_TYPE.COM : BattleDef.CONTROL_TYPE.PLAYER;

			// キャラデータ参照
			gameSceneManager.param.characterParams[i] = new MoveSceneParam.CharacterParam() {
				controlType			= controlType,
				characterId			= data.playerInfo.characterId,
				topKnotId			= data.playerInfo.topKnotId,
				statusId			= statusId,
			};

			// マルチプレイパラメータ参照
			gameSceneManager.param.multiplayParam.playerParams[i] = new MoveSceneParam.MultiplayParam.PlayerParam() {
				playerName = _nicknames[i].name,
				playerNameLang = _nicknames[i].lang,
				winCount = 0,	// とりあえず取得できない
				team = (int)data.playerInfo.stdTeamType,
			};
		}

		// ホスト情報の上書き設定
		setSettingFromRoomInfo();

		// 乱数初期情報
		SingletonBase<RandomManager>.getInstance().init(_hostData.randSeed);

		// 入力遅延
		gameSceneManager.param.netBattleParam.inputDelay = _hostData.inputDelay;

		// ネットモードを終了
		network.endSync();

		// 実際に戦う
		gotoBattle();

		// シーンきりかえ
		fsm.setState(STATE.PRE_MOVE_SCENE);
		return FsmSystem.ACTION.END;
	}
	
	//--------------------
	// エラーハンドリング
	//--------------------
	/**
	 * エラー表示
	 */
	private void entryError(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// showErrorApplet reports which error was shown, or NONE.
		NetworkManager.ERROR_TYPE errorType = network.showErrorApplet();

		// 表示されたか
		if (errorType != NetworkManager.ERROR_TYPE.NONE && _ui != null) {
			// 表示されたのが検索時のルーム最大の場合
			if (errorType == NetworkManager.ERROR_TYPE.ROOM_MAX) {
				// A full room reported during search gets its own recovery state.
				fsm.setState(STATE.ERROR_ROOM_MAX);
			}
			else {
				// 失敗したらUIにメッセージとっておいて
				setTmpFlagFalse();
				// The flag stays false until the notification closes and calls setTmpFlagTrue,
				// which execError waits for. When nothing was shown, the flag is set at once.
				_ui.showMissConnectionNotification(setTmpFlagTrue);
			}
		}
		else {
			// 見つからない場合は即終了
			setTmpFlagTrue();
		}

		// エラーレポートされたら処理完了
		network.startErrorHandling();
	}

	/**
	 * エラー後の処理
	 */
	private FsmSystem.ACTION execError(FsmSystem fsm)
	{
		// 閉じた後じゃないと実行しない
		if (!isTmpFlagTrue()) return FsmSystem.ACTION.END;

		// After the notice closes, a still-active error parks in WAIT_UI. A network that is
		// neither started nor initialized keeps this state waiting. Otherwise the network is ended
		// and the scene returns to the main menu.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// パーティションオープン中で再接続が生きてれば待つ
		if (network.isError) {
			// メニューに戻る→最初を待つ
			fsm.setState(STATE.WAIT_UI);
			return FsmSystem.ACTION.END;
		}

		// 破棄された場合既に終わっている
		if (!network.isStarted && !network.isInit) {
			return FsmSystem.ACTION.END;
		}

		backToMainMenu();
		return FsmSystem.ACTION.END;
	}

	/**
	 * ルーム満員エラー後の処理
	 */
	private FsmSystem.ACTION execErrorRoomMax(FsmSystem fsm)
	{
		// パーティションオープン中で再接続が生きてれば待つ
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Same checks as execError without waiting for a dialog. Once the error has cleared and
		// the network is up, the no-room notice is shown and input returns to WAIT_UI.
		if (network.isError) {
			// メニューに戻る→最初を待つ
			fsm.setState(STATE.WAIT_UI);
			return FsmSystem.ACTION.END;
		}

		// 破棄された場合既に終わっている
		if (!network.isStarted && !network.isInit) {
			return FsmSystem.ACTION.END;
		}

		// UI更新
		if (_ui != null) {
			_ui.closeSearchingDialog();
			_ui.showNoRoomNotification((int)MessageWindow.LOCAL_NET_MESSAGE.NO_ROOM_ERROR);
		}

		// とじた後戻る
		fsm.setState(STATE.WAIT_UI);
		return FsmSystem.ACTION.END;
	}
	
	//--------------------
	// シーン移動待ち
	//--------------------
	/** フェード開始 */
	private void entryPreMoveScene(FsmSystem fsm)
	{
		// フェード開始
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Starts a 0.5 s fade and disables EventSystem input for the transition.
		gameSceneManager.close(SceneTransition.TransitionType.FADE, 0.5f, false);


		// 入力を止める
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
	}

	/** フェード待ち */
	private FsmSystem.ACTION execPreMoveScene(FsmSystem fsm)
	{
		// 閉じるまで待つ
		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade) return FsmSystem.ACTION.END;

		// キャラモデル戻す
		if(_ui!=null && _ui.characterSelectPanel!=null)_ui.characterSelectPanel.returnCharacterModel();

		// next() moves to MOVE_SCENE, registered right after PRE_MOVE_SCENE, once the fade ends
		// and the character model is returned.
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	/** シーン移動 */
	private void entryMoveScene(FsmSystem fsm)
	{
		// PRE_MOVE_SCENE is reached through backToMainMenu or gotoBattle, which set the name; an
		// empty name leaves the scene in place. Clearing the name afterwards keeps a later entry
		// from moving twice.
		if (string.IsNullOrEmpty(_nextSceneName)) return;

		// シーン移動
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene(_nextSceneName, SceneTransition.TransitionType.FADE);

		// 次シーン移動の情報リセット
		_nextSceneName = string.Empty;
	}

	//--------------------
	// おすすめコントローラ選択ステート
	//--------------------
	/**
	 * ダイアログを開く
	 */
	private void entryDispController(FsmSystem fsm)
	{
		if (_ui != null) {
			_ui.openControllerDialog();
		}
	}

	/**
	 * 入力待ち
	 */
	private FsmSystem.ACTION execDispController(FsmSystem fsm)
	{
		// まだ開ききってない時
		if ((_ui == null) || (!_ui.isOpenIdleControllerDialog())) {
			// Input is ignored until the dialog is fully open and idle. Any input reported by
			// isInputAny(0) then returns to INIT.
			return FsmSystem.ACTION.END;
		}

		// 入力判定
		if (UIUtility.isInputAny(0)) {
			_ui.playSubmitSE();
			fsm.setState(STATE.INIT);
		}
		return FsmSystem.ACTION.END;
	}

	/**
	 * ダイアログを閉じる
	 */
	private void exitDispController(FsmSystem fsm)
	{
		// 次からは開かない
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.recommendController.isOpenLocal = true;

		// 入力をとまらなくする
		EventSystem eventSystem = EventSystem.current;
		// The recommend-controller screen has just been marked as seen, so later INIT entries skip
		// it; EventSystem input is re-enabled here.
		UIUtility.setInputActive(eventSystem, true);

		// ダイアログ閉じる
		if (_ui != null) {
			_ui.closeControllerDialog();
		}
	}


	//--------------------
	// 部屋情報取得ステート
	//--------------------
	/** 取得リクエスト */
	private void entryGetRoomInfo(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		network.requestRoomInfo();
	}

	/** 取得待ち */
	private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 管理情報取得
		if (!network.isEndRequestRoomInfo()) return FsmSystem.ACTION.END;

		// ホストなら反映しない
		if (!network.isHost) {
			// Non-host stations adopt the room's rule and map; the host keeps its own settings and
			// only completes the request.
			network.getRoomInfo(ref _roomInfo);
			setSettingFromRoomInfo();
		}

		// Returns the sub machine to idle; STATE.INIT and SUB_STATE.INIT are both "init".
		fsm.setState(STATE.INIT);
		return FsmSystem.ACTION.END;
	}

	//--------------------
	// 部屋情報設定ステート
	//--------------------
	/** 更新リクエスト */
	private void entrySetRoomInfo(FsmSystem fsm)
	{
		// 今の設定を取得
		getRoomInfoFromSetting(ref _roomInfo);

		// ルーム情報を更新
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Pushes the settings rebuilt just above to the room; execSetRoomInfo waits for
		// isEndUpdateRoomInfo.
		network.updateRoomInfo(_roomInfo);
	}

	/** 更新待ち */
	private FsmSystem.ACTION execSetRoomInfo(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 更新成功を待つ
		if (!network.isEndUpdateRoomInfo()) return FsmSystem.ACTION.END;

		// 処理終了
		fsm.setState(STATE.INIT);
		return FsmSystem.ACTION.END;
	}

	//--------------------
	// 部屋情報オープンステート
	//--------------------
	/** オープン開始 */
	private void entryOpenRoom(FsmSystem fsm)
	{
		// パーティションを開く
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		network.startOpenSession();
	}

	/** オープン待ち */
	private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!network.isOpenSessionSucceed()) return FsmSystem.ACTION.END;

		// After a successful open, host-data fixing is disabled and the session is marked open, so
		// startOpenRoom becomes a no-op until the next close.
		network.setFixHostDataDisable();

		// セッションオープン済みに状態変更
		_isOpenedSession = true;

		// 処理終了
		fsm.setState(STATE.INIT);
		return FsmSystem.ACTION.END;
	}

	//--------------------
	// 部屋情報クローズステート
	//--------------------
	/** クローズ開始 */
	private void entryCloseRoom(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		network.startCloseSession();
	}

	/** クローズ待ち */
	private FsmSystem.ACTION execCloseRoom(FsmSystem fsm)
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// After a successful close, the session is marked closed, so startCloseRoom becomes a
		// no-op until the next open.
		if (!network.isCloseSessionSucceed()) return FsmSystem.ACTION.END;

		// セッションクローズに状態変更
		_isOpenedSession = false;

		// 処理終了
		fsm.setState(STATE.INIT);
		return FsmSystem.ACTION.END;
	}
	#endregion Fsm
	
	#region Private Methods
	//------------------------------------------------------
	// Private Methods
	//------------------------------------------------------
	/** 部屋を開く */
	private void startOpenRoom()
	{
		// オープン済みで
		if (_isOpenedSession) return;

		// サブステート終了している場合も処理する
		if (!_fsmSub.isState(SUB_STATE.INIT)) return;
		// Runs only when the session is closed and the sub machine is idle. In any other case the
		// callers' wait states see the sub machine idle, or wait for it, and move on without
		// opening.
		_fsmSub.setState(SUB_STATE.OPEN_ROOM);
		_fsmSub.execute();
	}

	/** 部屋を閉じる */
	private void startCloseRoom()
	{
		// クローズ済みで
		if (!_isOpenedSession) return;
		
		// サブステート終了している場合も処理する
		if (!_fsmSub.isState(SUB_STATE.INIT)) return;
		// Closes only an open session while the sub machine is idle; otherwise
		// execCloseRoomForBattle proceeds as soon as the sub machine is idle.
		_fsmSub.setState(SUB_STATE.CLOSE_ROOM);
		_fsmSub.execute();
	}

	/** 今の設定から部屋情報を作る */
	private void getRoomInfoFromSetting(ref NetworkManager.RoomGameInfo dst) {
		// Builds a room description from the scene parameters: the account nickname as name, the
		// current language, the player maximum from the selected map's data, the station maximum,
		// the rule and the map.
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// マップデータ取得
		MapDataManager.MultiMapID multiMapId = sceneManager.param.mapParam.multiMapId;
		MapDataManager dataMgr = SingletonBase<MapDataManager>.getInstance();
		MultiMapInfoDataTable.MultiMapInfoData multiMapData = dataMgr.getMultiMapInfo(multiMapId);

		LocaleManager.LANGUAGE lang = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());

		dst.name = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname();
		dst.lang = (byte)lang;
		// Left at 0 here; the count comes from the room data read during a search.
		dst.playerCount = 0; // 検索で取得する方針に
		dst.playerMax = multiMapData.maxPlayer;
		dst.stationMax = (byte)NetworkManager.STATION_NUM;
		
		MoveSceneParam.RuleParam ruleParam = sceneManager.param.ruleParam;
		dst.setRule(ruleParam);


		dst.setMultiMap(multiMapId);
	}


	/** 部屋情報を設定に反映 */
	private void setSettingFromRoomInfo()
	{
		// ルール設定・マップIDを更新
		MoveSceneParam.RuleParam ruleParam = _roomInfo.getRule();
		// Reverse of getRoomInfoFromSetting: the room's rule and map overwrite the scene
		// parameters, the map data sets the map parameters and player maximum, and the UI settings
		// panel is refreshed.
		MapDataManager.MultiMapID multiMapId = _roomInfo.getMultiMap();
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		sceneManager.param.ruleParam = ruleParam;

		// マップデータ取得
		MapDataManager dataMgr = SingletonBase<MapDataManager>.getInstance();
		MultiMapInfoDataTable.MultiMapInfoData multiMapData = dataMgr.getMultiMapInfo(multiMapId);
		// マップパラメータ更新
		sceneManager.param.mapParam.set(multiMapData);
		sceneManager.param.multiplayParam.maxPlayer = multiMapData.maxPlayer;

		if (_ui != null) {
			_ui.setBattleSetting(ruleParam, _roomInfo.getNetRoomSetting(), multiMapId);
		}
	}
	

	/** ニックネームをUIに反映 */
	private void setPlayerNameFromNickname(int playerIndex) {
		// Out-of-range player indices are ignored.
		if (!_nicknames.isValidIndex(playerIndex)) return;
		NetworkManager.ScreenName screenName = _nicknames[playerIndex];
		
		// 表記更新
		if (_ui != null) {
			_ui.setPlayerName(playerIndex, screenName.name, screenName.lang);
		}
	}
	

	/** キャラ選択開始 */
	private void startCharacterSelect()
	{
		// 閉じるまで設定されない
		if (_isSettingInRoom) return;
		
		// 受け取ったIndexを元にキャラ選択を開始
		int myIndex = -1;
		int subIndex = -1;
		int hostIndex = -1;
		int playerCnt = 0;
		int maxPlayer = 0;
		string roomNumber = string.Empty;
		
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// Indices come from the network at call time, and the room number shown is the ID held in
		// _roomInfo. The whole method returns early while _isSettingInRoom is set, and is called
		// again when onDecideStageSelect or onCancelRuleSetting clears it.
		myIndex = network.getMyIndex();
		subIndex = network.getSubIndex();
		hostIndex = network.getHostIndex();
		playerCnt = network.getPlayerCount();
		maxPlayer = _roomInfo.playerMax;
		roomNumber = _roomInfo.roomId.ToString();

		// 各プレイヤーのニックネーム取得
		for (int i = 0; i < _nicknames.Length; i++) {
			// Nicknames are refreshed before the UI check, so execGotoBattle has them even without
			// a UI.
			_nicknames[i] = network.getPlayerScreenName(i);
		}


		// UIがなければ何もしない
		if (_ui == null) return;

		// ニックネーム設定
		for (int i = 0; i < NetworkManager.PLAYER_NUM; i++) {
			setPlayerNameFromNickname(i);
		}
		
		_tmpIndexes[0] = myIndex;
		_tmpIndexes[1] = subIndex;
		_ui.showCharacterSelect(_tmpIndexes, maxPlayer, playerCnt);

		// ホストである旨も伝える
		_ui.setHostPlayer(hostIndex);
        
		// ルーム番号を設定
		_ui.setRoomNumber(roomNumber);
	}


	/** 受け取ったデータをUIに反映 */
	private void recieveDatasToUI()
	{
		// 受け取ったデータを元にUI更新
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = network.getMyIndex();
		int subIndex = network.getSubIndex();

		for (int i = 0; i < _syncDatas.Length; i++) {
			// 自分のデータは本家から　また、キャラ選択の時点でここは呼ばれず常に名前だけ設定するので
			// たまたま相手のキャラが「選択中」や「選択時点情報」の時にのみ反映される
			if (i == myIndex || i == subIndex) {
				// This station's own slots get only their names; their character data is not taken
				// from _syncDatas.
				setPlayerNameFromNickname(i);
			}
			else {
				SyncData playerSendData = _syncDatas[i];
				CharacterDataManager.CharacterID charId = playerSendData.playerInfo.characterId;
				CharacterDataManager.TopKnotID topKnotId = playerSendData.playerInfo.topKnotId;
				TeamInfoTypedef.TEAM_TYPE team = playerSendData.playerInfo.stdTeamType;
				// A valid character ID marks the slot as chosen for display. The vote flag isFixed
				// is passed separately as isSelected, and the name is blanked while no character
				// is set.
				bool isFix = (charId != CharacterDataManager.CharacterID.INVALID_ID);
				bool isSelected = playerSendData.playerInfo.isFixed;
				
				// Index→キャラID（ローカルプレイシナリオの対戦用選択画面という体）
				_ui.setOtherPlayerInfo(i, isFix, charId, topKnotId, team, isSelected);
				
				// ニックネームは別途反映
				if (isFix) {
					setPlayerNameFromNickname(i);
				}
				else {
					_ui.setPlayerName(i, string.Empty, LocaleManager.LANGUAGE.EN_US);
				}
			}
		}
		
        // 対戦システム表示を更新
        _ui.setBattleSetting(_roomInfo.getRule(), _roomInfo.getNetRoomSetting(), _roomInfo.getMultiMap());
	}


	/** トップに戻る */
	private void backToTop()
	{
		// UIのInput戻し
		if (_ui != null) {
			_ui.toTopPanel();
		}

		// 入力戻す
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Resets the network's search state before returning to LOCAL_TOP, whose entry resets the
		// UI panels.
		network.searchedToStarted();

		_fsm.setState(STATE.LOCAL_TOP);
	}

	/** メインメニューに戻る */
	private void backToMainMenu()
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Ends the network before the fade; PRE_MOVE_SCENE then leads to loading PREVIOUS_SCENE.
		network.end();

		_nextSceneName = PREVIOUS_SCENE;
		_fsm.setState(STATE.PRE_MOVE_SCENE);
	}

	/** 戦闘へ */
	private void gotoBattle()
	{
		// Battle scene name; execGotoBattle sets PRE_MOVE_SCENE again right after this call.
		_nextSceneName = "LocalNetBattle";
		_fsm.setState(STATE.PRE_MOVE_SCENE);
	}


	//--------------------
	// tmpFlag
	//--------------------
	private void setTmpFlagTrue()
	{
		// _tmpFlag is the handshake between entryError and execError; this setter is also passed
		// to the UI as the notification close callback.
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
	#endregion Private Methods


	#region Callback from Network
	//------------------------------------------------------
	// Callback from Network
	//------------------------------------------------------
	/** シーンステート送信 */
	private bool onSendSceneState(int playerIndex, ref byte sceneStateIndex) {
		// Peers compare this index against their own curStateIndex in execSync.
		sceneStateIndex = (byte)_fsm.curStateIndex;
		return true;
	}
	/** プレイヤー情報送信 */
	private bool onSendPlayerInfo(int subIndex, ref NetworkManager.PlayerInfo playerInfo) {
		// インスタンスがなければ何もできない
		if (_ui == null || _ui.characterSelectPanel == null) return false;

		// キャラリスト＆股間情報リスト＆チームリストをMIXして取得
		LocalNetCharacterInfo localNetCharInfo = _ui.characterSelectPanel.getCharacterInfo(subIndex);
		// Returns false when the panel, its lists or a selection are missing, leaving playerInfo
		// untouched.
		if (localNetCharInfo == null || localNetCharInfo.characterList == null || localNetCharInfo.topKnotList == null || localNetCharInfo.teamController == null) return false;
		CharacterInfoDataTable.CharacterInfoData charInfo = localNetCharInfo.characterList.getSelectedCharaInfo();
		TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = localNetCharInfo.topKnotList.getSelectedTopKnotInfo();
		int teamId = localNetCharInfo.getSelectedTeamId();

		// 無効な値
		if (charInfo == null || topKnotInfo == null) return false;

		playerInfo.characterId.contentType = charInfo.contentType;
		playerInfo.characterId.characterId = charInfo.charId;
		playerInfo.topKnotId.contentType = topKnotInfo.contentType;
		playerInfo.topKnotId.topKnotId = topKnotInfo.topKnotId;
		playerInfo.stdTeamType = (TeamInfoTypedef.TEAM_TYPE)teamId;
		// ストーリーの対戦から流用した時の対策で、決定キャラセレを通ってないのにキャラIDが入ってる場合があるのでここでもcharは設定しておく
		playerInfo.isFixed = localNetCharInfo.isFix && !_ui.characterSelectPanel.isSetting && !_fsmSub.isState(SUB_STATE.SET_ROOM_INFO);
		playerInfo.isGotoNext = _ui.characterSelectPanel.isGoToBattle;

		return true;
	}
	/** コントローラ有効状態送信 */
	private bool onSendCtrlEnable(int subIndex, ref bool isEnable) {
		// Sub index 0 is reported enabled without further checks.
		if (subIndex==0) {
			isEnable = true;
			return true;
		}

		if (!_ctrlEnable.isValidIndex(subIndex)) return false;
		bool tmpIsEnable = _ctrlEnable[subIndex];

		InputAdapter input = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		// A connected, enabled controller is dropped when the room is full and the network does
		// not list it as this station's, for example with playerMax 4 and _playerCnt 4. A
		// connected, disabled one is enabled by any UI input while the character panel exists. A
		// disconnected controller is disabled.
		if (input.isConnected(subIndex)) {
			// 人数が満員＆自分が送信フラグ持ってない場合には拒否
			if (tmpIsEnable) {
				// 誰も使用してないか判定
				NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				if (_playerCnt >= _roomInfo.playerMax && !network.isMyCtrlEnable(subIndex)) {
					_ctrlEnable[subIndex] = false;
				}
			}
			// コントローラにキーを入れたら許可
			else if (input.getEvent(subIndex, InputAdapter.EVENT.UI_ANY)) {
				if (_ui != null) {
					LocalNetCharacterSelectPanel charSelectPanel = _ui.characterSelectPanel;
					// ステーション設定画面では入力拒否→戦闘に戻ったとき戦闘に突入するので事前に入力しておける
					if (charSelectPanel != null) {
						_ctrlEnable[subIndex] = true;
					}
				}
			}
		}
		else {
			// 不正なので開触らない
			if (tmpIsEnable) {
				_ctrlEnable[subIndex] = false;
			}
		}

		isEnable = _ctrlEnable[subIndex];
		return true;
	}

	/** 乱数シード送信 */
	private bool onSendRandSeed(ref int seed) {
		// Reports the seed drawn in entryStartSync; the input delay below is the one computed in
		// execSync.
		seed = _sendData.randSeed;
		return true;
	}
	/** 入力遅延送信 */
	private bool onSendInputDelay(ref byte inputDelay) {
		inputDelay = _sendData.inputDelay;
		return true;
	}

	
	/** シーンステート受信 */
	private void onRecieveSceneState(int playerIndex, byte sceneStateIndex) {
		// Indices outside _syncDatas are ignored.
		if (_syncDatas == null || !_syncDatas.isValidIndex(playerIndex)) return;
		_syncDatas[playerIndex].state = sceneStateIndex;
	}
	/** プレイヤー情報受信 */
	private void onRecievePlayerInfo(int playerIndex, NetworkManager.PlayerInfo playerInfo) {
		if (_syncDatas == null || !_syncDatas.isValidIndex(playerIndex)) return;
		// Fields are copied one by one into the stored entry; its state field is left as is, since
		// it arrives through onRecieveSceneState.
		_syncDatas[playerIndex].playerInfo.characterId = playerInfo.characterId;
		_syncDatas[playerIndex].playerInfo.topKnotId = playerInfo.topKnotId;
		_syncDatas[playerIndex].playerInfo.stdTeamType = playerInfo.stdTeamType;
		_syncDatas[playerIndex].playerInfo.isFixed = playerInfo.isFixed;
		_syncDatas[playerIndex].playerInfo.isGotoNext = playerInfo.isGotoNext;
	}
	/** 乱数シード受信 */
	private void onRecieveRandSeed(int seed) {
		// Received values go to _hostData, kept apart from the outgoing values in _sendData.
		_hostData.randSeed = seed;
	}
	/** 入力遅延受信 */
	private void onRecieveInputDelay(byte inputDelay) {
		_hostData.inputDelay = inputDelay;
	}

	#endregion Callback from Network


	#region Callback by Event
    /** Hostがコントローラ１の切断を検知した時のコールバック */
    private void onDisconnectByOS()
    {
        // ダイアログ出して終了
        if (_ui != null)
        {
            // The message's confirm button leads to onDecideExitRoomMessage, which restarts from
            // INIT_NET; until then WAIT_UI keeps the main machine idle.
            _ui.showExitRoomMessage();
        }
        _fsm.setState(STATE.WAIT_UI);
    }

	#endregion Callback by Event
}
