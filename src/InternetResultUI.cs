/*
 * Runs the online-match result screen as a state machine that advances once per frame. It first
 * builds a list of league score bonuses and penalties and shows them one at a time with a running
 * total. It then animates the league score bar from the pre-match score toward the saved score,
 * and switches to rank-up or rank-down effects when the bar leaves the current league's range.
 * After the league part, control passes to the gem states and then to the return-select state,
 * where rematch and navigation are accepted. Any input during the league animation jumps to a wait
 * state that snaps the total and score to their final values. The current league data, the float
 * score being animated and the bonus cursor are shared fields carried between states, so the
 * states depend on the order set up in initState.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//---------------------------------------------------------
// ネット対戦時の結果表示UI
//---------------------------------------------------------
public class InternetResultUI : ResultUI
{
    /// <summary>
    /// Locale ids for dialog texts, passed to UIUtility.getLocaleString.
    /// </summary>
    private struct MESSAGE
    {
        public const int DIALOG_FORCE_EXIT_ROOM = 200;
    }
    /// <summary>
    /// Locale id of the text that showErrorDialog opens with.
    /// </summary>
    public const int ERROR_RETURN_MENU = 119;
    /// <summary>
    /// Serializable so the inspector can assign the animator, icon and name text of one league
    /// badge. One instance is used for the current league and one for the league reached after a
    /// rank change.
    /// </summary>
    [Serializable]
    private struct LeagueIconComponent
    {
        public Animator animator;
        public Image iconImage;
        public uGUITextCustom nameText;
        public LeagueIconComponent(Animator animator, Image iconImage, uGUITextCustom nameText)
        {
            this.animator = animator;
            this.iconImage = iconImage;
            this.nameText = nameText;
        }
    }
    /// <summary>
    /// Holds the ids that _fsm.add returns in initState for the league-specific states. Despite the
    /// constant-like names, they are assigned at runtime and depend on the order of the add calls.
    /// </summary>
    private struct InetState
    {
        public int DISP_LEAGUE_SCORE_COUNT_VIEW;
        public int PRE_LEAGUE_SCORE_BONUS;
        public int LEAGUE_SCORE_BONUS;
        public int LEAGUE_SCORE_CHANGE;
        public int RANK_UP;
        public int RANK_DOWN;
        public int WAIT_FOR_DISP_GEM;
    }
    private InetState INET_STATE;
    /// <summary>
    /// entryWaitForDispGem shows the league recommendation only when the score is exactly this many
    /// points below the league's upper border, e.g. border 500 and score 499.
    /// </summary>
    private const int DISP_LEAGUE_RECOMMEND_TEXT_THRESHOLD = 1;
    /// <summary>
    /// Fallback ratio passed to safeDivide when entryRankUp redraws the bar; the next constant
    /// plays the same role for entryRankDown.
    /// </summary>
    private const float RANK_UP_DEFAULT_SCORE_BAR_RATIO = 0.3f;
    private const float RANK_DOWN_DEFAULT_SCORE_BAR_RATIO = 0.7f;
    private const string RANKUP_JINGLE = "SE_jingle_16";
    private const string RANKDOWN_JINGLE = "SE_jingle_17";

    [SerializeField]
    private InternetResultSceneBase _netScene;
    [SerializeField]
    private NotificationDialog _errorDialog;
    [SerializeField]
    private NotificationDialog _exitRoomMessage;
    [SerializeField]
    private Animator _scoreRootAnimator;
    [SerializeField]
    private Animator _rankUpTextAnimator;
    [SerializeField]
    private Animator _rankDownTextAnimator;
    //ボーナス用UIコンポーネント
    [SerializeField]
    private BonusTextComponent[] _scoreBonusTexts;
    [SerializeField]
    private uGUITextCustom _scoreCurrentText;
    [SerializeField]
    private Image _scoreCurrentImage;
    [SerializeField]
    private uGUITextCustom _scoreTargetPointText;
    [SerializeField]
    private GameObject _scoreBonusTextBar;
    [SerializeField]
    private GameObject _rankUpDispRoot;
    [SerializeField]
    private GameObject _rankDownDispRoot;
    [SerializeField]
    private Animator _totalGotScoreAnimator;
    [SerializeField]
    private uGUITextCustom _totalGotScoreText;
    [SerializeField]
    private GameObject _leagueRecommendObj;
    /// <summary>
    /// Precomputed hashes of the trigger names that the rank-up and rank-down states fire on
    /// _nextLeagueIcon.animator.
    /// </summary>
    private static readonly int RANKUP_TRIGGER = Animator.StringToHash("RankUp");
    private static readonly int RANKDOWN_TRIGGER = Animator.StringToHash("RankDown");

    //リーグ情報コンポーネント
    [SerializeField]
    private LeagueIconComponent _leagueIcon = new LeagueIconComponent();
    /// <summary>
    /// Badge for the league entered after a rank change; entryRankUp and entryRankDown fill its
    /// icon and name.
    /// </summary>
    [SerializeField]
    private LeagueIconComponent _nextLeagueIcon = new LeagueIconComponent();
    //ボーナス情報バッファ
    private BonusPenalty[] _bonusPenaltyBuf = new BonusPenalty[11];
    /// <summary>
    /// League whose range the animated score currently sits in; rank changes replace it.
    /// setLeagueScore reads it, so it must be set before any bar update.
    /// </summary>
    private LeagueDataTable.LeagueData _leagueData;
    /// <summary>
    /// Number of entries that setLeagueBonus and setLeaguePenalty wrote into _bonusPenaltyBuf, at
    /// most eight of its eleven slots.
    /// </summary>
    private int _bonusNumber;
    /// <summary>
    /// Serves as the write cursor while the buffer is filled, then as the index of the bonus on
    /// screen. execLeagueScoreBonus advances it.
    /// </summary>
    private int _currentBonusIndex;
    /// <summary>
    /// Running sum of the bonus points shown so far; when it is zero, entryLeagueScoreChange skips
    /// the bar animation.
    /// </summary>
    private int _totalBonusLeagueScore;
    /// <summary>
    /// Score shown on the bar, in the same absolute units as the saved league score, not relative
    /// to the league. It is a float so the fractional per-frame steps accumulate.
    /// </summary>
    private float _currentLeagueScore;
    /// <summary>
    /// Set by entryRankUp or entryRankDown so that entryWaitForDispGem does not play a rank-change
    /// effect a second time.
    /// </summary>
    private bool _didRankChangeEffect;
    //昇格・降格効果音用ジングルSE
    private int _rankChangeJingleId = SoundManager.INVALID_ID;

    //---------------------------------------------------------
    // public function
    //---------------------------------------------------------
    // 再戦する
    public override void rematch()
    {
        // Navigation requests are ignored until the machine reaches the return-select state, so
        // input during the result animations cannot leave the screen.
        if (scene == null || _fsm.isState(STATE.RETURN_SELECT) == false)
        {
            return;
        }
        scene.rematch();
    }

    // セットアップへ戻る
    public override void backToSetup()
    {
        // Same return-select guard as rematch.
        if (scene == null || _fsm.isState(STATE.RETURN_SELECT) == false)
        {
            return;
        }
        scene.backToSetup();
    }

    // トップへ戻る
    public override void backToTop()
    {
        // Same return-select guard as rematch.
        if (scene == null || _fsm.isState(STATE.RETURN_SELECT) == false)
        {
            return;
        }
        scene.backToTop();
    }

    // 予期せぬエラーダイアログを表示する
    public void showErrorDialog(NotificationDialog.OnClose onClose = null)
    {
        if (_errorDialog == null)
        {
            return;
        }
        // The callback is replaced on every call, so passing null clears a callback set by an
        // earlier call.
        _errorDialog.onClose = onClose;
        _errorDialog.open(UIUtility.getLocaleString(ERROR_RETURN_MENU, SingletonBase<LocaleManager>.getInstance()));
    }

    // 強制退室ダイアログを表示する
    public void showExitRoomMessage()
    {
        // Opens only when the dialog is not already open, so repeated force-exit notices do not
        // reopen it.
        if (_exitRoomMessage != null && _exitRoomMessage.isOpen == false)
        {
            _exitRoomMessage.open(UIUtility.getLocaleString(MESSAGE.DIALOG_FORCE_EXIT_ROOM, SingletonBase<LocaleManager>.getInstance()));
        }
    }

    // 強制退室ダイアログを表示中なら閉じる
    public void closeExitRoomMessage()
    {
        if (_exitRoomMessage != null && _exitRoomMessage.isOpen == true)
        {
            _exitRoomMessage.close();
        }
    }

    //---------------------------------------------------------
    // private function
    //---------------------------------------------------------
    // ステート初期化
    protected override void initState()
    {
        //一旦作ってから、代入していく
        _fsm.init(15);
        // Each add returns the id stored in STATE or INET_STATE. The fifteen states added here
        // match the count given to init. The league states sit between INIT_BONUS and the gem
        // states.
        STATE.WAIT = _fsm.add(new FsmState("wait", null, null, null));
        STATE.INIT_BONUS = _fsm.add(new FsmState("initBonus", entryInitBonus, null, null));
        INET_STATE.DISP_LEAGUE_SCORE_COUNT_VIEW = _fsm.add(new FsmState("dispLeagueScoreCountView", entryLeagueScoreCountView, null, null));
        INET_STATE.PRE_LEAGUE_SCORE_BONUS = _fsm.add(new FsmState("preLeagueScoreBonus", entryPreLeagueScoreBonus, null, null));
        INET_STATE.LEAGUE_SCORE_BONUS = _fsm.add(new FsmState("LeagueScoreBonus", entryLeagueScoreBonus, execLeagueScoreBonus, exitLeagueScoreBonus));
        INET_STATE.LEAGUE_SCORE_CHANGE = _fsm.add(new FsmState("LeagueScoreChange", entryLeagueScoreChange, execLeagueScoreChange, exitLeagueScoreChange));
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

    //---------------------------------------------------------
    // MonoBehavior method
    //---------------------------------------------------------
    private void Update()
    {
        // The state machine is advanced once per frame here. execLeagueScoreChange moves the score
        // one step per call, so the bar animation length is counted in frames.
        _fsm.execute();
    }

    //---------------------------------------------------------
    // StateMachine
    //---------------------------------------------------------
    //ボーナス初期化
    protected override void entryInitBonus(FsmSystem fsm)
    {
        //ここでは、ポイント・テキストを作成するだけ
        _currentLeagueScore = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.beforeLeagueScore;
        // The league is looked up from the floored pre-match score. If none is found, the rest of
        // this method is skipped and no next state is chosen.
        LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
        uint score = (uint)Mathf.FloorToInt(_currentLeagueScore);
        _leagueData = leagueManager.findStdLeagueByScore(score);
        if (_leagueData == null)
        {
            return;
        }
        if (_maskRoot != null)
        {
            _maskRoot.SetActive(true);
        }
        //■リーグスコア
        _currentBonusIndex = 0;
        // Both setters append to _bonusPenaltyBuf through _currentBonusIndex, bonuses first and
        // then penalties, so afterwards the cursor equals the entry count. For example, a victory
        // bonus of 20 and a booby penalty of 5 give entries +20 and -5, and _bonusNumber 2.
        setLeagueBonus();
        setLeaguePenalty();
        _bonusNumber = _currentBonusIndex;
        //■ジェム
        _currentBonusIndex = 0;
        // The gem cursor is reset before filling and again afterwards, so both display loops start
        // from their first entry.
        _currentGemBonusIndex = 0;
        setGemBonus(_leagueData);
        _gemBonusNumber = _currentGemBonusIndex;
        //ステート移行
        _currentGemBonusIndex = 0;
        // Picks the first phase that has entries: league score, then gems, otherwise straight to
        // return select.
        if (_bonusNumber != 0)
        {
            _fsm.setState(INET_STATE.DISP_LEAGUE_SCORE_COUNT_VIEW);
        }
        else if (_gemBonusNumber != 0)
        {
            _fsm.setState(STATE.DISP_GEM_COUNT_VIEW);
        }
        else
        {
            _fsm.setState(STATE.RETURN_SELECT);
        }
    }
    //リーグスコアカウントビュー
    private void entryLeagueScoreCountView(FsmSystem fsm)
    {
        // Without league data the bar cannot be drawn, so the whole result display is skipped.
        if (_leagueData == null)
        {
            fsm.setState(STATE.RETURN_SELECT);
            return;
        }
        UIUtility.setActive(_scoreRootAnimator, true);
        UIUtility.setActive(_totalGotScoreAnimator, true);
        UIUtility.setActive(_leagueIcon.animator, true);
        //ここで、ボーナス文言を登録する
        if (_scoreBonusTexts != null && _scoreBonusTexts.isValidIndex(_currentDispBonusTextIdx))
        {
            // The bonus text slots are used as a ring. The first bonus text is written into the
            // current slot and the ring index moves on, so entryLeagueScoreBonus starts on the
            // next slot.
            var bonusComponent = _scoreBonusTexts[_currentDispBonusTextIdx];
            if (bonusComponent.bonusText != null)
            {
                bonusComponent.bonusText.setStringDirectly(_bonusPenaltyBuf[_currentBonusIndex].bonusText);
            }
            int bonusTextNum = _scoreBonusTexts.Length;
            if (bonusTextNum > 0)
            {
                _currentDispBonusTextIdx = (_currentDispBonusTextIdx + 1) % bonusTextNum;
            }
        }
        //アイコン設定
        if (_leagueIcon.iconImage != null)
        {
            _leagueIcon.iconImage.sprite = _netScene.getLeagueIcon(_leagueData);
        }
        //テキスト設定
        setLeagueName(_leagueData, _leagueIcon.nameText);
        // The running total starts at zero and the bar shows the pre-match score, with 0 as the
        // fallback ratio for safeDivide.
        _totalBonusLeagueScore = 0;
        if (_totalGotScoreText != null)
        {
            _totalGotScoreText.text = getAddSignNumeric(_totalBonusLeagueScore);
        }
        uint necessaryScore = _leagueData.necessaryScore;
        if (_scoreTargetPointText != null)
        {
            _scoreTargetPointText.text = necessaryScore.ToString();
        }
        setLeagueScore(necessaryScore, 0f);

        fsm.setState(INET_STATE.PRE_LEAGUE_SCORE_BONUS);
    }
    /// <summary>
    /// ボーナス前
    /// ボーナスのカウントアップを延々と繰り返す。
    /// </summary>
    /// <param name="fsm"></param>
    private void entryPreLeagueScoreBonus(FsmSystem fsm)
    {
        // Acts as the loop head. While entries remain, it enters the bonus state, which returns
        // here after each timer; once all entries are shown, it moves to the score bar animation.
        if (_bonusNumber > _currentBonusIndex)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_BONUS);
            return;
        }
        fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
    }

    //リーグボーナス
    private void entryLeagueScoreBonus(FsmSystem fsm)
    {
        // If the index falls outside the eleven buffer slots, the league bar is skipped and the
        // gem phase starts.
        if (!_bonusPenaltyBuf.isValidIndex(_currentBonusIndex))
        {
            fsm.setState(STATE.DISP_GEM_COUNT_VIEW);
            return;
        }
        //効果音
        bonusTextEmphasis(_totalGotScoreAnimator);
        //加算ポイント
        int bonusPoint = _bonusPenaltyBuf[_currentBonusIndex].bonusPoint;
        // Shows this entry's text and signed points in the current ring slot and activates its
        // animator.
        if (_scoreBonusTexts != null && _scoreBonusTexts.isValidIndex(_currentDispBonusTextIdx))
        {
            var bonusComponent = _scoreBonusTexts[_currentDispBonusTextIdx];
            if (bonusComponent.animator != null)
            {
                UIUtility.setActive(bonusComponent.animator, true);
            }
            if (bonusComponent.bonusText != null)
            {
                bonusComponent.bonusText.setStringDirectly(_bonusPenaltyBuf[_currentBonusIndex].bonusText);
            }
            if (bonusComponent.pointText != null)
            {
                bonusComponent.pointText.text = getAddSignNumeric(bonusPoint);
            }
        }
        //合計ポイントを更新
        _totalBonusLeagueScore += bonusPoint;
        if (_totalGotScoreText != null)
        {
            _totalGotScoreText.text = getAddSignNumeric(_totalBonusLeagueScore);
        }

        // Each entry stays on screen for this interval before execLeagueScoreBonus moves on.
        _timeCount = SingletonBase<DefineManager>.getInstance().inetBattleDef.resultBonusDispInterval;
    }

    private FsmSystem.ACTION execLeagueScoreBonus(FsmSystem fsm)
    {
        // Counts down by the frame delta. When it runs out, the cursor advances and control
        // returns to the loop head for the next entry.
        _timeCount -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (_timeCount <= 0f)
        {
            ++_currentBonusIndex;
            fsm.setState(INET_STATE.PRE_LEAGUE_SCORE_BONUS);
            return FsmSystem.ACTION.END;
        }
        // Input skips the remaining bonuses and the bar animation; entryWaitForDispGem then
        // recomputes the full total and the final score.
        if (UIUtility.isInputAny())
        {
            playSubmitSE();
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
        }
        return FsmSystem.ACTION.END;
    }

    private void exitLeagueScoreBonus(FsmSystem fsm)
    {
        // Hides the slot just used and moves the ring on, so consecutive bonuses cycle through the
        // available slots.
        if (_scoreBonusTexts != null && _scoreBonusTexts.isValidIndex(_currentDispBonusTextIdx))
        {
            var bonusComponent = _scoreBonusTexts[_currentDispBonusTextIdx];
            UIUtility.setActive(bonusComponent.animator, false);
            _currentDispBonusTextIdx = (_currentDispBonusTextIdx + 1) % _scoreBonusTexts.Length;
        }
    }

    private void entryLeagueScoreChange(FsmSystem fsm)
    {
        // With a net bonus of zero the bar does not move, so the league wait state is skipped as
        // well.
        if (_totalBonusLeagueScore == 0)
        {
            fsm.setState(STATE.DISP_GEM_COUNT_VIEW);
            return;
        }
        // The target is the saved post-match score and the start is the pre-match score; if they
        // are equal there is nothing to animate.
        float targetScore = (float)SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.leagueScore;
        float fromScore = (float)SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.beforeLeagueScore;
        if (targetScore == fromScore)
        {
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
            return;
        }
        // The difference is split into thirty equal steps, one per exec call; e.g. 100 to 160
        // moves 2 points per frame. Re-entering after a rank change recomputes the step from the
        // same two scores, so the speed stays the same.
        _addScoreAmount = (targetScore - fromScore) / 30f;
        // The sound started here is stopped in exitLeagueScoreChange, which also runs when leaving
        // for a rank change; re-entry starts it again.
        _seId = SingletonBaseWithGameObject<SoundManager>.getInstance().play("SE_sys_cmn_25", -1f);
    }

    private FsmSystem.ACTION execLeagueScoreChange(FsmSystem fsm)
    {
        if (UIUtility.isInputAny())
        {
            playSubmitSE();
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
            return FsmSystem.ACTION.END;
        }
        // Stepping past the saved score in the direction of travel, or below zero, snaps the score
        // to the saved value and marks the animation as finished.
        _currentLeagueScore += _addScoreAmount;
        bool isStopping = false;
        if ((_addScoreAmount > 0 && _currentLeagueScore >= SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.leagueScore) ||
             (_addScoreAmount < 0 && _currentLeagueScore <= SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.leagueScore) ||
             _currentLeagueScore < 0)
        {
            _currentLeagueScore = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.leagueScore;
            isStopping = true;
        }
        uint necessaryScore = _leagueData.necessaryScore;
        // The league covers the absolute range from scoreBorder minus necessaryScore up to
        // scoreBorder. With border 500 and necessary 200 that range is 300 to 500, so a score of
        // 450 is 150 into the league; above 200 means rank up, and below 0 means rank down.
        float score = _currentLeagueScore - (float)(_leagueData.scoreBorder - necessaryScore);
        int value = Mathf.FloorToInt(score);
        bool isUpper = false;
        bool isLower = false;
        if (value > (int)necessaryScore)
        {
            isUpper = true;
            value = (int)necessaryScore;
        }
        else if (value < 0)
        {
            isLower = true;
            value = 0;
        }
        // The bar is redrawn before any transition, with 1 as the fallback ratio.
        setLeagueScore(necessaryScore, 1f);
        // Rank changes are checked before the finished flag, so a final step that crosses a border
        // still plays the rank effect.
        if (isUpper)
        {
            fsm.setState(INET_STATE.RANK_UP);
            return FsmSystem.ACTION.END;
        }
        if (isLower)
        {
            fsm.setState(INET_STATE.RANK_DOWN);
            return FsmSystem.ACTION.END;
        }
        if (isStopping)
        {
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
            return FsmSystem.ACTION.END;
        }
        return FsmSystem.ACTION.END;
    }

    private void exitLeagueScoreChange(FsmSystem fsm)
    {
        // Stops the counting sound and clears its id on every exit from this state.
        SingletonBaseWithGameObject<SoundManager>.getInstance().stop(_seId, 0);
        _seId = SoundManager.INVALID_ID;
    }
    //昇格：スコアバー部分を変えて、文言とアイコンを変更し、最低スコアを表示する
    private void entryRankUp(FsmSystem fsm)
    {
        // Swaps the bonus text bar for the rank-up panel.
        if (_scoreBonusTextBar != null)
        {
            _scoreBonusTextBar.SetActive(false);
        }
        if (_rankUpDispRoot != null)
        {
            _rankUpDispRoot.SetActive(true);
        }
        LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
        // The score has already crossed the old border, so this lookup yields the new league. If
        // none is found, the score animation resumes instead.
        uint score = (uint)Mathf.FloorToInt(_currentLeagueScore);
        _leagueData = leagueManager.findStdLeagueByScore(score);
        if (_leagueData == null)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
            return;
        }
        // The score restarts at the new league's lower bound plus its rank-up bonus, so the bar
        // shows rankUpScoreBonus points into the new range. Counting then resumes toward the saved
        // score.
        _currentLeagueScore = _leagueData.scoreBorder - _leagueData.necessaryScore + _leagueData.rankUpScoreBonus;
        if (_nextLeagueIcon.iconImage != null)
        {
            _nextLeagueIcon.iconImage.sprite = _netScene.getLeagueIcon(_leagueData);
        }
        setLeagueName(_leagueData, _nextLeagueIcon.nameText);
        uint necessaryScore = _leagueData.necessaryScore;
        if (_scoreTargetPointText != null)
        {
            _scoreTargetPointText.text = necessaryScore.ToString();
        }
        setLeagueScore(necessaryScore, RANK_UP_DEFAULT_SCORE_BAR_RATIO);
        if (_nextLeagueIcon.animator != null)
        {
            _nextLeagueIcon.animator.SetTrigger(RANKUP_TRIGGER);
        }
        // The old badge is hidden while the new badge plays its rank-up trigger and the rank-up
        // text appears.
        UIUtility.setActive(_rankUpTextAnimator, true);
        UIUtility.setActive(_leagueIcon.animator, false);
        //これでタイムしないと、ネットの待ちを超えてしまう
        _timeCount = SingletonBase<DefineManager>.getInstance().inetBattleDef.resultRankChangeDuration;
        //昇格（降格）したフラグを立てる
        _didRankChangeEffect = true;
        //昇格・降格SEの再生
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        // The BGM is stopped for the jingle. exitRankUpDown later stops the jingle and restarts
        // the BGM.
        soundManager.stopBGM(0.5f);
        _rankChangeJingleId = SingletonBaseWithGameObject<SoundManager>.getInstance().play(RANKUP_JINGLE, -1.0f);
    }
    //降格：スコアバー部分を変えて、文言とアイコンを変更し、最低スコアを表示する
    private void entryRankDown(FsmSystem fsm)
    {
        // Mirrors entryRankUp with the rank-down panel, trigger and jingle.
        if (_scoreBonusTextBar != null)
        {
            _scoreBonusTextBar.SetActive(false);
        }
        if (_rankDownDispRoot != null)
        {
            _rankDownDispRoot.SetActive(true);
        }
        LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
        uint score = (uint)Mathf.FloorToInt(_currentLeagueScore);
        _leagueData = leagueManager.findStdLeagueByScore(score);
        if (_leagueData == null)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
            return;
        }
        // The score restarts rankDownScorePenarty points below the lower league's border, and
        // counting then continues down from there toward the saved score.
        _currentLeagueScore = _leagueData.scoreBorder - _leagueData.rankDownScorePenarty;
        if (_nextLeagueIcon.iconImage != null)
        {
            _nextLeagueIcon.iconImage.sprite = _netScene.getLeagueIcon(_leagueData);
        }
        setLeagueName(_leagueData, _nextLeagueIcon.nameText);
        uint necessaryScore = _leagueData.necessaryScore;
        if (_scoreTargetPointText != null)
        {
            _scoreTargetPointText.text = necessaryScore.ToString();
        }
        setLeagueScore(necessaryScore, RANK_DOWN_DEFAULT_SCORE_BAR_RATIO);
        if (_nextLeagueIcon.animator != null)
        {
            _nextLeagueIcon.animator.SetTrigger(RANKDOWN_TRIGGER);
        }
        UIUtility.setActive(_rankDownTextAnimator, true);
        UIUtility.setActive(_leagueIcon.animator, false);
        //これでタイムしないと、ネットの待ちを超えてしまう
        _timeCount = SingletonBase<DefineManager>.getInstance().inetBattleDef.resultRankChangeDuration;
        //昇格（降格）したフラグを立てる
        _didRankChangeEffect = true;
        //昇格・降格SEの再生
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        soundManager.stopBGM(0.5f);
        _rankChangeJingleId = SingletonBaseWithGameObject<SoundManager>.getInstance().play(RANKDOWN_JINGLE, -1.0f);
    }
    //昇格・降格時のタイマー処理
    private FsmSystem.ACTION execRankUpDown(FsmSystem fsm)
    {
        // After resultRankChangeDuration the machine returns to the score change state. That state
        // resumes stepping and can trigger further rank changes.
        _timeCount -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (_timeCount <= 0f)
        {
            fsm.setState(INET_STATE.LEAGUE_SCORE_CHANGE);
        }
        // Input skips the rest of the league animation and goes straight to the final league view. This is
        // checked after the timer, so input wins when both happen in the same frame.
        if (UIUtility.isInputAny())
        {
            playSubmitSE();
            fsm.setState(INET_STATE.WAIT_FOR_DISP_GEM);
        }
        return FsmSystem.ACTION.END;
    }
    //昇格・降格終わり：BGM再開とジングルSEのストップ
    private void exitRankUpDown(FsmSystem fsm)
    {
        SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
        // Stops the rank jingle and restarts the BGM that the rank entry stopped.
        soundManager.stop(_rankChangeJingleId, -1.0f);
        _rankChangeJingleId = SoundManager.INVALID_ID;
        soundManager.restartBGM(-1.0f);
    }
    // 待機と表示挿げ替え
    private void entryWaitForDispGem(FsmSystem fsm)
    {
        // The total is recomputed from every entry because input may have skipped some of them.
        int total = 0;
        for (int i = 0; i < _bonusNumber; ++i)
        {
            total += _bonusPenaltyBuf[i].bonusPoint;
        }
        if (_totalGotScoreText != null)
        {
            _totalGotScoreText.text = getAddSignNumeric(total);
        }
        //ランクアップ・ダウンの時は、その処理に飛ばす
        _currentLeagueScore = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.leagueScore;
        // If input skipped the animation before a border crossing was shown, the rank entry is
        // called directly to switch league data, icon, score and jingle. These are plain calls,
        // not state changes, so the machine stays here waiting for input. _didRankChangeEffect
        // keeps a rank effect that already played from running again.
        if (_currentLeagueScore < _leagueData.scoreBorder - _leagueData.necessaryScore && !_didRankChangeEffect)
        {
            entryRankDown(fsm);
        }
        else if (_currentLeagueScore > _leagueData.scoreBorder && !_didRankChangeEffect)
        {
            entryRankUp(fsm);
        }
        uint necessaryScore = _leagueData.necessaryScore;
        // Draws the bar at its final value for whichever league is now current.
        setLeagueScore(necessaryScore, 1f);
        //トップリーグ以外で、昇格まで残りわずかならリーグ案内を表示する
        LeagueManager leagueManager = SingletonBase<LeagueManager>.getInstance();
        // The recommendation is skipped in the top league, where there is no further league to aim
        // for.
        LeagueDataTable.LeagueData stdTopLeague = leagueManager.getStdTopLeague();
        if (stdTopLeague != null && _leagueData != stdTopLeague)
        {
            if (_leagueData.scoreBorder - _currentLeagueScore == DISP_LEAGUE_RECOMMEND_TEXT_THRESHOLD && _leagueRecommendObj != null)
            {
                _leagueRecommendObj.SetActive(true);
            }
        }
    }

    private FsmSystem.ACTION execWaitForDispGem(FsmSystem fsm)
    {
        // Advances only on input: to the gem count view if gem entries remain, otherwise to return
        // select.
        if (UIUtility.isInputAny())
        {
            playSubmitSE();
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

    //待機終わり
    private void exitWaitForDispGem(FsmSystem fsm)
    {
        // Hides every league-phase element before the gem phase or return select starts.
        UIUtility.setActive(_rankUpTextAnimator, false);
        UIUtility.setActive(_rankDownTextAnimator, false);
        if (_rankUpDispRoot != null)
        {
            _rankUpDispRoot.SetActive(false);
        }
        if (_rankDownDispRoot != null)
        {
            _rankDownDispRoot.SetActive(false);
        }
        UIUtility.setActive(_scoreRootAnimator, false);
        UIUtility.setActive(_totalGotScoreAnimator, false);
        UIUtility.setActive(_leagueIcon.animator, false);
        UIUtility.setActive(_nextLeagueIcon.animator, false);
        if (_leagueRecommendObj != null)
        {
            _leagueRecommendObj.SetActive(false);
        }
    }
    // プレイヤー情報設定
    protected override void setPlayerInfo(ResultPlayerInfo playerInfo, MoveSceneParam.MultiplayParam.PlayerParam playerParam, int ranking, int playerNum)
    {
        if (playerInfo == null)
        {
            return;
        }
        // Passes the name's own language code so the player name is rendered with the matching
        // locale.
        playerInfo.setInfo(playerParam, ranking, playerNum, LocaleManager.toLanguageCode(playerParam.playerNameLang));
    }

    // 勝者名前設定
    protected override void setWinnerName(int winnerNum)
    {
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        // If winnerNum is out of range, an empty name with the current language code is used.
        string playerName = string.Empty;
        string languageCode = LocaleManager.getLanguageCode();
        if (gameSceneManager.param.multiplayParam.playerParams.isValidIndex(winnerNum))
        {
            var playerParam = gameSceneManager.param.multiplayParam.playerParams[winnerNum];
            playerName = playerParam.playerName;
            languageCode = LocaleManager.toLanguageCode(playerParam.playerNameLang);
        }
        UIUtility.setLocaleName(winnerName, winnerNum, playerName, languageCode, SingletonBase<LocaleManager>.getInstance());
    }
    //リーグボーナス設定
    private void setLeagueBonus()
    {
        if (_leagueData == null)
        {
            return;
        }
        // Each nonzero bonus kind appends one positive entry; the order of the checks here is the
        // display order.
        MoveSceneParam.MultiBattleScoreParam.LeagueScoreBonus bonus = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.leagueScoreBonus;
        // Only the first bonus text embeds the league name.
        var leagueNameProc = new LocaleUtility.ResultLeagueNameReplaceProc(_leagueData.leagueNameKey);
        if (bonus.victoryBonus != 0)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_1, leagueNameProc);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)bonus.victoryBonus;
            ++_currentBonusIndex;
        }
        if (bonus.dailyVictoryBonus != 0)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_2);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)bonus.dailyVictoryBonus;
            ++_currentBonusIndex;
        }
        if (bonus.winningStreakBonus != 0)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_3);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)bonus.winningStreakBonus;
            ++_currentBonusIndex;
        }
        if (bonus.giantKillingBonus != 0)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_4);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)bonus.giantKillingBonus;
            ++_currentBonusIndex;
        }
        if (bonus.roundWinCountBonus != 0)
        {
            // This text embeds the player's round win count.
            var winCountProc = new LocaleUtility.ResultWinCountReplaceProc(_myWinCount);
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_8, winCountProc);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = (int)bonus.roundWinCountBonus;
            ++_currentBonusIndex;
        }
    }
    //リーグボーナス：ペナルティ設定
    private void setLeaguePenalty()
    {
        if (_leagueData == null)
        {
            return;
        }
        MoveSceneParam.MultiBattleScoreParam.LeagueScorePenarty penalty = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiBattleScoreParam.leagueScorePenarty;
        // Penalties are stored as negative points, so the running total and the bar move down by
        // them.
        if (penalty.boobyPenarty != 0)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_5);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = -1 * (int)penalty.boobyPenarty;
            ++_currentBonusIndex;
        }
        if (penalty.giantKillingPenarty != 0)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_7);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = -1 * (int)penalty.giantKillingPenarty;
            ++_currentBonusIndex;
        }
        if (penalty.defeatPenartyOfAllRound != 0)
        {
            _bonusPenaltyBuf[_currentBonusIndex].bonusText = getBonusText(LocaleDataTable.ELEMENT.LR__SCORE_BONUS_6);
            _bonusPenaltyBuf[_currentBonusIndex].bonusPoint = -1 * (int)penalty.defeatPenartyOfAllRound;
            ++_currentBonusIndex;
        }
    }
    private void setLeagueName(LeagueDataTable.LeagueData leagueData, uGUITextCustom targetText)
    {
        if (targetText == null || leagueData == null)
        {
            return;
        }
        LocaleManager localeManager = SingletonBase<LocaleManager>.getInstance();
        LocaleDataTable localeDataTable = localeManager.tbl;
        // Reads the grade template for the league and fills in its name placeholder before setting
        // the text.
        string localeStr = localeDataTable.getLocaleDataVal(leagueData.leagueGradeKey);
        var leagueNameProc = new LocaleUtility.LeagueNameReplaceProc(leagueData.leagueNameKey);
        localeStr = leagueNameProc.replace(localeStr, localeDataTable);
        targetText.text = localeStr;
    }
    private void setLeagueScore(float targetLeagueScore, float defaultValue)
    {
        // Converts the absolute score into points within the current league, shows it floored, and
        // sets the fill as points over targetLeagueScore. For example, border 500, necessary 200
        // and score 450 give text 150 and fill 0.75; defaultValue is what safeDivide returns as
        // its fallback.
        float scroeForDisp = _currentLeagueScore - (float)(_leagueData.scoreBorder - _leagueData.necessaryScore);
        float ratio = MathUtility.safeDivide(scroeForDisp, targetLeagueScore, defaultValue);
        if (_scoreCurrentText != null)
        {
            _scoreCurrentText.text = Mathf.FloorToInt(scroeForDisp).ToString();
        }
        if (_scoreCurrentImage != null)
        {
            _scoreCurrentImage.fillAmount = ratio;
        }
    }
}
