/*
 * Wraps the serialized dialogs used around network play and gives callers one show/close method
 * per situation. Each method first null-checks its dialog field, so a field left unassigned in the
 * inspector makes the call do nothing. Message text comes from locale ids through
 * UIUtility.getLocaleString. Several situations share one dialog instance, so the most recent open
 * call decides the text and, where it is set, the onClose callback. The nested RuleInfo caches
 * rule definitions in init and later formats rule parameters into Text labels, so initRuleInfo
 * must run before setBattleSetting.
 */
using UnityEngine;


/* 
 * 各アプリケーションの出力に実質関わる特殊な入出力装置
 * つまり、視覚的・聴覚的にプレイヤーに、
 * またプレイヤーから何かを伝えることが出来、
 * かつアプリケーションの遊びに直接関わる機構は全て UI に統一する
 * 
 * アバターの名前なども、これを持つ物が UI の責務として後で覚えるために一時保存したりしなければならないため
 * UI の責務になる
 * 
 * 当然、アプリケーションの状態遷移と完全にリンクさせて行かねばならない
 * */
public abstract partial class AbstractNetworkReadyUI : AbstractUIBase {

	/// <summary>
	/// Shared by showSearchingDialog and closeProcessing (and so closeSearchingDialog); the
	/// room-search progress message lives here.
	/// </summary>
	[SerializeField]
	NotificationDialog				_processingDialog = null;
	[SerializeField]
	NotificationDialog				_connectingDialog = null;
	[SerializeField]
	SearchRoomDialog				_searchRoomDialog = null;
	[SerializeField]
	SearchRoomResultDialog			_searchRoomResultDialog = null;
	[SerializeField]
	NotificationDialog				_confirmExitRoomDialog = null;
	/// <summary>
	/// One instance serves the connect, error and connect-error questions, so opening one replaces
	/// the text of another.
	/// </summary>
	[SerializeField]
	NotificationDialog				_confirmation = null;
	/// <summary>
	/// Shared by the miss-connection and software-update notices; each open call overwrites
	/// onClose, and closeNotification clears it.
	/// </summary>
	[SerializeField]
	NotificationDialog				_notification = null;
	/// <summary>
	/// Shared by the unable-entry, already-broken-up and limitation messages; only the first two
	/// assign onClose.
	/// </summary>
	[SerializeField]
	NotificationDialog				_unableEntryDialog = null;
	[SerializeField]
	NotificationDialog				_roomNotFoundDialog = null;
	[SerializeField]
	NotificationDialog				_errorDialog = null;
	[SerializeField]
	Dialog							_openingMessage = null;
	[SerializeField]
	NotificationDialog				_waitingMembersDialog = null;
	[SerializeField]
	NotificationDialog				_exitRoomMessage = null;
	[SerializeField]
	Dialog							_controllerDialog = null;
	/// <summary>
	/// Protected, unlike the other dialog fields, so derived classes can reach this dialog
	/// directly.
	/// </summary>
	[SerializeField]
	protected NotificationDialog	_utilityMenuDialog = null;

	/// <summary>
	/// Created with every member null; the inspector fills the Text labels, and only init fills the
	/// rule info members.
	/// </summary>
	[SerializeField]
	RuleInfo						_ruleInfo = new RuleInfo();

	/// <summary>
	/// A struct held in a field: calling init or setRuleSettingText through this._ruleInfo changes
	/// the field itself, whereas calling them on a local copy would leave the field's cached info
	/// null.
	/// </summary>
	[System.Serializable]
	struct RuleInfo
	{
		public UnityEngine.UI.Text		battleType;
		public UnityEngine.UI.Text		maxPlayer;
		public UnityEngine.UI.Text		roomType;
		public UnityEngine.UI.Text		stage;
		public UnityEngine.UI.Text		setCount;
		public UnityEngine.UI.Text		time;
		public UnityEngine.UI.Text		startPosition;
		public UnityEngine.UI.Text		revenge;
		public UnityEngine.UI.Text		pressure;
		public UnityEngine.UI.Text		skull;
		public UnityEngine.UI.Text		skill;

