/*
 * Keeps a fixed pool of Fire objects and turns queued explosion requests into fires on the map
 * grid. Callers queue requests with explosionRequest. Each update drains that queue, then updates
 * the active fires, then advances the batched effect renderer. Each explosion puts a fire at its
 * centre, spreads outward in each horizontal direction from MapDef.DIRS through emitXZ, which
 * breaks, climbs over or falls past blocks and stops at bombs, items or players that refuse fire,
 * and spreads downward through emitY. Per-direction results go into shared scratch arrays that are
 * handed to the registered listener. Setup order matters: initFireBuffer must come before
 * initEffect and create.
 */
using UnityEngine;

public class FireController
{
    /// <summary>
    /// Size of the fire pool. Every fire placed comes from these slots, and once all of them are
    /// taken putFire fails and the fire is not placed.
    /// </summary>
    private const int FIRE_MAX = 4500;
    public int fireCount
    {
        // Pool size, not the number of burning fires; activeFireCount gives that.
        get { return _fires == null ? 0 : _fires.Length; }
    }

    public bool isCreated
    {
        // True when no pool is allocated or when create has built every slot; callers poll this
        // while spreading create over several frames.
        get { return _fires == null || _fires.Length == _createdFireCount; }
    }

    public int activeFireCount
    {
        get { return _activeFireCount; }
    }


