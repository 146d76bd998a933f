/*
 * Drives the battle camera through a small state machine. After init it approaches the targets,
 * and it switches to backing away whenever a target leaves the margined view or the camera gets
 * too close; it can also play an animated demo camera and then blend back. Each update runs the
 * current state unless the shake is active: the normal and approach states gather target points
 * into a shared buffer, build a camera-space box and measure how far its corners sit outside or
 * inside the frustum. Those distances move the camera along its forward axis, while updateLookAt
 * eases the look point toward the look-at targets. Fov and clip planes ease toward the parameter
 * table, without which the states do nothing.
 */
using UnityEngine;

public partial class BattleCameraController : SoundManager.IQuasi3DSoundListner
{
	/// <summary>
	/// カメラ計算用のターゲットを持つクラス用インターフェイス
	/// </summary>
	public interface ITargets
	{
		/// <summary>
		/// カメラのターゲットとなる情報を取得する
		/// </summary>
		int getCameraTargets(ref Vector3[] targets, int startIndex );
	}

	/// <summary>
	/// Start and end pose for blending from the demo camera's last pose back to normal framing;
	/// normalizedTime runs from 0 past 1 at a rate set by interpolationTimeFromDemoCamera.
	/// </summary>
	private struct InterpolationData
	{
		public float normalizedTime;		//!< A00.[進捗度] 開始時間.
		public Vector3 beginPos;			//!< A01.[進捗度] 開始座標.
		public Vector3 endPos;				//!< A02.[進捗度] 終了座標.
		public Quaternion beginRot;			//!< A03.[進捗度] 開始回転.
		public Quaternion endRot;			//!< A04.[進捗度] 終了回転

	}

	/// <summary>状態.</summary>
	private struct State
	{
		public int INIT;
		public int DEMO;
		public int POST_DEMO;
		public int NORMAL;
		public int APPROACH;
	}
	/// <summary>
	/// Holds the state indices returned by _fsm.add in the constructor; states are checked and
	/// switched by these values.
	/// </summary>
	private readonly State STATE;

	private const int MAIN_CAMERA_INDEX = 0;
	/// <summary>
	/// Capacity of the shared point buffer; gathering stops once this many target points are
	/// collected.
	/// </summary>
	private const int TARGETS_BUFFER_SIZE = 128;
	private const int PLANE_POINTS_COUNT = 4;

	/// <summary>フォーカス合わせ時の回転余弦球面補間スピード.</summary>
	private const float POSTURE_LERP_BY_SEC = 100.0f;
	/// <summary>退散時のはみ出し許容範囲.</summary>
	private const float LEAVE_THRESHOLD_BY_SEC = 0.3f;
	/// <summary>
	/// These per-second thresholds are multiplied by the frame delta; a diff below that product
	/// produces no movement.
	/// </summary>
	private const float APPROACH_THRESHOLD_BY_SEC = 0.3f;
	/// <summary>ドリーのはみ出し許容範囲.</summary>
	private const float DOLLY_THRESHOLD_BY_SEC = 1.0f;

	/// <summary>LookAtの最大変位.</summary>
	private const float LOOK_AT_RANGE_RATE = 3.5f;
	/// <summary>
	/// Look-at distance used by moveToStartPos when no parameter table is set.
	/// </summary>
	private const float DEFAULT_LOOK_AT_START_DISTANCE = 50.0f;

	/// <summary>デモ用ルート.</summary>
	public const string DEMO_CAMERA_ROOT_NAME = "DemoCameraRoot";

	private FsmSystem _fsm = new FsmSystem();

	/// <summary>
	/// Index 0 is the main camera used for all pose math; the other cameras only receive fov, clip
	/// plane, active and render-target settings.
	/// </summary>
	private Camera[] _cameras;
	private BattleCameraDataTable.BattleCameraData _param;

	/// <summary>
	/// _orgForward is the resting view direction the camera is slerped back to; _lookAt is the
	/// current look point and _lookAtLen the camera's distance to it.
	/// </summary>
	private Vector3 _orgForward = Vector3.zero;
	private Vector3 _orgUp = Vector3.zero;
	private Vector3 _lookAt = Vector3.zero;
	private float _lookAtLen;

	private ObjShake _shake;
	private bool _permitShake;

	private bool _enableViewMarginExt;

