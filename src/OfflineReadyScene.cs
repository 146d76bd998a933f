/*
 * Drives the offline battle preparation screen through a string-keyed state machine registered in
 * Awake and stepped on every mainUpdate. Init turns input off and sets up the UI, load builds a
 * character-id-to-index table and waits for map thumbnails and character content, and open waits
 * for the scene transition and may show a controller dialog. Rule, stage and character selection
 * follow, moved only by the public submit and cancel handlers, which act only in their matching
 * state. After all players are fixed it waits for voices, fades out and moves to the battle scene,
 * with shared flags carrying decisions into later entry and exit handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

/*!
 * ローカルバトル選択シーン
 * 他メニュー混在
 */
public class OfflineReadyScene : SceneBase
{
	/// <summary>
	/// The same strings register the states in Awake and are used in every isState and setState
	/// call.
	/// </summary>
	private struct STATE
	{
		public const string INIT			= "init";				//!< 初期化
		public const string LOAD			= "load";				//!< 読込み待ち
		public const string OPEN			= "open";				//!< フェードの待ち
		public const string CONTROLLER_DIALOG = "controllerDialog";	//!< コントローラーをGUI操作させるか確認する
		public const string RULE_SELECT		= "ruleSelect";			//!< ルール選択
		public const string STAGE_SELECT	= "stageSelect";		//!< ステージ選択
		public const string CHARACTER_SELECT= "characterSelect";	//!< キャラクター選択
		public const string MAIN			= "main";				//!< メイン操作状態
		public const string PRE_MOVESCENE	= "preMoveScene";		//!< シーン移動前待機状態
		public const string FADE_OUT		= "fadeOut";			//!< フェードアウト
		public const string MOVESCENE		= "moveScene";			//!< シーン移動
	}

	public const LocaleDef.COMMON PLAYER_NAME_KEY   = LocaleDef.COMMON.CONTROL_PLAYER;
	public const LocaleDef.COMMON COM_NAME_KEY = LocaleDef.COMMON.CONTROL_COMPUTER;
	public const int PLAYER1_INDEX = 0;

	/// <summary>
	/// Assigned to the base-class _previousScene in entryInit and compared with _nextSceneName in
	/// execFadeOut to choose movePreviousScene over moveScene.
	/// </summary>
	private const string PREVIOUS_SCENE = "MainMenu";
	private const int INIT_CONTROL_PLAYER = 1;
	/// <summary>
	/// Sentinel that getCharacterIndex returns for every failure case.
	/// </summary>
	private const int INVALID_CHARACTER_INDEX = -1;
	/// <summary>
	/// Upper bound in seconds on how long execPreMoveScene keeps waiting for voices before fading
	/// out.
	/// </summary>
	private const float VOICE_WAIT_TIME_MAX = 2.00f;

	[SerializeField]
	private OfflineReadyUI _ui	= null;							//!< UI

	private FsmSystem _fsm		= new FsmSystem();
	private string _nextSceneName = string.Empty;
	private IHandle _mapThumbnailResHdl = null;					//!< サムネイルのハンドル
	/// <summary>
	/// Built in entryLoad and null before it, so earlier lookups return INVALID_CHARACTER_INDEX.
	/// </summary>
	private System.Collections.Hashtable _characterIndices = null;//!< キャラクターIDからテーブルのインデックス変換テーブル

	/// <summary>
	/// True from Awake until execOpen sees the opening transition finish, and true again once
	/// MOVESCENE is entered; while true, mainUpdate ignores isInvited.
	/// </summary>
	bool _settingUp = true;
	/// <summary>
	/// Countdown for the voice wait, reset to VOICE_WAIT_TIME_MAX in entryPreMoveScene.
	/// </summary>
	float _tmpTimer = 0;
	/// <summary>
	/// Read by exitCharacterSelect to keep the character panel open when leaving for battle.
	/// </summary>
	bool _isGotoBattle		= false;
	/// <summary>
	/// Passed to closeStageSelect on exit: true when stage select is left forward to character
	/// select, false when cancelled back to rules.
	/// </summary>
	bool _nextCharacterPanel= false;

