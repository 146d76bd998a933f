/*
 * Static helpers for the map grid: converting between world positions and integer cell indices,
 * and checking whether cells are empty, ridable or breakable. Each column check starts from the
 * caller's index, fetches cells one at a time through map.getMapElement, and returns false as soon
 * as a cell is null or fails a test. Because IntVector3 is a struct, the idx parameter is a copy,
 * so moving it up and down never changes the caller's value. The ridable and breakable checks look
 * at three stacked cells: the floor cell just below idx, the cell at idx, and the cell above it.
 * On the y axis a cell is half a world unit tall.
 */
using UnityEngine;

/// <summary>
/// マップに関する便利クラス
/// </summary>
public static class MapUtility
{
    /// <summary>
    /// 爆強制1発水色設定がされたマップ情報か
    /// </summary>
    /// <param name="mapInfo"></param>
    /// <returns></returns>
    public static bool isForceBombClassicMap( MultiMapInfoDataTable.MultiMapInfoData mapInfo )
    {
        // A null map info counts as not forced.
        if ( mapInfo == null ) return false;

        // Only built-in content with one of the four listed ids qualifies, so other content that
        // reuses one of these ids returns false.
        byte mapId = mapInfo.mapId;
        return MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN == mapInfo.contentType
            && ( 0 == mapId || 8 == mapId || 16 == mapId || 28 == mapId );
    }

    /// <summary>
    /// MapElementEscortTargetを目的のインデックス値に変換する
    /// </summary>
    /// <param name="mapElemEscortTargetBits"></param>
    /// <returns></returns>
    public static Bit32 convToEscortTargetIndexBits( Bit32 mapElemEscortTargetBits )
    {
        // After the right shift by 8, bit 9 of the input becomes bit 1, so the target index bits
        // start at position 0.
        mapElemEscortTargetBits.shiftR( 8 );    // マップの素材情報を省いて8bitにする
        return mapElemEscortTargetBits;
    }

    //------------------------ Map ------------------------
    /// <summary>
    /// 3Dでの座標を、配列とかIntVector3で使うときのインデックスに変換する
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public static IntVector3 posToIndex( Vector3 pos )
    {
        // x and z snap to the nearest cell; Mathf.RoundToInt sends exact halves to the even
        // integer. y is doubled and then floored, so y = 1.3 gives 2.6 and cell 2, and y = 0.49
        // gives cell 0.
        return new IntVector3(
            Mathf.RoundToInt( pos.x ),
            Mathf.FloorToInt( pos.y * 2f ),
            Mathf.RoundToInt( pos.z )
        );
    }

    /// <summary>
    /// 配列とかIntVector3で使うときのインデックスを、3Dでの座標に変換する
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public static Vector3 indexToPos( IntVector3 index )
    {
        // This is the inverse of posToIndex, but only for cell bases: y index 2 gives 1.0, so a
        // position at y = 1.3 comes back as 1.0.
        return new Vector3( index.x, index.y * 0.5f, index.z );
    }

    //------------------------ Map.MapElement ------------------------
    /// <summary>
    /// 指定高さでモノがない柱かどうかを返す
    /// </summary>
    /// <param name="map"></param>
    /// <param name="idx"></param>
    /// <param name="height"></param>
    public static bool isEmpty( Map map, IntVector3 idx, int height )
    {
        // With no map, the column is reported as not empty.
        if ( map == null ) { return false; }

        // Walks height cells upward starting at idx. A height of zero or less skips the loop and
        // returns true.
        for ( int height_count = 0; height_count < height; ++height_count )
        {
            Map.MapElement mapElement = map.getMapElement( idx );
            // A null element counts as occupied. This overload checks every kind of occupant and
            // passes true to isExistBomb, while the bit-filtered overload below passes false.
            if ( mapElement == null ||
                 mapElement.isExistBlock ||
                 mapElement.isExplosion ||
                 mapElement.isExistBomb( true ) ||
                 mapElement.isExistItem ||
                 mapElement.isExistPlayer ||
                 mapElement.isExistEnemies )
            {
                return false;
            }

            // Moves up one cell, which is half a world unit.
            ++idx.y;
        }

        // Every cell in the column passed.
        return true;
    }

