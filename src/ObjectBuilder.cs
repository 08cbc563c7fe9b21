using Esri.ArcGISMapsSDK.Components;
using MVC.EntityProperty;
using MVC.Login;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Base for builders that turn a batch of entity contexts into scene objects.
/// </summary>
public abstract class ObjectBuilder : MonoBehaviour
{
    public abstract Task<List<GameObject>> HandleEntitiesBatchCreated(List<IEntityContext> contexts);
}
