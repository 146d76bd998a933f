/*
 * Holds an inspector-serialized array of statue entries, each naming a prefab and carrying its
 * block shape, flags and UV animation data, plus the fixed list of statue slot resource names and
 * -1 sentinels for invalid indexes.
 */
using UnityEngine;

/// <summary>
/// 像データを格納するテーブル
/// </summary>
public class StatueDataTable : ScriptableObject
{
	/// <summary>
	/// Holds only string constants; the table below lists the same four in order, so slot n is at
	/// index n.
	/// </summary>
	public struct STATUE_RESOURCE_TYPE
	{
		public const string STATUE_SLOT_0 = "STATUE_SLOT_0";
		public const string STATUE_SLOT_1 = "STATUE_SLOT_1";
		public const string STATUE_SLOT_2 = "STATUE_SLOT_2";
		public const string STATUE_SLOT_3 = "STATUE_SLOT_3";
	}

	/// <summary>
	/// 像リソースタイプテーブル
	/// </summary>
	public static readonly string[] STATUE_RESOURCE_TYPE_TABLE = new string[]
	{
		STATUE_RESOURCE_TYPE.STATUE_SLOT_0,
		STATUE_RESOURCE_TYPE.STATUE_SLOT_1,
		STATUE_RESOURCE_TYPE.STATUE_SLOT_2,
		STATUE_RESOURCE_TYPE.STATUE_SLOT_3,
	};
	
	/// <summary>
	/// 無効な像リソースタイプインデックス
	/// </summary>
	public const int INVALID_RESOURCE_TYPE_INDEX = -1;
	
	/// <summary>
	/// 無効な像データインデックス
	/// </summary>
	public const int INVALID_STATUE_DATA_INDEX   = -1;
	
	/// <summary>
	/// 像データ型
	/// </summary>
	[System.Serializable]
	public struct StatueData
	{
		public string				statueName;
		public Bit32				mapResFlgs;
		/// <summary>
		/// A reference to a separate shape asset, so several statues can share one shape.
		/// </summary>
		public BlockShapeData		blockShapeData;
		public Bit32				blockProperty;
		public string				prefabPackName;
		public string				prefabName;
		public MapResourceData.UVAnimationData[] uvAnimData;
	}

	#region Define フィールド

	[SerializeField]
	private StatueData[]	_statueDatas;	// 像データ配列

	#endregion

	#region フィールドアクセサ

	/// <summary>
	/// Returns the stored array itself, not a copy.
	/// </summary>
	public StatueData[] statueDatas{ get{ return _statueDatas; } }

	#endregion
}

//EOF
