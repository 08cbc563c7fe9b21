/*
 * Point-to-point settings panel of four text fields. The parameterless Init forwards each
 * committed field's raw text through its own event, followed by OnChanged. Init(PtpTable) fills
 * the fields from a table.
 */
using System;
using TMPro;
using UnityEngine;

public class PointToPointView : MonoBehaviour, IVersionView
{
    [SerializeField] private TMP_InputField altitude;
    [SerializeField] private TMP_InputField clipTime;
    [SerializeField] private TMP_InputField flightDuration;
    [SerializeField] private TMP_InputField pauseDuration;

    public event Action<string> OnAltitudeEdited;
    public event Action<string> OnClipTimeEdited;
    public event Action<string> OnFlightDurationEdited;
    public event Action<string> OnPauseDurationEdited;

    public event Action OnChanged;
    public event Action OnEdited;

    #region INIT

    public void Init()
    {
        // Text is passed on unparsed, so listeners must cope with empty or non-numeric input.
        altitude.onEndEdit.AddListener((value) =>
        {
            OnAltitudeEdited?.Invoke(value);
            OnChanged?.Invoke();
        });

        clipTime.onEndEdit.AddListener((value) =>
        {
            OnClipTimeEdited?.Invoke(value);
            OnChanged?.Invoke();
        });

        flightDuration.onEndEdit.AddListener((value) =>
        {
            OnFlightDurationEdited?.Invoke(value);
            OnChanged?.Invoke();
        });

        pauseDuration.onEndEdit.AddListener((value) =>
        {
            OnPauseDurationEdited?.Invoke(value);
            OnChanged?.Invoke();
        });
    }

    /// <summary>
    /// Only sets the field texts and raises no events itself.
    /// </summary>
    public void Init(PtpTable table)
    {
        altitude.text = table.Altitude.ToString();
        clipTime.text = table.ClipTime.ToString();
        flightDuration.text = table.FlightDuration.ToString();
        pauseDuration.text = table.PauseDuration.ToString();
    }

    #endregion
}
