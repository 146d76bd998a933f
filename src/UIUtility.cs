/*
 * Static helpers shared by UI code. It holds Animator wrappers for the GotoNextState and Reset
 * triggers and the IsActive bool, and input queries that read the InputAdapter singleton per
 * player index. It also covers sound playback through the SoundManager singleton, player parameter
 * and star calculations, and locale text lookups. The animator, input and sound helpers fall back
 * to no action, MoveDirection.None or false when their target or singleton is null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public static class UIUtility
{
    //------------------------------------
    // 定数.
    //------------------------------------
    /// <summary>次の状態へ遷移するトリガー名.</summary>
    public static string GOTO_TRIGGER   = "GotoNextState";
    /// <summary>最初に戻るトリガー名.</summary>
    public static string RESET_TRIGGER  = "Reset";
    /// <summary>アクティブ状態を表すブーリアン名.</summary>
    public static string ISACTIVE_BOOL  = "IsActive";
    //宝石増加に必要な時間
    public static float  GEM_CHANGE_TIME = 0.7f;

    /// <summary>
    /// A null, disabled or inactive animator is skipped, so callers need no checks of their own.
    /// </summary>
    public static void startAnimation(Animator animator)
    {
        if (animator == null || animator.isActiveAndEnabled == false)
        {
            return;
        }

        animator.SetTrigger(GOTO_TRIGGER);
    }

    /// <summary>
    /// Clears a still-pending GotoNextState before setting Reset. Otherwise a trigger set earlier
    /// but not yet consumed could advance the state machine after the reset.
    /// </summary>
    public static void resetAnimation(Animator animator)
    {
        if (animator == null || animator.isActiveAndEnabled == false)
        {
            return;
        }

        animator.ResetTrigger(GOTO_TRIGGER);
        animator.SetTrigger(RESET_TRIGGER);
    }

    public static void setActive(Animator animator, bool isActive)
    {
        // Reads IsActive first and writes only when it differs, so repeated calls with the same
        // value leave the animator untouched.
        if (animator == null || animator.isActiveAndEnabled == false || animator.GetBool(ISACTIVE_BOOL) == isActive)
        {
            return;
        }

        animator.SetBool(ISACTIVE_BOOL, isActive);
    }

    /// <param name="eventSystem">.InputModuleがないといけない.</param>
    public static void setInputActive(EventSystem eventSystem, bool isActive)
    {
        if (eventSystem == null)
        {
            return;
        }

        // Only the module currently driving the event system is toggled. With no current module,
        // nothing changes.
        BaseInputModule inputModule = eventSystem.currentInputModule;
        if (inputModule == null)
        {
            return;
        }
        inputModule.enabled = isActive;
    }

    public static MoveDirection getInputDirection(int playerIndex = 0)
    {
        //とりあえずInputAdapterから取得.
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return MoveDirection.None;
        }
        // Directions are checked in the order Right, Left, Down, Up, and the first one set wins.
        // For example, Right and Down held together yield Right.
        if (inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_RIGHT))
        {
            return MoveDirection.Right;
        }
        if (inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_LEFT))
        {
            return MoveDirection.Left;
        }
        if (inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_DOWN))
        {
            return MoveDirection.Down;
        }
        if (inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_UP))
        {
            return MoveDirection.Up;
        }

        return MoveDirection.None;
    }

    public static bool isInputSubmit(int playerIndex = 0)
    {
        // Each of the isInput helpers maps one InputAdapter UI event for the given player to a
        // bool, and returns false when no adapter instance exists.
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return false;
        }
        return inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_SUBMIT);
    }

    public static bool isInputCancel(int playerIndex = 0)
    {
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return false;
        }
        return inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_CANCEL);
    }

    public static bool isInputUtil1(int playerIndex = 0)
    {
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return false;
        }
        return inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_UTIL1);
    }

    public static bool isInputTabL(int playerIndex = 0)
    {
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return false;
        }
        return inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_TAB_L);
    }

    public static bool isInputTabR(int playerIndex = 0)
    {
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return false;
        }
        return inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_TAB_R);
    }

    public static bool isInputPause(int playerIndex = 0)
    {
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return false;
        }
        return inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_PAUSE);
    }

    public static bool isInputAny(int playerIndex = 0)
    {
        InputAdapter inputAdapter = InputAdapter.getInstance();
        if (inputAdapter == null)
        {
            return false;
        }
        return inputAdapter.getEvent(playerIndex, InputAdapter.EVENT.UI_ANY);
    }

    public static void playUISE(string seName)
    {
        // Without a SoundManager instance the call is a no-op.
        SoundManager manager = SoundManager.getInstance();
        if (manager == null)
        {
            return;
        }
        manager.play(seName, -1f);
    }

    //プレイヤーアイテムから全体のパラメータ取得する.
    public static void calcPlayerParam(PlayerItemBase playerItem, out int firePower, out int bombPower, out int speedPower)
    {
        // The outputs are zeroed first, so a null item returns 0 for all three.
        firePower = 0;
        bombPower = 0;
        speedPower = 0;
        if(playerItem == null)
        {
            return;
        }
        // A new Status is created and initialised here, so the totals come from this item applied
        // to a fresh status, not from any live player.
        Player.Status stat = new Player.Status();
        stat.init(null, null);
        //アイテムからプレイヤーのパラメータに.
        playerItem.applyToPlayer(stat);
        //パラメータ取得.
        Player.BaseParam param = stat.getTotalParam();
        firePower = param.firepower;
        bombPower = param.bombMax;
        speedPower = param.speedLv;
    }

    //! @brief スター数取得.
    public static int getStarCount(uint worldScore, uint[] thresholds)
    {
        // Counts every threshold the score reaches, without assuming any order. Example: score
        // 1500 with thresholds {1000, 2000, 3000} gives 1, and an empty array gives 0.
        int count = 0;
        for(int i = 0; i < thresholds.Length; ++i)
        {
            if(worldScore >= thresholds[i])
            {
                ++count;
            }
        }
        return count;
    }

    public static void setLocaleName(uGUITextCustom text, int playerIndex, string playerName, string localeKey, LocaleManager lcMgr)
    {
        if(text == null)
        {
            return;
        }

        //マルチのときに名前が入らないときでなければプレイヤーの名前を表示する.
        if(string.IsNullOrEmpty(playerName) && BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS.isValidIndex(playerIndex))
        {
            //"エリア" とかを表示する.
            string langCode = LocaleManager.getLanguageCode();
            // With no name and a valid player index, the font is chosen by the current language
            // code and the text is the locale entry for that index.
            Font font = lcMgr.getSystemFont(langCode);
            text.setSystemFont(font);
            text.text = lcMgr.tbl.getLocaleDataVal(BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[playerIndex]);
        }
        else
        {
            // Otherwise the given name is shown, even an empty one when the index is out of range,
            // with the font chosen by localeKey.
            Font font = lcMgr.getSystemFont(localeKey);
            text.setSystemFont(font);
            text.text = playerName;
        }
    }

    /// <summary>
    /// Same logic as the overload above, but for uGUISingleLineText, so changes to one need
    /// mirroring in the other.
    /// </summary>
    public static void setLocaleName(uGUISingleLineText text, int playerIndex, string playerName, string localeKey, LocaleManager lcMgr)
    {
        if (text == null)
        {
            return;
        }

        //マルチのときに名前が入らないときでなければプレイヤーの名前を表示する.
        if (string.IsNullOrEmpty(playerName) && BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS.isValidIndex(playerIndex))
        {
            //"エリア" とかを表示する.
            string langCode = LocaleManager.getLanguageCode();
            Font font = lcMgr.getSystemFont(langCode);
            text.setSystemFont(font);
            text.text = lcMgr.tbl.getLocaleDataVal(BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[playerIndex]);
        }
        else
        {
            Font font = lcMgr.getSystemFont(localeKey);
            text.setSystemFont(font);
            text.text = playerName;
        }
    }

    public static string getLocaleString(int localeId, LocaleManager localeManager)
    {
        // A missing entry gives string.Empty rather than null, so the result can be assigned to
        // text directly.
        LocaleDataTable.LocaleData locale = localeManager.tbl.getLocaleData(localeId);
        if (locale == null)
        {
            return string.Empty;
        }
        return locale.val;
    }

    public static string getLocaleString(string localeKey, LocaleManager localeManager)
    {
        // Same lookup as above, keyed by string instead of id.
        LocaleDataTable.LocaleData locale = localeManager.tbl.getLocaleData(localeKey);
        if (locale == null)
        {
            return string.Empty;
        }
        return locale.val;
    }
}
