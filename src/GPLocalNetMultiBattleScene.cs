/*
 * Local-network GP battle scene. After the base start it registers an OS hook with the network
 * manager for the room timing. At match result it records the pre-reward score and gems, adds the
 * gem bonus to the save data and starts a save. It also builds the scene's NetworkProcess and, on
 * rematch or return, tells the ready scene which way to start.
 */
using UnityEngine;


// GP用ローカル通信対戦シーンクラス.
public partial class GPLocalNetMultiBattleScene :AbstractGPNetBattleScene {

	//=========================================================================
	// プロパティ.
	//=========================================================================
	// バトル準備シーン名.
	protected override string readySceneName {
		// Ready scene that backToReadyScene returns to.
		get { return "GPLocalNetReady"; }
	}


	//=========================================================================
	// メソッド(protected).
	//=========================================================================

	// メインスタート.// override.
	protected override void mainStart() {
		// 継承元の処理.
		base.mainStart();

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		NetworkManager.OSHookInfo osHookInfo = new NetworkManager.OSHookInfo();
		osHookInfo.timing = NetworkManager.OSHookInfo.TIMING.ROOM;
		// END_ALONE is set as the process for the ROOM timing; the hook is registered only after
		// base.mainStart has run.
		osHookInfo.process = NetworkManager.OSHookInfo.PROCESS.END_ALONE; // デフォルトの処理は行わないように.
		networkManager.setOSHookInfo( osHookInfo );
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
		// The score parameters are cleared first, so an early return below leaves them empty
		// instead of holding the previous match's values.
		gameSceneManager.param.multiBattleScoreParam.reset();
		// セーブデータ取得.
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData systemData = saveDataManager.systemData;
		// With no save data or no define data, the method returns without awarding gems or saving.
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
		// Score and gems are captured before addGems, so the ready screen can show the difference
		// the reward made.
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

	// バトル用のネットワーク進行クラスの生成で継承先で実装する必要がある処理.// protected override.
	protected override AbstractGPNetBattleScene.AbstractNetworkProcess createNetworkProcess( AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation ){
		// The scene passes itself, so the battle handler can query team member counts through it.
		return new NetworkProcess( this, ui, playerCntInStation );
	}

	// リマッチ.
	protected override void rematch(){
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// The REMATCH start type is set before leaving, so the ready scene starts in rematch mode.
		gameSceneManager.param.gpLocalNetReadyStartType = GPLocalNetReadyScene.START_TYPE.REMATCH;

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Called before backToReadyScene, so it runs while this scene is still active.
		networkManager.syncDataToClone();

		backToReadyScene();
	}
	// 対戦シーンから戻る準備シーンの戻り先トップ解析の開始タイプを設定する処理.// protected override.
	protected override void setReadySceneNetTopStartType(){
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// START, as opposed to REMATCH in rematch, for returns that are not a rematch.
		gameSceneManager.param.gpLocalNetReadyStartType = GPLocalNetReadyScene.START_TYPE.START;
	}

}
