/*
 * Holds the map info for one list button. MapSelectList sets it when filling a page, and
 * MapListController reads it on selection and when the battle map is requested.
 */
using UnityEngine;
using UnityEngine.EventSystems;


///////////////////////////////////////
// ListItemº°½¯Ìß‚Ì1‰‰ñ•ª‚Ìî•ñNode
// ”z—ÊÀ²½Ä‰½‚à‹crŠÔ‚Ítrue‚ğİ’è
// ó‘ÔÀƒƒ“İ/ƒŠ‚Ö‚¢ˆÚ“® E¿¯–°×°/²Ú°¸İ––ód
///////////////////////////////////////
/// <summary>
/// ŒöŠJƒ}ƒbƒvˆê——‰æ–ÊMapListItemÛ½sS‚²‚Æ‚ÌÆ°ÓŞÜ°ÄŞ‚É“n‚·–îñİªÄ°ÑüİÊŞÚİNodeB
/// ‘æ1ˆø”ˆêH’Ê‚µ‚Ä‚µ‚Ü‚¤‚Æô´ŞÀİÊŞÛ°“ü—Íó‚¯•t‚¯’iŠüŠ¦çÙàÀ‚ğ‚·‚é
/// ‚É‚µ‚idetailData‚Í‚»‚ë‚»‚ëÁ‚µ‚Ä–œJˆÚc‚·‚é
/// </summary>
public class MapListItem : ListItemBase {
    private MultiMapInfoDataTable.MultiMapInfoData _multiMapInfo;
    public MultiMapInfoDataTable.MultiMapInfoData multiMapInfo { get { return _multiMapInfo; } }

    public void setItemInformation(MultiMapInfoDataTable.MultiMapInfoData mapData) { 
        _multiMapInfo = mapData; 
    }
}
