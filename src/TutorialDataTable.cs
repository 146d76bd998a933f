/*
 * Table of tutorial entries, each tied to a world and stage pair. initTable builds a dictionary
 * keyed by the text "world_stage" over the serialized array, and findByWorldIdAndStageId and
 * isExistByWorldIdAndStageId build the same key to look entries up. clone copies the entries into
 * a new instance without the dictionary, so the copy needs its own initTable. destroyTable clears
 * and releases the dictionary, after which lookups return null or false until initTable runs
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



// チュートリアルデータのテーブルデータクラス.
public class TutorialDataTable : AbstractExcelData<TutorialDataTable>
{
	// メンバ定数の定義.


	// メンバ変数の宣言.
	[SerializeField]
	private TutorialData[] _tutorialDatas;
	/// <summary>
	/// Keyed by the string produced from world and stage IDs, for example world 3 and stage 12
	/// become "3_12".
	/// </summary>
	private Dictionary<string, TutorialData> _worldIdAndStageIdToDataTbl;


	// プロパティの宣言.

	public int tutorialDataCount
	{
		get
		{
			// A missing array counts as zero entries.
			return _tutorialDatas == null ? 0 : _tutorialDatas.Length;
		}
	}


	// 初期化処理を行います.
	public bool initTable()
	{
		bool result = true;

		if ( !initWorldIdAndStageIdToDataTbl() )
		{
			result = false;
		}

		return result;
	}


	// 破棄します.
	public void destroyTable()
	{
		if ( _worldIdAndStageIdToDataTbl != null )
		{
			_worldIdAndStageIdToDataTbl.Clear();
			_worldIdAndStageIdToDataTbl = null;
		}
	}


	// 指定したインデックス要素のデータを取得します.
	public TutorialData getTutorialData( int idx )
	{
		// Out-of-range or negative indexes return null.
		if ( _tutorialDatas == null || !_tutorialDatas.isValidIndex( idx ) )
		{
			return null;
		}

		return _tutorialDatas[idx];
	}


	public override TutorialDataTable clone()
	{
		// The lookup dictionary is not carried over to the clone.
		TutorialDataTable newClass = CreateInstance<TutorialDataTable>();
		newClass._tutorialDatas = cloneTutorialData();
		return newClass;
	}


	// ワールドIDとステージIDを条件にデータを取得します.
	public TutorialData findByWorldIdAndStageId( uint worldId, uint stageId )
	{
		string key = createWorldIdAndStageIdToDataTblKey( worldId, stageId );

		TutorialData data = null;
		// Misses and an unbuilt dictionary both yield null, so the caller cannot tell them apart.
		if ( _worldIdAndStageIdToDataTbl == null || !_worldIdAndStageIdToDataTbl.TryGetValue( key, out data ) )
		{
			return null;
		}

		return data;
	}


	// ワールドIDとステージIDを条件にデータが存在しているかを調べます.
	public bool isExistByWorldIdAndStageId( uint worldId, uint stageId )
	{
		string key = createWorldIdAndStageIdToDataTblKey( worldId, stageId );

		return _worldIdAndStageIdToDataTbl != null && _worldIdAndStageIdToDataTbl.ContainsKey( key );
	}


	private TutorialData[] cloneTutorialData()
	{
		int count = tutorialDataCount;
		if ( count <= 0 )
		{
			// Zero entries produce null rather than an empty array.
			return null;
		}

		TutorialData[] result = new TutorialData[count];
		for ( int cnt = 0; cnt < count; cnt++ )
		{
			TutorialData data = getTutorialData( cnt );
			if ( data == null )
			{
				continue;
			}

			result[cnt] = data.clone();
		}

		return result;
	}


	// ワールドIDとステージIDキー変換表を初期化する処理.
	private bool initWorldIdAndStageIdToDataTbl()
	{
		if ( _tutorialDatas == null )
		{
			// A missing array returns false and leaves any existing dictionary as it was.
			return false;
		}

		if ( _worldIdAndStageIdToDataTbl == null )
		{
			_worldIdAndStageIdToDataTbl = new Dictionary<string, TutorialData>();
		}
		else
		{
			_worldIdAndStageIdToDataTbl.Clear();
		}

		for ( int cnt = 0; cnt < tutorialDataCount; cnt++ )
		{
			TutorialData data = getTutorialData( cnt );
			if ( data == null )
			{
				continue;
			}

			string key = createWorldIdAndStageIdToDataTblKey( data.worldId, data.stageId );
			// The key always contains "_", so this check never skips an entry.
			if ( string.IsNullOrEmpty( key ) )
			{
				continue;
			}

			// Duplicate world and stage pairs keep the first entry by index, and later ones are
			// unreachable by lookup.
			if ( _worldIdAndStageIdToDataTbl.ContainsKey( key ) )
			{
				continue;
			}

			_worldIdAndStageIdToDataTbl.Add( key, data );
		}

		return true;
	}


	// ワールドIDとステージIDの変換表のキーを作成する処理.
	private string createWorldIdAndStageIdToDataTblKey( uint worldId, uint stageId )
	{
		// Both IDs are unsigned and written in decimal, so keys such as "1_23" and "12_3" cannot
		// collide.
		return worldId.ToString() + "_" + stageId.ToString();
	}



	//============================================================
	// 内部クラスの定義.
	//============================================================

	// チュートリアルデータを管理するクラス.
	[Serializable]
	public class TutorialData
	{
		// メンバ変数の宣言.
		[SerializeField]
		private uint _worldId;

		[SerializeField]
		private uint _stageId;

		[SerializeField]
		private int _tutorialId;

		[SerializeField]
		private string _localeKey = string.Empty;

		[SerializeField]
		private string _imageName = string.Empty;



		// プロパティの宣言.

		public uint worldId
		{
			get
			{
				return _worldId;
			}
		}

		public uint stageId
		{
			get
			{
				return _stageId;
			}
		}

		public int tutorialId
		{
			get
			{
				return _tutorialId;
			}
		}

		public string localeKey
		{
			get
			{
				return _localeKey;
			}
		}

		public string imageName
		{
			get
			{
				return _imageName;
			}
		}



		// コンストラクタ.
		public TutorialData()
		{
		}



		// コンストラクタ.
		public TutorialData( uint worldId, uint stageId, int tutorialId, string localeKey, string imageName )
		{
			_worldId = worldId;
			_stageId = stageId;
			_tutorialId = tutorialId;
			_localeKey = localeKey;
			_imageName = imageName;
		}


		public TutorialData clone()
		{
			// Every field is a value or a string, so the copy shares no changeable state with the
			// original.
			return new TutorialData( _worldId, _stageId, _tutorialId, _localeKey, _imageName );
		}
	}
}
