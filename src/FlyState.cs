/*
 * Works out where a thrown or bounced object lands on a grid map, and the curve it follows to get
 * there. An upward throw steps one cell at a time along the direction, climbing for the first half
 * and sinking for the second. It stops early at blocks, landing surfaces or the map edge. If it
 * runs every step without hitting anything, the end cell goes to the fall search, which keeps
 * stepping forward and down until it finds ground or reaches the bottom. Bounces pick a nearby
 * lower or level cell and build the curve directly. Results go into inherited state such as
 * _isWarp, _isRaiseThrow and the fly parameters.
 */
using UnityEngine;

/// <summary>
/// 空中を転がる状態
/// </summary>
public class FlyState : AbstractFlyState
{
    /// <summary>
    /// Any false return rejects the whole throw. A warp here means leaving the map, which is
    /// allowed only when canWarpable is set.
    /// </summary>
    protected override bool initFlyUpInternal(Vector3 ownerPos, IntVector3 baseIdx, IntVector3 dir, int distance, bool canWarpable)
    {
        if (flyable == null || map == null)
        {
            return false;
        }

        bool checkBlock = false;
        IntVector3 lastIdx = baseIdx;
        IntVector3 toIdx = baseIdx + dir * distance;
        // The half-distance splits the path into rising and falling steps. For example, distance 5
        // gives 2, so steps 0–1 rise, step 2 holds and steps 3–4 fall.
        int flooredHalfDist = Mathf.FloorToInt(distance * 0.5f);
        bool isEvenDistance = ((distance % 2) == 0);
        // Cleared first because it is only set again when the flight stops early. It becomes true
        // when the stop happens at or before the midpoint.
        _isRaiseThrow = false;

        for (int i = 0; i < distance; ++i)
        {
            IntVector3 newPos = lastIdx + dir;

            if (!map.isValidIndex(newPos))
            { // 投げれない扱い
                if (!canWarpable)
                {
                    return false;
                }

                _isWarp = true;
                toIdx = newPos;
                break;
            }

            // newPos comes from lastIdx, so each height change builds on the previous step's
            // height rather than on baseIdx.
            newPos.y = calcHeight(newPos, i, flooredHalfDist, isEvenDistance);

            bool isDown = (i >= flooredHalfDist);
            // A block within flyable.height of the new cell ends the flight in the previous cell.
            if (isExist(newPos, flyable.height, MapDef.BIT_BLOCK_ONLY))
            {
                checkBlock = true;
                toIdx = lastIdx;
                _isRaiseThrow = !(i > flooredHalfDist);
                break;
            }
            else if (isDown && isExist(newPos - IntVector3.AXIS_Y, 1, MapDef.BIT_BLOCK_ONLY))
            {
                // On the falling half, a block directly under the cell is a landing spot. If that
                // block cannot be ridden, the throw is refused instead of stopping short.
                if (!flyable.canRideable(map.getMapElement(newPos - IntVector3.AXIS_Y)))
                {
                    return false;
                }

                checkBlock = true;
                toIdx = newPos;
                _isRaiseThrow = !(i > flooredHalfDist);
                break;
            }
            else if (i < distance - 1)
            {
                // Except on the last step, a block one cell ahead while falling, or one cell back
                // while rising, also ends the flight. It lands on the current cell while falling
                // and on the previous cell while rising.
                if (isExist(newPos + (isDown ? dir : -dir), flyable.height, MapDef.BIT_BLOCK_ONLY))
                {
                    checkBlock = (i < distance - 1);
                    toIdx = (isDown ? newPos : lastIdx);
                    _isRaiseThrow = !(i > flooredHalfDist);
                    break;
                }
            }

            lastIdx = newPos;
        }

        // A target in the starting column means no horizontal travel, so the throw is rejected.
        if (toIdx.x == baseIdx.x && toIdx.z == baseIdx.z)
        {
            return false;
        }

        // Only a flight that neither warped nor hit anything keeps going as a fall from its end
        // cell.
        if (!_isWarp && !checkBlock)
        {
            IntVector3 fallIdx = toIdx;
            bool isWarp = false;

            if (!initFlyDownInternal(fallIdx, dir, out fallIdx, out isWarp))
            {
                return false;
            }

            if (isWarp && !canWarpable)
            { // 投げれない扱い
                return false;
            }

            toIdx = fallIdx;

            // If the fall comes back to the start, the target is pushed one cell forward so the
            // object still moves.
            if (toIdx == baseIdx)
            {
                toIdx = baseIdx + dir;
            }

            _isWarp = isWarp;
        }

        if (!flyable.isEnableToIdx(toIdx))
        {
            return false;
        }

        // The curve is built from the starting world position and the chosen target cell. Failing
        // to build it also rejects the throw.
        if (!initFlyCurve(ownerPos, baseIdx, dir, toIdx, distance, flooredHalfDist, false))
        {
            return false;
        }

        return true;
    }

