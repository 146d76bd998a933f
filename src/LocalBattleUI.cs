/*
 * Drives the local-battle HUD on top of AbstractBattleUIBase through a three-state machine (wait,
 * main, pause) that Start builds and Update runs every frame, next to the countdown display and a
 * frame-rate warning. init must be called with the match setup before play: it stores the timer,
 * revenge carts and win count, picks the time-limited or unlimited widgets, and wires the name
 * plates and cockpit panels. In the main state the pause-enabled controllers are polled; a press
 * sends ON_PAUSE to the registered receiver, opens the menu and enters the pause state, and the
 * same controller pressing again closes it and returns to main. Win counts and winner text are
 * routed by team or by player, depending on the rule's team-battle flag.
 */
using UnityEngine;

public partial class LocalBattleUI : AbstractBattleUIBase
{
	/// <summary>
	/// State names registered with the state machine in Start; setState and isState compare against
	/// these same strings.
	/// </summary>
	protected struct STATE
	{
		public const string WAIT = "wait";
		public const string MAIN = "main";
		public const string PAUSE = "pause";
	}

	//--------------------------------------------------------------
	// Variable
	//--------------------------------------------------------------
	//ステートマシン
	private FsmSystem _fsm = new FsmSystem();
	protected FsmSystem fsm { get { return _fsm; } }

	//Player
	private int _winNum;
	
	//各UI
	private int _preTimer;
	/// <summary>
	/// Stays true until init overwrites it; showTimer draws nothing while it is false.
	/// </summary>
	private bool _isTimeLimited = true;
	[SerializeField]
	private GameObject[] _timeLimitedGos;
	[SerializeField]
	private GameObject[] _timeUnlimitedGos;
	
	[SerializeField]
	protected NamePlatesUI _namePlatesUI;

	//速度警告
	private float _lowSpeedCountYellow;
	/// <summary>
	/// This timestamp and the yellow one above hold the real time of the last frame fast enough to
	/// keep that warning off (45 fps for red, 60 for yellow); Update compares their age against one
	/// second.
	/// </summary>
	private float _lowSpeedCountRed;
	/// <summary>
	/// Found by scene path in init; both stay null if the warning canvas is absent, and Update then
	/// skips them.
	/// </summary>
	private GameObject _objectSpeedYellow;
	private GameObject _objectSpeedRed;

	//InGamePause
	private int _pausePlayer;
	/// <summary>
	/// True from onOpenedPause until backFromPause switches the machine back to main.
	/// </summary>
	public bool isPause
	{
		get{ return _fsm.isState(STATE.PAUSE); }
	}
	
	//Timer
	private Timer _timer;
	
	//ReavengeCart
	private RevengeCartController _revengeCartController;
	protected RevengeCartController revengeCartController { get { return _revengeCartController; } }

	// 関連付けられているチーム情報のデータテーブル
	private TeamInfoDataTable _teamInfoDataTable;

	/// <summary>
	/// Single receiver for pause, resume, scene-change and sideways messages; registering another
	/// replaces it, and messages sent while none is set are dropped.
	/// </summary>
	private IInteractionMsgReceiver _interactionMsgReceiver;

