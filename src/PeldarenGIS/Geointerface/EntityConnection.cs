using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;
using static System.Net.Mime.MediaTypeNames;

namespace PeldarenGIS.Geointerface
{
    public class EntityConnection
    {
        public IEntityClipContext Context;
        public SceneObject SceneObject;
    }
}
