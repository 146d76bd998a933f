/*
 * A debug field for float values. On an Up or Down move it parses the field's text and adds or
 * subtracts stepValue. It then clamps the result to minValue and maxValue, writes it back as text
 * and passes it to the field's registered callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// デバッグ用InputField float型
/// </summary>
public class DebugInputFieldFloat : AbstractDebuginputField
{
    private float _stepValue = 0.1f;
    private float _minValue = float.MinValue;
    private float _maxValue = float.MaxValue;

    public float stepValue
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

    public float minValue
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

    public float maxValue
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

        // The field's current text must parse as a float, since each move starts from it rather
        // than from a stored value.
        var oldVal = float.Parse(this.inputField.text);
        float step = 0;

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

        // Any other direction leaves step at 0, so the value is still clamped, rewritten and
        // reported. Example: text 0.95 with step 0.1 and max 1 gives 1.05 before clamping and 1
        // after.
        var newVal = Mathf.Clamp(oldVal + step, this._minValue, this._maxValue);

        this.inputField.text = newVal.ToString();

        if(this.inputField.callback != null)
        {
            this.inputField.callback(newVal.ToString());
        }
    }
}
