/*
 * Runs one row of the team-select screen as a four-state machine: wait, select, fix and passive.
 * In select, left picks blue and right picks red; submit moves to fix, and cancel from fix steps
 * back to select. Each team change resets all animator triggers and then sets one, and also
 * toggles the search image, while the fix image follows the fix flag.
 */
using UnityEngine;
using UnityEngine.UI;
using gu3.Extensions;
using madmin.table;
using UnityEngine.EventSystems;

public class GPNetworkTeamSelector : MonoBehaviour 
{
    /// <summary>
    /// Holds the indices returned by _fsm.add in Awake.
    /// </summary>
    private struct State
    {
        public int WAIT;
        public int SELECT;
        public int FIX;
        public int PASSIVE;
    }

    private State STATE;

    [SerializeField]
    GameObject _arrows;

    [SerializeField]
    GameObject _searchImage;

    [SerializeField]
    private Image _fixImage;

    [SerializeField]
    public GameObject _searchIcon;

    /// <summary>
    /// Animator parameter hashes, computed once and shared by every row.
    /// </summary>
    private static readonly int SEARCH_TRIGGER = Animator.StringToHash( "isSearch" );
    private static readonly int RED_TRIGGER = Animator.StringToHash( "isRed" );
    private static readonly int BLUE_TRIGGER = Animator.StringToHash( "isBlue" );

    private Animator _teamSelectAnimator;

    private FsmSystem _fsm = new FsmSystem();

    /// <summary>
    /// Team shown on this row; INVALID means none has been picked yet.
    /// </summary>
    private MoveSceneParam.GPTeamParam.TEAM_TYPE _currentSelectTeam;

    private bool _isFix;


    public bool isFix
    {
        get { return _isFix; }
    }

    public bool isWait
    {
        get { return _fsm.isState(STATE.WAIT); }
    }

    /// <summary>
    /// Clears the team and the fix, then enters select or wait, running that state's entry.
    /// </summary>
    public void init( int teamIndex, bool isSelectState )
    {
        _currentSelectTeam = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        setAnimatorTrigger( _currentSelectTeam );

        setFix( false );

        if( isSelectState )
        {
            _fsm.setState( STATE.SELECT );
            _fsm.execute();
        }
        else
        {
            _fsm.setState( STATE.WAIT );
            _fsm.execute();
        }

    }

    /// <summary>
    /// Moves are ignored outside select. Pressing toward the team already shown returns before the
    /// sound and the animator update. Any other direction re-sends the trigger for the unchanged
    /// team.
    /// </summary>
    public void updateContents( MoveDirection moveDirection )
    {
        if( !_fsm.isState( STATE.SELECT ) )
            return;


        switch( moveDirection )
        {
            case MoveDirection.Right:
                if( _currentSelectTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.RED )
                    return;

                _currentSelectTeam = MoveSceneParam.GPTeamParam.TEAM_TYPE.RED;

                UIUtility.playUISE( "SE_sys_cmn_02" );

                break;

            case MoveDirection.Left:
                if( _currentSelectTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE )
                    return;

                _currentSelectTeam = MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE;

                UIUtility.playUISE( "SE_sys_cmn_02" );

                break;
        }

        setAnimatorTrigger( _currentSelectTeam );
    }

    /// <summary>
    /// With no team picked, the submit is refused with a sound. Otherwise _fsm.next() enters the
    /// following state; the panel calls this only for rows that are not fixed.
    /// </summary>
    public void onSubmit()
    {
        if( _fsm.isState(STATE.FIX) )
            return; 
            
        if( _currentSelectTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID )
        {
            UIUtility.playUISE( "SE_sys_cmn_03" );
            return; 
        }
        
        _fsm.next();
        _fsm.execute();
    }

    /// <summary>
    /// Returns true only in select, which the panel treats as a request to leave the room. In wait
    /// it does nothing. Other states move to the state index one below the current one, so fix
    /// returns to select through exitFix, which clears the fix.
    /// </summary>
    public bool onCancel() 
    {
        if( _fsm.isState( STATE.WAIT ) )
            return false;

        if( _fsm.isState( STATE.SELECT ) )
        {
            return true;
        }

        _fsm.setState( _fsm.curStateIndex - 1 );
        _fsm.execute();

        return false;
    }

    /// <summary>
    /// A row that is already waiting is left untouched. Otherwise the fix is cleared before
    /// entryWait resets the team to INVALID.
    /// </summary>
    public void setWaitState()
    {
        if( _fsm.isState( STATE.WAIT ) )
            return;

        setFix( false );

        _fsm.setState( STATE.WAIT );
        _fsm.execute();
    }

    public void setSelectState()
    {
        _fsm.setState( STATE.SELECT );
        _fsm.execute();
    }

    public void setPassiveState()
    {
        _fsm.setState( STATE.PASSIVE );
        _fsm.execute();
    }

    public int getTeamIndex()
    {
        return (int)_currentSelectTeam;
    }

