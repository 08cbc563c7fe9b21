/*
 * Keeps serialized ray settings and, when no camera is assigned, falls back to Camera.main at
 * Start.
 */
using UnityEngine;

public class RaycastVisualizer : MonoBehaviour
{
    [Header("Настройки луча")] [SerializeField]
    private Camera targetCamera;

    [SerializeField] private float rayLength = 1000f;
    [SerializeField] private Color rayColor = Color.red;

    private void Start()
    {
        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }
    }

    private void Update()
    {
    }
}
