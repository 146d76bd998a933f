/*
 * Runs the title screen as a state machine stepped once per frame from mainUpdate. It loads a
 * common resource pack, then loads or creates save data, opens the scene, shows the logo and the
 * auto-save notice, plays a jingle and then title music, and leaves through moveScene once a mode
 * is picked. The states are registered in Awake, and each exec handler returns END while it is
 * still waiting. A finished handler moves on with setState or fsm.next(). _tmpTimer, _jingleId and
 * _bgmName are shared by several states, and playBGM and moveScene can switch the state from
 * outside the per-frame loop.
 */
using UnityEngine;

/// <summary>
/// タイトルシーンのクラスです。
/// </summary>
public class TitleScene : SceneBase
{
	//============================================================
	// constant & static
	//============================================================
	/// <summary>
	/// SE定義です。
	/// </summary>
	private struct SE
	{
		// ジングル.
		public const string JINGLE = "SE_jingle_19";
	}

	/// <summary>
	/// ステート定義
	/// </summary>
	private struct State
	{
		/// <summary>
		/// Each field holds the index that _fsm.add returns in Awake, so all of them are zero until
		/// Awake has run.
		/// </summary>
		public int LOAD_RES;
		public int LOAD_SAVE_DATA;
		public int SAVE_SAVE_DATA;
		public int WAIT_OPEN_SCENE;
		public int POST_WAIT_OPEN_SCENE;
		public int LOGO;
		public int AUTO_SAVE_CAUTION;
		public int CREATE_SAVE_DATA;
		public int START_WAIT;
		public int TITLE_JINGLE;
		public int MAIN;
		public int WAIT_PLAY_BGM;
		public int MOVE_SCENE;
	}

	/// <summary>
	/// ジングルSEのフェード時間.
	/// </summary>
	private const float JINGLE_FADE = 0.5f;

	/// <summary>
	/// シーン開始後の待ち時間.
	/// </summary>
	private const float POST_WAIT_OPEN_SCENE = 0.5f;

	/// <summary>
	/// グランプリモード開幕ムービーの読み込みキー.
	/// </summary>
	public const string GP_OPENING_MOVIE_KEY = "GP_OPENING";

	/// <summary>
	/// 通常タイトル曲.
	/// </summary>
	public const string BGM_STANDARD  = "BGM_sys_title_01";

	/// <summary>
	/// グランプリタイトル曲.
	/// </summary>
	public const string BGM_GRAND_PRIX = "BGM_gra_title";

	/// <summary>
	/// BGMのフェード時間.
	/// </summary>
	public const float BGM_FADE_TIME = 0.2f;

	/// <summary>
	/// タイトル画面上のバージョン表記.
	/// </summary>
	private const string TITLE_VERSION = "1.1";
	
	//============================================================
	// variables
	//============================================================
	[SerializeField]
	private TitleUI						_ui;					// UI

	/// <summary>
	/// State is a struct, so Awake's assignments such as STATE.LOAD_RES = ... write straight into
	/// this field.
	/// </summary>
	private State						STATE;					//!< ステート.
	private FsmSystem					_fsm				= new FsmSystem();

	/// <summary>
	/// Handle to "common_data_pack", set in entryLoadRes and polled in execLoadRes; entryWaitStart
	/// reads its data tables through it.
	/// </summary>
	private IHandle						_commonDataPackHdl;	

	/// <summary>
	/// Set by entryTitleJingle so that moveScene can fade out that one sound.
	/// </summary>
	private int							_jingleId			= SoundManager.INVALID_ID;
	/// <summary>
	/// Countdown shared by POST_WAIT_OPEN_SCENE and WAIT_PLAY_BGM; each of their entry handlers
	/// reloads it.
	/// </summary>
	private float						_tmpTimer;

