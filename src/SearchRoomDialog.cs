/*
 * Dialog for entering a room number to search. Opening the input field shows the software
 * keyboard. Closing it copies the typed text into roomNumber and its label, and moves focus to the
 * search button when text was entered. Closing the dialog also closes the keyboard.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class SearchRoomDialog : Dialog {

    /// <summary>
    /// 入力文字数制限
    /// </summary>
    public const int TEXT_MAX_DIGIT = 4;


    #region 変数
    [SerializeField]
    private SoftwareKeyboardDialog _softwareKeyboardDialog = null;

    [SerializeField]
    Text _roomNumberText = null;

    [SerializeField]
    private GameObject _searchButton = null;

    private string _roomNumber = string.Empty;
    #endregion


    #region プロパティ
    /// <summary>
    /// 検索する部屋番号
    /// </summary>
    public string roomNumber { get { return _roomNumber; } }
    #endregion


    #region publicメソッド
    /// <summary>
    /// 表示
    /// </summary>
    /// <param name="initIdx"></param>
    public override void open(int initIdx = 0)
    {
        // Refreshes the label with the last entered number; the dialog always opens at index 0,
        // whatever initIdx is.
        if (null != _roomNumberText)
        {
            _roomNumberText.text = _roomNumber;
        }

        base.open(0);
    }

    /// <summary>
    /// 閉じる
    /// </summary>
    public override void close()
    {
        if (null != _softwareKeyboardDialog)
        {
            _softwareKeyboardDialog.close();
        }

        base.close();
    }

    /// <summary>
    /// 入力文字数制限をセットする
    /// </summary>
    /// <param name="textMaxDigit"></param>
    public void setTextMaxDigit(uint textMaxDigit)
    {
        if (null == _softwareKeyboardDialog)
        {
            return;
        }
        _softwareKeyboardDialog.setTextMaxDigit(textMaxDigit);
    }

    /// <summary>
    /// 入力欄を開く
    /// </summary>
    public void openInputField()
    {
        if (null == _softwareKeyboardDialog)
        {
            return;
        }

        _softwareKeyboardDialog.open(0);
    }

    /// <summary>
    /// 入力欄を閉じる
    /// </summary>
    public void closeInputField()
    {
        if (null == _softwareKeyboardDialog)
        {
            return;
        }
        _softwareKeyboardDialog.close();

        if (null != _roomNumberText)
        {
            // The typed text is kept only when the label exists, so the number and the label stay
            // in step.
            _roomNumber = _softwareKeyboardDialog.inputString;
            _roomNumberText.text = _roomNumber;
        }

        // Empty input leaves focus where it was.
        if (string.IsNullOrEmpty(_roomNumber))
        {
            return;
        }

        EventSystem eventSystem = EventSystem.current;
        if (null != eventSystem && null != _searchButton)
        {
            eventSystem.SetSelectedGameObject(_searchButton);
        }
    }
    #endregion
}
