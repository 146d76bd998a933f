/*
 * Drives a horizontally scrolling set of menu items, with one item centred at a time, a page
 * indicator and a four-state machine. init caches each item's Animator and UIAnimationEvent in
 * fixed buffer slots. onMoveCallBack then fires a slide-out trigger on the current item and a
 * slide-in trigger on the next, and disables input. Input is re-enabled when the current item's
 * animation event reaches onUIAnimationEvent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GPStationConnectSettingPanel : PanelButtonSelector
	, OnMoveMenuItem.IOnMoveListener
	, UIAnimationEvent.IUIAnimationEventListener
{
	struct State
	{
		public int CLOSE;
		public int OPEN;
		public int MAIN;
		public int WAIT;
	}

	struct ANIM
	{
		public static readonly int TRIG_CENTER_TO_RIGHT = Animator.StringToHash("CenterToRight");
		public static readonly int TRIG_CENTER_TO_LEFT = Animator.StringToHash("CenterToLeft");
		public static readonly int TRIG_RIGHT_TO_CENTER = Animator.StringToHash("RightToCenter");
		public static readonly int TRIG_LEFT_TO_CENTER = Animator.StringToHash("LeftToCenter");
	}

	/// <summary>
	/// Slots in each item's component buffer. MAX is the buffer size passed to item.init.
	/// </summary>
	enum COMPONENT_INDEX
	{
		ANIMATOR = 0,
		UI_ANIMATION_EVENT = 1,
		MAX = 2,
	}

	State STATE;
	[SerializeField]
	private ArrowAnimators _arrows;
	[SerializeField]
	private OnMoveMenuItem[] _mapSelectItems;
	[SerializeField]
	private RectTransform[] _pageIcons;
	[SerializeField]
	private RectTransform _selectPageIcon;

	public GPStationConnectSettingPanel()
	{
	}

	public override void init()
	{
		base.init();

		// 各項目の設定
		if (_mapSelectItems != null)
		{
			for (int i = 0; i < _mapSelectItems.Length; ++i)
			{
				OnMoveMenuItem item = _mapSelectItems[i];
				if (item == null)
				{
					continue;
				}

				item.init(this, (int)COMPONENT_INDEX.MAX);

				// コンポーネントの登録
				item.addComponentToBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);
				item.addComponentToBuffer<UIAnimationEvent>((int)COMPONENT_INDEX.UI_ANIMATION_EVENT);
			}
		}

		// Puts the page highlight on the first page icon.
		onSelectPage(0);
	}

	public override void show(PanelButtonSelector prevPanel)
	{
		base.show(prevPanel);

		setCaption(0);
	}

	/// <summary>
	/// Moves to WAIT only from MAIN; any other state is left unchanged.
	/// </summary>
	public void setWaitState()
	{
		if (!fsm.isState(STATE.MAIN))
		{
			return;
		}

		fsm.setState(STATE.WAIT);
	}

	public void onMoveCallBack(OnMoveMenuItem current, GameObject next, MoveDirection moveDir)
	{
		if (current == null || next == null)
		{
			return;
		}

		OnMoveMenuItem nextItem = next.GetComponent<OnMoveMenuItem>();
		if (nextItem == null)
		{
			return;
		}

		if (_arrows != null)
		{
			_arrows.activeArrowAnimation(moveDir);
		}

		Animator currentAnimator = current.getComponentFromBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);
		Animator nextAnimator = nextItem.getComponentFromBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);

		if (currentAnimator == null || nextAnimator == null)
		{
			return;
		}

		firstSelectedObject = next;

		int currentTriggerIndex = 0;
		int nextTriggerIndex = 0;

		// Moving left slides the current item out to the right and brings the next item in from
		// the left. Right mirrors this.
		switch( moveDir )
		{
		case MoveDirection.Left:
			currentTriggerIndex = ANIM.TRIG_CENTER_TO_RIGHT;
			nextTriggerIndex    = ANIM.TRIG_LEFT_TO_CENTER;
			break;
		case MoveDirection.Right:
			currentTriggerIndex = ANIM.TRIG_CENTER_TO_LEFT;
			nextTriggerIndex = ANIM.TRIG_RIGHT_TO_CENTER;
			break;
		default:
			break;
		}

		currentAnimator.SetTrigger(currentTriggerIndex);
		nextAnimator.SetTrigger(nextTriggerIndex);

		setSelectObject(next);

		// 入力の無効化
		UIAnimationEvent uiAnimEvent = current.getComponentFromBuffer<UIAnimationEvent>((int)COMPONENT_INDEX.UI_ANIMATION_EVENT);
		// If the current item has no animation event component, input is never disabled, so
		// nothing has to re-enable it.
		if( uiAnimEvent == null )
		{
			return;
		}

		EventSystem eventSystem = EventSystem.current;
		if (eventSystem == null)
		{
			return;
		}

		UIUtility.setInputActive(eventSystem, false);

		// onUIAnimationEvent clears this listener again, so each move leads to one re-enable.
		uiAnimEvent.setListener(this);
	}

	public void onUIAnimationEvent(string eventKey, UIAnimationEvent sender)
	{
		if(sender != null)
		{
			sender.clearListener();
		}

		onScreenScrollEnd();
	}

	/// <summary>
	/// Places the selection marker over the page icon at that index. An invalid index or a missing
	/// icon leaves the marker where it is.
	/// </summary>
	public void onSelectPage(int page)
	{
		if (_pageIcons == null || !_pageIcons.isValidIndex(page) || _selectPageIcon == null)
		{
			return;
		}

		RectTransform rtf = _pageIcons[page];
		if (rtf == null)
		{
			return;
		}

		_selectPageIcon.position = rtf.position;
	}

	protected override void Awake()
	{
		// Registers four states; only OPEN has entry, execute and exit handlers.
		fsm.init(4);
		STATE.CLOSE = fsm.add(new FsmState("close", null, null, null));
		STATE.OPEN  = fsm.add(new FsmState("open", new FsmState.Entry(entryOpen), new FsmState.Execute(execOpen), new FsmState.Exit(exitOpen)));
		STATE.MAIN  = fsm.add(new FsmState("main", null, null, null));
		STATE.WAIT  = fsm.add(new FsmState("wait", null, null, null));

		fsm.execute();
	}

	void setSelectObject(GameObject select)
	{
		EventSystem eventSystem = EventSystem.current;
		if (eventSystem == null)
		{
			return;
		}

		eventSystem.SetSelectedGameObject(select);
	}

	void onScreenScrollEnd()
	{
		EventSystem eventSystem = EventSystem.current;

		// 入力を受け付ける
		UIUtility.setInputActive(eventSystem, true);
	}
}
