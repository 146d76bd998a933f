/*
 * Moves the player through a block grid. slipMove and forceMove take a wanted displacement and
 * probe the four neighbouring cells. They bend the displacement into a slide along a blocked face
 * or round a corner, and limit it to one cell per pass. The result goes to fixHeightMove, which
 * finds the floor below the target before move sets the transform and re-registers the player's
 * map cell. When a pass would skip a cell, the player stops on the intermediate cell centre and
 * the leftover displacement goes back through the ref argument, so forceMove(Vector3) repeats
 * until a pass finishes. Queued action commands are also dispatched here into states, skills and
 * bomb stops.
 */
using UnityEngine;

// プレイヤークラス
public partial class Player : IEnemyTarget ,ITrackTarget ,Fire.IInvoker ,Bomb.IBombOperator, FallState.IFallable ,AbstractBattleUIBase.IUILink
{
    //--------------------------------------------------------------------------------
    // スリップ移動
    private bool slipMove(ref Vector3 diff, out bool moveDone)
    {
        // Works in the cell under the current position: idx comes from posToIndex, which can
        // substitute an impersonated index, and org is that cell's centre, against which every
        // clamp below is measured.
        Vector3 pos = _model.transform.position;   // 現在の位置
        IntVector3 idx = posToIndex( pos );         // 元のキーから見たブロックの座標
        Vector3 org = MapUtility.indexToPos( idx ); // キー位置の座標
        Vector3 nextPos = pos + diff;               // 次の位置
        // Each hit flag is the negation of canSlipMove, so true means the player may not slip out
        // of this cell on that side.
        bool hitForward = !canSlipMove( idx, MapDef.DIR.AXIS_Z_PLUS  );
        bool hitBack    = !canSlipMove( idx, MapDef.DIR.AXIS_Z_MINUS );
        bool hitRight   = !canSlipMove( idx, MapDef.DIR.AXIS_X_PLUS  );
        bool hitLeft    = !canSlipMove( idx, MapDef.DIR.AXIS_X_MINUS );
        bool cutR = false;
        bool cutL = false;
        bool cutF = false;
        bool cutB = false;
        // An axis is cut only when its side is closed, the next position lies past the centre
        // toward it and the movement points that way; e.g. org.z 0, pos.z -0.1, diff.z 0.15 gives
        // nextPos.z 0.05, so with hitForward set cutF is true. Z and X are tested separately, so a
        // diagonal can cut one of each.
        if( hitForward && nextPos.z > org.z && diff.z > 0.0f ){  cutF = true; }
        else
        if( hitBack    && nextPos.z < org.z && diff.z < 0.0f ){  cutB = true; }

        if      ( hitRight && nextPos.x > org.x && diff.x > 0.0f ){ cutR = true; }
        else
        if( hitLeft  && nextPos.x < org.x && diff.x < 0.0f ){ cutL = true; }

        // moveDone reports whether no axis was cut; the slide and clamping below run either way.
        moveDone = !(cutF || cutB || cutR || cutL );

        // スライド方向に移動しているかを判定しスリップ補正
        Vector3 slidedDiff = diff;

        // スリップ補正は X方向を優先
        if( cutF || cutB )
        {
            // A cut on Z turns the motion into a pure X motion of the same length, signed by
            // diff.x; if diff.x is zero, slidedDiff stays diff and the clamp below stops the Z
            // part.
            float dot = Vector3.Dot( diff, Vector3.right );
            if ( dot > 0.0f ){  slidedDiff = Vector3.right * diff.magnitude; }
            else
            if ( dot < 0.0f ){  slidedDiff = Vector3.left * diff.magnitude; }
        }

        // This block runs after the Z block and starts again from the original diff, so when both
        // axes are cut its forward or back result replaces the sideways one.
        if( cutR || cutL )
        {
            float dot = Vector3.Dot( diff, Vector3.forward );
            if      ( dot > 0.0f ){  slidedDiff = Vector3.forward * diff.magnitude; }
            else
            if( dot < 0.0f ){  slidedDiff = Vector3.back * diff.magnitude; }
        }
        nextPos = pos + slidedDiff;

        // Clamps use >= and <= so a closed side also holds a zero component: with org.z 0,
        // nextPos.z 0.1 and slidedDiff.z 0 after a sideways redirect, nextPos.z is set back to 0.
        if( hitForward && nextPos.z > org.z && slidedDiff.z >= 0.0f )
        {
            nextPos.z = org.z;
        }
        else
        if( hitBack    && nextPos.z < org.z && slidedDiff.z <= 0.0f  )
        {
            nextPos.z = org.z;
        }

        if( hitRight && nextPos.x > org.x && slidedDiff.x >= 0.0f )
        {
            nextPos.x = org.x;
        }
        else
        if( hitLeft  && nextPos.x < org.x && slidedDiff.x <= 0.0f )
        {
            nextPos.x = org.x;
        }
        // スリップによる移動が2マス移動以降はキャンセル (角の回転ミス対策)

        IntVector3 nextIdx = posToIndex( nextPos );

        // sub is the cell step of this pass; e.g. idx.x 3 and nextIdx.x 5 give sub.x 2, so
        // fixIdx.x becomes 4, the one cell allowed. X and Z are limited on their own, so a
        // diagonal overshoot is cut on both.
        IntVector3 sub = nextIdx - idx;
        bool isOver = false;
        IntVector3 fixIdx = idx;
        if( sub.x > 1 )
        {
            ++fixIdx.x;
            isOver = true;
        }
        else
        if( sub.x < -1 )
        {
            --fixIdx.x;
            isOver = true;
        }

        if( sub.z > 1 )
        {
            ++fixIdx.z;
            isOver = true;
        }
        else
        if( sub.z < -1 )
        {
            --fixIdx.z;
            isOver = true;
        }

        // On overshoot the player is placed on the centre of the intermediate cell, diff is
        // rewritten as the distance still left to nextPos with no vertical part, and false reports
        // an unfinished pass; facing is not updated on this path.
        if( isOver )
        {
            Vector3 p = MapUtility.indexToPos(fixIdx);
            fixHeightMove( p, idx );                // 現在の位置から指定座標に移動する
            diff = nextPos - p;         // 補正を行った為、移動量は再計算
            diff.y = 0.0f;
            return false;
        }

        // Facing follows the original diff, not the slid one, so the model keeps looking where
        // input points while it slides.
        Vector3 lookat = _model.transform.position + diff;
        setLookAt( lookat );

        IntVector3 hitIdx;
        // MapDef.getDir(sub) gives the direction of the cell change; a free path uses
        // fixHeightMove to land on the floor height, while any collision result moves straight to
        // nextPos and nextIdx with the height unchanged.
        if( isHit( idx, MapDef.getDir(sub), out hitIdx ) == COH.NON )
        {
            fixHeightMove( nextPos, idx );        // 現在の位置から指定座標に移動する
        }
        else
        {
            move( nextPos, nextIdx );
        }
        return true;
    }
    /// <summary>
    /// Repeats single passes until one completes; each false pass has already moved the player one
    /// cell and left the rest of the displacement in diff, so a long displacement is spent cell by
    /// cell.
    /// </summary>
    private void forceMove( Vector3 diff )
    {
        while ( forceMove( ref diff ) == false );
    }
    private bool forceMove( ref Vector3 diff )
    {
        PlayerDefData d = SingletonBase<DefineManager>.getInstance().playerDef;
        // 入力方向 -----------------------------------------------------------
        Vector3 diffNrm = diff.normalized;
        // dotR and dotF are the cosines between the input direction and the +X and +Z axes;
        // correctionDiffByAdjacent compares them with moveSlantDot to tell a sideways input from a
        // diagonal one.
        float   dotR    = Vector3.Dot(diffNrm, Vector3.right);
        float   dotF    = Vector3.Dot(diffNrm, Vector3.forward);

        // 変数 ---------------------------------------------------------------
        Vector3 pos = _model.transform.position;        // 現在の位置
        IntVector3 idx = posToIndex( pos );             // 元のキー位置から見たブロックの座標

        Vector3 org = MapUtility.indexToPos( idx );     // キー位置の座標
        Vector3 nextPos = pos + diff;                   // 次の位置

        IntVector3 hitIdx;
        // Only the collision kind of each side is kept; hitIdx is overwritten by each call.
        COH hitZ_p = isHit( idx, MapDef.DIR.AXIS_Z_PLUS  , out hitIdx );
        COH hitZ_m = isHit( idx, MapDef.DIR.AXIS_Z_MINUS , out hitIdx );

        COH hitX_p = isHit( idx, MapDef.DIR.AXIS_X_PLUS  , out hitIdx );
        COH hitX_m = isHit( idx, MapDef.DIR.AXIS_X_MINUS , out hitIdx );

        // ヒットベクトル
        IntVector3 hitVec = calcHitVec( hitZ_p, hitZ_m, hitX_p, hitX_m, nextPos, org, diff );

        // 隣接情報から移動量を補正
        Vector3 curDiff = correctionDiffByAdjacent( idx, org, diff, nextPos, hitVec, dotF, dotR );
        // nextPos is recomputed from the adjusted displacement so the centre clamp and corner
        // check below judge the slid position, not the raw one.
        nextPos = pos + curDiff;

        // ブロックの中央から逸脱しない補正
        nextPos = correctionPosToCenter( pos, org, nextPos, curDiff, hitZ_p, hitZ_m, hitX_p, hitX_m );

        // 角の回転ミスを補正
        Vector3 cornerPos;
        // A corner correction, when it applies, replaces the clamped position outright.
        if( correctionAllCorner( pos, nextPos, curDiff, idx, org, out cornerPos ) )
        {
            nextPos = cornerPos;
        }

        // Same one-cell limit as in slipMove: an overshoot places the player on the neighbouring
        // cell centre, leaves the remainder in diff and returns false so forceMove(Vector3) runs
        // another pass.
        IntVector3 nextIdx = posToIndex( nextPos );
        IntVector3 sub = nextIdx - idx;
        bool isOver = false;
        IntVector3 fixIdx = idx;

        // 2マス以上移動しないように補正
        if( sub.x > 1 )
        {
            ++fixIdx.x;
            isOver = true;
        }
        else
        if( sub.x < -1 )
        {
            --fixIdx.x;
            isOver = true;
        }

        if( sub.z > 1 )
        {
            ++fixIdx.z;
            isOver = true;
        }
        else
        if( sub.z < -1 )
        {
            --fixIdx.z;
            isOver = true;
        }

        if( isOver )
        {
            Vector3 p = MapUtility.indexToPos(fixIdx);
            fixHeightMove( p, idx );        // 現在の位置から指定座標に移動する
            diff = nextPos - p;         // 補正を行った為、移動量は再計算
            return false;
        }

        fixHeightMove( nextPos, idx );      // 強制移動、このタイミングは副作用として移動予測マスの再計算が行われている
        return true;
    }

