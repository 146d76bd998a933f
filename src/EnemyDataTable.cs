using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// エネミー, データテーブル.
/// </summary>	
public class EnemyDataTable : AbstractExcelData<EnemyDataTable> 
{
	/// <summary>
	/// エネミー, データ.
	/// </summary>	
	[System.Serializable]
	public class EnemyData 
	{
		/// <summary>
		/// 名前.
		/// </summary>	
		[UnityEngine.SerializeField]
		private string _name = string.Empty;

		/// <summary>
		/// 目の高さ.
		/// </summary>	
		[UnityEngine.SerializeField]
		private int _height = 0;

		/// <summary>
		/// 体力.
		/// </summary>	
		[UnityEngine.SerializeField]
		private int _life = 0;
		
		/// <summary>
		/// 移動速度.
		/// </summary>	
		[UnityEngine.SerializeField]
		private float _moveSpeed = 0f;

		/// <summary>
		/// 落下可能高さ.
		/// </summary>	
		[UnityEngine.SerializeField]
		private int _canFallHeight = 0;

		/// <summary>
		/// 登り可能高さ.
		/// </summary>	
		[UnityEngine.SerializeField]
		private int _canClimbHeight = 0;

		/// <summary>
		/// ダメージ時スタン時間.
		/// </summary>	
		[UnityEngine.SerializeField]
		private float _stunTime = 0f;

		/// <summary>
		/// 被ダメージ後無敵時間.
		/// </summary>	
		[UnityEngine.SerializeField]
		private float _damagedInvincibleTime = 0f;

		/// <summary>
		/// モデルパック名.
		/// </summary>	
		[UnityEngine.SerializeField]
		private string _modelPackName = string.Empty;

		/// <summary>
		/// モデルファイル名.
		/// </summary>	
		[UnityEngine.SerializeField]
		private string _modelFileName = string.Empty;

		/// <summary>
		/// AIファイル名.
		/// </summary>	
		[UnityEngine.SerializeField]
		private string _aiFileName = string.Empty;

		/// <summary>
		/// SEパック名.
		/// </summary>	
		[UnityEngine.SerializeField]
		private string _sePackName = string.Empty;

		/// <summary>
		/// 可能最大数追加(レベル1〜).
		/// </summary>
		[UnityEngine.SerializeField]
		private int _addMaxCount = 0;

		/// <summary>
		/// 撃破可能数追加(レベル1〜).
		/// </summary>
		[UnityEngine.SerializeField]
		private int _addKillCount = 0;

		/// <summary>
		/// 名前.
		/// </summary>	
		public string name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// 目の高さ.
		/// </summary>	
		public int height
		{
			get
			{
				return _height;
			}
		}

		/// <summary>
		/// 体力.
		/// </summary>	
		public int life
		{
			get
			{
				return _life;
			}
		}
		
		/// <summary>
		/// 移動速度.
		/// </summary>	
		public float moveSpeed
		{
			get
			{
				return _moveSpeed;
			}
		}

		/// <summary>
		/// 落下可能高さ.
		/// </summary>	
		public int canFallHeight
		{
			get
			{
				return _canFallHeight;
			}
		}

		/// <summary>
		/// 登り可能高さ.
		/// </summary>	
		public int canClimbHeight
		{
			get
			{
				return _canClimbHeight;
			}
		}

		/// <summary>
		/// ダメージ時スタン時間.
		/// </summary>	
		public float stunTime
		{
			get
			{
				return _stunTime;
			}
		}

		/// <summary>
		/// 被ダメージ後無敵時間.
		/// </summary>	
		public float damagedInvincibleTime
		{
			get
			{
				return _damagedInvincibleTime;
			}
		}

		/// <summary>
		/// モデルパック名.
		/// </summary>	
		public string modelPackName
		{
			get
			{
				return _modelPackName;
			}
		}

		/// <summary>
		/// モデルファイル名.
		/// </summary>	
		public string modelFileName
		{
			get
			{
				return _modelFileName;
			}
		}

