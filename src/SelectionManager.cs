/*
 * Keeps the selected items in the order they were added and reports each actual change through
 * OnSelectionChanged. Plain and Ctrl clicks set the anchor that a later Shift click measures its
 * range from.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The selected entities. A plain click selects one; Ctrl adds or removes one; Shift selects the
/// range, in the given order of all items, from the last plainly or Ctrl-clicked one.
/// </summary>
public class SelectionManager
{
    private readonly List<object> _selected = new();
    private object _anchor;

    public IReadOnlyList<object> Selected => _selected;

    public event Action<object, bool> OnSelectionChanged;

    public void Toggle(object item, bool ctrl, bool shift = false, List<object> all = null)
    {
        // Shift falls back to a plain or Ctrl click unless the anchor and the item are both in
        // all. With all as [A,B,C,D], anchor B and D clicked: from is 1, to is 3, the range is
        // B,C,D, and the anchor stays B.
        if (shift && all != null && _anchor != null && all.Contains(_anchor) && all.Contains(item))
        {
            int from = all.IndexOf(_anchor), to = all.IndexOf(item);
            var range = all.GetRange(Math.Min(from, to), Math.Abs(to - from) + 1);
            // Iterates a copy because Deselect removes from the list.
            foreach (var old in _selected.ToArray())
            {
                if (!range.Contains(old)) Deselect(old);
            }
            foreach (var each in range) Select(each);
            return;
        }

        _anchor = item;
        if (ctrl)
        {
            if (_selected.Contains(item)) Deselect(item);
            else Select(item);
            return;
        }

        foreach (var old in _selected.ToArray())
        {
            if (!Equals(old, item)) Deselect(old);
        }
        Select(item);
    }

    public void Clear()
    {
        _anchor = null;
        foreach (var old in _selected.ToArray()) Deselect(old);
    }

    /// <summary>
    /// Select and Deselect raise the event only on a real change, so a duplicate gives none.
    /// </summary>
    private void Select(object item)
    {
        if (_selected.Contains(item)) return;
        _selected.Add(item);
        OnSelectionChanged?.Invoke(item, true);
    }

    private void Deselect(object item)
    {
        if (!_selected.Remove(item)) return;
        OnSelectionChanged?.Invoke(item, false);
    }
}
