/*
 * Drives an escort unit on the grid map through a finite-state machine. While idle it looks for a
 * living player on its own cell or the cell above, then attaches itself to the end of that
 * player's chain of followers and follows the unit in front of it. update() runs the current
 * state, then clears the per-frame command and records the followed player's position, so
 * command() has to be called before update() for movement input to count in that frame. Most
 * movement states first check map bounds, threats and falling, then check that the tracked player
 * and target are still alive, and switch state when a check fails. Map occupancy follows idx_
 * through entryToMap/exitFromMap and is withdrawn while falling, dying or entrusted; after death a
 * timed wait leads to a respawn at the creation cell.
 */
using UnityEngine;

//「護衛ターゲット」の処理をまとめたクラス.
public class EscortTarget : ITrackTarget, FallState.IFallable
{

    /// <summary>
    /// Command kinds taken from the player's input; NONE means no movement input arrived this
    /// frame.
    /// </summary>
    public enum CMD
    {
        NONE = 0,
        MOVE_DIFF,    // 移動差分値.
    }

    /// <summary>
    /// One frame's command. copyFrom fills it from a player command, and update() clears it with
    /// reset() after the state machine has run.
    /// </summary>
    public struct Cmd
    {
        public CMD  cmd;

        public Vector3 moveDiff;

        /// <summary>
        /// Copies only a DIFF movement command. For any other player command the struct keeps
        /// whatever it already held.
        /// </summary>
        public void copyFrom(Player.Cmd playerCmd)
        {
            if (playerCmd.movCmd != Player.MOV_CMD.DIFF)
            {
                return;
            }

            this.cmd        = CMD.MOVE_DIFF;
            this.moveDiff   = playerCmd.movDiff;
        }

        public void reset()
        {
            this.cmd = CMD.NONE;
            this.moveDiff = Vector3.zero;
        }

        /// <summary>
        /// True when any command is set for this frame.
        /// </summary>
        public bool isExists()
        {
            return (cmd != CMD.NONE);
        }
    }

    /// <summary>
    /// Id held by escortTargetId_ until init assigns the real one.
    /// </summary>
    public const int    INVALID_ID  = -1;

    private const string    ROOT_GO_NAME                    = "EscortTarget";
    /// <summary> 追従開始と見做す距離. </summary>
    private const float     TRACK_MOVE_START_DISTANCE       = 1.0f;
    /// <summary> 角度補間係数. </summary>
    private const float     ROTATE_INTERPOLATION_COEFFICIENT= 20.0f;
    /// <summary>
    /// Number of stacked cells, counted upward from idx, that entryToMap/exitFromMap mark and that
    /// findPlayer scans.
    /// </summary>
    private const int       HEIGHT                          = 2;
    /// <summary>
    /// Seconds of MOVE_DIFF commands with the player nearly still on another cell that
    /// execTrackIdle waits through before it starts a forced track move.
    /// </summary>
    private const float     TO_APPROACH_START_TIME          = 0.2f;
    /// <summary> 移動情報の差分累計ベクトルのしきい値. </summary>
    private const float     TRACK_TARGET_MOVE_DIFF_ACCUMULATOR_THRESHOLD    = 0.1f;
    /// <summary> 待機距離のしきい値. </summary>
    private const float     TRACK_WAIT_DISTANCE_THRESHOLD                   = 1.0f;
    /// <summary> 追従終了の高さのしきい値. </summary>
    private const float     TRACK_END_HEIGHT_THRESHOLD                      = 1.5f;
    /// <summary> 追従終了の距離のしきい値. </summary>
    private const float     TRACK_END_DISTANCE_THRESHOLD                    = 4.0f;
    /// <summary> 追従移動が可能な高さのしきい値. </summary>
    private const float     ENABLE_TRACK_MOVE_HEIGHT_THRESHOLD              = 0.75f;
    /// <summary> 移動アニメーションの減衰係数. </summary>
    private const float     MOVE_ANIM_DECAY = 7.5f;
    /// <summary> ブロック1ブロック分の距離（平方). </summary>
    private const float     BLOCK_1_DISTANCE_SQR_MAG        = 1.0f;

    //Animator用ハッシュ値.
    public struct ANIM
    {
        /// <summary>
        /// Hashed once so the animator setters can pass ints instead of hashing the parameter name
        /// on each call.
        /// </summary>
        public static readonly int  FLOAT_SPEED             = Animator.StringToHash("speed");
        public static readonly int  TRIG_LAND_DEADH_BY_FRONT= Animator.StringToHash("landDeathByFront");
        public static readonly int  TRIG_LAND_DEADH_BY_BACK = Animator.StringToHash("landDeathByBack");
        public static readonly int  TRIG_START_BOUND        = Animator.StringToHash("startBound");
        public static readonly int  TRIG_END_BOUND          = Animator.StringToHash("endBound");
        public static readonly int  TRIG_RESET              = Animator.StringToHash("reset");
        public static readonly int  BOOL_IS_TRACKING        = Animator.StringToHash("isTracking");
        public static readonly int  TRIG_GOAL               = Animator.StringToHash("goal");
        public static readonly int  BOOL_IS_PLAYER_GOAL     = Animator.StringToHash("isPlayerGoal");
        public static readonly int  BOOL_IS_SLIP            = Animator.StringToHash("isSlip");
        public static readonly int  TRIG_START_STUN         = Animator.StringToHash("startStun");
        public static readonly int  TRIG_END_STUN           = Animator.StringToHash("endStun");
    }

    //SE名.
    private struct SE
    {
        public const string DEFEAT              = "SE_sty_frnd_00";         //やられた.
        public const string START_TRACKING      = "SE_sty_frnd_01";         //追従開始.
        public const string SLIP                = "SE_btl_slp_00";          //滑りた.
        public const string STUN                = "SE_btl_cmn_16";          //スタン.
        public const string RESURRECTION        = "SE_btl_cmn_33";          //復活.
    }

    //各種エフェクト.
    public enum EFF
    {
        /// <summary>
        /// Indexes into effects_; MAX sets the array length.
        /// </summary>
        STUN = 0, //スタン.
        RESURRECTION,   //復活.
        MAX,
    }

    //状態.
    private struct STATE
    {
        /// <summary>
        /// Names registered with fsm_ in init; setState and isState match on these strings. The
        /// fall states are referred to by the literals "fall" and "postFall" instead.
        /// </summary>
        public const string IDLE        = "idle";           //待機.
        public const string TRACK_START = "trackStart";     //追従開始.
        public const string TRACT_IDLE  = "tracIdle";       //追従待機.
        public const string TRACK_MOVE  = "tracMove";       //追従移動.
        public const string FORCE_TRACK_MOVE    = "forceTrackMove"; //強制追従移動.
        public const string FORCE_MOVE  = "forceMove";      //強制移動.
        public const string SLIP        = "slip";           //滑り.
        public const string POST_SLIP   = "postSlip";       //滑りから追従移動へ.
        public const string STUN        = "stun";           //スタン.
        public const string DYING       = "dying";          //死んでる最中.
        public const string RESURRECTION_WAIT = "resurrectionWait"; //復活待機中.
        public const string RESURRECTION= "resurrection";   //復活中.
        public const string ENTRUST     = "entrust";        //外部指定状態.
    }

    //生成用情報.
    public struct CreateInfo
    {
        /// <summary>
        /// create builds nothing unless prefab is set. The two effect prefabs may be null, which
        /// leaves their slots empty.
        /// </summary>
        public GameObject   prefab;