    protected override bool initFlyDownInternal(IntVector3 baseIdx, IntVector3 dir, out IntVector3 toIdx, out bool isWarp)
    {
        // Out parameters must be set before the early return when map is null.
        toIdx = IntVector3.ZERO;
        isWarp = false;

        if(map == null)
        {
            return false;
        }

        toIdx = baseIdx;
        isWarp = false;
        IntVector3 nowIdx = baseIdx;
        bool isLand = false;
        IntVector3 tmpIdx = IntVector3.ZERO;
        while (!isLand)
        {
            // Each iteration moves one cell along dir and two cells down.
            tmpIdx = nowIdx + dir;
            tmpIdx.y -= 2;

            bool isExistGrand = map.isValidIndex(tmpIdx) || map.isValidIndex(tmpIdx + IntVector3.AXIS_Y);
            bool isExistNoneBlock = (isExist(tmpIdx, flyable.height, MapDef.BIT_BLOCK_ONLY) || isExist(tmpIdx + IntVector3.AXIS_Y * 2, flyable.height, MapDef.BIT_BLOCK_ONLY));
            // The fall stops at the current cell when the probed cell or the one above it lies
            // inside the map. A block must also sit two below or level with the current height,
            // and isExistLowerGround must report ground under the current cell.
            if (isExistGrand && isExistNoneBlock && isExistLowerGround(nowIdx))
            {
                toIdx = nowIdx;
                break;
            }
            else if (isExist(tmpIdx - IntVector3.AXIS_Y, 1, MapDef.BIT_BLOCK_ONLY))
            {
                // A block just under the probe is a landing unless it cannot be ridden, which
                // fails the fall.
                if (!flyable.canRideable(map.getMapElement(tmpIdx - IntVector3.AXIS_Y)))
                {
                    return false;
                }
                toIdx = tmpIdx;
                break;
            }
            else if (tmpIdx.y <= 0)
            {
                // Reaching height 0 without landing counts as a warp. The code then walks back
                // toward the start until it finds a column with a block anywhere from baseIdx.y
                // down to 0, stopping at baseIdx + dir at the latest.
                isWarp = true;
                tmpIdx = (nowIdx.x == baseIdx.x && nowIdx.z == baseIdx.z) ? nowIdx + dir : nowIdx;
                while (tmpIdx.x != baseIdx.x + dir.x ||
                    tmpIdx.z != baseIdx.z + dir.z)
                {
                    bool isExistBelow = false;
                    for (int i = baseIdx.y; i >= 0; --i)
                    {
                        if (isExist(tmpIdx.x, i, tmpIdx.z, flyable.height, MapDef.BIT_BLOCK_ONLY))
                        {
                            isExistBelow = true;
                            break;
                        }
                    }

                    if (isExistBelow)
                    {
                        break;
                    }

                    tmpIdx -= dir;
                }
                toIdx = tmpIdx;
                break;
            }

            nowIdx = tmpIdx;
        }

        return true;
    }

