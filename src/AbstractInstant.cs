/*
 * Keeps a slot index, a map position and an active flag for an object placed on the map, and
 * registers or unregisters that slot index on the map element at the position and at any offsets
 * from it. entryMap and exitMap need a Map from init before they do anything. activate supplies
 * the slot index, setMapIndex supplies the position, and deactivate clears both. exitMap acts only
 * after an entry has succeeded. Subclasses supply pause, resume and update, where update returns
 * true once the object has expired.
 */
using UnityEngine;

public abstract class AbstractInstant
{
    public const int INVALID_INSTANT_INDEX = -1;    //<! 無効な要素インデックス

    private Map     _map = null;
    private bool    _isActive = false;
    /// <summary>
    /// Set by entryMap once a map is present and cleared by exitMap, so exitMap never unregisters
    /// before an entry or twice in a row.
    /// </summary>
    private bool    _inMap = false;

    protected AbstractInstant()
    {

    }

    /// <summary>要素インデックス</summary>
    public int idx { get { return _idx; } }
    private int _idx = AbstractInstant.INVALID_INSTANT_INDEX;   //<! 要素インデックス

    /// <summary>マップ上での配置</summary>
    public IntVector3 mapIdx { get { return _mapIdx; } }     // <! マップインデックス
    private IntVector3 _mapIdx = MapDef.INVALID_INDEX;         // <! マップインデックス

    /// <summary>有効フラグ</summary>
    public bool isActive { get { return _isActive; } }      //<! 有効フラグ

    /// <summary>マップ配置に作成</summary>
    public virtual void init(Map mapInstance)
    {
        _map = mapInstance;
    }

    /// <summary>マップ配置に破棄</summary>
    public virtual void destroy()
    {
        _map = null;
    }

    /// <summary>要素から有効にする</summary>
    /// <param name="areaIndex">エリアインデックス</param>
    public virtual void activate(int areaIndex)
    {
        _idx = areaIndex;
        _isActive = true;
    }

    /// <summary>エリア要素から無効にする</summary>
    public virtual void deactivate()
    {
        _idx = AbstractInstant.INVALID_INSTANT_INDEX;
        // The position is cleared along with the index, so a reused instance has to be placed
        // again with setMapIndex before its next entryMap.
        _mapIdx = MapDef.INVALID_INDEX;
        _isActive = false;
    }

    /// <summary>マップ上での配置を設定する</summary>
    /// <param name="mapIndex">マップインデックス</param>
    public virtual void setMapIndex(IntVector3 mapIndex)
    {
        _mapIdx = mapIndex;
    }

    /// <summary>指定オフセットのマップ配置に入場する</summary>
    /// <param name="offsets"></param>
    public virtual void entryMap(IntVector3[] offsets = null)
    {
        // With no map, nothing is registered and the in-map flag stays false, so a later exitMap
        // also does nothing.
        if (_map == null) { return; }

        // 中心点
        {
            Map.MapElement ele = _map.getMapElement(_mapIdx);
            if (ele != null)
            {
                ele.entryInstant(_idx);
            }
        }

        // オフセット位置
        if (offsets != null)
        {
            for (int i = 0; i < offsets.Length; ++i)
            {
                // Offsets are relative to the centre: with the centre at (2,0,3), an offset of
                // (1,0,0) registers at (3,0,3). Positions with no map element are skipped.
                IntVector3 pos = _mapIdx + offsets[i];
                Map.MapElement ele = _map.getMapElement(pos);
                if (ele == null) { continue; }

                ele.entryInstant(_idx);
            }
        }

        _inMap = true;
    }

    /// <summary>指定オフセットのマップ配置から退場する</summary>
    /// <param name="offsets"></param>
    public virtual void exitMap(IntVector3[] offsets = null)
    {
        if ((_map == null) || !_inMap) { return; }

        // オフセット位置
        if (offsets != null)
        {
            for (int i = 0; i < offsets.Length; ++i)
            {
                IntVector3 pos = _mapIdx + offsets[i];
                Map.MapElement ele = _map.getMapElement(pos);
                if (ele == null) { continue; }

                ele.exitInstant(_idx);
            }
        }

        // 中心点
        {
            // Unregistering runs in the reverse order of entryMap, with the offsets first and the
            // centre last.
            Map.MapElement ele = _map.getMapElement(_mapIdx);
            if (ele != null)
            {
                ele.exitInstant(_idx);
            }
        }

        _inMap = false;
    }

    /// <summary>中盤更新を一時停止させる</summary>
    public abstract void pause();

    /// <summary>中盤更新を再開させる</summary>
    public abstract void resume();

    /// <summary>更新して、結果が「寿命切れ」の場合はtrue</summary>
    /// <returns>寿命切れの場合はtrue、それ以外はfalse</returns>
    public abstract bool update();

    /// <summary>
    /// Returns null when no map is set, so subclasses can query cells before init or after destroy
    /// without their own null check.
    /// </summary>
    protected Map.MapElement getMapElement(IntVector3 index)
    {
        if (_map == null)
        {
            return null;
        }
        return _map.getMapElement(index);
    }
}
