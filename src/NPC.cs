/*
 * Drives one computer-controlled participant. init stores the world objects, and create builds one
 * AI per controllable object from Info plus the per-direction and current-cell map summaries. The
 * onStart and onEnd event methods pick which AI is current. Each update runs that AI's preUpdate,
 * update and postUpdate in order; for the player AI, preUpdate rebuilds the map summaries, update
 * scores every desire against them and switches the state machine to the winner's state, and
 * command hands the result to the player. The action methods such as move and putBomb only write
 * into the pending command that command later sends.
 */
using UnityEngine;


public class NPC
{
    /// <summary>
    /// -1 marks an NPC whose init has not run yet; the index is the slot this NPC uses for per-NPC
    /// flags and values stored on influence map nodes.
    /// </summary>
    private const int INVALID_INDEX = -1;
    /// <summary>
    /// 爆弾設置復帰時間
    /// </summary>
    private const float PUTABLE_BOMB_INTERVAL = 0.5f;


    /// <summary>
    /// 影響マップ
    /// </summary>
    private InfluenceMap _influenceMap = null;
    /// <summary>
    /// 地形
    /// </summary>
    private Map _map = null;
    /// <summary>
    /// プレイヤーコントローラ
    /// </summary>
    private PlayerController _playerCtrl = null;
    /// <summary>
    /// プレイヤー
    /// </summary>
    private Player _player = null;
    /// <summary>
    /// リベンジ機雷
    /// </summary>
    private RevengeCart _revengeCart = null;
    /// <summary>
    /// プレイヤーリスポーン
    /// </summary>
    private PlayerRespawn _playerRespawn = null;

    /// <summary>
    /// 自分のプレイヤー操作に使用するAI
    /// </summary>
    private AbstractAI _curAi = null;

    /// <summary>
    /// プレイヤー用
    /// </summary>
    private PlayerAI _playerAi = null;
    /// <summary>
    /// リベンジ機雷用
    /// </summary>
    private RevengeCartAI _revengeCartAi = null;
    /// <summary>
    /// プレイヤーリスポーン用
    /// </summary>
    private PlayerRespawnAI _playerRespawnAi = null;


    /// <summary>
    /// Summary of the player's own cell, built by MapInfoCurrent from the around summaries, so it
    /// must be refreshed after them every frame.
    /// </summary>
    private AbstractMapInfo _curMapInfo = null;
    /// <summary>
    /// One MapInfoAround per entry of MapDef.DIRS; updateMapInfos pairs slot i with
    /// _dirTable.dirs[i], so a slot is not tied to one fixed direction across frames.
    /// </summary>
    private AbstractMapInfo[] _aroundMapInfos = null;
    /// <summary>
    /// Holds the same objects as _aroundMapInfos, re-indexed every update by the numeric value of
    /// each direction so getAroundMapInfoByDir can find one by direction.
    /// </summary>
    private AbstractMapInfo[] _aroundMapInfosByDir = null;

    /// <summary>
    /// メモリ
    /// </summary>
    private NPCMemory _memory = null;


    /// <summary>
    /// Last cell at which the player was seen near the centre; onCenter fires only when the player
    /// settles at the centre of a different cell.
    /// </summary>
    private IntVector3 _prevIdx = IntVector3.ZERO;

    /// <summary>
    /// 管理用インデックス
    /// </summary>
    private int _index = INVALID_INDEX;

    /// <summary>
    /// 方向テーブル
    /// </summary>
    private NPCDef.DirTable _dirTable = new NPCDef.DirTable();

    /// <summary>
    /// どのプレイヤーを護るか
    /// </summary>
    private Bit32 _teamMemberPlayerBits = new Bit32();

    /// <summary>
    /// Seconds since the current AI last produced a command; AbstractAI.update clears it when a
    /// command exists or the state changes, and drops the current desire's value once it passes one
    /// second.
    /// </summary>
    private float _noActTime = 0f;

    /// <summary>
    /// アイテム情報
    /// </summary>
    private ItemInfo[] _itemInfos = new ItemInfo[(int)ITEM_TYPE.MAX];

    /// <summary>
    /// 爆弾設置復帰タイマー
    /// </summary>
    private float _putableBombTimer = 0f;


    public PlayerController playerCtrl
    {
        get { return _playerCtrl; }
    }

    public Player player
    {
        get { return _player; }
    }

    public RevengeCart revengeCart
    {
        get { return _revengeCart; }
    }

    public PlayerRespawn playerRespawn
    {
        get { return _playerRespawn; }
    }

    public Map map
    {
        get { return _map; }
    }

    public InfluenceMap influenceMap
    {
        get { return _influenceMap; }
    }

    public int index
    {
        get { return _index; }
    }

    public NPCDef.DirTable dirTable
    {
        get { return _dirTable; }
    }

    public AbstractMapInfo[] aroundMapInfos
    {
        get { return _aroundMapInfos; }
    }

    public AbstractMapInfo curMapInfo
    {
        get { return _curMapInfo; }
    }

    public NPCMemory memory
    {
        get { return _memory; }
    }

    public AbstractAI ai
    {
        get { return _curAi; }
    }

    public Bit32 teamMemberPlayerBits
    {
        get { return _teamMemberPlayerBits; }
    }

    private IntVector3 prevIdx
    {
        get { return _prevIdx; }
        set { _prevIdx = value; }
    }

    /// <summary>
    /// Only stores references and must run before create, because create reads _player,
    /// _revengeCart and _playerRespawn to decide which AIs to build, and createMapInfos reads the
    /// player's index.
    /// </summary>
    public void init(
        int index,
        InfluenceMap influenceMap,
        Map map,
        PlayerController playerCtrl,
        Player player,
        RevengeCart revengeCart,
        PlayerRespawn playerRespawn)
    {
        _index = index;

        _influenceMap = influenceMap;
        _map = map;
        _playerCtrl = playerCtrl;
        _player = player;
        _revengeCart = revengeCart;
        _playerRespawn = playerRespawn;
    }

    /// <summary>
    /// Builds an AI only for objects given to init; a null AI turns the matching action methods
    /// into no-ops that return false. The player AI's search range sizes every map summary; without
    /// a player AI the default of 10 is used.
    /// </summary>
    public void create(Info info)
    {
        _memory = new NPCMemory();
        _memory.init();

        int searchRange = MapInfoAround.DEFAULT_SEARCH_RANGE;

        // プレイヤーAIの作成
        {
            NPCAIData playerAiData = info.playerAiData;
            // The player AI needs both a player and its data, while the cart and respawn AIs below
            // depend only on their object existing; createAi itself returns null for null data.
            if (_player != null && playerAiData != null)
            {
                _playerAi = createAi<PlayerAI>(playerAiData);

                searchRange = playerAiData.getParam().searchRange;
            }
        }

        // リベンジ機雷AIの作成
        {
            if (_revengeCart != null)
            {
                _revengeCartAi = createAi<RevengeCartAI>(info.revengeCartAiData);
            }
        }

        // プレイヤーリスポーンAIの作成
        {
            if (_playerRespawn != null)
            {
                _playerRespawnAi = createAi<PlayerRespawnAI>(info.playerRespawnAiData);
            }
        }

        _teamMemberPlayerBits = info.teamMemberPlayerBits;

        // Runs after the AIs so the search range chosen above is known.
        createMapInfos(searchRange, _teamMemberPlayerBits, info.calcEmptyCountAvg);
    }

    /// <summary>
    /// Resets every built AI and the memory and clears the current AI, so update does nothing until
    /// an onStart event selects one again.
    /// </summary>
    public void reset()
    {
        if (_playerAi != null)
        {
            _playerAi.reset();
        }

        if (_revengeCartAi != null)
        {
            _revengeCartAi.reset();
        }

        if (_playerRespawnAi != null)
        {
            _playerRespawnAi.reset();
        }

        _curAi = null;

        if (_memory != null)
        {
            _memory.reset();
        }
    }

    /// <summary>
    /// Releases the influence map, map and player references held by this NPC.
    /// </summary>
    public void destroy()
    {
        _influenceMap = null;
        _map = null;
        _player = null;
    }

    /// <summary>
    /// Seeds each upgrade entry with its starting value and cap, so isWantAcquireItem knows from
    /// the first frame which items are useless. Boolean abilities become 0 or 1: a player that
    /// starts able to kick, with kicking allowed, has KICK at 1 of 1 and no longer wants kick
    /// items.
    /// </summary>
    public void setItemInfos(Player.ParamInit initialParam, Player.ParamLimit limitParam)
    {
        _itemInfos[(int)ITEM_TYPE.FIRE_POWER    ].init(initialParam.param.firepower, limitParam.param.firepower);
        _itemInfos[(int)ITEM_TYPE.BOMB_COUNT    ].init(initialParam.param.bombMax, limitParam.param.bombMax);
        _itemInfos[(int)ITEM_TYPE.SPEED         ].init(initialParam.param.speedLv, limitParam.param.speedLv);
        _itemInfos[(int)ITEM_TYPE.KICK          ].init(initialParam.param.kickable, limitParam.param.kickable);
        _itemInfos[(int)ITEM_TYPE.PUNCH         ].init(initialParam.param.punchable, limitParam.param.punchable);
        _itemInfos[(int)ITEM_TYPE.THROW         ].init(initialParam.param.liftable, limitParam.param.liftable);
        _itemInfos[(int)ITEM_TYPE.FULL_FIRE     ].init(initialParam.param.fullFire, limitParam.param.fullFire);
        // Bomb types are exclusive: an entry counts as owned only when the starting bomb type
        // matches, and its cap is whether that type is set in the allowed bomb types.
        _itemInfos[(int)ITEM_TYPE.BOMB_TYPE_PENETRATION].init(initialParam.bombType == Bomb.TYPE.PENETRATION, limitParam.allowBombTypes.isUp((int)Bomb.TYPE.PENETRATION));
        _itemInfos[(int)ITEM_TYPE.BOMB_TYPE_ELASTICITY].init(initialParam.bombType == Bomb.TYPE.ELASTICITY, limitParam.allowBombTypes.isUp((int)Bomb.TYPE.ELASTICITY));
        // Collectables start at 0 of a cap of 1, and no method in this class changes this entry
        // afterwards, so they stay wanted.
        _itemInfos[(int)ITEM_TYPE.COLLECTABLE   ].init(0, 1);
    }

