// Stand-in for the ArcGIS Maps SDK for Unity: WGS84 ellipsoid math in universe coordinates and the globe collider.
using System;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

namespace Esri
{
    // Universe coordinates: WGS84 earth-centred metres with Unity axes (x = ECEF X, y = ECEF Z, z = ECEF Y).
    internal static class Wgs84
    {
        internal const double A = 6378137.0;
        internal const double F = 1.0 / 298.257223563;
        internal const double B = A * (1.0 - F);
        internal const double E2 = F * (2.0 - F);
        private const double Deg = Math.PI / 180.0;

        internal static double3 ToUniverse(double lon, double lat, double alt)
        {
            double phi = lat * Deg;
            double lam = lon * Deg;
            double sinPhi = Math.Sin(phi);
            double cosPhi = Math.Cos(phi);
            double n = A / Math.Sqrt(1.0 - E2 * sinPhi * sinPhi);
            return new double3((n + alt) * cosPhi * Math.Cos(lam), (n * (1.0 - E2) + alt) * sinPhi, (n + alt) * cosPhi * Math.Sin(lam));
        }

        internal static void ToGeographic(double3 u, out double lon, out double lat, out double alt)
        {
            double p = Math.Sqrt(u.x * u.x + u.z * u.z);
            double phi = Math.Atan2(u.y, p * (1.0 - E2));
            for (int i = 0; i < 8; i++)
            {
                double s = Math.Sin(phi);
                double n = A / Math.Sqrt(1.0 - E2 * s * s);
                phi = Math.Atan2(u.y + E2 * n * s, p);
            }
            double sin = Math.Sin(phi);
            double cos = Math.Cos(phi);
            alt = p * cos + u.y * sin - A * Math.Sqrt(1.0 - E2 * sin * sin);
            lat = phi / Deg;
            lon = Math.Atan2(u.z, u.x) / Deg;
        }

        internal static ArcGISPoint ToPoint(double3 u)
        {
            ToGeographic(u, out double lon, out double lat, out double alt);
            return new ArcGISPoint(lon, lat, alt, ArcGISSpatialReference.WGS84());
        }

        internal static double3 ToUniverse(ArcGISPoint p) => ToUniverse(p.X, p.Y, p.Z);

        // East, up and north unit vectors of the ellipsoid at the geodetic position of u.
        internal static void Enu(double3 u, out double3 east, out double3 up, out double3 north)
        {
            ToGeographic(u, out double lon, out double lat, out _);
            double sl = Math.Sin(lon * Deg);
            double cl = Math.Cos(lon * Deg);
            double sp = Math.Sin(lat * Deg);
            double cp = Math.Cos(lat * Deg);
            east = new double3(-sl, 0, cl);
            up = new double3(cp * cl, sp, cp * sl);
            north = new double3(-sp * cl, cp, -sp * sl);
        }

        internal static double4x4 EnuReference(double3 u)
        {
            Enu(u, out double3 east, out double3 up, out double3 north);
            return new double4x4(new double4(east, 0), new double4(up, 0), new double4(north, 0), new double4(u, 1));
        }

        internal static DQuat EnuRotation(double3 u)
        {
            Enu(u, out double3 east, out double3 up, out double3 north);
            return DQuat.FromFrame(east, up, north);
        }

        // Heading turns clockwise from north, pitch 0 looks straight down and 90 at the horizon, roll banks right.
        // Looking straight down or up, the heading is read from the up axis and the roll is 0.
        internal static quaternion ToUniverseRotation(double3 u, ArcGISRotation r)
        {
            DQuat local = DQuat.Axis(new double3(0, 1, 0), r.Heading)
                * DQuat.Axis(new double3(1, 0, 0), 90.0 - r.Pitch)
                * DQuat.Axis(new double3(0, 0, 1), -r.Roll);
            return (EnuRotation(u) * local).ToQuaternion();
        }

        internal static ArcGISRotation ToRotation(double3 u, quaternion q)
        {
            DQuat local = EnuRotation(u).Conjugate() * DQuat.From(q);
            double3 f = local.Rotate(new double3(0, 0, 1));
            double3 up = local.Rotate(new double3(0, 1, 0));
            double3 right = local.Rotate(new double3(1, 0, 0));
            double pitch = 90.0 - Math.Asin(Math.Clamp(-f.y, -1.0, 1.0)) / Deg;
            double heading;
            double roll = 0;
            if (f.x * f.x + f.z * f.z > 1e-6)
            {
                heading = Math.Atan2(f.x, f.z);
                roll = -Math.Atan2(right.y, up.y) / Deg;
            }
            else
            {
                heading = f.y < 0 ? Math.Atan2(up.x, up.z) : Math.Atan2(-up.x, -up.z);
            }
            heading = (heading / Deg % 360.0 + 360.0) % 360.0;
            return new ArcGISRotation(heading, pitch, roll + 0.0);
        }

