/*
 * Converts a zero-based player index to a one-based display number, so 0 becomes 1.
 */
using UnityEngine;

public static class PlayerUtility
{
    public static int getDisplayPlayerID( int playerIndex )
    {
        return playerIndex + 1;
    }
}
