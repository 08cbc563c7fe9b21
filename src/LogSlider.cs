/*
 * Turns a Slider's linear position into a value spread logarithmically over the same
 * minValue..maxValue range, and converts back. User moves go through OnSliderChanged. SetValue
 * positions the handle without firing the slider's own event and raises OnValueChanged itself, so
 * each path notifies once.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Logaritmikus slider
/// </summary>
[RequireComponent(typeof(Slider))]
public class LogSlider : MonoBehaviour
{
    [SerializeField] private Slider _slider;

    private float _currentValue;

    internal event System.Action<float> OnValueChanged;

    private void Awake()
    {
        if (_slider == null)
            _slider = GetComponent<Slider>();

        _slider.onValueChanged.AddListener(OnSliderChanged);
    }

    private void OnSliderChanged(float sliderLinearValue)
    {
        float minValue = _slider.minValue;
        float maxValue = _slider.maxValue;

        // Needs a positive minValue, since Log10 of zero or less is not finite.
        float logMin = Mathf.Log10(minValue);
        float logMax = Mathf.Log10(maxValue);

        float t = Mathf.InverseLerp(minValue, maxValue, sliderLinearValue);

        // With a range of 0.01..100 the logs are -2 and 2, so the slider midpoint gives 10^0 = 1.
        float log10Value = Mathf.Lerp(logMin, logMax, t);
        _currentValue = Mathf.Pow(10, log10Value);

        OnValueChanged?.Invoke(_currentValue);
    }
    
    public void SetValue(float value)
    {
        float minValue = _slider.minValue;
        float maxValue = _slider.maxValue;

        value = Mathf.Clamp(value, minValue, maxValue);

        float logMin = Mathf.Log10(minValue);
        float logMax = Mathf.Log10(maxValue);
        float logValue = Mathf.Log10(value);

        float t = Mathf.InverseLerp(logMin, logMax, logValue);
        float sliderLinearValue = Mathf.Lerp(minValue, maxValue, t);

        _slider.SetValueWithoutNotify(sliderLinearValue);
        _currentValue = value;

        OnValueChanged?.Invoke(value);

    }

    public float GetValue()
    {
        return _currentValue;
    }
}
