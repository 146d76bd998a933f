/*
 * Fills one shop product tile from an InitInfo value: the price text and its color, the localized
 * name, the thumbnail, an overlay shown when the product can't be bought, a row of grade pips and
 * a rarity background. init is the only public entry point. It decides whether the grade gauge is
 * visible and then passes the grade to setGrade. setGrade recolors every pip relative to that
 * grade and picks the background by comparing the grade with the silver and gold grades.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ショップの商品アイコン
/// </summary>
public class ShopProductIcon : MonoBehaviour {
	#region 定義

	/// <summary>
	/// グレード情報の構造体
	/// </summary>
	[System.Serializable]
	private struct GradeIcon {
		/// <summary>
		/// One pip of the grade gauge. If any of these five references is null, setGrade skips the
		/// pip entirely and leaves its images unchanged.
		/// </summary>
		public Image bgImage;  // グレードの背景イメージ
		public Image numberImage;  // グレードの数イメージ
		public Sprite enableNumberSprite;  // 有効状態の数スプライト
		public Sprite selectingNumberSprite;  // 選択中の数スプライト
		public Sprite disableNumberSprite;  // 無効状態の数スプライト

		// コンストラクタ
		public GradeIcon( Image bgImage, Image numberImage, Sprite enableNumberSprite, Sprite selectingNumberSprite, Sprite disableNumberSprite ) {
			this.bgImage					= bgImage;
			this.numberImage				= numberImage;
			this.selectingNumberSprite		= selectingNumberSprite;
			this.enableNumberSprite			= enableNumberSprite;
			this.disableNumberSprite		= disableNumberSprite;
		}
	}

	/// <summary>
	/// 初期化情報の構造体
	/// </summary>
	public struct InitInfo {
		/// <summary>
		/// Compared against the pip positions in setGrade. INVALID_GRADE hides the gauge instead.
		/// </summary>
		public int grade;  // グレード
		public uint price;  // 価格
		public string nameLocaleKey;  // 名前のローカライズキー
		public bool isEnablePurchase;  // 購入可能か
		public Sprite thumbnailSprite;  // サムネイルのスプライト
	}

	/// <summary>
	/// Only exact matches of these two grades switch the rarity background. Every other grade,
	/// including the 0 that init substitutes for INVALID_GRADE, gets the copper background.
	/// </summary>
	private const int SILVER_RARITY_GRADE	= 7;  // 銀のレアリティのグレード
	private const int GOLD_RARITY_GRADE		= 8;  // 金のレアリティのグレード

	public const int INVALID_GRADE = -1;  // 無効なグレードの値

	#endregion

	#region データ

	[SerializeField]
	private Sprite _copperRarityBg;  // 銅のレアリティの背景スプライト
	[SerializeField]
	private Sprite _silverRarityBg;  // 銀のレアリティの背景スプライト
	[SerializeField]
	private Sprite _goldRarityBg;  // 金のレアリティの背景スプライト

	[SerializeField]
	private Image _rarityBgImage;  // レアリティの背景イメージ
	[SerializeField]
	private Image _thumbnailImage;  // サムネイルのイメージ

	[SerializeField]
	private Image _shortImage;  // 販売期間終了時に表示するイメージ

	[SerializeField]
	private Sprite _categoryGradeDisableBg;  // カテゴリーグレードの無効背景スプライト
	[SerializeField]
	private Sprite _categoryGradeSelectingBg;  // カテゴリーグレードの選択中背景スプライト
	[SerializeField]
	private Sprite _categoryGradeEnableBg;  // カテゴリーグレードの有効時の背景スプライト

	[SerializeField]
	private GameObject _categoryGradeGage;  // カテゴリーグレードゲージ
	[SerializeField]
	private GradeIcon[] _categoryGradeIcons;  // グレードアイコン

	[SerializeField]
	private Text _priceText;  // 価格テキスト
	[SerializeField]
	private LocaleString _nameText;  // 名前テキスト

	[SerializeField]
	private Color _enablePriceColor = Color.white;  // 価格テキストの有効状態の色
	[SerializeField]
	private Color _disablePriceColor = Color.gray;  // 価格テキストの無効状態の色

	#endregion

	#region 公開メソッド

	/// <summary>
	/// 初期化
	/// </summary>
	public void	init( InitInfo info ) {
		bool isValidGrade = info.grade != ShopProductIcon.INVALID_GRADE;

		if( _categoryGradeGage != null ) {
			_categoryGradeGage.SetActive( isValidGrade );
		}

		// An invalid grade still goes through setGrade, as 0. Every pip then stands for a higher
		// grade and takes its enable sprites, and the background becomes copper, so nothing from a
		// previously shown product stays on the tile.
		if( isValidGrade == true ) {
			setGrade( info.grade );
		} else {
			setGrade( 0 );
		}

		if( _priceText != null ) {
			_priceText.text	= info.price.ToString();
			// Purchasability changes only the price color and the overlay below; the tile itself
			// stays active.
			_priceText.color = info.isEnablePurchase == true ? _enablePriceColor : _disablePriceColor;
		}

		if( _shortImage != null ) {
			// The overlay is shown exactly when the product can't be bought.
			_shortImage.gameObject.SetActive( !info.isEnablePurchase );
		}

		if( _nameText != null ) {
			_nameText.setLocaleString( info.nameLocaleKey );
		}

		if( _thumbnailImage != null ) {
			_thumbnailImage.sprite = info.thumbnailSprite;
		}
	}

	#endregion

	#region プライベートメソッド

	/// <summary>
	/// グレードの設定
	/// </summary>
	private void	setGrade( int grade ) {
		if( _categoryGradeIcons != null ) {
			for( int i = 0; i < _categoryGradeIcons.Length; i++ ) {
				Image itemCategoryGradeBg = _categoryGradeIcons[i].bgImage;
				if( itemCategoryGradeBg == null ) {
					continue;
				}

				Image itemCategoryGradeNumber = _categoryGradeIcons[i].numberImage;
				if( itemCategoryGradeNumber == null ) {
					continue;
				}

				Sprite itemCategoryGradeEnableNumberSprite = _categoryGradeIcons[i].enableNumberSprite;
				if( itemCategoryGradeEnableNumberSprite == null ) {
					continue;
				}

				Sprite itemCategoryGradeSelectingNumberSprite = _categoryGradeIcons[i].selectingNumberSprite;
				if( itemCategoryGradeSelectingNumberSprite == null ) {
					continue;
				}

				Sprite itemCategoryGradeDisableNumberSprite = _categoryGradeIcons[i].disableNumberSprite;
				if( itemCategoryGradeDisableNumberSprite == null ) {
					continue;
				}

				// Pip i stands for grade i + 1. For grade 3 and five pips: pips 0 and 1 (grades 1
				// and 2) get the disable sprites, pip 2 gets the selecting sprites, and pips 3 and
				// 4 get the enable sprites.
				int selectableGrade = i + 1;  // 選択可能なグレード
				if( selectableGrade < grade ) {
					// 無効
					itemCategoryGradeBg.sprite		= _categoryGradeDisableBg;
					itemCategoryGradeNumber.sprite	= itemCategoryGradeDisableNumberSprite;
				} else if( selectableGrade > grade ) {
					// 有効
					itemCategoryGradeBg.sprite		= _categoryGradeEnableBg;
					itemCategoryGradeNumber.sprite	= itemCategoryGradeEnableNumberSprite;
				} else {
					// 選択中
					itemCategoryGradeBg.sprite		= _categoryGradeSelectingBg;
					itemCategoryGradeNumber.sprite = itemCategoryGradeSelectingNumberSprite;
				}
			}
		}

		if( _rarityBgImage != null ) {
			switch( grade ) {
				case GOLD_RARITY_GRADE:
					_rarityBgImage.sprite = _goldRarityBg;
					break;
				case SILVER_RARITY_GRADE:
					_rarityBgImage.sprite = _silverRarityBg;
					break;
				default:
					_rarityBgImage.sprite = _copperRarityBg;
					break;
			}
		}
	}

	#endregion
}
