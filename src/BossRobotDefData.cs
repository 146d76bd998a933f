/*
 * Holds one set of boss robot tuning values—damage shake and color blink parameters, movement
 * thresholds, timing values, a voice rate and two collider boxes—loaded by Unity serialization and
 * exposed through read-only getters. clone copies every field into a new ScriptableObject
 * instance.
 */
using UnityEngine;

//------------------------------------------------------------------------------
// * データ : ボスロボ
//------------------------------------------------------------------------------

public class BossRobotDefData : AbstractExcelData<BossRobotDefData> {
	/// <summary>
	/// No field has a setter; values come only from the serialized asset or from clone.
	/// </summary>
	[SerializeField]
	private	float	    _dmgShakeTime;
	[SerializeField]
	private	float	    _dmgShakeAmplitude;
	[SerializeField]
	private	float	    _dmgShakeHz;
	[SerializeField]
	private	float	    _dmgShakeDecay;
	[SerializeField]
	private	float	    _dmgColorBlinkHz;
	[SerializeField]
	private	float	    _dmgColorBlinkDecay;
	[SerializeField]
	private		float	_routeCheckThrehold;
	[SerializeField]
	private		float	_turnCheckThrehold;
	[SerializeField]
	private		float	_rotationFinishAngleThreshold;
	[SerializeField]
	private	float	    _deadStateTime;
	[SerializeField]
	private	float	    _colorAnimAttenuation;
	/// <summary>
	/// Stored as an int, unlike the other scalar settings, which are floats.
	/// </summary>
	[SerializeField]
	private	int	        _damageVoiceRate;
	/// <summary>
	/// These boxes stay at Vector3.zero unless the asset supplies values.
	/// </summary>
	[SerializeField]
	private	Vector3	    _playerColliderCenter = Vector3.zero;
	[SerializeField]
	private	Vector3	    _playerColliderSize = Vector3.zero;
	[SerializeField]
	private	Vector3	    _bombColliderCenter = Vector3.zero;
	[SerializeField]
	private	Vector3	    _bombColliderSize = Vector3.zero;

	//=============================================================
	// accessor
	//=============================================================

	public	float	dmgShakeTime {
		get{ return _dmgShakeTime; }
	}
	
	public	float	dmgShakeAmplitude {
		get{ return _dmgShakeAmplitude; }
	}
	
	public	float	dmgShakeHz {
		get{ return _dmgShakeHz; }
	}

	public	float	dmgShakeDecay {
		get{ return _dmgShakeDecay; }
	}

	public	float	dmgColorBlinkHz {
		get{ return _dmgColorBlinkHz; }
	}

	public	float	dmgColorBlinkDecay {
		get{ return _dmgColorBlinkDecay; }
	}

	public	float	routeCheckThrehold{
		get{ return _routeCheckThrehold; }
	}
	public	float	turnCheckThrehold{
		get{ return _turnCheckThrehold; }
	}
	public	float	rotationFinishAngleThreshold{
		get{ return _rotationFinishAngleThreshold; }
	}

	public	float	deadStateTime {
		get{ return _deadStateTime; }
	}

	public	Vector3	playerColliderCenter {
		get{ return _playerColliderCenter; }
	}

	public	Vector3	playerColliderSize {
		get{ return _playerColliderSize; }
	}

	public Vector3	bombColliderCenter {
		get{ return _bombColliderCenter; }
	}

	public	Vector3	bombColliderSize {
		get{ return _bombColliderSize; }
	}

	public	float	colorAnimAttenuation {
		get{ return _colorAnimAttenuation; }
	}
	
	public	int		damageVoiceRate{
		get{ return _damageVoiceRate; }
	}

	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	public override BossRobotDefData clone() {
		// The instance is created in memory and is not saved as an asset by this code.
		BossRobotDefData instance = ScriptableObject.CreateInstance<BossRobotDefData>();
		
		// Each of the sixteen serialized fields is assigned here; a newly added field must also be
		// copied here, or the copy keeps its default value.
		instance._dmgShakeTime                  = this._dmgShakeTime;
		instance._dmgShakeAmplitude             = this._dmgShakeAmplitude;
		instance._dmgShakeHz                    = this._dmgShakeHz;
		instance._dmgShakeDecay                 = this._dmgShakeDecay;
		instance._dmgColorBlinkHz               = this._dmgColorBlinkHz;
		instance._dmgColorBlinkDecay            = this._dmgColorBlinkDecay;
		instance._routeCheckThrehold            = this._routeCheckThrehold;
		instance._turnCheckThrehold             = this._turnCheckThrehold;
		instance._rotationFinishAngleThreshold  = this._rotationFinishAngleThreshold;
		instance._deadStateTime                 = this._deadStateTime;
		// Vector3 is a struct, so the copy gets its own values and later changes to either object
		// do not affect the other.
		instance._playerColliderCenter          = this._playerColliderCenter;
		instance._playerColliderSize            = this._playerColliderSize;
		instance._bombColliderCenter            = this._bombColliderCenter;
		instance._bombColliderSize              = this._bombColliderSize;
		instance._colorAnimAttenuation          = this._colorAnimAttenuation;
		instance._damageVoiceRate               = this._damageVoiceRate;
		
		return instance;
	}
}
