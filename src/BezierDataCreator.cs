/*
 * Builds timed Bezier anchors from zigzag samples. It can add an overture anchor first and a final
 * anchor last, both with zero Alpha1 and identity rotation. Each anchor gets a fresh, empty
 * control-point set.
 */
using System.Collections.Generic;

public class BezierDataCreator
{
    public List<BezierData> GetBezierAnchorsData(List<ZigZagData> zigZagDatas,
                                                Unity.Mathematics.double3 uverturePosition,
                                                Unity.Mathematics.double3 finalPosition,
                                                bool withUvertureAndFinal,
                                                float uvertureTime,
                                                float finishTime,
                                                float clipTime)
    {
        List<BezierData> bezierDatas = new List<BezierData>();

        if (withUvertureAndFinal == true)
        {
            BezierData bezierData = new BezierData(uvertureTime, uverturePosition, 0, Unity.Mathematics.quaternion.identity, new BezierControlPointsData());

            bezierDatas.Add(bezierData);
        }

        // With the brackets on, zigzag times shift by the overture time: uvertureTime 2 turns time
        // 5 into 7.
        float uvertureTimeValue = withUvertureAndFinal == true ? uvertureTime : 0;

        // The last zigzag sample is skipped, and an empty list adds nothing here.
        for (int i = 0; i < zigZagDatas.Count - 1; i++)
        {
            BezierData bezierData = new BezierData(zigZagDatas[i].Time + uvertureTimeValue, zigZagDatas[i].Position, zigZagDatas[i].Alpha1, zigZagDatas[i].Rotation, new BezierControlPointsData());

            bezierDatas.Add(bezierData);
        }

        if (withUvertureAndFinal == true)
        {
            // For example, overture 2, finish 3 and clip 10 place the final anchor at 15, whatever
            // the last zigzag time is.
            float totalTime = uvertureTime + finishTime + clipTime;
            BezierData bezierData = new BezierData(totalTime, finalPosition, 0, Unity.Mathematics.quaternion.identity, new BezierControlPointsData());

            bezierDatas.Add(bezierData);
        }

        return bezierDatas;
    }
}
