/*
 * Runs the internet league-battle scene, which adjusts the saved GP league score, win streak and
 * gems for a ranked match. When the match starts, it applies a disconnect-loss penalty to the save
 * in advance and marks the save as being in a league battle. When the result arrives, it
 * recomputes everything from the start-of-match snapshots and clears that mark. If the network
 * breaks off early, `revertDefeatPenartySetAtMatchStart` restores the snapshots. Bonus and penalty
 * sizes come from team league-point averages, the player's league and the league definition, with
 * an extra rank-up or rank-down adjustment when the score crosses a league boundary.
 */
using UnityEngine;
using System.Xml.Serialization;

//<summary>
// インターネット　リーグ対戦シーン
//</summary>
public partial class GPInetLeagueMultiBattleScene : AbstractGPNetBattleScene, GPInternetResultUI.IGetGpLeagueIcon
{
	///<summary>準備シーン名</summary>
	protected override string readySceneName { get{ return "GPInternetReady"; } }

	/// <summary>
	/// Holds the saved win streak as it was before `onStartMatch` zeroes it in the save, so the
	/// result can extend or reset the real streak.
	/// </summary>
	uint _gpLeagueWinningStreakCount = 0;

	/// <summary>
	/// One entry per team, indexed by the team-type value cast to int. Because the entries are
	/// structs, writes through an array index change the stored element itself.
	/// </summary>
	TeamLeagueInfo[] _teamInfos = new TeamLeagueInfo[ 2 ];


	/// <summary>
	/// Stays -1 until `onStartMatch`, and `findGpLeagueScore` returns no table row while it is -1.
	/// </summary>
	int _myPlayerIndex = -1;
	

	/// <summary>
	/// Delegates icon lookup to `LeagueManager` for the result UI.
	/// </summary>
	public Sprite getGpLeagueIcon( GPLeagueDataTable.GPLeagueData gpLeagueData )
	{
		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		return leagueMgr.getGpLeagueIcon(gpLeagueData);
	}

	//<summary>
	// メイン更新前処理
	//</summary>
	protected override void mainStart()
	{
		base.mainStart();

		NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Sets the same room-timing `END_ALONE` OS hook as the other internet battle scene.
		networkMgr.setOSHookInfo( new NetworkManager.OSHookInfo
			{
				timing = NetworkManager.OSHookInfo.TIMING.ROOM,
				process = NetworkManager.OSHookInfo.PROCESS.END_ALONE
			} );

		GPInternetMultiBattleUI ui = _ui as GPInternetMultiBattleUI;
		if( ui != null ){
			ui.setGetGpLeagueIconInterface( this );
		}
	}

	//<summary>
	// マッチ開始時の処理
	//</summary>
	protected override void onStartMatch()
	{
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData saveSystemData = saveMgr.systemData;

		// Snapshots the player index, gems and league score. Every later computation, including
		// the pre-applied penalty, starts from these values.
		_myPlayerIndex = sceneMgr.param.netBattleParam.myPlayerIndex;
		
		// 所持宝石数保持
		sceneMgr.param.multiBattleScoreParam.beforeGems = saveSystemData.gems;

		// GPリーグ点数を設定
		sceneMgr.param.multiBattleScoreParam.beforeGpLeagueScore = saveSystemData.gpLeagueScore;


		// GPリーグ情報
		{
			_gpLeagueWinningStreakCount = saveSystemData.gpLeagueWinningStreakCount;
		}


		// 中途切断ペナルティ開始

		MoveSceneParam.GPTeamParam.TEAM_TYPE myTeamType
			= battleInfoAdapter.getTeamTypeByPlayerIndex( _myPlayerIndex );

		// Picks the first team that is not this player's and passes it as the winner, so the loss
		// branch runs with the disconnect flag set. This leaves a loss-with-disconnect result
		// already in the save if the match never reaches a result.
		foreach( int teamId in BattleDef.GP_TEAMS )
		{
			MoveSceneParam.GPTeamParam.TEAM_TYPE teamType = (MoveSceneParam.GPTeamParam.TEAM_TYPE)teamId;
			if( teamType == myTeamType ){ continue; }

			// 勝敗が付く前にスコア・宝石増減
			updateGpLeagueScoreAndGems( teamType, true );

			// 対戦中フラグを立てて連勝数をリセット
			saveMgr.systemData.setVariousSetting( SaveDataManager.SystemData.VARIOUS_SETTING.DURING_GP_LEAGUE_BATTLE, true );
			// The saved streak is zeroed now, so quitting mid-match loses the streak. The real
			// streak is restored from the field when the result is computed.
			saveMgr.systemData.gpLeagueWinningStreakCount = 0;
			saveMgr.startSystemSave();	// セーブ

			break;
		}
	}

