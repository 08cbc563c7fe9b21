/*
 * Drives the clip timeline UI: the slider, the cursor tick, the time label and the drag handle's
 * visibility, all read from or written to the static MapMover.CurrentTime. The video player's
 * events set the clip length and rewind to zero after playback ends, and slider changes go back to
 * the player as rewinds. Each Update stops playback at the clip end, hides the handle while
 * dragging or playing, scrubs by hover, places the tick from the current time and then lets an
 * anchor drag or click override it, and refreshes the label. Clip and event controller events show
 * or hide the timeline, with recording keeping it hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Entity
{
    public class TimelineCursorController : MonoBehaviour
    {
        [SerializeField] private GameObject timeLine;
        [SerializeField] private SliderHoverDetector _sliderHoverDetector;
        [SerializeField] ClipView clipView;
        [SerializeField] private Slider _timeLine;
        [SerializeField] private RectTransform _slideArea;
        [SerializeField] private RectTransform _tickArea;
        [SerializeField] private RectTransform _cursorTick;
        [SerializeField] private HoldableButton _anchor;
        [SerializeField] private CanvasGroup _handleCanvasGroup;
        [SerializeField] private TextMeshProUGUI _timeText;
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private VideoRecorder _videoRecorder;

        /// <summary>
        /// VideoPlayer reads this to ignore clicks while the timeline is hidden.
        /// </summary>
        public bool IsTimelineActive => timeLine.activeInHierarchy;
        /// <summary>
        /// Written at the end of each Update and compared by IsMouseMoving on the next frame.
        /// </summary>
        private Vector3 _lastMousePosition;
        /// <summary>
        /// Clip length in seconds from UpdateTimeline; it is the slider maximum and the upper bound
        /// of MapMover.CurrentTime.
        /// </summary>
        private float _clipTime;
        private ClipController _clipController;
        private ClipProcessing _currentClipProcessing;

        /// <summary>
        /// Subscribing in Awake means clip-length and playback events are caught even before Init
        /// runs.
        /// </summary>
        private void Awake()
        {
            if (_timeLine != null)
            {
                _timeLine.onValueChanged.AddListener(OnSliderValueChanged);
            }

            videoPlayer.OnClipTimeSet += UpdateTimeline;
            videoPlayer.OnPlaybackEnabled += ResetTimeLineValue;
        }

        public void Init(EventController eventController, ClipController clipController)
        {
            _clipController = clipController;
            // After a compute the timeline reappears only while no recording is running.
            _clipController.OnComputeIsComplited += () => EnableTimeLine(!RecorderController.IsRecording);
            _clipController.OnComputeAndPlayIsComplited += () => EnableTimeLine(!RecorderController.IsRecording);
            _clipController.OnCurrentVersionChanged += (IVersionContext version) => EnableTimeLine(false);
            _clipController.OnClipProcessingChanged += ChangeProcessing;
            eventController.OnEventQuit += (EventContext _) => EnableTimeLine(false);
            eventController.OnEventOpened += (EventContext _) => EnableTimeLine(false);
        }

        /// <summary>
        /// Moves the OnInvalidRequest subscription from the old processing to the new one, so only
        /// the current processing can hide the timeline; a null processing hides it.
        /// </summary>
        private void ChangeProcessing(ClipProcessing clipProcessing)
        {
            if (_currentClipProcessing != null)
            {
                _currentClipProcessing.OnInvalidRequest -= HandleProcessingError;
            }

            if (clipProcessing != null)
            {
                clipProcessing.OnInvalidRequest += HandleProcessingError;
            }

            _currentClipProcessing = clipProcessing;

            if (clipProcessing == null)
            {
                EnableTimeLine(false);
            }
        }

        private void HandleProcessingError()
        {
            EnableTimeLine(false);
        }

        /// <summary>
        /// Playback is stopped before hiding, so VideoPlayer.IsPlaying is not left true with no
        /// visible timeline.
        /// </summary>
        private void EnableTimeLine(bool isEnabled)
        {
            if (!isEnabled && VideoPlayer.IsPlaying)
            {
                videoPlayer.StopPlaybackAtEnd();
            }

            timeLine.SetActive(isEnabled);
        }

        /// <summary>
        /// On pause, a position before the clip end is kept; only a time at or past the end rewinds
        /// to zero. With a 10 s clip, pausing at 4 keeps 4, while pausing at 10 resets to 0.
        /// </summary>
        private void ResetTimeLineValue(bool isPlaying)
        {
            if (isPlaying)
            {
                return;
            }

            if (MapMover.CurrentTime < _clipTime)
            {
                return;
            }

            MapMover.CurrentTime = 0;
            // Changing the slider value fires onValueChanged, which also rewinds the player to 0.
            _timeLine.value = 0;
        }

        /// <summary>
        /// A new clip length makes the old position meaningless, so time and slider both restart at
        /// 0.
        /// </summary>
        private void UpdateTimeline(float clipTime)
        {
            _clipTime = clipTime;
            _timeLine.maxValue = clipTime;
            MapMover.CurrentTime = 0;
            _timeLine.value = 0;
        }

        /// <summary>
        /// The end-of-clip clamp runs first, so the tick and label drawn in this frame already show
        /// the clamped time.
        /// </summary>
        private void Update()
        {
            if (VideoPlayer.IsPlaying)
            {
                if (MapMover.CurrentTime >= _clipTime)
                {
                    MapMover.CurrentTime = _clipTime;
                    videoPlayer.StopPlaybackAtEnd();
                }
            }

            if (_anchor.IsPressed || VideoPlayer.IsPlaying)
            {
                HideHandle();
            }
            else
            {
                ShowHandle();
            }

            // Hover scrubbing runs only while paused, while the mouse moved since the last frame
            // and while not recording.
            if (_sliderHoverDetector != null
                && _sliderHoverDetector.IsPointerOver
                && IsMouseMoving()
                && !VideoPlayer.IsPlaying)
            {
                if (!RecorderController.IsRecording)
                {
                    UpdateSliderValueFromMousePosition();
                }
            }

            // The tick is first placed from the current time; an anchor drag or click below then
            // overrides that position in the same frame.
            if (_cursorTick != null)
            {
                UpdateCursorTickPositionByClipTime();

                if (!RecorderController.IsRecording)
                {
                    UpdateCursorPositionByHoldingAnchor();
                    UpdateCursorPositionByClickArea();
                }
            }

            UpdateTimeLabel();

            _lastMousePosition = Input.mousePosition;
        }

        /// <summary>
        /// Fires for code-driven changes as well as user ones, so every slider write becomes a
        /// player rewind.
        /// </summary>
        private void OnSliderValueChanged(float value)
        {
            videoPlayer.Rewind(value);
        }

        /// <summary>
        /// Skipped while the anchor is held, so hover scrubbing does not fight the drag. World
        /// corner 0 is bottom-left and corner 2 is top-right; with the area spanning x 100 to 500,
        /// the mouse at 300 gives t 0.5, and a slider maximum of 20 gives the value 10.
        /// </summary>
        private void UpdateSliderValueFromMousePosition()
        {
            if (_anchor.IsPressed)
            {
                return;
            }

            float mouseX = Input.mousePosition.x;
            Vector3[] corners = new Vector3[4];
            _slideArea.GetWorldCorners(corners);
            float minX = corners[0].x;
            float maxX = corners[2].x;

            float t = Mathf.Clamp01((mouseX - minX) / (maxX - minX));
            _timeLine.value = Mathf.Lerp(_timeLine.minValue, _timeLine.maxValue, t);
        }

        /// <summary>
        /// Sets the time directly rather than through the slider, placing the tick at t times the
        /// area's local width; with width 400 and t 0.25 the tick sits at 100 and a 12 s clip gets
        /// time 3.
        /// </summary>
        private void UpdateCursorPositionByHoldingAnchor()
        {
            if (!_anchor.IsPressed)
            {
                return;
            }

            float mouseX = Input.mousePosition.x;

            Vector3[] corners = new Vector3[4];
            _slideArea.GetWorldCorners(corners);
            float minX = corners[0].x;
            float maxX = corners[2].x;

            float t = Mathf.Clamp01((mouseX - minX) / (maxX - minX));
            float scrollAreaWidth = _slideArea.rect.width;
            float newPosition = t * scrollAreaWidth;

            _cursorTick.anchoredPosition = new Vector2(newPosition, _cursorTick.anchoredPosition.y);

            MapMover.CurrentTime = Mathf.Lerp(0f, _clipTime, t);
        }

        /// <summary>
        /// Acts on a left-button release only inside the tick area's rectangle, whose top edge
        /// comes from corner 1 (top-left).
        /// </summary>
        private void UpdateCursorPositionByClickArea()
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (_tickArea == null || _cursorTick == null)
                {
                    return;
                }

                Vector3 mousePosition = Input.mousePosition;
                Vector3[] corners = new Vector3[4];
                _tickArea.GetWorldCorners(corners);
                float minX = corners[0].x;
                float maxX = corners[2].x;
                float minY = corners[0].y;
                float maxY = corners[1].y;
                if (mousePosition.x < minX || mousePosition.x > maxX || mousePosition.y < minY ||
                    mousePosition.y > maxY)
                {
                    return;
                }

                float t = Mathf.Clamp01((mousePosition.x - minX) / (maxX - minX));
                float scrollAreaWidth = _tickArea.rect.width;
                float newPosition = t * scrollAreaWidth;

                _cursorTick.anchoredPosition =
                    new Vector2(newPosition, _cursorTick.anchoredPosition.y);

                MapMover.CurrentTime = Mathf.Lerp(0f, _clipTime, t);
            }
        }

        /// <summary>
        /// Maps time to position: 3 s of a 12 s clip gives t 0.25, and with a width of 400 the tick
        /// lands at x 100.
        /// </summary>
        private void UpdateCursorTickPositionByClipTime()
        {
            if (_cursorTick != null)
            {
                float currentTime = MapMover.CurrentTime;
                float AnimationTimeTotal = _clipTime;

                float t = Mathf.Clamp01(currentTime / AnimationTimeTotal);
                float scrollAreaWidth = _slideArea.rect.width;
                float newPosition = t * scrollAreaWidth;

                _cursorTick.anchoredPosition = new Vector2(newPosition, _cursorTick.anchoredPosition.y);
            }
        }

        /// <summary>
        /// Formats as hours, minutes, seconds and milliseconds; 3725.25 s shows as 01:02:05:250.
        /// </summary>
        private void UpdateTimeLabel()
        {
            if (_timeText == null)
            {
                return;
            }

            float currentTime = MapMover.CurrentTime;
            float AnimationTimeTotal = _clipTime;

            int seconds = Mathf.FloorToInt(currentTime);
            int hours = seconds / 3600;
            int minutes = (seconds % 3600) / 60;
            int secs = seconds % 60;

            int milliseconds;
            // Within 0.05 s of the clip end the milliseconds are shown as 000.
            if (Mathf.Abs(AnimationTimeTotal - currentTime) < 0.05f)
            {
                milliseconds = 0;
            }
            else
            {
                milliseconds = Mathf.FloorToInt((currentTime - seconds) * 1000f);
            }

            _timeText.text = $"{hours:00}:{minutes:00}:{secs:00}:{milliseconds:000}";
        }

        /// <summary>
        /// Any movement larger than float epsilon since the last frame counts.
        /// </summary>
        private bool IsMouseMoving()
        {
            return (Input.mousePosition - _lastMousePosition).sqrMagnitude > Mathf.Epsilon;
        }

        /// <summary>
        /// Restores visibility, interaction and raycast blocking together, so the handle can be
        /// grabbed again.
        /// </summary>
        private void ShowHandle()
        {
            if (_handleCanvasGroup != null)
            {
                _handleCanvasGroup.alpha = 1f;
                _handleCanvasGroup.interactable = true;
                _handleCanvasGroup.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Besides hiding the handle, this stops it from taking raycasts, so clicks pass to what
        /// lies beneath it.
        /// </summary>
        private void HideHandle()
        {
            if (_handleCanvasGroup != null)
            {
                _handleCanvasGroup.alpha = 0f;
                _handleCanvasGroup.interactable = false;
                _handleCanvasGroup.blocksRaycasts = false;
            }
        }
    }
}
