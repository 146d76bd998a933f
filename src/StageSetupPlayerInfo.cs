/*
 * Drives one player's panel on the stage setup screen through a state machine: waiting to join,
 * choosing a character, choosing a topknot category and then a topknot, and submitting. Each entry
 * and exit hook calls the base implementation and then mirrors the state on the shared
 * CharacterSelectDialog: it rotates this player's character, switches join mode, and shows or
 * hides the submit objects for controlPlayer. A player-controlled panel starts in character
 * selection, and any other panel starts in WAIT. From WAIT, any input from that player moves it
 * into character selection. The second player can drop back to WAIT from character selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StageSetupPlayerInfo : AbstractCharacterSelectInfo
{
	/// <summary>
	/// Compared with controlPlayer in backFromCharacter. Index 0 asks for confirmation, index 1
	/// leaves the selection and returns to WAIT.
	/// </summary>
	private const int PLAYER1_INDEX = 0;
	private const int PLAYER2_INDEX = 1;

	[SerializeField]
	private	GameObject			_waitingText = null;

	/// <summary>
	/// Set in init. Many hooks check it for null before use, so a panel with no dialog still
	/// changes state but changes no dialog display.
	/// </summary>
	private CharacterSelectDialog	_characterSelectDialog	= null;

	public bool							isWait
	{
		get
		{
			return fsm.isState( STATE.WAIT );
		}
	}

	//ステート.
	private struct STATE
	{
		public const string	INIT					= "init";
		public const string CHARACTER_SELECT		= "character";
		public const string TOPKNOT_CATEGORY_SELECT	= "topKnotCategory";
		public const string TOPKNOT_SELECT			= "topKnot";
		public const string SUBMIT					= "submit";
		public const string WAIT					= "wait";
		public const string DIALOG				= "dialog";
	}

	/// <summary>
	/// These values follow the order of the array given to fsm.init in Awake (INIT is 0, WAIT is
	/// 5). setActiveListText compares them with fsm.curStateIndex, so reordering that array means
	/// these must change too.
	/// </summary>
	private struct STATE_INDEX
	{
		public const int CHARACTER_STATE_INDEX			= 1;
		public const int TOPKNOT_CATEGORY_STATE_INDEX	= 2;
		public const int TOPKNOT_STATE_INDEX				= 3;
		public const int SUBMIT_STATE_INDEX				= 4;
		public const int WAIT_STATE_INDEX				= 5;
	}

	//初期化.
	public void	init( CharacterSelectDialog characterSelectDialog, ICharacterDataController charaController, ITopknotDataController topknotController, int playerIndex, BattleDef.CONTROL_TYPE controlType )
	{
		_characterSelectDialog = characterSelectDialog;

		this.init( charaController, topknotController, playerIndex, controlType );

		// controlPlayer is assigned after the base init and before setState, so the entry hook
		// that runs for the chosen state already sees this panel's player index.
		controlPlayer	= playerIndex;
		if( controlType == BattleDef.CONTROL_TYPE.PLAYER )
		{
			setCharacterControlType( BattleDef.CONTROL_TYPE.PLAYER );
			fsm.setState( STATE.CHARACTER_SELECT );
		}
		else
		{
			fsm.setState( STATE.WAIT );
		}
	}

	/// <summary>
	/// Re-picks the starting state after the base stores the initial values. PLAYER goes to
	/// character selection, while NONE and every other control type park the panel in WAIT.
	/// </summary>
	public override void setInitValue( BattleDef.CONTROL_TYPE	controlType, int charaListIndex, CharacterDataManager.TopKnotID topknotId )
	{
		base.setInitValue( controlType, charaListIndex, topknotId );

		if( controlType == BattleDef.CONTROL_TYPE.PLAYER )
		{
			fsm.setState( STATE.CHARACTER_SELECT );
		}
		else
		{
			fsm.setState( STATE.WAIT );
		}
	}

	public override void	resetState()
	{
		// The control type is cleared and WAIT entered before base.resetState runs. The submit
		// objects are then hidden, so the panel ends with no character and no submit display.
		setCharacterControlType( BattleDef.CONTROL_TYPE.NONE );
		fsm.setState( STATE.WAIT );

		base.resetState();

		// キャラなし状態で待機.
		if( _characterSelectDialog != null )
		{
			_characterSelectDialog.setSubmitObjectsActive( controlPlayer, false );
		}
	}

	//ステート登録.
	private void	Awake()
	{
		// The DIALOG name is not registered here, so only these six states can be entered.
		fsm.init
		(
			new IFsmState[]
			{
				new FsmState( STATE.INIT,					null,						null,							null ),
				new FsmState( STATE.CHARACTER_SELECT,		entryCharacter,				execCharacter,					exitCharacter ),
				new FsmState( STATE.TOPKNOT_CATEGORY_SELECT,entryTopKnotCategory,		execTopKnotCategory,			exitTopKnotCategory ),
				new FsmState( STATE.TOPKNOT_SELECT,			entryTopKnot,				execTopKnot,					exitTopKnot ),
				new FsmState( STATE.SUBMIT,					entrySubmit,				execSubmit,						exitSubmit ),
				new FsmState( STATE.WAIT,					entryWait,					execWait,						exitWait ),
			}
		);
	}

	protected override void	entryCharacter( FsmSystem fsm )
	{
		base.entryCharacter( fsm );

		// Entering character selection turns the character to face front and puts this player's
		// slot in join mode. Both are undone in entryWait.
		if( _characterSelectDialog != null )
		{
			_characterSelectDialog.rotateCharacter( controlPlayer, true );

			// 選択モードにする.
			_characterSelectDialog.setCharacterJoinState( controlPlayer, true );
		}

		if( _waitingText != null )
		{
			_waitingText.SetActive( false );
		}
	}

	protected override void	entryTopKnotCategory( FsmSystem fsm )
	{
		base.entryTopKnotCategory( fsm );

		if( _characterSelectDialog != null )
		{
			_characterSelectDialog.rotateCharacter( controlPlayer, false );
		}
	}

	protected override void	entryTopKnot( FsmSystem fsm )
	{
		base.entryTopKnot( fsm );

		if( _characterSelectDialog != null )
		{
			_characterSelectDialog.rotateCharacter( controlPlayer, false );
		}

	}

	/// <summary>
	/// entrySubmit and exitSubmit are a pair: the submit objects for this player are visible only
	/// while the panel is in SUBMIT.
	/// </summary>
	protected override void	entrySubmit( FsmSystem fsm )
	{
		base.entrySubmit( fsm );

		if( _characterSelectDialog != null )
		{
			_characterSelectDialog.rotateCharacter( controlPlayer, true );
			_characterSelectDialog.setSubmitObjectsActive( controlPlayer, true );
		}
	}

	protected override void	exitSubmit( FsmSystem fsm )
	{
		base.exitSubmit( fsm );

		if( _characterSelectDialog != null )
		{
			_characterSelectDialog.setSubmitObjectsActive( controlPlayer, false );
		}
	}

	private void	entryWait( FsmSystem fsm )
	{
		// At this point the current index is WAIT (5), which matches none of the list indices. The
		// character and topknot lists are hidden and both animators get ACTIVE and SUBMIT set to
		// false.
		setActiveListText();

		// 矢印は非表示.
		if( arrow != null )	arrow.SetActive( false );

		// 衣装一覧非表示.
		setActiveTopknotIndicators( false );

		if( _characterSelectDialog != null )
		{
			// 選択モードを解除する.
			_characterSelectDialog.setCharacterJoinState( controlPlayer, false );
		}

		setCharacterControlType( BattleDef.CONTROL_TYPE.NONE );

		if( _waitingText != null )
		{
			_waitingText.SetActive( true );
		}
	}

	private FsmSystem.ACTION	execWait( FsmSystem fsm )
	{
		// ダイアログ表示中は操作しない.
		if( _characterSelectDialog == null )					return	FsmSystem.ACTION.END;
		// Input is ignored while the dialog shows a dialog of its own, so a confirmation press is
		// not also read as a join.
		if( _characterSelectDialog.isDialogState == true )		return	FsmSystem.ACTION.END;

		if( UIUtility.isInputAny( controlPlayer ) )
		{
			UIUtility.playUISE( "SE_sys_cmn_00" );
			fsm.setState( STATE.CHARACTER_SELECT );
		}

		return	FsmSystem.ACTION.END;
	}

	private void	exitWait( FsmSystem fsm )
	{
		// キャラ一覧表示.
		if( characterList != null )
		{
			characterList.setVisible( true );

			// If the character highlighted when the panel left is not allowed for this player, the
			// list moves one step right before the selection is stored.
			int charaId = characterList.getSelectedCharaId();
			if( !_characterSelectDialog.canUseCharacterIndex( controlPlayer, charaId ) )
			{
				characterList.updateContents( MoveDirection.Right );
			}

			setSelectedCharacterId();
		}

		if( topKnotList != null )
		{
			topKnotList.setVisible( true );
		}

		// 矢印表示.
		if( arrow != null )	arrow.SetActive( true );

		if( _characterSelectDialog != null )
		{
			// 選択モードにする.
			_characterSelectDialog.setCharacterJoinState( controlPlayer, true );
		}

		setCharacterControlType( BattleDef.CONTROL_TYPE.PLAYER );

		// Input is reset after leaving WAIT, so the press that joined is not also handled in
		// character selection.
		resetInput();

		if( _waitingText != null )
		{
			_waitingText.SetActive( false );
		}
	}

	private void	exitDialog( FsmSystem fsm )
	{
		resetInput();
	}

	protected override void backFromSubmit()
	{
		// A category id of -1 sends the panel back to category selection. Any other id returns it
		// to the topknot list within that category.
		if( topKnotList.getCategoryId() == -1 )
		{
			fsm.setState( STATE.TOPKNOT_CATEGORY_SELECT );
		}
		else
		{
			fsm.setState( STATE.TOPKNOT_SELECT );
		}
	}

	protected override void backFromCharacter()
	{
		// 2Pが押したら参加解除
		if( controlPlayer == PLAYER1_INDEX )
		{
			// ストーリーバトルに戻るか確かめる
			if( _characterSelectDialog != null )
			{
				// Player 1 cannot leave the selection, so backing out opens the dialog's
				// confirmation instead. Any other controlPlayer value does neither.
				_characterSelectDialog.openConfirmation();
			}
		}
		else if( controlPlayer == PLAYER2_INDEX )
		{
			fsm.setState( STATE.WAIT );
		}

		// The back sound plays in every case, including a controlPlayer that is neither 0 nor 1.
		UIUtility.playUISE( "SE_sys_cmn_01" );
	}

	protected override void changeDispCharacter()
	{
		base.changeDispCharacter();

		if( characterList == null )				return;

		// 現在表示されているキャラクターがまだ使用できるかチェック.
		int charaId = characterList.getSelectedCharaId();
		// The list steps in the same direction as the last move until the dialog accepts the shown
		// character. This skips characters this player may not use.
		if( !_characterSelectDialog.canUseCharacterIndex( controlPlayer, charaId ) )
		{
			characterList.updateContents( moveDirection );
		}

		CharacterInfoDataTable.CharacterInfoData	charaInfo = characterList.getSelectedCharaInfo();
		if( charaInfo != null )
		{
			setSelectedCharacterId();
		}
	}

	protected override void	setActiveListText()
	{
		// The state index decides visibility. For example, index 1 shows the character list and
		// sets characterType ACTIVE, index 2 or 3 shows the topknot list, and index 4 sets SUBMIT
		// on both animators.
		int currentStateIndex = fsm.curStateIndex;
		if( characterList != null )
		{
			characterList.setVisible( currentStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX );
		}

		if( topKnotList != null )
		{
			topKnotList.setVisible(
				currentStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX ||
				currentStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX );
		}

		if( characterTypeAnimator != null )
		{
			characterTypeAnimator.SetBool( ANIM.ACTIVE, ( currentStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX ) );
			characterTypeAnimator.SetBool( ANIM.SUBMIT, ( currentStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX ) );
		}

		if( topknotTypeAnimator != null )
		{
			topknotTypeAnimator.SetBool( ANIM.ACTIVE, ( currentStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX || fsm.curStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX ) );
			topknotTypeAnimator.SetBool( ANIM.SUBMIT, ( currentStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX ) );
		}
	}
}
