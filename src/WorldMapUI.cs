/*
 * Runs the world map's on-screen flow. init picks the starting world and camera spot, and begin
 * chooses the first state. A state machine stepped from Update then handles the opening wait, the
 * automatic camera glide, browsing worlds with left and right, the dialogs and the final move to a
 * stage. World IDs start at 1 and map to _cameraSettings and to the scene's star table by
 * subtracting one. Camera glides run as coroutines on a CoroutineWorker; each switches the
 * environment space halfway and clears _nowMovingCamera at the end, and browsing picks a normal or
 * warp move by comparing planetary systems. World info, stars, difficulty changes, visited worlds
 * and scene exits all go through WorldMapScene.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ワールドマップUIクラス.
/// </summary>
public partial class WorldMapUI : AbstractUIBase
{
	/// <summary>
	/// ワールド7移動専用ワールドのワールドID
	/// </summary>
	private const int WORLD_7_WORLD_ID = 7;
	/// <summary>
	/// カメラ自動移動待機時間.
	/// </summary>
	private const float CAMERA_AUTO_MOVE_WAIT = 1.0f;
	/// <summary>
	/// カメラ自動移動時間.
	/// </summary>
	private const float CAMERA_AUTO_MOVE_DURATION = 0.4f;
	/// <summary>
	/// カメラ移動時間.
	/// </summary>
	private const float CAMERA_MOVE_DURATION = 0.2f;
	/// <summary>
	/// ワールドマップ終了時のカメラ移動時間.
	/// </summary>
	private const float END_CAMERA_MOVE_DURATION = 0.5f;
	/// <summary>
	/// 無効な難易度.
	/// </summary>
	private const int  INVALID_DIFFICULTY = -1;
	/// <summary>
	/// 無効なリクエスト.
	/// </summary>
	private const int INVALID_REQUEST = -1;
	/// <summary>
	/// ワープ時のカメラ移動SE.
	/// </summary>
	private const string SE_CAMERA_MOVE_WARP = "SE_sys_cmn_30";

#region FSM
	/// <summary>
	/// 状態.
	/// </summary>
	private struct STATE
	{
		public const string INIT			                    = "init";
		public const string WAIT_START		                    = "waitStart";
		public const string AUTO_MOVE		                    = "autoMove"; 
		public const string WAIT_SUBMIT		                    = "waitSubmit";
		public const string MAIN		                        = "main";
		public const string DIALOG		                        = "dialog";
		public const string MOVE_SCENE	                        = "moveScene";
	}
#endregion	// FSM

	/// <summary>
	/// カメラ移動タイプ.
	/// </summary>
	enum CAMERA_MOVE_TYPE
	{
		/// <summary>
		/// 無効.
		/// </summary>
		INVALID,
		/// <summary>
		/// 即時にカメラを移動させます.
		/// </summary>
		IMMEDIATELY,
		/// <summary>
		/// 通常のカメラ移動通常の移動.
		/// </summary>
		NORMAL,
		/// <summary>
		/// 惑星系の移動専用からの移動.
		/// </summary>
		WARP,
	}

	/// <summary>
	/// カメラへの適応データ.
	/// </summary>
	[Serializable]
	struct CameraSetting
	{
		/// <summary>
		/// targetObject is what the final zoom in moveScene heads toward. cameraTransform is the
		/// camera position for the world at this array index.
		/// </summary>
		public GameObject targetObject;
		public Transform cameraTransform;

		public CameraSetting(GameObject targetObject, Transform cameraTransform)
		{
			this.targetObject = targetObject;
			this.cameraTransform = cameraTransform;
		}
	}

#region SerializeField
	/// <summary>
	/// メインカメラ.
	/// </summary>
	[SerializeField]
	private Camera _mainCamera;
	/// <summary>
	/// 適応データ.
	/// </summary>
	[SerializeField]
	private CameraSetting[] _cameraSettings;
	/// <summary>
	/// ワールド数.
	/// </summary>
	[SerializeField]
	private Text _worldNumberText;
	/// <summary>
	/// 惑星名.
	/// </summary>
	[SerializeField]
	private LocaleString _planetNameText;
	/// <summary>
	/// モード.
	/// </summary>
	[SerializeField]
	private LocaleString _modeText;
	/// <summary>
	/// スター.
	/// </summary>
	[SerializeField]
	private GameObject[] _stars;
	/// <summary>
	/// クリアリボン.
	/// </summary>
	[SerializeField]
	private GameObject _clearRibon;
	/// <summary>
	/// 難易度選択ダイアログ.
	/// </summary>
	[SerializeField]
	private Dialog _dialog;
	/// <summary>
	/// メインメニューに戻るダイアログ.
	/// </summary>
	[SerializeField]
	private Dialog _backToMainDialog;
	/// <summary>
	/// 通常の矢印.
	/// </summary>
	[SerializeField]
	private ArrowAnimators _arrows;
	/// <summary>
	/// ワープ用の矢印.
	/// </summary>
	[SerializeField]
	private ArrowAnimators _warpArrows;
	/// <summary>
	/// 入力モジュール.
	/// </summary>
	[SerializeField]
	private CustomInputModule _inputModule;
	/// <summary>
	/// 惑星系の移動専用の移動時間.
	/// </summary>
	[SerializeField]
	private float _cameraPlanetarySystemMoveDuration = 1.0f;
	/// <summary>
	/// 環境スペース.
	/// </summary>
	[SerializeField]
	private GameObject[] _environmentSpaces;
#endregion // SerializeField

	/// <summary>
	/// ワールドマップシーン.
	/// </summary>
	private WorldMapScene _scene;
	/// <summary>
	/// 前のワールドID.
	/// </summary>
	private int _prevWorldID;
	/// <summary>
	/// 現在のワールドID.
	/// </summary>
	private int _currentWorldID;
	/// <summary>
	/// 現在の難易度ID.
	/// </summary>
	private int _currentDifficultyID;
	/// <summary>
	/// 待機時間.
	/// </summary>
	private float _waitTime;
	/// <summary>
	/// 入力のタイマー.
	/// </summary>
	private float _inputTimer;
	/// <summary>
	/// 初回かどうか.
	/// </summary>
	private bool _isFirstTime;
	/// <summary>
	/// 自動移動をするかどうか.
	/// </summary>
	private bool _playAutoMove;
	/// <summary>
	/// カメラを移動中かどうか.
	/// </summary>
	private bool _nowMovingCamera;
	/// <summary>
	/// FSM.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();
	/// <summary>
	/// ワーク.
	/// </summary>
	private CoroutineWorker _worker = new CoroutineWorker();
	/// <summary>
	/// リクエストした次の環境スペースのIndex.
	/// </summary>
	private int _requestNextEnvironmentSpaceIndex = INVALID_REQUEST;
	/// <summary>
	/// 現在のカメラ移動タイプ.
	/// </summary>
	private CAMERA_MOVE_TYPE _currentCameraMoveType;

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public WorldMapUI() : base()
	{
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="scene">ワールドマップシーン</param>
	/// <param name="difficultyData">難易度データ</param>
	/// <param name="worldID">ワールドID</param>
	public void init(WorldMapScene scene, DifficultyDataTable.DifficultyData difficultyData, int worldID)
	{
		// _currentWorldID starts as the world held in the story params and may be replaced below
		// by world 7 or world 1.
		_scene = scene;
		_currentWorldID = worldID;

		// セーブデータのマネージャーを取得
		SaveDataManager saveMgr = SaveDataManager.getInstance();

		// 初回起動の時分かる
		_isFirstTime = (saveMgr.systemData.storyClearCount == 0);

		// 初めて来たワールドか？分かる
 		bool isFristWorld = !saveMgr.systemData.isTriedWorld(WORLD_7_WORLD_ID);
		// Auto move plays while world 7 is not recorded as tried. init itself records the current
		// world through onSelectWorldMap further down.
		_playAutoMove = isFristWorld;

		// 初回起動時以外で未到達の場合はワールド7に移動する
        if(_isFirstTime == false && isFristWorld == true)

        {
            // Example: storyClearCount 3, world 7 never tried, stored world 4. The map opens on
            // world 7 and glides in from world 6.
            _currentWorldID = WORLD_7_WORLD_ID;
        }

		// The glide starts one world back, with a floor of 1. World 7 gives 6, and world 1 gives
		// 1, which begin treats as no glide.
		_prevWorldID = Mathf.Max(1, _currentWorldID - 1);

		// 難易度データがあればデータの入れる
		if(difficultyData != null)
		{
			// 難易度
			_currentDifficultyID = (int)difficultyData.id;

			if(_modeText != null)
			{ 
				// モードテキスト
				_modeText.setLocaleString(difficultyData.dispName);
			}
		}

		// ワールド番号から配列のIndexの計算
		int arrayIndex = getWorldIDtoArrayIndex(_currentWorldID);

		// Without a camera or camera settings, init stops here and leaves the environment, the
		// camera and the tried-world record untouched.
		if(_mainCamera == null || _cameraSettings == null)
		{
			return;
		}

		// ゲームに不具合が出ているのでその保護の対策
		if(_cameraSettings.isValidIndex(arrayIndex) == false)
		{
			// ワールド1にする
			_currentWorldID = 1;

			// A world that has no camera setting falls back to world 1.
			arrayIndex = getWorldIDtoArrayIndex(_currentWorldID);
		}

		// 表示するワールドのIndex
		int displayWorldIndex = 0;

		// 初回起動の時か自動移動の時
		if(_isFirstTime == true || _playAutoMove == true )
		{
			// 保存されていたワールドIDから１つ前のワールドに設定
			displayWorldIndex = _prevWorldID;
			// On first launch or auto move, the camera starts on the previous world, and the UI
			// shows that world until entryAutoMove switches it.
			arrayIndex        = getWorldIDtoArrayIndex(_prevWorldID);

			// 矢印非アクティブ
			setActiveArrows(false);
		}
		else
		{
			// 保存されたワールドIDにカメラを向ける
			displayWorldIndex = _currentWorldID;
		}

		// ワールドのUI更新
		setWorldInfoUI(displayWorldIndex);
		
		// 配列外アクセスだった時にゼロに設定する
        if(!(_cameraSettings.isValidIndex(arrayIndex)))
        {
            // The previous world's index can also be out of range, so it falls back to the first
            // setting.
            arrayIndex = 0;
        }

		// The environment follows the current world, not the displayed one, so during the glide
		// the space already matches the target. The current world is also recorded as tried here.
		if(_scene != null)
		{
			// ワールド情報データを取得
			WorldInfoDataTable.WorldInfoData worldInfoData = _scene.getWorldInfoData((uint)_currentWorldID);
			if(worldInfoData != null)
			{
				// 環境変更
                setEnviroment(worldInfoData.environmentSpaceIndex);
			}
			// ワールドマップワールドが変わった時
			_scene.onSelectWorldMap(_currentWorldID);
		}

		// 現在のカメラの位置を設定(待機時の時に使用)
		Transform cameraTransform = _cameraSettings[arrayIndex].cameraTransform;
		// Only the position is copied. Rotation stays as the camera was placed.
		_mainCamera.transform.position = cameraTransform.position;

		// 矢印非アクティブ
		setActiveArrows(false);
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	public void begin()
	{
		// 初回の時
		if(_isFirstTime == true)
		{
			// 矢印非アクティブ
			setActiveArrows(false);
			// ワールドが移動しない場合
			if(_currentWorldID == _prevWorldID)
			{
				// ダイアログを開く
				if(_dialog != null)
				{
					// On first launch at world 1 there is nothing to glide from, so the difficulty
					// dialog opens at once and the machine goes straight to DIALOG.
					_dialog.open(_currentDifficultyID);
				}
				// ダイアログ状態に移行
				_fsm.setState(STATE.DIALOG);
				return;
			}
			// 待機状態に移行
			_fsm.setState(STATE.WAIT_START);
		}
		// 強制自動移動の時(原作的には最初のワールド7)
		else if(_playAutoMove == true)
		{
			// 矢印非アクティブ
			setActiveArrows(false);
			// 待機状態に移行
			_fsm.setState(STATE.WAIT_START);
		}
		else
		{
			// 矢印アクティブ
			setActiveArrows(true);
			// メイン状態に移行
			_fsm.setState(STATE.MAIN);
		}
	}

	/// <summary>
	/// クリアUIの設定.
	/// </summary>
	public void setClearUI(int worldID)
	{
		if(_scene == null || _clearRibon == null)
		{
			return;
		}

		// セーブデータのマネージャーを取得
		SaveDataManager saveMgr = SaveDataManager.getInstance();

		// Stars read from the scene's table are indexed by world ID minus one.
		int starCount = _scene.getStarCounts(_currentDifficultyID, getWorldIDtoArrayIndex(worldID));

		// クリアしたか分かる
		bool isClear = saveMgr.systemData.isCleared(_currentDifficultyID, worldID);

		// クリアしていない
		if(isClear == false)
		{
			// リボンの表示を消す
			_clearRibon.SetActive(false);
			// スターの表示を０にする
			dispStar(0);
			// The ribbon and stars show only when this world is cleared at the current difficulty.
			// Otherwise, both are hidden.
			return;
		}

		// リボンの表示する
		_clearRibon.SetActive(true);
		// 星の数分表示
		dispStar(starCount);
	}

	/// <summary>
	/// ダイアログを閉じる.
	/// </summary>
	/// <param name="newDifficultyID">新しい難易度ID</param>
	public void closeDialog(int newDifficultyID)
	{
		// ダイアログが存在しない場合処理しない
		if(_dialog == null)
		{
			return;
		}

		// INVALID_DIFFICULTY (-1) means the dialog closed without a choice, so only the close
		// happens.
		if(newDifficultyID != INVALID_DIFFICULTY)
		{
			// 難易度の設定
			setDifficulty(newDifficultyID);
		}

		_dialog.close();
	}
    
	/// <summary>
	/// 戻る用のダイアログを閉じる.
	/// </summary>
	public void closeBackToMainDialog()
	{
		// ダイアログが存在しない場合処理しない
		if(_backToMainDialog == null)
		{
			return;
		}

		_backToMainDialog.close();
	}

	/// <summary>
	/// 前のシーンに戻る.
	/// </summary>
    public void movePreviousScene()
	{
		// The exit goes through the scene, which saves pending changes and locks input first.
		if(_scene != null)
		{
			_scene.backToMainMenu();
		}
	}

	/// <summary>
	/// 起動時処理.
	/// </summary>
	private void Awake()
	{
		// Nothing in begin enters INIT; that state only locks input. DIALOG has no entry step
		// because begin and checkOpenDialogs open the dialog before switching to it.
		_fsm.init(new IFsmState[]
		{
			new FsmState(STATE.INIT,             entryInit,			null,				null),
			new FsmState(STATE.WAIT_START,		 entryWaitStart,	execWaitStart,		null),
			new FsmState(STATE.AUTO_MOVE,		 entryAutoMove,		execAutoMove,		null),
			new FsmState(STATE.WAIT_SUBMIT,		 entryWaitSubmit,	execWaitSubmit,		null),
			new FsmState(STATE.MAIN,             entryMain, 		execMain,			null),
            new FsmState(STATE.DIALOG,           null,              execDialog,     	null),
            new FsmState(STATE.MOVE_SCENE,       entryMoveScene,    null,              	null),
		});
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	private void Start ()
	{
		// The worker is started with this component. Camera moves queued through setWork run on
		// it.
		_worker.start(this);
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	private void Update ()
	{
		// FSM処理
		_fsm.execute();
	}

	/// <summary>
	/// 初期状態に入った時.
	/// </summary>
    private void entryInit(FsmSystem fsm )
	{
		EventSystem eventSystem = EventSystem.current;
		// イベント処理できないようにする
		UIUtility.setInputActive(eventSystem, false);
	}

	/// <summary>
	/// 開始待機状態に入った時.
	/// </summary>
	private void entryWaitStart(FsmSystem fsm)
	{
		// The glide waits CAMERA_AUTO_MOVE_WAIT (1 s) after the map opens.
		_waitTime = CAMERA_AUTO_MOVE_WAIT;
	}

	/// <summary>
	/// 開始待機状態中.
	/// </summary>
	private FsmSystem.ACTION execWaitStart(FsmSystem fsm)
	{
		// The state changes on the first frame the timer drops below zero.
		_waitTime -= Time.deltaTime;
		// 後移動始める時間になっていない場合終了
		if(_waitTime >= 0.0f)
		{
			return FsmSystem.ACTION.END;
		}

		// 自動移動状態に移行
		fsm.setState(STATE.AUTO_MOVE);

		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 自動移動状態に入った時.
	/// </summary>
	private void entryAutoMove(FsmSystem fsm)
	{
		// ワールドのUI設定
		setWorldInfoUI(_currentWorldID);

		// The world info switches to the target before the camera starts moving.
		int arrayIndex = getWorldIDtoArrayIndex(_currentWorldID);


		if(_cameraSettings.isValidIndex(arrayIndex) == false)
		{
			return;
		}
		// 移動先情報を決める
		Transform moveTransform = _cameraSettings[arrayIndex].cameraTransform;

		if(moveTransform == null)
		{
			return;
		}

		// On first launch, the glide uses the fixed 0.4 s with no environment request and no
		// sound. Otherwise, the duration, the environment change and the warp sound follow the
		// planetary systems of the previous and current worlds.
		float moveDuration = CAMERA_AUTO_MOVE_DURATION;
        // 起動時ではない時カメラ移動スピードを変える
        if(_isFirstTime == false)
        {
			// 自動移動の時は前のワールドから移動する
			_requestNextEnvironmentSpaceIndex = getRequestEnviromentIndex(_prevWorldID, _currentWorldID);
			// カメラ移動タイプの情報を取る
			_currentCameraMoveType = getCameraMoveType(_prevWorldID, _currentWorldID);

			// カメラ移動SEを鳴らす
			playCameraMoveSE(_currentCameraMoveType);

			// カメラ移動スピードに応じた時間を格納
			moveDuration = getCameraMoveDuration(_currentCameraMoveType);
        }

		// カメラを移動中
		_nowMovingCamera = true;
		// カメラ移動処理をワークに入れる
		_worker.setWork( moveCamera(moveTransform.position, moveDuration));
	
		// 矢印非アクティブ
		setActiveArrows(false);
	}

	/// <summary>
	/// 自動移動状態解中.
	/// </summary>
	private FsmSystem.ACTION execAutoMove(FsmSystem fsm)
	{
		// カメラの移動が終わったか判定
		if(_worker.isEmpty == false)
		{
			return FsmSystem.ACTION.END;
		}

		// An empty worker is taken to mean the glide has finished. First launch then waits for a
		// confirm press; any later visit goes to normal browsing.
		fsm.setState(_isFirstTime ? STATE.WAIT_SUBMIT : STATE.MAIN);

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 決定待機状態に入った時.
	/// </summary>
	private void entryWaitSubmit(FsmSystem fsm)
	{ 
		// ワールドのUI設定
		setWorldInfoUI(_currentWorldID);

		// Snaps the camera onto the target spot, wherever the glide left it.
		Transform targetTransform = _cameraSettings[getWorldIDtoArrayIndex(_currentWorldID)].cameraTransform;
		// カメラの動きを止める
		_mainCamera.transform.position = targetTransform.position;
	}

	/// <summary>
	/// 決定状態中.
	/// </summary>
	private FsmSystem.ACTION execWaitSubmit(FsmSystem fsm)
	{
		// 決定キーの入力
		if(UIUtility.isInputSubmit())
		{ 
			// Confirm starts the stage move and switches to MOVE_SCENE. checkOpenDialogs still
			// runs afterwards in the same frame.
			moveScene();
			// 決定SE
			UIUtility.playUISE("SE_sys_cmn_00");

			// シーン遷移状態に移行
			fsm.setState(STATE.MOVE_SCENE);
		}

		checkOpenDialogs();
		
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// メイン状態に入った時.
	/// </summary>
	private void entryMain(FsmSystem fsm)
	{
		// イベント処理できるようにする
		EventSystem eventSystem = EventSystem.current;
		// Entering MAIN unlocks input, shows the arrows for the current neighbours and snaps the
		// camera onto the current world.
		UIUtility.setInputActive(eventSystem, true);

		// 矢印アクティブ
		setActiveArrows(true);

		// ワールドのUI設定
		setWorldInfoUI(_currentWorldID);

		// カメラの未動下の準備
		int arrayIndex = getWorldIDtoArrayIndex(_currentWorldID);

		if(_cameraSettings.isValidIndex(arrayIndex) && _mainCamera != null)
		{
			Transform targetTransform = _cameraSettings[arrayIndex].cameraTransform;
			if(targetTransform != null)
			{
				// カメラの動きを止める
				_mainCamera.transform.position = targetTransform.position;
			}
		}
	}

	/// <summary>
	/// メイン状態中.
	/// </summary>
	private FsmSystem.ACTION execMain(FsmSystem fsm)
	{
		// 決定キーの入力＆カメラ移動中ではないとき
		if(_nowMovingCamera == false && UIUtility.isInputSubmit())
		{
			// 決定キーを押した時にカメラを止まるようにする
			int arrayIndex = getWorldIDtoArrayIndex(_currentWorldID);
			// A confirm during a glide is ignored. Once the camera is idle, it is snapped to the
			// world's spot so the zoom in moveScene starts from there.
			if(_cameraSettings.isValidIndex(arrayIndex) && _mainCamera != null)
			{
				Transform targetTransform = _cameraSettings[arrayIndex].cameraTransform;
				if(targetTransform != null)
				{
					// カメラの動きを止める
					_mainCamera.transform.position = targetTransform.position;
				}
			}

			// シーン遷移
			moveScene();

			// 決定SE
			UIUtility.playUISE("SE_sys_cmn_00");

			// シーン遷移状態に移行
			fsm.setState(STATE.MOVE_SCENE);
			return FsmSystem.ACTION.END;
		}

		// _inputTimer spaces out repeats while a direction is held. Each step sets it to the input
		// module's interval, and releasing the direction resets it to 0 so the next press acts at
		// once.
		_inputTimer -= Time.deltaTime;
		// 方向入力取得
		MoveDirection direction = UIUtility.getInputDirection();

		// 入力判定
		switch (direction)
		{
		// Right is allowed while the world ID is below the number of camera settings. With 8
		// settings, worlds 1 to 8 are reachable.
		case MoveDirection.Right:
			// x方向の入力では、
			if(_inputTimer <= 0.0f && _currentWorldID < _cameraSettings.Length)
			{
				// ワープの押下直後は次のステージ選択を許可しない
				if(_currentCameraMoveType == CAMERA_MOVE_TYPE.WARP && _nowMovingCamera == true)
				{
					// Only a warp glide blocks a further step. During a normal glide, a new step
					// is still taken.
					break;
				}

				int beforeWorldID = _currentWorldID; 

				// ワールドIDの移動
				_currentWorldID++;

				// ワールドのUI設定
				setWorldInfoUI(_currentWorldID);

				// 環境のリクエスト
				_requestNextEnvironmentSpaceIndex = getRequestEnviromentIndex(beforeWorldID, _currentWorldID);
				// Example: moving from world 3 to world 4 in the same planetary system gives
				// NORMAL and 0.2 s. Moving across systems gives WARP,
				// _cameraPlanetarySystemMoveDuration and the warp sound.
				_currentCameraMoveType = getCameraMoveType(beforeWorldID, _currentWorldID);

				float moveDuration = getCameraMoveDuration(_currentCameraMoveType);

				// カメラ移動SEを鳴らす
				playCameraMoveSE(_currentCameraMoveType);

				// カメラの位置決め
				setCameraPosition(moveDuration);

				// 変更SE
				UIUtility.playUISE("SE_sys_cmn_02");

				// 矢印アクティブ
				setActiveArrows(true);

				if(_arrows != null && _warpArrows != null)
				{
					// 矢印アニメーション
					_arrows.activeArrowAnimation(direction);
					_warpArrows.activeArrowAnimation(direction);
				}

				// 入力待機時間の設定
				if(_inputModule != null)
				{
					_inputTimer = _inputModule.inputInterval;
				}

				// ワールドマップシーンが存在している場合ワールドIDを伝える
				if(_scene != null)
				{
					// Each step records the new world as tried, which can set the scene's save
					// flag.
					_scene.onSelectWorldMap(_currentWorldID);
				}
			}
			break;
		// Left stops at world 1 and checks the repeat timer and the warp glide in the same way as
		// Right.
		case MoveDirection.Left:
			// x方向の入力では、
			if(_currentWorldID > 1)
			{
				// 前待機時間がある時は処理しない
				if(_inputTimer > 0.0f)
				{
					break;
				}

				// ワープの押下直後は次のステージ選択を許可しない
				if(_currentCameraMoveType == CAMERA_MOVE_TYPE.WARP && _nowMovingCamera == true)
				{
					break;
				}

				int beforeWorldID = _currentWorldID; 

				// ワールドIDの移動
				_currentWorldID--;

				// ワールドのUI設定
				setWorldInfoUI(_currentWorldID);

				// 環境のリクエスト
				_requestNextEnvironmentSpaceIndex = getRequestEnviromentIndex(beforeWorldID, _currentWorldID);
				_currentCameraMoveType = getCameraMoveType(beforeWorldID, _currentWorldID);

				float moveDuration = getCameraMoveDuration(_currentCameraMoveType);

				// カメラ移動SEを鳴らす
				playCameraMoveSE(_currentCameraMoveType);

				// カメラの位置決め
				setCameraPosition(moveDuration);

				// 変更SE
				UIUtility.playUISE("SE_sys_cmn_02");

				// 矢印アクティブ
				setActiveArrows(true);

				if(_arrows != null && _warpArrows != null)
				{
					// 矢印アニメーション
					_arrows.activeArrowAnimation(direction);
					_warpArrows.activeArrowAnimation(direction);
				}

				// 入力待機時間の設定
				if(_inputModule != null)
				{
					_inputTimer = _inputModule.inputInterval;
				}

				// ワールドマップシーンが存在している場合ワールドIDを伝える
				if(_scene != null)
				{
					_scene.onSelectWorldMap(_currentWorldID);
				}
			}
			break;
		default:
			// Any other direction, or no direction, clears the repeat timer.
			_inputTimer = 0.0f;
			break;
		}

		// The dialog keys are checked every frame in MAIN, including a frame in which a step was
		// taken.
		checkOpenDialogs();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// ダイアログ状態中.
	/// </summary>
	private FsmSystem.ACTION execDialog(FsmSystem fsm)
	{
        // The machine stays in DIALOG while either dialog is open. It then returns to WAIT_SUBMIT
        // on first launch, or to MAIN otherwise.
        if (_dialog != null  && _dialog.isOpen)
        {
            return FsmSystem.ACTION.END;
        }
        if (_backToMainDialog != null && _backToMainDialog.isOpen)
        {
            return FsmSystem.ACTION.END;
        }

        _fsm.setState(_isFirstTime ? STATE.WAIT_SUBMIT : STATE.MAIN);
        return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// ダイアログを開く.
	/// </summary>
	private void checkOpenDialogs()
	{
		// 入力判定
		if(_dialog != null && UIUtility.isInputUtil1())
		{
			// util1 opens the difficulty dialog set to the current difficulty. Cancel opens the
			// back dialog instead, and util1 wins if both are pressed.
			_dialog.open(_currentDifficultyID);
			_fsm.setState(STATE.DIALOG);
		}
		// キャンセルキーの入力時
		else if(_backToMainDialog != null && UIUtility.isInputCancel())
		{
			_backToMainDialog.open(0);
			_fsm.setState(STATE.DIALOG);
		}
	}

	/// <summary>
	/// シーン移動状態に入った時.
	/// </summary>
	private void entryMoveScene(FsmSystem fsm)
	{
		// Input is locked for the transition. MOVE_SCENE has no execute step, so the map also
		// stops polling keys.
		EventSystem eventSystem = EventSystem.current;
		// イベント処理できないようにする
		UIUtility.setInputActive(eventSystem, false);
	}

	/// <summary>
	/// ワールドの情報のUI設定.
	/// </summary>
	/// <param name="worldID">ワールドID</param>
	private void setWorldInfoUI(int worldID)
	{
		// ワールドマップシーンが設定されていない場合処理しない
		if(_scene == null)
		{
			return;
		}

		// ワールド番号
		_worldNumberText.text = worldID.ToString();

		// ワールド情報データを取得
		WorldInfoDataTable.WorldInfoData worldInfoData = _scene.getWorldInfoData((uint)worldID);
		// The world number is set even without world info, in which case the planet name keeps its
		// previous text.
		if(worldInfoData != null)
		{
			// 惑星名
			_planetNameText.setLocaleString(worldInfoData.worldName);
		}

		// クリアのUIのセット
		setClearUI(worldID);
	}

	/// <summary>
	/// カメラの位置決め.
	/// </summary>
	/// <param name="moveDuration">移動時間</param>
	private void setCameraPosition(float moveDuration)
	{
		int arrayIndex = getWorldIDtoArrayIndex(_currentWorldID);
		if(_cameraSettings.isValidIndex(arrayIndex) == false)
		{
			return;
		}

		Transform targetTransform = _cameraSettings[arrayIndex].cameraTransform;

		if(targetTransform == null)
		{
			return;
		}

		// The flag is set only when a target exists, so a missing setting leaves both the camera
		// and the flag as they are.
		_nowMovingCamera = true;

		// カメラ移動処理をワーク入れる
		_worker.setWork(moveCamera(targetTransform.position, moveDuration));
	}

	/// <summary>
	/// カメラの移動.
	/// </summary>
	/// <param name="targetPosition">ターゲットポジション</param>
	/// <param name="moveDuration">移動時間 / 2 の時に次の環境スペースを変える</param>
	private IEnumerator moveCamera(Vector3 targetPosition, float moveDuration)
	{
		// メインカメラがない場合なにもしない
		if(_mainCamera == null)
		{
			yield break;
		}

		// Lerp always runs from the camera's position at the moment the coroutine starts, with t
		// equal to elapsed time over the whole duration, so the motion is linear.
		float elapsedTime = 0.0f;

		Vector3 currentCameraPosition = _mainCamera.transform.position;

		// The first loop runs until half the duration has passed, and always for at least one
		// frame because elapsed starts at 0. The requested environment space is then shown and the
		// request cleared, and the second loop finishes the move. Example: with 0.4 s, the space
		// switches after about 0.2 s.
		while(elapsedTime <= moveDuration / 2.0f)
		{
			elapsedTime += Time.deltaTime;
			_mainCamera.transform.position = Vector3.Lerp(currentCameraPosition, targetPosition, elapsedTime.safeDivide(moveDuration));
			yield return null;
		}

		// 時間が経過したら環境をリクエストの値に変える
		setEnviroment(_requestNextEnvironmentSpaceIndex);
		
		// 環境リクエストを無効値に変える
		_requestNextEnvironmentSpaceIndex = INVALID_REQUEST;
		
		// Vector3.Lerp clamps t at 1, so overshooting the duration on the last frame still ends
		// exactly on the target.
		while(elapsedTime <= moveDuration)
		{
			elapsedTime += Time.deltaTime;
			_mainCamera.transform.position = Vector3.Lerp(currentCameraPosition, targetPosition, elapsedTime.safeDivide(moveDuration));
			yield return null;
		}

		// 移動がされていない状態にする
		_nowMovingCamera = false;
	}

	/// <summary>
	/// 指定された値のオブジェクトのアクティブをtrue,それ以外をfalse.
	/// </summary>
	/// <param name="index">オブジェクトのIndex</param>
	private void setEnviroment(int index)
	{
		if(_environmentSpaces == null)
		{
			return;
		}

		// 範囲チェック
		if(_environmentSpaces.isValidIndex(index) == false)
		{
			// An out-of-range index, such as the -1 INVALID_REQUEST, returns here and keeps the
			// current space showing.
			return;
		}

		// 指定された値のスペースのアクティブをTrue、それ以外をFalseにする
		for(int i = 0; i < _environmentSpaces.Length; ++i)
		{
			GameObject target = _environmentSpaces[i];

			if(target == null)
			{
				continue;
			}
			// Only the space at the given index is left active; every other non-null space is
			// deactivated.
			target.SetActive(i == index);
		}
	}

	/// <summary>
	/// 星の見た目の表示.
	/// </summary>
	/// <param name="starCount">星の数</param>
	private void dispStar(int starCount)
	{
		if(_stars == null)
		{
			return;
		}

		// starの全部非表示
		for(int i = 0; i < _stars.Length; ++i)
		{
			if(_stars[i] == null)
			{
				continue;
			}

			_stars[i].SetActive(false);
		}

		// 星の数分表示する
		for(int i = 0; i < starCount; ++i)
		{
			// Counts above the number of star objects are clipped. A count of 0 leaves all stars
			// hidden.
			if(_stars.isValidIndex(i) == false || _stars[i] == null)
			{
				continue;
			}

			_stars[i].SetActive(true);
		}
	}

	/// <summary>
	/// シーン遷移を始める.
	/// </summary>
	private void moveScene()
	{
		// ワールドマップシーンが設定されていない場合処理しない
		if(_scene == null)
		{
			return;
		}

		// The zoom is queued, the difficulty is pushed to the story manager, and then the scene
		// move starts. If the world has no camera setting, none of these happen.
		int arrayIndex = getWorldIDtoArrayIndex(_currentWorldID);
		if(_cameraSettings.isValidIndex(arrayIndex) == false)
		{
			return;
		}

		Vector3 currentScreenPos = _mainCamera.transform.position;
		// 被写体オブジェクト
		GameObject targetObject = _cameraSettings[arrayIndex].targetObject;
		// The camera moves a fifth of the way toward the target object over 0.5 s. Example: a
		// camera at (0,0,-10) and a target at the origin give (0,0,-8).
		if(targetObject != null)
		{
			Vector3 targetScreenPos = targetObject.transform.position;

			// カメラが被写体との距離の1/5だけ近づく
			Vector3 targetPos = currentScreenPos + (targetScreenPos - currentScreenPos) / 5.0f;

			// カメラ移動処理をワーク入れる
			_worker.setWork(moveCamera(targetPos, END_CAMERA_MOVE_DURATION));
		}

		// 難易度の設定
		_scene.setDifficultyData(_currentDifficultyID);

		// シーン遷移
		_scene.moveScene(_currentWorldID);
	}

	/// <summary>
	/// 難易度の設定.
	/// </summary>
	/// <param name="newDifficultyID">新しい難易度ID</param>
	private void setDifficulty(int newDifficultyID)
	{
		// The same ID does nothing. A change redraws the world info, because the stars and clear
		// state depend on the difficulty.
		if(_currentDifficultyID == newDifficultyID)
		{
			return;
		}

		_currentDifficultyID = newDifficultyID;
		setWorldInfoUI(_currentWorldID);
	}

	/// <summary>
	/// ワールドIDを配列のIndexに変える.
	/// </summary>
	/// <param name="worldID">ワールドID</param>
	private int getWorldIDtoArrayIndex(int worldID)
	{
		// ワールドIDから配列のIndexの計算
		return worldID - 1;
	}

	/// <summary>
	/// カメラ移動タイプで時間を取る.
	/// </summary>
	/// <return>目的の移動時間</return>
	private float getCameraMoveDuration(CAMERA_MOVE_TYPE cameraMoveType)
	{
		switch (cameraMoveType)
		{
		case CAMERA_MOVE_TYPE.IMMEDIATELY:
			return 0.0f;
		case CAMERA_MOVE_TYPE.NORMAL:
			return CAMERA_MOVE_DURATION;
		case CAMERA_MOVE_TYPE.WARP:
			return _cameraPlanetarySystemMoveDuration;
		}

		// INVALID and any other type give 0 s.
		return 0.0f;
	}

	/// <summary>
	/// 移動ワールド情報を比較することで目的ワールドまで移動のタイプの調査.
	/// </summary>
	/// <return>カメラ移動タイプ</return>
	private CAMERA_MOVE_TYPE getCameraMoveType(int beforeWorldID, int afterWorldID)
	{
		// ワールドマップシーンが設定されていない場合処理しない
		if(_scene == null)
		{
			return CAMERA_MOVE_TYPE.INVALID;
		}

		// ワールドの情報の取得
		WorldInfoDataTable.WorldInfoData beforeWorldInfo = _scene.getWorldInfoData((uint)beforeWorldID);
		WorldInfoDataTable.WorldInfoData afterWorldInfo  = _scene.getWorldInfoData((uint)afterWorldID);

		// 値が存在しない場合無効
		if(beforeWorldInfo == null || afterWorldInfo == null)
		{
			// Missing info on either side gives INVALID, which maps to 0 s and plays no sound.
			return CAMERA_MOVE_TYPE.INVALID;
		}

		// 惑星系の値で比較し移動時間を変える
		return beforeWorldInfo.planetarySystem == afterWorldInfo.planetarySystem ? CAMERA_MOVE_TYPE.NORMAL : CAMERA_MOVE_TYPE.WARP;
	}

	/// <summary>
	/// 移動ワールド情報を比較することで目的ワールドまで移動の環境スペースのリクエストを調べる.
	/// </summary>
	/// <return>環境スペースのリクエストのIndex</return>
	private int getRequestEnviromentIndex(int beforeWorldID, int afterWorldID)
	{
		// ワールドマップシーンが設定されていない場合処理しない
		if(_scene == null)
		{
			return -1;
		}

		// ワールドの情報の取得
		WorldInfoDataTable.WorldInfoData beforeWorldInfo = _scene.getWorldInfoData((uint)beforeWorldID);
		WorldInfoDataTable.WorldInfoData afterWorldInfo  = _scene.getWorldInfoData((uint)afterWorldID);

		// 値が存在しない場合無効
		if(beforeWorldInfo == null || afterWorldInfo == null)
		{
			return -1;
		}

		// A request is made only when the environment space changes. From space 2 to space 2
		// yields -1; from space 2 to space 3 yields 3.
		return (beforeWorldInfo.environmentSpaceIndex == afterWorldInfo.environmentSpaceIndex ? INVALID_REQUEST : afterWorldInfo.environmentSpaceIndex);
	}

	/// <summary>
	/// 矢印のアクティブ設定.
	/// </summary>
	private void setActiveArrows(bool isActive)
	{
		// 矢印の設定がない場合なにもしない
		if(_arrows == null || _warpArrows == null)
		{
			return;
		}

		// 引数がアクティブではない値の場合全部非アクティブ
		if(isActive == false)
		{
			// Hiding the arrows does not need the scene, so it happens before the scene check.
			_arrows.setActiveObjects(false);
			_warpArrows.setActiveObjects(false);
			return;
		}

		// ワールドマップシーンが設定されていない場合処理しない
		if(_scene == null)
		{
			return;
		}

		// 現在のワールド、左右のワールドの情報を取得
		WorldInfoDataTable.WorldInfoData beforeWorldInfo = _scene.getWorldInfoData((uint)(_currentWorldID - 1));
		// Each side shows the normal arrow when that neighbour shares the current planetary
		// system, and the warp arrow when it does not. A side with no neighbour info shows
		// neither.
		WorldInfoDataTable.WorldInfoData currentWorldInfo = _scene.getWorldInfoData((uint)(_currentWorldID));
		WorldInfoDataTable.WorldInfoData afterWorldInfo = _scene.getWorldInfoData((uint)(_currentWorldID + 1));

		// 現在のワールドの情報がない場合処理しない
		if(currentWorldInfo == null)
		{
			return;
		}

		// 左側が値がある場合
		if(beforeWorldInfo == null)
		{
			_arrows.setActiveLeftObject(false);
			_warpArrows.setActiveLeftObject(false);
		}
		else
		{
			bool isNomal = (currentWorldInfo.planetarySystem == beforeWorldInfo.planetarySystem);
			_arrows.setActiveLeftObject(isNomal);
			_warpArrows.setActiveLeftObject(!isNomal);
		}

		// 右側が値がある場合
		if(afterWorldInfo == null)
		{
			_arrows.setActiveRightObject(false);
			_warpArrows.setActiveRightObject(false);
		}
		else
		{
			bool isNomal = (currentWorldInfo.planetarySystem == afterWorldInfo.planetarySystem);
			_arrows.setActiveRightObject(isNomal);
			_warpArrows.setActiveRightObject(!isNomal);
		}
	}

	/// <summary>
	/// カメラ移動タイプによってカメラ移動SEを鳴らす.
	/// </summary>
	private void playCameraMoveSE(CAMERA_MOVE_TYPE cameraMoveType)
	{
		// 条件に応じてＳＥの再生をおこなう
		switch (cameraMoveType)
		{
		// Only warp moves play a sound here. Normal steps get the change SE from execMain.
		case CAMERA_MOVE_TYPE.WARP:
			UIUtility.playUISE (SE_CAMERA_MOVE_WARP);
			break;
		}
	}
}
