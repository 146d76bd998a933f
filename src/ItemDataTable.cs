/*
 * Stores room item rows, each an item type, a prefab name, an appearance weight and a positive
 * flag, in a serialized array read by index through getItemData and itemDataCount. clone creates a
 * new ScriptableObject and copies each row with the row's own clone, leaving null slots as null.
 */
using System;
using UnityEngine;

/** 
 * ゲーム内で使用することになるデータテーブルクラス.
 * エクセルから抽出したデータから、このゲームで必要なデータを抽出して構築する.
 */
public class ItemDataTable : AbstractExcelData<ItemDataTable> {
	#region Opened classes
	/** ルームで使用するアイテムのデータ. */
	[Serializable]
	public class ItemData {
		#region SerializeField Variables
		[SerializeField]
		private ItemTypedef.TYPE _itemType = ItemTypedef.TYPE.NONE;
		[SerializeField]
		private string _prefabName = string.Empty;
		/// <summary>
		/// Unsigned, so a row can never carry a negative weight.
		/// </summary>
		[SerializeField]
		private uint _appearanceRatioWeight = 0;
		[SerializeField]
		private bool _isPositive = false;
		#endregion	// SerializeField Variables

		#region Functions
		public ItemData() {}
		public ItemData(
			ItemTypedef.TYPE itemType,
			string prefabName,
			uint appearanceRatioWeight,
			bool isPositive
		) {
			_itemType = itemType;
			_prefabName = prefabName;
			_appearanceRatioWeight = appearanceRatioWeight;
			_isPositive = isPositive;
		}
		/// <summary>
		/// Every field is a value type or a string, so the clone shares no mutable state with the
		/// original.
		/// </summary>
		public ItemData clone() {
			return new ItemData(
				_itemType,
				_prefabName,
				_appearanceRatioWeight,
				_isPositive
			);
		}
		#endregion	// Functions

		#region Properties
		public ItemTypedef.TYPE itemType { get { return _itemType; } }
		public string prefabName { get { return _prefabName; } }
		public uint appearanceRatioWeight { get { return _appearanceRatioWeight; } }
		public bool isPositive { get { return _isPositive; } }
		#endregion	// Properties
	}
	#endregion	// Opened classes
	
	
	#region SerializeField Variables
	[SerializeField]
	private ItemData[] _itemDatas = null;
	#endregion  // SerializeField Variables

	
	#region Functions
	/// <summary>
	/// The new instance gets its own row array, built by cloneItemData.
	/// </summary>
	public override ItemDataTable clone() {
		ItemDataTable instance = ScriptableObject.CreateInstance<ItemDataTable>();
		instance._itemDatas = this.cloneItemData();
		return instance;
	}

	/// <summary>
	/// An empty source array yields null rather than an empty array.
	/// </summary>
	private ItemData[] cloneItemData() {
		int size = this.itemDataCount;
		if(size <= 0) {
			return null;
		}

		ItemData[] datas = new ItemData[size];
		for(int i=0; i<size; i++) {
			ItemData data = this.getItemData(i);
			if(data == null) {
				continue;
			}
			datas[i] = data.clone();
		}
		return datas;
	}
	#endregion  // Functions

	
	#region Properties
	public int itemDataCount {
		get { return (_itemDatas == null) ? 0 : _itemDatas.Length; }
	}
	/// <summary>
	/// Returns null instead of throwing when the array is null or isValidIndex rejects idx.
	/// </summary>
	public ItemData getItemData(int idx) {
		if(_itemDatas == null || !_itemDatas.isValidIndex(idx)) {
			return null;
		}
		return _itemDatas[idx];
	}
	#endregion	// Properties
}
