/*
 * Drives a main menu scene through a finite-state machine whose state indices come from the
 * concrete subclass. Each frame, mainUpdate first checks for a pending invitation and then runs
 * the machine. Init waits for the scene manager and for character loading to finish. Open starts
 * the BGM and the fade-in. Three notification passes (AoC characters, built-in character rewards,
 * topknot rewards) each show one dialog at a time until nothing new remains. The main state then
 * accepts menu input. Scene moves are allowed only from the main state unless forced, and every
 * move ends in the move-scene state.
 */
using DG.Tweening;
using NewFaceData;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Network;
using UniRx;
using UniRx.Async;
using static SettingTypedef;

public abstract partial class AbstractMainMenuScene : SceneBase
{
    /// <summary>
    /// Scene to return to on cancel; entryInit copies it into _previousScene each time the scene
    /// initialises.
    /// </summary>
    private const string PREVIOUS_SCENE = "Title";

    [SerializeField]
    private AbstractMainMenuUI _ui;
    [SerializeField]
    private GameObject _firstSelectedObj;

    /// <summary>
    /// Owns the menu flow; initState in the subclass registers the states, and the abstract index
    /// properties must return the indices those registrations produced.
    /// </summary>
    private FsmSystem _fsm = new FsmSystem();
    /// <summary>
    /// Set once any new-content dialog has been opened; entryMain then requests a system save.
    /// </summary>
    private bool _isDispNewNotification;
    /// <summary>
    /// Whether the current invitation has been handled; while it is false and an invitation exists,
    /// mainUpdate calls moveToInvitation every frame outside the init and move-scene states.
    /// </summary>
    protected bool _isInvitationProcessed;

    /// <summary>
    /// State indices of the flow, supplied by the subclass; the *NextIdx values below choose where
    /// each notification pass goes once it has nothing to show, so a subclass can chain or skip
    /// passes.
    /// </summary>
    protected abstract int initIdx { get; }
    protected abstract int preDispAocCharaIdx { get; }
    protected abstract int dispAocCharaIdx { get; }
    protected abstract int preDispCharaRewardIdx { get; }
    protected abstract int dispCharaRewardIdx { get; }
    protected abstract int preDispTopknotRewardIcx { get; }
    protected abstract int dispTopknotRewardIdx { get; }
    protected abstract int mainIdx { get; }
    protected abstract int moveSceneIdx { get; }

    protected abstract int aocCharacterNextIdx { get; }
    protected abstract int characterRewardNextIdx { get; }
    protected abstract int topknotRewardNextIdx { get; }

    protected abstract GamePlayInfoDef.GAME_MODE gameMode { get; }

    public abstract void moveToOfflineBattle();
    public abstract void moveToLocalBattle();
    public abstract void moveToOnlineBattle(bool forceToMove);
    protected abstract void initState();
    protected abstract string getBGMLabelName();
    protected abstract void moveToInvitation();

    protected FsmSystem fsm
    {
        get { return _fsm; }
    }

    protected AbstractMainMenuUI ui
    {
        get { return _ui; }
    }

    public bool moveScene(string sceneName)
    {
        return moveScene(sceneName, false);
    }

    /// <summary>
    /// Returns false and does nothing unless the machine is in the main state or forceToMove is
    /// set; on success input is disabled before the move message is sent, and the machine settles
    /// in moveSceneIdx.
    /// </summary>
    public bool moveScene(string sceneName, bool forceToMove)
    {
        if (!forceToMove && !_fsm.isState(mainIdx))
        {
            return false;
        }

        var eventSystem = EventSystem.current;
        UIUtility.setInputActive(eventSystem, false);

        sendMoveSceneMessage(sceneName);
        _fsm.setState(moveSceneIdx);

        return true;
    }

    public virtual void moveToStory()
    {
        // なんもしない
    }

    public void moveToOnlineBattle()
    {
        moveToOnlineBattle(false);
    }

    public void moveToShop()
    {
        // The return value is ignored, so outside the main state the press is dropped silently.
        moveScene("Shop");
    }

    public void moveToOption()
    {
        moveScene("Option_Steam");
    }

    public virtual void moveToPrologue()
    {
        // なんもしない
    }

    /// <summary>
    /// Backs out to the previous scene only while no save is in progress, otherwise the press is
    /// ignored; the BGM is popped with a 0.5 second fade before leaving.
    /// </summary>
    public void onCancel()
    {
        var saveManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        if (!saveManager.isWorking)
        {
            var soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
            soundManager.popBGM(false, 0.5f);

            movePreviousScene();
            _fsm.setState(moveSceneIdx);
        }
    }

