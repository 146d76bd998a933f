/*
 * Plays a particle effect in script instead of through Unity's own simulation. init reads the
 * settings of the renderer's source ParticleSystem into the nested module classes and builds a
 * fixed pool of particles. play places the emitter and rewinds its clock by the start delay. Each
 * update then advances the clock, adds timed and burst emissions to an accumulator, starts free
 * pooled particles for its whole part, and steps every particle, which passes its state to the
 * renderer through the info setter. Playback ends once the duration has passed and no particle is
 * alive.
 */
using UnityEngine;

public class ParticleSystemEmulator
{
	public bool					isPlaying;
	public bool					isPause;

	public Main					main;
	public Emission				emission;
	public Shape				shape;
	public RotationOverLifetime	rotationOverLifetime;
	public VelocityOverLifetime	velocityOverLifetime;
	public RotationBySpeed		rotationBySpeed;
	public ColorOverLifetime	colorOverLifetime;
	public ColorBySpeed			colorBySpeed;
	public SizeOverLifetime		sizeOverLifetime;
	public SizeBySpeed			sizeBySpeed;

	/// <summary>
	/// Starts negative after play by the start delay and counts up; emission runs only while it
	/// lies in [0, duration).
	/// </summary>
	private float							_time;				// timer
	/// <summary>
	/// Holds fractional particle counts between updates, so a rate too low to emit one particle per
	/// frame still emits over several frames.
	/// </summary>
	private	float							_toEmitAccumulator;	// the number of particles to be emitted
	private	ParticleSystem.Burst[]			_bursts;
	private Vector3							_wldPos				= Vector3.zero;
	/// <summary>
	/// Added to the position given to play, so the emitter sits this far from that point.
	/// </summary>
	private Vector3							_offset				= Vector3.zero;
	/// <summary>
	/// Fixed pool sized by the renderer's emitParticleCount; a particle is reused once it is no
	/// longer alive, and emission cannot exceed this size.
	/// </summary>
	private ParticleSystemEmulatorParticle[]_particles;


	/// <summary>
	/// Settings from the main module; particles evaluate the start values at curve time 0 when they
	/// start.
	/// </summary>
	public class Main
	{
		public float						duration;
		public ParticleSystem.MinMaxCurve	startDelay;
		public ParticleSystem.MinMaxCurve	startLifetime;
		public ParticleSystem.MinMaxGradient startColor;
		public ParticleSystem.MinMaxCurve	startRotationX;
		public ParticleSystem.MinMaxCurve	startRotationY;
		public ParticleSystem.MinMaxCurve	startRotationZ;
		public ParticleSystem.MinMaxCurve	startSize;
		public ParticleSystem.MinMaxCurve	startSpeed;

		public Main( ParticleSystem.MainModule mainModule )
		{
			duration		= mainModule.duration;
			startDelay		= mainModule.startDelay;
			startLifetime	= mainModule.startLifetime;
			startColor		= mainModule.startColor;
			startRotationX	= mainModule.startRotationX;
			startRotationY	= mainModule.startRotationY;
			startRotationZ	= mainModule.startRotationZ;
			startSize		= mainModule.startSize;
			startSpeed		= mainModule.startSpeed;
		}
	}

	public class Emission
	{
		public bool							enabled;
		public ParticleSystem.MinMaxCurve	rateOverDistance;
		public ParticleSystem.MinMaxCurve	rateOverTime;

		public Emission( ParticleSystem.EmissionModule emissionModule )
		{
			enabled			= emissionModule.enabled;
			rateOverDistance= emissionModule.rateOverDistance;
			rateOverTime	= emissionModule.rateOverTime;
		}
	}

	public class Shape
	{
		public bool							enabled;
		public ParticleSystemShapeType		shapeType;
		public float						radius;

		public Shape( ParticleSystem.ShapeModule shapeModule )
		{
			enabled		= shapeModule.enabled;
			shapeType	= shapeModule.shapeType;
			radius		= shapeModule.radius;
		}
	}

	public class RotationOverLifetime
	{
		public bool							enabled;
		public ParticleSystem.MinMaxCurve	x;
		public ParticleSystem.MinMaxCurve	y;
		public ParticleSystem.MinMaxCurve	z;

		public RotationOverLifetime( ParticleSystem.RotationOverLifetimeModule rotationOverLifetimeModule )
		{
			enabled		= rotationOverLifetimeModule.enabled;
			x			= rotationOverLifetimeModule.x;
			y			= rotationOverLifetimeModule.y;
			z			= rotationOverLifetimeModule.z;
		}
	}

	public class VelocityOverLifetime
	{
		public bool							enabled;
		public ParticleSystem.MinMaxCurve	x;
		public ParticleSystem.MinMaxCurve	y;
		public ParticleSystem.MinMaxCurve	z;

