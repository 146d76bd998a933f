/*
 * Holds NPC AI settings per character and rule type. Each serialized record carries four path
 * strings for team leaders and team members, in normal and respawn variants. initTable indexes the
 * records in a dictionary under a composite string key made from the character key and the rule
 * type. findByCharaKeyAndRuleType and isExistByCharaKeyAndRuleType then query that dictionary, and
 * they find nothing before initTable or after destroyTable. clone copies the records into a new
 * table whose dictionary must be built by its own initTable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPCharacterNpcAiInfoDataTable : AbstractExcelData<GPCharacterNpcAiInfoDataTable> {

	// =====================================================
	/*
	 * const
	 */

	// =====================================================
	/*
	 * enum & class
	 */

	[Serializable]
	public class GPCharacterNpcAiInfoData {
		// =========================================================
		/*
		 * const
		 */


		// =========================================================
		/*
		 * private
		 */

		// キャライベントQキー名
		[SerializeField]
		private string _charaKey = string.Empty;

		// ルールタイプ
		[SerializeField]
		private GPMapInfoTypedef.RULE_TYPE _ruleType = GPMapInfoTypedef.RULE_TYPE.BATTLE;

		// チームリーダープレイヤーAIパス
		[SerializeField]
		private string _teamLeaderPlayerAiPath = string.Empty;

		// チームリーダープレイヤーリスポーンAIパス
		[SerializeField]
		private string _teamLeaderPlayerRespawnAiPath = string.Empty;

		// チームメンバープレイヤーAIパス
		[SerializeField]
		private string _teamMemberPlayerAiPath = string.Empty;

		// チームメンバープレイヤーリスポーンAIパス
		[SerializeField]
		private string _teamMemberPlayerRespawnAiPath = string.Empty;
		
		// =========================================================
		/*
		 * public
		 */

		// construct
		public GPCharacterNpcAiInfoData() {
		}
		/// <summary>
		/// Plain field copy that clone uses. All values are strings or an enum, so a clone shares
		/// nothing that can be changed in place.
		/// </summary>
		public GPCharacterNpcAiInfoData(
								string charaKey,
								GPMapInfoTypedef.RULE_TYPE ruleType,
								string teamLeaderPlayerAiPath, 
								string teamLeaderPlayerRespawnAiPath, 
								string teamMemberPlayerAiPath, 
								string teamMemberPlayerRespawnAiPath) {

			_charaKey = charaKey;
			_ruleType = ruleType;
			_teamLeaderPlayerAiPath = teamLeaderPlayerAiPath;
			_teamLeaderPlayerRespawnAiPath = teamLeaderPlayerRespawnAiPath;
			_teamMemberPlayerAiPath = teamMemberPlayerAiPath;
			_teamMemberPlayerRespawnAiPath = teamMemberPlayerRespawnAiPath;
		}

		// =========================================================
		/*
		 * 取得
		 */

		// キャライベントQキー名
		public string charaKey {
			get {
				return _charaKey;
			}
		}

		// ルールタイプ
		public GPMapInfoTypedef.RULE_TYPE ruleType {
			get {
				return _ruleType;
			}
		}

		// チームリーダープレイヤーAIパス
		public string teamLeaderPlayerAiPath {
			get {
				return _teamLeaderPlayerAiPath;
			}
		}

		// チームリーダープレイヤーリスポーンAIパス
		public string teamLeaderPlayerRespawnAiPath {
			get {
				return _teamLeaderPlayerRespawnAiPath;
			}
		}

		// チームメンバープレイヤーAIパス
		public string teamMemberPlayerAiPath {
			get {
				return _teamMemberPlayerAiPath;
			}
		}

		// チームメンバープレイヤーリスポーンAIパス
		public string teamMemberPlayerRespawnAiPath {
			get {
				return _teamMemberPlayerRespawnAiPath;
			}
		}

		// =========================================================
		/*
		 * クローン
		 */

		// クローンの生成
		public GPCharacterNpcAiInfoData clone() {
			return new GPCharacterNpcAiInfoData(
												_charaKey, 
												_ruleType,
												_teamLeaderPlayerAiPath, 
												_teamLeaderPlayerRespawnAiPath, 
												_teamMemberPlayerAiPath, 
												_teamMemberPlayerRespawnAiPath);
		}
	}
	
	// =====================================================
	/*
	 * serialize_field
	 */

	[SerializeField]
	private GPCharacterNpcAiInfoData[] _gpCharacterNpcAiInfoDatas;

	// =====================================================
	/*
	 * private
	 */

	private Dictionary<string, GPCharacterNpcAiInfoData> _charaKeyAndRuleTypeToDataTbl;//キャライベントQキー名とルールタイプ⇒変換テーブル

	// =====================================================
	/*
	 * 取得
	 */

	//GPキャラクターNPC-AI情報データ数
	public int gpCharacterNpcAiInfoDataCount {
		get {
			//NOTE: レンジ-for文禁止

			return (_gpCharacterNpcAiInfoDatas == null) ? 0 : _gpCharacterNpcAiInfoDatas.Length;
		}
	}

	// =====================================================
	/*
	 * propatiedd/method
	 */

	//初期化
	public bool initTable() {
		// Fails only when the record array is null. An empty array succeeds and leaves an empty
		// dictionary.
		bool isSuccessful = true;

		//キャライベントQキー名とルールタイプ⇒変換テーブルの初期化
		if (!initCharaKeyAndRuleTypeToDataTbl()) {
			isSuccessful = false;
		}

		return isSuccessful;
	}

	//変換テーブルの削除
	public void destroyTable() {
		// Afterwards both composite-key lookups return null or false until initTable runs again.
		if (_charaKeyAndRuleTypeToDataTbl != null) {
			_charaKeyAndRuleTypeToDataTbl.Clear();
			_charaKeyAndRuleTypeToDataTbl = null;
		}
	}
	
