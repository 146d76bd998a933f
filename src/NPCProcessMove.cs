/*
 * Moves the NPC one cell at a time toward the neighbouring cell that scores highest on the
 * influence map, after a random start delay. On entry a delay is drawn from the re-entry range if
 * the process was force-exited, and from the continue range otherwise. While the delay runs, the
 * tick succeeds without moving. getVal scores the current cell and each direction-table neighbour,
 * and the best enterable, non-exploding neighbour that beats the current cell is chosen. Without
 * such a neighbour, the NPC keeps its last heading until it reaches the cell centre, then fails.
 */
using UnityEngine;

public class NPCProcessMove : AbstractNPCProcess
{
    /// <summary>
    /// Threshold passed to the around-centre condition that decides whether the player counts as
    /// standing at a cell centre.
    /// </summary>
    private const float AROUND_CENTER_THRETHOLD = 0.25f;

    private struct SearchResult
    {
        public float val;
        public bool isEntry;
        public bool isDanger;
        public bool dieSurely;
        public float tmpMapVal;

        public void reset()
        {
            val = 0f;
            isEntry = false;
            isDanger = false;
            dieSurely = false;
            tmpMapVal = 0f;
        }
    }

    private struct DelayParam
    {
        public float timeMin;
        public float timeMax;
    }

    private float _tmpTimer = 0f;

    private NPCConditionAroundCenter _aroundCenter = null;

    private NPCDef.MapCoefficient _mapCoefficient = new NPCDef.MapCoefficient();
    private DelayParam _reEntryStartDelay = new DelayParam();
    private DelayParam _continueStartDelay = new DelayParam();

    private Vector3 _movedVec = Vector3.zero;

    public NPCProcessMove(
        NPCDef.MapCoefficient mapCoefficient,
        float delayTimeMin,
        float delayTimeMax,
        float continueDelayTimeMin,
        float continueDelayTimeMax,
        INPCCondition condition,
        AbstractNPCProcess[] childProcesses = null)
        : base(condition, childProcesses)
    {
        _mapCoefficient = mapCoefficient;
        _reEntryStartDelay.timeMin = delayTimeMin;
        _reEntryStartDelay.timeMax = delayTimeMax;
        _continueStartDelay.timeMin = continueDelayTimeMin;
        _continueStartDelay.timeMax = continueDelayTimeMax;

        _aroundCenter = new NPCConditionAroundCenter(AROUND_CENTER_THRETHOLD);
    }

    protected override bool entryInternal(NPC npc)
    {
        if (isReEntryState)
        {
            _tmpTimer = SingletonBase<RandomManager>.getInstance().range(_reEntryStartDelay.timeMin, _reEntryStartDelay.timeMax);
        }
        else
        {
            _tmpTimer = SingletonBase<RandomManager>.getInstance().range(_continueStartDelay.timeMin, _continueStartDelay.timeMax);
        }
        _movedVec = Vector3.zero;

        return base.entryInternal(npc);
    }

    /// <summary>
    /// Static, so all instances share this buffer. Slot i holds the result for dirTable.dirs[i].
    /// </summary>
    private static SearchResult[] _tmpSearchResults = new SearchResult[4];

