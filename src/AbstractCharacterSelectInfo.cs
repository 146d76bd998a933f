/*
 * Runs one player's slot on a character-select screen as a chain of steps: control type, team,
 * character, topknot category, topknot, then a fixed submit state. Input calls only set flags and
 * a direction. Update steps the FsmSystem once per frame. Each exec method reads those flags in a
 * fixed order, calls a next, back or changeDisp handler, and then clears the input with
 * resetInput, so each press is handled once. Entry methods set the arrows, scrollbar and grade
 * indicators for their step. Exit methods copy the current list selection into characterParam,
 * which holds the slot's result.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public abstract class AbstractCharacterSelectInfo : MonoBehaviour
{
	/// <summary>
	/// Sentinel for no controlling player. init only overwrites it when the control type is PLAYER,
	/// so other slots keep -1 unless the setter or unFix assigns one.
	/// </summary>
	public const int INVALID_PLAYER = -1;

	/// <summary>
	/// Fade used in entrySubmit to cut a voice that is still playing before a new one starts.
	/// </summary>
	private const float VOICE_FADE_TIME = 0.25f;
	/// <summary>
	/// Fade used by voiceFadeOut, which callers use to stop the selection voice from outside.
	/// </summary>
	private const float VOICE_FADE_DURATION = 0.5f;

	[SerializeField]
	private Animator _controlTypeAnimator = null;
	[SerializeField]
	private Animator _teamTypeAnimator = null;
	[SerializeField]
	private Animator _characterTypeAnimator = null;
	[SerializeField]
	private Animator _topknotTypeAnimator = null;
	[SerializeField]
	private Animator _topknotNameAnimator = null;

	[SerializeField]
	private ArrowAnimators _arrowAnimator = null;
	[SerializeField]
	private ArrowAnimators _gradeArrowAnimator = null;

	[SerializeField]
	private ControlTypeController _controlList = null;
	[SerializeField]
	private TeamSelectController _teamController = null;
	[SerializeField]
	private CharacterlistController _characterList = null;
	[SerializeField]
	private TopKnotlistController _topKnotList = null;
	[SerializeField]
	private GameObject _arrow = null;

	[SerializeField]
	private GameObject _gradeArrow = null;
	[SerializeField]
	private GameObject _gradeBG = null;
	[SerializeField]
	private CharacterSelectGradeIcon[] _gradeIcons = null;

	[SerializeField]
	private Scrollbar _scrollBar = null;

	/// <summary>
	/// Stepped once per frame from Update. The entry, exec and exit methods below are its per-state
	/// hooks.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();
	/// <summary>
	/// Result of the selection. Exit methods and changeDispControl write into it step by step, and
	/// nextFromControl can reset it to an empty slot.
	/// </summary>
	private MoveSceneParam.CharacterParam _characterParam = new MoveSceneParam.CharacterParam();
	private PlayerItemBase _playerItem = new PlayerItemBase();
	private MoveDirection _moveDirection = MoveDirection.None;
	/// <summary>
	/// Set by init only for PLAYER slots, by unFix, or through the public setter.
	/// </summary>
	private int _controlPlayer = INVALID_PLAYER;

	private int _voiceId = SoundManager.INVALID_ID;

	private bool _isFix = false;		// 選択が確定されているかどうか
	private bool _requestNext = false;	// 決定ボタン押された?
	protected bool _requestBack = false;	// 脱出ボタン押された?
	/// <summary>
	/// Gates getSelectedTeamId. When false, the team controller's value is ignored.
	/// </summary>
	private bool _isTeamBattle = false;

	public Animator controlTypeAnimator
	{
		get { return _controlTypeAnimator; }
	}

	public Animator teamTypeAnimator
	{
		get { return _teamTypeAnimator; }
	}

	public Animator characterTypeAnimator
	{
		get { return _characterTypeAnimator; }
	}

	public Animator topknotTypeAnimator
	{
		get { return _topknotTypeAnimator; }
	}

	public ControlTypeController controlList
	{
		get { return _controlList; }
	}

	public TeamSelectController teamController
	{
		get { return _teamController; }
	}

	public CharacterlistController characterList
	{
		get { return _characterList; }
	}

	public TopKnotlistController topKnotList
	{
		get { return _topKnotList; }
	}

	public MoveSceneParam.CharacterParam characterParam
	{
		get { return _characterParam; }
	}

	public PlayerItemBase playerItem
	{
		get { return _playerItem; }
	}

	public int controlPlayer
	{
		get { return _controlPlayer; }
		set { _controlPlayer = value; }
	}

	public bool isFix
	{
		get { return _isFix; }
	}

	protected FsmSystem fsm
	{
		get { return _fsm; }
	}

	protected GameObject arrow
	{
		get { return _arrow; }
	}

	protected MoveDirection moveDirection
	{
		get { return _moveDirection; }
	}

	protected bool isTeamBattle
	{
		get { return _isTeamBattle; }
		set { _isTeamBattle = value; }
	}

	/// <summary>
	/// Must run before the slot is used. It clears the fixed flag and initialises every assigned
	/// list for this player, passing playerIndex twice to the character list. It then hides the
	/// topknot indicators, arrow and scrollbar. When _gradeIcons is assigned, _topKnotList must be
	/// assigned too, because setActiveTopknotIndicators reads its currentGrade.
	/// </summary>
	public void init( ICharacterDataController charaController, ITopknotDataController topknotController, int playerIndex, BattleDef.CONTROL_TYPE controlType )
	{
		_isFix = false;
		if( controlType == BattleDef.CONTROL_TYPE.PLAYER )
		{
			_controlPlayer = playerIndex;
		}

		if( _controlList != null )
		{
			_controlList.init( controlType );
		}

		if( _teamController != null )
		{
			// 現状はチーム無しで固定
			_teamController.init( 0 , false );
		}

		if( _characterList != null )
		{
			_characterList.init( charaController, playerIndex , playerIndex );
		}

		if( _topKnotList != null )
		{
			_topKnotList.init( topknotController, playerIndex , 0 );
		}

		if( _playerItem != null )
		{
			_playerItem.init( PlayerController.createPlayerItem( PlayerController.SCENE_TYPE.BATTLE ) , 128 );
		}

		setActiveTopknotIndicators( false );

		if( _arrow != null )
		{
			_arrow.SetActive( false );
		}

		if( _scrollBar != null )
		{
			_scrollBar.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Preselects values for a slot. Only a PLAYER control type forces the control list and
	/// characterParam.controlType. Other types leave the control list as init left it, while the
	/// character and topknot lists are preselected in every case.
	/// </summary>
	public virtual void setInitValue( BattleDef.CONTROL_TYPE controlType, int charaListIndex, CharacterDataManager.TopKnotID topknotId )
	{
		if( controlType == BattleDef.CONTROL_TYPE.PLAYER )
		{
			if( _controlList != null )
			{
				_controlList.setSelectType( BattleDef.CONTROL_TYPE.PLAYER );
			}
			setCharacterControlType( BattleDef.CONTROL_TYPE.PLAYER );
		}
		if( characterList != null )
		{
			characterList.setSelectType( charaListIndex );
		}
		if( topKnotList != null )
		{
			topKnotList.setSelectType( topknotId );
		}
	}

	//
	// ボタン入力系
	//
	public void updateContents( MoveDirection direction )
	{
		_moveDirection = direction;
	}

	public void onSubmit()
	{
		_requestNext = true;
	}

	/// <summary>
	/// cancelIndex is ignored here. Any cancel just raises the back request for the next exec.
	/// </summary>
	public void onCancel( int cancelIndex = -1 )
	{
		_requestBack = true;
	}

	/// <summary>
	/// Reopens a fixed slot. The back request is consumed by whichever exec runs next; in the
	/// submit state, execSubmit passes it to backFromSubmit.
	/// </summary>
	public void unFix( int controlPlayerIndex )
	{
		_isFix = false;
		_requestBack = true;
		_controlPlayer = controlPlayerIndex;
	}

	/// <summary>
	/// Clears the fixed flag and restores the arrow, but does not change the FSM state.
	/// </summary>
	public virtual void resetState()
	{
		_isFix = false;

		if( _arrow != null )
		{
			_arrow.SetActive( true );
		}

		setActiveTopknotIndicators( false );
	}

	public void resetInput()
	{
		_requestBack = false;
		_requestNext = false;
		_moveDirection = MoveDirection.None;
	}

	public int getSelectedTeamId()
	{
		// Returns -1 when there is no team controller or this is not a team battle, even if a team
		// was set through setSelectedTeamId.
		if( _teamController == null || _isTeamBattle == false )
		{
			return -1;
		}

		return _teamController.getDataIndex();
	}

	public void setSelectedTeamId( int teamId )
	{
		if( _teamController == null )
		{
			return;
		}

		_teamController.reset( teamId );
	}

	public void setSelectedCharacterId()
	{
		if( _characterList != null )
		{
			_characterParam.characterId.set( _characterList.getSelectedCharaInfo() );
		}
	}

	public void setSelectedTopknotId()
	{
		if( _topKnotList != null )
		{
			_characterParam.topKnotId.set( _topKnotList.getSelectedTopKnotInfo() );
		}
	}

	public bool isPlayingVoice()
	{
		if( _voiceId == SoundManager.INVALID_ID )
		{
			return false;
		}
		// A voice counts as playing only while an id is held and SoundManager still reports it
		// playing.
		return SoundManager.getInstance().isPlaying( _voiceId );
	}

	public void voiceFadeOut()
	{
		var soundMgr = SoundManager.getInstance();
		// Only stops and forgets the id while the voice is still playing. A voice that has already
		// ended keeps its id stored.
		if( _voiceId != SoundManager.INVALID_ID && soundMgr.isPlaying( _voiceId ) )
		{
			soundMgr.stop( _voiceId , VOICE_FADE_DURATION );
			_voiceId = SoundManager.INVALID_ID;
		}
	}

	/// <summary>
	/// Animator parameter hashes, computed once, so lookups avoid hashing strings each time.
	/// </summary>
	protected struct ANIM
	{
		public static readonly int SUBMIT = Animator.StringToHash( "IsSubmit" );
		public static readonly int ACTIVE = Animator.StringToHash( "IsActive" );
	}

	//--------------
	// FSMシステム
	//--------------

	protected struct ABSTRACT_STATE
	{
		public const string TEAM_SELECT				= "team";				// チーム選択
		public const string CHARACTER_SELECT		= "character";			// キャラ選択
		public const string TOPKNOT_CATEGORY_SELECT	= "topKnotCategory";	// 着ぐるみカテゴリ選択
		public const string TOPKNOT_SELECT			= "topKnot";			// 着ぐるみ選択
		public const string EQUIPMENT_SELECT		= "epuipment";			// 装備選択
		public const string SUBMIT					= "submit";				// 決定状態
		public const string WAIT					= "wait";				// 待機状態
	}

	private void Update()
	{
		_fsm.execute();
	}

	/// <summary>
	/// Sets the state before marking the slot fixed; entrySubmit also sets _isFix when the state is
	/// entered.
	/// </summary>
	protected void goSubmitState()
	{
		_fsm.setState( ABSTRACT_STATE.SUBMIT );
		_isFix = true;
	}

	protected void setCharacterControlType( BattleDef.CONTROL_TYPE controlType )
	{
		_characterParam.controlType = controlType;
	}

	protected abstract void setActiveListText();

	protected virtual void entryControl( FsmSystem fsm )
	{
		setActiveListText();
		setActiveTopknotIndicators( false );
		if( _arrow != null )
		{
			_arrow.SetActive( true );
		}
		if( _scrollBar != null )
		{
			_scrollBar.gameObject.SetActive( false );
		}
		resetInput();
	}

	/// <summary>
	/// Left and right change the shown control type; up and down are ignored. Move, next and back
	/// are checked in that order, so if next and back arrive in the same frame, both handlers run.
	/// </summary>
	protected virtual FsmSystem.ACTION execControl( FsmSystem fsm )
	{
		if( _moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right )
		{
			changeDispControl();
		}
		
		if( _requestNext )
		{
			nextFromControl();
		}

		if( _requestBack )
		{
			backFromControl();
		}

		resetInput();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Commits the control type shown when the step is left, whichever way the step is left.
	/// </summary>
	protected virtual void exitControl( FsmSystem fsm )
	{
		if( _controlList != null )
		{
			_characterParam.controlType = _controlList.getSelectedType();
		}
	}

	protected virtual void entryTeam( FsmSystem fsm )
	{
		setActiveListText();
		if( _arrow != null )
		{
			_arrow.gameObject.SetActive( true );
		}
		setActiveTopknotIndicators( false );
		resetInput();
	}

	protected virtual FsmSystem.ACTION execTeam( FsmSystem fsm )
	{
		if( _moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right )
		{
			changeDispTeam();
		}

		if( _requestNext )
		{
			nextFromTeam();
		}

		if( _requestBack )
		{
			backFromTeam();
		}

		resetInput();

		return FsmSystem.ACTION.END;
	}

	protected virtual void exitTeam( FsmSystem fsm )
	{
	}

	protected virtual void entryCharacter( FsmSystem fsm )
	{
		setActiveListText();
		if( _arrow != null )
		{
			_arrow.gameObject.SetActive( true );
		}
		setActiveTopknotIndicators( false );

		if( _characterList != null )
		{
			// The scrollbar has one step fewer than the number of entries. For example, 5
			// characters give 4 steps.
			int scrollSteps = _characterList.getDataLength() - 1;
			setScrollBarSettings( _characterList.getDataIndex() , scrollSteps );
		}

		resetInput();
	}

	protected virtual FsmSystem.ACTION execCharacter( FsmSystem fsm )
	{
		if( _moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right )
		{
			changeDispCharacter();
		}

		// Unlike the control and team steps, back is checked before next here and in the later
		// steps.
		if( _requestBack )
		{
			backFromCharacter();
		}

		if( _requestNext )
		{
			nextFromCharacter();
		}

		resetInput();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Commits the highlighted character on leaving, both on moving forward and on going back to
	/// WAIT.
	/// </summary>
	protected void exitCharacter( FsmSystem fsm )
	{
		setSelectedCharacterId();
	}

	protected virtual void entryTopKnotCategory( FsmSystem fsm )
	{
		setActiveListText();
		if( _topKnotList != null )
		{
			_topKnotList.setCurrentCategoryText();
		}
		if( _topknotNameAnimator != null )
		{
			UIUtility.setActive( _topknotNameAnimator , true );
		}
		if( _arrow != null )
		{
			_arrow.SetActive( true );
		}
		if( _scrollBar != null )
		{
			_scrollBar.gameObject.SetActive( false );
		}
		setActiveTopknotIndicators( false );
		resetInput();
	}

	protected FsmSystem.ACTION execTopKnotCategory( FsmSystem fsm )
	{
		if( _moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right )
		{
			changeDispTopknotCategory();
		}

		if( _requestBack )
		{
			backFromTopknotCategory();
		}

		if( _requestNext )
		{
			nextFromTopknotCategory();
		}

		resetInput();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Rebuilds the topknot list for the category chosen, so the topknot step starts from that
	/// category's entries.
	/// </summary>
	protected void exitTopKnotCategory( FsmSystem fsm )
	{
		if( _topKnotList == null )
		{
			return;
		}

		int categoryId = _topKnotList.getCategoryId();
		_topKnotList.initCategoryTopKnot( categoryId );
	}

	/// <summary>
	/// The topknot step swaps the left/right arrow for the grade indicators and shows the chosen
	/// topknot's name in place of the category text.
	/// </summary>
	protected virtual void entryTopKnot( FsmSystem fsm )
	{
		setActiveListText();
		if( _topknotNameAnimator != null )
		{
			UIUtility.setActive( _topknotNameAnimator , false );
		}
		if( _topKnotList != null )
		{
			TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = _topKnotList.getSelectedTopKnotInfo();
			if( topKnotInfo != null )
			{
				_topKnotList.setCurrentText( topKnotInfo.topKnotName );
			}
		}
		if( _arrow != null )
		{
			_arrow.SetActive( false );
		}
		if( _scrollBar != null )
		{
			_scrollBar.gameObject.SetActive( false );
		}

		setActiveTopknotIndicators( true );

		resetInput();
	}

	protected FsmSystem.ACTION execTopKnot( FsmSystem fsm )
	{
		if( _moveDirection == MoveDirection.Left || _moveDirection == MoveDirection.Right )
		{
			changeDispTopknot();
		}

		if( _requestBack )
		{
			backFromTopknot();
		}

		if( _requestNext )
		{
			nextFromTopknot();
		}

		resetInput();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Commits the highlighted topknot when this step is left, including when the player goes back
	/// to the category step.
	/// </summary>
	protected void exitTopKnot( FsmSystem fsm )
	{
		if( _topKnotList == null )
		{
			return;
		}

		_characterParam.topKnotId.set( _topKnotList.getSelectedTopKnotInfo() );
	}

	/// <summary>
	/// Marks the slot fixed and hides the step's UI. For COM and PLAYER slots it plays a random
	/// selection voice of the chosen character; other control types stay silent.
	/// </summary>
	protected virtual void entrySubmit( FsmSystem fsm )
	{
		setActiveListText();
		if( _arrow != null )
		{
			_arrow.SetActive( false );
		}
		if( _topknotNameAnimator != null )
		{
			UIUtility.setActive( _topknotNameAnimator , false );
		}

		setActiveTopknotIndicators( false );

		resetInput();

		_isFix = true;

		if( _scrollBar != null )
		{
			_scrollBar.gameObject.SetActive( false );
		}

		// 選択時のボイス再生
		switch( _characterParam.controlType )
		{
		case BattleDef.CONTROL_TYPE.COM:
		case BattleDef.CONTROL_TYPE.PLAYER:
			// 音が残っていたら止める
			if( _voiceId != SoundManager.INVALID_ID )
			{
				SoundManager.getInstance().stop( _voiceId , VOICE_FADE_TIME );
				_voiceId = SoundManager.INVALID_ID;
			}

			// ボイス再生
			CharacterInfoDataTable.CharacterInfoData charaInfo = _characterList.getSelectedCharaInfo();
			if( charaInfo != null )
			{
				CharacterVoiceDataTable.CharacterVoiceData voiceTable = CharacterDataManager.getInstance().characterVoices.findByCharKey( charaInfo.charKey );
				if( voiceTable != null && voiceTable.select != null && voiceTable.select.Length > 0 )
				{
					_voiceId = SoundManager.getInstance().playRandom( voiceTable.select , -1f );
				}
			}
			break;
		}
	}

	protected virtual FsmSystem.ACTION execSubmit( FsmSystem fsm )
	{
		if( _requestBack )
		{
			backFromSubmit();
		}

		resetInput();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Leaving the submit state, for example after unFix, always un-fixes the slot.
	/// </summary>
	protected virtual void exitSubmit( FsmSystem fsm )
	{
		_isFix = false;
	}

	//
	// 矢印の色替え
	//

	protected void activeArrowAnimator()
	{
		if( _arrowAnimator != null )
		{
			_arrowAnimator.activeArrowAnimation( _moveDirection );
		}
	}

	protected void activeGradeArrowAnimator()
	{
		if( _gradeArrowAnimator != null )
		{
			_gradeArrowAnimator.activeArrowAnimation( _moveDirection );
		}
	}

	//
	// ボタン操作
	//

	//
	// 決定ボタン
	//
	protected virtual void nextFromControl()
	{
		// The confirm sound plays even when no control list is assigned.
		UIUtility.playUISE( "SE_sys_cmn_00" );
		if( _controlList == null )
		{
			return;
		}

		// The control type is compared by its integer value. Value 0 empties the slot (no control,
		// invalid character and topknot, status 0) and submits at once. Any other type moves on
		// with _fsm.next().
		int selectIndex = (int)_controlList.getSelectedType();
		switch( selectIndex )
		{
		case 0:
			_characterParam.controlType = BattleDef.CONTROL_TYPE.NONE;
			_characterParam.characterId = CharacterDataManager.CharacterID.INVALID_ID;
			_characterParam.topKnotId = CharacterDataManager.TopKnotID.INVALID_ID;
			_characterParam.statusId = 0;

			goSubmitState();
			break;
		default:
			_fsm.next();
			break;
		}
	}

	protected virtual void backFromControl()
	{
	}

	protected virtual void changeDispControl()
	{
		UIUtility.playUISE( "SE_sys_cmn_02" );
		if( _controlList == null )
		{
			return;
		}

		// Moves the control selection, then copies it into characterParam so the result follows
		// what is shown.
		_controlList.updateContents( _moveDirection );
		_characterParam.controlType = _controlList.getSelectedType();

		activeArrowAnimator();
	}

	protected virtual void nextFromTeam()
	{
	}

	protected virtual void backFromTeam()
	{
	}

	protected virtual void changeDispTeam()
	{
	}

	//
	// 決定ボタン
	//
	protected virtual void nextFromCharacter()
	{
		UIUtility.playUISE( "SE_sys_cmn_00" );
		// Character confirm always goes to the topknot category step.
		_fsm.setState( ABSTRACT_STATE.TOPKNOT_CATEGORY_SELECT );
	}

	protected virtual void backFromCharacter()
	{
		UIUtility.playUISE( "SE_sys_cmn_01" );
		// Backing out of character selection goes to WAIT.
		_fsm.setState( ABSTRACT_STATE.WAIT );
	}

	protected virtual void changeDispCharacter()
	{
		UIUtility.playUISE( "SE_sys_cmn_02" );
		if( _characterList == null )
		{
			return;
		}

		_characterList.updateContents( _moveDirection );

		activeArrowAnimator();

		// Recomputes the scrollbar so its thumb follows the new character index.
		setScrollBarSettings( _characterList.getDataIndex() , _characterList.getDataLength() - 1 );
	}

	protected virtual void nextFromTopknotCategory()
	{
		UIUtility.playUISE( "SE_sys_cmn_00" );
		// When getCategoryId returns -1, the highlighted topknot (if any) is committed here and
		// the slot submits directly, skipping TOPKNOT_SELECT. Otherwise the topknot step follows.
		if( _topKnotList != null && _topKnotList.getCategoryId() == -1 )
		{
			TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = _topKnotList.getSelectedTopKnotInfo();
			if( topKnotInfo != null )
			{
				_characterParam.topKnotId.set( topKnotInfo );
			}
			goSubmitState();
		}
		else
		{
			_fsm.setState( ABSTRACT_STATE.TOPKNOT_SELECT );
		}
	}

	protected virtual void backFromTopknotCategory()
	{
		UIUtility.playUISE( "SE_sys_cmn_01" );
		_fsm.setState( ABSTRACT_STATE.CHARACTER_SELECT );
	}

	protected virtual void changeDispTopknotCategory()
	{
		UIUtility.playUISE( "SE_sys_cmn_02" );
		if( _topKnotList == null )
		{
			return;
		}

		_topKnotList.updateTopKnotCategory( _moveDirection );

		activeArrowAnimator();

		// Reloads the topknot entries after each category change, so the list always matches the
		// shown category.
		int categoryId = _topKnotList.getCategoryId();
		_topKnotList.initCategoryTopKnot( categoryId );
	}

	protected virtual void nextFromTopknot()
	{
		UIUtility.playUISE( "SE_sys_cmn_00" );
		goSubmitState();
	}

	protected virtual void backFromTopknot()
	{
		UIUtility.playUISE( "SE_sys_cmn_01" );
		_fsm.setState( ABSTRACT_STATE.TOPKNOT_CATEGORY_SELECT );
	}

	protected virtual void changeDispTopknot()
	{
		UIUtility.playUISE( "SE_sys_cmn_02" );
		if( _topKnotList == null )
		{
			return;
		}

		// Grades are 1-based while icons are 0-based, so grade g uses _gradeIcons[g-1]. For
		// example, a move from grade 2 to grade 3 unselects icon 1 and selects icon 2. If either
		// index is out of range, for example grade 0, no icon changes.
		int prevGrade = _topKnotList.currentGrade;

		_topKnotList.updateTopKnot( _moveDirection );

		activeGradeArrowAnimator();

		int grade = _topKnotList.currentGrade;
		if( _gradeIcons != null &&
			ArrayExtension.isValidIndex( _gradeIcons , prevGrade - 1 ) &&
			ArrayExtension.isValidIndex( _gradeIcons , grade - 1 )
			)
		{
			CharacterSelectGradeIcon prevGradeIcon = _gradeIcons[ prevGrade - 1 ];
			CharacterSelectGradeIcon grageIcon = _gradeIcons[ grade - 1 ];

			if( prevGradeIcon != null )
			{
				prevGradeIcon.unSelected();
			}

			if( grageIcon != null )
			{
				grageIcon.selected();
			}
		}
	}

	protected virtual void backFromSubmit()
	{
		UIUtility.playUISE( "SE_sys_cmn_01" );
	}

	/// <summary>
	/// true shows the grade arrow, background and icons and refreshes each icon from the topknot
	/// list; false only hides them.
	/// </summary>
	protected void setActiveTopknotIndicators( bool isTopknotSelect )
	{
		if( _gradeArrow != null )
		{
			_gradeArrow.SetActive( isTopknotSelect );
		}
		if( _gradeBG != null )
		{
			_gradeBG.SetActive( isTopknotSelect );
		}

		if( _gradeIcons != null )
		{
			int selectedGrade = _topKnotList.currentGrade;
			for( int i = 0 ; i < _gradeIcons.Length ; i++ )
			{
				CharacterSelectGradeIcon gradeIcon = _gradeIcons[ i ];
				if( gradeIcon == null )
				{
					continue;
				}

				gradeIcon.gameObject.SetActive( isTopknotSelect );

				if( isTopknotSelect == false )
				{
					continue;
				}

				// Icon i stands for grade i+1. Each icon shows whether its grade is usable and
				// whether it is the current grade.
				int grade = getTopknotGradeId( i );

				bool isUsableGrade = _topKnotList.isUsableGrade( grade );
				gradeIcon.setOwnState( isUsableGrade );

				if( selectedGrade == grade )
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
	/// スクロールバーの大きさと現在位置の更新をする
	/// </summary>
	private void setScrollBarSettings( int selectedIndex , int scrollSteps )
	{
		if( _scrollBar == null )
		{
			return;
		}

		if( _scrollBar.gameObject.activeInHierarchy == false )
		{
			_scrollBar.gameObject.SetActive( true );
		}

		// Thumb size is 1/(steps+1) and position is index/steps. For example, 5 entries give 4
		// steps, so size 0.2, and index 2 gives value 0.5. With a single entry, steps is 0 and
		// safeDivide receives 0 as the position's fallback.
		_scrollBar.size = MathUtility.safeDivide( 1.0f , scrollSteps + 1.0f , 1.0f );
		float scrollPos = MathUtility.safeDivide( (float)selectedIndex , scrollSteps , 0.0f );
		_scrollBar.value = scrollPos;
	}

	/// <summary>
	/// Maps a 0-based icon index to a 1-based grade id, matching the grade-1 indexing in
	/// changeDispTopknot.
	/// </summary>
	private int getTopknotGradeId( int index )
	{
		return index + 1;
	}
}
