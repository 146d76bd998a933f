/*
 * Drives the online lobby screen. It opens and closes its selector panels and notification
 * dialogs, sets Animator flags that color or hide each team's character-select area, fills in
 * league and rule text, and shows a countdown. Input callbacks do not act on the lobby themselves:
 * each one becomes an INTERACTION_MSG sent to the single receiver registered through
 * registerInteractionMsgReceiver. Two rule panels are swapped between _rulePanel and
 * _backupRulePanel, and the swap depends on commonInit having stored the add-room-type panel
 * first. initRuleInfo must run before setBattleSetting, or the rule, member and room-type texts
 * stay unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class GPInternetReadyUI : AbstractGPNetworkReadyUI
{
	private const MoveSceneParam.GPTeamParam.TEAM_TYPE DUMMY_ENEMY_TEAM = MoveSceneParam.GPTeamParam.TEAM_TYPE.RED;

	/// <summary>
	/// Locale table key for the countdown text, formatted through _countDownReplaceProc.
	/// </summary>
	private const int COUNT_DOWN_TIMER_LOCALE = 107;

	/// <summary>
	/// Locale key for the message shown by showReturnCharacterSelectMessage.
	/// </summary>
	private const int DIALOG_RETURN_CHARACTER_SELECT_LOCALE = 257;

	/// <summary>
	/// Animator parameter IDs are hashed once here so each SetBool or SetTrigger call avoids
	/// hashing the string again.
	/// </summary>
	protected static readonly int ANIMATOR_HIDE_RED_TEAM_FLAG = Animator.StringToHash("HideRedTeam");

	protected static readonly int ANIMATOR_HIDE_TEAM_FLAG = Animator.StringToHash("HideTeam");

	protected static readonly int ANIMATOR_IS_BLUE_TEAM_FLAG = Animator.StringToHash("IsBlueTeam");

	protected static readonly int ANIMATOR_NONE_COLOR_FLAG = Animator.StringToHash("NoneColor");

	protected static readonly int ANIMATOR_SHOW_FLAG = Animator.StringToHash("Show");

	protected static readonly int ANIMATOR_RESET_HIDE_TEAM_TRIGGER = Animator.StringToHash("ResetHideTeam");

	/// <summary>
	/// This and the next ID are used only on _leagueInfoAnimator: IsDisp is set true by
	/// setLeagueRuleInfo and false by hideLeagueRulePanel.
	/// </summary>
	private static readonly int ANIMATOR_BOOL_DISP_LEAGUE_INFO = Animator.StringToHash("IsDisp");

	private static readonly int ANIMATOR_TRIG_LEAGUE_INFO_RESET = Animator.StringToHash("Reset");

	[SerializeField]
	private NotificationDialog _submitMapSelectMessage;

	[SerializeField]
	private NotificationDialog _invitationDialog;

	[SerializeField]
	private NotificationDialog _illigalDisconnection;

	[SerializeField]
	private NotificationDialog _randomMatchSearchingDialog;

	[SerializeField]
	private NotificationDialog _roomDissolutionDialog;

	[SerializeField]
	private Animator _dialogFixMapInfoAnimator;

	[SerializeField]
	private GPMapSelectItem _dialogFixMapInfo;

	[SerializeField]
	private NotificationDialog _returnCharacterSelectMessage;

	[SerializeField]
	private PanelButtonSelector _freeTopPanel;

	[SerializeField]
	private PanelButtonSelector _freeSoloPlayTopPanel;

	[SerializeField]
	private PanelButtonSelector _findRoomTopPanel;

	[SerializeField]
	private PanelButtonSelector _invitationTopPanel;

	[SerializeField]
	private PanelButtonSelector _myListPanel;

	[SerializeField]
	private PanelButtonSelector _blackListPanel;

	[SerializeField]
	private PanelButtonSelector _blockFilterPanel;

	[SerializeField]
	private PanelButtonSelector _invitePanel;

	[SerializeField]
	private GPOfflineRulePanel _ruleAddRoomTypePanel;

	[SerializeField]
	private RuleButton _roomTypeRuleButton;

	[SerializeField]
	private Animator _emblemSelectAnimator;

	[SerializeField]
	private Animator _myTeamCharacterSelectAnimator;

	[SerializeField]
	private Animator _enemyTeamCharacterSelectAnimator;

	[SerializeField]
	private LocaleString _countDownTimer;

	[SerializeField]
	private Animator _countDownTimerAnimator;

	[SerializeField]
	private InternetLeagueInfo _leagueInfo;

	[SerializeField]
	private PlayerLeagueSimpleInfo _simplePlayerInfo;

	[SerializeField]
	private PanelButtonSelector _leagueRulePanel;

	[SerializeField]
	private Animator _leagueInfoAnimator;

	[SerializeField]
	private Text _leagueRuleText;

	[SerializeField]
	private Text _leagueMapText;

	/// <summary>
	/// The single listener for every on* callback; null means messages are dropped.
	/// </summary>
	private IInteractionMsgReceiver _interactionMsgReceiver;

	/// <summary>
	/// Holds whichever rule panel is not currently in _rulePanel; setAddRoomTypeSetting exchanges
	/// the two.
	/// </summary>
	private GPOfflineRulePanel _backupRulePanel;

	/// <summary>
	/// True while _rulePanel holds the add-room-type panel; it decides whether
	/// setAddRoomTypeSetting swaps.
	/// </summary>
	private bool _isAddRoomTypeSetting;

	/// <summary>
	/// Gate for showUtileButtonPanel; false until setIsShowRulePanelFlag(true) is called.
	/// </summary>
	private bool _isShowUtilPanel;

	[SerializeField]
	private RuleInfo _ruleInfo = default(RuleInfo);

	/// <summary>
	/// Reused for every countdown update: setCountDownTimer overwrites its remaining time before
	/// each use.
	/// </summary>
	private LocaleUtility.CountDownTimerReplaceProc _countDownReplaceProc = new LocaleUtility.CountDownTimerReplaceProc(0f);

	/// <summary>
	/// Shared by both league-name builders; setLeague and replace must run back to back so one
	/// call's league key does not leak into another's text.
	/// </summary>
	private LocaleUtility.LeagueNameReplaceProc _leagueNameReplaceProc = new LocaleUtility.LeagueNameReplaceProc(string.Empty);

	public bool isOpenIlligalDisconnectionDialog
	{
		get
		{
			return _illigalDisconnection != null && _illigalDisconnection.isOpen;
		}
	}

	public bool isOpenSubmitMapSelectMessage
	{
		get
		{
			return _submitMapSelectMessage != null && _submitMapSelectMessage.isOpen;
		}
	}

	public bool isOpenReturnCharacterSelectMessage
	{
		get
		{
			return _returnCharacterSelectMessage != null && _returnCharacterSelectMessage.isOpen;
		}
	}

	/// <summary>
	/// Combines the base class dialogs with the six dialogs declared here, and a missing dialog
	/// counts as closed. The map-info animator behind the submit dialog is not part of this check.
	/// </summary>
	public override bool isOpenAnyDialog
	{
		get
		{
			return base.isOpenAnyDialog
				|| (_submitMapSelectMessage != null && _submitMapSelectMessage.isOpen)
				|| (_invitationDialog != null && _invitationDialog.isOpen)
				|| (_illigalDisconnection != null && _illigalDisconnection.isOpen)
				|| (_randomMatchSearchingDialog != null && _randomMatchSearchingDialog.isOpen)
				|| (_roomDissolutionDialog != null && _roomDissolutionDialog.isOpen)
				|| (_returnCharacterSelectMessage != null && _returnCharacterSelectMessage.isOpen);
		}
	}

	/// <summary>
	/// Must run before setBattleSetting, since the struct's rule-info references are not serialized
	/// and start out null.
	/// </summary>
	public override void initRuleInfo()
	{
		_ruleInfo.init();
	}

	public void setBattleSetting(MoveSceneParam.GPRuleParam ruleParam, MoveSceneParam.NetBattleRoomSetting netBtlRoomSetting, MapDataManager.GPMapID mapId)
	{
		_ruleInfo.setRuleSettingText(ruleParam, netBtlRoomSetting, mapId);
	}

	/// <summary>
	/// Switches only the room-type text source to the public rule; the room-type button and the
	/// rule panel swap are left as they are.
	/// </summary>
	public void setPublicRoomTypeView()
	{
		_ruleInfo.setRoomType(RuleDef.RULE_TYPE.ROOM_TYPE);
	}

	/// <summary>
	/// Each show method below opens its panel with no argument and then records that panel's height
	/// in _targetHeight, resetting _elapsedTime to CHANGE_TIME. The hide methods leave both values
	/// alone, so they keep the last shown panel's height.
	/// </summary>
	public void showFreeTopPanel()
	{
		if (_freeTopPanel != null)
		{
			_freeTopPanel.show(null);
			_targetHeight = _freeTopPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideFreeTopPanel()
	{
		if (_freeTopPanel != null)
		{
			_freeTopPanel.close();
		}
	}

	public void showFreeSoloPlayTopPanel()
	{
		if (_freeSoloPlayTopPanel != null)
		{
			_freeSoloPlayTopPanel.show(null);
			_targetHeight = _freeSoloPlayTopPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideFreeSoloPlayTopPanel()
	{
		if (_freeSoloPlayTopPanel != null)
		{
			_freeSoloPlayTopPanel.close();
		}
	}

	public void showFindRoomTopPanel()
	{
		if (_findRoomTopPanel != null)
		{
			_findRoomTopPanel.show(null);
			_targetHeight = _findRoomTopPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideFindRoomTopPanel()
	{
		if (_findRoomTopPanel != null)
		{
			_findRoomTopPanel.close();
		}
	}

	public void showInvitationTopPanel()
	{
		if (_invitationTopPanel != null)
		{
			_invitationTopPanel.show(null);
			_targetHeight = _invitationTopPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideInvitationTopPanel()
	{
		if (_invitationTopPanel != null)
		{
			_invitationTopPanel.close();
		}
	}

	public void showInvitePanel()
	{
		if (_invitePanel != null)
		{
			_invitePanel.show(null);
			_targetHeight = _invitePanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideInvitePanel()
	{
		if (_invitePanel != null)
		{
			_invitePanel.close();
		}
	}

	public void showMyListPanel()
	{
		if (_myListPanel != null)
		{
			_myListPanel.show(null);
			_targetHeight = _myListPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideMyListPanel()
	{
		if (_myListPanel != null)
		{
			_myListPanel.close();
		}
	}

	public void showBlackListPanel()
	{
		if (_blackListPanel != null)
		{
			_blackListPanel.show(null);
			_targetHeight = _blackListPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideBlackListPanel()
	{
		if (_blackListPanel != null)
		{
			_blackListPanel.close();
		}
	}

	public void showBlockFilterPanel()
	{
		if (_blockFilterPanel != null)
		{
			_blockFilterPanel.show(null);
			_targetHeight = _blockFilterPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	public void hideBlockFilterPanel()
	{
		if (_blockFilterPanel != null)
		{
			_blockFilterPanel.close();
		}
	}

	/// <summary>
	/// Dialog open calls pass 0; only showReturnCharacterSelectMessage passes a localized string
	/// instead.
	/// </summary>
	public void showInvitationDialog()
	{
		if (_invitationDialog != null)
		{
			_invitationDialog.open(0);
		}
	}

	public void closeInvitationDialog()
	{
		if (_invitationDialog != null)
		{
			_invitationDialog.close();
		}
	}

	public void showIlligalDisconnectionMsg()
	{
		if (_illigalDisconnection != null)
		{
			_illigalDisconnection.open(0);
		}
	}

	public void closeIlligalDisconnectionMsg()
	{
		if (_illigalDisconnection != null)
		{
			_illigalDisconnection.close();
		}
	}

	public void showSubmitMapSelectMassage()
	{
		if (_submitMapSelectMessage != null)
		{
			_submitMapSelectMessage.open(0);
		}
	}

	public void closeSubmitMapSelectMassage()
	{
		if (_submitMapSelectMessage != null)
		{
			_submitMapSelectMessage.close();
		}
	}

	/// <summary>
	/// The flag is set only while the animator is active and enabled; a call made while it is
	/// inactive is lost and not replayed later.
	/// </summary>
	public void showSubmitMapSelectMassageMapInfo()
	{
		if (_dialogFixMapInfoAnimator != null && _dialogFixMapInfoAnimator.isActiveAndEnabled)
		{
			_dialogFixMapInfoAnimator.SetBool(ANIMATOR_SHOW_FLAG, true);
		}
	}

	public void hideSubmitMapSelectMassageMapInfo()
	{
		if (_dialogFixMapInfoAnimator != null && _dialogFixMapInfoAnimator.isActiveAndEnabled)
		{
			_dialogFixMapInfoAnimator.SetBool(ANIMATOR_SHOW_FLAG, false);
		}
	}

	/// <summary>
	/// The isOpen check keeps a repeated request from reopening a dialog that is already showing.
	/// </summary>
	public void showReturnCharacterSelectMessage()
	{
		if (_returnCharacterSelectMessage != null && !_returnCharacterSelectMessage.isOpen)
		{
			_returnCharacterSelectMessage.open(UIUtility.getLocaleString(DIALOG_RETURN_CHARACTER_SELECT_LOCALE, SingletonBase<LocaleManager>.getInstance()));
		}
	}

	/// <summary>
	/// Closes only when open, so calling it on a closed dialog does nothing.
	/// </summary>
	public void closeReturnCharacterSelectMessage()
	{
		if (_returnCharacterSelectMessage != null && _returnCharacterSelectMessage.isOpen)
		{
			_returnCharacterSelectMessage.close();
		}
	}

	/// <summary>
	/// The plain emblem panel clears HideRedTeam so both teams' emblems are visible.
	/// </summary>
	public override void showEmblemPanel()
	{
		base.showEmblemPanel();
		if (_emblemSelectAnimator != null)
		{
			_emblemSelectAnimator.SetBool(ANIMATOR_HIDE_RED_TEAM_FLAG, false);
		}
	}

	/// <summary>
	/// Calls the base method directly rather than the override above, sets HideRedTeam true
	/// instead, and then calls setFix(1, true) on emblemSelectPanel.
	/// </summary>
	public void showTeamMakingEmblemPanel()
	{
		base.showEmblemPanel();
		if (_emblemSelectAnimator != null)
		{
			_emblemSelectAnimator.SetBool(ANIMATOR_HIDE_RED_TEAM_FLAG, true);
		}
		if (emblemSelectPanel != null)
		{
			emblemSelectPanel.setFix(1, true);
		}
	}

	/// <summary>
	/// Enemy area: shown, not blue, with ResetHideTeam fired to restart its hide state. Own area:
	/// colored and blue.
	/// </summary>
	public void setAllMatchingCharacterPanel()
	{
		if (_enemyTeamCharacterSelectAnimator != null)
		{
			_enemyTeamCharacterSelectAnimator.SetBool(ANIMATOR_HIDE_TEAM_FLAG, false);
			_enemyTeamCharacterSelectAnimator.SetBool(ANIMATOR_IS_BLUE_TEAM_FLAG, false);
			_enemyTeamCharacterSelectAnimator.SetTrigger(ANIMATOR_RESET_HIDE_TEAM_TRIGGER);
		}
		if (_myTeamCharacterSelectAnimator != null)
		{
			_myTeamCharacterSelectAnimator.SetBool(ANIMATOR_NONE_COLOR_FLAG, false);
			_myTeamCharacterSelectAnimator.SetBool(ANIMATOR_IS_BLUE_TEAM_FLAG, true);
		}
	}

	/// <summary>
	/// Own area loses its team color and the enemy area is hidden; IsBlueTeam is left at its
	/// previous value on both animators.
	/// </summary>
	public void setTeamMatchingCharacetrPanel()
	{
		if (_myTeamCharacterSelectAnimator != null)
		{
			_myTeamCharacterSelectAnimator.SetBool(ANIMATOR_NONE_COLOR_FLAG, true);
		}
		if (_enemyTeamCharacterSelectAnimator != null)
		{
			_enemyTeamCharacterSelectAnimator.SetBool(ANIMATOR_HIDE_TEAM_FLAG, true);
		}
	}

	/// <summary>
	/// Marks every character-select viewer in the RED team as submitted. A null index array does
	/// nothing, and an empty one marks none.
	/// </summary>
	public void setEnemiesSubmitState()
	{
		int[] viewerIndices = characterSelectPanel.getTeamViewerIndices(MoveSceneParam.GPTeamParam.TEAM_TYPE.RED);
		if (viewerIndices == null)
		{
			return;
		}
		for (int i = 0; i < viewerIndices.Length; i++)
		{
			characterSelectPanel.setSubmitState(viewerIndices[i], true);
		}
	}

	/// <summary>
	/// Unhides the enemy area and colors it from team: only BLUE sets IsBlueTeam, every other value
	/// clears it.
	/// </summary>
	public void connectEnemyTeam(MoveSceneParam.GPTeamParam.TEAM_TYPE team)
	{
		if (_enemyTeamCharacterSelectAnimator != null)
		{
			_enemyTeamCharacterSelectAnimator.SetBool(ANIMATOR_HIDE_TEAM_FLAG, false);
			_enemyTeamCharacterSelectAnimator.SetBool(ANIMATOR_IS_BLUE_TEAM_FLAG, team == MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE);
		}
	}

	/// <summary>
	/// Also clears NoneColor, undoing setTeamMatchingCharacetrPanel for the own-team area.
	/// </summary>
	public void setMyTeam(MoveSceneParam.GPTeamParam.TEAM_TYPE team)
	{
		if (_myTeamCharacterSelectAnimator != null)
		{
			_myTeamCharacterSelectAnimator.SetBool(ANIMATOR_NONE_COLOR_FLAG, false);
			_myTeamCharacterSelectAnimator.SetBool(ANIMATOR_IS_BLUE_TEAM_FLAG, team == MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE);
		}
	}

	/// <summary>
	/// Switches the room-type button, the room-type text source and the active rule panel together.
	/// The button is updated only when addRoomType is true and its rule differs, while the text
	/// source is always updated. The panel swap happens only when the flag changes. Trace: after
	/// commonInit the flag is false and the backup holds the add-room-type panel. Calling (true,
	/// PRIVATE) swaps it into _rulePanel, a second (true) call changes no panel, and (false) swaps
	/// the previous panel back.
	/// </summary>
	public void setAddRoomTypeSetting(bool addRoomType, ENABLE_ACCESS_LEVEL accessLevel = ENABLE_ACCESS_LEVEL.PUBLIC)
	{
		// The access level's numbers, 11 and 16, are reinterpreted as RULE_TYPE values;
		// RuleInfo.setRoomType maps any value other than its two accepted types to ROOM_TYPE.
		RuleDef.RULE_TYPE ruleType = (RuleDef.RULE_TYPE)accessLevel;
		if (addRoomType && _roomTypeRuleButton != null && _roomTypeRuleButton.ruleType != ruleType)
		{
			_roomTypeRuleButton.setRuleType(ruleType);
		}
		_ruleInfo.setRoomType(ruleType);
		if (_isAddRoomTypeSetting == addRoomType)
		{
			return;
		}
		_isAddRoomTypeSetting = addRoomType;
		GPOfflineRulePanel swapPanel = _backupRulePanel;
		_backupRulePanel = _rulePanel;
		_rulePanel = swapPanel;
	}

	public void setActiveCountDownTimer(bool isActive)
	{
		UIUtility.setActive(_countDownTimerAnimator, isActive);
	}

	/// <summary>
	/// Formats through the locale table; setCountDownTimerDirec below writes the bare number
	/// instead.
	/// </summary>
	public void setCountDownTimer(float remainingTime)
	{
		if (_countDownTimer == null)
		{
			return;
		}
		_countDownReplaceProc.setRemainingTime(remainingTime);
		_countDownTimer.setLocaleString(COUNT_DOWN_TIMER_LOCALE, _countDownReplaceProc);
	}

	public void setCountDownTimerDirec(float remainingTime)
	{
		if (_countDownTimer == null)
		{
			return;
		}
		// float.ToString uses the current culture and no fixed precision, so 3.5f shows as "3.5"
		// and 3f as "3".
		_countDownTimer.setStringDirectly(remainingTime.ToString());
	}

	/// <summary>
	/// The back indicator is hidden each time the dialog opens;
	/// setActiveRandomMatchBackIndicator(true) has to be called afterwards to show it.
	/// </summary>
	public void showRandomMatchRoomSearch()
	{
		if (_randomMatchSearchingDialog == null)
		{
			return;
		}
		_randomMatchSearchingDialog.open(0);
		setActiveRandomMatchBackIndicator(false);
	}

	public void setActiveRandomMatchBackIndicator(bool isActive)
	{
		if (_randomMatchSearchingDialog != null)
		{
			_randomMatchSearchingDialog.setActiveInputIndicatorObjects(isActive);
		}
	}

	public void closeRandomMatchRoomSearch()
	{
		if (_randomMatchSearchingDialog != null)
		{
			_randomMatchSearchingDialog.close();
		}
	}

	public void showRoomDissolutionMessage()
	{
		if (_roomDissolutionDialog != null)
		{
			_roomDissolutionDialog.open(0);
		}
	}

	public void closeRoomDissolutionMessage()
	{
		if (_roomDissolutionDialog != null)
		{
			_roomDissolutionDialog.close();
		}
	}

	/// <summary>
	/// Builds the display name by taking the grade's locale string and replacing its placeholders
	/// with the league's name key. That one string goes to both league widgets: the full widget
	/// gets the large icon and league type, and the simple widget gets the small icon. A null
	/// league or missing LocaleManager returns before any widget changes.
	/// </summary>
	public void setPlayerLeagueName(GPLeagueDataTable.GPLeagueData leagueData)
	{
		if (leagueData == null)
		{
			return;
		}
		LocaleManager localeManager = SingletonBase<LocaleManager>.getInstance();
		if (localeManager == null)
		{
			return;
		}
		_leagueNameReplaceProc.setLeague(leagueData.nameLocaleKey);
		LocaleDataTable table = localeManager.tbl;
		string leagueName = table.getLocaleDataVal(leagueData.gradeLocaleKey);
		leagueName = _leagueNameReplaceProc.replace(leagueName, table);
		LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
		Sprite icon = leagueManager.getGpLeagueIcon(leagueData);
		Sprite smallIcon = leagueManager.getGpLeagueSmallIcon(leagueData);
		if (_leagueInfo != null)
		{
			_leagueInfo.setLeagueInfo(leagueName, icon, leagueData.type);
		}
		if (_simplePlayerInfo != null)
		{
			_simplePlayerInfo.setLeagueInfo(leagueName, smallIcon);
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
	/// The same target and current values feed both gauges, so the two displays stay in step.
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
	/// Raw-string overload: the text is passed on unchanged, without any locale lookup.
	/// </summary>
	public void setLeagueName(int displayIndex, string leagueName)
	{
		if (characterSelectPanel != null)
		{
			characterSelectPanel.setLeagueName(displayIndex, leagueName);
		}
	}

	/// <summary>
	/// Same name build as setPlayerLeagueName, but for one character-select slot. A null league
	/// clears the slot to an empty string, while a missing LocaleManager leaves its old text in
	/// place.
	/// </summary>
	public void setLeagueName(int displayIndex, GPLeagueDataTable.GPLeagueData leagueData)
	{
		if (characterSelectPanel == null)
		{
			return;
		}
		if (leagueData == null)
		{
			characterSelectPanel.setLeagueName(displayIndex, string.Empty);
			return;
		}
		LocaleManager localeManager = SingletonBase<LocaleManager>.getInstance();
		if (localeManager == null)
		{
			return;
		}
		_leagueNameReplaceProc.setLeague(leagueData.nameLocaleKey);
		LocaleDataTable table = localeManager.tbl;
		string leagueName = table.getLocaleDataVal(leagueData.gradeLocaleKey);
		leagueName = _leagueNameReplaceProc.replace(leagueName, table);
		characterSelectPanel.setLeagueName(displayIndex, leagueName);
	}

	public void setSubmitMapSelectMassageMapInfo(GPMapInfoDataTable.GPMapInfoData mapInfo)
	{
		if (mapInfo != null && _dialogFixMapInfo != null)
		{
			_dialogFixMapInfo.setMapInfo(mapInfo);
		}
	}

	/// <summary>
	/// Fills the rule text from the GP_RULE display string for the map's rule type and the map text
	/// from its name key, then sets IsDisp so the league info shows. A null mapInfo changes nothing
	/// and leaves IsDisp as it was.
	/// </summary>
	public void setLeagueRuleInfo(GPMapInfoDataTable.GPMapInfoData mapInfo)
	{
		if (mapInfo == null)
		{
			return;
		}
		RuleDef.AbstractRuleInfo gpRuleInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.GP_RULE);
		if (gpRuleInfo != null && _leagueRuleText != null)
		{
			_leagueRuleText.text = gpRuleInfo.getDisplayStringByData(mapInfo.ruleType);
		}
		if (_leagueMapText != null)
		{
			_leagueMapText.text = SingletonBase<LocaleManager>.getInstance().tbl.getLocaleDataVal(mapInfo.mapNameLocaleKey);
		}
		if (_leagueInfoAnimator != null)
		{
			_leagueInfoAnimator.SetBool(ANIMATOR_BOOL_DISP_LEAGUE_INFO, true);
		}
	}

	/// <summary>
	/// The current UI selection is saved before the panel opens and restored afterwards, so opening
	/// it does not move keyboard or pad focus.
	/// </summary>
	public void showLeagueRulePanel()
	{
		EventSystem eventSystem = EventSystem.current;
		GameObject selected = eventSystem.currentSelectedGameObject;
		if (_leagueRulePanel != null)
		{
			_leagueRulePanel.show(null);
		}
		eventSystem.SetSelectedGameObject(selected);
	}

	/// <summary>
	/// Sets IsDisp false and fires Reset before closing, then restores the saved selection in the
	/// same way as showLeagueRulePanel.
	/// </summary>
	public void hideLeagueRulePanel()
	{
		if (_leagueInfoAnimator != null)
		{
			_leagueInfoAnimator.SetBool(ANIMATOR_BOOL_DISP_LEAGUE_INFO, false);
			_leagueInfoAnimator.SetTrigger(ANIMATOR_TRIG_LEAGUE_INFO_RESET);
		}
		EventSystem eventSystem = EventSystem.current;
		GameObject selected = eventSystem.currentSelectedGameObject;
		if (_leagueRulePanel != null)
		{
			_leagueRulePanel.close();
		}
		eventSystem.SetSelectedGameObject(selected);
	}

	/// <summary>
	/// A null argument is ignored, so it cannot clear the receiver; use
	/// unregisterInteractionReceiver for that. Registering another receiver replaces the current
	/// one.
	/// </summary>
	public void registerInteractionMsgReceiver(IInteractionMsgReceiver interactionMsgReceiver)
	{
		if (interactionMsgReceiver != null)
		{
			_interactionMsgReceiver = interactionMsgReceiver;
		}
	}

	public void unregisterInteractionReceiver()
	{
		_interactionMsgReceiver = null;
	}

	/// <summary>
	/// With no receiver registered the message is silently discarded, so callbacks arriving before
	/// registration are lost.
	/// </summary>
	public void sendInteractionMsg(INTERACTION_MSG msg, IInteractionMsgParam param = null)
	{
		if (_interactionMsgReceiver != null)
		{
			_interactionMsgReceiver.onInteractionMsg(msg, param);
		}
	}

	/// <summary>
	/// Only gates showUtileButtonPanel; it does not hide a panel that is already shown.
	/// </summary>
	public void setIsShowRulePanelFlag(bool isShow)
	{
		_isShowUtilPanel = isShow;
	}

	/// <summary>
	/// Every handler from here on forwards exactly one INTERACTION_MSG and changes no UI state
	/// itself.
	/// </summary>
	public override void onUtility01()
	{
		sendInteractionMsg(INTERACTION_MSG.UTILITY_01);
	}

	public override void onBackToMainMenu()
	{
		sendInteractionMsg(INTERACTION_MSG.BACK_TO_MAIN_MENU);
	}

	public override void onSelectCreateRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_CREATE_ROOM);
	}

	public override void onSelectSearchRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_SEARCH_ROOM);
	}

	public override void onSubmitRuleSetting()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_RULE_SETTING);
	}

	public override void onCancelRuleSetting()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_RULE_SETTING);
	}

	public override void onSubmitStageSelect()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_STAGE_SELECT);
	}

	public override void onCancelStageSelect()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_STAGE_SELECT);
	}

	public override void onDecideRoomNotFound()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND);
	}

	public override void onDecideInputRoomNumber()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_INPUT_ROOM_NUMBER);
	}

	public override void onCancelInputRoomNumber()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_INPUT_ROOM_NUMBER);
	}

	public override void onDecideStationConnectSettingOneController()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_ONE_CONTROLLER);
	}

	public override void onDecideStationConnectSettingMultiController()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_MULTI_CONTROLLER);
	}

	public override void onCancelStationConnectSetting()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_STATION_CONNECT_SETTING);
	}

	/// <summary>
	/// The only handler that sends a parameter: the chosen room index is wrapped so the receiver
	/// can read it as selectedRoomIdx.
	/// </summary>
	public override void onDecideRoomSearchResults(int roomIndex)
	{
		SelectedRoomInfoParam param = new SelectedRoomInfoParam(roomIndex);
		sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS, param);
	}

	public override void onCancelRoomSearchResults()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS);
	}

	public override void onDecideExitRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_EXIT_ROOM);
	}

	public override void onDecideExitRoomMessage()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE);
	}

	public override void onDecideReturnTeamSelectMessage()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_RETURN_TEAM_SELECT_MESSAGE);
	}

	public override void onDecideForciblyAsSetSideways()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_FORCIBLY_AS_SET_SIDEWAYS);
	}

	public override void onDeicdeUtilityRule()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_UTILITY_RULE);
	}

	public void onSelectLeagueGP()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_LEAGUE_GP);
	}

	public void onDecideFreeGP()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_FREE_GP);
	}

	public void onCancelFreeGP()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_FREE_GP);
	}

	public void onCancelFindRoomTop()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_FIND_ROOM_TOP);
	}

	public void onSelectQuickMatch()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_QUICK_MATCH);
	}

	public void onSelectPasswordRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_PASSWORD_ROOM);
	}

	public void onSelectFriendRoom()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_FRIEND_ROOM);
	}

	public void onSelectInviteFriends()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_INVITE_FRIENDS);
	}

	public void onCancelFreeSoloPlay()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_FREE_SOLO_PLAY);
	}

	public void onSelectAllPlayerMatch()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_ALL_PLAYER_MATCH);
	}

	public void onSelectTeamPlayerMatch()
	{
		sendInteractionMsg(INTERACTION_MSG.SELECT_TEAM_PLAYER_MATCH);
	}

	public void onDecideInvite()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_INVITE);
	}

	public void onCancelInvite()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_INVITE);
	}

	public void onDecideInvitation()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_INVITATION);
	}

	public void onCancelInvitation()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_INVITATION);
	}

	public void onDecideMyList()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_MY_LIST);
	}

	public void onCancelMyList()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_MY_LIST);
	}

	public void onDecideBlackList()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_BLACK_LIST);
	}

	public void onCancelBlackList()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_BLACK_LIST);
	}

	public void onDecideBlockFilter()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_BLOCK_FILTER);
	}

	public void onCancelBlockFilter()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_BLOCK_FILTER);
	}

	public void onDecideInvitationDialog()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_INVITATION_DIALOG);
	}

	public void onCancelRandomMatching()
	{
		sendInteractionMsg(INTERACTION_MSG.CANCEL_RANDOM_MATCHING);
	}

	public void onDecideRoomDissolutionMessage()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_DISSOLUTION_MESSAGE);
	}

	public void onDecideReturnCharacterSelectMessage()
	{
		sendInteractionMsg(INTERACTION_MSG.DECIDE_RETURN_CHARACTER_SELECT_MESSAGE);
	}

	/// <summary>
	/// Skips the base behaviour until the flag is true; it is false by default.
	/// </summary>
	public override void showUtileButtonPanel()
	{
		if (_isShowUtilPanel)
		{
			base.showUtileButtonPanel();
		}
	}

	/// <summary>
	/// Initializes each selector panel, then stores the add-room-type panel as the swap partner
	/// before setAddRoomTypeSetting runs. Because the flag starts false, that call swaps nothing
	/// and only resets the room-type text source to public. base.commonInit runs last, after this
	/// setup. If the add-room-type panel is unassigned, _backupRulePanel stays null.
	/// </summary>
	protected override void commonInit(IIconSpriteController spriteController, IHandle uiCommonHdl)
	{
		if (_freeTopPanel != null)
		{
			_freeTopPanel.init();
		}
		if (_freeSoloPlayTopPanel != null)
		{
			_freeSoloPlayTopPanel.init();
		}
		if (_findRoomTopPanel != null)
		{
			_findRoomTopPanel.init();
		}
		if (_invitationTopPanel != null)
		{
			_invitationTopPanel.init();
		}
		if (_myListPanel != null)
		{
			_myListPanel.init();
		}
		if (_blackListPanel != null)
		{
			_blackListPanel.init();
		}
		if (_blockFilterPanel != null)
		{
			_blockFilterPanel.init();
		}
		if (_invitePanel != null)
		{
			_invitePanel.init();
		}
		if (_ruleAddRoomTypePanel != null)
		{
			_ruleAddRoomTypePanel.init();
			_backupRulePanel = _ruleAddRoomTypePanel;
		}
		setAddRoomTypeSetting(false, ENABLE_ACCESS_LEVEL.PUBLIC);
		base.commonInit(spriteController, uiCommonHdl);
	}

	/// <summary>
	/// Inspector-assigned text fields plus three cached rule-info objects that turn rule data into
	/// display strings. The private references are not serialized by Unity, so they stay null until
	/// init runs.
	/// </summary>
	[System.Serializable]
	private struct RuleInfo
	{
		public Text rule;

		public Text member;

		public Text stage;

		public Text roomType;

		private RuleDef.AbstractRuleInfo ruleInfo;

		private RuleDef.AbstractRuleInfo memberInfo;

		private RuleDef.AbstractRuleInfo roomTypeInfo;

		public RuleInfo(Text rule, Text member, Text stage, Text roomType, RuleDef.AbstractRuleInfo ruleInfo, RuleDef.AbstractRuleInfo memberInfo, RuleDef.AbstractRuleInfo roomTypeInfo)
		{
			this.rule = rule;
			this.member = member;
			this.stage = stage;
			this.roomType = roomType;
			this.ruleInfo = ruleInfo;
			this.memberInfo = memberInfo;
			this.roomTypeInfo = roomTypeInfo;
		}

		/// <summary>
		/// Looks up the three rule-info objects; the room-type one can later be replaced by
		/// setRoomType.
		/// </summary>
		public void init()
		{
			ruleInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.GP_RULE);
			memberInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.GP_TEAM_MEMBER_COUNT);
			roomTypeInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.ROOM_TYPE);
		}

		/// <summary>
		/// Accepts only the public and private room-type rules; any other value falls back to
		/// ROOM_TYPE, so roomTypeInfo always refers to a room-type rule.
		/// </summary>
		public void setRoomType(RuleDef.RULE_TYPE rule)
		{
			switch (rule)
			{
			case RuleDef.RULE_TYPE.ROOM_TYPE:
			case RuleDef.RULE_TYPE.GP_PRIVATE_ROOM_TYPE:
				roomTypeInfo = RuleDef.getRuleInfo(rule);
				break;
			default:
				roomTypeInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.ROOM_TYPE);
				break;
			}
		}

		/// <summary>
		/// Stage text comes straight from the map's locale name and is skipped when the map ID has
		/// no info. The other three texts go through setTextFromRule, which leaves a text unchanged
		/// when its rule info is still null because init has not run.
		/// </summary>
		public void setRuleSettingText(MoveSceneParam.GPRuleParam ruleParam, MoveSceneParam.NetBattleRoomSetting netBtlRoomSetting, MapDataManager.GPMapID gpMapId)
		{
			MapDataManager instance = MapDataManager.getInstance();
			GPMapInfoDataTable.GPMapInfoData gpMapInfo = instance.getGpMapInfo(gpMapId);
			if (gpMapInfo != null && !(stage == null))
			{
				stage.text = SingletonBase<LocaleManager>.getInstance().tbl.getLocaleDataVal(gpMapInfo.mapNameLocaleKey);
			}
			setTextFromRule(rule, ruleInfo, ruleParam.ruleType);
			setTextFromRule(member, memberInfo, ruleParam.teamMemberCount);
			setTextFromRule(roomType, roomTypeInfo, netBtlRoomSetting.getRoomType());
		}

		/// <summary>
		/// Unity's == on Text treats destroyed objects as null too. For value-type data the null
		/// check always passes, so only reference-type data can be skipped by it.
		/// </summary>
		private void setTextFromRule<T>(Text text, RuleDef.AbstractRuleInfo ruleInfo, T data)
		{
			if (!(text == null) && ruleInfo != null && data != null)
			{
				text.text = ruleInfo.getDisplayStringByData(data);
			}
		}
	}

	/// <summary>
	/// Values are cast straight to RuleDef.RULE_TYPE in setAddRoomTypeSetting, so changing these
	/// numbers changes which rule is selected.
	/// </summary>
	public enum ENABLE_ACCESS_LEVEL
	{
		PUBLIC = 11,
		PRIVATE = 16
	}

	/// <summary>
	/// Members take implicit values from 0 in order, so inserting one in the middle renumbers all
	/// those after it.
	/// </summary>
	public enum INTERACTION_MSG
	{
		UTILITY_01,
		BACK_TO_MAIN_MENU,
		SELECT_CREATE_ROOM,
		SELECT_SEARCH_ROOM,
		DECIDE_RULE_SETTING,
		CANCEL_RULE_SETTING,
		DECIDE_STAGE_SELECT,
		CANCEL_STAGE_SELECT,
		DECIDE_INPUT_ROOM_NUMBER,
		CANCEL_INPUT_ROOM_NUMBER,
		DECIDE_ROOM_SEARCH_RESULTS,
		CANCEL_ROOM_SEARCH_RESULTS,
		DECIDE_ROOM_NOT_FOUND,
		DECIDE_STATION_CONNECT_SETTING_ONE_CONTROLLER,
		DECIDE_STATION_CONNECT_SETTING_MULTI_CONTROLLER,
		CANCEL_STATION_CONNECT_SETTING,
		DECIDE_EXIT_ROOM,
		DECIDE_EXIT_ROOM_MESSAGE,
		DECIDE_RETURN_TEAM_SELECT_MESSAGE,
		DECIDE_FORCIBLY_AS_SET_SIDEWAYS,
		DECIDE_UTILITY_RULE,
		SELECT_LEAGUE_GP,
		DECIDE_FREE_GP,
		CANCEL_FREE_GP,
		SELECT_QUICK_MATCH,
		CANCEL_FIND_ROOM_TOP,
		SELECT_PASSWORD_ROOM,
		SELECT_FRIEND_ROOM,
		SELECT_INVITE_FRIENDS,
		CANCEL_FREE_SOLO_PLAY,
		SELECT_ALL_PLAYER_MATCH,
		SELECT_TEAM_PLAYER_MATCH,
		DECIDE_INVITE,
		CANCEL_INVITE,
		DECIDE_INVITATION,
		CANCEL_INVITATION,
		DECIDE_MY_LIST,
		CANCEL_MY_LIST,
		DECIDE_BLACK_LIST,
		CANCEL_BLACK_LIST,
		DECIDE_BLOCK_FILTER,
		CANCEL_BLOCK_FILTER,
		DECIDE_INVITATION_DIALOG,
		CANCEL_RANDOM_MATCHING,
		DECIDE_ROOM_DISSOLUTION_MESSAGE,
		DECIDE_RETURN_CHARACTER_SELECT_MESSAGE,
		DECIDE_SEARCH_EXTEND,
		CANCEL_SEARCH_EXTEND,
		REFRESH_ROOM_SEARCH_RESULTS
	}

	/// <summary>
	/// Implemented by whatever drives the lobby flow; it receives every callback that
	/// sendInteractionMsg forwards.
	/// </summary>
	public interface IInteractionMsgReceiver
	{
		void onInteractionMsg(INTERACTION_MSG msg, IInteractionMsgParam param = null);
	}

	/// <summary>
	/// Carries the room index picked in the search results; it is set only in the constructor and
	/// is read-only afterwards.
	/// </summary>
	public class SelectedRoomInfoParam : IInteractionMsgParam
	{
		private int _selectedRoomIdx;

		public int selectedRoomIdx
		{
			get
			{
				return _selectedRoomIdx;
			}
		}

		public SelectedRoomInfoParam(int selectedRoomIdx)
		{
			_selectedRoomIdx = selectedRoomIdx;
		}
	}
}
