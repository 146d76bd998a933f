/*
 * Table of tips entries loaded as serialized data. initTable builds a string-keyed dictionary from
 * the array, and only after that do findByTipsKey and isExistByTipsKey return matches. clone
 * copies the array into a new instance but not the dictionary, so a cloned table also needs
 * initTable. destroyTable drops the dictionary again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



// Tipsデータのテーブルデータクラス.
public class TipsDataTable : AbstractExcelData<TipsDataTable>
{
	// メンバ定数の定義.


	// メンバ変数の宣言.
	[SerializeField]
	private TipsData[] _tipsDatas;
	/// <summary>
	/// Null until initTable runs and again after destroyTable. While it is null, key lookups return
	/// null or false.
	/// </summary>
	private Dictionary<string, TipsData> _tipsKeyToDataTbl;


	// プロパティの宣言.

	public int tipsDataCount
	{
		get
		{
			return _tipsDatas == null ? 0 : _tipsDatas.Length;
		}
	}


	// 初期化処理を行います.
	public bool initTable()
	{
		bool result = true;

		if ( !initTipsKeyToDataTbl() )
		{
			result = false;
		}

		return result;
	}


	// 破棄します.
	public void destroyTable()
	{
		if ( _tipsKeyToDataTbl != null )
		{
			_tipsKeyToDataTbl.Clear();
			_tipsKeyToDataTbl = null;
		}
	}


	// 指定したインデックス要素のデータを取得します.
	public TipsData getTipsData( int idx )
	{
		// Indexes outside the array return null instead of throwing.
		if ( _tipsDatas == null || !_tipsDatas.isValidIndex( idx ) )
		{
			return null;
		}

		return _tipsDatas[idx];
	}


	public override TipsDataTable clone()
	{
		// Only the entry array is copied. The lookup dictionary of the clone stays null until its
		// own initTable call.
		TipsDataTable newClass = CreateInstance<TipsDataTable>();
		newClass._tipsDatas = cloneTipsData();
		return newClass;
	}


	// Tipsのキーを条件にデータを取得します.
	public TipsData findByTipsKey( string tipsKey )
	{
		if ( string.IsNullOrEmpty( tipsKey ) )
		{
			return null;
		}

		string key = createTipsKeyToDataTblKey( tipsKey );

		TipsData data = null;
		if ( _tipsKeyToDataTbl == null || !_tipsKeyToDataTbl.TryGetValue( key, out data ) )
		{
			return null;
		}

		return data;
	}


	// Tipsのキーを条件にデータが存在しているかを調べます.
	public bool isExistByTipsKey( string tipsKey )
	{
		if ( string.IsNullOrEmpty( tipsKey ) )
		{
			return false;
		}

		string key = createTipsKeyToDataTblKey( tipsKey );

		return _tipsKeyToDataTbl != null && _tipsKeyToDataTbl.ContainsKey( key );
	}


	private TipsData[] cloneTipsData()
	{
		int count = tipsDataCount;
		// An empty or missing array clones to null, not to an empty array.
		if ( count <= 0 )
		{
			return null;
		}

		TipsData[] result = new TipsData[count];
		for ( int cnt = 0; cnt < count; cnt++ )
		{
			TipsData data = getTipsData( cnt );
			if ( data == null )
			{
				continue;
			}

			// A null slot in the source stays null in the copy at the same index.
			result[cnt] = data.clone();
		}

		return result;
	}


	// Tipsキー変換表を初期化する処理.
	private bool initTipsKeyToDataTbl()
	{
		if ( _tipsDatas == null )
		{
			// Returns false and leaves any existing dictionary unchanged.
			return false;
		}

		if ( _tipsKeyToDataTbl == null )
		{
			_tipsKeyToDataTbl = new Dictionary<string, TipsData>();
		}
		else
		{
			_tipsKeyToDataTbl.Clear();
		}

		for ( int cnt = 0; cnt < tipsDataCount; cnt++ )
		{
			TipsData data = getTipsData( cnt );
			if ( data == null )
			{
				continue;
			}

			string key = createTipsKeyToDataTblKey( data.tipsKey );
			// Entries whose key is null or empty are left out of the dictionary.
			if ( string.IsNullOrEmpty( key ) )
			{
				continue;
			}

			// On duplicate keys the lower index wins; for example, if indices 0 and 3 both use
			// "A", lookups for "A" return index 0.
			if ( _tipsKeyToDataTbl.ContainsKey( key ) )
			{
				continue;
			}

			_tipsKeyToDataTbl.Add( key, data );
		}

		return true;
	}


	// Tipsキー変換表のキーを作成する処理.
	private string createTipsKeyToDataTblKey( string tipsKey )
	{
		if ( string.IsNullOrEmpty( tipsKey ) )
		{
			return null;
		}

		return tipsKey;
	}



	//============================================================
	// 内部クラスの定義.
	//============================================================

	// Tipsデータを管理するクラス.
	[Serializable]
	public class TipsData
	{
		// メンバ変数の宣言.
		[SerializeField]
		private string[] _localeKeys;

		[SerializeField]
		private string _tipsKey = string.Empty;



		// プロパティの宣言.

		public string tipsKey
		{
			get
			{
				return _tipsKey;
			}
		}

		public string[] localeKeys
		{
			get
			{
				return _localeKeys;
			}
		}



		// コンストラクタ.
		public TipsData()
		{
		}



		// コンストラクタ.
		public TipsData( string tipsKey, string[] localeKeys )
		{
			_tipsKey = tipsKey;
			_localeKeys = localeKeys;
		}

		public TipsData clone()
		{
			// The new entry shares the same localeKeys array reference as the original.
			return new TipsData( _tipsKey, _localeKeys );
		}
	}
}
