/*
 * Fills a list selector with team names. Each button gets the team ID as its itemID, and the
 * team's name as both its GameObject name and its locale key. The GP flag shortens the list from 7
 * entries to 2.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// コンソール方式により実現するチーム選択コントローラクラス
/// </summary>
public class TeamSelectController : AbstractParamSelector
{
    private bool _isGPTeam = false;

    /// <summary>
    /// The flag is set before base.init, so any length query made during initialization already
    /// sees it.
    /// </summary>
    public void init(int initIndex, bool isGP = false)
    {
        _isGPTeam = isGP;
        base.init(initIndex);
    }

    /// <summary>
    /// データ数の取得
    /// </summary>
    /// <returns></returns>
    public override int getDataLength()
    {
        if (_isGPTeam)
        {
            return 2;
        }
        else
        {
            return 7;
        }
    }

    protected override bool attachItemInformation(int itemId, int buttonIdx)
    {
        SelectionButton target = getButtonComponent(buttonIdx);
        if (null == target)
        {
            return false;
        }

        ListItemBase info = target.buttonInfo;
        if (null == info)
        {
            return false;
        }
        // The ID is stored before the button and locale checks, so a button can carry an ID even
        // when this returns false.
        info.itemID = itemId;

        if (null == target.button || null == target.locale)
        {
            return false;
        }

        // The team record comes from CharacterDataManager by the item ID; a missing record leaves
        // the button's name and text unchanged.
        CharacterDataManager cm = SingletonBase<CharacterDataManager>.getInstance();
        TeamInfoDataTable.TeamInfoData data = cm.teamInfos.getTeamInfoData(itemId);
        if (null == data)
        {
            return false;
        }

        string teamName = data.teamName;

        target.button.name = teamName;
        target.locale.setLocaleString(teamName, null);

        return true;
    }
}
