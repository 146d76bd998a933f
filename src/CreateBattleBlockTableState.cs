/*
 * Turns a battle map's resource type list into one BlockController.RendererInfo per entry, then
 * asks the BlockController to build its block table from them. setParams must supply the resource
 * handles, map data and block objects before the machine runs. The states run in order: INIT,
 * collecting resources, creating blocks, then END. The collect entry checks every input, sizes
 * _rendererInfos, computes the map bounds and loads the shared tables. Its execute step then fills
 * the array a slice per call under the time limit, resuming from _tmpCounter. Block entries and
 * statue entries are filled by separate helpers that share _bounds.
 */
using UnityEngine;

// ブロックテーブルの作成
public class CreateBattleBlockTableState : AbstractCreateBattleState
{
  // 構造
  public struct ResourceInfo
  {
    public IHandle comResHdl;
    public IHandle comBattleResHdl;
    public IHandle mapResDataResHdl;
    /// <summary>
    /// blockResHdls is indexed by a map resource's packIndex. statueResHdls is read at the same
    /// index as mapData.useStatueIndices.
    /// </summary>
    public IHandle[] blockResHdls;
    public IHandle[] statueResHdls;
    public RuntimeMapData mapData;
    public StatueDataTable statueDataTable;
  }

  // 構造
  public struct BlockInfo
  {
    public UnityEngine.GameObject mapRoot;
    public BlockController block;
    /// <summary>
    /// pressure is optional. When it is null, no pressure drop is initialised and PRESSURE resource
    /// types get no renderer info.
    /// </summary>
    public PressureDrops.AbstractDrop pressure;
    public PressureDrops.StartDrop startDrop;
  }

  // ステートの名前リスト
  private struct STATE
  {
    public const string INIT = "init";
    public const string CREATE_BLOCK_TABLE = "createBlockTable";
    public const string COLLECT_BLOCK_RESOURCES = "collectBlockResources";
    public const string CREATE_BLOCK = "createBlock";
    public const string END = "end";
  }

  // ステートの名前
  public const string DEFAULT_STATE_NAME = "createBattleBlock";

  // リソース情報
  private ResourceInfo _resourceInfo = default(ResourceInfo);
  // バトルブロック情報
  private BlockInfo _blockInfo = default(BlockInfo);

  // マップリソースデータ
  private MapResourceData _mapResData;
  // ギミックデータテーブル
  private GimmickDataTable _gimmickDataTable;

  // ブロック共通データテーブル
  private BlockCommonDataTable _blockCommonDataTable;


  // 管理外のカウンタ
  private int _tmpCounter;

  //--------------------------------------------------------------

  // ブロックリソース情報
  private BlockController.RendererInfo[] _rendererInfos;
  // バウンド
  private Bounds _bounds = default(Bounds);

  //==============================================================
  // パブリック関数
  //==============================================================

  // コンストラクタ
  public CreateBattleBlockTableState()
  {
  }

  //--------------------------------------------------------------

  // パラメータの設定
  public void setParams(ResourceInfo resourceInfo, BlockInfo battleInfo)
  {
    // Both parameters are read from the collect entry onward, so this must be called before the
    // machine reaches that state.
    _resourceInfo = resourceInfo;
    _blockInfo = battleInfo;
  }

  //==============================================================
  // プロテクトオーバーライド関数
  //==============================================================

  // ステート配列の取得
  protected override IFsmState[] getStates()
  {
    // Only these four states are registered, and fsm.next() steps through them in this array
    // order.
    return new IFsmState[] {
      new FsmState(
        AbstractFsmState.INIT_STATE_NAME
      ),
      new FsmState(
        STATE.COLLECT_BLOCK_RESOURCES,
        new FsmState.Entry(entryCollectBlockResources),
        new FsmState.Execute(execCollectBlockResources)
      ),
      new FsmState(
        STATE.CREATE_BLOCK,
        null,
        new FsmState.Execute(execCreateBlock)
      ),
      new FsmState(
        AbstractFsmState.END_STATE_NAME
      ),
    };
  }

  //--------------------------------------------------------------

