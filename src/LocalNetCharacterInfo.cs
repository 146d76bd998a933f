/*
 * Drives one player's slot on a character select screen through a state machine. The states are
 * wait, init, team choice (team battles only), character, topknot category, topknot and submit.
 * init links the slot to its parent panel and display index and parks it in WAIT. open or
 * setControllable then enter INIT, which moves on to team or character selection. Each entry
 * override mirrors the state on the shared panel, and confirming a team or submitting writes the
 * choices into GameSceneManager's parameters.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalNetCharacterInfo : AbstractCharacterSelectInfo
{
	//
	//	変数・定数
	//
	private const int INVALID_DISPLAY_INDEX = -1;
	[SerializeField] //ON/OFF用
	private GameObject _controlObjects = null;

	//親パネル
	private LocalNetCharacterSelectPanel _characterPanel = null;

	//フラグ
	private bool _isSetting = false;

	//他格納用
	int _controllerIndex = 0;
	/// <summary>
	/// Read by each panel call to pick this slot's emblem, colour, model and submit mark.
	/// </summary>
	int _displayIndex = INVALID_DISPLAY_INDEX;
	/// <summary>
	/// Names used to register and switch states; each must match a name given in Awake.
	/// </summary>
	private struct STATE
	{
		public const string WAIT = "wait";
		public const string INIT = "init";
		public const string TEAM_SELECT = "team";
		public const string CHARACTER_SELECT = "character";
		public const string TOPKNOT_CATEGORY_SELECT = "topKnotCategory";
		public const string TOPKNOT_SELECT = "topKnot";
		public const string SUBMIT = "submit";
	}

	/// <summary>
	/// These numbers follow the order of the states in Awake's array (WAIT first, INIT at 1 is not
	/// listed). Reordering that array without changing these breaks isFirstSelectedState and
	/// setActiveListText.
	/// </summary>
	private struct STATE_INDEX
	{
		public const int WAIT_STATE_INDEX = 0;						//操作不可能状態
		public const int TEAM_STATE_INDEX = 2;						//チーム選択状態
		public const int CHARACTER_STATE_INDEX = 3;					//キャラクター選択状態
		public const int TOPKNOT_CATEGORY_STATE_INDEX = 4;			//飾りカテゴリー選択状態
		public const int TOPKNOT_STATE_INDEX = 5;					//飾り選択状態
		public const int SUBMIT_STATE_INDEX = 6;					//決定
	}
	// 選択中かどうかのアクセサ
	public bool isFirstSelectedState
	{
		get
		{
			// Reports the first selection step of the flow: the team step in team battles,
			// otherwise the character step.
			return ((isTeamBattle && fsm.isState(STATE_INDEX.TEAM_STATE_INDEX)) || (!isTeamBattle && fsm.isState(STATE_INDEX.CHARACTER_STATE_INDEX)));
		}
	}

	//exitの判定
	public bool isExit
	{
		get
		{
			return fsm.isState( STATE.WAIT );
		}
	}
	//セッティング中
	public bool isSetting
	{
		get
		{
			// True from entering team or character selection until the slot returns to WAIT.
			return _isSetting;
		}
	}

	//
	//	メソッド
	//
	public void init( LocalNetCharacterSelectPanel characterPanel, ICharacterDataController characterDataController, ITopknotDataController topknotDataController, int displayIndex )
	{
		_characterPanel = characterPanel;
		_displayIndex = displayIndex;
		_isSetting = false;
		if( teamController != null )
		{
			// Resets the team list to its first entry before any open call picks a team.
			teamController.init( 0, false );
		}
		setCharacterControlType( BattleDef.CONTROL_TYPE.PLAYER );
		fsm.setState( STATE.WAIT );
	}
	//open
	public void open(int teamId, int controllerIndex)
	{
		// A teamId of -1 means no team battle, so the team step and its animator are skipped. For
		// example, open(-1, 2) goes straight to character selection for controller 2.
		isTeamBattle = (teamId == -1) ? false : true;
		_controllerIndex = controllerIndex;

		if (isTeamBattle)
		{
			setSelectedTeamId(teamId);
		}
		if (teamTypeAnimator != null)
		{
			teamTypeAnimator.gameObject.SetActive(isTeamBattle);
		}

		fsm.setState(STATE.INIT);
	}

	//操作の有効・無効を制御
	public void setControllable( bool isControllable, int controllerIndex = 0 )
	{
		// With no control objects assigned, nothing changes: the state stays as it was and
		// controlPlayer is not updated.
		if( _controlObjects == null )
		{
			return;
		}
		_controlObjects.SetActive( isControllable );
		
		if( isControllable )
		{
			// Sets the index that entrySubmit later uses to store this slot's character.
			controlPlayer = controllerIndex;
			fsm.setState( STATE.INIT );
		}
		else
		{
			fsm.setState( STATE.WAIT );
		}
	}
	//
	//	State
	//
	private void Awake()
	{
		fsm.init( new IFsmState[]
		{
			new FsmState( STATE.WAIT, entryWait, null, null ),
			new FsmState( STATE.INIT, entryInit, null, null ),
			new FsmState( STATE.TEAM_SELECT, entryTeam, execTeam, exitTeam ),
			new FsmState( STATE.CHARACTER_SELECT, entryCharacter, execCharacter, exitCharacter ),
			new FsmState( STATE.TOPKNOT_CATEGORY_SELECT, entryTopKnotCategory, execTopKnotCategory, exitTopKnotCategory ),
			new FsmState( STATE.TOPKNOT_SELECT, entryTopKnot, execTopKnot, exitTopKnot ),
			new FsmState( STATE.SUBMIT, entrySubmit, execSubmit, exitSubmit ),
		});
	}

	private void entryInit( FsmSystem fsm )
	{
		// 入力操作をリセット
		resetInput();

		// プレイヤーをセット
		// カスタムキャラはなし
		playerItem.init( PlayerController.createPlayerItem( PlayerController.SCENE_TYPE.BATTLE ), 128 );

		// 状態の選択
		if( isTeamBattle )
		{
			fsm.setState( STATE.TEAM_SELECT );
		}
		else
		{
			fsm.setState( STATE.CHARACTER_SELECT );
		}
	}

	protected override void entryTeam( FsmSystem fsm )
	{
		// The team step also starts a setting session, for team battles that never pass through
		// entryCharacter first.
		_isSetting = true;
		base.entryTeam( fsm );
		if( _characterPanel != null )
		{
			TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
			_characterPanel.dispTeamEmblem( _displayIndex, teamType );
			_characterPanel.dispTeamColor( _displayIndex, teamType );
			// Entering the team step resets the emblem colour on top of showing the team's emblem
			// and colour.
			_characterPanel.setDefaultEmblemColor( _displayIndex );
		}
	}

	protected override void entryCharacter( FsmSystem fsm )
	{
		_isSetting = true;
		base.entryCharacter( fsm );
		if( _characterPanel != null )
		{
			// The model turns during character choice and submit, and stops turning while topknots
			// are chosen.
			_characterPanel.rotateCharacter( _displayIndex, true );
		}
	}

	protected override void entryTopKnotCategory( FsmSystem fsm )
	{
		base.entryTopKnotCategory( fsm );
		if( _characterPanel != null )
		{
			_characterPanel.rotateCharacter( _displayIndex, false );
		}
	}

	protected override void entryTopKnot( FsmSystem fsm )
	{
		base.entryTopKnot( fsm );
		if( _characterPanel != null )
		{
			_characterPanel.rotateCharacter( _displayIndex, false );
		}
	}

	protected override void entrySubmit( FsmSystem fsm )
	{
		base.entrySubmit( fsm );
		if( _characterPanel != null )
		{
			_characterPanel.rotateCharacter( _displayIndex, true );
			_characterPanel.setSubmitState( _displayIndex, true );
		}
		// パラメータを保存
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();
		// Skips the save when controlPlayer is outside the parameter list, so a bad index leaves
		// the stored parameters unchanged.
		if( gameSceneManager.param.networkCharacterParams.isValidIndex( controlPlayer ) )
		{
			gameSceneManager.param.networkCharacterParams[controlPlayer] = characterParam;
		}
	}

	protected override void exitSubmit( FsmSystem fsm )
	{
		base.exitSubmit( fsm );

		if( _characterPanel != null )
		{
			// Leaving submit clears the panel's submitted mark set on entry.
			_characterPanel.setSubmitState( _displayIndex, false );
		}
	}

	//待機時
	private void entryWait( FsmSystem fsm )
	{
		_isSetting = false;
	}
	//チーム選択からキャラクター選択へ
	protected override void nextFromTeam()
	{
		int teamId = getSelectedTeamId();
		GameSceneManager gameSceneManager = GameSceneManager.getInstance();
		// Stores the team under _controllerIndex from open, not under controlPlayer from
		// setControllable.
		gameSceneManager.param.networkMultiPlayParam.playerParams[_controllerIndex].team = teamId;

		if( _characterPanel != null )
		{
			TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
			// Confirming the team refreshes all team UI for the slot, not only the emblem and
			// colour shown while browsing.
			_characterPanel.dispAllTeamUIs( _displayIndex, teamType );
		}

		fsm.setState( STATE.CHARACTER_SELECT );
		UIUtility.playUISE("SE_sys_cmn_00");	//選択時音声
	}
	//チーム選択時の切り替え（左右のみ）
	protected override void changeDispTeam()
	{
		// チーム切り替え
		teamController.updateContents(moveDirection);

		if( _characterPanel != null )
		{
			TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
			_characterPanel.dispTeamEmblem( _displayIndex, teamType );
			_characterPanel.dispTeamColor( _displayIndex, teamType );
		}
		activeArrowAnimator();
		UIUtility.playUISE("SE_sys_cmn_02" ); //左右移動
	}

	protected override void backFromSubmit()
	{
		string nextState = string.Empty;
		// A category id of -1 sends the player back to category selection. Any other id returns
		// them to the topknot list within that category.
		if( topKnotList.getCategoryId() == -1 )
		{
			nextState = STATE.TOPKNOT_CATEGORY_SELECT;
		}
		else
		{
			nextState = STATE.TOPKNOT_SELECT;
			fsm.setState(STATE.TOPKNOT_SELECT);
		}
		fsm.setState(nextState);
		return;
	}

	protected override void backFromCharacter()
	{
		UIUtility.playUISE( "SE_sys_cmn_01" ); //キャンセル音声
		// Outside team battles there is nothing earlier to return to, so only the cancel sound
		// plays.
		if( isTeamBattle ) // チーム戦なら戻る
		{
			fsm.setState( STATE.TEAM_SELECT );
		}
	}

	protected override void setActiveListText()
	{
		// Compared with STATE_INDEX values, so only the list for the current step is visible. The
		// two topknot steps share one list and one animator.
		int curStateIndex = fsm.curStateIndex;
		if( teamController != null )
		{
			teamController.setVisible( curStateIndex == STATE_INDEX.TEAM_STATE_INDEX );
		}
		if( characterList != null )
		{
			characterList.setVisible( curStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX );
		}
		if( topKnotList != null )
		{
			topKnotList.setVisible( ( curStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX ) || ( curStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX ) );
		}
		// The team animator is hidden outside team battles, so it is only updated when
		// isTeamBattle is set.
		if( isTeamBattle && teamTypeAnimator != null )
		{
			teamTypeAnimator.SetBool( ANIM.ACTIVE, curStateIndex == STATE_INDEX.TEAM_STATE_INDEX );
			teamTypeAnimator.SetBool( ANIM.SUBMIT, curStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX );
		}
		if( characterTypeAnimator != null )
		{
			characterTypeAnimator.SetBool( ANIM.ACTIVE, curStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX );
			characterTypeAnimator.SetBool( ANIM.SUBMIT, curStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX );
		}
		if( topknotTypeAnimator != null )
		{
			topknotTypeAnimator.SetBool( ANIM.ACTIVE, ( curStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX ) || ( curStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX ) );
			topknotTypeAnimator.SetBool( ANIM.SUBMIT, curStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX );
		}
	}
}
