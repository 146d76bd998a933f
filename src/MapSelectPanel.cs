/*
 * Stage selection panel that replaces the base panel's state machine with load, close, open, main
 * and wait states. The load state loads the map thumbnail pack that getSprite serves and OnDestroy
 * releases. show resets the map list and refills it from the scene's current multi-map ID and
 * maximum player count, then sets the tab background and scroll arrows. In main state, cancel
 * calls onCancel and the L and R tab inputs switch between the NORMAL and SPECIAL lists.
 * setStageInfo writes the chosen map back into the GameSceneManager parameters.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/*
* ステージ選択パネルのUI.
*/
public partial class MapSelectPanel : PanelButtonSelector, ISpriteController {

	/** FSM の状態. */
	private struct STATE {
		/// <summary>
		/// CLOSE, OPEN and MAIN use the same strings as the base class's STATE_BASE, so the base
		/// show and close reach the states defined here.
		/// </summary>
		public const string LOAD = "load";
		public const string CLOSE = "close";
		public const string OPEN = "open";
		public const string MAIN = "main";
		public const string WAIT = "wait";
	}

	// フィールド定義 -->
	/** ステージリストコントローラー */
	[SerializeField]
	private MapListController	_maplistController = null;

	/** 組み込みリストの背景 */
	[SerializeField]
	private GameObject			_builtInListBGImage = null;

	/** DLCリストの背景 */
	[SerializeField]
	private GameObject			_dlcListBGImage	= null;
	
	/** 矢印(左) */
	[SerializeField]
	private GameObject			_leftArrow = null;

	/** 矢印(右) */
	[SerializeField]
	private GameObject			_rightArrow = null;

	/** マップサムネイルのリソースハンドル. */
	private IHandle	_mapThumbnailResHdl = null;

	/// <summary>
	/// Set by LocalNetReadyUI.commonInit and called from execMain on cancel input; it may be null.
	/// </summary>
	private OnCancel		_onCancel	= null;
	public delegate void OnCancel();
	// <-- フィールド定義


	// プロパティ定義 -->
	public OnCancel onCancel {
		get {
			return _onCancel;
		}
		set {
			_onCancel = value;
		}
	}
	// <-- プロパティ定義


	// メソッド定義 -->
	public override void show(PanelButtonSelector prevPanel) {
		base.show(prevPanel);

		// リストの初期化
		if(_maplistController != null)
		{
			var battleScene = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			var mapManager = SingletonBase<MapDataManager>.getInstance();
			// The map currently stored in the scene parameters is looked up; its displayType
			// chooses the tab shown first.
			var mapInfo = mapManager.getMultiMapInfo(battleScene.param.mapParam.multiMapId);
			//リストをリセットする
			_maplistController.resetDisplay();
			//リストに現在の設定を設定する
			_maplistController.setPlayerMax(SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.maxPlayer);
			//リストの初期化
			_maplistController.init(this, mapInfo);
			//リストのマップ一覧切り替えボタンの初期化
			dispMapTypeTab(mapInfo.displayType);
		}

		setCaption(0);
		setArrowActive();
	}

	public override void close() {
		base.close();
		// Set even when base.close returned early because the panel was not open, so the panel
		// always ends in the close state.
		fsm.setState("close");
	}

	/**
	* サムネイル用のスプライトを取得する.
	*/
	public Sprite getSprite(
		string	assetName
	) {
		var resManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// Uses the handle loaded in the load state; until that load has started the handle is
		// null.
		return resManager.getAsset<Sprite>(_mapThumbnailResHdl, assetName);
	}

	/**
	** ステージの情報をシーンに設定する.
	*/
	public void setStageInfo() {
		if(_maplistController == null)
		{
			return;
		}
		MultiMapInfoDataTable.MultiMapInfoData mapInfo = null;
		// When the list reports no selected map the scene parameters are left as they are.
		if (!_maplistController.getBattleMapInfo(out mapInfo))
		{
			return;
		}

		var		battleScene = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		battleScene.param.mapParam.set(mapInfo);
		// The maximum player count is overwritten with the chosen map's value, and the same map
		// parameters are copied for the network scene transition.
		battleScene.param.multiplayParam.maxPlayer = mapInfo.maxPlayer;

		// シーン遷移用のステージ設定も含めて、ここで設定.
		battleScene.param.networkMapParam = battleScene.param.mapParam;

	}

	/**
	** 待機状態にする
	*/
	public void setWaitState()
	{
		// Wait can only be entered from main, so load and open are never interrupted by it.
		if (!fsm.isState(STATE.MAIN))
		{
			return;
		}

		fsm.setState(STATE.WAIT);
	}

