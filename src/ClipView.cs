/*
 * Mirrors an open clip in rows: one per key under the keys container, one per remaining entity
 * under the entities container, both found through a map keyed by table Id and context type, and
 * one per version. Clicks, drags, the name field, the toggle and the buttons become this class's
 * events and change no clip data here; changes come back through the public methods, which look
 * rows up in that map and create, move, refresh or destroy them. PrepareNewClipPanel rebuilds
 * everything, so the other methods find rows only after it has run for the clip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The clip panel: the clip's name, its keys (start, breaking and finish points) and its other
/// entities in two lists that rows are dragged between, the version view of its type with the
/// saved versions, and the compute, play, save-version, flashlight and quit controls.
/// </summary>
public class ClipView : MonoBehaviour
{
    [SerializeField] private CirclingAroundView circlingAroundView;
    [SerializeField] private PointToPointView pointToPointView;
    [SerializeField] private TrackFollowingView trackFollowingView;
    [SerializeField] private EditableText clipNameText;
    [SerializeField] private Transform keysContainer;
    [SerializeField] private Transform entitiesContainer;
    [SerializeField] private GameObject entityStringPrefab;
    [SerializeField] private Transform versionsContainer;
    [SerializeField] private GameObject versionStringPrefab;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Toggle flashlightToggle;
    [SerializeField] private Button saveVersionButton;
    [SerializeField] private Button computeButton;
    [SerializeField] private Button computeAndPlayButton;
    [SerializeField] private Button quitButton;

    public CirclingAroundView CirclingAroundView => circlingAroundView;
    public PointToPointView PointToPointView => pointToPointView;
    public TrackFollowingView TrackFollowingView => trackFollowingView;

    public event Action<IEntityContext, string> OnEntityNameChanged;
    public event Action<IEntityClipContext> OnEntityUISelected;
    public event Action<IEntityContext> OnEntityUIDoubleClicked;
    public event Action<IEntityClipContext, int, int> OnEntityUIDropped;
    public event Action<IKeyContext, int> OnEntityUIDroppedToKeys;
    public event Action<IKeyContext, int, int> OnKeyUIDropped;
    public event Action<IKeyContext, int> OnKeyUIDroppedToEntities;
    public event Action<IVersionContext> OnVersionUIClicked;
    public event Action<IVersionContext> OnVersionUIDeleted;
    public event Action OnVersionViewEdited;
    public event Action OnSaveVersionButtonClicked;
    public event Action OnComputeButtonClicked;
    public event Action OnComputeAndPlayButtonClicked;
    public event Action OnQuitButtonClicked;
    public event Action<string> OnClipNameChanged;
    public event Action<IEntityClipContext, bool> OnEntityVisibilityChanged;
    public event Action<bool> OnFlashlightChanged;
    public event Action<IEntityClipContext, bool> OnEntityTrackActiveChanged;

    /// <summary>
    /// Id and type together form the key, so a placemark and a track that both have Id 5 still get
    /// separate rows.
    /// </summary>
    private readonly Dictionary<(int, Type), EntityStringInfo> _rows = new();
    private readonly Dictionary<IVersionContext, VersionStringInfo> _versionRows = new();
    private ListNavigationController<EntityStringInfo> _navigation;

    private void Awake()
    {
        circlingAroundView.OnEdited += () => OnVersionViewEdited?.Invoke();
        trackFollowingView.OnEdited += () => OnVersionViewEdited?.Invoke();
        pointToPointView.OnEdited += () => OnVersionViewEdited?.Invoke();
        clipNameText.OnNameChanged += name => OnClipNameChanged?.Invoke(name);
        clipNameText.OnDoubleClick += () => clipNameText.StartEditing();
        flashlightToggle.onValueChanged.AddListener(isOn => OnFlashlightChanged?.Invoke(isOn));
        saveVersionButton.onClick.AddListener(() => OnSaveVersionButtonClicked?.Invoke());
        computeButton.onClick.AddListener(() => OnComputeButtonClicked?.Invoke());
        computeAndPlayButton.onClick.AddListener(() => OnComputeAndPlayButtonClicked?.Invoke());
        quitButton.onClick.AddListener(() => OnQuitButtonClicked?.Invoke());

        // List navigation walks the keys list and then the entities list in on-screen order,
        // starting from the highlighted row; choosing a row goes out as OnEntityUISelected, just
        // like a click.
        _navigation = new ListNavigationController<EntityStringInfo>(
            getAllItems: () => RowsInOrder(),
            getCurrentHighlighted: () => _rows.Values.FirstOrDefault(r => r.IsHighlighted),
            onSelect: row => OnEntityUISelected?.Invoke((IEntityClipContext)row.Context));
    }

    public void PrepareNewClipPanel(ClipContext context, bool isNewClip)
    {
        // Rows and maps are rebuilt from scratch on each call, so highlights on the old rows are
        // lost.
        Clear(keysContainer);
        Clear(entitiesContainer);
        Clear(versionsContainer);
        _rows.Clear();
        _versionRows.Clear();

        clipNameText.SetText(context.Table.Name);
        foreach (var key in context.Keys)
        {
            CreateRow(key, keysContainer);
        }
        // An entity that is also a key gets only its row in the keys list.
        foreach (var entity in context.Entities.Where(e => !context.Keys.Contains(e)))
        {
            CreateRow(entity, entitiesContainer);
        }
        foreach (var version in context.Versions)
        {
            CreateVersionUI(version);
        }
        ShowVersionView(context.Type);
    }

    public void SetVersionView(IVersionContext version)
    {
        // Any version that is neither circling nor track following shows the point-to-point view.
        ShowVersionView(version switch
        {
            CirclingAroundContext => ClipType.CirclingAround,
            TrackFollowingContext => ClipType.TrackFollowing,
            _ => ClipType.PointToPoint
        });
    }

    public void RefreshAfterSorting(List<IEntityClipContext> entities, List<IKeyContext> keys)
    {
        // Existing rows are reparented into the sorted order; none are made or destroyed here, and
        // an entity that is a key stays in the keys list.
        Place(keys, keysContainer);
        Place(entities.Where(e => !keys.Contains(e)), entitiesContainer);
        // Runs after placing, since Refresh shows a segment type only for rows now under the keys
        // container.
        RefreshAllEntitiesUI();
    }

    public void RefreshEntitiesUI(List<IEntityContext> contexts)
    {
        foreach (var context in contexts)
        {
            if (_rows.TryGetValue(Key(context), out var row))
            {
                Refresh(row, (IEntityClipContext)context);
            }
        }
    }

    public void RefreshAllEntitiesUI()
    {
        foreach (var row in _rows.Values)
        {
            Refresh(row, (IEntityClipContext)row.Context);
        }
    }

    public void AddEntityUI(IEntityClipContext entity)
    {
        // A second call for the same entity leaves its row alone.
        if (!_rows.ContainsKey(Key(entity)))
        {
            CreateRow(entity, entitiesContainer);
        }
    }

    public void RemoveEntityUI(IEntityClipContext entity)
    {
        // An entity with no row is ignored.
        if (_rows.Remove(Key(entity), out var row))
        {
            Destroy(row.gameObject);
        }
    }

    public void MoveEntityToKeys(IKeyContext key, IKeyContext keyUI, int index) => Move(keyUI, keysContainer, index);

    public void MoveKeyToEntities(IKeyContext key, IKeyContext keyUI, int index) => Move(keyUI, entitiesContainer, index);

    public void UpdateEntityVisibility(IEntityClipContext entity, bool isVisible)
    {
        if (_rows.TryGetValue(Key(entity), out var row))
        {
            row.SetVisibility(isVisible);
        }
    }

    public void UpdateEntityPrivateState(IEntityClipContext entity)
    {
        if (_rows.TryGetValue(Key(entity), out var row))
        {
            row.SetPrivate(entity.IsPrivate);
        }
    }

    public void UpdateSelectionVisual(IEntityContext context, bool isSelected)
    {
        if (_rows.TryGetValue(Key(context), out var row))
        {
            row.SetHighlight(isSelected);
            // Only selecting scrolls the list; deselecting leaves the scroll where it is.
            if (isSelected)
            {
                TargetScroll.ScrollToMakeVisible(this, row.gameObject, scrollRect);
            }
        }
    }

    public void MoveNavigationSelection(NavigationDirection direction) => _navigation.MoveSelection(direction);

    public void UpdateClipName(string name) => clipNameText.SetText(name);

    /// <summary>
    /// Sets the flashlight toggle and reports the mode even when the toggle already showed it.
    /// </summary>
    public void OnFlashlightToggleChanged(bool isActive)
    {
        // Setting without notify and then raising the event by hand gives exactly one
        // OnFlashlightChanged, whether or not the value changed.
        flashlightToggle.SetIsOnWithoutNotify(isActive);
        OnFlashlightChanged?.Invoke(isActive);
    }

    /// <summary>
    /// Going through isOn fires the toggle's listener, which raises OnFlashlightChanged; the value
    /// always flips, so the event always fires.
    /// </summary>
    public void ToggleFlashlight() => flashlightToggle.isOn = !flashlightToggle.isOn;

    public void CreateVersionUI(IVersionContext version)
    {
        var row = Instantiate(versionStringPrefab, versionsContainer).GetComponent<VersionStringInfo>();
        // Params is read once here, so the row shows the settings as they were when it was made.
        row.Init(version.Table, version.Params, () => OnVersionUIClicked?.Invoke(version), () => OnVersionUIDeleted?.Invoke(version));
        _versionRows[version] = row;
    }

    /// <summary>
    /// Also shows each row's order, which saving numbers after the row is made.
    /// </summary>
    public void HighlightVersion(IVersionContext version)
    {
        foreach (var (each, row) in _versionRows)
        {
            row.UpdateOrder();
            // Passing null highlights no row, which is how ClearHighlightedVersion works.
            row.SetHighlight(each == version);
        }
    }

    public void ClearHighlightedVersion() => HighlightVersion(null);

    public void RemoveVersionUI(IVersionContext version)
    {
        // A version with no row is ignored.
        if (_versionRows.Remove(version, out var row))
        {
            Destroy(row.gameObject);
        }
    }

    private void ShowVersionView(ClipType type)
    {
        circlingAroundView.gameObject.SetActive(type == ClipType.CirclingAround);
        trackFollowingView.gameObject.SetActive(type == ClipType.TrackFollowing);
        // Points clips share the point-to-point view.
        pointToPointView.gameObject.SetActive(type == ClipType.PointToPoint || type == ClipType.Points);
    }

    private void CreateRow(IEntityClipContext context, Transform container)
    {
        var row = Instantiate(entityStringPrefab, container).GetComponent<EntityStringInfo>();
        row.InjectParent(this);
        // The callbacks read row.Context when they run rather than the context captured here, so
        // they report whatever context the row holds at that moment.
        row.Init(context,
            onClick: () => OnEntityUISelected?.Invoke((IEntityClipContext)row.Context),
            onDoubleClicked: () => OnEntityUIDoubleClicked?.Invoke(row.Context),
            onDeleted: null,
            onPlayButtonIsActive: isActive => OnEntityTrackActiveChanged?.Invoke((IEntityClipContext)row.Context, isActive),
            onRightClick: null,
            editMode: false,
            isTracked: context is TrackContext track && track.IsActiveInClip,
            isVisible: context.IsVisible,
            segmentType: context is IKeyContext key ? key.SegmentType : SegmentType.None);
        row.OnNameChangedExternally += name => OnEntityNameChanged?.Invoke(row.Context, name);
        row.OnVisibilityChanged += isVisible => OnEntityVisibilityChanged?.Invoke((IEntityClipContext)row.Context, isVisible);
        row.SetPrivate(context.IsPrivate);

        var reorder = row.GetComponent<UIDragReorderItem>();
        if (reorder != null)
        {
            // Every drop is routed through HandleDropped along with both containers, so moves
            // within a list and between lists are told apart there.
            reorder.OnItemDropped += (item, from, to, oldIndex, newIndex) => HandleDropped(row, from, to, oldIndex, newIndex);
        }
        _rows[Key(context)] = row;
    }

    private void HandleDropped(EntityStringInfo row, Transform from, Transform to, int oldIndex, int newIndex)
    {
        var context = (IEntityClipContext)row.Context;
        // Same container means a reorder within keys or within entities, reported with both
        // indices.
        if (from == to)
        {
            if (to == keysContainer) OnKeyUIDropped?.Invoke((IKeyContext)context, oldIndex, newIndex);
            else OnEntityUIDropped?.Invoke(context, oldIndex, newIndex);
        }
        else if (to == keysContainer && context is IKeyContext key)
        {
            // Crossing lists in either direction is reported only for contexts that implement
            // IKeyContext.
            OnEntityUIDroppedToKeys?.Invoke(key, newIndex);
        }
        else if (to == entitiesContainer && context is IKeyContext fromKeys)
        {
            OnKeyUIDroppedToEntities?.Invoke(fromKeys, newIndex);
        }
        else
        {
            // Only points can be keys: the row goes back where it was.
            row.transform.SetParent(from, false);
            // The sibling index is set after reparenting, since it counts within the new parent.
            row.transform.SetSiblingIndex(oldIndex);
        }
    }

    private void Refresh(EntityStringInfo row, IEntityClipContext context)
    {
        row.RefreshFromContext(context);
        row.SetVisibility(context.IsVisible);
        row.SetPrivate(context.IsPrivate);
        // A key whose row sits in the entities list shows no segment type, so what is shown
        // follows the list, not the context's type.
        row.SetSegmentType(context is IKeyContext key && row.transform.parent == keysContainer ? key.SegmentType : SegmentType.None);
        if (context is TrackContext track)
        {
            // Only tracks carry the play-button state.
            row.SetTrackActive(track.IsActiveInClip);
        }
    }

    private void Move(IEntityContext context, Transform container, int index)
    {
        if (_rows.TryGetValue(Key(context), out var row))
        {
            row.transform.SetParent(container, false);
            // After reparenting, the row is itself one of the children, so childCount − 1 is the
            // last valid index; index 7 with four children lands at 3.
            row.transform.SetSiblingIndex(Mathf.Clamp(index, 0, container.childCount - 1));
        }
    }

    private void Place(IEnumerable<IEntityClipContext> contexts, Transform container)
    {
        // Contexts without a row are skipped without using up an index, so the placed rows stay
        // contiguous from 0.
        int index = 0;
        foreach (var context in contexts)
        {
            if (_rows.TryGetValue(Key(context), out var row))
            {
                row.transform.SetParent(container, false);
                row.transform.SetSiblingIndex(index++);
            }
        }
    }

    /// <summary>
    /// Keys first, then entities, each in on-screen order; ToList takes a snapshot, so later moves
    /// do not change a list already returned.
    /// </summary>
    private IEnumerable<EntityStringInfo> RowsInOrder() =>
        keysContainer.Cast<Transform>().Concat(entitiesContainer.Cast<Transform>())
            .Select(t => t.GetComponent<EntityStringInfo>()).Where(r => r != null).ToList();

    private static void Clear(Transform container)
    {
        // Destroy is deferred to the end of the frame, so iterating the children while destroying
        // them skips none.
        foreach (Transform child in container)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Lookups use the context's runtime type, so a context finds its row again only while both its
    /// Id and its class stay the same.
    /// </summary>
    private static (int, Type) Key(IEntityContext context) => (context.Table.Id, context.GetType());
}
