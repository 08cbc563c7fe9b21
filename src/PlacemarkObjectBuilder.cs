/*
 * Builds marker objects for a batch of placemark contexts. CreateSceneObjectByGeo instantiates the
 * marker, places it geographically, scales the icon and label, and widens the colliders. The batch
 * method then sets an optional icon from image bytes, cleans the name and picks one of two label
 * layouts, depending on whether the name contains '&'.
 */
using Esri.ArcGISMapsSDK.Components;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using PeldarenGIS.Geointerface;

public class PlacemarkObjectBuilder : ObjectBuilder
{
    [SerializeField] private GameObject _markerPrefab;
    [SerializeField] private ArcGISMapComponent arcGISMapComponent;
    [SerializeField] private Camera _uiCamera;

    public override async Task<List<GameObject>> HandleEntitiesBatchCreated(List<IEntityContext> contexts)
    {
        // A batch with any context that is not a PlacemarkContext yields null rather than an empty
        // list, so callers must check for null.
        if (contexts.Any(c => !(c is PlacemarkContext)))
        {
            return null;
        }

        List<PlacemarkContext> placemarkContexts = contexts.Cast<PlacemarkContext>().ToList();

        List<GameObject> createdObjects = new List<GameObject>();
        foreach (PlacemarkContext context in placemarkContexts)
        {
            if (context.Table is ObjectTable table)
            {
                PropertyObjectTable propertyTable = context.PropertyObjectTable;
                if (propertyTable != null)
                {
                    // Only the longitude and latitude of this point are used when placing the
                    // marker; its height is set inside CreateSceneObjectByGeo.
                    GeoPoint marker = new GeoPoint(
                        table.Longitude,
                        table.Latitude,
                        table.Altitude);

                    GameObject newObj = CreateSceneObjectByGeo(marker, propertyTable.ImageSize, propertyTable.NameSize);
                    var comonents = newObj.GetComponent<PlacemarkerObject>().Comonents;
                    newObj.GetComponent<Canvas>().worldCamera = _uiCamera;

                    if (table.ImageData != null)
                    {
                        // The 2×2 size is only a starting point; LoadImage resizes the texture to
                        // the decoded image. The sprite pivot is at its centre.
                        var texture = new Texture2D(2, 2);
                        texture.LoadImage(table.ImageData);
                        var sprite = Sprite.Create(
                            texture,
                            new Rect(0.0f, 0.0f, texture.width, texture.height),
                            new Vector2(0.5f, 0.5f)
                        );
                        comonents.Icon.sprite = sprite;
                    }

                    // Also catches markers that got no image data and whose prefab has no default
                    // sprite.
                    if (comonents.Icon.sprite == null)
                    {
                        comonents.MaskWrapper.gameObject.SetActive(false);
                    }

                    string placemarkName = table.Name;
                    // Keeps the unprocessed name before the symbols and bracketed parts are
                    // stripped out.
                    comonents.RootLable = placemarkName;
                    placemarkName = placemarkName.Replace("#", "").Replace("|", "").Replace("@", "");
                    // Removes every bracketed group. For example, "Tower (old)#" becomes "Tower
                    // (old)" and then "Tower ", keeping the trailing space.
                    placemarkName = Regex.Replace(placemarkName, @"\([^)]*\)", "");

                    // Without '&', the label sits inside the mask with no background and is moved
                    // down by 1.4 times the text height. A 50-unit text height gives y = −70.
                    if (!placemarkName.Contains("&"))
                    {
                        RectTransform maskTextTransform = comonents.MaskText.GetComponent<RectTransform>();
                        comonents.LableBackground.gameObject.SetActive(false);
                        float verticalMovment = -maskTextTransform.rect.height * 1.4f;
                        maskTextTransform.anchoredPosition = new Vector2(0, verticalMovment);

                        comonents.Lable.fontMaterial.SetFloat("_OutlineWidth", 0.35f);
                        comonents.Lable.fontMaterial.SetFloat("_FaceDilate", 0.28f); // чуть расширить текст для реального bold
                    }
                    else
                    {
                        // With '&', the name loses every '&' and is capped at 20 characters. The
                        // label width then grows by 37.5 for each character after the first: 1
                        // character gives 187.5, 20 characters give 900, and an empty name gives
                        // 150.
                        placemarkName = placemarkName.Replace("&", "");
                        comonents.MaskWrapper.gameObject.SetActive(false);
                        comonents.Lable.enableWordWrapping = false;

                        if (placemarkName.Length > 20)
                        {
                            placemarkName = placemarkName.Substring(0, 20);
                        }

                        var lableRectTransform = comonents.LableTransform;
                        float calcWidth = 187.5f + 37.5f * (placemarkName.Length - 1);
                        lableRectTransform.sizeDelta = new Vector2(calcWidth, lableRectTransform.sizeDelta.y);

                        comonents.Lable.fontMaterial.SetFloat("_OutlineWidth", 0f);
                        comonents.Lable.fontMaterial.SetFloat("_FaceDilate", -0.14f);
                    }

                    comonents.Lable.text = placemarkName;

                    createdObjects.Add(newObj);
                }
            }
        }

        return createdObjects;
    }

