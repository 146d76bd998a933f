/*
 * Runs the league-score stage of the internet battle result as states in the inherited state
 * machine, then hands control to the inherited gem and return states. entryInitBonus reads the
 * pre-battle score, finds its league and fills a buffer of bonus and penalty entries, which are
 * shown one per timed step with a running total. The gauge then moves from the pre-battle score in
 * the scene parameters to the post-battle score in save data, passing through rank-up or rank-down
 * states whenever the score leaves the current league's band. Input during any step jumps to the
 * wait-before-gems state, which restores the final totals.
 */
using UnityEngine;

public partial class GPInternetResultUI : AbstractGPResultUIBase
{
    /// <summary>
    /// Text ids passed to getBonusText when building league entries; BONUS_WIN and PENALTY_DEFEAT
    /// also label the matching gem entries in setGemBonus.
    /// </summary>
    public struct GP_LEAGUE_BONUS_PENALTY_TEXT
    {
        public const int BONUS_WIN = 289;                 // 勝利
        public const int BONUS_RANK_UP = 139;             // ランクアップ
        public const int PENALTY_DEFEAT = 290;            // 敗北
        public const int PENALTY_RANK_DOWN = 140;         // ランクダウン
    }

    /// <summary>
    /// GP用リーグアイコン取得インターフェイス
    /// </summary>
    public interface IGetGpLeagueIcon
    {
        /// <summary>
        /// GPリーグのアイコン取得
        /// </summary>
        /// <param name="gpLeagueData">GPリーグデータ</param>
        /// <returns>アイコンのSprite</returns>
        Sprite getGpLeagueIcon(GPLeagueDataTable.GPLeagueData gpLeagueData);
    }

    // インターネット対戦リザルトの状態
    struct InetState
    {
        /// <summary>
        /// Each field holds the id that _fsm.add returns in initState; transitions pass these ids
        /// to setState, so they are only meaningful after initState has run.
        /// </summary>
        public int DISP_LEAGUE_SCORE_COUNT_VIEW;
        public int PRE_LEAGUE_SCORE_BONUS;
        public int LEAGUE_SCORE_BONUS;
        public int LEAGUE_SCORE_CHANGE;
        public int RANK_UP;
        public int RANK_DOWN;
        public int WAIT_FOR_DISP_GEM;
    }
    /// <summary>
    /// レーティング帯のアイコンが格納されているコンポーネント
    /// </summary>
    [System.Serializable]
    struct LeagueIconComponent
    {
        /// <summary>
        /// The animator is switched on and off to show or hide the whole icon and, for the
        /// next-league icon, receives the rank-change triggers; iconImage and nameText get the
        /// sprite and localized name.
        /// </summary>
        public Animator animator;
        public UnityEngine.UI.Image iconImage;
        public uGUITextCustom nameText;

        public LeagueIconComponent(
            Animator animator,
            UnityEngine.UI.Image iconImage,
            uGUITextCustom nameText
        )
        {
            this.animator = animator;
            this.iconImage = iconImage;
            this.nameText = nameText;
        }
    }

    // 状態
    InetState INET_STATE;

    // 推薦リーグに差し掛かっていることを知らせるテキスト表示基準点(白線)
    const int DISP_LEAGUE_RECOMMEND_TEXT_THRESHOLD = 1;

    // ランクアップ演出開始点のデフォルトの横リーグゲージ比 
    const float RANK_UP_DEFAULT_SCORE_BAR_RATIO = 0.3f;
    // ランクダウン演出開始点のデフォルトの横リーグゲージ比
    const float RANK_DOWN_DEFAULT_SCORE_BAR_RATIO = 0.7f;

    // ランクアップ、ランクダウン演出の継続時間はDefineManager.インターネット対戦リザルト.ランク変動演出継続時間

    // ランクアップ、ランクダウン演出のトリガー名
    static readonly int RANKUP_TRIGGER = Animator.StringToHash("RankUp");
    /// <summary>
    /// Both trigger names are hashed once with Animator.StringToHash so SetTrigger gets an int id;
    /// they must match trigger parameters on the next-league icon's animator.
    /// </summary>
    static readonly int RANKDOWN_TRIGGER = Animator.StringToHash("RankDown");

    //  ランクアップの場合のジングル
    const string RANKUP_JINGLE = "SE_jingle_16";
    //  ランクダウンの場合のジングル
    const string RANKDOWN_JINGLE = "SE_jingle_17";

    /// <summary>
    /// The references below are set in the Inspector; many direct uses in this class check them for
    /// null first, so a missing one just drops that part of the display.
    /// </summary>
    [Header("League Settings")]
    [SerializeField]
    Animator _scoreRootAnimator;       // スコア表示用アニメーター

    [SerializeField]
    Animator _rankUpTextAnimator;      // ランクアップ演出用テキスト

    [SerializeField]
    Animator _rankDownTextAnimator;    // ランクダウン演出用テキスト

    /// <summary>
    /// Used as a ring: _currentDispBonusTextIdx picks the slot and is advanced modulo Length after
    /// the count view preloads a slot and after each entry's exit, so consecutive entries land in
    /// different slots.
    /// </summary>
    [SerializeField]
    AbstractResultUIBase.BonusTextComponent[] _scoreBonusTexts; // スコアのボーナス、ペナルティを表示するテキストオブジェクト群

    [SerializeField]
    uGUITextCustom _scoreCurrentText;  // 現在のスコアを表すテキスト

