/*
 * Builds a graph of walkable cells from the map's blocks. Each ridable block gets a Node in the
 * cell just above its top, and each node links to neighbours in up to four directions, stepping a
 * level up or down where the terrain allows. Nodes re-place and re-link themselves when their
 * block reports a change, and every link change updates the map's count of enabled nodes. Each
 * update first resets per-frame data on enabled nodes, then stamps every active in-map bomb's
 * blast onto the nodes it can reach, with negative values inside the fire range. init must run
 * before create, and destory releases all nodes.
 */
using UnityEngine;

/// <summary>
/// Owns the node array and the enabled-node counter; nodes change that counter only through
/// onActivateNode and onDeactivateNode.
/// </summary>
public class InfluenceMap
{
    /// <summary>
    /// One walkable cell. Its position follows its block's top, the placement code sets its links
    /// from both sides, and it carries per-frame bomb data plus per-NPC temporary flags and values.
    /// </summary>
    public class Node : Block.IChangeStatusListener
    {
        private const int CAN_FALL_HEIGHT = 1;         // 落下できる高さ
        private const int CAN_CLIMB_HEIGHT = 1;        // 登れる高さ
        private const int NEED_CHECK_HEIGHT = 3;       // 上下移動関連全体で必要なチェック高さ
        /// <summary>
        /// Added once per shielded direction in updateShieldFactor, so two shielded directions give
        /// 0.5.
        /// </summary>
        private const float ADD_SHIELD_FACTOR_VAL = 0.25f;
        private const int INVALID_DISTANCE = -1;
        /// <summary>
        /// Decay rate per second for the temporary NPC values: each update scales a value by (1 -
        /// 0.75 * dt), so at dt = 1/60 a value of 1.0 falls to about 0.47 after one second.
        /// </summary>
        private const float DIV_TMP_NPC_VAL = 0.75f;

        /// <summary> 1ワームあたりのフラグ数 </summary>
        private const int BIT_PER_NPC = 8;

        //-----

        /// <summary> マスインデックス </summary>
        IntVector3 _idx = MapDef.INVALID_INDEX;

        //-----

        /// <summary> 有効化状態 </summary>
        public bool isEnable;

        //-----

        /// <summary> インフルエンスマップ </summary>
        private InfluenceMap _iMap;

        /// <summary> マップ情報 </summary>
        private Map _map;

        /// <summary> ブロック情報 </summary>
        private Block _block;

        /// <summary> マップ要素 </summary>
        private Map.MapElement _elem;

        /// <summary> リンクしているノード </summary>
        private Node[] _links = new Node[4];

        /// <summary> 高さ </summary>
        private int _height;

        /// <summary> シールドの影響 </summary>
        private float _shieldFactor = float.MinValue;

        //-----

        /// <summary> マスに影響を与えているボム </summary>
        public Bomb bomb { get { return _bomb; } }
        /// <summary>
        /// The bomb whose blast last wrote this node in the current frame. update clears it, and
        /// among competing bombs setBomb keeps the one with the smaller time value.
        /// </summary>
        private Bomb _bomb;

        //-----

        /// <summary> ボム値 </summary>
        public float bombVal { get { return _bombVal; } }
        /// <summary>
        /// Blast value from the latest accepted bomb. It is negative inside the bomb's fire power,
        /// where the bomb's own cell gets -(firepower + 1), and positive and growing beyond it. It
        /// is 0 when no bomb reached the node this frame.
        /// </summary>
        private float _bombVal;

        /// <summary> 逆数ボム値 </summary>
        public float bombValInv { get { return _bombValInv; } }
        /// <summary>
        /// Set together with bombVal as -bombVal / maxFirePower.
        /// </summary>
        private float _bombValInv;

        /// <summary> 火力の圧力を感知可能かどうか </summary>
        public bool pressurePresage { get { return _pressurePresage; } }
        /// <summary>
        /// startDrop sets this for every node in a column, and update does not reset it, so it
        /// stays true once set.
        /// </summary>
        private bool _pressurePresage;

        //-----

        /// <summary> 仮フラグの配列の1要素分を取得 </summary>
        private Bit64 _tmpNpcFlg = new Bit64();

        /// <summary> 仮値の配列 </summary>
        private float[] _tmpNpcVals = new float[BIT_PER_NPC];

        //---------------------------------------------------------------------

        public Node(InfluenceMap iMap, Map map, Block block) 
        {
            _iMap = iMap;
            _map = map;
            _block = block;

            // A null block leaves the node unplaced, with an invalid index, no links and disabled.
            if (_block != null)
            {
                // Registers this node to receive the block's status changes; destroy unregisters
                // it.
                _block.setChangeStatusListener(this);
                // The node's cell is the one directly above the top of the block's column, e.g. a
                // top at y = 2 puts the node at y = 3.
                _idx = getBlockUpperIdx(_block);
                // Placement links against nodes that already exist, so nodes built earlier in
                // create gain links back as later ones are placed.
                setToMap(_idx);
            }
        }

        //-----

        /// <summary> マス要素 </summary>
        public IntVector3 idx { get { return _idx; } }

        /// <summary> マップ要素 </summary>
        public Map.MapElement elem { get { return _elem; } }