		public VelocityOverLifetime( ParticleSystem.VelocityOverLifetimeModule velocityOverLifetimeModule )
		{
			enabled		= velocityOverLifetimeModule.enabled;
			x			= velocityOverLifetimeModule.x;
			y			= velocityOverLifetimeModule.y;
			z			= velocityOverLifetimeModule.z;
		}
	}

	public class RotationBySpeed
	{
		public bool							enabled;
		public ParticleSystem.MinMaxCurve	x;
		public ParticleSystem.MinMaxCurve	y;
		public ParticleSystem.MinMaxCurve	z;

		public RotationBySpeed( ParticleSystem.RotationBySpeedModule rotationBySpeedModule )
		{
			enabled		= rotationBySpeedModule.enabled;
			x			= rotationBySpeedModule.x;
			y			= rotationBySpeedModule.y;
			z			= rotationBySpeedModule.z;
		}
	}

	public class ColorOverLifetime
	{
		public bool							enabled;
		public ParticleSystem.MinMaxGradient color;

		public ColorOverLifetime( ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule )
		{
			enabled	= colorOverLifetimeModule.enabled;
			color	= colorOverLifetimeModule.color;
		}
	}

	public class ColorBySpeed
	{
		public bool							enabled;
		public ParticleSystem.MinMaxGradient color;

		public ColorBySpeed( ParticleSystem.ColorBySpeedModule colorBySpeedModule )
		{
			enabled	= colorBySpeedModule.enabled;
			color	= colorBySpeedModule.color;
		}
	}

	public class SizeOverLifetime
	{
		public bool							enabled;
		public ParticleSystem.MinMaxCurve	size;

		public SizeOverLifetime( ParticleSystem.SizeOverLifetimeModule sizeOverLifetimeModule )
		{
			enabled	= sizeOverLifetimeModule.enabled;
			size	= sizeOverLifetimeModule.size;
		}
	}

	public class SizeBySpeed
	{
		public bool							enabled;
		public ParticleSystem.MinMaxCurve	size;

		public SizeBySpeed( ParticleSystem.SizeBySpeedModule sizeBySpeedModule )
		{
			enabled	= sizeBySpeedModule.enabled;
			size	= sizeBySpeedModule.size;
		}
	}


	/// <summary>
	/// Fails when there is no renderer, no source system or no particles to pool; on success the
	/// modules are read once here, so settings changed on the ParticleSystem later do not reach the
	/// emulator unless init runs again.
	/// </summary>
	public bool init( ParticleBillboardBathcingRenderer renderer, Vector3 offset )
	{
		if( renderer == null || renderer.srcParticleSystem == null || renderer.emitParticleCount <= 0 )
		{
			return false;
		}

		var ps = renderer.srcParticleSystem;

		_particles			= new ParticleSystemEmulatorParticle[ renderer.emitParticleCount ];
		for( int i = 0; i < _particles.Length; ++i )
		{
			_particles[ i ]			= new ParticleSystemEmulatorParticle();
			// Every particle reports to the same setter from the renderer.
			_particles[ i ].init( renderer.getInfoSetter() );
		}

		int burstCount		= ps.emission.burstCount;
		// With no bursts _bursts stays null, and update skips the burst step.
		if( burstCount > 0 )
		{
			_bursts			= new ParticleSystem.Burst[ burstCount ];
			ps.emission.GetBursts( _bursts );
		}

		main						= new Main( ps.main );
		emission					= new Emission( ps.emission );
		shape						= new Shape( ps.shape );
		rotationOverLifetime		= new RotationOverLifetime( ps.rotationOverLifetime );
		velocityOverLifetime		= new VelocityOverLifetime( ps.velocityOverLifetime );
		rotationBySpeed				= new RotationBySpeed( ps.rotationBySpeed );
		colorOverLifetime			= new ColorOverLifetime( ps.colorOverLifetime );
		colorBySpeed				= new ColorBySpeed( ps.colorBySpeed );
		sizeOverLifetime			= new SizeOverLifetime( ps.sizeOverLifetime );
		sizeBySpeed					= new SizeBySpeed( ps.sizeBySpeed );

		_offset						= offset;

		return true;
	}

