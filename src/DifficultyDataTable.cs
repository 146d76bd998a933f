using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エクセルデータテーブル -> 難度データ.
/// </summary>
public class DifficultyDataTable : AbstractExcelData<DifficultyDataTable> {
	/// <summary>
	/// Serialized rows as exported; array order is the index order used by getDifficultyData and
	/// kept by clone.
	/// </summary>
	[SerializeField] private DifficultyData[] _difficultyDatas = null;
	/// <summary>
	/// Built by initTable and not copied by clone, so a clone needs its own initTable before
	/// findByDifficultyName can succeed.
	/// </summary>
	private Dictionary<string, DifficultyData> _difficultyNameToDataTbl = null;

	/// <summary>
	/// 難度データの数を返す.
	/// </summary>
	public int difficultyDataCount {	
		get {
			return (_difficultyDatas == null)? 0 : _difficultyDatas.Length;
		}
	}

	/// <summary>
	/// テーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if テーブルの初期化処理 の場合 is inited; otherwise, <c>false</c>.</returns>
	public bool initTable() {
		bool ret = true;
		// Fails only when there is no row array at all.
		if(!this.initDifficultyNameToDataTbl()) {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// テーブルの削除処理.
	/// </summary>
	public void destroyTable() {
		// Only the lookup is released; the rows remain so the table can be initialised again.
		if(_difficultyNameToDataTbl != null) {
			_difficultyNameToDataTbl.Clear();
			_difficultyNameToDataTbl = null;
		}
	}

	/// <summary>
	/// 難度データの取得.
	/// </summary>
	/// <returns>難度データ.</returns>
	/// <param name="idx">the index.</param>
	public DifficultyData getDifficultyData(int idx) {
		return (_difficultyDatas == null || !_difficultyDatas.isValidIndex(idx))? null : _difficultyDatas[idx];
	}

	/// <summary>
	/// EXCELデータを複製して取得する.
	/// </summary>
	public override DifficultyDataTable clone() {
		// The clone holds new DifficultyData objects; the name lookup is left unbuilt.
		DifficultyDataTable ret = ScriptableObject.CreateInstance<DifficultyDataTable>();
		ret._difficultyDatas = this.cloneDifficultyData();
		return ret;
	}
	
	/// <summary>
	/// 難度名から難度データを取得する.
	/// </summary>
	/// <returns>難度データ.</returns>
	/// <param name="difficultyName">難度名.</param>
	public DifficultyData findByDifficultyName(string difficultyName) {
		// Null or empty names are rejected up front because such rows are never entered into the
		// lookup.
		if(string.IsNullOrEmpty(difficultyName)) {
			return null;
		}
		string key = this.createDifficultyNameToDataTblKey(difficultyName);
		DifficultyData ret = null;
		if(_difficultyNameToDataTbl == null || !_difficultyNameToDataTbl.TryGetValue(key, out ret)) {
			// 該当無し.
			return null;
		}
		// 変数retに値設定済み.
		return ret;
	}

	/// <summary>
	/// 難度名にて難度データが存在するかどうか.
	/// </summary>
	/// <returns><c>true</c> if 難度名にて難度データが存在 the specified difficultyName; otherwise, <c>false</c>.</returns>
	/// <param name="difficultyName">難度名.</param>
	public bool isExistByDifficultyName(string difficultyName) {
		if(string.IsNullOrEmpty(difficultyName)) {
			return false;
		}
		string key = this.createDifficultyNameToDataTblKey(difficultyName);
		return (_difficultyNameToDataTbl != null && _difficultyNameToDataTbl.ContainsKey(key));
	}
	
	/// <summary>
	/// 難度データを複製して取得する.
	/// </summary>
	private DifficultyData[] cloneDifficultyData() {
		int difficultyDataCount = this.difficultyDataCount;
		// Empty or missing data clones to null, not to an empty array.
		if(difficultyDataCount <= 0) {
			return null;
		}
		DifficultyData[] difficultyDatas = new DifficultyData[difficultyDataCount];
		for(int i = 0; i < difficultyDataCount; i++) {
			DifficultyData difficultyData = this.getDifficultyData(i);
			// Null slots stay null so indexes match the source.
			if(difficultyData == null) {
				continue;
			}
			difficultyDatas[i] = difficultyData.clone();
		}
		return difficultyDatas;
	}

	/// <summary>
	/// 難度名と難度データのテーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if  the inited; otherwise, <c>false</c>.</returns>
	private bool initDifficultyNameToDataTbl() {
		if(_difficultyDatas == null) {
			return false;
		}
		if(_difficultyNameToDataTbl == null) {
			_difficultyNameToDataTbl = new Dictionary<string, DifficultyData>();
		}
		else {
			_difficultyNameToDataTbl.Clear();
		}
		for(int i = 0; i < this.difficultyDataCount; i++) {
			DifficultyData difficultyData = this.getDifficultyData(i);
			if(difficultyData == null) {
				continue;
			}
			string key = this.createDifficultyNameToDataTblKey(difficultyData.difficultyName);
			// Rows whose name is null or empty get no key and are left out of the lookup.
			if(string.IsNullOrEmpty(key)) {
				continue;
			}
			// Names are matched case-sensitively; on a duplicate name the earliest row is kept.
			if(_difficultyNameToDataTbl.ContainsKey(key)) {
				continue;
			}
			_difficultyNameToDataTbl.Add(key, difficultyData);
		}
		return true;
	}

	/// <summary>
	/// 難度名と難度データのテーブルに使用するキーを作成する.
	/// </summary>
	/// <returns>The difficulty name to data table key.</returns>
	/// <param name="difficultyName">難度名.</param>
	private string createDifficultyNameToDataTblKey(string difficultyName) {
		// Returning null here is what makes the build loop skip unnamed rows.
		if(string.IsNullOrEmpty(difficultyName)) {
			return null;
		}
		return difficultyName;
	}

	/// <summary>
	/// 難度データのデータを持つだけのクラス.
	/// </summary>
	[Serializable]
	public class DifficultyData {
		[SerializeField] private string _difficultyName = string.Empty;
		[SerializeField] private uint _id = 0;
		[SerializeField] private string _dispName = string.Empty;
		[SerializeField] private string _fileNameSuffix = string.Empty;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public DifficultyData() {
		}

		/// <summary>
		/// Used by clone to copy all four fields.
		/// </summary>
		public DifficultyData(	string difficultyName, uint id, string dispName, string fileNameSuffix ) {
			_difficultyName = difficultyName;
			_id = id;
			_dispName = dispName;
			_fileNameSuffix = fileNameSuffix;
		}

		/// <summary>
		/// 難度名称を取得する.
		/// </summary>
		/// <value>The name of the difficulty.</value>
		public string difficultyName {
			get {
				return _difficultyName;
			}
		}

		/// <summary>
		/// IDの取得
		/// </summary>
		/// <value>ID.</value>
		public uint id {
			get {
				return _id;
			}
		}

		/// <summary>
		/// 表示名のデータを取得
		/// </summary>
		/// <value>表示名のデータ.</value>
		public string dispName {	
			get {
				return _dispName;
			}
		}

		/// <summary>
		/// ファイル名のsuffixデータを取得.
		/// </summary>
		/// <value>ファイル名のsuffixデータ.</value>
		public string fileNameSuffix {	
			get {
				return _fileNameSuffix;
			}
		}

		/// <summary>
		/// 難度データを複製して取得する.
		/// </summary>
		/// <returns>The clone difficulty data.</returns>
		public DifficultyData clone() {
			return new DifficultyData(_difficultyName, _id, _dispName, _fileNameSuffix);
		}
	}
}
