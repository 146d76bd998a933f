/*
 * Drives the end-of-match gem bonus sequence through a state machine stepped from Update. The
 * sequence begins when startBonusCount moves the machine to INIT_BONUS. setGemBonus fills
 * _gemBonusBuf from the scene parameters. Each bonus is then shown in turn, alternating
 * PRE_GEM_BONUS and GEM_BONUS, and GEM_CHANGE counts the owned-gem text up toward the saved total.
 * WAIT_FOR_DISP_RETURN shows the final figures and waits for input, and RETURN_SELECT opens the
 * rematch/setup/top buttons, whose actions subclasses implement along with the signed number
 * format.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public abstract partial class AbstractResultUIBase : AbstractUIBase
{
    // [SerializeField] および必要な変数宣言
    [SerializeField] private Animator _buttonAnim;
    [SerializeField] private GameObject _buttonPanel;
    [SerializeField] private GameObject _firstSelectedButton;
    [SerializeField] protected GameObject _maskRoot;
    [SerializeField] protected BonusTextComponent[] _gemBonusTexts;
    [SerializeField] protected Animator _gemCountRoot;
    [SerializeField] protected uGUITextCustom _possessionGemText;
    [SerializeField] protected Animator _totalGotGemAnimator;
    [SerializeField] protected uGUITextCustom _totalGotGemText;


    //FSM----------------------
    protected State STATE;
    /// <summary>
    /// Holds the ids that _fsm.add returns; initState fills them, so no state may be set before
    /// Awake has run.
    /// </summary>
    protected struct State
    {
        public int WAIT;
        public int INIT_BONUS;
        public int DISP_GEM_COUNT_VIEW;
        public int PRE_GEM_BONUS;
        public int GEM_BONUS;
        public int GEM_CHANGE;
        public int WAIT_FOR_DISP_RETURN;
        public int RETURN_SELECT;
    }
    //-------------------------

    protected FsmSystem _fsm = new FsmSystem();

    /// <summary>
    /// One bonus line: the localized label and the gem amount added for it.
    /// </summary>
    protected struct BonusPenalty
    {
        public string bonusText;
        public int bonusPoint;
    }
    /// <summary>
    /// Bonus lines in display order; the number of filled entries is kept in _gemBonusNumber, not
    /// taken from the array length.
    /// </summary>
    protected BonusPenalty[] _gemBonusBuf = new BonusPenalty[11];
    protected const int BONUS_PENALTY_BUF_MAX = 11;

    /// <summary>
    /// Count of entries setGemBonus wrote; PRE_GEM_BONUS compares the display cursor against it.
    /// </summary>
    protected int _gemBonusNumber = 0;
    /// <summary>
    /// Serves twice: a write cursor while setGemBonus fills the buffer, then the index of the bonus
    /// being displayed.
    /// </summary>
    protected int _currentGemBonusIndex = 0;
    /// <summary>
    /// Running sum of the bonuses shown so far, displayed in the total text.
    /// </summary>
    protected int _totalBonusGem = 0;

    [Serializable]
    protected struct BonusTextComponent
    {
        public Animator animator;
        public LocaleString bonusText;
        public uGUITextCustom pointText;

        public BonusTextComponent(Animator animator, LocaleString bonusText, uGUITextCustom pointText)
        {
            this.animator = animator;
            this.bonusText = bonusText;
            this.pointText = pointText;
        }

    }

    /// <summary>
    /// Which of the _gemBonusTexts slots shows the current bonus; it cycles independently of the
    /// bonus index.
    /// </summary>
    protected int _currentDispBonusTextIdx = 0;

    /// <summary>
    /// GEM_CHANGE spreads the gem difference over this many steps; for example, 100 before and 160
    /// saved gives +2 per frame.
    /// </summary>
    protected const float ADD_POINT_RATIO = 30.0f;
    protected float _currentGem = 0.0f;
    protected float _addScoreAmount = 0.0f;
    protected float _timeCount = 0.0f;

    /// <summary>
    /// Handle of the sound started in entryGemChange, kept so exitGemChange can stop that same
    /// sound.
    /// </summary>
    protected int _seId = SoundManager.INVALID_ID;

    protected IntToStringConverter _possessionGemI2CSCnv = new IntToStringConverter();

    /// <summary>
    /// Animator parameter hashes are computed once, so triggers are not looked up by string on each
    /// call.
    /// </summary>
    public struct HASH_ANIMATOR
    {
        public static readonly int ACTIVE = Animator.StringToHash("Active");
        public static readonly int TEXT_EMPHASIS_TRIGGER = Animator.StringToHash("Emphasis");
    };

    public void changeWaitState()
    {
        _fsm.setState(STATE.WAIT);
    }

    /// <summary>
    /// Returns at once without a panel, so selection and animation are skipped too.
    /// </summary>
    public void openButtonSelection()
    {
        if (_buttonPanel == null)
        {
            return;
        }

        _buttonPanel.SetActive(true);

        EventSystem system = EventSystem.current;
        if (system != null && _firstSelectedButton != null)
        {
            system.SetSelectedGameObject(_firstSelectedButton);
        }

        if (_buttonAnim != null)
        {
            UIUtility.startAnimation(_buttonAnim);
        }
    }

    /// <summary>
    /// Public start of the sequence; after INIT_BONUS the states advance by themselves from Update.
    /// </summary>
    public void startBonusCount()
    {
        EventSystem.current.SetSelectedGameObject(null);
        _fsm.setState(STATE.INIT_BONUS);
    }

    public abstract void rematch();

    public abstract void backToSetup();

    public abstract void backToTop();

    private void Awake()
    {
        // FSM
        initState();
    }

    /// <summary>
    /// The capacity passed to init is the number of public fields in State, so a new state needs
    /// both a field and an add call here.
    /// </summary>
    protected virtual void initState()
    {
        _fsm.init((int)STATE.GetType().GetFields().Length);

        // Assigning through the STATE field changes the stored struct in place, since STATE is a
        // field and not a property.
        STATE.WAIT = _fsm.add(
                        new FsmState(
                            "wait",
                            null,
                            null,
                            null
                        ));

        STATE.INIT_BONUS = _fsm.add(
                        new FsmState(
                            "initBonus",
                            new FsmState.Entry(entryInitBonus),
                            null,
                            null
                        ));

        STATE.DISP_GEM_COUNT_VIEW = _fsm.add(
                        new FsmState(
                            "dispGemCountView",
                            new FsmState.Entry(entryGemCountView),
                            null,
                            null
                        ));

        STATE.PRE_GEM_BONUS = _fsm.add(
                        new FsmState(
                            "preGemBonus",
                            new FsmState.Entry(entryPreGemBonus),
                            null,
                            null
                        ));

        STATE.GEM_BONUS = _fsm.add(
                        new FsmState(
                            "gemBonus",
                            new FsmState.Entry(entryGemBonus),
                            new FsmState.Execute(execGemBonus),
                            new FsmState.Exit(exitGemBonus)
                        ));

        STATE.GEM_CHANGE = _fsm.add(
                        new FsmState(
                            "gemChange",
                            new FsmState.Entry(entryGemChange),
                            new FsmState.Execute(execGemChange),
                            new FsmState.Exit(exitGemChange)
                        ));

        STATE.WAIT_FOR_DISP_RETURN = _fsm.add(
                        new FsmState(
                            "waitForDispReturn",
                            new FsmState.Entry(entryWaitForDispReturn),
                            new FsmState.Execute(execWaitForDispReturn),
                            new FsmState.Exit(exitWaitForDispReturn)
                        ));

        STATE.RETURN_SELECT = _fsm.add(
                        new FsmState(
                            "retrunSelect",
                            new FsmState.Entry(entryReturnSelect),
                            null,
                            null
                        ));

    }

    protected GameObject firstSelectedButton
    {
        get {
            return _firstSelectedButton;
        }
    }

    private void Update()
    {
        _fsm.execute();
    }

    /// <summary>
    /// With no bonus entries the count view is never shown and the buttons open directly.
    /// </summary>
    protected virtual void entryInitBonus(FsmSystem fsm)
    {
        if( _maskRoot != null ) _maskRoot.SetActive( true );

        _totalBonusGem = 0;

        _currentGemBonusIndex = 0;
        setGemBonus();

        // setGemBonus leaves the cursor at the number of entries written, so that value becomes
        // the count before the cursor is reset for display.
        _gemBonusNumber = _currentGemBonusIndex;
        _currentGemBonusIndex = 0;

        if (_gemBonusNumber != 0)
        {
            _fsm.setState(STATE.DISP_GEM_COUNT_VIEW);
        }
        else
        {
            _fsm.setState(STATE.RETURN_SELECT);
        }
    }

    protected void entryGemCountView(FsmSystem fsm)
    {
        UIUtility.setActive(_totalGotGemAnimator, true);
        UIUtility.setActive(_gemCountRoot, true);

        if (_totalGotGemText != null)
        {
            _totalGotGemText.text = null;
            _totalGotGemText.text = getAddSignNumeric(_totalBonusGem);
        }

        if( _possessionGemText != null ) {
            _possessionGemText.text = null;
            _possessionGemText.text = _possessionGemI2CSCnv.convert((int)SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.beforeGems);

			// A leading "0" is dropped when the count is positive, keeping the seven characters
			// after it.
			if(_possessionGemText.text.Substring(0, 1) == "0" && SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.beforeGems > 0) {
				_possessionGemText.text = _possessionGemText.text.Substring(1, 7);
			}
        }

        _currentGemBonusIndex = 0;
        _currentDispBonusTextIdx = 0;

        fsm.setState(STATE.PRE_GEM_BONUS);
    }
    
    /// <summary>
    /// Loop head: it chooses the next bonus while any remain; otherwise it moves on to the gem
    /// count-up.
    /// </summary>
    protected void entryPreGemBonus(FsmSystem fsm)
    {
        if (_gemBonusNumber > _currentGemBonusIndex)
        {
            fsm.setState(STATE.GEM_BONUS);
        }
        else
        {
            fsm.setState(STATE.GEM_CHANGE);
        }
    }

    /// <summary>
    /// An index outside the buffer ends the bonus display and goes straight to the final figures.
    /// </summary>
    protected void entryGemBonus(FsmSystem fsm)
    {
        if(!_gemBonusBuf.isValidIndex(_currentGemBonusIndex)) {
			fsm.setState(STATE.WAIT_FOR_DISP_RETURN);
            return;
        }

        bonusTextEmphasis(_totalGotGemAnimator);

        int getAmount = _gemBonusBuf[_currentGemBonusIndex].bonusPoint;

        if(_gemBonusTexts != null && _gemBonusTexts.isValidIndex(_currentDispBonusTextIdx)) {
            BonusTextComponent bonusTextComponent = _gemBonusTexts[_currentDispBonusTextIdx];
            if( bonusTextComponent.animator != null ) {
                UIUtility.setActive( bonusTextComponent.animator, true );
            }
            if( bonusTextComponent.bonusText != null ) {
                bonusTextComponent.bonusText.setStringDirectly(_gemBonusBuf[_currentGemBonusIndex].bonusText);
            }

            if (bonusTextComponent.pointText != null)
            {
                bonusTextComponent.pointText.text = null;
                bonusTextComponent.pointText.text = getAddSignNumeric(getAmount);
            }
        }

        _totalBonusGem += getAmount;
        if (_totalGotGemText != null)
        {
            _totalGotGemText.text = null;
            _totalGotGemText.text = getAddSignNumeric(_totalBonusGem);
        }

        // Starts the per-bonus display timer counted down in execGemBonus.
        _timeCount = SingletonBase<DefineManager>.getInstance().inetBattleDef.resultBonusDispInterval;
    }

    /// <summary>
    /// When the timer expires, the cursor advances and PRE_GEM_BONUS picks the next bonus. Any
    /// input skips the rest and shows the final totals.
    /// </summary>
    protected FsmSystem.ACTION execGemBonus(FsmSystem fsm)
    {
        _timeCount -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (_timeCount <= 0.0f)
        {
            _currentGemBonusIndex++;
            fsm.setState(STATE.PRE_GEM_BONUS);

            return FsmSystem.ACTION.END;
        }

        if (UIUtility.isInputAny(0))
        {
            playSubmitSE();
            fsm.setState(STATE.WAIT_FOR_DISP_RETURN);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Hides the slot just used and moves to the next one, wrapping around; with three slots the
    /// order is 0, 1, 2, 0.
    /// </summary>
    protected void exitGemBonus(FsmSystem fsm)
    {
        if( _gemBonusTexts != null && _gemBonusTexts.isValidIndex( _currentDispBonusTextIdx ) ) {
            BonusTextComponent bonusTextComponent = _gemBonusTexts[_currentDispBonusTextIdx];
            UIUtility.setActive(bonusTextComponent.animator, false);
            _currentDispBonusTextIdx = ( _currentDispBonusTextIdx + 1 ) % _gemBonusTexts.Length;
        }
    }

    /// <summary>
    /// The step is the difference between the saved and the previous gem count divided by
    /// ADD_POINT_RATIO. If the two are equal the step is zero and only input leaves the state.
    /// </summary>
    protected void entryGemChange(FsmSystem fsm)
    {
        _currentGem = (float)SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.beforeGems;
        _addScoreAmount = ((float)SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getGems() - _currentGem) / ADD_POINT_RATIO;

        _seId = SingletonBaseWithGameObject<SoundManager>.getInstance().play("SE_sys_cmn_24", -1.0f);
    }

    /// <summary>
    /// Adds one step per frame and clamps the shown value to the saved count. Continuing the
    /// 100-to-160 example, frame 30 reaches 160 exactly, and frame 31 reaches 162, is clamped, and
    /// ends the state.
    /// </summary>
    protected FsmSystem.ACTION execGemChange(FsmSystem fsm)
    {
        _currentGem += _addScoreAmount;

        int getGems = (int)Mathf.FloorToInt(_currentGem);
        int haveGems = (int)SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getGems();
        bool end = false;

        if (getGems > haveGems)
        {
            getGems = haveGems;
            end = true;
        }

        if( _possessionGemText != null ) {
            _possessionGemText.text = null;
            _possessionGemText.text = _possessionGemI2CSCnv.convert( getGems );

			if(_possessionGemText.text.Substring(0, 1) == "0" && getGems > 0) {
				_possessionGemText.text = _possessionGemText.text.Substring(1, 7);
			}
        }

        if (UIUtility.isInputAny(0))
        {
            playSubmitSE();
            fsm.setState(STATE.WAIT_FOR_DISP_RETURN);
            return FsmSystem.ACTION.END;
        }

        if (end)
        {
            fsm.setState(STATE.WAIT_FOR_DISP_RETURN);
        }

        return FsmSystem.ACTION.END;
    }

    protected void exitGemChange(FsmSystem fsm)
    {
        SingletonBaseWithGameObject<SoundManager>.getInstance().stop(_seId, 0.0f);
        _seId = SoundManager.INVALID_ID;
    }

    /// <summary>
    /// The total is recomputed from every buffered bonus, so skipping mid-sequence still shows the
    /// full sum and the saved gem count.
    /// </summary>
    protected void entryWaitForDispReturn(FsmSystem fsm)
    {
        int gemBonusAmount = 0;
        for (int i = 0; i < _gemBonusNumber; i++)
        {
            gemBonusAmount += _gemBonusBuf[i].bonusPoint;
        }

        if (_totalGotGemText != null)
        {
            _totalGotGemText.text = null;
            _totalGotGemText.text = getAddSignNumeric(gemBonusAmount);
        }

        if (_possessionGemText != null)
        {
            _possessionGemText.text = null;
            _possessionGemText.text = _possessionGemI2CSCnv.convert((int)SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getGems());

			if(_possessionGemText.text.Substring(0, 1) == "0" && SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getGems() > 0) {
				_possessionGemText.text = _possessionGemText.text.Substring(1, 7);
			}
			
        }
    }

    /// <summary>
    /// Hides the count view and clears the selection before the buttons open in RETURN_SELECT.
    /// </summary>
    protected FsmSystem.ACTION execWaitForDispReturn(FsmSystem fsm)
    {
        if (UIUtility.isInputAny(0))
        {
            playSubmitSE();

            UIUtility.setActive(_gemCountRoot, false);

            EventSystem.current.SetSelectedGameObject(null);
            fsm.setState(STATE.RETURN_SELECT);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Hides every bonus slot, not only the current one, because a skip can leave several slots
    /// shown.
    /// </summary>
    protected void exitWaitForDispReturn(FsmSystem fsm)
    {
        for (int i = 0; i < _gemBonusTexts.Length; i++)
        {
            BonusTextComponent bonusTextComponent = _gemBonusTexts[i];
            if (bonusTextComponent.animator != null)
            {
                UIUtility.setActive(bonusTextComponent.animator, false);
            }
        }

        UIUtility.setActive(_gemCountRoot, false);
        UIUtility.setActive(_totalGotGemAnimator, false);
    }

    protected void entryReturnSelect(FsmSystem fsm)
    {
        openButtonSelection();

        EventSystem.current.SetSelectedGameObject(firstSelectedButton);
    }

    /// <summary>
    /// Writes the entries at _currentGemBonusIndex and advances it for each non-zero bonus. The
    /// victory line is added only when league data is passed, so the base call with null omits it.
    /// </summary>
    protected virtual void setGemBonus(LeagueDataTable.LeagueData leagueData = null)
    {
        MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.gemsBonus;

        LocaleUtility.ResultLeagueNameReplaceProc localeStrReplaceProc = null;
        if (leagueData != null)
        {
            localeStrReplaceProc = new LocaleUtility.ResultLeagueNameReplaceProc(leagueData.leagueNameKey);
        }

        if (gemsBonus.participateInMultiBattleBonus != 0u)
        {
            // Only the first loaded scene whose name is a key of BONUS_BATTLE adds a line, and its
            // text key comes from that table.
            int count = SceneManager.sceneCount;
            for (int i = 0; i < count; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                string sceneName = scene.name;
                if (BONUS_PENALTY_TEXT.BONUS_BATTLE.Contains(sceneName))
                {
                    _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText((int)BONUS_PENALTY_TEXT.BONUS_BATTLE[sceneName]);
                    _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.participateInMultiBattleBonus;
                    _currentGemBonusIndex++;
                    break;// exitすると型をわけなければならなくなるため、ブレーク
                }
            }
        }

        if (gemsBonus.victoryBonus != 0u &&
            localeStrReplaceProc != null)
        {
            _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText((int)BONUS_PENALTY_TEXT.BONUS_WIN_LEAGUE, localeStrReplaceProc);
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.victoryBonus;
            _currentGemBonusIndex++;
        }


        if (gemsBonus.dailyVictoryBonus != 0u)
        {
            _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText((int)BONUS_PENALTY_TEXT.BONUS_DAYLY_WIN);
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.dailyVictoryBonus;
            _currentGemBonusIndex++;
        }

        if (gemsBonus.winningStreakBonus != 0u)
        {
            _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText((int)BONUS_PENALTY_TEXT.BONUS_WINNER_STREAK);
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.winningStreakBonus;
            _currentGemBonusIndex++;
        }



        if (gemsBonus.boobyBonus != 0u)
        {
            _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText((int)BONUS_PENALTY_TEXT.BONUS_LAST_PLACE);
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.boobyBonus;
            _currentGemBonusIndex++;
        }

    }

    /// <summary>
    /// Looks up the locale text for the key and, when a replace proc is given, passes the text
    /// through it with the same table.
    /// </summary>
    protected string getBonusText(int key, LocaleUtility.ILocaleStringReplaceProc localeStrReplaceProc = null)
    {
        LocaleManager locale = SingletonBase<LocaleManager>.getInstance();
        string destString = string.Empty;
        destString = locale.tbl.getLocaleDataVal(key);
        if (localeStrReplaceProc != null)
        {
            destString = localeStrReplaceProc.replace(destString, locale.tbl);
        }
        return destString;

    }

    protected abstract string getAddSignNumeric(int num);

    /// <summary>
    /// Sets the emphasis trigger and plays a UI sound; with a null animator neither happens.
    /// </summary>
    protected void bonusTextEmphasis(Animator bonusTextAnimator) {
        if (bonusTextAnimator == null)
        {
            return;
        }

        bonusTextAnimator.SetTrigger(HASH_ANIMATOR.TEXT_EMPHASIS_TRIGGER);
        UIUtility.playUISE("SE_sys_cmn_13");
    }

    /// <summary>
    /// Locale table keys for the bonus and penalty labels.
    /// </summary>
    public struct BONUS_PENALTY_TEXT
    {
        public const int BONUS_DAYLY_WIN = 271;
        public const int BONUS_WINNER_STREAK = 272;
        public const int BONUS_DEFEAT_STRONGER = 273;
        public const int BONUS_WIN_LEAGUE = 277;
        public const int BONUS_WIN_SECOND = 278;
        public const int BONUS_WIN_THIRD = 279;
        public const int BONUS_LAST_PLACE = 274;
        public const int BONUS_LOSE_BY_UPSET = 276;
        public const int BONUS_NO_WIN = 275;
        public const int BONUS_FOR_FREE = 281;

        /// <summary>
        /// Maps scene names to their participation-bonus text keys.
        /// </summary>
        public static readonly Hashtable BONUS_BATTLE = new Hashtable {
            { "Result", 457 },
            { "LocalNetResult", 458 },
            { "InetFreeResult", 459 },
            { "InetLeagueResult", 460 }
            ,{"GPOfflineMultiBattle", 485 }
            ,{"GPLocalNetMultiBattle", 487 }
            ,{"GPInetFreeMultiBattle", 486 }
            ,{"GPInetLeagueMultiBattle", 488 }
        };

        /// <summary>
        /// Index 0 holds -1, so indices 1 to 4 line up with the four listed texts.
        /// </summary>
        public static readonly int[] BONUS_RANKING = new int[] {
                -1,
                BONUS_WIN_LEAGUE,
                BONUS_WIN_SECOND,
                BONUS_WIN_THIRD,
                BONUS_LAST_PLACE
        };
    }
}
