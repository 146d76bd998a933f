/// <summary>
/// インジケーターテストクラス.
/// </summary>
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// インジケータークラス.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public partial class IndicatorTest : MonoBehaviour
{
    /// <summary> スティック入力の最小値. </summary>
    private const float     INPUT_THRESHOLD     = 0.6f;

    /// <summary> インジケーターが指す対象. </summary>
    [SerializeField]
    private RectTransform[] _targetObject;

    /// <summary> RectTransform型の変数. </summary>
    private RectTransform   _rectTransform;

    /// <summary>
    /// Sprite shown on the target at _selectedIndex; it is loaded in Start, like _unSelectedSprite,
    /// which every other target shows.
    /// </summary>
    private Sprite          _selectedSprite;

    private Sprite          _unSelectedSprite;

    /// <summary>
    /// Index into _targetObject of the target the indicator points at; Update wraps it at both
    /// ends.
    /// </summary>
    private int             _selectedIndex      = 0;

    /// <summary>
    /// Latch that padUpdate sets once an up or down input has been reported and clears when the
    /// direction is neither, so holding the stick yields a single step.
    /// </summary>
    private bool            _isInput            = false;

    /// <summary>
    /// 最初のフレーム更新の前に初期化.
    /// </summary>
    private void Start()
    {
        _rectTransform      = GetComponent<RectTransform>();
        _selectedSprite     = Resources.Load<Sprite>("Debug/Ono3DUITest/top_star_004");
        _unSelectedSprite   = Resources.Load<Sprite>("Debug/Ono3DUITest/top_starback_004");
        // The sprites must be loaded before this first call, because moveIndicator assigns them to
        // the targets' Images.
        moveIndicator(_selectedIndex);
    }

    /// <summary>
    /// フレーム更新.
    /// </summary>
    private void Update()
    {
        if (_targetObject == null)
        {
            return;
        }
        // With three targets, DOWN from index 0 wraps to 2 and UP from index 2 wraps to 0.
        switch(padUpdate())
        {
            case INPUTTYPE.DOWN:
                _selectedIndex--;
                if (_selectedIndex < 0)
                {
                    _selectedIndex = _targetObject.Length - 1;
                }
                moveIndicator(_selectedIndex);
                break;
            case INPUTTYPE.UP:
                _selectedIndex++;
                if (_selectedIndex >= _targetObject.Length)
                {
                    _selectedIndex = 0;
                }
                moveIndicator(_selectedIndex);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Turns the direction of controller 0 into one-shot UP or DOWN events. NONE is returned while
    /// the same direction stays held, and also when Down changes straight to Up without a neutral
    /// frame, because _isInput stays set.
    /// </summary>
    private INPUTTYPE padUpdate()
    {
        INPUTTYPE inputType = INPUTTYPE.NONE;
        switch (UIUtility.getInputDirection(0))
        {
            case MoveDirection.Down:
                if (!_isInput)
                {
                    inputType = INPUTTYPE.DOWN;
                    _isInput = true;
                }
                break;
            case MoveDirection.Up:
                if (!_isInput)
                {
                    inputType = INPUTTYPE.UP;
                    _isInput = true;
                }
                break;
            default:
                _isInput = false;
                break;
        }
        return inputType;
    }

    // <summary>
    // インジケーターを移動.
    // </summary>
    // <param name="index">内容</param>
    private void moveIndicator(int index)
    {
        if (_targetObject == null)
        {
            return;
        }
        if (_targetObject.Length <= index)
        {
            return;
        }
        // Rotates the indicator about z toward the target; Mathf.Atan of y/x gives an angle
        // between -90 and 90 degrees.
        Vector3 direction = _targetObject[index].position - _rectTransform.position;
        Vector3 angle = _rectTransform.localEulerAngles;
        angle.z = Mathf.Atan(direction.y / direction.x) * Mathf.Rad2Deg;
        _rectTransform.localEulerAngles = angle;
        // Marks the chosen target with the selected sprite and all others with the unselected one;
        // the loop returns at the first target lacking an Image, which leaves later targets
        // unchanged.
        for(int i = 0; i < _targetObject.Length; i++)
        {
            Image image = _targetObject[i].GetComponent<Image>();
            if (image == null)
            {
                return;
            }
            if (i == index)
            {
                image.sprite = _selectedSprite;
            }
            else
            {
                image.sprite = _unSelectedSprite;
            }
        }
    }

    /// <summary>
    /// 入力方向の列挙型. 
    /// </summary>
    enum INPUTTYPE
    {
        UP,         // 上
        DOWN,     // 下
        NONE,       // 無し
    }
}
