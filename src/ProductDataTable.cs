using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エクセルデータテーブル -> 商品データ.
/// </summary>
public class ProductDataTable : AbstractExcelData<ProductDataTable> {
	/// <summary>
	/// Serialized rows as exported; the array order is the index order used by getProductData and
	/// is kept by clone.
	/// </summary>
	[SerializeField] private ProductData[] _productDatas = null;
	/// <summary>
	/// Lookup built by initTable from _productDatas; it is not serialized and is not copied by
	/// clone, so a cloned table answers every find with null until initTable is called on it.
	/// </summary>
	private Dictionary<string, ProductData> _productTypeAndProductReferenceIdToDataTbl = null;

	/// <summary>
	/// 商品データの数を返す.
	/// </summary>
	public int productDataCount {	
		get {
			return (_productDatas == null)? 0 : _productDatas.Length;
		}
	}

	/// <summary>
	/// テーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if テーブルの初期化処理 の場合 is inited; otherwise, <c>false</c>.</returns>
	public bool initTable() {
		bool ret = true;
		// initTable returns false only when there are no serialized rows; skipped or duplicate
		// rows still count as success.
		if(!this.initProductTypeAndProductReferenceIdToDataTbl()) {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// テーブルの削除処理.
	/// </summary>
	public void destroyTable() {
		// Only the lookup is released; the row array stays, so initTable can rebuild the lookup
		// afterwards.
		if(_productTypeAndProductReferenceIdToDataTbl != null) {
			_productTypeAndProductReferenceIdToDataTbl.Clear();
			_productTypeAndProductReferenceIdToDataTbl = null;
		}
	}

	/// <summary>
	/// 商品データの取得.
	/// </summary>
	/// <returns>商品データ.</returns>
	/// <param name="idx">the index.</param>
	public ProductData getProductData(int idx) {
		return (_productDatas == null || !_productDatas.isValidIndex(idx))? null : _productDatas[idx];
	}

	/// <summary>
	/// EXCELデータを複製して取得する.
	/// </summary>
	/// <returns>The clone.</returns>
	public override ProductDataTable clone() {
		// The copy is a new ScriptableObject holding fresh ProductData objects, so changes to the
		// copy's rows do not reach this table.
		ProductDataTable ret = ScriptableObject.CreateInstance<ProductDataTable>();
		ret._productDatas = this.cloneProductData();
		return ret;
	}

	/// <summary>
	/// 商品タイプと商品参照IDから商品データを取得する.
	/// </summary>
	/// <returns>商品データ.</returns>
	/// <param name="productType">商品タイプ.</param>
	/// <param name="productReferenceId">商品参照ID.</param>
	public ProductData findByProductTypeAndProductReferenceId(ProductTypedef.TYPE productType, ushort productReferenceId) {
		// Same key format as the one used when building the lookup, so a find matches only what
		// initTable stored.
		string key = this.createProductTypeAndProductReferenceIdToDataTblKey(productType, productReferenceId);
		ProductData ret = null;
		if(_productTypeAndProductReferenceIdToDataTbl == null || !_productTypeAndProductReferenceIdToDataTbl.TryGetValue(key, out ret)) {
			// 該当無し.
			return null;
		}
		// 変数retに値設定済み.
		return ret;
	}

	/// <summary>
	/// 商品タイプと商品参照IDにて商品データが存在するかどうか.
	/// </summary>
	/// <returns><c>true</c> if 商品タイプと商品参照IDにて商品データが存在 the specified productType productReferenceId; otherwise, <c>false</c>.</returns>
	/// <param name="productType">商品タイプ.</param>
	/// <param name="productReferenceId">商品参照ID.</param>
	public bool isExistByProductTypeAndProductReferenceId(ProductTypedef.TYPE productType, ushort productReferenceId) {
		string key = this.createProductTypeAndProductReferenceIdToDataTblKey(productType, productReferenceId);
		return (_productTypeAndProductReferenceIdToDataTbl != null && _productTypeAndProductReferenceIdToDataTbl.ContainsKey(key));
	}

	/// <summary>
	/// 商品データを複製して取得する.
	/// </summary>
	/// <returns>The clone product data.</returns>
	private ProductData[] cloneProductData() {
		// An empty or missing array clones to null rather than to a zero-length array.
		int productDataCount = this.productDataCount;
		if(productDataCount <= 0) {
			return null;
		}
		ProductData[] productDatas = new ProductData[productDataCount];
		for(int i = 0; i < productDataCount; i++) {
			ProductData productData = this.getProductData(i);
			// A null slot stays null in the copy, keeping indexes aligned with the source.
			if(productData == null) {
				continue;
			}
			productDatas[i] = productData.clone();
		}
		return productDatas;
	}

	/// <summary>
	/// 商品タイプと商品参照IDから商品データのテーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if  the inited; otherwise, <c>false</c>.</returns>
	private bool initProductTypeAndProductReferenceIdToDataTbl() {
		if(_productDatas == null) {
			return false;
		}
		// Reusing the dictionary lets initTable be called again after the rows change; Clear drops
		// stale entries first.
		if(_productTypeAndProductReferenceIdToDataTbl == null) {
			_productTypeAndProductReferenceIdToDataTbl = new Dictionary<string, ProductData>();
		}
		else {
			_productTypeAndProductReferenceIdToDataTbl.Clear();
		}
		for(int i = 0; i < this.productDataCount; i++) {
			ProductData productData = this.getProductData(i);
			if(productData == null) {
				continue;
			}
			string key = this.createProductTypeAndProductReferenceIdToDataTblKey(productData.productType, productData.productReferenceId);
			if(string.IsNullOrEmpty(key)) {
				continue;
			}
			// When two rows share a type and reference ID, the first row in array order wins and
			// later ones are unreachable by find.
			if(_productTypeAndProductReferenceIdToDataTbl.ContainsKey(key)) {
				continue;
			}
			_productTypeAndProductReferenceIdToDataTbl.Add(key, productData);
		}
		return true;
	}

	/// <summary>
	/// 商品タイプと商品参照IDから商品データのテーブルに使用するキーを作成する.
	/// </summary>
	/// <returns>The product type and product reference identifier to data table key.</returns>
	/// <param name="productType">商品タイプ.</param>
	/// <param name="productReferenceId">商品参照ID.</param>
	private string createProductTypeAndProductReferenceIdToDataTblKey(ProductTypedef.TYPE productType, ushort productReferenceId) {
		// Key is the enum name, an underscore and the ID, e.g. a type named Item with ID 12 gives
		// "Item_12"; changing the format needs the build and lookup paths to stay in step.
		return productType.ToString() + "_" + productReferenceId.ToString();
	}

	/// <summary>
	/// 商品データのデータを持つだけのクラス
	/// </summary>
	[Serializable]
	public class ProductData {
		[SerializeField] private ProductTypedef.TYPE _productType;
		[SerializeField] private ushort _productReferenceId;
		[SerializeField] private string _nameLocaleKey = string.Empty;
		[SerializeField] private uint _price = 0;
		[SerializeField] private bool _isExistPurchaseCondition = false;
		[SerializeField] private string _thumbnailFileName = string.Empty;
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public ProductData() {
		}

		/// <summary>
		/// Used by clone; strings are shared, which is harmless because strings are immutable.
		/// </summary>
		public ProductData(ProductTypedef.TYPE productType
						, ushort productReferenceId
						, string nameLocaleKey
						, uint price
						, bool isExistPurchaseCondition
						, string thumbnailFileName
		) {
			_productType = productType;
			_productReferenceId = productReferenceId;
			_nameLocaleKey = nameLocaleKey;
			_price = price;
			_isExistPurchaseCondition = isExistPurchaseCondition;
			_thumbnailFileName = thumbnailFileName;
		}

		/// <summary>
		/// 商品タイプの取得
		/// </summary>
		public ProductTypedef.TYPE productType {	
			get {
				return _productType;
			}
		}

		/// <summary>
		/// 商品参照IDの取得
		/// </summary>
		public ushort productReferenceId {	
			get {
				return _productReferenceId;
			}
		}

		/// <summary>
		/// ローカライズキーの取得
		/// </summary>
		public string nameLocaleKey {	
			get {
				return _nameLocaleKey;
			}
		}

		/// <summary>
		/// 値段の取得
		/// </summary>
		public uint price {	
			get {
				return _price;
			}
		}

		/// <summary>
		/// 購入条件が存在しているかどうか.
		/// </summary>
		/// <value><c>true</c> if is exist purchase condition; otherwise, <c>false</c>.</value>
		public bool isExistPurchaseCondition {	
			get {
				return _isExistPurchaseCondition;
			}
		}

		/// <summary>
		/// サムネイルのファイル名を取得.
		/// </summary>
		/// <value>サムネイルのファイル名.</value>
		public string thumbnailFileName {
			get {
				return _thumbnailFileName;
			}
		}

		/// <summary>
		/// 商品データを複製して取得する.
		/// </summary>
		/// <returns>The clone product data.</returns>
		public ProductData clone() {
			return new ProductData(_productType, _productReferenceId, _nameLocaleKey, _price, _isExistPurchaseCondition, _thumbnailFileName);
		}

	}
}
