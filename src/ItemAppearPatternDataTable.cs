/*
 * Stores item placement pattern rows, each a string id plus one flag per item kind, and builds a
 * lookup from id to row. initTable fills _idToDataTbl from the serialized array, and findById and
 * isExistById read only that dictionary, returning null or false before initTable has run or after
 * destroyTable. Rows with a null or empty id are left out of the lookup and can be reached only by
 * index. clone copies the rows but not the dictionary, so the copy must be initialized again
 * before searching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/** 
 * ゲーム内で使用することになるデータテーブルクラス.
 * エクセルから抽出したデータから、このゲームで必要なデータを抽出して構築する.
 */
public class ItemAppearPatternDataTable : AbstractExcelData<ItemAppearPatternDataTable> {
	#region Opened classes
	/** アイテム配置パターンデータ. */
	[Serializable]
	public class ItemAppearPatternData {
		#region SerializeField Variables
		[SerializeField]
		private string _id = string.Empty;
		[SerializeField]
		private bool _fireUp = false;
		[SerializeField]
		private bool _fireDown = false;
		[SerializeField]
		private bool _fireFull = false;
		[SerializeField]
		private bool _bombUp = false;
		[SerializeField]
		private bool _bombDown = false;
		[SerializeField]
		private bool _speedUp = false;
		[SerializeField]
		private bool _speedDown = false;
		[SerializeField]
		private bool _punch = false;
		[SerializeField]
		private bool _powerGlove = false;
		[SerializeField]
		private bool _kick = false;
		[SerializeField]
		private bool _remote = false;
		[SerializeField]
		private bool _pentration = false;
		[SerializeField]
		private bool _skull = false;
		[SerializeField]
		private bool _elasticity = false;
		[SerializeField]
		private bool _key = false;
		[SerializeField]
		private bool _crystal = false;
		#endregion	// SerializeField Variables

		#region Functions
		public ItemAppearPatternData() {}
		public ItemAppearPatternData(
			string id,
			bool fireUp,
			bool fireDown,
			bool fireFull,
			bool bombUp,
			bool bombDown,
			bool speedUp,
			bool speedDown,
			bool punch,
			bool powerGlove,
			bool kick,
			bool remote,
			bool pentration,
			bool skull,
			bool elasticity,
			bool key,
			bool crystal
		) {
			_id = id;
			_fireUp = fireUp;
			_fireDown = fireDown;
			_fireFull = fireFull;
			_bombUp = bombUp;
			_bombDown = bombDown;
			_speedUp = speedUp;
			_speedDown = speedDown;
			_punch = punch;
			_powerGlove = powerGlove;
			_kick = kick;
			_remote = remote;
			_pentration = pentration;
			_skull = skull;
			_elasticity = elasticity;
			_key = key;
			_crystal = crystal;
		}
		/// <summary>
		/// Every field is a bool or a string, so the clone holds no mutable state shared with the
		/// original.
		/// </summary>
		public ItemAppearPatternData clone() {
			return new ItemAppearPatternData(
				_id,
				_fireUp,
				_fireDown,
				_fireFull,
				_bombUp,
				_bombDown,
				_speedUp,
				_speedDown,
				_punch,
				_powerGlove,
				_kick,
				_remote,
				_pentration,
				_skull,
				_elasticity,
				_key,
				_crystal
			);
		}
		#endregion	// Functions

		#region Properties
		public string id { get { return _id; } }
		public bool fireUp { get { return _fireUp; } }
		public bool fireDown { get { return _fireDown; } }
		public bool fireFull { get { return _fireFull; } }
		public bool bombUp { get { return _bombUp; } }
		public bool bombDown { get { return _bombDown; } }
		public bool speedUp { get { return _speedUp; } }
		public bool speedDown { get { return _speedDown; } }
		public bool punch { get { return _punch; } }
		public bool powerGlove { get { return _powerGlove; } }
		public bool kick { get { return _kick; } }
		public bool remote { get { return _remote; } }
		public bool pentration { get { return _pentration; } }
		public bool skull { get { return _skull; } }
		public bool elasticity { get { return _elasticity; } }
		public bool key { get { return _key; } }
		public bool crystal { get { return _crystal; } }
		#endregion	// Properties
	}
	#endregion	// Opened classes
	
	
	#region SerializeField Variables
	[SerializeField]
	private ItemAppearPatternData[] _itemAppearPatternDatas = null;
	#endregion  // SerializeField Variables

