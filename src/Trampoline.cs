/*
 * Launches players, one enemy, one bomb and escort targets that stand on the cell above this
 * block, moving each along a Bezier arc to a landing cell found by scanning downward. The outer
 * state machine works in three steps. IDLE polls the cell above. BOUNCE raises the surface by two
 * cells for EXTEND_DURATION and advances the shared parameter _t, which moves every carried
 * target. POSTBOUNCE releases the targets and returns to IDLE. Each target kind is wrapped in a
 * nested AbstractTarget subclass that owns its curve, its entrust start and end calls, and an
 * _isFailure flag. That flag stops a target that ended on the trampoline from starting another
 * bounce until it leaves. Escort targets run their own per-target state machine from update, apart
 * from the outer one.
 */
using UnityEngine;

public class Trampoline : AbstractAttachGimmick {

    /// <summary>
    /// State names for the outer FSM: IDLE polls the upper cell, BOUNCE carries targets along their
    /// curves, and POSTBOUNCE releases them before returning to IDLE.
    /// </summary>
    private struct STATE {
        public const string IDLE     = "idle";
        public const string BOUNCE      = "bounce";
        public const string POSTBOUNCE = "postbounce";
    }

    /// <summary>
    /// Height in cells above the target column at which the landing search in searchTargetIndex
    /// starts before scanning down.
    /// </summary>
    private const int JUMP_MAX = 8;

    /// <summary>
    /// Two-cell rise of the surface while bouncing. It is also the landing used when no landing
    /// cell is found, so a target ending at upperIndex plus this vector is judged a failure.
    /// </summary>
    private static readonly IntVector3  EXTEND_VECTOR   = IntVector3.AXIS_Y * 2;
    /// <summary>
    /// Trigger set on the animator when a bounce with at least one latched target begins.
    /// </summary>
    private static readonly int         ANIMATION_HASH  = Animator.StringToHash("Move");
    /// <summary>
    /// Compared with the short name hash of animator layer 0 to tell whether the bounce animation
    /// has settled back to idle.
    /// </summary>
    static readonly         int         ANIMATOR_IDLE_STATE_HASH    = Animator.StringToHash("Trampoline_Idle");

    /// <summary>
    /// コントロールポイント１Yオフセット
    /// </summary>
    private const float BOUNCE_CTRL_POINT_1_OFFSET = 6.0f;
    /// <summary>
    /// コントロールポイント２Yオフセット
    /// </summary>
    private const float BOUNCE_CTRL_POINT_2_OFFSET = 6.0f;

    /// <summary>
    /// Step of _t per second. _t runs from 0 to 1 in 1 / 2.6 ≈ 0.385 s, so every arc finishes well
    /// inside the 0.7 s EXTEND_DURATION.
    /// </summary>
    private const float VELOCITY       = 2.6f;
    private const float VELOCITY_RATIO = -0.1f;
    private const float VELOCITY_MIN   = 2.08f;
    /// <summary>
    /// Seconds the BOUNCE state lasts before it hands over to POSTBOUNCE.
    /// </summary>
    private const float EXTEND_DURATION = 0.7f;

    private const string SE_BOUNCE = "SE_btl_trm_00";

    private PlayerController        _playerController;
    private EnemyController         _enemyController;
    private EscortTargetController  _escortTargetController;

    /// <summary>
    /// Shared curve parameter for players, enemy and bomb. It is clamped to at most 1 and starts
    /// one step below 0 when a bounce begins.
    /// </summary>
    private float                               _t;
    private float                               _velocity;
    /// <summary>
    /// Countdown of the current bounce. It is set in entryBounce and decremented in both BOUNCE and
    /// POSTBOUNCE.
    /// </summary>
    private float           _bounceTime;
    /// <summary>
    /// Latches showing that a target of that kind started its ride in the current bounce. The check
    /// methods return early while these are set, and the matching *EffectEnd methods clear them.
    /// </summary>
    private bool                                _isPlayerEntrast;
    private bool                                _isBombEntrast;
    private bool                                _isEnemyEntrast;

    private FsmSystem       _fsm                    = new FsmSystem();
    private TargetBomb      _targetBomb             = new TargetBomb();
    private TargetEnemy     _targetEnemy            = new TargetEnemy();
    /// <summary>
    /// One slot per player index, matched to _playerController.getPlayer(i) by position.
    /// </summary>
    private TargetPlayer[]  _targetPlayers;

    /// <summary>
    /// One effect per escort target. It stays null when there is no escort controller or escort
    /// list.
    /// </summary>
    private EffectEscortTarget[] _effectEscortTargets;

    public override GimmickTypedef.TYPE gimmickType {
        get { return GimmickTypedef.TYPE.TRAMPOLINE; }
    }

    /// <summary>
    /// Reports where the trampoline is acting, by priority: the carried bomb, then the enemy, then
    /// the first player slot with a target, else MapDef.INVALID_INDEX.
    /// </summary>
    public override IntVector3 targetIndex {
        get { 
            if( _targetBomb.hasTarget ) {
                return MapUtility.posToIndex( _targetBomb.position );
            }

            if( _targetEnemy.hasTarget ) {
                return MapUtility.posToIndex( _targetEnemy.position );
            }

            return getTargetPlayerPos(); 
        }
    }

    public override void init(
        Block.BlockInfo info,
        Bit32 blockProperty,
        Block.EFFECT_TYPE effectType,
        IntVector3 index,
        Block.Controllers controllers) {

        // Only BOUNCE has an entry. BOUNCE and POSTBOUNCE have exits that end rides and settle the
        // pending bomb.
        _fsm.init( new IFsmState[] {
            new FsmState ( STATE.IDLE     , null                     , new FsmState.Execute( executeIdle     ) , null                    ),
            new FsmState ( STATE.BOUNCE   , new FsmState.Entry( entryBounce  ) , new FsmState.Execute( executeBounce   ) , new FsmState.Exit( exitBounce  ) ),
            new FsmState ( STATE.POSTBOUNCE , null              , new FsmState.Execute( executePostBounce   )     , new FsmState.Exit( exitPostBounce )),
        } );

        // Registers all four kinds of unit this gimmick can act on.
        _targetType.up((int)TARGET_TYPE.ESCORT_TARGET);
        _targetType.up((int)TARGET_TYPE.PLAYER);
        _targetType.up((int)TARGET_TYPE.BOMB);
        _targetType.up((int)TARGET_TYPE.ENEMY);

        _velocity = VELOCITY;

        _playerController = controllers.player;
        _enemyController  = controllers.enemy;
        _escortTargetController = controllers.escortTarget;

        base.init( info, blockProperty, effectType, index, controllers );

        // The upper cell is the first empty cell above the highest block in this column. For
        // example, a top block at y 2 gives upperIndex.y 3.
        IntVector3 upper = index;
        upper.y = this.getTopHeihtIdxY( index.x, index.z ) + 1;
        upperIndex = upper;

        // _playerController is dereferenced without a null check, so init requires
        // controllers.player to be set.
        _targetPlayers = new TargetPlayer[_playerController.playerMax];
        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            _targetPlayers[i] = new TargetPlayer();
        }

