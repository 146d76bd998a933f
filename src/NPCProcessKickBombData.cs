/*
 * Builds an NPCProcessKickBomb and passes it the npc itself, along with the condition and child
 * processes from the base class helpers.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのボムキックプロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processKickBombDataName", menuName = "Create NPC/Process/KickBomb")]
public class NPCProcessKickBombData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessKickBomb(npc, createCondition(npc), createChildProcesses(npc));
	}
}
