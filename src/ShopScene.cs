/*
 * Runs the shop: it loads the common data and shop packs, lets the player browse and buy, and
 * saves after each purchase. mainStart registers four states (init, load, operating, save), and
 * mainUpdate drives them each frame. Init goes straight to load. Load waits for both packs, sets
 * up ShopUI and opens the screen. Operating handles tab and cursor input until the scene is left
 * or an invitation arrives. buy spends gems, unlocks the product and switches to save, which waits
 * for the system save before returning to operating.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShopScene : SceneBase {

	//------ private ------

	// リソースハンドル

	private IHandle _cmnDataPackHdl = null;
	/// <summary>
	/// Loaded in entryLoad and used by getShopSprite, so sprites can only be fetched after loading
	/// has started.
	/// </summary>
	private IHandle _shopResHdl = null;

	// 外部操作制御

	private bool _isOperable = false;

	// 入力とカーソルの移動間隔を減衰させるのに使うタイマー

	private float _inputTimer = 0f;

	// UIコントロール

	[SerializeField]
	private ShopUI _ui = null;

	[SerializeField]
	private CustomInputModule _inputModule = null;

	// ステートマシン

	private FsmSystem _fsm = new FsmSystem();

	// 遷移テーブルに登録するステート

	private struct STATE {
		public const string INIT = "init";
		public const string LOAD = "load";
		public const string OPERATING = "operating";
		public const string SAVE = "save";
	}

	// ショップ用スプライトを取得

	public Sprite getShopSprite(string fileName) {
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		return resourceManager.getAsset<Sprite>(_shopResHdl, fileName);
	}


	// UIシーンの終了

	public void exitScene() {
		movePreviousScene();

		setOperable(false);
	}

	// 操作可否を設定

	public void setOperable(bool isOperable) {
		_isOperable = isOperable;
	}

	// 操作可否を取得

	public bool getOperable() {
		return _isOperable;
	}


	// 商品を購入

	public void buy(ProductDataTable.ProductData productData) {
		// Purchases that cost more gems than the player holds are ignored and leave everything
		// unchanged; for example, a price of 120 with 100 gems does nothing.
		if(productData == null) { return; }

		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

		// 宝石が足りないとき無視

		uint itemPrice = productData.price;
		uint saveItemGems = saveDataManager.systemData.getGems();
		if(itemPrice > saveItemGems) { return; }

		// 宝石を消費

		saveDataManager.systemData.subGems(itemPrice);

		CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();
		MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();

		// 購入商品の種別で分岐

		switch(productData.productType) {
		case ProductTypedef.TYPE.ACCESSORY:
			TopKnotInfoDataTable.TopKnotInfoData topKnotInfoData = characterDataManager.getTopKnotInfo(
				new CharacterDataManager.TopKnotID { contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN, topKnotId = productData.productReferenceId }
			);
			characterDataManager.toUsableTopKnot(topKnotInfoData);
			break;

		case ProductTypedef.TYPE.CHARACTER:
			CharacterInfoDataTable.CharacterInfoData characterInfoData = characterDataManager.getCharacterInfo(
				new CharacterDataManager.CharacterID { contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN, characterId = (byte)productData.productReferenceId }
			);
			characterDataManager.toUsableCharacter(characterInfoData);
			break;

		case ProductTypedef.TYPE.STAGE:
			MultiMapInfoDataTable.MultiMapInfoData multiMapInfoData = mapDataManager.getMultiMapInfo(
				new MapDataManager.MultiMapID { mapContentType = MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN, mapId = (byte)productData.productReferenceId }
			);
			mapDataManager.toUsableMultiMap(multiMapInfoData);
			break;
		}


		// ステートを保存に切り替え

		_fsm.setState(STATE.SAVE);
	}


	//------ MonoBehaviour ------

	// シーン開始

	protected override void mainStart() {
		base.mainStart();

		// The shop returns to whichever scene opened it.
		_previousScene = SingletonBaseWithGameObject<GameSceneManager>.getInstance().prevSceneName;

		// ステートマシンの遷移情報を生成

		_fsm.init(new IFsmState[] {
			new FsmState(STATE.INIT, entryInit, null, null),
			new FsmState(STATE.LOAD, entryLoad, execLoad, null),
			new FsmState(STATE.OPERATING, null, execOperating, null),
			new FsmState(STATE.SAVE, entrySave, execSave, exitSave)
		});
	}

	// 毎フレーム

	protected override void mainUpdate() {
		base.mainUpdate();

		_fsm.execute();
	}

	// シーン終了

	protected override void mainDestroy() {
		base.mainDestroy();

		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resourceManager == null) { return; }

		// 読み込んだリソースを破棄

		if(_shopResHdl != null) {
			resourceManager.unload(_shopResHdl);
			_shopResHdl = null;
		}

		if(_cmnDataPackHdl != null) {
			resourceManager.unload(_cmnDataPackHdl);
			_cmnDataPackHdl = null;
		}
	}

	/// <summary>
	/// GPMainMenu is entered with a slide transition; every other scene uses a fade.
	/// </summary>
	protected override void sendMoveSceneMessage(string sceneName) {
		switch(sceneName) {
		case "GPMainMenu":
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene(sceneName, SceneTransition.TransitionType.SLIDE);
			break;
		default:
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene(sceneName, SceneTransition.TransitionType.FADE);
			break;
		}
	}

	//------ private ------

	// 初期化ステート

	void entryInit(FsmSystem fsm) {
		fsm.setState(STATE.LOAD);
	}

	// リソース読込みステート

	void entryLoad(FsmSystem fsm) {
		//リソースマネージャ
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// リソースを読み込む

		_cmnDataPackHdl = resourceManager.load("common_data_pack");
		_shopResHdl = resourceManager.load("shop_pack");
	}

	/// <summary>
	/// Returns END each frame until both packs report loaded. Then it passes the products and
	/// built-in top-knots to the UI, enables operation, opens the screen and moves to operating.
	/// </summary>
	FsmSystem.ACTION execLoad(FsmSystem fsm) {
		//リソースマネージャ
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// 読み込み待ち
		if(!resourceManager.isLoaded(_cmnDataPackHdl) || !resourceManager.isLoaded(_shopResHdl)) { return FsmSystem.ACTION.END; }

		// UIコンポーネントに初期情報を渡す

		if(_ui != null) {
			ProductDataTable productDataTable = resourceManager.getAsset<ProductDataTable>(_cmnDataPackHdl, "ProductDataTable_pf04");
			TopKnotInfoDataTable topKnotInfoDataTable = SingletonBase<CharacterDataManager>.getInstance().getTopKnotInfos(TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN);
			_ui.init(this, productDataTable, topKnotInfoDataTable);
		}


		// 操作可能にする

		setOperable(true);

		// フェードインを開始

		SingletonBaseWithGameObject<GameSceneManager>.getInstance().open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);

		// ステートを操作可能に切り替え

		fsm.setState(STATE.OPERATING);

		return FsmSystem.ACTION.END;
	}

	// 操作可能ステート

	FsmSystem.ACTION execOperating(FsmSystem fsm) {
		// 操作できない状態のとき無視

		if(!_isOperable) { return FsmSystem.ACTION.END; }

		if(_ui == null) { return FsmSystem.ACTION.END; }

		// A pending invitation sends the shop back to MainMenu, or to GPMainMenu for a GP
		// invitation, instead of soft-resetting.
		if(isInvited)
		{
			_previousScene = "MainMenu";
			if(isInvitedToGP)
			{
				_previousScene = "GPMainMenu";
			}
			exitScene();
			return FsmSystem.ACTION.END;
		}

		// コントローラタブボタンにセットした値で分岐

		if(UIUtility.isInputTabL(0)) { _ui.tabPrev(); }
		if(UIUtility.isInputTabR(0)) { _ui.tabNext(); }

		// 連続移動の間隔処理

		MoveDirection movDir = UIUtility.getInputDirection(0);
		// A held direction repeats on a timer. The first press moves at once because the timer is
		// 0, and the timer is then reset to inputInterval. With an interval of 0.2 at 60 fps, the
		// next move comes after about a dozen frames. Releasing the direction clears the timer.
		if(movDir != MoveDirection.None) {
			// タイマーを時間経過で減らす

			_inputTimer -= Time.deltaTime;

			if(_inputTimer < 0f) {
				// 入力方向に設定した値を捌く

				switch(movDir) {
				case MoveDirection.Up: _ui.selectUpIcon(); break;
				case MoveDirection.Down: _ui.selectDownIcon(); break;
				case MoveDirection.Left: _ui.selectLeftIcon(); break;
				case MoveDirection.Right: _ui.selectRightIcon(); break;
				}

				// タイマーの値を再セット

				if(_inputModule != null) { _inputTimer = _inputModule.inputInterval; }
			}
		} else {
			// 入力されていないときはカーソルを即移動
			_inputTimer = 0f;
		}

		return FsmSystem.ACTION.END;
	}

	// 保存ステート

	void entrySave(FsmSystem fsm) {
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

		// セーブを開始
		saveDataManager.startSystemSave();

		if(_ui != null) {
			_ui.onStartSave();
		}
	}

	/// <summary>
	/// Stays in save while SaveDataManager reports it is working, then returns to operating;
	/// leaving the state calls exitSave.
	/// </summary>
	FsmSystem.ACTION execSave(FsmSystem fsm) {
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

		// セーブ完了待ち

		if(saveDataManager.isWorking) { return FsmSystem.ACTION.END; }

		// ステートを操作可能に切り替え

		_fsm.setState(STATE.OPERATING);

		return FsmSystem.ACTION.END;
	}

	void exitSave(FsmSystem fsm) {
		if(_ui != null) {
			_ui.onEndSave();
		}
	}

	protected override void onInvitation() {
		// no override. in shop scene we don't do a soft reset when accepting an
		// invitation since it will just return to the main menu.
	}
}