    /// <summary>
    /// 指定高さで指定のモノがない柱かどうかを返す
    /// </summary>
    /// <param name="map"></param>
    /// <param name="idx"></param>
    /// <param name="height"></param>
    /// <param name="checkTargetBits"></param>
    public static bool isEmpty( Map map, IntVector3 idx, int height, Bit32 checkTargetBits )
    {
        // With no map, the column is reported as not empty.
        if ( map == null ) { return false; }

        // Same upward walk as the overload above. Zero or negative height returns true.
        for ( int height_count = 0 ; height_count < height; ++height_count )
        {
            Map.MapElement mapElement = map.getMapElement( idx );
            if ( mapElement == null )
            {
                // A null element fails no matter which bits are set.
                return false;
            }
            else
            if ( ( checkTargetBits.isUp( MapDef.BIT_BLOCK_ONLY ) == true && mapElement.isExistBlock ) ||
                 ( checkTargetBits.isUp( MapDef.BIT_FIRE_ONLY ) == true && mapElement.isExplosion ) ||
                 ( checkTargetBits.isUp( MapDef.BIT_BOMB_ONLY ) == true && mapElement.isExistBomb( false ) ) ||
                 ( checkTargetBits.isUp( MapDef.BIT_ITEM_ONLY ) == true && mapElement.isExistItem ) ||
                 ( checkTargetBits.isUp( MapDef.BIT_PLAYER_ONLY ) == true && mapElement.isExistPlayer ) ||
                 ( checkTargetBits.isUp( MapDef.BIT_ENEMY_ONLY ) == true && mapElement.isExistEnemies ) ) 
            {
                return false;
            }

            // Moves up one cell.
            ++idx.y;
        }

        return true;
    }