    [SerializeField]
    UnityEngine.UI.Image _scoreCurrentImage;  // 現在のスコアを表す画像

    [SerializeField]
    uGUITextCustom _scoreTargetPointText;    // 目標スコア

    /// <summary>
    /// Shows the league the pre-battle score belongs to; it is hidden once a rank change starts and
    /// _nextLeagueIcon shows the new league instead.
    /// </summary>
    [SerializeField]
    LeagueIconComponent _leagueIcon;    // 	リーグアイコン

    [SerializeField]
    GameObject _scoreBonusTextBar;      // ボーナスペナルティ表示エリア

    [SerializeField]
    GameObject _rankUpDispRoot;        // ランクアップ演出のルート

    [SerializeField]
    GameObject _rankDownDispRoot;      // ランクダウン演出のルート

    /// <summary>
    /// Reused for every rank change in one result, receiving the new league's sprite, its name and
    /// the RankUp or RankDown trigger.
    /// </summary>
    [SerializeField]
    LeagueIconComponent _nextLeagueIcon;   // 	次のリーグアイコン

    [SerializeField]
    Animator _totalGotScoreAnimator;       // ボーナスペナルティ合計表示のアニメーター格納

    [SerializeField]
    uGUITextCustom _totalGotScoreText;   // ボーナスペナルティ合計表示用テキスト

    /// <summary>
    /// Shown by entryWaitForDispGem only when the score is exactly
    /// DISP_LEAGUE_RECOMMEND_TEXT_THRESHOLD below the league's upper limit and the league is not
    /// the top one; hidden again in exitWaitForDispGem.
    /// </summary>
    [SerializeField]
    GameObject _leagueRecommendObj;     // 推薦リーグに差し掛かっていることを知らせるオブジェクト


    /// <summary>
    /// Replaced on each rank change; every band calculation reads this field, taking
    /// scoreUpperLimit minus requiredScore as the band's base, so it must be non-null before the
    /// score states run.
    /// </summary>
    GPLeagueDataTable.GPLeagueData _leagueData;    // リーグデータ

    /// <summary>
    /// Filled by setLeagueBonus and setLeaguePenalty, which together write at most five entries.
    /// </summary>
    AbstractResultUIBase.BonusPenalty[] _bonusPenaltyBuf = new AbstractResultUIBase.BonusPenalty[11];    // リーグボーナス、リーグペナルティ格納バッファ。ギアとリーグで足して11になるため、11を最大とする

    int _bonusNumber;      // リーグボーナス・ペルナリティの数
    /// <summary>
    /// Serves first as the write cursor while setLeagueBonus and setLeaguePenalty fill the buffer,
    /// its end value becoming _bonusNumber; it is then reset and reused as the playback cursor.
    /// </summary>
    int _currentBonusIndex;        // 何番目のボーナス、ペナルティを参照しているか

    /// <summary>
    /// Sum of the entries shown so far; if it is still zero when the gauge state starts, the gauge
    /// animation is skipped.
    /// </summary>
    int _totalBonusLeagueScore;     // ボーナス、ペナルティで入手したリーグスコア
    /// <summary>
    /// Absolute league score being animated, kept as float so it can move by the fractional
    /// per-update step in _addScoreAmount; band-relative values are derived from it on demand.
    /// </summary>
    float _currentLeagueScore;   // 現在スコア

    /// <summary>
    /// Set in entryRankUp and entryRankDown and stopped in exitRankUpDown, which also restarts the
    /// BGM that was faded out for the jingle.
    /// </summary>
    int _rankChangeJingleId = SoundManager.INVALID_ID;    // ランクの変動演出時の、ジングル再生ID

    /// <summary>
    /// Set by either rank-change entry; entryWaitForDispGem checks it so its fallback rank change
    /// does not run after one has already played.
    /// </summary>
    bool _didRankChangeEffect;   // ランクアップ、ランクダウン演出を行ったかどうか

    IGetGpLeagueIcon _getGpLeagueIcon;      // GP用リーグアイコン取得インターフェイス

    IntToStringConverter _scoreCurrentI2SCnv = new IntToStringConverter();      // 現在表示スコアのIntTostringコンバータ
    IntToStringConverter _scoreTargetPointI2SCnv = new IntToStringConverter();  // 目標表示スコアのIntTostringコンバータ
    IntToStringConverter _totalGotScoreI2SCnv = new IntToStringConverter();     // 獲得表示スコアのIntTostringコンバータ

    public void registerMyList()
    {
    }

    /// <summary>
    /// GPリーグアイコン取得インターフェイスを設定
    /// </summary>
    /// <param name="getInterface"></param>
    public void setGetGpLeagueIconInterface(IGetGpLeagueIcon getInterface)
    {
        _getGpLeagueIcon = getInterface;
    }

    /// <summary>
    /// GPリーグアイコン取得
    /// </summary>
    /// <param name="gpLeagueData">GPリーグデータ</param>
    /// <returns>リーグアイコン</returns>
    Sprite getGpLeagueIcon(GPLeagueDataTable.GPLeagueData gpLeagueData)
    {
        // With no provider set through setGetGpLeagueIconInterface, icon images receive a null
        // sprite.
        if (null == _getGpLeagueIcon)
        {
            return null;
        }

        return _getGpLeagueIcon.getGpLeagueIcon(gpLeagueData);
    }

