// Stand-in for the ArcGIS Maps SDK for Unity (Esri.ArcGISMapsSDK.Utils.Math): view helpers.
using Esri.GameEngine.View;
using Unity.Mathematics;

namespace Esri.ArcGISMapsSDK.Utils.Math
{
    public static class ArcGISViewExtensions
    {
        public static double4x4 GetENUReference(ArcGISView view, double3 position) => view.GetENUReference(position);
    }
}