		/// <summary>
		/// Private and without SerializeField, so Unity does not serialize these; they stay null
		/// after loading until init runs.
		/// </summary>
		private RuleDef.AbstractRuleInfo	battleTypeInfo;
		private RuleDef.AbstractRuleInfo	maxPlayerInfo;
		private RuleDef.AbstractRuleInfo	roomTypeInfo;
		private RuleDef.AbstractRuleInfo	setCountInfo;
		private RuleDef.AbstractRuleInfo	timeInfo;
		private RuleDef.AbstractRuleInfo	startPositionInfo;
		private RuleDef.AbstractRuleInfo	revengeInfo;
		private RuleDef.AbstractRuleInfo	pressureInfo;
		private RuleDef.AbstractRuleInfo	skullInfo;
		private RuleDef.AbstractRuleInfo	skillInfo;

		/// <summary>
		/// Takes every label and info value at once; the stage label has no matching info because
		/// its text comes from the map data instead.
		/// </summary>
		public RuleInfo(UnityEngine.UI.Text battleType, UnityEngine.UI.Text maxPlayer, UnityEngine.UI.Text roomType, UnityEngine.UI.Text stage, UnityEngine.UI.Text setCount, UnityEngine.UI.Text time, UnityEngine.UI.Text startPosition, UnityEngine.UI.Text revenge, UnityEngine.UI.Text pressure, UnityEngine.UI.Text skull, UnityEngine.UI.Text skill, RuleDef.AbstractRuleInfo battleTypeInfo, RuleDef.AbstractRuleInfo maxPlayerInfo, RuleDef.AbstractRuleInfo roomTypeInfo, RuleDef.AbstractRuleInfo setCountInfo, RuleDef.AbstractRuleInfo timeInfo, RuleDef.AbstractRuleInfo startPositionInfo, RuleDef.AbstractRuleInfo revengeInfo, RuleDef.AbstractRuleInfo pressureInfo, RuleDef.AbstractRuleInfo skullInfo, RuleDef.AbstractRuleInfo skillInfo)
		{
			this.battleType = battleType;
			this.maxPlayer = maxPlayer;
			this.roomType = roomType;
			this.stage = stage;
			this.setCount = setCount;
			this.time = time;
			this.startPosition = startPosition;
			this.revenge = revenge;
			this.pressure = pressure;
			this.skull = skull;
			this.skill = skill;
			this.battleTypeInfo = battleTypeInfo;
			this.maxPlayerInfo = maxPlayerInfo;
			this.roomTypeInfo = roomTypeInfo;
			this.setCountInfo = setCountInfo;
			this.timeInfo = timeInfo;
			this.startPositionInfo = startPositionInfo;
			this.revengeInfo = revengeInfo;
			this.pressureInfo = pressureInfo;
			this.skullInfo = skullInfo;
			this.skillInfo = skillInfo;
		}

