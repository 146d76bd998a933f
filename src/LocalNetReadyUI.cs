/*
 * Drives the local network match preparation screen by switching among a top panel, a rule panel,
 * a stage panel and a character select panel. The visible panel is held in _currentPanel, and each
 * panel is shown with the previous one as its back target so that movePrevPanel can walk back
 * through the chain. init runs layout, shared panel setup, the per-network-type hook and then
 * hides the battle setting panel. Start builds the character ID to sorted index table that
 * getCharacterIndex and setOtherPlayerInfo read. Pad input is limited to one step per press
 * through _isInput.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

/*
** 対人戦準備画面用のUI.
 */
public partial class LocalNetReadyUI : AbstractNetworkReadyUI {
	/** 無効なキャラクタのインデックス. */
	private const int INVALID_CHARACTER_INDEX = -1;

	/** 無効な表示インデックス. */
	private const int INVALID_DISP_INDEX = -1;

	/** バトル設定表示申請用Animatorのハッシュ. */
	private static readonly int BATTLESETTING_ANIMATOR_FLAG = Animator.StringToHash("IsActive");

	/** トップ用のパネルコンポーネント .*/
	[SerializeField]
	private PanelButtonSelector				_topPanel;

	/** ルール設定用のパネルコンポーネント .*/
	[SerializeField]
	private RuleSelectPanel					_ruleselectPanel;

	/** ステージ選択用のパネルコンポーネント .*/
	[SerializeField]
	private MapSelectPanel					_stageSelectPanel;

	/** ステージサムネイルパネルのアニメーター. */
	[SerializeField]
	private Animator						_stageThumbnailPanel;
	
	/** マップボタンのリストコントローラー */
	[SerializeField]
	private MapListController				_mapListController;

	/** キャラクター選択用のパネルコンポーネント .*/
	[SerializeField]
	private LocalNetCharacterSelectPanel	_characterSelectPanel;

	/** バトル設定パネルのアニメーター. */
	[SerializeField]
	private Animator						_battleSettingPanelAnimator;

	/** 現在表示しているパネル. */
	private PanelButtonSelector				_currentPanel = null;

	/** キャラクターのインデックス. */
	private Hashtable						_characterIndices = null;

	/** 入力済み. */
	private bool							_isInput = false;

	/**
	** キャラクター選択用のパネルを取得する.
	*/
	public LocalNetCharacterSelectPanel characterSelectPanel {
		get {
			return _characterSelectPanel;
		}
	}

	/**
	** ネット対戦準備画面のUIを初期化する
	*/
	public void init(
							LocalNetReadyScene								scene,
							EquipmentInfoTypedef.TYPE						equipmentItemPointType,
							uint											equipmentItemPoint
	) {
		// Order matters: layout first, then the panels shared by all network types, then the
		// type-specific hook, and last the battle setting panel is forced hidden.
		layout(scene);
		commonInit(scene, equipmentItemPointType, equipmentItemPoint);
		netTypeInit();
		setBattleSettingPanelDisplay(false);
	}

	/**
	** タイトルパネル表示.
	*/
	public void toTopPanel() {
		// Every base-class dialog is closed first, so returning to the top never leaves an overlay
		// or message on screen.
		closeNotification();
		closeConfirmation();
		closeProcessing();
		closeConnectDialog();
		closeWaitMemberDialog();
		closeExitRoomMessage();
		closeSearchRoomResult();

		setBattleSettingPanelDisplay(false);
		
		UIUtility.setActive(_stageThumbnailPanel, false);

		// On the first call _currentPanel is still null; the top panel is shown with no previous
		// panel, so back() from it yields an empty state name.
		if (_currentPanel != null) {
			_currentPanel.close();
		}
		_topPanel.show(null);
		_currentPanel = _topPanel;
	}

	/**
	** ルール設定パネル表示.
	*/
	public void showRuleSetting(
		bool		isSettingRoom = false
	) {
		// A current panel is required, so toTopPanel or showCharacterSelect must have run first;
		// otherwise the request is silently ignored.
		if (_ruleselectPanel == null || _currentPanel == null) {
			return;
		}
		
		// Opening for room setting re-initializes the rule panel and hides the battle setting
		// panel before the switch.
		if (isSettingRoom) {
			_ruleselectPanel.init();
			setBattleSettingPanelDisplay(false);
		}

		_currentPanel.close();
		// The panel being left is passed as the previous panel, so movePrevPanel returns to it.
		_ruleselectPanel.show(_currentPanel, isSettingRoom, false);
		_currentPanel = _ruleselectPanel;

		UIUtility.setActive(_stageThumbnailPanel, false);
	}
	