        /// <summary> 高さ </summary>
        public int height { get { return _height; } }

        /// <summary> シールドの影響 </summary>
        public float shieldFactor { get { return _shieldFactor; } }

        //---------------------------------------------------------------------

        /// <summary> 初期化 </summary>
        public void init()
        {
            // Recomputes the shield factor once every node exists, so the value reflects this
            // node's final links rather than those present during construction.
            updateShieldFactor();
        }
    
        /// <summary> 破棄 </summary>
        public void destroy()
        {
            // Empties this node's link slots without telling the linked nodes, then unregisters
            // from the block. Afterwards setLink ignores calls and getLinkedNode returns null.
            if (_links != null)
            {
                for (int i = 0; i < _links.Length; ++i)
                {
                    _links[i] = null;
                }

                _links = null;
            }

            if (_block != null)
            {
                _block.setChangeStatusListener(null);
                _block = null;
            }

            _map = null;
        }

        /// <summary> リンクするノードを設定 </summary>
        public void setLink(MapDef.DIR dir, Node node)
        {
            // A node cannot link to itself.
            if (node == this)
            {
                return;
            }

            int i = (int)dir;
            // Ignores directions outside the link slots, and nodes whose links were released by
            // destroy.
            if (_links == null || i < 0 || i >= _links.Length)
            {
                return;
            }

            // An occupied slot is emptied before the old neighbour is told to drop its reverse
            // link. The slot is already null when that call comes back here, so the mutual
            // clearing stops after one round instead of recursing.
            if (_links[i] != null)
            {
                Node linkedNode = _links[i];

                _links[i] = null;
                linkedNode.setLink(MapDef.getInv(dir), null);
            }

            // Only this side is set here; callers set the reverse link themselves.
            _links[i] = node;

            // The enabled state depends on having any link, so every change re-checks it.
            checkEnable();
        }

        /// <summary> リンクされたノードを取得 </summary>
        public Node getLinkedNode(MapDef.DIR dir)
        {
            int i = (int)dir;
            // Returns null for an out-of-range direction or after destroy.
            if (_links == null || i < 0 || i >= _links.Length)
            {
                return null;
            }

            return _links[i];
        }

        /// <summary> シールドの影響を初期化 </summary>
        public void resetShieldFactor()
        {
            // float.MinValue marks the factor as unset, so the next setShieldFactor call is
            // accepted whatever its value.
            _shieldFactor = float.MinValue;
        }

        /// <summary> シールドの影響量を設定 </summary>
        public bool setShieldFactor(float val)
        {
            // Keeps the smallest value. Once a non-negative factor is stored, only a strictly
            // smaller one replaces it: a stored 0.5 rejects 0.75 and accepts 0.25. The return
            // value tells the caller whether the factor changed.
            if (0.0f <= _shieldFactor && val >= _shieldFactor)
            {
                return false;
            }

            _shieldFactor = val;
            return true;
        }

        /// <summary> シールドの影響量の正規化 </summary>
        public void normalizeShieldFactor(float invShieldFactor)
        {
            // Scales by a caller-supplied reciprocal, e.g. passing 0.5 halves the factor.
            _shieldFactor *= invShieldFactor;
        }

        /// <summary> 落下時 </summary>
        public void onFall()
        {
            // A fall and a move both re-place the node from the block's new top.
            onChangeBlockStatus();
        }

        /// <summary> 移動時 </summary>
        public void onMove()
        {
            onChangeBlockStatus();
        }

        /// <summary> 落下もしくは破壊した時に呼ばれる </summary>
        public void onDestroy(IntVector3 livingIdx)
        {
            // Removes this node and its links from its current cell without re-placing it.
            clearFromMap(_idx);

            // The node at livingIdx re-runs placement so it can link to whatever terrain remains.
            Map.MapElement elem = _map.getMapElement(livingIdx);
            if (elem != null && elem.isExistIMNode)
            {
                elem.imNode.onChangeBlockStatus();
            }
        }

        /// <summary> ステータスが変化した時に呼ばれる </summary>
        public void onChangeBlockStatus()
        {
            // Must clear with the old index before _idx is recomputed from the block; reversing
            // the order would leave the old cell holding a stale node.
            clearFromMap(_idx);
            _idx = getBlockUpperIdx(_block);
            setToMap(_idx);
        }

        //---------------------------------------------------------------------

        public void update(float dt)
        {
            // ボムの情報をリセット
            _bomb = null;
            // Bomb data lasts one frame: InfluenceMap.update calls this before it writes the bombs
            // again.
            _bombVal = 0.0f;
            _bombValInv = 0.0f;

            //--- 仮情報の減衰処理 ---

            _tmpNpcFlg.clear();

            // The temporary flags, cleared just above, last one frame. The temporary values
            // instead fade over time.
            for (int i = 0; i < _tmpNpcVals.Length; ++i)
            {
                // Each step multiplies the value by (1 - 0.75 * dt), e.g. dt = 0.1 multiplies it
                // by 0.925.
                _tmpNpcVals[i] -= (_tmpNpcVals[i] * DIV_TMP_NPC_VAL) * dt;
            }
        }