    /// <summary>
    /// Nothing runs while no AI is current, such as after death; the bomb cooldown also pauses then
    /// because it only counts down here.
    /// </summary>
    public void update()
    {
        if (_curAi == null)
        {
            return;
        }

        _curAi.preUpdate(this);

        _curAi.update(this);

        _curAi.postUpdate(this);

        // Counts the cooldown set by putBomb down by the frame time; it may end below zero, which
        // putBomb treats the same as zero.
        if (0 < _putableBombTimer)
        {
            _putableBombTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        }
    }

    /// <summary>
    /// Writes a relative move into the player AI's pending command and faces the same way.
    /// Horizontal axes are clamped to -1..1 and vertical motion is dropped, so (3, 2, -0.5) becomes
    /// (1, 0, -0.5). A later call in the same frame overwrites an earlier one.
    /// </summary>
    public void move(Vector3 dir)
    {
        if (_playerAi == null)
        {
            return;
        }

        dir.x = Mathf.Clamp(dir.x, -1.0f, 1.0f);
        dir.y = 0.0f;
        dir.z = Mathf.Clamp(dir.z, -1.0f, 1.0f);

        _playerAi.tmpCmd.movCmd = Player.MOV_CMD.DIFF;
        _playerAi.tmpCmd.movDiff = dir;
        _playerAi.tmpCmd.isMovDelay = false;

        _playerAi.tmpCmd.dirCmd = Player.DIR_CMD.SET;
        _playerAi.tmpCmd.dir = dir;
    }

    /// <summary>
    /// Refuses while the 0.5-second cooldown runs, while tmpCmd already reports a command, while
    /// the status effect blocks the normal skill, or when every allowed bomb is out, for example
    /// bombCount 3 of bombMax 3. The map checks below then require a ridable block underfoot and no
    /// bomb in the player's cell.
    /// </summary>
    public bool putBomb()
    {
        if (_putableBombTimer > 0.0f || _playerAi == null || _playerAi.tmpCmd.isExists() || _map == null || !_player.status.statusEffect.isUsableNormalSkill() || _player.status.bombCount >= _player.status.bombMax)
        {
            return false;
        }

        // プレイヤーが乗っているブロックのインデックス
        IntVector3 idx = player.idx;

        // 足元にブロックがあることをチェック
        Map.MapElement under = _map.getMapElement(idx - IntVector3.AXIS_Y);
        // A missing element, an empty cell below, or a block objects cannot ride on all reject
        // placement.
        if (under == null || !under.isExistBlock || !under.block.objRidable)
        {
            return false;
        }

        // ブロックに爆弾がないかチェック
        Map.MapElement posi = _map.getMapElement(idx);
        if (posi == null || posi.isExistBomb(true))
        {
            return false;
        }

        _playerAi.tmpCmd.actCmd = Player.ACT_CMD.PUT_BOMB;
        _playerAi.tmpCmd.isActDelay = false;

        // Starts the cooldown so calls in the next half second fail even after this command has
        // been consumed.
        _putableBombTimer = PUTABLE_BOMB_INTERVAL;

        return true;
    }

    /// <summary>
    /// Succeeds only when the player can lift and the player's own cell holds a bomb according to
    /// MapDef.BIT_BOMB_ONLY.
    /// </summary>
    public bool liftBomb()
    {
        if (_playerAi == null || _playerAi.tmpCmd.isExists() || !_player.status.liftable || !MapDef.isExistsObj(_map.getMapElement(_player.idx), MapDef.BIT_BOMB_ONLY))
        {
            return false;
        }

        _playerAi.tmpCmd.actCmd = Player.ACT_CMD.PUT_BOMB;
        _playerAi.tmpCmd.isActDelay = false;

        return true;
    }

    /// <summary>
    /// Only valid while the player is already holding a bomb; unlike putBomb it leaves isActDelay
    /// unchanged.
    /// </summary>
    public bool throwBomb()
    {
        if (_playerAi == null || _playerAi.tmpCmd.isExists() || !_player.isLift)
        {
            return false;
        }

        _playerAi.tmpCmd.actCmd = Player.ACT_CMD.THROW_BOMB;

        return true;
    }

    /// <summary>
    /// Needs only the punch ability; whether a bomb is in reach is not checked here.
    /// </summary>
    public bool punchBomb()
    {
        if (_playerAi == null || _playerAi.tmpCmd.isExists() || !_player.status.punchable)
        {
            return false;
        }

        _playerAi.tmpCmd.actCmd = Player.ACT_CMD.PUNCH_BOMB;

        return true;
    }

    public bool beginSkill()
    {
        if (_playerAi == null || _playerAi.tmpCmd.isExists() || !_player.status.haveSpecialSkill || !_player.status.statusEffect.isUsableSpecialSkill())
        {
            return false;
        }

        _playerAi.tmpCmd.actCmd = Player.ACT_CMD.SKILL_BEGIN;
        _playerAi.tmpCmd.isActDelay = false;

        return true;
    }

    /// <summary>
    /// Checks only that a special skill exists, not the status effect, so ending stays possible
    /// while beginning is blocked.
    /// </summary>
    public bool endSkill()
    {
        if (_playerAi == null || _playerAi.tmpCmd.isExists() || !player.status.haveSpecialSkill)
        {
            return false;
        }

        _playerAi.tmpCmd.actCmd = Player.ACT_CMD.SKILL_END;
        _playerAi.tmpCmd.isActDelay = false;

        return true;
    }

    /// <summary>
    /// Unlike move, the vector is passed on without clamping or zeroing its height.
    /// </summary>
    public void moveRevengeCart(Vector3 vec)
    {
        if (_revengeCartAi == null)
        {
            return;
        }

        _revengeCartAi.tmpCmd.movCmd = RevengeCart.MOV_CMD.DIFF;
        _revengeCartAi.tmpCmd.movDiff = vec;
    }

    /// <summary>
    /// Fails until the cart reports that it has reloaded.
    /// </summary>
    public bool throwBombRevengeCart()
    {
        if (_revengeCartAi == null || _revengeCart == null || !_revengeCart.isReloaded)
        {
            return false;
        }

        _revengeCartAi.tmpCmd.actCmd = RevengeCart.ACT_CMD.THROW_BOMB;

        return true;
    }

    /// <summary>
    /// Start handlers replace the current AI unconditionally, while each end handler clears it only
    /// if its own AI is still current, so a late end event cannot cancel a mode that started after
    /// it.
    /// </summary>
    public void onStartPlayer()
    {
        _curAi = _playerAi;
    }

    /// <summary>
    /// Only whether the item was positive reaches the desires.
    /// </summary>
    public void onGetItem(ItemTypedef.TYPE itemType, bool isPosi)
    {
        recieveMessage(isPosi ? NPCDef.MESSAGE_TYPE.ON_ITEM_GET_POSITIVE : NPCDef.MESSAGE_TYPE.ON_ITEM_GET_NEGATIVE);
    }

    public void onPutBomb()
    {
        recieveMessage(NPCDef.MESSAGE_TYPE.ON_BOMB_PUT);
    }

    public void onKickBomb()
    {
        recieveMessage(NPCDef.MESSAGE_TYPE.ON_BOMB_KICK);
    }

    public void onPunchBomb()
    {
        recieveMessage(NPCDef.MESSAGE_TYPE.ON_BOMB_PUNCH);
    }

    public void onLiftBomb()
    {
        recieveMessage(NPCDef.MESSAGE_TYPE.ON_BOMB_LIFT);
    }

    public void onThrowBomb()
    {
        recieveMessage(NPCDef.MESSAGE_TYPE.ON_BOMB_THROW);
    }

    public void onPutSpecialBomb()
    {
        recieveMessage(NPCDef.MESSAGE_TYPE.ON_BOMB_PUT_SPECIAL);
    }

    /// <summary>
    /// Clears only the player AI, so a death reported after the cart took over leaves the cart AI
    /// running.
    /// </summary>
    public void onDeadPlayer()
    {
        if (_curAi != _playerAi)
        {
            return;
        }

        _curAi = null;
    }

    public void onChangePlayerSpeedLv(int speedLv)
    {
    }

    public void onChangePlayerFirepower(int firepower)
    {
        onChangePlayerParam(ITEM_TYPE.FIRE_POWER, firepower);
    }

    public void onChangePlayerBombMax(int bombMax)
    {
        onChangePlayerParam(ITEM_TYPE.BOMB_COUNT, bombMax);
    }

    public void onChangePlayerKickable(bool kickable)
    {
        onChangePlayerParam(ITEM_TYPE.KICK, kickable);
    }

    public void onChangePlayerPunchable(bool punchable)
    {
        onChangePlayerParam(ITEM_TYPE.PUNCH, punchable);
    }

    public void onChangePlayerLiftable(bool liftable)
    {
        onChangePlayerParam(ITEM_TYPE.THROW, liftable);
    }

    public void onChangePlayerFullFire(bool fullFire)
    {
        onChangePlayerParam(ITEM_TYPE.FULL_FIRE, fullFire);
    }

    /// <summary>
    /// Updates both bomb-type entries, so switching from penetration to elasticity sets the first
    /// to 0 and the second to 1.
    /// </summary>
    public void onChangePlayerBombType(Bomb.TYPE bombType)
    {
        onChangePlayerParam(ITEM_TYPE.BOMB_TYPE_PENETRATION, bombType == Bomb.TYPE.PENETRATION);
        onChangePlayerParam(ITEM_TYPE.BOMB_TYPE_ELASTICITY, bombType == Bomb.TYPE.ELASTICITY);
    }

    public void onStartRevengeCart()
    {
        _curAi = _revengeCartAi;
    }

    public void onEndRevengeCart()
    {
        if (_curAi != _revengeCartAi)
        {
            return;
        }

        _curAi = null;
    }

