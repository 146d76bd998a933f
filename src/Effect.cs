/*
 * Plays a visual effect made of several particle systems and an optional animator as one unit,
 * with play, pause, resume, stop, clear and status checks. Pausing sets each particle system's
 * simulation speed and the animator speed to zero. Resuming puts back the per-system speeds that
 * Awake recorded before anything ran. Awake must therefore run before pause or resume if authored
 * speeds are to come back; without it every system resumes at 1.0. Null entries in the particle
 * array are skipped by every loop.
 */
using UnityEngine;


// 演出の制御を行うためのクラス.
public class Effect : MonoBehaviour
{
	// メンバ定数の定義.


	// メンバ変数の宣言.
	[SerializeField]
	private ParticleSystem[] _particles;	// 演出時に表示されるパーティクル.
	/// <summary>
	/// The animator is expected to have a state named "Entry" on layer 0 for playback and a state
	/// named "End" that marks completion.
	/// </summary>
	[SerializeField]
	private Animator _animator;	// パーティクル演出中に制御するアニメーション.


	/// <summary>
	/// Parallel to _particles by index and filled once in Awake. Slots for null particles stay 0,
	/// but those slots are never read, because the loops skip null particles.
	/// </summary>
	private float[] _defaultSimulationSpeeds;			// パーティクルの標準速度配列.
	/// <summary>
	/// Only reported back through isPausedParticles. It does not gate play, stop or any other call.
	/// </summary>
	private bool _isPaused;	// 演出がポーズ中であるかのフラグ.


	// プロパティの定義.


	//! 演出を再生します.
	public void play()
	{
		// Runs before playback so that a paused effect does not restart frozen at simulation speed
		// 0 and animator speed 0.
		resume();
		playParticles();
		playAnimator();
	}

	//! 演出を一時停止します.
	public void pause()
	{
		pauseParticles();
		setAnimatorSpeed( 0.0f );

		// Set even when there are no particles or no active animator, so the flag can read true
		// while nothing was actually frozen.
		_isPaused = true;
	}

	//! 演出を再開します.
	public void resume()
	{
		resumeParticles();
		// Speed 1.0 is forced here. An animator speed other than 1.0 set elsewhere is overwritten
		// on resume or play.
		setAnimatorSpeed( 1.0f );

		_isPaused = false;
	}

