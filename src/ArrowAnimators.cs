/*
 * Holds a left and a right arrow, each with an Animator and a CanvasGroup. Callers can play one
 * arrow's animation by direction, switch the arrows on or off as GameObjects, or hide them by
 * alpha alone. Each member checks its serialized reference for null and does nothing when that
 * reference is unassigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// スワイプボタンで切り替わる画像用の矢印
/// </summary>
public class ArrowAnimators : MonoBehaviour
{
    [SerializeField]
    private Animator _leftArrow = null;

    [SerializeField]
    private Animator _rightArrow = null;

    [SerializeField]
    private CanvasGroup _leftCanvasGroup = null;

    [SerializeField]
    private CanvasGroup _rightCanvasGroup = null;

    /// <summary>
    /// 左アニメーション起動
    /// </summary>
    public void activeLeftAnimation()
    {
        if (_leftArrow != null)
        {
            UIUtility.startAnimation(_leftArrow);
        }
    }

    /// <summary>
    /// 右アニメーション起動
    /// </summary>
    public void activeRightAnimation()
    {
        if (_rightArrow != null)
        {
            UIUtility.startAnimation(_rightArrow);
        }
    }

    /// <summary>
    /// 指定方向のアニメーションを起動
    /// </summary>
    public void activeArrowAnimation(MoveDirection direction)
    {        
        // Only Left and Right start an animation; every other direction does nothing.
        switch (direction)
        {
            case MoveDirection.Left:
                activeLeftAnimation();
                break;

            case MoveDirection.Right:
                activeRightAnimation();
                break;
        }
    }

    /// <summary>
    /// 左右の矢印を表示/非表示する（動いてるアニメは消えない）
    /// </summary>
    public void setActiveObjects(bool isActive)
    {
        setActiveLeftObject(isActive);
        setActiveRightObject(isActive);
    }

    /// <summary>
    /// 左の矢印を表示/非表示する
    /// </summary>
    /// <param name="isActive"></param>
    public void setActiveLeftObject(bool isActive)
    {
        // SetActive is called only when the active state actually changes.
        if (_leftArrow != null && _leftArrow.gameObject.activeSelf != isActive)
        {
            _leftArrow.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// 右の矢印を表示/非表示する
    /// </summary>
    /// <param name="isActive"></param>
    public void setActiveRightObject(bool isActive)
    {
        if (_rightArrow != null && _rightArrow.gameObject.activeSelf != isActive)
        {
            _rightArrow.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// 左の矢印を表示/非表示する
    /// </summary>
    /// <param name="isActive"></param>
    public void setActiveLeftAlpha(bool isActive)
    {
        if (_leftCanvasGroup != null)
        {
            // An alpha of 1 or 0 hides the arrow visually while its GameObject stays active,
            // unlike setActiveLeftObject.
            _leftCanvasGroup.alpha = isActive ? 1f : 0f;
        }
    }

    /// <summary>
    /// 右の矢印を表示/非表示する
    /// </summary>
    /// <param name="isActive"></param>
    public void setActiveRightAlpha(bool isActive)
    {
        if (_rightCanvasGroup != null)
        {
            // Same alpha-only toggle, applied to the right arrow's CanvasGroup.
            _rightCanvasGroup.alpha = isActive ? 1f : 0f;
        }
    }
}
