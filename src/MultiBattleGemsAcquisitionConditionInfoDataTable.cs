/*
 * Serialized table of condition entries, each holding a string key, a condition type and a
 * condition value kept as text. Callers read entries by position, or by key after initTable has
 * filled a dictionary from the entry array. destroyTable drops the dictionary and leaves the
 * entries in place. clone gives a new instance whose entries are copied but whose dictionary is
 * not built, so key lookups on the copy need initTable first.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiBattleGemsAcquisitionConditionInfoDataTable : AbstractExcelData<MultiBattleGemsAcquisitionConditionInfoDataTable>
{
	[System.Serializable]
	public class MultiBattleGemsAcquisitionConditionInfoData
	{
		[SerializeField]
		private string _conditionKey = string.Empty;
		[SerializeField]
		private MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE _conditionType;
		/// <summary>
		/// Kept as raw text whatever _conditionType is; nothing in this class parses or checks it.
		/// </summary>
		[SerializeField]
		private string _conditionVal = string.Empty;

		public MultiBattleGemsAcquisitionConditionInfoData()
		{
		}

		public MultiBattleGemsAcquisitionConditionInfoData(	string											conditionKey,
															MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE	conditionType,
															string											conditionVal
														)
		{
			_conditionKey	= conditionKey;
			_conditionType	= conditionType;
			_conditionVal	= conditionVal;
		}

		public string conditionKey {
			get {
				return _conditionKey;
			}
		}
		public MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE conditionType {
			get {
				return _conditionType;
			}
		}
		public string conditionVal {
			get {
				return _conditionVal;
			}
		}

		// 複製
		public MultiBattleGemsAcquisitionConditionInfoData clone()
		{
			// All three fields are strings or an enum, so the copy shares no mutable state with
			// the source.
			return	new MultiBattleGemsAcquisitionConditionInfoData(	_conditionKey,
																		_conditionType,
																		_conditionVal
																);
		}
	}

	[SerializeField]
	private MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData[]	_multiBattleGemsAcquisitionConditionInfoDatas;

	//検索用テーブル関連
	private Dictionary<string, MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData>	_conditionKeyToDataTbl	= null;


	public MultiBattleGemsAcquisitionConditionInfoDataTable()
	{
	}

	// MultiBattleGemsAcquisitionConditionInfoDataの数
	public int multiBattleGemsAcquisitionConditionInfoDataCount
	{
		get
		{
			return	(_multiBattleGemsAcquisitionConditionInfoDatas == null) ? 0 : _multiBattleGemsAcquisitionConditionInfoDatas.Length;
		}
	}

	/// <summary>
	/// パラメーターテーブルを初期化する
	/// </summary>
	/// <returns>テーブル初期化を成功したらtrue、失敗したらfalse</returns>
	public bool	initTable( ) {

		bool ret = true;

		// False only when the entry array is null; an empty array builds an empty dictionary and
		// still reports success.
		if( !initConditionKeyToDataTbl() ) {
			ret = false;
		}

		return	ret;
	}

	/// <summary>
	/// パラメーターテーブルを破棄する
	/// </summary>
	public void	destroyTable( ) {
		// Entries stay reachable through getMultiBattleGemsAcquisitionConditionInfoData; only key
		// lookups stop working until the next initTable.
		if( _conditionKeyToDataTbl != null ) {
			_conditionKeyToDataTbl.Clear();
			_conditionKeyToDataTbl = null;
		}
	}

	// MultiBattleGemsAcquisitionConditionInfoDataを取得
	public MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData getMultiBattleGemsAcquisitionConditionInfoData( int idx )
	{
		if( _multiBattleGemsAcquisitionConditionInfoDatas == null || !(_multiBattleGemsAcquisitionConditionInfoDatas.isValidIndex( idx ) ) ) {
			return	null;
		}

		return	_multiBattleGemsAcquisitionConditionInfoDatas[idx];
	}

	// 複製
	public override MultiBattleGemsAcquisitionConditionInfoDataTable clone()
	{
		// Only the entry array is copied into the new ScriptableObject; its key dictionary starts
		// null and has to be built by calling initTable on the copy.
		MultiBattleGemsAcquisitionConditionInfoDataTable	d = MultiBattleGemsAcquisitionConditionInfoDataTable.CreateInstance<MultiBattleGemsAcquisitionConditionInfoDataTable>();

		d._multiBattleGemsAcquisitionConditionInfoDatas = cloneMultiBattleGemsAcquisitionConditionInfoData();
		
		return	d;
	}

	/// <summary>
	/// 条件KeyでMultiBattleGemsAcquisitionConditionInfoDataを探す
	/// </summary>
	/// <param name="conditionKey">条件Key</param>
	public MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData findByConditionKey( string conditionKey ) {
		string														key;
		MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData d = null;

		// A null or empty key is rejected before the dictionary is touched, because the table
		// never stores such keys.
		if( string.IsNullOrEmpty( conditionKey ) ) {
			return null;
		}

		key = createConditionKeyToDataTblKey( conditionKey );

		// Returns null both when the table has not been built and when the key is absent; the two
		// cases look the same to the caller.
		if( _conditionKeyToDataTbl == null || !_conditionKeyToDataTbl.TryGetValue( key, out d ) ) {
			return null;
		}

		return	d;
	}

	public bool isExistByConditionKey( string conditionKey ) {
		string key;

		if( string.IsNullOrEmpty( conditionKey ) ) {
			return false;
		}

		key = createConditionKeyToDataTblKey( conditionKey );

		// Same lookup rules as findByConditionKey, but with no entry returned.
		return	( _conditionKeyToDataTbl != null && _conditionKeyToDataTbl.ContainsKey( key ) );
	}

	private MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData[] cloneMultiBattleGemsAcquisitionConditionInfoData()
	{
		int	cnt = multiBattleGemsAcquisitionConditionInfoDataCount;

		// A null or empty source array gives the copy a null array.
		if( cnt <= 0 ) {
			return	null;
		}

		MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData[]	datas = new MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData[cnt];

		for( int i = 0 ; i < cnt ; i++ ) {

			MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData	n = getMultiBattleGemsAcquisitionConditionInfoData(i);

			// A null entry stays a null slot at the same index, so positions in the copy match the
			// source.
			if( n == null ) {
				continue;
			}

			datas[i] = n.clone();
		}

		return	datas;
	}

	/// <summary>
	/// 条件KeyでMultiBattleGemsAcquisitionConditionInfoDataを探すテーブルを初期化
	/// </summary>
	/// <returns><c>true</c>, if condition key to data table was initialized, <c>false</c> otherwise.</returns>
	private bool	initConditionKeyToDataTbl() {

		if( _multiBattleGemsAcquisitionConditionInfoDatas == null ) {
			return false;
		}
		if( _conditionKeyToDataTbl == null ) {
			_conditionKeyToDataTbl = new Dictionary<string, MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData>();
		} else {
			// Reuse on a second call clears old pairs, so keys removed from the entries do not
			// linger.
			_conditionKeyToDataTbl.Clear();
		}

		for( int i = 0 ; i < multiBattleGemsAcquisitionConditionInfoDataCount ; i++ ) {

			MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData	d = getMultiBattleGemsAcquisitionConditionInfoData(i);

			if( d == null ) {
				continue;
			}

			string key = createConditionKeyToDataTblKey( d.conditionKey );

			// Entries without a key are skipped and can be reached only by index.
			if( string.IsNullOrEmpty( key ) ) {
				continue;
			}

			// The earliest entry wins on duplicates: entries 0 "win3", 1 "kill5", 2 "win3" give
			// "win3" mapped to entry 0, and entry 2 is reachable only by index.
			if( _conditionKeyToDataTbl.ContainsKey( key ) ) {
				continue;
			}

			_conditionKeyToDataTbl.Add( key, d );
		}

		return	true;
	}

	/// <summary>
	/// 条件KeyでMultiBattleGemsAcquisitionConditionInfoDataを探すテーブルのKey生成処理
	/// </summary>
	/// <returns>Key</returns>
	private string	createConditionKeyToDataTblKey( string conditionKey ) {
		// The one place lookup keys are formed, shared by building and searching; an empty string
		// becomes null so it is never stored.
		if( string.IsNullOrEmpty( conditionKey ) ) {
			return null;
		}

		return conditionKey;
	}
}
