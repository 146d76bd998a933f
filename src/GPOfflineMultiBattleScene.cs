/*
 * Offline GP multi battle scene, played on one device. The UI sends it interaction messages, which
 * it turns into pause, resume, scene changes, input assignment changes or a rematch. While the
 * scene is active, focus-out and background callbacks pause the game for player 0. At match result
 * it awards the gem bonus and saves, in the same steps as the local-network scene. It supplies
 * battle, battle-result and match-result states that advance through their pre-countdown,
 * pre-result and pre-end steps at once and let all non-NPC input through with no delay. mainStart
 * installs the focus callbacks and the UI receiver, and mainDestroy removes the callbacks and
 * restores the normal receiver mode.
 */
using UnityEngine;
using UnityEngine.UI;


// GP用オフライン対戦シーンクラス.
public partial class GPOfflineMultiBattleScene : AbstractGPBattleSceneBase,AbstractGPMultiBattleUIBase.IInteractionMsgReceiver {
	// フォーカスの外れ時に停止するプレイヤーのインデックス.
	private const int PAUSE_PLAYER_INDEX_WHEN_APP_FOCUS_OUT = 0;

	//=========================================================================
	// プロパティ.
	//=========================================================================
	// バトル準備シーン名.
	protected override string readySceneName {
		// Ready scene that BACK_TO_READY returns to.
		get { return "GPOfflineReady"; }
	}
	// 入力の遅延値を取得.
	protected override uint inputDelay {
		// Zero delay: with every player on this device there is no network to wait for, so inputs
		// apply on the frame they arrive.
		get { return 0; }
	}


	//=========================================================================
	// メソッド(override AbstractGPMultiBattleUI.IInteractionMsgReceiver).
	//=========================================================================
	public void onInteractionMsg( AbstractGPMultiBattleUIBase.INTERACTION_MSG msg, AbstractGPMultiBattleUIBase.IInteractionMsgParam param=null ){
		// Messages that have no case here are ignored.
		switch(msg){
		case AbstractGPMultiBattleUIBase.INTERACTION_MSG.REQUEST_START_PAUSE:
			// A missing param, or one of another type, yields null and the pause request is
			// dropped.
			AbstractGPMultiBattleUIBase.InteractionMsgPushPausePlayerParam tempParam = param as AbstractGPMultiBattleUIBase.InteractionMsgPushPausePlayerParam;
			if( tempParam == null ){
				break;
			}
			// An index of -1 names no player, so no pause starts.
			if( tempParam.playerIndex == -1 ){
				break;
			}
			startPause( tempParam.playerIndex );
			break;
		case AbstractGPMultiBattleUIBase.INTERACTION_MSG.REQUEST_END_PAUSE:
			endPause();
			break;
		case AbstractGPMultiBattleUIBase.INTERACTION_MSG.BACK_TO_READY:
			backToReadyScene();
			break;
		case AbstractGPMultiBattleUIBase.INTERACTION_MSG.BACK_TO_MAIN_MENU:
			backToTopScene();
			break;
		case AbstractGPMultiBattleUIBase.INTERACTION_MSG.FORCIBLY_AS_SET_SIDEWAYS:
			InputAdapter inputAdapter = SingletonBaseWithGameObject<InputAdapter>.getInstance();
			// Switches every input assignment to single mode.
			inputAdapter.setAllAssignmentModeSingle();
			break;
		case AbstractGPMultiBattleUIBase.INTERACTION_MSG.REMATCH:
			// リマッチして対戦開始.
			startRematch();
			break;
		}
	}


	//=========================================================================
	// メソッド(protected).
	//=========================================================================

	// メインスタート.// override.
	protected override void mainStart() {
		// 継承元の処理.
		base.mainStart();

		// バックグラウンドへ遷移対応設定.
		MessageReciever.setMode( MessageReciever.MODE.BACK_GROUND );
		// The background and focus-out callbacks both go to onForcusOut, so either event pauses
		// the game.
		MessageReciever.setOnFocusBGCB( new MessageReciever.OnFocusBG(	this.onForcusOut ) );
		MessageReciever.setOnFocusOutCB( new MessageReciever.OnFocusOut( this.onForcusOut ) );
		// onForcusIn only restores the background receiver mode; it does not end the pause.
		MessageReciever.setOnFocusInCB( new MessageReciever.OnFocusIn(	this.onForcusIn ) );

		if( _ui != null ){
			// Without a UI, interaction messages never reach this scene.
			_ui.registerInteractionMsgReceiver( this );
		}
	}

