/*
 * On Awake, copies the ArcGIS API key from the current user's info onto this GameObject's
 * ArcGISMapComponent.
 */
using Esri.ArcGISMapsSDK.Components;
using Shared;
using UnityEngine;

namespace API
{
    public class ArcGISMapService : MonoBehaviour
    {
        private void Awake()
        {
            var arcGisMapComponent = GetComponent<ArcGISMapComponent>();
            arcGisMapComponent.APIKey = UserHolder.UserInfo.ArcGisKey;
        }
    }
}