    // ヒットベクトルを計算
    private IntVector3 calcHitVec( COH hitF, COH hitB, COH hitR, COH hitL, Vector3 nextPos, Vector3 curCenter, Vector3 diff )
    {
        // hitVec.z is +1 only when the forward side reports any collision, nextPos is past the
        // centre in +Z and diff.z is positive, and -1 for the mirrored back case. E.g. hitF set,
        // curCenter.z 0, nextPos.z 0.05, diff.z 0.1 gives (0,0,1); the same move with nextPos.z
        // -0.05 gives zero, since the centre is not yet crossed.
        IntVector3 hitVec = IntVector3.ZERO;
        if      ( hitF > 0 && nextPos.z > curCenter.z && diff.z > 0.0f ){   hitVec.z =  1; }
        else
        if( hitB > 0 && nextPos.z < curCenter.z && diff.z < 0.0f ){   hitVec.z = -1; }

        if      ( hitR > 0 && nextPos.x > curCenter.x && diff.x > 0.0f ){   hitVec.x =  1; }
        else
        if( hitL > 0 && nextPos.x < curCenter.x && diff.x < 0.0f ){   hitVec.x = -1; }

        return hitVec;
    }
    // 隣接情報により差分を補正する
    // curIndex - 現在の足元のインデックス
    // curCenter - in.現在の足元ブロックの中心座標
    // diff - in.移動ベクトル
    // nextPos - in.現在位置+移動ベクトルの次の座標
    // hitVec - 各座標にブロック、または爆弾が存在するかのベクトル
    // dotF - in.移動入力の向きを前方向に射影した値 
    // dotR - in.移動入力の向きを右方向に射影した値
    private Vector3 correctionDiffByAdjacent( IntVector3 curIndex, Vector3 curCenter, Vector3 diff, Vector3 nextPos, IntVector3 hitVec, float dotF, float dotR )
    {
        // Returns either a full-length redirect along the free axis or diff with a component
        // removed. With a blocked Z side and no slide, X is removed and Z kept, so the later
        // centre clamp leaves the player standing; the X side mirrors this. The Z side is handled
        // first and can return early, so with both sides blocked a Z-side slide wins.
        PlayerDefData d = SingletonBase<DefineManager>.getInstance().playerDef;
        Vector3 curDiff = diff;
        Vector3 dt   = _model.transform.forward;
        bool isSlideX = hitVec.x != 0;
        bool isSlideZ = hitVec.z != 0;

        if( isSlideZ )
        {
            // スライド入力
            if( dotR > d.moveSlantDot ){    return Vector3.right * diff.magnitude; }
            // A sideways input, with cosine beyond moveSlantDot either way, slides at the full
            // input length; e.g. with moveSlantDot 0.7, input (0.8,0,0.6) has dotR 0.8 and returns
            // Vector3.right times the length.
            if( dotR < -d.moveSlantDot ){   return Vector3.left * diff.magnitude; }

            // 斜め移動
            curDiff.x = 0.0f;
            // posOffsetByDir is the sideways distance of nextPos from the cell centre, pushed
            // ahead by the model's facing times centerOffsetByDir; e.g. offset 0.1, facing x 0.5
            // and centerOffsetByDir 0.4 give 0.3.
            float  posOffsetByDir = nextPos.x - curCenter.x + dt.x * d.centerOffsetByDir;

            // The slide is taken only past moveNoSlideHalf and only if isMovableCorner finds a
            // two-step path to the diagonal cell toward that side and the blocked Z direction.
            if( posOffsetByDir >  d.moveNoSlideHalf && isMovableCorner( curIndex,  1, hitVec.z ) ){   return Vector3.right * diff.magnitude; }
            if( posOffsetByDir < -d.moveNoSlideHalf && isMovableCorner( curIndex, -1, hitVec.z ) ){   return Vector3.left* diff.magnitude; }
        }

        // 上下
        if( isSlideX )
        {
            // スライド入力
            if( dotF > d.moveSlantDot ){    return Vector3.forward * diff.magnitude; }
            if( dotF < -d.moveSlantDot ){   return Vector3.back * diff.magnitude; }

            // 斜め移動
            curDiff.z = 0.0f;
            // Mirror of the Z case: the forward offset from centre decides between sliding forward
            // and back, checked against the diagonal toward the blocked X side.
            float  posOffsetByDir = nextPos.z - curCenter.z + dt.z * d.centerOffsetByDir;

            if( posOffsetByDir >  d.moveNoSlideHalf && isMovableCorner( curIndex, hitVec.x,  1 ) ){   return Vector3.forward * diff.magnitude; }
            if( posOffsetByDir < -d.moveNoSlideHalf && isMovableCorner( curIndex, hitVec.x, -1 ) ){   return Vector3.back * diff.magnitude; }
        }
        return curDiff;
    }

