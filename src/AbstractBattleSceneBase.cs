/*
 * Drives a Unity battle scene through a state machine that loads everything a match needs, then
 * tears it down again when the scene is left. Awake registers the states, and mainUpdate runs the
 * machine once per frame. fsm.next() walks the states in their listed order: wait for
 * ContentManager and borrow its bomb, fire and item controllers; load the common packs, map data,
 * environment scene, top-knot packs and sound packs; load statues and map resource data; load
 * block packs; wait for sound; then LOAD_END. moveScene starts the exit path: fade, unload the
 * environment scene, return the borrowed objects and send the move message. Resource handles are
 * filled during loading, read by derived classes through protected properties, and released in
 * mainDestroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public abstract class AbstractBattleSceneBase : SceneBase {
	//--------------------------------------------------
	// 定数(private)
	//--------------------------------------------------
	private const string SOUND_COMMON_SE = "sound/snd_se_btl_cmn_pack";

	/// <summary>
	/// createUIInfo appends this suffix to the cockpit icon name to look up the dead-state sprite.
	/// For example, an icon name "abc" looks up "abc" for the main icon and "abc_g" for the dead
	/// icon.
	/// </summary>
	private const string DEADH_ICON_POST_FIX = "_g";

	//--------------------------------------------------
	// メンバ変数(private)
	//--------------------------------------------------
	// 各アセットへのハンドリング情報
	private IHandle _shaderResHdl;
	/// <summary>
	/// The five common handles are requested in entryLoadCommon, polled every frame in
	/// execLoadCommon, and released through unloadRes in mainDestroy, which also sets each one back
	/// to null.
	/// </summary>
	private IHandle _comResHdl;	//!< 共通部のハンドル
	private IHandle _comBattleResHdl;	//!< 共通バトルのハンドル
	private IHandle _comDataResHdl;	//!< 共通データのハンドル
	private IHandle _comUIResHdl;	//!< 共通UIのハンドル
	/// <summary>
	/// Stays null until endLoadEnvScene finds the EnvScene component on the environment scene's
	/// root object. Its cameras become the scene's camera list.
	/// </summary>
	private EnvScene _mapEnvScene = null;	//!< マップ毎の環境シーンデータ
	/// <summary>
	/// Has one entry per block pack name in MapResourceData, in the same order. An entry stays null
	/// where the pack name is empty, and the whole array stays null if the map resource data or its
	/// pack list is missing.
	/// </summary>
	private IHandle[] _blockResHdls = null; //!< ステージブロックのハンドル（MapResourceDataから参照される）
	/// <summary>
	/// Indexed by character slot. An entry keeps a null topResHdl when the slot is not PLAYER or
	/// COM, when its character info is missing, or when its top-knot info names no pack.
	/// </summary>
	private CharaResHdl[] _charaResHdls; //!< キャラリソース

	// 参照データ
	private RuntimeMapData _mapData = null;
	/// <summary>
	/// Fetched from the common battle pack in entryLoadMapRes. It is then used both to pick statue
	/// packs and as an input to the block table state built in execPreCreate.
	/// </summary>
	private StatueDataTable _statueDataTable = null;

	// 制御データ
	CreateBattleBlockTableState _createBlockTableState = new CreateBattleBlockTableState();
	CreateBattleStageState _createStageState = new CreateBattleStageState();
	CreateBattleUnitState _createUnitState = new CreateBattleUnitState();

	// 減りオブジェクト
	private PressureDrops.AbstractDrop _pressure = null;

	// 自動生成物
	private IHandle[] _statueHdls = new IHandle[StatueDataTable.STATUE_RESOURCE_TYPE_TABLE.Length];

	// リソース
	ResourceInfo _mapDataInfo = ResourceInfo.create();
	/// <summary>
	/// _mapDataInfo is the pack holding RuntimeMapData, and _mapResDataInfo is the pack holding
	/// MapResourceData. The second pack's names come out of the loaded map data, so its load can
	/// only start once the first has finished.
	/// </summary>
	ResourceInfo _mapResDataInfo = ResourceInfo.create();

	/// <summary>
	/// Records the pack and file of the additively loaded environment scene. sceneHdl stays null
	/// until startLoadEnvScene runs, and execUnload and endUnloadEnvScene reset it.
	/// </summary>
	EnvSceneInfo _mapEnvInfo = EnvSceneInfo.create();

	//! 各種コントローラ
	// アイテム
	private ItemController.ItemInfoTable _itemInfos = new ItemController.ItemInfoTable();
	// 爆弾
	private BombController _bomb = null;
	// 火柱
	private FireController _fire = null;
	// アイテム
	private ItemController _item = null;

	/// <summary>
	/// These controllers are owned by the scene itself. They are destroyed in entryMoveScene and
	/// again in mainDestroy. The bomb, fire and item controllers above are borrowed from
	/// ContentManager and handed back instead.
	/// </summary>
	private Map _map = new Map();
	private BattleInputController _input = new BattleInputController();
	private BattleCameraController _camera = new BattleCameraController();
	private PlayerController _player = new PlayerController();
	private BlockController _block = new BlockController();
	private InstantController _instant = new InstantController();

	// キャラクタオブジェクトのルート
	[SerializeField]
	private GameObject _mapRoot = null;

	// キャラクタオブジェクトのルート
	[SerializeField]
	private GameObject _chaRoot = null;

	// ダミーのカメラ
	[SerializeField]
	private GameObject _dummyCamera = null;

	/// <summary>
	/// Filled in endLoadEnvScene with the environment scene's cameras. It becomes a zero-length
	/// array when there is no environment scene or it has no cameras, and it is null before that.
	/// </summary>
	private Camera[] _cameras = null;

	// ロード時に音声リソースを取得する為のパスリスト
	private string[] _loadRequestSounds = null;
	/// <summary>
	/// _loadRequestSounds lists the packs this scene asked SoundManager to load, and mainDestroy
	/// unloads them. _loadWaitSounds is what WAIT_LOAD_SOUND polls. After entryLoadCommon it has
	/// one extra trailing slot for the common SE pack.
	/// </summary>
	private string[] _loadWaitSounds = null;

	// 遷移状態参照
	private FsmSystem _fsm = new FsmSystem();

	// シーン遷移用
	private string _nextSceneName = string.Empty;

	// バトルBGMの名称
	private string _normalBgmName = string.Empty;
	/// <summary>
	/// Both names are set per map type in entryLoadCommon and replaced by reloadBgm. They stay
	/// empty if the map info lookup fails.
	/// </summary>
	private string _pinchBgmName = string.Empty;

	// プレイヤインデック
	private int[] _playerIndices = null;

	// 一時的なプレイヤーインデックス
	private int[] _tmpPlayerIndices = new int[8];

	// どのプレイヤーでポーズを可能にするか
	private int[] _enablePausePlayers = null;

	/// <summary>
	/// Set to true when toReset begins a reset transition, so derived code can tell a reset apart
	/// from a normal scene move.
	/// </summary>
	protected bool _runReset = false;

	protected bool fd = true;


	//--------------------------------------------------
	// 構造体
	//--------------------------------------------------
	protected struct CameraParams {
		/// <summary>
		/// setCameraSettings applies all three of these to the battle camera, in order: look-at
		/// targets, in-view targets, then camera parameters.
		/// </summary>
		public BattleCameraController.ITargets[] lookAtTargets;
		public BattleCameraController.ITargets[] inViewTargets;
		public BattleCameraDataTable.BattleCameraData cameraParamData;
	}

	//--------------------------------------------------
	// クラス
	//--------------------------------------------------
	/// <summary>
	/// マップ外周を返すカメラターゲット用
	/// </summary>
	protected class GetCameraTargetMapOutline : BattleCameraController.ITargets {
		/// <summary>
		/// Holds the four corner positions of the map, all taken at the revenge cart height index.
		/// </summary>
		private Vector3[] _poss = null;
		/// <summary>
		/// Builds the corners from the last index on each axis. For example, a mapSize of (15, 4,
		/// 13) gives endIndex (14, 3, 12), so the corners are x 0 or 14 and z 0 or 12, at y =
		/// revengeCartIndexY.
		/// </summary>
		public GetCameraTargetMapOutline(RuntimeMapData mapData) {
			IntVector3 endIndex = mapData.mapSize - IntVector3.ONE;
			_poss = new Vector3[]{
				MapUtility.indexToPos(new IntVector3(0, mapData.revengeCartIndexY, 0)),
				MapUtility.indexToPos(new IntVector3(0, mapData.revengeCartIndexY, endIndex.z)),
				MapUtility.indexToPos(new IntVector3(endIndex.x, mapData.revengeCartIndexY, 0)),
				MapUtility.indexToPos(new IntVector3(endIndex.x, mapData.revengeCartIndexY, endIndex.z)),
			};
		}

		/// <summary>
		/// Copies the corners into targets starting at startIndex and returns how many were
		/// written. For example, with a targets length of 6 and a startIndex of 4, only two corners
		/// fit, so it writes slots 4 and 5 and returns 2. An index already past the end returns 0
		/// and writes nothing.
		/// </summary>
		public int getCameraTargets(ref Vector3[] targets, int startIndex) {
			if (_poss == null) {	return 0;	}
			if (targets == null) {	return 0;	}
			if (targets.Length <= startIndex) {	return 0;	}
			for (int i = 0; i < _poss.Length; ++i) {
				int targetIndex = startIndex + i;
				if (targets.Length <= targetIndex) {
					return i;
				}
				targets[targetIndex] = _poss[i];
			}
			return _poss.Length;
		}
	}
	
	//! キャラリソース
	protected struct CharaResHdl {
        // キャラ固有の物はここに入れる、共通のものは direct 参照にすれば良いだけ
        public CharacterDataManager.TopKnotID topKnotId;
        // initialized at entryLoadCommon
		public IHandle topResHdl;
		
		/// <summary>
		/// Setting the top knot to INVALID_ID keeps reloadCharacters' FindIndex from matching this
		/// entry again once its handle has been reused or unloaded.
		/// </summary>
		public void reset() {
			this.topKnotId = CharacterDataManager.TopKnotID.INVALID_ID;
			this.topResHdl = null;
		}
	}

	//! ステートIDs
	protected struct BASE_STATE {
		/// <summary>
		/// The name for the load state in a derived class's own state machine. That state's
		/// entryLoad and execLoad hooks follow this class's loading.
		/// </summary>
		public const string LOAD = "load";
	}

	//! フェーズ2リソースのロード情報
	protected struct ResourceInfo {
		public string packName;			//!< リソースパス
		public string fileName;			//!< 参照ファイル名
		public IHandle resHdl;			//!< ハンドル

		/// <summary>
		/// Returns empty strings instead of the nulls a default struct would hold. isValid still
		/// treats both as missing.
		/// </summary>
		public static ResourceInfo create() {
			ResourceInfo info = new ResourceInfo();
			info.packName = string.Empty;
			info.fileName = string.Empty;
			info.resHdl = null;
			return info;
		}

		public void reset() {
			// Replaces the whole struct value. Called on a field such as _mapDataInfo, it clears
			// the field. Called on the copy that a property such as mapResDataInfo returns, it
			// clears only that copy.
			this = create();
		}

		/// <summary>
		/// Returns true only when both names are non-empty and a handle is present. It does not
		/// check whether the load has finished.
		/// </summary>
		public bool isValid() {
			if (string.IsNullOrEmpty(packName)) {	return false;	}
			if (string.IsNullOrEmpty(fileName)) {	return false;	}
			if (resHdl == null) {	return false;	}
			return true;
		}
	}

	//! フェーズ2リソースのロード情報
	protected struct EnvSceneInfo {
		public string packName;			//!< リソースパス
		public string fileName;			//!< 参照ファイル名
		public IHandle sceneHdl;		//!< シーンハンドル

		public static EnvSceneInfo create() {
			EnvSceneInfo info = new EnvSceneInfo();
			info.packName = string.Empty;
			info.fileName = string.Empty;
			info.sceneHdl = null;
			return info;
		}

		public void reset() {
			this = create();
		}

		/// <summary>
		/// Compares only the two names and ignores sceneHdl, so an entry that has been reset
		/// compares equal to two empty strings.
		/// </summary>
		public bool isEqual(string packName, string fileName) {
			if (this.packName != packName) {	return false;	}
			if (this.fileName != fileName) {	return false;	}
			return true;
		}
	}

	/// <summary>
	/// State names for this class's own state machine. Their order in Awake is the order that
	/// fsm.next() follows.
	/// </summary>
	private struct STATE {
		public const string INIT = "init";
		public const string WAIT_CNT_MGR = "waitCntMgr";
		public const string LOAD_COMMON = "loadCom";
		public const string LOAD_MAP_RES = "loadMapRes";
		public const string LOAD_BLOCK = "loadBlock";
		public const string WAIT_LOAD_SOUND = "waitLoadSound";
		public const string LOAD_END = "loadEnd";
		public const string FADE_OUT = "fadeOut";
		public const string UNLOAD = "unload";
		public const string MOVE_SCENE = "moveScene";
		public const string FADE_OUT_CUR = "fadeOutCur";
		public const string GOTO_UNLOAD = "goToUnload";
	}

	protected struct BgmInfo {
		public string packName;
		public string fileName;

		/// <summary>
		/// A BGM counts as valid only when both its pack and file names are non-empty. reloadBgm
		/// rejects the whole request unless both BGMs pass.
		/// </summary>
		public bool isValid() {
			return !string.IsNullOrEmpty(packName) && !string.IsNullOrEmpty(fileName);
		}
	}

    protected struct UIResource {
        public Sprite mainIcon;
        public Sprite deadIcon;
        public Sprite resultIcon;
	}

	protected struct RenderTextures {
		public RenderTexture mobile;
		public RenderTexture tv;

		public void clear() {
			this.mobile = null;
			this.tv = null;
		}
	}

	//--------------------------------------------------
	// プロパティ
	//--------------------------------------------------
	protected CreateBattleBlockTableState createBlockTableState { get {return _createBlockTableState;} }
	protected CreateBattleStageState createStageState { get {return _createStageState;} }
	protected CreateBattleUnitState createUnitState { get {return _createUnitState;} }
	protected RuntimeMapData mapData {get {return _mapData;}}
	protected PressureDrops.AbstractDrop pressure {get {return _pressure;}}
	protected Map map {get {return _map;}}
	protected ItemController.ItemInfoTable itemInfos {get {return _itemInfos;}}
	protected BattleInputController battleInput {get {return _input;}}
	protected BattleCameraController battleCamera {get {return _camera;}}
	protected PlayerController player {get {return _player;}}
	protected BlockController block {get {return _block;}}
	protected InstantController instant {get {return _instant;}}
	protected BombController bomb {get {return _bomb;}}
	protected FireController fire {get {return _fire;}}
	protected ItemController item {get {return _item;}}
	protected GameObject chaRoot {get {return _chaRoot;}}
	protected Camera[] cameras {get {return _cameras;}}
	protected IHandle shaderResHdl {get {return _shaderResHdl;}}
	protected IHandle comResHdl {get {return _comResHdl;}}
	protected IHandle comBattleResHdl {get {return _comBattleResHdl;}}
	protected IHandle comDataResHdl {get {return _comDataResHdl;}}
	protected IHandle comUIResHdl {get {return _comUIResHdl;}}
	/// <summary>
	/// Both of these properties return struct copies, so changes a derived class makes through them
	/// never reach the underlying fields.
	/// </summary>
	protected ResourceInfo mapResDataInfo {get {return _mapResDataInfo;}}
	protected EnvSceneInfo envSceneInfo {get {return _mapEnvInfo;}}
	protected EnvScene mapEnvScene {get {return _mapEnvScene;}}
	protected CharaResHdl[] charaResHdls {get {return _charaResHdls;}}
	protected string normalBgmName {get {return _normalBgmName;}}
	protected string pinchBgmName {get {return _pinchBgmName;}}

	// プレイヤインデックス
	protected int[] playerIndices {get {return _playerIndices;}}

	/// <summary>
	/// どのプレイヤーでポーズを可能にするか．
	/// NPC数を除いたプレイヤーの最大数をとり，null なら無効状態．
	/// プレイヤが増えたとしても NPC の増減数は変わることはない．基本的に参照するだけなので．
	/// playerCount は NPC も含んでいるので，それらを抜いた「人間」プレイヤの数となっている．
	/// </summary>
	protected virtual int[] enablePausePlayers {get {return _enablePausePlayers;}}
	//--------------------------------------------------
	// メソッド(public)
	//--------------------------------------------------
	public bool moveScene(string nextSceneName, bool fadeFromCurrent = false) {
		// A call made during FADE_OUT, UNLOAD or MOVE_SCENE returns false and leaves the target
		// scene name unchanged.
		if(_fsm.isState(STATE.FADE_OUT)) {	return false;	}
		if(_fsm.isState(STATE.UNLOAD)) {	return false;	}
		if(_fsm.isState(STATE.MOVE_SCENE)) {	return false;	}
		
		fd = true;
		
		// シーン名を指定
		_nextSceneName = nextSceneName;
		
		// カットインUIの操作が取得できないように
		EventSystem eventSystem = EventSystem.current;

		// UIを無効化
		UIUtility.setInputActive(eventSystem, false);

		// フェードアウト開始
		_fsm.setState(fadeFromCurrent? STATE.FADE_OUT_CUR: STATE.FADE_OUT);
		
		// Runs the machine at once instead of waiting for the next mainUpdate, so the fade state's
		// first step starts in the same frame.
		_fsm.execute();

		// A return of true only means the exit path has started. The actual move happens later, in
		// entryMoveScene.
		return true;
	}
	
	//--------------------------------------------------
	// MonoBehaviour(public)
	//--------------------------------------------------
	protected virtual void Awake() {
		// Each FsmState takes a name, an entry hook, an exec hook and an exit hook, and null means
		// that hook does nothing. INIT and LOAD_END have no exec hook, so the machine only leaves
		// them through outside calls: entryLoad for INIT, and moveScene for LOAD_END.
		_fsm.init(
			new FsmState(STATE.INIT, entryInit, null, null),

			new FsmState(STATE.WAIT_CNT_MGR, null, execWaitCntMgr, null),
			new FsmState(STATE.LOAD_COMMON, entryLoadCommon, execLoadCommon, exitLoadCommon),
			new FsmState(STATE.LOAD_MAP_RES, entryLoadMapRes, execLoadMapRes, null),
			new FsmState(STATE.LOAD_BLOCK, entryLoadBlock, execLoadBlock, exitLoadBlock),
			new FsmState(STATE.WAIT_LOAD_SOUND, null, execWaitLoadSound, null),
			new FsmState(STATE.LOAD_END, null, null, null),
			
			new FsmState(STATE.FADE_OUT, entryFadeOut, execFadeOut, null),
			new FsmState(STATE.UNLOAD, entryUnload, execUnload, null),
			new FsmState(STATE.MOVE_SCENE, entryMoveScene, null, null),
			
			new FsmState(STATE.FADE_OUT_CUR, entryFadeOutCur, execFadeOutCur, null),
			new FsmState(STATE.GOTO_UNLOAD, entryGoToUnload, null, null)
		);
	}

	/// <summary>
	/// The performance callback registered here is removed again at the start of mainDestroy.
	/// </summary>
	protected override void mainStart() {
		fd = true;
		MessageReciever.setOnPerformanceCB(onPerformanceChanged);
	}

	//-------------------------------------
	// 更新
	//-------------------------------------
	protected override void mainDestroy() {
		// The callback is cleared first, so no performance message reaches onPerformanceChanged
		// while the controllers below are being destroyed.
		MessageReciever.setOnPerformanceCB(null);

		// The borrowed controllers are destroyed here only if they are still held. entryMoveScene
		// returns them and nulls the fields, so after a normal scene move these three checks find
		// null.
		if(_item != null) {
			_item.destroy();
		}

		if(_fire != null) {
			_fire.destroy();
		}

		if(_bomb != null) {
			_bomb.destroy();
		}

		// The owned controllers are destroyed unconditionally, even if entryMoveScene already
		// destroyed them.
		_instant.destroy();
		_block.destroy();
		_player.destroy();
		_camera.destroy();
		_map.destroy();

		_mapData = null;

		// Unloads only the packs this scene requested. The common SE pack in the wait list is not
		// unloaded here.
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if(soundMgr != null && _loadRequestSounds != null) {
			soundMgr.unloadPacks(_loadRequestSounds);
			_loadRequestSounds = null;
		}
		
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resMgr != null) {
			// 共通
			unloadRes(resMgr, ref _shaderResHdl);
			unloadRes(resMgr, ref _comResHdl);
			unloadRes(resMgr, ref _comBattleResHdl);
			unloadRes(resMgr, ref _comDataResHdl);
			unloadRes(resMgr, ref _comUIResHdl);
			// The handle inside each ResourceInfo struct field is passed by ref, so the field
			// itself is nulled. The names are cleared afterwards by reset.
			unloadRes(resMgr, ref _mapDataInfo.resHdl);
			unloadRes(resMgr, ref _mapResDataInfo.resHdl);
            
			// キャラの顔周り
			if(_charaResHdls != null) {
				for(int i = 0; i < _charaResHdls.Length; ++i) {
					unloadRes(resMgr, ref _charaResHdls[i].topResHdl);
				}
				_charaResHdls = null;
			}

			// 自動生成
			if(_statueHdls != null) {
				for(int i = 0; i < _statueHdls.Length; ++i) {
					unloadRes(resMgr, ref _statueHdls[i]);
				}
				_statueHdls = null;
			}
			
			// マップ
			if(_blockResHdls != null) {
				for(int i = 0; i < _blockResHdls.Length; ++i) {
					unloadRes(resMgr, ref _blockResHdls[i]);
				}
				_blockResHdls = null;
			}
		}

		// Clears the pack and file names left behind once the handles above have been released.
		_mapDataInfo.reset();
		_mapResDataInfo.reset();

		// 後始末

		// 環境シーン
		startUnloadEnvScene();
		endUnloadEnvScene();
		
		// Restores the texture limit, the shadow setting and any block material values changed
		// while loading.
		mainDestroySteam();

		// シーンを抜けちゃうようなので
		base.mainDestroy();
	}

	/// <summary>
	/// Runs the base update first, then steps the state machine once, then adjusts the shadow
	/// distance.
	/// </summary>
	protected override void mainUpdate() {
		base.mainUpdate();

		// ステートの実行
		_fsm.execute();

		steamUpdateShadowDistance();
	}

	//--------------------------------------------------
	// メソッド(protected)
	//--------------------------------------------------
	protected void setPressureDrop(PressureDrops.AbstractDrop pressureDrop) {
		// Must be set before execPreCreate runs, because that method copies _pressure into the
		// block table state's parameters.
		_pressure = pressureDrop;
	}

	//--------------------------------------------------
	// フェーズ
	//--------------------------------------------------
	private void entryInit(FsmSystem fsm) {
		// Saves the current texture limit, then applies the saved texture-quality and shadow
		// settings. mainDestroySteam restores the limit later.
		steamInitShadowSetting();
	}

	/// <summary>
	/// Meant to be the entry hook of a derived machine's load state. It moves this machine out of
	/// INIT, which has no exec hook and would otherwise never advance.
	/// </summary>
	protected void entryLoad(FsmSystem fsm) {
		if(_fsm.isState(STATE.INIT)) {
			_fsm.next();
		}
	}

	/// <summary>
	/// While this machine is still loading, it returns END so the derived machine waits. Once this
	/// machine reaches LOAD_END, it advances the derived machine and returns CONTINUE. The state is
	/// checked on _fsm, but fsm.next() acts on the derived machine passed in.
	/// </summary>
	protected FsmSystem.ACTION execLoad(FsmSystem fsm) {
		if(!_fsm.isState(STATE.LOAD_END)) {	return FsmSystem.ACTION.END;	}
		
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}
	
	protected void exitLoad(FsmSystem fsm) {}

	/// <summary>
	/// Runs after loading has finished. It needs _mapData, _cameras, the common battle pack and the
	/// borrowed item controller all in place. It sets up the map, the camera parameters, and the
	/// inputs for the block table and stage creation states.
	/// </summary>
	protected virtual FsmSystem.ACTION execPreCreate(FsmSystem fsm) {
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		
		// マップ
		_map.init(_mapData);
		_player.initCameraTargetArea(_mapData.camTargetAreas);

		// 連携
		_block.setCullingCameras(_cameras);
		
		// キャラ位置取得
		BattleCameraDataTable battleCameraDt = resMgr.getAsset<BattleCameraDataTable>(_comBattleResHdl, "BattleCameraDataTable");
		// The camera table is initialised for this lookup and destroyed straight after it. If it
		// is missing or fails to initialise, the camera parameters are not set at all.
		if(battleCameraDt != null && battleCameraDt.initTable()) {
			// カメラ情報取得
			string paramName = string.Empty;
			MapDataManager mapDataMgr = SingletonBase<MapDataManager>.getInstance();
			
			MoveSceneParam.MapParam.MAP_TYPE type = gameSceneMgr.param.mapParam.mapType;
			// When the map type is not handled, or its info lookup fails, paramName stays empty,
			// and findByName is called with an empty name.
			switch(type) {
				case MoveSceneParam.MapParam.MAP_TYPE.MULTI: {
					MapDataManager.MultiMapID id = gameSceneMgr.param.mapParam.multiMapId;
					MultiMapInfoDataTable.MultiMapInfoData mulMapInfo = mapDataMgr.getMultiMapInfo(id);
					if(mulMapInfo == null) {	break;	}
					
					paramName = mulMapInfo.normalCameraParamName;
				} break;
					
				case MoveSceneParam.MapParam.MAP_TYPE.GRAND_PRIX: {
					MapDataManager.GPMapID id = gameSceneMgr.param.mapParam.gpMapId;
					GPMapInfoDataTable.GPMapInfoData gpMapInfo = mapDataMgr.getGpMapInfo(id);
					if(gpMapInfo == null) {	break;	}
					
					paramName = gpMapInfo.battleCameraParamName;
				} break;
					
				case MoveSceneParam.MapParam.MAP_TYPE.STORY: {
					MapDataManager.StoryMapID id = gameSceneMgr.param.mapParam.storyMapId;
					StoryMapInfoDataTable.StoryMapInfoData storyMapInfo = mapDataMgr.getStoryMapInfo(id);
					if(storyMapInfo == null) {	break;	}
					
					// Story maps list several camera parameter names, and only the first one is
					// used here.
					string[] paramNames = storyMapInfo.normalCameraParamNames;
					if(paramNames != null && 0 < paramNames.Length) {
						paramName = paramNames[0];
					}
				} break;
			}
			
			// 探す
			BattleCameraDataTable.BattleCameraData param = battleCameraDt.findByName(paramName);
			
			_camera.setParam(param);
	  
			// 終わり
			battleCameraDt.destroyTable();
		}
		else {
			UnityUtil.logError("BattleSceneのカメラパラメータでエラー！！");
		}

		// Moves every camera that is not null to the world origin before the battle camera takes
		// control of it.
		if(_cameras != null) {
			for(int i = 0; i < _cameras.Length; ++i) {
				Camera camera = _cameras[i];

				if (camera==null) {
					continue;
				}

				camera.transform.position = Vector3.zero;
			}
		}

		// The block table state receives every handle it may read assets from, plus startDrop as
		// its callback. startDrop is virtual, so derived classes can change what a drop does.
		_createBlockTableState.setParams(new CreateBattleBlockTableState.ResourceInfo() {
            comResHdl = comResHdl,
            comBattleResHdl = comBattleResHdl,
			mapResDataResHdl = _mapResDataInfo.resHdl,
			blockResHdls = _blockResHdls,
			statueResHdls = _statueHdls,
			mapData = _mapData,
			statueDataTable = _statueDataTable,
		}, new CreateBattleBlockTableState.BlockInfo() {
			mapRoot = _mapRoot,
			block = _block,
			pressure = _pressure,
			startDrop = new PressureDrops.StartDrop(startDrop),
		});
		
		// The stage creation state shares this scene's map data and controller instances, not
		// copies of them.
		_createStageState.setControllersAndMapData(_mapData, _map, _block, _item);

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Waits, by returning END, until ContentManager reports the common battle data ready and has
	/// no character load in progress. Only then are the three controllers borrowed.
	/// </summary>
	private FsmSystem.ACTION execWaitCntMgr(FsmSystem fsm) {
		ContentManager cntMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();

		if(!cntMgr.isReadyBattleCommon() || cntMgr.isLoadingCharacter) {
			return FsmSystem.ACTION.END;
		}

		// contentmgrからbomb借りてくる
		Transform parent = this.transform;
		// Borrowed controllers are parented under _chaRoot when it is assigned, and under this
		// scene's transform otherwise.
		if(_chaRoot != null) {
			parent = _chaRoot.transform;
		}

		_bomb = cntMgr.lendBombController(parent);
		_fire = cntMgr.lendFireController(parent);
		_item = cntMgr.lendItemController(parent); 

		fsm.next();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Starts every first-phase load at the same time and returns at once. execLoadCommon then
	/// polls all of them each frame.
	/// </summary>
	private void entryLoadCommon(FsmSystem fsm) {
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager mapDataMgr = SingletonBase<MapDataManager>.getInstance();
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();

		// マップ情報の取得
		string mapPack = string.Empty;
		string mapFile = string.Empty;
		string envPack = string.Empty;
		string envFile = string.Empty;
		string normalBgmPack = string.Empty;
		string pinchBgmPack = string.Empty;

		MoveSceneParam.MapParam.MAP_TYPE type = gameSceneMgr.param.mapParam.mapType;
		// Each map type reads the same eight values from its own info table. If the type is
		// unhandled or the lookup fails, all names stay empty, so the map and environment loads
		// are skipped and the BGM names stay empty.
		switch(type) {
			case MoveSceneParam.MapParam.MAP_TYPE.MULTI: {
				MapDataManager.MultiMapID id = gameSceneMgr.param.mapParam.multiMapId;
				MultiMapInfoDataTable.MultiMapInfoData mulMapInfo = mapDataMgr.getMultiMapInfo(id);
				if(mulMapInfo == null) {	break;	}
				
				mapPack = mulMapInfo.mapPack;
				mapFile = mulMapInfo.mapPath;
				envPack = mulMapInfo.envPack;
				envFile = mulMapInfo.envPath;
				normalBgmPack = mulMapInfo.normalBgmPackName;
				_normalBgmName = mulMapInfo.normalBgmFileName;
				pinchBgmPack = mulMapInfo.pinchBgmPackName;
				_pinchBgmName = mulMapInfo.pinchBgmFileName;
			} break;
				
			case MoveSceneParam.MapParam.MAP_TYPE.GRAND_PRIX: {
				MapDataManager.GPMapID id = gameSceneMgr.param.mapParam.gpMapId;
				GPMapInfoDataTable.GPMapInfoData gpMapInfo = mapDataMgr.getGpMapInfo(id);
				if(gpMapInfo == null) {	break;	}
				
				mapPack = gpMapInfo.mapPackName;
				mapFile = gpMapInfo.mapFileName;
				envPack = gpMapInfo.envScenePackName;
				envFile = gpMapInfo.envSceneFileName;
				normalBgmPack = gpMapInfo.battleBgmPackName;
				_normalBgmName = gpMapInfo.battleBgmFileName;
				pinchBgmPack = gpMapInfo.battleHurryBgmPackName;
				_pinchBgmName = gpMapInfo.battleHurryBgmFileName;
			} break;

			case MoveSceneParam.MapParam.MAP_TYPE.STORY: {
				MapDataManager.StoryMapID id = gameSceneMgr.param.mapParam.storyMapId;
				StoryMapInfoDataTable.StoryMapInfoData storyMapInfo = mapDataMgr.getStoryMapInfo(id);
				if(storyMapInfo == null) {	break;	}

				mapPack = storyMapInfo.mapPackName;
				mapFile = storyMapInfo.mapFileName;
				envPack = storyMapInfo.envPackName;
				envFile = storyMapInfo.envFileName;
				normalBgmPack = storyMapInfo.normalBgmPackName;
				_normalBgmName = storyMapInfo.normalBgmFileName;
				pinchBgmPack = storyMapInfo.pinchBgmPackName;
				_pinchBgmName = storyMapInfo.pinchBgmFileName;
			} break;
		}
		
		// 共通リソース
		_shaderResHdl = resMgr.load("shader_pack");
		_comResHdl = resMgr.load("common_pack");
		_comBattleResHdl = resMgr.load("common_battle_pack");
		_comDataResHdl = resMgr.load("common_data_pack");
		_comUIResHdl = resMgr.load("ui/common");

		// マップリソースの開始
		if(!string.IsNullOrEmpty(mapPack)) {
			if(!string.IsNullOrEmpty(mapFile)) {
				startLoadMapData(mapPack, mapFile);
			}
		}
		
		//　背景リソースの開始
		if(!string.IsNullOrEmpty(envPack)) {
			if(!string.IsNullOrEmpty(envFile)) {
				startLoadEnvScene(envPack, envFile);
			}
		}

		// キャラ情報用のリソース

		_charaResHdls = new CharaResHdl[8];

		MoveSceneParam.CharacterParam[] charaParam = gameSceneMgr.param.characterParams;

		// Loops over all eight slots. Each entry is first set to an empty handle, and only slots
		// controlled as PLAYER or COM, with character info present, go on to request their
		// top-knot pack.
		for(int i = 0; i < 8; ++i) {
			// 初期化を行う
			_charaResHdls[i] = new CharaResHdl {
				topResHdl = null,
			};
			
			if(!charaParam.isValidIndex(i)) {	continue;	}
			if(charaParam[i].controlType != BattleDef.CONTROL_TYPE.PLAYER &&
			   charaParam[i].controlType != BattleDef.CONTROL_TYPE.COM) {	continue;	}

			// キャラID
			CharacterDataManager.CharacterID charaId = charaParam[i].characterId;
			CharacterInfoDataTable.CharacterInfoData charaInfo = charDataMgr.getCharacterInfo(charaId);
			if(charaInfo == null) {	continue;	}

			// キャラ
			string charPackName = string.Empty;
			if(charaInfo != null && !string.IsNullOrEmpty(charaInfo.charPack)) {
				charPackName = charaInfo.charPack;
			}
          
			// ノットデータの取得
			CharacterDataManager.TopKnotID topKnotId = charaParam[i].topKnotId;
			TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = charDataMgr.getTopKnotInfo(topKnotId);
          
			// ノット
			string topPackName = string.Empty;
			if(topKnotInfo != null && !string.IsNullOrEmpty(topKnotInfo.topKnotPack)) {
				topPackName = topKnotInfo.topKnotPack;
			}

			// リソースを確保
			_charaResHdls[i] = new CharaResHdl {
				topKnotId = topKnotId,
				topResHdl = string.IsNullOrEmpty(topPackName) ? null : resMgr.load(topPackName),
			};
		}

		// ロードを開始するサウンド情報を取得
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();

		// 音声データの開始
		int loadSoundCount = 0;

		// The two arrays are sized before they are filled. For example, 3 custom packs plus a
		// normal and a pinch BGM give 5 request slots and 6 wait slots; the last wait slot holds
		// SOUND_COMMON_SE.
		string[] loadRequestSounds = getCustomSoundPackNames();
		if(loadRequestSounds != null) {
			loadSoundCount += loadRequestSounds.Length;
		}
		// バトルBGMの追加
		if(!string.IsNullOrEmpty(normalBgmPack)) {
			++loadSoundCount;
		}
		if(!string.IsNullOrEmpty(pinchBgmPack)) {
			++loadSoundCount;
		}

		_loadRequestSounds = new string[loadSoundCount];
		_loadWaitSounds = new string[loadSoundCount + 1];

		// The counter is reused as the write index for both arrays, so a request pack and its wait
		// entry share the same position.
		loadSoundCount = 0;

		// 共通
		if(loadRequestSounds != null) {
			int length = loadRequestSounds.Length;
			for(int i = 0; i < length; i++) {
				this._loadRequestSounds[loadSoundCount] = loadRequestSounds[i];
				this._loadWaitSounds[loadSoundCount] = loadRequestSounds[i];
				++loadSoundCount;
			}
		}

		if(!string.IsNullOrEmpty(normalBgmPack)) {
			this._loadRequestSounds[loadSoundCount] = normalBgmPack;
			this._loadWaitSounds[loadSoundCount] = normalBgmPack;
			++loadSoundCount;
		}
		if(!string.IsNullOrEmpty(pinchBgmPack)) {
			this._loadRequestSounds[loadSoundCount] = pinchBgmPack;
			this._loadWaitSounds[loadSoundCount] = pinchBgmPack;
			++loadSoundCount;
		}

		// SE
		this._loadWaitSounds[loadSoundCount] = SOUND_COMMON_SE;

		// ロードリクエスト
		soundMgr.loadPacks(_loadRequestSounds);
	}

	/// <summary>
	/// Returns END until the five common packs, the map data and the environment scene are all
	/// loaded, and every top-knot handle as well. Then it advances to LOAD_MAP_RES.
	/// </summary>
	private FsmSystem.ACTION execLoadCommon(FsmSystem fsm) {
		// 読み終わりのチェック
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		
		if(!resMgr.isLoaded(_shaderResHdl) ||
		   !resMgr.isLoaded(_comResHdl) || 
		   !resMgr.isLoaded(_comBattleResHdl) || 
		   !resMgr.isLoaded(_comDataResHdl) || 
		   !resMgr.isLoaded(_comUIResHdl) ||
		   !isLoadedMapData() ||
		   !isLoadedEnvScene()) {
			return FsmSystem.ACTION.END;
		}
		
		if(_charaResHdls == null) {	return FsmSystem.ACTION.END;	}
		
		for(int i=0; i<_charaResHdls.Length; i++){
			// キャラ系
			bool ret = _charaResHdls[i].topResHdl == null || resMgr.isLoaded( _charaResHdls[i].topResHdl );
			if( !ret ){
				return FsmSystem.ACTION.END;
			}
		}

		// 次へ
		fsm.next();
		
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Runs when LOAD_COMMON ends. endLoadEnvScene builds _cameras and gives them to _fire, which
	/// only works because WAIT_CNT_MGR has already borrowed _fire.
	/// </summary>
	public void exitLoadCommon(FsmSystem fsm) {
		// 環境シーン周り
		endLoadEnvScene();
		
		// 環境シーンが作られるまでは表示しない
		setDummyCameraActive(false);
	}

	/// <summary>
	/// Reads the loaded map data first, because the statue choices and the map resource pack names
	/// both come from it. Without map data, it starts nothing.
	/// </summary>
	private void entryLoadMapRes(FsmSystem fsm) {
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		
		// データの取得
		endLoadMapData();
		
		if(_mapData == null) {	return;	}
		
		// 使う石像の取得
		_statueDataTable = resMgr.getAsset<StatueDataTable>(_comBattleResHdl, "StatueDataTable");
		
		if(_statueDataTable != null) {
			StatueDataTable.StatueData[] statueDatas = _statueDataTable.statueDatas;
			int[] useStatueIndices = _mapData.useStatueIndices;
			
			if(statueDatas != null && useStatueIndices != null) {
				// Statue slot i takes the type index useStatueIndices[i]. Slots past the end of
				// _statueHdls, or type indices outside statueDatas, are skipped and their handles
				// stay null.
				for(int i = 0; i < useStatueIndices.Length; ++i) {
					// 範囲外は除外
					if(!_statueHdls.isValidIndex(i))		{	continue;	}
					
					// 配置インデックスの取得
					int typeIdx = useStatueIndices[i];
					
					if(!statueDatas.isValidIndex(typeIdx))	{	continue;	}
					
					// 石像を生成してみる
					StatueDataTable.StatueData sd = statueDatas[typeIdx];
					
					_statueHdls[i] = resMgr.load(sd.prefabPackName);
				}
			}
		}
		
		// マップ情報の開始
		startLoadMapResData(_mapData.mapResourcePackName, _mapData.mapResourceFileName);
	}
	
	/// <summary>
	/// Returns END until every non-null statue handle and the map resource pack have loaded, then
	/// moves on to LOAD_BLOCK.
	/// </summary>
	private FsmSystem.ACTION execLoadMapRes(FsmSystem fsm) {
		// 読み終わりのチェック
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		if(_statueHdls != null) {
			for(int i = 0; i < _statueHdls.Length; ++i) {
				if(_statueHdls[i] == null) {	continue;	}
				
				if(!resMgr.isLoaded(_statueHdls[i])) {	return FsmSystem.ACTION.END;	}
			}
		}

		if(!isLoadedMapResData()) {	return FsmSystem.ACTION.END;	}

		// 次へ
		fsm.next();
		
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Reads the block pack list from MapResourceData. If the file name, the asset or the list is
	/// missing, _blockResHdls stays null and execLoadBlock moves on at once.
	/// </summary>
	private void entryLoadBlock(FsmSystem fsm) {
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		
		// リソースの取得
		string resFileName = _mapData.mapResourceFileName;
		if(string.IsNullOrEmpty(resFileName)) {	return;	}
		
		MapResourceData mapResData = resMgr.getAsset<MapResourceData>(_mapResDataInfo.resHdl, resFileName);
		if(mapResData == null) {	return;	}
		
		string[] blockPacks = mapResData.blockPackNames;
		if(blockPacks == null) {	return;	}
		
		// ブロックリソースの開始
		_blockResHdls = new IHandle[blockPacks.Length];
		
		for(int i = 0; i < blockPacks.Length; ++i) {
			string resPath = blockPacks[i];
			if(string.IsNullOrEmpty(resPath)) {	continue;	}
			
			_blockResHdls[i] = resMgr.load(resPath);
		}
	}
	
	/// <summary>
	/// A null handle array means there are no blocks to wait for, so the machine advances in the
	/// same frame.
	/// </summary>
	private FsmSystem.ACTION execLoadBlock(FsmSystem fsm) {
		// 読み終わりのチェック
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		
		if(_blockResHdls == null) {
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}
		
		for(int i = 0; i < _blockResHdls.Length; ++i ) {
			if(!resMgr.isLoaded(_blockResHdls[i])) {	return FsmSystem.ACTION.END;	}
		}
		
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}
	
	/// <summary>
	/// Runs once the blocks have loaded, because steamChangeBlockMaterial reads prefab assets out
	/// of the block handles.
	/// </summary>
	public void exitLoadBlock(FsmSystem fsm) {
		steamChangeBlockMaterial();
	}
	
	/// <summary>
	/// Polls the wait list, which includes the common SE pack as well as the packs this scene
	/// requested.
	/// </summary>
	private FsmSystem.ACTION execWaitLoadSound(FsmSystem fsm) {
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		
		if(_loadWaitSounds != null && !soundMgr.isLoadedPack(_loadWaitSounds)) {	return FsmSystem.ACTION.END;	}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Starts the closing fade through closeScene. Derived classes can override closeScene.
	/// </summary>
	private void entryFadeOut(FsmSystem fsm) {
		closeScene();
	}

	/// <summary>
	/// Returns END while GameSceneManager is missing or still fading. Afterwards, any of the eight
	/// players that is entrusted has its terminal animation ended before moving on to UNLOAD.
	/// </summary>
	private FsmSystem.ACTION execFadeOut(FsmSystem fsm) {
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if (gameSceneMgr == null || gameSceneMgr.isFade) {
			return FsmSystem.ACTION.END;
		}

		// 乗っ取り中のプレイヤは終端アニメを終了
		for (int i = 0; i < 8; ++i) {
			var target = player.getPlayer(i);
			if (target == null || !target.isEntrust) {	continue;	}
			target.endTerminalAnimWhileEntruct();
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Begins unloading the environment scene and turns the dummy camera back on while the
	/// environment cameras go away.
	/// </summary>
	private void entryUnload(FsmSystem fsm) {
		// 環境シーンが作られるまでは表示しない
		startUnloadEnvScene();
		setDummyCameraActive(true);
	}

	/// <summary>
	/// Clears _mapEnvInfo in the first frame, without waiting for the unload to finish. Because of
	/// this, mainDestroy's startUnloadEnvScene finds no handle and does not ask for the unload
	/// again.
	/// </summary>
	private FsmSystem.ACTION execUnload(FsmSystem fsm) {
		_mapEnvInfo.reset();

		fsm.next();
		
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Hands each player's effects and model back to ContentManager, together with the bomb, fire
	/// and item controllers. It then destroys the owned controllers and sends the move message.
	/// With an empty target name or no GameSceneManager, it does nothing, and the machine stays in
	/// MOVE_SCENE.
	/// </summary>
	private void entryMoveScene(FsmSystem fsm) {
		if(string.IsNullOrEmpty(_nextSceneName)) {	return;	}
		
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if(gameSceneMgr == null) {	return;	}

		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance(); 
		if (contentManager != null) {
			for (int i = 0; i < _player.playerMax; ++i) {
				Player target = _player.getPlayer(i);
				if (target == null) {	continue;	}
				target.resetBossRobotBattle();
				contentManager.returnPlayerEffects(target.detachEffects());
				contentManager.returnCharacterModel(target.detachModel());
			}
			if (_bomb != null) {
				_bomb.resetBossRobotBattle();
				contentManager.returnBombController(_bomb);
				_bomb = null;
			}
			if (_fire != null) {
				// 爆発イベント登録して終わったので解除
				_fire.registerExplosionListner(null);
				
				contentManager.returnFireController(_fire);
				_fire = null;
			}
			if (_item != null) {
				contentManager.returnItemController(_item); 
				_item = null;
			}
		}
		_instant.destroy();
		_block.destroy();
		_player.destroy();
		_camera.destroy();
		_map.destroy();

		// 遷移開始
		sendMoveSceneMessage(_nextSceneName);
	}

	/// <summary>
	/// Uses the same fade type and 0.5 second time as closeScene, but passes true as the last
	/// argument.
	/// </summary>
	private void entryFadeOutCur(FsmSystem fsm) {
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if(gameSceneMgr == null) {	return;	}
		
		gameSceneMgr.close(SceneTransition.TransitionType.FADE, 0.5f, true);
	}
	
	/// <summary>
	/// Waits for the fade to finish, then moves on to GOTO_UNLOAD.
	/// </summary>
	private FsmSystem.ACTION execFadeOutCur(FsmSystem fsm) {
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if(gameSceneMgr == null || gameSceneMgr.isFade) {	return FsmSystem.ACTION.END;	}
		
		fsm.next();
		
		return FsmSystem.ACTION.CONTINUE;
	}
	
	/// <summary>
	/// Jumps straight to UNLOAD, which skips FADE_OUT's end-of-terminal-animation step. From UNLOAD
	/// the machine continues to MOVE_SCENE as usual.
	/// </summary>
	private void entryGoToUnload(FsmSystem fsm) {
		fsm.setState(STATE.UNLOAD);
	}
	
	//-------------------------------------
	// 非同期ロード
	//-------------------------------------
    /// <summary>
    /// リソースのアンロード
    /// リソースのハンドルをNULLにすることを忘れずに!!
    /// </summary>
	protected void unloadRes(ResourceManager resMgr, ref IHandle hdl) {
		// Nulls the caller's field through ref after unloading, so a second call with the same
		// field does nothing.
		if(hdl == null) {	return;	}
		resMgr.unload(hdl);
		hdl = null;
	}

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>
	/// リセット処理を開始する
	/// </summary>
	protected virtual void toReset() {
		// Marks a reset, requests a full save when auto full save is on, fades the BGM out over
		// 0.5 seconds, then starts the move to the "Reset" scene. moveScene's guards apply, so
		// this has no effect once the scene is already leaving.
		_runReset = true;
		
		// リセット前に全情報保存
		if( _isAutoFullSave ){
			SceneBase.ResetSaveExecute = true;
		}

		// バトルBGMフェードアウトスタート
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		
		const float fadeTime = 0.5f;
		soundMgr.popBGM(false, fadeTime);

		// Resetへのシーン遷移開始
		moveScene("Reset", false);
	}

	/// <summary>
	/// キャラステータスからプレイヤのステータスを設定する
	/// </summary>
	protected void setupStatusParamByCharacterStatus() {
		// Uses player index i directly as the characterParams index. This needs characterParams to
		// have at least playerMax entries. Players that are missing, or that have no status data,
		// are left as they are.
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();

		MoveSceneParam.CharacterParam[] charaParam = gameSceneMgr.param.characterParams;

		for(int i = 0; i < player.playerMax; ++i) {
			Player target = player.getPlayer(i);
			if(target == null) {	continue;	}

			CharacterStatusDataTable.CharacterStatusData charaStatus = charDataMgr.getCharacterStatus(charaParam[i].statusId);
			if(charaStatus == null) {	continue;	}

			target.setStatusParam(charaStatus);
		}
	}
	
	//! ブロックから落ちた
	virtual protected void startDrop(IntVector3 idx) {
		// Called back by the block table state. The block index it receives is passed straight on
		// to the block controller as a pressure request.
		_block.requestPressure(idx);
	}

	protected void setCameraSettings(CameraParams cameraParams) {
		// _camera is created with the scene and only destroyed, never nulled, so this guard does
		// not trigger in the shown code.
		if (_camera == null) {
			return;
		}

		_camera.setLookAtTargets(cameraParams.lookAtTargets);
		_camera.setInViewTargets(cameraParams.inViewTargets);
		_camera.setParam(cameraParams.cameraParamData);
	}

	/// <summary>
	/// ボイスの取得
	/// </summary>
	virtual protected Player.Voice getVoice(string characterKey) {
		// Returns a default voice when the voice table is missing. Otherwise it sets the voice
		// from findByCharKey's result, even when that result is null.
		CharacterVoiceDataTable voiceDt = SingletonBase<CharacterDataManager>.getInstance().characterVoices;
		if(voiceDt == null)	{	return Player.Voice.create();	}
		
		// 探す
		CharacterVoiceDataTable.CharacterVoiceData voiceData = voiceDt.findByCharKey(characterKey);
		
		Player.Voice voice = Player.Voice.create();
		voice.set(voiceData);
		return voice;
	}
	
	/// <summary>
	/// Builds per-slot creation data for every player slot. A slot is skipped, keeping its default
	/// entries, when it has no character parameters, no resource entry or no player. The revenge
	/// cart array stays null when the REVENGE_CART rule is off, and createInfos passes that null on
	/// in dstCreateInfos.
	/// </summary>
	protected void createInfos(out AbstractCreateBattleState.Infos dstCreateInfos, out UIResource[] dstUIResources) {
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();
		
		RevengeCart.Info[] revengeCartInfos = null;
		Player.CreateInfo[] playerCreateInfos = new Player.CreateInfo[_player.playerMax];
		AbstractCreateBattleState.PlayerInstances[] playerInstances = new AbstractCreateBattleState.PlayerInstances[_player.playerMax];
		
		MoveSceneParam.CharacterParam[] charaParam = gameSceneMgr.param.characterParams;
		
		bool enableSkill = gameSceneMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_SKILL);
		bool revengeCartEnable = gameSceneMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART);
		if(revengeCartEnable) {
			revengeCartInfos = new RevengeCart.Info[_player.playerMax];
		}

		dstUIResources = new UIResource[_player.playerMax];

		for(int i = 0; i < playerCreateInfos.Length; ++i) {
			if(charaParam == null || !charaParam.isValidIndex(i)) {	continue;	}
			if(_charaResHdls == null || !_charaResHdls.isValidIndex(i)) {	continue;	}
			if(player.getPlayer(i) == null) {	continue;	}
			
			// データ取得
			MoveSceneParam.CharacterParam pCharaParam = charaParam[i];
         
			// キャラ
			CharacterDataManager.CharacterID characterId = pCharaParam.characterId;
			CharacterInfoDataTable.CharacterInfoData charaInfo = charDataMgr.getCharacterInfo(characterId);

			// ステータスのIDもプレイヤごとに入れる
			CharacterStatusDataTable.CharacterStatusData charaStatus = charDataMgr.getCharacterStatus(pCharaParam.statusId);

			// リソース
			CharaResHdl pResHdl = _charaResHdls[i];

			// Player
			Player.CreateInfo pCreateInfo = playerCreateInfos[i];
			// Each array element is read into a local, filled by ref and written back. This keeps
			// the change in the array even when the element type is a struct.
			createPlayerCreateInfo(ref pCreateInfo, pCharaParam, charaInfo, charaStatus, enableSkill);
			playerCreateInfos[i] = pCreateInfo;

			// Model
			AbstractCreateBattleState.PlayerInstances pInstances = playerInstances[i];
			createCharaModel(ref pInstances, pCharaParam, charaInfo, pResHdl);
			createPlayerEffects(ref pInstances, pCharaParam, charaInfo, charaStatus);
			playerInstances[i] = pInstances;

			// UIInfo
			UIResource uiInfo = dstUIResources[i];
			createUIInfo(ref uiInfo, pCharaParam, charaInfo);
			dstUIResources[i] = uiInfo;
			
			// RevengeCart
			if(revengeCartInfos != null) {
				RevengeCart.Info pRevengeCartInfo = revengeCartInfos[i];
				createRevengeCartInfo(ref pRevengeCartInfo, pCharaParam, charaInfo, pResHdl);
				revengeCartInfos[i] = pRevengeCartInfo;
			}
		}

		dstCreateInfos = new AbstractCreateBattleState.Infos() {
			charaRoot = _chaRoot,
			cameras = _cameras,
			mapData = _mapData,
			playerCreateInfos = playerCreateInfos,
			playerInstances = playerInstances,
			revengeCartInfos = revengeCartInfos,
			itemInfos = _itemInfos,
		};
	}

	/// <summary>
	/// When character info or status data is missing, the player gets a normal bomb, no special
	/// skill and a default voice. When the USE_SKILL rule is off, the special skill type and asset
	/// key are cleared even if status data exists.
	/// </summary>
	virtual protected void createPlayerCreateInfo(ref Player.CreateInfo dst, MoveSceneParam.CharacterParam charaParam, CharacterInfoDataTable.CharacterInfoData charaInfo, CharacterStatusDataTable.CharacterStatusData charaStatus, bool enableSkill) {
		// ステータスの取得が失敗していたら、デフォルト値で作成
		if (charaInfo == null || charaStatus == null) {
			dst.normalSkillType = Player.SKILL_TYPE.NORMAL_BOMB;
			dst.specialSkillType = Player.SKILL_TYPE.NONE;
			dst.specialSkillAssetsKey = null;
			dst.voice = Player.Voice.create();

			return;
		}

		// 情報の取得
		dst.normalSkillType = charaStatus.normalSkillType;
		dst.specialSkillType = enableSkill ? charaStatus.specialSkillType : Player.SKILL_TYPE.NONE;
		dst.specialSkillAssetsKey = enableSkill ? charaStatus.skillAssetsPath : null;
		dst.voice = getVoice(charaInfo.charKey);
	}

	/// <summary>
	/// Borrows a character model from ContentManager. It swaps in the top-knot prefab only when the
	/// top-knot info, the model and the slot's top-knot handle are all present. With no character
	/// info it logs a warning and leaves dst unchanged.
	/// </summary>
	virtual protected void createCharaModel(ref AbstractCreateBattleState.PlayerInstances dst, MoveSceneParam.CharacterParam charaParam, CharacterInfoDataTable.CharacterInfoData charaInfo, CharaResHdl charaResHdl) {
		if (charaInfo == null) {
			UnityUtil.logWarning("ヌルです。");
			return;
		}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();
		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();
		            
		// キャラ
		CharacterDataManager.CharacterID characterId = charaParam.characterId;
		Player.CharacterModel charaModel = contentManager.lendCharacterModel(characterId, transform) as Player.CharacterModel;
	  
		// ノット
		TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = charDataMgr.getTopKnotInfo(charaParam.topKnotId);
		if(topKnotInfo != null && charaModel != null) {
			// ノットプレハブの取得
			if(charaResHdl.topResHdl != null) {
				GameObject topKnotPrefab = resMgr.getAsset<GameObject>(charaResHdl.topResHdl, topKnotInfo.topKnotPrefab);
				charaModel.changeTopKnot(topKnotPrefab,	topKnotInfo.rodEnable);
			}
		}
		
		dst.charaModel = charaModel;
	}

	/// <summary>
	/// The effects are borrowed from ContentManager for each player, and entryMoveScene returns
	/// them through detachEffects.
	/// </summary>
	virtual protected void createPlayerEffects(ref AbstractCreateBattleState.PlayerInstances dst, MoveSceneParam.CharacterParam charaParam, CharacterInfoDataTable.CharacterInfoData charaInfo, CharacterStatusDataTable.CharacterStatusData charaStatus) {
		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance(); 
		var effects = contentManager.lendPlayerEffects(transform) as Player.CommonEffects;
		dst.playerEffects = effects;
	}

	/// <summary>
	/// Borrows a second character model for the cart rider and reads the cart prefab and animator
	/// from the common battle pack. The appear effect comes from the common pack. With no character
	/// info it logs a warning and leaves dst unchanged.
	/// </summary>
	virtual protected void createRevengeCartInfo(ref RevengeCart.Info dst, MoveSceneParam.CharacterParam charaParam, CharacterInfoDataTable.CharacterInfoData charaInfo, CharaResHdl charaResHdl) {
		if (charaInfo == null) {
			UnityUtil.logWarning("ヌルです。");
			return;
		}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();
		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();

		// キャラ
		CharacterDataManager.CharacterID characterId = charaParam.characterId;

		// 車
		GameObject cartPrefab = resMgr.getAsset<GameObject>(comBattleResHdl, charaInfo.revengeCartPrefab);
		Player.CharacterModel cartModel = contentManager.lendCharacterModel(characterId, transform) as Player.CharacterModel;
		RuntimeAnimatorController animController = resMgr.getAsset<RuntimeAnimatorController>(comBattleResHdl, charaInfo.revengeCartAnimator);

		// 登場エフェクト
		GameObject appearEff = resMgr.getAsset<GameObject>(comResHdl, "eff_get000");
		
		// ノット
		TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = charDataMgr.getTopKnotInfo(charaParam.topKnotId);
		if(topKnotInfo != null && cartModel != null) {
			GameObject topKnotPrefab = resMgr.getAsset<GameObject>(charaResHdl.topResHdl, topKnotInfo.topKnotPrefab);
			bool isRodEnable = topKnotInfo.rodEnable;
			cartModel.changeTopKnot(topKnotPrefab, isRodEnable);
		}

		dst.voice = charDataMgr.getCharacterVoice(charaInfo.charKey);
		dst.resources = new RevengeCart.Resources() {
			cart = cartPrefab,
			model = cartModel,
			appearEff = appearEff,
			animController = animController,
		};
	}
	
	/// <summary>
	/// Asks the derived class for the cockpit icon name, then fetches the main icon and its
	/// dead-state variant for the slot's character. resultIcon is not set here.
	/// </summary>
	virtual protected void createUIInfo(ref UIResource dst, MoveSceneParam.CharacterParam charaParam, CharacterInfoDataTable.CharacterInfoData charaInfo) {
		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance(); 

		// UIリソース
		string iconName = getCharacterCockpitIconName(charaInfo);
		
		CharacterDataManager.CharacterID characterId = charaParam.characterId;
		Sprite uiMainIcon = contentManager.getCharacterIcon(characterId, iconName);
		Sprite uiDeadIcon = contentManager.getCharacterIcon(characterId, iconName + DEADH_ICON_POST_FIX);

		dst.mainIcon = uiMainIcon;
		dst.deadIcon = uiDeadIcon;
	}
	protected abstract void	setupUI (UIResource[] uiResources);
	protected abstract string getCharacterCockpitIconName(CharacterInfoDataTable.CharacterInfoData characterInfo);

	//-------------------------------------
	// 環境シーンの開始と終了
	//-------------------------------------
    /// <summary>
    /// ゲームシーンのUnload、Endとはタイミングが違う為、
    /// ゲームシーンの中だけのシーンをUnloadする場合は、こちらを使う。
    /// </summary>
	protected void startUnloadEnvScene() {
		// Only starts the unload. isUnloadedEnvScene reports whether it has finished, and nothing
		// happens when no environment scene handle is held.
		if(_mapEnvInfo.sceneHdl == null) {	return;	}

		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if(gameSceneMgr == null) {	return;	}
		
		gameSceneMgr.unload(_mapEnvInfo.sceneHdl);
	}

	/// <summary>
	/// 環境シーンの非同期アンロード終了
	/// </summary>
	protected bool isUnloadedEnvScene() {
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if (gameSceneMgr == null)				{	return false;	}
		
		return gameSceneMgr.isUnloaded(_mapEnvInfo.sceneHdl);
	}
	
	/// <summary>
	/// 環境シーンの終了時処理
	/// </summary>
	protected void endUnloadEnvScene() {
		// 念のため、環境シーンデータのクリア
		_mapEnvInfo.reset();
	}

	/// <summary>
	/// 環境シーンの非同期ロードの開始
	/// </summary>
	protected void startLoadEnvScene(string packName, string fileName) {
		// Replaces _mapEnvInfo with the new names and handle. When GameSceneManager is missing,
		// the old info is kept.
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if(gameSceneMgr == null) {	return;	}
		
		_mapEnvInfo = new EnvSceneInfo {
			packName = packName,
			fileName = fileName,
			sceneHdl = gameSceneMgr.loadAdditive(new GameSceneManager.LoadAdditiveSceneInfo {
				packName = packName,
				fileName = fileName,
			}),
		};
	}

	/// <summary>
	/// 環境シーンの非同期ロード終了
	/// </summary>
	protected bool isLoadedEnvScene() {
		// execLoadCommon calls this every frame, so with no GameSceneManager the load state never
		// advances.
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if (gameSceneMgr == null)				{	return false;	}
		
		return gameSceneMgr.isLoaded(_mapEnvInfo.sceneHdl);
	}
	
	/// <summary>
	/// 環境シーンの終了時処理
	/// </summary>
	protected void endLoadEnvScene() {
		// 参照用カメラ群の数を得る．
		int length = 0;
		
		// ロードされたシーンから背景を取得しておく
		Camera[] envCameras = null;
		
		// Makes the environment scene the active scene. It then looks for a root object with the
		// same name as the scene file, falling back to the first root object, and reads the
		// EnvScene component and its cameras from it.
		if(_mapEnvInfo.sceneHdl != null) {
			GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			gameSceneMgr.setActive(_mapEnvInfo.sceneHdl);
			
			// 配置しているルートの数を取得
			int rootObjCount = gameSceneMgr.getRootObjCount(_mapEnvInfo.sceneHdl);
			
			// 任意のルート配置オブジェクトを取得
			GameObject obj = gameSceneMgr.findRootObj(_mapEnvInfo.sceneHdl, _mapEnvInfo.fileName);
			if(obj == null) {	obj = gameSceneMgr.getRootObj(_mapEnvInfo.sceneHdl, 0);	}
			
			if(obj != null) {
				// 背景物のメインカメラを参照用に取得
				_mapEnvScene = obj.GetComponent<EnvScene>();
				
				if(_mapEnvScene != null) {
					envCameras = _mapEnvScene.cameras;
				}
			}
		}
		
		// 配列サイズの決定
		if(envCameras != null && 0 < envCameras.Length) {
			// The camera array matches the number of environment cameras. For example, 2
			// environment cameras give a _cameras length of 2; none gives a length of 0.
			length = envCameras.Length;
		}

		_cameras = new Camera[length];
		
		// 初期化
		length = 0;
		
		// 背景の登録
		if(envCameras != null) {
			for(int i = 0; i < envCameras.Length; ++i) {
				_cameras[i] = envCameras[i];
				++length;
			}
		}

		// The camera list is passed to the borrowed fire controller every time, so _fire must
		// already be borrowed before this runs.
		_fire.setCameras(_cameras);
	}

    //-------------------------------------
    // ステージ周り
    //-------------------------------------
	/// <summary>
	/// マップデータの非同期ロードの開始
	/// </summary>
	protected void startLoadMapData(string packName, string fileName) {
		// Records the names and starts the pack load. The asset itself is read later, in
		// endLoadMapData.
		startLoadRes(ref _mapDataInfo, packName, fileName);
	}
	
	/// <summary>
	/// マップデータの非同期ロード終了
	/// </summary>
	protected bool isLoadedMapData() {
		return isLoadedRes(_mapDataInfo);
	}
	
	/// <summary>
	/// マップデータのアンロード
	/// </summary>
	protected void unloadMapData() {
		// Unloads the pack if a handle is held, and clears the stored names.
		unloadRes(ref _mapDataInfo);
	}
	
	/// <summary>
	/// マップデータの非同期ロード終了
	/// </summary>
	protected void endLoadMapData() {
		// Reads RuntimeMapData from the loaded pack, then rebuilds the item table from scratch
		// using the map's item masks and the rule flags.
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resMgr == null) {	return;	}
		
		_mapData = resMgr.getAsset<RuntimeMapData>(_mapDataInfo.resHdl, _mapDataInfo.fileName);
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		
		// 各アイテム設定情報を生成
		ItemDataTable itemDataTable = resMgr.getAsset<ItemDataTable>(_comBattleResHdl, "ItemDataTable");
		_itemInfos = new ItemController.ItemInfoTable();
		if(itemDataTable != null) {
			
			bool enableSkull = gameSceneMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.SKULL_ENABLE);
			
			for(int i = 0; i < itemDataTable.itemDataCount; ++i) {
				ItemDataTable.ItemData itemData = itemDataTable.getItemData(i);
				if(itemData == null) {	continue;	}
				
				// マスクで判定
				ItemTypedef.TYPE itemType = itemData.itemType;
				int itemTypeID = (int)itemType;
				// Items are registered only when the map's item mask has that type's bit set.
				if(!_mapData.itemMask.isUp(itemTypeID)) {	continue;	}
				
				// Type value 0 is skipped, and so is SKULL when the SKULL_ENABLE rule is off.
				if((int)itemType ==  0) continue;
				// ドクロアイテムのルールを調べる
				if(!enableSkull && itemType == ItemTypedef.TYPE.SKULL) {	continue;	}
				
				// 既に登録しているやつはダメ
				if(_itemInfos.ContainsKey(itemTypeID)) {	continue;	}
				
				// リソースを取得
				GameObject prefab = resMgr.getAsset<GameObject>(_comBattleResHdl, itemData.prefabName);
				if(prefab == null) {	continue;	}
				
				// データを作る
				uint appearWeight = _mapData.randomItemMask.isUp(itemTypeID) ? itemData.appearanceRatioWeight : 0;
				_itemInfos.add(itemType, new ItemController.ItemInfo(itemType, itemData.isPositive, prefab, appearWeight));
			}
		}
	}

	/// <summary>
	/// マップのリソースの非同期ロードの開始
	/// </summary>
	protected void startLoadMapResData(string packName, string fileName) {
		startLoadRes(ref _mapResDataInfo, packName, fileName);
	}
	
	/// <summary>
	/// マップのリソースの非同期ロード終了
	/// </summary>
	protected bool isLoadedMapResData() {
		return isLoadedRes(_mapResDataInfo);
	}
	
	/// <summary>
	/// マップのリソースォのアンロード
	/// </summary>
	protected void unloadMapResData() {
		unloadRes(ref _mapResDataInfo);
	}

	/// <summary>
	/// ブロックリソースの非同期ロードの開始
	/// </summary>
	protected bool startLoadBlocks() {
		// Does the same job as entryLoadBlock, but takes the file name from _mapResDataInfo and
		// reports the outcome. It returns false without touching _blockResHdls when any input is
		// missing.
		if(!_mapResDataInfo.isValid()) {	return false;	}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		MapResourceData mapResData = resMgr.getAsset<MapResourceData>(_mapResDataInfo.resHdl, _mapResDataInfo.fileName);
		if(mapResData == null) {	return false;	}

		string[] blockPacks = mapResData.blockPackNames;
		if(blockPacks == null) {	return false;	}

		_blockResHdls = new IHandle[blockPacks.Length];

		for(int i = 0; i < blockPacks.Length; ++i) {
			string resPath = blockPacks[i];
			if(string.IsNullOrEmpty(resPath)) {	continue;	}

			_blockResHdls[i] = resMgr.load(resPath);
		}
		return true;
	}

	/// <summary>
	/// ブロックリソースの非同期ロード終了
	/// </summary>
	protected bool isLoadedBlocks() {
		// Returns false when no block handles exist. execLoadBlock does the opposite and advances
		// in that case.
		if(_blockResHdls == null) {	return false;	}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		for(int i = 0; i < _blockResHdls.Length; ++i) {
			if(!resMgr.isLoaded(_blockResHdls[i])) {	return false;	}
		}
		return true;
	}

	/// <summary>
	/// ブロックリソースのアンロード
	/// </summary>
	protected void unloadBlocks() {
		// Unloads each non-null block handle and then drops the array, so a later startLoadBlocks
		// call builds a fresh one.
		if(_blockResHdls == null) {	return;	}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resMgr == null) {	return;	}

		for(int i = 0; i < _blockResHdls.Length; ++i) {
			IHandle hdl = _blockResHdls[i];
			if(hdl == null) {	continue;	}

			resMgr.unload(hdl);
			_blockResHdls[i] = null;
		}
		_blockResHdls = null;
	}

	/// <summary>
	/// 石像リソースの非同期ロードの開始
	/// </summary>
	protected bool startLoadStatues() {
		// Returns false when the map data, the statue table, its data or the map's statue indices
		// are missing. Otherwise it loads a pack for each valid slot and returns true.
		if(_mapData == null) {	return false;	}
		if(_statueDataTable == null) {	return false;	}

		StatueDataTable.StatueData[] statueDatas = _statueDataTable.statueDatas;
		if(statueDatas == null) {	return false;	}

		int[] useStatueIndices = _mapData.useStatueIndices;
		if(useStatueIndices == null) {	return false;	}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		for(int i = 0; i < useStatueIndices.Length; ++i) {
			// 範囲外は除外
			if(!_statueHdls.isValidIndex(i))		{	continue;	}

			// 配置インデックスの取得
			int typeIdx = useStatueIndices[i];
			if(!statueDatas.isValidIndex(typeIdx))	{	continue;	}

			StatueDataTable.StatueData sd = statueDatas[typeIdx];
			_statueHdls[i] = resMgr.load(sd.prefabPackName);
		}
		return true;
	}

	/// <summary>
	/// 石像リソースの非同期ロード終了
	/// </summary>
	protected bool isLoadedStatues() {
		// Slots with no handle are skipped, so an array of all null handles counts as loaded.
		if(_statueHdls == null) {	return false;	}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		for(int i = 0; i < _statueHdls.Length; ++i) {
			IHandle hdl = _statueHdls[i];
			if(hdl == null) {	continue;	}

			if(!resMgr.isLoaded(hdl)) {	return false;	}
		}
		return true;
	}

	/// <summary>
	/// 石像リソースのアンロード
	/// </summary>
	protected void unloadStatues() {
		// Clears the handles but keeps the array itself, so startLoadStatues can fill it again.
		if(_statueHdls == null) {	return;	}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		for(int i = 0; i < _statueHdls.Length; ++i) {
			IHandle hdl = _statueHdls[i];
			if(hdl == null) {	continue;	}

			resMgr.unload(hdl);
			_statueHdls[i] = null;
		}
	}

	/// <summary>
	/// バトルBGMの読み直し
	/// </summary>
	protected void reloadBgm(bool needPopWhenStartLoad, bool popOption, BgmInfo normaBgmInfo, BgmInfo pinchBgmInfo) {
		// Returns without doing anything unless both BGMs have a pack and a file name.
		if(!normaBgmInfo.isValid() || !pinchBgmInfo.isValid()) {	return;	}

		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();

		// 既に同じBGMを読んでいるなら何もしない
		if(_loadRequestSounds != null) {
			// Counts the current request packs that match either new pack. For example, current
			// packs ["se", "bgmA", "bgmB"] with new packs bgmA and bgmB give a count of 2, so the
			// packs already in place are kept and nothing is reloaded.
			int sameCount = 0;
			for(int i = 0; i < _loadRequestSounds.Length; ++i) {
				string packName = _loadRequestSounds[i];
				if(packName != normaBgmInfo.packName && packName != pinchBgmInfo.packName) {	continue;	}
				++sameCount;
			}
			if(sameCount == 2) {	return;	}
		}

		// Pops the current BGM with a 0.5 second fade before its pack is unloaded, but only when
		// the caller asks for it.
		if(needPopWhenStartLoad) {
			soundMgr.popBGM(popOption, 0.5f);
		}

		// 以前のパックを解放
		if(_loadRequestSounds != null) {
			int length = _loadRequestSounds.Length;
			if(0 < length) {
				string[] unloadPacks = new string[length];
				for(int i = 0; i < unloadPacks.Length; ++i) {
					unloadPacks[i] = _loadRequestSounds[i];
				}
				soundMgr.unloadPacks(unloadPacks);
			}
		}

		// Both BGMs were checked at the top of the method, so this count always comes to 2 here.
		int loadSoundCount = 0;
		if(normaBgmInfo.isValid()) {
			++loadSoundCount;
		}
		if(pinchBgmInfo.isValid()) {
			++loadSoundCount;
		}

		_loadRequestSounds = new string[loadSoundCount];
		// Unlike entryLoadCommon, the new wait list has no slot for the common SE pack, so
		// isLoadedSoundPacks then waits only for the two BGM packs.
		_loadWaitSounds = new string[loadSoundCount];

		int idx = 0;
		if(normaBgmInfo.isValid() && _loadRequestSounds.isValidIndex(idx) && _loadWaitSounds.isValidIndex(idx)) {
			_loadRequestSounds[idx] = normaBgmInfo.packName;
			_loadWaitSounds[idx] = normaBgmInfo.packName;
			++idx;
			_normalBgmName = normaBgmInfo.fileName;
		}
		else {
			_normalBgmName = string.Empty;
		}

		if(pinchBgmInfo.isValid() && _loadRequestSounds.isValidIndex(idx) && _loadWaitSounds.isValidIndex(idx)) {
			_loadRequestSounds[idx] = pinchBgmInfo.packName;
			_loadWaitSounds[idx] = pinchBgmInfo.packName;
			++idx;
			_pinchBgmName = pinchBgmInfo.fileName;
		}
		else {
			_pinchBgmName = string.Empty;
		}

		// ロードリクエスト
		soundMgr.loadPacks(_loadRequestSounds);
	}

	/// <summary>
	/// サウンドパックの読み込み終了
	/// </summary>
	protected bool isLoadedSoundPacks() {
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if(soundMgr == null) {	return false;	}

		// Returns false when SoundManager is missing. Otherwise it checks the current wait list,
		// so it follows whichever list was built last.
		return soundMgr.isLoadedPack(_loadWaitSounds);
	}

	/// <summary>
	/// キャラリソースの読み直し
	/// 同じノットのリソースは使い回す
	/// </summary>
	protected void reloadCharacters() {
		// Rebuilds the top-knot handles from the current character parameters, reusing handles
		// whose top-knot ID was already loaded. For example, old slots [K1, K2] and new slots [K2,
		// K3]: slot 0 takes the K2 handle, slot 1 loads K3, and K1 is unloaded at the end.
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();

		CharaResHdl[] oldResHdls = _charaResHdls;
		_charaResHdls = new CharaResHdl[_player.playerMax];

		MoveSceneParam.CharacterParam[] charaParam = gameSceneMgr.param.characterParams;

		for(int i = 0; i < 8; ++i) {
			if(!charaParam.isValidIndex(i)) {	continue;	}
			if(charaParam[i].controlType != BattleDef.CONTROL_TYPE.PLAYER &&
			   charaParam[i].controlType != BattleDef.CONTROL_TYPE.COM) {	continue;	}

			// キャラID
			CharacterDataManager.CharacterID charaId = charaParam[i].characterId;
			CharacterInfoDataTable.CharacterInfoData charaInfo = charDataMgr.getCharacterInfo(charaId);
			if(charaInfo == null) {	continue;	}

			// キャラ
			string charPackName = string.Empty;
			if(charaInfo != null && !string.IsNullOrEmpty(charaInfo.charPack)) {
				charPackName = charaInfo.charPack;
			}

			// ノットデータの取得
			CharacterDataManager.TopKnotID topKnotId = charaParam[i].topKnotId;
			TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = charDataMgr.getTopKnotInfo(topKnotId);

			// ノット
			string topPackName = string.Empty;
			if(topKnotInfo != null && !string.IsNullOrEmpty(topKnotInfo.topKnotPack)) {
				topPackName = topKnotInfo.topKnotPack;
			}

			// 同じノットが読み込み済みなら使い回す
			int oldIdx = -1;
			if(oldResHdls != null) {
				oldIdx = System.Array.FindIndex(oldResHdls, info => info.topKnotId == topKnotId);
			}

			if(oldResHdls != null && oldResHdls.isValidIndex(oldIdx)) {
				_charaResHdls[i] = oldResHdls[oldIdx];
				// The reused old entry is reset right away, so FindIndex cannot hand the same
				// handle to a second slot, and the cleanup below does not unload it.
				oldResHdls[oldIdx].reset();
			}
			else {
				_charaResHdls[i] = new CharaResHdl {
					topKnotId = topKnotId,
					topResHdl = string.IsNullOrEmpty(topPackName) ? null : resMgr.load(topPackName),
				};
			}
		}

		// 使われなかったリソースを解放
		if(oldResHdls != null) {
			// Every old entry still holding a handle was not reused, so it is unloaded here.
			for(int i = 0; i < oldResHdls.Length; ++i) {
				if(oldResHdls[i].topResHdl != null) {
					resMgr.unload(oldResHdls[i].topResHdl);
				}
				oldResHdls[i].reset();
			}
		}
	}

	/// <summary>
	/// キャラリソースの読み込み終了
	/// </summary>
	protected bool isLoadecCharacters() {
		// Returns true only when every non-null top-knot handle has finished loading. Slots
		// without a handle count as ready.
		if(_charaResHdls == null) {	return false;	}

		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resMgr == null) {	return false;	}

		for(int i = 0; i < _charaResHdls.Length; ++i) {
			IHandle hdl = _charaResHdls[i].topResHdl;
			if(hdl != null && !resMgr.isLoaded(hdl)) {	return false;	}
		}
		return true;
	}

	/// <summary>
	/// ダミーカメラの表示切り替え
	/// </summary>
	protected void setDummyCameraActive(bool isActive) {
		// Skips SetActive when the object is missing or already in the requested state.
		if(_dummyCamera == null || _dummyCamera.activeSelf == isActive) {	return;	}

		_dummyCamera.SetActive(isActive);
	}

	/// <summary>
	/// リソースの非同期ロードの開始
	/// </summary>
	private void startLoadRes(ref ResourceInfo resInfo, string packName, string fileName) {
		// With no ResourceManager, resInfo is left untouched and no load starts.
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resMgr == null) {	return;	}
		
		resInfo = new ResourceInfo {
			packName = packName,
			fileName = fileName,
			resHdl = resMgr.load(packName),
		};
	}
	
	/// <summary>
	/// マップのリソースの非同期ロード終了
	/// </summary>
	private bool isLoadedRes(ResourceInfo resInfo) {
		// Reports whether the handle in the given info has finished loading, as judged by
		// ResourceManager. It returns false when ResourceManager is missing.
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resMgr == null) {	return false;	}
		
		return resMgr.isLoaded(resInfo.resHdl);
	}
	
	/// <summary>
	/// マップのリソースの終了時処理
	/// </summary>
	private void unloadRes(ref ResourceInfo resInfo) {
		// Unloads the pack and resets the whole info, names included, so isValid becomes false
		// afterwards.
		if(resInfo.resHdl == null) {	return;	}
		
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resMgr == null || resInfo.resHdl == null) {	return;	}
		
		resMgr.unload(resInfo.resHdl);
		resInfo.reset();
	}

    //-------------------------------------
    // 派生ステージ毎に読み込んで置くと良い物
    //-------------------------------------
    /// <summary>
    /// 読みたいサウンドをアセットとして入れておく。
    /// ロードフェーズに入る時に、そのタイミングで参照するのがパスのみでキャッシュ下ためのも。
    /// </summary>
    virtual protected string[] getCustomSoundPackNames() {
        // Derived classes return extra sound packs to load with the scene. The default of null
        // adds none.
        return null;
    }

	/// <summary>
	/// Resets the camera parameters, then moves the camera to its start position around the map
	/// center.
	/// </summary>
	protected void cameraMoveToStartPos() {
		if (_map == null) {
			return;
		}
		_camera.restCameraParams();
		_camera.moveToStartPos(_map.center);
	}

	//! 開始位置のシャッフル
	protected void initStartPoints( ref RuntimeMapData.PlayerStartPointData[] startPoints ) {
		// With the USE_DEFAULT_START_POINT rule off, the first playerCount points are shuffled.
		// Afterwards, the active points are moved to the slots of players that exist, filling from
		// the back.
		if (startPoints == null) {
			return;
		}

		// Requires initPlayerIndices to have run already, because playerIndices is null until
		// then.
		int playerCount = this.playerIndices.Length;

		// ルールの値を参照して、シャッフルするか判定
		if(!SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_DEFAULT_START_POINT)) {
			// シャッフル
			for(int i = 0; i < playerCount; ++i) {
				if(!startPoints.isValidIndex(i)) {	continue;	}
				
				RuntimeMapData.PlayerStartPointData tmpData = startPoints[i];
				// Each slot below playerCount is swapped with a random slot below both playerCount
				// and the start point count.
				// Only the first playerCount start points are shuffled. The draw is not a uniform
				// permutation, but every result is reachable.
				int rndIdx = SingletonBase<RandomManager>.getInstance().range(0, Mathf.Min(playerCount, startPoints.Length));
				
				startPoints[i] = startPoints[rndIdx];
				startPoints[rndIdx] = tmpData;
			}
		}
		
		// 設定が足りない分はけします．（うしろからシフト）
		// 設定数より多い分は設定情報を繰り返し利用する．元は前から、マップ情報はすでにシャッフルされている
		// 必要ロード数の親はプレイヤ数(playerMax)
		int startPIdx = playerCount - 1;
		for(int i = (player.playerMax - 1); -1 < i; --i) {
			// プレイヤいねーわ
			if(player.getPlayer(i) == null) {	continue;	}
			//  配列外
			if(!startPoints.isValidIndex(i)) {	continue;	}
			// 配列外
			if(!startPoints.isValidIndex(startPIdx)) {	continue;	}

			startPoints[i] = startPoints[startPIdx];
			--startPIdx;
		}
	}

	/// <summary>
	/// ポーズ清華
	/// </summary>
	virtual protected void pause() {
		// ステートを更新 
		_player.pause();
		// Pauses the owned controllers, then the borrowed ones. resume undoes this in exactly the
		// reverse order.
		_block.pause();
		_instant.pause();
		if(_bomb != null) _bomb.pause();
		if(_fire != null) _fire.pause();
		if(_item != null) _item.pause();
	}
	
	/// <summary>
	/// ポーズ解除
	/// </summary>
	virtual protected void resume() {
		// ステートを更新 
		if(_item != null) _item.resume();
		if(_fire != null) _fire.resume();
		if(_bomb != null) _bomb.resume();
		_instant.resume();
		_block.resume();
		_player.resume();
	}

	/// <summary>
	/// プレイヤインデックスの初期化
	/// </summary>
	protected void initPlayerIndices () {
		// Builds the list of PLAYER and COM slots in slot order, and a list of the PLAYER slots
		// that may pause. Example: playerCount 3, npcCount 1, slots PLAYER, COM, PLAYER give
		// playerIndices [0, 1, 2] and pause players [0, 2]. This needs at least eight character
		// entries, and at most playerCount PLAYER or COM slots.
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// プレイヤ数
		int playerCount = gameSceneMgr.param.playerCount;
		int npc = gameSceneMgr.param.npcCount;
		int enablePlayerSize = playerCount - npc;
		// With no human players, the pause array stays null and PLAYER slots are skipped when
		// filling it.
		if(0 < enablePlayerSize) {
			// 配列生成
			this._enablePausePlayers = new int[enablePlayerSize];
		}

		// キャラ情報
		MoveSceneParam.CharacterParam[] charaParam = gameSceneMgr.param.characterParams;

		// プレイヤ毎の画面インデックス
		this._playerIndices = new int[playerCount];

		// プレイヤインデックス初期化
		int pIdx = 0;
		int enableIdx = 0;
		for(int i = 0; i < 8; ++i) {
			// 正常でないやつは無視
			switch(charaParam[i].controlType) {
			case BattleDef.CONTROL_TYPE.PLAYER:
				if (this._enablePausePlayers != null) {
					this._enablePausePlayers[enableIdx] = i;
					++enableIdx;
				}
				this._playerIndices[pIdx] = i;
				++pIdx;
				break;
			case  BattleDef.CONTROL_TYPE.COM:
				this._playerIndices[pIdx] = i;
				++pIdx;
				break;
			}
		}
	}

	/// <summary>
	/// Needs all three borrowed controllers to be present. Each one sets itself up for battle, in
	/// the order bomb, item, fire.
	/// </summary>
	protected void setupBattle() {
		// ステージを作成
		_bomb.setupBattle();
		_item.setupBattle();
		_fire.setupBattle();//爆弾アイテムは含む
	}

	/// <summary>
	/// Tells the item controller the battle has started and sets NetworkManager's in-battle flag.
	/// notifyEndBattleToControllers clears that flag again.
	/// </summary>
	protected void notifyStartBattleToControllers() {
		_item.startBattle();
		SingletonBaseWithGameObject<NetworkManager>.getInstance().notifyInBattle(true);
	}

	protected void notifyEndBattleToControllers() {
		_item.endBattle();
		SingletonBaseWithGameObject<NetworkManager>.getInstance().notifyInBattle(false);
	}
	
	/// <summary>
	/// 任意のプレイヤでランダムに任意のボイスタイプで行う
	/// </summary>
	protected void playPlayerVoiceRandom(Player.VOICE_TYPE voiceType, Bit8 targetPlayers) {
		// Collects the slots whose bit is set and whose player exists and is alive, then picks one
		// of them at random to speak. Example: bits set for slots 1 and 3, with slot 3 dead, means
		// slot 1 always plays. With no eligible players, nothing plays.
		int targetPlayerCount = 0;
		for(int i = 0; i < _tmpPlayerIndices.Length && i < this.player.playerMax; ++i) {
			if(!targetPlayers.isUp(i))	{	continue;	}
			Player player = this.player.getPlayer(i);
			if(player == null)	{	continue;	}
			if(player.isDead)	{	continue;	}

			_tmpPlayerIndices[targetPlayerCount] = i;
			++targetPlayerCount;
		}

		if(targetPlayerCount <= 0)	{	return;	}

		int rndIdx = Random.Range(0, targetPlayerCount);
		Player playSePlayer = this.player.getPlayer(_tmpPlayerIndices[rndIdx]);
		if(playSePlayer != null) {
			playSePlayer.playVoice(voiceType);
		}
	}

	/// <summary>
	/// SEの再生：操作SE専用
	/// </summary>
	protected int playSe(string seLabel) {
		// Returns SoundManager's instance ID. stopSe needs this ID to stop the same sound.
		return SingletonBaseWithGameObject<SoundManager>.getInstance().play(seLabel);
	}

	/// <summary>
	/// SEの停止：操作SE専用
	/// </summary>
	protected void stopSe(int instanceId, float fade = -1f) {
		// The default fade of -1 is passed on to SoundManager unchanged.
		SingletonBaseWithGameObject<SoundManager>.getInstance().stop(instanceId, fade);
	}

	/// <summary>
	/// シーンを閉じる
	/// </summary>
	virtual protected void closeScene() {
		// Starts a 0.5 second fade close with false as the last argument. execFadeOut waits for
		// this fade to finish.
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if(gameSceneMgr == null) {	return;	}
		
		gameSceneMgr.close(SceneTransition.TransitionType.FADE, 0.5f, false);
	}
	
	/// <summary>
	/// プレイヤの状態メッセージ
	/// </summary>
	protected abstract void onPerformanceChanged(MessageReciever.PERFORMANCE mode);

	/// <summary>
	/// Holds the texture limit saved in steamInitShadowSetting, which mainDestroySteam writes back.
	/// </summary>
	private int steamMasterTextureLimit;
	private void steamInitShadowSetting() {
		steamMasterTextureLimit = QualitySettings.masterTextureLimit;

		SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData systemData = saveDataMgr.systemData;

		systemData.applySteamSettings( SaveDataManager.SystemData.APPLY_STEAM_SETTING_FLAG.TEXTURE_QUALITY | SaveDataManager.SystemData.APPLY_STEAM_SETTING_FLAG.SHADOW, true);
	}

	/// <summary>
	/// Maps each block material whose _GlossMapScale was changed to its original value. Because the
	/// materials are shared, the change affects every renderer that uses them until
	/// mainDestroySteam restores the values.
	/// </summary>
	private Dictionary<Material, float> _matParam;

	private void steamChangeBlockMaterial() {
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		int worldNum = gameSceneMgr.param.mapParam.storyMapId.worldId;

		// どちらかでも無効なら終わり
		SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData systemData = saveDataMgr.systemData;
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		
		if(systemData == null || resMgr == null) {	return;	}
	
		_matParam = new Dictionary<Material, float>();

		if(_blockResHdls == null) {	return;	}

		float val = 1f;
		// The target value is 0.5 when setting 5 reads 0, and 1 otherwise.
		int getSetting = systemData.getSteamSettingAt(5);

		if (getSetting == 0) {
			val = 0.5f;
		}

		// Only prefabs with these exact asset names are looked up in each block pack. The material
		// on each prefab's renderer is the one adjusted.
		string[] matName = new string[]{
			"mg000_gimmick_shaft_A_body_up",
			"mg000_gimmick_shaft_A_switch_body",
			"mb006_black_05_SoftBlock_A",
		};


		foreach (var handle in _blockResHdls) {
			if (handle != null) {
				foreach (string name in matName) {
					GameObject go = resMgr.getAsset<GameObject>(handle, name);
					if(go != null) {
						Material mat = go.GetComponent<Renderer>().sharedMaterial;
						if (mat != null && mat.HasProperty("_GlossMapScale")) {
							float oldVal = mat.GetFloat("_GlossMapScale");
							// The original value is recorded only when a change is made. If the
							// same material turns up again, it already holds the new value, so the
							// first recorded original is kept.
							if (oldVal != val) {
								_matParam[mat] = oldVal;
								mat.SetFloat("_GlossMapScale", val);
							}
						}
					}
				}
			}
			
		}
	}


	private void steamUpdateShadowDistance() {
		SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData systemData = saveDataMgr.systemData;

		int getSetting = systemData.getSteamSettingAt(4);

		// Only when setting 4 reads 1 is the shadow distance adjusted to follow the players each
		// frame.
		if (getSetting == 1) {
			// シャドウ用のステージサイズをプレイヤ貸地帯から導く
			const float oldShadowDistance = 0.05f;
			int playerMax = _player.playerMax;
			
			float charactorCount = 0f;
			Vector3 bounds = Vector3.zero;
			
			// Averages the positions of the existing, living players. If none are alive, the
			// shadow distance is left as it is.
			for (int i = 0; i < playerMax; ++i) {
				Player player = _player.getPlayer(i);
				if(player != null && !_player.isPlayerDead(i)) {
					bounds += player.pos;
					charactorCount++;
				}
			}

			if(charactorCount != 0f) {
				const float shadowRatio = 1.2f;

				bounds /= charactorCount;
			
				if (_cameras != null && 0 < _cameras.Length && _cameras[0] != null) {
					const float min = 10.0f;
					const float max = 100.0f;

					float shadowDistance = QualitySettings.shadowDistance;
					// The target distance is 1.2 times the distance from the first camera to the
					// players' average position. It grows at once but shrinks by at most 0.05 per
					// frame, then is clamped to 10 to 100. For example, current 40 and target 30
					// give 39.95; target 150 gives 100.
					float length = (_cameras[0].transform.position - bounds).magnitude * shadowRatio;
					float dot = Vector3.Dot (Vector3.down, _cameras[0].transform.forward);

					if(length != shadowDistance) {
						if(length > shadowDistance) {
							shadowDistance = length;
						}
						else {
							shadowDistance = Mathf.Max(length, shadowDistance - oldShadowDistance);
						}

						QualitySettings.shadowDistance = Mathf.Clamp(shadowDistance, min, max);
					}
				}
			}
		}
	}

	/// <summary>
	/// Writes back the texture limit, re-applies the saved shadow setting, and restores every
	/// recorded gloss value. The gloss values are restored only when SaveDataManager is present.
	/// </summary>
	private void mainDestroySteam() {
		QualitySettings.masterTextureLimit = steamMasterTextureLimit;

		SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		if(saveDataMgr != null) {
			SaveDataManager.SystemData systemData = saveDataMgr.systemData;
			systemData.applySteamSettings(SaveDataManager.SystemData.APPLY_STEAM_SETTING_FLAG.SHADOW, false);
			if (_matParam != null) {
				foreach (var pair in _matParam) {
					pair.Key.SetFloat("_GlossMapScale", pair.Value);
				}
			}
		}
	}

	/// <summary>
	/// Resizes the render texture to the current screen size, and takes its anti-aliasing level
	/// from the saved system settings when SaveDataManager is present.
	/// </summary>
	protected void steamChangeRenderTargetState(RenderTexture rt) {
		rt.width = Screen.width;
		rt.height = Screen.height;
		
		SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		if(saveDataMgr != null) {
			rt.antiAliasing = saveDataMgr.systemData.getSteamAntiAliasing();
		}
	}
}
