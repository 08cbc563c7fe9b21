/*
 * Value struct grouping an ArcGisObjectMovement, a frame count, a PreviewMode and rotation
 * settings.
 */
namespace Preview
{
    public struct PreviewOptions
    {
        public ArcGisObjectMovement Obj;
        
        public int FramesCount;

        public PreviewMode Mode;

        /// <summary>
        /// Rotation is given as an angle in degrees plus a direction flag.
        /// </summary>
        public float RotateObjectDeg;
        public bool RotateObjectClockwise;
    }
}
