/*
 * Simulates one pooled particle for the emulator. start takes its initial lifetime, color,
 * rotation, size and upward speed from the emulator's main settings; update moves it, applies each
 * enabled over-lifetime and by-speed module against its normalised age, and sends position, half
 * size, color and rotation to the info setter. When its age leaves the range 0 to 1 it sends a
 * hidden state, a zero size with a transparent color, and becomes free for reuse.
 */
using UnityEngine;

public class ParticleSystemEmulatorParticle
{
	public bool					isAlive;

	/// <summary>
	/// Age value for a particle that is not running; it is below 0, so it never counts as alive.
	/// </summary>
	private const float			INVALID_ALIVE_TIME_PARCENT	= -1.0f;
	/// <summary>
	/// Normalised age from 0 at start to 1 at the end of the lifetime; the module curves are
	/// evaluated with it.
	/// </summary>
	private float				_aliveTimePercent			= INVALID_ALIVE_TIME_PARCENT;
	/// <summary>
	/// Reciprocal of the lifetime in seconds, so each update adds dt times this value to the age.
	/// </summary>
	private float				_invLifeTime;

	private Vector3				_position					= Vector3.zero;
	private Vector3				_velocity					= Vector3.zero;
	private Quaternion			_rotation					= Quaternion.identity;

	private Color				_color						= Color.white;
	private Color				_startColor					= Color.white;
	private float				_size;
	private float				_startSize;

	private IParticleInfoSetter	_infoSetter;


	public interface IParticleInfoSetter
	{
		void setParticleInfo( Vector3 pos, float size, Color color, Quaternion rot );
	}


	public void init( IParticleInfoSetter infoSetter )
	{
		_infoSetter				= infoSetter;
	}

	public void start( ParticleSystemEmulator particleSystemEmulator, Vector3 wldPos )
	{
		_position				= wldPos;

		float lifeTime			= particleSystemEmulator.main.startLifetime.Evaluate( 0.0f );	// The parameter is odd.. but ok
		// A zero or negative lifetime leaves _invLifeTime at its previous value, which is 0 after
		// reset or construction, and then the age does not advance.
		if( lifeTime > 0.0f )
		{
			_invLifeTime		= 1.0f / lifeTime;
		}

		isAlive					= true;
		_aliveTimePercent		= 0.0f;

		_startColor				= particleSystemEmulator.main.startColor.Evaluate( 0.0f );
		_rotation				= calcRotation( Quaternion.identity,
												particleSystemEmulator.main.startRotationX,
												particleSystemEmulator.main.startRotationY,
												particleSystemEmulator.main.startRotationZ );
		_startSize				= particleSystemEmulator.main.startSize.Evaluate( 0.0f );

		_velocity.x				= 0.0f;
		_velocity.z				= 0.0f;
		// Particles start moving straight along +Y at the start speed; the X and Z parts come only
		// from velocity over lifetime.
		_velocity.y				= particleSystemEmulator.main.startSpeed.Evaluate( 0.0f );

		_color					= _startColor;
		_size					= _startSize;
	}

	public void end()
	{
		_aliveTimePercent		= INVALID_ALIVE_TIME_PARCENT;

		if( _infoSetter != null )
		{
			_infoSetter.setParticleInfo( Vector3.zero, 0.0f, new Color( 0, 0, 0, 0 ), Quaternion.identity );
		}
	}

