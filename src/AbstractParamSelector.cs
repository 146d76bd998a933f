/*
 * Drives a horizontal swipe selector built from a fixed ring of seven button instances, which are
 * reused to show a longer data list. init creates the buttons and measures the cell interval.
 * setSelectType then lays the buttons out around the middle slot and asks the subclass, through
 * attachItemInformation, to give each one a data index. Each updateContents step moves the ring
 * index and starts a timed scroll that Update interpolates every frame. The same step rebinds the
 * buttons at the far edge to the next data indexes, which wrap against getDataLength.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 横スワイプ選択の抽象クラス
/// </summary>
public abstract partial class AbstractParamSelector : MonoBehaviour
{
    /// <summary>
    /// 初期表示されているボタンのインデックス
    /// </summary>
    private const int INITIAL_INDEX = 3;

	/// <summary>
	/// 表示アイテム数
	/// </summary>
	private const int INCLUDED_ITEM_NUM = 7;

	/// <summary>
	/// 移動にかかる時間
	/// </summary>
	private const float MOVE_TIME = 0.1f;

	/// <summary>
	/// アイテムを飛ばす際の伸びしろ
	/// </summary>
	private const float EXTENT_TIME_IN_SKIP = 8f;

	/// <summary>
    /// 通常時の入力による移動量
    /// </summary>
    private const int NORMAL_INPUT_MOVE_STEP = 1;

	/// <summary>
	/// 表示対象のコンテンツの親
	/// </summary>
	[SerializeField]
    private RectTransform _contentTransform = null;

	/// <summary>
	/// SelectedObjectPosition
	/// </summary>
	[SerializeField]
    private RectTransform _selectedObjectPosition = null;

	/// <summary>
	/// ボタンプレハブ
	/// </summary>
	[SerializeField]
    private RectTransform _buttonPrefab = null;

    /// <summary>
    /// セルの間隔設定
    /// </summary>
    [SerializeField]
    private float _spacing = 50f;

	/// <summary>
	/// ボタンリスト
	/// </summary>
	private SelectionButton[] _buttons = new SelectionButton[INCLUDED_ITEM_NUM];

	/// <summary>
	/// セルの間隔
	/// </summary>
	private Vector2 _cellInterval = Vector2.zero;

	/// <summary>
	/// 経過時間
	/// </summary>
	private float _elapsedTime = 0f;

	/// <summary>
	/// 移動にかかる時間
	/// </summary>
	private float _moveTime = 0f;

	/// <summary>
	/// 移動先
	/// </summary>
	private Vector2 _targetPosition = Vector2.zero;

    /// <summary>
    /// 現在のボタンのインデックス
    /// </summary>
    private int _currentButtonIndex = INITIAL_INDEX;
    
    /// <summary>
    /// 現在選択中のボタンのインデックスを取得
    /// </summary>
    /// <returns></returns>
    protected int currentButtonIndex { get { return _currentButtonIndex; } }

    /// <summary>
    /// リストのアイテム数を取得
    /// </summary>
    /// <returns></returns>
    public abstract int getDataLength();

    /// <summary>
    /// ボタンにアイテム情報をアタッチする
    /// </summary>
    /// <param name="itemId">アイテム番号</param>
    /// <param name="buttonIdx">ボタンのid</param>
    /// <returns>成功したか</returns>
    protected abstract bool attachItemInformation(int itemId, int buttonIdx);

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="initIndex">初期番号</param>
    public virtual void init(int initIndex)
	{
		// Without a prefab no buttons are made and reset is never called, so every later slot
		// lookup finds nothing.
		if (_buttonPrefab == null)
		{
			return;
		}

		for (int i = 0; i < INCLUDED_ITEM_NUM; ++i)
		{
			// Seven copies are made under the content parent; passing false to SetParent keeps the
			// prefab's local layout instead of its world position.
			RectTransform rt = Instantiate(_buttonPrefab) as RectTransform;
			rt.SetParent(_contentTransform, false);

			SelectionButton button = rt.GetComponent<SelectionButton>();
			if (button == null)
			{
				// Stops at the first copy without a SelectionButton, which leaves that slot and
				// every later slot null.
				break;
			}

			// 文字列はmarqueが持っているので、表示は切る
			if (button.text != null)
			{
				button.text.enabled = false;
			}

			_buttons[i] = button;
		}

		// The cell interval is the first button's rect width plus _spacing, on x only: a width of
		// 100 and spacing of 50 give 150 per slot. If the first button is missing it stays zero
		// and all buttons share x 0.
		if (_buttons[0] != null && _buttons[0].rect != null)
		{
			// 文字列はmarqueが持っているので幅のみ使う
			_cellInterval = new Vector2(_buttons[0].rect.rect.width + _spacing, 0f);
		}

		if (_contentTransform != null)
		{
			// Content starts at the origin; setSelectType then shifts it so that the middle button
			// sits on the marker.
			_contentTransform.anchoredPosition = Vector3.zero;
		}

		// Data binding runs only after the buttons exist, because setSelectType writes into
		// _buttons.
		reset(initIndex);
	}

	/// <summary>
	/// リセット
	/// </summary>
    public void reset(int initIndex)
    {
        setSelectType(initIndex);
    }


	/// <summary>
	/// 表示非表示
	/// </summary>
	public void setVisible(bool isVisible)
    {
        if (_contentTransform != null)
        {
            _contentTransform.gameObject.SetActive(isVisible);
        }
    }

	/// <summary>
	/// コンテンツの更新
	/// </summary>
	public virtual void updateContents(MoveDirection direction)
    {
        // Only Right and Left move the selection, by one slot each; every other direction is
        // ignored.
        switch (direction)
        {
            case MoveDirection.Right:
                updateContents(NORMAL_INPUT_MOVE_STEP);
                break;

            case MoveDirection.Left:
                updateContents(-NORMAL_INPUT_MOVE_STEP);
                break;
        }
    }

    /// <summary>
    /// コンテンツの更新
    /// </summary>
    public void updateContents(int moveCount)
    {
        // 現在選択中のボタンのインデックス更新
        _currentButtonIndex += moveCount;

        // 7以上になるとき
        _currentButtonIndex = MathUtility.repeat(_currentButtonIndex, 0, INCLUDED_ITEM_NUM);

		// _currentButtonIndex already holds the new slot here. For example, slot 3 with a
		// moveCount of 2 gives 5, after it passes through MathUtility.repeat with bounds 0 and
		// INCLUDED_ITEM_NUM.
		if (!_buttons.isValidIndex(_currentButtonIndex))
		{
			return;
		}

		var selected = _buttons[_currentButtonIndex];
		if (selected == null)
		{
			return;
		}

		// The new label is shown and its marquee rechecked before onSelected starts the scroll,
		// which shows every label until the scroll ends.
		if (selected.text != null)
		{
			selected.text.enabled = true;
		}

        if (selected.marquee != null)
        {
            selected.marquee.checkTextMarquee();
        }

		// onSelected gets the signed step, so it knows which edge to recycle and how many buttons
		// to move.
		onSelected(selected, moveCount);
	}

	/// <summary>
	/// 選択状態の設定
	/// </summary>
	/// <param name="index">初期インデックス</param>
	public virtual void setSelectType(int index)
	{
		// The ring index is set to the middle slot before setInvisibleOthers, so only button 3
		// keeps its label.
		_currentButtonIndex = INITIAL_INDEX;
		setInvisibleOthers();
		setContents(index);

		_currentButtonIndex = INITIAL_INDEX;
		if (!_buttons.isValidIndex(_currentButtonIndex))
		{
			return;
		}

		var selected = _buttons[_currentButtonIndex];
		if (selected == null)
		{
			return;
		}

		if (selected.text != null)
		{
			selected.text.enabled = true;
		}

		if (selected.rect != null && _selectedObjectPosition != null && _contentTransform != null)
		{
			// Jumps with no animation: the content is offset so the middle button lands on the
			// marker. With the marker at x 0 and button 3 at x 450, the content moves to x -450.
			_contentTransform.localPosition = _selectedObjectPosition.localPosition - selected.rect.localPosition;
		}
	}

	/// <summary>
	/// 現在のItemインデックスを取得
	/// </summary>
	/// <returns></returns>
	public int getDataIndex()
    {
		// Returns 0 both for a missing button and for item 0, so callers cannot tell the two
		// apart.
		if (!_buttons.isValidIndex(_currentButtonIndex))
		{
			return 0;
		}

		var selected = _buttons[_currentButtonIndex];
        if (selected == null || selected.buttonInfo == null)
        {
            return 0;
        }
        // This is the data index stored by attachItemInformation, not a button slot.
        return selected.buttonInfo.itemID;
    }

	/// <summary>
	/// Update
	/// </summary>
	private void Update()
    {
        scroll();
    }

	/// <summary>
	/// スクロール
	/// </summary>
	private void scroll()
	{
		// _elapsedTime counts down from _moveTime; a value of zero or below means no scroll is
		// running.
		if (_elapsedTime <= 0f || _contentTransform == null)
		{
			return;
		}

		_elapsedTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_elapsedTime <= 0f)
		{
			_elapsedTime = 0f;
			// On the last frame the content snaps exactly to the target, and every label except
			// the selected one is hidden again.
			_contentTransform.localPosition = _targetPosition;

			setInvisibleOthers();
		}
		else
		{
			var currentPos = (Vector2)_contentTransform.localPosition;
			// Lerps from the current position rather than the start, with t rising from 0 to 1.
			// With _moveTime at 0.1 and 0.05 left, t is 0.5 and the content covers half of the
			// remaining gap each time, which gives an ease-out.
			_contentTransform.localPosition = Vector2.Lerp(currentPos, _targetPosition, (_moveTime - _elapsedTime) / _moveTime);
		}
	}

	/// <summary>
	/// ボタン選択時に呼ばれる
	/// </summary>
	/// <param name="selected">選択ボタンクラス</param>
    /// <param name="moveCount">枠移動数</param>
    protected virtual void onSelected(SelectionButton selected, int moveCount)
    {
        // The scroll target is taken from the selected button before any button is moved below.
        moveScrollView(selected, moveCount);

        var itemDistance = _cellInterval;
        var marginDistance = itemDistance;

        // Each pass recycles one button. The slot three places past the selection, on the side of
        // travel, goes one cell beyond its neighbour and gets the neighbour's data index plus or
        // minus one.
        for (int loop = Mathf.Abs(moveCount), i = 0; i < loop; ++i)
        {
            int addDataIndex = 0;
            int setIndex = 0;
            int checkIndex = 0;

            // c counts down, so the slot next to the visible ones is filled first and each later
            // slot chains from it. For moveCount 2 and new index 5, the first pass uses checkIndex
            // 7 with setIndex 6, and the second uses 8 with 7, before wrapping.
            int c = loop - 1 - i;
            if (moveCount < 0)
            {
                // Moving left from index 2 by one step gives checkIndex -1 and setIndex 0, so that
                // slot is placed one cell left of button 0 with that button's item id minus one.
                checkIndex = _currentButtonIndex - 3 + c;
                setIndex = checkIndex + 1;
                marginDistance = -1f * itemDistance;
                addDataIndex = -1;
            }
            else if (moveCount > 0)
            {
                checkIndex = _currentButtonIndex + 3 - c;
                setIndex = checkIndex - 1;
                addDataIndex = 1;
            }
            else
            {
                return;
            }

            // Both slots go through MathUtility.repeat with bounds 0 and 7 so that they address
            // the seven-button ring.
            checkIndex = MathUtility.repeat(checkIndex, 0, INCLUDED_ITEM_NUM);
            setIndex = MathUtility.repeat(setIndex, 0, INCLUDED_ITEM_NUM);

            if (!_buttons.isValidIndex(checkIndex) || !_buttons.isValidIndex(setIndex))
            {
                // Any failure here ends the whole loop, so the remaining steps are not rebound.
                return;
            }

            var to_button = _buttons[checkIndex];
            var from_button = _buttons[setIndex];
            if (to_button == null || from_button == null)
            {
                return;
            }

			var toRt = to_button.rect;
			var fromRt = from_button.rect;
			if (toRt == null || fromRt == null)
			{
				return;
			}

			toRt.anchoredPosition = fromRt.anchoredPosition + marginDistance;

            var button = from_button.buttonInfo;
            if (button == null)
            {
                return;
            }

            var dispIndex = button.itemID;
            dispIndex += addDataIndex;
            // The data index is passed through MathUtility.repeat with bounds 0 and getDataLength,
            // so the list loops around at its ends.
            dispIndex = MathUtility.repeat(dispIndex, 0, getDataLength());

            // The return value is not checked; a failed attach leaves the moved button showing its
            // old item.
            attachItemInformation(dispIndex, checkIndex);
        }
    }

    /// <summary>
    /// 初期番号から補間
    /// </summary>
    /// <param name="initIndex">初期インデックス</param>
    private void setContents(int initIndex)
	{
		if (_selectedObjectPosition == null)
		{
			return;
		}

		var idx = initIndex;

		// Fills slots 2, 1 and 0 with the three items before initIndex, then slots 3 to 6 with
		// initIndex onward. With initIndex 0 and 10 items, slots 2, 1 and 0 get 9, 8 and 7, and
		// slots 3 to 6 get 0 to 3.
		for (int i = 0; i < INITIAL_INDEX; ++i)
		{
			int sort = 2 - i;
			idx = MathUtility.repeat(idx - 1, 0, getDataLength());
			attachItemInformation(idx, sort);
		}

		// Starting one below initIndex means the first +1 gives slot 3 initIndex itself.
		idx = initIndex - 1;
		for (int i = INITIAL_INDEX; i < INCLUDED_ITEM_NUM; ++i)
		{
			idx = MathUtility.repeat(idx + 1, 0, getDataLength());
			attachItemInformation(idx, i);
		}

		for (int i = 0; i < INCLUDED_ITEM_NUM; i++)
		{
            if (!_buttons.isValidIndex(i))
            {
                continue;
            }

			var button = _buttons[i];
			if (button == null)
			{
				continue;
			}

			var rt = button.rect;
			// Slot i is placed at i times the cell interval on x and shares the marker's y.
			rt.anchoredPosition = new Vector2(_cellInterval.x * i, _selectedObjectPosition.anchoredPosition.y);
		}
	}

	/// <summary>
	/// ボタンコンポーネントの取得
	/// </summary>
	/// <param name="idx">指定インデックス</param>
	/// <returns>コンポーネント</returns>
	protected SelectionButton getButtonComponent(int idx)
	{
        // Gives subclasses bounds-checked access to a slot, returning null for a bad index.
        if (!_buttons.isValidIndex(idx))
        {
            return null;
        }

		return _buttons[idx];
	}

	/// <summary>
	/// Scrollviewの移動
	/// </summary>
	/// <param name="selected">選択状態のボタン</param>
	/// <param name="moveCount">移動数</param>
	private void moveScrollView(SelectionButton selected, int moveCount)
	{
        if (selected == null)
        {
            return;
        }

		var rt = selected.rect;
		if (rt == null || _selectedObjectPosition == null || _contentTransform == null)
		{
			return;
		}

		// 選択オブジェクト位置と現在選択しているアイテムの位置の差分をそのまま移動量にする
		_targetPosition = _selectedObjectPosition.localPosition - rt.localPosition;
		// A one-step move takes MOVE_TIME (0.1); any other step count is stretched by
		// EXTENT_TIME_IN_SKIP to 0.8.
		_elapsedTime = MOVE_TIME;
		if (Mathf.Abs(moveCount) != NORMAL_INPUT_MOVE_STEP)
		{
			// 増加分で見やすくする
			_elapsedTime *= EXTENT_TIME_IN_SKIP;
		}

		// _moveTime keeps the full duration so that scroll can turn the remaining time into a 0 to
		// 1 fraction.
		_moveTime = _elapsedTime;

		// Every label shows during the scroll; scroll hides them again when it finishes.
		setVisibleAll();
	}

	/// <summary>
	/// 選択ボタン以外を透過させる
	/// </summary>
	private void setInvisibleOthers()
	{
		for (int i = 0; i < _buttons.Length; ++i)
		{
			// The selected slot is skipped, so its label stays in whatever state it already has.
			if (i == _currentButtonIndex || _buttons[i] == null || _buttons[i].text == null)
			{
				continue;
			}

			_buttons[i].text.enabled = false;
		}
	}

	/// <summary>
	/// すべてのボタンの文字を表示する
	/// </summary>
	private void setVisibleAll()
	{
		for (int i = 0; i < _buttons.Length; ++i)
		{
			if (_buttons[i] == null || _buttons[i].text == null)
			{
				continue;
			}

			_buttons[i].text.enabled = true;
		}
	}
}
