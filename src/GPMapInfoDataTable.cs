/*
 * Keeps an array of per-map records loaded as serialized data and builds a dictionary over it so a
 * record can be found by its byte map ID. Each record holds content and rule types, locale keys,
 * pack and file names for the map, environment scene, thumbnail, battle BGM and cameras, a
 * random-selection weight and gem condition keys. initTable must run after the array is in place
 * and before findByMapId or isExistByMapId, which give null or false while the dictionary is
 * missing. destroyTable drops the dictionary but keeps the array. getGPMapInfoData reads the array
 * by position and needs no initialisation.
 */
using UnityEngine;
using System.Collections.Generic;

public class GPMapInfoDataTable : AbstractExcelData<GPMapInfoDataTable> {
	/// <summary>
	/// GPマップ情報データクラス
	/// </summary>
	[System.Serializable]
	public class GPMapInfoData {
		/// <summary>
		/// With this constructor every field keeps its declared default: 0 for the ID, weight and
		/// count, NONE for both enum types, empty strings, and a null keys array.
		/// </summary>
		public	GPMapInfoData() {}
		
		/// <summary>
		/// Stores each argument as given, with no validation; the gemsAcquisitionConditionKeys
		/// array is kept by reference, not copied.
		/// </summary>
		public GPMapInfoData(
			byte mapId,
			GPMapInfoTypedef.CONTENT_TYPE contentType,
			string mapNameLocaleKey,
			GPMapInfoTypedef.RULE_TYPE ruleType,
			string ruleInfoKey,
			string mapPackName,
			string mapFileName,
			string envScenePackName,
			string envSceneFileName,
			string thumbnailPack,
			string thumbnailPath,
			string battleBgmPackName,
			string battleBgmFileName,
			string battleHurryBgmPackName,
			string battleHurryBgmFileName,
			string battleCameraParamName,
			string battleResultCameraParamName,
			uint randomSelectWeight,
			string[] gemsAcquisitionConditionKeys,
			int gemsAcquisitionConditionRequiredAchievementCount
		) {
			_mapId							= mapId;
			_contentType					= contentType;
			_mapNameLocaleKey				= mapNameLocaleKey;
			_ruleType						= ruleType;
			_ruleInfoKey					= ruleInfoKey;
			_mapPackName					= mapPackName;
			_mapFileName					= mapFileName;
			_envScenePackName				= envScenePackName;
			_envSceneFileName				= envSceneFileName;
			_thumbnailPack					= thumbnailPack;
			_thumbnailPath					= thumbnailPath;
			_battleBgmPackName				= battleBgmPackName;
			_battleBgmFileName				= battleBgmFileName;
			_battleHurryBgmPackName			= battleHurryBgmPackName;
			_battleHurryBgmFileName			= battleHurryBgmFileName;
			_battleCameraParamName			= battleCameraParamName;
			_battleResultCameraParamName	= battleResultCameraParamName;
			_randomSelectWeight				= randomSelectWeight;
			_gemsAcquisitionConditionKeys	= gemsAcquisitionConditionKeys;
			_gemsAcquisitionConditionRequiredAchievementCount	= gemsAcquisitionConditionRequiredAchievementCount;
		}

		[SerializeField]
		private byte							_mapId							= 0;
		[SerializeField]
		private GPMapInfoTypedef.CONTENT_TYPE	_contentType					= GPMapInfoTypedef.CONTENT_TYPE.NONE;
		[SerializeField]
		private string							_mapNameLocaleKey				= string.Empty;
		[SerializeField]
		private GPMapInfoTypedef.RULE_TYPE		_ruleType						= GPMapInfoTypedef.RULE_TYPE.NONE;
		[SerializeField]
		private string							_ruleInfoKey					= string.Empty;
		[SerializeField]
		private string							_mapPackName					= string.Empty;
		[SerializeField]
		private string							_mapFileName					= string.Empty;
		[SerializeField]
		private string							_envScenePackName				= string.Empty;
		[SerializeField]
		private string							_envSceneFileName				= string.Empty;
		[SerializeField]
		private string							_thumbnailPack					= string.Empty;
		[SerializeField]
		private string							_thumbnailPath					= string.Empty;
		[SerializeField]
		private string							_battleBgmPackName				= string.Empty;
		[SerializeField]
		private string							_battleBgmFileName				= string.Empty;
		[SerializeField]
		private string							_battleHurryBgmPackName			= string.Empty;
		[SerializeField]
		private string							_battleHurryBgmFileName			= string.Empty;
		[SerializeField]
		private string							_battleCameraParamName			= string.Empty;
		[SerializeField]
		private string							_battleResultCameraParamName	= string.Empty;
		[SerializeField]
		private uint							_randomSelectWeight				= 0;
		[SerializeField]
		private string[]						_gemsAcquisitionConditionKeys	= null;
		[SerializeField]
		private int								_gemsAcquisitionConditionRequiredAchievementCount	= 0;
	