	//==============================================================================
	// public
	//==============================================================================
	//============================================================================================
	/*!
		@brief	ルール選択決定
	 */
	//============================================================================================
	public void onSubmitRuleSelect()
	{
		// Each handler checks the current state first, so a submit or cancel from a panel that is
		// no longer active is dropped.
		if(_fsm.isState(STATE.RULE_SELECT) == false)
			return;

		_fsm.setState(STATE.STAGE_SELECT);
		// execute is called right away instead of waiting for the per-frame call in mainUpdate.
		_fsm.execute();
	}
	//========================================
	//! キャンセルルール選択
	//========================================
	public void onCancelRuleSelect()
	{
		if(_fsm.isState(STATE.RULE_SELECT) == false)
			return;

		var soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		// Cancelling the first selection step leaves the scene: the BGM is popped,
		// movePreviousScene is requested directly, and the machine jumps to MOVESCENE without
		// passing through PRE_MOVESCENE or FADE_OUT.
		soundMgr.popBGM(true,0.5f);
		movePreviousScene();            // 前のシーンに戻る

		_fsm.setState(STATE.MOVESCENE);
		_fsm.execute();
	}

	//========================================
	//! ステージ選択決定
	//========================================
	public void onSubmitStageSelect()
	{
		if(_fsm.isState(STATE.STAGE_SELECT) == false)
			return;

		// ステージ情報の表示
		if(_ui != null)
			_ui.setStageInfos();

		// Set before setState so exitStageSelect passes true to closeStageSelect.
		_nextCharacterPanel = true;
		_fsm.setState(STATE.CHARACTER_SELECT);
		_fsm.execute();
	}
	//========================================
	//! ステージ選択キャンセル
	//========================================
	public void onCancelStageSelect()
	{
		if(_fsm.isState(STATE.STAGE_SELECT) == false)
			return;

		// False here tells closeStageSelect that the exit is a step back to rule selection.
		_nextCharacterPanel = false;
		_fsm.setState(STATE.RULE_SELECT);
		_fsm.execute();
	}

	//========================================
	//! 全プレイヤー決定
	//========================================
	public void onAllPlayerFix()
	{
		if(_fsm.isState(STATE.CHARACTER_SELECT) == false)
			return;

		// Set before the state change so exitCharacterSelect sees it. execute is not called here;
		// the next mainUpdate's execute picks up PRE_MOVESCENE.
		_isGotoBattle = true;
		_fsm.setState(STATE.PRE_MOVESCENE);
	}

	//========================================
	//! キャラクター選択キャンセル
	//========================================
	public void onCancelCharacterSelect()
	{
		if(_fsm.isState(STATE.CHARACTER_SELECT) == false)
			return;

		// _isGotoBattle is still false on this path, so exitCharacterSelect closes the character
		// panel.
		_fsm.setState(STATE.STAGE_SELECT);
		_fsm.execute();
	}

	//==============================================================================
	// 取得系関数I/F
	//==============================================================================

	//============================================================================================
	/*!
	 *	@brief	キャラクターIDからテーブルのインデックス取得
	 *	@param[in] characterID キャラクターID
	 */
	//============================================================================================
	public int getCharacterIndex(CharacterDataManager.CharacterID characterID)
	{
		if (_characterIndices == null)
		{
			return INVALID_CHARACTER_INDEX;
		}

		// Keys are CharacterID values of id and content type; values are sorted positions.
		// Example: the character at sorted position 3 maps to 3.
		if (!_characterIndices.Contains(characterID))
		{
			return INVALID_CHARACTER_INDEX;
		}

		var tmp = _characterIndices[characterID];

		// Values are stored boxed in the Hashtable; the type test guards the unboxing cast.
		if (!(tmp is int))
		{
			return INVALID_CHARACTER_INDEX;
		}

		return (int)tmp;
	}

	public string getTeamName(int teamIndex)
	{
		var characterData		= SingletonBase<CharacterDataManager>.getInstance();
		// Returns an empty string, not null, when team data is absent or teamIndex has no entry.
		if (characterData.teamInfos == null)
		{
			return string.Empty;
		}

		var team				= characterData.teamInfos.getTeamInfoData(teamIndex);
		if (team == null)
		{
			return string.Empty;
		}

		return team.teamName;
	}