	//--------------------------------------------------------------
	// Method
	//--------------------------------------------------------------
	const int LOCALE_RULE_BATTLEROYALE = 385;
	/// <summary>
	/// Locale ids for the rule name, picked in init by the team-battle flag and handed to the base
	/// init.
	/// </summary>
	const int LOCALE_RULE_TEAMBATTLE = 386;
	public virtual void init(int[] playerIndices, int[] enablePausePlayers,
							 PlayerController player,
		                     RevengeCartController revengeCart,
							 int winNum, Timer timer, bool isTimeLimited,
		                     BattleCameraController camera, IHandle comHdl, IHandle comUIHdl)
	{
		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance ();
		bool isTeamBattle = gsm.param.ruleParam.getRuleFlag (MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
		int localeRule = isTeamBattle ? LOCALE_RULE_TEAMBATTLE : LOCALE_RULE_BATTLEROYALE;
		// The shorter overload runs first, before the fields below are stored.
		init (playerIndices, enablePausePlayers, player, camera, localeRule);
		
		_winNum = winNum;
		_timer = timer;
		_isTimeLimited = isTimeLimited;
		// Exactly one of the two widget groups is shown: the limited set when the match has a time
		// limit, the unlimited set otherwise.
		setGameObjectsActive (_timeLimitedGos, _isTimeLimited);
		setGameObjectsActive (_timeUnlimitedGos, !_isTimeLimited);
		_revengeCartController = revengeCart;
		_teamInfoDataTable = SingletonBase<CharacterDataManager>.getInstance().teamInfos;
		if( _namePlatesUI != null )
		{
			_namePlatesUI.init( comHdl, comUIHdl );
		}
		if( _cockpitPlayersUI != null && playerIndices != null )
		{
			_cockpitPlayersUI.init( playerIndices, _winNum, comHdl, comUIHdl );
		}
		// Draws the starting time now instead of waiting for the first Update.
		showTimer();

		const string PATH = "/LocalBattle/UIRoot/";
		// GameObject.Find only returns active objects, so the canvas is switched on before its two
		// colour children are looked up; if the canvas is missing, both warnings stay null.
		GameObject obj = GameObject.Find (PATH + "SpeedWarningCanvas");
		if (obj) {
			obj.SetActive (true);
			_objectSpeedYellow = GameObject.Find (PATH + "SpeedWarningCanvas/Yellow");
			_objectSpeedRed = GameObject.Find (PATH + "SpeedWarningCanvas/Red");
		}
	}

	public void setWinUI(int index,int value)
	{
		if (_cockpitPlayersUI == null) {
			return;
		}
		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager> .getInstance ();
		// With team battle on, index is a team number, and every PLAYER or COM character on that
		// team gets the value: team 1 with players 0 and 2 on it updates panels 0 and 2. Otherwise
		// index is the player's own panel.
		if (gsm.param.ruleParam.getRuleFlag (MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE)) {
			for (int i = 0; i < gsm.param.multiplayParam.playerParams.Length; i++) {
				// Slots without character parameters, or controlled by anything other than a
				// player or COM, are skipped.
				if (!gsm.param.characterParams.isValidIndex (i)) {
					continue;
				}
				switch (gsm.param.characterParams[i].controlType) {
				case BattleDef.CONTROL_TYPE.PLAYER:
				case BattleDef.CONTROL_TYPE.COM:
					break;
				default:
					continue;
				}
				MoveSceneParam.MultiplayParam.PlayerParam player = gsm.param.multiplayParam.playerParams[i];
				if (player.team != index) {
					continue;
				}
				_cockpitPlayersUI.setWinUI (i, value);
			}
		} else
			_cockpitPlayersUI.setWinUI (index, value);
	}

	//StateMachine
	protected virtual FsmSystem.ACTION execWait( FsmSystem fsm )
	{
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Checks the pause-enabled controllers in list order; the first one pressing pause this frame
	/// opens the menu and the rest are ignored.
	/// </summary>
	protected virtual FsmSystem.ACTION execMain( FsmSystem fsm )
	{
		//InGamePauseが許可されているとき
		if( enablePausePlayers != null )
		{
			for( int i = 0; i < enablePausePlayers.Length; i++ )
			{
				int controlIndex = enablePausePlayers[ i ];
				//ポーズのトリガーが引かれたかどうかの判定
				if( !UIUtility.isInputPause( controlIndex ) )
				{
					continue;
				}
				pause( controlIndex );
				break;
			}
		}
		
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Closing from outside still runs onClosedPause, so ON_RESUME is sent and the state returns to
	/// main.
	/// </summary>
	public void resume()
	{
		closePause();
	}
	
	/// <summary>
	/// Virtual so derived UIs can add work when play starts; this version only switches state.
	/// </summary>
	public virtual void changeMainState()
	{
		_fsm.setState( STATE.MAIN );
	}
	
	public void changeWaitState()
	{
		_fsm.setState( STATE.WAIT );
	}

	public void registerInteractionMsgReceiver( IInteractionMsgReceiver interactionMsgReceiver )
	{
		// A null argument is ignored rather than clearing the receiver;
		// unregisterInteractionReceiver does that.
		if( interactionMsgReceiver == null )
		{
			return;
		}
		_interactionMsgReceiver = interactionMsgReceiver;
	}

	public void unregisterInteractionReceiver()
	{
		_interactionMsgReceiver = null;
	}

	/// <summary>
	/// Parameter for MOVE_SCENE messages, carrying the name of the scene to load.
	/// </summary>
	public class InteractionMsgMoveSceneParam : IInteractionMsgParam
	{
		string _sceneName = string.Empty;
		public InteractionMsgMoveSceneParam( string sceneName ) { _sceneName = sceneName; }

		public string sceneName { get { return _sceneName; } }
	}
	public enum INTERACTION_MSG
	{
		ON_PAUSE,
		ON_RESUME,
		MOVE_SCENE,
		FORCIBLY_AS_SET_SIDEWAYS,
	}

	public interface IInteractionMsgReceiver
	{
		void onInteractionMsg( INTERACTION_MSG msg, IInteractionMsgParam param = null );
	}
	
	/// <summary>
	/// Pauses from outside the input poll; ignored unless in the main state, so it cannot reopen an
	/// open menu or pause during wait.
	/// </summary>
	public void startPause( int playerIndex )
	{
		if( !_fsm.isState( STATE.MAIN ) )
		{
			return;
		}
		
		pause( playerIndex );
	}
	
	public virtual void resetNamePlates()
	{
		if ( _namePlatesUI == null )
		{
			return;
		}
		// Plates are rebuilt for the current player list before their animation starts.
		_namePlatesUI.resetNamePlates( playerIndices );		
		_namePlatesUI.startAnimation();
	}
	
	public void setActivePlayerFollowUI(bool isActive)
	{
		if ( _namePlatesUI == null )
		{
			return;
		}
		_namePlatesUI.setActivePlates(isActive);
	}

	public void setActiveNamePlates(bool isActive)
	{
		if ( _namePlatesUI == null )
		{
			return;
		}
		_namePlatesUI.setActiveNamePlates(isActive);
	}

	public void setNamePlate()
	{
		updateNamePlate();
	}
	
	public void setPlayerName(int playerIndex,string playerName)
	{
		if(_cockpitPlayersUI==null){
			return;
		}
		_cockpitPlayersUI.setPlayerName(playerIndex,playerName);
	}

	public override void onDecideConfirmationDialog()
	{
		// The rule-select choice only asks the receiver to move to the OfflineReady scene and
		// leaves the dialog open; the sideways choice sends its message and closes the dialog.
		switch( dialogMode )
		{
		case DIALOG_MODE.TO_RULE_SELECT:
			sendInteractionMsg( INTERACTION_MSG.MOVE_SCENE,
			                    new InteractionMsgMoveSceneParam( "OfflineReady" ) );
			break;
		case DIALOG_MODE.FORCIBLY_AS_SET_SIDEWAYS:
			sendInteractionMsg( INTERACTION_MSG.FORCIBLY_AS_SET_SIDEWAYS );
			closeConfirmationDialog();
			break;
		}
	}
	
	public override void openPause( int playerIndex )
	{
		//ポーズが開いたときの入力者を記録する
		setPauseDucking ();
        // Ducking and the opening controller are set before the canvas is shown; onOpenedPause
        // then enters the pause state.
        setControlPlayerIndex( playerIndex );
		
		//canvasの表示をオンにする
		openPauseCanvas();

		UIUtility.playUISE("SE_sys_cmn_04");
		onOpenedPause();
	}
	
	public override void closePause()
	{
		// Undoes the ducking from openPause; onClosedPause runs last, after the canvas and any
		// dialog are closed.
		resetPauseDucking ();
        closePauseCanvas();
		
		//確認用の窓が開いていたら閉じる
		closeConfirmationDialog();
		
		UIUtility.playUISE("SE_sys_cmn_04");
		onClosedPause();
	}

	private void showTimer()
	{
		if( _timer==null ){
			return;
		}

		if ( !_isTimeLimited ) {
			return;
		}

		int ivalueTimer = _timer.getIntTimer();
		// Minutes and seconds are recomputed and redrawn only when the whole-number timer differs
		// from the last value drawn, so the text changes once per step of that value.
		if ( _preTimer != ivalueTimer ){
			_preTimer = ivalueTimer;
			int minutes = (int)(_timer.getRemainingMinutes());
			int seconds = (int)(_timer.getRemainingSeconds());
			//---------------------------------------------------
			//	UI表示時間を更新する
			//---------------------------------------------------
			showTime(minutes , seconds);
		}
	}
	
	private void setGameObjectsActive(GameObject[] gos, bool isActive)
	{
		// gos保持的に配列外参照例外がでるが外から設定してもらうほかないので例外は握りつぶす
		if (null == gos) return;

		for (int i = 0; i < gos.Length; i++) {
			GameObject go = gos [i];
			if (null == go) continue;
			go.SetActive (isActive);
		}
	}
	
	protected override void Awake()
	{
		base.Awake ();
		// Hides the sideways button at startup and closes the gap it leaves: rule-select takes its
		// position, resume's down link goes where the hidden button's down link went, and
		// rule-select's up link goes where its up link went. Nothing changes if the hidden button
		// is not found.
		const string PATH = "/LocalBattle/UIRoot/PauseCanvas/Panel/";
		var go = GameObject.Find( PATH + "ForciblyAsSetSidewaysButton" );
		if( go )
		{
			go.SetActive( false );
			var btnForciblyAsSetSidewaysButton = go.GetComponent<UnityEngine.UI.Button> ();
			go = GameObject.Find ( PATH + "ResumeButton" );
			if( go )
			{
				var btnContinue = go.GetComponent<UnityEngine.UI.Button> ();
				// Navigation is a struct, so it is copied, edited and assigned back for the change
				// to apply.
				UnityEngine.UI.Navigation navigation = btnContinue.navigation;
				navigation.selectOnDown = btnForciblyAsSetSidewaysButton.navigation.selectOnDown;
				btnContinue.navigation = navigation;
			}
			go = GameObject.Find ( PATH + "RuleSelectButton" );
			if (go) 
			{
				go.transform.position = btnForciblyAsSetSidewaysButton.transform.position;
				var btnToRuleSelect = go.GetComponent<UnityEngine.UI.Button> ();
				UnityEngine.UI.Navigation navigation = btnToRuleSelect.navigation;
				navigation.selectOnUp = btnForciblyAsSetSidewaysButton.navigation.selectOnUp;
				btnToRuleSelect.navigation = navigation;
			}
		}
	}

	/// <summary>
	/// Only the pause state has entry and exit callbacks; wait and main just run their per-frame
	/// functions.
	/// </summary>
	private void Start()
	{
		//ステートを初期化する
		_fsm.init(new IFsmState[] {
			new FsmState( STATE.WAIT, null, execWait, null ),
			new FsmState( STATE.MAIN, null, execMain, null ),
			new FsmState( STATE.PAUSE, entryPause, execPause, exitPause),
		});
	}
	
	private void Update()
	{
		//ステートマシンを実行する
		_fsm.execute();

		//ローカルバトル中の操作
		showTimer();

		// Instant frame rate from this frame's duration, e.g. 0.02 s gives 50 fps.
		float fps = 1f / Time.deltaTime;
		bool isViewYellow = false;
		bool isViewRed = false;
		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance ().systemData;
		// When this system setting is off, both warnings stay hidden.
		if (systemData.getSteamSettingAt (6) != 0) {
			if (fps >= 45) {
				_lowSpeedCountRed = Time.realtimeSinceStartup;
			}
			if (fps >= 60) {
				_lowSpeedCountYellow = Time.realtimeSinceStartup;
			}
			// Each timestamp is refreshed on every fast-enough frame, so its age is how long the
			// rate has stayed below that threshold. At a steady 50 fps red keeps refreshing while
			// yellow ages, and after one second yellow shows; below 45 fps for a second red shows
			// instead, never both.
			if (Time.realtimeSinceStartup - _lowSpeedCountRed >= 1) {
				isViewRed = true;
			} else if (Time.realtimeSinceStartup - _lowSpeedCountYellow >= 1) {
				isViewYellow = true;
			}
		}
		if (_objectSpeedRed){
			_objectSpeedRed.SetActive( isViewRed );
		}
		if( _objectSpeedYellow ){
			_objectSpeedYellow.SetActive( isViewYellow );
		}
	}
	
	//ポーズ画面に変更
	protected void entryPause( FsmSystem fsm )
	{
	}
	
	//ポーズ画面中の操作
	protected virtual FsmSystem.ACTION execPause( FsmSystem fsm )
	{
		//解除のトリガーが引かれたときはターゲットに設定し、戻る
		if( !UIUtility.isInputPause( _pausePlayer ) )
		{
			return FsmSystem.ACTION.END;
		}
		
		//確認ダイアログが出ている場合は何もしない
		if( isOpenConfirmationDialog )
		{
			return FsmSystem.ACTION.END;
		}
		
		// Only the controller that opened the menu can close it with the pause input.
		closePause();
		
		return FsmSystem.ACTION.END;
	}
	
	//ポーズ状態から抜け出した時に呼び出す
	protected void exitPause( FsmSystem fsm )
	{
	}
	
	/// <summary>
	/// Shared by execMain and startPause. ON_PAUSE goes out before the menu opens, and the
	/// controller is stored so execPause reacts only to it.
	/// </summary>
	private void pause( int playerIndex )
	{
		//確認ダイアログが出てる場合はポーズしない
		if( isOpenConfirmationDialog == false )
		{
			sendInteractionMsg( INTERACTION_MSG.ON_PAUSE );
			_pausePlayer = playerIndex;
			openPause( _pausePlayer );
		}
	}
	
	/// <summary>
	/// Called at the end of openPause, so the state changes only after the canvas is up.
	/// </summary>
	protected override void onOpenedPause()
	{
		_fsm.setState( STATE.PAUSE );
	}
	
	/// <summary>
	/// ON_RESUME is sent before returning to the main state.
	/// </summary>
	protected override void onClosedPause()
	{
		sendInteractionMsg( INTERACTION_MSG.ON_RESUME );
		
		backFromPause();
	}	
	
	protected virtual void updateNamePlate()
	{
		// The pass is skipped until players, camera and plates are all available.
		if (playerController == null || playerIndices == null || cameraController == null || _namePlatesUI == null)
			return;

		for( int loop=0; loop<playerIndices.Length; loop++ )
		{
			int playerIndex = playerIndices[loop];
			Player player = playerController.getPlayer(playerIndex);
			if ( player == null )
				continue;

			// NamePlateの表示を処理する
			AbstractBattleUIBase.IUILink uiLink = player;
			// A dead player's plate hides unless their revenge cart is active, in which case the
			// plate follows the cart instead; every such plate hides once the carts go out.
			// Example: dead player 2 with an active cart keeps plate 2, placed at the cart's
			// attach point.
			bool isHidePlate = player.isDead;
			if( isHidePlate && revengeCartController != null )
			{
				RevengeCart rvc = revengeCartController.getRevengeCart ( playerIndex );
				if ( rvc != null )
				{
					isHidePlate = !rvc.isActive;
					uiLink = rvc;
				}
				isHidePlate = isHidePlate || revengeCartController.isGoOut;
			}
			if (isHidePlate)
			{
				if ( _namePlatesUI.isActivePlate(playerIndex) ) 
					_namePlatesUI.setActivePlate(playerIndex,false);
			}
			else
			{
				if( !_namePlatesUI.isActivePlate(playerIndex) ) 
					_namePlatesUI.setActivePlate(playerIndex,true);
			}
			if( uiLink == null ) {
				return;
			}

			// NamePlateの位置を処理する
			Vector3 pos = Vector3.zero;
			bool isAttach = uiLink.getNameAttachedPosition( out pos );
			// Without an attach point the plate is hidden, but its position is still updated from
			// whatever pos holds.
			if( !isAttach && _namePlatesUI.isActivePlate(playerIndex)  ) {
				_namePlatesUI.setActivePlate(playerIndex,false);
			}
			// World point to screen point through the battle camera, then placed on this UI's
			// canvas.
			Vector3 namePlatePos = cameraController.wldToScrPoint( pos );
			_namePlatesUI.setNamePlatePosition( canvas, namePlatePos, playerIndex );
		}
	}
	
	/// <summary>
	/// Virtual hook reached after the pause closes; this version returns to main.
	/// </summary>
	protected virtual void backFromPause()
	{
		_fsm.setState( STATE.MAIN );
	}

	protected override void settingWinnerName(int index)
	{	
		// ローカルバトルの試合結果を画面で設定する
		
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// In the individual rule index is a player slot, and an out-of-range index leaves the
		// winner text unchanged; in team battle it is a team index.
		if (!sceneMgr.param.ruleParam.getRuleFlag (MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE)) 
		{
			MoveSceneParam.MultiplayParam.PlayerParam[] players = sceneMgr.param.multiplayParam.playerParams;
			if( players == null || !players.isValidIndex(index))
			{
				return;
			}
			
			var playerParam = players [index];
			
			setWinnerName (playerParam, index);
		}
		else
		{
			setWinnerTeamName( index );
		}
	}
	
	/// <summary>
	/// Virtual so derived UIs can format the winner line; this version shows the player's name as
	/// it is.
	/// </summary>
	protected virtual void setWinnerName (MoveSceneParam.MultiplayParam.PlayerParam playerParam, int playerIndex)
	{
		setWinnerText( playerParam.playerName );
	}
	
	protected void setWinnerTeamName( int teamIndex )
	{
		if( _teamInfoDataTable == null )
		{
			return;
		}
		
		// チームIndexによりチーム情報を取得し、チームの名前を設定する
		TeamInfoDataTable.TeamInfoData teamInfo = _teamInfoDataTable.getTeamInfoData( teamIndex );
		if( teamInfo == null )
		{
			return;
		}

		string teamName = teamInfo.teamName;
		// The table's team name is a locale key, translated before display.
		setWinnerText( SingletonBase<LocaleManager>.getInstance().tbl.getLocaleDataVal(teamName) );
	}
	
	protected void sendInteractionMsg( INTERACTION_MSG msg, IInteractionMsgParam param = null )
	{
		if( _interactionMsgReceiver == null )
		{
			return;
		}
		_interactionMsgReceiver.onInteractionMsg( msg, param );
	}
}