	#region Variables
	/** 指定されたキーのデータのテーブル. */
	private Dictionary<string, ItemAppearPatternData> _idToDataTbl = null;
	#endregion  // Variables

	
	#region Functions
	/// <summary>
	/// Returns false only when the serialized array is null; empty or duplicate ids are skipped
	/// without failing.
	/// </summary>
	public bool initTable() {
		// データのテーブルを初期化.
		bool result = true;
		if(!this.initIdToDataTbl()) {
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Only the lookup is dropped; the serialized rows remain and initTable can rebuild it.
	/// </summary>
	public void destroyTable() {
		if(_idToDataTbl != null) {
			_idToDataTbl.Clear();
			_idToDataTbl = null;
		}
	}

	/// <summary>
	/// Returns null instead of throwing when the array is null or isValidIndex rejects idx.
	/// </summary>
	public ItemAppearPatternData getItemAppearPatternData(int idx) {
		if(_itemAppearPatternDatas == null || !_itemAppearPatternDatas.isValidIndex(idx)) {
			return null;
		}
		return _itemAppearPatternDatas[idx];
	}

	/// <summary>
	/// The copy has no lookup dictionary until initTable is called on it.
	/// </summary>
	public override ItemAppearPatternDataTable clone() {
		ItemAppearPatternDataTable instance = ScriptableObject.CreateInstance<ItemAppearPatternDataTable>();
		instance._itemAppearPatternDatas = this.cloneItemAppearPatternData();
		return instance;
	}

	/// <summary>
	/// An empty source array yields null; null slots keep their index, so [a, null] becomes [a',
	/// null].
	/// </summary>
	private ItemAppearPatternData[] cloneItemAppearPatternData() {
		int size = this.itemAppearPatternDataCount;
		if(size <= 0) {
			return null;
		}

		ItemAppearPatternData[] datas = new ItemAppearPatternData[size];
		for(int i=0; i<size; i++) {
			ItemAppearPatternData data = this.getItemAppearPatternData(i);
			if(data == null) {
				continue;
			}
			datas[i] = data.clone();
		}
		return datas;
	}

	private bool initIdToDataTbl() {
		if(_itemAppearPatternDatas == null) {
			return false;
		}

		// データのテーブルを初期化.
		if(_idToDataTbl == null) {
			_idToDataTbl = new Dictionary<string, ItemAppearPatternData>();
		} else {
			// Clearing lets initTable be called repeatedly without leftover entries.
			_idToDataTbl.Clear();
		}

		for(int i=0; i<this.itemAppearPatternDataCount; i++) {
			ItemAppearPatternData itemAppearPatternData = this.getItemAppearPatternData(i);
			if(itemAppearPatternData == null) {
				continue;
			}

			string id = this.createIdToDataTblKey(itemAppearPatternData.id);
			// A null or empty id becomes null from createIdToDataTblKey and is skipped, since
			// Dictionary cannot take a null key.
			if(string.IsNullOrEmpty(id)) {
				continue;
			}
			// With duplicate ids the first row in array order wins; later rows with that id are
			// reachable only by index.
			if(_idToDataTbl.ContainsKey(id)) {
				continue;
			}
			_idToDataTbl.Add(id, itemAppearPatternData);
		}
		return true;
	}

	public ItemAppearPatternData findById(string id) {
		// Rejecting empty input here means dataTblKey below is never null when passed to
		// TryGetValue.
		if(string.IsNullOrEmpty(id)) {
			return null;
		}

		// 指定されたキーのアイテム配置パターンを検索.
		string dataTblKey = this.createIdToDataTblKey(id);
		ItemAppearPatternData targetData = null;
		if(_idToDataTbl == null || !_idToDataTbl.TryGetValue(dataTblKey, out targetData)) {
			return null;
		}
		return targetData;
	}

	public bool isExistById(string id) {
		// Same guard as findById, so ContainsKey never receives a null key.
		if(string.IsNullOrEmpty(id)) {
			return false;
		}

		// 指定されたキーのアイテム配置パターンの存在チェック.
		string dataTblKey = this.createIdToDataTblKey(id);
		return (_idToDataTbl != null && _idToDataTbl.ContainsKey(dataTblKey));
	}

	/** データテーブルのキーを作る. */
	private string createIdToDataTblKey(string id) {
		if(string.IsNullOrEmpty(id)) {
			return null;
		}
		return id;
	}
	#endregion  // Functions

	
	#region Properties
	/// <summary>
	/// Counts every slot, null ones included.
	/// </summary>
	public int itemAppearPatternDataCount {
		get { return (_itemAppearPatternDatas == null) ? 0 : _itemAppearPatternDatas.Length; }
	}
	#endregion	// Properties
}
