/*
 * Drives the standard-mode main menu as a finite state machine. initState registers thirteen
 * states and stores the index returned for each one in STATE, and the overriding properties hand
 * those indices to the base scene. The notice chain runs usable AOC character, then world open,
 * character reward and top-knot reward, and ends in main. Each pre-state either skips ahead or
 * shows a dialog and then waits in its display state. Scene moves first write map parameters to
 * the GameSceneManager singleton and then call moveScene. An invitation goes to the GP menu or to
 * the online route, depending on isInvitedToGP and on whether the user policy was already opened.
 */
using UnityEngine;

/// <summary>
/// メインメニュー画面.
/// </summary>
public partial class MainMenuScene : AbstractMainMenuScene {
	// ステート.
	private struct State {
		/// <summary>
		/// Each field holds the index that fsm.add returned for its state. All of them are zero
		/// until initState runs.
		/// </summary>
		public int INIT;
		public int PRE_OPEN;
		public int OPEN;
		public int PRE_DISP_USABLE_AOC_CHARACTER;
		public int DISP_USABLE_AOC_CHARACTER;
		public int PRE_DISP_WORLD_OPEN;
		public int DISP_WORLD_OPEN;
		public int PRE_DISP_CHARACTER_REWARD;
		public int DISP_CHARACTER_REWARD;
		public int PRE_DISP_TOP_KNOT_REWARD;
		public int DISP_TOP_KNOT_REWARD;
		public int MAIN;
		public int MOVESCENE;
    }
	private State STATE;

	[SerializeField] protected UnityEngine.UI.Image _gems;
	[SerializeField] protected UnityEngine.UI.Text _gemsText;
	[SerializeField] protected UnityEngine.UI.Image _gemsIcon;
	[SerializeField] protected UnityEngine.UI.Text _gamerTagText;

	/// <summary>
	/// ワールド開放を通知するダイアログを表示する.
	/// </summary>
	private int WORLD_OPEN_LOCALE_KEY = 323;

	//=========================================================================
	// AbstractMainMenuSceneの抽象メンバ用定義
	//=========================================================================
	protected override int initIdx { get { return STATE.INIT; } }
	/// <summary>
	/// Base-class index hooks that let AbstractMainMenuScene refer to this scene's STATE values.
	/// Their values are only meaningful after initState has run.
	/// </summary>
	protected override int preDispAocCharaIdx { get { return STATE.PRE_DISP_USABLE_AOC_CHARACTER; } }
	protected override int dispAocCharaIdx { get { return STATE.DISP_USABLE_AOC_CHARACTER; } }
	protected override int preDispCharaRewardIdx { get { return STATE.PRE_DISP_CHARACTER_REWARD; } }
	protected override int dispCharaRewardIdx { get { return STATE.DISP_CHARACTER_REWARD; } }
	protected override int preDispTopknotRewardIcx { get { return STATE.PRE_DISP_TOP_KNOT_REWARD; } }
	protected override int dispTopknotRewardIdx { get { return STATE.DISP_TOP_KNOT_REWARD; } }
	protected override int mainIdx { get { return STATE.MAIN; } }
	protected override int moveSceneIdx { get { return STATE.MOVESCENE; } }
	/// <summary>限定キャラ開催発表キャラ使用可能キャラ登場フラグOFF時の遷移先.</summary>
	protected override int aocCharacterNextIdx { get { return STATE.PRE_DISP_WORLD_OPEN; } }
	/// <summary>キャラ報酬登場フラグOFF時の遷移先.</summary>
	protected override int characterRewardNextIdx { get { return STATE.PRE_DISP_TOP_KNOT_REWARD; } }
	/// <summary>まげひも解放報酬表示状態への遷移先.</summary>
	protected override int topknotRewardNextIdx { get { return STATE.MAIN; } }
	/// <summary>游戏モード</summary>
    protected override GamePlayInfoDef.GAME_MODE gameMode { get { return GamePlayInfoDef.GAME_MODE.STANDARD; } }
    //=========================================================================