		/// <summary>
		/// Builds a new record through the full constructor from the current field values. The keys
		/// array is passed on by reference, so the copy and the original share one array, and a
		/// change to one of its elements shows in both.
		/// </summary>
		public GPMapInfoData clone()
		{
			return new GPMapInfoData( 
					 _mapId
					,_contentType
					,_mapNameLocaleKey
					,_ruleType
					,_ruleInfoKey
					,_mapPackName
					,_mapFileName
					,_envScenePackName
					,_envSceneFileName
					,_thumbnailPack
					,_thumbnailPath
					,_battleBgmPackName
					,_battleBgmFileName
					,_battleHurryBgmPackName
					,_battleHurryBgmFileName
					,_battleCameraParamName
					,_battleResultCameraParamName
					,_randomSelectWeight
					,_gemsAcquisitionConditionKeys
					,_gemsAcquisitionConditionRequiredAchievementCount
			);
		}
		
		public byte mapId {
			get {return _mapId;}
		}
		public GPMapInfoTypedef.CONTENT_TYPE contentType {
			get {return _contentType;}
		}
		public string mapNameLocaleKey {
			get {return _mapNameLocaleKey;}
		}
		public GPMapInfoTypedef.RULE_TYPE ruleType {
			get {return _ruleType;}
		}
		public string ruleInfoKey {
			get {return _ruleInfoKey;}
		}
		public string mapPackName {
			get {return _mapPackName;}
		}
		public string mapFileName {
			get {return _mapFileName;}
		}
		public string envScenePackName {
			get {return _envScenePackName;}
		}
		public string envSceneFileName {
			get {return _envSceneFileName;}
		}
		public string thumbnailPack {
			get {return _thumbnailPack;}
		}
		public string thumbnailPath {
			get {return _thumbnailPath;}
		}
		public string battleBgmPackName {
			get {return _battleBgmPackName;}
		}
		public string battleBgmFileName {
			get {return _battleBgmFileName;}
		}
		public string battleHurryBgmPackName {
			get {return _battleHurryBgmPackName;}
		}
		public string battleHurryBgmFileName {
			get {return _battleHurryBgmFileName;}
		}
		public string battleCameraParamName {
			get {return _battleCameraParamName;}
		}
		public string battleResultCameraParamName {
			get {return _battleResultCameraParamName;}
		}
		public uint randomSelectWeight {
			get {return _randomSelectWeight;}
		}
		public string[] gemsAcquisitionConditionKeys {
			get {return _gemsAcquisitionConditionKeys;}
		}
		public int gemsAcquisitionConditionRequiredAchievementCount {
			get {return _gemsAcquisitionConditionRequiredAchievementCount;}
		}
	}
	
	[SerializeField]
	private GPMapInfoData[]						_gpMapInfoDatas;
	
	// キー：マップID
	private Dictionary<byte, GPMapInfoData>		_mapIdToDataTbl;

	// 保存数
	public int gpMapInfoDataCount {
		// A table whose array was never set counts as empty, so loops bounded by this property run
		// zero times instead of throwing.
		get {return _gpMapInfoDatas == null ? 0 : _gpMapInfoDatas.Length;}
	}

	/// <summary>
	/// The result mirrors initMapIdToDataTbl, which reports false only when no record array is
	/// present; duplicate IDs and null records still give true.
	/// </summary>
	public bool initTable()
	{
		bool result = true;

		if( ! initMapIdToDataTbl() ) {
			result = false;
		}

		return result;
	}
	
	/// <summary>
	/// Afterwards findByMapId returns null and isExistByMapId returns false until initTable runs
	/// again. The record array is left as it is, and a second call does nothing because the
	/// dictionary is already null.
	/// </summary>
	public void destroyTable()
	{
		if( _mapIdToDataTbl != null ) {
			_mapIdToDataTbl.Clear();
			_mapIdToDataTbl	= null;
		}
	}
	