	//<summary>
	// マッチ結果開始時の処理
	//</summary>
	protected override void onStartMatchResult( MoveSceneParam.GPTeamParam.TEAM_TYPE matchWinnerTeamType )
	{
		// Recomputes from the start-of-match snapshots with the actual winner, so the pre-applied
		// penalty is replaced rather than stacked.
		updateGpLeagueScoreAndGems( matchWinnerTeamType, false );


		// 切断ペナルティ設定完了
		SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		// Clearing the flag means a later `revertDefeatPenartySetAtMatchStart` call does nothing.
		saveMgr.systemData.setVariousSetting( SaveDataManager.SystemData.VARIOUS_SETTING.DURING_GP_LEAGUE_BATTLE, false );
		saveMgr.startSystemSave();	// セーブ
	}


	//<summary>
	// 通信プロセス作成
	//</summary>
	protected override AbstractGPNetBattleScene.AbstractNetworkProcess createNetworkProcess
		( AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation )
	{
		return new NetworkProcess( this, ui, playerCntInStation );
	}


	///<summary>
	///（再戦処理）切断終了時に呼ばれるコールバック
	///</summary>
	void onEndRematch()
	{
		// Runs after the disconnect started by `rematch`.
		NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// If the network manager reports `isInit`, the player goes to the top scene with the ready
		// scene's initial start type. Otherwise, the ready scene opens at the league top.
		if( networkMgr.isInit ){
			// 切断あり
			setReadySceneInitialStartType();
			backToTopScene();
		}else{
			GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			sceneMgr.param.gpInternetReadyStartType = GPInternetReadyScene.START_TYPE.LEAGUE_TOP;
			backToReadyScene();
		}
	}


	//<summary>
	//再戦
	//</summary>
	protected override void rematch()
	{
		// 通信切断処理開始
		DisconnectParam disconnectParam = new DisconnectParam
		{
			tryLeaveAlone = true,	// 離脱処理を試みる
			needEnd = false,		// ネット通信無しの時はシーン終了不要
			postDisconnectCB = new DisconnectParam.PostDisconnect( onEndRematch ),
		};
		// If `disconnect` returns false, the scene stays open; otherwise `onEndRematch` is
		// registered as the post-disconnect callback and the scene is closed.
		if( !disconnect( disconnectParam ) ){ return; }

		closeScene();
	}
	
	//<summary>
	// 準備シーン：通信時に戻る上段階のタイプを設定
	//</summary>
	protected override void setReadySceneNetTopStartType()
	{
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// After a network error the ready scene opens at the internet top rather than the league
		// top.
		sceneMgr.param.gpInternetReadyStartType = GPInternetReadyScene.START_TYPE.INET_TOP;
	}
	
