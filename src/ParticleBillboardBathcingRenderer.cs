/*
 * Collects each particle's position, size, color and rotation into one array and draws every slot
 * in a single call as points, with the material reading the per-particle data from a GPU compute
 * buffer. init sizes the array from the source particle system's emission settings, builds a point
 * mesh and copies the source renderer's material. getInfoSetter then hands out one
 * ParticleInfoSetter per slot, and each setter writes its slot through updateParticleDrawInfo.
 * Each frame the whole array is uploaded and drawn, either per active camera with DrawMesh in
 * Update or with DrawProcedural in OnRenderObject, as _drawProcedual selects.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class ParticleBillboardBathcingRenderer : MonoBehaviour {

	/// <summary>
	/// Its marshalled size is the compute buffer stride, so adding or reordering fields changes the
	/// memory layout the GPU reads.
	/// </summary>
	public struct ParticleDrawInfo{
		public Vector3 pos;
		public float size;
		public Color color;
		public Quaternion rot;
	}

	private const string SHADER_NAME_PREFIX = "Fuse/Custom/";

	[SerializeField] private bool _castShadows;
	[SerializeField] private bool _recieveShadows;
	[SerializeField] private bool _drawProcedual;
	private Camera[]				_cameras;

	private Mesh 					_mesh;
	private Material 				_material;
	private ComputeBuffer 			_particleInfoBuffer;
	private ParticleDrawInfo[]		_particleInfos;

	private ParticleSystem 			_srcParticleSystem;
	private int						_emitParticleCount;
	private int						_preCreatedParticleCount;

	public int drawableCount{
		get{ return _particleInfos != null ? _particleInfos.Length : 0; }
	}

	public ParticleSystem srcParticleSystem{
		get{
			return _srcParticleSystem;
		}

		set{
			_srcParticleSystem = value;
		}
	}

	public int emitParticleCount{
		get{
			return _emitParticleCount;
		}
	}
	
	public bool init(ParticleSystem particleSystem, int count, Camera[] cameras){
		if(particleSystem == null){
			return false;
		}

		ParticleSystemRenderer psr = particleSystem.GetComponent<ParticleSystemRenderer>();
		if(psr == null){
			return false;
		}

		_srcParticleSystem = particleSystem;
		// Both rates are sampled at time 0 and each is rounded up, e.g. rateOverTime 10.2 and
		// rateOverDistance 0 give 11 + 0 = 11.
		int emitCount = Mathf.CeilToInt(_srcParticleSystem.emission.rateOverDistance.Evaluate( 0.0f ) ) + Mathf.CeilToInt(_srcParticleSystem.emission.rateOverTime.Evaluate( 0.0f ) );

		int burstCount = 0;
		int count2 = _srcParticleSystem.emission.burstCount;
		if(count2 > 0){
			ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[count2];
			count2 = _srcParticleSystem.emission.GetBursts(bursts);

			if(count2 > 0){
				for(int i=0; i<count2; i++){
					ParticleSystem.Burst burst = bursts[i];
					// Bursts timed after the main duration are ignored, and the rest add their
					// maxCount.
					if(burst.time > _srcParticleSystem.main.duration){
						continue;
					}

					burstCount += burst.maxCount;
				}
			}
		}
		
		_emitParticleCount = emitCount + burstCount;

		// Slots per emitter times the requested count, e.g. (11 + 5) * 100 = 1600, capped at
		// 65535; zero emission gives an empty array and getInfoSetter then returns null.
		int particleCount = _emitParticleCount  * count;
		particleCount = Mathf.Min(65535,particleCount);

		_particleInfos = new ParticleDrawInfo[ particleCount ];

		_mesh = new Mesh();

		// One zero-position vertex and one index per slot, so placement comes entirely from the
		// buffer data.
		_mesh.vertices = new Vector3[ particleCount ];
		int[] indices = new int[ particleCount ];
		for(var i=0; i<particleCount; i++){
			indices[i] = i;
		}

		_mesh.SetIndices( indices , MeshTopology.Points, 0);
		// Near-infinite bounds keep Unity's frustum culling from skipping the mesh, whose real
		// extent lives only in the buffer.
		_mesh.bounds = new Bounds( Vector3.zero, new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ) );

		_particleInfoBuffer = new ComputeBuffer( particleCount, Marshal.SizeOf( typeof( ParticleDrawInfo ) ));
		// A copy keeps the buffer binding off the shared material of the source renderer.
		_material = new Material(psr.sharedMaterial);
		_material.SetBuffer( "_particleInfos", _particleInfoBuffer );

		setCameras(cameras);

		return true;
	}

	public void setCameras(Camera[] cameras){
		_cameras = cameras;
	}

	public ParticleInfoSetter getInfoSetter(){
		// Slots are handed out in order and never reused, so once every slot has a setter this
		// returns null.
		if( _particleInfos == null || !_particleInfos.isValidIndex( _preCreatedParticleCount ) ){
			return null;
		}

		ParticleInfoSetter ret = new ParticleInfoSetter( this, _preCreatedParticleCount );

		_preCreatedParticleCount++;

		return ret;
	}

	private void OnDestroy(){
		if(_particleInfoBuffer != null){
			_particleInfoBuffer.Release();
			_particleInfoBuffer = null;
		}
	}
	
	private void Update () {
		if( _drawProcedual || _cameras == null || _mesh == null || _material == null || _particleInfoBuffer == null || _particleInfos == null){
			return;
		}

		// The full array is uploaded, including slots no setter has written yet, which stay at
		// default zero values.
		_particleInfoBuffer.SetData(_particleInfos);

		for (int j = 0; j < _cameras.Length; j++) {
			var c = _cameras[j];
			if (c == null || !c.isActiveAndEnabled) {
				continue;
			}

			Graphics.DrawMesh(_mesh, transform.position, transform.rotation, _material, gameObject.layer, c, 0, null, _castShadows, _recieveShadows);
		}
	}

	private void OnRenderObject(){
		if( !_drawProcedual || _material == null || _particleInfoBuffer == null || _particleInfos == null){
			return;
		}

		_particleInfoBuffer.SetData(_particleInfos);
        _material.SetPass(0);

		// One point per slot, without _mesh or _cameras, into whichever camera is currently
		// rendering.
		Graphics.DrawProcedural( MeshTopology.Points, _particleInfos.Length );
	}

	private void updateParticleDrawInfo(int id, ref ParticleDrawInfo particleDrawInfo){
		if(_particleInfos == null || !_particleInfos.isValidIndex(id)){
			return;
		}

		_particleInfos[id] = particleDrawInfo;
	}

	public class ParticleInfoSetter : ParticleSystemEmulatorParticle.IParticleInfoSetter{
		private ParticleBillboardBathcingRenderer _renderer;
		private int _particleId;

		/// <summary>
		/// Reused on every call to avoid a new struct each time; the array keeps its own copy of
		/// the values.
		/// </summary>
		private ParticleDrawInfo _tmpDrawInfo = new ParticleDrawInfo();

		public ParticleInfoSetter(ParticleBillboardBathcingRenderer renderer, int particleId){
			_renderer = renderer;
			_particleId = particleId;
		}

		public void setParticleInfo(Vector3 pos, float size, Color color, Quaternion rot){
			if(_renderer == null){
				return;
			}

			_tmpDrawInfo.pos = pos;
			_tmpDrawInfo.size = size;
			_tmpDrawInfo.color = color;
			_tmpDrawInfo.rot = rot;

			_renderer.updateParticleDrawInfo(_particleId, ref _tmpDrawInfo);
		}
	}
}
