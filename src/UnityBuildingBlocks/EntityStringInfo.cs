/*
 * Binds one entity row to the callbacks passed into Init and to its toggles and name field. Clicks
 * are routed by button and click count: a right click, a double click, or a single click that also
 * reaches the name text. Renames pass through HandleNameChanged before OnNameChangedExternally is
 * raised, and the shown name comes from DisplayName.
 */
using System;
using ObjectsBrowser.Scripts.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityBuildingBlocks
{
    /// <summary>
    /// The row of an entity in the event or clip panel: a click selects it, a double click opens
    /// it, a second click after a pause (the name's slow double click) renames it; the toggles
    /// switch a track's activity and an entity's visibility.
    /// </summary>
    public class EntityStringInfo : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private EditableText nameText;
        [SerializeField] private Toggle activeToggle;
        [SerializeField] private Toggle visibilityToggle;
        [SerializeField] private Button deleteButton;
        [SerializeField] private TMPro.TMP_Text segmentText;
        [SerializeField] private GameObject highlight;
        [SerializeField] private GameObject privateMark;

        public event Action<string> OnNameChangedExternally;
        public event Action<bool> OnVisibilityChanged;

        public bool IsHighlighted { get; private set; }
        public IEntityContext Context { get; private set; }

        private Action _onClick;
        private Action _onDoubleClicked;
        private Action _onRightClick;

        public void InjectParent(MonoBehaviour parent)
        {
        }

        public void Init(IEntityContext context, Action onClick, Action onDoubleClicked, Action onDeleted,
            Action<bool> onPlayButtonIsActive, Action onRightClick, bool editMode, bool isTracked, bool isVisible,
            SegmentType segmentType)
        {
            _onClick = onClick;
            _onDoubleClicked = onDoubleClicked;
            _onRightClick = onRightClick;

            // The current Context's name is read when the double click happens, so a
            // RefreshFromContext in between is respected.
            nameText.OnDoubleClick += () => nameText.StartEditing(Context.Table.Name);
            nameText.OnNameChanged += HandleNameChanged;
            deleteButton.onClick.AddListener(() => onDeleted?.Invoke());
            activeToggle.onValueChanged.AddListener(isOn => onPlayButtonIsActive?.Invoke(isOn));
            visibilityToggle.onValueChanged.AddListener(isOn => OnVisibilityChanged?.Invoke(isOn));

            activeToggle.gameObject.SetActive(context is TrackContext);
            // SetIsOnWithoutNotify sets the initial states without firing the callbacks just
            // added.
            activeToggle.SetIsOnWithoutNotify(isTracked);
            visibilityToggle.SetIsOnWithoutNotify(isVisible);
            // Sets Context, which the name handlers read later.
            RefreshFromContext(context);
            SetSegmentType(segmentType);
            SetHighlight(false);
            SetPrivate(false);

            // In edit mode renaming starts at once, with the current name as the text.
            if (editMode)
            {
                nameText.StartEditing(context.Table.Name);
            }
        }

        public void DisableVisibilityButton() => visibilityToggle.gameObject.SetActive(false);

        public void RefreshFromContext(IEntityContext context)
        {
            Context = context;
            nameText.SetText(DisplayName(context));
            if (context is TrackContext track)
            {
                // Here the toggle follows the track row's IsActive, not the isTracked value given
                // to Init.
                activeToggle.SetIsOnWithoutNotify(track.Table.IsActive);
            }
        }

        public void SetVisibility(bool isVisible) => visibilityToggle.SetIsOnWithoutNotify(isVisible);

        public void SetTrackActive(bool isActive) => activeToggle.SetIsOnWithoutNotify(isActive);

        /// <summary>
        /// None clears the label; other values show the enum name, for example StartPoint.
        /// </summary>
        public void SetSegmentType(SegmentType segmentType) =>
            segmentText.text = segmentType == SegmentType.None ? "" : segmentType.ToString();

        public void SetPrivate(bool isPrivate) => privateMark.SetActive(isPrivate);

        public void SetHighlight(bool isHighlighted)
        {
            IsHighlighted = isHighlighted;
            highlight.SetActive(isHighlighted);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                _onRightClick?.Invoke();
                return;
            }
            // From the second click on, the row is opened and the name text does not get this
            // click.
            if (eventData.clickCount >= 2)
            {
                _onDoubleClicked?.Invoke();
                return;
            }
            // A single click selects the row and is then passed on to the name text; its
            // OnDoubleClick, subscribed in Init, starts editing.
            _onClick?.Invoke();
            nameText.OnPointerClick(eventData);
        }

        // An empty name keeps the old one.
        private void HandleNameChanged(string newName)
        {
            // The name is trimmed first, so blank input counts as empty. For example, " Track 1 "
            // against the name Track 1 restores the shown name and raises nothing.
            newName = newName?.Trim();
            if (string.IsNullOrEmpty(newName) || newName == Context.Table.Name)
            {
                nameText.SetText(DisplayName(Context));
                return;
            }
            // Only the shown text and the event change here; Context.Table.Name is left for
            // subscribers to update.
            nameText.SetText(newName);
            OnNameChangedExternally?.Invoke(newName);
        }

        // A 3D object without a name of its own shows its catalogue item's name, once the catalogue is loaded.
        private static string DisplayName(IEntityContext context) =>
            context.Table is ObjectTable table && string.IsNullOrEmpty(table.Name)
                && CategoryItemsCache.CategoryItems.TryGetValue(table.PrefabId, out var item)
                ? item.ItemName
                : context.Table.Name;
    }
}
