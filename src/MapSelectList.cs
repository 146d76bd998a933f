/*
 * Manages one page of up to twelve map buttons, laid out three wide and four tall.
 * attachItemInformation copies a run of the shared map array, starting at a given offset, into the
 * page's slots and hides slots past the array's end. The number of slots it shows becomes length,
 * and the selection methods clamp a requested slot to that count before focusing it through the
 * event system.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// °Ï¸Ş–ˆË°¾Ù‚içÞÚÇÑ°ÙşêƒŠƒXƒgf[ƒ^‹“@”\‚­‚ç‚¢j
/// ¶EƒXƒ‰ƒCƒhˆ—‚ª•K—v‚É‚È‚Á‚½‚Æ‚«‚É’Ê‚µ´²İÀ°‚Æ‚³‚ê‚é±½Ä°¸Ş§¸½½™¯Ê
/// °–ˆ‚É‚±‚ÌÛ½sŠÇ—‚·‚é”’l”‚ª‹²“™‚³‚êAÏİáŒû™¥‚ÅÀ½Şİª¸Ä‚É’¼Ú¾İÀİÚ²Ê—p“™‚Åİ’è
/// </summary>
public class MapSelectList : MonoBehaviour {

    /// <summary>
    /// Pairs a slot's button with the Image that shows its small thumbnail; it is serialized so the
    /// slots are set up in the Inspector.
    /// </summary>
    [Serializable]
    private struct ListElementData {

        public ListElementData(MapListItem mapListItem, Image miniThumbnail) {
            this.mapListItem = mapListItem;
            this.miniThumbnail = miniThumbnail;
        }

        public MapListItem mapListItem;
        public Image miniThumbnail;
    }

    // ˆê——‰æ–Ê‚©‚çİ–â³‚³‚êİÎİİÙİ‚È‚Ì‚Å“‡UƒRƒƒ“ƒgï¿½ÄŞÀª¸Ä‚É“ü—Íó‚¯•t‚¯ğ‚·‚é
    public const int     LIST_COLUMN         =  3;       // ‰¡—ñ‚ÌŒÂ”
    public const int     LIST_ROW            =  4;       // c—ñ‚ÌŒÂ”
    public const int     DISP_MAP_NUM        = 12;       // Œöƒ}ƒbƒv‚ÉÄÎÛ½ª˜Aİ‚É•\¦‚·‚é”

    // 1‰‰ñ•ª‚ÌÛ½s¼¯ÌŞ“à‚ÅÎŞÌª¸Ä‚ğ‚¤‚Ü‚­‰ü‘P‚·‚éŒû–@s‚÷‚ÈĞ‚¦Ü‚¹‚ñ•s–¾
    public const int     DEFAULT_PLAYER_LIMIT = -1;     // ·•Êİ’è‚Ì‚½‚ß‚Ìî•ñ

    [SerializeField]
    private ListElementData[] _listElementDatas = new ListElementData[12];
    /// <summary>
    /// Offset in the map array of the page's first slot; MapListController uses it to pick the
    /// neighbouring page's start.
    /// </summary>
    private int _startIndex;
    /// <summary>
    /// Number of slots shown by the last attachItemInformation call; selection is clamped to it.
    /// </summary>
    private int _length;

    // ---------------------------------------------
    // u‚µw’èv“I‚Ì‚±‚Æ‚ğ‚·‚éB
    // ‚½‚¾‚µŒ©‚½–Ú(Viewer)Ìª¸ÄİÊŞÚİ‚ÍİİÊŞÚİƒNƒ‰ƒXŠO‚Éæ“ªˆÊ’u‚ğ´²İÀ°‚Æ‚µ‚Ä
    // ’¼Ú°ÂÀŞ°‚³‚¹‚ÄƒXƒNƒŠƒvƒg‚É“n‚·
    // ---------------------------------------------
    public int startIndex { get { return _startIndex; } }

    // ---------------------------------------------
    // İİÍŞÚİˆÊ’u‚ğİİÎŞÌª¸Ä‚É“ü—Íó‚¯•t‚¯‚³‚¹‚é
    // ”ÍˆÍŠO‚È‚Ç‘I‘ğ•s‰Â”\‚È‚Ç‚Í‚È‚¢•z’u‚È‚Ç‚ÍŠù‚É‹ê
    // İÊŞÚİ‚ÍƒCƒ“ƒXƒyƒNƒ^‚©‚ç‚Ì“d—ÍGƒ}ƒbƒvŒQ‚ÍŠeî•ñ‚©‚ç‚Ì“d—Í(op)
    // ---------------------------------------------

    public int length { get { return _length; } }

    #region public‚ÅÄŞÌª½İ‚³‚êÎŞİ½Ş‘\Š‡€ß‚½‚­(op)»•¡à


    public void init(MultiMapInfoDataTable.MultiMapInfoData[] usableMapDatas, int startIndex, ISpriteController spriteController) {
        attachItemInformation(usableMapDatas, startIndex, spriteController);
    }

    // ó“n‚·†¯¸”Ô‚Ü‚Åæ“¾
    public MapListItem getMapItem(int index) {
        if(_listElementDatas == null || !_listElementDatas.isValidIndex(index)) {
            return null;
        }

        return _listElementDatas[index].mapListItem;
    }
    #endregion

    /// <summary>
    /// ô´ŞÀİÊŞÚİ°ÌŞÁ·†¯¸Şî•ñæ“¾
    /// </summary>
    public void attachItemInformation(MultiMapInfoDataTable.MultiMapInfoData[] usableMapDatas, int startIndex, ISpriteController spriteController) {
        if(usableMapDatas == null) { return; }

        _startIndex = startIndex;
        _length = 0;

        int mapDataNum = startIndex;
        // Slot i shows map startIndex + i. Example: startIndex 24 with 30 maps fills slots 0 to 5
        // and hides slots 6 to 11.
        for(int i = 0; i < DISP_MAP_NUM; i++, mapDataNum++) {

            // ‡•Ê—p½Ş·»‡‚³İÈİÛ½s»­½Ş·Zİüİª»¼Ò²İÄŞ®İæ“¾
            if(!_listElementDatas.isValidIndex(i)) { continue; }
            var elementData = _listElementDatas[i];
            var mapItem = elementData.mapListItem;
            if(mapItem == null) {
                // A slot without a button stops the fill and leaves the later slots unchanged.
                return;
            }

            var gameObject = mapItem.gameObject;

            // ô´ŞÀİÊŞÚİ‚ç‚µ‚«ÊŞÚİ‚ª‚È‚¢‚Æ‚«‚Íî•ñ“ü‚ê‚¸
            if(!usableMapDatas.isValidIndex(mapDataNum)) {
                gameObject.SetActive(false);
                continue;
            }

            var mapInfo = usableMapDatas[mapDataNum];

            // A null entry leaves the slot as it was and uncounted.
            if(mapInfo == null) { continue; }

            // ÑÄİÀİ‚Ì¾°À¼­°İİ’è
            mapItem.itemID = mapInfo.mapId;

            // Ü°¹ÊŞÚİİˆÊ’u‚ÅThumbNailÊŞÚİæ“¾
            mapItem.setItemInformation(mapInfo);

            // ‰æ‘œİ’èA“xò³İÍ²Ê—p
            var thumbnail = elementData.miniThumbnail;
            // A slot whose thumbnail Image is missing keeps the new data but is neither activated
            // nor counted.
            if(thumbnail == null) { continue; }

            gameObject.name = mapInfo.mapName;

            if(spriteController != null) {
                thumbnail.sprite = spriteController.getSprite(mapInfo.thumbnailMiniPath);
            }

            gameObject.SetActive(true);
            // length counts only the slots activated in this call.
            _length++;
        }
    }

    /// <summary>
    /// ‹æ‰æ‚È‚¢(ÜŞÌŞ¥¾ÙƒZİ½Ş)‚Æ‚«‚Ìİ½³°À
    /// ÚŞİÊß½Ä°Ù‚µ‚½Æ¼Š®—Ø³İ½³°À
    /// İİŞİÔëÏİ]ŞÛ°‚©‚ç³‚è’¼‚µ“ü—Íó‚¯•t‚¯ğİÊŞÚİˆÊ’u‚ğİİ
    /// </summary>
    public void setNewPageSelectedObject(int selectedIndex, MoveDirection moveDirection) {

        switch(moveDirection) {
            // Stepping back by whole columns keeps the column while moving up to a row that
            // exists. Example: slot 9 on a page of 7 items becomes 6.
            case MoveDirection.Right:
                // ‚½‚Ù‚¿‚á‚ñ‚İ•ûƒkƒƒŒƒXƒPƒA
                while(selectedIndex >= length) {
                    selectedIndex -= LIST_COLUMN;
                }

                break;
            // Going left there is no column to keep, so the slot is clamped to the last item.
            // Example: slot 5 on a page of 4 items becomes 3.
            case MoveDirection.Left:

                // ‚½‚Ù‚¿‚á‚ñ‚İ•ûƒkƒƒŒƒXƒPƒA
                if(selectedIndex >= length) {
                    selectedIndex = length - 1;
                }

                break;

            default:
                break;
        }

        // An empty page drives the index negative above, so it is floored at slot 0.
        if(selectedIndex < 0) {
            selectedIndex = 0;
        }

        if(_listElementDatas[selectedIndex].mapListItem == null) {
            return;
        }

        EventSystem.current.SetSelectedGameObject(_listElementDatas[selectedIndex].mapListItem.gameObject);
    }

    /// <summary>
    /// Uses the same column-keeping clamp as the Right case of setNewPageSelectedObject, for moves
    /// within a page.
    /// </summary>
    public void setSelectedObject(int selectedIndex) {
        if(_listElementDatas == null) {
            return;
        }

        // ‚½‚Ù‚¿‚á‚ñ‚İO›–aŞÉ³‚ªı‚µ¢
        while(selectedIndex >= length) {
            selectedIndex -= LIST_COLUMN;
        }

        if(selectedIndex < 0) {
            selectedIndex = 0;
        }

        if(_listElementDatas[selectedIndex].mapListItem == null) {
            return;
        }

        EventSystem.current.SetSelectedGameObject(_listElementDatas[selectedIndex].mapListItem.gameObject);
    }
}
