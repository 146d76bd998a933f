/*
 * Runs the online grand-prix preparation scene as an FsmSystem whose states are registered in
 * mainStart and whose indices are kept in STATE. mainUpdate runs the machine each frame. Once
 * error handling is enabled, it also switches to the error state whenever NetworkManager reports
 * an error. Control goes through load, preInit and init, then to a state picked from
 * START_STATE_TABLE by the scene parameter's start type. From the top state, UI messages arrive
 * through onInteractionMsg and lead to the league or free ready states, which are separate state
 * objects sharing this scene and its UI. Leaving always goes through moveScene, which fades out
 * and disables input before switching scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SystemData = SaveDataManager.SystemData;

/// <summary>
/// The UI gets this scene as its sprite source, character index source and message receiver through
/// _ui.init and registerInteractionMsgReceiver in entryPreInit.
/// </summary>
public class GPInternetReadyScene : SceneBase, IIconSpriteController, AbstractGPNetworkReadyUI.IGetCharacterIndex, GPInternetReadyUI.IInteractionMsgReceiver
{
	public const uint SUBINDEX_LEAGUE_SCORE = uint.MaxValue;

	/// <summary>
	/// Each value below MAX is mapped by START_STATE_TABLE to the first state after init. MAX only
	/// sizes that table.
	/// </summary>
	public enum START_TYPE
	{
		START,
		INET_TOP,
		LEAGUE_TOP,
		FREE_TOP,
		FREE_REMATCH,
		TEAM_MATCHING,
		MAX
	}

	/// <summary>
	/// Holds the indices returned by FsmSystem.add in mainStart. Every field is zero until then, so
	/// state checks made before mainStart cannot tell states apart.
	/// </summary>
	private struct State
	{
		public int LOAD;
		public int PRE_INIT;
		public int INIT;
		public int ILLIGAL_DISCONNECTION_MSG;
		public int INIT_NET;
		public int INIT_DIRECT_TOP;
		public int INIT_DIRECT_LEAGUE;
		public int INIT_DIRECT_FREE_TOP;
		public int INIT_DIRECT_FREE_REMATCH;
		public int INIT_DIRECT_TEAM_MATCHING;
		public int WAIT_UI;
		public int INTERNET_TOP;
		public int LEAGUE_READY;
		public int FREE_READY;
		public int ERROR;
		public int ERROR_ROOM_MAX;
		public int PRE_MOVE_SCENE;
		public int MOVE_SCENE;
		public int END;
	}
	private State STATE;
	/// <summary>
	/// Static, so one table is shared by every instance of the scene and rewritten by each
	/// mainStart.
	/// </summary>
	private static readonly int[] START_STATE_TABLE = new int[(int)START_TYPE.MAX];

	private const float WAIT_INIT_DIALOG_SEC = 0.5f;
	private const string PREVIOUS_SCENE = "MainMenu";
	private const string BGM_LABEL = "BGM_gra_prepare_02";

	[SerializeField]
	private GPInternetReadyUI _ui = null;

	private FsmSystem _fsm = new FsmSystem();

	private GPInetLeagueReadyState _gpInetLeagueReadyState = null;

	private GPInetFreeReadyState _gpInetFreeReadyState = null;

	private GPInternetReadyUI.IInteractionMsgReceiver _msgReceiver = null;

	/// <summary>
	/// Set by entryInitNet and by start(). Until then, mainUpdate ignores network errors raised
	/// during load, preInit and init.
	/// </summary>
	private bool _enableErrorHandling = false;
	/// <summary>
	/// Countdown for execInit, seeded with WAIT_INIT_DIALOG_SEC in entryInit.
	/// </summary>
	private float _tmpTimer = 0.0f;
	/// <summary>
	/// Gate for execError. It is cleared before the connection-error notification opens, set again
	/// by that notification's callback, and set at once when no notification is shown.
	/// </summary>
	private bool _tmpFlag = false;
	/// <summary>
	/// Written by moveScene and read and cleared by entryMoveScene once the fade-out has finished.
	/// </summary>
	private string _nextSceneName = string.Empty;

	/// <summary>
	/// Handle for "ui/common", loaded in entryLoad, passed to the UI in entryPreInit and unloaded
	/// in mainDestroy.
	/// </summary>
	private IHandle _comUIResHdl = null;

	/// <summary>
	/// Maps each character to its position in the sorted character list. It stays null until
	/// execLoad has finished.
	/// </summary>
	private Dictionary<CharacterDataManager.CharacterID, int> _characterIndices = null;

	////////////////////////////////////////////////
	// IIconSpriteController

	public Sprite getSprite(IHandle hdl, string assetName)
	{
		// Looks the sprite up through the resource manager inside the resources behind the given
		// handle.
		var		resourceManager	= ResourceManager.instance;
		return	resourceManager.getAsset<Sprite>(hdl, assetName);
	}

	/// <summary>
	/// キャラクターのインデックスを取得する。
	/// </summary>
	public int getCharacterIndex(CharacterDataManager.CharacterID characterID)
	{
		int index;
		if (_characterIndices != null &&
			_characterIndices.TryGetValue(characterID, out index))
		{
			return index;
		}

		// Returned both before execLoad has built the table and for characters that are not in it.
		return 255;
	}
	////////////////////////////////////////////////


	/// <summary>
	/// シーン移動
	/// </summary>
	public void moveScene(string toSceneName)
	{
		// Ignores requests while a move is already under way, so the first scene name wins and the
		// fade-out is not restarted.
		var curStateIndex = _fsm.curStateIndex;
		if (curStateIndex == STATE.PRE_MOVE_SCENE ||
			curStateIndex == STATE.MOVE_SCENE)
		{
			return;
		}

		_nextSceneName = toSceneName;
		_fsm.setState(STATE.PRE_MOVE_SCENE);
		// Runs the machine at once so the new state starts in this call rather than waiting for
		// the next mainUpdate.
		_fsm.execute();
	}

	/// <summary>
	/// メインメニューへ戻る
	/// </summary>
	public void backToMainMenu()
	{
		var		networkManager = NetworkManager.instance;
		// Stops networking before the scene change begins.
		networkManager.end();

		var		soundManager = SoundManager.instance;
		soundManager.popBGM(false, 0.5f);

		string	toSceneName = "GPMainMenu";
		// The destination is the GP main menu unless an invitation to something other than a GP is
		// pending. In that case it is PREVIOUS_SCENE.
		if (isInvited &&
			!isInvitedToGP)
		{
			toSceneName = GPInternetReadyScene.PREVIOUS_SCENE;
		}
		moveScene(toSceneName);
	}

	/// <summary>
	/// トップへ戻る。
	/// </summary>
	public void toTop()
	{
		// Unlike the methods below, this does not check the current state or the network status.
		_fsm.setState(STATE.INTERNET_TOP);
	}

	/// <summary>
	/// リーグのマッチング画面に遷移する。
	/// </summary>
	public void toLeagueReady()
	{
		// Requests from any state other than the top, or while the network is in error, are
		// dropped silently.
		if (!_fsm.isState(STATE.INTERNET_TOP))		{ return; }
		var		networkManager = NetworkManager.instance;
		if (networkManager.isError)					{ return; }
		
		_fsm.setState(STATE.LEAGUE_READY);
	}

	/// <summary>
	/// フリーのマッチング画面に遷移する。
	/// </summary>
	public void toFreeReady()
	{
		if (!_fsm.isState(STATE.INTERNET_TOP))		{ return; }
		var		networkManager = NetworkManager.instance;
		if (networkManager.isError)					{ return; }

		// The free ready state must be told where to start before it is entered.
		if (_gpInetFreeReadyState != null)
		{
			_gpInetFreeReadyState.setStartType(GPInetFreeReadyState.START_TYPE.TOP);
		}
		
		_fsm.setState(STATE.FREE_READY);
	}

	/// <summary>
	/// Topでキャンセルされた
	/// </summary>
	public void onCancelInTop()
	{
		if (!_fsm.isState(STATE.INTERNET_TOP))		{ return; }
		
		backToMainMenu();
	}

	/// <summary>
	/// ルームをランダム検索するかのタイプを取得する
	/// </summary>
	public NetworkManager.RandomMatchSettings.TYPE getRandomMatchingType()
	{
		var		systemData = SaveDataManager.instance.systemData;
		// The saved setting is stored as an integer and cast straight to the enum.
		return (NetworkManager.RandomMatchSettings.TYPE)systemData.networkRandomMatchingType;
	}

	/// <summary>
	/// 招待ルームをセットする
	/// </summary>
	public void setInvitationRoom(bool isInvitation)
	{
		Console.WriteLine("setInvitationRoom={0}", isInvitation);
		var gameSceneManager = GameSceneManager.instance;
		// True marks the room as INVITEE. False clears the room type only when it is INVITEE and
		// leaves other room types alone.
		if (isInvitation)
		{
			gameSceneManager.param.netBattleRoomSetting.roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVITEE;
		}
		else if (gameSceneManager.param.netBattleRoomSetting.roomType == MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVITEE)
		{
			gameSceneManager.param.netBattleRoomSetting.roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVALID;
		}
	}

	/// <summary>
	/// 招待ルーム上にいるか
	/// </summary>
	public bool isInInvitationRoom()
	{
		MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE roomType = GameSceneManager.instance.param.netBattleRoomSetting.roomType;
		if (roomType == MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.INVITEE)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// 自分と他プレイヤーの同期が開始できる準備をする
	/// </summary>
	public void readyForCloneToSync()
	{
		NetworkManager	networkManager = NetworkManager.instance;
		// Cloning must come before endClone so the sync data exists once cloning has ended.
		networkManager.cloneDataToSync();
		networkManager.endClone();
	}

	public void registerInteractionMsgReceiver(GPInternetReadyUI.IInteractionMsgReceiver receiver)
	{
		// Only one receiver is kept, and a later registration replaces the earlier one.
		_msgReceiver = receiver;
	}

	public void unregisterInteractionMsgReceiver()
	{
		_msgReceiver = null;
	}

	public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
	{
		switch (msg)
		{
		// The three messages below are handled here. Every other message, apart from
		// DECIDE_ROOM_NOT_FOUND, goes only to the registered receiver and is dropped when there is
		// none.
		case GPInternetReadyUI.INTERACTION_MSG.SELECT_LEAGUE_GP:
		{
			toLeagueReady();
		}
		break;
		
		case GPInternetReadyUI.INTERACTION_MSG.DECIDE_FREE_GP:
		{
			toFreeReady();
		}
		break;

		case GPInternetReadyUI.INTERACTION_MSG.BACK_TO_MAIN_MENU:
		{
			backToMainMenu();
		}
		break;

		case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
		{
			// A registered receiver takes over completely. Without one, the scene goes back to the
			// top only if the network has searched or started, and otherwise does nothing.
			if (_msgReceiver != null)
			{
				_msgReceiver.onInteractionMsg(msg, param);
			}
			else
			{
				NetworkManager	networkManager = NetworkManager.instance;
				if (networkManager.isSearched || networkManager.isStarted)
				{
					if (_ui != null)
					{
						_ui.closeNoRoomNotification();
						_ui.hideFindRoomTopPanel();
						_ui.hideFreeTopPanel();
					}
					toTop();
				}
			}
		}
		break;

		default:
		{
			if (_msgReceiver != null)
			{
				_msgReceiver.onInteractionMsg(msg, param);
			}
		}
		break;
		}
	}

	////////////////////////////////
	// memo : TextをPrefabに持たせると、GPのResourceの差し替え時に反映がされないため、プログラム内で管理する。
	private void Awake()
	{
		// Each object is looked up by absolute hierarchy path, and a missing object simply skips
		// its step.
		const string	LEFT_PANEL_PREFIX = "/GPInternetReady/UIRoot/Canvas/Panels/FindRoomTop/MenuButton/";

		{
			GameObject			go		= GameObject.Find(LEFT_PANEL_PREFIX + "Password/Button/Text");
			if (go)
			{
				LocaleString	locale	= go.GetComponent<LocaleString>();
				locale.setLocaleString("NETWORKREADY_ROOMSEARCH_NUMBER");
			}
		}
		{
			GameObject			go		= GameObject.Find(LEFT_PANEL_PREFIX + "FriendRoom/Button/Text");
			if (go)
			{
				LocaleString	locale	= go.GetComponent<LocaleString>();
				locale.setLocaleString("NETWORKREADY_ROOMSEARCH_FRIENDS");
			}
		}
		
		{
			// Hides the main icon and shows the sub icon on the friend-room button.
			GameObject		go			= GameObject.Find(LEFT_PANEL_PREFIX + "FriendRoom/Button/IconMain");
			if (go)
			{
				go.SetActive(false);
			}
		}
		{
			GameObject		go			= GameObject.Find(LEFT_PANEL_PREFIX + "FriendRoom/Button/IconSub");
			if (go)
			{
				go.SetActive(true);
			}
		}
	}
	////////////////////////////////

	protected override void mainStart()
	{
		base.mainStart();

		// Created before the array because they are placed in it as states and are also used
		// directly by the scene methods.
		_gpInetLeagueReadyState = new GPInetLeagueReadyState("leagueReady", this, _ui);
		_gpInetFreeReadyState = new GPInetFreeReadyState("freeReady", this, _ui);

		IFsmState[] states = {
			new FsmState("load",
				new FsmState.Entry(entryLoad),
				new FsmState.Execute(execLoad),
				null),
			new FsmState("preInit",
				new FsmState.Entry(entryPreInit),
				new FsmState.Execute(execPreInit),
				new FsmState.Exit(exitPreInit)),
			new FsmState("init",
				new FsmState.Entry(entryInit),
				new FsmState.Execute(execInit),
				null),
			new FsmState("illigalDisconnectionMsg",
				new FsmState.Entry(entryIlligalDisconnectionMsg),
				new FsmState.Execute(execIlligalDisconnectionMsg),
				null),
			new FsmState("initNet",
				new FsmState.Entry(entryInitNet),
				new FsmState.Execute(execInitNet),
				null),
			new FsmState("initDirectTop",
				null, new FsmState.Execute(execInitDirectTop), null),
			new FsmState("initDirectLeague",
				null, new FsmState.Execute(execInitDirectLeague), null),
			new FsmState("initDirectFreeTop",
				null, new FsmState.Execute(execInitDirectFreeTop), null),
			new FsmState("initDirectFreeRematch",
				null, new FsmState.Execute(execInitDirectFreeRematch), null),
			new FsmState("initDirectTeamMatching",
				null, null, null),
			new FsmState("waitUI",
				null, null, null),

			new FsmState("internetTop",
				new FsmState.Entry(entryInternetTop),
				new FsmState.Execute(execInternetTop),
				null),
			_gpInetLeagueReadyState,
			_gpInetFreeReadyState,
			new FsmState("error",
				new FsmState.Entry(entryError),
				new FsmState.Execute(execError),
				null),
			new FsmState("errorRoomMax",
				null,
				new FsmState.Execute(execErrorRoomMax),
				null),
			new FsmState("preMoveScene",
				new FsmState.Entry(entryPreMoveScene),
				new FsmState.Execute(execPreMoveScene),
				null),
			new FsmState("moveScene",
				new FsmState.Entry(entryMoveScene),
				null,
				null),
			new FsmState("end",
				null, null, null),
		};
		// The array order must match the order of the add calls below. Each STATE field takes the
		// index add returns, and fsm.next() in execLoad and execPreMoveScene depends on this
		// order.
		_fsm.init(states.Length);

		int i = 0;
		STATE.LOAD						= _fsm.add(states[i++]);
		STATE.PRE_INIT					= _fsm.add(states[i++]);
		STATE.INIT						= _fsm.add(states[i++]);
		STATE.ILLIGAL_DISCONNECTION_MSG	= _fsm.add(states[i++]);
		STATE.INIT_NET					= _fsm.add(states[i++]);
		STATE.INIT_DIRECT_TOP			= _fsm.add(states[i++]);
		STATE.INIT_DIRECT_LEAGUE		= _fsm.add(states[i++]);
		STATE.INIT_DIRECT_FREE_TOP		= _fsm.add(states[i++]);
		STATE.INIT_DIRECT_FREE_REMATCH	= _fsm.add(states[i++]);
		STATE.INIT_DIRECT_TEAM_MATCHING	= _fsm.add(states[i++]);
		STATE.WAIT_UI					= _fsm.add(states[i++]);
		STATE.INTERNET_TOP				= _fsm.add(states[i++]);
		STATE.LEAGUE_READY				= _fsm.add(states[i++]);
		STATE.FREE_READY				= _fsm.add(states[i++]);
		STATE.ERROR						= _fsm.add(states[i++]);
		STATE.ERROR_ROOM_MAX			= _fsm.add(states[i++]);
		STATE.PRE_MOVE_SCENE			= _fsm.add(states[i++]);
		STATE.MOVE_SCENE				= _fsm.add(states[i++]);
		STATE.END						= _fsm.add(states[i++]);

		// START and any unmapped start type go through INIT_NET. The other types enter direct
		// states that expect networking to be running already.
		START_STATE_TABLE[(int)START_TYPE.START			]	= STATE.INIT_NET;
		START_STATE_TABLE[(int)START_TYPE.INET_TOP		]	= STATE.INIT_DIRECT_TOP;
		START_STATE_TABLE[(int)START_TYPE.LEAGUE_TOP	]	= STATE.INIT_DIRECT_LEAGUE;
		START_STATE_TABLE[(int)START_TYPE.FREE_TOP		]	= STATE.INIT_DIRECT_FREE_TOP;
		START_STATE_TABLE[(int)START_TYPE.FREE_REMATCH	]	= STATE.INIT_DIRECT_FREE_REMATCH;
		START_STATE_TABLE[(int)START_TYPE.TEAM_MATCHING	]	= STATE.INIT_DIRECT_TEAM_MATCHING;
	}

	protected override void mainUpdate()
	{
		base.mainUpdate();

		// FSMの実行
		_fsm.execute();
	
		// Network関連のエラーハンドリングの判定は、リザルト表示中以外にしかやらない
		var networkManager = NetworkManager.instance;
		// Skips the check before error handling is enabled, while already in an error state, and
		// while leaving, so an error already being handled does not re-enter ERROR every frame.
		if (!_enableErrorHandling							||
			_fsm.isState(STATE.ERROR)						||
			_fsm.isState(STATE.ERROR_ROOM_MAX)				||
			_fsm.isState(STATE.PRE_MOVE_SCENE)				||
			_fsm.isState(STATE.MOVE_SCENE))
		{
			return;
		}

		// Any later NetworkManager error, from any non-skipped state, moves to ERROR on this
		// frame.
		if (networkManager.isError)
		{
			// 遅延等で発生するエラー
			_fsm.setState(STATE.ERROR);
		}
	}

	protected override void mainDestroy()
	{
		// Drops the state objects, unloads the common UI resources and clears the network
		// callbacks before the base teardown.
		_gpInetFreeReadyState		= null;
		_gpInetLeagueReadyState		= null;

		var		resourceManager		= ResourceManager.instance;
		if (resourceManager != null && _comUIResHdl != null)
		{
			resourceManager.unload(_comUIResHdl);
			_comUIResHdl			= null;
		}

		NetworkManager	networkManager		= NetworkManager.instance;
		if (networkManager != null)
		{
			networkManager.setOnDisconnectByOS(null);
			networkManager.setSendCBs(null);
			networkManager.setRecieveCBs(null);
		}
		base.mainDestroy();
	}

	private void entryLoad(FsmSystem fsm)
	{
		var		resourceManager = ResourceManager.instance;
		// Starts both loads that execLoad waits for.
		_comUIResHdl = resourceManager.load("ui/common");

		var		leagueManager = LeagueManager.instance;
		leagueManager.startLoadGpLeagueIcon();
	}

	private FsmSystem.ACTION execLoad(FsmSystem fsm)
	{
		var		resourceManager = ResourceManager.instance;
		var		gameSceneManager = GameSceneManager.instance;
		var		leagueManager = LeagueManager.instance;
		// Waits frame by frame for the common UI resources, the scene manager's wait flag and the
		// league icons, then for character loading to finish.
		if (!resourceManager.isLoaded(_comUIResHdl) ||
			!gameSceneManager.isWait ||
			!leagueManager.isLoadedGpLeagueIcon()
			)
		{
			return FsmSystem.ACTION.END;
		}

		var		contentManager = ContentManager.instance;
		if (contentManager.isLoadingCharacter)
		{
			return FsmSystem.ACTION.END;
		}

		// キャラクターのインデックスを取得できるようにしておく
		int					totalCharaCount		= CharacterDataManager.instance.getTotalCharacterCount();
		// Builds the table read by getCharacterIndex. For example, a character at sorted position
		// 3 maps to 3. Null entries are skipped and leave their position unused. Dictionary.Add
		// throws if two entries share the same id and content type.
		_characterIndices							= new Dictionary<CharacterDataManager.CharacterID, int>(totalCharaCount);
		for (int i = 0; i < totalCharaCount; i++)
		{
			CharacterInfoDataTable.CharacterInfoData		charaData		= CharacterDataManager.instance.getCharacterInfoFromSorted(i);
			if (charaData == null) { continue; }

			var				charaId			= new CharacterDataManager.CharacterID(){ characterId = charaData.charId, contentType = charaData.contentType };
			_characterIndices.Add(charaId, i);
		}
		// Relies on registration order: the next state after LOAD is PRE_INIT.
		fsm.next();

		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryPreInit(FsmSystem fsm)
	{
		SoundManager.instance.playAsBGM(GPInternetReadyScene.BGM_LABEL, 0.5f);

		// The league state and the UI are initialised here, after loading, because the UI needs
		// _comUIResHdl.
		_gpInetLeagueReadyState.init();
		if (_ui != null)
		{
			_ui.init(this, this, _comUIResHdl);
			_ui.registerInteractionMsgReceiver(this);
		}

		var		gameSceneManager = GameSceneManager.instance;
		// The controller dialog is skipped when it has been shown before in this scene parameter
		// or when an invitation is pending. Otherwise the scene waits in PRE_INIT for input.
		if (gameSceneManager.param.recommendGPController.isOpenOnline ||
			this.isInvited)
		{
			fsm.setState(STATE.INIT);
		}
		else
		{
			if (_ui != null)
			{
				_ui.openControllerDialog();
			}
		}
		// The screen opens in both cases.
		gameSceneManager.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
	}

	private FsmSystem.ACTION execPreInit(FsmSystem fsm)
	{
		// Input counts only while the controller dialog is open and idle, and any input confirms
		// it.
		if (_ui == null || !_ui.isOpenIdleControllerDialog())
		{
			return FsmSystem.ACTION.END;
		}

		if (UIUtility.isInputAny())
		{
			_ui.playSubmitSE();
			fsm.setState(STATE.INIT);
		}

		return FsmSystem.ACTION.END;
	}

	private void exitPreInit(FsmSystem fsm)
	{
		var		gameSceneManager = GameSceneManager.instance;
		// Marks the dialog as shown so that later entries to PRE_INIT go straight to INIT. It also
		// turns input back on.
		gameSceneManager.param.recommendGPController.isOpenOnline = true;
		
		var		es = EventSystem.current;
		UIUtility.setInputActive(es, true);
		
		if (_ui != null)
		{
			_ui.closeControllerDialog();
		}
	}
	
	private void entryInit(FsmSystem fsm)
	{
		var networkManager = NetworkManager.instance;
		// Registers DISCONNECT at ROOM timing as the OS hook for this scene.
		networkManager.setOSHookInfo(new NetworkManager.OSHookInfo
			{
				timing	= NetworkManager.OSHookInfo.TIMING.ROOM,
				process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT
			}
		);

		setLeagueInfoUI();
		if (_ui != null)
		{
			_ui.setActiveSimpleLeagueInfo(true);
		}

		// With 0.5 seconds at about 60 frames per second, execInit waits roughly 30 frames.
		_tmpTimer = GPInternetReadyScene.WAIT_INIT_DIALOG_SEC;
	}

	private FsmSystem.ACTION execInit(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.instance.deltaTime;
		if (_tmpTimer > 0.0f)
		{
			return FsmSystem.ACTION.END;
		}
		_tmpTimer = 0.0f;

		var		networkManager = NetworkManager.instance;
		// Waits while the network reports a disconnect.
		if (networkManager.isDisconnect)
		{
			return FsmSystem.ACTION.END;
		}

		var		saveDataManager = SaveDataManager.instance;
		var		systemData = saveDataManager.systemData;
		// A saved DURING_GP_LEAGUE_BATTLE flag means a league battle was left unfinished. The
		// message is shown before continuing, and only when a UI exists.
		if (_ui != null							&&
			systemData != null					&&
			systemData.getVariousSetting(SystemData.VARIOUS_SETTING.DURING_GP_LEAGUE_BATTLE))
		{
			// dialog表示
			fsm.setState(STATE.ILLIGAL_DISCONNECTION_MSG);
			return FsmSystem.ACTION.END;
		}

		// ネットワークに接続しない場合はInitNetステートに入らないので、Networkのエラーハンドリングを行わない
		{
			var		gameSceneManager = GameSceneManager.instance;
			START_TYPE	startType = gameSceneManager.param.gpInternetReadyStartType;
			// Chooses the next state from the scene parameter's start type. start() also enables
			// network error handling.
			start(fsm, startType);
		}

		if (_ui != null)
		{
			_ui.closeConnectDialog();
		}

		return FsmSystem.ACTION.END;
	}

	private void entryIlligalDisconnectionMsg(FsmSystem fsm)
	{
		// Without a UI, the message is skipped and the scene goes to INIT_NET regardless of the
		// start type.
		if (_ui == null)
		{
			_fsm.setState(STATE.INIT_NET);
			return;
		}

		_ui.showIlligalDisconnectionMsg();

		// フラグを削除
		SaveDataManager		saveDataManager	= SaveDataManager.instance;
		// Clears the flag and saves it so the message appears only once.
		SystemData			systemData		= saveDataManager.systemData;
		if (systemData != null)
		{
			systemData.setVariousSetting(SystemData.VARIOUS_SETTING.DURING_GP_LEAGUE_BATTLE, false);
			saveDataManager.startSystemSave();
		}
	}

	private FsmSystem.ACTION execIlligalDisconnectionMsg(FsmSystem fsm)
	{
		// Waits for the message dialog to close and then continues exactly as execInit does.
		if (_ui.isOpenIlligalDisconnectionDialog)
		{
			return FsmSystem.ACTION.END;
		}

		// ネットワークに接続しない場合はInitNetステートに入らないので、Networkのエラーハンドリングを行わない
		var		gameSceneManager = GameSceneManager.instance;
		START_TYPE	startType = gameSceneManager.param.gpInternetReadyStartType;
		start(fsm, startType);
		
		return FsmSystem.ACTION.END;
	}
	
	private void entryInitNet(FsmSystem fsm)
	{
		_enableErrorHandling = true;

		var		networkManager = NetworkManager.instance;
		// Starts an internet session with CLONE readiness and RELAY mesh. execInitNet waits until
		// it has started.
		networkManager.start(new NetworkManager.StartParam(){ netType	= NetworkManager.NET_TYPE.INET,
		                                                      readyType = NetworkManager.READY_TYPE.CLONE,
		                                                      meshType  = NetworkManager.MESH_TYPE.RELAY } );
		// 通信待機の表示
		if (_ui != null)
		{
			_ui.showConnectDialog();
		}

		// ゲームシーン移動の情報保持
		{
			var	gameSceneManager = GameSceneManager.instance;
			// The next game scene uses the network map parameters.
			gameSceneManager.param.mapParam = gameSceneManager.param.networkMapParam;
		}
	}

	private FsmSystem.ACTION execInitNet(FsmSystem fsm)
	{
		var		networkManager = NetworkManager.instance;
		// Stays here, with the connect dialog open, until the network has started.
		if (!networkManager.isStarted)
		{
			return FsmSystem.ACTION.END;
		}

		// UIのアクティブ切り替え
		if (_ui != null)
		{
			_ui.closeConnectDialog();
		}

		fsm.setState(STATE.INTERNET_TOP);

		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execInitDirectTop(FsmSystem fsm)
	{
		var		networkManager = NetworkManager.instance;
		// The direct start states proceed once the network is started or ready. They then call
		// syncToClone before entering their target state.
		if (!networkManager.isStarted &&
			!networkManager.isReady)
		{
			return FsmSystem.ACTION.END;
		}

		networkManager.syncToClone();

		fsm.setState(STATE.INTERNET_TOP);

		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execInitDirectLeague(FsmSystem fsm)
	{
		var		networkManager = NetworkManager.instance;
		if (!networkManager.isStarted &&
			!networkManager.isReady)
		{
			return FsmSystem.ACTION.END;
		}
		
		networkManager.syncToClone();
		
		if (_ui != null)
		{
			_ui.closeConnectDialog();
		}

		fsm.setState(STATE.LEAGUE_READY);

		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execInitDirectFreeTop(FsmSystem fsm)
	{
		var		networkManager = NetworkManager.instance;
		if (!networkManager.isStarted &&
			!networkManager.isReady)
		{
			return FsmSystem.ACTION.END;
		}

		networkManager.syncToClone();

		if (_ui != null)
		{
			_ui.closeConnectDialog();
		}

		if (_gpInetFreeReadyState != null)
		{
			_gpInetFreeReadyState.setStartType(GPInetFreeReadyState.START_TYPE.TOP);
		}

		fsm.setState(STATE.FREE_READY);

		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execInitDirectFreeRematch(FsmSystem fsm)
	{
		var		networkManager = NetworkManager.instance;
		if (!networkManager.isStarted &&
			!networkManager.isReady)
		{
			return FsmSystem.ACTION.END;
		}
		
		networkManager.syncToClone();

		if (_gpInetFreeReadyState != null)
		{
			_gpInetFreeReadyState.setStartType(GPInetFreeReadyState.START_TYPE.REMATCH);
		}

		fsm.setState(STATE.FREE_READY);

		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryInternetTop(FsmSystem fsm)
	{
		if (_ui != null)
		{
			_ui.hideFreeTopPanel();
			_ui.showTopPanel();
			_ui.showNormalNextArrow();	// トップから飛んでくる際にINTを消しているので、ここで再表示しています。
			_ui.setActiveLeagueInfo(true);
			_ui.setActiveSimpleLeagueInfo(true);
		}
	}

	private FsmSystem.ACTION execInternetTop(FsmSystem fsm)
	{
		// Invitations are polled here on each top-state frame. An invitation to a GP opens the
		// free ready state from its top, and any other invitation leaves through backToMainMenu.
		if (isInvited)
		{
			// invite処理
			if (isInvited && !isInvitedToGP)
			{
				backToMainMenu();
				return FsmSystem.ACTION.END;
			}

			if (_gpInetFreeReadyState != null)
			{
				_gpInetFreeReadyState.setStartType(GPInetFreeReadyState.START_TYPE.TOP);
			}
			fsm.setState(STATE.FREE_READY);
		}

		return FsmSystem.ACTION.END;
	}

	private void entryError(FsmSystem fsm)
	{
		var		networkManager = NetworkManager.instance;
		// showErrorApplet reports the error type. ROOM_MAX goes to its own state. Other errors
		// open a notification whose callback releases execError. NONE, or having no UI, releases
		// it at once.
		NetworkManager.ERROR_TYPE		errType = networkManager.showErrorApplet();
		if (errType != NetworkManager.ERROR_TYPE.NONE && 
			_ui != null)
		{
			if (errType == NetworkManager.ERROR_TYPE.ROOM_MAX)
			{
				fsm.setState(STATE.ERROR_ROOM_MAX);
			}
			else
			{
				// 通信エラーの表示
				setTmpFlagFalse();
				_ui.showMissConnectionNotification(setTmpFlagTrue);
				_ui.closeConnectDialog();
				_ui.closeSearchingDialog();
				_ui.closeNoRoomNotification();
				_ui.closeExitRoomDialog(false);
			}
		}
		else
		{
			setTmpFlagTrue();
		}
		
		// Runs on every path, including the ROOM_MAX one.
		networkManager.startErrorHandling();
	}

	private FsmSystem.ACTION execError(FsmSystem fsm)
	{
		// Waits until the error notification has been dismissed.
		if (!isTmpFlagTrue())
		{
			return FsmSystem.ACTION.END;
		}

		NetworkManager	networkManager = NetworkManager.instance;
		// Both remaining paths end in backToMainMenu. When the network is no longer in error, the
		// return waits until it is started or initialised.
		if (networkManager.isError)
		{
			// Networkがエラーになったらメインメニューに戻る
			backToMainMenu();
			return FsmSystem.ACTION.END;
		}
		
		if (!networkManager.isStarted && !networkManager.isInit)
		{
			return FsmSystem.ACTION.END;
		}

		backToMainMenu();
		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execErrorRoomMax(FsmSystem fsm)
	{
		NetworkManager	networkManager = NetworkManager.instance;
		// WAIT_UI has no handlers, so the scene stays there until a UI message moves it, for
		// example DECIDE_ROOM_NOT_FOUND leading to toTop.
		if (networkManager.isError)
		{
			fsm.setState(STATE.WAIT_UI);
			return FsmSystem.ACTION.END;
		}
		
		// Waits until the network is started or initialised before telling the player that no room
		// was found.
		if (!networkManager.isStarted && !networkManager.isInit)
		{
			return FsmSystem.ACTION.END;
		}

		// 部屋削除完了
		if (_ui != null)
		{
			_ui.closeSearchingDialog();
			_ui.showNoRoomNotification(196);
		}
		fsm.setState(STATE.WAIT_UI);
		
		return FsmSystem.ACTION.END;
	}

	private void entryPreMoveScene(FsmSystem fsm)
	{
		// 暗転開始
		var		gameSceneManager = GameSceneManager.instance;
		// Starts a half-second slide fade-out. Input is disabled here and never re-enabled by this
		// scene.
		gameSceneManager.close(SceneTransition.TransitionType.SLIDE, 0.5f, false);

		// inputはここで終わり
		var		es = EventSystem.current;
		UIUtility.setInputActive(es, false);
	}

	private FsmSystem.ACTION execPreMoveScene(FsmSystem fsm)
	{
		// 暗転終わったので次へ
		bool	isFade = GameSceneManager.instance.isFade;
		// Waits for the fade to finish before notifying the UI.
		if (isFade)
		{
			return FsmSystem.ACTION.END;
		}

		// UIへの通知
		if (_ui != null)
		{
			_ui.onMoveScene();
		}

		// 移動
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	private void entryMoveScene(FsmSystem fsm)
	{
		// With no scene name, the machine simply stays in MOVE_SCENE.
		if (string.IsNullOrEmpty(_nextSceneName))
		{
			return;
		}

		var		gameSceneManager = GameSceneManager.instance;
		gameSceneManager.moveScene(_nextSceneName, SceneTransition.TransitionType.SLIDE);
		_nextSceneName = string.Empty;

		// このシーンはEndステートに移行することはないため、End処理はとくに必要はなし。
	}

	private void start(FsmSystem fsm, START_TYPE startType)
	{
		int			startTypeInt	= (int)startType;
		// A start type that is not an index into the table falls back to INIT_NET, whose entry
		// enables error handling itself.
		if (!START_STATE_TABLE.isValidIndex(startTypeInt))
		{
			fsm.setState(STATE.INIT_NET);
			return;
		}
		
		_enableErrorHandling = true;
		fsm.setState(START_STATE_TABLE[startTypeInt]);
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

	private void setLeagueInfoUI()
	{
		// Fills the league panel from the saved league score, or hides the panel when no league
		// matches the score.
		if (_ui == null)	{ return; }

		var			systemData	= SaveDataManager.instance.systemData;
		uint		score		= systemData.gpLeagueScore;
		
		var			leagueMgr	= LeagueManager.instance;
		GPLeagueDataTable.GPLeagueData		curLeague	= leagueMgr.findGpLeagueByScore(score);
		if (curLeague == null)
		{
			_ui.setActiveLeagueInfo(false);
			_ui.setActiveSimpleLeagueInfo(false);
			return;
		}
		
		// Score reached inside the current league. For example, score 1500 with upper limit 2000
		// and required 1000 gives 1500 - (2000 - 1000) = 500 out of a gauge of 1000.
		uint		remainCurScore	= score - (curLeague.scoreUpperLimit - curLeague.requiredScore);
		
		// 名前
		string					nickname		= AccountManager.instance.getNickname();
		LocaleManager.LANGUAGE	langDef			= LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());
		_ui.setPlayerNameInSimpleInfo(nickname, langDef);
		
		// リーグ名
		_ui.setPlayerLeagueName(curLeague);
		
		// リーグポイントゲージ
		_ui.setScoreGauge(curLeague.requiredScore, remainCurScore);
		
		// ウィン数
		GPLeagueDefData			leagueDef		= leagueMgr.gpLeagueDef;
		// Shows the minimum streak minus the current streak. For example, a minimum of 3 with 1
		// win so far shows 2.
		_ui.setWinningStreakText(leagueDef.leagueWinningStreakCountMin - (int)systemData.gpLeagueWinningStreakCount);
		
		// ランクアップへの道
		bool					isActiveRankUp	= false;
		uint					msgScoreThres	= curLeague.rankUpMessageScoreThreshold;
		// A zero threshold turns the message off. Otherwise, for example, a threshold of 400 with
		// 500 reached shows it.
		if (msgScoreThres > 0 && remainCurScore > msgScoreThres)
		{
			isActiveRankUp = true;
		}
		_ui.setActiveRankUpSoonMessage(isActiveRankUp);
	}

	protected override void onInvitation()
	{
	}
}
