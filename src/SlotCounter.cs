/*
 * Shows an integer as a row of rolling digit reels, one SlotReel per decimal place. changeCount
 * clamps the target and gives each reel its own target. update turns the roll timer into an eased
 * progress that every reel uses to scroll two stacked Text digits. A reel draws nothing until its
 * init has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotCounter : MonoBehaviour
{
    [SerializeField]
    private SlotReel[] _slotReels;

    private float _rollTime;
    private int _targetCount;
    private float _currentCount;
    private float _startCount;
    [SerializeField]
    private float _rollPower = 1.5f;

    private Timer _rollTimer = new Timer();

    public void init(bool drawZero = false)
    {
        if (_slotReels == null) { return; }

        for (int i = 0; i < _slotReels.Length; i++)
        {
            // Reel 0 is the ones place and always draws 0; the other reels draw it only when
            // drawZero is set, which hides leading zeros.
            _slotReels[i].init(i == 0 ? true : drawZero);
        }
    }

    public void changeCount(int count, float rollTime)
    {
        if (_slotReels == null) { return; }

        int maxDigit = _slotReels.Length;

        if (maxDigit == 0) { return; }

        // Three reels allow at most 999; negative counts become 0.
        int maxNum = (int)Mathf.Pow(10.0f, (float)maxDigit) - 1;
        count = Mathf.Clamp(count, 0, maxNum);
        _startCount = _currentCount;
        _targetCount = count;
        rollTime = Mathf.Max(rollTime, float.Epsilon);
        _rollTime = rollTime;
        _rollTimer.init(_rollTime);

        for (int i = _slotReels.Length - 1; i >= 0; i--)
        {
            // The last reel is the highest place, and each reel gets the whole quotient rather
            // than one digit: for 345 on three reels, reel 2 targets 3, reel 1 targets 34 and reel
            // 0 targets 345, so lower places spin through more numbers.
            int divide = (int)(Mathf.Pow(10.0f, (float)maxDigit)) / 10;
            int rollStart = count / divide;
            maxDigit--;

            _slotReels[i].changeCount(rollStart);
        }
    }

    public void addCount(int count, float rollTime)
    {
        changeCount(_targetCount + count, rollTime);
    }

    public void update()
    {
        if (_slotReels == null || _rollTimer.timer == 0f) { return; }

        _rollTimer.update();
        float elapsedRate = MathUtility.safeDivide(_rollTimer.timer, _rollTime, 1.0f);

        if (_rollPower != 1.0f)
        {
            _rollPower = Mathf.Max(_rollPower, float.Epsilon);
            elapsedRate = Mathf.Pow(elapsedRate, _rollPower);
        }
        // With the default power 1.5, a timer ratio of 0.5 becomes 0.354 and progress becomes
        // 0.646, so the roll slows toward its end.
        elapsedRate = 1.0f - elapsedRate;

        _currentCount = Mathf.Lerp(_startCount, _targetCount, elapsedRate);

        for (int i = 0; i < _slotReels.Length; i++)
        {
            // The reels are struct elements of an array, so calling through the array updates them
            // in place.
            _slotReels[i].update(elapsedRate);
        }
    }

    [System.Serializable]
    private struct SlotReel
    {
        public Text number1;
        public RectTransform number1RectTransform;
        public Text number2;
        public RectTransform number2RectTransform;

        private IntToStringConverter number1I2SCnv;
        private IntToStringConverter number2I2SCnv;

        private int targetCount;
        private float currentCount;
        private float startCount;

        private bool drawZero;
        private bool initializeFinish;

        public void init(bool drawZero = false)
        {
            this.drawZero = drawZero;

            if (number1I2SCnv == null)
            {
                number1I2SCnv = new IntToStringConverter();
            }
            if (number2I2SCnv == null)
            {
                number2I2SCnv = new IntToStringConverter();
            }

            initializeFinish = true;
            currentCount = 0.0f;
            changeCount(0);
            update(1.0f);
        }

        public void changeCount(int count)
        {
            startCount = currentCount;
            targetCount = count;
        }

        public void update(float percent)
        {
            if (initializeFinish == false ||
                number1 == null ||
                number2 == null ||
                number1RectTransform == null ||
                number2RectTransform == null)
            {
                return;
            }

            currentCount = Mathf.Lerp(startCount, targetCount, percent);
            int val1 = (int)currentCount;
            int val2 = val1 + 1;
            // Example: 34.25 with a height of 40 shows 4 at y -10 and 5 at y 30, so the next digit
            // slides in from above.
            float rate = currentCount - val1;
            float height = number1RectTransform.sizeDelta.y;
            float rot = -height * rate;
            float rot2 = height + rot;

            // Only number1 can be blank, and only while the value is below 1.
            if (val1 == 0 && drawZero == false)
            {
                number1.text = string.Empty;
            }
            else
            {
                val1 = val1 % 10;
                number1.cachedTextGenerator.Invalidate();
                number1.text = null;
                number1.text = number1I2SCnv.convert(val1);
            }

            val2 = val2 % 10;
            number2.cachedTextGenerator.Invalidate();
            number2.text = null;
            number2.text = number2I2SCnv.convert(val2);

            var localPosition = number1RectTransform.anchoredPosition;
            localPosition.y = rot;
            number1RectTransform.anchoredPosition = localPosition;

            localPosition.x = number2RectTransform.anchoredPosition.x;
            localPosition.y = rot2;
            number2RectTransform.anchoredPosition = localPosition;
        }
    }
}
