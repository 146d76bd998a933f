/*
 * Base class for a battle HUD that drives the battle's on-screen elements: the animators for the
 * Ready, Go, rule, Hurry, draw and win texts, the minute and seconds-digit timer texts, the 3D
 * render image, the per-player cockpit panel, and the pause and confirmation dialogs. Almost every
 * public method checks whether its serialized reference is null and, if not, forwards the call to
 * it. A subclass must call init to store the player lists and controllers, and it implements the
 * pause flow and the winner-name logic. Pause handling can use setPauseDucking and
 * resetPauseDucking as a pair to lower and restore the listed sound categories. The dialog mode is
 * set through the public setters and read back by subclasses through dialogMode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text;

/**
 * バトルUI
 */
public abstract class AbstractBattleUIBase : AbstractUIBase
{
    /** ducking時のボリューム */
    private const float DUCKING_RATIO = 0.5f;
    /** ducking FadeTime */
    private const float DUCKING_FADE_TIME = 0.5f;
    /** ポーズ時にduckingするカテゴリ */
    private static readonly string[] DUCKING_CATEGORY_IN_PAUSE = new string[]{
        "bgm",
    };

    /** 3d描画用 */
    [SerializeField]
    private RawImage _render3d;
    /** タイマー表示テキスト 分 */
    [SerializeField]
    private Text _timerTextMinute;
    /** タイマー表示テキスト 秒 十の位 */
    [SerializeField]
    private Text _timerTextSecond_10;
    /** タイマー表示テキスト 秒 一の位 */
    [SerializeField]
    private Text _timerTextSecond_1;
    /** プレイヤーのUI */
    [SerializeField]
    protected AbstractCockpitPlayersUI _cockpitPlayersUI;
    /** ポーズUI */
    [SerializeField]
    private Dialog _pauseCanvas;
    /** 確認ダイアログ */
    [SerializeField]
    private Dialog _confirmationDialog;
    /** カスタム入力モジュール */
    [SerializeField]
    private CustomInputModule _inputModule;
    /** 自身のキャンバス */
    [SerializeField]
    private Canvas _canvas;
    /** ルール表示テキスト */
    [SerializeField]
    private LocaleString _battleRuleText;
    /** ウィナー名表示テキスト */
    [SerializeField]
    private uGUITextCustom _winnerText;
    /** cockpitアニメーション */
    [SerializeField]
    private Animator _cockpitAnimator;
    /** Ready文字アニメーション */
    [SerializeField]
    private Animator _readyTextAnimator;
    /** Go文字アニメーション */
    [SerializeField]
    private Animator _goTextAnimator;
    /** ルール文字アニメーション */
    [SerializeField]
    private Animator _battleRuleTextAnimator;
    /** Hurry文字アニメーション */
    [SerializeField]
    private Animator _hurryTextAnimator;
    /** 引き分け文字アニメーション */
    [SerializeField]
    private Animator _drawTextAnimator;
    /** 勝利文字アニメーション */
    [SerializeField]
    private Animator _winTextAnimator;

    /** プレイヤー操作用リファレンス */
    private PlayerController _playerController;
    /** カメラ操作用リファレンス */
    private BattleCameraController _cameraController;
    /** プレイヤーインデックスリスト */
    private int[] _playerIndices;
    /** ポーズ可能プレイヤー */
    private int[] _enablePausePlayers;

    /// <summary>
    /// Each buffer has capacity 1 and maximum capacity 1, so it holds exactly one character;
    /// appending a second character without clearing would throw ArgumentOutOfRangeException.
    /// </summary>
    private StringBuilder _timerStrBufMinute = new StringBuilder(1, 1);
    private StringBuilder _timerStrBufSec10 = new StringBuilder(1, 1);
    private StringBuilder _timerStrBufSec01 = new StringBuilder(1, 1);

    /** ダイアログステータス */
    private DIALOG_MODE _dialogMode = DIALOG_MODE.NONE;

    #region プロパティ

    /** 自身のキャンバス */
    protected Canvas canvas {
        get { return _canvas; }
    }

    /** 確認ダイアログが開いているか */
    protected bool isOpenConfirmationDialog {
        // Returns false when no dialog is assigned, so callers need no null check of their own.
        get { return (_confirmationDialog != null) && _confirmationDialog.isOpen; }
    }

    /** プレイヤーインデックスリスト */
    protected int[] playerIndices {
        // This is the same array that was passed to init, not a copy, and it stays null until init
        // runs.
        get { return _playerIndices; }
    }