	public void update( ParticleSystemEmulator particleSystemEmulator, float dt )
	{
		if( particleSystemEmulator == null || !isAlive )
		{
			return;
		}

		// The move uses the velocity from the previous step, before velocity over lifetime
		// overwrites it below.
		_position				= _position + _velocity * dt;

		if( particleSystemEmulator.rotationOverLifetime.enabled )
		{
			_rotation				= calcRotation( _rotation,
													particleSystemEmulator.rotationOverLifetime.x,
													particleSystemEmulator.rotationOverLifetime.y,
													particleSystemEmulator.rotationOverLifetime.z );
		}
		if( particleSystemEmulator.velocityOverLifetime.enabled )
		{
			_velocity.x				= particleSystemEmulator.velocityOverLifetime.x.Evaluate( _aliveTimePercent );
			_velocity.y				= particleSystemEmulator.velocityOverLifetime.y.Evaluate( _aliveTimePercent );
			_velocity.z				= particleSystemEmulator.velocityOverLifetime.z.Evaluate( _aliveTimePercent );
		}
		if( particleSystemEmulator.rotationBySpeed.enabled )
		{
			// not use speed value to control rotation
			_rotation				= calcRotation( _rotation,
													particleSystemEmulator.rotationBySpeed.x,
													particleSystemEmulator.rotationBySpeed.y,
													particleSystemEmulator.rotationBySpeed.z );
		}
		if( particleSystemEmulator.colorOverLifetime.enabled )
		{
			// Worked out from the start color each step, so the result does not compound.
			_color					= calcColor( _startColor, particleSystemEmulator.colorOverLifetime.color );
		}
		if( particleSystemEmulator.colorBySpeed.enabled )
		{
			// not use speed value to control color
			_color					= calcColor( _color, particleSystemEmulator.colorBySpeed.color );
		}
		if( particleSystemEmulator.sizeOverLifetime.enabled )
		{
			_size					= calcSize( _startSize, particleSystemEmulator.sizeOverLifetime.size );
		}
		if( particleSystemEmulator.sizeBySpeed.enabled )
		{
			// not use speed value to control size
			_size					= calcSize( _size, particleSystemEmulator.sizeBySpeed.size );
		}

		// With a lifetime of 2 seconds and dt 0.1 the age grows by 0.05 per step; it reaches 1.0
		// after 20 steps and stays alive, and ends on the 21st.
		_aliveTimePercent		+= _invLifeTime * dt;

		isAlive					= ( _aliveTimePercent >= 0.0f && _aliveTimePercent <= 1.0f );

		if( _infoSetter != null )
		{
			if( isAlive )
			{
				// The setter receives half of the current size.
				_infoSetter.setParticleInfo( _position, _size * 0.5f, _color, _rotation );
			}
			else
			{
				_infoSetter.setParticleInfo( Vector3.zero, 0.0f, new Color( 0, 0, 0, 0 ), Quaternion.identity );

				// Putting the age back to the invalid value happens only when a setter is present.
				_aliveTimePercent	= INVALID_ALIVE_TIME_PARCENT;
			}
		}
	}

	public void reset()
	{
		_aliveTimePercent		= INVALID_ALIVE_TIME_PARCENT;
		_invLifeTime			= 0.0f;
		_position				= Vector3.zero;
		_velocity				= Vector3.zero;
		_rotation				= Quaternion.identity;
		_color					= Color.white;
		_size					= 0.0f;

		_startColor				= Color.white;
		_startSize				= 0.0f;

		if( _infoSetter != null )
		{
			_infoSetter.setParticleInfo( _position, _size, _color, _rotation );
		}
	}

	/// <summary>
	/// Each curve value is read as degrees at the current age and turned into a half angle for an
	/// axis quaternion; 90 on X gives (0.707, 0, 0, 0.707), a quarter turn. The result is composed
	/// onto srcRot on every update, so the turn adds up per step regardless of dt.
	/// </summary>
	private Quaternion calcRotation( Quaternion srcRot, ParticleSystem.MinMaxCurve x, ParticleSystem.MinMaxCurve y, ParticleSystem.MinMaxCurve z )
	{
		// half angles in radians
		float rx			= x.Evaluate( _aliveTimePercent ) * Mathf.Deg2Rad * 0.5f;
		float ry			= y.Evaluate( _aliveTimePercent ) * Mathf.Deg2Rad * 0.5f;
		float rz			= z.Evaluate( _aliveTimePercent ) * Mathf.Deg2Rad * 0.5f;

		Quaternion qx		= new Quaternion( Mathf.Sin( rx ), 0.0f, 0.0f, Mathf.Cos( rx ) );
		Quaternion qy		= new Quaternion( 0.0f, Mathf.Sin( ry ), 0.0f, Mathf.Cos( ry ) );
		Quaternion qz		= new Quaternion( 0.0f, 0.0f, Mathf.Sin( rz ), Mathf.Cos( rz ) );

		Quaternion q		= qz * qy * qx;

		return srcRot * q;
	}

	private Color	calcColor( Color srcColor, ParticleSystem.MinMaxGradient colorCurve )
	{
		// The gradient color multiplies the source color channel by channel, alpha included.
		return srcColor * colorCurve.Evaluate( _aliveTimePercent );
	}

	private float	calcSize( float srcSize, ParticleSystem.MinMaxCurve sizeCurve )
	{
		return srcSize * sizeCurve.Evaluate( _aliveTimePercent );
	}
}