    /// <summary>
    /// Closing the user policy dialog while invited cancels the invitation and restarts the flow at
    /// the AoC notification check, so pending notifications are checked again; without an
    /// invitation it just returns to the main state.
    /// </summary>
    public void onCancelUserPolicy()
    {
        if (_ui != null)
        {
            _ui.closeUserPolicyDialog();
        }

        if (isInvited)
        {
            var networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            networkManager.cancelInvitation();
            _isInvitationProcessed = false;
            _fsm.setState(preDispAocCharaIdx);
        }
        else
        {
            _fsm.setState(mainIdx);
        }
    }

    public void onCancelNetworkConnection()
    {
        if (_ui != null)
        {
            _ui.closeNetConnectionDialog();
        }
        _fsm.setState(mainIdx);
    }

    public void showWebPage(string url)
    {
        var accountManager = SingletonBaseWithGameObject<AccountManager>.getInstance();
        WebUtility.showWebPage(accountManager.getUid(), url);
    }

    private void Awake()
    {
        layoutScene();
        initState();
    }

    protected override void mainUpdate()
    {
        base.mainUpdate();

        // Runs before the machine executes, so moveToInvitation can change state in the same
        // frame; it keeps firing each frame until _isInvitationProcessed becomes true.
        if ((_fsm.curStateIndex != initIdx) && (_fsm.curStateIndex != moveSceneIdx) &&
            (isInvited && !_isInvitationProcessed))
        {
            moveToInvitation();
        }

        _fsm.execute();
    }

    /// <summary>
    /// Clears the battle, rule, map and network parameters held in the shared GameSceneManager
    /// param block, so settings from an earlier session do not carry into the next menu choice; it
    /// also resets the invitation flag and hands the scene to the UI.
    /// </summary>
    protected virtual void entryInit(FsmSystem fsm)
    {
        var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        gameSceneManager.param.resetCharacterParams();
        gameSceneManager.param.resetItems();
        gameSceneManager.param.ruleParam.reset();
        gameSceneManager.param.networkMultiPlayParam.reset();
        gameSceneManager.param.networkMultiPlayParam.resetMaxPlayer();
        gameSceneManager.param.teamBattleParam.reset();
        gameSceneManager.param.multiplayParam.reset();
        gameSceneManager.param.multiplayParam.resetMaxPlayer();
        gameSceneManager.param.mapParam.reset();
        gameSceneManager.param.localBattleRuleParam.reset();
        gameSceneManager.param.gpRuleParam.reset();
        gameSceneManager.param.resetGPTeamParams();
        gameSceneManager.param.resetNetworkCharacterParams();
        gameSceneManager.param.networkMapParam.reset();
        gameSceneManager.param.netBattleRoomSetting.reset();
        gameSceneManager.param.gpNetMemberMaxInAllStation = 0;
        gameSceneManager.param.gpNetMemberInStation = 0;
        gameSceneManager.param.gpNetworkMyEmblemId = EmblemDataManager.EmblemID.INVALID_ID;

        _previousScene = PREVIOUS_SCENE;
        _isInvitationProcessed = false;

        if (_ui != null)
        {
            _ui.init(this);
        }
    }