    // ブロックの中央から逸脱しないように補正
    // curPos - in.現在位置
    // curCenter - in.現在位置のブロック座標
    // diff - in.移動ベクトル
    // nextPos - in.現在位置+移動ベクトルの次の座標
    private Vector3 correctionPosToCenter( Vector3 curPos, Vector3 curCenter, Vector3 basePos, Vector3 diff, COH hitF, COH hitB, COH hitR, COH hitL )
    {
        // curCenter は先に計算している呼び出し元から毎回来ているので現在のインデックスから位置を再計算しない

        if( hitF > 0 && basePos.z > curCenter.z && diff.z >= 0.0f )
        {
            // An axis is clamped only when its side reports a collision, basePos lies past the
            // centre toward it and diff does not point away. The lowest bit of the collision value
            // then snaps that coordinate to the cell centre, or holds it at the current position,
            // stopping motion on that axis. E.g. curPos.z 0.1, centre 0, basePos.z 0.2: a set bit
            // gives 0, a clear bit 0.1.
            if( ((int)hitF & 1) > 0 )
            {
                basePos.z = curCenter.z;
            }
            else
            {
                basePos.z = curPos.z;
            }
        }
        else
        if( hitB > 0 && basePos.z < curCenter.z && diff.z <= 0.0f )
        {
            if( ((int)hitB & 1) > 0 )
            {
                basePos.z = curCenter.z;
            }
            else
            {
                basePos.z = curPos.z;
            }
        }

        // X is clamped independently of Z, so one call can clamp both coordinates.
        if( hitR > 0 && basePos.x > curCenter.x && diff.x >= 0.0f )
        {
            if( ((int)hitR & 1) > 0 )
            {
                basePos.x = curCenter.x;
            }
            else
            {
                basePos.x = curPos.x;
            }
        }
        else
        if( hitL > 0 && basePos.x < curCenter.x && diff.x <= 0.0f )
        {
            if( ((int)hitL & 1) > 0 )
            {
                basePos.x = curCenter.x;
            }
            else
            {
                basePos.x = curPos.x;
            }
        }

        return basePos;
    }
    // 全ての角の回転ミスを補正
    // org - in.現在位置
    // next - in.現在位置+移動ベクトルの次の座標
    // diff - in.移動ベクトル
    // index - in.現在の足元座標
    // center - in.現在の足元ブロック中心座標 インデックスからも計算できるがMapUtilityの変換処理分の重い処理を避ける為に引数に持たせる
    // pos - out.補正後の座標
    private bool correctionAllCorner( Vector3 org, Vector3 next, Vector3 diff, IntVector3 index, Vector3 center, out Vector3 pos )
    {
        // Returns true with pos set when some corner changes the position, otherwise false with
        // pos equal to next; only the first corner whose correctionCorner succeeds is used.
        float   magni = diff.magnitude;
        Vector3 nrmDiff = diff.normalized;
        IntVector3 nextIdx = posToIndex( next );

        // If next lies in a diagonal cell, that diagonal is allowed when isMovableCorner finds a
        // two-step path to it; otherwise that single corner is corrected.
        if( index.x !=nextIdx.x && index.z !=nextIdx.z )
        {
            // 斜めに移動する入力がある為、移動できるブロックは存在しないはず
            IntVector3 vec = nextIdx - index;
            if( isMovableCorner( index, vec.x, vec.z, out nextIdx ) )
            {
                pos = next;
                // X and Z of next are kept, but y comes from the centre of the diagonal cell found
                // by isMovableCorner, so the player lands at that cell's level.
                pos.y = MapUtility.indexToPos(nextIdx).y;
                return true;
            }
            return correctionCorner( org, next, diff, nrmDiff, magni, index, center, vec.x, vec.z, out pos );
        }
        else
        { 
            bool cornerRF = false;
            bool cornerRB = false;
            bool cornerLF = false;
            bool cornerLB = false;

            // Corners are picked from the movement signs: any +Z movement flags both front corners
            // and any +X flags both right corners, so diff (0.1,0,0.2) flags RF, LF and RB, and a
            // zero diff flags none.
            if(      diff.z > 0.0f ){   cornerRF = cornerLF = true; }
            else
            if( diff.z < 0.0f ){   cornerRB = cornerLB = true; }

            if(      diff.x > 0.0f ){   cornerRF = cornerRB = true; }
            else
            if( diff.x < 0.0f ){   cornerLF = cornerLB = true; }

            // Corners are tried in the fixed order RF, RB, LF, LB, and a corner with a free
            // diagonal path is skipped.
            if( cornerRF && !isMovableCorner( index, 1,  1 ) )
            {
                if( correctionCorner( org, next, diff, nrmDiff, magni, index, center, 1,  1, out pos ) ){   return true; }
            }

            if( cornerRB && !isMovableCorner( index, 1, -1 ) )
            {
                if( correctionCorner( org, next, diff, nrmDiff, magni, index, center, 1, -1, out pos ) ){   return true; }
            }

            if( cornerLF && !isMovableCorner( index, -1,  1 ) )
            {
                if( correctionCorner( org, next, diff, nrmDiff, magni, index, center,  -1, 1, out pos ) ){   return true; }
            }

            if( cornerLB && !isMovableCorner( index, -1, -1 ) )
            {
                if( correctionCorner( org, next, diff, nrmDiff, magni, index, center, -1, -1, out pos ) ){   return true; }
            }
        }

        pos = next;
        return false;
    }
    // 高さの違いを考慮して移動
    private void fixHeightMove( Vector3 to, IntVector3 curIndex )
    {
        // Lands the player on the floor under the target: it scans down the target column between
        // a start cell and a lowest y chosen here, snaps y to the found block's surface and calls
        // move. With no map nothing moves.
        if( _map == null ){  return; }

        IntVector3 lowerIdx = curIndex;                             // 足元のインデックス
        --lowerIdx.y;
        // permitHeight is the lowest y that the scan reaches: the floor index y for a step. Where
        // the floor block leads on to the neighbour (a slope) it is 0, so the scan from the raised
        // cell reaches down to y 0.
        int permitHeight = lowerIdx.y;
        IntVector3 toIndex = posToIndex( to );                      // 現在の座標から求めたインデックス
        IntVector3 idxDiff = toIndex - curIndex;                    // 位置差分
        // Only the X and Z step toward the target matter, limited to one cell, so idxDiff names
        // one of the eight neighbours or zero.
        idxDiff.clamp( new IntVector3(-1, 0, -1), new IntVector3(1, 0, 1) );
        if( idxDiff != IntVector3.ZERO )
        { 
            IntVector3 sameIdx = IntVector3.ZERO;
            Map.MapElement curE = _map.getMapElement( lowerIdx );
            // When the floor block links on to the neighbour in that direction, the scan starts
            // one cell higher than the target index; sameIdx receives the link's index and is not
            // read.
            if( curE != null && curE.isExistBlock && curE.block.isExistsNext( ref sameIdx, MapDef.getDir(idxDiff) ) )
            {
                permitHeight = 0;
                ++toIndex.y;
            }
        }
        else
        { 
            // Staying in the same cell, the scan starts one level lower; when the target is at the
            // player's level that is the floor cell, and the scan covers it alone.
            toIndex.y--;        // 高さ移動判定がおかしくなるため
        }

        // getUnderIndex takes a depth, so toIndex.y - permitHeight makes its scan stop at
        // permitHeight; e.g. player at y 2, floor y 1, flat move to a neighbour at y 2: the scan
        // checks y 2 then y 1 and stops at the first block.
        IntVector3 destIndex = getUnderIndex( toIndex, toIndex.y - permitHeight );
        // A cell outside the map in the column leaves the player where it is.
        if( destIndex == MapDef.INVALID_INDEX )
        {
            // 真下が見つからない
            return;
        }

        Map.MapElement e = _map.getMapElement( destIndex );

        if( e != null && e.isExistBlock )
        {
            // If the scan stopped on a block, the block supplies the surface height at the
            // target's X and Z; if it ran past the lowest cell without a block, y is kept.
            to.y = e.block.getUnitOnPosY( to );
        }
        // The index is taken again from the adjusted position, since the new height can put the
        // player in a different cell than the earlier toIndex.
        toIndex = posToIndex( to );
        // 座標移動関数を使う
        move( to, toIndex );
        return;
    }

