/*
 * Drives one player's cockpit slot in a battle: a character icon, a dead-state mask whose alpha is
 * flipped between 0 and 1, a cockpit death animation, a respawn countdown, a numeric count and a
 * status-effect icon. Status icons are requested through setStatusEffectIcon but only applied when
 * update() runs. When applied, the previous sprite moves to the old-icon image and the GetEffect
 * trigger fires. init() and reset() both clear the death mask, hide the respawn timer and zero the
 * count. The static swapTeamUI exchanges icon and mask sprites between two slots, and every
 * serialized reference is null-checked before use.
 */
using UnityEngine;
using UnityEngine.UI;

public class GPBattlePlayerUI : MonoBehaviour
{
    [SerializeField] private Image _characterIcon;
    [SerializeField] private Image _characterMask;
    [SerializeField] private Animator _cockpitAnimator;
    /// <summary>
    /// When false, the respawn timer stays transparent and setRespawnTimer ignores updates,
    /// whatever setActiveRespawnUI is asked.
    /// </summary>
    [SerializeField] private bool _respawnTimerEnable;
    [SerializeField] private Text _respawnTimer;

    // 砲台チャージ表示用
    [SerializeField] private Image _frameImage;
    [SerializeField] private Image _frameBackImage;
    [SerializeField] private Text _countText;

    // ステータス表示用
    [SerializeField] private Image _statusEffectIcon;
    [SerializeField] private Image _oldStatusEffectIcon;
    [SerializeField] private Animator _statusEffectAnimator;

    // リクエストアイコン
    private Sprite _requestStatusIcon = null;

    /// <summary>
    /// Hashed once so the triggers are set by id instead of by string on every call.
    /// </summary>
    private static readonly int ANIMATION_DEAD_TRIGGER = Animator.StringToHash("Dead");
    private static readonly int ANIMATION_GET_EFFECT_TRIGGER = Animator.StringToHash("GetEffect");


    /// <summary>
    /// Separate converters for the count and the timer, so each Text gets its own converter
    /// instance.
    /// </summary>
    private IntToStringConverter _countI2SCnv = new IntToStringConverter();
    private IntToStringConverter _respawnTimerI2SCnv = new IntToStringConverter();


    
    /// <summary>
    /// Exchanges only the character icon and dead-mask sprites between two slots; mask alpha,
    /// count, timer and status icon stay with their slot. Does nothing if either slot is null.
    /// </summary>
    public static void swapTeamUI(GPBattlePlayerUI x, GPBattlePlayerUI y)
    {
        if (x == null || y == null)
        {
            return;
        }

        swapSprite(x._characterIcon, y._characterIcon);
        swapSprite(x._characterMask, y._characterMask);
    }
    

    public void init()
    {
        if (_characterMask != null)
        {
            Color mask = _characterMask.color;
            // Alpha is only flipped when it is approximately at the opposite extreme; any
            // in-between value is left untouched.
            if (Mathf.Approximately(mask.a, 1.0f))
            {
                mask.a = 0.0f;
                _characterMask.color = mask;
            }
        }

        // resetDeathUI also hides the respawn timer through setActiveRespawnUI(false).
        resetDeathUI();
        setCount(0);
    }


    private void Awake()
    {
        
    }


    /// <summary>
    /// Must be called regularly by the owner for requested status icons to appear;
    /// GPCockpitPlayersUI.update calls it for every slot. Returns early while the requested sprite
    /// is already shown, so the trigger fires once per change instead of on every call.
    /// </summary>
    public void update()
    {
        if (_statusEffectIcon == null)
        {
            return;
        }

        // A null request never clears the icon; the current sprite stays.
        if (_requestStatusIcon == null)
        {
            return;
        }

        if (_statusEffectIcon.sprite == _requestStatusIcon)
        {
            return;
        }

        if (_oldStatusEffectIcon != null)
        {
            // The outgoing sprite is copied to the secondary image before being replaced, so the
            // previous icon is kept there.
            _oldStatusEffectIcon.sprite = _statusEffectIcon.sprite;
        }
        
        _statusEffectIcon.sprite = _requestStatusIcon;

        if (_statusEffectAnimator != null)
        {
            _statusEffectAnimator.SetTrigger(ANIMATION_GET_EFFECT_TRIGGER);
        }
    }



