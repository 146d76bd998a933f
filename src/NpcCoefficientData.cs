/*
 * Gathers a list of NPC value-calculation assets and builds an NPCDef.NpcStatusCoefficient holding
 * one calculation object per entry. Each object comes from the entry's own createCalcNpcVal, as
 * CalcNpcMemoryValData implements it.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCの重要度係数を生成するためのパラメータを扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcCoefficientDataName", menuName = "Create NPC/NPC status coefficient parameter")]
public class NpcCoefficientData : ScriptableObject
{
	[SerializeField]
	private AbstractCalcNpcValData[]	_calcNpcValDatas;	// NPCの重要度計算処理で取得する算出値パラメータ

	// ===========================================================
	/// <summary>
	/// NPCの重要度計算で使う各要素値各種を生成して返す
	/// </summary>
	public NPCDef.NpcStatusCoefficient createNpcCoefficient(NPC npc)
	{
		return new NPCDef.NpcStatusCoefficient(createCalcNpcVals(npc));
	}

	// ===========================================================
	/// <summary>
	/// NPCステータスで使う各要素値各種を生成して返す
	/// </summary>
	private NPCDef.AbstractCalcNpcVal[] createCalcNpcVals(NPC npc)
	{
		// Only a null list yields null. An empty list gives an empty array.
		if (_calcNpcValDatas == null)
		{
			return null;
		}

		NPCDef.AbstractCalcNpcVal[] vals = new NPCDef.AbstractCalcNpcVal[_calcNpcValDatas.Length];

		for (int idx = 0; idx < _calcNpcValDatas.Length; ++idx)
		{
			AbstractCalcNpcValData valData = _calcNpcValDatas[idx];
			// A null entry leaves a null at the same index, so the result keeps the serialized
			// order.
			if (valData == null)
			{
				continue;
			}
			vals[idx] = valData.createCalcNpcVal(npc);
		}
		return vals;
	}
}