        // Nearest entry point of a ray into the ellipsoid with equatorial radius ra and polar radius rb;
        // none from inside or behind.
        internal static bool Intersect(double3 origin, double3 dir, double ra, double rb, out double distance)
        {
            distance = 0;
            double3 o = new double3(origin.x / ra, origin.y / rb, origin.z / ra);
            double3 d = new double3(dir.x / ra, dir.y / rb, dir.z / ra);
            double a = math.dot(d, d);
            double b = 2.0 * math.dot(o, d);
            double c = math.dot(o, o) - 1.0;
            double disc = b * b - 4.0 * a * c;
            if (c < 0 || disc < 0 || a == 0)
            {
                return false;
            }
            distance = (-b - Math.Sqrt(disc)) / (2.0 * a);
            return distance >= 0;
        }

        internal static double3 Normal(double3 p) => math.normalize(new double3(p.x / (A * A), p.y / (B * B), p.z / (A * A)));
    }

    internal struct DQuat
    {
        internal double X;
        internal double Y;
        internal double Z;
        internal double W;

        internal DQuat(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal static DQuat From(quaternion q)
        {
            double x = q.value.x;
            double y = q.value.y;
            double z = q.value.z;
            double w = q.value.w;
            double n = Math.Sqrt(x * x + y * y + z * z + w * w);
            return n < 1e-12 ? new DQuat(0, 0, 0, 1) : new DQuat(x / n, y / n, z / n, w / n);
        }

        internal static DQuat Axis(double3 axis, double degrees)
        {
            double h = degrees * Math.PI / 360.0;
            double s = Math.Sin(h);
            return new DQuat(axis.x * s, axis.y * s, axis.z * s, Math.Cos(h));
        }

        // The rotation that turns unit vector a onto unit vector b.
        internal static DQuat FromTo(double3 a, double3 b)
        {
            double3 c = math.cross(a, b);
            var q = new DQuat(c.x, c.y, c.z, 1.0 + math.dot(a, b));
            double n = Math.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
            return n < 1e-12 ? new DQuat(0, 0, 0, 1) : new DQuat(q.X / n, q.Y / n, q.Z / n, q.W / n);
        }

        // The rotation whose columns (images of x, y, z) are the given orthonormal axes.
        internal static DQuat FromFrame(double3 x, double3 y, double3 z)
        {
            double trace = x.x + y.y + z.z;
            DQuat q;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                q = new DQuat((y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s, s / 4.0);
            }
            else if (x.x > y.y && x.x > z.z)
            {
                double s = Math.Sqrt(1.0 + x.x - y.y - z.z) * 2.0;
                q = new DQuat(s / 4.0, (y.x + x.y) / s, (z.x + x.z) / s, (y.z - z.y) / s);
            }
            else if (y.y > z.z)
            {
                double s = Math.Sqrt(1.0 + y.y - x.x - z.z) * 2.0;
                q = new DQuat((y.x + x.y) / s, s / 4.0, (z.y + y.z) / s, (z.x - x.z) / s);
            }
            else
            {
                double s = Math.Sqrt(1.0 + z.z - x.x - y.y) * 2.0;
                q = new DQuat((z.x + x.z) / s, (z.y + y.z) / s, s / 4.0, (x.y - y.x) / s);
            }
            double n = Math.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
            return new DQuat(q.X / n, q.Y / n, q.Z / n, q.W / n);
        }

        internal DQuat Conjugate() => new DQuat(-X, -Y, -Z, W);

        public static DQuat operator *(DQuat a, DQuat b) => new DQuat(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
            a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        internal double3 Rotate(double3 v)
        {
            var u = new double3(X, Y, Z);
            double3 t = 2.0 * math.cross(u, v);
            return v + W * t + math.cross(u, t);
        }

        internal quaternion ToQuaternion() => new quaternion((float)X, (float)Y, (float)Z, (float)W);
    }

    // The earth as seen by Physics.Raycast: the WGS84 ellipsoid at altitude 0, in world (engine) coordinates.
    internal sealed class ArcGISGlobeCollider : Collider
    {
        /// <summary>
        /// The SDK can raycast against mesh colliders on its loaded tiles. This stub tests only the
        /// ellipsoid, so a hit ignores terrain and buildings.
        /// </summary>
        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = Vector3.zero;
            var origin = new double3(ray.origin.x, ray.origin.y, ray.origin.z);
            HPRoot root = GetComponent<HPRoot>();
            if (root)
            {
                origin = root.InverseTransformPoint(origin);
            }
            double3 dir = math.normalize(new double3(ray.direction.x, ray.direction.y, ray.direction.z));
            if (!Wgs84.Intersect(origin, dir, Wgs84.A, Wgs84.B, out double t))
            {
                return false;
            }
            double3 n = Wgs84.Normal(origin + dir * t);
            distance = (float)t;
            normal = new Vector3((float)n.x, (float)n.y, (float)n.z);
            return true;
        }
    }
}