    private IntVector3 getUnderIndex( IntVector3 checkIndex, int permitHeight )
    {
        Map.MapElement mapE = null;
        // The second argument is a depth, not a height: the scan covers checkIndex.y down to
        // checkIndex.y minus depth. It returns the first cell holding a block, INVALID_INDEX on
        // reaching a cell outside the map, or one cell below the range when all are empty; e.g.
        // start y 3, depth 1, two empty cells return y 1.
        float limitHeight = checkIndex.y - permitHeight;
        while( checkIndex.y >= limitHeight )
        {
            mapE = _map.getMapElement( checkIndex );
            if( mapE == null )
            {
                // マップ外
                return MapDef.INVALID_INDEX;
            }

            if( mapE.isExistBlock )
            {   // ブロックが存在するので終了
                break;
            }
            // 下のブロックを調査
            --checkIndex.y;
        }
        return checkIndex;
    }

    // XZ座標を直接指定して移動
    private void movePos( Vector3 nextPos )
    {
        if ( _map == null) return ;

        // The position buffer is filled with the new position before the move, making this a
        // direct placement rather than a step.
        _posBuffer.setAll( nextPos );
        IntVector3 idx = posToIndex( nextPos );     // 現在のインデックス
        move( nextPos, idx );
    }

    // インデックスの状態を考慮して移動処理
    private void move( Vector3 to, IntVector3 toIndex )
    {
        // 座標移動
        if( _model != null )
        { 
            // The distance added to the action log includes any vertical change, since diff is the
            // full 3D difference.
            Vector3 diff = to - _model.transform.position;
            _actionLog.moveDistance += diff.magnitude;
            _model.transform.position = to;
        }

        // マップ上の管理情報を更新
        if( _curIndex != toIndex )
        {
            // The old cell is left before the new one is entered, and only when the index changes,
            // so a move within one cell does not re-register the player.
            exitMap();
            entryMap( toIndex );
        }
    }

    // 指定座標の方向に向く
    private void setLookAt( Vector3 lookAt )
    {
        if( _model == null ){  return; }

        Vector3 curPos = _model.transform.position;
        // The target is flattened to the model's height so turning happens only around the
        // vertical axis.
        lookAt.y = curPos.y;
        // A target on the current position gives no direction, so the facing is left as it was.
        if( (curPos - lookAt).sqrMagnitude < float.Epsilon ){  return; }
        _model.transform.LookAt( lookAt, Vector3.up );
    }

    // 指定ベクトルの方向に向く
    private void setLookAt( IntVector3 dir )
    {
        if( _model == null ){  return; }

        Vector3 curPos = _model.transform.position;
        Vector3 lookAt = curPos;
        // Only X and Z of dir are used; e.g. dir (1,0,-1) turns the model toward the +X, -Z
        // diagonal.
        lookAt.x += dir.x;
        lookAt.z += dir.z;

        if( (curPos - lookAt).sqrMagnitude < float.Epsilon ){  return; }
        _model.transform.LookAt( lookAt, Vector3.up );
    }

    // 座標からインデックスを計算
    // 特殊ブロック (先テレポート入口対策)
    private IntVector3 posToIndex( Vector3 p )
    {
        // The plain grid index is replaced by whatever index the block there impersonates, so all
        // movement checks use the substituted cell; empty cells keep the plain index.
        IntVector3 idx = MapUtility.posToIndex( p );
        // 仮想ブロックによる、実際の移動先
        Map.MapElement e = _map.getMapElement( idx );
        if( e != null && e.isExistBlock )
        {
            idx = e.block.getImpersonateIdx( idx );
        }

        return idx;
    }