	private ITargets[] _lookAtTargets;
	/// <summary>
	/// Last known look-at target center without lookAtOffset; used as fallback when no target
	/// reports a point.
	/// </summary>
	private Vector3 _lookAtTargetsCenter = Vector3.zero;
	/// <summary>
	/// Corners of the in-view box in camera space, with depth positive in front of the camera.
	/// </summary>
	private Vector3[] _inViewPoints = new Vector3[ PLANE_POINTS_COUNT ];
	/// <summary>
	/// Smoothed in-view box kept in world space so it can be re-projected after the camera moves.
	/// </summary>
	private Vector3 _inViewMin = Vector3.zero;
	private Vector3 _inViewMax = Vector3.zero;
	/// <summary>
	/// Scratch buffer shared by both target gatherers; each gathering pass overwrites it from index
	/// 0.
	/// </summary>
	private Vector3[] _targetsBuffer = new Vector3[ TARGETS_BUFFER_SIZE ];

	private ITargets[] _inViewTargets;
	/// <summary>
	/// Timers driving the sine ease-ins for leaving, approaching and look-point dolly, plus the
	/// wait spent in normal before switching to approach.
	/// </summary>
	private float _leaveTime;		
	private float _approachWait;
	private float _approachTime;

	private float _dollyTime;

	private Transform _demoCameraRoot;
	private Animator _demoCameraAnimator;

	private InterpolationData _interpolationDataFromDemoCamera	= new InterpolationData();

	/// <summary>
	/// The FSM is sized for the five states added below; init later selects APPROACH as the first
	/// running state.
	/// </summary>
	public BattleCameraController()
	{
		_fsm.init( 5 );
		STATE.INIT = _fsm.add( new FsmState( "init", null, null, null ) );
		STATE.DEMO = _fsm.add( new FsmState( "demo", entryDemo, execDemo, exitDemo ) );
		STATE.POST_DEMO = _fsm.add( new FsmState( "postDemo", entryPostDemo, execPostDemo, null ) );
		STATE.NORMAL = _fsm.add( new FsmState( "normal", entryNormal, execNormal, null ) );
		STATE.APPROACH = _fsm.add( new FsmState( "approach", entryApproach, execApproach, null ) );
	}

	/// <summary>座標取得（メインカメラの座標を返す）.</summary>
	public Vector3 position
	{
		get { return (camera != null ? camera.transform.position : Vector3.zero); }
	}

	/// <summary>デモ用カメラが有効かどうか.</summary>
	public bool isEnableDemoCamera
	{
		get { return (_demoCameraAnimator != null) && (_demoCameraRoot != null); }
	}

	/// <summary>デモ再生中かどうか.</summary>
	public bool isPlayingDemoCamera
	{
		// DEMO hands over to POST_DEMO, so both count as playing.
		get { return _fsm.isState( STATE.POST_DEMO ) || _fsm.isState( STATE.DEMO ); }
	}

	/// <summary>カメラコンポーネント.</summary>
	private Camera camera
	{
		get 
		{
			return (_cameras != null && _cameras.Length > 0) ? _cameras[ MAIN_CAMERA_INDEX ] : null;
		}
	}
	/// <summary>
	/// Tangent of half the vertical fov, the view's half-height per unit of depth; for fov 60 it is
	/// about 0.577, and with a 16:9 aspect the half-width rate is about 1.026.
	/// </summary>
	private float viewHalfHeightRate { get { return Mathf.Tan( camera.fieldOfView * Mathf.Deg2Rad * 0.5f ); } }
	private float viewHalfWidthRate { get { return viewHalfHeightRate * camera.aspect; } }

