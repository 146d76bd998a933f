/*
 * Drives one slot of the offline character select screen through a finite state machine: choosing
 * a control type, a team, a character and a top knot, then submit, plus a wait state for slots no
 * player has joined. The slot keeps its own index alongside a controlling player index inherited
 * from the base. When the two differ, another player's input is driving this slot to set it up as
 * COM or empty. requestJoin only records a join; the next exec handler of the current state
 * consumes it, switches the slot to player control and moves it to team or character selection.
 * Calls to the panel keep the shared used-character, join, team and pad displays in step with each
 * state change.
 */
#define DEBUG_LOG

using UnityEngine;

/// <summary>
/// キャラクター選択のプレイヤー情報.
/// </summary>
public class CharacterSelectPlayerInfo : AbstractCharacterSelectInfo
{
	/// <summary>
	/// State names registered with the FSM in Awake; setState takes these strings.
	/// </summary>
	private struct STATE {
		public const string INIT = "init";
		public const string CONTROL_SELECT = "control";
		public const string TEAM_SELECT = "team";
		public const string CHARACTER_SELECT = "character";
		public const string TOPKNOT_CATEGORY_SELECT = "topKnotCategory";
		public const string TOPKNOT_SELECT = "topKnot";
		public const string SUBMIT = "submit";
		public const string WAIT = "wait";
	}

	/// <summary>
	/// Position of each state in the array passed to fsm.init in Awake, compared against
	/// fsm.curStateIndex. INIT takes position 0, so reordering that array breaks every check in
	/// setActiveListText.
	/// </summary>
	private struct STATE_INDEX {
		public const int CONTROL_STATE_INDEX = 1;
		public const int TEAM_STATE_INDEX = 2;
		public const int CHARACTER_STATE_INDEX = 3;
		public const int TOPKNOT_CATEGORY_STATE_INDEX = 4;
		public const int TOPKNOT_STATE_INDEX = 5;
		public const int SUBMIT_STATE_INDEX = 6;
		public const int WAIT_STATE_INDEX = 7;
	}

	/// <summary>
	/// Slot 0: backing out of team or character selection from this slot cancels the whole
	/// character select screen instead of changing its own state.
	/// </summary>
	private const int CHARACTER1_INDEX = 0;
	/// <summary>
	/// Player index whose arrival in entrySubmit or execSubmit hands control on to the next slot.
	/// </summary>
	private const int PLAYER1_INDEX = 0;

	/// <summary>
	/// player icon.
	/// </summary>
	[SerializeField]
	private GameObject _playerIcon;
	/// <summary>
	/// waiting text.
	/// </summary>
	[SerializeField]
	private GameObject _waitingText;

	/// <summary>
	/// Owning panel, which tracks used characters, joined slots, team visuals and pad indicators
	/// across all slots.
	/// </summary>
	private OfflineCharacterSelectPanel _ui;
	/// <summary>
	/// Index of this slot. Unlike controlPlayer, it does not change as other players take turns
	/// driving the slot.
	/// </summary>
	private int _characterIndex;
	
	/// <summary>
	/// Set by requestJoin and cleared when checkPlayerJoin consumes it, so one request produces at
	/// most one join.
	/// </summary>
	private bool _isRequestJoin;
	/// <summary>
	/// When false, the control list starts at NONE instead of COM, changeDispControl refuses to
	/// cycle the choice, and entering control selection hides the arrow.
	/// </summary>
	private bool _isJoinNPC;

	/// <summary>
	/// True only while the slot's parameter is set to player control.
	/// </summary>
	public bool isJoin
	{
		get
		{
			return characterParam.controlType == BattleDef.CONTROL_TYPE.PLAYER;
		}
	}

	/// <summary>
	/// Binds the slot to its panel. The panel goes to the base as its first two arguments, and the
	/// slot starts with INVALID control, driven by its own index. The character whose display order
	/// equals the slot index is preselected.
	/// </summary>
	public void init(OfflineCharacterSelectPanel ui, int playerIndex)
	{
		_ui = ui;
		_characterIndex = playerIndex;
		controlPlayer = playerIndex;

		init(ui, ui, playerIndex, BattleDef.CONTROL_TYPE.INVALID);

		if (characterList != null)
		{
			characterList.setSelectType(playerIndex);
		}
	}

