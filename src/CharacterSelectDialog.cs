/*
 * Runs the character-select screen. It keeps the per-player setup panels and the 3D preview
 * viewers in step, using a string-keyed state machine that Update ticks every frame. init stores
 * the UI and creates default models. It also hands this object to each panel as its data source
 * and resource controller. open seeds each panel from the scene manager's character params. In the
 * open state, pad input is routed to the panels until every controlled panel is fixed. In the
 * all-fixed state, a submit on pad 0 writes the choices back and moves to the next scene.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CharacterSelectDialog : Dialog, ICharacterDataController, ITopknotDataController
{

	/// <summary>
	/// State names registered with _fsm in Awake; open, close and openConfirmation switch between
	/// them directly.
	/// </summary>
	private struct STATE
	{
		public const string CLOSE = "close";
		public const string OPEN = "open";
		public const string ALL_FIX = "allFix";
		public const string DIALOG = "dialog";
	}

	/// <summary>
	/// True while the confirmation dialog opened by openConfirmation is showing; execDialog leaves
	/// this state once that dialog closes.
	/// </summary>
	public bool isDialogState
	{
		get
		{
			return _fsm.isState(STATE.DIALOG);
		}
	}

	[SerializeField]
	private Dialog _dialog;

	[SerializeField]
	private CustomInputModule _inputModule;

	/// <summary>
	/// Indexed by player index; open, init and setCharacterparams read characterParams at the same
	/// indices.
	/// </summary>
	[SerializeField]
	private StageSetupPlayerInfo[] _playerInfos = new StageSetupPlayerInfo[2];

	[SerializeField]
	private CharacterSelectObjectViewer[] _characterViewers = new CharacterSelectObjectViewer[2];

	[SerializeField]
	private Animator _nextButtonAnimator;

	private FsmSystem _fsm = new FsmSystem();

	/// <summary>
	/// Per-pad repeat timers used by padUpdate; pads with an index past 7 get no directional input.
	/// </summary>
	private float[] _inputTimers = new float[8];

	private StageSetupUI _ui;

	public override void open(int initIdx = 0)
	{
		// The state is set before base.open runs, so the open state's entry hides the next button
		// for this opening.
		_fsm.setState(STATE.OPEN);
		base.open();

		if (_playerInfos == null)
		{
			return;
		}

		GameSceneManager gameSceneManager = GameSceneManager.getInstance();
		StageSetupScene stageSetupScene = null;

		if (_ui != null)
		{
			stageSetupScene = _ui.scene;
		}

		// 表示モデルのセットアップ処理
		for (int i = 0; i < _playerInfos.Length; i++)
		{
			if (!_playerInfos.isValidIndex(i))
			{
				continue;
			}

			StageSetupPlayerInfo playerInfo = _playerInfos[i];

			if (playerInfo == null)
			{
				continue;
			}

			// Assumes characterParams has at least as many entries as _playerInfos.
			MoveSceneParam.CharacterParam characterParam = gameSceneManager.param.characterParams[i];

			// キャラデータの取得と不正値補正
			CharacterDataManager.CharacterID characterId = characterParam.characterId;
			CharacterDataManager.TopKnotID topknotId = characterParam.topKnotId;

			// An invalid character falls back to built-in character 0, and an invalid topknot to
			// built-in topknot 0, so the panel always starts on a real entry.
			if (characterId == CharacterDataManager.CharacterID.INVALID_ID)
			{
				characterId.contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN;
				characterId.characterId = 0;
			}

			if (topknotId == CharacterDataManager.TopKnotID.INVALID_ID)
			{
				topknotId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
				topknotId.topKnotId = 0;
			}

			// Without a scene from init, every panel starts at list index 0.
			int characterIndex = 0;
			if (stageSetupScene != null)
			{
				characterIndex = stageSetupScene.getCharacterIndex(characterId);
			}

			// The panel is reset before its initial values are set, so a reopened dialog does not
			// keep earlier selections.
			playerInfo.resetState();

			// プレイヤーかどうかで変わる初期化処理
			if (characterParam.controlType == BattleDef.CONTROL_TYPE.PLAYER)
			{
				playerInfo.setInitValue(BattleDef.CONTROL_TYPE.PLAYER, characterIndex, topknotId);
			}

			// ランダム、ノットプレイヤーの場合は未設定状態にする
			else
			{
				playerInfo.setInitValue(BattleDef.CONTROL_TYPE.NONE, characterIndex, topknotId);
			}
		}
	}

	public override void close()
	{
		_fsm.setState(STATE.CLOSE);
		base.close();
	}

	/// <summary>
	/// This and the following data getters return 0 or null while CharacterDataManager has no
	/// instance yet.
	/// </summary>
	public int getCharacterDataLength()
	{
		// テーブル作成待ち対応
		CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
		if (charaDataMgr == null)
		{
			return 0;
		}

		return charaDataMgr.getTotalCharacterCount();
	}

	public int getTopknotDataLength()
	{
		// テーブル作成待ち対応
		CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
		if (charaDataMgr == null)
		{
			return 0;
		}

		return charaDataMgr.getTotalTopknotCount();
	}

	public CharacterInfoDataTable.CharacterInfoData getCharacterData(int id)
	{
		// テーブル作成待ち対応
		CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
		if (charaDataMgr == null)
		{
			return null;
		}

		// The id is treated as a position in the sorted character list, not as a CharacterID.
		return charaDataMgr.getCharacterInfoFromSorted(id);
	}

	public TopKnotInfoDataTable.TopKnotInfoData getTopKnotData(CharacterDataManager.TopKnotID topKnotId)
	{
		// テーブル作成待ち対応
		CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
		if (charaDataMgr == null)
		{
			return null;
		}

		return charaDataMgr.getTopKnotInfo(topKnotId);
	}

	public TopKnotInfoDataTable.TopKnotInfoData getTopKnotDataByTotalIndex(int totalTopKnotIndex)
	{
		// テーブル作成待ち対応
		CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
		if (charaDataMgr == null)
		{
			return null;
		}

		return charaDataMgr.getTopKnotInfoByTotalIndex(totalTopKnotIndex);
	}

	/// <summary>
	/// Rebuilds only the body model in the viewer; the topknot is left as it is. Nothing happens
	/// before init or for a negative index.
	/// </summary>
	public void changeCharacterResource(int playerIndex, int characterIndex)
	{
		// テーブル作成待ち対応
		if (_ui == null || _characterViewers == null || !_characterViewers.isValidIndex(playerIndex) ||
			characterIndex < 0)
		{
			return;
		}

		CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
		if (charaDataMgr == null)
		{
			return;
		}

		CharacterInfoDataTable.CharacterInfoData characterData = charaDataMgr.getCharacterInfoFromSorted(characterIndex);
		if (characterData == null)
		{
			return;
		}

		CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
		if (viewer == null)
		{
			return;
		}

		// 一時的にキャラのみ
		viewer.createCharacter(CharacterDataManager.getCharacterId(characterData));
	}

	/// <summary>
	/// Rebuilds only the topknot in the viewer, using the pack, prefab and rod flag from the
	/// topknot table.
	/// </summary>
	public void changeTopKnotResource(int playerIndex, CharacterDataManager.TopKnotID topknotId)
	{
		// テーブル作成待ち対応
		if (_ui == null || _characterViewers == null || !_characterViewers.isValidIndex(playerIndex))
		{
			return;
		}

		CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
		if (charaDataMgr == null)
		{
			return;
		}

		TopKnotInfoDataTable.TopKnotInfoData topKnotData = charaDataMgr.getTopKnotInfo(topknotId);
		if (topKnotData == null)
		{
			return;
		}

		CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
		if (viewer == null)
		{
			return;
		}

		// 一時的にトップノットのみ
		viewer.createTopknot(topKnotData.topKnotPack, topKnotData.topKnotPrefab, topKnotData.rodEnable);
	}

	public void changeCharacterIcon(int playerIndex, CharacterDataManager.CharacterID characterId)
	{
		if (_ui == null)
		{
			return;
		}

		_ui.setIcon(playerIndex, characterId);
	}

	public void rotateCharacter(int playerId, bool isCharacterSelect)
	{
		if (_characterViewers == null || !_characterViewers.isValidIndex(playerId))
		{
			return;
		}

		CharacterSelectObjectViewer viewer = _characterViewers[playerId];
		if (viewer == null)
		{
			return;
		}

		viewer.rotateCharacter(isCharacterSelect);
	}

	public void setCharacterJoinState(int playerId, bool isJoin)
	{
		if (_characterViewers == null || !_characterViewers.isValidIndex(playerId))
		{
			return;
		}

		CharacterSelectObjectViewer viewer = _characterViewers[playerId];
		if (viewer == null)
		{
			return;
		}

		// Always passes false and the WHITE team here; _ui is used below without a null check.
		viewer.setJoinState(isJoin, false, TeamInfoTypedef.TEAM_TYPE.WHITE);

		_ui.setActiveInfo(playerId, isJoin);
	}

	public void setSubmitObjectsActive(int playerId, bool isActive)
	{
		if (_characterViewers == null || !_characterViewers.isValidIndex(playerId))
		{
			return;
		}

		CharacterSelectObjectViewer viewer = _characterViewers[playerId];
		if (viewer == null)
		{
			return;
		}

		viewer.setActiveSubmitObjects(isActive, TeamInfoTypedef.TEAM_TYPE.INVALID);
	}

	/// <summary>
	/// True as soon as any panel still has a voice playing.
	/// </summary>
	public bool isPlayingVoices()
	{
		if (_playerInfos == null)
		{
			return false;
		}

		for (int i = 0; i < _playerInfos.Length; i++)
		{
			StageSetupPlayerInfo playerInfo = _playerInfos[i];
			if (playerInfo == null)
			{
				continue;
			}

			if (playerInfo.isPlayingVoice())
			{
				return true;
			}
		}

		return false;
	}

	public void voiceFadeOut()
	{
		if (_playerInfos == null)
		{
			return;
		}

		for (int i = 0; i < _playerInfos.Length; i++)
		{
			StageSetupPlayerInfo playerInfo = _playerInfos[i];
			if (playerInfo == null)
			{
				continue;
			}

			playerInfo.voiceFadeOut();
		}
	}

	/// <summary>
	/// Opens the nested confirmation dialog. Each panel's input is reset so a press made now does
	/// not carry into the panels. Switching to the dialog state stops execOpen from routing input
	/// until execDialog sees the dialog close.
	/// </summary>
	public void openConfirmation()
	{
		if (_dialog == null)
		{
			return;
		}

		_dialog.open();

		// ダイアログ有効中はPlayerInfoは反応しない
		for (int i = 0; i < _playerInfos.Length; i++)
		{
			StageSetupPlayerInfo playerInfo = _playerInfos[i];

			if (playerInfo == null)
			{
				continue;
			}
			playerInfo.resetInput();
		}

		_fsm.setState(STATE.DIALOG);
	}

	// Tapの初期化に必要な情報はすべて強参照を保持する
	public void init(StageSetupUI ui, int controllerCount)
	{
		// If either check fails, _ui keeps its old value and nothing else is initialised.
		if (_characterViewers == null || ui == null)
		{
			return;
		}

		_ui = ui;

		for (int i = 0; i < _characterViewers.Length; i++)
		{
			CharacterSelectObjectViewer viewer = _characterViewers[i];

			if (viewer == null)
			{
				continue;
			}

			// Each viewer is told its own array index.
			viewer.init(i);
		}

		CharacterDataManager characterDataMgr = CharacterDataManager.getInstance();
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();
		CharacterInfoDataTable.CharacterInfoData defaultCharacterInfo = characterDataMgr.getCharacterInfoFromSorted(0);

		TopKnotInfoDataTable.TopKnotInfoData defaultTopknotInfo = characterDataMgr.getTopKnotInfoByTotalIndex(0);

		// If either default table entry is missing, init returns before the player panels are
		// initialised.
		if (defaultCharacterInfo == null || defaultTopknotInfo == null)
		{
			return;
		}

		if (_characterViewers != null)
		{
			for (int n = 0; n < _characterViewers.Length; n++)
			{
				CharacterSelectObjectViewer viewer = _characterViewers[n];

				if (viewer == null)
				{
					continue;
				}
				// Every viewer starts with the first sorted character and the first topknot by
				// total index, whatever the params hold.
				viewer.createCharacter(CharacterDataManager.getCharacterId(defaultCharacterInfo));
				viewer.createTopknot(defaultTopknotInfo.topKnotPack, defaultTopknotInfo.topKnotPrefab, defaultTopknotInfo.rodEnable);
			}
		}

		if (_playerInfos != null)
		{
			for (int i2 = 0; i2 < _playerInfos.Length; i2++)
			{
				StageSetupPlayerInfo playerInfo = _playerInfos[i2];

				if (playerInfo == null)
				{
					continue;
				}

				// Panels whose param is not PLAYER are initialised as NONE. This object fills all
				// three controller roles.
				if (gameSceneManager.param.characterParams[i2].controlType == BattleDef.CONTROL_TYPE.PLAYER)
				{
					playerInfo.init(this, this, this, i2, BattleDef.CONTROL_TYPE.PLAYER);
				}
				else
				{
					playerInfo.init(this, this, this, i2, BattleDef.CONTROL_TYPE.NONE);
				}
			}
		}
	}

	/// <summary>
	/// Reports whether a character is free for playerIndex. The check skips the caller's own panel
	/// and any panel that is waiting or has no list. Example: player 0 asks for index 3 while
	/// player 1 is active with 3 selected, so the result is false.
	/// </summary>
	public bool canUseCharacterIndex(int playerIndex, int characterIndex)
	{
		if (_playerInfos == null)
		{
			return true;
		}

		for (int n = 0; n < _playerInfos.Length; n++)
		{
			if (playerIndex == n)
			{
				continue;
			}

			StageSetupPlayerInfo playerInfo = _playerInfos[n];

			if (playerInfo == null || playerInfo.isWait || playerInfo.characterList == null)
			{
				continue;
			}

			if (characterIndex == playerInfo.characterList.getSelectedCharaId())
			{
				return false;
			}
		}
		return true;
	}

	public void returnCharacterModels()
	{
		if (_characterViewers == null)
		{
			return;
		}

		for (int i = 0; i < _characterViewers.Length; i++)
		{
			CharacterSelectObjectViewer viewer = _characterViewers[i];
			if (viewer == null)
			{
				continue;
			}

			viewer.returnCharacterModel();
		}
	}

	/// <summary>
	/// Returns 1 when there is no panel array, but 0 when every panel is non-player.
	/// </summary>
	public int getControlPlayerCount()
	{
		if (_playerInfos == null)
		{
			return 1;
		}

		int playerCount = 0;
		for (int i = 0; i < _playerInfos.Length; i++)
		{
			StageSetupPlayerInfo playerInfo = _playerInfos[i];

			if (playerInfo == null)
			{
				continue;
			}

			if (playerInfo.characterParam.controlType == BattleDef.CONTROL_TYPE.PLAYER)
			{
				++playerCount;
			}
		}

		return playerCount;
	}

	/// <summary>
	/// CLOSE has no callbacks and DIALOG only an exec. The FsmSystem therefore does nothing while
	/// the dialog is closed.
	/// </summary>
	private void Awake()
	{
		_fsm.init(
			new FsmState(STATE.CLOSE, null, null, null),
			new FsmState(STATE.OPEN, entryOpen, execOpen, null),
			new FsmState(STATE.ALL_FIX, entryAllFix, execAllFix, null),
			new FsmState(STATE.DIALOG, null, execDialog, null)
		);
	}

	private void Update()
	{
		_fsm.execute();
	}

	private void entryOpen(FsmSystem fsm)
	{
		if (_nextButtonAnimator != null)
		{
			UIUtility.setActive(_nextButtonAnimator, false);
		}
	}

	/// <summary>
	/// Pad 0 is always processed; other pads are only read once connected.
	/// </summary>
	private FsmSystem.ACTION execOpen(FsmSystem fsm)
	{
		if (_playerInfos == null)
		{
			return FsmSystem.ACTION.END;
		}

		InputAdapter adapter = InputAdapter.getInstance();

		for (int i = 0; i < _playerInfos.Length; i++)
		{
			StageSetupPlayerInfo playerInfo = _playerInfos[i];

			if (playerInfo == null)
			{
				continue;
			}

			if (i != 0 && !adapter.isConnected(i))
			{
				// コントローラーがつながれたことがない、かつ制御すべきキャラの場合次に進めないので初期状態に強制設定
				if (playerInfo.characterParam.controlType == BattleDef.CONTROL_TYPE.PLAYER)
				{
					playerInfo.resetState();
				}
				continue;
			}

			// Directional input is applied before submit and cancel. In a single frame, submit
			// wins over cancel.
			padUpdate(i, playerInfo);

			if (UIUtility.isInputSubmit(i))
			{
				playerInfo.onSubmit();
			}
			else if (UIUtility.isInputCancel(i))
			{
				playerInfo.onCancel(-1);
			}
		}

		// 全員分のステートを確認
		if (isAllPlayerFix())
		{
			fsm.setState(STATE.ALL_FIX);
			return FsmSystem.ACTION.END;
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Speed is reset to 1 before the next-button animator is shown.
	/// </summary>
	private void entryAllFix(FsmSystem fsm)
	{
		if (_nextButtonAnimator != null)
		{
			_nextButtonAnimator.speed = 1f;
			UIUtility.setActive(_nextButtonAnimator, true);
		}
	}

	/// <summary>
	/// Re-checked every frame, so a panel leaving the fixed state returns to OPEN.
	/// </summary>
	private FsmSystem.ACTION execAllFix(FsmSystem fsm)
	{
		// ダイアログで誰かが取り消しした場合もここに入る
		if (!isAllPlayerFix())
		{
			fsm.setState(STATE.OPEN);
			return FsmSystem.ACTION.END;
		}

		// 決定
		if (UIUtility.isInputSubmit(0))
		{
			// 誰かが決定ボタンを押した場合画面遷移
			if (_ui != null)
			{
				_ui.closeCharaDialog();
				_ui.moveNextScene(getControlPlayerCount());

				UIUtility.playUISE("SE_sys_cmn_00");
			}
			return FsmSystem.ACTION.END;
		}

		// Only pads 0 to playerCount-1 are checked for cancel. With one controlled player, only
		// pad 0 can cancel here.
		int playerCount = getControlPlayerCount();

		// 取り消し処理
		for (int i = 0; i < playerCount; i++)
		{
			if (_playerInfos == null || !_playerInfos.isValidIndex(i))
			{
				continue;
			}

			StageSetupPlayerInfo playerInfo = _playerInfos[i];

			if (playerInfo == null)
			{
				continue;
			}

			// Player操縦中のみ
			if (UIUtility.isInputCancel(i))
			{
				playerInfo.onCancel(-1);
				fsm.setState(STATE.OPEN);
				return FsmSystem.ACTION.END;
			}
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Stays in this state while the nested dialog is open and returns to OPEN once it closes. If
	/// no dialog is assigned, this state is never left.
	/// </summary>
	private FsmSystem.ACTION execDialog(FsmSystem fsm)
	{
		if (_dialog == null)
		{
			return FsmSystem.ACTION.END;
		}

		if (_dialog.isOpen)
		{
			return FsmSystem.ACTION.END;
		}

		_fsm.setState(STATE.OPEN);
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Unfixed panels count as done only when their control type is NONE. A null array gives false
	/// and skips the write-back.
	/// </summary>
	private bool isAllPlayerFix()
	{
		if (_playerInfos == null)
		{
			return false;
		}

		for (int i = 0; i < _playerInfos.Length; i++)
		{
			StageSetupPlayerInfo playerInfo = _playerInfos[i];

			if (playerInfo == null)
			{
				continue;
			}

			if (!playerInfo.isFix)
			{
				if (playerInfo.characterParam.controlType != BattleDef.CONTROL_TYPE.NONE)
				{
					return false;
				}
			}
		}

		setCharacterparams();

		return true;
	}

	/// <summary>
	/// Packs the params so player-controlled entries come first, because index only advances on
	/// PLAYER. Example: panels [NONE, PLAYER]. Panel 0 goes to slot 0 and index stays 0. Panel 1
	/// overwrites slot 0, index becomes 1, and playerCount is 1.
	/// </summary>
	private void setCharacterparams()
	{
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();
		CharacterDataManager characterDataMgr = CharacterDataManager.getInstance();

		if (_playerInfos != null)
		{
			int index = 0;
			for (int i = 0; i < _playerInfos.Length; i++)
			{
				if (!_playerInfos.isValidIndex(i))
				{
					continue;
				}

				StageSetupPlayerInfo playerInfo = _playerInfos[i];

				if (playerInfo == null)
				{
					continue;
				}

				MoveSceneParam.CharacterParam characterParam = playerInfo.characterParam;
				CharacterInfoDataTable.CharacterInfoData characterData = characterDataMgr.getCharacterInfo(characterParam.characterId);

				// statusId stays 0 when the character id has no table entry.
				characterParam.statusId = 0;

				if (characterData != null)
				{
					characterParam.statusId = characterData.normalStatusId;
				}
				gameSceneManager.param.characterParams[index] = characterParam;

				// プレイヤーの処理のみカウントする
				if (characterParam.controlType == BattleDef.CONTROL_TYPE.PLAYER)
				{
					index++;
				}
			}
			gameSceneManager.param.playerCount = index;
		}
	}

	/// <summary>
	/// Key-repeat for held directions. Example: with inputInterval 0.2, the first frame of a hold
	/// updates the panel, and the next update comes once 0.2 s has drained. Releasing resets the
	/// timer so the next press acts at once. Without _inputModule, the timer stays at or below 0
	/// and every frame updates.
	/// </summary>
	private void padUpdate(int playerIndex, StageSetupPlayerInfo playerInfo)
	{
		if (!_inputTimers.isValidIndex(playerIndex))
		{
			return;
		}

		_inputTimers[playerIndex] -= Time.deltaTime;

		MoveDirection moveDir = UIUtility.getInputDirection(playerIndex);

		if (moveDir != MoveDirection.None)
		{
			if (_inputTimers[playerIndex] <= 0)
			{
				playerInfo.updateContents(moveDir);

				if (_inputModule != null)
				{
					_inputTimers[playerIndex] = _inputModule.inputInterval;
				}

			}
		}
		else
		{
			_inputTimers[playerIndex] = 0;
		}
	}
}