    private Map _map;
    private PlayerController _player;
    private InstantController _instant;
    private BatchRenderingEffectController _effCtrl;
    /// <summary>
    /// Fixed-length request queue, filled from slot 0 by explosionRequest and drained by
    /// updateExplosionRequests up to the first disabled slot.
    /// </summary>
    private ExplosionRequest[] _explosionRequests;
    /// <summary>
    /// Next free queue slot; reset to 0 after each drain and by resetExplosionRequests.
    /// </summary>
    private int _currentExplosionRequestIndex;
    private Fire[] _fires;
    private IExplosionListner _expListner;
    private int _createdFireCount;
    private int _activeFireCount;
    /// <summary>
    /// Round-robin cursor for putFire, so each search for a free fire starts where the last one
    /// stopped instead of at slot 0.
    /// </summary>
    private int _lastUseFireIndex;
    /// <summary>
    /// Scratch results, one array per direction in MapDef.DIRS plus a last one for the downward
    /// emitY pass; reused by every explosion.
    /// </summary>
    private ExplosionResult[][] _tmpExplosionResults;
    /// <summary>
    /// Single shared put descriptor. explosion fills in time, invoker and renbaku once, sets dir
    /// for each direction, and the emit methods change only idx before each putFire call.
    /// </summary>
    private Fire.PutInfo _tmpPutInfo = new Fire.PutInfo();
    #region Public
    /// <summary>
    /// Rebinds map, players and instants and re-inits any fires that already exist; it allocates
    /// nothing, so fires created later by initFireBuffer are not passed through fire.init here.
    /// </summary>
    public void init(Map map, PlayerController player, InstantController instant)
    {
        _map = map;
        _player = player;
        _instant = instant;
        if (_fires != null)
        {
            for (var i = 0; i < _fires.Length; i++)
            {
                var fire = _fires[i];
                if (fire == null)
                    continue;

                fire.init(_map, this);
            }
        }
        _activeFireCount = 0;
    }
    public void initFireBuffer()
    {
        _fires = new Fire[FIRE_MAX];
        for (var i = 0; i < _fires.Length; i++)
        {
            var fire = new Fire();
            _fires[i] = fire;
        }
        // Restarts incremental creation so create builds from slot 0 again.
        _createdFireCount = 0;

        // One array per horizontal direction plus one for the vertical pass.
        _tmpExplosionResults = new ExplosionResult[MapDef.DIRS.Length + 1][];

        // バッファ確保
        PlayerDefData playerDef = SingletonBase<DefineManager>.getInstance().playerDef;
        // Each direction can record at most maxFirePower results; emitXZ and emitY stop writing
        // once an array is full.
        int buffSize = playerDef.maxFirePower;
        int rumMax = playerDef.maxBombMax;
        // For example, a maxBombMax of 10 gives 8*10+32 = 112 queue slots; further requests in the
        // same frame are dropped.
        int reqMax = 8 * rumMax + 32;   // +32 はバッファ
        _explosionRequests = new ExplosionRequest[reqMax];

        for (int dirIdx = 0; dirIdx < _tmpExplosionResults.Length; dirIdx++)
        {
            _tmpExplosionResults[dirIdx] = new ExplosionResult[buffSize];
        }
    }
    /// <summary>
    /// Reads _fires.Length, so initFireBuffer must run first. Without a prefab carrying Effect,
    /// _effCtrl stays null and the effect-related methods do nothing.
    /// </summary>
    public void initEffect(GameObject effPrefab, Transform root, Camera[] cameras)
    {
        if (effPrefab == null)
            return;

        var effects = effPrefab.GetComponent<Effect>();
        if (effects == null)
            return;

        _effCtrl = new BatchRenderingEffectController();
        _effCtrl.init(effects, _fires.Length, cameras, root);
    }
    public void setFireRoot(Transform root)
    {
        if (_effCtrl == null)
            return;

        _effCtrl.setEffectRoot(root);
    }
    public void setCameras(Camera[] cameras)
    {
        if (_effCtrl == null)
            return;

        _effCtrl.setCameras(cameras);
    }
    /// <summary>
    /// timeLimit is an absolute realtimeSinceStartup value, not a duration. The check runs after
    /// each build, so every call builds at least one fire; call it again until isCreated is true.
    /// </summary>
    public void create(float timeLimit)
    {
        if (_fires == null)
            return;

        for (int i = _createdFireCount; i < _fires.Length; i++)
        {
            var fire = _fires[i];
            fire.create(_effCtrl);
            _createdFireCount++;

            if (Time.realtimeSinceStartup >= timeLimit)
                return;
        }
    }
    public void registerExplosionListner(IExplosionListner expListner)
    {
        _expListner = expListner;
    }
    public void destroy()
    {
        // Fires are destroyed first, then the shared effect controller they were created with.
        destroyFires();
        if (_effCtrl != null)
        {
            _effCtrl.destroy();
            _effCtrl = null;
        }
    }
    public void resetAll()
    {
        if (_fires != null)
        {
            for (var i = 0; i < _fires.Length; i++)
            {
                var fire = _fires[i];
                if (fire == null)
                    continue;

                fire.reset();
            }
        }
        if (_effCtrl != null)
        {
            _effCtrl.reset();
        }
        // Clears the request queue too, so requests queued before a reset never explode.
        resetExplosionRequests();
    }
    public void pause()
    {
        if (_fires == null)
            return;

        for (var i = 0; i < _fires.Length; i++)
        {
            var fire = _fires[i];
            if (fire == null)
                continue;

            fire.pause();
        }
    }
    public void resume()
    {
        if (_fires == null)
            return;

        for (var i = 0; i < _fires.Length; i++)
        {
            var fire = _fires[i];
            if (fire == null)
                continue;

            fire.resume();
        }
    }
    public void update()
    {
        // Requests are drained before fires update, so fires put by this frame's explosions are
        // updated in the same call.
        updateExplosionRequests();
        updateFires();
        if (_effCtrl != null)
        {
            _effCtrl.update(SingletonBase<TimeAdapter>.getInstance().deltaTime);
        }
    }
    public void explosionRequest(IntVector3 idx, int firepower, bool isPenetration, Fire.IInvoker invoker, RenbakuCounter renbaku = null)
    {
        // When the queue is full, or before initFireBuffer, the request is dropped without notice.
        if (_explosionRequests == null || !_explosionRequests.isValidIndex(_currentExplosionRequestIndex))
            return;

        // Writes the array slot in place; a struct copy would leave the queue unchanged.
        _explosionRequests[_currentExplosionRequestIndex].set(true, idx, firepower, isPenetration, invoker, renbaku);
        _currentExplosionRequestIndex++;
    }
    public Fire getFire(int fireIndex)
    {
        if (_fires == null || fireIndex < 0 || fireIndex >= _fires.Length)
            return null;

        return _fires[fireIndex];
    }
    #region Wonderful Functions
    /// <summary>
    /// 現場の状態で放射シミュレートする
    /// </summary>
    public int simulateEmitXZ(IntVector3 idx, MapDef.DIR dir, int firepower, bool isPenetration,
            int canClimbHeight, int canFallHeight, ExplosionResult[] result)
    {
        // Dry run with needPutFire false: blocks are hit in simulate mode, no fires are put and no
        // player protect direction is set, but result still receives the cells fire would reach.
        // Returns the number of entries written.
        return emitXZ(idx, dir, firepower, isPenetration, canClimbHeight, canFallHeight, false, result);
    }
    /// <summary>
    /// 炎通告を強制的に発火させる
    /// </summary>
    public void execFireArrivalNotice(ExplosionResult result, IntVector3 vec)
    {
        // Acts only on NOTICE_ONLY results that carry a real cell.
        if (result.result != ExplosionResult.RESULT.NOTICE_ONLY || result.idx == MapDef.INVALID_INDEX)
            return;

        var idx = result.idx;
        var dir = MapDef.getDir(vec);
        // A vector with no map direction (MAX) checks only the result cell; otherwise the cell and
        // the one above it, matching the height-2 checks in tryBreakBlock.
        var length = (dir == MapDef.DIR.MAX) ? 1 : 2;
        for (var i = 0; i < length; i++)
        {
            var element = _map.getMapElement(idx);
            if (element == null)
                return;

            if (element.isExistPlayer)
            {
                for (var playerIndex = 0; playerIndex < 8; playerIndex++)
                {
                    if (!element.playerBits.isUp(playerIndex))
                        continue;

                    var player = _player.getPlayer(playerIndex);
                    if (player == null)
                        continue;

                    var forwardDir = MapDef.getDir(player.fixForward);
                    var status = player.status;
                    // The first player in these cells who refuses fire from this direction records
                    // it as a protected attack, and the notice ends there.
                    if (!status.isAllowEntryFire(forwardDir, dir))
                    {
                        player.setProtectAttackDir(dir);
                        return;
                    }
                }
            }
            // Moves one cell up for the second check.
            idx.y++;
        }
    }
    #endregion Wonderful Functions
    /// <summary>
    /// Resets the counters and the round-robin cursor only; the fires themselves are reset through
    /// resetAll.
    /// </summary>
    public void setupBattle()
    {
        _activeFireCount = 0;
        _lastUseFireIndex = 0;

        resetExplosionRequests();
    }
    /// <summary>
    /// updateFires stops after this many active fires, so calls to this and onDeactivateFire must
    /// match each fire's isActive changes.
    /// </summary>
    public void onActivateFire()
    {
        _activeFireCount++;
    }
    public void onDeactivateFire()
    {
        _activeFireCount--;
    }

