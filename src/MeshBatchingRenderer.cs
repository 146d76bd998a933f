/*
 * Draws many copies of one mesh by baking them into combined meshes held by draw buffers, split by
 * a 65000-vertex limit, and positions each copy with a matrix in a ComputeBuffer bound to
 * instanced materials. init sets the cameras, mesh and materials and calls resize to build the
 * buffers; until then addShape and addShapes return null. Those methods return handles that name a
 * buffer and a slot, which setTRS and setLayer then edit. Each Update, for every active camera,
 * the slot matrices are uploaded with culled shapes replaced by a zero-scale matrix, and each
 * sub-mesh is drawn with that camera's material copy. OnDestroy releases the buffers.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;


/// <summary>
/// 全く同じメッシュを高速にたくさん描画するクラス
/// </summary>
public class MeshBatchingRenderer : MonoBehaviour
{
  /// <summary>
  /// Vertex budget per draw buffer; resize, addShapes and getAddableBufferIndex work out from it
  /// how many shape copies fit in one buffer.
  /// </summary>
  public const int MESH_VERTEX_MAX = 65000;
  public const int INVALID_SHAPE_ID = -1;
  public const int INVALID_MATERIAL_ID = -1;

  /// <summary>
  /// ShapeInfo handles store an index into this array, so buffers are only appended and never
  /// reordered while handles exist.
  /// </summary>
  private DrawBuffer[] _drawBuffers;
  private MaterialPropertyBlock _properties;
  /// <summary>
  /// The number of shapes one buffer may hold: MESH_VERTEX_MAX divided by the base mesh vertex
  /// count, remainder dropped; for example 65000 / 24 = 2708.
  /// </summary>
  private int _shapeMaxOfBuffer;
  /// <summary>
  /// Live shapes across all buffers: raised by addShape and addShapes, lowered by removeShape.
  /// </summary>
  private int _shapeCount;
  /// <summary>
  /// One UV offset per base material, indexed by material id; Update applies entry n to sub-mesh n,
  /// so material ids and sub-mesh indices share one numbering.
  /// </summary>
  private Vector2[] _mainTexOffsets;
  /// <summary>
  /// Layer index looked up by name in init and passed to each new DrawBuffer as the layer for the
  /// shapes it creates.
  /// </summary>
  private int _defaultLayer;

  [SerializeField]
  Mesh _baseMesh = null;
  [SerializeField]
  private Material[] _baseMaterials = null;
  [SerializeField]
  private Camera[] _cameras = null;
  /// <summary>
  /// Fixed bounds assigned to every combined mesh, so Unity's culling uses these rather than bounds
  /// computed from the baked copies.
  /// </summary>
  private Bounds _bounds = new Bounds();
  [SerializeField]
  private bool _castShadows = true;
  [SerializeField]
  private bool _receiveShadows = true;
  [SerializeField]
  private bool _useLightProbes = true;

  public MaterialPropertyBlock properties { get { return _properties; } set { _properties = value; } }
  public bool castShadows { get { return _castShadows; } set { _castShadows = value; } }
  public bool receiveShadows { get { return _receiveShadows; } set { _receiveShadows = value; } }
  public bool useLightProbes { get { return _useLightProbes; } set { _useLightProbes = value; } }
  /// <summary>
  /// 初期化
  /// </summary>
  public void init(int shapeCount, Bounds bounds, Camera[] cameras = null, Material[] baseMaterials = null, Mesh baseMesh = null)
  {
    if(cameras != null) {
      _cameras = cameras.Clone() as Camera[]; // シャローコピー、スコープ依存をなくす
    }
    // With no cameras, each DrawBuffer gets zero material sets and Update draws nothing, though
    // shapes can still be added.
    if(_cameras == null) {
      _cameras = new Camera[] { }; // 空が入る
    }
    if(baseMesh != null) {
      _baseMesh = baseMesh;
    }
    if(baseMaterials != null) {
      _baseMaterials = baseMaterials;
    }
    // Offsets start at zero for every material; without materials the array can stay null, and
    // then getUVOffset and setUVOffset do nothing.
    if(_baseMaterials != null) {
      _mainTexOffsets = new Vector2[_baseMaterials.Length];
    }
    _bounds = bounds;
    // resize reads _baseMesh and _cameras, so it must run after they are set above.
    resize(shapeCount);
    _defaultLayer = LayerMask.NameToLayer("Default");
  }

  /// <summary>
  /// 形の数を指定する
  /// </summary>
  /// <param name="shapeCount"></param>
  public void resize(int shapeCount)
  {
    int verticesAll = shapeCount * _baseMesh.vertexCount; // 描画するオブジェクトの全頂点数
    // Example: 5000 shapes of a 24-vertex mesh need 120000 vertices, so 120000 / 65000 + 1 = 2
    // buffers, with 2708 shapes in the first and 2292 in the second. An exact multiple of 65000
    // still adds one more buffer, which then gets zero shapes.
    int drawBufferCount = verticesAll / MESH_VERTEX_MAX + 1;
    _shapeMaxOfBuffer = MESH_VERTEX_MAX / _baseMesh.vertexCount;                         // 描画するオブジェクト
    // The buffer array is created only on the first call; later calls keep the existing number of
    // buffers and just resize each one.
    if(_drawBuffers == null) {                                                           // 初回
      _drawBuffers = new DrawBuffer[drawBufferCount];                                    // 要素数分の描画メモリ領域を確保
    }
    int countLeft = shapeCount;                                                          // 残りのオブジェクト数
    for(int i = 0; i < _drawBuffers.Length; i++) {
      // Fills buffers in order, up to _shapeMaxOfBuffer each; once countLeft reaches 0, the
      // remaining buffers get size 0, which DrawBuffer.resize treats as already large enough.
      int selfCount = _shapeMaxOfBuffer < countLeft ? _shapeMaxOfBuffer : countLeft;     // 自身の作成シェイプ数
      countLeft -= selfCount;                                                            // 自分の描画数を減らす
      // resize only reserves slots; no shape is live until addShape or addShapes claims one.
      if(_drawBuffers[i] == null) {
        _drawBuffers[i] = new DrawBuffer(selfCount, _cameras.Length, _bounds, _baseMaterials, _baseMesh, _defaultLayer);
      } else {
        _drawBuffers[i].resize(selfCount);                                               // バッファサイズ再指定
      }
    }
  }


  /// <summary>
  /// 複数の形を追加する
  /// </summary>
  /// <param name="count"></param>
  /// <returns></returns>
  public IHandle[] addShapes(int count)
  {
    // Before init there are no buffers, so null is returned instead of handles.
    if(_drawBuffers == null) {
      return null;
    }
    // One handle per requested shape, in the order created; a count of 0 skips the loop and yields
    // an empty array.
    IHandle[] shapeInfoHandles = new IHandle[count];
    int shapeInfoHandleInt = 0;
    int drawBufferIndex = 0;
    // Walks the buffers from the first, topping each up to _shapeMaxOfBuffer live shapes and
    // appending an empty buffer once all are full. Example with a limit of 2708: a buffer 0
    // holding 2700 takes 8 more, and the remaining 12 go to buffer 1.
    for(; count > 0; drawBufferIndex++) {
      if(drawBufferIndex >= _drawBuffers.Length) {
        Array.Resize(ref _drawBuffers, drawBufferIndex + 1);
        _drawBuffers[drawBufferIndex] = new DrawBuffer(0, _cameras.Length, _bounds, _baseMaterials, _baseMesh, _defaultLayer);
      }
      DrawBuffer drawBuffer = _drawBuffers[drawBufferIndex];
      if(drawBuffer == null) {
        continue;
      }
      // Counts live shapes, not slots, so room freed by removeShape is used again here.
      int left = _shapeMaxOfBuffer - drawBuffer.shapeCount;
      int selfCount = left < count ? left : count;                             // 自身の作成シェイプ数
      if(selfCount <= 0) {
        continue;
      }
      count -= selfCount;
      // DrawBuffer grows its slot arrays and combined mesh if needed before claiming the slots.
      int[] shapeIds = drawBuffer.addShapes(selfCount);
      for(int i = 0; i < shapeIds.Length; i++) {
        var shapeInfo = new ShapeInfo();
        shapeInfo.shapeId = shapeIds[i];
        shapeInfo.drawBufferIndex = drawBufferIndex;
        shapeInfoHandles[shapeInfoHandleInt] = shapeInfo;
        shapeInfoHandleInt++;
      }
      _shapeCount += selfCount;
    }
    return shapeInfoHandles;
  }


  /// <summary>
  /// 1つの形を追加する
  /// </summary>
  /// <returns></returns>
  public IHandle addShape()
  {
    if(_drawBuffers == null) {
      return null;
    }
    // Picks the first buffer whose live vertices plus one more copy stay within MESH_VERTEX_MAX,
    // appending a new buffer if none qualifies.
    int drawBufferIndex = getAddableBufferIndex();
    var shapeInfo = new ShapeInfo();
    shapeInfo.shapeId = _drawBuffers[drawBufferIndex].addShape();
    shapeInfo.drawBufferIndex = drawBufferIndex;
    _shapeCount++;
    return shapeInfo;
  }


  /// <summary>
  /// 形を削除する
  /// </summary>
  /// <param name="shapeInfoHandle"></param>
  public void removeShape(IHandle shapeInfoHandle)
  {
    // Only the slot is released: the combined mesh keeps its size, and the copy is hidden with a
    // zero-scale matrix until the slot is reused.
    ShapeInfo shapeInfo = (ShapeInfo)shapeInfoHandle;
    DrawBuffer drawBuffer = _drawBuffers[shapeInfo.drawBufferIndex];
    drawBuffer.removeShape(shapeInfo.shapeId);
    // Marks the handle as removed, so isValidHandle returns false for it from now on.
    shapeInfo.shapeId = INVALID_SHAPE_ID;
    _shapeCount--;
  }


  /// <summary>
  /// ハンドルが使用済みか確認する
  /// </summary>
  /// <param name="shapeInfoHandle"></param>
  /// <returns></returns>
  public bool isValidHandle(IHandle shapeInfoHandle)
  {
    if(shapeInfoHandle == null) {
      return false;
    }
    // An exact type comparison, so any other IHandle implementation is rejected.
    if(shapeInfoHandle.GetType() != typeof(ShapeInfo)) {
      return false;
    }
    ShapeInfo shapeInfo = (ShapeInfo)shapeInfoHandle;
    return (shapeInfo.shapeId != INVALID_SHAPE_ID);
  }

  /// <summary>
  /// The layer is tested against each camera's culling mask in updateMatrices, so a shape can be
  /// shown to some cameras and hidden from others.
  /// </summary>
  public void setLayer(IHandle shapeInfoHandle, int layer)
  {
    ShapeInfo shapeInfo = (ShapeInfo)shapeInfoHandle;
    DrawBuffer drawBuffer = _drawBuffers[shapeInfo.drawBufferIndex];
    drawBuffer.setLayer(shapeInfo.shapeId, layer);
  }

  /// <summary>
  /// Linear search by Material.name in which the first match wins; INVALID_MATERIAL_ID is returned
  /// when nothing matches or no materials are set.
  /// </summary>
  public int getMaterialId(string materialName)
  {
    if(_baseMaterials == null) {
      return INVALID_MATERIAL_ID;
    }
    for(int i = 0; i < _baseMaterials.Length; i++) {
      if(_baseMaterials[i].name == materialName) {
        return i;
      }
    }
    return INVALID_MATERIAL_ID;
  }

  /// <summary>
  /// Ids that isValidIndex rejects, or a missing offset array, read as a zero offset rather than
  /// failing.
  /// </summary>
  public Vector2 getUVOffset(int materialId)
  {
    if(_mainTexOffsets == null) {
      return Vector2.zero;
    }
    if(!_mainTexOffsets.isValidIndex(materialId)) {
      return Vector2.zero;
    }
    return _mainTexOffsets[materialId];
  }

  /// <summary>
  /// Only stores the value; Update copies it into the material texture offsets before the next
  /// draw.
  /// </summary>
  public void setUVOffset(int materialId, Vector2 uvOffset)
  {
    if(_mainTexOffsets == null) {
      return;
    }
    if(!_mainTexOffsets.isValidIndex(materialId)) {
      return;
    }
    _mainTexOffsets[materialId] = uvOffset;
  }

  /// <summary>
  /// 表示位置、回転、スケールを設定する
  /// </summary>
  /// <param name="position"></param>
  /// <param name="rotation"></param>
  /// <param name="scale"></param>
  public void setTRS(IHandle shapeInfoHandle, Vector3 position, Quaternion rotation, Vector3 scale)
  {
    // The matrix takes effect at the next Update, when updateMatrices copies the slot matrices
    // into each camera's compute buffers.
    ShapeInfo shapeInfo = (ShapeInfo)shapeInfoHandle;
    DrawBuffer drawBuffer = _drawBuffers[shapeInfo.drawBufferIndex];
    Matrix4x4 m = Matrix4x4.TRS(position, rotation, scale);
    drawBuffer.setMatrix(shapeInfo.shapeId, m);
  }


  /// <summary>
  /// 描画可能なバッファのインデックスを取得する
  /// </summary>
  /// <returns></returns>
  private int getAddableBufferIndex()
  {
    int drawBufferIndex = 0;
    for(; drawBufferIndex < _drawBuffers.Length; drawBufferIndex++) {
      // vertexCount covers live shapes only, so a buffer with removed shapes becomes eligible
      // again. Example with a 24-vertex mesh: a buffer at 64980 vertices fails, since 64980 + 24 >
      // 65000.
      if(_drawBuffers[drawBufferIndex].vertexCount + _baseMesh.vertexCount <= MESH_VERTEX_MAX) {
        break;
      }
    }
    if(drawBufferIndex >= _drawBuffers.Length) {                                     // バッファが溢れたら
      Array.Resize(ref _drawBuffers, drawBufferIndex + 1);                           // 描画バッファを1つ増やす
      _drawBuffers[drawBufferIndex] = new DrawBuffer(0, _cameras.Length, _bounds, _baseMaterials, _baseMesh, _defaultLayer); // 新しいバッファは初期化
    }
    return drawBufferIndex;
  }

  private void Update()
  {
    if(_drawBuffers == null) {
      return;
    }
    if(_cameras == null) {
      return;
    }
    // Cameras form the outer loop because each camera has its own material copies and compute
    // buffers, which updateMatrices fills with that camera's visibility just before its draws.
    for(int cameraIndex = 0; cameraIndex < _cameras.Length; cameraIndex++) {
      for(int drawBufferIndex = 0; drawBufferIndex < _drawBuffers.Length; drawBufferIndex++) {
        DrawBuffer drawBuffer = _drawBuffers[drawBufferIndex];
        if(drawBuffer == null) {
          continue;
        }
        Mesh mesh = drawBuffer.mesh;
        if(mesh == null) {
          continue;
        }
        int vertexCount = drawBuffer.vertexCount;
        // Buffers with no live shapes are skipped even though their mesh still holds hidden
        // copies.
        if(vertexCount <= 0) {
          continue;
        }
        Camera camera = _cameras[cameraIndex];
        if(camera == null) {
          continue;
        }
        if(!camera.isActiveAndEnabled) {
          continue;
        }
        // Shapes whose layer bit is missing from this camera's cullingMask get a zero-scale matrix
        // for this camera only.
        _drawBuffers[drawBufferIndex].updateMatrices(cameraIndex, camera.cullingMask);
        int subMeshCount = mesh.subMeshCount;
        for(int subMeshIndex = 0; subMeshIndex < subMeshCount; subMeshIndex++) {
          Material material = _drawBuffers[drawBufferIndex].getMaterial(cameraIndex, subMeshIndex);
          if(material == null) {
            continue;
          }
          // Offsets go onto this camera's material copy, using the sub-mesh index as the material
          // id.
          if(_mainTexOffsets != null && _mainTexOffsets.isValidIndex(subMeshIndex)) {
            material.SetTextureOffset("_MainTex", _mainTexOffsets[subMeshIndex]);
            material.SetTextureOffset("_BumpMap", _mainTexOffsets[subMeshIndex]);
            material.SetTextureOffset("_MetallicGlossMap", _mainTexOffsets[subMeshIndex]);
            material.SetTextureOffset("_EmissionMap", _mainTexOffsets[subMeshIndex]);
          }
          // Drawn at this component's transform and GameObject layer, and only for this camera;
          // the per-shape matrices reach the material only through the _shapeMatrices buffer bound
          // in MaterialData.resize.
          Graphics.DrawMesh(mesh,
                            transform.position,
                            transform.rotation,
                            material,
                            gameObject.layer,
                            camera,
                            subMeshIndex,
                            _properties,
                            _castShadows,
                            _receiveShadows,
                            _useLightProbes);
        }
      }
    }
  }

  private void OnDestroy()
  {
    if(_drawBuffers == null) {
      return;
    }
    // destroy releases each buffer's compute buffers; nulling the array afterwards makes Update,
    // addShape and addShapes return early.
    for(int i = 0; i < _drawBuffers.Length; i++) {
      if(_drawBuffers[i] == null) {
        continue;
      }
      _drawBuffers[i].destroy();
      _drawBuffers[i] = null;
    }
    _drawBuffers = null;
  }


  /// <summary>
  /// 描画情報
  /// </summary>
  private class DrawBuffer
  {
    /// <summary>
    /// Marks an empty entry in _usedShapes and _unusedShapes.
    /// </summary>
    private const int INVALID_USE_LIST_INDEX = -1;
    private static readonly Matrix4x4 DEFAULT_TRANSFORM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
    /// <summary>
    /// Zero scale collapses a copy to a point, which is how free, removed and culled slots are
    /// hidden without rebuilding the mesh.
    /// </summary>
    private static readonly Matrix4x4 INVISIBLE = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.zero);

    /// <summary>
    /// One entry per camera, indexed by camera index.
    /// </summary>
    private MaterialData[] _materialDatas;
    private Mesh _mesh = new Mesh();
    private int _shapeCount;
    private Bounds _bounds = new Bounds();
    /// <summary>
    /// Vertex total of live shapes only; the combined mesh holds a copy for every slot, live or
    /// not.
    /// </summary>
    private int _vertexCount;
    private int _triangleCount;
    private ShapeParameter[] _shapeParams = new ShapeParameter[] { };
    private Matrix4x4[] _shapeMatrices = new Matrix4x4[] { };
    private Mesh _baseMesh;
    private int _defaultLayer;
    /// <summary>
    /// Both lists have one entry per slot: _usedShapes lists claimed slot ids and _unusedShapes
    /// lists free ones, with -1 filling the gaps.
    /// </summary>
    private int[] _usedShapes = new int[] { };
    private int[] _unusedShapes = new int[] { };

    /// <summary>
    /// size is the initial slot count and materialDataCount is the number of cameras; each camera's
    /// MaterialData gets its own instanced materials.
    /// </summary>
    public DrawBuffer(int size, int materialDataCount, Bounds bounds, Material[] baseMaterials, Mesh baseMesh, int defaultLayer)
    {
      _baseMesh = baseMesh;
      _mesh.subMeshCount = baseMesh.subMeshCount;
      _materialDatas = new MaterialData[materialDataCount];
      if(baseMaterials != null) {
        for(int i = 0; i < materialDataCount; i++) {
          _materialDatas[i].init(baseMesh, baseMaterials);
        }
      }
      // Material sets must exist before resize so that it can size their compute buffers to the
      // slot count.
      resize(size);
      _bounds = bounds;
      _defaultLayer = defaultLayer;
    }

    /// <summary>
    /// 描画バッファのメッシュ取得
    /// </summary>
    public Mesh mesh { get { return _mesh; } }

    /// <summary>
    /// 描画オブジェクト数取得
    /// </summary>
    public int shapeCount { get { return _shapeCount; } }

    /// <summary>
    /// 描画頂点数取得
    /// </summary>
    public int vertexCount { get { return _vertexCount; } }


    /// <summary>
    /// デストラクタ
    /// </summary>
    ~DrawBuffer()
    {
      // Also reached from the finalizer; destroy nulls _materialDatas, so a second call returns at
      // once.
      destroy();
    }


    /// <summary>
    /// 描画物削除
    /// </summary>
    public void destroy()
    {
      if(_materialDatas == null) {
        return;
      }
      for(int i = 0; i < _materialDatas.Length; i++) {
        _materialDatas[i].destroy();
      }
      _materialDatas = null;
    }


    /// <summary>
    /// 形を追加する
    /// </summary>
    /// <returns></returns>
    public int addShape()
    {
      // Grows only when every slot is taken, since resize returns early while capacity suffices.
      resize(_shapeCount + 1);
      int shapeId = createShape();
      // Assigning vertices in resize recalculates the mesh bounds, so the fixed bounds are put
      // back after each change.
      _mesh.bounds = _bounds;
      return shapeId;
    }


    /// <summary>
    /// 複数の形を追加する
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public int[] addShapes(int count)
    {
      resize(_shapeCount + count);
      int[] shapeIds = new int[count];
      for(int i = 0; i < count; i++) {
        shapeIds[i] = createShape();
      }
      _mesh.bounds = _bounds;
      return shapeIds;
    }


    /// <summary>
    /// 形を削除する
    /// </summary>
    /// <param name="shapeId"></param>
    public void removeShape(int shapeId)
    {
      // Hides the copy and hands its slot back; the first -1 gap in _unusedShapes receives the id.
      setMatrix(shapeId, INVISIBLE);
      _vertexCount -= _baseMesh.vertices.Length;
      _triangleCount -= _baseMesh.triangles.Length;
      int usedShapesIndex = findUsedShapeOfInclude(shapeId);
      _usedShapes[usedShapesIndex] = INVALID_USE_LIST_INDEX;
      int unusedShapesIndex = findUnusedShapeOfInclude(INVALID_USE_LIST_INDEX);
      _unusedShapes[unusedShapesIndex] = shapeId;
      _shapeCount--;
    }


    /// <summary>
    /// 形の移動を行列で行う
    /// </summary>
    /// <param name="shapeId"></param>
    /// <param name="m"></param>
    public void setMatrix(int shapeId, Matrix4x4 m)
    {
      _shapeMatrices[shapeId] = m;
    }


    /// <summary>
    /// レイヤを指定する
    /// </summary>
    /// <param name="shapeId"></param>
    /// <param name="layer"></param>
    public void setLayer(int shapeId, int layer)
    {
      // Read per camera in updateMatrices as a bit index into cullingMask.
      _shapeParams[shapeId].layer = layer;
    }


    /// <summary>
    /// マテリアルを取得する
    /// </summary>
    /// <param name="materialDataId"></param>
    /// <param name="materialIndex"></param>
    /// <returns></returns>
    public Material getMaterial(int materialDataId, int materialIndex)
    {
      // materialDataId is the camera index and materialIndex the sub-mesh index; any out-of-range
      // value yields null, which Update skips.
      if(_materialDatas == null) {
        return null;
      }
      if(!_materialDatas.isValidIndex(materialDataId)) {
        return null;
      }
      Material[] materials = _materialDatas[materialDataId].materials;
      if(!materials.isValidIndex(materialIndex)) {
        return null;
      }
      return materials[materialIndex];
    }


    /// <summary>
    /// 回転行列を更新
    /// </summary>
    public void updateMatrices(int materialId, int cullingMask)
    {
      if(_materialDatas == null) {
        return;
      }
      if(!_materialDatas.isValidIndex(materialId)) {
        return;
      }
      // Built fresh on each call so the stored matrices stay unmasked and the next camera can
      // apply its own mask. Example: layer 8 with a mask containing bit 8 (256) keeps its matrix;
      // otherwise it gets INVISIBLE.
      Matrix4x4[] matrices = new Matrix4x4[_shapeMatrices.Length];
      for(int i = 0; i < matrices.Length; i++) {
        matrices[i] = ((cullingMask & (1 << _shapeParams[i].layer)) != 0) ? _shapeMatrices[i] : INVISIBLE;
      }
      _materialDatas[materialId].setData(matrices);
    }


    /// <summary>
    /// サイズを変更する
    /// </summary>
    public void resize(int size)
    {
      // 十分な空きがあればサイズを変更しない
      if(_shapeMatrices.Length >= size) {
        // Capacity never shrinks: an equal or smaller size leaves the slots, the mesh and the
        // compute buffers untouched.
        return;
      }
      //追加する分のメモリ確保
      int subMeshCount = _baseMesh.subMeshCount;
      int verticesCount = _baseMesh.vertexCount;
      // Index counts per sub-mesh for one copy, used both to size each sub-mesh's array and to
      // find where each copy starts.
      int[] trianglesCounts = new int[subMeshCount];
      for(int i = 0; i < trianglesCounts.Length; i++) {
        int[] triangles = _baseMesh.GetTriangles(i);
        if(triangles == null) {
          continue;
        }
        trianglesCounts[i] = triangles.Length;
      }
      _mesh.subMeshCount = subMeshCount;
      int verticesLength = verticesCount * size;
      int[] trianglesLengths = new int[subMeshCount];
      for(int i = 0; i < trianglesLengths.Length; i++) {
        trianglesLengths[i] = trianglesCounts[i] * size;
      }
      // Existing vertex data is read back so earlier copies keep their contents when the arrays
      // grow.
      Vector3[] vertices = _mesh.vertices;
      Vector3[] normals = _mesh.normals;
      Vector4[] tangents = _mesh.tangents;
      Color[] colors = _mesh.colors;
      Vector2[] uv = _mesh.uv;
      int[][] triangleses = new int[subMeshCount][];
      for(int i = 0; i < triangleses.Length; i++) {
        triangleses[i] = _mesh.GetTriangles(i);
      }
      // Old capacity; only slots from here up to size are filled in below.
      int shapeMatricesCount = _shapeMatrices.Length;
      //配列拡大
      if(_materialDatas != null) {
        for(int i = 0; i < _materialDatas.Length; i++) {
          // Replaces each camera's compute buffers with ones of the new size; their contents are
          // refilled by updateMatrices every frame.
          _materialDatas[i].resize(size);
        }
      }
      Array.Resize(ref _shapeMatrices, size);
      Array.Resize(ref _shapeParams, size);
      Array.Resize(ref _usedShapes, size);
      Array.Resize(ref _unusedShapes, size);
      Array.Resize(ref vertices, verticesLength);
      Array.Resize(ref normals, verticesLength);
      Array.Resize(ref tangents, verticesLength);
      Array.Resize(ref colors, verticesLength);
      Array.Resize(ref uv, verticesLength);
      for(int i = 0; i < triangleses.Length; i++) {
        Array.Resize(ref triangleses[i], trianglesLengths[i]);
      }
      int[] trianglesCounts2 = new int[subMeshCount];
      // New slots start hidden and free: an INVISIBLE matrix, no used entry, and their own id in
      // the unused list.
      for(int i = shapeMatricesCount; i < size; i++) {
        _shapeMatrices[i] = INVISIBLE;
        _usedShapes[i] = INVALID_USE_LIST_INDEX;
        _unusedShapes[i] = i;
        // Copy i's vertices start at verticesCount × i; with a 24-vertex mesh, copy 2 starts at
        // 48, so its triangle indices are shifted by 48 to point at its own vertices.
        int verticesOfs = verticesCount * i;
        ArrayUtility.setRange(ref vertices, verticesOfs, _baseMesh.vertices);
        ArrayUtility.setRange(ref normals, verticesOfs, _baseMesh.normals);
        ArrayUtility.setRange(ref tangents, verticesOfs, _baseMesh.tangents);
        ArrayUtility.setRange(ref colors, verticesOfs, _baseMesh.colors);
        ArrayUtility.setRange(ref uv, verticesOfs, _baseMesh.uv);
        for(int j = 0; j < trianglesCounts2.Length; j++) {
          // Start of copy i within sub-mesh j's index array.
          trianglesCounts2[j] = trianglesCounts[j] * i;
          ArrayUtility.setRange(ref triangleses[j], trianglesCounts2[j], _baseMesh.GetTriangles(j));
          for(int k = trianglesCounts2[j]; k < triangleses[j].Length; k++) {
            triangleses[j][k] += verticesOfs;
          }
        }
      }
      // Vertex attributes are assigned before SetTriangles so the new indices refer to vertices
      // already present in the mesh.
      _mesh.vertices = vertices;
      _mesh.normals = normals;
      _mesh.tangents = tangents;
      _mesh.colors = colors;
      _mesh.uv = uv;
      for(int i = 0; i < triangleses.Length; i++) {
        _mesh.SetTriangles(triangleses[i], i);
      }
    }


    /// <summary>
    /// Claims the first free slot id, records it in the first empty used entry, and resets it to an
    /// identity transform and the default layer, so a reused slot keeps nothing of a removed shape.
    /// Callers resize first so that a free slot exists.
    /// </summary>
    private int createShape()
    {
      int findUnusedShape = findUnusedShapeOfExclude(INVALID_USE_LIST_INDEX);
      int shapeId = _unusedShapes[findUnusedShape];
      _unusedShapes[findUnusedShape] = INVALID_USE_LIST_INDEX;
      // Counts only the copy just made live; getAddableBufferIndex and Update read this total.
      _vertexCount += _baseMesh.vertices.Length;
      _triangleCount += _baseMesh.triangles.Length;
      findUnusedShape = findUsedShapeOfInclude(INVALID_USE_LIST_INDEX);
      _usedShapes[findUnusedShape] = shapeId;
      setMatrix(shapeId, DEFAULT_TRANSFORM);
      setLayer(shapeId, _defaultLayer);
      _shapeCount++;
      return shapeId;
    }


    /// <summary>
    /// The four finders return the first index whose entry equals (Include) or differs from
    /// (Exclude) the value, or -1 when none does.
    /// </summary>
    private int findUsedShapeOfInclude(int shapeId)
    {
      for(int i = 0; i < _usedShapes.Length; i++) {
        if(_usedShapes[i] == shapeId) {
          return i;
        }
      }
      return -1;
    }


    private int findUnusedShapeOfInclude(int shapeId)
    {
      for(int i = 0; i < _unusedShapes.Length; i++) {
        if(_unusedShapes[i] == shapeId) {
          return i;
        }
      }
      return -1;
    }


    private int findUsedShapeOfExclude(int shapeId)
    {
      for(int i = 0; i < _usedShapes.Length; i++) {
        if(_usedShapes[i] != shapeId) {
          return i;
        }
      }
      return -1;
    }


    private int findUnusedShapeOfExclude(int shapeId)
    {
      for(int i = 0; i < _unusedShapes.Length; i++) {
        if(_unusedShapes[i] != shapeId) {
          return i;
        }
      }
      return -1;
    }
  }


  /// <summary>
  /// マテリアルデータ
  /// </summary>
  private struct MaterialData
  {
    /// <summary>
    /// One instanced copy per base material, so texture offsets and buffer bindings set for one
    /// camera and buffer leave the base materials and other copies alone.
    /// </summary>
    public Material[] materials;
    public ComputeBuffer[] computeBuffers; // マテリアルへの渡し口


    public void init(Mesh baseMesh, Material[] baseMaterials)
    {
      if(baseMesh == null || baseMaterials == null) {
        return;
      }
      materials = new Material[baseMaterials.Length];
      computeBuffers = new ComputeBuffer[baseMaterials.Length];
      for(int i = 0; i < baseMaterials.Length; i++) {
        Material baseMaterial = baseMaterials[i];
        if(baseMaterial == null) {
          continue;
        }
        Material material = UnityEngine.Object.Instantiate(baseMaterial);
        if(material == null) {
          continue;
        }
        // Gives the material the size of one copy within the combined mesh.
        material.SetInt("_vertexCount", baseMesh.vertexCount);
        materials[i] = material;
      }
    }


    public void resize(int size)
    {
      if(materials == null || computeBuffers == null || materials.Length != computeBuffers.Length) {
        return;
      }
      for(int i = 0; i < materials.Length; i++) {
        ComputeBuffer computeBuffer = computeBuffers[i];
        if(computeBuffer != null) {
          computeBuffer.Release();
        }
        // Each element holds one Matrix4x4 (16 floats, 64 bytes), one per slot; the old buffer is
        // released first and its data is not carried over.
        computeBuffer = new ComputeBuffer(size, Marshal.SizeOf(typeof(Matrix4x4)));
        Material material = materials[i];
        if(material == null) {
          continue;
        }
        material.SetBuffer("_shapeMatrices", computeBuffer);
        computeBuffers[i] = computeBuffer;
      }
    }


    public void setData(Matrix4x4[] shapeMatrices)
    {
      if(materials == null || computeBuffers == null || materials.Length != computeBuffers.Length) {
        return;
      }
      for(int i = 0; i < computeBuffers.Length; i++) {
        ComputeBuffer computeBuffer = computeBuffers[i];
        if(computeBuffer == null) {
          return;
        }
        // Uploads the masked matrices of every slot; the array length equals the slot count that
        // resize gave the buffer.
        computeBuffer.SetData(shapeMatrices);
      }
    }

    public void destroy()
    {
      // Releases the GPU buffers and drops both references, so later setData and resize calls
      // return early.
      if(computeBuffers != null) {
        for(int i = 0; i < computeBuffers.Length; i++) {
          ComputeBuffer computeBuffer = computeBuffers[i];
          if(computeBuffer == null) {
            return;
          }
          computeBuffer.Release();
          computeBuffer = null;
        }
      }
      materials = null;
      computeBuffers = null;
    }
  }


  /// <summary>
  /// 形情報
  /// </summary>
  private class ShapeInfo : IHandle
  {
    /// <summary>
    /// The handle callers hold: a buffer index plus a slot id, where a slot id of -1 marks a
    /// removed handle.
    /// </summary>
    public int _drawBufferIndex;
    public int _shapeId = INVALID_SHAPE_ID;

    public ShapeInfo()
    {
    }

    public int drawBufferIndex { get { return _drawBufferIndex; } set { _drawBufferIndex = value; } }
    public int shapeId { get { return _shapeId; } set { _shapeId = value; } }
  }

  private struct ShapeParameter
  {
    public int layer;
    public Matrix4x4 m;
  }
}
