/*
 * Controls one player's red or blue team choice through a three-state machine: waiting, selecting
 * and fixed. The owning GPTeamSelectPanel forwards directions, submit and cancel to it, and
 * switches it into wait or select. Submitting a valid team fixes the choice and tells the panel to
 * advance from this display index. Cancelling out of selection tells the panel to unselect the
 * slot. Each team change is mirrored to the band animator through exclusive triggers and the
 * searching image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static MoveSceneParam;
using TEAM_TYPE = MoveSceneParam.GPTeamParam.TEAM_TYPE;

public class GPTeamSelector : MonoBehaviour 
{
    // ステート
    private struct State
    {
        /// <summary>
        /// Holds the indices returned by FsmSystem.add in Start; all three are zero until Start
        /// runs.
        /// </summary>
        public int WAIT;    // 『待機中』
        public int SELECT;  // 『選択中』
        public int FIX;     // 『確定後』
    }
    private State STATE;


	[SerializeField]
	private GameObject _arrows;         // 矢印
    [SerializeField]
    private GameObject _searchImage;    // 検索中画像
    [SerializeField]
    private Image _fixImage;            // 確定した時に表示する画像
    [SerializeField]
    private GameObject _waitingText;    // 待機中の文字表示(チーム選択中の逆)

	private FsmSystem _fsm = new FsmSystem();
    private Animator _teamSelectAnimator;   // チーム選択中の帯アニメーター

    private GPTeamSelectPanel _selectPanel;
    private TEAM_TYPE _currentSelectTeam;
    /// <summary>
    /// Slot this selector occupies on the panel; it is passed back through setNextControlObj and
    /// onUnselect.
    /// </summary>
    private int _displayIndex;
    /// <summary>
    /// Set just before a cancel transition so exitSelect can tell a cancel from a plain state
    /// change; each state entry clears it.
    /// </summary>
    private bool _cancelRequest;    // パネルレベルでのキャンセル要請が来たか

    // カットイン系
    private static readonly int SEARCH_TRIGGER  = Animator.StringToHash("isSearch");
    /// <summary>
    /// Trigger hashes: the search trigger plays the searching animation, and RED and BLUE play the
    /// team bands.
    /// </summary>
    private static readonly int RED_TRIGGER     = Animator.StringToHash("isRed");
    private static readonly int BLUE_TRIGGER    = Animator.StringToHash("isBlue");

	public bool isFix
	{
        get { return _fsm.isState(STATE.FIX); }
    }

	/// <summary>
	/// Applies the given team to the animator first, then enters WAIT or SELECT; entering WAIT
	/// resets the team to INVALID, so teamIndex is kept only when isSelectState is true. It also
	/// hides the fix image and shows the waiting text.
	/// </summary>
	public void init(GPTeamSelectPanel selectPanel, int displayIndex, int teamIndex, bool isSelectState)
	{
        _selectPanel        = selectPanel;
        _displayIndex       = displayIndex;
        _currentSelectTeam  = (TEAM_TYPE)teamIndex;
        setAnimatorTrigger(_currentSelectTeam);

        if (_fixImage != null)
        {
            _fixImage.enabled = false;
        }

        if (_waitingText != null)
        {
            _waitingText.SetActive(true);
        }
            
        if (isSelectState)
        {
            _fsm.setState(STATE.SELECT);
            _fsm.execute();
        }
        else
        {
            _fsm.setState(STATE.WAIT);
            _fsm.execute();
        }
    }

    public void updateContents(MoveDirection moveDirection)   // GPTeamSelectPanel側から受け取る入力情報
	{
        if (! _fsm.isState(STATE.SELECT))
        {
            // 選択中以外は入力に反応しない
            return;
        }

        // Right picks red and left picks blue; picking the current team again returns without a
        // sound. Any other direction skips the switch and only re-fires the trigger for the
        // current team.
        switch (moveDirection)
        {
            case MoveDirection.Right: // 赤チームに変更
                if (_currentSelectTeam == TEAM_TYPE.RED)
                {
                    return;
                }
                
                _currentSelectTeam = TEAM_TYPE.RED;
                UIUtility.playUISE("SE_sys_cmn_02");
                break;

            case MoveDirection.Left: // 青チームに変更
                if (_currentSelectTeam == TEAM_TYPE.BLUE)
                {
                    return;
                }

                _currentSelectTeam = TEAM_TYPE.BLUE;
                UIUtility.playUISE("SE_sys_cmn_02");
                break;
        }

        setAnimatorTrigger(_currentSelectTeam);
    }

    public void onSubmit()  // GPTeamSelectPanel側から受け取る入力情報
    {
        // ステートが確定状態の時は何もしない
        if (_fsm.isState(STATE.FIX))
        {
            return;
        }

        // Invalid は確定出来ない
        if (_currentSelectTeam == TEAM_TYPE.INVALID)
        {
            UIUtility.playUISE("SE_sys_cmn_03");
            return;
        }

        // From SELECT this moves to FIX, whose entry notifies the panel.
        _fsm.next();
        _fsm.execute();
    }

    public void onCancel()  // GPTeamSelectPanel側から受け取る入力情報
    {
        // 待機中はキャンセルできない
        if (_fsm.isState(STATE.WAIT))
        {
            return;
        }

        _cancelRequest = true;
        // Steps back by one state index, relying on the wait, select, fix order in Start: FIX
        // returns to SELECT and keeps the team, while SELECT returns to WAIT, where exitSelect
        // sees _cancelRequest and calls onUnselect.
        _fsm.setState(_fsm.curStateIndex - 1);
        _fsm.execute();
    }

    public void setSelectState()   // GPTeamSelectPanel側から受け取る入力情報
    {
        // _cancelRequest is cleared on every entry, so a panel-forced switch out of SELECT does
        // not call onUnselect.
        _fsm.setState(STATE.SELECT);
        _fsm.execute();
    }

    public void setWaitState()  // GPTeamSelectPanel側から受け取る入力情報
    {
        _fsm.setState(STATE.WAIT);
        _fsm.execute();
    }

    public void setInvalidTeam()    // GPTeamSelectPanel側から受け取る入力情報
    {
        // Marks the slot as unassigned without changing state.
        _currentSelectTeam = TEAM_TYPE.INVALID;
        setAnimatorTrigger(_currentSelectTeam);
    }

    public int getTeamIndex()
    {
        // A plain cast of the enum, so INVALID is returned as its integer value as well.
        return (int)_currentSelectTeam;
    }

    public void setWaitingText(bool flag)
    {
        if (_waitingText != null)
        {
            _waitingText.SetActive(flag);
        }
    }

	private void Start()
	{
		// Registers the states in the order onCancel relies on; the animator is fetched
		// afterwards, so trigger calls made before this point leave the animator untouched.
		_fsm.init(3);
        STATE.WAIT      = _fsm.add(new FsmState("wait", entryWait,      null,   null));       // 待機中（チーム名等は表示しない）
		STATE.SELECT    = _fsm.add(new FsmState("select", entrySelect,  null,   exitSelect)); // チーム選択中（チーム名等の表示）
		STATE.FIX       = _fsm.add(new FsmState("fix", entryFix,        null,   exitFix));    // チーム選択完了し、確定した状態
		_fsm.execute();

        _teamSelectAnimator = GetComponent<Animator>();
    }

    private void entryWait(FsmSystem fsm)
    {
        // Waiting clears the team, so a later submit fails until a direction is chosen in SELECT.
        _currentSelectTeam = TEAM_TYPE.INVALID;
        setAnimatorTrigger(_currentSelectTeam);

        if (_arrows != null)
        {
            _arrows.SetActive(false);
        }

        _cancelRequest = false;
    }

    private void entrySelect(FsmSystem fsm)
    {
        if (_arrows != null)
        {
            _arrows.SetActive(true);
        }

        _cancelRequest = false;
    }

    private void exitSelect(FsmSystem fsm)
    {
        // Runs on every exit from SELECT, but only a cancel reports back to the panel.
        if (_cancelRequest)
        {
            onCancelSelectState();  // チーム選択中に戻った時の処理
        }
    }

    private void entryFix(FsmSystem fsm)
    {
        // Hides the arrows, shows the fix image and passes control on to the panel with this
        // selector's display index.
        if (_arrows != null)
        {
            _arrows.SetActive(false);
        }

        if (_fixImage != null)
        {
            _fixImage.enabled = true;
        }

        _cancelRequest = false;

        if (_selectPanel != null)
        {
            _selectPanel.setNextControlObj(_displayIndex);
        }
    }

    private void exitFix(FsmSystem fsm)
    {
        // Leaving FIX, through a cancel or a panel-forced state, restores the arrows and hides the
        // fix image.
        if (_arrows != null)
        {
            _arrows.SetActive(true);
        }

        if (_fixImage != null)
        {
            _fixImage.enabled = false;
        }
    }

    private void onCancelSelectState()
    {
        if (_selectPanel == null)
        {
            return;
        }
            
        _selectPanel.onUnselect(_displayIndex);
    }

    private void setAnimatorTrigger(TEAM_TYPE type)
    {
        // Does nothing until the Animator exists and is initialised; all three triggers are reset
        // before one is set so that no stale trigger fires later.
        if (_teamSelectAnimator == null || !_teamSelectAnimator.isInitialized)
        {
            return;
        }

        _teamSelectAnimator.ResetTrigger(SEARCH_TRIGGER);
        _teamSelectAnimator.ResetTrigger(BLUE_TRIGGER);
        _teamSelectAnimator.ResetTrigger(RED_TRIGGER);

        switch (type)
        {
            case TEAM_TYPE.INVALID:
                _teamSelectAnimator.SetTrigger(SEARCH_TRIGGER);
                _teamSelectAnimator.ResetTrigger(BLUE_TRIGGER);
                _teamSelectAnimator.ResetTrigger(RED_TRIGGER);

                // The searching image is shown only for INVALID, and the two team cases hide it.
                if (_searchImage != null && ! _searchImage.activeSelf)
                {
                    _searchImage.SetActive(true);
                }
                break;

            case TEAM_TYPE.BLUE:
                _teamSelectAnimator.SetTrigger(BLUE_TRIGGER);
                _teamSelectAnimator.ResetTrigger(SEARCH_TRIGGER);
                _teamSelectAnimator.ResetTrigger(RED_TRIGGER);

                if (_searchImage != null && _searchImage.activeSelf)
                {
                    _searchImage.SetActive(false);
                }
                break;

            case TEAM_TYPE.RED:
                _teamSelectAnimator.SetTrigger(RED_TRIGGER);
                _teamSelectAnimator.ResetTrigger(SEARCH_TRIGGER);
                _teamSelectAnimator.ResetTrigger(BLUE_TRIGGER);

                if (_searchImage != null && _searchImage.activeSelf)
                {
                    _searchImage.SetActive(false);
                }
                break;
        }
    }
}
