/*
 * Fills a TMP dropdown from the AspectRatio enum and reports each choice through
 * OnAspectRatioChanged. It also sizes four bars around the largest rectangle of the chosen ratio
 * that fits the canvas. The bars are shown or hidden by a button or the R key, which also swaps
 * the button sprite and raises OnPanelsToggled. The R key is ignored while recording. Start
 * applies the first option and then hides the bars.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AspectRatio
{
    public class AspectRatioView : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _dropdown;
        [SerializeField] private Transform _panelsParent;
        [SerializeField] private Button _togglePanelsButton;
        [SerializeField] private Sprite _panelsOnSprite;
        [SerializeField] private Sprite _panelsOffSprite;

        public Action<AspectRatio> OnAspectRatioChanged;
        public Action<bool> OnPanelsToggled;

        private RectTransform _canvasRect;
        private RectTransform _topPanel, _bottomPanel, _leftPanel, _rightPanel;

        /// <summary>
        /// Starts false, matching the bars' parent being deactivated at the end of Start.
        /// </summary>
        private bool _panelsVisible;

        private Image _buttonImage;
        private AspectRatio _currentRatio;
        public bool GetPanelsVisible => _panelsVisible;

        private void Start()
        {
            // Bar sizes come from the enclosing canvas rect, so this view must sit under a Canvas.
            _canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

            if (_panelsParent != null)
            {
                // Bars are found by child name; a missing child leaves its field null, and
                // UpdatePanels then skips that bar.
                _topPanel = _panelsParent.Find("Top")?.GetComponent<RectTransform>();
                _bottomPanel = _panelsParent.Find("Bottom")?.GetComponent<RectTransform>();
                _leftPanel = _panelsParent.Find("Left")?.GetComponent<RectTransform>();
                _rightPanel = _panelsParent.Find("Right")?.GetComponent<RectTransform>();
            }

            _dropdown.ClearOptions();
            var options = new List<TMP_Dropdown.OptionData>();

            // Options are added in ascending enum value order, and OnValueChanged casts the
            // dropdown index back to the enum, so this assumes the values run 0, 1, 2… without
            // gaps.
            foreach (AspectRatio ratio in Enum.GetValues(typeof(AspectRatio)))
            {
                // Values with no label case fall back to the enum name.
                string label = ratio switch
                {
                    AspectRatio.Ratio16x9 => "16 : 9",
                    AspectRatio.Ratio9x16 => "9 : 16",
                    AspectRatio.Ratio1x1 => "1 : 1",
                    AspectRatio.Ratio4x3 => "4 : 3",
                    AspectRatio.Ratio21x9 => "21 : 9",
                    _ => ratio.ToString()
                };
                options.Add(new TMP_Dropdown.OptionData(label));
            }

            _dropdown.AddOptions(options);
            _dropdown.onValueChanged.AddListener(OnValueChanged);
            // Applies the first option at startup so the bars are laid out and listeners get an
            // initial ratio; a subscriber added after Start misses this call.
            OnValueChanged(0);

            if (_togglePanelsButton != null)
            {
                _buttonImage = _togglePanelsButton.GetComponent<Image>();
                _togglePanelsButton.onClick.AddListener(TogglePanels);
                UpdateButtonSprite();
            }
            if (_panelsParent != null)
                _panelsParent.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (RecorderController.IsRecording)
                return;

            if (Input.GetKeyDown(KeyCode.R))
            {
                TogglePanels();
            }
        }

        private void OnValueChanged(int index)
        {
            _currentRatio = (AspectRatio)index;
            UpdatePanels(_currentRatio);
            OnAspectRatioChanged?.Invoke(_currentRatio);
        }

        private void UpdatePanels(AspectRatio ratio)
        {
            // Unknown values fall back to 16:9.
            float aspect = ratio switch
            {
                AspectRatio.Ratio16x9 => 16f / 9f,
                AspectRatio.Ratio9x16 => 9f / 16f,
                AspectRatio.Ratio1x1 => 1f,
                AspectRatio.Ratio4x3 => 4f / 3f,
                AspectRatio.Ratio21x9 => 21f / 9f,
                _ => 16f / 9f
            };

            float canvasW = _canvasRect.rect.width;
            float canvasH = _canvasRect.rect.height;

            float rectH, rectW;
            // Fits the target aspect inside the canvas. Example: a 1920×1080 canvas (1.78) with
            // 4:3 (1.33) is wider than the target, so rectH = 1080 and rectW = 1440, giving
            // 240-wide side bars and zero-height top and bottom bars; one pair of bars is always
            // zero.
            if (canvasW / canvasH > aspect)
            {
                rectH = canvasH;
                rectW = canvasH * aspect;
            }
            else
            {
                rectW = canvasW;
                rectH = canvasW / aspect;
            }

            // Each bar takes half of the leftover space, which centres the fitted rectangle;
            // bottomHeight and rightWidth hold the same values as their pairs.
            float topBottomHeight = (canvasH - rectH) / 2f;
            float bottomHeight = topBottomHeight;
            float leftRightWidth = (canvasW - rectW) / 2f;
            float rightWidth = leftRightWidth;

            if (_topPanel != null)
            {
                // Anchored to the top edge across the full width, reaching down by
                // topBottomHeight.
                _topPanel.anchorMin = new Vector2(0f, 1f);
                _topPanel.anchorMax = new Vector2(1f, 1f);
                _topPanel.pivot = new Vector2(0.5f, 1f);
                _topPanel.offsetMin = new Vector2(0f, -topBottomHeight);
                _topPanel.offsetMax = new Vector2(0f, 0f);
            }

            if (_bottomPanel != null)
            {
                _bottomPanel.anchorMin = new Vector2(0f, 0f);
                _bottomPanel.anchorMax = new Vector2(1f, 0f);
                _bottomPanel.pivot = new Vector2(0.5f, 0f);
                _bottomPanel.offsetMin = new Vector2(0f, 0f);
                _bottomPanel.offsetMax = new Vector2(0f, bottomHeight);
            }

            if (_leftPanel != null)
            {
                // The side bars span the height between the top and bottom bars, so no corner is
                // covered twice.
                _leftPanel.anchorMin = new Vector2(0f, 0f);
                _leftPanel.anchorMax = new Vector2(0f, 1f);
                _leftPanel.pivot = new Vector2(0f, 0.5f);
                _leftPanel.offsetMin = new Vector2(0f, topBottomHeight);
                _leftPanel.offsetMax = new Vector2(leftRightWidth, -bottomHeight);
            }

            if (_rightPanel != null)
            {
                _rightPanel.anchorMin = new Vector2(1f, 0f);
                _rightPanel.anchorMax = new Vector2(1f, 1f);
                _rightPanel.pivot = new Vector2(1f, 0.5f);
                _rightPanel.offsetMin = new Vector2(-rightWidth, topBottomHeight);
                _rightPanel.offsetMax = new Vector2(0f, -bottomHeight);
            }
        }

        /// <summary>
        /// Sets visibility without raising OnPanelsToggled, unlike TogglePanels.
        /// </summary>
        public void SetPanelsVisible(bool visible)
        {
            _panelsVisible = visible;
            if (_panelsParent != null)
                _panelsParent.gameObject.SetActive(visible);

            UpdateButtonSprite();
        }

        private void TogglePanels()
        {
            // Flips the flag first; SetPanelsVisible writes the same value back while applying it.
            _panelsVisible = !_panelsVisible;
            SetPanelsVisible(_panelsVisible);
            OnPanelsToggled?.Invoke(_panelsVisible);
        }

        private void UpdateButtonSprite()
        {
            if (_buttonImage == null) return;

            // If the sprite for the current state is unassigned, the previous sprite stays.
            if (_panelsVisible && _panelsOnSprite != null)
                _buttonImage.sprite = _panelsOnSprite;
            else if (!_panelsVisible && _panelsOffSprite != null)
                _buttonImage.sprite = _panelsOffSprite;
        }

        private void OnDestroy()
        {
            // _dropdown is used here and in Start without a null check, so it must be assigned.
            _dropdown.onValueChanged.RemoveListener(OnValueChanged);
            if (_togglePanelsButton != null)
                _togglePanelsButton.onClick.RemoveListener(TogglePanels);
        }
    }
}
