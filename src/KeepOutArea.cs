/*
 * A map area that covers a centre cell plus offset cells and answers, for each cell and entry
 * direction, whether a player, enemy, fire or bomb may enter. start places the area and registers
 * it on the centre and every offset cell. Each offset is paired with the direction bits at the
 * same array index, and deactivate unregisters the cells and drops both arrays. update never
 * reports expiry.
 */
using UnityEngine;

/// <summary>
/// キープアウトエリアクラス
/// </summary>
public class KeepOutArea : AbstractInstant
{
    private IntVector3[] _offsets = null;               // エフェクトオフセット
    private EntryDir[] _denayEntryDirs = null;       // 進入禁止方向


    /// <summary>コンストラクタ</summary>
    public KeepOutArea()
    {

    }

    /// <summary>開始</summary>
    public void start(IntVector3 mapIndex, IntVector3[] effectOffsets, EntryDir[] denayEntryDirs)
    {
        setMapIndex(mapIndex);

        _offsets = effectOffsets;
        // Index i of denayEntryDirs belongs to index i of effectOffsets. An offset with no
        // matching entry allows every direction.
        _denayEntryDirs = denayEntryDirs;

        // マップに入場
        entryMap(_offsets);
    }

    /// <summary>要素から無効にする</summary>
    public override void deactivate()
    {
        // マップから退場
            exitMap(_offsets);

        // Both arrays are dropped only after exitMap has used the offsets.
        _offsets = null;
        _denayEntryDirs = null;

        base.deactivate();
    }

    public bool isAllowEntryPlayer(IntVector3 toIndex, IntVector3 fromIndex)
    {
        IntVector3 movement = toIndex - fromIndex;
        // A move with no x or z change, such as a purely vertical one, is always allowed.
        if (movement.x == 0 && movement.z == 0)
        {
            return true;
        }

        // 進入禁止方向リスト
        EntryDir denayEntryDir = new EntryDir();
        if (!findAreaDenay(out denayEntryDir, toIndex))
        {
            return true;
        }

        // Each direction follows the sign of its axis. Moving from (2,0,2) to (3,0,2) gives +x, so
        // the AXIS_X_PLUS bit of the player mask decides.
        int dir1 = movement.x > 0 ? (int)MapDef.DIR.AXIS_X_PLUS : (int)MapDef.DIR.AXIS_X_MINUS;
        int dir2 = movement.z > 0 ? (int)MapDef.DIR.AXIS_Z_PLUS : (int)MapDef.DIR.AXIS_Z_MINUS;

        // 進入方向と向きをあわせて許可か拒否を判定する
        if (movement.x != 0)
        {
            // When the move has any x component, only the x direction is checked, even for a
            // diagonal move.
            return !denayEntryDir.player.isUp(dir1);
        }
        else if (movement.z != 0)
        {
            return !denayEntryDir.player.isUp(dir2);
        }
        else
        {
            return !(denayEntryDir.player.isUp(dir1) || denayEntryDir.player.isUp(dir2));
        }
        
    }

    /// <summary>
    /// エネミー進入判定
    /// </summary>
    /// <param name="entryIndex">エネミーから見たキープアウトマスの位置</param>
    /// <param name="entryDir">エネミーから見たキープアウトマスへの進入方向</param>
    /// <returns></returns>
    public bool isAllowEntryEnemy(IntVector3 entryIndex, MapDef.DIR entryDir)
    {
        // 進入禁止方向リスト
        EntryDir denayEntryDir = new EntryDir();
        if (!findAreaDenay(out denayEntryDir, entryIndex))
        {
            return true;
        }

        // The enemy, fire and bomb checks take the direction from the caller instead of deriving
        // it from two positions.
        return !denayEntryDir.enemy.isUp((int)entryDir);
    }

    /// <summary>
    /// 炎進入判定
    /// </summary>
    /// <param name="entryIndex">炎から見たキープアウトマスの位置</param>
    /// <param name="entryDir">炎から見たキープアウトマスへの進入方向</param>
    /// <returns></returns>
    public bool isAllowEntryFire(IntVector3 entryIndex, MapDef.DIR entryDir)
    {
        // 進入禁止方向リスト
        EntryDir denayEntryDir = new EntryDir();
        if (!findAreaDenay(out denayEntryDir, entryIndex))
        {
            return true;
        }

        return !denayEntryDir.fire.isUp((int)entryDir);
    }

    /// <summary>
    /// ボム進入判定
    /// </summary>
    /// <param name="entryIndex">ボムから見たキープアウトマスの位置</param>
    /// <param name="entryDir">ボムから見たキープアウトマスへの進入方向</param>
    /// <returns></returns>
    public bool isAllowEntryBomb(IntVector3 entryIndex, MapDef.DIR entryDir)
    {
        // 進入禁止方向リスト
        EntryDir denayEntryDir = new EntryDir();
        if (!findAreaDenay(out denayEntryDir, entryIndex))
        {
            return true;
        }

        return !denayEntryDir.bomb.isUp((int)entryDir);
    }

    /// <summary>中盤更新を一時停止させる</summary>
    public override void pause() {}

    /// <summary>中盤更新を再開させる</summary>
    public override void resume() {}

    /// <summary>更新して、結果が「寿命切れ」の場合はtrue</summary>
    /// <returns>寿命切れの場合はtrue、それ以外はfalse</returns>
    public override bool update() { return false; }

    #region STRUCT
    /// <summary>
    /// 進入禁止方向情報構造体
    /// </summary>
    public struct EntryDir
    {
        public Bit8 player;     //<! プレイヤー進入禁止方向
        public Bit8 enemy;      //<! エネミー進入禁止方向
        public Bit8 fire;       //<! 炎進入禁止方向
        public Bit8 bomb;       //<! ボム進入禁止方向
    }
    #endregion // STRUCT

    #region Tools
    // マス位置から進入禁止方向情報を取得する
    private bool findAreaDenay(out EntryDir denay, IntVector3 mapIndex)
    {
        denay = new EntryDir();

        // Without offsets no cell is found, so every check allows entry.
        if (_offsets == null) { return false; }

        for (int i = 0; i < _offsets.Length; ++i)
        {
            IntVector3 index = mapIdx + _offsets[i];
            // Cells match on x and z only, so any height in the same column uses the same denial
            // bits.
            if (mapIndex.x == index.x && mapIndex.z == index.z)
            {
                if (_denayEntryDirs.isValidIndex(i))
                {
                    denay = _denayEntryDirs[i];
                    return true;
                }
            }
        }

        return false;
    }
    #endregion // Tools
}
