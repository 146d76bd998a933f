/*
 * Wanders the NPC one cell at a time. Each next cell is picked at random among the forward and two
 * sideways neighbours, with weights that favour the map centre, and the NPC turns back only when
 * none of these is usable. setNextDst stores the destination index, direction and world vector
 * together. Each tick re-picks when the player has left the expected path or passed the
 * destination's centre, then moves along the stored vector. A failed pick makes the tick fail, so
 * the base class exits the process.
 */
using UnityEngine;

public class NPCProcessRandomMove : AbstractNPCProcess
{
    private struct WeightDir
    {
        public IntVector3 vec;
        public float weight;
    }

    private IntVector3 _nextIdx = MapDef.INVALID_INDEX;
    /// <summary>
    /// DIR.MAX marks that no direction has been chosen yet.
    /// </summary>
    private MapDef.DIR _dir = MapDef.DIR.MAX;
    private Vector3 _vec = Vector3.zero;

    private static WeightDir[] _tmpVecs = new WeightDir[3];
    /// <summary>
    /// Static scratch arrays shared by all instances; the enabled list is packed from index 0 up to
    /// enableCount.
    /// </summary>
    private static WeightDir[] _tmpEnableVecs = new WeightDir[_tmpVecs.Length];

    public NPCProcessRandomMove(INPCCondition condition,
        AbstractNPCProcess[] childProcesses = null)
        : base(condition, childProcesses)
    {
    }

    protected override bool entryInternal(NPC npc)
    {
        _nextIdx = MapDef.INVALID_INDEX;
        _dir = MapDef.DIR.MAX;
        _vec = Vector3.zero;

        return initNextDst(npc);
    }

    protected override bool execInternal(NPC npc)
    {
        if (npc == null ||
            npc.player == null ||
            _nextIdx == MapDef.INVALID_INDEX)
        {
            return false;
        }

        // The destination stays valid while the player is on it or on the cell next to it in the
        // stored direction. Otherwise, for example after the player is displaced, a new
        // destination is chosen.
        if (!isEnableNextIdx(npc))
        {
            if (!initNextDst(npc))
            {
                return false;
            }
        }

        Player player = npc.player;

        Vector3 target = MapUtility.indexToPos(_nextIdx);

        // A non-negative dot product means the player has reached or passed the destination along
        // the travel direction. For example, moving along +x toward a centre at x = 2, a position
        // at x = 2.1 gives a positive dot product, so the next cell is picked.
        Vector3 diffVec = player.pos - target;
        float dot = Vector3.Dot(diffVec, _vec);

        if (dot >= 0f)
        {
            // 目的地に到達したので次の目的を求める
            if (!initNextDst(npc))
            {
                return false;
            }
        }

        npc.move(_vec);
        return true;
    }

    protected override void exitInternal(NPC npc)
    {
        _nextIdx = MapDef.INVALID_INDEX;
    }

    private bool initNextDst(NPC npc)
    {
        if (npc == null ||
            npc.influenceMap == null ||
            npc.player == null)
        {
            return false;
        }

        Player player = npc.player;

        IntVector3 idx = player.idx;
        InfluenceMap.Node node = npc.influenceMap.getNode(idx);
        if (node == null)
        {
            return false;
        }

        Vector3 toCenterVec = (npc.map.center - player.pos);
        toCenterVec.y = 0;
        toCenterVec.Normalize();

        IntVector3 forwardVec = player.fixForward;
        // The sideways pair is the cross product of the facing with -Y and its negation, so none
        // of the three candidates goes back.
        IntVector3 rightVec = IntVector3.cross(forwardVec, -IntVector3.AXIS_Y);

        _tmpVecs[0].vec = forwardVec;
        _tmpVecs[1].vec = rightVec;
        _tmpVecs[2].vec = -rightVec;

        NPC.AbstractMapInfo curMapInfo = npc.curMapInfo;

        int enableCount = 0;
        float weightSum = 0f;

        for (int i = 0; i < _tmpVecs.Length; ++i)
        {
            IntVector3 vec = _tmpVecs[i].vec;
            MapDef.DIR dir = MapDef.getDir(vec);
            if (!isEnableDst(curMapInfo, node.getLinkedNode(dir), npc.getAroundMapInfoByDir(dir)))
            {
                continue;
            }

            // 中央に向かう方向に比重を変える
            _tmpVecs[i].weight = Vector3.Dot(MapUtility.indexToPos(_tmpVecs[i].vec), toCenterVec) * 0.5f + 0.5f;

            _tmpEnableVecs[enableCount] = _tmpVecs[i];
            ++enableCount;

            weightSum += _tmpVecs[i].weight;
        }

        if (enableCount > 0)
        {
            // Weighted pick by running sum against a random draw between 0 and weightSum, with the
            // first enabled entry as the default.
            float targetRandVal = SingletonBase<RandomManager>.getInstance().range(0f, weightSum);

            IntVector3 dstVec = _tmpEnableVecs[0].vec;

            float val = 0f;
            for (int i = 0; i < enableCount; ++i)
            {
                val += _tmpEnableVecs[i].weight;
                if (val < targetRandVal)
                {
                    continue;
                }
                dstVec = _tmpEnableVecs[i].vec;
                break;
            }

            setNextDst(idx, dstVec);
            return true;
        }
        else
        {
            // Backward is considered only when forward and both sides are unusable.
            MapDef.DIR backDstDir = MapDef.getDir(-forwardVec);
            if (!isEnableDst(curMapInfo, node.getLinkedNode(backDstDir), npc.getAroundMapInfoByDir(backDstDir)))
            {
                return false;
            }

            setNextDst(idx, MapDef.getVector(backDstDir));
            return true;
        }
    }

    private bool isEnableDst(NPC.AbstractMapInfo curMapInfo, InfluenceMap.Node node, NPC.AbstractMapInfo mapInfo)
    {
        // The neighbour must hold no block, no bomb and no influence-map bomb. Moving is allowed
        // if the current cell's info is escapable or has no bomb, or if the neighbour's info is
        // escapable.
        return
            node != null &&
            node.elem != null &&
            !node.elem.isExistBlock &&
            !node.elem.isExistBomb(true) &&
            node.bomb == null &&
            ((curMapInfo != null && (curMapInfo.escapable || curMapInfo.bomb == null)) ||
            (mapInfo != null && mapInfo.escapable));
    }

    private void setNextDst(IntVector3 curIdx, IntVector3 vec)
    {
        _dir = MapDef.getDir(vec);
        _vec = MapUtility.indexToPos(vec);
        // The destination is the current index plus the step vector.
        _nextIdx = curIdx + vec;
    }

    private bool isEnableNextIdx(NPC npc)
    {
        if (npc == null)
        {
            return false;
        }

        Player player = npc.player;
        Map map = npc.map;
        if (player == null ||
            map == null)
        {
            return false;
        }

        IntVector3 playerIdx = player.idx;
        if (playerIdx == _nextIdx)
        {
            return true;
        }

        Map.MapElement mapElem = map.getMapElement(playerIdx);
        if (mapElem == null)
        {
            return false;
        }

        InfluenceMap.Node node = mapElem.imNode;
        if (node == null)
        {
            return false;
        }

        InfluenceMap.Node linkedNode = node.getLinkedNode(_dir);
        if (linkedNode == null ||
            linkedNode.idx != _nextIdx)
        {
            return false;
        }

        return true;
    }
}
