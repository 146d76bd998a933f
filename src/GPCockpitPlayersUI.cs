/*
 * Drives the row of per-player cockpit slots in a grand prix battle, reacting to player, respawn
 * and rule callbacks. Each slot in _playerUIs is addressed by the team-sort index from _teamSort,
 * not by the raw player index. setPlayerIndexTeamSort must therefore be called before init or any
 * handler; until then, slot lookups return null and those calls have no effect. Handlers forward
 * to the slot's GPBattlePlayerUI for death and respawn display, crystal or stock counts, and
 * status-icon requests that take effect when update() is called. swapTeamUI exchanges paired
 * slots' icons and names, then recomputes the team frames.
 */
using UnityEngine;

/// <summary>
/// グランプリのコックピット(人物フレームUI）
/// </summary>
public class GPCockpitPlayersUI : AbstractCockpitPlayersUI
                                , PlayerRespawn.IActionListener
                                , Player.IActionListener
                                , Player.IChangeParamsListener
                                , GPRuleCrystal.IMemberInfoListener
                                , GPRuleClassic.IMemberInfoListener
{
    /// <summary>
    /// One screen slot: its battle UI, name label and voice chat speaker icon.
    /// </summary>
    [System.Serializable] private struct PlayerUI
    {
        public GPBattlePlayerUI battlePlayerUI;
        public uGUITextCustom playerNameText;
        public UnityEngine.UI.Image voiceChatSpeakerIcon;
    }

    /// <summary>
    /// Frame and frame-back sprites, applied together by GPBattlePlayerUI.setFrameSprite.
    /// </summary>
    [System.Serializable]
    public struct FrameSprite
    {
        public Sprite frame;
        public Sprite frameBack;
    }


    [SerializeField] private PlayerUI[] _playerUIs = default(PlayerUI[]);
    /// <summary>
    /// Indexed by the integer value of Player.StatusEffect.TYPE; a type without an entry leaves the
    /// icon unchanged.
    /// </summary>
    [SerializeField] private Sprite[] _statusIcons = default(Sprite[]);
    /// <summary>
    /// Requested when any effect ends and on reset, replacing whatever status icon the slot shows.
    /// </summary>
    [SerializeField] private Sprite _statusNoneIcons = default(Sprite);

    // 実際に表示に使われている_playerUIsへのインデックスのソートを行うクラス
    private IGetPlayerIndexTeamSort _teamSort;

    
    /// <summary>
    /// Chosen in updateFrameImage by team colour and by whether the slot's sort index is even
    /// (left) or odd (right).
    /// </summary>
    [SerializeField] private FrameSprite _leftRedFrame = default(FrameSprite);
    [SerializeField] private FrameSprite _rightRedFrame = default(FrameSprite);
    [SerializeField] private FrameSprite _leftBlueFrame = default(FrameSprite);
    [SerializeField] private FrameSprite _rightBlueFrame = default(FrameSprite);
    

    /// <summary>
    /// Deactivates every slot, then activates one per entry in playerIndices. Each entry is mapped
    /// to its slot through _teamSort, as in the other handlers.
    /// </summary>
    public override void init(int[] playerIndices, int winNum, IHandle comHdl, IHandle comUIHdl)
    {
        // If either array is null, no slot is deactivated either.
        if (_playerUIs == null || playerIndices == null)
        {
            return;
        }

        // 全プレイヤーUIの無効化
        for (int i = 0; i < _playerUIs.Length; ++i)
        {
            GPBattlePlayerUI playerUI = _playerUIs[i].battlePlayerUI;
            if (playerUI == null)
            {
                continue;
            }

            playerUI.setActive(false);
        }


        // 有効なプレイヤー分だけ有効化する
        for (int i = 0; i < playerIndices.Length; ++i)
        {
            int playerIndex = playerIndices[i];
            
            // Player indices outside the slot array's bounds are skipped.
            if (!ArrayExtension.isValidIndex(_playerUIs, playerIndex))
            {
                continue;
            }

            //
            // 枠の初期化
            //

            updateFrameImage(playerIndex);

            //
            // プレイヤー有効化+初期化
            //

            GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);
            if (playerUI == null)
            {
                continue;
            }

            // setActive(true) also re-enables the respawn timer and count text objects that the
            // first loop turned off.
            playerUI.setActive(true);
            playerUI.init();
        }
    }



    /// <summary>
    /// Lets every slot apply any pending status-effect icon, so it must be called regularly by the
    /// owner. Expects _playerUIs to be assigned.
    /// </summary>
    public void update()
    {
        for (int i = 0; i < _playerUIs.Length; ++i)
        {
            GPBattlePlayerUI playerUI = _playerUIs[i].battlePlayerUI;
            if (playerUI == null)
            {
                continue;
            }

            playerUI.update();
        }
    }



    /// <summary>
    /// Must be set before init and before any callback, because every slot lookup and frame choice
    /// reads it.
    /// </summary>
    public void setPlayerIndexTeamSort(IGetPlayerIndexTeamSort teamSort)
    {
        _teamSort = teamSort;
    }


    // AbstractCockpitPlayersUI
    public override void setPlayerName(int playerIndex, string playerName)
    {
        uGUITextCustom playerUI = getNameTextUI(playerIndex);
        if (playerUI != null)
        {
            playerUI.text = playerName;
        }
    }

    // AbstractCockpitPlayersUI
    public override void setPlayerName(int playerIndex, string playerName, string localeKey)
    {
        // Uses the same slot lookup as the plain overload, but sets the name through
        // UIUtility.setLocaleName with localeKey and the current LocaleManager instance.
        uGUITextCustom playerUI = getNameTextUI(playerIndex);
        if (playerUI != null)
        {
            UIUtility.setLocaleName(playerUI, playerIndex, playerName, localeKey, SingletonBase<LocaleManager>.getInstance());
        }
    }

    // AbstractCockpitPlayersUI
    public override void dispDeathUI(int playerIndex)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);

        if (playerUI == null)
        {
            return;
        }

        playerUI.dispDeathUI();
    }


    // AbstractCockpitPlayersUI
    public override void resetDeathUI(int playerIndex)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);
        
        if (playerUI == null)
        {
            return;
        }

        playerUI.resetDeathUI();
    }


    // AbstractCockpitPlayersUI
    public override void resetAllDeathUIs()
    {
        if (_playerUIs == null)
        {
            return;
        }

        // Goes over every slot directly, without the team sort, so it still works before
        // setPlayerIndexTeamSort.
        for (int i = 0; i < _playerUIs.Length; ++i)
        {
            GPBattlePlayerUI playerUI = _playerUIs[i].battlePlayerUI;

            if (playerUI == null)
            {
                continue;
            }

            playerUI.resetDeathUI();
        }
    }



    /// <summary>
    /// Resets each slot and requests the none status icon; the icon change appears on the next
    /// update().
    /// </summary>
    public void reset()
    {
        if (_playerUIs == null)
        {
            return;
        }

        for (int i = 0; i < _playerUIs.Length; ++i)
        {
            GPBattlePlayerUI playerUI = _playerUIs[i].battlePlayerUI;

            if (playerUI == null)
            {
                continue;
            }

            playerUI.reset();
            playerUI.setStatusEffectIcon(_statusNoneIcons);
        }
    }



    // AbstractCockpitPlayersUI
    public override void setCharacterIcon(int playerIndex, Sprite icon, Sprite deadIcon)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);
        if (playerUI != null)
        {
            playerUI.setCharacterIcon(icon, deadIcon);
        }
    }




    public void swapTeamUI()
    {
        if (_playerUIs == null)
        {
            return;
        }

        // Swaps slots in the pairs (0,1), (2,3) and (4,5). Slots from index 6 on stay in place,
        // and a pair is skipped if either index is outside the array.
        for (int i = 0; i < 6; i += 2)
        {
            if (!ArrayExtension.isValidIndex(_playerUIs, i)
                || !ArrayExtension.isValidIndex(_playerUIs, i + 1))
            {
                continue;
            }

            PlayerUI left = _playerUIs[i];
            PlayerUI right = _playerUIs[i + 1];

            // Only the icon and dead-mask sprites move; counts, timers and status icons stay with
            // their slot.
            GPBattlePlayerUI.swapTeamUI(left.battlePlayerUI, right.battlePlayerUI);

            //
            // プレイヤーネームの値だけ入れ替える
            // （ポジションの都合上文字によって微調整して後で修正するので、値を入れ替えたときの影響分は変えない）
            //

            uGUITextCustom xPlayerNameText = left.playerNameText;
            uGUITextCustom yPlayerNameText = right.playerNameText;

            if (xPlayerNameText == null || yPlayerNameText == null)
            {
                continue;
            }

            string temp = xPlayerNameText.text;
            xPlayerNameText.text = yPlayerNameText.text;
            yPlayerNameText.text = temp;
        }

        
        // Recomputes frames by calling updateFrameImage for each index below the slot count; each
        // index is looked up as a player index through the team sort.
        for (int i = 0; i < _playerUIs.Length; ++i)
        {
            updateFrameImage(i);
        }
    }



    // PlayerRespawn.IActionListener
    public void onChangeWaitRespawnRemainingTime(int playerIndex, float remainingSec, float respawnTimeSec)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);

        if (playerUI == null)
        {
            return;
        }

        // The float seconds are rounded up for display by setRespawnTimer.
        playerUI.setRespawnTimer(remainingSec);
    }

    // PlayerRespawn.IActionListener
    public void onStartWaitRespawn(int playerIndex)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);

        if (playerUI == null)
        {
            return;
        }

        // Makes the timer opaque, provided that slot has its timer enabled.
        playerUI.setActiveRespawnUI(true);
    }

    // PlayerRespawn.IActionListener
    public void onEndWaitRespawn(int playerIndex)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);

        if (playerUI == null)
        {
            return;
        }

        playerUI.setActiveRespawnUI(false);
    }


    // Player.IActionListener
    public void onStartPlayer(int playerIndex)
    {
        // When a player starts, its slot's dead mask is cleared and its respawn timer hidden.
        resetDeathUI(playerIndex);
    }

    // Player.IActionListener
    public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi) { }

    // Player.IActionListener
    public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType) { }

    // Player.IActionListener
    public void onPutBomb(int playerIndex) { }

    // Player.IActionListener
    public void onPutSpecialBomb(int playerIndex) { }

    // Player.IActionListener
    public void onFailedToInvokeSpecialSkill(int playerIndex) { }

    // Player.IActionListener
    public void onKickBomb(int playerIndex) { }

    // Player.IActionListener
    public void onPunchBomb(int playerIndex) { }

    // Player.IActionListener
    public void onLiftBomb(int playerIndex) { }

    // Player.IActionListener
    public void onThrowBomb(int playerIndex) { }

    // Player.IActionListener
    public void onHitFire(int playerIndex, int fireInvokerIndex) { }

    // Player.IActionListener
    public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
    {
        // The death display is shown at the pre-dying stage; onDeadPlayer does nothing.
        dispDeathUI(playerIndex);
    }

    // Player.IActionListener
    public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex) { }


    // GPRuleCrystal.IMemberInfoListener,
    // GPRuleClassic.IMemberInfoListener
    // AbstractGPRule.IMemberInfoListenerBase
    public void onChangeCrystalCount(int playerIndex, int crystalCount)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);
        if (playerUI == null)
        {
            return;
        }

        // Crystal and stock counts both write to the slot's single count text.
        playerUI.setCount(crystalCount);
    }


    // GPRuleCrystal.IMemberInfoListener,
    // GPRuleClassic.IMemberInfoListener
    // AbstractGPRule.IMemberInfoListenerBase
    public void onChangeStockCount(int playerIndex, int stockCount)
    {
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);
        if (playerUI == null)
        {
            return;
        }

        playerUI.setCount(stockCount);
    }


    // Player.IChangeParamsListener
    public void onChangePlayerSpeedLv(int playerIndex, int speedLv) { }

    // Player.IChangeParamsListener
    public void onChangePlayerFirepower(int playerIndex, int firepower) { }

    // Player.IChangeParamsListener
    public void onChangePlayerBombMax(int playerIndex, int bombMax) { }

    // Player.IChangeParamsListener
    public void onChangePlayerKickable(int playerIndex, bool kickable) { }

    // Player.IChangeParamsListener
    public void onChangePlayerPunchable(int playerIndex, bool punchable) { }

    // Player.IChangeParamsListener
    public void onChangePlayerLiftable(int playerIndex, bool liftable) { }

    // Player.IChangeParamsListener
    public void onChangePlayerFullFire(int playerIndex, bool fullFire) { }

    // Player.IChangeParamsListener
    public void onChangePlayerBombType(int playerIndex, Bomb.TYPE bombType) { }

    // Player.IChangeParamsListener
    public void onStartPlayerSkillCoolTime(int playerIndex) { }

    // Player.IChangeParamsListener
    public void onChangePlayerSkillCoolTime(int playerIndex, float remainingTime, float coolTime) { }

    // Player.IChangeParamsListener
    public void onEndPlayerSkillCoolTime(int playerIndex) { }


    // Player.IChangeParamsListener
    public void onStartPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option)
    {
        //
        // ステータスエフェクトアイコンリクエスト
        //

        int iType = (int)type;
        // The enum value is used directly as an array index. Values outside _statusIcons are
        // ignored, so the current icon stays.
        if (_statusIcons == null || !ArrayExtension.isValidIndex(_statusIcons, iType))
        {
            return;
        }

        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);
        if (playerUI == null)
        {
            return;
        }

        // Recorded as a request; the icon appears on the slot's next update().
        playerUI.setStatusEffectIcon(_statusIcons[iType]);
    }


    // Player.IChangeParamsListener
    public void onEndPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option)
    {
        // ステータスエフェクトアイコンリクエスト無し
        GPBattlePlayerUI playerUI = getBattlePlayerUI(playerIndex);
        if (playerUI == null)
        {
            return;
        }

        // The effect type is not checked, so ending any effect requests the none icon.
        playerUI.setStatusEffectIcon(_statusNoneIcons);
    }




    /// <summary>
    /// Maps a player index to its slot through the team sort. Returns null if no sort is set, the
    /// sorted index is out of range, or the slot has no battle UI.
    /// </summary>
    private GPBattlePlayerUI getBattlePlayerUI(int playerIndex)
    {
        if (_teamSort == null)
        {
            return null;
        }

        PlayerIndexTeamSort sort = _teamSort.playerIndexTeamSort;
        int teamSortIndex = sort.getTeamSortIndex(playerIndex);
        
        if (_playerUIs == null || !ArrayExtension.isValidIndex(_playerUIs, teamSortIndex))
        {
            return null;
        }

        return _playerUIs[teamSortIndex].battlePlayerUI;
    }




    /// <summary>
    /// Same mapping as getBattlePlayerUI, but returns the slot's name label.
    /// </summary>
    private uGUITextCustom getNameTextUI(int playerIndex)
    {
        if (_teamSort == null)
        {
            return null;
        }

        PlayerIndexTeamSort sort = _teamSort.playerIndexTeamSort;
        int teamSortIndex = sort.getTeamSortIndex(playerIndex);
        
        if (_playerUIs == null || !ArrayExtension.isValidIndex(_playerUIs, teamSortIndex))
        {
            return null;
        }
        
        return _playerUIs[teamSortIndex].playerNameText;
    }



    /// <summary>
    /// Picks the frame for a player's slot from its team and screen side; does nothing without a
    /// sort or a battle UI.
    /// </summary>
    private void updateFrameImage(int playerIndex)
    {
        if (_teamSort == null)
        {
            return;
        }

        PlayerIndexTeamSort sort = _teamSort.playerIndexTeamSort;

        GPBattlePlayerUI battlePlayerUI = getBattlePlayerUI(playerIndex);
        if (battlePlayerUI == null)
        {
            return;
        }

        int memberIndex;
        MoveSceneParam.GPTeamParam.TEAM_TYPE teamType;
        sort.getMemberIndex(playerIndex, out memberIndex, out teamType);


        // 画面的に、左にメンバーインデックスが配置されているかどうか
        bool isLeftMemberIndex = sort.getTeamSortIndex(playerIndex) % 2 == 0;


        // Even sort indices count as left and odd ones as right, e.g. on the blue team sort index
        // 2 gets _leftBlueFrame and 3 gets _rightBlueFrame. Other team types leave the frame
        // unchanged.
        switch (teamType)
        {
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                battlePlayerUI.setFrameSprite(isLeftMemberIndex ? _leftBlueFrame : _rightBlueFrame);
                break;
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                battlePlayerUI.setFrameSprite(isLeftMemberIndex ? _leftRedFrame : _rightRedFrame);
                break;
        }
    }
}