	/// <summary>
	/// A teamId of -1 marks a non-team battle. A PLAYER slot shows its icon and arrow and starts at
	/// team selection in team battles, otherwise at character selection. Any other control type is
	/// shown in the control list, and the slot waits for a join.
	/// </summary>
	public void open(int playerIndex, BattleDef.CONTROL_TYPE controlType, int teamId, bool isJoinNPC = true)
	{
		_characterIndex = playerIndex;
		_isJoinNPC = isJoinNPC;

		isTeamBattle = teamId != -1;
		if (isTeamBattle)
		{
			setSelectedTeamId(teamId);
		}

		if (teamTypeAnimator != null)
		{
			teamTypeAnimator.gameObject.SetActive(isTeamBattle);
		}
		if (controlType == BattleDef.CONTROL_TYPE.PLAYER)
		{
			setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);
			if  (_playerIcon != null)
			{
				_playerIcon.SetActive(true);
			}
			if (controlList != null)
			{
				// Starting choice in the control list for this player-owned slot: COM if NPCs may
				// fill slots, NONE otherwise.
				if (_isJoinNPC)
				{
					controlList.init(BattleDef.CONTROL_TYPE.COM);
				}
				else
				{
					controlList.init(BattleDef.CONTROL_TYPE.NONE);
				}
			}
			if (_waitingText != null)
			{
				_waitingText.SetActive(false);
			}
			if (arrow != null)
			{
				arrow.SetActive(true);
			}
			if (isTeamBattle)
			{
				fsm.setState(STATE.TEAM_SELECT);
			}
			else
			{
				fsm.setState(STATE.CHARACTER_SELECT);
			}
		}
		else
		{
			setCharacterControlType(controlType);
			if  (_playerIcon != null)
			{
				_playerIcon.SetActive(false);
			}
			if (controlList != null)
			{
				controlList.init(controlType);
			}
			fsm.setState(STATE.WAIT);
		}
	}

	/// <summary>
	/// Lets player playerIndex drive this slot through control selection to choose COM or NONE for
	/// it.
	/// </summary>
	public void setControl(int playerIndex)
	{
		controlPlayer = playerIndex;
		fsm.setState(STATE.CONTROL_SELECT);
	}

	/// <summary>
	/// キャラクターを選択状態にする.
	/// </summary>
	/// <param name="characterId">Character identifier.</param>
	public void setCharacter(int characterId)
	{
		// The id is matched against each usable character's display order in the list; an id that
		// matches nothing falls back to the first usable entry.
		if (characterList != null)
		{
			characterList.setSelectType(characterId);
		}
	}

	/// <summary>
	/// ステートをリセット.
	/// </summary>
	public override void resetState ()
	{
		// Demote the slot to COM and park it in the wait state before the base resets its own
		// state.
		setCharacterControlType(BattleDef.CONTROL_TYPE.COM);
		fsm.setState(STATE.WAIT);

		base.resetState();
	}

	/// <summary>
	/// ターゲット選択を次に進める
	/// </summary>
	public void searchNextControlInfo()
	{
		// If the panel finds another slot for the current controller, this slot goes back to being
		// driven by its own index; otherwise controlPlayer is left unchanged.
		if(_ui != null)
		{
			if(_ui.searchNextControlInfo(controlPlayer))
			{
				// 自分でない別のプレイヤーを見つけたと思しきなので更新
				controlPlayer = _characterIndex;
				return;
			}
		}
	}

	/// <summary>
	/// プレイヤー参加の申請.
	/// </summary>
	public void requestJoin()
	{
		_isRequestJoin = true;
	}

	/// <summary>
	/// プレイヤー参加のチェック.
	/// </summary>
	private bool checkPlayerJoin()
	{
		// Consumes a pending join: hides the control list and its icons, shows the player icon,
		// switches the slot to PLAYER and plays the confirm sound. Returns true only on the call
		// that clears the request.
		if (_isRequestJoin == false)
		{
			return false;
		}

		if (controlList != null)
		{
			controlList.setVisible(false);
			controlList.setAllIconsVisible(false);
		}
		if (_playerIcon != null)
		{
			_playerIcon.SetActive(true);
		}
		setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);
		UIUtility.playUISE("SE_sys_cmn_00");

		_isRequestJoin = false;
		return true;
	}

	/// <summary>
	/// プレイヤーのキャラクター設定.
	/// </summary>
	private void setPlayerCharacter()
	{
		if(_ui == null)
		{
			return;
		}

		// Release whatever character the slot held, then claim the character id equal to the slot
		// index. For slot 2 that is character 2, whose display order the list then selects.
		_ui.setUsedCharacter(-1, _characterIndex);
		int characterId = _characterIndex;
		_ui.setUsedCharacter(characterId, _characterIndex);
		setCharacter(characterId);

		if(topKnotList != null)
		{
			// プレイヤーはトップノット[標準]を選択
			CharacterDataManager.TopKnotID setId = characterParam.topKnotId;
			// Reset the top knot choice to the built-in entry with id 0.
			setId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
			setId.topKnotId = 0;
			topKnotList.setSelectType(setId);
		}
	}

	/// <summary>
	/// リストをアクティブに設定.
	/// </summary>
	protected override void setActiveListText()
	{
		// Shows only the list for the current state: the control list in control and wait, the
		// team list in team, the character list in character, and the top knot list in both top
		// knot states. Each animator flags ACTIVE in its own states and SUBMIT in the submit
		// state; COM or NONE slots also show the control icons.
		int listAcriveStateIndex = fsm.curStateIndex;

		if (controlList != null)
		{
			bool isDisp = (listAcriveStateIndex == STATE_INDEX.CONTROL_STATE_INDEX) || (listAcriveStateIndex == STATE_INDEX.WAIT_STATE_INDEX);
			controlList.setVisible(isDisp);
			controlList.setAllIconsVisible(characterParam.controlType == BattleDef.CONTROL_TYPE.COM || characterParam.controlType == BattleDef.CONTROL_TYPE.NONE);
		}
		if (teamController != null)
		{
			teamController.setVisible(listAcriveStateIndex == STATE_INDEX.TEAM_STATE_INDEX);
		}
		if (characterList != null)
		{
			characterList.setVisible(listAcriveStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX);
		}
		if (topKnotList != null)
		{
			topKnotList.setVisible(listAcriveStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX || (listAcriveStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX));
		}

		// アニメーションステートの切り替え
		if(controlTypeAnimator != null)
		{
			controlTypeAnimator.SetBool(ANIM.ACTIVE, listAcriveStateIndex == STATE_INDEX.CONTROL_STATE_INDEX);
			controlTypeAnimator.SetBool(ANIM.SUBMIT, listAcriveStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);
		}
		if(isTeamBattle && teamTypeAnimator != null)
		{
			teamTypeAnimator.SetBool(ANIM.ACTIVE, listAcriveStateIndex == STATE_INDEX.TEAM_STATE_INDEX);
			teamTypeAnimator.SetBool(ANIM.SUBMIT, listAcriveStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);
		}
		if(characterTypeAnimator != null)
		{
			characterTypeAnimator.SetBool(ANIM.ACTIVE, (listAcriveStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX));
			characterTypeAnimator.SetBool(ANIM.SUBMIT, listAcriveStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);
		}

		if(topknotTypeAnimator != null)
		{
			topknotTypeAnimator.SetBool(ANIM.ACTIVE, (listAcriveStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX) || (listAcriveStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX));
			topknotTypeAnimator.SetBool(ANIM.SUBMIT, listAcriveStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);
		}
	}

	/// <summary>
	/// ステート初期化.
	/// </summary>
	private void Awake()
	{
		// Array order fixes each state's index and must match STATE_INDEX, with position 0 being
		// INIT.
		fsm.init(new IFsmState[] {
			new FsmState(STATE.INIT),
			new FsmState(STATE.CONTROL_SELECT, entryControl, execControl, exitControl),
			new FsmState(STATE.TEAM_SELECT, entryTeam, execTeam, exitTeam),
			new FsmState(STATE.CHARACTER_SELECT, entryCharacter, execCharacter, exitCharacter),
			new FsmState(STATE.TOPKNOT_CATEGORY_SELECT, entryTopKnotCategory, execTopKnotCategory, exitTopKnotCategory),
			new FsmState(STATE.TOPKNOT_SELECT, entryTopKnot, execTopKnot, exitTopKnot),
			new FsmState(STATE.SUBMIT, entrySubmit, execSubmit, exitSubmit),
			new FsmState(STATE.WAIT, entryWait, execWait, exitWait), });
	}

	protected override void entryControl(FsmSystem fsm)
	{
		base.entryControl(fsm);

		// キャラクターの未使用をチェック
		if(_ui != null)
		{
			// Entering control selection clears this slot's joined flag on the panel until a
			// control choice is confirmed.
			_ui.setCharacterJoinState(_characterIndex, false, isTeamBattle);
		}

		if (_playerIcon != null)
		{
			_playerIcon.SetActive(false);
		}

		if (!_isJoinNPC && arrow != null)
		{
			arrow.SetActive(false);
		}

		// Sync the parameter with whatever the control list currently shows.
		setCharacterControlType(controlList.getSelectedType());
	}

	/// <summary>
	/// コントロールセレクトの実行.
	/// </summary>
	protected override FsmSystem.ACTION execControl(FsmSystem fsm)
	{
		// A join request during control selection overrides the COM or NONE setup: the slot gets
		// the player's default character and moves on to team or character selection.
		if (checkPlayerJoin())
		{
			setPlayerCharacter();
			if (isTeamBattle)
			{
				fsm.setState(STATE.TEAM_SELECT);
			}
			else
			{
				fsm.setState(STATE.CHARACTER_SELECT);
			}

			// Pass the player who was driving this slot on to the next slot, then give this slot
			// back to its own index and mark it joined.
			if(_ui != null)
			{
				// ターゲット選択を探す
				_ui.searchNextControlInfo(controlPlayer);
			}

			controlPlayer = _characterIndex;

			if (arrow != null)
			{
				arrow.SetActive(true);
			}

			if(_ui != null)
			{
				_ui.setCharacterJoinState(controlPlayer, true, isTeamBattle);
			}
			
			setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);
			resetInput();

			if (_waitingText != null)
			{
				_waitingText.SetActive(false);
			}
			
			return FsmSystem.ACTION.END;
		}

		return base.execControl(fsm);
	}

	/// <summary>
	/// The base exit runs only while another player drives the slot; once the slot is back on its
	/// own index, as after a join in execControl, it is skipped.
	/// </summary>
	protected override void exitControl(FsmSystem fsm)
	{
		if (_characterIndex != controlPlayer)
		{
			base.exitControl(fsm);
		}
	}

	/// <summary>
	/// チームセレクトのステート開始.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	protected override void entryTeam(FsmSystem fsm)
	{
		base.entryTeam(fsm);

		if(_ui != null)
		{
			// Marks the slot joined and refreshes its emblem, team color and pad indicator for the
			// selected team, resetting the edited emblem color to its default.
			_ui.setCharacterJoinState(_characterIndex, true, isTeamBattle);

			TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();

			// チームエンブレム表示
			_ui.dispTeamEmblem(_characterIndex, teamType);

			// チームカラー表示
			_ui.dispTeamColor(_characterIndex, teamType);

			// 編集エンブレムのカラーをデフォルトに戻す
			_ui.setDefaultEmblemColor(_characterIndex);

			// コントローラー表示
			_ui.setPadIndex(_characterIndex, _characterIndex);
		}
	}

	/// <summary>
	/// チームセレクトの実行.
	/// </summary>
	protected override FsmSystem.ACTION execTeam(FsmSystem fsm)
	{
		// Same join handling as execControl, except that no default character is set and the join
		// state is not updated. In a team battle the slot stays in team selection.
		if (checkPlayerJoin())
		{
			if (!isTeamBattle)
			{
				fsm.setState(STATE.CHARACTER_SELECT);
			}
			if(_ui != null)
			{
				_ui.searchNextControlInfo(controlPlayer);
			}
			controlPlayer = _characterIndex;
			if (arrow != null)
			{
				arrow.SetActive(true);
			}
			setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);
			resetInput();
			if (_waitingText != null)
			{
				_waitingText.SetActive(false);
			}

			return FsmSystem.ACTION.END;
		}
		return base.execTeam(fsm);
	}

	/// <summary>
	/// キャラの回転つき.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	protected override void entryCharacter(FsmSystem fsm)
	{
		base.entryCharacter(fsm);

		if(_ui != null)
		{
			// Character selection turns the stage slot's character model round and shows this
			// slot's pad indicator.
			_ui.rotateCharacter(_characterIndex, true);
			_ui.setPadIndex(_characterIndex, _characterIndex);
		}
	}

	/// <summary>
	/// キャラの表裏.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	protected override void entryTopKnotCategory(FsmSystem fsm)
	{
		base.entryTopKnotCategory(fsm);

		if(_ui != null)
		{
			_ui.rotateCharacter(_characterIndex, false);	// ステージスロットのキャラ表面化
		}
	}

	/// <summary>
	/// キャラの表.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	protected override void entryTopKnot(FsmSystem fsm)
	{
		base.entryTopKnot(fsm);

		if(_ui != null)
		{
			_ui.rotateCharacter(_characterIndex, false);	// ステージスロットのキャラ表面化
		}
	}

	/// <summary>
	/// 実際の確定した表示.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	protected override void entrySubmit(FsmSystem fsm)
	{
		base.entrySubmit(fsm);

		if(_ui != null)
		{
			_ui.rotateCharacter(_characterIndex, true);	// ステージスロットのキャラ回転
			// The last argument tells the panel's submit display whether the slot is NONE.
			_ui.setSubmitObjectsActive(_characterIndex, true, characterParam.controlType == BattleDef.CONTROL_TYPE.NONE);
		}

		// When player 1 submits, its control moves on to the next slot.
		if (controlPlayer == PLAYER1_INDEX)
		{
			searchNextControlInfo();
		}
	}

	/// <summary>
	/// 実際の確定.
	/// </summary>
	/// <returns>The submit.</returns>
	/// <param name="fsm">Fsm.</param>
	protected override FsmSystem.ACTION execSubmit(FsmSystem fsm)
	{
		// The control check comes first, so a request on a slot already under player control stays
		// pending. A claimed slot keeps the character from its COM setup, since setPlayerCharacter
		// is not called here, and returns to team or character selection.
		if (characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER && checkPlayerJoin())
		{
			// キャラクター選択に戻す
			if (isTeamBattle)
			{
				fsm.setState(STATE.TEAM_SELECT);
			}
			else
			{
				fsm.setState(STATE.CHARACTER_SELECT);
			}

			// As in entrySubmit, only player 1's control is passed on before the slot takes its
			// own index.
			if (controlPlayer == PLAYER1_INDEX && null != _ui)
			{
				_ui.searchNextControlInfo(controlPlayer);
			}
			controlPlayer = _characterIndex;

			if(_ui != null)
			{
				_ui.setCharacterJoinState(controlPlayer, true, isTeamBattle);
			}

			if (arrow != null)
			{
				arrow.SetActive(true);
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
	/// 実際の終わり.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	protected override void exitSubmit(FsmSystem fsm)
	{
		base.exitSubmit(fsm);

		if(_ui != null)
		{
			// Leaving submit hides the submit display and clears input.
			_ui.setSubmitObjectsActive(_characterIndex, false, false);
		}
		resetInput();
	}

	/// <summary>
	/// 待機状態のスタート.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	private void entryWait(FsmSystem fsm){
		// Refresh list visibility for the wait state index, which shows the control list.
		setActiveListText();

		if (arrow != null)
		{
			arrow.SetActive(false);
		}
		setActiveTopknotIndicators(false);
		if(_ui != null)
		{
			// This uses the slot index, so only this slot is marked as not joined.
			_ui.setCharacterJoinState(_characterIndex, false, isTeamBattle);
		}

		if (_waitingText != null)
		{
			_waitingText.SetActive(true);
		}
		if (_playerIcon != null)
		{
			_playerIcon.SetActive(false);
		}
	}

	/// <summary>
	/// 待機状態の実行.
	/// </summary>
	/// <returns>The wait.</returns>
	/// <param name="fsm">Fsm.</param>
	private FsmSystem.ACTION execWait(FsmSystem fsm)
	{
		// プレイヤーが参加するかチェック
		if (!checkPlayerJoin())
		{
			// Without a pending join the slot stays waiting.
			return FsmSystem.ACTION.END;
		}

		// A join makes the slot self-driven, gives it the default player character and marks it
		// joined before it moves to team or character selection.
		controlPlayer = _characterIndex;
		setPlayerCharacter();
		if(_ui != null)
		{
			_ui.setCharacterJoinState(controlPlayer, true, isTeamBattle);
		}

		// キャラクター選択に戻す
		if (isTeamBattle)
		{
			fsm.setState(STATE.TEAM_SELECT);
		}
		else
		{
			fsm.setState(STATE.CHARACTER_SELECT);
		}
	
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 待機状態の終了.
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	private void exitWait(FsmSystem fsm){
		// Leaving wait restores the arrow hidden on entry, clears input and hides the waiting
		// text.
		if (arrow != null)
		{
			arrow.SetActive(true);
		}

		resetInput();

		if (_waitingText != null)
		{
			_waitingText.SetActive(false);
		}
	}

	/// <summary>
	/// ステートを戻す
	/// </summary>
	/// <param name="stateName">State name.</param>
	private void setPreviousState(string stateName)
	{
		// Used only by backFromSubmit; the cancel sound plays before the state changes.
		if(_ui != null)
		{
			// キャンセル音を鳴らす
			_ui.playCancelSE();
		}

		fsm.setState(stateName);
	}

	/// <summary>
	/// コントロール選択から次のステートへ
	/// </summary>
	protected override void nextFromControl()
	{
		// The pad indicator is cleared first, even if the panel then refuses a NONE choice.
		if(_ui != null)
		{
			// コントローラ消去しておく
			_ui.setPadIndex(_characterIndex, -1);
		}

		// NONE empties the slot. The panel can refuse it, which plays the inactive sound;
		// otherwise the character is released and the slot goes straight to submit.
		if (controlList.getSelectedType() == BattleDef.CONTROL_TYPE.NONE)
		{
			if(_ui != null)
			{
				if(!_ui.canFixNonePlayer(_characterIndex))
				{
					_ui.playInactiveSE();
					return;
				}
			}

			UIUtility.playUISE("SE_sys_cmn_00");
			setCharacterControlType(BattleDef.CONTROL_TYPE.NONE);

			if(_ui != null)
			{
				_ui.setUsedCharacter(-1, _characterIndex);
			}

			goSubmitState();
		}
		else
		{
			// Any other choice becomes COM. Releasing the slot's character first lets
			// getUnusedCharacterId return it again; the returned id is then claimed and selected
			// with the standard top knot.
			setCharacterControlType(BattleDef.CONTROL_TYPE.COM);

			if(_ui != null)
			{
				_ui.setUsedCharacter(-1, _characterIndex);
				int characterId = _ui.getUnusedCharacterId();
				_ui.setUsedCharacter(characterId, _characterIndex);
				setCharacter(characterId);

				// トップノットは[標準]を選択
				if(topKnotList != null)
				{
					CharacterDataManager.TopKnotID setId = characterParam.topKnotId;
					setId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
					setId.topKnotId = 0;
					topKnotList.setSelectType(setId);
				}
			}

			// 確定直前にParamに設定する.
			setSelectedCharacterId();
			setSelectedTopknotId();

			UIUtility.playUISE("SE_sys_cmn_00");

			// In team battles a COM slot still picks a team; otherwise it is marked joined and
			// submitted.
			if (isTeamBattle)
			{
				fsm.setState(STATE.TEAM_SELECT);
			}
			else
			{
				if(_ui != null)
				{
					_ui.setCharacterJoinState(_characterIndex, true, isTeamBattle);
				}

				goSubmitState();
			}
		}
	}
	
	/// <summary>
	/// コントロール選択から前のステートへ
	/// </summary>
	protected override void backFromControl()
	{
		// プレイヤーの場合、戻ったらすぐに変更する
		if(_ui != null)
		{
			// Only if the panel releases this slot does it take back its own control and wait;
			// when unFixCharacter returns false nothing changes.
			if (_ui.unFixCharacter(_characterIndex, controlPlayer))
			{
				controlPlayer = _characterIndex;
				fsm.setState(STATE.WAIT);
			}
		}
	}

	/// <summary>
	/// NPC参加ありからの変更.
	/// </summary>
	protected override void changeDispControl()
	{
		// Without NPC joining, the control choice cannot be cycled away from its starting value.
		if (!_isJoinNPC)
		{
			// NPC参加なしでは変更させない
			return;
		}
		base.changeDispControl();
	}

	/// <summary>
	/// チーム選択から次のステートへ
	/// </summary>
	protected override void nextFromTeam()
	{
		// A COM slot skips character selection and submits once the panel accepts its parameters.
		// A refusal plays the inactive sound, clears input and returns before the team UI refresh
		// and confirm sound. Player slots go on to character selection.
		if (characterParam.controlType == BattleDef.CONTROL_TYPE.COM)
		{
			if(_ui != null)
			{
				if(!_ui.canFixSelectedParam(_characterIndex))
				{
					_ui.playInactiveSE();
					resetInput();
					return;
				}
			}

			goSubmitState();
		}
		else
		{
			fsm.setState(STATE.CHARACTER_SELECT);
		}

		// Both paths refresh every team display for the chosen team.
		if(_ui != null)
		{
			TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
			_ui.dispAllTeamUIs(_characterIndex, teamType);
		}

		UIUtility.playUISE("SE_sys_cmn_00");
	}

	/// <summary>
	/// チーム選択から前のステートへ
	/// </summary>
	protected override void backFromTeam()
	{
		// プレイヤーの参加状況を確認してステートを進める.
		if (_characterIndex == CHARACTER1_INDEX)
		{
			// Slot 0 backs out of the whole character select, but only while the panel is in its
			// main state; otherwise only the cancel sound plays.
			if (_ui != null && _ui.isMainState)
			{
				_ui.onCancelCharacterSelect();
			}
		}
		else if (characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER)
		{
			// A COM or NONE slot goes back to choosing its control type.
			fsm.setState(STATE.CONTROL_SELECT);
		}
		else if (controlPlayer != _characterIndex)
		{
			// A player slot currently driven by another player is reset to COM in both the list
			// and the parameter and left waiting.
			if (controlList != null)
			{
				controlList.setSelectType(BattleDef.CONTROL_TYPE.COM);
			}
			setCharacterControlType(BattleDef.CONTROL_TYPE.COM);
			fsm.setState(STATE.WAIT);
		}
		else
		{
			// A player slot driving itself drops to COM and waits, and the panel is asked to find
			// the next slot to control.
			setCharacterControlType(BattleDef.CONTROL_TYPE.COM);
			fsm.setState(STATE.WAIT);
			_ui.searchNextControlInfo();
		}

		//前画面へ戻る際のキャンセル音を鳴らす
		UIUtility.playUISE("SE_sys_cmn_01");
	}

	/// <summary>
	/// チーム未選択	中立から戻す/
	/// </summary>
	protected override void changeDispTeam()
	{
		// Move the team selection by moveDirection and redraw this slot's emblem and team color to
		// match.
		teamController.updateContents(moveDirection);

		if(_ui != null)
		{
			TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();

			// チームエンブレム表示
			_ui.dispTeamEmblem(_characterIndex, teamType);

			// チームカラー表示
			_ui.dispTeamColor(_characterIndex, teamType);
		}

		// 矢印の状態切り替え
		activeArrowAnimator();

		//アクティブ状態コンテンツが切り替えられたときのSEを鳴らす
		UIUtility.playUISE("SE_sys_cmn_02");
	}

	/// <summary>
	/// キャラクター選択から前のステートへ
	/// </summary>
	protected override void backFromCharacter()
	{
        // In a team battle the previous step is team selection for a player and control selection
        // otherwise, even for slot 0. The other branches mirror backFromTeam, and input is cleared
        // afterwards.
        if (isTeamBattle)
        {
            if (characterParam.controlType == BattleDef.CONTROL_TYPE.PLAYER)
            {
                fsm.setState(STATE.TEAM_SELECT);
            }
            else
            {
                fsm.setState(STATE.CONTROL_SELECT);
            }
        }
		else if (_characterIndex == CHARACTER1_INDEX)
		{
			if (_ui != null && _ui.isMainState)
			{
				_ui.onCancelCharacterSelect();
			}
		}
		else if (characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER)
		{
			fsm.setState(STATE.CONTROL_SELECT);
		}
		else if (controlPlayer != _characterIndex)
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
			_ui.searchNextControlInfo();
		}

		//前画面へ戻る際のキャンセル音を鳴らす
		UIUtility.playUISE("SE_sys_cmn_01");

		resetInput();
	}

	/// <summary>
	/// 次のキャラクター表示.
	/// </summary>
	protected override void changeDispCharacter()
	{
		base.changeDispCharacter();

		// COM用の画像を設定する
		if(_ui != null)
		{
			// Show the newly highlighted character as this slot's COM image; the id passed is the
			// entry's display order.
			_ui.changeCOMCharacter(characterList.getSelectedCharaId(), _characterIndex);
		}
	}

	/// <summary>
	/// トップノットカテゴリー選択から次のステートへ
	/// </summary>
	protected override void nextFromTopknotCategory()
	{
		bool bUISe = true;
		// Category -1 is the standard top knot: it is written into the parameter and the slot
		// submits without visiting top knot selection. Any other category opens the top knot list.
		if(topKnotList != null && topKnotList.getCategoryId() == -1)
		{
			// Team battles first need the panel to accept the selection; a refusal returns before
			// the confirm sound.
			if(isTeamBattle && _ui != null)
			{
				if(!_ui.canFixSelectedParam(_characterIndex))
				{
					_ui.playInactiveSE();
					bUISe = false;
					return;
				}
			}

			// 標準の場合は次のステートに進まない.
			// トップノットを選択するとステートを進める.
			TopKnotInfoDataTable.TopKnotInfoData topknotInfo = topKnotList.getSelectedTopKnotInfo();

			if(topknotInfo != null)
			{
				this.characterParam.topKnotId.set(topknotInfo);
			}

			// 「標準」の場合はゲームモードによっては最終シーンに進む.
			goSubmitState();
		}
		else
		{
			fsm.setState(STATE.TOPKNOT_SELECT);
		}

		// キャラ確定SEを鳴らす
		if(bUISe)
		{
			UIUtility.playUISE("SE_sys_cmn_00");
		}
	}
	
	protected override void nextFromTopknot()
	{
		// Same team battle acceptance check as the category step, run before the base confirms the
		// top knot.
		if(isTeamBattle && _ui != null)
		{
			if(!_ui.canFixSelectedParam(_characterIndex))
			{
				_ui.playInactiveSE();
				return;
			}
		}

		// このスクリプトではキャラ確定SEを鳴らさない
		base.nextFromTopknot();
	}

	/// <summary>
	/// 確定から前のステートへ
	/// </summary>
	protected override void backFromSubmit()
	{
		string stateName = string.Empty;

		// Back from submit returns to the step that led there: control selection for COM or NONE,
		// the category list when the standard top knot was used, otherwise top knot selection.
		if (characterParam.controlType == BattleDef.CONTROL_TYPE.NONE || characterParam.controlType == BattleDef.CONTROL_TYPE.COM)
		{
			stateName = STATE.CONTROL_SELECT;
		}
		else if (topKnotList.getCategoryId() == -1)
		{
			stateName = STATE.TOPKNOT_CATEGORY_SELECT;
		}
		else
		{
			stateName = STATE.TOPKNOT_SELECT;
		}

		// ステートを戻す
		setPreviousState(stateName);
	}
}
