/*
 * Grand Prix version of the main menu scene. It gives the base class its own state indexes, BGM
 * label and game mode, and sends the menu's battle, prologue and invitation choices to the
 * matching GP scenes with GP default maps. initState builds the state machine and stores each
 * state's index in _state; the overriding index properties return those fields, so they hold real
 * values only after initState has run. A cheer sound starts on entering the open state and fades
 * out when the scene moves on. entryInit hides the Local entry of the multiplayer menu and
 * reconnects its neighbours around the gap.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GPメインメニューシーン.
/// </summary>
public partial class GPMainMenuScene : AbstractMainMenuScene
{
	//=========================================================================
	// 定義
	//=========================================================================
	/// <summary>
	/// プロローグムービーのキー.
	/// </summary>
	public const string GP_PROLOGUE_MOVIE_KEY = "GP_OPENING";

	//歓声SE
	public const string SE_CHEER = "SE_btl_kasnei_06";
	/// <summary>
	/// Fade-out time, in seconds, handed to SoundManager.stop when the cheer ends in
	/// entryMoveScene.
	/// </summary>
	public const float SE_CHEER_FADE_TIME = 1f;

	//=========================================================================
	// フィールド変数
	//=========================================================================
	private STATE	_state;					// ステート.

	[SerializeField] protected Image _gems;
	[SerializeField] protected Text _gemsText;
	[SerializeField] protected Image _gemsIcon;
	[SerializeField] protected Text _gamerTagText;

	/// <summary>
	/// INVALID_ID means no cheer is playing. This guards against starting a second cheer or
	/// stopping one twice.
	/// </summary>
	private int _cheerSeId = SoundManager.INVALID_ID;

	/// <summary>
	/// Holds state indexes returned by fsm.add rather than fixed constants; every field stays zero
	/// until initState fills it.
	/// </summary>
	private struct STATE
	{
		public int     INIT;
		public int     PRE_OPEN;
		public int     OPEN;
		public int     PRE_DISP_USABLE_AOC_CHARACTER;
		public int     DISP_USABLE_AOC_CHARACTER;
		public int     PRE_DISP_CHARACTER_REWARD;
		public int     DISP_CHARACTER_REWARD;
		public int     PRE_DISP_TOP_KNOT_REWARD;
		public int     DISP_TOP_KNOT_REWARD;
		public int     MAIN;
		public int     MOVESCENE;
	}


	protected override int initIdx { get { return _state.INIT; } }
	protected override int preDispAocCharaIdx { get { return this._state.PRE_DISP_USABLE_AOC_CHARACTER; } }
	protected override int dispAocCharaIdx { get { return this._state.DISP_USABLE_AOC_CHARACTER; } }
	protected override int preDispCharaRewardIdx {get {return this._state.PRE_DISP_CHARACTER_REWARD;}}
	protected override int dispCharaRewardIdx {get {return this._state.DISP_CHARACTER_REWARD;}}
	protected override int preDispTopknotRewardIcx {get {return this._state.PRE_DISP_TOP_KNOT_REWARD;}}
	protected override int dispTopknotRewardIdx {get {return this._state.DISP_TOP_KNOT_REWARD;}}	
	protected override int mainIdx {get {return this._state.MAIN;}}
	protected override int moveSceneIdx { get { return _state.MOVESCENE; } }
	/// <summary>
	/// Reward chain: after the AOC character display comes the character reward, then the top-knot
	/// reward, then main. Each step enters the next pre-state.
	/// </summary>
	protected override int aocCharacterNextIdx { get { return _state.PRE_DISP_CHARACTER_REWARD; } }
	protected override int characterRewardNextIdx { get { return _state.PRE_DISP_TOP_KNOT_REWARD; } }
	protected override int topknotRewardNextIdx { get { return _state.MAIN; } }
	protected override GamePlayInfoDef.GAME_MODE gameMode { get{return GamePlayInfoDef.GAME_MODE.GRAND_PRIX;}}

	public override void moveToOfflineBattle()
	{
		GameSceneManager gsMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager mapMgr = SingletonBase<MapDataManager>.getInstance();
		// Each battle entry writes its own GP default map into gsMgr.param.mapParam before
		// changing scene.
		gsMgr.param.mapParam.set(mapMgr.getGpMapInfo(BattleDef.GP_OFFLINE_MULTI_BATTLE_DEFAULT_MAP));

		//オフライン探索専用のシーンに飛ぶ
		moveScene("GPOfflineReady");
	}
	public override void moveToLocalBattle()
	{
		GameSceneManager gsMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager mapMgr = SingletonBase<MapDataManager>.getInstance();
		gsMgr.param.mapParam.set(mapMgr.getGpMapInfo(BattleDef.GP_LOCAL_NET_MULTI_BATTLE_DEFAULT_MAP));
		// networkMapParam is assigned after mapParam is set, so both carry the local-play default
		// at this point.
		gsMgr.param.networkMapParam = gsMgr.param.mapParam;
		
		gsMgr.param.gpLocalNetReadyStartType = GPLocalNetReadyScene.START_TYPE.START;
		
		//ローカル通信専用のシーンに飛ぶ
		moveScene("GPLocalNetReady");

	}
	public override void moveToOnlineBattle(bool forceToMove = false)
	{
		GameSceneManager gsMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager mapMgr = SingletonBase<MapDataManager>.getInstance();
		gsMgr.param.mapParam.set(mapMgr.getGpMapInfo(BattleDef.GP_INET_MULTI_BATTLE_DEFAULT_MAP));
		gsMgr.param.networkMapParam = gsMgr.param.mapParam;
		// isOpenUserPolicy is set here. moveToInvitation reads it to decide whether to jump
		// straight into online battle.
		gsMgr.param.isOpenUserPolicy = true;

		gsMgr.param.gpInternetReadyStartType = GPInternetReadyScene.START_TYPE.START;

		// forceToMove is passed through to the base moveScene; the invitation path calls this with
		// true.
		moveScene("GPInternetReady", forceToMove);
	}

	public override void moveToPrologue()
	{
		GameSceneManager gsMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		gsMgr.param.commonMoviePlaySceneParam.setReturnSceneName("GPMainMenu");
		gsMgr.param.commonMoviePlaySceneParam.movieParam.setIndex(0);
		gsMgr.param.commonMoviePlaySceneParam.movieParam.setKey(GP_PROLOGUE_MOVIE_KEY);

		// オープニング再生：GPオープニングを再生する.
		if (gsMgr.param.commonMoviePlaySceneParam.isValid() == false)
		{
			// If the movie parameters fail isValid after index 0 and the GP key are set, no scene
			// change happens and the menu stays open.
			return;
		}

		moveScene("CommonMoviePlay");
	}

	protected override void initState()
	{
		// 11 matches the number of fsm.add calls below; each call returns the index stored in
		// _state.
		fsm.init(11);

		_state.INIT = fsm.add(new FsmState(
			"init", entryInit, execInit, null));
		_state.PRE_OPEN = fsm.add(new FsmState(
			"preOpen", null, execPreOpen, null));
		_state.OPEN		= fsm.add(new FsmState(
			"open", entryOpen, execOpen, null));

		_state.PRE_DISP_USABLE_AOC_CHARACTER = fsm.add(new FsmState(
			"preDispUsableAocCharacter", null, execPreDispUsableAocCharacter, null));
		_state.DISP_USABLE_AOC_CHARACTER = fsm.add(new FsmState(
			"dispUsableAocCharacter", entryDispUsableAocCharacter, execDispUsableAocCharacter, null));

		_state.PRE_DISP_CHARACTER_REWARD = fsm.add(new FsmState(
			"preDispCharacterReward", null, execPreDispCharacterReward, null));
		_state.DISP_CHARACTER_REWARD = fsm.add(new FsmState(
			"dispCharacterReward", entryDispCharacterReward, execDispCharacterReward, null));

		_state.PRE_DISP_TOP_KNOT_REWARD = fsm.add(new FsmState(
			"preDispTopknotReward", null, execPreDispTopKnotReward, null));
		_state.DISP_TOP_KNOT_REWARD = fsm.add(new FsmState(
			"dispTopknotReward", entryDispTopKnotReward, execDispTopKnotReward, null));
		
		_state.MAIN = fsm.add(new FsmState(
			"main", entryMain, execMain, null));
		_state.MOVESCENE = fsm.add(new FsmState(
			"moveScene", entryMoveScene, null, null));

		// execute is called only after every state has been added and _state is filled.
		fsm.execute();
	}
	
	protected override void sendMoveSceneMessage(string sceneName)
	{
		// Scene changes from the GP menu slide, whereas the entry scene fades.
		SceneTransition.TransitionType type = SceneTransition.TransitionType.SLIDE;

		SingletonBaseWithGameObject<GameSceneManager>.getInstance()
			.moveScene(sceneName, type);
	}

	protected override void entryInit(FsmSystem fsm)
	{
		base.entryInit(fsm);

		// 初期化処理.
		GameSceneManager gsMgr = 
			SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// Both the local and the network multiplayer parameters are reset to the GP default team
		// each time the init state is entered.
		gsMgr.param.multiplayParam.setDefaultGPTeam();
		gsMgr.param.networkMultiPlayParam.setDefaultGPTeam();

		// Absolute hierarchy path. If Local is not found at it, nothing below changes; a missing
		// Offline or Online only skips that item's adjustment.
		const string target = "/GPMainMenu/UIRoot/BgCanvas/MovableObjects/MultiMenu/";
		
		GameObject find;

		find = GameObject.Find(target + "Local");

		if (find)
		{
			// Local is hidden, but its Button's navigation is still read below to hand its outer
			// targets to Offline and Online.
			find.SetActive(false);

			Button a = find.GetComponent<Button>();

			find = GameObject.Find(target + "Offline");
			if (find)
			{
				RectTransform r = find.GetComponent<RectTransform>();
				Vector2 v = r.anchorMin;
				// Only anchorMin changes, so only the left-edge anchor moves; for example, 0.25
				// becomes 0.5.
				v.x += 0.25f;
				r.anchorMin = v;

				Button b = find.GetComponent<Button>();

				// UI Navigation is a struct, so it is copied, edited and assigned back; editing
				// the copy alone would change nothing.
				Navigation n = b.navigation;

				// Offline takes Local's right target in place of its own.
				n.selectOnRight = a.navigation.selectOnRight;

				b.navigation = n;
			}

			find = GameObject.Find(target + "Online");
			if (find)
			{
				RectTransform r = find.GetComponent<RectTransform>();
				Vector2 v = r.anchorMin;
				v.x -= 0.25f;
				r.anchorMin = v;

				Button b = find.GetComponent<Button>();

				Navigation n = b.navigation;

				// Online likewise takes Local's left target.
				n.selectOnLeft = a.navigation.selectOnLeft;

				b.navigation = n;
			}
		}
	}

	protected override void entryOpen(FsmSystem fsm)
	{
		base.entryOpen(fsm);

		// 歓声SE再生
		if(this._cheerSeId == SoundManager.INVALID_ID) {
			// The cheer starts only when no id is held, so entering open again does not start a
			// second cheer on top of the first.
			this._cheerSeId = SingletonBaseWithGameObject<SoundManager>.getInstance().play(SE_CHEER, -1.0f);
		}
	}

	protected override void entryMoveScene(FsmSystem fsm)
	{
		//歓声SE停止
		if (this._cheerSeId != SoundManager.INVALID_ID)
		{
			// The cheer is faded out and its id reset, so a later entry to open can start it
			// again.
			SingletonBaseWithGameObject<SoundManager>.getInstance().stop(this._cheerSeId, SE_CHEER_FADE_TIME);
			this._cheerSeId = SoundManager.INVALID_ID;
		}
	}

	protected override string getBGMLabelName()
	{
		return "BGM_gra_menu";
	}

	protected override void moveToInvitation()
	{
		// An invitation that is not for GP sends the player to the general MainMenu scene.
		if (this.isInvited && !this.isInvitedToGP)
		{
			this.moveScene("MainMenu");
			return;
		}

		GameSceneManager gsMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// With the policy flag set, the move to the online ready scene is forced. Otherwise the
		// online item is only selected, and only while the machine is in the main state. In any
		// other state _isInvitationProcessed keeps its old value.
		if (gsMgr.param.isOpenUserPolicy == true)
		{
			// ネットワーク対戦ルームへ移動
			this.moveToOnlineBattle(forceToMove:true);
			this._isInvitationProcessed = true;
		}
		else if (this.fsm.curStateIndex == this.mainIdx)
		{
			// ネットワーク対戦メニューを選択する
			this.ui.selectOnlineBattle();
			this._isInvitationProcessed = true;
		}
	}
}
