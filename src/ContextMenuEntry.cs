/*
 * Holds the data for one menu row: a label, hotkey text, optional sub-entries, an enabled flag,
 * and a click callback. Each constructor converts a sync action, an async function or null into a
 * Func<Task>, so CallbackAsync is set to something callable once construction finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class ContextMenuEntry
{
    public string Label;

    public string Hotkey;
    
    public Func<Task> CallbackAsync;

    public List<ContextMenuEntry> SubItems;

    public bool Enabled = true;

    public ContextMenuEntry(string label, string hotkey = null, Action onClick = null, List<ContextMenuEntry> subItems = null)
    {
        Label = label;
        Hotkey = hotkey;
        SubItems = subItems;
        Enabled = true;

        // A null onClick still produces a callback, one that completes at once.
        CallbackAsync = () => {
            onClick?.Invoke();
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// Because both this overload and the first accept an optional delegate, a bare null must be
    /// cast to choose between them, as ContextMenuSeparator does.
    /// </summary>
    public ContextMenuEntry(string label, string hotkey = null, Func<Task> onClickTask = null, List<ContextMenuEntry> subItems = null)
    {
        Label = label;
        Hotkey = hotkey;
        SubItems = subItems;
        Enabled = true;
        CallbackAsync = onClickTask ?? (() => Task.CompletedTask);
    }

    /// <summary>
    /// This is the only constructor that accepts an enabled flag; here the hotkey and onClick are
    /// required arguments.
    /// </summary>
    public ContextMenuEntry(string label, string hotkey, Action onClick, bool enabled, List<ContextMenuEntry> subItems = null)
    {
        Label = label;
        Hotkey = hotkey;
        SubItems = subItems;
        Enabled = enabled;

        CallbackAsync = () => {
            onClick?.Invoke();
            return Task.CompletedTask;
        };
    }
}
