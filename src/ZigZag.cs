/*
 * Value types for path building. ZigZagData holds sampled path points, and BezierData holds timed
 * anchors built from them with control points. AnchorData bundles the lists that make up one
 * computed path.
 */
using Unity.Mathematics;
using UnityEngine;

public struct AnchorData
{
    public System.Collections.Generic.List<double3> BezierPositions;
    public System.Collections.Generic.List<BezierData> BezierData;
    public System.Collections.Generic.List<ZigZagData> ZigZagData;
    public System.Collections.Generic.List<double3> DirectionPointPositions;
    public System.Collections.Generic.List<double3> BreadcrumbsPositions;


    /// <summary>
    /// Parameter names differ from the fields: controlPointList fills BezierData,
    /// originCameraPositions fills DirectionPointPositions and wayPoints fills
    /// BreadcrumbsPositions. The lists are stored by reference.
    /// </summary>
    public AnchorData(System.Collections.Generic.List<double3> bezierPositions, System.Collections.Generic.List<BezierData> controlPointList, System.Collections.Generic.List<ZigZagData> zigzagDataList, System.Collections.Generic.List<double3> originCameraPositions,
        System.Collections.Generic.List<double3> wayPoints)
    {
        BezierPositions = bezierPositions;
        BezierData = controlPointList;
        ZigZagData = zigzagDataList;
        DirectionPointPositions = originCameraPositions;
        BreadcrumbsPositions = wayPoints;
    }
}

public struct BezierData
{
    public float Time;
    public double3 Position;
    public float Alpha1;
    /// <summary>
    /// Uses the Unity.Mathematics quaternion, while ZigZagData uses the UnityEngine Quaternion.
    /// BezierDataCreator passes one into the other through the implicit conversion.
    /// </summary>
    public quaternion Rotation;
    public BezierControlPointsData BezierControlPoints;

    public BezierData(float time, double3 position, float alpha1, quaternion rotation, BezierControlPointsData bezierControlPoints)
    {
        Time = time;
        Alpha1 = alpha1;
        Position = position;
        Rotation = rotation;
        BezierControlPoints = bezierControlPoints;
    }
}

public struct ZigZagData
{
    public double3 Position;
    public Quaternion Rotation;
    public float Time;
    public float Alpha1;
    public float Alpha0;
    public float AngleXZ;
    public bool IsNextTurnSame;

    public ZigZagData(double3 position, Quaternion rotation, float time, float alpha1, float alpha0, float angleXZ, bool isNextTurnSame)
    {
        Position = position;
        Rotation = rotation;
        Time = time;
        Alpha1 = alpha1;
        Alpha0 = alpha0;
        AngleXZ = angleXZ;
        IsNextTurnSame = isNextTurnSame;
    }
}
