/*
 * Serialized table of story stages, each entry holding world and stage IDs, display and goal
 * settings, and asset names for map, environment, music, camera parameters and boss. Entries are
 * read by position, or by stage ID once initTable has filled a byte-keyed dictionary. destroyTable
 * drops that dictionary but keeps the entries. clone copies the entries into a new instance
 * without building its dictionary, so initTable must run on the copy before findByStageId or
 * isExistByStageId can succeed.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoryMapInfoDataTable : AbstractExcelData<StoryMapInfoDataTable>
{
	[System.Serializable]
	public class StoryMapInfoData
	{
		/// <summary>
		/// Stored per entry but not part of the lookup key; only _stageId is used for that.
		/// </summary>
		[SerializeField]
		private byte _worldId;
		/// <summary>
		/// The sole lookup key, covering all 256 byte values including 0.
		/// </summary>
		[SerializeField]
		private byte _stageId;
		[SerializeField]
		private string _dispName = string.Empty;
		[SerializeField]
		private StoryMapInfoTypedef.GOAL_TYPE _goalType;
		[SerializeField]
		private StoryMapInfoTypedef.OPEN_GOAL_TYPE _openGoalType;
		/// <summary>
		/// Kept as raw text whatever _openGoalType is; nothing here parses it.
		/// </summary>
		[SerializeField]
		private string _openGoalVal = string.Empty;
		[SerializeField]
		private string _dispOpenGoalType = string.Empty;
		[SerializeField]
		private string _mapPackName = string.Empty;
		[SerializeField]
		private string _mapFileName = string.Empty;
		[SerializeField]
		private string _envPackName = string.Empty;
		[SerializeField]
		private string _envFileName = string.Empty;
		[SerializeField]
		private string _normalBgmPackName = string.Empty;
		[SerializeField]
		private string _normalBgmFileName = string.Empty;
		[SerializeField]
		private string _pinchBgmPackName = string.Empty;
		[SerializeField]
		private string _pinchBgmFileName = string.Empty;
		[SerializeField]
		private string[] _normalCameraParamNames;
		/// <summary>
		/// Not checked against the length of _normalCameraParamNames anywhere in this class.
		/// </summary>
		[SerializeField]
		private int _defaultCameraParamIndex;
		[SerializeField]
		private string _resultCameraParamName = string.Empty;
		[SerializeField]
		private StoryMapInfoTypedef.APPEAR_BOSS_TYPE _appearBossType;
		[SerializeField]
		private string _bossPackName = string.Empty;
		[SerializeField]
		private string _bossFileName = string.Empty;
		[SerializeField]
		private string _bossNameKey = string.Empty;

		public StoryMapInfoData()
		{
		}

		/// <summary>
		/// Arguments are assigned by position in field order. Runs of adjacent string parameters
		/// mean a swapped pair compiles without error, and clone depends on this exact order.
		/// </summary>
		public StoryMapInfoData(	byte									worldId,
									byte									stageId,
									string									dispName,
									StoryMapInfoTypedef.GOAL_TYPE			goalType,
									StoryMapInfoTypedef.OPEN_GOAL_TYPE		openGoalType,
									string									openGoalVal,
									string									dispOpenGoalType,
									string									mapPackName,
									string									mapFileName,
									string									envPackName,
									string									envFileName,
									string									normalBgmPackName,
									string									normalBgmFileName,
									string									pinchBgmPackName,
									string									pinchBgmFileName,
									string[]								normalCameraParamNames,
									int										defaultCameraParamIndex,
									string									resultCameraParamName,
									StoryMapInfoTypedef.APPEAR_BOSS_TYPE	appearBossType,
									string									bossPackName,
									string									bossFileName,
									string									bossNameKey
								)
		{
			_worldId						= worldId;
			_stageId						= stageId;
			_dispName						= dispName;
			_goalType						= goalType;
			_openGoalType					= openGoalType;
			_openGoalVal					= openGoalVal;
			_dispOpenGoalType				= dispOpenGoalType;
			_mapPackName					= mapPackName;
			_mapFileName					= mapFileName;
			_envPackName					= envPackName;
			_envFileName					= envFileName;
			_normalBgmPackName				= normalBgmPackName;
			_normalBgmFileName				= normalBgmFileName;
			_pinchBgmPackName				= pinchBgmPackName;
			_pinchBgmFileName				= pinchBgmFileName;
			_normalCameraParamNames			= normalCameraParamNames;
			_defaultCameraParamIndex		= defaultCameraParamIndex;
			_resultCameraParamName			= resultCameraParamName;
			_appearBossType					= appearBossType;
			_bossPackName					= bossPackName;
			_bossFileName					= bossFileName;
			_bossNameKey					= bossNameKey;
		}

		public byte worldId {
			get {
				return _worldId;
			}
		}
		public byte stageId {
			get {
				return _stageId;
			}
		}
		public string dispName {
			get {
				return _dispName;
			}
		}
		public StoryMapInfoTypedef.GOAL_TYPE goalType {
			get {
				return _goalType;
			}
		}
		public StoryMapInfoTypedef.OPEN_GOAL_TYPE openGoalType {
			get {
				return _openGoalType;
			}
		}
		public string openGoalVal {
			get {
				return _openGoalVal;
			}
		}
		public string dispOpenGoalType {
			get {
				return _dispOpenGoalType;
			}
		}
		public string mapPackName {
			get {
				return _mapPackName;
			}
		}
		public string mapFileName {
			get {
				return _mapFileName;
			}
		}
		public string envPackName {
			get {
				return _envPackName;
			}
		}
		public string envFileName {
			get {
				return _envFileName;
			}
		}
		public string normalBgmPackName {
			get {
				return _normalBgmPackName;
			}
		}
		public string normalBgmFileName {
			get {
				return _normalBgmFileName;
			}
		}
		public string pinchBgmPackName {
			get {
				return _pinchBgmPackName;
			}
		}
		public string pinchBgmFileName {
			get {
				return _pinchBgmFileName;
			}
		}
		/// <summary>
		/// Hands out the stored array itself, so writing into it also affects any clone sharing the
		/// array.
		/// </summary>
		public string[] normalCameraParamNames {
			get {
				return _normalCameraParamNames;
			}
		}
		public int defaultCameraParamIndex {
			get {
				return _defaultCameraParamIndex;
			}
		}
		public string resultCameraParamName {
			get {
				return _resultCameraParamName;
			}
		}
		public StoryMapInfoTypedef.APPEAR_BOSS_TYPE appearBossType {
			get {
				return _appearBossType;
			}
		}
		public string bossPackName {
			get {
				return _bossPackName;
			}
		}
		public string bossFileName {
			get {
				return _bossFileName;
			}
		}
		public string bossNameKey {
			get {
				return _bossNameKey;
			}
		}

		// 複製
		public StoryMapInfoData clone()
		{
			// Strings, enums and numbers are passed as they are; the camera-name array is shared
			// by reference rather than duplicated. Any new field must be added to the constructor
			// and here as well.
			return	new StoryMapInfoData(	_worldId,
											_stageId,
											_dispName,
											_goalType,
											_openGoalType,
											_openGoalVal,
											_dispOpenGoalType,
											_mapPackName,
											_mapFileName,
											_envPackName,
											_envFileName,
											_normalBgmPackName,
											_normalBgmFileName,
											_pinchBgmPackName,
											_pinchBgmFileName,
											_normalCameraParamNames,
											_defaultCameraParamIndex,
											_resultCameraParamName,
											_appearBossType,
											_bossPackName,
											_bossFileName,
											_bossNameKey
										);
		}
	}

	[SerializeField]
	private StoryMapInfoDataTable.StoryMapInfoData[]	_storyMapInfoDatas;

	//検索用テーブル関連
	private Dictionary<byte, StoryMapInfoDataTable.StoryMapInfoData>	_stageIdToDataTbl	= null;


	public StoryMapInfoDataTable()
	{
	}

	// StoryMapInfoDataの数
	public int storyMapInfoDataCount
	{
		get
		{
			return	(_storyMapInfoDatas == null) ? 0 : _storyMapInfoDatas.Length;
		}
	}

	/// <summary>
	/// パラメーターテーブルを初期化する
	/// </summary>
	/// <returns>テーブル初期化を成功したらtrue、失敗したらfalse</returns>
	public bool	initTable( ) {

		bool ret = true;

		// Fails only when the entry array is null; an empty array yields an empty dictionary and
		// returns true.
		if( !initStageIdToDataTbl() ) {
			ret = false;
		}
		
		return	ret;
	}

	/// <summary>
	/// パラメーターテーブルを破棄する
	/// </summary>
	public void	destroyTable( ) {
		// After this, stage-ID lookups miss until initTable runs again; entries stay reachable by
		// index.
		if( _stageIdToDataTbl != null ) {
			_stageIdToDataTbl.Clear();
			_stageIdToDataTbl = null;
		}
	}

	// StoryMapInfoDataを取得
	public StoryMapInfoDataTable.StoryMapInfoData getStoryMapInfoData( int idx )
	{
		if( _storyMapInfoDatas == null || !(_storyMapInfoDatas.isValidIndex( idx ) ) ) {
			return	null;
		}

		return	_storyMapInfoDatas[idx];
	}

	// 複製
	public override StoryMapInfoDataTable clone()
	{
		// Only the entry array is copied into the new ScriptableObject; the copy's dictionary
		// starts null.
		StoryMapInfoDataTable	d = StoryMapInfoDataTable.CreateInstance<StoryMapInfoDataTable>();

		d._storyMapInfoDatas = cloneStoryMapInfoData();
		
		return	d;
	}

	/// <summary>
	/// ステージIDでStoryMapInfoDataを探す
	/// </summary>
	/// <param name="stageId">Stage identifier.</param>
	public StoryMapInfoDataTable.StoryMapInfoData findByStageId( byte stageId ) {
		byte									key;
		StoryMapInfoDataTable.StoryMapInfoData	data = null;

		// No empty-key guard is needed because the key is a byte, and every value, including 0, is
		// a valid key.
		key = createStageIdToDataTblKey( stageId );

		// A missing table and a missing stage both return null, so callers cannot tell them apart.
		if( _stageIdToDataTbl == null || !_stageIdToDataTbl.TryGetValue( key, out data ) ) {
			return null;
		}

		return data;
	}

	public bool isExistByStageId( byte stageId ) {
		byte key;

		key = createStageIdToDataTblKey( stageId );

		// Same rules as findByStageId, without returning the entry.
		return	( _stageIdToDataTbl != null && _stageIdToDataTbl.ContainsKey( key ) );
	}

	private StoryMapInfoDataTable.StoryMapInfoData[] cloneStoryMapInfoData()
	{
		int	cnt = storyMapInfoDataCount;

		// A null or empty array gives the copy a null array.
		if( cnt <= 0 ) {
			return	null;
		}

		StoryMapInfoDataTable.StoryMapInfoData[]	datas = new StoryMapInfoDataTable.StoryMapInfoData[cnt];

		for( int i = 0 ; i < cnt ; i++ ) {

			StoryMapInfoDataTable.StoryMapInfoData	n = getStoryMapInfoData(i);

			// Null entries stay as null slots, so indices in the copy match the source.
			if( n == null ) {
				continue;
			}

			datas[i] = n.clone();
		}

		return	datas;
	}

	/// <summary>
	/// ステージIDでStoryMapInfoDataを探すテーブルを初期化
	/// </summary>
	/// <returns><c>true</c>, if stage identifier to data table was initialized, <c>false</c> otherwise.</returns>
	private bool	initStageIdToDataTbl() {

		if( _storyMapInfoDatas == null ) {
			return false;
		}
		if( _stageIdToDataTbl == null ) {
			_stageIdToDataTbl = new Dictionary<byte, StoryMapInfoDataTable.StoryMapInfoData>();
		} else {
			// Clearing drops stage IDs from a previous build that no longer appear in the entries.
			_stageIdToDataTbl.Clear();
		}

		for( int i = 0 ; i < storyMapInfoDataCount ; i++ ) {

			StoryMapInfoDataTable.StoryMapInfoData	s = getStoryMapInfoData(i);

			if( s == null ) {
				continue;
			}

			// Only stageId forms the key, so entries from different worlds sharing a stage ID
			// collide, and the earliest wins. For example, world 1 stage 3 at index 0 and world 2
			// stage 3 at index 5 leave key 3 mapped to index 0, and index 5 is reachable only by
			// position.
			byte key = createStageIdToDataTblKey( s.stageId );

			if( _stageIdToDataTbl.ContainsKey( key ) ) {
				continue;
			}

			_stageIdToDataTbl.Add( key, s );
		}

		return	true;
	}

	/// <summary>
	/// ステージIDでStoryMapInfoDataを探すテーブルのKey生成処理
	/// </summary>
	/// <returns>Key</returns>
	/// <param name="stageId">Stage identifier.</param>
	private byte	createStageIdToDataTblKey( byte stageId ) {
		// Returns the stage ID unchanged, but building and searching both go through here, so any
		// change to the key format applies to both sides at once.
		return stageId;
	}
}
