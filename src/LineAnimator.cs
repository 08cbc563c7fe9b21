/*
 * Grows a line renderer along the given points over time, one zigzag chunk after another, using a
 * coroutine run on a host MonoBehaviour. Each entry in the zigzag list maps to a block of 51
 * points. Its Time is a cumulative timestamp, so a chunk's duration is the difference from the
 * previous entry. The visible length advances by fixed time steps and is spread by distance, so
 * the speed is constant within a chunk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LineAnimator
{
    public void AnimateLine(MonoBehaviour monoBehaviour, LineRenderer lineRenderer, List<Vector3> pointList, List<ZigZagData> datas)
    {
        monoBehaviour.StartCoroutine(FillLine(lineRenderer, pointList, datas));
    }
    
    public IEnumerator FillLine(LineRenderer lineRenderer, List<Vector3> points, List<ZigZagData> zigZagDataList)
    {
        int segmentCount = zigZagDataList.Count;
        lineRenderer.positionCount = points.Count;

        // Для каждого ЗигЗага
        for (int i = 0; i < segmentCount; i++)
        {
            //Берем по 51 точке так как зигзагом считаем 50 точек --- OUT:TrackMagic.cs
            int startIndex = i * 51;
            // Chunk i starts at i*51 and ends at most 50 points later, clipped to the last point.
            // With 120 points, chunk 2 runs from 102 to 119.
            int endIndex = Mathf.Min(startIndex + 51, points.Count) - 1;
            
            // время на отрисовку
            float segmentTime = zigZagDataList[i].Time - (i > 0 ? zigZagDataList[i-1].Time : 0);
            
            float totalDistance = 0f;
            for (int a = startIndex; a < endIndex; a++)
            {
                totalDistance += Vector3.Distance(points[a], points[a+1]);
            }

            float elapsedTime = 0f;
            //Ничего страшного в том что null по сути пусто. линию тоже сама обрабатывает при отсутствии позиций
            
            //Надо делать так как в будущем будет удобнее при попытке раскрашивания трека по скорости
            while (elapsedTime < segmentTime)
            {
                // Time advances by the fixed step on each iteration, and the loop waits for the
                // next fixed update. A chunk lasting T therefore takes about T divided by
                // fixedDeltaTime steps, and a zero or negative T skips the chunk.
                elapsedTime += Time.fixedDeltaTime;

                // Example: with a quarter of the chunk time elapsed over 100 units of path, the
                // head sits 25 units along.
                float distanceWithSpeedAdapt = Mathf.Min(elapsedTime / segmentTime, 1f) * totalDistance;
                float accumulatedDistance = 0f;

                // Найти сегмент
                for (int j = startIndex; j < endIndex; j++)
                {
                    Vector3 startPoint = points[j];
                    Vector3 endPoint = points[j+1];
                    float segDist = Vector3.Distance(startPoint, endPoint);

                    if (accumulatedDistance + segDist >= distanceWithSpeedAdapt)
                    {
                        float localLerpFactor = (distanceWithSpeedAdapt - accumulatedDistance) / segDist;
                        Vector3 animatedPoint = Vector3.Lerp(startPoint, endPoint, localLerpFactor);

                        // Every point from index 0 up to j is rewritten, including points of
                        // earlier chunks, and the moving head takes slot j+1.
                        lineRenderer.positionCount = j + 2;
                        for (int currentLineStep = 0; currentLineStep <= j; currentLineStep++)
                        {
                            lineRenderer.SetPosition(currentLineStep, points[currentLineStep]);
                        }
                        lineRenderer.SetPosition(j + 1, animatedPoint);
                        break;
                    }
                    accumulatedDistance += segDist;
                }

                yield return new WaitForFixedUpdate();
            }
        }
    }
    
}