    /// <summary>
    /// Stays in init until the scene manager reports isWait and no character is loading; it returns
    /// END whether or not it advanced.
    /// </summary>
    protected FsmSystem.ACTION execInit(FsmSystem fsm)
    {
        var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        var characterData = SingletonBaseWithGameObject<ContentManager>.getInstance();
        if (gameSceneManager.isWait && !characterData.isLoadingCharacter)
        {
            fsm.next();
        }
        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Advances at once and returns CONTINUE, unlike execInit, which waits.
    /// </summary>
    protected FsmSystem.ACTION execPreOpen(FsmSystem fsm)
    {
        fsm.next();
        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Starts the scene BGM and the fade-in; input stays disabled, with the first button
    /// preselected, until execOpen sees the transition finish.
    /// </summary>
    protected virtual void entryOpen(FsmSystem fsm)
    {
        var bgmLabelName = getBGMLabelName();
        var soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        soundManager.playAsBGM(bgmLabelName, 0.5f);

        var eventSystem = EventSystem.current;
        UIUtility.setInputActive(eventSystem, false);
        eventSystem.SetSelectedGameObject(_firstSelectedObj);

        var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        gameSceneManager.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
    }

    protected FsmSystem.ACTION execOpen(FsmSystem fsm)
    {
        var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        // Input is re-enabled only when the transition is idle and no fade is running.
        if (gameSceneManager.isWait && !gameSceneManager.isFade)
        {
            var eventSystem = EventSystem.current;
            UIUtility.setInputActive(eventSystem, true);
            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }
        return FsmSystem.ACTION.END;
    }

    protected FsmSystem.ACTION execPreDispUsableAocCharacter(FsmSystem fsm)
    {
        if (isInvited)
        {
            // 招待がある場合は、そちらを優先し、AoCキャラクターは残しておく
            fsm.setState(mainIdx);
            return FsmSystem.ACTION.CONTINUE;
        }
        // With no new AoC characters the pass is skipped through aocCharacterNextIdx; otherwise
        // dispAocCharaIdx shows them one per cycle.
        var characterData = SingletonBase<CharacterDataManager>.getInstance();
        if (!characterData.isExistNewNotificationAocCharacter())
        {
            fsm.setState(aocCharacterNextIdx);
            return FsmSystem.ACTION.CONTINUE;
        }
        fsm.setState(dispAocCharaIdx);
        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Opens a dialog for the first DLC character that needs showing and is not yet marked shown,
    /// and marks it shown so the next check moves on. For example, with three pending characters
    /// the pre/disp cycle runs three times, opening one dialog each time.
    /// </summary>
    protected void entryDispUsableAocCharacter(FsmSystem fsm)
    {
        var characterData = SingletonBase<CharacterDataManager>.getInstance();
        var infos = characterData.getCharacterInfos(CharacterInfoTypedef.CONTENT_TYPE.DLC);
        var eventSystem = EventSystem.current;
        var isFlag = true;
        for (var i = 0; i < infos.characterInfoDataCount; i++)
        {
            var info = infos.getCharacterInfoData(i);
            if (!characterData.isNeedShowUsableAocCharacter(info))
            {
                continue;
            }
            if (characterData.isShowedUsableAocCharacter(info))
            {
                continue;
            }
            if (isFlag)
            {
                isFlag = false;
                // 強制的にボタン入力を無効
                eventSystem.SetSelectedGameObject(null);
            }

            // 通知ダイアログをOpenする
            setDispNewNotification();
            characterData.toShowedUsableAocCharacter(info);
            if (_ui != null)
            {
                _ui.openAocCharacterNotificationDialog(info.charName);
            }

            return;
        }
        // Reached only when no candidate remains, for example when every DLC character is already
        // marked shown.
        fsm.setState(aocCharacterNextIdx);
    }

    protected FsmSystem.ACTION execDispUsableAocCharacter(FsmSystem fsm)
    {
        // 通知ダイアログが閉じられたら、新着通知を再チェックする
        if (_ui != null && _ui.isDispNewNotification)
        {
            // With no UI the dialog never opens, so the state falls straight back to the check;
            // the loop still ends because each item was marked shown.
            return FsmSystem.ACTION.END;
        }

        fsm.setState(preDispAocCharaIdx);
        return FsmSystem.ACTION.CONTINUE;
    }

    protected FsmSystem.ACTION execPreDispCharacterReward(FsmSystem fsm)
    {
        // Same check-then-show pattern as the AoC pass, for built-in characters that have become
        // buyable; unlike that pass, an invitation does not cut this one short.
        var characterData = SingletonBase<CharacterDataManager>.getInstance();
        if (!characterData.isExistNewNotificationBuiltinCharacter())
        {
            fsm.setState(characterRewardNextIdx);
            return FsmSystem.ACTION.CONTINUE;
        }
        fsm.setState(dispCharaRewardIdx);
        return FsmSystem.ACTION.CONTINUE;
    }

    protected void entryDispCharacterReward(FsmSystem fsm)
    {
        var characterData = SingletonBase<CharacterDataManager>.getInstance();
        var total = characterData.getTotalCharacterCount();
        var eventSystem = EventSystem.current;
        var isFlag = true;
        for (var i = 0; i < total; i++)
        {
            // Walks characters in sorted order, so dialogs appear in that order; null slots are
            // skipped rather than ending the scan.
            var info = characterData.getCharacterInfoFromSorted(i);
            if (info == null)
            {
                continue;
            }
            if (!characterData.isBuyableCharacter(info))
            {
                continue;
            }
            if (characterData.isShowedBuyableCharacter(info))
            {
                continue;
            }
            if (isFlag)
            {
                isFlag = false;
                // 強制的にボタン入力を無効
                eventSystem.SetSelectedGameObject(null);
            }

            // 通知ダイアログをOpenする
            setDispNewNotification();
            characterData.toShowedBuyableCharacter(info);
            if (_ui != null)
            {
                _ui.openCharacterNotificationDialog(info.charName);
            }

            return;
        }
        fsm.setState(characterRewardNextIdx);
    }

    protected FsmSystem.ACTION execDispCharacterReward(FsmSystem fsm)
    {
        // 通知ダイアログが閉じられたら、新着通知を再チェックする
        if (_ui != null && _ui.isDispNewNotification)
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(preDispCharaRewardIdx);
        return FsmSystem.ACTION.CONTINUE;
    }

    protected FsmSystem.ACTION execPreDispTopKnotReward(FsmSystem fsm)
    {
        var characterData = SingletonBase<CharacterDataManager>.getInstance();
        if (!characterData.isExistNewNotificationTopKnot())
        {
            fsm.setState(topknotRewardNextIdx);
            return FsmSystem.ACTION.CONTINUE;
        }
            // With new topknots, moves to the display state; the cycle repeats until the check
            // finds none.
            fsm.setState(dispTopknotRewardIdx);
            return FsmSystem.ACTION.CONTINUE;
    }

    protected void entryDispTopKnotReward(FsmSystem fsm)
    {
        var characterData = SingletonBase<CharacterDataManager>.getInstance();
        // Like the character pass, but the dialog names the topknot's category rather than the
        // item.
        var total = characterData.getTotalTopknotCount();
        var eventSystem = EventSystem.current;
        var isFlag = true;
        for (var i = 0; i < total; i++)
        {
            var info = characterData.getTopKnotInfoByTotalIndex(i);
            if (info == null)
            {
                continue;
            }
            if (!characterData.isBuyableTopKnot(info))
            {
                continue;
            }
            if (characterData.isShowedBuyableTopKnot(info))
            {
                continue;
            }
            if (isFlag)
            {
                isFlag = false;
                // 強制的にボタン入力を無効
                eventSystem.SetSelectedGameObject(null);
            }

            // 通知ダイアログをOpenする
            setDispNewNotification();
            characterData.toShowedBuyableTopKnot(info);
            // カテゴリも表示
            var categories =
                characterData.getTopKnotCategoryInfos(info.contentType);
            // If the category list or the category is missing, the item stays marked shown and
            // flagged for saving, and the scan moves to the next topknot without a dialog.
            if (categories == null)
            {
                continue;
            }
            var category = categories.findByCategoryId(info.categoryId);
            if (category == null)
            {
                continue;
            }
            if (_ui != null)
            {
                _ui.openAccessoryNotificationDialog(category.categoryName);
            }

            return;
        }
        fsm.setState(topknotRewardNextIdx);
    }

    protected FsmSystem.ACTION execDispTopKnotReward(FsmSystem fsm)
    {
        // 通知ダイアログが閉じられたら、新着通知を再チェックする
        if (_ui != null && _ui.isDispNewNotification)
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(preDispTopknotRewardIcx);
        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Restores the default selection and requests a system save when notifications were shown or
    /// the stored last game mode differs from this scene's; for example, arriving from another mode
    /// updates LastPlayInfo and saves even when no dialog appeared.
    /// </summary>
    protected void entryMain(FsmSystem fsm)
    {
        var eventSystem = EventSystem.current;
        eventSystem.SetSelectedGameObject(_firstSelectedObj);

        var isSave = false;
        if (_isDispNewNotification)
        {
            isSave = true;
        }

        var lastPlayInfoAdapter = SingletonBase<LastPlayInfoAdapter>.getInstance();
        if (lastPlayInfoAdapter.getGameMode() != gameMode)
        {
            lastPlayInfoAdapter.setGameMode(gameMode);
            isSave = true;
        }

        if (isSave)
        {
            var saveManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
            saveManager.startSystemSave();
        }
    }

    protected FsmSystem.ACTION execMain(FsmSystem fsm)
    {
        // The main state only idles; menu actions arrive through UI callbacks such as moveScene,
        // which succeed only in this state.
        return FsmSystem.ACTION.END;
    }

    protected virtual void entryMoveScene(FsmSystem fsm)
    {
        // nop
    }

    protected void setDispNewNotification()
    {
        // Called by each notification pass as it opens a dialog; entryMain reads the flag.
        _isDispNewNotification = true;
    }

    protected override void onInvitation()
    {
        // 今のところ使わない
    }
}