    public void onStartPlayerRespawn()
    {
        _curAi = _playerRespawnAi;
    }

    public void onEndPlayerRespawn()
    {
        if (_curAi != _playerRespawnAi)
        {
            return;
        }

        _curAi = null;
    }

    /// <summary>
    /// Returns null before create has built the arrays and for any direction whose numeric value
    /// falls outside them.
    /// </summary>
    public AbstractMapInfo getAroundMapInfoByDir(MapDef.DIR dir)
    {
        int index = (int)dir;
        if (_aroundMapInfosByDir == null || !_aroundMapInfosByDir.isValidIndex(index))
        {
            return null;
        }

        return _aroundMapInfosByDir[index];
    }

    /// <summary>
    /// Maps the item type to an upgrade entry and reports whether it is still below its cap. Types
    /// mapped to INVALID, such as the rows marked SHROOM_APP or BOMB_TYPE_RANDOM in the table, give
    /// -1, fail the index check and return false.
    /// </summary>
    public bool isWantAcquireItem(ItemTypedef.TYPE itemType)
    {
        int index = (int)convertItemType(itemType);
        if (_itemInfos == null || !_itemInfos.isValidIndex(index))
        {
            return false;
        }

        ItemInfo itemInfo = _itemInfos[index];
        return !itemInfo.hasReachedLimit;
    }


    /// <summary>
    /// Returns null unless the data yields at least one desire and at least one state, both created
    /// with this NPC. The state machine gets its states before the AI receives it, and
    /// concentration and prudence come from the same data's parameters.
    /// </summary>
    private T createAi<T>(NPCAIData npcAiData) where T : AbstractAI, new()
    {
        if (npcAiData == null)
        {
            return null;
        }

        NPCDesire[] desires = npcAiData.createDesires(this);
        if (desires == null || desires.Length <= 0)
        {
            return null;
        }

        IFsmState[] states = npcAiData.createStates(this);
        if (states == null || states.Length <= 0)
        {
            return null;
        }

        FsmSystem fsm = new FsmSystem();
        fsm.init(states);

        T ai = new T();
        ai.init(fsm, desires, npcAiData.getParam());

        return ai;
    }

    /// <summary>
    /// Indexed by the numeric value of ItemTypedef.TYPE, so its order must follow that enum;
    /// several item types can share one upgrade entry, as the paired FIRE_POWER, BOMB_COUNT and
    /// SPEED rows show.
    /// </summary>
    private static readonly ITEM_TYPE[] ITEM_TYPE_TABLE = new ITEM_TYPE[]
    {
        ITEM_TYPE.INVALID       ,
        ITEM_TYPE.FIRE_POWER    ,
        ITEM_TYPE.FIRE_POWER    ,
        ITEM_TYPE.FULL_FIRE     ,
        ITEM_TYPE.BOMB_COUNT    ,
        ITEM_TYPE.BOMB_COUNT    ,
        ITEM_TYPE.SPEED         ,
        ITEM_TYPE.SPEED         ,
        ITEM_TYPE.PUNCH         ,
        ITEM_TYPE.THROW         ,
        ITEM_TYPE.KICK          ,
        ITEM_TYPE.INVALID       , // SHROOM_APP
        ITEM_TYPE.BOMB_TYPE_PENETRATION,
        ITEM_TYPE.INVALID       , // BOMB_TYPE_RANDOM
        ITEM_TYPE.BOMB_TYPE_ELASTICITY ,
        ITEM_TYPE.COLLECTABLE   , // GATE_KEY
        ITEM_TYPE.COLLECTABLE   , // FIRE_MOON
    };

    /// <summary>
    /// Values outside the table become INVALID instead of throwing.
    /// </summary>
    private static ITEM_TYPE convertItemType(ItemTypedef.TYPE itemType)
    {
        int index = (int)itemType;
        return ITEM_TYPE_TABLE.isValidIndex(index) ? ITEM_TYPE_TABLE[index] : ITEM_TYPE.INVALID;
    }

    /// <summary>
    /// Raised by PlayerAI.preUpdate when the player settles near the centre of a new cell.
    /// </summary>
    private void onCenter()
    {
        recieveMessage(NPCDef.MESSAGE_TYPE.ON_CENTER);
    }

    /// <summary>
    /// Delivers the message to every non-null desire of whichever AI is current, so events during a
    /// respawn reach the respawn AI's desires, and nothing is delivered while no AI is current.
    /// </summary>
    private void recieveMessage(NPCDef.MESSAGE_TYPE messageType)
    {
        if (_curAi == null || _curAi.desires == null)
        {
            return;
        }

        foreach (NPCDesire desire in _curAi.desires)
        {
            if (desire == null)
            {
                continue;
            }

            // NOTE: 超雑。とりあえず全desireに当てている
            desire.recieveMessage(this, messageType);
        }
    }

    /// <summary>
    /// Makes one around summary per direction in MapDef.DIRS and one for the player's cell, each
    /// told the owner's player index so it excludes that player when searching for others. The
    /// by-direction array starts as a plain copy and gets its real order in updateMapInfos.
    /// </summary>
    private void createMapInfos(int searchRange, Bit32 teamMemberPlayerBits, bool calcEmptyCountAvg)
    {
        int dirCount = MapDef.DIRS.Length;

        _aroundMapInfos = new AbstractMapInfo[dirCount];
        for (int i = 0; i < dirCount; ++i)
        {
            _aroundMapInfos[i] = new MapInfoAround(searchRange);
            _aroundMapInfos[i].init(_player.playerIndex, teamMemberPlayerBits);
        }

        _aroundMapInfosByDir = new AbstractMapInfo[dirCount];
        for (int i = 0; i < dirCount; ++i)
        {
            _aroundMapInfosByDir[i] = _aroundMapInfos[i];
        }

        _curMapInfo = new MapInfoCurrent(searchRange, calcEmptyCountAvg);
        _curMapInfo.init(_player.playerIndex, teamMemberPlayerBits);
    }

    /// <summary>
    /// Clears every summary before updateMapInfos, so values that accumulate, such as dangerRate
    /// and emptyCount, do not carry over from the last frame.
    /// </summary>
    private void resetMapInfos()
    {
        if (_aroundMapInfos == null || _curMapInfo == null)
        {
            return;
        }

        for (int i = 0; i < _aroundMapInfos.Length; ++i)
        {
            AbstractMapInfo aroundMapInfo = _aroundMapInfos[i];
            if (aroundMapInfo == null)
            {
                continue;
            }

            aroundMapInfo.reset();
        }

        _curMapInfo.reset();
    }

    /// <summary>
    /// Three passes: refresh each around summary in _dirTable order while tracking the largest
    /// value of every measure; refresh the current-cell summary, which reads the around results and
    /// so must come second, and fold in its values; then give every summary the maxima so each can
    /// express its value as a fraction of the best.
    /// </summary>
    private void updateMapInfos()
    {
        if (_aroundMapInfos == null || _aroundMapInfosByDir == null || _curMapInfo == null)
        {
            return;
        }

        InfluenceMap.Node node = _influenceMap.getNode(_player.idx);
        if (node == null)
        {
            return;
        }

        // Distances start at -1 so a not-found result, also -1, cannot raise the maximum; the
        // empty count starts at 0.
        int maxEmptyCount = 0;
        int maxBreakableBlockDistance = -1;
        int maxBreakableBlockCountInFirepower = -1;
        int maxPlayerDistance = -1;
        int maxItemDistance = -1;

        for (int i = 0; i < _aroundMapInfos.Length && i < _dirTable.dirs.Length; ++i)
        {
            AbstractMapInfo aroundMapInfo = _aroundMapInfos[i];
            if (aroundMapInfo == null)
            {
                continue;
            }

            MapDef.DIR dir = _dirTable.dirs[i];

            aroundMapInfo.update(this, dir);

            maxEmptyCount = Mathf.Max(maxEmptyCount, aroundMapInfo.emptyCount);
            maxBreakableBlockDistance = Mathf.Max(maxBreakableBlockDistance, aroundMapInfo.breakableBlockDistance);
            maxBreakableBlockCountInFirepower = Mathf.Max(maxBreakableBlockCountInFirepower, aroundMapInfo.breakableBlockCountInFirepower);
            maxPlayerDistance = Mathf.Max(maxPlayerDistance, aroundMapInfo.otherPlayerDistance);
            // Positive and negative items share one maximum distance.
            maxItemDistance = Mathf.Max(maxItemDistance, Mathf.Max(aroundMapInfo.positiveItemDistance, aroundMapInfo.negativeItemDistance));

            // Keeps the by-direction lookup in step with this frame's order.
            int dirIndex = (int)dir;
            if (_aroundMapInfosByDir.isValidIndex(dirIndex))
            {
                _aroundMapInfosByDir[dirIndex] = aroundMapInfo;
            }
        }

        // DIR.MAX makes the summary look at the player's own cell instead of a neighbour.
        _curMapInfo.update(this, MapDef.DIR.MAX);

        maxEmptyCount = Mathf.Max(maxEmptyCount, _curMapInfo.emptyCount);
        maxBreakableBlockDistance = Mathf.Max(maxBreakableBlockDistance, _curMapInfo.breakableBlockDistance);
        maxBreakableBlockCountInFirepower = Mathf.Max(maxBreakableBlockCountInFirepower, _curMapInfo.breakableBlockCountInFirepower);
        maxPlayerDistance = Mathf.Max(maxPlayerDistance, _curMapInfo.otherPlayerDistance);
        maxItemDistance = Mathf.Max(maxItemDistance, Mathf.Max(_curMapInfo.positiveItemDistance, _curMapInfo.negativeItemDistance));

        for (int i = 0; i < _aroundMapInfos.Length && i < _dirTable.dirs.Length; ++i)
        {
            AbstractMapInfo aroundMapInfo = _aroundMapInfos[i];
            if (aroundMapInfo == null)
            {
                continue;
            }

            // Example: around empty counts 2, 5, 0, 3 and a current count of 4 give every summary
            // a maximum of 5, and the summary with 2 gets emptyCountInv 0.4.
            aroundMapInfo.setMaxEmptyCount(maxEmptyCount);
            aroundMapInfo.setMaxBreakableBlockDistance(maxBreakableBlockDistance);
            aroundMapInfo.setMaxBreakableBlockCountInFirepower(maxBreakableBlockCountInFirepower);
            aroundMapInfo.setMaxPlayerDistance(maxPlayerDistance);
            aroundMapInfo.setMaxItemDistance(maxItemDistance);
        }

        _curMapInfo.setMaxEmptyCount(maxEmptyCount);
        _curMapInfo.setMaxBreakableBlockDistance(maxBreakableBlockDistance);
        _curMapInfo.setMaxBreakableBlockCountInFirepower(maxBreakableBlockCountInFirepower);
        _curMapInfo.setMaxPlayerDistance(maxPlayerDistance);
        _curMapInfo.setMaxItemDistance(maxItemDistance);
    }

