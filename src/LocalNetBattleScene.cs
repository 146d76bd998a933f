/*
 * Handles a local-network multiplayer battle scene on top of AbstractNetBattleScene. At start it
 * registers a disconnect hook with the NetworkManager singleton, and it lists its state machine
 * states by name. When a match ends with a winner it may award participation gems and save them.
 * It sends the player to the ready scene (as a rematch or not) or to the result scene. Error
 * checks poll the NetworkManager for a lost connection or too few stations, which leads to the top
 * or room error states.
 */
using UnityEngine;

/// <summary>
/// マルチ(ローカル通信)バトルシーン
/// </summary>
//**********************************************************************
// クラス定義
//**********************************************************************
public class LocalNetBattleScene:AbstractNetBattleScene{
	//--------------------------------------------------------------------
	/// コンストラクタ
	//--------------------------------------------------------------------
	public LocalNetBattleScene(){
	}
	//--------------------------------------------------------------------
	/// 開始直後に呼ばれるメソッド
	//--------------------------------------------------------------------
	protected override void mainStart(){
		// The base start runs before the hook is set, so the hook is added on top of whatever the
		// base set up.
		base.mainStart();
		NetworkManager tNetworkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		//同期中は接続を切るフックポイントを設定する
		tNetworkMgr.setOSHookInfo(new NetworkManager.OSHookInfo(){
			timing = NetworkManager.OSHookInfo.TIMING.SYNC
			,process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT
		});
	}