	// メインデストロイ. // override.
	protected override void mainDestroy() {
		// 継承元の処理.
		base.mainDestroy();

		// バックグラウンド設定元に戻す.
		MessageReciever.setMode( MessageReciever.MODE.NOMAL );
		// The callbacks are cleared after the mode is restored, so the receiver no longer calls
		// back into this destroyed scene.
		MessageReciever.setOnFocusBGCB( null );
		MessageReciever.setOnFocusOutCB( null );
		MessageReciever.setOnFocusInCB( null );
	}


	/**
	 * 対戦開始処理.
	 */
	protected override void onStartMatch() {
	}

	/**
	 * 対戦結果受取処理(スコア、宝石のパラメータを準備の画面に渡す).
	 */
	protected override void onStartMatchResult( MoveSceneParam.GPTeamParam.TEAM_TYPE matchWinnerTeamType ){
		// GP用のMoveSceneParam取得.
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Cleared first, so an early return below leaves no stale values from the previous match.
		gameSceneManager.param.multiBattleScoreParam.reset();
		// セーブデータ取得.
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData systemData = saveDataManager.systemData;
		// With no save data or no define data, no gems are added and nothing is saved.
		if( systemData == null ){
			return;
		}
		// バトルデータ取得.
		DefineManager defMan = SingletonBase<DefineManager>.getInstance();
		MultiBattleDefData def = defMan.multiBattleDef;
		if( def == null ){
			return;
		}

		// 報酬前のスコアと宝石数を比較用に記録
		gameSceneManager.param.multiBattleScoreParam.beforeGpLeagueScore = systemData.gpLeagueScore;
		// Recorded before addGems so the ready screen can compare the values before and after the
		// reward.
		gameSceneManager.param.multiBattleScoreParam.beforeGems = systemData.getGems();
		// 獲得した宝石数を計算.
		MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus = getGemsBonusByParticipatedInBattle();

		// 宝石数を加算.
		systemData.addGems( gemsBonus.getSum() );
		// システムデータ保存.
		saveDataManager.startSystemSave();
		// 宝石のボーナス計算結果を保存.
		gameSceneManager.param.multiBattleScoreParam.gemsBonus = gemsBonus;
	}

	// バトル状態クラスの生成.
	protected override AbstractGPBattleSceneBase.AbstractBattleState createBattleState( string name ){
		// Each state gets this scene and the current _ui; the three factories below build the
		// scene's state objects.
		BattleState state = new BattleState( name, this, _ui );
		return state;
	}
	// バトル結果状態クラスの生成.
	protected override AbstractGPBattleSceneBase.AbstractBattleResultState createBattleResultState( string name ){
		return new BattleResultState( name, this, _ui );
	}
	// 試合結果状態クラスの生成.
	protected override AbstractGPBattleSceneBase.AbstractMatchResultState createMatchResultState( string name ){
		return new MatchResultState( name, this, _ui );
	}
	// AI側が参照するマップの情報を生成.// override.
	protected override void createMapInfoForAI(){
		// 影響マップの生成.
		if( influenceMap == null ){
			// Without an influence map, no AI map data is built.
			return;
		}
		// Built once here; BattleState.updateAi then updates it every frame.
		influenceMap.create();
	}
	//--------------------------------------------------------------
	/*
	 * フォーカスの外れ時の処理.
	 */
	//--------------------------------------------------------------
	private void onForcusOut(){
		// Pauses on behalf of player 0, then drops to NOMAL mode; onForcusIn restores BACK_GROUND,
		// so the mode alternates with each focus-out and focus-in pair.
		startPause( PAUSE_PLAYER_INDEX_WHEN_APP_FOCUS_OUT );
		MessageReciever.setMode( MessageReciever.MODE.NOMAL );
	}

	//--------------------------------------------------------------
	/*
	 * フォーカスの戻り時の処理.
	 */
	//--------------------------------------------------------------
	private void onForcusIn(){
		MessageReciever.setMode( MessageReciever.MODE.BACK_GROUND );
	}


	//=========================================================================
	// クラス.
	//=========================================================================
	// バトル中状態クラス.
	private class BattleState : AbstractGPBattleSceneBase.AbstractBattleState {
		//--------------------------------------------------
		// プロパティ.
		//--------------------------------------------------
		// ポーズが認められるかどうか.// override.
		protected override bool allowPauseGame {
			// Offline battles always allow the pause that startPause requests.
			get { return true; }
		}