        public GameObject stunEffectPrefab;
        public GameObject resurrectionEffectPrefab;

        public IntVector3   idx;
        public MapDef.DIR   dir;
    }

    //
    // メンバ変数.
    //

    //初期化情報.
    private struct InitInfo
    {
        /// <summary>
        /// Spawn cell and facing, kept for execResurrection.
        /// </summary>
        public IntVector3   idx;
        public MapDef.DIR   dir;
    }

    public  int escortTargetId      { get { return escortTargetId_; } }
    /// <summary>
    /// Id written into and removed from map elements by entryToMap/exitFromMap.
    /// </summary>
    private int escortTargetId_ = INVALID_ID;
    //各種フィールドへの参照.
    private Map                     map_    = null;
    private PlayerController        player_ = null;

    private GameObject      go_     = null;
    private Animator        anim_   = null;

    private Effect[]        effects_= null;

    private FsmSystem           fsm_ = new FsmSystem();
    private InitInfo            initInfo_       = new InitInfo();
    public  BattleDef.UNIT_TYPE unitType        { get { return BattleDef.UNIT_TYPE.ESCORT_TARGET; } }
    /// <summary>
    /// True only in DYING. During RESURRECTION_WAIT and RESURRECTION the unit reports itself as not
    /// dead.
    /// </summary>
    public  bool                isDead          { get { return fsm_.isState(STATE.DYING); } }
    public  bool                isEntrust       { get { return fsm_.isState(STATE.ENTRUST); } }
    public  IntVector3          idx             { get { return idx_; } }
    public  IntVector3          prevIdx         { get { return previdx_; } }
    private IntVector3          idx_            = IntVector3.ZERO;
    private IntVector3          previdx_        = IntVector3.ZERO;
    /// <summary>
    /// 追従対象.
    /// </summary>
    public  ITrackTarget        trackTarget     { get { return trackTarget_; } }
    private ITrackTarget        trackTarget_ = null;
    /// <summary> 後方に控えている護衛対象. </summary> 
    public EscortTarget     behindEscortTarget { get { return behindEscortTarget_; } set { behindEscortTarget_ = value; } }
    /// <summary> 後方に控えている護衛対象. </summary> 
    private EscortTarget    behindEscortTarget_ = null;
    /// <summary> 追従しているプレイヤー. </summary>
    public  Player          trackPlayer     { get { return trackPlayer_; } }
    private Player          trackPlayer_ = null;
    /// <summary>
    /// With no GameObject these return zero, identity and ZERO instead of failing.
    /// </summary>
    public  Vector3         pos             { get { return ((go_ != null) ? go_.transform.position : Vector3.zero); } }
    public  Quaternion      rot             { get { return ((go_ != null) ? go_.transform.rotation : Quaternion.identity); } }
    public  IntVector3      fixForward      { get { return ((go_ != null) ? IntVector3.fixVec(go_.transform.forward) : IntVector3.ZERO); } }
    private CommonAnimSeEventInvoker animSeEventInvoker_ = new CommonAnimSeEventInvoker();

    /// <summary>
    /// Holds only the current frame's command; update() resets it after fsm_.execute().
    /// </summary>
    private Cmd cmd_ = new Cmd();

    /// <summary>
    /// Timer shared by several states: TRACT_IDLE counts it up from 0, while STUN, DYING and
    /// RESURRECTION_WAIT count down from values their entry handlers set. Every user re-seeds it on
    /// entry, so values do not carry across states.
    /// </summary>
    private float   tmpTimer_       = 0.0f;
    /// <summary>
    /// INVALID_INDEX while no forced destination is set; execForceMove does nothing until this
    /// holds a cell.
    /// </summary>
    private IntVector3 forceMoveToIdx_   = MapDef.INVALID_INDEX;
    private Vector3 trackPlayerMoveDiffAccumulator_ = Vector3.zero; //プレイヤー最終移動ベクトル差分検知用累計ベクトル.
    /// <summary>
    /// Written at the end of update(), so while a state runs it holds the player's position from
    /// the previous frame, and the difference gives the player's per-frame movement.
    /// </summary>
    private Vector3 trackPlayerPrevPos_ = Vector3.zero; //プレイヤー最終移動ベクトル差分検知用1フレーム前座標保持用.
    /// <summary>
    /// Set by move() to its animSpeed argument and decayed toward 0 by updateAnimMoveSpeed, which
    /// writes it to the animator's speed parameter.
    /// </summary>
    private float moveAnimSpeed_ = 0.0f;

    /// <summary>
    /// Length of (0.5, 0, 0.5), about 0.707. move() uses it as the sub-step length whenever the
    /// current cell centre is not ahead.
    /// </summary>
    private static readonly float       MOVE_MIN_DISTANCE        = new Vector3( 0.5f, 0.0f, 0.5f ).magnitude;
    /// <summary>
    /// Default-constructed Bit32 shared by all instances. It is passed as the check-target argument
    /// to UnitUtility.moveDiff and slipMove.
    /// </summary>
    private static readonly Bit32       MOVE_CHECK_TARGETS      = new Bit32();

    /// <summary>
    /// 初期化.
    /// </summary>
    /// <param name="map"></param>
    /// <param name="player"></param>
    public void init( int id, Map map, PlayerController player )
    {
        escortTargetId_ = id;
        this.map_       = map;
        this.player_    = player;

        FallState fallState = new FallState();
        fallState.init( this, map_ );

        //状態遷移.
        fsm_.init
        (
            new FsmState    ( STATE.IDLE,           entryIdle,          execIdle,           null ),
            new FsmState    ( STATE.TRACK_START,    entryTrackStart,    execTrackStart,     null ),
            new FsmState    ( STATE.TRACT_IDLE,     entryTrackIdle,     execTrackIdle,      null ),
            new FsmState    ( STATE.TRACK_MOVE,     entryTrackMove,     execTrackMove,      null ),
            new FsmState    ( STATE.FORCE_TRACK_MOVE,entryForceTrackMove,execForceTrackMove,null ),
            new FsmState    ( STATE.FORCE_MOVE,     null,               execForceMove,      null ),
            new FsmState    ( STATE.SLIP,           entrySlip,          execSlip,           exitSlip ),
            new FsmState    ( STATE.POST_SLIP,      null,               execPostSlip,       null ),
            fallState,
            new FsmState    ( "postFall",           null,               execPostFall,       null ),
            new FsmState    ( STATE.STUN,           entryStun,          execStun,           null ),
            new FsmState    ( STATE.DYING,          entryDying,         execDying,          null ),
            new FsmState    ( STATE.RESURRECTION_WAIT, entryResurrectionWait, execResurrectionWait, null ),
            new FsmState    ( STATE.RESURRECTION,   null,               execResurrection,   null ),
            new FsmState    ( STATE.ENTRUST,        entryEntrust,       null,               null )
        );
    }

