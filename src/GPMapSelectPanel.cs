/*
 * Runs the map selection panel: a carousel of map items for the current rule type, with page icons
 * and left/right arrows. init reads the rule type, builds per-rule map tables (requesting every
 * thumbnail pack) and counts usable maps, which sets how many page icons and arrows appear. Each
 * left or right move plays slide animations, steps cyclically over usable maps, shows the new map
 * on the incoming item and blocks input until an animation event arrives. setStageInfo writes the
 * chosen map and rule settings into GameSceneManager's parameters.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// マップ選択パネルクラス.
/// </summary>
public partial class GPMapSelectPanel : PanelButtonSelector, OnMoveMenuItem.IOnMoveListener, UIAnimationEvent.IUIAnimationEventListener
{
    //==============================================================
    // 変数(SerializeField)
    //==============================================================
    /// <summary>ステートステートID.</summary>
    private State STATE;
    /// <summary>アニメータ矢印.</summary>
    [SerializeField] private ArrowAnimators _arrows = null;
    /// <summary>マップ選択アイテム画像たち.</summary>
    [SerializeField] private OnMoveMenuItem[] _mapSelectItems = null;
    /// <summary>ファースト選択マップアイテム(表示用画像のみ).</summary>
    [SerializeField] private GPMapSelectItem _firstMapSelectItem = null;
    /// <summary>ページアイコンたち.</summary>
    [SerializeField] private RectTransform[] _pageIcons = null;
    /// <summary>選択中のページアイコン.</summary>
    [SerializeField] private RectTransform _selectPageIcon = null;
    /// <summary>ページアイコンとしてのグリッドレイアウトグループ.</summary>
    [SerializeField] private GridLayoutGroup _pageIconGridLayoutGroup;

    //==============================================================
    // 変数.
    //==============================================================
    /// <summary>現在選択中のマップのインデックス.</summary>
    private int _currentSelectMapIndex;
    /// <summary>マップデータ.</summary>
    [System.Serializable]
    private struct GPMapData
    {
        /// <summary>
        /// page is the map's position among the usable maps of its rule and indexes _pageIcons.
        /// isUsable marks the entries that navigation may stop on.
        /// </summary>
        public int page;
        public bool isUsable;
        public GPMapInfoDataTable.GPMapInfoData mapInfo;
        public IHandle mapThumbnailResHdl;

        /// <summary>
        /// Returned by getMap when the rule or index is out of range. Page -1 makes selectPage do
        /// nothing, and null mapInfo makes callers skip their update.
        /// </summary>
        public static readonly GPMapData INVALID = new GPMapData()
        {
            page = -1,
            isUsable = false,
            mapInfo = null,
            mapThumbnailResHdl = null
        };
    }
    /// <summary>マップデータたち.</summary>
    private GPMapData[][] _gpMapDatas = new GPMapData[4][];
    /// <summary>使用可能マップの数.</summary>
    private int[] _usableCounts = new int[4];
    /// <summary>現在のルールパターン.</summary>
    private GPMapInfoTypedef.RULE_TYPE _ruleType = GPMapInfoTypedef.RULE_TYPE.INVALID;

    //==============================================================
    // 定数.
    //==============================================================
    /// <summary>デフォルトのプレイヤーの人数.</summary>
    public const int DEFAULT_PLAYER_LIMIT = -1;
    /// <summary>矢印を隠すマップの数.</summary>
    public const int HIDE_ARROWS_MAP_COUNT = 1;

    //==============================================================
    // 型宣言.
    //==============================================================
    /// <summary>ステート定義.</summary>
	private struct State
	{
        public int CLOSE;
        public int OPEN;
        public int MAIN;
        public int WAIT;
	}

    /// <summary>アニメーションインデックス.</summary>
    private struct ANIM
    {
        public static readonly int TRIG_CENTER_TO_RIGHT = Animator.StringToHash("CenterToRight");
        public static readonly int TRIG_CENTER_TO_LEFT = Animator.StringToHash("CenterToLeft");
        public static readonly int TRIG_RIGHT_TO_CENTER = Animator.StringToHash("RightToCenter");
        public static readonly int TRIG_LEFT_TO_CENTER = Animator.StringToHash("LeftToCenter");
    }

    /// <summary>コンポーネントインデックス.</summary>
    private enum COMPONENT_INDEX : int
    {
        ANIMATOR = 0,                   //!< アニメーター.
        UI_ANIMATION_EVENT,             //!< UIアニメーションイベント.
        GP_MAP_SELECT_ITEM,				//!< マップ選択アイテム.

        /// <summary>
        /// MAX is the buffer size passed to each OnMoveMenuItem.init, one slot per cached
        /// component.
        /// </summary>
        MAX
    }

    //==============================================================
    // パブリックメソッド.
    //==============================================================
    /// <summary>
    /// 初期化.
    /// </summary>
    public override void init()
    {
        // The rule type has to be read before initMapDatas, which compares it against each rule to
        // restore the previously chosen map index.
        base.init();

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        _ruleType = gameSceneManager.param.gpRuleParam.ruleType;

        initMapDatas();

        // Page icons and arrows depend on _usableCounts, which initMapDatas has just filled.
        setActivePageIcons(_ruleType);
        setActiveArrows(_ruleType);

        if (_mapSelectItems != null) {
            for (int i = 0; i < _mapSelectItems.Length; ++i) {
                OnMoveMenuItem item = _mapSelectItems[i];
                if (item == null) {
                    continue;
                }

                // onMoveListener の登録.
                item.init(this, (int)COMPONENT_INDEX.MAX);
                // Each item caches its Animator, UIAnimationEvent and GPMapSelectItem at fixed
                // slots, so onMoveCallBack can fetch them by COMPONENT_INDEX.
                item.addComponentToBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);
                item.addComponentToBuffer<UIAnimationEvent>((int)COMPONENT_INDEX.UI_ANIMATION_EVENT);
                item.addComponentToBuffer<GPMapSelectItem>((int)COMPONENT_INDEX.GP_MAP_SELECT_ITEM);
            }
        }
    }

    /// <summary>
    /// 表示.
    /// </summary>
    /// <param name="prevPanel">親パネル.</param>
    public override void show(PanelButtonSelector prevPanel)
    {
        base.show(prevPanel);

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        // ルールパターンを使用不能にする時を考えて、現在選択しているルールと違うかをチェック.
        GPMapInfoTypedef.RULE_TYPE ruleType = gameSceneManager.param.gpRuleParam.ruleType;
        bool isChange = (_ruleType != ruleType);
        _ruleType = ruleType;

        if (isChange) {
            // ルールが変わるので、アイコンの数とマップのインデックスを初期化する.
            setActivePageIcons(_ruleType);
            setActiveArrows(_ruleType);

            // An index of -1 makes getNextMap start its cyclic search from the last slot and end
            // on the first usable map. Example with three usable maps: i=0 gives (-1+0+3)%3 = 2,
            // which becomes current; i=1 gives (2+1+3)%3 = 0, so map 0 is selected and returned.
            _currentSelectMapIndex = -1;

            getNextMap();
            // ここで、一度まず設定しないと、次のgetMapでルール変更後の更新が行われない.
            setStageInfo();
        }

        // An invalid index yields INVALID, and its page -1 leaves the page marker where it is.
        GPMapData gpMapData = getMap(_currentSelectMapIndex);

        selectPage(gpMapData.page);

        GPMapInfoDataTable.GPMapInfoData mapInfo = gpMapData.mapInfo;

        if (mapInfo != null && _firstMapSelectItem != null) {
            _firstMapSelectItem.setMapInfo(mapInfo);
        }

        setCaption(0);
    }

    /// <summary>
    /// 非表示.
    /// </summary>
    public override void close()
    {
        base.close();

        fsm.setState(STATE.CLOSE);

        if (_firstMapSelectItem == null) {
            return;
        }

        // onMoveCallBack reassigns _firstMapSelectItem to each incoming item, so the panel's first
        // selected object becomes the item shown last.
        firstSelectedObject = _firstMapSelectItem.gameObject;
    }

    /// <summary>
    /// 現在選択中のマップのステージ情報を設定する.
    /// </summary>
    public void setStageInfo()
    {
        // Nothing is written when there is no valid current map.
        GPMapData gpMapData = getMap(_currentSelectMapIndex);

        if (gpMapData.mapInfo == null) {
            return;
        }

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        // The map is always written to the scene parameters. Rule-specific settings follow only
        // for the two crystal rules.
        gameSceneManager.param.mapParam.set(gpMapData.mapInfo);

        MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();
        GameSceneManager manager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        switch (_ruleType) {
            case GPMapInfoTypedef.RULE_TYPE.CRYSTAL: {
                // クリスタルブレイク.
                GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData ruleInfo = mapDataManager.findGpBattleRuleCrystalInfo(gpMapData.mapInfo);
                if (ruleInfo == null) {
                    break;
                }

                // Time limit and round count come from the rule table row found for this map. A
                // missing row leaves the previous values in place.
                manager.param.ruleParam.setTimeLimit(ruleInfo.timeLimit);
                manager.param.ruleParam.setSetCount(ruleInfo.roundCount);
			}
            break;

            case GPMapInfoTypedef.RULE_TYPE.CLASSIC: {
                // クリスタルブレイク(クラシック).
                GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData ruleInfo = mapDataManager.findGpBattleRuleClassicInfo(gpMapData.mapInfo);
                if (ruleInfo == null) {
                    break;
                }

                manager.param.ruleParam.setTimeLimit(ruleInfo.timeLimit);
                manager.param.ruleParam.setSetCount(ruleInfo.roundCount);
			}
            break;

            // Escort and checkpoint change only the map parameter written above.
            case GPMapInfoTypedef.RULE_TYPE.ESCORT: {
                // エスコート.
            }
            break;

            case GPMapInfoTypedef.RULE_TYPE.CHECK_POINT: {
                // チェックポイント.
            }
            break;
        }
    }

    /// <summary>
    /// 待機モードに入る.
    /// </summary>
    public void setWaitState()
    {
        // Only the main state can move to wait; in any other state the call is ignored.
        if (!fsm.isState(STATE.MAIN)) {
            return;
        }

        fsm.setState(STATE.WAIT);
    }

    //==============================================================
    // OnMoveMenuItem.IOnMoveListener
    //==============================================================
    /// <summary>
    /// 選択イベント.
    /// </summary>
    /// <param name="current">元となったOnMoveMenuItem.</param>
    /// <param name="next">次のGameObject.</param>
    /// <param name="moveDir">移動方向.</param>
    public void onMoveCallBack(OnMoveMenuItem current, GameObject next, UnityEngine.EventSystems.MoveDirection moveDir)
    {
        // With exactly one usable map there is nothing to scroll to, so the move is ignored,
        // matching setActiveArrows hiding the arrows for that count.
        if (_usableCounts.isValidIndex((int)_ruleType) && _usableCounts[(int)_ruleType] == HIDE_ARROWS_MAP_COUNT) {
            // 操作は不要.
            return;
        }

        if (current == null || next == null) {
            return;
        }

        // The target must itself be an OnMoveMenuItem, since its cached components are read below.
        OnMoveMenuItem item = next.GetComponent<OnMoveMenuItem>();
        if (item == null) {
            return;
        }

        if (_arrows != null) {
            _arrows.activeArrowAnimation(moveDir);
        }

        Animator currentAnimator = current.getComponentFromBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);
        Animator nextAnimator = item.getComponentFromBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);
        GPMapSelectItem nextMapSelectItem = item.getComponentFromBuffer<GPMapSelectItem>((int)COMPONENT_INDEX.GP_MAP_SELECT_ITEM);

        if (currentAnimator == null || nextAnimator == null || nextMapSelectItem == null) {
            return;
        }

        // The incoming item becomes the one close() gives focus to when the panel next opens.
        _firstMapSelectItem = nextMapSelectItem;
        GPMapData gpMapData;

        // ここでアニメーションを発生させる.
        int currentTrigger = 0;
        int nextTrigger = 0;

        // Left slides the current item to the right, brings the next in from the left and steps
        // back one usable map. Right mirrors this and steps forward. Any other direction keeps the
        // current map and leaves both triggers at 0.
        switch (moveDir) {
            case UnityEngine.EventSystems.MoveDirection.Left: {
                currentTrigger = ANIM.TRIG_CENTER_TO_RIGHT;
                nextTrigger = ANIM.TRIG_LEFT_TO_CENTER;
                gpMapData = getPrevMap();
            }
            break;

            case UnityEngine.EventSystems.MoveDirection.Right: {
                currentTrigger = ANIM.TRIG_CENTER_TO_LEFT;
                nextTrigger = ANIM.TRIG_RIGHT_TO_CENTER;
                gpMapData = getNextMap();
            }
            break;

            default: {
                gpMapData = getMap(_currentSelectMapIndex);
                // 不正な引数.
            }
            break;
        }

        currentAnimator.SetTrigger(currentTrigger);
        nextAnimator.SetTrigger(nextTrigger);

        GPMapInfoDataTable.GPMapInfoData mapInfo = gpMapData.mapInfo;

        if (mapInfo != null) {
            // The incoming item shows the newly selected map, and its setMapInfo starts the
            // thumbnail load.
            nextMapSelectItem.setMapInfo(mapInfo);
        }

        setSelectObject(next);

        // 戻るコールバック登録.
        UIAnimationEvent uiAnimationEvent = current.getComponentFromBuffer<UIAnimationEvent>((int)COMPONENT_INDEX.UI_ANIMATION_EVENT);
        // With no animation event or no EventSystem the method returns before input is disabled,
        // so input is not left blocked.
        if (uiAnimationEvent == null) {
            return;
        }

        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null) {
            return;
        }

        // Input stays off until the outgoing item's animation raises its event and
        // onUIAnimationEvent turns it back on.
        UIUtility.setInputActive(eventSystem, false);
        uiAnimationEvent.setListener(this);
    }

    //==============================================================
    // UIAnimationEvent.IUIAnimationEventListener.
    //==============================================================
    /// <summary>
    /// UIアニメーションのイベント.
    /// </summary>
    /// <param name="eventKey">イベントキー.</param>
    /// <param name="sender">送信者.</param>
    public void onUIAnimationEvent(string eventKey, UIAnimationEvent sender)
    {
        // Clearing the listener first keeps later events from the same object from calling back
        // until the next move registers it again.
        if (sender != null) {
            sender.clearListener();
        }

        onScreenScrollEnd();
    }

    //==============================================================
    // プライベートメソッド.
    //==============================================================
    /// <summary>
    /// 起動.
    /// </summary>
    protected override void Awake()
    {
        // fsm初期化.
        fsm.init(4);

        // STATE fields hold the indices returned here, and close and setWaitState use them.
        STATE.CLOSE = fsm.add(new FsmState("close", null, null, null));
        STATE.OPEN = fsm.add(new FsmState("open", entryOpen, execOpen, exitOpen));
        STATE.MAIN = fsm.add(new FsmState("main", null, null, null));
        STATE.WAIT = fsm.add(new FsmState("wait", null, null, null));

        fsm.execute();
    }

	/// <summary>
	/// 削除前処理.
	/// </summary>
	private void OnDestroy()
	{
        // Unloads the thumbnail handles requested by initMapDatas across all rule types. This is
        // skipped when no resource manager instance is returned.
        ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        if (resourceManager == null) {
            return;
        }

        if (_gpMapDatas == null) {
            return;
        }

        for (int i = 0; i < _gpMapDatas.Length; ++i) {
            GPMapData[] gpMapData = _gpMapDatas[i];
            if (gpMapData == null) {
                continue;
            }

            for (int j = 0; j < gpMapData.Length; ++j) {
                GPMapData data = gpMapData[j];
                if (data.mapThumbnailResHdl != null) {
                    resourceManager.unload(data.mapThumbnailResHdl);
                    data.mapThumbnailResHdl = null;
                }
            }
        }
	}

    /// <summary>
    /// マップデータのリストを作る.
    /// </summary>
    private void initMapDatas()
    {
        ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();

        // The map stored in the scene parameters is looked up once, so its entry can be restored
        // as the current selection.
        GPMapInfoDataTable.GPMapInfoData sceneParamMapInfo = mapDataManager.getGpMapInfo(gameSceneManager.param.mapParam.gpMapId);

        // Rule types are taken as the integers 0 to 3, matching the four slots of _gpMapDatas and
        // _usableCounts. A rule with no maps leaves its slot null and its count 0.
        for (int i = 0; i < 4; ++i) {
            GPMapInfoTypedef.RULE_TYPE ruleType = (GPMapInfoTypedef.RULE_TYPE)i;
            MapDataManager.GPMapID[] mapIds = mapDataManager.getGpMapIdsByRuleType(ruleType);

            if (mapIds == null || mapIds.Length == 0) {
                continue;
            }

            GPMapData[] gpMapDatas = new GPMapData[mapIds.Length];
            _gpMapDatas[i] = gpMapDatas;

            for (int j = 0; j < mapIds.Length; ++j) {
                GPMapInfoDataTable.GPMapInfoData mapInfoData = mapDataManager.getGpMapInfo(mapIds[j]);
                // A missing map leaves its slot at the default (page 0, not usable, null info), so
                // navigation skips it.
                if (mapInfoData == null) {
                    continue;
                }

                bool isUsable = isUsableMap(mapInfoData);

                // page is the count of usable maps before this one. Example: if entry 1 is skipped
                // as missing, entries 0 and 2 get pages 0 and 1, matching the first two page
                // icons.
                gpMapDatas[j].page = _usableCounts[i];
                gpMapDatas[j].isUsable = isUsable;
                gpMapDatas[j].mapInfo = mapInfoData;
                // Thumbnail packs for every map of every rule are requested here and kept until
                // OnDestroy.
                gpMapDatas[j].mapThumbnailResHdl = string.IsNullOrEmpty(mapInfoData.thumbnailPack) ? null
                    : resourceManager.load(mapInfoData.thumbnailPack);

                // This compares references, so it relies on getGpMapInfo returning the same
                // instance for the same map. Only a match in the current rule's list sets
                // _currentSelectMapIndex.
                if (ruleType == _ruleType && (object)mapInfoData == (object)sceneParamMapInfo) {
                    // 前回選択したマップを初期値とする.
                    _currentSelectMapIndex = j;
                }

                if (isUsable) {
                    ++_usableCounts[i];
                }
            }
        }
    }

    /// <summary>
    /// マップの使用可否.
    /// </summary>
    /// <param name="mapInfoData">マップデータ.</param>
    /// <returns>true:使用可, false:使用不可.</returns>
    private bool isUsableMap(GPMapInfoDataTable.GPMapInfoData mapInfoData)
    {
        // A map counts as usable whenever its info exists; there is no other test.
        if (mapInfoData == null) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 選択オブジェクトを設定する.
    /// </summary>
    /// <param name="select">選択オブジェクト.</param>
    private void setSelectObject(GameObject select)
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null) {
            return;
        }

        eventSystem.SetSelectedGameObject(select);
    }

    /// <summary>
    /// スクリーンのスクロールが完了した際に呼ばれるメソッド.
    /// </summary>
    private void onScreenScrollEnd()
    {
        EventSystem eventSystem = EventSystem.current;
        // Re-enables the input that onMoveCallBack disabled before starting the slide animation.
        UIUtility.setInputActive(eventSystem, true);
    }

    /// <summary>
    /// マップを返す.
    /// </summary>
    /// <param name="index">インデックス.</param>
    /// <returns>返すマップ.</returns>
    private GPMapData getMap(int index)
    {
        // Looks in the row of the current rule type and returns INVALID when that row is missing
        // or the index is out of range, including -1.
        int ruleType = (int)_ruleType;
        if (_gpMapDatas.isValidIndex(ruleType)) {
            GPMapData[] gpMapData = _gpMapDatas[ruleType];
            if (gpMapData != null && gpMapData.isValidIndex(index)) {
                return gpMapData[index];
            }
        }

        return GPMapData.INVALID;
    }

    /// <summary>
    /// ひとつ後のマップを返す.
    /// </summary>
    /// <returns>返すマップ.</returns>
    private GPMapData getNextMap()
    {
        return getNextOrPrevMap(true);
    }

    /// <summary>
    /// ひとつ前のマップを返す.
    /// </summary>
    /// <returns>返すマップ.</returns>
    private GPMapData getPrevMap()
    {
        return getNextOrPrevMap(false);
    }

    /// <summary>
    /// ひとつ前かひとつ後のマップを返す.
    /// </summary>
    /// <param name="getNext">true:ひとつ後, false:ひとつ前.</param>
    /// <returns>返すマップ.</returns>
    private GPMapData getNextOrPrevMap(bool getNext)
    {
        int ruleType = (int)_ruleType;
        if (!_gpMapDatas.isValidIndex(ruleType)) {
            return getMap(_currentSelectMapIndex);
        }

        GPMapData[] gpMapData = _gpMapDatas[ruleType];
        if (gpMapData != null) {
            int maxLen = gpMapData.Length;

            // Scans at most one full cycle, starting at offset 0. Adding maxLen keeps the index
            // non-negative for backward steps and for a start of -1. Example backward with three
            // usable maps and current 1: i=0 lands on 1 and continues, then i=1 gives (1-1+3)%3 =
            // 0, which is returned.
            for (int i = 0; i < maxLen; ++i) {
                int offset = getNext ? i : -i;
                int index = _currentSelectMapIndex + offset + maxLen;
                index %= maxLen;

                GPMapData data = gpMapData[index];
                if (data.isUsable) {
                    _currentSelectMapIndex = index;
                    selectPage(data.page);

                    // Offset 0 is the current map itself. It is kept as the selection, which also
                    // turns a start of -1 into maxLen-1, but the search goes on for a different
                    // usable map.
                    if (i == 0) {
                        continue;
                    }

                    return data;
                }
            }
        }

        // Reached when the rule has no row, or when no usable map other than the current one
        // exists.
        return getMap(_currentSelectMapIndex);
    }

    /// <summary>
    /// ページアイコンを有効にする.
    /// </summary>
    /// <param name="ruleType">ルールパターン.</param>
    private void setActivePageIcons(GPMapInfoTypedef.RULE_TYPE ruleType)
    {
        if (_pageIcons == null || !_usableCounts.isValidIndex((int)ruleType)) {
            return;
        }

        int usableCount = _usableCounts[(int)ruleType];

        for (int i = 0; i < _pageIcons.Length; ++i) {
            RectTransform pageIcon = _pageIcons[i];
            if (pageIcon == null) {
                continue;
            }

            // The first usableCount icons are shown, one per usable map, so pages 0 to
            // usableCount-1 each have a visible icon.
            pageIcon.gameObject.SetActive(i < usableCount);
        }

        // The grid is laid out right away rather than at the next canvas rebuild, so the icon
        // positions that selectPage copies reflect the new count.
        if (_pageIconGridLayoutGroup == null) {
            return;
        }

        // GridLayoutのアップデートを走らせること.
        _pageIconGridLayoutGroup.CalculateLayoutInputHorizontal();
        _pageIconGridLayoutGroup.CalculateLayoutInputVertical();
        _pageIconGridLayoutGroup.SetLayoutHorizontal();
        _pageIconGridLayoutGroup.SetLayoutVertical();
    }

    /// <summary>
    /// ページを選択する.
    /// </summary>
    /// <param name="page">ページ.</param>
    private void selectPage(int page)
    {
        // Invalid pages, including the -1 of INVALID, leave the marker in place.
        if (_pageIcons == null || !_pageIcons.isValidIndex(page) || _selectPageIcon == null) {
            return;
        }

        RectTransform pageIcon = _pageIcons[page];
        if (pageIcon == null) {
            return;
        }

        // The marker is moved in world space onto the chosen page icon.
        _selectPageIcon.position = pageIcon.position;
    }

    /// <summary>
    /// 矢印を有効にする.
    /// </summary>
    /// <param name="ruleType">ルールパターン.</param>
    private void setActiveArrows(GPMapInfoTypedef.RULE_TYPE ruleType)
    {
        if (_arrows == null || !_usableCounts.isValidIndex((int)ruleType)) {
            return;
        }

        int usableCount = _usableCounts[(int)ruleType];

        // Arrows are hidden only when exactly one map is usable; zero usable maps still shows
        // them.
        _arrows.setActiveObjects(usableCount != HIDE_ARROWS_MAP_COUNT);
    }
}
