using System.Collections.Generic;
using System.Linq;

namespace MVC.Models.Builders
{
    public class ClipContextBuilder
    {
        /// <summary>
        /// A new, unsaved clip of the event. It shows the event's entities (the same instances);
        /// entitiesToAdd, the entities selected in the event, are remembered in
        /// SelectedEntitiesFromEvent.
        /// </summary>
        public ClipContext Build(EventContext eventContext, ClipType clipType, string name, int order, List<IEntityClipContext> entitiesToAdd = null)
        {
            var table = new ClipTable
            {
                EventTableId = eventContext.EventTable.Id,
                Name = name,
                Order = order,
                ClipType = (int)clipType
            };

            var entities = eventContext.Entities.OfType<IEntityClipContext>().ToList();

            return new ClipContext(eventContext.EventTable, table, entities)
            {
                SelectedEntitiesFromEvent = entitiesToAdd?.ToList() ?? new List<IEntityClipContext>()
            };
        }
    }
}
