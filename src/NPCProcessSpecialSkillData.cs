/*
 * Builds an NPCProcessSpecialSkill from the condition and child processes created by the base
 * class helpers. The npc is not passed.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// NPCのスペシャルスキル使用プロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processSpecialSkillDataName", menuName = "Create NPC/Process/SpecialSkill")]
public class NPCProcessSpecialSkillData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessSpecialSkill(createCondition(npc), createChildProcesses(npc));
	}
}
