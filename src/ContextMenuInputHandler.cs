/*
 * Turns mouse clicks into showing and hiding the context menu. Init must supply the menu
 * controller and the controller bundle, and it caches the main camera. A left click outside the
 * menu hides it, and it also clears the workspace selection unless the click lands on one of the
 * listed UI components, on an open message box, or on a world SceneObject. A right click waits 0.3
 * seconds and then runs ShowMenu. ShowMenu finds a ContextMenuBuilder above the object under the
 * cursor, builds entries with a MapEnviroment, shows them at the mouse, and publishes a
 * ClickedOnMapMsg.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityBuildingBlocks;
using Enviroment;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using MVC.View.Explorer.ContextMenu;
using Nenuacho.SimpleMessenger.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using PeldarenGIS.Geointerface;

public class ContextMenuInputHandler : MonoBehaviour
{
    [SerializeField] private GameObject messageBoxPanel;
    [SerializeField] private MapCMB mapCMB;
    [SerializeField] private ArcGISMapComponent arcGISMapComponent;
    
    private ContextMenuController _menuController;
    private Camera _camera;
    private ExplorerControllers _explorerControllers;
    
    public void Init(ContextMenuController menuController, ExplorerControllers explorerControllers)
    {
        _menuController = menuController;
        _camera = Camera.main;
        _explorerControllers = explorerControllers;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
            HandleLeftClick();
        
        // Each press starts its own coroutine, so two quick presses show the menu twice.
        if (Input.GetMouseButtonDown(1))
            StartCoroutine(HandleRightClickWithDelay());
    }

    private void HandleLeftClick()
    {
        // Clicks inside the menu are left to the item buttons.
        if (IsClickInsideMenu())
        {
            return;
        }
        
        // RaycastUI returns only the topmost UI hit.
        GameObject clickedUI = RaycastUI();
        if (clickedUI != null)
        {
            if (clickedUI.GetComponentInParent<EntityStringInfo>() != null)
            {
                _menuController.Hide();
                return;
            }

            if (clickedUI.GetComponentInParent<EventStringInfo>() != null)
            {
                _menuController.Hide();
                return;
            }

            if (clickedUI.GetComponentInParent<SceneObject>() != null)
            {
                _menuController.Hide();
                return;
            }
            
            // While the message box flag is set, a UI click hides the menu but skips the workspace
            // clear below.
            if (SystemBoxView.IsMessageBoxEnabled)
            {
                _menuController.Hide();
                return;
            }
        }
        
        // A UI hit that matched none of the checks above also reaches this point; a SceneObject in
        // the world keeps both the selection and the menu.
        var clickedGO = RaycastWorld();
        if (clickedGO != null)
        {
            if (clickedGO.GetComponentInParent<SceneObject>() != null)
                return;
        }
        
        _explorerControllers.WorkspaceController.Clear();
        _menuController.Hide();
    }

    private IEnumerator HandleRightClickWithDelay()
    {
        // The mouse position is read after this wait, so the menu opens where the cursor is at
        // that moment.
        yield return new WaitForSeconds(0.3f);
        ShowMenu();
    }

    /// <summary>
    /// A caller may pass the target; otherwise UI hits are tried first, then world hits.
    /// </summary>
    public void ShowMenu(GameObject go = null)
    {
        if (go == null)
        {
            go = RaycastUI();
            if (go == null)
                go = RaycastWorld();
        }

        if (go == null) return;

        ContextMenuBuilder builder = go.GetComponentInParent<ContextMenuBuilder>();
        // A null builder fails this pattern; for explorer-panel or map builders, existing
        // selections are dropped unless the property panel is open.
        if (builder is ExplorerPanelCMB or MapCMB)
        {
            if (!MVC.EntityProperty.PropPanelController.IsPanelOpen)
            {
                _explorerControllers.EventController.SelectionManager.Clear();
                _explorerControllers.WorkspaceController.Clear();   
            }
        }
        
        MapEnviroment mapEnviroment = GetMapEnvironment();
        // No builder gives null items, so nothing is shown.
        List<ContextMenuEntry> items = builder?.GetMenu(_explorerControllers, mapEnviroment);

        if (items?.Count > 0)
        {
            _menuController.Show(items, Input.mousePosition);
            // ArcGISPoint is null here when GetMapEnvironment found no hit.
            Dispatcher.Default.Pub(new ClickedOnMapMsg(mapEnviroment.ArcGISPoint));
        }
    }

    /// <summary>
    /// Over UI tagged Explorer or TopBar, the point comes from a ray through the screen centre
    /// instead of the cursor; otherwise the cursor's world hit is converted to geographic
    /// coordinates. If the chosen ray hits nothing, the point stays null.
    /// </summary>
    private MapEnviroment GetMapEnvironment()
    {
        Vector3 mousePosition = Input.mousePosition;

        ArcGISPoint arcGISPoint = null;

        var pointerData = new PointerEventData(EventSystem.current)
        {
            position = mousePosition,
        };

        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        bool overProtectedUi = results.Any(r => r.gameObject.CompareTag("Explorer") || r.gameObject.CompareTag("TopBar"));

        if (Physics.Raycast(_camera.ScreenPointToRay(mousePosition), out RaycastHit hit))
        {
            if (overProtectedUi)
            {
                Ray centerRay = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
                if (Physics.Raycast(centerRay, out RaycastHit centerHit))
                {
                    ArcGISPoint p = arcGISMapComponent.EngineToGeographic(centerHit.point);
                    arcGISPoint = new ArcGISPoint(p.X, p.Y, p.Z, p.SpatialReference);
                }
            }
            else
            {
                ArcGISPoint p = arcGISMapComponent.EngineToGeographic(hit.point);
                arcGISPoint = new ArcGISPoint(p.X, p.Y, p.Z, p.SpatialReference);
            }
        }
        else
        {
            if (overProtectedUi)
            {
                Ray centerRay = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
                if (Physics.Raycast(centerRay, out RaycastHit centerHit))
                {
                    ArcGISPoint p = arcGISMapComponent.EngineToGeographic(centerHit.point);
                    arcGISPoint = new ArcGISPoint(p.X, p.Y, p.Z, p.SpatialReference);
                }
            }
        }
        
        return new MapEnviroment(mousePosition, arcGISPoint);
    }

    private GameObject RaycastUI()
    {
        var pointerData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };
        
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        
        // EventSystem.RaycastAll sorts its results, so index 0 is the frontmost hit.
        if (results.Count == 0) return null;
        
        return results[0].gameObject;
    }

    private GameObject RaycastWorld()
    {
        if (Physics.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
            return hit.collider.gameObject;

        return null;
    }

    private bool IsClickInsideMenu()
    {
        var pointerData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };
        
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        
        foreach (var result in results)
        {
            // Any hit, not only the topmost, that has a ContextMenuController above it counts as
            // inside.
            var parentMenu = result.gameObject.GetComponentInParent<ContextMenuController>();
            if (parentMenu != null)
                return true;
        }
        return false;
    }
}
