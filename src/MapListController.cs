/*
 * Drives a paged, horizontally sliding list of maps for one display type and shows the selected
 * map's name, player-count label and large thumbnail. init gathers the displayable maps for every
 * display type, fills a ring of page windows around the chosen map and focuses it. onMove either
 * moves the cursor inside the current page or slides to a neighbouring page, refilling the page
 * window that leaves view. Selecting an item sets a change request. A two-state machine, stepped
 * every Update and also right after a selection, turns that request into an asynchronous thumbnail
 * load that alternates between two resource handles.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// ŒöŠJƒ}ƒbƒvˆê——‰æ–Ê‚ÌScriptB
/// </summary>
public class MapListController : MonoBehaviour {

    #region private static member

    // ƒvƒŒƒCƒ„[‚Ì•Û—L”‚É‚æ‚Á‚Ä•\‹L•ÏŠ·‚·‚é‚½‚ß‚Ì”’l
    private static readonly Hashtable PLAYER_MAX_LOCALE_STRING =
        new Hashtable(){
            { 4, "STAGESELECT_FOR_4P" },
            { 8, "STAGESELECT_FOR_8P" }
        };

    #endregion

    #region private static member


    // MapListItem‚Ì•À”
    private const int MAPLISTNUM = 3;

    // ƒƒCƒ“ƒJƒƒ‰—Ìˆæ‚É‰f‚é•\¦‰æ‘œ”
    private const int STAGEINFO_BUF_MAX = 20;

    /// <summary>
    /// Seconds that smoothMove takes to slide the list onto a new page.
    /// </summary>
    private const float MOVE_DURATION = 0.15f;      // ˆÚ“®‚ÉŠ|‚©‚éŠÔ
    private const float INPUT_THRESHOLD = 0.5f;     // “ü—Íó‚¯•t‚¯’l
    /// <summary>
    /// One page width along x. onMove places the recycled page window this far beyond the new page
    /// in the direction of travel, multiplied by half the window count rounded down.
    /// </summary>
    private static readonly Vector3 MOVE_DISTANCE = new Vector3(800f, 0f, 0f);


    #endregion

    #region public static member

    // ‰£‘Î‚ÌŠÖŒW‚©‚çMapmanager‚Í‚©‚í‚É•K‚¸getUsableMultiMaps‚É‚Ä‚¢‚é‚½‚ßA-1‚É‚È‚Á‚Ä‚¢‚éB
    // –{—ˆ‚Í‚ ‚Á‚Ä‚Í‚È‚ç‚È‚¢AèOŒö–{‘g‚İ•ª‚Ì·•ÊB
    public const int DEFAULT_PLAYER_LIMIT = -1;

    // ƒTƒ€ƒlƒCƒ‹‚ğ•\¦‚·‚锒l
    public const int THUMBNAIL_HDL_BUFFER = 2;

    #endregion
    // ƒTƒ€ƒlƒCƒ‹‚ğ•\¦‚·‚é‚½‚ß‚ÌƒRƒ“ƒXƒ^ƒ“ƒg
    private const float DISP_TIME = 0.5f;

    #region editor
    /// <summary>
    /// Page windows, each holding up to MapSelectList.DISP_MAP_NUM items, used as a ring indexed by
    /// _currentListIndex. initMapContents gives element 0 the selected page, the elements up to the
    /// middle the pages after it, and the rest the pages before it. With three windows, element 1
    /// is the right neighbour and element 2 the left.
    /// </summary>
    [SerializeField]
    private MapSelectList[] _mapSelectList = new MapSelectList[3];

    // •\¦ˆÊ’u
    [SerializeField]
    private RectTransform _targetTransform;

    // ƒXƒe[ƒW–¼
    [SerializeField]
    private LocaleString _stageTitle;

    // ”z—ˆƒvƒŒƒCƒ„[”
    [SerializeField]
    private LocaleString _maxPlayerText;

    // ƒXƒe[ƒWƒTƒ€ƒlƒCƒ‹
    [SerializeField]
    private Image _thumbnail;

    // ‚RˆÈã\‚è‘Ö‚¦—p–îˆóƒAƒjƒ[ƒVƒ‡ƒ“si‚ß–îj
    [SerializeField]
    private ArrowAnimators _arrowAnimator;

    // ƒ}ƒbƒv‚ª‚È‚¢‚±‚Æ‚ğ‘z’è‚·‚éæ“ª‚ÉŒ©‚¹‚éƒ[ƒŒƒCƒĞ[
    [SerializeField]
    private GameObject _nothingMapText;
    
    // ƒXƒe[ƒWƒTƒ€ƒlƒCƒ‹“Ç‚İ’†‚ÌƒAƒCƒRƒ“
    [SerializeField]
    private GameObject _loadingIcon;

    // UIŠÖ˜A‚Ì˜MŠİ‚ğ·‚µ‘Ö‚¦‚é‚Æ‚«
    [SerializeField]
    private GameObject _stageInfoUI;

    #endregion

    #region private member

    // ƒ[ƒNŠÇ—
    private CoroutineWorker _worker = new CoroutineWorker();

    // ƒXƒe[ƒ^ƒXŠÇ—
    private FsmSystem _fsm = new FsmSystem();

    /// <summary>
    /// One entry per display type, rebuilt by getUsableMaps and indexed by the display type's
    /// integer value.
    /// </summary>
    private UsableMapDatas[] _usableMapDatas = new UsableMapDatas[(int)MultiMapInfoTypedef.DISPLAY_TYPE.MAX];
    /// <summary>
    /// The entry being shown. It is a struct copy, so its array reference is shared with the
    /// matching _usableMapDatas entry.
    /// </summary>
    private UsableMapDatas _currentDatas = new UsableMapDatas();
    /// <summary>
    /// Two handles used in turn. The handle backing the visible thumbnail stays loaded while the
    /// next thumbnail loads into the other slot, and it is unloaded only after that load completes;
    /// see execLoad.
    /// </summary>
    private IHandle[] _mapResHdls = new IHandle[THUMBNAIL_HDL_BUFFER];

    /// <summary>
    /// Local positions of the page windows, captured in init and restored by resetDisplay.
    /// </summary>
    private Vector3[] _mapListInitPos;  // _mapListŠeˆÊ’u‚Ì‰Šú’l
    
    /// <summary>
    /// DEFAULT_PLAYER_LIMIT (-1) admits maps of every player count; any other value admits only
    /// maps whose maxPlayer equals it. The value is read only while getUsableMaps runs, so a change
    /// made through setPlayerMax applies at the next init.
    /// </summary>
    private int _playerLimit = DEFAULT_PLAYER_LIMIT;
    /// <summary>
    /// Info of the most recently selected item; it supplies the thumbnail pack and path to the load
    /// states.
    /// </summary>
    private MultiMapInfoDataTable.MultiMapInfoData _mapInfo;
    private ISpriteController _spriteController;

    /// <summary>
    /// Slot of _mapResHdls that the current or latest load uses; it alternates 0, 1, 0, and so on.
    /// </summary>
    private int _currentHdlIndex;
    /// <summary>
    /// Index into _mapSelectList of the page window on screen.
    /// </summary>
    private int _currentListIndex;
    /// <summary>
    /// Counts down from DISP_TIME. The loading icon appears only once it reaches zero, so loads
    /// that finish within that time never show it.
    /// </summary>
    private float _dispTime;    // ‰ğ“À“Ç‚İ‚İ’†‚ÌƒƒbƒZ[ƒW‚ğ•\¦‚·‚éŠÔ.
    /// <summary>
    /// Set by onSelected and cleared by setLoadMapThumbnail; it tells the state machine that a new
    /// thumbnail must be loaded.
    /// </summary>
    private bool _changeRequest;

    #endregion

    #region Structure

    // ‚±‚Ì‰æ–Ê“à‚ÅŒÄ‚Ño‚·In_Out‚Ìó‘Ôæ“¾
    private struct STATE {
        public const string WAIT = "wait";
        public const string LOAD = "load";
    };

    /// <summary>
    /// Page step added to _currentListIndex. Its sign also decides which way the recycled window is
    /// moved.
    /// </summary>
    private struct TURN_DIRECTION {
        public const int RIGHT = 1;
        public const int LEFT = -1;
    }

    private struct UsableMapDatas {
        public MultiMapInfoTypedef.DISPLAY_TYPE displayType;
        public MultiMapInfoDataTable.MultiMapInfoData[] contentMapDatas;
    }
    #endregion 

    public MultiMapInfoTypedef.DISPLAY_TYPE mapType { get { return _currentDatas.displayType; } }
    /// <summary>
    /// True while a thumbnail load is pending or running.
    /// </summary>
    public bool isLoad { get { return _fsm.isState(STATE.LOAD); } }

    /// <summary>
    /// Œöü’†‚Ìƒ}ƒbƒv‚ğ‘S•”‚Åi“I‚É•\¦‚·‚鏀”õ‚ğ‚·‚éB
    /// </summary>
    /// <param name="spriteController">Sprite‚Ìİ’èî•ñw’è—p</param>
    /// <param name="multiMapInfo">ğX‚ÌƒCƒ“ƒXƒ^ƒ“ƒXB‚±‚ê‚ğ–Ú“I‚Ì‰ŠúID‚Æ‚µ‚Äg—p‚·‚é</param>
	public void init(ISpriteController spriteController, MultiMapInfoDataTable.MultiMapInfoData multiMapInfo) {

        // With no page windows there is nothing to fill, so the call does nothing.
        if(_mapSelectList == null) {
            return;
        }

        // ƒ}ƒbƒv‚ª‘¶İ‚µ‚È‚¢ê‡‚Ì‚½‚ß‚ÌTextó‘Ô‰Šú‰».
        if(_nothingMapText != null) {
            _nothingMapText.SetActive(false);
        }

        // ƒ}ƒbƒv‚ª‚È‚¢‚Ìê‡‚ÆA‚ ‚éê‡‚Ç‚¿‚ç‚ÌÁ‚¦‚éB‚»‚ÌÁ‚¦‚é‹@”\‚ğ³í‚É“®‚©‚·‚½‚ßB
        if(_thumbnail != null) {
            // Only the Image component is turned off here. execLoad turns it back on once the new
            // sprite is set, so no earlier sprite shows while loading.
            _thumbnail.enabled = false;
        }

        int typeValue = (int)multiMapInfo.displayType;
        // The given map's display type selects which list is shown. An out-of-range type returns
        // before any list is built.
        if(_usableMapDatas == null || !_usableMapDatas.isValidIndex(typeValue)) {
            return;
        }

        _spriteController = spriteController;

        // Rebuilds every per-type list with the current player limit before one of them is picked.
        getUsableMaps();

        int findMapId = multiMapInfo.mapId;
        _currentDatas = _usableMapDatas[typeValue];
        // If the map ID is not in the list, selection falls back to the first map. Example: IDs
        // {7, 3, 9} with mapId 9 give index 2.
        int currentIndex = 0;
        for(int i = 0; i < _currentDatas.contentMapDatas.Length; ++i) {
            if(_currentDatas.contentMapDatas[i].mapId == findMapId) {
                currentIndex = i;
                break;
            }
        }

        initMapContents(currentIndex);

        // Recorded after the pages are filled but before any slide, so these are the resting
        // positions that resetDisplay returns to.
        _mapListInitPos = new Vector3[_mapSelectList.Length];
        for(int i = 0; i < _mapListInitPos.Length; i++) {
            _mapListInitPos[i] = _mapSelectList[i].transform.localPosition;
        }

        // Focuses the chosen item in window 0 and starts loading its thumbnail, or shows the
        // no-map state when the list is empty.
        resetStageInfoUIs(currentIndex);
    }

    /// <summary>
    /// ƒvƒŒƒCƒ„[”‚É‡‚Á‚½ƒ}ƒbƒv‚Ì‚İ•\¦‚·‚é‚悤‚É‚·‚éî•ñİ’èB
    /// </summary>
    /// <param name="playerMax">İ’è‚·‚éƒvƒŒƒCƒ„[”B-1‚Ìê‡‚ÍÚ×İ’ès‰Â</param>
    public void setPlayerMax(int playerMax) {
        _playerLimit = playerMax;
    }

    /// <summary>
    /// ƒ}ƒbƒvî•ñ‚ğİ’è‚·‚éE
    /// °Map_select_Scene‚¾‚¯‚ªŒÄ‚Ño‚·
    /// </summary>
    /// <param name="mapType">Œ»İ‚Ì•\¦Œ³</param>
    public void setMapData(MultiMapInfoTypedef.DISPLAY_TYPE mapType) {
        int typeValue = (int)mapType;
        if(_usableMapDatas == null || !_usableMapDatas.isValidIndex(typeValue)) {
            return;
        }

        // Uses the lists built at init, so usability and the player limit are not re-evaluated
        // here.
        _currentDatas = _usableMapDatas[typeValue];

        // Fills the windows starting from the first page; resetDisplay then snaps the list and the
        // windows back to their resting positions.
        initMapContents();

        resetDisplay();

        // ƒ}ƒbƒvî•ñ‚ğÄİ’è‚·‚éE‚»‚ÌÛ‚Év‚éî•ñItextU«‚Ü‚é
        // ÅŒã‚Ìƒ‹[ƒvˆ—‚Ì‚¤‚¿‚ÉŠÜ‚ß‚é‚Ì‚Í“XÜ‚ÉˆÀ‚ê‚É“ü‚é‚½‚ß
        resetStageInfoUIs(0);
    }

    /// <summary>
    /// Œ»İ—˜—p‰Â”\‚È•\¦Œ³‚ÌƒŠƒXƒg‚Ì”‚ğæ“¾
    /// </summary>
    /// <returns>Œ»İƒZƒbƒg‚³‚ê‚Ä‚¢‚é•\¦Œ³‚ÌŒöŠJŒÂ”</returns>
    public int getUsableMapCount() {
        if(_currentDatas.contentMapDatas == null) { return 0; }

        return _currentDatas.contentMapDatas.Length;
    }

    /// <summary>
    /// Œ»İ‘I‘ğ’†‚Ìƒ}ƒbƒv‚ğí“Ë‘JˆÚ‚É‘—‚é‚½‚ß‚ÌŠÖ”
    /// </summary>
    public void onSelected(int index) {
        // index is a slot in the page window on screen, not an index into the full map list.
        if(_mapSelectList == null || !_mapSelectList.isValidIndex(_currentListIndex) || _mapSelectList[_currentListIndex] == null) {
            return;
        }

        var mapItem = _mapSelectList[_currentListIndex].getMapItem(index);
        if(mapItem == null) {
            return;
        }

        _mapInfo = mapItem.multiMapInfo;
        if(_mapInfo == null) {
            return;
        }

        // ƒ}ƒbƒvî•ñ‚ğÄİ’è‚·‚éE‚»‚ÌÛ‚Év‚éî•ñItextU«‚Ü‚é
        if(_stageTitle != null) {
            _stageTitle.setLocaleString(_mapInfo.mapName);
        }

        var playerMax = _mapInfo.maxPlayer;
        // Only player counts listed in PLAYER_MAX_LOCALE_STRING (4 and 8) change the label. For
        // those counts, a non-empty _replaceString takes priority over the table's locale key.
        if (!PLAYER_MAX_LOCALE_STRING.ContainsKey(playerMax))
        {
            // Unknown player counts leave the label as it is; the thumbnail still loads below.
        }

        else if (_replaceString != string.Empty)
        {
            _maxPlayerText.setLocaleString(_replaceString);
        }
        else if (_maxPlayerText != null)
        {
            _maxPlayerText.setLocaleString((string)PLAYER_MAX_LOCALE_STRING[playerMax]);
        }

        // Setting the flag and stepping the machine at once lets it react in this call rather than
        // on the next Update.
        _changeRequest = true;

        // -------------------------------------
        // ‰æ‘œ‚ğ‚Ü‚¾ƒIƒuƒWƒFƒNƒg‚Écache‚µ‚Ä‚¢‚È‚¯‚ê‚Î“Ç‚İ‚İ
        // -------------------------------------
        _fsm.execute();
    }

    /// <summary>
    /// When not empty, it is shown as the player-count label instead of the table key, but only for
    /// maps whose player count is in the table.
    /// </summary>
    public string _replaceString = string.Empty;

    /// <summary>
    /// Œ»İƒZƒbƒg‚³‚ê‚Ä‚¢‚éƒ}ƒbƒvî•ñi‚»‚ÌíŞj‚ğæ“¾B
    /// MultiBattleScene‚©‚ç‚Ì©•ª—p
    /// </summary>
    /// <param name="battleMapInfo">í“Ë‚É‚Ä—˜—p‚³‚ê‚éƒ}ƒbƒvî•ñ‚ÌƒRƒs[æ</param>
    /// <returns>battleMapInfo‚É’l‚ªİ’è‚³‚ê‚½‚È‚çtrue,‚»‚¤‚Å‚È‚¢ê‡false</returns>
    public bool getBattleMapInfo(out MultiMapInfoDataTable.MultiMapInfoData battleMapInfo) {
        battleMapInfo = null;
        // Reads whatever the event system has focused rather than this controller's own state, so
        // it returns false while focus is on a non-map object.
        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
        if(selectedObject == null) {
            return false;
        }

        var item = selectedObject.GetComponent<MapListItem>();
        if(item == null) {
            return false;
        }

        // A true result only means a MapListItem is focused; the copied info can still be null if
        // nothing was attached to that item.
        battleMapInfo = item.multiMapInfo;
        return true;
    }


    // “ü—ÍÕ‚ğ‰Ÿ‚µ‚Ç‚é•ûŒü.

    /// <summary>
    /// ¶‚Æ‰E‚Ì‚Ü‚¾‚è–î‚ğ‰Ÿ‚³‚ê‚½‚Æ‚«‚Ì‹““®n
    /// °•K‚¸L‰EK“ş—ͧ¸‚µ‚½‰Šúƒ}ƒbƒvˆÊ’u‚ğí“Ë‚³‚¹‚é
    /// </summary>
    public void onMove(int index) { // AodMode‚ÅŒvŸ‚³‚ê‚½u‚·‚Õ‚é‚·

        if(_currentDatas.contentMapDatas == null) {
            return;
        }

        var mapDatas = _currentDatas.contentMapDatas;
        // When every map fits on one page (12 or fewer), edge input does nothing instead of
        // paging.
        bool isNofeed = (mapDatas.Length <= 12);

        int initalListIndex = _currentListIndex;
        int moveIndex = index;
        int listMoveValue = 0;

        // •\¦‚³‚ê‚Ä‚¢‚éƒŠƒXƒg‚ª3—ñ‚ÌƒŠƒXƒg‚Ì‚¤‚¿‚ÌEˆÊ’u‚©‚Ç‚¤‚©‚Ì”»’è—p
        int mapItemLocation = index % MAPLISTNUM;

        // ‰ŸŒ³‰üâ•ûŒü
        MoveDirection directionWithInput = UIUtility.getInputDirection();

        // _mapListNum3ˆÈã:EˆÊ’u‚ÉˆÚ“®‚©‚ÂEªˆÚ“®
        // _mapListNum3–¢–ë:Šeƒ}ƒbƒvƒŠƒXƒg‚Ì––”ö‚©‚ÂEªˆÚ“®
        // —¼•ûƒPAğŒˆÈŠO‚Í‚»‚Ì‚Ü‚Ü
        MapSelectList currentList = _mapSelectList[_currentListIndex];
        // index % MAPLISTNUM is the item's column in the three-wide grid. A page with at least
        // three items pages forward from column 2; a shorter page pages forward from its last
        // item. Example: index 5 on a 12-item page is column 2, so Right pages forward.
        bool isEndOfList = (currentList.length >= MAPLISTNUM && (mapItemLocation == 2)) || // 3‚ÂˆÈã‚ ‚éê‡E[‚É—ˆ‚é”»’è
                            (currentList.length < MAPLISTNUM && (mapItemLocation == currentList.length- 1));  // 3‚ÂˆÈ‰º‚¾‚Á‚½‚ç–”ö‚É—ˆ‚é”»’è

        // ‰Eüî•ûŒü‚Ì”»’è
        if(isEndOfList && directionWithInput == MoveDirection.Right) {

            if(isNofeed) {  // ‚à‚¤–y‚Ü‚È‚¢ê‡‚ÍEƒ[ˆÚ“®‰Â”\
                return;
            }

            // Ÿ‚ÌMapListItem‚É‘Ö‚¦‚é
            if(_arrowAnimator != null)
                _arrowAnimator.activeRightAnimation();
            listMoveValue = TURN_DIRECTION.RIGHT;

        } else if(mapItemLocation == 0 && directionWithInput == MoveDirection.Left) {   // —L‰EK“ü—Í‚Ü‚Å‚»‚Ì‚Ü‚Ü‚©‚ÅŒü‚«’²®
            
            if(isNofeed) {  // ‚à‚¤–y‚Ü‚È‚¢ê‡‚ÍEƒ[ˆÚ“®‰Â”\
                return;
            }
            
            // ‘O‚ÌMapListItem‚É‘Ö‚¦‚éB
            if (_arrowAnimator != null)
                _arrowAnimator.activeLeftAnimation();
            listMoveValue = TURN_DIRECTION.LEFT;
        } else {   // ”ÍˆÍŠO‚Ì‚Æ‚«‚Í‚»‚Ì‚Ü‚Ü
            // Every other input moves the cursor inside the current page.
            changeSelectedObject(index);
            return;
        }


        // listMoveValue ‚©‚çˆÚ“®æ‚ğŒˆ’è‚·‚é
        _currentListIndex += listMoveValue;
        // After the step, the window one further in the same direction is the one to recycle.
        // Example with three windows: moving right from 0, the new window is 1 and the recycled
        // window is 2.
        initalListIndex = _currentListIndex + listMoveValue;

        // ‰ñ‚·•ûŒü‚ÉŠî‚Ã‚¢‚Ä‚ÌIndex‚Ì‰¹åŒ¥ Ü‚ç‚¹‚Ì‰Á‚İ‚Ü‚ëœ
        moveIndex = index - (listMoveValue * 2);

        // _currentListIndex‚ğListIndex‚É‰ŸQ”•ª‚É‚â‚·‚ß‚é
        _currentListIndex = (_currentListIndex + _mapSelectList.Length) % _mapSelectList.Length;
        // Adding the window count before % keeps the result non-negative: (0 - 1 + 3) % 3 = 2.
        // moveIndex above mirrors the column within the same row, so index 5 going Right becomes 3
        // and index 3 going Left becomes 5.
        initalListIndex = (initalListIndex + _mapSelectList.Length) % _mapSelectList.Length;

        // ‰æ‘œƒƒbƒgUƒXƒg‚Ì³ë«‚ğ·”»’è‚·‚é
        if(_mapSelectList == null || !_mapSelectList.isValidIndex(_currentListIndex)) {
            return;
        }

        var newMapSetLIst = _mapSelectList[_currentListIndex];
        var changedMapSetLIst = _mapSelectList[initalListIndex];

        if(newMapSetLIst == null
           || changedMapSetLIst == null) {
            return;
        }



        // ó‚¯Óû‚Øî•ñ‚ğÄİ’è
        // Û°Ìß‚ÌÊƒ}ƒbƒv‚ğ•ÏX‚·‚éD
        Transform shiftingWindow = newMapSetLIst.transform;
        // The slide target is this object's local position shifted by the offset between the
        // target anchor and the new window. Each world position is divided by its own horizontal
        // lossy scale, and smoothMove then eases to the target over MOVE_DURATION.
        Vector3 mapMove = this.transform.localPosition;

        // siftDirection‚É]‚Á‚Ä‚È‚¢ƒŠƒXƒg‚ğŸÌ°Ú°‰ñû
        Vector3 diffVectorPoint =
            this._targetTransform.position / this._targetTransform.lossyScale.x - shiftingWindow.position / shiftingWindow.lossyScale.x;   // ƒŠƒXƒg“‡‚Ì·•Êæ“¾

        _worker.setWork(smoothMove(mapMove + diffVectorPoint));
        _worker.start(this);

        // Half the window count rounded down, which is 1 for three windows. The recycled window is
        // placed that many page widths past the new window in the direction of travel, so it waits
        // off-screen as the next page.
        var mapShiftValue = Mathf.FloorToInt(_mapSelectList.Length / 2f);  // ½Ä°ÚŞ’l

        // ì¬—p(1,0,0)‚Æ“¯‚¶—v—gÊƒ‰ƒ_ŠÔ‚Ü‚ÅˆÚ“®  
        changedMapSetLIst.transform.position =
             shiftingWindow.transform.position
            + ((float)listMoveValue * MOVE_DISTANCE * (float)mapShiftValue);

        // Ú°Ìß‚µ‚½üÌß¯¸‚ğˆÚ“®æ‚Ìˆêƒ[ƒXƒg‹æŠÔ‚ËˆÚ“®
        int moveToIndex = 0;
        switch(listMoveValue) {
            // The recycled window gets the page after the new one, wrapping to the first page past
            // the end. Example: 30 maps and a new window startIndex of 24 give 36, which is at
            // least 30, so 0.
            case TURN_DIRECTION.RIGHT:

                // ˆê—ñ‘‚ñ‚¾‚ÌÊƒ}ƒbƒvˆÊ’u‚É‚·‚é
                moveToIndex = newMapSetLIst.startIndex + MapSelectList.DISP_MAP_NUM;

                // ô´ŞData‚ğ’´‚¦‚½‚ç‰Šú’l‚Éo‚é
                moveToIndex = (moveToIndex >= mapDatas.Length) ? 0 : moveToIndex;

                break;

            // Going left, it gets the page before, and below zero it wraps to the start of the
            // last page. Example: 30 maps, startIndex 0 gives -12, then 30 - 6 = 24. With 24 maps,
            // 24 - 0 equals the length, so the next check gives 12.
            case TURN_DIRECTION.LEFT:

                // ˆê—ñ–ß‚é‚Ì‚ÌÊƒ}ƒbƒvˆÊ’u‚É‚·‚é
                moveToIndex = newMapSetLIst.startIndex - MapSelectList.DISP_MAP_NUM;

                // ô´ŞData‚ğ’´‚¦‚½‚ç–”’[‚Éo‚é
                moveToIndex = (moveToIndex < 0) ? (mapDatas.Length - mapDatas.Length % MapSelectList.DISP_MAP_NUM) : moveToIndex;

                // ’[–”È—ª‚³‚ê‚ÄWidthNumˆÈ‰º‚É‚È‚Á‚Ä‚½‚çA‰Šú’l‚É‚·‚é
                if(moveToIndex == mapDatas.Length) { moveToIndex = mapDatas.Length - MapSelectList.DISP_MAP_NUM; }

                break;

            default:
                return ;
        }

        // Refills the recycled window while it is off-screen.
        changedMapSetLIst.attachItemInformation(mapDatas, moveToIndex, _spriteController);

        // Focuses the mirrored item in the new page, clamped to the items that page actually
        // shows.
        newMapSetLIst.setNewPageSelectedObject(moveIndex, directionWithInput);  // ì¬Šˆ‚ß
    }

    /// <summary>
    /// Š®“®‚·‚é‚Æ‚«‚É·‚Ô‚è•Ô‚µ‚½ƒŠƒZƒbƒg
    /// </summary>
    public void resetDisplay() {
        // Stops any slide in progress so it cannot move the list after the reset.
        _worker.stop(this);

        // Window 0, which initMapContents filled with the selected page, becomes the one on screen
        // again.
        _currentListIndex = 0;

        if(this._targetTransform != null) {
            this.transform.position = this._targetTransform.position;
        }

        // The positions exist only after init; before that the windows stay where they are.
        if(_mapListInitPos != null) {
            for(int i = 0; i < _mapListInitPos.Length; i++) {
                _mapSelectList[i].transform.localPosition = _mapListInitPos[i];
            }
        }
    }
    #region Unityƒ‰ƒCƒtƒTƒCƒNƒ‹
    // ------------------------------
    // ƒ‰ƒCƒtƒTƒCƒNƒ‹
    // ------------------------------

    private void Awake() {

        // WAIT only checks for a change request. LOAD starts a load when entered and checks it on
        // every step.
        _fsm.init(
            // ‘Ò‹@
            new FsmState(
                STATE.WAIT,
                null,
                (FsmState.Execute)this.execWait),

            // “Ç‚İ‚İ
            new FsmState(
                STATE.LOAD,
                (FsmState.Entry)this.entryLoad,
                (FsmState.Execute)this.execLoad)
		);
    }

    /// <summary>
    /// Steps the machine every frame, so a pending load is checked until it completes.
    /// </summary>
    private void Update() {

        // •K‚¸1½Ä°“Ç‚İ‚Ş
        _fsm.execute();

    }

    #endregion

    #region ó‘Ô‹Ö

    // ------------------------------
    // ó‘Ô‹Ö”
    // ------------------------------
    
    // ‘Ò‹@
    private FsmSystem.ACTION execWait(FsmSystem fsm) {

        if(_changeRequest) {
            fsm.setState(STATE.LOAD);
        }

        return FsmSystem.ACTION.END;
    }

    // “Ç‚İ‚İ
    private void entryLoad(FsmSystem fsm) {

        // A selection without map info cannot be loaded, so the machine goes back to waiting.
        if(_mapInfo == null) {
            fsm.setState(STATE.WAIT);
            return;
        }

        setLoadMapThumbnail();
    }

    // “Ç‚İ‚İ
    private FsmSystem.ACTION execLoad(FsmSystem fsm) {

        // A newer selection arrived during the load. setLoadMapThumbnail drops the unfinished
        // handle in the current slot and loads the new pack there, and the machine stays in LOAD.
        if(_changeRequest) {
            setLoadMapThumbnail();
            return FsmSystem.ACTION.END;
        }

        _dispTime -= Time.deltaTime;
        if (_dispTime <= 0f && _loadingIcon != null)
        {
            _loadingIcon.SetActive(true);
        }

        var resMan = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        if(!resMan.isLoaded(_mapResHdls[_currentHdlIndex])) {  // “Ç‚İ‚İ‚ªI‚í‚Á‚Ä‚¢‚È‚¢‚Æ‚«‚Í‘Ò‹@
            return FsmSystem.ACTION.END;
        }
        else if (_loadingIcon != null)
        {
            _loadingIcon.SetActive(false);
        }
        
        
        // “Ç‚İ‚İI—¹Asprite‚ğ“k“]‘—s°Ò¯¾Ó½Ş°Œn‚Ì“Ç‚İ‚İ‚ÍŠÖŒWŠO‚Ì‚½‚ßíœ
        if(_thumbnail != null) {
            _thumbnail.enabled = true;
            var stageImage = resMan.getAsset<Sprite>(_mapResHdls[_currentHdlIndex], _mapInfo.thumbnailPath);
            _thumbnail.sprite = stageImage;
        }

        // Moves to the other slot and frees any handle there, which backs the previously shown
        // thumbnail. The handle just used stays loaded because its sprite is now on screen, and
        // the next load goes into the freed slot.
        _currentHdlIndex = (_currentHdlIndex + 1) % THUMBNAIL_HDL_BUFFER;
        if(_mapResHdls[_currentHdlIndex] != null) {
            resMan.unload(_mapResHdls[_currentHdlIndex]);
            _mapResHdls[_currentHdlIndex] = null;
        }

        fsm.setState(STATE.WAIT);
        return FsmSystem.ACTION.END;
    }
    #endregion
    #region ˆ—

    // Select the current map's thumbnail pack for loading
    private void setLoadMapThumbnail() {
        var resMan = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        // An occupied slot here holds a load that was never shown, because a completed load always
        // moves on to the other slot.
        if(_mapResHdls[_currentHdlIndex] != null) {
            resMan.unload(_mapResHdls[_currentHdlIndex]);
            _mapResHdls[_currentHdlIndex] = null;
        }

        _mapResHdls[_currentHdlIndex] = resMan.load(_mapInfo.thumbnailPack);
        // Restarts the loading-icon delay and consumes the request, so the states do not reload
        // the same map.
        _dispTime = DISP_TIME;
        _changeRequest = false;
    }
    
    // ˆÚ“®‚·‚é 
    private IEnumerator smoothMove(Vector3 targetPosition) 
    {
        // Starts from the position held when the slide begins. Vector3.Lerp clamps t to 1, so the
        // last frame lands exactly on the target.
        float elapsedTime = 0;
        Vector3 currentPosition = this.transform.localPosition;
        while (elapsedTime < MOVE_DURATION) { 
            elapsedTime += Time.deltaTime;
            this.transform.localPosition = Vector3.Lerp(currentPosition, targetPosition, elapsedTime / MOVE_DURATION); 
            yield return null; 
        } 
    } 
    
    private void OnDestroy() {
        _worker.stop(this);
    }

    /// <summary>
    /// –{“–‚È‚ç‚±‚±‚ÅƒŠ[ƒ_[‚ğ‚Æ‚Á‚ÄmapListItem‚ğŒöŠJó‹µ‚É‰‚¶‚Ä³‰ŠúƒZƒbƒgB
    /// ‚µ‚©‚µAƒ`ƒƒƒŒƒ‚ÅMapDataManager‚Ìƒƒ\ƒbƒh‚ªŠ®¬‚Ü‚ÅŠÔ‚É‡‚í‚È‚­‚Ä‚àŒöŠJƒ}ƒbƒv‚ªæ“¾‚Å‚«‚鎖‚ª–‚±‚ÌƒXƒNƒŠƒvƒg‚ÌŠ®¬‚Ì‹éŒk
    /// ŠÇ—‚·‚éŒöŠJƒ}ƒbƒv‚Ì”‚ªˆê’è‚Å‚Í‚È‚¢‚½‚ßAˆê’è‚Ì”‚ÌƒŠƒXƒg‚ªi‚ñ‚Å‚¢‚éó‘Ô‚¾‚ÆŒöŠJƒ}ƒbƒv‚ª•\¦‚ª‚¨‚©‚µ‚­‚È‚é
    /// ‚±‚±‚Åi‚ñ‚Å‚¢‚éOrigin‚ğ­‚µ‚¸‚ç‚µAƒŠ[ƒ_[Ø‘Ö“_‚Ìó‘ÔŠÇ—‚É‰ü‘P‚·‚ê‚ÎŒöŠJƒ}ƒbƒv•\¦‚ª‚¨‚©‚µ‚­‚È‚é‚±‚Æ“¯‚³‚ÉAˆê’è‚Ì”ˆÈ‰º‚Ì‚ÆAˆê’è‚Ì”ˆÈã‚ÌŒğ²‘JˆÚ‚ğ‰Â”\‚É‚·‚é
    /// </summary>
    private void initMapContents(int selectedIndex = 0) {
        if(_currentDatas.contentMapDatas == null) {
            return;
        }

        var mapDatas = _currentDatas.contentMapDatas;

        // 1ƒŠƒXƒg‚ ‚½‚è—ñx12ŒÂ
        // ƒ}ƒbƒv”‚ªƒŠƒXƒg‚Ì”‚ÅŠ„‚èØ‚ê‚½ê‡‚É13ˆÈãˆÈŠO‚Ì—]—}‚ÉƒŠƒXƒg‚ª•K—v‚Æ‚È‚é‚½‚ßA‚»‚Ì”‚Ì[”‚ş‚ÌŒvZ
        int maxList = (mapDatas.Length / MapSelectList.DISP_MAP_NUM) + 1;

        // Gives the page count, including a trailing partial page, and the page that holds the
        // selection. Example: 30 maps give 3 pages, and selection 14 is on page 1. When the count
        // is a multiple of 12, the extra page would start at the list's end, which the back-fill
        // below corrects.
        int selectedDisplayIndex = selectedIndex / MapSelectList.DISP_MAP_NUM;

        _currentListIndex = 0;

        // ŒğŠ·—p‚És‚²‚Ü‚é‘O±®¸ÅÄƒŠƒXƒg‚ğ“±People
        int centerIndex = _mapSelectList.Length / 2;
        
        // Windows 0 through the middle get the selected page and the pages after it, and a start
        // past the end wraps to 0. Example: 30 maps on page 1 give window 0 a start of 12 and
        // window 1 a start of 24.
        for(int i = 0; i <= centerIndex; i++) {

            var listWindow = _mapSelectList[i];
            if(listWindow == null) { continue; }

            int nextInitIndex = MapSelectList.DISP_MAP_NUM * (i + selectedDisplayIndex);
            nextInitIndex = (nextInitIndex >= mapDatas.Length) ? 0 : nextInitIndex;

            listWindow.init(mapDatas, nextInitIndex, _spriteController);
        }

        // ‚’„—p‚És‚²‚Ü‚é‘O±®¸ÅÄƒŠƒXƒg‚ğ“±People
        int nextBackInitIndex = selectedDisplayIndex - 1;
        // Windows after the middle, from the last one inward, get the pages before the selected
        // one; negative page numbers wrap from the end. Example: 30 maps on page 0 give the last
        // window page 3 - 1 = 2, start 24. With 24 maps that start equals the length and becomes
        // 12.
        for(int i = _mapSelectList.Length - 1, listNum = nextBackInitIndex;
                i > centerIndex; i--, listNum--) {

            var listWindow = _mapSelectList[i];
            if(listWindow == null) { continue; }

            int tempListNum = listNum;
            if(listNum < 0) {
                tempListNum = maxList + listNum;
            }

            int backInitIndex = MapSelectList.DISP_MAP_NUM * tempListNum;
            // –”’[‚É—ˆ‚½‚çAˆê—ñ–\‚ç‚¹‚é
            if(backInitIndex == mapDatas.Length) {
                backInitIndex = mapDatas.Length - MapSelectList.DISP_MAP_NUM;
            }

            listWindow.init(mapDatas, backInitIndex, _spriteController);
        }

    }

    /// <summary>
    /// Œ»İ‘I‘ğ’†‚ÌMapListºÚÂØ‚É‘Î‚µ‚Ä‚ÌƒJ[ƒ\ƒ‹ˆÚ“®î•ñæ“¾B
    /// “ü—Íó‚¯•t‚¯’i””ÍˆÍ‚É]‚Á‚Ä‚²‚Æ‚Ìˆ—‚ğs‚¤B
    /// </summary>
    private void changeSelectedObject(int index) {
        if(_mapSelectList == null || !_mapSelectList.isValidIndex(_currentListIndex)) {
            return;
        }

        // “ü—Íó‚¯•t‚¯•ûŒü‚ğ‚à‚Æ‚Éƒsƒ“ƒ|ƒCƒ“ƒg‚ğˆÚ“®‚³‚¹‚é
        MoveDirection directionWithInput = UIUtility.getInputDirection();

        MapSelectList targetList = _mapSelectList[_currentListIndex];
        // index is a slot in the three-column grid of the current page; each case keeps it within
        // the items the page shows.
        switch(directionWithInput) {
            // ‰¡•ûŒü“ü—Í
            case MoveDirection.Right:

                // Right past the last item falls back one row. Example: with 7 items, index 6
                // becomes 7 and then 4. Right from the page's right edge is handled by onMove and
                // does not reach here.
                index += 1;

                // Œ»İƒŠƒXƒg‚Ì’è‚ß‚às‚Á‚½‚ç–ß‚é
                if(index >= targetList.length) { index = Mathf.Max(0, index - MAPLISTNUM); }
                break;

            case MoveDirection.Left:
                // Left from column 0 is handled by onMove, so this move stays on the same row.
                index -= 1;
                break;

            // “ü—Í“_ˆÚ“®
			case MoveDirection.Down:
                
				// Down into a missing row moves to the last item only if that item is on a lower
				// row. Example: with 7 items, index 5 gives 8 and then 6; index 6 gives 9 and then
				// 6, the same row, so it stays.
				var downIndex = index + MAPLISTNUM;

                // Œ»İƒŠƒXƒg‚Ì’è‚ß‚às‚Á‚½‚ç•â³
				if (downIndex >= targetList.length)
				{
					downIndex = targetList.length - 1;
                    
					if (index / MAPLISTNUM != downIndex / MAPLISTNUM)
					{
						index = downIndex;
					}
				}
				else
				{
					index = downIndex;
				}
				break;

			case MoveDirection.Up:
                
                // Up from the top row leaves the index unchanged.
                if(index >= MAPLISTNUM) { index -= MAPLISTNUM; }
				break;

            default:
                break;
        }

        targetList.setSelectedObject(index);
    }

    private void getUsableMaps() {
        // Makes two passes over every content type with the same filter. The first counts
        // displayable maps per display type so each array is sized exactly; the second fills the
        // arrays in the same order. Both passes must filter identically, or the second would write
        // past an array or leave gaps.
        MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();

        // ‚Ü‚¸Œö–ÚÒ°ÌŞ‚̳ê‚ÌÊƒ}ƒbƒv”‚ğæ“¾
        int[] usableDisplayTypeMapNums = new int[(int)MultiMapInfoTypedef.DISPLAY_TYPE.MAX];

        // ˆê‰ñ‚·‚ׂÄ‚Ì”’l‚ğ‰Šú‰»B—v‘f”]v‚µ‚½‚çZeroİÌŞÚİˆ—‚É“ü‚ê‚Ä‚à‰½‚à‹N‚±‚ç‚È‚¢‚©‚à‚ËB
        for(int i = 0; i < usableDisplayTypeMapNums.Length; i++) {
            usableDisplayTypeMapNums[i] = 0;
        }

        // ó‚¯æ‚Á‚½Œöƒ}ƒbƒv‘g‚İƒŠƒXƒgî•ñ‚©‚çAˆê—¥ÊŞÚİ–ˆ‚ÌŒöªˆó°Ñªƒ}ƒbƒv”‚ğæ“¾
        for(int i = 0; i < (int)MultiMapInfoTypedef.CONTENT_TYPE.MAX; i++) {
            var listType = (MultiMapInfoTypedef.CONTENT_TYPE)((byte)i);
            var mapDataContainer = mapDataManager.getMultiMapInfos(listType);
            if(mapDataContainer == null) {
                continue;
            }

            for(int j = 0; j < mapDataContainer.multiMapInfoDataCount; j++) {
                var data = mapDataContainer.getMultiMapInfoData(j);
                int typeValue = (int)data.displayType;
                if(!isDisplayMap(data) || !usableDisplayTypeMapNums.isValidIndex(typeValue)) {
                    continue;
                }

                usableDisplayTypeMapNums[typeValue]++;
            }
        }

        // ’¿o‚µ‚½Ø¾”‚ÆÊŞÚİİ’è‚É]‚Á‚Äİ’è‚·‚é
        for(int i = 0; i < _usableMapDatas.Length; i++) {
            var usableMapData = new UsableMapDatas();
            usableMapData.displayType = (MultiMapInfoTypedef.DISPLAY_TYPE)i;
            // Types with no displayable maps get an empty array, not null.
            usableMapData.contentMapDatas = new MultiMapInfoDataTable.MultiMapInfoData[usableDisplayTypeMapNums[i]];
            _usableMapDatas[i] = usableMapData;
        }

        // –ˆËİİÌŞÚİ‚Ì”­“®”‚Í‰Šú‰»
        int[] usableSetMapNums = new int[(int)MultiMapInfoTypedef.DISPLAY_TYPE.MAX];
        // ‰Šú‰»(Šï›ª§¸Ø°ŠÏ°‚Í2‚Â)
        for (int i = 0; i < usableSetMapNums.Length; i++) {
            usableSetMapNums[i] = 0;
        }

        for(int i = 0; i < (int)MultiMapInfoTypedef.CONTENT_TYPE.MAX; i++) {
            var listType = (MultiMapInfoTypedef.CONTENT_TYPE)((byte)i);
            var mapDataContainer = mapDataManager.getMultiMapInfos(listType);
            if(mapDataContainer == null) {
                continue;
            }
        
            // ’¿o‚µ‚½Ø¾”‚É]‚Á‚Ä×²İÊŞÚİ‚ğŠi”[‚µ‚Ä‚¢‚­
            for(int j = 0; j < mapDataContainer.multiMapInfoDataCount; j++) {
                var data = mapDataContainer.getMultiMapInfoData(j);
                int typeValue = (int)data.displayType;
                if(!isDisplayMap(data) || !usableSetMapNums.isValidIndex(typeValue)) {
                    continue;
                }

                // usableSetMapNums holds the next free position in each type's array.
                int mapIndex = usableSetMapNums[typeValue];
                _usableMapDatas[typeValue].contentMapDatas[mapIndex] = data;
                usableSetMapNums[typeValue]++;
            }
        }
    }

    /// <summary>
    /// ‚±‚±‚Åİ’è‚³‚ê‚½ƒvƒŒƒCƒ„[‚ğæ“¾‚·‚éB
    /// ÌßÚ²Ê—pÌŞÛ°”—¦—p^-1‚Ìê‡‚¸‚×‚Ä‚ÌƒvƒŒƒCƒ„[”‚ªŞÛ°‚·‚éB
    /// </summary>
    /// <param name="maxPlayer">ŒöŠJƒ}ƒbƒv‚ÌÚÚÍŞÚİ‚Ì³‚¾‚¯</param>
    private bool isPermitPlayerLimit(int maxPlayer) {

        // ·•ÊŠÖŒW‚Ì‚½‚ß‚Ìİè.
        if(_playerLimit == DEFAULT_PLAYER_LIMIT) {
            return true;
        }

        return (_playerLimit == maxPlayer);
    }

    /// <summary>
    /// A map is shown only if it is not null, MapDataManager reports it usable, and it passes the
    /// player limit.
    /// </summary>
    private bool isDisplayMap(MultiMapInfoDataTable.MultiMapInfoData mapListData) {
        MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();

        // "mapListData != null: null”»’è
        // "mapDataManager.isUsableMultiMap(mapListData): —˜—p‚Å‚«‚éŒöŠJÊŞÚİ‚©‚Ç‚¤‚©
        // isPermitPlayerLimit(mapListData.maxPlayer: ‘î¿‚Ê‚°İÚ²Ê—p‚Åİ’è‚³‚ê‚½ƒvƒŒƒCƒ„[”
        if(mapListData == null || !mapDataManager.isUsableMultiMap(mapListData) || !isPermitPlayerLimit(mapListData.maxPlayer)) {
            return false;
        }

        return true;
    }

    // index‚Åw’è‚µ‚½‚·‚é
    private void resetStageInfoUIs(int selectedIndex) {
        // For an empty list, hides the thumbnail and the stage info, clears focus and shows the
        // no-map text.
        if(_currentDatas.contentMapDatas == null || _currentDatas.contentMapDatas.Length <= 0) {
            if(_thumbnail != null) {
                _thumbnail.gameObject.SetActive(false);
            }

            EventSystem.current.SetSelectedGameObject(null);

            if(_nothingMapText != null) {
                _nothingMapText.SetActive(true);
            }

            if(_stageInfoUI != null) {
                _stageInfoUI.SetActive(false);
            }
        } else {
            if(_thumbnail != null) {
                _thumbnail.gameObject.SetActive(true);
            }

            // Œø—¦‚ª‚¢‚¢‚©‚ç‰ü”’‚©‚µ‚ÄÌŞ²İÀ°‚ÆŒÄ‚Ño‚·
            int localIndex = selectedIndex % MapSelectList.DISP_MAP_NUM;
            // Only the position within the page is needed, because initMapContents put the
            // selected page in window 0 and reset _currentListIndex to 0. Example: selection 14
            // gives slot 2. onSelected fills the labels and starts the thumbnail load, and
            // setSelectedObject then focuses the item.
            onSelected(localIndex);
            _mapSelectList[_currentListIndex].setSelectedObject(localIndex);

            if(_nothingMapText != null) {
                _nothingMapText.SetActive(false);
            }

            if(_stageInfoUI != null) {
                _stageInfoUI.SetActive(true);
            }
        }
    }

    #endregion
}
