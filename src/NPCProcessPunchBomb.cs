/*
 * Makes an NPC punch a bomb through a state machine. If a neighbour in the NPC's direction table
 * holds an active, non-sliding bomb, the NPC moves toward it once in ROTATE_TO_BOMB and then
 * punches. Otherwise, when it stands on such a bomb, it steps one cell away in a weighted random
 * direction (AWAY_FROM_BOMB). It then heads back until the bomb is in the cell ahead
 * (CLOSER_TO_BOMB) and punches (PUNCH). END clears the target, after which execInternal fails so
 * the base class exits the process.
 */
using UnityEngine;

public class NPCProcessPunchBomb : AbstractNPCProcess
{
    private struct WeightDir
    {
        public MapDef.DIR dir;
        public float weight;
    }

    private struct STATE
    {
        public const string INIT = "init";
        public const string AWAY_FROM_BOMB = "awayFromBomb";
        public const string ROTATE_TO_BOMB = "rotateToBomb";
        public const string CLOSER_TO_BOMB = "closerToBomb";
        public const string PUNCH = "punch";
        public const string END = "end";
    }

    private NPC _npc = null;
    private Bomb _targetBomb = null;

    private FsmSystem _fsm = new FsmSystem();

    private Vector3 _moveVec = Vector3.zero;
    private IntVector3 _targetIdx = MapDef.INVALID_INDEX;

    /// <summary>
    /// Static scratch buffer shared by all instances, holding one weighted candidate direction per
    /// slot.
    /// </summary>
    private static WeightDir[] _tmpWeightDirs = new WeightDir[4];

    public NPCProcessPunchBomb(NPC npc, INPCCondition condition, AbstractNPCProcess[] childProcesses)
        : base(condition, childProcesses)
    {
        _npc = npc;

        _fsm.init(
            new FsmState(STATE.INIT),
            new FsmState(STATE.AWAY_FROM_BOMB,
                null,
                execAwayFromBomb,
                exitAwayFromBomb
            ),
            new FsmState(STATE.ROTATE_TO_BOMB,
                null,
                execRotateToBomb
            ),
            new FsmState(STATE.CLOSER_TO_BOMB,
                null,
                execCloserToBomb
            ),
            new FsmState(STATE.PUNCH,
                null,
                execPunch
            ),
            new FsmState(STATE.END,
                entryEnd
            )
        );
        _fsm.execute();
    }

    protected override bool entryInternal(NPC npc)
    {
        // Each entry starts from INIT, whatever state the previous run ended in.
        _fsm.setState(STATE.INIT);
        _fsm.execute();

        if (!init(_npc))
        {
            // On failure, END is executed so entryEnd clears the move vector, target and bomb.
            // Returning false leaves the node un-entered.
            _fsm.setState(STATE.END);
            _fsm.execute();
            return false;
        }

        return true;
    }

    protected override bool execInternal(NPC npc)
    {
        if (_fsm.isState(STATE.END))
        {
            return false;
        }
        _fsm.execute();
        return true;
    }

    protected override void exitInternal(NPC npc)
    {
        _fsm.setState(STATE.END);
        _fsm.execute();
        _fsm.execute();
    }

    private FsmSystem.ACTION execAwayFromBomb(FsmSystem fsm)
    {
        if (_npc == null ||
            _npc.player == null ||
            _targetIdx == MapDef.INVALID_INDEX)
        {
            fsm.setState(STATE.END);
            return FsmSystem.ACTION.CONTINUE;
        }

        if (_npc.player.idx == _targetIdx)
        {
            fsm.setState(STATE.CLOSER_TO_BOMB);
            return FsmSystem.ACTION.CONTINUE;
        }

        _npc.move(_moveVec);
        return FsmSystem.ACTION.END;
    }

    private void exitAwayFromBomb(FsmSystem fsm)
    {
        if (_npc == null ||
            _npc.player == null ||
            _targetBomb == null ||
            !_targetBomb.isActive || 
            _targetBomb.isSlide)
        {
            return;
        }

        // Runs when leaving AWAY_FROM_BOMB: it points the move vector at the bomb and makes the
        // bomb's cell the target. If the bomb is gone or already sliding, this is skipped and the
        // retreat vector stays in place.
        IntVector3 bombIdx = _targetBomb.idx;
        _moveVec = MapUtility.indexToPos(bombIdx - _npc.player.idx);
        _moveVec.y = 0f;
        _moveVec.Normalize();
        _targetIdx = bombIdx;
    }

    private FsmSystem.ACTION execRotateToBomb(FsmSystem fsm)
    {
        if (_npc == null)
        {
            fsm.setState(STATE.END);
            return FsmSystem.ACTION.END;
        }

        // Issues one move along the vector toward the adjacent bomb, then switches to PUNCH.
        _npc.move(_moveVec);
        fsm.setState(STATE.PUNCH);
        return FsmSystem.ACTION.END;
    }

    private FsmSystem.ACTION execCloserToBomb(FsmSystem fsm)
    {
        if (_npc == null ||
            _npc.influenceMap == null ||
            _npc.player == null ||
            _targetIdx == MapDef.INVALID_INDEX)
        {
            fsm.setState(STATE.END);
            return FsmSystem.ACTION.CONTINUE;
        }
        InfluenceMap.Node frontNode = null;
        {
            InfluenceMap.Node node = _npc.influenceMap.getNode(_npc.player.idx);
            if (node == null)
            {
                fsm.setState(STATE.END);
                return FsmSystem.ACTION.CONTINUE;
            }
            // The cell ahead is found from the player's fixed facing, not from the move vector.
            frontNode = node.getLinkedNode(MapDef.getDir(_npc.player.fixForward));
        }
        if (frontNode == null ||
            frontNode.elem == null)
        {
            fsm.setState(STATE.END);
            return FsmSystem.ACTION.CONTINUE;
        }

        // The punch starts as soon as the target bomb is directly ahead, whether or not the player
        // has reached the target cell.
        if (frontNode.elem.isExist(_targetBomb))
        {
            fsm.setState(STATE.PUNCH);
            return FsmSystem.ACTION.CONTINUE;
        }

        _npc.move(_moveVec);
        return FsmSystem.ACTION.END;
    }

