/*
 * Drives the shop screen. It builds one product list per tab from the product table, pages each
 * list across a fixed set of icon slots, and moves the cursor between slots and pages. It also
 * runs the purchase dialogs and animates the gem counter. init stores the scene and tables, reads
 * the gem total, builds the lists and calls setupTab, which runs refleshTab, refleshPage and
 * selectProductIcon in that order, each relying on state the previous one set. Purchase steps are
 * handled by onPressProductIcon, onPressBuy, onStartSave, onEndSave and onFinishedPurchase, the
 * last rebuilding the lists and repairing the page and cursor. Update animates the gem text and
 * plays the cursor sound when the page or slot changed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

/// <summary>
/// ショップUI
/// </summary>
public partial class ShopUI : AbstractUIBase {
	#region 定義

	/// <summary>
	/// 商品アイコンデータの構造体
	/// </summary>
	[Serializable]
	public struct ProductIconData {
		public ProductDataTable.ProductData productData;  // 商品アイコンに表示している商品データ
		public ShopProductIcon productIcon;  // 商品アイコン
		/// <summary>
		/// Neighbor slot indices into _productIcons, rebuilt by refleshPage for each active slot.
		/// INVALID_ICON_INDEX means there is no neighbor; a missing left or right makes the cursor
		/// turn the page instead.
		/// </summary>
		public int upIndex;  // 上のアイコンのインデックス
		public int downIndex;  // 下のアイコンのインデックス
		public int leftIndex;  // 左のアイコンのインデックス
		public int rightIndex;  // 右のアイコンのインデックス
	}

	/// <summary>
	/// タブデータの構造体
	/// </summary>
	[Serializable]
	public struct TabData {
		public GameObject tabPanel;  // タブに関連付いているパネル
		public string captionLocaleKey;  // キャプションのローカライズキー
	}

	public struct SE {
		public const string BUY = "SE_sys_cmn_06";  // 購入
	}

	/// <summary>
	/// Slots per page: page p shows products p*8 to p*8+7 of the current tab's list.
	/// </summary>
	private const int PAGE_PRODUCT_COUNT		= 8;  // 1ページあたりの商品表示数

	private const int INVALID_ICON_INDEX		= -1;  // 無効なインデックスを表す値

	/// <summary>
	/// Slots form columns of two: even indices are the upper slot and odd indices the lower one, so
	/// left and right are steps of 2 and up and down are steps of 1.
	/// </summary>
	private const int ICON_ROW_COUNT			= 2;  // 商品アイコンの列数

	/// <summary>
	/// Seconds the gem counter takes to count down from the old total to the new one.
	/// </summary>
	private const float GEM_COUNT_DOWN_TIME		= 1f;  // ジェムのカウントダウンの時間

	#endregion

	#region プロパティ

	/// <summary>
	/// ダイアログを開いているかどうか
	/// </summary>
	public bool	isOpenedDialog {
		get {
			return _isOpenedDialog;
		}
	}

	#endregion

	#region データ

	[SerializeField]
	private Dialog _purchaseDialog;  // 購入ダイアログ
	[SerializeField]
	private LocaleString _purchaseText;  // 購入テキスト
	[SerializeField]
	private Dialog _purchaseFinishedDialog;  // 購入完了ダイアログ

	[SerializeField]
	private GameObject _soldOutView;  // 商品が売り切れた表示

	[SerializeField]
	private GameObject _pageFeedView;  // ページ送りの表示

	[SerializeField]
	private GameObject _pageCounter;  // ページ数のカウンター

	[SerializeField]
	private ProductIconData[] _productIcons = new ProductIconData[PAGE_PRODUCT_COUNT];  // 商品アイコンデータ
	[SerializeField]
	private TabData[] _tabDatas;  // タブデータ

	[SerializeField]
	private Text _curPageText;  // 現在のページを表示するテキスト
	[SerializeField]
	private Text _pageMaxText;  // ページの最大数を表示するテキスト

	[SerializeField]
	private Text _gemsText;  // ジェムテキスト

	[SerializeField]
	private Image _mask;  // マスクイメージ

	[SerializeField]
	private LocaleString _caption;  // キャプションのローカライズテキスト

	private bool _isOpenedDialog = false;  // ダイアログを開いているかどうか

	/// <summary>
	/// The before fields hold last frame's values so Update can detect a change and play the cursor
	/// sound once.
	/// </summary>
	private int _beforeProductIconIndex = INVALID_ICON_INDEX;  // 前回カーソルのあった商品アイコンインデックス
	private int _curProductIconIndex = INVALID_ICON_INDEX;  // 現在カーソルのある商品アイコンインデックス

	private int _beforePageIndex = 0;  // 前回表示していたページインデックス
	private int _curPageIndex = 0;  // 現在表示しているページインデックス

	private int _beforeTabIndex = 0;  // 前回の表示していたタブインデックス
	private int _curTabIndex = 0;  // 現在表示しているタブインデックス

	/// <summary>
	/// Pages in the current tab: the product count divided by PAGE_PRODUCT_COUNT, rounded up; 0
	/// when the tab is empty.
	/// </summary>
	private int _pageMax = 0;  // ページの最大数
	private string _purchaseLocaleKey = string.Empty;  // 購入のローカライズキー

	private ShopScene _scene;  // シーンリスナー

	private TopKnotInfoDataTable _topknotInfoDataTable;  // トップノットインフォテーブル参照
	private ProductDataTable _productDataTable;  // 商品データテーブル参照
	/// <summary>
	/// One array per tab: tab index i holds the displayable products whose productType casts to i,
	/// in product table order.
	/// </summary>
	private ProductDataTable.ProductData[][] _displayedProducts = new ProductDataTable.ProductData[3][];  // 表示する商品データ

	private float _gemCountDownTimer = 0f;  // ジェムカウントダウン用のタイマー

	private uint _viewGems = 0;  // 表示しているジェム
	/// <summary>
	/// Old displayed total minus the new saved total, captured in onStartSave and scaled down to
	/// zero by updateGems.
	/// </summary>
	private uint _gemsDiff = 0;  // ジェムの差分

	private int _gemCountSeId = SoundManager.INVALID_ID;  // ジェムカウント音のサウンドID

	/// <summary>
	/// Indicator found by name in init. refleshTab hides it when the tab is sold out, and it is
	/// left alone when it isn't found.
	/// </summary>
	private GameObject _nextObject;

	#endregion

	#region 公開メソッド

	/// <summary>
	/// 初期化
	/// </summary>
	public void init( ShopScene scene, ProductDataTable productDataTable, TopKnotInfoDataTable topknotInfoDataTable ) {
		this._scene = scene;
		this._topknotInfoDataTable = topknotInfoDataTable;
		this._productDataTable = productDataTable;

		// ジェムテキストの設定
		if( this._gemsText != null ) {
			// _viewGems starts equal to the saved total, so updateGems has nothing to animate
			// until the saved total changes.
			this._viewGems = SaveDataManager.getInstance().systemData.getGems();
			this._gemsText.text	= this._viewGems.ToString();
		}

		// 購入テキストの設定
		if( this._purchaseText != null ) {
			// The purchase text's own key is kept so onPressProductIcon can reapply it with a
			// per-product name substitution.
			this._purchaseLocaleKey = this._purchaseText.textKey;
		}

		this._nextObject = GameObject.Find( "IndicatorNext" );
		// The lists must exist before setupTab, which derives _pageMax from them.
		refleshDisplayedProducts();
		setupTab();
	}

	/// <summary>
	/// タブ次へ
	/// </summary>
	public void	tabNext() {
		// selectTab ignores indices outside _tabDatas, so tabs don't wrap around at either end.
		selectTab( this._curTabIndex + 1 );
	}

	/// <summary>
	/// タブ前へ
	/// </summary>
	public void	tabPrev() {
		selectTab( this._curTabIndex - 1 );
	}

	/// <summary>
	/// 商品アイコン上へ選択
	/// </summary>
	public void	selectUpIcon() {
		if( this._productIcons == null ) {
			return;
		}

		// Nothing happens while no slot is selected, for example when the tab was empty at setup
		// and _curProductIconIndex is still INVALID_ICON_INDEX.
		if( this._productIcons.isValidIndex( this._curProductIconIndex ) == false ) {
			return;
		}

		// An INVALID_ICON_INDEX neighbor is ignored by selectProductIcon, so the cursor stays put.
		selectProductIcon( this._productIcons[this._curProductIconIndex].upIndex );
	}

	/// <summary>
	/// 商品アイコン下へ選択
	/// </summary>
	public void	selectDownIcon() {
		if( this._productIcons == null ) {
			return;
		}

		if( this._productIcons.isValidIndex( this._curProductIconIndex ) == false ) {
			return;
		}

		selectProductIcon( this._productIcons[this._curProductIconIndex].downIndex );
	}

	/// <summary>
	/// 商品アイコン左へ選択
	/// </summary>
	public void	selectLeftIcon() {
		if( this._productIcons == null ) {
			return;
		}

		if( this._productIcons.isValidIndex( this._curProductIconIndex ) == false ) {
			return;
		}

		int selectIndex = this._productIcons[this._curProductIconIndex].leftIndex;  // 選択インデックス
		// A slot with no left neighbor, such as one in the first column, turns to the previous
		// page instead.
		if( selectIndex != ShopUI.INVALID_ICON_INDEX ) {
			selectProductIcon( selectIndex );
		} else {
			pagePrev();
		}
	}

	/// <summary>
	/// 商品アイコン右へ選択
	/// </summary>
	public void	selectRightIcon() {
		if( this._productIcons == null ) {
			return;
		}

		if( this._productIcons.isValidIndex( this._curProductIconIndex ) == false ) {
			return;
		}

		int selectIndex = this._productIcons[this._curProductIconIndex].rightIndex;  // 選択インデックス
		// Likewise, a slot with no right neighbor turns to the next page.
		if( selectIndex != ShopUI.INVALID_ICON_INDEX ) {
			selectProductIcon( selectIndex );
		} else {
			pageNext();
		}
	}

	/// <summary>
	/// 商品アイコンが押された時のイベント
	/// </summary>
	public void onPressProductIcon() {
		if( this._productIcons == null ) {
			return;
		}

		if( this._productIcons.isValidIndex( this._curProductIconIndex ) == false ) {
			return;
		}

		ProductDataTable.ProductData productData = this._productIcons[this._curProductIconIndex].productData;  // 選択商品アイコンの商品データ
		if( productData == null ) {
			return;
		}

		if( this._scene.getOperable() == false ) {
			return;
		}

		SaveDataManager.SystemData systemData = SaveDataManager.getInstance().systemData;  // セーブデータ

		// Without enough gems, only the inactive sound plays and no dialog opens.
		if( systemData.getGems() < productData.price ) {
			playInactiveSE();
			return;
		}

		playSubmitSE();

		openDialog( _purchaseDialog );  // 購入ダイアログを開く

		if( this._scene != null ) {
			// Scene input stays disabled while the purchase runs; onFinishedPurchase turns it back
			// on.
			this._scene.setOperable( false );
		}

		// 購入テキストの設定
		if( this._purchaseText != null ) {
			// Reapplies the stored key with this product's name filled in through the replace
			// proc.
			this._purchaseText.setLocaleString( this._purchaseLocaleKey, new LocaleUtility.ShopProductNameReplaceProc( productData ) );
		}
	}

	/// <summary>
	/// 購入完了時のイベント
	/// </summary>
	public void	onFinishedPurchase() {
		closeDialog( _purchaseFinishedDialog );  // 購入完了ダイアログを閉じる

		this._scene.setOperable( true );

		// Page count before the rebuild, used to detect that the rebuilt list has a different
		// number of pages.
		int prevPageMax = this._pageMax;

		// 表示リストを更新
		refleshDisplayedProducts();
		refleshTab();

		// The page moves only when the count changed and the current page no longer exists. For
		// example, with 9 products on 2 pages and the cursor on page index 1, a rebuild to 8
		// products gives _pageMax 1 and page index 0. With no products left, _pageMax is 0, the
		// index becomes -1 and every slot is hidden. The cursor is then sought from slot 7
		// downward, landing on the last occupied slot.
		if( prevPageMax != this._pageMax && this._pageMax <= this._curPageIndex ) {
			this._curPageIndex = Math.Min( this._pageMax - 1, this._curPageIndex );

			// ページを再描画
			refleshPage();

			// 商品アイコンのカーソルを再設定
			selectProductIconOfSeek( 7 );
		} else {
			// ページを再描画
			refleshPage();

			// 表示されている商品アイコンから選び直す
			if( this._productIcons != null ) {
				// Otherwise, the cursor walks back one slot at a time from its old position until
				// it reaches an active slot, since that slot may now be empty. It can end at -1
				// when no slot is active.
				while( this._productIcons.isValidIndex( this._curProductIconIndex ) == true ) {
					ShopProductIcon productIcon = this._productIcons[this._curProductIconIndex].productIcon;  // 選択商品アイコン

					if( productIcon == null ) {
						--this._curProductIconIndex;
						continue;
					}

					if( productIcon.gameObject.activeSelf == true ) {
						break;
					}

					--this._curProductIconIndex;
				}
			}

			// selectProductIconOfSeek passes the index through MathUtility.repeat over the slot
			// range and searches downward again.
			selectProductIconOfSeek( this._curProductIconIndex );
		}
	}

	/// <summary>
	/// 購入ボタンが押された時
	/// </summary>
	public void onPressBuy() {
		if( this._productIcons == null ) {
			return;
		}

		// 購入リクエスト
		{
			if( this._productIcons.isValidIndex( this._curProductIconIndex ) == false ) {
				return;
			}

			ProductDataTable.ProductData productData = this._productIcons[this._curProductIconIndex].productData;  // 選択商品アイコンの商品データ
			if( productData == null ) {
				return;
			}

			if( _scene == null ) {
				return;
			}
			// The id is kept so updateGems can stop this sound once the displayed total catches up
			// with the saved one.
			this._gemCountSeId = playSe( "SE_sys_cmn_24" );
			_scene.buy( productData );
		}
	}

	/// <summary>
	/// 保存開始時
	/// </summary>
	public void	onStartSave() {
		// For example, 500 shown and 300 saved gives 200, which updateGems shrinks to 0 over
		// GEM_COUNT_DOWN_TIME.
		this._gemsDiff		= this._viewGems - SaveDataManager.getInstance().systemData.getGems();
		this._gemCountDownTimer = GEM_COUNT_DOWN_TIME;

		if( this._mask != null ) {
			// The mask stays up from the start of saving until onEndSave.
			this._mask.gameObject.SetActive( true );
		}

		closeDialog( this._purchaseDialog );  // 購入ダイアログを閉じる
	}

	/// <summary>
	/// 保存終了時
	/// </summary>
	public void	onEndSave() {
		playSe( "SE_sys_cmn_06" );

		if( this._mask != null ) {
			this._mask.gameObject.SetActive( false );
		}

		if( _purchaseFinishedDialog != null ) {
			openDialog( _purchaseFinishedDialog );  // 購入完了ダイアログを開く
		}
	}

	/// <summary>
	/// ダイアログを開く
	/// </summary>
	/// <param name="dialog">開くダイアログ</param>
	public void	openDialog( Dialog dialog ) {
		if( dialog == null ) {
			return;
		}

		dialog.open( 0 );

		// A single flag rather than a count: closing any dialog clears it even if another one is
		// still open.
		this._isOpenedDialog = true;
	}

	/// <summary>
	/// ダイアログを閉じる
	/// </summary>
	/// <param name="dialog">閉じるダイアログ</param>
	public void	closeDialog( Dialog dialog ) {
		if( dialog == null ) {
			return;
		}

		dialog.close();

		this._isOpenedDialog = false;
	}

	#endregion

	#region プライベートメソッド

	/// <summary>
	/// 更新
	/// </summary>
	private void	Update() {
		// ジェム文字更新
		updateGems();

		// タブが変更されていない場合のみ
		if( this._curTabIndex == this._beforeTabIndex ) {
			// 値が変更されていたらSEを鳴らす
			if( this._curPageIndex != this._beforePageIndex
			||  this._curProductIconIndex != this._beforeProductIconIndex )
			{
				// The cursor sound plays only for page or slot changes within the same tab;
				// selectTab plays its own sound for tab changes.
				playMoveCurosorSE();
			}
		}

		// Updated every frame after the check, so each change produces one sound.
		this._beforeTabIndex			= this._curTabIndex;
		this._beforePageIndex			= this._curPageIndex;
		this._beforeProductIconIndex	= this._curProductIconIndex;
	}

	/// <summary>
	/// ジェム更新
	/// </summary>
	private void updateGems() {
		uint gems = SaveDataManager.getInstance().systemData.getGems();  // ジェム数
		// Once the display matches the saved total, the counting sound started in onPressBuy is
		// stopped and its id cleared.
		if( this._viewGems == gems ) {
			if( this._gemCountSeId != SoundManager.INVALID_ID ) {
				this.stopSe( this._gemCountSeId );
				this._gemCountSeId = SoundManager.INVALID_ID;
			}
			return;
		}

		// The timer only runs while the two totals differ.
		this._gemCountDownTimer -= Time.deltaTime;
		if( this._gemCountDownTimer <= 0f ) {
			this._viewGems = gems;
		} else {
			// Linear countdown: with _gemsDiff 200, a saved total of 300 and 0.5 s left of 1 s,
			// the display shows 200 * 0.5 + 300 = 400. At or below 0 s it snaps to the saved
			// total.
			this._viewGems = (uint)( (float)this._gemsDiff * ( this._gemCountDownTimer / GEM_COUNT_DOWN_TIME ) ) + gems;
		}

		if( this._gemsText != null ) {
			this._gemsText.text = this._viewGems.ToString();
		}
	}

	/// <summary>
	/// タブの設定
	/// </summary>
	private void setupTab() {
		// Recomputes _pageMax and the panels for the new tab. The page is then reset to 0 and
		// redrawn; selecting slot 0 does nothing on an empty tab.
		refleshTab();

		this._curPageIndex = 0;

		// ページを再描画
		refleshPage();

		// 商品アイコンのカーソルを再設定
		selectProductIcon( 0 );
	}

	/// <summary>
	/// タブの再描画
	/// </summary>
	private void refleshTab() {
		if( this._tabDatas == null ) {
			return;
		}

		// タブのパネルの表示非表示の切り替え
		{
			for( int i = 0; i < this._tabDatas.Length; i++ ) {
				GameObject tabPanel = this._tabDatas[i].tabPanel;  // タブパネル
				if( tabPanel == null ) {
					continue;
				}

				// Only the current tab's panel is active.
				tabPanel.SetActive( this._curTabIndex == i );
			}

			// キャプションの設定
			if( this._caption != null && this._tabDatas.isValidIndex( this._curTabIndex ) == true ) {
				string captionLocaleKey = this._tabDatas[this._curTabIndex].captionLocaleKey;  // キャプションのローカライズキー
				// An empty caption key leaves the previous caption in place.
				if( string.IsNullOrEmpty( captionLocaleKey ) == false ) {
					this._caption.setLocaleString( captionLocaleKey );
				}
			}
		}

		// ページ数テキストの設定
		if( this._displayedProducts.isValidIndex( this._curTabIndex ) == true ) {
			ProductDataTable.ProductData[] displayProductDatas = this._displayedProducts[this._curTabIndex];  // 表示する商品データリスト

			// Ceiling division: 17 products give 17 / 8 = 2, plus 1 for the remainder, so 3 pages;
			// 16 give exactly 2, and 0 give 0.
			this._pageMax = ( displayProductDatas.Length / ShopUI.PAGE_PRODUCT_COUNT );
			this._pageMax += ( ( displayProductDatas.Length % ShopUI.PAGE_PRODUCT_COUNT ) == 0 ) ? 0 : 1;
			
			if( this._soldOutView != null ) {
				// An empty tab shows the sold-out view and gives it the EventSystem selection,
				// because every slot is hidden.
				bool isSoldOut = displayProductDatas.Length <= 0;  // 売り切れかどうか
				this._soldOutView.SetActive( isSoldOut );

				if( isSoldOut == true ) {
					// 売り切れのボタンを選択状態にする
					EventSystem eventSystem = EventSystem.current;  // イベントシステム
					if( eventSystem != null ) {
						eventSystem.SetSelectedGameObject( this._soldOutView );
					}
				}
				// The next indicator is toggled only when the sold-out view exists.
				if (this._nextObject) {
					this._nextObject.SetActive(!isSoldOut);
				}
			}
		}

		if( this._pageFeedView != null ) {
			this._pageFeedView.SetActive( this._pageMax > 1 );  // ２ページ以上表示するものがあれば今のページとページ数を表示する
		}

		if( this._pageMaxText != null ) {
			this._pageMaxText.text = this._pageMax.ToString();
		}

		if( this._pageCounter != null ) {
			this._pageCounter.SetActive( this._pageMax > 0 );  // ページ数が0以上の場合に表示
		}
	}

	/// <summary>
	/// ページを次に送る
	/// </summary>
	private void	pageNext() {
		if( this._displayedProducts == null ) {
			return;
		}

		if( this._displayedProducts.isValidIndex( this._curTabIndex ) == false ) {
			return;
		}

		// An empty tab has no pages to turn.
		if( this._displayedProducts[this._curTabIndex].Length <= 0 ) {
			return;
		}

		// ページを選択する
		selectPage( this._curPageIndex + 1 );

		// 右列にいた場合、黙認的に左列のトップに配置
		if( isOverColumnIcon( this._curProductIconIndex ) == true ) {
			selectProductIcon( 0 );
		} else {
			selectProductIconOfSeek( 1 );
		}
	}

	/// <summary>
	/// ページを前に送る
	/// </summary>
	private void	pagePrev() {
		if( this._displayedProducts == null ) {
			return;
		}

		if( this._displayedProducts.isValidIndex( this._curTabIndex ) == false ) {
			return;
		}

		// Empty tabs don't turn pages. Otherwise, the slot search on the previous page starts two
		// slots before the current one, one column to the left, after MathUtility.repeat maps the
		// index into the slot range.
		if( this._displayedProducts[this._curTabIndex].Length <= 0 ) {
			return;
		}

		// ページを選択する
		selectPage( this._curPageIndex - 1 );

		// 選択したアイコンがいないなら１個左へ
		selectProductIconOfSeek( this._curProductIconIndex - ShopUI.ICON_ROW_COUNT );
	}

	/// <summary>
	/// ページの再描画
	/// </summary>
	private void	refleshPage() {
		if( this._productIcons == null ) {
			return;
		}

		// 表示商品
		ProductDataTable.ProductData[] displayedProducts = this._displayedProducts[this._curTabIndex];

		// ページのインデックス
		int pageIndex = ShopUI.PAGE_PRODUCT_COUNT * this._curPageIndex;

		// 商品アイコンの表示
		{
			// The first pass only sets visibility: slot i shows product pageIndex + i when that
			// index exists. On page index 1 of a 13-product tab, slots 0 to 4 show products 8 to
			// 12 and slots 5 to 7 are hidden.
			for( int i = 0; i < this._productIcons.Length; i++ ) {
				ShopProductIcon productIcon = this._productIcons[i].productIcon;  // 商品アイコン
				if( productIcon == null ) {
					continue;
				}

				int productIconIndex = pageIndex + i;  // 商品アイコンのインデックス

				productIcon.gameObject.SetActive( displayedProducts.isValidIndex( productIconIndex ) );
			}
		}

		// 商品アイコンの初期化
		{
			for( int i = 0; i < this._productIcons.Length; i++ ) {
				ShopProductIcon productIcon = this._productIcons[i].productIcon;  // 商品アイコン
				if( productIcon == null ) {
					continue;
				}

				// Visible slots always form a prefix of the array, so the first hidden slot ends
				// the pass; null slots are skipped.
				if( productIcon.gameObject.activeSelf == false ) {
					break;
				}

				int productIconIndex = pageIndex + i;  // 商品アイコンのインデックス
				ProductDataTable.ProductData productData = displayedProducts[productIconIndex];  // 商品アイコンの商品データ
				productIcon.init( createProductIconInitInfo( productData ) );

				this._productIcons[i].productData = productData;

				// Links are reset so that a neighbor hidden on this page isn't kept from the
				// previous page.
				this._productIcons[i].downIndex		= ShopUI.INVALID_ICON_INDEX;
				this._productIcons[i].upIndex		= ShopUI.INVALID_ICON_INDEX;
				this._productIcons[i].leftIndex		= ShopUI.INVALID_ICON_INDEX;
				this._productIcons[i].rightIndex	= ShopUI.INVALID_ICON_INDEX;

				{
					// 列の上なら
					if( isOverColumnIcon( i ) == true ) {
						// Upper slot: up and down both go to the lower slot of the same column. If
						// that slot is hidden, they go to the lower slot of an earlier column,
						// found by stepping back 2; for example, with 5 products, slot 4 links to
						// slot 3.
						int neighborProductIconIndex = i + 1;  // 近くの商品アイコンのインデックス

						while( this._productIcons.isValidIndex( neighborProductIconIndex ) == true ) {
							ShopProductIcon neighborProductIcon = this._productIcons[neighborProductIconIndex].productIcon;  // 近くの商品アイコン
							if( neighborProductIcon != null && neighborProductIcon.gameObject.activeSelf == true ) {
								this._productIcons[i].downIndex	= neighborProductIconIndex;
								this._productIcons[i].upIndex	= neighborProductIconIndex;
								break;
							}

							neighborProductIconIndex -= 2;
						}
					}
					// 列の下なら
					else {
						// Lower slot: up and down both go to the upper slot just before it.
						int neighborProductIconIndex = i - 1;  // 近くの商品アイコンのインデックス

						if( this._productIcons.isValidIndex( neighborProductIconIndex ) == true ) {
							ShopProductIcon neighborProductIcon = this._productIcons[neighborProductIconIndex].productIcon;  // 近くの商品アイコン
							if( neighborProductIcon != null && neighborProductIcon.gameObject.activeSelf == true ) {
								this._productIcons[i].downIndex	= neighborProductIconIndex;
								this._productIcons[i].upIndex	= neighborProductIconIndex;
							}
						}
					}

					// 左にいるか
					{
						int neighborProductIconIndex = i - ICON_ROW_COUNT;  // 近くのアイコンのインデックス

						if( this._productIcons.isValidIndex( neighborProductIconIndex ) == true ) {
							ShopProductIcon neighborProductIcon = this._productIcons[neighborProductIconIndex].productIcon;  // 近くの商品アイコン
							if( neighborProductIcon != null && neighborProductIcon.gameObject.activeSelf == true ) {
								this._productIcons[i].leftIndex = neighborProductIconIndex;
							}
						}
					}

					// 右にいるか
					{
						// If the slot two ahead is hidden, a lower slot falls back to the upper
						// slot of the next column: with 7 products, slot 5 links right to slot 6.
						// An upper slot gets no right link, and selectRightIcon then turns the
						// page.
						int neighborProductIconIndex = i + ICON_ROW_COUNT;  // 近くのアイコンのインデックス

						if( this._productIcons.isValidIndex( neighborProductIconIndex ) == true ) {
							ShopProductIcon neighborProductIcon = this._productIcons[neighborProductIconIndex].productIcon;  // 近くの商品アイコン
							if( neighborProductIcon != null && neighborProductIcon.gameObject.activeSelf == true ) {
								this._productIcons[i].rightIndex = neighborProductIconIndex;
							} else if( isOverColumnIcon( i ) == false ) {
								neighborProductIconIndex -= 1;
								if( this._productIcons.isValidIndex( neighborProductIconIndex ) == true ) {
									neighborProductIcon = this._productIcons[neighborProductIconIndex].productIcon;  // 近くの商品アイコン
									if( neighborProductIcon != null && neighborProductIcon.gameObject.activeSelf == true ) {
										this._productIcons[i].rightIndex = neighborProductIconIndex;
									}
								}
							}
						}
					}
				}
			}
		}

		// ページ数テキストの設定
		if( this._curPageText != null ) {
			// The page counter is shown one-based.
			this._curPageText.text = ( this._curPageIndex + 1 ).ToString();
		}
	}

	/// <summary>
	/// 表示する商品データを再設定
	/// </summary>
	private void	refleshDisplayedProducts() {
		// Two passes over the product table: the first counts displayable products per
		// productType, and the second fills arrays sized from those counts, so each list keeps
		// table order without resizing.
		int displayedProductsSize = Enum.GetValues( typeof( ProductTypedef.TYPE ) ).Length;  // 表示する商品データのサイズ
		int[] displayedProductListCounter = new int[displayedProductsSize];  // 表示する商品の数を数えるカウンター

		// 表示する商品の数を数える
		for( int i = 0; i < this._productDataTable.productDataCount; i++ ) {
			ProductDataTable.ProductData productData = this._productDataTable.getProductData( i );  // 商品データテーブルの商品データ

			// 表示対象じゃなければ次の商品データへ
			if( isDisplayableProduct( productData ) == false ) {
				continue;
			}

			// カウントを加算する
			int displayedProductListIndex = (int)productData.productType;  // 表示商品リストのインデックス
			++( displayedProductListCounter[displayedProductListIndex] );
		}

		// 表示商品リストを新しく設定
		for( int i = 0; i < this._displayedProducts.Length; i++ ) {
			// Each counter is zeroed after sizing so it can serve as the write position in the
			// second pass.
			this._displayedProducts[i] = new ProductDataTable.ProductData[displayedProductListCounter[i]];

			// カウンターを初期化する
			displayedProductListCounter[i] = 0;
		}

		// 表示商品リストに商品データを設定
		for( int i = 0; i < this._productDataTable.productDataCount; i++ ) {
			ProductDataTable.ProductData productData = this._productDataTable.getProductData( i );  // 商品データテーブルの商品データ

			// 表示対象じゃなければ次の商品データへ
			if( isDisplayableProduct( productData ) == false ) {
				continue;
			}

			// 商品データを設定
			int displayedProductListIndex = (int)productData.productType;  // 表示商品リストのインデックス
			this._displayedProducts[displayedProductListIndex][displayedProductListCounter[displayedProductListIndex]] = productData;

			// カウンターを加算する
			++( displayedProductListCounter[displayedProductListIndex] );
		}
	}

	/// <summary>
	/// 表示できる商品販売かどうか
	/// </summary>
	private bool	isDisplayableProduct( ProductDataTable.ProductData productData ) {
		if( productData == null ) {
			return false;
		}

		CharacterDataManager characterDataManager	= CharacterDataManager.getInstance();		// キャラクターデータマネージャー
		MapDataManager mapDataManager				= MapDataManager.getInstance();				// マップデータマネージャ

		switch( productData.productType ) {
			// 髪型
			case ProductTypedef.TYPE.ACCESSORY: {
				// The product's reference id is looked up as a built-in content entry.
				TopKnotInfoDataTable.TopKnotInfoData topknotInfoData = characterDataManager.getTopKnotInfo( new CharacterDataManager.TopKnotID() { contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN, topKnotId = productData.productReferenceId } );  // トップノットインフォ

				// 既に使用可能な髪型だった場合、表示不要
				if( characterDataManager.isUsableTopKnot( topknotInfoData ) == true ) {
					return false;
				}

				// 購入条件を持っている、かつ購入条件を満たしていなかった場合、表示不要
				if( productData.isExistPurchaseCondition == true && characterDataManager.isBuyableTopKnot( topknotInfoData ) == false ) {
					return false;
				}

				return true;
			}

			// キャラクター
			case ProductTypedef.TYPE.CHARACTER: {
				CharacterInfoDataTable.CharacterInfoData characterInfoData = characterDataManager.getCharacterInfo( new CharacterDataManager.CharacterID() { contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN, characterId = (byte)productData.productReferenceId } );  // キャラクターインフォ

				// 既に使用可能なキャラクターだった場合、表示不要
				if( characterDataManager.isUsableCharacter( characterInfoData ) == true ) {
					return false;
				}

				// 購入条件を持っている、かつ購入条件を満たしていなかった場合、表示不要
				if( productData.isExistPurchaseCondition == true && characterDataManager.isBuyableCharacter( characterInfoData ) == false ) {
					return false;
				}

				return true;
			}

			// ステージ
			case ProductTypedef.TYPE.STAGE: {
				MultiMapInfoDataTable.MultiMapInfoData multiMapInfoData = mapDataManager.getMultiMapInfo( new MapDataManager.MultiMapID() { mapContentType = MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN, mapId = (byte)productData.productReferenceId } );  // マルチマップインフォ

				// 既に使用可能なクエストだった場合、表示不要
				if( mapDataManager.isUsableMultiMap( multiMapInfoData ) == true ) {
					return false;
				}

				return true;
			}
		}

		// Any product type without a case above is never displayed.
		return false;
	}

	/// <summary>
	/// 商品アイコンの初期化情報を生成
	/// </summary>
	private ShopProductIcon.InitInfo createProductIconInitInfo( ProductDataTable.ProductData productData ) {
		if( productData == null ) {
			// A null product, or an unlisted type below, yields a default InitInfo: grade 0, price
			// 0, no name key or thumbnail, and not purchasable.
			return new ShopProductIcon.InitInfo();
		}

		Sprite thumbnailSprite = null;  // サムネイルのスプライト
		if( this._scene != null ) {
			thumbnailSprite = this._scene.getShopSprite( productData.thumbnailFileName );
		}

		uint price				= productData.price;												// 価格
		// Compared with the current saved total, so icons rebuilt after a purchase reflect the
		// lower gem count.
		bool isEnablePurchase	= SaveDataManager.getInstance().systemData.getGems() >= productData.price;	// 購入可能かどうか

		switch( productData.productType ) {
			case ProductTypedef.TYPE.ACCESSORY: {
				// Only accessories carry a grade, taken from the topknot table's gradeId.
				// Characters and stages use INVALID_GRADE, so ShopProductIcon hides the gauge.
				TopKnotInfoDataTable.TopKnotInfoData topknotInfoData = this._topknotInfoDataTable.findByTopKnotId( productData.productReferenceId );  // 髪型インフォデータ

				return new ShopProductIcon.InitInfo() {
					grade = topknotInfoData.gradeId,
					nameLocaleKey = productData.nameLocaleKey,
					price = price,
					isEnablePurchase = isEnablePurchase,
					thumbnailSprite = thumbnailSprite,
				};
			}

			case ProductTypedef.TYPE.CHARACTER:
			case ProductTypedef.TYPE.STAGE: {
				return new ShopProductIcon.InitInfo() {
					grade = ShopProductIcon.INVALID_GRADE,
					nameLocaleKey = productData.nameLocaleKey,
					price = price,
					isEnablePurchase = isEnablePurchase,
					thumbnailSprite = thumbnailSprite,
				};
			}
		}

		return new ShopProductIcon.InitInfo();
	}

	/// <summary>
	/// 選択中の商品アイコンの再描画
	/// </summary>
	private void	refleshSelectingIcon() {
		if( this._productIcons == null ) {
			return;
		}

		if( this._productIcons.isValidIndex( this._curProductIconIndex ) == false ) {
			return;
		}

		ShopProductIcon productIcon = this._productIcons[this._curProductIconIndex].productIcon;  // 商品アイコン
		if( productIcon == null ) {
			return;
		}

		EventSystem eventSystem = EventSystem.current;  // イベントシステム
		if( eventSystem == null ) {
			return;
		}

		// Focus follows the cursor by giving the slot's GameObject the EventSystem selection.
		eventSystem.SetSelectedGameObject( productIcon.gameObject );
	}

	/// <summary>
	/// 商品アイコンのインデックスが右列のインデックスかどうか
	/// </summary>
	private bool isOverColumnIcon( int productIconIndex ) {
		// Even indices are the upper slot of a column.
		return MathUtility.isEven( productIconIndex );
	}

	/// <summary>
	/// 商品アイコン上の商品を探して選択する
	/// </summary>
	private void	selectProductIconOfSeek( int selectIconIndex ) {
		EventSystem eventSystem = EventSystem.current;  // イベントシステム
		if( eventSystem == null ) {
			return;
		}

		selectIconIndex = MathUtility.repeat( selectIconIndex, 0, ShopUI.PAGE_PRODUCT_COUNT );

		int step = ShopUI.ICON_ROW_COUNT;  // 検索が飛ばす量

		// Upper slots search back by whole columns (step 2) so the cursor stays in the upper row;
		// lower slots search back one slot at a time. For example, starting at 6 with 3 products
		// visible, the search tries 6 and 4 and picks 2.
		if( isOverColumnIcon( selectIconIndex ) == false ) {
			step = 1;
		}

		if( this._productIcons != null ) {
			while( true ) {
				// The search stops without selecting anything once the index drops below 0.
				if( this._productIcons.isValidIndex( selectIconIndex ) == false ) {
					break;
				}

				ShopProductIcon productIcon = this._productIcons[selectIconIndex].productIcon;  // 商品アイコン
				if( productIcon != null && productIcon.gameObject.activeSelf == true ) {
					selectProductIcon( selectIconIndex );
					break;
				}

				selectIconIndex -= step;
			}
		}
	}

	/// <summary>
	/// 商品アイコンを選択
	/// </summary>
	private void	selectProductIcon( int selectIconIndex ) {
		if( this._displayedProducts == null ) {
			return;
		}

		if( this._displayedProducts.isValidIndex( this._curTabIndex ) == false ) {
			return;
		}

		// On an empty tab the stored index is kept. INVALID_ICON_INDEX is also ignored, so a
		// missing neighbor leaves the cursor where it is.
		if( this._displayedProducts[this._curTabIndex].Length <= 0 ) {
			return;
		}

		if( selectIconIndex != ShopUI.INVALID_ICON_INDEX ) {
			this._curProductIconIndex = selectIconIndex;

			// 商品アイコンの再描画
			refleshSelectingIcon();
		}
	}

	/// <summary>
	/// ページを選択
	/// </summary>
	private void	selectPage( int selectPageIndex ) {
		// _pageMax is the upper bound passed to MathUtility.repeat. The page is then redrawn, and
		// callers choose the slot afterwards.
		this._curPageIndex = MathUtility.repeat( selectPageIndex, 0, this._pageMax );

		// ページを再描画
		refleshPage();
	}

	/// <summary>
	/// タブを選択する
	/// </summary>
	private void	selectTab( int tabIndex ) {
		if( this._tabDatas == null ) {
			return;
		}

		if( this._tabDatas.Length <= 0 ) {
			return;
		}

		// Out-of-range indices are rejected, so tabNext on the last tab and tabPrev on the first
		// do nothing.
		if( this._tabDatas.isValidIndex( tabIndex ) == false ) {
			return;
		}

		this._curTabIndex = tabIndex;

		// タブの再描画
		setupTab();

		// Update skips its cursor sound on the frame it sees the tab index change, so only this
		// sound plays.
		UIUtility.playUISE( "SE_sys_cmn_13" );
	}

	#endregion

	#region AbstractUIBase

	protected int playSe( string label ) {
		// Returns the SoundManager id, which onPressBuy keeps for stopSe.
		return SoundManager.getInstance().play( label, -1f );
	}

	protected void stopSe( int seId ) {
		SoundManager.getInstance().stop( seId, -1f );
	}

	#endregion
}
