/*
 * Builds an NPCProcessMove from a map coefficient, two delay ranges in seconds (for the first move
 * and for continued moves) and the base class's condition and children. All four delay bounds are
 * passed exactly as stored.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCの移動プロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processMoveDataName", menuName = "Create NPC/Process/Move")]
public class NPCProcessMoveData : AbstractNPCProcessData
{
	[SerializeField]
	private MapCoefficientData	_mapCoefficientData;	// テレインの得点情報
	[SerializeField]
	private float				_startDelayTimeMin;		// 移動開始までの最小遅延秒数
	[SerializeField]
	private float				_startDelayTimeMax;		// 移動開始までの最大遅延秒数
	[SerializeField]
	private float				_continueStartDelayTimeMin;	// 連移動開始までの最小遅延秒数
	[SerializeField]
	private float				_continueStartDelayTimeMax;	// 連移動開始までの最大遅延秒数

	public override AbstractNPCProcess createProcess(NPC npc)
	{
		// The map coefficient is built first, followed by the four delays in min/max pairs, then
		// the condition and child processes.
		return new NPCProcessMove(createMapCoefficient(npc), _startDelayTimeMin, _startDelayTimeMax, _continueStartDelayTimeMin, _continueStartDelayTimeMax, createCondition(npc), createChildProcesses(npc));
	}

	// ===========================================================
	/// <summary>
	/// マップ値係数を生成するして返す
	/// </summary>
	private NPCDef.MapCoefficient createMapCoefficient(NPC npc)
	{
		// With no terrain asset linked, a default-constructed MapCoefficient is used, the same
		// fallback NPCDesireData applies.
		if (_mapCoefficientData == null)
		{
			return new NPCDef.MapCoefficient();
		}

		return _mapCoefficientData.createMapCoefficient(npc);
	}
}
