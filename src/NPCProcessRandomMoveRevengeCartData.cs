/*
 * Builds an NPCProcessRandomMoveRevengeCart. The minimum and maximum rethinking times are passed
 * as stored, ahead of the condition and child processes from the base class.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのランダム移動（次の移動方向をランダムで決める移動）プロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processRandomMoveRevengeCartDataName", menuName = "Create NPC/Process/RandomMoveRevengeCart")]
public class NPCProcessRandomMoveRevengeCartData : AbstractNPCProcessData
{
	[SerializeField]
	private float	_rethinkingTimeMin;	// 再考終了時間最小
	[SerializeField]
	private float	_rethinkingTimeMax;	// 再考終了時間最大
	
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessRandomMoveRevengeCart(_rethinkingTimeMin, _rethinkingTimeMax, createCondition(npc), createChildProcesses(npc));
	}
}
