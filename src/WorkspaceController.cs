/*
 * Keeps the user's ordered list of EventContexts in step with a WorkspaceView and reports every
 * change through its own events. The constructor wires the view's events and registers with
 * HotkeyRouter. Open must run before creating, deleting or dropping, since those read _context. A
 * new event is appended with the next Order and raised through OnEventCreated, and its row is
 * built only once its table has a non-zero Id. Deletes and drops edit the list, renumber Order to
 * 0..n-1 and raise OnWorkspaceChanged. Renames only relay the view's event. _highlighted follows
 * the row the view last selected and is the target of Ctrl+Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The workspace: the user's events. Creates, renames, reorders and deletes events through the
/// view; every change is raised for saving.
/// </summary>
public class WorkspaceController : IHotkeyContext, ISelectionVisualConsumer
{
    /// <summary>
    /// This fixed UserTableId is stamped on every event created here.
    /// </summary>
    private const int UserId = 1;

    public event Action<WorkspaceContext> OnWorkspaceOpened;
    public event Action OnWorkspaceChanged;
    public event Action<EventContext> OnEventCreated;
    public event Action<EventContext> OnEventUIClicked;
    public event Action<EventContext> OnEventRemoved;

    private readonly WorkspaceView _view;
    private WorkspaceContext _context;
    private EventContext _highlighted;

    public WorkspaceContext GetContext => _context;
    public SelectionManager SelectionManager { get; set; }

    /// <summary>
    /// Hotkeys apply only while the workspace panel is shown and no message box is open.
    /// </summary>
    public bool IsHotkeyEnabled => ExplorerPanelSwitcher.CurrentPanel == ExplorerPanelType.Workspace && !SystemBoxView.IsMessageBoxEnabled;

    public WorkspaceController(WorkspaceView view)
    {
        _view = view;
        _view.OnCreateEventButtonClicked += HandleCreateEventClicked;
        _view.OnEventUIClicked += context => OnEventUIClicked?.Invoke(context);
        _view.OnEventUISelected += context => _highlighted = context;
        _view.OnEventNameChanged += (_, _) => OnWorkspaceChanged?.Invoke();
        _view.OnUIDropped += HandleDropped;
        _view.OnEventUIDeleted += DeleteEvent;

        HotkeyRouter.RegisterContext(this);
    }

    /// <summary>
    /// Shows the events and highlights the one that was open last.
    /// </summary>
    public void Open(WorkspaceContext context, int? lastEventId)
    {
        _context = context;
        _view.UpdateUI(_context.EventsContext);

        // With no match, nothing is selected and _highlighted keeps whatever value it had before.
        var last = _context.EventsContext.FirstOrDefault(e => e.EventTable.Id == lastEventId);
        if (last != null)
        {
            // Invoking the view's selection delegate runs all its subscribers, including the
            // constructor's handler that sets _highlighted, as if the user had picked the row.
            _view.OnEventUISelected?.Invoke(last);
        }

        OnWorkspaceOpened?.Invoke(_context);
    }

    /// <summary>
    /// Adds a new event; its row shows, in edit mode, once the event is saved.
    /// </summary>
    public async void HandleCreateEventClicked()
    {
        var events = _context.EventsContext;
        var table = new EventTable
        {
            UserTableId = UserId,
            Name = "New Event",
            Order = events.Count == 0 ? 0 : events.Max(e => e.EventTable.Order) + 1,
            CreatedAt = DateTime.UtcNow
        };
        var context = new EventContext(table);
        events.Add(context);
        OnEventCreated?.Invoke(context);

        // Nothing in this class sets the Id, so the wait ends only when other code gives the table
        // a non-zero Id. Until then, Task.Yield resumes the loop over and over.
        while (context.EventTable.Id == 0)
        {
            await Task.Yield();
        }
        // The new row opens in rename mode. Selecting it afterwards makes it _highlighted.
        _view.CreateEventUI(context, startEditing: true);
        _view.OnEventUISelected?.Invoke(context);
    }

    /// <summary>
    /// Clears the selection of entities and the highlight of events (a click on empty map).
    /// </summary>
    public void Clear()
    {
        SelectionManager?.Clear();
        _highlighted = null;
        _view.HighlightOnly(null);
    }

    private void DeleteHighlightedEvent()
    {
        // The event is captured in a local, so Yes deletes the event that was highlighted when
        // asked, even if the highlight moves while the box is open.
        var context = _highlighted;
        if (context == null)
        {
            return;
        }
        MessageBoxService.Instance.Show(new SystemMsgRequest($"Delete the event \"{context.EventTable.Name}\"?", MessageType.Warning)
            .Yes(() => DeleteEvent(context))
            .No(() => { }));
    }

    /// <summary>
    /// The workspace lists events, not entities: there is no row to mark.
    /// </summary>
    public void UpdateSelectionVisual(IEntityContext context, bool isSelected)
    {
    }

    /// <summary>
    /// A new dictionary is built on each call. The arrows move the view's navigation, and
    /// Ctrl+Delete asks before deleting.
    /// </summary>
    public Dictionary<Hotkey, Action> GetHotkeys() => new()
    {
        { new Hotkey { Key = KeyCode.UpArrow }, () => _view.MoveNavigationSelection(NavigationDirection.Previous) },
        { new Hotkey { Key = KeyCode.DownArrow }, () => _view.MoveNavigationSelection(NavigationDirection.Next) },
        { new Hotkey { Key = KeyCode.Delete, Ctrl = true }, DeleteHighlightedEvent }
    };

    private void DeleteEvent(EventContext context)
    {
        // When the event is not in the list, for example if it was already deleted, Remove returns
        // false and nothing is renumbered or raised.
        if (!_context.EventsContext.Remove(context))
        {
            return;
        }
        // This closes the gap: orders 0, 1, 2 with the middle one deleted become 0, 1.
        Renumber();
        if (_highlighted == context)
        {
            _highlighted = null;
        }
        _view.RemoveEvent(context);
        OnEventRemoved?.Invoke(context);
        OnWorkspaceChanged?.Invoke();
    }

    private void HandleDropped(EventContext context, int oldIndex, int newIndex)
    {
        var events = _context.EventsContext;
        if (!events.Remove(context))
        {
            return;
        }
        // The index is applied after removal and clamped to 0..Count. For [A, B, C] with A dropped
        // at 2: removal gives [B, C], and inserting at 2 gives [B, C, A]. An index of 9 also
        // appends.
        events.Insert(Math.Clamp(newIndex, 0, events.Count), context);
        Renumber();
        OnWorkspaceChanged?.Invoke();
    }

    private void Renumber()
    {
        // Order becomes the list position, so after any delete or drop the values run 0..n-1 with
        // no gaps or repeats.
        for (int i = 0; i < _context.EventsContext.Count; i++)
        {
            _context.EventsContext[i].EventTable.Order = i;
        }
    }
}
