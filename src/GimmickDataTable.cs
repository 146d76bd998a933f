/*
 * Stores gimmick rows, each a gimmick type and an integer priority, in a serialized array read by
 * index through getGimmickData and gimmickDataCount. clone creates a new ScriptableObject and
 * fills it with per-row copies, leaving null slots as null.
 */
using System;
using UnityEngine;

/** 
 * ゲーム内で使用することになるデータテーブルクラス.
 * エクセルから抽出したデータから、このゲームで必要なデータを抽出して構築する.
 */
public class GimmickDataTable : AbstractExcelData<GimmickDataTable> {
	#region Opened classes
	/** ルームで使用するトラップのデータ. */
	[Serializable]
	public class GimmickData {
		#region SerializeField Variables
		[SerializeField]
		private GimmickTypedef.TYPE _gimmickType = GimmickTypedef.TYPE.NONE;
		[SerializeField]
		private int _priority = 0;
		#endregion	// SerializeField Variables

		#region Functions
		public GimmickData() {}
		public GimmickData(
			GimmickTypedef.TYPE gimmickType,
			int priority
		) {
			_gimmickType = gimmickType;
			_priority = priority;
		}
		public GimmickData clone() {
			return new GimmickData(
				_gimmickType,
				_priority
			);
		}
		#endregion	// Functions

		#region Properties
		public GimmickTypedef.TYPE gimmickType { get { return _gimmickType; } }
		public int priority { get { return _priority; } }
		#endregion	// Properties
	}
	#endregion	// Opened classes
	
	
	#region SerializeField Variables
	[SerializeField]
	private GimmickData[] _gimmickDatas = null;
	#endregion  // SerializeField Variables

	
	#region Functions
	/// <summary>
	/// Both row fields are value types, so the copied rows share nothing with this instance.
	/// </summary>
	public override GimmickDataTable clone() {
		GimmickDataTable instance = ScriptableObject.CreateInstance<GimmickDataTable>();
		instance._gimmickDatas = this.cloneGimmickData();
		return instance;
	}

	/// <summary>
	/// An empty source array yields null rather than an empty array.
	/// </summary>
	private GimmickData[] cloneGimmickData() {
		int size = this.gimmickDataCount;
		if(size <= 0) {
			return null;
		}

		GimmickData[] datas = new GimmickData[size];
		for(int i=0; i<size; i++) {
			GimmickData data = this.getGimmickData(i);
			if(data == null) {
				continue;
			}
			datas[i] = data.clone();
		}
		return datas;
	}
	#endregion  // Functions

	
	#region Properties
	public int gimmickDataCount {
		get { return (_gimmickDatas == null) ? 0 : _gimmickDatas.Length; }
	}
	/// <summary>
	/// Returns null instead of throwing when the array is null or isValidIndex rejects idx.
	/// </summary>
	public GimmickData getGimmickData(int idx) {
		if(_gimmickDatas == null || !_gimmickDatas.isValidIndex(idx)) {
			return null;
		}
		return _gimmickDatas[idx];
	}
	#endregion	// Properties
}