	/// <summary>
	/// Computes the score, penalty and gem totals for one outcome and writes the score, streak and
	/// gems into the save data. It also stores the bonus breakdown for the result UI. Callers save
	/// afterwards.
	/// </summary>
	void updateGpLeagueScoreAndGems( MoveSceneParam.GPTeamParam.TEAM_TYPE matchWinnerTeamType, bool isDisconnectPenarty )
	{
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		
		// チームごとのリーグポイントの平均値を取得
		{
			for( int i = 0 ; i < _teamInfos.Length ; i++ )
			{
				// Team totals are rebuilt on every call, so the start and result passes each count
				// the players participating at that moment.
				_teamInfos[i].reset();
			}

			uint[] playerLeagueScores = sceneMgr.param.multiBattleScoreParam.playerLeagueScores;
			// Scans six player slots and skips any empty or non-participating slot. It also skips
			// slots whose team index is out of range, and players whose recorded league score
			// matches no league.
			for( int playerIndex = 0 ; playerIndex < 6 ; playerIndex++ )
			{
				Player player = this.player.getPlayer( playerIndex );

				if( player == null || !player.isParticipatingGame ){ continue; }

				MoveSceneParam.GPTeamParam.TEAM_TYPE teamType = battleInfoAdapter.getTeamTypeByPlayerIndex( playerIndex );
				int teamId = (int)teamType;
				if( !_teamInfos.isValidIndex( teamId ) ){ continue; }

				uint leagueScore = playerLeagueScores[playerIndex];
				GPLeagueDataTable.GPLeagueData leagueData = leagueMgr.findGpLeagueByScore( leagueScore );
				if( leagueData == null ){ continue; }

				// Each counted player adds one member and their league's `leaguePoint` to the team
				// total.
				_teamInfos[ teamId ].addMemberPoint( leagueData.leaguePoint );
			}
		}

		// ボーナス算出
		sceneMgr.param.multiBattleScoreParam.resetGpScoreBonusAndPenarty();
		sceneMgr.param.multiBattleScoreParam.resetGemsBonus();

		// All three inputs are snapshots, so calling this twice in one match gives results
		// independent of the first call.
		uint currentGpLeagueScore = sceneMgr.param.multiBattleScoreParam.beforeGpLeagueScore;
		uint beforeGems = sceneMgr.param.multiBattleScoreParam.beforeGems;
		uint winningStreakCount = _gpLeagueWinningStreakCount;

		MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus leagueScoreBonus
			= MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
		MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty leagueScorePenarty
			= MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty.create();
		MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus
			= MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

		MoveSceneParam.GPTeamParam.TEAM_TYPE myTeamType
			= battleInfoAdapter.getTeamTypeByPlayerIndex( _myPlayerIndex );
		int myTeamId = (int)myTeamType;
		TeamLeagueInfo myTeamInfo = TeamLeagueInfo.create();
		// If this player's team index is out of range, `myTeamInfo` keeps the empty `create()`
		// value, with zero members.
		if( _teamInfos.isValidIndex( myTeamId ) ){
			myTeamInfo = _teamInfos[ myTeamId ];
		}

		// A win increments the streak. A decided loss resets the streak and applies penalties. An
		// `INVALID` winner resets the streak and gives no score change, only the participation
		// gems.
		if( matchWinnerTeamType == myTeamType )
		{
			// 勝敗が付いて自分が勝利
			
			winningStreakCount++;
			getVictoryBonus( currentGpLeagueScore, winningStreakCount, out leagueScoreBonus, out leagueScorePenarty, out gemsBonus );
		}
		else if( matchWinnerTeamType != MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID )
		{
			// 勝敗が付いて自分が敗北

			winningStreakCount = 0;

			// An ordinary loss costs score and gems only when this player's team had three or more
			// counted members. A disconnect loss is always penalised.
			bool isMultiMember = myTeamInfo.memberCount >= 3;
			if( isMultiMember || isDisconnectPenarty )
			{
				getDefeatPenarty
					( isDisconnectPenarty, currentGpLeagueScore, out leagueScoreBonus, out leagueScorePenarty, out gemsBonus );
			}
		}
		else
		{
			// 勝敗が付く前に切断（自分は離脱しているか、キックされた）
			winningStreakCount = 0;
		}

		// 参加者ボーナス
		gemsBonus.add( getGemsBonusByParticipatedInBattle() );

		// The clamp ceiling is one below the top league's upper limit, so the score may move
		// freely across league boundaries.
		GPLeagueDataTable.GPLeagueData gpTopLeague = leagueMgr.getGpTopLeague();
		uint currentLeagueMaxScore = 0;
		if( gpTopLeague != null ){
			currentLeagueMaxScore = gpTopLeague.scoreUpperLimit - 1;
		}


		// 保存データに反映
		SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData saveSystemData = saveMgr.systemData;
		uint totalLeagueScoreBonus = leagueScoreBonus.calcSum();
		uint totalLeagueScorePenarty = leagueScorePenarty.calcSum();
		// This first pass only decides the direction. For example, a score of 950 with a bonus of
		// 80 and a penalty of 0 gives 1030, which counts as an upward move.
		uint tmpLeagueScore = MathUtility.clamp( MathUtility.safeSub( MathUtility.safeAdd( currentGpLeagueScore, totalLeagueScoreBonus ), totalLeagueScorePenarty ), 0, currentLeagueMaxScore );

		if( tmpLeagueScore > currentGpLeagueScore )
		{
			// 昇格
			MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus gpLeagueScoreBonus
				= MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
			MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty gpLeagueScorePenarty
				= MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty.create();
			MoveSceneParam.MultiBattleScoreParam.GemsBonus gpGemsBonus
				= MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

			// The rank-up bonus depends on the leagues at the first-pass score. Those leagues are
			// not checked again after the extra bonus is added.
			getGpLeagueScoreUpBonus( currentGpLeagueScore, tmpLeagueScore, out gpLeagueScoreBonus, out gpLeagueScorePenarty, out gpGemsBonus );

			leagueScoreBonus.add( gpLeagueScoreBonus );
			leagueScorePenarty.add( gpLeagueScorePenarty );
			gemsBonus.add( gpGemsBonus );
		}
		else if( tmpLeagueScore < currentGpLeagueScore )
		{
			// 降格
			MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus gpLeagueScoreBonus
				= MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
			MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty gpLeagueScorePenarty
				= MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty.create();
			MoveSceneParam.MultiBattleScoreParam.GemsBonus gpGemsBonus
				= MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

			getGpLeagueScoreDownPenarty( currentGpLeagueScore, tmpLeagueScore, out gpLeagueScoreBonus, out gpLeagueScorePenarty, out gpGemsBonus );

			leagueScoreBonus.add( gpLeagueScoreBonus );
			leagueScorePenarty.add( gpLeagueScorePenarty );
			gemsBonus.add( gpGemsBonus );
		}

		// リーグスコア（昇格・降格判定処理込み）をセーブデータに反映
		{
			// This is the final value, with rank-up or rank-down adjustments added. For example,
			// 950 + 80 + a rank-up bonus of 20 gives 1050 before the clamp.
			uint totalLeagueScoreBonusWithUpDown = leagueScoreBonus.calcSum();
			uint totalLeagueScorePenartyWithUpDown = leagueScorePenarty.calcSum();
			uint afterGpLeagueScore = MathUtility.clamp(
				MathUtility.safeSub( MathUtility.safeAdd( currentGpLeagueScore, totalLeagueScoreBonusWithUpDown ), totalLeagueScorePenartyWithUpDown ),
				0, currentLeagueMaxScore
			);
			// The change is measured from the current save, so the final gem balance equals the
			// start-of-match gems plus this outcome's bonus sum, whatever a previous call already
			// added.
			uint gemsChange = gemsBonus.getSum() + beforeGems - saveSystemData.getGems();
			saveSystemData.gpLeagueWinningStreakCount = winningStreakCount;
			saveSystemData.gpLeagueScore = afterGpLeagueScore;
			saveSystemData.addGems( gemsChange );
		}

		// ボーナス保存
		sceneMgr.param.multiBattleScoreParam.gpLeagueScoreBonus = leagueScoreBonus;
		sceneMgr.param.multiBattleScoreParam.gpLeagueScorePenarty = leagueScorePenarty;
		// The score bonus and penalty replace the stored values, but the gems are added to the
		// total that was reset above.
		sceneMgr.param.multiBattleScoreParam.gemsBonus.add( gemsBonus );
	}

