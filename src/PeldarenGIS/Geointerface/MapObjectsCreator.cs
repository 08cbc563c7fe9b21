/*
 * Creates a prefab instance under the map transform at a world position and attaches an ArcGIS
 * location component. The component places the object on the ground, offset by 10.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

namespace PeldarenGIS.Geointerface
{
    public class MapObjectsCreator
    {
        public static GameObject GetCreatedObject(GameObject prefab, Vector3 position, Transform mapTransform)
        {
            // Parenting happens before the position is set, so the given position is a world
            // position.
            GameObject created = UnityEngine.Object.Instantiate(prefab, mapTransform);
            created.transform.position = position;

            ArcGISLocationComponent location = created.AddComponent<ArcGISLocationComponent>();
            location.SurfacePlacementMode = ArcGISSurfacePlacementMode.OnTheGround;
            location.SurfacePlacementOffset = 10;
            return created;
        }
    }
}
