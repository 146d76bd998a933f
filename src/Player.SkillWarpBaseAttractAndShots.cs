/*
 * Provides the warp, attract and shot skill states for Player. AbstractSkillWarp finds another
 * player standing in a straight line ahead and keeps warp points relative to their floor block.
 * Its PreWarpState waits prepareTime, records where the caster stands if it is on a block and
 * removes it from the map, passes any target to onFoundWarpableTarget, and on exit moves the
 * caster back to a recorded point. SkillAttract steps an inner machine from postUpdate through
 * prepare, attract and post-wait, pulling the first bomb or player, or stunning the first enemy,
 * on the facing line. The shot skills fill AbstractSkillShot's hooks with borrowed effects, sound
 * and define timings.
 */
using UnityEngine;
using System;

/// <summary>
/// プレイヤーのコントローラクラス
/// </summary>
public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
    //// 固定ワープスキル
    private abstract partial class AbstractSkillWarp : AbstractSkillState, ISkill, ISKillInfo
    {
        /// <summary>
        /// ワープ先登録情報
        /// </summary>
        protected struct WarpPointInfo
        {
            /// <summary>
            /// True only while a point is recorded; PreWarpState.exit reads it to decide whether to
            /// move the player back, and reset() clears it after that move.
            /// </summary>
            public bool isTargetting;
            public Vector3 pos;
            /// <summary>
            /// Floor block under the recorded point, or null when there was none; while it is
            /// non-null and active, calcWarpPosAndIndex rebuilds the point from the block's current
            /// position plus the two relative fields below instead of using pos.
            /// </summary>
            public Block floor;
            public IntVector3 relativeIndex;
            public Vector3 relativePos;

            /// <summary>
            /// Builds a value with every field cleared, the same state reset() leaves behind, so a
            /// fresh value and a reset one are treated alike by the isTargetting checks.
            /// </summary>
            public static WarpPointInfo create() {
                var info = new WarpPointInfo();
                info.isTargetting       = false;
                info.pos                = Vector3.zero;
                info.floor              = null;
                info.relativeIndex      = IntVector3.ZERO;
                info.relativePos        = Vector3.zero;
                return info;
            }

            public void reset() {
                this.isTargetting       = false;
                this.pos                = Vector3.zero;
                this.floor              = null;
                this.relativeIndex      = IntVector3.ZERO;
                this.relativePos        = Vector3.zero;
            }
        }

        /// <summary>
        /// Raises the special-skill animation flag after the base entry; without a player instance
        /// the flag is left untouched.
        /// </summary>
        public override void entry(FsmSystem fsm)
        {
            base.entry(fsm);

            var playerInstance = getPlayerInstance();
            if( playerInstance == null ) {
                return;
            }

            var charaModel = playerInstance._charaModel;
            if( charaModel != null ) {
                charaModel.setAnimBool( ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, true );
            }
            
        }

        /// <summary>
        /// Clears the same animation flag before base.exit runs, mirroring entry.
        /// </summary>
        public override void exit(FsmSystem fsm)
        {
            var playerInstance = getPlayerInstance();
            if( playerInstance != null ) {
                // スペシャルスキルアニメ終了
                var charaModel = playerInstance._charaModel;
                if( charaModel != null ) {
                    charaModel.setAnimBool( ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, false );
                }
            }
            
            base.exit(fsm);
        }

        /// <summary>
        /// ワープ可能なターゲットを探す
        /// </summary>
        private Player findWarpableTarget(int warpableRange)
        {
            // Returns null when the controller, the player or the map is missing. Otherwise scans
            // every player slot for players in line ahead, keeps only those on the best cell found
            // so far, and picks one of them at random.
            var playerInstance = getPlayerInstance();
            if( _playerCtrl == null || playerInstance == null || _map == null ) {
                return null;
            }

            MapDef.DIR          forward  = MapDef.getDir( playerInstance.fixForward );
            IntVector3          myIndex  = playerInstance._curIndex;
            // yGap starts at the largest int so the first candidate always passes the height test.
            // range starts one past warpableRange so any target isWarpableTarget accepts also
            // passes the distance test.
            int                 yGap     = int.MaxValue;
            int                 range    = (warpableRange + 1);
            IntVector3          tmpIdx   = MapDef.INVALID_INDEX;
            // tmpIdx and tmpCount describe the cell whose players currently fill _tmpTargets.
            int                 tmpCount = 0;

            for( int i = 0; i < _playerCtrl.playerMax; i++ ) {
                var player = _playerCtrl.getPlayer(i);

                //ワープ可能の対象外
                if( player == null ||
                    player == playerInstance ||
                    player.isDead ||
                    !player.isInMap ||
                    !player._charaModel.isScaleVisible ) {
                    continue;
                }

                var targetIndex      = player.idx;
                var targetRange      = 0;

                // isWarpableTarget demands the same row or column in the facing direction and
                // fills targetRange with the distance in cells. A candidate farther than the best
                // distance so far is then skipped, but an equal distance passes, so several
                // players at one distance can be kept.
                if( !isWarpableTarget( myIndex, forward, targetIndex, warpableRange, out targetRange ) ) {
                    continue;
                }

                // 一番近いターゲットに優先
                if( targetRange > range ) {
                    continue;
                }

                // Y軸の差がなるべく少ないかつ同じ場合は高い方
                int diffY =  Math.Abs(targetIndex.y - myIndex.y);
                // A candidate with a larger height gap than the best so far is skipped. When the
                // gap is equal, a candidate above the player is skipped, so on a tie only one at
                // or below the player's height can take over.
                if( diffY > yGap ||
                    diffY == yGap && targetIndex.y > myIndex.y ) {
                    continue;
                }

                // 違う座標ならリセット
                if( tmpIdx != targetIndex ) {
                    // A candidate on another cell starts a new list, dropping the players kept for
                    // the earlier cell. Example: A and B share cell (2,0,5) and are both stored;
                    // then C on (2,0,4) passes every check, the count drops to zero and only C
                    // remains.
                    tmpCount = 0;
                }

                tmpIdx = targetIndex;
                range = targetRange;
                yGap = diffY;

                //テンポラリの最大サイズ超過は無視
                if( !ArrayExtension.isValidIndex(_tmpTargets, tmpCount) ) {
                    continue;
                }

                _tmpTargets[tmpCount] = player;
                tmpCount++;
            }

            if( tmpCount <= 0 ) {
                return null;
            }
            // randArray chooses only among the first tmpCount entries; later slots are not cleared
            // here and are ignored.
            return SingletonBase<RandomManager>.getInstance().randArray( _tmpTargets, 0, tmpCount );
        }

        /// <summary>
        /// 自身から指定方向にワープ可能なターゲットかどうか
        /// </summary>
        private bool isWarpableTarget(IntVector3 index, MapDef.DIR dir, IntVector3 targetIndex, int warpableRange, out int targetRange )
        {
            // マップ要素がある
            if( _map != null ) {
                // マップ要素がない
                if( !_map.isValidIndex( targetIndex ) || _map.getMapElement( targetIndex ) == null ) {
                    targetRange = 0;
                    return false;
                }
            }

            // Heights are dropped before comparing, so a target one level up or down still counts
            // as in line. A target in the player's own column is rejected. The map check above
            // runs only when _map exists.
            index.y = 0;
            targetIndex.y = 0;
            if( index == targetIndex ){
                targetRange = 0;
                return false;
            }

            int range = 0;
            IntVector3 norm = IntVector3.ZERO;
            bool sameIndex = false;

            // For Z-facing directions the x values must match and the distance is measured along
            // z; every other direction is treated as X-facing, matching z and measuring along x.
            if( dir == MapDef.DIR.AXIS_Z_PLUS || 
                dir == MapDef.DIR.AXIS_Z_MINUS ) {
                sameIndex     =  targetIndex.x == index.x;
                range         =  targetIndex.z - index.z;
                norm.z        =  range;
            } else {
                sameIndex     = targetIndex.z == index.z;
                range         = targetIndex.x - index.x;
                norm.x        = range;
            }

            // 方向が同じではない
            if( !sameIndex ) {
                targetRange = 0;
                return false;
            }
            // 現在の方向ポイント取得
            norm = IntVector3.clamp( norm, -IntVector3.ONE, IntVector3.ONE );
            // The offset is clamped between -ONE and ONE and compared with the facing vector,
            // which rejects targets behind the player. Example: facing Z_PLUS from (3,0,2) to
            // (3,0,5) gives range 3 and norm (0,0,3), clamped to (0,0,1). If that equals the
            // facing vector, targetRange is 3 and the target is accepted when warpableRange is 3
            // or more.
            if( MapDef.getVector( dir ) != norm ) {
                targetRange = 0;
                return false;
            }

            targetRange = Math.Abs( range );
            return targetRange <= warpableRange;
        }

        /// <summary>
        /// 指定位置のマップ要素を取得する
        /// </summary>
        protected Map.MapElement getMapElement( IntVector3 index )
        {
            // Returns null when there is no map, so callers get a null element in that case.
            if( _map == null )
            {
                return null;
            }
            return _map.getMapElement( index );
        }

        /// <summary>
        /// 指定座標が空中にあるか調べて、空中なら着地点に座標補正して返す
        /// </summary>
        protected bool calcLandingPosAndIndex( Vector3 pos, ref Vector3 resultPos, ref IntVector3 resultIndex )
        {
            // Returns false without touching resultPos or resultIndex when there is no player
            // instance or no landing cell. Callers rely on this to keep their own fallback values.
            var playerInstance = getPlayerInstance();
            if( playerInstance == null ) {
                return false;
            }

            var srcIdx = MapUtility.posToIndex( pos );

            // The search for the cell underneath starts one cell above the source cell, with that
            // cell's y as the starting height. INVALID_INDEX means nothing was found below.
            var srcUpIdx = srcIdx + IntVector3.AXIS_Y;
            var landingIndex = playerInstance.getUnderIndex( srcUpIdx, srcUpIdx.y );

            if( landingIndex == MapDef.INVALID_INDEX ) {
                return false;
            }

            resultPos = pos;
            resultIndex = srcIdx;

            // When the landing cell holds a block, only y is replaced, with the block's standing
            // height at pos; x and z stay as given.
            var elem = this.map.getMapElement( landingIndex );
            if( elem != null && elem.isExistBlock ) {
                resultPos.y = elem.block.getUnitOnPosY(pos);
            }

            // The index is recomputed from the corrected position, so it can differ from srcIdx
            // when y moved to another level.
            resultIndex = playerInstance.posToIndex( resultPos );
            return true;
        }

        /// <summary>
        /// ワープ先の座標を得る
        /// </summary>
        protected void calcWarpPosAndIndex( WarpPointInfo warpPoint, out Vector3 resultPos, out IntVector3 resultIndex ) {
            // Three outcomes. A recorded floor that is still active wins, so a moved floor carries
            // the point along. Otherwise the absolute pos is grounded with calcLandingPosAndIndex.
            // If that also fails, pos is used as is, with its own cell index.
            var floor = warpPoint.floor;
            var resPos = Vector3.zero;
            var resIdx = IntVector3.ZERO;

            // ワープ先に床がある
            if( floor != null && floor.isActive ) {
                // Example: relativePos (0,0.5,0) recorded on a block that is now at (4,1,6) gives
                // (4,1.5,6), wherever the block stood when the point was recorded.
                resPos = warpPoint.relativePos + floor.getPosition(false);
                resIdx = warpPoint.relativeIndex + floor.index;
            } else {
                // 座標が空中だったら地上の位置に
                if( !calcLandingPosAndIndex( warpPoint.pos, ref resPos, ref resIdx ) ) {
                    resPos = warpPoint.pos;
                    resIdx = MapUtility.posToIndex( resPos );
                }
            }

            resultPos = resPos;
            resultIndex = resIdx;
        }

        /// <summary>
        /// ワープ先登録情報を作成する
        /// </summary>
        protected bool createWarpTargetInfo( Vector3 targetPos, ref WarpPointInfo warpTarget ){

            // 登録失敗
            var warpPos = Vector3.zero;
            // Returns false and leaves warpTarget unchanged when targetPos has no landing spot;
            // otherwise warpTarget is rebuilt from scratch and marked as targetting.
            var warpIdx = IntVector3.ZERO;
            if( !calcLandingPosAndIndex( targetPos, ref warpPos, ref warpIdx ) ) {
                return false;
            }

            warpTarget = WarpPointInfo.create();
            warpTarget.isTargetting = true;
            warpTarget.pos = warpPos;

            // The floor is taken as the cell one below the landing index. With no block there,
            // only the absolute pos is recorded, and calcWarpPosAndIndex later falls back to the
            // landing search.
            var floorIndex = warpIdx;
            floorIndex.y -= 1;
            var floorMapElem = getMapElement( floorIndex );
            if( !floorMapElem.isExistBlock ) {
                return true;
            }

            // 床ブロックから相対値を登録しておく
            var block = floorMapElem.block;
            warpTarget.floor = block;
            // Offsets are stored against the block so the point follows it. Example: landing index
            // (4,2,6) over a block at (4,1,6) stores relativeIndex (0,1,0).
            warpTarget.relativeIndex = warpIdx - block.index;
            warpTarget.relativePos = warpPos - block.getPosition(false);

            return true;
        }

        /// <summary>
        /// ワープ前ステート
        /// </summary>
        protected class PreWarpState : IFsmState
        {
            /// <summary>
            /// Timing and reach read by the inner states, copied in through setParam. All values
            /// are zero by default. With warpableRange 0 no target can be found, because a target
            /// in the player's own column is rejected and any other needs a distance of at least 1.
            /// </summary>
            public struct Params
            {
                public float prepareTime;
                public float vanishingTime;
                public int warpableRange;

                public static Params create() {
                    var info = new Params();
                    info.prepareTime = 0f;
                    info.vanishingTime = 0f;
                    info.warpableRange = 0;
                    return info;
                }
            }

            /// <summary>
            /// Holds the ids returned by _fsm.add, filled once in the constructor.
            /// </summary>
            private struct State
            {
                public int INIT;
                public int PREPARE;
                public int VANISHING;
                public int END;
            }
            private readonly State STATE;

            /// <summary>
            /// Inner machine that runs prepare and vanishing while this object is the outer
            /// machine's current state.
            /// </summary>
            private FsmSystem _fsm = new FsmSystem();
            private AbstractSkillWarp _skillWarp = null;
            private Player _player = null;
            private string _stateName = string.Empty;
            private float _tmpTimer = 0f;
            private WarpPointInfo _warpSrc = WarpPointInfo.create();

            private Params _param = Params.create();

            public PreWarpState( string name, AbstractSkillWarp skillWarp, Player player ) {
                _stateName = name;
                _skillWarp = skillWarp;
                _player = player;

                // States are added in the order INIT, PREPARE, VANISHING, END, and the fsm.next()
                // calls in the exec methods rely on that order to move from PREPARE through
                // VANISHING to END.
                _fsm.init( 4 );

                STATE.INIT       = _fsm.add( new FsmState("init", null, null) );
                STATE.PREPARE    = _fsm.add( new FsmState("prepare", entryPrepare, execWaitTime) );
                // VANISHING does its work in entryVanishing and moves on at its first execute.
                STATE.VANISHING  = _fsm.add( new FsmState("vanishing", entryVanishing, execImmediateNext) );
                STATE.END        = _fsm.add( new FsmState("end", null, null) );

                _fsm.execute();
            }

            /// <summary>
            /// Runs the full target search with the current parameters every time it is read, so
            /// setParam must come first; nothing is cached.
            /// </summary>
            public bool isExistWarpableTarget {
                get {
                    if( _skillWarp == null ) {
                        return false;
                    }
        
                    return _skillWarp.findWarpableTarget( _param.warpableRange ) != null;
                }
            }

            public void setParam( Params param ) {
                _param = param;
            }

            public string  name { get { return _stateName; } }

            /// <summary>
            /// Jumps straight to PREPARE and runs it once, so the prepare timer is set in the same
            /// frame the outer state is entered.
            /// </summary>
            public void entry(FsmSystem fsm) {
                _fsm.setState( STATE.PREPARE );
                _fsm.execute();
            }

            /// <summary>
            /// Steps the inner machine once per call. When it has reached END, the outer machine is
            /// moved on and CONTINUE is returned; otherwise END keeps the outer machine on this
            /// state.
            /// </summary>
            public FsmSystem.ACTION execute(FsmSystem fsm) {
                _fsm.execute();

                if( _fsm.isState( STATE.END ) ) {
                    fsm.next();
                    return FsmSystem.ACTION.CONTINUE;
                }

                return FsmSystem.ACTION.END;
            }

            /// <summary>
            /// The inner machine is sent back to INIT, with two execute calls, so the next entry
            /// starts clean even if it stopped in the middle of prepare.
            /// </summary>
            public void exit(FsmSystem fsm) {
                _fsm.setState( STATE.INIT );
                _fsm.execute();
                _fsm.execute();

                // Nothing is restored unless vanishing recorded the player's source point.
                if( _player == null ||
                    _skillWarp == null ||
                    !_warpSrc.isTargetting ) {

                    return;
                }

                // 登録されているなら登録座標に戻す。
                var warpPos = Vector3.zero;
                var warpIdx = IntVector3.ZERO;
                // Puts the player back at the recorded source, following its floor block if that
                // block is still active. _warpSrc is then cleared so a later exit does not move
                // the player again.
                _skillWarp.calcWarpPosAndIndex( _warpSrc, out warpPos, out warpIdx );
                _player.setPos( warpPos, true );
                _warpSrc.reset();
            }

            private void entryPrepare(FsmSystem fsm) {
                _tmpTimer = _param.prepareTime;
            }

            private void entryVanishing(FsmSystem fsm) {
                if( _skillWarp == null ) {
                    return;
                }

                // 消えるタイミングで次に行けるかコンテキスト判定とワープ先取得
                var targetPlayer = _skillWarp.findWarpableTarget( _param.warpableRange );

                // 現在のマップ情報を保持しておく
                if( _player != null ){
                    // The source is recorded, and the player removed from the map, only when the
                    // player stands on a ground block. Otherwise _warpSrc stays cleared and exit
                    // will not move the player.
                    var playerFloor = _player.getGroundBlock();
                    if( playerFloor != null ) {
                        _warpSrc.isTargetting   = true;
                        _warpSrc.pos            = _player.pos;
                        _warpSrc.floor          = playerFloor;
                        _warpSrc.relativeIndex  = _player._curIndex - playerFloor.index;
                        _warpSrc.relativePos    = _player.pos - playerFloor.getPosition(false);

                        // マップから消える
                        _player.exitMap();
                    }
                }

                // ワープ先に登録
                if( targetPlayer != null ) {
                    // Called only when a target was found. It receives the source as just
                    // recorded, which is still cleared if the player had no ground block.
                    _skillWarp.onFoundWarpableTarget( _warpSrc, targetPlayer );
                }

                _tmpTimer = _param.vanishingTime;
            }

            private FsmSystem.ACTION execWaitTime(FsmSystem fsm) {
                // Counts the timer down by TimeAdapter's delta and calls next() once it reaches
                // zero or below. Example: prepareTime 0.5 at 60 steps a second moves on after
                // about 30 calls.
                _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
                if( _tmpTimer > 0f ) {
                    return FsmSystem.ACTION.END;
                }

                fsm.next();
                return FsmSystem.ACTION.END;
            }

            private FsmSystem.ACTION execImmediateNext(FsmSystem fsm) {
                // Moves on without waiting and returns CONTINUE.
                fsm.next();
                return FsmSystem.ACTION.CONTINUE;
            }
        }
    }

    /// <summary>
    /// アトラクトスキル
    /// </summary>
    private class SkillAttract : AbstractSkillState, ISkill, ISKillInfo
    {
        /// <summary>
        /// SE label passed to SoundManager.play when the attract phase begins.
        /// </summary>
        private struct SE
        {
            public const string SKILL_ATTRACT = "SE_btl_muchi_16";
        }

        /// <summary>
        /// Ids of the five inner states, filled in the constructor.
        /// </summary>
        private struct State
        {
            public int INIT;
            public int PREPARE;
            public int ATTRACT;
            public int POST_WAIT;
            public int END;
        }
        private readonly State STATE;

        /// <summary>
        /// Added to the knock-back length in initAttract, making the pull stop 0.05 short.
        /// </summary>
        private const float ADD_AMOUNT_KNOCK_BACK_DISTANCE = -0.05f;//引くやつ特別対応

        private int _stateIndex = -1;
        private FsmSystem _fsm = new FsmSystem();
        private PlayerSkillAttractAssets _asset = null;
        private float _tmpTimer = 0f;
        /// <summary>
        /// Static, so every SkillAttract instance shares these scratch buffers. They hold 8 players
        /// and 32 enemies and are refilled on each random pick.
        /// </summary>
        private static Player[] _tmpPlayers = new Player[8];
        private static Enemy[] _tmpEnemies = new Enemy[32];

        /// <summary>
        /// Borrows the skill assets under the player's model transform, and destroy gives them
        /// back. The inner machine is built with five states and executed once at construction.
        /// </summary>
        public SkillAttract( string assetsKey, int stateIndex, Player player ) : base(player) {
            _stateIndex = stateIndex;

            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets( assetsKey, player._model.transform ) as PlayerSkillAttractAssets;

            _fsm.init( 5 );

            STATE.INIT          = _fsm.add( new FsmState("init", null, null) );
            STATE.PREPARE       = _fsm.add( new FsmState("prepare", entryPrepare, execPrepare) );
            STATE.ATTRACT       = _fsm.add( new FsmState("attract", entryAttract, execAttract) );
            STATE.POST_WAIT     = _fsm.add( new FsmState("postWait", entryPostWait, execPostWait) );
            STATE.END           = _fsm.add( new FsmState("end", null, execEnd) );

            _fsm.execute();
        }

        //-----------------------------------------------------------------------------
        // public method
        //-----------------------------------------------------------------------------
        public Player.SKILL_TYPE skillType  { get { return Player.SKILL_TYPE.ATTRACT; } }
        /// <summary>
        /// This skill cannot charge and carries no bomb type; these getters return fixed values.
        /// </summary>
        public bool              chargeable { get { return false; } }
        public float             chargeRate { get { return 0f; } }            
        public Bomb.TYPE         bombType   { get { return Bomb.TYPE.INVALID; } }
        public AbstractPlayerSkillAssets skillAssets { get { return _asset; } }

        /// 破棄
        public override void destroy() {
            // Resets the inner machine, drops the state index and returns the borrowed assets,
            // then lets the base clean up.
            reset();
            _stateIndex = -1;

            var content = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if( content != null ) {
                content.returnPlayerSkillAssets( _asset );
            }
            _asset = null;

            base.destroy();
        }

        /// リセット
        public void reset() {
            // Sends the inner machine to INIT and executes it twice, the same sequence exit and
            // PreWarpState.exit use.
            _fsm.setState( STATE.INIT );
            _fsm.execute();
            _fsm.execute();
        }

        /// キャンセル
        public void cancel() {
            reset();
        }

        /// アップデート
        public void update() {
            // Effects tick every frame, even while the inner machine sits in INIT.
            if( _asset != null && _asset.effects != null ) {
                _asset.effects.updateActive();
            }
        }

        /// ポストアップデート
        public void postUpdate() {
            // The inner machine is stepped only from here. entry just selects PREPARE, so the
            // first prepare step happens on the following postUpdate.
            _fsm.execute();
        }

        /// 開始
        public bool begin( Player player, bool isDelay ) {
            // Starting the skill only switches the player into this skill's state; the work begins
            // in entry.
            player.setState( _stateIndex, false );
            return true;
        }

        /// 終了
        public void end( Player player, bool isDelay ) {
        }

        ///ポーズの開始
        public void onPause() {
            if( _asset != null ) {
                _asset.effects.pauseAll();
            }
        }

        ///ポーズ解除
        public void onResume() {
            if( _asset != null ) {
                _asset.effects.resumeAll();
            }
        }

        /// 委譲開始
        public void onStartEntrust( bool requestSkillReset ) {
            // Handing control over cancels any attract in progress through reset.
            reset();
        }

        /// 委譲終了
        public void onEndEntrust() {
        }

        /// ボム外部委譲
        public bool setBombType( Bomb.TYPE bombType ) { return false; }

        /// プレイヤー速度パラメータ取得
        public Player.SpeedParam getSpeedParam() {
            return SpeedParam.INVALID;
        }

        /// ステートに入る
        public override void entry(FsmSystem fsm) {
            // Before the attract starts, a lifted bomb is dropped and the move animation speed is
            // restored.
            base.entry(fsm);

            var playerInstance = getPlayerInstance();
            if( playerInstance != null ) {

                // 持ち上げていたら解除
                if( playerInstance.isLift ) {
                    playerInstance.dropLiftBomb();
                }

                // アニメーション速度もとに戻す
                playerInstance.resetMoveAnimSpeed();

            }
            // Only selects PREPARE; postUpdate runs it.
            _fsm.setState( STATE.PREPARE );
            
        }

        /// アクション
        public override FsmSystem.ACTION execute(FsmSystem fsm) {
            // While the inner machine runs, the outer state keeps applying forced movement and map
            // updates to the player. When updateMovePosCmd returns true, the player is set back to
            // PLAY, which leaves this state.
            var player = getPlayerInstance();
            if( player == null ) {
                return FsmSystem.ACTION.END;
            }

            if( player.updateMovePosCmd() ) {
                fsm.setState( player.STATE.PLAY );
                return FsmSystem.ACTION.END;
            }

            player.updateForceMove();
            player.updateByMap( fsm );
            return FsmSystem.ACTION.END;
        }

        /// ステートを出る時の処理
        public override void exit(FsmSystem fsm) {

            // An attract still in progress is driven to END, whose execEnd puts the machine back
            // in INIT. Leaving while already in INIT skips this.
            if( !_fsm.isState(STATE.INIT) ) {
                _fsm.setState(STATE.END);
                _fsm.execute();
                _fsm.execute();
            }

            // エフェクト
            stopEffect( PlayerSkillAttractAssets.EFF.ATTRACT );

            // The one-shot trigger is also reset here, so a trigger still pending does not fire
            // after the state is left.
            var playerInstance = getPlayerInstance();
            if( playerInstance != null ) {
                // スペシャルスキルアニメ終了
                var charaModel = playerInstance._charaModel;
                if( charaModel != null ) {
                    charaModel.resetAnimTrigger(ANIM.TRIG_ONE_SHOT_SPECIAL_SKILL);
                }
            }

            reset();
            base.exit(fsm);
        }

        //-----------------------------------------------------------------------------
        // private method
        //-----------------------------------------------------------------------------
        private void entryPrepare(FsmSystem fsm) {
            // Prepare time comes from the shared attract definition data.
            var def = SingletonBase<DefineManager>.getInstance().playerSkilAttractlDef;
            _tmpTimer = def.prepareTime;

            // 向いている方向に顔を向けておく
            var playerInstance = getPlayerInstance();
            if( playerInstance != null ){
                var model = playerInstance._model;
                if( model != null ) {
                    // Turns the model toward one cell ahead along fixForward, converted to world
                    // space with indexToPos.
                    model.transform.LookAt( playerInstance.pos + MapUtility.indexToPos( playerInstance.fixForward ) );
                }
            }

        }

        private FsmSystem.ACTION execPrepare(FsmSystem fsm) {
            // Counts down prepareTime; the machine moves on only after the timer reaches zero or
            // below.
            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            if( _tmpTimer > 0f ) {
                return FsmSystem.ACTION.END;
            }

            fsm.next();
            return FsmSystem.ACTION.END;
        }

        private void entryAttract(FsmSystem fsm) {
            var def = SingletonBase<DefineManager>.getInstance().playerSkilAttractlDef;
            // Starts the judge window. The animation trigger, effect, SE and cooldown all fire
            // here, whether or not anything is caught later.
            _tmpTimer = def.judgeTime;
            var playerInstance = getPlayerInstance();

            if( playerInstance != null ) {
                var charaModel = playerInstance._charaModel;
                if( charaModel != null ) {
                    charaModel.setAnimTrigger( ANIM.TRIG_ONE_SHOT_SPECIAL_SKILL );
                }
            }

            // エフェクト
            playEffect( PlayerSkillAttractAssets.EFF.ATTRACT );

            // SE
            SingletonBaseWithGameObject<SoundManager>.getInstance().play( SE.SKILL_ATTRACT, -1f );

            // クールタイム処理
            requestCoolDown( def.coolTime );
        }

        private FsmSystem.ACTION execAttract(FsmSystem fsm) {
            // アトラクト処理
            if( initAttract() ){
                fsm.next();
                return FsmSystem.ACTION.END;
            }

            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            if( _tmpTimer > 0f ) {
                return FsmSystem.ACTION.END;
            }

            fsm.next();
            return FsmSystem.ACTION.END;
        }

        private void entryPostWait(FsmSystem fsm) {
            var def = SingletonBase<DefineManager>.getInstance().playerSkilAttractlDef;
            // After the attract, the player stays in this skill for postWaitTime.
            _tmpTimer = def.postWaitTime;
        }

        private FsmSystem.ACTION execPostWait(FsmSystem fsm) {
            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            if( _tmpTimer > 0f ) {
                return FsmSystem.ACTION.END;
            }

            // The player is returned to PLAY before the inner machine advances. Returning CONTINUE
            // lets it reach END, whose execEnd sends it back to INIT.
            var playerInstance = getPlayerInstance();
            if( playerInstance != null ) {
                playerInstance.setState( playerInstance.STATE.PLAY, false );
            }
            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }

        private FsmSystem.ACTION execEnd(FsmSystem fsm) {
            // Back in INIT, the machine idles until the next entry selects PREPARE.
            fsm.setState( STATE.INIT );
            return FsmSystem.ACTION.CONTINUE;
        }

        /// アトラクト処理
        private bool initAttract() {
            // ターゲット検索
            var playerInstance = getPlayerInstance();
            // Returns true only when something was caught. Scanning stops at the first cell
            // holding a bomb, a player or enemies, or at the first missing map element.
            if( playerInstance == null ) {
                return false;
            }
            var def = SingletonBase<DefineManager>.getInstance().playerSkilAttractlDef;
            var map = playerInstance.map;
            var bombController = playerInstance._bomb;

            var myIdx = playerInstance.idx;
            var targetIdx = myIdx;
            var norm = playerInstance.fixForward;
            // Walks up to def.range cells along fixForward. Only x and z advance each step; y
            // stays at the player's height.
            var searchMax = def.range;

            for( int i = 0; i < searchMax; ++i ){
                targetIdx.x += norm.x;
                targetIdx.z += norm.z;
                var idx = targetIdx;

                // Each step checks the player's own level and the level one above. A null element
                // on either level ends the search with false.
                for( int yIndex = 0; yIndex < 2; idx.y++,yIndex++ ){
                    var mapElem = map.getMapElement(idx);
                    if( mapElem == null ){
                        return false;
                    }

                    // ボム
                    if( mapElem.isExistBomb(true) ){
                        // Within a cell a bomb is handled before players, and players before
                        // enemies. A null bomb ends the scan with false.
                        var bomb = mapElem.bomb;
                        if( bomb == null ) {
                            return false;
                        }

                        var param = new Bomb.AttractRequestParam();
                        param.invokerType = Bomb.AttractRequestParam.INVOKER_TYPE.PLAYER;
                        param.dir = -norm;
                        param.speed = def.attractSpeed;
                        // The bomb is pulled toward the caster (dir is -norm) for one more cell
                        // than the steps already walked, plus the extra distance. Example: a bomb
                        // found at i = 1, two cells ahead, with addAttractDistance 0 asks for a
                        // slide of 2.
                        param.slideRequestDistance = i + 1 + def.addAttractDistance;

                        // 自分以外のプレイヤーを検索対象にする
                        param.existCheckPlayers = BattleDef.ALL_PLAYER_BITS32;
                        // Clearing the caster's bit leaves it out of the player set passed to
                        // attractBombRequest.
                        param.existCheckPlayers.drop( playerInstance.playerIndex );

                        if( !bombController.attractBombRequest( bomb, param, null ) ) {
                            return false;
                        }

                        return true;
                    }

                    // プレイヤー
                    if( mapElem.isExistPlayer ) {
                        // One eligible player in the cell is chosen at random. If none is
                        // eligible, the scan stops with false instead of looking further.
                        var player = getTargetPlayerRandom( mapElem.playerBits );
                        if( player == null ) {
                            return false;
                        }

                        var playerPos = player.pos;
                        // The pull aims at the centre of the caster's cell rather than its exact
                        // position, and height is ignored.
                        var myPos = MapUtility.indexToPos( myIdx );
                        var vec = myPos - playerPos;
                        vec.y = 0f;

                        var param = new Player.KnockBackParam();
                        param.dir = vec.normalized;
                        // Example: a target 3 units from that centre with addAttractDistance 0
                        // gets len 3 + 0 - 0.05 = 2.95 along the normalized direction.
                        param.len = vec.magnitude + def.addAttractDistance + ADD_AMOUNT_KNOCK_BACK_DISTANCE; // だんごが1ブロック内に完全に収まるよう調整
                        param.spd = def.attractSpeed;

                        player.knockBackRequestByPlayer( playerInstance.playerIndex, param );
                        return true;
                    }

                    // 敵 
                    if( mapElem.isExistEnemies ) {
                        // A random eligible enemy is stunned, and the result of stun() decides the
                        // return value, so a failed stun ends the scan with false.
                        var ai = getTargetEnemyRandom(mapElem.enemyBits);
                        if( ai == null ) {
                            return false;
                        }

                        if( !ai.stun() ) {
                            return false;
                        }
                        
                        return true;
                    }

                }

            }

            // Reached when all range cells were walked and nothing was found.
            return false;
        }

        private Player getTargetPlayerRandom( Bit32 playerBits ){
            // Collects players whose bit is set and who are not invincible, stunned or dead into
            // the shared _tmpPlayers buffer, then picks one through RandomManager.range over the
            // collected count. Returns null if none qualifies.
            var playerInstance = getPlayerInstance();
            if( playerInstance == null || playerInstance.player == null ) {
                return null;
            }

            var playerController = playerInstance.player;
            int plCount = 0;
            for( int i = 0; i < playerController.playerMax; i++ ){
                if( !playerBits.isUp(i) ){
                    continue;
                }

                var aryTarget = playerController.getPlayer(i);
                if( aryTarget == null || aryTarget._status.isInvincible() || aryTarget.isStun || aryTarget.isDead ) {
                    continue;
                }

                _tmpPlayers[plCount] = aryTarget;
                plCount++;
            }

            if( plCount <= 0 ) {
                return null;
            }

            return _tmpPlayers[SingletonBase<RandomManager>.getInstance().range(0, plCount)];
        }

        private Enemy getTargetEnemyRandom( Bit32 enemyBits ){
            // Same as the player pick, but over the enemy controller's enemyCount, with no
            // invincibility check, and storing candidates in _tmpEnemies.
            var playerInstance = getPlayerInstance();
            if( playerInstance == null || playerInstance.enemy == null ) {
                return null;
            }

            var enemyController = playerInstance.enemy;
            int plCount = 0;
            for( int i = 0; i < enemyController.enemyCount; i++ ){
                if( !enemyBits.isUp(i) ){
                    continue;
                }

                var aryTarget = enemyController.getEnemy(i);
                if( aryTarget == null || aryTarget.isStun || aryTarget.isDead() ) {
                    continue;
                }

                _tmpEnemies[plCount] = aryTarget;
                plCount++;
            }

            if( plCount <= 0 ) {
                return null;
            }

            return _tmpEnemies[SingletonBase<RandomManager>.getInstance().range( 0, plCount)];

        }



        private void playEffect( PlayerSkillAttractAssets.EFF eff ){
            // Effect ids are the EFF values cast to int. Missing assets or effects turn this into
            // a no-op.
            if( _asset == null ) {
                return;
            }

            var effect = _asset.effects;
            if( effect == null ) {
                return;
            }
            effect.playEffect( (int)eff );
        }

        private void stopEffect( PlayerSkillAttractAssets.EFF eff ){
            if ( _asset == null ) {
                return;
            }

            var effect = _asset.effects;
            if ( effect == null ) {
                return;
            }
            effect.stopEffect( (int)eff );
        }

    }

    /// <summary>
    /// ボム投げスキル
    /// </summary>
    private class SkillBombExplosionShot : AbstractSkillShot
    {
        public SkillBombExplosionShot( string assetsKey, int stateIndex, Player player, Transform root ) : base( stateIndex, player)
        {
            // Borrows the assets under the player's model, then reparents the per-bullet striking
            // effects to root, indices from strikingEffIndexStart up to but not including
            // strikingEffIndexEnd. If the cast yields null, nothing is reparented and _asset stays
            // null.
            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets( assetsKey, player._model.transform ) as PlayerSkillBombExplosionShotAssets;
            if( _asset == null ) {
                return;
            }
            for( int i = _asset.strikingEffIndexStart; i < _asset.strikingEffIndexEnd; i++  ) {
                _asset.effects.setParent(i, root);
            }
        }

        //-----------------------------------------------------------------------------
        // public method
        //-----------------------------------------------------------------------------
        public override Player.SKILL_TYPE    skillType   { get { return Player.SKILL_TYPE.BOMB_EXPLOSION_SHOT; } }
        public override AbstractPlayerSkillAssets skillAssets { get { return _asset; } }

        /// 破棄
        public override void destroy() {
            // Gives the borrowed assets back before the base cleanup.
            var content = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if( content != null ) {
                content.returnPlayerSkillAssets( _asset );
            }
            _asset = null;
            base.destroy();
        }

        // アップデート
        public override void update() {
            base.update();

            if( _asset != null && _asset.effects != null ) {
                _asset.effects.updateActive();
            }

            // Counts down the hit SE throttle that onHitBullet sets.
            if( _hitSeTimer > 0f ) {
                _hitSeTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            }
        }

        ///ポーズの開始
        public override void onPause() {
            // Pause runs the base first, while resume restores the effects first and the base
            // last, so the two steps happen in reverse order.
            base.onPause();

            if( _asset != null ) {
                _asset.effects.pauseAll();
            }
        }

        ///ポーズ解除
        public override void onResume() {
            if( _asset != null ) {
                _asset.effects.resumeAll();
            }
            base.onResume();
        }

        /// ステートから出る時の処理
        public override void exit(FsmSystem fsm)
        {
            if( _asset != null ) {
                // Effect 0 is the shot effect that onStartShot plays.
                _asset.effects.stopEffect(0);
            }
            base.exit( fsm );
        }

        //-----------------------------------------------------------------------------
        // protected method
        //-----------------------------------------------------------------------------
        protected override AbstractBullet createBullet() {
            // Each call returns a new Bullet, whose striking handles the cells it reaches.
            return new Bullet();
        }

        protected override void onStartShot() {
            // Clears the SE throttle so the first hit of a new shot can play its sound.
            _hitSeTimer = 0f;

            if( _asset == null ) {
                return;
            }

            _asset.effects.playEffect(0);

            var playerInstance = getPlayerInstance();
            if( playerInstance == null ) {
                return;
            }

            var label = _asset.getSeLabel( PlayerSkillBombExplosionShotAssets.SE.SHOT );
            playerInstance.playSe( label );
        }

        /// <summary>
        /// Each bullet plays its own striking effect at its cell. Example: strikingEffIndexStart 2
        /// and bulletIndex 1 play effect 3. Only indices below strikingEffIndexEnd are the ones
        /// reparented in the constructor.
        /// </summary>
        protected override void onStartBullet(int bulletIndex, IntVector3 shotMapIdx ) {
            if( _asset == null ) {
                return;
            }

            // 爆発のエフェクトもた個別に設定する
            _asset.effects.playEffect( _asset.strikingEffIndexStart + bulletIndex, MapUtility.indexToPos(shotMapIdx) );
        }

        protected override void onHitBullet() {
            if( _asset == null ) {
                return;
            }

            // SE制限
            if( _hitSeTimer > 0f ) {
                return;
            }

            var playerInstance = getPlayerInstance();
            if( playerInstance == null ) {
                return;
            }

            var label = _asset.getSeLabel( PlayerSkillBombExplosionShotAssets.SE.HIT );
            playerInstance.playSe( label );

            // Once the hit SE has played, further hits stay silent until update counts the timer
            // down. Example: with playHitSeInterval 0.2, hits in the next 0.2 seconds of update
            // time play no sound.
            _hitSeTimer = _asset.playHitSeInterval;
        }

        protected override float getPrepareTime() {
            // Each getter reads the define data on every call, so changes to it apply from the
            // next read.
            var Def = SingletonBase<DefineManager>.getInstance().playerSkillBombExplosionShotDefData;
            return Def.prepareTime;
        }
        protected override int getRange() {
            var Def = SingletonBase<DefineManager>.getInstance().playerSkillBombExplosionShotDefData;
            return Def.range;
        }
        protected override float getPreShotTime() {
            var Def = SingletonBase<DefineManager>.getInstance().playerSkillBombExplosionShotDefData;
            return Def.preShotTime;
        }
        protected override float getShotTime() {
            var Def = SingletonBase<DefineManager>.getInstance().playerSkillBombExplosionShotDefData;
            return Def.shotTimePer1Block;
        }
        protected override float getCoolTime() {
            var Def = SingletonBase<DefineManager>.getInstance().playerSkillBombExplosionShotDefData;
            return Def.coolTime;
        }


        //-----------------------------------------------------------------------------
        // private field
        //-----------------------------------------------------------------------------
        private PlayerSkillBombExplosionShotAssets _asset = null;
        /// <summary>
        /// Time left before another hit SE may play; zero or below allows it.
        /// </summary>
        private float _hitSeTimer = 0f;

        //-----------------------------------------------------------------------------
        // private class
        //-----------------------------------------------------------------------------

        //飛んでくパーツ
        private class Bullet : AbstractBullet
        {
            public Bullet() {
            }

            //当たった時の処理
            protected override void striking( out bool isHit, Map.MapElement mapElem, PlayerController player, EnemyController enemy, BombController bomb, int myPlayerIndex ) {
                // isHit becomes true if at least one player or enemy in the cell is stunned or a
                // bomb there is asked to explode. It stays false for a null element.
                isHit = false;

                if( mapElem == null ) {
                    return;
                }

                if( player != null && mapElem.isExistPlayer ) {
                    // Every eligible player in the cell is stunned, not just one. The caster's
                    // index is passed to stunRequestByPlayer as the source.
                    for( int i = 0; i < player.playerMax; i++ ){
                        if( !mapElem.isExist(i) ){
                            continue;
                        }

                        var hitPlayer = player.getPlayer(i);

                        // 情報が無い、プレイヤーがデッドしている or プレイヤーはまだ初期化状態ならスルー
                        if( hitPlayer == null || hitPlayer.isInit || hitPlayer.isDead || hitPlayer.isStun) {
                            continue;
                        }

                        hitPlayer.stunRequestByPlayer(myPlayerIndex);
                        isHit = true;
                    }
                }

                if( enemy != null && mapElem.isExistEnemies ) {
                    for( int i = 0; i < enemy.enemyCount; i++ ){
                        if( !mapElem.isExistEnemy(i) ){
                            continue;
                        }

                        var hitAI = enemy.getEnemy(i);

                        // 情報が無い、デッドしている or ハマリ状態ならスルー
                        if( hitAI == null || hitAI.isDead() || hitAI.isStun ) {
                            continue;
                        }

                        hitAI.stun();
                        isHit = true;
                    }
                }

                // A bomb in the cell is detonated through the bomb controller, not stunned.
                if( bomb != null && mapElem.isExistBomb(true) ) {
                    bomb.explosionRequest( mapElem.bomb );
                    isHit = true;
                }

            }

        }
    }

    /// <summary>
    /// ボムが操作出来なくなるスキル
    /// </summary>
    private partial class SkillBombInvalidateShot : AbstractSkillShot
    {
        public SkillBombInvalidateShot( string assetsKey, int stateIndex, Player player, Transform root ) : base( stateIndex, player)
        {
            // Same setup as the explosion shot: borrow the assets under the model, then reparent
            // the striking effects to root. A null cast result leaves _asset null.
            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets( assetsKey, player._model.transform ) as PlayerSkillBombInvalidateShotAssets;
            if( _asset == null ) {
                return;
            }
            for( int i = _asset.strikingEffIndexStart; i < _asset.strikingEffIndexEnd; i++  ) {
                _asset.effects.setParent(i, root);
            }
        }

        //-----------------------------------------------------------------------------
        // public method
        //-----------------------------------------------------------------------------
        public override Player.SKILL_TYPE    skillType   { get { return Player.SKILL_TYPE.BOMB_INVALIDATE_SHOT; } }
        public override AbstractPlayerSkillAssets skillAssets { get { return _asset; } }

        /// 破棄
        public override void destroy() {
            var content = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if( content != null ) {
                content.returnPlayerSkillAssets( _asset );
            }
            _asset = null;
            base.destroy();
        }

        // アップデート
        public override void update() {
            // Ticks the effects and counts down the hit SE timer.
            base.update();

            if( _asset != null && _asset.effects != null ) {
                _asset.effects.updateActive();
            }

            if( _hitSeTimer > 0f ) {
                _hitSeTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            }
        }

        ///ポーズの開始
        public override void onPause() {
            base.onPause();

            if( _asset != null ) {
                _asset.effects.pauseAll();
            }
        }

        ///ポーズ解除
        public override void onResume() {
            if( _asset != null ) {
                _asset.effects.resumeAll();
            }
            base.onResume();
        }

        /// ステートから出る時の処理
        public override void exit(FsmSystem fsm)
        {
            if( _asset != null ) {
                _asset.effects.stopEffect(0);
            }

            base.exit( fsm );
        }

        //-----------------------------------------------------------------------------
        // protected method
        //-----------------------------------------------------------------------------
        protected override AbstractBullet createBullet() {
            return new Bullet();
        }

        protected override void onStartShot() {
            // Clears the hit SE throttle, then plays shot effect 0 and the SHOT SE when the assets
            // and the player are present.
            _hitSeTimer = 0f;

            if( _asset == null ) {
                return;
            }

            _asset.effects.playEffect(0);

            var playerInstance = getPlayerInstance();
            if( playerInstance == null ) {
                return;
            }

            var label = _asset.getSeLabel( PlayerSkillBombInvalidateShotAssets.SE.SHOT );
            playerInstance.playSe( label );
        }

        /// <summary>
        /// Places each bullet's striking effect at its cell, offset from strikingEffIndexStart by
        /// the bullet index, as in the explosion shot.
        /// </summary>
        protected override void onStartBullet( int bulletIndex, IntVector3 shotMapIdx ) {
            if( _asset == null ) {
                return;
            }

            // 爆発のエフェクトもた個別に設定する
            _asset.effects.playEffect( _asset.strikingEffIndexStart + bulletIndex, MapUtility.indexToPos(shotMapIdx) );
        }

        //-----------------------------------------------------------------------------
        // private field
        //-----------------------------------------------------------------------------
        private PlayerSkillBombInvalidateShotAssets _asset = null;
        private float _hitSeTimer = 0f;

    }
}
