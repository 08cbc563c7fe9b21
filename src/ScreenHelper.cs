using UnityEngine;

public static class ScreenHelper
{
    /// <summary>
    /// Whether the position is in front of the camera and inside the screen.
    /// </summary>
    public static bool IsObjectVisibleOnScreen(Vector3 position, Camera camera)
    {
        Vector3 screen = camera.WorldToScreenPoint(position);
        return screen.z > 0 && screen.x >= 0 && screen.x <= Screen.width && screen.y >= 0 && screen.y <= Screen.height;
    }

    /// <summary>
    /// Whether any point of the object's line, or else the object itself, is on screen.
    /// </summary>
    public static bool IsObjectVisibleOnScreen(GameObject gameObject, Camera camera)
    {
        var line = gameObject.GetComponent<LineRenderer>();
        if (line == null || line.positionCount == 0)
        {
            return IsObjectVisibleOnScreen(gameObject.transform.position, camera);
        }
        for (int i = 0; i < line.positionCount; i++)
        {
            Vector3 p = line.GetPosition(i);
            if (!line.useWorldSpace)
            {
                p = line.transform.TransformPoint(p);
            }
            if (IsObjectVisibleOnScreen(p, camera))
            {
                return true;
            }
        }
        return false;
    }
}
