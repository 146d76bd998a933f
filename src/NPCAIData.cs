/*
 * Holds an NPC's AI setup as an asset. createDesires and createStates turn the desire and state
 * asset arrays into fresh runtime objects for a given NPC, and getParam exposes a plain block of
 * numbers. The nested structs only carry values and format them as indented text.
 */
using System;
using UnityEngine;

/// <summary>
/// NPCのAI設定を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcAIDataName", menuName = "Create NPC/NPCAI")]
public class NPCAIData : ScriptableObject
{
	/// <summary>
	/// 値を時間軸で計算するのに使うパラメータ
	/// </summary>
	[Serializable]
	public struct ValOverTimeLinearParam
	{
		public float	startVal;	// 初期値
		public float	addBySec;	// 秒に寄る増加値
		public float	min;		// 最小値制限
		public float	max;		// 最大値制限
		
		// ==========================================================
		public string toString(string indent)
		{
			// Writes one "name<TAB>value" line per field, each prefixed with indent. For example,
			// with indent "\t" and startVal 1, the first line is "\tStart Val\t1\n".
			return indent + "Start Val\t" + startVal + "\n" + 
					indent + "Add By Sec\t" + addBySec + "\n" + 
					indent + "Min\t" + min + "\n" +
					indent + "Max\t" + max + "\n";
		}
	}

	/// <summary>
	/// 値を時間軸で計算するのに使うパラメータ
	/// </summary>
	[Serializable]
	public struct ConcentrationParam
	{
		public ValOverTimeLinearParam	min;			// 集中度パラメータで指定する集中度0のパラメータ
		public ValOverTimeLinearParam	max;			// 集中度パラメータで指定する集中度1のパラメータ
		public float	minLimit;						// 集中度下限
		public float	maxLimit;						// 集中度上限
		public float	addFluctuationBySecPosi;		// 集中度変動値（加算）
		public float	addFluctuationBySecNega;		// 集中度変動値（減算）
		
		// ==========================================================
		public string toString(string indent)
		{
			// Nested blocks are printed one tab deeper than their heading, so toString("") prints
			// "Min\n" and then min's fields, each starting with "\t".
			string nextIndent = indent + "\t";

			return indent + "Min\n" + 
					min.toString(nextIndent) +
					indent + "Max\n" +
					max.toString(nextIndent) +
					indent + "Min Limit\t" + minLimit + "\n" +
					indent + "Max Limit\t" + maxLimit + "\n" +
					indent + "Add Fluctuation By Sec Posi\t" + addFluctuationBySecPosi + "\n" +
					indent + "Add Fluctuation By Sec Nega\t" + addFluctuationBySecNega + "\n";
		}
	}

	/// <summary>
	/// パラメータ
	/// </summary>
	[Serializable]
	public struct Param
	{
		public int							searchRange;	// 「敵を探す」処理の敵を探す範囲
		public ValOverTimeLinearParam		prudenceRate;	// 「めんどくさがり」度の各パラメータ
		public ConcentrationParam			concentration;	// 「集中力」の各パラメータ
		
		// ==========================================================
		public string toString(string indent)
		{
			string nextIndent = indent + "\t";

			// The nested formatters are chained here. With indent "", prudenceRate's fields get
			// one tab, and the fields of concentration.min and concentration.max get two.
			return indent + "SearchRange\t" + searchRange + "\n" + 
					indent + "Prudence Rate\n" + prudenceRate.toString(nextIndent) +
					indent + "Concentration\n" + concentration.toString(nextIndent);
		}
	}

	[SerializeField]
	private NPCDesireData[]	_desireDatas;	// 欲求及びその性格度パラメータ郡
	[SerializeField]
	private NPCStateData[]	_stateDatas;	// ステート郡
	[SerializeField]
	private Param			_param = new Param(); // NPCパラメータ

	// ===========================================================
	/// <summary>
	/// AIで扱う欲求達を生成して返す
	/// </summary>
	public NPCDesire[] createDesires(NPC npc)
	{
		// Only a null array returns null. An empty array gives an empty result, unlike
		// AbstractNPCProcessData.createChildProcesses.
		if (_desireDatas == null)
		{
			return null;
		}

		NPCDesire[] customWeightParams = new NPCDesire[_desireDatas.Length];

		for (int idx = 0; idx < _desireDatas.Length; ++idx)
		{
			NPCDesireData customWeightData = _desireDatas[idx];
			// A null entry leaves a null desire at the same index, so positions match the
			// serialized array.
			if (customWeightData == null)
			{
				continue;
			}
			customWeightParams[idx] = customWeightData.createDesire(npc);
		}
		return customWeightParams;
	}

	// ===========================================================
	/// <summary>
	/// AIで扱うステート達を生成して返す
	/// </summary>
	public IFsmState[] createStates(NPC npc)
	{
		// Follows the same rules as createDesires: a null array gives null, and null entries stay
		// null at their index.
		if (_stateDatas == null)
		{
			return null;
		}

		IFsmState[] states = new IFsmState[_stateDatas.Length];

		for (int idx = 0; idx < _stateDatas.Length; ++idx)
		{
			NPCStateData stateData = _stateDatas[idx];
			if (stateData == null)
			{
				continue;
			}
			states[idx] = stateData.createState(npc);
		}
		return states;
	}

	// ===========================================================
	/// <summary>
	/// パラメータを返す
	/// </summary>
	public Param getParam()
	{
		// Param is a struct, so the caller receives a copy, and changing it does not change the
		// asset.
		return _param;
	}
}
