/*
 * Implements one pickup on a 3D grid battlefield. It owns a GameObject with an effect child and a
 * swappable model, registers itself in two stacked map cells, and runs a state machine with init,
 * hide, idle, shake, fall, post-fall, fly, post-fly and lift states. init stores the map and
 * controllers and builds the state machine, create builds the GameObject, and put or directLift
 * then attach a model; after that, update ticks the machine each frame. Per-type behaviour comes
 * from a static table indexed by the item type's integer value: breakability, reaction to fire and
 * falling blocks, the bounce limit, and the direction of repeat bounces. Idle, post-fall and
 * post-fly inspect the occupied and underlying cells to decide whether to shake and fall, bounce
 * away through the fly state, settle, or be removed. remove and reset hand the model back to the
 * item controller and return the machine to INIT, which hides the object.
 */
using UnityEngine;

/// <summary>
/// アイテムの基底クラス。
/// </summary>
public class Item
    : FallState.IFallable
    , AbstractFlyState.IFlyable
{
    /// <summary>アイテムモデルリソース</summary>
    public class Model {
        /// <summary>
        /// Sentinel id for a model with no resource; destroy resets _id to this value.
        /// </summary>
        public const int INVALID_ID = -1;

        /// <summary>アイテム種類</summary>
        private ItemTypedef.TYPE _type = ItemTypedef.TYPE.INVALID;
        /// <summary>アイテム種類</summary>
        public ItemTypedef.TYPE type { get { return _type;  } }

        /// <summary>モデルリソースのゲームオブジェクト</summary>
        private GameObject _go = null;

        /// <summary>モデルのAnimatorクラス</summary>
        private Animator _anim = null;

        /// <summary>モデルのリソースのID</summary>
        private int _id = INVALID_ID;
        /// <summary>アイテムID</summary>
        public int id { get { return _id; } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="type">アイテム種類</param>
        /// <param name="id">アイテムID</param>
        /// <param name="go">モデルゲームオブジェクト</param>
        /// <param name="anim">Animatorクラス</param>
        public Model(ItemTypedef.TYPE type, int id, GameObject go, Animator anim)
        {
            // The values are stored as given, with no validation; a null go or anim just turns the
            // matching setters below into early returns.
            _type = type;
            _id = id;
            _go = go;
            _anim = anim;
        }

        /// <summary>
        /// デストロイ処理。
        /// </summary>
        public void destroy()
        {
            // Type and id go back to their invalid values before the object is destroyed, so a
            // reference kept elsewhere reads as an invalid model afterwards.
            _type = ItemTypedef.TYPE.INVALID;
            _id = INVALID_ID;

            // Unity defers GameObject.Destroy to the end of the frame; _go is nulled at once, so
            // later setParent or setActive calls return early.
            if( _go != null ) {
                GameObject.Destroy(_go);
                _go = null;
            }
            // Only the Animator reference is dropped here; no separate Destroy is issued for it.
            _anim = null;
        }

        /// <summary>
        /// 親ゲームオブジェクトを設定。
        /// </summary>
        public void setParent(Transform parent)
        {
            if( _go == null ) {
                return;
            }
            // worldPositionStays is false, so the model keeps its local transform and appears
            // relative to the new parent, normally the item object.
            _go.transform.SetParent(parent, false);
        }

        /// <summary>
        /// ゲームオブジェクトのアクティブフラグを設定。
        /// </summary>
        public void setActive(bool isActive)
        {
            // Returns early when there is no object or when the active flag already matches the
            // request.
            if( _go == null || _go.activeSelf == isActive ) {
                return;
            }
            _go.SetActive(isActive);
        }

        /// <summary>
        /// アニメーション再生速度を設定。
        /// </summary>
        /// <param name="speed">再生速度</param>
        public void setAnimSpeed(float speed)
        {
            // A missing, inactive or disabled Animator is left alone, so the speed is not stored;
            // resume and setVisible set it again later.
            if ((_anim == null) || !_anim.isActiveAndEnabled) {
                return;
            }
            _anim.speed = speed;
        }
    }


    /// <summary>アイテム情報</summary>
    public struct CreateInfo {
        /// <summary>生成時の親トランスフォーム</summary>
        public Transform root;

        /// <summary>生成時のモデル共通プレハブリソース</summary>
        public GameObject effPrefab;

        /// <summary>出現アイテムのプレハブリソース</summary>
        public Prefabs[] prefabs;

        /// <summary>
        /// Holds the per-model prefab of each item that can appear; only the model prefab is kept
        /// here.
        /// </summary>
        public struct Prefabs {
            /// <summary>出現アイテムのモデルプレハブリソース</summary>
            public GameObject modelPrefab;
        }
    }

    /// <summary>アイテム配置情報</summary>
    public struct PutInfo {
        /// <summary>アイテム種類</summary>
        public ItemTypedef.TYPE itemType;

        /// <summary>正の効果があるか</summary>
        public bool isPositive;

        /// <summary>配置座標</summary>
        public IntVector3 idx;
    }

    /// <summary>状態名</summary>
    public struct STATE {
        /// <summary>初期配置待ち状態</summary>
        public const string INIT = "init";
        /// <summary>非可視状態</summary>
        public const string HIDE = "hide";
        /// <summary>可視状態</summary>
        public const string IDLE = "idle";
        /// <summary>ブロックが崩れる際に震える状態</summary>
        public const string SHAKE = "shake";
        /// <summary>持ち上げられた状態</summary>
        public const string LIFT = "lift";
    }

    /// <summary>アイテム出現時のSE名指定</summary>
    private struct SE {
        /// <summary>出現時</summary>
        public const string VISIBLIZE = "SE_sys_cmn_23";
    }

    /// <summary>アイテムインデックスの無効値</summary>
    public const int INVALID_ID = -1;
    /// <summary>アイテムの親ゲームオブジェクトの名前</summary>
    private const string ITEM_PARENT_OBJ_NAME = "Item";
    /// <summary>アイテムの高さ</summary>
    public const int HEIGHT = 2;

    /// <summary>インスタンス構築時に決定する値</summary>
    private struct Settings {
        /// <summary>壊せるか</summary>
        public bool breakable;
        /// <summary>バウンド回数制限を超えた際の挙動</summary>
        public EXCEED_PERMIT_BOUNCE_COUNT exceedPermitBounceCount;
        /// <summary>炎に当たった際の挙動</summary>
        public ON_HIT_FIRE onHitFire;
        /// <summary>ブロック上から落ちてきたときの挙動</summary>
        public ON_FALL_BLOCK_FROM_TOP onFallBlockFromTop;
        /// <summary>連続でバウンドするときの挙動</summary>
        public BOUND_CONTINUOUSLY boundContinuously;

        /// <summary>バウンド回数制限を超えた際の挙動</summary>
        public enum EXCEED_PERMIT_BOUNCE_COUNT {
            /// <summary>無効値</summary>
            INVALID,
            /// <summary>インスタンスを削除</summary>
            REMOVE,
            /// <summary>プレイヤーが強制的に獲得する</summary>
            PLAYER_GETS_COMPULSORY,
            /// <summary>進行方向を反転して継続</summary>
            TURN_AROUND_AND_CONTINUE,
        }

        /// <summary>炎に当たった際の挙動</summary>
        public enum ON_HIT_FIRE {
            /// <summary>無効値</summary>
            INVALID,
            /// <summary>当たっても何もしない</summary>
            NONE,
            /// <summary>インスタンスを削除</summary>
            REMOVE,
            /// <summary>バウンドして移動</summary>
            BOUNCE,
        }

        /// <summary>ブロック上から落ちてきたときの挙動</summary>
        public enum ON_FALL_BLOCK_FROM_TOP {
            /// <summary>無効値</summary>
            INVALID,
            /// <summary>何もしない</summary>
            NONE,
            /// <summary>インスタンスを削除</summary>
            REMOVE,
            /// <summary>バウンドして移動</summary>
            BOUNCE,
        }

        /// <summary>
        /// Chooses the direction used when a bounce is followed by another one;
        /// getBounceContinuously reads it.
        /// </summary>
        public enum BOUND_CONTINUOUSLY {
            /// <summary>
            /// INVALID, like any unhandled value, makes getBounceContinuously return the incoming
            /// direction unchanged.
            /// </summary>
            INVALID,
            /// <summary>バウンドする方向をそのまま維持</summary>
            CONTINUATION,
            /// <summary>バウンドする方向をランダムで変える</summary>
            RANDOMLY_CHANGE_DIRECTION,
        }

        /// <summary>定義値の初期化定数</summary>
        public static readonly Settings INVALID = new Settings(){
            breakable = false,
            exceedPermitBounceCount = EXCEED_PERMIT_BOUNCE_COUNT.INVALID,
            onHitFire = ON_HIT_FIRE.INVALID,
        };
    }

    /// <summary>インスタンス構築時に決定する値の定義テーブル</summary>
    private static readonly Settings[] SETTINGS = new Settings[] {
        new Settings() {
            // getSettings indexes this table by the integer value of ItemTypedef.TYPE, so entry i
            // applies to the type whose value is i. All entries except the last two are breakable
            // and are removed past the bounce limit and when a block lands on them; one of them
            // bounces when hit by fire instead of being removed. The second-to-last entry cannot
            // be broken, goes to a live player past the limit, and bounces when a block falls on
            // it. The last entry cannot be broken, turns left past the limit, and picks a random
            // direction on repeat bounces.
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.BOUNCE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = true,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE,
            onHitFire = Settings.ON_HIT_FIRE.REMOVE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = false,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.PLAYER_GETS_COMPULSORY,
            onHitFire = Settings.ON_HIT_FIRE.NONE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.BOUNCE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.CONTINUATION,
        },
        new Settings() {
            breakable = false,
            exceedPermitBounceCount = Settings.EXCEED_PERMIT_BOUNCE_COUNT.TURN_AROUND_AND_CONTINUE,
            onHitFire = Settings.ON_HIT_FIRE.NONE,
            onFallBlockFromTop = Settings.ON_FALL_BLOCK_FROM_TOP.NONE,
            boundContinuously = Settings.BOUND_CONTINUOUSLY.RANDOMLY_CHANGE_DIRECTION,
        },
    };

    /// <summary>アイテムの種類</summary>
    private ItemTypedef.TYPE _itemType = ItemTypedef.TYPE.INVALID;
    /// <summary>アイテムのインデックス</summary>
    private int _itemIndex = INVALID_ID;
    /// <summary>アイテムのインデックス</summary>
    public int itemIndex { get { return _itemIndex; } }
    /// <summary>アイテムの種類</summary>
    public ItemTypedef.TYPE type { get { return _itemType; } }

    /// <summary>アイテムのゲームオブジェクト</summary>
    private GameObject _go = null;

    /// <summary>生成するアイテムのエフェクト</summary>
    private Effect _effect = null;

    /// <summary>戦場でのインデックス</summary>
    private IntVector3 _idx = IntVector3.ZERO;

    /// <summary>更新時に使用する方向</summary>
    private IntVector3 _dir = IntVector3.ZERO;

    /// <summary>表示するモデル</summary>
    private Model _model = null;

    /// <summary>
    /// Set only in init. Some helpers check _map for null first, but the idle, fly and push logic
    /// use it directly.
    /// </summary>
    private Map _map = null;
    /// <summary>
    /// Receives the model back on remove and reset, and gets activation notices from setGoActive
    /// and pickup requests from initBounce. It also decides whether sounds may play.
    /// </summary>
    private ItemController _itemCtrl = null;
    /// <summary>
    /// Read only when the bounce limit is passed with PLAYER_GETS_COMPULSORY, to hand the item to
    /// the first live player who accepts it.
    /// </summary>
    private PlayerController _player = null;
    /// <summary>アイテムの種類固有の挙動定義</summary>
    private Settings _settings = Settings.INVALID;

    /// <summary>
    /// Counts bounces started since the item last entered IDLE. entryIdle and reset clear it, and a
    /// successful initBounce increments it. The TURN_AROUND_AND_CONTINUE case clears it after
    /// turning.
    /// </summary>
    private int _bounceCnt = 0;

    #region FSM
    /// <summary>状態遷移管理</summary>
    private FsmSystem _fsm = new FsmSystem();
    /// <summary>飛行状態</summary>
    private AbstractFlyState _flyState = new FlyState();
    /// <summary>落下状態</summary>
    private FallState _fallState = new FallState();

    /// <summary>ブロック上に乗った際に振るえるクラス</summary>
    private Shake _shake = null;

    /// <summary>振動用タイマー</summary>
    private float _shakeTime = 0;
    /// <summary>振動の最大時間</summary>
    private float _shakeMaxTime = 0;
    #endregion


    /// <summary>可視フラグON/OFF</summary>
    public bool isVisible {
        // Uses the object's own activeSelf flag, so an inactive parent does not make this false.
        get { return _go == null ? false : _go.activeSelf; }
    }

    /// <summary>新しくモデルを配置できるか</summary>
    public bool isPuttable {
        // True while no model is attached. put and directLift attach one; remove and reset clear
        // it only when an item controller is present.
        get { return _model == null; }
    }

    /// <summary>現在の位置を取得</summary>
    public Vector3 pos {
        // Returns Vector3.zero before create and after destroy.
        get { return _go != null ? _go.transform.position : Vector3.zero; }
    }

    /// <summary>
    /// The lower of the two cells the item occupies. It is MapDef.INVALID_INDEX while the item sits
    /// inside a block, after reset, and after removeFromMap.
    /// </summary>
    public IntVector3 idx {
        get { return _idx; }
    }
    /// <summary>
    /// Horizontal travel direction. Placement picks it at random; throws, bounce limit turns and
    /// setDir change it.
    /// </summary>
    public IntVector3 dir {
        get { return _dir; }
    }
    /// <summary>拾ったときにテキストを変える際に参照</summary>
    public bool isPositive {
        get { return _isPositive; }
    }
    /// <summary>再開</summary>
    public void resume()
    {
        // Only a visible item is resumed. The effect restarts only if its particles are paused,
        // and the model's animation speed returns to 1.
        if (!isVisible) {
            return;
        }
        if ((_effect != null) && _effect.isPausedParticles()) {
            _effect.resume();
        }
        setAnimSpeed(1.0f);
    }
    /// <summary>一時停止</summary>
    public void pause()
    {
        if (!isVisible) {
            return;
        }
        // Only a playing effect is paused, so resume, which looks for paused particles, restarts
        // just what was stopped here; speed 0 freezes the model's animation.
        if((_effect != null) && _effect.isPlaying()) {
            _effect.pause();
        }
        setAnimSpeed(0.0f);
    }

    #region IFallable実装
    /// <summary>
    /// IFallable height: the item takes up HEIGHT (2) cells vertically.
    /// </summary>
    public int height {
        get { return HEIGHT; }
    }

    /// <summary>
    /// Set by requestFall. executeIdle turns it into a SHAKE transition; a failed fall or a landing
    /// in execPostFall clears it.
    /// </summary>
    public bool fallRequestFlg {
        get { return _fallRequestFlg; }
    }
    private bool _fallRequestFlg = false;
    /// <summary>ポジティブアイテムかどうか</summary>
    private bool _isPositive = false;

    #endregion


    /// <summary>
    /// 初期化処理。
    /// </summary>
    /// <param name="itemIndex">リストに登録される際のインデックス</param>
    /// <param name="isClassic">クラシックモードかどうか</param>
    /// <param name="map">マップ参照</param>
    /// <param name="itemCtrl">アイテム管理登録</param>
    /// <param name="player">プレイヤー生存状態管理参照</param>
    public void init(int itemIndex, bool isClassic, Map map, ItemController itemCtrl, PlayerController player)
    {
        // These references are stored first because the fall and fly helpers below are initialised
        // with this item and the map.
        _itemIndex = itemIndex;
        _map = map;
        _itemCtrl = itemCtrl;
        _player = player;

        // Shake parameters come from the battle definitions. Without them _shake stays null, and
        // executeShake only counts the timer down without moving the object.
        BattleDefData batDef = SingletonBase<DefineManager>.getInstance().battleDef;
        if (batDef != null) {
            _shake = new Shake(batDef.shakeAmptitude, batDef.shakeHz, batDef.shakeDecay);
        }

        // If either helper fails to initialise, the method returns here and _fsm.init is never
        // reached.
        if( !_fallState.init(this, _map) ) {
            return;
        }
        // The FlyState created at field initialisation is replaced by the one BattleUtility picks
        // for classic or non-classic mode.
        _flyState = BattleUtility.createFlyState(isClassic);
        if(_flyState == null || !_flyState.init(this, _map) ) {
            return;
        }

        // The fall and fly helpers are registered as states themselves, each followed by a POST
        // state whose execute decides what happens after the move ends. LIFT has no callbacks, so
        // the item waits there until throwItem moves it on.
        _fsm.init(new IFsmState[] {
            new FsmState(STATE.INIT, entryInit, null, null),
            new FsmState(STATE.HIDE, entryHide, null, null),
            new FsmState(
                STATE.IDLE,
                entryIdle,
                executeIdle, null),
            new FsmState(
                STATE.SHAKE,
                null,
                executeShake,
                exitShake),
            _fallState,
            new FsmState(FallState.STATE.POST_FALL, null, execPostFall, null),
            _flyState,
            new FsmState(FlyState.STATE.POST_FLY, null, execPostFly, null),
            new FsmState(STATE.LIFT, null, null, null)
        });
        // Runs the new machine once, possibly before create; callbacks that touch _go through
        // setGoActive return early while it is null.
        _fsm.execute();
    }

    /// <summary>
    /// 生成処理。
    /// Mapクラスから呼んでもらって、初めてこれを呼ぶ
    /// </summary>
    public void create( CreateInfo createInfo )
    {
        // アイテムオブジェクト
        _go = new GameObject(ITEM_PARENT_OBJ_NAME);
        // SetParent keeps the new object's world position.
        _go.transform.SetParent(createInfo.root);

        // エフェクトのプレハブを生成して、親子付け
        GameObject eff = GameObject.Instantiate(createInfo.effPrefab) as GameObject;
        // Parenting with worldPositionStays false keeps the effect's prefab-local transform under
        // the item object.
        eff.transform.SetParent(_go.transform, false);
        // _effect is null if the prefab has no Effect component; each use of _effect below checks
        // for null.
        _effect = eff.GetComponent<Effect>();

        // プレハブがアクティブだったとき用に非アクティブにする
        setGoActive(false);
    }

    /// <summary>親トランスフォームを設定</summary>
    public void setParent(Transform root)
    {
        // Does nothing before create has built the object.
        if (_go == null) {
            return;
        }
        _go.transform.SetParent(root, false);
    }

    /// <summary>
    /// The base implementation only ticks the state machine; being virtual, a subclass can override
    /// it.
    /// </summary>
    public virtual void update()
    {
        _fsm.execute();
    }

    /// <summary>デストロイ処理</summary>
    public void destroy()
    {
        // remove runs first, while _go still exists, so map cells are cleared and the model goes
        // back to the controller. Destroying _go then also takes the effect child with it.
        remove();
        if( _go != null ) {
            GameObject.Destroy(_go);
            _go = null;
        }
        _effect = null;
    }

    /// <summary>リセット処理</summary>
    public void reset()
    {
        #region リストに登録される際のインデックスについては変更しない
        #endregion

        // Per-placement values go back to their starting values so the same instance can be placed
        // again.
        _idx = MapDef.INVALID_INDEX;
        _itemType = ItemTypedef.TYPE.INVALID;
        _isPositive = false;
        _bounceCnt = 0;
        _fallRequestFlg = false;

        // The model goes back to the controller only when one exists; otherwise _model stays set
        // and isPuttable stays false.
        if(_itemCtrl != null ) {
            _itemCtrl.onRemoveItem(_model);
            _model = null;
        }
        // Particles are stopped and cleared so none are left over when the item is shown again.
        if( _effect != null ) {
            _effect.stop();
            _effect.clear();
        }
        // FallStateは、ティッカーから外すため、ここで進んでくれなくなる
        // 先にゲームオブジェクトを切っておく
        if(_go != null && _go.activeSelf) {
            _go.SetActive(false);
        }
        // Forcing INIT and executing runs entryInit, which hides the object. The fall and fly
        // helpers are then force-ended so they stop driving this item.
        _fsm.setState(STATE.INIT);
        _fsm.execute();
        if(_fallState != null ) {
            _fallState.forceEnd();
        }
        if (_flyState != null) {
            _flyState.forceEnd();
        }
    }

    /// <summary>
    /// 表示状態を切り替える。
    /// </summary>
    /// <param name="isVisible">表示フラグ</param>
    public void setVisible(bool isVisible)
    {
        // オブジェクトのフラグを切り替え
        setGoActive(isVisible);
        // アニメーション速度
        _model.setAnimSpeed(1.0f);
        // エフェクトの再生/停止
        if( _effect != null ) {
            // The appearance sound plays only when the item becomes visible, and only if the
            // controller permits sound.
            if(isVisible) {
                playSe(SE.VISIBLIZE);
                _effect.play();
            } else {
                _effect.stop();
            }
        }

        // 状態を切り替え
        if(isVisible) {
            // A visible item goes to IDLE, so executeIdle checks its surroundings on the next run;
            // a hidden item goes to HIDE.
            _fsm.setState(STATE.IDLE);
        } else {
            _fsm.setState(STATE.HIDE);
        }
    }

    /// <summary>
    /// アイテムを配置する。
    /// </summary>
    /// <param name="putInfo">配置情報</param>
    /// <param name="model">表示するモデル</param>
    /// <returns>配置できたかどうか</returns>
    public bool put(PutInfo putInfo, Model model)
    {
        // Placement needs both a model and the object from create; otherwise nothing changes and
        // false is returned.
        if( model == null || _go == null ) {
            return false;
        }
        _model = model;
        // Parenting the model under the item object makes it follow the item's moves.
        _model.setParent(_go.transform);
        _model.setActive(true);

        _itemType = putInfo.itemType;
        _isPositive = putInfo.isPositive;

        // If the target cell holds a block, the item is handed to that block and kept hidden with
        // an invalid index. Otherwise it registers at putInfo.idx and is shown.
        Map.MapElement mapElem = getMapElement(putInfo.idx);
        if(mapElem != null && mapElem.isExistBlock ) {
            // ブロックが存在しているならば、非表示の状態でブロック上に再配置する
            mapElem.block.assignItem(this);
            setVisible(false);

            _idx = MapDef.INVALID_INDEX;
        } else {
            // ブロックがなければ、表示を開始する
            _idx = putInfo.idx;
            // Registers the item in idx and the cell above, skipping any cell that already holds
            // another item.
            entryToMap(_idx);
            setVisible(true);
        }
        // 有効な値をモデルに設定したので位置と向きを反映
        _fsm.execute();
        _go.transform.position = MapUtility.indexToPos(_idx);
        // A random integer from range(0, 4) is cast to MapDef.DIR and turned into a vector for the
        // starting direction.
        MapDef.DIR initialDir = (MapDef.DIR)SingletonBase<RandomManager>.getInstance().range(0, 4);
        _dir = MapDef.getVector(initialDir);

        // 定義テーブルを参照
        _settings = getSettings(_itemType);
        return true;
    }

    /// <summary>
    /// Places the model like put, but the item is not registered in the map cells. The machine goes
    /// straight to LIFT, where only throwItem moves it on.
    /// </summary>
    public bool directLift(PutInfo putInfo, Model model) {

        if (model == null || _go == null ) {
            return false;
        }
        _model = model;
        _model.setParent(_go.transform);
        _model.setActive(true);

        _itemType = putInfo.itemType;
        _isPositive = putInfo.isPositive;

        Map.MapElement mapElem = getMapElement(putInfo.idx);
        if (mapElem != null && mapElem.isExistBlock) {
            // ブロックが存在しているならば、非表示の状態でブロック上に再配置する
            mapElem.block.assignItem(this);
            setVisible(false);

            _idx = MapDef.INVALID_INDEX;
        } else {
            // ブロックがなければ、表示を開始する
            _idx = putInfo.idx;
            setVisible(true);
        }
        // setVisible has just chosen IDLE or HIDE; LIFT overrides that before the machine runs, so
        // executeIdle never sees this placement.
        _fsm.setState(STATE.LIFT);
        _fsm.execute();
        _go.transform.position = MapUtility.indexToPos(_idx);

        MapDef.DIR initialDir = (MapDef.DIR)SingletonBase<RandomManager>.getInstance().range(0, 4);
        _dir =  MapDef.getVector(initialDir);

        // 定義テーブルを参照
        _settings = getSettings(_itemType);
        return true;
    }

    /// <summary>
    /// 壊れるアイテムならば消滅する。
    /// </summary>
    public bool tryRemove()
    {
        // 壊れないなら無理
        if (!_settings.breakable) {
            // An unbreakable item reports false and stays where it is; a breakable one is always
            // removed.
            return false;
        }

        remove();

        return true;
    }

    /// <summary>リストから強制削除</summary>
    public void remove()
    {
        // Clears type, flag and settings, hides the object, returns the model, leaves the map
        // cells at _idx and resets the machine to INIT; _idx itself is not changed.
        _itemType = ItemTypedef.TYPE.INVALID;
        _isPositive = false;
        _settings = Settings.INVALID;

        setGoActive(false);

        if (_itemCtrl != null) {
            _itemCtrl.onRemoveItem(_model);
            _model = null;
        }
        // exitFromMap clears only cells whose occupant check matches this item, so other items'
        // cells stay as they are.
        exitFromMap(_idx);
        _fsm.setState(STATE.INIT);
        _fsm.execute();
    }

    /// <summary>
    /// 落下要求処理。
    /// </summary>
    /// <param name="shakeTime">震える時間</param>
    public void requestFall( float shakeTime )
    {
        // A request shorter than the remaining shake time is ignored, so the longest pending shake
        // wins. With 0.5 left, requestFall(0.3) is dropped and requestFall(0.8) restarts the timer
        // at 0.8.
        if(_shakeTime > shakeTime) {
            return;
        }
        _fallRequestFlg = true;
        _shakeTime = shakeTime;
        _shakeMaxTime = shakeTime;
    }

    public void setIndex( IntVector3 index )
    {
        // Moves the item to the world position of a cell centre through setPosition, which also
        // re-registers it in the map.
        setPosition(MapUtility.indexToPos(index));
    }
    /// <summary>位置からマップ情報を除去</summary>
    public void removeFromMap()
    {
        // Clears each of the HEIGHT cells upward from _idx that still holds this item, then
        // invalidates _idx.
        for( int i = 0; i < HEIGHT; ++i ) {
            Map.MapElement mapElem = getMapElement(_idx + IntVector3.AXIS_Y * i);
            if( mapElem == null || !mapElem.isExist(this) ) {
                continue;
            }
            mapElem.removeItem();
        }
        _idx = MapDef.INVALID_INDEX;
    }

    public void onHitFire(IntVector3 dir)
    {
        // Fire affects only an idle item, so hidden, shaking, falling, flying and lifted items
        // ignore it.
        if (!_fsm.isState(STATE.IDLE)) {
            return;
        }
        // 壊れない
        if (!_settings.breakable) {
            // Unbreakable items return here before the table's onHitFire value is read.
            return;
        }

        switch (_settings.onHitFire) {
        case Settings.ON_HIT_FIRE.NONE:
            break;
        case Settings.ON_HIT_FIRE.REMOVE:
            remove();
            break;
        case Settings.ON_HIT_FIRE.BOUNCE:
            // BOUNCE sends the item off in the fire's direction. If initBounce fails, the state
            // stays as it is unless initBounce itself removed the item.
            if (initBounce(_idx, dir, true, true)) {
                _fsm.setState(FlyState.STATE.FLY);
            }
            break;
        // INVALID and any unlisted value remove the item.
        default:
            remove();
            break;
        }
    }

    /// <summary>
    /// A bomb landing from above destroys a breakable item. A null or phantom bomb, or an
    /// unbreakable item, leaves the item in place.
    /// </summary>
    public void onBombFallFromTop(Bomb bomb)
    {
        // 幻の存在ならば無視
        if (bomb == null || bomb.isPhantom) {
            return;
        }
        // 壊れない場合は共存する
        if (!_settings.breakable) {
            return;
        }
        // 破壊される
        remove();
    }

    public void onBlockFallFromTop()
    {
        // No state check here: the table decides whether a block landing on the item does nothing,
        // removes it, or bounces it.
        switch (_settings.onFallBlockFromTop) {
        case Settings.ON_FALL_BLOCK_FROM_TOP.NONE:
            break;
        case Settings.ON_FALL_BLOCK_FROM_TOP.REMOVE:
            remove();
            break;
        // BOUNCE falls back to removal when no block-free cell is found above or the bounce cannot
        // start.
        case Settings.ON_FALL_BLOCK_FROM_TOP.BOUNCE:
            // 上から降ってきたブロックに対するバウンドは、既存ブロックの上空でバウンドする
            if (initBounceWithBlockTop(_idx, _dir, true)) {
                _fsm.setState(FlyState.STATE.FLY);
            } else {
                remove();
            }
            break;
        // INVALID, which remove leaves in _settings, also removes the item.
        default:
            remove();
            break;
        }
    }


    /// <summary>
    /// Returns the same value as the pos property.
    /// </summary>
    public Vector3 getPos()
    {
        if (_go == null) {
            return Vector3.zero;
        }
        return _go.transform.position;
    }

    /// <summary>
    /// When calcIndexEnable is true, the grid index follows the new world position.
    /// </summary>
    public void setPos(Vector3 pos, bool calcIndexEnable)
    {
        if (_go == null) {
            return;
        }
        _go.transform.position = pos;
        IntVector3 prevIdx = _idx;
        if (calcIndexEnable) {
            _idx = MapUtility.posToIndex(pos);
        }

        // 待機状態のときだけマップに反映する
        if (!_fsm.isState(STATE.IDLE)) {
            return;
        }
        // MapElementに入れ直す
        exitFromMap(prevIdx);
        entryToMap(_idx);
    }

    #region FSM
    /// <summary>
    /// A falling item leaves the map so it does not occupy cells while moving; execPostFall
    /// registers it again on landing.
    /// </summary>
    public void entryFall( FsmSystem fsm )
    {
        exitFromMap(_idx);
    }
    public void exitFall(FsmSystem fsm)
    {
    }

    /// <summary>
    /// A destination is free when it exists and has no block, enemy or bomb, and any item in it is
    /// this one. A cell holding only this item gives true; one holding another item gives false.
    /// </summary>
    public bool isFallable( IntVector3 dstIdx, Map.MapElement dstElem)
    {
        if (dstElem == null) {
            return false;
        }

        bool isExistBlock = dstElem.isExistBlock;
        bool isExistOwn = dstElem.isExist(this);

        return
            !isExistBlock
            && !dstElem.isExistEnemies
            && !dstElem.isExistBomb(false)
            && (!dstElem.isExistItem ? true : isExistOwn);
    }

    /// <summary>
    /// A failed fall drops the request and returns to IDLE, where executeIdle examines the
    /// surroundings again.
    /// </summary>
    public void onFailedFall()
    {
        _fallRequestFlg = false;
        _fsm.setState(STATE.IDLE);
        return;
    }
    #endregion



    /// <summary>
    /// Shifts only the world position; _idx and the map cells are not updated.
    /// </summary>
    public void moveDiff(Vector3 diff)
    {
        if (_go == null) {
            return;
        }

        _go.transform.position += diff;
    }

    public void setIndexDirect(IntVector3 idx)
    {
        // Sets the index without touching the map or the object's position.
        _idx = idx;
    }

    public void setDir(IntVector3 dir)
    {
        _dir = dir;
    }
    /// <summary>バウンドしているときに中央に来たことを通知</summary>
    public AbstractFlyState.ACTION onCenter(IntVector3 idx, AbstractFlyState.MOVE_DIR moveDir)
    {
        // Looks at the cell at _idx, not at the idx argument.
        Map.MapElement mapElem = _map.getMapElement(_idx);
        if(mapElem != null) {
            // Another item, a bomb or an explosion in the cell starts another bounce in the
            // direction from getBounceContinuously, and RE_FLY reports it. Otherwise, or if the
            // bounce cannot start, CONTINUE lets the flight go on.
            bool isExistItem = mapElem.isExistItem && !mapElem.isExist(this);
            bool isExistBomb = mapElem.isExistBomb(false);
            bool isExplosion = mapElem.isExplosion;
            // 何者かいるならば、そのまま止まることはできない
            if(isExistItem || isExistBomb || isExplosion) {
                if (initBounce(_idx, getBounceContinuously(_dir), true, true)) {
                    return AbstractFlyState.ACTION.RE_FLY;
                }
            }
        }

        return AbstractFlyState.ACTION.CONTINUE;
    }

    #region FSM
    /// <summary>
    /// Like entryFall, the item leaves the map before it starts to fly.
    /// </summary>
    public void entryFly(FsmSystem fsm)
    {
        // 入る前に解除する
        exitFromMap(_idx);
    }
    public void exitFly(FsmSystem fsm)
    {
    }

    // AbstractFlyState.IFlyableのインタフェース実装
    /// <summary><see cref="AbstractFlyState.IFlyable.isExistMine"/></summary>
    public bool isExistMine(IntVector3 idx, Map.MapElement elem)
    {
        // A null element never counts as holding this item.
        if (elem == null) {
            return false;
        }
        return elem.isExist(this);
    }

    public bool canRideable(Map.MapElement elem)
    {
        // Every element counts as rideable for an item.
        return true;
    }

    public float getFlyingMoveSpeed()
    {
        // Items use the bomb definitions' speeds for both flying and bouncing.
        return SingletonBase<DefineManager>.getInstance().bombDef.flyingMoveSpeed;
    }
    public float getBounceMoveSpeed()
    {
        return SingletonBase<DefineManager>.getInstance().bombDef.bounceMoveSpeed;
    }

    /// <summary>飛行中に、そのマスに侵入できるかどうか</summary>
    public bool isEnableToIdx(IntVector3 toIdx) {

        // Every target cell is accepted for flight and for bounces.
        return true;
    }
    /// <summary>バウンド時に、そのマスに侵入できるかどうか</summary>
    public bool isEnableToBounceIdx(IntVector3 toIdx)
    {
        return true;
    }

    public void onFailedFly()
    {
        // A failed flight is handled like a failed fall: the request is cleared and the item
        // returns to IDLE.
        onFailedFall();
    }
    #endregion


    /// <summary>アイテムを投げる、持ち上げられている状態のときだけ有効</summary>
    public bool throwItem(IntVector3 vec, int distance)
    {
        // 投げられない
        if(distance <= 0 || !isVisible) {
            // A throw needs a positive distance, a visible item and the LIFT state; otherwise
            // nothing changes and false is returned.
            return false;
        }
        // 持ち上げている状態でない場合
        if(!_fsm.isState(STATE.LIFT)) {
            return false;
        }

        // vecZ is perpendicular to both the throw direction and the downward axis. With the usual
        // cross product, vec (1,0,0) gives vecZ (0,0,-1), so the candidates are (1,0,0), (0,0,1),
        // (0,0,-1) and (-1,0,0).
        IntVector3 vecZ = IntVector3.cross(vec, -IntVector3.AXIS_Y);

        _tmpVecs[0] = vec;
        _tmpVecs[1] = -vecZ;
        _tmpVecs[2] = vecZ;
        _tmpVecs[3] =-vec;

        Vector3 startPosition = MapUtility.indexToPos(_idx);
        //---
        // 投げた方向、左右、逆方向の順に試す
        //---
        for (int i = 0; i < _tmpVecs.Length; ++i) {
            IntVector3 thrwVec = _tmpVecs[i];
            // The first direction whose fly-up can start wins. _dir is set to it and FLY starts
            // and runs once at once.
            if (!_flyState.initFlyUp(startPosition, _idx, thrwVec, distance, true)) {
                continue;
            }
            _dir = thrwVec;
            
            _fsm.setState(FlyState.STATE.FLY);
            _fsm.execute();
            return true;
        }

        // If all four directions fail, the item is removed and the throw reports false.
        remove();
        return false;
    }

    /// <summary>
    /// バウンドを開始する。
    /// </summary>
    /// <param name="vec">進行方向ベクトル</param>
    /// <param name="addToOverlappingPlayerEnable">重なってる座標にプレイヤーが居た場合、引き寄せるかどうか</param>
    /// <returns>開始できたかどうか</returns>
    public bool startBounce(IntVector3 vec, bool addToOverlappingPlayerEnable)
    {
        // Bounces from the current index; on success FLY is entered and run once at once.
        if (!initBounce(_idx, vec, true, addToOverlappingPlayerEnable)) {
            return false;
        }

        _fsm.setState(FlyState.STATE.FLY);
        _fsm.execute();
        return true;
    }
    /// <summary>バウンドを開始する、床のバウンドの優先度を加味して開始する</summary>
    public bool startBounce()
    {
        // A block below may dictate a bounce direction; MapDef.DIR.MAX means it does not, and the
        // current _dir is used.
        MapDef.DIR priorityDir = getFloorBouncePriorityDir(_idx);
        IntVector3 direction = _dir;
        if(priorityDir != MapDef.DIR.MAX) {
            direction = MapDef.getVector(priorityDir);
        }

        return startBounce(direction, true);
    }

    /// 指定方向に進める
    public bool requestPush(IntVector3 direction)
    {
        // isHit returns true when the push is blocked; otherwise moveToIdx holds the target cell.
        IntVector3 moveToIdx;
        if (isHit(direction, out moveToIdx)) {
            return false;
        }
        // The map registration moves to the new cell pair before the object moves. setPos is told
        // not to recompute the index because _idx is already set.
        exitFromMap(_idx);
        _idx = moveToIdx;
        entryToMap(_idx);

        Vector3 nextPos = MapUtility.indexToPos(_idx);
        setPos(nextPos, false);

        // If the cell below the new spot is free for falling and the push was not upward, a fall
        // is requested. It uses the configured shake time, or 0 without battle definitions, and
        // executeIdle picks it up.
        IntVector3 downIdx = _idx - IntVector3.AXIS_Y;
        Map.MapElement downElem = _map.getMapElement(downIdx);
        if (downElem != null) {

            // 落下可能かどうか
            if (isFallable(downIdx, downElem) && direction.y <= 0) {
                // 位置が変わっているので落ちる
                BattleDefData battleDef = SingletonBase<DefineManager>.getInstance().battleDef;
                // 落下要求
                if (battleDef == null) {
                    requestFall(0);
                } else {
                    requestFall(battleDef.shakeTime);
                }
            }
        }

        return true;
    }
    /// <summary>指定方向に押せるかどうか</summary>
    public bool isPushable(IntVector3 direction)
    {
        IntVector3 moveToIdx;
        // Runs the same check as requestPush without moving anything.
        return !isHit(direction, out moveToIdx);
    }

    private static Settings getSettings(ItemTypedef.TYPE itemType)
    {
        // The type's integer value is the table index; any value outside the table's range yields
        // Settings.INVALID.
        int index = (int)itemType;
        var settings = SETTINGS;
        if (!settings.isValidIndex(index)) {
            return Settings.INVALID;
        }
        return settings[index];
    }

    /// <summary>マップに配置する</summary>
    private void entryToMap(IntVector3 idx)
    {
        if (_map == null) {
            return;
        }
        // Covers idx and the cell above. Missing cells are skipped, and so are cells already
        // holding a different item, so that item is not overwritten.
        for (int i = 0; i < HEIGHT; ++i,++idx.y) {
            Map.MapElement mapElem = _map.getMapElement(idx);
            if (mapElem == null || (mapElem.isExistItem && !mapElem.isExist(this))) {
                continue;
            }
            mapElem.put(this);
        }
    }

    private void exitFromMap(IntVector3 idx)
    {
        if (_map == null) {
            return;
        }
        // Clears only cells whose occupant is this item.
        for (int i = 0; i < HEIGHT; ++i, ++idx.y) {
            Map.MapElement mapElem = _map.getMapElement(idx);
            if (mapElem == null || !mapElem.isExist(this)) {
                continue;
            }
            mapElem.removeItem();
        }
    }

    #region 状態遷移に渡す関数
    private void entryInit(FsmSystem fsm)
    {
        // INIT does the same on entry as HIDE: it only deactivates the object.
        entryHide(fsm);
    }

    private void entryHide(FsmSystem fsm)
    {
        setGoActive(false);
    }

    private void entryIdle(FsmSystem fsm)
    {
        // Entering IDLE clears the bounce counter, so only bounces made without coming to rest
        // count toward the limit.
        _bounceCnt = 0;
    }

    private FsmSystem.ACTION executeIdle(FsmSystem fsm)
    {
        // A pending fall request comes first: the item shakes before it falls.
        if (_fallRequestFlg) {
            fsm.setState(STATE.SHAKE);
            return FsmSystem.ACTION.CONTINUE;
        }
        // Checks both cells the item occupies, bottom first; a missing cell removes the item.
        for (int i = 0; i < HEIGHT; ++i) {
            Map.MapElement mapElem = _map.getMapElement(
                 _idx.x,
                 _idx.y + i,
                 _idx.z);
            // mapElemがおかしい場合、remove
            if (mapElem == null) {
                remove();
                return FsmSystem.ACTION.END;
            }
            // マスにブロックがいる場合
            if (mapElem.isExistBlock) {
                // 壊れるならば消え、壊れないならばブロックの上でバウンドする
                if (_settings.breakable) {
                    // A breakable item inside a block is removed, and an unbreakable one bounces
                    // out above the block. Once either happens, the idle check ends.
                    tryRemove();
                    return FsmSystem.ACTION.END;
                } else if (initBounceWithBlockTop(_idx, _dir, true)) {
                    fsm.setState(FlyState.STATE.FLY);
                    return FsmSystem.ACTION.END;
                }
            } else {
                // A pressed cell or a bomb in the item's cell makes tryRemove destroy a breakable
                // item; an unbreakable one stays, and the check ends either way.
                if (mapElem.isPressed || mapElem.isExistBomb(false)) {
                    tryRemove();
                    return FsmSystem.ACTION.END;
                }
                // アイテム同士が重なっていたらバウンドさせる
                if (mapElem.isExistItem && !mapElem.isExist(this) && initBounce(_idx, _dir, true, true)) {
                    fsm.setState(FlyState.STATE.FLY);
                    return FsmSystem.ACTION.END;
                }
            }
        }

        // The cell below then decides: a block that cannot be ridden, a bomb, or another item
        // makes the item bounce; an empty space starts a fall.
        var mapElemUnder =
            _map.getMapElement(_idx - IntVector3.AXIS_Y);
        if( mapElemUnder != null ) {
            // 下に乗れないブロックや爆弾がある場合はバウンドさせる
            bool isBounce = mapElemUnder.isExistBlock && !mapElemUnder.block.objRidable;
            isBounce = isBounce || mapElemUnder.isExistBomb(false);
            // アイテム同士が重なっていたらバウンドさせる
            isBounce = isBounce || (mapElemUnder.isExistItem && !mapElemUnder.isExist(this));

            // バウンドさせれるのであればここでバウンドさせて終了する
            if (isBounce) {
                IntVector3 vec = _dir;
                // バウンドさせる優先度があるなら、そちらの方向を使う
                MapDef.DIR floorBouncePriorityDir = this.getFloorBouncePriorityDir(_idx);
                // The block below may dictate a bounce direction; when it does, that direction
                // replaces _dir.
                if (floorBouncePriorityDir != MapDef.DIR.MAX) {
                    vec = MapDef.getVector(floorBouncePriorityDir);
                }

                if (initBounce(_idx, vec, true, true)) {
                    // バウンドの挙動を挟む
                    _fsm.setState(FlyState.STATE.FLY);
                    return FsmSystem.ACTION.CONTINUE;
                }
            }

            // 下にブロックがなければ、落下の挙動を挟む
            if (!mapElemUnder.isExistBlock) {
                // With no block below nothing holds the item up, so it enters FALL directly,
                // without shaking.
                _fsm.setState(FallState.STATE.FALL);
                return FsmSystem.ACTION.CONTINUE;
            }
        }
        // 落下せずに終了
        return FsmSystem.ACTION.END;
    }

    private FsmSystem.ACTION executeShake(FsmSystem fsm)
    {
        // The timer counts down by the frame's delta time, and progress runs from 0 toward 1 as
        // (max − remaining) / max. With max 1.0 and 0.25 left, getAmplitude receives 0.75 and its
        // result offsets X from the cell centre.
        _shakeTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if( _shake != null ) {
            Vector3 pos = MapUtility.indexToPos(_idx);
            pos.x += _shake.getAmplitude((_shakeMaxTime - _shakeTime) / _shakeMaxTime);
            _go.transform.position = pos;
        }

        // Once the timer drops below zero the item falls; exitShake then puts the object back at
        // the cell centre.
        if( _shakeTime < 0.0f) {
            fsm.setState(FallState.STATE.FALL);
            return FsmSystem.ACTION.CONTINUE;
        }

        return FsmSystem.ACTION.END;
    }
    private void exitShake(FsmSystem fsm)
    {
        // Leaving SHAKE resets the object to the cell centre, undoing the last X offset.
        _go.transform.position = MapUtility.indexToPos(_idx);
    }
    FsmSystem.ACTION execPostFall(FsmSystem fsm)
    {
        // After a fall, the cell below decides whether the item settles, bounces or is removed.
        var mapElemUnder =
            _map.getMapElement(_idx - IntVector3.AXIS_Y);
        // 下にブロックが存在してる場合バウンド
        if( mapElemUnder != null ) {
            if (mapElemUnder.isExistBlock) {
                Block block = mapElemUnder.block;
                // A pit-type block removes the item. After removal the method ends.
                if (block.isHell) {
                    remove();
                    return FsmSystem.ACTION.END;
                } else if (!block.objRidable) {
                    IntVector3 vec = _dir;
                    // バウンドさせる優先度があるなら、そちらの方向を使う
                    MapDef.DIR floorBouncePriorityDir = this.getFloorBouncePriorityDir(_idx);
                    if (floorBouncePriorityDir != MapDef.DIR.MAX) {
                        vec = MapDef.getVector(floorBouncePriorityDir);
                    } else {
                        vec = getBounceContinuously(vec);
                    }
                    if (!initBounce(_idx, vec, true, true)) {
                        // バウンドできなかったので現状維持
                        return FsmSystem.ACTION.END;
                    }

                    fsm.setState(FlyState.STATE.FLY);
                    return FsmSystem.ACTION.CONTINUE;
                }
            }
            // Only an item other than this one counts as occupying the cell below.
            bool isExistItem = mapElemUnder.isExistItem && !mapElemUnder.isExist(this);
            bool isExistBomb = mapElemUnder.isExistBomb(false);
            bool isExplosion = mapElemUnder.isExplosion;
            // 下に何者かいるならば、その上に留まることはできない
            if (mapElemUnder.isExistEnemies || isExistItem || isExistBomb || isExplosion) {
                if (!initBounce(_idx, getBounceContinuously(_dir), true, true)) {
                    // バウンドできなかったので現状維持
                    return FsmSystem.ACTION.END;
                }

                // バウンドの挙動を挟む
                fsm.setState(FlyState.STATE.FLY);
                return FsmSystem.ACTION.CONTINUE;
            }
        }


        // そのまま上に乗る
        _fallRequestFlg = false;
        // Landing clears the fall request and registers the item at its new _idx. IDLE then
        // examines the surroundings again.
        entryToMap(_idx);
        fsm.setState(STATE.IDLE);
        return FsmSystem.ACTION.CONTINUE;
    }

    private FsmSystem.ACTION execPostFly(FsmSystem fsm)
    {
        // After a flight, a missing cell removes the item.
        Map.MapElement mapElem = _map.getMapElement(_idx);
        // mapElemがおかしい場合remove
        if (mapElem == null) {
            remove();
            return FsmSystem.ACTION.END;
        }
        // アイテム同士が重なっていたらバウンドさせる
        bool isExistItem = mapElem.isExistItem && !mapElem.isExist(this);
        if (isExistItem) {
            if (!initBounce(_idx, getBounceContinuously(_dir), true, true)) {
                // If the bounce fails, tryRemove removes only a breakable item; an unbreakable one
                // keeps its current state.
                tryRemove();
            } else {
                fsm.setState(FlyState.STATE.FLY);
            }
            return FsmSystem.ACTION.END;
        }

        // その他は、落下させる
        fsm.setState(FallState.STATE.FALL);
        // Anything else hands over to FALL, whose landing logic in execPostFall settles the item.
        return FsmSystem.ACTION.CONTINUE;

    }
    #endregion


    protected void setPosition(Vector3 nextPosition)
    {
        // The map is updated only when the new position falls in a different cell. The item leaves
        // its old cells, any item found in the two new cells is removed, and this item takes their
        // place; the object moves in either case.
        IntVector3 nextIndex = MapUtility.posToIndex(nextPosition);
        if (_idx != nextIndex) {
            // 元の位置から除去して
            removeFromMap();
            for (int i = 0; i < HEIGHT; ++i) {

                Map.MapElement mapElem = getMapElement(nextIndex + IntVector3.AXIS_Y * i);
                if (mapElem == null) {
                    continue;
                }
                // 新しい位置に置かれているアイテムは消しておく
                // このゲームは新しい方を残す
                if (mapElem.isExistItem) {
                    mapElem.item.remove();
                }
                mapElem.put(this);
            }
            // removeFromMap left _idx invalid, so the new index is stored after registration.
            _idx = nextIndex;
        }
        _go.transform.position = nextPosition;
    }

    protected Map.MapElement getMapElement(IntVector3 idx)
    {
        // Both overloads return null until init supplies a map.
        if (_map == null) {
            return null;
        }
        return _map.getMapElement(idx.x, idx.y, idx.z);
    }
    protected Map.MapElement getMapElement(int xIndex, int yIndex, int zIndex)
    {
        if (_map == null) {
            return null;
        }
        return _map.getMapElement(xIndex, yIndex, zIndex);
    }

    private void setModelLayerRecursively(GameObject self, int layer)
    {
        // Assigns the layer to the object and, depth-first, to every descendant.
        self.layer = layer;
        foreach (Transform n in self.transform) {
            setModelLayerRecursively(n.gameObject, layer);
        }
    }

    /// <summary>乗った床が持っている反射で優先される方向を取得</summary>
    private MapDef.DIR getFloorBouncePriorityDir( IntVector3 idx)
    {
        // Looks only at the cell directly below idx. No map, no cell, or no block there returns
        // MapDef.DIR.MAX, meaning there is no priority.
        if (_map == null) {
            return MapDef.DIR.MAX;
        }
        Map.MapElement elem = _map.getMapElement(idx.x, idx.y - 1, idx.z);
        if (elem == null || !elem.isExistBlock) {
            return MapDef.DIR.MAX;
        }
        return elem.block.getObjBouncePriorityDir();
    }

    /// <summary>アニメーションの再生速度を変える</summary>
    private void setAnimSpeed(float speed)
    {
        // Does nothing while no model is attached.
        if(_model == null) {
            return;
        }
        _model.setAnimSpeed(speed);
    }
    /// <summary>ゲームオブジェクトのアクティブフラグを設定</summary>
    void setGoActive(bool isActive)
    {
        // Only a real change reaches the controller, so repeated calls with the same flag send no
        // extra activation or deactivation notices.
        if (_go == null || _go.activeSelf == isActive) {
            return;
        }
        _go.SetActive(isActive);
        if (_itemCtrl != null) {
            if (isActive) {
                _itemCtrl.onActivateItem();
            } else {
                _itemCtrl.onDeactivateItem();
            }
        }
    }

    private bool initBounceWithBlockTop(IntVector3 idx, IntVector3 dir, bool canWarpable)
    {
        if (_map == null) {
            return false;
        }
        // Scans upward from idx to the top of the map for the first existing cell without a block
        // and bounces from there. With blocks at y=2 and 3 and idx.y=2, the bounce starts at y=4;
        // a failed bounce there ends the search with false.
        int mapH = _map.mapLengthY;
        for (IntVector3 targetIdx = idx; targetIdx.y < mapH; ++targetIdx.y) {
            // ブロックのない高さを探す
            Map.MapElement element = _map.getMapElement(targetIdx);
            if(element == null || element.isExistBlock) {
                continue;
            }
            if (!initBounce(targetIdx, dir, canWarpable, true)) {
                return false;
            }

            // The original cells are released only after the bounce has started.
            exitFromMap(idx);

            return true;
        }
        return false;
    }


    /// <summary>
    /// These bit positions are passed unchanged to _flyState.initBounce on every bounce.
    /// </summary>
    private static readonly Bit32 BOUNCE_CHECK_TARGETS = new Bit32(new int[] {
        0,
        2,
        3,
        5
    });
    /// <summary>
    /// バウンドを開始する。
    /// </summary>
    /// <param name="idx">バウンド開始位置インデックス</param>
    /// <param name="dir">進行方向ベクトル</param>
    /// <param name="canWarpable">ワープマスに行けるかどうか</param>
    /// <param name="addToOverlappingPlayerEnable">重なってる座標にプレイヤーが居た場合、引き寄せるかどうか</param>
    /// <returns>開始できたかどうか</returns>
    private bool initBounce(IntVector3 idx, IntVector3 dir, bool canWarpable, bool addToOverlappingPlayerEnable)
    {
        // The limit check comes first. Once more than permitBounceCount bounces have started since
        // the last IDLE, the type's exceedPermitBounceCount decides; with a limit of 3, the fifth
        // call, made with the counter at 4, triggers it.
        DefineManager def = SingletonBase<DefineManager>.getInstance();
        // 回数を調べて制限を超えていたら決められた挙動を実行する
        if (_bounceCnt > def.battleDef.permitBounceCount) {
            switch (_settings.exceedPermitBounceCount) {
            case Settings.EXCEED_PERMIT_BOUNCE_COUNT.REMOVE:
                remove();
                return false;
            // Player slots 0 to 7 are tried in order. The first live player whose addItem accepts
            // gets the item, and it is removed; if nobody accepts, the bounce goes ahead normally.
            case Settings.EXCEED_PERMIT_BOUNCE_COUNT.PLAYER_GETS_COMPULSORY:
                // 生存しているプレイヤーが自動で受け取る
                bool isGet = false;
                if (_player != null) {
                    for (int i = 0; i < 8; ++i) {
                        Player player = _player.getPlayer(i);
                        if (player == null || player.isDead) {
                            continue;
                        }
                        // プレイヤーが受け取った
                        if (!player.addItem(_itemType, _isPositive, Player.StatusEffectOption.INVALID)) {
                            continue;
                        }
                        isGet = true;
                        break;
                    }
                }
                if (isGet) {
                    remove();
                    return false;
                }
                break;
            // The direction turns one step left and the counter restarts, so the item keeps
            // bouncing in a new direction.
            case Settings.EXCEED_PERMIT_BOUNCE_COUNT.TURN_AROUND_AND_CONTINUE:
                var dr = MapDef.getDir(dir);
                // 左回転方向に回す
                dir = MapDef.getVector(MapDef.rotateLeft(dr, 1));
                _bounceCnt = 0;
                break;
            // INVALID and any unlisted value remove the item and refuse the bounce.
            default:
                remove();
                return false;
            }
        }

        // 上方向に遡れるか？
        IntVector3 climbDir = idx;
        // The start cell climbs upward past cells holding a bomb or another item, so the bounce
        // starts above the stack. A bomb at idx and another item one cell up give climbDir.y =
        // idx.y + 2.
        Map.MapElement climbMapElem = _map.getMapElement(climbDir);
        // 爆弾や他のアイテムがある間は上に遡る
        while (climbMapElem != null && (climbMapElem.isExistBomb(false) || (climbMapElem.isExistItem && !climbMapElem.isExist(this)))) {
            climbDir.y += 1;
            climbMapElem = _map.getMapElement(climbDir);
        }
        int climbHeightCnt = climbDir.y - idx.y;
        // After climbing, a block in the reached cell or in the one above it prevents the bounce;
        // with no climb this check is skipped.
        if (climbHeightCnt > 0) {
            // 遡った先にブロックがあればバウンドできない
            if (MapDef.isExistsObj(_map.getMapElement(climbDir), MapDef.BIT_BLOCK_ONLY) ||
                MapDef.isExistsObj(_map.getMapElement(climbDir + IntVector3.AXIS_Y), MapDef.BIT_BLOCK_ONLY)) {
                return false;
            }
        }

        // 重なっている座標のプレイヤーに取得を要求する
        if( addToOverlappingPlayerEnable && _itemCtrl != null ) {
            // Each player slot 0 to 7 present in the start cell is asked, through the controller,
            // to take the item.
            Map.MapElement mapElem = _map.getMapElement(idx);
            if ( mapElem != null && mapElem.isExistPlayer ) {
                for (int i = 0; i < 8; ++i) {
                    if (!mapElem.isExist(i)) {
                        continue;
                    }
                    _itemCtrl.addItemToPlayerRequest(this, i);
                }
            }
        }
        // 外して
        exitFromMap(idx);
        // 飛ぶ
        if (!_flyState.initBounce(climbDir, dir, canWarpable, BOUNCE_CHECK_TARGETS)) {
            // The item has already left its cells at idx at this point, whether or not the fly
            // state accepts; only an accepted bounce increments the counter.
            return false;
        }
        ++_bounceCnt;

        return true;
    }
    /// <summary>押された方向に移動できないかどうかを調べる</summary>
    private bool isHit(IntVector3 direction, out IntVector3 moveToIdx)
    {
        // アイテムに高さはないので、1で調整
        int itemHeight = 1;

        // The neighbour cell in the push direction and the cell above it must be free of blocks,
        // enemies and bombs. The cell below must hold a block that admits objects from
        // directionDir, and the neighbour then becomes moveToIdx.
        IntVector3 checkIndex = _idx + direction;
        moveToIdx = IntVector3.ZERO;
        MapDef.DIR directionDir = MapDef.getDir(direction);

        bool hit = false;

        // 移動可能か全ての高さに対して当たり判定
        for (int i = 0; i < itemHeight; ++i, ++checkIndex.y) {
            Map.MapElement checkMapElem = _map.getMapElement(checkIndex);

            // 新しく当たり判定しようとしているインデックスにブロックが配置されている場合は動かない
            if (checkMapElem == null || checkMapElem.isExistBlock || checkMapElem.isExistEnemies || checkMapElem.isExistBomb(false)) {
                continue;
            }
            // アイテムは頭二つ分あるので、次の要素も不在待ち
            checkMapElem = _map.getMapElement(checkIndex.x, checkIndex.y + 1, checkIndex.z);
            if (checkMapElem == null || checkMapElem.isExistBlock || checkMapElem.isExistEnemies || checkMapElem.isExistBomb(false)) {
                continue;
            }
            // 新しく当たり判定しようとしているインデックスの1つ下を調べる
            Map.MapElement checkMapElemUnder = _map.getMapElement(checkIndex.x, checkIndex.y - 1, checkIndex.z);
            if(checkMapElemUnder == null) {
                continue;
            }
            // An open gap below sets hit. canFall then confirms that further down there is a
            // ridable block or a pit before the neighbour is used.
            if(!checkMapElemUnder.isExistBlock) {

                // 落ちることが出来るのであれば、落とす
                hit = true;
                continue;
            }
            if (!checkMapElemUnder.block.enableEntryObj(directionDir)) {
                continue;
            }
            // matching index.
            moveToIdx = checkIndex;
        }
        if (hit && canFall(_idx + direction)) {
            moveToIdx = _idx + direction;
        }
        // moveToIdx still at ZERO means no target was found, and the push counts as blocked.
        if (moveToIdx == IntVector3.ZERO) {
            return true;
        }
        return false;
    }

    private bool canFall(IntVector3 lowerIndex)
    {
        // Walks downward from the given cell one cell at a time. A ridable block or a pit allows
        // the fall; another block or a missing cell forbids it. Two empty cells above a ridable
        // block return true on the third step.
        Map.MapElement lowerMapElement = _map.getMapElement(lowerIndex);
        // フィールドが無い可能性
        if(lowerMapElement == null) {
            return false;
        }
        if (lowerMapElement.isExistBlock) {
            Block block = lowerMapElement.block;
            // ブロックが乗るならいける
            if (block.objRidable) {
                return true;
            }
            // 穴に落ちるならいける
            if (block.isHell) {
                return true;
            }
            return false;
        }
        // ブロック以外なら先に進む
        return canFall(lowerIndex - IntVector3.AXIS_Y);
    }

    private void playSe(string label)
    {
        // Sound plays only when a controller exists and permits it; -1 is passed to
        // SoundManager.play as it is.
        if (_itemCtrl == null || !_itemCtrl.isPermitPlaySe()) {
            return;
        }
        SingletonBaseWithGameObject<SoundManager>.getInstance().play(label, -1);
    }

    private IntVector3 getBounceContinuously(IntVector3 vec)
    {
        // CONTINUATION and unlisted values keep vec. RANDOMLY_CHANGE_DIRECTION picks an entry of
        // MapDef.DIRS at random, which may be the same direction.
        switch (_settings.boundContinuously) {
        case Settings.BOUND_CONTINUOUSLY.CONTINUATION:
            return vec;
        case Settings.BOUND_CONTINUOUSLY.RANDOMLY_CHANGE_DIRECTION:
            // 前後左右のいずれかにランダムで行くようにする
            var rand = SingletonBase<RandomManager>.getInstance();
            return MapDef.getVector(MapDef.DIRS[rand.range(0, MapDef.DIRS.Length)]);
        default:
            return vec;
        }
    }

    /// <summary>
    /// Static scratch buffer shared by every item for the four throw candidates; throwItem
    /// overwrites it at the start of each throw.
    /// </summary>
    private static IntVector3[] _tmpVecs = new IntVector3[4];
}