	//==============================================================================
	// 内部関数
	//==============================================================================
	//============================================================================================
	/*!
	 *	@brief	開始時
	 */
	//============================================================================================
	private void Awake()
	{
		// Each FsmState gets a name and then entry, exec and exit delegates. CONTROLLER_DIALOG has
		// no entry handler because execOpen opens that dialog before switching to it.
		_fsm.init(new IFsmState[]
		{
			// 初期化状態
			new FsmState
			(
				STATE.INIT,
				entryInit
			),

			// 読み込み状態
			new FsmState
			(
				STATE.LOAD,
				entryLoad,
				execLoad
			),

			// フェード初期化
			new FsmState
			(
				STATE.OPEN,
				entryOpen,
				execOpen
			),

			// コントローラー認識ダイアログ
			new FsmState
			(
				STATE.CONTROLLER_DIALOG,
				null,
				execControllerDialog,
				exitControllerDialog
			),

			// ルール選択
			new FsmState
			(
				STATE.RULE_SELECT,
				entryRuleSelect,
				execRuleSelect,
				exitRuleSelect
			),
			// ステージ選択
			new FsmState
			(
				STATE.STAGE_SELECT,
				entryStageSelect,
				execStageSelect,
				exitStageSelect
			),
			// キャラクター選択
			new FsmState
			(
				STATE.CHARACTER_SELECT,
				entryCharacterSelect,
				execCharacterSelect,
				exitCharacterSelect
			),
			// メイン操作状態
			new FsmState
			(
				STATE.MAIN,
				entryMain
			),
			// シーン移動前待機状態
			new FsmState
			(
				STATE.PRE_MOVESCENE,
				entryPreMoveScene,
				execPreMoveScene
			),
			// フェードアウト状態
			new FsmState
			(
				STATE.FADE_OUT,
				entryFadeOut,
				execFadeOut
			),
			// シーン移動状態
			new FsmState
			(
				STATE.MOVESCENE,
				entryMoveScene
			)
		});
		// Keeps mainUpdate from acting on an invitation until the opening transition has finished.
		_settingUp = true;
	}

	//============================================================================================
	/*!
		@brief	更新
	 */
	//============================================================================================
	protected override void mainUpdate()
	{
		// After the redirect, entering MOVESCENE sets _settingUp back to true, so the redirect is
		// not repeated on later frames.
		if (isInvited && !_settingUp)
		{
			moveToInvitedMainMenu();
			_fsm.setState(STATE.MOVESCENE);
		}

		// The base update runs before the state machine is stepped each frame.
		base.mainUpdate();
		_fsm.execute();
	}

	//============================================================================================
	/* private
	 *	@brief	初期化状態(進行不可)
	 */
	//============================================================================================
	private void entryInit(FsmSystem fsm)
	{
		var soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		soundMgr.playAsBGM("BGM_sys_prepare_01",0.5f);

		_previousScene			= PREVIOUS_SCENE;
		EventSystem eventSystem	= EventSystem.current;
		// Input stays off through loading and the opening transition; entryMain turns it back on,
		// and entryFadeOut and entryMoveScene turn it off again.
		UIUtility.setInputActive(eventSystem, false);

		if(_ui != null)
		{
			_ui.init();
		}

		// Found by hierarchy path; if the object or component is missing, the text is left as it
		// is.
		GameObject objGuidanceNotice	= GameObject.Find("/OfflineReady/UIRoot/RecommendControllerCanvas/Panel/ConfirmationText");
		if (objGuidanceNotice != null)
		{
			uGUITextCustom textCustom	= objGuidanceNotice.GetComponent<uGUITextCustom>();
			if (textCustom != null)
			{
				// Pinning the maximum auto-resize size to the minimum keeps the confirmation text
				// from growing past its smallest size.
				textCustom.resizeTextMaxSize	= textCustom.resizeTextMinSize;
			}
		}

		// 状態変更
		fsm.setState(STATE.LOAD);
	}

	//============================================================================================
	/* private
	 *	@brief	読み込み状態(更新はロード待ち)
	 */
	//============================================================================================
	private void entryLoad(FsmSystem fsm)
	{
		var resourceMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		var characterData		= SingletonBase<CharacterDataManager>.getInstance();
		var characterCount		= characterData.getTotalCharacterCount();
		// Capacity is the total character count, though null entries are skipped.
		_characterIndices		= new System.Collections.Hashtable(characterCount);
		for (var i = 0; i < characterCount; i++)
		{
			// Null entries are skipped without shifting later ones, because the loop counter
			// itself is stored as the index.
			var characterInfo	= characterData.getCharacterInfoFromSorted(i);
			if (characterInfo == null)
			{
				continue;
			}

			//!< キャラクターID生成
			CharacterDataManager.CharacterID characterID = new CharacterDataManager.CharacterID
			{
				characterId = characterInfo.charId,
				contentType = characterInfo.contentType
			};

			// Hashtable.Add throws ArgumentException if two characters share the same id and
			// content type.
			_characterIndices.Add(characterID, i);
		}

		// マップサムネイルのロード
		_mapThumbnailResHdl		= resourceMgr.load("map/map_thumbnail_pack_01");
	}
	/// <summary>
	/// Polled each frame; stays in LOAD until the thumbnail handle reports loaded, _ui is assigned
	/// and ContentManager is no longer loading characters, so a missing _ui keeps the scene in
	/// LOAD.
	/// </summary>
	private FsmSystem.ACTION execLoad(FsmSystem fsm)
	{
		var resourceMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		//------------------
		// ロード待ち
		//------------------
		if (!resourceMgr.isLoaded(_mapThumbnailResHdl))
		{
			return FsmSystem.ACTION.END;
		}

		if (_ui == null)
		{
			return FsmSystem.ACTION.END;
		}

		var contentMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();
		//------------------
		// ロード待ち
		//------------------
		if(!resourceMgr.isLoaded(_mapThumbnailResHdl) || contentMgr.isLoadingCharacter)
		{
			return FsmSystem.ACTION.END;
		}

		// next() advances the machine to the following state instead of naming one.
		fsm.next();	// 次の状態へ
		return FsmSystem.ACTION.END;
	}