	/**
	** ステージ選択パネル表示.
	*/
	public void showStageSelect() {
		if (_stageSelectPanel == null || _currentPanel == null) {
			return;
		}
		
		_currentPanel.close();

		_stageSelectPanel.show(_currentPanel);
		_currentPanel = _stageSelectPanel;

		// The stage thumbnail is shown only while stage select is open; the other panel switches
		// turn it off.
		UIUtility.setActive(_stageThumbnailPanel, true);
	}

	/**
	** ステージの情報を設定する	
	*/
	public void setStageInfos() {
		if (_stageSelectPanel == null) {
			return;
		}

		_stageSelectPanel.setStageInfo();
	}

	/**
	** キャラクターUIの初期化処理.
	*/
	public void showCharacterSelect(
		int[]		dispIndices,
		int			maxPlayerCount,
		int			currentPlayerCount
	) {
		// Can be called repeatedly while the character panel is already open, to refresh it;
		// another panel is closed only when actually switching away from it.
		if (_characterSelectPanel == null || dispIndices == null) {
			return;
		}

		if (_currentPanel != _characterSelectPanel && _currentPanel != null) {
			_currentPanel.close();
		}

		UIUtility.setActive(_stageThumbnailPanel, false);

		_characterSelectPanel.seActivePanelBytMaxPlayerCount(maxPlayerCount);

		// Counts occupied slots; entries equal to -1 are empty. Example: {0, -1, 2, -1} gives
		// count 2.
		int		count = 0;
		for (int i = 0; i < dispIndices.Length; ++i) {
			if (dispIndices[i] == INVALID_DISP_INDEX) {
				continue;
			}
			++count;
		}

		// && binds tighter than ||, so join states are reset either on a fresh entry while the
		// panel is not in setting mode, or whenever filled slots equal currentPlayerCount.
		// Example: already on the panel, count 2 and currentPlayerCount 2 resets; count 3 against
		// 2 does not.
		if (_currentPanel != _characterSelectPanel && !_characterSelectPanel.isSetting
		|| count == currentPlayerCount
		) {
			_characterSelectPanel.resetJoinStates(dispIndices);
		}

		_characterSelectPanel.setCharacterInfo(dispIndices);

		// show runs only on entry; an already open panel keeps its state and back target.
		if (_currentPanel != _characterSelectPanel) {
			_characterSelectPanel.show(_currentPanel);
			_currentPanel = _characterSelectPanel;
		}

		// The panel follows whether any base-class dialog is open, so input stays with the dialog.
		if (isOpenAnyDialog) {
			_characterSelectPanel.changeToDialogState();
		} else {
			_characterSelectPanel.changeToMainState();
		}

		if (_characterSelectPanel.caption != null) {
			_characterSelectPanel.caption.setStringDirectly(string.Empty);
		}
	}

	/**
	** キャラクター選択パネルの表示処理を初期状態に戻す.
	*/
	public void resetCharacterSelectPanel() {
		if (_characterSelectPanel == null && !_characterSelectPanel.isSetting) {
			return;
		}

		// Clearing isSetting lets the next entry through showCharacterSelect reset join states
		// again.
		_characterSelectPanel.isSetting = false;
		_characterSelectPanel.resetCharacterInfo();
	}

	/**
	** 決定状態を設定する.
	**
	** @param isAllFix 全てのプレイヤーが決定かどうか.
	*/
	public void setAllFix(bool isAllFix) {
		if (_characterSelectPanel != null) {
			_characterSelectPanel.setAllFix(isAllFix);
		}
	}

	/**
	** バトルに行くかどうかを設定する.
	*/
	public void setGotoBattle(bool isGotoBattle) {
		if (_characterSelectPanel != null) {
			_characterSelectPanel.setGotoBattle(isGotoBattle);
		}
	}

	/**
	** ルーム退出確認ダイアログを表示する.
	*/
	public override void showExitRoomDialog() {
		// The base dialog opens first, then the character panel gives up input to it.
		base.showExitRoomDialog();

		if (_characterSelectPanel != null) {
			_characterSelectPanel.changeToDialogState();
		}
	}

	/**
	** ルーム退出確認ダイアログの終了通知.
	*/
	public override void closeExitRoomDialog(bool isExit) {
		base.closeExitRoomDialog(isExit);

		// If the player stays, input returns to the character panel, but only when it is the
		// visible panel.
		if (!isExit && _currentPanel == _characterSelectPanel) {
			characterSelectPanel.changeToMainState();
		}
	}