        /// <summary> ボムを設定 </summary>
        public bool setBomb(Bomb bomb, float val)
        {
            // When both bombs are present, the incoming bomb is rejected if the stored one has the
            // smaller time. A null on either side lets the new call overwrite.
            if (_bomb != null && bomb != null && _bomb.time < bomb.time)
            {
                return false;
            }

            _bomb = bomb;
            _bombVal = val;
            // val is usually negative near a bomb, so this is positive there, e.g. val -3 with
            // maxFirePower 6 gives 0.5.
            _bombValInv = -val / SingletonBase<DefineManager>.getInstance().playerDef.maxFirePower;

            return true;
        }

        /// <summary> 火力の圧力を感知可能に設定 </summary>
        public void setPressurePresage()
        {
            _pressurePresage = true;
        }

        /// <summary> 指定ワームの仮フラグが立っているか確認 </summary>
        public bool isUpTmpNpcFlg(int npcIndex, int flgBit)
        {
            // Flags are packed eight per NPC into 64 bits, e.g. NPC 2, bit 3 gives index 19. Only
            // the combined index is bounded, so NPC indices 0-7 with bits 0-7 map one-to-one.
            int index = npcIndex * BIT_PER_NPC + flgBit;
            if (index < 0 || index >= 64)
            {
                return false;
            }

            return _tmpNpcFlg.isUp(index);
        }

        /// <summary> 指定ワームの仮フラグを立てる </summary>
        public void upTmpNpcFlg(int npcIndex, int flgBit)
        {
            // Combined indices outside 0-63 are ignored rather than wrapped.
            int index = npcIndex * BIT_PER_NPC + flgBit;
            if (index < 0 || index >= 64)
            {
                return;
            }

            _tmpNpcFlg.up(index);
        }

        /// <summary> 指定ワームの仮値を取得 </summary>
        public float getTmpNpcVal(int npcIndex)
        {
            // One value per NPC index, eight slots to match the flag groups. An index rejected by
            // isValidIndex reads as 0.
            if (_tmpNpcVals == null || !_tmpNpcVals.isValidIndex(npcIndex))
            {
                return 0.0f;
            }

            return _tmpNpcVals[npcIndex];
        }

        /// <summary> 指定ワームの仮値を設定 </summary>
        public void setTmpNpcVal(int npcIndex, float val)
        {
            // Writes to an index rejected by isValidIndex are dropped.
            if (_tmpNpcVals == null || !_tmpNpcVals.isValidIndex(npcIndex))
            {
                return;
            }

            _tmpNpcVals[npcIndex] = val;
        }

        //---------------------------------------------------------------------

        /// <summary> マップへ設定 </summary>
        private void setToMap(IntVector3 idx)
        {
            if (_map == null)
            {
                return;
            }

            Map.MapElement elem = _map.getMapElement(idx);
            if (elem == null)
            {
                return;
            }

            // Registers in the map element so getNode and later placements find this node, and
            // caches the element as elem.
            elem.setIMNode(this);
            _elem = elem;

            // A cell standing on a ridable block with room for a node measures its height and
            // links by the step rules in updateLink. Any other cell only joins neighbouring nodes
            // whose cells hold no block.
            if (isStartLinkable(idx))
            {
                updateHeight(idx);

                for (int i = 0; i < MapDef.DIRS.Length; ++i)
                {
                    updateLink(idx, MapDef.DIRS[i]);
                }
            }
            else
            {
                // ブロックが設置出来ない場所では特定の方向のみエントリー判定

                for (int i = 0; i < MapDef.DIRS.Length; ++i)
                {
                    MapDef.DIR dir = MapDef.DIRS[i];

                    if (MapUtility.isEnableEntryRidableBreakableSpace(_map, idx, MapDef.getInv(dir), 0))
                    {
                        Map.MapElement neighbor = _map.getMapElement(idx + MapDef.getVector(dir));

                        if (neighbor != null && !neighbor.isExistBlock && neighbor.isExistIMNode)
                        {
                            InfluenceMap.Node otherNode = neighbor.imNode;

                            // Links both ways and refreshes the neighbour's shield, because the
                            // new link changes that neighbour's open sides.
                            setLink(dir, otherNode);
                            otherNode.setLink(MapDef.getInv(dir), this);
                            otherNode.updateShieldFactor();
                        }
                    }
                    else
                    {
                        // A direction that fails the test loses any previous link, and through
                        // setLink the old neighbour's reverse slot is cleared too.
                        setLink(dir, null);
                    }
                }
            }

            // This node's own shield is computed last, after every link in this pass is set.
            updateShieldFactor();
        }

        /// <summary> リンクの更新 </summary>
        private void updateLink(IntVector3 baseIdx, MapDef.DIR dir)
        {
            // The first successful attempt wins: a step up is preferred over a step down, and a
            // same-level link is tried only when both fail. All three are skipped when the exit
            // check fails.
            if (!MapUtility.isEnableExitUnitFloor(_map, baseIdx, dir))
            {
                return;
            }

            // 上の段のマスにリンクする試み
            if (updateLinkToUpper(baseIdx, dir))
            {
                return;
            }

            // 下の段のマスにリンクする試み
            if (updateLinkToLower(baseIdx, dir))
            {
                return;
            }

            // 横にあるブロックにリンクする試み
            updateLinkToSideBlock(baseIdx, dir);
        }