		/// <summary>
		/// AIファイル名.
		/// </summary>	
		public string aiFileName
		{
			get
			{
				return _aiFileName;
			}
		}

		/// <summary>
		/// SEパック名.
		/// </summary>	
		public string sePackName
		{
			get
			{
				return _sePackName;
			}
		}

		/// <summary>
		/// 可能最大数追加(レベル1〜).
		/// </summary>
		public int addMaxCount
		{
			get
			{
				return _addMaxCount;
			}
		}

		/// <summary>
		/// 撃破可能数追加(レベル1〜).
		/// </summary>
		public int addKillCount
		{
			get
			{
				return _addKillCount;
			}
		}

		/// コンストラクタ.
		public EnemyData()
		{
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="name">名前.</param>
		/// <param name="height">目の高さ.</param>
		/// <param name="life">体力.</param>
		/// <param name="moveSpeed">移動速度.</param>
		/// <param name="canFallHeight">落下可能高さ.</param>
		/// <param name="canClimbHeight">登り可能高さ.</param>
		/// <param name="stunTime">ダメージ時スタン時間.</param>
		/// <param name="damagedInvincibleTime">被ダメージ後無敵時間.</param>
		/// <param name="modelPackName">モデルパック名.</param>
		/// <param name="modelFileName">モデルファイル名.</param>
		/// <param name="aiFileName">AIファイル名.</param>
		/// <param name="sePackName">SEパック名.</param>
		/// <param name="addMaxCount">可能最大数追加(レベル1〜).</param>
		/// <param name="addKillCount">撃破可能数追加(レベル1〜).</param>
		public EnemyData
		(
			string name, 
			int height, 
			int life,
			float moveSpeed,
			int canFallHeight,
			int canClimbHeight,
			float stunTime,
			float damagedInvincibleTime,
			string modelPackName,
			string modelFileName,
			string aiFileName,
			string sePackName,
			int addMaxCount,
			int addKillCount
		)
		{
			_name = name;
			_height = height;
			_life = life;
			_moveSpeed = moveSpeed;
			_canFallHeight = canFallHeight;
			_canClimbHeight = canClimbHeight;
			_stunTime = stunTime;
			_damagedInvincibleTime = damagedInvincibleTime;
			_modelPackName = modelPackName;
			_modelFileName = modelFileName;
			_aiFileName = aiFileName;
			_sePackName = sePackName;
			_addMaxCount = addMaxCount;
			_addKillCount = addKillCount;
		}

		/// <summary>
		/// 複製.
		/// </summary>
		/// <returns>複製されたインスタンス.</returns>
		public EnemyData clone()
		{
			return new EnemyData(_name, _height, _life, _moveSpeed, _canFallHeight, _canClimbHeight, _stunTime, _damagedInvincibleTime, _modelPackName, _modelFileName, _aiFileName, _sePackName, _addMaxCount, _addKillCount);
		}
	}

	/// <summary>
	/// エネミー, データ配列.
	/// </summary>
	[UnityEngine.SerializeField]
	private EnemyData[] _enemyDatas = null;

	/// <summary>
	/// 名前キーテーブル.
	/// </summary>
	private Dictionary<string, EnemyData> _nameToDataTbl = null;