	//<summary>
	// 中途切断時のペナルティ減少を数値を元に戻します。
	///</summary>
	void revertDefeatPenartySetAtMatchStart()
	{
		// Does nothing unless the in-battle flag is still set, so it acts only between
		// `onStartMatch` and `onStartMatchResult`.
		SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData saveData = saveMgr.systemData;
		if( !saveData.getVariousSetting( SaveDataManager.SystemData.VARIOUS_SETTING.DURING_GP_LEAGUE_BATTLE ) ){
			return;
		}

		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Brings gems back to the start-of-match snapshot. This is the same
		// current-versus-baseline difference used elsewhere, with no bonus added.
		uint gemsChange = sceneMgr.param.multiBattleScoreParam.beforeGems - saveData.getGems();
		saveData.addGems( gemsChange );
		// The flag is cleared and saved together with the restored values, so a second call is a
		// no-op.
		saveData.gpLeagueScore = sceneMgr.param.multiBattleScoreParam.beforeGpLeagueScore;
		saveData.setVariousSetting( SaveDataManager.SystemData.VARIOUS_SETTING.DURING_GP_LEAGUE_BATTLE, false );
		saveMgr.startSystemSave();	// セーブ
	}


	/// <summary>
	///　勝利時の各種ボーナスを取得
	/// </summary>
	void getVictoryBonus
		( uint currentGpLeagueScore, uint winningStreakCount
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus leagueScoreBonus
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty leagueScorePenarty
		, out MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus )
	{
		// `out` results start empty, so every early return yields no bonus.
		leagueScoreBonus = MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
		leagueScorePenarty = MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty.create();
		gemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		GPLeagueDataTable.GPLeagueData	gpLeagueData = leagueMgr.findGpLeagueByScore( currentGpLeagueScore );
		// With no league for the score, or no score-table row for the team averages, the win gives
		// no score and no gems.
		if( gpLeagueData == null ){ return; }

		GPLeagueScoreDataTable.GPLeagueScoreData gpLeagueScoreData = findGpLeagueScore();
		if( gpLeagueScoreData == null ){ return; }

		// リーグスコア
		leagueScoreBonus.victoryBonus = gpLeagueScoreData.victoryScoreBonus;
		// 宝石数
		gemsBonus.victoryBonus = gpLeagueData.victoryGemsBonus;

		GPLeagueDefData gpLeagueDef = leagueMgr.gpLeagueDef;
		// The streak bonus applies once the incremented streak reaches the league definition's
		// minimum. For example, with a minimum of 3, the third win in a row qualifies.
		if( winningStreakCount >= gpLeagueDef.leagueWinningStreakCountMin )
		{
			leagueScoreBonus.winningStreakBonus = gpLeagueDef.leagueWinningStreakScoreBonus;
			gemsBonus.winningStreakBonus = gpLeagueDef.leagueWinningStreakGemsBonus;
		}
	}


