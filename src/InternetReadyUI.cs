/*
 * Drives the internet match preparation screen: it moves between the top, free-battle, rule, stage
 * and character select panels, opens and closes its dialogs, and fills in player, league and
 * countdown displays. The panel on screen is held in _currentPanel; each show method closes it and
 * passes it to the new panel as the previous one, and movePrevPanel walks back along that chain.
 * init must run before navigation, because it stores the scene that showRuleSetting and
 * showCharacterSelect query. Button handlers do no work of their own; they forward an
 * INTERACTION_MSG to the one registered receiver. Start builds the character ID to sorted index
 * table that setOtherPlayerInfo depends on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System;

/// <summary>
/// インターネット対戦準備UI管理クラス.
/// </summary>
public partial class InternetReadyUI : AbstractNetworkReadyUI
{
	/// <summary>
	/// Returned by getCharacterIndex when the table has not been built yet, lacks the ID, or holds
	/// a value that is not an int.
	/// </summary>
	private const int INVALID_CHARACTER_INDEX = -1;
	/// <summary>
	/// Marks an empty slot in the dispIndices array given to showCharacterSelect; such slots are
	/// not counted as room members.
	/// </summary>
	private const int INVALID_DISP_INDEX = -1;

	/// <summary>
	/// commonInit overwrites any inspector value with the scene passed to init, and showRuleSetting
	/// and showCharacterSelect call it without a null check.
	/// </summary>
	[SerializeField]
	private InternetReadyScene _scene = null;

	[SerializeField]
	private NotificationDialog _randomMatchSearchingDialog = null;
	[SerializeField]
	private NotificationDialog _roomDissolutionDialog = null;
	[SerializeField]
	private NotificationDialog _illigalDisconnection = null;
	[SerializeField]
	private NotificationDialog _searchExtendDialog = null;
	[SerializeField]
	private NotificationDialog _roomTypeNotification = null;
	[SerializeField]
	private PanelButtonSelector _topPanel = null;
	[SerializeField]
	private PanelButtonSelector _freeTopPanel = null;
	[SerializeField]
	private RuleSelectPanel _ruleselectPanel = null;
	[SerializeField]
	private MapSelectPanel _stageSelectPanel = null;
	[SerializeField]
	private Animator _stageThumbnailPanel = null;
	[SerializeField]
	private MapListController _mapListController = null;
	[SerializeField]
	private InternetCharacterSelectPanel _characterSelectPanel = null;
	[SerializeField]
	private Animator _battleSettingPanelAnimator = null;
	[SerializeField]
	private LocaleString _countDownTimer = null;
	[SerializeField]
	private Animator _countDownTimerAnimator = null;
	[SerializeField]
	private InternetLeagueInfo _leagueInfo = null;
	[SerializeField]
	private PlayerLeagueSimpleInfo _simplePlayerInfo = null;

	[SerializeField]
	private Animator _gotoBattleObj = null;
	[SerializeField]
	private Animator _nextButtonAnimator = null;

	/// <summary>
	/// Each show method closes this panel, hands it to the new panel as its previous one and then
	/// replaces it, which is what lets movePrevPanel step back through prevPanel.
	/// </summary>
	private PanelButtonSelector _currentPanel = null;
	/// <summary>
	/// Maps a CharacterDataManager.CharacterID to its position in the sorted character list; it
	/// stays null until Start runs.
	/// </summary>
	private Hashtable _characterIndices = null;
	/// <summary>
	/// Holds one receiver at a time; registering another replaces the current one.
	/// </summary>
	private IInteractionMsgReceiver _interactionMsgReceiver = null;
	/// <summary>
	/// Set once the room type notification has opened, so repeated calls do not reopen it; only
	/// showFreeButtle clears it.
	/// </summary>
	private bool _isOpenRoomTypeNotification = false;

	/// <summary>
	/// Hash of the "IsActive" bool that the toggle, set and query methods for the battle setting
	/// panel all read or write.
	/// </summary>
	private static readonly int BATTLESETTING_ANIMATOR_FLAG = Animator.StringToHash("IsActive");
	private static readonly int COUNT_DOWN_TIMER_LOCALE = 107;

	/// <summary>
	/// Reused replace procs: each call updates their value in place before passing them to the
	/// locale lookup, so no new object is created per update.
	/// </summary>
	private LocaleUtility.CountDownTimerReplaceProc _countDownReplaceProc
		= new LocaleUtility.CountDownTimerReplaceProc(0.0f);
	private LocaleUtility.LeagueNameReplaceProc _leagueNameReplaceProc
		= new LocaleUtility.LeagueNameReplaceProc(string.Empty);

	/// <summary>
	/// ゲームネーム確認ダイアログ
	/// </summary>
	[SerializeField]
	private ConfirmGamertagDiralog _confirmGamertagDialog = null;

	/// <summary>
	/// ユーザー方針確認ダイアログ
	/// </summary>
	[SerializeField]
	private Dialog _userPolicyDialog = null;

	/// <summary>
	/// 他プレイヤーのキャラクター情報設定.
	/// </summary>
	/// <param name="playerIndex">プレイヤー番号.</param>
	/// <param name="isJoin">参加中フラグ.</param>
	/// <param name="characterId">キャラクター識別ID.</param>
	/// <param name="topknotId">髷識別ID.</param>
	/// <param name="team">チーム.</param>
	/// <param name="isSubmit">決定済みフラグ.</param>
	public void setOtherPlayerInfo(int playerIndex
		, bool isJoin
		, CharacterDataManager.CharacterID characterId
		, CharacterDataManager.TopKnotID topknotId
		, TeamInfoTypedef.TEAM_TYPE team
		, bool isSubmit)
	{
		// The character ID is turned into its sorted index through getCharacterIndex; an unknown
		// ID passes INVALID_CHARACTER_INDEX (-1) on to the panel.
		if (_characterSelectPanel == null) { return; }

		_characterSelectPanel.setJoinState(playerIndex, isJoin);
		_characterSelectPanel.changeCharacterResource(playerIndex, getCharacterIndex(characterId));
		_characterSelectPanel.changeTopKnotResource(playerIndex, topknotId);
		_characterSelectPanel.dispAllTeamUIs(playerIndex, team);
		_characterSelectPanel.setSubmitState(playerIndex, isSubmit);
	}

	/// <summary>
	/// Player名設定.
	/// </summary>
	/// <param name="playerIndex">プレイヤー番号.</param>
	/// <param name="playerName">アカウント名.</param>
	/// <param name="language">アカウント言語.</param>
	public void setPlayerName(int playerIndex, string playerName, LocaleManager.LANGUAGE language)
	{
		if (_characterSelectPanel == null) { return; }

		// The panel expects a language code string, so the enum is converted before the name is
		// passed on.
		string languageCode = LocaleManager.toLanguageCode(language);
		_characterSelectPanel.setPlayerName(playerIndex, playerName, languageCode);
	}

	/// <summary>
	/// Player名設定しない.
	/// </summary>
	/// <param name="playerIndex">プレイヤー番号.</param>
	public void setPlayerNameNone(int playerIndex)
	{
		if (_characterSelectPanel == null) { return; }

		// Round-trips the device's current language code through the enum, so the placeholder name
		// is shown with the local player's language.
		LocaleManager.LANGUAGE language = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());
		string languageCode = LocaleManager.toLanguageCode(language);

		string playerName = "--------";		
		_characterSelectPanel.setPlayerName(playerIndex, playerName, languageCode);
	}

	/// <summary>
	/// This overload passes the given text straight through; the uint overload below resolves a
	/// score to a localized league grade.
	/// </summary>
	public void setLeagueName(int playerIndex, string leagueName)
	{
		if (_characterSelectPanel == null) { return; }

		_characterSelectPanel.setLeagueName(playerIndex, leagueName);
	}

	public void setLeagueName(int playerIndex, uint leagueScore)
	{
		if (_characterSelectPanel == null || _scene == null) { return; }

		// uint.MaxValue means there is no score: the label is cleared instead of looking up a
		// league.
		if (leagueScore == uint.MaxValue)
		{
			_characterSelectPanel.setLeagueName(playerIndex, string.Empty);
			return;
		}

		// If no league matches the score, or there is no locale manager, the method returns and
		// the label keeps its previous text.
		LeagueDataTable.LeagueData league = SingletonBase<LeagueManager>.getInstance().findStdLeagueByScore(leagueScore);
		if (league == null) { return; }

		LocaleManager locale = SingletonBase<LocaleManager>.getInstance();
		if (locale == null) { return; }

		// 置き換え対象文字列を設定
		_leagueNameReplaceProc.setLeague(league.leagueNameKey);

		LocaleDataTable localeDataTable = locale.tbl;

		string leagueGrade = LocaleDataTableExtension.getLocaleDataVal(localeDataTable, league.leagueGradeKey);

		// 置き換え対象文字列置き換え
		leagueGrade = _leagueNameReplaceProc.replace(leagueGrade, localeDataTable);

		_characterSelectPanel.setLeagueName(playerIndex, leagueGrade);
	}

	/// <summary>
	/// バトルパネル表示と非表示を切り替え.
	/// </summary>
	public void switchBattleSettingPanelDisplay()
	{
		if (_battleSettingPanelAnimator == null) { return; }

		// Reads the current flag and writes its inverse, so two calls in a row bring the panel
		// back to where it started.
		bool animFlag = _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
		_battleSettingPanelAnimator.SetBool(BATTLESETTING_ANIMATOR_FLAG, !animFlag);
	}

	public void setBattleSettingPanelDisplay(bool isActive)
	{
		if (_battleSettingPanelAnimator == null) { return; }

		bool animFlag = _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
		// Writes only when the value actually changes, so a SetBool that would change nothing is
		// skipped.
		if (animFlag != isActive)
		{
			_battleSettingPanelAnimator.SetBool(BATTLESETTING_ANIMATOR_FLAG, isActive);
		}
	}

	public bool isShowBattleSettingPanel()
	{
		if (_battleSettingPanelAnimator == null) 
		{ 
			return false; 
		}

		return _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG); 
	}

	/// <summary>
	/// ルーム番号設定.
	/// </summary>
	/// <param name="roomNumber">ルーム番号.</param>
	public void setRoomNumber(string roomNumber)
	{
		// A null or empty room number is ignored, and the previously shown number stays.
		if (_characterSelectPanel == null || string.IsNullOrEmpty(roomNumber)) { return; }

		_characterSelectPanel.setRoomNumber(roomNumber);
	}

	public InternetCharacterSelectPanel characterSelectPanel
	{
		get { return _characterSelectPanel; }
	}

	public bool isOpenIlligalDisconnectionDialog
	{
		get { return (_illigalDisconnection != null ? _illigalDisconnection.isOpen : false); }
	}

	/// <summary>
	/// UI表示に使用しているダイアログが開いているか.
	/// </summary>
	public override bool isOpenAnyDialog
	{
		get
		{
			// True if the base class reports an open dialog or any of this class's dialogs is
			// open; a dialog that is not assigned counts as closed. showCharacterSelect and
			// setCharacterSelectInputState use this to decide where input goes.
			return base.isOpenAnyDialog ||
				(_randomMatchSearchingDialog != null && _randomMatchSearchingDialog.isOpen) ||
				(_roomDissolutionDialog != null && _roomDissolutionDialog.isOpen) ||
				(_searchExtendDialog != null && _searchExtendDialog.isOpen) ||
				(_illigalDisconnection != null && _illigalDisconnection.isOpen) ||
				(_roomTypeNotification != null && _roomTypeNotification.isOpen) ||
				(_confirmGamertagDialog != null && _confirmGamertagDialog.isOpen) ||
				(_userPolicyDialog != null && _userPolicyDialog.isOpen);
		}
	}

	/// <summary>
	/// 初期化メソッド.
	/// </summary>
	public void init(InternetReadyScene scene)
	{
		// commonInit has to run first, because it stores the scene and initializes the panels; the
		// battle setting panel is then forced hidden.
		commonInit(scene);
		setBattleSettingPanelDisplay(false);
	}

	/// <summary>
	/// トップパネルに移動.
	///
	/// どこからでもトップパネルに移動可能
	/// </summary>
	public void toTopPanel()
	{
		// Closes every dialog and overlay known here and in the base class, so the top panel can
		// be reached from any state.
		closeNotification();
		closeConfirmation();
		closeProcessing();
		closeConnectDialog();
		closeWaitMemberDialog();
		closeExitRoomMessage();
		closeSearchRoomResult();
		closeUtilityMenuDialog();
		closeConfirmGamertagDialog();

		setActiveGotoBattleText(false);

		setBattleSettingPanelDisplay(false);

		// When the top panel is already current it is not closed first. It is shown with a null
		// previous panel, which makes it the root of the back chain.
		if (_currentPanel != null && _currentPanel != _topPanel)
		{
			_currentPanel.close();
		}

		_topPanel.show(null);
		_currentPanel = _topPanel;

		setActiveSimpleLeagueInfo(true);
	}

	/// <summary>
	/// フリー対戦トップを表示.
	/// </summary>
	public void showFreeButtle()
	{
		if (_freeTopPanel == null) { return; }

		if (_currentPanel != null)
		{
			_currentPanel.close();
		}

		UIUtility.setActive(_stageThumbnailPanel, false);
		closeExitRoomDialog(true);
		closeRandomMatchRoomSearch();

		setBattleSettingPanelDisplay(false);

		// The free top panel records the panel it replaced, so going back returns to it.
		_freeTopPanel.show(_currentPanel);
		_currentPanel = _freeTopPanel;

		if (_leagueInfo != null)
		{
			_leagueInfo.setActive(false);
		}
		setActiveSimpleLeagueInfo(true);

		// Clears the guard so the room type notification can appear again for the next room.
		_isOpenRoomTypeNotification = false;
	}

	/// <summary>
	/// ルール設定を表示.
	/// </summary>
	public void showRuleSetting(bool isSettingRoom = false)
	{
		if (_ruleselectPanel == null || _currentPanel == null) { return; }

		// When the panel is opened from room settings, the rule panel is reinitialized and the
		// battle setting panel hidden before it is shown.
		if (isSettingRoom)
		{
			_ruleselectPanel.init();
			setBattleSettingPanelDisplay(false);
		}
		
		_currentPanel.close();
		// Whether the player is in an invitation room is passed on to the panel; this needs
		// _scene, which init sets.
		_ruleselectPanel.show(_currentPanel, isSettingRoom, _scene.isInInvitationRoom());
		_currentPanel = _ruleselectPanel;

		UIUtility.setActive(_stageThumbnailPanel, false);
	}

	/// <summary>
	/// ステージ選択を表示.
	/// </summary>
	public void showStageSelect()
	{
		if (_stageSelectPanel == null || _currentPanel == null) { return; }

		_currentPanel.close();

		_stageSelectPanel.show(_currentPanel);
		_currentPanel = _stageSelectPanel;

		// The stage thumbnail is visible only during stage select; the other show methods hide it.
		UIUtility.setActive(_stageThumbnailPanel, true);
	}

	/// <summary>
	/// ステージ情報設定.
	/// </summary>
	public void setStageInfos()
	{
		if (_stageSelectPanel == null) { return; }

		_stageSelectPanel.setStageInfo();
	}

	/// <summary>
	/// キャラクター選択表示.
	/// </summary>
	/// <param name="dispIndices">表示キャラクター番号群.</param>
	/// <param name="currentPlayerCount">現在のプレイヤー数.</param>
	public void showCharacterSelect(int[] dispIndices, int maxPlayerCount, int currentPlayerCount)
	{
		if (_characterSelectPanel == null || dispIndices == null) { return; }

		// The method may be called again while the panel is already current; the panel is then
		// refreshed without being closed.
		if (_currentPanel != _characterSelectPanel && _currentPanel != null)
		{
			_currentPanel.close();
		}
		UIUtility.setActive(_stageThumbnailPanel, false);

		_characterSelectPanel.seActivePanelBytMaxPlayerCount(maxPlayerCount);

		// Counts the slots that are not empty; for example {0, 3, -1, -1} gives 2.
		int roomMemberCount = 0;
		for (int index = 0; index < dispIndices.Length; ++index)
		{
			if (dispIndices[index] == INVALID_DISP_INDEX)
			{
				continue;
			}
			roomMemberCount++;
		}
		// 初回表示時、メンバーが揃ったとき
		if (_currentPanel != _characterSelectPanel && !_characterSelectPanel.isSetting || roomMemberCount == currentPlayerCount)
		{
			_characterSelectPanel.resetJoinStates(dispIndices);
		}
		_characterSelectPanel.setCharacterInfo(dispIndices);
		

		// Only on first entry: the panel is shown with the previous panel for back navigation, and
		// the next button stays hidden until setAllFix turns it on.
		if (_currentPanel != _characterSelectPanel)
		{
			_characterSelectPanel.show(_currentPanel);
			_currentPanel = _characterSelectPanel;

			UIUtility.setActive(_nextButtonAnimator, false);
		}

		// Panel input follows the dialog state, so a refresh while a dialog is open leaves input
		// with the dialog.
		if (isOpenAnyDialog)
		{
			_characterSelectPanel.changeToDialogState();
		}
		else
		{
			_characterSelectPanel.changeToMainState();
		}

		if (_characterSelectPanel.caption != null)
		{
			_characterSelectPanel.caption.setStringDirectly(string.Empty);
		}

		// ルーム種別は招待受けた場合にはおす必要がないのでオフにする

		GameObject roomTypeBlock = GameObject.Find("/InternetReady/UIRoot/Canvas/BattleSettingPanel/GameObject/RoomType");
		Console.WriteLine(">Search RoomType");
		if (roomTypeBlock)
		{
			if (_scene.isInInvitationRoom())
			{
				roomTypeBlock.SetActive(false);
				Console.WriteLine("RoomType off");
			}
			else
			{
				roomTypeBlock.SetActive(true);
				Console.WriteLine("RoomType on");
			}
		}


	}

	/// <summary>
	/// League mode hides the room number and utility button and shows only the simple player info.
	/// </summary>
	public void setLeagueCharacterSelect()
	{
		if (_characterSelectPanel == null) { return; }

		_characterSelectPanel.setActiveRoomNumber(false);
		_characterSelectPanel.setActiveUtilButton(false);

		setActiveSimpleLeagueInfo(true);
		setActiveLeagueInfo(false);
	}

	/// <summary>
	/// Free mode shows the room number and utility button and hides both league info panels.
	/// </summary>
	public void setFreeCharacterSelect()
	{
		if (_characterSelectPanel == null) { return; }

		_characterSelectPanel.setActiveRoomNumber(true);
		_characterSelectPanel.setActiveUtilButton(true);

		setActiveLeagueInfo(false);
		setActiveSimpleLeagueInfo(false);
	}

	public void resetCharacterSelectPanel()
	{
		// Does nothing unless the panel is in setting state; the flag is cleared before the
		// character info is reset.
		if (_characterSelectPanel == null || !_characterSelectPanel.isSetting) { return; }

		_characterSelectPanel.isSetting = false;
		_characterSelectPanel.resetCharacterInfo();
	}

	/// <summary>
	/// 全員が決定済みかフラグ設定.
	/// </summary>
	/// <param name="isAllFix">全員が決定済みならtrue.</param>
	public void setAllFix(bool isAllFix, bool hideNextIcon)
	{
		if (_characterSelectPanel != null)
		{
			_characterSelectPanel.setAllFix(isAllFix, hideNextIcon);
		}

		// The next button shows only when everyone is fixed and the icon is not hidden: (true,
		// false) shows it, while (true, true) and (false, x) hide it.
		UIUtility.setActive(_nextButtonAnimator, isAllFix && !hideNextIcon);
	}

	/// <summary>
	/// ゲームに飛ぶのかフラグを設定.
	///
	/// isGotoBattle : true 設定したネットワークキャラクターをロード
	/// isGotoBattle : false 設定したネットワークキャラクターを破棄
	/// </summary>
	/// <param name="isGotoBattle">gotoBattleをするのか.</param>
	public void setGotoBattle(bool isGotoBattle)
	{
		if (_characterSelectPanel != null)
		{
			_characterSelectPanel.setGotoBattle(isGotoBattle);
		}

		if ( isGotoBattle )
		{
			closeRoomTypeNotificationDialog(); // ルールチェンジ通知などがある場合は適当な例外としてバトルを進める。
			closeExitRoomDialog( false );// Gotoで一応多重防止
		}
	}

	/// <summary>
	/// マッチング確認ダイアログを閉じる.
	/// </summary>
	public override bool closeConnectDialog()
	{
		// Each close override calls the base first and then setCharacterSelectInputState, which
		// acts only when character select is current and no dialog is still open.
		bool ret = base.closeConnectDialog();
		setCharacterSelectInputState();
		return ret;
	}

	/// <summary>
	/// 検索中ダイアログを閉じる.
	/// </summary>
	public override void closeSearchingDialog()
	{
		base.closeSearchingDialog();
		setCharacterSelectInputState();
	}

	/// <summary>
	/// 待機中ダイアログを閉じる.
	/// </summary>
	public override void closeWaitMemberDialog()
	{
		base.closeWaitMemberDialog();
		setCharacterSelectInputState();
	}

	/// <summary>
	/// 退出確認ダイアログ表示.
	/// </summary>
	public override void showExitRoomDialog()
	{
		base.showExitRoomDialog();

		if (_characterSelectPanel != null)
		{
			// Moves panel input to the dialog state while the exit confirmation is open.
			_characterSelectPanel.changeToDialogState();
		}
	}

	/// <summary>
	/// 退出確認ダイアログ閉じる.
	/// </summary>
	public override void closeExitRoomDialog(bool isExit)
	{
		base.closeExitRoomDialog(isExit);

		// If the player confirmed leaving, the panel stays in dialog state; on cancel, input goes
		// back to the main state, but only while character select is current.
		if (!isExit && _currentPanel == _characterSelectPanel)
		{
			characterSelectPanel.changeToMainState();
		}
	}

	/// <summary>
	/// 退出メッセージ表示.
	/// </summary>
	public override void showExitRoomMessage()
	{
		base.showExitRoomMessage();

		if (_characterSelectPanel != null && _currentPanel == _characterSelectPanel)
		{
			_characterSelectPanel.changeToDialogState();
		}
	}

	/// <summary>
	/// 前のパネルに移動.
	/// </summary>
	/// <returns>次のパネルのパネル選択アニメータ名.</returns>
	public string movePrevPanel()
	{
		// Returns an empty string when there is no panel. close and back are both called on the
		// panel being left, and its prevPanel becomes current; if that is null, showRuleSetting
		// and showStageSelect return early until a panel is shown again.
		if (_currentPanel == null) { return string.Empty; }

		_currentPanel.close();
		string ret = _currentPanel.back();
		_currentPanel = _currentPanel.prevPanel;

		return ret;
	}

	/// <summary>
	/// ステージ選択UIリセット.
	/// </summary>
	public void resetStageSelectUI()
	{
		if (_mapListController == null) { return; }

		_mapListController.resetDisplay();
	}

	/// <summary>
	/// ホストプレイヤー設定.
	/// </summary>
	/// <param name="hostPlayerIndex">Hostプレイヤー番号.</param>
	public void setHostPlayer(int hostPlayerIndex)
	{
		if (_characterSelectPanel == null) { return; }

		_characterSelectPanel.setHostIcon(hostPlayerIndex);
	}

	/// <summary>
	/// カウントダウンタイマー表示設定.
	/// </summary>
	/// <param name="isActive"></param>
	public void setActiveCountDownTimer(bool isActive)
	{
		UIUtility.setActive(_countDownTimerAnimator, isActive);
	}

	/// <summary>
	/// カウントダウンタイマー設定.
	/// </summary>
	/// <param name="remainingTime">残り時間（秒）.</param>
	public void setCountDownTimer(float remainingTime)
	{
		if (_countDownTimer == null){ return; }

		// The remaining seconds are stored in the replace proc, then the countdown locale string
		// is built with it.
		_countDownReplaceProc.setRemainingTime(remainingTime);
		_countDownTimer.setLocaleString(COUNT_DOWN_TIMER_LOCALE, _countDownReplaceProc);
	}

	/// <summary>
	/// ランダム対戦相手検索ダイアログ表示.
	/// </summary>
	public void showRandomMatchRoomSearch()
	{
		if (_randomMatchSearchingDialog == null) { return; }

		// Opening hides the back indicator; setActiveRandomMatchBackIndicator can turn it back on.
		_randomMatchSearchingDialog.open(0);
		setActiveRandomMatchBackIndicator(false);
	}

	/// <summary>
	/// ランダム対戦相手検索ダイアログ表示時の、BackIndicator の表示設定.
	/// </summary>
	public void setActiveRandomMatchBackIndicator(bool isActive)
	{
		if ( _randomMatchSearchingDialog == null) { return; }

		_randomMatchSearchingDialog.setActiveInputIndicatorObjects(isActive);
	}


	/// <summary>
	/// ランダム対戦相手検索ダイアログ閉じる.
	/// </summary>
	public void closeRandomMatchRoomSearch()
	{
		if (_randomMatchSearchingDialog == null) { return; }

		_randomMatchSearchingDialog.close();
		// After closing, focus is handed back to character select if it is current and no other
		// dialog is open.
		setCharacterSelectInputState();
	}

	/// <summary>
	/// ルーム解散確認ダイアログ開く.
	/// </summary>
	public void showRoomDissolutionMsg()
	{
		if (_roomDissolutionDialog == null) { return; }

		_roomDissolutionDialog.open(0);
	}

	/// <summary>
	/// ルーム解散確認ダイアログ閉じる.
	/// </summary>
	public void closeRoomDissolutionMSg()
	{
		if (_roomDissolutionDialog == null) { return; }

		_roomDissolutionDialog.close();
	}

	/// <summary>
	/// 不正切断ダイアログ開く.
	/// </summary>
	public void showIlligalDisconnectionMsg()
	{
		if (_illigalDisconnection == null) { return; }

		_illigalDisconnection.open(0);
	}

	/// <summary>
	/// 不正切断ダイアログ閉じる.
	/// </summary>
	public void closeIlligalDisconnectionMsg()
	{
		if (_illigalDisconnection == null) { return; }

		_illigalDisconnection.close();
	}

	/// <summary>
	/// 検索延長確認ダイアログ開く.
	/// </summary>
	public void showSearchExtendDialog()
	{
		if (_searchExtendDialog == null) { return; }

		_searchExtendDialog.open(0);
	}

	/// <summary>
	/// 検索延長確認ダイアログ閉じる.
	/// </summary>
	public void closeSearchExtendDialog()
	{
		if (_searchExtendDialog == null) { return; }

		_searchExtendDialog.close();
	}

	public void showRoomTypeNotificationDialog()
	{
		// Skipped while the guard flag is set, so the notice appears at most once until
		// showFreeButtle clears it.
		if (_roomTypeNotification == null || _isOpenRoomTypeNotification) { return; }

		// The message depends on the team battle flag of the current rule in the scene manager's
		// parameters.
		bool isTeamBattle = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );
		int localeID = 0;
		if( isTeamBattle ){	localeID = 390; } //  390		チームバトル設定に変更されました。
		else{				localeID = 389; } //  389		通常バトル設定に変更されました。

		_roomTypeNotification.open(UIUtility.getLocaleString(localeID, SingletonBase<LocaleManager>.getInstance()));

		if (_characterSelectPanel != null)
		{
			_characterSelectPanel.changeToDialogState();
		}

		_isOpenRoomTypeNotification = true;
	}

	public void closeRoomTypeNotificationDialog()
	{
		if (_roomTypeNotification == null) { return; }

		_roomTypeNotification.close();
	}

	public void setActiveGotoBattleText(bool isActive)
	{
		// The next button is always hidden here, whatever isActive is, and then the go-to-battle
		// text is shown or hidden.
		UIUtility.setActive(_nextButtonAnimator, false);
		UIUtility.setActive(_gotoBattleObj, isActive);
	}

	/// <summary>
	/// Resolves the grade text the same way setLeagueName does, without the uint.MaxValue check.
	/// The result goes to the league info with the large icon and league type, and to the simple
	/// info with the small icon.
	/// </summary>
	public void setPlayerLeagueName(uint leagueScore)
	{
		if (_characterSelectPanel == null || _scene == null) { return; }

		LeagueDataTable.LeagueData league = SingletonBase<LeagueManager>.getInstance().findStdLeagueByScore(leagueScore);
		if (league == null) { return; }

		LocaleManager locale = SingletonBase<LocaleManager>.getInstance();
		if (locale == null) { return; }

		// 置き換え対象文字列を設定
		_leagueNameReplaceProc.setLeague(league.leagueNameKey);

		LocaleDataTable localeDataTable = locale.tbl;

		string leagueGrade = LocaleDataTableExtension.getLocaleDataVal(localeDataTable, league.leagueGradeKey);

		// 置き換え対象文字列置き換え
		leagueGrade = _leagueNameReplaceProc.replace(leagueGrade, localeDataTable);

		LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();

		// リーグ情報
		Sprite leagueIcon = leagueManager.getStdLeagueIcon(league);
		Sprite leagueSmallIcon = leagueManager.getStdLeagueSmallIcon(league);

		if (_leagueInfo != null)
		{
			_leagueInfo.setLeagueInfo(leagueGrade, leagueIcon, league.leagueType);
		}
		if (_simplePlayerInfo != null)
		{
			_simplePlayerInfo.setLeagueInfo(leagueGrade, leagueSmallIcon);
		}
	}

	public void setPlayerNameInSimpleInfo(string playerName, LocaleManager.LANGUAGE language)
	{
		if (_simplePlayerInfo != null)
		{
			_simplePlayerInfo.setPlayerName(playerName, language);
		}
	}

	/// <summary>
	/// Both gauges get the same target and current values; a panel that is not assigned is skipped.
	/// </summary>
	public void setScoreGauge(uint target, uint current)
	{
		if (_leagueInfo != null)
		{
			_leagueInfo.setScoreGauge(target, current);
		}
		if (_simplePlayerInfo != null)
		{
			_simplePlayerInfo.setScoreGauge(target, current);
		}
	}

	public void setActiveLeagueInfo(bool isActive)
	{
		if (_leagueInfo != null)
		{
			_leagueInfo.setActive(isActive);
		}
	}

	public void setActiveSimpleLeagueInfo(bool isActive)
	{
		if (_simplePlayerInfo != null)
		{
			_simplePlayerInfo.setActive(isActive);
		}
	}

	public void setDailyVictoryText(bool isDone)
	{
		if (_leagueInfo != null)
		{
			_leagueInfo.setDailyVictoryText(isDone);
		}
	}

	public void setWinningStreakText(int remaining)
	{
		if (_leagueInfo != null)
		{
			_leagueInfo.setWinningStreakText(remaining);
		}
	}

	public void setActiveRankUpSoonMessage(bool isActive)
	{
		if (_leagueInfo != null)
		{
			_leagueInfo.setActiveRankUpScoreMessage(isActive);
		}
	}

	/// <summary>
	/// ゲームネームと勝敗の確認ダイアログの開閉処理
	/// </summary>
	/// <returns>ゲームネームがあるかどうか.</returns>
	public bool showConfirmGamertagDialog()
	{
		// The dialog is opened in any case; the return value says whether its gamertag list is
		// non-empty after opening, and it is false when the dialog is missing.
		if (_confirmGamertagDialog != null)
		{
			_confirmGamertagDialog.open();
			if (_confirmGamertagDialog.gamertagList.Count != 0)
			{
				return true;
			}
		}
		return false;
	}
	public void closeConfirmGamertagDialog()
	{
		if (_confirmGamertagDialog != null)
		{
			_confirmGamertagDialog.close();
		}
	}
	
	/// <summary>
	/// ユーザー方針に確認するダイアログの開閉処理
	/// </summary>
	/// <param name="playerIndex">プレイヤー番号.</param>
	public void openUserPolicyDialog(int playerIndex)
	{
		if (_userPolicyDialog != null)
		{
			_userPolicyDialog.open(0);
		}
	}
	public void closeUserPolicyDialog()
	{
		if (_userPolicyDialog != null)
		{
			_userPolicyDialog.close();
		}
	}

	public void onDecideUserPolicy()
	{
		closeUserPolicyDialog();
	}

	public void onCancelUserPolicy()
	{
		closeUserPolicyDialog();
	}

#region Interaction message receiver

	/// <summary>
	/// メッセージ受信者登録.
	/// </summary>
	/// <param name="interactionMsgReceiver">受信者.</param>
	public void registerInteractionMsgReceiver(IInteractionMsgReceiver interactionMsgReceiver)
	{
		// A null receiver is ignored, so only unregisterInteractionReceiver can clear the field.
		if (interactionMsgReceiver == null) { return; }

		_interactionMsgReceiver = interactionMsgReceiver;
	}

	/// <summary>
	/// メッセージ受信者登録解除.
	/// </summary>
	public void unregisterInteractionReceiver()
	{
		_interactionMsgReceiver = null;
	}

	/// <summary>
	/// メッセージ送信.
	/// </summary>
	/// <param name="msg">Message.</param>
	/// <param name="param">Parameter.</param>
	public void sendInteractionMsg(INTERACTION_MSG msg, IInteractionMsgParam param = null)
	{
		// With no receiver registered, the message is dropped.
		if (_interactionMsgReceiver == null) { return; }

		_interactionMsgReceiver.onInteractionMsg(msg, param);
	}

	/// <summary>
	/// Interaction message receiver interface.
	/// </summary>
	public interface IInteractionMsgReceiver
	{
		/// <summary>
		/// Ons the interaction message.
		/// </summary>
		/// <param name="msg">Message.</param>
		/// <param name="param">Parameter.</param>
		void onInteractionMsg(InternetReadyUI.INTERACTION_MSG msg
			, InternetReadyUI.IInteractionMsgParam param = null);
	}
	/// <summary>
	/// Marker interface; a receiver casts the param to the concrete type that goes with the
	/// message, such as SelectedRoomInfoParam.
	/// </summary>
	public interface IInteractionMsgParam {}
	/// <summary>
	/// Interaction message.
	/// </summary>
	public enum INTERACTION_MSG
	{
		/// <summary>
		/// Values count up from 0 in declaration order, so adding an entry in the middle changes
		/// the numbers of every entry after it.
		/// </summary>
		UTILITY_01 = 0x00,			// ユーティリティボタン（準備中）.
		CANCEL_CHARACTER_SELECT,	// キャラクター選択ダイアログキャンセル.
		DECIDE_EXIT_ROOM,			// 退室決定.
		CANCEL_EXIT_ROOM,			// 退室キャンセル.
		DECIDE_EXIT_ROOM_MESSAGE,	// ルーム退出メッセージ決定.
		DECIDE_ROOM_NOT_FOUND,		// ルーム見つからなかった場合の決定.
		DECIDE_ROOM_DISSOLUTION_MSG,	// ルーム解散メッセージの決定
		CANCEL_RANDOM_MATCHING,		// ランダムマッチ選択ダイアログキャンセル.
		SELECT_QUICK_MATCH,			// 全国対戦クイックマッチ
		SELECT_CREATE_ROOM,			// 全国対戦ルーム作成
		SELECT_SEARCH_ROOM,			// 全国対戦ルーム検索
		SELECT_FRIEND_ROOM,			// フレンドルーム
		SELECT_INVITE_FRIENDS,		// 友達一緒に
		CANCEL_FREE_TOP,			// Free対戦トップキャンセル
		DECIDE_RULE_SETTING,		// ルール設定決定
		CANCEL_RULE_SETTING,		// ルール設定キャンセル
		DECIDE_STAGE_SELECT,		// ステージ選択決定
		CANCEL_STAGE_SELECT,		// ステージ選択キャンセル
		DECIDE_INPUT_ROOM_NUMBER,	// 部屋番号入力決定
		CANCEL_INPUT_ROOM_NUMBER,	// 部屋番号入力キャンセル
		DECIDE_ROOM_SEARCH_RESULTS,	// ルーム検索結果決定
		CANCEL_ROOM_SEARCH_RESULTS,	// ルーム検索結果キャンセル
		REFRESH_ROOM_SEARCH_RESULTS,	// ルーム検索結果更新
		DECIDE_SEARCH_EXTEND,		// 検索延長決定
		CANCEL_SEARCH_EXTEND,		// 検索延長キャンセル
		SELECT_RULE_SETTING,		//設定中ルール選択
		SELECT_CONFIRM_GAMERTAG,	//設定中ゲームネームと勝敗 選択
	}

#endregion

#region Message parameter

	/// <summary>
	/// 選択されたルーム情報パラメータ.
	/// </summary>
	public class SelectedRoomInfoParam : IInteractionMsgParam
	{
		/// <summary>
		/// Index into the room array shown in the search results, as passed to
		/// onDecideRoomSearchResults.
		/// </summary>
		private int _selectedRoomIdx = 0;	// ルーム配列中のインデックス

		public SelectedRoomInfoParam(int selectedRoomIdx)
		{
			_selectedRoomIdx = selectedRoomIdx;
		}

		public int selectedRoomIdx
		{
			get { return _selectedRoomIdx; }
		}
	}

#endregion

#region Cache data

	/// <summary>
	/// キャラクター番号取得.
	/// </summary>
	/// <param name="characterID">キャラクターID.</param>
	/// <returns></returns>
	public int getCharacterIndex(CharacterDataManager.CharacterID characterID)
	{
		// Returns -1 before Start has built the table or when the ID was never added.
		if (_characterIndices == null) { return INVALID_CHARACTER_INDEX; }

		if (!_characterIndices.Contains(characterID))
		{
			return INVALID_CHARACTER_INDEX;
		}

		object item = _characterIndices[characterID];
		// Hashtable stores values as object, so the boxed value is checked before it is unboxed.
		if (!(item is int))
		{
			return INVALID_CHARACTER_INDEX;
		}

		return (int)item;
	}

#endregion

	private void Awake()
	{
		// Awake runs before Start and before any init call from the scene.
		layout();
	}

	private void commonInit(InternetReadyScene scene)
	{
		_scene = scene;
		// The scene is stored even without a top panel, but panel setup and rule info
		// initialization are then skipped.
		if (_topPanel == null) { return; }
		
		if (_characterSelectPanel != null)
		{
			_characterSelectPanel.init();
		}

		if (_ruleselectPanel != null)
		{
			_ruleselectPanel.init();
		}

		if (_stageSelectPanel != null)
		{
			// Cancelling in the stage panel is routed to the CANCEL_STAGE_SELECT message.
			_stageSelectPanel.onCancel = onCancelStageSelect;
		}

		initRuleInfo();
	}

	private void Start()
	{
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();
		int totalCharCount = charDataMgr.getTotalCharacterCount();
		// The capacity is the total character count; the character at sorted position i maps to i,
		// and missing entries are skipped, which leaves their index unused.
		_characterIndices = new Hashtable(totalCharCount);
		for (int index = 0; index < totalCharCount; ++index)
		{
			CharacterInfoDataTable.CharacterInfoData charInfo
				= charDataMgr.getCharacterInfoFromSorted(index);
			if (charInfo == null) { continue; }

			CharacterDataManager.CharacterID characterID = new CharacterDataManager.CharacterID(){
				characterId = charInfo.charId, contentType = charInfo.contentType
			};

			_characterIndices.Add(characterID, index);
		}
	}

	/// <summary>
	/// キャラクター選択に戻った際の入力設定.
	/// </summary>
	private void setCharacterSelectInputState()
	{
		// Acts only when character select is current and no dialog is open; it clears the selected
		// UI object and resets the panel caption.
		if (_currentPanel != _characterSelectPanel || isOpenAnyDialog) { return; }

		EventSystem evSys = EventSystem.current;
		if (evSys != null)
		{
			evSys.SetSelectedGameObject(null);
			_currentPanel.resetCaption();
		}
	}

	/// <summary>
	/// ユーザー方針確認ダイアログなどの"読む"ボタンコールバック
	/// </summary>
	/// <param name="localeKey">ページ表示 localeKey</param>
	public void onSelectReadDocument(string localeKey)
	{
		// The locale key resolves to the page address; without a locale manager, or with an empty
		// value, no page is opened. When a page is opened, the account uid is passed with it.
		string url = string.Empty;

		LocaleManager locale = SingletonBase<LocaleManager>.getInstance();
		if (locale != null)
		{
			LocaleDataTable localeDataTable = locale.tbl;
			url = LocaleDataTableExtension.getLocaleDataVal(localeDataTable, localeKey);
		}

		// データ取ってこれない場合
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		AccountManager account = SingletonBaseWithGameObject<AccountManager>.getInstance();
		WebUtility.showWebPage(account.getUid(), url);
	}


#region DialogInteraction

	/// <summary>
	/// Each handler below forwards one fixed message to the receiver; only onDecideExitRoom changes
	/// any state first.
	/// </summary>
	public void onSelectQuickMatch()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_QUICK_MATCH);
	}

	public void onSelectCreateRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_CREATE_ROOM);
	}

	public void onSelectSearchRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_SEARCH_ROOM);
	}

	public void onSelectFriendRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_FRIEND_ROOM);
	}

	public void onSelectInviteFriends()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_INVITE_FRIENDS);
	}

	public void onCancelFreeTop()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_FREE_TOP);
	}

	public void onDecideRuleSetting()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_RULE_SETTING);
	}

	public void onDecideRuleSettingInRoomMenu()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_RULE_SETTING);
	}

	public void onDecideConfirmGamertagInRoomMenu()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_CONFIRM_GAMERTAG);
	}

	public void onCancelRuleSetting()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_RULE_SETTING);
	}

	public void onDecideStageSelect()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_STAGE_SELECT);
	}

	public void onCancelStageSelect()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_STAGE_SELECT);
	}

	public void onDecideExitRoom()
	{
		if ( _characterSelectPanel != null ){
			// The exit flag is set on the panel before the message goes out, so the receiver
			// already sees it set.
			_characterSelectPanel.exitRoom = true;
		}
		sendInteractionMsg(INTERACTION_MSG.DECIDE_EXIT_ROOM);
	}

	public void onCancelExitRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_EXIT_ROOM);
	}

	public void onDecideExitRoomMessage()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE);
	}

	public void onDecideRoomNotFound()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND);
	}

	public void onDecideInputRoomNumber()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_INPUT_ROOM_NUMBER);
	}

	public void onCancelInputRoomNumber()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_INPUT_ROOM_NUMBER);
	}

	public void onDeicdeSearchExtend()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_SEARCH_EXTEND);
	}

	public void onCancelSearchExtend()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_SEARCH_EXTEND);
	}

	public void onDecideRoomSearchResults(int roomIndex)
	{
		// The room index is wrapped in a param object, because messages carry extra data only
		// through IInteractionMsgParam.
		SelectedRoomInfoParam param = new SelectedRoomInfoParam(roomIndex);
		sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS, param);
	}

	public void onCancelRoomSearchResults()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS);
	}

	public void onRefreshRoomSearchResults()
	{
		sendInteractionMsg(INTERACTION_MSG.REFRESH_ROOM_SEARCH_RESULTS);
	}

	public void onDecideRoomDissolutionMsg()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_DISSOLUTION_MSG);
	}

	public void onCancelRandomMatching()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_RANDOM_MATCHING);
	}

#endregion DialogInteraction
}
