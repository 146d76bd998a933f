// Stand-in for the engine's ParticleSystem: its settings by module and a play clock; no particles are drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }

	/// <summary>The renderer of a particle system (its material).</summary>
	public class ParticleSystemRenderer : Renderer
	{
		/// <summary>
		/// Adds no settings to Renderer's, while Unity's ParticleSystemRenderer also carries a
		/// render mode, a mesh, a sort mode and more.
		/// </summary>
		public ParticleSystemRenderer() { }
	}

	/// <summary>
	/// Settings kept by module (each module struct edits the system it came from, as in the engine). Play starts a clock
	/// that runs at simulationSpeed: the system emits for startDelay + duration (for ever when loop), and is playing until
	/// its last particles' startLifetime has passed after emission ends. Defaults are the engine's for a new system.
	/// </summary>
	public class ParticleSystem : Behaviour
	{
		[System.Serializable] internal class Data { public bool enabled; public MinMaxCurve x, y, z, size; public MinMaxGradient color; }

		// main
		float _duration = 5f, _simulationSpeed = 1f;
		bool _loop = true;
		MinMaxCurve _startDelay = 0f, _startLifetime = 5f, _startSpeed = 5f, _startSize = 1f, _startRotationX = 0f, _startRotationY = 0f, _startRotationZ = 0f;
		MinMaxGradient _startColor = Color.white;
		// emission and shape
		bool _emissionEnabled = true, _shapeEnabled = true;
		MinMaxCurve _rateOverTime = 10f, _rateOverDistance = 0f;
		Burst[] _bursts = new Burst[0];
		ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
		float _radius = 1f;
		// over lifetime / by speed
		readonly Data _rotationOverLifetime = new Data(), _velocityOverLifetime = new Data(), _rotationBySpeed = new Data();
		readonly Data _colorOverLifetime = new Data { color = Color.white }, _colorBySpeed = new Data { color = Color.white };
		readonly Data _sizeOverLifetime = new Data { size = 1f }, _sizeBySpeed = new Data { size = 1f };

		// clock
		bool _playing, _emitting;
		float _time, _aliveUntil;

		public ParticleSystem() { }

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public RotationOverLifetimeModule rotationOverLifetime { get { return new RotationOverLifetimeModule(_rotationOverLifetime); } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(_velocityOverLifetime); } }
		public RotationBySpeedModule rotationBySpeed { get { return new RotationBySpeedModule(_rotationBySpeed); } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(_colorOverLifetime); } }
		public ColorBySpeedModule colorBySpeed { get { return new ColorBySpeedModule(_colorBySpeed); } }
		public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(_sizeOverLifetime); } }
		public SizeBySpeedModule sizeBySpeed { get { return new SizeBySpeedModule(_sizeBySpeed); } }

		//---------------------------------------------------------------------------
		// playing
		//---------------------------------------------------------------------------
		/// <summary>True from Play until emission has ended and the last particles have lived out.</summary>
		public bool isPlaying { get { return _playing && (_emitting || _time < _aliveUntil); } }
		public bool isEmitting { get { return _playing && _emitting; } }

		/// <summary>The longest a particle can live (the curve's value at 0 and 1, whichever is larger).</summary>
		float lifetime { get { return Mathf.Max(_startLifetime.Evaluate(0f), _startLifetime.Evaluate(1f)); } }

		IEnumerable<ParticleSystem> systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
		}

		/// <summary>Starts (or restarts after Stop) emitting from time 0.</summary>
		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem ps in systems(withChildren)) {
				if (ps._emitting) { continue; }
				ps._playing = ps._emitting = true;
				ps._time = 0f;
				ps._aliveUntil = 0f;
			}
		}

		/// <summary>Stops emitting; the particles out already live on.</summary>
		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem ps in systems(withChildren)) {
				if (!ps._emitting) { continue; }
				ps._emitting = false;
				// Each stopped system plays on for lifetime, the larger of startLifetime's values
				// at 0 and 1, so a curve going 1 to 3 to 1 gives 1. In Unity each particle lives
				// the lifetime drawn when it was emitted, so isPlaying can stay true longer there.
				ps._aliveUntil = ps._time + ps.lifetime;
			}
		}

		/// <summary>Removes every particle out.</summary>
		public void Clear(bool withChildren = true)
		{
			foreach (ParticleSystem ps in systems(withChildren)) { ps._aliveUntil = ps._time; }
		}

		void Update()
		{
			if (!_playing) { return; }
			_time += Time.deltaTime * _simulationSpeed;
			// A two-constant startDelay gives its upper end on every play here, where Unity picks
			// a delay within the range.
			float end = _startDelay.Evaluate(0f) + _duration;
			if (_emitting && !_loop && _time >= end) {
				_emitting = false;
				_aliveUntil = end + lifetime;
			}
			if (!_emitting && _time >= _aliveUntil) { _playing = false; }
		}

		//---------------------------------------------------------------------------
		// modules
		//---------------------------------------------------------------------------
		public struct MainModule
		{
			readonly ParticleSystem _ps;
			internal MainModule(ParticleSystem ps) { _ps = ps; }
			public float duration { get { return _ps._duration; } set { _ps._duration = value; } }
			public bool loop { get { return _ps._loop; } set { _ps._loop = value; } }
			public float simulationSpeed { get { return _ps._simulationSpeed; } set { _ps._simulationSpeed = value; } }
			public MinMaxCurve startDelay { get { return _ps._startDelay; } set { _ps._startDelay = value; } }
			public MinMaxCurve startLifetime { get { return _ps._startLifetime; } set { _ps._startLifetime = value; } }
			public MinMaxCurve startSpeed { get { return _ps._startSpeed; } set { _ps._startSpeed = value; } }
			public MinMaxCurve startSize { get { return _ps._startSize; } set { _ps._startSize = value; } }
			public MinMaxCurve startRotationX { get { return _ps._startRotationX; } set { _ps._startRotationX = value; } }
			public MinMaxCurve startRotationY { get { return _ps._startRotationY; } set { _ps._startRotationY = value; } }
			public MinMaxCurve startRotationZ { get { return _ps._startRotationZ; } set { _ps._startRotationZ = value; } }
			public MinMaxGradient startColor { get { return _ps._startColor; } set { _ps._startColor = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem _ps;
			internal EmissionModule(ParticleSystem ps) { _ps = ps; }
			public bool enabled { get { return _ps._emissionEnabled; } set { _ps._emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return _ps._rateOverTime; } set { _ps._rateOverTime = value; } }
			public MinMaxCurve rateOverDistance { get { return _ps._rateOverDistance; } set { _ps._rateOverDistance = value; } }
			/// <summary>
			/// Read-only here; in Unity burstCount can also be set, which resizes the list of
			/// bursts.
			/// </summary>
			public int burstCount { get { return _ps._bursts.Length; } }
			public void SetBursts(Burst[] bursts) { _ps._bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone(); }
			/// <summary>Copies the bursts into the array; returns how many were copied.</summary>
			public int GetBursts(Burst[] bursts)
			{
				int n = System.Math.Min(bursts.Length, _ps._bursts.Length);
				System.Array.Copy(_ps._bursts, bursts, n);
				return n;
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem _ps;
			internal ShapeModule(ParticleSystem ps) { _ps = ps; }
			public bool enabled { get { return _ps._shapeEnabled; } set { _ps._shapeEnabled = value; } }
			public ParticleSystemShapeType shapeType { get { return _ps._shapeType; } set { _ps._shapeType = value; } }
			public float radius { get { return _ps._radius; } set { _ps._radius = value; } }
		}

		/// <summary>Three curves over a particle's life (x, y, z).</summary>
		public struct RotationOverLifetimeModule
		{
			readonly Data _d;
			internal RotationOverLifetimeModule(Data d) { _d = d; }
			public bool enabled { get { return _d.enabled; } set { _d.enabled = value; } }
			public MinMaxCurve x { get { return _d.x; } set { _d.x = value; } }
			public MinMaxCurve y { get { return _d.y; } set { _d.y = value; } }
			public MinMaxCurve z { get { return _d.z; } set { _d.z = value; } }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly Data _d;
			internal VelocityOverLifetimeModule(Data d) { _d = d; }
			public bool enabled { get { return _d.enabled; } set { _d.enabled = value; } }
			public MinMaxCurve x { get { return _d.x; } set { _d.x = value; } }
			public MinMaxCurve y { get { return _d.y; } set { _d.y = value; } }
			public MinMaxCurve z { get { return _d.z; } set { _d.z = value; } }
		}

		public struct RotationBySpeedModule
		{
			readonly Data _d;
			internal RotationBySpeedModule(Data d) { _d = d; }
			public bool enabled { get { return _d.enabled; } set { _d.enabled = value; } }
			public MinMaxCurve x { get { return _d.x; } set { _d.x = value; } }
			public MinMaxCurve y { get { return _d.y; } set { _d.y = value; } }
			public MinMaxCurve z { get { return _d.z; } set { _d.z = value; } }
		}

		public struct ColorOverLifetimeModule
		{
			readonly Data _d;
			internal ColorOverLifetimeModule(Data d) { _d = d; }
			public bool enabled { get { return _d.enabled; } set { _d.enabled = value; } }
			public MinMaxGradient color { get { return _d.color; } set { _d.color = value; } }
		}

		public struct ColorBySpeedModule
		{
			readonly Data _d;
			internal ColorBySpeedModule(Data d) { _d = d; }
			public bool enabled { get { return _d.enabled; } set { _d.enabled = value; } }
			public MinMaxGradient color { get { return _d.color; } set { _d.color = value; } }
		}

		public struct SizeOverLifetimeModule
		{
			readonly Data _d;
			internal SizeOverLifetimeModule(Data d) { _d = d; }
			public bool enabled { get { return _d.enabled; } set { _d.enabled = value; } }
			public MinMaxCurve size { get { return _d.size; } set { _d.size = value; } }
		}

		public struct SizeBySpeedModule
		{
			readonly Data _d;
			internal SizeBySpeedModule(Data d) { _d = d; }
			public bool enabled { get { return _d.enabled; } set { _d.enabled = value; } }
			public MinMaxCurve size { get { return _d.size; } set { _d.size = value; } }
		}

		//---------------------------------------------------------------------------
		// values
		//---------------------------------------------------------------------------
		/// <summary>A burst of count particles at a time (min to max).</summary>
		public struct Burst
		{
			/// <summary>
			/// Holds only a time and a count range, while Unity's Burst also has a cycle count, a
			/// repeat interval and a probability, and keeps its count as a MinMaxCurve.
			/// </summary>
			public float time;
			public short minCount, maxCount;
			public Burst(float time, short count) { this.time = time; minCount = maxCount = count; }
			public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
		}

		enum CurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

		/// <summary>A constant, a range, or curves scaled by a multiplier.</summary>
		public struct MinMaxCurve
		{
			/// <summary>
			/// The mode and values stay private here, where Unity exposes them as mode, constant,
			/// constantMin, constantMax, curve, curveMin, curveMax and curveMultiplier.
			/// </summary>
			CurveMode _mode;
			float _min, _max, _multiplier;
			AnimationCurve _curveMin, _curveMax;

			public MinMaxCurve(float constant) : this() { _mode = CurveMode.Constant; _max = constant; }
			public MinMaxCurve(float min, float max) : this() { _mode = CurveMode.TwoConstants; _min = min; _max = max; }
			public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { _mode = CurveMode.Curve; _multiplier = multiplier; _curveMax = curve; }
			public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { _mode = CurveMode.TwoCurves; _multiplier = multiplier; _curveMin = min; _curveMax = max; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }

			/// <summary>The value at time (0..1); ranges give their upper end, as the engine's one-argument Evaluate does.</summary>
			public float Evaluate(float time)
			{
				if (_mode == CurveMode.Constant || _mode == CurveMode.TwoConstants) { return _max; }
				return (_curveMax != null ? _curveMax.Evaluate(time) : 0f) * _multiplier;
			}
		}

		/// <summary>A colour, two colours, or a gradient.</summary>
		public struct MinMaxGradient
		{
			Color _min, _max;
			Gradient _gradient;

			public MinMaxGradient(Color color) : this() { _max = color; }
			public MinMaxGradient(Color min, Color max) : this() { _min = min; _max = max; }
			public MinMaxGradient(Gradient gradient) : this() { _gradient = gradient; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }

			/// <summary>The colour at time (0..1); two colours give the second.</summary>
			public Color Evaluate(float time) { return _gradient != null ? _gradient.Evaluate(time) : _max; }
		}
	}
}
