/*
 * Builds the editing panel for a placed scene object out of two serializable sub-views. One shows
 * the object's icon, name and 2D/3D label. The other turns toggle, text field, arrow-control and
 * rotation-control changes into public Action callbacks. SettingsPartialView.Init must run before
 * any of those callbacks can fire, because it is where every control gets its listener. Numeric
 * text fields share one filter: it strips everything but digits and a single decimal separator,
 * parses the result with the invariant culture and reports the float. The outer component only
 * wires its close button, which deactivates the panel's GameObject.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty
{
    /// <summary>
    /// Класс <c>Object3DPropView</c> — это UI-вид свойств для объекта в 3D,
    /// который отображает и управляет настройками объекта (иконка, имя, тип,
    /// высота, размер, масштабирование, поворот и т.д.) в пользовательском интерфейсе.
    /// Используется для редактирования свойств 3D-объекта.
    ///
    /// Входит в структуру Model-View-Controller, отвечая за отображение данных и взаимодействие с пользователем.
    /// </summary>
    public class Object3DPropView : MonoBehaviour
    {
        /// <summary>
        /// Serializable, so its image and text references are assigned in the Inspector as a nested
        /// block of the panel.
        /// </summary>
        [Serializable]
        public class ObjectTypePartialView
        {
            [SerializeField]
            private Image _rotateIcon;
            [SerializeField]
            private TextMeshProUGUI _typeObject;
            [SerializeField]
            private TextMeshProUGUI _objectName;
            [SerializeField]
            private Image _objectIcon;
            internal void ShowIcon(Sprite sprite)
            {
                _objectIcon.sprite = sprite;
            }

            internal void ShowName(string name)
            {
                _objectName.text = name;
            }

            /// <summary>
            /// true gives the 3D label and false the 2D label, so no third state can be shown.
            /// </summary>
            internal void ShowType(bool is3dType)
            {
                if (is3dType)
                    _typeObject.text = "Object 3D";
                else
                    _typeObject.text = "Object 2D";
            }
        }
        /// <summary>
        /// Holds the editable settings controls; subscribers assign the public Action fields below,
        /// and the listeners added in Init forward each control change to them.
        /// </summary>
        [Serializable]
        public class SettingsPartialView
        {
            [SerializeField]
            private Toggle _facingToViewerFlag;
            [SerializeField]
            private TMP_InputField _opacityInput;
            [SerializeField]
            private AltitudeArrowControl _objectSizeArrowControl;
            [SerializeField]
            private TMP_InputField _sizeInputField;
            [SerializeField]
            private AltitudeArrowControl _altitudeArrowControl;
            [SerializeField]
            private TMP_InputField _altitudeInputField;
            [SerializeField]
            private Toggle _autoSizeFlag;
            [SerializeField]
            private Object3DPanelToggle _object3dPanelToogle;
            [SerializeField]
            private RotateAroundPointUI _turnObjectControl;

            [Header("3D Object settings")]
            [Space(10)]
            [SerializeField]
            private Toggle _animationRandomToogle;
            [SerializeField]
            private TMP_InputField _animationSpeedInputField;
            [Space(10)]
            [SerializeField]
            private TMP_InputField _horizontalSpeedInputField;
            #region OnValueChanged

            /// <summary>
            /// These are plain public delegate fields rather than events, so a subscriber can
            /// replace them with = as well as add to them with +=.
            /// </summary>
            public Action<bool> onClickFacingToViewer;
            public Action<float> onOpacityValue;
            /// <summary>
            /// Altitude is reported as an int because it comes straight from the arrow control's
            /// integer value.
            /// </summary>
            public Action<int> onAltitudeValue;
            public Action<float> onInputSize;
            public Action<bool> onAutoSize;
            public Action<float> onInputTurn;
            public Action<bool> onClickAnimationRandom;
            public Action<float> onInputAnimationSpeedValue;
            public Action<float> onInputHorizontalSpeedValue;

            #endregion
            /// <summary>
            /// Each call adds a new set of listeners, so calling it twice makes every callback fire
            /// twice per change.
            /// </summary>
            internal void Init()
            {
                _facingToViewerFlag.onValueChanged.AddListener(value => {
                    onClickFacingToViewer?.Invoke(value);
                });
                SetupFloatInputField(_opacityInput, value =>
                {
                    onOpacityValue?.Invoke(value);
                });
                // Echoes the arrow value back into the control and into the text box before
                // reporting it as a size; for example, 2500000 is shown as 2.5M and reported as
                // 2500000.
                _objectSizeArrowControl.OnValueChanged += (value) => {
                    _objectSizeArrowControl.SetValue(value);
                    _sizeInputField.text = FormatAltitude(value);
                    onInputSize?.Invoke(value);
                };
                _altitudeArrowControl.OnValueChanged += (value) => {
                    _altitudeArrowControl.SetValue(value);
                    _altitudeInputField.text = FormatAltitude(value);
                    // This callback is invoked without a null check, so onAltitudeValue must be
                    // assigned before the altitude arrows are used.
                    onAltitudeValue.Invoke(value);

                };
                _autoSizeFlag.onValueChanged.AddListener(ApplyAutoSize);

                // The rotation control's float angle is forwarded through OnAngleChange to
                // onInputTurn.
                _turnObjectControl.OnAngleChanged += OnAngleChange;

                _animationRandomToogle.onValueChanged.AddListener(value => {
                    onClickAnimationRandom?.Invoke(value);
                });
                SetupFloatInputField(_animationSpeedInputField, value =>
                {
                    onInputAnimationSpeedValue?.Invoke(value);
                });
                SetupFloatInputField(_horizontalSpeedInputField, value =>
                {
                    onInputHorizontalSpeedValue?.Invoke(value);
                });

            }

            private void OnAngleChange(float value)
            {
                onInputTurn?.Invoke(value);
            }

            private void ApplyAutoSize(bool autoSize)
            {
                onAutoSize?.Invoke(autoSize);
            }
            /// <summary>
            /// Zero shows as a dash, and values of one million or more show as millions with at
            /// most two decimals (1234567 gives 1.23M). Anything else, negatives included, shows as
            /// the plain integer.
            /// </summary>
            private string FormatAltitude(int value)
            {
                if (value == 0)
                    return "-";
                if (value >= 1000000)
                    return (value / 1e6f).ToString("0.##") + "M";
                return value.ToString();
            }

            /// <summary>
            /// Attaches a listener that first rewrites the field to its filtered text and then, if
            /// that text parses, reports the float to onValueChanged.
            /// </summary>
            private void SetupFloatInputField(TMP_InputField inputField, Action<float> onValueChanged)
            {
                inputField.onValueChanged.AddListener(value =>
                {
                    string filtered = ToFloatText(value);
                    // The text is rewritten only when filtering removed something, so the caret
                    // jumps to the end only in that case.
                    if (inputField.text != filtered)
                    {
                        inputField.text = filtered;
                        inputField.caretPosition = filtered.Length;
                    }

                    // Commas become dots and the text is parsed with the invariant culture, so
                    // "3,5" and "3.5" both give 3.5 on any locale. Empty or separator-only text
                    // such as "." reports nothing.
                    if (!string.IsNullOrEmpty(filtered) && float.TryParse(
                           filtered.Replace(',', '.'),
                           System.Globalization.NumberStyles.Float,
                           System.Globalization.CultureInfo.InvariantCulture,
                           out float result))
                    {
                        // A decimal being typed keeps its separator and digits.
                        if (filtered.IndexOfAny(new[] { '.', ',' }) < 0)
                            inputField.text = result.ToString("0.##");
                        // The callback gets the parsed value even when the text was just
                        // normalised; for example, typing "007" leaves "7" in the field and
                        // reports 7.
                        onValueChanged?.Invoke(result);
                    }
                });
            }
            /// <summary>
            /// Keeps only digits, dots and commas, then drops every separator after the first;
            /// "1a2.3,4.5" becomes "12.345". A minus sign is stripped as well, so negative values
            /// cannot be typed.
            /// </summary>
            public static string ToFloatText(string value)
            {
                var filtered = System.Text.RegularExpressions.Regex.Replace(value, @"[^\d.,]", "");
                bool hasSeparator = false;

                for (int i = 0; i < filtered.Length; i++)
                {
                    if (filtered[i] == '.' || filtered[i] == ',')
                    {
                        if (hasSeparator)
                        {
                            filtered = filtered.Remove(i, 1);
                            // Steps back so the character that moved into position i after Remove
                            // is checked too.
                            i--;
                        }
                        else
                        {
                            hasSeparator = true;
                        }
                    }
                }

                return filtered;
            }
        }
        [SerializeField]
        private ObjectTypePartialView _objectTypeView;
        [SerializeField]
        private SettingsPartialView _settingsView;
        [SerializeField]
        private Button _closeButton;
        [SerializeField]
        private System.Collections.Generic.List<GameObject> _3dMode;
        public ObjectTypePartialView ObjectTypeViewPartial => _objectTypeView;
        public SettingsPartialView SettingsViewPartial => _settingsView;

        /// <summary>
        /// The listener is added in Awake and removed in OnDestroy, so the close button stays wired
        /// while the panel is inactive.
        /// </summary>
        private void Awake()
        {
            _closeButton.onClick.AddListener(Close);
        }

        private void Open()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Closing only deactivates this GameObject; no event is raised.
        /// </summary>
        private void Close()
        {
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            _closeButton.onClick.RemoveListener(Close);
        }
    }
}