  // ブロックリソースの収集
  private void entryCollectBlockResources(FsmSystem fsm)
  {
    ResourceManager resMng = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    // リソースが準備できていない時は終了（リソースリストが空でも終了）
    RuntimeMapData mapData = _resourceInfo.mapData;
    // Each missing prerequisite calls fsm.next() and returns before _tmpCounter is reset, handing
    // control on instead of collecting.
    if (mapData == null) { fsm.next(); return; }
    IHandle resHdl = _resourceInfo.comResHdl;
    if (resHdl == null) { fsm.next(); return; }
    IHandle comBattleResHdl = _resourceInfo.comBattleResHdl;
    if (comBattleResHdl == null) { fsm.next(); return; }
    IHandle mapResDataResHdl = _resourceInfo.mapResDataResHdl;
    if (mapResDataResHdl == null) { fsm.next(); return; }
    IHandle[] blockResHdls = _resourceInfo.blockResHdls;
    if (blockResHdls == null) { fsm.next(); return; }
    // マップリソースの取得
    RuntimeMapData.ResourceTypeMetaData[] resMetas = mapData.resourceTypeMetaDatas;
    if (resMetas == null) { fsm.next(); return; }
    // There is one slot per resource type meta, at the same index, each pre-filled by
    // RendererInfo.create(). A type the helpers skip keeps that default.
    _rendererInfos = new BlockController.RendererInfo[resMetas.Length];
    for (int loop = 0; loop < _rendererInfos.Length; loop++) {
      _rendererInfos[loop] = BlockController.RendererInfo.create();
    }
    IntVector3 mapSize = mapData.mapSize;
    Vector3 maxSize = MapUtility.indexToPos(mapSize);
    // The box spans the map from the origin to the position of mapSize, padded by
    // MINIMUM_BOX_SIZE. For example, if indexToPos(mapSize) is (20, 10, 20), the center is (10, 5,
    // 10). Every renderer info built below copies these bounds.
    _bounds = new Bounds(maxSize * 0.5f, maxSize + MapDef.MINIMUM_BOX_SIZE);
    // The drop is sized to the map's three dimensions and given the start drop.
    if (_blockInfo.pressure != null) {
      _blockInfo.pressure.init(mapSize.x, mapSize.y, mapSize.z, _blockInfo.startDrop);
    }
    // マップリソースデータの取得
    _mapResData = resMng.getAsset<MapResourceData>(mapResDataResHdl, mapData.mapResourceFileName);
    if (_mapResData == null) { fsm.next(); return; }
    // ブロック共通データテーブルの取得
    _blockCommonDataTable = resMng.getAsset<BlockCommonDataTable>(comBattleResHdl, "BlockCommonDataTable");
    if (_blockCommonDataTable == null) { fsm.next(); return; }
    // ギミックデータテーブルの取得
    _gimmickDataTable = resMng.getAsset<GimmickDataTable>(comBattleResHdl, "GimmickDataTable");
    if (_gimmickDataTable == null) { fsm.next(); return; }
    // 像リソースデータの取得
    int[] useStatueIndices = mapData.useStatueIndices;
    if (useStatueIndices == null) { fsm.next(); return; }
    IHandle[] statueResHdls = _resourceInfo.statueResHdls;
    if (statueResHdls == null) { fsm.next(); return; }
    StatueDataTable statueDataTable = _resourceInfo.statueDataTable;
    if (statueDataTable == null) { fsm.next(); return; }
    StatueDataTable.StatueData[] statueDatas = statueDataTable.statueDatas;
    if (statueDatas == null) { fsm.next(); return; }
    // カウンタのリセット
    _tmpCounter = 0;
  }

