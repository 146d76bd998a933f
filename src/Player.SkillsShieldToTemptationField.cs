/*
 * Holds several of the player's special skills, each with its own flow. The speed-up, swap-warp
 * and temptation-field skills start when begin() switches the player into a skill state index, and
 * the player's FsmSystem then calls their entry, execute and exit. SkillState is the adapter that
 * forwards those calls to an ISkillState. Swap warp and temptation field also run a private inner
 * FsmSystem whose phases (prepare, act, wait, end) move along the order in which the constructor
 * added them. The shield handlers and the timed phases share one _tmpTimer field per class, and
 * each class borrows its assets from ContentManager in the constructor and returns them in
 * destroy. SkillSourceOfSick has no state: begin() applies the effect to the owner right away.
 */
using UnityEngine;

using SpriteAnimCtrlDataRoot = SpriteAnimCtrlData.Root;
using SpriteAnimData = SpriteAnimCtrlData.Anim;
using SpriteAnimPattern = SpriteAnimCtrlData.Pattern;

using CharaDefId = DefineManager.CommonDefines.CharaDefId;

/// <summary>
/// プレイヤー.
/// </summary>
public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator
    , FallState.IFallable
    , AbstractBattleUIBase.IUILink
{
    /// <summary>
    /// スキル：シールド.
    /// </summary>
    private partial class SkillShield : AbstractSkillState, ISkill, ISKillInfo
    {
        /// <summary>
        /// ステート.
        /// </summary>
        private struct State
        {
            /// <summary>
            /// Index of each shield phase in the skill's FsmSystem, listed in the order INIT,
            /// PREPARE, SHIELD, POST_WAIT, END.
            /// </summary>
            public int INIT;            // 初期
            public int PREPARE;         // 準備
            public int SHIELD;          // シールド
            public int POST_WAIT;       // 開始時待機
            public int END;             // 終了
        }

        /// <summary>
        /// シールド実行.
        /// </summary>
        FsmSystem.ACTION execShield(FsmSystem fsm)
        {
            // shieldDef supplies the shieldTimeMin and shieldTimeMax bounds that are checked
            // against _tmpTimer below.
            PlayerSkillShieldDefData shieldDef = SingletonBase<DefineManager>.getInstance().playerSkillShieldDef;

            // 規定時間より早く処理が来ても無視.
            float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

            // While the shield is held, _tmpTimer counts up by deltaTime. In the post-wait phase
            // the same field counts down.
            _tmpTimer += deltaTime;
            // Before the minimum time has passed, the shield is kept even if _endRequest is set.
            // With shieldTimeMin 0.5 and a release at 0.2 s, the shield ends on the first frame
            // where the timer reaches 0.5, but only if _endRequest is still set then.
            if (_tmpTimer < shieldDef.shieldTimeMin)
            {
                return FsmSystem.ACTION.END;
            }

            // After the minimum, the shield ends when it hits the maximum or when an end request
            // arrives. For example, with max 3.0 and no request, it ends on the frame where the
            // accumulated time first reaches 3.0.
            if (_tmpTimer >= shieldDef.shieldTimeMax || _endRequest)
            {
                fsm.next();
                // Unlike END, CONTINUE is returned right after next(), so the FSM keeps processing
                // in the same frame.
                return FsmSystem.ACTION.CONTINUE;
            }

            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// シールド終了.
        /// </summary>
        void exitShield(FsmSystem fsm)
        {
            // Without a player reference, the area and effects are left untouched.
            Player player = getPlayerInstance();

            if (player == null)
            {
                // プレイヤー参照が得られない.
                return;
            }

            InstantController instant = player._instant;

            // Cleanup runs only while both the instant controller and a shield area exist. Because
            // _area is cleared at the end, a second call does nothing.
            if (instant != null && _area != null)
            {
                if (_asset != null)
                {
                    // Stops the shield effect and plays the POST effect at the world position of
                    // the area's map cell, found with MapUtility.indexToPos.
                    _asset.effects.stopEffect((int)PlayerSkillShieldAssets.EFF.SHIELD);
                    Vector3 pos = MapUtility.indexToPos(_area.mapIdx);
                    _asset.effects.playEffect((int)PlayerSkillShieldAssets.EFF.POST, pos);
                }

                // Deactivates the instant by the area's idx. This happens before _area is set to
                // null, which is why the index is still readable here.
                player._instant.deactivateInstant(_area.idx);
                _area = null;
            }
        }

        /// <summary>
        /// シールド終了後の待機開始.
        /// </summary>
        void entryPostWait(FsmSystem fsm)
        {
            // Loads postWaitTime into _tmpTimer, which execPostWait then counts down.
            PlayerSkillShieldDefData shieldDef = SingletonBase<DefineManager>.getInstance().playerSkillShieldDef;
            _tmpTimer = shieldDef.postWaitTime;
        }

        /// <summary>
        /// シールド終了後の待機実行.
        /// </summary>
        FsmSystem.ACTION execPostWait(FsmSystem fsm)
        {
            float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

            // Countdown example: with postWaitTime 0.25 and deltaTime 0.1, the timer reads 0.15,
            // then 0.05, then -0.05, so the phase advances on the third frame.
            _tmpTimer -= deltaTime;

            if (_tmpTimer > 0.0f)
            {
                return FsmSystem.ACTION.END;
            }

            // Once the timer reaches zero or below, the phase moves on and the FSM continues in
            // the same frame.
            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }

        /// <summary>
        /// 終了開始.
        /// </summary>
        void entryEnd(FsmSystem fsm)
        {
            // The last phase returns the player to the PLAY state. It does nothing if the player
            // reference is gone.
            Player player = getPlayerInstance();
            if (player == null) return;

            player.setState(player.STATE.PLAY, false);
        }

        // プレイヤー8方シールドのエリア.
        private static readonly IntVector3[] SHIELD_AREAS = {
            // 高さ0.
            new IntVector3(-1, 0, 1),           // 左前.
            new IntVector3(0, 0, 1),            // 前.
            new IntVector3(1, 0, 1),            // 右前.
            new IntVector3(-1, 0, 0),           // 左.
            new IntVector3(1, 0, 0),            // 右.
            new IntVector3(-1, 0, -1),          // 左奥.
            new IntVector3(0, 0, -1),           // 奥.
            new IntVector3(1, 0, -1),           // 右奥.
            // 高さ1.
            new IntVector3(-1, 1, 1),           // ~.
            new IntVector3(0, 1, 1),            // ~.
            new IntVector3(1, 1, 1),            // ~.
            new IntVector3(-1, 1, 0),           // ~.
            new IntVector3(1, 1, 0),            // ~.
            new IntVector3(-1, 1, -1),           // ~.
            new IntVector3(0, 1, -1),           // ~.
            new IntVector3(1, 1, -1),           // ~.
        };

        // シールド解除するプレイヤーの方向.
        // 固定なのでコードの簡素化と処理の軽量化のために事前生成しておく.
        // 左コーナーの方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_LF = new KeepOutArea.EntryDir()
        {
            // プレイヤー.
            player = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.FRONT),
            // エネミー.
            enemy = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.FRONT),
            // 火柱.
            fire = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.FRONT),
            // 爆弾.
            bomb = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.FRONT),
        };

        // 正面の方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_F = new KeepOutArea.EntryDir()
        {
            player = new Bit8(PG.Input.MAP_DIR.FRONT),
            enemy = new Bit8(PG.Input.MAP_DIR.FRONT),
            fire = new Bit8(PG.Input.MAP_DIR.FRONT),
            bomb = new Bit8(PG.Input.MAP_DIR.FRONT),
        };

        // 右コーナーの方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_RF = new KeepOutArea.EntryDir()
        {
            player = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.FRONT),
            enemy = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.FRONT),
            fire = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.FRONT),
            bomb = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.FRONT),
        };

        // 左の方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_L = new KeepOutArea.EntryDir()
        {
            player = new Bit8(PG.Input.MAP_DIR.LEFT),
            enemy = new Bit8(PG.Input.MAP_DIR.LEFT),
            fire = new Bit8(PG.Input.MAP_DIR.LEFT),
            bomb = new Bit8(PG.Input.MAP_DIR.LEFT),
        };

        // 右の方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_R = new KeepOutArea.EntryDir()
        {
            player = new Bit8(PG.Input.MAP_DIR.RIGHT),
            enemy = new Bit8(PG.Input.MAP_DIR.RIGHT),
            fire = new Bit8(PG.Input.MAP_DIR.RIGHT),
            bomb = new Bit8(PG.Input.MAP_DIR.RIGHT),
        };

        // 左奥コーナーの方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_LB = new KeepOutArea.EntryDir()
        {
            player = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.BACK),
            enemy = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.BACK),
            fire = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.BACK),
            bomb = new Bit8(PG.Input.MAP_DIR.LEFT | PG.Input.MAP_DIR.BACK),
        };

        // 背後の方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_B = new KeepOutArea.EntryDir()
        {
            player = new Bit8(PG.Input.MAP_DIR.BACK),
            enemy = new Bit8(PG.Input.MAP_DIR.BACK),
            fire = new Bit8(PG.Input.MAP_DIR.BACK),
            bomb = new Bit8(PG.Input.MAP_DIR.BACK),

        };

        // 右奥コーナーの方向ベクトル.
        private static readonly KeepOutArea.EntryDir SHIELD_DENAY_DIR_RB = new KeepOutArea.EntryDir()
        {
            player = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.BACK),
            enemy = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.BACK),
            fire = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.BACK),
            bomb = new Bit8(PG.Input.MAP_DIR.RIGHT | PG.Input.MAP_DIR.BACK),
        };

        // プレイヤー8方シールドの方向.
        private static readonly KeepOutArea.EntryDir[] SHIELD_DENAY_DIRS = {
            // 高さ0.
            SHIELD_DENAY_DIR_LF,    // 左前.
            SHIELD_DENAY_DIR_F,     // 前.
            SHIELD_DENAY_DIR_RF,    // 右前.
            SHIELD_DENAY_DIR_L,     // 左.
            SHIELD_DENAY_DIR_R,     // 右.
            SHIELD_DENAY_DIR_LB,    // 左奥.
            SHIELD_DENAY_DIR_B,     // 奥.
            SHIELD_DENAY_DIR_RB,    // 右奥.
            // 高さ1.
            SHIELD_DENAY_DIR_LF,    // ~.
            SHIELD_DENAY_DIR_F,     // ~.
            SHIELD_DENAY_DIR_RF,    // ~.
            SHIELD_DENAY_DIR_L,     // ~.
            SHIELD_DENAY_DIR_R,     // ~.
            SHIELD_DENAY_DIR_LB,    // ~.
            SHIELD_DENAY_DIR_B,     // ~.
            SHIELD_DENAY_DIR_RB,    // ~.
        };
    }

    /// <summary>
    /// 病.
    /// </summary>
    private class SkillSourceOfSick : ISkill, ISKillInfo
    {
        // 定数.
        private struct SE
        {
            // 開始.
            public const string START = "SE_btl_bubble_kidou_27";
        }

        /// <summary>
        /// 持ち主.
        /// </summary>
        private Player _player;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SkillSourceOfSick(Player player)
        {
            // This owner is used by every method. destroy() clears it, and after that begin()
            // refuses to run.
            _player = player;
        }

        /// <summary>
        /// スキルの種類.
        /// </summary>
        public SKILL_TYPE skillType
        {
            // Fixed identity used by the code that queries this skill.
            get { return SKILL_TYPE.SOURCE_OF_SICK; }
        }

        /// <summary>
        /// 充電性.
        /// </summary>
        public bool chargeable
        {
            // The skill cannot be charged, so chargeRate always reports 0.
            get { return false; }
        }

        /// <summary>
        /// 充電率.
        /// </summary>
        public float chargeRate
        {
            get { return 0.0f; }
        }

        /// <summary>
        /// 爆弾の種類.
        /// </summary>
        public Bomb.TYPE bombType
        {
            // This skill does not involve a bomb type.
            get { return Bomb.TYPE.INVALID; }
        }

        /// <summary>
        /// スキルアセット.
        /// </summary>
        public AbstractPlayerSkillAssets skillAssets
        {
            // The skill has no assets, which is why pause, resume and update have no effects to
            // drive.
            get { return null; }
        }

        /// <summary>
        /// 破棄.
        /// </summary>
        public void destroy()
        {
            // Drops the owner. Any later begin() then returns false at its null check.
            _player = null;
        }

        /// <summary>
        /// リセット.
        /// </summary>
        public void reset()
        {
        }

        /// <summary>
        /// キャンセル.
        /// </summary>
        public void cancel()
        {
            ((ISkill)this).reset();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public void update()
        {
        }

        /// <summary>
        /// 後更新.
        /// </summary>
        public void postUpdate()
        {
        }

        /// <summary>
        /// ゲーム開始処理.
        /// </summary>
        public bool begin(Player player, bool isDelay)
        {
            // Only the stored owner is checked and used. The player argument passed in is ignored.
            if (_player == null)
            {
                return false;
            }

            // The start sound plays before the cooldown and the status effect are applied.
            _player.playSe(Player.SkillSourceOfSick.SE.START);

            // 特殊スキルのクールタイムセット.
            PlayerSkillSourceOfSickDefData sourceOfSickDef
                = SingletonBase<DefineManager>.getInstance().playerSkillSourceOfSickDef;
            // The cooldown starts only when definition data exists. The sick effect below is
            // applied either way.
            if(sourceOfSickDef != null)
                _player._status.startSpecialSkillCoolDown(sourceOfSickDef.coolTime);

            // デバフの状態異常をかける.
            StatusEffectOption effectOption = new StatusEffectOption();
            {
                // The option is enabled and given the sick type TYPE.INVALID together with Unity's
                // Time.frameCount, the current frame number.
                effectOption.enable = true;
                // 悪い病気をかけるとき.
                effectOption.sickOption.setParam(StatusEffect.AbstractDebuffSick.TYPE.INVALID, Time.frameCount);
            }
            // Puts the SICK effect on the skill's own owner, and begin() reports whatever
            // startStatusEffect returns. The sound and cooldown have already happened even if this
            // returns false.
            return _player._status.startStatusEffect(StatusEffect.TYPE.SICK, effectOption, null);
        }

        /// <summary>
        /// ゲーム終了処理.
        /// </summary>
        public void end(Player player, bool isDelay)
        {
        }

        /// <summary>
        /// 一時停止.
        /// </summary>
        public void onPause()
        {
        }

        /// <summary>
        /// 再開.
        /// </summary>
        public void onResume()
        {
        }

        /// <summary>
        /// スキル委譲開始.
        /// </summary>
        public void onStartEntrust(bool requestSkillReset)
        {
        }

        /// <summary>
        /// スキル委譲終了.
        /// </summary>
        public void onEndEntrust()
        {
        }

        /// <summary>
        /// 持っている爆弾の設定.
        /// </summary>
        public bool setBombType(Bomb.TYPE bombType)
        {
            return false;
        }

        /// <summary>
        /// 速度設定.
        /// </summary>
        public SpeedParam getSpeedParam()
        {
            return SpeedParam.INVALID;
        }

        /// <summary>
        /// 状態異常キャンセル.
        /// </summary>
        public void onCancelStatusEffect()
        {
        }
    }

    /// <summary>
    /// スキル：スピードアップ.
    /// </summary>
    private class SkillSpeedUp : AbstractSkillState, ISkill, ISKillInfo
    {
        // 定数.
        private const float TO_FIX_FORWARD_DOT_THRESHOLD = 0.9f;    // 固定方向にする閾値.
        /// <summary>
        /// Fade time passed to SoundManager.stop in exit() when the dash sound is cut.
        /// </summary>
        private const float SE_BREAK_FADE_TIME = 0.2f; // SE停止時のフェードタイム.

        /// <summary>
        /// アセット.
        /// </summary>
        PlayerSkillSpeedUpAssets _asset        = null;

        /// <summary>
        /// ステートのインデックス.
        /// </summary>
        private int              _stateIndex   = -1;

        /// <summary>
        /// 移動ベクトル.
        /// </summary>
        private Vector3          _vec          = Vector3.zero;

        /// <summary>
        /// Id returned by playSe in entry(). It is kept so exit() can stop that sound, and is set
        /// back to INVALID_ID afterwards.
        /// </summary>
        private int _skillSeId = SoundManager.INVALID_ID;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SkillSpeedUp(string assetsKey, int stateIndex, Player player) : base(player)
        {
            // This is the player state that begin() switches into. destroy() sets it to -1.
            _stateIndex = stateIndex;

            // The assets are lent under the model's transform. The 'as' cast gives null if the
            // lent object is not speed-up assets, and the later uses check _asset for null.
            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets(assetsKey, player._model.transform) as PlayerSkillSpeedUpAssets;
        }

        /// <summary>
        /// スキルの種類.
        /// </summary>
        public SKILL_TYPE skillType
        {
            get { return SKILL_TYPE.SPEED_UP; }
        }

        /// <summary>
        /// 充電性.
        /// </summary>
        public bool chargeable
        {
            get { return false; }
        }

        /// <summary>
        /// 充電率.
        /// </summary>
        public float chargeRate
        {
            get { return 0.0f; }
        }

        /// <summary>
        /// 爆弾の種類.
        /// </summary>
        public Bomb.TYPE bombType
        {
            get { return Bomb.TYPE.INVALID; }
        }

        /// <summary>
        /// 床に関わる行動.
        /// </summary>
        public override bool isInfluenceTheFloor
        {
            // SkillState.isInfluenceTheFloor passes this value through. Here it is false, while
            // SkillState reports true when it has no skill.
            get { return false; }
        }

        /// <summary>
        /// スキルアセット.
        /// </summary>
        public AbstractPlayerSkillAssets skillAssets
        {
            // Returns the lent assets. After destroy() this is null.
            get { return _asset; }
        }

        /// <summary>
        /// 破棄.
        /// </summary>
        override public void destroy()
        {
            // reset() runs first, while the player can still be reached, so the special-skill
            // animation flag gets cleared.
            reset();

            _stateIndex = -1;

            ContentManager content = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if (content != null)
            {
                // Returns the lent assets to ContentManager. If ContentManager is gone, the return
                // is skipped, but _asset is still cleared.
                content.returnPlayerSkillAssets(_asset);
            }
            _asset = null;

            base.destroy();
        }

        /// <summary>
        /// リセット.
        /// </summary>
        public void reset()
        {
            // Clears the special-skill animation flag that entry() set. It is skipped when either
            // the player or the character model is missing.
            Player player = getPlayerInstance();
            if (player != null
                && player._charaModel != null)
            {
                player._charaModel.setAnimBool(ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, false);
            }
        }

        /// <summary>
        /// キャンセル.
        /// </summary>
        public void cancel()
        {
            ((ISkill)this).reset();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public void update()
        {
            // Only advances active effects. Movement happens in execute(), which the player's FSM
            // calls.
            if (_asset != null && _asset.effects != null)
            {
                _asset.effects.updateActive();
            }
        }

        public void postUpdate()
        {
        }

        /// <summary>
        /// ゲーム開始処理.
        /// </summary>
        public bool begin(Player player, bool isDelay)
        {
            // Refuses when there is no player or when isStartable finds no open cell ahead. On
            // success the player is put into this skill's state.
            if (player == null
                || !isStartable())
            {
                return false;
            }

            // Changing state makes the player's FSM call entry() below.
            player.setState(_stateIndex, false);
            return true;
        }

        /// <summary>
        /// ゲーム終了処理.
        /// </summary>
        public void end(Player player, bool isDelay)
        {
        }

        /// <summary>
        /// 一時停止.
        /// </summary>
        public void onPause()
        {
            // Pauses all effects of the lent assets. resume does the reverse.
            if (_asset != null)
            {
                _asset.effects.pauseAll();
            }
        }

        /// <summary>
        /// 再開.
        /// </summary>
        public void onResume()
        {
            if (_asset != null)
            {
                _asset.effects.resumeAll();
            }
        }

        /// <summary>
        /// スキル委譲開始.
        /// </summary>
        public void onStartEntrust(bool requestSkillReset)
        {
        }

        /// <summary>
        /// スキル委譲終了.
        /// </summary>
        public void onEndEntrust()
        {
        }

        /// <summary>
        /// 持っている爆弾の設定.
        /// </summary>
        public bool setBombType(Bomb.TYPE bombType)
        {
            // The skill takes no bomb type, so setting one is always refused.
            return false;
        }

        /// <summary>
        /// 速度設定.
        /// </summary>
        public SpeedParam getSpeedParam()
        {
            // The skill supplies no speed parameter of its own.
            return SpeedParam.INVALID;
        }

        /// <summary>
        /// ステート開始.
        /// </summary>
        override public void entry(FsmSystem fsm)
        {
            // base.entry runs before anything else, even when the player is missing.
            base.entry(fsm);

            Player player = getPlayerInstance();
            // With no player, _vec keeps its previous value. exit() normally leaves it at zero.
            if (player == null)
            {
                return;
            }

            // 移動方向決定.
            _vec = player.forward;

            // 持ち上げに関するキャンセル.
            if (player.isLift)
            {
                // A lifted bomb is dropped before the dash begins.
                player.dropLiftBomb();
            }

            // アニメーション.
            CharacterModel model = player._charaModel;
            if (model != null)
            {
                // This flag stays set for the whole dash. exit() and reset() clear it.
                model.setAnimBool(ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, true);
            }

            // エフェクト再生.
            if (_asset != null)
            {
                if (_asset.effects != null)
                {
                    // Starts the speed-up effect. exit() stops it.
                    _asset.effects.playEffect((int)PlayerSkillSpeedUpAssets.EFF.SPEED_UP);
                }

                string seLabel = _asset.getSeLabel(PlayerSkillSpeedUpAssets.SE.SKILL_SPEED_UP);
                // The returned id is stored so exit() can fade this exact sound.
                _skillSeId = player.playSe(seLabel);
            }

            // スキルのクールタイム.
            PlayerSkillSpeedUpDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillSpeedUpDef;
            // The cooldown is requested when the dash starts, so it applies even if the dash ends
            // on its first frame.
            requestCoolDown(skillDef.coolTime);
        }

        /// <summary>
        /// ステート実行.
        /// </summary>
        override public FsmSystem.ACTION execute(FsmSystem fsm)
        {
            Player player = getPlayerInstance();
            if (player == null)
            {
                // With no player, nothing moves and the state stays as it is.
                return FsmSystem.ACTION.END;
            }

            // 位置指定.
            if (player._cmd.movCmd == MOV_CMD.POS)
            {
                // A position command overrides the dash: the move is applied and the skill returns
                // to PLAY.
                player.updateMovePosCmd();
                end(fsm);
                return FsmSystem.ACTION.END;
            }

            // The position before this frame's movement, used below to detect that the player is
            // stuck.
            Vector3 oldPlayerPos = player.pos;

            // 爆弾設置以外の行動コマンドはリセット.
            if (player._cmd.actCmd != ACT_CMD.PUT_BOMB)
            {
                // Every action except bomb placement is discarded, so the player can still place
                // bombs while dashing.
                player._cmd.resetAct();
            }

            // Runs whatever action command is left, which at this point can only be PUT_BOMB.
            player.updateActionCmd(fsm);

            // 移動できない間はかけない.
            PlayerSkillSpeedUpDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillSpeedUpDef;
            if (player._status.isMovable())
            {
                // The step is _vec times moveSpeed times deltaTime. For example, _vec (0,0,1) with
                // moveSpeed 8 and deltaTime 0.02 moves 0.16 along z.
                player.moveDiff(_vec * skillDef.moveSpeed * SingletonBase<TimeAdapter>.getInstance().deltaTime, false);
            }

            // 床によるダメージ.
            if (player.updateByMap(fsm))
            {
                // ダメージを受けたので処理打ち切り.
                return FsmSystem.ACTION.END;
            }

            // 壁に当たってなくても詰まっていたら終了.
            if ((oldPlayerPos - player.pos).sqrMagnitude <= float.Epsilon)
            {
                // Ends the dash when the player's position did not change this frame. When
                // isMovable() is false no step is made, so this check ends the dash too unless
                // something else moved the player.
                end(fsm);
                return FsmSystem.ACTION.END;
            }

            // 前方向ベクトル.
            Vector3 fwd = player.forward;

            // 移動方向と前方向の差が大きくなったら移動方向を固定する.
            float dot = Vector3.Dot(_vec, fwd);
            // Only a moderate turn is handled here, where the dot product is between 0 and 0.9.
            // For example, a 45-degree turn gives about 0.707 and is handled. Going straight (1.0)
            // or turning 90 degrees or more (0 or less) leaves _vec as it is.
            if (dot < TO_FIX_FORWARD_DOT_THRESHOLD && dot > 0.0f)
            {
                // A separate threshold from the definition data decides whether the new facing is
                // close enough to an axis.
                float thresholdDot = skillDef.toFixForwardDot;

                // ↑どちらかだけだと対角線上を通る方向へ動かされるとうまくいかないため2パターン.
                // 前方向コンポーネントに対する閾値.
                float f = Vector3.Dot(Vector3.forward, fwd);
                // Dotting with Vector3.forward gives fwd.z. If its size is above the threshold,
                // _vec becomes the position of IntVector3.fixVec(fwd). With threshold 0.9 and fwd
                // (0.3,0,0.95), f is 0.95 and the snap happens.
                if (f > thresholdDot || f < -thresholdDot)
                {
                    _vec = MapUtility.indexToPos(IntVector3.fixVec(fwd));
                    return FsmSystem.ACTION.END;
                }
                // 右方向コンポーネントに対する閾値.
                float r = Vector3.Dot(Vector3.right, fwd);
                // This does the same check on the x component, so a facing close to the x axis
                // also snaps. With fwd (0.7,0,0.7), neither check passes and _vec is unchanged.
                if (r > thresholdDot || r < -thresholdDot)
                {
                    _vec = MapUtility.indexToPos(IntVector3.fixVec(fwd));
                    return FsmSystem.ACTION.END;
                }
            }

            // Every non-stuck path returns END, so the dash continues on the next frame.
            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// ステート終了.
        /// </summary>
        override public void exit(FsmSystem fsm)
        {
            // Clears the travel direction so the next entry starts from the player's facing at
            // that time.
            _vec = Vector3.zero;

            Player player = getPlayerInstance();
            if (player != null)
            {
                // アニメーション.
                CharacterModel model = player._charaModel;
                if (model != null)
                {
                    // Clears the animation flag that entry() set.
                    model.setAnimBool(ANIM.BOOL_IS_EXEC_SPECIAL_SKILL, false);
                }

                // エフェクト停止.
                if (_asset != null && _asset.effects != null)
                {
                    // Stops the looping speed-up effect started in entry().
                    _asset.effects.stopEffect((int)PlayerSkillSpeedUpAssets.EFF.SPEED_UP);
                }

                // 移動情報リセット.
                player._cmd.resetMov();
                // The movement and direction commands are cleared so the dash input does not carry
                // over into the next state.
                player._cmd.resetDir();
            }

            // SEを停止する.
            SoundManager sm = SingletonBaseWithGameObject<SoundManager>.getInstance();
            if (sm != null
                && sm.isPlaying(_skillSeId))
            {
                // The sound is faded out only if it is still playing.
                sm.stop(_skillSeId, SE_BREAK_FADE_TIME);
            }

            // Forgets the id so a later exit() does not act on a stale sound.
            _skillSeId = SoundManager.INVALID_ID;

            // base.exit runs last, after the player-side cleanup.
            base.exit(fsm);
        }

        /// <summary>
        /// 発動可能か.
        /// </summary>
        private bool isStartable()
        {
            Player player = getPlayerInstance();
            if (player == null)
            {
                // Without a player the skill cannot start.
                return false;
            }

            PlayerSkillSpeedUpDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillSpeedUpDef;

            // Forward components above this threshold count as 1 and those below its negative
            // count as -1, with anything else counted as 0. With threshold 0.38, forward
            // (0.7,0,0.7) rounds to (1,0,1), and (0.1,0,0.99) rounds to (0,0,1).
            float threshouldDot = skillDef.startableVecThreshold;

            // プレイヤーの前方向ベクトル.
            Vector3 playerFwd = player.forward;

            // 8方向に丸めた前方向ベクトル.
            IntVector3 fwd = new IntVector3()
            {
                x = playerFwd.x > threshouldDot ? 1 : playerFwd.x < -threshouldDot ? -1 : 0,
                y = 0,
                z = playerFwd.z > threshouldDot ? 1 : playerFwd.z < -threshouldDot ? -1 : 0,
            };

            // The cell the player stands in is the origin for the collision checks.
            IntVector3 cellNo = player.posToIndex(player.pos);

            // Checks every map direction, looking for one that points forward and is open.
            for (int i = 0; i < MapDef.DIRS.Length; ++i)
            {
                MapDef.DIR dir = MapDef.DIRS[i];

                IntVector3 v = MapDef.getVector(dir);

                // 後ろ方向.
                if (fwd.x * v.x + fwd.z * v.z <= 0)
                {
                    // A direction is skipped when its dot product with the rounded forward is 0 or
                    // less. With forward (1,0,0), direction (0,0,1) gives 0 and is skipped, while
                    // (1,0,1) gives 1 and is checked. If forward rounds to (0,0,0), every
                    // direction is skipped and the result is false.
                    continue;
                }

                // 進行先に移動可能なエリアが存在するか.
                IntVector3 d = IntVector3.ZERO;

                // d is filled by isHit but not used here. Only the collision result matters.
                COH result = player.isHit(cellNo, dir, out d);

                if (result != COH.NON)
                {
                    continue;
                }

                // The first open direction in front is enough to allow the dash.
                return true;
            }

            // No direction in front is open, so begin() refuses.
            return false;
        }

        /// <summary>
        /// 終了.
        /// </summary>
        void end(FsmSystem fsm)
        {
            Player player = getPlayerInstance();
            if (player != null)
            {
                // The owning FSM is switched back to PLAY directly, which leads to exit() and its
                // cleanup.
                fsm.setState(player.STATE.PLAY);
            }
        }
    }

    /// <summary>
    /// スキルステート.
    /// </summary>
    private class SkillState : IFsmState
    {
        /// <summary>
        /// 名称.
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// スキル.
        /// </summary>
        private ISkillState _skill = null;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SkillState(string name)
        {
            // The name is exposed through the name property for the FSM.
            _name = name;
        }

        /// <summary>
        /// 名称.
        /// </summary>
        public string name
        {
            get { return _name; }
        }

        /// <summary>
        /// 委譲可能か.
        /// </summary>
        public bool entrustEnable
        {
            // Without an attached skill, entrusting is reported as not possible.
            get { return _skill == null ? false : _skill.entrustEnable; }
        }

        /// <summary>
        /// 床に影響するか.
        /// </summary>
        public bool isInfluenceTheFloor
        {
            // Without an attached skill, the state reports that it influences the floor. An
            // attached skill decides this for itself.
            get { return _skill == null ? true : _skill.isInfluenceTheFloor; }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="skill">スキル.</param>
        public void init(ISkillState skill)
        {
            // Attaches the skill that entry, execute and exit forward to. With null, those calls
            // do nothing and execute returns END.
            _skill = skill;
        }

        /// <summary>
        /// 開始.
        /// </summary>
        public void entry(FsmSystem fsm)
        {
            if (_skill == null)
            {
                return;
            }

            // Hands the player's FSM to the skill, so the skill can switch that FSM's state
            // itself.
            _skill.entry(fsm);
        }

        /// <summary>
        /// 実行.
        /// </summary>
        /// <param name="fsm"></param>
        public FsmSystem.ACTION execute(FsmSystem fsm)
        {
            if (_skill == null)
            {
                return FsmSystem.ACTION.END;
            }

            // The skill's own result decides whether the FSM continues this frame.
            return _skill.execute(fsm);
        }

        /// <summary>
        /// 終了.
        /// </summary>
        public void exit(FsmSystem fsm)
        {
            if (_skill == null)
            {
                return;
            }

            // Forwards the exit so the skill can clean up.
            _skill.exit(fsm);
        }
    }

    /// <summary>
    /// スキル：スワップワープ.
    /// </summary>
    private class SkillSwapWarp : AbstractSkillWarp
    {
        /// <summary>
        /// 定数.
        /// </summary>
        struct SE
        {
            /// <summary>
            /// Played in entryStart when the skill starts.
            /// </summary>
            public const string START_WARP = "SE_btl_zero_shift_b_01_23";
            /// <summary>
            /// Played in entrySwapWarp when the swap phase begins, whether or not a swap actually
            /// happens.
            /// </summary>
            public const string END_WARP = "SE_btl_zero_shift_b_02_23";
        }

        /// <summary>
        /// ステート.
        /// </summary>
        struct State
        {
            /// <summary>
            /// Indices returned by _fsm.add in the constructor. fsm.next() steps through them in
            /// this order.
            /// </summary>
            public int INIT;            // 初期.
            public int START;           // 開始.
            public int PRE_WARP;        // ワープ前.
            public int SWAP_WARP;       // 入れ替わりワープ.
            public int END;             // 終了.
        }

        /// <summary>
        /// Because STATE is readonly, its fields can only be assigned in the constructor, which is
        /// where they are filled.
        /// </summary>
        private readonly State STATE;

        /// <summary>
        /// Lent in the constructor and returned in destroy(). Every use checks it for null.
        /// </summary>
        private PlayerSkillSwapWarpAssets _asset = null;            // アセット.
        /// <summary>
        /// Holds at most one target. registerSwapTarget refuses a new one until
        /// unregisterSwapTarget clears this.
        /// </summary>
        private Player                    _swapTargetPlayer = null; // 入れ替わり対象プレイヤー.

        /// <summary>
        /// The inner phase machine. It is separate from the player's FSM that is passed into entry
        /// and execute.
        /// </summary>
        private FsmSystem                 _fsm = new FsmSystem();   // ステート管理.

        /// <summary>
        /// This is where the swap target player is sent in entrySwapWarp, meaning the caster's side
        /// of the swap.
        /// </summary>
        private WarpPointInfo _warpSrc = WarpPointInfo.create(); // スワップワープ時の基点自身の移動先情報.
        /// <summary>
        /// This is where the caster is sent in entrySwapWarp. isTargetting tells whether a swap
        /// happens at all.
        /// </summary>
        private WarpPointInfo _warpTarget = WarpPointInfo.create(); // スワップワープ時の基点ターゲットの移動先情報.

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SkillSwapWarp(string assetsKey, int stateIndex, Player player, Transform root) : base(stateIndex, player)
        {
            // アセット.
            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets(assetsKey, root) as PlayerSkillSwapWarpAssets;

            // ワープ前.
            PlayerSkillSwapWarpDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillSwapWarpDef;
            // The pre-warp timings and range are set only when definition data exists. Otherwise
            // preWarpState keeps whatever it already had.
            if (skillDef != null)
            {
                preWarpState.setParam(
                    new PreWarpState.Params()
                    {
                        prepareTime = skillDef.prepareTime,
                        vanishingTime = skillDef.vanishingTime,
                        warpableRange = skillDef.warpableRange,
                    }
                );
            }

            // FSM初期化.
            _fsm.init(5);
            // States are added in the order INIT, START, PRE_WARP, SWAP_WARP, END. Each next()
            // moves one step along this order.
            STATE.INIT = _fsm.add(new FsmState("init"));
            // START plays the start effect in its entry, then moves straight on to PRE_WARP.
            STATE.START = _fsm.add(new FsmState("start", entryStart, execImmediateNext));
            // The base class's preWarpState, configured above, serves as the PRE_WARP phase.
            STATE.PRE_WARP = _fsm.add(preWarpState);
            // The swap itself happens in the entry. Its exec then advances to END right away.
            STATE.SWAP_WARP = _fsm.add(new FsmState("swapWarp", entrySwapWarp, execImmediateNext));
            // END has only an entry handler. It resets the skill and sends the player back to
            // PLAY.
            STATE.END = _fsm.add(new FsmState("end", entryEnd));

            // statesが変わっても確実にINITは反映させたいので.
            _fsm.execute();
        }

        /// <summary>
        /// スキルの種類.
        /// </summary>
        public override SKILL_TYPE skillType
        {
            // Fixed skill type that the base class exposes.
            get { return SKILL_TYPE.SWAP_WARP; }
        }

        /// <summary>
        /// スキルアセット.
        /// </summary>
        public override AbstractPlayerSkillAssets skillAssets
        {
            // Returns the lent assets, which become null after destroy().
            get { return _asset; }
        }

        /// <summary>
        /// 破棄.
        /// </summary>
        override public void destroy()
        {
            // Warp data and the target are cleared before the assets are given back.
            reset();

            // アセットを返却して参照を外す.
            ContentManager content = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if (content != null)
            {
                // Returns the assets to ContentManager. _asset is cleared even when ContentManager
                // is gone.
                content.returnPlayerSkillAssets(_asset);
            }
            _asset = null;

            base.destroy();
        }

        /// <summary>
        /// リセット.
        /// </summary>
        public override void reset()
        {
            // Clears both warp points and releases the target, so the next use starts with no
            // target.
            _warpSrc.reset();
            _warpTarget.reset();
            unregisterSwapTarget();
        }

        /// <summary>
        /// キャンセル.
        /// </summary>
        public override void cancel()
        {
            // Cancelling only clears data. It does not change either FSM's state.
            reset();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public override void update()
        {
            if (_asset != null)
            {
                // Advances active effects every frame, including the target's blinking effect.
                _asset.effects.updateActive();
            }
        }

        /// <summary>
        /// ポーズ中に呼ばれる処理.
        /// </summary>
        public override void onPause()
        {
            if (_asset != null)
            {
                // Pauses effects while the game is paused. onResume below resumes them.
                _asset.effects.pauseAll();
            }
        }

        /// <summary>
        /// Restarts the effects that onPause paused.
        /// </summary>
        public override void onResume()
        {
            if (_asset != null)
            {
                _asset.effects.resumeAll();
            }
        }

        /// <summary>
        /// 開始.
        /// </summary>
        public override void entry(FsmSystem fsm)
        {
            // After base.entry, the inner FSM is pointed at START. Its handlers run on the next
            // _fsm.execute() inside execute().
            base.entry(fsm);

            // スキルステート開始.
            _fsm.setState(STATE.START);
        }

        /// <summary>
        /// 実行.
        /// </summary>
        override public FsmSystem.ACTION execute(FsmSystem fsm)
        {

            // Player-level checks come before the inner phases are advanced.
            Player player = getPlayerInstance();
            if (player != null)
            {
                // 位置指定.
                if (player.updateMovePosCmd())
                {
                    // ワープをキャンセルしてプレイに移行.
                    fsm.setState(player.STATE.PLAY);
                    // A position command cancels the warp, and the switch to PLAY leads to exit(),
                    // which resets the inner FSM.
                    return FsmSystem.ACTION.END;
                }

                // 強制移動.
                player.updateForceMove();

                // 床ダメージ判定.
                if (player.updateByMap(fsm))
                {
                    // On floor damage this frame stops before the inner FSM is advanced.
                    return FsmSystem.ACTION.END;
                }
            }

            // スキルステートを進める.
            _fsm.execute();

            // Phase changes happen only through _fsm.execute(), so the player's FSM is told END
            // every frame.
            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// 終了.
        /// </summary>
        public override void exit(FsmSystem fsm)
        {
            // base.exit runs first. Then the inner FSM is forced back to INIT, and since INIT has
            // no handlers, the two execute calls only process that switch.
            base.exit(fsm);
            _fsm.setState(STATE.INIT);//exit時もFSMは終わらせる！

            _fsm.execute();
            _fsm.execute();

            // リセットも行う.
            reset();
        }

        // ステート開始.
        void entryStart(FsmSystem fsm)
        {
            // With no player, no effect, sound or turn happens.
            Player player = getPlayerInstance();
            if (player == null)
            {
                return;
            }

            // スキル発動エフェクト.
            if (_asset != null)
            {
                // Plays the start effect at the caster's position. The player is then turned to
                // face its fixed forward direction.
                _asset.effects.playEffect((int)PlayerSkillSwapWarpAssets.EFF.INVOKER_START, player.pos);
            }

            // SE再生.
            player.playSe(SkillSwapWarp.SE.START_WARP);

            // 前方向ベクトル.
            IntVector3 fix = player.fixForward;
            // プレイヤーの向き変更.
            player.setLookAt(fix);
        }

        // ステート開始.
        void entrySwapWarp(FsmSystem fsm)
        {
            Player player = getPlayerInstance();
            if (player == null)
            {
                // With no player, no sound, cooldown or swap happens.
                return;
            }

            // SE再生.
            player.playSe(SkillSwapWarp.SE.END_WARP);

            // クールタイムを請求.
            PlayerSkillSwapWarpDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillSwapWarpDef;
            // The cooldown is charged when this phase begins, before the check for a target, so it
            // also applies when no swap happens.
            if (skillDef != null)
            {
                requestCoolDown(skillDef.coolTime);
            }

            // ワープ先が決まっていなかったらワープしない.
            if (!_warpTarget.isTargetting)
            {
                // With no target, nothing moves. The sound and cooldown above still count.
                return;
            }

            // 現在位置の取得とプレイヤーの移動.
            Vector3 warpSrcPos = Vector3.zero;
            IntVector3 warpSrcIndex = IntVector3.ZERO;
            // The caster is moved to the position taken from _warpTarget. The position buffer is
            // then reset to the new spot.
            calcWarpPosAndIndex(_warpTarget, out warpSrcPos, out warpSrcIndex);

            player.setPos(warpSrcPos, true);
            player.resetPosBufferWithCurrentPos();

            // スワップ先の位置取得.
            Vector3 toPos = Vector3.zero;
            IntVector3 toNo = IntVector3.ZERO;
            // The swap target is moved to the position taken from _warpSrc, so the two players
            // trade places.
            calcWarpPosAndIndex(_warpSrc, out toPos, out toNo);

            // スワップ先のプレイヤーを移動.
            _swapTargetPlayer.setPos(toPos, true);
            // Resets the target's position buffer so it holds only the new position.
            _swapTargetPlayer.resetPosBufferWithCurrentPos();

            // 指定位置移動コマンドで防がれた場合打ち返すため.
            Player.Cmd cmd = new Player.Cmd();
            {
                cmd.movCmd = Player.MOV_CMD.POS;
                cmd.movPos = toPos;
            }
            // A POS move command toward the same position is also sent to the target player.
            _swapTargetPlayer.command(cmd);

            // The target is released once the swap is done.
            unregisterSwapTarget();
        }

        /// <summary>
        /// ステート実行.
        /// </summary>
        FsmSystem.ACTION execImmediateNext(FsmSystem fsm)
        {
            fsm.next();
            // Advances and continues in the same frame, so a state with this exec lasts only one
            // pass.
            return FsmSystem.ACTION.CONTINUE;
        }

        /// <summary>
        /// 終了.
        /// </summary>
        void entryEnd(FsmSystem fsm)
        {
            // Warp data and the target are cleared before the player is returned to PLAY.
            reset();

            Player player = getPlayerInstance();
            if (player != null)
            {
                player.setState(player.STATE.PLAY, false);
            }
        }

        /// <summary>
        /// ワープ対象になるプレイヤーが見つかったときに呼ばれる処理.
        /// </summary>
        /// <param name="warpableTarget">ワープ対象のプレイヤー.</param>
        protected override void onFoundWarpableTarget(WarpPointInfo warpSrc, Player warpableTarget)
        {
            // ワープ先の情報を入れていく.
            if (warpableTarget == null
                || !registerSwapTarget(warpableTarget)
                || !createWarpTargetInfo(warpableTarget.pos, ref _warpTarget))
            {
                // The conditions run in order. Registration happens before createWarpTargetInfo,
                // so a target registered here stays registered if createWarpTargetInfo then
                // returns false, and in that case _warpSrc is not updated.
                return;
            }
            // The caster's side of the swap is recorded only after the target side has been filled
            // in.
            _warpSrc = warpSrc;
        }

        /// <summary>
        /// ワープ対象になるプレイヤーの登録.
        /// </summary>
        /// <param name="swapTargetPlayer">ワープ先のプレイヤー.</param>
        /// <returns>true ... 登録成功. false ... 登録失敗.</returns>
        private bool registerSwapTarget(Player swapTargetPlayer)
        {
            // While a target is already held, or when the candidate is null, registration fails.
            // So the first target found is kept.
            if (_swapTargetPlayer != null
                || swapTargetPlayer == null) return false;

            _swapTargetPlayer = swapTargetPlayer;

            // ワープ先のプレイヤーを点滅中エフェクト開始.
            if(_asset == null)
            {
                // Without assets, registration still succeeds. Only the blinking effect is
                // skipped.
                return true;
            }

            // Starts the blinking effect at the target's position.
            _asset.effects.playEffect((int)PlayerSkillSwapWarpAssets.EFF.TARGET_START, swapTargetPlayer.pos);

            return true;
        }

        /// <summary>
        /// ワープ対象になるプレイヤーの登録を解除.
        /// </summary>
        private void unregisterSwapTarget()
        {
            // Releasing when no target is held does nothing.
            if (_swapTargetPlayer == null) return;

            _swapTargetPlayer = null;
        }
    }

    /// <summary>
    /// スキル：魅了.
    /// </summary>
    private partial class SkillTemptationField : AbstractSkillState, ISkill, ISKillInfo
    {
        /// <summary>
        /// ステート.
        /// </summary>
        struct State
        {
            /// <summary>
            /// Indices returned by _fsm.add in the constructor. fsm.next() steps through them in
            /// this order.
            /// </summary>
            public int INIT;            // 初期.
            public int PREPARE;         // 準備.
            public int TEMPTATION;      // 魅了.
            public int POST_WAIT;       // 終了後の待機.
            public int END;             // 終了.
        }

        /// <summary>
        /// readonly, so its fields can only be assigned in the constructor.
        /// </summary>
        private readonly State STATE;

        /// <summary>
        /// 判定範囲.
        /// </summary>
        private const int RANGE_H = 3;
        /// <summary>
        /// RANGE_V and RANGE_H are passed to temptationPlayersAndEnemies in that order, together
        /// with RANGE_START_OFFSET.
        /// </summary>
        private const int RANGE_V = 2;

        /// <summary>
        /// The player state that begin() switches into. destroy() sets it to -1.
        /// </summary>
        private int _stateIndex = -1;
        private FsmSystem _fsm = new FsmSystem();
        private PlayerSkillTemptationFieldAssets _asset = null;
        /// <summary>
        /// Shared countdown for the PREPARE and POST_WAIT phases. Each entry reloads it from the
        /// definition data.
        /// </summary>
        private float _tmpTimer = 0.0f;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SkillTemptationField(string assetsKey, int stateIndex, Player player, Transform root) : base(player)
        {
            _stateIndex = stateIndex;

            // The assets are lent under the model's transform. The 'as' cast gives null if they
            // are not temptation-field assets.
            _asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets(assetsKey, player._model.transform) as PlayerSkillTemptationFieldAssets;

            if (_asset != null)
            {
                // The field effect is moved under the given root instead of the model.
                _asset.effects.setParent((int)PlayerSkillTemptationFieldAssets.EFF.TEMPTATION_FIELD, root);
            }

            // States are added in the order INIT, PREPARE, TEMPTATION, POST_WAIT, END. Each next()
            // follows this order.
            _fsm.init(5);
            STATE.INIT = _fsm.add(new FsmState("init"));
            STATE.PREPARE = _fsm.add(new FsmState("prepare", entryPrepare, execPrepare));
            STATE.TEMPTATION = _fsm.add(new FsmState("temptation", entryTemptation, execTemptation));
            STATE.POST_WAIT = _fsm.add(new FsmState("postWait", entryPostWait, execPostWait));
            STATE.END = _fsm.add(new FsmState("end", entryEnd));

            // statesが変わっても確実にINITは反映させたいので.
            _fsm.execute();
        }

        /// <summary>
        /// スキルの種類.
        /// </summary>
        public SKILL_TYPE skillType
        {
            // Fixed skill type that this skill reports.
            get { return SKILL_TYPE.TEMPTEATION_FIELD; }
        }

        /// <summary>
        /// 充電性.
        /// </summary>
        public bool chargeable
        {
            get { return false; }
        }

        /// <summary>
        /// 充電率.
        /// </summary>
        public float chargeRate
        {
            get { return 0.0f; }
        }

        /// <summary>
        /// 爆弾の種類.
        /// </summary>
        public Bomb.TYPE bombType
        {
            get { return Bomb.TYPE.INVALID; }
        }

        /// <summary>
        /// スキルアセット.
        /// </summary>
        public AbstractPlayerSkillAssets skillAssets
        {
            // Returns the lent assets, which become null after destroy().
            get { return _asset; }
        }

        /// <summary>
        /// 破棄.
        /// </summary>
        override public void destroy()
        {
            // The inner FSM is returned to INIT before the assets are given back.
            reset();

            _stateIndex = -1;

            ContentManager content = SingletonBaseWithGameObject<ContentManager>.getInstance();
            if (content != null)
            {
                // Returns the assets. _asset is cleared even when ContentManager is gone.
                content.returnPlayerSkillAssets(_asset);
            }
            _asset = null;

            base.destroy();
        }

        /// <summary>
        /// リセット.
        /// </summary>
        public void reset()
        {
            // Forces the inner FSM to INIT. INIT has no handlers, so the two execute calls only
            // process that switch.
            _fsm.setState(STATE.INIT);

            _fsm.execute();
            _fsm.execute();
        }

        /// <summary>
        /// キャンセル.
        /// </summary>
        public void cancel()
        {
            ((ISkill)this).reset();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public void update()
        {
            if (_asset != null && _asset.effects != null)
            {
                // Advances active effects only. The phases are advanced in postUpdate.
                _asset.effects.updateActive();
            }
        }

        /// <summary>
        /// 後更新.
        /// </summary>
        public void postUpdate()
        {
            // The inner phases are driven from here, after update, rather than from execute().
            _fsm.execute();
        }

        /// <summary>
        /// ゲーム開始処理.
        /// </summary>
        public bool begin(Player player, bool isDelay)
        {
            // Unlike the speed-up skill, there is no startability check and no null check on
            // player. The switch always happens and begin() reports success.
            player.setState(_stateIndex, false);
            return true;
        }

        /// <summary>
        /// ゲーム終了処理.
        /// </summary>
        public void end(Player player, bool isDelay)
        {
        }

        /// <summary>
        /// 一時停止.
        /// </summary>
        public void onPause()
        {
            if (_asset != null)
            {
                // Pauses effects while the game is paused. onResume resumes them.
                _asset.effects.pauseAll();
            }
        }

        /// <summary>
        /// 再開.
        /// </summary>
        public void onResume()
        {
            if (_asset != null)
            {
                _asset.effects.resumeAll();
            }
        }

        /// <summary>
        /// スキル委譲開始.
        /// </summary>
        public void onStartEntrust(bool requestSkillReset)
        {
            // セルフリセットをかける.
            ((ISkill)this).reset();
        }

        /// <summary>
        /// スキル委譲終了.
        /// </summary>
        public void onEndEntrust()
        {
        }


        /// <summary>
        /// 持っている爆弾の設定.
        /// </summary>
        public bool setBombType(Bomb.TYPE bombType)
        {
            // This skill takes no bomb type.
            return false;
        }

        /// <summary>
        /// 速度設定.
        /// </summary>
        public SpeedParam getSpeedParam()
        {
            // This skill supplies no speed parameter.
            return SpeedParam.INVALID;
        }

        /// <summary>
        /// ステート開始.
        /// </summary>
        override public void entry(FsmSystem fsm)
        {
            // base.entry runs first. The inner FSM is pointed at PREPARE even when there is no
            // player.
            base.entry(fsm);

            Player player = getPlayerInstance();
            if (player != null)
            {
                // アニメーション速度を戻しておく.
                player.resetMoveAnimSpeed();
                // アニメーション.
                CharacterModel model = player._charaModel;
                if (model != null)
                {
                    model.setAnimTrigger(ANIM.TRIG_ONE_SHOT_SPECIAL_SKILL);
                }
            }

            // PREPARE's entry runs on the next postUpdate, which loads the prepare countdown.
            _fsm.setState(STATE.PREPARE);
        }

        /// <summary>
        /// ステート実行.
        /// </summary>
        override public FsmSystem.ACTION execute(FsmSystem fsm)
        {
            Player player = getPlayerInstance();
            if (player == null)
            {
                // With no player, the inner phases still run from postUpdate.
                return FsmSystem.ACTION.END;
            }

            // 位置指定.
            if (player.updateMovePosCmd())
            {
                // キャンセルしてプレイに移行.
                fsm.setState(player.STATE.PLAY);
                // A position command cancels the skill, and the switch to PLAY leads to exit(),
                // which resets the inner FSM.
                return FsmSystem.ACTION.END;
            }

            // 強制移動.
            player.updateForceMove();

            // 床ダメージ判定.
            if (player.updateByMap(fsm))
            {
                return FsmSystem.ACTION.END;
            }

            // Both paths return END. This method handles only player-level checks.
            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// ステート終了.
        /// </summary>
        override public void exit(FsmSystem fsm)
        {
            // リセット要求ステートになっていなかったらリセット.
            if (!_fsm.isState(STATE.INIT))
            {
                // Forces INIT only when the skill is not already idle. reset() below then does the
                // same again.
                _fsm.setState(STATE.INIT);

                _fsm.execute();
                _fsm.execute();
            }

            Player player = getPlayerInstance();
            if (player != null)
            {
                // アニメーション.
                CharacterModel model = player._charaModel;
                if (model != null)
                {
                    // Clears the one-shot trigger so it does not fire again on a later entry.
                    model.resetAnimTrigger(ANIM.TRIG_ONE_SHOT_SPECIAL_SKILL);
                }
            }

            reset();

            // base.exit runs after the inner FSM and the animation have been reset.
            base.exit(fsm);
        }

        // ステート開始.
        void entryPrepare(FsmSystem fsm)
        {
            PlayerSkillTemptationFieldDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillTemptationFieldDef;
            // The countdown starts from prepareTime. execPrepare subtracts deltaTime from it.
            _tmpTimer = skillDef.prepareTime;
        }

        // ステート実行.
        FsmSystem.ACTION execPrepare(FsmSystem fsm)
        {
            // With prepareTime 0.5 and deltaTime 0.2, the timer reads 0.3, then 0.1, then -0.1, so
            // TEMPTATION starts on the third postUpdate.
            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

            if (_tmpTimer > 0.0f)
            {
                return FsmSystem.ACTION.END;
            }

            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }

        // ステート開始.
        void entryTemptation(FsmSystem fsm)
        {
            PlayerSkillTemptationFieldDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillTemptationFieldDef;
            // The cooldown is requested when the field phase starts, after the preparation time.
            requestCoolDown(skillDef.coolTime);
        }

        // ステート実行.
        FsmSystem.ACTION execTemptation(FsmSystem fsm)
        {
            Player player = getPlayerInstance();
            if (player != null)
            {
                PlayerSkillTemptationFieldDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillTemptationFieldDef;
                // 状態異常の設定.
                StatusEffectOption effectOption = new StatusEffectOption();
                {
                    effectOption.enable = true;
                    // The option carries the caster's playerIndex and temptationTime from the
                    // definition data.
                    effectOption.temptationOption.setParam(player.playerIndex, skillDef.temptationTime);
                }

                // The field is centred on the cell the caster stands in when this phase runs.
                IntVector3 areaPos = player.idx;

                // 魅了フィールド出す.
                temptationPlayersAndEnemies(player.map, player.player, player.enemy, player.playerIndex, player.specialSkillType, effectOption, areaPos, RANGE_V, RANGE_H, RANGE_START_OFFSET);

                // エフェクト表示.
                if (_asset != null
                    && _asset.effects != null)
                {
                    // The field effect plays at the world position of that same cell, under the
                    // root it was parented to.
                    _asset.effects.playEffect((int)PlayerSkillTemptationFieldAssets.EFF.TEMPTATION_FIELD, MapUtility.indexToPos(areaPos));
                }

                // The invoke sound plays only when the player exists. The phase still advances
                // without one.
                player.playSe(SE.INVOKE);
            }

            fsm.next();

            // Returns END rather than CONTINUE, so this pass stops right after the switch to
            // POST_WAIT.
            return FsmSystem.ACTION.END;
        }

        // ステート開始.
        void entryPostWait(FsmSystem fsm)
        {
            PlayerSkillTemptationFieldDefData skillDef = SingletonBase<DefineManager>.getInstance().playerSkillTemptationFieldDef;
            // Reloads the shared timer with postWaitTime for the wait after the field.
            _tmpTimer = skillDef.postWaitTime;
        }

        // ステート実行.
        FsmSystem.ACTION execPostWait(FsmSystem fsm)
        {
            // Counts down like PREPARE. Once the timer reaches zero or below, the FSM moves to
            // END, whose entry returns the player to PLAY.
            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

            if (_tmpTimer > 0.0f)
            {
                return FsmSystem.ACTION.END;
            }

            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }
    }
}
