/*
 * Fills one player's result row with the localized name, win count and ranking, skipping any text
 * field that is not assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultPlayerInfo : MonoBehaviour {

    [SerializeField]
    private Text _ranking;

    [SerializeField]
    private uGUITextCustom _playerName;

    [SerializeField]
    private Text _starCount;

    /// <summary>
    /// The name goes through UIUtility.setLocaleName with the player number and locale key, which
    /// defaults to "en-us".
    /// </summary>
    public void setInfo(MoveSceneParam.MultiplayParam.PlayerParam param, int ranking, int playerNum, string localeKey = "en-us")
    {
        UIUtility.setLocaleName(_playerName, playerNum, param.playerName, localeKey, SingletonBase<LocaleManager>.getInstance());
        
        if(_starCount != null)
        {
            _starCount.text = param.winCount.ToString();
        }
        if(_ranking != null)
        {
            _ranking.text = ranking.ToString();
        }
    }

}
