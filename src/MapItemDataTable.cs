/*
 * Stores map item rows, each a string id, unsigned min and max values, an appear pattern id and
 * one unsigned count per item kind, and builds a lookup from id to row. initTable fills
 * _idToDataTbl from the serialized array, and findById and isExistById read only that dictionary,
 * returning null or false before initTable has run or after destroyTable. Rows with a null or
 * empty id are left out of the lookup. clone copies the rows but not the dictionary, so the copy
 * must be initialized again before searching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/** 
 * ゲーム内で使用することになるデータテーブルクラス.
 * エクセルから抽出したデータから、このゲームで必要なデータを抽出して構築する.
 */
public class MapItemDataTable : AbstractExcelData<MapItemDataTable> {
	#region Opened classes
	/** マップアイテムデータ. */
	[Serializable]
	public class MapItemData {
		#region SerializeField Variables
		[SerializeField]
		private string _id = string.Empty;
		[SerializeField]
		private uint _min = 0;
		[SerializeField]
		private uint _max = 0;
		[SerializeField]
		private string _appearPatternId = string.Empty;
		[SerializeField]
		private uint _fireUp = 0;
		[SerializeField]
		private uint _fireDown = 0;
		[SerializeField]
		private uint _fireFull = 0;
		[SerializeField]
		private uint _bombUp = 0;
		[SerializeField]
		private uint _bombDown = 0;
		[SerializeField]
		private uint _speedUp = 0;
		[SerializeField]
		private uint _speedDown = 0;
		[SerializeField]
		private uint _punch = 0;
		[SerializeField]
		private uint _powerGlove = 0;
		[SerializeField]
		private uint _kick = 0;
		[SerializeField]
		private uint _remote = 0;
		[SerializeField]
		private uint _pentration = 0;
		[SerializeField]
		private uint _skull = 0;
		[SerializeField]
		private uint _elasticity = 0;
		[SerializeField]
		private uint _key = 0;
		[SerializeField]
		private uint _crystal = 0;
		#endregion	// SerializeField Variables

		#region Functions
		public MapItemData() {}
		public MapItemData(
			string id,
			uint min,
			uint max,
			string appearPatternId,
			uint fireUp,
			uint fireDown,
			uint fireFull,
			uint bombUp,
			uint bombDown,
			uint speedUp,
			uint speedDown,
			uint punch,
			uint powerGlove,
			uint kick,
			uint remote,
			uint pentration,
			uint skull,
			uint elasticity,
			uint key,
			uint crystal
		) {
			_id = id;
			_min = min;
			_max = max;
			_appearPatternId = appearPatternId;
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
		/// Every field is a uint or a string, so the clone holds no mutable state shared with the
		/// original.
		/// </summary>
		public MapItemData clone() {
			return new MapItemData(
				_id,
				_min,
				_max,
				_appearPatternId,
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
		public uint min { get { return _min; } }
		public uint max { get { return _max; } }
		public string appearPatternId { get { return _appearPatternId; } }
		public uint fireUp { get { return _fireUp; } }
		public uint fireDown { get { return _fireDown; } }
		public uint fireFull { get { return _fireFull; } }
		public uint bombUp { get { return _bombUp; } }
		public uint bombDown { get { return _bombDown; } }
		public uint speedUp { get { return _speedUp; } }
		public uint speedDown { get { return _speedDown; } }
		public uint punch { get { return _punch; } }
		public uint powerGlove { get { return _powerGlove; } }
		public uint kick { get { return _kick; } }
		public uint remote { get { return _remote; } }
		public uint pentration { get { return _pentration; } }
		public uint skull { get { return _skull; } }
		public uint elasticity { get { return _elasticity; } }
		public uint key { get { return _key; } }
		public uint crystal { get { return _crystal; } }
		#endregion	// Properties
	}
	#endregion	// Opened classes
	
	
	#region SerializeField Variables
	[SerializeField]
	private MapItemData[] _mapItemDatas = null;
	#endregion  // SerializeField Variables

	#region Variables
	/** 指定されたキーのデータのテーブル. */
	private Dictionary<string, MapItemData> _idToDataTbl = null;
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
	public MapItemData getMapItemData(int idx) {
		if(_mapItemDatas == null || !_mapItemDatas.isValidIndex(idx)) {
			return null;
		}
		return _mapItemDatas[idx];
	}

	/// <summary>
	/// The copy has no lookup dictionary until initTable is called on it.
	/// </summary>
	public override MapItemDataTable clone() {
		MapItemDataTable instance = ScriptableObject.CreateInstance<MapItemDataTable>();
		instance._mapItemDatas = this.cloneMapItemData();
		return instance;
	}

	/// <summary>
	/// An empty source array yields null; null slots keep their index, so [a, null] becomes [a',
	/// null].
	/// </summary>
	private MapItemData[] cloneMapItemData() {
		int size = this.mapItemDataCount;
		if(size <= 0) {
			return null;
		}

		MapItemData[] datas = new MapItemData[size];
		for(int i=0; i<size; i++) {
			MapItemData data = this.getMapItemData(i);
			if(data == null) {
				continue;
			}
			datas[i] = data.clone();
		}
		return datas;
	}

	private bool initIdToDataTbl() {
		if(_mapItemDatas == null) {
			return false;
		}

		// データのテーブルを初期化.
		if(_idToDataTbl == null) {
			_idToDataTbl = new Dictionary<string, MapItemData>();
		} else {
			// Clearing lets initTable be called repeatedly without leftover entries.
			_idToDataTbl.Clear();
		}

		for(int i=0; i<this.mapItemDataCount; i++) {
			MapItemData mapItemData = this.getMapItemData(i);
			if(mapItemData == null) {
				continue;
			}

			string id = this.createIdToDataTblKey(mapItemData.id);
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
			_idToDataTbl.Add(id, mapItemData);
		}
		return true;
	}

	public MapItemData findById(string id) {
		// Rejecting empty input here means dataTblKey below is never null when passed to
		// TryGetValue.
		if(string.IsNullOrEmpty(id)) {
			return null;
		}

		// 指定されたキーのマップアイテムを検索.
		string dataTblKey = this.createIdToDataTblKey(id);
		MapItemData targetData = null;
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

		// 指定されたキーのマップアイテムの存在チェック.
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
	public int mapItemDataCount {
		get { return (_mapItemDatas == null) ? 0 : _mapItemDatas.Length; }
	}
	#endregion	// Properties
}
