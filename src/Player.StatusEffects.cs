/*
 * Supplies the player's individual status effects behind one IEffect contract, which the outer
 * StatusEffect class drives through start, update, postUpdate and end. The code covers the sick
 * debuffs, including one that places bombs automatically, and the skull and sick variants that
 * pass themselves to another player through a request and listener callback. It also covers a
 * fire-tolerance buff that knocks its owner back when fire reaches it, a killer buff that kills
 * touched enemies and players, and a temptation debuff that freezes the player and turns it toward
 * another player. Effects with phases run a FsmSystem of their own, and several end() methods set
 * a state and then execute the machine twice. Per-effect parameters arrive in StatusEffectOption,
 * whose option structs overlap in memory, so each effect reads only its own member.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
    //==============================
    /// <summary>ステータスエフェクトの管理クラス</summary>
    public partial class StatusEffect : IStatusEffect, IActionListener
    {
        /// <summary>
        /// Effect kinds a player can carry. NONE sits at -1 so that the real kinds count up from 0,
        /// and MAX equals the number of real kinds.
        /// </summary>
        public enum TYPE
        {
            /// <summary>
            /// Means no effect. Being negative, it can never be a valid index below MAX.
            /// </summary>
            NONE = -1,
            KILLER,
            FIRE_TOLERANCE,
            SICK,
            SKULL,
            TEMPTATION,

            /// <summary>
            /// Count of the kinds above, not a kind itself.
            /// </summary>
            MAX,
        }

        /// <summary>
        /// Callback for code that must learn when a status effect is cancelled.
        /// </summary>
        public interface IStatusEffectListener
        {
            void onCancelStatusEffect();
        }

        /// <summary>ステータスエフェクトの適用クラス</summary>
        private interface IEffect
        {
            //=============================
            StatusEffectOption option { get; }
            /// <summary>
            /// Read by the owner to see whether an effect has finished. Each effect below derives
            /// it from the state of its own machine.
            /// </summary>
            bool isEnd { get; }

            //=============================
            bool start(StatusEffectOption option);
            /// <summary>
            /// Stops the effect at once and undoes what it applied. In the concrete effects,
            /// reset() just forwards here.
            /// </summary>
            void end();
            void reset();
            /// <summary>
            /// Per-frame hook that receives the player. Temptation does its work here, while the
            /// two buffs leave it empty and work in postUpdate.
            /// </summary>
            void update(Player player);
            /// <summary>
            /// Second per-frame hook. The fire-tolerance and killer buffs drive their state
            /// machines from here.
            /// </summary>
            void postUpdate();
            /// <summary>
            /// Item hooks. The skull debuff uses them to end itself or to react to losing the
            /// skull.
            /// </summary>
            void onPlayerGetItem(ItemTypedef.TYPE itemType, bool isPosi);
            void onPlayerLostItem(ItemTypedef.TYPE itemType);

            //=============================
            bool isUsableNormalSkill();
            bool isUsableSpecialSkill();
            bool isMovable();
            bool isDirectionChangeable();
            bool isPunchable();
            bool isKickStopable();
            /// <summary>
            /// Fuse time for normal bombs while the effect is active. All three effects below
            /// return the plain putExplosionTime from bombDef.
            /// </summary>
            float getNormalBombExplosionTime();
            /// <summary>
            /// SpeedParam.INVALID is returned by effects that leave speed unchanged.
            /// </summary>
            SpeedParam getSpeedParam();
            bool isInvincibleToEnemy();
            bool isInvincibleToFire();
        }

        //=============================
        /// <summary>デバフになる感染状態</summary>
        public abstract partial class AbstractDebuffSick : IEffect, IRequestStatusEffectListener
        {
            //=============================
            public enum TYPE
            {
                /// <summary>
                /// Marks an empty SickOption; reset() writes it.
                /// </summary>
                INVALID = -1,

                /// <summary>
                /// Concrete sickness variants. MAX counts them.
                /// </summary>
                FAST_SPEED,
                SLOW_SPEED,
                AUTO_PUT_BOMB,
                CANT_PUT_BOMB,
                IMPATIENT_EXPLOSION,
                LEISURELY_EXPLOSION,

                MAX
            }

            //================
            /// <summary>個別のオプションデータ</summary>
            public struct SickOption
            {
                /// <summary>
                /// Read-only views of the values written by setParam.
                /// </summary>
                public TYPE type { get { return _type; } }
                public int startFrame { get { return _startFrame; } }

                /// <summary>
                /// Clears the struct first and then writes both fields, so no earlier value
                /// survives a partial write.
                /// </summary>
                public void setParam(TYPE type, int startFrame)
                {
                    reset();

                    _type = type;
                    _startFrame = startFrame;
                }

                /// <summary>
                /// Back to the empty state: type INVALID and start frame -1.
                /// </summary>
                public void reset()
                {
                    _type = TYPE.INVALID;
                    _startFrame = INVALID_START_FRAME;
                }

                /// <summary>
                /// Start frame of an unset option.
                /// </summary>
                const int INVALID_START_FRAME = -1;
                private TYPE _type;
                private int _startFrame;
            }

            //================
            /// <summary>個別の感染状態</summary>
            private interface ISickEffect
            {
                /// <summary>
                /// Per-sickness hooks, a smaller set than IEffect since these variants need no
                /// queries.
                /// </summary>
                void start();
                void end();
                void reset();
                void update(Player player);
            }

            /// <summary>
            /// Sickness that keeps placing bombs on the player's own cell at a fixed interval and
            /// swallows any manual put-bomb command.
            /// </summary>
            private class SickAutoPutBomb : ISickEffect
            {
                public SickAutoPutBomb() { }

                /// <summary>
                /// A zero timer lets the first update place a bomb at once: 0 minus a positive
                /// deltaTime is not above 0, so the timer check passes.
                /// </summary>
                public void start()
                {
                    _timer = 0.0f;
                }

                public void end() { }
                public void reset() { }

                /// <summary>
                /// Order each frame: cancel manual input, count the timer down, then place a bomb
                /// only if the timer has run out, the player has a free bomb, and the cell exists
                /// and holds no bomb.
                /// </summary>
                public void update(Player player)
                {
                    if (player == null)
                    {
                        return;
                    }

                    // Runs before the timer check, so a manual put-bomb command is dropped on
                    // every frame, not only on frames where a bomb is placed.
                    if (player._cmd.actCmd == ACT_CMD.PUT_BOMB)
                    {
                        player._cmd.resetAct();    //自動設置中なのでコマンド入力不可
                    }

                    // The timer keeps falling while placement is blocked, so a bomb goes down on
                    // the first frame the blocks clear.
                    _timer -= TimeAdapter.getInstance().deltaTime;

                    // bombCount >= bombMax means every bomb is already out. Example: with bombMax
                    // 2 and 2 bombs placed, nothing happens until one explodes.
                    if (_timer > 0.0f
                    || player.status.bombCount >= player.status.bombMax)
                    {
                        return;
                    }

                    // Checks the player's current cell. An absent cell or one that already holds a
                    // bomb skips this frame without re-arming the timer.
                    Map.MapElement mapElem = player._map.getMapElement(player.idx);
                    if (mapElem == null
                    || mapElem.isExistBomb(true))
                    {
                        return; //設置できる状況ではないため調整
                    }

                    //ボム設置コマンド発行
                    _tmpCmd.reset();
                    // Built in the same Cmd shape player input uses, with isActDelay false, and
                    // sent through player.command like a normal press.
                    _tmpCmd.actCmd = ACT_CMD.PUT_BOMB;
                    _tmpCmd.isActDelay = false;

                    player.command(_tmpCmd);

                    // The timer is re-armed only after a successful command. Example: with an
                    // interval of 1.5, the next bomb waits at least 1.5 seconds.
                    _timer = DefineManager.getInstance().debuffDef.autoPutBombInterval;
                }

                //================
                private float _timer;
                /// <summary>
                /// One Cmd reused by every placement, so no new object is made per bomb.
                /// </summary>
                private Cmd _tmpCmd = new Cmd();
            }


            //================
            private static int[] _tmpTargetPlayerIndices = new int[8];
        }

        //------------------------------
        /// <summary>デバフ「髑髏」の感染状態</summary>
        private class DebuffSkull : AbstractDebuffSick
        {
            /// <summary>
            /// Skull debuff. Its effect is tied to holding the skull item, and it passes to another
            /// player together with that item.
            /// </summary>
            public DebuffSkull() { }

            /// <summary>
            /// Visual effect id that the base class uses for this sickness.
            /// </summary>
            public override EFF eff { get { return EFF.SKULL; } }

            /// <summary>
            /// Unless a hand-over request is in flight, the held skull is dropped before the base
            /// teardown runs.
            /// </summary>
            public override void end()
            {
                if (!grantRequesting && _player != null)
                {   //自身が所持している場合は落とす
                    _player.tryDropSkull();
                }

                base.end();
            }

            /// <summary>
            /// Picking up any item other than a skull ends the debuff through this class's end(),
            /// which also drops the skull. Picking up a skull changes nothing.
            /// </summary>
            public override void onPlayerGetItem(ItemTypedef.TYPE itemType, bool isPosi)
            {
                if (itemType == ItemTypedef.TYPE.SKULL) { return; } //髑髏アイテム取得可能

                end();
            }

            /// <summary>
            /// Losing the skull calls base.end() directly and skips the override, since there is no
            /// skull left to drop.
            /// </summary>
            public override void onPlayerLostItem(ItemTypedef.TYPE type)
            {
                if (type == ItemTypedef.TYPE.SKULL)
                {
                    base.end();
                }
            }

            /// <summary>
            /// On a successful skull request, the skull moves from this player to the target before
            /// the base class sees the result. The target gets it with isPosi false and the same
            /// option.
            /// </summary>
            public override void onRequestStartStatusEffectCalc(bool result, Player targetPlayer, StatusEffect.TYPE type, StatusEffectOption option)
            {
                if (result
                && type == StatusEffect.TYPE.SKULL)
                {
                    _player.subItem(ItemTypedef.TYPE.SKULL);
                    if (targetPlayer != null)
                    {
                        targetPlayer.addItem(ItemTypedef.TYPE.SKULL, false, option);
                    }
                }
                base.onRequestStartStatusEffectCalc(result, targetPlayer, type, option);
            }

            /// <summary>
            /// Sends the infection to the target. A null target is reported to the listener as a
            /// failed SKULL request and returns false without sending anything.
            /// </summary>
            protected override bool infectToOtherPlayer(int myPlayerIndex, Player targetPlayer, IRequestStatusEffectListener listener)
            {
                if (targetPlayer == null)
                {
                    if (listener != null)
                    {
                        listener.onRequestStartStatusEffectCalc(false, targetPlayer, StatusEffect.TYPE.SKULL, option);
                    }
                    return false;
                }

                // The outcome comes from the target player's own request handling, which receives
                // this player's index.
                return targetPlayer.statusEffectRequestByPlayer(myPlayerIndex, StatusEffect.TYPE.SKULL, option, listener);
            }
        }

        //------------------------------
        /// <summary>デバフ「感染状態」</summary>
        public class DebuffSick : AbstractDebuffSick
        {
            /// <summary>
            /// Plain sickness. Items neither end it nor move it, and it spreads only through
            /// infectToOtherPlayer.
            /// </summary>
            public DebuffSick() { }

            public override EFF eff { get { return EFF.SICK; } }

            /// <summary>
            /// Empty on purpose: items have no effect on this sickness.
            /// </summary>
            public override void onPlayerGetItem(ItemTypedef.TYPE itemType, bool isPosi) { }

            public override void onPlayerLostItem(ItemTypedef.TYPE type) { }

            /// <summary>
            /// Same contract as the skull version, but the request is of type SICK and no item
            /// changes hands.
            /// </summary>
            protected override bool infectToOtherPlayer(int myPlayerIndex, Player targetPlayer, IRequestStatusEffectListener listener)
            {
                if (targetPlayer == null)
                {
                    if (listener != null)
                    {
                        listener.onRequestStartStatusEffectCalc(false, targetPlayer, StatusEffect.TYPE.SICK, option);
                    }
                    return false;
                }

                return targetPlayer.statusEffectRequestByPlayer(myPlayerIndex, StatusEffect.TYPE.SICK, option, listener);
            }
        }


        //------------------------------
        /// <summary>バフ「炎無効」</summary>
        public class BuffFireTolerance : IEffect
        {
            //================
            public struct FireToleranceOption
            {
                /// <summary>
                /// Duration in seconds, plus the distance and speed of the knock-back used when
                /// fire reaches the player.
                /// </summary>
                public float time { get { return _time; } }
                public float knockBackLen { get { return _knockBackLen; } }
                public float knockBackSpd { get { return _knockBackSpd; } }

                public void setParam(float time, float knockBackLen, float knockBackSpd)
                {
                    _time = time;
                    _knockBackLen = knockBackLen;
                    _knockBackSpd = knockBackSpd;
                }

                /// <summary>
                /// Only the time is checked. A zero or negative time makes start() refuse the
                /// option, while knock-back values are taken as given.
                /// </summary>
                public bool isValid()
                {
                    return _time > 0.0f;
                }

                private float _time;
                private float _knockBackLen;
                private float _knockBackSpd;
            }

            //================
            public BuffFireTolerance() { }

            /// <summary>
            /// This buff keeps no option to report and always returns INVALID.
            /// </summary>
            public StatusEffectOption option { get { return StatusEffectOption.INVALID; } }
            /// <summary>
            /// Active while its Process is in the tolerance or knock-back state.
            /// </summary>
            public bool isEnd { get { return !_process.isExec; } }

            /// <summary>
            /// Must run before start(), because Process reads the player it receives here.
            /// </summary>
            public void init(Player player)
            {
                _process.init(player);
            }

            /// <summary>
            /// Refuses a disabled option or one whose fire-tolerance time is not positive.
            /// Otherwise it returns what the Process reports.
            /// </summary>
            public bool start(StatusEffectOption option)
            {
                if (!option.enable)
                {
                    return false;
                }

                // Reads the fire-tolerance member of the overlapping option union, so the caller
                // must have filled that member.
                FireToleranceOption workOption = option.fireToleranceOption;
                if (!workOption.isValid())
                {
                    return false;
                }

                return _process.start(workOption.time, workOption.knockBackLen, workOption.knockBackSpd);
            }

            /// <summary>
            /// Sends Process to its end state at once, which stops the visual effect and restores
            /// fire-entry handling.
            /// </summary>
            public void end()
            {
                _process.end();
            }

            public void reset()
            {
                end();
            }

            /// <summary>
            /// Empty. The buff is driven from postUpdate.
            /// </summary>
            public void update(Player player) { }

            /// <summary>
            /// Runs the state machine and then records the player's cell for the next frame.
            /// </summary>
            public void postUpdate()
            {
                _process.update();
            }

            public void onPlayerGetItem(ItemTypedef.TYPE itemType, bool isPosi) { }
            public void onPlayerLostItem(ItemTypedef.TYPE itemType) { }

            public bool isUsableNormalSkill() { return true; }
            public bool isUsableSpecialSkill() { return true; }
            public bool isMovable() { return true; }
            public bool isDirectionChangeable() { return true; }
            public bool isPunchable() { return true; }
            public bool isKickStopable() { return true; }
            /// <summary>
            /// Bomb fuse time is left at the plain value.
            /// </summary>
            public float getNormalBombExplosionTime()
            {
                BombDefData bombDef = DefineManager.getInstance().bombDef;

                return bombDef.putExplosionTime;
            }
            public SpeedParam getSpeedParam() { return SpeedParam.INVALID; }
            public bool isInvincibleToEnemy() { return false; }
            /// <summary>
            /// True only while the player's cell differs from the one recorded at the last
            /// postUpdate, that is, on a frame in which the player has changed cells.
            /// </summary>
            public bool isInvincibleToFire() { return _process.isChangedPlayerIdx; }

            //================
            private class Process
            {
                /// <summary>
                /// Four states: INIT is idle, TOLERANCE is the timed buff, KNOCK_BACK issues the
                /// push, and END cleans up and returns to INIT. The first execute settles the
                /// machine in INIT.
                /// </summary>
                public Process()
                {
                    _fsm.init(4);

                    STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
                    STATE.TOLERANCE = _fsm.add(new FsmState("tolerance", entryTolerance, execTolerance, null));
                    STATE.KNOCK_BACK = _fsm.add(new FsmState("knockBack", null, execKnockBack, null));
                    STATE.END = _fsm.add(new FsmState("end", null, execEnd, null));

                    _fsm.execute();
                }

                /// <summary>
                /// KNOCK_BACK counts as running so that the buff is not reported finished mid-push.
                /// </summary>
                public bool isExec { get { return _fsm.isState(STATE.TOLERANCE) || _fsm.isState(STATE.KNOCK_BACK); } }
                /// <summary>
                /// Compares against the cell recorded by update(). An INVALID_INDEX record counts
                /// as changed whenever the player has a valid cell.
                /// </summary>
                public bool isChangedPlayerIdx { get { return _player.idx != _prevPlayerIndex; } }

                public void init(Player player)
                {
                    _player = player;
                }

                /// <summary>
                /// Saves timing and knock-back values, records the current cell as the previous
                /// one, then enters TOLERANCE and executes so that entryTolerance runs within
                /// start.
                /// </summary>
                public bool start(float time, float knockBackLen, float knockBackSpd)
                {
                    _timer = time;
                    _knockBackLen = knockBackLen;
                    _knockBackSpd = knockBackSpd;

                    if (_player != null)
                    {
                        _prevPlayerIndex = _player.idx;
                    }

                    _fsm.setState(STATE.TOLERANCE);
                    _fsm.execute();

                    return true;
                }

                /// <summary>
                /// Jumps to END and executes the machine twice, so the cleanup runs at once instead
                /// of waiting for the next postUpdate.
                /// </summary>
                public void end()
                {
                    _fsm.setState(STATE.END);
                    _fsm.execute();
                    _fsm.execute();
                }

                /// <summary>
                /// The record step runs after execute, so execTolerance compares the current cell
                /// with the one from the previous frame. An invalid cell is not recorded, and the
                /// last valid cell is kept.
                /// </summary>
                public void update()
                {
                    _fsm.execute();

                    if (_player == null
                    || _player.idx == MapDef.INVALID_INDEX)
                    {
                        return;
                    }
                    _prevPlayerIndex = _player.idx;
                }

                //================
                private void entryTolerance(FsmSystem fsm)
                {
                    // Shows the buff visual for the whole tolerance phase. execEnd stops it.
                    if (_player != null)
                    {
                        _player.playEffect(EFF.FIRE_TOLERANCE_BUFF);
                    }

                    // Replaces the player's fire-entry directions with the shared mask. execEnd
                    // undoes this through mapInterence.init().
                    _player._status.mapInterence.setFireEntryAllowDir(TOLERANCE_FIRE_ENTRY_ALLOW_DIRS);
                }

                /// <summary>
                /// Each frame: a protected attack direction triggers an immediate knock-back, then
                /// explosions in the player's cell or the cell above trigger one, and otherwise the
                /// timer runs down until END.
                /// </summary>
                private FsmSystem.ACTION execTolerance(FsmSystem fsm)
                {
                    if (_player != null)
                    {
                        // The first direction in MapDef.DIRS for which the status reports a
                        // protected attack becomes the knock-back vector, and the machine moves on
                        // to KNOCK_BACK.
                        for (int dirIdx = 0; dirIdx < MapDef.DIRS.Length; ++dirIdx)
                        {
                            MapDef.DIR dir = MapDef.DIRS[dirIdx];
                            if (!_player._status.isProtectAttackDir(dir))
                            {
                                continue;   //指定方向以外は無視
                            }

                            _knockBackDir = MapDef.getVector(dir);
                            fsm.next();

                            return FsmSystem.ACTION.CONTINUE;
                        }

                        Map map = _player.map;
                        if (map != null
                        && _prevPlayerIndex != MapDef.INVALID_INDEX)
                        {
                            IntVector3 pIdx = _player.idx;
                            IntVector3 depth = pIdx;
                            // Looks at the player's cell and then the one at y+1. continue still
                            // advances depth.y, so only those two cells are checked.
                            for (int i = 0; i < MAX_REFER_DEPTH; ++i, ++depth.y)
                            {
                                Map.MapElement mapElem = map.getMapElement(depth);
                                if (mapElem == null || !mapElem.isExplosion)
                                {
                                    continue;
                                }

                                //爆風を受けた際はレンガ隣接判定を無視して強制ノックバック
                                IntVector3 directon = _prevPlayerIndex - pIdx;
                                // The push points back toward the previous cell, clamped per axis.
                                // Example: previous (3,1,5), current (4,1,5) gives (-1,0,0), one
                                // step toward x=3.
                                IntVector3 nextIndex;
                                IntVector3 knokBackDirection = IntVector3.clamp(directon, -IntVector3.ONE, IntVector3.ONE);
                                // Height is zeroed so the push only runs along the ground. If the
                                // cell did not change, the vector is zero, and isMovable then
                                // tests the AXIS_Z_MINUS direction.
                                knokBackDirection.y = 0;    //縦方向にいくことを防止
                                // On success the player is moved to the free cell isMovable found,
                                // and the push direction is stored for KNOCK_BACK.
                                if (isMovable(pIdx, knokBackDirection.x, knokBackDirection.z, out nextIndex))
                                {
                                    _knockBackDir = knokBackDirection;

                                    // For a diagonal push, one axis is dropped based on the
                                    // direction of the strongest fire in that cell. The player has
                                    // already been sent to the diagonal cell that isMovable
                                    // returned.
                                    if ((Mathf.Abs(_knockBackDir.x) > 0) && (Mathf.Abs(_knockBackDir.z) > 0))
                                    {   //斜めの場合は、受けた爆風が家当たり判定に優先
                                        if (Mathf.Abs(mapElem.strongestFire.dir.x) > 0)
                                        {   //X軸が優先
                                            _knockBackDir.x = 0;
                                        }
                                        else
                                        {   //Z軸が優先
                                            _knockBackDir.z = 0;
                                        }
                                    }

                                    // Moves the player to the found cell at a height fixed from
                                    // the current cell.
                                    Vector3 pos = MapUtility.indexToPos(nextIndex);
                                    _player.fixHeightMove(pos, pIdx);

                                    fsm.next();

                                    return FsmSystem.ACTION.CONTINUE;
                                }

                                //ノックバック不可の場合は、軸を固定し爆風側にX座標またはZ座標を寄せて座標を更新
                                _knockBackDir = IntVector3.AXIS_Z;
                                for (int dirIdx = 0; dirIdx < MapDef.DIRS.Length; ++dirIdx)
                                {
                                    MapDef.DIR dir = MapDef.DIRS[dirIdx];
                                    IntVector3 moveDir = MapDef.getVector(dir);
                                    if (knokBackDirection == moveDir
                                    || !isMovable(pIdx, moveDir.x, moveDir.z, out nextIndex))
                                    {
                                        continue;
                                    }

                                    _knockBackDir = moveDir;
                                    Vector3 pos = MapUtility.indexToPos(nextIndex);
                                    _player.fixHeightMove(pos, pIdx);

                                    break;  //ノックバック方向が見つかった
                                }

                                // KNOCK_BACK is entered whether or not a fallback cell was found.
                                fsm.next();

                                return FsmSystem.ACTION.CONTINUE;
                            }
                        }
                    }

                    // No hit this frame. END keeps the machine in TOLERANCE for the next frame,
                    // and once the time runs out the machine goes to END.
                    _timer -= TimeAdapter.getInstance().deltaTime;
                    if (_timer > 0)
                    {
                        return FsmSystem.ACTION.END;
                    }

                    fsm.setState(STATE.END);
                    return FsmSystem.ACTION.CONTINUE;
                }

                /// <summary>
                /// Plays the end visual and asks the player to knock itself back, giving its own
                /// index as the source. The integer direction is turned into a Vector3 for
                /// KnockBackParam.
                /// </summary>
                private FsmSystem.ACTION execKnockBack(FsmSystem fsm)
                {
                    _player.playEffect(EFF.FIRE_TOLERANCE_END);
                    _player.knockBackRequestByPlayer(
                        _player.playerIndex,
                        new KnockBackParam()
                        {
                            dir = new Vector3(_knockBackDir.x, _knockBackDir.y, _knockBackDir.z),
                            len = _knockBackLen,
                            spd = _knockBackSpd
                        }
                    );

                    // Goes straight on to END, so the buff finishes right after the knock-back
                    // request.
                    fsm.next();

                    return FsmSystem.ACTION.CONTINUE;
                }

                /// <summary>
                /// Stops the visual, restores fire-entry handling, and clears every stored value.
                /// Clearing the previous cell keeps the next start from reading stale data. Then
                /// the machine returns to INIT.
                /// </summary>
                private FsmSystem.ACTION execEnd(FsmSystem fsm)
                {
                    if (_player != null)
                    {
                        _player.stopEffect(EFF.FIRE_TOLERANCE_BUFF);
                    }

                    _player._status.mapInterence.init();

                    _timer = 0.0f;
                    _knockBackDir = IntVector3.ZERO;
                    _knockBackLen = 0f;
                    _knockBackSpd = 0f;
                    _prevPlayerIndex = MapDef.INVALID_INDEX;

                    fsm.setState(STATE.INIT);
                    return FsmSystem.ACTION.CONTINUE;
                }

                /// <summary>
                /// Tests one step from the given cell, diagonally or along one axis. The step is
                /// allowed when nothing is hit, or when the hit leaves a cell exactly one level
                /// lower that the player can fall into, and in both cases the target cell must
                /// exist and not be burning.
                /// </summary>
                private bool isMovable(IntVector3 index, int offsetX, int offsetZ, out IntVector3 nextIndex)
                {
                    // The caller receives the starting cell if the checks stop early.
                    nextIndex = index;

                    if (_player == null)
                    {   //通らない
                        return false;
                    }

                    bool isFElemHit = false;
                    // Both offsets non-zero means a corner move. Otherwise the X offset chooses
                    // the X direction, and everything else, including a zero vector, takes the Z
                    // branch.
                    if (offsetX != 0 && offsetZ != 0)
                    {   //斜め移動のため当たり判定
                        if (!_player.isMovableCorner(index, offsetX, offsetZ, out nextIndex))
                        {
                            isFElemHit = true;
                        }
                    }
                    else if (offsetX != 0)
                    {   //横軸移動のため当たり判定
                        MapDef.DIR dir = offsetX > 0 ? MapDef.DIR.AXIS_X_PLUS : MapDef.DIR.AXIS_X_MINUS;
                        if (_player.isHit(index, dir, out nextIndex) != COH.NON)
                        {
                            isFElemHit = true;
                        }
                    }
                    else
                    {   //縦軸移動のため当たり判定
                        MapDef.DIR dir = offsetZ > 0 ? MapDef.DIR.AXIS_Z_PLUS : MapDef.DIR.AXIS_Z_MINUS;
                        if (_player.isHit(index, dir, out nextIndex) != COH.NON)
                        {
                            isFElemHit = true;
                        }
                    }

                    if (isFElemHit)
                    {
                        // A hit is accepted only as a drop of exactly one level. Example: from
                        // y=2, a nextIndex at y=1 that canFall accepts goes on to the next checks,
                        // while y=2 fails.
                        if (nextIndex.y != index.y - 1
                        || !_player.canFall(nextIndex))
                        {   //高さが同じか、劣っているため失敗
                            return false;
                        }
                    }

                    Map map = _player.map;
                    if (map == null)
                    {   //通らない
                        return false;
                    }

                    Map.MapElement mapElem = map.getMapElement(nextIndex);
                    if (mapElem == null)
                    {   //通らない
                        return false;
                    }

                    // A burning cell is refused so the push does not carry the player into fire.
                    if (mapElem.isExplosion)
                    {   //移動先が爆風の場合は炎を受けるため移動方向から除外
                        return false;
                    }

                    return true;
                }

                //================
                private struct State
                {
                    public int INIT;
                    public int TOLERANCE;
                    public int KNOCK_BACK;
                    public int END;
                }

                /// <summary>
                /// State ids returned by _fsm.add in the constructor.
                /// </summary>
                private readonly State STATE;
                private const int MAX_REFER_DEPTH = 2;  //斜め判定のために二段分見る

                private Player _player;

                private FsmSystem _fsm = new FsmSystem();

                /// <summary>
                /// One mask shared by every instance and applied in entryTolerance.
                /// </summary>
                private static readonly Bit8 TOLERANCE_FIRE_ENTRY_ALLOW_DIRS = new Bit8();

                private float _timer;
                private float _knockBackLen;
                private float _knockBackSpd;
                private IntVector3 _knockBackDir = IntVector3.ZERO;
                /// <summary>
                /// INVALID_INDEX means no cell has been recorded yet, which turns off the explosion
                /// check in execTolerance.
                /// </summary>
                private IntVector3 _prevPlayerIndex = MapDef.INVALID_INDEX;
            }

            //================
            private Process _process = new Process();
        }


        //------------------------------
        /// <summary>バフ「キラー」</summary>
        public class BuffKiller : IEffect
        {
            //================
            public struct KillerOption
            {
                /// <summary>
                /// Skill type, duration and the speed to use while the buff is active.
                /// </summary>
                public SKILL_TYPE skillType { get { return _skillType; } }
                public float time { get { return _time; } }
                public SpeedParam speedParam { get { return _speedParam; } }

                public void setParam(SKILL_TYPE skillType, float time, SpeedParam speedParam)
                {
                    _skillType = skillType;
                    _time = time;
                    _speedParam = speedParam;
                }

                /// <summary>
                /// Needs both a real skill type and a positive time.
                /// </summary>
                public bool isValid()
                {
                    return _skillType != SKILL_TYPE.NONE && _time > 0.0f;
                }

                private SKILL_TYPE _skillType;
                private float _time;
                private SpeedParam _speedParam;
            }

            //================
            public BuffKiller() { }

            /// <summary>
            /// This buff keeps no option to report.
            /// </summary>
            public StatusEffectOption option { get { return StatusEffectOption.INVALID; } }
            /// <summary>
            /// Active only while its Process is in KILL.
            /// </summary>
            public bool isEnd { get { return !_process.isExec; } }

            /// <summary>
            /// Process receives the same Anim that this class updates, so kills can start the
            /// one-shot animation.
            /// </summary>
            public void init(Player player)
            {
                _process.init(player, _anim);
                _anim.init(player);
            }

            /// <summary>
            /// Refuses a disabled or invalid killer option. The speed is stored only once Process
            /// has accepted the start.
            /// </summary>
            public bool start(StatusEffectOption option)
            {
                if (!option.enable)
                {
                    return false;
                }

                KillerOption workOption = option.killerOption;
                if (!workOption.isValid())
                {
                    return false;
                }

                if (!_process.start(workOption.skillType, workOption.time))
                {
                    return false;
                }

                _speedParam = workOption.speedParam;
                return true;
            }

            /// <summary>
            /// Stops the killing and the animation, and drops the speed override.
            /// </summary>
            public void end()
            {
                _process.end();
                _anim.end();
                _speedParam = SpeedParam.INVALID;
            }

            public void reset()
            {
                end();
            }

            public void update(Player player) { }

            /// <summary>
            /// Process runs before Anim, so a kill in this frame starts the animation state on this
            /// same update.
            /// </summary>
            public void postUpdate()
            {
                _process.update();
                _anim.update();
            }

            public void onPlayerGetItem(ItemTypedef.TYPE itemType, bool isPosi) { }
            public void onPlayerLostItem(ItemTypedef.TYPE itemType) { }

            public bool isUsableNormalSkill() { return true; }
            /// <summary>
            /// The special skill is blocked while the buff runs. The normal skill is still allowed.
            /// </summary>
            public bool isUsableSpecialSkill() { return false; }
            public bool isMovable() { return true; }
            public bool isDirectionChangeable() { return true; }
            public bool isPunchable() { return true; }
            public bool isKickStopable() { return true; }
            public float getNormalBombExplosionTime()
            {
                BombDefData bombDef = DefineManager.getInstance().bombDef;

                return bombDef.putExplosionTime;
            }
            /// <summary>
            /// The speed from the option, or INVALID once ended.
            /// </summary>
            public SpeedParam getSpeedParam() { return _speedParam; }
            /// <summary>
            /// The buff makes the player immune to enemies but not to fire.
            /// </summary>
            public bool isInvincibleToEnemy() { return true; }
            public bool isInvincibleToFire() { return false; }

            //================
            private class Process
            {
                /// <summary>
                /// Two states: INIT is idle and KILL is active. The first execute settles the
                /// machine in INIT.
                /// </summary>
                public Process()
                {
                    _fsm.init(2);

                    STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
                    STATE.KILL = _fsm.add(new FsmState("kill", entryKill, execKill, exitKill));

                    _fsm.execute();
                }

                public bool isExec { get { return _fsm.isState(STATE.KILL); } }

                public void init(Player player, Anim anim)
                {
                    _player = player;
                    _anim = anim;
                }

                /// <summary>
                /// Only sets the state. entryKill runs on the next update, so the buff's visual and
                /// sound wait one frame.
                /// </summary>
                public bool start(SKILL_TYPE skillType, float time)
                {
                    _skillType = skillType;
                    _timer = time;

                    _fsm.setState(STATE.KILL);

                    return true;
                }

                /// <summary>
                /// Back to INIT with two executes, so exitKill's cleanup runs at once.
                /// </summary>
                public void end()
                {
                    _fsm.setState(STATE.INIT);
                    _fsm.execute();
                    _fsm.execute();
                }

                public void update()
                {
                    _fsm.execute();
                }

                //================
                private void entryKill(FsmSystem fsm)
                {
                    // The buff visual and start sound play when KILL is entered. exitKill stops
                    // both.
                    if (_player != null)
                    {
                        _player.playEffect(EFF.KILLER);
                    }

                    _startSkillSeId = SingletonBaseWithGameObject<SoundManager>.getInstance().play(SE.START_KILLER);
                }

                /// <summary>
                /// Kills every touching unit each frame, then counts down. END holds KILL, and when
                /// time runs out INIT is set, which runs exitKill.
                /// </summary>
                private FsmSystem.ACTION execKill(FsmSystem fsm)
                {
                    killEnemyAndOtherPlayer();

                    _timer -= TimeAdapter.getInstance().deltaTime;
                    if (_timer > 0)
                    {
                        return FsmSystem.ACTION.END;
                    }

                    fsm.setState(STATE.INIT);
                    return FsmSystem.ACTION.CONTINUE;
                }

                /// <summary>
                /// Stops the start sound only if it is still playing, then clears the sound id,
                /// skill type and timer.
                /// </summary>
                private void exitKill(FsmSystem fsm)
                {
                    if (_player != null)
                    {
                        _player.stopEffect(EFF.KILLER);
                    }

                    SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
                    if (soundMgr != null && soundMgr.isPlaying(_startSkillSeId))
                    {
                        soundMgr.stop(_startSkillSeId);
                    }
                    _startSkillSeId = SoundManager.INVALID_ID;

                    _skillType = SKILL_TYPE.NONE;
                    _timer = 0;
                }

                private void killEnemyAndOtherPlayer()
                {
                    if (_player == null)
                    {
                        return;
                    }

                    Bit8 hitPlayerIndexBits;
                    Bit32 hitEnemyAIndexBits;
                    // Bit masks of the player and enemy indices that overlap this player.
                    _player.findHitUnitBits(out hitPlayerIndexBits, out hitEnemyAIndexBits);

                    bool isKilled = false;

                    EnemyController enemyCtrl = _player.enemy;
                    if (enemyCtrl != null
                    && hitEnemyAIndexBits.isUpAnyBit())
                    {
                        // Walks indices up to enemyCount and handles only those whose bit is set.
                        for (int enemyIdx = 0; enemyIdx < enemyCtrl.enemyCount; ++enemyIdx)
                        {
                            if (!hitEnemyAIndexBits.isUp(enemyIdx))
                            {
                                continue;
                            }

                            Enemy enemy = enemyCtrl.getEnemy(enemyIdx);
                            // Missing or invincible enemies are skipped.
                            if (enemy == null
                            || enemy.isInvincible())
                            {   //死ぬことのない敵
                                continue;
                            }

                            enemy.kill();

                            isKilled = true;
                        }
                    }

                    int attackPIdx = _player.playerIndex;
                    // Captures the attacker's index and facing, which each death request carries.
                    IntVector3 attackFwd = _player.fixForward;
                    PlayerController playerCtrl = _player.player;
                    if (playerCtrl != null
                    && hitPlayerIndexBits.isUpAnyBit())
                    {
                        for (int playerIdx = 0; playerIdx < playerCtrl.playerMax; ++playerIdx)
                        {
                            if (!hitPlayerIndexBits.isUp(playerIdx))
                            {
                                continue;
                            }

                            Player player = playerCtrl.getPlayer(playerIdx);
                            // Spared: missing or invincible players, and any player whose special
                            // skill matches this buff's skill type.
                            if (player == null
                            || player.isInvincible()
                            || player.specialSkillType == _skillType
                            )
                            {   //死ぬことのないプレイヤー
                                continue;
                            }

                            // Death cause LAND, credited to this player and its facing.
                            player.dieRequestByPlayer(attackPIdx, COD.LAND, attackFwd);
                            isKilled = true;
                        }
                    }

                    // One animation start per frame with at least one kill, however many units
                    // died.
                    if (isKilled
                    && _anim != null)
                    {
                        _anim.play();
                    }
                }

                private struct State
                {
                    public int INIT;
                    public int KILL;
                }

                private readonly State STATE;

                private Player _player;
                private Anim _anim;

                private FsmSystem _fsm = new FsmSystem();

                private float _timer;
                /// <summary>
                /// Overwritten by start() and cleared to NONE by exitKill.
                /// </summary>
                private SKILL_TYPE _skillType = SKILL_TYPE.KILLER;
                private int _startSkillSeId = SoundManager.INVALID_ID;
            }


            private class Anim
            {
                //================
                public Anim()
                {
                    // Two states: INIT is idle and PLAY runs the one-shot kill animation.
                    _fsm.init(2);

                    STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
                    STATE.PLAY = _fsm.add(new FsmState("play", entryPlay, execPlay, null));

                    _fsm.execute();
                }

                public void init(Player player)
                {
                    _player = player;
                }

                /// <summary>
                /// Only sets the state. entryPlay runs on the next update.
                /// </summary>
                public void play()
                {
                    _fsm.setState(STATE.PLAY);
                }

                /// <summary>
                /// Two executes take the machine straight to INIT.
                /// </summary>
                public void end()
                {
                    _fsm.setState(STATE.INIT);
                    _fsm.execute();
                    _fsm.execute();
                }

                public void update()
                {
                    _fsm.execute();
                }

                //================
                private void entryPlay(FsmSystem fsm)
                {
                    // Triggers the special-skill one-shot on the model, plays the killing visual
                    // and plays the killing sound.
                    if (_player == null)
                    {
                        return;
                    }

                    CharacterModel charaModel = _player._charaModel;
                    if (charaModel != null)
                    {
                        charaModel.setAnimTrigger(ANIM.TRIG_ONE_SHOT_SPECIAL_SKILL);
                    }

                    _player.playEffect(EFF.KILLING);

                    SingletonBaseWithGameObject<SoundManager>.getInstance().play(SE.KILLING);
                }

                /// <summary>
                /// Waits while layer 0 is in the special-skill animation. After that, if the player
                /// is slipping, it re-triggers the slip animation and returns to INIT.
                /// </summary>
                private FsmSystem.ACTION execPlay(FsmSystem fsm)
                {
                    // With no player or model there is nothing to watch, so the machine stays in
                    // PLAY.
                    if (_player == null || _player._charaModel == null)
                    {
                        return FsmSystem.ACTION.END;
                    }

                    int stateHash = _player._charaModel.getCurAnimHash(0);
                    if (stateHash == ANIM.TAG_SPECIAL_SKILL)
                    {
                        return FsmSystem.ACTION.END;
                    }

                    // Re-triggers slip so a player who is still sliding goes back to the slip
                    // animation after the one-shot.
                    if (_player._fsm.isState(_player.STATE.SLIP)
                    || _player._fsm.isState(_player.STATE.POST_SLIP))
                    {
                        _player._charaModel.setAnimTrigger(ANIM.TRIG_START_SLIP);
                    }

                    fsm.setState(STATE.INIT);

                    return FsmSystem.ACTION.CONTINUE;
                }

                //================
                private struct State
                {
                    public int INIT;
                    public int PLAY;
                }

                private readonly State STATE;

                private Player _player;

                private FsmSystem _fsm = new FsmSystem();
            }

            /// <summary>
            /// Sound ids passed to SoundManager.play by this buff.
            /// </summary>
            private struct SE
            {
                public const string START_KILLER = "SE_btl_immortal_01_18";
                public const string KILLING = "SE_btl_immortal_02_18";
            }

            //================
            private Process _process = new Process();
            /// <summary>
            /// Shared with Process through init().
            /// </summary>
            private Anim _anim = new Anim();
            private SpeedParam _speedParam = SpeedParam.INVALID;
        }


        //------------------------------
        /// <summary>デバフ「テンプテーション」</summary>
        public class DebuffTemptation : IEffect
        {
            //================
            public struct TemptationOption
            {
                /// <summary>
                /// Index of the player to face, and the duration in seconds.
                /// </summary>
                public int invokerIndex { get { return _invokerIndex; } }
                public float time { get { return _time; } }

                /// <summary>
                /// No check is made. A time of 0 or less ends the debuff on its first execute,
                /// because the remaining time is clamped to 0.
                /// </summary>
                public void setParam(int invokerIndex, float time)
                {
                    _invokerIndex = invokerIndex;
                    _time = time;
                }

                private int _invokerIndex;
                private float _time;
            }

            //================
            public DebuffTemptation()
            {
                // Two states: INIT is idle and TEMPTATION is active. The first execute settles the
                // machine in INIT.
                _fsm.init(2);

                STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
                STATE.TEMPTATION = _fsm.add(new FsmState("temptation", entryTemptation, execTemptation, exitTemptation));

                _fsm.execute();
            }

            public StatusEffectOption option { get { return StatusEffectOption.INVALID; } }
            /// <summary>
            /// Finished as soon as the machine is back in INIT.
            /// </summary>
            public bool isEnd { get { return _fsm.isState(STATE.INIT); } }

            public void init(Player player)
            {
                _player = player;
            }

            /// <summary>
            /// Only a disabled option is refused. The time and invoker are copied as given and the
            /// countdown starts from the full time.
            /// </summary>
            public bool start(StatusEffectOption option)
            {
                if (!option.enable)
                {
                    return false;
                }

                TemptationOption workOption = option.temptationOption;
                _invokerIndex = workOption.invokerIndex;
                _temptationTime = workOption.time;

                _remainingTime = _temptationTime;

                // Only sets the state. entryTemptation runs on the next update.
                _fsm.setState(STATE.TEMPTATION);
                return true;
            }

            /// <summary>
            /// Two executes send the machine to INIT, which runs exitTemptation and stops the
            /// visual.
            /// </summary>
            public void end()
            {
                _fsm.setState(STATE.INIT);
                _fsm.execute();
                _fsm.execute();
            }

            public void reset()
            {
                end();
            }

            /// <summary>
            /// Driven from update, not postUpdate as the two buffs are.
            /// </summary>
            public void update(Player player)
            {
                _fsm.execute();
            }

            public void postUpdate() { }

            public void onPlayerGetItem(ItemTypedef.TYPE itemType, bool isPosi) { }
            public void onPlayerLostItem(ItemTypedef.TYPE itemType) { }

            /// <summary>
            /// Every action query returns false, so the player can neither act nor turn by input
            /// while tempted.
            /// </summary>
            public bool isUsableNormalSkill() { return false; }
            public bool isUsableSpecialSkill() { return false; }
            public bool isMovable() { return false; }
            public bool isDirectionChangeable() { return false; }
            public bool isPunchable() { return false; }
            public bool isKickStopable() { return false; }
            public float getNormalBombExplosionTime()
            {
                BombDefData bombDef = DefineManager.getInstance().bombDef;

                return bombDef.putExplosionTime;
            }
            public SpeedParam getSpeedParam() { return SpeedParam.INVALID; }
            public bool isInvincibleToEnemy() { return false; }
            public bool isInvincibleToFire() { return false; }

            //--------------------
            private void entryTemptation(FsmSystem fsm)
            {
                if (_player != null)
                {
                    _player.playEffect(EFF.TEMPTATION_DEBUFF);

                    // A player holding a bomb drops it and is put back into PLAY, so the turn
                    // below can take place.
                    if (_player.isLift)
                    {   //ボムを持っている場合は手放して通常状態
                        _player.dropLiftBomb();
                        _player.setState(_player.STATE.PLAY);
                    }
                }
            }

            /// <summary>
            /// While the player is in PLAY, turns its model toward a living invoker each frame, and
            /// counts down the remaining time in any state.
            /// </summary>
            private FsmSystem.ACTION execTemptation(FsmSystem fsm)
            {
                if (_player == null)
                {
                    return FsmSystem.ACTION.END;
                }

                float dt = TimeAdapter.getInstance().deltaTime;
                if (_player.isState(_player.STATE.PLAY))
                {
                    PlayerDefData playerDef = DefineManager.getInstance().playerDef;
                    // Writes the special-idle wait interval into the player's _tmpTimer on every
                    // PLAY frame of the debuff.
                    _player._tmpTimer = playerDef.waitTimeIntervalSpIdle;

                    PlayerController playerCtrl = _player._playerCtrl;
                    if (playerCtrl != null)
                    {
                        // A missing or dead invoker skips the turn but not the countdown.
                        Player invoker = playerCtrl.getPlayer(_invokerIndex);
                        if (invoker != null
                        && !invoker.isDead)
                        {
                            // Height is removed so the model turns only around the vertical axis.
                            Vector3 temptationDir = invoker.pos - _player.pos;
                            temptationDir.y = 0.0f;

                            Transform modelTrans = _player._model.transform;
                            // A near-zero vector is skipped, because LookRotation cannot use it.
                            if (temptationDir.sqrMagnitude > float.Epsilon)
                            {
                                // Moves a share of the way to facing the invoker each frame. At dt
                                // 1/60, t is about 0.167, and Quaternion.Lerp clamps any t above
                                // 1.
                                modelTrans.rotation = Quaternion.Lerp(modelTrans.rotation, Quaternion.LookRotation(temptationDir), ROTATE_TO_TARGET_BY_SEC * dt);
                            }
                        }
                    }
                }

                // The clamp keeps the remaining time at 0 or above. Once it reaches 0, INIT is set
                // and exitTemptation runs.
                _remainingTime = Mathf.Max(_remainingTime - dt, 0.0f);
                if (_remainingTime > 0.0f)
                {
                    return FsmSystem.ACTION.END;
                }

                fsm.setState(STATE.INIT);
                return FsmSystem.ACTION.CONTINUE;
            }

            private void exitTemptation(FsmSystem fsm)
            {
                if (_player != null)
                {
                    _player.stopEffect(EFF.TEMPTATION_DEBUFF);
                }
            }

            //--------------------
            private struct State
            {
                public int INIT;
                public int TEMPTATION;
            }

            private readonly State STATE;
            /// <summary>
            /// Rate used as the interpolation factor per second in execTemptation.
            /// </summary>
            private const float ROTATE_TO_TARGET_BY_SEC = 10.0f;

            private Player _player;

            private FsmSystem _fsm = new FsmSystem();

            /// <summary>
            /// -1 until start() copies the invoker from the option.
            /// </summary>
            private int _invokerIndex = -1;
            private float _temptationTime;
            private float _remainingTime;
        }
    }

    /// <summary>
    /// Every option struct starts at offset 1 and overlaps the others, so writing one overwrites
    /// the rest. Only the member matching the effect's type holds meaningful data, and enable at
    /// offset 0 tells whether any option is set.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct StatusEffectOption
    {
        [FieldOffset(0)] public bool enable;
        [FieldOffset(1)] public StatusEffect.AbstractDebuffSick.SickOption sickOption;
        [FieldOffset(1)] public StatusEffect.BuffFireTolerance.FireToleranceOption fireToleranceOption;
        [FieldOffset(1)] public StatusEffect.BuffKiller.KillerOption killerOption;
        [FieldOffset(1)] public StatusEffect.DebuffTemptation.TemptationOption temptationOption;

        /// <summary>
        /// Default value with enable false. Every start() above refuses it.
        /// </summary>
        public static readonly StatusEffectOption INVALID = new StatusEffectOption() { enable = false };
    }


    //==============================
    public enum ACT_CMD
    {
        /// <summary>
        /// Action command kinds carried by Cmd. NONE = 0 means no action.
        /// </summary>
        NONE = 0,
        PUT_BOMB,
        PUNCH_BOMB,
        THROW_BOMB,
        STOP_BOMB,
        SKILL_BEGIN,
        SKILL_END
    }


    /// <summary>死亡原因</summary>
    public enum COD
    {
        INVALID = 0,    //死んでいない
        /// <summary>
        /// Alias, so that NONE and INVALID both mean not dead.
        /// </summary>
        NONE = INVALID,
        LAND,           //うけたダメージでおかしくなって死亡
        LEAP,           //跳ね飛ばさされて死亡
        PRESS_FROM_OTHER,//他のプレイヤーに埋められて死亡
        FALL,           //高さ０の場所に落下して死亡
        PRESS_FROM_BLOCK,//ブロックに埋められて死亡
    }

    /// <summary>
    /// Collision result bits that can be combined. NON means nothing was hit, and isMovable treats
    /// any other value as a hit.
    /// </summary>
    [Flags]
    private enum COH
    {
        NON = 0x00,
        BLOCK = 0x01,
        BOMB = 0x02,
        INSTANT = 0x04,
    }


    /// <summary>
    /// Details of one death: cause, animation trigger, direction, killer's player index and the
    /// cell where the player died.
    /// </summary>
    private struct CauseOfDeath
    {
        public COD cause;
        public int animTrg;
        public Vector3 dir;
        public Vector3 iv;
        public int killerIndex;
        public IntVector3 deadPointIndex;
    }
}