        /// <summary> 横にあるブロックへリンク </summary>
        private bool updateLinkToSideBlock(IntVector3 baseIdx, MapDef.DIR dir)
        {
            // 隣の段へアクセス判定
            IntVector3 idx = baseIdx + MapDef.getVector(dir);
            // relativeHeight is baseIdx.y - idx.y - 1, e.g. both cells at y = 5 gives -1.
            if (!isEntryLinkable(idx, dir, baseIdx.y - idx.y - 1))
            {
                return false;
            }

            // リンク設定
            Map.MapElement elem = _map.getMapElement(idx);
            // A cell without a registered node cannot be linked to.
            if (elem == null || !elem.isExistIMNode)
            {
                return false;
            }

            InfluenceMap.Node otherNode = elem.imNode;

            setLink(dir, otherNode);
            otherNode.setLink(MapDef.getInv(dir), this);
            // The neighbour's open sides changed, so its shield is refreshed.
            otherNode.updateShieldFactor();

            return true;
        }

        /// <summary> 下の段へリンク </summary>
        private bool updateLinkToLower(IntVector3 idx, MapDef.DIR dir)
        {
            // hasNext reports whether the block under the base cell has a next piece in dir; when
            // it does, the downward scan can run past its normal two cells.
            bool hasNext = isExistNextFloor(idx, dir);
            idx += MapDef.getVector(dir);

            // Scans the neighbouring column downward from the base level, normally covering the
            // same level and one below, and stops above y = 0. For example, a base at y = 5 checks
            // y = 5 and y = 4.
            for (int i = 0; i < 2 && idx.y > 0; ++i, --idx.y)
            {
                // When the cell is not open ridable space for dir and hasNext holds, a cell that
                // passes the plain open-space test is accepted as the landing cell. Any other cell
                // undoes the step count through --i, so the scan keeps descending.
                if (!MapUtility.isEmptyRidableSpace(_map, idx, dir, MapDef.BIT_BLOCK_ONLY))
                {
                    bool doContinue = true;
                    if (hasNext)
                    {
                        if (MapUtility.isEmptyRidableSpace(_map, idx, MapDef.BIT_BLOCK_ONLY))
                        {
                            doContinue = false;
                        }
                        else
                        {
                            --i;
                        }
                    }

                    if (doContinue)
                    {
                        continue;
                    }
                }

                // 上アクセス判定
                Map.MapElement checkElem_1 = _map.getMapElement(idx);
                // A cell without a node falls through to the next lower cell.
                if (checkElem_1 == null || !checkElem_1.isExistIMNode)
                {
                }
                else
                {
                    // 上にブロックが置かれている場合は登れない
                    Map.MapElement checkElem_2 = _map.getMapElement(idx + MapDef.UPPER_BLOCK_INDEX_OFFSET_1);
                    // A block at the UPPER_BLOCK_INDEX_OFFSET_1 offset from the target aborts the
                    // scan with false, so updateLink goes on to the same-level attempt.
                    if (checkElem_2 != null && checkElem_2.isExistBlock)
                    {
                        return false;
                    }

                    // リンク設定
                    InfluenceMap.Node otherNode = checkElem_1.imNode;

                    setLink(dir, otherNode);
                    otherNode.setLink(MapDef.getInv(dir), this);
                    otherNode.updateShieldFactor();

                    return true;
                }
            }

            return false;
        }

        /// <summary> 上の段へリンク </summary>
        private bool updateLinkToUpper(IntVector3 idx, MapDef.DIR dir)
        {
            // baseIdx keeps the starting level for the relative height passed below.
            IntVector3 baseIdx = idx;

            bool hasNext = isExistNextFloor(idx, dir);
            idx += MapDef.getVector(dir);

            // Normally makes one pass, checking one level above the neighbour cell. With hasNext,
            // a failing cell undoes the count, so the climb continues until mapLengthY.
            for (int i = 0; i < 1 && idx.y < _map.mapLengthY; ++i)
            {
                ++idx.y;

                // The relative height passed is baseIdx.y - idx.y, e.g. base 5 and target 6 gives
                // -1.
                if (!MapUtility.isEnableEntryRidableEmptySpace(_map, idx, dir, MapDef.BIT_BLOCK_ONLY, baseIdx.y - idx.y))
                {
                    if (hasNext)
                    {
                        --i;
                    }
                }
                else
                {
                    Map.MapElement checkElem_1 = _map.getMapElement(idx);
                    if (checkElem_1 == null || !checkElem_1.isExistIMNode)
                    {
                        // An enterable cell without a node ends the attempt with no link, because
                        // the counter then reaches its limit.
                        continue;
                    }

                    // 上にブロックが置かれている場合は登れない
                    Map.MapElement checkElem_2 = _map.getMapElement(idx + MapDef.UPPER_BLOCK_INDEX_OFFSET_1);
                    if (checkElem_2 != null && checkElem_2.isExistBlock)
                    {
                        // Same rule as the downward link: a block at the offset above the target
                        // aborts with false.
                        return false;
                    }

                    // リンク設定
                    InfluenceMap.Node otherNode = checkElem_1.imNode;

                    setLink(dir, otherNode);
                    otherNode.setLink(MapDef.getInv(dir), this);
                    otherNode.updateShieldFactor();

                    return true;
                }
            }

            return false;
        }

