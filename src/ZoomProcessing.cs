/*
 * Drives a zoom animation from UI controls. Input fields set the start height, end height and
 * duration, and the reverse toggle chooses the direction. Height edits move the map at once to the
 * height the zoom begins from. The start and record actions reset map rotation, convert the stored
 * positions to double3, and run MapMover.MoveZoom as a coroutine. A waiter coroutine restores the
 * map camera parameters when the zoom ends.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class ZoomProcessing : MonoBehaviour
{
    [SerializeField] private RecordingInfo _recordingInfo;

    [SerializeField] private Button _startButton;
    [SerializeField] private Button _stopButton;

    [SerializeField] private MapUpdater _mapUpdater;

    [SerializeField] private TMP_InputField _startHeightValue;
    [SerializeField] private TMP_InputField _endHeightValue;
    [SerializeField] private TMP_InputField _timeValue;
    [SerializeField] private Toggle _reverseToggle;

    [SerializeField] private DataBridge _routeBuilder;
    [SerializeField] private LineCreator _lineCreator;
    [SerializeField] private MapMover _mapMover;
    [SerializeField] private VideoRecorder _videoRecorder;

    private Coroutine _animCoroutine;


    /// <summary>
    /// Heights where the zoom starts and ends; edits in the fields replace them.
    /// </summary>
    internal float _defaultStartHeight = 10000;
    internal float _defaultEndHeight = 2000;

    /// <summary>
    /// Duration mirrored by the time field.
    /// </summary>
    internal float ClipTime = 3f;

    private Vector3 _startPosition;
    private Vector3 _endPosition;

    private List<Vector3> _vector3Positions = new();
    private List<double3> Double3Positions = new();

    private List<GameObject> _markers = new();

    private LineRenderer _line;

    private BezierCurveGenerator _bezierCurveGenerator;

    private List<BezierData> _bezierDatas = new();

    /// <summary>
    /// Set once the user has edited the end height; cleared when markers are refilled.
    /// </summary>
    private bool _heightIsEdit;

    private void Awake()
    {
        _bezierCurveGenerator = new BezierCurveGenerator();

        _startHeightValue.text = _defaultStartHeight.ToString();
        _endHeightValue.text = _defaultEndHeight.ToString();
        _timeValue.text = ClipTime.ToString();

        _startHeightValue.onEndEdit.AddListener(OnStartHeightValueChanged);
        _endHeightValue.onEndEdit.AddListener(OnEndHeightValueChanged);
        _timeValue.onEndEdit.AddListener(OnTimeValueChanged);

        _startButton.onClick.AddListener(StartAnimation);
        _stopButton.onClick.AddListener(StopAnimation);
    }

    /// <summary>
    /// Keeps only the first of the given markers; an empty list throws on markers[0].
    /// </summary>
    private void FillBezierDatas(List<GameObject> markers)
    {
        ClearData();
        _heightIsEdit = false;
        _markers.Add(markers[0]);
        UpdateData();
    }

    public void ClearData()
    {
        _markers.Clear();
    }

    private void UpdateData()
    {
    }

    /// <summary>
    /// The start height is applied to the map immediately only when not reversed, since that is
    /// where a forward zoom begins.
    /// </summary>
    private void OnStartHeightValueChanged(string newValue)
    {
        if (float.TryParse(newValue, out float result))
        {
            _defaultStartHeight = result;
            if (!_reverseToggle.isOn)
            {
                _mapUpdater.SetNewMapHeight(result);
            }
        }
    }

    /// <summary>
    /// In reverse the zoom begins at the end height, so that value moves the map. The field text is
    /// then rewritten from the parsed float.
    /// </summary>
    private void OnEndHeightValueChanged(string newValue)
    {
        if (float.TryParse(newValue, out float result))
        {
            _defaultEndHeight = result;
            if (_reverseToggle.isOn)
            {
                _mapUpdater.SetNewMapHeight(result);
            }
            _heightIsEdit = true;
            _endHeightValue.text = _defaultEndHeight.ToSafeString();
        }
    }

    private void OnTimeValueChanged(string newValue)
    {
        if (float.TryParse(newValue, out float result))
        {
            ClipTime = result;
        }
    }

    /// <summary>
    /// Needs at least one marker. The previous zoom coroutine is stopped before a new one starts,
    /// so only one drives the map.
    /// </summary>
    private void StartAnimation()
    {
        if (_markers.Count < 1)
        {
            return;
        }

        _mapUpdater.ResetMapRotation(0f, 0f, 0f);
        UpdateData();
        CreateBezierWays();
        Double3Positions = _mapUpdater.ConvertingVector3ToDouble3(_vector3Positions);


        if (_animCoroutine != null)
        {
            StopCoroutine(_animCoroutine);
        }

        _animCoroutine = StartCoroutine(_mapMover.MoveZoom(Double3Positions, _bezierDatas, _reverseToggle.isOn));

        StartCoroutine(Waiter(_animCoroutine));
    }

    /// <summary>
    /// Same sequence as StartAnimation without the marker check, after the recording info has been
    /// started.
    /// </summary>
    public void Record()
    {
        _recordingInfo.StartRecording();
        
        _mapUpdater.ResetMapRotation(0f, 0f, 0f);
        UpdateData();
        CreateBezierWays();
        Double3Positions = _mapUpdater.ConvertingVector3ToDouble3(_vector3Positions);


        if (_animCoroutine != null)
        {
            StopCoroutine(_animCoroutine);
        }

        _animCoroutine = StartCoroutine(_mapMover.MoveZoom(Double3Positions, _bezierDatas, _reverseToggle.isOn));

        StartCoroutine(Waiter(_animCoroutine));
    }

    /// <summary>
    /// Resumes once the zoom coroutine has finished, then restores the map camera parameters.
    /// </summary>
    private IEnumerator Waiter(Coroutine coroutine)
    {
        yield return coroutine;

        _mapUpdater.ResetMapCameraParams();
    }

    /// <summary>
    /// Resets the map camera parameters before stopping the zoom coroutine.
    /// </summary>
    private void StopAnimation()
    {
        _mapUpdater.ResetMapCameraParams();
        StopCoroutine(_animCoroutine);
    }

    public void CreateBezierWays()
    {
    }
}
