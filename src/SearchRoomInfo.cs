/*
 * Shows one room in the search list: its host name, an optional room number and a row of player
 * icons. It also records the indexes of neighbouring rooms for directional navigation. setRoomInfo
 * fills all of these. initText and switchText then alternate between the host name and the room
 * number, but only after a valid room number has been set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchRoomInfo : MonoBehaviour
{
    /// <summary>
    /// 無効な部屋のインデックス
    /// </summary>
    public const int INVALID_ROOM_INDEX = -1;

    /// <summary>
    /// 無効な部屋の番号
    /// </summary>
    public const int INVALID_ROOM_NUMBER = -1;

    /// <summary>
    /// プレイヤーの状態（※誰も入室していない（追加部屋）の時以外これを利用して色変更等行う）
    /// </summary>
    private enum PLAYER_STATUS
    {
        /// <summary>
        /// NONE hides all three icons of a slot.
        /// </summary>
        NONE = 0,
        VACANCY,
        ENTRY,
        FRIEND
    }
    /// <summary>
    /// プレイヤーのタイプにより切り替わるアイコン
    /// </summary>
    [System.Serializable]
    private struct PlayerTypeIcon
    {
        public GameObject vacancy;    //!< 空き（誰もいません）
        public GameObject entry;      //!< 他の参加者
        public GameObject friend;     //!< フレンド

        public PlayerTypeIcon(GameObject vacancy, GameObject entry, GameObject friend)
        {
            this.vacancy = vacancy;
            this.entry = entry;
            this.friend = friend;
        }

        /// <summary>
        /// アクティブ状態を設定する
        /// </summary>
        public void setAllInactive()
        {
            if (null != vacancy)
            {
                vacancy.SetActive(false);
            }
            if (null != entry)
            {
                entry.SetActive(false);
            }
            if (null != friend)
            {
                friend.SetActive(false);
            }
        }

        /// <summary>
        /// 空きアイコンを有効にする
        /// </summary>
        public void setVacancyIcon()
        {
            // Each setter turns one icon on and the other two off, skipping any unassigned object.
            if (null != vacancy)
            {
                vacancy.SetActive(true);
            }
            if (null != entry)
            {
                entry.SetActive(false);
            }
            if (null != friend)
            {
                friend.SetActive(false);
            }
        }

        /// <summary>
        /// エントリー中アイコンを有効にする
        /// </summary>
        public void setEntryIcon()
        {
            if (null != vacancy)
            {
                vacancy.SetActive(false);
            }
            if (null != entry)
            {
                entry.SetActive(true);
            }
            if (null != friend)
            {
                friend.SetActive(false);
            }
        }

        /// <summary>
        /// フレンドアイコンを有効にする
        /// </summary>
        public void setFriendIcon()
        {
            if (null != vacancy)
            {
                vacancy.SetActive(false);
            }
            if (null != entry)
            {
                entry.SetActive(false);
            }
            if (null != friend)
            {
                friend.SetActive(true);
            }
        }
    }

    /// <summary>
    /// ボタンオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject _buttonObj;

    /// <summary>
    /// ホスト名
    /// </summary>
    [SerializeField]
    private uGUITextCustom _hostName;

    /// <summary>
    /// 部屋番号
    /// </summary>
    [SerializeField]
    private uGUITextCustom _roomNumber;

    /// <summary>
    /// プレイヤータイプアイコン
    /// </summary>
    [SerializeField]
    private PlayerTypeIcon[] _playerTypeIcons;

    /// <summary>
    /// ホスト名アニメーション
    /// </summary>
    [SerializeField]
    private Animator _hostNameAnimator;

    /// <summary>
    /// 部屋番号アニメーション
    /// </summary>
    [SerializeField]
    private Animator _roomNumberAnimator;

    /// <summary>
    /// 部屋番号の表示有無
    /// </summary>
    private bool _isDispRoomNumber;

    /// <summary>
    /// ホスト名を表示しているかどうか
    /// </summary>
    private bool _dispHostName;

	/// <summary>
	/// Neighbour indexes for navigation, set by setRoomInfo; -1 means no neighbour.
	/// </summary>
	private int _upIndex = INVALID_ROOM_INDEX;

	private int _downIndex = INVALID_ROOM_INDEX;

	private int _leftIndex = INVALID_ROOM_INDEX;

	private int _rightIndex = INVALID_ROOM_INDEX;

    /// <summary>
    /// ボタンオブジェクト
    /// </summary>
    public GameObject buttonObj { get { return _buttonObj; } }

	public int upIndex { get { return _upIndex; } }

	public int downIndex { get { return _downIndex; } }

	public int leftIndex { get { return _leftIndex; } }

	public int rightIndex { get { return _rightIndex; } }

	/// <summary>
	/// 部屋情報を設定する
	/// </summary>
    /// <param name="roomIndex"></param>
	/// <param name="roomCount"></param>
	/// <param name="hostName"></param>
	/// <param name="maxPlayerNum"></param>
	/// <param name="entryPlayerNum"></param>
    /// <param name="roomNumber"></param>
	public void setRoomInfo(int roomIndex, int roomCount, string hostName, string localeKey, int maxPlayerNum, int entryPlayerNum, int friendNum = 0, int roomNumber = INVALID_ROOM_NUMBER)
    {
        // ホスト名
        if (null != _hostName)
        {
            UIUtility.setLocaleName(
                _hostName,
                roomIndex,
                hostName,
                localeKey,
                SingletonBase<LocaleManager>.getInstance()
            );
        }

        // Friends fill the first slots, then other entries, then vacancies up to the maximum, and
        // the rest are hidden. friendNum counts inside entryPlayerNum: friendNum 1, entryPlayerNum
        // 3, maxPlayerNum 4 and six icons give friend, entry, entry, vacancy, hidden, hidden.
        if (null != _playerTypeIcons)
        {// 部屋人数表示
            //  最大人数アイコンの数だけループ処理
            for (int idx = 0; idx < _playerTypeIcons.Length; ++idx)
            {
                //  フレンドエントリーから
                if(idx < friendNum)
                {//フレンドアイコンを表示
                    setActiveIcon(idx, PLAYER_STATUS.FRIEND);
                }
                else if (idx < entryPlayerNum)
                {//エントリーアイコンを表示
                    setActiveIcon(idx, PLAYER_STATUS.ENTRY);
                }
                //  最大人数までのアイコンを空きに設定
                else if (idx < maxPlayerNum)
                {
                    setActiveIcon(idx, PLAYER_STATUS.VACANCY);
                }
                //  最大人数以上のアイコンを非表示に
                else
                {
                    setActiveIcon(idx, PLAYER_STATUS.NONE);
                }
            }
        }

        // 部屋番号
        if (null != _roomNumber && INVALID_ROOM_NUMBER != roomNumber)
        {
            _roomNumber.text = roomNumber.ToString();
            // Lets later initText and switchText calls show the number; an invalid number leaves
            // this flag as it was.
            _isDispRoomNumber = true;
        }

		// Rooms are laid out in columns of five: index % 5 is the row, up and down step by 1
		// inside a column, and left and right step by 5.
		_upIndex = INVALID_ROOM_INDEX;
		_downIndex = INVALID_ROOM_INDEX;
		_leftIndex = INVALID_ROOM_INDEX;
		_rightIndex = INVALID_ROOM_INDEX;

		int horzIndex = roomIndex % 5;

		// 左端以外
		if (0 != horzIndex)
		{
			// The top row (index % 5 == 0) has no up neighbour.
			_upIndex = roomIndex - 1;
		}

		// 右端以外
		if (4 != horzIndex && roomIndex + 1 < roomCount)
		{
			// The bottom row and the last room have no down neighbour.
			_downIndex = roomIndex + 1;
		}

		// Left and right are not range-checked here: index 2 gives left -3, and a right index past
		// the end is kept when the room is already in the last column.
		_leftIndex  = roomIndex - 5;
		_rightIndex = roomIndex + 5;

		// 5の倍数じゃないけど右に部屋がない
		if (roomCount <= _rightIndex && roomIndex/5 != roomCount/5)
		{
			// A later but shorter column sends right to the last room: with count 12, index 8
			// gives 13; columns 1 and 2 differ, so right becomes 11.
			_rightIndex = roomCount - 1;
		}
    }

    /// <summary>
    /// テキスト初期化
    /// </summary>
    public void initText()
    {
        // Does nothing until a room number has been set; otherwise shows the host name, hides the
        // number and resets both animators.
        if (null == _roomNumber || !_isDispRoomNumber)
        {
            return;
        }

        _dispHostName = true;

        if (null != _hostNameAnimator)
        {
            _hostNameAnimator.SetTrigger("Reset");
            UIUtility.setActive(_hostNameAnimator, _dispHostName);
        }

        if (null != _roomNumberAnimator)
        {
            UIUtility.setActive(_roomNumberAnimator, !_dispHostName);
            _roomNumberAnimator.SetTrigger("Reset");
        }
    }

    /// <summary>
    /// テキストを切替える
    /// </summary>
    public void switchText()
    {
        if (null == _roomNumber || !_isDispRoomNumber)                        //  部屋番号の表示が出来ない
        {
            return;
        }

        // Flips which of the two texts is shown; unlike initText, the animators are not reset.
        _dispHostName = !_dispHostName;

        UIUtility.setActive(_hostNameAnimator, _dispHostName);
        UIUtility.setActive(_roomNumberAnimator, !_dispHostName);
    }

    /// <summary>
    /// プレイヤーのタイプアイコンを有効化
    /// </summary>
    /// <param name="playerIndex"></param>
    /// <param name="playerStatus"></param>
    private void setActiveIcon(int playerIndex, PLAYER_STATUS playerStatus)
    {
        // Slots outside the icon array are ignored.
        if (null == _playerTypeIcons || !_playerTypeIcons.isValidIndex(playerIndex))
        {
            return;
        }

        
        // A copy of the struct, but its fields refer to the same GameObjects, so the setters below
        // still change the icons on screen.
        PlayerTypeIcon icon = _playerTypeIcons[playerIndex];    //! アイコン情報

        switch (playerStatus)
        {
        case PLAYER_STATUS.VACANCY:                             //!<  プレイヤーの状態：空き
            icon.setVacancyIcon();
            break;

        case PLAYER_STATUS.ENTRY:                               //!< プレイヤーの状態：他のプレイヤー
            icon.setEntryIcon();
            break;

        case PLAYER_STATUS.FRIEND:                              //!< プレイヤーの状態：フレンド
            icon.setFriendIcon();
            break;
        default:
            icon.setAllInactive();
            break;
        }
    }
}