    public void setActive(bool isActive)
    {
        // The respawn timer and count text objects are toggled explicitly as well as the root
        // object.
        gameObject.SetActive(isActive);

        if (_respawnTimer != null)
        {
            _respawnTimer.gameObject.SetActive(isActive);
        }

        if (_countText != null)
        {
            _countText.gameObject.SetActive(isActive);
        }
    }



    /// <summary>
    /// Raises the mask to full opacity only if it is currently transparent, but fires the cockpit
    /// Dead trigger on every call.
    /// </summary>
    public void dispDeathUI()
    {
        if (_characterMask != null)
        {
            Color mask = _characterMask.color;
            if (Mathf.Approximately(mask.a, 0.0f))
            {
                mask.a = 1.0f;
                _characterMask.color = mask;
            }
        }

        if (_cockpitAnimator != null)
        {
            _cockpitAnimator.SetTrigger(ANIMATION_DEAD_TRIGGER);
        }
    }



    /// <summary>
    /// Clears the dead-state mask and hides the respawn timer; the cockpit animator is not touched.
    /// </summary>
    public void resetDeathUI()
    {
        if (_characterMask != null)
        {
            Color mask = _characterMask.color;
            if (Mathf.Approximately(mask.a, 1.0f))
            {
                mask.a = 0f;
                _characterMask.color = mask;
            }
        }

        setActiveRespawnUI(false);
    }




    /// <summary>
    /// Returns the slot to its starting display: no death mask, a hidden respawn timer and a count
    /// of 0. The status icon is not reset here; GPCockpitPlayersUI.reset requests the none icon
    /// separately.
    /// </summary>
    public void reset()
    {
        resetDeathUI();
        setActiveRespawnUI(false);
        setCount(0);
    }



    /// <summary>
    /// Either sprite can be null to leave that image's current sprite in place.
    /// </summary>
    public void setCharacterIcon(Sprite icon, Sprite deadIcon)
    {
        if (_characterIcon != null && icon != null)
        {
            _characterIcon.sprite = icon;
        }

        if (_characterMask != null && deadIcon != null)
        {
            _characterMask.sprite = deadIcon;
        }
    }



    /// <summary>
    /// Visibility is controlled through the text alpha instead of the object's active state. The
    /// timer is opaque only when isActive and _respawnTimerEnable are both true.
    /// </summary>
    public void setActiveRespawnUI(bool isActive)
    {
        if (_respawnTimer != null)
        {
            Color timer = _respawnTimer.color;
            timer.a = 0.0f;
            if (isActive && _respawnTimerEnable)
            {
                timer.a = 1.0f;
            }

            _respawnTimer.color = timer;
        }
    }


    public void setRespawnTimer(float time)
    {
        if (_respawnTimer == null || !_respawnTimerEnable)
        {
            return;
        }

        _respawnTimer.cachedTextGenerator.Invalidate();
        // Clearing the text first makes the next assignment differ from the stored value, so Text
        // marks itself dirty even when the converted string equals the old one.
        _respawnTimer.text = null;
        // Remaining seconds are rounded up, e.g. 2.3 shows 3, 0.4 shows 1 and exactly 0 shows 0.
        _respawnTimer.text = _respawnTimerI2SCnv.convert(Mathf.CeilToInt(time));
    }




    /// <summary>
    /// Takes both frame sprites from a FrameSprite that GPCockpitPlayersUI picks by team colour and
    /// screen side.
    /// </summary>
    public void setFrameSprite(GPCockpitPlayersUI.FrameSprite frame)
    {
        if (_frameImage != null)
        {
            _frameImage.sprite = frame.frame;
        }

        if (_frameBackImage != null)
        {
            _frameBackImage.sprite = frame.frameBack;
        }
    }


    public void setCount(int count)
    {
        if (_countText == null)
        {
            return;
        }

        // Both generator caches are invalidated and the text cleared before the new value is set,
        // so the Text rebuilds even if the converted string equals the current one.
        _countText.cachedTextGenerator.Invalidate();
        _countText.cachedTextGeneratorForLayout.Invalidate();
        _countText.text = null;
        _countText.text = _countI2SCnv.convert(count);
    }




    /// <summary>
    /// Only records the request; the sprite is shown on the next update() call.
    /// </summary>
    public void setStatusEffectIcon(Sprite icon)
    {
        _requestStatusIcon = icon;
    }




    private static void swapSprite(Image x, Image y)
    {
        if (x == null || y == null)
        {
            return;
        }

        Sprite temp = x.sprite;
        x.sprite = y.sprite;
        y.sprite = temp;
    }
}
