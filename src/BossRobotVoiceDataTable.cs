/*
 * Keeps a Unity-serialized array of voice records, one per boss robot data name, each holding
 * string arrays for battle events such as starting a battle, attacking, taking damage, dying,
 * powering up and specials. initTable builds a runtime dictionary from data name to record, which
 * findByBossRobotDataName and isExistByBossRobotDataName read; both report nothing until it is
 * built and after destroyTable clears it. Index access goes through getBossRobotVoiceData, which
 * both clone and the dictionary build use to skip missing rows. clone copies the record array into
 * a new instance without a dictionary, so the copy needs initTable before name lookups.
 */
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------
// * データ : ボスロボ・ボイス情報
//------------------------------------------------------------------------------

public class BossRobotVoiceDataTable : AbstractExcelData<BossRobotVoiceDataTable> {
	/// <summary>
	/// One row of voice data; the arrays may be null or empty, as nothing here checks them.
	/// </summary>
	[System.Serializable]
	public class BossRobotVoiceData {
		//=============================================================
		// メンバ変数
		//=============================================================
		[SerializeField]
		private	string	_bossRobotDataName = string.Empty;
		[SerializeField]
		private	string[]	_startBattle;
		[SerializeField]
		private	string[]	_attack;
		[SerializeField]
		private	string[]	_damage;
		[SerializeField]
		private	string[]	_dead;
		[SerializeField]
		private	string[]	_powerUp;
		[SerializeField]
		private	string[]	_special;

		//=============================================================
		// コンストラクタ
		//=============================================================

		public BossRobotVoiceData(){
		}

		/// <summary>
		/// Stores the array references exactly as passed, with no copying or null checks.
		/// </summary>
		public BossRobotVoiceData(
		string bossRobotDataName,
		string[]	startBattle,
		string[]	attack,
		string[]	damage,
		string[]	dead,
		string[]	powerUp,
		string[]	special
		){
			_bossRobotDataName	= bossRobotDataName;
			_startBattle	= startBattle;
			_attack			= attack;
			_damage			= damage;
			_dead			= dead;
			_powerUp		= powerUp;
			_special		= special;
		}

		
		//=============================================================
		// accessor
		//=============================================================
		public	string bossRobotDataName{
			get{ return _bossRobotDataName; }
		}

				
		/// <summary>
		/// Each getter returns the stored array itself, so a caller writing to an element changes
		/// the record in place.
		/// </summary>
		public	string[]	startBattle{
			get{ return _startBattle; }
		}

		public	string[]	attack{
			get{ return _attack; }
		}
		
		public	string[]	damage{
			get{ return _damage; }
		}
	
		public	string[]	dead{
			get{ return _dead; }
		}
	
		public	string[]	powerUp{
			get{ return _powerUp; }
		}
	
		public	string[]	special{
			get{ return _special; }
		}
		
		//=============================================================
		// 複製関数
		//=============================================================
		
		// ディープコピーを返す
		public BossRobotVoiceDataTable.BossRobotVoiceData clone() {
			// The arrays are passed on as references, so the new record and this one share the
			// same array instances; only the record object itself is new.
			return new BossRobotVoiceDataTable.BossRobotVoiceData(
				this._bossRobotDataName,
		        this._startBattle,
		        this._attack,
		        this._damage,
		        this._dead,
		        this._powerUp,
		        this._special
		        );
		}
	}

	//=============================================================
	// メンバ変数
	//=============================================================
	[SerializeField]
	private	BossRobotVoiceDataTable.BossRobotVoiceData[]	_bossRobotVoiceDatas; //!< テーブル
	
	/// <summary>
	/// Not serialized; built by initTable, discarded by destroyTable and null in the meantime.
	/// </summary>
	private	Dictionary<string, BossRobotVoiceDataTable.BossRobotVoiceData>	_bossRobotDataNameToDataTbl; //!< ボスロボ・データ名 To ボスロボ・ボイス情報（逆引き用のテーブル）

	//=============================================================
	// accessor
	//=============================================================
	public	int	bossRobotVoiceDataCount{
		// A null array reads as zero rows.
		get{ return (_bossRobotVoiceDatas == null)? 0 : _bossRobotVoiceDatas.Length; }
	}

	//=============================================================
	// テーブル関数
	//=============================================================
	
	// 初期化（逆引き用のテーブル作成）
	public	bool	initTable(){
		bool result = true;
		
		//--------------------------------------------
		// ボスロボ・データ名 To ボスロボ・ボイス情報（逆引き用のテーブル作成）
		//--------------------------------------------
		if(initBossRobotDataNameToDataTbl() == false){
			// Fails only for a null record array; an empty one succeeds with an empty dictionary.
			result = false;
		}
		return result;
	}

	// テーブルの破棄
	public	void	destroyTable(){
		// The record array is kept; only the name lookup is dropped.
		if(_bossRobotDataNameToDataTbl != null){
			_bossRobotDataNameToDataTbl.Clear();
			_bossRobotDataNameToDataTbl = null;
		}
	}

