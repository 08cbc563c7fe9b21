using System.Collections.Generic;

/// <summary>
/// The user's events in order.
/// </summary>
public class WorkspaceContext
{
    public List<EventContext> EventsContext { get; }

    public WorkspaceContext(List<EventContext> eventsContext)
    {
        EventsContext = eventsContext ?? new List<EventContext>();
    }
}