	/**
	** 起動処理.
	*/
	protected override void Awake() {
		// base.Awake is not called; this table replaces the base one. Open reuses the base
		// handlers that disable input and wait for the Animator, main polls input, and close and
		// wait do nothing per frame.
		fsm.init(new IFsmState[]{
			new FsmState(STATE.LOAD,	entryLoad,	execLoad,	null),
			new FsmState(STATE.CLOSE,	null,		null,		null),
			new FsmState(STATE.OPEN,	entryOpen,	execOpen,	exitOpen),
			new FsmState(STATE.MAIN,	null,		execMain,	null),
			new FsmState(STATE.WAIT,	null,		null,		null),
		});
	}

	/**
	** 終了処理.
	*/
	private void OnDestroy() {
		var resManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if (resManager != null && _mapThumbnailResHdl != null) {
			resManager.unload(_mapThumbnailResHdl);
			_mapThumbnailResHdl = null;
		}
	}

	/**
	** ロード状態に入る.
	*/
	private void entryLoad(FsmSystem fsm) {
		var resManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// The handle is kept for the panel's lifetime and released only in OnDestroy.
		_mapThumbnailResHdl = resManager.load("map/map_thumbnail_pack_01");
	}

	/**
	** ロード中.
	*/
	private FsmSystem.ACTION execLoad(FsmSystem fsm) {
		var resManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// Polled every frame until loading finishes; then the FSM advances to its next state.
		if (!resManager.isLoaded(_mapThumbnailResHdl)) {
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.END;
	}

	/**
	** メイン状態.
	*/
	private FsmSystem.ACTION execMain(FsmSystem fsm) {

		if(_maplistController == null)
		{
			return FsmSystem.ACTION.END;
		}

		// The list type is read once per frame, before any input is handled.
		MultiMapInfoTypedef.DISPLAY_TYPE		mapType = _maplistController.mapType;

		// Cancel takes priority over the tab inputs, and only one of them is handled per frame.
		if (UIUtility.isInputCancel()) {
			if (_onCancel != null) {
				_onCancel();
			}
			UIUtility.playUISE("SE_sys_cmn_01");
		} else if ( UIUtility.isInputTabL()) {
			// L works only from SPECIAL to NORMAL and R only from NORMAL to SPECIAL; pressing
			// toward the list already shown does nothing and plays no sound.
			if(mapType == MultiMapInfoTypedef.DISPLAY_TYPE.SPECIAL)
			{
				//DLC→デフォルト
				setMapData(MultiMapInfoTypedef.DISPLAY_TYPE.NORMAL);
				UIUtility.playUISE("SE_sys_cmn_13");
			}
		}
		else if (UIUtility.isInputTabR())
		{
			if(mapType == MultiMapInfoTypedef.DISPLAY_TYPE.NORMAL)
			{
				//デフォルト→DLC
				setMapData(MultiMapInfoTypedef.DISPLAY_TYPE.SPECIAL);
				UIUtility.playUISE("SE_sys_cmn_13");
			}
		}

		return FsmSystem.ACTION.END;
	}

	/**
	** 表示するマップを設定する.
	*/
	private void setMapData(MultiMapInfoTypedef.DISPLAY_TYPE mapType)
	{
		if (_maplistController == null)
		{
			return;
		}
		
		//リストにマップを設定する
		_maplistController.setMapData(mapType);

		//リストのマップ一覧切り替えボタンの初期化
		dispMapTypeTab(mapType);

		//矢印画像の表示を変更
		setArrowActive();
	}


	/**
	** マップリスト切り替えタブの表示
	*/
	private void dispMapTypeTab(MultiMapInfoTypedef.DISPLAY_TYPE mapType)
	{
		if (_builtInListBGImage == null || _dlcListBGImage == null)
		{
			return;
		}


		// Any other display type leaves both backgrounds as they were.
		switch (mapType)
		{
			case MultiMapInfoTypedef.DISPLAY_TYPE.NORMAL:
				_builtInListBGImage.SetActive(true);
				_dlcListBGImage.SetActive(false);
				break;
			case MultiMapInfoTypedef.DISPLAY_TYPE.SPECIAL:
				_builtInListBGImage.SetActive(false);
				_dlcListBGImage.SetActive(true);
				break;
			default:
				break;
		}
	}

	/**
	** 矢印のアクティブ状態を変更
	*/
	private void setArrowActive()
	{
		if(_maplistController == null)
		{
			return;
		}

		//ボタン一覧の枠数と取得した数の比較に使う数値
		//12個より大きい場合は矢印を表示する
		int		viewAbleNum = 12;

		//矢印の表示条件
		bool	showArrow = (_maplistController.getUsableMapCount() > viewAbleNum);

		//矢印
		if (_leftArrow != null)
		{
			_leftArrow.SetActive(showArrow);
		}
		if (_rightArrow != null)
		{
			_rightArrow.SetActive(showArrow);
		}
	}
	// <-- メソッド定義

}
