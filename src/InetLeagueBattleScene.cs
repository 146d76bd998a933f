/*
 * Runs an online league battle on top of the shared network battle flow, and settles the local
 * player's league score, gems and win streak in save data. When the UI comes in, it records the
 * pre-battle score, gems and streak, marks a league battle as in progress, and applies the booby
 * settlement in advance. onStartResult replaces that settlement with a victory, booby or neither
 * outcome once the match is decided. If the opponent leaves, the scene waits for saving to finish,
 * restores the recorded values while the battle is still marked in progress, disconnects and shows
 * a dialog. A timer limits how long sync may wait.
 */
using UnityEngine;
using System;
using System.Linq;

public class InetLeagueBattleScene : AbstractNetBattleScene
, FireController.IExplosionListner
{
    /// <summary>
    /// Seconds the sync phase may take. entrySyncStart loads this value into _tmpTimer,
    /// execSyncStart counts it down, and checkErrorToTopWhileWaitSync reports an error once the
    /// timer drops below zero.
    /// </summary>
    private const float WAIT_SYNC_TIME_LIMIT = 10.0f;     //<! シンク待ち制限時間

    public InetLeagueBattleScene()
    {
    }

    #region FireController.IExplosionListner
    /// <summary>
    /// 爆発検知
    /// </summary>
    /// <param name="center"></param>
    /// <param name="explosionResults"></param>
    /// <param name="invoker"></param>
    public void onExplosion(IntVector3 center, FireController.ExplosionResult[][] explosionResults, Fire.IInvoker invoker)
    {
    }
    #endregion // FireController.IExplosionListner

    public override void onHitFire(int playerIndex, int fireInvokerIndex)
    {
    }

    // 自分のインデックスを取得
    private int _myIndex = -1;

    protected override void Awake()
    {
        base.Awake();

        // The local player's index from the network manager. It is used to skip oneself among
        // opponents and to look up one's own win count.
        _myIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getMyIndex();
    }

    /// <summary>
    /// メインスタート
    /// </summary>
    protected override void mainStart()
    {
        base.mainStart();

        // OSフック時の処理を設定
        var network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        network.setOSHookInfo(new NetworkManager.OSHookInfo()
        {
            timing = NetworkManager.OSHookInfo.TIMING.ROOM,
            process = NetworkManager.OSHookInfo.PROCESS.END_ALONE
        });
    }

    protected override void initFsm(FsmSystem fsm)
    {
        // PRE_LAST_PLAYER_DISCONNECT must stay directly before LAST_PLAYER_DISCONNECT, because
        // execPreLastPlayerDisconnect reaches it with next(). Those two states use STATE constants
        // so setState and isState can name them.
        fsm.init(new IFsmState[]{
                new FsmState("load", entryLoad, execLoad, null),
                new FsmState("init", entryInit, null, null),
                new FsmState("preCreate", null, execPreCreate, null),
                createBlockTableState,
                createStageState,
                createUnitState,
                new FsmState("postCreate", null, execPostCreate, null),
                new FsmState("uiIn", entryUiIn, execUiIn, null),
                new FsmState("preStartReBattle", entryPreStartReBattle, execPreStartReBattle, null),
                new FsmState("waitReady", null, execWaitReady, null),
                new FsmState("syncStart", entrySyncStart, execSyncStart, null),
                new FsmState("reSync", null, execReSync, null),
                new FsmState("start", entryStart, execStart, null),
                new FsmState("battle", entryBattle, execBattle, null),
                new FsmState("hurry", entryHurry, execHurry, exitHurry),
                new FsmState("sudden", entrySudden, execSudden, exitSudden),
                resultState,
                new FsmState("postResult", null, execPostResult, null),
                new FsmState("preReset", entryPreReset, execPreReset, null),
                new FsmState("postReset", entryPostReset, execPostReset, null),
                new FsmState(STATE.PRE_LAST_PLAYER_DISCONNECT, null, execPreLastPlayerDisconnect, null),
                new FsmState(STATE.LAST_PLAYER_DISCONNECT, entryLastPlayerDisconnect, null, null),
                new FsmState("errorToRoom", entryErrorToRoom, null, null),
                new FsmState("errorToTop", entryErrorToTop, execErrorToTop, null),
                new FsmState("errorToTopWhileWaitSync", null, execErrorToTopWhileWaitSync, null),
                new FsmState("reError", null, null, null),
                new FsmState("end", null, null, null)});
    }

    protected override void entryInit(FsmSystem fsm)
    {
        base.entryInit(fsm);

        // Subscribes this scene to explosions after the base initialisation has run.
        fire.registerExplosionListner(this);
    }

    protected override void entryUiIn(FsmSystem fsm)
    {
        base.entryUiIn(fsm);

        // セーブデータを取得
        SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        SaveDataManager.SystemData systemData = saveDataManager.systemData;
        // Without save data, nothing is recorded and no advance settlement is made.
        if (systemData != null)
        {
            // 戦闘シーン移動パラメータから変更前のデータを取得
            GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
            // Every later settlement starts from these recorded values and adds only the
            // difference from the current gems, so settling again replaces the earlier result
            // instead of stacking on it. For example, with 100 recorded gems, a booby settlement
            // of +30 brings the current count to 130; a later victory worth +50 computes 150 and
            // adds 150 - 130 = 20.
            gameSceneManager.param.multiBattleScoreParam.beforeGems = systemData.getGems();
            gameSceneManager.param.multiBattleScoreParam.beforeLeagueScore = systemData.leagueScore;

            // リーグ勝ち抜き時の連勝数を保存しておく
            _leagueWinningStreakCount = systemData.leagueWinningStreakCount;

            // レーティングバトル中フラグを立てる
            systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.DURING_LEAGUE_BATTLE, true);

            // 事前に相手切断時のボーナス・ペナルティを設定しておく
            updateBoobyBonusAndPenarty();
        }
    }

    /// <summary>
    /// シンク開始エントリ
    /// </summary>
    protected override void entrySyncStart(FsmSystem fsm)
    {
        // シンク待ちのタイマー
        _tmpTimer = WAIT_SYNC_TIME_LIMIT;

        base.entrySyncStart(fsm);
    }

    /// <summary>
    /// シンク開始実行
    /// </summary>
    protected override FsmSystem.ACTION execSyncStart(FsmSystem fsm)
    {
        // The countdown uses TimeAdapter's deltaTime before the base sync step runs; once more
        // than ten seconds have passed, checkErrorToTopWhileWaitSync turns true.
        _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

        return base.execSyncStart(fsm);
    }

    protected override void entryBattle(FsmSystem fsm)
    {
        base.entryBattle(fsm);
    }

    #region Fsm Action
    // 相手切断・最終防衛ライン
    private FsmSystem.ACTION execPreLastPlayerDisconnect(FsmSystem fsm)
    {
        // 通信中の場合は待機
        if (SingletonBaseWithGameObject<SaveDataManager>.getInstance().isWorking)
        {
            // The scene stays in this state while the save manager is busy, so the rollback in the
            // next state does not start during a save in progress.
            return FsmSystem.ACTION.END;
        }

        fsm.next();
        return FsmSystem.ACTION.CONTINUE;
    }
    // 相手切断・最終防衛ライン
    private void entryLastPlayerDisconnect(FsmSystem fsm)
    {
        // セーブデータの取得
        SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        SaveDataManager.SystemData systemData = saveDataManager.systemData;
        if (systemData != null)
        {
            // The rollback runs only while the in-battle flag is set. onStartResult clears that
            // flag once a match is decided, so a finished match keeps its settlement.
            bool during = systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.DURING_LEAGUE_BATTLE);
            if (during)
            {
                // 途中で計算したボーナス・ペナルティを戻す
                GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
                // Gems are brought back to the recorded pre-battle amount by adding the difference
                // between the recorded and current counts.
                uint diffGems = gameSceneManager.param.multiBattleScoreParam.beforeGems - systemData.getGems();
                systemData.addGems(diffGems);

                systemData.leagueWinningStreakCount = _leagueWinningStreakCount;
                systemData.leagueScore = gameSceneManager.param.multiBattleScoreParam.beforeLeagueScore;
                // The ranking upload flag is cleared because the score is back at its pre-battle
                // value.
                systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.SEND_LEAGUE_SCORE_TO_RANKING_SERVER, false);

                systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.DURING_LEAGUE_BATTLE, false);

                // セーブ
                saveDataManager.startSystemSave();
            }
        }

        // 切断する
        var network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // The disconnect and the dialog happen whether or not a rollback took place, and closing
        // the dialog leads to backToTop.
        network.disconnect(false);

        // UIに対戦相手がいない旨のモーダルを表示
        if (ui != null)
        {
            ui.showNoOppositionDialog(backToTop);
        }
    }
    #endregion // Fsm Action
    private FsmSystem.ACTION execErrorToTopWhileWaitSync(FsmSystem fsm)
    {
        // A sync timeout goes into the opponent-disconnect path instead of the usual error state,
        // so it also gets the save rollback and the dialog.
        fsm.setState(STATE.PRE_LAST_PLAYER_DISCONNECT);
        return FsmSystem.ACTION.END;
    }

    #region Event
    // 勝ち
    private void onVictory()
    {
        // 勝ち抜き時のボーナスを設定する
        updateVictoryBonus();
    }
    // 引き分け
    private void onBooby()
    {
        // ボービー時のボーナス・ペナルティを設定する
        updateBoobyBonusAndPenarty();
    }
    // 勝ちでもなく引き分けでもない
    private void onNotVictoryNorBooby()
    {
        // Settles a decided match that was neither won nor finished at the lowest win count. The
        // score keeps its recorded value, and only gem bonuses are added.
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        // 補正があるルールの場合はボーナス・ペナルティを適用しない
        if (gameSceneManager.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE))
        {
            // Team battles skip this settlement entirely and leave the save data as it was.
            return;
        }

        SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        SaveDataManager.SystemData systemData = saveDataManager.systemData;
        if (systemData == null)
        {
            return;
        }

        uint newLeagueScore = gameSceneManager.param.multiBattleScoreParam.beforeLeagueScore;

        uint newGems = gameSceneManager.param.multiBattleScoreParam.beforeGems;

        // The league found from the recorded score decides the gem bonus for this result. If no
        // league matches, that bonus stays at its created value.
        LeagueDataTable.LeagueData leagueData = SingletonBase<LeagueManager>.getInstance().findStdLeagueByScore(newLeagueScore);
        MultiBattleDefData multiBattleDef = SingletonBase<DefineManager>.getInstance().multiBattleDef;

        // ジェムの取得ボーナスを格納
        MoveSceneParam.MultiBattleScoreParam.GemsBonus newGemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

        // やられてもなくやりもしないでもないボーナスを追加する
        if (leagueData != null)
        {
            newGemsBonus.notVictoryNorBoobyBonus = leagueData.notVictoryNorBoobyGemsBonus;
        }

        // マルチバトルに参加したボーナスを追加する
        if (isMeetGemsAcquisition())
        {
            newGemsBonus.participateInMultiBattleBonus += multiBattleDef.battleParticipationGemsBonus;
        }

        // ジェムをボーナスの合計分加算する
        newGems += newGemsBonus.getSum();

        // セーブデータに書き込む
        uint diffGems = newGems - systemData.getGems();
        systemData.addGems(diffGems);
        systemData.leagueScore = newLeagueScore;
        // The score did not change, so nothing is flagged for the ranking server.
        systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.SEND_LEAGUE_SCORE_TO_RANKING_SERVER, false);
        saveDataManager.startSystemSave();

        // Both resets come before the assignment, so the result screen sees only this outcome's
        // gem bonus and no score bonus or penalty from the advance settlement.
        gameSceneManager.param.multiBattleScoreParam.resetScoreBonusAndPenarty();
        gameSceneManager.param.multiBattleScoreParam.resetGemsBonus();
        gameSceneManager.param.multiBattleScoreParam.gemsBonus = newGemsBonus;
    }
    #endregion // Event

    // 勝ち抜き時のボーナス・ペナルティを更新する
    private void updateVictoryBonus()
    {
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        // 補正があるルールの場合はボーナスを加算しない
        if (gameSceneManager.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE))
        {
            return;
        }

        SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        SaveDataManager.SystemData systemData = saveDataManager.systemData;
        if (systemData == null)
        {
            return;
        }

        DefineManager defMgr = SingletonBase<DefineManager>.getInstance();
        InetBattleDefData inetBattleDef = defMgr.inetBattleDef;
        if (inetBattleDef == null)
        {
            return;
        }
        MultiBattleDefData multiBattleDef = defMgr.multiBattleDef;
        if (multiBattleDef == null)
        {
            return;
        }

        LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
        uint newLeagueScore = gameSceneManager.param.multiBattleScoreParam.beforeLeagueScore; // ModuleExitBattleScoreUpdate.exitSystemにて増減した現在値に加算するため、代入前の値から取得を行う
        uint newGems = gameSceneManager.param.multiBattleScoreParam.beforeGems; // ModuleExitBattleScoreUpdate.exitSystemにて増減した現在値に加算するため、代入前の値から取得を行う
        LeagueDataTable.LeagueData currentLeagueData = leagueManager.findStdLeagueByScore(newLeagueScore);

        // INVALID is kept when no league matches the recorded score, and the later opponent and
        // promotion comparisons use it as it is.
        LeagueTypedef.TYPE currentLeagueType = LeagueTypedef.TYPE.INVALID;
        if (currentLeagueData != null)
        {
            currentLeagueType = currentLeagueData.leagueType;
        }

        // リーグスコア加算量を格納するための器
        MoveSceneParam.MultiBattleScoreParam.LeagueScoreBonus newLeagueScoreBonus = MoveSceneParam.MultiBattleScoreParam.LeagueScoreBonus.create();
        // ジェムの取得ボーナスを格納
        MoveSceneParam.MultiBattleScoreParam.GemsBonus newGemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

        // 基本勝利ボーナスを補正してセット
        newLeagueScoreBonus.victoryBonus = inetBattleDef.leagueVictoryScoreBonus;
        // currentLeagueData is null-checked here, like the guarded lookups
        // above.
        if (currentLeagueData != null)
        {
            newGemsBonus.victoryBonus = currentLeagueData.victoryGemsBonus;
        }

        // 連勝カウントを1増やし、連勝数が一定回数にこえているか検証する
        systemData.leagueWinningStreakCount = (_leagueWinningStreakCount + 1);
        // The streak is counted from the value recorded at UI entry, not from save data, because
        // the advance booby settlement already set the save data to zero. With a recorded 2 and a
        // border of 3, this win makes 3 and earns both streak bonuses.
        if (systemData.leagueWinningStreakCount >= inetBattleDef.leagueWinningStreakCountBorder)
        {
            // 連勝数が一定以上ならスコアを加算
            newLeagueScoreBonus.winningStreakBonus = inetBattleDef.leagueWinningStreakScoreBonus;

            // 連勝数が一定以上なら追加報酬
            newGemsBonus.winningStreakBonus = inetBattleDef.leagueWinningStreakGemsBonus;
        }

        // 相手が上のリーグにいるならジャイキリボーナスを追加する
        uint[] playerLeagueScores = gameSceneManager.param.multiBattleScoreParam.playerLeagueScores;
        // The giant-killing bonus is added once for each opponent whose score maps to a greater
        // league type than the local player's. Two such opponents add it twice.
        for (int i = 0; i < playerIndices.Length; ++i)
        {
            int playerIndex = playerIndices[i];

            // 自分の場合は無視
            if (_myIndex == playerIndex)
            {
                continue;
            }

            // 添字が範囲外の場合は無視
            if (!playerLeagueScores.isValidIndex(playerIndex))
            {
                continue;
            }

            // 相手のスコアの配列から取得する
            uint opponentScore = playerLeagueScores[playerIndex];
            LeagueDataTable.LeagueData opponentLeagueData = leagueManager.findStdLeagueByScore(opponentScore);
            if (opponentLeagueData == null)
            {
                continue;
            }

            // An opponent in an equal or lower league type adds nothing, and so does one whose
            // score matches no league.
            if (currentLeagueType >= opponentLeagueData.leagueType)
            {
                continue;
            }

            // ジャイキリボーナス追加
            newLeagueScoreBonus.giantKillingBonus += inetBattleDef.leagueGiantKillingScoreBonus;
        }

        // マルチバトルに参加したボーナスを追加する
        if (isMeetGemsAcquisition())
        {
            newGemsBonus.participateInMultiBattleBonus += multiBattleDef.battleParticipationGemsBonus;
        }

        // 所持ジェム 処理
        // ジェムをボーナスの合計分加算する
        uint sumGems = newGemsBonus.getSum();
        newGems += sumGems;
        // Gems are capped at 9999999 after all bonuses are added.
        newGems = System.Math.Min(newGems, 9999999u);

        // リーグスコア 処理
        // スコアボーナスの合計値を加算する
        uint sumScore = newLeagueScoreBonus.getSum();
        newLeagueScore += sumScore;

        // The score is capped at leagueScoreMax before the promotion check, and again after the
        // rank-up bonus is added.
        newLeagueScore = System.Math.Min(newLeagueScore, inetBattleDef.leagueScoreMax);

        // リーグランキング昇格チェック
        LeagueDataTable.LeagueData updatedLeagueData = leagueManager.findStdLeagueByScore(newLeagueScore);
        if (updatedLeagueData != null)
        {
            LeagueTypedef.TYPE updatedLeagueType = updatedLeagueData.leagueType;
            // Promotion is judged on the score before the rank-up bonus. For example, with a
            // boundary at 1000, a recorded 980 plus 30 gives 1010 in a higher league type, so that
            // league's rankUpScoreBonus is added on top.
            if (currentLeagueType < updatedLeagueType)
            {
                newLeagueScoreBonus.rankUpBonus = updatedLeagueData.rankUpScoreBonus;
            }
        }
        // なければエンプティなので0が入っているので問題ない
        newLeagueScore += newLeagueScoreBonus.rankUpBonus;

        newLeagueScore = System.Math.Min(newLeagueScore, inetBattleDef.leagueScoreMax);

        // セーブ処理
        systemData.leagueScore = newLeagueScore;
        // Only the difference from the current gem count is added, so gems granted by the advance
        // booby settlement are replaced rather than counted twice.
        uint diffGems = newGems - systemData.getGems();
        systemData.addGems(diffGems);

        // A won match flags the new score for the ranking server.
        systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.SEND_LEAGUE_SCORE_TO_RANKING_SERVER, true);
        saveDataManager.startSystemSave();

        // The reset comes before the assignment, so only this victory's score bonus remains and
        // any penalty from the advance settlement is dropped.
        gameSceneManager.param.multiBattleScoreParam.resetScoreBonusAndPenarty();
        gameSceneManager.param.multiBattleScoreParam.leagueScoreBonus = newLeagueScoreBonus;

        gameSceneManager.param.multiBattleScoreParam.resetGemsBonus();
        gameSceneManager.param.multiBattleScoreParam.gemsBonus = newGemsBonus;
    }

    // ボービー時のボーナス・ペナルティを更新する
    private void updateBoobyBonusAndPenarty()
    {
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        // 補正があるルールの場合はボーナス・ペナルティを適用しない
        if (gameSceneManager.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE))
        {
            return;
        }

        SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        SaveDataManager.SystemData systemData = saveDataManager.systemData;
        if (systemData == null)
        {
            return;
        }

        DefineManager defMgr = SingletonBase<DefineManager>.getInstance();
        InetBattleDefData inetBattleDef = defMgr.inetBattleDef;
        if (inetBattleDef == null)
        {
            return;
        }
        MultiBattleDefData multiBattleDef = defMgr.multiBattleDef;
        if (multiBattleDef == null)
        {
            return;
        }

        LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
        uint newLeagueScore = gameSceneManager.param.multiBattleScoreParam.beforeLeagueScore; // ModuleExitBattleScoreUpdate.exitSystemにて増減した現在値に加算するため、代入前の値から取得を行う
        uint newGems = gameSceneManager.param.multiBattleScoreParam.beforeGems; // ModuleExitBattleScoreUpdate.exitSystemにて増減した現在値に加算するため、代入前の値から取得を行う
        LeagueDataTable.LeagueData currentLeagueData = leagueManager.findStdLeagueByScore(newLeagueScore);

        LeagueTypedef.TYPE currentLeagueType = LeagueTypedef.TYPE.INVALID;
        MoveSceneParam.MultiBattleScoreParam.LeagueScorePenarty newLeagueScorePenarty = MoveSceneParam.MultiBattleScoreParam.LeagueScorePenarty.create();
        MoveSceneParam.MultiBattleScoreParam.GemsBonus newGemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();

        if (currentLeagueData != null)
        {
            // The current league also sets the booby gem bonus. The win streak is reset to zero
            // whichever outcome follows.
            currentLeagueType = currentLeagueData.leagueType;

            // ボービーならボーナス
            newGemsBonus.boobyBonus = currentLeagueData.boobyGemsBonus;
        }

        // 連勝カウントを0に設定
        systemData.leagueWinningStreakCount = 0;

        // ジャイキリされたらスコアを減らす
        if (winner == null)
        {
            // With no winner, the giant-killing penalty applies without any league comparison.
            newLeagueScorePenarty.giantKillingPenarty = inetBattleDef.leagueGiantKillingScorePenarty;
        }
        else
        {
            uint[] playerLeagueScores = gameSceneManager.param.multiBattleScoreParam.playerLeagueScores;
            int winnerIndex = winner.unitIndex;
            // If the winner's index is out of range or its score matches no league, no
            // giant-killing penalty is set.
            if (playerLeagueScores.isValidIndex(winnerIndex))
            {
                // 相手のリーグスコアの配列から取得する
                uint opponentScore = playerLeagueScores[winnerIndex];
                LeagueDataTable.LeagueData opponentLeagueData = leagueManager.findStdLeagueByScore(opponentScore);
                if (opponentLeagueData != null)
                {
                    // The penalty applies only when the local league type is strictly greater than
                    // the winner's, meaning the player lost to a lower league.
                    if (currentLeagueType > opponentLeagueData.leagueType)
                    {
                        newLeagueScorePenarty.giantKillingPenarty = inetBattleDef.leagueGiantKillingScorePenarty;
                    }
                }
            }
        }

        // 1セットも取れなかったらスコアを減らす
        int playerWinCount = getPlayerWinCount(battleUnits, _myIndex);
        // A player with no set wins also takes the all-round defeat penalty, and both penalties
        // are summed by getSum.
        if (playerWinCount <= 0)
        {
            newLeagueScorePenarty.defeatPenartyOfAllRound = inetBattleDef.leagueDefeatScorePenartyOfAllRound;
        }

        // マルチバトルに参加したボーナスを追加する
        if (isMeetGemsAcquisition())
        {
            newGemsBonus.participateInMultiBattleBonus = multiBattleDef.battleParticipationGemsBonus;
        }

        // 所持ジェム 処理
        // ジェムをボーナスの合計分加算する
        uint sumGems = newGemsBonus.getSum();
        newGems += sumGems;
        newGems = System.Math.Min(newGems, 9999999u);

        // リーグスコア 処理
        // スコアペナルティの合計値を減算する(0未満にならないように制限する)
        uint sumScore = newLeagueScorePenarty.getSum();
        // The subtraction is clamped so the unsigned score stops at zero: a score of 20 with
        // penalties of 50 gives 0.
        newLeagueScore -= System.Math.Min(sumScore, newLeagueScore);

        // リーグランキング降格チェック
        LeagueDataTable.LeagueData updatedLeagueData = leagueManager.findStdLeagueByScore(newLeagueScore);
        if (updatedLeagueData != null)
        {
            LeagueTypedef.TYPE updatedLeagueType = updatedLeagueData.leagueType;
            // Demotion is judged on the score after penalties. If the league type dropped, that
            // lower league's rankDownScorePenarty is also subtracted, clamped at zero in the same
            // way.
            if (currentLeagueType > updatedLeagueType)
            {
                newLeagueScorePenarty.rankDownPenarty = updatedLeagueData.rankDownScorePenarty;
            }
        }
        // なければエンプティなので0が入っているので問題ない
        newLeagueScore -= System.Math.Min(newLeagueScorePenarty.rankDownPenarty, newLeagueScore);

        // セーブ処理
        systemData.leagueScore = newLeagueScore;
        uint diffGems = newGems - systemData.getGems();
        systemData.addGems(diffGems);

        // A loss also flags the lowered score for the ranking server.
        systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.SEND_LEAGUE_SCORE_TO_RANKING_SERVER, true);
        saveDataManager.startSystemSave();

        gameSceneManager.param.multiBattleScoreParam.resetScoreBonusAndPenarty();
        gameSceneManager.param.multiBattleScoreParam.leagueScorePenarty = newLeagueScorePenarty;

        gameSceneManager.param.multiBattleScoreParam.resetGemsBonus();
        gameSceneManager.param.multiBattleScoreParam.gemsBonus = newGemsBonus;
    }

    protected override void onStartResult(ResultState.ResultParam resultParam)
    {
        base.onStartResult(resultParam);

        // Only a decided match is settled here. With no winner, or a winner short of setCount
        // wins, the advance booby settlement made at UI entry stays in place.
        if ((null == winner) || (winner.winCount < setCount))
        {
            return;
        }

        // 決着がついたので、対戦中フラグを折る
        SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        SaveDataManager.SystemData systemData = saveDataManager.systemData;
        if (systemData != null)
        {
            // Clearing the in-battle flag here stops entryLastPlayerDisconnect from rolling back
            // the settlement that follows.
            systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.DURING_LEAGUE_BATTLE, false);
        }

        // 自分のプレイヤー状態から判定
        if (winner.isExistPlayer(_myIndex))
        {
            onVictory();
        }
        else
        {
            // リザルト前に指定のセット数に達している場合のみ以下処理が通る

            int minWin = int.MaxValue;
            // Finds the lowest win count among all players. For example, wins of 3, 1 and 1 give
            // 1, so both players with one win settle as booby, and a player between the winner and
            // the lowest would settle as neither.
            for (int i = 0; i < playerIndices.Length; ++i)
            {
                int playerIndex = playerIndices[i];

                int win = getPlayerWinCount(battleUnits, playerIndex);
                minWin = System.Math.Min(win, minWin);
            }

            int playerWinCount = getPlayerWinCount(battleUnits, _myIndex);
            if (playerWinCount == minWin)
            {
                onBooby();
            }
            else
            {
                onNotVictoryNorBooby();
            }
        }
    }

    /// <summary>
    /// リザルトシーンへ移動する
    /// </summary>
    protected override void moveToResult()
    {
        moveScene("InetLeagueResult", false);
    }

    /// <summary>
    /// 部屋戻る。
    /// </summary>
    protected override void backToRoom()
    {
        // BGM を落としておく
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        soundManager.popBGM(false, 0.5f);

        SingletonBaseWithGameObject<GameSceneManager>.getInstance()
                .param.internetReadyStartType = InternetReadyScene.START_TYPE.LEAGUE_TOP;

        // バトルを終了させる。
        NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // Sync is ended before disconnecting, and the next scene is set to open at the league top.
        network.endSync();
        network.disconnect(false);

        moveScene("InternetReady", false);
        setState("end");
    }

    protected override void backToTop()
    {
        // BGM を落としておく
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        soundManager.popBGM(false, 0.5f);

        SingletonBaseWithGameObject<GameSceneManager>.getInstance()
                .param.internetReadyStartType = InternetReadyScene.START_TYPE.INET_TOP;

        // Unlike backToRoom, this neither ends sync nor disconnects. The disconnect path that
        // opens the dialog has already disconnected.
        moveScene("InternetReady", false);
        setState("end");
    }

    // ポーズを挟む場合は切断
    protected override void disconnectInPause()
    {
        var network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        network.disconnect(true);
    }

    //通信エラーの場合にトップに戻す
    protected override bool checkErrorToTop()
    {
        // During the two disconnect states, network errors are ignored so the error path does not
        // cut short the rollback and dialog.
        if (isState(STATE.PRE_LAST_PLAYER_DISCONNECT) || isState(STATE.LAST_PLAYER_DISCONNECT))
        {
            return false;
        }

        NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // An error is either a network error or lost sync after this scene had already synced.
        return network.isError || (isSync && !network.isSync);
    }

    // 通信エラーの場合にルームに戻す
    protected override bool checkErrorToRoom()
    {
        // リーグ戦ではNoneでないときは来ないのでルームへ遷移するのは無し
        return false;
    }

    protected override void onUpdateHandlingErrorNone()
    {
        if (isState(STATE.PRE_LAST_PLAYER_DISCONNECT) || isState(STATE.LAST_PLAYER_DISCONNECT))
        {
            return;
        }

        NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // One station or fewer means only this device remains, which starts the
        // opponent-disconnect path.
        if (network.getStationCount() <= 1)
        {
            setState(STATE.PRE_LAST_PLAYER_DISCONNECT);
        }
    }

    protected override bool checkErrorToTopWhileWaitSync()
    {
        // The check is strictly below zero, so it fires only after more than WAIT_SYNC_TIME_LIMIT
        // seconds of sync.
        return _tmpTimer < 0f;
    }

    #region STRUCT
    /// <summary>
    /// ステートです。
    /// </summary>
    private struct STATE
    {
        /** @brief 「切断相手リーグ参照可能になるまで待ちステート」 */
        public const string PRE_LAST_PLAYER_DISCONNECT = "preLastPlayerDisconnect";
        /** @brief 「切断相手によりルーム処理」 */
        public const string LAST_PLAYER_DISCONNECT = "lastPlayerDisconnect";
    }

    #endregion // STRUCT

    #region private fields
    // 勝ち抜き時の連勝数記録用 セーブデータのものを保存しておく
    private uint _leagueWinningStreakCount = 0;

    /// <summary>
    /// Sync wait timer, used only by the sync states and the sync-wait error check.
    /// </summary>
    private float _tmpTimer = 0f;
    #endregion // private fields
}