    private FsmSystem.ACTION execPunch(FsmSystem fsm)
    {
        if (_npc == null)
        {
            fsm.setState(STATE.END);
            return FsmSystem.ACTION.CONTINUE;
        }

        // The punch result is not checked; the sequence ends either way.
        _npc.punchBomb();
        fsm.setState(STATE.END);
        return FsmSystem.ACTION.CONTINUE;
    }
    private void entryEnd(FsmSystem fsm)
    {
        _moveVec = Vector3.zero;
        _targetIdx = MapDef.INVALID_INDEX;
        _targetBomb = null;
    }

    private bool init(NPC npc)
    {
        if (npc == null ||
            npc.player == null ||
            npc.influenceMap == null)
        {
            return false;
        }

        InfluenceMap.Node node = npc.influenceMap.getNode(npc.player.idx);
        if (node == null)
        {
            return false;
        }

        // Adjacent bombs are checked in the NPC's direction-table order and take priority over the
        // bomb underneath.
        for (int i = 0; i < npc.dirTable.dirs.Length; ++i)
        {
            MapDef.DIR checkDir = npc.dirTable.dirs[i];
            if (initPunchAroundBomb(node.getLinkedNode(checkDir), checkDir))
            {
                _fsm.setState(STATE.ROTATE_TO_BOMB);
                return true;
            }
        }

        if (node.elem == null ||
            !node.elem.isExistBomb(false) ||
            !node.elem.bomb.isActive ||
            node.elem.bomb.isSlide)
        {
            return false;
        }

        int dirCount = 0;
        float weightSum = 0f;
        // A punch direction is a candidate only if the cell opposite it is enterable, because the
        // NPC retreats into that opposite cell first.
        for (int i = 0; i < MapDef.DIRS.Length && i < _tmpWeightDirs.Length; ++i)
        {
            MapDef.DIR checkDir = MapDef.DIRS[i];
            MapDef.DIR invDir = MapDef.getInv(checkDir);
            if (!isEnableEntry(node.getLinkedNode(invDir)))
            {
                continue;
            }
            _tmpWeightDirs[dirCount].dir = checkDir;
            float weight = 0f;

            NPC.AbstractMapInfo mapInfo = npc.getAroundMapInfoByDir(checkDir);
            if (mapInfo != null &&
                node.getLinkedNode(checkDir) != null)
            {
                // The weight is 1 minus otherPlayerDistanceInv for the punch direction; for
                // example, 0.25 gives 0.75. Without map info or a neighbour that way, the weight
                // is 0.
                weight = 1f - mapInfo.otherPlayerDistanceInv;
            }

            _tmpWeightDirs[dirCount].weight = weight;

            ++dirCount;

            weightSum += weight;
        }

        if (dirCount <= 0)
        {
            return false;
        }

        MapDef.DIR dir = MapDef.getInv(_tmpWeightDirs[0].dir);
        // Weighted pick: a running sum is compared with a random draw between 0 and weightSum. For
        // example, weights 0.5, 0 and 1.0 with a draw of 0.9 give sums 0.5, 0.5 and 1.5, so the
        // third candidate wins. When all weights are 0 the first candidate is taken, and the
        // default set before the loop covers a draw that no sum reaches.
        float targetRandVal = SingletonBase<RandomManager>.getInstance().range(0f, weightSum);
        float val = 0f;
        for (int i = 0; i < dirCount; ++i)
        {
            val += _tmpWeightDirs[i].weight;
            if (val < targetRandVal)
            {
                continue;
            }

            dir = MapDef.getInv(_tmpWeightDirs[i].dir);
            break;
        }

        InfluenceMap.Node targetNode = node.getLinkedNode(dir);
        if (targetNode == null)
        {
            return false;
        }

        // The retreat vector is the grid step in dir; exitAwayFromBomb later replaces it with the
        // normalized direction back to the bomb.
        IntVector3 moveVec = MapDef.getVector(dir);
        _moveVec = MapUtility.indexToPos(moveVec);
        _targetIdx = targetNode.idx;
        _targetBomb = node.elem.bomb;
        _fsm.setState(STATE.AWAY_FROM_BOMB);

        return true;
    }

    private bool initPunchAroundBomb(InfluenceMap.Node node, MapDef.DIR dir)
    {
        if (node == null || 
            node.elem == null || 
            !node.elem.isExistBomb(false) ||
            !node.elem.bomb.isActive ||
            node.elem.bomb.isSlide)
        {
            return false;
        }

        _moveVec = MapUtility.indexToPos(MapDef.getVector(dir));

        _targetIdx = node.idx;
        _targetBomb = node.elem.bomb;

        return true;
    }

    /// <summary>
    /// A cell is enterable when it exists, has an element, and is free of blocks and bombs.
    /// </summary>
    private bool isEnableEntry(InfluenceMap.Node node)
    {
        return node != null && node.elem != null && !node.elem.isExistBlock && !node.elem.isExistBomb(false);
    }
}
