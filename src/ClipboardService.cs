/*
 * Holds a copied list of entity clip contexts and the event they came from, running the items
 * through EntityCloner on copy and again on each paste request.
 */
using System.Collections.Generic;
using System.Linq;

public class ClipboardService
{
    public List<IEntityClipContext> Buffer { get; private set; }
    public EventContext SourceEvent { get; private set; }
    
    private EntityCloner _cloner = new EntityCloner();
     
    public void Copy(List<IEntityClipContext> list, EventContext source)
    {
        if (list == null || list.Count == 0) return;
        
        // Private items trigger a warning, but copying still goes ahead with the rest.
        if (list.Any(c => c.IsPrivate))
        {
            MessageBoxService.Instance.Show(
                new SystemMsgRequest(
                        "This item cannot be copied because it has not been shared with the event. Please share the item with the event first and try again.",
                        MessageType.Warning
                    )
                    .Ok(() => { })
            );
        }

        var nonPrivatesItems = list.Where(c => !c.IsPrivate).ToList();
        
        Buffer = _cloner.Clone(nonPrivatesItems);
        // This is set even when every item was private and nothing shareable was buffered.
        SourceEvent = source;
    }

    public List<IEntityClipContext> GetPasteBuffer()
    {
        // Returns null rather than an empty list when nothing is buffered, which is the same
        // condition under which CanPaste is false.
        if (Buffer == null || Buffer.Count == 0) return null;
        return _cloner.Clone(Buffer);
    }

    public bool CanPaste() =>
        Buffer != null && Buffer.Count > 0;
}
