/*
 * Snaps a Unity Slider to evenly spaced steps between 0 and 1, and moves it one step per left or
 * right navigation event; step n maps to value n times stepSize.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OptionStepSlider : MonoBehaviour, IMoveHandler {
    private const int DEFAULT_STEP_COUNT = 6;
    
    [SerializeField]
    private Slider _target;
    [SerializeField]
    private int _stepCount = DEFAULT_STEP_COUNT;
    private int _currentStep;

    public OptionStepSlider() {
        _currentStep = 3;
    }

    public int stepCount {
        get {
            return _stepCount;
        }
        set {
            _stepCount = value;
        }
    }

    public float stepSize {
        get {
            // With 6 steps this is 1/5 = 0.2, so steps 0 to 5 give values 0, 0.2, … 1.0.
            return MathUtility.safeDivide(1.0f, _stepCount - 1, 1.0f);
        }
    }

    public int currentStep {
        get {
            return _currentStep;
        }
        set {
            // Without a slider, the step is not stored either.
            if (_target == null) {
                return;
            }
            _currentStep = value;
            _target.value = stepSize * _currentStep;
        }
    }

    public float currentValue {
        get {
            return _target == null ? 0 : _target.value;
        }
        set {
            // Rounds up: 0.3 / 0.2 = 1.5 gives step 2, value 0.4.
            currentStep = Mathf.CeilToInt(value / stepSize);
        }
    }

    public void OnMove(AxisEventData eventData) {
        var step = _currentStep;
        switch (eventData.moveDir) {
        case MoveDirection.Left:
            // Clamps at the first step; on the right, at the last.
            step = _currentStep > 0 ? --_currentStep : 0;
            break;
        case MoveDirection.Right:
            step = _currentStep < _stepCount - 1 ? ++_currentStep : _stepCount - 1;
            break;
        }
        // Up and down keep the step and just write the slider value again.
        currentStep = step;
    }
}
