using System.Collections.Generic;

/// <summary>
/// 冠情報, データテーブル.
/// </summary>	
public class TopKnotInfoDataTable : AbstractExcelData<TopKnotInfoDataTable> 
{
	/// <summary>
	/// 冠情報, データ.
	/// </summary>	
	[System.Serializable]
	public class TopKnotInfoData 
	{
		/// <summary>
		/// 演出コンテンツタイプ.
		/// </summary>
		[UnityEngine.SerializeField]
		private TopKnotInfoTypedef.CONTENT_TYPE _contentType;

		/// <summary>
		/// 冠ID.
		/// </summary>
		[UnityEngine.SerializeField]
		private ushort _topKnotId = 0;

		/// <summary>
		/// 冠名称.
		/// </summary>
		[UnityEngine.SerializeField]
		private string _topKnotName = string.Empty;

		/// <summary>
		/// 冠, サーバーパック名.
		/// </summary>
		[UnityEngine.SerializeField]
		private string _topKnotPack = string.Empty;

		/// <summary>
		/// 冠, プレハブファイル名.
		/// </summary>
		[UnityEngine.SerializeField]
		private string _topKnotPrefab = string.Empty;

		/// <summary>
		/// カテゴリID.
		/// </summary>
		[UnityEngine.SerializeField]
		private int _categoryId = 0;

		/// <summary>
		/// ランクID.
		/// </summary>
		[UnityEngine.SerializeField]
		private int _gradeId = 0;

		/// <summary>
		/// 竿無し装備.
		/// </summary>
		[UnityEngine.SerializeField]
		private bool _rodEnable = false;

		/// <summary>
		/// 演出コンテンツタイプ.
		/// </summary>
		public TopKnotInfoTypedef.CONTENT_TYPE contentType
		{
			get
			{
				return _contentType;
			}
		}

		/// <summary>
		/// 冠ID.
		/// </summary>
		public ushort topKnotId
		{
			get
			{
				return _topKnotId;
			}
		}

		/// <summary>
		/// 冠名.
		/// </summary>
		public string topKnotName
		{
			get
			{
				return _topKnotName;
			}
		}

		/// <summary>
		/// 冠, サーバーパック名取得.
		/// </summary>
		public string topKnotPack
		{
			get
			{
				return _topKnotPack;
			}
		}

		/// <summary>
		/// 冠, プレハブファイル名取得.
		/// </summary>
		public string topKnotPrefab
		{
			get
			{
				return _topKnotPrefab;
			}
		}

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
		/// ランクID.
		/// </summary>
		public int gradeId
		{
			get
			{
				return _gradeId;
			}
		}

		/// <summary>
		/// 竿無し装備.
		/// </summary>
		public bool rodEnable
		{
			get
			{
				return _rodEnable;
			}
		}

		/// コンストラクタ.
		public TopKnotInfoData()
		{
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="contentType">演出コンテンツタイプ.</param>
		/// <param name="topKnotId">冠ID.</param>
		/// <param name="topKnotName">冠名.</param>
		/// <param name="topKnotPack">冠, サーバーパック名.</param>
		/// <param name="topKnotPrefab">冠, プレハブファイル名.</param>
		/// <param name="categoryId">カテゴリID.</param>
		/// <param name="gradeId">ランクID.</param>
		/// <param name="rodEnable">竿無し装備.</param>
		public TopKnotInfoData
		(
			TopKnotInfoTypedef.CONTENT_TYPE contentType,
			ushort topKnotId, 
			string topKnotName,
			string topKnotPack,
			string topKnotPrefab,
			int categoryId, 
			int gradeId,
			bool rodEnable
		)
		{
			_contentType = contentType;
			_topKnotId = topKnotId;
			_topKnotName = topKnotName;
			_topKnotPack = topKnotPack;
			_topKnotPrefab = topKnotPrefab;
			_categoryId = categoryId;
			_gradeId = gradeId;
			_rodEnable = rodEnable;
		}

		/// <summary>
		/// 複製.
		/// </summary>
		/// <returns>複製されたインスタンス.</returns>
		public TopKnotInfoData clone()
		{
			return new TopKnotInfoData(_contentType, _topKnotId, _topKnotName, _topKnotPack, _topKnotPrefab, _categoryId, _gradeId, _rodEnable);
		}
	}

	/// <summary>
	/// 冠情報情報, データ配列.
	/// </summary>
	[UnityEngine.SerializeField]
	private TopKnotInfoData[] _topKnotInfoDatas = null;

	/// <summary>
	/// 冠IDキーテーブル.
	/// </summary>
	private Dictionary<ushort, TopKnotInfoData> _topKnotIdToDataTbl = null;