    /** ポーズ可能プレイヤー */
    protected int[] enablePausePlayers {
        get { return _enablePausePlayers; }
    }

    /** カメラ操作用リファレンス */
    protected BattleCameraController cameraController {
        get { return _cameraController; }
    }

    /** プレイヤー操作用リファレンス */
    protected PlayerController playerController {
        get { return _playerController; }
    }
    
    /** ウィナー名表示テキスト */
    protected uGUITextCustom winnerText {
        get { return _winnerText; }
    }

    /** ダイアログステータス */
    protected DIALOG_MODE dialogMode {
        get { return _dialogMode; }
    }
    #endregion プロパティ

    /** コックピットアニメーション開始 */
    public void startCockpitAnimation()
    {
        startAnimation(_cockpitAnimator);
    }

    /** コックピットアニメーションリセット */
    public void resetCockpitAnimation()
    {
        resetAnimation(_cockpitAnimator);
    }

    /** レディテキスト開始 */
    public void startReadyTextAnimation()
    {
        startAnimation(_readyTextAnimator);
    }

    /** Ready文字アニメーションリセット */
    public void resetReadyAnimation()
    {
        resetAnimation(_readyTextAnimator);
    }

    /** バトルルールテキスト開始 */
    public void startBattleRuleTextAnimation()
    {
        startAnimation(_battleRuleTextAnimator);
    }

    /** バトルルールテキスト終了 */
    public void endBattleRuleTextAnimation()
    {
        // This fires the same GotoNextState trigger as startBattleRuleTextAnimation, so the rule
        // text ends only because the animator's state graph moves on to its next state.
        startAnimation(_battleRuleTextAnimator);
    }

    /** ルール文字アニメーションリセット */
    public void resetBattleRuleTextAnimation()
    {
        resetAnimation(_battleRuleTextAnimator);
    }

    /** ゴーテキスト開始 */
    public void startGoTextAnimation()
    {
        startAnimation(_goTextAnimator);
    }

    /** Go文字アニメーションリセット */
    public void resetGoTextAnimation()
    {
        resetAnimation(_goTextAnimator);
    }

    /** 時間短縮テキスト開始 */
    public void startHurryTextAnimation()
    {
        startAnimation(_hurryTextAnimator);
    }

    /** Hurry文字アニメーションリセット */
    public void resetHurryTextAnimation()
    {
        resetAnimation(_hurryTextAnimator);
    }

    /** 引き分けテキスト開始 */
    public void startDrawTextAnimation()
    {
        startAnimation(_drawTextAnimator);
    }

    /** 引き分け文字アニメーションリセット */
    public void resetDrawTextAnimation()
    {
        resetAnimation(_drawTextAnimator);
    }

    /** 勝利テキスト開始 */
    public void startWinTextAnimation(int index)
    {
        // The winner name is set before the trigger so that the text is already in place when the
        // win animation starts.
        settingWinnerName(index);
        startAnimation(_winTextAnimator);
    }

    /** 勝利文字アニメーションリセット */
    public void resetWinTextAnimation()
    {
        resetAnimation(_winTextAnimator);
    }

    /**
     * タイマー表示
     */
    public void showTime(int minutes, int seconds)
    {
        // All three texts are required; if any one is missing, none of the digits is updated.
        if (_timerTextMinute == null || _timerTextSecond_10 == null || _timerTextSecond_1 == null)
        {
            return;
        }

        // Marks each cached text generation as invalid, which forces a full text generation the
        // next time the text is populated instead of reusing the old digits.
        _timerTextMinute.cachedTextGenerator.Invalidate();
        _timerTextSecond_10.cachedTextGenerator.Invalidate();
        _timerTextSecond_1.cachedTextGenerator.Invalidate();

        _timerTextMinute.text = null;
        _timerTextSecond_10.text = null;
        _timerTextSecond_1.text = null;

        // The one-character buffers must be emptied before appending, because their maximum
        // capacity is 1.
        _timerStrBufMinute.clear();
        _timerStrBufSec10.clear();
        _timerStrBufSec01.clear();

        // seconds / 10 is already integer division, so the floor does not change the value. For
        // example, seconds=47 gives w_sec10=4 and w_sec01=7.
        int w_sec10 = Mathf.FloorToInt(seconds / 10);
        int w_sec01 = seconds - (w_sec10 * 10);

        // Adding n to '0' gives a digit character only for n from 0 to 9. For example, minutes=3
        // gives '3' and 47 seconds gives '4' and '7'.
        _timerStrBufMinute.Append((char)('0' + minutes));
        _timerStrBufSec10.Append((char)('0' + w_sec10));
        _timerStrBufSec01.Append((char)('0' + w_sec01));

        _timerTextMinute.text = _timerStrBufMinute.getString();
        _timerTextSecond_10.text = _timerStrBufSec10.getString();
        _timerTextSecond_1.text = _timerStrBufSec01.getString();
    }

