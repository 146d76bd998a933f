/*
 * Keeps a Unity-serialized array of records that link a reference key to a type, a platform type
 * and a reference bit, and builds a runtime dictionary from reference key to record for lookup.
 * The dictionary exists only between initTable and destroyTable; outside that window
 * findByReferenceKey returns null and isExistByReferenceKey returns false. Rows are read by index
 * through getBuiltinCharacterSaveDataReferenceInfoData, which clone and the dictionary build both
 * use to skip null slots. clone gives a new instance with copied rows and a null dictionary, so
 * initTable must be called on the copy before key lookups.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuiltinCharacterSaveDataReferenceInfoDataTable : AbstractExcelData<BuiltinCharacterSaveDataReferenceInfoDataTable> {
	/// <summary>
	/// One serialized row; fields are set only by Unity or the constructor and read through
	/// getters.
	/// </summary>
	[System.Serializable]
	public class BuiltinCharacterSaveDataReferenceInfoData {
		//=============================================================
		// メンバ変数
		//=============================================================
		[SerializeField]
		private	string	_referenceKey = string.Empty;
		[SerializeField]
		private	BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE	_type;
		[SerializeField]
		private	BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE	_platformType;
		[SerializeField]
		private	int		_referenceBit;
		
		//=============================================================
		// コンストラクタ
		//=============================================================
		public BuiltinCharacterSaveDataReferenceInfoData(){
		}
		
		/// <summary>
		/// Assigns the arguments without validation; a null or empty key is accepted but keeps the
		/// row out of the key dictionary.
		/// </summary>
		public BuiltinCharacterSaveDataReferenceInfoData(
		string referenceKey,
		BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE	type,
		BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE platformType,
		int referenceBit
		){
			_referenceKey	= referenceKey;
			_type			= type;
			_platformType	= platformType;
			_referenceBit	= referenceBit;
		}
		
		
		//=============================================================
		// accessor
		//=============================================================
		public	string referenceKey{
			get{ return _referenceKey; }
		}
		
		public	BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE	type{
			get{ return _type; }
		}
		
		public	BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE	platformType{
			get{ return _platformType; }
		}
		
		public	int referenceBit{
			get{ return _referenceBit; }
		}
		
		//=============================================================
		// 複製関数
		//=============================================================
		
		// ディープコピーを返す
		public BuiltinCharacterSaveDataReferenceInfoData clone() {
			// The fields are a string, two enum values and an int, none of them mutable objects,
			// so the copy is fully independent.
			return new BuiltinCharacterSaveDataReferenceInfoData(
				this._referenceKey,
				this._type,
				this._platformType,
				this._referenceBit
				);
		}
	}

	//=============================================================
	// メンバ変数
	//=============================================================
	[SerializeField]
	private	BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData[]	_builtinCharacterSaveDataReferenceInfoDatas; //!< テーブル
	
	/// <summary>
	/// Not marked SerializeField, so Unity does not store it; it is null until initTable and again
	/// after destroyTable.
	/// </summary>
	private	Dictionary<string, BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData>	_referenceKeyToDataTbl; //!< 参照キー To : 組み込みキャラクターセーブデータ参照情報（逆引き用のテーブル）

	//=============================================================
	// accessor
	//=============================================================
	public	int	builtinCharacterSaveDataReferenceInfoDataCount{
		// Null array counts as zero, so callers can loop on this without a null check.
		get{ return (_builtinCharacterSaveDataReferenceInfoDatas == null)? 0 : _builtinCharacterSaveDataReferenceInfoDatas.Length; }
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
			// False only when the serialized array is null; zero rows still succeed.
			result = false;
		}
		return result;
	}

	// テーブルの破棄
	public	void	destroyTable(){
		// Clears before releasing; the row array is kept, so initTable can rebuild the lookup
		// later.
		if(_referenceKeyToDataTbl != null){
			_referenceKeyToDataTbl.Clear();
			_referenceKeyToDataTbl = null;
		}
	}

	// 指定されたインデックスの組み込みキャラクターセーブデータ参照情報を取得
	public	BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData	getBuiltinCharacterSaveDataReferenceInfoData(int idx){
				
		// Null for a null array or an index isValidIndex rejects; callers here skip such results.
		if(_builtinCharacterSaveDataReferenceInfoDatas == null || !_builtinCharacterSaveDataReferenceInfoDatas.isValidIndex<BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData>(idx) ){
			return null;
		}
		return _builtinCharacterSaveDataReferenceInfoDatas[idx];
	}


	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	public override BuiltinCharacterSaveDataReferenceInfoDataTable clone() {
		BuiltinCharacterSaveDataReferenceInfoDataTable	instance = ScriptableObject.CreateInstance<BuiltinCharacterSaveDataReferenceInfoDataTable>();

		// The copy gets rows only; its reverse-lookup dictionary stays null.
		instance._builtinCharacterSaveDataReferenceInfoDatas = this.cloneBuiltinCharacterSaveDataReferenceInfoData();
		
		return	instance;
	}
	
	//=============================================================
	// 逆引きテーブル関数
	//=============================================================
	
	// 参照キーに紐付いた組み込みキャラクターセーブデータ参照情報を探す
	public	BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData	findByReferenceKey(string referenceKey){
		// Empty keys are never entered in the dictionary, so they fail here immediately.
		if(string.IsNullOrEmpty(referenceKey)){
			return null;
		}
		
		string keyStr = createReferenceKeyToDataTblKey(referenceKey);
		
		BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData	data = null;

		// Null covers both an unbuilt dictionary and a key that is not present.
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

		// Presence test matching findByReferenceKey's rules.
		return (_referenceKeyToDataTbl != null) && _referenceKeyToDataTbl.ContainsKey(keyStr);
	}
	

	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	private	BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData[] cloneBuiltinCharacterSaveDataReferenceInfoData() {

		int instanceCnt = this.builtinCharacterSaveDataReferenceInfoDataCount;
		// With zero rows the result is null rather than an empty array; a table cloned from an
		// empty source therefore fails initTable.
		if(instanceCnt <= 0){
			return null;
		}
		
		BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData[]	instances = new BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData[instanceCnt];
		
		for(int i = 0, iMax = instanceCnt;i < iMax;++i){
			BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData	src = this.getBuiltinCharacterSaveDataReferenceInfoData(i);
			if(src == null){
				// A missing source row stays null in the copy at the same index.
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

		// Exits without clearing, so any dictionary from an earlier build is left intact.
		if(_builtinCharacterSaveDataReferenceInfoDatas == null){
			return	false;
		}

		if(_referenceKeyToDataTbl == null){
			_referenceKeyToDataTbl = new Dictionary<string, BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData>();
		}
		else{
			// Cleared before refilling so keys from an earlier build do not survive.
			_referenceKeyToDataTbl.Clear();
		}
		
		for(int i = 0, iMax = this.builtinCharacterSaveDataReferenceInfoDataCount;i < iMax;++i){
			BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData	data = this.getBuiltinCharacterSaveDataReferenceInfoData(i);
			if(data == null){
				continue;
			}

			string keyStr = createReferenceKeyToDataTblKey(data.referenceKey);
			// Rows with no key can still be read by index but never by key.
			if(string.IsNullOrEmpty(keyStr)){
				continue;
			}

			// Earlier rows take precedence on duplicate keys: rows 1 and 4 with key "x" leave row
			// 1 as the result of findByReferenceKey("x").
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
	
	// 参照キー To 参照情報（逆引きテーブルのキー値）を作る
	private	string	createReferenceKeyToDataTblKey(string referenceKey){
		// The key passes through unchanged, so matching is ordinal and case-sensitive under the
		// dictionary's default string comparer.
		if(string.IsNullOrEmpty(referenceKey)){
			return	null;
		}
		return referenceKey;
	}
}
