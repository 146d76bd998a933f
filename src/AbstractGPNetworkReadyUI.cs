/*
 * Abstract base for the pre-battle network lobby screen. It holds Inspector references to the
 * lobby's dialogs and to its step panels (top, controller count, rules, map, team, emblem,
 * character, room number and utility buttons), and wraps each in show, hide or set calls that do
 * nothing when the reference is unassigned. A subclass implements the abstract button callbacks
 * and drives the flow; init must run once parent and children exist, and it initializes the panels
 * before calling the subclass's initRuleInfo. Showing a main panel stores that panel's height and
 * restarts a short timer, which Update uses to tween a gray backdrop to that height. Player, team
 * and emblem state from local controllers and from the network is pushed into the selection
 * panels, and getFixState reads confirmed state back out.
 */
using UnityEngine;


public abstract partial class AbstractGPNetworkReadyUI :
	AbstractUIBase,
	GPUtilityButtonPanel.IInputUtility,
	GPSearchRoomResultDialog.ISearchRoomResultListener
{
	protected const int INVALID_CHARACTER_INDEX = -1;
	/// <summary>
	/// Marks a display slot with no player; connectStationPlayerToTeamSelect skips entries equal to
	/// it, and it is the default room number in setSearchRoomInfo.
	/// </summary>
	protected const int INVALID_DISP_INDEX		= -1;
	
	/// <summary>
	/// Length in seconds of the gray backdrop tween. Each panel show sets _elapsedTime to this
	/// value, and Update counts it down to zero.
	/// </summary>
	protected const float CHANGE_TIME = 0.2f;

	/// <summary>
	/// Hashed once so that the battle settings toggle, set and query methods all address the same
	/// Animator bool without a string lookup on each call.
	/// </summary>
	protected static readonly int BATTLESETTING_ANIMATOR_FLAG = Animator.StringToHash("IsActive");
	
	/// <summary>
	/// The nested structs only group integer locale keys, which are passed to
	/// UIUtility.getLocaleString to fetch dialog text.
	/// </summary>
	private struct ERROR
	{
		public const int ERROR_RETURN_MENU = 227;
	}

	private struct CONNECTING
	{
		public const int CONNECTING_LOCALE = 62;
		public const int ROOMSEARCH_LOCALE = 191;
	}

	private struct MESSAGE
	{
		public const int ROOMSEARCH_NO_ROOM       = 196;
		public const int DIALOG_FORCE_EXIT_ROOM   = 200;
		public const int UNABLE_ENTRY_LOCALE      = 198;
	    public const int ALREADY_BREAKUP_LOCALE   = 199;
		public const int LIMITATION_LOCALE        = 201;
		
		public const int RETURN_TEAM_SELECT       = 226;
    }

	/** キャラクターIDからキャラインデックスを取得する */
	public interface IGetCharacterIndex
	{
		/// <summary>
		/// Maps a character ID to the index the character panel uses for its resources; the
		/// implementation is supplied through init.
		/// </summary>
		int getCharacterIndex( CharacterDataManager.CharacterID characterID );
	}

	/// <summary>
	/// Every serialized reference below may be left unassigned in the Inspector. Methods that use
	/// one check it for null first and skip the work when it is missing.
	/// </summary>
	[ SerializeField ]
	private NotificationDialog		_processingDialog			= null;		//!< 処理中
	[ SerializeField ]
	private NotificationDialog		_connectingDialog			= null;		//!< 接続中
	[ SerializeField ]
	private SearchRoomDialog		_searchRoomDialog			= null;		//!< ルーム検索ダイアログ
	[ SerializeField ]
	private GPSearchRoomResultDialog	_searchRoomResultDialog		= null;	//!< ルーム検索結果
	[ SerializeField ]
	private NotificationDialog		_confirmExitRoomDialog		= null;		//!< 解散確認
	[ SerializeField ]
	private NotificationDialog		_notification				= null;		//!< 通知系
	[ SerializeField ]
	private NotificationDialog		_unableEntryDialog			= null;		//!< 参加不可
	[ SerializeField ]
	private NotificationDialog		_roomNotFoundDialog			= null;		//!< ルームが見つかりませんでした
	[ SerializeField ]
	private NotificationDialog		_errorDialog				= null;		//!< エラー
	[ SerializeField ]
	private NotificationDialog		_waitingMembersDialog		= null;		//!< 集合場所メンバー待ち
	[ SerializeField ]
	private NotificationDialog		_exitRoomMessage			= null;		//!< ルームから抜ける場合のメッセージ
	[ SerializeField ]
	private Dialog					_controllerDialog			= null;		//!< コントローラー接続確認
	[ SerializeField ]
	private NotificationDialog		_returnTeamSelectMessage	= null;		//!< チーム選択に戻ると不正になるめっせーじ
	[ SerializeField ]
	private NotificationDialog		_forciblyAsSetSidewaysDialog= null;		// わきわき横にセット
	/// <summary>
	/// Reached through the UtilityMenuMyDialog property, so that subclasses and isOpenAnyDialog
	/// read it the same way.
	/// </summary>
	[SerializeField]
	private NotificationDialog		_utilityMenuDialog = null;	// ゲーム開始前ユーティリティメニュー
	//
	[ SerializeField ]
	private	PanelButtonSelector			_topPanel					= null;		//!< 初期パネル
	[ SerializeField ]
	private GPStationConnectSettingPanel _stationConnectPanel		= null;		//!< 「コントローラ２台でプレイしますか」
	[ SerializeField ]
	protected GPOfflineRulePanel					_rulePanel					= null;		//!< ルール設定
	[ SerializeField ]
	private GPMapSelectPanel			_mapPanel					= null;		//!< ステージ選択
	[ SerializeField ]
	private GPNetworkTeamSelectPanel	_teamPanel					= null;		//!< チーム選択
	[ SerializeField ]
	private GPNetworkEmblemSelectPanel _emblemPanel					= null;		//!< エンブレム選択
	[ SerializeField ]
	private GPNetworkCharacterSelectPanel	_characterPanel				= null;		//!< キャラクター選択
	[ SerializeField ]
	private	PanelButtonSelector			_roomNumberPanel			= null;		//!< ルーム番号パネル
	[ SerializeField ]
	private GPUtilityButtonPanel			_forciblyAsSetSidewaysPanel	= null;		//!< わきわき横セットパネル
	[ SerializeField ]
	private GPUtilityButtonPanel			_ruleUtililePanel			= null;		//!< ルールユーティリティパネル
	[ SerializeField ]
	private GPUtilityButtonPanel			_utileButtonPanel			= null;		//!< ユーティリティボタンパネル

	//
	[ SerializeField ]
	private UnityEngine.UI.Text			_roomNumberText				= null;		//!< ルーム番号Text
	[ SerializeField ]
	private LocaleString			_caption					= null;		//!< 背景画像のキャプション（右上のやつ）

	//
	[ SerializeField ]
	private Animator			_battleSettingPanelAnimator	= null;		//!< バトル設定全体リスト
	[ SerializeField ]
	private Animator			_gotoBattleObj				= null;		//!< 戦いに行くアニメショーン
	[ SerializeField ]
	private GameObject			_nextArrow					= null;		//!< ▽ウインドウ出すやつ
	[ SerializeField ]
	private Animator			_nextArrowAnimator			= null;		//!< ▽ウインドウ出すやつ
	
	[ SerializeField ]
	private RectTransform		_baseGrayTransform			= null;		//!< グレイ背景表示用
	
	//
	protected	float			_targetHeight				= 0.0f;	
	/// <summary>
	/// Time left in the backdrop tween. Zero or less means no tween is running, and Update returns
	/// at once.
	/// </summary>
	protected	float			_elapsedTime				= 0.0f;
	
	/// <summary>
	/// Set by init; while it is null, getCharacterIndex returns 255.
	/// </summary>
	private IGetCharacterIndex		_getCharanterIndex			= null;
	/// <summary>
	/// One flag shared by team, emblem and character selection; getFixState reports it for
	/// whichever of those panels it reads.
	/// </summary>
	private bool					_isGoNext					= false;		//!< 汎用的射つ?フラグ(チーム選択、エンブレム選択、キャラ選択で共通にしています)

	//
	[SerializeField]
	private NotificationDialog		_xboxUtilityMenuDialog = null;	// ゲーム開始前ユーティリティメニュー
	[SerializeField]
	private ConfirmGamertagDiralog _confirmGamertagDialog = null;	// ゲーマータグ表示確認
	protected UnityEngine.UI.Button _uTilityRuleButton = null;	// ルール設定に移るボタン
	protected UnityEngine.UI.Button _uTilityConfirmButton = null;	// ゲーマータグ確認のボタン
	protected GameObject _uTilityMask = null;							// ユーティリティとゲーマータグ確認を開くやつの背景（ゲーマータグ確認はUIのTag Y座標を変動させるので使っていない）

	//
	[ SerializeField ]
	private Dialog				_userPolicyDialog			= null;		//!< 権利書き
	
	/** アクセサ */
	public GPNetworkCharacterSelectPanel	characterSelectPanel	{ get{ return _characterPanel;		} }
	public GPNetworkTeamSelectPanel			teamSelectPanel			{ get{ return _teamPanel;			} }
	public GPNetworkEmblemSelectPanel		emblemSelectPanel		{ get{ return _emblemPanel;			} }
	public NotificationDialog				waitingMembersDialog	{ get{ return _waitingMembersDialog;} }

    /// <summary>
    /// A single instance is reused. setPlayerLeagueNameToCharacterSelect sets its league key before
    /// each replace, so the key from the last call stays on it.
    /// </summary>
    private LocaleUtility.LeagueNameReplaceProc _leagueNameReplaceProc = new LocaleUtility.LeagueNameReplaceProc(string.Empty);	

    /// <summary>
    /// ORs the open state of each listed dialog, and an unassigned dialog counts as closed. The
    /// controller dialog and the gamertag confirm dialog are not in the list. onInputUtility01 and
    /// onSelectConfirmGamertag ignore input while this is true, and subclasses may override it to
    /// add more dialogs.
    /// </summary>
    public virtual bool isOpenAnyDialog {
		get {
			return 
					// バックグラウンド通信のやつ
					(_processingDialog != null && _processingDialog.isOpen) ||
					// サーバに接続中
					(_connectingDialog != null && _connectingDialog.isOpen) ||
					// ルーム番号を入力する
					(_searchRoomDialog != null && _searchRoomDialog.isOpen) ||
					// ルーム検索結果
					(_searchRoomResultDialog != null && _searchRoomResultDialog.isOpen) ||
					// 集合場所から抜けるぞ確認ダイアログ
					(_confirmExitRoomDialog != null && _confirmExitRoomDialog.isOpen) ||
					// 一般的なエラー通知
					(_notification != null && _notification.isOpen) ||
					// 途中参加に失敗した、解散しているなど
					(_unableEntryDialog != null && _unableEntryDialog.isOpen) ||
					// エラー
					(_errorDialog != null && _errorDialog.isOpen) ||
					// マルチコントローラープレイ中に、メンバー待ち状態を表示したい時用
					(_waitingMembersDialog != null && _waitingMembersDialog.isOpen) ||
					// 集合場所を抜けるメッセージ表示
					(_exitRoomMessage != null && _exitRoomMessage.isOpen) ||
					// チーム選択に戻るとホストから抜ける
					(_returnTeamSelectMessage != null && _returnTeamSelectMessage.isOpen) ||
					// わきわき横にセット
					(_forciblyAsSetSidewaysDialog != null && _forciblyAsSetSidewaysDialog.isOpen) ||
					// ユーザーポリシーダイアログか
					(_userPolicyDialog != null && _userPolicyDialog.isOpen) ||
					//　ルーム見つからずダイアログが開いているか
					(_roomNotFoundDialog != null && _roomNotFoundDialog.isOpen) ||
					// ユーティリティーメニュー
					(UtilityMenuMyDialog != null && UtilityMenuMyDialog.isOpen)
				;
		}
	}
	protected NotificationDialog UtilityMenuMyDialog {
		get { return _utilityMenuDialog; }
	}


	/** 初期化処理: 親子そろったタイミングで */
	public void init( IGetCharacterIndex getCharacterIndex, IIconSpriteController spriteController, IHandle uiCommonHdl )
	{
		_getCharanterIndex = getCharacterIndex;
		
		// commonInit ends by calling the abstract initRuleInfo, so the subclass must be able to
		// answer that call by the time init runs.
		commonInit( spriteController, uiCommonHdl );
		// The lobby starts with the battle settings list hidden.
		setBattleSettingPanelDisplay(false);
	}
	
	/** この場の設定ルールを教えて貰う */
	public abstract void initRuleInfo();

	/** ボタン入力などのコールバック */
	public abstract void onUtility01();
	public abstract void onBackToMainMenu();
	public abstract void onSelectCreateRoom();
	public abstract void onSelectSearchRoom();
	public abstract void onSubmitRuleSetting();
	public abstract void onCancelRuleSetting();
	public abstract void onSubmitStageSelect();
	public abstract void onCancelStageSelect();
	public abstract void onDecideRoomNotFound();
	public abstract void onDecideInputRoomNumber();
	public abstract void onCancelInputRoomNumber();
	public abstract void onDecideStationConnectSettingOneController();
	public abstract void onDecideStationConnectSettingMultiController();
	public abstract void onCancelStationConnectSetting();
	public abstract void onDecideRoomSearchResults( int roomIndex );
	public abstract void onCancelRoomSearchResults();
	public abstract void onDecideExitRoom();
	public abstract void onDecideExitRoomMessage();
	public abstract void onDecideReturnTeamSelectMessage();
	public abstract void onDecideForciblyAsSetSideways();
	public abstract void onDeicdeUtilityRule();
	
	//
	public void showConnectDialog()
	{
		if( _connectingDialog == null )
		{
			return;
		}
		
		_connectingDialog.open(UIUtility.getLocaleString(CONNECTING.CONNECTING_LOCALE, SingletonBase<LocaleManager>.getInstance()));
	}
	
	/// <summary>
	/// Returns false only when it actually closed an open dialog. It returns true when there is no
	/// dialog or the dialog was already closed, so a caller can tell whether a close happened.
	/// </summary>
	public virtual bool closeConnectDialog()
	{
		if( _connectingDialog == null )
		{
			return true;
		}
		
		if( _connectingDialog.isOpen )
		{
			_connectingDialog.close();
			return false;
		}
		
		return true;
	}
	
	public void showSearchingDialog()
	{
		if( _processingDialog == null )
		{
			return;
		}
		
		// The processing dialog also serves as the room-search progress dialog;
		// closeSearchingDialog closes it through closeProcessing.
		_processingDialog.open(UIUtility.getLocaleString(CONNECTING.ROOMSEARCH_LOCALE, SingletonBase<LocaleManager>.getInstance()));
	}
	
	public virtual void closeSearchingDialog()
	{
		closeProcessing();
	}
	
	/// <summary>
	/// Callers may pass a different locale key to reuse the not-found dialog for another message;
	/// the default is the no-room text.
	/// </summary>
	public void showNoRoomNotification( int messageLocale = MESSAGE.ROOMSEARCH_NO_ROOM )
	{
		if( _roomNotFoundDialog == null )
		{
			return;
		}
		
		_roomNotFoundDialog.open(UIUtility.getLocaleString(messageLocale, SingletonBase<LocaleManager>.getInstance()));	
	}
	
	public void closeNoRoomNotification()
	{
		if( _roomNotFoundDialog == null )
		{
			return;
		}
		
		_roomNotFoundDialog.close();
	}
	
	public virtual void showExitRoomDialog()
	{
		if( _confirmExitRoomDialog != null )
		{
			// 裏子部屋解散確認のダイアログ
			_confirmExitRoomDialog.open(0);
		}
	}
	
	public virtual void closeExitRoomDialog( bool isExit )
	{
		if( _confirmExitRoomDialog != null )
		{
			_confirmExitRoomDialog.close();
		}
		
		// On an exit, the member-wait dialog is closed too. closeWaitMemberDialog also closes the
		// confirm dialog again, but only when it is still open.
		if (isExit)
		{
			closeWaitMemberDialog();
		}
	}

	/** ルームから抜ける場合 */
	public virtual void showExitRoomMessage()
	{
		// The isOpen check stops a repeat call from reopening the dialog while it is already
		// shown.
		if( _exitRoomMessage != null && ! _exitRoomMessage.isOpen )
		{
			_exitRoomMessage.open(UIUtility.getLocaleString(MESSAGE.DIALOG_FORCE_EXIT_ROOM, SingletonBase<LocaleManager>.getInstance()));	
		}
	}
	
	public void closeExitRoomMessage()
	{
		if( _exitRoomMessage != null && _exitRoomMessage.isOpen )
		{
			_exitRoomMessage.close();
		}
	}
	
	public virtual void showReturnTeamSelectMessage()
	{
		if( _returnTeamSelectMessage != null && ! _returnTeamSelectMessage.isOpen )
		{
			_returnTeamSelectMessage.open(UIUtility.getLocaleString(MESSAGE.RETURN_TEAM_SELECT, SingletonBase<LocaleManager>.getInstance()));	
		}
	}
	
	public void closeReturnTeamSelectMessage()
	{
		if( _returnTeamSelectMessage != null && _returnTeamSelectMessage.isOpen )
		{
			_returnTeamSelectMessage.close();
		}
	}

	public void showMissConnectionNotification( NotificationDialog.OnClose onClose = null )
	{
		if( _notification == null )
		{
			return;
		}
		
		// The shared notification dialog gets the caller's callback on each open, replacing any
		// earlier one; this method and showNeedSoftwareUpdate differ only in the locale key they
		// display.
		_notification.onClose = onClose;
		_notification.open(UIUtility.getLocaleString(63, SingletonBase<LocaleManager>.getInstance()));			
	}

	public void showNeedSoftwareUpdate(NotificationDialog.OnClose onClose = null)
	{
		if (_notification == null)
		{
			return;
		}

		_notification.onClose = onClose;
		_notification.open(UIUtility.getLocaleString(318, SingletonBase<LocaleManager>.getInstance()));
	}
	
	public void showSoftwareKeyboardDialog(uint textMaxDigit)
	{
		if( _searchRoomDialog == null )
		{
			return;
		}

		// The digit limit is set before open, so the limit is already in place when the input
		// dialog appears.
		_searchRoomDialog.setTextMaxDigit(textMaxDigit);
		_searchRoomDialog.open(0);
	}
	
	public void showUnalbeEntryDialog(NotificationDialog.OnClose onClose = null, bool isRoomMax = false)
	{
		if( _unableEntryDialog == null )
		{
			return;
		}
		
		_unableEntryDialog.onClose = onClose;
		// The unable-entry dialog is shared by three messages. showLimitationDialog does not set
		// onClose, so that dialog keeps whatever callback was assigned last.
		_unableEntryDialog.open(UIUtility.getLocaleString(MESSAGE.UNABLE_ENTRY_LOCALE, SingletonBase<LocaleManager>.getInstance()));	
	}

    public void showAlreadyBreakUpDialog(NotificationDialog.OnClose onClose = null)
    {
        if (_unableEntryDialog == null)
        {
            return;
        }

        _unableEntryDialog.onClose = onClose;
        _unableEntryDialog.open(UIUtility.getLocaleString(MESSAGE.ALREADY_BREAKUP_LOCALE, SingletonBase<LocaleManager>.getInstance()));
    }

    public void showLimitationDialog()
	{
		if( _unableEntryDialog == null )
		{
			return;
		}
		
		_unableEntryDialog.open(UIUtility.getLocaleString(MESSAGE.LIMITATION_LOCALE, SingletonBase<LocaleManager>.getInstance()));	
	}
	
	public void showErrorDialog(NotificationDialog.OnClose onClose = null)
	{
		if( _errorDialog == null )
		{
			return;
		}
		
		_errorDialog.onClose = onClose;
		_errorDialog.open(UIUtility.getLocaleString(ERROR.ERROR_RETURN_MENU, SingletonBase<LocaleManager>.getInstance()));	
	}
	
	public void closeNotification()
	{
		if( _notification == null )
		{
			return;
		}
		
		if( _notification.isOpen )
		{
			_notification.close();

			// 閉じた時にコールバックで何か処理して貰うのでNullを代入しておく
			_notification.onClose = null;
		}
	}

	// わきわき横にセットダイアログ開く
	public void openForciblyAsSetSidewaysDialog()
	{
		if (_forciblyAsSetSidewaysDialog == null)
		{
			return;
		}
	}

	// わきわき横にセットダイアログ閉じる
	public void closeForciblyAsSetSidewaysDialog()
	{
		if (_forciblyAsSetSidewaysDialog == null || !_forciblyAsSetSidewaysDialog.isOpen)
		{
			return;
		}
	}

	public void showUtilityMenuDialog()
	{
		// Opening the utility menu is left entirely to the subclass; this class only closes
		// _utilityMenuDialog, in closeUtilityMenuDialog.
		onDeicdeUtilityRule();
	}

	public void closeUtilityMenuDialog()
	{
		if (UtilityMenuMyDialog == null)
		{
			return;
		}
		UtilityMenuMyDialog.close();
	}

	public void showWaitMemberDialog()
	{
		if( _waitingMembersDialog == null )
		{
			return;
		}
		
		if( ! _waitingMembersDialog.isOpen )
		{
			_waitingMembersDialog.open(0);
		}
	}
	
	public virtual void closeWaitMemberDialog()
	{
		// Closes both the member-wait dialog and the exit confirmation, each only if it is
		// assigned and open.
		if( _waitingMembersDialog != null && _waitingMembersDialog.isOpen )
		{
			_waitingMembersDialog.close();
		}
		
		if( _confirmExitRoomDialog != null && _confirmExitRoomDialog.isOpen )
		{
			_confirmExitRoomDialog.close();
		}	
	}
	
	public void closeSoftwareKeyboardDialog()
	{
		if( _searchRoomDialog == null )
		{
			return;
		}
		
		if( _searchRoomDialog.isOpen )
		{
			_searchRoomDialog.close();
		}
	}
	
	public string getSearchRoomNumber()
	{
		if( _searchRoomDialog == null )
		{
			// With no input dialog, the room number read back is an empty string.
			return string.Empty;
		}
		
		return _searchRoomDialog.roomNumber;
	}

	/** 見つけた個数 */
	public void setSearchRoomCount( int count )
	{
		// Part of the search result flow: set the count, fill each room with setSearchRoomInfo,
		// then call showSearchRoomResult.
		if( _searchRoomResultDialog != null )
		{
			_searchRoomResultDialog.setRoomCount(count);
		}
	}
	
	/** 見つけた中から、反映 */
	public void setSearchRoomInfo( int roomIndex, string hostName, LocaleManager.LANGUAGE language, int maxPlayerNum, int entryPlayerNum, int friendNum = 0, int roomNumber = INVALID_DISP_INDEX  )
	{
		if( _searchRoomResultDialog != null )
		{
			// The language enum is turned into a code string, which is the form the result dialog
			// takes.
			string lang = LocaleManager.toLanguageCode(language);
			_searchRoomResultDialog.setRoomInfo(roomIndex, hostName, lang, maxPlayerNum, entryPlayerNum, friendNum, roomNumber);
		}
	}
	
	/** 見つかったカウントだけ反映 */
	public void showSearchRoomResult()
	{
		if( _searchRoomDialog == null )
		{
			return;
		}

		// The result dialog opens only when initDispRoomInfo returns true.
		if( _searchRoomResultDialog.initDispRoomInfo() )
		{
			_searchRoomResultDialog.open(0);
		}
	}
	
	public void closeSearchRoomResult()
	{
		if( _searchRoomDialog == null )
		{
			return;
		}
		
		_searchRoomResultDialog.close();
	}
	
	public void openControllerDialog()
	{
		if( _controllerDialog == null )
		{
			return;
		}
		
		_controllerDialog.open(0);	
	}
	
	public bool isOpenIdleControllerDialog()
	{
		if( _controllerDialog == null )
		{
			return false;
		}
		
		// Reports the controller dialog's idle-open state; with no dialog assigned it reports
		// false.
		return _controllerDialog.isOpenIdle;
	}
	
	public void closeControllerDialog()
	{
		if( _controllerDialog == null )
		{
			return;
		}
		
		_controllerDialog.close();	
	}
	
	public void setGoNext( bool isGoNext )
	{
		_isGoNext = isGoNext;
	}
	
	public bool getGoNext()
	{
		return _isGoNext;
	}
	
	//
	public void onInputUtility01()
	{
		// Utility button presses are dropped while any dialog in isOpenAnyDialog is open.
		if( isOpenAnyDialog )
		{
			return;
		}
		
		onUtility01();
	}
	
	/** そんなに良いやり方ではないんですが、Ready、戦いに行くの外部ボタンを押したときにの為 */
	public void setCharacterSelectAllFixState()
	{
		if( _characterPanel != null )
		{
			// Lets a Ready or go-to-battle press from outside the character panel put every slot
			// into the fixed state.
			_characterPanel.setAllFix();
		}
	}
	
	public void goToBattle()
	{
		if( _characterPanel != null )
		{
			_characterPanel.setGotoBattle();
		}
	}
	
	/** キャラクターIDから選択中のキャラインデックスを返す */
	public int getCharacterIndex( CharacterDataManager.CharacterID characterID)
	{
		if (_getCharanterIndex == null)
		{
			// 255 is the fallback index when no provider was given. setOtherPlayerDisplayInfo
			// passes it on to changeCharacterResource unchanged.
			return 255;
		}
		
		return _getCharanterIndex.getCharacterIndex(characterID);
	}
	
	//
	public void showTopPanel()
	{
		// All transient dialogs are closed before the top panel is shown, so returning to the top
		// screen clears whatever step the lobby was in.
		closeNotification();
		closeProcessing();
		closeConnectDialog();
		closeWaitMemberDialog();
		closeExitRoomMessage();
		closeSearchRoomResult();
		closeReturnTeamSelectMessage();
	
		//
		setActiveGotoBattleText(false);
		setBattleSettingPanelDisplay(false);
		
		//
		if( _topPanel != null )
		{
			_topPanel.show(null);
			// Target height and timer are set together. Update then tweens the backdrop from its
			// current height to this panel's height over CHANGE_TIME.
			_targetHeight = _topPanel.height;
            _elapsedTime = CHANGE_TIME;
		}
	}

	public void hideTopPanel()
	{
		if( _topPanel == null )
		{
			return;
		}
		
		_topPanel.close();
	}

	public void showStationConnectPanel()
	{
		if( _stationConnectPanel == null )
		{
			return;
		}
		
		_stationConnectPanel.show(null);
		// Same tween restart as the other panel shows; every show of a main panel follows this
		// pattern.
		_targetHeight = _stationConnectPanel.height;
        _elapsedTime = CHANGE_TIME;
	}

	public void hideStationConnectPanel()
	{
		if( _stationConnectPanel == null )
		{
			return;
		}

		_stationConnectPanel.close();
	}

	public void showRuleSetting( bool isSettingRoom = false )
	{
		if( _rulePanel == null )
		{
			return;
		}
		
		// When entering from room setup, the rule panel is re-initialized and the battle settings
		// list is hidden; otherwise the rule panel keeps its current values.
		if( isSettingRoom )
		{
			_rulePanel.init();
			setBattleSettingPanelDisplay(false);
		}
		_rulePanel.show(null, isSettingRoom);
		_targetHeight = _rulePanel.height;
        _elapsedTime = CHANGE_TIME;
	}

	public void hideRuleSetting()
	{
		if( _rulePanel == null )
		{
			return;
		}

		_rulePanel.close();
	}

	public void showMapPanel()
	{
		if( _mapPanel != null )
		{
			_mapPanel.show(null);
			_targetHeight = _mapPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
		
		// The plain next arrow is shown even when no map panel is assigned.
		showNormalNextArrow();
	}

	public void hideMapPanel()
	{
		if( _mapPanel == null )
		{
			return;
		}

		_mapPanel.close();
	}

	public void showTeamPanel()
	{
		if( _teamPanel != null )
		{
			_teamPanel.show(null);
			_targetHeight = _teamPanel.height;
            _elapsedTime = CHANGE_TIME;
		}
	}
	
	public void resetTeamPanel()
	{
		if( _teamPanel == null )
		{
			return;
		}
		
		// Clears the team panel's selections; the emblem and character reset methods do the same
		// for their panels.
		_teamPanel.reset();
	}

	public void hideTeamPanel()
	{
		if( _teamPanel == null )
		{
			return;
		}

		_teamPanel.close();
	}

	public virtual void showEmblemPanel()
	{
		if( _emblemPanel != null )
		{
			_emblemPanel.show(null);
			_targetHeight = _emblemPanel.height;
            _elapsedTime = CHANGE_TIME;
		}
	}
	
	public void resetEmblemPanel()
	{
		if( _emblemPanel != null )
		{
			_emblemPanel.reset();
		}
	}

	public void hideEmblemPanel()
	{
		if( _emblemPanel == null )
		{
			return;
		}

		_emblemPanel.close();
	}

	public virtual void showCharacterPanel() 
	{
		if( _characterPanel != null )
		{
			_characterPanel.show(null);
			_targetHeight = _characterPanel.height;
            _elapsedTime = CHANGE_TIME;
		}
	}
	
	public void resetCharacterPanel()
	{
		if( _characterPanel != null )
		{
			_characterPanel.reset();
		}
	}
	
	public void hideCharacterPanel()
	{
		if( _characterPanel == null )
		{
			return;
		}

		_characterPanel.close();
	}
	
	//
	public void showRoomNumberPanel(string roomNumber)
	{
		// イベントシステムから、セレクトパネルを共通で使いまわしの為表示の仕方を変えます
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		// The selection is saved before the panel changes and restored afterward, so showing or
		// hiding this shared panel does not move input focus. The utility panel methods below use
		// the same save and restore.
		UnityEngine.GameObject currentObject = eventSystem.currentSelectedGameObject;
		
		if( _roomNumberText != null )
		{
			_roomNumberText.text = roomNumber;
		}
		
		if( _roomNumberPanel != null ) 
		{
			// The text is set before the panel is shown, so the new number is visible as soon as
			// the panel opens.
			_roomNumberPanel.show(null);
		}
		
		// 戻す
		eventSystem.SetSelectedGameObject(currentObject);		
	}

	public void hideRoomNumberPanel()
	{
		// イベントシステムから、セレクトパネルを共通で使いまわしの為表示の仕方を変えます
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UnityEngine.GameObject currentObject = eventSystem.currentSelectedGameObject;
		
		if( _roomNumberPanel != null ) 
		{
			_roomNumberPanel.close();
		}

		// 戻す
		eventSystem.SetSelectedGameObject(currentObject);			
	}
	
	public void showCaption()
	{
		if( _caption != null && _caption.textComponent != null )
		{
			// Only the text component's enabled flag is changed; the string itself is blanked once
			// in commonInit.
			_caption.textComponent.enabled = true;
		}
	}
	
	public void hideCaption()
	{
		if( _caption != null && _caption.textComponent != null )
		{
			_caption.textComponent.enabled = false;
		}	
	}
	
	//
	public void showForciblyAsSetSidewaysPanel()
	{
		// xboxで使わないことになったため。。
	}

	public void hideForciblyAsSetSidewaysPanel()
	{
		// イベントシステムから、セレクトパネルを共通で使いまわしの為表示の仕方を変えます
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UnityEngine.GameObject currentObject = eventSystem.currentSelectedGameObject;
		
		if( _forciblyAsSetSidewaysPanel != null ) 
		{
			_forciblyAsSetSidewaysPanel.close();
		}

		// 戻す
		eventSystem.SetSelectedGameObject(currentObject);			
	}	
	
	public void showRuleUtililePanel()
	{
		// イベントシステムから、セレクトパネルを共通で使いまわしの為表示の仕方を変えます
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UnityEngine.GameObject currentObject = eventSystem.currentSelectedGameObject;
		
		if( _ruleUtililePanel != null ) 
		{
			_ruleUtililePanel.show(null);
		}
		
		// 戻す
		eventSystem.SetSelectedGameObject(currentObject);			
	}

	public void hideRuleUtililePanel()
	{
		// イベントシステムから、セレクトパネルを共通で使いまわしの為表示の仕方を変えます
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UnityEngine.GameObject currentObject = eventSystem.currentSelectedGameObject;
		
		if( _ruleUtililePanel != null ) 
		{
			_ruleUtililePanel.close();
		}

		// 戻す
		eventSystem.SetSelectedGameObject(currentObject);			
	}
	
	public virtual void showUtileButtonPanel()
	{
		// イベントシステムから、セレクトパネルを共通で使いまわしの為表示の仕方を変えます
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UnityEngine.GameObject currentObject = eventSystem.currentSelectedGameObject;
		
		if( _utileButtonPanel != null ) 
		{
			_utileButtonPanel.show(null);
		}
		
		// 戻す
		eventSystem.SetSelectedGameObject(currentObject);		
	}
	
	public void hideUtileButtonPanel()
	{
		// イベントシステムから、セレクトパネルを共通で使いまわしの為表示の仕方を変えます
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UnityEngine.GameObject currentObject = eventSystem.currentSelectedGameObject;
		
		if( _utileButtonPanel != null ) 
		{
			_utileButtonPanel.close();
		}

		// 戻す
		eventSystem.SetSelectedGameObject(currentObject);			
	}
	
	/// <summary>
	/// 決定状態とネクストフラグを取りに行く
	/// </summary>
	public void getFixState( int displayIndex, int teamIndex, int charaDispIndex, bool isSettingRule, out bool isFixed, out bool isGoNext )
	{
		// Both outputs stay false when none of the panels checked below are open.
		isFixed		= false;
		isGoNext		= false;
		
		// チーム選択
		if( _teamPanel != null && _teamPanel.isOpen )
		{
			// The team panel is read by display index, the emblem panel by team index and the
			// character panel by character display index.
			isFixed = _teamPanel.getFix(displayIndex);
			isGoNext = getGoNext();
		}

		// エンブレム選択
		if( _emblemPanel != null && _emblemPanel.isOpen )
		{
			isFixed = _emblemPanel.getFix(teamIndex);
			isGoNext = getGoNext();
		}

		// キャラ選択
		if( _characterPanel != null )
		{
			// ルール設定中はキャラクターの。。
			if( _characterPanel.isOpen || isSettingRule )
			{
				// 対象キャラが考慮するの?
				if( _characterPanel.isStationCharacter(charaDispIndex) )
				{
					AbstractGPCharacterSelectInfo info = _characterPanel.getCharacterInfo(charaDispIndex);
					// A missing info object leaves isFixed as it was, but isGoNext is still taken
					// from the shared flag.
					if( info != null )
					{
						isFixed = info.isFix;
					}
					isGoNext = getGoNext();	
				}
			}
		}
		
		// ルール設定はなし
	}

	//
	public void hideAllNextArrow()
	{
		// The three arrow methods keep the static arrow and the animated arrow from showing
		// together: all off, static only, or animated only.
		if( _nextArrow != null )
		{
			_nextArrow.SetActive(false);
		}
		
		UIUtility.setActive(_nextArrowAnimator, false);
	}

	public void showNormalNextArrow()
	{
		if( _nextArrow != null )
		{
			_nextArrow.SetActive(true);
		}
		
		UIUtility.setActive(_nextArrowAnimator, false);
	}

	public void showAnimatedNextArrow()
	{
		if( _nextArrow != null )
		{
			_nextArrow.SetActive(false);
		}
		
		UIUtility.setActive(_nextArrowAnimator, true);
	}
	
	//
	public void setHostPlayerToTeamSelect(int displayIndex)
	{
		if( _teamPanel == null )
		{
			return;
		}
		
		// The host icon is placed by display index; emblem selection uses a team and member pair
		// instead.
		_teamPanel.setHostIcon(displayIndex);
	}

	public void setHostPlayerToEmblemSelect(int teamIndex, int memberIndex)
	{
		if( _emblemPanel == null )
		{
			return;
		}
		
		// ゲーム内インデックスと表示インデックスが同じ
		_emblemPanel.setHostIcon(teamIndex, memberIndex);
	}

	public void setHostPlayerToCharacterSelect(int hostPlayerIndex)
	{
		if( _characterPanel == null )
		{
			return;
		}
		
		// ゲーム内インデックスと表示インデックスが同じ
		_characterPanel.setHostIcon(hostPlayerIndex);
	}

	public void setOtherPlayerDisplayInfo(int displayIndex, bool isJoin, CharacterDataManager.CharacterID characterId, CharacterDataManager.TopKnotID topknotId, uint statusId, bool isSubmit)
	{
		if( _characterPanel == null )
		{
			return;
		}
		
		if( isJoin )
		{
			// The character index is looked up first. The slot is then connected, marked as
			// joined, and given its character, top knot, status and submit state, in that order.
			int index = getCharacterIndex(characterId);
			_characterPanel.connectNetworkPlayer(displayIndex);
			_characterPanel.setCharacterJoinState(displayIndex, isJoin);		// 通信プレイヤーだよ
			_characterPanel.changeCharacterResource(displayIndex, index);
			_characterPanel.changeTopKnotResource(displayIndex, topknotId);
			_characterPanel.changeStatusInfo(displayIndex, (int)statusId);
			_characterPanel.setSubmitState(displayIndex, isSubmit);
		}
		else
		{
			// A player who has left is cleared from the slot by display index.
			_characterPanel.disconnectPlayer(displayIndex);		// NULLのキャラをいれる
		}
	}

	public void setOtherPlayerDisplayTeamInfo(int displayIndex, bool isJoin, MoveSceneParam.GPTeamParam.TEAM_TYPE team, bool isSubmit)
	{
		if( _teamPanel == null )
		{
			return;
		}
		
		if( isJoin )
		{
			// 接続中のプレイヤー、プレイヤーアイコンだけ
			_teamPanel.connectNetPlayer(displayIndex, team);

			// 変化があったので消していたチームを再選択する
			_teamPanel.setTeam(displayIndex, team);

			// Submit
			_teamPanel.setFix(displayIndex, isSubmit);
		}
		else
		{
			// Network players are disconnected with -1 as the second argument, whereas
			// disconnectStationPlayerFromTeamSelect passes the station index.
			_teamPanel.disconnect(displayIndex, -1);
		}
	}

	public void setOtherDisplayEmblemInfo(int teamIndex, bool isJoin, EmblemDataManager.EmblemID emblemIndex, bool isSubmit )
	{
		if( _emblemPanel == null )
		{
			return;
		}
		
		// 変更する必要あるの？
		_emblemPanel.setEmblem(teamIndex, emblemIndex);
		
		// submit flag
		_emblemPanel.setFix(teamIndex, isSubmit);
	}

	/** キャラクター選択ページ時 */
	public void setCharacterSelectEmblemInfo(MoveSceneParam.GPTeamParam.TEAM_TYPE teamIndex, EmblemDataManager.EmblemID emblemId)
	{
		if( _emblemPanel == null || _characterPanel == null )
		{
			return;
		}
		
		// Writes the team's emblem into the character panel's emblem icon for that team.
		_characterPanel.setEmblemIcon(teamIndex, emblemId);
	}

	/** キャラクター選択で、元のチームに戻った時用 */
	public void setMyStationHostIsTeamLeader(int teamIndex, EmblemDataManager.EmblemID emblemId)
	{
		if( _emblemPanel == null )
		{
			return;
		}
		
		// Restores this station as team leader: leader flag, team index, selected team and emblem
		// are set in that order.
		_emblemPanel.setIsLeader(true);
		_emblemPanel.setTeamIndex(teamIndex);
		_emblemPanel.setSelectState(teamIndex);
		_emblemPanel.setEmblem(teamIndex, emblemId);
	}

	//
	public void connectStationPlayerToTeamSelect(int[] displayIndices, MoveSceneParam.GPTeamParam.TEAM_TYPE[] teams)
	{
		if( _teamPanel == null || displayIndices == null || teams == null )
		{
			return;
		}
		
		// The full list of station display indices goes to the panel first, before each station
		// player is connected one by one.
		_teamPanel.setStationPlayerDisplayIndex(displayIndices);
		for( int i = 0; i < displayIndices.Length; ++i )
		{
			// Entries with no matching team are skipped, as are invalid slots. Example: indices
			// {0, -1, 2} with teams {A, B}: i=0 connects slot 0 to team A, i=1 is skipped as -1,
			// and i=2 is skipped because teams has no index 2.
			if( ! ArrayExtension.isValidIndex(teams, i) )
			{
				continue;
			}
			
			int displayIndex = displayIndices[i];
			if( displayIndex != INVALID_DISP_INDEX )
			{
				_teamPanel.connectStationPlayer(i, displayIndex, teams[i]);
			}
		}
	}
	
	public void disconnectStationPlayerFromTeamSelect(int[] displayIndices)
	{
		if( _teamPanel == null || displayIndices == null )
		{
			return;
		}
		
		for( int i = 0; i < displayIndices.Length; ++i )
		{
			int displayIndex = displayIndices[i];
			// Every entry is passed with its station index i, including entries equal to
			// INVALID_DISP_INDEX.
			_teamPanel.disconnect(displayIndex, i);
		}
	}
	
	public void connectStationPlayerToCharacterSelect(int[] displayIndices, MoveSceneParam.CharacterParam[] charaParams)
	{
		if( _characterPanel == null || displayIndices == null )
		{
			return;
		}
		
		// charaParams is passed through without a null check; only the panel and the indices are
		// checked here.
		_characterPanel.connectStationPlayers(displayIndices, charaParams);
	}
	
	public void disconnectStationPlayerFromCharacterSelect()
	{
		if( _characterPanel == null )
		{
			return;
		}
		
		_characterPanel.disconnectStationPlayers();
	}

	//
	public void setPlayerNum(int playerNum)
	{
		if( _teamPanel != null )
		{
			// The player count goes to all three selection panels so that their slot counts stay
			// in step.
			_teamPanel.setPlayerNum(playerNum);
		}
		
		if( _emblemPanel != null )
		{
			_emblemPanel.setPlayerCount(playerNum);
		}
		
		if( _characterPanel != null )
		{
			_characterPanel.setPlayerCount(playerNum);
		}
	}
	
	public void setPlayerNameToTeamSelect(int playerIndex, string playerName, LocaleManager.LANGUAGE language)
	{
		string lang = LocaleManager.toLanguageCode(language);
		if( _teamPanel != null )
		{
			_teamPanel.setPlayerName(playerIndex, playerName, lang);
		}
	}
	
	public void setPlayerNameToEmblemSelect(string playerName, LocaleManager.LANGUAGE language, int teamIndex, int memberIndex)
	{
		if( _emblemPanel != null )
		{
			_emblemPanel.setPlayerName(playerName, language, teamIndex, memberIndex);
		}
	}

	public void setPlayerNameToCharacterSelect(int displayIndex, string playerName, LocaleManager.LANGUAGE language)
	{
		string lang = LocaleManager.toLanguageCode(language);
		if( _characterPanel != null )
		{
			_characterPanel.setPlayerName(displayIndex, playerName, lang);

			// 名前が空チェック
			if (string.IsNullOrEmpty(playerName))
			{
				_characterPanel.setLeagueName(displayIndex, string.Empty);
			}
		}
	}

	public void setEmptyNameToTeamCharaSelect(int displayIndex, int playerIndex)
	{
		// An empty placeholder name still needs a language code, and US English is used for it.
		string lang = LocaleManager.toLanguageCode(LocaleManager.LANGUAGE.EN_US);

		if (_characterPanel != null)
		{
			_characterPanel.setPlayerName(displayIndex, playerIndex, string.Empty, lang);
			_characterPanel.setLeagueName(displayIndex, string.Empty);
		}
	}

	public void setPlayerLeagueNameToCharacterSelect(int displayIndex, GPLeagueDataTable.GPLeagueData gpLeagueData)
	{
		if (_characterPanel == null || gpLeagueData == null)
		{
			return;
		}

        LocaleManager localeManager = SingletonBase<LocaleManager>.getInstance();
        if (localeManager == null)
        {
            return;
        }

        // The league name key is set on the reused replacer. The grade text is then read from the
        // locale table and its placeholders are replaced with the league name. Nothing is written
        // when the league data or the locale manager is missing.
        _leagueNameReplaceProc.setLeague(gpLeagueData.nameLocaleKey);
        LocaleDataTable localeDataTable = localeManager.tbl;
        var leagueNameString = localeDataTable.getLocaleDataVal(gpLeagueData.gradeLocaleKey);
        leagueNameString = _leagueNameReplaceProc.replace(leagueNameString, localeDataTable);

        _characterPanel.setLeagueName(displayIndex, leagueNameString);
    }

	public void setAllEmblemIconsToCharacterSelect()
	{
		if( _characterPanel == null )
		{
			return;
		}
		
		// Six emblem slots are filled, the same count that commonInit passes to the team panel's
		// init.
		for( int i = 0; i < 6; ++i )
		{
			_characterPanel.setEmblemIcon(i);
		}
	}
	
	/** キャラクター選択で、エンブレムアイコンの色の再セット */
	public void setEmblemIconColorToCharacterSelect(int displayIndex, int teamIndex)
	{
		if( _characterPanel == null )
		{
			return;
		}
		
		((AbstractGPCharacterSelectPanel)_characterPanel).setEmblemIcon(displayIndex, teamIndex);
	}
	
	// バトルパネル
	public void switchBattleSettingPanelDisplay()
	{
		if( _battleSettingPanelAnimator == null )
		{
			return;
		}
		
		// Reads the animator flag and writes back its negation, so each call flips the list
		// between shown and hidden.
		bool isActive = _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
		
		_battleSettingPanelAnimator.SetBool(BATTLESETTING_ANIMATOR_FLAG, !isActive);
	}

	public void setBattleSettingPanelDisplay(bool isActive)
	{
		if( _battleSettingPanelAnimator == null )
		{
			return;
		}
		
		bool currentIsActive = _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
		
		// The flag is written only when it differs from the current value.
		if( currentIsActive != isActive )
		{
			_battleSettingPanelAnimator.SetBool(BATTLESETTING_ANIMATOR_FLAG, isActive);
		}
	}
	
	public bool isShowBattleSettingPanel()
	{
		if( _battleSettingPanelAnimator == null )
		{
			return false;
		}

		return _battleSettingPanelAnimator.GetBool(BATTLESETTING_ANIMATOR_FLAG);
	}

	public void setRuleInfo()
	{
		if( _rulePanel != null )
		{
			_rulePanel.setRuleInfo();
		}
	}
	
	public void setStageInfo()
	{
		if( _mapPanel != null )
		{
			_mapPanel.setStageInfo();
		}
	}
	
	public void setTeamInfo()
	{
		if( _teamPanel != null )
		{
			_teamPanel.setTeamInfo();
		}
	}
	
	public void setEmblemInfo()
	{
		if( _emblemPanel != null )
		{
			_emblemPanel.setEmblemInfo();
		}
	}
	
	public void setActiveGotoBattleText(bool isActive)
	{
		// The animated arrow is turned off in both cases, while the static arrow is left as it
		// was.
		UIUtility.setActive(_nextArrowAnimator, false);
		UIUtility.setActive(_gotoBattleObj, isActive);
	}

	public void onMoveScene()
	{
		if( _characterPanel != null )
		{
			// Forwards the scene change only to the character panel; the other panels get no
			// notice here.
			_characterPanel.onMoveScene();
		}
	}

	/** ゲーマータグ確認下げよう */
	public bool showConfirmGamertagDialog()
	{
		if(_confirmGamertagDialog != null)
		{
			// open is called before the list size is checked. The method returns false only when
			// the list is empty, and true when no dialog is assigned or the list has entries.
			_confirmGamertagDialog.open();
			
			// ゲーマータグ確認下げだのにゲーマータグが０人だったらダイアログ開かない（ダサいけど）
			if (_confirmGamertagDialog.gamertagList.Count == 0)
			{
				return false;
			}
		}

		return true;
	}


	public void closeConfirmGamertagDialog()
	{
		if (_confirmGamertagDialog != null)
		{
			_confirmGamertagDialog.close();
		}
	}

	/** ゲーマータグ確認ボタン押された時（お知らせ画面でないとボタンが表示されていないの☆） */
	public void onSelectConfirmGamertag()
	{
		// 開いている場合、反応しない
		if (isOpenAnyDialog)
		{
			return;
		}

		// The return value is ignored here; the call is made only when no dialog is open.
		showConfirmGamertagDialog();
	}

	// 権利書開く
	public void openUserPolicyDialog(int playerIndex)
	{
		if (_userPolicyDialog != null)
		{
			_userPolicyDialog.open(0);
		}
	}

	// 権利書閉じる
	public void closeUserPolicyDialog()
	{
		if (_userPolicyDialog != null)
		{
			_userPolicyDialog.close();
		}
	}

	// 権利書 OK
	public void onDecideUserPolicy()
	{
		closeUserPolicyDialog();
	}

	// 権利書 Cancel
	public void onCancelUserPolicy()
	{
		closeUserPolicyDialog();
	}


	/// <summary>
	/// 「LocaleString」で指定したローカライズデータキーのデータと「ルール設定詳細」にある「利用規約」「プライバシーポリシー」の内容を照合し、端末標準のwebブラウザにて表示（ゲーマータグ確認ダイアログを閉じるなど考慮していません）
	/// 同時に呼び出した場合の挙動は未定義です
	/// </summary>
	/// <param name="localeKey"></param>
	public void onSelectReadDocument(string localeKey)
	{
		string termsUrl = string.Empty;
		LocaleManager localeManager = SingletonBase<LocaleManager>.getInstance();
		
		if (localeManager != null)
		{
			LocaleDataTable localeTable = localeManager.tbl;
			// The locale key is looked up to get the page address. A missing locale manager or an
			// empty value ends the call without opening anything.
			termsUrl = localeTable.getLocaleDataVal(localeKey);
		}

		if (string.IsNullOrEmpty(termsUrl))
		{
			return;
		}

		AccountManager accountManager = AccountManager.getInstance();

		// The page is opened along with the current account's uid.
		WebUtility.showWebPage(accountManager.getUid(), termsUrl);
	}

	
	/** 各パネル、ダイアログの共通初期化 */
	protected virtual void commonInit( IIconSpriteController spriteController, IHandle uiCommonHdl )
	{
		// Each assigned panel is initialized. The team, emblem and utility panels and the search
		// result dialog get this object, so their callbacks come back to the abstract handlers.
		if( _topPanel != null )
		{
			_topPanel.init();
		}
		
		if( _stationConnectPanel != null )
		{
			_stationConnectPanel.init();
		}
		
		if( _rulePanel != null )
		{
			_rulePanel.init();
		}
		
		if( _mapPanel != null )
		{
			_mapPanel.init();
		}
		
		if( _teamPanel != null )
		{
			_teamPanel.init(this, 6);
		}
		
		if( _emblemPanel != null )
		{
			_emblemPanel.init(this);
		}
		
		if( _characterPanel != null )
		{
			_characterPanel.init(spriteController, uiCommonHdl);
			// The character panel is reset right after its init, so it starts with no slot filled.
			_characterPanel.reset();
		}
		
		if( _forciblyAsSetSidewaysPanel != null ) 
		{
			_forciblyAsSetSidewaysPanel.init(this);
		}
		
		if( _ruleUtililePanel != null ) 
		{
			_ruleUtililePanel.init(this);
		}	
		
		if( _utileButtonPanel != null ) 
		{
			_utileButtonPanel.init(this);
		}			
		
		if( _caption != null )
		{
			_caption.setStringDirectly(string.Empty);
		}
		
		// ルーム検索結果ダイアログ
		if( _searchRoomResultDialog != null )
		{
			_searchRoomResultDialog.init(this);
		}

		// The backdrop starts at zero height with no tween running, so Update does nothing until
		// the first panel show.
		setGrayHeight(0.0f);
		_elapsedTime = 0.0f;
		
		UIUtility.setActive(_gotoBattleObj, false);

		//
		initRuleInfo();
	}
	
	private void Update()
	{
		// Returns early when no tween is running or when no backdrop transform is assigned.
		if( _elapsedTime <= 0.0f || _baseGrayTransform == null )
		{
			return;
		}

		// deltaTime
		_elapsedTime -= TimeAdapter.getInstance().deltaTime;

		//
		if( _elapsedTime <= 0.0f )
		{
			// On the frame the timer runs out, it is clamped to zero and the height snaps exactly
			// to the target.
			_elapsedTime = 0.0f;
			setGrayHeight(_targetHeight);
		}
		else
		{
			float baseHeight = _baseGrayTransform.sizeDelta.y;
			// The lerp starts from the current height, not from the starting height, so the motion
			// eases out. Example: CHANGE_TIME 0.2, 0.15 left gives t = 0.25; from 100 toward 300
			// that is 150. Next, 0.1 left gives t = 0.5, from 150 that is 225.
			float height = Mathf.Lerp(baseHeight, _targetHeight, (CHANGE_TIME - _elapsedTime) / CHANGE_TIME);
			setGrayHeight(height);
		}
	}
	
	protected void setGrayHeight( float height )
	{
		if( _baseGrayTransform == null )
		{
			return;
		}
		
		// sizeDelta is a struct, so a copy is edited and assigned back; only the height changes
		// and the width is kept.
		Vector2 size = _baseGrayTransform.sizeDelta;
		size.y = height;
		
		_baseGrayTransform.sizeDelta = size;
	}
	
	//
	protected void closeProcessing()
	{
		if( _processingDialog == null )
		{
			return;
		}
		
		// Shared by closeSearchingDialog and showTopPanel, since the processing dialog is also the
		// search progress dialog.
		_processingDialog.close();
	}
}