    // 指定方向に乗車可能ブロックがあるか 指定インデックスからはみ出さないように探す
    private bool isExistsRidableBlock( IntVector3 index, MapDef.DIR dir, int relativeHeight )
    {
        Map.MapElement mapE = _map.getMapElement( index );

        // マップ外
        if( mapE == null || !mapE.isExistBlock ){  return false; }

        Block block = mapE.block;
        // True only for a block that is ridable from dir and accepts entry at the given height
        // difference; empty or off-map cells give false.
        return block.ridableUnit( dir ) && block.enableEntryUnit( dir, relativeHeight );
    }
    
    // ブロック・爆弾の衝突判定
    private COH isExistsNonRidableBlock( IntVector3 toIndex, IntVector3 fromIndex, MapDef.DIR dir, int relativeHeight )
    {
        // Checks run in a fixed order and the first match wins: off-map is BLOCK, a bomb is BOMB
        // even over a block, a refusing keep-out area is INSTANT, an empty cell is free, and a
        // block is free only if it can be ridden and entered from dir at relativeHeight.
        Map.MapElement mapE = _map.getMapElement( toIndex );

        // マップ外
        if( mapE == null ){  return COH.BLOCK; }

        // 爆弾
        if( mapE.isExistBomb(false) ){  return COH.BOMB; }

        // Same bit scan as isHitKeepOutArea: each set bit names an instant, and only instants
        // returned as KeepOutArea can refuse the step from fromIndex to toIndex.
        if( _instant != null && mapE.isExistAnyInstant() )
        {
            Bit32 bits = mapE.instantBits;
            for( int i = 0; i < 32; ++i )
            {
                if( !bits.isUp(i) ) continue;
                KeepOutArea inst = _instant.getInstant<KeepOutArea>(i);
                if( inst == null ) continue;
                if( !inst.isAllowEntryPlayer( toIndex, fromIndex ) ) return COH.INSTANT;
            }
        }

        // ブロックが存在しないので進入可能
        if( !mapE.isExistBlock ){  return COH.NON; }

        // ブロック
        Block block = mapE.block;
        if( !block.ridableUnit( dir ) || !block.enableEntryUnit( dir, relativeHeight ) )   return COH.BLOCK;

        return COH.NON;
    }
    // 指定した座標が何かに衝突しているか？
    private COH isExistsHitBlockOne( IntVector3 toIndex, IntVector3 fromIndex )
    {
        // Unlike isExistsNonRidableBlock this ignores ridability: a bomb, any block and a refusing
        // keep-out area are combined into one result, so only a cell free of all three gives NON;
        // off-map is BLOCK.
        Map.MapElement mapE = _map.getMapElement( toIndex );

        // マップ外
        if( mapE == null ){  return COH.BLOCK; }

        // ヒット判定結果
        COH ret = COH.NON;
        // 爆弾
        if( mapE.isExistBomb(false) ){  ret = COH.BOMB; }

        // ブロック
        if( mapE.isExistBlock ){  ret |= COH.BLOCK; }

        if( isHitKeepOutArea( mapE, toIndex, fromIndex ) ){  ret |= COH.INSTANT; }
        return  ret;
    }

    // 入力が侵入禁止エリアに当たっているかどうか
    private bool isHitKeepOutArea( Map.MapElement e, IntVector3 toIndex, IntVector3 fromIndex )
    {
        // False with no instant manager, no map cell or no instant in the cell; otherwise true at
        // the first of the 32 bits whose KeepOutArea refuses entry, skipping bits whose instant is
        // not returned as KeepOutArea.
        if( _instant == null || e == null || !e.isExistAnyInstant() ) return false;
        Bit32 bits = e.instantBits;
        for( int i = 0; i < 32; ++i )
        {
            if( !bits.isUp(i) ) continue;
            KeepOutArea inst = _instant.getInstant<KeepOutArea>(i);
            if( inst == null ) continue;
            if( !inst.isAllowEntryPlayer( toIndex, fromIndex ) ) return true;
        }
        return false;
    }

    // 指定方向にワープブロックがあるか
    // nextIndex は見つかったワープインデックスに置き換わる
    private bool isExistsSpecialBlockNext( IntVector3 index, MapDef.DIR dir, ref IntVector3 nextIndex )
    {
        Map.MapElement mapE = null;

        // 下に潜っていく
        while( true )
        {
            // Descends from index until a cell holds a block, so the check uses the block the
            // player stands on or in; reaching a cell outside the map gives false.
            mapE = _map.getMapElement( index );

            // マップ外
            if( mapE == null ){  return false; }

            if( mapE.isExistBlock)
            {   // ブロックが存在するので終了
                break;
            }

            // 下のブロックを調査
            --index.y;
        }

        Block block = mapE.block;
        // The found block's link in dir, if any, is written into nextIndex.
        return block.isExistsNext( ref nextIndex, dir );
    }

