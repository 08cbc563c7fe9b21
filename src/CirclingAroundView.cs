/*
 * Binds the circling-around settings panel. Most values have a graphical control paired with a
 * text field, and the parameterless Init wires both so that editing either one updates the other.
 * Each edit raises a typed change event, then OnChanged, then OnEdited. Init(CirclingAroundTable)
 * loads saved values with _isInitializing set, so handlers triggered by the load still raise
 * change events but skip OnEdited. These handlers exist only after the parameterless Init has run.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CirclingAroundView : MonoBehaviour, IVersionView
{
    [SerializeField] private AltitudeArrowControl _altitudeControl;
    [SerializeField] private TMP_InputField _altitudeInput;
    [SerializeField] private TMP_InputField _clipTimeInput;
    [SerializeField] private TMP_Text _tmpClipDurationText;
    [SerializeField] private LogSlider _radiusLogSlider;
    [SerializeField] private TMP_InputField _radiusInput;
    [SerializeField] private TMP_InputField _flightAngleInput;
    [SerializeField] private TMP_InputField _labelsAppearInput;
    [SerializeField] private Sprite _rightArrow;
    [SerializeField] private Sprite _leftArrow;
    [SerializeField] private Image _reverseSprite;
    [SerializeField] private Toggle _reverseToggle;
    [SerializeField] private Toggle _smoothEaseToggle;
    [SerializeField] private RotateAroundPointUI _startAngleControl;
    [SerializeField] private TMP_InputField _startAngleInput;
    [SerializeField] private RotateAroundPointUI _sideTiltControl;
    [SerializeField] private TMP_InputField _sideTiltInput;

    public string ClipTimeInput => _clipTimeInput.text;
    public bool Reverse => _reverseToggle.isOn;
    public bool Smooth => _smoothEaseToggle.isOn;

    public int Altitude => _altitudeControl.Value;
    public int Radius => Mathf.RoundToInt(_radiusLogSlider.GetValue());
    /// <summary>
    /// Text that doesn't parse as an int, including an empty field, reads as 0; the same holds for
    /// LabelsAppear.
    /// </summary>
    public int FlightAngle => int.TryParse(_flightAngleInput.text, out var angle) ? angle : 0;
    public int LabelsAppear => int.TryParse(_labelsAppearInput.text, out var labels) ? labels : 0;

    public float StartAngle => _startAngleControl.GetAngle();
    public float SideTilt => _sideTiltControl.GetAngle();

    public event Action<int> OnAltitudeChanged;
    public event Action<int> OnClipTimeChanged;
    public event Action<int> OnFlightAngleChanged;
    public event Action<bool> OnReverseChanged;
    public event Action<bool> OnSmoothEaseChanged;
    public event Action<float> OnRadiusChanged;
    public event Action<float> OnSideTiltChanged;
    public event Action<int> OnStartAngleChanged;
    public event Action<int> OnLabelsAppearChanged;
    public event Action OnChanged;
    public event Action OnEdited;

    /// <summary>
    /// True only while Init(table) runs; handlers check it so that loaded values don't count as
    /// user edits, while OnChanged still fires.
    /// </summary>
    private bool _isInitializing;

    public void Init()
    {
        // Mirrors a control drag into the text field in formatted form, so 2500000 shows as 2.5M.
        _altitudeControl.OnValueChanged += value =>
        {
            _altitudeInput.text = FormatAltitude(value);
            OnAltitudeChanged?.Invoke(value);
            OnChanged?.Invoke();

            if (!_isInitializing)
                OnEdited?.Invoke();
        };

        // On commit, a parsed number goes into the control and the field is reformatted.
        // Unparsable text such as "2.5M" reverts to the control's current value. In both cases
        // OnEdited fires outside initialization.
        _altitudeInput.onEndEdit.AddListener(value =>
        {
            if (int.TryParse(value, out var altitude))
            {
                _altitudeControl.SetValue(altitude);
                _altitudeInput.text = FormatAltitude(altitude);
                OnAltitudeChanged?.Invoke(altitude);
                OnChanged?.Invoke();
            }
            else
            {
                _altitudeInput.text = FormatAltitude(_altitudeControl.Value);
            }

            if (!_isInitializing)
                OnEdited?.Invoke();
        });

        // While focused, the field shows the plain integer, so the user edits digits rather than
        // the abbreviated M form.
        _altitudeInput.onSelect.AddListener(_ => { _altitudeInput.text = _altitudeControl.Value.ToString(); });

        // The slider passes a float; the field shows it rounded, but OnRadiusChanged forwards the
        // unrounded value.
        _radiusLogSlider.OnValueChanged += value =>
        {
            var rounded = Mathf.RoundToInt(value);
            _radiusInput.text = rounded.ToString();
            OnRadiusChanged?.Invoke(value);
            OnChanged?.Invoke();

            if (!_isInitializing)
                OnEdited?.Invoke();
        };

        // On success this handler only sets the slider and raises no change event itself; bad
        // input restores the slider's rounded value.
        _radiusInput.onEndEdit.AddListener(value =>
        {
            if (int.TryParse(value, out int result))
            {
                _radiusLogSlider.SetValue(result);
            }
            else
            {
                _radiusInput.text = Mathf.RoundToInt(_radiusLogSlider.GetValue()).ToString();
            }

            if (!_isInitializing)
                OnEdited?.Invoke();
        });

        // Angles are rounded to whole degrees for both the field and OnStartAngleChanged, so 44.6
        // becomes 45.
        _startAngleControl.OnAngleChanged += angle =>
        {
            _startAngleInput.text = Mathf.RoundToInt(angle).ToString();
            OnStartAngleChanged?.Invoke(Mathf.RoundToInt(angle));
            OnChanged?.Invoke();

            if (!_isInitializing)
                OnEdited?.Invoke();
        };

        // Unparsable text is left in the field and ignored. On success the handler raises the
        // events itself after SetAngle.
        _startAngleInput.onEndEdit.AddListener(value =>
        {
            if (float.TryParse(value, out var angle))
            {
                _startAngleControl.SetAngle(angle, true);
                OnStartAngleChanged?.Invoke(Mathf.RoundToInt(angle));
                OnChanged?.Invoke();

                if (!_isInitializing)
                    OnEdited?.Invoke();
            }
        });

        // Unlike the start angle, side tilt forwards the raw float; only the field text is
        // rounded.
        _sideTiltControl.OnAngleChanged += angle =>
        {
            _sideTiltInput.text = Mathf.RoundToInt(angle).ToString();
            OnSideTiltChanged?.Invoke(angle);
            OnChanged?.Invoke();

            if (!_isInitializing)
                OnEdited?.Invoke();
        };

        _sideTiltInput.onEndEdit.AddListener(value =>
        {
            if (float.TryParse(value, out var angle))
            {
                _sideTiltControl.SetAngle(angle, true);
                OnSideTiltChanged?.Invoke(angle);
                OnChanged?.Invoke();

                if (!_isInitializing)
                    OnEdited?.Invoke();
            }
        });

        // A valid clip time also updates the duration label; invalid text leaves both the label
        // and the field as typed.
        _clipTimeInput.onEndEdit.AddListener(value =>
        {
            if (int.TryParse(value, out int time))
            {
                _tmpClipDurationText.text = time.ToString();
                OnClipTimeChanged?.Invoke(time);
                OnChanged?.Invoke();

                if (!_isInitializing)
                    OnEdited?.Invoke();
            }
        });

        _flightAngleInput.onEndEdit.AddListener(value =>
        {
            if (int.TryParse(value, out int angle))
            {
                OnFlightAngleChanged?.Invoke(angle);
                OnChanged?.Invoke();

                if (!_isInitializing)
                    OnEdited?.Invoke();
            }
        });

        // Toggle changes go through ApplyReverse so that the arrow sprite and the events follow
        // the toggle.
        _reverseToggle.onValueChanged.AddListener(value => { ApplyReverse(value); });

        _smoothEaseToggle.onValueChanged.AddListener(value =>
        {
            OnSmoothEaseChanged?.Invoke(value);
            OnChanged?.Invoke();

            if (!_isInitializing)
                OnEdited?.Invoke();
        });

        // This handler raises OnChanged before the specific event and calls OnEdited without
        // checking _isInitializing.
        _labelsAppearInput.onEndEdit.AddListener(value =>
        {
            if (int.TryParse(value, out int time))
            {
                OnChanged?.Invoke();
                OnLabelsAppearChanged?.Invoke(time);
                OnEdited?.Invoke();
            }
        });
    }

    /// <summary>
    /// Sets the toggle and picks the arrow, left when reversed and right otherwise, then raises the
    /// events. It is shared by the toggle listener and Init(table).
    /// </summary>
    private void ApplyReverse(bool value)
    {
        _reverseToggle.isOn = value;
        _reverseSprite.sprite = value ? _leftArrow : _rightArrow;

        OnReverseChanged?.Invoke(value);
        OnChanged?.Invoke();

        if (!_isInitializing)
            OnEdited?.Invoke();
    }

    /// <summary>
    /// Values below one million print as plain integers. Larger ones are divided by a million and
    /// shown with up to two decimals, so 1250000 gives 1.25M and 3000000 gives 3M.
    /// </summary>
    private string FormatAltitude(int value)
    {
        if (value < 1000000)
            return value.ToString();

        var millions = value / 1_000_000f;
        return millions.ToString("0.##") + "M";
    }

    #region INIT

    /// <summary>
    /// Loads a saved table into every control and field. OnChanged is raised once at the end,
    /// before _isInitializing is cleared, so listeners see the complete set.
    /// </summary>
    public void Init(CirclingAroundTable table)
    {
        _isInitializing = true;
        _altitudeControl.SetValue(table.Altitude);
        _altitudeInput.text = FormatAltitude(table.Altitude);

        _clipTimeInput.text = table.ClipTime.ToString();
        _tmpClipDurationText.text = table.ClipTime.ToString();

        _radiusLogSlider.SetValue(table.Radius);
        _radiusInput.text = table.Radius.ToString();

        _flightAngleInput.text = table.FlightAngle.ToString();

        // Called directly so the sprite is set even when the toggle already holds this value,
        // since assigning an unchanged isOn does not fire onValueChanged.
        ApplyReverse(table.Reverse);
        _smoothEaseToggle.isOn = table.SmoothEase;

        _labelsAppearInput.text = table.LabelsAppear.ToString();

        _startAngleControl.SetAngle(table.StartAngle, true);
        _startAngleInput.text = Mathf.RoundToInt(table.StartAngle).ToString();

        _sideTiltControl.SetAngle(table.SideTilt, true);
        _sideTiltInput.text = Mathf.RoundToInt(table.SideTilt).ToString();
        
        OnChanged?.Invoke();
        _isInitializing = false;
    }

    #endregion
}
