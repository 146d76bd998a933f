/*
 * Runs a grid-based map editor scene: a main state machine first loads the resource manifest and
 * packs, then hands each frame's mouse and keyboard input to whichever tool state is active
 * (selection, brush, eraser, the put tools or attach). Most map edits are recorded as paired do
 * and undo actions in _undoRedoList, which the Z and Y keys step through. SelectionInfo tracks
 * selected map cells with their original material colors, plus selected scene editor objects,
 * which reach it only through the select callbacks registered with the map controller. _clickIndex
 * is the shared anchor cell that moves measure offsets from, and _brush accumulates drag distance
 * for the brush, eraser and attach tools. Editing calls rely on the init state having run, since
 * that state fills the enemy table, the item prefab table and the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MapEditorScene : MonoBehaviour
{
  #pragma warning disable 0618



  #region Varriables

  #region Public Variables
  #region Static
  /// <summary>
  /// Built by executeInitState, mapping each item type to its prefab GameObject from the common
  /// battle pack; it stays null until that state has run and is shared by every instance because it
  /// is static.
  /// </summary>
  public static Hashtable ITEM_PREFAB_TABLE;
  #endregion

  #region Serialized
  #endregion

  #region Const
  /// <summary>
  /// Minimum scaled drag distance the brush and attach tools must cover before they act again; hit
  /// points are scaled by MINIMUM_BOX_SIZE_RATE before distances are measured.
  /// </summary>
  public const float BRUSH_MOVE_LENGTH = 2f;
  /// <summary>
  /// Eraser counterpart of BRUSH_MOVE_LENGTH, slightly shorter, so erasing repeats over a shorter
  /// drag than painting.
  /// </summary>
  public const float ERASER_MOVE_LENGTH = 1.75f;
  /// <summary>
  /// focusToCenter multiplies the largest map extent by this to get the camera distance, so an
  /// extent of 10 gives a target length of 40.
  /// </summary>
  public const float TARGET_LENGTH_MAGNIFICATION = 4f;
  /// <summary>
  /// The zoom axis value is multiplied by this and subtracted from the camera target length, so an
  /// axis value of 0.5 pulls the camera 10 units closer.
  /// </summary>
  public const float TARGET_LENGTH_CHANGE_SPEED = 20f;
  #endregion
  #endregion
  // end Public Variables

  #region Private Variables
  // リソースマネージャ関連
  private IHandle _comResHdl;
  /// <summary>
  /// The three handles are requested in entryInitState, polled in executeInitState and unloaded and
  /// nulled in OnDestroy.
  /// </summary>
  private IHandle _comBattleResHdl;
  /// <summary>
  /// Read from the common battle pack during init; it may remain null or uninitialised, and the
  /// init state carries on without an error in that case.
  /// </summary>
  private EnemyDataTable _enemyDataTable;
  /// <summary>
  /// Passed on to _mapController.init along with the enemy table.
  /// </summary>
  private IHandle _enemyAiResHdl;

  #region Serialized
  /// <summary>
  /// Parent transform handed to the map controller at init.
  /// </summary>
  [SerializeField] private Transform _mapRoot;
  /// <summary>
  /// Hidden in Start and activated only once the init state has its resources loaded.
  /// </summary>
  [SerializeField] private MapEditorUI _mapEditorUI;
  [SerializeField] private IsometricViewCamera _camera;
  /// <summary>
  /// Its first five vertices are rewritten every frame in Update to outline the map bounds.
  /// </summary>
  [SerializeField] private DrawLine _drawLine;
  #endregion
  // end Serialized

  private EditorMapController _mapController = new EditorMapController();
  /// <summary>
  /// Holds both the selected map cells and the selected scene editor objects; edit commands rebuild
  /// it after they run.
  /// </summary>
  private SelectionInfo _selection = new SelectionInfo();
  /// <summary>
  /// Cleared while the cursor is over UI so clicks, drags and zoom don't reach the map behind the
  /// panels.
  /// </summary>
  private bool _enableClick = true;
  /// <summary>
  /// Anchor cell for moves and drags: destinations are computed as offsets from it. INVALID_INDEX
  /// means nothing is anchored; selecting or unselecting a cell overwrites it.
  /// </summary>
  private IntVector3 _clickIndex = MapDef.INVALID_INDEX;
  /// <summary>
  /// Shared by the brush, eraser and attach states; moveLength and beforePos carry drag progress
  /// from one frame to the next.
  /// </summary>
  private BrushInfo _brush = default(BrushInfo);
  /// <summary>
  /// Screen position of the last left press; executeObjectSelecting starts a drag only after the
  /// cursor is at least one pixel away from it.
  /// </summary>
  private Vector3 _clickPoint = Vector3.zero;
  /// <summary>
  /// Every do action passed to doCommand has a matching undo action; createMap and destroyMap clear
  /// the list.
  /// </summary>
  private UndoRedoList _undoRedoList = new UndoRedoList();


  /// <summary>
  /// States are keyed by the MAIN_STATE strings; Update executes it once per frame.
  /// </summary>
  private FsmSystem _mainFsm = new FsmSystem();
  /// <summary>
  /// Used only inside the selection state, which rebuilds it with fresh sub-states every time that
  /// state is entered.
  /// </summary>
  private FsmSystem _subFsm = new FsmSystem();

  /// <summary>
  /// Prefab set handed to _mapController.init.
  /// </summary>
  [SerializeField] private EditorMapController.Prefabs _editorPrefabs = default(EditorMapController.Prefabs);


  #endregion
  // end Private Variables

  #endregion
  // end Varriables



  #region Public API

  #region Structures
  public struct BrushInfo
  {
    /// <summary>
    /// Pallet that the brush or attach tool places; stays the same until another brush is picked.
    /// </summary>
    public MapEditorUI.PALLET_ID palletId;
    /// <summary>
    /// Last hit point seen, already scaled by MINIMUM_BOX_SIZE_RATE, so each frame adds only the
    /// distance moved since then.
    /// </summary>
    public Vector3 beforePos;
    /// <summary>
    /// Collider under the cursor right after the last placement; the brush waits for the threshold
    /// distance only while it is still over this collider.
    /// </summary>
    public Collider beforeObj;
    /// <summary>
    /// Distance travelled since the last action; a press preloads it with the threshold so the
    /// first frame acts at once.
    /// </summary>
    public float moveLength;
  }

  /// <summary>
  /// Keeps selected map cells and selected scene objects apart; each cell's entry in _mapIndices
  /// lines up with its saved colors in _mapColors at the same position.
  /// </summary>
  public class SelectionInfo
  {
    private List<AbstractMapEditorObject> _objects = new List<AbstractMapEditorObject>();
    private List<IntVector3> _mapIndices = new List<IntVector3>();
    /// <summary>
    /// Material colors captured before the green highlight, so unselecting can put back the
    /// originals.
    /// </summary>
    private List<Color[]> _mapColors = new List<Color[]>();

    public SelectionInfo()
    {
    }

    public List<IntVector3> mapIndices
    {
      get
      {
        return _mapIndices;
      }
    }

    public List<AbstractMapEditorObject> objects
    {
      get
      {
        return _objects;
      }
    }

    // 選択オブジェクトがひとつ以上存在するか
    public bool isSelectAny
    {
      get
      {
        // Counts both kinds together, so one selected cell plus one selected object already makes
        // isSelectMultiple true.
        return _mapIndices.Count + _objects.Count > 0;
      }
    }

    // 選択オブジェクトが２つ以上存在するか
    public bool isSelectMultiple
    {
      get
      {
        return _mapIndices.Count + _objects.Count > 1;
      }
    }

    public bool isSelectAnyMapObj
    {
      get
      {
        return _mapIndices.Count > 0;
      }
    }

    public bool isSelectMultipleMapObj
    {
      get
      {
        return _mapIndices.Count > 1;
      }
    }

    public bool isSelectAnyObject
    {
      get
      {
        return _objects.Count > 0;
      }
    }

    public bool isSelectMultipleObject
    {
      get
      {
        return _objects.Count > 1;
      }
    }

    public IntVector3 mapObjFirst
    {
      get
      {
        // Returns INVALID_INDEX when no cell is selected; the arrow-key moves use this as their
        // anchor.
        return _mapIndices.Count > 0 ? _mapIndices[0] : MapDef.INVALID_INDEX;
      }
    }

    public AbstractMapEditorObject objectFirst
    {
      get
      {
        return _objects.Count > 0 ? _objects[0] : null;
      }
    }

    /// <summary>
    /// Compares by IntVector3 equality, so a child cell of a selected object isn't found here;
    /// callers resolve children to their parent first.
    /// </summary>
    public bool isSelectedMapObj(IntVector3 index)
    {
      return _mapIndices.Contains(index);
    }

    public bool isSelectedObject(AbstractMapEditorObject instance)
    {
      return _objects.Contains(instance);
    }

    /// <summary>
    /// Doesn't check for duplicates; selectMapObject checks isSelectedMapObj before it calls this.
    /// </summary>
    public void addMapObj(IntVector3 index, Color[] colors)
    {
      _mapIndices.Add(index);
      _mapColors.Add(colors);
    }

    public void addObject(AbstractMapEditorObject instance)
    {
      _objects.Add(instance);
    }

    public void removeMapObj(IntVector3 index)
    {
      // Looks up the position once and removes from both lists at that position, which keeps
      // indices and colors aligned; an index that isn't selected leaves both lists as they were.
      int rmIdx = _mapIndices.IndexOf(index);
      if (rmIdx < 0)
      {
        return;
      }
      _mapIndices.RemoveAt(rmIdx);
      _mapColors.RemoveAt(rmIdx);
    }

    public void removeObject(AbstractMapEditorObject instance)
    {
      _objects.Remove(instance);
    }

    /// <summary>
    /// Returns false with colors set to null when the index isn't selected.
    /// </summary>
    public bool findMapObjColors(IntVector3 index, out Color[] colors)
    {
      colors = null;

      int rmIdx = _mapIndices.IndexOf(index);
      if (rmIdx < 0)
      {
        return false;
      }
      colors = _mapColors[rmIdx];

      return true;
    }

    /// <summary>
    /// Drops entries without restoring any colors; unselectAllObject restores them cell by cell
    /// through unselectMapObject.
    /// </summary>
    public void clear()
    {
      _mapIndices.Clear();
      _mapColors.Clear();
      _objects.Clear();
    }

    // インデックス配列を作成する
    public IntVector3[] createMapObjIndices()
    {
      // Returns a new array, so callers can loop over it while unselectMapObject removes entries
      // from the list.
      return _mapIndices.ToArray();
    }

    public AbstractMapEditorObject[] createObjectArray()
    {
      return _objects.ToArray();
    }

    // 最小最大のインデックスを算出します
    public void calcMinMaxMapIndex(out IntVector3 min, out IntVector3 max)
    {
      // Starts from the opposite extremes so the first index sets both bounds; with no cells
      // selected the outputs keep these extremes.
      min = new IntVector3(int.MaxValue, int.MaxValue, int.MaxValue);
      max = new IntVector3(int.MinValue, int.MinValue, int.MinValue);
      foreach (var index in _mapIndices)
      {
        min = IntVector3.min(min, index);
        max = IntVector3.max(max, index);
      }
    }
  }


  public EditorMapController mapController
  {
    get
    {
      return _mapController;
    }
  }

  public MapEditorUI.PALLET_ID brushPalletId
  {
    get
    {
      return _brush.palletId;
    }
  }

  public EnemyDataTable enemyDataTable
  {
    get
    {
      return _enemyDataTable;
    }
  }
  #endregion
  // Structures

  #region Functions
  public void createMap(MapData mapData)
  {
    // Clearing the selection first restores highlighted colors before the controller replaces the
    // map; the undo history is cleared because its commands refer to cells of the previous map.
    unselectAllObject();
    _mapController.createMap(mapData);

    _undoRedoList.clear();
  }

  public void destroyMap()
  {
    // Same order as createMap: restore the selection, tear down the map, then drop the history.
    unselectAllObject();
    _mapController.destroyMap();

    _undoRedoList.clear();
  }

  /// <summary>
  /// Lays a flat floor of HARD_A_0_5 blocks facing AXIS_Z_PLUS at y 0, sized from the UI's xSize
  /// and zSize; it bypasses the undo list, so this fill can't be undone.
  /// </summary>
  public void initMap()
  {
    if (_mapEditorUI == null)
    {
      return;
    }
    int xOffsetIndex = 0;
    int zOffsetIndex = 0;
    for (int x = 0; x < _mapEditorUI.xSize; x++)
    {
      for (int z = 0; z < _mapEditorUI.zSize; z++)
      {
        // The offsets are zero, so the floor starts at index (0,0,0); for example xSize 3 and
        // zSize 2 fill the six cells (0,0,0) to (2,0,1).
        var dstIndex = new IntVector3(xOffsetIndex + x, 0, zOffsetIndex + z);
        // Cells outside the controller's valid range are skipped instead of ending the fill.
        if (!_mapController.isValidIndex(dstIndex))
        {
          continue;
        }
        _mapController.addMapObjectInfo(MapEditorUI.PALLET_ID.HARD_A_0_5, dstIndex, MapDef.DIR.AXIS_Z_PLUS);
      }
    }
  }

  public void recreateMap()
  {
    // Unlike createMap this keeps the undo history.
    unselectAllObject();

    _mapController.recreateMap();
  }

  // マップの描画領域表示
  public void setDispArea(bool disp)
  {
    _mapController.setDispArea(disp);
  }

  // カメラターゲットの描画領域表示
  public void setDispCamTarget(bool disp)
  {
    _mapController.setDispCamTargets(disp);
  }

  public void selectBrush(MapEditorUI.PALLET_ID palleId)
  {
    // INVALID means the brush button was released: leave for the selection state only if the brush
    // is the current state, and otherwise do nothing.
    if (palleId == MapEditorUI.PALLET_ID.INVALID)
    {
      if (!_mainFsm.isState("brush"))
      {
        return;
      }
      _mainFsm.setState("selection");
      // Executes the FSM right away instead of waiting for the next Update.
      _mainFsm.execute();
      return;
    }

    // 無効値、もしくはcommonパレット
    if (palleId < 0)
    {
      return;
    }

    // Clearing the selection first restores highlight colors before the tool switches.
    unselectAllObject();
    _brush.palletId = palleId;
    _mainFsm.setState("brush");
    _mainFsm.execute();

  }

  /// <summary>
  /// Entries line up one to one with DEFAULT_PALLET_STATE_INDEX and use the same strings as
  /// MAIN_STATE; for example ENEMY is 2 and maps to "putEnemy". Reordering either list breaks
  /// selectCommonPallet.
  /// </summary>
  public static readonly string[] DEFAULT_PALLET_STATE_TABLE = new string[]{
    "eraser",
    "putPlayer",
    "putEnemy",
    "putBoss",
    "putGoal",
    "putArea",
    "putCamTarget",
    "putEscortTarget",
    "putItemBox",
    "attach",
  };

  // 通常のパレットのステート
  public enum DEFAULT_PALLET_STATE_INDEX
  {
    ERASER,
    PLAYER,
    ENEMY,
    BOSS,
    GOAL,
    AREA,
    CAM_TARGET,
    ESCORT_TARGET,
    ITEM_BOX,
    ATTACH,
  }

  public void selectAttachBrush(MapEditorUI.PALLET_ID palletId)
  {
    // Same release handling as selectBrush, but for the attach state.
    if (palletId == MapEditorUI.PALLET_ID.INVALID)
    {
      if (!_mainFsm.isState("attach"))
      {
        return;
      }
      _mainFsm.setState("selection");
      _mainFsm.execute();
      return;
    }

    // 無効値、もしくはattach以外のパレット
    if (palletId < 0 || 61 <= (int)palletId)
    {
      // Accepts only pallet ids from 0 up to 60; anything outside that range returns with the
      // state unchanged.
      return;
    }

    unselectAllObject();
    _brush.palletId = palletId;
    _mainFsm.setState("attach");
    _mainFsm.execute();
  }

  // 通常のパレットを選択
  public void selectCommonPallet(DEFAULT_PALLET_STATE_INDEX stateIndex, bool selectFlag)
  {
    // Guards the table lookup below against enum values past the table's end.
    if (DEFAULT_PALLET_STATE_TABLE.Length <= (int)stateIndex)
    {
      return;
    }

    // Runs before the toggle check, so turning off a pallet that isn't the current state still
    // clears the selection.
    unselectAllObject();
    if (!selectFlag)
    {
      // Turning a pallet off returns to selection only when that pallet's state is the current
      // one.
      if (!_mainFsm.isState(DEFAULT_PALLET_STATE_TABLE[(int)stateIndex]))
      {
        return;
      }
      _mainFsm.setState("selection");
      _mainFsm.execute();
      return;
    }

    _mainFsm.setState(DEFAULT_PALLET_STATE_TABLE[(int)stateIndex]);
    _mainFsm.execute();
  }

  /// <summary>
  /// Places one object as an undoable command; the undo destroys whatever sits at the index. An
  /// invalid index, such as the INVALID_INDEX the put states get on frames without a click, returns
  /// null and records nothing.
  /// </summary>
  public EditorMapController.AbstractMapObjectInfo addMapObject(IntVector3 index, MapEditorUI.PALLET_ID palletId)
  {
    EditorMapController.AbstractMapObjectInfo info = null;
    if (!_mapController.isValidIndex(index))
    {
      return info;
    }

    _undoRedoList.doCommand(
      ()=> {
        info = _mapController.addMapObjectInfo(palletId, index, MapDef.DIR.AXIS_Z_PLUS);
      },
      ()=> {
        _mapController.destroyMapObject(index);
      }
    );
    // info is whatever the do action stored; it stays null unless doCommand runs that action
    // before returning.
    return info;
  }

  /// <summary>
  /// Replaces an existing block with an attach pallet at the same cell and direction. It needs a
  /// block whose pallet appears in ATTACHABLE_PALLET_TABLE; the undo destroys the new object and
  /// re-adds the original pallet id with the same direction.
  /// </summary>
  public EditorMapController.AbstractMapObjectInfo addAttachMapObject(IntVector3 index, MapEditorUI.PALLET_ID palletId)
  {
    EditorMapController.AbstractMapObjectInfo info = null;
    if (!_mapController.isValidIndex(index))
    {
      return info;
    }

    var placedInfo = _mapController.getMapObjectInfo(index);
    if (placedInfo == null)
    {
      return info;
    }
    if (!placedInfo.isExistObject)
    {
      return info;
    }

    bool isEnableAttach = false;
    // Linear scan: any matching id enables the attach.
    foreach (var id in MapEditorUI.ATTACHABLE_PALLET_TABLE)
    {
      if (placedInfo.palletId == id)
      {
        isEnableAttach = true;
        break;
      }
    }

    if (!isEnableAttach)
    {
      return info;
    }

    var dir = placedInfo.mapObjParams.direction;
    var undoPalletId = placedInfo.palletId;
    // Set before the command so the new object takes the replaced block's resource type, in the
    // same way removeMapObject's undo sets it before adding.
    _mapController.resourceType = placedInfo.resourceType;

    _undoRedoList.doCommand(
      ()=> {
        info = _mapController.addMapObjectInfo(palletId, index, dir);
      },
      ()=> {
        _mapController.destroyMapObject(index);
        _mapController.addMapObjectInfo(undoPalletId, index, dir);
      }
    );
    return info;
  }

  /// <summary>
  /// Deletes the whole multi-cell object that owns the given cell, as an undoable command. The undo
  /// re-adds it at the parent cell as it was: pallet id, direction, resource, item, parameters and
  /// enemy model.
  /// </summary>
  public void removeMapObject(IntVector3 index)
  {
    var info = _mapController.getMapObjectInfo(index);
    if (info == null)
    {
      return;
    }
    if (!info.isExistObject)
    {
      return;
    }
    // A child cell is redirected to its parent, families[0], so the whole object is removed and
    // the undo rebuilds it from the parent.
    if (!info.isParent)
    {
      index = info.families[0];
      info = _mapController.getMapObjectInfo(index);
    }

    // Captured before the command so the undo can rebuild the object after it has been destroyed.
    var dir = info.mapObjParams.direction;
    var palletId = info.palletId;
    var itemType = info.itemType;
    var mapObjParams = info.mapObjParams;
    var resourceType = info.resourceType;

    _undoRedoList.doCommand(
      ()=> {
        _mapController.destroyMapObject(index);
      },
      ()=> {
        _mapController.resourceType = resourceType;
        var restored = _mapController.addMapObjectInfo(palletId, index, dir);
        // The item is created on the rebuilt object before its parameters are reassigned.
        _mapController.createItem(restored, itemType);
        restored.mapObjParams = mapObjParams;
        // The enemy model is restored only when the saved name still exists in the enemy table.
        var enemyData = _enemyDataTable.findByName(mapObjParams.enemyName);
        if (enemyData != null)
        {
          restored.changeModel(enemyData.modelPackName, enemyData.modelFileName);
        }
      }
    );
  }

  // 選択マップオブジェクトをインデックスの増減値に合わせて移動
  public void moveSelectionMapObjectAdditive(IntVector3 addIndex)
  {
    // The destination base is the anchor plus the step; for example anchor (2,0,3) and step
    // (0,1,0) give (2,1,3).
    moveSelectionMapObject(_clickIndex + addIndex);
  }

  // 選択マップオブジェクトを右クリック位置に移動
  public void moveSelectionMapObject(IntVector3 dstBaseIndex)
  {
    // Moving onto the anchor itself is a no-op, which is what happens on mouse release when
    // nothing was dragged.
    if (_clickIndex == dstBaseIndex)
    {
      return;
    }

    // Includes the child cells of each selected object, so multi-cell objects move as a whole.
    var rawSrcIndices = createSelectionMapObjIndicesWithChildren();
    var srcIndices = rawSrcIndices;
    var dstIndices = new IntVector3[srcIndices.Length];
    for (int i = 0, length = dstIndices.Length; i < length; i++)
    {
      // Each cell keeps its offset from the anchor: a cell at (3,0,3) with anchor (2,0,3) and base
      // (5,0,3) goes to (6,0,3).
      var dstIndex = dstBaseIndex + (srcIndices[i] - _clickIndex);
      if (!_mapController.isValidIndex(dstIndex))
      {
        // Any cell out of range aborts the whole move before anything changes or is recorded.
        return;
      }
      // Destinations inside the selection's own source cells are allowed because those cells are
      // vacated by the move; any other occupied cell blocks it.
      if (!Array.Exists(srcIndices, srcIndex => srcIndex == dstIndex))
      {
        if (_mapController.isExistIndex(dstIndex))
        {
          return;
        }
      }
      dstIndices[i] = dstIndex;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        // Moves the cells, then reselects only the parents and snaps their positions back to the
        // grid, since a drag may have left them at an offset visual position.
        _mapController.moveMapObjects(srcIndices, dstIndices);
        for (int i = 0; i < dstIndices.Length; i++)
        {
          var dstIndex = dstIndices[i];
          var info = _mapController.getMapObjectInfo(dstIndex);
          if (!info.isParent)
          {
            continue;
          }
          selectMapObject(dstIndex);
          info.position = MapUtility.indexToPos(dstIndex);
        }
      },
      ()=> {
        unselectAllObject();
        // Mirror of the do action, moving from the destinations back to the sources.
        _mapController.moveMapObjects(dstIndices, srcIndices);
        for (int i = 0; i < srcIndices.Length; i++)
        {
          var srcIndex = srcIndices[i];
          var info = _mapController.getMapObjectInfo(srcIndex);
          if (!info.isParent)
          {
            continue;
          }
          selectMapObject(srcIndex);
          info.position = MapUtility.indexToPos(srcIndex);
        }
      }
    );
  }

  // 選択マップオブジェクトを回転させる
  public void rotationMapObject()
  {
    // Cells that aren't parents are replaced by INVALID_INDEX here, so the command only turns
    // whole objects.
    var indices = _selection.createMapObjIndices();
    for (int i = 0, length = indices.Length; i < length; i++)
    {
      var index = indices[i];
      var info = _mapController.getMapObjectInfo(index);
      if (info != null && info.isParent)
      {
        continue;
      }
      indices[i] = MapDef.INVALID_INDEX;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0, length = indices.Length; i < length; i++)
        {
          var index = indices[i];
          var info = _mapController.getMapObjectInfo(index);
          if (info == null)
          {
            continue;
          }
          if (!info.isParent)
          {
            continue;
          }
          // Turns one step right; if the controller rejects the new direction the object keeps its
          // old one but is still reselected.
          var dir = MapDef.rotateRight(info.mapObjParams.direction, 1);
          if (!_mapController.isValidRotation(index, dir))
          {
            selectMapObject(index);
            continue;
          }
          _mapController.rotationObject(index, dir);
          selectMapObject(index);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0, length = indices.Length; i < length; i++)
        {
          var index = indices[i];
          var info = _mapController.getMapObjectInfo(index);
          if (info == null)
          {
            continue;
          }
          if (!info.isParent)
          {
            continue;
          }
          // The undo turns one step left, with the same validity check as the do action.
          var dir = MapDef.rotateLeft(info.mapObjParams.direction, 1);
          if (!_mapController.isValidRotation(index, dir))
          {
            selectMapObject(index);
            continue;
          }
          _mapController.rotationObject(index, dir);
          selectMapObject(index);
        }
      }
    );
  }

  // マウスカーソルが UI 上にいるときに呼ばれるメソッド
  public void onEnterUI()
  {
    // Called by the UI on hover so map clicks and zoom stop while the pointer is over a panel.
    _enableClick = false;
  }

  // マウスカーソルが UI 上から移動した時に呼ばれるメソッド
  public void onExitUI()
  {
    _enableClick = true;
  }

  /// <summary>
  /// Sets the item on every selected cell as one undoable command. The old values are captured
  /// first, index-aligned with the selection, and if every cell already has the requested type
  /// nothing is recorded.
  /// </summary>
  public void setItemType(ItemTypedef.TYPE itemType)
  {
    if (!_selection.isSelectAnyMapObj)
    {
      return;
    }

    var indices = _selection.createMapObjIndices();
    var beforeItems = new ItemTypedef.TYPE[indices.Length];
    bool isAllItemTypeEqual = true;
    for (int i = 0; i < indices.Length; i++)
    {
      // Goes through the public mapController property, which returns the same controller as
      // _mapController.
      var info = mapController.getMapObjectInfo(indices[i]);
      beforeItems[i] = info.itemType;
      if (info.itemType != itemType)
      {
        isAllItemTypeEqual = false;
      }
    }

    if (isAllItemTypeEqual)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          // Only blocks whose blockProperty has bit 0 set, or item boxes, take an item; others are
          // skipped in both directions and stay unselected afterward.
          if (!info.blockProperty.isUp(0) && info.palletId != MapEditorUI.PALLET_ID.ITEM_BOX)
          {
            continue;
          }
          _mapController.createItem(info, itemType);
          selectMapObject(indices[i]);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          if (!info.blockProperty.isUp(0) && info.palletId != MapEditorUI.PALLET_ID.ITEM_BOX)
          {
            continue;
          }
          // Restores each cell's own earlier item from beforeItems, so a mixed selection gets back
          // its mixed values.
          _mapController.createItem(info, beforeItems[i]);
          selectMapObject(indices[i]);
        }
      }
    );
  }

  /// <summary>
  /// Same capture, compare and command pattern as setItemType, applied to the isItemExclude flag.
  /// </summary>
  public void setItemExclude(bool isItemExclude)
  {
    if (!_selection.isSelectAnyMapObj)
    {
      return;
    }

    var indices = _selection.createMapObjIndices();
    var beforeFlag = new bool[indices.Length];
    bool isAllItemTypeEqual = true;
    for (int i = 0; i < indices.Length; i++)
    {
      var info = mapController.getMapObjectInfo(indices[i]);
      beforeFlag[i] = info.mapObjParams.isItemExclude;
      if (info.mapObjParams.isItemExclude != isItemExclude)
      {
        isAllItemTypeEqual = false;
      }
    }

    if (isAllItemTypeEqual)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          // Unlike setItemType, item boxes get no exception: only blocks with blockProperty bit 0
          // take the flag.
          if (!info.blockProperty.isUp(0))
          {
            continue;
          }
          info.mapObjParams.isItemExclude = isItemExclude;
          selectMapObject(indices[i]);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          if (!info.blockProperty.isUp(0))
          {
            continue;
          }
          info.mapObjParams.isItemExclude = beforeFlag[i];
          selectMapObject(indices[i]);
        }
      }
    );
  }

  /// <summary>
  /// Same pattern again for isDispScopeByRidden, gated on blockProperty bit 1 instead of bit 0.
  /// </summary>
  public void setDispScopeByRidden(bool isDispScopeByRidden)
  {
    if (!_selection.isSelectAnyMapObj)
    {
      return;
    }

    var indices = _selection.createMapObjIndices();
    var beforeFlag = new bool[indices.Length];
    bool isAllItemTypeEqual = true;
    for (int i = 0; i < indices.Length; i++)
    {
      var info = mapController.getMapObjectInfo(indices[i]);
      beforeFlag[i] = info.mapObjParams.isDispScopeByRidden;
      if (info.mapObjParams.isDispScopeByRidden != isDispScopeByRidden)
      {
        isAllItemTypeEqual = false;
      }
    }

    if (isAllItemTypeEqual)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          if (!info.blockProperty.isUp(1))
          {
            continue;
          }
          info.mapObjParams.isDispScopeByRidden = isDispScopeByRidden;
          selectMapObject(indices[i]);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          if (!info.blockProperty.isUp(1))
          {
            continue;
          }
          info.mapObjParams.isDispScopeByRidden = beforeFlag[i];
          selectMapObject(indices[i]);
        }
      }
    );
  }

  // 敵の EnemyData 名を指定して敵モデルを変更する
  public void changeEnemyModel(string enemyName)
  {
    // With an empty selection the loops never run, so the all-equal flag stays true and nothing is
    // recorded.
    var indices = _selection.createMapObjIndices();
    for (int i = 0; i < indices.Length; i++)
    {
      var mapObj = mapController.getMapObjectInfo(indices[i]);
      if (mapObj.palletId != MapEditorUI.PALLET_ID.ENEMY)
      {
        // One non-enemy cell in the selection cancels the whole change before anything is
        // recorded.
        return;   // 敵以外のオブジェクトが含まれている場合、処理しない
      }
    }

    var oldName = new string[indices.Length];
    bool isAllItemTypeEqual = true;
    for (int i = 0; i < indices.Length; i++)
    {
      var info = mapController.getMapObjectInfo(indices[i]);
      oldName[i] = info.mapObjParams.enemyName;
      if (info.mapObjParams.enemyName != enemyName)
      {
        isAllItemTypeEqual = false;
      }
    }

    if (isAllItemTypeEqual)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = mapController.getMapObjectInfo(indices[i]);
          if (!info.isParent)
          {
            continue;
          }

          // A name missing from the table leaves that enemy unchanged and, after
          // unselectAllObject, unselected.
          var enemyData = _enemyDataTable.findByName(enemyName);
          if (enemyData == null)
          {
            continue;
          }
          info.changeModel(enemyData.modelPackName, enemyData.modelFileName);
          info.mapObjParams.enemyName = enemyName;
          selectMapObject(indices[i]);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = mapController.getMapObjectInfo(indices[i]);
          if (!info.isParent)
          {
            continue;
          }

          // The undo looks up each cell's old name, so enemies that had different models get their
          // own models back.
          var enemyData = _enemyDataTable.findByName(oldName[i]);
          if (enemyData == null)
          {
            continue;
          }
          info.changeModel(enemyData.modelPackName, enemyData.modelFileName);
          info.mapObjParams.enemyName = oldName[i];
          selectMapObject(indices[i]);
        }
      }
    );
  }

  // 発生間隔を変更
  public void changeEnemyGateInterval(float interval)
  {
    // No pallet check here: the interval is written to every selected parent, whatever its kind.
    var indices = _selection.createMapObjIndices();
    var oldInterval = new float[indices.Length];
    bool isAllItemTypeEqual = true;
    for (int i = 0; i < indices.Length; i++)
    {
      var info = mapController.getMapObjectInfo(indices[i]);
      oldInterval[i] = info.mapObjParams.enemyGateSpawnInterval;
      // Compared with exact float equality, so only an identical value counts as unchanged.
      if (info.mapObjParams.enemyGateSpawnInterval != interval)
      {
        isAllItemTypeEqual = false;
      }
    }

    if (isAllItemTypeEqual)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = mapController.getMapObjectInfo(indices[i]);
          if (!info.isParent)
          {
            continue;
          }

          info.mapObjParams.enemyGateSpawnInterval = interval;
          selectMapObject(indices[i]);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = mapController.getMapObjectInfo(indices[i]);
          if (!info.isParent)
          {
            continue;
          }

          info.mapObjParams.enemyGateSpawnInterval = oldInterval[i];
          selectMapObject(indices[i]);
        }
      }
    );
  }

  // Enemy Gateが出す敵を変更
  public void changeEnemyGateEnemy(string enemyName)
  {
    // Sets the enemy name spawned by the selected gates, with the same capture and compare pattern
    // as the interval setter.
    var indices = _selection.createMapObjIndices();
    var oldName = new string[indices.Length];
    bool isAllItemTypeEqual = true;
    for (int i = 0; i < indices.Length; i++)
    {
      var info = mapController.getMapObjectInfo(indices[i]);
      oldName[i] = info.mapObjParams.enemyGateEnemyName;
      if (info.mapObjParams.enemyGateEnemyName != enemyName)
      {
        isAllItemTypeEqual = false;
      }
    }

    if (isAllItemTypeEqual)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = mapController.getMapObjectInfo(indices[i]);
          if (!info.isParent)
          {
            continue;
          }

          info.mapObjParams.enemyGateEnemyName = enemyName;
          selectMapObject(indices[i]);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = mapController.getMapObjectInfo(indices[i]);
          if (!info.isParent)
          {
            continue;
          }

          info.mapObjParams.enemyGateEnemyName = oldName[i];
          selectMapObject(indices[i]);
        }
      }
    );
  }

  /// <summary>
  /// Returns true only when a command was recorded, and false for an empty selection or an
  /// unchanged flag; there is no block-property filter, so every selected cell gets the flag.
  /// </summary>
  public bool setShaftExtend(bool isShaftExtend)
  {
    if (!_selection.isSelectAnyMapObj)
    {
      return false;
    }

    var indices = _selection.createMapObjIndices();
    var beforeFlag = new bool[indices.Length];
    bool isAllItemTypeEqual = true;
    for (int i = 0; i < indices.Length; i++)
    {
      var info = mapController.getMapObjectInfo(indices[i]);
      beforeFlag[i] = info.mapObjParams.isShaftExtend;
      if (info.mapObjParams.isShaftExtend != isShaftExtend)
      {
        isAllItemTypeEqual = false;
      }
    }

    if (isAllItemTypeEqual)
    {
      return false;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          info.mapObjParams.isShaftExtend = isShaftExtend;
          selectMapObject(indices[i]);
        }
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; i++)
        {
          var info = _mapController.getMapObjectInfo(indices[i]);
          if (info == null)
          {
            continue;
          }
          info.mapObjParams.isShaftExtend = beforeFlag[i];
          selectMapObject(indices[i]);
        }
      }
    );
    return true;
  }

  // 動く床の移動方向を変更
  public void setMoveFloorRouteDir(EditorMapController.MOVE_FLOOR_ROUTE_DIR_TYPE dir)
  {
    var indices = _selection.createMapObjIndices();
    var beforeDirs = new EditorMapController.MOVE_FLOOR_ROUTE_DIR_TYPE[indices.Length];
    bool isSameValue = true;
    // Snapshot pass: cells whose current route index is past the end of their route list are
    // skipped, leaving beforeDirs at its default for them.
    for (int i = 0; i < indices.Length; ++i)
    {
      var mapObj = mapController.getMapObjectInfo(indices[i]);
      var routeList = mapObj.mapObjParams.moveFloorRoutes;
      if (routeList.Count <= mapObj.mapObjParams.moveFloorRouteIndex)
      {
        continue;
      }
      var route = routeList[mapObj.mapObjParams.moveFloorRouteIndex];
      beforeDirs[i] = route.dir;
      if (beforeDirs[i] != dir)
      {
        isSameValue = false;
      }
    }

    if (isSameValue)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; ++i)
        {
          // Cells that aren't MoveFloorObjectInfo are skipped in both directions.
          var mapObj = _mapController.getMapObjectInfo(indices[i]) as EditorMapController.MoveFloorObjectInfo;
          if (mapObj == null)
          {
            continue;
          }
          var routeList = mapObj.mapObjParams.moveFloorRoutes;
          if (routeList.Count <= mapObj.mapObjParams.moveFloorRouteIndex)
          {
            continue;
          }
          var route = routeList[mapObj.mapObjParams.moveFloorRouteIndex];
          route.dir = dir;
          // The modified route is written back into the list by index so the change is stored in
          // the list and not only in the local copy.
          routeList[mapObj.mapObjParams.moveFloorRouteIndex] = route;
          selectMapObject(indices[i]);
        }
        // Refreshed after the loop so the inspector shows the rebuilt selection's new values.
        _mapEditorUI.refleshInspector(_selection);
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; ++i)
        {
          var mapObj = _mapController.getMapObjectInfo(indices[i]) as EditorMapController.MoveFloorObjectInfo;
          if (mapObj == null)
          {
            continue;
          }
          var routeList = mapObj.mapObjParams.moveFloorRoutes;
          if (routeList.Count <= mapObj.mapObjParams.moveFloorRouteIndex)
          {
            continue;
          }
          var route = routeList[mapObj.mapObjParams.moveFloorRouteIndex];
          route.dir = beforeDirs[i];
          routeList[mapObj.mapObjParams.moveFloorRouteIndex] = route;
          selectMapObject(indices[i]);
        }
        _mapEditorUI.refleshInspector(_selection);
      }
    );
  }

  /// <summary>
  /// Same pattern as setMoveFloorRouteDir, applied to the route's movement value.
  /// </summary>
  public void setMoveFloorRouteMovement(int movement)
  {
    var indices = _selection.createMapObjIndices();
    var beforeMovements = new int[indices.Length];
    bool isSameValue = true;
    for (int i = 0; i < indices.Length; ++i)
    {
      var mapObj = mapController.getMapObjectInfo(indices[i]);
      var routeList = mapObj.mapObjParams.moveFloorRoutes;
      if (routeList.Count <= mapObj.mapObjParams.moveFloorRouteIndex)
      {
        continue;
      }
      var route = routeList[mapObj.mapObjParams.moveFloorRouteIndex];
      beforeMovements[i] = route.movement;
      if (beforeMovements[i] != movement)
      {
        isSameValue = false;
      }
    }

    if (isSameValue)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; ++i)
        {
          var mapObj = _mapController.getMapObjectInfo(indices[i]) as EditorMapController.MoveFloorObjectInfo;
          if (mapObj == null)
          {
            continue;
          }
          var routeList = mapObj.mapObjParams.moveFloorRoutes;
          if (routeList.Count <= mapObj.mapObjParams.moveFloorRouteIndex)
          {
            continue;
          }
          var route = routeList[mapObj.mapObjParams.moveFloorRouteIndex];
          route.movement= movement;
          routeList[mapObj.mapObjParams.moveFloorRouteIndex] = route;
          selectMapObject(indices[i]);
        }
        _mapEditorUI.refleshInspector(_selection);
      },
      ()=> {
        unselectAllObject();
        for (int i = 0; i < indices.Length; ++i)
        {
          var mapObj = _mapController.getMapObjectInfo(indices[i]) as EditorMapController.MoveFloorObjectInfo;
          if (mapObj == null)
          {
            continue;
          }
          var routeList = mapObj.mapObjParams.moveFloorRoutes;
          if (routeList.Count <= mapObj.mapObjParams.moveFloorRouteIndex)
          {
            continue;
          }
          var route = routeList[mapObj.mapObjParams.moveFloorRouteIndex];
          route.movement= beforeMovements[i];
          routeList[mapObj.mapObjParams.moveFloorRouteIndex] = route;
          selectMapObject(indices[i]);
        }
        _mapEditorUI.refleshInspector(_selection);
      }
    );
  }

  /// <summary>
  /// Shifts the edited route index on every selected moving floor, clamps it at zero and appends
  /// routes until the index exists. It isn't recorded for undo. For example index 1, 2 routes and
  /// value +2 give index 3 and fillCount 2, so the list grows to 4.
  /// </summary>
  public void addMoveFloorRouteIndex(int value)
  {
    var indices = _selection.createMapObjIndices();
    for (int i = 0; i < indices.Length; ++i)
    {
      var mapObj = _mapController.getMapObjectInfo(indices[i]) as EditorMapController.MoveFloorObjectInfo;
      if (mapObj == null)
      {
        continue;
      }
      mapObj.mapObjParams.moveFloorRouteIndex += value;
      // A negative result clamps to 0; for example index 1 with value -5 becomes 0, fillCount is
      // zero or less, and no route is added.
      mapObj.mapObjParams.moveFloorRouteIndex = Math.Max(mapObj.mapObjParams.moveFloorRouteIndex, 0);
      var routeList = mapObj.mapObjParams.moveFloorRoutes;
      var fillCount = mapObj.mapObjParams.moveFloorRouteIndex + 1 - routeList.Count;
      for (int fillIndex = 0; fillIndex < fillCount; ++fillIndex)
      {
        mapObj.addRoute();
      }
    }

    _mapEditorUI.refleshInspector(_selection);
  }

  /// <summary>
  /// Not recorded for undo, and the current route index isn't adjusted here.
  /// </summary>
  public void removeLastMoveFloorRoute()
  {
    var indices = _selection.createMapObjIndices();
    for (int i = 0; i < indices.Length; ++i)
    {
      var mapObj = _mapController.getMapObjectInfo(indices[i]) as EditorMapController.MoveFloorObjectInfo;
      if (mapObj == null)
      {
        continue;
      }
      mapObj.removeLastRoute();
    }
    _mapEditorUI.refleshInspector(_selection);
  }

  /// <summary>
  /// Only the first selected object is used, and only if it is a camera target; anything else
  /// returns quietly.
  /// </summary>
  public void setAreaToSelectionCamTarget(int index, int areaIndex)
  {
    if (!_selection.isSelectAnyObject)
    {
      return;
    }

    var camTarget = _selection.objectFirst as MapEditorCameraTarget;
    if (camTarget == null)
    {
      return;
    }
    camTarget.setArea(index, areaIndex);
  }

  /// <summary>
  /// Same first-object rule; despite the variable name, the cast here is to MapEditorArea.
  /// </summary>
  public void setAreaType(MapEditorArea.TYPE type)
  {
    if (!_selection.isSelectAnyObject)
    {
      return;
    }

    var camTarget = _selection.objectFirst as MapEditorArea;
    if (camTarget == null)
    {
      return;
    }
    camTarget.type = type;
  }

  public void focusToCenter()
  {
    Vector3 minMapPos = MapUtility.indexToPos(_mapController.minIndex);
    Vector3 maxMapPos = MapUtility.indexToPos(_mapController.maxIndex);

    Vector3 delta = maxMapPos - minMapPos;
    // Midpoint of the map bounds; for example min (0,0,0) and max (20,4,10) give center (10,2,5),
    // and the largest extent 20 times 4 gives a camera length of 80.
    Vector3 center = minMapPos + delta * 0.5f;
    _camera.resetTargetPosition(center);
    float targetLength = Mathf.Max(delta.x, delta.y, delta.z);
    _camera.resetTargetLength(targetLength * TARGET_LENGTH_MAGNIFICATION);
  }
  #endregion
  // Functions

  #endregion
  // end Public API



  #region System Functions
  private void Start()
  {
    // The editor UI stays hidden until executeInitState has its resources and activates it.
    layoutScene();
    if (_mapEditorUI != null)
    {
      _mapEditorUI.scene = this;
      _mapEditorUI.gameObject.SetActive(false);
    }

    // ENTRY is listed first; the entry, exit and execute callbacks listed per state decide which
    // setup and teardown run when the FSM switches.
    _mainFsm.init(new FsmState[]{
      new FsmState(MAIN_STATE.ENTRY, entryEntryState, executeEntryState, null),
      new FsmState(MAIN_STATE.INIT, entryInitState, executeInitState, null),
      new FsmState(MAIN_STATE.SELECTION, entrySelectionState, executeSelectionState, exitSelectionState),
      new FsmState(MAIN_STATE.BRUSH, null, executeBrushState, null),
      new FsmState(MAIN_STATE.ERASER, entryEraserState, executeEraserState, exitEraserState),
      new FsmState(MAIN_STATE.PUT_PLAYER, null, executePutPlayerState, null),
      new FsmState(MAIN_STATE.PUT_ENEMY, null, executePutEnemyState, null),
      new FsmState(MAIN_STATE.PUT_GOAL, null, executePutGoalState, null),
      new FsmState(MAIN_STATE.PUT_AREA, entryPutAreaState, executePutAreaState, exitPutAreaState),
      new FsmState(MAIN_STATE.PUT_CAM_TARGET, entryPutCamTargetState, executePutCamTargetState, exitPutCamTargetState),
      new FsmState(MAIN_STATE.PUT_BOSS, null, executePutBossState, null),
      new FsmState(MAIN_STATE.PUT_ESCORT_TARGET, null, executePutEscortTargetState, null),
      new FsmState(MAIN_STATE.PUT_ITEM_BOX, null, executePutItemBoxState, null),
      new FsmState(MAIN_STATE.ATTACH, null, executeAttachState, null)
    });
  }

  private void OnDestroy()
  {
    // The enemy table is released before the resource handles that supplied it.
    if (_enemyDataTable != null)
    {
      _enemyDataTable.destroyTable();
      _enemyDataTable = null;
    }

    // Each handle is unloaded at most once and nulled, and only while the resource manager
    // instance is still available.
    var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    if (resourceManager != null)
    {
      if (_comResHdl != null)
      {
        resourceManager.unload(_comResHdl);
        _comResHdl = null;
      }

      if (_comBattleResHdl != null)
      {
        resourceManager.unload(_comBattleResHdl);
        _comBattleResHdl = null;
      }
      if (_enemyAiResHdl != null)
      {
        resourceManager.unload(_enemyAiResHdl);
        _enemyAiResHdl = null;
      }
    }
  }

  private void Update()
  {

    // Runs in a fixed order: bounds outline, controller update, the state machine, camera input,
    // base colliders, focus, then undo and redo.
    if (_mapController == null)
    {
      return;
    }

    if (_drawLine != null)
    {
      Vector3[] vertices = _drawLine.vertices;
      // Writes vertices 0 to 4 only after isValidIndex(4) passes; the fifth vertex repeats the
      // first to close the rectangle at height revengeCartIndexY.
      if (vertices != null && vertices.isValidIndex(4))
      {
        var minMapIndex = _mapController.minIndex;
        var maxMapIndex = _mapController.maxIndex;
        vertices[0] = MapUtility.indexToPos(new IntVector3(minMapIndex.x, _mapController.revengeCartIndexY, minMapIndex.z));
        vertices[1] = MapUtility.indexToPos(new IntVector3(minMapIndex.x, _mapController.revengeCartIndexY, maxMapIndex.z));
        vertices[2] = MapUtility.indexToPos(new IntVector3(maxMapIndex.x, _mapController.revengeCartIndexY, maxMapIndex.z));
        vertices[3] = MapUtility.indexToPos(new IntVector3(maxMapIndex.x, _mapController.revengeCartIndexY, minMapIndex.z));
        vertices[4] = MapUtility.indexToPos(new IntVector3(minMapIndex.x, _mapController.revengeCartIndexY, minMapIndex.z));
      }
    }

    _mapController.update();

    _mainFsm.execute();

    // Both buttons held together dolly the camera along its forward axis; the right button alone
    // orbits it.
    if (Input.GetMouseButton(0) && Input.GetMouseButton(1))
    {
      _camera.targetMoveVec = _camera.transform.forward * Input.GetAxis("TOOL_MOUSE_MOVE_Y");
      _camera.targetMoveVec *= 0.5f;
    }
    else if (Input.GetMouseButton(1))
    {
      _camera.cameraSpinVec = new Vector2(-Input.GetAxis("TOOL_MOUSE_MOVE_X"), Input.GetAxis("TOOL_MOUSE_MOVE_Y"));
    }

    // Zoom is ignored while the pointer is over UI.
    if (_enableClick)
    {
      _camera.targetLength -= Input.GetAxis("TOOL_CAMERA_ZOOM") * TARGET_LENGTH_CHANGE_SPEED;
    }

    // The middle button pans in the camera's right and up plane at half the raw mouse speed.
    if (Input.GetMouseButton(2))
    {
      _camera.targetMoveVec = _camera.transform.right * -Input.GetAxis("TOOL_MOUSE_MOVE_X") + _camera.transform.up * -Input.GetAxis("TOOL_MOUSE_MOVE_Y");
      _camera.targetMoveVec *= 0.5f;
    }

    // Base colliders are active only while the camera is above y 0.
    _mapController.setBaseColliderActive(_camera.transform.position.y > 0.0f);

    if (Input.GetKeyDown(KeyCode.F))
    {
      focusToSelection();
    }

    // Plain Z undoes and plain Y redoes; the else makes them exclusive, so at most one step runs
    // per frame.
    if (Input.GetKeyDown(KeyCode.Z))
    {
      _undoRedoList.undoCommand();
    }
    else
    if (Input.GetKeyDown(KeyCode.Y))
    {
      _undoRedoList.redoCommand();
    }
  }
  #endregion
  // System Functions



  #region States
  #region Main

  #region Main FSM
  public struct MAIN_STATE
  {
    /// <summary>
    /// These strings must match the entries in DEFAULT_PALLET_STATE_TABLE, because
    /// selectCommonPallet passes table entries straight to setState.
    /// </summary>
    public const string ENTRY = "entry";
    public const string INIT = "init";
    public const string SELECTION = "selection";
    public const string BRUSH = "brush";
    public const string ERASER = "eraser";
    public const string PUT_PLAYER = "putPlayer";
    public const string PUT_ENEMY = "putEnemy";
    public const string PUT_BOSS = "putBoss";
    public const string PUT_GOAL = "putGoal";
    public const string PUT_AREA = "putArea";
    public const string PUT_CAM_TARGET = "putCamTarget";
    public const string PUT_ESCORT_TARGET = "putEscortTarget";
    public const string PUT_ITEM_BOX = "putItemBox";
    public const string ATTACH = "attach";
  }
  #endregion
  // end Main FSM

  #region State Entry
  private void entryEntryState(FsmSystem fsm)
  {
    var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    // Points the manager at the streaming assets folder and starts loading the manifest, which
    // executeEntryState then polls.
    resourceManager.init(Application.streamingAssetsPath + "/InAppAssets/", new string[]{});
    resourceManager.loadManifest("InAppAssets");
  }
  #endregion
  // end State Entry

  #region State Execute
  private FsmSystem.ACTION executeEntryState(FsmSystem fsm)
  {
    var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    if (!resourceManager.isLoadedManifest())
    {
      // Returning END keeps the FSM in this state, so the check repeats every frame until the
      // manifest is loaded.
      return FsmSystem.ACTION.END;
    }
    fsm.setState(MAIN_STATE.INIT);
    // Switches to INIT and returns CONTINUE, unlike the waiting branch above.
    return FsmSystem.ACTION.CONTINUE;
  }
  #endregion
  // end State Execute

  private void entryInitState(FsmSystem fsm)
  {
    var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    // Requests the three packs; executeInitState waits on these handles before reading any asset
    // from them.
    _comResHdl = resourceManager.load("common_pack");
    _comBattleResHdl = resourceManager.load("common_battle_pack");
    _enemyAiResHdl = resourceManager.load("enemy/enemy_ai_pack");
  }

  #region State Execute
  private FsmSystem.ACTION executeInitState(FsmSystem fsm)
  {
    // リソース的に必要な処理が終わるまで抜けない
    var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    // Stays in INIT until all three packs report loaded.
    if (!resourceManager.isLoaded(_comResHdl))
    {
      return FsmSystem.ACTION.END;
    }
    if (!resourceManager.isLoaded(_comBattleResHdl))
    {
      return FsmSystem.ACTION.END;
    }
    if (!resourceManager.isLoaded(_enemyAiResHdl))
    {
      return FsmSystem.ACTION.END;
    }

    ItemDataTable itemDataTable = resourceManager.getAsset<ItemDataTable>(_comBattleResHdl, "ItemDataTable");

    // 17 is only the initial capacity; Hashtable.Add throws if two item entries share the same
    // item type.
    ITEM_PREFAB_TABLE = new Hashtable(17);
    for (int i = 0; i < itemDataTable.itemDataCount; i++)
    {
      ItemDataTable.ItemData itemData = itemDataTable.getItemData(i);
      if (itemData == null)
      {
        continue;
      }
      ITEM_PREFAB_TABLE.Add(itemData.itemType, resourceManager.getAsset<GameObject>(_comBattleResHdl, itemData.prefabName));
    }
    // エディタUI の有効化
    if (_mapEditorUI != null)
    {
      _mapEditorUI.gameObject.SetActive(true);
    }

    _enemyDataTable = resourceManager.getAsset<EnemyDataTable>(_comBattleResHdl, "EnemyDataTable_normal");
    if (_enemyDataTable == null)
    {
      // エディタ的にはエラーとしない
    }
    else if (!_enemyDataTable.initTable())
    {
      // エディタ的にはエラーとしない
    }

    // Called unconditionally, unlike the null-checked activation above it.
    _mapEditorUI.initUI();

    // The controller receives selectObject and unselectObject as callbacks, and selected scene
    // objects enter or leave _selection only through them.
    var selectEvents = new AbstractMapEditorObject.SelectEvents();
    selectEvents.onSelect = selectObject;
    selectEvents.onUnselect = unselectObject;
    _mapController.init(_mapRoot, _editorPrefabs, _enemyDataTable, _enemyAiResHdl, selectEvents);

    // Init ends by switching to SELECTION, which becomes the editor's idle state.
    fsm.setState(MAIN_STATE.SELECTION);

    return FsmSystem.ACTION.END;
  }
  #endregion
  // end State Execute

  #region Sub FSM
  public struct SELECTION_SUB_STATE
  {
    public const string UNSELECTED = "unselected";
    public const string OBJECT_SELECTING = "object_selecting";
  }
  #endregion
  // end Sub FSM

  #region Sub FSM
  private void entrySelectionState(FsmSystem fsm)
  {
    // Rebuilt on every entry, which leaves the sub-state fresh each time selection begins; area
    // colliders are enabled only while selecting or erasing.
    _subFsm.init(new FsmState[]{
      new FsmState(SELECTION_SUB_STATE.UNSELECTED, null, null, null),
      new FsmState(SELECTION_SUB_STATE.OBJECT_SELECTING, null, executeObjectSelecting, exitObjectSelecting)
    });
    _mapController.setAreaColEnable(true);
  }
  #endregion
  // end Sub FSM

  #region State Execute
  private FsmSystem.ACTION executeSelectionState(FsmSystem fsm)
  {
    if (Input.GetMouseButtonDown(0))
    {
      if (_enableClick) {
        _clickPoint = Input.mousePosition;

        RaycastHit hit;
        IntVector3 index;
        if (_mapController.raycastOfScreenPoint(Input.mousePosition, out hit, out index))
        {
          if (_mapController.isValidIndex(index))
          {
            // A scene editor object under the cursor takes precedence over the map cell at the
            // same point.
            var mapEditorObject = hit.collider.gameObject.GetComponent<AbstractMapEditorObject>();
            if (mapEditorObject != null)
            {
              // Ctrl toggles the clicked item; a plain click replaces the selection unless the
              // item is already selected, which keeps a group intact so it can be dragged.
              if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
              {
                if (_selection.isSelectedObject(mapEditorObject))
                {
                  mapEditorObject.unselect();
                }
                else
                {
                  mapEditorObject.select();
                }
              }
              else
              {
                if (!_selection.isSelectedObject(mapEditorObject))
                {
                  unselectAllObject();
                  mapEditorObject.select();
                }
              }
            }
            else
            if (_mapController.isValidIndex(index) && _mapController.isExistIndex(index))
            {
              var info = _mapController.getMapObjectInfo(index);
              if (info != null && !info.isParent)
              {
                // A child cell is resolved to its parent so the whole object is selected and
                // anchored.
                index = info.families[0];
                info = _mapController.getMapObjectInfo(index);
              }

              if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
              {
                if (_selection.isSelectedMapObj(index))
                {
                  unselectMapObject(index);
                }
                else
                {
                  selectMapObject(index);
                }
              }
              else
              {
                if (!_selection.isSelectedMapObj(index))
                {
                  unselectAllObject();
                  selectMapObject(index);
                }
              }

              // The clicked parent becomes the anchor that drags and moves measure offsets from.
              _clickIndex = index;
              if (!info.isParent)
              {
                _clickIndex = info.families[0];
              }
            }
            // The inspector is shown for any hit on a valid index, including one where nothing was
            // selected.
            _mapEditorUI.showInspector(_selection);
          }
          else
          {
            unselectAllObject();
          }
        }
        else
        {
          unselectAllObject();
        }

        // Asked again, the selecting state would be left and re-entered, and its exit would hide
        // the inspector just shown for the new selection.
        if (_selection.isSelectAny && !_subFsm.isState(SELECTION_SUB_STATE.OBJECT_SELECTING))
        {
          _subFsm.setState(SELECTION_SUB_STATE.OBJECT_SELECTING);
        }
        else if (!_selection.isSelectAny)
        {
          _subFsm.setState(SELECTION_SUB_STATE.UNSELECTED);
        }
      }
    }

    if (Input.GetKeyDown(KeyCode.A))
    {
      // Selects every map cell the controller returns and enters the selecting sub-state directly.
      selectAllObject();
      _subFsm.setState(SELECTION_SUB_STATE.OBJECT_SELECTING);
    }

    _subFsm.execute();
    return FsmSystem.ACTION.END;
  }
  #endregion
  // end State Execute

  #region State Exit
  private void exitSelectionState(FsmSystem fsm)
  {
    _mapController.setAreaColEnable(false);
  }
  #endregion
  // end State Exit

  #region Sub FSM
  private FsmSystem.ACTION executeObjectSelecting(FsmSystem fsm)
  {
    // On release, reads the anchor object's dragged position, converts it to an index and commits
    // the move through moveSelectionMapObject, which records the undo; an undragged click resolves
    // to the anchor itself and changes nothing.
    if (Input.GetMouseButtonUp(0))
    {
      if (_selection.isSelectAny)
      {
        var info = _mapController.getMapObjectInfo(_clickIndex);
        if (info != null)
        {
          if (!info.isParent)
          {
            info = _mapController.getMapObjectInfo(info.families[0]);
          }
          Vector3 pos = info.position;
          IntVector3 dstIndex = MapUtility.posToIndex(pos);
          moveSelectionMapObject(dstIndex);
        }
      }
    }

    if (Input.GetMouseButton(0) && _enableClick)
    {
      if (_selection.isSelectAny)
      {
        // Dragging begins only after the cursor has moved at least one pixel from the press point.
        if ((_clickPoint - Input.mousePosition).sqrMagnitude >= 1.0f)
        {
          // The selection's colliders are switched off around the drag so the raycast hits what
          // lies beneath the dragged objects, then switched back on.
          setEnableSelectCollider(false);
          onDragObject();
          setEnableSelectCollider(true);
        }
      }
    }

    // Right Shift with Up or Down moves along Y; the plain arrows move along Z or X, and each
    // press resets the anchor to the first selected cell.
    if (Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.UpArrow) && _selection.isSelectAny)
    {
      _clickIndex = _selection.mapObjFirst;
      moveSelectionMapObjectAdditive(IntVector3.AXIS_Y);
    }
    else
    if (Input.GetKeyDown(KeyCode.UpArrow))
    {
      if (_selection.isSelectAny)
      {
        _clickIndex = _selection.mapObjFirst;
        moveSelectionMapObjectAdditive(IntVector3.AXIS_Z);
      }
    }

    if (Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.DownArrow) && _selection.isSelectAny)
    {
      _clickIndex = _selection.mapObjFirst;
      moveSelectionMapObjectAdditive(-IntVector3.AXIS_Y);
    }
    else
    if (Input.GetKeyDown(KeyCode.DownArrow))
    {
      if (_selection.isSelectAny)
      {
        _clickIndex = _selection.mapObjFirst;
        moveSelectionMapObjectAdditive(-IntVector3.AXIS_Z);
      }
    }

    if (Input.GetKeyDown(KeyCode.LeftArrow))
    {
      if (_selection.isSelectAny)
      {
        _clickIndex = _selection.mapObjFirst;
        moveSelectionMapObjectAdditive(-IntVector3.AXIS_X);
      }
    }

    if (Input.GetKeyDown(KeyCode.RightArrow))
    {
      if (_selection.isSelectAny)
      {
        _clickIndex = _selection.mapObjFirst;
        moveSelectionMapObjectAdditive(IntVector3.AXIS_X);
      }
    }

    if (Input.GetKeyDown(KeyCode.Delete))
    {
      if (_selection.isSelectAny)
      {
        // Each removal is recorded as its own command, so one undo brings back one object.
        var indices = _selection.mapIndices;
        foreach (var index in indices)
        {
          removeMapObject(index);
        }

        var objects = _selection.objects;
        foreach (var obj in objects)
        {
          removeObject(obj);
        }

        // Runs after the removals so any highlight colors still stored are restored and the
        // selection ends empty.
        unselectAllObject();
        _mapEditorUI.hideInspector();
      }
    }

    return FsmSystem.ACTION.END;
  }
  #endregion
  // end Sub FSM

  #region State Exit
  private void exitObjectSelecting(FsmSystem fsm)
  {
    // Hides the inspector whenever the selecting sub-state is left, including on re-entry.
    if (_mapEditorUI != null)
    {
      _mapEditorUI.hideInspector();
    }
  }
  #endregion
  // end Sub FSM

  private void setEnableSelectCollider(bool enabled)
  {
    // マップ部品
    var mapIndices = _selection.mapIndices;
    // Switches the collider of each selected parent and of every cell listed in its families.
    foreach (var mapIndex in mapIndices)
    {
      var info = _mapController.getMapObjectInfo(mapIndex);
      if (info == null)
      {
        continue;
      }
      var col = info.collider;
      if (col != null)
      {
        col.enabled = enabled;
      }
      var families = info.families;
      if (families == null)
      {
        continue;
      }
      for (int i = 0; i < families.Length; i++)
      {
        var child = _mapController.getMapObjectInfo(families[i]);
        if (child == null)
        {
          continue;
        }
        col = child.collider;
        if (col == null)
        {
          continue;
        }
        col.enabled = enabled;
      }
    }
  }

  // オブジェクトがドラッグされた時の処理
  private void onDragObject()
  {
    // クリック地点からどこまで移動するか
    RaycastHit hit;
    IntVector3 index;
    // Only visual positions change here; the grid move is committed on mouse release by
    // executeObjectSelecting.
    _mapController.raycastOfScreenPoint(Input.mousePosition, out hit, out index);

    if (hit.collider == null)
    {
      return;
    }
    // Scaling the face normal by the box size and converting it to an index gives a one-cell step
    // across the face that was hit.
    Vector3 clickNormal = Vector3.Scale(hit.normal, MapDef.MINIMUM_BOX_SIZE);
    IntVector3 moveIndex = index + MapUtility.posToIndex(clickNormal);

    bool isValidMoveInfo = false;
    IntVector3 normalAddIndex = new IntVector3(0, 0, 0);

    IntVector3[] selectIndices = createSelectionMapObjIndicesWithChildren();
    // Pushes the whole group one more step along the face normal while any cell would land on an
    // occupied cell outside the selection; any cell out of range in X, Z or above the map height
    // abandons the drag.
    do
    {
      isValidMoveInfo = false;
      foreach (var index2 in selectIndices)
      {
        IntVector3 moveIndex2 = moveIndex + (index2 - _clickIndex) + normalAddIndex;

        if (!_mapController.isValidIndexX(moveIndex2.x))
        {
          return;
        }
        if (!_mapController.isValidIndexZ(moveIndex2.z))
        {
          return;
        }
        if (moveIndex2.y >= _mapController.mapLengthY)
        {
          return;
        }
        // A cell below ground is allowed only when the clicked face points upward, in which case
        // the group is pushed up a step and retried.
        if (moveIndex2.y < 0)
        {
          if (clickNormal.y <= 0.0f)
          {
            return;
          }
        }
        else
        {
          if (!_mapController.isExistIndex(moveIndex2))
          {
            continue;
          }

          // Cells the selection itself occupies don't count as collisions.
          if (Array.Exists(selectIndices, selectIndex => selectIndex == moveIndex2))
          {
            continue;
          }
        }

        isValidMoveInfo = true;
        break;
      }

      if (!isValidMoveInfo)
      {
        break;
      }
      normalAddIndex += MapUtility.posToIndex(clickNormal);
    }
    while (isValidMoveInfo);

    // Only the selected parents are repositioned; child cells don't get their own position here.
    foreach (var index2 in _selection.mapIndices)
    {
      IntVector3 moveIndex2 = moveIndex + (index2 - _clickIndex) + normalAddIndex;

      var info = _mapController.getMapObjectInfo(index2);
      if (info == null)
      {
        continue;
      }
      info.position = MapUtility.indexToPos(moveIndex2);
    }
  }


  #region Brush
  private FsmSystem.ACTION executeBrushState(FsmSystem fsm)
  {
    // Paints continuously while the left button is held and the pointer isn't over UI.
    if (Input.GetMouseButton(0) && _enableClick)
    {
      onDragBrush();
    }

    return FsmSystem.ACTION.END;
  }

  // ブラシツールでドラッグした時の処理
  private void onDragBrush()
  {
    RaycastHit hit;
    IntVector3 index;
    bool isValidHit = _mapController.raycastOfScreenPoint(Input.mousePosition, out hit, out index);

    if (Input.GetMouseButtonDown(0))
    {
      // Preloading the threshold on press makes the first frame of a stroke place a block at once.
      _brush.moveLength = BRUSH_MOVE_LENGTH;
    }

    if (!isValidHit)
    {
      return;
    }

    Vector3 point = Vector3.Scale(hit.point, MapDef.MINIMUM_BOX_SIZE_RATE);
    _brush.moveLength += Vector3.Distance(point, _brush.beforePos);
    _brush.beforePos = point;
    // Holds off while the cursor has moved less than the threshold and is still over the collider
    // placed last; moving onto a different collider places at once.
    if (_brush.moveLength < BRUSH_MOVE_LENGTH && _brush.beforeObj == hit.collider)
    {
      return;
    }

    Vector3 clickNormal = Vector3.Scale(hit.normal, MapDef.MINIMUM_BOX_SIZE);
    IntVector3 indexAdd = index + MapUtility.posToIndex(clickNormal);

    string resourceType = MapEditorUI.palletIdToResourceType(_brush.palletId);
    // Shape data of the brush's resource lets the validity and occupancy checks cover every cell a
    // multi-cell block would fill.
    BlockShapeData.BoolArray2D[] shapeParams = _mapController.getMapResourceShapeDatas(resourceType);

    if (!_mapController.isValidIndex(indexAdd, shapeParams))
    {
      return;
    }
    if (_mapController.isExistIndex(indexAdd, shapeParams))
    {
      return;
    }

    addMapObject(indexAdd, _brush.palletId);

    // Raycasts again after placing so beforeObj becomes the new block's collider, and painting
    // repeats only after the cursor travels the full threshold.
    isValidHit = _mapController.raycastOfScreenPoint(Input.mousePosition, out hit, out index);
    point = Vector3.Scale(hit.point, MapDef.MINIMUM_BOX_SIZE_RATE);
    _brush.beforePos = point;
    _brush.beforeObj = hit.collider;
    _brush.moveLength = 0.0f;
  }
  #endregion
  // Brush

  #region Eraser
  private void entryEraserState(FsmSystem fsm)
  {
    // Area colliders are enabled so areas can be hit and erased.
    _mapController.setAreaColEnable(true);
  }

  private FsmSystem.ACTION executeEraserState(FsmSystem fsm)
  {
    if (Input.GetMouseButton(0) && _enableClick)
    {
      bool isFirstUpdate = Input.GetMouseButtonDown(0);

      RaycastHit hit;
      IntVector3 index;

      if (_mapController.raycastOfScreenPoint(Input.mousePosition, out hit, out index))
      {
        // エリアは1度触れたら消えます
        if (isFirstUpdate)
        {
          GameObject gameObj = hit.collider.gameObject;
          if (gameObj == null)
          {
            return FsmSystem.ACTION.END;
          }
          AbstractMapEditorObject obj = gameObj.GetComponent<AbstractMapEditorObject>();
          if (obj != null)
          {
            removeObject(obj);
            resetBrush();
            return FsmSystem.ACTION.END;
          }
        }
      }

      if (isFirstUpdate)
      {
        // Same preload as the brush, so the first hit of an eraser stroke removes a block
        // immediately.
        _brush.moveLength = ERASER_MOVE_LENGTH;
      }

      if (_mapController.isValidIndex(index))
      {
        Vector3 point = Vector3.Scale(hit.point, MapDef.MINIMUM_BOX_SIZE_RATE);
        _brush.moveLength += Vector3.Distance(point, _brush.beforePos);
        _brush.beforePos = point;
        if (_brush.moveLength >= ERASER_MOVE_LENGTH)
        {
          // Unselecting first restores the highlight colors and keeps the removed cell out of the
          // selection.
          unselectMapObject(index);
          removeMapObject(index);
          resetBrush();
        }
      }
    }

    return FsmSystem.ACTION.END;
  }

  private void exitEraserState(FsmSystem fsm)
  {
    _mapController.setAreaColEnable(false);
  }
  #endregion
  // Eraser

  #region Put State
  private FsmSystem.ACTION executePutPlayerState(FsmSystem fsm)
  {
    // getClickNextIndex returns INVALID_INDEX on frames without a valid click, and addMapObject
    // then does nothing.
    if (_mapController.isEnablePlayerAdditive)
    {
      // Places the player in the cell next to the clicked face, and only while the controller's
      // isEnablePlayerAdditive flag is set.
      IntVector3 indexAdd = getClickNextIndex();
      addMapObject(indexAdd, MapEditorUI.PALLET_ID.PLAYER);
    }
    return FsmSystem.ACTION.END;
  }

  private FsmSystem.ACTION executePutEnemyState(FsmSystem fsm)
  {
    if (_mapController.isEnableEnemyAdditive)
    {
      IntVector3 indexAdd = getClickNextIndex();
      addMapObject(indexAdd, MapEditorUI.PALLET_ID.ENEMY);
    }
    return FsmSystem.ACTION.END;
  }
  private FsmSystem.ACTION executePutGoalState(FsmSystem fsm)
  {
    if (_mapController.isEnableGoalAdditive)
    {
      IntVector3 indexAdd = getClickNextIndex();
      addMapObject(indexAdd, MapEditorUI.PALLET_ID.GOAL);
    }
    return FsmSystem.ACTION.END;
  }
  #endregion
  // Put State

  #region Area
  private void entryPutAreaState(FsmSystem fsm)
  {
    if (_mapEditorUI != null)
    {
      // Turns area display on but marks the area display toggle inactive while this tool is
      // active; the exit handler turns the toggle back on.
      _mapEditorUI.setDispArea(true);
      _mapEditorUI.setDispAreaActive(false);
    }
    _mapController.setDispArea(true);
  }

  private FsmSystem.ACTION executePutAreaState(FsmSystem fsm)
  {
    if (!_mapController.isEnableAreaAdditive)
    {
      return FsmSystem.ACTION.END;
    }

    RaycastHit? hit;
    IntVector3? hitIndex;
    if (!getClickHitIndex(out hit, out hitIndex))
    {
      return FsmSystem.ACTION.END;
    }
    if (hit == null || hitIndex == null)
    {
      return FsmSystem.ACTION.END;
    }

    var indexAdd = hitIndex.Value;
    // Two-click area: the first click selects a corner cell, and the second records an area from
    // that cell to the new one, then clears the selection.
    if (_selection.isSelectAnyMapObj)
    {
      var idx1 = _selection.mapObjFirst;
      var idx2 = indexAdd;
      int areaIndex = -1;
      _undoRedoList.doCommand(
        ()=> {
          areaIndex = _mapController.addArea(idx1, idx2, MapEditorArea.TYPE.CAMERA_TARGET);
        },
        ()=> {
          // The undo removes the area by the index addArea returned in the do action.
          _mapController.rmArea(areaIndex);
        }
      );
      unselectAllObject();
    }
    else
    {
      selectMapObject(indexAdd);
    }

    return FsmSystem.ACTION.END;
  }

  private void exitPutAreaState(FsmSystem fsm)
  {
    if (_mapEditorUI != null)
    {
      _mapEditorUI.setDispAreaActive(true);
    }
  }
  #endregion
  // Area

  #region CamTarget
  private void entryPutCamTargetState(FsmSystem fsm)
  {
    if (_mapEditorUI != null)
    {
      _mapEditorUI.setDispCamTarget(true);
      _mapEditorUI.setDispCamTargetActive(false);
    }
    _mapController.setDispCamTargets(true);
  }

  private FsmSystem.ACTION executePutCamTargetState(FsmSystem fsm)
  {
    if (!_mapController.isEnableCamTargetAdditive)
    {
      return FsmSystem.ACTION.END;
    }

    RaycastHit? hit;
    IntVector3? hitIndex;
    if (!getClickHitIndex(out hit, out hitIndex))
    {
      return FsmSystem.ACTION.END;
    }
    if (hit == null || hitIndex == null)
    {
      return FsmSystem.ACTION.END;
    }

    // A camera target goes on the clicked cell itself, not on the neighbouring cell across the
    // face.
    var indexAdd = hitIndex.Value;
    int camIndex = -1;
    _undoRedoList.doCommand(
      ()=> {
        camIndex = _mapController.addCamTarget(indexAdd);
      },
      ()=> {
        _mapController.rmCamTarget(camIndex);
      }
    );

    return FsmSystem.ACTION.END;
  }

  private void exitPutCamTargetState(FsmSystem fsm)
  {
    if (_mapEditorUI != null)
    {
      _mapEditorUI.setDispCamTargetActive(true);
    }
  }
  #endregion
  // CamTarget

  private FsmSystem.ACTION executePutBossState(FsmSystem fsm)
  {
    if (_mapController.isEnableBossAdditive)
    {
      var indexAdd = getClickNextIndex();
      addMapObject(indexAdd, MapEditorUI.PALLET_ID.BOSS);
    }
    return FsmSystem.ACTION.END;
  }

  #region EscortTarget
  private FsmSystem.ACTION executePutEscortTargetState(FsmSystem fsm)
  {
    if (_mapController.isEnableEscortTargetAdditive)
    {
      var indexAdd = getClickNextIndex();
      addMapObject(indexAdd, MapEditorUI.PALLET_ID.ESCORT_TARGET);
    }
    return FsmSystem.ACTION.END;
  }
  #endregion
  // EscortTarget

  #region ItemBox
  private FsmSystem.ACTION executePutItemBoxState(FsmSystem fsm)
  {
    // Unlike the other put tools, item boxes have no enable flag to check.
    var indexAdd = getClickNextIndex();
    addMapObject(indexAdd, MapEditorUI.PALLET_ID.ITEM_BOX);
    return FsmSystem.ACTION.END;
  }
  #endregion
  // ItemBox
  #endregion
  // end Main

  #region Attach
  private FsmSystem.ACTION executeAttachState(FsmSystem fsm)
  {
    if (Input.GetMouseButton(0) && _enableClick)
    {
      bool isFirstUpdate = Input.GetMouseButtonDown(0);

      RaycastHit hit;
      IntVector3 index;
      _mapController.raycastOfScreenPoint(Input.mousePosition, out hit, out index);

      if (isFirstUpdate)
      {
        // Preloads the threshold so the first frame of a stroke attaches at once; resetBrush below
        // makes later attaches wait for the full distance.
        _brush.moveLength = BRUSH_MOVE_LENGTH;
      }

      if (!_mapController.isValidIndex(index))
      {
        return FsmSystem.ACTION.END;
      }

      Vector3 point = Vector3.Scale(hit.point, MapDef.MINIMUM_BOX_SIZE_RATE);
      _brush.moveLength += Vector3.Distance(point, _brush.beforePos);
      _brush.beforePos = point;

      if (_brush.moveLength < BRUSH_MOVE_LENGTH)
      {
        return FsmSystem.ACTION.END;
      }

      // Attaches to the owning parent when a child cell was hit.
      var addIndex = index;
      var familyInfo = _mapController.getMapObjectInfo(index);
      if (familyInfo != null && !familyInfo.isParent)
      {
        addIndex = familyInfo.families[0];
      }

      addAttachMapObject(addIndex, _brush.palletId);

      resetBrush();
    }

    return FsmSystem.ACTION.END;
  }
  #endregion
  // Attach

  #region Utility
  private bool getClickHitIndex(out RaycastHit? hit, out IntVector3? hitIndex)
  {
    hit = null;
    hitIndex = null;

    if (!Input.GetMouseButtonDown(0) || !_enableClick)
    {
      return false;
    }

    RaycastHit hitTmp;
    IntVector3 indexTmp;
    _mapController.raycastOfScreenPoint(Input.mousePosition, out hitTmp, out indexTmp);
    if (!_mapController.isValidIndex(indexTmp) || !_mapController.isExistIndex(indexTmp))
    {
      return false;
    }

    hit = hitTmp;
    hitIndex = indexTmp;
    return true;
  }

  /// <summary>
  /// Returns the cell one step across the clicked face, where new objects are placed, or
  /// INVALID_INDEX when there was no valid click.
  /// </summary>
  private IntVector3 getClickNextIndex()
  {
    RaycastHit? hit;
    IntVector3? hitIndex;
    if (!getClickHitIndex(out hit, out hitIndex))
    {
      return MapDef.INVALID_INDEX;
    }

    if (hit == null || hitIndex == null)
    {
      return MapDef.INVALID_INDEX;
    }

    RaycastHit hitValue = hit.Value;
    IntVector3 hitIndexValue = hitIndex.Value;

    Vector3 clickNormal = Vector3.Scale(hitValue.normal, MapDef.MINIMUM_BOX_SIZE);
    IntVector3 indexAdd = hitIndexValue + MapUtility.posToIndex(clickNormal);

    return indexAdd;
  }

  // 同じオブジェクトにあるインデックスを含めたインデックスリストを作成する
  private IntVector3[] createSelectionMapObjIndicesWithChildren()
  {
    var indices = new List<IntVector3>();
    var tmpIndices = _selection.createMapObjIndices();
    foreach (var index in tmpIndices)
    {
      var info = _mapController.getMapObjectInfo(index);
      if (info == null)
      {
        continue;
      }
      if (!info.isParent)
      {
        continue;
      }
      indices.Add(index);
      var familys = info.families;
      if (familys == null)
      {
        continue;
      }
      for (int i = 0; i < familys.Length; i++)
      {
        var families = familys[i];
        if (families == MapDef.INVALID_INDEX)
        {
          continue;
        }
        indices.Add(families);
      }
    }

    return indices.ToArray();
  }
  #endregion
  // Utility

  #region FactorObjects
  private void selectMapObject(IntVector3 index)
  {
    var info = _mapController.getMapObjectInfo(index);
    if (info == null)
    {
      return;
    }
    if (!info.isParent)
    {
      selectMapObject(info.families[0]);
      return;
    }

    if (_selection.isSelectedMapObj(index))
    {
      return;
    }
    if (!_mapController.isExistIndex(index))
    {
      return;
    }

    info.onSelect();

    // The newly selected cell becomes the anchor.
    _clickIndex = index;
    info.scale = Vector3.one;

    // Colors are captured before the green tint is applied, so unselectMapObject can restore the
    // originals.
    Color[] colors = new Color[info.materialColorCount];
    for (int i = 0; i < colors.Length; i++)
    {
        colors[i] = info.getMaterialColor(i);
    }
    _selection.addMapObj(index, colors);

    // Selected objects are shown 10 percent larger and tinted green, with each material keeping
    // its own alpha.
    info.scale = Vector3.one * 1.1f;
    Color c = Color.green;
    for (int i = 0; i < colors.Length; i++)
    {
      c.a = info.getMaterialColor(i).a;
      info.setMaterialColor(i, c);
    }
  }

  private void unselectMapObject(IntVector3 index)
  {
    // The anchor is overwritten even when the index turns out not to be selected.
    _clickIndex = index;
    var info = _mapController.getMapObjectInfo(index);
    if (info != null && !info.isParent)
    {
      unselectMapObject(info.families[0]);
      return;
    }

    if (!_selection.isSelectedMapObj(index))
    {
      return;
    }

    if (info != null)
    {
      info.onUnselect();
    }

    Color[] colors;
    if (!_selection.findMapObjColors(index, out colors))
    {
      return;
    }
    if (colors == null)
    {
      return;
    }

    _selection.removeMapObj(index);

    if (info == null)
    {
      return;
    }

    info.scale = Vector3.one;
    // Restores only as many colors as both the object and the saved array hold.
    for (int i = 0; i < info.materialColorCount && i < colors.Length; i++)
    {
      info.setMaterialColor(i, colors[i]);
    }
  }
  #endregion
  // FactorObjects

  #region AbstractObjects
  // オブジェクトを選択する
  private void selectObject(AbstractMapEditorObject instance)
  {
    if (instance == null)
    {
      return;
    }
    // Reached through the onSelect callback registered in executeInitState whenever a scene
    // object's select() runs.
    _selection.addObject(instance);
  }

  // オブジェクトの選択を解除する
  private void unselectObject(AbstractMapEditorObject instance)
  {
    if (instance == null)
    {
      return;
    }
    _selection.removeObject(instance);
  }

  // オブジェクトを削除する
  private void removeObject(AbstractMapEditorObject obj)
  {
    if (obj == null)
    {
      return;
    }

    // Only areas and camera targets get an undo operation; any other object type returns without
    // being removed.
    Action undoOperation = null;
    Action removeRebuilt = null;
    bool isRebuilt = false;
    if (obj is MapEditorArea)
    {
      MapEditorArea area = (MapEditorArea)obj;
      var pivot = area.pivot;
      var size = area.size;
      var type = area.type;
      int areaIndex = -1;
      // The undo rebuilds a new area from the saved pivot, size and type and sets isRebuilt,
      // because the original instance is gone by then.
      undoOperation = ()=> {
        areaIndex = _mapController.addArea(pivot, pivot + size, type);
        isRebuilt = true;
      };
      removeRebuilt = ()=> {
        _mapController.rmArea(areaIndex);
      };
    }
    else
    if (obj is MapEditorCameraTarget)
    {
      MapEditorCameraTarget camTarget = (MapEditorCameraTarget)obj;
      var index = camTarget.mapIndex;

      // A camera target carries five area slots; they are copied now so the rebuilt target gets
      // the same assignments.
      var areas = new int[5];
      for (int i = 0; i < areas.Length; i++)
      {
        areas[i] = camTarget.getArea(i);
      }

      int camIndex = -1;
      undoOperation = ()=> {
        camIndex = _mapController.addCamTarget(index);
        isRebuilt = true;
        MapEditorCameraTarget target = _mapController.getCamTarget(camIndex);
        if (target != null)
        {
          for (int i = 0; i < areas.Length; i++)
          {
            target.setArea(i, areas[i]);
          }
        }
      };
      removeRebuilt = ()=> {
        _mapController.rmCamTarget(camIndex);
      };
    }

    if (undoOperation == null)
    {
      return;
    }

    _undoRedoList.doCommand(
      ()=> {
        // The first do removes the original object; any redo after an undo removes the rebuilt
        // copy by its index instead.
        if (isRebuilt)
        {
          removeRebuilt();
          return;
        }
        obj.remove();
      },
      undoOperation
    );
  }
  #endregion
  // AbstractObjects

  #region Focus
  private void focusToSelection()
  {
    // Only map cells feed the bounds, so selected scene objects don't affect where the camera
    // moves.
    if (!_selection.isSelectAny)
    {
      return;
    }

    IntVector3 minIndex, maxIndex;
    _selection.calcMinMaxMapIndex(out minIndex, out maxIndex);
    var min = MapUtility.indexToPos(minIndex);
    var max = MapUtility.indexToPos(maxIndex);

    var center = min + (max - min) * 0.5f;
    // Moves the camera by the offset from its current target to the selection's center, so it aims
    // at the midpoint between the minimum and maximum selected cells.
    _camera.targetMoveVec = center - _camera.target;
  }
  #endregion
  // end Focus

  #region Select and Unselect
  private void selectAllObject()
  {
    var indices = _mapController.getAllIndex();
    foreach (var index in indices)
    {
      // selectMapObject resolves children to parents and skips duplicates, so every object ends up
      // selected once.
      selectMapObject(index);
    }
  }

  private void unselectAllObject()
  {
    // Works on copies because unselectMapObject and the objects' unselect callbacks remove entries
    // from the live lists.
    var indices = _selection.createMapObjIndices();
    foreach (var index in indices)
    {
      unselectMapObject(index);
    }

    var objArray = _selection.createObjectArray();
    foreach (var obj in objArray)
    {
        obj.unselect();
    }

    // Cleared last because unselectMapObject overwrites the anchor for each cell it touches.
    _clickIndex = MapDef.INVALID_INDEX;
  }
  #endregion
  // end Select and Unselect

  #region Brush
  private void resetBrush()
  {
    RaycastHit hit;
    IntVector3 index;
    // Sets the drag start to the current hit point with zero distance, so the next action needs a
    // full threshold of travel.
    _mapController.raycastOfScreenPoint(Input.mousePosition, out hit, out index);
    Vector3 point = Vector3.Scale(hit.point, MapDef.MINIMUM_BOX_SIZE_RATE);
    _brush.beforePos = point;
    _brush.moveLength = 0.0f;
  }
  #endregion
  // Brush
  #endregion
  // end States
}
