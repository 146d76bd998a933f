/*
 * Maps player indices to interleaved team slots: blue members (team 0) take even sort indices 0,
 * 2, 4 and red members (team 1) odd ones 1, 3, 5, in the order they appear in the list given to
 * init. getMemberIndex splits a slot into a member number and a colour. swapTeamIndex flips every
 * slot's parity and toggles blueTeamOffset, so each player keeps the colour getMemberIndex
 * reports.
 */
using System.Linq;
using UnityEngine;

public struct PlayerIndexTeamSort
{
    private const int INVALID_INDEX = -1;

    /// <summary>
    /// Indexed by player index; each entry holds that player's sort index, or -1 for a player that
    /// was skipped or has an unknown team.
    /// </summary>
    private int[] teamSortPlayerIndices;

    /// <summary>
    /// The parity that getMemberIndex reads as blue: 0 after init, toggled by each swapTeamIndex.
    /// </summary>
    private int blueTeamOffset;

    public void init(int[] playerIndices)
    {
        teamSortPlayerIndices = new int[6];
        blueTeamOffset = 0;

        foreach (int i in Enumerable.Range(0, teamSortPlayerIndices.Length))
        {
            teamSortPlayerIndices[i] = INVALID_INDEX;
        }

        var gameSceneManager = GameSceneManager.getInstance();
        int blueTeamMemberIndex = 0;
        int redTeamMemberIndex = 0;

        foreach (int i in Enumerable.Range(0, playerIndices.Length))
        {
            int playerIndex = playerIndices[i];

            // A player index outside the six slots or outside the multiplayer player parameters is
            // skipped and keeps -1.
            if ((teamSortPlayerIndices.isValidIndex(playerIndex) == false) ||
                (gameSceneManager.param.multiplayParam.playerParams.isValidIndex(playerIndex) == false))
            {
                continue;
            }

            int team = gameSceneManager.param.multiplayParam.playerParams[playerIndex].team;
            int teamSortIndex = INVALID_INDEX;

            // Example: the second blue player met gets 2 and the second red player gets 3.
            switch (team)
            {
                case 0:
                    teamSortIndex = blueTeamMemberIndex * 2;
                    blueTeamMemberIndex++;
                    break;

                case 1:
                    teamSortIndex = redTeamMemberIndex * 2 + 1;
                    redTeamMemberIndex++;
                    break;

                default:
                    break;
            }

            teamSortPlayerIndices[playerIndex] = teamSortIndex;
        }
    }

    public int getTeamSortIndex(int playerIndex)
    {
        if ((teamSortPlayerIndices == null) ||
            (teamSortPlayerIndices.isValidIndex(playerIndex) == false))
        {
            return INVALID_INDEX;
        }

        return teamSortPlayerIndices[playerIndex];
    }

    /// <summary>
    /// プレイヤー番号から指定したプレイヤーのチーム内インデックス, チームを取得.
    /// もし指定したプレイヤーが存在しないプレイヤーだった場合は false が返る.
    /// </summary>
    public bool getMemberIndex(int playerIndex, out int memberIndex, out MoveSceneParam.GPTeamParam.TEAM_TYPE team)
    {
        memberIndex = INVALID_INDEX;
        team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;

        if ((teamSortPlayerIndices == null) ||
            (teamSortPlayerIndices.isValidIndex(playerIndex) == false))
        {
            return false;
        }

        int teamSortIndex = teamSortPlayerIndices[playerIndex];

        if (teamSortIndex == INVALID_INDEX)
        {
            return false;
        }

        memberIndex = teamSortIndex / 2;
        // Example: sort index 3 gives member 1, and its odd parity means RED at offset 0; after
        // one swap it holds 2 with offset 1, so it is still member 1 of RED.
        team = ((teamSortIndex % 2) == blueTeamOffset) ? MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE : MoveSceneParam.GPTeamParam.TEAM_TYPE.RED;

        return true;
    }

    public void swapTeamIndex()
    {
        if (teamSortPlayerIndices == null)
        {
            return;
        }

        foreach (int i in Enumerable.Range(0, teamSortPlayerIndices.Length))
        {
            // The value read here is a sort index, not a player index; 0 and 1, 2 and 3, 4 and 5
            // trade places.
            int playerIndex = teamSortPlayerIndices[i];

            if (playerIndex == INVALID_INDEX)
            {
                continue;
            }

            if ((playerIndex % 2) == 0)
            {
                teamSortPlayerIndices[i] += 1;
            }
            else
            {
                teamSortPlayerIndices[i] -= 1;
            }
        }

        blueTeamOffset = (blueTeamOffset + 1) % 2;
    }
}
