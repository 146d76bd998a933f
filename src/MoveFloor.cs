/*
 * Moves a floor block along a list of waypoints, one cell step at a time, using a three-state
 * machine that preUpdate runs. init builds the route by putting the block's own starting cell in
 * front of the authored points, then picks round-trip or repeat looping. executeMoveDeterminate
 * chooses the next step and checks the cells it would enter, then requests the move, pauses, or
 * turns back. executeCheckMoveFinished waits for the block to settle on its cell, and the stop
 * state pauses for a configured time before selecting again. targetNext and turn share
 * _targetRouteIndex, _moveDir and _moveVec with the step selection.
 */
using UnityEngine;

public class MoveFloor : AbstractGimmick
{
    public enum LOOP_MODE
    {
        REPEAT = 0,
        ROUND_TRIP,
    }

    public enum MOVE_DIRECTION
    {
        FOWARD = 0,
        BACK,
    }

    public const int ROUTE_MIN = 1;

    /// <summary>
    /// init registers the states under these names, and init and the state methods pass the same
    /// strings as literals.
    /// </summary>
    public struct STATE
    {
        public const string MOVE_DETERMINATE = "moveDeterminate";
        public const string CHECK_MOVE_FINISHED = "checkMoveFinished";
        public const string STOP = "stop";
    }

    private struct SE
    {
        public const string MOVE = "SE_btl_yuka";
    }

    public override bool allowInfluenceMapNode
    {
        get
        {
            return true;
        }
    }

    public override GimmickTypedef.TYPE gimmickType
    {
        get
        {
            return GimmickTypedef.TYPE.MOVE_FLOOR;
        }
    }

    public override IntVector3 targetIndex
    {
        get
        {
            return MapDef.INVALID_INDEX;
        }
    }

    /// <summary>
    /// _routes[0] is the starting cell and the rest are the authored waypoints. It stays null when
    /// the block data has no routes, which keeps the floor idle.
    /// </summary>
    private IntVector3[] _routes;
    /// <summary>
    /// Index into _routes of the waypoint being headed for. It starts at 0, the starting cell, so
    /// the first selection advances it to 1.
    /// </summary>
    private int _targetRouteIndex;
    /// <summary>
    /// Sets which way _targetRouteIndex advances; starts as FOWARD.
    /// </summary>
    private MoveFloor.MOVE_DIRECTION _moveDir;
    private float _countDownTimer;

    private FsmSystem _fsm = new FsmSystem();

    /// <summary>
    /// Current step, with each axis clamped to -1..1, so one request moves at most one cell per
    /// axis and diagonal steps are possible.
    /// </summary>
    private IntVector3 _moveVec = IntVector3.ZERO;

    private MoveFloor.LOOP_MODE _loopMode = MoveFloor.LOOP_MODE.ROUND_TRIP;

    public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
    {
        this._fsm.init(new IFsmState[]
        {
            new FsmState("moveDeterminate", null, new FsmState.Execute(this.executeMoveDeterminate), null),
            new FsmState("checkMoveFinished", null, new FsmState.Execute(this.executeCheckMoveFinished), null),
            new FsmState("stop", new FsmState.Entry(this.entryStop), new FsmState.Execute(this.executeStop), null)
        });
        // Selection runs first. With no routes it ends on every frame without changing state.
        this._fsm.setState("moveDeterminate");
        IntVector3[] moveFloorRoutes = info.blockData.moveFloorRoutes;
        if (moveFloorRoutes != null)
        {
            // Example: authored points B and C on a block at A give routes A, B, C.
            this._routes = new IntVector3[moveFloorRoutes.Length + 1];
            this._routes[0] = index;
            ArrayUtility.setRange<IntVector3, IntVector3>(ref this._routes, 1, info.blockData.moveFloorRoutes);
            this._loopMode = MoveFloor.LOOP_MODE.ROUND_TRIP;
            // A route whose last point returns to the start cell is treated as a loop, so A, B, C,
            // A repeats instead of reversing.
            if (this._routes[0] == this._routes[this._routes.Length - 1])
            {
                this._loopMode = MoveFloor.LOOP_MODE.REPEAT;
            }
        }
        base.init(info, blockProperty, effectType, index, controllers);
    }

