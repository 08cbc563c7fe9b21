using UnityEngine;

/// <summary>
/// Follows the camera, faces the same direction as the camera, and stays at a fixed position in front of it.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class CanvasFaceCamera : MonoBehaviour
{

    // Target camera
    public Camera targetCamera;

    // Distance from the camera
    public float distanceFromCamera = 1.0f;

    /// <summary>
    /// LateUpdate runs after every Update, so the camera pose read here already includes any move
    /// made in Update this frame.
    /// </summary>
    void LateUpdate()
    {
        if (targetCamera == null)
        {
            return;
        }

        // Calculate the target position in front of the camera
        Vector3 forward = targetCamera.transform.forward;
        transform.position = targetCamera.transform.position + forward * distanceFromCamera;

        // Set the rotation to face the same way as the camera
        transform.rotation = targetCamera.transform.rotation;
    }
}
