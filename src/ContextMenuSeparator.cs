/*
 * Marks an entry that ContextMenuItem renders as a blank divider row.
 */
using System;

public class ContextMenuSeparator : ContextMenuEntry
{
    public ContextMenuSeparator() : base("---", null, (Action)null)
    {
    }
}
