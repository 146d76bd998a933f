/*
 * Keeps emblem rows as a serialized array, reachable by array index or by id through a lookup
 * built on demand. initTable must run before findById or isExistById; until then, and after
 * destroyTable, both report nothing found. Cloning copies each row but not the lookup, so a clone
 * also needs initTable before id queries.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GPBattleEmblemInfoDataTable : AbstractExcelData<GPBattleEmblemInfoDataTable> {
	[Serializable]
	public class GPBattleEmblemInfoData {
		[SerializeField]
		private int _id;
		public int id { get { return _id; } }

		[SerializeField]
		private GPBattleEmblemInfoTypedef.CONTENT_TYPE _contentType;
		public GPBattleEmblemInfoTypedef.CONTENT_TYPE contentType { get { return _contentType; } }

		[SerializeField]
		private string _name = string.Empty;
		public string name { get { return _name; } }

		[SerializeField]
		private string _assetName = string.Empty;
		public string assetName { get { return _assetName; } }

		[SerializeField]
		private int _releaseId;
		public int releaseId { get { return _releaseId; } }

		public GPBattleEmblemInfoData() {
		}

		public GPBattleEmblemInfoData(int id, GPBattleEmblemInfoTypedef.CONTENT_TYPE contentType, string name, string assetName, int releaseId) {
			this._id = id;
			this._contentType = contentType;
			this._name = name;
			this._assetName = assetName;
			this._releaseId = releaseId;
		}

		/// <summary>
		/// Returns a new row with the same values; all fields are int, enum or string.
		/// </summary>
		public GPBattleEmblemInfoData clone() {
			return new GPBattleEmblemInfoData(_id, _contentType, _name, _assetName, _releaseId);
		}
	}

	[SerializeField]
	private GPBattleEmblemInfoData[] _gpBattleEmblemInfoDatas;

	/// <summary>
	/// Built by initTable and dropped by destroyTable; null means no lookup exists yet.
	/// </summary>
	private Dictionary<int, GPBattleEmblemInfoData> _idToDataTbl;

	public int gpBattleEmblemInfoDataCount { get { return _gpBattleEmblemInfoDatas == null ? 0 : _gpBattleEmblemInfoDatas.Length; } }

	/// <summary>
	/// Gives false when the row array is null, and true otherwise.
	/// </summary>
	public bool initTable() {
		bool isOk = true;
		if(!initIdToDataTbl()) {
			isOk = false;
		}
		return isOk;
	}

	public void destroyTable() {
		if(_idToDataTbl != null) {
			_idToDataTbl.Clear();
			_idToDataTbl = null;
		}
	}

	public GPBattleEmblemInfoData getGPBattleEmblemInfoData(int idx) {
		// Gives null when the array is null or isValidIndex rejects idx.
		if(_gpBattleEmblemInfoDatas == null || !_gpBattleEmblemInfoDatas.isValidIndex(idx)) {
			return null;
		}
		return _gpBattleEmblemInfoDatas[idx];
	}

	/// <summary>
	/// The new instance has no lookup until initTable is called on it.
	/// </summary>
	public override GPBattleEmblemInfoDataTable clone() {
		var data = ScriptableObject.CreateInstance<GPBattleEmblemInfoDataTable>();
		data._gpBattleEmblemInfoDatas = cloneGPBattleEmblemInfoData();
		return data;
	}

	/// <summary>
	/// Returns null both when the lookup was never built and when the id is absent.
	/// </summary>
	public GPBattleEmblemInfoData findById(int id) {
		int key = createIdToDataTblKey(id);
		GPBattleEmblemInfoData resultData = null;
		if(_idToDataTbl == null || !_idToDataTbl.TryGetValue(key, out resultData)) {
			return null;
		}
		return resultData;
	}

	public bool isExistById(int id) {
		int key = createIdToDataTblKey(id);
		return (_idToDataTbl != null && _idToDataTbl.ContainsKey(key));
	}

	/// <summary>
	/// A null or empty array clones to null, and null rows stay null at the same index.
	/// </summary>
	private GPBattleEmblemInfoData[] cloneGPBattleEmblemInfoData() {
		int length = gpBattleEmblemInfoDataCount;
		if(length <= 0) {
			return null;
		}
		var buff = new GPBattleEmblemInfoData[length];
		for(int i = 0; i < length; i++) {
			var org = getGPBattleEmblemInfoData(i);
			if(org == null) {
				continue;
			}
			buff[i] = org.clone();
		}
		return buff;
	}

	/// <summary>
	/// Reuses an existing dictionary by clearing it, so a second call rebuilds it without stale
	/// ids.
	/// </summary>
	private bool initIdToDataTbl() {
		if(_gpBattleEmblemInfoDatas == null) {
			return false;
		}
		if(_idToDataTbl == null) {
			_idToDataTbl = new Dictionary<int, GPBattleEmblemInfoData>();
		} else {
			_idToDataTbl.Clear();
		}

		for(int i = 0; i < gpBattleEmblemInfoDataCount; i++) {
			var data = getGPBattleEmblemInfoData(i);
			if(data == null) {
				continue;
			}
			int key = createIdToDataTblKey(data.id);
			// On duplicate ids the first row in array order wins; for rows with ids 5, 5, 7 the
			// lookup holds the first 5 and 7.
			if(_idToDataTbl.ContainsKey(key)) {
				continue;
			}
			_idToDataTbl.Add(key, data);
		}
		return true;
	}

	/// <summary>
	/// Keys equal the id; findById, isExistById and the build step all go through here, so a change
	/// stays consistent.
	/// </summary>
	private int createIdToDataTblKey(int id) {
		return id;
	}
}
