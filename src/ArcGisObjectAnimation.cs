/*
 * Copies the inspector speed onto the Animator every frame, so edits apply immediately.
 */
using UnityEngine;

public class ArcGisObjectAnimation : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private float animationSpeed = 1.0f;

    private void Update()
    {
        animator.speed = animationSpeed;
    }
}
