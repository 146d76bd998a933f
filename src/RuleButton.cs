/*
 * Drives one rule row whose value steps through the choices of its rule type. init stores the
 * owning panel, looks up the rule info for _rule and takes its starting index from the game
 * parameters. Left/right input steps the index with wrap-around, then updates the value text and
 * the panel caption, while up/down is handed to the panel. getData reads the value for the current
 * index, and setRuleType changes the rule and runs init again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using RuleID = RuleDef.RULE_TYPE;
using AbstractRuleInfo = RuleDef.AbstractRuleInfo;

public class RuleButton : MonoBehaviour, IMoveHandler {

    public const int INVALID_SELECTED_IDX = -1;

    [SerializeField]
    private Button _button = null;
    
    [SerializeField]
    private LocaleString _valueText = null;

    [SerializeField]
    private Animator _leftArrow = null;

    [SerializeField]
    private Animator _rightArrow = null;

    /// <summary>
    /// Used by init to look up the rule info and by the panel to find this button in tryGetData.
    /// </summary>
    [SerializeField]
    private RuleID _rule;

    [SerializeField]
    private RectTransform _rectTransform = null;

    /// <summary>
    ///     現在選択されている項目
    /// </summary>
    private int _currentIndex;

    /// <summary>
    ///     ルール選択パネル
    /// </summary>
    private IRuleSelect _ruleSelect = null;

    /// <summary>
    ///     表示情報をもったinfo
    /// </summary>
    private AbstractRuleInfo _buttonInfo = null;

    public Button button { get { return _button; } }
    public RectTransform rect { get { return _rectTransform; } }
    public RuleID ruleType { get { return _rule; } }

    /// <summary>
    /// The panel is stored before the lookup, so a rule type with no info keeps the panel reference
    /// but ignores left/right input, and getData returns default.
    /// </summary>
    public void init(IRuleSelect ruleSelect) {
        _ruleSelect = ruleSelect;

        _buttonInfo = RuleDef.getRuleInfo(_rule);
        if(_buttonInfo == null) {
            return;
        }

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        _currentIndex = _buttonInfo.getInitIndex(gameSceneManager);

        if (_valueText != null) {
            string showString = _buttonInfo.getDisplayStringByIndex(_currentIndex);
            _valueText.setStringDirectly(showString);
        }
    }
    
    public void OnMove(AxisEventData eventData) {

        if(_buttonInfo == null) {
            return;
        }

        switch(eventData.moveDir) {
        // 左
        case MoveDirection.Left:
            // Wraps around: with 3 choices, Left from 0 gives 2 and Right from 2 gives 0.
            _currentIndex = (_currentIndex > 0) ? --_currentIndex : _buttonInfo.getSelectionLength() - 1;
            UIUtility.startAnimation(_leftArrow);
            break;
        // 右
        case MoveDirection.Right:
            _currentIndex = (_currentIndex < _buttonInfo.getSelectionLength() - 1) ? ++_currentIndex : 0;
            UIUtility.startAnimation(_rightArrow);
            break;
        // 上
        case MoveDirection.Up:
        // 下
        case MoveDirection.Down:
            // ルールパネル全体で上下動作
            _ruleSelect.startArrowAnimation(eventData.moveDir);
            return;
        default:
            return;
        }

        // テキスト更新
        if(_valueText != null) {
            string showString = _buttonInfo.getDisplayStringByIndex(_currentIndex);
            _valueText.setStringDirectly(showString);
        }

        // キャプション文字更新
        if(_ruleSelect != null) {
            string captionString = _buttonInfo.getCaptionStringByIndex(_currentIndex);
            _ruleSelect.setCaption(captionString);
        }
    }

    /// <summary>
    /// Shows the caption for the current choice, then lets the panel scroll this row into view; it
    /// does nothing before init has found rule info.
    /// </summary>
    public void OnSelect() {
        if(_buttonInfo != null && _ruleSelect != null) {
            string captionString = _buttonInfo.getCaptionStringByIndex(_currentIndex);
            _ruleSelect.setCaption(captionString);

            _ruleSelect.onSelectCallback(this);
        }
    }

    //-------------------------------------------------------------------------
    public T getData<T>()
    {
        if (_buttonInfo == null)
        {
            return default(T);
        }

        return _buttonInfo.getData<T>(_currentIndex);
    }

    /// <summary>
    /// The same type returns early and keeps the current index; a new type runs init again with the
    /// stored panel, which resets the index and text.
    /// </summary>
    public void setRuleType(RuleDef.RULE_TYPE rule) {
        if(_rule == rule) {
            return;
        }

        _rule = rule;
        init(_ruleSelect);
    }
    
    private void Start() {
    }
}
