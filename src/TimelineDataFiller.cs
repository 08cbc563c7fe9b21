/*
 * Builds camera keyframe lists as AcgGisCameraData (a world position plus a rotation), one sample
 * per millisecond, for three kinds of flight. GetPtpData walks a sampled curve with the camera
 * facing the world origin. GetTrackFollowingData moves along anchors while keeping the starting
 * attitude relative to the local ENU frame, adding swing and tilt angles. GetCirclingData flies an
 * arc from GenerateArcPoints around the first point and faces it through GetLookRotation. The
 * first two split their point lists into runs of _pointsPerSegment intervals and map an eased time
 * fraction to a distance along each run; GetTrackFollowingData needs _mapComponent assigned.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

public class TimelineDataFiller : MonoBehaviour {
    /// <summary>
    /// Reads datas[i].Time as the duration of segment i and returns one pose per 1 ms step, plus
    /// the first point and each segment's end point; every pose looks along -position with world Y
    /// as up.
    /// </summary>
    public List<AcgGisCameraData> GetPtpData(List<double3> positions, List<BezierData> datas,bool reverse) {
        List<AcgGisCameraData> result = new List<AcgGisCameraData>();
        float currentTime = 0;
        float totalDuration = datas.Sum(d => d.Time);
        // At 0.001 s a segment lasting 2 s yields about 2000 interpolated samples.
        float timeStep = 0.001f;  // 高精度时间步长
        // Find start segment
        int startSegment = 0;
        float timeInSegment = 0;
        float accumulatedTime = currentTime;
        // Because currentTime is fixed at 0, this picks the first segment with a positive Time and
        // timeInSegment stays 0.
        for (int i = 0; i < datas.Count; i++) {
            if (accumulatedTime < datas[i].Time) {
                startSegment = i;
                timeInSegment = accumulatedTime;
                break;
            }
            accumulatedTime -= datas[i].Time;
        }
        if(reverse)
        {
            // List.Reverse works in place, so the caller's own lists come back reversed.
            positions.Reverse();
            datas.Reverse();
        }
        // Add initial position
        if (currentTime == 0 && positions.Count > 0) {
            var firstPos = positions[0];
            if (IsPositionValid(firstPos)) {
                var lookRot = quaternion.LookRotation(
                    (float3)math.normalize(-firstPos),
                    math.up());
                result.Add(new AcgGisCameraData(firstPos, lookRot));
            }
        }
        // Process remaining segments
        for (int i = startSegment; i < datas.Count; i++) {
            // 获取当前段的信息
            float segmentDuration = datas[i].Time;
            float segmentStartTime = timeInSegment;

            // 计算当前段在positions数组中的索引范围
            int positionStartIndex = i * _pointsPerSegment;
            // Neighbouring segments share an index: segment 0 spans positions 0..51 and segment 1
            // spans 51..102, clipped to the last position.
            int positionEndIndex = Mathf.Min(positionStartIndex + _pointsPerSegment, positions.Count - 1);

            if(positionStartIndex >= positions.Count) {
                break;
            }

            if(positionEndIndex >= positionStartIndex && positionEndIndex < positions.Count) {
                // 1. 计算这段总的弧线长度
                float totalArcLength = 0;
                // Polyline length of this segment, used to turn the eased time fraction into a
                // distance along it.
                for (int j = positionStartIndex; j < positionEndIndex; j++) {
                    totalArcLength += (float)math.distance(positions[j], positions[j + 1]);
                }

                // 检查是否有相同位置的情况
                if(math.all(positions[positionStartIndex] == positions[positionEndIndex])) {
                    // 位置相同但仍有时间，在该位置停留
                    var position = positions[positionStartIndex];
                    if(IsPositionValid(position)) {
                        var lookRot = quaternion.LookRotation(
                            (float3)math.normalize(-position),
                            math.up());
                        // When a segment starts and ends on the same point it is treated as a
                        // hold: the same pose is added once per time step for the whole duration,
                        // about 1000 copies per second.
                        float waitTime = segmentDuration;
                        float currentWaitTime = 0f;
                        while(currentWaitTime < waitTime) {
                            result.Add(new AcgGisCameraData(position, lookRot));
                            currentWaitTime += timeStep;
                        }
                    }
                    timeInSegment = 0; // 重置时间
                    continue;
                }

                // 2. 根据当前时间与总时间的比例，找到应该处于哪个位置
                while(segmentStartTime < segmentDuration) {
                    // The time is advanced before sampling, so the first sample lies one step past
                    // the segment start, and the last step can pass segmentDuration slightly.
                    segmentStartTime += timeStep;
                    currentTime += timeStep;

                    float rate = segmentStartTime / segmentDuration;
                    // Eases in and out: a linear fraction of 0.5 gives sin(π/4) ≈ 0.707, which
                    // SmoothStep maps to 3·0.707² − 2·0.707³ ≈ 0.79.
                    rate = Mathf.SmoothStep(0, 1, Mathf.Sin(rate * Mathf.PI * 0.5f));
                    float targetArcLength = rate * totalArcLength;

                    // 3. 找到需要插值的两个原始位置点
                    float accumulatedArcLength = 0;
                    for (int j = positionStartIndex; j < positionEndIndex; j++) {
                        if(j >= positions.Count - 1) break;

                        var segmentPos1 = positions[j];
                        var segmentPos2 = positions[j + 1];
                        float segmentLength = (float)math.distance(segmentPos1, segmentPos2);

                        // Takes the first sub-interval whose far end reaches the target distance.
                        // If rounding leaves every sub-interval short, this time step adds no
                        // sample.
                        if(accumulatedArcLength + segmentLength >= targetArcLength) {
                            // 找到需要插值的两个原始位置点
                            float t = (targetArcLength - accumulatedArcLength) / segmentLength;
                            // A zero-length sub-interval makes t non-finite (0/0 or a negative
                            // number over 0), and the resulting position is then dropped by
                            // IsPositionValid.
                            var pos = math.lerp(segmentPos1, segmentPos2, t);

                            if(IsPositionValid(pos)) {
                                var lookRot = quaternion.LookRotation(
                                    (float3)math.normalize(-pos),
                                    math.up());
                                result.Add(new AcgGisCameraData(pos, lookRot));
                            }
                            break;
                        }
                        accumulatedArcLength += segmentLength;
                    }
                }

                // 添加当前段的终点位置
                var endPos = positions[positionEndIndex];
                // Adds the exact segment end, because the eased samples may stop short of it.
                if(IsPositionValid(endPos)) {
                    var endLookRot = quaternion.LookRotation(
                        (float3)math.normalize(-endPos),
                        math.up());
                    result.Add(new AcgGisCameraData(endPos, endLookRot));
                }

                timeInSegment = 0; // 段切换时重置时间
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike GetPtpData, reads datas[].Time as cumulative timestamps. Each segment moves along its
    /// anchors at 1 ms steps and carries the previous segment's final pose forward. If addWaitTime
    /// is set, the last pose is then held for sectionWaitTime seconds.
    /// </summary>
    public List<AcgGisCameraData> GetTrackFollowingData(
    List<double3> anchors,
    List<BezierData> datas,
    bool withUvertureAndFinal,
    double3 initialPosition,
    quaternion initialRotation,
    double3 targetPoint,
    float sectionWaitTime,float sideFlyOffset,
    bool addWaitTime = true) {
        int segmentCount = datas.Count;
        if(segmentCount == 0) return new List<AcgGisCameraData>();

        // Only sets the starting capacity of the list. The real count depends on the segment
        // durations.
        int estimatedPointCount = segmentCount * _pointsPerSegment;

        if(addWaitTime) {
            estimatedPointCount += Mathf.CeilToInt(sectionWaitTime / 0.001f);
        }

        List<AcgGisCameraData> result = new List<AcgGisCameraData>(estimatedPointCount);

        // 计算机头和世界坐标系在ENU坐标系下的旋转四元数
        quaternion initialENURot = math.mul(math.inverse(
            HPMath.GetRotation(_mapComponent.View.GetENUReference(initialPosition))), initialRotation);
        // initialENURot (above) is the starting rotation expressed in the ENU frame at
        // initialPosition. Multiplying it by the ENU rotation at a new position keeps the same
        // attitude relative to the local frame as the camera moves over the globe.
        quaternion currentInitialRot = initialRotation;
        
        for(int segment = 0;segment<segmentCount;segment++) {
            int startIndex = segment * _pointsPerSegment;
            int endIndex = Mathf.Min(startIndex + _pointsPerSegment, anchors.Count - 1);

            // Times of 2, 5 and 9 give segment durations of 2, 3 and 4 seconds.
            float segmentDuration = datas[segment].Time - (segment > 0 ? datas[segment - 1].Time : 0);

            float totalArcLength = 0;
            float[] segmentLengths = new float[endIndex - startIndex];
            for(int i = startIndex;i<endIndex;i++) {
                float length = (float)math.distance(anchors[i], anchors[i + 1]);
                segmentLengths[i - startIndex] = length;
                totalArcLength += length;
            }

            float uvertureRotAngle = 0;
            float finalRotAngle = 0;
            float sourceUvertureAngle = GetUvertureAngle(sideFlyOffset);

            if(withUvertureAndFinal) {
                // 绕对象中心的转环动画
                float absOffset = Mathf.Abs(sideFlyOffset);
                float signOffset = Mathf.Sign(sideFlyOffset);
                float finalUvertureMultiplier;

                // Scale for the swing angle: 0.5 at offset 0, 0.65 at 90 and 0.95 at 180, growing
                // steeply only beyond 90.
                if(absOffset <= 90f) {
                    finalUvertureMultiplier = 0.5f + Mathf.Pow(absOffset / 90f, 0.7f) * 0.15f;
                } else {
                    finalUvertureMultiplier = 0.65f + Mathf.Pow((absOffset - 90f) / 90f, 2.5f) * 0.3f;
                }

                if(segment == 0) {
                    // 第一段从0度到offset度
                    uvertureRotAngle = absOffset * finalUvertureMultiplier * signOffset;
                    // For an offset of 45 the multiplier is 0.5 + 0.5^0.7·0.15 ≈ 0.592, so the
                    // swing is 45·0.592 ≈ 26.6°. If GetUvertureAngle returns 32, the tilt is −32 −
                    // 32·0.592/3 ≈ −38.3°.
                    finalRotAngle = -sourceUvertureAngle + (-sourceUvertureAngle) * finalUvertureMultiplier / 3f;
                }else if(segment == segmentCount - 1) {
                    // 最后一段从offset度到0度
                    uvertureRotAngle = -absOffset * finalUvertureMultiplier * signOffset * 0.8f; // 限制最大摆角
                    // The last segment reverses both angles: with the same inputs the swing is
                    // 26.6·0.8 the other way, ≈ −21.3°, and the tilt is +38.3°.
                    finalRotAngle = sourceUvertureAngle + sourceUvertureAngle * finalUvertureMultiplier / 3f;
                }
            }


            // Alpha1 rotates only the middle segments. The first and last segments use the swing
            // and tilt angles, which stay 0 unless withUvertureAndFinal is set.
            float dataAngle = datas[segment].Alpha1;

            // Samples include t = 0, so each segment's first pose repeats the previous segment's
            // last position.
            for(float time = 0;time <= segmentDuration;time += 0.001f) {
                // 计算归一化时间
                float t = Mathf.Clamp01(time / segmentDuration);
                // Ease-out, for example t = 0.5 becomes 0.75. The final step is left linear so the
                // segment still ends near t = 1.
                if(segment == segmentCount - 1 && withUvertureAndFinal && time + 0.001f < segmentDuration) {
                    // 最后一段使用缓动函数以获得更平滑的减速效果
                    t = 1f - Mathf.Pow(1f - t, 2);
                }
                float targetArcLength = t * totalArcLength;
                float accumArcLength = 0;
                // If no anchor interval reaches the target distance, the pose falls back to
                // initialPosition, which after the first segment is the previous segment's end.
                double3 position = initialPosition;
                for(int i = startIndex;i<endIndex;i++) {
                    float segmentLength = segmentLengths[i - startIndex];
                    if(accumArcLength + segmentLength >= targetArcLength) {
                        float segT = (targetArcLength - accumArcLength) / segmentLength;
                        position = math.lerp(anchors[i], anchors[i + 1], segT);
                        break;
                    }
                    accumArcLength += segmentLength;
                }
                double4x4 enuReference = _mapComponent.View.GetENUReference(position);

                // Puts the ENU-relative attitude back in world space at the current position,
                // before any extra angle is added.
                quaternion worldTonowENU = math.mul(HPMath.GetRotation(enuReference), initialENURot);
                // First tilts about the camera's right axis, then swings about the axis taken from
                // column c1 of the ENU matrix. Both angles grow linearly from 0 with t.
                if(segment == 0 || segment == segmentCount - 1) {
                    float currTiltAngle = Mathf.Lerp(0, finalRotAngle, t);
                    float currUvertureAngle = Mathf.Lerp(0, uvertureRotAngle, t);
                    float3 forward = math.mul(worldTonowENU, math.forward());
                    float3 right = math.mul(worldTonowENU, math.right());
                    float3 up = math.mul(worldTonowENU, math.up());
                    quaternion tilt = quaternion.AxisAngle(right, math.radians(currTiltAngle));
                    worldTonowENU = math.mul(
                        quaternion.AxisAngle(math.normalize((float3)new double3(enuReference.c1.x, enuReference.c1.y, enuReference.c1.z)), math.radians(currUvertureAngle)),
                        math.mul(tilt, worldTonowENU)
                        );
                }
                else {
                    // Middle segments only turn about the c1 axis, by an angle growing from 0 to
                    // Alpha1.
                    float currAngle = Mathf.Lerp(0, dataAngle, t);
                    worldTonowENU = math.mul(
                     quaternion.AxisAngle(math.normalize((float3)new double3(enuReference.c1.x, enuReference.c1.y, enuReference.c1.z)), math.radians(currAngle)),
                     worldTonowENU);
                }
                currentInitialRot = worldTonowENU;
                result.Add(new AcgGisCameraData(position, worldTonowENU));
            }
            // Chains the segments: the next segment measures its angles from this segment's last
            // pose. Its lerps restart at 0, so the rotations add up across segments.
            initialPosition = result[result.Count - 1].Position;
            initialRotation = currentInitialRot;
            initialENURot = math.mul(math.inverse(
             HPMath.GetRotation(_mapComponent.View.GetENUReference(initialPosition))), initialRotation);
        }

        // Holds the final pose with about sectionWaitTime·1000 + 1 identical samples.
        if(segmentCount > 0 & addWaitTime) {
            // 添加等待时间
            var pos = result[result.Count-1].Position;
            var rot = result[result.Count-1].Rotation;
            for(float time = 0;time <= sectionWaitTime;time += 0.001f) {
                result.Add(new AcgGisCameraData(pos, rot));
            }
        }

        return result;
    }

    /// <summary>
    /// Flies an arc around the first of originalPositions, the only point used, with one pose per
    /// millisecond over clipTime plus the exact end point. Each pose looks at the centre.
    /// </summary>
    public List<AcgGisCameraData> GetCirclingData(List<double3> originalPositions, float clipTime,
    float sideTilt,
    float startAngle,
    float flightAngle,
    float altitude,
    float radius,
    bool reverse,
    bool smoothStep) {

        if(originalPositions == null || originalPositions.Count == 0)
            return new List<AcgGisCameraData>();

        // 获取圆心位置（使用第一个点作为圆心）
        double3 centerWorld = originalPositions[0];

        // startAngle is passed negated, so a positive value moves the start point clockwise from
        // east, seen from above.
        List<double3> arcPositions = GenerateArcPoints(centerWorld, radius, -startAngle, flightAngle, altitude, reverse);

        if(arcPositions == null || arcPositions.Count < 2) return new List<AcgGisCameraData>();

        // 计算路径总长度
        float totalLength = 0;
        for(int i = 0;i < arcPositions.Count - 1;i++) {
            totalLength += (float)math.distance(arcPositions[i], arcPositions[i + 1]);
        }

        float timeStep = 0.001f; // 1ms时间步长
        // About one entry per millisecond. The final point adds one more.
        List<AcgGisCameraData> result = new List<AcgGisCameraData>(Mathf.CeilToInt(clipTime / timeStep));

        // 生成动画路径点
        for(float time = 0;time < clipTime;time += timeStep) {
            // 计算标准化时间比例
            float normalizedTime = Mathf.Clamp01(time / clipTime);
            if(smoothStep) {
                // Optional ease in and out: 0.25 becomes 3·0.0625 − 2·0.015625 ≈ 0.156.
                normalizedTime = Mathf.SmoothStep(0, 1, normalizedTime);
            }
            float targetLength = normalizedTime * totalLength;

            // 查找对应时间点在路径上的实际位置
            float currentLength = 0;
            for(int i = 0;i < arcPositions.Count - 1;i++) {
                double3 p1 = arcPositions[i];
                double3 p2 = arcPositions[i + 1];
                float segLength = (float)math.distance(p1, p2);

                // Same arc-length walk as the other methods, but over the 101 arc points, which
                // are evenly spaced in angle.
                if(currentLength + segLength >= targetLength) {
                    // 在当前线段内进行插值
                    float t = (targetLength - currentLength) / segLength;
                    double3 position = math.lerp(p1, p2, t);

                    // 计算朝向（看向中心点，并加上倾斜角）
                    quaternion rotation = GetLookRotation(position, centerWorld, sideTilt);

                    // 添加到结果列表
                    result.Add(new AcgGisCameraData(position, rotation));
                    break;
                }

                currentLength += segLength;
            }
        }

        // 添加最终点
        double3 finalPosition = arcPositions[arcPositions.Count - 1];
        quaternion finalRotation = GetLookRotation(finalPosition, centerWorld, sideTilt);
        // The loop stops before clipTime, so the exact end of the arc is appended here.
        result.Add(new AcgGisCameraData(finalPosition, finalRotation));
        return result;
    }

    /// <summary>
    /// Returns numPoints + 1 = 101 world points on a circle of the given radius in metres. The
    /// circle is built in latitude and longitude at the centre's altitude plus heightOffset. Angle
    /// 0 points east of the centre and 90 points north; reverse sweeps the other way.
    /// </summary>
    public List<double3> GenerateArcPoints(double3 centerWorld,float radius,float startAngle,float circleAngle,float heightOffset,bool reverse = false) {
        int numPoints = 100;
        List<double3> points = new List<double3>();

        // 将世界坐标转换为地理坐标
        ArcGISPoint centerGeo = ArcGISHelper.ConvertWorldToGeographic(centerWorld);

        // 保持高度
        double height = centerGeo.Z + heightOffset;

        // 计算弧度半径（度单位）
        // 在赤道上，1度约等于111.32公里
        float radiusInDegrees = radius / 111320.0f;

        for(int i = 0;i <= numPoints;i++) {
            // With startAngle −30 and circleAngle 90, point 50 lies at 15° forward, or at −75°
            // when reversed.
            float angle = reverse ? startAngle - circleAngle * i / numPoints : startAngle +  (circleAngle * i) / numPoints;
            // 将角度转换为弧度
            float angleInRadians = angle * Mathf.Deg2Rad;

            // 计算经纬度偏移，考虑纬度对经度影响的修正值
            double latOffset = radiusInDegrees * Math.Sin(angleInRadians);
            // Longitude degrees shrink with latitude. A radius of 1113.2 m is 0.01°, so at
            // latitude 60° (cos 0.5) the east point is offset by 0.02° of longitude.
            double lonOffset = (radiusInDegrees * Math.Cos(angleInRadians)) / Math.Cos(centerGeo.Y * Math.PI / 180.0);

            // 计算新的纬度和经度
            double newLatitude = centerGeo.Y + latOffset;
            double newLongitude = centerGeo.X + lonOffset;

            // 将新的地理坐标转换回世界坐标
            var worldPos = ArcGISHelper.ConvertGeographicToWorld(
                new ArcGISPoint(newLongitude, newLatitude, height)
            );
            points.Add(worldPos);
        }
        return points;
    }

    /// <summary>
    /// Points the camera's forward axis from position to focusPoint, with the up hint along the
    /// radius from the world origin. It then turns the result about the camera's local x axis by
    /// sideTilt degrees.
    /// </summary>
    private quaternion GetLookRotation(double3 position, double3 focusPoint, float sideTilt) {
        // 计算朝向方向
        double3 forward = math.normalize(focusPoint - position);

        // 计算上方向（垂直于地面）
        double3 up = math.normalize(position);

        // 创建基础朝向四元数
        quaternion lookRotation = quaternion.LookRotation((float3)forward, (float3)up);

        // 添加横滚角
        quaternion tiltRotation = quaternion.Euler(
            math.radians(sideTilt),
            0f,
            0f,
            math.RotationOrder.ZXY
        );

        // 组合旋转
        return math.mul(lookRotation, tiltRotation);
    }

    /// <summary>
    /// 检查位置向量是否有效
    /// </summary>
    private bool IsPositionValid(double3 position) {
        // Rejects a position if any component is NaN or infinite, such as those from a division by
        // a zero-length interval.
        return !math.any(math.isnan(position)) && !math.any(math.isinf(position));
    }

    /// <summary>
    /// The base angle runs from 5 at CameraSettings.HeightOffset 10 to 50 at 600000 and is not
    /// clamped outside that range. A height of 300005 and an input of 45 give 27.5 + 4.5 = 32.
    /// </summary>
    public float GetUvertureAngle(float inputAngle) {
        // 使用更平滑的插值方式
        float rate = math.unlerp(10, 600000, CameraSettings.HeightOffset);
        return math.lerp(5,50,rate) + math.abs(inputAngle * 0.1f);
    }

    /// <summary>
    /// Number of point intervals per segment. Segment s spans indices s·51 to s·51 + 51, so, for
    /// example, segment 2 covers 102..153.
    /// </summary>
    private int _pointsPerSegment = 51;

    /// <summary>
    /// Used for the ENU frames in GetTrackFollowingData and must be assigned in the inspector
    /// before that call.
    /// </summary>
    [SerializeField]
    private ArcGISMapComponent _mapComponent;

    [SerializeField]
    private MapMover _mapMover;
}
