// Stand-in for the ArcGIS Maps SDK for Unity (Esri.HPFramework): double-precision transforms over the Unity transform.
using Unity.Mathematics;
using UnityEngine;

namespace Esri.HPFramework
{
    // Engine (Unity world) coordinates are universe coordinates minus Origin, without rotation.
    public class HPRoot : MonoBehaviour
    {
        internal double3 Origin;

        public double3 InverseTransformPoint(double3 enginePosition) => enginePosition + Origin;

        public double3 TransformPoint(double3 universePosition) => universePosition - Origin;
    }

    // Holds the universe position and rotation in double precision and writes them to the Unity transform;
    // when something else moves the Unity transform, the universe values follow it.
    public class HPTransform : MonoBehaviour
    {
        private double3 universePosition;
        private quaternion universeRotation = quaternion.identity;
        private Vector3 seenPosition;
        private Quaternion seenRotation;
        private bool seen;
        private HPRoot root;

        // Bumped whenever the universe position or rotation changes.
        internal int Version;

        public double3 UniversePosition
        {
            get
            {
                Pull();
                return universePosition;
            }
            set
            {
                Pull();
                SetUniverse(value, universeRotation);
            }
        }

        public quaternion UniverseRotation
        {
            get
            {
                Pull();
                return universeRotation;
            }
            set
            {
                Pull();
                SetUniverse(universePosition, value);
            }
        }

        public Vector3 LocalScale
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        public double3 Forward => DQuat.From(UniverseRotation).Rotate(new double3(0, 0, 1));

        public double3 Right => DQuat.From(UniverseRotation).Rotate(new double3(1, 0, 0));

        public double3 Up => DQuat.From(UniverseRotation).Rotate(new double3(0, 1, 0));

        internal double3 Origin
        {
            get
            {
                if (!root)
                {
                    root = GetComponentInParent<HPRoot>() ?? FindObjectOfType<HPRoot>();
                }
                return root ? root.Origin : default;
            }
        }

        internal void SetUniverse(double3 position, quaternion rotation)
        {
            universePosition = position;
            universeRotation = DQuat.From(rotation).ToQuaternion();
            double3 engine = position - Origin;
            Transform t = transform;
            t.SetPositionAndRotation(new Vector3((float)engine.x, (float)engine.y, (float)engine.z), universeRotation);
            Remember(t);
            Version++;
        }

        internal void Pull()
        {
            Transform t = transform;
            Vector3 p = t.position;
            Quaternion r = t.rotation;
            if (seen && p.x == seenPosition.x && p.y == seenPosition.y && p.z == seenPosition.z
                && r.x == seenRotation.x && r.y == seenRotation.y && r.z == seenRotation.z && r.w == seenRotation.w)
            {
                return;
            }
            universePosition = Origin + new double3(p.x, p.y, p.z);
            universeRotation = DQuat.From(r).ToQuaternion();
            if (seen)
            {
                Version++;
            }
            Remember(t);
        }

        private void Remember(Transform t)
        {
            seenPosition = t.position;
            seenRotation = t.rotation;
            seen = true;
        }
    }

    public static class HPMath
    {
        public static quaternion GetRotation(this double4x4 m) =>
            DQuat.FromFrame(math.normalize(m.c0.xyz), math.normalize(m.c1.xyz), math.normalize(m.c2.xyz)).ToQuaternion();

        public static Matrix4x4 ToMatrix4x4(double4x4 m) => new Matrix4x4(Column(m.c0), Column(m.c1), Column(m.c2), Column(m.c3));

        private static Vector4 Column(double4 c) => new Vector4((float)c.x, (float)c.y, (float)c.z, (float)c.w);
    }
}
