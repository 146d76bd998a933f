/*
 * Keeps a Unity-serialized array of records, each pairing a reference key with an AOC index, a
 * validation string and a save-data bit, and builds a runtime dictionary from reference key to
 * record. The array arrives through serialization, and initTable must run before
 * findByReferenceKey or isExistByReferenceKey, which report nothing while the dictionary is null.
 * destroyTable drops the dictionary again. clone yields a new instance holding copied records but
 * no dictionary, so the copy needs its own initTable call. Both the clone loop and the dictionary
 * build read records through the same index getter, and both skip the null slots it reports.
 */
using System.Collections.Generic;
using UnityEngine;

public class AocCharacterAocAndSaveDataReferenceInfoDataTable : AbstractExcelData<AocCharacterAocAndSaveDataReferenceInfoDataTable> {
	/// <summary>
	/// One row of the table; the values can only be set through the constructor or by Unity
	/// serialization, and are read back through getters.
	/// </summary>
	[System.Serializable]
	public class AocCharacterAocAndSaveDataReferenceInfoData {
		//=============================================================
		// メンバ変数
		//=============================================================
		[SerializeField]
		private	string	_referenceKey = string.Empty;
		[SerializeField]
		private	int		_aocIndex;
		[SerializeField]
		private	string	_strToValidate = string.Empty;
		[SerializeField]
		private	int		_saveDataRefBit;
		
		//=============================================================
		// コンストラクタ
		//=============================================================
		public AocCharacterAocAndSaveDataReferenceInfoData(){
		}
		
		/// <summary>
		/// Stores the arguments unchecked; a record built with a null or empty key is still valid
		/// here but is left out of the key dictionary later.
		/// </summary>
		public AocCharacterAocAndSaveDataReferenceInfoData(
		string referenceKey,
		int	aocIndex,
		string	strToValidate,
		int saveDataRefBit
		){
			_referenceKey	= referenceKey;
			_aocIndex		= aocIndex;
			_strToValidate	= strToValidate;
			_saveDataRefBit	= saveDataRefBit;
		}
		
		
		//=============================================================
		// accessor
		//=============================================================
		public	string referenceKey{
			get{ return _referenceKey; }
		}
		
		public	int	aocIndex{
			get{ return _aocIndex; }
		}
		
		public	string	strToValidate{
			get{ return _strToValidate; }
		}
		
		public	int saveDataRefBit{
			get{ return _saveDataRefBit; }
		}
		
		//=============================================================
		// 複製関数
		//=============================================================
		
		// ディープコピーを返す
		public AocCharacterAocAndSaveDataReferenceInfoData clone() {
			// Every field is a string or an int, so the new record shares no mutable state with
			// this one.
			return new AocCharacterAocAndSaveDataReferenceInfoData(
				this._referenceKey,
				this._aocIndex,
				this._strToValidate,
				this._saveDataRefBit
				);
		}
	}

	//=============================================================
	// メンバ変数
	//=============================================================
	[SerializeField]
	private	AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData[]	_aocCharacterAocAndSaveDataReferenceInfoDatas; //!< テーブル
	
	/// <summary>
	/// Has no SerializeField, so Unity does not store it; it stays null until initTable builds it
	/// and returns to null after destroyTable.
	/// </summary>
	private	Dictionary<string, AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData>	_referenceKeyToDataTbl; //!< 参照キー To : 参照情報（逆引き用のテーブル）

	//=============================================================
	// accessor
	//=============================================================
	public	int	aocCharacterAocAndSaveDataReferenceInfoDataCount{
		// A null array counts as zero rows, so loops bounded by this property run no iterations.
		get{ return (_aocCharacterAocAndSaveDataReferenceInfoDatas == null)? 0 : _aocCharacterAocAndSaveDataReferenceInfoDatas.Length; }
	}

	//=============================================================
	// テーブル関数
	//=============================================================
	
	// 初期化（逆引き用のテーブル作成）
	public	bool	initTable(){
		bool result = true;
		
		//--------------------------------------------
		// 参照キー To 参照情報（逆引き用のテーブル作成）
		//--------------------------------------------
		if(initReferenceKeyToDataTbl() == false){
			// Only fails when the serialized array is null; an empty array still succeeds and
			// yields an empty dictionary.
			result = false;
		}
		return result;
	}

	// テーブルの破棄
	public	void	destroyTable(){
		// After this, lookups by key return null or false until initTable is called again; the
		// record array itself is untouched.
		if(_referenceKeyToDataTbl != null){
			_referenceKeyToDataTbl.Clear();
			_referenceKeyToDataTbl = null;
		}
	}