	/// <summary>
	///　敗北時の各種ボーナスを取得
	/// </summary>
	void getDefeatPenarty
		( bool isDisconnectPenarty, uint currentGpLeagueScore
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus leagueScoreBonus
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty leagueScorePenarty
		, out MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus )
	{
		// All three results start empty, so an unknown league yields no penalty at all.
		leagueScoreBonus = MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
		leagueScorePenarty = MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty.create();
		gemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		GPLeagueDataTable.GPLeagueData	gpLeagueData = leagueMgr.findGpLeagueByScore( currentGpLeagueScore );
		if( gpLeagueData == null ){ return; }

		// An ordinary loss sets the league's gem adjustment and stops if the league disables score
		// penalties. A disconnect loss skips both, so it always reaches the score penalty below.
		if( !isDisconnectPenarty )
		{
			// 途中離脱による敗北時は宝石減少を受けずにリーグスコアをさげる
			gemsBonus.defeatBonus = gpLeagueData.defeatGemsPenarty;

			// マスターリーグ時には降格しない
			if( !gpLeagueData.enableDefeatPenarty ){ return; }
		}

		// Without a score-table row the gem adjustment set above is kept, but no score penalty is
		// applied.
		GPLeagueScoreDataTable.GPLeagueScoreData gpLeagueScoreData = findGpLeagueScore();
		if( gpLeagueScoreData == null ){ return; }

		// リーグスコア
		leagueScorePenarty.defeatPenarty = gpLeagueScoreData.defeatScorePenarty;
		// A disconnect adds the league definition's fixed disconnect penalty on top of the normal
		// defeat penalty.
		if( isDisconnectPenarty )
		{
			GPLeagueDefData gpLeagueDef = leagueMgr.gpLeagueDef;
			leagueScorePenarty.disconnectPenarty = gpLeagueDef.leagueDisconnectScorePenarty;
		}
	}

