using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Preview
{
    public class PreviewMaker : MonoBehaviour
    {
        public static PreviewMaker Instance { get; private set; }

        public Task<List<byte[]>> MakePreviewRotateCamera(GameObject target, int frameCount, bool clockwise) => throw new System.NotImplementedException("TODO-FILL");

        public Task<List<byte[]>> MakePreviewRotateObject(ArcGisObjectMovement target, int frameCount, float rotateAngle, bool clockwise) => throw new System.NotImplementedException("TODO-FILL");
    }
}
