/*
 * A behaviour step for an NPC riding a revenge cart that throws from the cart, and fails when the
 * NPC has no cart.
 */
using UnityEngine;

public class NPCProcessThrowBombRevengeCart : AbstractNPCProcess
{
	public NPCProcessThrowBombRevengeCart(INPCCondition condition, AbstractNPCProcess[] childProcesses = null)
		: base(condition, childProcesses)
	{
	}
	
	
	protected override bool execInternal(NPC npc)
	{
		if (npc == null || npc.revengeCart == null)
		{
			return false;
		}
		
		return npc.throwBombRevengeCart();
	}
}