	/**
	** ルーム退出メッセージを表示する.
	*/
	public override void showExitRoomMessage() {
		base.showExitRoomMessage();

		if (_characterSelectPanel != null && _currentPanel == _characterSelectPanel) {
			_characterSelectPanel.changeToDialogState();
		}
	}

	/**
	** 前パネルに移動する.
	*/
	public string movePrevPanel() {
		// Returns an empty string when nothing is shown; otherwise the previous panel's state name
		// from back(), or empty when there was none.
		if (_currentPanel == null) {
			return	string.Empty;
		}

		_currentPanel.close();

		string	stateName = _currentPanel.back();
		// _currentPanel may become null here, after which the show methods that need a current
		// panel do nothing until toTopPanel runs.
		_currentPanel = _currentPanel.prevPanel;
		
		return	stateName;
	}

	/**
	** ステージ選択UIのリセット
	*/
	public void resetStageSelectUI()
	{
		if(_mapListController == null)
		{
			return;
		}

		_mapListController.resetDisplay();
	}

	/**
	** ホストプレイヤーを設定する.
	*/
	public void setHostPlayer(int hostPlayerIndex) {
		if (_characterSelectPanel == null) {
			return;
		}

		_characterSelectPanel.setHostIcon(hostPlayerIndex);
	}

	/**
	 ** 自分以外のプレイヤー情報を設定する
	 */
	public void setOtherPlayerInfo(
		int									playerIndex,		// プレイヤーインデックス
		bool								isJoin,				// 参加状態
		CharacterDataManager.CharacterID	characterId,		// キャラクターID
		CharacterDataManager.TopKnotID		topknotId,			// 髷ID
		TeamInfoTypedef.TEAM_TYPE			team,
		bool								isSubmit			// 決定できるかどうか
	) {
		if (_characterSelectPanel == null) {
			return;
		}

		_characterSelectPanel.setJoinState(playerIndex, isJoin);
		// The network character ID is turned into the sorted index from Start's table; an unknown
		// ID gives -1.
		_characterSelectPanel.changeCharacterResource(playerIndex, getCharacterIndex(characterId));
		_characterSelectPanel.changeTopKnotResource(playerIndex, topknotId);
		_characterSelectPanel.dispAllTeamUIs(playerIndex, team);
		_characterSelectPanel.setSubmitState(playerIndex, isSubmit);
	}

	/**
	 ** プレイヤー名を設定する.
	 */
	public void setPlayerName(
		int						playerIndex,
		string					playerName,
		LocaleManager.LANGUAGE	language
	) {
		if (_characterSelectPanel == null) {
			return;
		}

		// The panel takes a language code string, so the enum is converted first.
		string		langCode = LocaleManager.toLanguageCode(language);
		
		_characterSelectPanel.setPlayerName(playerIndex, playerName, langCode);
	}

	/**
	** パッドによる更新処理.
	*/
	public void padUpdate(LocalNetCharacterInfo playerInfo) {
		if (playerInfo == null) {
			return;
		}

		// Reads input source 0; releasing the stick or pad clears _isInput, so each press moves
		// the selection once.
		MoveDirection	direction = UIUtility.getInputDirection(0);

		if (direction == MoveDirection.None) {
			_isInput = false;
		} else {
			updateContents(playerInfo, direction);
		}
	}

	/**
	** バトル設定パネル表示を切り替える.
	*/
	public void switchBattleSettingPanelDisplay()
	{
		if (_battleSettingPanelAnimator == null)
		{
			return;
		}

		// Flips the Animator bool, so each call toggles the panel between shown and hidden.
		bool	isShow = _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
		_battleSettingPanelAnimator.SetBool(BATTLESETTING_ANIMATOR_FLAG, !isShow);
	}

	/**
	** バトル設定パネル表示を設定する.
	*/
	public void setBattleSettingPanelDisplay(
		bool	isActive
	) {
		if (_battleSettingPanelAnimator == null)
		{
			return;
		}

		bool	isShow = _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
		// The bool is written only when it differs, so repeated calls with the same value leave
		// the Animator alone.
		if(isShow != isActive)
		{
			_battleSettingPanelAnimator.SetBool(BATTLESETTING_ANIMATOR_FLAG, isActive);
		}
	}

	/**
	** バトル設定パネルの表示を返す.
	*/
	public bool isShowBattleSettingPanel()
	{
		if (_battleSettingPanelAnimator == null)
		{
			return false;
		}

		return _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
	}

	/**
	** 部屋番号を設定する
	*/
	public void setRoomNumber(string roomNumber) {
		// A null or empty room number leaves the displayed number unchanged.
		if(_characterSelectPanel==null || string.IsNullOrEmpty(roomNumber) == true) {
			return;
		}
			
		_characterSelectPanel.setRoomNumber(roomNumber);
	}