    /**
     * 3d描画用リファレンス設定
     */
    public void setRender3dTexture(RenderTexture tex)
    {
        if (_render3d == null)
        {
            return;
        }
        _render3d.texture = tex;
        // The raw image is shown only while a texture is assigned. Passing null clears the texture
        // and hides the image.
        _render3d.enabled = (tex != null);
    }

    /**
     * 死亡時のUI表示を実行
     */
    public void dispDeathUI(int playerIndex)
    {
        // With no cockpit panel assigned, the death, reset and icon calls below all do nothing.
        if (_cockpitPlayersUI == null)
        {
            return;
        }
        _cockpitPlayersUI.dispDeathUI(playerIndex);
    }

    /**
     * UI表示をリセット
     */
    public void resetDeathUI(int playerIndex)
    {
        if (_cockpitPlayersUI == null)
        {
            return;
        }
        _cockpitPlayersUI.resetDeathUI(playerIndex);
    }

    /**
     * 全キャラクターの死亡UIをリセット
     */
    public void resetAllDeathUIs()
    {
        if (_cockpitPlayersUI == null)
        {
            return;
        }
        _cockpitPlayersUI.resetAllDeathUIs();
    }

    /**
     * キャラクターのアイコン画像を変更
     */
    public void setCharacterIcon(int playerIndex, Sprite icon, Sprite deadIcon)
    {
        if (_cockpitPlayersUI == null)
        {
            return;
        }
        _cockpitPlayersUI.setCharacterIcon(playerIndex, icon, deadIcon);
    }

    /**
     * ダイアログモードをNoneに
     */
    public void setDialogModeNone()
    {
        // The mode is only stored here. Subclasses read it through dialogMode, and it stays at its
        // last value until another setter runs.
        _dialogMode = DIALOG_MODE.NONE;
    }

    /**
     * ダイアログモードをルール選択用に変更
     */
    public void setDialogModeToRuleSelect()
    {
        _dialogMode = DIALOG_MODE.TO_RULE_SELECT;
    }

    /**
     * ダイアログモードを横アリーナ強制用に変更
     */
    public void setDialogModeForciblyAsSetSideways()
    {
        _dialogMode = DIALOG_MODE.FORCIBLY_AS_SET_SIDEWAYS;
    }

    /**
     * 確認ダイアログでYesを選択した時のコールバック
     */
    public abstract void onDecideConfirmationDialog();

    /**
     * ポーズ
     */
    public abstract void openPause(int playerIndex);

    /**
     * ポーズ解除
     */
    public abstract void closePause();

    /**
     * ポーズUIがOpenした時のコールバック
     */
    protected abstract void onOpenedPause();

    /**
     * ポーズUIがClosedした時のコールバック
     */
    protected abstract void onClosedPause();

    /**
    * ウィナーの名前を表示
    */
    protected abstract void settingWinnerName(int index);

    /**
     * Awake処理
     */
    protected virtual void Awake()
    {
    }

    /**
     * 初期化
     */
    protected void init(int[] playerIndices, int[] enablePausePlayers, PlayerController player, BattleCameraController camera, int battleRuleLocaleIndex)
    {
        // The arrays are stored by reference, so any later change the caller makes to them shows
        // through playerIndices and enablePausePlayers.
        _playerIndices = playerIndices;
        _enablePausePlayers = enablePausePlayers;

        _playerController = player;
        _cameraController = camera;

        //バトルルールテキストを設定
        if (_battleRuleText != null)
        {
            // The rule text is localized by index only when a LocaleString is assigned.
            _battleRuleText.setLocaleString(battleRuleLocaleIndex);
        }
    }

    /**
     * アニメーションの開始
     */
    protected void startAnimation(Animator animator)
    {
        if (animator == null)
        {
            return;
        }
        // A set trigger stays pending until the animator consumes it on a transition.
        animator.SetTrigger(GOTO_TRIGGER);
    }