    /// <summary>
    /// ストーリー画面へ遷移.
    /// </summary>
    public override void moveToStory() {
		// Story entry goes to the SaveDataSelect scene.
		this.moveScene("SaveDataSelect");
	}

	/// <summary>
	/// オフライン対戦画面へ遷移.
	/// </summary>
	public override void moveToOfflineBattle() {
        GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();
		// Loads the offline default multi-map into the shared scene parameters before moving to
		// OfflineReady.
		gsm.param.mapParam.set( mapDataManager.getMultiMapInfo( BattleDef.OFFLINE_MULTI_BATTLE_DEFAULT_MAP ) );
		this.moveScene("OfflineReady");
	}

	/// <summary>
	/// ローカル対戦画面へ遷移.
	/// </summary>
	public override void moveToLocalBattle() {
        GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();
		gsm.param.mapParam.set( mapDataManager.getMultiMapInfo( BattleDef.LOCAL_NET_MULTI_BATTLE_DEFAULT_MAP ) );
		// networkMapParam is given the mapParam value set just above, so both hold the local
		// default map.
		gsm.param.networkMapParam = gsm.param.mapParam;

		gsm.param.localNetReadyStartType = LocalNetReadyScene.START_TYPE.LOCAL;

		this.moveScene("LocalNetReady");
	}
	
	/// <summary>
	/// インターネット対戦画面へ遷移.
	/// </summary>
	/// <param name="forceToMove">利用規約が一度同意されたかの状態を無視して遷移するかどうか (default : false).</param>
	public override void moveToOnlineBattle( bool forceToMove ) {
        GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();
		gsm.param.mapParam.set( mapDataManager.getMultiMapInfo( BattleDef.INET_MULTI_BATTLE_DEFAULT_MAP ) );
		gsm.param.networkMapParam = gsm.param.mapParam;

		// Marks the user policy as opened. AbstractMainMenuUI.selectOnlineBattleNext and
		// moveToInvitation read this flag to skip the policy dialog later.
		gsm.param.isOpenUserPolicy = true;	
		gsm.param.internetReadyStartType = InternetReadyScene.START_TYPE.START;

		// forceToMove is passed on to moveScene. moveToInvitation passes true here.
		this.moveScene("InternetReady", forceToMove);
	}

	/// <summary>
	/// サウンドのラベル名を取得する.
	/// </summary>
	/// <returns>サウンドのラベル名.</returns>
	protected override string getBGMLabelName()
	{
		return "BGM_sys_mainmenu_01";

	}

	/// <summary>
	/// ゲーム招待のイベントを処理する.
	/// </summary>
	protected override void moveToInvitation() {
		// A GP invitation leaves for the GP main menu. Any other invitation takes the online
		// route.
		if( this.isInvitedToGP == true ) {
			// GPメインメニューに遷移.
			this.moveScene("GPMainMenu");
		}
		else
		{
			GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			// If the policy was already opened, go straight to online battle with forceToMove set
			// to true.
			if( gsm.param.isOpenUserPolicy == true ) {
				this.moveToOnlineBattle( true );
				_isInvitationProcessed = true;
			}
			else {
				// Otherwise the invitation is acted on only while the FSM is in the main state,
				// where selectOnlineBattle opens the policy dialog. In any other state
				// _isInvitationProcessed is left unchanged.
				if( this.fsm.curStateIndex == this.mainIdx ) {
					this.ui.selectOnlineBattle();
					_isInvitationProcessed = true;
				}
			}
		}
	}

