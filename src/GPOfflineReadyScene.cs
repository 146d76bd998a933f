/*
 * Drives the offline match setup screen with a state machine. Awake registers eight states and
 * mainUpdate runs it once per frame. The flow goes init → load → open, then to the controller
 * dialog or straight to battle settings, and later to a timed pre-move wait, a fade-out and the
 * final move. Load builds a character-ID-to-index lookup and loads the common UI bundle that the
 * UI and getSprite share. The _settingUp flag keeps invitation handling off until the opening UI
 * is shown, and the bundle handle is released in mainDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// オフライン用対戦手続きシーン.
/// </summary>
public class GPOfflineReadyScene : SceneBase, IIconSpriteController
{
	/// <summary>
	/// すれ違い通信用プレイヤー名
	/// </summary>
	public const LocaleDef.COMMON PLAYER_NAME_KEY = LocaleDef.COMMON.CONTROL_PLAYER;

	/// <summary>
	/// すれ違い通信用COM名
	/// </summary>
	public const LocaleDef.COMMON COM_NAME_KEY = LocaleDef.COMMON.CONTROL_COMPUTER;

	/// <summary>
	/// プレイヤー１のインデックス.
	/// </summary>
	public const int PLAYER1_INDEX = 0;


	/// <summary>
	/// 無効なキャラクターインデックス
	/// </summary>
	public const int INVALID_CHARACTER_INDEX = -1;

	// ステート
	private struct STATE
	{
		/// <summary>
		/// These strings are the state keys given to FsmSystem; execControllerDialog passes the
		/// literal "battleSettings", so BATTLE_SETTING's value must stay equal to it.
		/// </summary>
		public const string INIT = "init";
		public const string LOAD = "load";
		public const string OPEN = "open";
		public const string CONTROLLER_DIALOG = "controllerDialog";
		public const string BATTLE_SETTING = "battleSettings";
		public const string PRE_MOVESCENE = "preMoveScene";
		public const string FADE_OUT = "fadeOut";

		public const string MOVESCENE = "moveScene";
	};

	// 前のシーン名(これを元に遷移元情報を設定する)
	private const string PREVIOUS_SCENE = "GPMainMenu";

	/// <summary>
	/// コントローラ接続状況初期化フラグ
	/// </summary>
	private const int INIT_CONTROL_PLAYER = 1;

	/// <summary>
	/// 会話終了後にmoveSceneまでの待ち時間最大
	/// </summary>
	private const float VOICE_WAIT_TIME_MAX = 2f;

	/// <summary>
	/// 観衆のloopSE
	/// </summary>
	private const string SE_CHEER = "SE_btl_kasnei_06";

	/// <summary>
	/// βSE停止までの時間
	/// </summary>
	private const float SE_CHEER_FADE_TIME = 1f;

	/// <summary>
	/// May be null; every call on it is guarded, so the state machine still advances without a UI.
	/// </summary>
	[SerializeField]
	private GPOfflineReadyUI _ui = null;

	private FsmSystem _fsm = new FsmSystem();

	private string _nextSceneName = string.Empty;

	/// <summary>
	/// Stays null until entryLoad runs; until then getCharacterIndex reports
	/// INVALID_CHARACTER_INDEX for every ID.
	/// </summary>
	private Dictionary<CharacterDataManager.CharacterID, int> _characterIndices = null;

	/// <summary>
	/// Handle of the looping crowd sound. entryOpen starts it only while this is INVALID_ID, and
	/// entryMoveScene stops it and resets it, so re-entering open never stacks a second loop.
	/// </summary>
	private int _cheerSeId = SoundManager.INVALID_ID;

	/// <summary>
	/// Countdown in seconds: entryPreMoveScene sets it to VOICE_WAIT_TIME_MAX and execPreMoveScene
	/// subtracts the frame time.
	/// </summary>
	private float _tmpTimer;

	/// <summary>
	/// True from Awake until execOpen sees the first UI open; while true, mainUpdate ignores
	/// isInvited.
	/// </summary>
	private bool _settingUp = true;

	//キャッシュ
	private IHandle _uiCommonHdl = null;

	/// <summary>
	/// キャラクター顔アイコン.
	/// </summary>
	public Sprite getSprite(IHandle hdl, string assetName)
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// The handle comes from the caller, so the sprite is looked up in whichever bundle that
		// handle refers to.
		return resMgr.getAsset<Sprite>(hdl, assetName);
	}

	/// <summary>
	/// 申告のコントローラ非推奨ウィンドウでキャンセルが選択された.
	/// </summary>
	public void onCancelRuleSelect()
	{
		SoundManager mgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		// Fades the pushed BGM over 0.5 seconds before leaving. Running execute right away applies
		// MOVESCENE's entry (input off, crowd sound stopped) in this call rather than on the next
		// frame.
		mgr.popBGM(true, 0.5f);
		// 前のシーンに戻す.
		movePreviousScene();
		_fsm.setState(STATE.MOVESCENE);
		_fsm.execute();
	}

	/// <summary>
	/// 戦闘シーン(GPOfflineMultiBattle)に遷移
	/// </summary>
	public void gotoBattle()
	{
		// Only switches the state; entryPreMoveScene then records player settings and starts the
		// two-second wait before the battle scene is requested.
		_fsm.setState(STATE.PRE_MOVESCENE);
	}

	/// <summary>
	/// キャラクターIDからキャラクターインデックスを返す
	/// </summary>
	public int getCharacterIndex(CharacterDataManager.CharacterID characterID)
	{
		int index;
		// Example: an ID that entryLoad did not add, or any call before loading, returns -1.
		if (_characterIndices == null || !_characterIndices.TryGetValue(characterID, out index))
		{
			return INVALID_CHARACTER_INDEX;
		}
		return index;
	}

	/// <summary>
	/// チーム名取得.
	/// </summary>
	/// <returns>The team name.</returns>
	/// <param name="teamIndex">Team index.</param>
	public string getTeamName(int teamIndex)
	{
		CharacterDataManager charMgr = SingletonBase<CharacterDataManager>.getInstance();
		// Returns an empty string both when the team table is absent and when the index has no
		// entry.
		if (charMgr.teamInfos == null)
		{
			return string.Empty;
		}

		TeamInfoDataTable.TeamInfoData data = charMgr.teamInfos.getTeamInfoData(teamIndex);
		if (data == null)
		{
			return string.Empty;
		}

		return data.teamName;
	}

	// Awake
	private void Awake()
	{
		// ステート設定
		_fsm.init(
			new FsmState(STATE.INIT, entryInit, null, null),
			new FsmState(STATE.LOAD, entryLoad, execLoad, null),
			new FsmState(STATE.OPEN, entryOpen, execOpen, null),
			new FsmState(STATE.CONTROLLER_DIALOG, null, execControllerDialog, exitControllerDialog),
			new FsmState(STATE.BATTLE_SETTING, entryBattleSetting, null, null),
			new FsmState(STATE.PRE_MOVESCENE, entryPreMoveScene, execPreMoveScene, null),
			new FsmState(STATE.FADE_OUT, entryFadeOut, execFadeOut, null),
			new FsmState(STATE.MOVESCENE, entryMoveScene, null, null)
		);

		_settingUp = true;
	}

	// 更新処理
	protected override void mainUpdate () 
	{
		// 招待要求
		if (isInvited && !_settingUp)
		{
			// The invitation path replaces the current destination and forces MOVESCENE; base
			// update and execute still run afterwards in the same frame.
			moveToInvitedMainMenu();
			_fsm.setState(STATE.MOVESCENE);
		}
		
		// 親クラスの更新を呼ぶ
		base.mainUpdate();

		_fsm.execute();
	}

	// 破棄
	protected override void mainDestroy()
	{
		base.mainDestroy();

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// The handle is null if the scene is destroyed before entryLoad ran; unloading clears it
		// so a second destroy does nothing.
		if (resMgr != null && _uiCommonHdl != null)
		{
			resMgr.unload(_uiCommonHdl);
			_uiCommonHdl = null;
		}
	}

	/// <summary>
	/// 遷移処理
	/// </summary>
	protected override void sendMoveSceneMessage(string sceneName)
	{
		GameSceneManager mgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Every scene move from here, including the battle transition, uses the slide transition.
		mgr.moveScene(sceneName, SceneTransition.TransitionType.SLIDE);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void entryInit(FsmSystem fsm)
	{
		// プレイヤー名の上書き.
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		LocaleManager locMgr = SingletonBase<LocaleManager>.getInstance();
		// Fills exactly six slots, so both playerParams and DISP_PLAYER_INDEX_LOCALE_KEYS need at
		// least six entries or this throws.
		for (int i = 0; i < 6; ++i)
		{
			gameSceneManager.param.multiplayParam.playerParams[i].playerName = locMgr.tbl.getLocaleDataVal(BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[i]);
		}

		// 遷移予約情報保存
		_previousScene = PREVIOUS_SCENE;

		// コントロールを無効にする
		EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		// Input stays off while resources load and the screen opens.
		UIUtility.setInputActive(eventSystem, false);

        // コントローラ通信チュートリアルフォント読み込みの都合上縮小しておく
        GameObject go = GameObject.Find("/GPOfflineReady/UIRoot/RecommendControllerCanvas/Panel/ConfirmationText");
        if (go != null)
        {
            uGUITextCustom textCustom = go.GetComponent<uGUITextCustom>();
            if (textCustom != null)
            {
                // Setting the max to the min size means best-fit can never enlarge this text
                // beyond its minimum.
                textCustom.resizeTextMaxSize = textCustom.resizeTextMinSize;
            }
        }

        fsm.setState(STATE.LOAD);
	}

	/// <summary>
	/// リソース読み込み開始
	/// </summary>
	private void entryLoad(FsmSystem fsm)
	{
		CharacterDataManager charMgr = SingletonBase<CharacterDataManager>.getInstance();

		int length = charMgr.getTotalCharacterCount();
		// Keys combine charId and contentType, and the value is the position in the sorted list;
		// Add throws if two entries share both fields.
		_characterIndices = new Dictionary<CharacterDataManager.CharacterID, int>(length);
		for (int index = 0; index < length; ++index)
		{
			CharacterInfoDataTable.CharacterInfoData charData = charMgr.getCharacterInfoFromSorted(index);
			if (charData == null)
			{
				continue;
			}

			CharacterDataManager.CharacterID characterID = new CharacterDataManager.CharacterID();
			characterID.characterId = charData.charId;
			characterID.contentType = charData.contentType;
			_characterIndices.Add(characterID, index);
		}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// Starts an asynchronous load; execLoad polls isLoaded on this handle each frame.
		_uiCommonHdl = resMgr.load("ui/common");
	}

	/// <summary>
	/// リソース読み込み待ち.
	/// </summary>
	private FsmSystem.ACTION execLoad(FsmSystem fsm)
	{
		ContentManager contMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();
		// Waits for both character content and the UI bundle; END leaves the state unchanged so
		// the check repeats next frame.
		if (contMgr.isLoadingCharacter)
		{
			return FsmSystem.ACTION.END;
		}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if (!resMgr.isLoaded(_uiCommonHdl))
		{
			return FsmSystem.ACTION.END;
		}

		// 表示
		if (_ui != null)
		{
			// The UI receives the same handle that mainDestroy unloads, so it must not outlive
			// this scene.
			_ui.init(this, _uiCommonHdl);
		}

		fsm.next();

		return FsmSystem.ACTION.END;
	}

	//開始手続関数
	private void entryOpen(FsmSystem fsm)
	{
		//BGM再生
		SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
		soundManager.playAsBGM("BGM_gra_prepare", 0.5f);

		if (_cheerSeId == SoundManager.INVALID_ID)
		{
			_cheerSeId = soundManager.play(SE_CHEER, -1f);
		}

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		//コントローラーによる通信済みの場合はルール選択
		if (gameSceneManager.param.recommendGPController.isOpenOffline)
		{
			if (_ui != null)
			{
				_ui.showRulePanel();
			}
		}
		else //初だしはシステムダイアログ表示
		{
			if (_ui != null)
			{
				_ui.openControllerDialog();
			}
		}
	}

	//初期UI表示待ち
	private FsmSystem.ACTION execOpen(FsmSystem fsm)
	{
		// ルール・メンバー選択UI表示待ち
		if (_ui != null && !_ui.isOpendInitUI())
		{
			return FsmSystem.ACTION.END;
		}

		_settingUp = false;

		// オープン
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// _settingUp is cleared just before this, so invitations are honoured from the moment the
		// screen starts opening.
		gameSceneManager.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);

		//コントローラーによる通信済みの場合はルール選択待ち
		if (gameSceneManager.param.recommendGPController.isOpenOffline)
		{
			fsm.setState(STATE.BATTLE_SETTING);
		}
		else //初だしはシステムダイアログ待ち
		{
			fsm.setState(STATE.CONTROLLER_DIALOG);
		}

		return FsmSystem.ACTION.CONTINUE;
	}

	//コントローラシステムダイアログ呼び出し
	private FsmSystem.ACTION execControllerDialog(FsmSystem fsm)
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Input is ignored until the scene manager reports it is waiting, so a press during the
		// open transition cannot dismiss the dialog.
		if (!gameSceneManager.isWait)
		{
			return FsmSystem.ACTION.END;
		}

		// Only input for index 0, the first player, closes the dialog.
		if (UIUtility.isInputAny(0))
		{
			if (_ui != null)
			{
				_ui.playSubmitSE();
			}
			fsm.setState("battleSettings");
		}

		return FsmSystem.ACTION.END;
	}

	//コントローラシステムダイアログ終了時
	private void exitControllerDialog(FsmSystem fsm)
	{
		//コントローラ情報追加済みフラグ入れておく
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.recommendGPController.isOpenOffline = true;

		if (_ui != null)
		{
			_ui.closeControllerDialog();
		}
	}

	// ルール・メンバー選択UI呼び出し
	private void entryBattleSetting(FsmSystem fsm)
	{
		//ここでwindow_ruleを表示する
		if (_ui != null)
		{
			_ui.showRulePanel();
		}
	}

	//移動直前
	private void entryPreMoveScene(FsmSystem fsm)
	{
		//ここで各プレイヤーのステータスを設定する
		if (_ui != null)
		{
			_ui.setPlayerInfos();
		}

		// Example: at 60 frames per second the two-second wait lasts about 120 frames.
		_tmpTimer = VOICE_WAIT_TIME_MAX;
	}
	//戦闘シーンが変わるのを待つ
	private FsmSystem.ACTION execPreMoveScene(FsmSystem fsm)
	{
		if (_tmpTimer > 0)
		{
			_tmpTimer -= Time.deltaTime;
			return FsmSystem.ACTION.END;
		}

		// マップID取得.
		MapDataManager mapMgr = SingletonBase<MapDataManager>.getInstance();
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		_nextSceneName = "GPOfflineMultiBattle";

		// The loading tip is chosen from the map currently set in the scene parameters.
		GPMapInfoDataTable.GPMapInfoData data = mapMgr.getGpMapInfo(gameSceneManager.param.mapParam.gpMapId);
		string tipsKey = mapMgr.findGpTipsKeyByGpMapInfo(data);

		gameSceneManager.setTipsText(tipsKey);

		fsm.setState(STATE.FADE_OUT);

		return FsmSystem.ACTION.CONTINUE;
	}

	//フェードアウト開始と同時に遷移予約し
	private void entryFadeOut(FsmSystem fsm)
	{
		// コントロールを無効にする
		EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);

		// 移動
		sendMoveSceneMessage(_nextSceneName);
	}

	//フェードアウト終了を見て終了
	private FsmSystem.ACTION execFadeOut(FsmSystem fsm)
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if (gameSceneManager.isFade)
		{
			return FsmSystem.ACTION.END;
		}

		if (_ui != null)
		{
			_ui.onMoveScene();
		}

		// Advances past FADE_OUT without naming a state.
		fsm.next();

		return FsmSystem.ACTION.CONTINUE;
	}

	// 移動
	private void entryMoveScene(FsmSystem fsm)
	{
		// コントロールを無効にする
		EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);

		// Fades the crowd loop out over SE_CHEER_FADE_TIME seconds.
		if (_cheerSeId != SoundManager.INVALID_ID)
		{
			SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
			soundManager.stop(_cheerSeId, SE_CHEER_FADE_TIME);
			_cheerSeId = SoundManager.INVALID_ID;
		}

		// MOVESCENE is also reached from onCancelRuleSelect before the opening UI finishes, so the
		// flag is cleared here as well.
		_settingUp = false;
	}

	/// <summary>
	/// Left empty: invitations are handled by polling isInvited in mainUpdate.
	/// </summary>
	protected override void onInvitation()
	{
	}
}
