/*
 * On every physics step, casts two rays from this object against groundLayer, one straight down
 * and one along its forward axis, and stores the distances to the hits as static properties
 * readable from anywhere. A miss, or a hit exactly at the world origin, leaves the previous value
 * in place.
 */
using UnityEngine;

public class CameraRaliefTracker : MonoBehaviour
{
    [SerializeField] private LayerMask groundLayer;
    private float _rayLength = 11_000_000;

    private Vector3 _hitPointDown;
    private Vector3 _hitPointForward;

    public static float ReliefHeightDown { get; private set; }
    public static float ReliefHeightForward{ get; private set; }

    private void FixedUpdate()
    {
        // Проверяем луч, направленный вниз
        if (Physics.Raycast(new Ray(transform.position, Vector3.down), out var hitDown, _rayLength, groundLayer))
        {
            if (hitDown.point != Vector3.zero)
            {
                _hitPointDown = hitDown.point;
                ReliefHeightDown = Vector3.Distance(transform.position, _hitPointDown);
            }
        }

        // Проверяем луч, направленный вперёд
        if (Physics.Raycast(new Ray(transform.position, transform.forward), out var hitForward, _rayLength, groundLayer))
        {
			if (hitForward.point != Vector3.zero)
            {
                _hitPointForward = hitForward.point;
                ReliefHeightForward = Vector3.Distance(transform.position, _hitPointForward);
            }
        }
    }
}
