/*
 * Lets an operator edit how the current prefab appears in its category: size, alias, icon and
 * preview frames. AwakeInternal finds the controls by child name, and AfterInit fills them from
 * the category item and then wires the handlers. Size and alias edits write straight into the item
 * returned by CategoriesHolder.GetItem. Upload, make-frames and delete-preview actions are
 * published as messages through Dispatcher.Default. The size field and the arrow control update
 * each other with without-notify setters, so neither handler triggers the other, and users who are
 * not operators get the section hidden.
 */
using System;
using System.Linq;
using Shared;
using Controls;
using MVC.EntityProperty.Object3D.Shared;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Messages;
using ObjectsBrowser.Scripts.Model;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;
using System.Threading.Tasks;
using System.IO;

namespace MVC.EntityProperty.Object3D.Properties.Operator
{
    public class OperatorSectionView : SectionViewBase
    {
        private Button _uploadButton;
        private Button _makeFramesBtn;
        private Toggle _uploadToggle;
        private Button _delPreviewBtn;
        private TMP_InputField _sizeInput;
        private TMP_InputField _framesInput;
        private TMP_InputField _rotationInput;
        private TextMeshProUGUI _frameCountText;
        private TMP_InputField _groupInput;
        private TMP_InputField _sortInput;
        private TMP_InputField _searchInput;
        private TMP_InputField _aliasInput;
        private Toggle _clockwiseToggle;
        private RectTransform _rotateDir;
        private Image _iconImage;
        private Button _iconBtn;
        private CustomToggleButton _rotateModeBtn;

        private FloatArrowControl _sizeControl;
        private string _icon;

        public override event Action Changed;

        protected override void AwakeInternal()
        {
            // Single throws unless exactly one active child of the given type has that name, so a
            // missing or duplicated control fails here rather than later.
            _uploadButton = GetComponentsInChildren<Button>().Single(x => x.name == "UploadBtn");
            _makeFramesBtn = GetComponentsInChildren<Button>().Single(x => x.name == "MakeFramesBtn");

            _sizeInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "SizeInput");
            _sizeControl = GetComponentsInChildren<FloatArrowControl>().Single(x => x.name == "SizeControl");
            _framesInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "FramesInput");
            // Passing true includes inactive children, so the frame count label is found even
            // while it is hidden.
            _frameCountText = GetComponentsInChildren<TextMeshProUGUI>(true).Single(x => x.name == "FramesCount");
            _clockwiseToggle =  GetComponentsInChildren<Toggle>().Single(x => x.name == "ClockwiseToggle");
            _rotateDir =  GetComponentsInChildren<RectTransform>().Single(x => x.name == "RotateDir");
            _uploadToggle = GetComponentsInChildren<Toggle>().Single(x => x.name == "UploadToggle");
            _delPreviewBtn = GetComponentsInChildren<Button>().Single(x => x.name == "DeletePreviewBtn");