    #endregion Public

    #region Fire Operations
    private void destroyFires()
    {
        if (_fires == null)
            return;

        for (var i = 0; i < _fires.Length; i++)
        {
            _fires[i].destroy();
            // Clears every slot and then the array, after which fireCount is 0 and isCreated is
            // true.
            _fires[i] = null;
        }

        _fires = null;
    }
    private void updateFires()
    {
        if (_fires == null)
            return;

        // The limit is read before the loop, so counter changes made during fire.update do not
        // change how many fires this pass visits.
        var count = _activeFireCount;
        // Stops as soon as count active fires have been updated; for example, with a count of 3
        // the scan ends at the third active slot rather than the end of the pool.
        for (int i = 0, c = 0; i < _fires.Length && c < count; i++)
        {
            var fire = _fires[i];
            if (fire == null || !fire.isActive)
                continue;

            fire.update();
            c++;
        }
    }

    #endregion Fire Operations

    #region Explosion Request
    private void resetExplosionRequests()
    {
        _currentExplosionRequestIndex = 0;
        if (_explosionRequests == null)
            return;
        for (int i = 0; i < _explosionRequests.Length; i++)
        {
            _explosionRequests[i].reset();
        }
    }
    private void updateExplosionRequests()
    {
        if (_explosionRequests == null)
            return;

        for (int i = 0; i < _explosionRequests.Length; i++)
        {
            var req = _explosionRequests[i];
            // explosionRequest fills slots contiguously from 0, so the first disabled slot marks
            // the end of this frame's queue.
            if (!req.enable)
                break;

            explosion(req);

            // req is a copy of the struct slot, so the cleared copy must be written back to free
            // the slot.
            req.reset();
            _explosionRequests[i] = req;
        }
        _currentExplosionRequestIndex = 0;
    }
    private void explosion(ExplosionRequest explosionRequest)
    {
        // 爆弾がなくなって炎しか残ってないブロックが配置されると爆発チェックを通った後に爆破ブロックとして
        // 判定されてしまう為、発射地点(中心)の炎は先に置いておいて判定されないようにする
        _tmpPutInfo.time = 0.5f;
        // The centre fire has no direction; time stays 0.5 for every fire this explosion places.
        _tmpPutInfo.dir = IntVector3.ZERO;
        _tmpPutInfo.idx = explosionRequest.idx;
        _tmpPutInfo.invoker = explosionRequest.invoker;
        _tmpPutInfo.renbaku = explosionRequest.renbaku;
        putFire(_tmpPutInfo);

        // 4方向
        var bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
        var canBlastClimbHeight = bombDef.canBlastClimbHeight;
        var canBlastFallHeight = bombDef.canBlastFallHeight;
        // Results are only collected when a listener exists, so only then do the scratch arrays
        // need clearing.
        if (_expListner != null)
        {
            // 前回の結果を消しておく
            for (int i = 0; i < _tmpExplosionResults.Length; ++i)
            {
                ExplosionResult[] expRes = _tmpExplosionResults[i];
                for (int j = 0; j < expRes.Length; ++j)
                {
                    expRes[j].reset();
                }
            }
        }
        ExplosionResult[] tempExpRes = null;
        for (var i = 0; i < MapDef.DIRS.Length; i++)
        {
            // Each fire placed along this arm carries the arm's outward vector.
            _tmpPutInfo.dir = MapDef.getVector(MapDef.DIRS[i]);
            tempExpRes = (_expListner != null) ? _tmpExplosionResults[i] : null;
            // Arm i writes into scratch array i; without a listener, null is passed and nothing is
            // recorded.
            emitXZ(explosionRequest.idx, MapDef.DIRS[i], explosionRequest.firepower, explosionRequest.isPenetration, canBlastClimbHeight, canBlastFallHeight, true, tempExpRes);
        }

        // y+-2
        _tmpPutInfo.dir = -IntVector3.AXIS_Y;
        tempExpRes = (_expListner != null) ? _tmpExplosionResults[MapDef.DIRS.Length] : null;
        // Only downward spread is emitted; its results go into the last scratch array.
        emitY(explosionRequest.idx, -IntVector3.AXIS_Y, explosionRequest.firepower, explosionRequest.isPenetration, tempExpRes);

        // 演出リスナー
        if (_expListner != null)
        {
            _expListner.onExplosion(explosionRequest.idx, _tmpExplosionResults, explosionRequest.invoker);
        }
    }

