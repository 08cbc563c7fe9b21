/*
 * Preview settings: frame count, turn angle, whether the camera turns, and which way.
 */
namespace MVC.EntityProperty.Object3D.Properties.Operator
{
    public struct MakePreviewMsg
    {
        public int FrameCount;
        public float RotateAngle;
        public bool RotateCamera;
        public bool Clockwise;
    }
}
