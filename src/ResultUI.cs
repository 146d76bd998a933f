/*
 * Fills the match result screen for either a solo or a team match. initSolo and initTeam walk
 * winnerOrder, read win counts from GameSceneManager parameters, give tied entries a shared rank,
 * fill one row per entry, and record this machine's rank and wins for setGemBonus. Both also set
 * the character picture, its lines and the winner name. openScoreBoard picks the player or team
 * board from the team-battle rule flag and updates TrophyManager. One of the init methods must run
 * first, because it stores _scene, which the rematch and navigation overrides call without a
 * check.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
///     結果UI
/// </summary>
public partial class ResultUI : AbstractResultUIBase {
    /// <summary>
    /// Shown only when ResultScene has a picture for the chosen character; otherwise it is
    /// disabled.
    /// </summary>
    [SerializeField]
    private Image _characterImage = null;

    [SerializeField]
    private uGUITextCustom _winnerName = null;

    // 個人戦スコアボード
    [SerializeField]
    private MultipleAnimatorController _playerScoreBoard = null;

    // 個人戦プレイヤー情報部
    [SerializeField]
    private ResultPlayerInfo[] _playerInfos = null;

    // チーム戦スコアボード
    [SerializeField]
    private MultipleAnimatorController _teamScoreBoard = null;

    // チーム戦プレイヤー情報部
    [SerializeField]
    private ResultTeamInfo[] _teamInfos = null;

    /// <summary>
    /// Receives the string from ResultScene.getCharacterLines whenever the picture branch runs.
    /// </summary>
    [SerializeField]
    private LocaleString _characterLines = null;

    /// <summary>
    /// Set by initSolo/initTeam before winnerOrder is checked, so a null winnerOrder still leaves
    /// it usable by openScoreBoard.
    /// </summary>
    private ResultScene                 _scene = null;
    /// <summary>
    /// Maps a team number to its name key; read in both init methods.
    /// </summary>
    private TeamInfoDataTable           _teamInfoDataTable = null;

    /// <summary>
    /// Filled only when this machine's player or team appears in winnerOrder; otherwise the earlier
    /// value (0 at first) stays. setGemBonus uses it as an index into BONUS_RANKING.
    /// </summary>
    protected int _myRanking;
    protected int _myWinCount;

    protected uGUITextCustom winnerName { get { return _winnerName; } }
    protected ResultScene scene { get { return _scene; } }

    /// <summary>
    ///     個人戦向け初期化
    /// </summary>
    /// <param name="scene">
    ///     リザルトシーン
    /// </param>
    public void initSolo(ResultScene scene, int[] winnerOrder, int showPlayerId) {

        // With a null scene nothing is set at all; with a null winnerOrder only _scene and the
        // team table are set and the picture and names are left alone.
        if (scene == null) {
            return;
        }

        _teamInfoDataTable = SingletonBase<CharacterDataManager>.getInstance().teamInfos;

        _scene = scene;

        // 入力チェック
        if (winnerOrder == null) {
            return;
        }

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        if (_playerInfos != null) {
            // Own player index, compared with each winnerOrder entry to find this machine's rank.
            int playerIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getMyIndex();

            // Sentinel one above the set count, so the first valid entry starts a new rank and
            // gets rank 1 unless its win count equals that sentinel.
            int prevWinCount = gameSceneManager.param.ruleParam.getSetCount() + 1;
            // Competition ranking over consecutive entries: each new win count moves the rank past
            // all earlier ties. Win counts 3,3,2,1 give ranks 1,1,3,4. Ties are found only between
            // neighbours, so equal counts have to sit next to each other in winnerOrder.
            int baseRanking = 0;
            int tieCount = 0;

            for (int i = 0; i < _playerInfos.Length; i++) {
                ResultPlayerInfo playerInfo = _playerInfos[i];
                if (playerInfo == null) {
                    continue;
                }

                // Rows beyond winnerOrder are hidden; rows whose player index is invalid are left
                // as they were and do not affect the ranking.
                if (i >= winnerOrder.Length) {
                    playerInfo.gameObject.SetActive(false);
                    continue;
                }

                int winnerNum = winnerOrder[i];
                if (!gameSceneManager.param.multiplayParam.playerParams.isValidIndex(winnerNum)) {
                    continue;
                }

                int winCount = gameSceneManager.param.multiplayParam.playerParams[winnerNum].winCount;

                if (prevWinCount == winCount) {
                    tieCount++;
                }
                else {
                    baseRanking += tieCount;

                    baseRanking++;
                    tieCount = 0;
                    prevWinCount = winCount;
                }

                if (winnerNum == playerIndex) {
                    _myRanking = baseRanking;
                    _myWinCount = winCount;
                }

                setPlayerInfo(
                        playerInfo,
                        gameSceneManager.param.multiplayParam.playerParams[winnerNum],
                        baseRanking,
                        winnerNum);
            }
        }

        // The winner name shows the player given as showPlayerId, not winnerOrder[0].
        setWinnerName(showPlayerId);

        if (_characterImage != null) {

            // This also picks the picture and lines for showPlayerId.
            CharacterDataManager.CharacterID characterId = gameSceneManager.param.characterParams[showPlayerId].characterId;

            Sprite characterImage = _scene.getCharacterImage(characterId);
            // プロフィール画像を持っていなかったらdisable
            if (characterImage == null) {
                _characterImage.enabled = false;
            } else {
                _characterImage.sprite = characterImage;
                _characterImage.SetNativeSize();
            }

            if (_characterLines != null) {
                string prefabPath = _scene.getCharacterLines();
                _characterLines.setLocaleString(prefabPath);
            }
        } else if (_characterImage != null) {
            _characterImage.enabled = false;
        }
    }
    
    /// <summary>
    ///     チーム戦向け初期化
    /// </summary>
    /// <param name="scene">
    ///     リザルトシーン
    /// </param>
    public void initTeam(ResultScene scene, int[] winnerOrder, int showPlayerId) {

        if (scene == null) {
            return;
        }

        _teamInfoDataTable = SingletonBase<CharacterDataManager>.getInstance().teamInfos;

        _scene = scene;

        // 入力チェック
        if (winnerOrder == null) {
            return;
        }

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        int playerIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getMyIndex();

        // 自分のチーム番号取得
        int myTeamIndex = -1;
        // Stays -1 when this machine's index is invalid, so no team matches and the own rank is
        // not updated.
        if (gameSceneManager.param.multiplayParam.playerParams.isValidIndex(playerIndex)) {
            myTeamIndex = gameSceneManager.param.multiplayParam.playerParams[playerIndex].team;
        }

        // チーム表示各位置に対応するチーム
        if (_teamInfos != null) {
            int prevWinCount = gameSceneManager.param.ruleParam.getSetCount() + 1;
            int baseRanking = 0;
            int tieCount = 0;

            for (int i = 0; i < _teamInfos.Length; i++) {
                ResultTeamInfo teamInfo = _teamInfos[i];
                if (teamInfo == null) {
                    continue;
                }

                if (i >= winnerOrder.Length) {
                    teamInfo.gameObject.SetActive(false);
                    continue;
                }

                int teamNum = winnerOrder[i];
                if (!gameSceneManager.param.teamBattleParam.teamParams.isValidIndex(teamNum)) {
                    continue;
                }

                int winCount = gameSceneManager.param.teamBattleParam.teamParams[teamNum].winCount;

                if (prevWinCount == winCount) {
                    tieCount++;
                }
                else {
                    baseRanking += tieCount;

                    baseRanking++;
                    tieCount = 0;
                    prevWinCount = winCount;
                }

                // A team with no entry in the table still advances the ranking, but its row is not
                // filled.
                if (_teamInfoDataTable != null) {
                    TeamInfoDataTable.TeamInfoData teamInfoData = _teamInfoDataTable.getTeamInfoData(teamNum);
                    if (teamInfoData != null) {
                        setTeamInfo(teamInfo, 
                                gameSceneManager.param.teamBattleParam.teamParams[teamNum],
                                teamInfoData.teamName,
                                baseRanking);
                    }
                }

                if (teamNum == myTeamIndex) {
                    _myRanking = baseRanking;
                    _myWinCount = winCount;
                }
            }
        }
        
        // Unlike initSolo, showPlayerId is checked here; an out-of-range id hides the picture and
        // skips the lines.
        if (_characterImage != null && gameSceneManager.param.characterParams.isValidIndex(showPlayerId)) {

            CharacterDataManager.CharacterID characterId = gameSceneManager.param.characterParams[showPlayerId].characterId;

            Sprite characterImage = _scene.getCharacterImage(characterId);
            // プロフィール画像を持っていなかったらdisable
            if (characterImage == null) {
                _characterImage.enabled = false;
            } else {
                _characterImage.sprite = characterImage;
                _characterImage.SetNativeSize();
            }

            if (_characterLines != null) {
                string prefabPath = _scene.getCharacterLines();
                _characterLines.setLocaleString(prefabPath);
            }
        } else if (_characterImage != null) {
            _characterImage.enabled = false;
        }

        // 勝者名
        if (winnerOrder.isValidIndex(0)) {
            int teamNum = winnerOrder[0];

            if (_teamInfoDataTable != null) {
                TeamInfoDataTable.TeamInfoData teamInfoData = _teamInfoDataTable.getTeamInfoData(teamNum);
                if (teamInfoData != null) {
                    _winnerName.text = SingletonBase<LocaleManager>.getInstance().tbl.getLocaleDataVal(teamInfoData.teamName);
                }
            }
        }
    }

    /// <summary>
    ///     リザルトスコアボードを開く
    /// </summary>
    public void openScoreBoard() {
        // Requires an init call first. A missing board returns before the trophy updates below, so
        // those run only after a board was triggered.
        if (_scene == null) {
            return;
        }

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        if (!gameSceneManager.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE)) {
            if (_playerScoreBoard == null) {
                return;
            }

            _playerScoreBoard.setTrigger(HASH_ANIMATOR.ACTIVE);
        } else {
            if (_teamScoreBoard == null) {
                return;
            }

            _teamScoreBoard.setTrigger(HASH_ANIMATOR.ACTIVE);
        }

        // Only for this result scene name is the create-room flag checked.
        if (gameSceneManager.mainSceneName == "InetFreeResult") {
            SingletonBaseWithGameObject<TrophyManager>.getInstance().CheckCreateRoomFlag();
        }

        // Cleared whenever a board was opened, whatever the scene.
        SingletonBaseWithGameObject<TrophyManager>.getInstance().HoldUnlock = false;
    }

    //-------------------------------------------------------------------------
    // override from AbstractResultUIBase
    //-------------------------------------------------------------------------
    public override void rematch() {
        // The three overrides forward to ResultScene and need _scene set by an init method.
        _scene.rematch();
    }

    public override void backToSetup() {
        _scene.backToSetup();
    }

    public override void backToTop() {
        _scene.backToTop();
    }

    /// <summary>
    /// Adds one entry after the base entries, only when the not-first-not-last bonus is nonzero and
    /// leagueData was given. The text comes from BONUS_RANKING[_myRanking] when that index exists;
    /// otherwise only the points are written. The uint bonus is cast to int, and
    /// _currentGemBonusIndex moves to the next free slot.
    /// </summary>
    protected override void setGemBonus(LeagueDataTable.LeagueData leagueData = null) {
        base.setGemBonus(leagueData);

        MoveSceneParam.MultiBattleScoreParam.GemsBonus gemBonus =
                SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.gemsBonus;

        LocaleUtility.ResultLeagueNameReplaceProc replaceProc = null;
        if (leagueData != null) {
            replaceProc = new LocaleUtility.ResultLeagueNameReplaceProc(leagueData.leagueNameKey);
        }

        // 自身の順位が勝ちでも最下位でもない場合
        if (gemBonus.notVictoryNorBoobyBonus != 0u && replaceProc != null) {
            if (BONUS_PENALTY_TEXT.BONUS_RANKING.isValidIndex(_myRanking)) {
                _gemBonusBuf[_currentGemBonusIndex].bonusText = 
                        getBonusText(BONUS_PENALTY_TEXT.BONUS_RANKING[_myRanking], replaceProc);
            }
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemBonus.notVictoryNorBoobyBonus;
            _currentGemBonusIndex++;
        }
    }

    /// <summary>
    /// Zero and positive values get a plus sign: 5 gives "+5", 0 gives "+0", -3 gives "-3".
    /// </summary>
    protected override string getAddSignNumeric(int num) {
        if (num >= 0) {
            return "+" + num.ToString();
        } else {
            return num.ToString();
        }
    }

    /// <summary>
    /// Virtual hooks so that subclasses can change how rows are filled; ranking and player number
    /// come from the init methods.
    /// </summary>
    protected virtual void setPlayerInfo(ResultPlayerInfo playerInfo, MoveSceneParam.MultiplayParam.PlayerParam playerParam, int ranking, int playerNum) {
        if (playerInfo == null) {
            return;
        }
        playerInfo.setInfo(playerParam, ranking, playerNum, "en-us");
    }

    protected virtual void setTeamInfo(ResultTeamInfo teamInfo, MoveSceneParam.TeamBattleParam.TeamParam teamParam, string dispLocaleKey, int ranking) {
        if (teamInfo == null) {
            return;
        }
        teamInfo.setInfo(teamParam, dispLocaleKey, ranking);
    }

    /// <summary>
    /// An empty or null player name falls back to a localized label taken from
    /// DISP_PLAYER_INDEX_LOCALE_KEYS at the same index; an invalid index changes nothing.
    /// </summary>
    protected virtual void setWinnerName(int winnerNum) {
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        if (_winnerName != null && gameSceneManager.param.multiplayParam.playerParams.isValidIndex(winnerNum)) {
            string playerName = gameSceneManager.param.multiplayParam.playerParams[winnerNum].playerName;

            // プレイヤー名空文字はデフォルトの名前を表示
            if (string.IsNullOrEmpty(playerName)) {
                _winnerName.text = SingletonBase<LocaleManager>.getInstance().tbl.getLocaleDataVal(
                        BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[winnerNum]);
            } else {
                _winnerName.text = gameSceneManager.param.multiplayParam.playerParams[winnerNum].playerName;
            }
        }
    }
}