	//----------------------------------------------------------------
	// FSM
	//----------------------------------------------------------------
	// ステータス初期化
	protected override void initFsm(FsmSystem fsm){
		// States are registered under string names, and setState calls must match them exactly;
		// backToRoom and backToTop both rely on "end". The entries createBlockTableState,
		// createStageState, createUnitState and resultState are state objects supplied by the base
		// class. "reError" and "end" have no entry or execute handlers, so the machine does
		// nothing while in them.
		fsm.init(
			new FsmState(
				"load"
				,new FsmState.Entry(entryLoad)
				,new FsmState.Execute(execLoad)
			)
			,new FsmState(
				"init"
				,new FsmState.Entry(entryInit)
			)
			,new FsmState(
				"preCreate"
				, null
				, new FsmState.Execute(execPreCreate)
			)
			,createBlockTableState
			,createStageState
			,createUnitState
			,new FsmState(
				"postCreate"
				, null
				, new FsmState.Execute(execPostCreate)
			)
			,new FsmState(
				"uiIn"
				,new FsmState.Entry(entryUiIn)
				,new FsmState.Execute(execUiIn)
			)
			,new FsmState(
				"preStartReBattle"
				,new FsmState.Entry(entryPreStartReBattle)
				,new FsmState.Execute(execPreStartReBattle)
			)
			,new FsmState(
				"waitReady"
				, null
				, new FsmState.Execute(execWaitReady)
			)
			,new FsmState(
				"syncStart"
				,new FsmState.Entry(entrySyncStart)
				,new FsmState.Execute(execSyncStart)
			)
			,new FsmState(
				"reSync"
				, null
				, new FsmState.Execute(execReSync)
			)

			,new FsmState(
				"start"
				,new FsmState.Entry(entryStart)
				,new FsmState.Execute(execStart)
			)
			,new FsmState(
				"battle"
				,new FsmState.Entry(entryBattle)
				,new FsmState.Execute(execBattle)
			)
			,new FsmState(
				"hurry"
				,new FsmState.Entry(entryHurry)
				,new FsmState.Execute(execHurry)
				,new FsmState.Exit(exitHurry)
			)
			,new FsmState(
				"sudden"
				,new FsmState.Entry(entrySudden)
				,new FsmState.Execute(execSudden)
				,new FsmState.Exit(exitSudden)
			)
			,resultState
			,new FsmState(
				"postResult"
				, null
				, new FsmState.Execute(execPostResult)
			)
			,new FsmState(
				"preReset"
				,new FsmState.Entry(entryPreReset)
				,new FsmState.Execute(execPreReset)
			)
			,new FsmState(
				"postReset"
				,new FsmState.Entry(entryPostReset)
				,new FsmState.Execute(execPostReset)
			)
			,new FsmState(
				"errorToRoom"
				,new FsmState.Entry(entryErrorToRoom)
			)
			,new FsmState(
				"errorToTop"
				,new FsmState.Entry(entryErrorToTop)
				,new FsmState.Execute(execErrorToTop)
			)
			,new FsmState(
				"reError"
			)
			,new FsmState(
				"end"
			)
		);
	}
	//----
	// リザルトフェーズ開始
	protected override void onStartResult(AbstractMultiBattleSceneBase.ResultState.ResultParam resultParam){
		base.onStartResult(resultParam);
		// Gems and score are only processed for a decided match. For example, with setCount 2 a
		// winner on 1 win returns here, and a winner on 2 wins goes on.
		if(winner == null || winner.winCount < setCount){
			return;
		}
		//マルチ対戦スコア予約
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// The score parameter is cleared before the save data and definition checks. If either is
		// missing, the next scene sees a reset parameter with no gem bonus.
		gameSceneMgr.param.multiBattleScoreParam.reset();
		SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData systemData = saveDataMgr.systemData;
		if(systemData == null){
			return;
		}
		DefineManager definesMgr = SingletonBase<DefineManager>.getInstance();
		MultiBattleDefData multiBattleDef = definesMgr.multiBattleDef;
		if(multiBattleDef == null){
			return;
		}
		//リーグスコア設定
		gameSceneMgr.param.multiBattleScoreParam.beforeLeagueScore = systemData.leagueScore;
		// These are read before addGems, so they hold the values from before this match's bonus.
		gameSceneMgr.param.multiBattleScoreParam.beforeGems = systemData.getGems();
		// The participation bonus is only filled in when the map's gem conditions are met.
		// Otherwise the bonus keeps whatever create() gives.
		var gemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();
		if(isMeetGemsAcquisition()){
			gemsBonus.participateInMultiBattleBonus = multiBattleDef.battleParticipationGemsBonus;
		}
		//ジェムの加算
		systemData.addGems(gemsBonus.getSum());
		//セーブ
		saveDataMgr.startSystemSave();
		// The bonus is stored after the save is started, and the same object is what was summed
		// into the gems.
		gameSceneMgr.param.multiBattleScoreParam.gemsBonus = gemsBonus;
	}
	//----------------------------------------------------------------
	// シーン遷移
	//----------------------------------------------------------------
	//リザルトシーンに移行
	protected override void moveToResult(){
		moveScene("LocalNetResult",false);
	}
	//再戦
	protected override void backToRoom(){
		//BGMを停止する
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		// Pops the current BGM with a 0.5-second fade before leaving the scene.
		soundMgr.popBGM(false,0.5f);
		//次に待機するシーンでは再戦開始
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.localNetReadyStartType = LocalNetReadyScene.START_TYPE.REMATCH;
		//同期の戦闘処理を終了する
		NetworkManager tNetworkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Only the rematch path ends the synced battle before moving. backToTop leaves the
		// connection as it is.
		tNetworkMgr.endSync();
		moveScene("LocalNetReady",false);
		// Moves the state machine to the idle "end" state so no battle state keeps running during
		// the scene change.
		setState("end");
	}
	//戻る
	protected override void backToTop(){
		//BGMを停止する
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		soundMgr.popBGM(false,0.5f);
		//次に待機するシーンはまだ通信を切断していない
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.localNetReadyStartType = LocalNetReadyScene.START_TYPE.LOCAL;
		moveScene("LocalNetReady",false);
		// Same idle "end" state as the rematch path.
		setState("end");
	}
	//メインメニューに戻る
	protected override void backToMainMenu(){
		// There is no separate main-menu route; this scene returns to the ready scene in LOCAL
		// mode.
		backToTop();
	}
	//一時停止中に通信切断
	protected override void disconnectInPause(){
		// Uses disconnect(false), the same argument the scene always passes here.
		SingletonBaseWithGameObject<NetworkManager>.getInstance().disconnect(false);
	}
	//エラートップに戻る
	protected override bool checkErrorToTop(){
		//通信切断されている状態
		NetworkManager tNetworkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// A station count of 1 or less counts as disconnected; for example, when every other
		// device has dropped and only one station remains.
		return tNetworkMgr.isError || tNetworkMgr.getStationCount() <= 1;
	}
	//エラールームに戻る
	protected override bool checkErrorToRoom(){
		NetworkManager tNetworkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// True only when this scene had entered sync but the network no longer reports sync, which
		// means the link was lost mid-battle.
		return isSync && ! tNetworkMgr.isSync;
	}
}
