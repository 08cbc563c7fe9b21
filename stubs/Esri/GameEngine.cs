// Stand-in for the ArcGIS Maps SDK for Unity (Esri.GameEngine): points, rotations, the view and elevation queries.
using System;
using System.Collections.Generic;
using Esri.GameEngine.Elevation;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;

namespace Esri.GameEngine.Geometry
{
    public class ArcGISSpatialReference
    {
        internal readonly int Wkid;

        public ArcGISSpatialReference(int wkid)
        {
            Wkid = wkid;
        }

        // For copies made by Object.Instantiate.
        private ArcGISSpatialReference()
        {
        }

        public static ArcGISSpatialReference WGS84() => new ArcGISSpatialReference(4326);
    }

    public class ArcGISPoint
    {
        // For copies made by Object.Instantiate.
        private ArcGISPoint()
        {
        }

        public ArcGISPoint(double x, double y, double z)
            : this(x, y, z, null)
        {
        }

        public ArcGISPoint(double x, double y, double z, ArcGISSpatialReference spatialReference)
        {
            X = x;
            Y = y;
            Z = z;
            SpatialReference = spatialReference;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public ArcGISSpatialReference SpatialReference { get; }
    }

    public struct ArcGISRotation
    {
        public ArcGISRotation(double heading, double pitch, double roll)
        {
            Heading = heading;
            Pitch = pitch;
            Roll = roll;
        }

        public double Heading { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
    }
}

namespace Esri.GameEngine.Map
{
    public enum ArcGISMapType
    {
        Global
    }
}

namespace Esri.GameEngine.View
{
    // "World" here is universe space: earth-centred WGS84 metres with Unity axes.
    public class ArcGISView
    {
        public ArcGISElevationProvider ElevationProvider { get; } = new ArcGISElevationProvider();

        public double3 GeographicToWorld(ArcGISPoint point) => Wgs84.ToUniverse(point);

        public ArcGISPoint WorldToGeographic(double3 position) => Wgs84.ToPoint(position);

        public double4x4 GetENUReference(double3 position) => Wgs84.EnuReference(position);

        public double AltitudeAtCartesianPosition(double3 position)
        {
            Wgs84.ToGeographic(position, out _, out _, out double alt);
            return alt;
        }
    }
}

namespace Esri.GameEngine.Elevation
{
    public enum ArcGISElevationMode
    {
        SceneMinimumElevation
    }

    public class ArcGISElevationMonitor
    {
        public Action<ArcGISPoint> PositionChanged;

        internal readonly ArcGISPoint Position;
        internal readonly double Offset;

        public ArcGISElevationMonitor(ArcGISPoint position, ArcGISElevationMode mode, double offset)
        {
            Position = position;
            Offset = offset;
        }
    }

    // There is no terrain: the ground is the ellipsoid, altitude 0 everywhere.
    public class ArcGISElevationProvider
    {
        internal const double Ground = 0;

        private readonly List<ArcGISElevationMonitor> monitors = new List<ArcGISElevationMonitor>();

        public void RegisterMonitor(ArcGISElevationMonitor monitor)
        {
            monitors.Add(monitor);
            ArcGISPoint p = monitor.Position;
            // This stub answers once, synchronously, during registration, with altitude Ground
            // plus the offset. The SDK instead reports heights from its elevation sources as their
            // data loads.
            monitor.PositionChanged?.Invoke(new ArcGISPoint(p.X, p.Y, Ground + monitor.Offset, p.SpatialReference));
        }

        public void UnregisterMonitor(ArcGISElevationMonitor monitor)
        {
            monitors.Remove(monitor);
        }
    }
}
