/*
 * Presents a paged list of searched rooms on a fixed set of on-screen buttons and reports the
 * player's choice or cancel to a listener. The caller stores rows with the public setRoomInfo,
 * sets the total with setRoomCount, then calls initDispRoomInfo to work out the page count and
 * fill page 1. While the OPEN state runs each frame, directional input walks the selection through
 * each button's neighbour indices and turns the page when it crosses a page edge. Every button's
 * text is also switched at a fixed interval. A page holds as many rooms as there are entries in
 * _searchRoomInfos.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GPSearchRoomResultDialog : Dialog
{
	public const int ROOM_LIST_ROW = 5;

	/// <summary>
	/// Implemented by the owner passed to init. onDecideRoomSearchResults receives the absolute
	/// room index, not the button index.
	/// </summary>
	public interface ISearchRoomResultListener
	{
		void onDecideRoomSearchResults(int roomIndex);
		void onCancelRoomSearchResults();
	}

	struct RoomInfo
	{
		public string hostName;
		public string localeKey;
		public int roomNumber;
		public int maxPlayerNum;
		public int entryPlayerNum;
		public int friendNum;
	}

	/// <summary>
	/// Holds the state ids returned by _fsm.add in Awake, so open and close only work after Awake
	/// has run.
	/// </summary>
	struct State
	{
		public int CLOSE;
		public int OPEN;
	}

	const int SEARCH_ROOM_KEY = 192;

	const int SEARCH_ROOM_RESULT_MAX = 300;

	const float SWITCH_INTERVAL = 2.5f;

	State STATE;

	[SerializeField]
	private SearchRoomInfo[] _searchRoomInfos;

	[SerializeField]
	private LocaleString _searchNumber;

	[SerializeField]
	private uGUITextCustom _maxPageNumText;

	[SerializeField]
	private uGUITextCustom _currentPageNumText;

	[SerializeField]
	private CustomInputModule _inputModule;

	[SerializeField]
	private ArrowAnimators _arrows;
	[SerializeField]
	private GameObject _leftArrow;
	[SerializeField]
	private GameObject _rightArrow;

	FsmSystem _fsm = new FsmSystem();

	GPSearchRoomResultDialog.ISearchRoomResultListener _searchRoomResultListener = null;

	int _roomCount = 0;

	/// <summary>
	/// Backing store of up to 300 rooms, indexed by absolute room index. Rows past _roomCount keep
	/// whatever was last written to them.
	/// </summary>
	private RoomInfo[] _roomInfos = new RoomInfo[SEARCH_ROOM_RESULT_MAX];

	private int _currentPageNum = 1;

	private int _maxPageNum = 1;

	/// <summary>
	/// Index of the selected button on the current page, not a room index.
	/// </summary>
	private int _selectedIndex = 0;

	/// <summary>
	/// Countdown for repeating a held direction. It is zero while nothing is held, so a fresh press
	/// moves at once.
	/// </summary>
	private float _inputTimer = 0.0f;

	/// <summary>
	/// Time left until each button's text is switched again.
	/// </summary>
	private float _dispInterval = 0.0f;

	public GPSearchRoomResultDialog()
	{

	}

	public void init(GPSearchRoomResultDialog.ISearchRoomResultListener listener)
	{
		_searchRoomResultListener = listener;
	}

	public override void open(int initIdx = 0)
	{
		base.open(initIdx);

		_fsm.setState(STATE.OPEN);
	}

	public override void close()
	{
		base.close();

		_fsm.setState(STATE.CLOSE);
	}

	/// <summary>
	/// Shows the first roomCount buttons and hides the rest; a count larger than the button array
	/// just activates them all. It does not fill the buttons' contents, which initDispRoomInfo
	/// does.
	/// </summary>
	public void setRoomCount(int roomCount)
	{
		_roomCount = roomCount;

		// 検索した部屋数の設定
		setRoomCountText(roomCount);

		if (_searchRoomInfos == null)
		{
			return;
		}

		for (int i = 0; i < roomCount; ++i)
		{
			if (!_searchRoomInfos.isValidIndex(i))
			{
				continue;
			}

			SearchRoomInfo info = _searchRoomInfos[i];
			if (info == null)
			{
				continue;
			}

			info.gameObject.SetActive(true);
		}

		for (int i = roomCount; i < _searchRoomInfos.Length; ++i)
		{
			if (!_searchRoomInfos.isValidIndex(i))
			{
				continue;
			}

			SearchRoomInfo info = _searchRoomInfos[i];
			if (info == null)
			{
				continue;
			}

			info.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Writes one row into the backing store. An index outside the 300 slots is ignored.
	/// </summary>
	public void setRoomInfo(int roomIndex, string hostName, string localeKey, int maxPlayerNum, int entryPlayerNum, int friendNum = 0, int roomNumber = -1)
	{
		if (_roomInfos.isValidIndex(roomIndex))
		{
			_roomInfos[roomIndex].hostName = hostName;
			_roomInfos[roomIndex].localeKey = localeKey;
			_roomInfos[roomIndex].roomNumber = roomNumber;
			_roomInfos[roomIndex].maxPlayerNum = maxPlayerNum;
			_roomInfos[roomIndex].entryPlayerNum = entryPlayerNum;
			_roomInfos[roomIndex].friendNum = friendNum;
		}
	}

	// 情報表示の最初の部屋の情報を設定
	public bool initDispRoomInfo()
	{
		if (_searchRoomInfos == null)
		{
			return false;
		}

		int disp_combo_room_num = _searchRoomInfos.Length;
		// Page count rounded up: 12 rooms on 5 buttons gives (11 / 5) + 1 = 3 pages. With 0 rooms,
		// -1 / 5 is 0 in integer division, so one page is reported.
		_maxPageNum = MathUtility.safeDivide(_roomCount - 1, disp_combo_room_num, 1) + 1;
		if (_maxPageNumText != null)
		{
			_maxPageNumText.text = _maxPageNum.ToString();
		}

		if (_leftArrow != null)
		{
			_leftArrow.SetActive(false);
		}

		if (_rightArrow != null)
		{
			// The right arrow appears only when a second page exists. The left arrow is hidden
			// because display always starts on page 1.
			_rightArrow.SetActive(_maxPageNum != 1);
		}

		_selectedIndex = 0;

		// Returns false when there are no rooms or no buttons; otherwise it fills page 1.
		return setRoomInfo(1);
	}

	/// <summary>
	/// Maps the pressed button to its room on the current page. A full room, a room with more
	/// entrants than capacity, or an index outside the store only plays a sound and is not
	/// reported.
	/// </summary>
	public void onDecideSelectRoom(int buttonIndex)
	{
		if (_searchRoomResultListener != null)
		{
			int roomIndex = getRoomIndex(buttonIndex);

			if (isFullRoom(roomIndex) || isErrorRoom(roomIndex))
			{
				UIUtility.playUISE("SE_sys_cmn_03");
				return;
			}

			_searchRoomResultListener.onDecideRoomSearchResults(roomIndex);
			playSubmitSE();
		}
	}

	void Awake()
	{
		// Creates the two states and records their ids. STATE must be filled here before open or
		// close use it.
		_fsm.init(2);
		STATE.CLOSE = _fsm.add(new FsmState("Close", null, null, null));
		STATE.OPEN = _fsm.add(new FsmState("Open", new FsmState.Entry(entryOpen), new FsmState.Execute(execOpen), null));

		_fsm.execute();
	}

	void Update()
	{
		_fsm.execute();
	}

	/// <summary>
	/// Runs on entering OPEN: restarts the text switch timer and resets every button's text.
	/// </summary>
	void entryOpen(FsmSystem fsm)
	{
		_dispInterval = SWITCH_INTERVAL;

		for (int i = 0; i < _searchRoomInfos.Length; ++i)
		{
			SearchRoomInfo info = _searchRoomInfos[i];
			if (info == null)
			{
				continue;
			}

			info.initText();
		}
	}

	FsmSystem.ACTION execOpen(FsmSystem fsm)
	{
		if (UIUtility.isInputCancel(0))
		{
			if (_searchRoomResultListener != null)
			{
				_searchRoomResultListener.onCancelRoomSearchResults();
				playCancelSE();
			}
		}

		UnityEngine.EventSystems.MoveDirection dir = UIUtility.getInputDirection(0);

		if (dir != MoveDirection.None)
		{
			// For a held direction, the first frame fires because the timer was reset to 0. After
			// that it fires each time the timer drops below zero, and the timer is reloaded from
			// the input module. Without an input module the timer stays negative, so the selection
			// moves every frame.
			_inputTimer -= Time.deltaTime;
			if (_inputTimer < 0.0f)
			{
				changeSelectedRoom(dir);

				if (_inputModule != null)
				{
					_inputTimer = _inputModule.inputInterval;
				}
			}
		}
		else
		{
			_inputTimer = 0.0f;
		}

		// Every SWITCH_INTERVAL seconds (2.5) each button alternates its displayed text.
		_dispInterval -= Time.deltaTime;
		if (_searchRoomInfos != null && _dispInterval < 0.0f)
		{
			for (int i = 0; i < _searchRoomInfos.Length; ++i)
			{
				SearchRoomInfo info = _searchRoomInfos[i];
				if (info == null)
				{
					continue;
				}

				info.switchText();
			}

			_dispInterval = GPSearchRoomResultDialog.SWITCH_INTERVAL;
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Treats each button's up/down/left/right neighbours as absolute room indices. Moves that land
	/// outside 0.._roomCount-1 are ignored, and the page changes when the target lies on another
	/// page.
	/// </summary>
	void changeSelectedRoom(UnityEngine.EventSystems.MoveDirection direction)
	{
		if (_searchRoomInfos == null || !_searchRoomInfos.isValidIndex(_selectedIndex))
		{
			return;
		}

		SearchRoomInfo info = _searchRoomInfos[_selectedIndex];
		if (info == null)
		{
			return;
		}

		int nextSelectedIndex = _selectedIndex;

		{
			switch (direction)
			{
			case UnityEngine.EventSystems.MoveDirection.Up:
				nextSelectedIndex = info.upIndex;
				break;
			case UnityEngine.EventSystems.MoveDirection.Down:
				nextSelectedIndex = info.downIndex;
				break;
			case UnityEngine.EventSystems.MoveDirection.Left:
				nextSelectedIndex = info.leftIndex;
				break;
			case UnityEngine.EventSystems.MoveDirection.Right:
				nextSelectedIndex = info.rightIndex;
				break;
			default:
				return;
			}

			// 案内する部屋の数より多い
			if (nextSelectedIndex < 0 || nextSelectedIndex >=_roomCount)
			{
				return;
			}
		}

		playMoveCurosorSE();

		// 表示しているページ変更のチェック
		int disp_combo_room_num = _searchRoomInfos.Length;
		// Page of the target room: with 5 buttons, room 7 is on page 7 / 5 + 1 = 2.
		int etPageNum = MathUtility.safeDivide(nextSelectedIndex, disp_combo_room_num, 0) + 1;
		if (_currentPageNum != etPageNum)
		{
			_currentPageNum = etPageNum;
			setRoomInfo(_currentPageNum);

			if (_arrows != null)
			{
				_arrows.activeArrowAnimation(direction);
			}

			// どちらの矢印もアクティブに
			if (_maxPageNum != 1)
			{
				// After a page change both arrows are shown when there are several pages. Then the
				// arrow pointing past the first or last page is hidden.
				if (_rightArrow != null && !_rightArrow.activeInHierarchy)
				{
					_rightArrow.SetActive(true);
				}

				if (_leftArrow != null && !_leftArrow.activeInHierarchy)
				{
					_leftArrow.SetActive(true);
				}
			}

			// 左の矢印を消す？
			if (_currentPageNum == 1 && _leftArrow != null)
			{
				_leftArrow.SetActive(false);
			}

			// 右の矢印を消す？
			if (_currentPageNum == _maxPageNum && _rightArrow != null)
			{
				_rightArrow.SetActive(false);
			}
		}

		// Converts back to a button slot: room 7 on page 2 with 5 buttons is button 7 - 5 = 2.
		int buttonIndex = nextSelectedIndex - (_currentPageNum - 1) * disp_combo_room_num;
		if (!_searchRoomInfos.isValidIndex(buttonIndex))
		{
			return;
		}

		_selectedIndex = buttonIndex;
		EventSystem.current.SetSelectedGameObject(_searchRoomInfos[_selectedIndex].buttonObj);
	}

	void setRoomCountText(int roomCount)
	{
		if (_searchNumber == null)
		{
			return;
		}

		_searchNumber.setLocaleString(SEARCH_ROOM_KEY, new LocaleUtility.SearchedRoomCountReplaceProc(roomCount));
	}

	/// <summary>
	/// Fills every button from the rooms of the given page, hiding buttons whose room index reaches
	/// _roomCount or falls outside the store. Returns false and changes nothing when there are no
	/// rooms or no buttons.
	/// </summary>
	private bool setRoomInfo(int pageNum)
	{
		if (_roomCount <= 0)
		{
			return false;
		}

		if (_searchRoomInfos == null)
		{
			return false;
		}

		int disp_combo_room_num = _searchRoomInfos.Length;
		int searchRoomoStartIndex = (pageNum - 1) * disp_combo_room_num;

		for (int i = 0; i < disp_combo_room_num; ++i)
		{
			SearchRoomInfo info = _searchRoomInfos[i];
			if (info == null)
			{
				continue;
			}

			int roomIndex = searchRoomoStartIndex + i;

			if (!_roomInfos.isValidIndex(roomIndex) || roomIndex >= _roomCount)
			{
				// 存在しないインデックス
				info.gameObject.SetActive(false);
				continue;
			}

			RoomInfo room = _roomInfos[roomIndex];

			info.setRoomInfo(roomIndex, _roomCount, room.hostName, room.localeKey, room.maxPlayerNum, room.entryPlayerNum, room.friendNum, room.roomNumber);
			info.initText();
			info.gameObject.SetActive(true);
		}

		// 何ページ目を表示しているかの表示
		_currentPageNum = pageNum;
		if (_currentPageNumText != null)
		{
			_currentPageNumText.text = _currentPageNum.ToString();
		}

		// Restarting the switch timer keeps freshly filled text on screen for a full interval.
		_dispInterval = SWITCH_INTERVAL;

		return true;
	}

	/// <summary>
	/// Absolute room index for a button on the current page; returns 0 when there are no buttons.
	/// </summary>
	private int getRoomIndex(int buttonIndex)
	{
		if (_searchRoomInfos == null)
		{
			return 0;
		}

		int disp_combo_room_num = _searchRoomInfos.Length;
		return (_currentPageNum - 1) * disp_combo_room_num + buttonIndex;
	}

	/// <summary>
	/// An index outside the store counts as full, so it cannot be chosen.
	/// </summary>
	private bool isFullRoom(int roomIndex)
	{
		if (!_roomInfos.isValidIndex(roomIndex))
		{
			return true;
		}

		RoomInfo roomInfo = _roomInfos[roomIndex];

		return roomInfo.maxPlayerNum == roomInfo.entryPlayerNum;
	}

	/// <summary>
	/// A room with more entrants than capacity is treated as invalid; an index outside the store
	/// also counts as invalid.
	/// </summary>
	private bool isErrorRoom(int roomIndex)
	{
		if (!_roomInfos.isValidIndex(roomIndex))
		{
			return true;
		}

		RoomInfo roomInfo = _roomInfos[roomIndex];

		return roomInfo.maxPlayerNum < roomInfo.entryPlayerNum;
	}
}
