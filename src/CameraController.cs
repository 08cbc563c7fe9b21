/*
 * Drives a camera rig every frame from mouse input. Alt plus mouse movement rotates the rig,
 * holding the left button pans it in the horizontal plane, and the scroll wheel changes the
 * camera's field of view. All input is ignored while the pointer is over a UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraController : MonoBehaviour
{
    public float rotationSpeed = 10f;
    public float moveSpeed = 1000;
    public float zoomSpeed = 10f;
    public float minZoom = 5f;
    public float maxZoom = 50f;

    [SerializeField]
    private Transform _cameraController;
    [SerializeField]
    private Camera _camera;

    private Vector3 lastMousePosition;

    void Update()
    {
        // The last mouse position is still refreshed over UI, so a drag that starts after leaving
        // the UI does not jump by the distance moved in the meantime.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            lastMousePosition = Input.mousePosition;
            return;
        }

        // Rotate entire scene around the target point
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            float xChange = Input.GetAxis("Mouse X"); // left <-> right
            float yChange = Input.GetAxis("Mouse Y"); // up   <-> down

            _cameraController.Rotate(Vector3.up, xChange * rotationSpeed, Space.World);
            // Yaw turns about world up so it stays level, while pitch turns about the rig's own
            // right axis and is inverted against mouse Y.
            _cameraController.Rotate(Vector3.right, -yChange * rotationSpeed);
        }
        

        //перетаскивание LMB
        if (Input.GetMouseButton(0))
        {
            // This is the pixel delta since the last frame, because lastMousePosition is refreshed
            // at the end of every Update.
            Vector3 deltaMousePosition = Input.mousePosition - lastMousePosition;

            // Направление "вправо" на основе текущей ориентации камеры
            Vector3 cameraRight = _camera.transform.right;
            Vector3 cameraForward = _camera.transform.forward;

            // Убираем наклон по Y, чтобы движение оставалось в плоскости XZ
            cameraRight.y = 0;
            cameraForward.y = 0;

            cameraRight.Normalize();
            cameraForward.Normalize();

            // Вычисляем смещение в плоскости XZ
            Vector3 move = (cameraRight * -deltaMousePosition.x + cameraForward * -deltaMousePosition.y) * moveSpeed * Time.deltaTime;
            
            // The move is negated, so dragging right shifts the rig left along the camera's
            // flattened right axis and the scene appears to follow the cursor.
            _cameraController.Translate(move, Space.World);
        }

        // Zoom in and out
        float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
        // Scrolling up lowers the field of view, which zooms in, and the result is held between
        // minZoom and maxZoom.
        _camera.fieldOfView = Mathf.Clamp(_camera.fieldOfView - scrollDelta * zoomSpeed, minZoom, maxZoom);

        lastMousePosition = Input.mousePosition;
    }
}
