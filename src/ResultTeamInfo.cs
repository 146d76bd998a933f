/*
 * Fills one team's result row, showing the team label from a locale key and the win count and
 * ranking as text.
 */
using UnityEngine;
using UnityEngine.UI;


public class ResultTeamInfo : MonoBehaviour {

    [SerializeField]
    private Text _ranking;

    [SerializeField]
    private LocaleString _teamLocaleString;

    [SerializeField]
    private Text _starCount;

    /// <summary>
    /// Each assigned field is filled from its argument, and any unassigned field is skipped.
    /// </summary>
    public void setInfo(MoveSceneParam.TeamBattleParam.TeamParam param, string dispLocaleKey, int ranking)
    {
        if (_teamLocaleString != null)
        {
            _teamLocaleString.setLocaleString(dispLocaleKey, null);
        }


        if (_starCount != null)
        {
            _starCount.text = param.winCount.ToString();
        }
        if (_ranking != null)
        {
            _ranking.text = ranking.ToString();
        }
    }


}