    private FsmSystem.ACTION executeMoveDeterminate(FsmSystem fsm)
    {
        if (this._routes == null)
        {
            return FsmSystem.ACTION.END;
        }
        // An index out of range ends here and leaves the state unchanged.
        if (!this._routes.isValidIndex(this._targetRouteIndex))
        {
            return FsmSystem.ACTION.END;
        }
        // Saved so that reaching a waypoint during this call can be detected below and turned into
        // a pause.
        int targetRouteIndex = this._targetRouteIndex;
        // The floor already stands on its target, so it advances to the next waypoint before
        // computing the step.
        if (this._routes[this._targetRouteIndex] == this.index)
        {
            this.targetNext();
        }
        // Example: a difference of (3, 0, -2) from the current cell to the target yields a step of
        // (1, 0, -1).
        this._moveVec = this.clampIntVector3(this._routes[this._targetRouteIndex] - this.index, new IntVector3(-1, -1, -1), new IntVector3(1, 1, 1));
        // A zero step leaves the machine in this state, so it retries on the next frame.
        if (this._moveVec.sqrtMagnitude == 0)
        {
            return FsmSystem.ACTION.END;
        }
        bool isBlocked = false;
        // For level or downward steps, each occupied cell's destination must exist in the map and
        // hold nothing but this block: no other block, bomb, enemy, item or player, and no pressed
        // flag.
        if (this._moveVec.y <= 0)
        {
            for (int i = 0; i < this.indexCount; i++)
            {
                IntVector3 containIndex = this.getContainIndex(i);
                Map.MapElement mapElement = this.getMapElement(containIndex + this._moveVec);
                if (mapElement == null)
                {
                    isBlocked = true;
                    break;
                }
                if (mapElement.block != this)
                {
                    if (mapElement.isExistBlock || mapElement.isExistBomb(false) || mapElement.isExistEnemies || mapElement.isExistItem || mapElement.isExistPlayer || mapElement.isPressed)
                    {
                        isBlocked = true;
                        break;
                    }
                }
            }
        }
        else
        {
            // Upward steps push whatever stands on the floor. Each column is scanned upward from
            // every occupied cell until it reaches an empty cell or this block.
            for (int i = 0; i < this.indexCount; i++)
            {
                IntVector3 containIndex = this.getContainIndex(i);
                int distance = 1;
                bool isUnitBelow = false;
                for (;;)
                {
                    // distance walks one step further along _moveVec on each pass, so the scan
                    // climbs the stack.
                    Map.MapElement mapElement = this.getMapElement(containIndex + this._moveVec * distance);
                    if (mapElement == null)
                    {
                        isBlocked = true;
                        break;
                    }
                    if (mapElement.isExistBlock)
                    {
                        if (mapElement.block == this)
                        {
                            break;
                        }
                        // A block can be carried only if it can fall, is not already moving,
                        // falling or vanishing, and has no unit beneath it in this column. A unit
                        // under a block therefore blocks the floor.
                        if (isUnitBelow || !mapElement.block.fallable || mapElement.block.moveRequestFlg || mapElement.block.fallRequestFlg || mapElement.block.isVanishing)
                        {
                            isBlocked = true;
                            break;
                        }
                    }
                    else if (mapElement.isExistPlayer || mapElement.isExistEnemies || mapElement.isExistEscortTargets)
                    {
                        // Units do not block on their own; they are carried, but they make any
                        // block found higher in the column count as blocked.
                        isUnitBelow = true;
                    }
                    else
                    {
                        // An empty cell ends the column, and everything below it can be lifted.
                        break;
                    }
                    distance++;
                }
                if (isBlocked)
                {
                    break;
                }
            }
        }
        // Blocked: reverse toward the previous waypoint and pause before trying again.
        if (isBlocked)
        {
            this.turn();
            fsm.setState("stop");
            return FsmSystem.ACTION.END;
        }
        // The target advanced during this call because a waypoint was reached, so the floor pauses
        // there before starting the next leg.
        if (targetRouteIndex != this._targetRouteIndex)
        {
            fsm.setState("stop");
            return FsmSystem.ACTION.END;
        }
        GimmickDefData gimmickDef = SingletonBase<DefineManager>.getInstance().gimmickDef;
        // Only a clear step with no waypoint change reaches here, and the move is requested at the
        // configured floor speed.
        this.requestMove(this._moveVec, gimmickDef.moveFloorSpeed);
        fsm.setState("checkMoveFinished");
        return FsmSystem.ACTION.END;
    }

    private FsmSystem.ACTION executeCheckMoveFinished(FsmSystem fsm)
    {
        // Settled when the drawn position is within about 0.003 units of the cell position of
        // index, which is a squared distance of 1E-05.
        Vector3 cellPos = this.index.indexToPos();
        if ((cellPos - this.getPosition(false)).sqrMagnitude > 1E-05f)
        {
            return FsmSystem.ACTION.END;
        }
        fsm.setState("moveDeterminate");
        // After switching back to step selection this returns CONTINUE, unlike the waiting branch
        // above, which returns END.
        return FsmSystem.ACTION.CONTINUE;
    }

    private void entryStop(FsmSystem fsm)
    {
        GimmickDefData gimmickDef = SingletonBase<DefineManager>.getInstance().gimmickDef;
        // The pause length comes from the gimmick definitions and is reset on every entry, so each
        // pause runs its full time.
        this._countDownTimer = gimmickDef.moveFloorStopTime;
    }

