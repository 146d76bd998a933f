/*
 * Runs the lobby for local-network team battles. A main state machine (_fsm) moves from resource
 * loading and network start, through creating or searching a room, into a cloned lobby where
 * players pick teams, emblems and characters, and then hands off to the battle scene. A five-state
 * sub machine (_fsmSub) runs one room-info get or set, or one session open or close, at a time,
 * and isExecuteSubFsm treats anything but its INIT state as busy. Nested AbstractState classes run
 * their own inner machines for the longer phases and receive the UI messages that onInteractionMsg
 * forwards by main state. Peers exchange a packed progress byte and player selections through
 * NetworkManager callbacks registered in entryInit, and the scene compares those values in
 * _recieveDatas to decide when everyone may advance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ローカルネットワーク対戦用のレディシーン.
public class GPLocalNetReadyScene : SceneBase, 
	GPLocalNetReadyUI.IInteractionMsgReceiver, 
	IIconSpriteController,
	AbstractGPNetworkReadyUI.IGetCharacterIndex
{
	/// <summary>
	/// Start mode read from the scene parameters in execInit. START_STATE_TABLE maps each value
	/// below COUNT to the first network state, and COUNT sizes that table.
	/// </summary>
	public enum START_TYPE
	{
		START = 0,
		REMATCH,
		COUNT,
	}

	/// <summary>
	/// Reason stored by startDisconnect and read by DisconnectState, which maps each value to one
	/// of its inner states. The explicit values are the keys of that state's lookup table.
	/// </summary>
	public enum DISCONNECT_REASON
	{
		FOR_BACK_TO_TOP   = 0,
		BY_ROOM_FULL      = 1,
	}

	/// <summary>
	/// Static, so every instance shares it. Awake refills both entries with state indices each time
	/// it runs, and start falls back to INIT_NET for any index outside it.
	/// </summary>
	private static readonly int[] START_STATE_TABLE = new int[(int)START_TYPE.COUNT];

	/// <summary>
	/// One search hit: the room's game info plus the browse index that getFindRoomInfo and
	/// joinSession take to address that session.
	/// </summary>
	private struct SearchedRoomInfo
	{
		public NetworkManager.RoomGameInfo roomInfo;
		public uint browsIndex;			// 接続するセッションを指定するインデックス.

		public SearchedRoomInfo(NetworkManager.RoomGameInfo roomInfo, uint browsIndex)
		{
			this.roomInfo = roomInfo;
			this.browsIndex = browsIndex;
		}
	}

	/// <summary>
	/// Scene UI. Every use is null-checked, so without it the states still advance; only display
	/// work and a few UI-gated branches are skipped.
	/// </summary>
	[SerializeField]
	private GPLocalNetReadyUI _ui;

	/// <summary>
	/// Holds the index that _fsm.add returned for each main state in Awake. The field order mirrors
	/// the registration order there, and both the next() calls and getTotalStateIndex depend on
	/// that order.
	/// </summary>
	private struct State
	{
		public int LOAD;
		public int PRE_INIT;		// 初期化前の処理.
		public int INIT;
		public int INIT_NET;		// ネットワーク開始.
		public int INIT_DIRECT_TOP;	// トップ画面を通さず、ネットワーク開始.
		public int INIT_DIRECT_REMATCH;	// トップ画面および、ルーム画面を通さず、ネットワーク開始.
		public int TO_TOP;			// トップ画面へ.
		public int TOP;				// トップ画面.
		public int WAIT_UI;			// UI待ち. (ルーム一覧、エラーダイアログなど).
		public int RESTORE_SETTINGS_FOR_REMATCH;	// 再戦へ向けた設定を反映.
		public int CREATE_ROOM;		// ルーム作成.
		public int SEARCH_ROOM;		// ルーム検索.
		public int READY_FOR_REMATCH;		// 再戦へ向けた準備.
		public int READY_FOR_SEARCH_OR_CREATE;	// ルーム作成か、検索かの振り分け.
		public int CLONE;			// ルームクローン、開始.
		public int RE_CLONE;		// ルームを一度閉じた後、再度ルーム作成、クローン.
		public int DISCONNECT;		// 切断.
		public int WAIT_SUB_STATE_FOR_CLOSE_ROOM;	// CloseRoom開始前のSubステート待ち.
		public int CLOSE_ROOM_FOR_BATTLE;	// キャラ決めへ移行準備.
		public int WAIT_SUB_STATE_FOR_BATTLE;
		public int WAIT_GET_ROOM_INFO_FOR_BATTLE;
		public int WAIT_STATE_FOR_BATTLE;
		public int GOTO_BATTLE;		// バトルへ.
		public int END_CLONE_GOTO_BATTLE;
		public int ERROR;			// エラー.
		public int ERROR_ROOM_MAX;	// ルーム最大数エラー.
		public int PRE_MOVE_SCENE;	// 次のシーンへ遷移する前の処理.
		public int MOVE_SCENE;		// 次のシーンへ遷移.
		public int END;
	}
	/// <summary>
	/// Indices of the sub machine's states. INIT is the idle state, and each other state returns to
	/// INIT once its network request reports completion.
	/// </summary>
	private struct SubState
	{
		public int INIT;
		public int GET_ROOM_INFO;
		public int SET_ROOM_INFO;
		public int OPEN_ROOM;
		public int CLOSE_ROOM;
	}

	/// <summary>
	/// Seconds that entryInit keeps the connect dialog up before execInit starts the network.
	/// </summary>
	private const float WAIT_INIT_DIALOG_SEC = 0.5f;

	/// <summary>
	/// ReCloneState reopens the session only when fewer stations than this remain.
	/// </summary>
	private const int CREATE_ROOM_STATION_MIN = 2;

	private const float WAIT_STABILIZE_TIME		= 3.0f;		// 現在は利用していないある程度クローン状態を安定化させるための補正.

	private const int WAIT_GOTO_BATTLE	= 30;

	/// <summary>
	/// Marks an empty slot in _teamIndices and _memberIndices, and a player index that
	/// getPlayerIndex could not resolve.
	/// </summary>
	private const int INVALID_MEMBER_INDEX = -1;
	private const int INVALID_CHARA_SELECT_DISP_INDEX = -1;

	/// <summary>
	/// Seconds that startGetRoomInfo and startSetRoomInfo load into _waitApiTimer. While the timer
	/// is above zero, canChangeRoomInfo is false, so updatePlayerCount, startGetRoomInfoLimited and
	/// ReadyForSearchOrCreateState hold back.
	/// </summary>
	private const float GET_SET_ROOM_INFO_API_LIMIT = 10.0f;	// GetRoomInfoとSetRoomInfoの併用制限.

	/// <summary>
	/// entryGotoBattle loads this into _tmpTimer, and execGotoBattle counts it down with
	/// TimeAdapter delta time before building battle parameters.
	/// </summary>
	private const float WAIT_GOTO_BATTLE_SYNC_MIN = 2.0f;	// 遷移までに少なくとも同期のために確保しておく時間.

	private const string BGM_LABEL = "BGM_gra_prepare_02";

	/// <summary>
	/// Main machine, ticked first in mainUpdate. Its current index selects the receiver for
	/// forwarded UI messages and feeds the upper nibble of getTotalStateIndex.
	/// </summary>
	private FsmSystem	_fsm = new FsmSystem();
	/// <summary>
	/// Sub machine for room-info and session requests, ticked after _fsm each frame. The start
	/// helpers also execute it once right away, so the entry request goes out in the same frame.
	/// </summary>
	private FsmSystem	_fsmSub = new FsmSystem();
	private State		STATE;
	private SubState	SUB_STATE;

	/// <summary>
	/// Stays false until entryInitNet or start runs, so mainUpdate ignores network errors during
	/// loading and controller setup.
	/// </summary>
	private bool _enableErrorHandling;

	/// <summary>
	/// Handles loaded in entryLoad and released in mainDestroy.
	/// </summary>
	private IHandle _comResHdl;
	private IHandle _comUIResHdl;

	/// <summary>
	/// Working room info, written by setSettingFromRoomInfo and getRoomInfoFromSetting. Its
	/// playerMax bounds the player loops, and its roomId is shown on screen and passed to
	/// fixHostData.
	/// </summary>
	private NetworkManager.RoomGameInfo _roomInfo = default(NetworkManager.RoomGameInfo);

	/// <summary>
	/// Countdown shared by INIT (dialog delay) and GOTO_BATTLE (sync wait). Only one of those
	/// states is active at a time.
	/// </summary>
	private float _tmpTimer;

	/// <summary>
	/// Whether the session is open for search. startOpenRoom acts only when it is false and
	/// startCloseRoom only when it is true; the sub machine's open and close states flip it on
	/// success.
	/// </summary>
	private bool _isOpenedSession = true;	// 検索のための一時的なSessionのOpen状態か省略する場合常にOpen.

	/// <summary>
	/// Last player count acted on by updatePlayerCount and written into room info. initPlayerCount
	/// resets it to 0 before a room is created.
	/// </summary>
	private int _tmpPlayerCount;
	/// <summary>
	/// Last count for which nicknames were refreshed. It is tracked apart from _tmpPlayerCount so
	/// names still update when a room-info update is blocked.
	/// </summary>
	private int _tmpNicknameCount;

	/// <summary>
	/// Remaining seconds of the room-info call limit. mainUpdate reduces it by Time.deltaTime and
	/// clamps it at 0.
	/// </summary>
	private float _waitApiTimer;

	/// <summary>
	/// True while the host edits rules or map from the character screen. It keeps
	/// startCharacterSelect and resetCharacterSelectPanel from rebuilding slots, and it is passed
	/// to getFixState.
	/// </summary>
	private bool _isSettingInRoom;
	/// <summary>
	/// Scene name picked up by entryMoveScene and cleared once used.
	/// </summary>
	private string _nextSceneName = string.Empty;

	private DISCONNECT_REASON _disconnectReason = DISCONNECT_REASON.FOR_BACK_TO_TOP;

	/// <summary>
	/// Latest data received from each of six players, indexed by player index. A stateIndex of 0
	/// means no progress has been reported, and recieveData treats that as not joined.
	/// </summary>
	private RecieveData[]	_recieveDatas = new RecieveData[6];
	/// <summary>
	/// Seed delivered by the network. execGotoBattle initialises RandomManager with it for the
	/// battle.
	/// </summary>
	private int				_recieveRandSeed;
	/// <summary>
	/// Seed offered to peers through onSendRandSeed. CloneState.entryStartClone picks a new one
	/// each time cloning starts.
	/// </summary>
	private int				_sendRandSeed;
	/// <summary>
	/// Input delay offered through onSendInputDelay, derived from the worst RTT in entryGotoBattle.
	/// </summary>
	private byte			_sendInputDelay;
	/// <summary>
	/// Received input delay. This value, not _sendInputDelay, goes into the battle parameters.
	/// </summary>
	private byte			_recieveInputDelay;

	/// <summary>
	/// Player indices captured in entryCloseRoomForBattle. execWaitStateForBattle checks only these
	/// players.
	/// </summary>
	private sbyte[] _tmpPlayers = new sbyte[6];	// stateWaitForBattle専用(降順).

	/// <summary>
	/// Set through setTmpFlagTrue when the error notification closes, or at once when none is
	/// shown. execError waits for it.
	/// </summary>
	private bool _tmpFlag;
	/// <summary>
	/// Station count captured when the room closes for battle. checkErrorWhenGotoBattle treats any
	/// later change as a member leaving.
	/// </summary>
	private int _tmpStationCount;

	/// <summary>
	/// Receivers per main state, filled in Awake from the state objects that implement the
	/// interface. Other slots are null, and messages forwarded to them are dropped.
	/// </summary>
	private GPLocalNetReadyUI.IInteractionMsgReceiver[] _receivers;
	/// <summary>
	/// Nested state per main state. getInnerStateIndex uses it for the low nibble of the progress
	/// byte.
	/// </summary>
	private AbstractState[] _innerStates;
	/// <summary>
	/// Index of SEARCH_ROOM. getTotalStateIndex subtracts it, so every state up to and including it
	/// reports zero in the upper nibble.
	/// </summary>
	private int _lastIgnoreState;

	/// <summary>
	/// Maps each character ID to its position in the sorted character list; execLoad builds it.
	/// getCharacterIndex returns 255 for IDs not found.
	/// </summary>
	private Dictionary<CharacterDataManager.CharacterID, int> _characterIndices;

	/// <summary>
	/// Controller enable flags for up to three station members. They are restored from the network
	/// on rematch and handed to fixHostData.
	/// </summary>
	private bool[] _ctrlEnable = new bool[3] { true, true, true };

	/// <summary>
	/// Screen name per player index. updatePlayerName refreshes it, and execGotoBattle copies it
	/// into the battle parameters.
	/// </summary>
	private NetworkManager.ScreenName[] _nicknames = new NetworkManager.ScreenName[6];

	/// <summary>
	/// Number of controllers sharing one station, 1 by default. CreateRoomState sets it, a joining
	/// client derives it from room info, and a rematch restores it. getRoomInfoFromSetting divides
	/// maxPlayer by it.
	/// </summary>
	private int _memberNumInStation = 1;

	/// <summary>
	/// Team per player index, filled by setTeamMemberInfos. Together with _memberIndices it gives
	/// the character panel index member*2 + team.
	/// </summary>
	private int[] _teamIndices = new int[6] {
		INVALID_MEMBER_INDEX,
		INVALID_MEMBER_INDEX,
		INVALID_MEMBER_INDEX,
		INVALID_MEMBER_INDEX,
		INVALID_MEMBER_INDEX,
		INVALID_MEMBER_INDEX,
	};
	/// <summary>
	/// Position of each player within its team, assigned in player-index order. A value of 0 marks
	/// the team's first member, whom startEmblemSelect treats as the emblem chooser.
	/// </summary>
	private int[] _memberIndices = new int[6];

	// ルール設定とキャラ設定間で取り消しボタンを押したときに参照する値.
	private MoveSceneParam.GPRuleParam _oldGPRule = default(MoveSceneParam.GPRuleParam);
	private MoveSceneParam.RuleParam _oldRule = default(MoveSceneParam.RuleParam);
	private MoveSceneParam.MapParam _oldMap = default(MoveSceneParam.MapParam);

	// _receivers / _innerStates にて事前に登録した際に使用している.
	public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
	{
		// Messages that leave or reset the lobby are handled here whatever the state. Every other
		// message goes to the nested state that _fsm is running, looked up in _receivers by the
		// current state index.
		switch (msg) {
			case GPLocalNetReadyUI.INTERACTION_MSG.BACK_TO_MAIN_MENU:			// メインメニュー画面に戻る.
				backToMainMenu();
				break;
			case GPLocalNetReadyUI.INTERACTION_MSG.SELECT_CREATE_ROOM:			// ルーム作成.
			{
				if (_ui != null) {
					_ui.hideTopPanel();
				}

				// The top panel is hidden here because CreateRoomState.entry only shows the
				// station-connect panel.
				_fsm.setState((int)STATE.CREATE_ROOM);
				break;
			}
			case GPLocalNetReadyUI.INTERACTION_MSG.SELECT_SEARCH_ROOM:			// ルーム検索.
			{
				// SearchRoomState.entry opens the room-number keyboard.
				_fsm.setState((int)STATE.SEARCH_ROOM);
				break;
			}
			case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:		// ルームが見つからなかった旨表示後の決定.
			{
				if (_ui != null) {
					_ui.closeNoRoomNotification();
				}
				backToTop();
				break;
			}
			case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM:            // ルームを抜ける.
			{
				if (_ui != null) {
					_ui.closeExitRoomDialog(true);
				}

				// Leaving a joined room goes through DisconnectState. It waits for pending
				// room-info work, disconnects and then returns to the top.
				startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);

				break;
			}
			case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE:	// ゲーム設定画面から強制退出.
			{
				if (_ui != null) {
					_ui.closeExitRoomMessage();
				}

				backToTop();
				break;
			}
			case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_RETURN_TEAM_SELECT_MESSAGE:	// キャラ設定中の他プレイヤー離脱.
			{
				// This message can arrive in WAIT_UI, after checkErrorWhenGotoBattle found a
				// missing station, or inside CLONE, where CloneState returns to team select by
				// itself.
				int curState = _fsm.curStateIndex;

				if (curState != STATE.CLONE) {
					closeTeamEmblemSelectUtilityMenus();
					closeCharacterSelectUtilityMenus();

					// Re-entering CLONE restarts its inner machine at START_CLONE, so cloning and
					// team select begin again.
					_fsm.setState(STATE.CLONE);	// クローン中状態を再初期化.
				}
				else if (_receivers.isValidIndex(curState)) {
					GPLocalNetReadyUI.IInteractionMsgReceiver receiver = _receivers[curState];
					if (receiver != null) {
						receiver.onInteractionMsg(msg, param);
					}
				}

				break;
			}
			default:
			{
				// A message that arrives in a state without a receiver, such as TOP or WAIT_UI, is
				// silently ignored.
				int curState = _fsm.curStateIndex;
				if (_receivers.isValidIndex(curState)) {
					GPLocalNetReadyUI.IInteractionMsgReceiver receiver = _receivers[curState];
					if (receiver != null) {
						receiver.onInteractionMsg(msg, param);
					}
				}

				break;
			}
		}
	}

	//スプライトを渡す.
	//@brief スプライトを取得する.
	//@return 成功すれば渡す.失敗したらnull.
	public Sprite getSprite(IHandle hdl, string assetName)
	{
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		return resourceManager.getAsset<Sprite>(hdl, assetName);
	}

	public int getCharacterIndex(CharacterDataManager.CharacterID characterID)
	{
		// Returns 255 as the not-found value, both before execLoad has built the map and for IDs
		// absent from it.
		int index;

		if (_characterIndices == null
		||  !_characterIndices.TryGetValue(characterID, out index)
		) {
			return 255;
		}

		return index;
	}

	public void backToTop()
	{
		// The network is moved from its searched state back to started before TO_TOP, whose
		// execute waits for isStarted.
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		net.searchedToStarted();

		_fsm.setState((int)STATE.TO_TOP);
	}

	public void backToMainMenu()
	{
		// Ends the network session and fades the lobby BGM out over half a second before the scene
		// transition starts.
		SingletonBaseWithGameObject<NetworkManager>.getInstance().end();
		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(false, 0.5f);
		moveScene("GPMainMenu");
	}

	public void moveScene(string toSceneName)
	{
		// Ignored once a transition is under way, so a second request cannot replace
		// _nextSceneName during the fade.
		int nowState = _fsm.curStateIndex;
		if (nowState == STATE.PRE_MOVE_SCENE
		||  nowState == STATE.MOVE_SCENE
		) {
			return;
		}

		_nextSceneName = toSceneName;
		_fsm.setState(STATE.PRE_MOVE_SCENE);
		// Runs the machine at once, so the fade-out and input lock in entryPreMoveScene start this
		// frame instead of at the next mainUpdate.
		_fsm.execute();
	}

	private void Awake()
	{
		// The registration order here matters. next() calls step to the following entry, and
		// getTotalStateIndex subtracts SEARCH_ROOM's index, so inserting a state shifts the
		// progress bytes that peers compare. waitUI and end have no callbacks; they are left only
		// when a UI message or network callback calls setState.
		IFsmState[] states = new IFsmState[] {
			new FsmState("load",					new FsmState.Entry(entryLoad), new FsmState.Execute(execLoad), null),
			new FsmState("preInit",					new FsmState.Entry(entryPreInit), new FsmState.Execute(execPreInit), new FsmState.Exit(exitPreInit)),
			new FsmState("init",					new FsmState.Entry(entryInit), new FsmState.Execute(execInit), null),
			new FsmState("initNet",					new FsmState.Entry(entryInitNet), new FsmState.Execute(execInitNet), null),
			new FsmState("initDirectTop",			null, new FsmState.Execute(execInitDirectTop), null),
			new FsmState("initDirectRematch",		null, new FsmState.Execute(execInitDirectRematch), null),
			new FsmState("toTop",					new FsmState.Entry(entryToTop), new FsmState.Execute(execToTop), null),
			new FsmState("top",						new FsmState.Entry(entryTop), null, null),
			new FsmState("waitUI",					null, null, null),
			new FsmState("restoreSettingForRematch",	new FsmState.Entry(entryRestoreSettingForRematch), new FsmState.Execute(execRestoreSettingsForRematch), null),
			new CreateRoomState(	"createRoom",		_ui, this),
			new SearchRoomState(	"searchRoom",		_ui, this),
			new ReadyForRematchState("readyForRematch",	_ui, this),
			new ReadyForSearchOrCreateState(
				"readyForSearchorCreate",				_ui, this),
			new CloneState(			"clone",			_ui, this),
			new ReCloneState(		"reClone",			_ui, this),
			new DisconnectState(	"disconnect",		_ui, this), 
			new FsmState("waitSubStateForcloseRoom",	null, new FsmState.Execute(execWaitSubStateForCloseRoom), null),
			new FsmState("closeRoomForBattle",		new FsmState.Entry(entryCloseRoomForBattle), new FsmState.Execute(execCloseRoomForBattle), null),
			new FsmState("waitSubStateForBattle",	null, new FsmState.Execute(execWaitSubStateForBattle), null),
			new FsmState("waitGetRoomInfoForBattle",	new FsmState.Entry(entryGetRoomInfoForBattle), new FsmState.Execute(execWaitSubStateForBattle), null),
			new FsmState("waitStateForBattle",		null, new FsmState.Execute(execWaitStateForBattle), null),
			new FsmState("gotoBattle",				new FsmState.Entry(entryGotoBattle), new FsmState.Execute(execGotoBattle), new FsmState.Exit(exitGotoBattle)),
			new FsmState("endCloneGotoBattle",		null, new FsmState.Execute(execEndCloneGotoBattle), null),
			new FsmState("error",					new FsmState.Entry(entryError), new FsmState.Execute(execError), null),
			new FsmState("errorRoomMax",			null, new FsmState.Execute(execErrorRoomMax), null),
			new FsmState("preMoveScene",			new FsmState.Entry(entryPreMoveScene), new FsmState.Execute(execPreMoveScene), null),
			new FsmState("moveScene",				new FsmState.Entry(entryMoveScene), null, null),
			new FsmState("end",						null, null, null),
		};
		_fsm.init(states.Length);

		int stateIndex = 0;
		STATE.LOAD = _fsm.add(states[stateIndex++]);
		STATE.PRE_INIT = _fsm.add(states[stateIndex++]);
		STATE.INIT = _fsm.add(states[stateIndex++]);
		STATE.INIT_NET = _fsm.add(states[stateIndex++]);
		STATE.INIT_DIRECT_TOP = _fsm.add(states[stateIndex++]);
		STATE.INIT_DIRECT_REMATCH = _fsm.add(states[stateIndex++]);
		STATE.TO_TOP = _fsm.add(states[stateIndex++]);
		STATE.TOP = _fsm.add(states[stateIndex++]);
		STATE.WAIT_UI = _fsm.add(states[stateIndex++]);
		STATE.RESTORE_SETTINGS_FOR_REMATCH = _fsm.add(states[stateIndex++]);
		STATE.CREATE_ROOM = _fsm.add(states[stateIndex++]);
		STATE.SEARCH_ROOM = _fsm.add(states[stateIndex++]);
		STATE.READY_FOR_REMATCH = _fsm.add(states[stateIndex++]);
		STATE.READY_FOR_SEARCH_OR_CREATE = _fsm.add(states[stateIndex++]);
		STATE.CLONE = _fsm.add(states[stateIndex++]);
		STATE.RE_CLONE = _fsm.add(states[stateIndex++]);
		STATE.DISCONNECT = _fsm.add(states[stateIndex++]);
		STATE.WAIT_SUB_STATE_FOR_CLOSE_ROOM = _fsm.add(states[stateIndex++]);
		STATE.CLOSE_ROOM_FOR_BATTLE = _fsm.add(states[stateIndex++]);
		STATE.WAIT_SUB_STATE_FOR_BATTLE = _fsm.add(states[stateIndex++]);
		STATE.WAIT_GET_ROOM_INFO_FOR_BATTLE = _fsm.add(states[stateIndex++]);
		STATE.WAIT_STATE_FOR_BATTLE = _fsm.add(states[stateIndex++]);
		STATE.GOTO_BATTLE = _fsm.add(states[stateIndex++]);
		STATE.END_CLONE_GOTO_BATTLE = _fsm.add(states[stateIndex++]);
		STATE.ERROR = _fsm.add(states[stateIndex++]);
		STATE.ERROR_ROOM_MAX = _fsm.add(states[stateIndex++]);
		STATE.PRE_MOVE_SCENE = _fsm.add(states[stateIndex++]);
		STATE.MOVE_SCENE = _fsm.add(states[stateIndex++]);
		STATE.END = _fsm.add(states[stateIndex++]);

		// INIT, registered first, is the idle state that isExecuteSubFsm tests for. Each of the
		// other four states issues one network request in its entry and polls for it in its
		// execute.
		_fsmSub.init(5);
		SUB_STATE.INIT = _fsmSub.add(new FsmState("init", null, null, null));
		SUB_STATE.GET_ROOM_INFO = _fsmSub.add(new FsmState("getRoomInfo",	new FsmState.Entry(entryGetRoomInfo), new FsmState.Execute(execGetRoomInfo), null));
		SUB_STATE.SET_ROOM_INFO = _fsmSub.add(new FsmState("setRoomInfo",	new FsmState.Entry(entrySetRoomInfo), new FsmState.Execute(execSetRoomInfo), null));
		SUB_STATE.OPEN_ROOM = _fsmSub.add(new FsmState("openRoom",	new FsmState.Entry(entryOpenRoom), new FsmState.Execute(execOpenRoom), null));
		SUB_STATE.CLOSE_ROOM = _fsmSub.add(new FsmState("closeRoom",	new FsmState.Entry(entryCloseRoom), new FsmState.Execute(execCloseRoom), null));

		// Both lookup tables are indexed like the main states. Casting each state object fills
		// only the slots whose class implements the receiver interface or derives from
		// AbstractState.
		_receivers = new GPLocalNetReadyUI.IInteractionMsgReceiver[states.Length];
		_innerStates = new AbstractState[states.Length];
		for (int i = 0; i < states.Length; ++i) {
			_receivers[i] = states[i] as GPLocalNetReadyUI.IInteractionMsgReceiver;
			_innerStates[i] = states[i] as AbstractState;
		}

		// A fresh start goes through INIT_NET to the top screen. A rematch goes to
		// INIT_DIRECT_REMATCH, which skips the top and room screens.
		START_STATE_TABLE[(int)START_TYPE.START] = STATE.INIT_NET;
		START_STATE_TABLE[(int)START_TYPE.REMATCH] = STATE.INIT_DIRECT_REMATCH;

		// ステータスのインデックス計算において除外する要素数.
		_lastIgnoreState = STATE.SEARCH_ROOM;
	}

	protected override void mainUpdate()
	{
		// Main-state changes made this frame are processed before the sub machine runs, and the
		// error check below sees both machines after they have moved.
		base.mainUpdate();
		_fsm.execute();
		_fsmSub.execute();

		// The API limit counts down with Unity's Time.deltaTime, while the state timers use
		// TimeAdapter.
		_waitApiTimer -= Time.deltaTime;
		if (_waitApiTimer < 0.0f) {
			_waitApiTimer = 0.0f;
		}

		// ステート遷移が許可されていない場合は、ここでリターン.
		if (!_enableErrorHandling
		||  _fsm.isState((int)STATE.ERROR)
		||  _fsm.isState((int)STATE.ERROR_ROOM_MAX)
		||  _fsm.isState((int)STATE.PRE_MOVE_SCENE)
		||  _fsm.isState((int)STATE.MOVE_SCENE)
		) {
			return;
		}

		// 切断要素の確認.
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// From any state not excluded above, a network error jumps straight to ERROR, whose entry
		// shows the error applet.
		if (net.isError) {
			_fsm.setState((int)STATE.ERROR);
		}
	}

	protected override void mainDestroy()
	{
		// Managers may already be gone during teardown, hence the null checks before unloading and
		// clearing callbacks.
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if (resourceManager != null) {
			if (_comResHdl != null) {
				resourceManager.unload(_comResHdl);
				_comResHdl = null;
			}
			if (_comUIResHdl != null) {
				resourceManager.unload(_comUIResHdl);
				_comUIResHdl = null;
			}
		}

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (net != null) {
			// Clearing the callbacks stops the network from calling into this destroyed scene.
			net.setOnDisconnectByOS(null);
			net.setSendCBs(null);
			net.setRecieveCBs(null);
		}

		base.mainDestroy();
	}

	private void entryLoad(FsmSystem fsm)
	{
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// Two handles are loaded here, and execLoad waits for both of them.
		_comResHdl = resourceManager.load("common_pack");
		_comUIResHdl = resourceManager.load("ui/common");
	}
	
	private FsmSystem.ACTION execLoad(FsmSystem fsm)
	{
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// LOAD is held until both packs are loaded, the scene manager reports isWait and no
		// character load is in progress.
		if (!resourceManager.isLoaded(_comResHdl) || !resourceManager.isLoaded(_comUIResHdl) || !sceneManager.isWait) {
			return FsmSystem.ACTION.END;
		}

		// キャラ選択画面の初回表示をスムーズにするため、キャラのロード開始.
		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();
		if (contentManager.isLoadingCharacter) {
			return FsmSystem.ACTION.END;
		}

		CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();
		int characterCount = characterDataManager.getTotalCharacterCount();
		// Capacity comes from the total count. Entries whose info is null are skipped, so the map
		// can hold fewer keys; each stored value is the position in the sorted list, gaps
		// included.
		_characterIndices = new Dictionary<CharacterDataManager.CharacterID, int>(characterCount);
		for (int i = 0; i != characterCount; ++i) {
			CharacterInfoDataTable.CharacterInfoData characterInfoData = characterDataManager.getCharacterInfoFromSorted(i);
			if (characterInfoData == null) {
				continue;
			}

			var characterID = new CharacterDataManager.CharacterID() {
				characterId = characterInfoData.charId,
				contentType = characterInfoData.contentType,
			};
			// Dictionary.Add throws on a repeated key, so the sorted list is expected to hold each
			// character ID once.
			_characterIndices.Add(characterID, i);
		}

		fsm.setState((int)STATE.PRE_INIT);

		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryPreInit(FsmSystem fsm)
	{
		// BGM再生.
		SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM(BGM_LABEL, 0.5f);

		// The UI is initialised with this scene as its icon sprite and character-index source, and
		// this scene is registered to receive all UI messages.
		if (_ui != null) {
			_ui.init(this, this, _comUIResHdl);
			_ui.registerInteractionMsgReceiver(this);
		}

		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// If the controller recommendation was already accepted, INIT is entered directly.
		// Otherwise the dialog opens and PRE_INIT waits for input on it.
		if (sceneManager.param.recommendGPController.isOpenLocal) {
			fsm.setState((int)STATE.INIT);
		}
		else if (_ui != null) {
			_ui.openControllerDialog();
		}

		sceneManager.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
	}

	private FsmSystem.ACTION execPreInit(FsmSystem fsm)
	{
		// Input is read only once the dialog is open and idle, so presses made while it opens are
		// ignored.
		if (_ui == null
		||  !_ui.isOpenIdleControllerDialog()
		) {
			return FsmSystem.ACTION.END;
		}

		if (UIUtility.isInputAny(0)) {
			_ui.playSubmitSE();
			fsm.setState((int)STATE.INIT);
		}

		return FsmSystem.ACTION.END;
	}

	private void exitPreInit(FsmSystem fsm)
	{
		// Marks the recommendation as seen so the next visit skips the dialog, then re-enables UI
		// input.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.recommendGPController.isOpenLocal = true;

		var eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UIUtility.setInputActive(eventSystem, true);

		if (_ui != null) {
			_ui.closeControllerDialog();
		}
	}

	private void entryInit(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		
		// NetworkManager calls these methods to collect outgoing data and to deliver peers' data.
		// They are registered here, before start() sets the network going.
		net.setSendCBs(new NetworkManager.SendCBs() {
			sceneState = onSendSceneState,
			playerInfo = onSendPlayerInfo,
			ctrlEnable = onSendCtrlEnable,
			randSeed = onSendRandSeed,
			inputDelay = onSendInputDelay,
		});

		net.setRecieveCBs(new NetworkManager.RecieveCBs() {
			sceneState = onRecieveSceneState,
			playerInfo = onRecievePlayerInfo,
			randSeed = onRecieveRandSeed,
			inputDelay = onRecieveInputDelay,
		});

		// OS-level disconnects during the room phase go to onDisconnectByOS, which shows the exit
		// message and parks the scene in WAIT_UI.
		net.setOnDisconnectByOS(onDisconnectByOS);
		net.setOSHookInfo(new NetworkManager.OSHookInfo(){
			timing = NetworkManager.OSHookInfo.TIMING.ROOM,
			process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT,
		});

		if (_ui != null) {
			_ui.showConnectDialog();
		}

		// Example: with 0.5 seconds at 60 frames per second, execInit proceeds after about 30
		// frames.
		_tmpTimer = WAIT_INIT_DIALOG_SEC;
	}

	private FsmSystem.ACTION execInit(FsmSystem fsm)
	{
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0.0f) {
			return FsmSystem.ACTION.END;
		}
		_tmpTimer = 0.0f;

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// INIT keeps waiting for as long as the network still reports a disconnect.
		if (net.isDisconnect) {
			return FsmSystem.ACTION.END;
		}

		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Chooses between INIT_NET and the rematch path through start.
		var startType = sceneManager.param.gpLocalNetReadyStartType;
		start(fsm, startType);
		
		if (_ui != null) {
			_ui.closeConnectDialog();
		}
		return FsmSystem.ACTION.END;
	}

	private void entryInitNet(FsmSystem fsm)
	{
		// From here on, mainUpdate watches for network errors.
		_enableErrorHandling = true;

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Starts a local, fully meshed network in clone ready mode. execInitNet waits for
		// isStarted.
		net.start(new NetworkManager.StartParam
		{
			netType = NetworkManager.NET_TYPE.LOCAL, 
			readyType = NetworkManager.READY_TYPE.CLONE,
			meshType = NetworkManager.MESH_TYPE.FULL,
		});

		// マップ選択状態を初期化せずに画面に復帰可能とするため、
		// マップ選択が未保存だった場合、保存.
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		sceneManager.param.mapParam = sceneManager.param.networkMapParam;
	}

	private FsmSystem.ACTION execInitNet(FsmSystem fsm)
	{
		// ネットワークマネージャ起動待ち.
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!net.isStarted) {
			return FsmSystem.ACTION.END;
		}

		fsm.setState((int)STATE.TOP);
		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execInitDirectTop(FsmSystem fsm)
	{
		// ネットワークマネージャ起動もしくは、準備完了待ち.
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Proceeds as soon as either flag is set, then calls syncToClone before changing state.
		if (!net.isStarted && !net.isReady) {
			return FsmSystem.ACTION.END;
		}

		net.syncToClone();

		fsm.setState((int)STATE.TOP);
		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execInitDirectRematch(FsmSystem fsm)
	{
		// ネットワークマネージャ起動もしくは、準備完了待ち.
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!net.isStarted && !net.isReady) {
			return FsmSystem.ACTION.END;
		}

		net.syncToClone();

		fsm.setState((int)STATE.RESTORE_SETTINGS_FOR_REMATCH);
		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryToTop(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		if (!net.isStarted && _ui != null) {
			// シーン切り替えについては演出が暫定なので、切断後、ダイアログは表示しないように処理.
		}
	}

	private FsmSystem.ACTION execToTop(FsmSystem fsm)
	{
		// ネットワークマネージャ起動待ち.
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!net.isStarted) {
			return FsmSystem.ACTION.END;
		}

		if (_ui != null) {
			_ui.closeConnectDialog();
		}

		fsm.setState((int)STATE.TOP);
		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryTop(FsmSystem fsm)
	{
		// Returns the UI to the top screen: every lobby panel is hidden and the station's slots
		// are cleared from the character screen.
		if (_ui != null) {
			_ui.hideRuleSetting();
			_ui.hideMapPanel();
			_ui.hideTeamPanel();
			_ui.hideEmblemPanel();
			_ui.hideCharacterPanel();

			closeTeamEmblemSelectUtilityMenus();
			closeCharacterSelectUtilityMenus();

			// 未参加状態に戻した上で、プレイヤー名等の表示を初期化する.
			_ui.disconnectStationPlayerFromCharacterSelect();

			_ui.hideRoomNumberPanel();
			_ui.showTopPanel();
			_ui.showCaption();
			_ui.showNormalNextArrow();
		}
	}

	private void entryGetRoomInfo(FsmSystem fsm)
	{
		// Only issues the request. execGetRoomInfo polls isEndRequestRoomInfo.
		SingletonBaseWithGameObject<NetworkManager>.getInstance().requestRoomInfo();
	}

	private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!net.isEndRequestRoomInfo()) {
			return FsmSystem.ACTION.END;
		}

		// Only a client copies the fetched room info into the scene settings; the host's settings
		// are the source of that info.
		if (!net.isHost) {
			net.getRoomInfo(ref _roomInfo);
			setSettingFromRoomInfo(_roomInfo);
		}

		fsm.setState((int)SUB_STATE.INIT);
		return FsmSystem.ACTION.END;
	}

	private void entrySetRoomInfo(FsmSystem fsm)
	{
		// Rebuilds room info from the scene parameters before updateRoomInfo publishes it.
		getRoomInfoFromSetting(ref _roomInfo);
		SingletonBaseWithGameObject<NetworkManager>.getInstance().updateRoomInfo(_roomInfo);
	}

	private FsmSystem.ACTION execSetRoomInfo(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!net.isEndUpdateRoomInfo()) {
			return FsmSystem.ACTION.END;
		}

		fsm.setState((int)SUB_STATE.INIT);
		return FsmSystem.ACTION.END;
	}

	private void entryOpenRoom(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		net.startOpenSession();
	}

	private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!net.isOpenSessionSucceed()) {
			return FsmSystem.ACTION.END;
		}

		// After the session reopens, host data fixing is disabled and _isOpenedSession records the
		// open state, so startCloseRoom can close it later.
		net.setFixHostDataDisable();

		_isOpenedSession = true;

		// This sub-machine call moves the sub machine back to its INIT, and the same happens in
		// execCloseRoom. SUB_STATE.INIT is the sub machine's idle state.
		fsm.setState((int)SUB_STATE.INIT);
		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execWaitSubStateForCloseRoom(FsmSystem fsm)
	{
		// Waits for any pending sub request, because startCloseRoom in the next state acts only
		// when the sub machine is idle. next() then enters CLOSE_ROOM_FOR_BATTLE, registered right
		// after this state.
		if (isExecuteSubFsm()) {
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryCloseRoomForBattle(FsmSystem fsm)
	{
		// Clears _isSettingInRoom first so startCharacterSelect rebuilds the slots, then closes
		// the settings and utility UI and switches the screen to its battle-start look.
		if (_ui != null) {
			setIsSettingRoom(false);

			startCharacterSelect();

			_ui.closeForciblyAsSetSidewaysDialog();
			_ui.closeUtilityMenuDialog();
			_ui.setBattleSettingPanelDisplay(false);
			_ui.goToBattle();
		}

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Station count and player indices are captured before the session closes; the later
		// states compare against this snapshot.
		_tmpStationCount = net.getStationCount();

		FixedArraySByte8 fixedArrays = net.getPlayerIndices();
		// FixedArraySByte8 may be longer than _tmpPlayers; indices beyond six are skipped.
		for (int i = 0; i < fixedArrays.Length; ++i) {
			if (!_tmpPlayers.isValidIndex(i)) {
				continue;
			}

			_tmpPlayers[i] = fixedArrays[i];
		}

		// Host data is fixed with the controller flags and room ID, and then the session is closed
		// if it is open.
		net.fixHostData(_ctrlEnable, _roomInfo.roomId);
		startCloseRoom();
	}

	private FsmSystem.ACTION execCloseRoomForBattle(FsmSystem fsm)
	{
		if (isExecuteSubFsm()) {
			return FsmSystem.ACTION.END;
		}

		fsm.setState((int)STATE.WAIT_SUB_STATE_FOR_BATTLE);
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Shared by WAIT_SUB_STATE_FOR_BATTLE and WAIT_GET_ROOM_INFO_FOR_BATTLE. Each stops on a lost
	/// member, waits for the sub machine, then uses next(): first into
	/// WAIT_GET_ROOM_INFO_FOR_BATTLE, then into WAIT_STATE_FOR_BATTLE.
	/// </summary>
	private FsmSystem.ACTION execWaitSubStateForBattle(FsmSystem fsm)
	{
		if (checkErrorWhenGotoBattle(fsm)) {
			return FsmSystem.ACTION.END;
		}

		if (isExecuteSubFsm()) {
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.END;
	}

	private void entryGetRoomInfoForBattle(FsmSystem fsm)
	{
		// startGetRoomInfo issues no request while the sub machine is busy; the shared execute
		// then simply waits for idle.
		startGetRoomInfo();
	}

	private void entryRestoreSettingForRematch(FsmSystem fsm)
	{
		// A rematch rebuilds room info from the saved scene settings but keeps the previous room
		// ID and controller flags held by the network.
		getRoomInfoFromSetting(ref _roomInfo);

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		_roomInfo.roomId = net.getTmpRoomId();

		for (int i = 0; i < _ctrlEnable.Length; ++i) {
			_ctrlEnable[i] = net.isTmpCtrlEnable(i);
		}

		_memberNumInStation = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.gpNetMemberInStation;

		// 切断時にクローズ処理をするのに、SubFsmがnextを呼べない状態になるのを防ぐために初期化.
		_isOpenedSession = false;
	}

	private FsmSystem.ACTION execRestoreSettingsForRematch(FsmSystem fsm)
	{
		// One-frame state: the entry does the work, and execute moves on to READY_FOR_REMATCH.
		fsm.setState((int)STATE.READY_FOR_REMATCH);

		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execWaitStateForBattle(FsmSystem fsm)
	{
		if (checkErrorWhenGotoBattle(fsm)) {
			return FsmSystem.ACTION.END;
		}

		// Waits until every player captured before closing reports a progress byte at least equal
		// to ours. If add numbers states from 0 in order, this state reports 0xA0. A peer still in
		// CLONE (0x3A or lower) holds us back, while one already in GOTO_BATTLE (0xB0) passes.
		int clientStateIndex = getTotalStateIndex();
		int validCount = 0;
		for (int i = 0; i < _tmpPlayers.Length; ++i) {
			sbyte playerIndex = _tmpPlayers[i];
			// Negative or out-of-range entries, such as -1 for an unused slot, are skipped and not
			// counted.
			if (!_recieveDatas.isValidIndex(playerIndex)) {
				continue;
			}

			++validCount;
			var recieveData = _recieveDatas[playerIndex];
			if (recieveData.stateIndex < clientStateIndex) {
				validCount = 0;
				break;
			}
		}

		// At least one valid player is required, and a single player who is behind resets the
		// count to zero.
		if (validCount < 1) {
			return FsmSystem.ACTION.END;
		}

		fsm.setState((int)STATE.GOTO_BATTLE);

		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryGotoBattle(FsmSystem fsm)
	{
		_tmpTimer = WAIT_GOTO_BATTLE_SYNC_MIN;

		if (_ui != null) {
			_ui.hideAllNextArrow();
			_ui.setActiveGotoBattleText(true);
		}

		// Takes the largest RTT across the six player slots and converts it with
		// convGpLocalRttToInputDelays into the delay offered to peers. Example: RTTs of 12, 48 and
		// 30 give 48.
		int maxRtt = 0;
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		for (int i = 0; i < 6; ++i) {
			int rtt = net.getPlayerMaxRtt(i);
			// Values not above the running maximum are skipped, so a negative RTT never replaces
			// the starting 0.
			if (rtt <= maxRtt) {
				continue;
			}

			maxRtt = rtt;
		}

		_sendInputDelay = (byte)NetworkManager.convGpLocalRttToInputDelays(maxRtt);
	}
	
	private FsmSystem.ACTION execGotoBattle(FsmSystem fsm)
	{
		// The timer counts down even on a frame where a lost member sends the machine to WAIT_UI
		// through checkErrorWhenGotoBattle.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

		if (checkErrorWhenGotoBattle(fsm)
		||  _tmpTimer > 0.0f
		) {
			return FsmSystem.ACTION.END;
		}
		
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// バトルで利用するパラメータの初期化.
		sceneManager.param.resetCharacterParams();
		sceneManager.param.multiplayParam.reset();
		sceneManager.param.resetItems();

		// Character and multiplay parameters are rebuilt from the received player data, not from
		// the local panels.
		var playerCount = 0;
		// Bounded by the six receive slots. Slots at or beyond playerMax get CONTROL_TYPE.NONE and
		// are not counted. Example: a playerMax of 4 fills slots 0–3 as players and gives a
		// playerCount of 4.
		for (int i = 0; i < _recieveDatas.Length && i < 8; ++i) {
			NetworkManager.PlayerInfo playerInfo = _recieveDatas[i].playerInfo;
			int statusId = (int)playerInfo.statusId;


			// どのプレイヤーのデータでも control の値は変わらない.
			var controlType = (i < _roomInfo.playerMax) ? BattleDef.CONTROL_TYPE.PLAYER : BattleDef.CONTROL_TYPE.NONE;

			sceneManager.param.characterParams[i] = new MoveSceneParam.CharacterParam() {
				controlType = controlType,
				characterId = playerInfo.characterId,
				topKnotId = playerInfo.topKnotId,
				statusId = statusId,
			};

			sceneManager.param.multiplayParam.playerParams[i] = new MoveSceneParam.MultiplayParam.PlayerParam() {
				playerName = _nicknames[i].name,
				playerNameLang = _nicknames[i].lang,
				winCount = 0,
				team = (int)playerInfo.gpTeamType,
			};

			if (controlType != BattleDef.CONTROL_TYPE.PLAYER) {
				continue;
			}

			++playerCount;
		}
		sceneManager.param.playerCount = playerCount;
		sceneManager.param.npcCount = 0;
		// Rule and map are reapplied from _roomInfo, so the battle uses the room's settings.
		setSettingFromRoomInfo(_roomInfo);
		
		// Battle randomness is seeded with the received seed, not the locally chosen
		// _sendRandSeed.
		SingletonBase<RandomManager>.getInstance().init(_recieveRandSeed);

		sceneManager.param.netBattleParam.myPlayerIndex = net.getMyIndex();
		sceneManager.param.netBattleParam.inputDelay = _recieveInputDelay;

		// The in-station count and the max-in-all-station count both receive the station member
		// count.
		sceneManager.param.gpNetMemberMaxInAllStation = _memberNumInStation;
		sceneManager.param.gpNetMemberInStation = _memberNumInStation;

		// マルチバトル用に、マップパラメータを保存.
		sceneManager.param.networkMapParam = sceneManager.param.mapParam;

		// Tipsの設定.
		MapDataManager mapDataManager	= SingletonBase<MapDataManager>.getInstance();
		var gpMapInfo = mapDataManager.getGpMapInfo(sceneManager.param.mapParam.gpMapId);
		var gpTipsKey = mapDataManager.findGpTipsKeyByGpMapInfo(gpMapInfo);
		sceneManager.setTipsText(gpTipsKey);

		fsm.setState((int)STATE.END_CLONE_GOTO_BATTLE);
		return FsmSystem.ACTION.END;
	}

	private void exitGotoBattle(FsmSystem fsm)
	{
		if (_ui != null) {
			_ui.setActiveGotoBattleText(false);
		}
	}

	private FsmSystem.ACTION execEndCloneGotoBattle(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// Callbacks are removed before the clone ends, so no further exchange writes into this
		// scene during the transition.
		net.setSendCBs(null);
		net.setRecieveCBs(null);
		net.cloneDataToSync();
		net.endClone();

		moveScene("GPLocalNetMultiBattle");

		return FsmSystem.ACTION.END;
	}

	private void entryError(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// showErrorApplet returns the error kind. ROOM_MAX goes to its own state. Any other kind,
		// when the UI exists, shows a notification whose close sets _tmpFlag. NONE, or no UI, lets
		// execError proceed at once.
		NetworkManager.ERROR_TYPE type = net.showErrorApplet();

		if (type != NetworkManager.ERROR_TYPE.NONE
		&&  _ui != null
		) {
			if (type == NetworkManager.ERROR_TYPE.ROOM_MAX) {
				fsm.setState((int)STATE.ERROR_ROOM_MAX);
			}
			else {
				setTmpFlagFalse();
				_ui.showMissConnectionNotification(setTmpFlagTrue);
			}
		}
		else {
			setTmpFlagTrue();
		}

		// Starts the network's error handling; execError then waits for it to settle.
		net.startErrorHandling();
	}

	private FsmSystem.ACTION execError(FsmSystem fsm)
	{
		// Waits until the notification has been closed.
		if (!isTmpFlagTrue()) {
			return FsmSystem.ACTION.END;
		}

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Both branches end in backToMainMenu: at once if the network still reports an error,
		// otherwise once it is started or initialised again.
		if (net.isError) {
			backToMainMenu();
			return FsmSystem.ACTION.END;
		}

		if (!net.isStarted && !net.isInit) {
			return FsmSystem.ACTION.END;
		}

		backToMainMenu();
		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execErrorRoomMax(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// If the error persists, the scene parks in WAIT_UI with no notification. Once the network
		// is started or initialised, the searching dialog is replaced by a room-full notice, and
		// deciding on it returns to the top through onInteractionMsg.
		if (net.isError) {
			fsm.setState((int)STATE.WAIT_UI);
			return FsmSystem.ACTION.END;
		}

		if (!net.isStarted && !net.isInit) {
			return FsmSystem.ACTION.END;
		}

		if (_ui != null) {
			_ui.closeSearchingDialog();
			_ui.showNoRoomNotification((int)GPLocalNetReadyUI.NOTIFICATION_MESSAGE.GP_BATTLE_ROOM_FULL);
		}
		fsm.setState((int)STATE.WAIT_UI);
		return FsmSystem.ACTION.END;
	}

	private bool checkErrorWhenGotoBattle(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Returns false while the network is still cloning and the station count matches the
		// snapshot from entryCloseRoomForBattle. Otherwise a member has left: the return-to-team
		// message is shown, WAIT_UI waits for the player, and true tells the caller to stop.
		if (net.isClone && _tmpStationCount == net.getStationCount()) {
			return false;
		}

		if (_ui != null) {
			_ui.showReturnTeamSelectMessage();
		}
		fsm.setState((int)STATE.WAIT_UI);
		return true;
	}

	private void entryCloseRoom(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// execCloseRoom polls isCloseSessionSucceed and then clears _isOpenedSession.
		net.startCloseSession();
	}
	
	private FsmSystem.ACTION execCloseRoom(FsmSystem fsm)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!net.isCloseSessionSucceed()) {
			return FsmSystem.ACTION.END;
		}

		_isOpenedSession = false;

		fsm.setState((int)SUB_STATE.INIT);

		return FsmSystem.ACTION.END;
	}

	private void entryPreMoveScene(FsmSystem fsm)
	{
		// Closes with a slide transition and disables UI input, so nothing can be selected during
		// the fade.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().close(SceneTransition.TransitionType.SLIDE, 0.5f, false);

		var eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
	}

	private FsmSystem.ACTION execPreMoveScene(FsmSystem fsm)
	{
		// Waits for the fade to finish, lets the UI clean up, then next() enters MOVE_SCENE,
		// registered right after this state.
		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade) {
			return FsmSystem.ACTION.END;
		}

		if (_ui != null) {
			_ui.onMoveScene();
		}

		fsm.next();
		return FsmSystem.ACTION.END;
	}

	private void entryMoveScene(FsmSystem fsm)
	{
		// An empty name does nothing. The name is cleared after the request so it is used only
		// once.
		if (string.IsNullOrEmpty(_nextSceneName)) {
			return;
		}

		SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene(_nextSceneName, SceneTransition.TransitionType.SLIDE);
		_nextSceneName = string.Empty;
	}

	private void start(FsmSystem fsm, START_TYPE startType)
	{
		// Example: REMATCH (1) maps to INIT_DIRECT_REMATCH. COUNT or any other out-of-range value
		// falls back to INIT_NET, whose entry turns on error handling itself.
		int idx = (int)startType;
		if (!START_STATE_TABLE.isValidIndex(idx)) {
			fsm.setState((int)STATE.INIT_NET);
		}
		else {
			_enableErrorHandling = true;
			fsm.setState(START_STATE_TABLE[idx]);
		}
	}

	private void startReadyForSearchOrCreate()
	{
		_fsm.setState((int)STATE.READY_FOR_SEARCH_OR_CREATE);
	}

	private bool isExecuteSubFsm()
	{
		// Busy means the sub machine is anywhere but INIT. Each sub state returns to INIT only
		// after its request reports completion.
		return !_fsmSub.isState((int)SUB_STATE.INIT);
	}

	// ルーム作成画面の情報を取得.
	private void getRoomInfoFromSetting(ref NetworkManager.RoomGameInfo dst)
	{
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Fills the fields from the account nickname, the current locale and the scene parameters.
		// Example: maxPlayer 6 with 3 members per station gives a stationMax of 2, and integer
		// division drops any remainder.
		var lang = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());

		dst.name        = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname();
		dst.lang        = (byte)lang;
		dst.playerCount = _tmpPlayerCount;
		dst.playerMax   = sceneManager.param.multiplayParam.maxPlayer;
		dst.stationMax  = (ushort)(sceneManager.param.multiplayParam.maxPlayer / _memberNumInStation);
		dst.isOpened    = true;

		MoveSceneParam.RuleParam ruleParam = sceneManager.param.ruleParam;
		MapDataManager.GPMapID gpMapId = sceneManager.param.mapParam.gpMapId;

		dst.setRule(ruleParam);
		dst.setGpMap(gpMapId);
	}

	private void startGetRoomInfo()
	{
		// Ignored while another sub request runs. Otherwise it reloads the API timer and executes
		// the sub machine once, so entryGetRoomInfo sends the request this frame.
		if (isExecuteSubFsm()) {
			return;
		}

		_waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;

		_fsmSub.setState((int)SUB_STATE.GET_ROOM_INFO);
		_fsmSub.execute();
	}

	private void setSettingFromNetworkRoomInfo()
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		NetworkManager.RoomGameInfo roomInfo;
		// A fresh RoomGameInfo is filled from the network's current room info and applied like any
		// other.
		roomInfo = new NetworkManager.RoomGameInfo();

		net.getRoomInfo(ref roomInfo);
		setSettingFromRoomInfo(roomInfo);
	}

	// ルーム作成画面でクローン環境作成後 全員が同期した時に呼び出される.
	// クローン環境から取得したRoomInfoから、ゲーム設定情報をセット.
	private void setSettingFromRoomInfo(NetworkManager.RoomGameInfo roomInfo)
	{
		// Overwrites _roomInfo, then writes rule, map, max players and rule type into the scene
		// parameters. teamMemberCount is half of playerMax by integer division: 6 gives 3, 5 gives
		// 2.
		_roomInfo = roomInfo;
		MoveSceneParam.RuleParam ruleParam = _roomInfo.getRule();
		MapDataManager.GPMapID gpMapId = _roomInfo.getGpMap();

		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		sceneManager.param.ruleParam = ruleParam;
		GPMapInfoDataTable.GPMapInfoData gpMapInfo = SingletonBase<MapDataManager>.getInstance().getGpMapInfo(gpMapId);
		sceneManager.param.mapParam.set(gpMapInfo);
		sceneManager.param.multiplayParam.maxPlayer = _roomInfo.playerMax;
		sceneManager.param.gpRuleParam.ruleType = gpMapInfo.ruleType;
		sceneManager.param.gpRuleParam.teamMemberCount = _roomInfo.playerMax / 2;

		if (_ui != null) {
			_ui.setBattleSetting(sceneManager.param.gpRuleParam, gpMapId);
		}
	}

	private void startOpenRoom()
	{
		// Skipped when the session is already open or a sub request is running. Callers that then
		// wait on isExecuteSubFsm may see idle immediately.
		if (_isOpenedSession || isExecuteSubFsm()) {
			return;
		}

		_fsmSub.setState((int)SUB_STATE.OPEN_ROOM);
		_fsmSub.execute();
	}
	
	private void startCloseRoom()
	{
		// Closes only an open session and only from idle. Otherwise the request is dropped, not
		// queued.
		if (!_isOpenedSession || !_fsmSub.isState((int)SUB_STATE.INIT)) {
			return;
		}
		
		_fsmSub.setState((int)SUB_STATE.CLOSE_ROOM);
		_fsmSub.execute();
	}

	private void startClone()
	{
		_fsm.setState((int)STATE.CLONE);
	}

	private void setMemberNumInStation(int memberNum)
	{
		_memberNumInStation = memberNum;
	}
	private int getMemberNumInStation()
	{
		return _memberNumInStation;
	}

	private void resetRecieveData()
	{
		for (int i = 0; i < _recieveDatas.Length; ++i) {
			// Puts every slot back to a fresh PlayerInfo with progress 0, so until peers send
			// again everyone counts as not joined and not fixed. The received seed is cleared as
			// well.
			_recieveDatas[i].playerInfo = NetworkManager.PlayerInfo.create();
			_recieveDatas[i].stateIndex = 0;
		}
		_recieveRandSeed = 0;
	}

	private void setSendRandomSeed(int seed)
	{
		_sendRandSeed = seed;
	}

	// 再戦によって リスタートしてしまった場合のケア.
	private void resetCharacterSelectPanel()
	{
		// Skipped while room settings are open, so the panel's choices survive the return to
		// character select.
		if (_isSettingInRoom) {
			return;
		}

		if (_ui != null) {
			_ui.resetCharacterPanel();
		}
	}

	private void startTeamSelect()
	{
		setIsSettingRoom(false);

		int myIndex = -1;
		int hostIndex = -1;
		int numConnected = 0;
		int maxPlayer = 0;
		uint roomID = 0;

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		myIndex = net.getMyIndex();
		hostIndex = net.getHostIndex();
		numConnected = net.getPlayerCount();
		maxPlayer = _roomInfo.playerMax;
		roomID = _roomInfo.roomId;

		// Slots for this station's members. With myIndex 2 and 2 members, indices become {2, 3,
		// -1}. The array holds at most three members.
		int[] indices = new int[3] { myIndex, INVALID_MEMBER_INDEX, INVALID_MEMBER_INDEX };
		{
			// 一人の場合は陣営数が不足、それ以外の場合はプレイヤー数と陣営数が不足.
			for (int i = 1; i < _memberNumInStation; ++i) {
				indices[i] = myIndex + i;
			}
		}

		MoveSceneParam.GPTeamParam.TEAM_TYPE[] existingTeams = new MoveSceneParam.GPTeamParam.TEAM_TYPE[3] {
			MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID,
			MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID,
			MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID,
		};
		var playerParams = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.networkMultiPlayParam.playerParams;
		// Every occupied station slot starts on the team saved in the first network player param,
		// and the remaining slots stay INVALID. All slots stay INVALID if that array is empty.
		for (int i = 0; i < existingTeams.Length; ++i) {
			if (!playerParams.isValidIndex(0)
			||  !existingTeams.isValidIndex(i)
			) {
				continue;
			}

			if (i < _memberNumInStation) {
				existingTeams[i] = (MoveSceneParam.GPTeamParam.TEAM_TYPE)playerParams[0].team;
			}
			else {
				existingTeams[i] = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
			}
		}

		// Closes every dialog that can be open at this point, then shows the room number and
		// rebuilds the team panel: host marker, the station's players disconnected and reconnected
		// with their starting teams.
		if (_ui != null) {
			// 不要な表示の後始末.
			_ui.closeExitRoomDialog(false);
			_ui.closeExitRoomMessage();
			_ui.closeSearchingDialog();
			_ui.closeConnectDialog();

			// 不要な表示の後始末.
			_ui.hideCaption();
			_ui.hideMapPanel();
			_ui.hideTopPanel();

			// 次へ進む矢印を隠す.
			_ui.hideAllNextArrow();

			closeCharacterSelectUtilityMenus();

			_ui.showRoomNumberPanel(roomID.ToString());
			_ui.showForciblyAsSetSidewaysPanel();
			_ui.setPlayerNum(maxPlayer);
			_ui.setHostPlayerToTeamSelect(hostIndex);
			_ui.disconnectStationPlayerFromTeamSelect(indices);
			_ui.resetTeamPanel();
			_ui.connectStationPlayerToTeamSelect(indices, existingTeams);
			_ui.showTeamPanel();
		}
	}

	private void startEmblemSelect()
	{
		setIsSettingRoom(false);

		int myIndex = -1;
		int hostIndex = -1;
		int numConnected = 0;
		int maxPlayer = 0;

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		myIndex = net.getMyIndex();
		hostIndex = net.getHostIndex();
		numConnected = net.getPlayerCount();
		maxPlayer = _roomInfo.playerMax;

		if (_ui != null) {
			// 不要な表示の後始末.
			_ui.hideCaption();
			_ui.hideTeamPanel();

			// 次へ進む矢印を隠す.
			_ui.hideAllNextArrow();

			_ui.closeForciblyAsSetSidewaysDialog();

			_ui.resetEmblemPanel();
			var sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			// Host and leader markers use the indices from setTeamMemberInfos, which CloneState
			// fills just before entering emblem select. An out-of-range host index skips the host
			// marker.
			if (_teamIndices.isValidIndex(hostIndex)
			&&  _memberIndices.isValidIndex(hostIndex)
			) {
				_ui.setHostPlayerToEmblemSelect(_teamIndices[hostIndex], _memberIndices[hostIndex]);
			}

			// Member index 0 marks a team's first member. If that is this player, the stored
			// emblem ID is set for its team.
			if (_memberIndices.isValidIndex(myIndex)
			&&  _memberIndices[myIndex] == 0
			) {
				_ui.setMyStationHostIsTeamLeader(_teamIndices[myIndex], sceneManager.param.gpNetworkMyEmblemId);
			}

			_ui.showEmblemPanel();
		}
	}

	private void startCharacterSelect()
	{
		int myIndex = -1;
		int hostIndex = -1;
		int numConnected = 0;
		int maxPlayer = 0;

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		myIndex = net.getMyIndex();
		hostIndex = net.getHostIndex();
		numConnected = net.getPlayerCount();
		maxPlayer = _roomInfo.playerMax;

		if (_ui != null) {
			// 不要な表示の後始末.
			_ui.hideCaption();
			_ui.hideEmblemPanel();

			// 次へ進む矢印を隠す.
			_ui.hideAllNextArrow();

			closeTeamEmblemSelectUtilityMenus();

			// Slots are rebuilt only when not returning from room settings. Each station member
			// maps to panel index member*2 + team, so team 1, member 2 gives 5, and the two teams
			// alternate across the panels.
			if (!_isSettingInRoom) {
				int[] settingIndices = new int[3] { -1, -1, -1 };
				for (int i = 0; i < _memberNumInStation; ++i) {
					int recieveDataIdx = myIndex + i;
					if (!_memberIndices.isValidIndex(recieveDataIdx)) {
						continue;
					}

					settingIndices[i] = _memberIndices[recieveDataIdx] * 2 + _teamIndices[recieveDataIdx];
				}

				var param = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;

				_ui.connectStationPlayerToCharacterSelect(settingIndices, param.networkCharacterParams);

				// The host's panel uses the same member*2 + team formula.
				int hostDispIdx = _memberIndices[hostIndex] * 2 + _teamIndices[hostIndex];
				_ui.setHostPlayerToCharacterSelect(hostDispIdx);
				_ui.setAllEmblemIconsToCharacterSelect();
			}

			_ui.showCharacterPanel();
		}
	}

	private bool onSendSceneState(int playerIndex, ref byte sceneStateIndex)
	{
		// Reports 0 while disconnecting or in error, which peers' recieveData reads as not joined.
		// Otherwise it reports the packed progress byte.
		if (_fsm.isState((int)STATE.DISCONNECT)
		||  _fsm.isState((int)STATE.ERROR)
		||  _fsm.isState((int)STATE.ERROR_ROOM_MAX)
		) {
			sceneStateIndex = 0;
		}
		else {
			sceneStateIndex = getTotalStateIndex();
		}

		return true;
	}

	private bool onSendPlayerInfo(int subIndex, ref NetworkManager.PlayerInfo playerInfo)
	{
		// Returns false when any selection panel is missing or the sub index maps to no player.
		if (_ui == null
		||  _ui.characterSelectPanel == null
		||  _ui.emblemSelectPanel == null
		||  _ui.teamSelectPanel == null
		) {
			return false;
		}

		int playerIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getPlayerIndex(subIndex);
		if (playerIndex == INVALID_MEMBER_INDEX) {
			return false;
		}

		// 当該要素が取れない場合は、生成スペースの無いパネルを指定しているということになる.
		var characterType = CharacterInfoTypedef.CONTENT_TYPE.INVALID;
		// 255 and 65535 stand for no character and no accessory when the panel slot or its
		// selection is missing. statusId then stays 0.
		byte characterId = 255;
		var acceType = TopKnotInfoTypedef.CONTENT_TYPE.INVALID;
		ushort acceId = 65535;
		var statusId = 0;

		// Same panel index formula as startCharacterSelect: member*2 + team.
		int settingIdx = _memberIndices[playerIndex] * 2 + _teamIndices[playerIndex];

		var characterInfo = _ui.characterSelectPanel.getCharacterInfo(settingIdx);
		if (characterInfo != null
		&&  characterInfo.characterList != null
		&&  characterInfo.topKnotList != null
		&&  characterInfo.cassetteList != null
		) {
			var charaData = characterInfo.characterList.getSelectedCharaInfo();
			var acceData = characterInfo.topKnotList.getSelectedTopKnotInfo();
			statusId = characterInfo.characterParam.statusId;

			if (charaData != null) {
				characterType = charaData.contentType;
				characterId = charaData.charId;
			}

			if (acceData != null) {
				acceType = acceData.contentType;
				acceId = acceData.topKnotId;
			}
		}

		// The team is read from the team panel by player index and then selects that team's
		// emblem.
		int teamType = _ui.teamSelectPanel.getTeamIndex(playerIndex);

		EmblemDataManager.EmblemID emblemId = _ui.emblemSelectPanel.getEmblemId(teamType);

		playerInfo.characterId.contentType = characterType;
		playerInfo.characterId.characterId = characterId;
		playerInfo.topKnotId.contentType = acceType;
		playerInfo.topKnotId.topKnotId = acceId;
		playerInfo.statusId = (uint)statusId;
		playerInfo.setTeamType(teamType);
		playerInfo.emblemId = emblemId.emblemId;

		bool isFixed = false;
		bool isGotoNext = false;
		// The UI works out isFixed and isGotoNext for the current screen; peers read them in
		// isFixGotoNext.
		_ui.getFixState(playerIndex, teamType, settingIdx, _isSettingInRoom, out isFixed, out isGotoNext);
		playerInfo.isFixed = isFixed;
		playerInfo.isGotoNext = isGotoNext;

		return true;
	}

	private bool onSendCtrlEnable(int subIndex, ref bool isEnable)
	{
		// 一人入場の場合は、自分の情報のみ、クローンデータに入れる.
		if (subIndex < _memberNumInStation)
		{
			// Example with two members per station: sub indices 0 and 1 report enabled, and index
			// 2 reports disabled.
			isEnable = true;
			return true;
		}

		// クローンデータには入れず、更新もしない想定.
		isEnable = false;
		return true;
	}

	private bool onSendRandSeed(ref int seed)
	{
		seed = _sendRandSeed;
		return true;
	}

	private bool onSendInputDelay(ref byte inputDelay)
	{
		inputDelay = _sendInputDelay;
		return true;
	}

	// ネットワークマネージャからのコールバック.
	private void onRecieveSceneState(int playerIndex, byte sceneStateIndex)
	{
		// Player indices outside the six receive slots are dropped.
		if (_recieveDatas == null
		||  !_recieveDatas.isValidIndex(playerIndex)
		) {
			return;
		}

		_recieveDatas[playerIndex].stateIndex = sceneStateIndex;
	}

	// ネットワークマネージャからのコールバック.
	private void onRecievePlayerInfo(int playerIndex, NetworkManager.PlayerInfo playerInfo)
	{
		if (_recieveDatas == null
		||  !_recieveDatas.isValidIndex(playerIndex)
		) {
			return;
		}

		_recieveDatas[playerIndex].playerInfo = playerInfo;
	}

	private void onRecieveRandSeed(int seed)
	{
		_recieveRandSeed = seed;
	}

	private void onRecieveInputDelay(byte inputDelay)
	{
		_recieveInputDelay = inputDelay;
	}

	// ネットワークマネージャからのコールバック.
	private void onDisconnectByOS()
	{
		// Parks in WAIT_UI until the player confirms; DECIDE_EXIT_ROOM_MESSAGE then goes back to
		// the top.
		if (_ui != null) {
			_ui.showExitRoomMessage();
		}
		_fsm.setState((int)STATE.WAIT_UI);
	}

	private void onDecideConfirmationRules()
	{
		if (_ui == null) {
			return;
		}

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Host: a press while the battle-setting panel is shown only hides it. Otherwise the
		// current parameters are backed up for onCancelRuleSettings, and the rule editor opens
		// seeded with _roomInfo's values.
		if (net.isHost) {
			if (_ui != null) {
				// ゲーム設定画面表示中.
				if (_ui.isShowBattleSettingPanel()) {
					_ui.setBattleSettingPanelDisplay(false);
					return;
				}
				else {
					closeCharacterSelectUtilityMenus();

					// ゲーム設定画面達への移行.

					_ui.hideCharacterPanel();

					// 他セレクタからの移行中に、ゲーム設定画面が閉じきる前に推移することがあるため、
					// 一度明示的に非表示化.
					_ui.hideRuleSetting();
					_ui.hideMapPanel();

					if (_ui.characterSelectPanel != null) {
						_ui.characterSelectPanel.isSetting = true;
					}
				}
			}

			setIsSettingRoom(true);

			UIUtility.playUISE("SE_sys_cmn_00");

			GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

			// ルールのバックアップ.
			_oldGPRule = sceneManager.param.gpRuleParam;
			_oldRule = sceneManager.param.ruleParam;
			_oldMap = sceneManager.param.mapParam;

			// ルール設定の値を一時的に保持.
			sceneManager.param.ruleParam = _roomInfo.getRule();
			sceneManager.param.multiplayParam.maxPlayer = _roomInfo.playerMax;
			sceneManager.param.mapParam.gpMapId = _roomInfo.getGpMap();

			if (_ui != null) {
				_ui.showRuleSetting(true);
			}

			return;
		}

		// Client: toggles the battle-setting panel and requests fresh room info when
		// startGetRoomInfoLimited allows it.
		_ui.switchBattleSettingPanelDisplay();

		startGetRoomInfoLimited();
	}

	private void showUtilityMenuDialog()
	{
		if (_ui != null) {
			_ui.showUtilityMenuDialog();
		}
	}

	private void showForciblyAsSetSideways()
	{
		if (_ui != null) {
			_ui.openForciblyAsSetSidewaysDialog();
		}
	}

	private void onDecideForciblyAsSetSideways()
	{
		// Switches all input assignments to single mode, then closes the dialog.
		forciblyAsSetSideways();

		if (_ui != null) {
			_ui.closeForciblyAsSetSidewaysDialog();
		}
	}

	private void onDecideRuleSettings()
	{
		if (_ui == null) {
			return;
		}

		// 共有値に保存.
		_ui.setRuleInfo();
		// After setRuleInfo stores the editor's values, the map panel follows; onDecideStageSelect
		// completes the flow.
		_ui.hideRuleSetting();
		_ui.showMapPanel();
	}

	private void onCancelRuleSettings()
	{
		if (_ui != null) {
			_ui.hideRuleSetting();
			_ui.showUtileButtonPanel();
		}

		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Restores the values backed up by onDecideConfirmationRules. startCharacterSelect runs
		// while _isSettingInRoom is still true, so existing slots are not rebuilt, and only then
		// is the flag cleared.
		sceneManager.param.gpRuleParam = _oldGPRule;
		sceneManager.param.ruleParam = _oldRule;
		sceneManager.param.mapParam = _oldMap;

		// ゲーム設定画面からキャラクター決定まで戻る.
		startCharacterSelect();
		setIsSettingRoom(false);
	}

	private void onDecideStageSelect()
	{
		if (_ui == null) {
			return;
		}

		// 共有値に保存.
		_ui.setStageInfo();

		_ui.hideMapPanel();
		// The caller, CloneState, then moves to WAIT_SET_ROOM_INFO to publish the new settings.
		startCharacterSelect();
	}

	private void onCancelStageSelect()
	{
		if (_ui == null) {
			return;
		}

		_ui.hideMapPanel();
		_ui.showRuleSetting(_isSettingInRoom);
	}

	private void startGetRoomInfoLimited()
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Only clients in the clone phase may request, one request at a time and not until
		// GET_SET_ROOM_INFO_API_LIMIT has run out.
		if (!net.isClone
		||  net.isHost
		||  isExecuteSubFsm()
		||  _waitApiTimer > 0.0f
		) {
			return;
		}

		startGetRoomInfo();
	}

	private void initPlayerCount() {
		// Zeroing both counts makes the next updatePlayerCount act, and names are read at once.
		_tmpPlayerCount = 0;
		_tmpNicknameCount = 0;
		updatePlayerName();
	}

	// 人数が増減した場合、ルーム情報を更新し、ホスト表示を更新する.
	private bool updatePlayerCount(int playerCount)
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// Names refresh whenever the count differs from the last one seen, even when room info
		// cannot be updated now.
		if (_tmpNicknameCount != playerCount) {
			_tmpNicknameCount = playerCount;
			updatePlayerName();
		}

		// Room info is left alone when the count is unchanged, a sub request runs, the API limit
		// is active, or the host index is outside 0–5. _tmpPlayerCount is then not updated, so the
		// change is tried again next frame.
		if (_tmpPlayerCount == playerCount
		||  isExecuteSubFsm()
		||  !canChangeRoomInfo()
		||  net.getHostIndex() < 0
		||  net.getHostIndex() >= 6
		) {
			return false;
		}

		_tmpPlayerCount = playerCount;

		// Only the host publishes the new count, but every peer refreshes its host markers.
		// Returning true lets CloneState clear received data after a join or leave.
		if (net.isHost) {
			startSetRoomInfo();
		}

		updateHostPlayer();

		return true;
	}

	private void updatePlayerName()
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		for (int i = 0; i < _nicknames.Length; ++i) {
			// Reads all six slots, empty ones included.
			_nicknames[i] = net.getPlayerScreenName(i);
		}
	}

	private void updateHostPlayer()
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int hostIndex = net.getHostIndex();

		if (_ui != null) {
			_ui.setHostPlayerToTeamSelect(hostIndex);

			// The emblem and character host markers need team and member indices, so they are
			// skipped while the host slot is out of range.
			if (_teamIndices.isValidIndex(hostIndex)
			&&  _memberIndices.isValidIndex(hostIndex)
			) {
				_ui.setHostPlayerToEmblemSelect(_teamIndices[hostIndex], _memberIndices[hostIndex]);
				_ui.setHostPlayerToCharacterSelect(_memberIndices[hostIndex] * 2 + _teamIndices[hostIndex]);
			}
		}
	}

	private void startSetRoomInfo()
	{
		// Follows the same one-at-a-time rule and API timer as startGetRoomInfo.
		if (isExecuteSubFsm()) {
			return;
		}

		_waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;

		_fsmSub.setState((int)SUB_STATE.SET_ROOM_INFO);
		_fsmSub.execute();
	}

	private void startReClone()
	{
		_fsm.setState((int)STATE.RE_CLONE);
	}

	private void startDisconnect(DISCONNECT_REASON reason)
	{
		// DisconnectState reads this reason when it picks its branch.
		_disconnectReason = reason;
		_fsm.setState((int)STATE.DISCONNECT);
	}

	private DISCONNECT_REASON getDisconnectReason()
	{
		return _disconnectReason;
	}

	private void recieveDatasToTeamUI()
	{
		if (_ui == null) {
			return;
		}

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = net.getMyIndex();

		for (int i = 0; i < _recieveDatas.Length; ++i) {
			// This station's own slots only receive names; their selections come from the local
			// panels.
			if (i >= myIndex && i < myIndex + _memberNumInStation) {
				setPlayerNameFromNicknameToTeam(i);
				continue;
			}

			CharacterDataManager.CharacterID charaId = CharacterDataManager.CharacterID.INVALID_ID;
			CharacterDataManager.TopKnotID acceId = CharacterDataManager.TopKnotID.INVALID_ID;
			uint statusId = 0;
			MoveSceneParam.GPTeamParam.TEAM_TYPE team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
			EmblemDataManager.EmblemID emblem = EmblemDataManager.EmblemID.INVALID_ID;
			bool isJoin = false;
			bool isFix = false;

			recieveData(i, out charaId, out acceId, out statusId, out team, out emblem, out isJoin, out isFix);

			// When isJoin is false, the name is cleared below.
			_ui.setOtherPlayerDisplayTeamInfo(i, isJoin, team, isFix);

			if (isJoin) {
				setPlayerNameFromNicknameToTeam(i);
			}
			else {
				_ui.setPlayerNameToTeamSelect(i, string.Empty, LocaleManager.LANGUAGE.EN_US);
			}
		}
	}

	private void recieveDatasToEmblemUI()
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = net.getMyIndex();

		int[] memberIndices = new int[2] { 0, 0 };

		if (_ui != null) {
			for (int i = 0; i < _recieveDatas.Length; ++i) {
				// This station's slots, and any slot whose member index is non-zero, are placed by
				// _teamIndices and _memberIndices. The rest are placed in arrival order per team,
				// counted in memberIndices. Example: after a local team-0 slot, the next team-0
				// arrival takes position 1.
				if (i >= myIndex && i < myIndex + _memberNumInStation
				||  _memberIndices[i] != 0
				) {
					int idx = _teamIndices[i];
					setPlayerNameFromNicknameToEmblem(i, idx, _memberIndices[i]);
					if (memberIndices.isValidIndex(idx)) {
						memberIndices[idx]++;
					}
				}
				else {
					CharacterDataManager.CharacterID charaId = CharacterDataManager.CharacterID.INVALID_ID;
					CharacterDataManager.TopKnotID acceId = CharacterDataManager.TopKnotID.INVALID_ID;
					uint statusId = 0;
					MoveSceneParam.GPTeamParam.TEAM_TYPE team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
					EmblemDataManager.EmblemID emblem = EmblemDataManager.EmblemID.INVALID_ID;
					bool isJoin = false;
					bool isFix = false;

					recieveData(i, out charaId, out acceId, out statusId, out team, out emblem, out isJoin, out isFix);

					int teamIndex = (int)team;

					// Slots whose received team is not 0 or 1 are skipped.
					if (!memberIndices.isValidIndex(teamIndex)) {
						continue;
					}

					_ui.setOtherDisplayEmblemInfo(teamIndex, isJoin, emblem, isFix);

					setPlayerNameFromNicknameToEmblem(i, teamIndex, memberIndices[teamIndex]++);
				}
			}
		}
	}

	private void recieveDatasToCharacterUI()
	{
		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = net.getMyIndex();

		if (_ui != null) {
			for (int i = 0; i < _recieveDatas.Length; ++i) {
				// Each slot's panel index is member*2 + team. Own slots get only their name; other
				// slots also get their received selections.
				int settingIdx = _memberIndices[i] * 2 + _teamIndices[i];
				if (i >= myIndex && i < myIndex + _memberNumInStation) {
					setPlayerNameFromNicknameToCharacter(i, settingIdx);
				}
				else {
					CharacterDataManager.CharacterID charaId = CharacterDataManager.CharacterID.INVALID_ID;
					CharacterDataManager.TopKnotID acceId = CharacterDataManager.TopKnotID.INVALID_ID;
					uint statusId = 0;
					MoveSceneParam.GPTeamParam.TEAM_TYPE team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
					EmblemDataManager.EmblemID emblem = EmblemDataManager.EmblemID.INVALID_ID;
					bool isJoin = false;
					bool isFix = false;

					recieveData(i, out charaId, out acceId, out statusId, out team, out emblem, out isJoin, out isFix);

					_ui.setOtherPlayerDisplayInfo(settingIdx, isJoin, charaId, acceId, statusId, isFix);

					setPlayerNameFromNicknameToCharacter(i, settingIdx);
				}
			}
		}
	}

	private void recieveData(int idx, out CharacterDataManager.CharacterID charaId, out CharacterDataManager.TopKnotID acceId, out uint statusId, out MoveSceneParam.GPTeamParam.TEAM_TYPE team, out EmblemDataManager.EmblemID emblem, out bool isJoin, out bool isFix)
	{
		charaId = CharacterDataManager.CharacterID.INVALID_ID;
		acceId = CharacterDataManager.TopKnotID.INVALID_ID;
		statusId = 0;
		team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		emblem = EmblemDataManager.EmblemID.INVALID_ID;
		isJoin = false;
		isFix = false;

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = net.getMyIndex();

		FixedArraySByte8 myNetData = net.getPlayerIndices();
		// Leaves the invalid defaults for this station's own slots, for indices the network array
		// does not cover, and for empty slots (-1).
		if (idx >= myIndex && idx < myIndex + _memberNumInStation
		||  (!myNetData.isValidIndex(idx)
		||   myNetData[idx] == -1)
		) {
			return;
		}

		int totalStateIndex = getTotalStateIndex();
		RecieveData recieveData = _recieveDatas[idx];

		charaId = recieveData.playerInfo.characterId;
		acceId = recieveData.playerInfo.topKnotId;
		statusId = recieveData.playerInfo.statusId;
		team = recieveData.playerInfo.gpTeamType;
		// Emblems are treated as built-in; only the ID travels in PlayerInfo.
		emblem.contentType = GPBattleEmblemInfoTypedef.CONTENT_TYPE.BUILTIN;
		emblem.emblemId = (byte)recieveData.playerInfo.emblemId;

		// Joined means any non-zero progress. Fixed means the peer is on our screen and fixed, or
		// is already further on. Example: ours is 0x38 and a peer's is 0x39, so it counts as
		// fixed.
		isJoin = recieveData.stateIndex != 0;
		isFix = (recieveData.playerInfo.isFixed && recieveData.stateIndex == totalStateIndex)	// 自分がまだ見れていないが、相手が確定している
		     || recieveData.stateIndex > totalStateIndex;								// 自分がまだ見れていないが、先の画面での新キャラクター入場
	}

	private void isFixGotoNext(out bool isAllFix, out bool isGotoNext)
	{
		// Goes through each player in the network's index list. Another station's player who is
		// past our progress byte sets both outputs at once. Any player behind us or not fixed
		// zeroes the count and stops the loop. Otherwise isGotoNext is set if any player asked to
		// continue.
		byte totalStateIndex = getTotalStateIndex();

		isAllFix = false;
		isGotoNext = false;

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = net.getMyIndex();
		// lastMyIndex is the player index of this station's last member. Indices from myIndex to
		// lastMyIndex are left out of the check for players who are ahead.
		int lastMyIndex = net.getPlayerIndex(_memberNumInStation-1);

		FixedArraySByte8 netIndices = net.getPlayerIndices();
		int validIndexCount = 0;
		for (int i = 0; i < netIndices.Length; ++i)
		{
			sbyte idx = netIndices[i];
			if (!_recieveDatas.isValidIndex(idx))
			{
				continue;
			}

			++validIndexCount;
			var recieveData = _recieveDatas[idx];
			if (idx < myIndex || idx > lastMyIndex) {
				if (recieveData.stateIndex > totalStateIndex) {
					isAllFix = true;
					isGotoNext = true;
					return;
				}
			}

			if(recieveData.stateIndex < totalStateIndex				// 相手がまだ自分の画面に来ていないか.
				|| !recieveData.playerInfo.isFixed						// 来ているが、確定状態ではないか.
			) {
				validIndexCount = 0;		// ループしきったと判定させないため.
				break;
			}

			if (recieveData.playerInfo.isGotoNext) {
				isGotoNext = true;
			}
		}

		// Needs more than one counted player, so a lone player never reads as all fixed.
		isAllFix = validIndexCount > 1;
	}

	private void getTeamMenbersStatus(out bool isAllFix, out bool isGotoNext, out bool canGotoNext)
	{
		isAllFix = false;
		isGotoNext = false;
		canGotoNext = false;

		isFixGotoNext(out isAllFix, out isGotoNext);

		int existingCount = 0;
		// canGotoNext holds only when exactly half of the first playerMax slots chose TEAM_01: 2
		// of 4, or 3 of 6.
		int totalMemberCount = _roomInfo.playerMax;
		for (int i = 0; i < totalMemberCount; ++i) {
			if (!_recieveDatas.isValidIndex(i)) {
				continue;
			}

			var recieveData = _recieveDatas[i];
			if (recieveData.playerInfo.gpTeamType == MoveSceneParam.GPTeamParam.TEAM_TYPE.TEAM_01) {
				++existingCount;
			}
		}

		if (existingCount == (totalMemberCount / 2)) {
			canGotoNext = true;
		}
	}

	private void getPlayersStatus(out bool isAllFix, out bool isGotoNext, out bool canGotoNext)
	{
		canGotoNext = false;

		isFixGotoNext(out isAllFix, out isGotoNext);

		// Fails as soon as two players on the same team share a character ID or a status ID. The
		// pairwise scan covers the first playerMax slots.
		int totalMemberCount = _roomInfo.playerMax;
		for (int i = 0; i < totalMemberCount - 1; ++i) {
			if (!_recieveDatas.isValidIndex(i)) {
				continue;
			}

			var compareSrc = _recieveDatas[i];

			for (int j = i + 1; j < totalMemberCount; ++j) {
				if (!_recieveDatas.isValidIndex(j)) {
					continue;
				}

				var compareDst = _recieveDatas[j];

				if (compareSrc.playerInfo.gpTeamType != compareDst.playerInfo.gpTeamType) {
					continue;
				}

				if (compareSrc.playerInfo.characterId == compareDst.playerInfo.characterId
				||  compareSrc.playerInfo.statusId == compareDst.playerInfo.statusId
				) {
					canGotoNext = false;
					return;
				}
			}
		}

		canGotoNext = true;
	}

	private void startGotoBattle()
	{
		// Starts the battle chain at WAIT_SUB_STATE_FOR_CLOSE_ROOM, which waits for idle before
		// closing the room.
		_fsm.setState((int)STATE.WAIT_SUB_STATE_FOR_CLOSE_ROOM);
	}

	//! @brief プレイヤー名をニックネームからセットします.
	//! @param playerIndex   プレイヤー番号
	private void setPlayerNameFromNicknameToTeam(int playerIndex)
	{
		// Out-of-range indices are ignored.
		if (!_nicknames.isValidIndex(playerIndex)) {
			return;
		}

		var nickname = _nicknames[playerIndex];
		if (_ui != null) {
			_ui.setPlayerNameToTeamSelect(playerIndex, nickname.name, nickname.lang);
		}
	}

	//! @brief プレイヤー名をニックネームからセットします.
	//! @param playerIndex   プレイヤー番号
	//! @param memberIndex   チーム エリアのインデックス.
	private void setPlayerNameFromNicknameToEmblem(int playerIndex, int teamIndex, int memberIndex)
	{
		if (!_nicknames.isValidIndex(playerIndex)) {
			return;
		}

		var nickname = _nicknames[playerIndex];
		if (_ui != null) {
			_ui.setPlayerNameToEmblemSelect(nickname.name, nickname.lang, teamIndex, memberIndex);
		}
	}

	//! @brief プレイヤー名をニックネームからセットします.
	//! @param playerIndex   プレイヤー番号
	//! @param displayIndex  キャラ パネルのインデックス.
	private void setPlayerNameFromNicknameToCharacter(int playerIndex, int displayIndex)
	{
		if (!_nicknames.isValidIndex(playerIndex)) {
			return;
		}

		var nickname = _nicknames[playerIndex];
		if (_ui != null) {
			_ui.setPlayerNameToCharacterSelect(displayIndex, nickname.name, nickname.lang);
		}
	}

	private void setTeamMemberInfos()
	{
		// Member positions are handed out per team in player-index order. Example: teams {0,1,0,1}
		// with playerMax 4 give member indices {0,0,1,1}. Slots at or beyond playerMax, or with a
		// team outside 0–1, get -1.
		int maxPlayer = _roomInfo.playerMax;
		int[] teamCount = new int[2];
		for (int i = 0; i < _recieveDatas.Length; ++i) {
			int teamType = _recieveDatas[i].playerInfo.getTeamType();
			if (teamCount.isValidIndex(teamType)
			&&  i < maxPlayer
			) {
				_teamIndices[i] = teamType;
				_memberIndices[i] = teamCount[teamType];
				++teamCount[teamType];
			}
			else {
				_teamIndices[i] = INVALID_MEMBER_INDEX;
				_memberIndices[i] = INVALID_MEMBER_INDEX;
			}
		}
	}

	private byte getTotalStateIndex()
	{
		// Packs progress into one byte. The upper nibble is the main index minus SEARCH_ROOM's,
		// floored at 0; the lower nibble is CloneState's inner index, or 0 elsewhere. If add
		// numbers states from 0, CLONE is 3 past SEARCH_ROOM and team select is inner index 8,
		// giving 0x38; GOTO_BATTLE gives 0xB0.
		int thisStateIndex = _fsm.curStateIndex;
		byte totalStateIndex = (byte)Mathf.Max(thisStateIndex - _lastIgnoreState, 0);

		byte innerStateIndex = getInnerStateIndex(thisStateIndex);

		// 上位4bitで大まかなプロセス, 下位4bitで同一ステート内の遷移を管理できる構成とする.
		totalStateIndex <<= 4;
		// The compound shift above keeps only the low eight bits of the byte, so only differences
		// up to 15 fit in the upper nibble.
		totalStateIndex |= innerStateIndex;

		return totalStateIndex;
	}

	private byte getInnerStateIndex(int stateIdx)
	{
		// Main states without a nested state, and nested states other than CloneState, contribute
		// 0.
		if (!_innerStates.isValidIndex(stateIdx)) {
			return 0;
		}

		AbstractState innerState = _innerStates[stateIdx];
		if (innerState == null) {
			return 0;
		}

		return (byte)innerState.curStateIndex;
	}

	private bool canChangeRoomInfo()
	{
		// Room info may change only after GET_SET_ROOM_INFO_API_LIMIT has run out since the last
		// get or set.
		return _waitApiTimer <= 0.0f;
	}

	private void copyParamToNetParam()
	{
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		int myIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getMyIndex();
		int dstIdx = 0;

		for (int i = 0; i < sceneManager.param.multiplayParam.playerParams.Length; ++i) {
			// Copies this station's own player params, in order, into networkMultiPlayParam
			// starting at slot 0. startTeamSelect later reads slot 0's team from there.
			if (i >= myIndex && i < myIndex + _memberNumInStation
			&&  sceneManager.param.networkMultiPlayParam.playerParams.isValidIndex(dstIdx)
			) {
				sceneManager.param.networkMultiPlayParam.playerParams[dstIdx] = sceneManager.param.multiplayParam.playerParams[i];
				++dstIdx;
			}
		}
	}

	// チーム・エンブレム・キャラの作成中に 1人退室.
	public void forciblyAsSetSideways()
	{
		// 強制的に一人プレイクライアントに.
		SingletonBaseWithGameObject<InputAdapter>.getInstance().setAllAssignmentModeSingle();
	}

	private void setNetQualities()
	{
		if (_ui == null
		||  _ui.characterSelectPanel == null
		) {
			return;
		}

		NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Gives every slot its panel index and network quality, with a flag that is false for this
		// station's own slots and true for the others.
		for (int i = 0; i < 6; ++i) {
			if (!_teamIndices.isValidIndex(i)
			||  !_memberIndices.isValidIndex(i)
			) {
				continue;
			}

			int settingIdx = _memberIndices[i] * 2 + _teamIndices[i];

			int myIndex = net.getMyIndex();
			bool isMyStation = true;
			if (i >= myIndex && i < myIndex + _memberNumInStation) {
				isMyStation = false;
			}

			_ui.characterSelectPanel.setDispNetQuality(settingIdx, isMyStation, net.getPlayerQuality(i));
		}
	}

	private void closeCharacterSelectUtilityMenus()
	{
		if (_ui == null) {
			return;
		}

		// Closes everything the character screen can have open.
		_ui.hideRuleUtililePanel();
		_ui.hideUtileButtonPanel();
		_ui.closeForciblyAsSetSidewaysDialog();
		_ui.closeUtilityMenuDialog();
		_ui.setBattleSettingPanelDisplay(false);
	}

	private void closeTeamEmblemSelectUtilityMenus()
	{
		if (_ui == null) {
			return;
		}

		_ui.hideForciblyAsSetSidewaysPanel();
		_ui.closeForciblyAsSetSidewaysDialog();
	}

	private void setIsSettingRoom(bool isSetting)
	{
		_isSettingInRoom = isSetting;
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

	//------------------
	// innerFsm
	//------------------
	private abstract class AbstractState : IFsmState
	{
		/// <summary>
		/// Base for nested main states. It keeps the UI and the owning scene for subclasses, which
		/// can reach the scene's private members because they are nested inside it.
		/// </summary>
		private string _name = string.Empty;
		private GPLocalNetReadyUI _ui;
		private GPLocalNetReadyScene _parent;

		public AbstractState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parent)
		{
			_name = stateName;
			_ui = readyUI;
			_parent = parent;
		}

		public string name
		{
			get { return _name; }
		}

		/// <summary>
		/// Becomes the low nibble of the progress byte. It is 0 unless overridden, and only
		/// CloneState overrides it.
		/// </summary>
		public virtual int curStateIndex
		{
			get { return 0; }
		}

		protected GPLocalNetReadyUI ui
		{
			get { return _ui; }
		}

		protected GPLocalNetReadyScene parent
		{
			get { return _parent; }
		}

		public abstract void entry(FsmSystem fsm);

		public abstract FsmSystem.ACTION execute(FsmSystem fsm);

		public abstract void exit(FsmSystem fsm);
	}

	private class CreateRoomState : AbstractState,
		GPLocalNetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Station mode chosen on the first panel; it is applied when the rules are decided.
		/// </summary>
		private bool _isMultiMembersInStation = false;

		public CreateRoomState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parent)
			: base(stateName, readyUI, parent)
		{
		}

		public override void entry(FsmSystem fsm)
		{
			if (ui != null) {
				ui.showStationConnectPanel();
			}
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
		}

		public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg) {
				// Both choices go on to rule settings and differ only in this flag.
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_ONE_CONTROLLER:		// 1人1端末.
					_isMultiMembersInStation = false;
					if (ui != null) {
						ui.hideStationConnectPanel();
						ui.showRuleSetting(false);
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_MULTI_CONTROLLER:	// 全員分の端末.
					_isMultiMembersInStation = true;
					if (ui != null) {
						ui.hideStationConnectPanel();
						ui.showRuleSetting(false);
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.CANCEL_STATION_CONNECT_SETTING:	// 上記のキャンセル.
					if (ui != null) {
						ui.hideStationConnectPanel();
					}
					if (parent != null) {
						parent.backToTop();
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
					if (ui != null) {
						ui.hideRuleSetting();
						ui.setRuleInfo();
						ui.showMapPanel();
					}
					if (parent != null) {
						// With several controllers, half the players share one station: 6 players
						// give 3 members. Otherwise there is 1 member.
						int memberNum = 1;
						if (_isMultiMembersInStation) {
							memberNum = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.maxPlayer / 2;
						}
						parent.setMemberNumInStation(memberNum);
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
					if (ui != null) {
						ui.hideRuleSetting();
						ui.showStationConnectPanel();
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
					onDecideStageSelect();
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
					if (ui != null) {
						ui.hideMapPanel();
						ui.showRuleSetting(false);
					}
					break;
			}
		}

		private void onDecideStageSelect()
		{
			// Creates the room. Counters are zeroed, room info is built from the settings and
			// passed to createGpLocalRoom by ref, and that info is then applied before
			// READY_FOR_SEARCH_OR_CREATE waits for ready.
			if (parent == null) {
				return;
			}

			// ストアされた値を取得.

			if (ui != null) {
				ui.setStageInfo();
			}
			NetworkManager.RoomGameInfo roomInfo;
			roomInfo = new NetworkManager.RoomGameInfo();

			// Create ルーム情報
			parent.initPlayerCount();
			parent.getRoomInfoFromSetting(ref roomInfo);

			// Room 作成
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			net.createGpLocalRoom(ref roomInfo);
			parent.setSettingFromRoomInfo(roomInfo);

			if (ui != null) {
				// GPゲーム設定表示.
				ui.setBattleSetting(SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.gpRuleParam, roomInfo.getGpMap());
			}

			// チーム選択開始待ち.
			parent.startReadyForSearchOrCreate();
		}
	}

	private class SearchRoomState : AbstractState,
		GPLocalNetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Inner states: WAIT_UI waits for keyboard decisions, SEARCH_ROOM_BY_NAME runs one search,
		/// WAIT_FOR_RESEARCH pauses before a retry, and END is reached after joining or leaving.
		/// </summary>
		private readonly State STATE;

		private const int ROOM_INFO_BUFFER_SIZE = 10;
		private const uint ROOM_NUMBER_MAX_DIGIT = 4;	// 4桁.

		private const int WAIT_CHANGE_NET_STATE = 1;

		/// <summary>
		/// Number of retries after the first search. With 3 retries and 7 seconds between them, up
		/// to four searches run before the not-found notice.
		/// </summary>
		private const int SEARCH_RETRY_COUNT = 3;
		private const float RESEARCH_WAIT_TIME = 7.0f;
		private float _researchTimer = 0.0f;

		private FsmSystem _fsm = new FsmSystem();

		private SearchedRoomInfo[] _tmpRoomInfos = new SearchedRoomInfo[ROOM_INFO_BUFFER_SIZE];
		private int _researchCount = SEARCH_RETRY_COUNT;

		public SearchRoomState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parent)
			: base(stateName, readyUI, parent)
		{
			_fsm.init(5);
			STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
			STATE.WAIT_UI = _fsm.add(new FsmState("waitUI", null, null, null));
			STATE.SEARCH_ROOM_BY_NAME = _fsm.add(new FsmState("searchRoomByName",		new FsmState.Entry(entrySearchRoomByName), new FsmState.Execute(execSearchRoomByName), null));
			STATE.WAIT_FOR_RESEARCH = _fsm.add(new FsmState("waitForResearch",			new FsmState.Entry(entryWaitForResearch), new FsmState.Execute(execWaitForResearch), null));
			STATE.END = _fsm.add(new FsmState("end", null, null, null));
			_fsm.execute();
		}

		private struct State
		{
			public int INIT;
			public int WAIT_UI;
			public int SEARCH_ROOM_BY_NAME;
			public int WAIT_FOR_RESEARCH;
			public int END;
		}

		private int notFoundMessage	{ get { return (int)GPLocalNetReadyUI.NOTIFICATION_MESSAGE.GP_BATTLE_ROOM_NOT_FOUND_BY_NAME; } }

		public override void entry(FsmSystem fsm)
		{
			// Each entry restarts the retry budget and opens the keyboard for a four-digit room
			// number.
			_researchCount = SEARCH_RETRY_COUNT;
			_researchTimer = RESEARCH_WAIT_TIME;

			if (ui != null) {
				ui.showSoftwareKeyboardDialog(ROOM_NUMBER_MAX_DIGIT);
			}

			_fsm.setState(STATE.WAIT_UI);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();
		}

		public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg) {
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_INPUT_ROOM_NUMBER:	// ルーム探しへ.
					// Decisions are acted on only in WAIT_UI, so repeated presses during a search
					// are ignored.
					if (_fsm.isState(STATE.WAIT_UI)) {
						if (ui != null) {
							ui.closeSoftwareKeyboardDialog();

							string roomNo = ui.getSearchRoomNumber();

							// ルームナンバーを入れずにOKの場合は、ルーム無しへ.

							if (string.IsNullOrEmpty(roomNo)) {
								// Empty input shows a notice and stays in WAIT_UI.
								ui.showNoRoomNotification((int)GPLocalNetReadyUI.NOTIFICATION_MESSAGE.GP_BATTLE_ROOM_FULL);
								_fsm.setState(STATE.WAIT_UI);
								return;
							}
						}

						_fsm.setState(STATE.SEARCH_ROOM_BY_NAME);
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.CANCEL_INPUT_ROOM_NUMBER:	// トップに戻る.
					if (_fsm.isState(STATE.WAIT_UI)) {
						if (ui != null) {
							ui.closeSoftwareKeyboardDialog();
						}
						backToTop(_fsm);
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS:
					if (ui != null) {
						ui.closeSearchRoomResult();
					}

					GPLocalNetReadyUI.SelectedRoomInfoParam indexParam = param as GPLocalNetReadyUI.SelectedRoomInfoParam;
					if (indexParam != null
					&&  _tmpRoomInfos.isValidIndex(indexParam.selectedRoomIdx)
					) {
						SearchedRoomInfo searchedRoom = _tmpRoomInfos[indexParam.selectedRoomIdx];
						// Joins the session at the chosen result's browse index.
						onFindRoom(_fsm, searchedRoom.browsIndex);
					}

					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS:
					if (ui != null) {
						ui.closeSearchRoomResult();
					}

					backToTop(_fsm);
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
				{
					// 状態復帰.
					NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
					if (net.isSearched || net.isStarted) {
						if (ui != null) {
							ui.closeNoRoomNotification();
						}
						backToTop(_fsm);
					}
					break;
				}
			}
		}

		private void entrySearchRoomByName(FsmSystem fsm)
		{
			// Text that uint.TryParse rejects makes the search look for room 0.
			uint roomNumber = 0;
			if (ui != null) {
				string roomNo = ui.getSearchRoomNumber();
				uint outVal = 0;
				if (uint.TryParse(roomNo, out outVal)) {
					roomNumber = outVal;
				}

				ui.showSearchingDialog();
			}

			// 検索用ルーム情報の作成.
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			net.searchGpLocal(roomNumber, 6);
		}

		private FsmSystem.ACTION execSearchRoomByName(FsmSystem fsm)
		{
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// Once the search is done, the session count decides: exactly one is joined at browse
			// index 0, more than one applies the network's current room info and waits for ready,
			// and none schedules a retry.
			if (!isSearched()) {
				return FsmSystem.ACTION.END;
			}

			uint browsCount = net.getSessionCount();
			if (browsCount == 1) {
				if (ui != null) {
					ui.closeSearchingDialog();
				}

				//一人でルームに入室する
				onFindRoom(fsm, 0);
			}
			// 2人以上の場合は候補が複数発見.
			else if (browsCount > 0) {
				if (ui != null) {
					ui.closeSearchingDialog();
				}

				if (parent != null) {
					parent.setSettingFromNetworkRoomInfo();
					parent.startReadyForSearchOrCreate();
				}

				fsm.setState(STATE.WAIT_UI);
			}
			// ルーム見つからない場合は再検索開始.
			else {
				fsm.setState(STATE.WAIT_FOR_RESEARCH);
			}

			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryWaitForResearch(FsmSystem fsm)
		{
			_researchTimer = Mathf.Max(RESEARCH_WAIT_TIME, 0.0f);
		}

		private FsmSystem.ACTION execWaitForResearch(FsmSystem fsm)
		{
			_researchTimer -= Time.deltaTime;
			if (_researchTimer > 0.0f) {
				return FsmSystem.ACTION.END;
			}

			// リトライ回数を満たさなかった場合は再検索ステートを経由して戻されるため、
			// 完全検索まで終わっている場合はここも通る.
			if (_researchCount <= 0 && isSearched()) {
				if (ui != null) {
					ui.closeSearchingDialog();		// タイムアウトより前に検索が終わった場合に対応.
					ui.showNoRoomNotification(notFoundMessage);
				}

				fsm.setState(STATE.WAIT_UI);
				return FsmSystem.ACTION.CONTINUE;
			}

			// Otherwise one retry is spent and another search starts. If the budget is spent but
			// the search is still running, the count goes below zero and searching continues.
			--_researchCount;
			fsm.setState(STATE.SEARCH_ROOM_BY_NAME);
			return FsmSystem.ACTION.END;
		}

		private void showSearchRoomResultUI(SearchedRoomInfo[] infos, int validCount)
		{
			if (ui == null) {
				return;
			}

			ui.setSearchRoomCount(validCount);
			for (int displayIdx = 0; displayIdx < validCount; ++displayIdx) {
				NetworkManager.RoomGameInfo roomInfo = infos[displayIdx].roomInfo;
				ui.setSearchRoomInfo(displayIdx, roomInfo.name, (LocaleManager.LANGUAGE)roomInfo.lang, roomInfo.playerMax, roomInfo.playerCount, 0, -1);
			}
			ui.showSearchRoomResult();
		}

		private void onFindRoom(FsmSystem fsm, uint browsIndex)
		{
			// Applies the found room's info as the scene settings, joins with its playerMax, and
			// ends the inner machine while the main one moves to READY_FOR_SEARCH_OR_CREATE.
			if (parent == null
			||  fsm == null
			) {
				return;
			}

			NetworkManager.RoomGameInfo roomInfo;
			roomInfo = new NetworkManager.RoomGameInfo();
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			net.getFindRoomInfo(browsIndex, ref roomInfo);
			parent.setSettingFromRoomInfo(roomInfo);
			net.joinSession(browsIndex, roomInfo.playerMax);

			// チーム選択開始待ち.
			parent.startReadyForSearchOrCreate();

			fsm.setState(STATE.END);
		}

		private void backToTop(FsmSystem fsm)
		{
			if (parent != null) {
				parent.backToTop();
			}

			if(fsm != null)
			{
				fsm.setState(STATE.END);
			}
		}

		private bool isSearched()
		{
			return SingletonBaseWithGameObject<NetworkManager>.getInstance().isSearched;
		}
	}

	private class ReadyForRematchState : AbstractState,
		GPLocalNetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Inner states: WAIT_READY lasts until the network is ready or cloning with a known host.
		/// WAIT_MEMBER lasts until every connected player has caught up, then CLONE starts.
		/// </summary>
		private readonly State STATE;

		private FsmSystem _fsm = new FsmSystem();

		/// <summary>
		/// Count taken when WAIT_READY began; if WAIT_MEMBER sees a different count, the machine
		/// goes back.
		/// </summary>
		private int _playerCount;

		public ReadyForRematchState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parent)
			: base(stateName, readyUI, parent)
		{
			_fsm.init(4);
			STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
			STATE.WAIT_READY = _fsm.add(new FsmState("waitReady",		new FsmState.Entry(entryWaitReady), new FsmState.Execute(execWaitReady), null));
			STATE.WAIT_MEMBER = _fsm.add(new FsmState("waitMember",	new FsmState.Entry(entryWaitMember), new FsmState.Execute(execWaitMember), null));
			STATE.END = _fsm.add(new FsmState("end", null, null, null));
			_fsm.execute();
		}

		private struct State
		{
			public int INIT;
			public int WAIT_READY;
			public int WAIT_MEMBER;
			public int END;
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(STATE.WAIT_READY);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();
		}

		public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
		{
		}

		private void entryWaitReady(FsmSystem fsm)
		{
			_playerCount = SingletonBaseWithGameObject<NetworkManager>.getInstance().getPlayerCount();
		}

		private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
		{
			if (parent == null
			||  ui == null
			) {
				return FsmSystem.ACTION.END;
			}

			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// A network back at plain started means the rematch session is gone, and it is handled
			// like an OS disconnect.
			if (net.isStarted) {
				parent.onDisconnectByOS();
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			if (!net.isReady && !net.isClone
			||  net.getHostIndex() == -1
			) {
				return FsmSystem.ACTION.END;
			}

			fsm.next();
			return FsmSystem.ACTION.END;
		}

		private void entryWaitMember(FsmSystem fsm)
		{
			ui.closeConnectDialog();
			ui.showWaitMemberDialog();

			// Cloning starts only if it is not already running, using the restored station member
			// count. Received data is cleared so that only fresh progress counts.
			if (!SingletonBaseWithGameObject<NetworkManager>.getInstance().isClone) {
				SingletonBaseWithGameObject<NetworkManager>.getInstance().startCloneInReady(parent.getMemberNumInStation());
			}
			parent.resetRecieveData();
		}

		private FsmSystem.ACTION execWaitMember(FsmSystem fsm)
		{
			if (parent == null
			||  ui == null
			) {
				return FsmSystem.ACTION.END;
			}

			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			int curConnected = net.getPlayerCount();

			if (_playerCount != curConnected) {
				fsm.setState(STATE.WAIT_READY);
				return FsmSystem.ACTION.END;
			}

			int totalMemberCount = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.maxPlayer;
			int resetedCount = 0;
			// Counts players in the first maxPlayer slots whose progress byte is at least ours;
			// CLONE starts when that equals the connected count. Example: 4 connected and 3 caught
			// up means keep waiting.
			for (int i = 0; i < totalMemberCount; ++i)
			{
				if (parent._recieveDatas[i].stateIndex >= parent.getTotalStateIndex())
				{
					resetedCount++;
				}
			}
			if (resetedCount != curConnected)
			{
				return FsmSystem.ACTION.END;
			}

			parent.startClone();
			fsm.setState(STATE.END);

			return FsmSystem.ACTION.END;
		}
	}

	private class ReadyForSearchOrCreateState : AbstractState,
		GPLocalNetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Waits for the network to be ready. The host also waits out the room-info API limit; both
		/// host and client then start CLONE.
		/// </summary>
		private readonly State STATE;

		private FsmSystem _fsm = new FsmSystem();

		public ReadyForSearchOrCreateState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parent)
			: base(stateName, readyUI, parent)
		{
			_fsm.init(4);
			STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
			STATE.WAIT_READY = _fsm.add(new FsmState("waitReady",		new FsmState.Entry(entryWaitReady), new FsmState.Execute(execWaitReady), null));
			STATE.START_TEAM_SELECT = _fsm.add(new FsmState("startTeamSelect",	new FsmState.Entry(entryStartTeamSelect), null, null));
			STATE.END = _fsm.add(new FsmState("end", null, null, null));
			_fsm.execute();
		}

		private struct State
		{
			public int INIT;
			public int WAIT_READY;
			public int START_TEAM_SELECT;
			public int END;
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(STATE.WAIT_READY);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();
		}

		public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
		{
		}

		private void entryWaitReady(FsmSystem fsm)
		{
			if (ui != null) {
				ui.showConnectDialog();
			}
		}

		private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
		{
			// Roomの作成状態変更を確認.
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!net.isReady) {
				return FsmSystem.ACTION.END;
			}

			if (net.isHost) {
				if (!parent.canChangeRoomInfo()) {
					return FsmSystem.ACTION.END;
				}

				fsm.setState(STATE.START_TEAM_SELECT);
				return FsmSystem.ACTION.END;
			}

			// クライアントの場合はクローン環境を立ち上げて終了.
			if (parent != null) {
				parent.startClone();
			}

			fsm.setState(STATE.END);
			return FsmSystem.ACTION.END;
		}

		private void entryStartTeamSelect(FsmSystem fsm)
		{
			// クローン環境を立ち上げて終了.
			if (parent != null) {
				parent.startClone();
			}

			fsm.setState(STATE.END);
		}
	}

	private class CloneState : AbstractState,
		GPLocalNetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Inner states: START_CLONE, WAIT_CLONE, DEFERMENT, WAIT_SUB_PROCESS and OPEN_ROOM lead
		/// into team, emblem and character select. RETURN_TO_TEAM_SELECT shows a message after a
		/// station leaves, and WAIT_SET_ROOM_INFO publishes the host's rule changes.
		/// </summary>
		private readonly State STATE;

		private const int RANDOM_SEED_MIN = 0;
		/// <summary>
		/// Upper bound passed to UnityEngine.Random.Range, whose int form excludes the maximum.
		/// </summary>
		private const int RANDOM_SEED_MAX = 0x7FFFFFFF;
		/// <summary>
		/// Time that must pass after entering emblem or character select before received data is
		/// read.
		/// </summary>
		private const float CHANGE_UI_WAIT_TIME = 0.1f;	// 実質0.2秒程度のディレイ.
		/// <summary>
		/// Seconds between network quality refreshes on the character screen.
		/// </summary>
		private const float NET_QUALITY_REFRESH_INTERVAL = 2.0f;

		private FsmSystem _fsm = new FsmSystem();

		private int _playerCount;
		/// <summary>
		/// Station count when team select completed. Emblem and character select switch to
		/// RETURN_TO_TEAM_SELECT when the network's count differs.
		/// </summary>
		private int _stationCount;

		private float _tmpTimer;

		private float _netQualityRefreshTimer;

		public CloneState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parentState)
			: base(stateName, readyUI, parentState)
		{
			_fsm.init(12);
			STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
			STATE.START_CLONE = _fsm.add(new FsmState("startClone",	new FsmState.Entry(entryStartClone), new FsmState.Execute(execStartClone), null));
			STATE.WAIT_CLONE = _fsm.add(new FsmState("waitClone",		null, new FsmState.Execute(execWaitClone), null));
			STATE.DEFERMENT = _fsm.add(new FsmState("deferment",		null, new FsmState.Execute(execDeferment), null));
			STATE.WAIT_SUB_PROCESS = _fsm.add(new FsmState("waitSubprocess",	null, new FsmState.Execute(execWaitSubProcess), null));
			STATE.WAIT_SET_ROOM_INFO = _fsm.add(new FsmState("waitSetRoomInfo",new FsmState.Entry(entryWaitSetRoomInfo), new FsmState.Execute(execWaitSetRoomInfo), new FsmState.Exit(exitWaitSetRoomInfo)));
			STATE.OPEN_ROOM = _fsm.add(new FsmState("openRoom",		new FsmState.Entry(entryOpenRoom), new FsmState.Execute(execOpenRoom), null));
			STATE.RETURN_TO_TEAM_SELECT =_fsm.add(new FsmState("returnToTeamSelect",	new FsmState.Entry(entryReturnTeamSelect), null, null));
			STATE.CLONE_IN_TEAM_SELECT = _fsm.add(new FsmState("cloneInTeamSelect",	new FsmState.Entry(entryCloneTeam), new FsmState.Execute(execCloneTeam), null));
			STATE.CLONE_IN_EMBLEM_SELECT = _fsm.add(new FsmState("cloneInEmblemSelect",	new FsmState.Entry(entryCloneEmblem), new FsmState.Execute(execCloneEmblem), null));
			STATE.CLONE_IN_CHARACTER_SELECT = _fsm.add(new FsmState("cloneInCharacterSelect",	new FsmState.Entry(entryCloneCharacter), new FsmState.Execute(execCloneCharacter), null));
			STATE.END = _fsm.add(new FsmState("end", null, null, null));
			_fsm.execute();
		}

		public override int curStateIndex
		{
			get {
				// Peers compare this value through getTotalStateIndex, so this temporary state
				// reads as character select.
				if (_fsm.curStateIndex == STATE.WAIT_SET_ROOM_INFO) {
					// キャラクターセレクトのクローン解除前、チームとエンブレムは進んでいるはずなので、
					// キャラ選択のサブ状態に移行した状態を返す.
					return STATE.CLONE_IN_CHARACTER_SELECT;
				}
				return _fsm.curStateIndex;
			}
		}

		private struct State
		{
			public int INIT;
			public int START_CLONE;
			public int WAIT_CLONE;
			public int DEFERMENT;
			public int WAIT_SUB_PROCESS;
			public int WAIT_SET_ROOM_INFO;
			public int OPEN_ROOM;
			public int RETURN_TO_TEAM_SELECT;
			public int CLONE_IN_TEAM_SELECT;
			public int CLONE_IN_EMBLEM_SELECT;
			public int CLONE_IN_CHARACTER_SELECT;
			public int END;
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(STATE.START_CLONE);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();
		}

		public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
		{
			// メインステートの文脈を参照してメソッドを呼び出し.
			// キャラ決めと、チーム・エンブレム選択とでボタンが使い分けられている前提.
			switch (msg) {
				// UTILITY_01 opens a different dialog depending on the inner state and does
				// nothing in the other states.
				case GPLocalNetReadyUI.INTERACTION_MSG.UTILITY_01:
					if (parent != null) {
						if (_fsm.isState(STATE.CLONE_IN_TEAM_SELECT)
						||  _fsm.isState(STATE.CLONE_IN_EMBLEM_SELECT)
						) {
							parent.showForciblyAsSetSideways();
						}
						else if (_fsm.isState(STATE.CLONE_IN_CHARACTER_SELECT)) {
							parent.showUtilityMenuDialog();
						}
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_UTILITY_RULE:
					if (parent != null) {
						parent.onDecideConfirmationRules();
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_FORCIBLY_AS_SET_SIDEWAYS:
					if(parent != null) {
						parent.onDecideForciblyAsSetSideways();
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
					if (parent != null) {
						parent.onDecideRuleSettings();
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
					if (parent != null) {
						parent.onCancelRuleSettings();
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
					if (parent != null) {
						parent.onDecideStageSelect();
					}
					// After the host decides the stage, WAIT_SET_ROOM_INFO publishes room info;
					// executing now runs its entry immediately.
					_fsm.setState(STATE.WAIT_SET_ROOM_INFO);
					_fsm.execute();
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
					if (parent != null) {
						parent.onCancelStageSelect();
					}
					break;
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_RETURN_TEAM_SELECT_MESSAGE:
					if (ui != null) {
						ui.hideRuleSetting();
						ui.hideMapPanel();
						ui.hideEmblemPanel();
						ui.hideCharacterPanel();
						ui.hideForciblyAsSetSidewaysPanel();
						ui.closeUtilityMenuDialog();
						ui.closeExitRoomDialog(false);
					}
					// Every later-stage panel is hidden first; team select is then rebuilt through
					// startTeamSelect.
					_fsm.setState(STATE.CLONE_IN_TEAM_SELECT);
					break;
			}
		}

		private void entryStartClone(FsmSystem fsm)
		{
			// Receive data and the seed are reset on each clone start. A client takes members per
			// station from the host's room info, so playerMax 6 over 3 stations gives 2; the host
			// keeps the value set during room creation.
			int setCount = 1;
			if (parent != null) {
				parent.resetRecieveData();

				//ランダムでシード値をだす
				parent.setSendRandomSeed(UnityEngine.Random.Range(RANDOM_SEED_MIN, RANDOM_SEED_MAX));
				
				setCount = parent.getMemberNumInStation();
			}

			if (ui != null) {
				ui.closeWaitMemberDialog();
			}

			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			_playerCount = net.getPlayerCount();

			// 参加するだけの場合は、ホスト情報からstationの数を取得する.
			if (!net.isHost) {
				NetworkManager.RoomGameInfo roomInfo;
				roomInfo = new NetworkManager.RoomGameInfo();

				net.getRoomInfo(ref roomInfo);

				int stationMax = roomInfo.stationMax;
				int playerMax = roomInfo.playerMax;

				_playerCount = 0;

				setCount = playerMax / stationMax;

				if (parent != null) {
					parent.setMemberNumInStation(setCount);
				}
			}

			// クローン開始.
			net.startCloneInReady(setCount);
		}

		private FsmSystem.ACTION execStartClone(FsmSystem fsm)
		{
			fsm.setState(STATE.WAIT_CLONE);

			return FsmSystem.ACTION.END;
		}

		// 正常にクローン完了待ち.
		private FsmSystem.ACTION execWaitClone(FsmSystem fsm)
		{
			// WAIT_CLONE and DEFERMENT each last a single frame and refresh the player count;
			// WAIT_SUB_PROCESS then holds until the sub machine is idle.
			checkPlayerCount();

			if (parent != null) {
				parent.updatePlayerCount(_playerCount);
			}

			fsm.setState(STATE.DEFERMENT);

			return FsmSystem.ACTION.END;
		}

		// クローン解除の調整期間.
		private FsmSystem.ACTION execDeferment(FsmSystem fsm)
		{
			checkPlayerCount();

			if (parent != null) {
				parent.updatePlayerCount(_playerCount);
			}

			fsm.setState(STATE.WAIT_SUB_PROCESS);

			return FsmSystem.ACTION.END;
		}

		// 実行中のプロセス終了待ち.
		private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
		{
			checkPlayerCount();

			if (parent != null) {
				parent.updatePlayerCount(_playerCount);
			}

			if (parent == null
			||  parent.isExecuteSubFsm()
			) {
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.OPEN_ROOM);

			return FsmSystem.ACTION.END;
		}

		private void entryOpenRoom(FsmSystem fsm)
		{
			// ホストもクライアントも解散するので、Openに戻す.
			if (parent == null) {
				return;
			}

			// startOpenRoom does nothing if the session is already open; execOpenRoom waits for
			// idle either way.
			parent.startOpenRoom();
		}

		private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
		{
			if (parent == null
			||  parent.isExecuteSubFsm()
			) {
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.CLONE_IN_TEAM_SELECT);
			return FsmSystem.ACTION.END;
		}

		private void entryReturnTeamSelect(FsmSystem fsm)
		{
			if (ui != null) {
				ui.setBattleSettingPanelDisplay(false);
				ui.showReturnTeamSelectMessage();
			}
		}

		private void entryCloneTeam(FsmSystem fsm)
		{
			if (parent != null) {
				parent.startTeamSelect();
			}

			// Clearing the max RTT here means entryGotoBattle sees only RTTs measured from team
			// select onward.
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			// 現在の最高rttをクリアしておく.
			net.clearAllMaxRtt();
		}

		// 正常にクローン完了後.
		private FsmSystem.ACTION execCloneTeam(FsmSystem fsm)
		{
			if (parent == null) {
				return FsmSystem.ACTION.END;
			}

			// 名前を再取得しなければ、「Other」と表示される人がいる場合がある.
			parent.updatePlayerName();
			parent.recieveDatasToTeamUI();

			bool isAllFix = false;
			bool isGotoNext = false;
			bool canGotoNext = false;

			// All three are needed: everyone fixed on this screen or ahead, someone asking to
			// continue, and teams split evenly.
			parent.getTeamMenbersStatus(out isAllFix, out isGotoNext, out canGotoNext);
			
			if (isAllFix
			&&  isGotoNext
			&&  canGotoNext
			) {
				// The station count and the team and member indices are frozen here and used by
				// the later screens.
				_stationCount = SingletonBaseWithGameObject<NetworkManager>.getInstance().getStationCount();

				parent.setTeamMemberInfos();

				// 選択クローンシーンへ移行可能な場合: ステートを変更
				// 定期的なクローン情報と、メニュー選択をするタイミングが干渉しないよう、
				// 情報が確定した瞬間はクローンを抜け、次のステートへ移行.
				if (ui != null) {
					ui.setTeamInfo();
				}

				if (parent != null) {
					parent.copyParamToNetParam();
				}

				fsm.setState(STATE.CLONE_IN_EMBLEM_SELECT);
			}

			checkPlayerCount();
			// A true return means a player joined or left. Received data is cleared so that stale
			// fixed flags cannot move the screen on.
			if (parent.updatePlayerCount(_playerCount)) {
				parent.resetRecieveData();	// チーム作成中か、次のシーンへ遷移する間にプレイヤーが入ってきた場合.
			}

			return FsmSystem.ACTION.END;
		}

		private void entryCloneEmblem(FsmSystem fsm)
		{
			if (parent != null) {
				parent.startEmblemSelect();
			}

			_tmpTimer = CHANGE_UI_WAIT_TIME;
		}

		private FsmSystem.ACTION execCloneEmblem(FsmSystem fsm)
		{
			if (parent == null) {
				return FsmSystem.ACTION.END;
			}

			// A changed station count means a member left, so the return-to-team message is shown.
			if (_stationCount != SingletonBaseWithGameObject<NetworkManager>.getInstance().getStationCount()) {
				_fsm.setState(STATE.RETURN_TO_TEAM_SELECT);
				return FsmSystem.ACTION.CONTINUE;
			}

			// 名前を再取得しなければ、「Other」と表示される人がいる場合がある.
			parent.updatePlayerName();

			// Received data is read only after CHANGE_UI_WAIT_TIME has run down on TimeAdapter
			// time.
			if (_tmpTimer > 0) {
				_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
				return FsmSystem.ACTION.END;
			}

			parent.recieveDatasToEmblemUI();

			bool isAllFix = false;
			bool isGotoNext = false;

			// Unlike team select, emblem select has no team-balance check.
			parent.isFixGotoNext(out isAllFix, out isGotoNext);
			
			if (isAllFix
			&&  isGotoNext
			) {
				// 選択クローンシーンへ移行可能な場合: ステートを変更.
				// 定期的なクローン情報と、メニュー選択をするタイミングが干渉しないよう、
				// 情報が確定した瞬間はクローンを抜け、次のステートへ移行.
				if (ui != null) {
					ui.setEmblemInfo();
				}

				fsm.setState(STATE.CLONE_IN_CHARACTER_SELECT);
			}

			checkPlayerCount();
			if (parent.updatePlayerCount(_playerCount)) {
				parent.resetRecieveData();	// チーム作成中か、次のシーンへ遷移する間にプレイヤーが入ってきた場合.
			}

			return FsmSystem.ACTION.END;
		}

		private void entryCloneCharacter(FsmSystem fsm)
		{
			// Both calls run before _isSettingInRoom is cleared, so the panel is reset and rebuilt
			// only when room settings were not open.
			if (parent != null) {
				// 再戦により、リスタートが発生した場合.
				parent.resetCharacterSelectPanel();

				parent.startCharacterSelect();
				parent.setIsSettingRoom(false);
			}

			if (ui != null) {
				ui.showUtileButtonPanel();
			}

			_tmpTimer = CHANGE_UI_WAIT_TIME;

			// 一回は更新する必要があるため0で初期化.
			_netQualityRefreshTimer = 0;
		}

		// クローン中にルール設定されると、再クローンして遷移境界値を0に戻してしまうため、停止する必要があるといった点が異なる.
		private FsmSystem.ACTION execCloneCharacter(FsmSystem fsm)
		{
			if (parent == null) {
				return FsmSystem.ACTION.END;
			}

			if (_stationCount != SingletonBaseWithGameObject<NetworkManager>.getInstance().getStationCount()) {
				_fsm.setState(STATE.RETURN_TO_TEAM_SELECT);
				return FsmSystem.ACTION.CONTINUE;
			}

			// 名前を再取得しなければ、「Other」と表示される人がいる場合がある.
			parent.updatePlayerName();

			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

			if (_tmpTimer > 0) {
				_tmpTimer -= deltaTime;
				return FsmSystem.ACTION.END;
			}

			// N秒おきにネット品質を更新.
			_netQualityRefreshTimer -= deltaTime;
			// The first pass refreshes at once because the timer starts at 0, and after that every
			// 2 seconds.
			if (_netQualityRefreshTimer <= 0) {
				parent.setNetQualities();
				_netQualityRefreshTimer = NET_QUALITY_REFRESH_INTERVAL;
			}

			parent.recieveDatasToCharacterUI();

			bool isAllFix = false;
			bool isGotoNext = false;
			bool canGotoNext = false;

			// Only isAllFix and isGotoNext decide the transition here.
			parent.getPlayersStatus(out isAllFix, out isGotoNext, out canGotoNext);
			
			if (isAllFix
			&&  isGotoNext
			) {
				// The main machine takes over at WAIT_SUB_STATE_FOR_CLOSE_ROOM, and END parks this
				// inner machine until exit.
				parent.startGotoBattle();
				fsm.setState(STATE.END);
			}

			checkPlayerCount();
			if (parent.updatePlayerCount(_playerCount)) {
				parent.resetRecieveData();	// チーム作成中か、次のシーンへ遷移する間にプレイヤーが入ってきた場合.
			}

			return FsmSystem.ACTION.END;
		}

		private void entryWaitSetRoomInfo(FsmSystem fsm)
		{
			if (parent != null) {
				// startSetRoomInfo is skipped if a request is already running; execute then waits
				// for idle.
				parent.startSetRoomInfo();
			}

			if (ui != null) {
				ui.showConnectDialog();
			}
		}

		private FsmSystem.ACTION execWaitSetRoomInfo(FsmSystem fsm)
		{
			if (parent == null) {
				return FsmSystem.ACTION.END;
			}

			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// If the clone ended meanwhile, RE_CLONE rebuilds it. Otherwise all three screens are
			// refreshed every frame until the sub machine is idle, and then character select
			// resumes.
			if (!net.isClone) {
				parent.startReClone();
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			parent.recieveDatasToTeamUI();
			parent.recieveDatasToEmblemUI();
			parent.recieveDatasToCharacterUI();
			
			if (parent.isExecuteSubFsm()) {
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.CLONE_IN_CHARACTER_SELECT);

			return FsmSystem.ACTION.END;
		}

		private void exitWaitSetRoomInfo(FsmSystem fsm)
		{
			if (ui != null) {
				ui.closeConnectDialog();
			}
		}

		private void checkPlayerCount()
		{
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			int curCount = net.getPlayerCount();

			_playerCount = curCount;
		}
	}

	private class ReCloneState : AbstractState,
		GPLocalNetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Inner states wait for room-info work, end the clone, and wait for ready. As host the
		/// scene then publishes room info, and it reopens the session when fewer than
		/// CREATE_ROOM_STATION_MIN stations remain. Finally character select and CLONE restart.
		/// </summary>
		private readonly State STATE;

		private FsmSystem _fsm = new FsmSystem();

		public ReCloneState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parent)
			: base(stateName, readyUI, parent)
		{
			_fsm.init(6);
			STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
			STATE.WAIT_INFO_UPDATE = _fsm.add(new FsmState("waitInfoUpdate",	null, new FsmState.Execute(execWaitInfoUpdate), null));
			STATE.WAIT_READY = _fsm.add(new FsmState("waitReady",		new FsmState.Entry(entryWaitReady), new FsmState.Execute(execWaitReady), null));
			STATE.WAIT_SUB_PROCESS = _fsm.add(new FsmState("waitSubProcess",	null, new FsmState.Execute(execWaitSubProcess), null));
			STATE.OPEN_ROOM = _fsm.add(new FsmState("openRoom",		new FsmState.Entry(entryOpenRoom), new FsmState.Execute(execOpenRoom), null));
			STATE.END = _fsm.add(new FsmState("end",			new FsmState.Entry(entryEnd), null, null));
			_fsm.execute();
		}

		private struct State
		{
			public int INIT;
			public int WAIT_INFO_UPDATE;
			public int WAIT_READY;
			public int WAIT_SUB_PROCESS;
			public int OPEN_ROOM;
			public int END;
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(STATE.WAIT_INFO_UPDATE);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();
		}

		public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
		{
		}

		private FsmSystem.ACTION execWaitInfoUpdate(FsmSystem fsm)
		{
			if (parent != null && parent.isExecuteSubFsm()) {
				// RoomInfo更新中.
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.WAIT_READY);

			return FsmSystem.ACTION.END;
		}

		private void entryWaitReady(FsmSystem fsm)
		{
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			// signInWaitingやmatching中もclone状態のままになることがあったための対処.
			net.endClone();
		}

		// 準備完了待ちを兼ねる.
		private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
		{
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!net.isReady) {
				return FsmSystem.ACTION.END;
			}

			if (net.isHost
			&&  parent != null
			) {
				parent.startSetRoomInfo();
			}

			// Example: with 1 station left the session is reopened; with 2 or more it is not.
			if (net.getStationCount() < CREATE_ROOM_STATION_MIN ) {
				fsm.setState(STATE.WAIT_SUB_PROCESS);
			}
			else {
				fsm.setState(STATE.END);
			}

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
		{
			// 実行中のプロセス終了待ち.
			if (parent == null
			||  parent.isExecuteSubFsm()
			) {
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.OPEN_ROOM);

			return FsmSystem.ACTION.END;
		}

		private void entryOpenRoom(FsmSystem fsm)
		{
			if (parent == null) {
				return;
			}

			parent.startOpenRoom();
		}

		private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
		{
			if (parent == null
			||  parent.isExecuteSubFsm()
			) {
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.END);

			return FsmSystem.ACTION.END;
		}

		private void entryEnd(FsmSystem fsm)
		{
			if (parent == null
			||  ui == null
			) {
				return;
			}

			// CLONE restarts its inner machine from START_CLONE.
			parent.startCharacterSelect();
			parent.startClone();
		}
	}

	private class DisconnectState : AbstractState,
		GPLocalNetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Inner states wait for room-info work, then disconnect. Once the network is back at
		/// started, the machine either returns to the top (FOR_BACK_TO_TOP) or parks in WAIT_UI
		/// (BY_ROOM_FULL).
		/// </summary>
		private readonly State STATE;
		/// <summary>
		/// Maps each DISCONNECT_REASON value to its inner state; unknown reasons fall back to
		/// FOR_BACK_TO_TOP.
		/// </summary>
		private readonly Dictionary<int, int> DISCONNECT_STATE_TBL;

		private FsmSystem _fsm = new FsmSystem();

		public DisconnectState(string stateName, GPLocalNetReadyUI readyUI, GPLocalNetReadyScene parent)
			: base(stateName, readyUI, parent)
		{
			_fsm.init(6);
			STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
			STATE.WAIT_UI = _fsm.add(new FsmState("waitUI", null, null, null));
			STATE.WAIT_INFO_UPDATE = _fsm.add(new FsmState("waitInfoUpdate",	new FsmState.Entry(entryWaitInfoUpdate), new FsmState.Execute(execWaitInfoUpdate), null));
			STATE.FOR_BACK_TO_TOP = _fsm.add(new FsmState("forBackToTop",		new FsmState.Entry(entryDisconnect), new FsmState.Execute(execForBackToTop), null));
			STATE.BY_ROOM_FULL = _fsm.add(new FsmState("byRoomFull",			new FsmState.Entry(entryDisconnect), new FsmState.Execute(execByRoomFull), null));
			STATE.END = _fsm.add(new FsmState("end", null, null, null));
			_fsm.execute();

			var _tmpTbl = new Dictionary<int, int>();
			_tmpTbl.Add((int)DISCONNECT_REASON.FOR_BACK_TO_TOP,   STATE.FOR_BACK_TO_TOP);
			_tmpTbl.Add((int)DISCONNECT_REASON.BY_ROOM_FULL,      STATE.BY_ROOM_FULL);

			DISCONNECT_STATE_TBL = _tmpTbl;
		}

		private struct State
		{
			public int INIT;
			public int WAIT_UI;
			public int WAIT_INFO_UPDATE;
			public int FOR_BACK_TO_TOP;
			public int BY_ROOM_FULL;
			public int END;
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(STATE.WAIT_INFO_UPDATE);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();
		}

		public void onInteractionMsg(GPLocalNetReadyUI.INTERACTION_MSG msg, GPLocalNetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg) {
				case GPLocalNetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
					if (ui != null) {
						ui.closeNoRoomNotification();
					}

					if (parent != null) {
						parent.backToTop();
					}

					_fsm.setState(STATE.END);
					break;
			}
		}

		private void entryWaitInfoUpdate(FsmSystem fsm)
		{
			if (ui != null
			&&  parent != null
			) {
				DISCONNECT_REASON reason = parent.getDisconnectReason();

				// Only the back-to-top path shows the connect dialog while disconnecting.
				if (reason == DISCONNECT_REASON.FOR_BACK_TO_TOP) {
					ui.showConnectDialog();
				}
			}
		}

		private FsmSystem.ACTION execWaitInfoUpdate(FsmSystem fsm)
		{
			if (parent != null && parent.isExecuteSubFsm()) {
				// RoomInfo更新中.
				return FsmSystem.ACTION.END;
			}

			int reasonId = (int)DISCONNECT_REASON.FOR_BACK_TO_TOP;
			if (parent != null) {
				reasonId = (int)parent.getDisconnectReason();
			}
			int disconnectState;
			if (DISCONNECT_STATE_TBL.TryGetValue(reasonId, out disconnectState)) {
				fsm.setState(disconnectState);
			}
			else {
				fsm.setState(STATE.FOR_BACK_TO_TOP);
			}

			return FsmSystem.ACTION.END;
		}

		private void entryDisconnect(FsmSystem fsm)
		{
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			// 準備OKから動いていないため ルーム作成をキャンセル.
			net.disconnect(false);
		}

		// 切断待ち.
		private FsmSystem.ACTION execForBackToTop(FsmSystem fsm)
		{
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// Returns to the top only once the network reports started again.
			if (!net.isStarted) {
				return FsmSystem.ACTION.END;
			}

			if (parent != null) {
				parent.backToTop();
			}

			fsm.setState(STATE.END);

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execByRoomFull(FsmSystem fsm)
		{
			NetworkManager net = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!net.isStarted) {
				return FsmSystem.ACTION.END;
			}

			// The room-full path ends parked in WAIT_UI, leaving the next step to a UI message.
			fsm.setState(STATE.WAIT_UI);
			return FsmSystem.ACTION.CONTINUE;
		}
	}

	private struct RecieveData
	{
		/// <summary>
		/// Last PlayerInfo received from this player.
		/// </summary>
		public NetworkManager.PlayerInfo playerInfo;
		/// <summary>
		/// Last progress byte from this player. It is 0 after resetRecieveData, and also when the
		/// player reports disconnecting or an error.
		/// </summary>
		public int stateIndex;
	}
}
