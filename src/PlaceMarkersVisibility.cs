/*
 * Fades a placemark's CanvasGroup alpha in or out, optionally after a delay. Every public method
 * except HidePlaceMarkerFast first stops all running coroutines, so only the latest request drives
 * alpha. When the component is inactive, coroutines cannot run, so requests jump straight to the
 * final alpha. While tiles are loading during recording, both the delay and the fade are frozen.
 */
using System.Collections;
using UnityEngine;

public class PlaceMarkersVisibility : MonoBehaviour
{
    public float FadeTime_Ptp = .2f;
    private CanvasGroup _canvasGroup;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public void HidePlaceMarkerFast()
    {
        // Unlike HidePlaceMarkerImmediate, this leaves running coroutines going, so an active fade
        // or delay can set alpha again afterwards.
        _canvasGroup.alpha = 0;
    }

    public void HidePlaceMarker()
    {
        StopAllCoroutines();
        if (_canvasGroup.alpha == 0)
            return;

        if (!isActiveAndEnabled)
        {
            _canvasGroup.alpha = 0;
            return;
        }

        StartCoroutine(Fading(false));
    }

    public void ShowPlaceMarker()
    {
        StopAllCoroutines();
        if (_canvasGroup.alpha == 1)
            return;

        if (!isActiveAndEnabled)
        {
            _canvasGroup.alpha = 1;
            return;
        }

        StartCoroutine(Fading(true));
    }

    public void HidePlaceMarkerImmediate()
    {
        StopAllCoroutines();
        _canvasGroup.alpha = 0;
    }

    public void ShowPlaceMarkerImmediate()
    {
        StopAllCoroutines();
        _canvasGroup.alpha = 1;
    }

    public void ShowPlaceMarkerWithDelay(float value)
    {
        StopAllCoroutines();
        if (_canvasGroup.alpha == 1)
            return; 

        if (!isActiveAndEnabled)
        {
            _canvasGroup.alpha = 1;
            return;
        }

        StartCoroutine(Waiter(value, true));
    }

    public void HidePlaceMarkerWithDelay(float value)
    {
        StopAllCoroutines();
        if (_canvasGroup.alpha == 0)
            return;

        if (!isActiveAndEnabled)
        {
            _canvasGroup.alpha = 0;
            return;
        }

        StartCoroutine(Waiter(value, false));
    }

    
    private IEnumerator Waiter(float durationValue, bool show)
    {
        float elapsedTime = 0f;
        // The delay counts only unpaused frames; frames spent waiting on tile loading during
        // recording add no time.
        while (elapsedTime < durationValue)
        {
            if (!isActiveAndEnabled)
                yield break;

            if (MonitorState.IsTilesLoading && RecorderController.IsRecording)
            {
                yield return null;
                continue;
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        if (!isActiveAndEnabled)
        {
            _canvasGroup.alpha = show ? 1 : 0;
            yield break;
        }

        StartCoroutine(Fading(show));
    }

    private IEnumerator Fading(bool show)
    {
        // Starting from the current alpha lets a reversed request continue from mid-fade, but it
        // still takes the full FadeTime_Ptp. For example, a fade from 0.5 to 0 takes 0.2 seconds
        // with the default.
        float startAlpha = _canvasGroup.alpha;
        float endAlpha = show ? 1 : 0;
        float elapsedTime = 0f;

        while (elapsedTime < FadeTime_Ptp)
        {
            if (!isActiveAndEnabled)
                yield break;

            if (MonitorState.IsTilesLoading && RecorderController.IsRecording)
            {
                yield return null;
                continue;
            }

            elapsedTime += Time.deltaTime;
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / FadeTime_Ptp);
            yield return null;
        }

        // Setting the exact target here also covers a FadeTime_Ptp of zero or less, where the loop
        // never runs.
        _canvasGroup.alpha = endAlpha;
    }
}
