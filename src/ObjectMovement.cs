/*
 * Spins the object every frame at rotationSpeed degrees per second around its local x axis, with
 * the direction chosen once in Awake from isRight.
 */
using UnityEngine;

public class ObjectMovement : MonoBehaviour
{
    [SerializeField] private float rotationSpeed = 50f;
    [SerializeField] public bool isRight;
    private Vector3 _rotationSide;

    private void Awake()
    {
        _rotationSide = isRight ? Vector3.right : Vector3.left;
    }

    private void Update()
    {
        transform.Rotate(_rotationSide * rotationSpeed * Time.deltaTime);
    }
}