	//============================================================================================
	/*!
	 *	@brief	フェードイン状態(進行不可)
	 *	@details オープン待ちが終わるまで待つ
	 */
	//============================================================================================
	private void entryOpen(FsmSystem fsm)
	{
		var gameSceneManager	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
	}

	private FsmSystem.ACTION execOpen(FsmSystem fsm)
	{
		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Stays in OPEN until the scene manager reports isWait.
		if(gameSceneManager.isWait == false)
		{
			return FsmSystem.ACTION.END;
		}

		// From here on, mainUpdate may act on invitations.
		_settingUp = false;
		//----------------------------
		// ゲームパッド認識確認へ
		//----------------------------
		bool isRecommendController = gameSceneManager.param.recommendController.isOpenOffline;
		// exitControllerDialog sets isOpenOffline to true, so the controller dialog appears only
		// while that parameter is still false.
		if (isRecommendController)
		{
			// 次の状態へ
			fsm.setState(STATE.RULE_SELECT);
		}
		else
		{
			if (_ui != null)
			{
				_ui.openControllerDialog();
			}
			// ステートをコントローラー認識ダイアログへ
			fsm.setState(STATE.CONTROLLER_DIALOG);
		}

		return FsmSystem.ACTION.CONTINUE;
	}

	//============================================================================================
	/*!
	 *	@brief	コントローラー認識ダイアログ状態
	 *	@details 入力があればルール選択へ進む
	 */
	//============================================================================================
	private FsmSystem.ACTION execControllerDialog(FsmSystem fsm)
	{
		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if (gameSceneManager.isWait == false)
		{
			return FsmSystem.ACTION.END;
		}

		// Input is read only while the dialog reports isOpenIdleControllerDialog.
		if (_ui == null || _ui.isOpenIdleControllerDialog() == false)
		{
			return FsmSystem.ACTION.END;
		}

		// Any input from player index 0 confirms the dialog and moves on to rule selection.
		if (UIUtility.isInputAny(PLAYER1_INDEX))
		{
			_ui.playSubmitSE();
			fsm.setState(STATE.RULE_SELECT);
		}
		return FsmSystem.ACTION.END;
	}

	//============================================================================================
	/*!
	 *	@brief	コントローラー認識ダイアログ終了
	 */
	//============================================================================================
	private void exitControllerDialog(FsmSystem fsm)
	{
		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Recorded on exit so later visits go straight to rule selection in execOpen.
		gameSceneManager.param.recommendController.isOpenOffline = true;

		if (_ui != null)
		{
			_ui.closeControllerDialog();
		}
	}

	//============================================================================================
	/*!
	 *	@brief	ルール選択開始
	 */
	//============================================================================================
	private void entryRuleSelect(FsmSystem fsm)
	{
		if (_ui != null)
		{
			_ui.showRulePanel();
		}
	}

	//============================================================================================
	/*!
	 *	@brief	ルール選択状態
	 */
	//============================================================================================
	private FsmSystem.ACTION execRuleSelect(FsmSystem fsm)
	{
		// The selection exec handlers do nothing; the selection states change only through the
		// public submit and cancel handlers.
		return FsmSystem.ACTION.END;
	}

	//============================================================================================
	/*!
	 *	@brief	ルール選択終了
	 */
	//============================================================================================
	private void exitRuleSelect(FsmSystem fsm)
	{
		if (_ui != null)
		{
			_ui.closeRulePanel();
		}
	}
	//============================================================================================
	/*!
	 *	@brief	ステージ選択開始
	 */
	//============================================================================================
	private void entryStageSelect(FsmSystem fsm)
	{
		if(_ui != null)
			_ui.showStageSelect();
	}
	//============================================================================================
	/*!
	 *	@brief	ステージ選択状態
	 */
	//============================================================================================
	private FsmSystem.ACTION execStageSelect(FsmSystem fsm)
	{
		return FsmSystem.ACTION.END;
	}
	//============================================================================================
	/*!
	 *	@brief	ステージ選択終了
	 */
	//============================================================================================
	private void exitStageSelect(FsmSystem fsm)
	{
		// The flag tells closeStageSelect whether the character panel is opening next.
		if(_ui != null)
			_ui.closeStageSelect(_nextCharacterPanel);
	}

