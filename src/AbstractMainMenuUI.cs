/*
 * Holds the main-menu UI logic that subclasses share. Button handlers pass each action to the
 * AbstractMainMenuScene stored by init, and each one returns silently while no scene is set, so
 * init must run before any button can act. The notification, user-policy and network-connection
 * dialogs are serialized references that may be left unassigned, so every open or close checks
 * them first. Notification text comes from the LocaleManager table, and buyable-item messages have
 * a name filled in by a replace step. Choosing online battle reads the shared GameSceneManager
 * flag isOpenUserPolicy to decide which dialog comes first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// メインメニューシーンのUIロジッククラス.
/// </summary>
public abstract partial class AbstractMainMenuUI : AbstractUIBase {
	// AocCharacter くん追加
	private const int USABLE_AOC_CHARACTER_KEY = 329;
    /// <summary>
    /// Locale keys for the buyable-style notices. Each is looked up with getLocaleData and run
    /// through the replace step before it is shown.
    /// </summary>
    private const int BUYABLE_CHARACTER_KEY = 317;
	/// <summary> アクセサリー成長に関する通知文字列ローカライズキー. </summary>
	private const int BUYABLE_ACCESSORY_KEY = 328;


    // XPrivilege の定義
    public const uint XPRIVILEGE_COMMUNICATION_VOICE_INGAME =	250;	// ゲーム中のVoiceチャット
    public const uint XPRIVILEGE_MULTIPLAYER_SESSIONS =		254;	// 対戦オンライン
    public const uint XPRIVILEGE_PROFILE_VIEWING = 249;                // プロフィールの閲覧（CERO=18）


    /// <summary>
    /// Optional gem counter. When it is assigned, init fills it once from saved system data.
    /// </summary>
    [SerializeField] private Text _gem;
	[SerializeField] private LocaleString _caption;
	/// <summary>
	/// Animator whose ISACTIVE bool is flipped by triggerMultiPlayAnimator to show or hide the
	/// multiplayer choices.
	/// </summary>
	[SerializeField] private Animator _multiPlaySelectionAnimator;

	/// <summary>
	/// 通知用ウィンドウ.
	/// </summary>
	[SerializeField] private NotificationDialog _notificationDialog;
	
	/// <summary>
	/// 利用規約確認画面.
	/// </summary>
	[SerializeField] private Dialog _userPolicyDialog;

	/// <summary>
	/// Opened instead of the user-policy dialog once GameSceneManager records that the policy was
	/// already opened.
	/// </summary>
	[SerializeField] private Dialog _netConnectionDialog;


	/// <summary>
	/// 通知表示中であるかどうか.
	/// </summary>
	public bool isDispNewNotification { get { return !_notificationDialog.isCloseIdle; } }


	/// <summary>
	/// Set by init. Every forwarding method checks it for null and does nothing until it is set.
	/// </summary>
	protected AbstractMainMenuScene _scene;


	//============================================
	// public methods
	//============================================
	/// <summary>
	/// 初期化.
	/// </summary>
	public virtual void init( AbstractMainMenuScene scene ) {
		_scene = scene;

        if (_gem != null)
        {
            // Reads the gem count from the SaveDataManager singleton at init time only, so nothing
            // here refreshes the text later.
            _gem.text = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getGems().ToString();
        }
    }

	//キャプションテキストを設定
	public void setCaptionText( string key ) {
		if ( _caption == null ) {
			return;
		}
		_caption.setLocaleString( key );
	}


	/// <summary>
	/// マルチプレイ　選択アニメーショントリガー.
	/// </summary>
	/// <param name="target"></param>
	public void triggerMultiPlayAnimator(GameObject target)
	{
        if ( _multiPlaySelectionAnimator == null ) {
            return;
        }
        // Reads the current bool and writes its opposite, so each call toggles the panel: false
        // becomes true on one press and goes back to false on the next.
        bool isActive = _multiPlaySelectionAnimator.GetBool(UIUtility.ISACTIVE_BOOL);
        UIUtility.setActive(_multiPlaySelectionAnimator, !isActive);
        //カーソルの再設定
        EventSystem es = EventSystem.current;
        if (es != null)
        {
            // Moves the selection to the given button and then switches input off. Input stays off
            // until another call turns it back on, for example
            // UIAnimationEvent.activateEventSystem.
            es.SetSelectedGameObject(target);
            UIUtility.setInputActive(es, false);
        }
    }


	/// <summary>
	/// オフライン対戦画面に遷移する.
	/// </summary>
	public void moveToOfflineBattle() {
		if ( _scene == null ) {
			return;
		}
		_scene.moveToOfflineBattle();
	}


	/// <summary>
	/// ローカル対戦画面に遷移する.
	/// </summary>
	public void moveToLocalBattle() {
		if ( _scene == null ) {
			return;
		}
		_scene.moveToLocalBattle();
	}


	/// <summary>
	/// インターネット対戦画面に遷移する.
	/// </summary>
	public virtual void selectOnlineBattle() {
		// Overridable hook. The base behaviour is the policy check in selectOnlineBattleNext.
		this.selectOnlineBattleNext();
	}


	/// <summary>
	/// ショップ画面に遷移する.
	/// </summary>
	public void moveToShop() {
		if ( _scene == null ) {
			return;
		}
		_scene.moveToShop();
	}


	/// <summary>
	/// オプション画面に遷移する.
	/// </summary>
	public void moveToOption() {
		if ( _scene == null ) {
			return;
		}
		_scene.moveToOption();
	}
	
	
	/// <summary>
	/// キャンセルボタン押下時の処理.
	/// </summary>
	public void onCancel() {
		if ( _scene == null ) {
			return;
		}
		_scene.onCancel();
	}


	/// <summary>
	/// HTMLドキュメント読み込みボタン押下時の処理.
	/// </summary>
	/// <param name="localeKey">ローカライズキー.</param>
	public void onSelectReadDocument( string localeKey ) {
		// The path stays empty when no LocaleManager exists or the key has no value, and the early
		// return below then skips showing any page.
		string path = string.Empty;

		LocaleManager manager = SingletonBase<LocaleManager>.getInstance();
		if( manager != null ) {
			LocaleDataTable localeTable = manager.tbl;
			path = localeTable.getLocaleDataVal( localeKey );
		}

		if ( string.IsNullOrEmpty( path ) ) {
			return;
		}

		if ( _scene != null ) {
			_scene.showWebPage( path );
		}
	}

    //=========================================================================
    // AocCharacter くん追加
    //=========================================================================
    //AocCharacterお知らせダイアログを開く
    public void openAocCharacterNotificationDialog(string itemName)
    {
		if (_notificationDialog != null)
		{
			// The replace proc is built with the item name and applied to the localized template.
			// If the key has no entry, the dialog still opens, with an empty message.
			LocaleUtility.BuyableNortificationReplaceProc proc = new LocaleUtility.BuyableNortificationReplaceProc(itemName);
			LocaleManager manager = SingletonBase<LocaleManager>.getInstance();
			LocaleDataTable localeTable = manager.tbl;
			string message = string.Empty;
			LocaleDataTable.LocaleData data = localeTable.getLocaleData(USABLE_AOC_CHARACTER_KEY);
			if (data != null)
			{
				message = data.val;
				message = proc.replace(message, localeTable);
			}
			_notificationDialog.open(message);
		}
    }
    //=========================================================================

	/// <summary>
	/// キャラクター購入可能通知ダイアログを開く.
	/// </summary>
	/// <param name="itemName">アイテム名.</param>
	public void openCharacterNotificationDialog( string itemName ) {
		if ( _notificationDialog != null ) {
			// Same flow as the usable-character notice, but with the buyable-character locale key.
			LocaleUtility.BuyableNortificationReplaceProc proc = new LocaleUtility.BuyableNortificationReplaceProc( itemName );
			LocaleManager manager = SingletonBase<LocaleManager>.getInstance();
			LocaleDataTable localeTable = manager.tbl;
			string message = string.Empty;
			LocaleDataTable.LocaleData data = localeTable.getLocaleData( BUYABLE_CHARACTER_KEY );
			if ( data != null ) {
				message = data.val;
				message = proc.replace( message, localeTable );
			}
			_notificationDialog.open( message );
		}
	}
	/// <summary>
	/// お知らせダイアログを閉じる.
	/// </summary>
	public void closeNortificationDialog()
    {
		if ( _notificationDialog != null ) {
			_notificationDialog.close();
		}
	}
	/// <summary>
	/// Same flow as the character notices, written with an early return. The category name is
	/// substituted into the accessory template.
	/// </summary>
	public void openAccessoryNotificationDialog(string categoryName)
    {
		if (_notificationDialog == null) {
            return;
        }
		LocaleUtility.BuyableNortificationReplaceProc proc = new LocaleUtility.BuyableNortificationReplaceProc(categoryName);
		LocaleManager manager = SingletonBase<LocaleManager>.getInstance();
		LocaleDataTable localeTable = manager.tbl;
		string message = string.Empty;
		LocaleDataTable.LocaleData data = localeTable.getLocaleData(BUYABLE_ACCESSORY_KEY);
		if (data != null)
		{
			message = data.val;
			message = proc.replace(message, localeTable);
		}
		_notificationDialog.open(message);
	}

	/// <summary>
	/// Shows the localized text for the key as it is, with no substitution. MainMenuScene uses it
	/// for the world-open notice.
	/// </summary>
	public void openSimpleNotificationDialog(int localeKey)
	{
		if (_notificationDialog != null)
		{
			LocaleManager manager = SingletonBase<LocaleManager>.getInstance();
			LocaleDataTable localeTable = manager.tbl;
			string message = localeTable.getLocaleDataVal(localeKey);
			_notificationDialog.open(message);
		}
	}

    /// <summary>
    /// 利用規約ダイアログを開く.
    /// </summary>
    public void openUserPolicyDialog() {
		if ( _userPolicyDialog != null ) {
			_userPolicyDialog.open();
		}
	}


	/// <summary>
	/// 利用規約ダイアログを閉じる.
	/// </summary>
	public void closeUserPolicyDialog() {
		if ( _userPolicyDialog != null ) {
			_userPolicyDialog.close();
		}
	}

    public void openNetConnectionDialog()
    {
        if (_netConnectionDialog != null)
        {
            _netConnectionDialog.open();
        }
    }

     public void closeNetConnectionDialog()
    {
        if (_netConnectionDialog != null)
        {
            _netConnectionDialog.close();
        }
    }


    //============================================
    // protected methods
    //============================================

    /// <summary>
    /// 通常の処理での、オンライン対戦選択時の処理.
    /// </summary>
    protected void selectOnlineBattleNext()
    {

        // MainMenuScene.moveToOnlineBattle sets isOpenUserPolicy to true. After the first online
        // entry, this branch skips the policy dialog and opens the connection dialog directly.
        if (  SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.isOpenUserPolicy ) {
            this.openNetConnectionDialog();
        }
        else {
            this.openUserPolicyDialog();
        }
    }

    /// <summary>
    /// オンラインの状態をチェックする.
    /// </summary>
    /// <returns>オンラインの状態</returns>
    protected bool checkOnlineState() {
        return true;
    }
}
