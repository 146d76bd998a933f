/*
 * Table of world information entries keyed by an unsigned world ID. initTable turns the serialized
 * array into a dictionary keyed by that ID, and findByWorldIdKey and isExistByWorldIdKey return
 * results only after that call. clone copies the entries into a new instance but not the
 * dictionary, so the copy must be initialized on its own. destroyTable clears and releases the
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



// ワールド情報データのテーブルデータクラス.
public class WorldInfoDataTable : AbstractExcelData<WorldInfoDataTable>
{
	// メンバ定数の定義.


	// メンバ変数の宣言.
	[SerializeField]
	private WorldInfoData[] _worldInfoDatas;
	/// <summary>
	/// Null until initTable runs and again after destroyTable. Lookups then return null or false.
	/// </summary>
	private Dictionary<uint, WorldInfoData> _worldIdKeyToDataTbl;


	// プロパティの宣言.

	public int worldInfoDataCount
	{
		get
		{
			return _worldInfoDatas == null ? 0 : _worldInfoDatas.Length;
		}
	}


	// 初期化処理を行います.
	public bool initTable()
	{
		bool result = true;

		if ( !initWorldIdKeyToDataTbl() )
		{
			result = false;
		}

		return result;
	}


	// 破棄します.
	public void destroyTable()
	{
		if ( _worldIdKeyToDataTbl != null )
		{
			_worldIdKeyToDataTbl.Clear();
			_worldIdKeyToDataTbl = null;
		}
	}


	// 指定したインデックス要素のデータを取得します.
	public WorldInfoData getWorldInfoData( int idx )
	{
		// Returns null for any index outside the array.
		if ( _worldInfoDatas == null || !_worldInfoDatas.isValidIndex( idx ) )
		{
			return null;
		}

		return _worldInfoDatas[idx];
	}


	public override WorldInfoDataTable clone()
	{
		// Only the entry array is cloned, and the clone's dictionary starts out null.
		WorldInfoDataTable newClass = CreateInstance<WorldInfoDataTable>();
		newClass._worldInfoDatas = cloneWorldInfoData();
		return newClass;
	}


	// ワールドIDキーを条件にデータを取得します.
	public WorldInfoData findByWorldIdKey( uint worldIdKey )
	{
		// The key is the ID unchanged.
		uint key = createWorldIdKeyToDataTblKey( worldIdKey );

		WorldInfoData data = null;
		// A miss and an unbuilt dictionary both give null.
		if ( _worldIdKeyToDataTbl == null || !_worldIdKeyToDataTbl.TryGetValue( key, out data ) )
		{
			return null;
		}

		return data;
	}


	// ワールドIDキーを条件にデータが存在しているかを調べます.
	public bool isExistByWorldIdKey( uint worldIdKey )
	{
		uint key = createWorldIdKeyToDataTblKey( worldIdKey );

		return _worldIdKeyToDataTbl != null && _worldIdKeyToDataTbl.ContainsKey( key );
	}


	private WorldInfoData[] cloneWorldInfoData()
	{
		int count = worldInfoDataCount;
		if ( count <= 0 )
		{
			// An empty or missing array clones to null.
			return null;
		}

		WorldInfoData[] result = new WorldInfoData[count];
		for ( int cnt = 0; cnt < count; cnt++ )
		{
			WorldInfoData data = getWorldInfoData( cnt );
			if ( data == null )
			{
				continue;
			}

			result[cnt] = data.clone();
		}

		return result;
	}


	// ワールドIDキー変換表を初期化する処理.
	private bool initWorldIdKeyToDataTbl()
	{
		if ( _worldInfoDatas == null )
		{
			// A missing array returns false, and no dictionary is created.
			return false;
		}

		if ( _worldIdKeyToDataTbl == null )
		{
			_worldIdKeyToDataTbl = new Dictionary<uint, WorldInfoData>();
		}
		else
		{
			_worldIdKeyToDataTbl.Clear();
		}

		for ( int cnt = 0; cnt < worldInfoDataCount; cnt++ )
		{
			WorldInfoData data = getWorldInfoData( cnt );
			if ( data == null )
			{
				continue;
			}

			// Unlike the string-keyed tables, no key is skipped here, so world ID 0 is a valid
			// key.
			uint key = createWorldIdKeyToDataTblKey( data.worldIdKey );
			// If two entries share an ID, the one at the lower index is kept.
			if ( _worldIdKeyToDataTbl.ContainsKey( key ) )
			{
				continue;
			}

			_worldIdKeyToDataTbl.Add( key, data );
		}

		return true;
	}


	// ワールドIDキー変換表のキーを作成する処理.
	private uint createWorldIdKeyToDataTblKey( uint worldIdKey )
	{
		// Returns its input unchanged.
		return worldIdKey;
	}



	//============================================================
	// 内部クラスの定義.
	//============================================================

	// ワールド情報データを管理するクラス.
	[Serializable]
	public class WorldInfoData
	{
		// メンバ変数の宣言.
		[SerializeField]
		private uint _worldIdKey;

		[SerializeField]
		private WorldInfoTypedef.PLANETARY_SYSTEM _planetarySystem;

		[SerializeField]
		private int _environmentSpaceIndex;

		[SerializeField]
		private string _worldName = string.Empty;

		[SerializeField]
		private string _worldImageFile = string.Empty;



		// プロパティの宣言.

		public uint worldIdKey
		{
			get
			{
				return _worldIdKey;
			}
		}

		public string worldName
		{
			get
			{
				return _worldName;
			}
		}

		public string worldImageFile
		{
			get
			{
				return _worldImageFile;
			}
		}

		public WorldInfoTypedef.PLANETARY_SYSTEM planetarySystem
		{
			get
			{
				return _planetarySystem;
			}
		}

		public int environmentSpaceIndex
		{
			get
			{
				return _environmentSpaceIndex;
			}
		}



		// コンストラクタ.
		public WorldInfoData()
		{
		}



		// コンストラクタ.
		public WorldInfoData( uint worldIdKey, string worldName, string worldImageFile, WorldInfoTypedef.PLANETARY_SYSTEM planetarySystem, int environmentSpaceIndex )
		{
			_worldIdKey = worldIdKey;
			_worldName = worldName;
			_worldImageFile = worldImageFile;
			_planetarySystem = planetarySystem;
			_environmentSpaceIndex = environmentSpaceIndex;
		}


		public WorldInfoData clone()
		{
			// Copies every field; the strings are immutable, so the copy is independent of the
			// original.
			return new WorldInfoData( _worldIdKey, _worldName, _worldImageFile, _planetarySystem, _environmentSpaceIndex );
		}
	}
}
