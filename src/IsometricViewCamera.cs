/*
 * Orbits a camera around a focus point on a sphere, and eases both the camera and the focus toward
 * their goal positions every frame. The orbit is held in _cameraPos as two angles in units of π,
 * plus the radius _targetLength. Update turns these into a goal position, applies any pending pan,
 * moves the transform a fraction _movingRate of the remaining gap and then faces the focus.
 * Callers drive it by writing cameraSpinVec and targetMoveVec each frame, since Update zeroes both
 * after use, and can snap the state with the reset methods.
 */
using UnityEngine;

/// <summary>
/// 等角図法で書かれたステージを見るためのカメラ
/// </summary>
public class IsometricViewCamera : MonoBehaviour {

	[SerializeField]
	private Vector3 _target = Vector3.zero;					///< 焦点

	[SerializeField]
	private float _targetLength = 10f;						///< 焦点とカメラ位置距離

	[SerializeField]
	private float _spinSpeed = 1f;                          ///< カメラをぐるぐる回す速度

	[SerializeField]
	private float _yMoveMax = 0.1f;							///< y軸の可動範囲

	[SerializeField]
	private float _movingRate = 0.1f;                       ///< カメラを振った時の移動の速度

	/// <summary>
	/// x is the azimuth and y the angle down from the +Y axis, both divided by π; the default
	/// (-0.5, 0.4) with radius 10 puts the camera at roughly focus + (0, 3.09, -9.51).
	/// </summary>
	private Vector2 _cameraPos = new Vector2(-0.5f, 0.4f);	///< カメラの位置のパラメータ
	private Vector2 _cameraSpinVec = Vector3.zero;			///< ぐるぐる
	private Vector3 _targetMoveVec = Vector3.zero;			///< 焦点を移動させるベクトル
	private Vector3 _cameraMovePosition = Vector3.zero;		///< カメラの移動位置
	/// <summary>
	/// _target is the focus actually looked at; it eases toward _targetMovePosition, which the
	/// target property reads and writes.
	/// </summary>
	private Vector3 _targetMovePosition = Vector3.zero;		///< 焦点が移動するべき位置

    /// <summary>
    /// 焦点とカメラの距離
    /// </summary>
	public float targetLength
	{
		get { return _targetLength; }
		set { _targetLength = value; }
	}
	
    /// <summary>
    /// ぐるぐる回す速度
    /// </summary>
	public float spinSpeed
	{
		get { return _spinSpeed; }
		set { _spinSpeed = value; }
	}
    
    /// <summary>
    /// y軸の可動範囲
    /// </summary>
	public float yMoveMax
	{
		get { return _yMoveMax; }
		set { _yMoveMax = value; }
	}
    
    /// <summary>
    /// 移動速度
    /// </summary>
	public float movingRate
	{
		get { return _movingRate; }
		set { _movingRate = value; }
	}
    
    /// <summary>
    /// スピンベクトル
    /// </summary>
	public Vector2 cameraSpinVec
	{
		get { return _cameraSpinVec; }
		set { _cameraSpinVec = value; }
	}
    
    /// <summary>
    /// 焦点を移動させる
    /// </summary>
	public Vector3 targetMoveVec
	{
		get { return _targetMoveVec; }
		set { _targetMoveVec = value; }
	}
    
    /// <summary>
    /// どこを見ているのか
    /// </summary>
	public Vector3 target
	{
		// Reads and writes the goal focus, not the current one, so a new value is reached
		// gradually over several frames; resetTargetPosition snaps instead.
		get { return _targetMovePosition; }
		set { _targetMovePosition = value; }
	}

    /// <summary>
    /// 焦点とカメラの距離を移動させる
    /// 目的の距離に到達ではない
    /// </summary>
    public void resetTargetLength(float targetLength)
    {
        _targetLength = targetLength;
        // Moves the camera by the new length along the direction to the focus rather than placing
        // it at that distance; if the camera sits on the focus the direction is zero and it stays
        // put. Update then rebuilds the goal from the orbit angles with the new radius.
        Vector3 targetVec = _target - transform.position;
        targetVec = targetVec.normalized * _targetLength;
        transform.position = transform.position + targetVec;
        _cameraMovePosition = transform.position;
    }

    public void resetCameraPosition(Vector3 cameraPos)
    {
        _cameraMovePosition = cameraPos;
        transform.position = cameraPos;
        // The orbit radius and the orbit angles in _cameraPos are recomputed from the given position.
        _targetLength = (_target - cameraPos).magnitude;
        Vector3 offset = cameraPos - _target;
        if (_targetLength > 0f)
        {
            // Inverse of the mapping in Update: acos of the normalized height gives the polar
            // fraction and atan2(z, x) the azimuth; the clamp keeps rounding just above 1 from
            // yielding NaN, and a zero distance leaves the previous angles.
            _cameraPos.y = Mathf.Acos(Mathf.Clamp(offset.y / _targetLength, -1f, 1f)) / Mathf.PI;
            _cameraPos.x = Mathf.Atan2(offset.z, offset.x) / Mathf.PI;
        }
    }

	public void resetTargetPosition(Vector3 targetPos)
	{
		_targetMovePosition = targetPos;
		_target = targetPos;
	}

	void Start() {
		_cameraMovePosition = transform.position;
	}
	
	void Update() {

		// メンバ変数の調整
		_movingRate = Mathf.Clamp(_movingRate, 0f, 1f);
		_yMoveMax = Mathf.Clamp(_yMoveMax, 0f, 1f);

		// カメラをぐるぐる回す
		_cameraPos += _cameraSpinVec * Time.deltaTime * _spinSpeed;
		// Keeps the polar fraction away from the poles; with _yMoveMax 0.1 it stays within 0.1 to
		// 0.9, that is 18° to 162° from straight up.
		_cameraPos.y = Mathf.Clamp(_cameraPos.y, _yMoveMax, 1f - _yMoveMax);
		
		// 距離を調整
		_targetLength = Mathf.Max(_targetLength, 1f);

		// カメラをぐるぐる回すところ
		float x = Mathf.Sin(_cameraPos.y * 3.1415926535897931f) * Mathf.Cos(_cameraPos.x * 3.1415926535897931f) * _targetLength;
		float y = Mathf.Cos(_cameraPos.y * 3.1415926535897931f) * _targetLength;
		float z = Mathf.Sin(_cameraPos.y * 3.1415926535897931f) * Mathf.Sin(_cameraPos.x * 3.1415926535897931f) * _targetLength;

		// 目標のカメラの位置を調整
		_cameraMovePosition.Set(_target.x + x, _target.y + y, _target.z + z);

		// おまけ焦点とカメラの位置調整
		transform.position += _targetMoveVec;
		// The pan shifts camera, goals and focus together, so it takes effect at once rather than
		// through the easing below.
		_cameraMovePosition += _targetMoveVec;
		_targetMovePosition += _targetMoveVec;
		_target += _targetMoveVec;

		// 目標カメラ位置までの移動
		transform.position += (_cameraMovePosition - transform.position) * _movingRate;
		_target += (_targetMovePosition - _target) * _movingRate;

		// 目標を向く
		transform.LookAt(_target);

		// Spin and pan are one-frame impulses; input must be written again every frame to keep
		// moving.
		_cameraSpinVec = Vector3.zero;
		_targetMoveVec = Vector3.zero;
	}
}
