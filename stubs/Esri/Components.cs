// Stand-in for the ArcGIS Maps SDK for Unity (Esri.ArcGISMapsSDK.Components): the map, located objects and the map camera.
using System.Collections.Generic;
using Esri.GameEngine.Elevation;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Esri.GameEngine.View;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    public enum BasemapTypes
    {
        Basemap,
        VectorTileLayer
    }

    public enum ArcGISSurfacePlacementMode
    {
        AbsoluteHeight,
        RelativeToGround,
        OnTheGround
    }

    public class ArcGISElevationSource
    {
        public bool IsEnabled = true;
    }

    public class ArcGISMapElevation
    {
        public List<ArcGISElevationSource> ElevationSources = new List<ArcGISElevationSource> { new ArcGISElevationSource() };
    }

    // A globe without a renderer: the map keeps its settings as values, converts between geographic,
    // universe and engine coordinates, and adds the globe collider that Physics.Raycast hits.
    [RequireComponent(typeof(HPRoot))]
    public class ArcGISMapComponent : MonoBehaviour
    {
        public string APIKey { get; set; } = "";
        public ArcGISMapType MapType { get; set; } = ArcGISMapType.Global;
        public string Basemap { get; set; } = "";
        public BasemapTypes BasemapType { get; set; } = BasemapTypes.Basemap;
        public ArcGISMapElevation MapElevation { get; } = new ArcGISMapElevation();
        public ArcGISView View { get; } = new ArcGISView();

        private HPRoot Root => GetComponent<HPRoot>() ?? gameObject.AddComponent<HPRoot>();

        private void Awake()
        {
            if (!GetComponent<ArcGISGlobeCollider>())
            {
                gameObject.AddComponent<ArcGISGlobeCollider>();
            }
        }

        public bool HasSpatialReference() => true;

        public ArcGISPoint EngineToGeographic(Vector3 position) =>
            View.WorldToGeographic(Root.InverseTransformPoint(new double3(position.x, position.y, position.z)));

        public Vector3 GeographicToEngine(ArcGISPoint point)
        {
            double3 e = Root.TransformPoint(View.GeographicToWorld(point));
            return new Vector3((float)e.x, (float)e.y, (float)e.z);
        }
    }

    // Places its object at a geographic position with a heading, pitch and roll in the local east-up-north frame,
    // through the object's HPTransform; when the HPTransform moves, Position and Rotation follow it.
    [RequireComponent(typeof(HPTransform))]
    public class ArcGISLocationComponent : MonoBehaviour
    {
        private ArcGISPoint position;
        private ArcGISRotation rotation;
        private ArcGISSurfacePlacementMode surfacePlacementMode = ArcGISSurfacePlacementMode.AbsoluteHeight;
        private double surfacePlacementOffset;
        private int syncedVersion;
        private HPTransform hp;

        public ArcGISPoint Position
        {
            get
            {
                Sync();
                return position;
            }
            set
            {
                Sync();
                position = value;
                Place();
            }
        }

        public ArcGISRotation Rotation
        {
            get
            {
                Sync();
                return rotation;
            }
            set
            {
                Sync();
                rotation = value;
                Place();
            }
        }

        // Setting a mode on the ground, even the one it has, puts the object back on the ground at its offset.
        public ArcGISSurfacePlacementMode SurfacePlacementMode
        {
            get => surfacePlacementMode;
            set
            {
                if (value == surfacePlacementMode && value == ArcGISSurfacePlacementMode.AbsoluteHeight)
                {
                    return;
                }
                Sync();
                surfacePlacementMode = value;
                Place();
            }
        }

        public double SurfacePlacementOffset
        {
            get => surfacePlacementOffset;
            set
            {
                if (value == surfacePlacementOffset)
                {
                    return;
                }
                Sync();
                surfacePlacementOffset = value;
                Place();
            }
        }

        public static void SetPositionAndRotation(GameObject gameObject, ArcGISPoint position, ArcGISRotation rotation)
        {
            ArcGISLocationComponent location = gameObject.GetComponent<ArcGISLocationComponent>();
            location.Sync();
            location.position = position;
            location.rotation = rotation;
            location.Place();
        }

        private HPTransform Hp
        {
            get
            {
                if (!hp)
                {
                    hp = GetComponent<HPTransform>() ?? gameObject.AddComponent<HPTransform>();
                }
                return hp;
            }
        }

        private void Sync()
        {
            HPTransform h = Hp;
            h.Pull();
            if (h.Version == syncedVersion)
            {
                return;
            }
            double3 u = h.UniversePosition;
            ArcGISPoint p = Wgs84.ToPoint(u);
            position = new ArcGISPoint(p.X, p.Y, p.Z, position?.SpatialReference ?? p.SpatialReference);
            rotation = Wgs84.ToRotation(u, h.UniverseRotation);
            syncedVersion = h.Version;
        }

        // Surface placement sees flat ground at altitude 0, so "relative to ground" and "on the ground" put
        // the object at the offset.
        private void Place()
        {
            if (position == null)
            {
                return;
            }
            if (surfacePlacementMode != ArcGISSurfacePlacementMode.AbsoluteHeight)
            {
                position = new ArcGISPoint(position.X, position.Y, ArcGISElevationProvider.Ground + surfacePlacementOffset, position.SpatialReference);
            }
            double3 u = Wgs84.ToUniverse(position);
            Hp.SetUniverse(u, Wgs84.ToUniverseRotation(u, rotation));
            syncedVersion = Hp.Version;
        }
    }

    // Render settings of the map camera: kept as values.
    public class ArcGISCameraComponent : MonoBehaviour
    {
        public float qualityScalingFactor = 1;
        public float verticalFov = 60;
        public float horizontalFov = 80;
        public int viewportSizeX = 500;
        public int viewportSizeY = 500;
    }
}
