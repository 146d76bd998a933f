/*
 * Drives the on-screen UI of a two-team multiplayer battle. A state machine built in Start and
 * stepped in every Update switches canvases and animations between appear demo, wait, countdown,
 * main play, round finish, result, rematch and pause. init must run once per battle with the
 * player indices and rule type: it picks the rule-specific UI, prepares the blue and red
 * TeamUIData and completes the listener bundle that Awake began. Battle code pushes names, points,
 * emblems, timer values and team swaps in, while animation events return through
 * onUIAnimationEvent and user choices leave as INTERACTION_MSG values sent to a single registered
 * receiver.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract partial class AbstractGPMultiBattleUIBase : AbstractBattleUIBase, AbstractGPBattleSceneBase.IBattleInfoListener, UIAnimationEvent.IUIAnimationEventListener, IGetPlayerIndexTeamSort {
	/// <summary>
	/// These state queries are true only while _fsm is in that exact state, so isPause turns false
	/// as soon as onClosedPause moves the machine back to MAIN.
	/// </summary>
	public bool isPause {
		get {
			return _fsm.isState(STATE.PAUSE);
		}
	}


	public bool isCountDown {
		get {
			return _fsm.isState(STATE.COUNT_DOWN);
		}
	}


	public bool isResult {
		get {
			return _fsm.isState(STATE.RESULT);
		}
	}


	public bool isResultWhenDraw {
		get {
			return _fsm.isState(STATE.RESULT_WHEN_DRAW);
		}
	}


	public bool isRoundFinish {
		get {
			return _fsm.isState(STATE.ROUND_FINISH);
		}
	}


	/// <summary>
	/// Advanced by respawn-change animation events in onUIAnimationEvent and put back to IDLE on
	/// rematch; callers poll it to learn how far the respawn-change wipe has played.
	/// </summary>
	public RESPAWN_CHANGE_STATE respawnChangeState {
		get {
			return _respawnChangeState;
		}
	}


	public PlayerIndexTeamSort playerIndexTeamSort {
		get {
			return _teamSort;
		}
	}


	/// <summary>
	/// The order matters: the base init must receive the rule text before the team sort and sub-UIs
	/// are set up. The team and rule listeners are filled here and not in Awake, because they
	/// depend on which rule UI the rule type selects.
	/// </summary>
	public void init(int[] playerIndices, int[] enablePausePlayers, PlayerController player, BattleCameraController camera,
		GPMapInfoTypedef.RULE_TYPE ruleType) {
		if (_cockPitTransform != null) {
			_cockPitTransform.localScale = Vector3.one * COCKPIT_UI_SCALE;
		}
		if (_startUITransform != null) {
			_startUITransform.localScale = Vector3.one * ENTRY_UI_SCALE;
		}
		if (_resultUITransform != null) {
			_resultUITransform.localScale = Vector3.one * RESULT_UI_SCALE;
		}

		// A rule type outside RULE_TEXTS passes INVALID_RULE_TEXT on to the base class instead of
		// throwing.
		int ruleText = INVALID_RULE_TEXT;
		if (RULE_TEXTS.isValidIndex((int) ruleType)) {
			ruleText = RULE_TEXTS[(int) ruleType];
		}
		base.init(playerIndices, enablePausePlayers, player, camera, ruleText);

		_teamSort.init(playerIndices);

		if (_gpCockpitPlayersUI != null) {
			_gpCockpitPlayersUI.setPlayerIndexTeamSort(this);
		}

		if (_cockpitPlayersUI != null) {
			_cockpitPlayersUI.init(playerIndices, 0, null, null);
		}

		AbstractGrandPrixRuleUIBase grandPrixRuleUI = null;
		// When the rule type has no entry, _currentGrandPrixRuleUI stays null and every later
		// rule-UI call is skipped by its null check.
		if (_grandPrixRuleUIs != null && _grandPrixRuleUIs.isValidIndex((int) ruleType)) {
			grandPrixRuleUI = _grandPrixRuleUIs[(int) ruleType];
		}
		_currentGrandPrixRuleUI = grandPrixRuleUI;
		if (_currentGrandPrixRuleUI != null) {
			_currentGrandPrixRuleUI.init();
		}

		if (_gpNamePlatesUI != null) {
			_gpNamePlatesUI.init(ruleType, player, camera);
		}

		// Players are split evenly between the two teams, so four indices give each team two
		// active panels, and a null array gives zero.
		int memberCount = playerIndices == null ? 0 : playerIndices.Length / 2;
		_redTeamUIData.init(memberCount);
		_blueTeamUIData.init(memberCount);

		resetNamePlates();

		// Both casts yield null when the selected rule UI does not implement that listener
		// interface, so a receiver of the bundle may find either entry empty.
		_multiBattleListenerInfo.teamInfoListener = grandPrixRuleUI as AbstractGPRule.ITeamInfoListenerBase;
		_multiBattleListenerInfo.ruleInfoListener = grandPrixRuleUI as AbstractGPRule.IRuleInfoListenerBase;
	}


	/// <summary>
	/// Unlike changeMainState, the state changes here run _fsm.execute() at once, so the new
	/// state's entry and first exec happen in this call instead of waiting for the next Update.
	/// </summary>
	public void changeAppearDemoState() {
		_fsm.setState(STATE.APPEAR_DEMO);
		_fsm.execute();
	}


	public virtual void changeMainState() {
		_fsm.setState(STATE.MAIN);
	}


	public void changeWaitState() {
		_fsm.setState(STATE.WAIT);
		_fsm.execute();
	}


	/// <summary>
	/// The isCountDown guard stops a second call from restarting the animation. The animation
	/// starts even without _countDownUI, but in that case the state stays where it was and no end
	/// event can arrive.
	/// </summary>
	public void changeCountDownState() {
		if (isCountDown) {
			return;
		}

		startAnimation(_countDownAnimator);

		// STARTカウントダウン終了タイミングで入るのでカウントダウンUIはnullでOK

		if (_countDownUI == null) {
			return;
		}

		_fsm.setState(STATE.COUNT_DOWN);
		// The countdown UI reports its animation events back to onUIAnimationEvent, which can move
		// the machine on to WAIT.
		_countDownUI.setListener(this);
		_fsm.execute();
	}


	/// <summary>
	/// Both values are read by entryRoundFinish, which runs inside the execute below, so they must
	/// be stored before the state changes.
	/// </summary>
	public void changeRoundFinishState(MoveSceneParam.GPTeamParam.TEAM_TYPE perfectFinishTeam, int currentRoundCount) {
		_perfectFinishTeam = perfectFinishTeam;
		_currentRoundCount = currentRoundCount;

		_fsm.setState(STATE.ROUND_FINISH);
		_fsm.execute();
	}


	public void changeResultState() {
		_fsm.setState(STATE.RESULT);
		_fsm.execute();
	}


	public void changeResultWhenDrawState() {
		_fsm.setState(STATE.RESULT_WHEN_DRAW);
		_fsm.execute();
	}


	public void changeRematchState() {
		_fsm.setState(STATE.REMATCH);
		_fsm.execute();
	}


	public void startWarningTextAnimation() {
		startAnimation(_warningTextAnimator);
	}


	public void resetWarningTextAnimation() {
		resetAnimation(_warningTextAnimator);
	}


	public void startRoundFinishTextAnimation() {
		startAnimation(_roundFinishTextAnimator);
	}


	public void resetRoundFinishTextAnimation() {
		resetAnimation(_roundFinishTextAnimator);
	}


	public void startPerfectTextAnimation() {
		startAnimation(_perfectTextAnimator);
	}


	public void resetPerfectTextAnimation() {
		resetAnimation(_perfectTextAnimator);
	}


	public void startBonusTextAnimation() {
		startAnimation(_bonusTextAnimator);
	}


	public void resetBonusTextAnimation() {
		resetAnimation(_bonusTextAnimator);
	}


	/// <summary>
	/// swapTeamUI toggles, so calling it only while swapped brings the layout back to the unswapped
	/// order.
	/// </summary>
	public void resetSwapTeamUI() {
		if (!_isSwapTeam) {
			return;
		}
		swapTeamUI();
	}


	/// <summary>
	/// Result icons are held per team member, so the global player index is first turned into a
	/// team and member slot; an index the team sort does not know is ignored.
	/// </summary>
	public void setResultIcon(int playerIndex, Sprite icon) {
		MoveSceneParam.GPTeamParam.TEAM_TYPE team;
		int memberIndex;

		if (!_teamSort.getMemberIndex(playerIndex, out memberIndex, out team)) {
			return;
		}

		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE: _blueTeamUIData.setResultIcon(memberIndex, icon); break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED: _redTeamUIData.setResultIcon(memberIndex, icon); break;
		}
	}


	/// <summary>
	/// The cockpit and name-plate UIs are keyed by player index and are updated even when the team
	/// sort cannot place the player; only the team panels need the member slot.
	/// </summary>
	public void setPlayerName(int playerIndex, string playerName, LocaleManager.LANGUAGE language, string characterLocaleKey) {
		string langCode = LocaleManager.toLanguageCode(language);
		if (_cockpitPlayersUI != null) {
			_cockpitPlayersUI.setPlayerName(playerIndex, playerName, langCode);
		}
		if (_gpNamePlatesUI != null) {
			_gpNamePlatesUI.setPlayerName(playerIndex, playerName, langCode);
		}
		MoveSceneParam.GPTeamParam.TEAM_TYPE team;
		int memberIndex;
		if (!_teamSort.getMemberIndex(playerIndex, out memberIndex, out team)) {
			return;
		}

		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE: _blueTeamUIData.setName(memberIndex, playerName, langCode, characterLocaleKey); break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED: _redTeamUIData.setName(memberIndex, playerName, langCode, characterLocaleKey); break;
		}
	}


	/// <summary>
	/// Returns an empty string, with the out values left as getMemberIndex set them, when the
	/// player has no team slot or the team is neither blue nor red.
	/// </summary>
	public string getScoreBoardPlayerName(int playerIndex, out int memberIndex, out MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
		if (!_teamSort.getMemberIndex(playerIndex, out memberIndex, out team)) {
			return string.Empty;
		}

		var playerName = string.Empty;
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE: playerName = _blueTeamUIData.getScoreBoardPlayerName(memberIndex); break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED: playerName = _redTeamUIData.getScoreBoardPlayerName(memberIndex); break;
		}
		return playerName;
	}


	public void setSkillIcon(int playerIndex, Sprite skillIcon, Sprite cooldownIcon) {
		if (_gpNamePlatesUI == null) {
			return;
		}

		_gpNamePlatesUI.setSkillIcon(playerIndex, skillIcon, cooldownIcon);
	}


	/// <summary>
	/// The display is redrawn only when getIntTimer changes from the value stored at the last
	/// redraw, so several frames within the same whole count cost one update.
	/// </summary>
	public void onChangeBattleTime(Timer timer) {
		if (timer == null) {
			return;
		}

		int intTimer = timer.getIntTimer();
		if (_prevTimer == intTimer) {
			return;
		}

		int minutes = timer.getRemainingMinutes();
		int seconds = timer.getRemainingSeconds();
		showTime(minutes, seconds);

		if (_finishCountDown != null) {
			_finishCountDown.changeCount(timer.getIntTimer());
		}

		_prevTimer = intTimer;
	}


	public void hideBlackScreen() {
		if (_blackScreen == null) {
			return;
		}

		_blackScreen.SetActive(false);
	}


	/// <summary>
	/// The flag, the team sort mapping and each sub-UI are flipped together; if one of them were
	/// skipped, member indices would point at the other team's panels.
	/// </summary>
	public virtual void swapTeamUI() {
		_isSwapTeam = !_isSwapTeam;
		_teamSort.swapTeamIndex();

		if (_gpCockpitPlayersUI != null) {
			_gpCockpitPlayersUI.swapTeamUI();
		}
		if (_currentGrandPrixRuleUI != null) {
			_currentGrandPrixRuleUI.swapTeamUI();
		}
		if (_gpNamePlatesUI != null) {
			_gpNamePlatesUI.swapTeamUI();
		}
	}


	/// <summary>
	/// Odd rounds are drawn swapped and even rounds unswapped. For round 3, 3 % 2 == 1 asks for
	/// swapped; if _isSwapTeam is already true nothing changes, otherwise one toggle brings it into
	/// line.
	/// </summary>
	public void swapTeamUI(int round) {
		var isSwapTeam = (round % 2) == 1;
		if (_isSwapTeam == isSwapTeam) {
			return;
		}
		swapTeamUI();
	}


	public void respawnChangeSlideOut() {
		if (_respawnChangeAnimator == null) {
			return;
		}

		_respawnChangeAnimator.SetTrigger(SLIDE_OUT_TRIGGER);
	}


	/// <summary>
	/// The listener is attached before the trigger fires, so the respawn-change animation events
	/// that set _respawnChangeState reach this object.
	/// </summary>
	public void respawnChangeSlideIn() {
		if (_respawnChangeAnimator == null) {
			return;
		}

		if (_respawnChangeUI != null) {
			_respawnChangeUI.setListener(this);
		}

		_respawnChangeAnimator.SetTrigger(SLIDE_IN_TRIGGER);
	}


	public void slideOutBlack() {
		if (_sliderBlackAnimator == null) {
			return;
		}

		playWipeSE();

		_sliderBlackAnimator.SetTrigger(SLIDE_OUT_TRIGGER);
	}


	public void slideInBlack() {
		if (_sliderBlackAnimator == null) {
			return;
		}

		playWipeSE();

		_sliderBlackAnimator.SetTrigger(SLIDE_IN_TRIGGER);
	}


	public void slideResetBlack() {
		if (_sliderBlackAnimator == null) {
			return;
		}

		_sliderBlackAnimator.SetTrigger(SLIDE_RESET_TRIGGER);
	}


	/// <summary>
	/// isReverse is handed to the team animator to choose the slide direction; a team value other
	/// than BLUE or RED plays no sound and moves nothing.
	/// </summary>
	public void slideOutTeam(MoveSceneParam.GPTeamParam.TEAM_TYPE team, bool isReverse = false) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
			playWipeSE();
			_blueTeamUIData.startSlideOut(isReverse);
			break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
			playWipeSE();
			_redTeamUIData.startSlideOut(isReverse);
			break;
		}
	}


	public void slideInTeam(MoveSceneParam.GPTeamParam.TEAM_TYPE team, bool isReverse = false) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
			playWipeSE();
			_blueTeamUIData.startSlideIn(isReverse);
			break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
			playWipeSE();
			_redTeamUIData.startSlideIn(isReverse);
			break;
		}
	}


	public void dispTeamPlayerNames(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
			playDispNamePlateSE();
			_blueTeamUIData.setActiveNamePanelsObject(true);
			break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
			playDispNamePlateSE();
			_redTeamUIData.setActiveNamePanelsObject(true);
			break;
		}
	}


	public void hideTeamPlayerNames(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE: _blueTeamUIData.setActiveNamePanelsObject(false); break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED: _redTeamUIData.setActiveNamePanelsObject(false); break;
		}
	}


	/// <summary>
	/// Blue takes the first entry of BattleDef.TEAM_COLORS and red the second; if that entry is
	/// missing, none of the three emblem sets is changed for the team.
	/// </summary>
	public void setTeamEmblem(MoveSceneParam.GPTeamParam.TEAM_TYPE team, Sprite emblem, Sprite emblemGray, Sprite emblemOutline) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
			if (!BattleDef.TEAM_COLORS.isValidIndex(0)) {
				break;
			}
			var color = BattleDef.TEAM_COLORS[0];
			_blueTeamUIData.setEmblem(emblem, color);
			_blueTeamUIData.setEmblemGrey(emblemGray, color);
			_blueTeamUIData.setEmblemOutline(emblemOutline, color);
			break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
			if (!BattleDef.TEAM_COLORS.isValidIndex(1)) {
				break;
			}
			color = BattleDef.TEAM_COLORS[1];
			_redTeamUIData.setEmblem(emblem, color);
			_redTeamUIData.setEmblemGrey(emblemGray, color);
			_redTeamUIData.setEmblemOutline(emblemOutline, color);
			break;
		}
	}


	public void setPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex, int mainPoint, int subPoint) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
			_blueTeamUIData.setPoint(memberIndex, mainPoint, subPoint);
			break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
			_redTeamUIData.setPoint(memberIndex, mainPoint, subPoint);
			break;
		}
	}


	public void setTeamPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE: _blueTeamUIData.setTeamPoint(point); break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED: _redTeamUIData.setTeamPoint(point); break;
		}
	}


	public void setTeamDeathCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int deathCount) {
		switch (team) {
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE: _blueTeamUIData.setTeamDeathCount(deathCount); break;
		case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED: _redTeamUIData.setTeamDeathCount(deathCount); break;
		}
	}


	public void startResult(MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeam, AbstractGPRule.CAUSE_OF_SETTLEMENT causeOfSettlement) {
		if (_resultUI == null) {
			return;
		}

		_resultUI.startResult(winnerTeam, causeOfSettlement);
	}


	/// <summary>
	/// Together with the next two methods this lets the caller drive the start countdown by hand:
	/// speed 0 freezes the animator's own playback, and endStartBattleCountDownAnimationControl
	/// gives it back to normal timing.
	/// </summary>
	public void startBattleStartCountDownAnimationControl() {
		if (_countDownAnimator == null) {
			return;
		}
		_countDownAnimator.speed = 0;
	}


	public void endStartBattleCountDownAnimationControl() {
		if (_countDownAnimator == null) {
			return;
		}
		_countDownAnimator.speed = 1;
	}


	/// <summary>
	/// With speed at 0 a manual Update would not advance the animator, so speed is raised to 1 only
	/// for this step. For dt = 0.016 the animation moves 0.016 seconds and freezes again; once
	/// speed is above 0 the call does nothing, to avoid double stepping.
	/// </summary>
	public void updateStartBattleCountDownAnimation(float dt) {
		if (_countDownAnimator == null ||
		    !_countDownAnimator.isActiveAndEnabled ||
		    _countDownAnimator.speed > 0.0f) {
			return;
		}

		_countDownAnimator.speed = 1;
		_countDownAnimator.Update(dt);
		_countDownAnimator.speed = 0;
	}


	public void resetCountDownAnimation() {
		resetAnimation(_countDownAnimator);
	}


	/// <summary>
	/// Puts every banner and countdown animation back to its start and turns name plates on again,
	/// so the next round starts from a clean display.
	/// </summary>
	public void reset() {
		resetReadyAnimation();
		resetBattleRuleTextAnimation();
		resetGoTextAnimation();
		resetHurryTextAnimation();
		resetWinTextAnimation();
		resetAllDeathUIs();
		resetCountDownAnimation();

		resetPerfectTextAnimation();
		resetBonusTextAnimation();
		resetRoundFinishTextAnimation();

		resetDrawTextAnimation();
		resetWarningTextAnimation();

		if (_finishCountDown != null) {
			_finishCountDown.reset();
		}

		if (_gpCockpitPlayersUI != null) {
			_gpCockpitPlayersUI.reset();
		}

		if (_gpNamePlatesUI != null) {
			_gpNamePlatesUI.setActiveNames(true);
		}
	}


	/// <summary>
	/// Events that return keep the sender's listener for later events from the same animation.
	/// FINISH_ROUND_FINISH, TO_WAIT, OPEND and any unknown key fall through to clearListener,
	/// ending the subscription.
	/// </summary>
	public void onUIAnimationEvent(string eventKey, UIAnimationEvent sender) {
		if (sender == null) {
			return;
		}

		switch (eventKey) {
		case EVENT_START_BONUS_EFFECT:
			if (_currentGrandPrixRuleUI == null) {
				return;
			}
			_currentGrandPrixRuleUI.startBonusEffect();
			return;
		// After a perfect finish the wait state is not entered here; the perfect or bonus text
		// animation sends its own ToWait event when it ends.
		case EVENT_FINISH_ROUND_FINISH:
			if (_perfectFinishTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID) {
				changeWaitState();
			}
			break;
		case EVENT_TO_WAIT:
			changeWaitState();
			break;
		case EVENT_PLAY_PERFECT_CHEER_SE:
			UIUtility.playUISE(GP_SE_PERFECT_CHEER);
			return;
		case EVENT_SET_RESPAWN_CHANGE_CLOSING:
			_respawnChangeState = RESPAWN_CHANGE_STATE.CLOSING;
			return;
		case EVENT_SET_RESPAWN_CHANGE_CLOSED:
			_respawnChangeState = RESPAWN_CHANGE_STATE.CLOSED;
			return;
		case EVENT_SET_RESPAWN_CHANGE_CHANGE_EFFECT_END:
			_respawnChangeState = RESPAWN_CHANGE_STATE.CHANGE_EFFECT_END;
			return;
		case EVENT_SET_RESPAWN_CHANGE_OPENING:
			_respawnChangeState = RESPAWN_CHANGE_STATE.OPENING;
			return;
		case EVENT_SET_RESPAWN_CHANGE_OPEND:
			_respawnChangeState = RESPAWN_CHANGE_STATE.OPEND;
			break;
		}

		sender.clearListener();
	}


	/// <summary>
	/// MultiBattleListenerInfo is a struct, so this returns a copy; a copy taken before init lacks
	/// the team and rule listeners that init fills in.
	/// </summary>
	public MultiBattleListenerInfo getMultiBattleListenerInfo() {
		return _multiBattleListenerInfo;
	}


	public void registerInteractionMsgReceiver(IInteractionMsgReceiver interactionMsgReceiver) {
		if (interactionMsgReceiver == null) {
			return;
		}

		_interactionMsgReceiver = interactionMsgReceiver;
	}


	public void unregisterInteractionReceiver() {
		_interactionMsgReceiver = null;
	}


	public void rematch() {
		sendInteractionMsg(INTERACTION_MSG.REMATCH);
	}


	public void backToSetup() {
		sendInteractionMsg(INTERACTION_MSG.BACK_TO_READY);
	}


	public void backToTop() {
		sendInteractionMsg(INTERACTION_MSG.BACK_TO_MAIN_MENU);
	}


	/// <summary>
	/// Only the sideways choice closes the dialog here; going back to rule select leaves the dialog
	/// to whatever handles the BACK_TO_READY message.
	/// </summary>
	public override void onDecideConfirmationDialog() {
		switch (dialogMode) {
		case DIALOG_MODE.TO_RULE_SELECT: sendInteractionMsg(INTERACTION_MSG.BACK_TO_READY); break;
		case DIALOG_MODE.FORCIBLY_AS_SET_SIDEWAYS:
			sendInteractionMsg(INTERACTION_MSG.FORCIBLY_AS_SET_SIDEWAYS);
			closeConfirmationDialog();
			break;
		}
	}


	/// <summary>
	/// The player index is stored first because execPause watches that same player's pause input to
	/// close the menu; onOpenedPause then switches the state machine to PAUSE.
	/// </summary>
	public override void openPause(int playerIndex) {
		_pausedPlayerIndex = playerIndex;
		setPauseDucking();
		setControlPlayerIndex(playerIndex);
		openPauseCanvas();
		UIUtility.playUISE("SE_sys_cmn_04");
		onOpenedPause();
	}


	/// <summary>
	/// Closing is only requested here; the receiver is expected to answer by calling endPause,
	/// which undoes the steps of openPause and returns the machine to MAIN.
	/// </summary>
	public override void closePause() {
		sendInteractionMsg(INTERACTION_MSG.REQUEST_END_PAUSE);
	}


	public void endPause() {
		resetPauseDucking();
		closePauseCanvas();
		closeConfirmationDialog();
		UIUtility.playUISE("SE_sys_cmn_04");
		onClosedPause();
	}


	public bool isEnableBonusPointEffect() {
		if (_currentGrandPrixRuleUI == null) {
			return false;
		}

		return _currentGrandPrixRuleUI.isEnableBonusPointEffect();
	}


	/// <summary>
	/// The pause-panel path depends on the concrete subclass, for example
	/// "/GPOfflineMultiBattle/UIRoot/PauseCanvas/Panel/" for the offline UI; the internet UI picks
	/// the free or league root by checking which UIRoot exists in the scene.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		// 決定ボタンと上方向の検索先を設定
		string sceneString = "/UIRoot/PauseCanvas/Panel/";
		if (this is GPOfflineMultiBattleUI) {
			sceneString = "/GPOfflineMultiBattle" + sceneString;
		}
		else if (this is GPInternetMultiBattleUI) {
			if (GameObject.Find("/GPInetFreeMultiBattle/UIRoot") != null) {
				sceneString = "/GPInetFreeMultiBattle" + sceneString;
			}
			else {
				sceneString = "/GPInetLeagueMultiBattle" + sceneString;
			}
		}
		else if (this is GPLocalNetMultiBattleUI) {
			sceneString = "/GPLocalNetMultiBattle" + sceneString;
		}
		var forciblyAsSetSidewaysButton = GameObject.Find(sceneString + "ForciblyAsSetSidewaysButton");
		// WIN研修用に「横向扱」ボタンは有効化しないでおく
		if (forciblyAsSetSidewaysButton) {
			forciblyAsSetSidewaysButton.SetActive(false);
			var forciblyAsSetSidewaysButton_Button = forciblyAsSetSidewaysButton.GetComponent<Button>();
			var resumeButton = GameObject.Find(sceneString + "ResumeButton");
			if (resumeButton) {
				var resumeButton_Button = resumeButton.GetComponent<Button>();
				var navigation = resumeButton_Button.navigation;
				navigation.selectOnDown = forciblyAsSetSidewaysButton_Button.navigation.selectOnDown;
				resumeButton_Button.navigation = navigation;
			}
			var ruleSelectButton = GameObject.Find(sceneString + "RuleSelectButton");
			if (ruleSelectButton) {
				ruleSelectButton.transform.position = forciblyAsSetSidewaysButton.transform.position;
				var ruleSelectButton_Button = ruleSelectButton.GetComponent<Button>();
				var navigation = ruleSelectButton_Button.navigation;
				navigation.selectOnUp = forciblyAsSetSidewaysButton_Button.navigation.selectOnUp;
				ruleSelectButton_Button.navigation = navigation;
			}
		}

		//速度警告表示を追加
		var speedWarnigCanvas_path = "/GPOfflineMultiBattle/UIRoot/";
		if (GameObject.Find(speedWarnigCanvas_path + "SpeedWarningCanvas") != false) {
			GameObject.Find(speedWarnigCanvas_path + "SpeedWarningCanvas").SetActive(true);
			_objectSpeedYellow = GameObject.Find(speedWarnigCanvas_path + "SpeedWarningCanvas/Yellow");
			_objectSpeedRed = GameObject.Find(speedWarnigCanvas_path + "SpeedWarningCanvas/Red");
		}

		// Cockpit and name-plate listeners are fixed serialized references, so they are wired here
		// once; the team and rule entries depend on the rule type and are set in init.
		_multiBattleListenerInfo.battleInfoListener = this;
		_multiBattleListenerInfo.cockpitActionListener = _gpCockpitPlayersUI;
		_multiBattleListenerInfo.cockpitMemberInfoListener = _gpCockpitPlayersUI;
		_multiBattleListenerInfo.cockpitPlayerRespawnActionListener = _gpCockpitPlayersUI;
		_multiBattleListenerInfo.cockpitPlayerChangeParamsListener = _gpCockpitPlayersUI;
		_multiBattleListenerInfo.namePlateActionListener = _gpNamePlatesUI;
		_multiBattleListenerInfo.namePlateMemberInfoListener = _gpNamePlatesUI;
		_multiBattleListenerInfo.namePlatePlayerChangeParamsListener = _gpNamePlatesUI;
		_multiBattleListenerInfo.namePlateTeamInfoListener = _gpNamePlatesUI;
	}


	/// <summary>
	/// The state ids returned by add are stored in STATE, so state changes and the is-state queries
	/// only work once Start has run; there are ten add calls here and ten fields in State.
	/// </summary>
	private void Start() {
		_fsm.init(10);
		// 初期化
		STATE.INIT = _fsm.add(new FsmState("init", entryInit));
		// 登場デモ
		STATE.APPEAR_DEMO = _fsm.add(new FsmState("appearDemo", entryAppearDemo, null, exitAppearDemo));
		// ウェイト
		STATE.WAIT = _fsm.add(new FsmState("wait", null, execWait));
		STATE.COUNT_DOWN = _fsm.add(new FsmState("countDown", null, execCountDown));
		// 走行中
		STATE.MAIN = _fsm.add(new FsmState("main", entryMain, execMain));
		// ラウンド終了
		STATE.ROUND_FINISH = _fsm.add(new FsmState("roundFinish", entryRoundFinish, execRoundFinish, exitRoundFinish));
		// 結果表示
		STATE.RESULT = _fsm.add(new FsmState("result", entryResult));
		// リザルト画面表示(アニメーション用)
		STATE.RESULT_WHEN_DRAW = _fsm.add(new FsmState("resultWhenDraw", entryResultWhenDraw));
		// 再戦中
		STATE.REMATCH = _fsm.add(new FsmState("rematch", entryRematch));
		// ポーズ中
		STATE.PAUSE = _fsm.add(new FsmState("pause", null, execPause));

		_fsm.execute();
	}

    /// <summary>
    /// The state machine runs first, then the frame-rate warning is updated for this frame.
    /// </summary>
    private void Update() {
		_fsm.execute();

		// 速度計算
		float tmp_fps = 1f / Time.deltaTime;
		bool tmp_red = false;
		bool tmp_yellow = false;

		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<global::SaveDataManager>.getInstance().systemData;
		// Measurement runs only while the VSYNC setting is nonzero; otherwise both flags stay
		// false and both warnings are hidden.
		if (systemData.getSteamSettingAt((int)SaveDataManager.STEAM_WORK_INDEX.VSYNC) != 0)
		{
			if (tmp_fps >= RENDERRATE_THRESHOLD_RED)
			{
				_lowSpeedCountRed = Time.realtimeSinceStartup;
			}
			if (tmp_fps >= RENDERRATE_THRESHOLD_YELLOW)
			{
				_lowSpeedCountYellow = Time.realtimeSinceStartup;
			}

			// Red is tested first, so it replaces yellow instead of both showing at once.
			if (Time.realtimeSinceStartup - _lowSpeedCountRed >= 1.0f)
			{
				tmp_red = true;
			}
			else if (Time.realtimeSinceStartup - _lowSpeedCountYellow >= 1.0f)
			{
				tmp_yellow = true;
			}
		}

		// 計算結果表示
		if (_objectSpeedRed) {
			_objectSpeedRed.SetActive(tmp_red);
		}
		if (_objectSpeedYellow) {
			_objectSpeedYellow.SetActive(tmp_yellow);
		}
	}


	/// <summary>
	/// Before the demo the start/result canvas is hidden and the battle HUD is fully transparent,
	/// with only the start root left active.
	/// </summary>
	private void entryInit(FsmSystem fsm) {
		if (_startAndResultCanvas != null) {
			_startAndResultCanvas.SetActive(false);
		}

		if (_battleCanvas != null) {
			_battleCanvas.alpha = 0;
		}

		if (_startRoot != null) {
			_startRoot.SetActive(true);
		}
	}


	protected void entryAppearDemo(FsmSystem fsm) {
		if (_startAndResultCanvas != null) {
			_startAndResultCanvas.SetActive(true);
		}

		if (_battleCanvas != null) {
			_battleCanvas.alpha = 0;
		}

		if (_startRoot != null) {
			_startRoot.SetActive(true);
		}
	}


	/// <summary>
	/// Leaving the demo hands the screen over to the battle HUD: the start canvas and root go off
	/// and the HUD becomes fully opaque.
	/// </summary>
	protected void exitAppearDemo(FsmSystem fsm) {
		if (_startAndResultCanvas != null) {
			_startAndResultCanvas.SetActive(false);
		}

		// 戦闘中間ファイルとピッタリの時間にしたかったので
		if (_battleCanvas != null) {
			_battleCanvas.alpha = 1;
		}

		if (_startRoot != null) {
			_startRoot.SetActive(false);
		}
	}


	protected FsmSystem.ACTION execWait(FsmSystem fsm) {
		updateUI();
		return FsmSystem.ACTION.END;
	}


	protected FsmSystem.ACTION execCountDown(FsmSystem fsm) {
		updateUI();
		return FsmSystem.ACTION.END;
	}


	protected void entryMain(FsmSystem fsm) {
		if (_gpNamePlatesUI != null) {
			_gpNamePlatesUI.setActiveNames(false);
		}
	}


	/// <summary>
	/// Pause input is polled in enablePausePlayers order and only the first player pressing it
	/// sends a request. The same _requestPauseParam instance is reused for each request, and the
	/// pause itself is opened only when the receiver reacts.
	/// </summary>
	protected FsmSystem.ACTION execMain(FsmSystem fsm) {
		updateUI();

		if (enablePausePlayers == null) {
			return FsmSystem.ACTION.END;
		}

		for (int index = 0; index < enablePausePlayers.Length; ++index) {
			int playerIndex = enablePausePlayers[index];
			if (!UIUtility.isInputPause(playerIndex)) {
				continue;
			}

			_requestPauseParam.setPlayerIndex(playerIndex);
			sendInteractionMsg(INTERACTION_MSG.REQUEST_START_PAUSE, _requestPauseParam);
			break;
		}

		return FsmSystem.ACTION.END;
	}


	/// <summary>
	/// The round count is substituted into the round-finish text before any animation starts. The
	/// branch then picks which banners play and which of them gets the listener that later reports
	/// FinishRoundFinish or ToWait.
	/// </summary>
	protected void entryRoundFinish(FsmSystem fsm) {
		_intReplaceProc.setNumber(_currentRoundCount);
		if (_roundFinishLocale != null) {
			_roundFinishLocale.setLocaleString(ROUND_FINISH_TEXT, _intReplaceProc);
		}

		if (_perfectFinishTeam != MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID) {
			if (_currentGrandPrixRuleUI != null && _currentGrandPrixRuleUI.isEnableBonusPointEffect()) {
				startRoundFinishTextAnimation();
				startPerfectTextAnimation();
				startBonusTextAnimation();
				if (_bonusPointText != null) {
					// The bonus value is shown with an explicit sign by the converter before the
					// bonus animation reaches it.
					_bonusPointText.text = _bonusI2SCnv.addPlusSignConvert(_currentGrandPrixRuleUI.getBonusPoint());
				}
				if (_bonusTextUI != null) {
					_bonusTextUI.setListener(this);
				}
			} else {
				startRoundFinishTextAnimation();
				startPerfectTextAnimation();

				if (_perfectTextUI != null) {
					_perfectTextUI.setListener(this);
				}
			}
		} else {
			startRoundFinishTextAnimation();

			if (_roundFinishTextUI != null) {
				_roundFinishTextUI.setListener(this);
			}
		}
	}


	protected FsmSystem.ACTION execRoundFinish(FsmSystem fsm) {
		updateUI();
		return FsmSystem.ACTION.END;
	}


	/// <summary>
	/// Clearing the perfect team here matters because onUIAnimationEvent reads it; a leftover value
	/// would stop the next normal round finish from reaching WAIT.
	/// </summary>
	protected void exitRoundFinish(FsmSystem fsm) {
		_perfectFinishTeam = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;

		resetRoundFinishTextAnimation();
		resetPerfectTextAnimation();
		resetBonusTextAnimation();
		_currentRoundCount = 0;
	}


	/// <summary>
	/// A decisive result hides the battle HUD and switches both team panels into result mode.
	/// </summary>
	protected void entryResult(FsmSystem fsm) {
		if (_startAndResultCanvas != null) {
			_startAndResultCanvas.SetActive(true);
		}

		if (_battleCanvas != null) {
			_battleCanvas.alpha = 0;
		}

		if (_resultRoot != null) {
			_resultRoot.SetActive(true);
		}

		_redTeamUIData.setResultMode(true);
		_blueTeamUIData.setResultMode(true);
	}


	/// <summary>
	/// Unlike entryResult, the HUD stays visible and the team panels are not switched to result
	/// mode.
	/// </summary>
	protected void entryResultWhenDraw(FsmSystem fsm) {
		if (_startAndResultCanvas != null) {
			_startAndResultCanvas.SetActive(true);
		}

		if (_battleCanvas != null) {
			_battleCanvas.alpha = 1;
		}

		if (_resultRoot != null) {
			_resultRoot.SetActive(true);
		}
	}


	/// <summary>
	/// Every result-time change is undone, then the machine moves straight on to WAIT from inside
	/// its own entry.
	/// </summary>
	protected void entryRematch(FsmSystem fsm) {
		if (_startAndResultCanvas != null) {
			_startAndResultCanvas.SetActive(false);
		}

		// カメラのワイプ時間にあたるので
		if (_battleCanvas != null) {
			_battleCanvas.alpha = 1;
		}

		if (_resultRoot != null) {
			_resultRoot.SetActive(false);
		}

		// 先にフラグを捨てる
		_redTeamUIData.setResultMode(false);
		_blueTeamUIData.setResultMode(false);

		// The respawn-change progress goes back to IDLE so the next round's wipe does not start
		// from an old state.
		_respawnChangeState = RESPAWN_CHANGE_STATE.IDLE;

		resetSwapTeamUI();
		resetCockpitAnimation();

		fsm.setState(STATE.WAIT);
	}


	/// <summary>
	/// Only the player who opened the pause can close it with the pause input, and not while a
	/// confirmation dialog is open.
	/// </summary>
	protected FsmSystem.ACTION execPause(FsmSystem fsm) {
		updatePauseUI();

		if (!UIUtility.isInputPause(_pausedPlayerIndex)) {
			return FsmSystem.ACTION.END;
		}

		if (isOpenConfirmationDialog) {
			return FsmSystem.ACTION.END;
		}

		closePause();
		return FsmSystem.ACTION.END;
	}


	protected void updateUI() {
		updateNamePlate();

		if (_currentGrandPrixRuleUI != null) {
			_currentGrandPrixRuleUI.update();
		}

		if (_gpCockpitPlayersUI != null) {
			_gpCockpitPlayersUI.update();
		}
	}


	protected virtual void updatePauseUI() {
		updateNamePlate();
	}


	protected override void onOpenedPause() {
		_fsm.setState(STATE.PAUSE);
	}


	protected override void onClosedPause() {
		_fsm.setState(STATE.MAIN);
	}


	/// <summary>
	/// For each player index the plate is hidden while that player is dead and shown again when
	/// alive; the name anchor's world position is then projected through the battle camera onto the
	/// canvas.
	/// </summary>
	private void updateNamePlate() {
		if (_gpNamePlatesUI == null) {
			return;
		}

		_gpNamePlatesUI.update();

		if (playerController == null ||
		    playerIndices == null ||
		    cameraController == null) {
			return;
		}

		for (int i = 0; i < playerIndices.Length; i++) {
			int playerIndex = playerIndices[i];

			bool isDead = playerController.isPlayerDead(playerIndex);
			if (isDead) {
				if (_gpNamePlatesUI.isActivePlate(playerIndex)) {
					_gpNamePlatesUI.setActivePlate(playerIndex, false);
				}
			} else if (!_gpNamePlatesUI.isActivePlate(playerIndex)) {
				_gpNamePlatesUI.setActivePlate(playerIndex, true);
			}

			var iLink = playerController.getUILink(playerIndex);
			if (iLink == null) {
				return;
			}

			Vector3 worldPoint;
			bool isValid = iLink.getNameAttachedPosition(out worldPoint);
			if (!isValid && _gpNamePlatesUI.isActivePlate(playerIndex)) {
				_gpNamePlatesUI.setActivePlate(playerIndex, false);
			}

			var screenPoint = cameraController.wldToScrPoint(worldPoint);
			_gpNamePlatesUI.setNamePlatePosition(canvas, screenPoint, playerIndex);
		}
	}


	private void resetNamePlates() {
		if (_gpNamePlatesUI == null) {
			return;
		}

		_gpNamePlatesUI.resetNamePlates(playerIndices);
	}


	/// <summary>
	/// Index 1 shows the red team's text, 0 the blue team's, and any other value clears the winner
	/// text.
	/// </summary>
	protected override void settingWinnerName(int index) {
		switch (index) {
		case 1: setWinnerText("赤チーム（仮）"); break;
		case 0: setWinnerText("青チーム（仮）"); break;
		default: setWinnerText(string.Empty); break;
		}
	}


	/// <summary>
	/// With no receiver registered every message is dropped without error, so pause, rematch and
	/// navigation requests all rely on registerInteractionMsgReceiver having been called.
	/// </summary>
	protected void sendInteractionMsg(INTERACTION_MSG msg, IInteractionMsgParam param = null) {
		if (_interactionMsgReceiver == null) {
			return;
		}

		_interactionMsgReceiver.onInteractionMsg(msg, param);
	}


	private void playWipeSE()
	{
		UIUtility.playUISE("SE_btl_cmn_52");
	}


	private void playDispNamePlateSE()
	{
		UIUtility.playUISE(SE_DISP_NAME_PLATE);
	}


	/// <summary>
	/// Holds the ids that _fsm.add returns in Start; until then every field is zero.
	/// </summary>
	protected struct State {
		public int INIT;
		public int APPEAR_DEMO;
		public int WAIT;
		public int COUNT_DOWN;
		public int MAIN;
		public int ROUND_FINISH;
		public int RESULT;
		public int RESULT_WHEN_DRAW;
		public int REMATCH;
		public int PAUSE;
	}


	/// <summary>
	/// One serialized copy exists per team; member indices from PlayerIndexTeamSort index into its
	/// per-member arrays, and out-of-range indices or null entries are skipped and never throw.
	/// </summary>
	[System.Serializable]
	private struct TeamUIData {
		public Animator namePanelsAnimator;

		// ネームプレート
		public GameObject[] namePanels;
		public uGUITextCustom[] playerNames;
		public LocaleString[] characterNames;
		public Image[] resultIcon;

		// スコアボード
		public GameObject[] scoreboardPanels;
		public uGUISingleLineText[] scoreboardPlayerNames;
		public Text teamPoint;
		public IntToStringConverter teamPointI2SCnv;
		public Text teamDeathCount;
		public IntToStringConverter teamDeathCountI2SCnv;
		public Text[] mainPoints;
		public IntToStringConverter[] mainPointI2SCnvs;
		public Text[] subPoints;
		public IntToStringConverter[] subPointI2SCnvs;

		public Emblem[] emblems;
		public Emblem[] grayEmblems;
		public Emblem[] outlineEmblems;

		public Animator sliderAnimator;


		/// <summary>
		/// The first memberCount name and scoreboard panels are activated and the rest hidden, so
		/// with memberCount 2 and four panels, panels 0 and 1 show. Each point slot gets its own
		/// converter, matching the Text array length.
		/// </summary>
		public void init(int memberCount) {
			setActiveGameObject(namePanels, memberCount);
			setActiveGameObject(scoreboardPanels, memberCount);
			teamPointI2SCnv = new IntToStringConverter();
			teamDeathCountI2SCnv = new IntToStringConverter();
			if (mainPoints != null) {
				int length = mainPoints.Length;
				if (length > 0) {
					mainPointI2SCnvs = new IntToStringConverter[length];
					for (int i = 0; i < mainPointI2SCnvs.Length; ++i) {
						mainPointI2SCnvs[i] = new IntToStringConverter();
					}
				}
			}
			if (subPoints != null) {
				int length = subPoints.Length;
				if (length > 0) {
					subPointI2SCnvs = new IntToStringConverter[length];
					for (int i = 0; i < subPointI2SCnvs.Length; ++i) {
						subPointI2SCnvs[i] = new IntToStringConverter();
					}
				}
			}
		}


		public void setResultIcon(int memberIndex, Sprite icon) {
			if (resultIcon != null && resultIcon.isValidIndex(memberIndex)) {
				var resultIconImage = resultIcon[memberIndex];
				if (resultIconImage != null) {
					resultIconImage.sprite = icon;
				}
			}
		}


		/// <summary>
		/// The system font for the player's language is applied before the text, so both the name
		/// plate and the scoreboard draw the name in a font that has its glyphs.
		/// </summary>
		public void setName(int memberIndex, string playerName, string localeKey, string characterLocaleKey) {
			var font = SingletonBase<LocaleManager>.getInstance().getSystemFont(localeKey);
			if (playerNames != null && playerNames.isValidIndex(memberIndex)) {
				var playerName_Text = playerNames[memberIndex];
				if (playerName_Text != null) {
					playerName_Text.setSystemFont(font);
					playerName_Text.text = playerName;
				}
			}
			if (scoreboardPlayerNames != null && scoreboardPlayerNames.isValidIndex(memberIndex)) {
				var playerName_Text = scoreboardPlayerNames[memberIndex];
				if (playerName_Text != null) {
					playerName_Text.setSystemFont(font);
					playerName_Text.text = playerName;
				}
			}
			if (characterNames != null && characterNames.isValidIndex(memberIndex)) {
				var characterName_LocaleString = characterNames[memberIndex];
				if (characterName_LocaleString != null) {
					characterName_LocaleString.setLocaleString(characterLocaleKey, null);
				}
			}
		}


		public string getScoreBoardPlayerName(int memberIndex) {
			if (scoreboardPlayerNames != null && scoreboardPlayerNames.isValidIndex(memberIndex)) {
				var playerName_Text = scoreboardPlayerNames[memberIndex];
				if (playerName_Text != null) {
					return playerName_Text.text;
				}
			}
			return string.Empty;
		}


		public void setActiveNamePanelsObject(bool isActive) {
			if (namePanelsAnimator == null) {
				return;
			}

			namePanelsAnimator.SetTrigger(isActive ? DISP_TRIGGER : HIDE_TRIGGER);
		}


		/// <summary>
		/// Every slot gets the sprite; only slots flagged attachTeamColor take the team color, and
		/// only those flagged autoSetNativeSize are resized to the sprite. The grey and outline
		/// versions below follow the same rules.
		/// </summary>
		public void setEmblem(Sprite emblem, Color32 color) {
			if (emblems == null) {
				return;
			}

			for (var index = 0; index < emblems.Length; ++index) {
				var emblemData = emblems[index];
				if (emblemData.emblem == null) {
					continue;
				}
				emblemData.emblem.sprite = emblem;
				if (emblemData.attachTeamColor) {
					emblemData.emblem.color = color;
				}
				if (emblemData.autoSetNativeSize) {
					emblemData.emblem.SetNativeSize();
				}
			}
		}


		public void setEmblemGrey(Sprite emblem, Color32 color) {
			if(grayEmblems == null) {
				return;
			}

			for (var index = 0; index < grayEmblems.Length; ++index) {
				var emblemData = grayEmblems[index];
				if (emblemData.emblem == null) {
					continue;
				}
				emblemData.emblem.sprite = emblem;
				if (emblemData.attachTeamColor) {
					emblemData.emblem.color = color;
				}
				if (emblemData.autoSetNativeSize) {
					emblemData.emblem.SetNativeSize();
				}
			}
		}


		public void setEmblemOutline(Sprite emblem, Color32 color) {
			if (outlineEmblems == null) {
				return;
			}

			for (var index = 0; index < outlineEmblems.Length; ++index) {
				var emblemData = outlineEmblems[index];
				if (emblemData.emblem == null) {
					continue;
				}
				emblemData.emblem.sprite = emblem;
				if (emblemData.attachTeamColor) {
					emblemData.emblem.color = color;
				}
				if (emblemData.autoSetNativeSize) {
					emblemData.emblem.SetNativeSize();
				}
			}
		}


		public void startSlideIn(bool isReverse = false) {
			if (sliderAnimator == null) {
				return;
			}

			sliderAnimator.SetBool(REVERSE_BOOL, isReverse);
			sliderAnimator.SetTrigger(SLIDE_IN_TRIGGER);
		}


		public void startSlideOut(bool isReverse = false) {
			if (sliderAnimator == null) {
				return;
			}

			sliderAnimator.SetBool(REVERSE_BOOL, isReverse);
			sliderAnimator.SetTrigger(SLIDE_OUT_TRIGGER);
		}


		/// <summary>
		/// The cached text generators are invalidated and the text set to null first, so the
		/// following assignment counts as a change and the number is rebuilt even when the new
		/// string equals the old one.
		/// </summary>
		public void setTeamPoint(int point) {
			if (teamPoint == null ||
				teamPointI2SCnv == null) {
				return;
			}
			teamPoint.cachedTextGenerator.Invalidate();
			teamPoint.cachedTextGeneratorForLayout.Invalidate();
			teamPoint.text = null;
			teamPoint.text = teamPointI2SCnv.convert(point);
		}


		public void setTeamDeathCount(int deathCount) {
			if (teamDeathCount == null ||
				teamDeathCountI2SCnv == null) {
				return;
			}
			teamDeathCount.cachedTextGenerator.Invalidate();
			teamDeathCount.cachedTextGeneratorForLayout.Invalidate();
			teamDeathCount.text = null;
			teamDeathCount.text = teamDeathCountI2SCnv.convert(deathCount);
		}


		/// <summary>
		/// The main and sub values are written separately, so a member with a main Text but no sub
		/// Text still shows its main point.
		/// </summary>
		public void setPoint(int teamPlayerIndex, int mainPoint, int subPoint) {
			if (mainPoints != null && mainPoints.isValidIndex(teamPlayerIndex) &&
				mainPointI2SCnvs != null && mainPointI2SCnvs.isValidIndex(teamPlayerIndex)) {
				var mainPoint_Text = mainPoints[teamPlayerIndex];
				var mainPointI2SCnv = mainPointI2SCnvs[teamPlayerIndex];
				if (mainPoint_Text != null &&	
					mainPointI2SCnv != null) {
					mainPoint_Text.text = null;
					mainPoint_Text.text = mainPointI2SCnv.convert(mainPoint);
				}
			}
			if (subPoints != null && subPoints.isValidIndex(teamPlayerIndex) &&
				subPointI2SCnvs != null && subPointI2SCnvs.isValidIndex(teamPlayerIndex)) {
				var subPoint_Text = subPoints[teamPlayerIndex];
				var subPointI2SCnv = subPointI2SCnvs[teamPlayerIndex];
				if (subPoint_Text != null &&	
					subPointI2SCnv != null) {
					subPoint_Text.text = null;
					subPoint_Text.text = subPointI2SCnv.convert(subPoint);
				}
			}
		}


		private void setActive<Type>(Type[] targets, int activeCount) where Type : Component {
			if (targets == null) {
				return;
			}

			for (int targetIndex = 0; targetIndex < targets.Length; ++targetIndex) {
				var target = targets[targetIndex];
				if (target == null) {
					continue;
				}

				target.gameObject.SetActive(targetIndex < activeCount);
			}
		}


		private void setActiveGameObject(GameObject[] targets, int activeCount) {
			if (targets == null) {
				return;
			}

			for (int targetIndex = 0; targetIndex < targets.Length; ++targetIndex) {
				var target = targets[targetIndex];
				if (target == null) {
					continue;
				}

				target.SetActive(targetIndex < activeCount);
			}
		}


		/// <summary>
		/// Animators that are not yet initialized, for example on an inactive object, are skipped,
		/// since SetBool cannot apply to them.
		/// </summary>
		public void setResultMode(bool isResultMode) {
			if (namePanelsAnimator == null ||
			    !namePanelsAnimator.isInitialized) {
				return;
			}
			namePanelsAnimator.SetBool(RESULT_MODE_BOOL, isResultMode);
		}


		[System.Serializable]
		public struct Emblem {
			public Image emblem;
			public bool autoSetNativeSize;
			public bool attachTeamColor;
		}
	}


	/// <summary>
	/// The rule-specific UI selected by rule type in init; updateUI steps it each frame, swapTeamUI
	/// mirrors it and the round-finish flow asks it for the bonus effect and value.
	/// </summary>
	public interface IGrandPrixRuleUIBase {
		void init();
		void update();
		void swapTeamUI();
		void startBonusEffect();
		bool isEnableBonusPointEffect();
		int getBonusPoint();
	}


	public interface IInteractionMsgReceiver {
		void onInteractionMsg(INTERACTION_MSG msg, IInteractionMsgParam param = null);
	}


	/// <summary>
	/// The only requests this UI makes of battle logic; each is delivered through
	/// sendInteractionMsg to the registered receiver.
	/// </summary>
	public enum INTERACTION_MSG {
		REQUEST_START_PAUSE,
		REQUEST_END_PAUSE,
		FORCIBLY_AS_SET_SIDEWAYS,
		BACK_TO_READY,
		BACK_TO_MAIN_MENU,
		REMATCH,
	}


	/// <summary>
	/// Carries the player who pressed pause with REQUEST_START_PAUSE and reads INVALID_PLAYER_INDEX
	/// until setPlayerIndex is called.
	/// </summary>
	public class InteractionMsgPushPausePlayerParam : IInteractionMsgParam {
		public int playerIndex {
			get {
				return _playerIndex;
			}
		}


		public void setPlayerIndex(int playerIndex) {
			_playerIndex = playerIndex;
		}


		private int _playerIndex = INVALID_PLAYER_INDEX;
	}


	/// <summary>
	/// Groups the listeners that battle logic notifies; the cockpit and name-plate entries are set
	/// in Awake, the team and rule entries in init.
	/// </summary>
	public struct MultiBattleListenerInfo {
		public AbstractGPBattleSceneBase.IBattleInfoListener battleInfoListener;
		public AbstractGPRule.ITeamInfoListenerBase teamInfoListener;
		public AbstractGPRule.IRuleInfoListenerBase ruleInfoListener;
		public AbstractGPRule.IMemberInfoListenerBase namePlateMemberInfoListener;
		public AbstractGPRule.ITeamInfoListenerBase namePlateTeamInfoListener;
		public Player.IActionListener namePlateActionListener;
		public Player.IChangeParamsListener namePlatePlayerChangeParamsListener;
		public AbstractGPRule.IMemberInfoListenerBase cockpitMemberInfoListener;
		public Player.IActionListener cockpitActionListener;
		public PlayerRespawn.IActionListener cockpitPlayerRespawnActionListener;
		public Player.IChangeParamsListener cockpitPlayerChangeParamsListener;
	}


	public enum RESPAWN_CHANGE_STATE {
		IDLE,
		CLOSING,
		CLOSED,
		CHANGE_EFFECT_END,
		OPENING,
		OPEND
	}


	/// <summary>
	/// Indexed by the rule type's integer value in init; a rule type past the end falls back to
	/// INVALID_RULE_TEXT.
	/// </summary>
	private static readonly int[] RULE_TEXTS = new int[] {
		1341,
		1342,
		1343,
		1344,
	};
	/// <summary>
	/// Animator parameter hashes are computed once here so that each SetTrigger and SetBool call
	/// avoids hashing a string.
	/// </summary>
	public static readonly int SLIDE_RESET_TRIGGER = Animator.StringToHash("Reset");
	public static readonly int SLIDE_IN_TRIGGER = Animator.StringToHash("SlideIn");
	public static readonly int SLIDE_OUT_TRIGGER = Animator.StringToHash("SlideOut");
	public static readonly int REVERSE_BOOL = Animator.StringToHash("Reverse");
	public static readonly int DISP_TRIGGER = Animator.StringToHash("Disp");
	public static readonly int HIDE_TRIGGER = Animator.StringToHash("Hide");
	public static readonly int RESULT_MODE_BOOL = Animator.StringToHash("ResultMode");
	private const int INVALID_RULE_TEXT = -1;

	private const int ROUND_FINISH_TEXT = 1345;

	private const string EVENT_START_BONUS_EFFECT = "StartBonusEffect";
	private const string EVENT_FINISH_ROUND_FINISH = "FinishRoundFinish";
	private const string EVENT_TO_WAIT = "ToWait";
	private const string EVENT_PLAY_PERFECT_CHEER_SE = "PlayPerfectCheerSE";

	/// <summary>
	/// These keys must match the event strings the respawn-change animation sends, since
	/// onUIAnimationEvent compares them exactly.
	/// </summary>
	private const string EVENT_SET_RESPAWN_CHANGE_CLOSING = "SetRespawnChangeClosing";
	private const string EVENT_SET_RESPAWN_CHANGE_CLOSED = "SetRespawnChangeClosed";
	private const string EVENT_SET_RESPAWN_CHANGE_CHANGE_EFFECT_END = "SetRespawnChangeChangeEffectEnd";
	private const string EVENT_SET_RESPAWN_CHANGE_OPENING = "SetRespawnChangeOpening";
	private const string EVENT_SET_RESPAWN_CHANGE_OPEND = "SetRespawnChangeOpend";

	public const string SE_DISP_NAME_PLATE = "SE_sys_telop_05";		// 決定、名前の出現音(チームごと)
	public const string GP_SE_PERFECT_CHEER = "SE_btl_kasnei_07";   // パーフェクト時の歓声音
	
	private const float COCKPIT_UI_SCALE = 1f;
	private const float ENTRY_UI_SCALE = 1f;
	private const float RESULT_UI_SCALE = 1f;

	private State STATE;

	[SerializeField]
	private AbstractGrandPrixRuleUIBase[] _grandPrixRuleUIs;
	[SerializeField]
	private GPCockpitPlayersUI _gpCockpitPlayersUI;
	[SerializeField]
	private GPNamePlateUI _gpNamePlatesUI;
	[SerializeField]
	private UIAnimationEvent _countDownUI;
	[SerializeField]
	private Animator _countDownAnimator;
	[SerializeField]
	private Animator _warningTextAnimator;
	[SerializeField]
	private Animator _roundFinishTextAnimator;
	[SerializeField]
	private UIAnimationEvent _roundFinishTextUI;
	[SerializeField]
	private LocaleString _roundFinishLocale;
	[SerializeField]
	private Animator _perfectTextAnimator;
	[SerializeField]
	private UIAnimationEvent _perfectTextUI;
	[SerializeField]
	private Animator _bonusTextAnimator;
	[SerializeField]
	private UIAnimationEvent _bonusTextUI;
	[SerializeField]
	private Text _bonusPointText;
	[SerializeField]
	private FinishCountDown _finishCountDown;
	[SerializeField]
	private GameObject _blackScreen;
	[SerializeField]
	private Animator _sliderBlackAnimator;
	[SerializeField]
	private Animator _respawnChangeAnimator;
	[SerializeField]
	private UIAnimationEvent _respawnChangeUI;
	[SerializeField]
	private CanvasGroup _battleCanvas;
	[SerializeField]
	private GameObject _startAndResultCanvas;
	[SerializeField]
	private GameObject _startRoot;
	[SerializeField]
	private GameObject _resultRoot;
	[SerializeField]
	protected AbstractGPResultUIBase _resultUI;
	[SerializeField]
	private TeamUIData _blueTeamUIData = new TeamUIData();
	[SerializeField]
	private TeamUIData _redTeamUIData = new TeamUIData();
	[SerializeField]
	private RectTransform _cockPitTransform;
	[SerializeField]
	private RectTransform _startUITransform;
	[SerializeField]
	private RectTransform _resultUITransform;

	/// <summary>
	/// Null when the rule type has no matching rule UI; each use checks for null first.
	/// </summary>
	private IGrandPrixRuleUIBase _currentGrandPrixRuleUI;
	private RESPAWN_CHANGE_STATE _respawnChangeState;

	private FsmSystem _fsm = new FsmSystem();
	private bool _isSwapTeam;
	private int _currentRoundCount;
	protected PlayerIndexTeamSort _teamSort = new PlayerIndexTeamSort();
	/// <summary>
	/// INVALID means the round ended without a perfect finish, which decides both the banners
	/// played and whether FinishRoundFinish leads to WAIT.
	/// </summary>
	private MoveSceneParam.GPTeamParam.TEAM_TYPE _perfectFinishTeam = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
	private LocaleUtility.IntReplaceProc _intReplaceProc = new LocaleUtility.IntReplaceProc(0);

	private IInteractionMsgReceiver _interactionMsgReceiver;
	private MultiBattleListenerInfo _multiBattleListenerInfo = new MultiBattleListenerInfo();

	private const int INVALID_PLAYER_INDEX = -1;

	private int _pausedPlayerIndex = INVALID_PLAYER_INDEX;
	private InteractionMsgPushPausePlayerParam _requestPauseParam = new InteractionMsgPushPausePlayerParam();
	private IntToStringConverter _bonusI2SCnv = new IntToStringConverter();
	/// <summary>
	/// The last integer timer value drawn, used by onChangeBattleTime to skip redraws while it is
	/// unchanged.
	/// </summary>
	private int _prevTimer;

	//速度警告
	private float _lowSpeedCountYellow = 0.0f;
	private float _lowSpeedCountRed = 0.0f;
	private GameObject _objectSpeedYellow = null;
	private GameObject _objectSpeedRed = null;

	/// <summary>
	/// At 60 fps a frame lasts about 16.7 ms and at 45 fps about 22.2 ms, so a full second of
	/// frames slower than these shows yellow or red.
	/// </summary>
	private const float RENDERRATE_THRESHOLD_YELLOW = 60.0f;
	private const float RENDERRATE_THRESHOLD_RED = 45.0f;

}