    // 指定方向に移動中に隣接方向のブロックの出口が存在しているかどうか
    private bool isEnableExitInBlock( IntVector3 index, MapDef.DIR dir )
    {
        Map.MapElement mapE = null;

        // 下に潜っていく
        while( true )
        {
            // Same downward search as isExistsSpecialBlockNext; the block found decides whether it
            // can be left in dir.
            mapE = _map.getMapElement( index );

            // マップ外
            if( mapE == null ){  return false; }

            if( mapE.isExistBlock)
            {   // ブロックが存在するので終了
                break;
            }

            // 下のブロックを調査
            --index.y;
        }

        Block block = mapE.block;
        return block.enableExitUnit( dir );
    }
    // 指定インデックスから指定方向に移動できるかどうか調べる
    // return 衝突した種類
    private COH isHit( IntVector3 index, MapDef.DIR dir, out IntVector3 nextIndex )
    {
        // Decides whether a step from index in dir is possible and leaves the landing cell in
        // nextIndex. The checks run in order and the first non-free result is returned, so head
        // room is tested before the neighbour, and the neighbour before the floor under it.
        nextIndex = index;
        nextIndex = ( nextIndex + MapDef.getVector( dir ) );

        // 移動予測地点から見たワープ位置
        IntVector3 tmp = IntVector3.ZERO;
        // A linked block under the player skips the other checks: the step is free unless a
        // keep-out area refuses the plain neighbour, and nextIndex becomes the linked cell.
        if( isExistsSpecialBlockNext( index, dir, ref tmp ) )
        {   // ある場合
            Map.MapElement ne = _map.getMapElement( nextIndex );
            if( isHitKeepOutArea( ne, nextIndex, index ) ){  return COH.INSTANT; }

            nextIndex = tmp;
            return COH.NON;
        }

        // 移動予測地点から見たブロックの出口
        if( !isEnableExitInBlock( index, dir ) )
        {
            return COH.BLOCK;
        }

        // 現在の位置（＋ｙ方向の1）に障害物が無いか
        IntVector3 posPy = nextIndex;
        ++posPy.y;
        // The cell above the neighbour must be empty of bombs, blocks and refusing keep-out areas,
        // as head room for any step.
        COH chkCoh = isExistsHitBlockOne( posPy, index );
        if( chkCoh > 0 )
        {
            return chkCoh;
        }

        // 隣接先にブロック・爆弾が存在しているか
        int relativeHeight = index.y - nextIndex.y;
        // relativeHeight is 0 here, comparing the player's level with the neighbour at the same
        // level.
        chkCoh = isExistsNonRidableBlock( nextIndex, index, dir, relativeHeight );
        if( chkCoh > 0 )
        {
            return chkCoh;
        }

        // 隣接先に内障害ブロックがあるか
        if( isExistsRidableBlock( nextIndex, dir, relativeHeight ) )
        {
            // A ridable block at the neighbour's own level is a step up: nextIndex is raised one,
            // and both two above the neighbour and two above the player must be clear; the last
            // check's result is returned as is.
            nextIndex = posPy;      // 高さを一つ上げる
            // 16.4.27 高さを上げて、さらにブロックに当たらないか調べる
            ++posPy.y;
            if( isExistsHitBlockOne( posPy, index ) > 0 )
            {
                return COH.BLOCK;
            }

            IntVector3 posP2y = index;
            posP2y.y += 2;
            return isExistsHitBlockOne( posP2y, index );
        }

        // 運べるブロックの真下に入る抜け穴対策
        IntVector3 posDy = nextIndex;
        --posDy.y;
        relativeHeight = index.y - posDy.y;
        // Otherwise the neighbour's floor is checked with relativeHeight 1: a ridable floor means
        // a level walk, and nextIndex stays at the player's level.
        if( isExistsRidableBlock( posDy, dir, relativeHeight ) )
        {   // ブロックが乗車可能なので移動可能
            return COH.NON;
        }
        // 運べるブロックの真下への侵入判定
        chkCoh = isExistsNonRidableBlock( posDy, index, dir, relativeHeight );
        // A bomb, refusing keep-out area or non-ridable block in the floor position blocks the
        // step instead of letting the player drop past it.
        if ( chkCoh > 0 )
        {
            return chkCoh;
        }

        // 隣接先が飛び降り可能な一段低いブロックがあるか探す
        nextIndex = posDy;
        // Two below the neighbour level is a one-step drop; nextIndex already points one level
        // down, and relativeHeight keeps the value from the floor check.
        --posDy.y;
        if( isExistsRidableBlock( posDy, dir, relativeHeight ) )
        {   // ブロックが乗車可能なので移動可能
            return COH.NON;
        }

        // 現在立っているブロックの出口を死亡判定
        IntVector3 curPos = index;
        --curPos.y;
        Map.MapElement curE = _map.getMapElement( curPos );

        if( curE != null && curE.isExistBlock)
        {
            // A jump-off is considered only when the block the player stands on allows it in dir;
            // otherwise the step is blocked.
            bool isHell = curE.block.enableJumpingOff( dir );
            if( isHell == true )
            {
                // 一つのブロックが移動しても実際の高さは変わらない
                IntVector3 dirVec = MapDef.getVector( dir );

                IntVector3 chkPos = curPos + dirVec;
                chkCoh = COH.BLOCK;
                // Scans the column beside the floor block down to y 0: a pressed cell blocks, and
                // the first block found frees the jump if it is ridable or marked hell, with
                // nextIndex then the neighbour at the player's level; an empty column or leaving
                // the map blocks.
                while( chkPos.y >= 0 )
                {
                    Map.MapElement e = _map.getMapElement( chkPos );
                    if( e == null ){  break; }
                    if ( e.isPressed )
                    {
                        return COH.BLOCK;
                    }

                    if ( e.isExistBlock )
                    {
                        Block b = e.block;
                        if( b.ridable || b.isHell )
                        {
                            nextIndex = index + dirVec;
                            chkCoh = COH.NON;
                        }
                        break;
                    }

                    --chkPos.y;
                    continue;
                }
                // チェック終端到達
                return chkCoh;
            }
        }

        return COH.BLOCK;
    }

    // 隣接対角線状に加えた方向ベクトルの斜めから移動を行う可能性の判定
    private bool isMovableCorner( IntVector3 index, int offsetX, int offsetZ )
    {
        IntVector3 tmp;
        return isMovableCorner( index, offsetX, offsetZ, out tmp );
    }

    // 隣接対角線状に加えた方向ベクトルの斜めから移動を行う可能性の判定 移動先座標を出力
    private bool isMovableCorner( IntVector3 index, int offsetX, int offsetZ, out IntVector3 nextIndex )
    {
        // A zero offset counts as the minus direction, since only a positive offset selects the
        // plus axis.
        MapDef.DIR dirX = offsetX > 0 ? MapDef.DIR.AXIS_X_PLUS : MapDef.DIR.AXIS_X_MINUS;
        MapDef.DIR dirZ = offsetZ > 0 ? MapDef.DIR.AXIS_Z_PLUS : MapDef.DIR.AXIS_Z_MINUS;

        // 左右に移動できるか
        if( isHit( index, dirX, out nextIndex ) == 0 )
        {
            IntVector3 lower = nextIndex;
            --lower.y;
            Map.MapElement vE = _map.getMapElement( lower );
            // The intermediate cell must have a block beneath it before the second step is tried;
            // X-then-Z is tried before Z-then-X.
            if( vE != null && vE.isExistBlock )
            {
                // 遷移先に移動できるか判定
                if( isHit( nextIndex, dirZ, out nextIndex ) == 0 )
                {
                    return true;
                }
            }
        }

        // 前後に移動できるか
        if( isHit( index, dirZ, out nextIndex ) == 0 )
        {
            IntVector3 lower = nextIndex;
            --lower.y;
            Map.MapElement vE = _map.getMapElement( lower );
            if( vE != null && vE.isExistBlock )
            {
                // 遷移先に移動できるか判定
                if( isHit( nextIndex, dirX, out nextIndex ) == 0 )
                {
                    return true;
                }
            }
        }

        // On false, nextIndex holds whatever the last isHit call wrote, not a usable target.
        return false;
    }

