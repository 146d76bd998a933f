/*
 * Builds an NPCProcessRandomMove using only the condition and child processes from the base class
 * helpers. The npc is not handed to it.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのランダム移動（次の移動方向をランダムで決める移動）プロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processRandomMoveDataName", menuName = "Create NPC/Process/RandomMove")]
public class NPCProcessRandomMoveData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessRandomMove(createCondition(npc), createChildProcesses(npc));
	}
}
