/*
 * Abstract asset type whose subclasses build an NPC value calculator for one NPC.
 */
using UnityEngine;

public abstract class AbstractCalcNpcValData : ScriptableObject {
	public abstract NPCDef.AbstractCalcNpcVal createCalcNpcVal( NPC npc );
}