    // 指定地点から指定方向にスリプルを行えるか
    private bool isSlipHit( IntVector3 index, MapDef.DIR dir, out IntVector3 nextIndex )
    {
        // Same first checks as isHit, but answers only blocked (true) or free (false). After the
        // level-walk floor test, a block in the player's own cell that can't be ridden or entered
        // from dir blocks. Then only a ridable block two below the neighbour level allows a drop,
        // with no jump-off scan.
        nextIndex = index;
        nextIndex = ( nextIndex + MapDef.getVector( dir ) );

        // 移動予定地点から見たワープ位置
        IntVector3 tmp = IntVector3.ZERO;
        if( isExistsSpecialBlockNext( index, dir, ref tmp ) )
        {   // ある場合
            Map.MapElement ne = _map.getMapElement( nextIndex );
            if( isHitKeepOutArea( ne, nextIndex, index ) ){  return true; }

            nextIndex = tmp;
            return false;
        }

        // 移動予定地点から見たブロックの出口
        if( !isEnableExitInBlock( index, dir ) )
        {
            return true;
        }

        // 現在の位置（＋ｙ方向の1）に障害物が無いか
        IntVector3 posPy = nextIndex;
        ++posPy.y;
        if( isExistsHitBlockOne( posPy, index ) > 0 )
        {
            return true;
        }

        // 隣接先にブロック・爆弾が存在しているか
        int relativeHeight = index.y - nextIndex.y;
        if( isExistsNonRidableBlock( nextIndex, index, dir, relativeHeight ) > 0 )
        {
            return true;
        }

        // 隣接先に内障害ブロックがあるか
        if( isExistsRidableBlock( nextIndex, dir, relativeHeight ) )
        {
            nextIndex = posPy;      // 高さを一つ上げる
            // 16.4.27 高さを上げて、さらにブロックに当たらないか調べる
            ++posPy.y;
            if( isExistsHitBlockOne( posPy, index ) > 0 )
            {
                return true;
            }

            IntVector3 posP2y = index;
            posP2y.y += 2;
            return isExistsHitBlockOne( posP2y, index ) > 0;
        }

        // 隣接先が飛び降り可能な一段低いブロックがあるか探す
        IntVector3 posDy = nextIndex;
        --posDy.y;
        relativeHeight = index.y - posDy.y;
        if( isExistsRidableBlock( posDy, dir, relativeHeight ) )
        {   // ブロックが乗車可能なので移動可能
            return false;
        }

        Map.MapElement curE = _map.getMapElement( index );
        if( curE != null && curE.isExistBlock)
        {
            Block b = curE.block;
            if( !b.ridableUnit( dir ) || !b.enableEntryUnit( dir, relativeHeight ) )
            {
                return true;
            }
        }

        nextIndex = posDy;
        --posDy.y;
        if( isExistsRidableBlock( posDy, dir, relativeHeight ) )
        {   // ブロックが乗車可能なので移動可能
            return false;
        }
        return true;
    }

    // 進行方向の法線ベクトルから次にあたるブロックを予想し、
    // diffを補正する
    // org - in.移動前の座標
    // next - in.移動後の座標
    // diff - in.移動量 補正後の移動量はoutで出力
    // nrmDiff - in.移動ベクトルの正規化
    // index - in.現在の3次元インデックス
    // center - 足場ブロックの中央座標
    // offsetX - in.対象角のX方向
    // offsetZ - in.対象角のZ方向
    // pos - out.補正後の移動座標
    private bool correctionCorner( Vector3 org, Vector3 next, Vector3 diff, Vector3 nrmDiff, float diffLen, 
        IntVector3 index, Vector3 center, int offsetX, int offsetZ, out Vector3 pos )
    {
        // Works relative to the cell centre: curPos is next measured from it, and offsetX and
        // offsetZ choose the quarter of the cell that matters.
        pos = next;
        Vector3 curPos = next - center;
        Vector3 edgeCurve = new Vector3( MapDef.MINIMUM_BOX_HALF.x * offsetX, 0, MapDef.MINIMUM_BOX_HALF.z * offsetZ  );
        Vector3 edgePos = curPos - edgeCurve;
        // dotF equals MINIMUM_BOX_HALF.x minus curPos.x times offsetX, so the early false applies
        // unless next is strictly on the corner's side of centre on both axes; e.g. offsetX 1 with
        // curPos.x 0.2 passes, while 0 or -0.1 returns false.
        float dotF = -edgePos.x * offsetX;
        float dotR = -edgePos.z * offsetZ;

        // ブロックの角でなければ何もしない
        if( dotF >= MapDef.MINIMUM_BOX_HALF.x || dotR >= MapDef.MINIMUM_BOX_HALF.z ){   return false;   }

        // cornerDiffX and cornerDiffZ are positive distances toward the corner; the larger picks
        // the axis, and ties go to the Z branch.
        float cornerDiffX = curPos.x * offsetX;
        float cornerDiffZ = curPos.z * offsetZ;
        PlayerDefData d = SingletonBase<DefineManager>.getInstance().playerDef;
        // E.g. with moveCornerChamfer 0.3, distances 0.35 and 0.1 give a straight X slide; 0.25
        // and 0.1 give the chamfer path since 0.35 > 0.3; 0.15 and 0.1 match no branch, which
        // returns true with pos still next.
        if( cornerDiffX > cornerDiffZ )
        {
            if( cornerDiffX >= d.moveCornerChamfer )
            {
                // 通常のスライド
                Vector3 insideNrm = Vector3.right * (float)offsetX;
                float d1 = Vector3.Dot( nrmDiff, insideNrm );

                // An input pointing toward the corner side by more than moveSlantDot advances by
                // the input length from org; anything else moves away from that side by the same
                // length. The other coordinate snaps to the centre line.
                if( d1 > d.moveSlantDot )
                {
                    pos.x = org.x + diff.magnitude * offsetX;
                }
                else
                {
                    pos.x = org.x - diff.magnitude * offsetX;
                }
                pos.z = center.z;
            }
            else
            if( (cornerDiffX + cornerDiffZ) > d.moveCornerChamfer )
            {
                //面取り移動
                Vector3 insideNrm = new Vector3( (float)offsetX, 0.0f, -(float)offsetZ );
                // The sign of diff against (offsetX,0,-offsetZ) picks which chamfer point to head
                // for: the one on the X axis at moveCornerChamfer from centre, or the one on the Z
                // axis.
                float d1 = Vector3.Dot( diff, insideNrm );
                if( d1 >= 0.0f )
                {
                    Vector3 chamferPos = new Vector3( d.moveCornerChamfer * offsetX, 0.0f, 0.0f ) + center;
                    Vector3 toChamfer = chamferPos - org;
                    Vector3 insideDir = toChamfer.normalized;
                    Vector3 insideDiff = insideDir * diffLen;
                    Vector3 diff2 = new Vector3( diffLen * offsetX, 0.0f, diff.z + insideDiff.z );

                    // If the corrected step diff2 is longer than the way to the chamfer point, the
                    // player passes it and goes on along the axis by the excess; e.g. 0.5 against
                    // 0.3 ends 0.2 beyond, on the centre line. Otherwise it moves toward the point
                    // by diff2's length.
                    if( diff2.sqrMagnitude > toChamfer.sqrMagnitude )
                    {   // 面取りを越えた補正を行う
                        pos.x = chamferPos.x + (diff2.magnitude - toChamfer.magnitude) * offsetX;
                        pos.z = center.z;
                    }
                    else
                    {   // 予測移動地点
                        pos = org + insideDir * diff2.magnitude;
                    }
                }
                else
                {
                    Vector3 chamferPos = new Vector3( 0.0f, 0.0f, d.moveCornerChamfer * offsetZ ) + center;
                    Vector3 toChamfer = chamferPos - org;
                    Vector3 insideDir = toChamfer.normalized;
                    Vector3 insideDiff = insideDir * diffLen;
                    Vector3 diff2 = new Vector3( diff.x + insideDiff.x, 0.0f, diffLen * offsetZ );

                    if( diff2.sqrMagnitude > toChamfer.sqrMagnitude )
                    {   // 面取りを越えた補正を行う
                        pos.x = center.x;
                        pos.z = chamferPos.z + (diff2.magnitude - toChamfer.magnitude) * offsetZ;
                    }
                    else
                    {   // 予測移動地点
                        pos = org + insideDir * diff2.magnitude;
                    }
                
                }
            }
        }
        else
        if( cornerDiffZ >=  d.moveCornerChamfer )
        {
            // 通常のスライド
            Vector3 insideNrm = Vector3.forward * (float)offsetZ;
            // Z-dominant mirror of the branches above, with X snapped to the centre line on a
            // straight slide.
            float d1 = Vector3.Dot( nrmDiff, insideNrm );

            if( d1 > d.moveSlantDot )
            {
                pos.z = org.z + diff.magnitude * offsetZ;
            }
            else
            {
                pos.z = org.z - diff.magnitude * offsetZ;
            }
            pos.x = center.x;
        }
        else
        if( (cornerDiffX + cornerDiffZ) > d.moveCornerChamfer )
        {
            //面取り移動
            Vector3 insideNrm = new Vector3( -(float)offsetX, 0.0f, (float)offsetZ );
            float d1 = Vector3.Dot( diff, insideNrm );
            if( d1 >= 0.0f )
            {
                Vector3 chamferPos = new Vector3( 0.0f, 0.0f, d.moveCornerChamfer * offsetZ ) + center;
                Vector3 toChamfer = chamferPos - org;
                Vector3 insideDir = toChamfer.normalized;
                Vector3 insideDiff = insideDir * diffLen;
                Vector3 diff2 = new Vector3( diff.x + insideDiff.x, 0.0f, diffLen * offsetZ );

                if( diff2.sqrMagnitude > toChamfer.sqrMagnitude )
                {   // 面取りを越えた補正を行う
                    pos.x = center.x;
                    pos.z = chamferPos.z + (diff2.magnitude - toChamfer.magnitude) * offsetZ;
                }
                else
                {   // 予測移動地点
                    pos = org + insideDir * diff2.magnitude;
                }
            }
            else
            {
                Vector3 chamferPos = new Vector3( d.moveCornerChamfer * offsetX, 0.0f, 0.0f ) + center;
                Vector3 toChamfer = chamferPos - org;
                Vector3 insideDir = toChamfer.normalized;
                Vector3 insideDiff = insideDir * diffLen;
                Vector3 diff2 = new Vector3( diffLen * offsetX, 0.0f, diff.z + insideDiff.z );

                if( diff2.sqrMagnitude > toChamfer.sqrMagnitude )
                {   // 面取りを越えた補正を行う
                    pos.x = chamferPos.x + (diff2.magnitude - toChamfer.magnitude) * offsetX;
                    pos.z = center.z;
                }
                else
                {   // 予測移動地点
                    pos = org + insideDir * diff2.magnitude;
                }
            }
        }

        // Reaching here always reports a correction, so correctionAllCorner stops at this corner
        // even when pos was left at next.
        return true;
    }

