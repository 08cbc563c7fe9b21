/*
 * Plays and pauses the current clip's processing object and reports playback state to the
 * timeline. Init wires clip controller events: opening a clip picks the IRecordable for its type,
 * compute completion publishes the clip length through OnClipTimeSet, and compute-and-play also
 * toggles playback. Starting and pausing both raise OnPlaybackEnabled, publish a
 * VideoPlaybackChangedMsg, forward the call to the processing, and update IsPlaying and the button
 * sprite. The space hotkey, the button, and a left click elsewhere while playing all lead to these
 * methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Entity
{
    public class VideoPlayer : MonoBehaviour, IHotkeyContext
    {
        [SerializeField] private TimelineCursorController _timelineController;
        [SerializeField] private UnityEngine.UI.Button _togglePlayPauseButton;
        [SerializeField] private Sprite _playSprite;
        [SerializeField] private Sprite _pauseSprite;

        private bool _isPlaying;
        private IRecordable _recordableProcessing;
        private ClipController _clipController;
        private Image _buttonImage;
        private TrackFollowingProcessing _trackFollowingProcessing;
        private CirclingAroundProcessing _circlingAroundProcessing;
        private PoitToPointProcessing _poitToPointProcessing;

        internal event Action OnPlaybackComplete;
        internal Action<bool> OnPlaybackEnabled;
        internal Action<float> OnClipTimeSet;
        /// <summary>
        /// Static so that TimelineCursorController can read it without a reference; it mirrors
        /// _isPlaying.
        /// </summary>
        public static bool IsPlaying { get; private set; }
        
        /// <summary>
        /// Hotkeys apply only while this component is enabled.
        /// </summary>
        public bool IsHotkeyEnabled => enabled;

        private void Awake()
        {
            _buttonImage = _togglePlayPauseButton.GetComponent<Image>();
            _togglePlayPauseButton.onClick.AddListener(TogglePlayPause);
        }

        /// <summary>
        /// Registration lasts only while the component is enabled, matching IsHotkeyEnabled.
        /// </summary>
        private void OnEnable()
        {
            HotkeyRouter.RegisterContext(this);
        }

        private void OnDisable()
        {
            HotkeyRouter.UnregisterContext(this);
        }

        public Dictionary<Hotkey, Action> GetHotkeys()
        {
            var map = new Dictionary<Hotkey, Action>();
            map.Add(new Hotkey{Key = KeyCode.Space}, TogglePlayPause);
            return map;
        }

        /// <summary>
        /// A click outside the button while playing pauses playback. Clicks on the button are left
        /// to its onClick, because pausing here on mouse down would let the button's click on
        /// release toggle playback straight back on.
        /// </summary>
        private void Update()
        {
            if (!_timelineController.IsTimelineActive)
            {
                return;
            }

            if (Input.GetMouseButtonDown(0) && _isPlaying && !IsPointerOverPlayButton())
            {
                PausePlayback();
            }
        }

        /// <summary>
        /// Raycasts every UI element under the mouse and reports a hit when any of them is the
        /// button or one of its children.
        /// </summary>
        private bool IsPointerOverPlayButton()
        {
            // Используем EventSystem для проверки попадания курсора на кнопку
            var eventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            {
                position = Input.mousePosition
            };

            var results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, results);

            foreach (var result in results)
            {
                // Проверяем, является ли объект кнопкой воспроизведения или ее дочерним объектом
                if (result.gameObject == _togglePlayPauseButton.gameObject ||
                    result.gameObject.transform.IsChildOf(_togglePlayPauseButton.transform))
                {
                    return true;
                }
            }

            return false;
        }

        public void Init(ClipController clipController, TrackFollowingProcessing trackFollowingProcessing,
            CirclingAroundProcessing circlingAroundProcessing, PoitToPointProcessing poitToPointProcessing)
        {
            _clipController = clipController;
            _clipController.OnClipOpened += UpdatePlayer;
            _clipController.OnQuitButtonClicked += ResetPlayer;
            _clipController.OnComputeIsComplited += UpdateTimeline;
            _clipController.OnComputeAndPlayIsComplited += UpdateAndPlay;
            _trackFollowingProcessing = trackFollowingProcessing;
            _circlingAroundProcessing = circlingAroundProcessing;
            _poitToPointProcessing = poitToPointProcessing;
        }

        /// <summary>
        /// Moves the OnPlaybackComplete subscription from the previous processing to the new one,
        /// so only the open clip's completion is relayed.
        /// </summary>
        private void UpdatePlayer(ClipContext clipContext)
        {
            if (_recordableProcessing != null)
            {
                _recordableProcessing.OnPlaybackComplete -= OnLocalPlaybackComplete;
            }

            _recordableProcessing = GetProcessing(clipContext.Type);
            if (_recordableProcessing != null)
            {
                _recordableProcessing.OnPlaybackComplete += OnLocalPlaybackComplete;
            }

            UpdateButtonIcon();
        }

        private void OnLocalPlaybackComplete()
        {
            OnPlaybackComplete?.Invoke();
        }

        /// <summary>
        /// An unknown clip type gives null, and the later ?. calls then do nothing.
        /// </summary>
        private IRecordable GetProcessing(ClipType clipType) => clipType switch
        {
            ClipType.TrackFollowing => _trackFollowingProcessing,
            ClipType.CirclingAround => _circlingAroundProcessing,
            ClipType.PointToPoint => _poitToPointProcessing,
            _ => null
        };


        /// <summary>
        /// Toggling is ignored while the property panel is open or a recording is running.
        /// </summary>
        public void TogglePlayPause()
        {
            if (MVC.EntityProperty.PropPanelController.IsPanelOpen)
            {
                return;
            }

            if (RecorderController.IsRecording)
            {
                return;
            }

            if (_isPlaying)
            {
                PausePlayback();
            }
            else
            {
                StartPlayback();
            }
        }

        private void StartPlayback()
        {
            // Listeners hear about the start before the processing plays; TimelineCursorController
            // ignores the true case.
            OnPlaybackEnabled?.Invoke(true);
            Nenuacho.SimpleMessenger.Scripts.Dispatcher.Default.Pub(new ClipTimeline.VideoPlaybackChangedMsg(true));
            _recordableProcessing?.Play();
            _isPlaying = true;
            IsPlaying = true;
            UpdateButtonIcon();
        }

        private void PausePlayback()
        {
            // Raised before the processing pauses, so the timeline can rewind to zero first when
            // playback stopped at the clip end.
            OnPlaybackEnabled?.Invoke(false);
            Nenuacho.SimpleMessenger.Scripts.Dispatcher.Default.Pub(new ClipTimeline.VideoPlaybackChangedMsg(false));
            _recordableProcessing?.Pause();
            _isPlaying = false;
            IsPlaying = false;
            UpdateButtonIcon();
        }

        /// <summary>
        /// The timeline gets the new length and resets to 0 before the toggle, which starts
        /// playback if it was paused.
        /// </summary>
        private void UpdateAndPlay()
        {
            UpdateTimeline();
            TogglePlayPause();
        }

        private void UpdateTimeline()
        {
            // With no processing for the clip, no length is published and the timeline keeps its
            // old range.
            if (_recordableProcessing != null)
            {
                OnClipTimeSet?.Invoke(_recordableProcessing.ClipTime);
            }
        }

        public void Rewind(float value)
        {
            _recordableProcessing?.Rewind(value);
        }

        private void UpdateButtonIcon()
        {
            if (_buttonImage != null && _playSprite != null && _pauseSprite != null)
            {
                _buttonImage.sprite = _isPlaying ? _pauseSprite : _playSprite;
            }
        }

        /// <summary>
        /// Ending at the clip end and quitting both reuse the pause path, so state, message and
        /// icon stay consistent.
        /// </summary>
        public void StopPlaybackAtEnd()
        {
            PausePlayback();
        }

        private void ResetPlayer()
        {
            PausePlayback();
        }
    }
}