	//============================================================================================
	/*!
	 *	@brief	キャラクター選択開始
	 */
	//============================================================================================
	private void entryCharacterSelect(FsmSystem fsm)
	{
		if (_ui != null)
			_ui.showCharacterSelect();
	}
	//============================================================================================
	/*!
	 *	@brief	キャラクター選択状態
	 */
	//============================================================================================
	private FsmSystem.ACTION execCharacterSelect(FsmSystem fsm)
	{
		return FsmSystem.ACTION.END;
	}

	//============================================================================================
	/*!
	 *	@brief	キャラクター選択終了
	 */
	//============================================================================================
	private void exitCharacterSelect(FsmSystem fsm)
	{
		// Player information is set on every exit, forward or cancelled; only the panel close
		// depends on _isGotoBattle.
		if (_ui != null)
		{
			// プレイヤー情報を設定
			_ui.setPlayerInfos();
			// バトルへ向かう場合は閉じない
			if(_isGotoBattle == false)
				_ui.closeCharacterSelect();
		}
	}

	//============================================================================================
	/*!
	 *	@brief	メイン操作状態
	 */
	//============================================================================================
	private void entryMain(FsmSystem fsm)
	{
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, true);
	}

	//============================================================================================
	/*!
	 *	@brief	シーン移動前処理
	 */
	//============================================================================================
	private void entryPreMoveScene(FsmSystem fsm)
	{
		// Starts the voice wait afresh each time this state is entered.
		_tmpTimer = VOICE_WAIT_TIME_MAX;
	}

	//============================================================================================
	/*!
	 *	@brief	シーン移動前処理
	 */
	//============================================================================================
	private FsmSystem.ACTION execPreMoveScene(FsmSystem fsm)
	{
		//--------------------------------------------------------------
		// ボイスを途切れさせない
		//--------------------------------------------------------------
		if (_tmpTimer > 0.0f && _ui != null && _ui.isPlayingVoices())
		{
			// The wait ends when voices stop, _ui is missing or the timer runs out. Example: at 60
			// frames per second with voices still playing, the 2.0 s budget lasts about 120
			// frames.
			_tmpTimer -= Time.deltaTime;

			return FsmSystem.ACTION.END;
		}

		// The only destination this path sets, which execFadeOut compares with PREVIOUS_SCENE.
		_nextSceneName = "LocalBattle";	//次の画面決定

		fsm.setState(STATE.FADE_OUT);

		return FsmSystem.ACTION.CONTINUE;
	}
	//============================================================================================
	/*!
	 *	@brief	フェードアウト処理
	 */
	//============================================================================================
	private void entryFadeOut(FsmSystem fsm)
	{
		if (_ui != null)
		{
			// Voices fade and input is turned off before the half-second scene fade starts.
			_ui.voiceFadeOut();
		}
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);

		var gameSceneManager	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.close(SceneTransition.TransitionType.FADE, 0.5f, false);

	}

	private FsmSystem.ACTION execFadeOut(FsmSystem fsm)
	{
		var gameSceneManager	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Scene movement waits until the fade reported by isFade has finished.
		if(gameSceneManager.isFade)
		{
			return FsmSystem.ACTION.END;
		}

		// Equality with PREVIOUS_SCENE selects movePreviousScene; any other name goes through
		// moveScene with a fade transition.
		if(_nextSceneName == PREVIOUS_SCENE)
		{
			movePreviousScene();
		}
		else
		{
			moveScene(_nextSceneName);
		}

		if(_ui != null)
		{
			_ui.onMoveScene();
		}

		// Advances to the state after FADE_OUT once the move has been requested.
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	//============================================================================================
	/*!
	 *	@brief	シーン移動状態
	 */
	//============================================================================================
	private void entryMoveScene(FsmSystem fsm)
	{
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
		// Restoring _settingUp stops mainUpdate from starting another invitation redirect during
		// the move.
		_settingUp = true;
	}
	//============================================================================================
	/*!
	 *	@brief	シーン移動
	 */
	//============================================================================================
	private void moveScene(string sceneName)
	{
		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.moveScene(sceneName, SceneTransition.TransitionType.FADE);
	}

	//============================================================================================
	/* protected
	 *	@brief	招待受取時の通知
	 */
	//============================================================================================
	protected override void onInvitation()
	{
	}
};
