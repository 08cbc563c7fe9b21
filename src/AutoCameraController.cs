/*
 * Pressing M toggles a coroutine that moves the sibling AutoCameraMover at heading 90 by speed ×
 * deltaTime on each frame where tile loading is not flagged, so speed is distance per second.
 */
using System.Collections;
using UnityEngine;

public class AutoCameraController : MonoBehaviour
{
    [SerializeField] private float speed;

    private AutoCameraMover _cameraMover;
    private Coroutine moveCoroutine;

    private void Start()
    {
        _cameraMover = GetComponent<AutoCameraMover>();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            if (moveCoroutine == null)
            {
                moveCoroutine = StartCoroutine(MoveCamera());
            }
            else
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
        }
    }

    IEnumerator MoveCamera()
    {
        while (true)
        {
            // While MonitorState.IsTilesLoading is true the camera stays in place and checks again
            // next frame.
            if (MonitorState.IsTilesLoading)
            {
                yield return null;
                continue;
            }

            _cameraMover.MoveInGlobalDirection(90, speed * Time.deltaTime);

            yield return null;
        }
    }
}
