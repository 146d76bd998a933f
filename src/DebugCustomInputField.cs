/*
 * A Text element that shows selection by colour, red when selected and black otherwise, and stores
 * a single value-change callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DebugCustomInputField : Text
{
    private Color SELECTED_COLOR = Color.red;
    private Color UNSELECTED_COLOR = Color.black;

    private UnityAction<string> _valueChangeCallback = null;

    public UnityAction<string> callback
    {
        get
        {
            return this._valueChangeCallback;
        }
    }

    public void onSelected()
    {
        this.color = this.SELECTED_COLOR;
    }

    public void onUnselected()
    {
        this.color = this.UNSELECTED_COLOR;
    }

    public void removeCallback()
    {
        this._valueChangeCallback = null;
    }

    /// <summary>
    /// Registering replaces any earlier callback. DebugInputFieldFloat and DebugInputFieldInt call
    /// it with the new value as a string after each move.
    /// </summary>
    public void registerCallback(UnityAction<string> callback)
    {
        this._valueChangeCallback = callback;
    }
}
