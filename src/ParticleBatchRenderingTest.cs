/*
 * Renders a 255 by 255 grid of point particles whose per-particle data lives in a ComputeBuffer.
 * Start builds a point mesh with one index per particle, fills _particleInfos as a grid on the xz
 * plane, and sizes the buffer from ParticleInfo's layout. Update rewrites the data, refreshes the
 * mesh bounds, uploads the array and binds it to the material as "_particleInfos". It then draws
 * with Graphics.DrawMesh for each camera, unless _drawProcedual is set, in which case
 * OnRenderObject draws the points procedurally. OnDestroy releases the buffer.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public partial class ParticleBatchRenderingTest : MonoBehaviour
{
    /// <summary>
    /// Marshal.SizeOf of this struct sets the buffer stride: three, one, four and four floats give
    /// 48 bytes per element, in field order.
    /// </summary>
    struct ParticleInfo
    {
        public Vector3          pos;    // 位置.
        public float            size;   // サイズ.
        public Color            color;  // 色.
        public Quaternion       rot;    // 回転.
    }

    [SerializeField]
    private Camera[]            _cameras;

    [SerializeField]
    private float               _size           = 1.0f;

    [SerializeField]
    private Color               _color          = Color.white;

    [SerializeField]
    private bool                _castShadows;

    [SerializeField]
    private bool                _recieveShadows;

    [SerializeField]
    private Shader              _shader;

    [SerializeField]
    private Texture             _texture;

    [SerializeField]
    private GameObject          _trs;

    [SerializeField]
    private bool                _drawProcedual  = false;

    private Mesh                _mesh;
    private ComputeBuffer       _computeBuffer;
    private Material            _material;
    private MaterialPropertyBlock _properties;
    private ParticleInfo[]      _particleInfos;


    void Start()
    {
        _mesh       = new Mesh();
        _material   = new Material(_shader);
        _material.mainTexture = _texture;

        // とりあえず点が 255 * 255 描画.
        int count   = 255;
        count       = 255;
        int particleCount     = count * count;
        _mesh.vertices  = new Vector3[particleCount];
        int[] indices   = new int[particleCount];
        for (int i = 0; i < indices.Length; ++i)
        {
            indices[i] = i;
        }
        _mesh.SetIndices(indices, MeshTopology.Points, 0);

        _computeBuffer  = new ComputeBuffer(particleCount, Marshal.SizeOf(typeof(ParticleInfo)));
        _particleInfos  = new ParticleInfo[particleCount];
        Vector3 min     = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max     = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        for (int n = 0; n < particleCount; ++n)
        {
            // Row-major mapping: n = 256 gives x = 1 and y = 1, placed at (1, 0, 1); positions
            // span 0 to 254 on both axes.
            int x               = n / count;
            int y               = n % count;
            _particleInfos[n].pos   = new Vector3((float)x, 0.0f, (float)y);
            _particleInfos[n].size  = 0.4f;
            _particleInfos[n].color = Color.white;
            _particleInfos[n].rot   = Quaternion.identity;

            min         = Vector3.Min(min, _particleInfos[n].pos);
            max         = Vector3.Max(max, _particleInfos[n].pos);
        }

        Bounds bounds = new Bounds();
        bounds.SetMinMax(min, max);
        _mesh.bounds    = bounds;
    }

    void OnDestroy()
    {
        if(_computeBuffer != null)
        {
            // Set to null after release so that a later call does not release it again.
            _computeBuffer.Release();
            _computeBuffer = null;
        }
    }

    void Update()
    {
        if(_cameras == null || _mesh == null)
        {
            return;
        }
        Quaternion q   =  _trs != null ? _trs.transform.rotation : Quaternion.identity;
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        for (int n = 0; n < _particleInfos.Length; ++n)
        {
            if (_particleInfos[n].pos.y > 0)
            {
                // Only particles above y = 0 move, and the step scales with Time.time, so the fall
                // speeds up over play time; with gravity (0, -9.81, 0), Time.time 2 and deltaTime
                // 0.016, y drops about 0.31 in one frame.
                _particleInfos[n].pos += Physics.gravity * Time.time * Time.deltaTime;
            }

            _particleInfos[n].size  = _size;
            _particleInfos[n].color = _color;
            _particleInfos[n].rot   = q;

            min         = Vector3.Min(min, _particleInfos[n].pos);
            max         = Vector3.Max(max, _particleInfos[n].pos);
        }
        // The bounds follow the current positions, so the mesh is culled against where the
        // particles are now.
        Bounds bounds       = new Bounds();
        bounds.SetMinMax(min, max);
        _mesh.bounds         = bounds;

        // The whole array is copied to the buffer every frame.
        _computeBuffer.SetData(_particleInfos);

        _material.SetBuffer("_particleInfos", _computeBuffer);

        if (!_drawProcedual)
        {
            foreach (Camera camera in _cameras)
            {
                if (camera == null)
                {
                    continue;
                }
                Graphics.DrawMesh(_mesh, transform.position, transform.rotation, _material, gameObject.layer, camera, 0, _properties, _castShadows, _recieveShadows);
            }
        }
    }

    void OnRenderObject()
    {
        if(_drawProcedual)
        {
            // SetPass binds the material, with the buffer set in Update, before DrawProcedural
            // issues one point per particle without using _mesh.
            _material.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Points, _particleInfos.Length);
        }
    }
}
