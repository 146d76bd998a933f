/*
 * Mirrors the NPC coefficient setup for the revenge cart. Concrete subclasses of
 * AbstractCalcRevengeCartValData each build one calculation object, and RevengeCartCoefficientData
 * turns its list of them into an NPCDef.RevengeCartStatusCoefficient. NPCDesireData calls
 * createNpcCoefficient here and falls back to a default coefficient when no asset is linked.
 */
using System;
using UnityEngine;

/// <summary>
/// 報復カートの重要度計算処理で反映するパラメータを扱うための抽象クラス
/// </summary>
public abstract class AbstractCalcRevengeCartValData : ScriptableObject
{
	/// <summary>
	/// Each implementation returns a new calculation object. The npc is supplied for subclasses
	/// that need it.
	/// </summary>
	public abstract NPCDef.AbstractCalcRevengeCartVal createCalcRevengeCartVal(NPC npc);
}

/// <summary>
/// 報復カートの重要度算出処理で取得する重要度係数を生成するためのパラメータを扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcRevengeCartStatusDataName", menuName = "Create NPC/NPC revenge cart parameter")]
public class CalcRevengeCartStatusValData : AbstractCalcRevengeCartValData
{
	[SerializeField]
	private NPCDef.REVENGE_CART_VAL_TYPE	_revengeCartValType;	// 対象の報復カートパラメータタイプ
	[SerializeField]
	private float							_coefficient;			// 係数値
	[SerializeField]
	private NPCDef.CALC_TYPE				_calcType;				// 算出タイプ

	public override NPCDef.AbstractCalcRevengeCartVal createCalcRevengeCartVal(NPC npc)
	{
		// The npc is unused. The fields go over in constructor order: value type, coefficient,
		// calculation type.
		return new NPCDef.CalcRevengeCartStatusVal(_revengeCartValType, _coefficient, _calcType);
	}
}

/// <summary>
/// 報復カートの重要度係数を生成するためのパラメータを扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "revengeCartStatusCoefficientDataName", menuName = "Create NPC/NPC revenge cart status coefficient parameter")]
public class RevengeCartCoefficientData : ScriptableObject
{
	[SerializeField]
	private AbstractCalcRevengeCartValData[]	_calcRevengeCartValDatas;	// 報復カートの重要度計算処理で取得する算出値パラメータ

	// ===========================================================
	/// <summary>
	/// 報復カートの重要度計算で使う各要素値各種を生成して返す
	/// </summary>
	public NPCDef.RevengeCartStatusCoefficient createNpcCoefficient(NPC npc)
	{
		// Shares its method name with NpcCoefficientData's factory but returns the revenge cart
		// coefficient.
		return new NPCDef.RevengeCartStatusCoefficient(createCalcRevengeCartVals(npc));
	}

	// ===========================================================
	/// <summary>
	/// 報復カートステータスで使う各要素値各種を生成して返す
	/// </summary>
	private NPCDef.AbstractCalcRevengeCartVal[] createCalcRevengeCartVals(NPC npc)
	{
		// Only a null list yields null. An empty list gives an empty array.
		if (_calcRevengeCartValDatas == null)
		{
			return null;
		}

		NPCDef.AbstractCalcRevengeCartVal[] vals = new NPCDef.AbstractCalcRevengeCartVal[_calcRevengeCartValDatas.Length];

		for(int idx = 0; idx < _calcRevengeCartValDatas.Length; ++idx)
		{
			AbstractCalcRevengeCartValData valData = _calcRevengeCartValDatas[idx];
			// A null entry leaves a null at the same index, so positions match the serialized
			// list.
			if (valData == null)
			{
				continue;
			}
			vals[idx] = valData.createCalcRevengeCartVal(npc);
		}
		return vals;
	}
}
