/*
 * Base component for builders that turn a batch of entity contexts into spawned game objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public abstract class ObjectBuilder : MonoBehaviour
{
    public abstract Task<List<GameObject>> HandleEntitiesBatchCreated(List<IEntityContext> contexts);
}
