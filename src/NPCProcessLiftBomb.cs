/*
 * Leaf behaviour whose tick succeeds exactly when npc.liftBomb succeeds; it fails on a null NPC.
 */
using UnityEngine;

public class NPCProcessLiftBomb : AbstractNPCProcess
{
    public NPCProcessLiftBomb(
        INPCCondition condition,
        AbstractNPCProcess[] childProcesses = null)
        : base(condition, childProcesses)
    {
    }

    protected override bool execInternal(NPC npc)
    {
        if (npc == null)
        {
            return false;
        }

        return npc.liftBomb();
    }
}
