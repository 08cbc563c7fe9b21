/*
 * Builds, sizes and places a popup context menu from a list of entries. Show empties both
 * containers, spawns one item per entry, sizes the main container from the widest label and the
 * summed item heights, forces a layout pass, and then clamps the position to the screen before
 * converting it into canvas space. ShowSubMenu repeats the spawn-and-size steps in the sub-menu
 * container but does not move it. Spawned items are tracked in two lists, which Clear,
 * ClearSubMenu and Hide destroy. Start caches the canvas and scaler; PositionMenuWithinBounds
 * fetches the canvas again if it is missing, but not the scaler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContextMenuController : MonoBehaviour
{
    [Header("Containers")]
    public RectTransform Container;
    public RectTransform SubMenuContainer;
    public ContextMenuItem ItemPrefab;

    [Header("Menu Size Offset (expand from center)")]
    [SerializeField] private float widthOffset = 0f;
    [SerializeField] private float heightOffset = 0f;

    /// <summary>
    /// Items spawned for the main menu; Clear destroys the objects in this list rather than walking
    /// the container's children.
    /// </summary>
    private readonly List<GameObject> spawnedItems = new();
    private readonly List<GameObject> spawnedSubItems = new();
    private Canvas rootCanvas;
    private CanvasScaler canvasScaler;

    void Start()
    {
        rootCanvas = GetComponentInParent<Canvas>();
        // Stays null when there is no parent canvas, and GetActualMenuSize then applies no
        // scaling.
        canvasScaler = rootCanvas?.GetComponent<CanvasScaler>();
    }

    public void Show(List<ContextMenuEntry> entries, Vector2 position)
    {
        // Walks backwards because each DestroyImmediate removes the child at once and shifts the
        // later indices; the prefab is skipped in case it sits inside the container.
        for (int i = Container.childCount - 1; i >= 0; i--)
        {
            Transform child = Container.GetChild(i);
            if (child != ItemPrefab.transform)
            {
                DestroyImmediate(child.gameObject);
            }
        }
        for (int i = SubMenuContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = SubMenuContainer.GetChild(i);
            if (child != ItemPrefab.transform)
            {
                DestroyImmediate(child.gameObject);
            }
        }
        
        // The objects were already destroyed above, so the lists only need emptying.
        spawnedItems.Clear();
        spawnedSubItems.Clear();
        
        Container.sizeDelta = Vector2.zero;
        SubMenuContainer.sizeDelta = Vector2.zero;

        gameObject.SetActive(true);
        // A top-left pivot makes the click point the menu's top-left corner, which is why the
        // bounds check subtracts the menu height from y.
        Container.pivot = new Vector2(0f, 1f);

        float baseWidth = 0f;
        float totalHeight = 0f;

        foreach (var entry in entries)
        {
            var item = Instantiate(ItemPrefab, Container);
            item.Init(entry, this, null);
            spawnedItems.Add(item.gameObject);

            // Uses half the label's preferred width, so labels of 180 and 240 give a baseWidth of
            // 120, to which widthOffset is added later.
            float labelWidth = item.Label.preferredWidth / 2f;
            if (labelWidth > baseWidth)
            {
                baseWidth = labelWidth;
            }
            
            // Init has already run, so a separator contributes the 10-unit height it set on
            // itself.
            totalHeight += item.transform.GetComponent<RectTransform>().sizeDelta.y;
        }
        
        ApplyCenteredSize(Container, baseWidth, totalHeight);
        // The canvases are updated around the rebuild so that Container.rect holds the new size
        // before GetActualMenuSize reads it.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(Container);
        Canvas.ForceUpdateCanvases();
        
        var paddingX = 10f;
        // Shifts the menu 10 units right of the cursor.
        PositionMenuWithinBounds(position + new Vector2(paddingX, 0f));
    }
    
    private void PositionMenuWithinBounds(Vector2 clickPosition)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(Container);
        Canvas.ForceUpdateCanvases();
        
        if (rootCanvas == null)
        {
            rootCanvas = GetComponentInParent<Canvas>();
        }
        
        Vector2 menuSize = GetActualMenuSize();
        Vector2 position = clickPosition;
        
        // With a width of 1920, a 300-wide menu clicked at x 1800 moves to 1620; a click at y 100
        // with a menu 250 high is raised to 250, so the bottom edge lands at 0.
        if (position.x + menuSize.x > Screen.width)
            position.x = Screen.width - menuSize.x;
        
        if (position.x < 0)
            position.x = 0;
        
        if (position.y - menuSize.y < 0)
            position.y = menuSize.y;
        
        if (position.y > Screen.height) 
            position.y = Screen.height;
        
        Vector3 finalPosition;
        // For camera and world-space canvases, the clamped screen point is turned into a world
        // point at the menu's current screen depth, and its own z is kept.
        if (rootCanvas != null && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            Camera canvasCamera = rootCanvas.worldCamera ?? Camera.main;
            finalPosition = canvasCamera.ScreenToWorldPoint(new Vector3(position.x, position.y, canvasCamera.WorldToScreenPoint(transform.position).z));
            finalPosition.z = transform.position.z;
        }
        else
        {
            // On an overlay canvas, screen pixels and world position coincide.
            finalPosition = position;
        }
        
        transform.position = finalPosition;
    }
    
    private Vector2 GetActualMenuSize()
    {
        // The rect size is in canvas units and is scaled here to screen pixels so that it matches
        // Screen.width and Screen.height.
        Vector2 size = new Vector2(Container.rect.width, Container.rect.height);
        
        if (rootCanvas != null && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            size *= rootCanvas.scaleFactor;
        }
        else if (canvasScaler != null && canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ConstantPixelSize)
        {
            // Overlay canvases with a scaling mode other than constant pixel size use the computed
            // reference scale.
            size *= GetCanvasReferenceScale();
        }
        
        return size;
    }
    
    /// <summary>
    /// In ScaleWithScreenSize mode, divides by the reference width when the screen is relatively
    /// wider, otherwise by the reference height; a 2560x1080 screen against 1920x1080 gives
    /// 2560/1920 ≈ 1.33.
    /// </summary>
    private float GetCanvasReferenceScale()
    {
        if (canvasScaler == null)
            return 1f;
        
        if (canvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
        {
            float screenAspect = (float)Screen.width / Screen.height;
            float referenceAspect = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
            
            if (screenAspect >= referenceAspect)
            {
                return Screen.width / canvasScaler.referenceResolution.x;
            }
            else
            {
                return Screen.height / canvasScaler.referenceResolution.y;
            }
        }
        
        // Other scale modes return the scaler's own scaleFactor.
        return canvasScaler.scaleFactor;
    }

    public void ShowSubMenu(List<ContextMenuEntry> subEntries)
    {
        // A null or empty list just removes any open sub-menu.
        if (subEntries == null || subEntries.Count == 0)
        {
            ClearSubMenu();
            return;
        }
        
        ClearSubMenu();
        // A centre pivot makes the size change grow from the middle of the container.
        SubMenuContainer.pivot = new Vector2(0.5f, 0.5f);

        float baseWidth = 0f;
        float totalHeight = 0f;

        foreach (var entry in subEntries)
        {
            var item = Instantiate(ItemPrefab, SubMenuContainer);
            item.Init(entry, this, null);
            spawnedSubItems.Add(item.gameObject);

            float labelWidth = item.Label.preferredWidth / 2f;
            if (labelWidth > baseWidth)
            {
                baseWidth = labelWidth;
            }
            
            totalHeight += item.transform.GetComponent<RectTransform>().sizeDelta.y;
        }
        
        // Unlike Show, nothing is repositioned, so the sub-menu stays wherever SubMenuContainer
        // already sits.
        ApplyCenteredSize(SubMenuContainer, baseWidth, totalHeight);
    }
    
    /// <summary>
    /// Adds the serialized offsets to the measured size, so a baseWidth of 120 with a widthOffset
    /// of 20 gives a width of 140.
    /// </summary>
    private void ApplyCenteredSize(RectTransform rect, float baseWidth, float baseHeight)
    {
        float finalWidth = baseWidth + widthOffset;
        float finalHeight = baseHeight + heightOffset;
        rect.sizeDelta = new Vector2(finalWidth, finalHeight);
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }
    
    private void Clear()
    {
        foreach (var go in spawnedItems)
        {
            // The null check covers items that Show already destroyed through the container.
            if (go != null) DestroyImmediate(go);
        }
        spawnedItems.Clear();
    }
    
    private void ClearSubMenu()
    {
        foreach (var go in spawnedSubItems)
        {
            if (go != null) DestroyImmediate(go);
        }
        spawnedSubItems.Clear();
    }

    /// <summary>
    /// Show reactivates the object, so Hide followed by Show reuses this same instance.
    /// </summary>
    public void Hide()
    {
        Clear();
        ClearSubMenu();
        gameObject.SetActive(false);
    }
}