	///<summary>
	/// GPリーグスコアを上げた際のボーナス算出
	///</summary>
	void getGpLeagueScoreUpBonus
		( uint beforeGpLeagueScore, uint afterGpLeagueScore
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus leagueScoreBonus
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty leagueScorePenarty
		, out MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus )
	{
		// Only a rise to a higher league type gives the new league's `rankUpBonusScore`. Score
		// gains inside one league give nothing extra.
		leagueScoreBonus = MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
		leagueScorePenarty = MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty.create();
		gemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		GPLeagueDataTable.GPLeagueData beforeLeagueData = leagueMgr.findGpLeagueByScore( beforeGpLeagueScore );
		if( beforeLeagueData == null ){ return; }
		GPLeagueDataTable.GPLeagueData afterLeagueData = leagueMgr.findGpLeagueByScore( afterGpLeagueScore );
		if( afterLeagueData == null ){ return; }

		if( beforeLeagueData.type < afterLeagueData.type )
		{
			leagueScoreBonus.rankUpBonus = afterLeagueData.rankUpBonusScore;
		}
	}

	///<summary>
	///GPリーグスコアを下げた際のペナルティ算出
	///</summary>
	void getGpLeagueScoreDownPenarty
		( uint beforeGpLeagueScore, uint afterGpLeagueScore
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus leagueScoreBonus
		, out MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty leagueScorePenarty
		, out MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus )
	{
		leagueScoreBonus = MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
		leagueScorePenarty = MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty.create();
		gemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		GPLeagueDataTable.GPLeagueData beforeLeagueData = leagueMgr.findGpLeagueByScore( beforeGpLeagueScore );
		if( beforeLeagueData == null ){ return; }
		GPLeagueDataTable.GPLeagueData afterLeagueData = leagueMgr.findGpLeagueByScore( afterGpLeagueScore );
		if( afterLeagueData == null ){ return; }

		// Only a drop to a lower league type applies the new league's `rankDownScorePenarty`.
		if( beforeLeagueData.type > afterLeagueData.type )
		{
			leagueScorePenarty.rankDownPenarty = afterLeagueData.rankDownScorePenarty;
		}
	}