    /// <summary>
    /// Recomputes whether the entry reached its cap; firepower 4 against a limit of 8 stays wanted,
    /// while 8 does not.
    /// </summary>
    private void onChangePlayerParam(ITEM_TYPE param, int current)
    {
        int index = (int)param;
        if (_itemInfos == null || !_itemInfos.isValidIndex(index))
        {
            return;
        }

        _itemInfos[index].onChange(current);
    }

    private void onChangePlayerParam(ITEM_TYPE param, bool current)
    {
        int index = (int)param;
        if (_itemInfos == null || !_itemInfos.isValidIndex(index))
        {
            return;
        }

        _itemInfos[index].onChange(current ? 1 : 0);
    }


    #region 内部クラス
    /// <summary>
    /// マップ情報
    /// </summary>
    public abstract class AbstractMapInfo
    {
        /// <summary>
        /// Marks that nothing was found; the subclasses detect it by testing for values below zero.
        /// </summary>
        public const int INVALID_DISTANCE = -1;

        /// <summary>
        /// クリアが可能な深さ
        /// </summary>
        protected int _emptyCountLimit;

        /// <summary>
        /// 空きが続く数
        /// 空きブロックが続く場合は、その空白ブロックの数
        /// 行き止まりならば0
        /// </summary>
        protected int _emptyCount = 0;
        /// <summary>
        /// 空きが続く数の比率
        /// </summary>
        private float _emptyCountInv = 0.0f;

        /// <summary>
        /// 破壊可能なブロックまでの距離
        /// (方向で分けていない場合)後ろの方向は見ない
        /// </summary>
        protected int _breakableBlockDistance = INVALID_DISTANCE;
        /// <summary>
        /// 破壊可能なブロックへの距離の逆数
        /// (方向で分けていない場合)後ろの方向は見ない
        /// </summary>
        private float _breakableBlockDistanceInv = -1.0f;
        /// <summary>
        /// 最寄りの破壊可能なブロック
        /// </summary>
        protected Block _nearestBreakableBlock = null;
        /// <summary>
        /// 指定の方向に現状プレイヤーが持つファイアパワー分だけ離れた場合に、視界に収まっている破壊可能な壁の数
        /// </summary>
        protected int _breakableBlockCountInFirepower = 0;
        /// <summary>
        /// 指定の方向に現状プレイヤーが持つファイアパワー分だけ離れた場合に、視界に収まっている破壊可能な壁の数の逆数
        /// </summary>
        private float _breakableBlockCountInFirepowerInv = -1.0f;

        /// <summary>
        /// 近くのアイテムまでの距離
        /// </summary>
        protected int _positiveItemDistance = INVALID_DISTANCE;
        /// <summary>
        /// 近くのアイテムへの距離の逆数
        /// </summary>
        private float _positiveItemDistanceInv = -1.0f;
        /// <summary>
        /// 最寄りの有益アイテム
        /// </summary>
        protected Item _nearestPositiveItem = null;
        /// <summary>
        /// 近くの有害アイテムまでの距離
        /// </summary>
        protected int _negativeItemDistance = INVALID_DISTANCE;
        /// <summary>
        /// 近くの有害アイテムへの距離の逆数
        /// </summary>
        private float _negativeItemDistanceInv = -1.0f;
        /// <summary>
        /// 最寄りの有害アイテム
        /// </summary>
        protected Item _nearestNegativeItem = null;

        /// <summary>
        /// 対象としないプレイヤー
        /// </summary>
        protected Bit32 _otherPlayerBits = new Bit32();
        /// <summary>
        /// 近くの対象のプレイヤーまでの距離
        /// </summary>
        protected int _otherPlayerDistance = INVALID_DISTANCE;
        /// <summary>
        /// 近くの対象のプレイヤーへの距離の逆数
        /// </summary>
        private float _otherPlayerDistanceInv = -1.0f;
        /// <summary>
        /// 最寄りの対象のプレイヤー
        /// </summary>
        protected Bit32 _nearestOtherPlayerBits = new Bit32();

        /// <summary>
        /// 避けられないピンチかどうか
        /// </summary>
        protected bool _escapable = false;

        /// <summary>
        /// 爆風まで1段
        /// </summary>
        private bool _isExplosion = false;
        /// <summary>
        /// 爆弾
        /// </summary>
        private Bomb _bomb = null;

        /// <summary>
        /// Each bomb or explosion found on the target cell or one of its neighbours adds this
        /// amount to _dangerRate.
        /// </summary>
        private const float _addDangerRate = 0.1f;

        /// <summary>
        /// 危険度
        /// </summary>
        private float _dangerRate = 0.0f;

        /// <summary>
        /// 更新情報
        /// </summary>
        private MapDef.DIR _dir = MapDef.DIR.MAX;


        public int emptyCount
        {
            get { return _emptyCount; }
        }

        public float emptyCountInv
        {
            get { return _emptyCountInv; }
        }

        public bool isValidBreakableBlockDistance
        {
            get { return _breakableBlockDistance != INVALID_DISTANCE; }
        }

        public int breakableBlockDistance
        {
            get { return _breakableBlockDistance; }
        }

        public float breakableBlockDistanceInv
        {
            get { return _breakableBlockDistanceInv; }
        }

        public Block nearestBreakableBlock
        {
            get { return _nearestBreakableBlock; }
        }

        public int breakableBlockCountInFirepower
        {
            get { return _breakableBlockCountInFirepower; }
        }

        public float breakableBlockCountInFirepowerInv
        {
            get { return _breakableBlockCountInFirepowerInv; }
        }

        public bool isValidItemDistance
        {
            get { return _positiveItemDistance != INVALID_DISTANCE; }
        }

        public int positiveItemDistance
        {
            get { return _positiveItemDistance; }
        }

        public float positiveItemDistanceInv
        {
            get { return _positiveItemDistanceInv; }
        }

        public Item nearestPositiveItem
        {
            get { return _nearestPositiveItem; }
        }

        public int negativeItemDistance
        {
            get { return _negativeItemDistance; }
        }

        public float negativeItemDistanceInv
        {
            get { return _negativeItemDistanceInv; }
        }

        public Item nearestNegativeItem
        {
            get { return _nearestNegativeItem; }
        }

        public bool isValidOtherPlayerDistance
        {
            get { return _otherPlayerDistance != INVALID_DISTANCE; }
        }

        public int otherPlayerDistance
        {
            get { return _otherPlayerDistance; }
        }

        public float otherPlayerDistanceInv
        {
            get { return _otherPlayerDistanceInv; }
        }

        public Bit32 nearestOtherPlayerBits
        {
            get { return _nearestOtherPlayerBits; }
        }

        public bool isExplosion
        {
            get { return _isExplosion; }
        }

        public Bomb bomb
        {
            get { return _bomb; }
        }

        public bool escapable
        {
            get { return _escapable; }
        }

        public float dangerRate
        {
            get { return _dangerRate; }
        }

        public MapDef.DIR dir
        {
            get { return _dir; }
        }


        /// <summary>
        /// The empty-count cap is the square of the range given here, before the subclass clamps
        /// its own copy; a range of 10 caps the count at 100.
        /// </summary>
        protected AbstractMapInfo(int searchRange)
        {
            _emptyCountLimit = searchRange * searchRange;
        }

        /// <summary>
        /// The set of players to look for is every player in BattleDef.ALL_PLAYER_BITS32 except the
        /// owner.
        /// </summary>
        public void init(int ownerPlayerId, Bit32 excludePlayerBits)
        {
            // NOTE: 問答無用で全プレイヤーの中から自分を除く
            var ownerPlayerBits = new Bit32();
            ownerPlayerBits.up(ownerPlayerId);
            ownerPlayerBits.invert();
            _otherPlayerBits = Bit32.and(ownerPlayerBits, BattleDef.ALL_PLAYER_BITS32);
        }

        public void reset()
        {
            _emptyCount = 0;

            _breakableBlockDistance = INVALID_DISTANCE;
            _breakableBlockDistanceInv = -1.0f;
            _nearestBreakableBlock = null;
            _breakableBlockCountInFirepower = 0;
            _breakableBlockCountInFirepowerInv = -1.0f;

            _positiveItemDistance = INVALID_DISTANCE;
            _positiveItemDistanceInv = -1.0f;
            _nearestPositiveItem = null;
            _negativeItemDistance = INVALID_DISTANCE;
            _negativeItemDistanceInv = -1.0f;
            _nearestNegativeItem = null;

            _otherPlayerDistance = INVALID_DISTANCE;
            _otherPlayerDistanceInv = -1.0f;
            _nearestOtherPlayerBits.clear();

            _isExplosion = false;

            _bomb = null;

            _dangerRate = 0.0f;

            _escapable = false;
        }

