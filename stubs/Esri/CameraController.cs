// Stand-in for the ArcGIS Maps SDK for Unity sample camera controller (as modified by the project): camera moves on the globe.
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Samples.Components
{
    // Position and Rotation are the camera's universe position and rotation; dragging turns the camera about the
    // earth's centre so that the point grabbed on the globe stays under the mouse.
    [RequireComponent(typeof(HPTransform))]
    public class ArcGISCameraControllerComponent : MonoBehaviour
    {
        private const double MinAltitude = 1.8;

        public bool firstDragStep = true;

        private bool grabbed;
        private double3 grabPoint;

        private HPTransform Hp => GetComponent<HPTransform>() ?? gameObject.AddComponent<HPTransform>();

        public double3 Position
        {
            get => Hp.UniversePosition;
            set => Hp.UniversePosition = value;
        }

        public quaternion Rotation
        {
            get => Hp.UniverseRotation;
            set => Hp.UniverseRotation = value;
        }

        public double3 GetMouseRayCastDirection()
        {
            Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
            return math.normalize(new double3(ray.direction.x, ray.direction.y, ray.direction.z));
        }

        public void MoveCamera(double3 movement)
        {
            double3 p = Position + movement;
            Wgs84.ToGeographic(p, out double lon, out double lat, out double alt);
            Position = alt < MinAltitude ? Wgs84.ToUniverse(lon, lat, MinAltitude) : p;
        }

        public void GlobalDragging(ref double3 position, ref quaternion rotation)
        {
            double3 dir = GetMouseRayCastDirection();
            if (Grab(position, dir))
            {
                return;
            }
            double radius = math.length(grabPoint);
            if (!Wgs84.Intersect(position, dir, radius, radius, out double t))
            {
                return;
            }
            double3 hit = position + dir * t;
            DQuat turn = DQuat.FromTo(math.normalize(hit), math.normalize(grabPoint));
            position = turn.Rotate(position);
            rotation = (turn * DQuat.From(rotation)).ToQuaternion();
        }

        public void LocalDragging(ref double3 position)
        {
            double3 dir = GetMouseRayCastDirection();
            if (Grab(position, dir))
            {
                return;
            }
            double3 up = Wgs84.Normal(grabPoint);
            double d = math.dot(dir, up);
            if (d == 0)
            {
                return;
            }
            double t = math.dot(grabPoint - position, up) / d;
            if (t > 0)
            {
                position += grabPoint - (position + dir * t);
            }
        }

        // On the first step of a drag, remembers the globe point under the mouse; true while nothing is to move.
        private bool Grab(double3 position, double3 dir)
        {
            if (firstDragStep)
            {
                firstDragStep = false;
                grabbed = Wgs84.Intersect(position, dir, Wgs84.A, Wgs84.B, out double t);
                grabPoint = position + dir * t;
                return true;
            }
            return !grabbed;
        }
    }
}
