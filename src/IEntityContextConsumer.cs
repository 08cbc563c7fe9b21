/*
 * A receiver of changed entity lists, with an IsConsumerOpened flag.
 */
using System.Collections.Generic;

public interface IEntityContextConsumer
{
    bool IsConsumerOpened { get; }
    void ApplyEntitiesContextChange(List<IEntityContext> contextList);
}
