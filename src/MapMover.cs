/*
 * Moves the ArcGIS map camera's high-precision transform along lists of universe positions, one
 * frame at a time, from Unity coroutines. Some routines map elapsed time to distance along the
 * polyline and interpolate inside the sub-segment reached. Others split the path into timed pieces
 * and run a shared per-piece mover. Rotation is set in one of three ways: kept as a fixed offset
 * from the local ENU frame, aimed at the universe origin, or aimed at a focus point. MoveZoom and
 * MoveCircling share the static CurrentTime and write TrackFollowingProcessing.LOGClipTime. The
 * timed loops stop advancing while tiles load during recording.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.View;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

public class MapMover : MonoBehaviour
{
    /// <summary>
    /// Its View supplies the ENU reference frame at a position, which is used to build rotations.
    /// </summary>
    [SerializeField] private ArcGISMapComponent _mapComponent;
    /// <summary>
    /// Every movement routine here writes its position and rotation to this transform.
    /// </summary>
    [SerializeField] private HPTransform _mapCameraHpTransform;
    [SerializeField] private VideoRecorder _videoRecorder;
    /// <summary>
    /// MoveZoom treats positions as consecutive blocks of this many points, one block per
    /// BezierData entry, with each block's last point shared with the next: block 0 spans indices
    /// 0..51 and block 1 spans 51..102.
    /// </summary>
    internal int pointsPerSegment = 51;
    /// <summary>
    /// Reset by MoveZoom, and by MoveCircling when fromStart is true, then advanced by each frame's
    /// deltaTime; MoveCircling resumes from the value left here.
    /// </summary>
    internal static float CurrentTime { get; set; }


    /// <summary>
    /// The segment count comes from datas before any reversal. With reverse set, both caller lists
    /// are reversed in place, so the caller sees them reversed afterwards.
    /// </summary>
    public IEnumerator MoveZoom(List<double3> positions, List<BezierData> datas, bool reverse)
    {
        CurrentTime = 0f;
        // Reset here, then increased by each segment's Time at the start of that segment.
        TrackFollowingProcessing.LOGClipTime = 0f;
        int numSegments = datas.Count;
        if (reverse)
        {
            positions.Reverse();
            datas.Reverse();
        }

        for (int segmentIndex = 0; segmentIndex < numSegments; segmentIndex++)
        {
            int startIndex = segmentIndex * pointsPerSegment;
            // Clamped to the last index; with 120 points, segment 2 gives start 102 and end
            // min(153, 119) = 119.
            int endIndex = math.min(startIndex + pointsPerSegment, positions.Count - 1);
            // A block that starts past the list end is skipped here while recording; otherwise the
            // check below skips it, because endIndex < startIndex.
            if (startIndex >= positions.Count && RecorderController.IsRecording)
            {
                continue;
            }

            if (endIndex < startIndex || endIndex >= positions.Count)
            {
                continue;
            }

            // 计算当前路段的总长度
            float totalDistance = 0f;
            // Path length of this block only; time is mapped to distance within the block.
            for (int i = startIndex; i < endIndex; i++)
            {
                totalDistance += (float)math.distance(positions[i], positions[i + 1]);
            }

            TrackFollowingProcessing.LOGClipTime += datas[segmentIndex].Time;
            float elapsedTime = 0f;
            // A segment whose Time is zero or less runs no frames and leaves the camera where it
            // is.
            while (elapsedTime < datas[segmentIndex].Time)
            {
                // Frames spent waiting for tiles while recording add nothing to elapsedTime or
                // CurrentTime, so loading stalls do not shift the recorded motion.
                while (MonitorState.IsTilesLoading && RecorderController.IsRecording)
                {
                    yield return null;
                }

                elapsedTime += Time.deltaTime;
                CurrentTime += Time.deltaTime;
                // SmoothStep eases the fraction at both ends; at t = 0.5 it stays 0.5, and near 0
                // and 1 it changes more slowly.
                float t = elapsedTime / datas[segmentIndex].Time;
                t = Mathf.SmoothStep(0f, 1f, t); // 使用SmoothStep避免匀速运动带来的抽搐感

                // 根据时间计算当前应移动的总距离
                float distanceToTravel = t * totalDistance;
                float accumulatedDistance = 0f;

                // Walks the sub-segments until their running length reaches distanceToTravel.
                // Example: lengths 10 and 30 give a total of 40; t = 0.5 targets 20, the first
                // sub-segment accumulates 10, and the second gives lerpRatio (20 - 10) / 30 = 1/3.
                for (int i = startIndex; i < endIndex; i++)
                {
                    if (i >= positions.Count - 1)
                    {
                        break;
                    }

                    double3 start = positions[i];
                    double3 end = positions[i + 1];
                    float distance = (float)math.distance(start, end);

                    // 检查当前段的距离是否超过了应该移动的距离
                    if (accumulatedDistance + distance >= distanceToTravel)
                    {
                        //计算当前段的插值比例
                        float lerpRatio = (distanceToTravel - accumulatedDistance) / distance;
                        double3 currentPosition = math.lerp(start, end, lerpRatio);
                        // Only the position is written; the camera keeps whatever rotation it
                        // already had.
                        _mapCameraHpTransform.UniversePosition = currentPosition;
                        break;
                    }
                    else
                    {
                        accumulatedDistance += distance;
                    }
                }

                // One interpolation step per rendered frame.
                yield return null;
            }
        }
    }


    // 飞行路线方法
    public IEnumerator FlyThroughPoints(
        List<double3> points, double3 focusPoint, float totalDuration, float offsetX = 0f)
    {
        // With fewer than two points the routine returns at once without touching the camera.
        if (points == null || points.Count < 2)
        {
            yield break;
        }

        var segmentLengths = new List<(double3 start, double3 end, double length)>();
        for (int i = 0; i < points.Count - 1; i++)
        {
            // 计算飞行点和点之间的距离
            double length = math.distance(points[i], points[i + 1]);
            segmentLengths.Add((points[i], points[i + 1], length));
        }

        // 计算总长度
        double totalLength = segmentLengths.Select(s => s.length).Sum();

        //分割前80%用于匀速飞，后20%用于非匀速飞
        double flight = totalLength * 0.8;
        var fastSegments = new List<(double3 start, double3 end, double length)>();
        var slowSegments = new List<(double3 start, double3 end, double length)>();

        // Whole segments go to the fast list while the 80% budget covers them, and the segment
        // that crosses the mark is split at it. Example: lengths 50, 30 and 20 give a budget of
        // 80. The first two fit, leaving 0, and the 20-unit segment yields no fast piece and goes
        // whole to the slow list.
        double fastDistanceLeft = flight;
        for (int i = 0; i < segmentLengths.Count; i++)
        {
            var (start, end, length) = segmentLengths[i];
            if (fastDistanceLeft >= length)
            {
                fastSegments.Add((start, end, length));
                fastDistanceLeft -= length;
            }
            else
            {
                double remainLength = fastDistanceLeft; // 划分前80%的飞行距离
                float t = (float)(remainLength / length);
                double3 middle = math.lerp(start, end, t);

                if (remainLength > 0)
                    fastSegments.Add((start, middle, remainLength));

                if (length - remainLength > 0)
                    slowSegments.Add((middle, end, length - remainLength));

                // 后续段直接加入 slowSegments
                for (int j = i + 1; j < points.Count - 1; j++)
                    slowSegments.Add((points[j], points[j + 1], segmentLengths[j].length));
                break;
            }
        }

        // 旋转四元数计算
        var ENUReference = _mapComponent.View.GetENUReference(points[0]);
        var cameraRotation = _mapCameraHpTransform.UniverseRotation;
        // The camera's current rotation is expressed relative to the ENU frame at the first point.
        // MoveSegment re-applies it on the ENU frame of each position, so heading and pitch stay
        // constant relative to the local ground as the frame turns across the globe. It must be
        // read before any movement starts.
        var correctionRot =
            math.mul(math.inverse(HPMath.GetRotation(ENUReference)), cameraRotation);
        // The fast phase shares 80% of totalDuration in proportion to length, giving constant
        // speed: with totalDuration 10 and fast lengths 50 and 30, the pieces take 5 s and 3 s.
        if (fastSegments.Count > 0)
        {
            var fastPassLength = fastSegments.Sum(s => s.length);

            foreach (var (start, end, length) in fastSegments)
            {
                float duration = (float)(length / fastPassLength) * totalDuration * 0.8f;
                // Yielding the nested IEnumerator runs MoveSegment to completion inside this
                // coroutine before the next piece starts.
                yield return MoveSegment(start, end, duration, correctionRot);
            }
        }

        // 慢速减速过程，占20%时间，每段耗时不断增加
        if (slowSegments.Count > 0)
        {
            var totalSlowLength = slowSegments.Sum(s => s.length);
            float slowDuration = totalDuration * 0.2f;
            // The base speed would cover the slow phase in exactly 20% of totalDuration, but the
            // growing multiplier below makes the slow phase generally take longer than that share.
            float initialSpeed = (float)(totalSlowLength / slowDuration); // 基础速度

            // The point at 95% of the slow length is where the final tenfold slowdown begins.
            double stopDistanceLimit = totalSlowLength * 0.95;
            double traveledSlowDistance = 0;
            bool stopTriggered = false;
            float speedMultiplier = 1f;
            foreach (var (start, end, length) in slowSegments)
            {
                // Once the stop point has passed, each later segment takes ten times its base time
                // scaled by the current multiplier.
                if (stopTriggered)
                {
                    yield return MoveSegment(start, end,
                        (float)(length / initialSpeed) * speedMultiplier * 10f, correctionRot);
                    continue;
                }

                // Segment k gets 1.2^k times its base time. Example: base speed 10 and three
                // 10-unit segments give 1 s, 1.2 s and 1.44 s if the stop point is not reached
                // first.
                float segmentDuration = (float)(length / initialSpeed) * speedMultiplier;
                speedMultiplier = speedMultiplier * 1.2f;
                traveledSlowDistance += length;

                // 是否到达减速终点
                if (traveledSlowDistance >= stopDistanceLimit)
                {
                    // The crossing segment is split at the 95% mark. The first part uses the
                    // multiplier already raised above; the remainder takes ten times longer.
                    double stopLength = stopDistanceLimit - (traveledSlowDistance - length);
                    float t = (float)(stopLength / length);
                    double3 stopPosition = math.lerp(start, end, t);
                    yield return MoveSegment(start, stopPosition,
                        (float)(stopLength / initialSpeed) * speedMultiplier, correctionRot);
                    // 剩余距离以十倍耗时缓慢飞完
                    yield return MoveSegment(stopPosition, end,
                        (float)((length - stopLength) / initialSpeed) * speedMultiplier * 10f, correctionRot);
                    stopTriggered = true;
                }
                else
                {
                    yield return MoveSegment(start, end, segmentDuration, correctionRot);
                }
            }
        }

        // Snaps to the last point with the correction rotation applied on that point's ENU frame.
        _mapCameraHpTransform.UniversePosition = points[^1];
        _mapCameraHpTransform.UniverseRotation =
            math.mul(HPMath.GetRotation(_mapComponent.View.GetENUReference(points[^1])), correctionRot);
    }


    /// <summary>
    /// Interpolates linearly from start to end over duration seconds, composing fixedRot onto the
    /// ENU frame at every intermediate position. With a duration of zero or less, only the final
    /// snap runs.
    /// </summary>
    private IEnumerator MoveSegment(
        double3 start, double3 end,
        float duration,
        quaternion fixedRot)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            while (MonitorState.IsTilesLoading && RecorderController.IsRecording)
            {
                yield return null;
            }

            elapsed += Time.deltaTime;
            // The clamp keeps the last frame's overshoot from carrying the position past end.
            float t = Mathf.Clamp01(elapsed / duration);

            // 平滑位置插值
            double3 currentPos = math.lerp(start, end, t);

            // 动态计算地理方位基准旋转
            var enuRef = _mapComponent.View.GetENUReference(currentPos);
            var geoRot = HPMath.GetRotation(enuRef);

            // 合成最终旋转：基准旋转 * 固定俯仰角度
            quaternion finalRotation = math.mul(geoRot, fixedRot);

            _mapCameraHpTransform.UniversePosition = currentPos;
            _mapCameraHpTransform.UniverseRotation = finalRotation;
            yield return null;
        }

        // 强制对齐最终位置（避免误差）
        _mapCameraHpTransform.UniversePosition = end;
        _mapCameraHpTransform.UniverseRotation =
            math.mul(HPMath.GetRotation(_mapComponent.View.GetENUReference(end)), fixedRot);
    }

    /// <summary>
    /// Handle of the most recent simple flight, kept so StopFlyCoroutine can end it; it is not
    /// cleared after stopping.
    /// </summary>
    private Coroutine flyCoroutine;

    /// 简单飞行：直接匀速飞完所有点
    public void FlySimpleCoroutine(List<double3> points, float totalDuration = 5f, System.Action onComplete = null)
    {
        // The callback runs immediately when there is nothing to fly.
        if (points == null || points.Count < 2)
        {
            onComplete?.Invoke();
            return;
        }

        // 直接启动飞行协程
        StopFlyCoroutine();
        // Any earlier flight is stopped first, so only one simple flight runs through this handle.
        flyCoroutine = StartCoroutine(FlyThroughPointsSimple(points, totalDuration, onComplete));
    }

    public void StopFlyCoroutine()
    {
        // StopCoroutine ends the enumeration, so a stopped flight never reaches its onComplete
        // call.
        if (flyCoroutine != null)
            StopCoroutine(flyCoroutine);
    }

    /// <summary>
    /// Set when a simple flight starts and cleared by a mouse press; FlyThroughPointsSimple reads
    /// it to abort.
    /// </summary>
    private bool flyAllowValue;

    private void Update()
    {
        // A left or right mouse press cancels a flight, both through the flag and through the
        // stored coroutine handle.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            flyAllowValue = false;
            StopFlyCoroutine();
        }
    }

    public IEnumerator FlyThroughPointsSimple(List<double3> points, float totalDuration = 5f,
        System.Action onComplete = null)
    {
        // Set before anything else, so a click before the flight starts does not cancel it.
        flyAllowValue = true;
        if (points == null || points.Count < 2)
        {
            onComplete?.Invoke();
            yield break;
        }

        // 计算总距离
        double totalDistance = 0;
        List<double> segmentLengths = new List<double>();
        for (int i = 0; i < points.Count - 1; i++)
        {
            double length = math.distance(points[i], points[i + 1]);
            segmentLengths.Add(length);
            totalDistance += length;
        }

        // 飞行
        for (int i = 0; i < points.Count - 1; i++)
        {
            // The flag aborts only flights without a callback; a flight with onComplete continues
            // unless its coroutine is stopped.
            if (flyAllowValue == false && onComplete == null)
            {
                break;
            }

            double3 start = points[i];
            double3 end = points[i + 1];
            double segmentLength = segmentLengths[i];
            // Each segment's share of totalDuration is proportional to its length, giving constant
            // speed along the whole path.
            float segmentDuration = (float)(segmentLength / totalDistance) * totalDuration;
            float t = 0;
            while (t < segmentDuration)
            {
                if (flyAllowValue == false && onComplete == null)
                {
                    break;
                }

                t += Time.deltaTime;
                float lerp = Mathf.Clamp01(t / segmentDuration);

                // 面向地心
                double3 currentPos = math.lerp(start, end, lerp);
                _mapCameraHpTransform.UniversePosition = currentPos;
                // Forward is the direction to the universe origin, the opposite of the position
                // vector, with world Y as the up hint.
                double3 focus = math.normalize(-currentPos);
                quaternion rotation = quaternion.LookRotation((float3)focus, math.up());
                _mapCameraHpTransform.UniverseRotation = rotation;

                yield return null;
            }

            if (flyAllowValue == false && onComplete == null)
            {
                break;
            }
        }

        // Also reached after a flag-triggered break, so a callback runs even when the flight ends
        // early.
        onComplete?.Invoke();
    }

    //设置相机位姿
    public void SetObject(float currentTime, List<double3> positions,
        float totalTime, double3 focusPoint, float offsetX = 0f)
    {
        // Maps time to distance linearly, without easing, and positions the camera once. Example:
        // totalTime 10, currentTime 2.5 and a path length of 40 give a distance of 10.
        if (currentTime < 0 || currentTime > totalTime)
        {
            Debug.LogWarning("Current time must be between 0 and total time.");
            return;
        }

        // 计算每段的长度
        int pointCount = positions.Count;
        if (pointCount < 2) return;

        float totalDistance = 0f;
        for (int i = 0; i < pointCount - 1; i++)
        {
            totalDistance += (float)math.distance(positions[i], positions[i + 1]);
        }

        // 根据时间计算要到达的总距离
        float distanceToTravel = (currentTime / totalTime) * totalDistance;
        // If float rounding leaves distanceToTravel just above the summed lengths, no segment
        // matches, and the code after the loop places the camera on the last point.
        float accumulatedDistance = 0f;

        // 遍历每一段直到达到应该的距离
        for (int i = 0; i < pointCount - 1; i++)
        {
            double3 start = positions[i];
            double3 end = positions[i + 1];
            float distance = (float)math.distance(start, end);

            // 检查当前段的距离是否超过了应该移动的距离
            if (accumulatedDistance + distance >= distanceToTravel)
            {
                // 计算当前段的插值比例
                float t = distance > 0 ? (distanceToTravel - accumulatedDistance) / distance : 0f;
                double3 currentPosition = math.lerp(start, end, t);

                // 计算当前位置与焦点的方向作为相机的正方向
                SetCameraPositionAndRotation(currentPosition, focusPoint, offsetX);
                return;
            }
            else
            {
                accumulatedDistance += distance;
            }
        }

        // 如果时间等于或超过总时间，直接到达最终点
        SetCameraPositionAndRotation(positions[pointCount - 1], focusPoint, offsetX);
    }

    /// <summary>
    /// Unless fromStart is true, resumes from CurrentTime. LOGClipTime is set to totalTime here
    /// rather than accumulated.
    /// </summary>
    public IEnumerator MoveCircling(List<double3> positions,
        float totalTime, double3 focusPoint, bool useSmoothStep, bool fromStart, float offsetX = 0f)
    {
        if (fromStart)
        {
            CurrentTime = 0f;
        }


        TrackFollowingProcessing.LOGClipTime = totalTime;
        int pointCount = positions.Count;
        if (pointCount < 2)
        {
            yield break;
        }

        float totalDistance = 0f;
        for (int i = 0; i < pointCount - 1; i++)
        {
            totalDistance += (float)math.distance(positions[i], positions[i + 1]);
        }

        // If CurrentTime is already at or beyond totalTime, elapsedTime starts at totalTime. The
        // loop is then skipped, and the camera ends on the last point.
        float currentTime = Mathf.Clamp(CurrentTime, 0f, totalTime);
        float elapsedTime = 0f;
        // Places the camera at the resumed position before the first yield, so there is no frame
        // at the path start.
        if (currentTime > 0f)
        {
            elapsedTime = currentTime;
            float t = elapsedTime / totalTime;
            t = useSmoothStep ? Mathf.SmoothStep(0f, 1f, t) : t;
            float distanceToTravel = t * totalDistance;
            float accumulatedDistance = 0f;

            for (int i = 0; i < pointCount - 1; i++)
            {
                double3 start = positions[i];
                double3 end = positions[i + 1];
                float distance = (float)math.distance(start, end);

                if (accumulatedDistance + distance >= distanceToTravel)
                {
                    float lerpRatio = (distanceToTravel - accumulatedDistance) / distance;
                    double3 currentPosition = math.lerp(start, end, lerpRatio);
                    SetCameraPositionAndRotation(currentPosition, focusPoint, offsetX);
                    break;
                }

                accumulatedDistance += distance;
            }
        }

        // Each frame repeats the same time-to-distance mapping; CurrentTime advances with it, so a
        // later call with fromStart false continues from here.
        while (elapsedTime < totalTime)
        {
            while (MonitorState.IsTilesLoading && RecorderController.IsRecording)
            {
                yield return null;
            }

            elapsedTime += Time.deltaTime;
            CurrentTime += Time.deltaTime;
            float t = elapsedTime / totalTime;
            t = useSmoothStep ? Mathf.SmoothStep(0f, 1f, t) : t;
            float distanceToTravel = t * totalDistance;
            float accumulatedDistance = 0f;

            for (int i = 0; i < pointCount - 1; i++)
            {
                double3 start = positions[i];
                double3 end = positions[i + 1];
                float distance = (float)math.distance(start, end);

                if (accumulatedDistance + distance >= distanceToTravel)
                {
                    float lerpRatio = (distanceToTravel - accumulatedDistance) / distance;
                    double3 currentPosition = math.lerp(start, end, lerpRatio);
                    SetCameraPositionAndRotation(currentPosition, focusPoint, offsetX);
                    break;
                }

                accumulatedDistance += distance;
            }

            yield return null;
        }

        // 确保最终位置正确设置
        SetCameraPositionAndRotation(positions[pointCount - 1], focusPoint, offsetX);
    }

    /// <summary>
    /// Forward points at the focus and the radial direction from the universe origin is the up
    /// hint, which LookRotation makes orthogonal. offsetY degrees turn the result about column 1 of
    /// the local ENU matrix in world space. offsetX degrees are then applied about the camera's own
    /// X axis.
    /// </summary>
    public void SetCameraPositionAndRotation(double3 position, double3 focusPoint, float offsetX, float offsetY = 0f)
    {
        // 设置相机位置
        _mapCameraHpTransform.UniversePosition = position;
        double3 forward = math.normalize(focusPoint - position);
        double3 globeUp = math.normalize(position); // 当前位置的竖直向上方向
        quaternion rotation =
            quaternion.LookRotation((float3)forward,
                (float3)globeUp); // 看向焦点位置，保证相机始终为竖直向上状态
        Matrix4x4 matrix = HPMath.ToMatrix4x4(_mapComponent.View.GetENUReference(position));
        rotation = math.mul(Quaternion.AngleAxis(offsetY, matrix.GetColumn(1)), rotation);
        rotation =
            math.mul(rotation,
                quaternion.Euler(math.radians(offsetX), 0, 0,
                    order: math.RotationOrder.ZXY)); // 再进行相机之间的旋转，方便直接相机看向的中心处于设计的焦点位置
        _mapCameraHpTransform.UniverseRotation = rotation;
    }

    /// <summary>
    /// Performs the same rotation math as SetCameraPositionAndRotation without touching the
    /// transform; changes to one need matching changes to the other.
    /// </summary>
    public (double3, quaternion) CalculateCameraPositionAndRotation(
        double3 position, double3 focusPoint, float offsetX, float offsetY = 0f)
    {
        double3 forward = math.normalize(focusPoint - position);
        double3 globeUp = math.normalize(position);
        quaternion rotation = quaternion.LookRotation((float3)forward, (float3)globeUp);

        Matrix4x4 matrix = HPMath.ToMatrix4x4(_mapComponent.View.GetENUReference(position));
        rotation = math.mul(Quaternion.AngleAxis(offsetY, matrix.GetColumn(1)), rotation);
        rotation = math.mul(rotation, quaternion.Euler(math.radians(offsetX), 0, 0, order: math.RotationOrder.ZXY));

        return (position, rotation);
    }
}
