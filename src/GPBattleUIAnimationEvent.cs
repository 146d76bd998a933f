/*
 * Two parameterless methods that each play one fixed UI sound effect through UIUtility.
 */
using UnityEngine;

public class GPBattleUIAnimationEvent : MonoBehaviour
{
    public void playSlideSE()
    {
        UIUtility.playUISE("SE_sys_telop_06");
    }

    public void playGPCountDownSE()
    {
        UIUtility.playUISE("SE_btl_count_03");
    }
}