//GPキャラクターNPC-AI情報データ取得
	public GPCharacterNpcAiInfoData getGPCharacterNpcAiInfoData(int idx) {
		if (_gpCharacterNpcAiInfoDatas == null || !_gpCharacterNpcAiInfoDatas.isValidIndex(idx)) {
			return null;
		}

		return _gpCharacterNpcAiInfoDatas[idx];
	}

	// ディープコピー
	public override GPCharacterNpcAiInfoDataTable clone() {
		// Only the records are copied. The copy's _charaKeyAndRuleTypeToDataTbl stays null until
		// its own initTable is called.
		GPCharacterNpcAiInfoDataTable cloneData = GPCharacterNpcAiInfoDataTable.CreateInstance<GPCharacterNpcAiInfoDataTable>();
		cloneData._gpCharacterNpcAiInfoDatas = cloneGPCharacterNpcAiInfoData();

		return cloneData;
	}

	// 複合キーからデータを検索する
	public GPCharacterNpcAiInfoData findByCharaKeyAndRuleType(string charaKey, GPMapInfoTypedef.RULE_TYPE ruleType) {
		// An empty character key could never have been registered, so it is rejected before
		// building a key.
		if (string.IsNullOrEmpty(charaKey)) {
			return null;
		}

		string key = createCharaKeyAndRuleTypeToDataTblKey(charaKey, ruleType);

		GPCharacterNpcAiInfoData result = null;

		// A dictionary that was never built, or was destroyed, gives null rather than throwing.
		if (_charaKeyAndRuleTypeToDataTbl == null || !_charaKeyAndRuleTypeToDataTbl.TryGetValue(key, out result)) {
			return null;
		}

		return result;
	}

	// 複合キーからデータが存在するか
	public bool isExistByCharaKeyAndRuleType(string charaKey, GPMapInfoTypedef.RULE_TYPE ruleType) {
		if (string.IsNullOrEmpty(charaKey)) {
			return false;
		}

		string key = createCharaKeyAndRuleTypeToDataTblKey(charaKey, ruleType);

		return _charaKeyAndRuleTypeToDataTbl != null && _charaKeyAndRuleTypeToDataTbl.ContainsKey(key);
	}
	
	// ディープコピー
	GPCharacterNpcAiInfoData[] cloneGPCharacterNpcAiInfoData() {
		// Zero records produce null instead of an empty array, which makes the copy's initTable
		// return false.
		int count = gpCharacterNpcAiInfoDataCount;
		if (count <= 0) {
			return null;
		}

		GPCharacterNpcAiInfoData[] cloneDatas = new GPCharacterNpcAiInfoData[count];
		// Null source elements stay null at the same index, so index positions match between
		// source and copy.
		for (int i = 0; i < count; ++i) {
			GPCharacterNpcAiInfoData srcData = getGPCharacterNpcAiInfoData(i);
			if (srcData == null) {
				continue;
			}

			cloneDatas[i] = srcData.clone();
		}

		return cloneDatas;
	}

	// データ管理テーブル（複合キー）
	private bool initCharaKeyAndRuleTypeToDataTbl() {
		if (_gpCharacterNpcAiInfoDatas == null) {
			return false;
		}

		if (_charaKeyAndRuleTypeToDataTbl == null) {
			_charaKeyAndRuleTypeToDataTbl = new Dictionary<string, GPCharacterNpcAiInfoData>();
		} else {
			_charaKeyAndRuleTypeToDataTbl.Clear();
		}

		for (int i = 0; i < gpCharacterNpcAiInfoDataCount; ++i) {
			GPCharacterNpcAiInfoData data = getGPCharacterNpcAiInfoData(i);
			if (data == null) {
				continue;
			}
			// For example, a record with charaKey "abc" and rule type BATTLE is registered under
			// "abc_BATTLE". The same character with another rule type gets its own entry.
			string key = createCharaKeyAndRuleTypeToDataTblKey(data.charaKey, data.ruleType);

			// A null or empty charaKey yields a null key, and Dictionary rejects null keys, so
			// such records are reachable only by index.
			if (string.IsNullOrEmpty(key)) {
				continue;
			}

			// If two records share both charaKey and ruleType, only the one with the lower index
			// is registered.
			if (_charaKeyAndRuleTypeToDataTbl.ContainsKey(key)) {
				// キーが重複しているデータは、１つ（先頭）しか登録しない
				continue;
			}

			_charaKeyAndRuleTypeToDataTbl.Add(key, data);
		}

		return true;
	}

	private string createCharaKeyAndRuleTypeToDataTblKey(string charaKey, GPMapInfoTypedef.RULE_TYPE ruleType) {
		if (string.IsNullOrEmpty(charaKey)) {
			return null;
		}

		// Enum ToString gives the member name, or the number for an undefined value. Both
		// registration and lookup build keys here, so they stay consistent with each other.
		return charaKey + "_" + ruleType.ToString();
	}
}