        /// <summary> 指定インデックスがリンク可能な場所か判定 </summary>
        private bool isLinkableArea(IntVector3 idx)
        {
            // Checks the cell and the one above it: both need map elements, and a block in either
            // must allow influence-map nodes.
            for (int i = 0; i < 2; ++i)
            {
                Map.MapElement elem = _map.getMapElement(idx);
                if (elem == null)
                {
                    return false;
                }

                if (elem.isExistBlock && !elem.block.allowInfluenceMapNode)
                {
                    return false;
                }

                ++idx.y;
            }

            return true;
        }

        /// <summary> 指定インデックスが始点となるか判定 </summary>
        private bool isStartLinkable(IntVector3 idx)
        {
            // 範囲外
            if (_map == null || !_map.isValidIndex(idx))
            {
                return false;
            }

            // ブロックが役立つもの
            Map.MapElement elem = _map.getMapElement(idx - IntVector3.AXIS_Y);
            // A start cell needs a ridable block directly below it.
            if (elem == null || !elem.isExistBlock || !elem.block.ridable)
            {
                return false;
            }

            return isLinkableArea(idx);
        }

        /// <summary> 指定インデックスがアクセス可能か判定 </summary>
        private bool isEntryLinkable(IntVector3 idx, MapDef.DIR dir, int relativeHeight)
        {
            // 範囲外
            if (_map == null || !_map.isValidIndex(idx))
            {
                return false;
            }

            // その方向から通る事が出来るブロック
            Map.MapElement elem = _map.getMapElement(idx - IntVector3.AXIS_Y);
            // An entry cell needs a block below that is ridable from dir and accepts entry at the
            // given relative height.
            if (elem == null || !elem.isExistBlock || !elem.block.ridableUnit(dir) || !elem.block.enableEntryUnit(dir, relativeHeight))
            {
                return false;
            }

            return isLinkableArea(idx);
        }

        /// <summary> マップから削除 </summary>
        private void clearFromMap(IntVector3 idx)
        {
            if (_map == null)
            {
                return;
            }

            // The cached element is dropped even when the cell lookup fails.
            _elem = null;

            Map.MapElement elem = _map.getMapElement(idx);
            if (elem == null)
            {
                return;
            }

            // Unregisters only if this node owns the element, leaving any other node placed there
            // untouched.
            if (elem.isExist(this))
            {
                elem.setIMNode(null);
            }

            //--- INVERSE RELATIONS ---

            for (int i = 0; i < MapDef.DIRS.Length; ++i)
            {
                MapDef.DIR dir = MapDef.DIRS[i];

                // Clearing each own slot also clears the reverse slot on the node it pointed to.
                setLink(dir, null);

                Map.MapElement neighbor = _map.getMapElement(idx + MapDef.getVector(dir));
                if (neighbor == null)
                {
                    continue;
                }
                // The adjacent same-level node also drops its slot facing this cell and recomputes
                // its shield.
                InfluenceMap.Node otherNode = neighbor.imNode;
                if (otherNode != null)
                {
                    otherNode.setLink(MapDef.getInv(dir), null);
                    otherNode.updateShieldFactor();
                }
            }
        }
    
        /// <summary> ブロック設置位置 取得 </summary>
        IntVector3 getBlockUpperIdx(Block block)
        {
            // A null block yields MapDef.INVALID_INDEX.
            if (block == null)
            {
                return MapDef.INVALID_INDEX;
            }

            IntVector3 idx = block.index;
            idx.y = block.getTopHeihtIdxY(idx.x, idx.z) + 1;

            return idx;
        }

        /// <summary> 指定方向に次段が存在しているか判定 </summary>
        private bool isExistNextFloor(IntVector3 idx, MapDef.DIR dir)
        {
            // tmpIdx only receives the output of isExistsNext and is not read afterwards.
            IntVector3 tmpIdx = IntVector3.ZERO;

            Map.MapElement checkElem = _map.getMapElement(idx.x, idx.y - 1, idx.z);
            return (checkElem != null && checkElem.isExistBlock && checkElem.block.isExistsNext(ref tmpIdx, dir));
        }

        /// <summary> 高さを計算 </summary>
        private void updateHeight(IntVector3 idx)
        {
            _height = 0;

            if (_map == null)
            {
                return;
            }

            --idx.y;
            Map.MapElement elem = _map.getMapElement(idx);
            // A cell below with no element, or with an unbreakable block, gives int.MaxValue;
            // otherwise counting starts at 1.
            if (elem == null || (elem.isExistBlock && !elem.block.breakable))
            {
                _height = int.MaxValue;
                return;
            }
            else
            {
                ++_height;
            }

            --idx.y;

            // Adds one per consecutive ridable block further down. For example, a node at y = 3
            // over a breakable block at 2 and ridable blocks at 1 and 0 gets height 3.
            while (0 <= idx.y)
            {
                elem = _map.getMapElement(idx);
                if (elem == null)
                {
                    return;
                }

                if (!elem.isExistBlock || !elem.block.ridable)
                {
                    return;
                }

                --idx.y;
                ++_height;
            }

            return;
        }