    #endregion Explosion Request

    #region Fire Operations
    /// <summary>
    /// Makes at most one full pass starting at the cursor. The cursor moves on each skipped slot
    /// and stays on the slot that accepted the fire. Returns false when no fire is puttable or none
    /// accepts the info.
    /// </summary>
    private bool putFire(Fire.PutInfo emitInfo)
    {
        if (_fires == null)
            return false;
        for (var i = 0; i < _fires.Length; i++, _lastUseFireIndex = (_lastUseFireIndex + 1) % _fires.Length)
        {
            var fire = _fires[_lastUseFireIndex];
            if (!fire.isPuttable())
                continue;

            if (!fire.put(emitInfo))
                continue;

            return true;
        }

        return false;
    }
    /// <summary>
    /// Checks height cells from idx upward, calls onHitFire on each block found and keeps the
    /// strongest property through getHigherProperty; NONE when no block is hit.
    /// </summary>
    private Block.PROPERTY_FOR_FIRE tryHitBlock(IntVector3 idx, IntVector3 vec, int height, bool isSimulate)
    {
        var property = Block.PROPERTY_FOR_FIRE.NONE;
        for (var i = 0; i < height; i++, idx.y++)
        {
            var element = _map.getMapElement(idx);
            if (element == null || !element.isExistBlock)
                continue;

            var hit = element.block.onHitFire(idx, vec, isSimulate);
            property = Block.getHigherProperty(property, hit);
        }

        return property;
    }
    /// <summary>
    /// Missing cells count as not ridable.
    /// </summary>
    public bool isExistFireRidableBlock(int x, int y, int z)
    {
        var element = _map.getMapElement(x, y, z);
        if (element == null)
            return false;

        // Landing cells for climbing and falling must sit on a block with fireRidable set.
        return element.isExistBlock && element.block.fireRidable;
    }
    private bool isExistBlock(int x, int y, int z)
    {
        var element = _map.getMapElement(x, y, z);
        if (element == null)
            return false;
        return element.isExistBlock;
    }
    private bool isExistBlock(IntVector3 idx)
    {
        return isExistBlock(idx.x, idx.y, idx.z);
    }
    /// <summary>
    /// True if any of height cells, counted upward from y, holds a block.
    /// </summary>
    private bool isExistBlock(int x, int y, int z, int height)
    {
        for (var i = 0; i < height; i++, y++)
        {
            if (isExistBlock(x, y, z))
                return true;
        }
        return false;
    }
    private bool isExistBlock(IntVector3 idx, int height)
    {
        return isExistBlock(idx.x, idx.y, idx.z, height);
    }
    private bool isExistEntryFireBlock(int x, int y, int z, MapDef.DIR dir, int firePosY)
    {
        var element = _map.getMapElement(x, y, z);
        if (element == null)
            return false;

        // The block decides by fire direction and by the height of the cell the fire came from.
        return element.isExistBlock && element.block.enableEntryFire(dir, firePosY);
    }
    private bool isExistEntryFireBlock(IntVector3 idx, MapDef.DIR dir, int firePosY)
    {
        return isExistEntryFireBlock(idx.x, idx.y, idx.z, dir, firePosY);
    }
    private bool isExistBomb(IntVector3 idx, int height)
    {
        for (var i = 0; i < height; i++, idx.y++)
        {
            var element = _map.getMapElement(idx);
            if (element == null)
                continue;
            // Stops on the first cell holding a bomb, which ends the fire's spread.
            if (element.isExistBomb(false))
                return true;
        }

        return false;
    }
    private bool isGroundZero(IntVector3 idx, int height)
    {
        for (var i = 0; i < height; i++, idx.y++)
        {
            var element = _map.getMapElement(idx);
            if (element == null || !element.isGroundZero)
                continue;

            return true;
        }

        return false;
    }
    private bool isExistItem(IntVector3 idx, int height)
    {
        for (var i = 0; i < height; i++, idx.y++)
        {
            var element = _map.getMapElement(idx);
            if (element == null)
                continue;

            if (element.isExistItem)
                return true;
        }

        return false;
    }
    /// <summary>
    /// Scans down from idx to y 0 and answers with the firePassableOver flag of the first block
    /// found; no block below gives false.
    /// </summary>
    private bool isExistUnderFirePassableOverBlock(IntVector3 idx)
    {
        for (; idx.y >= 0; idx.y--)
        {
            var element = _map.getMapElement(idx);
            if (element == null || !element.isExistBlock)
                continue;

            return element.block.firePassableOver;
        }

        return false;
    }
    private bool isExistSpecialBlockNext(int x, int y, int z, MapDef.DIR dir)
    {
        var diff = IntVector3.ZERO;
        var element = _map.getMapElement(x, y, z);
        // The offset filled by isExistsNext is discarded; only the yes/no answer is used.
        return element != null && element.isExistBlock && element.block.isExistsNext(ref diff, dir);
    }
    private bool isExistSpecialBlockNext(IntVector3 idx, MapDef.DIR dir)
    {
        return isExistSpecialBlockNext(idx.x, idx.y, idx.z, dir);
    }
    /// <summary>
    /// Cells outside the map block the exit, empty cells allow it, and a block answers for itself
    /// by direction.
    /// </summary>
    private bool isEnableExit(int x, int y, int z, MapDef.DIR dir)
    {
        var element = _map.getMapElement(x, y, z);
        if (element == null)
            return false;

        if (!element.isExistBlock)
            return true;

        return element.block.enableExitUnit(dir);
    }
    /// <summary>
    /// When idx is empty and the cell below holds a block, that block may give a different Y for
    /// fire passing over it. Returns true only if the Y changed; otherwise impersonatedIdx equals
    /// idx.
    /// </summary>
    private bool getImpersonateFireIdx(IntVector3 idx, MapDef.DIR dir, out IntVector3 impersonatedIdx)
    {
        impersonatedIdx = idx;
        var element = _map.getMapElement(idx);
        if (element == null || element.isExistBlock)
            return false;
        var downIndex = idx;
        downIndex.y--;
        var downElement = _map.getMapElement(downIndex);
        if (downElement == null || !downElement.isExistBlock)
            return false;
        var downBlock = downElement.block;
        if (downBlock == null)
            return false;
        impersonatedIdx.y = downBlock.getImpersonatePassOverFireY(idx.x, idx.z, dir);
        return idx != impersonatedIdx;
    }
    /// <summary>
    /// Checks height cells upward from index. Keep-out areas or players that refuse fire from this
    /// direction stop the fire at once with NOTICE_ONLY. Otherwise the block is hit and a fire put
    /// only if every checked cell holds a burnable block; a height-2 check with an empty upper cell
    /// gives NONE, leaving the cell to the climb and fall logic in emitXZ.
    /// </summary>
    private Block.PROPERTY_FOR_FIRE tryBreakBlock(IntVector3 index, IntVector3 vec, int height, bool needPutFire,  out ExplosionResult.RESULT tryResult)
    {
        tryResult = ExplosionResult.RESULT.INVALID;
        var isBreak = true;
        var idx = index;
        MapDef.DIR dir = MapDef.getDir(vec);
        for (var i = 0; i < height; i++, idx.y++)
        {
            var element = _map.getMapElement(idx);
            if (element == null)
            {
                // A cell outside the map ends the checks without breaking anything.
                isBreak = false;
                break;
            }
            if (_instant != null && element.isExistAnyInstant())
            {
                Bit32 instantBits = element.instantBits;
                // Each set bit is an instant ID; only KeepOutArea instants can refuse entry.
                for (int instantID = 0; instantID < 32; ++instantID)
                {
                    if (!instantBits.isUp(instantID))
                        continue;
                    KeepOutArea keepOutArea = _instant.getInstant<KeepOutArea>(instantID);
                    if (keepOutArea == null)
                        continue;
                    if (keepOutArea.isAllowEntryFire(index, dir))
                        continue;
                    tryResult = ExplosionResult.RESULT.NOTICE_ONLY;
                    return Block.PROPERTY_FOR_FIRE.STOP;
                }
            }
            if (element.isExistPlayer)
            {
                for (int playerId = 0; playerId < 8; ++playerId)
                {
                    if (!element.playerBits.isUp(playerId))
                        continue;

                    Player player = _player.getPlayer(playerId);
                    if (player == null)
                        continue;

                    var playerDir = MapDef.getDir(player.fixForward);
                    var playerStatus = player.status;
                    if (playerStatus.isAllowEntryFire(playerDir, dir))
                        continue;

                    // In simulation, players are checked but not marked.
                    if (needPutFire)
                    {
                        player.setProtectAttackDir(dir);
                    }
                    tryResult = ExplosionResult.RESULT.NOTICE_ONLY;
                    return Block.PROPERTY_FOR_FIRE.STOP;
                }
            }

            if (!element.isExistBlock || !element.block.burnable)
            {
                isBreak = false;
            }
        }
        if (isBreak)
        {
            // needPutFire false means a simulation, so the block is hit in simulate mode.
            var hitResult = tryHitBlock(index, vec, height, !needPutFire);
            if (needPutFire)
            {
                // おかしいけど爆風上の除去処理を兼ねている（……）
                _tmpPutInfo.idx = index;
                // The fire goes at the base cell with the current arm direction; tryResult becomes
                // PUT_FIRE only if a pool slot accepted it.
                bool result = putFire(_tmpPutInfo);
                if (result)
                {
                    tryResult = ExplosionResult.RESULT.PUT_FIRE;
                }
            }

            return hitResult;
        }
        return Block.PROPERTY_FOR_FIRE.NONE;
    }
    /// <summary>
    /// Tries to lift the fire onto blocks at idx. With a special block beside the cell under
    /// prevIdx, it first rises through empty cells and the climb has no height limit. Otherwise,
    /// for example, with canClimbHeight 1, baseY 3 and blocks at 3 and 4, idx reaches 5, the
    /// difference of 2 exceeds 1 and it fails. The landing cell needs a ridable block below that
    /// accepts entry and two free cells.
    /// </summary>
    private bool tryClimb(IntVector3 prevIdx, IntVector3 idx, MapDef.DIR dir, int canClimbHeight, out IntVector3 climbedIdx)
    {
        var exsit = isExistSpecialBlockNext(prevIdx.x, prevIdx.y - 1, prevIdx.z, dir);
        climbedIdx = idx;
        var baseY = idx.y;
        if (exsit)
        {
            // 通過後にブロックのみなら登る前に戻る
            var element = _map.getMapElement(idx);
            // The search stops at the map edge, where getMapElement gives null.
            while (element != null && !element.isExistBlock)
            {
                idx.y++;
                element = _map.getMapElement(idx);
            }
        }
        while (isExistBlock(idx))
        {
            idx.y++;
            if (!exsit && idx.y - baseY > canClimbHeight)
                return false;
        }

        if (!isExistFireRidableBlock(idx.x, idx.y - 1, idx.z) ||
            !isExistEntryFireBlock(idx.x, idx.y - 1, idx.z, dir, prevIdx.y))
            return false;

        if (isExistBlock(idx, 2))
            return false;

        // Returns true also when no climb was needed (same Y); emitXZ treats that as flat and then
        // tries falling.
        climbedIdx.y = idx.y;
        return true;
    }
    /// <summary>
    /// Tries to drop the fire from idx onto the first block below. A negative canFallHeight or a
    /// special neighbouring block removes the fall limit. For example, with canFallHeight 2, tmpY 5
    /// and the first block at y 1, idx reaches 2, the drop of 3 exceeds 2 and it fails.
    /// </summary>
    private bool tryFall(IntVector3 prevIdx, IntVector3 idx, MapDef.DIR dir, int canFallHeight, out IntVector3 fallenIdx)
    {
        fallenIdx = idx;
        // 床下炎通過枠特殊処理
        if (SingletonBase<DefineManager>.getInstance().bombDef.firePassableOver &&
            !isExistBlock(idx, 2) &&
            isExistUnderFirePassableOverBlock(idx))
            return true;

        // The cell above the landing column must exist and be empty.
        var element = _map.getMapElement(idx + IntVector3.AXIS_Y);
        if (element == null || element.isExistBlock)
            return false;

        var exsit = isExistSpecialBlockNext(prevIdx.x, prevIdx.y - 1, prevIdx.z, dir);
        var tmpY = idx.y;
        while (!isExistBlock(idx.x, idx.y - 1, idx.z))
        {
            var belowIdx = idx;
            belowIdx.y--;
            // Reaching the bottom of the map without a block fails the fall.
            if (!_map.isValidIndex(belowIdx))
                return false;
            idx.y--;
            if (!exsit && canFallHeight >= 0 && (tmpY - idx.y) > canFallHeight)
                return false;
        }
        // The landing needs a ridable block below and two free cells; the entry check is skipped
        // when a special block is beside.
        if (!isExistFireRidableBlock(idx.x, idx.y - 1, idx.z) ||
            (!exsit && !isExistEntryFireBlock(idx.x, idx.y - 1, idx.z, dir, prevIdx.y)) ||
            isExistBlock(idx, 2))
            return false;
        fallenIdx.y = idx.y;
        return true;
    }
    /// <summary>
    /// Advances one cell per unit of firepower in dir, breaking, climbing or falling as needed. It
    /// writes NOTICE_ONLY and PUT_FIRE entries into result while there is room, and returns how
    /// many were written.
    /// </summary>
    private int emitXZ(IntVector3 idx, MapDef.DIR dir, int firepower, bool isPenetration,
                int canBlastClimbHeight, int canBlastFallHeight, bool needPutFire = true, ExplosionResult[] result = null)
    {
        int resultIndex = 0;
        var difference = MapDef.getVector(dir);
        for (var i = 0; i < firepower; i++)
        {
            var canClimbHeight = canBlastClimbHeight;

            var prevIdx = idx;
            var downIdx = prevIdx;
            downIdx.y--;
            // On failure the out value is prevIdx, so idx is unchanged. An impersonated start with
            // no special block beside the cell below disables climbing for this step.
            if (getImpersonateFireIdx(prevIdx, dir, out idx))
            {
                if (!isExistSpecialBlockNext(downIdx, dir))
                {
                    canClimbHeight = 0;
                }
            }

            // The cell stepped from, possibly at impersonated height, serves as prevIdx for climb
            // and fall.
            var border = idx;
            idx += difference;
            // Leaving the map ends the arm.
            if (!_map.isValidIndex(idx))
                return resultIndex;

            ExplosionResult.RESULT tryResult = ExplosionResult.RESULT.INVALID;
            // Fire occupies two cells vertically, so both are tested.
            var property = tryBreakBlock(idx, difference, 2, needPutFire, out tryResult);
            if (tryResult != ExplosionResult.RESULT.INVALID && result != null && resultIndex < result.Length)
            {
                result[resultIndex].result = tryResult;
                result[resultIndex].idx = idx;
                resultIndex++;
            }

            switch (property)
            {
            // Force-passing blocks let the fire continue with no placement here beyond what
            // tryBreakBlock did.
            case Block.PROPERTY_FOR_FIRE.FORCE_PASSING:
                break;
            case Block.PROPERTY_FOR_FIRE.CAN_PASSING:
                {
                    if (!isPenetration)
                        return resultIndex;
                    break;
                }
            case Block.PROPERTY_FOR_FIRE.STOP:
                return resultIndex;
            default:
                var climbIdx = IntVector3.ZERO;
                // Falling is tried when climbing fails or when the climb left the height
                // unchanged; if falling also fails, the arm ends.
                if (!tryClimb(border, idx, dir, canClimbHeight, out climbIdx) || idx.y == climbIdx.y)
                {
                    if (!tryFall(border, idx, dir, canBlastFallHeight, out climbIdx))
                        return resultIndex;
                }
                if (idx.y == climbIdx.y)
                {
                    // Checked before placing, so a cell with a bomb or item still gets its fire
                    // before the arm stops.
                    var ended = isEndEmitFire(idx, 2, isPenetration);
                    _tmpPutInfo.idx = idx;
                    var isPut = true;
                    if (needPutFire)
                    {
                        isPut = putFire(_tmpPutInfo);
                    }
                    if (isPut && result != null && resultIndex < result.Length)
                    {
                        result[resultIndex].result = ExplosionResult.RESULT.PUT_FIRE;
                        result[resultIndex].idx = _tmpPutInfo.idx;
                        resultIndex++;
                    }
                    else
                    {
                        // 詰まり！
                    }
                    if (ended)
                        return resultIndex;
                }
                else
                {
                    // 高さ2(3, 4, ...)差のベクトル
                    var difY2 = (idx.y - climbIdx.y);
                    // A fire is placed every 2 cells from climbIdx toward idx. For a fall from 5
                    // to 2: difY2 3, count 3, addY 2, j is 0 and 2, so fires go at y 2 and 4. For
                    // a climb from 2 to 5, addY is -2, so fires go at 5 and 3.
                    var count = Mathf.Abs(difY2);
                    var addY = (difY2 / count) * 2;
                    var putOffsetIndex = climbIdx;
                    var ended = false;
                    for (var j = 0; j < count; j += 2)
                    {
                        // The end test looks at the original height idx on every pass, not at the
                        // placement cell.
                        ended |= isEndEmitFire(idx, 2, isPenetration);
                        _tmpPutInfo.idx = putOffsetIndex;
                        var isPut = true;
                        if (needPutFire)
                        {
                            isPut = putFire(_tmpPutInfo);
                        }
                        if (isPut && result != null && resultIndex < result.Length)
                        {
                            result[resultIndex].result = ExplosionResult.RESULT.PUT_FIRE;
                            result[resultIndex].idx = _tmpPutInfo.idx;
                            resultIndex++;
                        }
                        else
                        {
                            // 詰まり！
                        }
                        putOffsetIndex.y += addY;
                    }
                    if (ended)
                        return resultIndex;
                    // Later steps continue from the landing height.
                    idx = climbIdx;
                }

                // The block under the current cell must let the fire leave in dir.
                if (!isEnableExit(idx.x, idx.y - 1, idx.z, dir))
                    return resultIndex;

                break;
            }
        }
        return resultIndex;
    }
    /// <summary>
    /// Moves two cells per unit of firepower, so up to 2*firepower cells, testing one cell each
    /// time. It always places fires and records only PUT_FIRE entries, and any block that does not
    /// break ends it.
    /// </summary>
    private void emitY(IntVector3 idx, IntVector3 dir, int firepower, bool isPenetration, ExplosionResult[] result = null)
    {
        var result_index = 0;
        for (var i = 0; i < firepower; i++)
        {
            for (var j = 0; j < 2; j++)
            {
                idx += dir;
                if (!_map.isValidIndex(idx))
                    return;

                ExplosionResult.RESULT tryResult = ExplosionResult.RESULT.INVALID;
                var property = tryBreakBlock(idx, dir, 1, true, out tryResult);
                switch (property)
                {
                case Block.PROPERTY_FOR_FIRE.FORCE_PASSING:
                    break;
                case Block.PROPERTY_FOR_FIRE.CAN_PASSING:
                    {
                        if (!isPenetration)
                            return;
                        break;
                    }
                case Block.PROPERTY_FOR_FIRE.STOP:
                    return;
                default:
                    if (isExistBlock(idx))
                        return;

                    var ended = isEndEmitFire(idx, 1, isPenetration);
                    _tmpPutInfo.idx = idx;
                    var isPut = putFire(_tmpPutInfo);
                    if (isPut && result != null && result_index < result.Length)
                    {
                        result[result_index].result = ExplosionResult.RESULT.PUT_FIRE;
                        result[result_index].idx = _tmpPutInfo.idx;
                        result_index++;
                    }
                    else
                    {
                        // 詰まり！
                    }
                    if (ended)
                        return;
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Bombs and ground-zero cells always end the spread; items end it only without penetration.
    /// </summary>
    private bool isEndEmitFire(IntVector3 idx, int height, bool isPenetration)
    {
        if (isExistBomb(idx, height) || isGroundZero(idx, height))
            return true;
        return !isPenetration && isExistItem(idx, height);
    }

    #endregion Fire Operations

    #region Interfaces & Sub Classes
    public struct ExplosionResult
    {
        public enum RESULT
        {
            INVALID = 0,
            /// <summary>
            /// NONE and INVALID share value 0, so either name tests the same state.
            /// </summary>
            NONE = INVALID,
            NOTICE_ONLY = 1,
            PUT_FIRE = 2
        }

        public RESULT result;
        public IntVector3 idx;

        public void reset()
        {
            result = RESULT.INVALID;
            // Marks the slot unused; execFireArrivalNotice ignores entries with INVALID_INDEX.
            idx = MapDef.INVALID_INDEX;
        }
    }

    private struct ExplosionRequest
    {
        /// <summary>
        /// Marks a queued slot; the drain loop stops at the first slot without it.
        /// </summary>
        public bool enable;
        public IntVector3 idx;
        public int firepower;
        public bool isPenetration;
        public Fire.IInvoker invoker;
        public RenbakuCounter renbaku;
        public void reset()
        {
            set(false, MapDef.INVALID_INDEX, 0, false, null, null);
        }
        public void set(bool enable, IntVector3 idx, int firepower, bool isPenetration, Fire.IInvoker invoker, RenbakuCounter renbaku)
        {
            this.enable = enable;
            this.idx = idx;
            this.firepower = firepower;
            this.isPenetration = isPenetration;
            this.invoker = invoker;
            this.renbaku = renbaku;
        }
    }
    public interface IExplosionListner
    {
        /// <summary>
        /// The arrays passed are the controller's scratch buffers and are cleared by the next
        /// explosion, so entries needed later must be copied.
        /// </summary>
        void onExplosion(IntVector3 center, ExplosionResult[][] explosionResults, Fire.IInvoker invoker);
    }

    #endregion Interfaces & Sub Classes
}