    /// <summary>
    /// 作成.
    /// </summary>
    /// <param name="createInfo"></param>
    /// <param name="root"></param>
    public void create( CreateInfo createInfo, Transform root )
    {
        if (createInfo.prefab == null)
        {
            return;
        }

        initInfo_.idx       = createInfo.idx;
        initInfo_.dir       = createInfo.dir;

        idx_ = createInfo.idx;
        previdx_ = idx_;

        go_     = new GameObject(ROOT_GO_NAME);

        GameObject  bodyGo      = Object.Instantiate( createInfo.prefab );
        bodyGo.transform.SetParent( go_.transform );

        EscortTargetComponent   component   = bodyGo.GetComponent<EscortTargetComponent>();
        if (component != null)
        {
            anim_ = component.anim;

            AnimEventReceiver animEventReceiver = component.animEventReciever;
            if (animEventReceiver != null) {
                animEventReceiver.registerSoundEventInvoker( animSeEventInvoker_ );
            }
        }

        effects_       = new Effect[ (int)EFF.MAX ];
        // The stun effect is a child of the unit root so it follows the unit. The resurrection
        // effect sits under the scene root instead and is moved to the spawn point when played.
        effects_[(int)EFF.STUN]          = createEffect( createInfo.stunEffectPrefab,     go_.transform );
        effects_[(int)EFF.RESURRECTION]  = createEffect( createInfo.resurrectionEffectPrefab,     root );

        if (root != null)
        {
            go_.transform.SetParent( root );
        }

        go_.transform.position = MapUtility.indexToPos( idx_ );
        // Converts the grid direction to a world offset and looks at that point, so the unit faces
        // createInfo.dir.
        go_.transform.LookAt( go_.transform.position + MapUtility.indexToPos( MapDef.getVector( createInfo.dir ) ), Vector3.up );

        entryToMap( idx_ );
    }

    /// <summary>
    /// Destroys the unit root together with its children, then each effect object in turn, and
    /// clears every reference. Map occupancy is left as it is.
    /// </summary>
    public void destroy()
    {
        if (go_ != null)
        {
            UnityEngine.Object.Destroy( go_ );
            go_ = null;
        }

        anim_ = null;

        if (effects_ != null)
        {
            for( int i = 0; i < effects_.Length; i++)
            {
                Effect effect = effects_[i];
                if (effect == null)
                {
                    continue;
                }

                UnityEngine.Object.Destroy(effect.gameObject);
                effects_[i] = null;
            }
            effects_ = null;
        }
    }

    /// <summary>
    /// Tears down the visuals, then enters IDLE and runs it once. With anim_ and go_ cleared,
    /// entryIdle's animator calls do nothing and execIdle returns at its first check.
    /// </summary>
    public void reset()
    {
        this.destroy();

        fsm_.setState( STATE.IDLE );
        fsm_.execute();
    }

    /// <summary>
    /// Stored until the next update(), which consumes it and then resets it.
    /// </summary>
    public void command( Cmd cmd )
    {
        cmd_ = cmd;
    }

    /// <summary>
    /// Touches only the animator speed; the state machine keeps running whenever update() is
    /// called.
    /// </summary>
    public void pause()
    {
        this.setAnimSpeed( 0.0f );
    }

    public void resume()
    {
        this.setAnimSpeed( 1.0f );
    }

    /// <summary>
    /// The order matters: states read cmd_ and trackPlayerPrevPos_ from this frame's input and the
    /// previous frame's player position, and only then are both refreshed.
    /// </summary>
    public void update()
    {
        fsm_.execute();

        cmd_.reset();

        if (trackPlayer_ != null)
        {
            trackPlayerPrevPos_ = trackPlayer_.pos;
        }
    }

