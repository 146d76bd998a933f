/*
 * Keeps boss NPC rows converted from a spreadsheet in a serialized array and builds a runtime
 * dictionary from each boss key to its row. initTable must run after the array is loaded or
 * edited, because findByBossCharaKey and isExistByBossCharaKey read only the dictionary and report
 * nothing until it exists. destroyTable drops the dictionary again. clone copies the rows into a
 * new instance but not the dictionary, so the copy needs its own initTable call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エクセルから変換されるボスNPCデータのScriptableObject
/// </summary>
public class BossNPCDataTable : AbstractExcelData<BossNPCDataTable>
{
	[System.Serializable]
	public class BossNPCData
	{
		[SerializeField]
		private CharacterInfoTypedef.CONTENT_TYPE	_characterContentType;	// 敵のコンテンツ種別
		[SerializeField]
		private string	_bossCharaKey				= string.Empty;												// ボスNPCのキー
		[SerializeField]
		private string	_aiPackName					= string.Empty;												// AI定義のパック名
		[SerializeField]
		private string	_aiFileName					= string.Empty;												// AI定義のファイル名
		[SerializeField]
		private string	_battleStartVoice			= string.Empty;												// バトル開始時のボイス
		[SerializeField]
		private string	_battleEndVoice				= string.Empty;												// バトル終了時のボイス

		public BossNPCData()
		{
		}
		public BossNPCData(
			string										bossCharaKey,
			CharacterInfoTypedef.CONTENT_TYPE			characterContentType,
			string										aiPackName,
			string										aiFileName,
			string										battleStartVoice,
			string										battleEndVoice
		)
		{
			_bossCharaKey				= bossCharaKey;
			_characterContentType		= characterContentType;
			_aiPackName					= aiPackName;
			_aiFileName					= aiFileName;
			_battleStartVoice			= battleStartVoice;
			_battleEndVoice				= battleEndVoice;
		}

		public string bossCharaKey
		{
			get{ return _bossCharaKey; }
		}
		public CharacterInfoTypedef.CONTENT_TYPE characterContentType
		{
			get{ return _characterContentType; }
		}
		public string aiPackName
		{
			get{ return _aiPackName; }
		}
		public string aiFileName
		{
			get{ return _aiFileName; }
		}
		public string battleStartVoice
		{
			get{ return _battleStartVoice; }
		}
		public string battleEndVoice
		{
			get{ return _battleEndVoice; }
		}

		/// <summary>
		/// A field-by-field copy of a value-type enum and immutable strings, so the result shares
		/// no mutable state with this row.
		/// </summary>
		public BossNPCData clone()
		{
			return new BossNPCData(
				_bossCharaKey,
				_characterContentType,
				_aiPackName,
				_aiFileName,
				_battleStartVoice,
				_battleEndVoice
			);
		}
	}

	#region Define フィールド

	[SerializeField]
	private BossNPCData[]						_bossNPCDatas;				// ボスNPCのデータ配列
	/// <summary>
	/// Not serialized: it is null after loading and is filled only by initBossCharaKeyToDataTbl.
	/// </summary>
	private Dictionary<string, BossNPCData>		_bossCharaKeyToDataTbl;		// ボスNPCのキーからデータを引くためのテーブル

	#endregion

	#region プロパティアクセサ

	/// <summary>
	/// Reports 0 when the serialized array is null, so loops bounded by this count are skipped
	/// instead of throwing.
	/// </summary>
	public int bossNPCDataCount{ get{ return (_bossNPCDatas == null) ? 0 : _bossNPCDatas.Length; } }

	#endregion

	#region method

	public BossNPCDataTable()
	{
	}

	/// <summary>
	/// ボスNPCデータテーブルの初期化
	/// プランナーが編集した値を反映させた際はこの関数を必ず呼ぶ。
	/// </summary>
	public bool initTable()
	{
		bool result = true;
		// Fails only when the row array is null; rows with empty or repeated keys are skipped and
		// still count as success.
		if( !initBossCharaKeyToDataTbl() ){
			result = false;
		}
		return result;
	}
	
	/// <summary>
	/// ボスNPCデータテーブルの終了処理
	/// </summary>
	public void destroyTable()
	{
		if( _bossCharaKeyToDataTbl != null ){
			_bossCharaKeyToDataTbl.Clear();
			_bossCharaKeyToDataTbl	= null;
		}
	}

	/// <summary>
	/// ボスNPCデータを取得
	/// </summary>
	/// <param name="idx">配列内のインデックス</param>
	/// <returns>ボスNPCデータ</returns>
	public BossNPCData getBossNPCData(int idx)
	{
		// Returns null for a null array or an index that isValidIndex rejects; the clone and
		// index-building loops treat null as a row to skip.
		if( _bossNPCDatas == null	||
			!_bossNPCDatas.isValidIndex(idx)
		){
			return null;
		}
		return _bossNPCDatas[idx];
	}

	public override BossNPCDataTable clone()
	{
		// ScriptableObjects are created through CreateInstance; only the row array is carried
		// over, and the new table's lookup dictionary stays null.
		BossNPCDataTable newTbl = ScriptableObject.CreateInstance<BossNPCDataTable>();
		newTbl._bossNPCDatas	= cloneBossNPCData();
		return newTbl;
	}

	/// <summary>
	/// BossNPC情報データテーブルからボスNPCのキーで引いたボスNPCデータを取得
	/// </summary>
	/// <param name="bossCharaKey">ボスNPCのキー</param>
	/// <returns>取得したボスNPCデータ</returns>
	public BossNPCData findByBossCharaKey(string bossCharaKey)
	{
		if( string.IsNullOrEmpty(bossCharaKey) ){
			return null;
		}

		// The key passes through unchanged here, since the empty case was already rejected above.
		string bossCharaKeyToDataTblKey = createBossCharaKeyToDataTblKey(bossCharaKey);

		BossNPCData data = null;
		if( _bossCharaKeyToDataTbl == null ||
		    !_bossCharaKeyToDataTbl.TryGetValue(bossCharaKeyToDataTblKey, out data) )
		{
			return null;
		}
		return data;
	}

	/// <summary>
	/// BossNPC情報データテーブルからボスNPCのキーで引いたボスNPCデータが存在するか
	/// </summary>
	/// <param name="bossCharaKey">ボスNPCのキー</param>
	/// <returns>存在したか</returns>
	public bool isExistByBossCharaKey(string bossCharaKey)
	{
		if( string.IsNullOrEmpty(bossCharaKey) ){
			return false;
		}
		string bossCharaKeyToDataTblKey = createBossCharaKeyToDataTblKey(bossCharaKey);
		return _bossCharaKeyToDataTbl != null && _bossCharaKeyToDataTbl.ContainsKey(bossCharaKeyToDataTblKey);
	}

	/// <summary>
	/// ボスNPCデータ配列のクローンを生成
	/// </summary>
	/// <returns>クローン</returns>
	private BossNPCData[] cloneBossNPCData()
	{
		int newTableCount = bossNPCDataCount;
		// A null or empty source gives a null array rather than an empty one, so the clone's count
		// reads 0 either way.
		if( newTableCount <= 0 ){
			return null;
		}
		BossNPCData[] result = new BossNPCData[newTableCount];
		for( int i = 0; i < newTableCount; i++ ){
			BossNPCData tbl = getBossNPCData(i);
			if( tbl == null ){
				continue;
			}
			result[i] = tbl.clone();
		}
		return result;
	}

	/// <summary>
	/// ボスNPCのキーからデータを引くためのテーブルを初期化
	/// </summary>
	/// <returns>処理が成功したか</returns>
	private bool initBossCharaKeyToDataTbl()
	{
		if( _bossNPCDatas == null ){
			return false;
		}

		// Reusing and clearing the existing dictionary means a second initTable call rebuilds from
		// the current rows rather than keeping stale entries.
		if( _bossCharaKeyToDataTbl == null ){
			_bossCharaKeyToDataTbl = new Dictionary<string, BossNPCData>();
		} else {
			_bossCharaKeyToDataTbl.Clear();
		}

		for( int i = 0; i < bossNPCDataCount; i++ ){
			BossNPCData tbl = getBossNPCData(i);
			if( tbl == null ){
				continue;
			}
			string bossCharaKeyToDataTblKey = createBossCharaKeyToDataTblKey(tbl.bossCharaKey);
			if( string.IsNullOrEmpty(bossCharaKeyToDataTblKey) ){
				continue;
			}
			// When two rows share a key, the earlier row wins: if rows 0 and 3 are both keyed "A",
			// "A" maps to row 0 and row 3 is reachable only by index.
			if( _bossCharaKeyToDataTbl.ContainsKey(bossCharaKeyToDataTblKey) ){
				continue;
			}
			_bossCharaKeyToDataTbl.Add(bossCharaKeyToDataTblKey, tbl);
		}
		return true;
	}

	/// <summary>
	/// BossNPC情報データテーブルからボスNPCのキーで引く連想配列用のキーを作成
	/// </summary>
	/// <param name="bossCharaKey">ボスNPCのキー</param>
	/// <returns>BossNPC情報データテーブルからボスNPCのキーで引く連想配列用のキー</returns>
	private string createBossCharaKeyToDataTblKey(string bossCharaKey)
	{
		// Returns null for an empty key, which the index builder uses to skip rows that have no
		// key.
		if( string.IsNullOrEmpty(bossCharaKey) ){
			return null;
		}
		return bossCharaKey;
	}

	#endregion // method
}
