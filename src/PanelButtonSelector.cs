/*
 * Base class for the preparation screen's menu panels. show links a previous panel, selects the
 * first input target and enters the open state, which disables input until the Animator settles in
 * its display state and then moves to main. close runs the callback and returns to the close
 * state, and back closes the panel and hands the Animator and selection back to the previous one.
 * Update runs the FSM every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/*
* パネルボタンセレクターのベース.
*/
public partial class PanelButtonSelector : MonoBehaviour {

	/** FSM の状態. */
	protected struct STATE_BASE {
		public const string CLOSE = "close";
		public const string OPEN = "open";
		public const string MAIN = "main";
	}

	/** パネル表示申請用Animatorのハッシュ. */
	private static readonly int PANEL_ANIMATOR_DISPLAY_HASH = Animator.StringToHash("NetworkReadyPanelDisplay");

	// フィールド定義 -->
	/** 最初に入力用に選択されるゲームオブジェクト. */
	[SerializeField]
	private GameObject		_selectedObject	= null;

	/** パネルの Animator. */
	[SerializeField]
	private Animator		_animator = null;

	/** FSM の状態名. */
	[SerializeField]
	private string			_stateName = string.Empty;

	/** パネルの高さ. */
	[SerializeField]
	private float			_panelHeight = 1080.0f;
	
	/** キャプションの表示キー */
	[SerializeField]
	private string[]		_captionKeys = null;

	/** キャプションのテキスト. */
	[SerializeField]
	private LocaleString	_caption = null;

	/** 前のパネル. */
	private PanelButtonSelector		_prevPanel = null;

	/** パネルを閉じる時コールバック. */
	private OnClose			_onClose = null;
	public delegate void OnClose();

	/** 開いている. */
	private bool			_isOpen = false;

	/** 状態遷移. */
	private FsmSystem		_fsm = new FsmSystem();
	// <-- フィールド定義


	// プロパティ定義 -->
	/** 最初に入力用に選択されるゲームオブジェクト. */
	public GameObject firstSelectedObject {
		get {
			return _selectedObject;
		}
		set {
			_selectedObject = value;
		}
	}

	/** 前のパネル. */
	public PanelButtonSelector prevPanel {
		get {
			return _prevPanel;
		}
		set {
			_prevPanel = value;
		}
	}

	/** 状態名. */
	public string stateName {
		get {
			return _stateName;
		}
	}

	/** Animator. */
	public Animator animator {
		get {
			return _animator;
		}
	}

	/** パネルを閉じる時コールバック. */
	public OnClose onClose {
		get {
			return _onClose;
		}
		set {
			_onClose = value;
		}
	}

	/** キャプションを取得する．*/
	public LocaleString caption {
		get {
			return _caption;
		}
	}

	/** 状態遷移. */
	public FsmSystem fsm {
		get {
			return	_fsm;
		}
	}

	/** 開いているかどうか. */
	public bool isOpen {
		get {
			return _isOpen;
		}
	}

	/** パネルの高さ. */
	public float height {
		get {
			return _panelHeight;
		}
	}
	// <-- プロパティ定義


	// メソッド定義 -->
	/** 初期化. */
	public virtual void init() {
	}

	/**
	** パネルを表示する.
	*/
	public virtual void show(
		PanelButtonSelector		prevPanel	// 前のパネル
	) {
		// Ignored while already open, so the existing previous panel link is not overwritten.
		if (_isOpen) {
			return;
		}

		gameObject.SetActive(true);
		UIUtility.setActive(_animator, true);
		_prevPanel = prevPanel;

		EventSystem.current.SetSelectedGameObject(_selectedObject);

		// パネルに選択可能なオブジェクトがなくても選んでる判定にしちゃうので.
		if (_selectedObject == null) {
			setCaption(0);
		}

		_isOpen = true;
		// The FSM runs right away, so entryOpen disables input in the same frame as show.
		_fsm.setState(PanelButtonSelector.STATE_BASE.OPEN);
		_fsm.execute();
	}

	/** 前のパネルに戻る. */
	public virtual string back() {
		// Only the previous panel's Animator and selection are restored; its show is not called,
		// so its own open flag and FSM state stay as they were.
		close();

		if (_prevPanel == null) {
			return string.Empty;
		}

		UIUtility.setActive(_prevPanel.animator, true);
		EventSystem.current.SetSelectedGameObject(_prevPanel._selectedObject);

		gameObject.SetActive(false);

		// Returns the previous panel's serialized state name for the caller to switch to.
		return _prevPanel.stateName;
	}

	/** パネルを閉じる. */
	public virtual void close() {
		if (!_isOpen) {
			return;
		}

		UIUtility.setActive(_animator, false);

		// The close callback runs before the FSM enters the close state and before _isOpen is
		// cleared.
		if (_onClose != null) {
			_onClose();
		}

		_fsm.setState(PanelButtonSelector.STATE_BASE.CLOSE);
		_fsm.execute();
		_isOpen = false;
	}

	/** キャプションを設定する */
	public void setCaption(int index) {
		if (_caption == null) {
			return;
		}

		// An index past the end of the key list, or a missing list, leaves the caption unchanged.
		if (_captionKeys == null || _captionKeys.Length <= index) {
			return;
		}

		_caption.setLocaleString(_captionKeys[index]);
	}

	/** キャプションをリセットする */
	public void resetCaption() {
		if (_caption == null) {
			return;
		}

		_caption.setStringDirectly(string.Empty);
	}

	/** 開いているかどうかをハッシュ化された値で判定する. */
	public bool isOpenIdle() {
		if (_animator == null) {
			return false;
		}

		// True only when layer 0 is in the display state and not blending, so a panel still
		// animating in counts as not idle.
		return	(
			(_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == PANEL_ANIMATOR_DISPLAY_HASH)
			&& !_animator.IsInTransition(0)
		);
	}

	/** 起動処理. */
	protected virtual void Awake() {
		_fsm.init(new IFsmState[]{
			new FsmState(STATE_BASE.CLOSE, null,  null,     null),
			new FsmState(STATE_BASE.OPEN,  entryOpen, execOpen, exitOpen),
			new FsmState(STATE_BASE.MAIN,  null,  null,     null),
		});
	}

	/** 更新処理 */
	protected virtual void Update() {
		_fsm.execute();
	}

	/**	開く状態に入ったときの処理. */
	protected void entryOpen(FsmSystem fsm) {
		EventSystem	currentSystem		= EventSystem.current;
		if (currentSystem != null) {
			UIUtility.setInputActive(currentSystem, false);
		}
	}

	/** 開く処理. */
	protected virtual FsmSystem.ACTION execOpen(FsmSystem fsm) {
		// The panel stays in open, with input disabled by entryOpen, until the Animator is idle;
		// moving to main runs exitOpen, which enables input again.
		if (!isOpenIdle()) {
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE_BASE.MAIN);
		return FsmSystem.ACTION.END;
	}

	/** 開く状態から出るときの処理. */
	protected void exitOpen(FsmSystem fsm) {
		EventSystem	currentSystem		= EventSystem.current;
		if (currentSystem != null) {
			UIUtility.setInputActive(currentSystem, true);
		}
	}
	// <-- メソッド定義
}
