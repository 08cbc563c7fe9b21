using System.Collections.Generic;
using Enviroment;
using UnityEngine;

/// <summary>
/// Builds the right-click menu of the object it sits on.
/// </summary>
public abstract class ContextMenuBuilder : MonoBehaviour
{
    public abstract List<ContextMenuEntry> GetMenu(ExplorerControllers controllers, MapEnviroment mapEnviroment);
}
