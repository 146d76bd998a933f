/*
 * Builds an NPCProcessThrowBombRevengeCart from the condition and child processes created by the
 * base class helpers. The npc itself is not passed.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// 対報復カート用のNPCボム投げプロセスをあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "processThrowBombRevengeCartDataName", menuName = "Create NPC/Process/ThrowBombRevengeCart")]
public class NPCProcessThrowBombRevengeCartData : AbstractNPCProcessData
{
	public override AbstractNPCProcess createProcess(NPC npc)
	{
		return new NPCProcessThrowBombRevengeCart(createCondition(npc), createChildProcesses(npc));
	}
}