	// 指定されたインデックスキャラクターのAOCとセーブデータの参照情報を取得
	public	AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData	getAocCharacterAocAndSaveDataReferenceInfoData(int idx){
				
		// Returns null for a null array or any index that isValidIndex rejects; the clone and
		// dictionary loops depend on this null to skip slots.
		if(_aocCharacterAocAndSaveDataReferenceInfoDatas == null || !_aocCharacterAocAndSaveDataReferenceInfoDatas.isValidIndex<AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData>(idx) ){
			return null;
		}
		return _aocCharacterAocAndSaveDataReferenceInfoDatas[idx];
	}


	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	public override AocCharacterAocAndSaveDataReferenceInfoDataTable clone() {
		AocCharacterAocAndSaveDataReferenceInfoDataTable	instance = ScriptableObject.CreateInstance<AocCharacterAocAndSaveDataReferenceInfoDataTable>();

		// Only the record array is copied; the copy's key dictionary is left null.
		instance._aocCharacterAocAndSaveDataReferenceInfoDatas = this.cloneAocCharacterAocAndSaveDataReferenceInfoData();
		
		return	instance;
	}
	
	//=============================================================
	// 逆引きテーブル関数
	//=============================================================
	
	// 参照キーに紐付いた参照情報を探す
	public	AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData	findByReferenceKey(string referenceKey){
		// Null or empty keys are rejected before touching the dictionary, since such keys are
		// never stored.
		if(string.IsNullOrEmpty(referenceKey)){
			return null;
		}
		
		string keyStr = createReferenceKeyToDataTblKey(referenceKey);
		
		AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData	data = null;

		// A null dictionary means initTable has not run, or destroyTable has run since.
		if(_referenceKeyToDataTbl == null || !_referenceKeyToDataTbl.TryGetValue(keyStr, out data)){
			return null;
		}
		return data;
	}
	
	// 参照キーをキーとした逆引きテーブルにデータが存在するか
	public	bool	isExistByReferenceKey(string referenceKey){
		if(string.IsNullOrEmpty(referenceKey)){
			return false;
		}
		
		string keyStr = createReferenceKeyToDataTblKey(referenceKey);

		// Same checks as findByReferenceKey, answered as a bool.
		return (_referenceKeyToDataTbl != null) && _referenceKeyToDataTbl.ContainsKey(keyStr);
	}
	

	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	private	AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData[] cloneAocCharacterAocAndSaveDataReferenceInfoData() {

		int instanceCnt = this.aocCharacterAocAndSaveDataReferenceInfoDataCount;
		// A null or empty array gives null rather than an empty array, so a table cloned from an
		// empty source has a null array and its initTable returns false.
		if(instanceCnt <= 0){
			return null;
		}
		
		AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData[]	instances = new AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData[instanceCnt];
		
		for(int i = 0, iMax = instanceCnt;i < iMax;++i){
			AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData	src = this.getAocCharacterAocAndSaveDataReferenceInfoData(i);
			if(src == null){
				// A null slot stays null at the same index, keeping indices aligned with the
				// source.
				continue;
			}

			instances[i] = src.clone();
		}

		return	instances;
	}

	//=============================================================
	// 初期化関数
	//=============================================================
	
	// 参照キー To 参照情報（逆引き用のテーブル作成）
	private	bool	initReferenceKeyToDataTbl(){

		// Returns without clearing, so an existing dictionary keeps whatever it held before.
		if(_aocCharacterAocAndSaveDataReferenceInfoDatas == null){
			return	false;
		}

		if(_referenceKeyToDataTbl == null){
			_referenceKeyToDataTbl = new Dictionary<string, AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData>();
		}
		else{
			// Reuses the dictionary but clears it first, so keys from a previous build do not
			// linger.
			_referenceKeyToDataTbl.Clear();
		}
		
		for(int i = 0, iMax = this.aocCharacterAocAndSaveDataReferenceInfoDataCount;i < iMax;++i){
			AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData	data = this.getAocCharacterAocAndSaveDataReferenceInfoData(i);
			if(data == null){
				continue;
			}

			string keyStr = createReferenceKeyToDataTblKey(data.referenceKey);
			// Records with a null or empty key remain reachable by index but not by key.
			if(string.IsNullOrEmpty(keyStr)){
				continue;
			}

			// On a duplicate key the earliest row wins: if rows 2 and 5 both use key "k",
			// findByReferenceKey("k") returns row 2.
			if(_referenceKeyToDataTbl.ContainsKey(keyStr)){
				continue;
			}

			_referenceKeyToDataTbl.Add(keyStr, data);
		}
		
		
		return	true;
	}
	
	//=============================================================
	// key情報生成
	//=============================================================
	
	// 参照キー To : 参照情報（逆引きテーブルのキー値）を作る
	private	string	createReferenceKeyToDataTblKey(string referenceKey){
		// The key is the reference key unchanged, so lookups use the dictionary's default string
		// comparison, which is ordinal and case-sensitive.
		if(string.IsNullOrEmpty(referenceKey)){
			return	null;
		}
		return referenceKey;
	}
}
