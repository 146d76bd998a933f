/*
 * Shows one local player's character icon and a death state on top of WinStarUI, which it extends:
 * on death a mask holding the dead icon is turned on and a Dead trigger fired, and init hides the
 * mask again before the base setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalBattlePlayerUI : WinStarUI
{
    static readonly int ANIMATION_DEAD_TRIGGER = Animator.StringToHash("Dead");

    [SerializeField]
    Image _characterIcon;
    [SerializeField]
    Image _characterMask;
    [SerializeField]
    Animator _deadAnimator;

    public override void init(int setCount)
    {
        _characterMask.enabled = false;
        gameObject.SetActive(true);
        resetDeathUI();
        base.init(setCount);
    }

    public void dispDeathUI()
    {
        if ((_characterMask != null) && (_characterMask.enabled != true))
        {
            _characterMask.enabled = true;
        }

        if (_deadAnimator != null)
        {
            _deadAnimator.SetTrigger(ANIMATION_DEAD_TRIGGER);
        }
    }

    public void resetDeathUI()
    {
        if ((_characterMask == null) || (_characterMask.enabled != true))
        {
            return;
        }
        _characterMask.enabled = false;
    }
    
    /// <summary>
    /// A null sprite leaves the current one in place; the character icon is resized to its sprite's
    /// native size, while the mask is not.
    /// </summary>
    public void setCharacterIcon(Sprite icon, Sprite deadIcon)
    {
        if ((_characterIcon != null) && (icon != null))
        {
            _characterIcon.sprite = icon;
            _characterIcon.SetNativeSize();
        }
        if ((_characterMask != null) && (deadIcon != null))
        {
            _characterMask.sprite = deadIcon;
        }
    }

    private void Awake()
    {

    }
}