	//! 演出を停止します.
	public virtual void stop()
	{
		if ( _particles == null )
		{
			return;
		}

		// 再生中のパーティクルを停止します
		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			// The false argument limits the call to this system and not its child systems.
			// Particles already alive stay visible until their lifetime ends.
			particle.Stop( false );
		}
	}

	// 演出再生中のパーティクルを削除し、クリアする.
	public void clear()
	{
		if ( _particles == null )
		{
			return;
		}

		// 再生中のパーティクルを削除します
		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			// Removes the particles that are alive right now. It does not stop emission, so a
			// playing system keeps spawning new ones.
			particle.Clear( false );
		}
	}

	//! 演出中かの判定.
	public bool isPlaying()
	{
		// True if any particle system is still playing or the animator has not reached "End". An
		// effect with neither returns false.
		if ( isPlayingParticles() )
		{
			return true;
		}

		if ( isPlayingAnimator() )
		{
			return true;
		}

		return false;
	}

	//! エフェクトの再生中かの判定.
	public bool isEmittingEffect()
	{
		// A null array gives false. An empty array, or one holding only nulls, gives true.
		return isEmittingParticles();
	}

	//! パーティクルがポーズ中かの判定.
	public bool isPausedParticles()
	{
		return _isPaused;
	}

	//! パーティクルの大きさを調整.
	public void setParticleScale( Vector3 scale )
	{
		if ( _particles == null )
		{
			return;
		}

		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			// Writes the same local scale to each system's own transform. It does not scale this
			// component's GameObject.
			particle.transform.localScale = scale;
		}
	}

	//! 演出が使用中のパーティクル取得.
	public ParticleSystem[] getParticleSystems()
	{
		// Returns the serialized array itself, so changes made by the caller affect this effect.
		return _particles;
	}


	// 初期化を行う.
	protected virtual void Awake()
	{
		// 初期化.
		initDefaultSimulationSpeeds();

		// Stopping and then clearing makes the effect start with nothing visible even if a system
		// was set to play on awake.
		stop();
		clear();
	}


	// パーティクルの演出を再生します.
	private void playParticles()
	{
		if ( _particles == null )
		{
			return;
		}

		// パーティクルを再生します
		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			particle.Play( false );
		}
	}


	// アニメーターの演出を再生します.
	private void playAnimator()
	{
		if ( _animator == null )
		{
			return;
		}

		// 最初からアニメーションを再生させます.
		_animator.Play( "Entry", 0, 0.0f );
	}


	// パーティクルを一時停止します.
	private void pauseParticles()
	{
		if ( _particles == null )
		{
			return;
		}

		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			ParticleSystem.MainModule main = particle.main;

			// The MainModule is a struct, but setting a property on it writes straight through to
			// the particle system. Simulation speed 0 freezes particles in place without removing
			// them.
			main.simulationSpeed = 0.0f;
		}
	}


	// パーティクルを再開します.
	private void resumeParticles()
	{
		if ( _particles == null )
		{
			return;
		}

		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			ParticleSystem.MainModule main = particle.main;

			// Example: a system authored at 2.0 goes back to 2.0; an index past the recorded array
			// falls back to 1.0.
			main.simulationSpeed = getDefaultSimulationSpeed( cnt );
		}
	}


	// アニメーターの速度を設定します.
	private void setAnimatorSpeed( float speed )
	{
		// An inactive or disabled animator is left untouched, so it keeps whatever speed it had
		// when it is later enabled.
		if ( _animator == null || !_animator.isActiveAndEnabled )
		{
			return;
		}

		_animator.speed = speed;
	}


	// パーティクルの再生中かの判定.
	private bool isPlayingParticles()
	{
		if ( _particles == null )
		{
			return false;
		}

		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			// 1つでもプレイ中のパーティクルがあれば演出中と判定します.
			if ( particle.isPlaying )
			{
				return true;
			}
		}

		return false;
	}


	// アニメーターの再生中かの判定.
	private bool isPlayingAnimator()
	{
		// With no active animator, only the particles decide whether isPlaying reports true.
		if ( _animator == null || !_animator.isActiveAndEnabled )
		{
			return false;
		}

		// Reads the current state. The result is true until the animator reaches "End".
		AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo( 0 );

		// 現在のステートが「End」であるかで判定する.
		if ( stateInfo.IsName( "End" ) )
		{
			return false;
		}

		return true;
	}


	// エフェクトの再生中かの判定.
	private bool isEmittingParticles()
	{
		if ( _particles == null )
		{
			return false;
		}

		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			// 1つでも放出していないパーティクルがあれば完了と判定します.
			if ( !particle.isEmitting )
			{
				// A single non-emitting system makes the whole effect report false.
				return false;
			}
		}

		return true;
	}


	// 指定インデックスのパーティクル標準速度を取得する.
	private float getDefaultSimulationSpeed( int particleIndex )
	{
		// Covers calls made before Awake recorded speeds, or when _particles was null at that
		// time.
		if ( _defaultSimulationSpeeds == null )
		{
			return 1.0f;
		}

		if ( !_defaultSimulationSpeeds.isValidIndex( particleIndex ) )
		{
			return 1.0f;
		}

		return _defaultSimulationSpeeds[particleIndex];
	}


	// パーティクルの標準速度を初期化する.
	protected void initDefaultSimulationSpeeds()
	{
		if ( _particles == null )
		{
			return;
		}

		// A new array is allocated on each call, so calling again re-captures the current speeds,
		// including any that pause left at 0.
		_defaultSimulationSpeeds = new float[_particles.Length];
		for ( int cnt = 0; cnt < _particles.Length; cnt++ )
		{
			ParticleSystem particle = _particles[cnt];
			if ( particle == null )
			{
				continue;
			}

			ParticleSystem.MainModule main = particle.main;

			_defaultSimulationSpeeds[cnt] = main.simulationSpeed;
		}
	}
}
