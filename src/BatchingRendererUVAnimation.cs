/*
 * Each frame, moves the UV offsets that a MeshBatchingRenderer keeps for each material. Each
 * entry's speed is scaled by a shared coefficient and the frame delta, and each axis is wrapped
 * back into 0 to 1. The renderer applies these offsets to its materials when it next draws.
 */
using UnityEngine;


/// <summary>
/// mesh batching rendererのマテリアルuvを動かし続ける
/// </summary>
public class BatchingRendererUVAnimation : MonoBehaviour
{
  /// <summary>
  /// Set by pause and cleared by resume; while it is set, Update leaves every offset where it is,
  /// so the textures hold still.
  /// </summary>
  private bool _isPaused;

  [SerializeField]
  private MeshBatchingRenderer _batchingRenderer = default;
  [SerializeField]
  private AnimationData[] _animDatas = default;
  [SerializeField]
  private float _animSpeedCoefficient = 1f;

  public float animSpeedCoefficient { get { return _animSpeedCoefficient; } set { _animSpeedCoefficient = value; } }

  /// <summary>
  /// 初期化
  /// </summary>
  /// <param name="batchingRenderer"></param>
  /// <param name="animDatas"></param>
  public void init(MeshBatchingRenderer batchingRenderer, AnimationData[] animDatas)
  {
    _batchingRenderer = batchingRenderer;
    _animDatas = animDatas;
  }


  /// <summary>
  /// 更新を止める
  /// </summary>
  public void pause()
  {
    _isPaused = true;
  }


  /// <summary>
  /// 更新を再開する
  /// </summary>
  public void resume()
  {
    _isPaused = false;
  }


  /// <summary>
  /// 更新
  /// </summary>
  private void Update()
  {
    if(_batchingRenderer == null) {
      return;
    }
    if(_animDatas == null) {
      return;
    }
    if(_isPaused) {
      return;
    }
    // Speed is in UV units per second, so movement follows the TimeAdapter delta rather than the
    // frame count.
    float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
    var animCoefficient = _animSpeedCoefficient;
    for(int i = 0; i < _animDatas.Length; i++) {
      int matId = _animDatas[i].materialId;
      // -1 is the id getMaterialId returns when no base material has the requested name, so
      // entries that matched nothing are skipped.
      if(matId == -1)
        continue;
      Vector2 uvOfs = _batchingRenderer.getUVOffset(matId);
      uvOfs += (_animDatas[i].speed * animCoefficient * deltaTime);
      // Worked case: offset 0.9 plus speed 0.5 × 0.4 s gives 1.1, which becomes 0.1; a negative
      // such as -0.2 becomes 0.8. Exactly 1.0 is kept, because the test is strict.
      uvOfs.x = uvOfs.x > 1f ? uvOfs.x - Mathf.Floor(uvOfs.x) : uvOfs.x; // 1.6 => 0.6
      uvOfs.x = uvOfs.x < 0f ? uvOfs.x - Mathf.Floor(uvOfs.x) : uvOfs.x; // -1.6 => 0.4
      uvOfs.y = uvOfs.y > 1f ? uvOfs.y - Mathf.Floor(uvOfs.y) : uvOfs.y; // 1.6 => 0.6
      uvOfs.y = uvOfs.y < 0f ? uvOfs.y - Mathf.Floor(uvOfs.y) : uvOfs.y; // -1.6 => 0.4
      _batchingRenderer.setUVOffset(_animDatas[i].materialId, uvOfs);
    }
  }

  /// <summary>
  /// uvアニメーション情報
  /// </summary>
  [System.Serializable]
  public struct AnimationData
  {
    public int materialId;
    public Vector2 speed;
  }
}
