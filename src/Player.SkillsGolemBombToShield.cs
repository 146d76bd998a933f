using UnityEngine;
using PlayerCostume;
using GrpEffectContainer;
using GrpEffectDef = GrpEffectContainer.Def;

//======================================================================
/*!
@brief	プレイヤー
*/
//======================================================================
public partial class Player :
	Fire.IInvoker,
	IEnemyTarget,
	ITrackTarget,
	AbstractBattleUIBase.IUILink,
	Bomb.IBombOperator,
	FallState.IFallable
{
    private partial class SkillContinuousBomb : AbstractSkillState, ISkill, ISKillInfo
    {
        private partial class ContinuousBombState : IFsmState, Bomb.IInvoker
        {
            private struct SE
            {
                public static readonly string INVOKE = "SE_btl_goemon_kidou_30";
            }

            private struct State
            {
                public int INIT;
                public int PRE_WAIT_PUT_BOMB_FIRST;
                public int WAIT_PUT_BOMB_FIRST;
                public int PUTBOMB;
                public int WAIT_PUT_BOMB;
                public int INTERVAL;
                public int PRE_END;
                public int END;
            }

            /// <summary>
            /// Returns false whenever the owning skill, its player, the map, the instant controller
            /// or the target tile is missing, so a broken context blocks bomb entry instead of
            /// allowing it.
            /// </summary>
            private bool isAllowEntryBomb(IntVector3 entryIdx, MapDef.DIR dir)
            {
                if(_parent == null){
                    return false;
                }
                
                Player player = _parent.getPlayerInstance();
                if(player == null){
                    return false;
                }
                
                Map map = player.map;
                InstantController instantCtrl = player._instant;
                if(map == null || instantCtrl == null){
                    return false;
                }
                
                Map.MapElement mapElem = map.getMapElement(entryIdx);
                if(mapElem == null){
                    return false;
                }
                
                Bit32 bits = mapElem.instantBits;
                // Each of the 32 bits in the tile's instant mask marks an active instant by index.
                // Bomb entry is refused as soon as any KeepOutArea on the tile denies the
                // direction. A tile with no bits set, or only bits for non-KeepOutArea instants,
                // always allows entry.
                for(int i=0; i<32; ++i){
                    if(!bits.isUp(i)){
                        continue;
                    }
                    // A set bit can belong to an instant of another kind; getInstant<KeepOutArea>
                    // then yields null and that bit is skipped rather than treated as a denial.
                    KeepOutArea area = instantCtrl.getInstant<KeepOutArea>(i);
                    if(area == null){
                        continue;
                    }
                
                    if(area.isAllowEntryBomb(entryIdx, dir)){
                        continue;
                    }
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Sets END on the skill's own state machine, then advances the FSM that was passed in.
            /// Keep both calls, since they act on different machines.
            /// </summary>
            private void gotoEndState(FsmSystem fsm)
            {
                _fsm.setState(STATE.END);
                fsm.next();
            }
            
            /// <summary>
            /// Returns -1 when there is no owning skill or no player instance, so callers must
            /// check for a negative index before using it.
            /// </summary>
            private int getPlayerIndex()
            {
                if(this._parent == null){
                    return -1;
                }
                Player player = this._parent.getPlayerInstance();
                return (player != null)? player.playerIndex : -1;
            }
        }

        private struct State
        {
            public int INIT;
            public int CONTINUOUS_BOMB;
            public int END;
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキル: ゴーレム爆弾.
     */
    private class SkillGolemBomb :
        ISkill,
        ISKillInfo
    {
        //==============================================================
        // プロパティ.
        //==============================================================
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.GOLEM_BOMB; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.GOLEM; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return null; } }

        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** このスキルが使用する各種リソースの開放処理.
         */
        public void destroy()
        {
        }
        
        /** リセット処理.
         */
        public void reset()
        {
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
        }
        
        /** 更新処理.
         */
        public void update()
        {
        }
        public void postUpdate ()
        {

        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            BombDefData bombDef = DefineManager.getInstance().bombDef;
            // Golem bombs use the shared put explosion time from the bomb definitions, not the
            // player's normal-bomb time. begin reports success whatever putBomb does.
            player.putBomb(Bomb.TYPE.GOLEM, Bomb.TYPE.GOLEM, bombDef.putExplosionTime, true, isDelay, false);
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
        }

        public void onPause ()
        {

        }
        public void onResume ()
        {

        }

        public void onStartEntrust(bool requestSkillReset)
        {
        }

        public void onEndEntrust()
        {
        }

        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }
        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキル: 火耐性付与.
     */
    private class SkillGrantFireTolerance : AbstractSkillState, ISkill, ISKillInfo
    {
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.GRANT_FIRE_TOLERANCE; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.INVALID; } }

        /// <summary>
        /// Entrust is allowed, and onStartEntrust cancels the skill, so handing control over aborts
        /// a grant in progress.
        /// </summary>
        public override bool entrustEnable { get { return true; } }

        public override bool isInfluenceTheFloor { get { return true; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return this._asset; } }

        /// <summary>
        /// Index of the player-level state this skill runs as. begin switches the player into it,
        /// so it must be a valid state index before begin is called.
        /// </summary>
        private int _stateIndex = -1;

        private FsmSystem _fsm = new FsmSystem();

        private PlayerSkillGrantFireToleranceAssets _asset = null;

        /// <summary>
        /// Holds the state ids returned by _fsm.add in the constructor. They are only valid after
        /// the constructor has run.
        /// </summary>
        private readonly State STATE;

        private struct State
        {
            public int INIT;
            public int PREPARE;
            public int PRE_GRANT;
            public int GRANT;
            public int END;
        }

        private struct SE
        {
            public const string PREPARE = "SE_btl_tomato_pose_26";
            public const string GRANT   = "SE_btl_tomato_kidou_26";
        }

        private float _tmpTimer = 0.0f;

        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** コンストラクタ.
         *  @param player 
         */
        public SkillGrantFireTolerance(string assetsKey, int stateIndex, Player player) : base(player)
        {
            this._stateIndex = stateIndex;
            
            // Assets are only borrowed when the player and its model exist. Every later use of
            // _asset checks for null, and destroy returns whatever was borrowed.
            if(player != null && player._model != null){
                this._asset =
                ContentManager.getInstance().lendPlayerSkillAssets(assetsKey, player._model.transform) as PlayerSkillGrantFireToleranceAssets;
            }
            
            // Capacity 5 matches the five states added below; adding a state means raising this
            // number.
            this._fsm.init(5);
            {
                this.STATE.INIT =
                this._fsm.add(new FsmState("init", null, null, null));
                this.STATE.PREPARE =
                this._fsm.add(new FsmState("prepare", entryPrepare, execWaitTime, null));
                this.STATE.PRE_GRANT =
                this._fsm.add(new FsmState("preGrant", entryPreGrant, execPreGrant, null));
                this.STATE.GRANT =
                this._fsm.add(new FsmState("grant", entryGrant, execImmediateNext, null));
                this.STATE.END =
                this._fsm.add(new FsmState("end", entryEnd, null, null));
                
                this._fsm.setState(this.STATE.INIT);
            }
            // The first execute enters INIT so the machine starts from a defined state before any
            // postUpdate runs.
            this._fsm.execute();
        }
        
        /** このスキルが使用する各種リソースの開放処理.
         */
        public override void destroy()
        {
            // reset runs before the assets are returned, so effects and states are shut down while
            // _asset is still valid.
            this.reset();
            
            ContentManager cm = ContentManager.getInstance();
            if(cm != null){
                cm.returnPlayerSkillAssets(this._asset);
            }
            this._asset = null;

            base.destroy();
        }
        
        /** リセット処理.
         */
        public void reset()
        {
            // Forces INIT, then executes twice: presumably once to leave the current state and
            // once to settle in INIT. The same triple appears in exit and in SkillShield.reset;
            // keep them in step.
            this._fsm.setState(this.STATE.INIT);
            this._fsm.execute();
            this._fsm.execute();
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
            this.reset();
        }
        
        /** 更新処理.
         */
        public void update()
        {
            if(this._asset != null){
                this._asset.effects.updateActive();
            }
        }
        public void postUpdate ()
        {
            // The inner state machine advances in postUpdate, after the player update, so
            // per-frame timers run once per frame.
            this._fsm.execute();
        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            if(player == null){
                return false;
            }
            
            // The skill only switches the player into its state here; the actual sequence starts
            // in entry and runs from postUpdate.
            player.setState(this._stateIndex, false);
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
        }

        public void onPause ()
        {
            if(this._asset != null){
                this._asset.effects.pauseAll();
            }
        }
        public void onResume ()
        {
            if(this._asset != null){
                this._asset.effects.resumeAll();
            }
        }

        public void onStartEntrust(bool requestSkillReset)
        {
            this.cancel();
        }

        public void onEndEntrust()
        {
        }
        
        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
        
        /// <summary>
        /// Player-level state entry. It resets movement animation speed, raises the special-skill
        /// animation flag that exit later clears, and starts the inner machine at PREPARE.
        /// </summary>
        public override void entry (FsmSystem fsm)
        {
            base.entry (fsm);

            Player player = this.getPlayerInstance();
            if(player != null){
                player.resetMoveAnimSpeed();
                
                Player.CharacterModel model = player._charaModel;
                if(model != null){
                    model.setAnimBool(Player.ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, true);
                }
            }
            
            this._fsm.setState(this.STATE.PREPARE);
        }
        
        public override FsmSystem.ACTION execute (FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player == null){
                return FsmSystem.ACTION.END;
            }
            
            // A move command abandons the skill and returns the player to PLAY. exit then clears
            // the animation flag and resets the inner machine.
            if(player.updateMovePosCmd()){
                fsm.setState(player.STATE.PLAY);
                return FsmSystem.ACTION.END;
            }
            player.updateForceMove();

            player.updateByMap(fsm);
            return FsmSystem.ACTION.END;
        }
        
        /// <summary>
        /// Clears the animation flag, stops effect 0 and returns the inner machine to INIT before
        /// the base exit runs, so a skill cut short leaves no effect playing.
        /// </summary>
        public override void exit (FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player == null){
                return;
            }
            
            Player.CharacterModel model = player._charaModel;
            if(model != null){
                model.setAnimBool(Player.ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, false);
            }

            if(this._asset != null){
                this._asset.effects.stopEffect(0);
            }
            this._fsm.setState(this.STATE.INIT);
            this._fsm.execute();
            this._fsm.execute();

            base.exit(fsm);
        }

        private void entryPrepare(FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player == null){
                return;
            }
            
            // Snaps the player to the centre of its current tile so the grant targets exactly the
            // players sharing that tile.
            Vector3 indexPos = MapUtility.indexToPos(player.idx);
            player.setPos(indexPos, false);
            
            PlayerSkillGrantFireToleranceDefData defData = DefineManager.getInstance().playerSkillGrantFireToleranceDef;
            if(defData == null){
                return;
            }
            // If the definition data is missing, _tmpTimer keeps its previous value, so the
            // prepare wait may end at once.
            this._tmpTimer = defData.prepareTime;
        }

        private void entryPreGrant(FsmSystem fsm)
        {
            PlayerSkillGrantFireToleranceDefData defData = DefineManager.getInstance().playerSkillGrantFireToleranceDef;
            if(defData == null){
                return;
            }
            // The cooldown starts when the grant window opens, not when a buff is actually given,
            // so it is paid even if nobody is on the tile.
            this.requestCoolDown(defData.coolTime);
            this._tmpTimer = defData.grantTime;

            Player player = this.getPlayerInstance();
            if(player == null){
                return;
            }
            if(this._asset != null){
                this._asset.effects.playEffect(0, player.pos);
            }

            player.playSe(SE.PREPARE);
        }

        /// <summary>
        /// Each frame, checks whether another live player stands on the caster's tile. If one does,
        /// it moves on to GRANT at once; otherwise, once grantTime runs out, it ends with no grant.
        /// </summary>
        private FsmSystem.ACTION execPreGrant(FsmSystem fsm)
        {
            Bit32 playerBits = new Bit32();
            Player player = this.getPlayerInstance();
            if(player != null){
                Map map = player.map;
                if(map != null){
                    Map.MapElement mapElem = map.getMapElement(player.idx);
                    if(mapElem != null){
                        playerBits = mapElem.playerBits;
                    }
                }
            }
            // 他プレイヤーがいる場合は演出をスキップする.
            PlayerController playerCtrl = (player != null)? player._playerCtrl : null;
            if(playerCtrl != null && playerBits.isUpAnyBit()){
                // Only the low 8 bits are scanned, matching the 8 player slots the controller is
                // asked for.
                for(int i=0; i<8; ++i){
                    if(!playerBits.isUp(i)){
                        continue;
                    }
                    Player tmpPlayer = playerCtrl.getPlayer(i);
                    if(tmpPlayer == null || tmpPlayer == player || tmpPlayer.isDead){
                        continue;
                    }
                    
                    fsm.next();
                    // CONTINUE lets the FSM run GRANT's entry in the same frame, so the buff lands
                    // without a one-frame delay.
                    return FsmSystem.ACTION.CONTINUE;
                }
            }
            
            this._tmpTimer -= TimeAdapter.getInstance().deltaTime;
            if(this._tmpTimer > 0.0f){
                return FsmSystem.ACTION.END;
            }
            
            fsm.setState(this.STATE.END);
            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// Reused scratch buffer of 8 slots to avoid per-grant allocation. Stale entries past
        /// targetCount are ignored because randArray is given the range 0 to targetCount.
        /// </summary>
        private Player[] _tmpRandomTargets = new Player[8];

        /// <summary>
        /// Collects the live players other than the caster on the caster's tile and gives one of
        /// them, chosen at random, the fire tolerance buff. For example, with players 2 and 5 on
        /// the tile, each has an even chance.
        /// </summary>
        private void entryGrant(FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player == null){
                return;
            }
            PlayerSkillGrantFireToleranceDefData defData = DefineManager.getInstance().playerSkillGrantFireToleranceDef;
            if(defData == null){
                return;
            }

            PlayerController ctrl = player._playerCtrl;
            if(ctrl == null){
                return;
            }
            Map map = player.map;
            if(map == null){
                return;
            }
            Map.MapElement mapElem = map.getMapElement(player.idx);
            if(mapElem == null){
                return;
            }
            
            Bit32 playerBits = mapElem.playerBits;
            if(!playerBits.isUpAnyBit()){
                return;
            }
            
            int targetCount = 0;
            for(int i=0; i<8; ++i){
                if(!playerBits.isUp(i)){
                    continue;
                }
                Player tmpPlayer = ctrl.getPlayer(i);
                if(tmpPlayer == null || tmpPlayer == player || tmpPlayer.isDead){
                    continue;
                }
                
                this._tmpRandomTargets[targetCount] = tmpPlayer;
                ++targetCount;
                // Stops once the buffer is full, so targetCount never exceeds the array length of 8.
                if(!this._tmpRandomTargets.isValidIndex(targetCount)){
                    break;
                }
            }
            if(targetCount <= 0){
                return;
            }
            
            Player target = RandomManager.getInstance().randArray<Player>(this._tmpRandomTargets, 0, targetCount);
            if(target == null){
                return;
            }

            player.playSe(SE.GRANT);

            StatusEffectOption option = new StatusEffectOption(){
                enable = true,
            };
            // Buff duration and knockback length and speed all come from the definition data, and
            // the caster is recorded as the source through playerIndex.
            option.fireToleranceOption.setParam(defData.buffDuration, defData.knockBackLength, defData.knockBackSpeed);
            target.statusEffectRequestByPlayer(
                player.playerIndex,
                StatusEffect.TYPE.FIRE_TOLERANCE,
                option,
                null
            );
        }

        /// <summary>
        /// Returns the player to PLAY, which triggers this skill's exit and the inner reset.
        /// </summary>
        private void entryEnd(FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player != null){
                player.setState(player.STATE.PLAY, false);
            }
        }
        
        private FsmSystem.ACTION execWaitTime(FsmSystem fsm)
        {
            this._tmpTimer -= TimeAdapter.getInstance().deltaTime;
            if(this._tmpTimer > 0.0f){
                return FsmSystem.ACTION.END;
            }

            fsm.next();
            return FsmSystem.ACTION.END;
        }
        
        /// <summary>
        /// Moves to the next state at once; CONTINUE runs its entry in the same frame.
        /// </summary>
        private FsmSystem.ACTION execImmediateNext(FsmSystem fsm)
        {
            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }
    }
    
    ////////////////////////////////////////////////////////////////
    /** スキル: キラー.
     */
    private class SkillKiller :
        ISkill,
        Player.StatusEffect.IStatusEffectListener,
        ISKillInfo
    {
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.KILLER; } }

        
        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.INVALID; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return this._asset; } }


        private Player _player = null;
        private PlayerSkillKillerAssets _asset = null;
        
        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** コンストラクタ.
         *  @param player 
         */
        public SkillKiller(string assetsKey, Player player)
        {
            this._player =  player;
            // No null checks here. The player and its model must exist when this skill is built.
            this._asset  =
            ContentManager.getInstance().lendPlayerSkillAssets(assetsKey, player._model.transform) as PlayerSkillKillerAssets;
        }

        /** このスキルが使用する各種リソースの開放処理.
         */
        public void destroy()
        {
            this._player = null;
            
            ContentManager cm = ContentManager.getInstance();
            if(cm != null){
                cm.returnPlayerSkillAssets(this._asset);
            }
            this._asset  = null;
        }
        
        /** リセット処理.
         */
        public void reset()
        {
            if(this._player != null){
                // Ending the KILLER effect presumably fires onCancelStatusEffect, which in turn
                // starts the cooldown.
                this._player._status.endStatusEffect(StatusEffect.TYPE.KILLER);
            }
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
            this.reset();
        }
        
        /** 更新処理.
         */
        public void update()
        {
            if(this._asset != null && this._asset.effects != null){
                this._asset.effects.updateActive();
            }
        }
        public void postUpdate ()
        {

        }


        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            // The player passed in is ignored; the effect always applies to the player captured at
            // construction.
            if(this._player == null){
                return false;
            }

            PlayerSkillKillerDefData defData = DefineManager.getInstance().playerSkillKillerDef;
            // OVERRIDE replaces the player's move speed with killerMoveSpeed for the effect's
            // duration, rather than adding to it.
            SpeedParam speedParam = new SpeedParam(){
                type = SpeedParam.TYPE.OVERRIDE,
                spd  = defData.killerMoveSpeed,
            };
            StatusEffectOption option = new StatusEffectOption(){
                enable = true,
            };
            option.killerOption.setParam(this.skillType, defData.killerTime, speedParam);

            // Returns whether the status effect actually started, so a refused start reports
            // failure to the caller.
            return this._player._status.startStatusEffect(StatusEffect.TYPE.KILLER, option, this);
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
        }

        public void onPause ()
        {
            if(this._asset != null){
                this._asset.effects.pauseAll();
            }
        }
        public void onResume ()
        {
            if(this._asset != null){
                this._asset.effects.resumeAll();
            }
        }

        public void onStartEntrust(bool requestSkillReset)
        {
            // The effect is ended only when a skill reset is requested; otherwise it keeps running
            // while control is entrusted.
            if(requestSkillReset && this._player != null){
                this._player._status.endStatusEffect(StatusEffect.TYPE.KILLER);
            }
        }

        public void onEndEntrust()
        {
        }

        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }

        /// <summary>
        /// Called when the KILLER effect ends or is cancelled; it starts the special-skill
        /// cooldown, then clears state.
        /// </summary>
        public void onCancelStatusEffect()
        {
            if(this._player != null){
                PlayerSkillKillerDefData defData = DefineManager.getInstance().playerSkillKillerDef;
                this._player._status.startSpecialSkillCoolDown(defData.coolTime);
            }
            this.reset();
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキル: 誘導爆弾.
     */
    private class SkillMagnetBomb :
        ISkill,
        ISKillInfo
    {
        //==============================================================
        // プロパティ.
        //==============================================================
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.MAGNET_BOMB; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.MAGNET; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return null; } }

        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** このスキルが使用する各種リソースの開放処理.
         */
        public void destroy()
        {
        }
        
        /** リセット処理.
         */
        public void reset()
        {
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
        }
        
        /** 更新処理.
         */
        public void update()
        {
        }
        public void postUpdate ()
        {

        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            BombDefData bombDef = DefineManager.getInstance().bombDef;
            player.putBomb(Bomb.TYPE.MAGNET, Bomb.TYPE.MAGNET, bombDef.putExplosionTime, true, isDelay, false);
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
        }

        public void onPause ()
        {

        }
        public void onResume ()
        {

        }

        public void onStartEntrust(bool requestSkillReset)
        {
        }

        public void onEndEntrust()
        {
        }
        
        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキル: 通常爆弾.
     */
    private class SkillNormalBomb :
        ISkill,
        ISKillInfo
    {
        //==============================================================
        // プロパティ.
        //==============================================================
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.NORMAL_BOMB; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        private Bomb.TYPE _bombType = Bomb.TYPE.INVALID;
        public Bomb.TYPE bombType { get { return this._bombType; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return null; } }

        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** このスキルが使用する各種リソースの開放処理.
         */
        public void destroy()
        {
        }
        
        /** リセット処理.
         */
        public void reset()
        {
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
        }
        
        /** 更新処理.
         */
        public void update()
        {
        }
        public void postUpdate ()
        {

        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            BombDefData bombDef = DefineManager.getInstance().bombDef;
            // The explosion time comes from the player's status effects, not the bomb definitions,
            // so buffs can change it. The last argument is true only for this skill. bombDef is
            // not used.
            player.putBomb(this._bombType, this._bombType, player.status.statusEffect.getNormalBombExplosionTime(), true, isDelay, true);
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
        }

        public void onPause ()
        {

        }
        public void onResume ()
        {

        }

        public void onStartEntrust(bool requestSkillReset)
        {
        }

        public void onEndEntrust()
        {
        }


        public bool setBombType(Bomb.TYPE bombType)
        {
            // Rejects invalid types, special types and the type already set. A true return means
            // the type actually changed.
            if(!Bomb.isValidBombType(bombType) || Bomb.isSpecialBombType(bombType) || this._bombType == bombType){
                return false;
            }
            this._bombType = bombType;
            return true;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキル: すがた隠し爆弾.
     */
    private class SkillPhantomBomb :
        ISkill,
        ISKillInfo
    {
        //==============================================================
        // プロパティ.
        //==============================================================
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.PHANTOM_BOMB; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.PHANTOM; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return null; } }

        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** このスキルが使用する各種リソースの開放処理.
         */
        public void destroy()
        {
        }
        
        /** リセット処理.
         */
        public void reset()
        {
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
        }
        
        /** 更新処理.
         */
        public void update()
        {
        }
        public void postUpdate ()
        {

        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            BombDefData bombDef = DefineManager.getInstance().bombDef;

            // The bomb looks like a phantom bomb but explodes as the player's current normal-skill
            // type, falling back to PHANTOM when none is set.
            Bomb.TYPE explBombType = player.status.normalSkillBombType;
            if(explBombType == Bomb.TYPE.INVALID){
                explBombType = Bomb.TYPE.PHANTOM;
            }
            
            // Unlike the other bomb skills, the fourth argument is false here.
            player.putBomb(Bomb.TYPE.PHANTOM, explBombType, bombDef.putExplosionTime, false, isDelay, false);
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
        }

        public void onPause ()
        {

        }
        public void onResume ()
        {

        }

        public void onStartEntrust(bool requestSkillReset)
        {
        }

        public void onEndEntrust()
        {
        }
        
        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキル: プラズマ爆弾.
     */
    private class SkillPlasmaBomb :
        ISkill,
        ISKillInfo
    {
        //==============================================================
        // プロパティ.
        //==============================================================
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.PLASMA_BOMB; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return true; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate
        {
            get {
                if(!this._isCharging){
                    return 0.0f;
                }

                BombDefData bombDef = DefineManager.getInstance().bombDef;

                float timeMax = bombDef.plasmaBombExplosionTimeMax;
                if(timeMax <= 0.0f){
                    return 0.0f;
                }

                // Charge rate is (elapsed + min) / max, clamped to 0..1. For example, min 1, max 4
                // and 1.5 s charged gives 0.625. A non-positive max reads as 0.
                float rate = Mathf.Clamp01((this._chargeTime + bombDef.plasmaBombExplosionTimeMin) / timeMax);
                return rate;
            }
        }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.PLASMA; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return null; } }

        //==============================================================
        // 実装メソッド.
        //==============================================================
        bool _isCharging = false;
        float _chargeTime = 0.0f;

        /** コンストラクタ.
         */
        public SkillPlasmaBomb()
        {
        }

        /** このスキルが使用する各種リソースの開放処理.
         */
        public void destroy()
        {
        }
        
        /** リセット処理.
         */
        public void reset()
        {
            this._isCharging = false;
            this._chargeTime = 0.0f;
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
            this.reset();
        }
        
        /** 更新処理.
         */
        public void update()
        {
            if(!this._isCharging){
                return;
            }
            // Charge time grows only between begin and end or reset, using scaled game delta time.
            this._chargeTime += TimeAdapter.getInstance().deltaTime;
        }
        public void postUpdate ()
        {

        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            this._isCharging = true;
            this._chargeTime = 0.0f;
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
            // end without a prior begin, or after a reset, does nothing, so no bomb is placed
            // twice.
            if(!this._isCharging){
                return;
            }

            BombDefData bombDef = DefineManager.getInstance().bombDef;

            // Fuse time is min plus charge time, capped at max. For example, min 1, max 4 and 5 s
            // charged gives 4.
            float time = Mathf.Min(bombDef.plasmaBombExplosionTimeMin + this._chargeTime, bombDef.plasmaBombExplosionTimeMax);
            player.putBomb(Bomb.TYPE.PLASMA, Bomb.TYPE.PLASMA, time, true, isDelay, false);

            // reset runs after the bomb is placed, clearing the charge flag so repeated end calls
            // do nothing.
            this.reset();
        }

        public void onPause ()
        {

        }
        public void onResume ()
        {

        }

        public void onStartEntrust(bool requestSkillReset)
        {
        }

        public void onEndEntrust()
        {
        }
        
        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキル: セクシー爆弾.
     */
    private class SkillSexyBomb :
        ISkill,
        ISKillInfo
    {
        //==============================================================
        // プロパティ.
        //==============================================================
        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.SEXY_BOMB; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.SEXY; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return null; } }

        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** このスキルが使用する各種リソースの開放処理.
         */
        public void destroy()
        {
        }
        
        /** リセット処理.
         */
        public void reset()
        {
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
        }
        
        /** 更新処理.
         */
        public void update()
        {
        }
        public void postUpdate ()
        {

        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            BombDefData bombDef = DefineManager.getInstance().bombDef;
            // Uses its own explosion time from the bomb definitions rather than the shared put
            // time.
            player.putBomb(Bomb.TYPE.SEXY, Bomb.TYPE.SEXY, bombDef.sexyBombExplosionTime, true, isDelay, false);
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
        }

        public void onPause ()
        {

        }
        public void onResume ()
        {

        }

        public void onStartEntrust(bool requestSkillReset)
        {
        }

        public void onEndEntrust()
        {
        }
        
        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
    }

    ////////////////////////////////////////////////////////////////
    /** スキルシールド.
     */
    private partial class SkillShield : AbstractSkillState, ISkill, ISKillInfo
    {
        /// <summary>
        /// Number of tiles in the shield's KeepOutArea.
        /// </summary>
        private const int SHIELD_AREA_COUNT = 16;


        /** スキルタイプ.
         */
        public SKILL_TYPE skillType { get { return SKILL_TYPE.SHIELD; } }

        /** チャージ可能か.
         *  @retval true
         *  @retval false
         */
        public bool chargeable { get { return false; } }

        /** チャージ状態の度合い( 0.0 開始時 ~ 1.0 開始可能時 ).
         *  @retval 0.0f 以上 1.0f 以下 ... チャージ中は scale に応じた度合いを返す
         */
        public float chargeRate { get { return 0.0f; } }

        /** このスキルが使用するボム種別.
         */
        public Bomb.TYPE bombType { get { return Bomb.TYPE.INVALID; } }

        /** このプレイヤースキルが使用するプレイヤースキルアセット.
         */
        public AbstractPlayerSkillAssets skillAssets { get { return this._asset; } }


        private int _stateIndex = -1;

        private FsmSystem _fsm = new FsmSystem();

        private KeepOutArea _area = null;

        /// <summary>
        /// Starts as true so the shield is treated as finished until begin clears the flag; end and
        /// reset set it back to true.
        /// </summary>
        private bool _endRequest = true;

        private PlayerSkillShieldAssets _asset = null;

        private readonly State STATE;

        // SkillShield.State stands again in Player.SkillsShieldToTemptationField.cs; that copy is built.
#if DUPLICATE_DEFINITION
        private struct State
        {
            public int INIT;
            public int PREPARE;
            public int SHIELD;
            public int POST_WAIT;
            public int END;
        }
#endif
        
        private float _tmpTimer = 0.0f;

        //==============================================================
        // 実装メソッド.
        //==============================================================
        /** コンストラクタ.
         *  @param player 
         */
        public SkillShield(string assetsKey, int stateIndex, Player player, Transform root) : base(player)
        {
            this._stateIndex = stateIndex;
            
            // Unlike the other skills, the assets are attached to the given root, not the player
            // model, and no null check is made on it.
            this._asset  =
            ContentManager.getInstance().lendPlayerSkillAssets(assetsKey, root) as PlayerSkillShieldAssets;
            
            // Capacity 5 matches the five states added. Unlike the fire-tolerance skill, this
            // constructor does not set or execute an initial state.
            this._fsm.init(5);
            {
                this.STATE.INIT =
                this._fsm.add(new FsmState("init", null, null, null));
                
                this.STATE.PREPARE =
                this._fsm.add(new FsmState("prepare", entryPrepare, execPrepare, null));
                
                this.STATE.SHIELD =
                this._fsm.add(new FsmState("shield", entryShield, execShield, exitShield));
                
                this.STATE.POST_WAIT =
                this._fsm.add(new FsmState("postWait", entryPostWait, execPostWait, null));
                
                this.STATE.END =
                this._fsm.add(new FsmState("end", entryEnd, null, null));
            }
        }

        /** このスキルが使用する各種リソースの開放処理.
         */
        public override void destroy()
        {
            this.reset();

            this._stateIndex = -1;
            
            ContentManager cm = ContentManager.getInstance();
            if(cm != null){
                cm.returnPlayerSkillAssets(this._asset);
            }
            this._asset  = null;
            
            base.destroy();
        }
        
        /** リセット処理.
         */
        public void reset()
        {
            this._endRequest = true;

            this._fsm.setState(this.STATE.INIT);
            this._fsm.execute();
            this._fsm.execute();
        }

        /** キャンセル処理.
         */
        public void cancel()
        {
            this.reset();
        }
        
        /** 更新処理.
         */
        public void update()
        {
            if(this._asset != null){
                this._asset.effects.updateActive();
            }
        }
        public void postUpdate ()
        {
            this._fsm.execute();
        }

        /** スキルを実行する.
         *  @param player スキルを実行するプレイヤー.
         *  @param isDelay   スキル実行を遅延させるか.
         *  @retval true  実行した.
         *  @retval false 実行を却下された.
         */
        public bool begin(Player player, bool isDelay)
        {
            // Refuses to start again while the player is already in the shield state, so the area
            // cannot be activated twice.
            if(player == null || player.isState(this._stateIndex)){
                return false;
            }
            
            this._endRequest = false;

            player.setState(this._stateIndex, false);
            return true;
        }

        /** スキル実行の終了.
         *  @param player スキルを終了するプレイヤー.
         *  @param isDelay   スキル終了を遅延させるか.
         */
        public void end(Player player, bool isDelay)
        {
            // Only flags the end; the state machine notices it on a later postUpdate, so the
            // shield lingers at least one frame.
            this._endRequest = true;
        }

        public void onPause ()
        {
            if(this._asset != null){
                this._asset.effects.pauseAll();
            }
        }
        public void onResume ()
        {
            if(this._asset != null){
                this._asset.effects.resumeAll();
            }
        }

        public void onStartEntrust(bool requestSkillReset)
        {
            this.reset();
        }

        public void onEndEntrust()
        {
        }
        
        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        public SpeedParam getSpeedParam ()
        {
            return SpeedParam.INVALID;
        }
        
        
        public override void entry (FsmSystem fsm)
        {
            base.entry (fsm);
            
            this._fsm.setState(this.STATE.PREPARE);
        }
        
        public override FsmSystem.ACTION execute (FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player != null){
                if(player.updateMovePosCmd()){
                    fsm.setState(player.STATE.PLAY);
                    return FsmSystem.ACTION.END;
                }
                // Checks for the end-skill command each frame, alongside moving and forced
                // movement.
                player.updateEndSpSkillCmd();
                player.updateForceMove();

                if(player.updateByMap(fsm)){
                    return FsmSystem.ACTION.END;
                }
            }
            return FsmSystem.ACTION.END;
        }
        
        public override void exit (FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player != null){
                Player.CharacterModel model = player._charaModel;
                if(model != null){
                    model.setAnimBool(Player.ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, false);
                }
            }

            // reset sets the end request and returns the inner machine to INIT, which presumably
            // ends the shield state and its exit releases the area.
            this.reset();
            
            base.exit(fsm);
        }

        private void entryPrepare(FsmSystem fsm)
        {
            Player player = this.getPlayerInstance();
            if(player == null){
                return;
            }
            
            // リフトボムを置いていた場合
            if(player.isLift){
                // A lifted bomb is dropped first so the player is not holding a bomb while the
                // shield is up.
                player.dropLiftBomb();
            }
            
            GameObject model = player._model;
            if(model != null){
                Vector3 indexPos = MapUtility.indexToPos(player.idx);
                player.setPos(indexPos, false);
                
                // Turns the model to face one tile along fixForward from the snapped centre, so
                // the shield faces the player's fixed direction.
                Vector3 pos = player.pos;
                IntVector3 fix = player.fixForward;
                pos.x += fix.x;
                pos.y += fix.y;
                pos.z += fix.z;
                model.transform.LookAt(pos);
            }

            player.resetMoveAnimSpeed();
            
            Player.CharacterModel charaModel = player._charaModel;
            if(charaModel != null){
                charaModel.setAnimBool(Player.ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, true);
            }

            PlayerSkillShieldDefData defData = DefineManager.getInstance().playerSkillShieldDef;
            // No null check on defData, unlike the fire-tolerance skill; the shield definition
            // must be loaded.
            this._tmpTimer = defData.prepareTime;
        }

        private FsmSystem.ACTION execPrepare(FsmSystem fsm)
        {
            float deltaTime = TimeAdapter.getInstance().deltaTime;
            this._tmpTimer -= deltaTime;
            if(this._tmpTimer > 0.0f){
                return FsmSystem.ACTION.END;
            }
            
            fsm.next();
            // CONTINUE enters SHIELD in the same frame the prepare time runs out.
            return FsmSystem.ACTION.CONTINUE;
        }

        private void entryShield(FsmSystem fsm)
        {
            this._tmpTimer = 0.0f;
            
            Player player = this.getPlayerInstance();
            if(player != null){
                InstantController instant = player._instant;
                if(instant != null){
                    // The area is registered at the player's tile; the effect and invoke sound
                    // play only if both the area and the assets exist.
                    this._area = instant.activateInstant<KeepOutArea>(InstantController.INSTANT_TYPE.KEEP_OUT_AREA);
                    if(this._area != null){
                        this._area.start(player.idx, SHIELD_AREAS, SHIELD_DENAY_DIRS);
                        if(this._asset != null){
                            Vector3 pos = MapUtility.indexToPos(this._area.mapIdx);
                            this._asset.effects.playEffect(0, pos);

                            string se = this._asset.getSeLabel(PlayerSkillShieldAssets.SE.INVOKE);
                            player.playSe(se);
                        }
                    }
                }
            }
            
            PlayerSkillShieldDefData defData = DefineManager.getInstance().playerSkillShieldDef;
            // The cooldown starts when the shield goes up, and is requested even if no area could
            // be activated.
            this.requestCoolDown(defData.coolDownTime);
        }
    }
}