	/// <summary>
	/// 初期化
	/// </summary>
	public void init( Camera[] cameras, ITargets[] lookAtTargets, ITargets[] inViewTargets, bool permitShake, bool enableViewMarginExt )
	{
		// A null array leaves every field and the current state untouched.
		if(cameras == null){
			return;
		}
		_cameras = cameras;
		_lookAtTargets = lookAtTargets;
		_inViewTargets = inViewTargets;
		_permitShake = permitShake;

		_enableViewMarginExt = enableViewMarginExt;

		if( camera != null ){
			_orgForward = camera.transform.forward;
			_orgUp = Vector3.up;
			// Camera forward is unit length, so the look point starts one unit ahead and
			// _lookAtLen is 1.
			_lookAt = camera.transform.position + _orgForward;
			_lookAtLen = _orgForward.magnitude;
			// Stored without the look-at offset, matching updateLookAt, which adds lookAtOffset
			// back onto target centers.
			_lookAtTargetsCenter = _lookAt + ( _param != null ? -_param.lookAtOffset : Vector3.zero );
			_shake = camera.GetComponent<ObjShake>();

			var trans = camera.transform.parent;
			// Demo support is enabled only when the main camera's parent object is named
			// DEMO_CAMERA_ROOT_NAME; the camera's Animator then drives the demo.
			if( trans != null && trans.gameObject.name == DEMO_CAMERA_ROOT_NAME ){
				_demoCameraRoot = trans;
				_demoCameraAnimator = camera.GetComponent<Animator>();
			}
		}
		// Clears the smoothed in-view box so the next frame starts from fresh bounds.
		for (int ii = 0; ii < _inViewPoints.Length; ii++)
		{
			_inViewPoints[ii] = Vector3.zero;
		}
		_inViewMin = Vector3.zero;
		_inViewMax = Vector3.zero;

		// Play begins in approach, pulling the camera toward the targets.
		_fsm.setState( STATE.APPROACH );
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void update()
	{
		// While the shake is active the FSM is skipped, so no state moves the camera during the
		// shake.
		if( _shake != null && _shake.isShake ){
			return;
		}
		_fsm.execute();
	}

	/// <summary>
	/// 破棄
	/// </summary>
	public void destroy()
	{
		// After destroy, camera returns null and every state returns early.
		_inViewTargets = null;
		_lookAtTargets = null;
		
		_cameras = null;
	}

	/// <summary>
	/// カメラのアクティブ設定
	/// </summary>
	public void setCameraActive( bool active )
	{
		if(_cameras == null){
			return;
		}
		for (int index = 0; index < _cameras.Length; index++)
		{
			var camera = _cameras[ index ];
			if( camera == null ){
				continue;
			}
			camera.gameObject.SetActive( active );
		}
	}

	/// <summary>
	/// 注視点の設定
	/// </summary>
	public void setLookAtTargets( ITargets[] lookAtTargets )
	{
		_lookAtTargets = lookAtTargets;
	}
	/// <summary>
	/// 表示範囲入れるのための設定
	/// </summary>
	public void setInViewTargets( ITargets[] inViewTargets )
	{
		_inViewTargets = inViewTargets;
	}

	/// <summary>
	/// レンダーテクスチャの設定
	/// </summary>
	public void setRenderTarget( RenderTexture tex )
	{
		if(_cameras == null){
			return;
		}
		for (int index = 0; index < _cameras.Length; index++)
		{
			var camera = _cameras[ index ];
			if( camera == null ){
				continue;
			}
			camera.targetTexture = null;
			camera.targetTexture = tex;
		}
	}

	public void setParam( BattleCameraDataTable.BattleCameraData param )
	{
		_param = param;
		if( _param != null ){
			// The table rotation defines the resting forward; up stays world up.
			var q = Quaternion.Euler( _param.rotation );
			_orgForward = q * Vector3.forward;
			_orgUp = Vector3.up;
		}
	}

	public Vector3 getFlatForward()
	{
		if( camera == null ){
			return Vector3.forward;
		}
		var forward = camera.transform.forward;
		// Drops the vertical component to give a ground-plane direction; a camera looking straight
		// down yields a zero vector.
		forward.y = 0.0f;
		return forward.normalized;
	}
	public Vector3 getRight()
	{
		if( camera == null ){
			return Vector3.right;
		}
		return camera.transform.right;
	}

	public Vector3 wldToScrPoint( Vector3 position )
	{
		if( camera == null ){
			return Vector3.zero;
		}
		var point = camera.WorldToScreenPoint( position );
		var tex = camera.targetTexture;
		// When rendering into a texture the point is in texture pixels and is scaled to screen
		// pixels; e.g. a 960x540 texture on a 1920x1080 screen maps x 480 to 960.
		if( tex != null ){
			point.x = point.x * Screen.width / tex.width;
			point.y = point.y * Screen.height / tex.height;
		}
		return point;
	}

	public void startShake()
	{
		if( !_permitShake || _shake == null ){
			return;
		}
		_shake.startShake();
	}

	//SE用
	public bool isInMinRolloffRange( Vector3 point, out float distance )
	{
		distance = 0.0f;
		if( camera == null ){
			return false;
		}
		// The minimum range narrows the fov by minRolloffRangeRate from the battle definitions;
		// the maximum range uses the full fov.
		float rate = SingletonBase<DefineManager>.getInstance().battleDef.minRolloffRangeRate; 
		return isInFrustum( point, camera.fieldOfView * rate, out distance );
	}
	public bool isInMaxRolloffRange( Vector3 point, out float distance )
	{
		distance = 0.0f;
		if( camera == null ){
			return false;
		}
		return isInFrustum( point, camera.fieldOfView, out distance );
	}

	public void playDemo()
	{
		// Executes the FSM once right after switching, so the demo starts this frame rather than
		// on the next update.
		_fsm.setState( STATE.DEMO );
		_fsm.execute();
	}

	public void setDemoRootPos( Vector3 pos )
	{
		if( _demoCameraRoot == null ){
			return;
		}
		_demoCameraRoot.position = pos;
	}

	public void moveToStartPos( Vector3 lookAt )
	{
		var camera = this.camera;
		if( camera == null ){
			return;
		}
		// The camera is placed len units behind the look point along _orgForward and aimed at it;
		// the look point is then reset to one unit ahead, as in init.
		float len = DEFAULT_LOOK_AT_START_DISTANCE;
		Vector3 lookAtOffset = Vector3.zero;
		if( _param != null ){
			len = _param.startLookAtLength;
			lookAtOffset = -_param.lookAtOffset;
		}
		var trans = camera.transform;
		var forward = _orgForward;
		trans.position = lookAt + ( -forward * len );
		_lookAt = trans.position + forward;
		_lookAtTargetsCenter = _lookAt + lookAtOffset;
		trans.LookAt( _lookAt, _orgUp );
	}

	public void restCameraParams()
	{
		// Snaps fov and clip planes to the table values, unlike updateCameraParams, which eases
		// them, and resets the in-view box.
		if( _cameras == null || _param == null ){
			return;
		}
		float fov = _param.fov;
		float nearClip = _param.nearClip;
		float farClip = _param.farClip;
		for (int index = 0; index < _cameras.Length; index++)
		{
			var camera = _cameras[ index ];
			if( camera == null ){
				continue;
			}
			camera.fieldOfView = fov;
			camera.nearClipPlane = nearClip;
			camera.farClipPlane = farClip;
		}

		for (int ii = 0; ii < _inViewPoints.Length; ii++)
		{
			_inViewPoints[ii] = Vector3.zero;
		}
		_inViewMin = Vector3.zero;
		_inViewMax = Vector3.zero;

	}

	private bool isInFrustum( Vector3 point, float fov, out float distance )
	{
		// The point is tested in camera space with forward depth positive.
		point = wldToCameraPos( point );
		Vector2 d;
		bool isInFrustum = CollisionUtility.isHitFrustumAndPoint( fov, camera.aspect, point, out d );
		distance = d.x < d.y ? d.x : d.y;
		distance = Mathf.Abs( distance );
		return isInFrustum;
	}

	//----------------------------------------------------------
	// fsm
	//----------------------------------------------------------
	private void entryNormal( FsmSystem fsm )
	{
		// Both timers restart, so the leave ease-in and the approach wait count from this entry.
		_leaveTime = 0.0f;
		_approachWait = 0.0f;
	}
	private FsmSystem.ACTION execNormal( FsmSystem fsm )
	{
		var camera = this.camera;
		if( camera == null || _param == null ){
			return FsmSystem.ACTION.END;
		}
		updateCameraParams();

		float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
		// Packs the margins as top, right, bottom, left in x, y, z, w; updateLookAt reads them in
		// that order.
		Vector4 margin = new Vector4( _param.inViewMarginTop, _param.inViewMarginRight, _param.inViewMarginBot, _param.inViewMarginLeft );
		if( _enableViewMarginExt ){
			margin += VIEW_MARGIN_EXT;
		}
		float diff;
		float inDiff;
		bool isOuter;
		Vector3 center;

		//全員のCameraターゲットをBOXで囲み、その4点からズレた距離を算出
		if( !getDiffFromInViewTargets( out isOuter, out diff, out inDiff, out center, margin, dt ) ){
			// With no in-view targets or no table, the frame ends before any timer or position
			// changes.
			return FsmSystem.ACTION.END;
		}
		_leaveTime += dt;

		// Three cases. If a box corner is out of view and the camera is within
		// leaveFarLimitLength, it backs off by the largest overshoot. If it is nearer than
		// leaveLimitLength, it backs off by the shortfall, e.g. limit 20 and distance 15 give 5.
		// Otherwise it waits and switches to approach after approachWaitSec.
		if( isOuter && _lookAtLen < _param.leaveFarLimitLength ){
			//一人以上が象の外
			Vector3 enterOrg = camera.transform.position;
			camera.transform.position = calcLeave( enterOrg, diff, _leaveTime, dt );

			_approachWait = 0.0f;

		}else if( _lookAtLen < _param.leaveLimitLength && _lookAtLen < _param.leaveFarLimitLength ){
			//ターゲットとの距離が一定以下 & ターゲットが指定距離以内
			Vector3 enterOrg = camera.transform.position;
			camera.transform.position = calcLeave( enterOrg, _param.leaveLimitLength - _lookAtLen, _leaveTime, dt );

			_approachWait = 0.0f;

		}else{
			// Resetting the leave time restarts the sine ease-in for the next back-off.
			_leaveTime = 0.0f;
			_approachWait += dt;
			if( _approachWait > _param.approachWaitSec ){
				_approachWait = 0.0f;
				fsm.setState( STATE.APPROACH );
			}
		}
		
		// Runs in every branch, re-centering the look point and re-measuring _lookAtLen from the
		// moved camera.
		updateLookAt( center, margin, dt );

		return FsmSystem.ACTION.END;
	}

	private void entryApproach( FsmSystem fsm )
	{
		// Restarting the approach time makes the forward ease-in begin slowly.
		_approachTime = 0.0f;
	}
	private FsmSystem.ACTION execApproach( FsmSystem fsm )
	{
		var camera = this.camera;
		if( camera == null || _param == null ){
			return FsmSystem.ACTION.END;
		}
		updateCameraParams();
		
		float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
		Vector4 margin = new Vector4( _param.inViewMarginTop, _param.inViewMarginRight, _param.inViewMarginBot, _param.inViewMarginLeft );
		if( _enableViewMarginExt ){
			margin += VIEW_MARGIN_EXT;
		}
		float diff;
		float inDiff;
		bool isOuter;
		Vector3 center;

		//全員のCameraターゲットをBOXで囲み、その4点からズレた距離を算出
		if( !getDiffFromInViewTargets( out isOuter, out diff, out inDiff, out center, margin, dt ) ){
			return FsmSystem.ACTION.END;
		}
		_approachTime += dt;

		// Any corner out of view, or a too-close camera, hands control to normal, which backs off.
		// Otherwise all four corners were inside, so inDiff holds the smallest spare depth, and
		// the camera moves forward by it while _lookAtLen is at least approachLimitLength.
		if( isOuter || _lookAtLen < _param.leaveLimitLength ){
			//一人以上が見切れたらEnter待機に戻る (パディングを考慮できてない)
			fsm.setState( STATE.NORMAL );
		}else if( _lookAtLen >= _param.approachLimitLength ){
			//注視点からの距離が下限以上なら注視点へ近づける
			Vector3 enterOrg = camera.transform.position;
			Vector3 enter = calcApproach( enterOrg, inDiff, _approachTime, dt );
			// Lerping by approachLerpBySec * dt means each frame covers only part of the eased
			// step.
			camera.transform.position = Vector3.Lerp( enterOrg, enter, _param.approachLerpBySec * dt );
		}

		updateLookAt( center, margin, dt );

		return FsmSystem.ACTION.END;
	}

	private void entryDemo( FsmSystem fsm )
	{
		// Without an animator there is no demo, so it goes straight to the blend state.
		if(_demoCameraAnimator == null ){
			fsm.setState( STATE.POST_DEMO );
			return;
		}
		_demoCameraAnimator.enabled =true;
		// Replays the animator's current layer-0 state from its start; Update(0) applies the first
		// pose immediately.
		AnimatorStateInfo stateInfo = _demoCameraAnimator.GetCurrentAnimatorStateInfo( 0 );
		_demoCameraAnimator.Play( stateInfo.shortNameHash, 0, 0 );
		_demoCameraAnimator.Update( 0 );
	}
	private FsmSystem.ACTION execDemo( FsmSystem fsm )
	{
		if( _demoCameraAnimator == null ){
			return FsmSystem.ACTION.END;
		}
		var stateInfo = _demoCameraAnimator.GetCurrentAnimatorStateInfo( 0 );
		// A normalizedTime above 1 means the clip has played through once.
		if( stateInfo.normalizedTime > 1.0f ){
			fsm.setState( STATE.POST_DEMO );
			return FsmSystem.ACTION.CONTINUE;
		}
		return FsmSystem.ACTION.END;
	}
	private void exitDemo( FsmSystem fsm )
	{
		if( _demoCameraAnimator == null ){
			return;
		}
		// Disabling the animator stops it from overriding the transform that the following states
		// set.
		_demoCameraAnimator.enabled = false;
	}

	private void entryPostDemo( FsmSystem fsm )
	{
		var camera = this.camera;
		if( camera == null || _param == null ){
			return;
		}
		// A time of 0 or less means no blend; execPostDemo divides by this time.
		if( _param.interpolationTimeFromDemoCamera <= 0.0f ){
			//0以下の場合は補間をしない
			fsm.setState( STATE.APPROACH );
			return;
		}
		Vector3 center = Vector3.zero;
		// Falls back to the last stored target center when no look-at target reports a point.
		if( !getLookAtFromTargets( ref center ) ){
			center = _lookAtTargetsCenter;
		}
		_interpolationDataFromDemoCamera.normalizedTime = 0.0f;
		_interpolationDataFromDemoCamera.beginPos = camera.transform.position;
		_interpolationDataFromDemoCamera.beginRot = camera.transform.rotation;
		_lookAt = center + _param.lookAtOffset;
		_lookAtTargetsCenter = _lookAt - _param.lookAtOffset;
		// The end pose keeps the current distance to the new look point but views it along
		// _orgForward, so the blend ends in the resting orientation.
		var tmp = _lookAt - camera.transform.position;
		_lookAtLen = tmp.magnitude;
		_interpolationDataFromDemoCamera.endPos = _lookAt - ( _orgForward * _lookAtLen );
		_interpolationDataFromDemoCamera.endRot = Quaternion.LookRotation( _lookAt - _interpolationDataFromDemoCamera.endPos, _orgUp );
	}
	private FsmSystem.ACTION execPostDemo( FsmSystem fsm )
	{
		var camera = this.camera;
		if( camera == null || _param == null ){
			return FsmSystem.ACTION.END;
		}
		camera.transform.position = Vector3.Lerp( _interpolationDataFromDemoCamera.beginPos, _interpolationDataFromDemoCamera.endPos, _interpolationDataFromDemoCamera.normalizedTime );
		camera.transform.rotation = Quaternion.Lerp( _interpolationDataFromDemoCamera.beginRot, _interpolationDataFromDemoCamera.endRot, _interpolationDataFromDemoCamera.normalizedTime );
		// Advances by dt divided by the blend time; e.g. 0.5 s at 60 fps adds about 0.033 per
		// frame and finishes in about 30 frames.
		_interpolationDataFromDemoCamera.normalizedTime += ( 1.0f / _param.interpolationTimeFromDemoCamera ) * SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if( _interpolationDataFromDemoCamera.normalizedTime > 1.0f ){
			fsm.setState( STATE.APPROACH );
			return FsmSystem.ACTION.CONTINUE;
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Eases the look point from baseLook, the in-view box center, toward the look-at target
	/// center, with the offset capped per axis by the margins. It then keeps the camera's distance,
	/// slerps its direction toward _orgForward and re-aims it.
	/// </summary>
	private void updateLookAt( Vector3 baseLook, Vector4 margin, float dt )
	{
		var camera = this.camera;
		if( camera == null || _param == null ){
			return;
		}

		// _dollyTime drives a sine ease-in of the look point's movement; it resets once the
		// per-frame step falls below DOLLY_THRESHOLD_BY_SEC * dt, so the next move starts slowly
		// again.
		_dollyTime += dt;
		Vector3 lookCenter = Vector3.zero;
		if( getLookAtFromTargets( ref lookCenter ) ){
			_lookAtTargetsCenter = lookCenter;
		}else{
			lookCenter = _lookAtTargetsCenter;
		}

		var look = lookCenter - baseLook;
		// World x offsets use the right (y) or left (w) margin, world z offsets the top (x) or
		// bottom (z) margin; y passes unchanged.
		if( look.x > 0.0f ){
			look.x = calcLookAtRange( look.x, margin.y, LOOK_AT_RANGE_RATE );
		}else if( look.x < 0.0f ){
			look.x = -calcLookAtRange( -look.x, margin.w, LOOK_AT_RANGE_RATE );
		}
		if( look.z > 0.0f ){
			look.z = calcLookAtRange( look.z, margin.x, LOOK_AT_RANGE_RATE );
		}else if( look.z < 0.0f ){
			look.z = -calcLookAtRange( -look.z, margin.z, LOOK_AT_RANGE_RATE );
		}

		// Re-adds lookAtOffset, which the stored centers exclude.
		var nextLook = ( baseLook + look ) + _param.lookAtOffset;
		var lookTmp = nextLook - _lookAt;
		// Quarter-sine ease of the step; e.g. startMoveSinSpd 2 and _dollyTime 0.25 give sin(0.5 *
		// π/2), about 0.71 of the step.
		float lerp = Mathf.Min( _dollyTime * _param.startMoveSinSpd, 1.0f ) * Mathf.PI * 0.5f;
		lookTmp *= Mathf.Sin( lerp );
		_lookAt = Vector3.Lerp( _lookAt, _lookAt + lookTmp, _param.lookAtLerpBySec * dt );
		if( lookTmp.magnitude < DOLLY_THRESHOLD_BY_SEC * dt ){
			_dollyTime = 0.0f;
		}

		var t = _lookAt - camera.transform.position;
		_lookAtLen = t.magnitude;

		// Places the camera _lookAtLen behind the look point, so the distance set by leave or
		// approach is kept while the direction eases back to rest.
		var forward = Vector3.Slerp( camera.transform.forward, _orgForward, _param.forwardLerpBySec * dt );
		camera.transform.position = _lookAt - ( forward * _lookAtLen );
		camera.transform.LookAt( _lookAt, _orgUp );
	}
	/// <summary>
	/// Maps an offset onto 0 to margin with a quarter-sine ease; offsets of margin * rate or more
	/// give the full margin. E.g. margin 2, rate 3.5, diff 3.5: 3.5/7 = 0.5, and sin(π/4) × 2 is
	/// about 1.41. A non-positive margin or a zero rate yields 0.
	/// </summary>
	private float calcLookAtRange( float diff, float margin, float rate )
	{
		if( margin <= 0.0f || rate == 0.0f ){
			return 0.0f;
		}
		float r = Mathf.Min( diff / ( margin * rate ), 1.0f ) * Mathf.PI * 0.5f;
		return Mathf.Sin( r ) * margin;
	}

	/// <summary>
	/// Returns false when no look-at target reports a point, leaving lookAt unchanged; otherwise
	/// gives the center of the zero-margin bounds at their nearest depth, back in world space.
	/// </summary>
	private bool getLookAtFromTargets( ref Vector3 lookAt )
	{
		if(_lookAtTargets == null){
			return false;
		}
		int index = 0;
		int max = _lookAtTargets.Length;
		for (int ii = 0; ii < max; ii++)
		{
			var targets = _lookAtTargets[ ii ];
			if( targets == null ){
				continue;
			}
			// Each provider writes from index and returns its count; gathering stops once the
			// buffer is full.
			index += targets.getCameraTargets( ref _targetsBuffer, index );
			if( _targetsBuffer.Length <= index ){
				break;
			}
		}

		if( index <= 0 ){
			return false;
		}
		Vector3 pMin, pMax;
		createBoundsPlane( out pMin, out pMax, _targetsBuffer, index, Vector4.zero );
		lookAt = cameraToWldPos( new Vector3( ( pMin.x + pMax.x ) * 0.5f, ( pMin.y + pMax.y ) * 0.5f, pMin.z ) );
		return true;
	}

	/// <summary>
	/// フレーム将の座標を取ってすっぽ抜ける場合、どのくらいずれているかを返す
	/// </summary>
	private bool getDiffFromInViewTargets( out bool isOuter, out float outDiff, out float inDiff, out Vector3 center, Vector4 margin, float dt )
	{
		isOuter = false;
		outDiff = 0.0f;
		inDiff = float.MaxValue;
		center = Vector3.zero;
		if(_inViewTargets == null || _param == null){
			return false;
		}
		int index = 0;
		for (int ii = 0; ii < _inViewTargets.Length; ii++)
		{
			var targets = _inViewTargets[ ii ];
			if( targets == null ){
				continue;
			}
			index += targets.getCameraTargets( ref _targetsBuffer, index );
			if( _targetsBuffer.Length <= index ){
				break;
			}
		}
		
		if( index <= 0 ){
			return false;
		}
		Vector3 pMin, pMax;
		// The bounds include the margins, so targets are framed with padding.
		createBoundsPlane( out pMin, out pMax, _targetsBuffer, index, margin );

		// Last frame's smoothed box is brought into the current camera space so it can be compared
		// with this frame's bounds.
		Vector3 nMin = wldToCameraPos( _inViewMin );
		Vector3 nMax = wldToCameraPos( _inViewMax );
		lerpPlane( ref pMin, ref pMax, nMin, nMax, dt );

		_inViewMin = cameraToWldPos( pMin );
		_inViewMax = cameraToWldPos( pMax );
		center = cameraToWldPos( new Vector3( ( pMin.x + pMax.x ) * 0.5f, ( pMin.y + pMax.y ) * 0.5f, pMin.z ) );
		_inViewPoints[ 0 ] = pMin;
		_inViewPoints[ 1 ] = new Vector3( pMin.x, pMax.y, pMin.z );
		_inViewPoints[ 2 ] = new Vector3( pMax.x, pMin.y, pMin.z );
		_inViewPoints[ 3 ] = new Vector3( pMax.x, pMax.y, pMin.z );

		isOuter = false;
		for (int ii = 0; ii < _inViewPoints.Length; ii++)
		{
			Vector3 p = _inViewPoints[ ii ];

			float x = Mathf.Abs( p.x );
			float y = Mathf.Abs( p.y );

			Vector2 d;
			if( !CollisionUtility.isHitFrustumAndPoint( camera.fieldOfView, camera.aspect, p, out d ) ){
				//最大値
				float diff = 0.0f;
				// An outside corner is measured on whichever axis the test reports as failing
				// more. The extra depth is the depth at which |x| or |y| fits the half-view, minus
				// the current depth; e.g. y 10, z 12, fov 60: 10/0.577 is about 17.3, giving 5.3.
				if( (d.x < 0.0f && d.y > 0.0f) || (d.x < 0.0f && d.x < d.y) ){
					diff = x / viewHalfWidthRate - p.z;
				}else if( (d.y < 0.0f && d.x > 0.0f) || (d.y < 0.0f && d.y < d.x) ){
					diff = y / viewHalfHeightRate - p.z;
				}
				if( outDiff < diff ){
					outDiff = diff;
				}
				isOuter = true;
			}else{
				// For an inside corner, the spare depth is the smaller slack of the two axes: how
				// far the camera could move forward before the corner leaves the view.
				float diff = Mathf.Min( p.z - x / viewHalfWidthRate, p.z - y / viewHalfHeightRate );
				if( inDiff > diff ){
					inDiff = diff;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Moves backward along the camera's forward by diff, scaled by a sine of the elapsed time,
	/// then lerps from org by leaveLerpBySec * dt. Diffs below LEAVE_THRESHOLD_BY_SEC * dt leave
	/// org unchanged.
	/// </summary>
	private Vector3 calcLeave( Vector3 org, float diff, float time, float dt )
	{
		Vector3 ret = org;
		if( diff > LEAVE_THRESHOLD_BY_SEC * dt ){
			float sinRate = Mathf.Min( time * _param.startMoveSinSpd, 1.0f );
			ret -= camera.transform.forward * diff * Mathf.Sin( sinRate ) * Mathf.PI * 0.5f;
		}
		return Vector3.Lerp( org, ret, _param.leaveLerpBySec * dt );
	}

	/// <summary>
	/// Moves forward by diff times a quarter-sine ease of the elapsed time, capped at 1; the caller
	/// lerps the result.
	/// </summary>
	private Vector3 calcApproach( Vector3 org, float diff, float time, float dt )
	{
		if( diff > APPROACH_THRESHOLD_BY_SEC * dt ){
			float sinRate = Mathf.Min( time * _param.startMoveSinSpd, 1.0f ) * Mathf.PI * 0.5f;
			org += camera.transform.forward * diff * Mathf.Sin( sinRate );
		}
		return org;
	}

	/// <summary>
	/// Here nMin/nMax are the new bounds and pMin/pMax the previous ones. Growth on x or y is taken
	/// at once, while shrinking eases from the previous value by lookAtLerpBySec * dt; e.g.
	/// previous min.x -10, new -6 and scale 0.1 give -9.6. Depth is untouched.
	/// </summary>
	private void lerpPlane( ref Vector3 nMin, ref Vector3 nMax, Vector3 pMin, Vector3 pMax, float dt )
	{
		var lerpScale = _param.lookAtLerpBySec * dt;
		if( nMin.x > pMin.x ){
			nMin.x = Mathf.Lerp( pMin.x, nMin.x, lerpScale );
		}
		if( nMax.x < pMax.x ){
			nMax.x = Mathf.Lerp( pMax.x, nMax.x, lerpScale );
		}
		if( nMin.y > pMin.y ){
			nMin.y = Mathf.Lerp( pMin.y, nMin.y, lerpScale );
		}
		if( nMax.y < pMax.y ){
			nMax.y = Mathf.Lerp( pMax.y, nMax.y, lerpScale );
		}
	}

	/// <summary>
	/// Unity's view space looks down negative z; flipping z makes depth in front of the camera
	/// positive. cameraToWldPos undoes this.
	/// </summary>
	private Vector3 wldToCameraPos( Vector3 p )
	{
		p = camera.worldToCameraMatrix.MultiplyPoint( p );
		p.z *= -1.0f;
		return p;
	}
	private Vector3 cameraToWldPos( Vector3 p )
	{
		p.z *= -1.0f;
		return camera.cameraToWorldMatrix.MultiplyPoint( p );
	}

	/// <summary>カメラのパラメータを更新.</summary>
	private void updateCameraParams()
	{
		Camera camera = this.camera;
		if ( _param == null || camera == null || _cameras == null ) {
			return;
		}

		float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
		// Each value moves the fraction dt times its rate of the remaining gap; e.g. fov 60,
		// target 40, dt 0.02 and rate 5 give 58. Values start from the main camera and are copied
		// to all cameras.
		float fov     = camera.fieldOfView  + ( _param.fov       - camera.fieldOfView  ) * dt * _param.fovLerpBySec;
		float nearClip= camera.nearClipPlane+ ( _param.nearClip  - camera.nearClipPlane) * dt * _param.nearClipLerpBySec;
		float farClip = camera.farClipPlane  + ( _param.farClip  - camera.farClipPlane ) * dt * _param.farClipLerpBySec;

		// 全カメラ共通.
		for (int ii = 0; ii < _cameras.Length; ii++) {
			var cam = _cameras[ ii ];
			if ( cam == null ) {
				continue;
			}
			cam.fieldOfView   = fov;
			cam.nearClipPlane = nearClip;
			cam.farClipPlane  = farClip;
		}
	}

	/// <summary>
	/// Added to the table margins when the view-margin extension flag was passed to init.
	/// </summary>
	private static readonly Vector4 VIEW_MARGIN_EXT = new Vector4( 0.0f, 0.0f, 0.0f, 0.0f );
}
