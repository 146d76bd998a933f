/*
 * Each CalcPlayerValData asset describes one player-value calculation: which player value, a
 * coefficient and a calculation type. PlayerCoefficientData gathers a list of them and builds an
 * NPCDef.PlayerStatusCoefficient that holds one NPCDef.CalcPlayerVal per entry.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

public class CalcPlayerValData : ScriptableObject
{
	[SerializeField]
	private float					_coefficient;		// 係数値パラメータ
	[SerializeField]
	private NPCDef.CALC_TYPE		_calcType;			// 算出タイプ
	/// <summary>
	/// A new asset starts on SPEED.
	/// </summary>
	[SerializeField]
	private NPCDef.PLAYER_VAL_TYPE	_playerValType = NPCDef.PLAYER_VAL_TYPE.SPEED;	// 算出前パラメータタイプ

	// ===========================================================
	public NPCDef.CalcPlayerVal createCalcPlayerVal(NPC npc)
	{
		// The npc is unused. The fields go over in constructor order: value type, coefficient,
		// calculation type.
		return new NPCDef.CalcPlayerVal(_playerValType, _coefficient, _calcType);
	}
}

/// <summary>
/// プレイヤーの重要度係数を生成するためのパラメータを扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "playerCoefficientDataName", menuName = "Create NPC/Player status coefficient parameter")]
public class PlayerCoefficientData : ScriptableObject
{
	[SerializeField]
	private CalcPlayerValData[]	_calcPlayerValDatas;	// プレイヤーの重要度計算処理で取得する算出値パラメータ

	// ===========================================================
	public NPCDef.PlayerStatusCoefficient createPlayerCoefficient(NPC npc)
	{
		// The array is built first and handed to the coefficient as a whole.
		return new NPCDef.PlayerStatusCoefficient(createCalcPlayerVals(npc));
	}

	// ===========================================================
	/// <summary>
	/// 敵の重要度計算で使う各要素値パラメータを生成して返す
	/// </summary>
	private NPCDef.CalcPlayerVal[] createCalcPlayerVals(NPC npc)
	{
		// A null list gives null and an empty list gives an empty array. A null entry leaves a
		// null slot at its index.
		if (_calcPlayerValDatas == null)
		{
			return null;
		}

		NPCDef.CalcPlayerVal[] vals = new NPCDef.CalcPlayerVal[_calcPlayerValDatas.Length];

		for (int idx = 0; idx < _calcPlayerValDatas.Length; ++idx)
		{
			CalcPlayerValData valData = _calcPlayerValDatas[idx];
			if (valData == null)
			{
				continue;
			}
			vals[idx] = valData.createCalcPlayerVal(npc);
		}
		return vals;
	}
}