	/// <summary>
	/// GPリーグスコアボーナス/ペナルティテーブル取得
	/// </summary>
	GPLeagueScoreDataTable.GPLeagueScoreData findGpLeagueScore()
	{
		// Picks the score-table row from how strong this player's team is compared with the
		// others. It returns null when the player index, the team index or the row is unavailable.
		if( _myPlayerIndex == -1 ){ return null; }

		// 自分のチームのリーグポイント平均
		MoveSceneParam.GPTeamParam.TEAM_TYPE teamType = battleInfoAdapter.getTeamTypeByPlayerIndex( _myPlayerIndex );
		int teamIdMine = (int)teamType;
		if( !_teamInfos.isValidIndex( teamIdMine ) ){ return null; }
		
		// For example, members with 20 and 40 points give an average of 30. A team with no counted
		// members averages 0, the fallback passed to `safeDivide`.
		int leaguePointAverageMine = _teamInfos[ teamIdMine ].calcLeaguePointAverage();

		// 自分のチーム以外の平均の合算リーグポイント平均
		int leaguePointAverageOther = 0;
		for( int i = 0 ; i < _teamInfos.Length ; i++ )
		{
			if( i == teamIdMine ){ continue; }
			leaguePointAverageOther += _teamInfos[i].calcLeaguePointAverage();
		}
		
		// This is this team's average minus the sum of the other teams' averages. With two teams
		// averaging 30 and 25, the difference is 5.
		int leaguePointAverageDiff = leaguePointAverageMine - leaguePointAverageOther;

		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		return leagueMgr.findGpLeagueScoreByPointAverageDiff( leaguePointAverageDiff );
	}

	
	// ================================================================ //
	// NetworkProcess
	// ================================================================ //
	class NetworkProcess : AbstractGPNetBattleScene.AbstractNetworkProcess
	{
		public NetworkProcess( GPInetLeagueMultiBattleScene scene,
			AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation )
		: base( new NetworkProcessBattle( scene, ui, playerCntInStation ), new NetworkProcessResult( scene, ui ) )
		{
		}

		// ---------------------------------------------------------------- //
		// NetworkProcessBattle
		// ---------------------------------------------------------------- //

		class NetworkProcessBattle : AbstractGPNetBattleScene.AbstractNetworkProcess.AbstractNetworkProcessBattle
		{
			/// <summary>
			/// Seconds allowed for the start-up sync; half the free-battle limit.
			/// </summary>
			const float					WAIT_SYNC_TIME_LIMIT		= 10.0f;
			float						_tmpTimer					= 0;	// 一時的に使用するタイマー（状態ごとの用途）
			GPInetLeagueMultiBattleScene _inetLeagueBattleScene		= null;

			public NetworkProcessBattle(
				GPInetLeagueMultiBattleScene scene, AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation
			)
			: base( scene, ui, playerCntInStation )
			{
				_inetLeagueBattleScene = scene;
			}

			//=========================================================
			// 状態ごとの処理
			//=========================================================

			///<summary>
			// 同期開始時の状態に入る（エントリー）
			///</summary>
			protected override void entryStartSyncInternal()
			{
				// The timer is re-armed on entry to the sync-start state and decremented by frame
				// time in `execStartSyncInternal`. `checkErrorToTopWhileWaitSync` reports a
				// timeout once it drops below zero.
				_tmpTimer = WAIT_SYNC_TIME_LIMIT;
			}

			///<summary>
			// 同期開始時の状態中に実行する
			///</summary>
			protected override void execStartSyncInternal()
			{
				_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			}

			///<summary>
			//同期開始時にトップへエラー発生時の実行処理
			///</summary>
			protected override void onErrorToTopWhenStartSync()
			{
				// 1回戦目の同期開始時なら中断時の減少をクリアする
				if( _inetLeagueBattleScene != null && _inetLeagueBattleScene.rule != null && _inetLeagueBattleScene.rule.currentSetCount <= 1 )
				{
					// The pre-applied loss is undone only while the set count is at most 1, so a
					// sync failure later in the match keeps it.
					_inetLeagueBattleScene.revertDefeatPenartySetAtMatchStart();
				}
			}
			
			///<summary>
			//通信参加者が自分一人になった
			///</summary>
			protected override void onLastPlayer()
			{
				if( _inetLeagueBattleScene != null )
				{
					// With no one else left, the match cannot be decided, so the pre-applied loss
					// is undone.
					_inetLeagueBattleScene.revertDefeatPenartySetAtMatchStart();
				}
			}
			
