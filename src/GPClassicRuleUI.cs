/*
 * Shows the team scores and team stock for the GPRuleClassic rule, updated through its team-info
 * listener callbacks. Point and bonus callbacks are passed to the base class, and stock is drawn
 * as a row of image slots per team. onChangeTeamTotalStartStockCount decides how many slots are
 * active, and setTeamStock fills them. Full slots show the last sprite of _stockCountIcons, the
 * next slot shows the sprite for the leftover count, and later slots show _stockZeroIcon. init()
 * hides every slot and shows zero stock until a starting total is reported.
 */
using UnityEngine;

public class GPClassicRuleUI : AbstractGrandPrixRuleUIBase, GPRuleClassic.ITeamInfoListener
{
    [SerializeField] private Sprite _stockZeroIcon;
    /// <summary>
    /// Sprite i stands for a slot holding i+1 stock, so the array length is how many stock one slot
    /// holds and the last entry is a full slot.
    /// </summary>
    [SerializeField] private Sprite[] _stockCountIcons;
    [SerializeField] private UnityEngine.UI.Image[] _redTeamStockCountIcons;
    [SerializeField] private UnityEngine.UI.Image[] _blueTeamStockCountIcons;


    public override void init()
    {
        base.init();

        activeStockIcon(_redTeamStockCountIcons, 0);
        activeStockIcon(_blueTeamStockCountIcons, 0);
        setTeamStock(MoveSceneParam.GPTeamParam.TEAM_TYPE.RED, 0);
        setTeamStock(MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE, 0);
    }



    // ITeamInfoListener
    // GPRuleClassic.ITeamInfoListener
    public void onChangeTotalPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point)
    {
        setTeamPoint(team, point);
    }


    public void onBonus(MoveSceneParam.GPTeamParam.TEAM_TYPE team,
                        GPRuleClassic.BONUS_TYPE bonusType,
                        int addPoint)
    {
        // Only the added amount is passed on; bonusType is not read here.
        setTeamBonusPoint(team, addPoint);
    }


    // AbstractGPRule.ITeamInfoListenerBase
    public void onChangeBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point)
    {
        
    }


    // ITeamInfoListener
    // GPRuleClassic.ITeamInfoListener
    public void onChangeTeamTotalStartStockCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int totalStockCount)
    {
        if (_stockCountIcons == null)
        {
            return;
        }

        int length = _stockCountIcons.Length;
        if (length == 0)
        {
            return;
        }

        int addNumber = length - 1;
        // Ceiling division, so a partly filled slot still gets a slot: with 3 sprites, a total of
        // 7 gives (7 + 2) / 3 = 3 active slots, 6 gives 2 and 0 gives none.
        int oneStockUnitNumber = (totalStockCount + addNumber) / length;

        // Team types other than RED and BLUE change nothing.
        switch (team)
        {
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                activeStockIcon(_redTeamStockCountIcons, oneStockUnitNumber);
                break;
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                activeStockIcon(_blueTeamStockCountIcons, oneStockUnitNumber);
                break;
        }
    }



    // ITeamInfoListener
    // GPRuleClassic.ITeamInfoListener
    public void onChangeStockCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int stockCount)
    {
        setTeamStock(team, stockCount);
    }





    /// <summary>
    /// Slots before maxIconCount get the full sprite, the slot at maxIconCount gets the leftover
    /// sprite and later slots get the zero sprite. This only swaps sprites; activation is left to
    /// activeStockIcon.
    /// </summary>
    private void setStockIcon(UnityEngine.UI.Image[] icons,
                              Sprite maxIcon,
                              Sprite remainderIcon,
                              int maxIconCount)
    {
        if (icons == null)
        {
            return;
        }

        int length = icons.Length;
        for (int i = 0; i < icons.Length; ++i)
        {
            UnityEngine.UI.Image icon = icons[i];
            if (icon == null)
            {
                continue;
            }

            //
            // アイコン表示設定
            //

            if (i < maxIconCount)
            {
                icon.sprite = maxIcon;
            }
            else if (i == maxIconCount)
            {
                icon.sprite = remainderIcon;
            }
            else
            {
                icon.sprite = _stockZeroIcon;
            }
        }
    }


    /// <summary>
    /// Activates the first isActiveCount slots and deactivates the rest; a count of 0 or less hides
    /// them all.
    /// </summary>
    private void activeStockIcon(UnityEngine.UI.Image[] icons,
                                 int isActiveCount)
    {
        if (icons == null)
        {
            return;
        }

        int length = icons.Length;
        for (int i = 0; i < length; ++i)
        {
            UnityEngine.UI.Image icon = icons[i];
            if (icon == null)
            {
                continue;
            }

            //
            // アクティブ設定
            //

            bool isActive = (i < isActiveCount);
            
            icon.gameObject.SetActive(isActive);
        }
    }



    private void setTeamStock(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int count)
    {
        if (_stockCountIcons == null)
        {
            return;
        }

        int length = _stockCountIcons.Length;
        if (length == 0)
        {
            return;
        }

        // Negative counts are clamped to 0, which puts the zero sprite in the first slot and every
        // later one.
        count = Mathf.Max(0, count);
        int maxLapCount = count / length;

        // With 3 sprites and count 7, maxLapCount = 2 and remainder = 1. Slots 0 and 1 show the
        // full sprite (index 2), and slot 2 shows sprite index 0.
        int remainder = count - maxLapCount * length;

        // マックス
        int maxStockCountIndex = length - 1;
        Sprite maxStockIcon = _stockCountIcons[maxStockCountIndex];

        // 余り
        int remainderStockCountIndex = remainder - 1;
        // A remainder of 0 maps to index -1 and the zero sprite, e.g. count 6 with 3 sprites fills
        // two slots and leaves _stockZeroIcon in slot 2.
        Sprite remainderStockIcon =  remainderStockCountIndex == -1 ? _stockZeroIcon : _stockCountIcons[remainderStockCountIndex];

        
        switch (team)
        {
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                setStockIcon(_redTeamStockCountIcons, maxStockIcon, remainderStockIcon, maxLapCount);
                break;
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                setStockIcon(_blueTeamStockCountIcons, maxStockIcon, remainderStockIcon, maxLapCount);
                break;
        }
    }
}
