/*
 * Passes the changed entities along with the source that raised them.
 */
using System;
using System.Collections.Generic;

public interface IEntityContextSource
{
    Action<List<IEntityContext>, IEntityContextSource> OnEntitiesContextChanged { get; set; }
}
