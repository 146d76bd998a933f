/*
 * Serialized table of multiplayer map definitions, each entry holding a map ID, content and
 * display types, asset locations for map, environment, thumbnails and music, camera parameter
 * names, release and player values, a selection weight, an equipment item and gem-condition keys
 * with a required count. Entries are reached only by position through getMultiMapInfoData; unlike
 * the other tables, there is no key dictionary and no initTable or destroyTable. clone produces a
 * new instance holding copied entries.
 */
using UnityEngine;

public class MultiMapInfoDataTable : AbstractExcelData<MultiMapInfoDataTable>
{
	[System.Serializable]
	public class MultiMapInfoData
	{
		/// <summary>
		/// A byte, so map IDs run from 0 to 255; nothing in this class checks that they are unique.
		/// </summary>
		[SerializeField]
		private byte _mapId;
		[SerializeField]
		private MultiMapInfoTypedef.CONTENT_TYPE _contentType;
		/// <summary>
		/// String fields start as string.Empty, so an entry from the parameterless constructor
		/// reads empty text, while its array field has no initializer.
		/// </summary>
		[SerializeField]
		private string _mapName = string.Empty;
		[SerializeField]
		private string _mapPack = string.Empty;
		[SerializeField]
		private string _mapPath = string.Empty;
		[SerializeField]
		private string _envPack = string.Empty;
		[SerializeField]
		private string _envPath = string.Empty;
		[SerializeField]
		private string _thumbnailPack = string.Empty;
		[SerializeField]
		private string _thumbnailPath = string.Empty;
		[SerializeField]
		private string _thumbnailMiniPath = string.Empty;
		[SerializeField]
		private string _normalBgmPackName = string.Empty;
		[SerializeField]
		private string _normalBgmFileName = string.Empty;
		[SerializeField]
		private string _pinchBgmPackName = string.Empty;
		[SerializeField]
		private string _pinchBgmFileName = string.Empty;
		[SerializeField]
		private string _normalCameraParamName = string.Empty;
		[SerializeField]
		private string _resultCameraParamName = string.Empty;
		[SerializeField]
		private int _releaseId;
		[SerializeField]
		private int _maxPlayer;
		[SerializeField]
		private MultiMapInfoTypedef.DISPLAY_TYPE _displayType;
		/// <summary>
		/// Unsigned, so a weight can be zero but never negative; no totals or selection are
		/// computed in this class.
		/// </summary>
		[SerializeField]
		private uint _randomSelectWeight;
		[SerializeField]
		private string _equipmentItem = string.Empty;
		[SerializeField]
		private string[] _gemsAcquisitionConditionKeys;
		/// <summary>
		/// Stored apart from the key array and not compared with its length anywhere in this class.
		/// </summary>
		[SerializeField]
		private int _gemsAcquisitionConditionRequiredAchievementCount;

		public MultiMapInfoData()
		{
		}

