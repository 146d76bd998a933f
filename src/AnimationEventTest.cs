/*
 * Spawns a test prefab and services its animation events. Once the manifest, sound settings and
 * sound packs have loaded, it instantiates the prefab and registers itself with the prefab's
 * AnimEventReceiver as the handler for effect, sound, collider and object events. Update drives
 * the orbit camera from the mouse, destroys effects that have stopped emitting, and advances the
 * TimeScheduler that fires delayed collider switches. SE play ids are kept per pack name so that a
 * stop event can find an earlier play; only one voice id is tracked at a time. The handlers are
 * reached only after initTest registers this object, so by then the test object and the scheduler
 * are set up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
///
/// 【AnimationEventTest】
/// アニメーションイベントのテスト
///
/// </summary>
public partial class AnimationEventTest : MonoBehaviour,
	AnimEventReceiver.IEffectEventInvoker,
	AnimEventReceiver.ISoundEventInvoker,
	AnimEventReceiver.IVoiceEventInvoker,
	AnimEventReceiver.IObjectEventInvoker,
	AnimEventReceiver.IColliderEventInvoker {
	/// <summary>
	/// Multiplier from the zoom axis to the change in _camera.targetLength each frame; an axis
	/// reading of 0.1 shortens the target length by 2.
	/// </summary>
	public const float TARGET_LENGTH_CHANGE_SPEED = 20.0f;
	//============================================================
	//	変数
	//============================================================
	private GameObject				_testObject			= null;		// アニメーションテスト確認用オブジェクト
	private Animator				_animator			= null;		// アニメーター
	/// <summary>
	/// Effects spawned by emitEffect. Update and stopEffect remove entries from this list and
	/// destroy their objects.
	/// </summary>
	private List<LinkableEffect>	_effects			= new List<LinkableEffect>();
	/// <summary>
	/// Runs delayed collider activity changes. It is initialised in initTest and ticked once per
	/// Update.
	/// </summary>
	private TimeScheduler			_scheduler			= new TimeScheduler();
	/// <summary>
	/// Maps an SE pack name to a List&lt;int&gt; of play ids, stored in play order with the oldest
	/// first.
	/// </summary>
	private Hashtable				_soundIds			= new Hashtable();
	private List<string>			_soundPacks			= new List<string>();
	/// <summary>
	/// Id of the last voice started by playVoice, or SoundManager.INVALID_ID when none is tracked.
	/// </summary>
	private int						_playingVoiceId		= SoundManager.INVALID_ID;

	[SerializeField]
	private GameObject				_testPrefab 		= null;		// テスト用プレハブ
	[SerializeField]
	private IsometricViewCamera		_camera 			= null;

	//============================================================
	//	構造体
	//============================================================
	private struct ColliderActiveScheduleParam : TimeScheduler.IScheduleParam {
		/// <summary>
		/// Boxed as a TimeScheduler.IScheduleParam when scheduled and unboxed in
		/// colliderActiveScheduleEvent. colliderName is the child object to switch and value is its
		/// new active state.
		/// </summary>
		public string colliderName;
		public bool value;
	}

	//============================================================
	//	MonoBehaviourコールバック
	//============================================================
	private void Start() {
		// Loading is asynchronous, so setup runs as a coroutine and Start returns at once.
		StartCoroutine(init());
	}

	/// <summary>
	/// Loads in a fixed order, polling each step once per frame: the asset manifest, then the sound
	/// settings, then the sound packs. The test starts only after all three report loaded.
	/// </summary>
	private IEnumerator init() {
		ResourceManager resMgr = ResourceManager.getInstance();
		resMgr.init(Application.streamingAssetsPath + "/InAppAssets/", new string[]{});
		resMgr.loadManifest("InAppAssets");
		while(!resMgr.isLoadedManifest()) {
			yield return null;
		}

		SoundManager sndMgr = SoundManager.getInstance();
		sndMgr.loadSettings("sound/snd_settings_pack");
		while(!sndMgr.isLoadedSettings()) {
			yield return null;
		}

		// The same array goes to loadPacks and isLoadedPack, so the wait checks exactly the packs
		// that were requested.
		string[] soundPacks = _soundPacks.ToArray();
		sndMgr.loadPacks(soundPacks);
		while(!sndMgr.isLoadedPack(soundPacks)) {
			yield return null;
		}

		// テスト開始
		initTest();
	}

	// テスト開始
	private void initTest() {
		// With no prefab assigned, _testObject stays null and no receiver is registered, so no
		// event handler is ever reached.
		if(_testPrefab == null) {
			return;
		}
		_testObject = (GameObject)Instantiate(_testPrefab);
		if(_testObject == null) {
			return;
		}

		// スケジュール初期化
		_scheduler.init(32);

		// プレハブの親設定
		_testObject.transform.SetParent(this.transform);

		// アニメーションイベントレシーバー
		AnimEventReceiver animEvRecv = _testObject.GetComponent<AnimEventReceiver>();

		// アニメーター
		_animator = _testObject.GetComponent<Animator>();
		// A missing Animator or receiver stops here, before registration, leaving the prefab
		// spawned but its events unhandled.
		if(_animator == null) {
			return;
		}

		if(animEvRecv == null) {
			return;
		}

		// 生成したプレハブにアニメーションイベントのインターフェースを継承したクラスを登録
		animEvRecv.registerEffectEventInvoker(this);
		animEvRecv.registerSoundEventInvoker(this);
		animEvRecv.registerColliderEventInvoker(this);
		// Registration is the last step, so the scheduler and _testObject are already set when any
		// event arrives.
		animEvRecv.registerObjectEventInvoker(this);
	}

	private void Update() {
		// 左右マウス同時押しでカメラの移動(前後)
		if(Input.GetMouseButton(0) &&
		   Input.GetMouseButton(1)) {
			// With both buttons held, the camera dollies along its forward axis by the vertical
			// mouse axis, scaled by half.
			_camera.targetMoveVec = _camera.transform.forward * Input.GetAxis("TOOL_MOUSE_MOVE_Y");
			_camera.targetMoveVec *= 0.5f;
		}
		// 右マウスでカメラの回転
		else if(Input.GetMouseButton(1)) {
			_camera.cameraSpinVec = new Vector2(-Input.GetAxis("TOOL_MOUSE_MOVE_X"), 
												 Input.GetAxis("TOOL_MOUSE_MOVE_Y"));
		}

		// マウスホイールでズーム
		_camera.targetLength -= Input.GetAxis("TOOL_CAMERA_ZOOM") * TARGET_LENGTH_CHANGE_SPEED;

		// ホイールクリックで移動
		if(Input.GetMouseButton(2)) {
			// The middle button pans in the camera plane. It is checked after the dolly branch, so
			// holding it as well replaces the move vector set there.
			_camera.targetMoveVec = _camera.transform.right * -Input.GetAxis("TOOL_MOUSE_MOVE_X") +
									_camera.transform.up * -Input.GetAxis("TOOL_MOUSE_MOVE_Y");
			_camera.targetMoveVec *= 0.5f;
		}

		// 再生終了したエフェクトを削除
		List<LinkableEffect> isEmitEndEffects = new List<LinkableEffect>();
		// Finished effects are collected first and removed in a second loop, because removing from
		// _effects while enumerating it would throw.
		foreach(LinkableEffect ef in _effects) {
			if(ef == null) {
				continue;
			}
			if(ef.isEmitting) {
				continue;
			}
			if(ef.gameObject == null) {
				continue;
			}
			isEmitEndEffects.Add(ef);
		}
		foreach(LinkableEffect ef in isEmitEndEffects) {
			Destroy(ef.gameObject);
			_effects.Remove(ef);
		}

		// スケジュール更新
		_scheduler.update();
	}

	//============================================================
	//	アニメーションイベント - エフェクト
	//============================================================
	public void emitEffect(AnimationEvent animEvent) {
		// The event's object parameter must be a GameObject prefab whose instance carries a
		// LinkableEffect; any other input returns before anything is tracked.
		if(animEvent == null) {
			return;
		}
		Object effectPrefab = animEvent.objectReferenceParameter;
		if(effectPrefab == null) {
			return;
		}
		GameObject effectObject = effectPrefab as GameObject;
		if(effectObject == null) {
			return;
		}
		GameObject effect = (GameObject)GameObject.Instantiate(effectObject);
		if(effect == null) {
			return;
		}
		LinkableEffect linkableEffect = effect.GetComponent<LinkableEffect>();
		if(linkableEffect == null) {
			return;
		}
		// The effect is emitted relative to this component's transform, then tracked so Update can
		// destroy it once it stops emitting.
		linkableEffect.emit(transform);
		_effects.Add(linkableEffect);
	}

	public void stopEffect(AnimationEvent animEvent) {
		if(animEvent == null) {
			return;
		}
		Object effectPrefab = animEvent.objectReferenceParameter;
		if(effectPrefab == null) {
			return;
		}
		GameObject effectObject = effectPrefab as GameObject;
		if(effectObject == null) {
			return;
		}

		// 指定したプレハブから生成したエフェクトを除外
		List<LinkableEffect> stopEffects = new List<LinkableEffect>();
		foreach(LinkableEffect ef in _effects) {
			if(ef == null) {
				continue;
			}
			// Unity names instances after their prefab plus a suffix, so a name containing the
			// prefab name selects every live copy. A prefab named "Hit" would also match instances
			// of "HitLarge".
			if(!ef.gameObject.name.Contains(effectObject.name)) {
				continue;
			}
			stopEffects.Add(ef);
		}
		foreach(LinkableEffect ef in stopEffects) {
			Destroy(ef.gameObject);
			_effects.Remove(ef);
		}
	}

	//============================================================
	//	アニメーションイベント - サウンド
	//============================================================
	public void playSe(AnimationEvent animEvent) {
		if(animEvent == null) {
			return;
		}
		string sePackName   = animEvent.stringParameter;
		float delaySec		= animEvent.floatParameter;

		// floatParameter is passed as the play delay in seconds.
		int id = SoundManager.getInstance().play(sePackName, delaySec);

		List<int> ids = null;
		// 今の所SEなので音ごとに管理を分ける必要がある
		if(_soundIds.Contains(sePackName)) {
			ids = _soundIds[sePackName] as List<int>;
		} else {
			ids = new List<int>();
			_soundIds.Add(sePackName, ids);
		}
		ids.Add(id);
	}

	public void stopSe(AnimationEvent animEvent) {
		if(animEvent == null) {
			return;
		}
		string sePackName   = animEvent.stringParameter;

		if(!_soundIds.Contains(sePackName)) {
			return;
		}
		List<int> ids = _soundIds[sePackName] as List<int>;
		// An unknown pack, or one whose plays have all been stopped, does nothing.
		if(ids == null || ids.Count == 0) {
			return;
		}
		// 同じ音が複数ある場合先に作ったものを消してみる
		int id = ids[0];
		// The oldest id goes first: after two plays returning 5 and then 7, the first stopSe stops
		// 5 and leaves [7].
		ids.RemoveAt(0);

		float delaySec      = animEvent.floatParameter;
		SoundManager.getInstance().stop(id, delaySec);
	}

	//============================================================
	//	アニメーションイベント - ボイス
	//============================================================
	public void playVoice(AnimationEvent animEvent) {
		if(animEvent == null) {
			return;
		}
		// 確率によってこの関数を抜けるか決める
		int playRateOfChance = animEvent.intParameter;
		// Random.Range with ints returns 0 to 99, so intParameter acts as a percent chance. A
		// value of 30 plays about three times in ten, 100 or more always plays, and 0 or less
		// never plays.
		if(Random.Range(0, 100) >= playRateOfChance) {
			return;
		}

		string voPackName     = animEvent.stringParameter;
		float delaySec        = animEvent.floatParameter;

		// 再生中のものがあれば一旦止める
		if(_playingVoiceId != SoundManager.INVALID_ID) {
			// Only one voice is tracked, so a new voice stops the previous one before starting.
			SoundManager.getInstance().stop(_playingVoiceId, -1.0f);
		}

		_playingVoiceId = SoundManager.getInstance().play(voPackName, delaySec);
	}

	public void stopVoice(AnimationEvent animEvent) {
		if(animEvent == null) {
			return;
		}

		if(_playingVoiceId != SoundManager.INVALID_ID) {
			SoundManager.getInstance().stop(_playingVoiceId, -1.0f);
		}

		// The id is reset even when nothing was playing, so a later playVoice skips the stop.
		_playingVoiceId = SoundManager.INVALID_ID;
	}

	//============================================================
	//	アニメーションイベント - アクティブ切り替え
	//============================================================
	public void changeColliderActive(AnimationEvent animEvent, bool isActive) {
		if(animEvent == null) {
			return;
		}

		string colliderName	= animEvent.stringParameter;
		// floatParameter is the delay handed to the scheduler, so the switch happens during a
		// later Update rather than immediately.
		float timer			= animEvent.floatParameter;

		addColliderActiveSchedule(colliderName, isActive, timer);
	}

	// アクティブ切り替え
	public void changeObjectActive(AnimationEvent animEvent, bool isActive) {
		if(animEvent == null) {
			return;
		}

		// Object switches take effect immediately, unlike collider switches, which go through the
		// scheduler.
		setObjectActive(animEvent.stringParameter, isActive);
	}

	//============================================================
	//	アクティブ切り替えスケジュール
	//============================================================
	private int addColliderActiveSchedule(string colliderName, bool value, float timer) {
		ColliderActiveScheduleParam param = new ColliderActiveScheduleParam {
			colliderName = colliderName,
			value = value,
		};

		// Returns the scheduler's id; changeColliderActive does not keep it.
		return _scheduler.addSchedule(colliderActiveScheduleEvent, param, timer);
	}

	private void colliderActiveScheduleEvent(TimeScheduler.IScheduleParam param, int scheduleId) {
		// Guards the unboxing cast below, since the callback receives only the interface type.
		if(!(param is ColliderActiveScheduleParam)) {
			return;
		}

		ColliderActiveScheduleParam p = (ColliderActiveScheduleParam)param;
		setObjectActive(p.colliderName, p.value);
	}

	//============================================================
	//	オブジェクトアクティブ切り替え
	//============================================================
	private void setObjectActive(string objectName, bool value) {
		// コライダーはオブジェクトにくっついているので
		// オブジェクトのアクティブを切り替える
		Transform findObjectTransform = _testObject.transform.FindChildRecursively(objectName);
		// Names not found under the test object are ignored.
		if(findObjectTransform == null) {
			return;
		}
		findObjectTransform.gameObject.SetActive(value);
	}

	//============================================================

	private void OnDestroy() {
		// Unloads with an empty pack list, then unloads the settings loaded in init.
		SoundManager sndMgr = SoundManager.getInstance();
		if(sndMgr != null) {
			sndMgr.unloadPacks(new string[]{});
			sndMgr.unloadSettings();
		}
	}
}
