/*
 * Builds an NPCProcessPunchBomb and passes it the npc itself, along with the condition and child
 * processes from the base class helpers.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのボムパンチプロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processPunchBombDataName", menuName = "Create NPC/Process/PunchBomb")]
public class NPCProcessPunchBombData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessPunchBomb(npc, createCondition(npc), createChildProcesses(npc));
	}
}
