using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エクセルデータテーブル -> ストーリーフロー管理.
/// </summary>
public class StoryFlowDataTable : AbstractExcelData<StoryFlowDataTable> {
	/// <summary>
	/// Serialized rows in export order; getStoryFlowData indexes into this array directly.
	/// </summary>
	[SerializeField] private StoryFlowData[] _storyFlowDatas = null;
	/// <summary>
	/// Built by initTable and not copied by clone; until it is built, every lookup on the table
	/// returns null or false.
	/// </summary>
	private Dictionary<int, StoryFlowData> _storyFlowIdToDataTbl = null;

	/// <summary>
	/// ストーリーフローデータの数を返す.
	/// </summary>
	public int storyFlowDataCount {	
		get {
			return (_storyFlowDatas == null)? 0 : _storyFlowDatas.Length;
		}
	}

	/// <summary>
	/// テーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if テーブルの初期化処理 の場合 is inited; otherwise, <c>false</c>.</returns>
	public bool initTable() {
		bool ret = true;
		// Fails only when the row array is missing; an empty array still succeeds with an empty
		// lookup.
		if(!this.initStoryFlowIdToDataTbl()) {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// テーブルの削除処理.
	/// </summary>
	public void destroyTable() {
		// Drops only the lookup; the rows are kept for a later initTable.
		if(_storyFlowIdToDataTbl != null) {
			_storyFlowIdToDataTbl.Clear();
			_storyFlowIdToDataTbl = null;
		}
	}

	/// <summary>
	/// ストーリーフローデータの取得.
	/// </summary>
	/// <returns>ストーリーフローデータ.</returns>
	/// <param name="idx">the index.</param>
	public StoryFlowData getStoryFlowData(int idx) {
		return (_storyFlowDatas == null || !_storyFlowDatas.isValidIndex(idx))? null : _storyFlowDatas[idx];
	}

	/// <summary>
	/// EXCELデータを複製して取得する.
	/// </summary>
	public override StoryFlowDataTable clone() {
		// The clone has its own row objects but no ID lookup until initTable runs on it.
		StoryFlowDataTable ret = ScriptableObject.CreateInstance<StoryFlowDataTable>();
		ret._storyFlowDatas = this.cloneStoryFlowData();
		return ret;
	}

	/// <summary>
	/// ストーリーフローIDからストーリーフローデータを取得する.
	/// </summary>
	/// <returns>ストーリーフローデータ.</returns>
	/// <param name="storyFlowId">ストーリーフローID.</param>
	public StoryFlowData findByStoryFlowId(int storyFlowId) {
		int key = this.createStoryFlowIdToDataTblKey(storyFlowId);
		StoryFlowData ret = null;
		if(_storyFlowIdToDataTbl == null || !_storyFlowIdToDataTbl.TryGetValue(key, out ret)) {
			// 該当無し.
			return null;
		}
		// 変数retに値設定済み.
		return ret;
	}

	/// <summary>
	/// ストーリーフローIDにてストーリーフローデータが存在するかどうか.
	/// </summary>
	/// <returns><c>true</c> if ストーリーフローIDにてストーリーフローデータが存在 the specified storyFlowId; otherwise, <c>false</c>.</returns>
	/// <param name="storyFlowId">ストーリーフローID.</param>
	public bool isExistByStoryFlowId(int storyFlowId) {
		int key = this.createStoryFlowIdToDataTblKey(storyFlowId);
		return (_storyFlowIdToDataTbl != null && _storyFlowIdToDataTbl.ContainsKey(key));
	}
	
	/// <summary>
	/// ストーリーフローデータを複製して取得する.
	/// </summary>
	private StoryFlowData[] cloneStoryFlowData() {
		int storyFlowDataCount = this.storyFlowDataCount;
		// No rows clone to null rather than to an empty array.
		if(storyFlowDataCount <= 0) {
			return null;
		}
		StoryFlowData[] storyFlowDatas = new StoryFlowData[storyFlowDataCount];
		for(int i = 0; i < storyFlowDataCount; i++) {
			StoryFlowData storyFlowData = this.getStoryFlowData(i);
			// A null slot is left null to keep indexes aligned.
			if(storyFlowData == null) {
				continue;
			}
			storyFlowDatas[i] = storyFlowData.clone();
		}
		return storyFlowDatas;
	}

	/// <summary>
	/// ストーリーフローIDとストーリーフローデータのテーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if  the inited; otherwise, <c>false</c>.</returns>
	private bool initStoryFlowIdToDataTbl() {
		if(_storyFlowDatas == null) {
			return false;
		}
		// Reused and cleared so repeated initTable calls do not keep stale IDs.
		if(_storyFlowIdToDataTbl == null) {
			_storyFlowIdToDataTbl = new Dictionary<int, StoryFlowData>();
		}
		else {
			_storyFlowIdToDataTbl.Clear();
		}
		for(int i = 0; i < this.storyFlowDataCount; i++) {
			StoryFlowData storyFlowData = this.getStoryFlowData(i);
			if(storyFlowData == null) {
				continue;
			}
			int key = this.createStoryFlowIdToDataTblKey(storyFlowData.storyFlowId);
			// Any int is a valid key, 0 included; when IDs repeat, the first row in array order is
			// kept.
			if(_storyFlowIdToDataTbl.ContainsKey(key)) {
				continue;
			}
			_storyFlowIdToDataTbl.Add(key, storyFlowData);
		}
		return true;
	}

	/// <summary>
	/// ストーリーフローIDとストーリーフローデータのテーブルに使用するキーを作成する.
	/// </summary>
	/// <returns>The story flow identifier to data table key.</returns>
	/// <param name="storyFlowId">ストーリーフローID.</param>
	private int createStoryFlowIdToDataTblKey(int storyFlowId) {
		// Identity mapping, kept as one place to change if the key ever needs more fields.
		return storyFlowId;
	}

	/// <summary>
	/// ストーリーフローデータのデータを持つだけのクラス.
	/// </summary>
	[Serializable]
	public class StoryFlowData {
		[SerializeField] private int _storyFlowId = 0;
		[SerializeField] private StoryFlowTypedef.EVENT_TYPE _eventType;
		[SerializeField] private byte _worldId = 0;
		[SerializeField] private byte _stageId = 0;
		[SerializeField] private string _movieKey = string.Empty;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public StoryFlowData() {
		}

		/// <summary>
		/// Used by clone; every field is a value type or an immutable string.
		/// </summary>
		public StoryFlowData(	int storyFlowId, StoryFlowTypedef.EVENT_TYPE eventType, byte worldId, byte stageId, string movieKey ) {
			_storyFlowId = storyFlowId;
			_eventType = eventType;
			_worldId = worldId;
			_stageId = stageId;
			_movieKey = movieKey;
		}

		/// <summary>
		/// ストーリーフローIDを取得する.
		/// </summary>
		/// <value>ストーリーフローID.</value>
		public int storyFlowId {
			get {
				return _storyFlowId;
			}
		}

		/// <summary>
		/// イベントタイプを取得する.
		/// </summary>
		/// <value>イベントタイプ.</value>
		public StoryFlowTypedef.EVENT_TYPE eventType {
			get {
				return _eventType;
			}
		}

		/// <summary>
		/// ワールドIDを取得する.
		/// </summary>
		/// <value>ワールドID.</value>
		public byte worldId {
			get {
				return _worldId;
			}
		}

		/// <summary>
		/// ステージIDを取得する.
		/// </summary>
		/// <value>ステージID.</value>
		public byte stageId {
			get {
				return _stageId;
			}
		}

		/// <summary>
		/// ムービーキーを取得する.
		/// </summary>
		/// <value>ムービーキー.</value>
		public string movieKey {	
			get {
				return _movieKey;
			}
		}

		/// <summary>
		/// ストーリーフローデータを複製して取得する.
		/// </summary>
		/// <returns>The clone story flow data.</returns>
		public StoryFlowData clone() {
			return new StoryFlowData(_storyFlowId, _eventType, _worldId, _stageId, _movieKey);
		}
	}
}