	/// <summary>
	/// エネミー, データ数.
	/// </summary>
	public int enemyDataCount
	{
		get
		{
			return (_enemyDatas == null) ? 0 : _enemyDatas.Length;
		}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <returns>初期化ができたかどうか.(true:初期化できた, false:初期化できなかった)</returns>
	public bool initTable()
	{
		// Returns false only for a null array; an empty array succeeds with an empty lookup.
		bool result = true;
			
		if (!initNameToDataTbl())
		{
			result = false;
		}

		return result;
	}

	/// <summary>
	/// 破棄.
	/// </summary>
	public void destroyTable()
	{
		// Clears only the name lookup; the rows themselves stay for a later rebuild.
		if (_nameToDataTbl != null)
		{
			_nameToDataTbl.Clear();
			_nameToDataTbl = null;
		}
	}

	/// <summary>
	/// エネミー データ取得.
	/// </summary>
	/// <param name="idx">インデックス.</param>
	/// <returns>エネミー データ.</returns>
	public EnemyData getEnemyData(int idx)
	{
		if (_enemyDatas == null || !_enemyDatas.isValidIndex(idx))
		{
			return null;
		}
		
		return _enemyDatas[idx];
	}

	/// <summary>
	/// 複製.
	/// </summary>
	/// <returns>複製されたインスタンス.</returns>
	public override EnemyDataTable clone()
	{
		// The copy has no name lookup until initTable is called on it.
		EnemyDataTable instance = UnityEngine.ScriptableObject.CreateInstance<EnemyDataTable>();

		instance._enemyDatas = cloneEnemyData();

		return instance;
	}

	/// <summary>
	/// 名前でエネミーデータを取得.
	/// </summary>
	/// <param name="name">名前.</param>
	/// <returns>エネミーデータ.</returns>
	public EnemyData findByName(string name)
	{
		// Null or empty names are rejected here, matching the build, which never stores such keys.
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		
		string key = createNameToDataTblKey(name);
		EnemyData result = null;

		// Returns null while the lookup is unbuilt, even if the name exists in the array.
		if (_nameToDataTbl == null || !_nameToDataTbl.TryGetValue(key, out result))
		{
			return null;
		}

		return result;
	}
	
	/// <summary>
	/// 名前でエネミーデータが存在するかどうか.
	/// </summary>
	/// <param name="name">名前.</param>
	/// <returns>存在するかどうか.(true：する, false：しない ).</returns>
	public bool isExistByName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		
		string key = createNameToDataTblKey(name);

		return _nameToDataTbl != null && _nameToDataTbl.ContainsKey(key);
	}

	/// <summary>
	/// エネミー データ複製.
	/// </summary>
	/// <returns>複製されたインスタンス.</returns>
	private EnemyData[] cloneEnemyData()
	{
		int length = enemyDataCount;

		// An empty source gives a null array rather than a zero-length one.
		if (length <= 0)
		{
			return null;
		}

		EnemyData[] instances = new EnemyData[length];

		for (int i = 0; i < length; i++)
		{
			EnemyData data = getEnemyData(i);

			// Null rows stay null so indexes in the copy match the source.
			if (data == null)
			{
				continue;
			}

			instances[i] = data.clone();
		}

		return instances;
	}
	
	/// <summary>
	/// 名前キーテーブルの初期化.
	/// </summary>
	/// <returns>初期化ができたかどうか.(true:初期化できた, false:初期化できなかった)</returns>
	private bool initNameToDataTbl()
	{
		if (_enemyDatas == null)
		{
			return false;
		}
		
		// Clearing instead of reallocating keeps repeated initTable calls from mixing old and new
		// keys.
		if (_nameToDataTbl == null)
		{
			_nameToDataTbl = new Dictionary<string, EnemyData>();
		}
		else
		{
			_nameToDataTbl.Clear();
		}

		for (int i = 0; i < enemyDataCount; ++i)
		{
			EnemyData data = getEnemyData(i);

			if (data == null)
			{
				continue;
			}
			
			string key = createNameToDataTblKey(data.name);

			// Rows with a null or empty name are kept in the array but never reachable by name.
			if (string.IsNullOrEmpty(key))
			{
				continue;
			}
			
			// On duplicate names the earliest row wins; for example two rows named the same at 1
			// and 4 map the name to row 1.
			if (_nameToDataTbl.ContainsKey(key))
			{
				continue;
			}

			_nameToDataTbl.Add(key, data);
		}

		return true;
	}
	
	/// <summary>
	/// 名前キー作成.
	/// </summary>
	/// <param name="name">名前.</param>
	/// <returns>名前キー.</returns>
	private string createNameToDataTblKey(string name)
	{
		// Mapping empty to null lets callers test a single case before using the key with the
		// dictionary.
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		
		return name;
	}
}
