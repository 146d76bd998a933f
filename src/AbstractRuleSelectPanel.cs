/*
 * Runs a scrollable panel of rule buttons kept in two groups, one searched first for rule data and
 * one that stays selectable when the mask is shown. init hands every button this panel as its
 * IRuleSelect, so each button reports back through setCaption, startArrowAnimation and
 * onSelectCallback. The two navigation methods pick which button gets focus and link the ends of
 * the groups so up/down input wraps around. onSelectCallback scrolls the content through
 * smoothMove coroutines run by _worker, which Start starts on this object. tryGetData reads the
 * current value for a rule type from whichever button holds it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections;

using RuleID = RuleDef.RULE_TYPE;
using AbstractRuleInfo = RuleDef.AbstractRuleInfo;

/// <summary>
///     ルール選択パネル
/// </summary>
public class AbstractRuleSelectPanel : PanelButtonSelector, IRuleSelect
{
    /// <summary>
    /// smoothMove feeds elapsedTime * SCROLL_RATIO to Mathf.Lerp, so the scroll is complete after
    /// SCROLL_DURATION (0.1 s × 10 = 1); at 0.05 s the content is halfway to its target.
    /// </summary>
    private const float SCROLL_DURATION = 0.1f;
    private const float SCROLL_RATIO = 10f;

    /// <summary>
    /// Searched before _selectableButtons in tryGetData, and their first entry takes focus in
    /// setDefaultNavigation.
    /// </summary>
    [SerializeField]
    private RuleButton[] _unselectableButtons = null;

    /// <summary>
    /// The only group that keeps focus and wrap-around links in setRuleChangeNavigation.
    /// </summary>
    [SerializeField]
    private RuleButton[] _selectableButtons = null;
    
    /// <summary>
    /// Hidden by setDefaultNavigation and shown by setRuleChangeNavigation.
    /// </summary>
    [SerializeField]
    private GameObject _unSelectableMask = null;

    /// <summary>
    /// Moved vertically by smoothMove; its anchored y is added to a button's y to get the button's
    /// position inside the mask.
    /// </summary>
    [SerializeField]
    private RectTransform _contentTransform = null;

    /// <summary>
    /// Its height is the visible window that onSelectCallback keeps the selected button inside.
    /// </summary>
    [SerializeField]
    private RectTransform _maskTransform = null;

    [SerializeField]
    private Animator _upArrow = null;

    [SerializeField]
    private Animator _downArrow = null;

    /// <summary>
    /// Names of the states registered in Awake; OPEN is the only one given entry, exec and exit
    /// handlers here.
    /// </summary>
    private struct STATE {
        public const string CLOSE = "close";
        public const string OPEN = "open";
        public const string MAIN = "main";
        public const string WAIT = "wait";
    }

    /// <summary>
    /// Runs the scroll coroutines; it has to be started in Start before any work it is given can
    /// run.
    /// </summary>
    private CoroutineWorker _worker = new CoroutineWorker();

    //-------------------------------------------------------------------------
    public override void init() {
        // 変更不可ルールの初期化
        if (_unselectableButtons != null)
        {
            // Null entries are skipped; each button gets this panel so its input is reported back
            // here.
            for (int i = 0; i < _unselectableButtons.Length; i++)
            {
                RuleButton ruleButton = _unselectableButtons[i];
                if (ruleButton == null)
                {
                    continue;
                }

                ruleButton.init(this);
            }
        }

        // 変更可能ルールの初期化
        if (_selectableButtons != null)
        {
            for (int i = 0; i < _selectableButtons.Length; i++)
            {
                RuleButton ruleButton = _selectableButtons[i];
                if(ruleButton == null)
                {
                    continue;
                }

                ruleButton.init(this);
            }
        }
    }

    /// <summary>
    /// Needs both arrays; with either null nothing changes, not even the mask. The first button of
    /// _unselectableButtons gets focus, or the first of _selectableButtons when that group is
    /// empty. When both groups are non-empty, focus cycles through the first group, then the
    /// second, then back: first-group top goes up to second-group bottom, first-group bottom goes
    /// down to second-group top, and the reverse.
    /// </summary>
    public void setDefaultNavigation() {
        if (_unselectableButtons == null || _selectableButtons == null) {
            return;
        }

        if (_unSelectableMask != null) {
            _unSelectableMask.SetActive(false);
        }

        int unselectableButtonLen = _unselectableButtons.Length;
        int selectableButtonLen = _selectableButtons.Length;
        RuleButton firstButton = null;
        if (selectableButtonLen != 0) {
            firstButton = _selectableButtons[0];
        }
        // Runs after the selectable check so that the first group wins whenever it has buttons.
        if(unselectableButtonLen != 0) {
            firstButton = _unselectableButtons[0];
        }

        if(firstButton != null && firstButton.button != null)
        {
            var eventSystem = EventSystem.current;
            if(eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(firstButton.button.gameObject);
            }
        }

        // Focus has already been set here, so a single non-empty group still gets focus, only
        // without the cross-group links.
        if(selectableButtonLen == 0 || unselectableButtonLen == 0) {
            return;
        }

        if(_unselectableButtons[0] == null || _unselectableButtons[unselectableButtonLen - 1] == null
        || _selectableButtons[0] == null || _selectableButtons[selectableButtonLen - 1] == null ) {
            return;
        }
        
        Button unselectableFirstButton = _unselectableButtons[0].button;
        Button unselectableLastButton = _unselectableButtons[unselectableButtonLen - 1].button;
        Button selectableFirstButton = _selectableButtons[0].button;
        Button selectableLastButton = _selectableButtons[selectableButtonLen - 1].button;
        if(unselectableFirstButton == null || unselectableLastButton == null || selectableFirstButton == null || selectableLastButton == null) {
            return;
        }

        // Navigation is a struct, so each change is made on a copy and assigned back; editing
        // button.navigation directly would not affect the button.
        Navigation navigation = unselectableFirstButton.navigation;
        navigation.selectOnUp = selectableLastButton;
        unselectableFirstButton.navigation = navigation;
        navigation = unselectableLastButton.navigation;
        navigation.selectOnDown = selectableFirstButton;
        unselectableLastButton.navigation = navigation;

        navigation = selectableFirstButton.navigation;
        navigation.selectOnUp = unselectableLastButton;
        selectableFirstButton.navigation = navigation;
        navigation = selectableLastButton.navigation;
        navigation.selectOnDown = unselectableFirstButton;
        selectableLastButton.navigation = navigation;
    }

    /// <summary>
    /// Shows the mask, focuses the first selectable button and links its top and bottom to each
    /// other so up/down wraps within that group only.
    /// </summary>
    public void setRuleChangeNavigation() {
        if (_selectableButtons == null) {
            return;
        }

        if (_unSelectableMask != null) {
            _unSelectableMask.SetActive(true);
        }

        int selectableButtonLen = _selectableButtons.Length;

        RuleButton firstButton = null;
        if (selectableButtonLen != 0) {
            firstButton = _selectableButtons[0];
        }

        if (firstButton != null && firstButton.button != null) {
            var eventSystem = EventSystem.current;
            if (eventSystem != null) {
                eventSystem.SetSelectedGameObject(firstButton.button.gameObject);
            }
        }

        if (selectableButtonLen == 0) {
            return;
        }

        if (_selectableButtons[0] == null || _selectableButtons[selectableButtonLen - 1] == null) {
            return;
        }

        Button selectableFirstButton = _selectableButtons[0].button;
        Button selectableLastButton = _selectableButtons[selectableButtonLen - 1].button;
        if (selectableFirstButton == null || selectableLastButton == null) {
            return;
        }

        Navigation navigation = selectableFirstButton.navigation;
        navigation.selectOnUp = selectableLastButton;
        selectableFirstButton.navigation = navigation;
        navigation = selectableLastButton.navigation;
        navigation.selectOnDown = selectableFirstButton;
        selectableLastButton.navigation = navigation;
    }

    /// <summary>
    ///     キャプション文字列の設定
    ///     Override用
    /// </summary>
    /// <param name="showString">
    ///     表示する文字列
    /// </param>
    public virtual void setCaption(string showString) {
        // Buttons call this with the caption for their current choice; without a caption object
        // the text is dropped.
        if(caption == null) {
            return;
        }

        caption.setStringDirectly(showString);
    }
    
    /// <summary>
    ///     上下矢印アニメーション
    /// </summary>
    public void startArrowAnimation(MoveDirection moveDirection) {
        // Called by RuleButton when it gets up or down input; other directions play no animation.
        switch (moveDirection) {
        case MoveDirection.Up:
            UIUtility.startAnimation(_upArrow);
            break;
        case MoveDirection.Down:
            UIUtility.startAnimation(_downArrow);
            break;
        default:
            break;
        }
    }

    /// <summary>
    ///     ルール選択時のコールバック
    /// </summary>
    /// <param name="ruleButton">
    ///     選択されたルールボタン
    /// </param>
    public virtual void onSelectCallback(RuleButton ruleButton) {
        // Keeps the selected button inside the mask, treating its anchored y as its top edge and
        // sizeDelta.y as its height. Example: button y -50, content y 80 gives 30, above the top,
        // so the target is 80 - 30 = 50 and the top lands at 0. Example: mask 400 high, button y
        // -420, height 60, content 0: the bottom at -480 is below -400, moveValue = -80, target
        // 80, so the bottom lands at -400.
        if(ruleButton == null || _contentTransform == null || _maskTransform == null) {
            return;
        }

        RectTransform ruleTransform = ruleButton.rect;
        if(ruleTransform == null) {
            return;
        }

        // contentを動かす分、Y軸上のルールボタンの位置を修正する
        float ruleButtonPosY = ruleTransform.anchoredPosition.y + _contentTransform.anchoredPosition.y;

        // A button already fully inside the window leaves the content where it is.
        if(ruleButtonPosY > 0f) {
            // 基本的に上に上がるときのみ処理を行う
            float moveValue = 0f - ruleButtonPosY;
            _worker.setWork(smoothMove(moveValue + _contentTransform.anchoredPosition.y));
        } else if(ruleButtonPosY - ruleTransform.sizeDelta.y < -_maskTransform.sizeDelta.y) {
            // 下にボタンが行くときは対象のルールUI以下が見えるように設定
            float moveValue = ruleButtonPosY - ruleTransform.sizeDelta.y - -_maskTransform.sizeDelta.y;

            _worker.setWork(smoothMove(-moveValue + _contentTransform.anchoredPosition.y));
        }
    }
	
    /// <summary>
    /// Replaces the base Awake and registers the four panel states with the state machine.
    /// </summary>
    protected override void Awake() {
        fsm.init(new IFsmState[]
        {
            new FsmState(STATE.CLOSE),
            new FsmState(STATE.OPEN, entryOpen, execOpen, exitOpen),
            new FsmState(STATE.MAIN),
            new FsmState(STATE.WAIT)
        });
    }

    // Use this for initialization
    private void Start () {
        // Starts the worker on this MonoBehaviour so that it can run the coroutines set by
        // onSelectCallback.
        _worker.start(this);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    ///     RuleButtonから値を取得
    /// </summary>
    /// <param name="type">
    ///     RuleButtonのルールタイプ
    /// </param>
    /// <param name="value">
    ///     out対象
    /// </param>
    /// <returns>
    ///     値が取得できたらtrue
    /// </returns>
    protected bool tryGetData<T>(RuleDef.RULE_TYPE type, out T value)
    {
        // The first button with a matching rule type wins, and the first group is checked first,
        // so a matching type in the second group is ignored. It returns false only when no button
        // matches; a match whose button has no rule info still returns true with default(T).
        value = default(T);
        RuleButton rule = null;

        if(_unselectableButtons != null)
        {
            for (int i = 0; i < _unselectableButtons.Length; i++)
            {
                RuleButton ruleButton = _unselectableButtons[i];
                if (ruleButton != null && ruleButton.ruleType == type)
                {
                    rule = ruleButton;
                    break;
                }
            }
        }
        
        if(rule == null && _selectableButtons != null)
        {
            for (int i = 0; i < _selectableButtons.Length; i++)
            {
                RuleButton ruleButton = _selectableButtons[i];
                if(ruleButton != null && ruleButton.ruleType == type)
                {
                    rule = ruleButton;
                    break;
                }
            }
        }

        if (rule == null)
        {
            return false;
        }

        value = rule.getData<T>();
        return true;
    }

    /// <summary>
    ///     スクロールでUIを見せる
    /// </summary>
    /// <param name="targetPoint">
    ///     スクロールして移動する場所
    /// </param>
    /// <returns>
    ///     コルーチン
    /// </returns>
    private IEnumerator smoothMove(float targetPoint)
    {
        // Records the start y once, so every frame interpolates from the same origin. Mathf.Lerp
        // clamps t to 1, so the last frame, where elapsedTime reaches 0.1, sets the target
        // exactly; x is carried over unchanged.
        float elapsedTime = 0f;
        float offsetY = _contentTransform.anchoredPosition.y;
        Vector3 tempPosition = _contentTransform.anchoredPosition;
        
        while(elapsedTime < SCROLL_DURATION)
        {
            elapsedTime += Time.deltaTime;
            tempPosition.y = Mathf.Lerp(offsetY, targetPoint, elapsedTime * SCROLL_RATIO);

            _contentTransform.anchoredPosition = tempPosition;

            yield return null;
        }
    }
}
