/*
 * Keeps each boss NPC's starting equipment (item counts, ability flags and bomb type) as
 * spreadsheet-converted rows, and indexes them by boss key in a runtime dictionary. The dictionary
 * is not serialized, so initTable has to be called after loading or editing the rows before
 * findByBossCharaKey or isExistByBossCharaKey can succeed; until then both report nothing.
 * destroyTable clears and drops the dictionary. clone produces a new instance holding copied rows
 * and no dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エクセルから変換されるボスNPC装備アイテムデータのScriptableObject
/// </summary>
public class BossNPCEquipmentItemDataTable : AbstractExcelData<BossNPCEquipmentItemDataTable>
{
	[Serializable]
	public class BossNPCEquipmentItemData
	{
		/// <summary>
		/// The three counts are stored exactly as read, with no clamping in this class.
		/// </summary>
		[SerializeField]
		private int		_speedUpItemCount		= 0;									// スピードアイテムの数
		[SerializeField]
		private int		_fireUpItemCount		= 0;									// 爆弾の威力アイテムの数
		[SerializeField]
		private int		_bombUpItemCount		= 0;									// 爆弾の数アイテムの数
		/// <summary>
		/// Four independent flags; any combination can be set for one boss.
		/// </summary>
		[SerializeField]
		private bool	_kickable				= false;								// キックを装備しているか
		[SerializeField]
		private bool	_punchable				= false;								// パンチを装備しているか
		[SerializeField]
		private bool	_throwable				= false;								// 投げを装備しているか
		[SerializeField]
		private bool	_fullFire				= false;								// フルファイアを装備しているか
		/// <summary>
		/// No initializer, so a row built with the parameterless constructor holds the enum's zero
		/// value.
		/// </summary>
		[SerializeField]
		private Bomb.TYPE _bombType;						// 装備している爆弾の種別
		[SerializeField]
		private string	_bossCharaKey				= string.Empty;						// ボスNPCのキー

		public BossNPCEquipmentItemData()
		{
		}
		/// <summary>
		/// The argument order puts the key first, unlike the field order; clone passes its
		/// arguments in this same order.
		/// </summary>
		public BossNPCEquipmentItemData(
			string									bossCharaKey,
			int										speedUpItemCount,
			int										fireUpItemCount,
			int										bombUpItemCount,
			bool									kickable,
			bool									punchable,
			bool									throwable,
			bool									fullFire,
			Bomb.TYPE								bombType
		)
		{
			_bossCharaKey				= bossCharaKey;
			_speedUpItemCount			= speedUpItemCount;
			_fireUpItemCount			= fireUpItemCount;
			_bombUpItemCount			= bombUpItemCount;
			_kickable					= kickable;
			_punchable					= punchable;
			_throwable					= throwable;
			_fullFire					= fullFire;
			_bombType					= bombType;
		}

		public string bossCharaKey
		{
			get{ return _bossCharaKey; }
		}
		public int speedUpItemCount
		{
			get{ return _speedUpItemCount; }
		}
		public int fireUpItemCount
		{
			get{ return _fireUpItemCount; }
		}
		public int bombUpItemCount
		{
			get{ return _bombUpItemCount; }
		}
		public bool kickable
		{
			get{ return _kickable; }
		}
		public bool punchable
		{
			get{ return _punchable; }
		}
		public bool throwable
		{
			get{ return _throwable; }
		}
		public bool fullFire
		{
			get{ return _fullFire; }
		}
		public Bomb.TYPE bombType
		{
			get{ return _bombType; }
		}

		/// <summary>
		/// 自身を複製した結果を返す。
		/// </summary>
		/// <returns>複製</returns>
		public BossNPCEquipmentItemData clone()
		{
			// Every field is a value type or an immutable string, so this copy is fully
			// independent of the source row.
			return new BossNPCEquipmentItemData(
				_bossCharaKey,
				_speedUpItemCount,
				_fireUpItemCount,
				_bombUpItemCount,
				_kickable,
				_punchable,
				_throwable,
				_fullFire,
				_bombType
			);
		}
	}

	#region Define フィールド

	[SerializeField]
	private BossNPCEquipmentItemData[]						_bossNPCEquipmentItemDatas;			// ボスNPCが初期から装備しているもののデータ配列
	/// <summary>
	/// Built from the row array at runtime; null until initTable succeeds and again after
	/// destroyTable.
	/// </summary>
	private Dictionary<string, BossNPCEquipmentItemData>	_bossCharaKeyToDataTbl;				// ボスNPCのキーからデータを引くためのテーブル

	#endregion

	#region プロパティアクセサ

	/// <summary>
	/// A null array counts as 0, which makes cloning and index building no-ops instead of errors.
	/// </summary>
	public int bossNPCEquipmentItemDataCount{ get{ return (_bossNPCEquipmentItemDatas == null) ? 0 : _bossNPCEquipmentItemDatas.Length; } }

	#endregion

	#region method

	public BossNPCEquipmentItemDataTable()
	{
	}

	/// <summary>
	/// ボスNPC装備アイテムデータテーブルの初期化
	/// プランナーが編集した値を反映させた際はこの関数を必ず呼ぶ。
	/// </summary>
	public bool initTable()
	{
		bool result = true;
		// Returns false only when no row array exists; skipped rows do not make it fail.
		if( !initBossCharaKeyToDataTbl() ){
			result = false;
		}
		return result;
	}
	
	/// <summary>
	/// ボスNPC装備アイテムデータテーブルの終了処理
	/// </summary>
	public void destroyTable()
	{
		if( _bossCharaKeyToDataTbl != null ){
			_bossCharaKeyToDataTbl.Clear();
			_bossCharaKeyToDataTbl	= null;
		}
	}

	/// <summary>
	/// ボスNPC装備アイテムデータを取得
	/// </summary>
	/// <param name="idx">配列内のインデックス</param>
	/// <returns>ボスNPC装備アイテムデータ</returns>
	public BossNPCEquipmentItemData getBossNPCEquipmentItemData(int idx)
	{
		// Null-array or out-of-range requests give null rather than an exception.
		if( _bossNPCEquipmentItemDatas == null	||
			!_bossNPCEquipmentItemDatas.isValidIndex(idx)
		){
			return null;
		}
		return _bossNPCEquipmentItemDatas[idx];
	}

	public override BossNPCEquipmentItemDataTable clone()
	{
		// The new instance gets copied rows, so editing it leaves this table untouched.
		BossNPCEquipmentItemDataTable newTbl = ScriptableObject.CreateInstance<BossNPCEquipmentItemDataTable>();
		newTbl._bossNPCEquipmentItemDatas	= cloneBossNPCEquipmentItemData();
		return newTbl;
	}

	/// <summary>
	/// ボスNPC装備アイテム情報データテーブルからボスNPCのキーで引いたボスNPC装備アイテムデータを取得。
	/// </summary>
	/// <param name="bossCharaKey">ボスNPCのキー</param>
	/// <returns>取得したボスNPC装備アイテムデータ</returns>
	public BossNPCEquipmentItemData findByBossCharaKey(string bossCharaKey)
	{
		if( string.IsNullOrEmpty(bossCharaKey) ){
			return null;
		}

		string bossCharaKeyToDataTblKey = createBossCharaKeyToDataTblKey(bossCharaKey);

		BossNPCEquipmentItemData data = null;
		// A table whose initTable was never run returns null here even when a matching row exists
		// in the array.
		if( _bossCharaKeyToDataTbl == null ||
		    !_bossCharaKeyToDataTbl.TryGetValue(bossCharaKeyToDataTblKey, out data) )
		{
			return null;
		}
		return data;
	}

	/// <summary>
	/// ボスNPC装備アイテム情報データテーブルからボスNPCのキーで引いたボスNPC装備アイテムデータが存在するか
	/// </summary>
	/// <param name="bossCharaKey">ボスNPCのキー</param>
	/// <returns>存在したか</returns>
	public bool isExistByBossCharaKey(string bossCharaKey)
	{
		if( string.IsNullOrEmpty(bossCharaKey) ){
			return false;
		}
		string bossCharaKeyToDataTblKey = createBossCharaKeyToDataTblKey(bossCharaKey);
		// Same lookup as findByBossCharaKey, but it reports only whether the key is present.
		return _bossCharaKeyToDataTbl != null && _bossCharaKeyToDataTbl.ContainsKey(bossCharaKeyToDataTblKey);
	}

	/// <summary>
	/// ボスNPC装備アイテムデータ配列のクローンを生成
	/// </summary>
	/// <returns>クローン</returns>
	private BossNPCEquipmentItemData[] cloneBossNPCEquipmentItemData()
	{
		int newTableCount = bossNPCEquipmentItemDataCount;
		// Zero rows produce null instead of an empty array.
		if( newTableCount <= 0 ){
			return null;
		}
		BossNPCEquipmentItemData[] result = new BossNPCEquipmentItemData[newTableCount];
		for( int i = 0; i < newTableCount; i++ ){
			BossNPCEquipmentItemData tbl = getBossNPCEquipmentItemData(i);
			// A null slot in the source stays null in the copy at the same index, which keeps
			// indexes aligned.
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
		if( _bossNPCEquipmentItemDatas == null ){
			return false;
		}

		if( _bossCharaKeyToDataTbl == null ){
			_bossCharaKeyToDataTbl = new Dictionary<string, BossNPCEquipmentItemData>();
		} else {
			// Clearing rather than replacing keeps one dictionary instance across repeated
			// initTable calls.
			_bossCharaKeyToDataTbl.Clear();
		}

		for( int i = 0; i < bossNPCEquipmentItemDataCount; i++ ){
			BossNPCEquipmentItemData tbl = getBossNPCEquipmentItemData(i);
			if( tbl == null ){
				continue;
			}
			string bossCharaKeyToDataTblKey = createBossCharaKeyToDataTblKey(tbl.bossCharaKey);
			if( string.IsNullOrEmpty(bossCharaKeyToDataTblKey) ){
				continue;
			}
			// The first row for a key is kept and later duplicates are ignored; if rows 1 and 4
			// share a key, row 1 ends up in the dictionary.
			if( _bossCharaKeyToDataTbl.ContainsKey(bossCharaKeyToDataTblKey) ){
				continue;
			}
			_bossCharaKeyToDataTbl.Add(bossCharaKeyToDataTblKey, tbl);
		}
		return true;
	}

	/// <summary>
	/// ボスNPC装備アイテム情報データテーブルからボスNPCのキーで引く連想配列用のキーを作成
	/// </summary>
	/// <param name="bossCharaKey">ボスNPCのキー</param>
	/// <returns>ボスNPC装備アイテム情報データテーブルからボスNPCのキーで引く連想配列用のキー</returns>
	private string createBossCharaKeyToDataTblKey(string bossCharaKey)
	{
		// Key derivation is the identity, except that an empty key maps to null.
		if( string.IsNullOrEmpty(bossCharaKey) ){
			return null;
		}
		return bossCharaKey;
	}

	#endregion // method
}