	/// <summary>
	/// Stays false until exitTitleJingle, so playBGM ignores mode-selection callbacks that arrive
	/// during the logo or the jingle.
	/// </summary>
	private bool						_bgmEnable;
	/// <summary>
	/// Only entryLoadSaveData recomputes this. On the path that returns from another scene that
	/// state is skipped, so the field keeps its initial true.
	/// </summary>
	private bool						_isInitialActivation = true;			//!< 初回起動時かのフラグ.
	/// <summary>
	/// Last BGM key requested; it starts empty, so the first playBGM call with any real key is
	/// accepted.
	/// </summary>
	private string						_bgmName			= string.Empty;


	//============================================================
	// properties
	//============================================================
	/// <summary>
	/// 初回起動時かを取得する.
	/// </summary>
	/// <returns>初回起動時ならtrueを返す.</returns>
	public bool isInitialActivation
	{
		get
		{
			return _isInitialActivation;
		}
	}

	//============================================================
	// functions
	//============================================================	
	/// <summary>
	///	指定のシーンに遷移
	/// </summary>
	/// <returns>実行成功なら<c>true</c>が返る.</returns>
	public bool moveScene( string sceneName )
	{
		// Once MOVE_SCENE is set, later calls return false, so repeated selections never start a
		// second transition.
		if (_fsm.isState(STATE.MOVE_SCENE) ) {
			return false;
		}

		// EventSystemを切る.
		UnityEngine.EventSystems.EventSystem currentEventSystem = UnityEngine.EventSystems.EventSystem.current;
		// Input is turned off before the fade so the UI cannot fire another selection during the
		// transition.
		UIUtility.setInputActive(currentEventSystem, false);

		// ジングルSEを止める.
		SoundManager sound = SoundManager.getInstance();
		sound.stop(_jingleId, JINGLE_FADE);
		// The id is cleared so a later stop call cannot act on a finished or reused sound id.
		_jingleId = SoundManager.INVALID_ID;

		// シーン遷移.
		GameSceneManager scene = GameSceneManager.getInstance();
		scene.moveScene( sceneName, SceneTransition.TransitionType.FADE );
		// execute is called right away instead of waiting for the next mainUpdate; MOVE_SCENE has
		// no handlers, so the machine then idles there.
		_fsm.setState( STATE.MOVE_SCENE );
		_fsm.execute();

		return true;
	}

	/// <summary>
	/// 通常モードでゲームを進める.
	/// </summary>
	public void moveToNormalMode()
	{
		moveScene("MainMenu");
	}

	/// <summary>
	/// グランプリモードでゲームを進める.
	/// </summary>
	public void moveToGrandPrixMode()
	{
		SaveDataManager saveData = SaveDataManager.getInstance();

		// When the flag is up, the opening movie is shown first, with GPMainMenu given as the
		// scene to return to.
		if (saveData.systemData.isUpVariousFlag(SaveDataManager.SystemData.VARIOUS_FLAG.NEED_SHOW_GP_OPENING_MOVIE))
		{
			// グランプリモードの開幕ムービーを再生してから、メインメニューへ遷移する.
			GameSceneManager scene = GameSceneManager.getInstance();
			scene.param.commonMoviePlaySceneParam.setReturnSceneName("GPMainMenu");
			scene.param.commonMoviePlaySceneParam.movieParam.setIndex(0);
			scene.param.commonMoviePlaySceneParam.movieParam.setKey(GP_OPENING_MOVIE_KEY);
			// シーンを開く前に、指定ムービーが見られるかを検査する.
			if (!scene.param.commonMoviePlaySceneParam.isValid())
			{
				// If the movie cannot be played, nothing happens here: the flag stays up, no save
				// starts and no transition is made.
				return;
			}

			// The flag is dropped and a system save is started only after the movie passed
			// isValid, so the movie is shown once.
			saveData.systemData.droptVariousFlag(SaveDataManager.SystemData.VARIOUS_FLAG.NEED_SHOW_GP_OPENING_MOVIE);
			saveData.startSystemSave();

			moveScene("CommonMoviePlay");
		}
		else
		{
			moveScene("GPMainMenu");
		}
	}

