/*
 * Drives an NPC to kick a bomb through a small state machine. On entry it looks for an active,
 * non-sliding bomb in an adjacent cell that has an enterable cell beyond it. Failing that, it uses
 * the bomb the NPC stands on. For an adjacent bomb it switches straight to CLOSER_TO_BOMB. For the
 * bomb underneath, it first walks one cell away in AWAY_FROM_BOMB and then walks back into the
 * bomb's cell. Each tick the FSM runs one state until the target cell is reached; END then clears
 * the target, and execInternal fails so the base class exits the process.
 */
using UnityEngine;

public class NPCProcessKickBomb : AbstractNPCProcess
{
    private struct STATE
    {
        public const string INIT = "init";
        public const string AWAY_FROM_BOMB = "awayFromBomb";
        public const string CLOSER_TO_BOMB = "closerToBomb";
        public const string END = "end";
    }

    private NPC _npc = null;
    private Bomb _targetBomb = null;

    private FsmSystem _fsm = new FsmSystem();

    private Vector3 _moveVec = Vector3.zero;
    /// <summary>
    /// INVALID_INDEX means there is no target, and the executing states treat it as a signal to
    /// switch to END.
    /// </summary>
    private IntVector3 _targetIdx = MapDef.INVALID_INDEX;

    public NPCProcessKickBomb(NPC npc, INPCCondition condition, AbstractNPCProcess[] childProcesses)
        : base(condition, childProcesses)
    {
        _npc = npc;

        _fsm.init(
            new FsmState(STATE.INIT),
            new FsmState(STATE.AWAY_FROM_BOMB,
                null,
                execAwayFromBomb
            ),
            new FsmState(STATE.CLOSER_TO_BOMB,
                entryCloserToBomb,
                execCloserToBomb
            ),
            new FsmState(STATE.END,
                entryEnd
            )
        );
        _fsm.execute();
    }

    protected override bool entryInternal(NPC npc)
    {
        if (!init(_npc))
        {
            return false;
        }
        // Runs the state that init selected immediately, so the first step happens on the entry
        // tick.
        _fsm.execute();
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
        // Forcing END runs entryEnd, which clears the move vector, target cell and bomb so that a
        // later entry starts fresh.
        _fsm.setState(STATE.END);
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

        // Reaching the cell one step away from the bomb switches to walking back toward it.
        if (_npc.player.idx == _targetIdx)
        {
            fsm.setState(STATE.CLOSER_TO_BOMB);
            return FsmSystem.ACTION.CONTINUE;
        }

        _npc.move(_moveVec);
        return FsmSystem.ACTION.END;
    }

    private void entryCloserToBomb(FsmSystem fsm)
    {
        if (_npc == null ||
            _npc.player == null ||
            _targetBomb == null ||
            !_targetBomb.isActive)
        {
            return;
        }

        IntVector3 bombIdx = _targetBomb.idx;
        // Direction from the player's cell to the bomb's cell, flattened and normalized. For
        // example, bomb (3,0,5) minus player (3,0,4) gives the index step (0,0,1), which is
        // converted to a position and scaled to unit length.
        _moveVec = MapUtility.indexToPos(bombIdx - _npc.player.idx);
        _moveVec.y = 0f;
        _moveVec.Normalize();
        // The target becomes the bomb's own cell, replacing the cell that setParam chose.
        _targetIdx = bombIdx;
    }

    private FsmSystem.ACTION execCloserToBomb(FsmSystem fsm)
    {
        if (_npc == null ||
            _npc.player == null ||
            _targetIdx == MapDef.INVALID_INDEX)
        {
            fsm.setState(STATE.END);
            return FsmSystem.ACTION.CONTINUE;
        }

        // Arriving at the bomb's cell ends the sequence.
        if (_npc.player.idx == _targetIdx)
        {
            fsm.setState(STATE.END);
            return FsmSystem.ACTION.CONTINUE;
        }

        _npc.move(_moveVec);
        return FsmSystem.ACTION.END;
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

        // Adjacent bombs take priority over the bomb the NPC is standing on.
        foreach (MapDef.DIR checkDir in MapDef.DIRS)
        {
            if (initKickAroundBomb(node.getLinkedNode(checkDir), checkDir))
            {
                _fsm.setState(STATE.CLOSER_TO_BOMB);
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

        // Collects each direction in which both the cell stepped into and the cell on the opposite
        // side of the bomb are enterable, then picks one of them at random.
        MapDef.DIR[] dirs = new MapDef.DIR[4];

        int dirCount = 0;
        for (int i = 0; i < MapDef.DIRS.Length && i < dirs.Length; ++i)
        {
            MapDef.DIR checkDir = MapDef.DIRS[i];
            if (!isEnableDir(node, checkDir))
            {
                continue;
            }
            dirs[dirCount] = checkDir;
            ++dirCount;
        }

        if (dirCount <= 0)
        {
            return false;
        }
        MapDef.DIR dir = dirs[SingletonBase<RandomManager>.getInstance().range(0, dirCount)];
        setParam(node, dir);
        _fsm.setState(STATE.AWAY_FROM_BOMB);

        return true;
    }

    private bool initKickAroundBomb(InfluenceMap.Node node, MapDef.DIR dir)
    {
        if (node == null ||
            node.elem == null ||
            !node.elem.isExistBomb(false) ||
            !node.elem.bomb.isActive ||
            node.elem.bomb.isSlide ||
            !isEnableEntry(node.getLinkedNode(dir)))
        {
            return false;
        }
        setParam(node, dir);
        return true;
    }

    private void setParam(InfluenceMap.Node node, MapDef.DIR dir)
    {
        if (node == null)
        {
            return;
        }
        _moveVec = MapUtility.indexToPos(MapDef.getVector(dir));
        _moveVec.y = 0f;
        // The target is the cell one step past node in dir. For an adjacent bomb that is the cell
        // beyond the bomb; for the bomb underneath it is the neighbouring cell the NPC retreats
        // to.
        _targetIdx = node.getLinkedNode(dir).idx;
        // Relies on the caller having already checked that node.elem holds a bomb.
        _targetBomb = node.elem.bomb;
    }

    private bool isEnableDir(InfluenceMap.Node curNode, MapDef.DIR awayDir)
    {
        if (curNode == null)
        {
            return false;
        }
        return
            isEnableEntry(curNode.getLinkedNode(awayDir)) &&
            isEnableEntry(curNode.getLinkedNode(MapDef.getInv(awayDir)));
    }

    /// <summary>
    /// A cell is enterable when it exists, has an element, and holds neither a block nor a bomb.
    /// </summary>
    private bool isEnableEntry(InfluenceMap.Node node)
    {
        return node != null && node.elem != null && !node.elem.isExistBlock && !node.elem.isExistBomb(false);
    }
}
