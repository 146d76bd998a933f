/*
 * Shakes a GameObject's position over _endTime seconds through a two-state machine run in
 * LateUpdate. Each frame moves the object by the change in per-axis amplitude from the three Shake
 * curves. That change is flipped by a random sign per axis and converted from local to world
 * space.
 */
using UnityEngine;

public class ObjShake : MonoBehaviour
{
	private struct STATE
	{
		public const string IDLE  = "idle";
		public const string SHAKE = "shake";
	}

	private float _time;

	[SerializeField]
	private Shake _shakeH;
	[SerializeField]
	private Shake _shakeV;
	[SerializeField]
	private Shake _shakeD;

	[SerializeField]
	private float _endTime;

	private FsmSystem	_fsm		= new FsmSystem();
	private Vector3		_dir		= Vector3.zero;
	private Vector3		_oldAmp		= Vector3.zero;

	public bool isShake
	{
		get { return _fsm.isState(STATE.SHAKE); }
	}

	public void startShake()
	{
		_fsm.setState(STATE.SHAKE);
		_time = 0.0f;
	}

	void Awake()
	{	
		_fsm.init(
			new FsmState(STATE.IDLE, null, null, null),
			new FsmState(STATE.SHAKE, entryShake, execShake, null));
	}

	void LateUpdate ()
	{
		_fsm.execute();
	}


	private void entryShake(FsmSystem fsm)
	{	
		// Each axis gets a random sign once per shake, so the direction stays fixed for its
		// duration.
		_dir.x = (UnityEngine.Random.Range(0, 2) == 0) ? 1.0f : -1.0f;
		_dir.y = (UnityEngine.Random.Range(0, 2) == 0) ? 1.0f : -1.0f;
		_dir.z = (UnityEngine.Random.Range(0, 2) == 0) ? 1.0f : -1.0f;

		_oldAmp   = Vector3.zero;
		_time = 0.0f;
	}	
	private FsmSystem.ACTION execShake(FsmSystem fsm)
	{
		// Missing curves or a non-positive duration end the shake at once, which also keeps the
		// division below from using zero.
		if (gameObject == null || _endTime <= 0.0f ||
			_shakeH == null || _shakeV == null || _shakeD == null)
		{
			fsm.setState(STATE.IDLE);
			return FsmSystem.ACTION.END;
		}

		_time += TimeAdapter.getInstance().deltaTime;
		if (_time >= _endTime)
		{
			_time = _endTime;
			fsm.setState(STATE.IDLE);
		}
			
		float rate = _time / _endTime;
		Vector3 curAmp = new Vector3(_shakeH.getAmplitude(rate), _shakeV.getAmplitude(rate), _shakeD.getAmplitude(rate));

		// Only the change since last frame is applied, so other movement of the object is kept.
		// For example, amplitude going from 0.2 to 0.5 with sign -1 moves the object -0.3 locally.
		Vector3 dAmp = curAmp - _oldAmp;
		dAmp.Scale(_dir);

		Vector3 dPos = gameObject.transform.TransformVector(dAmp);
		gameObject.transform.position += dPos;

		_oldAmp = curAmp;

		return FsmSystem.ACTION.END;
	}
}