		//--------------------------------------------------
		// コンストラクタ.
		//--------------------------------------------------
		public BattleState( string name, AbstractGPBattleSceneBase scene, AbstractGPMultiBattleUIBase ui ) : base(
			name,
			scene,
			ui
		) {
		}

		//--------------------------------------------------
		// メソッド(override).
		//--------------------------------------------------
		public override void onInput( int inputIndex, BattleInput.InputData inData ){
			// Input sent for an NPC slot is ignored; those players receive commands from ctrls.npc
			// instead.
			if( ctrls.npc.isNpc( inputIndex ) == true ){
				return;
			}

			// 外部から入力通知が来たらコマンドを生成に設定.
			this.btlCtrlsCmdSetter.setPlayerCmd( ctrls.player, inputIndex, inData );
		}

		//--------------------------------------------------
		// メソッド(override).
		//--------------------------------------------------
		// カウントダウン前処理登録時の処理.// override.
		protected override void entryPreCountDown( FsmSystem fsm ){
			// do nothing.
		}
		// カウントダウン前処理更新処理.// override.
		protected override FsmSystem.ACTION execPreCountDown( FsmSystem fsm ){
			// The pre-countdown step advances to the next state in its first update.
			fsm.next();
			return FsmSystem.ACTION.END;
		}
		// 戦闘初期化内部処理記述用.// override.
		protected override void initBattleInternal(){
			// do nothing.
		}
		// 更新入力処理.// override.
		protected override void updateInput(){
			// Reads the local input each frame; with inputDelay at 0 it is applied without
			// buffering.
			ctrls.battleInput.update();
		}
		// 更新AI処理.// override.
		protected override void updateAi(){
			// The influence map is updated before the NPCs, so they act on this frame's map.
			ctrls.influenceMap.update();
			ctrls.npc.update();
		}
		// ゲーム更新を認めるかどうか.// override.
		protected override bool allowGameUpdate(){
			// The game update is never held back, so updateNotAllowGameUpdate is never reached
			// through this check.
			return true;
		}
		// ゲーム更新を認められた時の処理.// override.
		protected override void updateAllowGameUpdate(){
		}
		// ゲーム更新を認められなかった時の処理.// override.
		protected override void updateNotAllowGameUpdate(){
		}

		// 振動コントローラのインデックス取得.// override.
		protected override int getVinbrationControllerIndex( int playerIndex ){
			// Vibration goes to the controller with the same index as the player: one controller
			// per player.
			return playerIndex;
		}
	}

	// バトル結果状態クラス.
	private class BattleResultState : AbstractGPBattleSceneBase.AbstractBattleResultState {
		//--------------------------------------------------
		// コンストラクタ.
		//--------------------------------------------------
		public BattleResultState( string name, AbstractGPBattleSceneBase scene, AbstractGPMultiBattleUIBase ui ) : base(
			name,
			scene,
			ui
		) {
		}

		//--------------------------------------------------
		// メソッド(override).
		//--------------------------------------------------
		// 終了前処理登録時の処理.// override.
		protected override void entryPreResult( FsmSystem fsm ){
			// do nothing.
		}
		// 終了前処理更新処理.// override.
		protected override FsmSystem.ACTION execPreResult( FsmSystem fsm ){
			// The pre-result step advances at once, with no extra presentation.
			fsm.next();
			return FsmSystem.ACTION.END;
		}
		// PreEnd登録時の処理.// override.
		protected override void entryPreEnd( FsmSystem fsm ){
			// do nothing.
		}
		// PreEnd更新処理.// override.
		protected override FsmSystem.ACTION execPreEnd( FsmSystem fsm ){
			// The pre-end step likewise advances in its first update.
			fsm.next();
			return FsmSystem.ACTION.END;
		}
	}

	// 試合結果状態クラス.
	private class MatchResultState : AbstractGPBattleSceneBase.AbstractMatchResultState {
		//--------------------------------------------------
		// コンストラクタ.
		//--------------------------------------------------
		public MatchResultState( string name, AbstractGPBattleSceneBase scene, AbstractGPMultiBattleUIBase ui ) : base(
			name,
			scene,
			ui
		) {
		}

		//--------------------------------------------------
		// メソッド(override).
		//--------------------------------------------------
		// 登録時の処理.// override.
		protected override void entryInternal() {
			// do nothing.
		}
		// 解除時の処理.// override.
		protected override void exitInternal() {
			// do nothing.
		}
	}
}