    // 爆弾の移動操作
    private bool tryKickBomb( IntVector3 index, IntVector3 dir )
    {
        // Kicking needs a bomb manager and a kickable status, then a bomb found by findBomb from
        // index along dir.
        if( _bomb == null || !_status.kickable ){   return false;   }

        Bomb b = findBomb( index, dir, 2,false );
        if( b == null ){   return false;   }

        // The result is that of kickBombRequest, so a true request gives true here.
        return _bomb.kickBombRequest( b, dir, this, specialSkillType );
    }
    //--------------------------------------------------------------------------------
    // 外的コンディションに対するチェック
    public bool canReceiveSick()
    {
        // Only a player with neither the SICK nor the SKULL effect can receive a new sickness.
        bool hasS = _status.isStatusEffect( Player.StatusEffect.TYPE.SICK );
        bool hasK = _status.isStatusEffect( Player.StatusEffect.TYPE.SKULL );
        return !hasS && !hasK;
    }

    // 強制移動の更新
    private void updateForceMove()
    {
        // A queued forced displacement is applied once through the multi-pass forceMove and then
        // cleared; a zero vector is skipped.
        if( _forceMoveDiff.sqrMagnitude > float.Epsilon )
        {
            forceMove( _forceMoveDiff );
            _forceMoveDiff = Vector3.zero;
        }
    }

    // アクションコマンド判定
    private void updateActionCmd( FsmSystem fsm )
    {
        // 何もなし
        if( _cmd.actCmd == 0 ){  return; }

        // Each handled command is cleared with resetAct so it acts once. PUT_BOMB enters PRE_LIFT
        // when liftable with a bomb underfoot, otherwise begins and ends the normal skill in the
        // same call.
        if( _cmd.actCmd == ACT_CMD.PUT_BOMB )
        {
            Bomb b = getCurIndexBomb(true);

            // 足元に爆弾があり持ち上げ可能なら持ち上げる
            if( _status.liftable && b != null )
            {
                fsm.setState( STATE.PRE_LIFT );
            }
            else
            {
                // 通常スキル
                _status.beginNormalSkill( this, _cmd.isActDelay );
                _status.endNormalSkill( this, _cmd.isActDelay );
            }

            _cmd.resetAct();
        }
        else
        if( _cmd.actCmd == ACT_CMD.PUNCH_BOMB )
        {
            if( _status.punchable && _status.isPunchable() )
            {
                // Punching needs both the punchable flag and isPunchable; the command is consumed
                // even when refused.
                fsm.setState( STATE.PUNCH );
            }

            _cmd.resetAct();
        }
        else
        if( _cmd.actCmd == ACT_CMD.STOP_BOMB )
        {
            // 自分の置いた爆弾のキック移動を停止
            if( _putBombs != null && _status.isKickStopable() )
            {
                // Stops the kick of every bomb listed in _putBombs that still resolves to a bomb;
                // entries without one are skipped.
                for( int i = 0; i < _putBombs.Length; ++i )
                {
                    Bomb b = _bomb.getBomb( _putBombs[i] );
                    if( b == null ){   continue;   }

                    b.requestStopKicked();
                }
            }

            _cmd.resetAct();
        }
        else
        if( _cmd.actCmd == ACT_CMD.SKILL_BEGIN )
        {
            _status.beginSpecialSkill( this, _cmd.isActDelay );
            _cmd.resetAct();
        }
        else
        { 
            // Any other command goes to updateEndSpSkillCmd, which consumes only SKILL_END and
            // leaves other values in place.
            updateEndSpSkillCmd();
        }
    }


    // スキルを終了
    private bool updateEndSpSkillCmd()
    {
        // Returns true when SKILL_END was found and consumed.
        if( _cmd.actCmd == ACT_CMD.SKILL_END )
        {
            _status.endSpecialSkill( this, _cmd.isActDelay );
            _cmd.resetAct();
            return true;
        }
        return false;
    }

}