        //-----

        /// <summary> シールドの影響を更新 </summary>
        private void updateShieldFactor()
        {
            // Recomputed from scratch, overwriting any value stored by setShieldFactor or
            // normalizeShieldFactor.
            _shieldFactor = 0.0f;

            for (int i = 0; i < MapDef.DIRS.Length; ++i)
            {
                if (!isShielded(_idx, MapDef.DIRS[i]))
                {
                    continue;
                }

                _shieldFactor += ADD_SHIELD_FACTOR_VAL;
            }
        }

        /// <summary> シールド判定 </summary>
        private bool isShielded(IntVector3 idx, MapDef.DIR dir)
        {
            // A direction counts as shielded when it has no link, when the neighbouring cell has
            // no map element, or when that cell holds a block.
            Node node = getLinkedNode(dir);
            if (node == null)
            {
                return true;
            }

            Map.MapElement neighbor = _map.getMapElement(idx + MapDef.getVector(dir));
            if (neighbor == null)
            {
                return true;
            }

            return neighbor.isExistBlock;
        }

        //-----

        /// <summary> 有効状態か確認して状態設定 </summary>
        private void checkEnable()
        {
            // Calls the owning map only on transitions, so its counter moves by one per actual
            // change.
            bool beforeIsEnable = isEnable;
            isEnable = isEnableInternal();

            if (_iMap == null || beforeIsEnable == isEnable)
            {
                return;
            }

            if (isEnable)
            {
                _iMap.onActivateNode();
            }
            else
            {
                _iMap.onDeactivateNode();
            }
        }

