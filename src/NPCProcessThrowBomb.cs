/*
 * A behaviour step that makes the NPC throw a bomb and reports whether it did.
 */
using UnityEngine;

public class NPCProcessThrowBomb : AbstractNPCProcess
{
	public NPCProcessThrowBomb(INPCCondition condition, AbstractNPCProcess[] childProcesses = null)
		: base(condition, childProcesses)
	{
	}


	protected override bool execInternal(NPC npc)
	{
		return npc.throwBomb();
	}
}