    /// <summary>
    /// The collider widths computed here use the label size at this point, before the batch
    /// method's '&amp;' branch changes the label width.
    /// </summary>
    private GameObject CreateSceneObjectByGeo(GeoPoint geoPoint, float spriteScale, float textScale)
    {
        GameObject markerInstance = UnityEngine.Object.Instantiate(_markerPrefab, transform);
        PlacemarkComonents components = markerInstance.GetComponent<PlacemarkerObject>().Comonents;
        ArcGISLocationComponent markerLocationComponent = markerInstance.GetComponent<ArcGISLocationComponent>();
        // Altitude is fixed at 80, but the on-ground placement set later positions the marker
        // relative to the surface, with an offset of 30.
        markerLocationComponent.Position = new Esri.GameEngine.Geometry.ArcGISPoint(geoPoint.Longitude, geoPoint.Latitude, 80,
            new Esri.GameEngine.Geometry.ArcGISSpatialReference(4326));

        RectTransform lableTransform = components.LableTransform;
        Transform iconTransform = components.Icon.transform;
        lableTransform.localScale = new Vector3(textScale, textScale, textScale);
        // The icon is scaled to 0.6 of spriteScale; a scale of 2 gives 1.2.
        float iconScaleFactor = spriteScale * 0.6f;
        iconTransform.localScale = new Vector3(iconScaleFactor, iconScaleFactor, iconScaleFactor);

        BoxCollider wrapperCollider = markerInstance.GetComponent<BoxCollider>();
        BoxCollider helperCollider = components.ColliderHelper;

        RectTransform imageRect = components.Icon.GetComponent<RectTransform>();
        RectTransform textRect = components.LableTransform;

        // Widths are measured after scaling. An icon 100 wide at scale 1.2 gives 120, a label 300
        // wide at scale 0.5 gives 150, so the collider width becomes 150.
        float imageWidth = imageRect.rect.width * imageRect.localScale.x;
        float textWidth = textRect.rect.width * textRect.localScale.x;

        float maxWidth = Mathf.Max(imageWidth, textWidth);

        // Обновляем wrapper
        wrapperCollider.size = new Vector3(
            maxWidth,
            wrapperCollider.size.y,
            wrapperCollider.size.z
        );

        // Обновляем helper
        components.ColliderHelper.size = new Vector3(
            wrapperCollider.size.x,
            helperCollider.size.y,
            helperCollider.size.z
        );
        markerLocationComponent.SurfacePlacementMode = ArcGISSurfacePlacementMode.OnTheGround;
        markerLocationComponent.SurfacePlacementOffset = 30;
        // Only scales below 1 pull the icon and label together. A scale of 0.5 gives spacing −400.
        // Lerp clamps its factor, so a scale of 0 or less gives −800.
        if (spriteScale < 1)
        {
            components.VerticalGroup.spacing = -Mathf.Lerp(0, 800, 1 - spriteScale);
        }
        return markerInstance;
    }

}