    /// <summary>
    /// After the pause, returns to step selection so blockers are checked again before moving.
    /// </summary>
    private FsmSystem.ACTION executeStop(FsmSystem fsm)
    {
        // Counts down by the frame's delta time. The sound plays at the moment the pause ends and
        // selection resumes.
        this._countDownTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (this._countDownTimer > 0f)
        {
            return FsmSystem.ACTION.END;
        }
        fsm.setState("moveDeterminate");
        this.playSe("SE_btl_yuka");
        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Advances the target one waypoint in _moveDir and wraps it when it leaves the array. In
    /// REPEAT mode the first and last entries are the same cell, so the wrap skips the duplicate.
    /// With routes A, B, C, A going forward from index 3, index 4 wraps to 1 (B); going back from
    /// 0, index -1 wraps to 2 (C).
    /// </summary>
    private void targetNext()
    {
        this.incrementTargetIndex();
        if (this._routes == null)
        {
            return;
        }
        if (!this._routes.isValidIndex(this._targetRouteIndex))
        {
            if (this._loopMode == MoveFloor.LOOP_MODE.REPEAT)
            {
                this._targetRouteIndex = ((this._targetRouteIndex >= 0) ? this._targetRouteIndex : (this._routes.Length - 1 - 1));
                this._targetRouteIndex = ((this._targetRouteIndex < this._routes.Length) ? this._targetRouteIndex : 1);
            }
            else
            {
                // Round trip: bounce back one step from either end and reverse direction. With A,
                // B, C going forward, index 3 becomes 1 and the direction becomes BACK; going
                // back, index -1 becomes 1 and the direction becomes FOWARD.
                this._targetRouteIndex = ((this._targetRouteIndex >= 0) ? this._targetRouteIndex : 1);
                this._targetRouteIndex = ((this._targetRouteIndex < this._routes.Length) ? this._targetRouteIndex : (this._routes.Length - 1 - 1));
                this._moveDir = ((this._moveDir == MoveFloor.MOVE_DIRECTION.FOWARD) ? MoveFloor.MOVE_DIRECTION.BACK : MoveFloor.MOVE_DIRECTION.FOWARD);
            }
        }
        // The step is refreshed for the new target. executeMoveDeterminate recomputes it
        // afterwards as well.
        this._moveVec = this.clampIntVector3(this._routes[this._targetRouteIndex] - this.index, new IntVector3(-1, -1, -1), new IntVector3(1, 1, 1));
    }

    /// <summary>
    /// Reverses direction first and then steps the target in the new direction, so the floor heads
    /// back to the waypoint it just left. For example, a floor moving forward toward index 2 is
    /// retargeted to index 1.
    /// </summary>
    private void turn()
    {
        this._moveDir = ((this._moveDir == MoveFloor.MOVE_DIRECTION.FOWARD) ? MoveFloor.MOVE_DIRECTION.BACK : MoveFloor.MOVE_DIRECTION.FOWARD);
        this.incrementTargetIndex();
        if (this._routes == null)
        {
            return;
        }
        if (!this._routes.isValidIndex(this._targetRouteIndex))
        {
            // If the index is out of range after turning, REPEAT wraps it to the other end and
            // ROUND_TRIP clamps it to the nearest end. Unlike targetNext, the direction is not
            // flipped a second time here.
            if (this._loopMode == MoveFloor.LOOP_MODE.REPEAT)
            {
                this._targetRouteIndex = ((this._targetRouteIndex >= 0) ? this._targetRouteIndex : (this._routes.Length - 1));
                this._targetRouteIndex = ((this._targetRouteIndex < this._routes.Length) ? this._targetRouteIndex : 0);
            }
            else
            {
                this._targetRouteIndex = ((this._targetRouteIndex >= 0) ? this._targetRouteIndex : 0);
                this._targetRouteIndex = ((this._targetRouteIndex < this._routes.Length) ? this._targetRouteIndex : (this._routes.Length - 1));
            }
        }
        this._moveVec = this.clampIntVector3(this._routes[this._targetRouteIndex] - this.index, new IntVector3(-1, -1, -1), new IntVector3(1, 1, 1));
    }

    private void incrementTargetIndex()
    {
        if (this._moveDir == MoveFloor.MOVE_DIRECTION.FOWARD)
        {
            this._targetRouteIndex++;
        }
        else
        {
            this._targetRouteIndex--;
        }
    }

    /// <summary>
    /// Clamps each axis of vec to [min, max] independently. Example with min -1 and max 1: (0, -5,
    /// 1) becomes (0, -1, 1).
    /// </summary>
    private IntVector3 clampIntVector3(IntVector3 vec, IntVector3 min, IntVector3 max)
    {
        vec.x = ((max.x <= vec.x) ? max.x : ((min.x >= vec.x) ? min.x : vec.x));
        vec.y = ((max.y <= vec.y) ? max.y : ((min.y >= vec.y) ? min.y : vec.y));
        vec.z = ((max.z <= vec.z) ? max.z : ((min.z >= vec.z) ? min.z : vec.z));
        return vec;
    }

    /// <summary>
    /// Runs the state machine once per frame, and every movement decision is made inside it.
    /// </summary>
    public override void preUpdate()
    {
        this._fsm.execute();
    }

    public override void onStartEffect()
    {
    }

    /// <summary>
    /// Does no effect work and reports COMPLETE at once; the start and end hooks are empty.
    /// </summary>
    public override AbstractGimmick.EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget)
    {
        return AbstractGimmick.EFFECT_STATUS.COMPLETE;
    }

    public override void onEndEffect()
    {
    }
}
