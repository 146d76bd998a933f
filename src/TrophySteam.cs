/*
 * Sends trophy progress and unlocks to Steam through the Steamworks user stats API on behalf of
 * TrophyManager.
 */
using Steamworks;
using UnityEngine;

public class TrophySteam : ITrophyTarget
{
    public void Init()
    {
        // nothing as default.
    }

    public void Update(TrophyManager.Trophy trophy)
    {
        // Only the eight counter trophies have a stat, named after the enum member plus "_stat"
        // and capped at its goal, so a bombCount of 1500 sends 1000 for Bomber1K. Other trophies
        // keep value -1 and send nothing.
        int value = -1;
        int max = 0;
        switch (trophy)
        {
            case TrophyManager.Trophy.Bomber1K:
                value = TrophyManager.Status.bombCount;
                max = 1000;
                break;
            case TrophyManager.Trophy.Bomber1M:
                value = TrophyManager.Status.bombCount;
                max = 1000000;
                break;
            case TrophyManager.Trophy.Breaker1K:
                value = TrophyManager.Status.breakBlockCount;
                max = 1000;
                break;
            case TrophyManager.Trophy.Breaker1M:
                value = TrophyManager.Status.breakBlockCount;
                max = 1000000;
                break;
            case TrophyManager.Trophy.LocalBattle100:
                value = TrophyManager.Status.localBattleCount;
                max = 100;
                break;
            case TrophyManager.Trophy.LocalBattle1K:
                value = TrophyManager.Status.localBattleCount;
                max = 1000;
                break;
            case TrophyManager.Trophy.RoomMaster:
                value = TrophyManager.Status.RoomCreateCount;
                max = 10;
                break;
            case TrophyManager.Trophy.RoomGreater:
                value = TrophyManager.Status.RoomCreateCount;
                max = 100;
                break;
            default:
                break;
        }

        if (value != -1)
        {
            SteamUserStats.SetStat(trophy.ToString() + "_stat", Mathf.Min(max, value));
        }
    }

    public void Unlock(TrophyManager.Trophy trophy)
    {
        bool r = SteamUserStats.SetAchievement(trophy.ToString());
        // Stores right after each unlock, while stat changes from Update wait for StoreStats at
        // the next scene change.
        SteamUserStats.StoreStats();
    }

    public bool IsUnlocked(TrophyManager.Trophy trophy)
    {
        // Always false, so TrophyManager.Unlock relies on its own mUnlocked cache to avoid repeat
        // calls.
        return false;
    }

    public void StoreStats()
    {
        SteamUserStats.StoreStats();
    }

}
