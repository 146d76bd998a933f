/*
 * Drives the title screen as a finite-state machine: init builds the state list (the fixed steps
 * plus one LogoState per logo whose region list matches), and Update runs it every frame. Start-up
 * logos play in sequence, some skippable by input, then the title background frames in and the
 * machine parks in INIT. Public methods then jump into the auto-save caution branch or the title
 * branch with setState. The title branch waits for the logo fall timer, shows the press-any-button
 * prompt, waits for input and opens the mode menu, whose selections and scene moves are forwarded
 * to TitleScene. isDispLogo and isDispAutoSaveCaution both just report whether the machine has
 * left INIT.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// タイトルシーン用UI.
/// コンポーネントがアタッチされているゲームオブジェクトの子要素を総入れ替えする事で画面遷移を実現する
/// </summary>
public partial class TitleUI : AbstractUIBase
{
	/*=====================================================
	 * 定数関連
	 ======================================================*/
	private const float TITLE_LOGO_FALL_TIME = 1f;

	/// <summary>アニメーション関連</summary>
	private struct ANIM
	{
		/// <summary>フレームイン.</summary>
		public static readonly int TRIG_FRAME_IN = Animator.StringToHash("FrameIn");
		/// <summary>通常モード選択時.</summary>
		public static readonly int TRIG_SELECT_NORMAL = Animator.StringToHash("NormalSelect");
		/// <summary>グランプリモード選択時.</summary>
		public static readonly int TRIG_SELECT_GRANDPRIX = Animator.StringToHash("GrandPrixSelect");
		/// <summary>hide.</summary>
		public static readonly int TAG_HIDE = Animator.StringToHash("hide");
	}

	/// <summary>ローカライズ文字列ID.</summary>
	private struct LOCALE_ID
	{
		/// <summary>
		/// Used by entryDispAutoSaveCaution to fill the notification dialog; the two ids below are
		/// written into _caption when a mode is highlighted.
		/// </summary>
		public const int AUTO_SAVE_NOTIFICATION = 298;	// オートセーブ実行中...
		public const int CAPTION_STANDARD = 54;			// 通常ミッション：ステージ間移動中にデイリーミッションを遊んでデイリー回数と報酬を増やそう
		public const int CAPTION_GRANDPRIX = 55;		// グランプリ：ステージ間移動中にコレクションチェックをして報酬を獲得しよう
	}

	/// <summary>ステート.</summary>
	private struct STATE
	{
		public const string INIT = "init";
		public const string DISP_START_LOGO = "dispStartLogo";
		public const string DISP_END_LOGO = "dispEndLogo";
		public const string DISP_AUTO_SAVE_CAUTION = "dispSaveCaution";
		public const string DISP_TITLE_LOGO = "dispTitleLogo";
		public const string WAIT = "wait";
		public const string DISP_START_MENU = "dispStartMenu";
		public const string SELECT_GAME_MODE = "selectGameMode";
		public const string MOVE_SCENE = "moveScene";
		public const string CLOSE_AUTO_SAVE_CAUTION = "closeAutoSaveCaution";
		/// <summary>
		/// Number of named states above; init adds the count of matching logos to it to size the
		/// state array, so a new state name also needs this raised and an entry added in init.
		/// </summary>
		public const int COUNT = 10;
	}

	/*=====================================================
	 * ロゴ表示用ステート
	 ======================================================*/
	/// <summary>ロゴ表示ステート.</summary>
	private class LogoState : IFsmState
	{
		/// <summary>ロゴ表示アニメ関連.</summary>
		private struct ANIM
		{ 
			/// <summary>
			/// Nested in LogoState, so inside that class this struct hides the outer ANIM and
			/// ANIM.TAG_END refers to the logo animator's "end" tag.
			/// </summary>
			public static readonly int TRIG_START = Animator.StringToHash("start");
			public static readonly int TRIG_END = Animator.StringToHash("end");
			public static readonly int BOOL_IS_SKIP = Animator.StringToHash("isSkip");
			public static readonly int TAG_END = Animator.StringToHash("end");
		}

		/// <summary>
		/// May be null; the logo state then advances on its first execute without waiting on any
		/// animation.
		/// </summary>
		private Animator _anim = null;

		/// <summary>すぐに次のロゴに切り替えるかどうか</summary>
		private bool _skippable = false;

		/// <summary>
		/// Keeps the skip input from being applied more than once per visit; entry clears it so a
		/// re-entered logo can be skipped again.
		/// </summary>
		private bool _isSkiped = false;

		//-----------------------------------------------------
		// プロパティ
		//-----------------------------------------------------
		// 名前.
		private string _name = string.Empty;
		public string name { get { return _name; } }

		//-----------------------------------------------------
		// メソッド
		//-----------------------------------------------------

		// コンストラクタ.
		public LogoState( string name, Animator anim, bool skippable )
		{
			_name = name;
			_anim = anim;
			_skippable = skippable;
		}

		// ステートに入った時のイベント.
		public void entry( FsmSystem fsm )
		{
			_isSkiped = false;
			if( _anim == null ) { return; }
			_anim.SetTrigger( ANIM.TRIG_START );
		}

		// ステートの実行.
		public FsmSystem.ACTION execute( FsmSystem fsm )
		{			
			// 早送りロゴの場合、入力があれば次に進める
			if( _skippable && !_isSkiped )
			{
				// Polls player index 0 for any UI event; only the first such event sets isSkip,
				// after which the animator alone decides when the end-tagged state is reached.
				InputAdapter input = SingletonBaseWithGameObject<InputAdapter>.getInstance();
				if( input.getEvent( 0, InputAdapter.EVENT.UI_ANY ) )
				{
					if( _anim != null ) { _anim.SetBool( ANIM.BOOL_IS_SKIP, true ); }
					_isSkiped = true;
				}
			}

			if( _anim != null )
			{
				// Layer 0's current state must carry the "end" tag; until the controller gets
				// there this returns END and the same logo is checked again on the next Update.
				if( _anim.GetCurrentAnimatorStateInfo( 0 ).tagHash != ANIM.TAG_END )
				{
					// ロゴアニメ終了まで終了しない
					return FsmSystem.ACTION.END;
				}
			}

			// ロゴ終了
			fsm.next();
			// Returns CONTINUE after switching state, as the other transitions here do, while the
			// waiting paths return END.
			return FsmSystem.ACTION.CONTINUE;
		}

		// ステートから出た時のイベント.
		public void exit( FsmSystem fsm ) { }
	}

	/*=====================================================
	 * ロゴタイプ関連データ
	 ======================================================*/
	/// <summary>スキップ可能な条件.</summary>
	private enum SKIPPABLE_TYPE
	{
		/// <summary>
		/// Read only in init when building LogoState instances; NEVER, like any value the switch
		/// does not handle, leaves skippable false.
		/// </summary>
		ALLWAYS,		// 常にスキップ可
		EXIST_SAVE_DATA,// セーブデータが存在する場合のみ
		NEVER,			// スキップせず常に全て表示
	}

	/// <summary>ロゴデータ.</summary>
	[System.Serializable]
	private struct LogoInfo
	{
		[SerializeField]
		public string logoName;

		[SerializeField]
		public Animator anim;

		[SerializeField]
		public SKIPPABLE_TYPE skippableType;

		/// <summary>
		/// Compared by exact string equality in needToDisp; a null or empty array shows the logo in
		/// every region.
		/// </summary>
		[SerializeField]
		public string[] dispRegionCodes;

		public LogoInfo( string logoName, Animator anim, SKIPPABLE_TYPE skippableType, string[] dispRegionCodes )
		{
			this.logoName = logoName;
			this.anim = anim;
			this.skippableType = skippableType;
			this.dispRegionCodes = dispRegionCodes;
		}

		/// <summary>
		/// 指定のリージョンのコードに対応するロゴかどうかを返す.
		/// <param name="curRegionCode">現在のリージョンコード</param>
		/// <return>表示するならtrue</return>
		/// </summary>
		public bool needToDisp( string curRegionCode )
		{
			// リージョンコードに指定が無い場合は、全てのリージョンで表示
			if( dispRegionCodes == null || dispRegionCodes.Length <= 0 )
			{
				return true;
			}

			// 現在のリージョンで表示対象なら表示する
			for( int i = 0; i < dispRegionCodes.Length; ++i )
			{
				string code = dispRegionCodes[i];
				// Empty entries never match, so an array holding only empty strings has Length > 0
				// yet ends at the false below, hiding the logo in every region.
				if( string.IsNullOrEmpty( code ) ) { continue; }
				// Case-sensitive comparison; a null curRegionCode matches no non-empty code.
				if( code != curRegionCode ) { continue; }
				return true;
			}

			// 非対象リージョンでは非表示
			return false;
		}
	}

	/*=====================================================
	 * 変数
	 ======================================================*/
	// タイトル背景アニメーター.
	[SerializeField]
	private Animator[] _titleBackGroundAnims = null;

	// タイトルイメージアニメーター(著作権表記等).
	[SerializeField]
	private Animator[] _titleImageAnims = null;

	// タイトルイメロゴアニメーター.
	[SerializeField]
	private Animator _titleLogoImageAnim = null;

	// 選択メニューアニメーター.
	[SerializeField]
	private Animator[] _selectMenuAnims = null;

	// ダイアログ.
	[SerializeField]
	private NotificationDialog _notificationDialog = null;

	// バージョン文字列
	[SerializeField]
	private LocaleString _dispVersionText = null;

	// タイトル遷移中に表示される背景インスタンス
	[SerializeField]
	private GameObject _blackBack = null;

	// 背景アニメーター.
	[SerializeField]
	private Animator[] _backGrondsAnimators = null;

	// 「Press Any Button」
	[SerializeField]
	private GameObject _pressAnyButton = null;

	// 通常モードメニュー項目.
	[SerializeField]
	private GameObject _standardMenuItem = null;
	
	// グランプリモードメニュー項目.
	[SerializeField]
	private GameObject _grandPrixMenuItem = null;

	// インフォライン
	[SerializeField]
	private GameObject _infoLine = null;

	// メッセージテキスト
	[SerializeField]
	private LocaleString _caption = null;

	// ロゴ表示リスト
	[SerializeField]
	private LogoInfo[] _logoInfos = null;

	// 最初に選択状態となるメニュー項目.
	private GameObject _firstSelectMenuItem = null;

	// シーン.
	private TitleScene _scene = null;

	// FSM.
	private FsmSystem _fsm = new FsmSystem();

	// ロゴ表示タイマー.
	private Timer _titleLogoTimer = new Timer();

	/*=====================================================
	 * メソッド
	 ======================================================*/

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="scene">タイトルシーンオブジェクト</param>
	/// <param name="curRegionCode">リージョンコード</param>
	/// <param name="dispVersion">アプリのバージョン</param>
	public void init( TitleScene scene, string curRegionCode, string dispVersion )
	{
		// Kept for the mode selection and scene-move callbacks, which do nothing while it is null.
		_scene = scene;

		// バージョン文字列のセット
		setDispVersion( dispVersion );

		// ダイアログは全て非表示
		closeNotificationDialog();

		// ロゴ表示ステートを作成
		int logoStateCount = 0;
		// This pass only counts matching logos so the state array is sized exactly; the second
		// pass below must apply the same needToDisp filter or index and length would disagree.
		// Example: three logos with two matching gives 10 + 2 = 12 slots.
		if( _logoInfos != null )
		{
			for( int i = 0; i < _logoInfos.Length; ++i )
			{
				if( !_logoInfos[i].needToDisp( curRegionCode ) ) { continue; }
				++logoStateCount;
			}
		}

		// どう表示するか悩ましいのでタイトルのFSMはクラスをまとめず単体で実装
		IFsmState[] fsmStates = new IFsmState[STATE.COUNT + logoStateCount];
		// Array order is INIT, DISP_START_LOGO, the matching logos in _logoInfos order, then the
		// remaining fixed states. States that call fsm.next() rely on it: DISP_START_LOGO leads to
		// the first logo (or DISP_END_LOGO when none matched), the last logo to DISP_END_LOGO, and
		// DISP_TITLE_LOGO, WAIT and DISP_START_MENU each to the state after them.
		int index = 0;
		fsmStates[index++] = new FsmState( STATE.INIT, null, null, null );
		fsmStates[index++] = new FsmState( STATE.DISP_START_LOGO, null, execDispStartLogo, null );
		
		// リージョンに応じたロゴを表示する
		if( _logoInfos != null )
		{
			for( int i = 0; i < _logoInfos.Length; ++i )
			{
				if( !_logoInfos[i].needToDisp( curRegionCode ) ) { continue; }

				// 指定のロゴがスキップ可能かどうか
				bool skippable = false;
				switch( _logoInfos[i].skippableType )
				{
				case SKIPPABLE_TYPE.ALLWAYS:
					skippable = true;
					break;

				case SKIPPABLE_TYPE.EXIST_SAVE_DATA:
					// 初回起動ならスキップ不可
					skippable = !scene.isInitialActivation;
					break;
				}

				// ロゴ表示ステート追加
				fsmStates[index++] = new LogoState( _logoInfos[i].logoName, _logoInfos[i].anim, skippable );
			}
		}

		// From here on, DISP_AUTO_SAVE_CAUTION, DISP_TITLE_LOGO and CLOSE_AUTO_SAVE_CAUTION are
		// reached through setState in the public methods, not through next().
		fsmStates[index++] = new FsmState( STATE.DISP_END_LOGO, null, this.execDispEndLogo, null );
		fsmStates[index++] = new FsmState( STATE.DISP_AUTO_SAVE_CAUTION, this.entryDispAutoSaveCaution, this.execDispAutoSaveCaution, null );
		fsmStates[index++] = new FsmState( STATE.DISP_TITLE_LOGO, this.entryDispTitleLogo, this.execDispTitleLogo, null );
		fsmStates[index++] = new FsmState( STATE.WAIT, this.entryWait, this.execWait, null );
		fsmStates[index++] = new FsmState( STATE.DISP_START_MENU, this.entryDispStartMenu, this.execDispStartMenu, null );
		fsmStates[index++] = new FsmState( STATE.SELECT_GAME_MODE, this.entrySelectGameMode, execSelectGameMode, null );
		// No handlers, so the machine only idles while in this state.
		fsmStates[index++] = new FsmState( STATE.MOVE_SCENE, null, null, null );
		// Reached only via dispEndAutoSaveCaution; its entry handler returns straight to INIT.
		fsmStates[index++] = new FsmState( STATE.CLOSE_AUTO_SAVE_CAUTION, this.entryCloseAutoSaveCaption, null, null );

		// UI入力を無効に
		EventSystem eventSystem = EventSystem.current;
		// UI input starts disabled; no call in this class turns it back on.
		UIUtility.setInputActive( eventSystem, false );

		// 初期化実行
		_fsm.init( fsmStates );
		// Runs one step right after init so the starting state acts in this frame instead of
		// waiting for Update.
		_fsm.execute();
	}

	/// <summary>
	/// ダイアログを閉じる.
	/// </summary>
	public void onCloseNotificationDialog()
	{
		// ダイアログを非表示に
		closeNotificationDialog();
	}

	/// <summary>
	/// 黒幕表示.
	/// 画像はPrefab設定で表示できずスクリプトから表示しないと違和感出るのでスクリプトから表示
	/// </summary>
	public void dispBlackBack()
	{
		// A missing reference is tolerated; the object is only ever shown here, never hidden.
		if( _blackBack == null ) { return; }
		_blackBack.SetActive( true );
	}

	/// <summary>
	/// ロゴ表示開始.
	/// </summary>
	public void dispStartLogo()
	{
		// ロゴ表示は開始時にのみ実行
		_fsm.setState( STATE.DISP_START_LOGO );
		// Executes at once so DISP_START_LOGO hands over to the first logo without waiting for
		// Update.
		_fsm.execute();
	}

	/// <summary>
	/// ロゴ表示中かどうか.
	/// </summary>
	/// <returns>表示中ならtrue</returns>
	public bool isDispLogo()
	{
		// True in any state other than INIT, not only in the logo states; the logo sequence ends
		// when DISP_END_LOGO sets INIT.
		return !_fsm.isState( STATE.INIT );
	}

	/// <summary>
	/// オートセーブに関する注意の表示開始処理.
	/// </summary>
	public void dispStartAutoSaveCaution()
	{
		// タイトルロゴ・メニューはまだ表示しない
		_fsm.setState( STATE.DISP_AUTO_SAVE_CAUTION );
		_fsm.execute();
	}

	/// <summary>
	/// オートセーブに関する注意の表示終了処理.
	/// </summary>
	public void dispEndAutoSaveCaution()
	{
		// タイトルロゴ・メニューはまだ表示しない
		_fsm.setState( STATE.CLOSE_AUTO_SAVE_CAUTION );
		_fsm.execute();
	}

	/// <summary>
	/// オートセーブに関する注意の表示中かどうか.
	/// </summary>
	/// <returns>表示中ならtrue</returns>
	public bool isDispAutoSaveCaution()
	{
		// Same check as isDispLogo: the caution branch ends when its exec sees the dialog closed,
		// when opening fails, or when dispEndAutoSaveCaution runs, each of which sets INIT.
		return !_fsm.isState( STATE.INIT );
	}

	/// <summary>
	/// タイトルロゴ開始.
	/// </summary>
	public void dispTitleLogo()
	{
		// Unlike the other entry points this does not call execute, so the title branch first runs
		// on the next Update.
		_fsm.setState( STATE.DISP_TITLE_LOGO );
	}

	/// <summary>
	/// 通常ミッション開始選択中のUI表示を開始.
	/// </summary>
	public void setStartSelectStandardMode()
	{
		// Read by entrySelectGameMode, which focuses it when the menu opens; this or
		// setStartSelectGrandPrixMode must run before the machine reaches SELECT_GAME_MODE.
		_firstSelectMenuItem = _standardMenuItem;
		if( _backGrondsAnimators == null ) { return; }
		for( int i = 0; i < _backGrondsAnimators.Length; i++ )
		{
			Animator anim = _backGrondsAnimators[i];
			if( anim == null ) { continue; }
			anim.SetTrigger( ANIM.TRIG_SELECT_NORMAL );
		}
	}

	/// <summary>
	/// グランプリ開始選択中のUI表示を開始.
	/// </summary>
	public void setStartSelectGrandPrixMode()
	{
		_firstSelectMenuItem = _grandPrixMenuItem;
		if( _backGrondsAnimators == null ) { return; }
		for( int i = 0; i < _backGrondsAnimators.Length; i++ )
		{
			Animator anim = _backGrondsAnimators[i];
			if( anim == null ) { continue; }
			anim.SetTrigger( ANIM.TRIG_SELECT_GRANDPRIX );
		}
	}

	/// <summary>
	/// 通常ミッション選択時.
	/// </summary>
	public void onSelectNormalMode()
	{
		if( _scene != null )
		{
			_scene.onSelectStandard();
		}
		if( _infoLine != null )
		{
			_infoLine.SetActive( false );
		}
		if( _caption != null )
		{
			_caption.setLocaleString( LOCALE_ID.CAPTION_STANDARD, null );
		}

		if( _backGrondsAnimators == null ) { return; }
		for( int i = 0; i < _backGrondsAnimators.Length; i++ )
		{
			Animator anim = _backGrondsAnimators[i];
			if( anim == null ) { continue; }
			// The opposite trigger is reset first because an Animator trigger stays set until a
			// transition consumes it; after a quick switch of selection the stale trigger could
			// otherwise still fire.
			anim.ResetTrigger( ANIM.TRIG_SELECT_GRANDPRIX );
			anim.SetTrigger( ANIM.TRIG_SELECT_NORMAL );
		}
	}

	/// <summary>
	/// グランプリ選択時.
	/// </summary>
	public void onSelectGrandPrixMode()
	{
		if( _scene != null )
		{
			_scene.onSelectGrandPrix();
		}
		if( _infoLine != null )
		{
			_infoLine.SetActive( false );
		}
		if( _caption != null )
		{
			_caption.setLocaleString( LOCALE_ID.CAPTION_GRANDPRIX, null );
		}

		if( _backGrondsAnimators == null ) { return; }
		for( int i = 0; i < _backGrondsAnimators.Length; i++ )
		{
			Animator anim = _backGrondsAnimators[i];
			if( anim == null ) { continue; }
			// Same reset-then-set order as onSelectNormalMode, with the triggers swapped.
			anim.ResetTrigger( ANIM.TRIG_SELECT_NORMAL );
			anim.SetTrigger( ANIM.TRIG_SELECT_GRANDPRIX );
		}
	}

	/// <summary>
	/// 通常ミッションへ移動.
	/// (Button.OnClickから呼ばれるコールバック).
	/// </summary>
	public void moveToNormalMode()
	{
		// Forwards to the scene; ignored until init has stored it.
		if( _scene == null ) { return; }
		_scene.moveToNormalMode();
	}

	/// <summary>
	/// グランプリへ移動.
	/// (Button.OnClickから呼ばれるコールバック).
	/// </summary>
	public void moveToGrandPrixMode()
	{
		if( _scene == null ) { return; }
		_scene.moveToGrandPrixMode();
	}

	/*=====================================================
	 * MonoBehaviour
	 ======================================================*/

	/// <summary>
	/// 初期化.
	/// </summary>
	private void Awake()
	{
		// ダイアログは全て非表示
		closeNotificationDialog();
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	private void Update()
	{
		// タイトルのFSM実行
		_fsm.execute();
	}

	/*=====================================================
	 * FSMメソッド
	 ======================================================*/

	private FsmSystem.ACTION execDispStartLogo( FsmSystem fsm )
	{
		// Only a hand-off point: it moves straight on to the first logo state.
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Waits each frame while ContentManager reports a character load; afterwards frames in the
	/// title background and parks the machine in INIT, which makes isDispLogo false.
	/// </summary>
	private FsmSystem.ACTION execDispEndLogo( FsmSystem fsm )
	{
		// キャラクター読み込み時はステート遷移しない
		if( SingletonBaseWithGameObject<ContentManager>.getInstance().isLoadingCharacter ) { return FsmSystem.ACTION.END; }

		// タイトル背景表示.
		dispTitleBackground();

		// ロゴFSM自体は終了して、タイトルのFSMに戻す
		fsm.setState( STATE.INIT );
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// openNotificationDialog returns false only when no dialog is assigned, so that case leaves
	/// for INIT at once.
	/// </summary>
	private void entryDispAutoSaveCaution( FsmSystem fsm )
	{
		// ダイアログ表示.
		if( !openNotificationDialog( LOCALE_ID.AUTO_SAVE_NOTIFICATION ) )
		{
			fsm.setState( STATE.INIT );
		}
	}

	private FsmSystem.ACTION execDispAutoSaveCaution( FsmSystem fsm )
	{
		// ダイアログが表示された直後の状態の場合は「開いている」と判定されないので、待機ステートは必要
		if( _notificationDialog == null || _notificationDialog.isOpen ) { return FsmSystem.ACTION.END; }

		// ダイアログが閉じたらFSM終了
		fsm.setState( STATE.INIT );
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Closes the dialog and leaves for INIT from the entry handler itself, so this state never
	/// runs an execute step.
	/// </summary>
	private void entryCloseAutoSaveCaption( FsmSystem fsm )
	{
		// ダイアログ非表示.
		if( _notificationDialog != null )
		{
			_notificationDialog.close();
		}
		// ロゴFSM自体は終了して、タイトルのFSMに戻す
		fsm.setState( STATE.INIT );
	}

	/// <summary>
	/// dispTitleBackground may already have run in execDispEndLogo; startAnimations then skips
	/// animators no longer in a hide-tagged state, so the background is not restarted.
	/// </summary>
	private void entryDispTitleLogo( FsmSystem fsm )
	{
		// タイトル背景（ボタン無し）表示&Title演出開始
		dispTitleBackground();
		dispTitleImages();

		// タイトルロゴ移動初期化.
		_titleLogoTimer.init( TITLE_LOGO_FALL_TIME );
	}

	private FsmSystem.ACTION execDispTitleLogo( FsmSystem fsm )
	{
		// 背景セットアップはまだコールされていない
		if( _pressAnyButton == null ){ return FsmSystem.ACTION.END; }

		// タイトルロゴ落下演出待ち
		_titleLogoTimer.update();
		// Example: the entry sets the timer to TITLE_LOGO_FALL_TIME (1); once it reads 0 or below
		// with the prompt still inactive, the prompt is shown and the machine moves to WAIT. If
		// the prompt is already active, this branch is never taken and the state keeps returning
		// END.
		if( !_pressAnyButton.activeSelf && _titleLogoTimer.timer <= 0.0f )
		{
			// タッチ促しメッセージ表示
			_pressAnyButton.SetActive( true );
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Empty; WAIT does all its work in execWait.
	/// </summary>
	private void entryWait( FsmSystem fsm ) { }

	private FsmSystem.ACTION execWait( FsmSystem fsm )
	{
		// タッチ促しメッセージが表示されるまではFSMが動かない様になってるので、ここでInputが取れるようになる

		// 画面がタッチされるのをまつ
		InputAdapter input = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		if( input.getEvent( 0, InputAdapter.EVENT.UI_ANY ) )
		{
			// タッチ検知したら以後UI入力を全て無効に
			EventSystem eventSystem = EventSystem.current;
			UIUtility.setInputActive( eventSystem, false );

			// タッチ促しメッセージは削除
			if( _pressAnyButton != null ) { _pressAnyButton.SetActive( false ); }

			// 即座にタッチ音を再生
			UIUtility.playUISE( "SE_sys_cmn_21" );

			// すぐに次のステートに進める
			fsm.next();
			// Unlike the other transitions here, returns END after next() rather than CONTINUE.
			return FsmSystem.ACTION.END;
		}
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Frames in the mode-selection menu animators still in their hide-tagged state.
	/// </summary>
	private void entryDispStartMenu( FsmSystem fsm )
	{
		// タイトル関連UI消去とメニュー初期化
		dispSelectGameModeMenu();
	}

	private FsmSystem.ACTION execDispStartMenu( FsmSystem fsm )
	{
		// Pass-through: the menu animations were started in the entry, so it moves straight on to
		// SELECT_GAME_MODE.
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	private void entrySelectGameMode( FsmSystem fsm )
	{
		// ゲームモード選択メニューに切り替え.
		EventSystem eventSystem = EventSystem.current;
		if( eventSystem != null )
		{
			// If neither setStartSelect method ran, _firstSelectMenuItem is null and
			// SetSelectedGameObject clears the current selection.
			eventSystem.SetSelectedGameObject( _firstSelectMenuItem );
		}
	}

	/// <summary>
	/// Always END: the machine stays here until something outside this state calls setState.
	/// </summary>
	private FsmSystem.ACTION execSelectGameMode( FsmSystem fsm )
	{
		// タイトルシーン全体のFSMで管理する.
		return FsmSystem.ACTION.END;

	}

	/*==================================================================
	 * methon.
	 ==================================================================*/

	/// <summary>
	/// タイトルの背景をフレームイン.
	/// </summary>
	private void dispTitleBackground()
	{
		startAnimations( _titleBackGroundAnims );
	}

	/// <summary>
	/// タイトルのイメージをフレームイン.
	/// </summary>
	private void dispTitleImages()
	{
		startAnimations( _titleImageAnims );
		// The logo animator is handled singly, with the same hide-tag check as the arrays.
		startAnimation( _titleLogoImageAnim );
	}

	/// <summary>
	/// ゲームモード選択メニュー.
	/// </summary>
	private void dispSelectGameModeMenu()
	{
		startAnimations( _selectMenuAnims );
	}

	/// <summary>
	/// アニメーションを開始.
	/// </summary>
	/// <param name="anims">対象のアニメーター</param>
	private void startAnimations( Animator[] anims )
	{
		if( anims == null ) { return; }
		for( int i = 0; i < anims.Length; i++ )
		{
			Animator anim = anims[i];
			if( anim == null ) { continue; }
			// Only animators whose layer-0 state is tagged "hide" get FrameIn, which makes
			// repeated calls harmless: an animator that has already framed in is left alone. Null
			// arrays and null entries are skipped.
			if( anim.GetCurrentAnimatorStateInfo( 0 ).tagHash != ANIM.TAG_HIDE ) { continue; }
			anim.SetTrigger( ANIM.TRIG_FRAME_IN );
		}
	}

	/// <summary>
	/// アニメーションを開始.
	/// </summary>
	/// <param name="anim">対象のアニメーター</param>
	private void startAnimation( Animator anim )
	{
		if( anim == null ) { return; }
		if( anim.GetCurrentAnimatorStateInfo( 0 ).tagHash != ANIM.TAG_HIDE ) { return; }
		anim.SetTrigger( ANIM.TRIG_FRAME_IN );
	}

	/*==================================================================
	 * method.
	 ==================================================================*/

	/// <summary>
	/// ダイアログを開く.
	/// </summary>
	/// <param name="localeId">表示する文字列のローカライズID</param>
	/// <returns>ダイアログの表示に成功したらTrue.</returns>
	private bool openNotificationDialog( int localeId )
	{
		// ダイアログが登録されて居なければ何もしない
		if( _notificationDialog == null ) { return false; }

		// ローカライズ文字列を取得
		LocaleManager locale = SingletonBase<LocaleManager>.getInstance();
		// The text comes from the LocaleManager table by id.
		LocaleDataTable.LocaleData localeData = locale.tbl.getLocaleData( localeId );
		if( localeData != null )
		{
			// ダイアログのテキスト設定
			_notificationDialog.open( localeData.val );
		}
		// Returns true even when the table has no entry for the id; the dialog is then not opened,
		// and only a missing dialog counts as failure.
		return true;
	}

	/// <summary>
	/// ダイアログを閉じる.
	/// </summary>
	private void closeNotificationDialog()
	{
		// 設定されていなければ何もしない
		if( _notificationDialog == null ) { return; }
		// Called from Awake, init and onCloseNotificationDialog, so the dialog starts hidden.
		_notificationDialog.close();
	}

	/// <summary>
	/// 画面下部の左下に表示するバージョン文字をセット
	/// </summary>
	/// <param name="dispVersion">アプリのバージョン</param>
	private void setDispVersion( string dispVersion )
	{
		// A missing text component or an empty version leaves the text unchanged; otherwise the
		// version goes through AppDispVersionReplaceProc into locale string 53.
		if( _dispVersionText == null || string.IsNullOrEmpty( dispVersion ) ) { return; }

		// バージョン取得
		LocaleUtility.AppDispVersionReplaceProc replaceProc =
			new LocaleUtility.AppDispVersionReplaceProc( dispVersion );

		// バージョン表記設定
		_dispVersionText.setLocaleString( 53, replaceProc );
	}
}
