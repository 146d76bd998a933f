/*
 * Base for debug value fields driven by UI navigation. Start caches the DebugCustomInputField on
 * the same object and the parent object. Submitting resets the field's colour and hands selection
 * back to the parent, and subclasses override OnMove to change the value.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// デバッグ用InputField 抽象クラス
/// </summary>
public abstract class AbstractDebuginputField : MonoBehaviour
    , IMoveHandler
    , ISubmitHandler
{
    private GameObject _parentObject = null;
    private DebugCustomInputField _inputField = null;

    protected DebugCustomInputField inputField
    {
        get
        {
            return this._inputField;
        }
    }

    public virtual void OnMove(AxisEventData eventData)
    {
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (this._inputField != null)
        {
            this._inputField.onUnselected();
            EventSystem.current.SetSelectedGameObject(this._parentObject);
        }
    }

    protected void Start()
    {
        // The object needs a parent transform, and OnSubmit does nothing until Start has cached
        // the field.
        this._parentObject = this.transform.parent.gameObject;
        this._inputField = this.gameObject.GetComponent<DebugCustomInputField>();
    }
}
