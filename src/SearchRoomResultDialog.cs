/*
 * Paged dialog listing room-search results. Callers store each result with the public setRoomInfo
 * into a fixed array, set the total with setRoomCount, then call initDispRoomInfo to compute the
 * page count and fill page 1. A page shows one room per SearchRoomInfo button. While OPEN, Update
 * runs execOpen, which turns directional input into selection moves and page flips and
 * periodically calls switchText on every button. Choosing a button maps it back to a global room
 * index and passes it to InternetReadyUI unless the room is full.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// インターネット対戦での部屋検索結果
public class SearchRoomResultDialog : Dialog {
  public const int ROOM_LIST_ROW = 5;

  // ルームリストとして表示できる最大数
  private const int SEARCH_ROOM_RESULT_MAX = 300;

  // カーソルキー移動時のinterval
  private const float SWITCH_INTERVAL = 2.5f;

  [SerializeField]
  InternetReadyUI _inetReadyUI;

  [SerializeField]
  SearchRoomInfo[] _searchRoomInfos;

  #region 検索部屋数
  private const int SEARCH_ROOM_KEY = 192; // "{arg0}件"

  [SerializeField]
  LocaleString _searchNumber;
  #endregion

  #region 現在のページ/最大ページ
  [SerializeField]
  uGUITextCustom _maxPageNumText;
  [SerializeField]
  uGUITextCustom _currentPageNumText;
  #endregion

  [SerializeField]
  CustomInputModule _inputModule;

  [SerializeField]
  ArrowAnimators _arrows;
  [SerializeField]
  GameObject _leftArrow;
  [SerializeField]
  GameObject _rightArrow;

  struct RoomInfo {
    public string hostName;
    public string localeKey;
    public int roomNumber;
    public int maxPlayerNum;
    public int entryPlayerNum;
    public int friendNum;
	}
  /// <summary>
  /// Global room list in search order. Only the first _roomCount entries count as valid.
  /// </summary>
  private RoomInfo[] _roomInfos = new RoomInfo[SEARCH_ROOM_RESULT_MAX];

  /// <summary>
  /// Number of valid rooms. It bounds navigation and page filling.
  /// </summary>
  private int _roomCount;

  /// <summary>
  /// Page numbers are 1-based, so page p starts at room (p-1) times the button count.
  /// </summary>
  private int _currentPageNum = 1;
  private int _maxPageNum = 1;

  #region スクロール制御
  /// <summary>
  /// Index of the selected button on the current page, not the global room index.
  /// </summary>
  private int _selectedIndex;
  /// <summary>
  /// Countdown for a held direction. It is zeroed on release, so the next press acts immediately.
  /// </summary>
  private float _inputTimer;
  #endregion

  private float _dispInterval;

  #region STATE
  struct STATE {
    public const string CLOSE = "close";
    public const string OPEN = "open";
  }
  #endregion
  private FsmSystem _fsm = new FsmSystem();

  public override void open(int initIdx = 0) {
    base.open(initIdx);
    _fsm.setState(STATE.OPEN);
  }

  public override void close() {
    base.close();
    _fsm.setState(STATE.CLOSE);
  }

  public void setRoomCount(int roomCount) {
    _roomCount = roomCount;

    // 検索した部屋数を表示
    setRoomCountText(roomCount);

    // Only the count text is updated when no buttons are assigned.
    if (_searchRoomInfos == null) return;

    // 指定した部屋数分のボタンを表示する
    for (int i = 0; i < roomCount; ++i) {
      if (_searchRoomInfos.isValidIndex(i) == false) continue;
      SearchRoomInfo srInfo = _searchRoomInfos[i];

      if (srInfo == null) continue;

      srInfo.gameObject.SetActive(true);
    }
    // 指定した部屋数以外は非表示にする
    for (int i = roomCount; i < _searchRoomInfos.Length; ++i) {
      if (_searchRoomInfos.isValidIndex(i) == false) continue;
      SearchRoomInfo srInfo = _searchRoomInfos[i];

      if (srInfo == null) continue;

      srInfo.gameObject.SetActive(false);
    }
  }


  public void setRoomInfo(int roomIndex, string hostName, string localeKey, int maxPlayerNum, int entryPlayerNum,
      int friendNum=0, int roomNumber = -1) {
    if (_roomInfos.isValidIndex(roomIndex)) {
      _roomInfos[roomIndex].hostName = hostName;
      _roomInfos[roomIndex].localeKey = localeKey;
      _roomInfos[roomIndex].roomNumber = roomNumber;
      _roomInfos[roomIndex].maxPlayerNum = maxPlayerNum;
      _roomInfos[roomIndex].entryPlayerNum = entryPlayerNum;
      _roomInfos[roomIndex].friendNum = friendNum;
    }
  }

  // 一番最初の情報を表示する
  public bool initDispRoomInfo() {
    if (_searchRoomInfos == null) return false;
    int dispNum = _searchRoomInfos.Length;
    // Integer page count, e.g. 12 rooms on 5 buttons give 11/5 = 2, plus 1, so 3 pages; 10 rooms
    // give 9/5 = 1, plus 1, so 2.
    _maxPageNum = MathUtility.safeDivide(_roomCount-1, dispNum, 1) + 1;
    if(_maxPageNumText!=null) _maxPageNumText.text = _maxPageNum.ToString();
    if (_leftArrow != null) _leftArrow.SetActive(false);
    // Page 1 has no left arrow, and a right arrow only when more than one page exists.
    if (_rightArrow != null) _rightArrow.SetActive(_maxPageNum == 1 ? false : true);
    _selectedIndex = 0;
    // Returns false when there are no rooms, since the page fill refuses a zero count.
    return setRoomInfo(1);
  }

  // 対戦をリクエストする。
  public void onDecideSelectRoomForInetBattle(int buttonIndex) {
    if (_inetReadyUI != null) {
      int roomIndex = getRoomIndex(buttonIndex);
      if (isFullRoom(roomIndex)) {
        _inetReadyUI.playInactiveSE();
        return;
      }
      _inetReadyUI.onDecideRoomSearchResults(roomIndex);
      _inetReadyUI.playSubmitSE();
    }
  }

  // 選択したRoomInfoのIndexから、部屋一括リストのIndexを求める
  public int getRoomIndex(int buttonIndex) {
    if (_searchRoomInfos == null) return 0;
    int dispNum = _searchRoomInfos.Length;
    // Example: page 3 with 5 buttons and button 2 gives (3-1)*5+2 = 12.
    return ((_currentPageNum - 1) * dispNum) + buttonIndex;
  }

  // 部屋が満室かどうかの判定
  public bool isFullRoom(int roomIndex) {
    // An out-of-range index counts as full, so such a choice only plays the inactive sound.
    if (_roomInfos.isValidIndex(roomIndex) == false) return true;
    RoomInfo roomInfo = _roomInfos[roomIndex];
    // A room is full only when the entry count equals the maximum exactly.
    return roomInfo.maxPlayerNum == roomInfo.entryPlayerNum;
  }

  private void Awake() {
    _fsm.init(
      new FsmState(STATE.CLOSE)
      , new FsmState(STATE.OPEN, entryOpen, execOpen)
    );
  }

  private void Update() {
    _fsm.execute();
  }

  private void entryOpen(FsmSystem fsm) {
    _dispInterval = SWITCH_INTERVAL;

    for (int i = 0; i < _searchRoomInfos.Length; ++i) {
      if (_searchRoomInfos[i] == null) continue;

      _searchRoomInfos[i].initText();
    }
  }

  private FsmSystem.ACTION execOpen(FsmSystem fsm) {
    
    MoveDirection direction = UIUtility.getInputDirection();
    if (direction != MoveDirection.None) {
      _inputTimer -= Time.deltaTime;
      // 連打しないように_inputTimerを間引く
      if (_inputTimer < 0.0f) {
        // Acts once, then rearms the timer from the input module's repeat interval. Without a
        // module the timer stays below zero and the move repeats each frame.
        changeSelectedRoom(direction);
        if (_inputModule != null)
          _inputTimer = _inputModule.inputInterval;
      }
    }
    else {
      _inputTimer = 0.0f;
    }

    // Independently of input, the buttons switch their text every SWITCH_INTERVAL seconds.
    _dispInterval -= Time.deltaTime;
    if (_searchRoomInfos != null &&
      _dispInterval < 0.0f) {
      for (int i = 0; i < _searchRoomInfos.Length; ++i) {
        _searchRoomInfos[i].switchText();
      }
      _dispInterval = SWITCH_INTERVAL;
    }

    return FsmSystem.ACTION.END;
  }

  // 選択中のルームを移動させる
  private void changeSelectedRoom(MoveDirection direction) {
    if (_searchRoomInfos == null || _searchRoomInfos.isValidIndex(_selectedIndex) == false) return;

    SearchRoomInfo curInfo = _searchRoomInfos[_selectedIndex];
    if (curInfo == null) return;

    int nextRoomIndex = _selectedIndex;
    switch (direction) {
      // The neighbour indices from the button are treated as global room indices by the checks
      // below.
      case MoveDirection.Up: nextRoomIndex = curInfo.upIndex; break;
      case MoveDirection.Down: nextRoomIndex = curInfo.downIndex; break;
      case MoveDirection.Left: nextRoomIndex = curInfo.leftIndex; break;
      case MoveDirection.Right: nextRoomIndex = curInfo.rightIndex; break;
			default: return;
    }

    // 規定外の遷移先だとpageがループしてしまうので止める
    if (nextRoomIndex < 0 || nextRoomIndex >= _roomCount) return;

    // ページ切り替えが必要かチェック
    int nextPageNum = MathUtility.safeDivide(nextRoomIndex, _searchRoomInfos.Length, 0) + 1;
    if (_currentPageNum != nextPageNum) {
      _currentPageNum = nextPageNum;
      setRoomInfo(_currentPageNum);
      if (_arrows != null) _arrows.activeArrowAnimation(direction);
      // With several pages both arrows are shown first. The end-of-list checks below then hide one
      // of them.
      if (_maxPageNum != 1) {
        if (_rightArrow != null && !_rightArrow.activeInHierarchy)
          _rightArrow.SetActive(true);
        if (_leftArrow != null && !_leftArrow.activeInHierarchy)
          _leftArrow.SetActive(true);
      }
      // 最初or最後のページならば片方だけ矢印を非表示にする
      if (_currentPageNum == 1 && _leftArrow != null) _leftArrow.SetActive(false);
      if (_currentPageNum == _maxPageNum && _rightArrow != null) _rightArrow.SetActive(false);
    }

    // 次に選択されているボタンを変更する
    int dispButtonIndex = nextRoomIndex - ((nextPageNum - 1) * _searchRoomInfos.Length);
    if (_searchRoomInfos.isValidIndex(dispButtonIndex) == false) return;

    _selectedIndex = dispButtonIndex;

    // 選択中のボタンを変更する
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_searchRoomInfos[_selectedIndex].buttonObj);
  }

  // 検索で見つけた部屋数を表示する
  private void setRoomCountText(int roomCount) {
    if (_searchNumber == null) return;

    _searchNumber.setLocaleString(SEARCH_ROOM_KEY, new LocaleUtility.SearchedRoomCountReplaceProc(roomCount));
  }

  // 表示領域分の部屋情報を更新する
  private bool setRoomInfo(int pageNum) {
    // With no rooms, the page and its buttons are left untouched and false is returned.
    if (_roomCount <= 0) return false;
    if (_searchRoomInfos == null) return false;

    int dispNum = _searchRoomInfos.Length;
    int topIndex = ((pageNum - 1) * dispNum);

    for (int i = 0; i < dispNum; ++i) {
      SearchRoomInfo info = _searchRoomInfos[i];
      if (info == null) continue;

      int roomIndex = topIndex + i;
      // Slots past the last valid room on the final page are hidden.
      if (_roomInfos.isValidIndex(roomIndex) == false || roomIndex >= _roomCount) {
        info.gameObject.SetActive(false);
        continue;
      }

      RoomInfo roomInfo = _roomInfos[roomIndex];
      info.setRoomInfo(roomIndex, _roomCount, roomInfo.hostName, roomInfo.localeKey, roomInfo.maxPlayerNum, roomInfo.entryPlayerNum, roomInfo.friendNum, roomInfo.roomNumber);

      info.initText();
      info.gameObject.SetActive(true);
    }
    _currentPageNum = pageNum;
    if (_currentPageNumText != null) _currentPageNumText.text = _currentPageNum.ToString();

    // Restarts the switch timer so a freshly filled page keeps its first text for a full interval.
    _dispInterval = SWITCH_INTERVAL;
    return true;
  }  
}
