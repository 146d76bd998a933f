/*
 * Builds an NPCProcessLiftBomb from the base class's condition and child processes. Unlike the
 * kick process, it does not receive the npc.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのボム構えプロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processLiftBombDataName", menuName = "Create NPC/Process/LiftBomb")]
public class NPCProcessLiftBombData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessLiftBomb(createCondition(npc), createChildProcesses(npc));
	}
}
