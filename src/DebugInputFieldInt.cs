/*
 * A debug field for int values. An Up or Down move parses the field's text, adds or subtracts
 * stepValue and clamps to minValue and maxValue. It then writes the result back and reports it as
 * a string to the field's registered callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// デバッグ用InputField int型
/// </summary>
public class DebugInputFieldInt : AbstractDebuginputField
{
    private int _stepValue = 1;
    private int _minValue = int.MinValue;
    private int _maxValue = int.MaxValue;

    public int stepValue
    {
        get
        {
            return this._stepValue;
        }
        set
        {
            this._stepValue = value;
        }
    }

    public int minValue
    {
        get
        {
            return this._minValue;
        }
        set
        {
            this._minValue = value;
        }
    }

    public int maxValue
    {
        get
        {
            return this._maxValue;
        }
        set
        {
            this._maxValue = value;
        }
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (this.inputField == null)
        {
            return;
        }

        // The text must parse as an int, because the current value is always read back from the
        // display.
        var oldVal = int.Parse(this.inputField.text);
        int step = 0;

        switch (eventData.moveDir)
        {
            case MoveDirection.Down:
                step = -this._stepValue;
                break;

            case MoveDirection.Up:
                step = this._stepValue;
                break;

            default:
                break;
        }

        // Left, Right and None keep step at 0, so the value is re-clamped and the callback still
        // fires. Example: text 9 with step 1 and max 10 gives 10 on Up, and a second Up gives 11,
        // clamped back to 10.
        var newVal = Mathf.Clamp(oldVal + step, this._minValue, this._maxValue);

        this.inputField.text = newVal.ToString();

        if(this.inputField.callback != null)
        {
            this.inputField.callback(newVal.ToString());
        }
    }
}
