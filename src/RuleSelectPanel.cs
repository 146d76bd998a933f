/*
 * Drives the rule-setting panel. It wires each RuleButton to this panel and sets up pad
 * navigation, which differs between building a room and changing an existing room's settings. It
 * scrolls the content so the selected button stays inside the mask, and on close copies each
 * button's value into the GameSceneManager singleton's parameters. show must run before close,
 * because close reads the invite flag that show stores. Selection changes arrive through
 * onSelectCallback, which hands a short scroll coroutine to the worker that Start binds to this
 * component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RuleSelectPanel : PanelButtonSelector, IRuleSelect
{
	/// <summary>
	/// Names of the panel's state-machine states, registered in Awake.
	/// </summary>
	private struct STATE
	{
		public const string CLOSE = "close";
		public const string OPEN = "open";
        public const string MAIN = "main";
        public const string WAIT = "wait";
	}

	private const float SCROLL_DURATION = 0.1f;

	/// <summary>
	/// SCROLL_DURATION times SCROLL_RATIO is 1, so the lerp factor in smoothMove reaches 1 just as
	/// the scroll time runs out.
	/// </summary>
	private const float SCROLL_RATIO = 10.0f;

	[SerializeField]
	private RuleButton _setCountButton;

	[SerializeField]
	private RuleButton _timeLimitButton;

	[SerializeField]
	private RuleButton _startPointButton;

    [SerializeField]
    private RuleButton _revengeCartButton;

    [SerializeField]
	private RuleButton _pressureBlockButton;

	[SerializeField]
	private RuleButton _skullButton;
	
    [SerializeField]
	private RuleButton _skillButton;

    [SerializeField]
    private RuleButton _playerMaxButton;

	[SerializeField]
	private RuleButton _roomTypeButton;

	[SerializeField]
	private GameObject _unSelectableMask;

    [SerializeField]
    private RuleButton _battleTypeButton;

	[SerializeField]
	private RectTransform _contentTransform;

	[SerializeField]
	private RectTransform _maskTransform;

	[SerializeField]
	private Animator _upArrow;

	[SerializeField]
	private Animator _downArrow;

	/// <summary>
	/// Last button reported to onSelectCallback, used to detect a move from the skill button to the
	/// set-count button.
	/// </summary>
	private RuleButton _prevSelectedButton = null;

    /// <summary>
    /// Stored by show and read by close, where it overrides the room type value.
    /// </summary>
    private bool _isInviting = false;

    private CoroutineWorker _worker = new CoroutineWorker();


    /// <summary>
    /// Hands this panel to each assigned button; buttons left unassigned are skipped, so any subset
    /// may be wired.
    /// </summary>
    public override void init()
    {
		if (null != _setCountButton)
		{
			_setCountButton.init(this);
		}

		if (null != _timeLimitButton)
		{
			_timeLimitButton.init(this);
		}

		if (null != _startPointButton)
		{
			_startPointButton.init(this);
		}

        if (null != _revengeCartButton)
        {
            _revengeCartButton.init(this);
        }

        if (null != _pressureBlockButton)
		{
			_pressureBlockButton.init(this);
		}

		if (null != _skullButton)
		{
			_skullButton.init(this);
		}

		if (null != _skillButton)
		{
			_skillButton.init(this);
		}

        if (null != _playerMaxButton)
		{
			_playerMaxButton.init(this);
		}

		if (null != _roomTypeButton)
		{
			_roomTypeButton.init(this);
		}

        if (null != _battleTypeButton)
        {
            _battleTypeButton.init(this);
        }
    }

	public void show(PanelButtonSelector prevPanel, bool isSettingRoom, bool isInviting = false)
	{
		// 親クラスのshowを呼ぶ
		base.show( prevPanel );

		// 部屋設定画面
		if (isSettingRoom)
		{
			// Changing room settings: focus starts on set count, which wraps with skill, and
			// roomChanging true leaves set count's up link as it is; the mask is turned on.
			setRuleChangeNavigation();
            enableRoomTypeButton(!isInviting, true);
            // マスクをかける
            if (null != _unSelectableMask)
			{
				_unSelectableMask.SetActive(true);
			}
		}
		// 部屋建て画面
		else
		{
			// Building a room: focus starts on battle type, which wraps with skill, and set
			// count's up link is relinked around the room type button.
			setDefaultNavigation();
            enableRoomTypeButton(!isInviting, false);
            // マスクをかけない
            if (null != _unSelectableMask)
			{
				_unSelectableMask.SetActive(false);
			}
		}

        _isInviting = isInviting;
    }

	/// <summary>
	/// Selects set count and joins it with the skill button in a loop: up from set count goes to
	/// skill, down from skill goes to set count. Navigation is a struct, so each is copied, changed
	/// and assigned back; changing the copy alone would have no effect. Nothing changes if either
	/// button is missing.
	/// </summary>
	public void setRuleChangeNavigation()
	{
		if (null == _setCountButton || null == _skillButton)
		{
			return;
		}

		Button firstButton = _skillButton.button;

		EventSystem.current.SetSelectedGameObject(_setCountButton.gameObject);
		Navigation firstNav = _setCountButton.button.navigation;
		firstNav.selectOnUp = firstButton;
		_setCountButton.button.navigation = firstNav;

		Navigation bottomNav = firstButton.navigation;
		bottomNav.selectOnDown = _setCountButton.button;
		firstButton.navigation = bottomNav;
	}

	/// <summary>
	/// Selects battle type and loops it with skill the same way, then points set count's up link at
	/// the room type button, or at player max when no room type button is assigned.
	/// </summary>
	public void setDefaultNavigation()
	{
		if (null == _battleTypeButton || null == _skillButton || null == _setCountButton)
		{
			return;
		}

		EventSystem.current.SetSelectedGameObject(_battleTypeButton.gameObject);
		Navigation firstNav = _battleTypeButton.button.navigation;
		firstNav.selectOnUp = _skillButton.button;
		_battleTypeButton.button.navigation = firstNav;

		Navigation bottomNav = _skillButton.button.navigation;
		bottomNav.selectOnDown = _battleTypeButton.button;
		_skillButton.button.navigation = bottomNav;

		Navigation lastNav = _setCountButton.button.navigation;
		if (null != _roomTypeButton)
		{
			lastNav.selectOnUp = _roomTypeButton.button;
		}
		else
		{
			lastNav.selectOnUp = _playerMaxButton.button;
		}
		_setCountButton.button.navigation = lastNav;
	}

	public void enableRoomTypeButton(bool enableButton, bool roomChanging)
	{
		if (null == _battleTypeButton || null == _playerMaxButton || null == _roomTypeButton || null == _setCountButton)
		{
			return;
		}

		// The slot above room type is player max when it is active and enabled, otherwise battle
		// type; set count sits below. Enabled, pre goes down to room type and set count up to it;
		// disabled, the two link directly so navigation skips the hidden button. With roomChanging
		// true only pre's down link is written.
		RuleButton preButton = (_playerMaxButton.isActiveAndEnabled) ? _playerMaxButton : _battleTypeButton;
		RuleButton nextButton = _setCountButton;

		Navigation preNav	= preButton.button.navigation;
		Navigation nextNav	= nextButton.button.navigation;

		if (enableButton)
		{
			preNav.selectOnDown = _roomTypeButton.button;
			if (!roomChanging)
			{
				nextNav.selectOnUp  = _roomTypeButton.button;
			}
		}
		else
		{
			preNav.selectOnDown = nextButton.button;
			if (!roomChanging)
			{
				nextNav.selectOnUp  = preButton.button;
			}
		}
		preButton.button.navigation = preNav;
		if (!roomChanging)
		{
			nextButton.button.navigation = nextNav;
		}

		_roomTypeButton.button.gameObject.SetActive(enableButton);
	}

	public void setCaption(string showString)
	{
		if (null == caption)
		{
			return;
		}

		caption.setStringDirectly(showString);
	}

	/// <summary>
	/// Only Up and Down have arrows; any other direction does nothing.
	/// </summary>
	public void startArrowAnimation(MoveDirection moveDirection)
	{
		switch (moveDirection)
		{
		case MoveDirection.Up:
			UIUtility.startAnimation( _upArrow );
			break;
		case MoveDirection.Down:
			UIUtility.startAnimation( _downArrow );
			break;
		default:
			break;
		}
	}

	public override void close()
    {
		// NULLチェック
		if(    null == _setCountButton
		|| null == _timeLimitButton
		|| null == _startPointButton
        || null == _revengeCartButton
        || null == _pressureBlockButton
        || null == _playerMaxButton
        || null == _skullButton
        || null == _skillButton )
		{
			// If any of these eight buttons is missing, nothing is written and base.close is not
			// called.
			return;
		}
		
        // 各ルールの情報を取得して設定する
        int     setCount     = _setCountButton.getData<int>();
        int     timeLimit    = _timeLimitButton.getData<int>();
        int     playerMax    = _playerMaxButton.getData<int>();
        bool    startPt      = _startPointButton.getData<bool>();
        bool    revengeCart  = _revengeCartButton.getData<bool>();
        bool    prssreBlock  = _pressureBlockButton.getData<bool>();
        bool    skullFlag    = _skullButton.getData<bool>();
        bool    skillFlag    = _skillButton.getData<bool>();
        // Team battle stays false when no battle type button is assigned.
        bool    teamBattle   = false;
        if (null != _battleTypeButton)
        {
            teamBattle = _battleTypeButton.getData<bool>();
        }
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		gameSceneManager.param.ruleParam.setSetCount(setCount);
		gameSceneManager.param.ruleParam.setTimeLimit(timeLimit);
		gameSceneManager.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_DEFAULT_START_POINT, startPt);
		gameSceneManager.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_PRESSURE_BLOCK, prssreBlock);
        gameSceneManager.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.SKULL_ENABLE, skullFlag);
		gameSceneManager.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_SKILL, skillFlag);
        gameSceneManager.param.ruleParam.setRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART, revengeCart );
        gameSceneManager.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE, teamBattle);

        // 部屋二つ建てにおけるルール設定
        if (null != _roomTypeButton)
		{
            byte roomType = _roomTypeButton.getData<byte>();
            if (_isInviting)
            {
                // An invite replaces the button's choice with room type 5.
                roomType = 5;
            }
            gameSceneManager.param.netBattleRoomSetting.setRoomType(roomType);
        }

        gameSceneManager.param.multiplayParam.maxPlayer = playerMax;

		// 親クラスのcloseを呼ぶ
		base.close();
    }

	public void onSelectCallback(RuleButton ruleButton)
	{
		if (null == ruleButton || null == _contentTransform)
		{
			return;
		}

		RectTransform rect = ruleButton.rect;

		// スキルオンからバトルルールに移動する時は特別処理
		if (null != _prevSelectedButton
		&& RuleDef.RULE_TYPE.SKILL == _prevSelectedButton.ruleType
		&& RuleDef.RULE_TYPE.SET_COUNT == ruleButton.ruleType
		&& null != _battleTypeButton)
		{
			// Moving from skill to set count scrolls to the battle type button's position instead
			// of set count's.
			rect = _battleTypeButton.rect;
		}

		if (null == rect)
		{
			return;
		}

		// Button's y in the mask's space: its anchored y plus the content's scroll offset. Above
		// 0, the button's top is outside the mask's top edge.
		float localPosY = rect.anchoredPosition.y + _contentTransform.anchoredPosition.y;
		
		// スクロール領域の上にハミ出している
		if (0f < localPosY)
		{
			// Example: button y -50 and content y 80 give localPosY 30 and target 50, which puts
			// the button's top at 0.
			float moveY = (0f - localPosY);
			_worker.setWork(smoothMove(moveY + _contentTransform.anchoredPosition.y));
		}
		// スクロール領域の下にハミ出している
		else if(localPosY - rect.sizeDelta.y < -_maskTransform.sizeDelta.y)
		{
			// Bottom edge below the mask. Example: mask 300, button y -400, height 60, content 0
			// give moveY -160 and target 160, so the bottom lands at -300.
			float moveY = (localPosY - rect.sizeDelta.y - -_maskTransform.sizeDelta.y);
			_worker.setWork(smoothMove(-moveY + _contentTransform.anchoredPosition.y));
		}

		// Recorded after scrolling so the next call can compare against it.
		_prevSelectedButton = ruleButton;
	}

    protected override void Awake()
	{
		// Only the open state has entry, exec and exit handlers; the other three are plain states.
		fsm.init(
			new FsmState( STATE.CLOSE ),
			new FsmState( STATE.OPEN, entryOpen, execOpen, exitOpen ),
			new FsmState( STATE.MAIN ),
			new FsmState( STATE.WAIT )
			);
	}

    void Start()
	{
		// Starts the worker with this component; onSelectCallback later hands it scroll
		// coroutines.
		_worker.start(this);
	}

	/// <summary>
	/// Moves the content's y from its current value to targetPoint, one step per frame. Lerp clamps
	/// its factor at 1, so the frame where elapsed time reaches 0.1 sets the exact target and ends
	/// the loop.
	/// </summary>
	private IEnumerator smoothMove(float targetPoint)
	{
		float	elapsedTime		= 0f;
		float	offsetY			= _contentTransform.anchoredPosition.y;

		// Y座標以外の値はいじらないので、これによる変更が適用される
		// 使わない変数に格納すればよりプログラムとして安全だが、コード的には冗長になる
		// 目的からして使わない値はいじらないため、格納しない
		Vector3	tempPosition	= _contentTransform.anchoredPosition;

		// 滑らかに移動させる
		while (elapsedTime < SCROLL_DURATION)
		{
			elapsedTime   += Time.deltaTime;
			tempPosition.y = Mathf.Lerp(offsetY, targetPoint, elapsedTime * SCROLL_RATIO);

			_contentTransform.anchoredPosition = tempPosition;
			yield return null;
		}
	}
}