	/// <summary>
	/// Returns null for a missing array, for an index that isValidIndex rejects, and also for a
	/// null element stored at an accepted index.
	/// </summary>
	public GPMapInfoData getGPMapInfoData( int idx )
	{
		if( _gpMapInfoDatas == null || ! _gpMapInfoDatas.isValidIndex( idx ) ) {
			return null;
		}
		return _gpMapInfoDatas[idx];
	}
	
	/// <summary>
	/// Only the record array is copied into the new instance and its lookup dictionary is not
	/// built, so call initTable on the result before using findByMapId or isExistByMapId on it.
	/// </summary>
	public override GPMapInfoDataTable clone()
	{
		GPMapInfoDataTable	scriptableObject	= ScriptableObject.CreateInstance<GPMapInfoDataTable>();
		scriptableObject._gpMapInfoDatas		= cloneGPMapInfoData();
		return scriptableObject;
	}
	
	/// <summary>
	/// 指定のマップIDの情報を探す
	/// </summary>
	public GPMapInfoData findByMapId( byte mapId )
	{
		byte key	= createMapIdToDataTblKey( mapId );
		GPMapInfoData	ret	= null;
		// Gives null both when the dictionary has not been built or was destroyed and when no
		// record has this ID.
		if( _mapIdToDataTbl == null || ! _mapIdToDataTbl.TryGetValue( key, out ret ) ) {
			return null;
		}
		return ret;
	}

	/// <summary>
	/// 指定のマップIDの情報が存在するかどうか
	/// </summary>
	public bool isExistByMapId( byte mapId )
	{
		byte key	= createMapIdToDataTblKey( mapId );
		return _mapIdToDataTbl != null && _mapIdToDataTbl.ContainsKey( key );
	}

	/// <summary>
	/// GPマップ情報の複製  
	/// </summary>
	private GPMapInfoData[] cloneGPMapInfoData()
	{
		// An empty or missing array yields null rather than a zero-length array, so a clone of an
		// empty table also reports a count of 0 and its initTable returns false.
		int		cnt	= gpMapInfoDataCount;
		if ( cnt <= 0 )
			return null;

		GPMapInfoData[]	cloned	= new GPMapInfoData[cnt];
		for ( int i = 0 ; i < cnt ; i++ )
		{
			GPMapInfoData	m	= getGPMapInfoData( i );
			// A null entry stays null in the copy at the same index, so positions in the clone
			// match the original one for one.
			if ( m == null )
			{
				continue;
			}
			cloned[i]	= m.clone();
		}
		return cloned;
	}
	
	/// <summary>
	/// 引き値テーブルの初期化
	/// </summary>
	private bool initMapIdToDataTbl()
	{
		// Returns before touching the dictionary, so a lookup built by an earlier call stays as it
		// was.
		if( _gpMapInfoDatas == null ) {
			return false;
		}

		if( _mapIdToDataTbl == null ) {
			_mapIdToDataTbl	= new Dictionary<byte, GPMapInfoData>();
		} else {
			_mapIdToDataTbl.Clear();
		}
		
		for( int idx = 0; idx < gpMapInfoDataCount; idx++ ) {
			GPMapInfoData	gpMapInfoData	= getGPMapInfoData( idx );
			if( gpMapInfoData == null ) {
				continue;
			}
			
			byte	key	= createMapIdToDataTblKey( gpMapInfoData.mapId );

			// 同一のキーがあったら、
			// 動作を停止するのもアリだけど
			// 動かし続けながら、先に登録したのを残して、後に登録したのを破棄する
			if( _mapIdToDataTbl.ContainsKey( key ) ) {
				// この場合、SVN未登録の時点でデバッガを稼働しておいて
				// 不整合発生時に実際に怪しいインデックスに到達しているかどうか見る
				continue;
			}
			
			// Dictionary.Add throws on an existing key, and the ContainsKey check above prevents
			// that. Example: if the records at indices 0 and 3 both have mapId 5, findByMapId(5)
			// returns the record at index 0, and the one at index 3 can be reached only through
			// getGPMapInfoData(3).
			_mapIdToDataTbl.Add( key, gpMapInfoData );
		}
		return true;
	}
	
	/// <summary>
	/// GPマップ情報データテーブルに問い合わせるキーの生成
	/// </summary>
	private byte createMapIdToDataTblKey( byte mapId )
	{
		// The key is the map ID unchanged, so there are at most 256 distinct keys (0 to 255). Both
		// building and lookup call this method, so a change to the key here affects both together.
		return mapId;
	}
}
