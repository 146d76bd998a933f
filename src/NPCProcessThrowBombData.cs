/*
 * Builds an NPCProcessThrowBomb from the condition and child processes created by the base class
 * helpers. The npc is not passed.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのボム投げプロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processThrowBombDataName", menuName = "Create NPC/Process/ThrowBomb")]
public class NPCProcessThrowBombData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessThrowBomb(createCondition(npc), createChildProcesses(npc));
	}
}
