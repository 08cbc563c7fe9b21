/*
 * Maps clip time to distance along a path, so playback can pause between sections. Build measures
 * the polyline's running length. BuildTimeLength then walks the sections in path order, adding
 * each section's time plus the optional opening, closing, wait and change times. FillSegment
 * records a time-to-length keyframe at each section's start and end. The queries interpolate
 * linearly between neighbouring keyframes in either direction. Where two keyframes share a length,
 * the distance holds still, which is how the pauses appear.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

public class TimeLengthMapper
{
    readonly List<double3>   _positions = new();
    readonly List<float>     _cum       = new();
    float                    _totalLen;

    /// <summary>
    /// Keyframes sorted by time. With non-negative section times, length never decreases as time
    /// grows, because the sections follow sorted anchor indices.
    /// </summary>
    readonly SortedList<float, float> _timeToLen = new();

    /// <summary>
    /// Time of the last keyframe, the end of the final section; 0 when Build found no usable path.
    /// </summary>
    public float MaxTime => _timeToLen.Count > 0 ? _timeToLen.Keys.Last() : 0f;

    public void Build(
        List<double3>     trimmedPositions,
        List<double3>     sectionPoints,
        List<float>       sectionTimes,
        List<AnchorData>  anchors,
        bool              withUverture,
        float             uvertureTime,
        float             finalTime,
        float             sectionWaitTime,
        float             sectionChangeTime)
    {
        _positions.Clear();
        _cum.Clear();
        _timeToLen.Clear();
        _positions.AddRange(trimmedPositions);

        // With fewer than two points, or a zero total length below, no keyframes are made and
        // every query returns 0.
        if (_positions.Count < 2) return;

        _cum.Add(0);
        float len = 0;
        for (int i = 1; i < _positions.Count; i++)
        {
            len += (float)math.distance(_positions[i - 1], _positions[i]);
            _cum.Add(len);
        }
        _totalLen = len;

        if (_totalLen <= 0) return;

        BuildTimeLength(sectionPoints, sectionTimes, withUverture,
                        uvertureTime, finalTime, sectionWaitTime, sectionChangeTime);
    }

    // ---------------------------------------------------------------------
    #region Построение TimeToLen

    void BuildTimeLength(
        List<double3> sectionPoints,
        List<float>   sectionTimes,
        bool          withUverture,
        float         uvertureTime,
        float         finalTime,
        float         sectionWaitTime,
        float         sectionChangeTime)
    {
        float clipTime = 0;

        /* 1. Начало клипа */
        if (withUverture && uvertureTime > 0)
            clipTime += uvertureTime;

        /* 2. Сортируем индексы секций вдоль пути */
        var sortedAnchorIdx = new List<int>();
        foreach (var p in sectionPoints)
        {
            // Each section point is snapped to its nearest path index. Sorting then orders the
            // sections along the path, so sectionTimes[i] belongs to the i-th anchor along the
            // path, not the i-th input point.
            int idx = MathHelper.FindClosestPoint(p, _positions).closestIndex;
            sortedAnchorIdx.Add(idx);
        }
        sortedAnchorIdx.Sort();

        int currIdx = 0;
        int segmentsCounter = sortedAnchorIdx.Count + 1;
        // Pads the caller's list in place with entries of 1 until there is one time per section:
        // the anchor count plus one.
        while (sectionTimes.Count < segmentsCounter)
        {
            sectionTimes.Add(1);
        }

        for (int i = 0; i < sortedAnchorIdx.Count; i++)
        {
            int nextIdx    = sortedAnchorIdx[i];
            float secTime  = sectionTimes[i];

            /* ---- boundary часть-часть ---- */
            if (i > 0)
            {
                // Gap before every section after the first: closing, wait, change and opening
                // times. Any time that isn't positive is skipped.
                if (withUverture && finalTime > 0) clipTime += finalTime;

                if (sectionWaitTime > 0) clipTime += sectionWaitTime;
                if (sectionChangeTime > 0) clipTime += sectionChangeTime;

                if (withUverture && uvertureTime > 0) clipTime += uvertureTime;
            }

            FillSegment(currIdx, nextIdx, clipTime, clipTime + secTime);
            clipTime += secTime;

            currIdx = nextIdx;
        }

        /* ---- последняя секция ---- */
        int lastIdx      = _positions.Count - 1;
        float lastSecTime = sectionTimes.Last();

        /* финал-пауза */
        if (sortedAnchorIdx.Count > 0)
        {
            if (withUverture && finalTime > 0) clipTime += finalTime;

            if (sectionWaitTime > 0) clipTime += sectionWaitTime;
            if (sectionChangeTime > 0) clipTime += sectionChangeTime;

            if (withUverture && uvertureTime > 0) clipTime += uvertureTime;
        }

        // Example: running lengths 0, 10, 20, 30, one anchor at index 2, sectionTimes {4}, opening
        // 2, closing 1, wait 0.5, change 0.5. The first section gives keyframes 2→0 and 6→20. The
        // gap then reaches 10, giving 10→20 and 11→30. So MaxTime is 11, and the length stays 20
        // from 6 to 10.
        FillSegment(currIdx, lastIdx, clipTime, clipTime + lastSecTime);
        clipTime += lastSecTime;

        /* завершающий зум */
        if (withUverture && finalTime > 0)
            clipTime += finalTime;
    }

    // ---------------------------------------------------------------------
    // Linear map [from..to] ↔ [clipStart..clipEnd]
    void FillSegment(int from, int to, float t0, float t1)
    {
        float l0 = _cum[from];
        float l1 = _cum[to];

        // Existing keys are kept, so when two sections meet at the same time (for example a zero
        // section time), the first recorded length wins.
        if (!_timeToLen.ContainsKey(t0)) _timeToLen[t0] = l0;
        if (!_timeToLen.ContainsKey(t1)) _timeToLen[t1] = l1;
    }

    #endregion

    /* ------------ API навигации -------------------------------------- */

    public float GetLengthByTime(float time)
    {
        if (_timeToLen.Count == 0) return 0f;

        var keys = _timeToLen.Keys;
        float start = keys[0];
        float end   = keys.Last();

        // Before the first keyframe, which includes the opening time, the length is 0; after the
        // last keyframe it is the full length.
        if (time <= start) return 0f;
        if (time >= end)   return _totalLen;

        var list = _timeToLen.Keys;
        for (int i = 1; i < list.Count; i++)
        {
            float tStart = list[i - 1];
            float tEnd   = list[i];
            if (time <= tEnd)
            {
                float normalized = Mathf.InverseLerp(tStart, tEnd, time);
                return Mathf.Lerp(_timeToLen[tStart], _timeToLen[tEnd], normalized);
            }
        }
        return _totalLen;
    }

    public float GetProgress(float time)
    {
        if (_totalLen <= 0f) return 0f;
        return GetLengthByTime(time) / _totalLen;
    }

    public float GetTimeByLength(float length)
    {
        if (_timeToLen.Count == 0) return 0f;

        length = math.clamp(length, 0, _totalLen);
        var lengths = _timeToLen.Values;
        var times = _timeToLen.Keys;
        // Finds the first keyframe pair whose end length reaches the target. So a length reached
        // during a pause maps to the pause's start, and length 0 maps to the first keyframe's time
        // rather than to 0.
        for (int k = 1; k < lengths.Count; k++)
        {
            float l0 = lengths[k - 1], l1 = lengths[k];
            if (length <= l1)
            {
                float norm = Mathf.InverseLerp(l0, l1, length);
                return Mathf.Lerp(times[k - 1], times[k], norm);
            }
        }
        return times[times.Count - 1];
    }

    public float GetTimeFromProgress(float progress)
    {
        progress = math.clamp(progress, 0f, 1f);
        float length = progress * _totalLen;
        return GetTimeByLength(length);
    }
}
