/*
 * Stores equipment rows, each a key plus item counts, ability flags and a bomb type, and looks
 * them up by array position or by key. Key lookup depends on a dictionary that exists only after
 * initTable and is dropped by destroyTable; before initTable or after destroyTable, key lookups
 * give null or false. The dictionary is not marked for serialization and clone does not copy it,
 * so a cloned table needs its own initTable call. Rows with an empty key are skipped, and on
 * duplicate keys the first row wins.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiBattleEquipmentItemDataTable : AbstractExcelData<MultiBattleEquipmentItemDataTable> {
	[System.Serializable]
	public class MultiBattleEquipmentItemData {
		[SerializeField] private string		_equipmentItemKey	= string.Empty;
		[SerializeField] private int		_speedUpItemCount	= 0;
		[SerializeField] private int		_fireUpItemCount	= 0;
		[SerializeField] private int		_bombUpItemCount	= 0;
		[SerializeField] private bool		_kickable			= false;
		[SerializeField] private bool		_punchable			= false;
		[SerializeField] private bool		_throwable			= false;
		[SerializeField] private bool		_fullFire			= false;
		[SerializeField] private Bomb.TYPE	_bombType;

		public MultiBattleEquipmentItemData(){}

		public MultiBattleEquipmentItemData(
			string		equipmentItemKey,
			int			speedUpItemCount,
			int			fireUpItemCount,
			int			bombUpItemCount,
			bool		kickable,
			bool		punchable,
			bool		throwable,
			bool		fullFire,
			Bomb.TYPE	bombType
		) {
			_equipmentItemKey	= equipmentItemKey;
			_speedUpItemCount	= speedUpItemCount;
			_fireUpItemCount	= fireUpItemCount;
			_bombUpItemCount	= bombUpItemCount;
			_kickable			= kickable;
			_punchable			= punchable;
			_throwable			= throwable;
			_fullFire			= fullFire;
			_bombType			= bombType;
		}

		public string		equipmentItemKey	{ get{ return _equipmentItemKey; } }
		public int			speedUpItemCount	{ get{ return _speedUpItemCount; } }
		public int			fireUpItemCount		{ get{ return _fireUpItemCount; } }
		public int			bombUpItemCount		{ get{ return _bombUpItemCount; } }
		public bool			kickable			{ get{ return _kickable; } }
		public bool			punchable			{ get{ return _punchable; } }
		public bool			throwable			{ get{ return _throwable; } }
		public bool			fullFire			{ get{ return _fullFire; } }
		public Bomb.TYPE	bombType			{ get{ return _bombType; } }

		public MultiBattleEquipmentItemData clone() {
			return new MultiBattleEquipmentItemData(_equipmentItemKey, _speedUpItemCount, _fireUpItemCount, _bombUpItemCount, _kickable, _punchable, _throwable, _fullFire, _bombType);
		}
	}

	[SerializeField] private MultiBattleEquipmentItemData[] _multiBattleEquipmentItemDatas = null;

	/// <summary>
	/// Built by initEquipmentItemKeyToDataTbl; its values are the same row objects the array holds,
	/// not copies.
	/// </summary>
	private Dictionary<string, MultiBattleEquipmentItemData> _equipmentItemKeyToDataTbl = null;


	public int multiBattleEquipmentItemDataCount {
		get{ return ( _multiBattleEquipmentItemDatas == null )? 0 : _multiBattleEquipmentItemDatas.Length; }
	}

	/// <summary>
	/// Returns false only when the row array is missing; an empty array still succeeds and leaves
	/// an empty dictionary.
	/// </summary>
	public bool initTable() {
		bool result = true;
		if( !initEquipmentItemKeyToDataTbl() ) {
			result = false;
		}
		
		return result;
	}
	
	/// <summary>
	/// Only the lookup is released; the row array stays, so a later initTable can rebuild the
	/// dictionary.
	/// </summary>
	public void destroyTable() {
		if( _equipmentItemKeyToDataTbl != null ) {
			_equipmentItemKeyToDataTbl.Clear();
			_equipmentItemKeyToDataTbl = null;
		}
	}
	
	public MultiBattleEquipmentItemData getMultiBattleEquipmentItemData( int idx ) {
		if( _multiBattleEquipmentItemDatas == null || !_multiBattleEquipmentItemDatas.isValidIndex( idx ) ) {
			return null;
		}
		return _multiBattleEquipmentItemDatas[idx];
	}

	public override MultiBattleEquipmentItemDataTable clone() {
		MultiBattleEquipmentItemDataTable result			= ScriptableObject.CreateInstance<MultiBattleEquipmentItemDataTable>();
		result._multiBattleEquipmentItemDatas				= cloneMultiBattleEquipmentItemData();
		return result;
	}

	/// <summary>
	/// Runs the key through the same helper used while building, so stored and requested keys
	/// match; null or empty keys return null before any lookup.
	/// </summary>
	public MultiBattleEquipmentItemData findByEquipmentItemKey( string equipmentItemKey ) {
		if( string.IsNullOrEmpty( equipmentItemKey ) ) {
			return null;
		}

		string key							= createEquipmentItemKeyToDataTblKey( equipmentItemKey );
		MultiBattleEquipmentItemData data	= null;
		if( _equipmentItemKeyToDataTbl == null || !_equipmentItemKeyToDataTbl.TryGetValue( key, out data ) ) {
			return null;
		}

		return data;
	}
	
	public bool isExistByEquipmentItemKey( string equipmentItemKey ) {
		if( string.IsNullOrEmpty( equipmentItemKey ) ) {
			return false;
		}
		
		string key							= createEquipmentItemKeyToDataTblKey( equipmentItemKey );
		return ( _equipmentItemKeyToDataTbl != null && _equipmentItemKeyToDataTbl.ContainsKey( key ) );
	}



	private MultiBattleEquipmentItemData[] cloneMultiBattleEquipmentItemData() {
		int count = multiBattleEquipmentItemDataCount;
		if( count <= 0 ) {
			return null;
		}

		MultiBattleEquipmentItemData[] datas = new MultiBattleEquipmentItemData[count];
		for( int i = 0; i < count; ++i ) {
			MultiBattleEquipmentItemData data = getMultiBattleEquipmentItemData( i );
			if( data == null ) {
				continue;
			}

			datas[i]				= data.clone();
		}

		return datas;
	}

	/// <summary>
	/// An existing dictionary is cleared and reused, so repeated initTable calls rebuild rather
	/// than pile up entries. Example: rows keyed A, empty, A, B give two entries, A mapped to the
	/// first row and B.
	/// </summary>
	private bool initEquipmentItemKeyToDataTbl() {
		if( _multiBattleEquipmentItemDatas == null ) {
			return false;
		}
		
		if( _equipmentItemKeyToDataTbl == null ) {
			_equipmentItemKeyToDataTbl = new Dictionary<string, MultiBattleEquipmentItemData>();
		}
		else {
			_equipmentItemKeyToDataTbl.Clear();
		}
		
		int count = multiBattleEquipmentItemDataCount;
		for( int i = 0; i < count; ++i ) {
			MultiBattleEquipmentItemData data = getMultiBattleEquipmentItemData( i );
			if( data == null ) {
				continue;
			}

			string key = createEquipmentItemKeyToDataTblKey( data.equipmentItemKey );
			if( string.IsNullOrEmpty( key ) ) {
				continue;
			}
			
			// Dictionary.Add throws on a repeated key, so this check keeps building going and
			// leaves the earliest row for that key.
			if( _equipmentItemKeyToDataTbl.ContainsKey( key ) ) {
				continue;
			}

			_equipmentItemKeyToDataTbl.Add( key, data );
		}
		
		return true;
	}

	/// <summary>
	/// Maps null or empty to null and passes any other key through unchanged; building and lookups
	/// share it, so any change to the key form belongs here alone.
	/// </summary>
	private string createEquipmentItemKeyToDataTblKey( string equipmentItemKey ) {
		if( string.IsNullOrEmpty( equipmentItemKey ) ) {
			return null;
		}

		return equipmentItemKey;
	}
}
