/*
 * Holds the serialized story reward rows and indexes them by the combination of world ID, stage ID
 * and world-stage reward ID. initTable fills a string-keyed dictionary from the array, the find
 * and exists methods look rows up through it, and destroyTable drops it; until initTable succeeds,
 * every lookup reports no match. clone copies only the row array into a new ScriptableObject, so
 * the copy needs its own initTable call before lookups work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エクセルデータテーブル -> ストーリー達成報酬情報.
/// </summary>
public class StoryRewardDataTable : AbstractExcelData<StoryRewardDataTable> {
	[SerializeField] private StoryRewardData[] _storyRewardDatas = null;
	/// <summary>
	/// Built by initTable and released by destroyTable; as a private field without SerializeField
	/// it is not serialized, so it is null after load until initTable runs.
	/// </summary>
	private Dictionary<string, StoryRewardData> _worldIdAndStageIdAndRewardIdToDataTbl = null;

	/// <summary>
	/// ストーリー達成報酬情報データの数を返す.
	/// </summary>
	public int storyRewardDataCount {	
		get {
			return (_storyRewardDatas == null)? 0 : _storyRewardDatas.Length;
		}
	}

	/// <summary>
	/// テーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if テーブルの初期化処理 の場合 is inited; otherwise, <c>false</c>.</returns>
	public bool initTable() {
		bool ret = true;
		// Returns false only when the serialized array is null; an empty array still succeeds and
		// yields an empty table.
		if(!this.initWorldIdAndStageIdAndRewardIdToDataTbl()) {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// テーブルの削除処理.
	/// </summary>
	public void destroyTable() {
		if(_worldIdAndStageIdAndRewardIdToDataTbl != null) {
			// After this, find returns null and exists returns false until initTable is called
			// again.
			_worldIdAndStageIdAndRewardIdToDataTbl.Clear();
			_worldIdAndStageIdAndRewardIdToDataTbl = null;
		}
	}

	/// <summary>
	/// ストーリー達成報酬情報データの取得.
	/// </summary>
	/// <returns>ストーリー達成報酬情報データ.</returns>
	/// <param name="idx">the index.</param>
	public StoryRewardData getStoryRewardData(int idx) {
		return (_storyRewardDatas == null || !_storyRewardDatas.isValidIndex(idx))? null : _storyRewardDatas[idx];
	}

	/// <summary>
	/// EXCELデータを複製して取得する.
	/// </summary>
	public override StoryRewardDataTable clone() {
		StoryRewardDataTable ret = ScriptableObject.CreateInstance<StoryRewardDataTable>();
		ret._storyRewardDatas = this.cloneStoryRewardData();
		return ret;
	}

	/// <summary>
	/// ワールドIDとステージIDとワールドステージ達成IDからストーリー達成報酬情報データを取得する.
	/// </summary>
	/// <returns>ストーリー達成報酬情報データ.</returns>
	/// <param name="worldId">ワールドID.</param>
	/// <param name="stageId">ステージID.</param>
	/// <param name="worldStageRewardId">ワールドステージ達成ID.</param>
	public StoryRewardData findByWorldIdAndStageIdAndWorldStageRewardId(uint worldId, uint stageId, uint worldStageRewardId) {
		string key = this.createWorldIdAndStageIdAndRewardIdToDataTblKey(worldId, stageId, worldStageRewardId);
		StoryRewardData ret = null;
		// Null is returned both when the table has not been built and when the key is absent, so a
		// null result does not tell the two apart.
		if(_worldIdAndStageIdAndRewardIdToDataTbl == null || !_worldIdAndStageIdAndRewardIdToDataTbl.TryGetValue(key, out ret)) {
			// 該当無し.
			return null;
		}
		// 変数retに値設定済み.
		return ret;
	}

	/// <summary>
	/// ワールドIDとステージIDとワールドステージ達成IDからストーリー達成報酬情報データが存在するかどうか.
	/// </summary>
	/// <returns><c>true</c> if ワールドIDとステージIDとワールドステージ達成IDからストーリー達成報酬情報データが存在 the specified worldId stageId worldStageRewardId; otherwise, <c>false</c>.</returns>
	/// <param name="worldId">ワールドID.</param>
	/// <param name="stageId">ステージID.</param>
	/// <param name="worldStageRewardId">ワールドステージ達成ID.</param>
	public bool isExistByWorldIdAndStageIdAndWorldStageRewardId(uint worldId, uint stageId, uint worldStageRewardId) {
		string key = this.createWorldIdAndStageIdAndRewardIdToDataTblKey(worldId, stageId, worldStageRewardId);
		// Uses the same key builder as initTable, so a triple matches only when all three IDs
		// equal those of an indexed row.
		return (_worldIdAndStageIdAndRewardIdToDataTbl != null && _worldIdAndStageIdAndRewardIdToDataTbl.ContainsKey(key));
	}
	
	/// <summary>
	/// ストーリー達成報酬情報データを複製して取得する.
	/// </summary>
	private StoryRewardData[] cloneStoryRewardData() {
		int storyRewardDataCount = this.storyRewardDataCount;
		// A null or empty source clones to null, which makes the copy's initTable return false.
		if(storyRewardDataCount <= 0) {
			return null;
		}
		StoryRewardData[] storyRewardDatas = new StoryRewardData[storyRewardDataCount];
		for(int i = 0; i < storyRewardDataCount; i++) {
			StoryRewardData storyRewardData = this.getStoryRewardData(i);
			if(storyRewardData == null) {
				continue;
			}
			// StoryRewardData.clone passes the same targetWorldIds array to the new object, so
			// source and copy share that array.
			storyRewardDatas[i] = storyRewardData.clone();
		}
		return storyRewardDatas;
	}

	/// <summary>
	/// ワールドIDとステージIDとワールドステージ達成IDとストーリー達成報酬情報データのテーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if  the inited; otherwise, <c>false</c>.</returns>
	private bool initWorldIdAndStageIdAndRewardIdToDataTbl() {
		if(_storyRewardDatas == null) {
			return false;
		}
		// Reuses an existing dictionary after clearing it, so calling initTable twice rebuilds the
		// index from scratch rather than adding to it.
		if(_worldIdAndStageIdAndRewardIdToDataTbl == null) {
			_worldIdAndStageIdAndRewardIdToDataTbl = new Dictionary<string, StoryRewardData>();
		}
		else {
			_worldIdAndStageIdAndRewardIdToDataTbl.Clear();
		}
		for(int i = 0; i < this.storyRewardDataCount; i++) {
			StoryRewardData storyRewardData = this.getStoryRewardData(i);
			if(storyRewardData == null) {
				continue;
			}
			string key = this.createWorldIdAndStageIdAndRewardIdToDataTblKey(storyRewardData.worldId, storyRewardData.stageId, storyRewardData.worldStageRewardId);
			if(string.IsNullOrEmpty(key)) {
				continue;
			}
			// When two rows share the same three IDs, the one with the lower array index is kept
			// and later ones are skipped without notice.
			if(_worldIdAndStageIdAndRewardIdToDataTbl.ContainsKey(key)) {
				continue;
			}
			_worldIdAndStageIdAndRewardIdToDataTbl.Add(key, storyRewardData);
		}
		return true;
	}

	/// <summary>
	/// ワールドIDとステージIDとワールドステージ達成IDとストーリー達成報酬情報データのテーブルに使用するキーを作成する.
	/// </summary>
	/// <returns>The world identifier and stage identifier and reward identifier to data table key.</returns>
	/// <param name="worldId">ワールドID.</param>
	/// <param name="stageId">ステージID.</param>
	/// <param name="worldStageRewardId">ワールドステージ達成ID.</param>
	private string createWorldIdAndStageIdAndRewardIdToDataTblKey(uint worldId, uint stageId, uint worldStageRewardId) {
		// Joins the three IDs in decimal with underscores, e.g. world 1, stage 2, reward 3 gives
		// "1_2_3"; since decimal digits never contain an underscore, triples such as (1,23,4) and
		// (12,3,4) give distinct keys "1_23_4" and "12_3_4".
		return worldId.ToString() + "_" + stageId.ToString() + "_" + worldStageRewardId.ToString();
	}

	/// <summary>
	/// ストーリー達成報酬情報データのデータを持つだけのクラス.
	/// </summary>
	[Serializable]
	public class StoryRewardData {
		[SerializeField] private uint _worldId = 0;
		[SerializeField] private uint _stageId = 0;
		[SerializeField] private uint _worldStageRewardId = 0;	// ストーリ報酬詳細情報表のstory_reward_idと混乱の恐れから
		[SerializeField] private StoryRewardTypedef.CONDITION _condition;
		[SerializeField] private int[] _targetWorldIds = null;
		[SerializeField] private StoryRewardTypedef.REWARD_TYPE _rewardType;
		[SerializeField] private int _rewardVal = 0;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public StoryRewardData() {
		}

		/// <summary>
		/// Stores the targetWorldIds reference as given, without copying the array.
		/// </summary>
		public StoryRewardData(	uint worldId, uint stageId, uint worldStageRewardId, StoryRewardTypedef.CONDITION condition, int[] targetWorldIds
							  , StoryRewardTypedef.REWARD_TYPE rewardType, int rewardVal ) {
			_worldId = worldId;
			_stageId = stageId;
			_worldStageRewardId = worldStageRewardId;
			_condition = condition;
			_targetWorldIds = targetWorldIds;
			_rewardType = rewardType;
			_rewardVal = rewardVal;
		}

		/// <summary>
		/// ワールドIDを取得する.
		/// </summary>
		/// <value>ワールドID.</value>
		public uint worldId {
			get {
				return _worldId;
			}
		}

		/// <summary>
		/// ステージIDを取得する.
		/// </summary>
		/// <value>ステージID.</value>
		public uint stageId {
			get {
				return _stageId;
			}
		}

		/// <summary>
		/// ワールドステージ達成IDを取得する.
		/// </summary>
		/// <value>ワールドステージ達成ID.</value>
		public uint worldStageRewardId {
			get {
				return _worldStageRewardId;
			}
		}

		/// <summary>
		/// 条件を取得する.
		/// </summary>
		/// <value>条件.</value>
		public StoryRewardTypedef.CONDITION condition {	
			get {
				return _condition;
			}
		}

		/// <summary>
		/// 対象ワールド群を取得する.
		/// </summary>
		/// <value>対象ワールド群.</value>
		public int[] targetWorldIds {	
			get {
				return _targetWorldIds;
			}
		}

		/// <summary>
		/// タイプを取得する.
		/// </summary>
		/// <value>タイプ.</value>
		public StoryRewardTypedef.REWARD_TYPE rewardType {
			get {
				return _rewardType;
			}
		}

		/// <summary>
		/// 報酬値を取得する.
		/// </summary>
		/// <value>報酬値.</value>
		public int rewardVal {
			get {
				return _rewardVal;
			}
		}

		/// <summary>
		/// ストーリー達成報酬情報データを複製して取得する.
		/// </summary>
		/// <returns>The clone story reward data.</returns>
		public StoryRewardData clone() {
			return new StoryRewardData(_worldId, _stageId, _worldStageRewardId, _condition, _targetWorldIds
									  , _rewardType, _rewardVal );
		}
	}
}