		/// <summary>
		/// Arguments are assigned by position in field order. Many neighbouring parameters are
		/// strings, so swapping two of them still compiles and silently mixes up asset names. clone
		/// relies on this same order.
		/// </summary>
		public MultiMapInfoData(	byte									mapId,
									MultiMapInfoTypedef.CONTENT_TYPE		contentType,
									string									mapName,
									string									mapPack,
									string									mapPath,
									string									envPack,
									string									envPath,
									string									thumbnailPack,
									string									thumbnailPath,
									string									thumbnailMiniPath,
									string									normalBgmPackName,
									string									normalBgmFileName,
									string									pinchBgmPackName,
									string									pinchBgmFileName,
									string									normalCameraParamName,
									string									resultCameraParamName,
									int										releaseId,
									int										maxPlayer,
									MultiMapInfoTypedef.DISPLAY_TYPE		displayType,
									uint									randomSelectWeight,
									string									equipmentItem,
									string[]								gemsAcquisitionConditionKeys,
									int										gemsAcquisitionConditionRequiredAchievementCount
								)
		{
			_mapId = mapId;
			_contentType = contentType;
			_mapName = mapName;
			_mapPack = mapPack;
			_mapPath = mapPath;
			_envPack = envPack;
			_envPath = envPath;
			_thumbnailPack = thumbnailPack;
			_thumbnailPath = thumbnailPath;
			_thumbnailMiniPath = thumbnailMiniPath;
			_normalBgmPackName = normalBgmPackName;
			_normalBgmFileName = normalBgmFileName;
			_pinchBgmPackName = pinchBgmPackName;
			_pinchBgmFileName = pinchBgmFileName;
			_normalCameraParamName = normalCameraParamName;
			_resultCameraParamName = resultCameraParamName;
			_releaseId = releaseId;
			_maxPlayer = maxPlayer;
			_displayType = displayType;
			_randomSelectWeight = randomSelectWeight;
			_equipmentItem = equipmentItem;
			_gemsAcquisitionConditionKeys						= gemsAcquisitionConditionKeys;
			_gemsAcquisitionConditionRequiredAchievementCount	= gemsAcquisitionConditionRequiredAchievementCount;
		}

		//     このマップのID
		public byte mapId
		{
			get
			{
				return _mapId;
			}
		}

		//     マップのカテゴリ
		public MultiMapInfoTypedef.CONTENT_TYPE contentType
		{
			get
			{
				return _contentType;
			}
		}

		//     マップ名
		public string mapName
		{
			get
			{
				return _mapName;
			}
		}

		//     マップのアセットバンドル内のパス
		public string mapPack
		{
			get
			{
				return _mapPack;
			}
		}

		//     マップのアセットバンドルのアドレス
		public string mapPath
		{
			get
			{
				return _mapPath;
			}
		}

		//      環境用のアセットバンドル内のパス
		public string envPack
		{
			get
			{
				return _envPack;
			}
		}

		//      環境用のアセットバンドルのアドレス
		public string envPath
		{
			get
			{
				return _envPath;
			}
		}

		//      サムネイルのアセットバンドル内のパス
		public string thumbnailPack
		{
			get
			{
				return _thumbnailPack;
			}
		}

		//      サムネイルのアセットバンドルのアドレス
		public string thumbnailPath
		{
			get
			{
				return _thumbnailPath;
			}
		}

		//      小サムネイルのアセットバンドル内のパス
		public string thumbnailMiniPath
		{
			get
			{
				return _thumbnailMiniPath;
			}
		}

		//      通常時BGMのアセットバンドル内のパス
		public string normalBgmPackName
		{
			get
			{
				return _normalBgmPackName;
			}
		}

		//      通常時BGMのアセットバンドルのアドレス
		public string normalBgmFileName
		{
			get
			{
				return _normalBgmFileName;
			}
		}

		//      瀕死時BGMのアセットバンドル内のパス
		public string pinchBgmPackName
		{
			get
			{
				return _pinchBgmPackName;
			}
		}

		//      瀕死時BGMのアセットバンドルのアドレス
		public string pinchBgmFileName
		{
			get
			{
				return _pinchBgmFileName;
			}
		}

		//      通常時CameraParamのファイル名
		public string normalCameraParamName
		{
			get
			{
				return _normalCameraParamName;
			}
		}

		//      リザルト時CameraParamのファイル名
		public string resultCameraParamName
		{
			get
			{
				return _resultCameraParamName;
			}
		}

		//      開放条件(ID)
		public int releaseId
		{
			get
			{
				return _releaseId;
			}
		}

		//      人数のみ状態時に表示するプレイヤー数
		public int maxPlayer
		{
			get
			{
				return _maxPlayer;
			}
		}

		//      マップ選択の表示タイプ
		public MultiMapInfoTypedef.DISPLAY_TYPE displayType
		{
			get
			{
				return _displayType;
			}
		}