  // ブロックリソースの収集
  private FsmSystem.ACTION execCollectBlockResources(FsmSystem fsm)
  {
    // Relies on the entry having checked mapData and its meta array and having allocated
    // _rendererInfos to match them.
    RuntimeMapData mapData = _resourceInfo.mapData;
    RuntimeMapData.ResourceTypeMetaData[] resourceTypeMetaDatas = mapData.resourceTypeMetaDatas;
    for (; _tmpCounter < resourceTypeMetaDatas.Length; _tmpCounter++) {
      // Stops at the shorter of _rendererInfos and the meta array if their lengths ever differ.
      if (!_rendererInfos.isValidIndex(_tmpCounter)) {
        break;
      }
      MapResourceData.ResourceTypeHandle resourceTypeHdl = resourceTypeMetaDatas[_tmpCounter].resourceTypeHandle;
      // A slot whose handle is invalid keeps its default renderer info.
      if (!resourceTypeHdl.isValid()) {
        continue;
      }
      // The handle decides the helper: statues take their shape from statue data, other types get
      // a box shape from the block common data.
      if (resourceTypeHdl.isStatue) {
        createStatueRendererInfo(resourceTypeMetaDatas[_tmpCounter], ref _rendererInfos[_tmpCounter]);
      } else {
        createBlockRendererInfo(resourceTypeMetaDatas[_tmpCounter], ref _rendererInfos[_tmpCounter]);
      }
      // 生成に掛かっても一定時間を超えたら中断
      if (Time.realtimeSinceStartup >= timeLimit) {
        // The increment is done by hand because returning skips the loop's own increment. For
        // example, if the limit hits while handling index 3, the counter becomes 4, so the next
        // call starts at 4 instead of rebuilding 3.
        _tmpCounter++;
        return FsmSystem.ACTION.END;
      }
    }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  //--------------------------------------------------------------

  // ブロック生成
  private FsmSystem.ACTION execCreateBlock(FsmSystem fsm)
  {
    // Block creation runs in a single call and is not split by the time limit.
    RuntimeMapData mapData = _resourceInfo.mapData;
    if (mapData == null) { fsm.next(); return FsmSystem.ACTION.END; }
    ResourceManager resMng = SingletonBaseWithGameObject<ResourceManager>.getInstance();

    // ブロック生成
    BlockController.CreateInfo info = new BlockController.CreateInfo {
      blocksRoot = _blockInfo.mapRoot.transform,
      rendererInfos = _rendererInfos,
      gimmickDataTable = _gimmickDataTable,
      isClassic = mapData.isClassic,
      dynamicBlockCnt = mapData.dynamicBlockCnt,
      fullVanishEffectPrefab = resMng.getAsset<GameObject>(_resourceInfo.comResHdl, "eff_blc000"),
      halfVanishEffectPrefab = resMng.getAsset<GameObject>(_resourceInfo.comResHdl, "eff_blc001"),
      explosionEffectPrefab = null,
      fallMarkerPrefab = resMng.getAsset<GameObject>(_resourceInfo.comBattleResHdl, "eff_trg000")
    };
    // create receives the whole _rendererInfos array, including default slots for skipped types.
    // The vanish effects come from the common handle and the fall marker from the battle-common
    // handle. explosionEffectPrefab is left null.
    _blockInfo.block.create(info);
    // 完了
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  //==============================================================
  // プライベート関数
  //==============================================================

  // ブロックレンダラー情報の生成
  private bool createBlockRendererInfo(RuntimeMapData.ResourceTypeMetaData resourceTypeMetaData, ref BlockController.RendererInfo result)
  {
    // スタートドロップ専用プールを除去する
    if (_blockInfo.pressure == null) {
      // リソースタイプ名(PRESSURE)でスタートドロップ専用プールか判定する
      string resourceType = MapResourceData.getResourceType(resourceTypeMetaData.resourceTypeHandle);
      // Without a pressure object, a type named PRESSURE is skipped, so the start-drop pool gets
      // no renderer info.
      if (resourceType == "PRESSURE") return false;
    }
    // 形状の確保
    int shapeMax = resourceTypeMetaData.dataCnt;
    // dataCnt becomes shapeMax. A zero or negative count leaves the slot at its default.
    if (shapeMax <= 0) { return false; }
    // リソースデータの取得（wai00）
    MapResourceData.MapObjectPair[] mapRes = _mapResData.mapResources;
    int dataIndex = resourceTypeMetaData.mapResourceDataIndex;
    // mapResourceDataIndex selects this type's entry in the map resource data. An out-of-range
    // index skips the type.
    if (!mapRes.isValidIndex(dataIndex)) { return false; }
    MapResourceData.ResourceInfo mapResInfo = mapRes[dataIndex].value;
    // メイン資源コンテナの取得
    IHandle[] blockResHdls = _resourceInfo.blockResHdls;
    int packIndex = mapResInfo.packIndex;
    // packIndex picks which block resource container holds the prefab. An out-of-range value skips
    // the type.
    if (!blockResHdls.isValidIndex(packIndex)) {
      string resourceType = MapResourceData.getResourceType(resourceTypeMetaData.resourceTypeHandle);
      return false;
    }
    // ブロック共通データの取得
    int blockCommonDataIndex = resourceTypeMetaData.blockCommonDataIndex;
    // The type's common data supplies the box size used for shapeDatas, plus the block property
    // and effect type.
    BlockCommonDataTable.BlockCommonData blockCommonData = _blockCommonDataTable.getData(blockCommonDataIndex);
    // サフィックスリソースコンテナの取得
    IHandle comBattleResHdl = _resourceInfo.comBattleResHdl;
    // ブロック生成情報
    ResourceManager resMng = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    Bit32 mapResFlgs = mapResInfo.mapResFlgs;
    // The prefab and attachPrefab are loaded only when ACTIVE_START_UP is up in mapResFlgs.
    // Otherwise both stay null while the other fields are still filled.
    bool isUpMapResFlag = mapResFlgs.isUp((int)BlockResourceData.ResourceFlag.ACTIVE_START_UP);
    result.resourceInfo = new BlockController.ResourceInfo {
      shapeDatas = BlockShapeData.createBoxShape(blockCommonData.size),
      mapResFlgs = mapResFlgs,
      prefab = isUpMapResFlag ? resMng.getAsset<GameObject>(blockResHdls[packIndex], mapResInfo.prefabPath) : null,
      attachPrefab = isUpMapResFlag ? resMng.getAsset<GameObject>(comBattleResHdl, mapResInfo.attachPrefabPath) : null,
      blockProperty = blockCommonData.blockProperty,
      effectType = blockCommonData.effectType,
      uvAnimDatas = mapResInfo.uvAnimData,
      sortOrder = resourceTypeMetaData.sortOrder,
      resourceTypeHandle = resourceTypeMetaData.resourceTypeHandle
    };
    // The bounds and shape count are written only on success, together with resourceInfo.
    result.bounds = _bounds;
    result.shapeMax = shapeMax;
    return true;
  }

  /// <summary>
  /// This is the statue counterpart of createBlockRendererInfo. It resolves the statue through two
  /// indices and uses the statue's own shape data instead of a box.
  /// </summary>
  private bool createStatueRendererInfo(RuntimeMapData.ResourceTypeMetaData resourceTypeMetaData, ref BlockController.RendererInfo result)
  {
    // 形状の確保
    int shapeMax = resourceTypeMetaData.dataCnt;
    if (shapeMax <= 0) { return false; }
    // リソースタイプハンドル取得
    MapResourceData.ResourceTypeHandle resourceTypeHdl = resourceTypeMetaData.resourceTypeHandle;
    // The handle index goes through useStatueIndices to reach statueDatas. For example, with index
    // 1 and useStatueIndices {4, 7}, statueDatas[7] is used.
    int index = resourceTypeHdl.index;
    // マップデータで使用する像の情報を取得
    RuntimeMapData mapData = _resourceInfo.mapData;
    int[] useStatueIndices = mapData.useStatueIndices;
    if (!useStatueIndices.isValidIndex(index)) { return false; }
    int statueDataIndex = useStatueIndices[index];
    // 像データの取得
    StatueDataTable statueDataTable = _resourceInfo.statueDataTable;
    StatueDataTable.StatueData[] statueDatas = statueDataTable.statueDatas;
    if (!statueDatas.isValidIndex(statueDataIndex)) { return false; }
    // 像データリソースコンテナの取得
    IHandle[] statueResHdls = _resourceInfo.statueResHdls;
    // ブロック生成情報
    ResourceManager resMng = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    // The prefab comes from statueResHdls at the handle index, not at statueDataIndex. The effect
    // type is fixed to NORMAL and no attach prefab is set.
    result.resourceInfo = new BlockController.ResourceInfo {
      shapeDatas = statueDatas[statueDataIndex].blockShapeData.shapeDatas,
      mapResFlgs = statueDatas[statueDataIndex].mapResFlgs,
      prefab = resMng.getAsset<GameObject>(statueResHdls[index], statueDatas[statueDataIndex].prefabName),
      attachPrefab = null,
      blockProperty = statueDatas[statueDataIndex].blockProperty,
      effectType = Block.EFFECT_TYPE.NORMAL,
      uvAnimDatas = statueDatas[statueDataIndex].uvAnimData,
      sortOrder = resourceTypeMetaData.sortOrder,
      resourceTypeHandle = resourceTypeHdl
    };
    // All statue entries share the map-wide bounds, just as block entries do.
    result.bounds = _bounds;
    result.shapeMax = shapeMax;
    return true;
  }
}