	/// <summary>
	/// 招待モードでゲームを進める.
	/// </summary>
	public void moveToInvitedMode()
	{
		// Invited play goes to MainMenu unless isInvitedToGP is set.
		string sceneName = "MainMenu";
		if (isInvitedToGP)
		{
			sceneName = "GPMainMenu";
		}
		moveScene(sceneName);
	}

	/// <summary>
	/// 通常モードを選択した.
	/// </summary>
	public void onSelectStandard()
	{
		// Does nothing before the jingle has ended or when the standard track was the last one
		// requested; see playBGM.
		playBGM(BGM_STANDARD);
	}

	/// <summary>
	/// グランプリをを選択した.
	/// </summary>
	public void onSelectGrandPrix()
	{
		playBGM(BGM_GRAND_PRIX);
	}

	//------------------------------------------------------------
	// シーンの基底関数

	/// <summary>
	/// 初期化処理
	/// </summary>
	protected override void mainStart()
	{
	}

	/// <summary>
	/// 破壊
	/// </summary>
	protected override void mainDestroy()
	{
		base.mainDestroy();
	}

	/// <summary>
	/// 更新関数
	/// </summary>
	protected override void mainUpdate()
	{
		base.mainUpdate();
		// This one call per frame is what drives every state handler.
		_fsm.execute();
	}

	//------------------------------------------------------------
	// 共有のFsmState

	/// <summary>
	/// 起動時の処理.
	/// </summary>
	private void Awake()
	{
		// 13 matches the number of add calls below; keep the two in step when a state is added.
		_fsm.init(13);
		STATE.LOAD_RES					= _fsm.add(new FsmState("loadRes",				 	entryLoadRes,					execLoadRes,					null));
		STATE.LOAD_SAVE_DATA			= _fsm.add( new FsmState( "loadSaveData",			entryLoadSaveData,				execLoadSaveData,				null ) );
		STATE.SAVE_SAVE_DATA			= _fsm.add( new FsmState( "saveSaveData",			entrySaveSaveData,				execSaveSaveData,				null ) );
		STATE.WAIT_OPEN_SCENE			= _fsm.add( new FsmState( "waitOpenScene",			null,							execWaitOpenScene,				null ) );
		STATE.POST_WAIT_OPEN_SCENE		= _fsm.add( new FsmState( "postWaitOpenScene",		entryPostWaitOpenScene,			execPostWaitOpenScene,			null ) );
		STATE.LOGO						= _fsm.add( new FsmState( "logo",					entryLogo,						execLogo,						exitLogo ) );
		STATE.AUTO_SAVE_CAUTION			= _fsm.add( new FsmState( "autoSaveCaution",		entryAutoSaveCaution,			execAutoSaveCaution,			null ) );
		STATE.CREATE_SAVE_DATA			= _fsm.add( new FsmState( "createSaveData",			entryCreateSaveData,			execCreateSaveData,				null ) );
		STATE.START_WAIT				= _fsm.add(new FsmState("startWait",				entryWaitStart,					execWaitStart,					null));
		STATE.TITLE_JINGLE				= _fsm.add(new FsmState("titleJingle",				entryTitleJingle,				execTitleJingle,				exitTitleJingle));
		STATE.MAIN						= _fsm.add(new FsmState("main",						null,							execMain,						null));
		STATE.WAIT_PLAY_BGM				= _fsm.add(new FsmState("waitPlayBGM",				entryWaitPlayBGM,				execWaitPlayBGM,				null));
		// No entry, exec or exit handler: this is the terminal state that moveScene checks for.
		STATE.MOVE_SCENE				= _fsm.add(new FsmState("moveScene",				null,							null,							null));

	}

	/// <summary>
	/// 初期処理: リソースロード.
	/// </summary>
	private void entryLoadRes( FsmSystem fsm )
	{
		// Only starts the load; execLoadRes polls the handle each frame.
		ResourceManager res = ResourceManager.getInstance();
		// このシーンで使う共通パックをロード.
		_commonDataPackHdl = res.load( "common_data_pack" );
	}

