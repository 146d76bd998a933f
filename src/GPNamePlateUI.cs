/*
 * Keeps one name plate per player index on a battle overlay and updates it from game events: team
 * frame and crown sprites, a count text, a skill cooldown display and a failed-skill popup. Each
 * plate is a serializable struct built from smaller structs, each holding Unity component
 * references and a reverseUI that mirrors its own layout horizontally. Listener callbacks find the
 * plate by player index, change it, and call resize so the frame width and counter position follow
 * the counter's digit count. Because plates are value types, methods that change struct fields
 * copy the plate, edit it and store it back in the array.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Most listener methods are empty; the ones with bodies send crystal count, stock count, MVP,
/// skill cooldown and failed-skill events to a plate.
/// </summary>
public class GPNamePlateUI : MonoBehaviour, GPRuleCrystal.ITeamInfoListener, GPRuleCrystal.IMemberInfoListener, GPRuleClassic.IMemberInfoListener, Player.IChangeParamsListener, Player.IActionListener, AbstractGPRule.ITeamInfoListenerBase, AbstractGPRule.IMemberInfoListenerBase
{
    /// <summary>
    /// Filled in per plate from the inspector. A copy taken from _namePlates must be written back
    /// when fields such as isReverse, countDigit, nameWidth or the skill converter change; changes
    /// made only through component references take effect without it.
    /// </summary>
    [Serializable]
    private struct NamePlate
    {
        /// <summary>
        /// Fixed extra width added to the frame in resize, and also the gap between the frame edge
        /// and the counter.
        /// </summary>
        private const float BAR_CAP_WIDTH = 10f;
        public CanvasGroup plateObj;
        public RectTransform transform;
        public RectTransform frameTransform;
        public Animator animator;
        [Serializable]
        public struct Frame
        {
            public Image frame;
            public RectTransform transform;
            public void setFrameImage(Sprite frameSprite)
            {
                if (frame != null)
                {
                    frame.sprite = frameSprite;
                }
            }
            /// <summary>
            /// Mirrors by negating the x scale, so a second call restores the original; children of
            /// this transform are flipped along with it.
            /// </summary>
            public void reverseUI()
            {
                if (transform == null)
                {
                    return;
                }

                var scale = transform.localScale;
                scale.x *= -1f;
                transform.localScale = scale;
            }
        }
        public Frame frame;
        [Serializable]
        public struct Name
        {
            /// <summary>
            /// Added to the font size to give the text rect its height while shown.
            /// </summary>
            private const float ADD_TEXT_SIZE_Y = 6f;
            public GameObject name;
            public uGUISingleLineText nameText;
            public RectTransform transform;
            /// <summary>
            /// Cached preferred width of the text, refreshed by both setPlayerName overloads;
            /// getLeft and getRight use it rather than the rect width.
            /// </summary>
            public float nameWidth;
            public float getHorizontalSize()
            {
                if (!isActive())
                {
                    return 0f;
                }
                return nameWidth;
            }
            /// <summary>
            /// Visibility is the text rect height, not the object's active state: a font size of 30
            /// gives height 36 when shown and 0 when hidden, and isActive reads that height back.
            /// </summary>
            public void setActive(bool isActive)
            {
                if (nameText == null)
                {
                    return;
                }
                var sizeDelta = nameText.rectTransform.sizeDelta;
                sizeDelta.y = isActive ? nameText.fontSize + ADD_TEXT_SIZE_Y : 0f;
                nameText.rectTransform.sizeDelta = sizeDelta;
            }
            public bool isActive()
            {
                return nameText != null ? nameText.rectTransform.sizeDelta.y > 0f : false;
            }
            public void setPosition(float x)
            {
                if (transform == null)
                {
                    return;
                }
                transform.anchoredPosition = new Vector2(x, transform.anchoredPosition.y);
            }
            /// <summary>
            /// Returns 0 when the transform is missing, otherwise anchored x plus nameWidth, or the
            /// bare x while hidden; x 20 with width 150 gives 170.
            /// </summary>
            public float getRight()
            {
                if (transform == null)
                {
                    return 0f;
                }

                var x = transform.anchoredPosition.x;
                x += getHorizontalSize();

                return x;
            }
            public float getLeft()
            {
                if (transform == null)
                {
                    return 0f;
                }

                var x = transform.anchoredPosition.x;
                x -= getHorizontalSize();

                return x;
            }
            public void setPlayerName(string playerName)
            {
                if (nameText == null)
                {
                    return;
                }
                nameText.text = playerName;
                nameWidth = nameText.preferredWidth;
            }
            /// <summary>
            /// Fills the text through UIUtility from the player index, name and locale key, then
            /// caches the preferred width as the first overload does.
            /// </summary>
            public void setPlayerName(int playerIndex, string playerName, string localeKey)
            {
                UIUtility.setLocaleName(nameText, playerIndex, playerName, localeKey, SingletonBase<LocaleManager>.getInstance());
                nameWidth = nameText.preferredWidth;
            }
            /// <summary>
            /// Mirrors around the parent: anchor and pivot x become 1 minus themselves (0.2 becomes
            /// 0.8) and anchored x is negated, so a second call restores the layout. Nothing
            /// changes unless both transform and nameText are set.
            /// </summary>
            public void reverseUI()
            {
                if (transform == null || nameText == null)
                {
                    return;
                }

                var outPos = transform.anchoredPosition;
                transform.anchorMin = reverseX(transform.anchorMin);
                transform.anchorMax = reverseX(transform.anchorMax);
                transform.pivot = reverseX(transform.pivot);
                outPos.x = -outPos.x;
                transform.anchoredPosition = outPos;
            }
            private Vector2 reverseX(Vector2 v)
            {
                v.x = 1f - v.x;
                return v;
            }
        }
        public Name playerName;
        [Serializable]
        public struct CrownIcon
        {
            /// <summary>
            /// Crown visibility is this CanvasGroup's alpha; isActive treats only an alpha close to
            /// 1 as shown.
            /// </summary>
            public CanvasGroup crown;
            public Image crownImage;
            public RectTransform transform;
            public void setCrownImage(Sprite crownSprite)
            {
                if (crownImage != null)
                {
                    crownImage.sprite = crownSprite;
                }
            }
            /// <summary>
            /// Width counts only while shown and comes from the rect's sizeDelta x.
            /// </summary>
            public float getHorizontalSize()
            {
                if (!isActive() || (transform == null))
                {
                    return 0f;
                }
                return transform.sizeDelta.x;
            }
            public void setActive(bool isActive)
            {
                if (crown == null)
                {
                    return;
                }
                var alpha = 0f;
                if (isActive)
                {
                    alpha = 1f;
                }
                crown.alpha = alpha;
            }
            public bool isActive()
            {
                return crown != null ? Mathf.Approximately(crown.alpha, 1f) : false;
            }
            public void setPosition(float x)
            {
                if (transform == null)
                {
                    return;
                }
                transform.anchoredPosition = new Vector2(x, transform.anchoredPosition.y);
            }
            /// <summary>
            /// Hides only the icon; the animator's crown flag is cleared separately by
            /// NamePlate.reset.
            /// </summary>
            public void reset()
            {
                setActive(false);
            }
            public void reverseUI()
            {
                if (transform == null)
                {
                    return;
                }

                var outPos = transform.anchoredPosition;
                transform.anchorMin = reverseX(transform.anchorMin);
                transform.anchorMax = reverseX(transform.anchorMax);
                transform.pivot = reverseX(transform.pivot);
                outPos.x = -outPos.x;
                transform.anchoredPosition = outPos;
            }
            private Vector2 reverseX(Vector2 v)
            {
                v.x = 1f - v.x;
                return v;
            }
        }
        public CrownIcon crown;
        [Serializable]
        public struct Counter
        {
            /// <summary>
            /// Width per digit used to size the counter; a two-digit count takes 56.
            /// </summary>
            private const float DIGIT_WIDTH = 28f;
            public RectTransform transform;
            public Text countText;

            /// <summary>
            /// Number of characters before the first NUL in the last string given to setCount, read
            /// by getHorizontalSize.
            /// </summary>
            public int countDigit;
            public float getHorizontalSize()
            {
                if (!isActive())
                {
                    return 0f;
                }
                return DIGIT_WIDTH * countDigit;
            }
            /// <summary>
            /// Shown state is the text colour's alpha, so hiding keeps the text but makes it
            /// transparent.
            /// </summary>
            public void setActive(bool isActive)
            {
                if (countText == null)
                {
                    return;
                }
                var alpha = 0f;
                if (isActive)
                {
                    alpha = 1f;
                }
                var color = countText.color;
                color.a = alpha;
                countText.color = color;
            }
            public bool isActive()
            {
                return countText != null ? Mathf.Approximately(countText.color.a, 1f) : false;
            }
            public void setCount(string count)
            {
                if (countText == null)
                {
                    return;
                }
                // Digit count is the index of the first NUL, so the converter's string is expected
                // to be NUL-padded; with no NUL, the whole string length is used as the digit
                // count.
                var nulIndex = count.IndexOf('\0');
                countDigit = nulIndex >= 0 ? nulIndex : count.Length;

                // The cached generators are invalidated and the text cleared before assignment so
                // the Text rebuilds even when the new string compares equal to the current one,
                // for example if the same string object comes back with changed contents.
                countText.cachedTextGenerator.Invalidate();
                countText.cachedTextGeneratorForLayout.Invalidate();
                countText.text = null;
                countText.text = count;
            }
            public void setPosition(float x)
            {
                if (transform == null)
                {
                    return;
                }
                transform.anchoredPosition = new Vector2(x, transform.anchoredPosition.y);
            }
            /// <summary>
            /// Anchored x minus the digit width; 0 when the transform is missing, and the bare x
            /// while the text is hidden.
            /// </summary>
            public float getLeft()
            {
                if (transform == null)
                {
                    return 0f;
                }

                var x = transform.anchoredPosition.x;
                x -= getHorizontalSize();

                return x;
            }
            public float getRight()
            {
                if (transform == null)
                {
                    return 0f;
                }

                var x = transform.anchoredPosition.x;
                x += getHorizontalSize();

                return x;
            }
            /// <summary>
            /// Shows "0", which gives countDigit 1 and a width of 28 while visible.
            /// </summary>
            public void reset()
            {
                setCount("0");
            }
            public void reverseUI()
            {
                if (transform == null)
                {
                    return;
                }

                var outPos = transform.anchoredPosition;
                transform.anchorMin = reverseX(transform.anchorMin);
                transform.anchorMax = reverseX(transform.anchorMax);
                transform.pivot = reverseX(transform.pivot);
                outPos.x = -outPos.x;
                transform.anchoredPosition = outPos;
            }
            private Vector2 reverseX(Vector2 v)
            {
                v.x = 1f - v.x;
                return v;
            }
        }
        public Counter counter;
        [Serializable]
        public struct SkillIcon
        {
            /// <summary>
            /// Fixed width the skill icon adds to the frame, whether or not an icon is set.
            /// </summary>
            private const float SKILL_FRAME_SIZE = 67f;
            public RectTransform transform;
            public Image icon;
            public Image iconCooldown;
            public Text cooldownText;
            public IntToStringConverter cooldownI2SCnv;
            /// <summary>
            /// Creates the cooldown converter only if the inspector left it unset; setCooldownTimer
            /// writes no text while the converter is null.
            /// </summary>
            public void init()
            {
                if (cooldownI2SCnv == null)
                {
                    cooldownI2SCnv = new IntToStringConverter();
                }
            }
            public float getHorizontalSize()
            {
                return SKILL_FRAME_SIZE;
            }
            /// <summary>
            /// Text is transparent at exactly zero remaining time and opaque otherwise, and shows
            /// the time rounded up, so 2.1 seconds shows 3. The gauge is updated even when the text
            /// or converter is missing.
            /// </summary>
            public void setCooldownTimer(float time, float maxTime)
            {
                if ((cooldownText != null) && (cooldownI2SCnv != null))
                {
                    var color = cooldownText.color;
                    color.a = 0f;
                    if (time != 0)
                    {
                        color.a = 1f;
                    }
                    cooldownText.color = color;
                    cooldownText.cachedTextGenerator.Invalidate();
                    cooldownText.cachedTextGeneratorForLayout.Invalidate();
                    cooldownText.text = null;
                    cooldownText.text = cooldownI2SCnv.convert(Mathf.CeilToInt(time));
                }
                updateGauge(time, maxTime);
            }
            public void setSkillIcon(Sprite skillIcon, Sprite cooldonwIcon)
            {
                if (icon != null)
                {
                    icon.sprite = skillIcon;
                }
                if (iconCooldown != null)
                {
                    iconCooldown.sprite = cooldonwIcon;
                }
            }
            public void reset()
            {
                setCooldownTimer(0f, 0f);
            }
            /// <summary>
            /// The fill is the rounded-up ratio: 3 of 10 seconds gives 0.3, then 1, and zero
            /// remaining gives 0, so the gauge is either full or empty. The divide is given 0 as
            /// its fallback value.
            /// </summary>
            private void updateGauge(float cooldownTime, float maxTime)
            {
                if (iconCooldown == null)
                {
                    return;
                }
                var standardTime = MathUtility.safeDivide(cooldownTime, maxTime, 0f);
                iconCooldown.fillAmount = Mathf.Ceil(standardTime);
            }
            public void reverseUI()
            {
                if (transform == null)
                {
                    return;
                }

                var outPos = transform.anchoredPosition;
                transform.anchorMin = reverseX(transform.anchorMin);
                transform.anchorMax = reverseX(transform.anchorMax);
                transform.pivot = reverseX(transform.pivot);
                outPos.x = -outPos.x;
                transform.anchoredPosition = outPos;
            }
            private Vector2 reverseX(Vector2 v)
            {
                v.x = 1f - v.x;
                return v;
            }
        }
        public SkillIcon skill;
        [Serializable]
        public struct ErrorSkillPopup
        {
            public Animator popupAnimator;
            public RectTransform transform;
            public Image icon;
            /// <summary>
            /// Sprites kept from init; reverseUI switches the icon between them.
            /// </summary>
            private Sprite leftPopup;
            private Sprite rightPopup;

            public void init(Sprite leftPopup, Sprite rightPopup)
            {
                this.leftPopup = leftPopup;
                this.rightPopup = rightPopup;

                setIcon(this.leftPopup);
            }

            /// <summary>
            /// Fires the popup trigger only while layer 0 is in the standby state, so failures
            /// during a popup that is already playing do not queue another.
            /// </summary>
            public void playPopup()
            {
                if (popupAnimator == null)
                {
                    return;
                }

                if (popupAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != ANIM_ERROR_SKILL_STANDBY)
                {
                    return;
                }

                popupAnimator.SetTrigger(ANIM_POPUP_TRIGGER);
            }

            /// <summary>
            /// Switches the icon to the other side's sprite (the right sprite becomes left,
            /// anything else becomes right), then mirrors the transform like the other parts.
            /// </summary>
            public void reverseUI()
            {
                setIcon(getReverseIcon());

                if (transform == null)
                {
                    return;
                }

                var outPos = transform.anchoredPosition;
                transform.anchorMin = reverseX(transform.anchorMin);
                transform.anchorMax = reverseX(transform.anchorMax);
                transform.pivot = reverseX(transform.pivot);
                outPos.x = -outPos.x;
                transform.anchoredPosition = outPos;
            }

            private Vector2 reverseX(Vector2 v)
            {
                v.x = 1f - v.x;
                return v;
            }

            private Sprite getReverseIcon()
            {
                if(icon == null)
                {
                    return null;
                }

                return (icon.sprite == rightPopup) ? leftPopup : rightPopup;
            }

            private void setIcon(Sprite icon)
            {
                if (this.icon == null)
                {
                    return;
                }

                this.icon.sprite = icon;
            }
        }
        public ErrorSkillPopup errorSkill;
        /// <summary>
        /// Set by resetNamePlates for the listed player indices; setActivePlate ignores plates
        /// without it.
        /// </summary>
        public bool isPlayerTargeting;
        /// <summary>
        /// Cleared by init and toggled by each reverseUI; resize uses it to put the counter on one
        /// side or the other.
        /// </summary>
        public bool isReverse;

        /// <summary>
        /// Applies the team sprites, readies the skill converter and popup sprites, and clears
        /// isReverse; the caller must store the struct back for these field changes to persist.
        /// </summary>
        public void init(Sprite frameSprite, Sprite leftErrorSkillPopup, Sprite rightErrorSkillPopup, Sprite crownImage)
        {
            frame.setFrameImage(frameSprite);
            skill.init();
            errorSkill.init(leftErrorSkillPopup, rightErrorSkillPopup);
            crown.setCrownImage(crownImage);

            isReverse = false;
        }
        /// <summary>
        /// Plate visibility is the CanvasGroup alpha, 1 or 0, which isActiveSelf reads back.
        /// </summary>
        public void setActive(bool isActive)
        {
            if (plateObj == null)
            {
                return;
            }
            var alpha = 1f;
            if (!isActive)
            {
                alpha = 0f;
            }
            plateObj.alpha = alpha;
        }
        public bool isActiveSelf()
        {
            if (plateObj == null)
            {
                return false;
            }
            return Mathf.Approximately(plateObj.alpha, 1f);
        }
        public void setActiveCrown(bool isActive)
        {
            if ((animator == null) || !animator.gameObject.activeInHierarchy)
            {
                return;
            }
            animator.SetBool(ANIM_CROWN_BOOL, isActive);
        }
        /// <summary>
        /// Frame width is skill width plus visible counter width plus the cap: a two-digit count
        /// gives 67 + 56 + 10 = 133, or 77 when the counter is hidden. Unmirrored, the counter sits
        /// at -(counter width + 10), which is -66 in that example; mirrored, it sits at +10.
        /// </summary>
        public void resize()
        {
            var skillWidth = skill.getHorizontalSize();
            var counterWidth = counter.getHorizontalSize();
            var frameWidth = skillWidth + counterWidth + BAR_CAP_WIDTH;
            frameTransform.sizeDelta = new Vector2(frameWidth, frameTransform.sizeDelta.y);

            if (!isReverse)
            {
                counter.setPosition(-counterWidth - BAR_CAP_WIDTH);
            }
            else
            {
                counter.setPosition(BAR_CAP_WIDTH);
            }
        }

        /// <summary>
        /// Clears cooldown, count and crown, then resizes so the frame matches the reset counter.
        /// </summary>
        public void reset()
        {
            skill.reset();
            counter.reset();
            crown.reset();
            setActiveCrown(false);

            resize();
        }

        /// <summary>
        /// Toggles isReverse first so the final resize places the counter for the new side; every
        /// part mirrors itself, so two calls return the plate to its first layout.
        /// </summary>
        public void reverseUI()
        {
            isReverse = !isReverse;
            frame.reverseUI();
            playerName.reverseUI();
            crown.reverseUI();
            skill.reverseUI();
            counter.reverseUI();
            errorSkill.reverseUI();
            resize();
        }
    }
    /// <summary>
    /// Animator hashes shared by all plates: the crown bool, the popup trigger, and the standby
    /// state that gates the trigger.
    /// </summary>
    public static readonly int ANIM_CROWN_BOOL = Animator.StringToHash("Crown");
    public static readonly int ANIM_POPUP_TRIGGER = Animator.StringToHash("Popup");
    public static readonly int ANIM_ERROR_SKILL_STANDBY = Animator.StringToHash("ErrorSkillStandby");

    /// <summary>
    /// One converter per player index, used by onChangeCrystalCount and onChangeStockCount to turn
    /// counts into counter text; indices these six entries don't cover get no count update.
    /// </summary>
    private IntToStringConverter[] _counterI2SCnvs = new IntToStringConverter[]
      {
			new IntToStringConverter(),
			new IntToStringConverter(),
			new IntToStringConverter(),
			new IntToStringConverter(),
			new IntToStringConverter(),
			new IntToStringConverter(),
		};
    [SerializeField]
    private GameObject _namePlateRoot;
    [SerializeField]
    private NamePlate[] _namePlates;
    [SerializeField]
    private MoveCrown _moveCrown;
    /// <summary>
    /// Sprites chosen per team in init; any team value other than red or blue gets the blue pair.
    /// </summary>
    [SerializeField]
    private Sprite _redTeamFrame;
    [SerializeField]
    private Sprite _blueTeamFrame;
    [SerializeField]
    private Sprite _redCrown;
    [SerializeField]
    private Sprite _blueCrown;
    [SerializeField]
    private Sprite _leftErrorSkillPopup;
    [SerializeField]
    private Sprite _rightErrorSkillPopup;
    /// <summary>
    /// Sets up the crown mover, then initialises the plate with team sprites for each index 0 to 7
    /// that is valid in both the player parameters and the plate array. The classic rule hides the
    /// crown icon. Red plates are mirrored, which also resizes them, blue plates are only resized,
    /// and other teams get neither.
    /// </summary>
    public void init(GPMapInfoTypedef.RULE_TYPE ruleType, PlayerController player, BattleCameraController battleCamera)
    {
        if (_moveCrown != null)
        {
            _moveCrown.init(this, player, battleCamera);
        }
        if (_namePlates == null)
        {
            return;
        }
        var sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        var playerParams = sceneManager.param.multiplayParam.playerParams;
        if (playerParams == null)
        {
            return;
        }
        for (int i = 0; i < 8; i++)
        {
            if (!playerParams.isValidIndex(i)
               || !_namePlates.isValidIndex(i))
            {
                continue;
            }
            var playerParam = playerParams[i];
            var namePlate = _namePlates[i];
            Sprite frameSprite = null;
            Sprite crownImage = null;
            switch ((MoveSceneParam.GPTeamParam.TEAM_TYPE)playerParam.team)
            {
                case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                    frameSprite = _redTeamFrame;
                    crownImage = _redCrown;
                    break;
                case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                    frameSprite = _blueTeamFrame;
                    crownImage = _blueCrown;
                    break;
                default:
                    frameSprite = _blueTeamFrame;
                    crownImage = _blueCrown;
                    break;
            }
            namePlate.init(frameSprite, _leftErrorSkillPopup, _rightErrorSkillPopup, crownImage);
            switch (ruleType)
            {
                case GPMapInfoTypedef.RULE_TYPE.CRYSTAL:
                    break;
                case GPMapInfoTypedef.RULE_TYPE.CLASSIC:
                    namePlate.crown.setActive(false);
                    break;
            }
            switch ((MoveSceneParam.GPTeamParam.TEAM_TYPE)playerParam.team)
            {
                case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                    namePlate.reverseUI();
                    break;
                case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                    namePlate.resize();
                    break;
                default:
                    break;
            }
            // Stores the edited copy back; without it the isReverse flag, the popup sprites and
            // any converter created in init would be lost.
            _namePlates[i] = namePlate;
        }
    }

    /// <summary>
    /// Must be called by the owning code, since Unity itself calls only a method named Update.
    /// </summary>
    public void update()
    {
        if (_moveCrown == null)
        {
            return;
        }

        _moveCrown.update();
    }

    /// <summary>
    /// Turns the root on, resets and hides every plate, then marks and shows only the plates for
    /// the given player indices, skipping invalid ones. Unlisted plates stay hidden, because
    /// setActivePlate acts only on plates marked here.
    /// </summary>
    public void resetNamePlates(int[] playerIndices)
    {
        if (_namePlateRoot == null || _namePlates == null)
        {
            return;
        }

        _namePlateRoot.SetActive(true);

        for (int i = 0; i < _namePlates.Length; ++i)
        {
            var plate = _namePlates[i];
            plate.reset();
            plate.setActive(false);

            _namePlates[i] = plate;
        }

        for (int i = 0; i < playerIndices.Length; ++i)
        {
            var playerIndex = playerIndices[i];

            if (!_namePlates.isValidIndex(playerIndex))
            {
                continue;
            }

            var plate = _namePlates[playerIndex];
            plate.isPlayerTargeting = true;
            plate.setActive(true);

            _namePlates[playerIndex] = plate;
        }
    }

    /// <summary>
    /// Writes through the array element itself, so no copy or write-back is needed.
    /// </summary>
    public void setSkillIcon(int playerIndex, Sprite skillIcon, Sprite cooldonwIcon)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return;
        }
        _namePlates[playerIndex].skill.setSkillIcon(skillIcon, cooldonwIcon);
    }

    /// <summary>
    /// Edits the array element in place, which keeps the newly cached nameWidth.
    /// </summary>
    public void setPlayerName(int playerIndex, string playerName, string localeKey)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return;
        }
        _namePlates[playerIndex].playerName.setPlayerName(playerIndex, playerName, localeKey);
        _namePlates[playerIndex].resize();
    }

    /// <summary>
    /// Shows or hides every plate's name through its text height.
    /// </summary>
    public void setActiveNames(bool isActive)
    {
        for (int i = 0; i < _namePlates.Length; ++i)
        {
            _namePlates[i].playerName.setActive(isActive);
        }
    }

    /// <summary>
    /// Clamps the position so the whole plate stays inside the canvas pixel rect, allowing for its
    /// size, scale and pivot: a 200-wide plate at scale 1 with pivot 0.5 on a 1920-wide rect gets x
    /// between 100 and 1820. The result is set as the plate's world position.
    /// </summary>
    public void setNamePlatePosition(Canvas canvas, Vector3 position, int index)
    {
        if ((canvas == null)
           || (_namePlates == null))
        {
            return;
        }

        if (!_namePlates.isValidIndex(index))
        {
            return;
        }

        var namePlate = _namePlates[index];
        if (namePlate.transform == null)
        {
            return;
        }

        var canvasRect = canvas.pixelRect;
        RectTransform nameTf = namePlate.transform;

        position.x = Mathf.Clamp(position.x,
                                  canvasRect.xMin + nameTf.sizeDelta.x * nameTf.lossyScale.x * nameTf.pivot.x,
                                  canvasRect.xMax - nameTf.sizeDelta.x * nameTf.lossyScale.x * (1f - nameTf.pivot.x));
        position.y = Mathf.Clamp(position.y,
                                  canvasRect.yMin + nameTf.sizeDelta.y * nameTf.lossyScale.y * nameTf.pivot.y,
                                  canvasRect.yMax - nameTf.sizeDelta.y * nameTf.lossyScale.y * (1f - nameTf.pivot.y));

        nameTf.position = position;
    }

    /// <summary>
    /// Ignored for plates that resetNamePlates did not mark, so only targeted players can be shown
    /// or hidden here.
    /// </summary>
    public void setActivePlate(int playerIndex, bool isActive)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return;
        }

        var plate = _namePlates[playerIndex];

        if (!plate.isPlayerTargeting)
        {
            return;
        }

        plate.setActive(isActive);
        _namePlates[playerIndex] = plate;
    }

    public bool isActivePlate(int playerIndex)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return false;
        }

        var plate = _namePlates[playerIndex];

        return plate.isActiveSelf();
    }

    /// <summary>
    /// Plays the crown sound on every activation, then shows the crown icon, sets the animator flag
    /// and resizes; a copy is enough because these calls only change referenced components.
    /// </summary>
    public void setActiveCrown(int playerIndex, bool isActive)
    {
        if (isActive)
        {
            UIUtility.playUISE("SE_btl_cmn_59");
        }

        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return;
        }
        var namePlate = _namePlates[playerIndex];
        namePlate.crown.setActive(isActive);
        namePlate.setActiveCrown(isActive);
        namePlate.resize();
    }

    /// <summary>
    /// Team-level crystal and point changes have no plate display; only the MVP change is acted on.
    /// </summary>
    public void onChangeCrystalCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int crystalCount) { }
    public void onChangeTotalPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point) { }
    /// <summary>
    /// Moves the crown to the given player through MoveCrown; memberIndex and isMvp are not read.
    /// </summary>
    public void onChangeMvp(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex, int playerIndex, bool isMvp)
    {
        if (_moveCrown == null)
        {
            return;
        }

        _moveCrown.setTo(team, playerIndex);
    }
    public void onBonus(MoveSceneParam.GPTeamParam.TEAM_TYPE team, GPRuleCrystal.BONUS_TYPE bonusType, int addPoint) { }
    public void onChangeBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point) { }

    /// <summary>
    /// Converts the count with that player's own converter, sets the counter and resizes, so going
    /// from 9 to 10 widens the frame by 28; the copy is stored back because setCount updates
    /// countDigit.
    /// </summary>
    public void onChangeCrystalCount(int playerIndex, int crystalCount)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex)
           || (_counterI2SCnvs == null || !_counterI2SCnvs.isValidIndex(playerIndex)))
        {
            return;
        }
        var namePlate = _namePlates[playerIndex];
        namePlate.counter.setCount(_counterI2SCnvs[playerIndex].convert(crystalCount));
        namePlate.resize();
        _namePlates[playerIndex] = namePlate;
    }
    public void onChangePlayerSpeedLv(int playerIndex, int speedLv) { }
    public void onChangePlayerFirepower(int playerIndex, int firepower) { }
    public void onChangePlayerBombMax(int playerIndex, int bombMax) { }
    public void onChangePlayerKickable(int playerIndex, bool kickable) { }
    public void onChangePlayerPunchable(int playerIndex, bool punchable) { }
    public void onChangePlayerLiftable(int playerIndex, bool liftable) { }
    public void onChangePlayerFullFire(int playerIndex, bool fullFire) { }
    public void onChangePlayerBombType(int playerIndex, Bomb.TYPE bombType) { }
    public void onStartPlayerSkillCoolTime(int playerIndex) { }
    /// <summary>
    /// Shows the remaining time and the gauge; only referenced components change, so the copy needs
    /// no write-back.
    /// </summary>
    public void onChangePlayerSkillCoolTime(int playerIndex, float remainingTime, float coolTime)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return;
        }
        var namePlate = _namePlates[playerIndex];
        namePlate.skill.setCooldownTimer(remainingTime, coolTime);
    }
    /// <summary>
    /// Zero time hides the cooldown text and empties the gauge.
    /// </summary>
    public void onEndPlayerSkillCoolTime(int playerIndex)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return;
        }
        var namePlate = _namePlates[playerIndex];
        namePlate.skill.setCooldownTimer(0f, 0f);
    }
    public void onStartPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option) { }
    public void onEndPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option) { }

    /// <summary>
    /// Mirrors every plate whose index init would have covered; reverseUI is called on the array
    /// element itself, so the isReverse change stays stored.
    /// </summary>
    public void swapTeamUI()
    {
        var sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        var playerParams = sceneManager.param.multiplayParam.playerParams;
        if (playerParams == null)
        {
            return;
        }

        for (int i = 0; i < 8; i++)
        {
            if (!playerParams.isValidIndex(i)
              || !_namePlates.isValidIndex(i))
            {
                continue;
            }

            _namePlates[i].reverseUI();
        }
    }

    public void onStartPlayer(int playerIndex) { }
    public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi) { }
    public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType) { }
    public void onPutBomb(int playerIndex) { }
    public void onPutSpecialBomb(int playerIndex) { }
    /// <summary>
    /// Plays the failed-skill popup, which is ignored unless its animator is in standby.
    /// </summary>
    public void onFailedToInvokeSpecialSkill(int playerIndex)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex))
        {
            return;
        }
        var namePlate = _namePlates[playerIndex];

        namePlate.errorSkill.playPopup();
    }
    public void onKickBomb(int playerIndex) { }
    public void onPunchBomb(int playerIndex) { }
    public void onLiftBomb(int playerIndex) { }
    public void onThrowBomb(int playerIndex) { }
    public void onHitFire(int playerIndex, int fireInvokerIndex) { }
    public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex) { }
    public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex) { }
    /// <summary>
    /// Takes the same path as the crystal count into the same counter, so whichever event fires
    /// last sets the shown number.
    /// </summary>
    public void onChangeStockCount(int playerIndex, int stockCount)
    {
        if ((_namePlates == null) || !_namePlates.isValidIndex(playerIndex)
           || (_counterI2SCnvs == null || !_counterI2SCnvs.isValidIndex(playerIndex)))
        {
            return;
        }
        var namePlate = _namePlates[playerIndex];
        namePlate.counter.setCount(_counterI2SCnvs[playerIndex].convert(stockCount));
        namePlate.resize();
        _namePlates[playerIndex] = namePlate;
    }
}
