/*
 * Makes cancel during selection return false, so the panel offers to leave the room.
 */
using UnityEngine;

public class GPNetworkEmblemSelector : GPEmblemSelector
{
    //--------------------------------------------------------------------------
    public override bool onCancel()
    { 
        if(fsm.isState(STATE.SELECT)) {
            return false;
        }
        return base.onCancel();
    }
}
