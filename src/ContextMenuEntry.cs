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

    public ContextMenuEntry(string label, string hotkey, Action callback, List<ContextMenuEntry> subItems = null)
    {
        Label = label;
        Hotkey = hotkey;
        SubItems = subItems;
        Enabled = true;

        CallbackAsync = () => {
            callback?.Invoke();
            return Task.CompletedTask;
        };
    }

    public ContextMenuEntry(string label, string hotkey, Func<Task> callbackAsync, List<ContextMenuEntry> subItems = null)
    {
        Label = label;
        Hotkey = hotkey;
        SubItems = subItems;
        Enabled = true;
        CallbackAsync = callbackAsync ?? (() => Task.CompletedTask);
    }

    public ContextMenuEntry(string label, string hotkey, Action callback, bool enabled, List<ContextMenuEntry> subItems = null)
    {
        Label = label;
        Hotkey = hotkey;
        SubItems = subItems;
        Enabled = enabled;

        CallbackAsync = () => {
            callback?.Invoke();
            return Task.CompletedTask;
        };
    }
}
