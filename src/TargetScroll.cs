/*
 * Scrolls a ScrollRect vertically until a target element lies inside its rect, using a coroutine
 * hosted on a caller's MonoBehaviour. Static state shared by all callers lets only one such scroll
 * run at a time. The scroll heads for the top or bottom end of the content over half a second and
 * stops early once the target fits.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TargetScroll
{
    private static Coroutine _currentCoroutine;
    // The frame the scroll last stepped in: a scroll stopped with its host (switched off or destroyed) steps no more.
    private static int _lastStepFrame;

    public static void ScrollToMakeVisible(MonoBehaviour monoBehaviour, GameObject target, ScrollRect scrollRect)
    {
        // Ha már fut egy scroll művelet, akkor ne csináljunk semmit
        if (_currentCoroutine != null && Time.frameCount - _lastStepFrame is 0 or 1)
        {
            // Example: a step at frame 100 blocks calls in frames 100 and 101. By frame 102, if no
            // further step has run, a new scroll may start.
            return;
        }

        Vector3[] targetCorners = new Vector3[4];
        RectTransform targetRect = target.GetComponent<RectTransform>();
        targetRect.GetWorldCorners(targetCorners);

        Vector3[] viewportCorners = new Vector3[4];
        RectTransform viewportRect = scrollRect.GetComponent<RectTransform>();
        viewportRect.GetWorldCorners(viewportCorners);

        // GetWorldCorners lists bottom-left, top-left, top-right and bottom-right. A target top
        // above the viewport top sends the scroll to 1, the top of the content.
        bool targetBelow = targetCorners[1].y > viewportCorners[1].y;
        bool targetAbove = targetCorners[0].y < viewportCorners[0].y;

        if (!targetBelow && !targetAbove)
        {
            return;
        }

        float targetPosition = targetBelow ? 1f : 0f;

        // Új korutin indítása
        _currentCoroutine = monoBehaviour.StartCoroutine(SmoothScrollTo(scrollRect, targetPosition, targetRect, viewportRect));
    }

    private static IEnumerator SmoothScrollTo(ScrollRect scrollRect, float targetPosition, RectTransform target, RectTransform viewport)
    {
        float startPosition = scrollRect.verticalNormalizedPosition;
        float duration = 0.5f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            _lastStepFrame = Time.frameCount;
            // Scaled time drives the half second. Lerp clamps t, so the last step lands exactly on
            // the end position.
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(startPosition, targetPosition, t);

            yield return null;

            Vector3[] targetCorners = new Vector3[4];
            target.GetWorldCorners(targetCorners);

            Vector3[] viewportCorners = new Vector3[4];
            viewport.GetWorldCorners(viewportCorners);

            // This is checked after each frame's layout, so the scroll can stop well before the
            // half second ends.
            bool targetInView = targetCorners[0].y >= viewportCorners[0].y &&
                              targetCorners[1].y <= viewportCorners[1].y;

            if (targetInView)
            {
                _currentCoroutine = null;
                yield break;
            }
        }
        _currentCoroutine = null;
    }
}