	/// <summary>
	/// 冠情報情報, データ数.
	/// </summary>
	public int topKnotInfoDataCount
	{
		get
		{
			return (_topKnotInfoDatas == null) ? 0 : _topKnotInfoDatas.Length;
		}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <returns>初期化ができたかどうか.(true:初期化できた, false:初期化できなかった)</returns>
	public bool initTable()
	{
		// Returns false only when the serialized array is null; an empty array still succeeds with
		// an empty lookup.
		bool result = true;
			
		if (!initTopKnotIdToDataTbl())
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
		// Only the lookup is dropped; the serialized array remains for a later initTable.
		if (_topKnotIdToDataTbl != null)
		{
			_topKnotIdToDataTbl.Clear();
			_topKnotIdToDataTbl = null;
		}
	}

	/// <summary>
	/// 冠情報情報データ取得.
	/// </summary>
	/// <param name="idx">インデックス.</param>
	/// <returns>冠情報情報データ.</returns>
	public TopKnotInfoData getTopKnotInfoData(int idx)
	{
		if (_topKnotInfoDatas == null || !_topKnotInfoDatas.isValidIndex(idx))
		{
			return null;
		}

		return _topKnotInfoDatas[idx];
	}

	/// <summary>
	/// 複製.
	/// </summary>
	/// <returns>複製されたインスタンス.</returns>
	public override TopKnotInfoDataTable clone()
	{
		// The copy has no lookup until initTable is called on it, so findByTopKnotId returns null
		// there.
		TopKnotInfoDataTable instance = UnityEngine.ScriptableObject.CreateInstance<TopKnotInfoDataTable>();

		instance._topKnotInfoDatas = cloneTopKnotInfoData();

		return instance;
	}

	/// <summary>
	/// 冠IDで冠情報情報データを取得.
	/// </summary>
	/// <param name="topKnotId">冠ID.</param>
	/// <returns>冠情報情報データ.</returns>
	public TopKnotInfoData findByTopKnotId(ushort topKnotId)
	{
		// Returns null while the lookup is unbuilt, even for an ID present in the array.
		ushort key = createTopKnotIdToDataTblKey(topKnotId);
		TopKnotInfoData result = null;

		if (_topKnotIdToDataTbl == null || !_topKnotIdToDataTbl.TryGetValue(key, out result))
		{
			return null;
		}

		return result;
	}

	/// <summary>
	/// 冠IDで冠情報情報データが存在するかどうか.
	/// </summary>
	/// <param name="topKnotId">冠ID.</param>
	/// <returns>存在するかどうか.(true：する, false：しない ).</returns>
	public bool isExistByTopKnotId(ushort topKnotId)
	{
		ushort key = createTopKnotIdToDataTblKey(topKnotId);

		return _topKnotIdToDataTbl != null && _topKnotIdToDataTbl.ContainsKey(key);
	}

	/// <summary>
	/// 冠情報情報データ複製.
	/// </summary>
	/// <returns>複製されたインスタンス.</returns>
	private TopKnotInfoData[] cloneTopKnotInfoData()
	{
		int length = topKnotInfoDataCount;

		// An empty source gives a null array, not a zero-length one.
		if (length <= 0)
		{
			return null;
		}

		TopKnotInfoData[] instances = new TopKnotInfoData[length];

		for (int i = 0; i < length; i++)
		{
			TopKnotInfoData data = getTopKnotInfoData(i);

			// Null rows are kept as nulls so indexes line up between source and copy.
			if (data == null)
			{
				continue;
			}

			instances[i] = data.clone();
		}

		return instances;
	}

	/// <summary>
	/// 冠IDキーテーブルの初期化.
	/// </summary>
	/// <returns>初期化ができたかどうか.(true:初期化できた, false:初期化できなかった)</returns>
	private bool initTopKnotIdToDataTbl()
	{
		if (_topKnotInfoDatas == null)
		{
			return false;
		}
		
		// The dictionary is cleared and reused, so calling initTable again never keeps stale
		// entries.
		if (_topKnotIdToDataTbl == null)
		{
			_topKnotIdToDataTbl = new Dictionary<ushort, TopKnotInfoData>();
		}
		else
		{
			_topKnotIdToDataTbl.Clear();
		}

		for (int i = 0; i < topKnotInfoDataCount; ++i)
		{
			TopKnotInfoData data = getTopKnotInfoData(i);

			if (data == null)
			{
				continue;
			}
			
			ushort key = createTopKnotIdToDataTblKey(data.topKnotId);
			
			// Duplicate IDs keep the first row in array order; later rows with the same ID are
			// reachable only by index.
			if (_topKnotIdToDataTbl.ContainsKey(key))
			{
				continue;
			}

			_topKnotIdToDataTbl.Add(key, data);
		}

		return true;
	}
	
	/// <summary>
	/// 冠IDキー作成.
	/// </summary>
	/// <param name="topKnotId">冠ID.</param>
	/// <returns>冠IDキー.</returns>
	private ushort createTopKnotIdToDataTblKey(ushort topKnotId)
	{
		// The build and the lookups share this key, so any mapping here applies to both.
		return topKnotId;
	}
}
