/*
 * Runs the GP main menu's paged carousel. Each OnMoveMenuItem reports directional input here; a
 * left or right move plays paired slide animations on the current and next items, updates the
 * arrows and selects the next item. While a slide plays, EventSystem input is switched off. When
 * the current item's UIAnimationEvent fires, onUIAnimationEvent clears that listener and switches
 * input back on. Each item's Animator and UIAnimationEvent are cached at init in fixed slots named
 * by COMPONENT_INDEX.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// GP用のメインメニューUIを操作するクラス.
/// </summary>
public class GPMainMenuUI : AbstractMainMenuUI, OnMoveMenuItem.IOnMoveListener
												, UIAnimationEvent.IUIAnimationEventListener
{
	#region フィールド変数
	//=========================================================================
	// フィールド変数
	//=========================================================================

	[SerializeField] private OnMoveMenuItem[]	_mainMenuItems = null;  // メインメニューアイテム.
	[SerializeField] private ArrowAnimators		_arrows = null;         // 移動の矢印.
	[SerializeField] private RectTransform[]	_pageIcons = null;      // ページのアイコン.
	[SerializeField] private RectTransform		_selectPageIcon = null; // 選択しているページのアイコン.

	/// <summary>
	/// Trigger ids are hashed once with Animator.StringToHash, so SetTrigger needs no string lookup
	/// on each move.
	/// </summary>
	struct ANIM
	{
		public readonly static int TRIG_CENTER_TO_RIGHT = Animator.StringToHash("CenterToRight"); // 中央から右に移動.
		public readonly static int TRIG_CENTER_TO_LEFT = Animator.StringToHash("CenterToLeft");   // 中央から左に移動.
		public readonly static int TRIG_RIGHT_TO_CENTER = Animator.StringToHash("RightToCenter"); // 右から中央に移動.
		public readonly static int TRIG_LEFT_TO_CENTER = Animator.StringToHash("LeftToCenter");   // 左から中央に移動.
	}

	/// <summary>
	/// Slot numbers in each item's component buffer; MAX, which is 2, is the buffer size.
	/// </summary>
	enum COMPONENT_INDEX
	{
		ANIMATOR = 0,
		UI_ANIMATION_EVENT,
		MAX
	}

	#endregion フィールド変数

	#region 関数
	//=========================================================================
	// 関数
	//=========================================================================

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void init(AbstractMainMenuScene scene)
	{
		base.init(scene);

		if (this._mainMenuItems != null)
		{
			for (int i = 0; i < this._mainMenuItems.Length; ++i)
			{
				OnMoveMenuItem item = this._mainMenuItems[i];
				if (item == null) { continue; }

				// Makes this UI the item's move listener and sizes its buffer to MAX before both
				// slots are filled.
				item.init(this, (int)COMPONENT_INDEX.MAX);

				item.addComponentToBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);
				item.addComponentToBuffer<UIAnimationEvent>((int)COMPONENT_INDEX.UI_ANIMATION_EVENT);
			}
		}

		// Starts with the page highlight on the first page icon.
		this.onSelectPage(0);
	}

	/// <summary>
	/// 移動のコールバック.
	/// </summary>
	/// <param name="current">現在のオブジェクト.</param>
	/// <param name="next">移動候補のオブジェクト.</param>
	/// <param name="moveDir">移動方向.</param>
	public void onMoveCallBack(OnMoveMenuItem current, GameObject next, MoveDirection moveDir)
	{
		// A direction with no neighbour arrives with next null and is ignored, so moving off an
		// edge item does nothing.
		if (current == null || next == null) { return; }

		OnMoveMenuItem onMoveSib = next.GetComponent<OnMoveMenuItem>();

		if (this._arrows != null)
		{
			// The arrows reflect the destination item: each side is shown only if that item has a
			// neighbour there.
			this._arrows.setActiveLeftAlpha(onMoveSib.navigation.selectOnLeft != null);
			this._arrows.setActiveRightAlpha(onMoveSib.navigation.selectOnRight != null);
			this._arrows.activeArrowAnimation(moveDir);
		}

		// If either item has no cached Animator, nothing animates and the selection does not move
		// either.
		Animator currentAnimator = current.getComponentFromBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);
		Animator nextAnimator = onMoveSib.getComponentFromBuffer<Animator>((int)COMPONENT_INDEX.ANIMATOR);

		if (currentAnimator == null || nextAnimator == null) { return; }

		// Up and Down only change the selection, so only Left and Right play slide animations.
		int currentTrig = 0;
		int nextTrig = 0;

		switch (moveDir)
		{
			case MoveDirection.Left:
				{
					// Moving left, the current item slides out to the right and the next enters
					// from the left; Right mirrors this.
					currentTrig = ANIM.TRIG_CENTER_TO_RIGHT;
					nextTrig = ANIM.TRIG_LEFT_TO_CENTER;
					break;
				}
			case MoveDirection.Right:
				{
					currentTrig = ANIM.TRIG_CENTER_TO_LEFT;
					nextTrig = ANIM.TRIG_RIGHT_TO_CENTER;
					break;
				}
			default:
				{
					// Up or Down selects next at once, without locking input.
					this.setSelectObject(next);
					return;
				}
		}

		currentAnimator.SetTrigger(currentTrig);
		nextAnimator.SetTrigger(nextTrig);

		this.setSelectObject(next);

		// Input is locked only when the current item has a UIAnimationEvent and an EventSystem
		// exists; otherwise the slide plays with input still active.
		UIAnimationEvent animeEvent = current.getComponentFromBuffer<UIAnimationEvent>((int)COMPONENT_INDEX.UI_ANIMATION_EVENT);

		if (animeEvent == null) { return; }

		EventSystem eventSystem = EventSystem.current;

		if (eventSystem == null) { return; }

		// Input stays off until the current item's animation event calls onUIAnimationEvent.
		UIUtility.setInputActive(eventSystem, false);

		animeEvent.setListener(this);
	}

	/// <summary>
	/// ページを選択.
	/// </summary>
	/// <param name="page">ページ.</param>
	public void onSelectPage (int page)
	{
		// An out-of-range page or a missing icon leaves the highlight where it is.
		if (this._pageIcons == null || !this._pageIcons.isValidIndex(page) || this._selectPageIcon == null) { return;}

		RectTransform select = this._pageIcons[page];

		if (select == null) { return; }

		// The world position is copied, so the highlight lands on the chosen icon even under a
		// different parent.
		this._selectPageIcon.position = select.position;
	}


	/// <summary>
	/// プロローグに移動.
	/// </summary>
	public void moveToPrologue()
	{
		if (this._scene == null) { return; }
		this._scene.moveToPrologue();
	}

	/// <summary>
	/// アニメーションが終了した時のコールバック.
	/// </summary>
	/// <param name="eventKey">イベントキー.</param>
	/// <param name="sender">送信元.</param>
	public void onUIAnimationEvent(string eventKey, UIAnimationEvent sender)
	{
		if (sender != null)
		{
			// The listener is cleared first, so later events from this sender reach nothing until
			// the next move sets it again.
			sender.clearListener();
		}

		this.onScreenScrollEnd();
	}

	/// <summary>
	/// 選択しているオブジェクトをEventSystemに送る.
	/// </summary>
	/// <param name="select">選択オブジェクト.</param>
	private void setSelectObject (GameObject select)
	{
		EventSystem evSys = EventSystem.current;
		if (evSys == null) { return; }

		evSys.SetSelectedGameObject(select);
	}

	/// <summary>
	/// スクロールの終了時.
	/// </summary>
	private void onScreenScrollEnd()
	{
		EventSystem eventSystem = EventSystem.current;
		// Ends the input lock set in onMoveCallBack.
		UIUtility.setInputActive(eventSystem, true);
	}

	#endregion 関数
}
