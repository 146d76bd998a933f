/*
 * Shows the team scores and collected crystals for the GPRuleCrystal rule as rows of star slots,
 * updated through its rule and team listener callbacks. onChangeCrystalToCollectCount sets how
 * many slots are active on both teams, and setTeamCrystal fills them. Slots holding a full set
 * show the last sprite of _starCountIcons, the next shows the sprite for the leftover and later
 * ones show _starZeroIcon. Point and bonus callbacks are passed to the base class. init() only
 * resets the sprites to zero crystals; slot activation changes only through
 * onChangeCrystalToCollectCount.
 */
using UnityEngine;

public class GPCrystalRuleUI : AbstractGrandPrixRuleUIBase, GPRuleCrystal.IRuleInfoListener, GPRuleCrystal.ITeamInfoListener
{
    [SerializeField] private Sprite _starZeroIcon;
    /// <summary>
    /// Sprite i stands for a slot holding i+1 crystals, so the array length is how many crystals
    /// fill one slot and the last entry is a full slot.
    /// </summary>
    [SerializeField] private Sprite[] _starCountIcons;
    [SerializeField] private UnityEngine.UI.Image[] _redTeamStarCountIcons;
    [SerializeField] private UnityEngine.UI.Image[] _blueTeamStarCountIcons;


    public override void init()
    {
        base.init();

        setTeamCrystal(MoveSceneParam.GPTeamParam.TEAM_TYPE.RED, 0);
        setTeamCrystal(MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE, 0);
    }



    // GPRuleCrystal.IRuleInfoListener

    // IRuleInfoListener
    public void onChangeCrystalToCollectCount(int crystalToCollectCount)
    {
        if (_starCountIcons == null)
        {
            return;
        }

        int length = _starCountIcons.Length;
        if (length == 0)
        {
            return;
        }

        int addNumber = length - 1;
        // Ceiling division: with 5 sprites and 12 crystals to collect, (12 + 4) / 5 = 3 slots are
        // active on each team.
        int oneCrystalUnitNumber = (crystalToCollectCount + addNumber) / length;
        
        activeCrystalIcon(_redTeamStarCountIcons, oneCrystalUnitNumber);
        activeCrystalIcon(_blueTeamStarCountIcons, oneCrystalUnitNumber);
    }




    /// <summary>
    /// Redraws that team's star slots from its crystal count.
    /// </summary>
    public void onChangeCrystalCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int crystalCount)
    {
        setTeamCrystal(team, crystalCount);
    }


    public void onChangeTotalPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point)
    {
        setTeamPoint(team, point);
    }


    /// <summary>
    /// MVP changes are not shown by this UI.
    /// </summary>
    public void onChangeMvp(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex, int playerIndex, bool isMvp)
    {
    }


    public void onBonus(MoveSceneParam.GPTeamParam.TEAM_TYPE team,
                        GPRuleCrystal.BONUS_TYPE bonusType,
                        int addPoint)
    {
        // Only the added amount is passed on; bonusType is not read.
        setTeamBonusPoint(team, addPoint);
    }


    public void onChangeBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point)
    {
        
    }




    /// <summary>
    /// Slots before maxIconCount show the full sprite, the slot at maxIconCount the leftover
    /// sprite, and later slots _starZeroIcon. Activation is left to activeCrystalIcon.
    /// </summary>
    private void setCrystalIcon(UnityEngine.UI.Image[] icons,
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
                icon.sprite = _starZeroIcon;
            }
        }
    }


    /// <summary>
    /// Activates the first isActiveCount slots and hides the rest; a count of 0 or less hides them
    /// all.
    /// </summary>
    private void activeCrystalIcon(UnityEngine.UI.Image[] icons,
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



    private void setTeamCrystal(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int count)
    {
        if (_starCountIcons == null)
        {
            return;
        }

        int length = _starCountIcons.Length;
        if (length == 0)
        {
            return;
        }

        // Negative counts are treated as 0.
        count = Mathf.Max(0, count);
        int maxLapCount = count / length;

        // With 5 sprites and count 12, maxLapCount = 2 and remainder = 2. Slots 0 and 1 show
        // sprite index 4, and slot 2 shows sprite index 1.
        int remainder = count - maxLapCount * length;

        // マックス
        int maxStarCountIndex = length - 1;
        Sprite maxStarIcon = _starCountIcons[maxStarCountIndex];

        // 余り
        int remainderStarCountIndex = remainder - 1;
        // A remainder of 0 gives index -1 and the zero sprite, e.g. count 10 with 5 sprites puts
        // _starZeroIcon in slot 2.
        Sprite remainderStarIcon =  remainderStarCountIndex == -1 ? _starZeroIcon : _starCountIcons[remainderStarCountIndex];
        
        // Team types other than RED and BLUE are ignored.
        switch (team)
        {
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                setCrystalIcon(_redTeamStarCountIcons, maxStarIcon, remainderStarIcon, maxLapCount);
                break;
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                setCrystalIcon(_blueTeamStarCountIcons, maxStarIcon, remainderStarIcon, maxLapCount);
                break;
        }
    }
}
