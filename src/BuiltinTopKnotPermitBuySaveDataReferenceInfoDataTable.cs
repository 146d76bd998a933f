/*
 * Keeps a Unity-serialized array of records tying a reference key to a type and a reference bit,
 * and builds a runtime dictionary from reference key to record. findByReferenceKey and
 * isExistByReferenceKey read only that dictionary, so they give null or false until initTable has
 * built it and after destroyTable has cleared it.
 * getBuiltinTopKnotPermitBuySaveDataReferenceInfoData is the single index accessor, and both clone
 * and the dictionary build use it to skip null slots. clone copies the rows into a new instance
 * but does not build its dictionary, so the copy must have initTable called before any key lookup.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable : AbstractExcelData<BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable> {
	/// <summary>
	/// One serialized row holding three values that can only be set by Unity or the constructor.
	/// </summary>
	[System.Serializable]
	public class BuiltinTopKnotPermitBuySaveDataReferenceInfoData {
		//=============================================================
		// メンバ変数
		//=============================================================
		[SerializeField]
		private	string	_referenceKey = string.Empty;
		[SerializeField]
		private	BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE	_type;
		[SerializeField]
		private	int		_referenceBit;
		
		//=============================================================
		// コンストラクタ
		//=============================================================
		public BuiltinTopKnotPermitBuySaveDataReferenceInfoData(){
		}
		
		/// <summary>
		/// Takes the values as given; a null or empty key is allowed here but excludes the row from
		/// the key dictionary.
		/// </summary>
		public BuiltinTopKnotPermitBuySaveDataReferenceInfoData(
		string referenceKey,
		BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE	type,
		int referenceBit
		){
			_referenceKey	= referenceKey;
			_type			= type;
			_referenceBit	= referenceBit;
		}
		
		
		//=============================================================
		// accessor
		//=============================================================
		public	string referenceKey{
			get{ return _referenceKey; }
		}
		
		public	BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE	type{
			get{ return _type; }
		}
		
		public	int referenceBit{
			get{ return _referenceBit; }
		}
		
		//=============================================================
		// 複製関数
		//=============================================================
		
		// ディープコピーを返す
		public BuiltinTopKnotPermitBuySaveDataReferenceInfoData clone() {
			// Copies a string, an enum value and an int, so the new row shares no mutable state
			// with this one.
			return new BuiltinTopKnotPermitBuySaveDataReferenceInfoData(
				this._referenceKey,
				this._type,
				this._referenceBit
				);
		}
	}

	//=============================================================
	// メンバ変数
	//=============================================================
	[SerializeField]
	private	BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData[]	_builtinTopKnotPermitBuySaveDataReferenceInfoDatas; //!< テーブル
	
	/// <summary>
	/// Not serialized; initTable creates or refills it, destroyTable sets it back to null.
	/// </summary>
	private	Dictionary<string, BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData>	_referenceKeyToDataTbl; //!< 参照キー To : 組み込み被り物購入許可セーブデータ参照情報（逆引き用のテーブル）

	//=============================================================
	// accessor
	//=============================================================
	public	int	builtinTopKnotPermitBuySaveDataReferenceInfoDataCount{
		// Reports zero for a null array, which keeps the loops below from running.
		get{ return (_builtinTopKnotPermitBuySaveDataReferenceInfoDatas == null)? 0 : _builtinTopKnotPermitBuySaveDataReferenceInfoDatas.Length; }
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
			// The only failure is a null row array; an empty array produces an empty dictionary
			// and true.
			result = false;
		}
		return result;
	}

	// テーブルの破棄
	public	void	destroyTable(){
		// Drops only the lookup; the rows remain and initTable can rebuild it.
		if(_referenceKeyToDataTbl != null){
			_referenceKeyToDataTbl.Clear();
			_referenceKeyToDataTbl = null;
		}
	}

	// 指定されたインデックスの組み込み被り物購入許可セーブデータ参照情報を取得
	public	BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData	getBuiltinTopKnotPermitBuySaveDataReferenceInfoData(int idx){
				
		// Null for a null array or any index isValidIndex rejects; the loops below treat that as a
		// gap.
		if(_builtinTopKnotPermitBuySaveDataReferenceInfoDatas == null || !_builtinTopKnotPermitBuySaveDataReferenceInfoDatas.isValidIndex<BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData>(idx) ){
			return null;
		}
		return _builtinTopKnotPermitBuySaveDataReferenceInfoDatas[idx];
	}


	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	public override BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable clone() {
		BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable	instance = ScriptableObject.CreateInstance<BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable>();

		// Rows are copied, while the new instance's dictionary is left null.
		instance._builtinTopKnotPermitBuySaveDataReferenceInfoDatas = this.cloneBuiltinTopKnotPermitBuySaveDataReferenceInfoData();
		
		return	instance;
	}
	
	//=============================================================
	// 逆引きテーブル関数
	//=============================================================
	
	// 参照キーに紐付いた組み込み被り物購入許可セーブデータ参照情報を探す
	public	BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData	findByReferenceKey(string referenceKey){
		// Null or empty keys cannot be in the dictionary, so they return null at once.
		if(string.IsNullOrEmpty(referenceKey)){
			return null;
		}
		
		string keyStr = createReferenceKeyToDataTblKey(referenceKey);
		
		BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData	data = null;

		// A null dictionary here means initTable has not run or destroyTable has run since.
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

		// Presence check under the same rules as findByReferenceKey.
		return (_referenceKeyToDataTbl != null) && _referenceKeyToDataTbl.ContainsKey(keyStr);
	}
	

	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	private	BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData[] cloneBuiltinTopKnotPermitBuySaveDataReferenceInfoData() {

		int instanceCnt = this.builtinTopKnotPermitBuySaveDataReferenceInfoDataCount;
		// No rows means a null result, not an empty array; the cloned table then has a null array
		// and its initTable returns false.
		if(instanceCnt <= 0){
			return null;
		}
		
		BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData[]	instances = new BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData[instanceCnt];
		
		for(int i = 0, iMax = instanceCnt;i < iMax;++i){
			BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData	src = this.getBuiltinTopKnotPermitBuySaveDataReferenceInfoData(i);
			if(src == null){
				// Null source rows are left as null in the copy, so indices still line up.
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

		// Returns before touching any existing dictionary, which keeps its earlier contents.
		if(_builtinTopKnotPermitBuySaveDataReferenceInfoDatas == null){
			return	false;
		}

		if(_referenceKeyToDataTbl == null){
			_referenceKeyToDataTbl = new Dictionary<string, BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData>();
		}
		else{
			// A reused dictionary is emptied first so removed rows do not remain findable.
			_referenceKeyToDataTbl.Clear();
		}
		
		for(int i = 0, iMax = this.builtinTopKnotPermitBuySaveDataReferenceInfoDataCount;i < iMax;++i){
			BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData	data = this.getBuiltinTopKnotPermitBuySaveDataReferenceInfoData(i);
			if(data == null){
				continue;
			}

			string keyStr = createReferenceKeyToDataTblKey(data.referenceKey);
			// Keyless rows are left out of the lookup but stay available by index.
			if(string.IsNullOrEmpty(keyStr)){
				continue;
			}

			// Duplicate keys keep the first row seen: with rows 0 and 2 both keyed "t",
			// findByReferenceKey("t") returns row 0.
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
		// Returns the key unchanged for non-empty input, so lookups compare strings ordinally and
		// case-sensitively.
		if(string.IsNullOrEmpty(referenceKey)){
			return	null;
		}
		return referenceKey;
	}
}
