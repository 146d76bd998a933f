/*
 * Offline rule selection panel that hands itself to every rule button at init, scrolls its content
 * list when a button is selected, and writes all chosen values into the shared game parameters
 * when it closes. Scrolling runs through one CoroutineWorker, started in Start, which
 * onSelectCallback gives a smoothMove routine. close reads each button's value as an int, bool or
 * NPC type, stores them in GameSceneManager's rule, local battle and multiplay parameters, and
 * only then runs the base close.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class OfflineRuleSelectPanel : PanelButtonSelector, IRuleSelect
{
	/// <summary>
	/// State names; the same strings are registered with the FSM in Awake.
	/// </summary>
	private struct STATE
	{
		public const string CLOSE = "close";

		public const string OPEN = "open";

		public const string MAIN = "main";

		public const string WAIT = "wait";
	}

	/// <summary>
	/// SCROLL_DURATION times SCROLL_RATIO equals 1, which is why the lerp fraction in smoothMove
	/// reaches 1 just as the loop ends.
	/// </summary>
	private const float SCROLL_DURATION = 0.1f;

	private const float SCROLL_RATIO = 10f;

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
	private RuleButton _npcTypeButton;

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

	private CoroutineWorker _worker = new CoroutineWorker();

	/// <summary>
	/// Each assigned button gets this panel as its owner; unassigned buttons are skipped.
	/// </summary>
	public override void init()
	{
		if (_setCountButton != null)
		{
			_setCountButton.init(this);
		}
		if (_timeLimitButton != null)
		{
			_timeLimitButton.init(this);
		}
		if (_startPointButton != null)
		{
			_startPointButton.init(this);
		}
		if (_revengeCartButton != null)
		{
			_revengeCartButton.init(this);
		}
		if (_pressureBlockButton != null)
		{
			_pressureBlockButton.init(this);
		}
		if (_skullButton != null)
		{
			_skullButton.init(this);
		}
		if (_skillButton != null)
		{
			_skillButton.init(this);
		}
		if (_playerMaxButton != null)
		{
			_playerMaxButton.init(this);
		}
		if (_npcTypeButton != null)
		{
			_npcTypeButton.init(this);
		}
		if (_battleTypeButton != null)
		{
			_battleTypeButton.init(this);
		}
	}

	public void setCaption(string showString)
	{
		if (!(caption == null))
		{
			caption.setStringDirectly(showString);
		}
	}

	public override void close()
	{
		// If any of these eight buttons is unassigned, close returns before writing anything and
		// base.close is not called. The NPC type and battle type buttons are optional.
		if (_setCountButton == null || _timeLimitButton == null || _startPointButton == null || _revengeCartButton == null || _pressureBlockButton == null || _playerMaxButton == null || _skullButton == null || _skillButton == null)
		{
			return;
		}
		int setCount = _setCountButton.getData<int>();
		int timeLimit = _timeLimitButton.getData<int>();
		int playerMax = _playerMaxButton.getData<int>();
		bool useDefaultStartPoint = _startPointButton.getData<bool>();
		bool useRevengeCart = _revengeCartButton.getData<bool>();
		bool usePressureBlock = _pressureBlockButton.getData<bool>();
		bool skullEnable = _skullButton.getData<bool>();
		bool useSkill = _skillButton.getData<bool>();
		// Team battle is off unless a battle type button exists.
		bool useTeamBattle = false;
		if (_battleTypeButton != null)
		{
			useTeamBattle = _battleTypeButton.getData<bool>();
		}
		GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		instance.param.ruleParam.setSetCount(setCount);
		instance.param.ruleParam.setTimeLimit(timeLimit);
		instance.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_DEFAULT_START_POINT, useDefaultStartPoint);
		instance.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_PRESSURE_BLOCK, usePressureBlock);
		instance.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.SKULL_ENABLE, skullEnable);
		instance.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_SKILL, useSkill);
		instance.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART, useRevengeCart);
		instance.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE, useTeamBattle);
		if (_npcTypeButton != null)
		{
			instance.param.localBattleRuleParam.npcType = _npcTypeButton.getData<MoveSceneParam.LocalBattleRuleParam.NPC_TYPE>();
		}
		// Stored last; OfflineReadyUI.showCharacterSelect reads it to size the character panel.
		instance.param.multiplayParam.maxPlayer = playerMax;
		base.close();
	}

	/// <summary>
	/// Scrolls the content so the selected button sits inside the mask. The content's y offset is
	/// added to the button's own y. Example: button y -20 and content y 40 give a top of 20, so the
	/// target becomes -20 + 40 = 20 and the content shifts down by 20 until the button's top is at
	/// 0.
	/// </summary>
	public void onSelectCallback(RuleButton ruleButton)
	{
		if (!(ruleButton == null) && !(_contentTransform == null))
		{
			RectTransform rect = ruleButton.rect;
			if (!(rect == null))
			{
				float buttonTop = rect.anchoredPosition.y + _contentTransform.anchoredPosition.y;
				if (buttonTop > 0f)
				{
					float newY = 0f - buttonTop;
					_worker.setWork(smoothMove(newY + _contentTransform.anchoredPosition.y));
				}
				else if (buttonTop - rect.sizeDelta.y < 0f - _maskTransform.sizeDelta.y)
				{
					float overBottom = buttonTop - rect.sizeDelta.y - (0f - _maskTransform.sizeDelta.y);
					_worker.setWork(smoothMove(-1f * overBottom + _contentTransform.anchoredPosition.y));
				}
			}
		}
	}

	/// <summary>
	/// Only Up and Down play an arrow animation; other directions do nothing.
	/// </summary>
	public void startArrowAnimation(MoveDirection moveDirection)
	{
		switch (moveDirection)
		{
		case MoveDirection.Up:
			UIUtility.startAnimation(_upArrow);
			break;
		case MoveDirection.Down:
			UIUtility.startAnimation(_downArrow);
			break;
		}
	}

	protected override void Awake()
	{
		// Of the four states, only "open" carries entry, exec and exit handlers.
		fsm.init(new FsmState("close"), new FsmState("open", entryOpen, execOpen, exitOpen), new FsmState("main"), new FsmState("wait"));
	}

	private void Start()
	{
		// The worker is started once here; onSelectCallback only hands it new work.
		_worker.start(this);
	}

	/// <summary>
	/// Interpolates the content's y from its current value to targetPoint over about 0.1 s,
	/// advancing by one frame's deltaTime per step. Mathf.Lerp clamps its fraction to 1, so the
	/// last frame lands exactly on the target even when elapsedTime passes 0.1.
	/// </summary>
	private IEnumerator smoothMove(float targetPoint)
	{
		float elapsedTime = 0f;
		float offsetY = _contentTransform.anchoredPosition.y;
		Vector3 tempPosition = _contentTransform.anchoredPosition;
		while (elapsedTime < 0.1f)
		{
			elapsedTime += Time.deltaTime;
			tempPosition.y = Mathf.Lerp(offsetY, targetPoint, elapsedTime * 10f);
			_contentTransform.anchoredPosition = tempPosition;
			yield return null;
		}
	}
}
