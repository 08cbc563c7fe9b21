/*
 * Enum choosing whether a preview rotates the object or the camera.
 */
namespace Preview
{
    public enum PreviewMode
    {
        RotateObject = 1,
        RotateCamera = 2
    }
}