			///<summary>
			//対戦相手が離脱した
			///</summary>
			protected override void onOpponentHasGoneAway()
			{
				if( _inetLeagueBattleScene != null )
				{
					// An opponent leaving undoes the pre-applied loss in the same way.
					_inetLeagueBattleScene.revertDefeatPenartySetAtMatchStart();
				}
			}


			//=========================================================
			// 状態遷移チェック
			//=========================================================

			///<summary>
			//ネットワークエラーにより、トップ状態へ移行できるかチェックするための共通処理をします
			///</summary>
			protected override bool checkErrorToTop()
			{
				// Errors are ignored while in the lone-player state, so that state is kept.
				if( isState( STATE.LAST_PLAYER ) ){ return false; }

				NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				return networkMgr.isError;
			}

			///<summary>
			//ネットワークエラーにより、ルーム待機状態へ移行できるかチェックする共通処理をします
			///</summary>
			protected override bool checkErrorToRoom()
			{
				if( isState( STATE.LAST_PLAYER ) ){ return false; }

				NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// This asks for a return to the room only when sync is needed and the network
				// manager is out of sync.
				return needSync && !networkMgr.isSync;
			}
			
			///<summary>
			//エラー処理中、正常時の処理をします
			///</summary>
			protected override void onUpdateHandlingErrorNone()
			{
				NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// With at most one station, the state becomes lone player. Otherwise, the first
				// team found with no participating members switches the state to opponent-gone.
				if( networkMgr.getStationCount() <= 1 ){
					setState( STATE.LAST_PLAYER );
				}else if( _inetLeagueBattleScene != null ){
					// ゲーム参加中のプレイヤーが全員いなくなったら対戦相手がいなくなった判定
					foreach( int teamId in BattleDef.GP_TEAMS ){
						int memberCount = _inetLeagueBattleScene.getParticipatingGameTeamMemberCount( (MoveSceneParam.GPTeamParam.TEAM_TYPE)teamId );
						if( memberCount > 0 ){ continue; }
						setState( STATE.OPPONENT_HAS_GONE_AWAY );
						break;
					}
				}
			}
			
			///<summary>
			//同期開始状態中、トップへ抜けるチェックをします
			///</summary>
			protected override bool checkErrorToTopWhileWaitSync()
			{
				// This becomes true only after `entryStartSyncInternal` armed the timer and frame
				// time has run it below zero.
				return _tmpTimer < 0.0f;
			}
			
		}


		// ---------------------------------------------------------------- //
		// NetworkProcessResult
		// ---------------------------------------------------------------- //

		class NetworkProcessResult : AbstractGPNetBattleScene.AbstractNetworkProcess.AbstractNetworkProcessResult
		{
			public NetworkProcessResult(
				AbstractGPNetBattleScene scene, AbstractGPNetworkMultiBattleUIBase ui 
			)
			: base( scene, ui )
			{
			}

		}

	}

	/// <summary>
	/// A per-team running count and point sum, from which `findGpLeagueScore` takes averages. As a
	/// struct it is copied on assignment, while array elements are changed in place.
	/// </summary>
	struct TeamLeagueInfo
	{
		public int memberCount;
		public int totalLeaguePoint;

		public static TeamLeagueInfo create()
		{
			TeamLeagueInfo instance = new TeamLeagueInfo();
			instance.reset();
			return instance;
		}

		public void reset()
		{
			memberCount = 0;
			totalLeaguePoint = 0;
		}

		public void addMemberPoint( int leaguePoint )
		{
			memberCount++;
			totalLeaguePoint += leaguePoint;
		}

		public int calcLeaguePointAverage()
		{
			return MathUtility.safeDivide( totalLeaguePoint, memberCount, 0 );
		}
	}
}
