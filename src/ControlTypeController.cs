/*
 * Runs a two-option picker whose COM and NONE buttons sit inside a scrolling content rect. init
 * tags each button's ListItemBase with its CONTROL_TYPE, lays the buttons out side by side,
 * selects the starting option and starts the coroutine worker. Each left or right move leapfrogs
 * the unselected button to the far side of the selected one and makes it the selection. It then
 * refreshes the icons and glides the content so the new selection lines up with
 * _selectedObjectPosition. getSelectedType reads the choice back from the selected button's
 * itemID.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class ControlTypeController : MonoBehaviour
{
    /// <summary>
    /// Horizontal step used when updateContents places the next button beside the selected one;
    /// only its x is read.
    /// </summary>
    private static readonly Vector3 CELL_INTERVAL = new Vector3(250, 0, 0);

    /// <summary>
    /// Inspector-set parts of one option; after init, itemInfo.itemID holds the option's
    /// CONTROL_TYPE.
    /// </summary>
    [System.Serializable]
    private class ControlContentsButton
    {
        public GameObject button = null;
        public Image icon = null;
        public RectTransform rectTransform = null;
        public ListItemBase itemInfo = null;
    }

    [SerializeField]
    private RectTransform _contentTransform = null;
    [SerializeField]
    private RectTransform _selectedObjectPosition = null;
    [SerializeField]
    private ControlContentsButton _buttonNone = null;
    [SerializeField]
    private ControlContentsButton _buttonCOM = null;
    /// <summary>
    /// Seconds per scroll glide, compared against the Time.deltaTime accumulated in smoothMove.
    /// </summary>
    protected const float MOVE_DURATION = 0.1f;
    protected enum MOVE_DIRECTION
    {
        FORWARD,
        BACK,
        NONE
    }

    /// <summary>
    /// Current option; while it is null, updateContents does nothing and getSelectedType returns
    /// INVALID.
    /// </summary>
    private ControlContentsButton _selectedObj = null;

    private CoroutineWorker _worker = new CoroutineWorker();

    #region public 宣言

    /// <summary>
    /// Item IDs must be written before setSelectType, because setIcon chooses the icon from the
    /// selected button's itemID.
    /// </summary>
    public void init(BattleDef.CONTROL_TYPE controlType)
    {
        setItemID(_buttonNone, (int)BattleDef.CONTROL_TYPE.NONE);
        setItemID(_buttonCOM, (int)BattleDef.CONTROL_TYPE.COM);

        _contentTransform.anchoredPosition = Vector3.zero;
        _buttonCOM.rectTransform.anchoredPosition = Vector3.zero;
        // Places NONE one COM-button width to the right; a width of 250 puts it at x = 250.
        // setTextPosition rewrites this layout just below.
        _buttonNone.rectTransform.anchoredPosition = Vector3.right * _buttonCOM.rectTransform.sizeDelta.x;

        // PLAYER and COM both select the COM button, so after init a PLAYER choice reads back from
        // getSelectedType as COM.
        setSelectType(controlType);
        setTextPosition(controlType);

        startWorker();
    }

    /// <summary>
    /// 表示切り替え
    /// </summary>
    /// <param name="isVisible"></param>
    public void setVisible(bool isVisible)
    {
        // Only the content rect is toggled, not this GameObject.
        if (null != _contentTransform)
        {
            _contentTransform.gameObject.SetActive(isVisible);
        }
    }

    /// <summary>
    /// Toggles the icons' GameObjects, which is separate from the Image.enabled flag that setIcon
    /// drives; an icon shows only when both are on.
    /// </summary>
    public void setAllIconsVisible(bool isVisible)
    {
        if(_buttonNone != null && _buttonNone.icon != null){
            _buttonNone.icon.gameObject.SetActive(isVisible);
        }
        if(_buttonCOM != null && _buttonCOM.icon != null){
            _buttonCOM.icon.gameObject.SetActive(isVisible);
        }
    }

    /// <summary>
    /// Does nothing while the GameObject is inactive in the hierarchy, so it can be called again
    /// once the object is active.
    /// </summary>
    public void startWorker()
    {
        if (false == this.gameObject.activeInHierarchy)
        {
            return;
        }
        _worker.start(this);
    }

    /// <summary>
    /// With only two buttons, Right and Left both take the other button and move it one
    /// CELL_INTERVAL beside the selection, so the row seems to continue in either direction.
    /// Example: a selection at x = 0 puts the other button at 250 on Right and at -250 on Left. Up,
    /// Down and None leave nextButton null, so nothing changes.
    /// </summary>
    public void updateContents(MoveDirection direction)
    {
        if (null == _selectedObj || null == _selectedObj.rectTransform)
        {
            return;
        }

        ControlContentsButton nextButton = null;
        RectTransform rect = null;
        Vector2 pos = Vector2.zero;

        switch (direction)
        {
            case MoveDirection.Right:

                nextButton = getNextButton();
                if (null == nextButton || null == nextButton.rectTransform)
                {
                    return;
                }
                rect = nextButton.rectTransform;
                pos = nextButton.rectTransform.anchoredPosition;
                pos.x = _selectedObj.rectTransform.anchoredPosition.x + CELL_INTERVAL.x;
                nextButton.rectTransform.anchoredPosition = pos;

                break;

            case MoveDirection.Left:

                nextButton = getNextButton();
                if (null == nextButton || null == nextButton.rectTransform)
                {
                    return;
                }
                rect = nextButton.rectTransform;
                pos = rect.anchoredPosition;
                pos.x = _selectedObj.rectTransform.anchoredPosition.x - CELL_INTERVAL.x;
                nextButton.rectTransform.anchoredPosition = pos;

                break;

            default:
                break;
        }

        if (null == nextButton)
        {
            return;
        }

        // The selection must change first, because setIcon and moveScrollView both read the new
        // one.
        _selectedObj = nextButton;
        setIcon();
        
        moveScrollView(_selectedObj);
        
    }

    public void setSelectType(BattleDef.CONTROL_TYPE controlType)
    {
        switch (controlType)
        {
            case BattleDef.CONTROL_TYPE.PLAYER:
            case BattleDef.CONTROL_TYPE.COM:

                _selectedObj = _buttonCOM;

                break;

            default:

                _selectedObj = _buttonNone;
                
                break;
        }

        setIcon();
    }

    public BattleDef.CONTROL_TYPE getSelectedType()
    {
        if (null == _selectedObj)
        {
            return BattleDef.CONTROL_TYPE.INVALID;
        }

        ListItemBase info = _selectedObj.itemInfo;

        if (null == info)
        {
            return BattleDef.CONTROL_TYPE.INVALID;
        }

        return (BattleDef.CONTROL_TYPE)info.itemID;
    }

    #endregion

    #region private 宣言

    private void Awake()
    {
    }

    /// <summary>
    /// スクロールビューを指定の座標まで移動させる
    /// </summary>
    private MOVE_DIRECTION moveScrollView(ControlContentsButton selected)
    {
        if(null == selected)
        {
            return MOVE_DIRECTION.NONE;
        }

        RectTransform selectedRect = selected.rectTransform;
        float moveUnit = 0.0f;
        Vector3 pos = _contentTransform.anchoredPosition;
        MOVE_DIRECTION direct = MOVE_DIRECTION.NONE;

        // moveUnit is the button's local x plus the content's local x minus the marker's local x,
        // and subtracting it from the content's x moves the content by that gap. Example: button
        // 250, content 0, marker 0 give moveUnit 250 and a target of -250, reported as BACK. A
        // negative moveUnit moves the content right and reports FORWARD.
        moveUnit =  selectedRect.localPosition.x + _contentTransform.localPosition.x - _selectedObjectPosition.localPosition.x;
        pos.x -= moveUnit;

        if (moveUnit < 0)
        {
            direct = MOVE_DIRECTION.FORWARD;
        }
        else
        {
            direct = MOVE_DIRECTION.BACK;
        }

        // The target is fixed now, and the worker then animates toward it.
        _worker.setWork(smoothMove(pos));

        return direct;
    }

    /// <summary>
    /// Lerps from the position at the coroutine's first step to the target over MOVE_DURATION. The
    /// last ratio can pass 1, but Vector3.Lerp clamps it, so the content ends exactly on the
    /// target.
    /// </summary>
    private IEnumerator smoothMove(Vector3 targetPosition)
    {
        float elapsedTime = 0f;
        Vector3 currentPosition = _contentTransform.anchoredPosition;

        while (elapsedTime < MOVE_DURATION)
        {
            elapsedTime += Time.deltaTime;
            _contentTransform.anchoredPosition = Vector3.Lerp(currentPosition, targetPosition, elapsedTime / MOVE_DURATION);

            yield return null;
        }
    }

    /// <summary>
    /// Clears both icons, then enables only the one matching the selected itemID; any other ID
    /// leaves both hidden.
    /// </summary>
    private void setIcon()
    {
        // アイコン表示非表示の操作
        if (null == _selectedObj)
        {
            return;
        }

        ListItemBase info = _selectedObj.itemInfo;
        if (null == info)
        {
            return;
        }
        BattleDef.CONTROL_TYPE controlType = (BattleDef.CONTROL_TYPE)info.itemID;

        // かっこ悪いけど、こうするしかない。
        if (null != _buttonCOM && null != _buttonCOM.icon)
        {
            _buttonCOM.icon.enabled = false;
        }

        if (null !=  _buttonNone && null != _buttonNone.icon)
        {
            _buttonNone.icon.enabled = false;
        }

        switch (controlType)
        {
            case BattleDef.CONTROL_TYPE.COM:

                if (null != _buttonCOM && null != _buttonCOM.icon)
                {
                    _buttonCOM.icon.enabled = true;
                }

                break;

            case BattleDef.CONTROL_TYPE.NONE:

                if (null != _buttonNone && null != _buttonNone.icon)
                {
                    _buttonNone.icon.enabled = true;
                }

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// A null button or missing itemInfo is skipped silently, and getSelectedType then returns
    /// INVALID for that button.
    /// </summary>
    private void setItemID(ControlContentsButton buttonObject, int setID)
    {
        if(null == buttonObject)
        {
            return;
        }

        ListItemBase info = buttonObject.itemInfo;
        if (null == info)
        {
            return;
        }

        info.itemID = setID;
    }

    /// <summary>
    /// 次回選択可能なオブジェクトを取得する
    /// </summary>
    /// <returns></returns>
    private ControlContentsButton getNextButton()
    {
        // Anything but COM, including null, yields COM, so repeated calls alternate between the
        // two buttons.
        if (_selectedObj == _buttonCOM)
        {
            return _buttonNone;
        }
        else
        {
            return _buttonCOM;
        }
    }

    /// <summary>
    /// Puts the chosen button at x = 0 and the other one COM width to its right. Types other than
    /// COM and NONE, PLAYER and INVALID included, get the COM layout.
    /// </summary>
    private void setTextPosition(BattleDef.CONTROL_TYPE controlType)
    {
        _contentTransform.anchoredPosition = Vector3.zero;

        switch (controlType)
        {
            case BattleDef.CONTROL_TYPE.COM:

                _buttonCOM.rectTransform.anchoredPosition = Vector3.zero;
                _buttonNone.rectTransform.anchoredPosition = Vector3.zero + new Vector3(1, 0, 0) * _buttonCOM.rectTransform.sizeDelta.x;

                break;

            case BattleDef.CONTROL_TYPE.NONE:

                _buttonCOM.rectTransform.anchoredPosition = Vector3.zero + new Vector3(1, 0, 0) * _buttonCOM.rectTransform.sizeDelta.x;
                _buttonNone.rectTransform.anchoredPosition = Vector3.zero;

                break;

            default:

                _buttonCOM.rectTransform.anchoredPosition = Vector3.zero;
                _buttonNone.rectTransform.anchoredPosition = Vector3.zero + new Vector3(1, 0, 0) * _buttonCOM.rectTransform.sizeDelta.x;

                break;
        }
    }
    #endregion
}