    protected override bool execInternal(NPC npc)
    {
        // Returning true while waiting keeps the process entered, so the delay is not redrawn on
        // every tick.
        if (_tmpTimer > 0f)
        {
            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            return true;
        }

        InfluenceMap map = npc.influenceMap;
        Player player = npc.player;

        IntVector3 idx = player.idx;
        InfluenceMap.Node node = map.getNode(idx);
        if (node == null)
        {
            return false;
        }

        int npcIndex = npc.index;
        NPC.AbstractMapInfo curMapInfo = npc.curMapInfo;
        SearchResult startResult = getVal(npc, npcIndex, curMapInfo, node);

        SearchResult res = startResult;
        bool isStartDanger = startResult.isDanger;
        bool isDanger = isStartDanger;

        NPCDef.DirTable dirTable = npc.dirTable;
        MapDef.DIR[] dirs = dirTable.dirs;
        for (int i = 0; i < dirs.Length && i < _tmpSearchResults.Length; ++i)
        {
            _tmpSearchResults[i].reset();

            MapDef.DIR dir = dirs[i];
            InfluenceMap.Node linkedNode = node.getLinkedNode(dir);
            if (linkedNode == null)
            {
                continue;
            }
            // aroundMapInfos is indexed in the same order as dirTable.dirs.
            _tmpSearchResults[i] = getVal(npc, npcIndex, npc.aroundMapInfos[i], linkedNode);

            isDanger |= _tmpSearchResults[i].isDanger;
        }

        // Only when no bomb is on the current cell or any neighbour, each score is scaled by one
        // minus this NPC's temporary map value. For example, 0.8 with a temporary value of 0.25
        // becomes 0.6.
        if (!isDanger)
        {
            startResult.val = startResult.val * (1f - startResult.tmpMapVal);
            res.val = startResult.val;
            for(int i = 0; i < _tmpSearchResults.Length; ++i)
            {
                _tmpSearchResults[i].val = _tmpSearchResults[i].val * (1f - _tmpSearchResults[i].tmpMapVal);
            }
        }

        // The current cell's score is the bar to beat, and ties keep the earlier candidate. A
        // dangerous cell is allowed only when the start cell is already dangerous, and exploding
        // or non-enterable cells are never chosen.
        int maxIdx = -1;
        for (int i = 0; i < _tmpSearchResults.Length; ++i )
        {
            if (_tmpSearchResults[i].dieSurely)
            {
                continue;
            }
            if (!isStartDanger && _tmpSearchResults[i].isDanger)
            {
                continue;
            }
            if (!_tmpSearchResults[i].isEntry)
            {
                continue;
            }
            if (_tmpSearchResults[i].val <= res.val)
            {
                continue;
            }
            maxIdx = i;
            res = _tmpSearchResults[i];
        }

        if (maxIdx < 0)
        {
            // diffVec points from the player to its cell centre. A negative dot product with the
            // facing means the centre is already behind, so the process stops and clears its
            // heading.
            Vector3 diffVec = MapUtility.indexToPos(idx) - player.pos;
            Vector3 forwardVec = MapUtility.indexToPos(player.fixForward);

            if (Vector3.Dot(forwardVec, diffVec) < 0f ||
                _aroundCenter.isEnable(npc))
            {
                _movedVec = Vector3.zero;
                return false;
            }

            // Otherwise the NPC keeps stepping along the previous heading, but only if the
            // player's cell links to a node that way and the heading is non-zero.
            MapDef.DIR movedDir = MapDef.getDir(MapUtility.posToIndex(_movedVec));

            if (!isMovable(npc.map, player, movedDir))
            {
                _movedVec = Vector3.zero;
                return false;
            }

            if (_movedVec.sqrMagnitude <= float.Epsilon)
            {
                return false;
            }
            npc.move(_movedVec);
            return true;
        }

        MapDef.DIR dst = dirs[maxIdx];
        Vector3 nextVec = MapUtility.indexToPos(MapDef.getVector(dst));
        Vector3 prevVec = _movedVec;

        _movedVec = nextVec;

        // A reversal is delayed: a continue delay is drawn and no move is made. Because _movedVec
        // already holds the new heading, the same choice after the wait moves without a further
        // delay.
        if (prevVec.sqrMagnitude > 0f && Vector3.Dot(nextVec, prevVec) < 0f)
        {
            _tmpTimer = SingletonBase<RandomManager>.getInstance().range(_continueStartDelay.timeMin, _continueStartDelay.timeMax);
            return true;
        }

        npc.move(_movedVec);
        return true;
    }

    protected override void exitInternal(NPC npc)
    {
        base.exitInternal(npc);
        _tmpTimer = 0f;
        _movedVec = Vector3.zero;
    }

    private SearchResult getVal(NPC npc, int npcIndex, NPC.AbstractMapInfo mapInfo, InfluenceMap.Node node)
    {
        if (node == null||
            mapInfo == null)
        {
            // float.MinValue together with isEntry false makes a missing node or map info
            // unselectable.
            return new SearchResult()
            {
                val = float.MinValue,
            };
        }

        Map.MapElement elem = node.elem;

        float val = _mapCoefficient.calc(npc, mapInfo, node);
        bool isEntry = elem != null && !elem.isExistBlock && !elem.isExistBomb(true);
        // Danger means a bomb is registered on the influence node; dieSurely means the cell's
        // element is currently exploding.
        bool isDanger = node.bomb != null;
        bool dieSurely = elem != null && elem.isExplosion;

        float tmpMapVal = node.getTmpNpcVal(npcIndex);

        SearchResult result = new SearchResult()
        {
            val = val,
            isEntry = isEntry,
            isDanger = isDanger,
            dieSurely = dieSurely,
            tmpMapVal = tmpMapVal,
        };

        return result;
    }

    /// <summary>
    /// Checks only that the player's cell has an influence node with a neighbour in dir; blocks or
    /// bombs in that neighbour are not considered.
    /// </summary>
    private bool isMovable(Map map, Player player, MapDef.DIR dir)
    {
        if (map == null ||
            player == null)
        {
            return false;
        }

        Map.MapElement mapElem = map.getMapElement(player.idx);
        if (mapElem == null)
        {
            return false;
        }

        InfluenceMap.Node node = mapElem.imNode;
        if (node == null ||
            node.getLinkedNode(dir) == null)
        {
            return false;
        }

        return true;
    }
}
