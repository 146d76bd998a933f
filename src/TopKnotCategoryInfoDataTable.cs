/*
 * Holds category info rows (category ID, name, top-knot ID, platform type and two save-data key
 * names) as a serialized array and offers lookup by category ID. findByCategoryId and
 * isExistByCategoryId read only the dictionary that initTable builds, so they return null and
 * false until initTable runs and again after destroyTable. getTopKnotCategoryInfoData reads the
 * array directly by index and needs no init. clone copies the rows into a new instance but not the
 * dictionary, so the copy needs its own initTable call.
 */
using System.Collections.Generic;

/// <summary>
/// 冠カテゴリー情報, データテーブル.
/// </summary>	
public class TopKnotCategoryInfoDataTable : AbstractExcelData<TopKnotCategoryInfoDataTable> 
{
	/// <summary>
	/// 冠カテゴリー情報, データ.
	/// </summary>	
	[System.Serializable]
	public class TopKnotCategoryInfoData 
	{
		/// <summary>
		/// カテゴリID.
		/// </summary>
		[UnityEngine.SerializeField]
		private int _categoryId = 0;

		/// <summary>
		/// カテゴリ名称.
		/// </summary>
		[UnityEngine.SerializeField]
		private string _categoryName = string.Empty;

		/// <summary>
		/// 冠ID.
		/// </summary>
		[UnityEngine.SerializeField]
		private int _topKnotId = 0;

		/// <summary>
		/// 対象プラットフォーム.
		/// </summary>
		[UnityEngine.SerializeField]
		private TopKnotCategoryInfoTypedef.PLATFORM_TYPE _platformType;

		/// <summary>
		/// 購入許可保存キー名.
		/// </summary>
		[UnityEngine.SerializeField]
		private string _permitBuySaveDataReferenceKey = string.Empty;

		/// <summary>
		/// 使用可能保存キー名.
		/// </summary> 
		[UnityEngine.SerializeField]
		private string _usableSaveDataReferenceKey = string.Empty;

		/// <summary>
		/// カテゴリID.
		/// </summary>
		public int categoryId
		{
			get
			{
				return _categoryId;
			}
		}

		/// <summary>
		/// カテゴリ名称.
		/// </summary>
		public string categoryName
		{
			get
			{
				return _categoryName;
			}
		}

		/// <summary>
		/// 冠ID.
		/// </summary>
		public int topKnotId
		{
			get
			{
				return _topKnotId;
			}
		}

		/// <summary>
		/// 対象プラットフォーム.
		/// </summary>
		public TopKnotCategoryInfoTypedef.PLATFORM_TYPE platformType
		{
			get
			{
				return _platformType;
			}
		}
		
		/// <summary>
		/// 購入許可保存キー名.
		/// </summary>
		public string permitBuySaveDataReferenceKey
		{
			get
			{
				return _permitBuySaveDataReferenceKey;
			}
		}

		/// <summary>
		/// 使用可能保存キー名.
		/// </summary>
		public string usableSaveDataReferenceKey
		{ 
			get
			{
				return _usableSaveDataReferenceKey;
			}
		}

		/// コンストラクタ.
		public TopKnotCategoryInfoData()
		{
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="categoryId">カテゴリーID.</param>
		/// <param name="categoryName">カテゴリー名.</param>
		/// <param name="topKnotId">冠ID.</param>
		/// <param name="platformType">対象プラットフォーム.</param>
		/// <param name="permitBuySaveDataReferenceKey">購入許可保存キー名.</param>
		/// <param name="usableSaveDataReferenceKey">使用可能保存キー名.</param>
		public TopKnotCategoryInfoData
		(
			int categoryId, 
			string categoryName,
			int topKnotId,
			TopKnotCategoryInfoTypedef.PLATFORM_TYPE platformType,
			string permitBuySaveDataReferenceKey,
			string usableSaveDataReferenceKey
		)
		{
			_categoryId = categoryId;
			_categoryName = categoryName;
			_topKnotId = topKnotId;
			_platformType = platformType;
			_permitBuySaveDataReferenceKey = permitBuySaveDataReferenceKey;
			_usableSaveDataReferenceKey = usableSaveDataReferenceKey;
		}

		/// <summary>
		/// 複製.
		/// </summary>
		/// <returns>複製されたインスタンス.</returns>
		public TopKnotCategoryInfoData clone()
		{
			// Builds a new row from the current field values; the string fields are immutable, so
			// sharing them still gives an independent copy.
			return new TopKnotCategoryInfoData(_categoryId, _categoryName, _topKnotId, _platformType, _permitBuySaveDataReferenceKey, _usableSaveDataReferenceKey);
		}
	}

	/// <summary>
	/// 冠カテゴリー情報情報, データ配列.
	/// </summary>
	[UnityEngine.SerializeField]
	private TopKnotCategoryInfoData[] _topKnotCategoryInfoDatas = null;

	/// <summary>
	/// カテゴリーIDキーテーブル.
	/// </summary>
	private Dictionary<int, TopKnotCategoryInfoData> _categoryIdToDataTbl = null;

