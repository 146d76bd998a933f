/*
 * Runs the game's startup as one coroutine started from Start: singleton managers are brought up
 * in a fixed order, and then the Title scene is loaded. Each asynchronous step is polled once per
 * frame with yield return null. Managers whose init returns an IEnumerator are stepped through by
 * hand, and each value they yield is passed on, so their waits happen inside this coroutine. Save
 * data is loaded before the resource manager is set up, so a language stored in the save decides
 * the language code used for loading assets. The save icon is shown while the save is read, and
 * the scene change waits until the icon is inactive.
 */
using System.Collections;
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// エントリーシーン.
/// </summary>
public class EntryScene : MonoBehaviour
{
	//=========================================================================
	// 定数
	//=========================================================================
	// アセットファイル群を取得する際に手掛かりとなるマニフェスト名
	private const string MANIFEST_NAME = "steam";

	/// <summary>
	/// Assetsの配置先ルートパス.
	/// </summary>
	private const string ASSETS_PATH = "/InAppAssets/steam/";

	/// <summary>
	/// 共通サウンドパックのパス.
	/// </summary>
	private static readonly string[] COMMON_SOUND_PACKS =
	{
		"sound/snd_se_sys_cmn_pack",
		"sound/bgm/snd_bgm_sys_cmn_pack",
		"sound/snd_se_btl_cmn_pack",
	};

	//=========================================================================
	// Unityアタッチ変数
	//=========================================================================

	/// <summary>
	/// セーブアイコン.
	/// </summary>
	[SerializeField] private SaveIcon _saveIcon;

	//=========================================================================
	// フィールド変数
	//=========================================================================
	/// <summary>
	/// 再起動フラグ.
	/// </summary>
	protected static bool _reboot = false;

	//=========================================================================
	// 関数
	//=========================================================================
	/// <summary>
	/// 再起動
	/// </summary>
	public static bool Reboot { get { return _reboot; } }
	protected bool skipInviteEngage = false;

    // WIN32APIのGetKeyStateをインポート
    [DllImport("user32.dll", SetLastError = false)]
    private static extern short GetKeyState(int nVirtKey);

