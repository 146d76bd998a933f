/*
 * Copies the four serialized settings (action command, move command, coefficient and calculation
 * type) into a new NPCDef.CalcNpcMemoryVal on each call. As an AbstractCalcNpcValData, it can be
 * an entry in NpcCoefficientData's list. The npc argument is not used.
 */
using System;
using UnityEngine;

/// <summary>
/// 記憶されている他NPCに応じた敵が求める重要度算出処理で取得する重要度係数を生成するためのパラメータを扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcMemoryDataName", menuName = "Create NPC/NPC memory parameter")]
public class CalcNpcMemoryValData : AbstractCalcNpcValData
{
	[SerializeField]
	private Player.ACT_CMD			_actCmd;			// 記憶するアクションコマンド
	[SerializeField]
	private Player.MOV_CMD			_movCmd;			// 記憶する移動コマンド
	[SerializeField]
	private float					_coefficient;		// 記憶されている状態時の係数値
	[SerializeField]
	private NPCDef.CALC_TYPE		_calcType;			// 算出タイプ

	// ===========================================================
	/// <summary>
	/// 記憶されている他NPCの状態時の重要度算出処理で取得する重要度係数を生成して返す
	/// </summary>
	public override NPCDef.AbstractCalcNpcVal createCalcNpcVal(NPC npc)
	{
		return new NPCDef.CalcNpcMemoryVal(_actCmd, _movCmd, _coefficient, _calcType);
	}
}
