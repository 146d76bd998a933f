/*
 * Runs one slot of the offline character select screen as a state machine, switching the visible
 * lists and animators to match the current state. open puts a PLAYER slot straight into character
 * selection and every other slot into WAIT, where it shows the control list and a waiting text. A
 * pending join request is read and cleared by checkPlayerJoin, so the first of execWait,
 * execControl or execSubmit to see it turns the slot into a PLAYER slot and sends it to character
 * selection. Backing out of character selection turns the slot back into COM and returns it to
 * WAIT. Each of these changes is also reported to the registered listener, through the
 * displayIndex of the slot.
 */
using UnityEngine;

public class GPOfflineCharacterSelectInfo : AbstractGPCharacterSelectInfo
{
    /// <summary>操作キャラクター変更が出来るか</summary>
    public interface IchangeControlCharacter
    {
        /// <summary>
        /// The panel implements these calls and registers itself on each slot in its init. Every
        /// call passes this slot's displayIndex, which the panel uses to index its controlIndices
        /// array.
        /// </summary>
        void vacateControlToPlayer1(int displayIndex);
        void onFix(int displayIndex);
        void getControl(int displayIndex);
        void onCancelCharacterSelect(int displayIndex);
        bool canFixNonePlayer(int displayIndex);
        bool unFixCharacter();
    }

    /// <summary>キャラクター選択ステート</summary>
    private struct STATE
    {
        /// <summary>
        /// The states are looked up by these names. Their positions in the array built in Awake are
        /// what STATE_INDEX refers to.
        /// </summary>
        public const string INIT = "init";
        public const string CONTROL_SELECT = "control";
        public const string CHARACTER_SELECT = "character";
        public const string CASSETTE_SELECT = "cassette";
        public const string TOPKNOT_CATEGORY_SELECT = "topKnotCategory";
        public const string TOPKNOT_SELECT = "topKnot";
        public const string SUBMIT = "submit";
        public const string WAIT = "wait";
        public const string DIALOG = "dialog";
    }

    /// <summary>ステートのインデックス</summary>
    private struct STATE_INDEX
    {
        /// <summary>
        /// These values match the positions of the states in the array passed to fsm.init in Awake,
        /// with INIT at 0. DIALOG sits at 8 and has no constant here, so setActiveListText treats
        /// it like no listed state.
        /// </summary>
        public const int CONTROL_STATE_INDEX = 1;
        public const int CHARACTER_STATE_INDEX = 2;
        public const int CASSETTE_STATE_INDEX = 3;
        public const int TOPKNOT_CATEGORY_STATE_INDEX = 4;
        public const int TOPKNOT_STATE_INDEX = 5;
        public const int SUBMIT_STATE_INDEX = 6;
        public const int WAIT_STATE_INDEX = 7;
    }

    /// <summary>Play中に参加待ちしてるテキスト</summary>
    [SerializeField]
    private GameObject _waitingText;

    /// <summary>チェンジコントロールのリスナー</summary>
    private GPOfflineCharacterSelectInfo.IchangeControlCharacter _changeControlListener = null;

    /// <summary>
    /// リスナーを登録する
    /// </summary>
    /// <param name="listener">リスナー</param>
    public void registerChangeControlCharacterListener(GPOfflineCharacterSelectInfo.IchangeControlCharacter listener)
    {
        // Only one listener is held, so a second registration replaces the first one.
        _changeControlListener = listener;
    }

    /// <summary>
    /// リスナーを登録解除
    /// </summary>
    public void unregisterChangeControlCharacterListenr()
    {
        _changeControlListener = null;
    }