	/// <summary>
	/// 冠カテゴリー情報情報, データ数.
	/// </summary>
	public int topKnotCategoryInfoDataCount
	{
		get
		{
			// A null array counts as zero rows, so callers and loops handle an unset table without
			// their own null check.
			return (_topKnotCategoryInfoDatas == null) ? 0 : _topKnotCategoryInfoDatas.Length;
		}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <returns>初期化ができたかどうか.(true:初期化できた, false:初期化できなかった)</returns>
	public bool initTable()
	{
		bool result = true;
			
		// Fails only when the row array is null; an empty array still succeeds with an empty
		// dictionary.
		if (!initCategoryIdToDataTbl())
		{
			result = false;
		}

		return result;
	}

	/// <summary>
	/// 破棄.
	/// </summary>
	public void destroyTable()
	{
		if (_categoryIdToDataTbl != null)
		{
			// Only the lookup dictionary is released. The row array stays, so index access still
			// works and initTable can rebuild the lookup.
			_categoryIdToDataTbl.Clear();
			_categoryIdToDataTbl = null;
		}
	}

	/// <summary>
	/// 冠カテゴリー情報情報データ取得.
	/// </summary>
	/// <param name="idx">インデックス.</param>
	/// <returns>冠カテゴリー情報情報データ.</returns>
	public TopKnotCategoryInfoData getTopKnotCategoryInfoData(int idx)
	{
		// A missing array or an index rejected by isValidIndex gives null instead of an exception.
		if (_topKnotCategoryInfoDatas == null || !_topKnotCategoryInfoDatas.isValidIndex(idx))
		{
			return null;
		}

		return _topKnotCategoryInfoDatas[idx];
	}

	/// <summary>
	/// 複製.
	/// </summary>
	/// <returns>複製されたインスタンス.</returns>
	public override TopKnotCategoryInfoDataTable clone()
	{
		// Only the row array is copied, so _categoryIdToDataTbl in the new instance stays null
		// until its initTable runs.
		TopKnotCategoryInfoDataTable instance = UnityEngine.ScriptableObject.CreateInstance<TopKnotCategoryInfoDataTable>();

		instance._topKnotCategoryInfoDatas = cloneTopKnotCategoryInfoData();

		return instance;
	}

	/// <summary>
	/// カテゴリIDで冠カテゴリー情報情報データを取得.
	/// </summary>
	/// <param name="categoryId">カテゴリID.</param>
	/// <returns>冠カテゴリー情報情報データ.</returns>
	public TopKnotCategoryInfoData findByCategoryId(int categoryId)
	{
		int key = createCategoryIdToDataTblKey(categoryId);
		TopKnotCategoryInfoData result = null;

		// Null covers both an uninitialized table and an ID with no row.
		if (_categoryIdToDataTbl == null || !_categoryIdToDataTbl.TryGetValue(key, out result))
		{
			return null;
		}

		return result;
	}

	/// <summary>
	/// カテゴリIDで冠カテゴリー情報情報データが存在するかどうか.
	/// </summary>
	/// <param name="categoryId">カテゴリID.</param>
	/// <returns>存在するかどうか.(true：する, false：しない ).</returns>
	public bool isExistByCategoryId(int categoryId)
	{
		int key = createCategoryIdToDataTblKey(categoryId);

		// False before initTable or after destroyTable, even if the row array holds the ID.
		return _categoryIdToDataTbl != null && _categoryIdToDataTbl.ContainsKey(key);
	}

	/// <summary>
	/// 冠カテゴリー情報情報データ複製.
	/// </summary>
	/// <returns>複製されたインスタンス.</returns>
	private TopKnotCategoryInfoData[] cloneTopKnotCategoryInfoData()
	{
		int length = topKnotCategoryInfoDataCount;

		// Zero rows give the clone a null array rather than an empty one.
		if (length <= 0)
		{
			return null;
		}

		TopKnotCategoryInfoData[] instances = new TopKnotCategoryInfoData[length];

		for (int i = 0; i < length; i++)
		{
			TopKnotCategoryInfoData data = getTopKnotCategoryInfoData(i);

			// A null row stays null at the same index in the copy, keeping indices aligned with
			// the source.
			if (data == null)
			{
				continue;
			}

			instances[i] = data.clone();
		}

		return instances;
	}

	/// <summary>
	/// カテゴリIDキーテーブルの初期化.
	/// </summary>
	/// <returns>初期化ができたかどうか.(true:初期化できた, false:初期化できなかった)</returns>
	private bool initCategoryIdToDataTbl()
	{
		if (_topKnotCategoryInfoDatas == null)
		{
			return false;
		}
		
		// Clearing and reusing the existing dictionary lets a repeated initTable rebuild from the
		// current rows with no stale entries.
		if (_categoryIdToDataTbl == null)
		{
			_categoryIdToDataTbl = new Dictionary<int, TopKnotCategoryInfoData>();
		}
		else
		{
			_categoryIdToDataTbl.Clear();
		}

		for (int i = 0; i < topKnotCategoryInfoDataCount; ++i)
		{
			TopKnotCategoryInfoData data = getTopKnotCategoryInfoData(i);

			if (data == null)
			{
				continue;
			}
			
			int key = createCategoryIdToDataTblKey(data.categoryId);
			
			// On duplicate category IDs the first row wins. For example, rows with IDs 5, 7, 5 map
			// 5 to row 0, and the third row is reachable only by index.
			if (_categoryIdToDataTbl.ContainsKey(key))
			{
				continue;
			}

			_categoryIdToDataTbl.Add(key, data);
		}

		return true;
	}
	
	/// <summary>
	/// カテゴリIDキー作成.
	/// </summary>
	/// <param name="categoryId">カテゴリID.</param>
	/// <returns>カテゴリIDキー.</returns>
	private int createCategoryIdToDataTblKey(int categoryId)
	{
		// The key is the ID itself. Every lookup, existence check and table build goes through
		// this method, so any change to the key stays consistent across them.
		return categoryId;
	}
}
