/*
 * Holds equipment cost rows loaded into a Unity asset and builds a lookup from cost type to row.
 * The serialized array _equipmentInfoDatas is the source of data, and initTable fills the
 * _costTypeToDataTbl dictionary from it. findByCostType and isExistByCostType read only that
 * dictionary, so they return null or false before initTable has run and again after destroyTable.
 * clone copies the rows into a new instance but not the dictionary, so the copy needs its own
 * initTable call before it can be searched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/** 
 * ゲーム内で使用することになるデータテーブルクラス.
 * エクセルから抽出したデータから、このゲームで必要なデータを抽出して構築する.
 */
public class EquipmentInfoDataTable : AbstractExcelData<EquipmentInfoDataTable> {
	#region Opened classes
	/** データクラス. */
	[Serializable]
	public class EquipmentInfoData {
		#region SerializeField Variables
		[SerializeField]
		private EquipmentInfoTypedef.TYPE _costType = EquipmentInfoTypedef.TYPE.NONE;
		[SerializeField]
		private int[] _cost = null;
		#endregion	// SerializeField Variables
		
		#region Functions
		public EquipmentInfoData() {}
		public EquipmentInfoData(
			EquipmentInfoTypedef.TYPE costType,
			int[] cost
		) {
			_costType = costType;
			_cost = cost;
		}
		/// <summary>
		/// Copies both fields into a new object; the cost array is passed by reference, so the
		/// original and the clone point at the same int array.
		/// </summary>
		public EquipmentInfoData clone() {
			return new EquipmentInfoData(
				_costType,
				_cost
			);
		}
		#endregion	// Functions

		#region Properties
		public EquipmentInfoTypedef.TYPE costType { get { return _costType; } }
		public int[] cost { get { return _cost; } }
		#endregion	// Properties
	}
	#endregion	// Opened classes
	
	#region SerializeField Variables
	[SerializeField]
	private EquipmentInfoData[] _equipmentInfoDatas = null;
	#endregion  // SerializeField Variables

	#region Variables
	/** 指定されたキーのコストデータのテーブル. */
	private Dictionary<EquipmentInfoTypedef.TYPE, EquipmentInfoData> _costTypeToDataTbl = null;
	#endregion  // Variables

	
	#region Functions
	/// <summary>
	/// Returns false only when the serialized array is null, for example on a clone made from an
	/// empty array; otherwise true, even if every slot was null.
	/// </summary>
	public bool initTable() {
		// コストデータのテーブルを初期化.
		bool result = true;
		if(!this.initCostTypeToDataTbl()) {
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Only the lookup is dropped; the serialized rows stay, so a later initTable can rebuild it.
	/// </summary>
	public void destroyTable() {
		if(_costTypeToDataTbl != null) {
			_costTypeToDataTbl.Clear();
			_costTypeToDataTbl = null;
		}
	}

	/// <summary>
	/// Returns null instead of throwing when the array is null or isValidIndex rejects idx, so
	/// callers must also handle null slots.
	/// </summary>
	public EquipmentInfoData getEquipmentInfoData(int idx) {
		if(_equipmentInfoDatas == null || !_equipmentInfoDatas.isValidIndex(idx)) {
			return null;
		}
		return _equipmentInfoDatas[idx];
	}

	/// <summary>
	/// The new instance has no lookup dictionary until initTable is called on it.
	/// </summary>
	public override EquipmentInfoDataTable clone() {
		EquipmentInfoDataTable instance = ScriptableObject.CreateInstance<EquipmentInfoDataTable>();
		instance._equipmentInfoDatas = this.cloneEquipmentInfoData();
		return instance;
	}

	private EquipmentInfoData[] cloneEquipmentInfoData() {
		int size = this.equipmentInfoDataCount;
		// An empty source array becomes null here, not an empty array.
		if(size <= 0) {
			return null;
		}

		EquipmentInfoData[] datas = new EquipmentInfoData[size];
		for(int i=0; i<size; i++) {
			EquipmentInfoData data = this.getEquipmentInfoData(i);
			// Null source slots stay null at the same index, so [a, null, b] becomes [a', null,
			// b'].
			if(data == null) {
				continue;
			}
			datas[i] = data.clone();
		}
		return datas;
	}

	private bool initCostTypeToDataTbl() {
		if(_equipmentInfoDatas == null) {
			return false;
		}

		// コストデータのテーブルを初期化.
		if(_costTypeToDataTbl == null) {
			_costTypeToDataTbl = new Dictionary<EquipmentInfoTypedef.TYPE, EquipmentInfoData>();
		} else {
			// Clearing lets initTable be called again without leaving rows from an earlier build.
			_costTypeToDataTbl.Clear();
		}

		for(int i=0; i<this.equipmentInfoDataCount; i++) {
			EquipmentInfoData equipmentInfoData = this.getEquipmentInfoData(i);
			if(equipmentInfoData == null) {
				continue;
			}

			EquipmentInfoTypedef.TYPE costType = this.createCostTypeToDataTblKey(equipmentInfoData.costType);
			// With duplicate cost types the first row in array order wins; later rows with that
			// type are reachable only by index.
			if(_costTypeToDataTbl.ContainsKey(costType)) {
				continue;
			}
			_costTypeToDataTbl.Add(costType, equipmentInfoData);
		}
		return true;
	}

	public EquipmentInfoData findByCostType(EquipmentInfoTypedef.TYPE costType) {
		// 指定されたキーのコストデータを検索.
		EquipmentInfoTypedef.TYPE dataTblKey = this.createCostTypeToDataTblKey(costType);
		EquipmentInfoData targetData = null;
		if(_costTypeToDataTbl == null || !_costTypeToDataTbl.TryGetValue(dataTblKey, out targetData)) {
			return null;
		}
		return targetData;
	}

	public bool isExistByCostType(EquipmentInfoTypedef.TYPE costType) {
		// 指定されたキーのコストデータの存在チェック.
		EquipmentInfoTypedef.TYPE dataTblKey = this.createCostTypeToDataTblKey(costType);
		return (_costTypeToDataTbl != null && _costTypeToDataTbl.ContainsKey(dataTblKey));
	}

	/** データテーブルのキーを作る. */
	private EquipmentInfoTypedef.TYPE createCostTypeToDataTblKey(EquipmentInfoTypedef.TYPE costType) {
		// The key is the cost type unchanged; building and both lookups pass through here so their
		// keys always match.
		return costType;
	}
	#endregion  // Functions

	
	#region Properties
	public int equipmentInfoDataCount {
		get { return (_equipmentInfoDatas == null) ? 0 : _equipmentInfoDatas.Length; }
	}
	#endregion	// Properties
}