    /// <summary>
    /// 開く時の処理
    /// </summary>
    /// <param name="controlType">コントロールタイプ</param>
    public override void open(BattleDef.CONTROL_TYPE controlType)
    {
        // A PLAYER slot starts in character selection with its arrows shown. Any other type starts
        // in WAIT, and entryWait takes care of the waiting display.
        if (controlType == BattleDef.CONTROL_TYPE.PLAYER)
        {
            setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);

            if (controlList != null)
            {
                controlList.init(BattleDef.CONTROL_TYPE.COM);
            }

            if (_waitingText != null)
            {
                _waitingText.SetActive(false);
            }

            if (arrowAnimator != null)
            {
                arrowAnimator.setActiveObjects(true);
            }

            // The state is chosen before base.open runs, so base.open already sees the slot in its
            // starting state.
            fsm.setState(STATE.CHARACTER_SELECT);
        }
        else
        {
            setCharacterControlType(controlType);

            if (controlList != null)
            {
                controlList.init(controlType);
            }

            // 待たせておく
            fsm.setState(STATE.WAIT);
        }

        base.open(controlType);
    }

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        // The order of this array fixes the state indices that STATE_INDEX and setActiveListText
        // rely on. Moving or inserting a state means changing those constants as well. INIT has no
        // callbacks.
        fsm.init(new IFsmState[]
        {
            new FsmState(STATE.INIT),
            new FsmState(STATE.CONTROL_SELECT, this.entryControl, this.execControl, this.exitControl),
            new FsmState(STATE.CHARACTER_SELECT, this.entryCharacter, this.execCharacter, this.exitCharacter),
            new FsmState(STATE.CASSETTE_SELECT, this.entryCassette, this.execCassette, this.exitCassette),
            new FsmState(STATE.TOPKNOT_CATEGORY_SELECT, this.entryTopKnotCategory, this.execTopKnotCategory, this.exitTopKnotCategory),
            new FsmState(STATE.TOPKNOT_SELECT, this.entryTopKnot, this.execTopKnot, this.exitTopKnot),
            new FsmState(STATE.SUBMIT, this.entrySubmit, this.execSubmit, this.exitSubmit),
            new FsmState(STATE.WAIT, this.entryWait, this.execWait, this.exitWait),
            new FsmState(STATE.DIALOG, this.entryDialog, this.execDialog, this.exitDialog),
        });
    }

    /// <summary>
    /// コントロール選択ステート実行処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    /// <returns>ACTION</returns>
    protected override FsmSystem.ACTION execControl(FsmSystem fsm)
    {
        // プレイヤーが入った
        if (checkPlayerJoin())
        {
            // PLAY時に参加する場合は、キャラクターは代理で操作しているプレイヤーのものを使う
            setPlayerCharacter();

            // checkPlayerJoin has already cleared the request, hidden the control list and set
            // PLAYER. The listener's getControl then runs setNextControlInfo on the panel, which
            // moves player 1's control on to the next unfixed slot.
            fsm.setState(STATE.CHARACTER_SELECT);

            if (_changeControlListener != null)
            {
                _changeControlListener.getControl(displayIndex);
            }

            if (arrowAnimator != null)
            {
                arrowAnimator.setActiveObjects(true);
            }

            if (characterSelectPanel != null)
            {
                characterSelectPanel.setCharacterJoinState(displayIndex, true);
            }
            setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);

            resetInput();

            if (_waitingText != null)
            {
                _waitingText.SetActive(false);
            }

            return FsmSystem.ACTION.END;
        }

        // When no join is pending this frame, control input is handled by the base class.
        return base.execControl(fsm);
    }

    /// <summary>
    /// 確定ステートの開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    protected override void entrySubmit(FsmSystem fsm)
    {
        // The listener is told before the base entry runs. The panel only acts on this when the
        // host's slot is the one being fixed.
        if (_changeControlListener != null)
        {
            _changeControlListener.onFix(displayIndex);
        }

        base.entrySubmit(fsm);
    }

    /// <summary>
    /// 確定ステートの実行処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    /// <returns>ACTION</returns>
    protected override FsmSystem.ACTION execSubmit(FsmSystem fsm)
    {
        // Because of short-circuit evaluation, a PLAYER slot never calls checkPlayerJoin here, so
        // its join flag stays as it is. A fixed COM slot, on the other hand, can be taken over by
        // a joining player, which reopens character selection.
        if (characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER && checkPlayerJoin())
        {
            // Unlike execControl, this path keeps the characters already chosen and does not tell
            // the listener.
            fsm.setState(STATE.CHARACTER_SELECT);

            if (characterSelectPanel != null)
            {
                characterSelectPanel.setCharacterJoinState(displayIndex, true);
            }

            if (arrowAnimator != null)
            {
                arrowAnimator.setActiveObjects(true);
            }

            setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);

            resetInput();

            if (_waitingText != null)
            {
                _waitingText.SetActive(false);
            }

            return FsmSystem.ACTION.END;
        }

        return base.execSubmit(fsm);
    }

    /// <summary>
    /// 待機ステートの開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entryWait(FsmSystem fsm)
    {
        // setActiveListText runs while the state index is WAIT. The control list becomes visible
        // and the character, cassette and topknot lists are hidden.
        setActiveListText();

        if (arrowAnimator != null)
        {
            arrowAnimator.setActiveObjects(false);
        }

        setActiveTopknotIndicators(false);

        if (characterSelectPanel != null)
        {
            characterSelectPanel.setCharacterJoinState(displayIndex, false);
        }

        if (_waitingText != null)
        {
            _waitingText.SetActive(true);
        }

        if (scrollBar != null)
        {
            scrollBar.gameObject.SetActive(false);
        }

        // The status is reset after the display changes. This is the last step of entering WAIT.
        resetStatus();
    }

    /// <summary>
    /// 待機ステートの実行処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    /// <returns>ACTION</returns>
    private FsmSystem.ACTION execWait(FsmSystem fsm)
    {
        // The slot stays in WAIT, returning END every frame, until a join request comes in.
        if (!checkPlayerJoin())
        {
            return FsmSystem.ACTION.END;
        }

        // The joining player starts from the preset character, topknot and cassette of its pad, so
        // it does not have to choose from scratch.
        setPlayerCharacter();

        if (characterSelectPanel != null )
        {
            characterSelectPanel.setCharacterJoinState(displayIndex, true);
        }

        // exitWait then turns the arrows back on, resets input and hides the waiting text.
        fsm.setState(STATE.CHARACTER_SELECT);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// 待機ステートの終了処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void exitWait(FsmSystem fsm)
    {
        if (arrowAnimator != null)
        {
            arrowAnimator.setActiveObjects(true);
        }

        resetInput();

        if (_waitingText != null)
        {
            _waitingText.SetActive(false);
        }
    }

    /// <summary>
    /// コントロールを選択から戻る
    /// </summary>
    protected override void backFromControl()
    {
        // Without a listener, backing out of the control state does nothing. unFixCharacter
        // returns true when it has reopened a fixed character for player 1, and only then does
        // this slot go back to WAIT.
        if (_changeControlListener != null)
        {
            // FixしたCOMがいるか
            if (_changeControlListener.unFixCharacter())
            {
                fsm.setState(STATE.WAIT);
            }
        }
    }

    /// <summary>
    /// キャラクターを選択から戻る
    /// </summary>
    protected override void backFromCharacter()
    {
        // The listener runs first. For a non-host player it clears this slot's entry in
        // controlIndices and removes the player from the join list.
        if (_changeControlListener != null)
        {
            _changeControlListener.onCancelCharacterSelect(displayIndex);
        }

        // Both branches leave the slot as COM in WAIT. Only a slot that was PLAYER hands control
        // back to player 1, and only a non-PLAYER slot also resets the control list's selection to
        // COM.
        if (characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER)
        {
            if (controlList != null)
            {
                controlList.setSelectType(BattleDef.CONTROL_TYPE.COM);
            }

            setCharacterControlType(BattleDef.CONTROL_TYPE.COM);

            fsm.setState(STATE.WAIT);
        }
        else
        {
            setCharacterControlType(BattleDef.CONTROL_TYPE.COM);

            fsm.setState(STATE.WAIT);

            if (_changeControlListener != null)
            {
                _changeControlListener.vacateControlToPlayer1(displayIndex);
            }
        }

        UIUtility.playUISE("SE_sys_cmn_01");

        resetInput();
    }

    /// <summary>
    /// プレイヤー参加リクエストしたかを返す
    /// </summary>
    /// <returns>true=参加リクエストあり</returns>
    private bool checkPlayerJoin()
    {
        // The request is used up here. A single request makes exactly one call return true,
        // because the flag is cleared before returning.
        if (!_isRequestJoin)
        {
            return false;
        }

        if (controlList != null)
        {
            controlList.setVisible(false);
            controlList.setAllIconsVisible(false);
        }

        setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);

        UIUtility.playUISE("SE_sys_cmn_00");

        _isRequestJoin = false;

        return true;
    }

    /// <summary>
    /// プレイヤーキャラクターをセットする
    /// </summary>
    private void setPlayerCharacter()
    {
        // Without the panel there are no presets, so the current selection is kept.
        if (characterSelectPanel == null)
        {
            return; 
        }

        // The presets are looked up by padIndex rather than displayIndex. The character comes from
        // the controller, not from the position on screen.
        int characterIndex = characterSelectPanel.getPresetCharacterIndex(padIndex);
        CharacterDataManager.TopKnotID topKnotId = characterSelectPanel.getPresetTopknotId(padIndex);
        int cassetteID = characterSelectPanel.getPresetCassetteId(padIndex);

        setCharacter(characterIndex);
        setTopknot(topKnotId);
        setCassette(cassetteID);
    }
    
    /// <summary>
    /// アクティブなListTextの設定を行う
    /// </summary>
    protected override void setActiveListText()
    {
        // In WAIT (index 7), for example, the control list is shown, the character, cassette and
        // topknot lists are hidden, and every SUBMIT bool is false.
        int stateIndex = fsm.curStateIndex;

        if (controlList != null)
        {
            bool isVisible = (stateIndex == STATE_INDEX.CONTROL_STATE_INDEX
                || stateIndex == STATE_INDEX.WAIT_STATE_INDEX);
            controlList.setVisible(isVisible);
            // Icon visibility follows the control type, not the state. The icons show for COM or
            // NONE slots even while the control list itself is hidden.
            controlList.setAllIconsVisible(characterParam.controlType == BattleDef.CONTROL_TYPE.COM || characterParam.controlType == BattleDef.CONTROL_TYPE.NONE);
        }

        if (characterList != null)
        {
            characterList.setVisible(stateIndex == STATE_INDEX.CHARACTER_STATE_INDEX);
        }

        if (cassetteList != null)
        {
            cassetteList.setVisible(stateIndex == STATE_INDEX.CASSETTE_STATE_INDEX);
        }

        if (topKnotList != null)
        {
            topKnotList.setVisible(stateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX 
                || stateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX);
        }

        if (controlTypeAnimator != null)
        {
            controlTypeAnimator.SetBool(ANIM.SUBMIT, stateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);
        }

        if (characterTypeAnimator != null)
        {
            // The character frame stays expanded during cassette selection as well, because the
            // cassette belongs to the character part of the slot.
            bool isExpand = (stateIndex == STATE_INDEX.CHARACTER_STATE_INDEX 
                || stateIndex == STATE_INDEX.CASSETTE_STATE_INDEX);
            characterTypeAnimator.SetBool(ANIM.ACTIVE, isExpand);
            characterTypeAnimator.SetBool(ANIM.SUBMIT, stateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);
        }

        if (topknotTypeAnimator != null)
        {
            topknotTypeAnimator.SetBool(ANIM.ACTIVE, stateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX 
                || stateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX);
            topknotTypeAnimator.SetBool(ANIM.SUBMIT, stateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);
        }
    }
}
