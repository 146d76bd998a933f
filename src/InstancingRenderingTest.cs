/// <summary>
/// Instancingレンダリングテスト用クラス.
/// </summary>
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instancingレンダリングテストクラス.
/// </summary>
public partial class InstancingRenderingTest : MonoBehaviour
{
    /// <summary> MeshBatching用レンダラー. </summary>
    [SerializeField]
    private MeshBatchingRenderer        _batchingRenderer;

    /// <summary> アイソメトリックカメラ. </summary>
    [SerializeField]
    private IsometricViewCamera         _iCamera;

    /// <summary> 生成プレハブ. </summary>
    [SerializeField]
    private GameObject                  _prefab;

    /// <summary>
    /// Grid size in cells along x and z; one shape or prefab is placed at each integer position (x,
    /// 0, z).
    /// </summary>
    [SerializeField]
    private int                         _xSize      = 10;
    [SerializeField]
    private int                         _zSize      = 10;

    /// <summary>
    /// Chooses between drawing through _batchingRenderer and instantiating _prefab for each cell;
    /// it is read in both Start and Update.
    /// </summary>
    [SerializeField]
    private bool                        _isInstancing = true;

    /// <summary> インスタンスID管理リスト. </summary>
    private List<IHandle>               _shapeIds   = new List<IHandle> ();

    /// <summary>
    /// Euler angles applied to every batched shape each frame, so inspector edits show immediately.
    /// </summary>
    [SerializeField]
    private Vector3                     _rot        = Vector3.zero;

    // Use this for initialization
    private void Start()
    {
        // Instancing
        if (_isInstancing)
        {
            // The bounds centre uses integer division before the float cast: a 10 by 10 grid gives
            // centre (5, 0, 5) and size (10, 0, 10), and an 11-wide grid gives centre x 5.
            _batchingRenderer.init(1, new Bounds(new Vector3((float)( _xSize / 2 ), 0.0f, (float)(_zSize / 2)), new Vector3((float)_xSize, 0.0f, (float)_zSize)), null, null, null);
            _shapeIds.AddRange(_batchingRenderer.addShapes(_xSize * _zSize));
        }

        // idx follows x-major order, so cell (x, z) takes handle x * _zSize + z; on a 10 by 10
        // grid, cell (2, 3) uses handle 23.
        int idx = 0;
        for (int x = 0; x < _xSize; ++x)
        {
            for (int z = 0; z < _zSize; ++z)
            {
                Vector3 pos = new Vector3((float)x, 0.0f, (float)z);
                // Instancing
                if(_isInstancing)
                {
                    _batchingRenderer.setTRS(_shapeIds[idx], pos, Quaternion.identity, Vector3.one);
                    idx++;
                }
                else if(_prefab != null)
                {
                    // Prefab
                    GameObject prefab = Instantiate(_prefab) as GameObject;
                    prefab.transform.position = pos;

                    // Every material of every child renderer is switched to the Standard shader;
                    // Renderer.materials returns per-renderer material instances, so shared
                    // material assets are not altered.
                    Renderer[] renderers    = prefab.GetComponentsInChildren<Renderer>();
                    Shader shaderWk         = Shader.Find("Standard");
                    if(renderers != null && shaderWk != null)
                    {
                        for(int i = 0;i < renderers.Length;i++)
                        {
                            Renderer rendererWk = renderers[i];
                            if(rendererWk == null)
                            {
                                continue;
                            }
                            Material[] materials = rendererWk.materials;
                            if(materials == null)
                            {
                                continue;
                            }
                            for(int j = 0;j < materials.Length;j++)
                            {
                                materials[j].shader = shaderWk;
                            }
                        }
                    }
                }
            }
        }

    }

    // Update is called once per frame
    private void Update()
    {
        // 動的生成削除テスト
        if (Input.GetKeyDown(KeyCode.W))
        {
            // Random.Range with int arguments excludes the maximum, so any index from 0 to Count -
            // 1 can be removed; later handles shift down, and the loop below moves them to earlier
            // cells.
            if (_shapeIds.Count > 0)
            {
                // ランダムで削除.
                int index = Random.Range(0, _shapeIds.Count);
                _batchingRenderer.removeShape(_shapeIds[index]);
                _shapeIds.RemoveAt(index);
            }
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            // The new handle is appended, and it gets a grid position below only while the handle
            // count stays within _xSize * _zSize.
            _shapeIds.Add(_batchingRenderer.addShape());
        }

        // カメラコントロール処理
        if (Input.GetMouseButton(0) && Input.GetMouseButton(1))
        {
            // Holding both buttons dollies the camera along its forward axis at half the mouse Y
            // movement; the right button alone spins the camera instead.
            _iCamera.targetMoveVec = _iCamera.transform.forward * Input.GetAxis("TOOL_MOUSE_MOVE_" + "Y");
            _iCamera.targetMoveVec *= 0.5f;
        }
        else if (Input.GetMouseButton(1)) // RightClick
        {
            _iCamera.cameraSpinVec = new Vector2(-Input.GetAxis("TOOL_MOUSE_MOVE_" + "X"), Input.GetAxis("TOOL_MOUSE_MOVE_" + "Y"));
        }
        // A positive zoom axis reduces targetLength by five per unit.
        _iCamera.targetLength -= Input.GetAxis("TOOL_CAMERA_ZOOM") * 5;
        /// カメラの平行移動.
        if (Input.GetMouseButton(2)) // CenterClick
        {
            // Middle-button panning along the camera's right and up axes replaces any dolly vector
            // set above in the same frame.
            _iCamera.targetMoveVec = _iCamera.transform.right * -Input.GetAxis("TOOL_MOUSE_MOVE_" + "X") + _iCamera.transform.up * -Input.GetAxis("TOOL_MOUSE_MOVE_" + "Y");
            _iCamera.targetMoveVec *= 0.5f;
        }

        // 回転順路.
        int idx = 0;
        for (int x = 0; x < _xSize; ++x)
        {
            for (int z = 0; z < _zSize; ++z)
            {
                Vector3 pos = new Vector3((float)x, 0.0f, (float)z);
                // Instancing
                if (_isInstancing && idx < _shapeIds.Count)
                {
                    _batchingRenderer.setTRS(_shapeIds[idx], pos, Quaternion.Euler(_rot), Vector3.one);
                    idx++;
                }
            }
        }
    }
}
