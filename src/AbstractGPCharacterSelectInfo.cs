/*
 * Runs one player's slot on a character select screen as a string-keyed FsmSystem whose states
 * step through control type, character, cassette, topknot category, topknot, submit, plus wait,
 * init and a duplicate-warning dialog. Input calls (updateContents, requestSkip, onSubmit,
 * onCancel) only set fields. update() runs one FSM step, whose exec handler reads those fields,
 * moves a list or changes state, then clears them with resetInput. Choices collect in
 * _characterParam, which entrySubmit writes into GameSceneManager's characterParams at
 * _displayIndex. The shared panel reports used characters and statuses and decides through
 * canSubmit whether a choice may be committed. init must be called before update.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// プレイヤーごとのキャラクター選択情報.
/// </summary>
public abstract class AbstractGPCharacterSelectInfo : MonoBehaviour
{
	//================================================================

    #region define

    private const int NONE_SKILL_NAME_LOCALE = 1203;
    /// <summary>
    /// Looked up in Start together with NONE_SKILL_NAME_LOCALE and joined with
    /// SKILL_STRING_CONNECTOR into _noneSkillExplanation, the description text shown when no skill
    /// applies.
    /// </summary>
    private const int NONE_SKILL_EXPLANATION_LOCALE = 1217;
    /// <summary>
    /// Sound key played by nextFromCassette when a cassette choice is confirmed.
    /// </summary>
    private const string SE_CASSETTE_DECIDE = "SE_sys_caset_decide";

    /// <summary>
    /// Compared with _padIndex in entryCharacter: status info is loaded on entering character
    /// select only when the pad index is not -1.
    /// </summary>
    public const int INVALID_PLAYER = -1;
    /// <summary>
    /// Starting value of both _displayIndex and _padIndex; nextFromControl also passes it to the
    /// panel as the pad index of a COM slot.
    /// </summary>
    public const int INVALID_DISPLAY_INDEX = -1;
    /// <summary>
    /// The cassette list is set to this index on init and on every character change. A cassette
    /// whose id equals it counts as no cassette, so the character's own status is used instead.
    /// </summary>
    public const int DEFAULT_CASSETTE_INDEX = 0;

    /// <summary>
    /// Keys passed to FsmSystem.setState and isState; isJoin treats WAIT and INIT as the only
    /// not-joined states.
    /// </summary>
    protected struct ABSTRACT_STATE
    {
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

    /// <summary>
    /// Animator parameter hashes, computed once with Animator.StringToHash so no string hashing is
    /// needed per use.
    /// </summary>
    protected struct ANIM
    {
        public static readonly int SUBMIT = Animator.StringToHash("IsSubmit");
        public static readonly int ACTIVE = Animator.StringToHash("IsActive");
    }

    /// <summary>
    /// Step size of one left or right press. A nonzero _skipCount replaces it in execCharacter and
    /// execCassette.
    /// </summary>
    private const int NORMAL_INPUT_MOVE_COUNT = 1;

    /// <summary>
    /// Separator placed between a skill name and its description in every skill text this class
    /// builds.
    /// </summary>
    private const string SKILL_STRING_CONNECTOR = ":";

    #endregion

    //================================================================

    #region serialize variable 

    //--------

    [SerializeField] private Animator _controlTypeAnimator;
    [SerializeField] private Animator _characterTypeAnimator;
    [SerializeField] private Animator _topknotTypeAnimator;
    [SerializeField] private Animator _topknotNameAnimator;
    /// <summary>
    /// Left/right list arrows. They are shown in character, cassette and topknot category select,
    /// and activeArrowAnimator picks the animated side.
    /// </summary>
    [SerializeField] private ArrowAnimators _arrowAnimator;
    /// <summary>
    /// Grade arrows, shown only while the topknot state is active, through
    /// setActiveTopknotIndicators.
    /// </summary>
    [SerializeField] private ArrowAnimators _gradeArrowAnimator;
    /// <summary>
    /// Shown only in character and cassette select, the two states where requestSkip moves the
    /// list.
    /// </summary>
    [SerializeField] private GameObject _skiplArrows;

    //--------

    [SerializeField] private ControlTypeController _controlList;
    /// <summary>
    /// Each list may be left unassigned in the inspector. init hands them this slot's display index
    /// and the default cassette index.
    /// </summary>
    [SerializeField] private CharacterlistController _characterList;
    [SerializeField] private CassetteSelectController _cassetteList;
    [SerializeField] private TopKnotlistController _topKnotList;

    //--------

    [SerializeField] private GameObject _gradeBG;
    /// <summary>
    /// Icon for topknot grade N sits at index N - 1 (see getTopknotGradeId and changeDispTopknot).
    /// </summary>
    [SerializeField] private CharacterSelectGradeIcon[] _gradeIcons;

    //--------

    [SerializeField] private Image _cassetteIcon;
    /// <summary>
    /// Holds either skill name + ":" + description from the status table, _noneSkillExplanation, or
    /// empty text.
    /// </summary>
    [SerializeField] private Text _cassetteDescription;


    //--------

    [SerializeField] private CharacterStatus _characterStatus = new CharacterStatus();

    //--------

    [SerializeField] private Animator _duplicateAnimator;
    /// <summary>
    /// canSubmit sets this to one of the DUPLICATE_WARNING texts before the dialog state shows
    /// _duplicateAnimator.
    /// </summary>
    [SerializeField] private LocaleString _duplicateText;

    //--------

    [SerializeField] private Scrollbar _scrollBar;

    #endregion

    //================================================================

    #region private variable

    private AbstractGPCharacterSelectPanel _characterSelectPanel;
    /// <summary>
    /// Drives all per-slot behaviour. Only one state is current, and setState from inside a handler
    /// changes which handlers run next.
    /// </summary>
    private FsmSystem _fsm = new FsmSystem();
    /// <summary>
    /// Accumulates control type, character, topknot and status id as the player moves forward.
    /// entrySubmit stores it into the scene parameters.
    /// </summary>
    private MoveSceneParam.CharacterParam _characterParam = new MoveSceneParam.CharacterParam();
    /// <summary>
    /// Initialised in init from a battle-scene player item.
    /// </summary>
    private PlayerItemBase _playerItem = new PlayerItemBase();
    /// <summary>
    /// Latest direction from updateContents. It is read once by the current exec handler and reset
    /// to None by resetInput.
    /// </summary>
    private MoveDirection _moveDirection = MoveDirection.None;
    private bool _isFix;
    /// <summary>
    /// Set by onSubmit and consumed by the next exec call. Each exec handler clears it, so a press
    /// not handled by that state is dropped.
    /// </summary>
    private bool _requestNext;
    /// <summary>
    /// Set by onCancel and by unFix, and cleared by resetInput like _requestNext.
    /// </summary>
    protected bool _requestBack;
    /// <summary>
    /// Stays empty until Start has run.
    /// </summary>
    private string _noneSkillExplanation = string.Empty;
    /// <summary>
    /// Set by requestJoin and cleared by resetState.
    /// </summary>
    protected bool _isRequestJoin;

    /// <summary>
    /// Used together with _cassetHdl in dispCharacterIcon to resolve skill icon sprites. A null
    /// controller leaves the icon hidden.
    /// </summary>
    private IIconSpriteController _spriteController;
    private IHandle _cassetHdl;

    /// <summary>
    /// This slot's position. It indexes panel calls and the characterParams array written on
    /// submit.
    /// </summary>
    private int _displayIndex = INVALID_DISPLAY_INDEX;
    /// <summary>
    /// Starts equal to the display index in init, is forwarded to the panel in entryCharacter, and
    /// is compared against INVALID_PLAYER there.
    /// </summary>
    protected int _padIndex = INVALID_DISPLAY_INDEX;

    /// <summary>
    /// Signed jump size from requestSkip. Positive moves right and negative moves left, and any
    /// nonzero value beats _moveDirection.
    /// </summary>
    private int _skipCount;
    /// <summary>
    /// State to return to when the dialog closes, saved by canSubmit just before switching to
    /// DIALOG.
    /// </summary>
    protected int _prevStateIndex;

    #endregion

    //================================================================

    #region public properties

    public Animator controlTypeAnimator
    {
        get
        {
            return _controlTypeAnimator;
        }
    }

    public Animator characterTypeAnimator
    {
        get
        {
            return _characterTypeAnimator;
        }
    }

    public Animator topknotTypeAnimator
    {
        get
        {
            return _topknotTypeAnimator;
        }
    }

    public ControlTypeController controlList
    {
        get
        {
            return _controlList;
        }
    }

    public CharacterlistController characterList
    {
        get
        {
            return _characterList;
        }
    }

    public CassetteSelectController cassetteList
    {
        get
        {
            return _cassetteList;
        }
    }

    public TopKnotlistController topKnotList
    {
        get
        {
            return _topKnotList;
        }
    }


    public MoveSceneParam.CharacterParam characterParam
    {
        get
        {
            return _characterParam;
        }
    }

    public PlayerItemBase playerItem
    {
        get
        {
            return _playerItem;
        }
    }

    public ArrowAnimators arrowAnimator
    {
        get
        {
            return _arrowAnimator;
        }
    }

    public bool isFix
    {
        get
        {
            return _isFix;
        }
        set
        {
            _isFix = value;
        }
    }

    protected FsmSystem fsm
    {
        get
        {
            return _fsm;
        }
    }

    public int displayIndex
    {
        get
        {
            return _displayIndex;
        }
        set
        {
            _displayIndex = value;
        }
    }

    public int padIndex
    {
        get
        {
            return _padIndex;
        }
        set
        {
            _padIndex = value;
        }
    }

    public Scrollbar scrollBar
    {
        get
        {
            return _scrollBar;
        }
    }

    public AbstractGPCharacterSelectPanel characterSelectPanel
    {
	    get
	    {
			return _characterSelectPanel;
	    }
    }

    /// <summary>
    /// True in every state except WAIT and INIT, so a slot showing the duplicate dialog still
    /// counts as joined.
    /// </summary>
    public bool isJoin
    {
        get
        {
            return !(_fsm.isState(ABSTRACT_STATE.WAIT) || _fsm.isState(ABSTRACT_STATE.INIT));
        }
    }

    #endregion

    //================================================================

    #region public method

    public void init(AbstractGPCharacterSelectPanel characterSelectPanel, IIconSpriteController spriteController, IHandle cassetHdl, int dispIndex, BattleDef.CONTROL_TYPE controlType)
    {
        // Stores the shared collaborators. Both indices start as dispIndex, and every list
        // controller, the player item and the UI indicators are reset.
        _characterSelectPanel = characterSelectPanel;

        _spriteController = spriteController;
	    _cassetHdl = cassetHdl;

        _displayIndex = dispIndex;
        _padIndex = dispIndex;

        _isFix = false;

        if (_controlList != null)
        {
            _controlList.init(controlType);
        }

        if (_characterList != null)
        {
            _characterList.init(_characterSelectPanel, _displayIndex, _displayIndex);
        }

        if (_cassetteList != null)
        {
			_cassetteList.init(DEFAULT_CASSETTE_INDEX);
        }

        if (_topKnotList != null)
        {
            // The topknot list gets the default cassette index as its third argument, the same
            // value the cassette list starts from.
            _topKnotList.init(_characterSelectPanel, _displayIndex, DEFAULT_CASSETTE_INDEX);
        }

        if (_playerItem != null)
        {
            _playerItem.init(PlayerController.createPlayerItem(PlayerController.SCENE_TYPE.BATTLE), 128);
        }
		// setActiveTopknotIndicators reads _topKnotList.currentGrade whenever _gradeIcons is
		// assigned, so this runs after the topknot list has been initialised above.
		setActiveTopknotIndicators(false);
        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(false);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(false);
        }
		if (_cassetteIcon != null) 
		{
			_cassetteIcon.enabled = false;
		}
		if (_cassetteDescription != null) 
		{
			_cassetteDescription.text = string.Empty;
		}
        if (_scrollBar != null)
        {
            _scrollBar.gameObject.SetActive(false);
        }
    }
    //------------------------------------------------
    public void update()
    {
        // Advances the FSM once. Input recorded since the previous call is handled by whichever
        // state is current now.
        _fsm.execute();
    }
    //------------------------------------------------
    public virtual void open(BattleDef.CONTROL_TYPE controlType)
    {
        // The base version only clears the status icons. Subclasses extend it.
        resetStatus();
    }
    //------------------------------------------------
    public void updateContents(MoveDirection direction)
    {
        // Kept until the next exec handler reads it. A later call before update replaces an
        // earlier one.
        _moveDirection = direction;
    }

    //------------------------------------------------
    public void requestSkip(int skipCount)
    {
        // Overrides single-step movement in character and cassette select until resetInput sets it
        // back to 0.
        _skipCount = skipCount;
    }

    //------------------------------------------------
    public void onSubmit()
    {
        _requestNext = true;
    }

    //------------------------------------------------
    public void onCancel()
    {
        _requestBack = true;
    }

    //------------------------------------------------
    public void unFix()
    {
        // Clears _isFix and queues a back request, so the next exec of the current state runs its
        // back transition, for example backFromSubmit in submit.
        _isFix = false;
        _requestBack = true;
    }

    //------------------------------------------------
    public virtual void resetState()
    {
        // Returns the slot to WAIT with arrows, grade indicators, status icons and cassette text
        // cleared. The control type is taken again from the control list. The FSM is run once
        // right away rather than on the next update call.
        _isFix = false;
        _isRequestJoin = false;
        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(false);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(false);
        }
		setActiveTopknotIndicators(false);

		if (_controlList != null)
	    {
            setCharacterControlType(_controlList.getSelectedType());
		}

        resetStatus();

        if (_cassetteDescription != null)
        {
            _cassetteDescription.text = string.Empty;
        }
        if (_cassetteIcon != null)
        {
            _cassetteIcon.enabled = false;
        }

        _fsm.setState(ABSTRACT_STATE.WAIT);
        _fsm.execute();
    }

    //------------------------------------------------
    public void resetInput()
    {
        // Clears every pending input field. Each entry and exec handler calls it so no press
        // carries over to another state.
        _requestBack = false;
        _requestNext = false;
        _moveDirection = MoveDirection.None;
        _skipCount = 0;
    }

    //------------------------------------------------
    public void requestJoin()
    {
        _isRequestJoin = true;
    }

    //------------------------------------------------
    public void setSelectedCharacterId()
    {
        // Copies the character list's current entry into _characterParam. exitCharacter calls it
        // when leaving character select.
        if (_characterList != null)
        {
            _characterParam.characterId.set(_characterList.getSelectedCharaInfo());
        }
    }

    //------------------------------------------------
    public void setSelectedTopknotId()
    {
        // Copies the topknot list's current entry into _characterParam.
        if (_topKnotList != null)
        {
            _characterParam.topKnotId.set(_topKnotList.getSelectedTopKnotInfo());
        }
    }

    //------------------------------------------------
    public void setControl()
    {
        _fsm.setState(ABSTRACT_STATE.CONTROL_SELECT);
    }

    //------------------------------------------------
    public void setCharacter(int characterId)
    {
        // Does nothing without a character list. Otherwise it selects the id in the list and
        // stores the list's resolved entry, not the raw id.
        if (_characterList == null)
        {
            return;
        }
        _characterList.setSelectType(characterId);
        _characterParam.characterId.set(_characterList.getSelectedCharaInfo());
    }

    public void setTopknot(CharacterDataManager.TopKnotID topknotId)
    {
        if (_topKnotList == null)
        {
            return;
        }
        _topKnotList.setSelectType(topknotId);
        _characterParam.topKnotId.set(_topKnotList.getSelectedTopKnotInfo());
    }
    //------------------------------------------------
    public void setCassette(int cassetteIdx)
    {
        if (_cassetteList == null)
        {
            return;
        }
        // Only moves the list. _characterParam and the status id stay unchanged until
        // setCassetteStatus runs.
        _cassetteList.setSelectType(cassetteIdx);
    }

    //------------------------------------------------
    public void setStatus(int statusId)
    {
        // Records the status id in the parameters and reports it to the panel for this display
        // index.
        _characterParam.statusId = statusId;

        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.setUsedStatus(_displayIndex, statusId);
        }
    }



    //------------------------------------------------
    public void goSubmitState()
    {
        // Switches to submit and sets _isFix. entrySubmit sets it again, and exitSubmit clears it
        // when the slot leaves submit.
        _fsm.setState(ABSTRACT_STATE.SUBMIT);
        _isFix = true;
    }

    //------------------------------------------------
    public void setForceCassetteInfo(int statusId)
    {
        // Shows a given status as if it had been selected: icon, skill text, status icons and
        // status id. An id with no status data leaves everything unchanged.
        CharacterDataManager charaDataMgr = SingletonBase<CharacterDataManager>.getInstance();
        CharacterStatusDataTable.CharacterStatusData statusData = charaDataMgr.getCharacterStatus(statusId);
        if (statusData == null)
        {
            return;
        }

        dispCharacterIcon(statusData);

        if (_cassetteDescription != null)
        {
			string skillText = getDisplaySkillText(statusData);
			_cassetteDescription.text = skillText;
		}


        _characterStatus.setNormalStatus(statusData.initFirepower, statusData.maxFirepower, statusData.initBombCount, statusData.maxBombCount, statusData.initSpeedLv, statusData.maxSpeedLv);
        _characterStatus.setSpecialStatus(statusData.initThrowable, statusData.gettableThrow, statusData.initPunchable, statusData.gettablePunch, statusData.initKickable, statusData.gettableKick, statusData.initBombType, statusData.gettableBombTypes);

        setStatus(statusData.statusId);
    }


    #endregion

    //================================================================

    #region monobehaviour method

    private void Start()
    {
		// Builds the no-skill text once. Until Start has run, setCharacterStatusInfo and
		// nextFromControl write an empty string instead.
		var locale = SingletonBase<LocaleManager>.getInstance();
		string noneSkillName = UIUtility.getLocaleString(NONE_SKILL_NAME_LOCALE,locale);
		string noneSkillExplanation = UIUtility.getLocaleString(NONE_SKILL_EXPLANATION_LOCALE,locale);
		_noneSkillExplanation = noneSkillName+SKILL_STRING_CONNECTOR+noneSkillExplanation;
	}

    #endregion

    //================================================================

    #region protected method

    protected abstract void setActiveListText();

    /// <summary>
    /// CharacterStatus.reset hides every level icon and shows each special ability as not
    /// obtainable.
    /// </summary>
    protected void resetStatus()
    {
        _characterStatus.reset();
    }

    protected void setCharacterControlType(BattleDef.CONTROL_TYPE controlType)
    {
        _characterParam.controlType = controlType;
    }

    //------------------------------------------------
    protected virtual void entryControl(FsmSystem fsm)
    {
        // Control-type step: tells the panel this slot has not joined, hides navigation and status
        // displays, and takes the control type from the control list.
        setActiveListText();
		setActiveTopknotIndicators(false);
        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(false);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(false);
        }

        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.setCharacterJoinState(_displayIndex, false);
        }
        if (_controlList != null)
	    {
            setCharacterControlType(_controlList.getSelectedType());
	    }
        if (_cassetteDescription != null)
        {
            _cassetteDescription.text = string.Empty;
        }
        if (_scrollBar != null)
        {
            _scrollBar.gameObject.SetActive(false);
        }
        resetStatus();
        resetInput();
    }

    //------------------------------------------------
    protected virtual FsmSystem.ACTION execControl(FsmSystem fsm)
    {
        // Left and right both go to changeDispControl. Next is handled before back, so both may
        // run in one frame.
        if (_moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right)
        {
            changeDispControl();
        }

        if (_requestNext)
        {
            nextFromControl();
        }

        if (_requestBack)
        {
            backFromControl();
	    }
        resetInput();

        return FsmSystem.ACTION.END;
    }

    //------------------------------------------------
    protected virtual void exitControl(FsmSystem fsm)
    {
    }

    //================================================================


    //------------------------------------------------
    protected virtual void entryCharacter(FsmSystem fsm)
    {
        // Character step: shows arrows and skip arrows, marks the slot joined, and forwards the
        // pad index to the panel. The scroll bar is sized to the character list.
        setActiveListText();
        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(true);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(true);
        }
		setActiveTopknotIndicators(false);
        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.rotateCharacter(_displayIndex, true);
            _characterSelectPanel.setPadIndex(_displayIndex, _padIndex);
            _characterSelectPanel.setCharacterJoinState(_displayIndex, true);
        }
        if (_characterList != null)
        {
            // The last valid index, for example 9 for a 10-entry list. setScrollBarSettings takes
            // this as its step count.
            int maxDataIndex = _characterList.getDataLength() - 1;
            setScrollBarSettings(_characterList.getDataIndex(), maxDataIndex);
        }

        // A slot whose pad index is -1 enters with the status display left as it was.
        if (_padIndex != INVALID_PLAYER)
        {
            setCharacterStatusInfo();
        }

	    resetInput();
    }

    //------------------------------------------------
    protected virtual FsmSystem.ACTION execCharacter(FsmSystem fsm)
    {
        // A skip request takes priority, then right, then left; only one move happens per frame.
        if (_skipCount != 0)
        {
            changeDispCharacter(_skipCount);
        }
        else if (_moveDirection == MoveDirection.Right)
        {
            changeDispCharacter(NORMAL_INPUT_MOVE_COUNT);
	    }
        else if (_moveDirection == MoveDirection.Left)
	    {
            changeDispCharacter(-NORMAL_INPUT_MOVE_COUNT);
	    }

        // Here back is checked before next, while execCassette checks next first. If both are
        // pending, both transitions run in that order and the last setState decides.
        if (_requestBack)
        {
		    backFromCharacter();
	    }

        if (_requestNext)
	    {
		    nextFromCharacter();
	    }
        resetInput();

        return FsmSystem.ACTION.END;
    }

    //------------------------------------------------
    protected void exitCharacter(FsmSystem fsm)
    {
        // Commits the shown character whenever character select is left, whether moving forward or
        // back.
        setSelectedCharacterId();
    }

    //================================================================

    //------------------------------------------------
    protected void entryCassette(FsmSystem fsm)
    {
        // Cassette step: shows both arrow sets and sizes the scroll bar to the cassette list.
        // Status display follows the current cassette.
        setActiveListText();
        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(true);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(true);
        }
		setActiveTopknotIndicators(false);
        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.rotateCharacter(_displayIndex, true);
        }
        if (_cassetteList != null)
        {
            int maxDataIndex = _cassetteList.getDataLength() - 1;
            setScrollBarSettings(_cassetteList.getDataIndex(), maxDataIndex);
        }

        setCassetteStatusInfo();

        resetInput();
    }

    //------------------------------------------------
    protected virtual FsmSystem.ACTION execCassette(FsmSystem fsm)
    {
        if (_skipCount != 0)
        {
            changeDispCassette(_skipCount);
        }
        else if (_moveDirection == MoveDirection.Right)
        {
            changeDispCassette(NORMAL_INPUT_MOVE_COUNT);
        }
        else if (_moveDirection == MoveDirection.Left)
        {
            changeDispCassette(-NORMAL_INPUT_MOVE_COUNT);
        }

        // Next is handled before back in this state.
        if (_requestNext)
		{
			nextFromCassette();
		}

		if (_requestBack)
		{
			backFromCassette();
		}

        resetInput();

        return FsmSystem.ACTION.END;
    }

    //------------------------------------------------
    protected void exitCassette(FsmSystem fsm)
    {
    }

    //================================================================


    //------------------------------------------------
    protected virtual void entryTopKnotCategory(FsmSystem fsm)
    {
        // Topknot category step: shows the category name and arrows, hides skip arrows and the
        // scroll bar, and calls rotateCharacter with false.
        setActiveListText();
        if (_topKnotList != null)
        {
            _topKnotList.setCurrentCategoryText();
        }
        if (_topknotNameAnimator != null)
        {
            UIUtility.setActive(_topknotNameAnimator, true);
        }

        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(true);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(false);
        }
        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.rotateCharacter(_displayIndex, false);
        }
        if (_scrollBar != null)
        {
            _scrollBar.gameObject.SetActive(false);
        }
        setActiveTopknotIndicators(false);
        resetInput();
    }

    //------------------------------------------------
    protected FsmSystem.ACTION execTopKnotCategory(FsmSystem fsm)
    {
        if (_moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right)
        {
            changeDispTopknotCategory();
        }

        if (_requestBack)
        {
            backFromTopknotCategory();

        }

        // Only the next request returns CONTINUE. Moves, back and idle frames return END.
        if (_requestNext)
        {
            nextFromTopknotCategory();
            resetInput();
            return FsmSystem.ACTION.CONTINUE;
        }

        resetInput();
        return FsmSystem.ACTION.END;
    }

    //------------------------------------------------
    protected void exitTopKnotCategory(FsmSystem fsm)
    {
        // Reloads the topknots of the current category whenever this state is left, including on
        // back, so the topknot step starts from that category.
        if (_topKnotList == null)
        {
            return;
        }
        int topKnotCategoryId = _topKnotList.getCategoryId();
        _topKnotList.initCategoryTopKnot(topKnotCategoryId);
    }

    //================================================================


    //------------------------------------------------
    protected virtual void entryTopKnot(FsmSystem fsm)
    {
        // Topknot step: hides the category name, shows the selected topknot's name when one
        // exists, and turns on grade arrows, background and icons.
        setActiveListText();
        if (_topknotNameAnimator != null)
        {
            UIUtility.setActive(_topknotNameAnimator, false);
        }

        if (_topKnotList != null)
        {
            TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = _topKnotList.getSelectedTopKnotInfo();
            if (topKnotInfo != null)
            {
                _topKnotList.setCurrentText(topKnotInfo.topKnotName);
            }
        }

        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(false);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(false);
        }
        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.rotateCharacter(_displayIndex, false);
        }
        if (_scrollBar != null)
        {
            _scrollBar.gameObject.SetActive(false);
        }
		setActiveTopknotIndicators(true);
		resetInput();
    }

    //------------------------------------------------
    protected FsmSystem.ACTION execTopKnot(FsmSystem fsm)
    {
        // Uses the same input order as execTopKnotCategory: move, then back, then next returning
        // CONTINUE.
        if (_moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right)
        {
            changeDispTopknot();
        }

        if (_requestBack)
        {
            backFromTopknot();
	    }

	    if (_requestNext)
        {
            nextFromTopknot();
            resetInput();
            return FsmSystem.ACTION.CONTINUE;
        }

        resetInput();
        return FsmSystem.ACTION.END;
    }

    //------------------------------------------------
    protected void exitTopKnot(FsmSystem fsm)
    {
        if (_topKnotList == null)
        {
            return;
        }
        // Commits the topknot shown when leaving, in either direction.
        _characterParam.topKnotId.set(_topKnotList.getSelectedTopKnotInfo());
    }

    //================================================================

    //------------------------------------------------
    protected virtual void entrySubmit(FsmSystem fsm)
    {
        // Final step. It shows the submit objects on the panel, settles the status id through
        // setCassetteStatus, sets _isFix and publishes the parameters.
        setActiveListText();
        if (_arrowAnimator != null)
        {
            _arrowAnimator.setActiveObjects(false);
        }
        if (_skiplArrows != null)
        {
            _skiplArrows.SetActive(false);
        }
        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.rotateCharacter(_displayIndex, true);
            _characterSelectPanel.setSubmitObjectsActive(_displayIndex, true);
        }

        setCassetteStatus();

        if (_scrollBar != null)
        {
            _scrollBar.gameObject.SetActive(false);
        }
		setActiveTopknotIndicators(false);
		resetInput();
        _isFix = true;

        // The write happens only if _displayIndex is a valid index into characterParams, so a slot
        // still at -1 publishes nothing.
        GameSceneManager gsMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        if (gsMgr.param.characterParams.isValidIndex(_displayIndex))
        {
            gsMgr.param.characterParams[_displayIndex] = _characterParam;
        }
    }

    //------------------------------------------------
    protected virtual FsmSystem.ACTION execSubmit(FsmSystem fsm)
    {
        // Only back is accepted here. A next press is discarded by resetInput.
        if (_requestBack)
        {
            backFromSubmit();
        }
        resetInput();
        return FsmSystem.ACTION.END;
    }

    //------------------------------------------------
    protected virtual void exitSubmit(FsmSystem fsm)
    {
        // Hides the submit objects and clears _isFix on any exit from submit.
        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.setSubmitObjectsActive(_displayIndex, false);
        }
        _isFix = false;
        resetInput();
    }

    //------------------------------------------------
    protected void entryDialog(FsmSystem fsm)
    {
        // Shows the duplicate warning. resetInput drops the press that led here.
        setActiveDuplicateWarning(true);
        resetInput();
    }

    //------------------------------------------------
    protected FsmSystem.ACTION execDialog(FsmSystem fsm)
    {
        // Either button closes the dialog and returns to the state canSubmit saved. exitDialog
        // then hides the warning.
        if (_requestBack || _requestNext)
        {
            _fsm.setState(_prevStateIndex);
        }
        return FsmSystem.ACTION.END;
    }

    //------------------------------------------------
    protected void exitDialog(FsmSystem fsm)
    {
        setActiveDuplicateWarning(false);
    }

    //================================================================

    private void activeArrowAnimator()
    {
        // The skip sign beats _moveDirection. For example, a skip of -5 animates the left arrow,
        // and a skip of 0 animates whatever direction was pressed.
        if (_arrowAnimator == null)
        {
            return;
        }

        if (_skipCount > 0)
        {
            _arrowAnimator.activeArrowAnimation(MoveDirection.Right);
        }
        else if (_skipCount < 0)
        {
            _arrowAnimator.activeArrowAnimation(MoveDirection.Left);
        }
        else
        {
            _arrowAnimator.activeArrowAnimation(_moveDirection);
        }
    }

    /// <summary>
    /// Uses _moveDirection only, since grades never move by skip.
    /// </summary>
    private void activeGradeArrowAnimator()
    {
        if (_gradeArrowAnimator != null)
        {
            _gradeArrowAnimator.activeArrowAnimation(_moveDirection);
        }
    }
    //---------------------

    protected virtual void nextFromControl()
    {
        // COM path: picks a character unused by other slots, resets the cassette and shows the
        // no-skill text over whatever setCharacterStatusInfo wrote. After canSubmit it registers
        // the character, clears the pad index, sets COM and the built-in topknot 0, commits both
        // ids and goes straight to submit.
        if (_characterSelectPanel == null)
        {
            return;
        }
        int setCharacter = _characterSelectPanel.getUnusedCharacterIndex(displayIndex);
        this.setCharacter(setCharacter);
        _cassetteList.setSelectType(DEFAULT_CASSETTE_INDEX);
        setCharacterStatusInfo();
        _cassetteDescription.text = _noneSkillExplanation;

        // On a duplicate, canSubmit has already switched to DIALOG with the control state saved.
        // The slot stays a COM candidate but nothing is registered.
        if (!canSubmit())
        {
            return;
        }
        _characterSelectPanel.setUsedCharacter(displayIndex, setCharacter);
        _characterSelectPanel.setPadIndex(displayIndex, INVALID_DISPLAY_INDEX);
        setCharacterControlType(BattleDef.CONTROL_TYPE.COM);

        if (_topKnotList != null)
        {
            var topKnotId = _characterParam.topKnotId;
            topKnotId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
            topKnotId.topKnotId = 0;
            _topKnotList.setSelectType(topKnotId);
        }
        setSelectedCharacterId();
        setSelectedTopknotId();
        UIUtility.playUISE("SE_sys_cmn_00");
        _characterSelectPanel.setCharacterJoinState(displayIndex, true);
        goSubmitState();
    }

    protected virtual void backFromControl()
    {
    }

    protected virtual void changeDispControl()
    {
    }
    //------------------
    protected virtual void nextFromCharacter()
    {
        // Characters that use cassettes go to cassette select. All others skip it and go to
        // topknot category.
        UIUtility.playUISE("SE_sys_cmn_00");

        if (_characterList != null && _characterList.getSelectedCharaInfo().useCassette)
        {
            _fsm.setState(ABSTRACT_STATE.CASSETTE_SELECT);
        }
        else
        {
            _fsm.setState(ABSTRACT_STATE.TOPKNOT_CATEGORY_SELECT);
        }
    }

    //--------------------
    protected virtual void backFromCharacter()
    {
        // Leaving character select by back puts the slot in WAIT.
        UIUtility.playUISE("SE_sys_cmn_01");
        _fsm.setState(ABSTRACT_STATE.WAIT);
    }

    //--------------------
    protected virtual void changeDispCharacter(int moveCount)
    {
        // The move sound plays even when there is no list. After moving, the panel is told the new
        // character and the cassette returns to the default.
        UIUtility.playUISE("SE_sys_cmn_02");
        if (_characterList == null)
        {
            return;
        }
        _characterList.updateContents(moveCount);
        activeArrowAnimator();
        if (_characterSelectPanel != null)
        {
            _characterSelectPanel.setUsedCharacter(_displayIndex, _characterList.getSelectedCharaId());
        }
        setScrollBarSettings(_characterList.getDataIndex(), _characterList.getDataLength() - 1);
        setCharacterStatusInfo();
		// Resets the cassette so a newly shown character starts with no cassette chosen.
		_cassetteList.setSelectType(DEFAULT_CASSETTE_INDEX);
    }

    //-------------
    protected void setCharacterStatusInfo()
    {
        // Shows the selected character's status icons, if any are found, and always records its
        // unique status id. A character without cassette use shows its own skill icon and text.
        // Cassette users get a hidden icon and the no-skill text until a cassette is chosen.
        if (_characterList == null)
        {
            return;
        }

        CharacterDataManager charaDataMgr = SingletonBase<CharacterDataManager>.getInstance();

        CharacterInfoDataTable.CharacterInfoData charaInfo = _characterList.getSelectedCharaInfo();
        if (charaInfo == null)
        {
            return;
        }

        var statusData = charaDataMgr.getCharacterStatus(charaInfo.uniqueStatusId);
        if (statusData != null)
        {
            _characterStatus.setNormalStatus(statusData.initFirepower, statusData.maxFirepower, statusData.initBombCount, statusData.maxBombCount, statusData.initSpeedLv, statusData.maxSpeedLv);
            _characterStatus.setSpecialStatus(statusData.initThrowable, statusData.gettableThrow, statusData.initPunchable, statusData.gettablePunch, statusData.initKickable, statusData.gettableKick, statusData.initBombType, statusData.gettableBombTypes);
        }

        setStatus(charaInfo.uniqueStatusId);

        bool isUniqueControlCharacter = !charaInfo.useCassette;

        if (isUniqueControlCharacter)
        {
            dispCharacterIcon(statusData);

            if (_cassetteDescription != null)
            {
                string skillText = getDisplaySkillText(statusData);
                _cassetteDescription.text = skillText;
            }
            return;
        }

        if (_cassetteIcon != null)
        {
            _cassetteIcon.enabled = false;
        }
        if (_cassetteDescription != null)
        {
            _cassetteDescription.text = _noneSkillExplanation;
        }
    }

    //------------
    private void setCassetteStatusInfo()
    {
        // Needs the cassette table and a current cassette. The default id falls back to the
        // character's own info, and any other cassette shows its status data and records its
        // status id.
        CharacterDataManager charaDataMgr = SingletonBase<CharacterDataManager>.getInstance();

        CassetteInfoDataTable cassetteTbl = charaDataMgr.cassetteDatas;

        if (cassetteTbl == null)
        {
            return;
        }

        CassetteInfoDataTable.CassetteInfoData cassetInfo = _cassetteList.getCassetteInfo();

        if (cassetInfo == null)
        {
            return;
        }

        if (cassetInfo.id == DEFAULT_CASSETTE_INDEX)
        {
            setCharacterStatusInfo();
            return;
        }
        
        CharacterStatusDataTable.CharacterStatusData statusData = SingletonBase<CharacterDataManager>.getInstance().getCharacterStatus(cassetInfo.statusId);
        if (statusData != null)
        {
            dispCharacterIcon(statusData);

            _characterStatus.setNormalStatus(statusData.initFirepower, statusData.maxFirepower, statusData.initBombCount, statusData.maxBombCount, statusData.initSpeedLv, statusData.maxSpeedLv);
            _characterStatus.setSpecialStatus(statusData.initThrowable, statusData.gettableThrow, statusData.initPunchable, statusData.gettablePunch, statusData.initKickable, statusData.gettableKick, statusData.initBombType, statusData.gettableBombTypes);

            if (_cassetteDescription != null)
            {
                string skillText = getDisplaySkillText(statusData);
                _cassetteDescription.text = skillText;
            }
        }

        // The status id is recorded even when no status data was found for it.
        setStatus(cassetInfo.statusId);
    }

    /// <summary>
    /// The icon is enabled only when a sprite is resolved. Null status data, a null controller or a
    /// missing sprite all hide it.
    /// </summary>
    private void dispCharacterIcon(CharacterStatusDataTable.CharacterStatusData statusData)
    {
        Sprite skillImageSprite = null;
        if (statusData != null && _spriteController != null)
        {
            skillImageSprite = _spriteController.getSprite(_cassetHdl, statusData.skillIconCharaSelePath);
        }

        if (skillImageSprite == null)
        {
            if (_cassetteIcon != null)
            {
                _cassetteIcon.enabled = false;
            }
        }
        else if (_cassetteIcon != null)
        {
            _cassetteIcon.enabled = true;
            _cassetteIcon.sprite = skillImageSprite;
        }
    }

    //--------------
    protected virtual void nextFromCassette()
    {
        // The state is switched first; setCassetteStatus then records the status id from the
        // character and cassette.
        UIUtility.playUISE(SE_CASSETTE_DECIDE);

        _fsm.setState(ABSTRACT_STATE.TOPKNOT_CATEGORY_SELECT);
        setCassetteStatus();
    }

    //--------------
    protected virtual void backFromCassette()
    {
        UIUtility.playUISE("SE_sys_cmn_01");
        _fsm.setState(ABSTRACT_STATE.CHARACTER_SELECT);
    }

    //--------
    protected virtual void changeDispCassette(int moveCount)
    {
        // As with characters, the sound plays even without a list. The status display is refreshed
        // before the arrow animation and scroll bar.
        UIUtility.playUISE("SE_sys_cmn_02");
        if (_cassetteList == null)
        {
            return;
        }
        _cassetteList.updateContents(moveCount);
        setCassetteStatusInfo();
        activeArrowAnimator();
        setScrollBarSettings(_cassetteList.getDataIndex(), _cassetteList.getDataLength() - 1);
    }

    //--------
    protected virtual void nextFromTopknotCategory()
    {
        // When the category id is -1, confirming submits directly after the duplicate check and
        // takes the shown topknot. Any other category, or no list at all, goes on to topknot
        // select. When canSubmit fails, this method returns before its own sound; canSubmit plays
        // the warning sound instead.
        if (_topKnotList != null && _topKnotList.getCategoryId() == -1)
        {
            if (!canSubmit())
            {
                return;
            }
            var topknotData = _topKnotList.getSelectedTopKnotInfo();
            if (topknotData != null)
            {
                _characterParam.topKnotId.set(topknotData);
            }
            goSubmitState();
        }
        else
        {
            _fsm.setState(ABSTRACT_STATE.TOPKNOT_SELECT);
        }

        UIUtility.playUISE("SE_sys_cmn_00");
    }

    //--------
    protected virtual void backFromTopknotCategory()
    {
        UIUtility.playUISE("SE_sys_cmn_01");
        // Mirrors nextFromCharacter: back lands on cassette select only for characters that use
        // cassettes.
        if (_characterList != null && _characterList.getSelectedCharaInfo().useCassette)
        {
            _fsm.setState(ABSTRACT_STATE.CASSETTE_SELECT);
        }
        else
        {
            _fsm.setState(ABSTRACT_STATE.CHARACTER_SELECT);
        }
    }

    //--------
    protected virtual void changeDispTopknotCategory()
    {
        UIUtility.playUISE("SE_sys_cmn_02");
        if (_topKnotList == null)
        {
            return;
        }
        // Moves the category, then reloads its topknots at once so the list matches the category
        // shown.
        _topKnotList.updateTopKnotCategory(_moveDirection);
        activeArrowAnimator();
        int topKnotCategoryId = _topKnotList.getCategoryId();
        _topKnotList.initCategoryTopKnot(topKnotCategoryId);
    }

    //--------------------
    protected virtual void nextFromTopknot()
    {
        // No sound or state change when the duplicate check fails. canSubmit has then already
        // opened the dialog.
        if (!canSubmit())
        {
            return;
        }
        UIUtility.playUISE("SE_sys_cmn_00");

        goSubmitState();
    }

    //--------------------
    protected bool canSubmit()
    {
        // True when there is no panel or the panel accepts this slot's choices. Otherwise it picks
        // a warning and opens the dialog. A unique-skill clash counts as a character clash. For
        // example, character allowed, cassette refused and a character without cassettes gives
        // both flags true and the BOTH text. The same flags for a cassette-using character give
        // the cassette text.
        bool isEnableToSubmitCharacter = false;
        bool isEnableToSubmitCassette = false;
        if (_characterSelectPanel == null || _characterSelectPanel.canFixSelectedParams(_displayIndex, out isEnableToSubmitCharacter, out isEnableToSubmitCassette))
        {
            return true;
        }

        if (_duplicateText != null && _characterList != null)
        {
            bool isUniqueSkillDuplicate = !isEnableToSubmitCassette && !_characterList.getSelectedCharaInfo().useCassette;
            bool isCharacterDuplicate = !isEnableToSubmitCharacter || isUniqueSkillDuplicate;
            bool isCassetteDuplicate = !isEnableToSubmitCassette;
            if (isCharacterDuplicate && isCassetteDuplicate)
            {
                _duplicateText.setLocaleString(DUPLICATE_WARNING.BOTH_LOCALE, null);
            }
            else if (isCharacterDuplicate)
            {
                _duplicateText.setLocaleString(DUPLICATE_WARNING.CHARACTER_LOCALE, null);
            }
            else if (isCassetteDuplicate)
            {
                _duplicateText.setLocaleString(DUPLICATE_WARNING.CASSETTE_LOCALE, null);
            }
        }

        // Saved before the state change so execDialog can return to the state that asked.
        _prevStateIndex = _fsm.curStateIndex;
        UIUtility.playUISE("SE_sys_cmn_03");
        _fsm.setState(ABSTRACT_STATE.DIALOG);

        return false;
    }

    //--------------------
    protected virtual void backFromTopknot()
    {
        UIUtility.playUISE("SE_sys_cmn_01");
        _fsm.setState(ABSTRACT_STATE.TOPKNOT_CATEGORY_SELECT);
    }

    //--------------------
    protected virtual void changeDispTopknot()
    {
        // Grades are 1-based and icons 0-based. Moving from grade 2 to 3 unselects icon 1 and
        // selects icon 2. Nothing changes unless both indices fall inside the array.
        UIUtility.playUISE("SE_sys_cmn_02");
        if (_topKnotList == null)
        {
            return;
        }
        int prevIndex = _topKnotList.currentGrade;
        _topKnotList.updateTopKnot(_moveDirection);
        activeGradeArrowAnimator();
        int currentIndex = _topKnotList.currentGrade;

        if (_gradeIcons != null && _gradeIcons.isValidIndex(prevIndex - 1) &&  _gradeIcons.isValidIndex(currentIndex - 1))
        {
            var prevGradeIcon = _gradeIcons[prevIndex - 1];
            var currentGradeIcon = _gradeIcons[currentIndex - 1];
            if (prevGradeIcon != null)
            {
                prevGradeIcon.unSelected();
            }
            if (currentGradeIcon != null)
            {
                currentGradeIcon.selected();
            }
        }
    }

    //--------------------
    protected virtual void backFromSubmit()
    {
        // Goes back along the path taken forward: COM slots to WAIT, a category of -1 to category
        // select, anything else to topknot select.
        string backTransitionState = string.Empty;

        if (characterParam.controlType == BattleDef.CONTROL_TYPE.COM)
        {
            backTransitionState = ABSTRACT_STATE.WAIT;
        }
        else if (topKnotList.getCategoryId() == -1)
        {
            backTransitionState = ABSTRACT_STATE.TOPKNOT_CATEGORY_SELECT;
        }
        else
        {
            backTransitionState = ABSTRACT_STATE.TOPKNOT_SELECT;
        }

        _fsm.setState(backTransitionState);
        UIUtility.playUISE("SE_sys_cmn_01");
    }

    //--------------------
    private void setCassetteStatus()
    {
        // Records the character's own status first. It is replaced by the cassette's status only
        // for a cassette-using character with a non-default cassette.
        CharacterInfoDataTable.CharacterInfoData charaInfo = _characterList.getSelectedCharaInfo();
        if (charaInfo == null)
        {
            return;
        }

        setStatus(charaInfo.uniqueStatusId);

        if (!charaInfo.useCassette || _cassetteList == null)
        {
            return;
        }

        CassetteInfoDataTable.CassetteInfoData cassetInfo = _cassetteList.getCassetteInfo();

        if (cassetInfo == null || cassetInfo.id == DEFAULT_CASSETTE_INDEX)
        {
            return;
        }

        if (cassetInfo != null)
        {
            setStatus(cassetInfo.statusId);
        }
    }

    /// <summary>
    /// Shows or hides grade arrows, background and icons together. When shown, each icon is marked
    /// usable or not, and only the current grade's icon is selected.
    /// </summary>
    protected void setActiveTopknotIndicators(bool isTopknotSelect)
    {
        if (_gradeArrowAnimator != null)
        {
            _gradeArrowAnimator.setActiveObjects(isTopknotSelect);
        }
		if (_gradeBG != null) 
		{
			_gradeBG.SetActive (isTopknotSelect);
		}
		if (_gradeIcons != null) 
		{
            int currentGrade = _topKnotList.currentGrade;
			for (int i = 0; i < _gradeIcons.Length; ++i) 
			{
				var gradeIcon = _gradeIcons[i];
				if(gradeIcon == null)
				{
					continue;
				}
                gradeIcon.gameObject.SetActive(isTopknotSelect);

                if (!isTopknotSelect)
                {
                    continue;
                }
                int gradeId = getTopknotGradeId(i); //選択肢index + 1で等級IDとなる
                bool isUsableGrade = _topKnotList.isUsableGrade(gradeId);
                gradeIcon.setOwnState(isUsableGrade);

                if (currentGrade == gradeId)
                {
                    gradeIcon.selected();
                }
                else
                {
                    gradeIcon.unSelected();
                }
			}
		}
    }

    /// <summary>
    /// Inverse of the minus-one indexing in changeDispTopknot.
    /// </summary>
    private int getTopknotGradeId(int index)
    {
        return index + 1;
    }

    /// <summary>
    /// Does nothing when no warning animator is assigned.
    /// </summary>
    private void setActiveDuplicateWarning(bool isActive)
    {
        if (_duplicateAnimator == null)
        {
            return;
        }

        UIUtility.setActive(_duplicateAnimator, isActive);
    }

    /// <summary>
    /// scrollSteps is the last index. size = 1 / (steps + 1) and value = index / steps. With 10
    /// entries, steps is 9, size is 0.1, and index 3 gives a value of about 0.333. With one entry
    /// the divisor for value is 0, and MathUtility.safeDivide is given 0.0f for that case.
    /// </summary>
    private void setScrollBarSettings(int selectedIndex, int scrollSteps)
    {
        if (_scrollBar == null)
        {
            return;
        }
        if (!_scrollBar.gameObject.activeInHierarchy)
        {
            _scrollBar.gameObject.SetActive(true);
        }
        _scrollBar.size = MathUtility.safeDivide(1.0f, scrollSteps + 1.0f, 1.0f);
        float value = MathUtility.safeDivide(selectedIndex, scrollSteps, 0.0f);
        _scrollBar.value = value;
    }

    /// <summary>
    /// Looks up the status entry's skill name and description through LocaleManager and joins them
    /// with SKILL_STRING_CONNECTOR.
    /// </summary>
    private string getDisplaySkillText(CharacterStatusDataTable.CharacterStatusData statusData)
    {
        LocaleManager locale = SingletonBase<LocaleManager>.getInstance();
        string skillName = UIUtility.getLocaleString(statusData.skillName, locale);
        string skillDescription = UIUtility.getLocaleString(statusData.skillDescription, locale);
        return skillName + SKILL_STRING_CONNECTOR + skillDescription;
    }

    #endregion

    //================================================================

    #region private struct

    [System.Serializable]
    private struct CharacterStatus
    {
        /// <summary>
        /// One level slot of firepower, bomb count or speed, with one image for a level held from
        /// the start and one for a level that can still be reached.
        /// </summary>
        [Serializable]
        private struct NormalStatus
        {
            [SerializeField]
            private Image init;
            [SerializeField]
            private Image max;

            public NormalStatus(Image init, Image max)
            {
                this.init = init;
                this.max = max;
            }

            /// <summary>
            /// Marks the level as held from the start.
            /// </summary>
            public void setInit()
            {
                if (init != null)
                {
                    init.enabled = true;
                }
                if (max != null)
                {
                    max.enabled = false;
                }
            }

            /// <summary>
            /// Marks the level as reachable but not held at first.
            /// </summary>
            public void setMax()
            {
                if (init != null)
                {
                    init.enabled = false;
                }
                if (max != null)
                {
                    max.enabled = true;
                }
            }

            /// <summary>
            /// Hides both images for a level beyond the maximum.
            /// </summary>
            public void setHide()
            {
                if (init != null)
                {
                    init.enabled = false;
                }
                if (max != null)
                {
                    max.enabled = false;
                }
            }
        }

        /// <summary>
        /// One ability shown as exactly one of three images: held from the start, obtainable later,
        /// or not obtainable.
        /// </summary>
        [Serializable]
        private struct SpecialStatus
        {
            [SerializeField]
            private Image ungettable;
            [SerializeField]
            private Image gettable;
            [SerializeField]
            private Image init;

            public SpecialStatus(Image ungettable, Image gettable, Image init)
            {
                this.ungettable = ungettable;
                this.gettable = gettable;
                this.init = init;
            }

            /// <summary>
            /// The initial image wins. For example, (true, false) shows only init, (false, true)
            /// shows gettable, and (false, false) shows ungettable.
            /// </summary>
            public void set(bool isInit, bool isGettable)
            {
                if (init != null)
                {
                    init.enabled = isInit;
                }
                if (gettable != null)
                {
                    gettable.enabled = !isInit && isGettable;
                }
                if (ungettable != null)
                {
                    ungettable.enabled = !isInit && !isGettable;
                }
            }
        }


        /// <summary>
        /// Each array has one entry per level in order, and setNormalStatusInternal fills it from
        /// index 0.
        /// </summary>
        [SerializeField]
        private NormalStatus[] fireLevels;
        [SerializeField]
        private NormalStatus[] bombLevels;
        [SerializeField]
        private NormalStatus[] speedLevels;
        [SerializeField]
        private SpecialStatus glove;
        [SerializeField]
        private SpecialStatus punch;
        [SerializeField]
        private SpecialStatus kick;
        [SerializeField]
        private SpecialStatus penetration;
        [SerializeField]
        private SpecialStatus elasticity;

        /// <summary>
        /// Applies the same init/max layout to the firepower, bomb and speed rows.
        /// </summary>
        public void setNormalStatus(int fireInit, int fireMax, int bombInit, int bombMax, int speedInit, int speedMax)
        {
            setNormalStatusInternal(fireLevels, fireInit, fireMax);
            setNormalStatusInternal(bombLevels, bombInit, bombMax);
            setNormalStatusInternal(speedLevels, speedInit, speedMax);
        }

        /// <summary>
        /// Glove, punch and kick take their flags directly. The two bomb rows come from the initial
        /// bomb type and whether that type appears in the obtainable list.
        /// </summary>
        public void setSpecialStatus(bool initThrowable, bool gettableThrow, bool initPunchable, bool gettablePunch, bool initKickable, bool gettableKick, Bomb.TYPE initBombType, Bomb.TYPE[] gettableBombTypes)
        {
            glove.set(initThrowable, gettableThrow);
            punch.set(initPunchable, gettablePunch);
            kick.set(initKickable, gettableKick);

            bool gettablePenetration = false;
            bool gettableElasticity = false;
            // With no obtainable list, neither bomb type counts as obtainable.
            if (gettableBombTypes != null)
            {
                gettablePenetration = (Array.IndexOf(gettableBombTypes, Bomb.TYPE.PENETRATION) >= 0);
                gettableElasticity = (Array.IndexOf(gettableBombTypes, Bomb.TYPE.ELASTICITY) >= 0);
            }
            penetration.set(initBombType == Bomb.TYPE.PENETRATION, gettablePenetration);
            elasticity.set(initBombType == Bomb.TYPE.ELASTICITY, gettableElasticity);
        }

        /// <summary>
        /// All level rows become hidden. Every ability shows as not obtainable, since the NORMAL
        /// bomb type matches neither bomb row.
        /// </summary>
        public void reset()
        {
            setNormalStatus(0, 0, 0, 0, 0, 0);
            setSpecialStatus(false, false, false, false, false, false, Bomb.TYPE.NORMAL, null);
        }

        /// <summary>
        /// Fills the row in three runs. With init 2, max 5 and 8 slots, slots 0-1 show init, 2-4
        /// show max and 5-7 are hidden. A max below init adds no max slots, and values past the
        /// array length are capped by it.
        /// </summary>
        private void setNormalStatusInternal(NormalStatus[] statuses, int initLevel, int maxLevel)
        {
            if (statuses == null)
            {
                return;
            }

            int index = 0;
            for (; index < initLevel && index < statuses.Length; ++index)
            {
                statuses[index].setInit();
            }
            for (; index < maxLevel && index < statuses.Length; ++index)
            {
                statuses[index].setMax();
            }
            for (; index < statuses.Length; ++index)
            {
                statuses[index].setHide();
            }
        }
    }


    #endregion

    //================================================================

    #region
    struct DUPLICATE_WARNING
    {
        /// <summary>
        /// Locale ids of the warning texts; canSubmit chooses one of these.
        /// </summary>
        public const int CHARACTER_LOCALE = 1320;
        public const int CASSETTE_LOCALE = 1321;
        public const int BOTH_LOCALE = 1322;
    }

    #endregion
}