        /// <summary>
        /// Records the direction first, so the helpers and subclasses can read it through dir even
        /// if the update stops early. The target is the player's node for DIR.MAX or its linked
        /// neighbour otherwise, and without one all results keep their reset values. Explosion and
        /// firepower checks come first, then the subclass search, then the danger rate, and the
        /// empty count is capped last.
        /// </summary>
        public void update(NPC npc, MapDef.DIR dir)
        {
            _dir = dir;

            if (npc == null || npc.map == null || npc.influenceMap == null)
            {
                return;
            }

            InfluenceMap.Node playerNode = npc.influenceMap.getNode(npc.player.idx);
            if (playerNode == null)
            {
                return;
            }

            InfluenceMap.Node node = playerNode;
            if (dir != MapDef.DIR.MAX)
            {
                node = playerNode.getLinkedNode(dir);
            }

            if (node == null)
            {
                return;
            }

            // The bomb on the target cell; MapInfoCurrent reads it to decide whether a neighbour
            // counts as open.
            _bomb = node.bomb;

            checkExplosion(node.elem);
            countBreakableBlockInFirepower(npc);

            updateInternal(npc);

            updateDangerRate(node);

            // Example: a search that counted 130 empty cells with a range of 10 keeps 100.
            _emptyCount = Mathf.Min(_emptyCount, _emptyCountLimit);
        }

        /// <summary>
        /// Stores emptyCount divided by the largest count across all summaries, so 3 of a maximum 6
        /// gives 0.5; a maximum of zero leaves the previous value.
        /// </summary>
        public void setMaxEmptyCount(int max)
        {
            if (max <= 0)
            {
                return;
            }

            _emptyCountInv = (float)_emptyCount / max;
        }

        /// <summary>
        /// The same ratio for distances: a block 2 cells away when the farthest is 8 gives 0.25. A
        /// not-found distance of -1 gives a negative ratio, and a maximum of zero or less leaves
        /// -1.
        /// </summary>
        public void setMaxBreakableBlockDistance(int distance)
        {
            if (distance <= 0)
            {
                return;
            }

            _breakableBlockDistanceInv = (float)_breakableBlockDistance / distance;
        }

        public void setMaxBreakableBlockCountInFirepower(int max)
        {
            if (max <= 0)
            {
                return;
            }

            _breakableBlockCountInFirepowerInv = (float)_breakableBlockCountInFirepower / max;
        }

        public void setMaxPlayerDistance(int distance)
        {
            if (distance <= 0)
            {
                return;
            }

            _otherPlayerDistanceInv = (float)_otherPlayerDistance / distance;
        }

        /// <summary>
        /// Both item ratios use the one maximum taken over positive and negative distances.
        /// </summary>
        public void setMaxItemDistance(int distance)
        {
            if (distance <= 0)
            {
                return;
            }

            _positiveItemDistanceInv = (float)_positiveItemDistance / distance;
            _negativeItemDistanceInv = (float)_negativeItemDistance / distance;
        }


        protected abstract void updateInternal(NPC npc);

        /// <summary>
        /// A missing element keeps the earlier flag, which is false after reset.
        /// </summary>
        private void checkExplosion(Map.MapElement elem)
        {
            if (elem == null)
            {
                return;
            }

            _isExplosion = elem.isExplosion;
        }

