/*
 * Drives one player's panel on a character select screen: a camera renders a lent character model
 * into a 256x256 RenderTexture that is shown in a RawImage, and UI objects show join state, submit
 * state, team colours, emblems, pad style and network quality. init must run first, since it
 * builds the texture and sets isInit. createCharacter and createTopknot share the top-knot prefab
 * and rod flag, so a character swap reapplies the last loaded top knot. Two coroutine workers run
 * loading and the turn between the character and top-knot poses, and _currentRotateTime carries
 * progress between the two rotations.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class CharacterSelectObjectViewer : MonoBehaviour {

    /// <summary>
    /// Seconds a full turn between the character pose and the top-knot pose takes; both rotate
    /// coroutines divide elapsed time by it to get a 0..1 blend.
    /// </summary>
    private const float ROTATE_DURATION = 0.2f;
    /// <summary>
    /// Width and height of the RenderTexture the character camera draws into.
    /// </summary>
    private const int THUMBNAIL_SIZE = 256;
    /// <summary>
    /// Bits of depth buffer given to that RenderTexture.
    /// </summary>
    private const int CAMERA_DEPTH = 16;

    [SerializeField]
    private Camera _characterCamera;

    [SerializeField]
    private uGUITextCustom _playerNameText;

    [SerializeField]
    private uGUITextCustom _leagueNameText;

    [SerializeField]
    private RawImage _characterImage;

    [SerializeField]
    private GameObject _loadingObject;

    [SerializeField]
    private WaitIcon _waitingForJoing;

    [SerializeField]
    private GameObject _readyText;

    [SerializeField]
    private GameObject _okText;

    [SerializeField]
    private PadStyleIcons _padStyleIcons = new PadStyleIcons();

    [SerializeField]
    private BackGroundImage _backGroundImages = new BackGroundImage();

    [SerializeField]
    private CharacterBackGroundImage _chaBackGroundImages = new CharacterBackGroundImage();

    [SerializeField]
    private TeamEmblemImage _teamEmblemImages = new TeamEmblemImage();

    [SerializeField]
    private Transform _characterSelectTransform;

    [SerializeField]
    private Transform _topknotSelectTransform;

    [SerializeField]
    private NetQualityIcons _netQualityIcons = null;

    /// <summary>
    /// Colour setDefaultEmblemColor puts back on every emblem image; Color.white converts to
    /// Color32 (255,255,255,255).
    /// </summary>
    private static readonly Color32 DEFAULT_EMBREM_COLOR = Color.white;

    /// <summary>
    /// Handle of the loaded top-knot pack; it is unloaded when a new top knot is requested and in
    /// OnDestroy.
    /// </summary>
    private IHandle _topknotHandle;

    /// <summary>
    /// Runs instantiateTopknot; createTopknot stops it before starting a new load.
    /// </summary>
    private CoroutineWorker _worker = new CoroutineWorker();
    /// <summary>
    /// Runs the rotate coroutines chosen by rotateCharacter; it is started in Awake and again in
    /// OnEnable.
    /// </summary>
    private CoroutineWorker _charaRotateWorker = new CoroutineWorker();
    
    private Player.CharacterModel _characterModel;
    private GameObject _topKnotPrefab;

    /// <summary>
    /// Shared progress of the turn, from 0 (character pose) to ROTATE_DURATION (top-knot pose).
    /// rotateToTopknot counts it up and rotateToCharacter counts it down, so reversing direction
    /// mid-turn continues from the reached point.
    /// </summary>
    private float _currentRotateTime;
    private bool _rodEnable = true;
    private bool _isInit;
    private bool _isJoin;
    /// <summary>
    /// -1 means no pad is assigned; pad icons are then hidden and not updated.
    /// </summary>
    private int _padIndex = -1;
    /// <summary>
    /// characterId of the model rotateToCharacter is turning, used to stop that turn when the model
    /// changes; 255 before any turn.
    /// </summary>
    private byte _currentRotateId = 255;

    /// <summary>
    /// Last quality shown, so setNetQuality only touches the icons when the value changes.
    /// </summary>
    private NetworkManager.QUALITY _netQuality;

    public bool isInit {
        get { return this._isInit; }
    }
    
    /// <summary>
    /// Hides pad, network and submit objects, then builds the render texture and binds it to the
    /// camera. If _characterImage is missing it returns before setting _isInit, so isInit stays
    /// false even though the camera already draws into the new texture.
    /// </summary>
    public void init( int padIndex ) {
        this._padIndex = padIndex;

        this._padStyleIcons.setActive(false);
        this.setActiveNetQuality(false);
        this.setActiveSubmitObjects(false);

        var texture = this.createCharacterTexture();
        if (this._characterImage == null) {
            return;
        }
        this._characterImage.texture = texture;
        // Shows the whole texture, from (0,0) with size 1x1 in UV space.
        this._characterImage.uvRect = new Rect(0f, 0f, 1f, 1f);

        this._isInit = true;
        this._isJoin = false;
    }

    /// <summary>
    /// Switches the panel between joined and waiting. A joined player in a team battle gets the
    /// team's background and emblem; otherwise the background shows the joined or CPU image and
    /// emblems are hidden. The submit backgrounds are reset to the default image either way.
    /// </summary>
    public void setJoinState( bool isJoin, bool isTeamBattle = false, TeamInfoTypedef.TEAM_TYPE teamId = TeamInfoTypedef.TEAM_TYPE.WHITE ) {
        this._isJoin = isJoin;

        if (this._waitingForJoing != null) {
            if (this._isJoin) {
                this._waitingForJoing.undisp();
            } else {
                this._waitingForJoing.disp();
            }
        }
        if (this._characterImage != null) {
            this._characterImage.gameObject.SetActive(this._isJoin);
        }
        this._backGroundImages.setActiveBySubmit(false);

        // Team visuals are used only when both flags hold; a team id passed for an unjoined player
        // is ignored.
        if( isJoin && isTeamBattle ) {
            this._chaBackGroundImages.setActiveByTeam( teamId);
            this._teamEmblemImages.setActiveByTeam( teamId );
        } else {
            this._chaBackGroundImages.setActiveByIsJoin( isJoin );
            this._teamEmblemImages.setActive( false );
        }

        // Leaving the panel unjoined also clears the pad and network icons, which Update and
        // setNetQuality then stop refreshing because _isJoin is false.
        if (!this._isJoin) {
            this._padStyleIcons.setActive(false);
            this.setActiveNetQuality(false);
            this._teamEmblemImages.setActive(false);
        }
    }

    public void dispTeamEmblem(TeamInfoTypedef.TEAM_TYPE team) {
        this._teamEmblemImages.setActiveByTeam(team);
    }

    public void dispTeamColor( TeamInfoTypedef.TEAM_TYPE team ) {
        this._chaBackGroundImages.setActiveByTeam(team);
    }

    /// <summary>
    /// TeamInfoTableから名前の色を取得して設定
    /// </summary>
    public void setEmblemColor(TeamInfoTypedef.TEAM_TYPE team) {
        // The name colour comes from the team table of CharacterDataManager; with no table or no
        // entry for this team the emblems are hidden instead of recoloured.
        var teamInfo = SingletonBase<CharacterDataManager>.getInstance().teamInfos;
        if (teamInfo == null) {
            this._teamEmblemImages.setActive(false);
            return;
        }
        var teamInfoData = teamInfo.getTeamInfoData((int)team);
        if (teamInfoData == null) {
            this._teamEmblemImages.setActive(false);
            return;
        }
        var color = teamInfoData.nameColor;
        
        // Only emblem images that are currently active and enabled take the colour, so the team
        // emblem should be shown first with dispTeamEmblem.
        this._teamEmblemImages.setEmblemColor(color);
    }

    public void setDefaultEmblemColor() {
        this._teamEmblemImages.setDefaultEmblemColor();
    }

    public void dispReadyText( bool isDisp ) {
        if( this._readyText != null ) {
            this._readyText.SetActive( isDisp );
        }
    }

    public void setPlayerName( int playerIdx, string playerName, string localeKey ) {
        // Text, locale lookup and player index handling are left to UIUtility.setLocaleName with
        // the current LocaleManager.
        UIUtility.setLocaleName( this._playerNameText, playerIdx, playerName, localeKey, SingletonBase<LocaleManager>.getInstance() );
    }

    /// <summary>
    /// A missing text component makes this a no-op.
    /// </summary>
    public void setLeagueName( string leagueName) {
        if( this._leagueNameText == null ) {
            return;
        }
        this._leagueNameText.text = leagueName;
    }

    /// <summary>
    /// Returns any model already held, borrows one for characterId from ContentManager, and poses
    /// it at _characterSelectTransform. If the loan fails, _characterModel stays null and later
    /// calls that need a model return early.
    /// </summary>
    public void createCharacter( CharacterDataManager.CharacterID characterId ) {
        this.returnCharacterModel();

        var contentMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();
        this._characterModel = contentMgr.lendCharacterModel(characterId, this.transform) as Player.CharacterModel;

        if ( this._characterModel == null ) {
            return;
        }
        if ( this._characterCamera != null ) {
            // Model content is parented under the character camera when one is set.
            this._characterModel.setContentParent(this._characterCamera.transform);
        }
        // Reapplies the top knot loaded earlier, so the player's top knot survives a character
        // change; a null prefab comes from setDefaultTopknot or from a pack with no such asset.
        this._characterModel.changeTopKnot(this._topKnotPrefab, this._rodEnable);

        var characterModelObject = this._characterModel.model;
        if( characterModelObject != null ) {
            characterModelObject.SetActive(true);
            characterModelObject.transform.position = this._characterSelectTransform.position;
            characterModelObject.transform.eulerAngles = this._characterSelectTransform.eulerAngles;
            // Moving every child onto the "RT" layer lets the character camera pick the model up
            // for the render texture; returnCharacterModel moves it back to "Player".
            this.setLayerInChildren(characterModelObject, LayerMask.NameToLayer("RT"));
        }
    }

    /// <summary>
    /// Cancels any running load, frees the previous pack and puts the default top knot back on the
    /// model before starting the new load. The rod flag is stored first, so the coroutine and later
    /// createCharacter calls use it.
    /// </summary>
    public void createTopknot( string packName, string assetName, bool rodEnable ) {
        this._worker.stop( this );

        this._rodEnable = rodEnable;
        if( this._topknotHandle != null ) {
            SingletonBaseWithGameObject<ResourceManager>.getInstance().unload(this._topknotHandle);
            this._topknotHandle = null;
        }
        if( this._characterModel != null ) {
            this._characterModel.defaultTopKnot();
        }

        // With an empty pack or asset name the model keeps the default top knot and nothing is
        // loaded; _topKnotPrefab keeps its previous value and is applied again by the next
        // createCharacter.
        if( string.IsNullOrEmpty(packName) || string.IsNullOrEmpty(assetName) ) {
            return;
        }
        this._worker.setWork(this.instantiateTopknot(packName, assetName));
        this._worker.start(this);
    }

    /// <summary>
    /// Clears the prefab used by the next createCharacter; the current model is not changed here.
    /// </summary>
    public void setDefaultTopknot() {
        this._topKnotPrefab = null;
    }

    public void setActiveSubmitText( bool isActive ) {
        if ( this._okText != null ) {
            this._okText.SetActive( isActive );
        }
    }

    /// <summary>
    ///判定＝キャラ選択確定時、チーム＝初期時 チーム選択確定時  
    /// </summary>
    public void setActiveSubmitObjects( bool isActive, TeamInfoTypedef.TEAM_TYPE teamId = TeamInfoTypedef.TEAM_TYPE.INVALID ) {
        this.setActiveSubmitText( isActive );
        this._backGroundImages.setActiveBySubmit(isActive);
        bool isTeamBattle = teamId != TeamInfoTypedef.TEAM_TYPE.INVALID;
        if ( !isTeamBattle ) {
            this._chaBackGroundImages.setActiveByIsJoin(this._isJoin);
            this._chaBackGroundImages.setActiveBySubmit(isActive);
        }
    }

    /// <summary>
    /// キャラクター回転
    /// </summary>
    /// <param name="isCharacterSelect">true=選択したキャラの方を向く false=前向き</param>
    public void rotateCharacter(bool isCharacterSelect) {

        if( this._characterModel == null ) {
            return;
        }

        if( isCharacterSelect ) {
            this._charaRotateWorker.setWork(this.rotateToCharacter());
        } else {
            this._charaRotateWorker.setWork(this.rotateToTopknot());
        }
    }

    /// <summary>
    /// CharacterModelを返却する
    /// </summary>
    public void returnCharacterModel() {
        if (this._characterModel == null) {
            return;
        }

        var contentMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();
        this.setLayerInChildren(this._characterModel.model, LayerMask.NameToLayer("Player"));
        contentMgr.returnCharacterModel(this._characterModel);
        this._characterModel = null;
    }

    /// <summary>
    /// Assigning -1 hides the pad icons at once; any other index is picked up by updateDispPadType
    /// on the next frame.
    /// </summary>
    public void setPadIndex(int padIndex) {

        this._padIndex = padIndex;
        if (this._padIndex == -1) {
            this._padStyleIcons.setActive(false);
        }
    }

    /// <summary>
    /// Resetting the cached quality to NONE makes the next setNetQuality with any other value
    /// redraw the icons. Nothing changes when the icon set is missing.
    /// </summary>
    public void setActiveNetQuality(bool isActive) {
        if (this._netQualityIcons != null) {
            this._netQualityIcons.setActive(isActive);
            this._netQuality = NetworkManager.QUALITY.NONE;
        }
    }

    /// <summary>
    /// Ignored while not joined, and skipped when the quality equals the one last shown.
    /// </summary>
    public void setNetQuality(NetworkManager.QUALITY quality) {

        if (!this._isJoin) {
            return;
        }

        if (this._netQualityIcons != null && this._netQuality != quality) {
            this._netQualityIcons.setActiveByQuality(quality);
            this._netQuality = quality;
        }
    }

    //=========================================================================
    // Unity function
    //=========================================================================
    // Use this for initialization
    private void Awake() {
        // Both workers are started at creation; the rotate worker is restarted in OnEnable as
        // well.
        this._worker.start(this);
        this._charaRotateWorker.start(this);
    }

    private void OnEnable() {
        this._charaRotateWorker.start(this);
    }

    /// <summary>
    /// Stops both coroutines before freeing the top-knot pack. ResourceManager is checked for null
    /// because it may already be gone when this object is destroyed.
    /// </summary>
    private void OnDestroy() {
        this._worker.stop(this);
        this._charaRotateWorker.stop(this);

        var resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        if (resMgr != null && this._topknotHandle != null) {
            resMgr.unload(this._topknotHandle);
            this._topknotHandle = null;
        }
    }

    #region private functions
    /// <summary>
    /// Polls the pad style each frame so the icon follows controller changes.
    /// </summary>
    private void Update() {
        this.updateDispPadType();
    }

    private RenderTexture createCharacterTexture() {
        // The constructor's 0 depth is overridden below with CAMERA_DEPTH.
        var rendererTex = new RenderTexture( THUMBNAIL_SIZE, THUMBNAIL_SIZE, 0 );
        rendererTex.enableRandomWrite = false;
        rendererTex.depth = CAMERA_DEPTH;

        this.setCamera( this._characterCamera, rendererTex );
        
        return rendererTex;
    }

    private GameObject getPrefab( string path, IHandle pack) {
        var resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        var returnObj = resMgr.getAsset<GameObject>(pack, path);
            
        return returnObj;
    }

    /// <summary>
    /// Does nothing when the camera or texture is missing or the texture has zero height. The
    /// aspect is width divided by height as integers, which is 1 for the 256x256 texture.
    /// </summary>
    private void setCamera( Camera camera, RenderTexture texture ) {
        if( camera == null || texture == null || texture.height == 0 ) {
            return;
        }
        camera.enabled = true;
        camera.aspect = texture.width / texture.height;
        camera.targetTexture = texture;
    }

    /// <summary>
    /// Sets the layer on obj and, depth first, on every descendant; null children are skipped.
    /// </summary>
    private void setLayerInChildren( GameObject obj, int layer ) {
        if( obj == null ) {
            return;
        }

        obj.layer = layer;
        for( var i = 0; i < obj.transform.childCount; ++i ) {
            var child = obj.transform.GetChild(i);
            if( child == null ) {
                continue;
            }
            this.setLayerInChildren( child.gameObject, layer ) ;
        }
    }

    /// <summary>
    ///  トップノットをインスタンス化
    /// </summary>
    private IEnumerator instantiateTopknot( string packName, string assetName ) {

        var resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
        // The handle is stored at once so createTopknot or OnDestroy can unload it even if this
        // coroutine is stopped while waiting.
        this._topknotHandle = resMgr.load(packName);

        if ( this._loadingObject != null ) {
            this._loadingObject.SetActive(true);
        }
        while (!resMgr.isLoaded(this._topknotHandle)) {
            yield return null;
        }
        if ( this._loadingObject != null ) {
            this._loadingObject.SetActive(false);
        }

        // If the model was returned while loading there is nothing to attach to; the pack stays
        // loaded under _topknotHandle.
        if (this._topknotHandle == null || this._characterModel == null) {
            yield break;
        }
        this._topKnotPrefab = this.getPrefab(assetName, this._topknotHandle);

        if( this._topKnotPrefab == null ) {
            this._characterModel.defaultTopKnot();
            this._rodEnable = true;
            yield break;
        }
        this._characterModel.changeTopKnot( this._topKnotPrefab, this._rodEnable );
        
        // The new top-knot objects need the "RT" layer, like the model in createCharacter, or the
        // character camera would not draw them.
        if( this._characterModel.topKnotRoot != null ) {
            var rootTransformObject = this._characterModel.topKnotRoot.gameObject;
            this.setLayerInChildren(rootTransformObject, LayerMask.NameToLayer("RT"));
        }
    }

    /// <summary>
    /// トップノットの方を向く
    /// </summary>
    private IEnumerator rotateToTopknot() {

        if ( this._characterModel == null || this._characterModel.model == null ) {
            yield break;
        }

        var characterTransform = this._characterModel.model.transform;

        // The start pose is captured once, so each frame blends from where the turn began and not
        // from the last frame.
        var startPosition = characterTransform.position;

        var startAngle = characterTransform.eulerAngles;

        var elapsedAngle = startAngle;

        while ( this._currentRotateTime < ROTATE_DURATION ) {
            this._currentRotateTime += SingletonBase<TimeAdapter>.getInstance().deltaTime;

            // 0~1の幅に正規化
            var normalizeTime = Mathf.Min(this._currentRotateTime / ROTATE_DURATION, 1f);

            // Unity's null check also covers a destroyed transform; time is forced to the end so
            // the next rotation starts from a consistent value.
            if( characterTransform == null ) {
                this._currentRotateTime = ROTATE_DURATION;
                yield break;
            }

            characterTransform.position = Vector3.Lerp(startPosition, this._topknotSelectTransform.position, normalizeTime);

            // 回転する
            var xAngle = Mathf.LerpAngle(startAngle.x, this._topknotSelectTransform.eulerAngles.x, normalizeTime);
            var yAngle = Mathf.LerpAngle(startAngle.y, this._topknotSelectTransform.eulerAngles.y, normalizeTime);
            var zAngle = Mathf.LerpAngle(startAngle.z, this._topknotSelectTransform.eulerAngles.z, normalizeTime);

            elapsedAngle.x = xAngle;
            elapsedAngle.y = yAngle;
            elapsedAngle.z = zAngle;

            characterTransform.eulerAngles = elapsedAngle;

            yield return null;
        }
    }

    /// <summary>
    /// キャラクターの方を向く
    /// </summary>
    private IEnumerator rotateToCharacter() {

        if (this._characterModel == null || this._characterModel.model == null) {
            yield break;
        }

        // Remembers which character this turn belongs to so a swap by createCharacter can end it.
        this._currentRotateId = this._characterModel.characterId.characterId;
        var characterTransform = this._characterModel.model.transform;
        var startPosition = characterTransform.position;
        var startAngle = characterTransform.eulerAngles;
        var elapsedAngle = startAngle;

        while (_currentRotateTime > 0f) {
            this._currentRotateTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

            // ローカルモデル破棄時などに抜ける
            if (characterTransform == null) {
                this._currentRotateTime = 0f;
                yield break;
            }

            // A different character was created during the turn; time is reset to 0 and the new
            // model keeps the pose createCharacter gave it.
            if (this._currentRotateId != this._characterModel.characterId.characterId) {
                this._currentRotateTime = 0f;
                yield break;
            }

            // 0~1の幅に正規化
            var normalizeTime = Mathf.Max(this._currentRotateTime / ROTATE_DURATION, 0f);
            characterTransform.position = Vector3.Lerp(this._characterSelectTransform.position, startPosition, normalizeTime);

            // 回転する
            var xAngle = Mathf.LerpAngle(this._characterSelectTransform.eulerAngles.x, startAngle.x, normalizeTime);
            var yAngle = Mathf.LerpAngle(this._characterSelectTransform.eulerAngles.y, startAngle.y, normalizeTime);
            var zAngle = Mathf.LerpAngle(this._characterSelectTransform.eulerAngles.z, startAngle.z, normalizeTime);

            elapsedAngle.x = xAngle;
            elapsedAngle.y = yAngle;
            elapsedAngle.z = zAngle;
            characterTransform.eulerAngles = elapsedAngle;

            yield return null;
        }
    }

    /// <summary>
    /// Pad icons are only refreshed for a joined player with an assigned, connected pad; otherwise
    /// they keep their last state.
    /// </summary>
    private void updateDispPadType() {
        if (!this._isJoin || this._padIndex == -1) {
            return;
        }
        
        var inputAdapter = SingletonBaseWithGameObject<InputAdapter>.getInstance();
        if (!inputAdapter.isConnected(this._padIndex)) {
            return;
        }
        var style = inputAdapter.getStyle(this._padIndex);
        // Exactly one icon matching the style is shown; a style with no matching icon hides all
        // five.
        this._padStyleIcons.setActiveByStyle(style);
    }

    #endregion

    //=========================================================================
    // members
    //=========================================================================
    [System.Serializable]
    private struct PadStyleIcons {
        /// <summary>
        /// ハンドヘルド向け左右ジョイスティック+MultiVK。
        /// </summary>
        public GameObject fullKey;
        /// <summary>
        /// ハンドヘルド向け左ジョイスティック+カーソルキー_十字ボタン+SELECTボタン。
        /// </summary>
        public GameObject handheld;
        /// <summary>
        /// 左右スティック+カーソルキー_十字ボタン。
        /// </summary>
        public GameObject joyDual;
        /// <summary>
        /// 左側向け左ジョイスティック+MultiVK
        /// </summary>
        public GameObject joyLeft;
        /// <summary>
        /// 左側向け右ジョイスティック+MultiVK
        /// </summary>
        public GameObject joyRight;

        public PadStyleIcons(GameObject fullKey, GameObject handheld, GameObject joyDual, GameObject joyLeft, GameObject joyRight) {
            this.fullKey = fullKey;
            this.handheld = handheld;
            this.joyDual = joyDual;
            this.joyLeft = joyLeft;
            this.joyRight = joyRight;
        }

        public void setActive(bool isActive) {
            this.setActiveInternal(this.fullKey, isActive);
            this.setActiveInternal(this.handheld, isActive);
            this.setActiveInternal(this.joyDual, isActive);
            this.setActiveInternal(this.joyLeft, isActive);
            this.setActiveInternal(this.joyRight, isActive);
        }

        /// <summary>
        /// Each icon is switched on only when its style matches, so the others go off in the same
        /// call.
        /// </summary>
        public void setActiveByStyle(InputAdapter.STYLE style) {
            this.setActiveInternal(this.fullKey, style == InputAdapter.STYLE.FULL_KEY);
            this.setActiveInternal(this.handheld, style == InputAdapter.STYLE.HANDHELD);
            this.setActiveInternal(this.joyDual, style == InputAdapter.STYLE.JOY_DUAL);
            this.setActiveInternal(this.joyLeft, style == InputAdapter.STYLE.JOY_LEFT);
            this.setActiveInternal(this.joyRight, style == InputAdapter.STYLE.JOY_RIGHT);
        }

        /// <summary>
        /// Skips missing objects and ones already in the wanted state, so per-frame calls from
        /// updateDispPadType only change icons whose style changed.
        /// </summary>
        private void setActiveInternal(GameObject go, bool isActive) {
            if (go == null || go.activeSelf == isActive) {
                return;
            }
            go.SetActive(isActive);
        }
    }

    [System.Serializable]
    private struct BackGroundImage {
        /// <summary>
        /// キャラ選択中の背景画像
        /// </summary>
        public GameObject defaultImage;
        /// <summary>
        /// キャラ選択後の背景画像
        /// </summary>
        public GameObject okImage;
        public BackGroundImage(GameObject defaultImage, GameObject okImage) {
            this.defaultImage = defaultImage;
            this.okImage = okImage;
        }

        public void setActive(bool isActive) {
            this.setActiveInternal(this.defaultImage, isActive);
            this.setActiveInternal(this.okImage, isActive);
        }
        /// <summary>
        /// Shows exactly one of the two images, the OK image when submitted.
        /// </summary>
        public void setActiveBySubmit(bool isSubmit) {
            this.setActiveInternal(this.defaultImage, !isSubmit);
            this.setActiveInternal(this.okImage, isSubmit);
        }

        private void setActiveInternal(GameObject go, bool isActive) {
            if (go == null || go.activeSelf == isActive) {
                return;
            }
            go.SetActive(isActive);
        }
    }

    [System.Serializable]
    private struct CharacterBackGroundImage {
        /// <summary>
        /// キャラ選択中の背景変更画像
        /// </summary>
        public GameObject defaultImage;
        /// <summary>
        /// CPU設定の背景変更画像
        /// </summary>
        public GameObject comImage;
        /// <summary>
        /// キャラ選択後の背景変更画像
        /// </summary>
        public GameObject okImage;
        /// <summary>
        /// 白チームの背景変更画像
        /// </summary>
        public GameObject whiteImage;
        /// <summary>
        /// 黒チームの背景変更画像
        /// </summary>
        public GameObject blackImage;
        /// <summary>
        /// 青チームの背景変更画像
        /// </summary>
        public GameObject blueImage;
        /// <summary>
        /// 赤チームの背景変更画像
        /// </summary>
        public GameObject redImage;
        /// <summary>
        /// 黄チームの背景変更画像
        /// </summary>
        public GameObject yellowImage;
        /// <summary>
        /// 緑チームの背景変更画像
        /// </summary>
        public GameObject greenImage;
        /// <summary>
        /// 水チームの背景変更画像
        /// </summary>
        public GameObject lightBlueImage;

        public CharacterBackGroundImage(
            GameObject defaultImage,
            GameObject comImage,
            GameObject okImage,
            GameObject whiteImage,
            GameObject blackImage,
            GameObject blueImage,
            GameObject redImage,
            GameObject yellowImage,
            GameObject greenImage,
            GameObject lightBlueImage
            ) {
            this.defaultImage = defaultImage;
            this.comImage = comImage;
            this.okImage = okImage;
            this.whiteImage = whiteImage;
            this.blackImage = blackImage;
            this.blueImage = blueImage;
            this.redImage = redImage;
            this.yellowImage = yellowImage;
            this.greenImage = greenImage;
            this.lightBlueImage = lightBlueImage;
        }

        public void setActive(bool isActive) {
            this.setActiveInternal(this.defaultImage, isActive);
            this.setActiveInternal(this.comImage, isActive);
            this.setActiveInternal(this.okImage, isActive);
            this.setActiveInternal(this.whiteImage, isActive);
            this.setActiveInternal(this.blackImage, isActive);
            this.setActiveInternal(this.blueImage, isActive);
            this.setActiveInternal(this.redImage, isActive);
            this.setActiveInternal(this.yellowImage, isActive);
            this.setActiveInternal(this.greenImage, isActive);
            this.setActiveInternal(this.lightBlueImage, isActive);
        }

        /// <summary>
        /// Hides everything, then shows the default image for a joined player or the CPU image
        /// otherwise.
        /// </summary>
        public void setActiveByIsJoin( bool isJoin ) {
            this.setActive(false);
            this.setActiveInternal(this.defaultImage, isJoin);
            this.setActiveInternal(this.comImage, !isJoin);
        }

        /// <summary>
        /// INVALID leaves the current images as they are; any other team hides all and shows only
        /// that team's image, or none if the team has no image here.
        /// </summary>
        public void setActiveByTeam( TeamInfoTypedef.TEAM_TYPE type ) {
            if( type == TeamInfoTypedef.TEAM_TYPE.INVALID ) {
                return;
            }
            this.setActive(false);

            this.setActiveInternal(this.whiteImage, type == TeamInfoTypedef.TEAM_TYPE.WHITE );
            this.setActiveInternal(this.blackImage, type == TeamInfoTypedef.TEAM_TYPE.BLACK );
            this.setActiveInternal(this.blueImage, type == TeamInfoTypedef.TEAM_TYPE.BLUE );
            this.setActiveInternal(this.redImage, type == TeamInfoTypedef.TEAM_TYPE.RED );
            this.setActiveInternal(this.yellowImage, type == TeamInfoTypedef.TEAM_TYPE.YELLOW );
            this.setActiveInternal(this.greenImage, type == TeamInfoTypedef.TEAM_TYPE.GREEN );
            this.setActiveInternal(this.lightBlueImage, type == TeamInfoTypedef.TEAM_TYPE.LIGHTBLUE );
        }

        /// <summary>
        /// Passing false changes nothing; the join image is restored by setActiveByIsJoin instead.
        /// </summary>
        public void setActiveBySubmit( bool isSubmit ) {
            if( isSubmit ) {
                this.setActive(false);
                this.setActiveInternal(this.okImage, true);
            }
        }

        private void setActiveInternal(GameObject go, bool isActive) {
            if (go == null || go.activeSelf == isActive) {
                return;
            }
            go.SetActive(isActive);
        }
    }

    [System.Serializable]
    private struct TeamEmblemImage {
        public Image whiteImage;
        public Image blackImage;
        public Image blueImage;
        public Image redImage;
        public Image yellowImage;
        public Image greenImage;
        public Image lightBlueImage;

        public TeamEmblemImage(
            Image whiteImage,
            Image blackImage,
            Image blueImage,
            Image redImage,
            Image yellowImage,
            Image greenImage,
            Image lightBlueImage) {
            this.whiteImage = whiteImage;
            this.blackImage = blackImage;
            this.blueImage = blueImage;
            this.redImage = redImage;
            this.yellowImage = yellowImage;
            this.greenImage = greenImage;
            this.lightBlueImage = lightBlueImage;
        }

        public void setActive(bool isActive) {
            this.setActiveInternal(this.whiteImage, isActive);
            this.setActiveInternal(this.blackImage, isActive);
            this.setActiveInternal(this.blueImage, isActive);
            this.setActiveInternal(this.redImage, isActive);
            this.setActiveInternal(this.yellowImage, isActive);
            this.setActiveInternal(this.greenImage, isActive);
            this.setActiveInternal(this.lightBlueImage, isActive);
        }

        /// <summary>
        /// Unlike CharacterBackGroundImage.setActiveByTeam, everything is hidden first, so INVALID
        /// leaves no emblem shown.
        /// </summary>
        public void setActiveByTeam(TeamInfoTypedef.TEAM_TYPE type) {
            this.setActive(false);
            if (type == TeamInfoTypedef.TEAM_TYPE.INVALID) {
                return;
            }

            this.setActiveInternal(this.whiteImage, type == TeamInfoTypedef.TEAM_TYPE.WHITE);
            this.setActiveInternal(this.blackImage, type == TeamInfoTypedef.TEAM_TYPE.BLACK);
            this.setActiveInternal(this.blueImage, type == TeamInfoTypedef.TEAM_TYPE.BLUE);
            this.setActiveInternal(this.redImage, type == TeamInfoTypedef.TEAM_TYPE.RED);
            this.setActiveInternal(this.yellowImage, type == TeamInfoTypedef.TEAM_TYPE.YELLOW);
            this.setActiveInternal(this.greenImage, type == TeamInfoTypedef.TEAM_TYPE.GREEN);
            this.setActiveInternal(this.lightBlueImage, type == TeamInfoTypedef.TEAM_TYPE.LIGHTBLUE);
        }

        /// <summary>
        /// Resets every emblem to DEFAULT_EMBREM_COLOR, shown or not, skipping missing images.
        /// </summary>
        public void setDefaultEmblemColor() {
            if (this.whiteImage != null) {
                this.whiteImage.color = CharacterSelectObjectViewer.DEFAULT_EMBREM_COLOR;
            }
            if (this.blackImage != null) {
                this.blackImage.color = CharacterSelectObjectViewer.DEFAULT_EMBREM_COLOR;
            }
            if (this.blueImage != null) {
                this.blueImage.color = CharacterSelectObjectViewer.DEFAULT_EMBREM_COLOR;
            }
            if (this.redImage != null) {
                this.redImage.color = CharacterSelectObjectViewer.DEFAULT_EMBREM_COLOR;
            }
            if (this.yellowImage != null) {
                this.yellowImage.color = CharacterSelectObjectViewer.DEFAULT_EMBREM_COLOR;
            }
            if (this.greenImage != null) {
                this.greenImage.color = CharacterSelectObjectViewer.DEFAULT_EMBREM_COLOR;
            }
            if (this.lightBlueImage != null) {
                this.lightBlueImage.color = CharacterSelectObjectViewer.DEFAULT_EMBREM_COLOR;
            }
        }

        /// <summary>
        /// Only images that are enabled and on active objects are recoloured, so hidden team
        /// emblems keep their own colour.
        /// </summary>
        public void setEmblemColor(Color32 color) {
            if (this.whiteImage != null && this.whiteImage.isActiveAndEnabled) {
                this.whiteImage.color = color;
            }
            if (this.blackImage != null && this.blackImage.isActiveAndEnabled) {
                this.blackImage.color = color;
            }
            if (this.blueImage != null && this.blueImage.isActiveAndEnabled) {
                this.blueImage.color = color;
            }
            if (this.redImage != null && this.redImage.isActiveAndEnabled) {
                this.redImage.color = color;
            }
            if (this.yellowImage != null && this.yellowImage.isActiveAndEnabled) {
                this.yellowImage.color = color;
            }
            if (this.greenImage != null && this.greenImage.isActiveAndEnabled) {
                this.greenImage.color = color;
            }
            if (this.lightBlueImage != null && this.lightBlueImage.isActiveAndEnabled) {
                this.lightBlueImage.color = color;
            }
        }

        /// <summary>
        /// Toggles only Image.enabled and skips images already in the wanted state.
        /// </summary>
        private void setActiveInternal(Image image, bool isActive) {
            if (image == null || image.enabled == isActive) {
                return;
            }
            image.enabled = isActive;
        }
    }
}
