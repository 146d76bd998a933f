/*
 * A behaviour step that starts the NPC's special skill when its player has one, and ends the skill
 * on exit under the same check.
 */
using UnityEngine;

public class NPCProcessSpecialSkill : AbstractNPCProcess
{
	public NPCProcessSpecialSkill(INPCCondition condition, AbstractNPCProcess[] childProcesses = null)
		: base(condition, childProcesses)
	{
	}


	protected override bool execInternal(NPC npc)
	{
        if (npc == null || npc.player == null || !npc.player.status.haveSpecialSkill)
		{
			return false;
		}
		
		return npc.beginSkill();
	}
	
	
	protected override void exitInternal(NPC npc)
	{
        if (npc == null || npc.player == null || !npc.player.status.haveSpecialSkill)
		{
			return;
		}
		
		npc.endSkill();
	}
}
