/*
 * Implements three player skills as nested classes of Player. The first is a shot whose bullets
 * stun players and enemies and send an unexplosion request for bombs on the cells they reach. The
 * second lays sliding bomb areas up to a fixed limit, and the third places a chain of bombs
 * forward from the player. Each of the two skill states runs a private FsmSystem inside the
 * player's state machine: begin switches the player to the skill's state index, entry picks the
 * first inner state, and execute handles movement and map updates before advancing the inner
 * machine. The last inner state returns the player to PLAY. The mine skill pairs a fixed pool of
 * listeners with an order array so the oldest area is reused once the limit is hit, while the
 * chain skill learns of each placement through Bomb.IInvoker callbacks that set a flag the next
 * inner state reads.
 */
using System.Xml.Serialization;
using UnityEngine;
using SpriteDataDef;

/// <summary>
/// プレイヤー
/// </summary>
public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{

    /// <summary>
    /// 爆弾を止めるゆうえきスキル
    /// </summary>
    private partial class SkillBombInvalidateShot : AbstractSkillShot
    {
        /// <summary>
        /// 動的弾
        /// </summary>
        private class Bullet : AbstractSkillShot.AbstractBullet
        {
            /// <summary>
            /// ストライキング
            /// </summary>
            /// <param name="isHit">ヒットフラグ</param>
            /// <param name="mapElem">マップ上の弾の位置</param>
            /// <param name="player">プレイヤーコントローラ</param>
            /// <param name="enemy">エネミーコントローラ</param>
            /// <param name="bomb">ボムコントローラ</param>
            /// <param name="myPlayerIndex">プレイヤーインデックス</param>
            protected override void striking(out bool isHit, Map.MapElement mapElem, PlayerController player, EnemyController enemy, BombController bomb, int myPlayerIndex)
            {
                // isHit starts false and becomes true only when at least one player or enemy is
                // stunned here or a bomb is sent an unexplosion request; a null element affects
                // nothing and reports no hit.
                isHit = false;

                if (mapElem == null) {
                    return;
                }

                // プレイヤーに当たった
                if (player != null && mapElem.isExistPlayer) {
                    // Every player slot up to playerMax is tested against the element's occupancy.
                    // Players still initialising, dead or already stunned are skipped, so hitting
                    // an already stunned player neither stuns again nor counts as a hit. Each stun
                    // is credited to myPlayerIndex.
                    for (int aI = 0; aI < player.playerMax; aI++) {
                        if (!mapElem.isExist(aI)) {
                            continue;
                        }

                        Player aP = player.getPlayer(aI);
                        if (aP == null || aP.isInit || aP.isDead || aP.isStun) {
                            continue;
                        }

                        aP.stunRequestByPlayer(myPlayerIndex);
                        isHit = true;
                    }
                }

                // 敵に当たった
                if (enemy != null && mapElem.isExistEnemies) {
                    // Enemies follow the same pattern: only enemies the element reports as
                    // present, alive and not yet stunned are stunned, and each one stunned marks
                    // the shot as a hit.
                    for (int aI = 0; aI < enemy.enemyCount; aI++) {
                        if (!mapElem.isExistEnemy(aI)) {
                            continue;
                        }

                        Enemy aE = enemy.getEnemy(aI);
                        if (aE == null || aE.isDead() || aE.isStun) {
                            continue;
                        }

                        aE.stun();
                        isHit = true;
                    }
                }

                // 爆弾に当たった
                if (bomb != null && mapElem.isExistBomb(true)) {
                    // The bomb is not removed here; BombController receives an unexplosion request
                    // for the element's bomb, and isExistBomb(true) decides whether the element
                    // counts as holding one.
                    bomb.unexplosionRequest(mapElem.bomb);
                    isHit = true;
                }
            }
        }

        /// <summary>
        /// 当たった時に呼ばれるフック
        /// </summary>
        protected override void onHitBullet()
        {
            // Hit sounds are throttled: while _hitSeTimer is above zero every further hit stays
            // silent, and after a sound plays the timer is set to the asset's playHitSeInterval.
            // With no asset or no owning player nothing plays and the timer is left as it was.
            if (_asset == null || _hitSeTimer > 0f) {
                return;
            }
            Player aP = getPlayerInstance();
            if (aP == null) {
                return;
            }
            string aLabel = _asset.getSeLabel(PlayerSkillBombInvalidateShotAssets.SE.HIT);
            aP.playSe(aLabel);
            _hitSeTimer = _asset.playHitSeInterval;
        }

        /// <summary>
        /// 準備時間を返す
        /// </summary>
        /// <returns>準備時間</returns>
        protected override float getPrepareTime()
        {
            // Each of these getters reads the definition data on every call instead of caching it,
            // so prepare time, range, pre-shot wait, per-block shot time and cool time always
            // follow what DefineManager currently holds.
            PlayerSkillBombInvalidateShotDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombInvalidateShotDefData;
            return aDef.prepareTime;
        }

        /// <summary>
        /// 射程を返す
        /// </summary>
        /// <returns>射程</returns>
        protected override int getRange()
        {
            PlayerSkillBombInvalidateShotDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombInvalidateShotDefData;
            return aDef.range;
        }

        /// <summary>
        /// 発射前の待ち時間を返す
        /// </summary>
        /// <returns>発射前の待ち時間</returns>
        protected override float getPreShotTime()
        {
            PlayerSkillBombInvalidateShotDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombInvalidateShotDefData;
            return aDef.preShotTime;
        }

        /// <summary>
        /// ブロック1つ進むごとの発射時間を返す
        /// </summary>
        /// <returns>発射時間</returns>
        protected override float getShotTime()
        {
            PlayerSkillBombInvalidateShotDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombInvalidateShotDefData;
            return aDef.shotTimePer1Block;
        }

        /// <summary>
        /// クールダウン時間を返す
        /// </summary>
        /// <returns>クールダウン時間</returns>
        protected override float getCoolTime()
        {
            PlayerSkillBombInvalidateShotDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombInvalidateShotDefData;
            return aDef.coolTime;
        }
    }

    /// <summary>
    /// ボムスライド機雷
    /// </summary>
    private class SkillBombSlideMine : AbstractSkillState, ISkill, InstantController.IUser, ISKillInfo
    {
        /// <summary>
        /// SE定義
        /// </summary>
        private struct SE
        {
            /// <summary>
            /// 起動
            /// </summary>
            public const string LAY = "SE_btl_jyuin_pose_25";

            /// <summary>
            /// 爆発
            /// </summary>
            public const string DETONATION = "SE_btl_jyuin_kidou_25";
        }

        /// <summary>
        /// ステート定義
        /// </summary>
        private struct State
        {
            /// <summary>
            /// Each field receives the id that _fsm.add returns in the constructor, which is the
            /// only place the readonly STATE field can be written.
            /// </summary>
            public int INIT;
            public int PREPARE;
            public int LAY;
            public int END;
        }

        /// <summary>
        /// エリアイベントの受信クラス
        /// </summary>
        private class AreaEventListener : BombSlideArea.IEventListener
        {
            /// <summary>
            /// ボムスライドエリア
            /// </summary>
            private BombSlideArea _area;
            /// <summary>
            /// スキルクラスのインスタンス
            /// </summary>
            private Player.SkillBombSlideMine _skill;
            /// <summary>
            /// エリアID
            /// </summary>
            private int _areaId = INVALID_AREA_ID;
            /// <summary>
            /// あたりエフェクトのID
            /// </summary>
            private int _detonationEffId = -1;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="areaId">エリアID</param>
            /// <param name="detonationEffId">爆発エフェクトID</param>
            /// <param name="skill">スキル実行中クラス</param>
            public AreaEventListener(int areaId, int detonationEffId, Player.SkillBombSlideMine skill)
            {
                // _areaId is this listener's slot in _areaEventListeners and _usedIds and never
                // changes; _detonationEffId is the effect index played for every area this slot
                // hosts; _area stays null until registerArea attaches an area.
                _areaId = areaId;
                _detonationEffId = detonationEffId;
                _skill = skill;
            }

            /// <summary>
            /// ボムスライドエリアプロパティ
            /// </summary>
            public BombSlideArea area {
                // Non-null exactly while an area is attached to this slot; reset, postUpdate and
                // registerArea use it to tell occupied slots from free ones.
                get { return _area; }
            }

            /// <summary>
            /// ボムスライドエリアを設定
            /// </summary>
            /// <param name="area">ボムスライドエリア</param>
            public void setArea(BombSlideArea area)
            {
                _area = area;
            }

            /// <summary>
            /// 爆弾スライドエリアが爆発した時に呼ばれる
            /// </summary>
            public void onBombSlideAreaDetonation() {
                // The detonation effect uses the area's current map index, so it appears where the
                // area has slid to, with the effect id that belongs to this slot.
                _skill.playDetonationEffect(_area.mapIdx, _detonationEffId);
            }

            /// <summary>
            /// 爆弾スライドエリアが破棄できる状態になった時に呼ばれる
            /// </summary>
            public void onBombSlideAreaShouldDispose() {
                // The listener does not dispose the area itself; it asks the skill to deactivate
                // the instant by the area's InstantController index, which is a different number
                // from this listener's _areaId.
                _skill.deactivateArea(_area.idx);
            }

            /// <summary>
            /// 爆弾スライドエリアが非アクティブになる時に呼ばれる
            /// </summary>
            public void onBombSlideAreaDeactivate() {
                // The slot is unregistered before _area is cleared because unregisterArea returns
                // early when the slot's area is already null; in the other order _areaCnt and the
                // order array would keep a stale entry.
                _skill.onDeactivate(_areaId);
                _area = null;
            }

            /// <summary>
            /// 爆弾スライドエリアがマップから離れた時に呼ばれる
            /// </summary>
            /// <param name="from">離れた座標</param>
            public void onBombSlideAreaExitMap(IntVector3 from) {
                // An area leaving the map gets the same detonation effect and sound, but at the
                // coordinate it left from rather than at its mapIdx.
                _skill.playDetonationEffect(from, _detonationEffId);
            }
        }

        /// <summary>
        /// 無効な爆弾スライドエリアのID
        /// </summary>
        private const int INVALID_AREA_ID = -1;


        /// <summary>
        /// ステート
        /// </summary>
        private FsmSystem _fsm = new FsmSystem();
        /// <summary>
        /// ステート定義
        /// </summary>
        private readonly Player.SkillBombSlideMine.State STATE;
        /// <summary>
        /// アセット
        /// </summary>
        private PlayerSkillBombSlideMineAssets _asset;
        /// <summary>
        /// ステートIDリライト用自己ステートインデックス
        /// </summary>
        private int _stateIndex = -1;
        /// <summary>
        /// 時間計測用
        /// </summary>
        private float _tmpTimer;
        /// <summary>
        /// エリアイベントの受信インスタンス
        /// </summary>
        private Player.SkillBombSlideMine.AreaEventListener[] _areaEventListeners;
        /// <summary>
        /// エフェクトのIDのリング用
        /// </summary>
        private int[] _usedIds;
        /// <summary>
        /// エリアの有効なインデックスの開始地点
        /// </summary>
        private int _usedIdHead;
        /// <summary>
        /// エリアの有効なインデックスの終了地点
        /// </summary>
        private int _usedIdTail;
        /// <summary>
        /// アクティブなエリアをカウントするための変数
        /// </summary>
        private int _areaCnt;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="assetsKey">アセットのresources.assets.setupから取得するキー</param>
        /// <param name="stateIndex">ステートインデックス</param>
        /// <param name="player">プレイヤー</param>
        /// <param name="root">コンテンツマネージャーの親</param>
        public SkillBombSlideMine(string assetsKey, int stateIndex, Player player, Transform root) : base(player)
        {
            // _stateIndex is the player-level state this skill occupies; begin passes it to
            // player.setState.
            _stateIndex = stateIndex;

            // コンテンツ取得
            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets(assetsKey, root) as PlayerSkillBombSlideMineAssets;

            // エリアイベントの作成とindexからマップの要素を逆引きする配列の作成
            PlayerSkillBombSlideMineDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombSlideMineDef;
            // Both arrays are sized by layCount, the number of areas that may be active at once.
            // When the definition is missing they stay null.
            if (aDef != null) {
                _areaEventListeners = new AreaEventListener[aDef.layCount];
                _usedIds = new int[aDef.layCount];
                // Listeners are created only while both a slot and an effect id remain, pairing
                // slot aJ with effect id detonationEffIdStart + aJ. Example: layCount 4, start 10,
                // end 12 gives slot 0 effect 10 and slot 1 effect 11, while slots 2 and 3 stay
                // null; entryLay caps active areas by the same effect-id span.
                for (int aI = _asset.detonationEffIdStart, aJ = 0; aJ < _areaEventListeners.Length && aI < _asset.detonationEffIdEnd; aI++, aJ++) {
                    _areaEventListeners[aJ] = new AreaEventListener(aJ, aI, this);
                    _usedIds[aJ] = INVALID_AREA_ID;
                }
            }

            // ステート登録
            _fsm.init(4);
            // Registration order defines where fsm.next() leads: PREPARE's timer ends in LAY, and
            // LAY's immediate next reaches END. INIT has no handlers, so parking the machine there
            // does nothing until entry selects PREPARE.
            STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
            STATE.PREPARE = _fsm.add(new FsmState("prepare", entryPrepare, execWaitTime, null));
            STATE.LAY = _fsm.add(new FsmState("lay", entryLay, execImmediateNext, null));
            STATE.END = _fsm.add(new FsmState("end", entryEnd, null, null));
            // The inner machine starts idle in INIT; nothing is laid until the player enters this
            // skill's state.
            _fsm.setState(STATE.INIT);
            _fsm.execute();
        }

        /// <summary>
        /// スキルタイプにアクセスするプロパティ
        /// </summary>
        public Player.SKILL_TYPE skillType {
            get { return Player.SKILL_TYPE.BOMB_SLIDE_MINE; }
        }


        /// <summary>
        /// ボム投げ距離がチャージ可能かアクセスするプロパティ
        /// </summary>
        public bool chargeable {
            get { return false; }
        }


        /// <summary>
        /// ボム投げ距離のチャージ率にアクセスするプロパティ
        /// </summary>
        public float chargeRate {
            get { return 0.0f; }
        }


        /// <summary>
        /// ボムの種類にアクセスするプロパティ
        /// </summary>
        public Bomb.TYPE bombType {
            get { return Bomb.TYPE.INVALID; }
        }

        /// <summary>
        /// 委譲可能にアクセスするプロパティ
        /// </summary>
        public override bool entrustEnable {
            // Returning true allows this skill to be entrusted; onStartEntrust then only stops the
            // lay sequence.
            get { return true; }
        }


        /// <summary>
        /// 床に影響があるスキルか取得するプロパティ
        /// </summary>
        public override bool isInfluenceTheFloor {
            get { return true; }
        }

        /// <summary>
        /// スキルアセットにアクセスするプロパティ
        /// </summary>
        public AbstractPlayerSkillAssets skillAssets {
            get { return _asset; }
        }

        /// <summary>
        /// 削除
        /// </summary>
        public override void destroy()
        {
            // reset runs first, while the player and assets are still reachable, so every laid
            // area is deactivated before the assets are handed back.
            reset();
            ContentManager aContentMana = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if (aContentMana != null) {
                // Assets are returned only when a ContentManager instance exists, but _asset is
                // cleared either way; update, onPause, onResume and the effect calls all check it
                // for null afterwards.
                aContentMana.returnPlayerSkillAssets(_asset);
            }
            _asset = null;
            base.destroy();
        }


        /// <summary>
        /// リセット
        /// </summary>
        public void reset()
        {
            // Without a player instance reset returns early, leaving areas, counters and the inner
            // machine as they were.
            Player aPlayer = getPlayerInstance();
            if (aPlayer == null) {
                return;
            }
            InstantController aInstMana = aPlayer._instant;
            // Every order entry is cleared, and each attached area is deactivated through
            // InstantController and detached from its listener, so after the loop no slot holds an
            // area.
            for (int aI = 0; aI < _areaEventListeners.Length; aI++) {
                _usedIds[aI] = INVALID_AREA_ID;
                AreaEventListener aAreaEvntLisnr = _areaEventListeners[aI];
                if (aAreaEvntLisnr == null) {
                    continue;
                }
                BombSlideArea aArea = aAreaEvntLisnr.area;
                if (aArea == null) {
                    continue;
                }
                aInstMana.deactivateInstant(aArea.idx);
                aAreaEvntLisnr.setArea(null);
            }
            // Counters return to the empty state: no active areas and an order array whose head
            // and tail are both 0.
            _areaCnt = 0;
            _usedIdHead = 0;
            _usedIdTail = 0;
            // Parks the inner machine in INIT with the same select-then-execute-twice sequence
            // that cancel and exit use.
            _fsm.setState(STATE.INIT);
            _fsm.execute();
            _fsm.execute();
        }


        /// <summary>
        /// キャンセル
        /// </summary>
        public void cancel()
        {
            // Unlike reset, cancel only stops the lay sequence; areas already laid keep sliding,
            // stay registered and still count toward the limit.
            _fsm.setState(STATE.INIT);
            _fsm.execute();
            _fsm.execute();
        }


        /// <summary>
        /// 更新
        /// </summary>
        public void update()
        {
            // Advances the skill's active effects once per call; after destroy _asset is null and
            // this does nothing.
            if (_asset != null) {
                _asset.effects.updateActive();
            }
        }

        /// <summary>
        /// 投げた後の更新
        /// </summary>
        public void postUpdate()
        {
            Player aPlayer = getPlayerInstance();
            // When the owner dies while areas are active, each attached area is disposed. The
            // check on _areaCnt skips the scan whenever no area is registered.
            if (aPlayer != null && aPlayer.isDead && _areaCnt > 0) {
                for (int aI = 0; aI < _areaEventListeners.Length; aI++) {
                    AreaEventListener aAreaEvntLisnr = _areaEventListeners[aI];
                    if (aAreaEvntLisnr == null) {
                        continue;
                    }
                    BombSlideArea aArea = aAreaEvntLisnr.area;
                    if (aArea == null) {
                        continue;
                    }
                    aArea.dispose();
                }
            }
        }

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="player">プレイヤー</param>
        /// <param name="isDelay">ディレイを使うかどうか</param>
        public bool begin(Player player, bool isDelay)
        {
            if (player == null) {
                return false;
            }
            // The skill is refused unless the player stands on a block whose objRidable is true;
            // on refusal the player's state is unchanged and false is returned.
            Block aBlock = player.getGroundBlock();
            if (aBlock == null || !aBlock.objRidable) {
                return false;
            }
            // Moving the player into this skill's state leads to entry, which starts the PREPARE
            // phase.
            player.setState(_stateIndex, false);
            return true;
        }


        /// <summary>
        /// 終了
        /// </summary>
        /// <param name="player">プレイヤー</param>
        /// <param name="isDelay">ディレイを使うかどうか</param>
        public void end(Player player, bool isDelay)
        {
            // 基本的に実装しない
        }

        /// <summary>
        /// 動作一時停止時に呼ばれるメソッド
        /// </summary>
        public void onPause()
        {
            if (_asset != null) {
                _asset.effects.pauseAll();
            }
        }

        /// <summary>
        /// 動作再開時に呼ばれるメソッド
        /// </summary>
        public void onResume()
        {
            if (_asset != null) {
                _asset.effects.resumeAll();
            }
        }

        /// <summary>
        /// 委譲開始時に呼ばれるメソッド
        /// </summary>
        /// <param name="requestSkillReset">スキルをリセットするか</param>
        public void onStartEntrust(bool requestSkillReset)
        {
            // Entrusting only stops the lay sequence through cancel; laid areas remain, and
            // requestSkillReset is not consulted.
            cancel();
        }

        /// <summary>
        /// 委譲終了時に呼ばれるメソッド
        /// </summary>
        public void onEndEntrust()
        {
        }

        /// <summary>
        /// ボムの種類を設定
        /// </summary>
        /// <param name="bombType">ボムの種類</param>
        /// <returns>設定が成功したかどうか</returns>
        public bool setBombType(Bomb.TYPE bombType)
        {
            // 基本的に実装しない
            return false;
        }


        /// <summary>
        /// 移動速度取得
        /// </summary>
        /// <returns>移動速度バラメータ</returns>
        public Player.SpeedParam getSpeedParam()
        {
            // 基本的に実装しない
            return Player.SpeedParam.INVALID;
        }

        /// <summary>
        /// 入り
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        public override void entry(FsmSystem fsm)
        {
            // After base.entry the inner machine is pointed at PREPARE, whose entry handler plays
            // the skill animation and loads the prepare timer.
            base.entry(fsm);
            _fsm.setState(STATE.PREPARE);
        }


        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        public override FsmSystem.ACTION execute(FsmSystem fsm)
        {
            // On each call a pending move command aborts the skill back to PLAY, and a map-driven
            // change reported by updateByMap also ends the call. updateForceMove runs before that
            // map check, and only when neither case applies does the inner lay sequence advance.
            Player aPlayer = getPlayerInstance();
            if (aPlayer != null) {
                if (aPlayer.updateMovePosCmd()) {
                    fsm.setState(aPlayer.STATE.PLAY);
                    return FsmSystem.ACTION.END;
                }
                aPlayer.updateForceMove();
                if (aPlayer.updateByMap(fsm)) {
                    return FsmSystem.ACTION.END;
                }
            }
            _fsm.execute();
            return FsmSystem.ACTION.END;

        }

        /// <summary>
        /// 出
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        public override void exit(FsmSystem fsm)
        {
            // Leaving the player state parks the inner machine in INIT, so a skill interrupted
            // during PREPARE never reaches LAY; areas already laid are not touched.
            _fsm.setState(STATE.INIT);
            _fsm.execute();
            _fsm.execute();
            base.exit(fsm);
        }

        /// <summary>
        /// マップに登録するかどうか計算するインスタントの処理
        /// </summary>
        /// <param name="instant">インスタント</param>
        /// <param name="entried">登録できたかどうか</param>
        public void onCalcInstantRequestEntryMap(AbstractInstant instant, bool entried) {
            // Receives the result of requestEntryMap for a BombSlideArea; other instant types and
            // a missing player or InstantController end the method without effect.
            Player aPlayer = getPlayerInstance();
            if (aPlayer == null) {
                return;
            }
            InstantController aInstMana = aPlayer._instant;
            if (aInstMana == null) {
                return;
            }
            BombSlideArea aArea = instant as BombSlideArea;
            if (aArea == null) {
                return;
            }
            // On a failed entry an area with no valid map index is deactivated, while one that
            // already holds an index is left running where it is.
            if (!entried) {
                if (aArea.mapIdx == MapDef.INVALID_INDEX) {
                    aInstMana.deactivateInstant(aArea.idx);
                }
                return;
            }
            PlayerSkillBombSlideMineDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombSlideMineDef;
            if (aDef == null) {
                return;
            }
            Map aMap = aPlayer.map;
            if (aMap == null) {
                return;
            }
            Map.MapElement aElem = aMap.getMapElement(aArea.mapIdx);
            // Any other BombSlideArea already on the target cell is deactivated so only this area
            // occupies it; instant bits 0 to 31 are checked, the area's own index is skipped and
            // instants of other types are left alone.
            if (aElem != null && aElem.isExistAnyInstant()) {
                for (int aI = 0; aI < 32; aI++) {
                    if (aI == aArea.idx || !aElem.instantBits.isUp(aI)) {
                        continue;
                    }
                    BombSlideArea aFoundArea = aInstMana.getInstant<BombSlideArea>(aI);
                    if (aFoundArea == null) {
                        continue;
                    }
                    aInstMana.deactivateInstant(aI);
                }
            }

            // 自分のIDからエフェクトのアセットを取り出すための処理
            int aFoundIndex = registerArea(aArea);
            AreaEventListener aAreaEvntLisnr = null;
            if (_areaEventListeners != null && _areaEventListeners.isValidIndex<AreaEventListener>(aFoundIndex)) {
                aAreaEvntLisnr = _areaEventListeners[aFoundIndex];
            }
            // Slide direction comes from the player's fixed facing at the moment of entry;
            // duration, slide length and speed come from the definition data.
            BombSlideArea.AreaParam aAreaParam = new BombSlideArea.AreaParam() {
                duration = aDef.areaDuration,
                eventListener = aAreaEvntLisnr,
                slideLen = aDef.slideLength,
                slideDir = MapDef.getDir(aPlayer.fixForward),
                slideSpd = aDef.slideSpeed,
            };

            // 衝突判定用コントローラー
            BombSlideArea.Controllers aControllers = new BombSlideArea.Controllers() {
                player = aPlayer._playerCtrl,
                enemy = aPlayer._enemy,
                bomb = aPlayer._bomb,
            };
            // start receives the player, enemy and bomb controllers used for collisions. The
            // cooldown is requested only once an area has actually been placed, not when the skill
            // began.
            aArea.start(aAreaParam, aControllers);
            requestCoolDown(aDef.coolTime);


            if (_asset != null) {
                // The lay effect always uses effect 0 at the player's cell, separate from the
                // per-slot detonation effect ids.
                _asset.effects.playEffect(0, MapUtility.indexToPos(aPlayer.idx));
            }
            aPlayer.playSe(SE.LAY);
        }


        /// <summary>
        /// 準備の入り
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        private void entryPrepare(FsmSystem fsm)
        {
            Player aPlayer = getPlayerInstance();
            if (aPlayer == null) {
                return;
            }
            PlayerSkillBombSlideMineDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombSlideMineDef;
            if (aDef == null) {
                return;
            }
            // Movement animation speed is reset, the player faces its fixed forward direction and
            // the special-skill trigger fires before the timer is loaded.
            aPlayer.resetMoveAnimSpeed();
            aPlayer.setLookAt(aPlayer.fixForward);
            Player.CharacterModel aCharaModel = aPlayer._charaModel;
            if (aCharaModel != null) {
                aCharaModel.setAnimTrigger(Player.ANIM.TRIG_ONE_SHOT_SPECIAL_SKILL);
            }
            // execWaitTime counts this down; when the player or definition is missing the method
            // returns early and the timer keeps whatever value it last had.
            _tmpTimer = aDef.prepareTime;
        }


        /// <summary>
        /// 起動の入り
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        private void entryLay(FsmSystem fsm)
        {
            Player aPlayer = getPlayerInstance();
            if (aPlayer == null) {
                return;
            }
            PlayerSkillBombSlideMineDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillBombSlideMineDef;
            if (aDef == null) {
                return;
            }
            InstantController aInstMana = aPlayer._instant;
            if (aInstMana == null) {
                return;
            }
            Map aMap = aPlayer.map;
            if (aMap == null) {
                return;
            }
            // Any BombSlideArea already on the player's own cell is deactivated first, including
            // one laid earlier by this skill, before a new one is placed there.
            Map.MapElement aElem = aMap.getMapElement(aPlayer.idx);
            if (aElem != null && aElem.isExistAnyInstant()) {
                for (int aI = 0; aI < 32; aI++) {
                    if (!aElem.instantBits.isUp(aI)) {
                        continue;
                    }
                    BombSlideArea aFoundArea = aInstMana.getInstant<BombSlideArea>(aI);
                    if (aFoundArea == null) {
                        continue;
                    }
                    aInstMana.deactivateInstant(aI);
                }
            }

            // 使用回数は有限。使い切ったらキューが空きになるまで次の設置を待つ実装
            BombSlideArea aArea = null;
            // At the limit the oldest area is reused instead of activating a new one; the limit is
            // the smaller of layCount and the effect-id span. Example: layCount 3 with a span of 2
            // makes the third lay reuse the oldest area once _areaCnt is 2.
            if (_areaCnt >= aDef.layCount || (_asset != null && _areaCnt >= _asset.detonationEffIdEnd - _asset.detonationEffIdStart)) {
                aArea = getHeadArea();
            } else {
                aArea = aInstMana.activateInstant<BombSlideArea>(InstantController.INSTANT_TYPE.BOMB_SLIDE_AREA);
            }
            // Nothing is laid when activation fails or the order array yields no head area; the
            // inner machine still moves on to END afterwards.
            if (aArea == null) {
                return;
            }
            // The area is requested onto the player's cell with this skill as the
            // InstantController.IUser, whose onCalcInstantRequestEntryMap handles the outcome.
            aInstMana.requestEntryMap(aArea.idx, aPlayer.idx, this);
        }


        /// <summary>
        /// 終了の入り
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        private void entryEnd(FsmSystem fsm)
        {
            Player aPlayer = getPlayerInstance();
            if (aPlayer != null) {
                // Returning the player to PLAY takes it out of this skill state.
                aPlayer.setState(aPlayer.STATE.PLAY, false);
            }
        }

        /// <summary>
        /// ステート切り替えを待つ
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        private FsmSystem.ACTION execWaitTime(FsmSystem fsm)
        {
            // The timer drops by TimeAdapter's delta on every call and next() fires once it is
            // zero or below. Example: prepareTime 0.5 with a delta of 0.2 gives 0.3, 0.1 and -0.1,
            // so the third call moves on to LAY.
            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            if (_tmpTimer > 0f) {
                return FsmSystem.ACTION.END;
            }
            fsm.next();
            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// 次のステートに即遷移
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        private FsmSystem.ACTION execImmediateNext(FsmSystem fsm)
        {
            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }


        /// <summary>
        /// 引数の座標に爆発エフェクトを再生
        /// </summary>
        /// <param name="mapIdx">マップのインデックス</param>
        private void playDetonationEffect(IntVector3 mapIdx, int effId)
        {
            Player aPlayer = getPlayerInstance();
            if (aPlayer != null && _asset != null) {
                // Effect and detonation sound play only while both the player and the assets
                // exist.
                _asset.effects.playEffect(effId, MapUtility.indexToPos(mapIdx));
                aPlayer.playSe(SE.DETONATION);
            }
        }

        /// <summary>
        /// 引数のIndexのゆうえきを破棄
        /// </summary>
        /// <param name="areaIndex">エリアインデックス</param>
        private void deactivateArea(int areaIndex)
        {
            Player aPlayer = getPlayerInstance();
            if (aPlayer == null) {
                return;
            }
            InstantController aInstMana = aPlayer._instant;
            if (aInstMana == null) {
                return;
            }
            // The index here is the InstantController one; the listener passes area.idx, not its
            // own slot number.
            aInstMana.deactivateInstant(areaIndex);
        }

        /// <summary>
        /// 引数のIndexのゆうえきが非アクティブの時に呼ばれる
        /// </summary>
        /// <param name="areaId">ゆうえきのID</param>
        private void onDeactivate(int areaId)
        {
            // areaId is the listener slot, which unregisterArea validates before touching the
            // counters.
            unregisterArea(areaId);
        }

        /// <summary>
        /// ボムスライドエリアを登録し、ラップ番号を返す
        /// </summary>
        /// <param name="area">ボムスライドエリア</param>
        /// <returns>ラップ番号</returns>
        private int registerArea(BombSlideArea area)
        {
            // Scans every slot: a slot already holding this same area, matched by instant index,
            // is moved to the newest position and returned at once; otherwise the last empty slot
            // seen is remembered. Example: slots [A, empty, B, empty] with a new area C choose
            // slot 3.
            int aResult = INVALID_AREA_ID;

            for (int aI = 0; aI < _areaEventListeners.Length; aI++) {
                AreaEventListener aAreaEvntLisnr = _areaEventListeners[aI];
                if (aAreaEvntLisnr == null) {
                    continue;
                }
                BombSlideArea aArea = aAreaEvntLisnr.area;
                // アクティブならIDチェックして返す
                if (aArea != null) {
                    if (aArea.idx == area.idx) {
                        unregisterUsedId(aI);
                        registerUsedId(aI);
                        return aI;
                    }
                    continue;
                }
                aResult = aI;
            }

            // A new area takes the remembered slot, is appended to the order array and raises
            // _areaCnt; with no empty slot nothing changes and INVALID_AREA_ID is returned.
            if (aResult != INVALID_AREA_ID) {
                registerUsedId(aResult);
                _areaEventListeners[aResult].setArea(area);
                _areaCnt++;
                return aResult;
            }

            return INVALID_AREA_ID;
        }

        /// <summary>
        /// ボムスライドエリアを登録解除
        /// </summary>
        /// <param name="id">ラップしている番号</param>
        private void unregisterArea(int id)
        {
            // Out-of-range slots and slots with no area are ignored, so a repeated deactivate
            // callback for the same slot does not lower _areaCnt twice.
            if (!_areaEventListeners.isValidIndex<AreaEventListener>(id) || _areaEventListeners[id].area == null) {
                return;
            }
            unregisterUsedId(id);
            _areaCnt--;
            _areaEventListeners[id].setArea(null);
        }

        /// <summary>
        /// アクティブ状態の一番上のエリアを返す
        /// </summary>
        /// <returns>ボムスライドエリア</returns>
        private BombSlideArea getHeadArea()
        {
            // The head of the order array holds the oldest area still registered; null is returned
            // when the head position or the id stored there fails isValidIndex.
            if (!_usedIds.isValidIndex<int>(_usedIdHead)) {
                return null;
            }
            int aId = _usedIds[_usedIdHead];
            if (!_areaEventListeners.isValidIndex<AreaEventListener>(aId)) {
                return null;
            }
            return _areaEventListeners[aId].area;
        }

        /// <summary>
        /// 配置済みのエフェクトを表示/非表示にする上下関係でリングバッファのような実装で使えるようにする
        /// </summary>
        /// <param name="id">エリアのID</param>
        private void registerUsedId(int id)
        {
            // 排他的に空きがあるかどうか調べている
            if (!_usedIds.isValidIndex<int>(_usedIdTail) && !compactionUsedIds()) {
                return;
            }
            _usedIds[_usedIdTail] = id;
            _usedIdTail++;
        }

        /// <summary>
        /// 配置済みのエフェクトを表示/非表示にするを解除
        /// </summary>
        /// <param name="id">エリアのID</param>
        private void unregisterUsedId(int id)
        {
            // Clears the entry holding id and moves the head to the first entry still in use,
            // scanning from the head and stopping once both are done. Example: head 0, tail 3,
            // entries [0,1,2]: removing 0 gives [-1,1,2] with head 1, while removing 1 gives
            // [0,-1,2] with head still 0. The tail never moves here.
            bool aFoundFlg = false;
            bool aSetHeadFoundFlg = false;
            for (int aI = _usedIdHead; aI < _usedIdTail; aI++) {
                if (aFoundFlg && aSetHeadFoundFlg) {
                    break;
                }
                if (_usedIds[aI] == id) {
                    _usedIds[aI] = INVALID_AREA_ID;
                    aFoundFlg = true;
                }
                if (_usedIds[aI] == INVALID_AREA_ID || aSetHeadFoundFlg) {
                    continue;
                }
                _usedIdHead = aI;
                aSetHeadFoundFlg = true;
            }
        }


        /// <summary>
        /// 使用済みエフェクトを圧縮
        /// </summary>
        /// <returns></returns>
        private bool compactionUsedIds()
        {
            // Moves used entries to the front in their existing order, sets the tail to their
            // count and the head to 0. Example: [-1,2,-1,0] becomes [2,0,-1,-1] with tail 2.
            if (_usedIds == null) {
                return false;
            }
            _usedIdTail = 0;
            for (int aI = 0; aI < _usedIds.Length; aI++) {
                int aId = _usedIds[aI];
                if (aId != INVALID_AREA_ID) {
                    _usedIdTail++;
                    continue;
                }
                for (int aJ = aI + 1; aJ < _usedIds.Length; aJ++) {
                    int aId2 = _usedIds[aJ];
                    if (aId2 == INVALID_AREA_ID) {
                        continue;
                    }
                    _usedIdTail++;
                    _usedIds.swap<int>(aI, aJ);
                    break;
                }
            }
            _usedIdHead = 0;
            return true;
        }
    }

    /// <summary>
    /// 連続ボムスキル
    /// </summary>
    private partial class SkillContinuousBomb : AbstractSkillState, ISkill, ISKillInfo
    {
        /// <summary>
        /// ステート定義
        /// </summary>
        private readonly Player.SkillContinuousBomb.State STATE;
        /// <summary>
        /// アセット
        /// </summary>
        private PlayerSkillContinuousBombAssets _asset;
        /// <summary>
        /// ステートIDリライト用自己ステートインデックス
        /// </summary>
        private int _stateIndex = -1;
        /// <summary>
        /// ステート
        /// </summary>
        private FsmSystem _fsm = new FsmSystem();


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="assetsKey">アセットのresources.assets.setupから取得するキー</param>
        /// <param name="stateIndex">ステートインデックス</param>
        /// <param name="player">プレイヤー</param>
        public SkillContinuousBomb(string assetsKey, int stateIndex, Player player) : base(player)
        {
            // _stateIndex is the player-level state used by begin.
            _stateIndex = stateIndex;

            // コンテンツ取得
            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets(assetsKey, player._model.transform) as PlayerSkillContinuousBombAssets;

            // ステート登録
            _fsm.init(3);
            // CONTINUOUS_BOMB is a nested state machine; when it reaches its own END it calls
            // next() on this machine, reaching END, whose entry returns the player to PLAY.
            STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
            STATE.CONTINUOUS_BOMB = _fsm.add(new ContinuousBombState("continuousBomb", this));
            STATE.END = _fsm.add(new FsmState("end", entryEnd, null, null));
            _fsm.execute();
        }

        /// <summary>
        /// スキルタイプにアクセスするプロパティ
        /// </summary>
        public Player.SKILL_TYPE skillType {
            get { return Player.SKILL_TYPE.CONTINUOUS_BOMB; }
        }

        /// <summary>
        /// ボム投げ距離がチャージ可能かアクセスするプロパティ
        /// </summary>
        public bool chargeable {
            get { return false; }
        }

        /// <summary>
        /// ボム投げ距離のチャージ率にアクセスするプロパティ
        /// </summary>
        public float chargeRate {
            get { return 0.0f; }
        }

        /// <summary>
        /// ボムの種類にアクセスするプロパティ
        /// </summary>
        public Bomb.TYPE bombType {
            get { return Bomb.TYPE.INVALID; }
        }

        /// <summary>
        /// スキルアセットにアクセスするプロパティ
        /// </summary>
        public AbstractPlayerSkillAssets skillAssets {
            get { return _asset; }
        }

        /// <summary>
        /// 削除
        /// </summary>
        public override void destroy()
        {
            // reset runs before the assets are returned, and _asset is cleared afterwards.
            reset();
            _stateIndex = -1;
            ContentManager aContentMana = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if (aContentMana != null) {
                aContentMana.returnPlayerSkillAssets(_asset);
            }
            _asset = null;
            base.destroy();
        }

        /// <summary>
        /// リセット
        /// </summary>
        public void reset()
        {
            // reset, cancel, onStartEntrust and exit all come down to parking the inner machine at
            // INIT; nothing here removes bombs already placed.
            _fsm.setState(STATE.INIT);
            _fsm.execute();
            _fsm.execute();
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        public void cancel()
        {
            reset();
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void update()
        {
        }

        /// <summary>
        /// 投げた後の更新
        /// </summary>
        public void postUpdate()
        {
        }

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="player">プレイヤー</param>
        /// <param name="isDelay">ディレイを使うかどうか</param>
        public bool begin(Player player, bool isDelay)
        {
            // Unlike the mine skill there is no ground check; any non-null player enters the skill
            // state.
            if (player == null) {
                return false;
            }
            player.setState(_stateIndex, false);
            return true;
        }

        /// <summary>
        /// 終了
        /// </summary>
        /// <param name="player">プレイヤー</param>
        /// <param name="isDelay">ディレイを使うかどうか</param>
        public void end(Player player, bool isDelay)
        {
            // 基本的に実装しない
        }

        /// <summary>
        /// 動作一時停止時に呼ばれるメソッド
        /// </summary>
        public void onPause()
        {
        }

        /// <summary>
        /// 動作再開時に呼ばれるメソッド
        /// </summary>
        public void onResume()
        {
        }

        /// <summary>
        /// 委譲開始時に呼ばれるメソッド
        /// </summary>
        /// <param name="requestSkillReset">スキルをリセットするか</param>
        public void onStartEntrust(bool requestSkillReset)
        {
            // Entrusting stops the chain through reset whatever requestSkillReset says.
            reset();
        }

        /// <summary>
        /// 委譲終了時に呼ばれるメソッド
        /// </summary>
        public void onEndEntrust()
        {
        }

        /// <summary>
        /// ボムの種類を設定
        /// </summary>
        /// <param name="bombType">ボムの種類</param>
        /// <returns>設定が成功したかどうか</returns>
        public bool setBombType(Bomb.TYPE bombType)
        {
            // 基本的に実装しない
            return false;
        }

        /// <summary>
        /// 移動速度取得
        /// </summary>
        /// <returns>移動速度バラメータ</returns>
        public Player.SpeedParam getSpeedParam()
        {
            // 基本的に実装しない
            return Player.SpeedParam.INVALID;
        }

        /// <summary>
        /// 入り
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        public override void entry(FsmSystem fsm)
        {
            base.entry(fsm);
            // Selecting CONTINUOUS_BOMB leads to ContinuousBombState.entry, which places the first
            // bomb on the player's cell.
            _fsm.setState(STATE.CONTINUOUS_BOMB);
        }

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        public override FsmSystem.ACTION execute(FsmSystem fsm)
        {
            // Movement commands and map-driven changes take priority in the same way as in the
            // mine skill; the chain advances only when neither applies.
            Player aPlayer = getPlayerInstance();
            if (aPlayer != null) {
                if (aPlayer.updateMovePosCmd()) {
                    fsm.setState(aPlayer.STATE.PLAY);
                    return FsmSystem.ACTION.END;
                }
                aPlayer.updateForceMove();
                if (aPlayer.updateByMap(fsm)) {
                    return FsmSystem.ACTION.END;
                }
            }
            _fsm.execute();
            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// 出
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        public override void exit(FsmSystem fsm)
        {
            // reset parks the inner machine at INIT before base.exit, so an interrupted chain
            // places no further bombs.
            reset();
            base.exit(fsm);
        }

        /// <summary>
        /// 終了の入り
        /// </summary>
        /// <param name="fsm">ステートシステム</param>
        private void entryEnd(FsmSystem fsm)
        {
            Player aPlayer = getPlayerInstance();
            if (aPlayer != null) {
                aPlayer.setState(aPlayer.STATE.PLAY, false);
            }
        }

        /// <summary>
        /// 連続爆発
        /// </summary>
        private partial class ContinuousBombState : IFsmState, Bomb.IInvoker
        {
            /// <summary>
            /// 設置可能探索範囲
            /// </summary>
            private const int PUTTABLE_SEARCH_RANGE = 2;
            /// <summary>
            /// 設置間隔計測タイマー
            /// </summary>
            private float _intervalTimer;
            /// <summary>
            /// 設置済み爆弾数
            /// </summary>
            private int _bombCount;
            /// <summary>
            /// 設置爆弾の最大数
            /// </summary>
            private int _bombMax;
            /// <summary>
            /// 爆弾設置に成功したかどうか
            /// </summary>
            private bool _isSuccessPutBomb;
            /// <summary>
            /// ステート定義
            /// </summary>
            private readonly Player.SkillContinuousBomb.ContinuousBombState.State STATE;
            /// <summary>
            /// ステート
            /// </summary>
            private FsmSystem _fsm = new FsmSystem();
            /// <summary>
            /// 親
            /// </summary>
            private Player.SkillContinuousBomb _parent;
            /// <summary>
            /// 設置をしにいくマップのインデックス
            /// </summary>
            private IntVector3 _preIdx = IntVector3.ZERO;
            /// <summary>
            /// 方向
            /// </summary>
            private IntVector3 _dir = IntVector3.ZERO;
            /// <summary>
            /// ボムの種類
            /// </summary>
            private Bomb.TYPE _bombType = Bomb.TYPE.INVALID;
            /// <summary>
            /// 名前
            /// </summary>
            private string _name = string.Empty;


            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="stateName">IFsmStateのメソッドのstring型の返り値の値</param>
            /// <param name="parent">親</param>
            public ContinuousBombState(string stateName, Player.SkillContinuousBomb parent)
            {
                // _name is what the name property returns for this state.
                _name = stateName;
                _parent = parent;
                // Stages: INIT is idle; the two first-bomb stages wait for and check the first
                // placement; PUTBOMB picks the next cell and places a bomb; WAIT_PUT_BOMB checks
                // it; INTERVAL waits between bombs; PRE_END is used only when the first bomb
                // already hits the limit; END tells the parent to move on.
                _fsm.init(8);
                STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
                STATE.PRE_WAIT_PUT_BOMB_FIRST = _fsm.add(new FsmState("preWaitPutBombFirst", null, execPreWaitPutBombFirst, null));
                STATE.WAIT_PUT_BOMB_FIRST = _fsm.add(new FsmState("waitPutBombFirst", null, execWaitPutBombFirst, null));
                STATE.PUTBOMB = _fsm.add(new FsmState("putBomb", entryPutBomb, null, null));
                STATE.WAIT_PUT_BOMB = _fsm.add(new FsmState("waitPutBomb", null, execWaitPutBomb, null));
                STATE.INTERVAL = _fsm.add(new FsmState("interval", entryInterval, execInterval, null));
                STATE.PRE_END = _fsm.add(new FsmState("preEnd", entryPreEnd, execPreEnd, null));
                STATE.END = _fsm.add(new FsmState("end", null, null, null));
                _fsm.execute();
            }

            /// <summary>
            /// nameプロパティ
            /// </summary>
            public string name {
                get { return _name; }
            }

            /// <summary>
            /// player.playerIndexプロパティ
            /// </summary>
            public int playerIndex {
                get { return getPlayerIndex(); }
            }

            /// <summary>
            /// 入り
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            public void entry(FsmSystem fsm)
            {
                // A missing parent, player or status ends the chain at once through gotoEndState.
                if (_parent == null) {
                    gotoEndState(fsm);
                    return;
                }
                Player aPlayer = _parent.getPlayerInstance();
                if (aPlayer == null || aPlayer.status == null) {
                    gotoEndState(fsm);
                    return;
                }
                // bombMax is captured here for the whole chain. The bomb type taken here is used
                // only for the first bomb; entryPutBomb reads normalSkillBombType again for each
                // later one.
                _bombCount = 0;
                _preIdx = aPlayer.idx;
                _dir = aPlayer.fixForward;
                _bombType = aPlayer.status.normalSkillBombType;
                _bombMax = aPlayer.status.bombMax;
                BombDefData aBombDef = SingletonBase<DefineManager>.getInstance().bombDef;
                // The flag is cleared before placing, so only an onPutBomb for this placement can
                // set it.
                _isSuccessPutBomb = false;
                // The first bomb goes on the player's own cell with the normal explosion time and
                // this state as invoker, so its placement is reported through onPutBomb.
                aPlayer.putBombByPutIdx(_bombType, _bombType, aPlayer.status.statusEffect.getNormalBombExplosionTime(), true, true, _preIdx, this);
                _fsm.setState(STATE.PRE_WAIT_PUT_BOMB_FIRST);
            }


            /// <summary>
            /// 実行
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            public FsmSystem.ACTION execute(FsmSystem fsm)
            {
                // Each parent call runs the nested machine once; when it stands at END the parent
                // machine moves on with next().
                _fsm.execute();
                if (_fsm.isState(STATE.END)) {
                    fsm.next();
                }
                return FsmSystem.ACTION.END;
            }


            /// <summary>
            /// 出
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            public void exit(FsmSystem fsm)
            {
                if (_parent != null) {
                    Player aPlayer = _parent.getPlayerInstance();
                    if (aPlayer != null) {
                        Player.CharacterModel aCharaModel = aPlayer._charaModel;
                        if (aCharaModel != null) {
                            // The special-skill animation flag set after the first bomb is
                            // cleared, then the nested machine is parked at INIT so the next entry
                            // starts from a clean state.
                            aCharaModel.setAnimBool(ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, false);
                        }
                    }
                }
                _fsm.setState(STATE.INIT);
                _fsm.execute();
                _fsm.execute();
            }

            /// <summary>
            /// 爆弾を設置した後に呼ばれる
            /// </summary>
            /// <param name="id">爆弾のid</param>
            /// <param name="onPutBombCallParam">onPutBombで使う値のラッパー</param>
            public void onPutBomb(int id, Bomb.OnPutBombCallParam onPutBombCallParam)
            {
                // The flag is set before any null check, so the placement is recorded even when
                // the player's event receiver is missing; the event is then passed to
                // _normalCountBombEventReciever.
                _isSuccessPutBomb = true;
                if (_parent == null) {
                    return;
                }
                Player aPlayer = _parent.getPlayerInstance();
                if (aPlayer == null || aPlayer._normalCountBombEventReciever == null) {
                    return;
                }
                aPlayer._normalCountBombEventReciever.onPutBomb(id, onPutBombCallParam);
            }

            /// <summary>
            /// 持ち上げた時に呼ばれる
            /// </summary>
            /// <param name="id">爆弾のid</param>
            public void onDirectLiftBomb(int id)
            {
                // Lift events go straight to the same receiver; this state keeps no per-bomb
                // bookkeeping.
                if (_parent == null) {
                    return;
                }
                Player aPlayer = _parent.getPlayerInstance();
                if (aPlayer == null || aPlayer._normalCountBombEventReciever == null) {
                    return;
                }
                aPlayer._normalCountBombEventReciever.onDirectLiftBomb(id);
            }


            /// <summary>
            /// 爆発した時に呼ばれる
            /// </summary>
            /// <param name="id">爆弾のid</param>
            public void onVanishBomb(int id)
            {
                // Vanish events are forwarded unchanged as well.
                if (_parent == null) {
                    return;
                }
                Player aPlayer = _parent.getPlayerInstance();
                if (aPlayer == null || aPlayer._normalCountBombEventReciever == null) {
                    return;
                }
                aPlayer._normalCountBombEventReciever.onVanishBomb(id);
            }

            /// <summary>
            /// 最初の爆弾設置の実行まで一呼吸置く
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private FsmSystem.ACTION execPreWaitPutBombFirst(FsmSystem fsm)
            {
                // Only advances to WAIT_PUT_BOMB_FIRST, placing one stage between putting the
                // first bomb and reading its success flag.
                fsm.next();
                return FsmSystem.ACTION.END;
            }

            /// <summary>
            /// 最初の爆弾設置の実行
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private FsmSystem.ACTION execWaitPutBombFirst(FsmSystem fsm)
            {
                // If the first bomb was not placed the chain ends without starting the animation,
                // sound or cooldown.
                if (!_isSuccessPutBomb) {
                    gotoEndState(fsm);
                    return FsmSystem.ACTION.CONTINUE;
                }
                Player aPlayer = _parent.getPlayerInstance();
                if (aPlayer == null) {
                    return FsmSystem.ACTION.END;
                }
                // On success the special-skill animation and invoke sound start and the first bomb
                // counts toward the limit.
                aPlayer.resetMoveAnimSpeed();
                Player.CharacterModel aCharaModel = aPlayer._charaModel;
                if (aCharaModel != null) {
                    aCharaModel.setAnimBool(ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, true);
                    aPlayer.playSe(SE.INVOKE);
                }
                PlayerSkillContinuousBombDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillContBombDef;
                // The cooldown starts here, only after the first bomb has actually been placed.
                _parent.requestCoolDown(aDef.coolTime);
                _bombCount++;
                // A first bomb that already reaches the limit goes through PRE_END; otherwise
                // INTERVAL leads to the next bomb.
                if (isPutMaxBomb()) {
                    _fsm.setState(STATE.PRE_END);
                    return FsmSystem.ACTION.END;
                }
                _fsm.setState(STATE.INTERVAL);
                return FsmSystem.ACTION.END;
            }

            /// <summary>
            /// putBomb入り
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private void entryPutBomb(FsmSystem fsm)
            {
                if (_parent == null) {
                    return;
                }
                Player aPlayer = _parent.getPlayerInstance();
                if (aPlayer == null) {
                    return;
                }
                Map aMap = aPlayer.map;
                if (aMap == null) {
                    return;
                }
                // The next cell is one step along the facing from the last bomb. The loop looks
                // for a supporting block at that height, then one lower: a block at the same
                // height is climbed onto, a block one lower keeps the bomb level, and with neither
                // found the index ends two below. Example: last bomb (5,1,5) facing (1,0,0): block
                // at (6,1,5) puts the bomb at (6,2,5), else a block at (6,0,5) puts it at (6,1,5),
                // else (6,-1,5) is checked and the bomb would go to (6,0,5).
                IntVector3 aPutTargetIdx = _preIdx + _dir;
                for (int aI = 0; aI < PUTTABLE_SEARCH_RANGE; aI++, aPutTargetIdx.y--) {
                    Map.MapElement aElem = aMap.getMapElement(aPutTargetIdx);
                    if (aElem == null) {
                        continue;
                    }
                    if (aElem.isExistBlock) {
                        break;
                    }
                }
                // The support must accept entry from this direction through enableEntryObj, the
                // bomb cell above it must be free of obstacles and isAllowEntryBomb must agree;
                // failing any ends the chain.
                Map.MapElement aForwardElem = aMap.getMapElement(aPutTargetIdx);
                aPutTargetIdx.y++;
                Map.MapElement aOverDirElemU1 = aMap.getMapElement(aPutTargetIdx);
                MapDef.DIR aDir = MapDef.getDir(_dir);
                if (!isExistEnableEntryBlock(aForwardElem, aDir) || isExistObstacle(aOverDirElemU1) || !isAllowEntryBomb(aPutTargetIdx, aDir)) {
                    _fsm.setState(STATE.END);
                    return;
                }
                if (aPlayer.status == null) {
                    _fsm.setState(STATE.END);
                    return;
                }
                BombDefData aBombDef = SingletonBase<DefineManager>.getInstance().bombDef;
                Bomb.TYPE aBombType = aPlayer.status.normalSkillBombType;
                // Each later bomb uses the type read now; _preIdx advances before success is
                // known, but a failed placement ends the chain anyway.
                _isSuccessPutBomb = false;
                aPlayer.putBombByPutIdx(aBombType, aBombType, aPlayer.status.statusEffect.getNormalBombExplosionTime(), true, true, aPutTargetIdx, this);
                _preIdx = aPutTargetIdx;
                _fsm.setState(STATE.WAIT_PUT_BOMB);
            }

            /// <summary>
            /// 2回目~のの爆弾の実行
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private FsmSystem.ACTION execWaitPutBomb(FsmSystem fsm)
            {
                // A failed placement ends the chain. Each success counts, and reaching the limit
                // goes straight to END rather than through PRE_END.
                if (!_isSuccessPutBomb) {
                    _fsm.setState(STATE.END);
                    return FsmSystem.ACTION.END;
                }
                _bombCount++;
                if (isPutMaxBomb()) {
                    _fsm.setState(STATE.END);
                    return FsmSystem.ACTION.END;
                }
                _fsm.setState(STATE.INTERVAL);
                return FsmSystem.ACTION.CONTINUE;
            }

            /// <summary>
            /// 設置間隔入り
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private void entryInterval(FsmSystem fsm)
            {
                PlayerSkillContinuousBombDefData aDef = SingletonBase<DefineManager>.getInstance().playerSkillContBombDef;
                // putInterval is read afresh each time the interval starts.
                _intervalTimer = aDef.putInterval;
            }

            /// <summary>
            /// 設置間隔
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private FsmSystem.ACTION execInterval(FsmSystem fsm)
            {
                // Example: putInterval 0.25 with a delta of 0.1 gives 0.15, 0.05 and -0.05, so the
                // third call moves to PUTBOMB.
                _intervalTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
                if (_intervalTimer <= 0f) {
                    _fsm.setState(STATE.PUTBOMB);
                }
                return FsmSystem.ACTION.END;
            }

            /// <summary>
            /// preEnd入り
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private void entryPreEnd(FsmSystem fsm)
            {
                // PRE_END's timer is a one-call delay, not a duration: the first call zeroes it
                // and the second moves to END, without using deltaTime.
                _intervalTimer = 1f;
            }

            /// <summary>
            /// preEnd
            /// </summary>
            /// <param name="fsm">ステートシステム</param>
            private FsmSystem.ACTION execPreEnd(FsmSystem fsm)
            {
                if (_intervalTimer > 0f) {
                    _intervalTimer = 0f;
                    return FsmSystem.ACTION.END;
                }
                _fsm.setState(STATE.END);
                return FsmSystem.ACTION.END;
            }


            /// <summary>
            /// 最大数まで爆弾を設置しきったか取得
            /// </summary>
            /// <returns>設置しきった: true 設置可能: false</returns>
            private bool isPutMaxBomb()
            {
                // A missing parent, player or status reports the limit as not reached.
                if (_parent == null) {
                    return false;
                }
                Player aPlayer = _parent.getPlayerInstance();
                if (aPlayer == null || aPlayer.status == null) {
                    return false;
                }
                // The limit is reached when either the player's bombCount or this chain's count
                // reaches the bombMax captured at entry. Example: with bombMax 3 the chain stops
                // after its own third bomb, or sooner once status.bombCount reaches 3.
                return (aPlayer.status.bombCount >= _bombMax || !(_bombCount < _bombMax));
            }


            /// <summary>
            /// ボムが倒すことできる障害物がいるか判定する
            /// </summary>
            /// <param name="elem">判定対象</param>
            /// <returns>障害物: true 障害物なし: false</returns>
            private bool isExistObstacle(Map.MapElement elem)
            {
                // A missing cell counts as an obstacle, so no bomb goes where the map has no
                // element; blocks, bombs by isExistBomb(false), enemies, escort targets, items and
                // players all block placement.
                if (elem == null) {
                    return true;
                }
                if (elem.isExistBlock || elem.isExistBomb(false) || elem.isExistEnemies || elem.isExistEscortTargets || elem.isExistItem || elem.isExistPlayer) {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// ブロックにボムが当たるかを計算する
            /// </summary>
            /// <param name="elem">判定対象</param>
            /// <param name="dir">判定対象へ取得の方向</param>
            /// <returns>ボムがあたる: true ボムがあたらない: false</returns>
            private bool isExistEnableEntryBlock(Map.MapElement elem, MapDef.DIR dir)
            {
                // A null or blockless element cannot support a bomb; otherwise the block decides
                // through enableEntryObj with the approach direction.
                return (elem != null && elem.isExistBlock && elem.block.enableEntryObj(dir));
            }
        }
    }
}