        /// <summary>
        /// Imagines the player on the target cell and counts breakable blocks a blast of the
        /// current firepower would reach in each direction; a target holding a block or bomb counts
        /// nothing. Each ray stops at a bomb, the map edge, an unbreakable block, or the first
        /// breakable block unless the bomb penetrates. Example: firepower 3 with breakable blocks
        /// at distances 2 and 3 on one ray counts 1, or 2 with penetration.
        /// </summary>
        private void countBreakableBlockInFirepower(NPC npc)
        {
            InfluenceMap.Node node = npc.influenceMap.getNode(npc.player.idx);
            if (node == null)
            {
                return;
            }

            if (dir != MapDef.DIR.MAX)
            {
                node = node.getLinkedNode(dir);
            }

            if (node == null || node.elem == null || node.elem.isExistBlock || node.elem.isExistBomb(false))
            {
                return;
            }

            Player player = npc.player;
            // Only penetrating bombs let a ray continue past a breakable block; the type comes
            // from the player's normal-skill bomb type.
            bool isPrrentrationBomb = Bomb.isPenetrationBombType(player.status.normalSkillBombType);
            int firepower = player.status.firepower;

            for (int i = 0; i < MapDef.DIRS.Length; ++i)
            {
                MapDef.DIR searchDir = MapDef.DIRS[i];
                InfluenceMap.Node searchNode = node;

                // Steps at most firepower cells, so a firepower of zero or less counts nothing.
                for (int j = 0; j < firepower; ++j)
                {
                    searchNode = searchNode.getLinkedNode(searchDir);
                    if (searchNode == null || searchNode.elem == null || searchNode.elem.isExistBomb(false))
                    {
                        break;
                    }

                    Map.MapElement searchElem = searchNode.elem;
                    if (searchElem.isExistBlock)
                    {
                        bool isStop = true;

                        Block searchBlock = searchElem.block;
                        if (searchBlock.breakable)
                        {
                            ++_breakableBlockCountInFirepower;

                            isStop = !isPrrentrationBomb;
                        }

                        if (isStop)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds 0.1 for a bomb and 0.1 for an explosion on the target cell and on each linked
        /// neighbour in MapDef.DIRS, so a cell holding a bomb next to two burning cells scores 0.3.
        /// </summary>
        private void updateDangerRate(InfluenceMap.Node node)
        {
            if (node == null)
            {
                return;
            }

            if (node.bomb != null)
            {
                _dangerRate += _addDangerRate;
            }

            if (node.elem != null && node.elem.isExplosion)
            {
                _dangerRate += _addDangerRate;
            }

            for (int i = 0; i < MapDef.DIRS.Length; ++i)
            {
                InfluenceMap.Node dirNode = node.getLinkedNode(MapDef.DIRS[i]);
                if (dirNode == null)
                {
                    continue;
                }

                if (dirNode.bomb != null)
                {
                    _dangerRate += _addDangerRate;
                }

                if (dirNode.elem != null && dirNode.elem.isExplosion)
                {
                    _dangerRate += _addDangerRate;
                }
            }
        }
    }

    /// <summary>
    /// Searches outward from the neighbouring cell in one direction, straight ahead and, where the
    /// floor allows turning, to the sides, recording the nearest breakable block, items and other
    /// player and counting the open cells passed.
    /// </summary>
    private class MapInfoAround : AbstractMapInfo
    {
        #region FLG_BIT
        /// <summary>
        /// One visited-flag bit per starting direction, stored on influence map nodes under the NPC
        /// index, so searches started from different directions do not cut each other off.
        /// </summary>
        private enum FLG_BIT
        {
            UPDATE_RANGE_FROM_X_MINUS,
            UPDATE_RANGE_FROM_X_PLUS,
            UPDATE_RANGE_FROM_Z_MINUS,
            UPDATE_RANGE_FROM_Z_PLUS,
        }
        #endregion


        private const int INVALID_BIT = -1;

        public const int DEFAULT_SEARCH_RANGE = 10;
        private const int SEARCH_RANGE_MIN = 5;  // これ未満は意図しない挙動が出る可能性ある
        private const int SEARCH_RANGE_MAX = 30;
        /// <summary>
        /// Ranges above this get an unflagged pre-search first.
        /// </summary>
        private const int PRE_SEARCH_NEAR_THRESHOLD = 10;
        /// <summary>
        /// Depth of that pre-search.
        /// </summary>
        private const int PRE_SEARCH_RANGE = 3;

        /// <summary>
        /// 探索距離
        /// </summary>
        private int _searchRange;
        /// <summary>
        /// _rangeがプレ探索に限界を超えるかどうか
        /// </summary>
        private bool _needPreSearch;


        /// <summary>
        /// Clamps the range into 5..30, so 40 becomes 30 and 2 becomes 5; ranges of 11 and more
        /// turn the pre-search on.
        /// </summary>
        public MapInfoAround(int searchRange) : base(searchRange)
        {
            _searchRange = Mathf.Clamp(searchRange, SEARCH_RANGE_MIN, SEARCH_RANGE_MAX);
            _needPreSearch = _searchRange > PRE_SEARCH_NEAR_THRESHOLD;
        }

        protected override void updateInternal(NPC npc)
        {
            InfluenceMap.Node playerNode = npc.influenceMap.getNode(npc.player.idx);
            if (playerNode == null)
            {
                return;
            }

            InfluenceMap.Node node = playerNode.getLinkedNode(dir);
            if (node == null)
            {
                return;
            }

            Map map = npc.map;
            int npcIndex = npc.index;

            // Visited-flag bit for this summary's direction.
            int flgBit = getUpdateRangeFlgBit();
            bool isExistBomb = node.elem != null && node.elem.isExistBomb(false); // NOTE: プレイヤー指定の爆弾を考慮しない

            // The flagged search marks a node the first time it is reached, so a node first
            // reached by a long branch keeps that longer distance; the unflagged pre-search,
            // passing INVALID_BIT, records hits within 3 cells at their short distance, and the
            // minimum comparisons then keep them.
            if (_needPreSearch)
            {
                // まずは全方位を大まかに探索し、より近いものがあるかどうか調べる
                updateInRange(npcIndex, map, node, dir, isExistBomb, 1, PRE_SEARCH_RANGE, INVALID_BIT);
            }

            updateInRange(npcIndex, map, node, dir, isExistBomb, 1, _searchRange, flgBit);

            // Escape is judged separately, along this direction only.
            _escapable = isEscapable(npc);
        }

        /// <summary>
        /// Depth-first walk where distance counts cells from the player, starting at 1 for the
        /// neighbour. It stops past the range, at a node this direction already flagged, or once a
        /// bomb lies behind on the route. A block ends the branch; an open cell adds to emptyCount
        /// unless it holds a bomb, updates nearest item and player, then recurses straight on and,
        /// only on a non-slippery floor, right and left.
        /// </summary>
        private void updateInRange(int npcIndex, Map map, InfluenceMap.Node node, MapDef.DIR dir, bool isExistBomb, int distance, int maxDistance, int flgBit)
        {
            bool hasFlgBit = flgBit >= 0;

            // isExistBomb is inherited from the caller, so a cell holding a bomb is still
            // processed and only cells beyond it are skipped.
            if (node == null || distance > maxDistance || (hasFlgBit && node.isUpTmpNpcFlg(npcIndex, flgBit)) || isExistBomb)
            {
                return;
            }

            // The flag is set on entry, before children are visited, so any later branch reaching
            // this node is cut off whatever its distance.
            if (hasFlgBit)
            {
                node.upTmpNpcFlg(npcIndex, flgBit);
            }

            Map.MapElement elem = node.elem;
            if (elem == null)
            {
                return;
            }

            if (elem.isExistBlock)
            {
                // A breakable block is recorded only while no bomb sits on its node; the branch
                // ends either way.
                if (elem.block.breakable && node.bomb == null)
                {
                    // A not-found value of -1 is always replaced; otherwise the smaller distance
                    // wins.
                    if (_breakableBlockDistance < 0 || distance < _breakableBlockDistance)
                    {
                        _breakableBlockDistance = distance;
                        _nearestBreakableBlock = elem.block;
                    }
                }

                return;
            }

            // Cells beyond this one inherit the bomb flag, while this cell is still counted.
            isExistBomb |= elem.isExistBomb(false);

            if (node.bomb == null)
            {
                ++_emptyCount;
            }

            if (elem.isExistItem)
            {
                if (elem.item.isPositive)
                {
                    if (_positiveItemDistance < 0 || _positiveItemDistance > distance)
                    {
                        _positiveItemDistance = distance;
                        _nearestPositiveItem = elem.item;
                    }
                }
                else
                {
                    if (_negativeItemDistance < 0 || _negativeItemDistance > distance)
                    {
                        _negativeItemDistance = distance;
                        _nearestNegativeItem = elem.item;
                    }
                }
            }

            // Stores the element's whole player bit set, so several players on the nearest cell
            // are all reported.
            if (elem.isExist(_otherPlayerBits) && (_otherPlayerDistance < 0 || _otherPlayerDistance > distance))
            {
                _otherPlayerDistance = distance;
                _nearestOtherPlayerBits = elem.playerBits;
            }

            int nextDistance = distance + 1;
            updateInRange(npcIndex, map, node.getLinkedNode(dir), dir, isExistBomb, nextDistance, maxDistance, flgBit);

            // 横を見ない条件
            // ・足元にブロックが存在しない
            // ・足元のブロックに滑る効果がある
            Map.MapElement underElem = map.getMapElement(node.idx - IntVector3.AXIS_Y);
            if (underElem == null || !underElem.isExistBlock || underElem.block.effectType == Block.EFFECT_TYPE.SLIP)
            {
                return;
            }

            // Each side branch carries its new direction, so it continues straight that way and
            // can turn again further on.
            MapDef.DIR rightDir = MapDef.rotateRight(dir, 1);
            updateInRange(npcIndex, map, node.getLinkedNode(rightDir), rightDir, isExistBomb, nextDistance, maxDistance, flgBit);

            MapDef.DIR leftDir = MapDef.rotateLeft(dir, 1);
            updateInRange(npcIndex, map, node.getLinkedNode(leftDir), leftDir, isExistBomb, nextDistance, maxDistance, flgBit);
        }

        private bool isEscapable(NPC npc)
        {
            // ファイアパワー数だけ進んだ先に、以下のいずれかの条件を満たすブロックが存在していたら避けれれる
            // ・空きブロック && ブロックの効果が回避付加ではない
            // in ファイアパワー : 空きブロック && !isExistBomb
            // 次ブロック : 空きブロック
            // 以降ブロック : !isExistBomb && ()
            // 横ブロック : 空きブロック && !isExistBomb
            int firepower = npc.player.status.firepower;

            InfluenceMap.Node playerNode = npc.influenceMap.getNode(npc.player.idx);
            if (playerNode == null)
            {
                return false;
            }

            Map map = npc.map;

            Map.MapElement underElem = map.getMapElement(playerNode.idx - IntVector3.AXIS_Y);
            if (underElem == null || !underElem.isExistBlock)
            {
                return false;
            }

            Block.EFFECT_TYPE underEffectType = underElem.block.effectType;

            // Stays true only while every cell walked straight ahead holds a bomb; in that case
            // the final straight-line escape is refused.
            bool isStraightBombExist = true;
            
            // Walks up to firepower cells ahead, each of which must be open and have a floor. On a
            // NORMAL floor an open, bomb-free side cell means escape. Example: with firepower 2,
            // cells at distances 1 and 2 are tried for side exits, and the final check looks at
            // distance 3, just beyond the blast.
            InfluenceMap.Node node = playerNode.getLinkedNode(dir);
            for (int firepowerCount = 0; firepowerCount < firepower; ++firepowerCount)
            {
                if (node == null || !isEmpty(node))
                {
                    // 通路が無いので避けれない
                    return false;
                }

                underElem = map.getMapElement(node.idx - IntVector3.AXIS_Y);
                if (underElem == null || !underElem.isExistBlock)
                {
                    // 通路が通ってないので避けれない
                    return false;
                }

                underEffectType = underElem.block.effectType;

                if (underEffectType == Block.EFFECT_TYPE.NORMAL)
                {
                    InfluenceMap.Node rightNode = node.getLinkedNode(MapDef.rotateRight(dir, 1));
                    if (rightNode != null && isEmpty(rightNode) && rightNode.bomb == null)
                    {
                        return true;
                    }

                    InfluenceMap.Node leftNode = node.getLinkedNode(MapDef.rotateLeft(dir, 1));
                    if (leftNode != null && isEmpty(leftNode) && leftNode.bomb == null)
                    {
                        return true;
                    }
                }

                isStraightBombExist = isStraightBombExist && node.bomb != null;

                node = node.getLinkedNode(dir);
            }

            // Only the floor of the last cell stepped on decides whether the slide continues.
            if (underEffectType == Block.EFFECT_TYPE.SLIP)
            {
                for (; node != null; node = node.getLinkedNode(dir))
                {
                    if (!isEmpty(node))
                    {
                        return false;
                    }

                    underElem = map.getMapElement(node.idx - IntVector3.AXIS_Y);
                    if (underElem == null || !underElem.isExistBlock)
                    {
                        return false;
                    }

                    underEffectType = underElem.block.effectType;

                    if (underEffectType == Block.EFFECT_TYPE.NORMAL)
                    {
                        InfluenceMap.Node rightNode = node.getLinkedNode(MapDef.rotateRight(dir, 1));
                        if (rightNode != null && isEmpty(rightNode) && rightNode.bomb == null)
                        {
                            return true;
                        }

                        InfluenceMap.Node leftNode = node.getLinkedNode(MapDef.rotateLeft(dir, 1));
                        if (leftNode != null && isEmpty(leftNode) && leftNode.bomb == null)
                        {
                            return true;
                        }

                        // A normal floor without a side exit ends the slide here, and the final
                        // check then judges this cell.
                        break;
                    }

                    // NOTE: プレイヤー指定の爆弾かも
                    isStraightBombExist = isStraightBombExist && node.bomb != null;
                }
            }

            // Escape straight ahead needs the cell reached to be open and bomb-free.
            return node != null && isEmpty(node) && node.bomb == null && !isStraightBombExist;
        }

        private bool isExistSide(InfluenceMap.Node node)
        {
            if (node == null)
            {
                return false;
            }

            return isEmpty(node.getLinkedNode(MapDef.rotateRight(dir, 1))) || isEmpty(node.getLinkedNode(MapDef.rotateLeft(dir, 1)));
        }

        /// <summary>
        /// Open means no block and no bomb by isExistBomb(true); a null node counts as not open, so
        /// the map edge blocks escape.
        /// </summary>
        private bool isEmpty(InfluenceMap.Node node)
        {
            if (node == null || node.elem == null)
            {
                return false;
            }

            Map.MapElement elem = node.elem;
            return !elem.isExistBlock && !elem.isExistBomb(true);
        }

        /// <summary>
        /// Maps this summary's axis direction to its flag bit, and any other value to 0.
        /// </summary>
        private int getUpdateRangeFlgBit()
        {
            switch (dir)
            {
                case MapDef.DIR.AXIS_X_MINUS:
                    return (int)FLG_BIT.UPDATE_RANGE_FROM_X_MINUS;
                case MapDef.DIR.AXIS_X_PLUS:
                    return (int)FLG_BIT.UPDATE_RANGE_FROM_X_PLUS;
                case MapDef.DIR.AXIS_Z_MINUS:
                    return (int)FLG_BIT.UPDATE_RANGE_FROM_Z_MINUS;
                case MapDef.DIR.AXIS_Z_PLUS:
                    return (int)FLG_BIT.UPDATE_RANGE_FROM_Z_PLUS;
            }

            return 0;
        }
    }

    private class MapInfoCurrent : AbstractMapInfo
    {
        /// <summary>
        /// Chooses how emptyCount is formed: the average of the non-zero around counts plus one, or
        /// the number of open neighbouring cells.
        /// </summary>
        private bool _calcEmptyCountAvg;


        public MapInfoCurrent(int searchRange, bool calcEmptyCountAvg) : base(searchRange)
        {
            _calcEmptyCountAvg = calcEmptyCountAvg;
        }

        /// <summary>
        /// Builds the own-cell summary from the around summaries, which must already be updated
        /// this frame. Nearest block, item and player are taken as the minimum over all directions,
        /// ignoring -1 results, and found distances are then raised by one. Escapable is true if
        /// any direction is escapable.
        /// </summary>
        protected override void updateInternal(NPC npc)
        {
            if (npc == null || npc.aroundMapInfos == null)
            {
                return;
            }

            InfluenceMap.Node playerNode = npc.influenceMap.getNode(npc.player.idx);
            if (playerNode == null)
            {
                return;
            }

            // 足元
            if (playerNode.elem != null && playerNode.elem.isExist(_otherPlayerBits))
            {
                // Another player on the same cell is distance 0; around results cannot undercut it
                // because they are at least 2 after their increment.
                _otherPlayerDistance = 0;
            }

            int aroundCount = 0;

            for (int i = 0; i < npc.aroundMapInfos.Length; ++i)
            {
                AbstractMapInfo aroundMapInfo = npc.aroundMapInfos[i];
                if (aroundMapInfo == null)
                {
                    continue;
                }

                // 方向を無視して最寄りのブロック・アイテム・プレイヤーを探索
                if (_breakableBlockDistance < 0 || (aroundMapInfo.breakableBlockDistance >= 0 && _breakableBlockDistance > aroundMapInfo.breakableBlockDistance))
                {
                    _breakableBlockDistance = aroundMapInfo.breakableBlockDistance;
                    _nearestBreakableBlock = aroundMapInfo.nearestBreakableBlock;
                }

                if (_positiveItemDistance < 0 || (aroundMapInfo.positiveItemDistance >= 0 && _positiveItemDistance > aroundMapInfo.positiveItemDistance))
                {
                    _positiveItemDistance = aroundMapInfo.positiveItemDistance;
                    _nearestPositiveItem = aroundMapInfo.nearestPositiveItem;
                }

                if (_negativeItemDistance < 0 || (aroundMapInfo.negativeItemDistance >= 0 && _negativeItemDistance > aroundMapInfo.negativeItemDistance))
                {
                    _negativeItemDistance = aroundMapInfo.negativeItemDistance;
                    _nearestNegativeItem = aroundMapInfo.nearestNegativeItem;
                }

                // Player distances get their +1 here rather than after the loop, so the 0 set for
                // the player's own cell is not raised.
                if (_otherPlayerDistance < 0 || (aroundMapInfo.otherPlayerDistance >= 0 && _otherPlayerDistance > aroundMapInfo.otherPlayerDistance + 1))
                {
                    _otherPlayerDistance = aroundMapInfo.otherPlayerDistance + 1;
                    _nearestOtherPlayerBits = aroundMapInfo.nearestOtherPlayerBits;
                }

                // Example with averaging: around counts 4, 0, 6, 2 skip the 0, give 12 / 3 = 4,
                // and become 5 after the increment below.
                if (_calcEmptyCountAvg)
                {
                    if (aroundMapInfo.emptyCount > 0)
                    {
                        _emptyCount += aroundMapInfo.emptyCount;
                        ++aroundCount;
                    }
                }
                else
                {
                    // Without averaging, each neighbour counts 1 when it holds no block and its
                    // around summary saw no bomb there, giving 0 to one per direction.
                    InfluenceMap.Node dirNode = playerNode.getLinkedNode(aroundMapInfo.dir);
                    if (aroundMapInfo.bomb == null && dirNode != null && dirNode.elem != null && !dirNode.elem.isExistBlock)
                    {
                        ++_emptyCount;
                    }
                }

                // NOTE: MapInfoAroundで道情報はあるため、単体のescapableしか見ない

                _escapable |= aroundMapInfo.escapable;
            }


            // なお、平均する数は電撃爆風の干渉は付近４マス（上下左右）までのため
            // 空きマス数の平均が4マスを超えることはない

            // NOTE: 目標は「開けた場所のほうが近い場所よりもlandmarkの値を満たしやすくなる」こと
            // 一応旧方式も残しておくか。４近傍の数を足すだけ
            if (_calcEmptyCountAvg && aroundCount > 0)
            {
                // 中央(playerNode)に移動する。playerNodeはbombを見ていないので、emptyCountに1足すのは本来おかしい
                _emptyCount = _emptyCount / aroundCount;
                ++_emptyCount;
            }

            // Each found distance is raised by one, so a block the around search found at distance
            // 2 reads 3 here; -1 stays -1.
            if (_breakableBlockDistance >= 0)
            {
                ++_breakableBlockDistance;
            }

            if (_positiveItemDistance >= 0)
            {
                ++_positiveItemDistance;
            }

            if (_negativeItemDistance >= 0)
            {
                ++_negativeItemDistance;
            }
        }
    }
    #endregion


    #region ai
    /// <summary>
    /// Each frame, update lets every desire score the current cell and each direction, picks a
    /// desire by priority and then value, switches the state machine to its state, runs the machine
    /// and sends the resulting command. Subclasses supply the command holder and the hooks around
    /// it.
    /// </summary>
    public abstract class AbstractAI
    {
        private NPCDesire[] _desires = null;
        private NPCDesire _curDesire = null;
        private FsmSystem _fsm = null;
        public abstract void preUpdate(NPC npc);
        public abstract void postUpdate(NPC npc);

        #region ConConrrentration
        /// <summary>
        /// A value that moves by addBySec per second and is clamped to min..max; as a struct,
        /// copies are independent, which reset relies on.
        /// </summary>
        public struct ValOverTimeLinear
        {
            float _val;
            float _addBySec;
            float _min;
            float _max;

            public float val
            {
                get { return _val; }
            }

            public ValOverTimeLinear(NPCAIData.ValOverTimeLinearParam valOverLifeTimeLinearData)
            {
                _val = valOverLifeTimeLinearData.startVal;
                _addBySec = valOverLifeTimeLinearData.addBySec;
                _min = valOverLifeTimeLinearData.min;
                _max = valOverLifeTimeLinearData.max;
            }

            public void update(float dt)
            {
                // Example: val 0.2, addBySec 0.1, dt 0.5 and max 0.22 give 0.22.
                _val = Mathf.Clamp(_val + _addBySec * dt, _min, _max);
            }
        }

        /// <summary>
        /// 集中力を表す構造体
        /// 周期的に集中力の変化具合が変化していく
        /// </summary>
        public struct Concentration
        {
            ValOverTimeLinear _min;
            ValOverTimeLinear _max;

            /// <summary>
            /// 最小集中力（これ以下の値は取らない）
            /// </summary>
            float _minLimit;
            /// <summary>
            /// 最大集中力（これ以上の値は取らない）
            /// _max.maxはこれよりも大きい値を取る可能性がある
            /// </summary>
            float _maxLimit;

            /// <summary>
            ///　周期の変化具合を加算していく
            /// </summary>
            float _addFluctuationPosi;

            /// <summary>
            ///　周期の変化具合を減算していく
            /// </summary>
            float _addFluctuationNega;

            /// <summary>
            /// 現在の値
            /// </summary>
            private float _val;

            /// <summary>
            /// 現在の周期％
            /// -1.0f 〜 1.0fに加算されていく
            /// </summary>
            private float _t;

            public Concentration(NPCAIData.ConcentrationParam concentrationData)
            {
                _min = new ValOverTimeLinear(concentrationData.min);
                _max = new ValOverTimeLinear(concentrationData.max);
                _minLimit = concentrationData.minLimit;
                _maxLimit = concentrationData.maxLimit;
                _addFluctuationPosi = concentrationData.addFluctuationBySecPosi;
                _addFluctuationNega = concentrationData.addFluctuationBySecNega;
                _val = 0.0f;
                // _t of 0.5 starts the wave at its peak; _val stays 0 until the first update.
                _t = 0.5f;
            }

            public float val
            {
                get { return _val; }
            }

            /// <summary>
            /// _t advances at the negative rate while below zero and the positive rate otherwise,
            /// wrapping back by 2 once above 1, so sin(PI * _t) cycles a full wave whose halves can
            /// last different times. The value is the midpoint of the drifting min and max plus
            /// half their range times the sine, clamped to the limits: min 0.2, max 0.6 and _t 0.5
            /// give 0.6.
            /// </summary>
            public void update(float dt)
            {
                // 周期の変化具合によって_tの加算量が変わる
                float fluctuation = 
                    _t < 0.0f ?
                    _addFluctuationNega :
                    _addFluctuationPosi;

                _t += fluctuation * dt;
                if (_t > 1.0f)
                {
                    _t -= 2.0f;
                }

                // 状態変化
                _min.update(dt);
                _max.update(dt);

                float min = _min.val;
                float max = _max.val;
                float range = (max - min) * 0.5f;
                float sin = Mathf.Sin(Mathf.PI * _t);
                _val = Mathf.Clamp(min + range + range * sin, _minLimit, _maxLimit);
            }
        }
        #endregion ConConrrentration

        /// <summary>
        /// 判断力の集中度
        /// これが最大値に近いとよく喧嘩している、最大値に達すると喧嘩しまくる
        /// これが最小値に近いとよく逃げる
        /// </summary>
        private Concentration _concentration;
        /// <summary>
        /// Copies taken in init; reset restores them so the cycle starts again from its initial
        /// state.
        /// </summary>
        private Concentration _initConcentration;
        /// <summary>
        /// 危険察知力
        /// </summary>
        private ValOverTimeLinear _prudenceRate;
        private ValOverTimeLinear _initPrudenceRate;

        public NPCDesire[] desires
        {
            get { return _desires; }
        }

        public ValOverTimeLinear prudenceRate
        {
            get { return _prudenceRate; }
        }

        protected NPCDesire curDesire
        {
            get { return _curDesire; }
        }

        /// <summary>
        /// Keeps struct copies of the starting concentration and prudence for reset.
        /// </summary>
        public void init(FsmSystem fsm, NPCDesire[] desires, NPCAIData.Param param)
        {
            _fsm = fsm;
            _desires = desires;
            _concentration = new Concentration(param.concentration);
            _initConcentration = _concentration;
            _prudenceRate = new ValOverTimeLinear(param.prudenceRate);
            _initPrudenceRate = _prudenceRate;
        }

        /// <summary>
        /// Clears the chosen desire, resets every desire and the subclass state, and restores the
        /// initial concentration and prudence.
        /// </summary>
        public void reset()
        {
            _curDesire = null;

            if (_desires != null)
            {
                for (int i = 0; i < _desires.Length; ++i)
                {
                    NPCDesire desire = _desires[i];
                    if (desire == null)
                    {
                        continue;
                    }

                    desire.reset();
                }
            }

            resetInternal();

            _concentration = _initConcentration;
            _prudenceRate = _initPrudenceRate;
        }

        public void update(NPC npc)
        {
            InfluenceMap influenceMap = npc.influenceMap;
            Player player = npc.player;
            RevengeCart revengeCart = npc.revengeCart;
            NPCDef.DirTable dirTable = npc.dirTable;
            AbstractMapInfo[] aroundMapInfos = npc.aroundMapInfos;

            if (_fsm == null || influenceMap == null || player == null || dirTable == null || aroundMapInfos == null)
            {
                return;
            }

            // A satisfied desire is dropped, which lets any positive desire take over below.
            NPCDesire newDesire = _curDesire;
            if (newDesire != null && newDesire.isSatisfied())
            {
                newDesire = null;
            }

            float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;

            // 集中度の更新
            _concentration.update(dt);

            float concentration = _concentration.val;

            _prudenceRate.update(dt);

            IntVector3 playerIdx = player.idx;

            // 欲求の更新
            if (_desires != null)
            {
                InfluenceMap.Node node = influenceMap.getNode(playerIdx);

                for (int i = 0; i < _desires.Length; ++i)
                {
                    NPCDesire desire = _desires[i];
                    if (desire == null)
                    {
                        continue;
                    }

                    // preUpdate runs for every desire even when it then reports it cannot update.
                    desire.preUpdate();

                    if (!desire.updatable)
                    {
                        continue;
                    }

                    // The centre pass scores the player's cell with centerWeight scaled by
                    // concentration.
                    desire.update(
                        npc,
                        npc._curMapInfo,
                        node,
                        player,
                        revengeCart,
                        desire.centerWeight * concentration,
                        concentration,
                        dt);

                    float aroundWeight = desire.aroundWeight * concentration;

                    // Pairs dirTable.dirs[j] with aroundMapInfos[j]; this matches because
                    // updateMapInfos filled slot j using the same order.
                    for (int j = 0; j < dirTable.dirs.Length; ++j)
                    {
                        MapDef.DIR dir = dirTable.dirs[j];

                        InfluenceMap.Node dirNode = node == null ? null : node.getLinkedNode(dir);
                        // A blocked neighbour is passed as a null node, while its around summary
                        // is still passed.
                        if (dirNode != null && dirNode.elem != null && dirNode.elem.isExistBlock)
                        {
                            dirNode = null;
                        }

                        desire.update(
                            npc,
                            aroundMapInfos[j],
                            dirNode,
                            player,
                            revengeCart,
                            aroundWeight,
                            concentration,
                            dt);
                    }
                }

                // 最高優先度＆欲求が一番高いdesireを選択する
                float maxVal = 0.0f;
                // Higher priority wins, and within equal priority the larger value wins, a later
                // desire taking ties; desires at 0 or below never qualify. Example: A at priority
                // 1 with 0.9 and B at priority 2 with 0.1 selects B.
                int priority = 0;
                NPCDesire maxDesire = null;

                for (int i = 0; i < _desires.Length; ++i)
                {
                    NPCDesire desire = _desires[i];
                    if (desire == null || desire.val <= 0.0f || desire.priority < priority)
                    {
                        continue;
                    }

                    if (desire.priority == priority && desire.val < maxVal)
                    {
                        continue;
                    }

                    maxVal = desire.val;
                    priority = desire.priority;
                    maxDesire = desire;
                }

                if (maxDesire != null)
                {
                    // A running desire is replaced only by a strictly higher priority, so an
                    // equal-priority desire with a larger value waits until the current one is
                    // satisfied or reset.
                    if (newDesire == null || (newDesire != null && newDesire.priority < maxDesire.priority))
                    {
                        if (newDesire != null)
                        {
                            newDesire.resetVal();
                        }

                        newDesire = maxDesire;

                        // The state, the direction order and the idle time change only when the
                        // new desire's state differs from the running one.
                        if (!_fsm.isState(newDesire.stateName))
                        {
                            _fsm.setState(newDesire.stateName);

                            dirTable.shuffleArrayIdx();

                            npc._noActTime = 0f;
                        }
                    }
                }
            }

            _curDesire = newDesire;

            // 何か行動しないと叱られて死ぬゲーム
            resetCommand();

            // The command was cleared just before, so what the state machine writes this frame is
            // exactly what command sends.
            _fsm.execute();

            npc._noActTime += dt;
            if (isExistCommand())
            {
                npc._noActTime = 0f;
            }
            // NOTE: 1秒何もしないと叱られて欲求を捨てるムーブ
            if (1f < npc._noActTime)
            {
                if (newDesire != null)
                {
                    newDesire.resetVal();
                    npc._noActTime = 0f;
                }
            }

            command(npc);
        }

        /// <summary>   
        /// 内部リセット
        /// </summary>
        protected abstract void resetInternal();

        /// <summary>
        /// コマンドリセット
        /// </summary>
        protected abstract void resetCommand();

        protected abstract void command(NPC npc);

        protected abstract bool isExistCommand();
    }

    /// <summary>
    /// Holds the player's pending command between the action methods and Player.command.
    /// </summary>
    private class PlayerAI : AbstractAI
    {
        public Player.Cmd tmpCmd = new Player.Cmd();

        /// <summary>
        /// Skipped for a dead or missing player, which leaves last frame's summaries in place.
        /// Otherwise it may raise onCenter, clears the command, reorders directions from the
        /// player's fixed forward direction, and rebuilds the map summaries that update reads next.
        /// </summary>
        public override void preUpdate(NPC npc)
        {
            if (npc == null)
            {
                return;
            }

            Player player = npc.player;
            if (player == null || player.isDead)
            {
                return;
            }

            NPCDef.DirTable dirTable = npc.dirTable;

            // 現在値突入
            if (npc.prevIdx != npc.player.idx)
            {
                Vector3 c = MapUtility.indexToPos(player.idx);
                float diffSq = (c - player.pos).sqrMagnitude;
                // Within 0.1 units of the cell centre, compared by squared distance against 0.01.
                if (diffSq < Mathf.Pow(0.1f, 2))
                {
                    npc.prevIdx = player.idx;
                    npc.onCenter();
                }
            }

            tmpCmd.reset();

            dirTable.update(player.fixForward);

            npc.resetMapInfos();

            npc.updateMapInfos();
        }

        /// <summary>
        /// Writes 1.0 into this NPC's slot on the player's node. If memory reports repetition and
        /// the same command was issued before, the current desire's value is dropped so another can
        /// win; the command is then stored.
        /// </summary>
        public override void postUpdate(NPC npc)
        {
            if (npc == null || npc.memory == null || npc.influenceMap == null || npc.player == null)
            {
                return;
            }

            InfluenceMap.Node playerNode = npc.influenceMap.getNode(npc.player.idx);
            if (playerNode != null)
            {
                playerNode.setTmpNpcVal(npc.index, 1.0f);
            }

            // メモリに残す
            NPCMemory memory = npc.memory;

            if (memory.hasRepeatedly() && tmpCmd.isExists() && memory.isEqualCmd(tmpCmd, 1) && curDesire != null)
            {
                curDesire.resetVal();
            }

            memory.addMemoryFrag(curDesire, tmpCmd);
        }

        protected override void resetInternal()
        {
            resetCommand();
        }

        protected override void resetCommand()
        {
            tmpCmd.reset();
        }

        protected override void command(NPC npc)
        {
            if (npc == null || npc.player == null)
            {
                return;
            }

            npc.player.command(tmpCmd);
        }

        protected override bool isExistCommand()
        {
            return tmpCmd.isExists();
        }
    }

    private class RevengeCartAI : AbstractAI
    {
        public RevengeCart.Cmd tmpCmd = new RevengeCart.Cmd();

        /// <summary>
        /// The cart AI refreshes no map summaries; only its command is reset, sent and checked.
        /// </summary>
        public override void preUpdate(NPC npc)
        {
        }

        public override void postUpdate(NPC npc)
        {
        }

        protected override void resetInternal()
        {
            resetCommand();
        }

        protected override void resetCommand()
        {
            tmpCmd.reset();
        }

        protected override void command(NPC npc)
        {
            if (npc == null || npc.revengeCart == null)
            {
                return;
            }

            npc.revengeCart.command(tmpCmd);
        }

        protected override bool isExistCommand()
        {
            return tmpCmd.isExists();
        }
    }

    /// <summary>
    /// Has no command, so isExistCommand is false and idle time keeps growing; its desires and
    /// state machine still run through AbstractAI.update.
    /// </summary>
    private class PlayerRespawnAI : AbstractAI
    {
        public override void preUpdate(NPC npc)
        {
        }

        public override void postUpdate(NPC npc)
        {
        }

        protected override void resetInternal()
        {
        }

        protected override void resetCommand()
        {
        }

        protected override void command(NPC npc)
        {
        }

        protected override bool isExistCommand()
        {
            return false;
        }
    }
    #endregion


    /// <summary>
    /// hasReachedLimit is true when the current value is at least the limit, so with a limit of 0
    /// the item is never wanted.
    /// </summary>
    public struct ItemInfo
    {
        public int limit;
        public bool hasReachedLimit;

        public void init(int initial, int limit)
        {
            this.limit = limit;
            onChange(initial);
        }

        public void init(bool initial, bool limit)
        {
            this.limit = limit ? 1 : 0;
            onChange(initial ? 1 : 0);
        }

        public void onChange(int current)
        {
            hasReachedLimit = current >= limit;
        }
    }

    /// <summary>
    /// Indices into _itemInfos; MAX sizes the array and INVALID fails every index check.
    /// </summary>
    private enum ITEM_TYPE
    {
        INVALID = -1,

        FIRE_POWER,
        BOMB_COUNT,
        SPEED,
        KICK,
        PUNCH,
        THROW,
        FULL_FIRE,
        BOMB_TYPE_PENETRATION,
        BOMB_TYPE_ELASTICITY,
        COLLECTABLE,

        MAX,
    }

    /// <summary>
    /// Input to create; a null AI data field means that AI is not built.
    /// </summary>
    public struct Info
    {
        public NPCAIData playerAiData;
        public NPCAIData revengeCartAiData;
        public NPCAIData playerRespawnAiData;
        public Bit32 teamMemberPlayerBits;
        public bool calcEmptyCountAvg;
    }
}