	/// <summary>
	/// ステートを初期化する.
	/// </summary>
	protected override void initState() {
        // The capacity of 13 matches the thirteen adds below. The order of the adds fixes each
        // state's index, and execute is called only after all states are registered.
        this.fsm.init(13);
		STATE.INIT						= this.fsm.add( new FsmState( "init",						this.entryInit,						this.execInit,											null ) );
        STATE.PRE_OPEN = this.fsm.add(new FsmState("preOpen", null, this.execPreOpen, null));
        STATE.OPEN						= this.fsm.add( new FsmState( "open",						this.entryOpen,						this.execOpen,											null ) );
        STATE.PRE_DISP_USABLE_AOC_CHARACTER = this.fsm.add(new FsmState("preDispUsableAocCharacter", null, this.execPreDispUsableAocCharacter, null));
		STATE.DISP_USABLE_AOC_CHARACTER	= this.fsm.add( new FsmState( "dispUsableAocCharacter",		this.entryDispUsableAocCharacter,	this.execDispUsableAocCharacter,						null ) );
        STATE.PRE_DISP_WORLD_OPEN = this.fsm.add(new FsmState("preDispWorldOpen", null, this.execPreDispWorldOpen, null));
        STATE.DISP_WORLD_OPEN = this.fsm.add(new FsmState("dispWorldOpen", null, this.execDispWorldOpen, null));
        STATE.PRE_DISP_CHARACTER_REWARD     = this.fsm.add(new FsmState("preDispCharacterReward", null, this.execPreDispCharacterReward, null));
		STATE.DISP_CHARACTER_REWARD			= this.fsm.add( new FsmState( "dispCharacterReward",		this.entryDispCharacterReward,		this.execDispCharacterReward,							null ) );
		STATE.PRE_DISP_TOP_KNOT_REWARD      = this.fsm.add(new FsmState("preDispTopknotReward", null, this.execPreDispTopKnotReward, null));
		STATE.DISP_TOP_KNOT_REWARD			= this.fsm.add( new FsmState( "dispTopknotReward",			this.entryDispTopKnotReward,		this.execDispTopKnotReward,								null ) );
		STATE.MAIN						= this.fsm.add( new FsmState( "main",						this.entryMain,						this.execMain,											null ) );
        STATE.MOVESCENE                 = this.fsm.add( new FsmState("moveScene",					this.entryMoveScene,				null,													null));
		this.fsm.execute();
	}

    /// <summary>
    /// ワールド開放通知.
    /// </summary>
    /// <param name="fsm"></param>
    /// <returns></returns>
    protected FsmSystem.ACTION execPreDispWorldOpen(FsmSystem fsm)
    {
        var sysData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

        //ワールド開放フラグを立てたままのクリア回数が1以上であれば通知
        if (!sysData.isUpVariousFlag(SaveDataManager.SystemData.VARIOUS_FLAG.NEED_WORLD_ADDITION_NOTICE) || sysData.storyClearCount <= 0)
        {
            fsm.setState(STATE.PRE_DISP_CHARACTER_REWARD);
            return FsmSystem.ACTION.CONTINUE;
        }

        if (this.ui != null)
        {
            // The flag is dropped right after the dialog opens, so this notice is shown only once
            // per raised flag.
            this.ui.openSimpleNotificationDialog(WORLD_OPEN_LOCALE_KEY);
        }
        //フラグ削除
        sysData.droptVariousFlag(SaveDataManager.SystemData.VARIOUS_FLAG.NEED_WORLD_ADDITION_NOTICE);
        //LTのダイアログ表示中はお知らせボタンを操作できないため、LTに通知
        this.setDispNewNotification();
        // setDispNewNotification runs before the state change because the notice button cannot be
        // used while this dialog is up. The machine then waits in DISP_WORLD_OPEN.
        fsm.setState(STATE.DISP_WORLD_OPEN);
        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// ワールド開放通知.
    /// </summary>
    /// <param name="fsm"></param>
    /// <returns></returns>
    private FsmSystem.ACTION execDispWorldOpen(FsmSystem fsm)
    {
        //フラグが立っている間は待機
        if (this.ui != null && this.ui.isDispNewNotification)
        {
            // Returning END without a state change keeps the FSM in this state until the dialog
            // reports it is idle-closed.
            return FsmSystem.ACTION.END;
        }

        fsm.setState(STATE.PRE_DISP_CHARACTER_REWARD);
        return FsmSystem.ACTION.CONTINUE;
    }
}
