/*
 * Manages one clip being edited. View callbacks become changes to the ClipContext, the key list of
 * start, breaking and finish points is kept in a consistent order, and events are raised so other
 * consumers redraw. SetProcessingResolver must be called before Open, because Open calls the
 * resolver. Open must run before the handlers, since most of them read _context. Compute and
 * ComputeAndPlay share a one-slot semaphore, so a request that overlaps a running one is dropped
 * rather than queued. Most edits clear the current version, and saving reuses a stored version
 * whose Params match the panel. The flashlight mode is remembered and restored around recording,
 * timeline hover and playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MVC.Models.Builders;
using MVC.Entity;

/// <summary>
/// Acts as an entity source, publishing changed entities with itself as sender. It also consumes
/// changes from other sources through ApplyEntitiesContextChange, and draws selection state for the
/// SelectionManager.
/// </summary>
public class ClipController : IEntityContextSource, IEntityContextConsumer, ISelectionVisualConsumer
{
    private ClipView _view;
    private ClipContext _context;
    private ClipVersionController _versionController;
    private EventController _eventController;
    /// <summary>
    /// Maps a clip type to the processing that computes it. Set by SetProcessingResolver and read
    /// once per Open.
    /// </summary>
    private Func<ClipType, ClipProcessing> _processingResolver;
    private ProcessingSettingsContainer _settingsContainer;
    private EntityUploadProvider _entityUploadProvider;
    private ClipboardService _clipboardService;
    private ContextDataSaver _contextDataSaver;
    private EntityCreatorFactory _entityCreatorFactory;


    /// <summary>
    /// Written by the constructor's OnClipProcessingChanged handler whenever Open publishes a
    /// processing. Compute and ComputeAndPlay call RecalculateProcessing on it.
    /// </summary>
    public ClipProcessing CurrentClipProcessing;

    public event Action<ClipContext> OnClipOpened;
    public event Action<bool> OnFlashlightChanged;
    public event Action<ClipProcessing> OnClipProcessingChanged;
    public event Action OnQuitButtonClicked;
    public event Action OnClipDataChanged;
    public event Action OnNewEntityAdded;
    public event Action OnKeyPanelChanged;
    public event Action<IVersionContext> OnCurrentVersionChanged;
    public event Action<IEntityContext> OnEntityDeleted;
    public event Action<IEntityContext> OnEntityUISelected;
    public event Action<IEntityContext> OnEntityUIClicked;
    public event Action OnComputeIsComplited;
    public event Action OnComputeAndPlayIsComplited;
    /// <summary>
    /// A settable delegate rather than an event because the source interface requires it. The
    /// constructor attaches a handler, so everything this controller publishes also refreshes its
    /// own entity rows.
    /// </summary>
    public Action<List<IEntityContext>, IEntityContextSource> OnEntitiesContextChanged { get; set; }

    public bool IsConsumerOpened => ExplorerPanelSwitcher.CurrentPanel == ExplorerPanelType.Clip;
    public ClipContext GetContext => _context;

    public SelectionManager SelectionManager { get; set; }


    /// <summary>
    /// Holds the flashlight mode captured when recording, hover or playback forces the flashlight
    /// off, so it can be restored when that ends.
    /// </summary>
    private bool _flashLightState = false;
    /// <summary>
    /// Capacity of one. Compute and ComputeAndPlay try it with a zero timeout, so a second request
    /// returns at once while one is running.
    /// </summary>
    private System.Threading.SemaphoreSlim _computeLock = new System.Threading.SemaphoreSlim(1, 1);
    /// <summary>
    /// Set from Open's isNewClip argument. Gates default naming in SetDefaultName.
    /// </summary>
    private bool _isCurrentClipNew = false;
    /// <summary>
    /// Becomes true after the first valid compute. Quit saves a version only when it is set, and
    /// SetDefaultName stops renaming once it is set.
    /// </summary>
    private bool _isFirstComputeComplete = false;

    public ClipController(
        EventController eventController,
        ClipView clipView,
        ProcessingSettingsContainer settingsContainer,
        EntityUploadProvider entityUploadProvider,
        TrackBuilder trackBuilder,
        ClipboardService clipboardService,
        ContextDataSaver contextDataSaver,
        RecorderController recorderController,
        TimelineHoverDetector timelineHoverDetector,
        VideoPlayer videoPlayer,
        EntityCreatorFactory entityCreatorFactory
    )
    {
        _eventController = eventController;
        _view = clipView;
        _settingsContainer = settingsContainer;
        _entityUploadProvider = entityUploadProvider;
        _clipboardService = clipboardService;
        _contextDataSaver = contextDataSaver;
        _entityCreatorFactory = entityCreatorFactory;

        // The version controller shares the same view and settings, so it can read and fill the
        // version panel directly.
        _versionController = new ClipVersionController(_view, _settingsContainer, trackBuilder);

        _view.OnEntityNameChanged += HandleEntityNameChanged;
        _view.OnEntityUISelected += HandleSelected;
        _view.OnEntityUIDoubleClicked += (IEntityContext s) => OnEntityUIClicked?.Invoke(s);
        _view.OnEntityUIDropped += HandleEntityUIDropped;
        _view.OnEntityUIDroppedToKeys += HandleEntityUIDroppedToKeys;

        _view.OnKeyUIDropped += OnKeyUIDropped;
        _view.OnKeyUIDroppedToEntities += OnKeyUIDroppedToEntities;

        // These async lambdas run as fire-and-forget handlers. The view does not wait for the save
        // or compute to finish.
        _view.OnVersionUIClicked += async (IVersionContext version) => await OnVersionClicked(version);
        _view.OnVersionUIDeleted += RemoveVersion;
        _view.OnVersionViewEdited += OnVersionChanged;

        _view.OnSaveVersionButtonClicked += async () => await SaveCurrentVersion();
        _view.OnComputeButtonClicked += async () => await Compute();
        _view.OnComputeAndPlayButtonClicked += async () => await ComputeAndPlay();
        _view.OnQuitButtonClicked += async () => await Quit();
        _view.OnClipNameChanged += HandleClipNameChanged;
        _view.OnEntityVisibilityChanged += HandleEntityVisibilityChanged;
        _view.OnFlashlightChanged += OnFlashlightChangedFromView;
        _view.OnEntityTrackActiveChanged += HandleEntityTrackActiveChanged;

        OnEntitiesContextChanged += (List<IEntityContext> contexts, IEntityContextSource _) =>
        {
            _view.RefreshEntitiesUI(contexts);
        };

        // Keeps CurrentClipProcessing in step with every processing that Open publishes.
        OnClipProcessingChanged += (ClipProcessing processing) =>
            {
                CurrentClipProcessing = processing;
            };

        // Recording start saves the flashlight mode and turns it off. Recording stop restores it,
        // then reselects the current version with a recompute.
        recorderController.OnRecordingEnable += (enabled) =>
        {
            if (_context == null) return;
            if (enabled)
            {
                _flashLightState = _context.IsFlashlightMode;
                EnableFlashlight(false);
            }
            else
            {
                EnableFlashlight(_flashLightState);
                SelectVersion(_context.CurrentVersion, true, false);
            }
        };

        timelineHoverDetector.OnHoverChanged += (isEntered) =>
        {
            if (_context == null) return;
            if (isEntered)
            {
                _flashLightState = _context.IsFlashlightMode;
                EnableFlashlight(false);
            }
            else
            {
                EnableFlashlight(_flashLightState);

            }
        };

        videoPlayer.OnPlaybackEnabled += (isEnabled) =>
        {
            if (_context == null) return;
            if (isEnabled)
            {
                // While the timeline is hovered, the hover handler has already saved the mode.
                // Skipping the save here keeps that value instead of overwriting it with the
                // forced-off state.
                if (!timelineHoverDetector.IsHovered)
                    _flashLightState = _context.IsFlashlightMode;

                EnableFlashlight(false);
            }
            else
            {
                EnableFlashlight(_flashLightState);
            }
        };

    }

    /// <summary>
    /// Only moves the view's toggle. The context's IsFlashlightMode is written in
    /// OnFlashlightChangedFromView when the view reports a change.
    /// </summary>
    private void EnableFlashlight(bool isActive = true)
    {
        _view.OnFlashlightToggleChanged(isActive);
    }


    private void OnFlashlightChangedFromView(bool isActive)
    {
        _context.IsFlashlightMode = isActive;
        OnFlashlightChanged?.Invoke(isActive);
    }

    /// <summary>
    /// A silent run skips panel preparation, new-clip state and the flashlight. It opens the last
    /// version and then computes and plays.
    /// </summary>
    public async Task Open(ClipContext context, bool isNewClip = false, bool isSilentRun = false)
    {
        _context = context;

        var processing = _processingResolver(_context.Type);

        if (isSilentRun)
        {
            OnClipProcessingChanged?.Invoke(processing);

            OnClipOpened?.Invoke(_context);
            // OpenExistClipVersion selects a version with compute, which takes _computeLock.
            OpenExistClipVersion();

            // Both computes use the zero-timeout lock. If the compute started by the version
            // selection still holds it after the 500 ms delay, ComputeAndPlay returns without
            // playing.
            await Task.Delay(500);

            await ComputeAndPlay();

            return;
        }

        // The first-compute flag is reset only for a new clip. SetDefaultName can then name it
        // once, after its first valid compute.
        _isCurrentClipNew = isNewClip;
        if (_isCurrentClipNew)
            _isFirstComputeComplete = false;

        if (_isCurrentClipNew)
        {
            // Only a new clip gets initial track activity and visibility. A reopened clip keeps
            // the states stored on its entities.
            ApplyStatesFromEvent(_context);
        }

        OnClipProcessingChanged?.Invoke(processing);

        _view.PrepareNewClipPanel(_context, _isCurrentClipNew);
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);

        OnClipOpened?.Invoke(_context);

        // With saved versions, the last one is selected and computed. Otherwise a default version
        // is only shown in the panel; it is neither added to the context nor made current.
        if (_context.Versions.Count > 0)
        {
            OpenExistClipVersion();
        }
        else
        {
            var newVersion = _versionController.CreateDefaultVersion(_context.Type);
            _versionController.UpdateInitVersionPanel(newVersion);
            _view.SetVersionView(newVersion);
        }

        EnableFlashlight(true);
    }

    /// <summary>
    /// Prefers the version whose table Id equals the clip's LastVersionId and falls back to the
    /// last in the list. For example, with version Ids [4, 7, 9], LastVersionId 7 picks 7, while 12
    /// or no value picks 9.
    /// </summary>
    private void OpenExistClipVersion()
    {
        IVersionContext lastVersion = null;

        var table = _context.Table;

        if (table.LastVersionId.HasValue)
        {
            lastVersion = _context.Versions.FirstOrDefault(v => v.Table.Id == table.LastVersionId.Value);
        }

        if (lastVersion == null && _context.Versions.Count > 0)
        {
            lastVersion = _context.Versions[_context.Versions.Count - 1];
        }

        if (lastVersion != null)
        {
            // isFirstOpening is true here and is passed through to RecalculateProcessing.
            SelectVersion(lastVersion, true, true);
        }
    }

    /// <summary>
    /// The panel state is stored without recomputing, and only once a compute has succeeded, so a
    /// clip that never computed validly leaves its versions unchanged.
    /// </summary>
    private async Task Quit()
    {
        if (_isFirstComputeComplete)
            await SaveCurrentVersion(false);

        OnQuitButtonClicked?.Invoke();
    }

    /// <summary>
    /// Builds a version from the current panel values. If a stored version's Params compare equal
    /// with ==, that version is selected instead, so no duplicate is stored or persisted.
    /// </summary>
    public async Task SaveCurrentVersion(bool withCompute = true)
    {
        IVersionContext version = _versionController.GetNewVersionPrint(_context.Type);

        IVersionContext equalVersion = _context.Versions.FirstOrDefault(v => v.Params == version.Params);

        if (equalVersion != null)
        {
            // Selection is done without compute, so the optional compute below runs only once.
            SelectVersion(equalVersion, false);
            if (withCompute) await Compute();
            return;
        }

        await ApplyVersionSave(version);

        SelectVersion(version, false);
        if (withCompute) await Compute();
    }

    /// <summary>
    /// The version is added to the context and the view before all clip versions are persisted
    /// through the saver.
    /// </summary>
    private async Task ApplyVersionSave(IVersionContext version)
    {
        _context.AddVersion(version);
        _view.CreateVersionUI(version);
        await _contextDataSaver.SaveClipVersions(_context);
    }

    /// <summary>
    /// Unsaved panel edits are first kept as a version, or matched to an existing one, before the
    /// clicked version replaces the panel contents and is computed.
    /// </summary>
    private async Task OnVersionClicked(IVersionContext version)
    {
        await SaveCurrentVersion(false);
        SelectVersion(version);
    }

    /// <summary>
    /// Fills the panel from the version, makes it current and highlights it. It recomputes only
    /// when withCompute is set.
    /// </summary>
    public async void SelectVersion(IVersionContext version, bool withCompute = true, bool isFirstOpening = false)
    {
        _versionController.UpdateVersionPanel(version);
        SetCurrentVersion(version);

        _view.HighlightVersion(version);

        if (withCompute)
        {
            await Compute(isFirstOpening);
        }
    }

    /// <summary>
    /// Called after any edit that changes clip data or panel values. Clearing the current version
    /// and its highlight shows that the state no longer matches a saved version.
    /// </summary>
    public void OnVersionChanged()
    {
        SetCurrentVersion(null);
        _view.ClearHighlightedVersion();
    }

    private void RemoveVersion(IVersionContext version)
    {
        _context.RemoveVersion(version);

        _view.RemoveVersionUI(version);
    }

    private void SetCurrentVersion(IVersionContext version)
    {
        _context.SetCurrentVersion(version);

        // Listeners receive the context's CurrentVersion after the call rather than the argument
        // itself.
        OnCurrentVersionChanged?.Invoke(_context.CurrentVersion);
    }

    private void HandleEntityNameChanged(IEntityContext entity, string newName)
    {
        entity.Table.Name = newName;
        // Only the renamed entity is published, but both lists are re-sorted and redrawn
        // afterwards.
        OnEntitiesContextChanged?.Invoke(new() { entity }, this);
        OnClipDataChanged?.Invoke();


        _context.ApplySortingForAll();
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
    }

    /// <summary>
    /// For Points clips, every track starts inactive but visible. For other types, each track's
    /// activity and visibility both take its table's IsActive. Non-track entities start hidden in
    /// both cases.
    /// </summary>
    private void ApplyStatesFromEvent(ClipContext context)
    {

        if (context.Type == ClipType.Points)
        {
            foreach (var entity in context.Entities)
            {
                if (entity is TrackContext track)
                {
                    track.IsActiveInClip = false;
                    entity.IsVisible = true;
                }
                else
                {
                    entity.IsVisible = false;
                }
            }


        }
        else
        {
            foreach (var entity in context.Entities)
            {
                if (entity is TrackContext track)
                {
                    var initialValue = track.Table.IsActive;
                    track.IsActiveInClip = initialValue;
                    entity.IsVisible = initialValue;
                }
                else
                {
                    entity.IsVisible = false;
                }
            }

        }
    }

    /// <summary>
    /// Only raises the event. Adding to the selection is left to its subscribers.
    /// </summary>
    private void HandleSelected(IEntityClipContext context)
    {
        OnEntityUISelected?.Invoke(context);
    }

    public void UpdateSelectionVisual(IEntityContext context, bool isSelected)
    {
        _view.UpdateSelectionVisual(context, isSelected);
    }

    internal void HandleInvertVisibilitySelectedEntities()
    {
        if (SelectionManager == null || SelectionManager.Selected.Count == 0)
            return;

        var selectedEntities = SelectionManager.Selected.OfType<IEntityClipContext>().ToList();
        if (selectedEntities.Count == 0)
            return;

        // If any selected entity is hidden, all become visible; only an all-visible selection is
        // hidden. For example, [visible, hidden] gives both visible, and [visible, visible] gives
        // both hidden.
        bool newVisibility = selectedEntities.Any(e => !e.IsVisible);

        foreach (var entity in selectedEntities)
        {
            entity.IsVisible = newVisibility;
            _view.UpdateEntityVisibility(entity, newVisibility);
        }

        OnEntitiesContextChanged?.Invoke(
            selectedEntities.Cast<IEntityContext>().ToList(),
            this
        );
        OnClipDataChanged?.Invoke();
    }

    /// <summary>
    /// Also used when a key enters the key list, to make it visible.
    /// </summary>
    private void HandleEntityVisibilityChanged(IEntityClipContext entity, bool isVisible)
    {
        entity.IsVisible = isVisible;
        _view.UpdateEntityVisibility(entity, isVisible);

        OnEntitiesContextChanged?.Invoke(new() { entity }, this);
        OnClipDataChanged?.Invoke();
    }

    /// <summary>
    /// With toKeys set, the key is inserted into the key list or reordered within it. Otherwise it
    /// returns to the entity list. Every path ends with the same refresh, event and
    /// version-clearing sequence.
    /// </summary>
    private void MoveKeyBetweenContainers(IKeyContext key, bool toKeys, int newIndex = -1)
    {
        // Membership is read once on entry, so each branch acts on the state from before the move.
        bool isInKeys = _context.Keys.Contains(key);
        bool isInEntities = _context.Entities.Contains(key) && !isInKeys;

        if (toKeys)
        {
            if (_context.Type == ClipType.TrackFollowing)
            {
                int currentKeysCount = _context.Keys.Count;

                if (isInKeys)
                {
                    // A negative index on a reorder keeps the key at its current position.
                    if (newIndex < 0)
                        newIndex = _context.Keys.IndexOf(key);

                    _context.ReorderKey(key, newIndex);
                    UpdateKeySegmentTypes();
                }
                else
                {
                    // A new key in a track-following clip is appended by default, then segment
                    // types are reassigned by position.
                    if (newIndex < 0)
                        newIndex = currentKeysCount;

                    _context.MoveEntityToKeys(key, newIndex);
                    _view.MoveEntityToKeys(key, key, newIndex);
                    HandleEntityVisibilityChanged(key, true);
                    UpdateKeySegmentTypes();
                }
            }
            else if (_context.Type == ClipType.Points)
            {
                // In a Points clip, the current first key is sent back to the entities before a
                // new key is inserted. That recursive call runs its own full refresh and events.
                if (_context.Keys.Count > 0 && !isInKeys)
                {
                    IKeyContext firstKey = _context.Keys.First();
                    MoveKeyBetweenContainers(firstKey, false, -1);
                }

                if (!isInKeys)
                {
                    // In a Points clip, a new key goes to the front by default.
                    if (newIndex < 0)
                        newIndex = 0;

                    _context.MoveEntityToKeys(key, newIndex);
                    _view.MoveEntityToKeys(key, key, newIndex);
                    HandleEntityVisibilityChanged(key, true);
                }
                else if (isInKeys && newIndex >= 0)
                {
                    _context.ReorderKey(key, newIndex);
                }
            }
            else
            {
                if (!isInKeys)
                {
                    // For other clip types, a new key is appended by default.
                    if (newIndex < 0)
                        newIndex = _context.Keys.Count;

                    _context.MoveEntityToKeys(key, newIndex);
                    _view.MoveEntityToKeys(key, key, newIndex);
                    HandleEntityVisibilityChanged(key, true);
                }
                else if (isInKeys && newIndex >= 0)
                {
                    _context.ReorderKey(key, newIndex);
                }
            }
        }
        else
        {
            // Leaving the key list clears the segment role. This happens even when the key was not
            // in the keys.
            key.SegmentType = SegmentType.None;

            if (isInKeys)
            {
                // A key returned without an index goes to the top of the entity list.
                int moveEntityIndex = newIndex >= 0 ? newIndex : 0;
                _context.MoveKeyToEntities(key, moveEntityIndex);
                _view.MoveKeyToEntities(key, key, moveEntityIndex);

                if (_context.Type == ClipType.TrackFollowing)
                {
                    UpdateKeySegmentTypes();
                }
            }
        }

        // All remaining keys are republished. Nothing is published when the key list is empty.
        var visiblePoints = _context.Keys.Cast<IEntityContext>().ToList();
        if (visiblePoints.Any())
        {
            OnEntitiesContextChanged?.Invoke(visiblePoints, this);
        }

        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
        // Returns at once unless the clip is track-following.
        UpdateKeySegmentTypes();
        OnKeyPanelChanged?.Invoke();
        OnVersionChanged();
        OnClipDataChanged?.Invoke();
    }

    /// <summary>
    /// Assigns roles by position: first is Start, last is Finish, the rest are Breaking. For
    /// example, 4 keys become Start, Breaking, Breaking, Finish, and 2 keys become Start, Finish. A
    /// single key keeps Finish or Breaking, and otherwise becomes Start.
    /// </summary>
    private void UpdateKeySegmentTypes()
    {
        if (_context.Type != ClipType.TrackFollowing)
            return;

        int keysCount = _context.Keys.Count;
        for (int i = 0; i < keysCount; i++)
        {
            var currentKey = _context.Keys[i];
            var oldType = currentKey.SegmentType;

            if (keysCount == 1)
            {
                if (oldType != SegmentType.FinishPoint && oldType != SegmentType.BreakingPoint)
                {
                    currentKey.SegmentType = SegmentType.StartPoint;
                }
            }
            else if (keysCount == 2)
            {
                currentKey.SegmentType = (i == 0) ? SegmentType.StartPoint : SegmentType.FinishPoint;
            }
            else if (i == 0)
            {
                currentKey.SegmentType = SegmentType.StartPoint;
            }
            else if (i == keysCount - 1)
            {
                currentKey.SegmentType = SegmentType.FinishPoint;
            }
            else
            {
                currentKey.SegmentType = SegmentType.BreakingPoint;
            }
        }

        _view.RefreshAllEntitiesUI();

    }

    /// <summary>
    /// Handles a role picked in the UI. None removes the key from the list. Otherwise the key is
    /// inserted or moved to match the role, and other keys are renumbered.
    /// </summary>
    public void HandleEntitySegmentTypeChanged(IKeyContext key, SegmentType segmentType)
    {
        if (segmentType == SegmentType.None)
        {
            MoveKeyBetweenContainers(key, false);
            return;
        }

        if (!_context.Keys.Contains(key))
        {
            // Start and Finish are unique, so an existing holder is sent back to the entities
            // first. Breaking points may repeat.
            IKeyContext existing = _context.Keys.FirstOrDefault(k => k.SegmentType == segmentType);
            if (existing != null && segmentType != SegmentType.BreakingPoint)
            {
                MoveKeyBetweenContainers(existing, false);
            }

            key.SegmentType = segmentType;

            // The count is read after any eviction. For example, with keys [A Start, B Finish] and
            // C set to Finish, B leaves, the index is 1, and the keys become [A Start, C Finish].
            int insertIndex = (segmentType == SegmentType.FinishPoint) ? _context.Keys.Count : 0;
            MoveKeyBetweenContainers(key, true, insertIndex);
            return;
        }

        var oldType = key.SegmentType;
        if (oldType == segmentType)
            return;

        IKeyContext oldKey = _context.Keys.FirstOrDefault(k => k.SegmentType == segmentType && k != key);
        if (oldKey != null && segmentType != SegmentType.BreakingPoint)
        {
            MoveKeyBetweenContainers(oldKey, false);
        }

        key.SegmentType = segmentType;

        if (segmentType == SegmentType.StartPoint)
        {
            _context.ReorderKey(key, 0);
        }
        else if (segmentType == SegmentType.FinishPoint)
        {
            _context.ReorderKey(key, _context.Keys.Count - 1);
        }
        else if (segmentType == SegmentType.BreakingPoint)
        {
            if (oldType == SegmentType.StartPoint || oldType == SegmentType.FinishPoint)
            {
                // For example, 5 keys give index 2. Max keeps the key off position 0, so 2 keys
                // give 1 instead of the Start slot.
                int middleIndex = Math.Max(1, _context.Keys.Count / 2);
                _context.ReorderKey(key, middleIndex);
            }
        }

        int totalKeys = _context.Keys.Count;
        // A sole key just set to Finish keeps that role. In every other case, roles are reassigned
        // by position below.
        if (!(totalKeys == 1 && key.SegmentType == SegmentType.FinishPoint))
        {
            if (totalKeys == 2)
            {
                _context.Keys[0].SegmentType = SegmentType.StartPoint;
                _context.Keys[1].SegmentType = SegmentType.FinishPoint;
            }
            else if (totalKeys > 2)
            {
                _context.Keys[0].SegmentType = SegmentType.StartPoint;

                _context.Keys[totalKeys - 1].SegmentType = SegmentType.FinishPoint;

                for (int i = 1; i < totalKeys - 1; i++)
                {
                    _context.Keys[i].SegmentType = SegmentType.BreakingPoint;
                }
            }
        }

        var visibleKeys = _context.Keys.Cast<IEntityContext>().ToList();
        if (visibleKeys.Any())
        {
            OnEntitiesContextChanged?.Invoke(visibleKeys, this);
        }

        OnKeyPanelChanged?.Invoke();
        OnVersionChanged();
        OnClipDataChanged?.Invoke();

        // Sorting runs after the events, so the final redraw reflects the new key order.
        _context.ApplySortingForAll();
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
    }

    private void HandleEntityUIDroppedToKeys(IKeyContext context, int newIndex)
    {
        bool wasEmpty = _context.Keys.Count == 0;

        MoveKeyBetweenContainers(context, true, newIndex);

        // The first key dropped into an empty list becomes Start for every clip type. It is
        // republished because the move already published it with its previous role.
        if (wasEmpty && _context.Keys.Count == 1)
        {
            context.SegmentType = SegmentType.StartPoint;
            OnEntitiesContextChanged?.Invoke(new List<IEntityContext>() { context }, this);
        }
    }

    private void OnKeyUIDroppedToEntities(IKeyContext context, int newIndex)
    {
        MoveKeyBetweenContainers(context, false, newIndex);
    }

    private void OnKeyUIDropped(IKeyContext context, int oldIndex, int newIndex)
    {
        // Dropping within the key panel is a reorder to newIndex through the same move logic.
        MoveKeyBetweenContainers(context, true, newIndex);
    }

    private void HandleClipNameChanged(string newName)
    {
        if (_context == null) return;

        // For example, `Clip "Ride"` or plain `Ride` both become `Clip "Ride"`, so the prefix and
        // quotes are never doubled.
        string trimmedName = newName.Replace("Clip", "").Replace("\"", "").Trim();
        string formattedName = $"Clip \"{trimmedName}\"";

        _context.Table.Name = formattedName;
        _view.UpdateClipName(formattedName);
        OnClipDataChanged?.Invoke();
    }

    internal void HandleEntityTrackActiveChanged(IEntityClipContext entity, bool isActive)
    {
        // Only tracks have clip activity. Re-sorting and segment renumbering below still run for
        // any entity.
        if (entity is TrackContext track)
        {
            track.IsActiveInClip = isActive;

            OnEntitiesContextChanged?.Invoke(new() { entity }, this);
            OnClipDataChanged?.Invoke();
            OnVersionChanged();
        }

        _context.ApplySortingForAll();
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
        UpdateKeySegmentTypes();
    }

    /// <summary>
    /// Must be called before Open, which calls the resolver without a null check.
    /// </summary>
    public void SetProcessingResolver(Func<ClipType, ClipProcessing> resolver)
    {
        _processingResolver = resolver;
    }

    public async Task Compute(bool isFirstOpening = false)
    {
        // A zero timeout makes this a try-acquire, so a click during a running compute is ignored.
        if (!await _computeLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            if (_context.Type == ClipType.TrackFollowing)
            {
                // May create start and finish placemarks and add them as keys before the
                // recalculation.
                await SetTrackInitPoints();
            }
            // Yields to the current context, so queued work can run before the recalculation.
            await Task.Yield();

            // Turns the flashlight off for the compute. Nothing in this method turns it back on.
            EnableFlashlight(false);

            // An invalid result skips naming and the completion event, and leaves the
            // first-compute flag unchanged.
            _context.IsValidClip = CurrentClipProcessing.RecalculateProcessing(isFirstOpening);


            if (!_context.IsValidClip)
            {
                return;
            }

            SetDefaultName(_isCurrentClipNew, _isFirstComputeComplete);

            OnComputeIsComplited?.Invoke();

            // Set after naming, so SetDefaultName saw false during the first valid compute.
            _isFirstComputeComplete = true;
        }
        finally
        {
            _computeLock.Release();
        }
    }

    /// <summary>
    /// Same steps as Compute, but the flashlight is left as it is and a different completion event
    /// is raised. The shared lock keeps the two from overlapping.
    /// </summary>
    public async Task ComputeAndPlay(bool isFirstOpening = false)
    {
        if (!await _computeLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            if (_context.Type == ClipType.TrackFollowing)
            {
                await SetTrackInitPoints();
            }

            await Task.Yield();

            _context.IsValidClip = CurrentClipProcessing.RecalculateProcessing(isFirstOpening);

            if (!_context.IsValidClip)
            {
                return;
            }

            SetDefaultName(_isCurrentClipNew, _isFirstComputeComplete);

            OnComputeAndPlayIsComplited?.Invoke();

            _isFirstComputeComplete = true;
        }
        finally
        {
            _computeLock.Release();
        }
    }

    /// <summary>
    /// Acts only for a new clip before its first valid compute. For non-track clips, it only pushes
    /// the current name to the view.
    /// </summary>
    private void SetDefaultName(bool isNewClip, bool isFirstComputeComplete)
    {
        if (!isNewClip)
            return;

        if (isFirstComputeComplete)
            return;

        if (_context.Type == ClipType.TrackFollowing)
        {
            // Only a clip still carrying the default name is renamed, so a name the user typed is
            // kept.
            if (_context.Table.Name != "Clip \"New\"")
            {
                return;
            }

            var start = _context.Keys
                .FirstOrDefault(k => k.SegmentType == SegmentType.StartPoint);
            var finish = _context.Keys
                .FirstOrDefault(k => k.SegmentType == SegmentType.FinishPoint);

            if (start == null || finish == null)
            {
                return;
            }

            // Prefers the finish placemark's name and falls back to the start's. A builder default
            // name does not count. For example, start "//Start" with finish "Lake" gives `Clip
            // "Lake"`.
            if (finish.Table.Name != "//Finish")
            {
                _context.Table.Name = $"Clip \"{finish.Table.Name}\"";
            }
            else if (start.Table.Name != "//Start")
            {
                _context.Table.Name = $"Clip \"{start.Table.Name}\"";
            }
        }

        _view.UpdateClipName(_context.Table.Name);

        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
    }


    private async Task SetTrackInitPoints()
    {
        if (_context.Type != ClipType.TrackFollowing)
        {
            return;
        }

        await CreateStartFinishPoint();
    }


    /// <summary>
    /// Supplies a missing Start or Finish key. The point is taken from the active tracks that were
    /// selected in the event, or from the clip's own active tracks when none were selected.
    /// </summary>
    private async Task CreateStartFinishPoint()
    {
        var selectedTracksFromEvent = _context.SelectedEntitiesFromEvent
           .OfType<TrackContext>()
           .ToList();

        PlacemarkContextBuilder placemarkBuilder = new PlacemarkContextBuilder();
        List<IEntityClipContext> entitiesToCreate = new List<IEntityClipContext>();
        PlacemarkContext startFinishPoint = null;
        PlacemarkContext endFinishPoint = null;

        if (!_context.Keys.Any(p => p.SegmentType == SegmentType.StartPoint))
        {
            PointTable startPoint = null;
            if (selectedTracksFromEvent.Count > 0)
            {
                var firstTrack = selectedTracksFromEvent.FirstOrDefault(t => t.IsActiveInClip);
                // Start uses the first point of the first active track.
                startPoint = firstTrack?.Points?.First();
            }
            else
            {
                var firstActiveTrack = _context.Entities
                    .OfType<TrackContext>()
                    .FirstOrDefault(t => t.IsActiveInClip);

                startPoint = firstActiveTrack?.Points?.First();
            }

            if (startPoint != null)
            {
                var coord = new GeoPoint(startPoint.Longitude, startPoint.Latitude, startPoint.Altitude);
                // Reuses a clip placemark within 300 metres of the point. Only when none is found
                // is a new private placemark built.
                startFinishPoint = FindNearestPlacemark(coord, 300);
                if (startFinishPoint == null)
                {
                    startFinishPoint = await placemarkBuilder.Build(
                        "//Start",
                        coord
                    );
                    startFinishPoint.IsPrivate = true;
                    entitiesToCreate.Add(startFinishPoint);
                }
                // The role is set before the drop below.
                startFinishPoint.SegmentType = SegmentType.StartPoint;
            }
        }

        if (!_context.Keys.Any(p => p.SegmentType == SegmentType.FinishPoint))
        {
            PointTable endPoint = null;
            if (selectedTracksFromEvent.Count > 0)
            {
                var lastTrack = selectedTracksFromEvent.LastOrDefault(t => t.IsActiveInClip);
                // Finish uses the last point of the last active track.
                endPoint = lastTrack?.Points?.Last();
            }
            else
            {
                var lastActiveTrack = _context.Entities
                    .OfType<TrackContext>()
                    .LastOrDefault(t => t.IsActiveInClip);
                endPoint = lastActiveTrack?.Points?.Last();
            }

            if (endPoint != null)
            {
                var coord = new GeoPoint(endPoint.Longitude, endPoint.Latitude, endPoint.Altitude);
                endFinishPoint = FindNearestPlacemark(coord, 300);
                if (endFinishPoint == null)
                {
                    endFinishPoint = await placemarkBuilder.Build(
                        "//Finish",
                        coord
                    );
                    endFinishPoint.IsPrivate = true;
                    entitiesToCreate.Add(endFinishPoint);
                }
                endFinishPoint.SegmentType = SegmentType.FinishPoint;
            }
        }

        // New placemarks are uploaded before they are dropped into the keys.
        if (entitiesToCreate.Count > 0)
        {
            await _entityUploadProvider.CreateEntities(entitiesToCreate, false);
        }

        if (startFinishPoint != null)
        {
            // Index 0 puts the start first and 1 puts the finish after it. Each drop runs the full
            // key move, including events.
            HandleEntityUIDroppedToKeys(startFinishPoint, 0);
        }

        if (endFinishPoint != null)
        {
            HandleEntityUIDroppedToKeys(endFinishPoint, 1);
        }


        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
        UpdateKeySegmentTypes();
    }


    /// <summary>
    /// oldIndex is not used. The entity is reordered to newIndex and the lists are re-sorted.
    /// </summary>
    private void HandleEntityUIDropped(IEntityClipContext context, int oldIndex, int newIndex)
    {
        _context.ReorderEntity(context, newIndex);
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
        OnClipDataChanged?.Invoke();
    }



    /// <summary>
    /// Acts as a toggle. When the selection count equals keys plus entities, it clears the
    /// selection. Otherwise it reselects everything through HandleSelected, entities first, then
    /// keys.
    /// </summary>
    internal void SelectAllEntities()
    {
        if (_context == null) return;

        var allEntities = _context.Keys
            .Cast<object>()
            .Concat(_context.Entities.Cast<object>())
            .ToList();

        if (this.SelectionManager.Selected.Count == allEntities.Count)
        {
            this.SelectionManager.Clear();
            return;
        }

        this.SelectionManager.Clear();
        foreach (var entity in _context.Entities.ToList())
        {
            HandleSelected(entity);
        }

        foreach (var point in _context.Keys.ToList())
        {
            HandleSelected(point);
        }
    }

    internal void ToggleFlashlight()
    {
        _view.ToggleFlashlight();
    }

    internal void MoveNavigationSelection(NavigationDirection direction)
    {
        _view.MoveNavigationSelection(direction);
    }

    /// <summary>
    /// Only clip entities are copied, together with the event context.
    /// </summary>
    internal void CopySelectedEntities()
    {
        var entitiesToCopy = SelectionManager.Selected
            .OfType<IEntityClipContext>()
            .ToList();
        _clipboardService.Copy(entitiesToCopy, _eventController.GetContext);
    }

    internal void CutSelectedEntities()
    {
        // Copying happens before the delete confirmation, so a declined delete still leaves the
        // entities on the clipboard.
        CopySelectedEntities();
        DeleteSelectedEntities();

    }

    internal async Task PasteEntities()
    {
        var pasteBufer = _clipboardService.GetPasteBuffer();

        if (pasteBufer is null || pasteBufer.Count == 0)
            return;

        // Only uploads the buffer. Adding the entities to the clip happens outside this method.
        await _entityUploadProvider.CreateEntities(pasteBufer, false);
    }


    public bool CanPaste()
    {
        return _clipboardService != null && _clipboardService.CanPaste();
    }

    public void CreateEntity(ClipEntityType clipEntityType, Enviroment.MapEnviroment enviroment)
    {
        var creator = _entityCreatorFactory.GetCreator(clipEntityType);
        creator.Execute(enviroment);
    }

    public void AddNewEntities(List<IEntityClipContext> entities)
    {
        if (_context == null || entities is null || entities.Count == 0)
            return;

        var addedEntities = new List<IEntityClipContext>();

        foreach (var entity in entities)
        {
            // Each entity added here is shown and owned by the clip, which makes it deletable and
            // able to change its private flag.
            entity.IsVisible = true;
            entity.IsClipOwner = true;

            addedEntities.Add(entity);
        }

        if (addedEntities.Count == 0)
            return;

        _context.AddEntities(addedEntities);

        foreach (var entity in addedEntities)
        {
            _view.AddEntityUI(entity);
        }

        // Adding entities also clears the current version, because the clip no longer matches it.
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
        OnVersionChanged();
        OnNewEntityAdded?.Invoke();
        OnClipDataChanged?.Invoke();
    }

    public void SetPrivateValue(bool value)
    {
        if (SelectionManager == null || SelectionManager.Selected.Count == 0)
            return;

        var selectedEntities = SelectionManager.Selected.OfType<IEntityClipContext>().ToList();

        foreach (var entity in selectedEntities)
        {
            // Only entities owned by the clip change. All selected entities are still republished,
            // including unchanged ones.
            if (entity.IsClipOwner && entity.IsPrivate != value)
            {
                entity.IsPrivate = value;

                _view.UpdateEntityPrivateState(entity);
            }
        }

        OnEntitiesContextChanged?.Invoke(selectedEntities.Cast<IEntityContext>().ToList(), this);
        OnClipDataChanged?.Invoke();
    }

    internal void DeleteSelectedEntities()
    {
        if (SelectionManager == null || SelectionManager.Selected.Count == 0)
            return;

        // Only private or clip-owned entities can be deleted here. The list is captured before the
        // dialog opens, so later selection changes do not alter what is deleted.
        var privateSelected = SelectionManager.Selected
            .OfType<IEntityClipContext>()
            .Where(e => e.IsPrivate || e.IsClipOwner)
            .ToList();

        if (privateSelected.Count == 0)
        {
            MessageBoxService.Instance.Show(
                new SystemMsgRequest(
                    "To delete this item, go to Event and delete it there.\n\nOnly items created in the current Clip can be deleted here until exit to the Event.",
                    MessageType.Info
                ).Ok(() => { })
            );
            return;
        }

        MessageBoxService.Instance.Show(
            new SystemMsgRequest(
                privateSelected.Count == 1
                    ? "Delete the selected item from the current Clip?"
                    : $"Delete {privateSelected.Count} selected items from the current Clip?",
                MessageType.Warning
            ).Yes(() =>
            {
                // Deletion happens only when the user confirms.
                ApplyDeleteOperation(privateSelected);
            }).No(() => { })
        );
    }

    /// <summary>
    /// The selection is cleared after the whole batch, so it is not changed while entities are
    /// still being removed.
    /// </summary>
    public void ApplyDeleteOperation(List<IEntityClipContext> entitiesToDelete)
    {
        foreach (var entity in entitiesToDelete)
        {
            HandleEntityDeleted(entity);
        }

        SelectionManager.Clear();
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
    }

    private void HandleEntityDeleted(IEntityClipContext context)
    {
        // The key role is read before removal, because afterwards the entity is no longer in the
        // key list.
        bool isKey = _context.Keys.Contains(context);
        bool isStart = isKey && ((IKeyContext)context).SegmentType == SegmentType.StartPoint;
        bool isFinish = isKey && ((IKeyContext)context).SegmentType == SegmentType.FinishPoint;

        if (_context.Entities.Contains(context))
        {
            _context.RemoveEntity(context);
        }

        if (_context.Keys.Contains(context))
        {
            _context.RemoveKey((IKeyContext)context);
        }

        // When Start or Finish is deleted and breaking points remain, the first breaking point
        // becomes Start or the last one becomes Finish. For example, deleting S from [S, B1, B2,
        // F] gives [B1 Start, B2 Breaking, F Finish].
        if (isKey && (isStart || isFinish))
        {
            if (_context.Keys.Any(k => k.SegmentType == SegmentType.BreakingPoint))
            {
                var breakingPoints = _context.Keys
                    .Where(k => k.SegmentType == SegmentType.BreakingPoint)
                    .ToList();

                if (isStart && isFinish)
                {
                    breakingPoints.First().SegmentType = SegmentType.StartPoint;
                }
                else if (isStart)
                {
                    breakingPoints.First().SegmentType = SegmentType.StartPoint;
                }
                else if (isFinish)
                {
                    breakingPoints.Last().SegmentType = SegmentType.FinishPoint;
                }

                UpdateKeySegmentTypes();
            }
        }

        _view.RemoveEntityUI(context);
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);

        OnEntityDeleted?.Invoke(context);
        OnClipDataChanged?.Invoke();
    }

    /// <summary>
    /// Replaces each stored entity or key whose table Id and runtime type match an incoming one.
    /// Entities are checked before keys, and unmatched items are ignored. Sorting and segment
    /// renumbering run even when nothing matched.
    /// </summary>
    public void ApplyEntitiesContextChange(List<IEntityContext> contextList)
    {
        if (contextList == null || contextList.Count == 0)
            return;

        if (_context == null)
            return;

        var updated = new List<IEntityContext>();

        foreach (var changed in contextList)
        {
            var idx = _context.Entities?.FindIndex(e => e.Table.Id == changed.Table.Id && e.GetType() == changed.GetType()) ?? -1;
            if (idx >= 0)
            {
                // The stored entry is replaced by the incoming object rather than copied field by
                // field.
                _context.Entities[idx] = (IEntityClipContext)changed;
                updated.Add(changed);
                continue;
            }

            var kidx = _context.Keys?.FindIndex(k => k.Table.Id == changed.Table.Id && k.GetType() == changed.GetType()) ?? -1;
            if (kidx >= 0)
            {
                _context.Keys[kidx] = (IKeyContext)changed;
                updated.Add(changed);
                continue;
            }
        }

        if (updated.Count > 0)
        {
            _view?.RefreshEntitiesUI(updated);
            OnVersionChanged();
            OnClipDataChanged?.Invoke();
        }


        _context.ApplySortingForAll();
        UpdateKeySegmentTypes();

        _context.ApplySortingForAll();
        _view.RefreshAfterSorting(_context.Entities, _context.Keys);
    }

    /// <summary>
    /// Scans the clip's placemark entities and returns the nearest one within the limit. Ties keep
    /// the first one found. For example, placemarks at 120 m and 80 m with a 300 m limit give the
    /// 80 m one, and a single placemark at 450 m gives null.
    /// </summary>
    PlacemarkContext FindNearestPlacemark(GeoPoint target, double maxDistanceMeters)
    {
        PlacemarkContext closest = null;
        double minDistance = double.MaxValue;

        foreach (var placemark in _context.Entities.OfType<PlacemarkContext>())
        {
            var coord = placemark.GetCoordinate();

            double distance = ArcGISHelper.GetDistanceByGeo(
                target.Latitude, target.Longitude,
                coord.Latitude, coord.Longitude
            );

            if (distance <= maxDistanceMeters && distance < minDistance)
            {
                minDistance = distance;
                closest = placemark;
            }
        }

        return closest;
    }
}
