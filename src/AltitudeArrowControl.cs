/*
 * Lets two buttons adjust either an integer altitude or a float multiplier, depending on which
 * SetValue overload was called last. A click moves one step. Holding a button repeats steps from
 * Update after _initialDelay, then every _stepInterval, timed with unscaled time so Time.timeScale
 * does not affect it. OnEnable attaches a ButtonHoldTrigger to each button, whose start and end
 * callbacks set the _isIncreasing and _isDecreasing flags that Update polls; OnDisable destroys
 * those triggers. In integer mode a held step grows with hold time and shrinks near zero altitude,
 * while float mode always moves by _floatStep.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AltitudeArrowControl : MonoBehaviour
{
    [SerializeField] private Button _increaseButton;
    [SerializeField] private Button _decreaseButton;

    [Header("INT MODE (Altitude)")]
    [SerializeField] private int _minValue;
    [SerializeField] private int _maxValue = 2000000;
    [SerializeField] private int _currentValue;

    [Header("FLOAT MODE (Multiplier)")]
    [SerializeField] private float _currentFloatValue = 1f;
    /// <summary>
    /// This is also the size of every repeated step while holding in float mode, which has no
    /// acceleration.
    /// </summary>
    [SerializeField] private float _floatStep = 0.001f; // increment pr click
    [SerializeField] private float _minFloat = 0.01f;
    [SerializeField] private float _maxFloat = 100f;

    public int GetMinValue { get { return _minValue; } }

    [Header("Hold behaviour")]
    [SerializeField] private float _initialDelay = 0.4f;
    [SerializeField] private float _stepInterval = 0.05f;

    [Header("Acceleration (int mode only)")]
    [SerializeField] private int _minStep = 1;
    [SerializeField] private int _maxStep = 100000;
    [SerializeField] private float _accelerationDuration = 2f;

    [Header("Altitude slowdown")]
    [SerializeField] private int _altitudeSlowdownThreshold = 50000;
    [SerializeField] private float _minSlowdownMultiplier = 0.1f;

    /// <summary>
    /// Set and cleared by the hold trigger callbacks from AddHoldEvents; if both are true, Update
    /// steps upward because it tests _isIncreasing first.
    /// </summary>
    private bool _isIncreasing;
    private bool _isDecreasing;

    private float _holdTime;
    private float _nextStepTime;

    /// <summary>
    /// False until SetValue(float) is called, so the control starts in integer mode; SetValue(int)
    /// switches back.
    /// </summary>
    private bool _floatMode;

    public event Action<int> OnValueChanged;
    public event Action<int> OnFloatValueChanged;

    public int Value => _currentValue;

    void Start()
    {
        _increaseButton.onClick.AddListener(OnIncreaseClick);
        _decreaseButton.onClick.AddListener(OnDecreaseClick);
    }

    void OnIncreaseClick()
    {
        if (_floatMode)
        {
            ChangeFloatValue(_floatStep);
        }
        else
        {
            ChangeValue(1);
        }
    }

    void OnDecreaseClick()
    {
        if (_floatMode)
        {
            ChangeFloatValue(-_floatStep);
        }
        else
        {
            ChangeValue(-1);
        }
    }
    void Update()
    {
        if (!_isIncreasing && !_isDecreasing)
        {
            return;
        }

        // Accumulates only while a button is held, and is reset to zero at each hold start.
        _holdTime += Time.unscaledDeltaTime;

        // The first repeat waits until the button has been held for _initialDelay; after that each
        // step waits for _nextStepTime, which hold start sets to now and each step pushes
        // _stepInterval ahead.
        if (_holdTime < _initialDelay || Time.unscaledTime < _nextStepTime)
        {
            return;
        }

        if (_floatMode)
        {
            float direction = (_isIncreasing ? 1 : -1) * _floatStep;
            ChangeFloatValue(direction);
        }
        else
        {
            // Acceleration progress runs from 0 to 1 over _accelerationDuration after the initial
            // delay. With the defaults (0.4 s delay, 2 s duration, steps 1 to 100000), a 0.9 s
            // hold gives t = 0.25 and a step of 1 + 99999 × 0.25 = 25000.75, rounded to 25001.
            float t = Mathf.Clamp01((_holdTime - _initialDelay) / _accelerationDuration);

            int stepSize = Mathf.RoundToInt(
                Mathf.Lerp(_minStep, _maxStep, t)
            );

            // Altitude slowdown factor - decreases as altitude approaches 0
            float slowdownFactor = CalculateSlowdownFactor(_currentValue);
            // Max keeps every held step at least 1, so the value still moves near the minimum.
            // Continuing the example at altitude 25000 with threshold 50000: the factor is 0.55,
            // and 25001 × 0.55 = 13750.55 rounds to 13751.
            int slowedStepSize = Mathf.Max(1, Mathf.RoundToInt(stepSize * slowdownFactor));

            int direction = (_isIncreasing ? 1 : -1) * slowedStepSize;
            ChangeValue(direction);
        }

        _nextStepTime = Time.unscaledTime + _stepInterval;
    }

    /// <summary>
    /// Scales held steps down linearly below the threshold. At 0 the factor is
    /// _minSlowdownMultiplier; at half the threshold with the defaults it is 0.1 + 0.9 × 0.5 =
    /// 0.55. Negative values clamp to the minimum factor.
    /// </summary>
    float CalculateSlowdownFactor(int value)
    {
        if (value >= _altitudeSlowdownThreshold)
        {
            return 1.0f; // No slowdown above threshold
        }

        // Linear interpolation between min multiplier and 1.0 based on value
        float t = Mathf.Clamp01((float)value / _altitudeSlowdownThreshold);
        return Mathf.Lerp(_minSlowdownMultiplier, 1.0f, t);
    }

    /// <summary>
    /// Clamps to [_minValue, _maxValue] and raises OnValueChanged only when the result differs, so
    /// pushing against a limit fires nothing.
    /// </summary>
    void ChangeValue(int delta)
    {
        int newValue = Mathf.Clamp(_currentValue + delta, _minValue, _maxValue);

        if (newValue != _currentValue)
        {
            _currentValue = newValue;
            OnValueChanged?.Invoke(_currentValue);
        }
    }

    void ChangeFloatValue(float delta)
    {
        float newValue = Mathf.Clamp(_currentFloatValue + delta, _minFloat, _maxFloat);

        // The approximate comparison suppresses the event when the value is already pinned at a
        // limit and the clamped sum equals it.
        if (!Mathf.Approximately(newValue, _currentFloatValue))
        {
            _currentFloatValue = newValue;
            // Listeners get the multiplier in thousandths as an int: 1.001 is sent as 1001.
            OnFloatValueChanged?.Invoke(Mathf.RoundToInt(_currentFloatValue * 1000));
        }
    }

    /// <summary>
    /// Neither SetValue overload raises a change event. Each returns the clamped value so the
    /// caller knows what was actually applied.
    /// </summary>
    public int SetValue(int value)
    {
        _floatMode = false;

        int clamped = Mathf.Clamp(value, _minValue, _maxValue);
        _currentValue = clamped;

        return clamped;
    }
    public int SetValue(float value)
    {
        _floatMode = true;

        float clamped = Mathf.Clamp(value, _minFloat, _maxFloat);
        _currentFloatValue = clamped;

        // Uses the same thousandths scaling as OnFloatValueChanged, so 2.5 returns 2500.
        return Mathf.RoundToInt(_currentFloatValue * 1000);
    }

    /// <summary>
    /// Pulls the current value inside the new ceiling without raising OnValueChanged.
    /// </summary>
    public void SetMax(int max)
    {
        _maxValue = max;
        // Clamp current value to new max if needed
        _currentValue = Mathf.Clamp(_currentValue, _minValue, _maxValue);
    }

    /// <summary>
    /// Triggers are added on every enable and destroyed on every disable, so each enable creates
    /// fresh hold callbacks.
    /// </summary>
    void OnEnable()
    {
        AddHoldEvents(_increaseButton, true);
        AddHoldEvents(_decreaseButton, false);
    }

    void OnDisable()
    {
        RemoveHoldEvents(_increaseButton);
        RemoveHoldEvents(_decreaseButton);
    }

    void AddHoldEvents(Button button, bool isIncrease)
    {
        var trigger = button.gameObject.AddComponent<ButtonHoldTrigger>();

        // Hold start resets the hold clock and opens the step gate at once, so the first repeat
        // comes as soon as _initialDelay has passed.
        trigger.OnHoldStart += () =>
        {
            _holdTime = 0;
            _nextStepTime = Time.unscaledTime;
            if (isIncrease) _isIncreasing = true;
            else _isDecreasing = true;
        };

        trigger.OnHoldEnd += () =>
        {
            if (isIncrease) _isIncreasing = false;
            else _isDecreasing = false;
        };
    }

    void RemoveHoldEvents(Button button)
    {
        var trigger = button.GetComponent<ButtonHoldTrigger>();
        if (trigger != null)
            Destroy(trigger);
    }
}