    /// <summary>
    /// Looks up team in BattleDef.GP_TEAMS and stores the position where it is found as the team
    /// index. A team not in the table leaves the row unchanged. For example, if GP_TEAMS[1] equals
    /// (int)team, the index becomes 1.
    /// </summary>
    public void setTeam( MoveSceneParam.GPTeamParam.TEAM_TYPE team )
    {
        for( int index = 0; index < BattleDef.GP_TEAMS.Length; index++)
        {
            if( BattleDef.GP_TEAMS[ index ] == (int)team )
            {
                setTeamIndex( index );
                break;
            }
        }
    }

    /// <summary>
    /// Casts straight to TEAM_TYPE with no range check, then updates the animator.
    /// </summary>
    public void setTeamIndex( int teamIndex )
    {
        _currentSelectTeam = (MoveSceneParam.GPTeamParam.TEAM_TYPE)teamIndex;
        setAnimatorTrigger( _currentSelectTeam );
    }


    public void setFix( bool isFix )
    {
        _isFix = isFix;
        
        if( _fixImage != null )
        {
            _fixImage.enabled = isFix;
        }
    }

    /// <summary>
    /// Changes the search icon only when its state differs.
    /// </summary>
    public void setControllerJoin( bool isActive )
    {
        if( _searchIcon != null && _searchIcon.activeSelf != isActive )
        {
            _searchIcon.SetActive( isActive );
        }
    }
    

    /// <summary>
    /// _fsm.init(4) matches the four states added. setAnimatorTrigger returns early while there is
    /// no animator, so team changes made before GetComponent runs touch no animation.
    /// </summary>
    private void Awake()
    {
        _fsm.init( 4 );

        STATE.WAIT = _fsm.add(
            new FsmState("wait", new FsmState.Entry(entryWait), null, null)
        );

        STATE.SELECT = _fsm.add(
            new FsmState("select", new FsmState.Entry(entrySelect), null, null)
        );

        STATE.FIX = _fsm.add(
            new FsmState("fix", new FsmState.Entry(entryFix), null, new FsmState.Exit( exitFix ) )
        );

        STATE.PASSIVE = _fsm.add(
            new FsmState("passive", new FsmState.Entry(entryPassive), null, null)
        );

        _fsm.execute();

        _teamSelectAnimator = GetComponent<Animator>();
    }

    

    private void entryWait( FsmSystem fsm )
    {
        _currentSelectTeam = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        setAnimatorTrigger( _currentSelectTeam );

        if( _arrows != null )
        {
            _arrows.SetActive( false );
        }
    }

    private void entrySelect( FsmSystem fsm )
    {
        if( _arrows != null )
        {
            _arrows.SetActive( true );
        }
    }

    /// <summary>
    /// Arrows are hidden while the row is fixed and shown again by exitFix.
    /// </summary>
    private void entryFix( FsmSystem fsm )
    {
        if( _arrows != null )
        {
            _arrows.SetActive( false );
        }

        setFix( true );
    }

    private void exitFix( FsmSystem fsm )
    {
        if( _arrows != null )
        {
            _arrows.SetActive( true );
        }

        setFix( false );
    }

    private void entryPassive( FsmSystem fsm )
    {
        if( _arrows != null )
        {
            _arrows.SetActive( false );
        }
    }

    /// <summary>
    /// All three triggers are reset first, so at most one stays pending. A type outside the three
    /// cases leaves none set and the search image as it was.
    /// </summary>
    private void setAnimatorTrigger( MoveSceneParam.GPTeamParam.TEAM_TYPE type )
    {
        if( _teamSelectAnimator == null || !_teamSelectAnimator.isInitialized )
            return;

        _teamSelectAnimator.ResetTrigger( SEARCH_TRIGGER );
        _teamSelectAnimator.ResetTrigger( BLUE_TRIGGER );
        _teamSelectAnimator.ResetTrigger( RED_TRIGGER );

        switch( type )
        {
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID:
                _teamSelectAnimator.SetTrigger( SEARCH_TRIGGER );
                _teamSelectAnimator.ResetTrigger( BLUE_TRIGGER );
                _teamSelectAnimator.ResetTrigger( RED_TRIGGER );
                setSearchImages( true );
                break;

            case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                _teamSelectAnimator.SetTrigger( BLUE_TRIGGER );
                _teamSelectAnimator.ResetTrigger( SEARCH_TRIGGER );
                _teamSelectAnimator.ResetTrigger( RED_TRIGGER );
                setSearchImages( false );
                break;

            case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                _teamSelectAnimator.SetTrigger( RED_TRIGGER );
                _teamSelectAnimator.ResetTrigger( SEARCH_TRIGGER );
                _teamSelectAnimator.ResetTrigger( BLUE_TRIGGER );
                setSearchImages( false );
                break;

        }

    }

    /// <summary>
    /// Changes the search image only when its state differs.
    /// </summary>
    private void setSearchImages(bool isActive)
    {
        if( _searchImage != null && _searchImage.activeSelf != isActive )
        { 
            _searchImage.SetActive(isActive);
        }
    }

}