	// 指定されたインデックスのボスロボ・ボイス情報を取得
	public	BossRobotVoiceDataTable.BossRobotVoiceData	getBossRobotVoiceData(int idx){
				
		// Null for a null array or any index isValidIndex rejects, which callers treat as a row to
		// skip.
		if(_bossRobotVoiceDatas == null || !_bossRobotVoiceDatas.isValidIndex<BossRobotVoiceDataTable.BossRobotVoiceData>(idx) ){
			return null;
		}
		return _bossRobotVoiceDatas[idx];
	}


	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	public override BossRobotVoiceDataTable clone() {
		BossRobotVoiceDataTable	instance = ScriptableObject.CreateInstance<BossRobotVoiceDataTable>();

		// Copies the rows but leaves the new instance's name dictionary null.
		instance._bossRobotVoiceDatas = this.cloneBossRobotVoiceData();
		
		return	instance;
	}
	
	//=============================================================
	// 逆引きテーブル関数
	//=============================================================
	
	// ボスロボ・データ名に紐付いたボスロボ・ボイス情報を探す
	public	BossRobotVoiceDataTable.BossRobotVoiceData	findByBossRobotDataName(string bossRobotDataName){
		// Empty names are never stored, so they are rejected up front.
		if(string.IsNullOrEmpty(bossRobotDataName)){
			return null;
		}
		
		string keyStr = createBossRobotDataNameToDataTblKey(bossRobotDataName);
		
		BossRobotVoiceDataTable.BossRobotVoiceData	data = null;

		// Null when the dictionary is missing or the name is absent, so callers cannot tell those
		// two cases apart.
		if(_bossRobotDataNameToDataTbl == null || !_bossRobotDataNameToDataTbl.TryGetValue(keyStr, out data)){
			return null;
		}
		return data;
	}
	
	// ボスロボ・データ名をキーとした逆引きテーブルにデータが存在するか
	public	bool	isExistByBossRobotDataName(string bossRobotDataName){
		if(string.IsNullOrEmpty(bossRobotDataName)){
			return false;
		}
		
		string keyStr = createBossRobotDataNameToDataTblKey(bossRobotDataName);

		// Mirrors findByBossRobotDataName but only tests for presence.
		return (_bossRobotDataNameToDataTbl != null) && _bossRobotDataNameToDataTbl.ContainsKey(keyStr);
	}
	

	//=============================================================
	// 複製関数
	//=============================================================

	// ディープコピーを返す
	private	BossRobotVoiceDataTable.BossRobotVoiceData[] cloneBossRobotVoiceData() {

		int instanceCnt = this.bossRobotVoiceDataCount;
		// Zero rows yield null, not an empty array; a clone of an empty table therefore has a null
		// array and its initTable returns false.
		if(instanceCnt <= 0){
			return null;
		}
		
		BossRobotVoiceDataTable.BossRobotVoiceData[]	instances = new BossRobotVoiceDataTable.BossRobotVoiceData[instanceCnt];
		
		for(int i = 0, iMax = instanceCnt;i < iMax;++i){
			BossRobotVoiceDataTable.BossRobotVoiceData	src = this.getBossRobotVoiceData(i);
			if(src == null){
				// A null source slot leaves a null at the same index in the copy.
				continue;
			}

			instances[i] = src.clone();
		}

		return	instances;
	}

	//=============================================================
	// 初期化関数
	//=============================================================
	
	// ボスロボ・データ名 To ボスロボ・ボイス情報（逆引き用のテーブル作成）
	private	bool	initBossRobotDataNameToDataTbl(){

		// Leaves any previously built dictionary as it was.
		if(_bossRobotVoiceDatas == null){
			return	false;
		}

		if(_bossRobotDataNameToDataTbl == null){
			_bossRobotDataNameToDataTbl = new Dictionary<string, BossRobotVoiceDataTable.BossRobotVoiceData>();
		}
		else{
			// Cleared before refilling so names no longer in the array are dropped.
			_bossRobotDataNameToDataTbl.Clear();
		}
		
		for(int i = 0, iMax = this.bossRobotVoiceDataCount;i < iMax;++i){
			BossRobotVoiceDataTable.BossRobotVoiceData	data = this.getBossRobotVoiceData(i);
			if(data == null){
				continue;
			}

			string keyStr = createBossRobotDataNameToDataTblKey(data.bossRobotDataName);
			// Rows without a name stay reachable by index only.
			if(string.IsNullOrEmpty(keyStr)){
				continue;
			}

			// The first row with a given name is kept and later rows with that name are ignored,
			// so with rows 0 and 3 both named "a", lookup of "a" returns row 0.
			if(_bossRobotDataNameToDataTbl.ContainsKey(keyStr)){
				continue;
			}

			_bossRobotDataNameToDataTbl.Add(keyStr, data);
		}
		
		
		return	true;
	}
	
	//=============================================================
	// key情報生成
	//=============================================================
	
	// ボスロボ・データ名 To ボスロボ・ボイス情報（逆引きテーブルのキー値）を作る
	private	string	createBossRobotDataNameToDataTblKey(string bossRobotDataName){
		// The dictionary key is the data name itself, matched by ordinal, case-sensitive
		// comparison.
		if(string.IsNullOrEmpty(bossRobotDataName)){
			return	null;
		}
		return bossRobotDataName;
	}
}