		/// <summary>
		/// Looks up one rule definition per displayed setting; the battle type label is driven by
		/// the TEAM_BATTLE rule.
		/// </summary>
		public void init()
		{
			battleTypeInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.TEAM_BATTLE);
			maxPlayerInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.PLAYER_MAX);
			roomTypeInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.ROOM_TYPE);
			setCountInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.SET_COUNT);
			timeInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.TIME);
			startPositionInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.START_POINT);
			revengeInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.REVENGE_CART);
			pressureInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.PRESSURE_BLOCK);
			skullInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.SKULL);
			skillInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.SKILL);
		}

		/// <summary>
		/// The map lookup supplies both the player cap and the stage name. If getMultiMapInfo
		/// returns null, maxPlayerNum stays 0, that 0 is still passed for display, and the stage
		/// label keeps whatever text it had before.
		/// </summary>
		public void setRuleSettingText(MoveSceneParam.RuleParam ruleParam, MoveSceneParam.NetBattleRoomSetting netBtlRoomSetting, MapDataManager.MultiMapID multiMapId)
		{
			int maxPlayerNum	= 0;
			var mapInfo			= MapDataManager.getInstance().getMultiMapInfo(multiMapId);
			if(mapInfo!=null)
			{
				maxPlayerNum = mapInfo.maxPlayer;
				if(this.stage != null)
				{
					this.stage.text = LocaleManager.getInstance().tbl.getLocaleDataVal(mapInfo.mapName);
				}
			}

			// The type argument follows each getter: bool for rule flags, int for counts and the
			// time limit, byte for the room type; getDisplayStringByData turns each value into its
			// label text.
			this.setTextFromRule<bool>(this.battleType,		this.battleTypeInfo,	ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE ) );
			this.setTextFromRule<int>(this.maxPlayer,		this.maxPlayerInfo,		maxPlayerNum );
			this.setTextFromRule<byte>(this.roomType,		this.roomTypeInfo,		netBtlRoomSetting.getRoomType() );
			this.setTextFromRule<int>(this.setCount,		this.setCountInfo,		ruleParam.getSetCount() );
			this.setTextFromRule<int>(this.time,			this.timeInfo,			ruleParam.getTimeLimit() );
			// The start position label shows the USE_DEFAULT_START_POINT flag, not a position
			// value.
			this.setTextFromRule<bool>(this.startPosition,	this.startPositionInfo,	ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_DEFAULT_START_POINT ) );
			this.setTextFromRule<bool>(this.revenge,		this.revengeInfo,		ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART ) );
			this.setTextFromRule<bool>(this.pressure,		this.pressureInfo,		ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_PRESSURE_BLOCK ) );
			this.setTextFromRule<bool>(this.skull,			this.skullInfo,			ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.SKULL_ENABLE ) );
			this.setTextFromRule<bool>(this.skill,			this.skillInfo,			ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_SKILL ) );
		}

		/// <summary>
		/// Skips quietly when the label is unassigned or init has not run. T is only ever bool, int
		/// or byte here, so the data null test never stops a call.
		/// </summary>
		private void setTextFromRule<T>(UnityEngine.UI.Text text, RuleDef.AbstractRuleInfo ruleInfo, T data)
		{
			if(text == null || ruleInfo == null || data == null)
			{
				return;
			}

			text.text = ruleInfo.getDisplayStringByData<T>(data);
		}
	}

	public NotificationDialog waitingMembersDialog { get { return this._waitingMembersDialog; } }

	/// <summary>
	/// Returns true at the first open dialog it finds, so the order of the checks does not change
	/// the result.
	/// </summary>
	public virtual bool		isOpenAnyDialog {
		get {
			if(this._processingDialog			!= null && this._processingDialog.isOpen)			return true;
			if(this._connectingDialog			!= null && this._connectingDialog.isOpen)			return true;
			if(this._searchRoomDialog			!= null && this._searchRoomDialog.isOpen)			return true;
			if(this._searchRoomResultDialog		!= null && this._searchRoomResultDialog.isOpen)		return true;
			if(this._confirmExitRoomDialog		!= null && this._confirmExitRoomDialog.isOpen)		return true;
			if(this._confirmation				!= null && this._confirmation.isOpen)				return true;
			if(this._notification				!= null && this._notification.isOpen)				return true;
			if(this._unableEntryDialog			!= null && this._unableEntryDialog.isOpen)			return true;
			if(this._errorDialog				!= null && this._errorDialog.isOpen)				return true;
			if(this._openingMessage				!= null && this._openingMessage.isOpen)				return true;
			if(this._waitingMembersDialog		!= null && this._waitingMembersDialog.isOpen)		return true;
			if(this._exitRoomMessage			!= null && this._exitRoomMessage.isOpen)			return true;
			if(this._utilityMenuDialog			!= null && this._utilityMenuDialog.isOpen)			return true;

			return false;
		}
	}

	/// <summary>
	/// Must be called before setBattleSetting; without it every label except stage is left
	/// unchanged.
	/// </summary>
	public void initRuleInfo()
	{
		this._ruleInfo.init();
	}

	/// <summary>
	/// Delegates to the struct field, so the label updates land on this instance's
	/// inspector-assigned Text components.
	/// </summary>
	public void setBattleSetting(MoveSceneParam.RuleParam ruleParam, MoveSceneParam.NetBattleRoomSetting netBtlRoomSetting, MapDataManager.MultiMapID multiMapId)
	{
		this._ruleInfo.setRuleSettingText( ruleParam, netBtlRoomSetting, multiMapId );
	}

	public void showConnectDialog()
	{
		if(this._connectingDialog == null)
		{
			return;
		}

		this._connectingDialog.open( UIUtility.getLocaleString(CONNECTING.CONNECTING_LOCALE, LocaleManager.getInstance()) );
	}

	/// <summary>
	/// Returns true when there was nothing to close (no dialog, or already closed) and false when
	/// this call just closed it. A first call on an open dialog returns false, and a second call
	/// returns true.
	/// </summary>
	public virtual bool closeConnectDialog()
	{
		if(this._connectingDialog == null)
		{
			return true;
		}

		if(this._connectingDialog.isOpen)
		{
			this._connectingDialog.close();
			return false;
		}

		return true;
	}

	public void showSearchingDialog()
	{
		if(this._processingDialog == null)
		{
			return;
		}

		this._processingDialog.open( UIUtility.getLocaleString(CONNECTING.ROOMSEARCH_LOCALE, LocaleManager.getInstance()) );
	}

	/// <summary>
	/// Goes through closeProcessing because the searching message is shown on _processingDialog.
	/// </summary>
	public virtual void closeSearchingDialog()
	{
		this.closeProcessing();
	}

	/// <summary>
	/// Opens the shared confirmation dialog with the connect question; the error confirmations
	/// below reuse this dialog, so whichever opens last
	/// sets the text.
	/// </summary>
	public void showConnectConfirmation()
	{
		if(this._confirmation == null)
		{
			return;
		}

		this._confirmation.open( UIUtility.getLocaleString(ASK.CONNECT_LOCALE, LocaleManager.getInstance()) );
	}

	public void showErrorConfirmation()
	{
		if(this._confirmation == null)
		{
			return;
		}

		this._confirmation.open( UIUtility.getLocaleString(ASK.ERROR_LOCALE, LocaleManager.getInstance()) );
	}

	public void showConnectErrorConfirmation()
	{
		if(this._confirmation == null)
		{
			return;
		}

		this._confirmation.open( UIUtility.getLocaleString(ASK.CONNECT_ERROR_LOCALE, LocaleManager.getInstance()) );
	}

	/// <summary>
	/// The caller may pass another locale id to reuse the room-not-found dialog for a different
	/// message.
	/// </summary>
	public void showNoRoomNotification(int messageLocale = MESSAGE.ROOMSEARCH_NO_ROOM)
	{
		if(this._roomNotFoundDialog == null)
		{
			return;
		}

		this._roomNotFoundDialog.open( UIUtility.getLocaleString(messageLocale, LocaleManager.getInstance()) );
	}

	public void closeNoRoomNotification()
	{
		if(this._roomNotFoundDialog == null)
		{
			return;
		}

		this._roomNotFoundDialog.close();
	}

	/// <summary>
	/// Opened with 0 instead of a locale string, unlike the text-based dialogs above.
	/// </summary>
	public virtual void showExitRoomDialog()
	{
		if(this._confirmExitRoomDialog != null)
		{
			this._confirmExitRoomDialog.open(0);
		}
	}

	/// <summary>
	/// When the user confirms the exit, the waiting-members dialog closes too.
	/// closeWaitMemberDialog also checks the exit confirmation, but by then it is already closed,
	/// so it is skipped.
	/// </summary>
	public virtual void closeExitRoomDialog(bool isExit)
	{
		if(this._confirmExitRoomDialog != null)
		{
			this._confirmExitRoomDialog.close();
		}

		if(isExit)
		{
			this.closeWaitMemberDialog();
		}
	}

	/// <summary>
	/// The isOpen guard means repeated calls do not reopen the message or reset its text.
	/// </summary>
	public virtual void showExitRoomMessage()
	{
		if(this._exitRoomMessage != null && !this._exitRoomMessage.isOpen)
		{
			this._exitRoomMessage.open( UIUtility.getLocaleString(MESSAGE.DIALOG_FORCE_EXIT_ROOM, LocaleManager.getInstance()) );
		}
	}

	public void closeExitRoomMessage()
	{
		if(this._exitRoomMessage != null && this._exitRoomMessage.isOpen)
		{
			this._exitRoomMessage.close();
		}
	}

	/// <summary>
	/// onClose is set before open. Passing null, the default, removes any callback left by an
	/// earlier notification on this shared dialog.
	/// </summary>
	public void showMissConnectionNotification(NotificationDialog.OnClose onClose = null)
	{
		if(this._notification == null)
		{
			return;
		}

		this._notification.onClose = onClose;
		this._notification.open( UIUtility.getLocaleString(63, LocaleManager.getInstance()) );
	}

	public void showNeedSoftwareUpdate(NotificationDialog.OnClose onClose = null)
	{
		if(this._notification == null)
		{
			return;
		}

		this._notification.onClose = onClose;
		this._notification.open( UIUtility.getLocaleString(318, LocaleManager.getInstance()) );
	}

	/// <summary>
	/// The digit limit has to be set before open so the keyboard dialog starts with it; it defaults
	/// to 4.
	/// </summary>
	public void showSoftwareKeyboardDialog(uint textMaxDigit = 4)
	{
		if(this._searchRoomDialog == null)
		{
			return;
		}

		this._searchRoomDialog.setTextMaxDigit( textMaxDigit );

		this._searchRoomDialog.open( 0 );
	}

	public void showUnalbeEntryDialog(NotificationDialog.OnClose onClose = null, bool isRoomMax = false)
	{
		if(this._unableEntryDialog == null)
		{
			return;
		}

		this._unableEntryDialog.onClose = onClose;
		this._unableEntryDialog.open( UIUtility.getLocaleString(MESSAGE.UNABLE_ENTRY_LOCALE, LocaleManager.getInstance()) );
	}

	public void showAlreadyBreakUpDialog(NotificationDialog.OnClose onClose = null)
	{
		if(this._unableEntryDialog == null)
		{
			return;
		}

		this._unableEntryDialog.onClose = onClose;
		this._unableEntryDialog.open( UIUtility.getLocaleString(MESSAGE.ALREADY_BREAKUP_LOCALE, LocaleManager.getInstance()) );
	}

	/// <summary>
	/// No onClose is assigned here, so a callback left by showUnalbeEntryDialog or
	/// showAlreadyBreakUpDialog stays attached.
	/// </summary>
	public void showLimitationDialog()
	{
		if(this._unableEntryDialog == null)
		{
			return;
		}
		this._unableEntryDialog.open( UIUtility.getLocaleString(MESSAGE.LIMITATION_LOCALE, LocaleManager.getInstance()) );
	}

	/// <summary>
	/// Always shows the return-to-menu error text; the caller decides what happens on close through
	/// onClose.
	/// </summary>
	public void showErrorDialog(NotificationDialog.OnClose onClose = null)
	{
		if(this._errorDialog == null)
		{
			return;
		}

		this._errorDialog.onClose = onClose;
		this._errorDialog.open(UIUtility.getLocaleString(ERROR.ERROR_RETURN_MENU, LocaleManager.getInstance()));
	}

	/// <summary>
	/// Does nothing unless the dialog is open. It does not touch any callback.
	/// </summary>
	public void closeConfirmation()
	{
		if(this._confirmation == null)
		{
			return;
		}

		if(this._confirmation.isOpen)
		{
			this._confirmation.close();
		}
	}

	/// <summary>
	/// The callback is cleared only when the dialog was open and has just been closed; a closed
	/// dialog keeps its onClose.
	/// </summary>
	public void closeNotification()
	{
		if(this._notification == null)
		{
			return;
		}

		if(this._notification.isOpen)
		{
			this._notification.close();
			this._notification.onClose = null;
		}
	}

	public void showWaitMemberDialog()
	{
		if(this._waitingMembersDialog == null)
		{
			return;
		}

		if(!this._waitingMembersDialog.isOpen)
		{
			this._waitingMembersDialog.open( 0 );
		}
	}

	/// <summary>
	/// Also closes an open exit-room confirmation, so no exit question stays on screen once the
	/// waiting dialog is gone.
	/// </summary>
	public virtual void closeWaitMemberDialog()
	{
		if(this._waitingMembersDialog != null && this._waitingMembersDialog.isOpen)
		{
			this._waitingMembersDialog.close();
		}

		if(this._confirmExitRoomDialog != null && this._confirmExitRoomDialog.isOpen)
		{
			this._confirmExitRoomDialog.close();
		}
	}

	public void closeSoftwareKeyboardDialog()
	{
		if(this._searchRoomDialog == null)
		{
			return;
		}

		if(this._searchRoomDialog.isOpen)
		{
			this._searchRoomDialog.close();
		}
	}

	/// <summary>
	/// An empty string stands for both "no dialog assigned" and whatever the dialog returns for no
	/// input.
	/// </summary>
	public string getSearchRoomNumber()
	{
		if(this._searchRoomDialog == null)
		{
			return string.Empty;
		}
		return this._searchRoomDialog.roomNumber;
	}

	public void setSearchRoomCount(int count)
	{
		if(this._searchRoomResultDialog != null)
		{
			this._searchRoomResultDialog.setRoomCount(count);
		}
	}

	/// <summary>
	/// The language enum is converted to a code string before it reaches the result dialog.
	/// friendNum defaults to 0 and roomNumber to -1.
	/// </summary>
	public void setSearchRoomInfo(int roomIndex, string hostName, LocaleManager.LANGUAGE language, int maxPlayerNum, int entryPlayerNum, int friendNum=0, int roomNumber=-1)
	{
		if(this._searchRoomResultDialog != null)
		{
			string languageCode = LocaleManager.toLanguageCode( language );
			this._searchRoomResultDialog.setRoomInfo( roomIndex, hostName, languageCode, maxPlayerNum, entryPlayerNum, friendNum, roomNumber );
		}
	}

	/// <summary>
	/// The dialog opens only when initDispRoomInfo returns true; otherwise nothing appears and the
	/// caller is not told.
	/// </summary>
	public void showSearchRoomResult()
	{
		if(this._searchRoomResultDialog == null)
		{
			return;
		}

		if( this._searchRoomResultDialog.initDispRoomInfo() )
		{
			this._searchRoomResultDialog.open( 0 );
		}
	}

	public void closeSearchRoomResult()
	{
		if(this._searchRoomResultDialog == null)
		{
			return;
		}
		this._searchRoomResultDialog.close();
	}

	/// <summary>
	/// The int from getRoomIndex is cast unchecked to uint, so -1 would become 4294967295. A
	/// missing dialog yields 0, which looks the same as a real index 0.
	/// </summary>
	public uint getSearchRoomIndex(int buttonIndex)
	{
		if(this._searchRoomResultDialog == null)
		{
			return 0;
		}
		return (uint)this._searchRoomResultDialog.getRoomIndex(buttonIndex);
	}

	/// <summary>
	/// With no result dialog, every room reads as not full.
	/// </summary>
	public bool isFullSelectedRoom(int roomIndex)
	{
		if(this._searchRoomResultDialog == null)
		{
			return false;
		}
		return this._searchRoomResultDialog.isFullRoom(roomIndex);
	}

	public void showOpeningMessage()
	{
		if( this._openingMessage == null )
		{
			return;
		}

		this._openingMessage.open( 0 );
	}

	public void closeOpeningMessage()
	{
		if( this._openingMessage == null )
		{
			return;
		}

		this._openingMessage.close();
	}

	public void openControllerDialog()
	{
		if(this._controllerDialog == null)
		{
			return;
		}

		this._controllerDialog.open( 0 );
	}

	/// <summary>
	/// isOpenIdle is read from the controller dialog; a missing dialog reads as not idle-open.
	/// </summary>
	public bool isOpenIdleControllerDialog()
	{
		if(this._controllerDialog == null)
		{
			return false;
		}

		return this._controllerDialog.isOpenIdle;
	}

	public void closeControllerDialog()
	{
		if(this._controllerDialog == null)
		{
			return;
		}

		this._controllerDialog.close();
	}

	public void showUtilityMenuDialog()
	{
		if( this._utilityMenuDialog == null )
		{
			return;
		}

		this._utilityMenuDialog.open( 0 );
	}

	public void closeUtilityMenuDialog()
	{
		if( this._utilityMenuDialog == null )
		{
			return;
		}

		this._utilityMenuDialog.close();
	}


//------------------------------------------------------------------------------
protected void closeProcessing()
	{
		if(this._processingDialog == null)
		{
			return;
		}

		this._processingDialog.close();
	}



//------------------------------------------------------------------------------
private struct CONNECTING
	{
		public const int CONNECTING_LOCALE = 62;
		public const int ROOMSEARCH_LOCALE = 191;
	}

	private struct ERROR
	{
		public const int ERROR_RETURN_MENU = 119;
	}

	private struct ASK
	{
		public const int CONNECT_LOCALE = 61;
		public const int ERROR_LOCALE	= 66;

		public const int CONNECT_ERROR_LOCALE	= 108;
	}

	private struct MESSAGE
	{
		public const int ROOMSEARCH_NO_ROOM = 196;

		public const int DIALOG_FORCE_EXIT_ROOM = 200;

		public const int UNABLE_ENTRY_LOCALE    = 198;

		public const int ALREADY_BREAKUP_LOCALE = 199;

		public const int LIMITATION_LOCALE		= 201;
	}
}