	private FsmSystem.ACTION execLoadRes( FsmSystem fsm )
	{
		ResourceManager res = ResourceManager.getInstance();
		// ファイルロードが完了していないとき.
		if( ! res.isLoaded( _commonDataPackHdl ) ) {
			// Returns END every frame until the pack has loaded.
			return FsmSystem.ACTION.END;
		}

		GameSceneManager scene = GameSceneManager.getInstance();

		// 前のシーンがないか、招待による起動なら.
		if( string.IsNullOrEmpty( scene.prevSceneName ) || isInvited )
		{
			// ロードに使用するフェードは黒画面になっているのでそのまま進める
			_fsm.setState( STATE.LOAD_SAVE_DATA );
		}
		// 他のシーンから戻ってきたなら.
		else
		{
			// 黒背景を表示してフェードでシーンを開く
			_fsm.setState( STATE.START_WAIT );
			// initUi runs before initUiBasedSaveData so the UI is set up before the last-played
			// mode is selected on it.
			initUi();
			initUiBasedSaveData();

			if( _ui != null )
			{
				_ui.dispBlackBack();
			}

			// This path skips save loading, the logo and the caution and goes straight to
			// START_WAIT behind a 0.5 s fade.
			scene.open( SceneTransition.TransitionType.FADE, 0.5f, false );
		}

		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// セーブデータのロード: エントリー.
	/// </summary>
	private void entryLoadSaveData(FsmSystem fsm)
	{
		SaveDataManager saveData = SaveDataManager.getInstance();

		// A first launch means no system save data exists yet.
		_isInitialActivation = !saveData.isExistsSystemData();

		initUi();

		// 初回起動時.
		if (_isInitialActivation)
		{
			// On a first launch no load is started; execLoadSaveData upgrades the data version and
			// opens the scene instead.
			return;
		}

		saveData.startLoadAll();
	}

	/// <summary>
	/// セーブデータのロード: 実行.
	/// </summary>
	private FsmSystem.ACTION execLoadSaveData( FsmSystem fsm )
	{
		// デフォルトはフェード.
		SceneTransition.TransitionType type = SceneTransition.TransitionType.FADE;
		// The transition type chosen here is used by both scene.open calls below.
		if( isInvited ) {
			// 招待はスライド.
			type = SceneTransition.TransitionType.SLIDE;
		}

		GameSceneManager scene = GameSceneManager.getInstance();
		SaveDataManager saveData = SaveDataManager.getInstance();

		// 初回起動時.
		if (_isInitialActivation)
		{
			// セーブデータのバージョンを最新版に上げる
			saveData.initBySaveDataVersion();

			initUiBasedSaveData();

			// シーンを開く.
			scene.open(type, 0.5f, false);
			// The first-launch branch opens the scene at once, without waiting for any save work.
			fsm.setState(STATE.WAIT_OPEN_SCENE);

			return FsmSystem.ACTION.CONTINUE;
		}

		// セーブデータのロード未了を確認.
		if (saveData.isWorking || scene.isDispSaveIcon)
		{
			// Waits while the save manager is busy or the save icon is still on screen.
			return FsmSystem.ACTION.END;
		}

		SoundManager sound = SoundManager.getInstance();
		// Stored volumes are applied before the jingle or any BGM plays in this scene.
		sound.setMasterVolume("BGM", saveData.systemData.bgmVolume, -1.0f);
		sound.setMasterVolume("SE", saveData.systemData.seVolume, -1.0f);
		sound.setMasterVolume("VOICE", saveData.systemData.voiceVolume, -1.0f);

		InputAdapter input = InputAdapter.getInstance();
		input.isVibratable = saveData.systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.VIBRATION);

		initUiBasedSaveData();

		// Story state comes from the save when one exists; otherwise the default story data is
		// built.
		if (saveData.isExistsStoryData())
		{
			StoryManager story = StoryManager.getInstance();
			story.setFromSaveDataAll(saveData.storyData);
		}
		// セーブデータがないときは初期データを生成.
		else {
			initDefaultStoryData();
		}

		// セーブデータのバージョンが古いとき.
		if (saveData.isUpdatedSaveDataVersion)
		{
			// When the data version was upgraded, the scene is not opened here but left to the
			// next state; the up-to-date branch below opens it directly.
			fsm.next();
		}
		// セーブデータのバージョンが最新のとき.
		else {
			scene.open(type, 0.5f, false);
			fsm.setState(STATE.WAIT_OPEN_SCENE);
		}

		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// セーブデータのセーブ: エントリー.
	/// </summary>
	private void entrySaveSaveData(FsmSystem fsm)
	{
		SaveDataManager saveData = SaveDataManager.getInstance();

		// With story data present everything is saved; otherwise only the system data is saved.
		if (saveData.isExistsStoryData())
		{
			saveData.startSaveAll();
		}
		else
		{
			saveData.startSystemSave();
		}
	}

	/// <summary>
	/// セーブデータのセーブ: 実行.
	/// </summary>
	private FsmSystem.ACTION execSaveSaveData( FsmSystem fsm )
	{
		SaveDataManager saveData = SaveDataManager.getInstance();
		GameSceneManager scene = GameSceneManager.getInstance();

		// セーブデータのセーブが未了を確認.
		if ( saveData.isWorking || scene.isDispSaveIcon ) {
			// Waits, like the load state, until saving has finished and the save icon is gone.
			return FsmSystem.ACTION.END;
		}

		// フェード一致のシーン開始.
		scene.open( SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false );

		// The scene is opened and the state advanced in the same call, after the save has
		// finished.
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// シーン開始待ち
	/// </summary>
	private FsmSystem.ACTION execWaitOpenScene( FsmSystem fsm )
	{
		GameSceneManager scene = GameSceneManager.getInstance();
		// Returns END each frame until scene.isWait becomes true.
		if( !scene.isWait )
		{
			return FsmSystem.ACTION.END;
		}
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// シーン開始後の待ち: エントリー.
	/// </summary>
	private void entryPostWaitOpenScene( FsmSystem fsm )
	{
		// 0.5 s delay; at 60 fps, where deltaTime is about 0.0167, this lasts about 30 frames.
		_tmpTimer = POST_WAIT_OPEN_SCENE;
	}

	/// <summary>
	/// シーン開始後の待ち
	/// </summary>
	private FsmSystem.ACTION execPostWaitOpenScene( FsmSystem fsm )
	{
		// Uses Unity's Time.deltaTime, whereas execWaitPlayBGM uses TimeAdapter.
		_tmpTimer -= Time.deltaTime;

		// 指定時間が経過していなければ.
		if (0.0f < _tmpTimer)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// ロゴ表示: エントリー.
	/// </summary>
	private void entryLogo( FsmSystem fsm )
	{
		// View反映より前に行う必要がある.
		ContentManager content = ContentManager.getInstance();
		// Runs before either early exit, so content init starts even with no UI or an invited
		// launch.
		content.startInit();

		// UIなしの場合は次へ.
		if ( _ui == null ) {
			// With no UI there is no logo to wait for.
			fsm.next();
			return;
		}

		// 招待による起動ならば.
		if ( isInvited ) {
			// セーブデータ作成へ進める.
			fsm.setState( STATE.CREATE_SAVE_DATA );
			return;
		}

		// ロゴを表示開始.
		_ui.dispStartLogo();
	}

	/// <summary>
	/// ロゴ表示実行
	/// </summary>
	private FsmSystem.ACTION execLogo( FsmSystem fsm )
	{
		// Waits for as long as the logo is still displayed.
		if ( _ui != null &&	_ui.isDispLogo() ) {
			return FsmSystem.ACTION.END;
		}

		SteamManager steam = SteamManager.getInstance();
		if (steam != null)
		{
			// Clears the quit prohibition, then waits until AppQuitState is READY; with no
			// SteamManager instance the check is skipped.
			steam.AppQuitProhibit = false;
			if (steam.AppQuitState != SteamManager.EAppQuitState.READY)
			{
				return FsmSystem.ACTION.END;
			}
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// ロゴ表示: 終了.
	/// </summary>
	private void exitLogo( FsmSystem fsm )
	{
	}

	/// <summary>
	/// 自動セーブの説明表示: エントリー.
	/// </summary>
	private void entryAutoSaveCaution( FsmSystem fsm )
	{
		// With no UI no caution is shown, and execAutoSaveCaution moves on at once.
		if ( _ui != null ) {
			// 表示を開始.
			_ui.dispStartAutoSaveCaution();
		}
	}

	/// <summary>
	/// 自動セーブの説明表示実行
	/// </summary>
	private FsmSystem.ACTION execAutoSaveCaution( FsmSystem fsm )
	{
		// 招待による起動ならば.
		if ( isInvited ) {
			// 説明表示を終了して次へ.
			_ui.dispEndAutoSaveCaution();
			fsm.next();
			return FsmSystem.ACTION.END;
		}

		// UIの表示中なら待つ.
		if ( _ui != null &&	_ui.isDispAutoSaveCaution() ) {
			// Waits for as long as the caution is still displayed.
			return FsmSystem.ACTION.END;
		}

		// 次に進める.
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// セーブデータ作成: エントリー.
	/// </summary>
	private void entryCreateSaveData( FsmSystem fsm )
	{
		SaveDataManager saveData = SaveDataManager.getInstance();

		// Only a first launch writes the new system data here.
		if( !_isInitialActivation ) {
			return;
		}

		saveData.startSystemSave();
	}

	/// <summary>
	/// セーブデータ作成: 実行.
	/// </summary>
	private FsmSystem.ACTION execCreateSaveData( FsmSystem fsm )
	{
		if( !_isInitialActivation ) {
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		SaveDataManager saveData = SaveDataManager.getInstance();
		if( saveData.isWorking ) {
			return FsmSystem.ACTION.END;
		}
		// Default story data is built only after the system save has finished.
		initDefaultStoryData();

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// 開始待ち: エントリー.
	/// </summary>
	private void entryWaitStart( FsmSystem fsm )
	{
		CharacterDataManager character = CharacterDataManager.getInstance();
		ResourceManager res = ResourceManager.getInstance();

		// DLC usability is initialised before the loop below marks extra characters as buyable.
		character.initDlcCharacterUsable();

		// If either table is missing, the loop is skipped and no character is marked as buyable.
		PermitPurchaseCharacterAtApplicationStartupDataTable permitPurchaseCharacterAtApplicationStartupDataTable = res.getAsset<PermitPurchaseCharacterAtApplicationStartupDataTable>(_commonDataPackHdl, "PermitPurchaseCharacterAtApplicationStartupDataTable");
		ProductDataTable productDataTable = res.getAsset<ProductDataTable>(_commonDataPackHdl, "ProductDataTable_pf04");
		if (permitPurchaseCharacterAtApplicationStartupDataTable != null && productDataTable != null)
		{
			// The product table is set up before the lookups and released by destroyTable after
			// the loop.
			productDataTable.initTable();
			// An entry is skipped when it is null, when its charaKey has no DLC character info,
			// when no CHARACTER product exists for that id, or when the character is already
			// buyable; every other entry is made buyable.
			for (int i = 0; i < permitPurchaseCharacterAtApplicationStartupDataTable.permitPurchaseCharacterAtApplicationStartupDataCount; i++)
			{
				PermitPurchaseCharacterAtApplicationStartupDataTable.PermitPurchaseCharacterAtApplicationStartupData data = permitPurchaseCharacterAtApplicationStartupDataTable.getPermitPurchaseCharacterAtApplicationStartupData(i);
				if (data == null)
				{
					continue;
				}

				CharacterInfoDataTable.CharacterInfoData characterInfoData = character.getCharacterInfo(CharacterInfoTypedef.CONTENT_TYPE.DLC, data.charaKey);
				if (characterInfoData == null)
				{
					continue;
				}

				if( !productDataTable.isExistByProductTypeAndProductReferenceId(ProductTypedef.TYPE.CHARACTER, characterInfoData.charId) )
				{
					continue;
				}

				if( character.isBuyableCharacter(characterInfoData) )
				{
					continue;
				}

				character.toBuyableCharacter(characterInfoData);
			}
			productDataTable.destroyTable();
		}
	}
	
	/// <summary>
	/// 開始待ち: 実行.
	/// </summary>
	private FsmSystem.ACTION execWaitStart( FsmSystem fsm )
	{
		// 招待による起動ならば.
		if( isInvited ) {
			// 直接メインメニューを表示.
			moveToInvitedMode();
			// moveToInvitedMode sets MOVE_SCENE, so the title jingle and music are never reached
			// on this path.
			return FsmSystem.ACTION.END;
		}

		// UIあるなら.
		if( _ui != null ) {
			// タイトルロゴを表示.
			_ui.dispTitleLogo();
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// タイトルジングル-表示: エントリー.
	/// </summary>
	private void entryTitleJingle( FsmSystem fsm )
	{
		// The id is kept so execTitleJingle can poll it and moveScene can stop it.
		_jingleId = SoundManager.getInstance().play(SE.JINGLE, -1.0f);
	}

	/// <summary>
	/// タイトルジングル-表示: 実行.
	/// </summary>
	private FsmSystem.ACTION execTitleJingle( FsmSystem fsm )
	{
		// Waits until the jingle has finished playing.
		if 	( SoundManager.getInstance().isPlaying(_jingleId)){
			return FsmSystem.ACTION.END;
		}
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// タイトルジングル-表示: 終了.
	/// </summary>
	private void exitTitleJingle( FsmSystem fsm )
	{
		// Set before playBGM, which drops requests while this is false.
		_bgmEnable = true;

		// ラストプレイモードでタイトル曲切り替え.
		LastPlayInfoAdapter lastPlayInfo = LastPlayInfoAdapter.getInstance();
		// GRAND_PRIX picks the GP track; every other mode falls to the standard track. playBGM
		// then switches the machine to WAIT_PLAY_BGM.
		switch (lastPlayInfo.getGameMode())
		{
		case GamePlayInfoDef.GAME_MODE.GRAND_PRIX:
			playBGM(BGM_GRAND_PRIX);
			break;
		case GamePlayInfoDef.GAME_MODE.STANDARD:
		default:
			playBGM(BGM_STANDARD);
			break;
		}
	}

	/// <summary>
	/// メイン: 実行.
	/// </summary>
	private FsmSystem.ACTION execMain( FsmSystem fsm )
	{
		// 招待による起動ならば.
		if( isInvited ) {
			// 直接メインメニューを表示.
			moveToInvitedMode();
			return FsmSystem.ACTION.END;
		}
		// MAIN only idles; leaving it takes a moveTo call from the UI, a playBGM call, or an
		// invited launch.
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 数フレーム待ってからBGMを切り替える.
	/// </summary>
	private void entryWaitPlayBGM( FsmSystem fsm )
	{
		// A zero start means the first exec already finds the timer at or below zero, so the BGM
		// changes on that frame.
		_tmpTimer = 0.0f;
	}

	private FsmSystem.ACTION execWaitPlayBGM( FsmSystem fsm )
	{
		TimeAdapter time = TimeAdapter.getInstance();

		_tmpTimer -= time.deltaTime;

		// 指定時間が経過していなければ.
		if (0.0f < _tmpTimer)
		{
			return FsmSystem.ACTION.END;
		}

		SoundManager sound = SoundManager.getInstance();
		// Fades to the track last stored by playBGM over BGM_FADE_TIME, 0.2 s.
		sound.changeBGM(_bgmName, BGM_FADE_TIME);

		// Always returns to MAIN, whichever state was active when playBGM was called.
		fsm.setState(STATE.MAIN);

		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// ストーリーの初期データの初期化.
	/// </summary>
	private void initDefaultStoryData()
	{
		SaveDataManager saveData = SaveDataManager.getInstance();
		CharacterDataManager character = CharacterDataManager.getInstance();

		SaveDataManager.StoryData storyDatas = saveData.storyData;

		// Each story character slot i gets the i-th sorted character and the top knot at total
		// index 0.
		for( int i = 0; i < storyDatas.characterDatas.Length; ++i ) {

			CharacterDataManager.CharacterID characterId = new CharacterDataManager.CharacterID(character.getCharacterInfoFromSorted(i));
			CharacterDataManager.TopKnotID topKnotId = new CharacterDataManager.TopKnotID(character.getTopKnotInfoByTotalIndex(0));
				
			// contentType is narrowed to sbyte for the save struct.
			storyDatas.characterDatas[i].characterId.set((sbyte)characterId.contentType, characterId.characterId);
			storyDatas.characterDatas[i].topKnotId.set((sbyte)topKnotId.contentType, topKnotId.topKnotId);
		}

		StoryManager story = SingletonBase< StoryManager >.getInstance();

		// プレイヤー情報を初期化.
		if( story.playerInfos != null ) {
			// Player infos are reset only when the array exists.
			for( int i = 0; i < story.playerInfos.Length; ++i ) {
				story.playerInfos[i].init();
			}
		}
		story.setDefaultDifficulty();
		// 初期は最初のワールドをセット.
		story.setWorldId( 1, 0 );

		// 開始ストーリーのロードキーデータをセット.
		story.initStoryFlowId();
	}

	/// <summary>
	/// Uiを初期化.
	/// </summary>
	private void initUi()
	{
		if( _ui == null ) {
			return;
		}

		// Uiにバージョン情報セット.
		string version = string.Empty;
		// The UI shows the fixed TITLE_VERSION string.
		version = TITLE_VERSION;

		// Uiに言語をセット.
		string lang = LocaleManager.getLanguageCode();

		// The UI receives this scene together with the language code and the version string.
		_ui.init( this, lang, version );
	}

	/// <summary>
	/// セーブデータに基づいてUiを初期化.
	/// </summary>
	private void initUiBasedSaveData()
	{
		if ( _ui == null ) {
			return;
		}

		// Only GRAND_PRIX preselects GP mode; STANDARD and every other mode preselect standard.
		switch (LastPlayInfoAdapter.getInstance().getGameMode())
		{
		case GamePlayInfoDef.GAME_MODE.GRAND_PRIX:
			_ui.setStartSelectGrandPrixMode();
			break;
		case GamePlayInfoDef.GAME_MODE.STANDARD:
			_ui.setStartSelectStandardMode();
			break;
		default:
			_ui.setStartSelectStandardMode();
			break;
		}
	}

	/// <summary>
	/// BGMを再生する.
	/// </summary>
	/// <param name="name">BGMのキー</param>
	private void playBGM(string name)
	{
		// Example: calling onSelectGrandPrix twice makes the second call find _bgmName equal to
		// BGM_GRAND_PRIX and return, so the music does not restart.
		if (!_bgmEnable || _bgmName == name)
		{
			return;
		}
		_bgmName = name;
		// Forces WAIT_PLAY_BGM from whatever state is current and runs it at once; that state
		// changes the BGM and hands back to MAIN.
		_fsm.setState(STATE.WAIT_PLAY_BGM);
		_fsm.execute();
	}

	/// <summary>
	/// 招待時の処理.
	/// </summary>
	protected override void onInvitation()
	{

	}
}
