/*
 * Drives one player's slot on a character-select screen. A character model borrowed from
 * ContentManager is rendered by a dedicated camera into a 256x256 RenderTexture that is shown in a
 * RawImage, next to name, league, ready, selecting, network-quality and pad-style indicators. init
 * must run first: it hooks up the texture and forces the unjoined state. createCharacter swaps the
 * borrowed model, createTopknot loads an asset pack on a coroutine worker and applies its prefab
 * to whichever model is current, and rotateCharacter hands a second worker an animation that moves
 * the model between two anchor transforms. Update refreshes the pad-style icons every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using static Player;

/// <summary>
/// キャラクター選択ビュー
/// </summary>
public class GPCharacterSelectViewer : MonoBehaviour
{
    /// <summary>
    /// Length of the move between the two anchors, in the units of TimeAdapter.deltaTime; it is
    /// also the upper bound of _currentRotateTime.
    /// </summary>
    private const float ROTATE_DURATION = 0.2f;             //!< 回転時間
	private const int THUMBNAIL_SIZE = 256;					//!< サムネイルのサイズ
	/// <summary>
	/// Assigned to RenderTexture.depth, so it sets the depth-buffer bits of the render target, not
	/// a camera draw order.
	/// </summary>
	private const int CAMERA_DEPTH  = 16;					//!< カメラの深度
	
	[SerializeField]
	private Camera _characterCamera;		                //!< キャラクター用カメラ
    [SerializeField]
    private uGUITextCustom _playerNameText;		            //!< プレイヤー名テキスト
    [SerializeField]
    private uGUITextCustom _leagueNameText;	                //!< リーグ名テキスト
    [SerializeField]
    private RawImage _characterImage;				        //!< キャラクター画像
    [SerializeField]
    private WaitIcon _waitingForJoing;		                //!< 参加待ちアイコン
	[SerializeField]
	private GameObject _okText;				                //!< 決定テキスト
    [SerializeField]
    private Transform _characterSelectTransform;            //!< キャラクター選択用トランスフォーム
    [SerializeField]
    private Transform _topknotSelectTransform;              //!< トップノット選択用トランスフォーム
    [SerializeField]
    private NetQualityIcons _netQualityIcons;               //!< 通信品質アイコン
    [SerializeField]
    private GameObject _readyImageObj;                      //!< レディ画像オブジェクト
    [SerializeField]
    private GameObject _selectingIconObj;                   //!< 選択中ステータス表示用オブジェクト

    [SerializeField]
    private PadStyleIcons _padStyleIcons;	                //!< 使用しているパッドのタイプ

    /// <summary>
    /// Pack handle loaded by instantiateTopknot; setDefaultTopknot and OnDestroy unload it.
    /// </summary>
    private IHandle _topknotHandle;                         //!< トップノットのハンドル
    private CharacterModel _characterModel;                 //!< キャラクターモデル
    /// <summary>
    /// Null means the default topknot; createCharacter reapplies a non-null prefab to each newly
    /// borrowed model.
    /// </summary>
    private GameObject _topKnotPrefab;	                    //!< トップノットのプレハブ
    /// <summary>
    /// Runs instantiateTopknot; it is stopped and restarted around every topknot change.
    /// </summary>
    private CoroutineWorker _worker = new CoroutineWorker();//!< コルーチンワーカー
    private CoroutineWorker _charaRotateWorker = new CoroutineWorker();//!< キャラクター回転ワーカー
    /// <summary>
    /// Shared progress of both rotation coroutines: 0 is the character-select pose and
    /// ROTATE_DURATION is the topknot pose, so a reversal starts from wherever the other direction
    /// stopped.
    /// </summary>
    private float _currentRotateTime;

    /// <summary>
    /// Passed to changeTopKnot; it is reset to true when the requested prefab cannot be found.
    /// </summary>
    private bool _rodEnable = true;
	private bool _isInit;                                   //!< 初期化完了しているか
	private bool _isJoin;					                //!< ジョインしているか
	/// <summary>
	/// -1 means no pad is assigned, and updateDispPadType then does nothing.
	/// </summary>
	private int _padIndex = -1;				                //!< パッドインデックス.(プレイヤーのインデックスとは異なるかもしれないので注意)

	/// <summary>
	/// パッドスタイルのアイコン
	/// </summary>
	[System.Serializable]
	private struct PadStyleIcons
	{
        public PadStyleIcons(GameObject fullKey, GameObject handheld, GameObject joyDual, GameObject joyLeft, GameObject joyRight)
		{
			this.fullKey	= fullKey;
			this.handheld	= handheld;
			this.joyDual	= joyDual;
			this.joyLeft	= joyLeft;
			this.joyRight	= joyRight;
		}

		/// <summary>
		/// アクティブ状態セット
		/// </summary>
		public void setActive(bool isActive)
		{
			setActiveInternal(fullKey, isActive);
			setActiveInternal(handheld, isActive);
			setActiveInternal(joyDual, isActive);
			setActiveInternal(joyLeft, isActive);
			setActiveInternal(joyRight, isActive);
		}

		/// <summary>
		/// パッドスタイルによるアクティブ状態セット
		/// </summary>
		public void setActiveByStyle(InputAdapter.STYLE style)
		{
			// When the style matches one of the five listed values, exactly that icon is shown;
			// any other value hides all five.
			setActiveInternal(fullKey, style == InputAdapter.STYLE.FULL_KEY);
			setActiveInternal(handheld, style == InputAdapter.STYLE.HANDHELD);
			setActiveInternal(joyDual, style == InputAdapter.STYLE.JOY_DUAL);
			setActiveInternal(joyLeft, style == InputAdapter.STYLE.JOY_LEFT);
			setActiveInternal(joyRight, style == InputAdapter.STYLE.JOY_RIGHT);
		}

		private void setActiveInternal(GameObject go, bool isActive)
		{
            // Missing references are skipped, and SetActive is only called when the state really
            // changes.
            if (go == null || go.activeSelf == isActive) return;
			go.SetActive(isActive);
		}

		public GameObject fullKey;
		public GameObject handheld;
		public GameObject joyDual;
		public GameObject joyLeft;
		public GameObject joyRight;
	}

	/// <summary>
	/// 初期化済み判定
	/// </summary>
	public bool isInit
	{
		get { return _isInit; }
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void init(int padIndex)
	{
		_padIndex = padIndex;
		// All status indicators start hidden; joining and ready handling turn them on later.
		_padStyleIcons.setActive(false);
        setActiveNetQuality(false);
        setActiveSubmitObject(false);

        // The camera already targets the texture before the image check, so a missing image
        // returns early with _isInit still false.
        RenderTexture texture = createCharacterTexture();
		if(_characterImage == null)
		{
			return;
		}
		_characterImage.texture = texture;
		// Shows the whole texture, with no cropping or offset.
		_characterImage.uvRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

		_isInit = true;

		// デフォルトの参加状態で更新
		_isJoin = true;
		setJoinState(false);


    }

	/// <summary>
	/// 参加状態を設定
	/// </summary>
	/// <param name="isJoin">参加しているか</param>
	public void setJoinState(bool isJoin)
	{
        // Repeating the current state is a no-op, so callers may call this every frame.
        if (_isJoin == isJoin)
        {
            return;
        }
		_isJoin = isJoin;
		if(_waitingForJoing != null)
		{
			if(_isJoin)
			{
				_waitingForJoing.undisp();
			}
			else
			{
				_waitingForJoing.disp();
			}
		}
		if(_characterImage != null)
		{
			_characterImage.gameObject.SetActive(_isJoin);
		}
        // Leaving hides the pad and network icons. Joining does not show them again: Update
        // restores the pad icon, and the network icon needs setActiveNetQuality.
        if (!_isJoin)
        {
            _padStyleIcons.setActive(false);
            setActiveNetQuality(false);
        }
	}

	/// <summary>
	/// プレイヤー名を設定.
	/// </summary>
	/// <param name="playerIdx">プレイヤーインデックス</param>
	/// <param name="playerName">プレイヤー名</param>
	/// <param name="localeKey">ロケールキー</param>
	public void setPlayerName(int playerIdx, string playerName, string localeKey)
	{
        // Formatting and locale lookup are delegated to UIUtility with the shared LocaleManager.
        UIUtility.setLocaleName(_playerNameText, playerIdx, playerName, localeKey, SingletonBase<LocaleManager>.getInstance());
    }

    /// <summary>
    /// ユーザー名を指定して設定
    /// </summary>
    /// <param name="playerName"></param>
    /// <param name="systemFont"></param>
    public void setPlayerNameDirect(string playerName, Font systemFont)
    {
        // Both the text and the font are required; if either is missing, nothing changes.
        if (_playerNameText == null || systemFont == null)
        {
            return;
        }
        _playerNameText.setSystemFont(systemFont);
        _playerNameText.text = playerName;
    }

    /// <summary>
    /// ユーザー名取得
    /// </summary>
    public string getPlayerName()
    {
        if (_playerNameText == null)
        {
            return string.Empty;
        }
        return _playerNameText.text;
    }

    /// <summary>
    /// リーグ名を設定
    /// </summary>
    /// <param name="leagueName">リーグ名</param>
    public void setLeagueName(string leagueName)
    {
        if (_leagueNameText == null)
        {
            return;
        }
        _leagueNameText.text = leagueName;
    }

    /// <summary>
    /// キャラクター生成
    /// </summary>
    /// <param name="characterId">キャラクターID</param>
    public void createCharacter(CharacterDataManager.CharacterID characterId)
    {
        // Any previous model is handed back first, so at most one borrowed model is held at a
        // time.
        returnCharacterModel();
        ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();
        _characterModel = contentManager.lendCharacterModel(characterId, this.transform) as CharacterModel;
        if(_characterModel == null)
        {
            return;
        }
        if (_characterCamera != null)
        {
            // Parents the model's content under the render camera.
            _characterModel.setContentParent(_characterCamera.transform);
        }
        // トップノットが未設定なら初期化
        if (_topKnotPrefab == null)
        {
            _characterModel.defaultTopKnot();
        }
        else
        {
            _characterModel.changeTopKnot(_topKnotPrefab, _rodEnable);
        }

        GameObject modelObj = _characterModel.model;
        if (modelObj != null)
        {
            modelObj.SetActive(true);
            // A new model always starts at the character-select anchor.
            modelObj.transform.position = this._characterSelectTransform.position;
            modelObj.transform.eulerAngles = this._characterSelectTransform.eulerAngles;
            // Moves the whole hierarchy to the "RT" layer for the render camera;
            // returnCharacterModel sets it back to "Player" before returning the model.
            setLayerInChildren(modelObj, LayerMask.NameToLayer("RT"));
        }

    }
    
	/// <summary>
	/// トップノット生成
	/// </summary>
	/// <param name="packName">パック名</param>
	/// <param name="assetName">アセット名</param>
    /// <param name="rodEnable">竿設定が有効か</param>
    public void createTopknot(string packName, string assetName, bool rodEnable)
    {
        // デフォルトに戻す
        this.setDefaultTopknot();
        // Stored after the reset, so the coroutine and later createCharacter calls use the new
        // flag even when no asset is loaded.
        this._rodEnable = rodEnable;

        // 名前が無ければデフォルトのまま.
        if (string.IsNullOrEmpty(packName) || string.IsNullOrEmpty(assetName))
        {
            return;
        }
        
        // setDefaultTopknot stopped the worker, so it is given the new load and started again
        // here.
        _worker.setWork(this.instantiateTopknot(packName, assetName));
        _worker.start(this);
    }
    /// <summary>
    /// トップノットを初期状態に戻す
    /// </summary>
    public void setDefaultTopknot()
    {
        // Stopping first cancels a load in flight before its handle is unloaded, so the coroutine
        // never uses a freed handle.
        _worker.stop(this);
        if (_topknotHandle != null)
        {
            SingletonBaseWithGameObject<ResourceManager>.getInstance().unload(_topknotHandle);
            _topknotHandle = null;
        }
        _topKnotPrefab = null;
        if (_characterModel != null)
        {
            _characterModel.defaultTopKnot();
        }
    }

    /// <summary>
    /// レディスフラグ表示用オブジェクトを設定
    /// </summary>
    /// <param name="isActive"></param>
    public void setActiveSubmitObject(bool isActive)
	{
        if (_okText != null)
        {
            _okText.SetActive(isActive);
        }
    }
	/// <summary>
	/// レディスフラグ表示用オブジェクトのアクティブ状態を取得
	/// </summary>
	/// <returns></returns>
	public bool getActiveSubmitObject()
	{
		if(_okText == null)
		{
			return false;
		}
		return _okText.activeSelf;
	}

	/// <summary>
	/// レディオブジェクトを設定
	/// </summary>
	/// <param name="isActive"></param>
	public void setActiveReadyObject(bool isActive)
	{
        if (_readyImageObj != null)
        {
            _readyImageObj.SetActive(isActive);
        }
    }

    /// <summary>
    /// 選択中ステータス表示用オブジェクトを設定
    /// </summary>
    /// <param name="isActive"></param>
    public void setActiveSelectingObject(bool isActive)
    {
        if (_selectingIconObj != null)
        {
            _selectingIconObj.SetActive(isActive);
        }
    }

    /// <summary>
    /// 指定したトランスフォームに回転
    /// </summary>
    /// <param name="isCharacterSelect"></param>
    public void rotateCharacter(bool isCharacterSelect)
    {
        if (_characterModel == null)
        {
            return;
        }

        // The coroutine is only handed to _charaRotateWorker, which Awake and OnEnable start;
        // nothing is started here.
        if (isCharacterSelect)
        {
            _charaRotateWorker.setWork(this.rotateToCharacter());
        }
        else
        {
            _charaRotateWorker.setWork(this.rotateToTopknot());
        }
    }
    /// <summary>
    /// キャラクターモデルを返却
    /// </summary>
    public void returnCharacterModel()
    {
        if (_characterModel == null)
        {
            return;
        }
        ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();
        // The layer is restored before the model goes back to the shared pool.
        setLayerInChildren(_characterModel.model, LayerMask.NameToLayer("Player"));
		contentManager.returnCharacterModel(_characterModel);
        _characterModel = null;
    }

    /// <summary>
    /// パッドのインデックスを設定
    /// </summary>
    /// <param name="padIndex"></param>
    public void setPadIndex(int padIndex)
    {
        _padIndex = padIndex;
        // The icons are hidden at once, because Update stops refreshing them while the index is
        // -1.
        if (_padIndex == -1)
        {
            _padStyleIcons.setActive(false);
        }
    }

    /// <summary>
    /// 通信品質アイコンの状態を設定
    /// </summary>
    /// <param name="isActive"></param>
    public void setActiveNetQuality(bool isActive)
    {
        if (_netQualityIcons != null)
        {
            _netQualityIcons.setActive(isActive);
        }
    }
    /// <summary>
    /// 通信品質を設定
    /// </summary>
    /// <param name="quality"></param>
    public void setNetQuality(NetworkManager.QUALITY quality)
    {
        // Quality updates are dropped while not joined, so icons hidden by setJoinState stay
        // hidden.
        if (!_isJoin)
        {
            return;
        }
        if (_netQualityIcons != null)
        {
            _netQualityIcons.setActiveByQuality(quality);
        }
    }

    private void Awake()
    {
        // Both workers are started once here; later setWork calls give them new coroutines.
        _worker.start(this);
        _charaRotateWorker.start(this);
    }

    private void OnEnable()
    {
        // Unity stops a behaviour's coroutines when it is disabled, so the rotation worker is
        // restarted on each enable.
        _charaRotateWorker.start(this);
    }

    private void OnDestroy()
	{
        _worker.stop(this);
        _charaRotateWorker.stop(this);
		// Checks the manager for null, since it may already be gone during teardown.
		ResourceManager resMgr  = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        if(resMgr != null && _topknotHandle != null)
        {
            resMgr.unload(_topknotHandle);
            _topknotHandle = null;
        }
    }

	private void Update()
	{
		updateDispPadType();
    }

	/// <summary>
	/// キャラクター用のテクスチャ生成
	/// </summary>
	/// <returns>キャラクター用テクスチャ</returns>
	private RenderTexture createCharacterTexture()
	{
		// The texture is created with no depth buffer, and the next lines set its depth bits.
		RenderTexture texture 		= new RenderTexture(THUMBNAIL_SIZE, THUMBNAIL_SIZE, 0);
		texture.enableRandomWrite	= false;
		texture.depth				= CAMERA_DEPTH;

		setCamera(_characterCamera, texture);
		return texture;
    }

    /// <summary>
    /// アセットからプレハブ取得
    /// </summary>
    /// <param name="path">アセットパス</param>
    /// <param name="pack">パックのハンドル</param>
    /// <returns>プレハブ</returns>
    private GameObject getPrefab(string path, IHandle pack)
	{
        ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameObject go = resMgr.getAsset<GameObject>(pack, path);
		return go;
	}

	/// <summary>
	/// キャラクター表示用のカメラ設定
	/// </summary>
	/// <param name="camera">カメラオブジェクト</param>
	/// <param name="texture">表示用カメラのテクスチャ</param>
	private void setCamera(Camera camera, RenderTexture texture)
	{
		// A zero height would make the aspect division fail, so the camera is left untouched.
		if(camera == null || texture == null || texture.height == 0)
		{
			return;
		}
		camera.enabled      = true;
		// Width and height are divided as integers before the cast; for the 256x256 texture this
		// gives 256/256 = 1, so the aspect is 1.0.
		camera.aspect       = (float)(texture.width / texture.height);
		camera.targetTexture= texture;
    }
    /// <summary>
    /// 指定したオブジェクトの子オブジェクトも含めてレイヤー設定
    /// </summary>
    /// <param name="obj">オブジェクト</param>
    /// <param name="layer">設定するレイヤー</param>
    private void setLayerInChildren(GameObject obj, int layer)
    {
        if(obj == null)
        {
            return;
        }
        obj.layer = layer;
        // Recurses depth-first, so every descendant at every level gets the layer.
        for(int i = 0; i < obj.transform.childCount; i++)
        {
            Transform child = obj.transform.GetChild(i);
            if(child == null)
            {
                continue;
            }
            setLayerInChildren(child.gameObject, layer);
        }
    }

    /// <summary>
    /// トップノットをインスタンス化
    /// </summary>
    /// <param name="packName">パック名</param>
    /// <param name="assetName">アセット名</param>
    /// <returns></returns>
    private IEnumerator instantiateTopknot(string packName, string assetName)
    {
        ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        // The handle is stored before loading finishes, so setDefaultTopknot or OnDestroy can
        // unload it in the middle of a load.
        _topknotHandle = resMgr.load(packName);
        // Polls once per frame until the pack is ready.
        while (!resMgr.isLoaded(_topknotHandle))
        {
            yield return null;
        }
        // The model may have been returned while the pack was loading; the loaded handle is then
        // kept for a later unload.
        if(_topknotHandle == null || _characterModel == null)
        {
            yield break;
        }

        _topKnotPrefab = this.getPrefab(assetName, _topknotHandle);
        if(_topKnotPrefab == null)
        {
            // A missing asset falls back to the default topknot and resets the rod flag.
            _characterModel.defaultTopKnot();
            _rodEnable = true;
            yield break;
        }
        _characterModel.changeTopKnot(_topKnotPrefab, _rodEnable);


        // changeTopKnot creates new objects after createCharacter set the layers, so they need the
        // "RT" layer applied separately.
        if (_characterModel.topKnotRoot != null)
        {
            // 新規作成したトップノットへレイヤーを設定する.
            this.setLayerInChildren(_characterModel.topKnotRoot.gameObject, LayerMask.NameToLayer("RT"));
        }
    }


    /// <summary>
    /// トップノット選択用に回転
    /// </summary>
    /// <returns></returns>
    private IEnumerator rotateToTopknot()
    {
        if (this._characterModel == null || this._characterModel.model == null)
        {
            yield break;
        }

        Transform characterTransform = this._characterModel.model.transform;

        Vector3 startPosition = characterTransform.position;
        Vector3 startAngle = characterTransform.eulerAngles;
        Vector3 elapsedAngle = startAngle;
        // Progress counts up from its current value. With deltaTime 0.05 from 0, it runs 0.05,
        // 0.1, 0.15 and 0.2, giving t = 0.25, 0.5, 0.75 and 1 over four frames.
        while (_currentRotateTime < ROTATE_DURATION)
        {
            _currentRotateTime += SingletonBase<TimeAdapter>.getInstance().deltaTime;
            // The clamp makes the last frame land exactly on the topknot anchor even when progress
            // overshoots.
            float normalizeTime = Mathf.Min(_currentRotateTime / ROTATE_DURATION, 1f);

            // Unity reports a destroyed transform as null; progress then jumps to the end so a
            // later reversal starts from the topknot side.
            if (characterTransform == null)
            {
                _currentRotateTime = ROTATE_DURATION;
                yield break;
            }

            characterTransform.position = Vector3.Lerp(startPosition, this._topknotSelectTransform.position, normalizeTime);
            // LerpAngle takes the short way across the 0/360 wrap on each axis.
            float xAngle = Mathf.LerpAngle(startAngle.x, this._topknotSelectTransform.eulerAngles.x, normalizeTime);
            float yAngle = Mathf.LerpAngle(startAngle.y, this._topknotSelectTransform.eulerAngles.y, normalizeTime);
            float zAngle = Mathf.LerpAngle(startAngle.z, this._topknotSelectTransform.eulerAngles.z, normalizeTime);
            elapsedAngle.x = xAngle;
            elapsedAngle.y = yAngle;
            elapsedAngle.z = zAngle;

            characterTransform.eulerAngles = elapsedAngle;

            yield return null;
        }
    }

    /// <summary>
    /// キャラクター選択用に回転
    /// </summary>
    /// <returns></returns>
    private IEnumerator rotateToCharacter()
    {
        if (this._characterModel == null || this._characterModel.model == null)
        {
            yield break;
        }

        Transform characterTransform = this._characterModel.model.transform;

        Vector3 startPosition = characterTransform.position;
        Vector3 startAngle = characterTransform.eulerAngles;
        Vector3 elapsedAngle = startAngle;
        // Progress counts down toward 0. With t running from 1 to 0, each lerp moves from the pose
        // captured at start toward the character anchor. From 0.2 with deltaTime 0.05, t goes
        // 0.75, 0.5, 0.25 and 0.
        while (_currentRotateTime > 0f)
        {
            _currentRotateTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            // The clamp at 0 makes the final frame land exactly on the character-select anchor.
            float normalizeTime = Mathf.Max(_currentRotateTime / ROTATE_DURATION, 0f);

            if (characterTransform == null)
            {
                // Progress is set to the character end so that a later topknot rotation starts
                // from zero.
                _currentRotateTime = 0f;
                yield break;
            }

            characterTransform.position = Vector3.Lerp(this._characterSelectTransform.position, startPosition, normalizeTime);
            float xAngle = Mathf.LerpAngle(this._characterSelectTransform.eulerAngles.x, startAngle.x, normalizeTime);
            float yAngle = Mathf.LerpAngle(this._characterSelectTransform.eulerAngles.y, startAngle.y, normalizeTime);
            float zAngle = Mathf.LerpAngle(this._characterSelectTransform.eulerAngles.z, startAngle.z, normalizeTime);
            elapsedAngle.x = xAngle;
            elapsedAngle.y = yAngle;
            elapsedAngle.z = zAngle;

            characterTransform.eulerAngles = elapsedAngle;

            yield return null;
        }
    }



	/// <summary>
	/// パッドの使用タイプを更新して表示
	/// </summary>
	private void updateDispPadType()
	{
		// While not joined or with no pad, the icons keep their last state, which setJoinState or
		// setPadIndex has already hidden.
		if(!_isJoin || _padIndex == -1)
		{
			return;
		}
		InputAdapter inputAdapter = SingletonBaseWithGameObject<InputAdapter>.getInstance();
        // A disconnected pad leaves the current icon as it is instead of clearing it.
        if(!inputAdapter.isConnected(_padIndex))
        {
            return;
        }
        InputAdapter.STYLE padStyle = inputAdapter.getStyle(_padIndex);
        _padStyleIcons.setActiveByStyle(padStyle);
    }
}
