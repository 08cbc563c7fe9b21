/*
 * Holds a float kept within a min/max range and changed by two buttons: a click moves it one step,
 * and holding a button repeats the step after a delay. Start wires each button's onClick and
 * replaces any EventTrigger on it with one whose pointer down, up and exit entries set or clear
 * the hold flags that Update polls. Button changes raise OnValueChanged only when the clamped
 * value moves. SetValue and SetRange always raise it, and SetValueWithoutNotify never does.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Magas <-> Alacsony nyilak
/// </summary>
public class FloatArrowControl : MonoBehaviour
{
    [Header("Range")]

    [SerializeField] private float _minValue = 0.01f;
    [SerializeField] private float _maxValue = 100f;
    [SerializeField] private float _currentValue = 1.0f;

    [Header("Step")]
    [SerializeField] private float _step = 0.01f;

    /// <summary>
    /// Holding waits _initialDelay seconds of unscaled time and then steps every _stepInterval
    /// seconds. With 0.4 and 0.05, the first repeat comes at 0.4 s and about 20 steps per second
    /// follow.
    /// </summary>
    [Header("Hold Behaviour")]
    [SerializeField] private float _initialDelay = 0.4f;
    [SerializeField] private float _stepInterval = 0.05f;

    [SerializeField] private Button _increaseButton;
    [SerializeField] private Button _decreaseButton;

    private bool _isIncreasing;
    private bool _isDecreasing;
    /// <summary>
    /// Seconds held, counted up in Update from zero at each pointer down. It uses unscaled time, so
    /// holds still repeat when Time.timeScale is 0.
    /// </summary>
    private float _holdTime;
    private float _nextStepTime;

    private EventTrigger _increaseTrigger;
    private EventTrigger _decreaseTrigger;

    public event Action<float> OnValueChanged;

    public float Value => _currentValue;

    private void Start()
    {
        _increaseButton.onClick.AddListener(OnIncreaseClick);
        _decreaseButton.onClick.AddListener(OnDecreaseClick);

        SetupHoldEvents(_increaseButton, true);
        SetupHoldEvents(_decreaseButton, false);
    }

    private void OnDestroy()
    {
        if (_increaseTrigger != null) Destroy(_increaseTrigger);
        if (_decreaseTrigger != null) Destroy(_decreaseTrigger);
    }

    private void OnIncreaseClick()
    {
        ChangeValue(_step);
    }

    private void OnDecreaseClick()
    {
        ChangeValue(-_step);
    }

    private void SetupHoldEvents(Button button, bool isIncrease)
    {
        // Any EventTrigger already on the button is removed, so its entries give way to the hold
        // entries added below.
        var existingTrigger = button.GetComponent<EventTrigger>();
        if (existingTrigger != null) Destroy(existingTrigger);

        var trigger = button.gameObject.AddComponent<EventTrigger>();

        var pointerDown = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerDown
        };
        pointerDown.callback.AddListener((data) =>
        {
            _holdTime = 0f;
            // Setting the next step time to now lets the first repeat fire on the first frame that
            // the hold passes _initialDelay.
            _nextStepTime = Time.unscaledTime;

            if (isIncrease) _isIncreasing = true;
            else _isDecreasing = true;
        });
        trigger.triggers.Add(pointerDown);

        var pointerUp = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerUp
        };
        pointerUp.callback.AddListener((data) =>
        {
            if (isIncrease) _isIncreasing = false;
            else _isDecreasing = false;
        });
        trigger.triggers.Add(pointerUp);

        var pointerExit = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerExit
        };
        // Leaving the button also ends the hold, so dragging the pointer off it stops repeats
        // before release.
        pointerExit.callback.AddListener((data) =>
        {
            if (isIncrease) _isIncreasing = false;
            else _isDecreasing = false;
        });
        trigger.triggers.Add(pointerExit);

        if (isIncrease) _increaseTrigger = trigger;
        else _decreaseTrigger = trigger;
    }

    private void Update()
    {
        if (!_isIncreasing && !_isDecreasing) return;

        _holdTime += Time.unscaledDeltaTime;

        if (_holdTime < _initialDelay) return;

        if (Time.unscaledTime < _nextStepTime) return;

        // If both flags are set, the increase direction wins.
        float delta = (_isIncreasing ? 1f : -1f) * _step;
        ChangeValue(delta);
        _nextStepTime = Time.unscaledTime + _stepInterval;
    }

    private void ChangeValue(float delta)
    {
        float oldValue = _currentValue;
        float newValue = Mathf.Clamp(oldValue + delta, _minValue, _maxValue);

        // Only a real change is reported. At 100 with a 0.01 step, the clamped result stays 100
        // and no event fires.
        if (!Mathf.Approximately(newValue, oldValue))
        {
            _currentValue = newValue;
            OnValueChanged?.Invoke(_currentValue);
        }
    }

    /// <summary>
    /// Unlike ChangeValue, this raises the event even when the clamped value equals the old one.
    /// </summary>
    public void SetValue(float value)
    {
        float clamped = Mathf.Clamp(value, _minValue, _maxValue);
        _currentValue = clamped;
        OnValueChanged?.Invoke(_currentValue);
    }

    public void SetValueWithoutNotify(float value)
    {
        float clamped = Mathf.Clamp(value, _minValue, _maxValue);
        _currentValue = clamped;
    }

    public void SetRange(float min, float max)
    {
        _minValue = min;
        _maxValue = max;
        _currentValue = Mathf.Clamp(_currentValue, _minValue, _maxValue);
        OnValueChanged?.Invoke(_currentValue);
    }
}