        // Escort effects are built only when both the controller and its list exist. Otherwise
        // _effectEscortTargets stays null and update skips it.
        if ( _escortTargetController != null ) {
            var escortTargets = _escortTargetController.escortTargets;
            if ( escortTargets != null ) {
                _effectEscortTargets = new EffectEscortTarget[escortTargets.Length];
                for ( int i = 0; i < _effectEscortTargets.Length; i++ ) {
                    _effectEscortTargets[i] = new EffectEscortTarget( i, _escortTargetController, controllers.block.map, this );
                }
            }
        }

        // モデルの生成
        var upperWorldPos = MapUtility.indexToPos( upperIndex );
        // The model is placed at the world position of the upper cell rather than at the block's
        // own index.
        this.createModel(upperWorldPos);
    }

    public override void update() {
        base.update();

        // The outer FSM runs before the escort effects within each update.
        _fsm.execute();

        if ( _effectEscortTargets != null ) {
            for ( int i = 0; i < _effectEscortTargets.Length; i++ ) {
                _effectEscortTargets[i].update();
            }
        }
    }

    public override void undispBlock() {
        // Ends any ride in progress and clears the latches so no target is left entrusted when the
        // block is hidden.
        enemyEffectEnd();
        bombEffectEnd();
        playerEffectEnd();
        base.undispBlock();
    }

    /// <summary>
    /// The generic effect hooks do nothing, and onUpdateEffect reports completion at once. The
    /// bounce is driven entirely by the FSM in update.
    /// </summary>
    public override void onStartEffect() { }
    public override EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget) {
        return EFFECT_STATUS.COMPLETE;
    }

    public override void onEndEffect() { }

    public override float getUnitOnPosY(Vector3 pos) {
        IntVector3 idx = this.index;
        // Same upper cell as in init. While BOUNCE or POSTBOUNCE is active it is raised by
        // EXTEND_VECTOR, so units standing on the trampoline report a surface two cells higher.
        idx.y = getTopHeihtIdxY(idx.x, idx.z) + 1;

        if (this._fsm.isState(STATE.BOUNCE) || this._fsm.isState(STATE.POSTBOUNCE))
        {
            idx += Trampoline.EXTEND_VECTOR;
        }

        return MapUtility.indexToPos(idx).y;
    }

    /// <summary>
    /// Called when a bomb lands here. It either records the bomb as pending or launches it at once,
    /// pulling in players and an enemy on the upper cell.
    /// </summary>
    public override void onFellBomb( Bomb bomb ) {
        if ( this._blockCtrl == null ) {
            return;
        }
        Map map = this._blockCtrl.map;

        // While bouncing, or while the animator is not in its idle state (always the case when
        // there is no animator), the bomb is only recorded as a failed pending bomb.
        // exitPostBounce and requestFall deal with it later.
        if ( this._fsm.isState( STATE.BOUNCE )  ||
             this._fsm.isState( STATE.POSTBOUNCE ) ||
             !isIdleStateInAnimator()) {
            _targetBomb.setBomb( bomb, map );
            return;
        }

        if ( !this._fsm.isState( STATE.IDLE ) ) {
            return;
        }

        // Refuses the bomb when another bomb is in flight. On success the curve is already built
        // from the bomb's index and direction.
        if ( !_targetBomb.checkBomb( bomb, map ) ) {
            return;
        }

        if ( !bombEffectInit() ) {
			return;
		}

        // Sets the latch directly so entryBounce fires the animation trigger and resets _t.
        _isBombEntrast = true;

        // Players and an enemy on the upper cell are captured now so they ride the same bounce as
        // the bomb.
        if ( map.isValidIndex( upperIndex ) ) {
            Map.MapElement elem = map.getMapElement( upperIndex );
            checkPlayer( elem );
            checkEnemy( upperIndex, map, _enemyController );
        }

        _fsm.setState( STATE.BOUNCE );
        // Runs the FSM at once instead of waiting for the next update.
        _fsm.execute();
    }

    /// <summary>
    /// While raised, the trampoline refuses riders and entry of units, fire and objects. Otherwise
    /// it defers to the base rules.
    /// </summary>
    public override bool ridableUnit(MapDef.DIR dir) {
        if ( this._fsm.isState(STATE.BOUNCE) || this._fsm.isState(STATE.POSTBOUNCE) ) {
            return false;
        }

        return this.ridable;
    }

    public override bool enableEntryUnit(MapDef.DIR dir, int relativeHeight) {
        if ( this._fsm.isState(STATE.BOUNCE) || this._fsm.isState(STATE.POSTBOUNCE) ) {
            return false;
        }

        return base.enableEntryUnit(dir, relativeHeight);
    }

    public override bool enableEntryFire(MapDef.DIR dir, int firePosY) {
        if ( this._fsm.isState(STATE.BOUNCE) || this._fsm.isState(STATE.POSTBOUNCE) ) {
            return false;
        }

        return base.enableEntryFire(dir, firePosY);
    }

    public override bool enableEntryObj(MapDef.DIR dir) {
        if ( this._fsm.isState(STATE.BOUNCE) || this._fsm.isState(STATE.POSTBOUNCE) ) {
            return false;
        }

        return base.enableEntryObj(dir);
    }

    /// <summary>
    /// Each frame, checks the upper cell and starts a bounce when a player, the enemy or a bomb can
    /// be launched. Every early exit leaves the FSM in IDLE.
    /// </summary>
    private FsmSystem.ACTION executeIdle(FsmSystem fsm) {
        Map map = _blockCtrl.map;
        bool isActive = false;

        if ( !map.isValidIndex( upperIndex ) ) {
            return FsmSystem.ACTION.END;
        }

        Map.MapElement elem = map.getMapElement( upperIndex );
        if( elem == null ) {
            return FsmSystem.ACTION.END;
        }

        // 天井にブロックがあったら抜ける
        if ( elem.isExistBlock ) {
            return FsmSystem.ACTION.END;
        }

        // The |= operator lets all three checks run even after one succeeds, so every eligible
        // target joins the same bounce.
        isActive |= checkPlayer( elem );
        isActive |= checkEnemy(   upperIndex, map, _enemyController );
        // A bomb may launch only when a player is already riding this bounce or no target is
        // flagged as failed. Otherwise checkBomb marks the bomb failed and it stays put.
        isActive |= checkBomb(    elem, map, _isPlayerEntrast || !isAnyFailure() );

        if ( !isActive ) {
            return FsmSystem.ACTION.END;
        }

        _fsm.setState( STATE.BOUNCE );
        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Plays the bounce sound and starts the 0.7 s countdown on every entry. The animation trigger
    /// and the _t reset happen only when an animator exists and a target has latched; otherwise _t
    /// keeps its earlier value.
    /// </summary>
    private void entryBounce(FsmSystem fsm) {
        playSe( SE_BOUNCE );
        _bounceTime = EXTEND_DURATION;

        if ( animator == null ) {
            return;
        }

        bool isEntrust = false;
        isEntrust |= _isEnemyEntrast;
        isEntrust |= _isBombEntrast;
        isEntrust |= _isPlayerEntrast;
        if (isEntrust) {
            animator.SetTrigger( ANIMATION_HASH );
            // Starting one step below zero makes the first executeBounce step bring _t to 0. For
            // example, 2.6 × 1/60 ≈ 0.043 is subtracted here and added back on the first frame.
            _t = ( -_velocity * TimeAdapter.getInstance().deltaTime );
        }     
    }

    private FsmSystem.ACTION executeBounce(FsmSystem fsm) {
        float deltaTime = TimeAdapter.getInstance().deltaTime;

        _bounceTime -= deltaTime;

        // The switch to POSTBOUNCE does not return early, so this frame still advances the curve.
        if ( _bounceTime < 0.0f ) {
            fsm.setState( STATE.POSTBOUNCE );   
        } 

        Map map = _blockCtrl.map;        
        // Once _t reaches 1 the targets stop being updated. Each target ends its own ride when it
        // sees t at 1.
        if( _t < 1.0f ) {
            _t += ( _velocity * deltaTime );
            _t = Mathf.Min(_t, 1.0f);
            _targetEnemy.effectUpdate( _t, map );
            _targetBomb.effectUpdate( _t, map );
            if ( _targetPlayers != null ) {
                for ( int i = 0; i < _targetPlayers.Length; i++ ) {
                    _targetPlayers[i].effectUpdate( _t, map );
                }
            }
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Ends every ride with upperIndex as the base and clears the latches. A target still mid-arc
    /// is released where it is, and one standing on the raised surface is marked failed.
    /// </summary>
    private void exitBounce(FsmSystem fsm) {
        enemyEffectEnd();
        bombEffectEnd();
        playerEffectEnd();
    }

    /// <summary>
    /// _bounceTime is already below zero when BOUNCE hands over, so the first pass here runs
    /// postBounceUpdate once and then returns to IDLE.
    /// </summary>
    private FsmSystem.ACTION executePostBounce( FsmSystem fsm ) {
        postBounceUpdate();

        _bounceTime -= TimeAdapter.getInstance().deltaTime;
        if ( _bounceTime < 0.0f ) {
            _fsm.setState( STATE.IDLE );
        }
        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// exitPostBounce may turn a bomb left on the raised surface into the pending bomb. requestFall
    /// then makes it fall as the surface drops, so the order of these two calls matters.
    /// </summary>
    private void exitPostBounce( FsmSystem fsm ) {
        _targetBomb.exitPostBounce( upperIndex );
        _targetBomb.requestFall( upperIndex );
    }

    /// <summary>
    /// Returns true if the enemy already rides this bounce. Otherwise it returns true only when an
    /// enemy is found on the upper cell and accepts entrust.
    /// </summary>
    public bool checkEnemy( IntVector3 upperIndex, Map map, EnemyController enemyCtrl ) {
        if ( _isEnemyEntrast ) {
            return true;
        }

        if ( !_targetEnemy.checkEnemy( upperIndex, map, enemyCtrl ) ) {
            return false;
        }

        _isEnemyEntrast = enemyEffectInit();

        return _isEnemyEntrast;
    }

    /// <summary>
    /// Same latch pattern as checkEnemy. isEnableExtend false makes a present bomb fail instead of
    /// launching.
    /// </summary>
    public bool checkBomb( Map.MapElement upperElem, Map map, bool isEnableExtend ) {
        if ( _isBombEntrast ) {
            return true;
        }

        if ( !_targetBomb.checkBomb( upperElem, map, isEnableExtend ) ) {
            return false;
        }

        _isBombEntrast = bombEffectInit();

        return _isBombEntrast;
    }

    /// <summary>
    /// Captures every player on the upper cell who is not flagged as failed. If any is captured,
    /// failed players are also given a curve, and all of them are launched together.
    /// </summary>
    private bool checkPlayer( Map.MapElement upperElem ) {
        if ( _isPlayerEntrast ) {
            return true;
        }

        if ( _targetPlayers == null ) {
            return false;
        }

        bool isActive = false;
        // The loop never exits early, so every player slot is refreshed. This also clears failure
        // for players who have left the cell.
        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            if ( !_targetPlayers[i].checkPlayer( upperElem, _playerController.getPlayer( i ), i ) ) {
                continue;
            }
            isActive = true;
        }

        if ( !isActive ) {
            return false;
        }

        // A failed player cannot start a bounce, but is pulled into one started by another player
        // and launched along their facing.
        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            if ( !_targetPlayers[i].addFailurePlayer( _blockCtrl.map, _playerController.getPlayer( i ) ) ) {
                continue;
            }
        }

        // The latch is true if at least one player started entrust.
        _isPlayerEntrast = playerEffectInit();

        return _isPlayerEntrast;
    }

    private bool bombEffectInit() {
        return _targetBomb.effectInit();
    }

    /// <summary>
    /// Tries every slot and returns true if any player started. It returns false when the slots or
    /// the block controller are missing.
    /// </summary>
    private bool playerEffectInit() {
        if ( _targetPlayers == null || _blockCtrl == null ) {
            return false;
        }

        bool isActive = false;
        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            isActive |= _targetPlayers[i].effectInit( _blockCtrl.map );
        }

        return isActive;
    }

    private bool enemyEffectInit() {
        return _targetEnemy.effectInit();
    }

    /// <summary>
    /// Ends each player's ride with upperIndex as the base, so a player left at upperIndex plus two
    /// is marked failed.
    /// </summary>
    private void playerEffectEnd() {
        if ( _targetPlayers == null ) {
            return;
        }

        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            _targetPlayers[i].effectEnd( upperIndex );
        }

        _isPlayerEntrast = false;
    }

    private void bombEffectEnd() {
        _targetBomb.effectEnd( upperIndex );
        _isBombEntrast = false;
    }

    private void enemyEffectEnd() {
        _targetEnemy.effectEnd( upperIndex );
        _isEnemyEntrast = false;
    }

    /// <summary>
    /// The bomb is excluded here; it is settled in exitPostBounce. Enemy and players either keep
    /// their failure flag, if they are still on the upper cell, or are released.
    /// </summary>
    private void postBounceUpdate() {
        _targetEnemy.postBounceUpdate( upperIndex );

        if ( _targetPlayers == null ) {
            return;
        }

        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            _targetPlayers[i].postBounceUpdate( upperIndex );
        }

    }

    /// <summary>
    /// True when a player slot or escort effect is currently carrying trackTarget and is not
    /// flagged as failed. A player slot matches by reference to the held player, and an escort
    /// effect matches only while in its EFFECT state.
    /// </summary>
    private bool isExistEnableExecutTarget( ITrackTarget trackTarget ) {
        if ( _targetPlayers != null ) {
            for ( int i = 0; i < _targetPlayers.Length; i++ ) {
                var t = _targetPlayers[i];
                if ( t == null ) {
                    continue;
                }

                if ( t.isEqualExecuteTarget( trackTarget ) && t.isFailure == false ) {
                    return true;
                }

            }
        }

        if ( _effectEscortTargets != null ) {
            for ( int i = 0; i < _effectEscortTargets.Length; i++ ) {
                var t = _effectEscortTargets[i];
                if ( t == null ) {
                    continue;
                }

                if ( t.isEqualExecuteTarget( trackTarget ) && t.isFailure == false ) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the index of the first player slot holding a target, else MapDef.INVALID_INDEX.
    /// </summary>
    private IntVector3 getTargetPlayerPos() {
        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            if ( _targetPlayers[i] == null || !_targetPlayers[i].hasTarget ) {
                continue;
            }

            return MapUtility.posToIndex( _targetPlayers[i].position );
        }

        return MapDef.INVALID_INDEX;
    }

    /// <summary>
    /// True if any player, the enemy or the bomb carries a failure flag. executeIdle uses this to
    /// hold back bomb launches.
    /// </summary>
    private bool isAnyFailure() {
        for ( int i = 0; i < _targetPlayers.Length; i++ ) {
            if ( _targetPlayers[i].isFailure ) {
                return true;
            }
        }

        if ( _targetEnemy.isFailure || _targetBomb.isFailure ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false without an animator, which makes onFellBomb always take the pending path.
    /// </summary>
    private bool isIdleStateInAnimator() {
        if ( animator == null ) {
            return false;
        }

        return animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == ANIMATOR_IDLE_STATE_HASH;
    }

    /// <summary>
    /// Base for all carried targets. It holds one Bezier path per target, builds it from a start
    /// index and direction, and tracks whether the last ride ended in failure.
    /// </summary>
    private abstract class AbstractTarget {
        private Bezier _bezier = new Bezier();
        protected bool _isFailure = false;
        /// <summary>
        /// Occupants that stop the landing search and cut a ride short: bombs, players and enemies.
        /// </summary>
        protected static readonly Bit32 DEFAULT_CHECK_TARGET = new Bit32( new int[]{ (int)TARGET_TYPE.BOMB, (int)TARGET_TYPE.PLAYER, (int)TARGET_TYPE.ENEMY } );

        protected AbstractTarget() {

        }

        /// <summary>
        /// A target lands one cell above the block or occupant the search hits.
        /// </summary>
        protected virtual IntVector3 landingOffset {
            get {
                return IntVector3.AXIS_Y * 1;
            }
        }

        public bool isFailure {
            get {
                return _isFailure;
            }
        }

        /// <summary>
        /// Builds the arc from baseIdx toward a landing cell one horizontal step along
        /// fixDirection. The first control point is 6 straight up, and the second is 6 up and one
        /// step ahead, giving a high hop that comes down onto the landing cell.
        /// </summary>
        public void initBounceCurve( IntVector3 baseIdx, IntVector3 fixDirection, Map map, Bit32 checkTarget ) {

            fixDirection.y = 0;
            IntVector3 posIdx = searchTargetIndex( baseIdx, fixDirection, map, checkTarget) ;

            var startPos = MapUtility.indexToPos( baseIdx );
            Vector3 ctrlPoint1 = Vector3.zero;
            Vector3 ctrlPoint2 = Vector3.zero;
            Vector3 endPos = MapUtility.indexToPos( posIdx );

            // World offset of one horizontal step. The second control point sits above the next
            // column.
            Vector3 fixVect = MapUtility.indexToPos(fixDirection);
            ctrlPoint1 = startPos + Vector3.up * BOUNCE_CTRL_POINT_1_OFFSET;
            ctrlPoint2 = startPos + new Vector3( fixVect.x, fixVect.y + BOUNCE_CTRL_POINT_2_OFFSET, fixVect.z );

            _bezier.setPoints( startPos, ctrlPoint1, ctrlPoint2, endPos );
        }

        protected Vector3 getBezierPoint( float t ) {
            return _bezier.getPoint( t );
        }

        /// <summary>
        /// Starts JUMP_MAX cells above the next column. For example, base (3,1,5) with direction
        /// (1,0,0) starts at (4,9,5). Without a map it falls back to two cells straight up.
        /// </summary>
        private IntVector3 searchTargetIndex( IntVector3 baseIdx, IntVector3 fixDirection, Map map, Bit32 checkTarget  ) {
            fixDirection.y = 0;
            IntVector3 idx = baseIdx + fixDirection;
            idx += IntVector3.AXIS_Y * JUMP_MAX;

            if ( map == null ) {
                return baseIdx + EXTEND_VECTOR;
            }

            idx = getHitIndex( idx, baseIdx, map, checkTarget );

            return idx;
        }

        /// <summary>
        /// Returns base plus two if the start cell is missing, blocked or holds a bomb. Otherwise
        /// it scans down. For example, from (4,9,5), a ridable block at (4,2,5) gives a landing at
        /// (4,3,5).
        /// </summary>
        private IntVector3 getHitIndex( IntVector3 targetIndex, IntVector3 baseIndex, Map map, Bit32 checkTarget  ) {
            var elem = map.getMapElement( targetIndex );
            if ( elem == null ) {
                return baseIndex + EXTEND_VECTOR;
            }

            if ( elem.isExistBlock || elem.isExistBomb() ) {
                return baseIndex + EXTEND_VECTOR;
            }

            // The loop ends only through a return: at a missing element, a block, or an occupant
            // named in checkTarget.
            while (true) {
                targetIndex.y--;

                var t = map.getMapElement( targetIndex );
                if ( t == null ) {
                    return baseIndex + EXTEND_VECTOR;
                }

                // A non-ridable block under the arc cancels the jump, and the target goes straight
                // up two cells instead.
                if ( t.isExistBlock ) {
                    Block block = t.block;
                    if ( isRidableBlock( block ) ) {
                        return getOffsetIndex( targetIndex );
                    }

                    return baseIndex + EXTEND_VECTOR;
                }

                // An occupied cell counts as a floor, and the target lands one cell above the
                // occupant.
                if ( checkTarget.isUp( (int)TARGET_TYPE.BOMB )   && t.isExistBomb() ||
                     checkTarget.isUp( (int)TARGET_TYPE.PLAYER ) && t.isExistPlayer ||
                     checkTarget.isUp( (int)TARGET_TYPE.ENEMY )  && t.isExistEnemies
                ) {
                    return getOffsetIndex( targetIndex );
                }
            }

        }

        /// <summary>
        /// Subclasses override which ridability flag applies. Hell blocks count as ridable for
        /// every target kind.
        /// </summary>
        protected virtual bool isRidableBlock( Block block ) {
            if ( block == null ) {
                return false;
            }

            return block.isBlockRidable || block.isHell;
        }

        /// <summary>
        /// Checks whether the cell containing a curve point holds an occupant named in checkTarget.
        /// Callers use this to stop a ride early.
        /// </summary>
        protected bool isExist( Vector3 position, Map map, Bit32 checkTarget ) {
            IntVector3 idx = MapUtility.posToIndex( position );
            Map.MapElement elem = map.getMapElement( idx );

            return  checkTarget.isUp( (int)TARGET_TYPE.BOMB )   && elem.isExistBomb()  ||
                    checkTarget.isUp( (int)TARGET_TYPE.PLAYER ) && elem.isExistPlayer ||
                    checkTarget.isUp( (int)TARGET_TYPE.ENEMY )  && elem.isExistEnemies;
        }

        /// <summary>
        /// Adds landingOffset, so overriding that property moves every landing at once.
        /// </summary>
        protected IntVector3 getOffsetIndex( IntVector3 targetIndex ) {
            return targetIndex + landingOffset;
        }
    }

    /// <summary>
    /// One player slot. _player is held while the player stands on or rides the trampoline, and is
    /// dropped when they leave or fail to start.
    /// </summary>
    private class TargetPlayer : AbstractTarget {
        /// <summary>
        /// Used for both the landing search and the mid-flight check in place of
        /// DEFAULT_CHECK_TARGET.
        /// </summary>
        private static readonly Bit32 PLAYER_CHECK_TARGET = new Bit32();

        private Player _player;
        private bool _isEntrust;
        public TargetPlayer() { }

        public Vector3 position {
            get {
                return _player == null ? Vector3.zero : _player.pos;
            }
        }

        public bool hasTarget {
            get {
                return _player != null;
            }
        }

        /// <summary>
        /// Starts a player's ride. The direction comes from their last step, and their facing is
        /// used when there was no step.
        /// </summary>
        public bool effectInit( Map map ) {
            if ( _player == null ) {
                return false;
            }

            // A player with no previous index who is not already failed is marked failed and not
            // launched. Failed players pulled in by addFailurePlayer skip this check.
            if ( !_isFailure && _player.prevIdx == MapDef.INVALID_INDEX ) {
                _isFailure = true;
                return false;
            }

            var target = _player.idx;

            // Horizontal step from the last index. For example, idx (4,3,6) with prevIdx (3,3,6)
            // gives (1,0,0), so the player lands one column toward +x.
            var landing = target - _player.prevIdx;
            landing.y = 0;
            if ( _player.prevIdx == MapDef.INVALID_INDEX || ( landing.x == 0 && landing.z == 0 ) ) {
                landing = _player.fixForward;
            }

            initBounceCurve( target, landing, map, PLAYER_CHECK_TARGET );

            // The player must be on the floor and accept entrust. Otherwise the slot lets go of
            // them.
            if ( !_player.isInfulenceTheFloor() || !_player.startEntrust( true ) ) {
                _player = null;
                return false;
            }

            _player.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_START_BOUND );
            _player.setForwardWhileEntrust( MapUtility.indexToPos( landing ) );
            _player.playVoice( Player.VOICE_TYPE.JUMP );

            var behindEscortTarget = _player.behindEscortTarget;
            if ( behindEscortTarget != null ) {
                // An escort target following this player is told to move toward the launch cell.
                behindEscortTarget.startForceMoveWhenEntrustTrackTarget( target );
            }

            _isEntrust = true;
            return true;
        }

        /// <summary>
        /// Moves the player to the curve point for t. If that point is occupied, the ride ends
        /// early at the player's current cell; otherwise it ends at the curve's endpoint.
        /// </summary>
        public void effectUpdate( float t, Map map ) {

            if ( _player == null ) {
                return;
            }

            if ( !_isEntrust ) {
                return;
            }

            Vector3 pos = getBezierPoint( t );

            if ( isExist( pos, map, PLAYER_CHECK_TARGET) ) {
                var p = _player.pos;
                var i = MapUtility.posToIndex( p );
                effectEnd( i );
                return;
            }

            _player.setPosWhileEntruct( pos );

            if ( t >= 1.0f ) {
                IntVector3 idx = MapUtility.posToIndex( pos );
                effectEnd( idx );
            }
        }

        /// <summary>
        /// Ends entrust, plays the landing effect and lets the player set off any bomb in their
        /// cell. Calls are ignored unless a ride is in progress.
        /// </summary>
        public void effectEnd( IntVector3 baseIndex ) {
            if ( _player == null ) {
                return;
            }

            if ( !_isEntrust ) {
                return;
            }

            _player.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_END_BOUND );
            // Failure means the player ends two cells above baseIndex. For example, with
            // upperIndex (4,3,6) as the base, that is (4,5,6), the raised surface.
            _isFailure = MapUtility.posToIndex( _player.getPos() ) == ( baseIndex + EXTEND_VECTOR );
            _player.playEffectWhenEntrust( Player.EFF.LANDING );
            _player.endEntrust( true );
            _player.tryBombExplosionInCurrentElem();
            _isEntrust = false;
        }

        /// <summary>
        /// A player still on the upper cell stays failed and held. Anyone who has moved is
        /// released.
        /// </summary>
        public void postBounceUpdate( IntVector3 baseIndex ) {
            if ( _player == null ) {
                return;
            }

            _isFailure = _player.idx == baseIndex;
            if ( !_isFailure ) {
                _player = null;
            }
        }

        /// <summary>
        /// Leaving the upper cell clears failure and the slot. A failed player still on the cell is
        /// refused until they step off.
        /// </summary>
        public bool checkPlayer( Map.MapElement upperElem, Player player, int playerIndex ) {

            if ( player == null ) {
                return false;
            }

            if ( !upperElem.isExist( playerIndex ) ) {
                _isFailure = false;
                _player = null;
                return false;
            }

            if ( _isFailure ) {
                return false;
            }

            _player = player;

            return true;
        }

        /// <summary>
        /// Only failed slots are refilled. The curve uses the player's facing, because their last
        /// step may not lead off the trampoline.
        /// </summary>
        public bool addFailurePlayer( Map map, Player player ) {
            if ( !_isFailure ) {
                return false;
            }

            if ( player == null ) {
                return false;
            }

            _player = player;
            initBounceCurve( _player.idx, _player.fixForward, map, PLAYER_CHECK_TARGET );

            return true;
        }

        public bool isEqualExecuteTarget( ITrackTarget trackTarget ) {
            return _player == trackTarget;
        }

        /// <summary>
        /// Players use the block's ridable flag.
        /// </summary>
        protected override bool isRidableBlock( Block block ) {
            if ( block == null ) {
                return false;
            }

            return block.ridable || block.isHell;
        }
    }   // class TargetPlayer

    /// <summary>
    /// _rideBomb is the pending bomb waiting on the trampoline, and _bomb is the one in flight
    /// after effectInit promotes it.
    /// </summary>
    private class TargetBomb : AbstractTarget {
        private Bomb _bomb;
        private Bomb _rideBomb;

        private bool _isEntrust;

        public TargetBomb() { }

        public Vector3 position {
            get {
                return _bomb == null ? Vector3.zero : _bomb.pos;
            }
        }

        public bool hasTarget {
            get {
                return _bomb != null;
            }
        }

        /// <summary>
        /// Moves the pending bomb into flight if it accepts entrust. Otherwise the pending bomb is
        /// dropped.
        /// </summary>
        public bool effectInit() {
            if ( _rideBomb == null ) {
                return false;
            }

            if ( !_rideBomb.startEntrust() ) {
                _rideBomb = null;
                return false;
            }

            _bomb = _rideBomb;
            _rideBomb = null;
            _isEntrust = true;
            return true;
        }

        /// <summary>
        /// Same flow as the player version, but it checks for all default occupants and moves the
        /// bomb with setPos.
        /// </summary>
        public void effectUpdate( float t, Map map) {
            if ( _bomb == null ) {
                return;
            }

            if ( !_isEntrust ) {
                return;
            }

            Vector3 pos = getBezierPoint( t );

            if ( isExist( pos, map, DEFAULT_CHECK_TARGET ) ) {
                var p = _bomb.pos;
                var i = MapUtility.posToIndex( p );
                effectEnd( i );
                return;
            }

            _bomb.setPos( pos, true );
            if ( t >= 1.0f ) {
                IntVector3 idx = MapUtility.posToIndex( pos );
                effectEnd( idx );
            }
        }

        /// <summary>
        /// Unlike the other targets, the bomb's failure is not judged here; it is judged in
        /// exitPostBounce.
        /// </summary>
        public void effectEnd( IntVector3 baseIndex ) {
            if ( _bomb == null ) {
                return;
            }

            if ( !_isEntrust ) {
                return;
            }

            _bomb.endEntrust( true, true );
            _isEntrust = false;
        }

        /// <summary>
        /// A newly pending bomb replaces the one that flew. Otherwise a bomb left on the raised
        /// surface (base plus two) is marked failed and becomes pending so requestFall can drop it.
        /// </summary>
        public void exitPostBounce( IntVector3 baseIndex ) {
            if ( _bomb == null ) {
                return;
            }

            if ( _rideBomb != null ) {
                _bomb = null;
                return;
            }

            _isFailure = _bomb.idx == ( baseIndex + EXTEND_VECTOR );
            if ( _isFailure ) {
                _rideBomb = _bomb;
            }
            _bomb = null;
        }

        /// <summary>
        /// Polled from executeIdle. An active bomb on the upper cell launches unless it is already
        /// failed or launching is disallowed. With no active bomb there, the pending bomb and
        /// failure are cleared.
        /// </summary>
        public bool checkBomb( Map.MapElement upperElem, Map map, bool isEnableExtend ) {
            if ( upperElem.isExistBomb() && upperElem.bomb.isActive ) {

                if ( _isFailure ) {
                    return false;
                }

                if ( !isEnableExtend ) {
                    _isFailure = true;
                    return false;
                }

                _rideBomb = upperElem.bomb;
                initBounceCurve( _rideBomb.idx, _rideBomb.dir, map, DEFAULT_CHECK_TARGET );
                return true;
            }

            _rideBomb = null;
            _isFailure = false;
            return false;
        }

        /// <summary>
        /// Used by onFellBomb. While a bomb is already entrusted, the carried bomb is stored as
        /// pending and failed, and false is returned.
        /// </summary>
        public bool checkBomb( Bomb bomb, Map map ) {
            if ( bomb == null ) {
                return false;
            }

            if ( this._isEntrust ) {
                _rideBomb = _bomb;
                _isFailure = true;
                return false;
            }

            _rideBomb = bomb;
            initBounceCurve(  _rideBomb.idx, _rideBomb.dir, map, DEFAULT_CHECK_TARGET );
            return true;
        }

        /// <summary>
        /// Keeps the first pending bomb and marks it failed so it is not launched automatically.
        /// </summary>
        public void setBomb( Bomb bomb, Map map ) {
            if ( _rideBomb != null ) {
                return;
            }

            _rideBomb = bomb;
            _isFailure = true;
        }

        /// <summary>
        /// Only a pending bomb sitting exactly on the raised surface is asked to fall. Any other
        /// pending bomb is forgotten.
        /// </summary>
        public void requestFall( IntVector3 baseIndex ) {
            if ( _rideBomb == null ) {
                return;
            }

            IntVector3 tgtIdx = baseIndex + EXTEND_VECTOR;

            if ( tgtIdx == _rideBomb.idx ) {
                _rideBomb.requestFall( 0.1f );
            } else {
                _rideBomb = null;
            }

        }

        /// <summary>
        /// Bombs use the block's objRidable flag.
        /// </summary>
        protected override bool isRidableBlock( Block block ) {
            if ( block == null ) {
                return false;
            }

            return block.objRidable || block.isHell;
        }

    } // class TargetBomb


    /// <summary>
    /// At most one enemy is carried per bounce. It is chosen in checkEnemy and held while it stays
    /// on the trampoline.
    /// </summary>
    private class TargetEnemy : AbstractTarget {
        private Enemy _enemy;
        private bool _isEntrust;

        public TargetEnemy() { }

        public Vector3 position {
            get {
                return _enemy == null ? Vector3.zero : _enemy.pos;
            }
        }

        public bool hasTarget {
            get {
                return _enemy != null;
            }
        }

        public bool effectInit() {
            if ( _enemy == null ) {
                return false;
            }

            if( !_enemy.startEntrust() ) {
                _enemy = null;
                return false;
            }

            _isEntrust = true;
            return true;
        }

        public void effectUpdate( float t, Map map ) {
            if ( _enemy == null ) {
                return;
            }

            if ( !_isEntrust  ) {
                return;
            }

            Vector3 pos = getBezierPoint( t );

            if ( isExist( pos, map, DEFAULT_CHECK_TARGET ) ) {
                var p = _enemy.pos;
                var i = MapUtility.posToIndex( p );
                effectEnd( i );
                return;
            }

            _enemy.setPosWhileEntrust( pos );

            if ( t >= 1.0f ) {
                IntVector3 idx = MapUtility.posToIndex( pos );
                effectEnd( idx );
            }
        }

        public void effectEnd( IntVector3 baseIndex ) {
            if ( _enemy == null ) {
                return;
            }

            if ( !_isEntrust  ) {
                return;
            }

            // Failure means the enemy ends two cells above baseIndex, the raised surface when
            // upperIndex is the base.
            _isFailure = _enemy.idx == (baseIndex + EXTEND_VECTOR);

            _enemy.endEntrust();
            _isEntrust = false;
        }

        /// <summary>
        /// Same rule as for players: an enemy still on the upper cell stays failed, and any other
        /// is released.
        /// </summary>
        public void postBounceUpdate( IntVector3 baseIndex ) {
            if ( _enemy == null ) {
                return;
            }

            _isFailure = _enemy.idx == baseIndex;
            if ( !_isFailure ) {
                _enemy = null;
            }
        }

        /// <summary>
        /// With enemies in the upper cell, a non-failed slot takes the first present enemy whose
        /// index equals upperIndex exactly and builds its curve from the enemy's facing.
        /// </summary>
        public bool checkEnemy( IntVector3 upperIndex, Map map, EnemyController enemyCtrl ) {
            Map.MapElement upperElem = map.getMapElement( upperIndex );
            if ( upperElem == null ) {
                return false;
            }

            if( upperElem.isExistEnemies ) {

                if( _isFailure ) {
                    return false;
                }

                // enemyCtrl.enemyCount bounds the loop, and the presence bit in the map element is
                // checked before the enemy is fetched.
                for ( int i = 0; i < enemyCtrl.enemyCount; i++ ) {
                    if ( !upperElem.isExistEnemy( i ) ) {
                        continue;
                    }

                    var enemy = enemyCtrl.getEnemy( i );
                    if ( enemy == null || upperIndex != enemy.idx ) {
                        continue;
                    }

                    _enemy = enemy;
                    break;
                }

                if ( _enemy == null ) {
                    return false;
                }

                initBounceCurve( _enemy.idx, _enemy.forward, map, DEFAULT_CHECK_TARGET );

                return true;
            } 

            // A failed enemy is forgotten only once it leaves the column horizontally. Changing
            // height within the column keeps it failed.
            if ( _enemy != null && _isFailure ) {
                if ( _enemy.idx.x != upperIndex.x || _enemy.idx.z != upperIndex.z ) {
                    _enemy = null;
                    _isFailure = false;
                }
            }

            return false;
        }

        protected override bool isRidableBlock( Block block ) {
            if ( block == null ) {
                return false;
            }

            // Enemies use the block's ridable flag.
            return block.ridable || block.isHell;
        }

    } // class TargetEnemy

    /// <summary>
    /// Bounces one escort target with its own WAIT, EFFECT and POST_EFFECT cycle, driven by
    /// Trampoline.update. It uses the same VELOCITY but its own _t.
    /// </summary>
    private class EffectEscortTarget : AbstractTarget {
        /// <summary>
        /// Players are left out, so a player's cell does not stop an escort target's landing
        /// search.
        /// </summary>
        private static readonly Bit32 CHECK_TARGET = new Bit32( new int[]{ (int)TARGET_TYPE.BOMB, (int)TARGET_TYPE.ENEMY } );

        /// <summary>
        /// Index passed to getEscortTarget. It is fixed at construction.
        /// </summary>
        private readonly int _targetEscortTatgetId = -1;
        private readonly EscortTargetController _escortTarget;

        private FsmSystem _fsm = new FsmSystem();
        private float _t;
        private Map _map;
        private Trampoline _trampoline;

        public EffectEscortTarget( int targetEscortTargetId, EscortTargetController escortTarget, Map map, Trampoline trampoline ) {
            _targetEscortTatgetId = targetEscortTargetId; 
            _escortTarget = escortTarget;
            _map          = map;
            _trampoline   = trampoline;

            _fsm.init( new IFsmState[] {
                new FsmState( STATE.WAIT    , null                     , new FsmState.Execute( execWait ), null ),
                new FsmState( STATE.EFFECT, new FsmState.Entry( entryEffect ), new FsmState.Execute( execEffect ), null ),
                new FsmState( STATE.POST_EFFECT, null              , new FsmState.Execute( execPostEffect ), null)
            });
        }

        public void update() {
            _fsm.execute();
        }

        public bool isEqualExecuteTarget( ITrackTarget trackTarget ) {
            if ( !_fsm.isState( STATE.EFFECT ) ) {
                return false;
            }

            if ( _escortTarget == null ) {
                return false;
            }

            var escortTarget = _escortTarget.getEscortTarget( _targetEscortTatgetId );
            return escortTarget == trackTarget;
        }

        protected override bool isRidableBlock( Block block ) {
            if ( block == null ) {
                return false;
            }

            return block.ridable || block.isHell;
        }

        /// <summary>
        /// Waits until this escort target is within the upper cell range. Then it takes entrust,
        /// aims along the tracked target's facing, builds the curve and switches to EFFECT.
        /// </summary>
        private FsmSystem.ACTION execWait( FsmSystem fsm ) {
            if ( _map == null || _escortTarget == null || _trampoline == null ) {
                return FsmSystem.ACTION.END;
            }

            var elem = _map.getMapElement( _trampoline.upperIndex );
            // A block in the upper cell stops the bounce unless the element reports this
            // trampoline itself.
            if( elem == null || ( elem.isExistBlock && !elem.isExist( _trampoline ) ) ) {
                return FsmSystem.ACTION.END;
            }

            var escortTarget = _escortTarget.getEscortTarget( _targetEscortTatgetId );
            // Being out of range also clears failure, so an escort target that ended on the
            // trampoline can bounce again once it leaves.
            if ( escortTarget == null || !escortTarget.idx.isInEqual( _trampoline.upperIndex, _trampoline.upperIndex + EXTEND_VECTOR ) ) {
                _isFailure = false;
                return FsmSystem.ACTION.END;
            }

            if ( _isFailure ) {
                return FsmSystem.ACTION.END;
            }

            if ( !escortTarget.startEntrust() ) {
                return FsmSystem.ACTION.END;
            }

            var trackTarget = escortTarget.trackTarget;
            if ( trackTarget != null ) {
                escortTarget.setForwardWhileEntrust( trackTarget.fixForward );
            }

            // The curve is built after the forward is set, so the arc follows the tracked target's
            // facing.
            var behind = escortTarget.fixForward;
            initBounceCurve( escortTarget.idx, behind, _map, CHECK_TARGET );

            escortTarget.endForceMove();
            var behindEscortTarget = escortTarget.behindEscortTarget;
            if ( behindEscortTarget != null ) {
                behindEscortTarget.startForceMoveWhenEntrustTrackTarget( escortTarget.idx );
            }

            fsm.setState( STATE.EFFECT );

            return FsmSystem.ACTION.CONTINUE;
        }

        /// <summary>
        /// Starts one step below zero, like entryBounce. At 1/60 s per frame the step is ≈ 0.043,
        /// so _t reaches 1 about 24 frames after the first.
        /// </summary>
        private void entryEffect( FsmSystem fsm ) {
            _t = ( -VELOCITY * TimeAdapter.getInstance().deltaTime );

            var escortTarget = _escortTarget.getEscortTarget( _targetEscortTatgetId );

            if ( escortTarget != null ) {
                escortTarget.setAnimTriggerWhileEntruct( EscortTarget.ANIM.TRIG_START_BOUND );
            }
        }

        /// <summary>
        /// Moves the escort target along the curve. At t = 1 it fires the end animation and
        /// switches to POST_EFFECT.
        /// </summary>
        private FsmSystem.ACTION execEffect( FsmSystem fsm ) {

            _t = Mathf.Min( 1.0f, _t + ( VELOCITY * TimeAdapter.getInstance().deltaTime ) );

            var escortTarget = _escortTarget.getEscortTarget( _targetEscortTatgetId );
            if( escortTarget == null ) {
                return FsmSystem.ACTION.END;
            }

            escortTarget.setPosWhileEntrust( getBezierPoint( _t ) );

            if ( _t >= 1.0f ) {
                escortTarget.setAnimTriggerWhileEntruct( EscortTarget.ANIM.TRIG_END_BOUND );
                fsm.setState( STATE.POST_EFFECT );
                return FsmSystem.ACTION.CONTINUE;
            }

            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// Marks failure if the escort target landed back on the upper cell. It then ends entrust
        /// and returns to WAIT, where failure blocks another bounce until the target leaves the
        /// range.
        /// </summary>
        private FsmSystem.ACTION execPostEffect( FsmSystem fsm ) {
            var escortTarget = _escortTarget.getEscortTarget( _targetEscortTatgetId );
            if ( escortTarget == null ) {
                return FsmSystem.ACTION.END;
            }

            _isFailure = escortTarget.idx == _trampoline.upperIndex;
            escortTarget.endEntrust();

            fsm.setState( STATE.WAIT );

            return FsmSystem.ACTION.CONTINUE;
        }

        /// <summary>
        /// State names for the escort effect's own FSM. They are separate from the outer
        /// Trampoline.STATE.
        /// </summary>
        private struct STATE {
            public const string WAIT = "wait";
            public const string EFFECT = "effect";
            public const string POST_EFFECT = "postEffect";
        }

    } // class EffectEscortTarget

}
