/*
 * Drives the story-battle HUD and its pause flow. The scene calls init and setStageInfo to fill
 * the stage, stock, gem and per-player panels. It then forwards gameplay events to the start and
 * reset methods, which route them by player index to StoryPlayerUI entries or to shared animators.
 * A three-state FsmSystem (wait, main, pause), stepped every frame in Update, polls for pause
 * input in main and unpause input in pause; it shares the _isPause and _pausePlayer flags with
 * pause() and the isPause property. Entering pause ducks the bgm category and gives menu input to
 * the pausing player; leaving pause lifts the ducking. Update also shows a red or yellow low frame
 * rate warning when the setting allows it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public partial class StoryBattleUI : AbstractUIBase
{
	/// <summary>
	/// Animator state and parameter hashes, computed once so that state checks compare ints rather
	/// than strings.
	/// </summary>
	public struct UI_ANIMATOR_HASH
	{
		public static readonly int DISP = UnityEngine.Animator.StringToHash("DisplayState");
		public static readonly int APPEAR = UnityEngine.Animator.StringToHash("AppearState");
		// プレイヤーUI用
		public static readonly int ISACTIVE = UnityEngine.Animator.StringToHash("IsActive");
	}

	/// <summary>
	/// Names of the three FsmSystem states registered in Awake; setState and isState look the
	/// states up by these strings.
	/// </summary>
	private struct STATE
	{
		public const string WAIT = "wait";
		public const string MAIN = "main";
		public const string PAUSE = "pause";
	}   

	// ポーズ時にダッキングするカテゴリ
	private static readonly string[] DUCKING_CATEGORY_IN_PAUSE = {
		"bgm",
	};

	[SerializeField]
	private GameObject _pauseCanvas = null;

	[SerializeField]
	private StoryPlayerUI[] _playerUIs = new StoryPlayerUI[2];

	[SerializeField]
	private Text _timerText = null;

	[SerializeField]
	private Text _playerStockText = null;

	[SerializeField]
	private LocaleString _stageNumberText = null;

	[SerializeField]
	private LocaleString _objectiveText = null;

	[SerializeField]
	private GameObject _playersUIRoot = null;

	/// <summary>
	/// Gets selection focus from the EventSystem when the pause canvas opens, so controller
	/// navigation has a starting point.
	/// </summary>
	[SerializeField]
	private GameObject _firstSelectedObj = null;

	[SerializeField]
	private Animator _openingObjectsAnimator = null;

	[SerializeField]
	private Animator _goalTextAnimator = null;

	[SerializeField]
	private Animator _deadTextAnimator = null;

	[SerializeField]
	private Animator _timeupTextAnimator = null;

	[SerializeField]
	private OpenGoalProgressIndicator _openGoalProgressIndicator = null;

	[SerializeField]
	private LocaleString _objectiveTextinPauseCanvas = null;

	[SerializeField]
	private TutorialDialog _tutorialDialog = null;

	[SerializeField]
	private ContinueDialog _continueDialog = null;

	[SerializeField]
	private LocaleString _cockpitStageNumber = null;

	[SerializeField]
	private LocaleString _clearStageNumber = null;

	[SerializeField]
	private Dialog _confirmationDialog = null;

	[SerializeField]
	private Dialog _toMainMenuDialog = null;

	[SerializeField]
	private Animator _gemAnimator = null;
	
	[SerializeField]
	private uGUITextCustom _gemText = null;

	[SerializeField]
	private CustomInputModule _inputModule = null;

	[SerializeField]
	private GameObject _playerWaiting = null;

	[SerializeField]
	private GameObject _playerEntry = null;

	[SerializeField]
	private RollCounter _gemCounter = null;

	[SerializeField]
	private ArrowAnimators _arrows = null;

	/// <summary>
	/// Null until init; the scene navigation methods return without effect while it is unset.
	/// </summary>
	private StoryBattleScene _scene = null;
	
	private FsmSystem _fsm = new FsmSystem();
	private StoryMapInfoDataTable.StoryMapInfoData _storyInfo = null;
	/// <summary>
	/// Number of players polled for pause input by execMain; zero before init, so no one can pause
	/// until init runs.
	/// </summary>
	private int _playerCount = 0;
	/// <summary>
	/// Index of the player who paused; entryPause hands menu control to this player, and execPause
	/// watches only this player's input.
	/// </summary>
	private int _pausePlayer = 0;
	/// <summary>
	/// Set by pause(), cleared by execPause or unPause, and read from outside through isPause.
	/// </summary>
	private bool _isPause = false;

	public bool isDispTutorial
	{
		get
		{
			return _tutorialDialog == null ? false : _tutorialDialog.isOpen;
		}
	}

	public bool isDispContinueDialog
	{
		get
		{
			return _continueDialog == null ? false : _continueDialog.isOpen;
		}
	}

	public bool isPause
	{
		get
		{
			return _isPause;
		}
	}

	public bool isDispOpeningUIAnimator
	{
		get
		{
			// Compares the short name hash of layer 0's current state with DisplayState; false
			// when no animator is assigned.
			return _openingObjectsAnimator == null ? false : _openingObjectsAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == UI_ANIMATOR_HASH.DISP;
		}
	}

	public bool isAppearGoalUIAnimator
	{
		get
		{
			return _goalTextAnimator == null ? false : _goalTextAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == UI_ANIMATOR_HASH.APPEAR;
		}
	}

	// 初期化
	public void init(int playerCount, uint playerStockNum, StoryBattleScene scene)
	{
		// Kept for the navigation methods, setStageInfo and toContinue, all of which call back
		// into the scene.
		_scene = scene;      

		if(_playerUIs != null)
		{
			// Player panels are switched on only up to playerCount; indices beyond the array or
			// null slots are skipped, so a count of 3 with two slots sets up just two panels.
			for(int i = 0;i < playerCount;i++)
			{
				if(!_playerUIs.isValidIndex(i))continue;

				StoryPlayerUI ui = _playerUIs[i];
				if(ui == null)continue;

				ui.gameObject.SetActive(true);
				ui.init();

				// Once the second player's panel is set up, the waiting-for-player object is
				// hidden because that slot is filled.
				if(i == (int)StageBattleScene.ACTIVE_PLAYERS_INDEX.SECOND)
				{
					if(_playerWaiting != null)
					{
						_playerWaiting.SetActive(false);
					}
				}
			}
		}
		
		setPlayerStockText(playerStockNum);

		if(_gemText != null)
		{
			// The gem total is read from save data once here; later changes reach the screen
			// through decreaseGem's roll counter.
			_gemText.text = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getGems().ToString();
		}

		_playerCount = playerCount;

		// カメラのインジケータを初期化
		resetCameraIndicator();
	}

	public void moveScene(string sceneName)
	{
		if(_scene == null)return;

		_scene.moveScene(sceneName,false);
	}

	public void toStageSetup()
	{
		if(_scene == null)return;

		// Lifts the pause ducking directly, so the music volume is restored even though this path
		// does not move the FSM out of PAUSE.
		resetPauseDucking();
		_scene.interrupt("StageSetup",false);
	}

	public void toMainMenu()
	{
		if(_scene == null)return;

		resetPauseDucking();
		_scene.interrupt("MainMenu",false);
	}

	public void toWorldMap()
	{
		if(_scene == null)return;

		_scene.giveUp("WorldMap");
	}

	public void unPause()
	{
		_isPause = false;
	}

	public void setRender3dTexture(RenderTexture tex)
	{
		
	
	}

	// ステージ情報のUIをセットする
	public void setStageInfo(
		StoryMapInfoDataTable.StoryMapInfoData storyMapData,
		PlayerController playerController,
		IOpenGoalCondition openGoalCondition
	)
	{
		string objectiveText = string.Empty;
		string objectiveLocaleText = string.Empty;

		// All or nothing: if the scene, the data or any required label is missing, no label is
		// touched. _clearStageNumber is optional and checked separately below.
		if(
			_scene == null ||
			storyMapData == null ||
			_stageNumberText == null ||
			_objectiveText == null ||
			_objectiveTextinPauseCanvas == null ||
			_openGoalProgressIndicator == null ||
			openGoalCondition == null
		)
		{
			return;
		}

		_storyInfo = storyMapData;
		// dispName fills every stage number label, and dispOpenGoalType is the locale key for the
		// objective in both the HUD and the pause canvas; the replace procs substitute values
		// taken from the same story data.
		objectiveText = _storyInfo.dispName;
		objectiveLocaleText = _storyInfo.dispOpenGoalType;
		
		_stageNumberText.setLocaleString(objectiveText, new LocaleUtility.DispStageNameReplaceProc(_storyInfo));
		_objectiveText.setLocaleString(objectiveLocaleText, new LocaleUtility.OpenGoalConditionReplaceProc(_storyInfo));
		_objectiveTextinPauseCanvas.setLocaleString(objectiveLocaleText, new LocaleUtility.OpenGoalConditionReplaceProc(_storyInfo));
		_openGoalProgressIndicator.initProgressUI(_scene,_storyInfo,playerController,openGoalCondition.openGoalValue);
		_cockpitStageNumber.setLocaleString(objectiveText, new LocaleUtility.DispStageNameReplaceProc(_storyInfo));

		if(_clearStageNumber != null)
		{
			const int LAST_STAGE_ID = 10;

			// 最終ステージなので 9-10 を 9 だけ表示するようにする
			if(_storyInfo.stageId == LAST_STAGE_ID)
			{
				string worldName = getWorldName();
				_clearStageNumber.setLocaleString(worldName);
			}
			else
			{
				_clearStageNumber.setLocaleString(
					objectiveText,
					new LocaleUtility.DispStageNameReplaceProc(_storyInfo)
				);
			}
		}
	}

	public void resetStageInfo()
	{
		if(_openGoalProgressIndicator == null)return;
		
		_openGoalProgressIndicator.resetProgressUI();
	}
	public void openTutorialWindow(Sprite image, string localeKey)
	{
		if(_tutorialDialog == null)return;

		_tutorialDialog.openTutorialWindow(image,localeKey);
	}

	public void closeTutorialWindow()
	{
		if(_tutorialDialog == null)return;
		
		_tutorialDialog.close();
		UIUtility.playUISE("SE_sys_cmn_00");
	}

	public void openContinueDialog()
	{
		if(_continueDialog == null)return;
		
		_continueDialog.open();
	}

	public void setPlayerStockText(uint playerStockNum)
	{
		if(_playerStockText == null)return;

		_playerStockText.text = playerStockNum.ToString();
	}

	public void startStageTextAnimation()
	{
		UIUtility.startAnimation(_openingObjectsAnimator);
	}

	public void startGoalTextAnimation()
	{
		UIUtility.startAnimation(_goalTextAnimator);
	}

	public void initContinueDialog(uint preGem, uint postGem, uint continueGem, bool canContinue)
	{
		if(_continueDialog == null)return;

		_continueDialog.init(
			preGem,
			postGem,
			continueGem,
			canContinue
		);
	}

	public void startDeadTextAnimation()
	{
		UIUtility.startAnimation(_deadTextAnimator);
	}

	/// <summary>
	/// True when layer 0 of the dead text animator is currently in the state with this hash; false
	/// if no animator is assigned.
	/// </summary>
	public bool isDeadTextState(int stateHash)
	{
		if(_deadTextAnimator == null)return false;

		int hash = _deadTextAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
		return hash == stateHash;
	}

	public void startTimeupTextAnimation()
	{
		UIUtility.startAnimation(_timeupTextAnimator);
	}

	/// <summary>
	/// The per-player methods below share one guard: an index outside _playerUIs or a null slot
	/// makes them return silently.
	/// </summary>
	public void startFireAnimation(int playerIndex,int value)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;
		
		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.startFireAnimation(value);
	}

	public void startBombAnimation(int playerIndex,int value)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;

		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.startBombAnimation(value);
	}

	public void startSpeedAnimation(int playerIndex,int value)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;

		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.startSpeedAnimation(value);
	}

	public void startPunchAnimation(int playerIndex, bool isActive)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;

		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.setActivePunchAnimation(isActive);
	}

	public void startGloveAnimation(int playerIndex, bool isActive)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;

		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.setActiveGloveAnimation(isActive);
	}

	public void startKickAnimation(int playerIndex, bool isActive)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;

		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.setActiveKickAnimation(isActive);
	}

	public void startFullFireAnimation(int playerIndex, bool isActive)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;

		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.setActiveFullFireAnimation(isActive);
	}

	public void startBombTypeAnimation(int playerIndex, Bomb.TYPE bombType)
	{
		if(_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))return;

		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		// Penetration and elasticity are mutually exclusive indicators. NORMAL clears both, REMOTE
		// and unknown types leave them as they are.
		switch(bombType)
		{
			case Bomb.TYPE.NORMAL:
				ui.setActivePenetrationAnimation(false);
				ui.setActiveElasticityAnimation(false);
				break;

			case Bomb.TYPE.REMOTE:
				break;

			case Bomb.TYPE.PENETRATION:
				ui.setActivePenetrationAnimation(true);
				ui.setActiveElasticityAnimation(false);
				break;

			case Bomb.TYPE.ELASTICITY:
				ui.setActivePenetrationAnimation(false);
				ui.setActiveElasticityAnimation(true);
				break;

			default:
				break;
		}
	}

	public void resetStageTextAnimation()
	{
		UIUtility.resetAnimation(_openingObjectsAnimator);
	}

	public void resetGoalTextAnimation()
	{
		UIUtility.resetAnimation(_goalTextAnimator);
	}
	
	public void setGemActive()
	{
		if(_gemAnimator == null)return;

		_gemAnimator.SetBool(UI_ANIMATOR_HASH.ISACTIVE,true);
	}

	public void setGemHide()
	{
		if(_gemAnimator == null)return;

		_gemAnimator.SetBool(UI_ANIMATOR_HASH.ISACTIVE,false);
	}

	/// <summary>
	/// Example: currentGems 30 and decreaseGems 5 roll the counter from 30 to 25 over
	/// GEM_CHANGE_TIME, then hide the gem display from the completion callback. Callers must keep
	/// decreaseGems no greater than currentGems, because the uint subtraction would otherwise wrap
	/// around. A zero decrease hides the display at once.
	/// </summary>
	public void decreaseGem(uint currentGems, uint decreaseGems)
	{
		if(decreaseGems == 0)
		{
			setGemHide();
			return;
		}

		if(_gemCounter != null)
		{
			_gemCounter.startRoll(
				currentGems,
				currentGems - decreaseGems,
				UIUtility.GEM_CHANGE_TIME,
				"SE_sys_cmn_24",
				setGemHide
			);
		}
	}

	/// <summary>
	/// Toggles the pause canvas and, if an EventSystem exists, moves selection focus, switches the
	/// FSM between PAUSE and MAIN and plays the menu sound. Without an EventSystem only the canvas
	/// changes.
	/// </summary>
	public void setPauseCanvaseActive(bool isActive)
	{
		if(_pauseCanvas == null)return;

		_pauseCanvas.SetActive(isActive);

		EventSystem eventSystem = EventSystem.current;
		if(eventSystem == null)return;

		if(isActive)
		{
			eventSystem.SetSelectedGameObject(_firstSelectedObj);
			// Switching into PAUSE runs entryPause, and switching back to MAIN runs exitPause;
			// this is what ducks and restores the bgm.
			_fsm.setState(STATE.PAUSE);
		}
		else
		{
			eventSystem.SetSelectedGameObject(null);
			_fsm.setState(STATE.MAIN);
		}
		UIUtility.playUISE("SE_sys_cmn_04");
	}

	public void setCharacterIcon(int playerIndex,Sprite icon)
	{
		if(_playerUIs == null)return;

		if(!_playerUIs.isValidIndex(playerIndex))return;
		
		StoryPlayerUI ui = _playerUIs[playerIndex];
		if(ui == null)return;

		ui.setCharacterIcon(icon);
	}

	public void count(int remainingValue)
	{
		_openGoalProgressIndicator.count(remainingValue);
	}

	public void toContinue()
	{
		// The dead text and the dialog are reset only when the scene accepts the continue;
		// otherwise the dialog stays open.
		if(_continueDialog == null || !_scene.toContinue())return;

		UIUtility.resetAnimation(_deadTextAnimator);
		_continueDialog.close();
	}

	public void openConfirmationDialog()
	{
		if(_confirmationDialog == null)return;

		_confirmationDialog.open();
	}

	public void openToMainMenuDialog()
	{
		if(_toMainMenuDialog == null)return;

		_toMainMenuDialog.open();
	}

	public void hideWaitingEntryText()
	{
		if(_playerWaiting != null)
		{
			_playerWaiting.SetActive(true);
		}
		if(_playerEntry != null)
		{
			_playerEntry.SetActive(false);
		}
	}
	
	public void showWaitingText()
	{
		if(_playerWaiting != null)
		{
			_playerWaiting.SetActive(true);
		}
		if(_playerEntry != null)
		{
			_playerEntry.SetActive(false);
		}
	}

	public void showEntryText()
	{
		if(_playerWaiting != null)
		{
			_playerWaiting.SetActive(false);
		}
		if(_playerEntry != null)
		{
			_playerEntry.SetActive(true);
			UIUtility.playUISE(SE_2P_ENTRY);
		}
	}

	/// <summary>
	/// Hands UI navigation input to the given player's controller.
	/// </summary>
	public void setUiControlPlayer(int controlPlayer)
	{
		// inputModuleの制御中プレイヤーを書き換え
		if(_inputModule != null)
		{
			_inputModule.setControlPlayer(controlPlayer);
		}
	}

	public void changeMainState()
	{
		_fsm.setState(STATE.MAIN);
	}

	public void changeWaitState()
	{
		_fsm.setState(STATE.WAIT);
	}

	public void resetCameraIndicator()
	{
		// Both arrows start hidden; init calls this so that no camera arrow is left over from
		// earlier.
		_arrows.setActiveLeftObject(false);
		_arrows.setActiveRightObject(false);
	}

	public void startCameraIndicator(StoryBattleScene.CAMERA_MOVE_TYPE type)
	{
		// Shows the arrow for the camera direction; other move types leave both arrows untouched.
		switch(type)
		{
			case StoryBattleScene.CAMERA_MOVE_TYPE.LEFT:
				_arrows.setActiveLeftObject(true);
				break;

			case StoryBattleScene.CAMERA_MOVE_TYPE.RIGHT:
				_arrows.setActiveRightObject(true);
				break;
		}
	}

	public void endCameraIndicator(StoryBattleScene.CAMERA_MOVE_TYPE type)
	{
		// Ends the indicator by triggering the arrow's own animation rather than hiding the
		// object.
		switch(type)
		{
			case StoryBattleScene.CAMERA_MOVE_TYPE.LEFT:
				_arrows.activeLeftAnimation();
				break;

			case StoryBattleScene.CAMERA_MOVE_TYPE.RIGHT:
				_arrows.activeRightAnimation();
				break;
		}
	}

	public void startPause(int playerIndex)
	{
		// Pausing is only allowed from MAIN: requests in WAIT, or while already paused, are
		// dropped.
		if( ! _fsm.isState(STATE.MAIN))
		{
			// 行動をキャンセルする
			return ;
		}

		pause(playerIndex);
	}

	
	private void Awake()
	{
		
		// WAIT has no callbacks, MAIN only polls for pause input, and PAUSE has entry, per-frame
		// and exit handlers.
		_fsm.init(
			new FsmState(STATE.WAIT),
			new FsmState(STATE.MAIN,null, execMain),
			new FsmState(STATE.PAUSE, entryPause, execPause, exitPause)
		);

		// 低fpsかどうかを検出するため
		string pathBase = "/StoryBattle/UIRoot/";
		// The warning canvas is found by an absolute hierarchy path. If it is absent, both warning
		// objects stay null and Update skips them.
		GameObject speedWarning = GameObject.Find(pathBase + "SpeedWarningCanvas");
		if((bool)speedWarning)
		{
			speedWarning.SetActive(true);
			_objectSpeedYellow = GameObject.Find(pathBase + "SpeedWarningCanvas/Yellow");
			_objectSpeedRed = GameObject.Find(pathBase + "SpeedWarningCanvas/Red");
		}
	}

	private void Update()
	{
		// Steps the FSM once per frame before the frame rate check.
		_fsm.execute();

		// 警告画面制御（以下）
		float timeScale = 1 / Time.deltaTime;
		bool isActiveObjectSpeedRed = false;
		bool isActiveObjectSpeedYellow = false;
		SaveDataManager.SystemData settings = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

		// Each timer is restarted on every frame at or above its threshold, so a warning appears
		// only after one continuous second below it. Example: a steady 50 fps keeps restarting the
		// red timer (50 ≥ 45) but not the yellow one (50 < 60), so yellow shows after 1 s. Red
		// takes precedence when both qualify.
		if(settings.getSteamSettingAt(SteamSetting.index.ENABLE_LOW_FPS_WARNING) != SteamSetting.value.DISABLE)
		{
			// 赤画面は「O回フレームが落ちる」
			if(timeScale >= WARNING_RED_FPS)
			{
				// 以下の if 分に入らなかったときに1秒間のタイマーを再始動する
				_lowSpeedCountRed = Time.realtimeSinceStartup;		
			}
			// 黄色画面は「毎回フレームが落ちる」
			if(timeScale >= WARNING_YELLOW_FPS)
			{
				// 以下の if 分に入らなかったときに1秒間のタイマーを再始動する
				_lowSpeedCountYellow = Time.realtimeSinceStartup;		
			}
			// 赤画面
			if(Time.realtimeSinceStartup - _lowSpeedCountRed >= WARNING_RED_INTERVALTIME)
			{
				isActiveObjectSpeedRed = true;
			}
			// 黄色画面
			else if(Time.realtimeSinceStartup - _lowSpeedCountYellow >= WARNING_YELLOW_INTERVALTIME)
			{
				isActiveObjectSpeedYellow = true;
			}
		}
		// When the setting is disabled, both flags stay false and any visible warning is hidden.
		if((bool)_objectSpeedRed)
		{
			_objectSpeedRed.SetActive(isActiveObjectSpeedRed);
		}
		if((bool)_objectSpeedYellow)
		{
			_objectSpeedYellow.SetActive(isActiveObjectSpeedYellow);
		}
		// 警告画面制御（以上）
	}

	private FsmSystem.ACTION execMain(FsmSystem fsm)
	{
		// Each player in turn is checked, so if several press pause in the same frame the last
		// index becomes _pausePlayer. This only sets the flags; the state change to PAUSE comes
		// through setPauseCanvaseActive.
		for(int i = 0;i < _playerCount;i++)
		{
			if(!UIUtility.isInputPause(i))continue;

			pause(i);
		}
		return FsmSystem.ACTION.END;
	}

	private void entryPause(FsmSystem fsm)
	{
		// Registered as the PAUSE entry handler: ducks the bgm and hands menu control to the
		// player who paused.
		setPauseDucking();

		// inputModuleの制御中プレイヤーを変更
		if(_inputModule != null)
		{
			_inputModule.setControlPlayer(_pausePlayer);
		}
	}

	private FsmSystem.ACTION execPause(FsmSystem fsm)
	{
		// Only the pausing player's input can end the pause, and only while neither confirmation
		// dialog is open, so pressing pause inside a dialog does not unpause behind it.
		if( ! UIUtility.isInputPause(_pausePlayer))
		{
			return FsmSystem.ACTION.END;
		}
		if(_confirmationDialog == null || !_confirmationDialog.isOpen)
		{
			if(_toMainMenuDialog == null || !_toMainMenuDialog.isOpen)
			{
				_isPause = false;
			}
		}
		return FsmSystem.ACTION.END;
	}

	private void exitPause(FsmSystem fsm)
	{
		resetPauseDucking();
	}

	// 低fps警告の判定値
	private const float WARNING_RED_FPS = 45f;
	private const float WARNING_YELLOW_FPS = 60f;
	private const float WARNING_RED_INTERVALTIME = 1f;
	private const float WARNING_YELLOW_INTERVALTIME = 1f;
	// 低fpsかどうかを検出するための時間
	private float _lowSpeedCountYellow = 0;
	private float _lowSpeedCountRed = 0;
	// 低fps警告画面用オブジェクト
	private GameObject _objectSpeedYellow = null;
	private GameObject _objectSpeedRed = null;

	private string getWorldName()
	{
		StoryManager storyManager = SingletonBase<StoryManager>.getInstance();
		// Returns an empty string when the world id has no entry, which leaves the clear label
		// blank.
		WorldInfoDataTable.WorldInfoData data = storyManager.getWorldInfo(_storyInfo.worldId);

		if(data == null)return string.Empty;

		return data.worldName;
	}

	private void setPauseDucking()
	{
		// Passes ratio 0.5 and time 0.5 to setDucking for each listed category, skipping null or
		// empty names.
		SoundManager sm = SingletonBaseWithGameObject<SoundManager>.getInstance();
		const float DUCKING_RATIO = 0.5f;
		const float DUCKING_TIME = 0.5f;

		for(int i = 0; i < DUCKING_CATEGORY_IN_PAUSE.Length; ++i)
		{
			string category = DUCKING_CATEGORY_IN_PAUSE[i];

			if(string.IsNullOrEmpty(category))
			{
				continue;
			}

			sm.setDucking(category, DUCKING_RATIO, DUCKING_TIME);
		}
	}

	// ポーズ状態解除
	private void resetPauseDucking()
	{
		// Undoes setPauseDucking over the same 0.5 time for the same categories; it is called from
		// exitPause and before leaving the scene.
		SoundManager sm = SingletonBaseWithGameObject<SoundManager>.getInstance();
		const float DUCKING_TIME = 0.5f;

		for(int i = 0; i < DUCKING_CATEGORY_IN_PAUSE.Length; ++i)
		{
			string category = DUCKING_CATEGORY_IN_PAUSE[i];

			if(string.IsNullOrEmpty(category))
			{
				continue;
			}

			sm.resetDucking(category, DUCKING_TIME);
		}
	}

	// ポーズさせる
	private void pause(int playerIndex)
	{
		// Ignored while the confirmation dialog is open; otherwise it records who paused and gives
		// that player menu control at once.
		if(_confirmationDialog == null || !_confirmationDialog.isOpen)
		{
			_isPause = true;
			_pausePlayer = playerIndex;

			if(_inputModule != null)
			{
				_inputModule.setControlPlayer(_pausePlayer);
			}
		}
	}

	/// <summary>
	/// Played by showEntryText when the entry object is shown.
	/// </summary>
	private const string SE_2P_ENTRY = "SE_sys_cmn_28";
}
