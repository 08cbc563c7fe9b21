/*
 * Edits an object's main display settings: marker icon, facing, autoscale, spin direction,
 * Beldashka, flag list, opacity, Y angle, height, size and rotation speed. AwakeInternal finds
 * child controls by name and BeforeInit loads defaults and copies the table into CurrentData.
 * AfterInit drops old handlers, fills each control from CurrentData and subscribes again. Each
 * value handler writes into PropertyTable and calls UpdateDataAndNotify. The target button
 * publishes Open3DBrowserMsg, and any Close3DBrowserMsg makes SetDefaultIcon download an image,
 * save it on ObjectTable and turn the icon on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Controls;
using MVC.EntityProperty.Object3D.Shared;
using System.Net;

namespace MVC.EntityProperty.Object3D.Properties.Levitation
{
    public class MainSectionView : SectionViewBase
    {
        /// <summary>
        /// Its interactable state mirrors IsIconOn, and a click only ever turns the icon off.
        /// </summary>
        [SerializeField]
        private Button _iconToggleButton;
        [SerializeField]
        private Button _targetButton;
        [SerializeField]
        private Image _targetIconImage;
        /// <summary>
        /// These controls are found by name in AwakeInternal, inactive children included.
        /// </summary>
        private Toggle _facingToggle;
        private Toggle _autoscaleToggle;
        private Toggle _clockwiseToggle;
        private CustomToggleButton _beldashkaToggle;
        private TMP_Dropdown _flagListDropdown;
        private InputWithResetView _opacityInput;
        private TMP_InputField _heightInput;
        private TMP_InputField _objectSizeInput;
        private InputWithResetView _rotationSpeedInput;
        private AltitudeArrowControl _heightArrowControl;
        private AltitudeArrowControl _objectSizeArrowControl;
        private RotateAroundPointUI _yDegControl;
        private Image _directionIcon;
        private Sprite _leftSprite;
        private Sprite _rightSprite;
        public override event Action Changed;
        /// <summary>
        /// Scale between the stored ObjectSize and the integer shown in its field: 0.25 is shown as
        /// 250, and 250 typed in is stored as 0.25.
        /// </summary>
        public const float SizeMultiply = 1000;

        MainData Data => (MainData)CurrentData;

        protected override void AwakeInternal()
        {
            var toggles = GetComponentsInChildren<Toggle>(true);
            // FirstOrDefault leaves a field null when no child has the name, so AfterInit and
            // Unsubscribe check each one before use.
            _facingToggle = toggles.FirstOrDefault(x => x.name == "FacingToViewerFlagToggle");
            _autoscaleToggle = GetComponentsInChildren<Toggle>(true).FirstOrDefault(x => x.gameObject.name == "AutoscaleToggle");
            _clockwiseToggle = toggles.FirstOrDefault(x => x.name == "ClockwiseToggle");
            _beldashkaToggle = GetComponentsInChildren<CustomToggleButton>(true).FirstOrDefault(x => x.name == "BeldashkaToggle");
            _flagListDropdown = GetComponentsInChildren<TMP_Dropdown>(true).FirstOrDefault(x => x.name == "FlagList");
            _opacityInput = GetComponentsInChildren<InputWithResetView>(true).FirstOrDefault(x => x.name == "OpacityInput");
            _heightInput = GetComponentsInChildren<TMP_InputField>(true).FirstOrDefault(x => x.name == "HeightInput");
            _objectSizeInput = GetComponentsInChildren<TMP_InputField>(true).FirstOrDefault(x => x.name == "ObjectSizeInput");
            _rotationSpeedInput = GetComponentsInChildren<InputWithResetView>(true).FirstOrDefault(x => x.name == "RotationSpeedInput");
            _heightArrowControl = GetComponentsInChildren<AltitudeArrowControl>(true).FirstOrDefault(x => x.name == "HeightArrowControl");
            _objectSizeArrowControl = GetComponentsInChildren<AltitudeArrowControl>(true).FirstOrDefault(x => x.name == "ObjectSizeArrowControl");
            _yDegControl = GetComponentsInChildren<RotateAroundPointUI>(true).FirstOrDefault(x => x.name == "YDegControl");
            _directionIcon = GetComponentsInChildren<Image>(true).FirstOrDefault(x => x.name == "DirectionIcon");

            // Resources.Load gives null for a missing path, and UpdateClockwiseIcon would then set
            // a null sprite.
            _leftSprite = Resources.Load<Sprite>("PNG_Sprites/Explorer/Icons/Arrow-Anti-Clockwise");
            _rightSprite = Resources.Load<Sprite>("PNG_Sprites/Explorer/Icons/Arrow-Clockwise");
        }

		protected override async Task BeforeInit()
		{
			// A blank PrefabId falls back to the defaults overload that takes no id.
			if (!string.IsNullOrWhiteSpace(ObjectTable.PrefabId))
			{
				InitialData = await PropertiesDataStorage.GetDefaultData<MainData>(ObjectTable.PrefabId);
			}
			else
			{
				InitialData = await PropertiesDataStorage.GetDefaultData<MainData>();
			}
			CurrentData = new MainData().UpdateFrom(PropertyTable);
		}

		protected override void AfterInit()
        {
            // Removes the exact handlers added below, so a repeated AfterInit doesn't add them
            // twice, while other listeners on the controls stay.
            Unsubscribe();

            // Править внешность
            if (_targetButton != null)
            {
                _targetButton.onClick.AddListener(OnTargetButtonClicked);
            }

            // Если IsIconOn = true, то показываем элемент указателя и активную кнопку
            if (_iconToggleButton != null)
            {
                // Interactable only while the icon is on, since a click does nothing but turn it
                // off.
                _iconToggleButton.interactable = Data.IsIconOn;
                _iconToggleButton.onClick.AddListener(OnIconToggleClicked);
            }

            if (_targetIconImage != null)
            {
                // Если есть сохраненное изображение, используем его
                if (Data.IsIconOn && ObjectTable?.ImageData != null && ObjectTable.ImageData.Length > 0)
                {
                    // LoadImage replaces the 2x2 placeholder with the decoded size, so the sprite
                    // rect covers the whole picture, pivoted at its centre.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(ObjectTable.ImageData);
                    _targetIconImage.sprite = Sprite.Create(
                        texture,
                        new Rect(0, 0, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f)
                    );
                    _targetIconImage.gameObject.SetActive(true);
                }
                // Проверяем, что это ObjectContext
                else if (Context is not ObjectContext)
                {
                    // Другой контекст - скрываем иконку
                    _targetIconImage.gameObject.SetActive(false);
                }
                else
                {
                    // Контекст объекта - показываем иконку по умолчанию
                    _targetIconImage.gameObject.SetActive(true);
                }
            }

            // Paired with the Unsub in Unsubscribe, so reruns of AfterInit don't pile up
            // SetDefaultIcon calls for one browser close.
            Dispatcher.Default.Sub<Close3DBrowserMsg>(SetDefaultIcon);

            if (_facingToggle != null)
            {
                // Each value is set before its listener is added, so filling in the controls
                // doesn't write back to the table.
                _facingToggle.isOn = Data.FacingToViewerFlag;
                _facingToggle.onValueChanged.AddListener(OnFacingChanged);
            }

            if (_autoscaleToggle != null)
            {
                _autoscaleToggle.isOn = Data.Autoscale;
                _autoscaleToggle.onValueChanged.AddListener(OnAutoscaleChanged);
            }

            if (_clockwiseToggle != null)
            {
                _clockwiseToggle.isOn = Data.Clockwise;
                _clockwiseToggle.onValueChanged.AddListener(OnClockwiseChanged);
                // The icon is set directly here because no change handler runs while the controls
                // are loaded.
                UpdateClockwiseIcon(Data.Clockwise);
            }

            if (_beldashkaToggle != null)
            {
                _beldashkaToggle.SetValueWithoutNotify(Data.Beldashka);
                _beldashkaToggle.ValueChanged += OnBeldashkaChanged;
            }

            if (_flagListDropdown != null)
            {
                _flagListDropdown.SetValueWithoutNotify(Data.FlagList);
                _flagListDropdown.onValueChanged.AddListener(OnFlagListChanged);
            }

            if (_opacityInput != null)
            {
                // Opacity and the inputs below listen to onEndEdit, so a value is applied when
                // editing ends, not on each keystroke.
                _opacityInput.Input.SetTextWithoutNotify(Data.Opacity.ToString(CultureInfo.InvariantCulture));
                _opacityInput.ResetClicked += ResetProperty;
                _opacityInput.Input.onEndEdit.AddListener(OnOpacityChanged);
            }

            // Инициализация вращения
            if (_yDegControl != null)
            {
                // Set before OnAngleChanged is subscribed, so showing the stored angle doesn't
                // reach OnYDegChanged.
                _yDegControl.SetAngle(Data.YDeg, true);
                _yDegControl.OnAngleChanged += OnYDegChanged;
            }

            // Инициализация Height
            if (_heightArrowControl != null && _heightInput != null)
            {
                // The arrow control takes an int, so a height of 12.7 sets it to 12 while the text
                // shows "12.7".
                _heightArrowControl.SetValue((int)Data.Height);
                _heightInput.SetTextWithoutNotify(Data.Height.ToString(CultureInfo.InvariantCulture));
                _heightArrowControl.OnValueChanged += OnHeightChanged;
                _heightInput.onEndEdit.AddListener(OnHeightInputChanged);
            }

            // Инициализация размера объекта
            if (_objectSizeArrowControl != null && _objectSizeInput != null)
            {
                _objectSizeArrowControl.SetValue(Data.ObjectSize);
                // Shown in display units: 0.0123 times 1000 is about 12.3, shown as "12".
                _objectSizeInput.SetTextWithoutNotify(Mathf.RoundToInt(Data.ObjectSize * SizeMultiply).ToString());
                _objectSizeArrowControl.OnFloatValueChanged += OnObjectSizeChanged;
                _objectSizeInput.onEndEdit.AddListener(OnObjectSizeInputChanged);
            }

            // Инициализация скорости вращения
            if (_rotationSpeedInput != null)
            {
                _rotationSpeedInput.Input.SetTextWithoutNotify(Data.RotationSpeed.ToString(CultureInfo.InvariantCulture));
                _rotationSpeedInput.ResetClicked += ResetProperty;
                _rotationSpeedInput.Input.onEndEdit.AddListener(OnRotationSpeedChanged);
            }
        }

        /// <summary>
        /// Undoes each subscription AfterInit makes. Here the height and size arrow controls and
        /// inputs are checked one by one, while AfterInit subscribes them only in pairs.
        /// </summary>
        private void Unsubscribe()
        {
            if (_targetButton != null)
            {
                _targetButton.onClick.RemoveListener(OnTargetButtonClicked);
            }

            // Отписка события на кнопку
            if (_iconToggleButton != null)
            {
                _iconToggleButton.onClick.RemoveListener(OnIconToggleClicked);
            }

            Dispatcher.Default.Unsub<Close3DBrowserMsg>(SetDefaultIcon);

            if (_facingToggle != null)
            {
                _facingToggle.onValueChanged.RemoveListener(OnFacingChanged);
            }

            if (_autoscaleToggle != null)
            {
                _autoscaleToggle.onValueChanged.RemoveListener(OnAutoscaleChanged);
            }

            if (_clockwiseToggle != null)
            {
                _clockwiseToggle.onValueChanged.RemoveListener(OnClockwiseChanged);
            }

            if (_beldashkaToggle != null)
            {
                _beldashkaToggle.ValueChanged -= OnBeldashkaChanged;
            }

            if (_flagListDropdown != null)
            {
                _flagListDropdown.onValueChanged.RemoveListener(OnFlagListChanged);
            }

            if (_opacityInput != null)
            {
                _opacityInput.ResetClicked -= ResetProperty;
                _opacityInput.Input.onEndEdit.RemoveListener(OnOpacityChanged);
            }

            if (_yDegControl != null)
            {
                _yDegControl.OnAngleChanged -= OnYDegChanged;
            }

            if (_heightArrowControl != null)
            {
                _heightArrowControl.OnValueChanged -= OnHeightChanged;
            }

            if (_heightInput != null)
            {
                _heightInput.onEndEdit.RemoveListener(OnHeightInputChanged);
            }

            if (_objectSizeArrowControl != null)
            {
                _objectSizeArrowControl.OnFloatValueChanged -= OnObjectSizeChanged;
            }

            if (_objectSizeInput != null)
            {
                _objectSizeInput.onEndEdit.RemoveListener(OnObjectSizeInputChanged);
            }

            if (_rotationSpeedInput != null)
            {
                _rotationSpeedInput.ResetClicked -= ResetProperty;
                _rotationSpeedInput.Input.onEndEdit.RemoveListener(OnRotationSpeedChanged);
            }
        }

        /// <summary>
        /// Only turns the icon off. The saved ImageData stays on ObjectTable, but AfterInit shows
        /// it again only while IsIconOn is true.
        /// </summary>
        private void OnIconToggleClicked()
        {
            PropertyTable.IsIconOn = false;

            // Делаем кнопку неактивной
            _iconToggleButton.interactable = false;

            if (_targetIconImage != null)
            {
                _targetIconImage.gameObject.SetActive(false);
            }

            UpdateDataAndNotify();
        }

        /// <summary>
        /// Passes this section's Context to the browser. Its closing is handled here only by
        /// SetDefaultIcon.
        /// </summary>
        private void OnTargetButtonClicked()
        {
            Dispatcher.Default.Pub(new Open3DBrowserMsg()
            {
                Context = Context
            });
        }

        /// <summary>
        /// Declared async void, so nothing awaits it. When bytes arrive and _targetIconImage
        /// exists, it shows the downloaded image, stores the address and bytes on ObjectTable, sets
        /// IsIconOn and enables the icon button. With no image component, nothing is stored.
        /// </summary>
        public async void SetDefaultIcon(Close3DBrowserMsg obj)
        {
            string imgsrc = "http://maps.google.com/mapfiles/kml/paddle/blu-circle.png";

            // The WebClient is disposed when this block ends, after the awaited download.
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    // DownloadDataTaskAsync throws on a failed request, and the catch below
                    // absorbs it, so a failed download changes nothing.
                    byte[] imageData = await webClient.DownloadDataTaskAsync(imgsrc);

                    if (imageData != null && imageData.Length > 0)
                    {
                        if (_targetIconImage != null)
                        {
                            Texture2D texture = new Texture2D(2, 2);
                            texture.LoadImage(imageData);
                            Sprite sprite = Sprite.Create(
                                texture,
                                new Rect(0, 0, texture.width, texture.height),
                                new Vector2(0.5f, 0.5f)
                            );

                            _targetIconImage.sprite = sprite;
                            _targetIconImage.gameObject.SetActive(true);

                            // Сохраняем URL и изображение в ObjectTable после загрузки
                            if (ObjectTable != null)
                            {
                                ObjectTable.ImageUrl = imgsrc;
                                // ImageData is what AfterInit reads to show the saved icon on the
                                // next open.
                                ObjectTable.ImageData = imageData;
                            }

                            // Устанавливаем IsIconOn = true
                            PropertyTable.IsIconOn = true;

                            // Делаем кнопку активной
                            if (_iconToggleButton != null)
                            {
                                _iconToggleButton.interactable = true;
                            }

                            // Сохраняем данные в Main
                            UpdateDataAndNotify();
                        }
                    }
                }
                catch (Exception)
                {
                    // Игнорируем ошибки загрузки изображения
                }
            }
        }

        private void OnClockwiseChanged(bool value)
        {
            if (!Inited)
                return;

            PropertyTable.Clockwise = value;
            // The direction icon is switched together with the stored value so the two stay in
            // step.
            UpdateClockwiseIcon(value);
            UpdateDataAndNotify();
        }

        private void UpdateClockwiseIcon(bool clockwise)
        {
            if (_directionIcon == null)
                return;

            // A true value selects _rightSprite, the Arrow-Clockwise icon.
            _directionIcon.sprite = clockwise ? _rightSprite : _leftSprite;
        }

        private void OnFacingChanged(bool value)
        {
            if (!Inited)
                return;

            PropertyTable.FacingToViewerFlag = value;
            UpdateDataAndNotify();
        }

        private void OnAutoscaleChanged(bool value)
        {
            // Unlike the clockwise and facing handlers there is no Inited check. Before init the
            // table and CurrentData still change, and only Changed is held back by
            // UpdateDataAndNotify.
            PropertyTable.Autoscale = value;
            UpdateDataAndNotify();
        }

        private void OnBeldashkaChanged(bool value)
        {
            PropertyTable.Beldashka = value;
            UpdateDataAndNotify();
        }

        private void OnFlagListChanged(int value)
        {
            // The dropdown's option index is stored as it is.
            PropertyTable.FlagList = value;
            UpdateDataAndNotify();
        }

        private void OnOpacityChanged(string value)
        {
            // Unparseable text leaves the table alone, and the field keeps the typed text.
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var opacity))
            {
                PropertyTable.Opacity = opacity;
                UpdateDataAndNotify();
            }
        }

        private void OnYDegChanged(float angle)
        {
            // The control's angle is stored as it is, so it shows the same on the next open.
            PropertyTable.YDeg = angle;
            UpdateDataAndNotify();
        }

        private void OnHeightChanged(int value)
        {
            // The arrow control reports whole numbers, which are stored as Height directly.
            PropertyTable.Height = value;
            // Mirrors the arrow value into the text field without firing its handlers.
            _heightInput.SetTextWithoutNotify(value.ToString());
            UpdateDataAndNotify();
        }

        private void OnHeightInputChanged(string value)
        {
            // int.TryParse rejects decimals, so "12.5" changes nothing. Otherwise the value
            // SetValue returns, not the typed number, is stored and shown.
            if (int.TryParse(value, out var i))
            {
                var sanitized = _heightArrowControl.SetValue(i);
                PropertyTable.Height = sanitized;
                _heightInput.SetTextWithoutNotify(sanitized.ToString());
                UpdateDataAndNotify();
            }
        }

        private void OnObjectSizeChanged(int displayValue)
        {
            // Конвертируем обратно в реальное значение (displayValue / SizeMultiply)
            float realValue = displayValue / SizeMultiply;
            // A display value of 250 is stored as 0.25 and shown again as "250".
            PropertyTable.ObjectSize = realValue;
            _objectSizeInput.SetTextWithoutNotify(displayValue.ToString());
            UpdateDataAndNotify();
        }

        private void OnObjectSizeInputChanged(string value)
        {
            if (int.TryParse(value, out var i))
            {
                // Переводим отображаемое значение (i / SizeMultiply) и сохраняем в реальном значении
                var sanitized = _objectSizeArrowControl.SetValue((float)i / SizeMultiply);
                float realValue = (float)sanitized / SizeMultiply;
                PropertyTable.ObjectSize = realValue;
                _objectSizeInput.SetTextWithoutNotify(sanitized.ToString());
                UpdateDataAndNotify();
            }
        }

        private void OnRotationSpeedChanged(string value)
        {
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var speed))
            {
                PropertyTable.RotationSpeed = speed;
                UpdateDataAndNotify();
            }
        }

        private void UpdateDataAndNotify()
        {
            // CurrentData always follows the table, even before init, when only the Changed event
            // is held back.
            CurrentData.UpdateFrom(PropertyTable);

            if (!Inited)
                return;

            Changed?.Invoke();
        }

        /// <summary>
        /// Hides the base method. The reset subscriptions in this class bind to this version, so a
        /// reset ends the edit of its field: the default goes into the table and Changed is raised.
        /// </summary>
        new protected void ResetProperty(string propName, TMP_InputField input)
        {
            base.ResetProperty(propName, input);
            // Runs the field's end-edit handler with the reset text: OnOpacityChanged or
            // OnRotationSpeedChanged, the two fields that have reset buttons.
            input.onEndEdit.Invoke(input.text);
        }
    }
}
