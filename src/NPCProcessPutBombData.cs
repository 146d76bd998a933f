/*
 * Builds an NPCProcessPutBomb from the condition and child processes created by the base class
 * helpers. The npc is not passed.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのボム設置プロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processPutBombDataName", menuName = "Create NPC/Process/PutBomb")]
public class NPCProcessPutBombData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessPutBomb(createCondition(npc), createChildProcesses(npc));
	}
}
