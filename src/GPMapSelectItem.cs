/*
 * Displays one map entry: a rule icon, the rule name, the map name and a thumbnail fetched through
 * ResourceManager. setMapInfo fills the labels, releases the previous thumbnail and enters the
 * load state. Update steps the state machine every frame, and the load state polls until the pack
 * is loaded, assigns the sprite and returns to wait. The loading screen appears on entering load
 * and disappears on leaving it. The handle is unloaded on the next setMapInfo or on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// マップ選択アイテムクラス.
/// </summary>
public class GPMapSelectItem : MonoBehaviour
{
    //==============================================================
    // 変数(in constructor).
    //==============================================================
    /// <summary>ステートステートID.</summary>
    private State STATE;

	/// <summary>ステートシステムクラスのインスタンス.</summary>
	private FsmSystem _fsm = new FsmSystem();

    //==============================================================
    // 変数(SerializeField)
    //==============================================================
    /// <summary>マップ名.</summary>
    [SerializeField] private LocaleString _mapName = null;
    /// <summary>ルール名.</summary>
    [SerializeField] private LocaleString _ruleName = null;
    /// <summary>ルールアイコン.</summary>
    [SerializeField] private Image[] _ruleIcons = null;
    /// <summary>マップ画像.</summary>
    [SerializeField] private Image _mapThumbnail = null;
    /// <summary>ローディング画像オブジェク.</summary>
    [SerializeField] private GameObject _LoadingScreen = null;

    //==============================================================
    // 変数.
    //==============================================================
    /// <summary>マップサムネイルパス.</summary>
    private string _mapThumbnailPath = string.Empty;
    /// <summary>マップサムネイルパック.</summary>
    private string _mapThumbnailPack = string.Empty;
    /// <summary>マップサムネイルリソースハンドル.</summary>
    private IHandle _mapThumbnailResHdl;

    //==============================================================
    // 定数.
    //==============================================================
    /// <summary>ルールネーム順番別ロケール.</summary>
    private static readonly int[] ruleLocales = new int[]{
        1324, // 「バトル」ルール名.
        1325, // 「クリスタルブレイク」ルール名.
		1326, // 「クリスタルブレイク(クラシック)」ルール名.
		1327, // 「エスコート」ルール名.
	};

    //==============================================================
    // パブリック関数.
    //==============================================================
    /// <summary>
    /// マップ情報を設定.
    /// </summary>
    /// <param name="mapInfo">マップ情報.</param>
    public void setMapInfo(GPMapInfoDataTable.GPMapInfoData mapInfo)
    {
        if (mapInfo == null) {
            return;
        }

        // The rule type serves as an index into both _ruleIcons and ruleLocales, so both arrays
        // are ordered by the enum's integer values.
        int ruleType = (int)mapInfo.ruleType;

        // ルールアイコンの有効化.
        for (int i = 0; i < _ruleIcons.Length; ++i) {
            Image ruleIcon = _ruleIcons[i];
            if (ruleIcon == null) {
                continue;
            }

            // Only the icon at the rule type's position is enabled. A rule type outside the array
            // disables every icon.
            ruleIcon.enabled = (ruleType == i);
        }

        // ルール名称を設定.
        if (ruleLocales.isValidIndex(ruleType) && _ruleName != null) {
            _ruleName.setLocaleString(ruleLocales[ruleType], null);
        }

        // マップ名称を設定.
        if (_mapName != null) {
            _mapName.setLocaleString(mapInfo.mapNameLocaleKey, null);
        }

        // release must run before the new path and pack are stored, because it clears both fields
        // along with unloading the previous handle.
        release();

        _mapThumbnailPath = mapInfo.thumbnailPath;
        _mapThumbnailPack = mapInfo.thumbnailPack;

        // Entering load requests the thumbnail pack. The sprite itself is assigned later, from
        // Update.
        _fsm.setState(STATE.LOAD);

        _fsm.execute();
    }

    //==============================================================
    // 関数.
    //==============================================================
    /// <summary>
    /// 起動.
    /// </summary>
    private void Awake()
    {
        // fsm初期化.
        _fsm.init(2);

        // WAIT has no handlers and serves as the idle state between loads.
        STATE.WAIT = _fsm.add(new FsmState("wait", null, null, null));
        STATE.LOAD = _fsm.add(new FsmState("load", entryLoad, execLoad, exitLoad));

        _fsm.execute();
    }

    /// <summary>
    /// 更新.
    /// </summary>
    private void Update()
    {
        // Stepping every frame is what lets execLoad poll the load handle.
        _fsm.execute();
    }

    /// <summary>
	/// 削除前処理.
	/// </summary>
	private void OnDestroy()
	{
        release();
	}

    /// <summary>
    /// ロード状態への遷移.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    private void entryLoad(FsmSystem fsm)
    {
        if (_LoadingScreen != null) {
            // Stays visible until exitLoad runs, which happens once the thumbnail has been
            // assigned.
            _LoadingScreen.SetActive(true);
        }

        ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

        // An empty pack name leaves the handle null, and execLoad treats a null handle as not
        // loaded.
        _mapThumbnailResHdl = string.IsNullOrEmpty(_mapThumbnailPack) ? null
            : resourceManager.load(_mapThumbnailPack);
    }

    /// <summary>
    /// ロード状態の実行.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    /// <returns>処理の結果を返す.</returns>
    private FsmSystem.ACTION execLoad(FsmSystem fsm)
    {
        ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

        // Returns END without changing state while the handle is missing or not yet loaded, so the
        // same check repeats on the next Update.
        if (_mapThumbnailResHdl == null || !resourceManager.isLoaded(_mapThumbnailResHdl)) {
            return FsmSystem.ACTION.END;
        }

        if (_mapThumbnail != null) {
            _mapThumbnail.sprite = resourceManager.getAsset<Sprite>(_mapThumbnailResHdl, _mapThumbnailPath);
        }

        // Switching to WAIT runs exitLoad, which hides the loading screen. CONTINUE is returned
        // after the state change.
        _fsm.setState(STATE.WAIT);

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// ロード状態からの脱出.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    private void exitLoad(FsmSystem fsm)
    {
        if (_LoadingScreen != null) {
            _LoadingScreen.SetActive(false);
        }
    }

    /// <summary>
    /// リソース解放.
    /// </summary>
    private void release()
    {
        ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        // When no manager instance is returned, nothing is unloaded and the path and pack are left
        // as they are.
        if (resourceManager == null) {
            return;
        }

        if (_mapThumbnailResHdl != null) {
            resourceManager.unload(_mapThumbnailResHdl);
            // Nulling the handle after unloading keeps a second release, such as OnDestroy after
            // setMapInfo, from unloading it again.
            _mapThumbnailResHdl = null;
        }

        _mapThumbnailPath = string.Empty;
        _mapThumbnailPack = string.Empty;
    }

    //==============================================================
    // 型定義.
    //==============================================================
	/// <summary>ステート定義.</summary>
	protected struct State
	{
        /// <summary>
        /// Filled in Awake with the indices returned by FsmSystem.add.
        /// </summary>
        public int WAIT;
        public int LOAD;
	}
}
