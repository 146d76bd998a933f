/*
 * Drives the team-select screen of a networked game for up to six display rows, each one a
 * GPNetworkTeamSelector. Outside code calls init first, then the connect, disconnect, name and
 * host-icon setters as players arrive or leave. setStationPlayerDisplayIndex marks which rows
 * mirror a station host's row. A five-state machine built in Awake polls per-row controller input:
 * main handles team picking and cancelling, all-fix is entered once every shown row is fixed with
 * an even blue/red split, and dialog waits while a dialog is open. Entering and leaving all-fix
 * slides rows vertically between their layout positions and per-team slots over MOVE_TIME, driven
 * from Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using gu3.Extensions;
using madmin.table;
using UnityEngine.EventSystems;

public class GPNetworkTeamSelectPanel : PanelButtonSelector
{
    /// <summary>
    /// Scene anchors for one blue slot and one red slot. reset shows only the first _maxPlayer / 2
    /// pairs, and entryAllFix moves fixed rows onto them.
    /// </summary>
    [Serializable]
    struct FixTransformPair
    {
        public Transform blueTeamTransform;
        public Transform redTeamTransform;
    }

    /// <summary>
    /// Holds the indices returned by fsm.add in Awake; each field stays zero until Awake runs.
    /// </summary>
    private struct State
    {
        public int CLOSE;
        public int OPEN;
        public int MAIN;
        public int All_FIX;
        public int DIALOG;
    }

    private State STATE;

    /// <summary>
    /// Marks "no row". It is also returned by getTeamIndex for a missing row, and onSubmit compares
    /// team indices against it.
    /// </summary>
    public const int INVALID_DISPLAY_INDEX = -1;

    /// <summary>
    /// Seconds a row slide takes; Update counts _elapsedTime down from this value.
    /// </summary>
    private const float MOVE_TIME = 0.1f;

    [SerializeField]
    GPNetworkTeamSelector[] _teamSelectors;

    [SerializeField]
    uGUITextCustom[] _playerNames;

    [SerializeField]
    ReadyUIInputController _uiControllerManager;

    [SerializeField]
    GameObject[] _hostIcons;

    [SerializeField]
    private VerticalLayoutGroup _layout;

    [SerializeField]
    private GameObject _inviteButton;

    /// <summary>
    /// Indexed by slot order within a team, not by display row.
    /// </summary>
    [SerializeField]
    FixTransformPair[] _fixTransforms = new FixTransformPair[3];

    private ReadyUIInputController.IControllerSet _controllerSet;
    private AbstractGPNetworkReadyUI _ui;

    /// <summary>
    /// Number of rows in play. It also sets the team size as _maxPlayer / 2, so 6 means three per
    /// team.
    /// </summary>
    private int _maxPlayer = 6;
    /// <summary>
    /// Display row whose team and fix state teamCopy copies during each main-state frame.
    /// </summary>
    private int _stationHostDisplayIndex = INVALID_DISPLAY_INDEX;
    /// <summary>
    /// Rows that mirror the station host row. Entries equal to INVALID_DISPLAY_INDEX are skipped by
    /// teamCopy and never match in connectStationPlayer.
    /// </summary>
    private int[] _stationHostTeamSelectorInfoCopyToDisplayIndices = new int[]{ INVALID_DISPLAY_INDEX, INVALID_DISPLAY_INDEX, INVALID_DISPLAY_INDEX };


    /// <summary>
    /// Set once entryAllFix has captured layout positions. reset clears it, so the positions are
    /// captured again after the layout is re-enabled.
    /// </summary>
    private bool _isSetDefaultPos;
    /// <summary>
    /// Time left in the current slide; zero means no slide is running.
    /// </summary>
    private float _elapsedTime = 0f;
    /// <summary>
    /// Layout position of each display row, restored when all-fix is left for main. Both position
    /// arrays assume at most six rows.
    /// </summary>
    private Vector3[] _defaultPositions = new Vector3[6];
    private Vector3[] _targetPositions = new Vector3[6];
    /// <summary>
    /// True when all-fix is being left for main, which tells exitAllFix to slide rows back.
    /// </summary>
    private bool _backFromAllFix;

    /// <summary>
    /// _maxPlayer is set before reset runs, so the rows shown by reset follow playerNum.
    /// </summary>
    public void init( AbstractGPNetworkReadyUI ui, int playerNum )
    {
        _ui = ui;

        _maxPlayer = playerNum;
        reset();

        setPlayerNum( playerNum );

        if( _playerNames != null )
        {
            var gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
            var localeCode = LocaleManager.getLanguageCode();
            // The loop stops at _maxPlayer and reads playerParams at the same index, so row i
            // shows player i's stored name.
            for( int index = 0; index < _maxPlayer; index++ )
            {
                if( !_playerNames.isValidIndex( index ) )
                    continue;

                var textCustom = _playerNames[ index ];
                if( textCustom == null )
                    continue;

                UIUtility.setLocaleName( textCustom, index, gsm.param.multiplayParam.playerParams[ index ].playerName, localeCode, SingletonBase<LocaleManager>.getInstance() );
            }
        }

        if( _uiControllerManager != null )
        {
            // Per-row input, queried by display index in the state handlers. Until it is set,
            // execMain and execAllFix only run their state checks.
            _controllerSet = _uiControllerManager.getDisplayControllerSet();
        }

        if( _inviteButton != null )
        { 
            _inviteButton.SetActive( false ); 
        }
    }

    public override void show(PanelButtonSelector prevPanel)
    {
        base.show(prevPanel);

        if( _ui != null )
        {
            // If a dialog is already open when the panel is shown, the panel starts in dialog
            // state, so no row reacts until the dialog closes.
            if( _ui.isOpenAnyDialog )
            {
                fsm.setState( STATE.DIALOG );
            }
        }
    }

    /// <summary>
    /// Returns every row to wait with no team and no fix, and shows only the team slots that are
    /// needed. The layout is enabled again because entryAllFix turned it off to move rows by hand.
    /// </summary>
    public void reset()
    {
        if( _uiControllerManager != null )
        {
            _uiControllerManager.reset();
        }

        if( _teamSelectors == null )
            return;

        if( _layout != null )
        {
            _layout.enabled = true;
        }

        _isSetDefaultPos = false;

        for( int teamSelectorIndex = 0; teamSelectorIndex < _teamSelectors.Length; teamSelectorIndex++ )
        {
            var teamSelector = _teamSelectors[ teamSelectorIndex ];
            if( teamSelector == null )
                continue;

            teamSelector.init( INVALID_DISPLAY_INDEX, false );
        }



        if( _fixTransforms != null )
        {
            //人数
            int teamNum = _maxPlayer / 2;

            // Example: with _maxPlayer 4, pairs 0 and 1 are shown and pair 2 is hidden; with 6,
            // all three are shown.
            for( int transformPairIndex = 0; transformPairIndex < teamNum; transformPairIndex++ )
            {
                if( !_fixTransforms.isValidIndex( transformPairIndex ) )
                    continue;

                Transform blueTeam = _fixTransforms[ transformPairIndex ].blueTeamTransform;
                Transform redTeam = _fixTransforms[ transformPairIndex ].redTeamTransform;

                if( blueTeam != null )
                {
                    blueTeam.gameObject.SetActive( true );
                }

                if( redTeam != null )
                {
                    redTeam.gameObject.SetActive( true );
                }
            }

            // Every pair from teamNum to the end is hidden, so no unused slot stays visible from
            // an earlier, larger room.
            for( int transformPairIndex = teamNum; transformPairIndex < _fixTransforms.Length; transformPairIndex++ )
            {
                Transform blueTeam = _fixTransforms[ transformPairIndex ].blueTeamTransform;
                Transform redTeam = _fixTransforms[ transformPairIndex ].redTeamTransform;

                if( blueTeam != null )
                {
                    blueTeam.gameObject.SetActive( false );
                }

                if( redTeam != null )
                {
                    redTeam.gameObject.SetActive( false );
                }
            }
        }

    }

    /// <summary>
    /// Shows rows below playerNum and hides the rest; for example, 4 shows rows 0 to 3.
    /// </summary>
    public void setPlayerNum( int playerNum )
    {
        _maxPlayer = playerNum;

        if( _teamSelectors == null )
            return;

        for( int index = 0; index < _teamSelectors.Length; index++ )
        {
            var teamSelector = _teamSelectors[ index ];
            if( teamSelector == null )
                continue;

            teamSelector.gameObject.SetActive( index < _maxPlayer );
        }
    }


    /// <summary>
    /// Only a row that is still waiting takes a station player, so a repeat call for an occupied
    /// row changes nothing. Rows listed as mirrors of the station host get no controller and go
    /// passive, since teamCopy drives them. Other rows are bound to the controller and become
    /// selectable.
    /// </summary>
    public void connectStationPlayer( int controllerIndex, int displayIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team )
    {
        if( !_teamSelectors.isValidIndex( displayIndex ) )
            return;

        var teamSelector = _teamSelectors[ displayIndex ];

        if( teamSelector == null )
            return;

        if( !teamSelector.isWait )
            return;

        teamSelector.setTeam( team );

        bool isTeamCopyHost = false;

        for( int arrayIndex = 0; arrayIndex < _stationHostTeamSelectorInfoCopyToDisplayIndices.Length; arrayIndex++ )
        {
            if( _stationHostTeamSelectorInfoCopyToDisplayIndices[ arrayIndex ] == displayIndex )
            {
                isTeamCopyHost = true;
                break;
            }
        }

        if( !isTeamCopyHost )
        {
            if( _uiControllerManager != null )
            {
                _uiControllerManager.conectDisplay( controllerIndex, displayIndex );
            }

            teamSelector.setSelectState();
        }
        else
        {
            teamSelector.setPassiveState();
        }
    }

    /// <summary>
    /// Remote players are only displayed: the row gets the team and goes passive, with no
    /// controller bound.
    /// </summary>
    public void connectNetPlayer( int displayIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team )
    {
        if( !_teamSelectors.isValidIndex( displayIndex ) )
            return;

        var teamSelector = _teamSelectors[ displayIndex ];

        if( teamSelector != null )
        {
            teamSelector.setTeam( team );
            teamSelector.setPassiveState();
        }
    }

    /// <summary>
    /// Unbinds the controller first, even when displayIndex is out of range. Then it puts the row
    /// back in wait, which clears its fix and team.
    /// </summary>
    public void disconnect( int displayIndex, int controllerIndex = -1 )
    {
        if( _uiControllerManager != null )
        {
            _uiControllerManager.disconectDisplay( controllerIndex, displayIndex );
        }

        if( !_teamSelectors.isValidIndex( displayIndex ) )
            return;

        var teamSelector = _teamSelectors[ displayIndex ];
        if( teamSelector != null )
        {
            teamSelector.setWaitState();
        }
    }

    public void setTeam( int displayIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team )
    {
        if( !_teamSelectors.isValidIndex( displayIndex ) )
            return;

        var teamSelector = _teamSelectors[ displayIndex ];
        if( teamSelector != null )
        {
            teamSelector.setTeam( team );
        }
    }

    /// <summary>
    /// Returns the row's team as an int, or INVALID_DISPLAY_INDEX when the row is missing.
    /// </summary>
    public int getTeamIndex( int displayIndex )
    {
        if( !_teamSelectors.isValidIndex( displayIndex ) )
            return INVALID_DISPLAY_INDEX;

        var teamSelector = _teamSelectors[ displayIndex ];

        if( teamSelector == null )
            return INVALID_DISPLAY_INDEX;

        return teamSelector.getTeamIndex();
    }

    public void setFix( int displayIndex, bool isFix )
    {
        if( !_teamSelectors.isValidIndex( displayIndex ) )
            return;

        var teamSelector = _teamSelectors[ displayIndex ];
        if( teamSelector != null )
        {
            teamSelector.setFix( isFix );
        }
    }

    public bool getFix( int displayIndex )
    {
        if( !_teamSelectors.isValidIndex( displayIndex ) )
            return false;

        var teamSelector = _teamSelectors[ displayIndex ];
        if( teamSelector != null )
        {
            return teamSelector.isFix;
        }

        return false;
    }

    /// <summary>
    /// Element 0 becomes the host row; element i, for i of 1 or more, is stored at copy slot i, and
    /// slots from the array length onward are reset. Example: [2, 3, 4] gives host 2, slot 1 = 3
    /// and slot 2 = 4; a later [5] sets host 5 and clears slots 1 and 2. Elements past the copy
    /// array's length are dropped.
    /// </summary>
    public void setStationPlayerDisplayIndex( int[] displayIndices )
    {
        if( displayIndices == null )
            return;

        int displayIndicesLength =  displayIndices.Length;

        for( int arrayIndex = 0; arrayIndex < displayIndicesLength; arrayIndex++ )
        {
            int displayIndex = displayIndices[ arrayIndex ];
            int copyToTeamSelectorIndex = arrayIndex; 

            if( arrayIndex == 0 )
            {
                _stationHostDisplayIndex = displayIndex;
            }
            else if( _stationHostTeamSelectorInfoCopyToDisplayIndices.isValidIndex( copyToTeamSelectorIndex ) )
            {
                _stationHostTeamSelectorInfoCopyToDisplayIndices[ copyToTeamSelectorIndex ] = displayIndex;
            }
        }

        for( int arrayIndex = displayIndicesLength; arrayIndex < _stationHostTeamSelectorInfoCopyToDisplayIndices.Length; arrayIndex++ )
        {
            _stationHostTeamSelectorInfoCopyToDisplayIndices[ arrayIndex ] = INVALID_DISPLAY_INDEX;
        }
    }

    public void setPlayerName( int playerIndex, string playerName, string localeKey )
    {
        if( _teamSelectors != null )
        {
            if( _teamSelectors.isValidIndex( playerIndex ) )
            {
                var team =  _teamSelectors[ playerIndex ];
                if( team != null )
                {
                    // An empty or null name counts as a row still waiting, so its search icon is
                    // shown; a named row hides the icon.
                    team.setControllerJoin( string.IsNullOrEmpty( playerName ) );
                }
            }
        }

        if( _playerNames == null )
            return;

        if( !_playerNames.isValidIndex( playerIndex ) )
            return;

        var playerNameText = _playerNames[ playerIndex ];
        if( playerNameText == null )
            return;

        // The font is chosen by localeKey before the text is set, so the name renders in that
        // language's system font.
        var font = SingletonBase<LocaleManager>.getInstance().getSystemFont( localeKey );
        playerNameText.setSystemFont( font );
        playerNameText.text = playerName;
    }


    /// <summary>
    /// Writes each shown row's team index into the scene manager's player params at the same index,
    /// skipping missing rows.
    /// </summary>
    public void setTeamInfo()
    {
        if( _teamSelectors == null )
            return;

        var gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        //playerIndexは実際の最大プレイヤー人数。
        for( int playerIndex = 0; playerIndex < _maxPlayer; playerIndex++ )
        {
            if( !_teamSelectors.isValidIndex( playerIndex ) || _teamSelectors[ playerIndex ] == null )
                continue;

            int teamIndex = _teamSelectors[ playerIndex ].getTeamIndex();

            gsm.param.multiplayParam.playerParams[ playerIndex ].team = teamIndex;
        }
    }

    /// <summary>
    /// An index outside _hostIcons leaves every icon as it was. Otherwise only the icon at
    /// displayIndex is left active.
    /// </summary>
    public void setHostIcon( int displayIndex )
    {
        if( _hostIcons == null )
            return;

        if( !_hostIcons.isValidIndex( displayIndex ) )
            return;

        for( int hostIconIndex = 0; hostIconIndex < _hostIcons.Length; hostIconIndex++ )
        {
            GameObject hostIcon = _hostIcons[ hostIconIndex ];

            if( hostIcon == null )
                continue;

            hostIcon.SetActive( displayIndex == hostIconIndex );
        }
    }


    #region ButtonSelectorSystems

    /// <summary>
    /// Builds the panel's state machine. The STATE fields keep the returned indices, so the rest of
    /// the class never hard-codes them. Close has no callbacks, main has no exit, and dialog only
    /// polls.
    /// </summary>
    protected override void Awake()
    {
        fsm.init( 5 );

        STATE.CLOSE = fsm.add(new FsmState("close", null, null, null));

        STATE.OPEN = fsm.add(
            new FsmState("open", new FsmState.Entry(entryOpen), new FsmState.Execute(execOpen), new FsmState.Exit(exitOpen))
        );

        STATE.MAIN = fsm.add(
            new FsmState("main", new FsmState.Entry(entryMain), new FsmState.Execute(execMain), null)
        );

        STATE.All_FIX = fsm.add(
            new FsmState("allFix", new FsmState.Entry(entryAllFix), new FsmState.Execute(execAllFix), new FsmState.Exit(exitAllFix))
        );

        STATE.DIALOG = fsm.add(
            new FsmState("dialog", null, new FsmState.Execute(execDialog), null)
        );

        fsm.execute();
    }

    /// <summary>
    /// While a slide runs, each frame counts _elapsedTime down by the TimeAdapter delta and clamps
    /// it at zero. The last frame therefore uses a lerp factor of 1, and rows land exactly on their
    /// targets.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if( _elapsedTime <= 0 )
            return;

        _elapsedTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

        if( _elapsedTime <= 0f )
        {
            _elapsedTime = 0f;
        }

        setTeamSelectorPositions();
    }

    private void setTeamSelectorPositions()
    {
        if( _teamSelectors == null )
            return;

        for( int index = 0; index < _teamSelectors.Length; index++ )
        {
            var selector = _teamSelectors[ index ];
            if( selector == null )
                continue;

            var position = selector.transform.position;
            // Only y moves. The factor grows from 0 toward 1 as time runs out, but each frame
            // lerps from the current position, so the motion eases out. For example, with 0.07 s
            // left the factor is 0.3, so a row 100 units away moves 30.
            position.y = Mathf.Lerp( position.y, _targetPositions[ index ].y, ( MOVE_TIME - _elapsedTime ) / MOVE_TIME );

            selector.transform.position = position;
        }
    }

    private void entryMain( FsmSystem fsm )
    {
    }

    /// <summary>
    /// Each frame it first leaves for all-fix as soon as every row is fixed and the teams are even,
    /// before any input or null check. After that, each of six rows gets its cursor moves, then
    /// either a submit (only if not yet fixed) or a cancel.
    /// </summary>
    private FsmSystem.ACTION execMain( FsmSystem fsm )
    {
        if( isAllPlayerFix() )
        {
            fsm.setState( STATE.All_FIX );
            return FsmSystem.ACTION.END;
        }

        if( _controllerSet == null )
            return FsmSystem.ACTION.END;

        if( _ui == null || _ui.isOpenAnyDialog )
            return FsmSystem.ACTION.END;

        bool isCancel = false;

        for( int index = 0; index < 6; index++ )
        {
            if( !_teamSelectors.isValidIndex( index ) )
                continue;

            var panel = _teamSelectors[ index ];

            if( panel == null )
                continue;


            updateCursorInput( index, panel );


            // 決定
            if( _controllerSet.isInputSubmit( index ) && !panel.isFix )
            {
                // A submit that would overfill the chosen team is refused with a sound instead of
                // fixing the row.
                if( canSetSelectedTeam( index ) )
                {
                    onSubmit( panel );
                }
                else
                {
                    UIUtility.playUISE( "SE_sys_cmn_03" );
                }
            }
            // キャンセル
            else if( _controllerSet.isInputCancel( index ) )
            {
                // onCancel returns true only for a row still in select state, and that leads to
                // the exit-room dialog below. A fixed row steps back to select instead.
                isCancel = onCancel( panel );
            }

            // Mirror rows are refreshed right after the host row's input is handled, within the
            // same frame.
            if( _stationHostDisplayIndex == index )
            {
                teamCopy();
            }
            
        }

        if( isCancel )
        {
            if( _ui != null )
            {
                _ui.showExitRoomDialog();

                // Switching to dialog state keeps every row from reacting until execDialog sees
                // the dialog closed.
                fsm.setState( STATE.DIALOG );
            }
        }
        
        
        return FsmSystem.ACTION.END;
    }



    /// <summary>
    /// The layout group is disabled so it does not overwrite positions set by hand. Default
    /// positions are captured only on the first entry after reset; later entries reuse them,
    /// because with the layout off the rows no longer sit at layout positions.
    /// </summary>
    private void entryAllFix( FsmSystem fsm )
    {
        if( _layout != null )
        {
            _layout.enabled = false;
        }

        if( !_isSetDefaultPos )
        {
            if( _defaultPositions != null )
            {
                for( int index = 0; index < _teamSelectors.Length; index++ )
                {
                    var selector = _teamSelectors[ index ];
                    if( selector == null )
                        continue;

                    if( _defaultPositions.isValidIndex( index ) )
                    {
                        _defaultPositions[ index ] = selector.transform.position;
                    }
                }

                _isSetDefaultPos = true;
            }
        }

        if( _ui != null )
        {
            _ui.showAnimatedNextArrow();
        }

        // Rows take team slots in display order. Example with teams blue, red, red, blue on rows 0
        // to 3: row 0 gets blue slot 0, row 1 red slot 0, row 2 red slot 1 and row 3 blue slot 1.
        // A row that finds no slot keeps its previous target.
        int blueIndex = 0;
        int redIndex = 0;
        for( int index = 0; index < _teamSelectors.Length; index++ )
        {
            var selector = _teamSelectors[ index ];
            if( selector == null )
                continue;

            switch( selector.getTeamIndex() )
            {
                case (int)MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                    if( _fixTransforms.isValidIndex( blueIndex ) && _fixTransforms[ blueIndex ].blueTeamTransform != null )
                    {
                        _targetPositions[ index ] = _fixTransforms[ blueIndex ].blueTeamTransform.position;
                        blueIndex++;
                    }
                    break;
                case (int)MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                    if( _fixTransforms.isValidIndex( redIndex ) && _fixTransforms[ redIndex ].redTeamTransform != null )
                    {
                        _targetPositions[ index ] = _fixTransforms[ redIndex ].redTeamTransform.position;
                        redIndex++;
                    }
                    break;
            }
        }

        // Starts the slide and clears the return flag, so a later exit slides back only if the
        // flag is set again.
        _elapsedTime = MOVE_TIME;
        _backFromAllFix = false;
    }

    /// <summary>
    /// The order of checks matters. A row that lost its fix sends the panel back to main first;
    /// then open dialogs block input; then any submit confirms and nothing else is read this frame.
    /// Only after that does a cancel on any row go to that row's onCancel and return to main.
    /// </summary>
    private FsmSystem.ACTION execAllFix( FsmSystem fsm )
    {
        if( _teamSelectors == null )
            return FsmSystem.ACTION.END;

        if( !isAllPlayerFix() )
        {
            _backFromAllFix = true;
            fsm.setState( STATE.MAIN );
            return FsmSystem.ACTION.END;
        }

        if( _ui == null || _ui.isOpenAnyDialog )
            return FsmSystem.ACTION.END;

        if( isGoNextSetting() )
            return FsmSystem.ACTION.END;

        if( _controllerSet == null )
            return FsmSystem.ACTION.END;

        bool isFix = false;
        for( int index = 0; index < 6; index++ )
        {
            if( !_teamSelectors.isValidIndex( index ) )
                continue;

            var panel = _teamSelectors[ index ];
            if( panel == null )
                continue;

            if( _controllerSet.isInputCancel( index ) )
            {
                onCancel( panel );
                isFix = true;
            }
        }

        if( isFix )
        {
            _backFromAllFix = true;
            fsm.setState( STATE.MAIN );
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Runs on every exit and always clears the go-next flag and the arrows. Rows slide back to
    /// their layout positions only when heading to main; the layout group stays disabled until
    /// reset.
    /// </summary>
    protected void exitAllFix( FsmSystem fsm )
    {
        if( _ui != null )
        {
            _ui.setGoNext( false );
            _ui.hideAllNextArrow();
        }

        if( !_backFromAllFix )
            return;

        if( _defaultPositions == null )
            return;

        for( int index = 0; index < _teamSelectors.Length; index++ )
        {
            if( !_defaultPositions.isValidIndex( index ) )
                continue;
            
            _targetPositions[ index ] = _defaultPositions[ index ];
        }

        _elapsedTime = MOVE_TIME;
    }



    /// <summary>
    /// Waits for every dialog to close, then resumes main, which rechecks all-fix first.
    /// </summary>
    private FsmSystem.ACTION execDialog( FsmSystem fsm)
    {
        if( _ui != null )
        {
            if( !_ui.isOpenAnyDialog )
            {
                fsm.setState( STATE.MAIN );
            }
        }

        return FsmSystem.ACTION.END;
    }

    #endregion

    /// <summary>
    /// Checks all six controllers without stopping at the first, so each submitting controller
    /// plays the submit sound and sets go-next.
    /// </summary>
    private bool isGoNextSetting()
    {
        if( _controllerSet == null )
            return false;

        bool goNext = false;
        for( int index = 0; index < 6; index++ )
        {
            if( _controllerSet.isInputSubmit( index ) )
            {
                if( _ui != null ) 
                {
                    _ui.playSubmitSE();

                    _ui.setGoNext( true );
                }

                goNext = true;
            }
        }

        return goNext;
    }


    /// <summary>
    /// Missing input or no movement does nothing. The selector itself ignores moves unless it is in
    /// select state.
    /// </summary>
    private void updateCursorInput( int displayIndex, GPNetworkTeamSelector teamSelector )
    {
        if( teamSelector == null || _controllerSet == null )
            return;

        MoveDirection moveDirection = _controllerSet.moveDirection( displayIndex );
            
        if( moveDirection == MoveDirection.None )
            return;

        teamSelector.updateContents( moveDirection );
    }

    /// <summary>
    /// Only the first _maxPlayer rows count, and missing rows are skipped. Every counted row must
    /// be fixed, and exactly _maxPlayer / 2 of them must be blue. For example, six rows need three
    /// blue; with five rows, integer division asks for two.
    /// </summary>
    bool isAllPlayerFix()
    {
        if( _teamSelectors == null )
            return false;

        //チームブルーにいる選択済みプレイヤー数をカウント。
        int blueTeamCount = 0;

        for( int index = 0; index < _teamSelectors.Length && index < _maxPlayer; index++ )
        {
            var selector = _teamSelectors[ index ];
            if( selector == null )
                continue;

            if( !selector.isFix ) //未選択があったら。
            {
                return false;
            }

            if( selector.getTeamIndex() == (int)MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE )
            {
                blueTeamCount++;
            }
        }

        if( blueTeamCount != ( _maxPlayer / 2 ) )
            return false;

        return true;
    }


    /// <summary>
    /// Counts the other fixed rows on the same team across the whole array, not only the first
    /// _maxPlayer. The submit is allowed while that count is below _maxPlayer / 2. Example with six
    /// players: two others fixed on blue gives 2 &lt; 3, so it is allowed; three gives 3, so it is
    /// refused.
    /// </summary>
    private bool canSetSelectedTeam( int checkIndex )
    {
         if( !_teamSelectors.isValidIndex( checkIndex ) )
            return false;



        var checkTeamSelector = _teamSelectors[ checkIndex ];

        if( checkTeamSelector == null )
            return false;

        // 選んだチームと同じチームのプレイヤーをカウント。
        int selectedTeamIndex = checkTeamSelector.getTeamIndex();
        int count = 0;


        for( int index = 0; index < _teamSelectors.Length; index++ )
        {
            if( index == checkIndex )
                continue;

            if( !_teamSelectors[ index ].isFix )
                continue;

            if( _teamSelectors[ index ].getTeamIndex() != selectedTeamIndex )
                continue;


            count++;
        }


        return count < _maxPlayer / 2;
    }

    /// <summary>
    /// Rejects a missing row or one with no team picked. Otherwise it lets the row's own onSubmit
    /// advance it, then plays the confirm sound.
    /// </summary>
    private void onSubmit( GPNetworkTeamSelector team )
    {
        if( team == null || team.getTeamIndex() == INVALID_DISPLAY_INDEX )
        { 
            UIUtility.playUISE( "SE_sys_cmn_03" );
            return;
        }

        team.onSubmit();

        UIUtility.playUISE( "SE_sys_cmn_00" );
    }

    /// <summary>
    /// The cancel sound plays even for a missing row. The return value passes the row's own answer
    /// through.
    /// </summary>
    private bool onCancel( GPNetworkTeamSelector team )
    {
        bool isCancel = false;

        if( team != null )
        {
            isCancel = team.onCancel();
        }

        UIUtility.playUISE( "SE_sys_cmn_01" );

        return isCancel;
    }

    /// <summary>
    /// Copies the host row's team index and fix flag onto each valid mirror row, so the mirrors fix
    /// and unfix together with the host and count toward isAllPlayerFix.
    /// </summary>
    private void teamCopy()
    {
        if( _teamSelectors == null && !_teamSelectors.isValidIndex(_stationHostDisplayIndex) )
        {
            return;
        }

        GPNetworkTeamSelector hostTeamSelector = _teamSelectors[ _stationHostDisplayIndex ];

        if( hostTeamSelector == null )
            return;
        
        for( int arrayIndex = 0; arrayIndex < _stationHostTeamSelectorInfoCopyToDisplayIndices.Length; arrayIndex++ ) 
        {
            int displayIndex = _stationHostTeamSelectorInfoCopyToDisplayIndices[ arrayIndex ];
            if( !_teamSelectors.isValidIndex( displayIndex ) )
                continue;

            GPNetworkTeamSelector guestTeamSelector = _teamSelectors[ displayIndex ];

            if( guestTeamSelector == null )
                continue;

            guestTeamSelector.setTeamIndex( hostTeamSelector.getTeamIndex() );
            guestTeamSelector.setFix( hostTeamSelector.isFix );
        }
    }
}
