/*
 * Runs the property panel for the selected entity. ShowObjectInfo fills in the name field, alias,
 * icon, visibility button, sharing toggle and mode icon from an IEntityContext. ShowObject3D,
 * ShowPlacemark and ShowTrack choose which sub-view is active. User edits leave through events:
 * OnNameChanged, IsVisibleOn, OnShareChanged and OnQuit. Init wires those listeners once after
 * Awake, and the whole panel is shown or hidden through its CanvasGroup.
 */
using System;
using ObjectsBrowser.Scripts;
using ObjectsBrowser.Scripts.DTO;
using ObjectsBrowser.Scripts.Model;
using ObjectsBrowser.Scripts.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty
{
    public class PropPanelView:MonoBehaviour
    {
        [SerializeField] private Button quitButton;
        [SerializeField] private Object3D.Properties.PropertiesView mode3DView;
        [SerializeField] private Object3D.Properties.PropertiesView mode2DView;
        [SerializeField] private TrackPropView trackPropView;
        [SerializeField] private GameObject objectPropView;
        [SerializeField] private Image modeTypeIcon;
        [SerializeField] private Sprite mode3DSprite;
        [SerializeField] private Sprite mode2DSprite;
        [SerializeField] private Sprite trackSprite;
        [SerializeField] private TMP_InputField NameInputField;
        [SerializeField] private TextMeshProUGUI _alias;
        [SerializeField] private Image _iconImage;
        [SerializeField] private Button visibleButton;
        [SerializeField] private Sprite visibleSprite;
        [SerializeField] private Sprite invisibleSprite;
        [SerializeField] private GameObject sharingContainer;

        private CanvasGroup _canvasGroup;
        /// <summary>
        /// This is local state. ToggleObjectVisible flips it, and SetVisibleState overwrites it
        /// from the context outside the Event panel.
        /// </summary>
        private bool _isVisible = false;
        private Toggle _shareToggle;
        
        /// <summary>
        /// Set by ShowObjectInfo and read by both name-field handlers, so a name edit before the
        /// first ShowObjectInfo passes a null context to the formatting helpers.
        /// </summary>
        private IEntityContext _currentContext;
        
        public event Action<string> OnNameChanged;
        public event Action<bool> IsVisibleOn;
        public event Action<bool> OnShareChanged;

        public Object3D.Properties.PropertiesView GetObject3DView()
        {
            return mode3DView;
        }

        public Object3D.Properties.PropertiesView GetPlacemarkView()
        {
            return mode2DView;
        }

        public TrackPropView GetTrackView()
        {
            return trackPropView;
        }

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            
            if (sharingContainer != null)
            {
                // The share toggle is optional. Every sharing step below checks for it, or for its
                // container, and returns if it is missing.
                _shareToggle = sharingContainer.GetComponentInChildren<Toggle>();
            }
        }

        public event Action OnQuit;

        public void Init()
        {
            // AddListener adds to any existing listeners, so calling Init twice makes each click
            // and edit fire twice. Only the message subscription below guards against repeats.
            quitButton.onClick.AddListener(() =>OnQuit?.Invoke());
            NameInputField.onEndEdit.AddListener(value =>
            {
                // For an object context, an empty trimmed name leaves the field untouched. Every
                // other context formats even an empty value.
                value = value.Trim();
                string result = null;
                if (_currentContext is ObjectContext ctx)
                {
                    var table = _currentContext.Table as ObjectTable;
                    var itemName = CategoryItemsCache.CategoryItems[table.PrefabId].ItemName;
                    if (value != "")
                    {
                        result = StringFormatting.FormatEntityName(value, _currentContext);
                        NameInputField.text = result;
                    }
                }
                else
                {
                    result = StringFormatting.FormatEntityName(value, _currentContext);
                    NameInputField.text = result;
                }

                // The event carries the cleaned trimmed input, not the formatted text shown in the
                // field.
                var cleanRenamedValue = StringFormatting.GetCleanName(value, _currentContext);
                OnNameChanged?.Invoke(cleanRenamedValue);
            });
            NameInputField.onSelect.AddListener(value =>
            {
                // On focus, the field drops the display formatting so the user edits the bare
                // name. The text is only written when cleaning actually changed it.
                var cleanValue = StringFormatting.GetCleanName(value, _currentContext);
                if (cleanValue != value)
                {
                    NameInputField.text = cleanValue;
                }
            }); 
            
            visibleButton.onClick.AddListener(ToggleObjectVisible);
            
            if (_shareToggle != null)
            {
                _shareToggle.onValueChanged.AddListener(SetShareState);
            }

            // Unsubscribing first keeps repeated Init calls at one alias subscription.
            Nenuacho.SimpleMessenger.Scripts.Dispatcher.Default.Unsub<ObjectsBrowser.Scripts.Messages.AliasChangedMsg>(OnAliasChangedMsg);
            Nenuacho.SimpleMessenger.Scripts.Dispatcher.Default.Sub<ObjectsBrowser.Scripts.Messages.AliasChangedMsg>(OnAliasChangedMsg);
        }

        private void OnAliasChangedMsg(ObjectsBrowser.Scripts.Messages.AliasChangedMsg obj)
        {
            _alias.text = obj.NewAlias;
        }

        public void ShowObjectInfo(IEntityContext context)
        {
            // Stored before anything else, because the name handlers use it for every later edit.
            _currentContext = context;
            NameInputField.text = context.Table.Name;
            
            if (context is ObjectContext ctx)
            {
                var catItem = CategoriesHolder.GetItem(((ObjectTable)ctx.Table).PrefabId);
                _alias.text = catItem.Name;
                
                if (catItem.Icon != null)
                {
                    // The icon is held as base64 image bytes, and an invalid string throws
                    // FormatException. LoadImage resizes the 2x2 placeholder to the real image
                    // size. Every call builds a new texture and sprite.
                    var iconBytes = Convert.FromBase64String(catItem.Icon);
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(iconBytes);
                    _iconImage.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    _iconImage.sprite = null;
                }
            }
            else
            {
                _alias.text = string.Empty;
            }
            
            // A context that is not a clip context shows as visible and hides the sharing
            // controls.
            var cctx = context as IEntityClipContext;
            SetVisibleState(cctx?.IsVisible ?? true);
            SetSharingContainerState(cctx);
            
            // For any other context type, the mode icon keeps whatever sprite it had before.
            if (context is PlacemarkContext)
            {
                modeTypeIcon.sprite = mode2DSprite;
            }
            else if (context is ObjectContext)
            {
                modeTypeIcon.sprite = mode3DSprite;
            }
            else if (context is TrackContext)
            {
                modeTypeIcon.sprite = trackSprite;
            }
        }

        private void SetSharingContainerState(IEntityClipContext ctx)
        {
            if (sharingContainer == null)
            {
                return;
            }
            
            // Only the clip owner sees the sharing controls.
            if (ctx != null && ctx.IsClipOwner)
            {
                sharingContainer.SetActive(true);
                // Setting isOn fires onValueChanged when the value differs. Loading an owned clip
                // can therefore raise OnShareChanged with no user action.
                SetShareStateValue(ctx.IsPrivate);
            }
            else
            {
                sharingContainer.SetActive(false);
            }
        }

        public void ShowObject3D()
        {
            // HideAll also fades out the whole panel, so Show must follow to make it visible
            // again.
            HideAll();
            objectPropView.gameObject.SetActive(true);
            mode3DView.gameObject.SetActive(true);
            this.Show();
        }

        public void ShowPlacemark()
        {
            HideAll();
            objectPropView.gameObject.SetActive(true);
            mode2DView.gameObject.SetActive(true);
            this.Show();
        }

        public void ShowTrack()
        {
            HideAll();
            trackPropView.gameObject.SetActive(true);
            this.Show();
        }

        public void HideAll()
        {
            // objectPropView is already a GameObject; .gameObject returns the same object.
            objectPropView.gameObject.SetActive(false);
            mode2DView.gameObject.SetActive(false);
            mode3DView.gameObject.SetActive(false);
            trackPropView.gameObject.SetActive(false);
            this.Hide();
        }

        public void Hide()
        {
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }

        public void Show()
        {
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }

        private void ToggleObjectVisible()
        {
            // Flips the cached flag rather than rereading the context, so it relies on
            // SetVisibleState having synced it.
            _isVisible = !_isVisible;
            visibleButton.image.sprite = _isVisible ? visibleSprite : invisibleSprite;
            
            IsVisibleOn?.Invoke(_isVisible);
        }
        
        private void SetShareStateValue(bool isPrivate)
        {
            if (_shareToggle != null)
            {
                _shareToggle.isOn = isPrivate;
            }
        }

        /// <summary>
        /// The toggle's on state means private, and the event carries the opposite. Turning the
        /// toggle on raises OnShareChanged(false).
        /// </summary>
        private void SetShareState(bool isPrivate)
        {
            OnShareChanged?.Invoke(!isPrivate);
        }

        private void SetVisibleState(bool isVisible)
        {
            // In the Event panel the button image is hidden and the method returns early, so
            // _isVisible keeps its old value. For any other panel type the image's enabled state
            // is left unchanged.
            switch (ExplorerPanelSwitcher.CurrentPanel)
            {
                case ExplorerPanelType.Clip:
                    visibleButton.image.enabled = true;
                    break;
                case ExplorerPanelType.Event:
                    visibleButton.image.enabled = false;
                    return;
            }

            _isVisible = isVisible;
            //overwrites sprite
            visibleButton.image.sprite = _isVisible ? visibleSprite : invisibleSprite;
        }

        /// <summary>
        /// Focus NameInputField when opening panel
        /// </summary>
        public void FocusNameField()
        {
            // StartCoroutine fails on an inactive GameObject, so the panel object must be active
            // when this is called.
            StartCoroutine(FocusNameFieldCoroutine());
        }

        private System.Collections.IEnumerator FocusNameFieldCoroutine()
        {
            // Wait one frame to ensure the panel is visible
            yield return null;
            
            // Clear current selection
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            
            // Wait another frame for the selection to clear
            yield return null;
            
            // Select the input field
            NameInputField.Select();
            
            // Activate the input field (this will focus it)
            NameInputField.ActivateInputField();
            
            // Wait one more frame for the input field to be fully activated
            yield return null;
            
            // Force update of the text and set caret to end
            NameInputField.ForceLabelUpdate();
            NameInputField.caretPosition = NameInputField.text.Length;
            NameInputField.selectionFocusPosition = NameInputField.text.Length;
            NameInputField.MoveTextEnd(false);
        }

        /// <summary>
        /// Sets the caret position to the end of the input field text
        /// </summary>
        public void SetCaretToEnd()
        {
            // Unlike FocusNameField, this only selects and activates the field when it is not
            // already focused.
            StartCoroutine(SetCaretToEndCoroutine());
        }

        private System.Collections.IEnumerator SetCaretToEndCoroutine()
        {
            // Wait one frame to ensure text is set
            yield return null;
            
            // Force update of the text
            NameInputField.ForceLabelUpdate();
            
            // Set caret position to the end of the text
            NameInputField.caretPosition = NameInputField.text.Length;
            NameInputField.selectionFocusPosition = NameInputField.text.Length;
            
            // Move text to end
            NameInputField.MoveTextEnd(false);
            
            // If the input field is not focused, activate it and set caret again
            if (!NameInputField.isFocused)
            {
                NameInputField.Select();
                NameInputField.ActivateInputField();
                
                // Wait another frame for activation
                yield return null;
                
                // The caret is set once more, one frame after activation, so it ends at the end of
                // the text.
                NameInputField.caretPosition = NameInputField.text.Length;
                NameInputField.MoveTextEnd(false);
            }
        }

    }
}
