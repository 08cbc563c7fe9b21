/*
 * Drives a track animator's overall progress from clip time in a circling clip. Rewind maps time
 * to a 0–1 progress that fills faster than the clip, and GetTimeFromProgress maps progress back to
 * time. UpdateValues rebuilds the path sampler from new track points.
 */
using System.Collections.Generic;
using Unity.Mathematics;

public class TrackAnimationContollerCir : IMarkerPositionProvider
{
    readonly CirclingAroundProcessing _proc;
    readonly TrackAnimator            _trackAnimator;
    /// <summary>
    /// Progress fills over this fraction of ClipTime and then holds at 1.
    /// </summary>
    private const float fillSpeedFactor = 0.85f;
    readonly PathSampler _sampler = new PathSampler();

    public TrackAnimationContollerCir
    (
        CirclingAroundProcessing proc,
        TrackAnimator            trackAnimator
    )
    {
        _proc           = proc;
        _trackAnimator  = trackAnimator;
    }

    public void UpdateValues(List<double3> trackPoints)
    {
        _sampler.Build(trackPoints);
    }

    public void Rewind(float time)
    {
        float duration = _proc.ClipTime;
        if (duration <= 0)
        {
            _trackAnimator.progressAll = 0f;
            return;
        }

        // With ClipTime 10, time 4.25 gives 0.5, and progress reaches 1 at 8.5.
        float progress = math.clamp(time * (1.0f / fillSpeedFactor) / duration, 0f, 1f);

        _trackAnimator.progressAll = progress;
    }

    public float GetTimeFromProgress(float progress)
    {
        // Inverse of Rewind for progress from 0 to 1. There is no clamp, and a zero ClipTime
        // yields 0.
        return progress * _proc.ClipTime * fillSpeedFactor;
    }
}
