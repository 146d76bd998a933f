/*
 * Holds an inspector-serialized array of key/value pairs whose values are block common data, and
 * hands the values out by array position; the string keys are stored but not used for lookup here.
 */
using System;
using UnityEngine;

/// <summary>
/// ブロック共通データを格納するテーブル
/// </summary>
public class BlockCommonDataTable : ScriptableObject
{
	[Serializable]
	public class BlockCommonDataPair : InspectorSerializeUtility.AbstractKeyValuePair<string, BlockCommonData>
	{
	}
	#region Define フィールド
	[SerializeField]
	private BlockCommonDataPair[] _blockCommonDatas;
	#endregion

	/// <summary>
	/// 引数に指定されたインデックスのブロック共通データを取得する。
	/// </summary>
	public BlockCommonData getData(int dataIndex)
	{
		// An index that isValidIndex rejects yields a default-constructed struct instead of
		// throwing, so callers that must tell missing data from real data should check
		// isValidDataIndex first.
		if (!_blockCommonDatas.isValidIndex(dataIndex))
		{
			return new BlockCommonData();
		}

		return _blockCommonDatas[dataIndex].value;
	}

	public bool isValidDataIndex(int dataIndex)
	{
		return _blockCommonDatas.isValidIndex(dataIndex);
	}

	/// <summary>
	/// ブロック共通データ型
	/// </summary>
	[Serializable]
	public struct BlockCommonData
	{
		/// <summary>
		/// サイズ
		/// </summary>
		public IntVector3 size;


		/// <summary>
		/// ブロック属性
		/// </summary>
		public Bit32 blockProperty;
		
		/// <summary>
		/// 爆発エフェクトの種別
		/// </summary>
		public Block.EFFECT_TYPE effectType;
	}
}

//EOF