    /// <summary>
    /// Looks only one cell ahead. A bounce is refused when no candidate cell is free, or when it
    /// would leave the ground without canWarpable.
    /// </summary>
    protected override bool initBounceInternal(IntVector3 idx, IntVector3 dir, bool canWarpable, Bit32 checkTargets)
    {
        bool found = false;
        IntVector3 searchIdx = idx;

        // Dropping one or two cells is tried first, and needs clearance of 4 at the target.
        for (int i = 0; i < 2; ++i)
        {
            IntVector3 newPos = idx + dir;
            newPos.y -= (1 + i);

            if (isExist(newPos, 4, checkTargets) || !flyable.isEnableToBounceIdx(newPos))
            {
                continue;
            }

            found = true;
            searchIdx = newPos;
            break;
        }

        if (!found)
        {
            // Otherwise it tries the same level, one up and two up. Each needs clearance of 2 both
            // at the target and at that height above the current cell.
            for (int i = 0; i < 3; ++i)
            {
                IntVector3 newPos = idx + dir;
                newPos.y += i;

                if (isExist(newPos, 2, checkTargets) || isExist(newPos - dir, 2, checkTargets) || !flyable.isEnableToBounceIdx(newPos))
                {
                    continue;
                }

                found = true;
                searchIdx = newPos;
                break;
            }
        }

        if (!found)
        {
            return false;
        }

        if (!map.isValidIndex(searchIdx) || !isExistLowerGround(searchIdx))
        { // 下に地面がない場合
            if (!canWarpable)
            {
                return false;
            }

            _isWarp = true;
            // A warping bounce aims two cells above the start.
            searchIdx.y = idx.y + 2;
        }

        Vector3 srcPos = MapUtility.indexToPos(idx);
        Vector3 curvePointA = Vector3.zero;
        Vector3 curvePointB = Vector3.zero;
        Vector3 targetPos = MapUtility.indexToPos(searchIdx);
        float rangeXZ = 0;

        if (CONSIDER_THE_HEIGHT)
        {
            // With CONSIDER_THE_HEIGHT set, only horizontal distance is used; otherwise the full
            // 3D distance is used.
            rangeXZ = (new Vector2(srcPos.x, srcPos.z) - new Vector2(targetPos.x, targetPos.z)).magnitude;
        }
        else
        {
            rangeXZ = (srcPos - targetPos).magnitude;
        }
        bool isUp = (srcPos.y > targetPos.y);

        // This branch runs when warping or when the start is higher than the target. Both control
        // points are shifted half a cell along dir and raised by one box height.
        if (_isWarp || isUp)
        { // ワープまたは上への投げは山なりに
            Vector3 addVec = new Vector3((float)dir.x * 0.5f, MapDef.NORMAL_BOX_SIZE.y, (float)dir.z * 0.5f);
            curvePointA = srcPos + addVec;
            curvePointB = targetPos + addVec;
        }
        else
        { // 平面のみ
            Vector3 addY = new Vector3(0.0f, MapDef.NORMAL_BOX_SIZE.y, 0.0f);
            // The control points sit a third of the range in from each end. A range of 3 puts them
            // 1 unit forward from the source and 1 unit back from the target.
            float useRange = (rangeXZ != 0.0f) ? (rangeXZ / 3.0f) : 0.0f;
            Vector3 addXZ = new Vector3(useRange * (float)dir.x, 0.0f, useRange * (float)dir.z);
            curvePointA = srcPos + addY + addXZ;
            curvePointB = targetPos + addY - addXZ;
        }

        setFlyParams(srcPos, curvePointA, curvePointB, targetPos, idx, searchIdx);
        _t = 0;
        _rawVelocity = flyable.getBounceMoveSpeed();
        _velocity = calcVelocity(idx, searchIdx, _rawVelocity);

        _airBaseIdx = idx;
        // A bounce always counts as a one-cell flight from idx.
        _airDistance = 1;
        _moveDir = MapUtility.indexToPos(searchIdx - idx);

        flyable.setIndexDirect(idx);
        flyable.setDir(dir);

        return true;
    }

    protected override int calcHeight(IntVector3 idx, int advancedDistance, int flooredHalfDistance, bool isEven)
    {
        int baseHeight = idx.y;
        // addHeight is the per-step rise or drop, read from the shared bomb definitions.
        int addHeight = SingletonBase<DefineManager>.getInstance().bombDef.flyAddHeight;

        if(advancedDistance < flooredHalfDistance)
        {
            return baseHeight + addHeight;
        }
        else if (advancedDistance > flooredHalfDistance)
        {
            return baseHeight - addHeight;
        }

        // At the exact midpoint, an even distance descends and an odd one holds. Distance 4 gives
        // +h, +h, −h, −h, so the path ends at its starting height.
        if (isEven && (advancedDistance == flooredHalfDistance))
        {
            return baseHeight - addHeight;
        }

        return baseHeight;
    }

    /// <summary>
    /// Splits the steps at the same midpoint as calcHeight but reports SIDE there whatever the
    /// parity.
    /// </summary>
    protected override MOVE_DIR getMoveDir(int advanced, int flooredHalfDist)
    {
        if (advanced < flooredHalfDist)
        {
            return MOVE_DIR.UP;
        }
        else if (advanced > flooredHalfDist)
        {
            return MOVE_DIR.DOWN;
        }
        
        return MOVE_DIR.SIDE;
    }
}