    /**
     * アニメーションのリセット
     */
    protected void resetAnimation(Animator animator)
    {
        if (animator == null)
        {
            return;
        }
        // Clearing a GotoNextState trigger that is still pending stops it from firing right after
        // the reset and moving the animation on again.
        animator.ResetTrigger(GOTO_TRIGGER);
        animator.SetTrigger(RESET_TRIGGER);
    }

    /**
     * ポーズ時にducking状態にする
     */
    protected void setPauseDucking()
    {
        // Ducks each category listed in DUCKING_CATEGORY_IN_PAUSE, skipping null or empty entries.
        // Here that means "bgm" is lowered to the 0.5 ducking volume over a 0.5 fade time.
        SoundManager w_sndMgr = SoundManager.getInstance();
        for (int i = 0; i < DUCKING_CATEGORY_IN_PAUSE.Length; i++)
        {
            string w_cat = DUCKING_CATEGORY_IN_PAUSE[i];
            if (string.IsNullOrEmpty(w_cat))
            {
                continue;
            }
            w_sndMgr.setDucking(w_cat, DUCKING_RATIO, DUCKING_FADE_TIME);
        }
    }

    /**
     * ポーズ解除時にducking状態を解除
     */
    protected void resetPauseDucking()
    {
        // This mirrors setPauseDucking: it walks the same category list and uses the same fade
        // time, so only the categories that were ducked are restored.
        SoundManager w_sndMgr = SoundManager.getInstance();
        for (int i = 0; i < DUCKING_CATEGORY_IN_PAUSE.Length; i++)
        {
            string w_cat = DUCKING_CATEGORY_IN_PAUSE[i];
            if (string.IsNullOrEmpty(w_cat))
            {
                continue;
            }
            w_sndMgr.resetDucking(w_cat, DUCKING_FADE_TIME);
        }
    }

    /**
     * 勝利テキストアニメーションウィナー名の設定
     */
    protected void setWinnerText(string text)
    {
        if (_winnerText == null)
        {
            return;
        }
        // Only the name text is changed here; startWinTextAnimation plays the win animation.
        _winnerText.text = text;
    }

    /**
     * 入力先のプレイヤーインデックスを設定
     * @param   playerIndex     プレイヤーインデックス
     */
    public void setControlPlayerIndex(int playerIndex)
    {
        if (_inputModule == null)
        {
            return;
        }
        // Passes the player index to the custom input module as the player whose input controls
        // this UI, for example the player who opened the pause.
        _inputModule.setControlPlayer(playerIndex);
    }

    /**
     * 確認ダイアログを閉じる
     */
    protected void closeConfirmationDialog()
    {
        if (_confirmationDialog == null)
        {
            return;
        }
        // Closing goes through the Dialog itself, so isOpenConfirmationDialog reflects whatever
        // state the Dialog reports afterward.
        _confirmationDialog.close();
    }

    /**
     * ポーズキャンバスを開く
     */
    protected void openPauseCanvas()
    {
        if (_pauseCanvas == null)
        {
            return;
        }
        // This only opens the canvas. Ducking, control-player selection and the onOpenedPause
        // callback are left to the subclass's openPause.
        _pauseCanvas.open();
    }

    /**
     * ポーズキャンバスを閉じる
     */
    protected void closePauseCanvas()
    {
        if (_pauseCanvas == null)
        {
            return;
        }
        // Like openPauseCanvas, this is a no-op when no pause canvas is assigned.
        _pauseCanvas.close();
    }

    /** アニメーション：遷移トリガー */
    private static readonly int GOTO_TRIGGER = Animator.StringToHash("GotoNextState");
    /** アニメーション：リセットトリガー */
    private static readonly int RESET_TRIGGER = Animator.StringToHash("Reset");

    /** ダイアログモード */
    public enum DIALOG_MODE
    {
        /** なし 何もなし */
        NONE,
        /** ルールセレクト画面へ遷移 */
        TO_RULE_SELECT,
        /** 横アリーナ */
        FORCIBLY_AS_SET_SIDEWAYS
    }

    /**
     * UI用リンク
     * 位置を頼りに同期対象を検索、アタッチする。
    */
    public interface IUILink
    {
        /// <summary>
        /// Because uiPos is an out parameter, every implementation must assign it before returning,
        /// whatever the result of the bool.
        /// </summary>
        bool getNameAttachedPosition(out Vector3 uiPos);
    }
}
