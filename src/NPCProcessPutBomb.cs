/*
 * Leaf behaviour whose tick succeeds exactly when npc.putBomb reports success.
 */
using UnityEngine;

public class NPCProcessPutBomb : AbstractNPCProcess
{
    public NPCProcessPutBomb(
        INPCCondition condition,
        AbstractNPCProcess[] childProcesses = null)
        : base(condition, childProcesses)
    {
    }

    protected override bool execInternal(NPC npc)
    {
        return npc.putBomb();
    }
}
