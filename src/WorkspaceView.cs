/*
 * Lists events as rows from eventUIPrefab under eventsContainer, keyed by EventContext, and
 * forwards row actions (click, select, play toggle, rename, drag reorder) as events. It tracks a
 * single highlighted row itself in _highlightedEvent. Init adds a handler to OnEventUISelected
 * that highlights the matching row, and keyboard navigation through ListNavigationController goes
 * through that same path. Init must run before rows are selected or navigation is used, since it
 * sets up both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.UI;

public class WorkspaceView : MonoBehaviour
{
    /// <summary>
    /// A public delegate field rather than an event, so other code can invoke it directly;
    /// assigning it with = would drop the highlight handler Init adds.
    /// </summary>
    public Action<EventContext> OnEventUISelected;

    [SerializeField] private GameObject eventUIPrefab;
    [SerializeField] private Transform eventsContainer;
    [SerializeField] private Button createEventButton;
    [SerializeField] private ScrollRect scrollRect;

    public event Action OnCreateEventButtonClicked;
    public event Action<EventContext> OnEventUIClicked;
    public event Action<EventContext> OnEventUIDeleted;
    public event Action<EventContext, bool> OnEventPlayButtonClicked;
    public event Action<EventContext, int, int> OnUIDropped;
    public event Action<EventContext, string> OnEventNameChanged;

    readonly Dictionary<EventContext, EventStringInfo> _eventUIMap = new();

    /// <summary>
    /// Only one row is highlighted at a time; Clear resets it to null.
    /// </summary>
    private EventStringInfo _highlightedEvent;

    private ListNavigationController<EventStringInfo> _navigation;

    public void Init()
    {
        createEventButton.onClick.AddListener(() => OnCreateEventButtonClicked?.Invoke());

        // Add listener for OnEventUISelected to update highlight
        OnEventUISelected += (eventContext) =>
        {
            if (_eventUIMap.TryGetValue(eventContext, out var highlightedEvent))
            {
                HighlightOnly(highlightedEvent);
            }
        };

        _navigation = new ListNavigationController<EventStringInfo>(
            getAllItems: () => _eventUIMap.Values.OrderBy(e => e.transform.GetSiblingIndex()),
            getCurrentHighlighted: () => FindCurrentHighlighted(),
            onSelect: (ui) => InvokeSelectionCallback(ui)
        );
    }

    public void CreateEventUI(EventContext context, bool startEditing = false)
    {
        var eventUI = Instantiate(eventUIPrefab, eventsContainer);
        var eventInfo = eventUI.GetComponent<EventStringInfo>();
        // Clicks raise OnEventUIClicked, and selection raises OnEventUISelected, whose Init
        // handler highlights this row.
        eventInfo.Init(context.EventTable,
            () => OnEventUIClicked?.Invoke(context),
            () => OnEventUISelected?.Invoke(context),
            (isPlaying) => PlayButtonClicked(isPlaying, context));

        eventInfo.OnNameChangedExternally += (newName) =>
        {
            // The new name is written into the EventTable before listeners hear of it.
            context.EventTable.Name = newName;
            OnEventNameChanged?.Invoke(context, newName);
        };

        if (startEditing)
        {
            eventInfo.StartEditing();
        }

        var reorderItem = eventUI.GetComponent<UIDragReorderItem>();
        if (reorderItem != null)
        {
            reorderItem.OnItemDropped += (item, originalParent, currentParent, oldIndex, newIndex) =>
            {
                if (originalParent == currentParent)
                {
                    OnUIDropped?.Invoke(context, oldIndex, newIndex);
                }
            };
        }

        // Replaces any row already registered for the same context.
        _eventUIMap[context] = eventInfo;

        // Only rows that open in edit mode are scrolled to, so a freshly created event is visible
        // while being named.
        if (startEditing)
        {
            TargetScroll.ScrollToMakeVisible(this, eventInfo.gameObject, scrollRect);
        }
    }

    void PlayButtonClicked(bool isPlaying, EventContext context)
    {
        OnEventPlayButtonClicked?.Invoke(context, isPlaying);
    }

    public void SetEventPlayingState(EventContext context, bool isPlaying)
    {
        if (_eventUIMap.TryGetValue(context, out var eventInfo))
        {
            eventInfo.SetPlayingState(isPlaying);
        }
    }

    public void RemoveEvent(EventContext context)
    {
        if (_eventUIMap.TryGetValue(context, out var eventInfo))
        {
            Destroy(eventInfo.gameObject);
            _eventUIMap.Remove(context);
        }
    }

    /// <summary>
    /// Full rebuild in list order; Clear also drops the highlight.
    /// </summary>
    public void UpdateUI(List<EventContext> eventContexts)
    {
        Clear();

        foreach (var context in eventContexts)
        {
            CreateEventUI(context);
        }
    }

    public void Clear()
    {
        // Destroy is deferred to the end of the frame, but the map and highlight are reset at
        // once.
        foreach (Transform child in eventsContainer)
        {
            Destroy(child.gameObject);
        }
        _eventUIMap.Clear();
        _highlightedEvent = null;
    }

    /// <summary>
    /// Passing null clears the highlight; passing the current row re-applies it.
    /// </summary>
    public void HighlightOnly(EventStringInfo target)
    {
        if (_highlightedEvent != null && _highlightedEvent != target)
        {
            _highlightedEvent.SetHighlight(false);
        }

        _highlightedEvent = target;

        if (_highlightedEvent != null)
        {
            _highlightedEvent.SetHighlight(true);
        }
    }

    EventStringInfo FindCurrentHighlighted()
    {
        return _highlightedEvent;
    }

    void InvokeSelectionCallback(EventStringInfo ui)
    {
        // Finds the context by a linear search over rows. HighlightOnly runs here and again in
        // Init's handler for the same row, which just re-applies the highlight.
        foreach (var kvp in _eventUIMap)
        {
            if (kvp.Value == ui)
            {
                HighlightOnly(ui);
                OnEventUISelected?.Invoke(kvp.Key);
                break;
            }
        }
    }

    public void MoveNavigationSelection(NavigationDirection direction)
    {
        _navigation.MoveSelection(direction);
    }
}