	public void update( float dt )
	{
		if( !isPlaying || isPause )
		{
			return;
		}

		if( _particles == null )
		{
			return;
		}

		// The time before this step is kept so each burst can be tested against the window this
		// update covers.
		float oldT			= _time;

		_time				+= dt;

		float duration		= main.duration;


		// emission
		if( emission.enabled == true && _time >= 0.0f && _time < duration )
		{
			// range: 0 to 1
			float t					= duration > float.Epsilon ? _time / duration : duration;

			// Both rates are scaled by dt and summed; for example a total of 10 per second at dt
			// 0.016 adds 0.16 a frame, so the seventh frame reaches 1.12 and starts one particle.
			_toEmitAccumulator		+= emission.rateOverDistance.Evaluate( t ) * dt;
			_toEmitAccumulator		+= emission.rateOverTime.Evaluate( t ) * dt;

			// Burst
			if( _bursts != null )
			{
				for( int i = 0; i < _bursts.Length; ++i )
				{
					// The half-open test [oldT, _time) fires each burst in exactly one update: a
					// burst at 0.5 is missed by the window 0.484 to 0.5 and caught by 0.5 to
					// 0.516.
					if( _bursts[ i ].time >= oldT && _bursts[ i ].time < _time )
					{
						// Here, we don't know exactly how Unity emits the Burst particles. So, I decided to add arguments together.
						_toEmitAccumulator	+= UnityEngine.Random.Range( (int)_bursts[ i ].minCount, (int)_bursts[ i ].maxCount );
					}
				}
			}


			// Only the whole part is emitted; the fraction stays for later frames.
			int emitCount			= Mathf.FloorToInt( _toEmitAccumulator );

			// Walks the pool from the front and starts particles that are not alive until
			// emitCount have started or the pool runs out.
			for( int i = 0, emitted = 0; i < _particles.Length && emitted < emitCount; ++i )
			{
				var particle		= _particles[ i ];
				if( particle == null || particle.isAlive == true )
				{
					continue;
				}

				particle.start( this, _wldPos + getEmitOffset( t ) );
				++emitted;
			}

			// The full emitCount is taken off even when fewer particles were free, so emissions
			// that found no free slot are dropped rather than carried over.
			_toEmitAccumulator		-= emitCount;
		}

		// update particles and check active particles
		bool isAnyAlive		= ( _time < duration );
		for( int i = 0; i < _particles.Length; ++i )
		{
			var particle		= _particles[ i ];
			if( particle == null )
			{
				continue;
			}

			particle.update( this, dt );

			isAnyAlive			= isAnyAlive || particle.isAlive;
		}

		// Playing stops only when the duration has passed and the last particle has died.
		if( !isAnyAlive )
		{
			isPlaying			= false;
		}
	}

	public void play( Vector3 wldPos )
	{
		isPlaying				= true;

		_wldPos					= wldPos + _offset;
		// A delay of 0.5 puts the clock at -0.5, so update emits nothing until half a second of dt
		// has gone by.
		_time					= -getDelay();
		_toEmitAccumulator		= 0.0f;
	}

	public void stop()
	{
		isPlaying				= false;
		// Puts the clock beyond any duration, so no emission can happen and the first alive test
		// in update starts false.
		_time					= float.MaxValue;
	}

	/// <summary>
	/// Ends every pooled particle, which hides it through the info setter, without changing the
	/// playing state.
	/// </summary>
	public void clear()
	{
		if( _particles == null )
		{
			return;
		}

		for( int i = 0; i < _particles.Length; ++i )
		{
			var particle		= _particles[ i ];
			if( particle == null )
			{
				continue;
			}

			particle.end();
		}
	}

	public void pause()
	{
		isPause					= true;
	}

	public void resume()
	{
		isPause					= false;
	}

	/// <summary>
	/// Returns the emulator and every particle to their initial values while keeping the pool,
	/// settings and offset from init.
	/// </summary>
	public void reset()
	{
		isPlaying				= false;
		isPause					= false;
		_time					= 0.0f;
		_toEmitAccumulator		= 0.0f;
		_wldPos					= Vector3.zero;

		if( _particles == null )
		{
			return;
		}

		for( int i = 0; i < _particles.Length; ++i )
		{
			var particle		= _particles[ i ];
			if( particle == null )
			{
				continue;
			}

			particle.reset();
		}
	}



	/// <summary>
	/// With the shape module off, or for any shape except Cone, particles start exactly at the
	/// emitter position.
	/// </summary>
	private Vector3 getEmitOffset( float t )
	{
		if( !shape.enabled )
		{
			return Vector3.zero;
		}

		var type		= shape.shapeType;
		switch( type )
		{
		default:
			return Vector3.zero;

		case ParticleSystemShapeType.Cone:
			{
				const float angleRange		= Mathf.PI;	// 180degree
				float randomAngle			= UnityEngine.Random.Range( -angleRange, angleRange );

				float radius				= shape.radius;

				// Gives a random point on a circle of the shape radius in the XZ plane; an angle
				// of π/2 with radius 2 gives (2, 0, 0).
				return new Vector3( Mathf.Sin( randomAngle ) * radius, 0.0f, Mathf.Cos( randomAngle ) * radius );
			}
		}
	}

	private float getDelay()
	{
		// The delay is read once per play by evaluating the start delay curve at time 0.
		return main.startDelay.Evaluate( 0.0f );
	}
}