    /// <summary>
    /// Does nothing in states that are not tracking or are driven externally. updateByMap runs
    /// first, so a fall or death found at this point takes priority and the tracking links stay in
    /// place. Otherwise the unit detaches from the unit in front, ends any follower that tracks the
    /// same player, and clears its references. Exec handlers pass false so that fsm_.execute() is
    /// not entered again from inside a state handler.
    /// </summary>
    public void forceEndTracking(bool changeImmediately = true)
    {
        if ( fsm_.isState( STATE.IDLE ) || fsm_.isState( STATE.DYING ) || fsm_.isState( STATE.RESURRECTION_WAIT )  || fsm_.isState( STATE.RESURRECTION ) || fsm_.isState( STATE.ENTRUST ) )
        {
            return;
        }

        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm_ ) )
        {
            return;
        }

        fsm_.setState( STATE.IDLE );

        if (trackTarget_ != null)
        {
            trackTarget_.behindEscortTarget = null;
        }

        forceEndBehind();

        trackPlayer_ = null;
        trackTarget_ = null;

        // Running IDLE straight away can re-acquire a player who is still standing on the unit's
        // cells in the same call.
        if (changeImmediately)
        {
            // 即時に切り替える.
            fsm_.execute();
        }
    }

    /// <summary>
    /// Refuses, returning false, when already entrusted, stunned, dying or respawning; falling
    /// states are not excluded. The tracking references are kept so that endEntrust can resume
    /// following.
    /// </summary>
    public bool startEntrust()
    {
        if (fsm_.isState( STATE.ENTRUST ) || fsm_.isState( STATE.STUN ) || fsm_.isState( STATE.DYING ) || fsm_.isState( STATE.RESURRECTION_WAIT ) || fsm_.isState( STATE.RESURRECTION ))
        {
            return false;
        }

        fsm_.setState( STATE.ENTRUST );
        fsm_.execute();

        //マップ情報を削除.
        exitFromMap( idx_ );

        return true;
    }

    /// <summary>
    /// Resumes TRACT_IDLE only if both the player and target references survived, otherwise IDLE.
    /// The index is recomputed from the world position because external code may have moved the
    /// unit while it was entrusted.
    /// </summary>
    public bool endEntrust()
    {
        if (!fsm_.isState( STATE.ENTRUST ))
        {
            return false;
        }

        if (trackPlayer_ != null && trackTarget_ != null)
        {
            fsm_.setState( STATE.TRACT_IDLE );
        }
        else
        {
            fsm_.setState( STATE.IDLE );
        }

        //マップ情報を再登録.
        idx_        = MapUtility.posToIndex( go_.transform.position );
        previdx_    = idx_;

        entryToMap( idx_ );

        fsm_.execute();

        return true;
    }

    /// <summary>
    /// Moves the object. With isRecalcIndex set, occupancy moves between the cells derived from the
    /// old and new positions, but idx_ itself is left alone; setIndexWhileEntrust sets that.
    /// </summary>
    public void setPosWhileEntrust(Vector3 pos, bool isRecalcIndex = false)
    {
        if (!fsm_.isState( STATE.ENTRUST ) || go_ == null)
        {
            return;
        }

        IntVector3 prevIdx  = MapUtility.posToIndex( go_.transform.position );
        go_.transform.position = pos;

        if (!isRecalcIndex)
        {
            return;
        }

        IntVector3 nextIdx = MapUtility.posToIndex( pos );
        if (prevIdx == nextIdx)
        {
            return;
        }

        exitFromMap( prevIdx );
        entryToMap( nextIdx );
    }

    /// <summary>
    /// Changes idx_ only. No occupancy update happens, and endEntrust recomputes idx_ from the
    /// position anyway.
    /// </summary>
    public void setIndexWhileEntrust(IntVector3 idx)
    {
        if (!fsm_.isState( STATE.ENTRUST ) || go_ == null)
        {
            return;
        }

        this.idx_ = idx;
    }

    public void setForwardWhileEntrust(IntVector3 dir)
    {
        if (!fsm_.isState( STATE.ENTRUST ) || go_ == null)
        {
            return;
        }

        go_.transform.forward = MapUtility.indexToPos( dir );
    }

    public void setRotWhileEntrust(Quaternion rot)
    {
        if (!fsm_.isState( STATE.ENTRUST ) || go_ == null)
        {
            return;
        }

        go_.transform.rotation = rot;
    }

    public void setAnimTriggerWhileEntruct(int triggerId)
    {
        if (!fsm_.isState( STATE.ENTRUST ))
        {
            return;
        }

        this.setAnimTrigger( triggerId );
    }

    public void setAnimBoolWhileEntruct(int paramId, bool isEnabled)
    {
        if (!fsm_.isState( STATE.ENTRUST ))
        {
            return;
        }

        this.setAnimBool( paramId, isEnabled );
    }

    /// <summary>
    /// 外部指定による対象が外部指定状態のときの強制移動の開始.
    /// </summary>
    /// <param name="idx"></param>
    public void startForceMoveWhenEntrustTrackTarget(IntVector3 idx)
    {
        if (trackTarget_ == null || !trackTarget_.isEntrust || this.isEntrust)
        {
            return;
        }

        this.startForceMove( idx );
    }

    /// <summary>
    /// 強制移動の終了.
    /// </summary>
    public void endForceMove()
    {
        if (!fsm_.isState( STATE.FORCE_MOVE ))
        {
            return;
        }

        //強制移動先のインデックスを未指定.
        forceMoveToIdx_ = MapDef.INVALID_INDEX;
        fsm_.setState( STATE.TRACT_IDLE );
    }

    /// <summary>
    /// 絶対座標を取得.
    /// </summary>
    /// <returns></returns>
    public Vector3 getPos()
    {
        if (go_ == null)
        {
            return Vector3.zero;
        }

        return go_.transform.position;
    }

    /// <summary>
    /// With calcIndexEnable set, idx_ is recomputed, but occupancy and previdx_ are not touched.
    /// </summary>
    public void setPos(Vector3 pos, bool calcIndexEnable)
    {
        if (go_ != null)
        {
            go_.transform.position = pos;
        }

        if (calcIndexEnable)
        {
            idx_ = MapUtility.posToIndex( pos );
        }
    }

    /// <summary>
    /// Occupancy is removed for the whole fall. exitFall registers again at whatever idx_ holds
    /// when the fall ends.
    /// </summary>
    public void entryFall(FsmSystem fsm)
    {
        exitFromMap( idx_ );
    }

    public void exitFall(FsmSystem fsm)
    {
        entryToMap( idx_ );
    }

    /// <summary>
    /// True only when the destination exists, holds no standing block (either no block or a block
    /// with fallRequestFlg set) and no bomb. For example, an empty cell gives true, a cell with a
    /// normal block gives false, and a missing element gives false.
    /// </summary>
    public bool isFallable(IntVector3 dstIdx, Map.MapElement dstElem)
    {
        if (dstElem == null)
        {
            return false;
        }

        bool isFallable = (dstElem.isExistBlock && !dstElem.block.fallRequestFlg);

        return (!isFallable && !dstElem.isExistBomb( false ));
    }

    /// <summary>
    /// Plays the front-facing death landing and enters DYING.
    /// </summary>
    public void onFailedFall()
    {
        setAnimTrigger( ANIM.TRIG_LAND_DEADH_BY_FRONT );
        fsm_.setState( STATE.DYING );
    }

    // 待機.
    private void entryIdle(FsmSystem fsm)
    {
        this.setAnimFloat( ANIM.FLOAT_SPEED, 0.0f );
        moveAnimSpeed_ = 0.0f;
        this.setAnimTrigger( ANIM.TRIG_RESET );
        this.setAnimBool( ANIM.BOOL_IS_TRACKING, false );
    }

    /// <summary>
    /// Waits for a living player on the unit's cells. The target becomes the last unit of the chain
    /// that starts at that player, and this unit registers itself behind it. When that last unit is
    /// another escort, TRACK_START closes the gap first; otherwise TRACK_MOVE follows the player
    /// directly.
    /// </summary>
    private FsmSystem.ACTION execIdle(FsmSystem fsm)
    {
        // プレイヤーを追従していない.
        if ((go_ == null) || (map_ == null))
        {
            return FsmSystem.ACTION.END;
        }

        // 落下.
        if ( !checkFall(fsm) )
        {
            return FsmSystem.ACTION.END;
        }

        // プレイヤー発見したので追従状態に変更する;
        Player player = findPlayer( idx_ );
        if (player == null)
        {
            return FsmSystem.ACTION.END;
        }

        trackPlayer_ = player;
        trackTarget_ = findTarget( player );

        if (trackTarget_ != null)
        {
            playSe( SE.START_TRACKING );

            trackTarget_.behindEscortTarget = this;
        }

        if ( trackTarget_.unitType == BattleDef.UNIT_TYPE.ESCORT_TARGET )
        {
            fsm.setState( STATE.TRACK_START );
        }
        else
        {
            fsm.setState( STATE.TRACK_MOVE );
        }

        this.setAnimBool( ANIM.BOOL_IS_TRACKING, true );

        return FsmSystem.ACTION.END;
    }

    private void entryTrackStart(FsmSystem fsm)
    {
        playSe( SE.START_TRACKING );

        this.setAnimFloat( ANIM.FLOAT_SPEED, 0.0f );
        moveAnimSpeed_ = 0.0f;

        this.setAnimBool( ANIM.BOOL_IS_TRACKING, true );
    }

    // 追従開始.
    private FsmSystem.ACTION execTrackStart( FsmSystem fsm )
    {
        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 追従対象情報更新&死亡チェック.
        if ( !updateTracking( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        float moveDist = trackPlayer_.status.speed * SingletonBase<TimeAdapter>.getInstance().deltaTime;

        // プレイヤーとの間をいい感じに埋めるように移動する.
        Vector3 vec = (trackTarget_.pos - go_.transform.position).normalized;

        if ( !this.move( vec * moveDist, fsm, TRACK_MOVE_START_DISTANCE ) )
        {
            return FsmSystem.ACTION.END;
        }
float localDist = (trackTarget_.pos - go_.transform.position).sqrMagnitude;
        if (localDist <= moveDist * moveDist)
        {
            fsm.setState( STATE.TRACT_IDLE );

            //状態実行(先に追従移動に入っておいたほうが追従対象が滑りから抜けた時に無駄なフレームが一瞬ない).
            return FsmSystem.ACTION.CONTINUE;
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Starts the stillness detection from zero on every entry.
    /// </summary>
    private void entryTrackIdle( FsmSystem fsm )
    {
        trackPlayerMoveDiffAccumulator_ = Vector3.zero;
        tmpTimer_ = 0.0f;
    }

    /// <summary>
    /// Only map, fall and liveness checks run here; slippery ground is checked only in the moving
    /// states.
    /// </summary>
    private FsmSystem.ACTION execTrackIdle( FsmSystem fsm )
    {
        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 追従対象情報更新&死亡チェック.
        if ( !updateTracking( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;

        // 対象の移動差分値をならす.
        trackPlayerMoveDiffAccumulator_ += (trackPlayer_.pos - trackPlayerPrevPos_ - trackPlayerMoveDiffAccumulator_) * 0.5f;

        switch( cmd_.cmd )
        {
        case CMD.MOVE_DIFF:
            {
                // Square of one frame of player travel. For example, speed 5 and dt 0.02 give 0.1²
                // = 0.01, which is compared against squared lengths.
                float trackDiffThreshold    = Mathf.Pow( trackPlayer_.status.speed * dt, 2 );

                // The player is giving move input but hardly moving while on a different cell than
                // the target. After more than TO_APPROACH_START_TIME of this, the unit and every
                // follower behind it switch to a forced track move.
                if ( (trackTarget_.idx != idx_) && (trackPlayerMoveDiffAccumulator_.sqrMagnitude < trackDiffThreshold) )
                {
                    tmpTimer_ += dt;
                    if (tmpTimer_ > TO_APPROACH_START_TIME)
                    {
                        tmpTimer_ = 0.0f;
                        this.startForceTrackMove();
                        return FsmSystem.ACTION.END;
                    }
                }
                else
                if (trackTarget_.idx == idx_)
                {
                    if ( (trackTarget_.pos - go_.transform.position).sqrMagnitude < trackDiffThreshold )
                    {
                        trackPlayerMoveDiffAccumulator_ = Vector3.zero;
                        tmpTimer_ = 0.0f;
                    }
                }
            }
            break;
        case CMD.NONE:
            trackPlayerMoveDiffAccumulator_ = Vector3.zero;
            // 滑り対策：滑り中のプレイヤーはコマンド内の移動情報が更新されないので、NONEでもここを通す.
            tmpTimer_ = 0.0f;
            break;
        }

        this.updateAnimMoveSpeed();

        Vector3     playerPos   = trackTarget_.pos;
        Transform   myTr        = go_.transform;
        Vector3     disVec      = playerPos - myTr.position;

        //水平移動が十分近づいていた場合は追従移動を行わない.
        if (Mathf.Abs( disVec.x ) + Mathf.Abs( disVec.z ) <= TRACK_WAIT_DISTANCE_THRESHOLD)
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState( STATE.TRACK_MOVE );
        tmpTimer_ = 0;

        return FsmSystem.ACTION.CONTINUE;
    }

    private void entryTrackMove(FsmSystem fsm)
    {
    }

    // 追従移動.
    private FsmSystem.ACTION execTrackMove(FsmSystem fsm)
    {
        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 地面のギミック種類ごとの処理移行確認.
        if ( !this.updateByGroundEffectType( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 追従対象情報更新&死亡チェック.
        if (!this.updateTracking(fsm))
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;

        //移動処理を行う.
        float moveDist      = trackPlayer_.status.speed * dt;
        Vector3 disVec      = trackTarget_.pos - go_.transform.position;
        // Squared 3D distance, taken before y is cleared below, so a height difference also counts
        // toward the one-block slow-down.
        float distance      = disVec.sqrMagnitude;

        // NOTE: プレイヤーとの距離に関係なく、常に全力で近づける必要がある為.
            disVec.y    = 0.0f;
            disVec.Normalize();
            disVec      *= moveDist;

            if (cmd_.cmd == CMD.MOVE_DIFF)
            {
                disVec *= cmd_.moveDiff.magnitude;
            }

            if (distance < BLOCK_1_DISTANCE_SQR_MAG)
            {
                disVec *= distance;
            }

        // Animation speed is the input magnitude under MOVE_DIFF, otherwise 1 when there is any
        // displacement and 0 when there is none.
        if ( this.move( disVec, fsm, cmd_.cmd == CMD.MOVE_DIFF ? cmd_.moveDiff.magnitude : (disVec.sqrMagnitude > 0.0f ? 1.0f : 0.0f) ) )
        {
            this.updateAnimMoveSpeed();
        }

        Vector3 dis = go_.transform.position - trackTarget_.pos;

        float distanceY = Mathf.Abs( dis.y );
        dis.y = 0.0f;
        float distanceXZ    = dis.sqrMagnitude;

        // Tracking ends when the target is more than 1.5 above or below (unless it is entrusted),
        // or when the squared horizontal distance exceeds 4, that is, 2 units. Without move input,
        // a squared horizontal distance under 1 returns the unit to waiting.
        if ((!trackTarget_.isEntrust && distanceY > TRACK_END_HEIGHT_THRESHOLD) || distanceXZ > TRACK_END_DISTANCE_THRESHOLD)
        {
            forceEndTracking( false );
        }
        else
        if ( cmd_.cmd != CMD.MOVE_DIFF && distanceXZ < TRACK_WAIT_DISTANCE_THRESHOLD )
        {
            fsm.setState( STATE.TRACT_IDLE );
        }

        return FsmSystem.ACTION.END;
    }

    private void entryForceTrackMove(FsmSystem fsm)
    {
    }

    // 強制追従移動.
    private FsmSystem.ACTION execForceTrackMove(FsmSystem fsm)
    {
        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 地面のギミック種類ごとの処理移行確認.
        if ( !this.updateByGroundEffectType( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 追従対象情報更新&死亡チェック.
        if ( !updateTracking( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
        float moveDist = trackPlayer_.status.speed * dt;

        //対象が対象が同じ上に居る場合はプレイヤー座標、異なるかのいる場合は対象座標に移動する.
        Vector3 playerPos = trackPlayer_.idx == trackTarget_.idx ? trackPlayer_.pos : trackTarget_.pos;
        Vector3 vec = (playerPos - go_.transform.position).normalized;

        if ( !this.move( vec * moveDist, fsm, cmd_.cmd == CMD.MOVE_DIFF ? cmd_.moveDiff.magnitude : (vec.sqrMagnitude > 0.0f ? 1.0f : 0.0f) ) )
        {
            return FsmSystem.ACTION.END;
        }

        Vector3 dis = go_.transform.position - trackTarget_.pos;
        dis.y = 0.0f;
        float distance = dis.sqrMagnitude;

        this.updateAnimMoveSpeed();

        // 停止位置へ到達時の処理
        if (distance < moveDist)
        {
            fsm.setState( STATE.TRACT_IDLE );
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Moves horizontally toward the centre of forceMoveToIdx_ at the player's speed. It uses its
    /// own placement rather than move(), so no height limit applies. A block in the landing cell
    /// may substitute its impersonate index, and y snaps to the surface of the block below.
    /// </summary>
    private FsmSystem.ACTION execForceMove(FsmSystem fsm)
    {
        if ( forceMoveToIdx_ == MapDef.INVALID_INDEX )
        {
            return FsmSystem.ACTION.END;
        }

        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 追従対象情報更新&死亡チェック.
        if ( !updateTracking( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        Transform myTr      = go_.transform;
        Vector3     targetPos   = MapUtility.indexToPos( forceMoveToIdx_ );
        Vector3     vec         = (targetPos - myTr.position);
        vec.y = 0.0f;
        vec.Normalize();
        float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
        float moveDist  = trackPlayer_.status.speed * dt;
        Vector3     disVec      = vec * moveDist;

        Vector3     resultPos   = myTr.position + disVec;
        IntVector3  resultIdx   = MapUtility.posToIndex( resultPos );
        Map.MapElement elem     = map_.getMapElement( resultIdx );
        if (elem != null)
        {
            if (elem.isExistBlock)
            {
                resultIdx   = elem.block.getImpersonateIdx( resultIdx );
            }
        }

        {
            Map.MapElement elemBtm = map_.getMapElement( resultIdx - IntVector3.AXIS_Y );
            if (elemBtm != null)
            {
                if (elemBtm.isExistBlock)
                {
                    resultPos.y = elemBtm.block.getUnitOnPosY( resultPos );
                }
            }
        }

        // 回転
        if (disVec.sqrMagnitude > 0.0f)
        {
            Quaternion lookRot = myTr.rotation;
            // Turns instantly to face the step, unlike move(), which interpolates.
            lookRot.SetLookRotation( disVec );
            myTr.rotation = lookRot;
        }

        // 移動
        myTr.position   = resultPos;

        // マップ更新.
        if (idx_ != resultIdx)
        {
            exitFromMap( idx_ );

            idx_ = resultIdx;

            entryToMap( idx_ );
        }

        this.updateAnimMoveSpeed();

        //外部指定状態の場合親が低いと移動できない場合が先ほどあったので、その場合は移動が終わらないように終わっても移動し続けるようにしておく.
        bool isEntrustTarget    = (trackTarget_ != null && trackTarget_.isEntrust);
        if (!isEntrustTarget)
        {
            // 停止位置へ到達時の処理
            if ((targetPos - myTr.position).sqrMagnitude < Mathf.Pow( moveDist, 2 ))
            {
                forceMoveToIdx_ = MapDef.INVALID_INDEX;
                fsm.setState( STATE.TRACT_IDLE );
            }
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Faces the snapped direction the target faces; execSlip then slides along the unit's own
    /// facing.
    /// </summary>
    private void entrySlip(FsmSystem fsm)
    {
        playSe( SE.SLIP );

        this.setAnimBool( ANIM.BOOL_IS_SLIP, true );

        if (go_ != null)
        {
            go_.transform.forward = MapUtility.indexToPos( trackTarget_.fixForward );
        }
    }

    // 滑り.
    private FsmSystem.ACTION execSlip(FsmSystem fsm)
    {
        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        // 追従対象情報更新&死亡チェック.
        if ( !updateTracking( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        float   dt      = SingletonBase<TimeAdapter>.getInstance().deltaTime;
        var     mapSlip = this.fixForward;

        Vector3 fixDirV3  = MapUtility.indexToPos( mapSlip );
        Vector3 targetPos = go_.transform.position;
        bool slipEnd = UnitUtility.slipMove( map_, ref targetPos, fixDirV3 * trackPlayer_.status.speed * dt, MOVE_CHECK_TARGETS );

        Transform myTr      = go_.transform;
        // LookAt runs before the position is written, so the unit faces the point it is about to
        // reach.
        myTr.LookAt( targetPos );
        myTr.position       = targetPos;

        // マップ更新.
        IntVector3  nextIdx = MapUtility.posToIndex(targetPos);
        if (idx_ != nextIdx)
        {
            exitFromMap( idx_ );

            idx_ = nextIdx;

            entryToMap( idx_ );
        }

        if (!slipEnd)
        {
            if (trackTarget_ != null)
            {
                fsm.setState( STATE.TRACT_IDLE );
            }
            else
            {
                fsm.setState( STATE.IDLE );
            }
        }
        else
        {
            if (this.getGroundEffectType() == Block.EFFECT_TYPE.NORMAL)
            {
                fsm.setState( STATE.POST_SLIP );
            }
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Runs on every exit from SLIP, including to a fall or death, so the slip flag never stays
    /// set.
    /// </summary>
    private void exitSlip(FsmSystem fsm)
    {
        this.setAnimBool( ANIM.BOOL_IS_SLIP, false );
    }

    /// <summary>
    /// Keeps advancing along the facing, but clamps each horizontal axis at the current cell's
    /// centre when the step would pass it in the direction of travel. For example, heading +x with
    /// the centre at x 3, position 2.95 and step 0.1 give 3.05, which is clamped to 3 and ends the
    /// slide.
    /// </summary>
    private FsmSystem.ACTION execPostSlip(FsmSystem fsm)
    {
        // マップからの落下or死亡チェック.
        if ( !this.updateByMap( fsm ) )
        {
            return FsmSystem.ACTION.CONTINUE;
        }

        Vector3 blockPos    = MapUtility.indexToPos( idx );
        Vector3 currentDir  = MapUtility.indexToPos( this.fixForward );

        Vector3 velocity    = currentDir * trackPlayer_.status.speed * SingletonBase<TimeAdapter>.getInstance().deltaTime;

        Vector3 restrictedVelocity = this.pos + velocity;
        bool slipEnd = false;

        if ( ( restrictedVelocity.z > blockPos.z && velocity.z > 0)
          || ( restrictedVelocity.z < blockPos.z && velocity.z < 0) )
        {
            restrictedVelocity.z = blockPos.z;
            slipEnd = true;
        }

        if ( ( restrictedVelocity.x > blockPos.x && velocity.x > 0)
          || ( restrictedVelocity.x < blockPos.x && velocity.x < 0) )
        {
            restrictedVelocity.x = blockPos.x;
            slipEnd = true;
        }

        go_.transform.LookAt( restrictedVelocity );
        go_.transform.position = restrictedVelocity;

        if (slipEnd)
        {
            if (trackTarget_ != null)
            {
                fsm_.setState( STATE.TRACT_IDLE );
            }
            else
            {
                fsm_.setState( STATE.IDLE );
            }
        }

        return FsmSystem.ACTION.END;
    }

    // 落下後はスタンへ移行.
    private FsmSystem.ACTION execPostFall(FsmSystem fsm)
    {
        fsm.setState( STATE.STUN );

        return FsmSystem.ACTION.END;
    }

    // スタン.
    private void entryStun(FsmSystem fsm)
    {
        PlayerDefData data = SingletonBase<DefineManager>.getInstance().playerDef;

        tmpTimer_  = data.stunWait;

        playSe( SE.STUN );
        playEffect( EFF.STUN );

        setAnimTrigger( ANIM.TRIG_START_STUN );
    }

    /// <summary>
    /// Once the countdown runs out, tracking resumes only if the target reference is still set.
    /// </summary>
    private FsmSystem.ACTION execStun(FsmSystem fsm)
    {
        tmpTimer_  -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

        if (tmpTimer_ > 0)
        {
            return FsmSystem.ACTION.END;
        }

        setAnimTrigger( ANIM.TRIG_END_STUN );

        if (trackTarget_ != null)
        {
            fsm_.setState( STATE.TRACT_IDLE );
        }
        else
        {
            fsm_.setState( STATE.IDLE );
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Unlinks from the unit in front only if that unit still points back at this one, and ends
    /// tracking for a follower whose target is this unit; that forceEndTracking cascades further
    /// back through forceEndBehind. Occupancy is removed for the whole time the unit is dead.
    /// </summary>
    private void entryDying(FsmSystem fsm)
    {
        if (trackTarget_ != null)
        {
            if (trackTarget_.behindEscortTarget == this)
            {
                trackTarget_.behindEscortTarget = null;
            }
        }

        if (behindEscortTarget_ != null)
        {
            if (behindEscortTarget_.trackTarget == this)
            {
                behindEscortTarget_.forceEndTracking();
            }
        }

        trackPlayer_ = null;
        trackTarget_ = null;
        behindEscortTarget_ = null;

        tmpTimer_ = SingletonBase<DefineManager>.getInstance().escortTargetDef.dyingTime;

        exitFromMap( idx_ );

        playSe( SE.DEFEAT );
    }

    /// <summary>
    /// The death animation set by the caller plays during this countdown; afterward the unit hides
    /// and waits to respawn.
    /// </summary>
    private FsmSystem.ACTION execDying(FsmSystem fsm)
    {
        tmpTimer_ -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (tmpTimer_ <= 0.0f)
        {
            fsm_.setState( STATE.RESURRECTION_WAIT );
            return FsmSystem.ACTION.END;
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Hides the whole unit, body and stun effect included, for the respawn wait.
    /// </summary>
    private void entryResurrectionWait(FsmSystem fsm)
    {
        tmpTimer_ = SingletonBase<DefineManager>.getInstance().escortTargetDef.respawnWaitTime;
        if (go_ != null)
        {
            go_.SetActive( false );
        }
    }

    /// <summary>
    /// Shows the unit again, then enters RESURRECTION, which places it back at its spawn.
    /// </summary>
    private FsmSystem.ACTION execResurrectionWait(FsmSystem fsm)
    {
        tmpTimer_ -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (tmpTimer_ > 0.0f)
        {
            return FsmSystem.ACTION.END;
        }

        if (go_ != null)
        {
            go_.SetActive( true );
        }

        fsm.setState( STATE.RESURRECTION );

        return FsmSystem.ACTION.CONTINUE;
    }

    // 復活.
    private FsmSystem.ACTION execResurrection(FsmSystem fsm)
    {
        Vector3 pos = MapUtility.indexToPos( initInfo_.idx );

        if (go_ != null)
        {
            go_.transform.position  = pos;
            go_.transform.forward   = MapUtility.indexToPos( MapDef.getVector( initInfo_.dir ) );
        }

        playEffect( EFF.RESURRECTION, pos );

        playSe( SE.RESURRECTION );

        idx_        = initInfo_.idx;
        previdx_    = idx_;

        entryToMap( idx_ );

        fsm.setState( STATE.IDLE );
        
        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Stops the run animation; an external controller drives the unit from here until endEntrust.
    /// </summary>
    private void entryEntrust(FsmSystem fsm)
    {
        this.setAnimFloat( ANIM.FLOAT_SPEED, 0.0f );
        moveAnimSpeed_ = 0.0f;
    }


    /// <summary>
    /// Returns null when prefab is null or the instance has no Effect component.
    /// </summary>
    private Effect createEffect(GameObject prefab, Transform root)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject go = Object.Instantiate( prefab );
        if (go == null)
        {
            return null;
        }

        if (root != null)
        {
            go.transform.SetParent( root );
        }

        return go.GetComponent<Effect>();
    }

    /// <summary>
    /// Splits the displacement into sub-steps so that each pass through UnitUtility.moveDiff
    /// crosses at most about one cell. If any sub-step lands more than
    /// ENABLE_TRACK_MOVE_HEIGHT_THRESHOLD above or below the start, nothing is applied and false is
    /// returned. A zero vector skips the loop, keeps the position and still returns true.
    /// </summary>
    private bool move(Vector3 vec, FsmSystem fsm, float animSpeed)
    {
        Transform myTr      = go_.transform;
        Vector3     startPos    = myTr.position;

        Vector3     resultPos   = startPos;
        IntVector3  resultIdx   = idx_;

        Vector3 currentPos      = startPos;

        //ブロック入り口までと、ブロック間移動で最低移動する距離を求める.
        Vector3 normVec         = vec.normalized;
        float       targetDist      = vec.magnitude;

        while (targetDist > 0.0f)
        {
            //今の座標から次に移動できるブロック中央位置まで取得する.
            Vector3 nextPos = MapUtility.indexToPos( MapUtility.posToIndex(currentPos) );

            //先ほど取得した座標から進行方向ベクトルで進む距離を求める.
            Vector3 diff    = nextPos - currentPos;
            // The sub-step reaches the current cell centre when that centre lies ahead, otherwise
            // MOVE_MIN_DISTANCE, and never more than what remains. For example, 0.3 remaining with
            // the centre 0.2 ahead gives steps of 0.2, then min(0.707, 0.1) = 0.1, because the
            // centre is then the unit's own position.
            float   dist    = Mathf.Min( diff.sqrMagnitude > 0.0f && Vector3.Dot( diff.normalized, normVec ) > 0.0f ? diff.magnitude : MOVE_MIN_DISTANCE, targetDist );

            //次の移動距離.
            Vector3 nextMove= normVec * dist;

            UnitUtility.moveDiff( map_, currentPos, nextMove, MOVE_CHECK_TARGETS, out resultPos, out resultIdx );

            //遷移できない高さだったなら移動を行わない.
            if (Mathf.Abs( startPos.y - resultPos.y ) > ENABLE_TRACK_MOVE_HEIGHT_THRESHOLD)
            {
                return false;
            }

            currentPos = resultPos;

            //処理済み移動量を引く.
            targetDist -= dist;
        }

        // 移動.
        myTr.position   = resultPos;

        // 回転.
        Vector3 dirVec  = resultPos - startPos;
        dirVec.y = 0.0f;
        if (dirVec.x != 0.0f || dirVec.z != 0.0f)
        {
            // Interpolation factor 20 × dt. For example, dt 0.02 turns 40% of the remaining angle
            // each frame, and any factor of 1 or more snaps.
            myTr.rotation   = Quaternion.Lerp( myTr.rotation, Quaternion.LookRotation( dirVec.normalized, Vector3.up ), ROTATE_INTERPOLATION_COEFFICIENT * SingletonBase<TimeAdapter>.getInstance().deltaTime );
        }

        // マップ更新.
        if ( idx_ != resultIdx )
        {
            exitFromMap( idx_ );

            previdx_    = idx_;
            idx_        = resultIdx;

            entryToMap( idx_ );
        }

        moveAnimSpeed_    = animSpeed;

        return true;
    }

    // 追従対象の状態更新.
    private bool updateTracking(FsmSystem fsm)
    {
        if (go_ == null || trackPlayer_ == null || trackTarget_ == null)
        {
            trackPlayer_ = null;
            trackTarget_ = null;
            fsm.setState( STATE.IDLE );
            return false;
        }

        if (trackPlayer_.isDead)
        {
            forceEndTracking( false );
            fsm.setState( STATE.IDLE );
            return false;
        }

        if (trackTarget_.isDead)
        {
            forceEndTracking( false );
            fsm.setState( STATE.IDLE );
            return false;
        }

        return true;
    }

    // マップからの落下or死亡チェック.
    private bool updateByMap(FsmSystem fsm)
    {
        if ( !isDeadByMapArea( fsm ) )
        {
            return false;
        }

        if ( !isDeadByMap( fsm ) )
        {
            return false;
        }

        if ( !this.checkFall( fsm ) )
        {
            return false;
        }

        return true;
    }

    // 死亡判定.
    private bool isDeadByMap(FsmSystem fsm)
    {
        Map.MapElement elem = map_.getMapElement( idx_ );
        if (elem == null)
        {
            return true;
        }

        if (!elem.isExistEnemies && !elem.isExplosion)
        {
            return true;
        }

        // 敵や爆発の脅威がある場合.
        IntVector3 threatDir = elem.threatDir;
        if (threatDir == IntVector3.ZERO)
        {
            // 無効な場合はランダムな方向を脅威方向とする.
            int rand = SingletonBase<RandomManager>.getInstance().range( 0, MapDef.DIRS.Length );
            threatDir = MapDef.getVector( MapDef.DIRS[rand] );
        }

        IntVector3 forward = IntVector3.fixVec( go_.transform.forward );
        int dot = IntVector3.dot( forward, threatDir );

        setAnimTrigger( dot > 0 ? ANIM.TRIG_LAND_DEADH_BY_BACK : ANIM.TRIG_LAND_DEADH_BY_FRONT );
        fsm.setState( STATE.DYING );

        return false;
    }

    // 死亡判定.
    private bool isDeadByMapArea(FsmSystem fsm)
    {
        if ((map_ != null) && map_.isValidIndex( idx_ ))
        {
            return true;
        }

		setAnimTrigger( ANIM.TRIG_LAND_DEADH_BY_BACK );
        fsm.setState( STATE.DYING );

        return false;
    }

    // 滑り判定.
    private bool updateByGroundEffectType(FsmSystem fsm)
    {
        Block.EFFECT_TYPE effectType = this.getGroundEffectType();

        switch (effectType)
        {
        case Block.EFFECT_TYPE.SLIP:
            fsm.setState( STATE.SLIP );
            return false;
        default:
            break;
        }
        return true;
    }

    // 落下判定.
    private bool checkFall(FsmSystem fsm)
    {
        var elem = map_.getMapElement( idx_ - IntVector3.AXIS_Y );
        if (elem != null && !elem.isExistBlock)
        {
            fsm.setState( "fall" );
            return false;
        }

        return true;
    }

    // 滑り判定を行う地形ギミック種類を取得する.
    private Block.EFFECT_TYPE getGroundEffectType()
    {
        if (map_ == null)
        {
            return Block.EFFECT_TYPE.NORMAL;
        }

        Map.MapElement elem = map_.getMapElement( idx_ - IntVector3.AXIS_Y );
        if (elem == null)
        {
            return Block.EFFECT_TYPE.NORMAL;
        }

        if (!elem.isExistBlock)
        {
            return Block.EFFECT_TYPE.NORMAL;
        }

        return elem.block.effectType;
    }

    /// <summary>
    /// Scans the unit's cell and the one above, checking player ids 0 through 7 in order, and
    /// returns the first present player that is not dead.
    /// </summary>
    private Player findPlayer(IntVector3 idx)
    {
        if ((map_ == null) || (player_ == null))
        {
            return null;
        }

        for (int height = 0; height < HEIGHT; height++, idx.y++)
        {
            Map.MapElement mapElement = map_.getMapElement( idx );
            if (mapElement == null || !mapElement.isExistPlayer)
            {
                continue;
            }

            for (int playerId = 0; playerId < 8; playerId++)
            {
                if (!mapElement.isExist( playerId ))
                {
                    continue;
                }

                Player player   = player_.getPlayer( playerId );
                if ((player == null) || player.isDead)
                {
                    continue;
                }

                return player;
            }
        }

        return null;
    }

    /// <summary>
    /// 追従対象が存在している場合は可能な限り先頭を辿る.
    /// </summary>
    /// <param name="trackTarget"></param>
    /// <returns></returns>
    private ITrackTarget findTarget(ITrackTarget trackTarget)
    {
        if (trackTarget == null)
        {
            return trackTarget;
        }

        while (trackTarget.behindEscortTarget != null)
        {
            trackTarget = trackTarget.behindEscortTarget;
        }

        return trackTarget;
    }

    /// <summary>
    /// 自分よりも後ろの追従参照が存在している場合はそちらも強制終了する.
    /// </summary>
    private void forceEndBehind()
    {
        if (behindEscortTarget_   == null || behindEscortTarget_.trackPlayer != trackPlayer_)
        {
            return;
        }

        //後ろから順に終了させるため、強制終了するときは共有しておく.
        //もし共有しないと、後ろの対象が参照を持っていない状態で強制終了した際に後ろの対象が参照の先ほどの対象になったままになる.
        behindEscortTarget_.forceEndTracking();
        behindEscortTarget_   = null;
    }

    /// <summary>
    /// 強制移動開始.
    /// </summary>
    /// <param name="idx"></param>
    private void startForceMove(IntVector3 idx)
    {
        forceMoveToIdx_ = idx;

        fsm_.setState( STATE.FORCE_MOVE );
    }

    /// <summary>
    /// 強制追従移動を開始.
    /// </summary>
    private void startForceTrackMove()
    {
        if (fsm_.isState( STATE.ENTRUST ) || fsm_.isState( STATE.STUN ) || fsm_.isState( STATE.DYING ) || fsm_.isState( STATE.RESURRECTION ))
        {
            return;
        }

        fsm_.setState( STATE.FORCE_TRACK_MOVE );

        if (behindEscortTarget_ != null)
        {
            behindEscortTarget_.startForceTrackMove();
        }
    }

    //
    // とりあえずこっちでAnimatorやSE、エフェクト制御を行います.
    //
    private void setAnimSpeed(float speed)
    {
        if (anim_ == null)
        {
            return;
        }

        anim_.speed = speed;
    }

    private void setAnimTrigger(int nameHash)
    {
        if (anim_ == null)
        {
            return;
        }

        anim_.SetTrigger( nameHash );
    }

    private void setAnimBool(int nameHash, bool isEnable)
    {
        if (anim_ == null)
        {
            return;
        }

        anim_.SetBool( nameHash, isEnable );
    }

    private void setAnimFloat(int nameHash, float val)
    {
        if (anim_ == null)
        {
            return;
        }

        anim_.SetFloat( nameHash, val );
    }

    /// <summary>
    /// Registers the id in the cell at idx and in the cell above it, skipping cells the map does
    /// not return. exitFromMap has to be given the same idx to undo it.
    /// </summary>
    private void entryToMap(IntVector3 idx)
    {
        if (map_ == null)
        {
            return;
        }

        for (int y = 0; y < HEIGHT; y++, idx.y++)
        {
            Map.MapElement targetElem   = map_.getMapElement( idx );
            if ( targetElem == null) {
                continue;
            }

            targetElem.entryEscortTarget( this.escortTargetId );
        }
    }

    private void exitFromMap(IntVector3 idx)
    {
        if (map_ == null)
        {
            return;
        }

        for (int y = 0; y < HEIGHT; y++, idx.y++)
        {
            Map.MapElement targetElem   = map_.getMapElement( idx );
            if ( targetElem == null ) {
                continue;
            }
            targetElem.exitEscortTarget( this.escortTargetId );
        }
    }

    private void playSe(string label)
    {
        SingletonBaseWithGameObject<SoundManager>.getInstance().play( label, -1.0f );
    }

    /// <summary>
    /// Returns null after destroy(), for an index outside the array, or when the slot was never
    /// filled.
    /// </summary>
    private Effect getEffect(EFF eff)
    {
        int idx = (int)eff;
        if ((effects_ == null) || (!ArrayExtension.isValidIndex( effects_, idx )))
        {
            //不正なインデックスが指摘された場合は何も行わない.
            return null;
        }

        return effects_[ idx ];
    }

    private void playEffect(EFF eff)
    {
        Effect effect   = this.getEffect( eff );
        if (effect == null)
        {
            return;
        }

        effect.play();
    }

    /// <summary>
    /// Plays the effect and then moves it to pos; if the effect is missing, both steps are skipped.
    /// </summary>
    private void playEffect(EFF eff, Vector3 pos)
    {
        this.playEffect( eff );

        Effect effect   = this.getEffect(eff);
        if (effect == null)
        {
            return;
        }

        effect.transform.position = pos;
    }

    /// <summary>
    /// Decays 7.5 per second. For example, from 1 with dt 0.02 it drops to 0.85, and it reaches 0
    /// in about 0.133 s unless move() sets it again. When it is already 0 nothing is written, so
    /// the parameter keeps its last value.
    /// </summary>
    private void updateAnimMoveSpeed()
    {
        if ( moveAnimSpeed_ <= 0.0f )
        {
            return;
        }

        moveAnimSpeed_  = Mathf.Max(0.0f, moveAnimSpeed_ - MOVE_ANIM_DECAY * SingletonBase<TimeAdapter>.getInstance().deltaTime);
        setAnimFloat( ANIM.FLOAT_SPEED, moveAnimSpeed_ );
    }
};