    #region FSM
    /// <summary>
    /// The league states sit between INIT_BONUS and the inherited gem states and are reached only
    /// through transitions made in this class.
    /// </summary>
    protected override void initState()
    {
        // 15 equals the number of add calls below; keep it in step when adding a state.
        _fsm.init(15);
        STATE.WAIT = _fsm.add(new FsmState("wait", null, null, null));
        STATE.INIT_BONUS = _fsm.add(new FsmState("initBonus", entryInitBonus, null, null));
        INET_STATE.DISP_LEAGUE_SCORE_COUNT_VIEW = _fsm.add(new FsmState("dispLeagueScoreCountView", entryLeagueScoreCountView, null, null));
        INET_STATE.PRE_LEAGUE_SCORE_BONUS = _fsm.add(new FsmState("preLeagueScoreBonus", entryPreLeagueScoreBonus, null, null));
        INET_STATE.LEAGUE_SCORE_BONUS = _fsm.add(new FsmState("leagueScoreBonus", entryLeagueScoreBonus, execLeagueScoreBonus, exitLeagueScoreBonus));
        INET_STATE.LEAGUE_SCORE_CHANGE = _fsm.add(new FsmState("leagueScoreChange", entryLeagueScoreChange, execLeagueScoreChange, exitLeagueScoreChange));
        // Rank up and rank down share the timer and exit handling and differ only in their entry
        // methods.
        INET_STATE.RANK_UP = _fsm.add(new FsmState("rankUp", entryRankUp, execRankUpDown, exitRankUpDown));
        INET_STATE.RANK_DOWN = _fsm.add(new FsmState("rankDown", entryRankDown, execRankUpDown, exitRankUpDown));
        INET_STATE.WAIT_FOR_DISP_GEM = _fsm.add(new FsmState("waitForDispGem", entryWaitForDispGem, execWaitForDispGem, exitWaitForDispGem));
        STATE.DISP_GEM_COUNT_VIEW = _fsm.add(new FsmState("dispGemCountView", entryGemCountView, null, null));
        STATE.PRE_GEM_BONUS = _fsm.add(new FsmState("preGemBonus", entryPreGemBonus, null, null));
        STATE.GEM_BONUS = _fsm.add(new FsmState("gemBonus", entryGemBonus, execGemBonus, exitGemBonus));
        STATE.GEM_CHANGE = _fsm.add(new FsmState("gemChange", entryGemChange, execGemChange, exitGemChange));
        STATE.WAIT_FOR_DISP_RETURN = _fsm.add(new FsmState("waitForDispReturn", entryWaitForDispReturn, execWaitForDispReturn, exitWaitForDispReturn));
        STATE.RETURN_SELECT = _fsm.add(new FsmState("retrunSelect", entryReturnSelect, null, null));
    }


    /// <summary>
    /// Entry:演出に必要なボーナス情報を取得
    /// </summary>
    protected override void entryInitBonus(FsmSystem fsm)
    {
        // The animation starts from the score before the battle, taken from the scene parameters
        // rather than from save data.
        _currentLeagueScore = (float)SingletonBaseWithGameObject<GameSceneManager>.getInstance()
            .param.multiBattleScoreParam.beforeGpLeagueScore;
        // Floored and cast to uint because the league lookup takes a whole score.
        uint leagueScore = (uint)Mathf.FloorToInt(_currentLeagueScore);
        _leagueData = findByLeagueScore(leagueScore);

        base.entryInitBonus(fsm);

        // The two setters advance _currentBonusIndex as a write cursor; its end value is the entry
        // count, then it is reset for playback.
        _currentBonusIndex = 0;
        setLeagueBonus();
        setLeaguePenalty();
        _bonusNumber = _currentBonusIndex;
        _currentBonusIndex = 0;

        // With no entries no transition is made here, so the league display is not started.
        if (0 != _bonusNumber)
        {
            _fsm.setState(INET_STATE.DISP_LEAGUE_SCORE_COUNT_VIEW);
        }
    }

    /// <summary>
    /// Entry:リーグスコアついているところを流し始める段階
    /// </summary>
    void entryLeagueScoreCountView(FsmSystem fsm)
    {
        // No league for the score: everything after it, including the gem display, is skipped.
        if (null == _leagueData)
        {
            fsm.setState(STATE.RETURN_SELECT);
            return;
        }

        UIUtility.setActive(_scoreRootAnimator, true);
        UIUtility.setActive(_totalGotScoreAnimator, true);
        UIUtility.setActive(_leagueIcon.animator, true);

        // リーグスコアついているところに表示するテキストをIN
        if (null != _scoreBonusTexts && ArrayExtension.isValidIndex(_scoreBonusTexts, _currentDispBonusTextIdx))
        {
            var bonusComponent = _scoreBonusTexts[_currentDispBonusTextIdx];

            if (null != bonusComponent.bonusText)
                bonusComponent.bonusText.setStringDirectly(_bonusPenaltyBuf[_currentBonusIndex].bonusText);

            int maxCount = _scoreBonusTexts.Length;
            if (0 != maxCount)
            {
                _currentDispBonusTextIdx = (_currentDispBonusTextIdx + 1) % maxCount;
            }
        }

        // リーグアイコン情報を取得
        if (null != _leagueIcon.iconImage)
        {
            _leagueIcon.iconImage.sprite = getGpLeagueIcon(_leagueData);
        }
        setLeagueName(_leagueData, _leagueIcon.nameText);

        // The total starts at zero and grows as each entry is shown.
        _totalBonusLeagueScore = 0;
        if (null != _totalGotScoreText)
        {
            _totalGotScoreText.text = _totalGotScoreI2SCnv.addPlusSignConvert(_totalBonusLeagueScore);
        }

        // 目標スコアを表示
        uint requiredScore = _leagueData.requiredScore;
        if (null != _scoreTargetPointText)
        {
            _scoreTargetPointText.text = null;
            _scoreTargetPointText.text = _scoreTargetPointI2SCnv.convert((int)requiredScore);
        }

        // Draws the gauge for the pre-battle score; 0.0f is handed to safeDivide as its fallback
        // ratio.
        setLeagueScore(requiredScore, 0.0f);

        fsm.setState(INET_STATE.PRE_LEAGUE_SCORE_BONUS);
    }