            // The label starts empty, shows a count only after frames are requested, and is
            // emptied again when the preview is deleted.
            _frameCountText.text = "";
            _rotateModeBtn = GetComponentsInChildren<CustomToggleButton>().Single(x => x.name == "RotationModeBtn");            
            _rotationInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "RotateInput");
            _groupInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "GroupInput");
            _sortInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "SortInput");
            _searchInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "SearchInput");
            _aliasInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "AliasInput");
            _iconImage = GetComponentsInChildren<Image>().Single(x => x.name == "IconImage");
            // Unlike the other lookups, First accepts several children named IconBtn and takes the
            // first one.
            _iconBtn = GetComponentsInChildren<Button>().First(x => x.name == "IconBtn");
        }

        /// <summary>
        /// The rotation angle input can be edited only when the mode button is not set to camera
        /// rotation.
        /// </summary>
        private void OnModeChanged(bool isCamera)
        {
            if (isCamera)
                _rotationInput.interactable = false;
            else
                _rotationInput.interactable = true;
        }
        
        private void OnSizeMulChanged(string value)
        {
            // The field shows the size with a decimal comma, so a comma or a point is read as one. The arrow control
            // is updated without notify so OnSizeArrow doesn't echo back.
            value = value.Replace(",", ".");
            if(float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                // The item stores the size as a double, so the normalized text is parsed again;
                // for example "2,5" becomes "2.5" and 2.5 is stored.
                CategoriesHolder.GetItem(ObjectTable.PrefabId).OperatorSize = double.Parse(value, CultureInfo.InvariantCulture);
                _sizeControl.SetValueWithoutNotify(result);
                Changed?.Invoke();
            }
        }

        private void OnUpdloadClicked()
        {
            // The upload goes ahead only when the group field names an existing category id;
            // otherwise an error is logged and nothing is sent.
            var categories = CategoriesHolder.Categories.Select(x => x.Id);
            var categoryId = _groupInput.text;
            if(categories.Contains(categoryId))
            { 
                // int.Parse uses the current culture and throws if the sort text is not a whole
                // number. The size text gets the same comma-to-point handling as OnSizeMulChanged.
                // Icon is the base64 picked with the icon button and stays null if no file was
                // picked since this view was created.
                Dispatcher.Default.Pub(new UploadDefaultPropertiesMsg
                {
                    CategoryId = _groupInput.text,
                    SortOrder = int.Parse(_sortInput.text),
                    SearchPattern = _searchInput.text,
                    OperatorSize = float.Parse(_sizeInput.text.Replace(",", "."), CultureInfo.InvariantCulture),
                    UploadPreview = _uploadToggle.isOn,
                    Alias = _aliasInput.text,
                    Icon = _icon
                });
            }
            else
            {
                Debug.LogError($"Category {_groupInput.text} not found");
            }
        }

        protected override async Task BeforeInit()
        {
            // Both references point to one OperatorData, so the base HasInitialData compares the
            // object with itself, finds every field equal, and Init closes the section.
            InitialData = new OperatorData();
            CurrentData = InitialData;
        }

        protected override void AfterInit()
        {
            // Non-operators get the section hidden and no handlers attached, so none of the
            // controls below react.
            if (!UserHolder.UserInfo.IsOperator)
            {
                gameObject.SetActive(false);
                return;
            }

            // Handlers are removed first so repeated Init calls don't stack duplicates, and so
            // filling the fields below does not fire OnSizeMulChanged or OnAliasChanged.
            _uploadButton.onClick.RemoveAllListeners();
            _makeFramesBtn.onClick.RemoveAllListeners();
            _sizeInput.onValueChanged.RemoveAllListeners();
            _groupInput.onValueChanged.RemoveAllListeners();
            _sortInput.onValueChanged.RemoveAllListeners();
            _rotateModeBtn.ValueChanged -= OnModeChanged;
            _delPreviewBtn.onClick.RemoveAllListeners();
            _sizeControl.OnValueChanged -= OnSizeArrow;
            _clockwiseToggle.onValueChanged.RemoveAllListeners();
            _aliasInput.onValueChanged.RemoveAllListeners();
            _iconBtn.onClick.RemoveAllListeners();

            // Single throws unless the prefab appears in exactly one category, and again unless
            // that category holds exactly one item with its id.
            var category = CategoriesHolder.Categories.Single(x =>
                x.Items.Select(a => a.Id).Contains(ObjectTable.PrefabId));
            var categoryItem = category.Items.Single(x => x.Id == ObjectTable.PrefabId);
            _searchInput.text = categoryItem.SearchPattern;            
            // The size is shown with one decimal and a comma, for example 2.5 becomes "2,5".
            _sizeInput.text = (categoryItem.OperatorSize).ToString("F1", CultureInfo.InvariantCulture).Replace(".", ",");
            // The arrow control gets the size truncated to an int, so 2.5 becomes 2; any
            // notification it raises does not reach OnSizeArrow, which is unsubscribed at this
            // point.
            _sizeControl.SetValue((int)categoryItem.OperatorSize);
            _groupInput.text = category.Id;
            _sortInput.text = categoryItem.Sort.ToString();
            _aliasInput.text = categoryItem.Name;
            if (categoryItem.Icon != null)
            {
                // The stored icon is base64 image bytes. LoadImage replaces the 2x2 placeholder
                // with the decoded image at its own size, and the sprite covers the whole texture
                // with a centred pivot.
                var iconData = Convert.FromBase64String(categoryItem.Icon);
                var texture = new Texture2D(2, 2);
                ImageConversion.LoadImage(texture, iconData);
                _iconImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                // This clears a sprite that may remain from an earlier Init.
                _iconImage.sprite = null;
            }

            _uploadButton.onClick.AddListener(OnUpdloadClicked);
            _delPreviewBtn.onClick.AddListener(OnDeletePreviewClicked);
            _sizeInput.onValueChanged.AddListener(OnSizeMulChanged);
            _makeFramesBtn.onClick.AddListener(OnMakeFramesClicked);
            _groupInput.onValueChanged.AddListener(OnGroupChanged);
            _sortInput.onValueChanged.AddListener(OnSortChanged);
            _rotateModeBtn.ValueChanged += OnModeChanged;
            _sizeControl.OnValueChanged += OnSizeArrow;
            _clockwiseToggle.onValueChanged.AddListener(OnClockwiseChanged);
            _aliasInput.onValueChanged.AddListener(OnAliasChanged);
            _iconBtn.onClick.AddListener(OnIconBtnClick);
        }

        private void OnIconBtnClick()
        {
            var extensions = new []
            {
                new ExtensionFilter("Image Files", "png", "jpg", "jpeg")
            };
            // The dialog allows a single selection; cancelling returns no paths and leaves the
            // current icon untouched.
            var paths = StandaloneFileBrowser.OpenFilePanel("Select Icon", "", extensions, false);
            if (paths.Length <= 0) return;
            var bytes = File.ReadAllBytes(paths[0]);
            // The icon is kept only in this field until the next upload sends it; the category
            // item itself is not changed here.
            _icon = Convert.ToBase64String(bytes);
            var texture = new Texture2D(2, 2);
            ImageConversion.LoadImage(texture, bytes);
            _iconImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
        }

        private void OnAliasChanged(string alias)
        {
            // An alias edit is applied at once to the category item, announced through
            // AliasChangedMsg and stored on the property table, without raising Changed.
            CategoriesHolder.GetItem(ObjectTable.PrefabId).Name = alias;
            Dispatcher.Default.Pub(new AliasChangedMsg
            {
                NewAlias = alias
            });
            PropertyTable.Alias = alias;
        }

        private void OnClockwiseChanged(bool clockwise)
        {
            // A negative x scale mirrors the direction indicator for counter-clockwise rotation.
            var dir = clockwise ? 1 : -1;
            _rotateDir.localScale = new Vector3(dir, 1, 1);
        }

        private void OnSizeArrow(float value)
        {
            // Setting the text without notify keeps OnSizeMulChanged from running again; for
            // example 3 is shown as "3,0".
            _sizeInput.SetTextWithoutNotify((value).ToString("F1", CultureInfo.InvariantCulture).Replace(".", ","));
            CategoriesHolder.GetItem(ObjectTable.PrefabId).OperatorSize = value;
            Changed?.Invoke();
        }

        private void OnDeletePreviewClicked()
        {
            // After the delete request is published, the frame count label is emptied to match.
            Dispatcher.Default.Pub(new DelPreviewMsg());
            _frameCountText.text = "";
        }

        private void UpdateDataAndNotify()
        {
            CurrentData.UpdateFrom(PropertyTable);
            Changed?.Invoke();
        }

        private void OnSortChanged(string text)
        {
        }

        private void OnGroupChanged(string text)
        {
        }

        private void OnMakeFramesClicked()
        {
            // Frame count and angle are parsed with the current culture, unlike the size field,
            // and parsing throws on text that doesn't fit it. RotateCamera is the same mode value
            // that disables the angle input.
            Dispatcher.Default.Pub(new MakePreviewMsg
            {
                FrameCount = int.Parse(_framesInput.text),
                RotateAngle = float.Parse(_rotationInput.text),
                RotateCamera = _rotateModeBtn.Value,
                Clockwise = _clockwiseToggle.isOn
            });
            // The label shows the requested frame count exactly as typed.
            _frameCountText.text = _framesInput.text;
        }
    }    
}