	//---------------------------------------------------------
	/// <summary>
	/// Unityの起動処理判定前に呼ばれる.
	/// </summary>
	/// <remarks>起動処理判定前！注意注意！</remarks>
	private void Awake()
	{

	}
	//---------------------------------------------------------
	/// <summary>
	/// 開始処理.
	/// </summary>
	/// <remarks>ゲームの開始処理はここで行う！</remarks>
	private void Start()
	{
		// Startup runs as a coroutine so the waits below can span many frames without blocking
		// Unity's main loop.
		StartCoroutine(init());
	}
	//---------------------------------------------------------
	/// <summary>
	/// ゲーム開始処理.
	/// </summary>
	/// <remarks>ゲームの開始はここから！</remarks>
	private IEnumerator init()
	{
		ItemEffect.initStatic();
		VibrationUtility.initStatic();
		BlockController.initStatic();

		// 初回アクセス時は「通常」状態。
		MessageReciever.init();
		MessageReciever.setMode(MessageReciever.MODE.NOMAL);

		//--- AccountManageからスタート ---
		// アカウント設定usが最初に初期化されないとセーブデータの読み込みにエラーが出る

		AccountManager account =
			SingletonBaseWithGameObject<AccountManager>.getInstance();
		account.init();

		// Add-on content is initialised after the account and before the save data manager, which
		// is handed the account's uid.
		AddOnContentManager aoc = SingletonBase<AddOnContentManager>.getInstance();
		aoc.init();

		// ・セーブデータの初期化
		SaveDataManager sdMgr =
			SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		sdMgr.init(account.getUid());

		// セーブデータ初期化処理を登録した箇所で登録したinit.csを呼びたいので、
		// init.csから各ジャンルに対してセーブデータ初期化処理を登録させる
		SaveDataUtility.registerInitSaveDataProcToSaveDataManager(sdMgr);

		// セーブデータの読み込み
		if (sdMgr.isExistsSystemData()) {
			// The icon is shown only while an existing save is read; without system data this
			// whole block is skipped, including the language override.
			dispSaveIcon(true);

			sdMgr.startLoadAll();
			// isWorking is checked every frame, so the code below reads systemData only after
			// startLoadAll has finished.
			while (sdMgr.isWorking) {
				yield return null;
			}

			dispSaveIcon(false);
			
			// A stored value of 255 leaves language choice to LocaleManager. Any other value is
			// cast to LocaleManager.LANGUAGE and forced, which also fixes the code later passed to
			// the resource manager.
			if (sdMgr.systemData.language != 255) {
				LocaleManager.setForcedLanguageSpecification(LocaleManager.toLanguageCode((LocaleManager.LANGUAGE)sdMgr.systemData.language));
			}
		}

		// Shift押しながら起動で初期化
		int VK_SHIFT = 0x10;
		// GetKeyState sets the sign bit while a key is down, so a negative result means Shift is
		// held when the coroutine reaches this point.
		if (GetKeyState(VK_SHIFT) < 0) {
			sdMgr.systemData.initSteamSettings(true);
		}
		// 設定されている解像度がデスクトップの最大解像度を超えている場合は調整する
		else {
			// Compares the window size with the current desktop mode. For example, a 2560x1440
			// window on a 1920x1080 desktop is reset to 1280x720, keeping the current full-screen
			// flag.
			if (Screen.width > Screen.currentResolution.width || Screen.height > Screen.currentResolution.height) {
				Screen.SetResolution(1280, 720, Screen.fullScreen);
			}
		}

		// Runs after either branch, so settings just reset by the Shift start are applied at once.
		sdMgr.systemData.applySteamSettings((SaveDataManager.SystemData.APPLY_STEAM_SETTING_FLAG)0xFE,false);//ボタンアジャストはApplyしない
		//--- フレームレートを初期化 ---
		{
			TimeAdapter timeAdapter = SingletonBase<TimeAdapter>.getInstance();

			// 設定を60FPS固定に
			timeAdapter.setMode(TimeAdapter.MODE.FIX_60);
		}

		//--- 乱数管理の初期化 ---
		{
			RandomManager randMgr = SingletonBase<RandomManager>.getInstance();
			randMgr.init();
		}

		//--- ネットワークマネージャ初期化 ---
		// 待たなくてはならない処理でもないように見えるが、
		// GameObject[NetworkPlayerStatus]関連でBattleControllerが必要なので
		// 事前に作成しておく。
		NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		//--- SteamManager初期化 ---
		{
            SingletonBaseWithGameObject<SteamManager>.getInstance().init();

		}



		ResourceManager resMgr =
			SingletonBaseWithGameObject<ResourceManager>.getInstance();
		string lCode = LocaleManager.getLanguageCode();
		// Only the current language code is passed, so the language must already be final here;
		// assets are looked up under the StreamingAssets path.
		resMgr.init(Application.streamingAssetsPath + ASSETS_PATH, new string[] { lCode });

		// No pack is requested until isLoadedManifest reports true.
		resMgr.loadManifest(MANIFEST_NAME);
		while (resMgr.isLoadedManifest() == false)
		{
			yield return null;
		}
		//---------------------------------------------------------

		//--- シェーダ読み込み ---
		IHandle shaderPackHdl = resMgr.load("shader_pack");
		// Packs are loaded one at a time, each awaited before the next is requested: shaders,
		// common, common data, then locale.
		while (resMgr.isLoaded(shaderPackHdl) == false)
		{
			yield return null;
		}

		//--- 各ゲームモード共通データの読み込み ---
		IHandle commonResHdl = resMgr.load("common_pack");

		while (resMgr.isLoaded(commonResHdl) == false)
		{
			yield return null;
		}
		//---------------------

		IHandle commonDataResHdl = resMgr.load("common_data_pack");

		while (resMgr.isLoaded(commonDataResHdl) == false)
		{
			yield return null;
		}
		//---------------------

		//--- 言語ファイルの非同期読み込み ---
		IHandle locHdl = resMgr.load("locale_pack");

		while (resMgr.isLoaded(locHdl) == false)
		{
			yield return null;
		}

		// The sound manager starts only after the locale pack has loaded. Its settings pack must
		// finish loading before the common sound packs are requested.
		SoundManager sndMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		sndMgr.init();
		sndMgr.loadSettings("sound/snd_settings_pack");
		while (sndMgr.isLoadedSettings() == false)
		{
			yield return null;
		}

		sndMgr.loadPacks(COMMON_SOUND_PACKS);
		// isLoadedPack is asked about the whole array, so this waits for all three common packs.
		while (sndMgr.isLoadedPack(COMMON_SOUND_PACKS) == false)
		{
			yield return null;
		}


		LocaleManager localeMgr = SingletonBase<LocaleManager>.getInstance();

		// Each step of LocaleManager.init is passed on by yielding itr.Current, so whatever the
		// nested routine yields reaches Unity as if this coroutine had yielded it.
		IEnumerator itr = localeMgr.init();
		while (itr.MoveNext())
		{
			yield return itr.Current;
		}

		

		//--- シーン管理マネージャは特殊なので初期化を待つ ---
		GameSceneManager gameSceneManager =
			SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		
		// On an invitation reset, isOpenUserPolicy is read before init and written back after it,
		// so the earlier value survives. After any other reset, init's value stands.
		if(SceneBase.ResetType == SceneBase.ResetMessageType.Invitation){
			bool openUserPolicy = gameSceneManager.param.isOpenUserPolicy;
			gameSceneManager.init();
			gameSceneManager.param.isOpenUserPolicy = openUserPolicy;
		}else{
			gameSceneManager.init();
		}
		//---------------------------------

		//--- 外部定義データの初期化 ---
		DefineManager defineMgr = SingletonBase<DefineManager>.getInstance();
		// The data managers below run in strict sequence, each to completion before the next
		// starts: defines, characters, maps, story, league, then emblems.
		itr = defineMgr.init();

		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
		//------------------------------

		//--- キャラクタデータ初期化 ---
		CharacterDataManager cdMgr = SingletonBase<CharacterDataManager>.getInstance();
		itr = cdMgr.init();

		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
		//------------------------------

		//--- マップデータ初期化 ---
		MapDataManager mapMgr = SingletonBase<MapDataManager>.getInstance();
		itr = mapMgr.init();

		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
		//------------------------------


		//--- ストーリーデータ初期化 ---
		StoryManager stryMgr = SingletonBase<StoryManager>.getInstance();
		itr = stryMgr.init();

		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
		//------------------------------

		//--- リーグ戦データ初期化 ---
		LeagueManager lMgr = SingletonBase<LeagueManager>.getInstance();
		itr = lMgr.init();

		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
		//--------------------------

		//--- 称号データ初期化 ---
		EmblemDataManager embMgr = SingletonBase<EmblemDataManager>.getInstance();
		itr = embMgr.init();

		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
		//------------------------------

		if (!_reboot)
		{
			// Trophy setup is skipped while _reboot is true.
			TrophyManager trpMgr =
			SingletonBaseWithGameObject<TrophyManager>.getInstance();
			itr = trpMgr.init();

			while (itr.MoveNext())
			{
				yield return itr.Current;
			}
		}

		//--- セーブデータマネージャーから状態変化通知登録 ---
		sdMgr.setDataAccessListener(gameSceneManager);

		// The scene change waits on the icon GameObject's activeSelf, not on the earlier undisp
		// call. With no icon assigned, isDispSaveIcon returns false and the loop ends at once.
		while (isDispSaveIcon())
		{
			yield return null;
		}

		// Title is the first scene after startup and is entered with a fade.
		gameSceneManager.moveScene("Title", SceneTransition.TransitionType.FADE);
	}

	#region UpdateMethods
	#endregion

	//---------------------------------------------------------
	#region privateMethods
	/// <summary>
	/// セーブアイコンの表示切り替え.
	/// </summary>
	/// <param name="isDisp">表示か.</param>
	private void dispSaveIcon(bool isDisp)
	{
		// A missing icon is allowed; showing and hiding then do nothing.
		if (_saveIcon == null)
		{
			return;
		}

		if (isDisp == true)
		{
			_saveIcon.disp();
		}
		else
		{
			_saveIcon.undisp();
		}
	}

	/// <summary>
	/// セーブアイコンが表示中か.
	/// </summary>
	/// <returns>trueで表示中</returns>
	private bool isDispSaveIcon()
	{
		if (_saveIcon == null)
		{
			return false;
		}

		// Only the icon's own active flag is checked; whether its parents are active is not.
		return _saveIcon.gameObject.activeSelf;
	}
	#endregion
	//---------------------------------------------------------
}