    /// <summary>
    /// リーグスコアついているところにスコアを流し始める前の準備
    /// </summary>
    void entryPreLeagueScoreBonus(FsmSystem fsm)
    {
        // Loop head: each entry returns here through execLeagueScoreBonus with the cursor
        // advanced; once the cursor reaches _bonusNumber the gauge animation starts.
        if (_bonusNumber > _currentBonusIndex)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_BONUS);
            return;
        }

        fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
    }

    /// <summary>
    /// リーグボーナスの種類ごとの処理
    /// </summary>
    void entryLeagueScoreBonus(FsmSystem fsm)
    {
        // A cursor outside the buffer jumps straight to the gem display, skipping the gauge
        // animation.
        if (!ArrayExtension.isValidIndex(_bonusPenaltyBuf, _currentBonusIndex))
        {
            fsm.setState(STATE.DISP_GEM_COUNT_VIEW);
            return;
        }

        // 合計表示を強調する
        bonusTextEmphasis(_totalGotScoreAnimator);

        // The signed point drives both the entry's own text and the running total, so a penalty
        // entry lowers the total by its size.
        int bonusPoint = _bonusPenaltyBuf[_currentBonusIndex].bonusPoint;

        if (null != _scoreBonusTexts && ArrayExtension.isValidIndex(_scoreBonusTexts, _currentDispBonusTextIdx))
        {
            var scoreBonusText = _scoreBonusTexts[_currentDispBonusTextIdx];
            if (null != scoreBonusText.animator)
            {
                UIUtility.setActive(scoreBonusText.animator, true);
            }

            if (null != scoreBonusText.bonusText)
                scoreBonusText.bonusText.setStringDirectly(_bonusPenaltyBuf[_currentBonusIndex].bonusText);

            if (null != scoreBonusText.pointText)
            {
                scoreBonusText.pointText.text = getAddSignNumeric(bonusPoint);
            }
        }
        _totalBonusLeagueScore += bonusPoint;
        if (null != _totalGotScoreText)
        {
            _totalGotScoreText.text = _totalGotScoreI2SCnv.addPlusSignConvert(_totalBonusLeagueScore);
        }

        // ボーナス、ペナルティの演出時間格納
        _timeCount = SingletonBase<DefineManager>
            .getInstance().inetBattleDef.resultBonusDispInterval;
    }

    /// <summary>
    /// リーグ演出時間が終わった場合、もしくはタッチされた場合はスキップ処理へ
    /// </summary>
    FsmSystem.ACTION execLeagueScoreBonus(FsmSystem fsm)
    {
        // Counts down the display interval set on entry; on expiry the cursor moves to the next
        // entry and control returns to PRE_LEAGUE_SCORE_BONUS, whose entry picks the next state.
        _timeCount -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (0.0f >= _timeCount)
        {
            _currentBonusIndex++;
            fsm.setState(INET_STATE.PRE_LEAGUE_SCORE_BONUS);
            return FsmSystem.ACTION.END;
        }

        // Any input skips the remaining entries and the gauge animation; entryWaitForDispGem then
        // recomputes the full total and the final score.
        if (UIUtility.isInputAny())
        {
            playSubmitSE();
            // ジャンプで次の演出へ
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Runs on both normal advance and skip, hiding the slot just used and moving the ring index so
    /// the next entry uses another slot.
    /// </summary>
    void exitLeagueScoreBonus(FsmSystem fsm)
    {
        // 最後に表示しているボーナスを非表示にする
        if (null != _scoreBonusTexts && ArrayExtension.isValidIndex(_scoreBonusTexts, _currentDispBonusTextIdx))
        {
            var scoreBonusText = _scoreBonusTexts[_currentDispBonusTextIdx];
            UIUtility.setActive(scoreBonusText.animator, false);

            // 次回予約していたボーナスペナルティ表示コンポーネントを1つ進める
            _currentDispBonusTextIdx = (_currentDispBonusTextIdx + 1) % _scoreBonusTexts.Length;
        }
    }

    /// <summary>
    /// entry:リーグスコアのバーを動かす
    /// </summary>
    void entryLeagueScoreChange(FsmSystem fsm)
    {
        // ボーナス、ペナルティによるスコア変動がない場合は即座に終了
        if (0 == _totalBonusLeagueScore)
        {
            // A zero total means there is no score change to animate.
            fsm.setState(STATE.DISP_GEM_COUNT_VIEW);
            return;
        }

        // 変動量を計算
        float afterGpLeagueScore = (float)SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.gpLeagueScore;
        // The gauge runs from the pre-battle score in the scene parameters to the post-battle
        // score already stored in save data.
        float beforeGpLeagueScore = (float)SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.beforeGpLeagueScore;

        // 変動量が0の場合はスキップ
        if (afterGpLeagueScore == beforeGpLeagueScore)
        {
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
        }
        else
        {
            // Divided by 30 so the gauge reaches the target after about 30 exec calls; e.g. 1000
            // to 1060 gives a step of 2, and 1000 to 940 a step of -2. Re-entering after a rank
            // change recomputes the same step.
            _addScoreAmount = (afterGpLeagueScore - beforeGpLeagueScore) / 30.0f;

            // The loop SE handle is kept in _seId so exitLeagueScoreChange can stop it, which also
            // happens on each move into a rank-change state.
            _seId = SingletonBaseWithGameObject<SoundManager>.getInstance().play("SE_sys_cmn_25");
        }
    }

    /// <summary>
    /// リーグスコアのバーを動かし、ランクアップ可能な基準を満たしたか確認する
    /// </summary>
    FsmSystem.ACTION execLeagueScoreChange(FsmSystem fsm)
    {
        // 演出スキップ処理
        if (UIUtility.isInputAny())
        {
            playSubmitSE();
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
            return FsmSystem.ACTION.END;
        }

        // Moves one step per call; the step's sign decides which end check applies.
        _currentLeagueScore += _addScoreAmount;
        bool isChangeLeagueScoreFinish = false;

        uint afterGpLeagueScore = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.gpLeagueScore;

        // Finishes when the score reaches or passes the saved target in the step's direction, or
        // drops below zero, and then snaps to the exact target.
        if ((_addScoreAmount > 0.0f && _currentLeagueScore >= (float)afterGpLeagueScore)
            || (_addScoreAmount < 0.0f && _currentLeagueScore <= (float)afterGpLeagueScore)
            || (_currentLeagueScore < 0.0f))
        {
            _currentLeagueScore = (float)afterGpLeagueScore;
            isChangeLeagueScoreFinish = true;
        }

        // 現在のリーグスコアを変換
        uint requiredScore = _leagueData.requiredScore;
        // Band-relative progress: with scoreUpperLimit 1500 and requiredScore 500 the band starts
        // at 1000, so a score of 1200 gives 200 of 500.
        float convertLeagueScore = _currentLeagueScore - (float)(_leagueData.scoreUpperLimit - requiredScore);
        int convertLeagueScoreInt = Mathf.FloorToInt(convertLeagueScore);
        // Rank up needs progress strictly above requiredScore: with the band above, 1501 floors to
        // 501 and moves up while 1500 stays. Negative progress, such as 999 giving -1, is a rank
        // down.
        bool isRankUp = false;
        bool isRankDown = false;

        // ランクアップ、ランクダウンの判定
        if (convertLeagueScoreInt > (int)requiredScore)
        {
            isRankUp = true;
            convertLeagueScoreInt = (int)requiredScore;
        }
        else if (convertLeagueScoreInt < 0)
        {
            isRankDown = true;
            convertLeagueScoreInt = 0;
        }

        // リーグゲージを更新
        setLeagueScore(requiredScore, 1.0f);

        // The rank checks come before the finish check, so a final snapped score outside the band
        // still triggers the rank change; the rank state later returns here to continue toward the
        // target.
        if (isRankUp)
        {
            fsm.setState(INET_STATE.RANK_UP);
            return FsmSystem.ACTION.END;
        }
        else if (isRankDown)
        {
            fsm.setState(INET_STATE.RANK_DOWN);
            return FsmSystem.ACTION.END;
        }
        else if (isChangeLeagueScoreFinish)
        {
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
            return FsmSystem.ACTION.END;
        }

        return FsmSystem.ACTION.END;
    }

    void exitLeagueScoreChange(FsmSystem fsm)
    {
        // 演出用SE再生停止
        SingletonBaseWithGameObject<SoundManager>.getInstance().stop(_seId, 0.0f);
        _seId = SoundManager.INVALID_ID;
    }

    /// <summary>
    /// ランクアップ時の処理
    /// </summary>
    void entryRankUp(FsmSystem fsm)
    {
        // Hides the entry text area while the rank-change effect is on screen.
        if (null != _scoreBonusTextBar)
        {
            _scoreBonusTextBar.SetActive(false);
        }

        if (null != _rankUpDispRoot)
        {
            _rankUpDispRoot.SetActive(true);
        }

        // 一つ上のリーグデータを取得する
        uint leagueScore = (uint)Mathf.FloorToInt(_currentLeagueScore);
        // The lookup uses the score that has just crossed the old upper limit, so it returns
        // whichever league the table assigns to that score.
        _leagueData = findByLeagueScore(leagueScore);
        if (null == _leagueData)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
            return;
        }

        // The new league's gauge restarts at its band base plus rankUpBonusScore; e.g. upper limit
        // 2100, requiredScore 600 and bonus 50 give 1550, drawn as 50 of 600.
        _currentLeagueScore = (float)(_leagueData.scoreUpperLimit - _leagueData.requiredScore + _leagueData.rankUpBonusScore);

        // 次のリーグアイコンを取得
        if (null != _nextLeagueIcon.iconImage)
        {
            _nextLeagueIcon.iconImage.sprite = getGpLeagueIcon(_leagueData);
        }
        setLeagueName(_leagueData, _nextLeagueIcon.nameText);

        // リーグスコアゲージを初期化
        uint requiredLeagueScore = _leagueData.requiredScore;
        if (null != _scoreTargetPointText)
        {
            _scoreTargetPointText.text = null;
            _scoreTargetPointText.text = _scoreTargetPointI2SCnv.convert((int)requiredLeagueScore);
        }
        // RANK_UP_DEFAULT_SCORE_BAR_RATIO is only the fallback handed to safeDivide; otherwise the
        // fill comes from the new progress.
        setLeagueScore(requiredLeagueScore, RANK_UP_DEFAULT_SCORE_BAR_RATIO);

        // ランクアップ演出のトリガーを引く
        if (null != _nextLeagueIcon.animator)
        {
            // The trigger plays on the next-league icon, since the old icon is hidden just below.
            _nextLeagueIcon.animator.SetTrigger(RANKUP_TRIGGER);
        }
        UIUtility.setActive(_rankUpTextAnimator, true);

        // 前のリーグアイコンを非表示
        UIUtility.setActive(_leagueIcon.animator, false);

        // Length of the rank-change effect; when it runs out execRankUpDown resumes the gauge.
        _timeCount = SingletonBase<DefineManager>.getInstance()
                .inetBattleDef.resultRankChangeDuration;

        // Stops entryWaitForDispGem from repeating a rank change.
        _didRankChangeEffect = true;

        // ランクアップ用に音を変更
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        // stopBGM(0.5f) fades the BGM out while the jingle plays; exitRankUpDown stops the jingle
        // and restarts the BGM.
        soundManager.stopBGM(0.5f);
        _rankChangeJingleId = SingletonBaseWithGameObject<SoundManager>.getInstance().play(RANKUP_JINGLE);
    }

    /// <summary>
    /// ランクダウン時の処理
    /// </summary>
    void entryRankDown(FsmSystem fsm)
    {
        if (null != _scoreBonusTextBar)
        {
            _scoreBonusTextBar.SetActive(false);
        }

        if (null != _rankDownDispRoot)
        {
            _rankDownDispRoot.SetActive(true);
        }

        // 一つ下のリーグデータを取得する
        uint leagueScore = (uint)Mathf.FloorToInt(_currentLeagueScore);
        _leagueData = findByLeagueScore(leagueScore);
        if (null == _leagueData)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
            return;
        }

        // Places the score below the lower league's upper limit by its penalty; e.g. upper limit
        // 999 and rankDownScorePenarty 50 give 949, and the gauge continues downward from there.
        _currentLeagueScore = (float)(_leagueData.scoreUpperLimit - _leagueData.rankDownScorePenarty);

        // 次のリーグアイコンを取得
        if (null != _nextLeagueIcon.iconImage)
        {
            _nextLeagueIcon.iconImage.sprite = getGpLeagueIcon(_leagueData);
        }
        setLeagueName(_leagueData, _nextLeagueIcon.nameText);

        // リーグスコアゲージを初期化
        uint requiredLeagueScore = _leagueData.requiredScore;
        if (null != _scoreTargetPointText)
        {
            _scoreTargetPointText.text = null;
            _scoreTargetPointText.text = _scoreTargetPointI2SCnv.convert((int)requiredLeagueScore);
        }
        // RANK_DOWN_DEFAULT_SCORE_BAR_RATIO is likewise only safeDivide's fallback.
        setLeagueScore(requiredLeagueScore, RANK_DOWN_DEFAULT_SCORE_BAR_RATIO);

        // ランクダウン演出のトリガーを引く
        if (null != _nextLeagueIcon.animator)
        {
            _nextLeagueIcon.animator.SetTrigger(RANKDOWN_TRIGGER);
        }
        UIUtility.setActive(_rankDownTextAnimator, true);

        // 前のリーグアイコンを非表示にする
        UIUtility.setActive(_leagueIcon.animator, false);

        _timeCount = SingletonBase<DefineManager>.getInstance()
                .inetBattleDef.resultRankChangeDuration;

        _didRankChangeEffect = true;

        // ランクダウン用に音を変更
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        soundManager.stopBGM(0.5f);
        _rankChangeJingleId = SingletonBaseWithGameObject<SoundManager>.getInstance().play(RANKDOWN_JINGLE);
    }

    FsmSystem.ACTION execRankUpDown(FsmSystem fsm)
    {
        // Shared by both rank states: timer expiry resumes the gauge from the new league's
        // starting score, while input skips to the final display.
        _timeCount -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (0.0f >= _timeCount)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
        }

        if (UIUtility.isInputAny())
        {
            playSubmitSE();
            // ジェム演出前の待ちに進む
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
        }

        return FsmSystem.ACTION.END;
    }

    void exitRankUpDown(FsmSystem fsm)
    {
        // ランクアップ用SEの停止とBGMの再開
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        // Stops the jingle started by whichever rank entry ran and brings the BGM back.
        soundManager.stop(_rankChangeJingleId);
        _rankChangeJingleId = SoundManager.INVALID_ID;

        soundManager.restartBGM();
    }

    /// <summary>
    /// ギア入手前の「一つ進む」待ち
    /// </summary>
    void entryWaitForDispGem(FsmSystem fsm)
    {
        // 演出で表示されるボーナスの合計を表示する
        int sumBonusScore = 0;
        // Summed over every buffered entry, not only those shown, so skipping still shows the full
        // total; it equals _totalBonusLeagueScore when nothing was skipped.
        for (int i = 0; i < _bonusNumber; i++)
        {
            sumBonusScore += _bonusPenaltyBuf[i].bonusPoint;
        }
        if (null != _totalGotScoreText)
        {
            _totalGotScoreText.text = _totalGotScoreI2SCnv.addPlusSignConvert(sumBonusScore);
        }

        // Jumps to the saved post-battle score wherever the animation stopped.
        _currentLeagueScore = (float)SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.gpLeagueScore;

        // 演出用次リーグ画面で止まってしまっているかどうかの確認
        if ((_currentLeagueScore < (float)(_leagueData.scoreUpperLimit - _leagueData.requiredScore)) && !_didRankChangeEffect)
        {
            entryRankDown(fsm);
        }
        else if ((_currentLeagueScore > (float)(_leagueData.scoreUpperLimit)) && !_didRankChangeEffect)
        {
            entryRankUp(fsm);
        }

        // リーグスコアゲージの表示は正しくないため、演出後の位置に調整しておく
        uint requiredLeagueScore = _leagueData.requiredScore;
        // Redraws the gauge from _currentLeagueScore as it now stands.
        setLeagueScore(requiredLeagueScore, 1.0f);
        GPLeagueDataTable.GPLeagueData topLeagueData = SingletonBase<LeagueManager>.getInstance().getGpTopLeague();
        // The top league is excluded; the marker shows only when exactly one point short of
        // scoreUpperLimit, e.g. 1499 with an upper limit of 1500.
        if (topLeagueData != null
            && _leagueData != topLeagueData
            && (_leagueData.scoreUpperLimit - _currentLeagueScore) == DISP_LEAGUE_RECOMMEND_TEXT_THRESHOLD)
        {
            if (null != _leagueRecommendObj)
            {
                _leagueRecommendObj.SetActive(true);
            }
        }
    }

    FsmSystem.ACTION execWaitForDispGem(FsmSystem fsm)
    {
        // Waits for input; gem entries still unplayed (_gemBonusNumber above
        // _currentGemBonusIndex) lead to the gem display, otherwise to the return selection.
        if (UIUtility.isInputAny())
        {
            playSubmitSE();
            // ギア演出を行う、もしくはリザルトを終了する
            if (_gemBonusNumber > _currentGemBonusIndex)
            {
                fsm.setState(STATE.DISP_GEM_COUNT_VIEW);
            }
            else
            {
                fsm.setState(STATE.RETURN_SELECT);
            }
        }

        return FsmSystem.ACTION.END;
    }

    void exitWaitForDispGem(FsmSystem fsm)
    {
        // Runs on either path out of the wait and hides all league UI, including both rank-change
        // displays, before the gem or return states start.
        UIUtility.setActive(_rankUpTextAnimator, false);
        UIUtility.setActive(_rankDownTextAnimator, false);
        if (null != _rankUpDispRoot)
        {
            _rankUpDispRoot.SetActive(false);
        }
        if (null != _rankDownDispRoot)
        {
            _rankDownDispRoot.SetActive(false);
        }

        // スコア表示関連の表示を消す
        UIUtility.setActive(_scoreRootAnimator, false);
        UIUtility.setActive(_totalGotScoreAnimator, false);
        UIUtility.setActive(_leagueIcon.animator, false);
        UIUtility.setActive(_nextLeagueIcon.animator, false);

        if (null != _leagueRecommendObj)
        {
            _leagueRecommendObj.SetActive(false);
        }
    }
    #endregion

    #region GemBonus

    /// <summary>
    /// Fills _gemBonusBuf with each nonzero gem bonus in the order participation, victory, streak,
    /// defeat, advancing _currentGemBonusIndex as a write cursor.
    /// </summary>
    protected override void setGemBonus( LeagueDataTable.LeagueData leagueData = null )
    {
        // 獲得したメダルのボーナス値を取得する
        MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus
            = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.gemsBonus;
        // 対戦参加ボーナス
        if (0 != gemsBonus.participateInMultiBattleBonus)
        {
            // 対戦報酬ではリザルト表示の文言は対戦結果で、アイテム付きの文字列ではなくなっているので、ここで付与する。
            string backScene = SingletonBaseWithGameObject<GameSceneManager>.getInstance().mainSceneName;
            // The participation entry is added only when the current main scene name is a key of
            // BONUS_BATTLE, whose value gives its text id, so an unlisted scene drops the entry
            // even with a nonzero bonus.
            if( AbstractResultUIBase.BONUS_PENALTY_TEXT.BONUS_BATTLE.Contains( backScene ) ) {
                _gemBonusBuf[_currentGemBonusIndex].bonusText
                    = getBonusText( (int)AbstractResultUIBase.BONUS_PENALTY_TEXT.BONUS_BATTLE[ backScene ], null );
                _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.participateInMultiBattleBonus;
                _currentGemBonusIndex++;
            }
        }

        // 勝利ボーナス
        if (0 != gemsBonus.victoryBonus)
        {
            _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText((int)GP_LEAGUE_BONUS_PENALTY_TEXT.BONUS_WIN, null);
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.victoryBonus;
            _currentGemBonusIndex++;
        }
        // 連続ボーナス
        if (0 != gemsBonus.winningStreakBonus)
        {
            _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText(272, null);
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.winningStreakBonus;
            _currentGemBonusIndex++;
        }
        // 敗北ボーナス
        if (0 != gemsBonus.defeatBonus)
        {
            _gemBonusBuf[_currentGemBonusIndex].bonusText = getBonusText((int)GP_LEAGUE_BONUS_PENALTY_TEXT.PENALTY_DEFEAT, null);
            _gemBonusBuf[_currentGemBonusIndex].bonusPoint = (int)gemsBonus.defeatBonus;
            _currentGemBonusIndex++;
        }
    }

    /// <summary>
    /// リーグボーナスのセット
    /// </summary>
    void setLeagueBonus()
    {
        // No league data means no league entries, so _bonusNumber ends at zero.
        if (null == _leagueData)
        {
            return;
        }

        // 獲得したリーグスコアボーナス値を取得する
        MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus gpLeagueScoreBonus
            = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.gpLeagueScoreBonus;

        // 勝利ボーナス
        if (0 != gpLeagueScoreBonus.victoryBonus)
        {
            // Entries go in the order victory, streak, rank up, each only when nonzero, stored as
            // positive points.
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText((int)GP_LEAGUE_BONUS_PENALTY_TEXT.BONUS_WIN, null);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)gpLeagueScoreBonus.victoryBonus;
            _currentBonusIndex++;
        }

        // 連続ボーナス
        if (0 != gpLeagueScoreBonus.winningStreakBonus)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(272, null);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)gpLeagueScoreBonus.winningStreakBonus;
            _currentBonusIndex++;
        }

        // ランクアップボーナス
        if (0 != gpLeagueScoreBonus.rankUpBonus)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText((int)GP_LEAGUE_BONUS_PENALTY_TEXT.BONUS_RANK_UP, null);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)gpLeagueScoreBonus.rankUpBonus;
            _currentBonusIndex++;
        }


    }

    /// <summary>
    /// リーグペナルティのセット
    /// </summary>
    void setLeaguePenalty()
    {
        if (null == _leagueData)
        {
            return;
        }

        // 獲得したリーグスコアペナルティ値を取得する
        MoveSceneParam.MultiBattleScoreParam.GPLeagueScorePenarty gpLeagueScorePenarty
            = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.gpLeagueScorePenarty;

        // 敗北ペナルティ
        if (0 != gpLeagueScorePenarty.defeatPenarty)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText((int)GP_LEAGUE_BONUS_PENALTY_TEXT.PENALTY_DEFEAT, null);
            // Penalties are stored negated, e.g. a defeatPenarty of 20 becomes -20, so they reduce
            // the total and display as decreases.
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = -1 * (int)gpLeagueScorePenarty.defeatPenarty;
            _currentBonusIndex++;
        }

        // ランクダウンペナルティ
        if (0 != gpLeagueScorePenarty.rankDownPenarty)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText((int)GP_LEAGUE_BONUS_PENALTY_TEXT.PENALTY_RANK_DOWN, null);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = -1 * (int)gpLeagueScorePenarty.rankDownPenarty;
            _currentBonusIndex++;
        }

    }

    /// <summary>
    /// リーグ名称を補正込みで表示
    /// </summary>
    void setLeagueName( GPLeagueDataTable.GPLeagueData leagueData, uGUITextCustom targetText ) {
        
        // Nothing is written when either argument is null, leaving the previous name on screen.
        if ((null == targetText) || (null == leagueData))
        {
            return;
        }

        LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
        LocaleDataTable locale = localeMng.tbl;

        // リーグ名称"アイアン"
        // 表示先では英語の場合delセルが参照されて空になるので、一回ローカライズすることで対応
        string gradeText = locale.getLocaleDataVal(leagueData.gradeLocaleKey);
        LocaleUtility.LeagueNameReplaceProc gradeReplaceProc = new LocaleUtility.LeagueNameReplaceProc(leagueData.nameLocaleKey);
        // リーグ名称をリプレイスで置き換える
        gradeText = gradeReplaceProc.replace(gradeText, locale);
        targetText.text = gradeText;
    }

    /// <summary>
    /// リーグスコアの値を格納し、表示する
    /// </summary>
    void setLeagueScore( float targetLeagueScore, float defaultValue) {
        // Progress within the band comes from _currentLeagueScore, not from the parameter: e.g.
        // upper limit 1500, requiredScore 500 and score 1250 give 250, a fill of 0.5 and the text
        // 250. Progress is not clamped here, and defaultValue is handed to safeDivide as its
        // fallback.
        float convertLeagueScore = _currentLeagueScore - (float)(_leagueData.scoreUpperLimit - _leagueData.requiredScore);
        float value = MathUtility.safeDivide(convertLeagueScore, targetLeagueScore, defaultValue);

        if (null != _scoreCurrentText)
        {
            _scoreCurrentText.text = null;
            _scoreCurrentText.text = _scoreCurrentI2SCnv.convert(Mathf.FloorToInt(convertLeagueScore));
        }

        // リーグゲージの進捗状況を更新
        if (null != _scoreCurrentImage)
        {
            _scoreCurrentImage.fillAmount = value;
        }
    }
    #endregion

    /// <summary>
    /// 現在のリーグスコアから所属するリーグデータを探し出す
    /// </summary>
    /// <param name="score"></param>
    /// <returns></returns>
    GPLeagueDataTable.GPLeagueData findByLeagueScore(uint score)
    {
        // Callers must handle a null result, as entryLeagueScoreCountView and the rank entries do.
        return SingletonBase<LeagueManager>.getInstance().findGpLeagueByScore(score);
    }
}