    //------------------------ 複合処理 ------------------------
    /// <summary>
    /// センターオブジェクトなどの移動・乗船可能な場所か調べる
    /// </summary>
    /// <param name="map"></param>
    /// <param name="idx"></param>
    /// <param name="checkTargetBits"></param>
    public static bool isEmptyObjRidableSpace( Map map, IntVector3 idx, Bit32 checkTargetBits )
    {
        // ブロックが乗船ブロックか
        --idx.y;
        // idx was lowered by one, so this reads the floor cell under the target.
        Map.MapElement targetBlockMapElement = map.getMapElement( idx );
        if ( targetBlockMapElement == null )
        {
            return false;
        }
        else
        if ( targetBlockMapElement.isPressed || targetBlockMapElement.isExistBlock == false || targetBlockMapElement.block.objRidable == false )
        {
            return false;
        }

        // Back to the target cell. It must exist, must not be pressed, and must hold none of the
        // objects selected by checkTargetBits.
        ++idx.y;
        Map.MapElement tagetMapElement = map.getMapElement( idx );
        if ( tagetMapElement == null || tagetMapElement.isPressed == true )
        {
            return false;
        }
        else
        if ( MapDef.isExistsObj( tagetMapElement, checkTargetBits ) )
        {
            return false;
        }

        // The cell above the target gets the same test, so two free cells of headroom are
        // required.
        ++idx.y;
        Map.MapElement targetPlayerMapEelemnt = map.getMapElement( idx );
        if ( targetPlayerMapEelemnt == null || targetPlayerMapEelemnt.isPressed == true )
        {
            return false;
        }
        else
        if ( MapDef.isExistsObj( targetPlayerMapEelemnt, checkTargetBits ) )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// センターオブジェクトなどの移動・乗船可能な場所か調べる
    /// </summary>
    /// <param name="map"></param>
    /// <param name="idx"></param>
    /// <param name="checkTargetBits"></param>
    public static bool isEmptyRidableSpace( Map map, IntVector3 idx, Bit32 checkTargetBits )
    {
        // ブロックが乗船ブロックか
        --idx.y;
        // Same three-cell layout as isEmptyObjRidableSpace, but the floor block is tested with
        // block.ridable instead of objRidable.
        Map.MapElement targetBlockMapElement = map.getMapElement( idx );
        if ( targetBlockMapElement == null )
        {
            return false;
        }
        // isExistBlock short-circuits before block.ridable is read.
        if ( targetBlockMapElement.isPressed || targetBlockMapElement.isExistBlock == false || targetBlockMapElement.block.ridable == false )
        {
            return false;
        }

        // The target cell must exist, not be pressed, and hold no object selected by
        // checkTargetBits.
        ++idx.y;
        Map.MapElement tagetMapElement = map.getMapElement( idx );
        if ( tagetMapElement == null || tagetMapElement.isPressed == true )
        {
            return false;
        }
        else
        if ( MapDef.isExistsObj( tagetMapElement, checkTargetBits ) )
        {
            return false;
        }

        // The cell above the target gets the same test.
        ++idx.y;
        Map.MapElement targetPlayerMapEelemnt = map.getMapElement( idx );
        if ( targetPlayerMapEelemnt == null || targetPlayerMapEelemnt.isPressed == true )
        {
            return false;
        }
        else
        if ( MapDef.isExistsObj( targetPlayerMapEelemnt, checkTargetBits ) )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// センターオブジェクトなどの進行方向にのみ乗船可能な場所か調べる
    /// </summary>
    /// <param name="map"></param>
    /// <param name="idx"></param>
    /// <param name="checkTargetBits"></param>
    public static bool isEmptyRidableSpace( Map map, IntVector3 idx, MapDef.DIR dir, Bit32 checkTargetBits )
    {
        // ブロックが乗船ブロックか
        --idx.y;
        // In this overload the floor is tested with ridableUnit(dir), and none of the three cells
        // is checked for isPressed.
        Map.MapElement targetBlockMapElement = map.getMapElement( idx );
        if ( targetBlockMapElement == null )
        {
            return false;
        }
        // isExistBlock short-circuits before block is read.
        if ( targetBlockMapElement.isExistBlock == false || targetBlockMapElement.block.ridableUnit( dir ) == false )
        {
            return false;
        }

        // Only bit positions 0 and 3 of checkTargetBits are read here. Other bits have no effect
        // on this check.
        bool checkBlock = checkTargetBits.isUp( 0 );
        bool checkBomb = checkTargetBits.isUp( 3 );

        ++idx.y;
        Map.MapElement tagetMapElement = map.getMapElement( idx );
        if ( tagetMapElement == null )
        {
            return false;
        }
        else
        if ( ( checkBlock == true && tagetMapElement.isExistBlock == true )
          || ( checkBomb == true && tagetMapElement.isExistBomb( false ) ) )
        {
            return false;
        }

        // The cell above the target gets the same block and bomb test.
        ++idx.y;
        Map.MapElement targetPlayerMapEelemnt = map.getMapElement( idx );
        if ( targetPlayerMapEelemnt == null )
        {
            return false;
        }
        else
        if ( ( checkBlock == true && targetPlayerMapEelemnt.isExistBlock == true )
          || ( checkBomb == true && targetPlayerMapEelemnt.isExistBomb( false ) ) )
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// 例外的な開始条件を持つゲートライドから進行方向にのみ乗船可能な場所か調べる
    /// </summary>
    /// <param name="map"></param>
    /// <param name="idx"></param>
    /// <param name="checkTargetBits"></param>
    public static bool isEnableEntryRidableEmptySpace( Map map, IntVector3 idx, MapDef.DIR dir, Bit32 checkTargetBits , int relativeHeight )
    {
        // ブロックが乗船ブロックか
        --idx.y;
        // Like the direction-based isEmptyRidableSpace, but the floor block must also pass
        // enableEntryUnit(dir, relativeHeight).
        Map.MapElement targetBlockMapElement = map.getMapElement( idx );
        if ( targetBlockMapElement == null )
        {
            return false;
        }
        // The checks short-circuit left to right, so enableEntryUnit is only called when the block
        // exists and is ridable for dir.
        if ( targetBlockMapElement.isExistBlock == false || targetBlockMapElement.block.ridableUnit( dir ) == false || targetBlockMapElement.block.enableEntryUnit(dir,relativeHeight) == false )
        {
            return false;
        }

        // Only bit positions 0 and 3 are read, as in the direction-based overload.
        bool checkBlock = checkTargetBits.isUp(0);
        bool checkBomb = checkTargetBits.isUp(3);

        ++idx.y;
        Map.MapElement tagetMapElement = map.getMapElement( idx );
        if ( tagetMapElement == null)
        {
            return false;
        }
        else
        if ( (checkBlock == true && tagetMapElement.isExistBlock == true )
          || (checkBomb  == true && tagetMapElement.isExistBomb(false))  )
        {
            return false;
        }

        // The cell above the target gets the same block and bomb test.
        ++idx.y;
        Map.MapElement targetPlayerMapEelemnt = map.getMapElement( idx );
        if ( targetPlayerMapEelemnt == null )
        {
            return false;
        }
        else
        if ((checkBlock == true && targetPlayerMapEelemnt.isExistBlock == true )
          || (checkBomb == true && targetPlayerMapEelemnt.isExistBomb(false)) )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// センターオブジェクトなどが移動および乗船可能で
    /// 進行方向に破壊可能なものがあるか調べる
    /// </summary>
    /// <param name="map"></param>
    /// <param name="idx"></param>
    /// <param name="dir"></param>
    public static bool isRidableBreakableSpace( Map map, IntVector3 idx, MapDef.DIR dir )
    {
        // ブロックが乗船ブロックか
        --idx.y;
        // The floor must be a block that is ridable for dir. Here the two cells above must be
        // filled, not empty.
        Map.MapElement targetBlockMapElement = map.getMapElement( idx );
        if ( targetBlockMapElement == null || targetBlockMapElement.isExistBlock == false || targetBlockMapElement.block.ridableUnit( dir ) == false )
        {
            return false;
        }

        ++idx.y;
        Map.MapElement tagetMapElement = map.getMapElement( idx );
        // The target cell must hold a block whose breakable flag is set. An empty cell or an
        // unbreakable block returns false.
        if ( tagetMapElement == null || tagetMapElement.isExistBlock == false || tagetMapElement.block.breakable == false )
        {
            return false;
        }

        ++idx.y;
        Map.MapElement targetPlayerMapEelemnt = map.getMapElement( idx );
        // The cell above must also hold a breakable block, so both cells are required to be
        // breakable.
        if ( targetPlayerMapEelemnt == null || targetPlayerMapEelemnt.isExistBlock == false || targetPlayerMapEelemnt.block.breakable == false )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same as isRidableBreakableSpace, with an added enableEntryUnit(dir, relativeHeight) test on
    /// the floor block.
    /// </summary>
    public static bool isEnableEntryRidableBreakableSpace( Map map, IntVector3 idx, MapDef.DIR dir , int relativeHeight)
    {
        // ブロックが乗船ブロックか
        --idx.y;
        Map.MapElement targetBlockMapElement = map.getMapElement( idx );
        // enableEntryUnit is only reached after the block exists and is ridable for dir.
        if ( targetBlockMapElement == null || targetBlockMapElement.isExistBlock == false || targetBlockMapElement.block.ridableUnit( dir ) == false || targetBlockMapElement.block.enableEntryUnit(dir,relativeHeight) == false )
        {
            return false;
        }

        ++idx.y;
        Map.MapElement tagetMapElement = map.getMapElement( idx );
        // The target cell and the cell above must both hold breakable blocks.
        if ( tagetMapElement == null || tagetMapElement.isExistBlock == false || tagetMapElement.block.breakable == false )
        {
            return false;
        }

        ++idx.y;
        Map.MapElement targetPlayerMapEelemnt = map.getMapElement( idx );
        if ( targetPlayerMapEelemnt == null || targetPlayerMapEelemnt.isExistBlock == false || targetPlayerMapEelemnt.block.breakable == false )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tests only the floor cell under idx, for leaving in direction dir.
    /// </summary>
    public static bool isEnableExitUnitFloor( Map map, IntVector3 idx, MapDef.DIR dir )
    {
        // With no map, exit is reported as not possible.
        if ( map == null )
        {
            return false;
        }

        // ブロックが乗船ブロックか
        IntVector3 nextDirIdx = IntVector3.ZERO;

        // Reads the cell below through the coordinate overload, so idx itself is not modified.
        Map.MapElement q_targetMapEelemnt = map.getMapElement( idx.x, idx.y - 1, idx.z );
        // isExistsNext is only called when enableExitUnit(dir) is false. Only its boolean result
        // is used here.
        return q_targetMapEelemnt != null && q_targetMapEelemnt.isExistBlock && ( q_targetMapEelemnt.block.enableExitUnit( dir ) || q_targetMapEelemnt.block.isExistsNext( ref nextDirIdx , dir ) );
    }
}