        /// <summary> 内部で使用する有効状態を判定 </summary>
        private bool isEnableInternal()
        {
            // A node is enabled only with an active block and at least one link.
            if (_block == null || !_block.isActive)
            {
                return false;
            }

            for (int i = 0; i < _links.Length; ++i)
            {
                if (_links[i] != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
    
    //-------------------------------------------------------------------------

    /// <summary> インフルエンスマップ </summary>
    private InfluenceMap.Node[] _nodes;

    /// <summary>
    /// Number of enabled nodes as reported by checkEnable. update stops scanning nodes once it has
    /// updated this many.
    /// </summary>
    private int _enableNodeCount;

    //---------------------------------------------------------------------

    /// <summary> マップ情報 </summary>
    private Map _map;

    /// <summary> ブロック管理情報 </summary>
    private BlockController _block;

    /// <summary> ボム管理情報 </summary>
    private BombController _bomb;

    //---------------------------------------------------------------------

    /// <summary> 生成 </summary>
    public InfluenceMap() { }

    /// <summary> 初期化 </summary>
    public void init(Map map, BlockController block, BombController bomb)
    {
        _map = map;
        _block = block;
        _bomb = bomb;
    }

    /// <summary> インフルエンスマップ生成 </summary>
    public void create()
    {
        // Requires init. With no map, no block controller or no blocks, the node array stays null.
        if (_map == null || _block == null || _block.blockCnt <= 0)
        {
            return;
        }

        // ノードとなる乗れるブロックの数を数える
        int insertNodeCount = 0;
        // The first pass counts ridable blocks so the array is sized exactly; the second pass
        // repeats the same filter.
        for (int i = 0; i < _block.blockCnt; i++)
        {
            Block l_block = _block.getBlock(i);
            if (l_block == null || !l_block.ridable)
            {
                continue;
            }

            ++insertNodeCount;
        }

        // 要素が無い
        if (insertNodeCount <= 0)
        {
            return;
        }

        // インフルエンスマップの生成
        _nodes = new InfluenceMap.Node[insertNodeCount];

        for (int i = 0, index = 0; i < _block.blockCnt && index < insertNodeCount; ++i)
        {
            Block l_block = _block.getBlock(i);
            if (l_block == null || !l_block.ridable)
            {
                continue;
            }

            // Constructing a node places and links it at once, and links made here already raise
            // _enableNodeCount.
            _nodes[index] = new Node(this, _map, l_block);

            ++index;
        }

        //-----

        //  ノードの初期化

        for (int i = 0; i < _nodes.Length; ++i)
        {
            InfluenceMap.Node node = _nodes[i];
            if (node == null)
            {
                continue;
            }

            // Runs only after every node exists; see Node.init.
            node.init();
        }
    }

    /// <summary> 破棄 </summary>
    public void destory()
    {
        // Node.destroy does not go through checkEnable, so the counter is reset here directly.
        _enableNodeCount = 0;

        if (_nodes == null)
        {
            return;
        }

        for (int i = 0; i < _nodes.Length; ++i)
        {
            InfluenceMap.Node node = _nodes[i];
            if (node == null)
            {
                continue;
            }

            node.destroy();
            _nodes[i] = null;
        }

        _nodes = null;
    }

    /// <summary> 更新 </summary>
    public void update()
    {
        if (_nodes != null)
        {
            // The frame's delta time drives the decay of temporary values.
            float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
            // Stops once _enableNodeCount enabled nodes have been updated. Disabled nodes are
            // skipped and keep their previous bomb data.
            for (int i = 0, activeCnt = 0; i < _nodes.Length && activeCnt < _enableNodeCount; ++i)
            {
                InfluenceMap.Node node = _nodes[i];
                if (node == null || !node.isEnable)
                {
                    continue;
                }

                node.update(dt);

                ++activeCnt;
            }
        }

        // ボムをマップへ設定
        if (_bomb != null && _bomb.bombs != null)
        {
            Bomb[] bombs = _bomb.bombs;
            int activeBombCnt = _bomb.activeCount;
            // Stops after activeCount active bombs. Active bombs that are not in the map count
            // toward that total but write nothing.
            for (int i = 0, activeCnt = 0; i < bombs.Length && activeCnt < activeBombCnt; ++i)
            {
                Bomb bomb = bombs[i];
                if (bomb == null || !bomb.isActive)
                {
                    continue;
                }
                ++activeCnt;

                if (!bomb.isExistInMap)
                {
                    continue;
                }

                // Runs after the node reset above, so this frame's bomb data replaces last
                // frame's.
                writeBomb(bomb);
            }
        }
    }

    /// <summary> 指定位置のノードを取得 </summary>
    public Node getNode(IntVector3 idx)
    {
        if (_map == null)
        {
            return null;
        }

        Map.MapElement elem = _map.getMapElement(idx);
        if (elem == null)
        {
            return null;
        }

        // Returns the node registered at that cell, or null.
        return elem.imNode;
    }

    /// <summary> 指定列のノードに火力の圧力を感知可能に設定 </summary>
    public void startDrop(IntVector3 idx)
    {
        if (_map == null)
        {
            return;
        }

        // Walks the column of idx from mapLengthY down to y = 0, flagging every node found.
        idx.y = _map.mapLengthY;

        while (0 <= idx.y)
        {
            Node node = getNode(idx);
            if (node != null)
            {
                node.setPressurePresage();
            }

            --idx.y;
        }
    }

    //-----

    /// <summary> ノードを有効化 </summary>
    public void onActivateNode() { ++_enableNodeCount; }

    /// <summary> ノードを無効化 </summary>
    public void onDeactivateNode() { --_enableNodeCount; }

    //-----

    /// <summary> 指定ノードにボムを設定 </summary>
    private bool setBomb(Node node, Bomb bomb, float val)
    {
        if (node == null)
        {
            // A null-safe wrapper, used for every cell a blast reaches.
            return false;
        }

        return node.setBomb(bomb, val);
    }

    /// <summary> ボム情報を書く </summary>
    private void writeBomb(Bomb bomb)
    {
        if (bomb == null)
        {
            return;
        }

        Node node = getNode(bomb.idx);
        // Nothing is written when no node sits at the bomb's cell, or when that node already holds
        // this bomb.
        if (node == null || node.bomb == bomb)
        {
            return;
        }

        DefineManager defineMng = SingletonBase<DefineManager>.getInstance();

        //--- 火力による広がりを考えるための事前情報を計算 ---

        // 火力
        int firePower = bomb.firepower;
        // ボムの与える影響度ダウン倍率 ( 起爆時間に近づくにつれて下がる )
        float timeDownRate = Mathf.Clamp((bomb.time - 0.5f) / defineMng.bombDef.putExplosionTime, 0.0f, 1.0f);
        // 最大火力
        int maxFirepower = defineMng.playerDef.maxFirePower;
        // 火力が増した分の長さ
        int addDistFireForce = firePower + (int)((maxFirepower - firePower) * (1.0f - timeDownRate));

        //--- ボム情報設定処理 ---

        // ボム設置マスに影響を与える
        setBomb(node, bomb, -(firePower + 1));

        // 四方向に設定
        for (int i = 0; i < MapDef.DIRS.Length; ++i)
        {
            // Each direction spreads independently with the same reach.
            setBombInDistance(node, MapDef.DIRS[i], addDistFireForce, bomb, maxFirepower, firePower, timeDownRate);
        }
    }

    /// <summary> ボムのマップ情報を設定 </summary>
    private void setBombInDistance(Node node, MapDef.DIR dir, int distance, Bomb bomb, int maxFirepower, int firepower, float timeRate)
    {
        if (node == null)
        {
            return;
        }

        BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;

        int canBlastFallHeight = bombDef.canBlastFallHeight;
        // The landing search covers fall + climb + 1 levels, e.g. fall 1 and climb 1 check y - 1,
        // y and y + 1.
        int checkUpHeight = canBlastFallHeight + bombDef.canBlastClimbHeight + 1;

        //--- 火力の計算 ---

        IntVector3 rayIdx = MapDef.getVector(dir);
        IntVector3 idx = node.idx;
        // Starts from the linked neighbour, because writeBomb has already written the bomb's own
        // cell.
        node = node.getLinkedNode(dir);

        // Inside firepower the value is -(firepower - index); beyond it the value is
        // distChangeIndex - distance. For example, firepower 2 and distance 4 give distChangeIndex
        // 3, and the steps get -2, -1, 1, 2.
        int distChangeIndex = distance - firepower + 1;
        int index = 0;

        while (0 < distance)
        {
            idx += rayIdx;

            if (node != null)
            {
                // idx follows the node's own level, so a link that stepped up or down also moves
                // the ray's height.
                idx = node.idx;

                // 火の広がり方向にブロックがなく、地続きになっていない場合はここで火の広がりを止める
                // 火の通り方向に通路があって到着地点に足場がなければ火の広がりを止める
                if (!isExistFireRidableFloor(node) && !isExistFirePassableOverFloor(node.idx))
                {
                    return;
                }

                // The value is written before the blocking checks, so the cell of a blocking block
                // or item is still marked and the spread ends there.
                setBomb(node, bomb, (index < firepower) ? -(firepower - index) : distChangeIndex - distance);

                Map.MapElement elem = node.elem;
                if (elem != null)
                {
                    if (elem.isExistBlock)
                    {
                        Block block = elem.block;
                        // An unbreakable block stops every bomb; a breakable one stops
                        // non-penetrating bombs.
                        if (!block.breakable || (!bomb.isPenetration && block.breakable))
                        {
                            return;
                        }
                    }

                    if (elem.isExistItem && !bomb.isPenetration)
                    {
                        return;
                    }
                }

                // Follows the link in dir. Without one, it looks straight ahead at the same
                // height, which may find no node.
                node = node.getLinkedNode(dir);
                if (node == null)
                {
                    node = getNode(idx + rayIdx);
                }
            }
            //--- ブロックが設置されていないマス ---
            else
            {
                // 火を通過した先の下段に着地してまた火が広がるブロック
                if (bombDef.firePassableOver)
                {
                    // 通過した下にブロックが存在しているか確認
                    if (isExistFirePassableOverFloor(idx))
                    {
                        // 通過時のチェック
                        if (!MapUtility.isEmpty(_map, idx, Fire.HEIGHT, MapDef.BIT_BLOCK_AND_BOMB))
                        {
                            return;
                        }

                        // 着地位置を探索
                        IntVector3 checkIdx = idx + rayIdx;
                        // Candidates run upward from canBlastFallHeight below the next cell, for
                        // checkUpHeight levels. The first fire-ridable, empty cell becomes the
                        // next node; otherwise node stays null and the ray goes on straight.
                        checkIdx.y -= canBlastFallHeight;
                        for (int i = 0; i < checkUpHeight; ++i, ++checkIdx.y)
                        {
                            // 探索位置に足場が存在しているか確認
                            if (!isExistFireRidableFloor(checkIdx))
                            {
                                continue;
                            }

                            // 着地地点に他のブロックやボムが存在していないか確認
                            if (!MapUtility.isEmpty(_map, checkIdx, Fire.HEIGHT, MapDef.BIT_BLOCK_AND_BOMB))
                            {
                                continue;
                            }

                            // 着地出来る場合
                            node = getNode(checkIdx);
                            break;
                        }
                    }
                }
                // 火が通り抜けない壁のブロック
                else
                {
                    // ここで着火しているブロック下段のオフセットを計算
                    IntVector3 checkIdx = idx + rayIdx;
                    // Same landing search, but here finding no landing cell ends the spread in
                    // this direction.
                    checkIdx.y -= canBlastFallHeight;

                    bool isOk = false;
                    for (int i = 0; i < checkUpHeight; ++i, ++checkIdx.y)
                    {
                        // 足場が存在した
                        if (!isExistFireRidableFloor(checkIdx) || !MapUtility.isEmpty(_map, checkIdx, Fire.HEIGHT, MapDef.BIT_BLOCK_AND_BOMB))
                        {
                            continue;
                        }

                        // 着地地点設定
                        node = getNode(checkIdx);

                        isOk = true;
                        break;
                    }

                    // 火が広がる場所が見つからない場合は火を停止させる
                    if (!isOk)
                    {
                        return;
                    }
                }
            }

            // Every pass uses one unit of distance, including passes without a node or with no
            // fire-passable floor below, so the spread counts cells crossed.
            --distance;
            ++index;
        }
    }

    /// <summary> 指定位置の下に足場が設置されているか判定 </summary>
    private bool isExistFireRidableFloor(IntVector3 idx)
    {
        // Only the cell directly below counts, and its block must be fireRidable.
        Map.MapElement elem = _map.getMapElement(idx.x, idx.y - 1, idx.z);
        return (elem != null && elem.isExistBlock && elem.block.fireRidable);
    }

    /// <summary> 指定ノードの下に足場が設置されているか判定 </summary>
    private bool isExistFireRidableFloor(Node node)
    {
        // A null node has no floor.
        if (node == null)
        {
            return false;
        }

        return isExistFireRidableFloor(node.idx);
    }

    /// <summary> 火を通すブロックが設置されているか判定 </summary>
    private bool isExistFirePassableOverFloor(IntVector3 idx)
    {
        // Scans down from idx itself, and the first block met decides. Empty cells above a
        // firePassableOver block give true, and no block down to y = 0 gives false.
        for (; idx.y >= 0; --idx.y)
        {
            Map.MapElement elem = _map.getMapElement(idx);
            if (elem == null || !elem.isExistBlock)
            {
                continue;
            }

            return elem.block.firePassableOver;
        }

        return false;
    }
}