		//      マップランダム時の選択割合
		public uint randomSelectWeight
		{
			get
			{
				return _randomSelectWeight;
			}
		}

		//		必要装備条件名
		public string equipmentItem
		{
			get
			{
				return _equipmentItem;
			}
		}

		/// <summary>
		/// Returns the stored array itself, so a caller writing into it changes this entry and
		/// every clone sharing the array.
		/// </summary>
		public string[] gemsAcquisitionConditionKeys {
			get {
				return _gemsAcquisitionConditionKeys;
			}
		}

		public int gemsAcquisitionConditionRequiredAchievementCount {
			get {
				return _gemsAcquisitionConditionRequiredAchievementCount;
			}
		}

		// 複製
		public MultiMapInfoData clone()
		{
			// Every field is passed on. Strings, enums and numbers need no separate copy, but the
			// key array is shared by reference. A new field has to be added both to the
			// constructor and to this call, or clones lose it.
			return	new MultiMapInfoData(	_mapId,
											_contentType,
											_mapName,
											_mapPack,
											_mapPath,
											_envPack,
											_envPath,
											_thumbnailPack,
											_thumbnailPath,
											_thumbnailMiniPath,
											_normalBgmPackName,
											_normalBgmFileName,
											_pinchBgmPackName,
											_pinchBgmFileName,
											_normalCameraParamName,
											_resultCameraParamName,
											_releaseId,
											_maxPlayer,
											_displayType,
											_randomSelectWeight,
											_equipmentItem,
											_gemsAcquisitionConditionKeys,
											_gemsAcquisitionConditionRequiredAchievementCount
											);
		}
	}

	/// <summary>
	/// The only storage in the table; there is no secondary index, so finding a map by ID means
	/// scanning by position.
	/// </summary>
	[SerializeField]
	private MultiMapInfoDataTable.MultiMapInfoData[]	_multiMapInfoDatas;


	public MultiMapInfoDataTable()
	{
	}

	// MultiMapInfoDataの数
	public int multiMapInfoDataCount
	{
		get
		{
			// A null array counts as zero, so loops bounded by this count run zero times when no
			// array is set.
			return	(_multiMapInfoDatas == null) ? 0 : _multiMapInfoDatas.Length;
		}
	}

	// MultiMapInfoDataを取得
	public MultiMapInfoDataTable.MultiMapInfoData getMultiMapInfoData( int idx )
	{
		// Returns null for a null array or an index that isValidIndex rejects, so callers must
		// check for null.
		if( _multiMapInfoDatas == null || !( _multiMapInfoDatas.isValidIndex(idx) ) ) {
			return	null;
		}

		return	_multiMapInfoDatas[idx];
	}

	// 複製
	public override MultiMapInfoDataTable clone()
	{
		// The copy is a fresh ScriptableObject with no other state, because entries are this
		// table's only data.
		MultiMapInfoDataTable	d = MultiMapInfoDataTable.CreateInstance<MultiMapInfoDataTable>();

		d._multiMapInfoDatas = cloneMultiMapInfoData();
		
		return	d;
	}
	private MultiMapInfoDataTable.MultiMapInfoData[] cloneMultiMapInfoData()
	{
		int	cnt = multiMapInfoDataCount;

		// An empty or null array gives the copy a null array, not an empty one.
		if( cnt <= 0 ) {
			return	null;
		}

		MultiMapInfoDataTable.MultiMapInfoData[]	datas = new MultiMapInfoDataTable.MultiMapInfoData[cnt];

		for( int i = 0 ; i < cnt ; i++ ) {

			MultiMapInfoDataTable.MultiMapInfoData	n = getMultiMapInfoData(i);

			// Null slots are kept as null at the same index, so the copy's indices line up with
			// the source.
			if( n == null ) {
				continue;
			}

			datas[i] = n.clone();
		}

		return	datas;
	}
}
