/*
 * Track-following settings panel that pairs an altitude arrow control with a text field, alongside
 * clip time, labels, a toggle and two angle controls. The parameterless Init wires each input to
 * raise OnChanged, a typed event and usually OnEdited. Init(TrackFollowingTable) loads saved
 * values with _isInitializing set, so the toggle and angle handlers skip OnEdited. UpdateAltitude
 * animates the altitude to a target over one second with an ease-out curve and restarts if called
 * again mid-animation.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrackFollowingView : MonoBehaviour, IVersionView
{
    [SerializeField] private AltitudeArrowControl _altitudeControl;
    [SerializeField] private TMP_InputField _altitudeInput;
    [SerializeField] private TMP_InputField _clipTimeInput;
    [SerializeField] private TMP_Text _tmpClipDurationText;
    [SerializeField] private TMP_InputField _labelsAppearInput;
    [SerializeField] private Toggle _ouvertureFinalToggle;
    [SerializeField] private RotateAroundPointUI _sideViewAngleControl;
    [SerializeField] private RotateAroundPointUI _tiltAngleControl;
    /// <summary>
    /// Length of the altitude animation in seconds.
    /// </summary>
    private float _altitudeAnimationDuration = 1.0f;

    private bool _isInitializing;
    private bool _needInitAfterEnable;

    public AltitudeArrowControl GetAltitudeArrowControl => _altitudeControl;
    public string ClipTimeInput => _clipTimeInput.text;
    public int Altitude => _altitudeControl.Value;
    public int LabelsAppear => int.TryParse(_labelsAppearInput.text, out var labels) ? labels : 0;
    public bool OuvertureFinal => _ouvertureFinalToggle.isOn;

    public float SideView => _sideViewAngleControl.GetAngle();
    public float TiltAngle => _tiltAngleControl.GetAngle();

    public event Action<int> OnClipTimeChanged;
    public event Action<int> OnAltitudeChanged;
    public event Action<int> OnLabelsAppearChanged;
    public event Action<bool> OnOuvertureFinalToggled;
    public event Action<float> OnSideViewAngleChanged;
    public event Action<float> OnTiltAngleChanged;

    public event Action OnChanged;
    public event Action OnEdited;

    /// <summary>
    /// Writes the label with default float formatting, so 12.5 shows as 12.5.
    /// </summary>
    public void SetClipDuration(float duration)
    {
        _tmpClipDurationText.text = duration.ToString();
    }

    public void Init()
    {
        // OnEdited fires on every commit, even when the text doesn't parse.
        _clipTimeInput.onEndEdit.AddListener((value) =>
        {
            if (int.TryParse(value, out int time))
            {
                UpdateTmpClipDuration(time);
                OnChanged?.Invoke();
                OnClipTimeChanged?.Invoke(time);
            }

            OnEdited?.Invoke();
        });

        _altitudeControl.OnValueChanged += value =>
        {
            _altitudeInput.text = FormatAltitude(value);

            OnChanged?.Invoke();

            OnAltitudeChanged?.Invoke(value);
            OnEdited?.Invoke();
        };

        _altitudeInput.onEndEdit.AddListener((value) =>
        {
            if (int.TryParse(value, out var altitude))
            {
                // The value returned by SetValue is what gets displayed and reported, rather than
                // the number typed.
                var finalValue = _altitudeControl.SetValue(altitude);
                _altitudeInput.text = FormatAltitude(finalValue);
                OnChanged?.Invoke();

                OnAltitudeChanged?.Invoke(finalValue);

                OnEdited?.Invoke();

                return;
            }

            // Unparsable text, such as a formatted "1.5M" or "-", reverts to the current value and
            // raises no events.
            _altitudeInput.text = FormatAltitude(_altitudeControl.Value);
        });

        // While focused, the field shows the plain integer so the user edits digits rather than
        // the formatted text.
        _altitudeInput.onSelect.AddListener(_ =>
        {
            _altitudeInput.text = _altitudeControl.Value.ToString();
        });

        _labelsAppearInput.onEndEdit.AddListener((value) =>
        {
            if (int.TryParse(value, out var time))
            {
                OnChanged?.Invoke();
                OnLabelsAppearChanged?.Invoke(time);
                OnEdited?.Invoke();
            }
        });

        _ouvertureFinalToggle.onValueChanged.AddListener(value =>
        {
            // Each toggle change passes the current clip time to UpdateTmpClipDuration; a
            // non-numeric clip field skips that step.
            if (int.TryParse(_clipTimeInput.text, out int clipTime))
            {
                UpdateTmpClipDuration(clipTime);
            }

            OnChanged?.Invoke();
            OnOuvertureFinalToggled?.Invoke(value);

            if (!_isInitializing)
                OnEdited?.Invoke();
        });

        _sideViewAngleControl.OnAngleChanged += (angle) =>
        {
            OnChanged?.Invoke();
            OnSideViewAngleChanged?.Invoke(angle);
            if (!_isInitializing)
                OnEdited?.Invoke();
        };

        _tiltAngleControl.OnAngleChanged += (angle) =>
        {
            OnChanged?.Invoke();
            OnTiltAngleChanged?.Invoke(angle);
            if (!_isInitializing)
                OnEdited?.Invoke();
        };
    }

    #region Version2

    private void UpdateTmpClipDuration(int clipTime)
    {
    }

    /// <summary>
    /// Zero shows as "-". Values of one million or more show in millions with up to two decimals,
    /// so 2000000 gives 2M and 1234567 gives 1.23M. Everything else prints as a plain integer.
    /// </summary>
    private string FormatAltitude(int value)
    {
        if (value == 0)
            return "-";

        if (value >= 1000000)
        {
            float millions = value / 1000000f;
            return millions.ToString("0.##") + "M";
        }

        return value.ToString();
    }

    #endregion

    #region INIT

    /// <summary>
    /// OnChanged is raised once at the end, while the flag is still set.
    /// </summary>
    public void Init(TrackFollowingTable table)
    {
        this._isInitializing = true;
        _clipTimeInput.text = table.ClipTime.ToString();
        UpdateTmpClipDuration(table.ClipTime);

        _altitudeControl.SetValue(table.Altitude);
        _altitudeInput.text = FormatAltitude(table.Altitude);
        
        _labelsAppearInput.text = table.LabelsAppear.ToString();
        _ouvertureFinalToggle.isOn = table.OuvertureFinal;

        _sideViewAngleControl.SetAngle(table.SideViewAngle, true);
        _tiltAngleControl.SetAngle(table.TiltAngle, true);

        OnChanged?.Invoke();
        this._isInitializing = false;
    }

    #endregion

    private Coroutine _altitudeAnimationCoroutine;

    /// <summary>
    /// Stops any running animation first so that only one coroutine writes the altitude; the new
    /// one starts from wherever the old one stopped.
    /// </summary>
    public void UpdateAltitude(int value)
    {
        if (_altitudeAnimationCoroutine != null)
            StopCoroutine(_altitudeAnimationCoroutine);

        _altitudeAnimationCoroutine = StartCoroutine(AnimateAltitude(value));
    }

    private IEnumerator AnimateAltitude(int targetValue)
    {
        var startValue = _altitudeControl.Value;
        var elapsed = 0f;

        while (elapsed < _altitudeAnimationDuration)
        {
            elapsed += Time.deltaTime;
            var t = elapsed / _altitudeAnimationDuration;

            // Quadratic ease-out, fast at the start and slow at the end. At t = 0.5, easedT is
            // 0.75, so three quarters of the change is done halfway through. On the last frame t
            // can pass 1, and Mathf.Lerp clamps it.
            float easedT = 1f - Mathf.Pow(1f - t, 2f);

            var intermediateValue = Mathf.RoundToInt(Mathf.Lerp(startValue, targetValue, easedT));
            _altitudeControl.SetValue(intermediateValue);
            _altitudeInput.text = FormatAltitude(intermediateValue);

            yield return null;
        }

        // Sets the exact target after the loop, since the last eased and rounded frame may stop
        // just short of it.
        _altitudeControl.SetValue(targetValue);
        _altitudeInput.text = FormatAltitude(targetValue);
        _altitudeAnimationCoroutine = null;
    }
}
