/*
 * Lists an event's entities as rows instantiated from entityStringPrefab under container. Row
 * actions (click, double-click, delete, rename, right-click, track play toggle, drag reorder)
 * become events carrying the row's IEntityContext. Two dictionaries tie rows to contexts: one
 * keyed by table id and context type for updates from outside, and one keyed by row for callbacks
 * from the row. Selection flows one way: clicks and keyboard navigation only raise
 * OnEntityUISelected, and the highlight changes only when UpdateSelectionVisual is called. Init
 * must run before MoveNavigationSelection, because it creates the ListNavigationController,
 * defined below, which picks a neighbouring row and passes it to a selection callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.UI;

public class EventView : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject entityStringPrefab;
    [SerializeField] private Transform container;
    [SerializeField] private Button loadEntityButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private TextMeshProUGUI eventNameText;

    public event Action OnImportEntityButtonClicked;
    public event Action OnQuitButtonClicked;

    public event Action<IEntityContext> OnEntityUIDoubleClicked;
    public event Action<IEntityContext> OnEntityUIDeleted;
    public event Action<IEntityContext> OnEntityUISelected;
    public event Action<IEntityContext> OnEntityUIRightClicked;
    public event Action<IEntityContext, string> OnEntityNameChanged;
    public event Action<IEntityContext, int, int> OnUIDropped;
    public event Action<IEntityContext, bool> OnTrackActiveChanged;
    public event Action<ClipType> OnCreateClipButtonClicked;

    /// <summary>
    /// Null until Init builds it.
    /// </summary>
    private ListNavigationController<EntityStringInfo> _navigation;

    // Event mapping: EntityTable -> EntityStringInfo (for easy updates)
    // Two-Way mapping: Bidirectional relationship (faster lookup in both directions)
    readonly Dictionary<(int tableId, Type type), EntityStringInfo> _entityUIMap = new();
    /// <summary>
    /// Entries are added and removed together with _entityUIMap in CreateEntityUI,
    /// RemoveEntityUIList and Clear.
    /// </summary>
    readonly Dictionary<EntityStringInfo, IEntityContext> _uiToContext = new();

    public void Init()
    {
        loadEntityButton.onClick.AddListener(() => OnImportEntityButtonClicked?.Invoke());
        quitButton.onClick.AddListener(() => OnQuitButtonClicked?.Invoke());

        // Items come from container children in hierarchy order, so keyboard navigation follows
        // on-screen order even after drag reorders.
        _navigation = new ListNavigationController<EntityStringInfo>(
            getAllItems: () => GetUIItemsInOrder(),
            getCurrentHighlighted: () => FindCurrentHighlighted(),
            onSelect: (ui) => InvokeSelectionCallback(ui)
        );
    }

    IEnumerable<EntityStringInfo> GetUIItemsInOrder()
    {
        var items = new List<EntityStringInfo>();
        // Children without an EntityStringInfo are skipped, so other objects under the container
        // never become navigation targets.
        foreach (Transform child in container)
        {
            var entityInfo = child.GetComponent<EntityStringInfo>();
            if (entityInfo != null)
            {
                items.Add(entityInfo);
            }
        }
        return items;
    }

    public void BuildEventPanel(EventTable eventTable)
    {
        eventNameText.text = eventTable.Name;
    }

    public EntityStringInfo CreateEntityUI(IEntityContext entityContext)
    {
        // The new row is appended as the last child of container; its position changes later only
        // through RefreshOrderAndData or drag reordering.
        var entityUI = Instantiate(entityStringPrefab, container);
        var entityInfo = entityUI.GetComponent<EntityStringInfo>();
        entityInfo.InjectParent(this);

        // Tracks start with their play toggle matching Table.IsActive, and every other context
        // starts as tracked. Edit mode is off, and the visibility button is disabled right after.
        entityInfo.Init(entityContext,
            onClick: () => HandleSelected(entityInfo),
            onDoubleClicked: () => HandleDoubleClick(entityInfo),
            onDeleted: () => OnEntityUIDeleted?.Invoke(entityContext),
            onPlayButtonIsActive: (isActive) =>
            {
                // The play toggle is forwarded only for tracks; for other contexts it is ignored.
                if (entityContext is TrackContext track)
                    OnTrackActiveChanged?.Invoke(track, isActive);
            },
            onRightClick: () => OnEntityUIRightClicked?.Invoke(entityContext),
            editMode: false,
            isTracked: entityContext is TrackContext tc ? tc.Table.IsActive : true,
            isVisible: true,
            segmentType: SegmentType.None);

        entityInfo.DisableVisibilityButton();

        entityInfo.OnNameChangedExternally += (newName) =>
        {
            // An object renamed to exactly its catalogue item name, looked up by PrefabId, is sent
            // as an empty name. FormatEntityName shows an empty object name as that item name
            // again, so the default name is stored as empty.
            if (entityContext is ObjectContext objectContext)
            {
                var objectTable = objectContext.Table;
                string itemName = ObjectsBrowser.Scripts.View.CategoryItemsCache.CategoryItems[objectTable.PrefabId].ItemName;

                if (newName == itemName)
                {
                    newName = "";
                }
            }

            OnEntityNameChanged?.Invoke(entityContext, newName);
        };

        ConfigureDragAndDrop(entityUI, entityContext);

        // Register in both mappings
        _entityUIMap[(entityContext.Table.Id, entityContext.GetType())] = entityInfo;
        _uiToContext[entityInfo] = entityContext;

        return entityInfo;
    }

    void ConfigureDragAndDrop(GameObject entityUI, IEntityContext entityContext)
    {
        var reorderItem = entityUI.GetComponent<UIDragReorderItem>();
        if (reorderItem == null)
        {
            return;
        }

        // Enable drag for all entities within their group
        reorderItem.enabled = true;

        // Only drops inside the same parent are reported; a drop that ends under another parent
        // raises nothing here.
        reorderItem.OnItemDropped += (item, originalParent, currentParent, oldIndex, newIndex) =>
        {
            if (originalParent == currentParent)
            {
                OnUIDropped?.Invoke(entityContext, oldIndex, newIndex);
            }
        };
    }

    /// <summary>
    /// O(1) lookup using two-way mapping
    /// </summary>
    void HandleDoubleClick(EntityStringInfo entityInfo)
    {
        // Rows missing from the map, for example after Clear, raise nothing.
        if (_uiToContext.TryGetValue(entityInfo, out var entityContext))
        {
            OnEntityUIDoubleClicked?.Invoke(entityContext);
        }
    }

    void HandleSelected(EntityStringInfo entityInfo)
    {
        if (_uiToContext.TryGetValue(entityInfo, out var entityContext))
        {
            OnEntityUISelected?.Invoke(entityContext);
        }
    }

    /// <summary>
    /// O(N) lookup because contexts are removed pretty rarely so faster lookup isn't worth the performance cost of a three-way mapping
    /// </summary>
    public void RemoveEntityUIList(List<IEntityContext> entityContexts)
    {
        // Contexts with no registered row are skipped. For the others, both maps lose the entry
        // and the row object is destroyed.
        foreach (var entityContext in entityContexts)
        {
            var contextType = (entityContext.Table.Id, entityContext.GetType());
            if (_entityUIMap.TryGetValue(contextType, out var entityInfo))
            {
                _uiToContext.Remove(entityInfo);

                Destroy(entityInfo.gameObject);
                _entityUIMap.Remove(contextType);
            }
        }
    }

    /// <summary>
    /// Full rebuild: rows are recreated in the order of entities, so any previous highlight and
    /// other row state are lost.
    /// </summary>
    public void UpdateUI(EventTable eventTable, List<IEntityContext> entities)
    {
        Clear();
        BuildEventPanel(eventTable);

        foreach (var entity in entities)
        {
            CreateEntityUI(entity);
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the maps are emptied now, so callbacks
    /// from the old rows find no context.
    /// </summary>
    public void Clear()
    {
        foreach (Transform child in container)
        {
            Destroy(child.gameObject);
        }
        _entityUIMap.Clear();
        _uiToContext.Clear();
    }

    /// <summary>
    /// Updates visual highlight state without scrolling. Controller calls this directly.
    /// </summary>
    public void UpdateSelectionVisual(IEntityContext context, bool isSelected)
    {
        // Only this row changes; turning off the previous selection is left to the caller, passing
        // isSelected false. Scrolling happens only when selecting.
        var key = (context.Table.Id, context.GetType());
        if (!_entityUIMap.TryGetValue(key, out var entityInfo))
        {
            return;
        }

        entityInfo.SetHighlight(isSelected);

        if (isSelected)
        {
            TargetScroll.ScrollToMakeVisible(this, entityInfo.gameObject, scrollRect);
        }
    }

    EntityStringInfo FindCurrentHighlighted()
    {
        // Returns null when no row is highlighted, which makes MoveSelection start from an end of
        // the list.
        return _entityUIMap.Values.FirstOrDefault(ui => ui.IsHighlighted);
    }

    void InvokeSelectionCallback(EntityStringInfo ui)
    {
        if (_uiToContext.TryGetValue(ui, out var context))
        {
            OnEntityUISelected?.Invoke(context);
        }
    }

    public void MoveNavigationSelection(NavigationDirection direction)
    {
        _navigation.MoveSelection(direction);
    }

    /// <summary>
    /// Refreshes UI data and order without destroying GameObjects.
    /// This preserves visual state and avoids GC allocations.
    /// Used when entities are added/modified but UI objects should persist.
    /// </summary>
    public void RefreshOrderAndData(List<IEntityContext> allEntities, List<IEntityContext> changedContexts)
    {

        // Update existing UI GameObjects with fresh data
        foreach (var context in changedContexts)
        {
            // Changed contexts that have no row are not created here. Each _uiToContext entry is
            // replaced so later clicks carry the new context object.
            var contextType = (context.Table.Id, context.GetType());
            if (_entityUIMap.TryGetValue(contextType, out var existingUI))
            {
                existingUI.RefreshFromContext(context);
                _uiToContext[existingUI] = context;
            }
        }

        // Reorder GameObjects in hierarchy without creating/destroying objects
        for (int i = 0; i < allEntities.Count; i++)
        {
            var context = allEntities[i];
            var contextType = (context.Table.Id, context.GetType());

            if (_entityUIMap.TryGetValue(contextType, out var entityUI))
            {
                // Moving each row to index i in list order builds the final order front to back.
                // For example, rows A, B, C with order C, A, B become C, A, B after the first move
                // and stay there. Note that i counts every entity in allEntities, including ones
                // with no row.
                entityUI.transform.SetSiblingIndex(i);
            }
        }
    }
}

/// <summary>
/// Keeps no selection state of its own: each call re-reads the items and the highlighted item
/// through the supplied delegates. The chosen item is reported only through onSelect, and
/// highlighting is left to the caller.
/// </summary>
public class ListNavigationController<TItem> where TItem : MonoBehaviour
{
    readonly Func<IEnumerable<TItem>> _getAllItems;
    readonly Func<TItem> _getCurrentHighlighted;
    readonly Action<TItem> _onSelect;
    readonly bool _wrapAround;

    public ListNavigationController(
        Func<IEnumerable<TItem>> getAllItems,
        Func<TItem> getCurrentHighlighted,
        Action<TItem> onSelect,
        bool wrapAround = false)
    {
        _getAllItems = getAllItems;
        _getCurrentHighlighted = getCurrentHighlighted;
        _onSelect = onSelect;
        _wrapAround = wrapAround;
    }

    public void MoveSelection(NavigationDirection direction)
    {
        // One snapshot serves both the count check and IndexOf for this move.
        var items = new List<TItem>(_getAllItems());
        if (items.Count == 0)
        {
            return;
        }

        var current = _getCurrentHighlighted();
        // A highlighted item that is not in the list counts as no selection.
        int currentIndex = current != null ? items.IndexOf(current) : -1;

        if (currentIndex == -1)
        {
            // No current selection, start from appropriate end
            currentIndex = direction == NavigationDirection.Next ? -1 : items.Count;
        }

        int newIndex = currentIndex + (int)direction;

        // Handle boundaries
        if (_wrapAround)
        {
            // With wrapping, moving past the last item selects the first, and moving before the
            // first selects the last.
            if (newIndex < 0) newIndex = items.Count - 1;
            else if (newIndex >= items.Count) newIndex = 0;
        }
        else
        {
            // Without wrapping, a move past either end clamps back to the current index, so the
            // check below selects nothing. For example, with the last of three highlighted (index
            // 2), a move to 3 clamps to 2.
            newIndex = Mathf.Clamp(newIndex, 0, items.Count - 1);
        }

        // Only select if index changed
        if (newIndex != currentIndex && newIndex >= 0 && newIndex < items.Count)
        {
            _onSelect(items[newIndex]);
        }
    }

    // Optional convenience methods
    public void MoveNext() => MoveSelection(NavigationDirection.Next);
    public void MovePrevious() => MoveSelection(NavigationDirection.Previous);

    /// <summary>
    /// Each select helper re-reads the items, and does nothing for an empty list or an out-of-range
    /// index.
    /// </summary>
    public void SelectFirst()
    {
        var items = new List<TItem>(_getAllItems());
        if (items.Count > 0)
        {
            _onSelect(items[0]);
        }
    }

    public void SelectLast()
    {
        var items = new List<TItem>(_getAllItems());
        if (items.Count > 0)
        {
            _onSelect(items[items.Count - 1]);
        }
    }

    public void SelectIndex(int index)
    {
        var items = new List<TItem>(_getAllItems());
        if (index >= 0 && index < items.Count)
        {
            _onSelect(items[index]);
        }
    }

    public int GetCurrentIndex()
    {
        var items = new List<TItem>(_getAllItems());
        var current = _getCurrentHighlighted();
        // Returns -1 when nothing is highlighted or the highlighted item is not in the list.
        return current != null ? items.IndexOf(current) : -1;
    }

    public int GetItemsCount()
    {
        var items = new List<TItem>(_getAllItems());
        return items.Count;
    }
}
