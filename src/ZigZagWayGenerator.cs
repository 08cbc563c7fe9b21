/*
 * Turns a polyline of 3D positions and a clip length into per-point ZigZagData for a zig-zag path.
 * GetZigZagData inserts extra points, spreads the clip time by distance and gives inner points a
 * signed turn angle. It then derives IsNextTurnSame, Alpha1 and Alpha0 from the pattern of those
 * angles, each pass reading what earlier ones wrote. anchors, totalDistance and ZigZagDatas live
 * in fields, so the public SetTime works only after GetZigZagData has filled them.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

public class ZigZagWayGenerator
{
    public List<ZigZagData> ZigZagDatas;
    private float accumulatedTime = 0;
    private float totalDistance;
    private int angleOffset = 1;
    List<double3> anchors = new List<double3>();

    public List<ZigZagData> GetZigZagData(List<double3> positions, float clipTime)
    { 
        ZigZagDatas = new List<ZigZagData>();
        anchors = new List<double3>(positions);
        List<double3> middlePoints = new List<double3>();
        // Summed over the original positions before any point is inserted; SetTime scales each
        // segment of the enlarged list by this total.
        totalDistance = 0;
        for (int i = 0; i < anchors.Count - 1; i++)
        {
            totalDistance += (float)math.distance(anchors[i], anchors[i + 1]);
        }

        for (int i = 0; i < anchors.Count - 2; i++)
        {
            var A = anchors[i];
            var B = anchors[i + 1];
            var C = anchors[i + 2];

            double3 dirAB = math.normalize(B - A);
            double3 dirBC = math.normalize(C - B);

            float angle = CalculateAngle(dirAB, dirBC);

            // A straight continuation (0 degrees) gives 1, a right angle 0.5 and a reversal 0. The
            // first lerp moves that fraction along the arc from A to B and the second goes halfway
            // back to A. A straight run therefore lands midway along AB, and a 90-degree corner
            // lands about a quarter of the way.
            float normalizedAngle = NormalizeAngle(angle, 0, 180);

            double3 interpolatedPoint = SphericalLerp(A, B, normalizedAngle);

            interpolatedPoint = SphericalLerp(interpolatedPoint, A, 0.5f);

            middlePoints.Add(interpolatedPoint);
        }

        //Добавление всех опорных точек + середины  
        for (int i = 0; i < middlePoints.Count; i++)
        {
            // Each midpoint belongs between original anchors i and i+1, and i*2+1 allows for
            // earlier insertions. P0,P1,P2,P3 with M0,M1 becomes P0,M0,P1,M1,P2,P3, so the last
            // segment gets none.
            anchors.Insert(i*2 + 1, middlePoints[i]);
        }

        //Добавление информации о точках
        for (int i = 0; i < anchors.Count; i++)
        {
            ZigZagData zigZagData = new ZigZagData(anchors[i], quaternion.identity, 0, 0, 0, 0, false);
            ZigZagDatas.Add(zigZagData);
        }

        //Расстановка времени опорных точек + пронормированного времени клипа
        SetTime(clipTime);

        //Заполнение угла по XZ
        for (int i = 1; i < anchors.Count; i++)
        {
            var anchorPrev = anchors[i - 1];
            var anchor = anchors[i];
            var dir = math.normalize(anchor - anchorPrev);

            float angleXZ = 0;
            if (i < anchors.Count - 1)
            {
                var dirNext = math.normalize(anchors[i + 1] - anchor);
                // Turns are measured in the plane perpendicular to the point's direction from the
                // origin; the first and last entries keep AngleXZ 0.
                var up = math.normalize(anchor);

                var zigZagData = ZigZagDatas[i];
                angleXZ = CalculateXZAngle(dir, dirNext, up);
                zigZagData.AngleXZ = angleXZ;
                ZigZagDatas[i] = zigZagData;
            }
        }

        //Заполнение IsNextTurnSame
        var indexedList = ZigZagDatas.Select((data, index) => new { Data = data, Index = index}).Where(x => x.Data.AngleXZ != 0).ToList();

        // Only nonzero angles are compared. The first of three consecutive turns is flagged when
        // their signs alternate, so 20, -15, 10 flags the entry holding 20. The last two turns are
        // never flagged.
        for (int i = 0; i < indexedList.Count - 2; i++)
        {
            float a = indexedList[i].Data.AngleXZ;
            float b = indexedList[i + 1].Data.AngleXZ;
            float c = indexedList[i + 2].Data.AngleXZ;

            int realIndex = indexedList[i].Index;
            var zigZagData = ZigZagDatas[realIndex];

            if ((a > 0 && b < 0 && c > 0) || (a < 0 && b > 0 && c < 0))
            {
                zigZagData.IsNextTurnSame = true;
            }

            ZigZagDatas[realIndex] = zigZagData;
        }

        //Запонение Alpha1
        for (int i = 0; i < anchors.Count - 2; i++)
        {
            var zigZagData = ZigZagDatas[i];
            var zigZagOffsetData = ZigZagDatas[i + 1];

            float nextAngleXZ = zigZagOffsetData.AngleXZ;

            // A straight entry borrows the following entry's angle as Alpha1; the last two entries
            // are skipped.
            if (zigZagData.AngleXZ == 0)
            {
                zigZagData.Alpha1 = nextAngleXZ;
            }

            ZigZagDatas[i] = zigZagData;
        }

        //Заполнение Alpha0
        for (int i = 1; i < anchors.Count - 2; i++)
        {
            // Runs in ascending order, so reads of entry i-1 see values this same pass already
            // wrote.
            var zigZagData = ZigZagDatas[i];

            float angleXZ = ZigZagDatas[i].AngleXZ;
            bool nextTurnSame = ZigZagDatas[i + 1].IsNextTurnSame;

            if (angleXZ != 0)
                {
                    // A flagged turn gets Alpha0 and Alpha1 of plus or minus angleOffset, signed
                    // like the angle two entries later; a zero angle there leaves both unchanged.
                    if (ZigZagDatas[i].IsNextTurnSame)
                    {
                        var ANext = ZigZagDatas[i + 2].AngleXZ;

                        if (ANext > 0)
                        {
                            zigZagData.Alpha0 = angleOffset;
                            zigZagData.Alpha1 = angleOffset;
                        }
                        else if (ANext < 0)
                        {
                            zigZagData.Alpha0 = -angleOffset;
                            zigZagData.Alpha1 = -angleOffset;
                        }
                    }
                }
                else
                {
                    // A straight entry before a flagged one takes the previous Alpha1 as Alpha0
                    // and moves its own Alpha1 one step against the next angle's sign; a next
                    // angle of 30 lowers it by 1.
                    if (nextTurnSame)
                    {
                        zigZagData.Alpha0 = ZigZagDatas[i - 1].Alpha1;

                        var ANext = ZigZagDatas[i + 1].AngleXZ;
                        if (ANext > 0)
                        {
                            zigZagData.Alpha1 -= angleOffset;
                        }
                        if (ANext < 0)
                        { 
                            zigZagData.Alpha1 += angleOffset;
                        }
                    }
                    else 
                    {
                        // Otherwise a nonzero Alpha0 from the previous entry carries forward, and
                        // is also subtracted from Alpha1 when that entry is flagged.
                        if (ZigZagDatas[i - 1].Alpha0 != 0)
                        {
                            if (ZigZagDatas[i - 1].IsNextTurnSame)
                            {
                                zigZagData.Alpha0 = ZigZagDatas[i - 1].Alpha0;
                                zigZagData.Alpha1 -= ZigZagDatas[i - 1].Alpha0;
                            }
                            else
                            {
                                zigZagData.Alpha0 = ZigZagDatas[i - 1].Alpha0;
                            }
                        }
                    }
                }

            if (angleXZ != 0)
            {
                if (i > 2)
                {
                    // A turn from index 3 on, still at Alpha0 0 two places after a flagged entry,
                    // takes the negated previous Alpha0 and subtracts that value from Alpha1.
                    if (ZigZagDatas[i - 2].IsNextTurnSame && zigZagData.Alpha0 == 0)
                    {
                        zigZagData.Alpha0 = -ZigZagDatas[i - 1].Alpha0;
                        zigZagData.Alpha1 -= ZigZagDatas[i - 1].Alpha0;
                    }
                }
            }

            ZigZagDatas[i] = zigZagData;
        }

        return ZigZagDatas;
    }


    // Плавная интерполяция между точками
    private double3 SphericalLerp(double3 a, double3 b, double t)
    {
        // Rotates the direction of a toward b by fraction t of the angle between them; the length
        // is the plain average of both lengths, not interpolated.
        double3 start = math.normalize(a);
        double3 end = math.normalize(b);

        double cosTheta = math.clamp(math.dot(start, end), -1.0, 1.0);
        double theta = math.acos(cosTheta) * t;

        double3 relativeVector = math.normalize(end - start * cosTheta);
        double3 interpolatedDirection = start * math.cos(theta) + relativeVector * math.sin(theta);

        double magnitude = (math.length(a) + math.length(b)) / 2;

        return interpolatedDirection * magnitude;
    }

    
    //Расчет обного угла
    private float NormalizeAngle(float angle, float min, float max)
    {
        return (max - angle)/(max - min);
    }
    
    //Расчет угла 
    private float CalculateAngle(double3 d1, double3 d2)
    {
        double dotProduct = math.dot(math.normalize(d1), math.normalize(d2));

        dotProduct = math.clamp(dotProduct, -1.0, 1.0);

        double radians = math.acos(dotProduct);
        float degree = (float)(radians * Mathf.Rad2Deg);

        return degree;
    }

    private float CalculateXZAngle(double3 aDir, double3 bDir, double3 up)
    {
        // Removing the component along up projects both directions into the plane perpendicular to
        // it; the sign depends on whether their cross product points along up or against it.
        double3 aDirZ = math.normalize(aDir - up * math.dot(aDir, up));
        double3 bDirZ = math.normalize(bDir - up * math.dot(bDir, up));

        double dot = math.dot(aDirZ, bDirZ);
        dot = math.clamp(dot, -1.0, 1.0);

        double angleRad = math.acos(dot);
        double angleDeg = angleRad * Mathf.Rad2Deg;

        double3 cross = math.cross(aDirZ, bDirZ);
        if (math.dot(cross, up) < 0)
            angleDeg = -angleDeg;

        // Turns under 0.1 degree count as straight, which later passes test with AngleXZ == 0 or
        // != 0.
        if (math.abs(angleDeg) < 0.1)
        {
            angleDeg = 0.0;
        }

        return (float)angleDeg;
    }

    public void SetTime(float totalTime)
    {
        accumulatedTime = 0;

        // Entry i gets the cumulative time at the end of segment i to i+1, and the last entry is
        // left as it was. With segments of 10 and 30, totalDistance 40 and a clip of 8, the
        // entries get 2 and 8.
        for (int i = 0; i < anchors.Count - 1; i++)
        {
            var A = anchors[i];
            var B = anchors[i + 1];

            float segmentDistance = (float)math.distance(A, B);
            float timeForSegment = (segmentDistance / totalDistance) * totalTime;
            accumulatedTime += timeForSegment;

            ZigZagData zigZagData = new ZigZagData(
                ZigZagDatas[i].Position,
                ZigZagDatas[i].Rotation,
                accumulatedTime,
                ZigZagDatas[i].Alpha1,
                ZigZagDatas[i].Alpha0,
                ZigZagDatas[i].AngleXZ,
                ZigZagDatas[i].IsNextTurnSame);

            ZigZagDatas[i] = zigZagData;
        }
    }
}