	/**
	** 起動処理
	*/
	private void Awake() {
		// Finds the rule panel's PlayerMax button by absolute scene path and hides it, then gives
		// BattleType its down target and RoomType its up target so pad navigation jumps over the
		// hidden button.
		GameObject		obj;

		string		rootName = "/LocalNetReady/UIRoot/Canvas/RulePanel/RuleMask/RuleTotalRoot/MenuButton/";

		obj =  GameObject.Find(rootName + "PlayerMax");
		if(obj)
		{
			obj.SetActive(false);

			var			centerButton = obj.GetComponent<UnityEngine.UI.Button>();

			GameObject	targetObj = GameObject.Find(rootName + "BattleType");
			if (targetObj)
			{
				var			targetButton = targetObj.GetComponent<UnityEngine.UI.Button>();

				var			navi = targetButton.navigation;
				// Navigation is a struct, so it is copied, edited and assigned back; editing
				// without the assignment would have no effect.
				navi.selectOnDown = centerButton.navigation.selectOnDown;
				targetButton.navigation = navi;
			}

			targetObj = GameObject.Find(rootName + "RoomType");
			if (targetObj)
			{
				var			targetButton = targetObj.GetComponent<UnityEngine.UI.Button>();

				var			navi = targetButton.navigation;
				navi.selectOnUp = centerButton.navigation.selectOnUp;
				targetButton.navigation = navi;
			}
		}

		if (_mapListController)
		{
			_mapListController._replaceString = "SHOP_SHOP_STAGE";
		}
	}

	/**
	 ** 対人通信種別に依存する初期化処理.
	 */
	protected virtual void netTypeInit() {
	}

	/**
	** 1台の端末で遊ぶ対人戦通信を初期化する.
	*/
	private void commonInit(
									LocalNetReadyScene						scene,
									EquipmentInfoTypedef.TYPE				equipmentItemPointType,
									uint									equipmentItemPoint
	) {
		// Without a top panel none of the shared setup runs.
		if (_topPanel == null) {
			return;
		}

		if (_characterSelectPanel != null) {
			_characterSelectPanel.init(equipmentItemPointType, equipmentItemPoint);
		}

		if (_ruleselectPanel != null) {
			_ruleselectPanel.init();
		}

		if (_stageSelectPanel != null && scene != null) {
			// Cancel on the stage select panel is routed to the scene's handler, which execMain
			// calls.
			_stageSelectPanel.onCancel = scene.onCancelStageSelect;
		}

		initRuleInfo();
	}

	/**
	** Startイベント
	*/
	private void Start() {
		// Builds a table from CharacterID (character ID plus content type) to the position in the
		// sorted character list. Null entries are skipped and leave a gap; the character at sorted
		// position 3 maps to 3. Hashtable.Add throws on a duplicate key.
		CharacterDataManager	cm = CharacterDataManager.getInstance();
		int						charaCount = cm.getTotalCharacterCount();

		// Hashを作る.
		_characterIndices = new Hashtable(charaCount);
		for (int i = 0; i < charaCount; ++i) {
			CharacterInfoDataTable.CharacterInfoData	data = cm.getCharacterInfoFromSorted(i);
			if (data == null) {
				continue;
			}

			CharacterDataManager.CharacterID	id = new CharacterDataManager.CharacterID();
			id.characterId	= data.charId;
			id.contentType	= data.contentType;

			_characterIndices.Add(id, i);
		}
	}

	/**
	** コンテンツを更新する.
	*/
	private void updateContents(
		LocalNetCharacterInfo	playerInfo,		// ローカルプレイヤー情報のコンポーネント
		MoveDirection			inputDirection	// 入力方向
	)
	{
		if (playerInfo == null) {
			return;
		}

		//1フレーム入力受け付けない
		if(_isInput){
			return;
		}

		playerInfo.updateContents(inputDirection);
		_isInput = true;
	}

	/**
	** キャラクターIDに対するインデックスを返す.
	**
	** @return キャラクターIDに対するインデックス.
	*/
	public int getCharacterIndex(CharacterDataManager.CharacterID characterID) {
		// Returns -1 before Start has built the table, for an ID not in it, or when the stored
		// value is not an int.
		if (_characterIndices == null) {
			return INVALID_CHARACTER_INDEX;
		}

		if (!_characterIndices.Contains(characterID)) {
			return INVALID_CHARACTER_INDEX;
		}

		object	obj = _characterIndices[characterID];
		if (!(obj is int)) {
			return INVALID_CHARACTER_INDEX;
		}

		return (int)obj;
	}
}
