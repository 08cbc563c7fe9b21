/*
 * Coroutines move the object in _cameraMover along a polyline of anchor points. MoveCamera walks
 * the anchors in blocks of 51 points, one block per BezierData entry. It times each block from
 * consecutive Time values and blends the rotation toward a yaw offset, with an optional pitch
 * change on the first and last blocks. MoveAlongPath moves at constant speed along the whole list
 * over a given time and aims at a fixed focus point through SetObjectPositionAndRotation. Both
 * write the static TrackFollowingProcessing.LOGClipTime: MoveCamera sums segment times into it,
 * and MoveAlongPath sets it to totalTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class CameraMover : MonoBehaviour
{
    [SerializeField]
    private GameObject _cameraMover;
    [SerializeField]
    private TrackFollowingProcessing _trackFollowingProcessing;
    /// <summary>
    /// Expects anchors laid out as consecutive 51-point blocks, with block i starting at index
    /// i*51. It also expects datas[i].Time to be cumulative, so times 2 and 5 give blocks lasting 2
    /// s and 3 s.
    /// </summary>
    public IEnumerator MoveCamera(List<Vector3> anchors, List<BezierData> datas)
    {
        TrackFollowingProcessing.LOGClipTime = 0;

        int pointsPerSegment = 51; // Количество точек на отрезке
        int segmentCount = datas.Count; // Количество отрезков
        for (int i = 0; i < segmentCount; i++)
        {
            int startIndex = i * pointsPerSegment;
            // Block i ends at the next block's start index, so neighbouring blocks share that
            // anchor. Clamping to anchors.Count-1 keeps j+1 in range for a short final block.
            int endIndex = math.min(startIndex + pointsPerSegment, anchors.Count - 1);
            // Находим время для текущего отрезка как разницу между временем текущей и предыдущей точки
            float segmentTime = datas[i].Time - (i > 0 ? datas[i-1].Time : 0);
            TrackFollowingProcessing.LOGClipTime += segmentTime;
            // Рассчитываем суммарное расстояние текущего отрезка
            float totalDistance = 0;
            for (int j = startIndex; j < endIndex; j++)
            {
                totalDistance += (float)math.distance(anchors[j], anchors[j + 1]);
            }

            // Локальная переменная для времени на отрезке
            float startTime = Time.fixedTime;
            float elapsedTime = 0;

            Quaternion initialRotation = _cameraMover.transform.rotation; // Начальный кватернион
            float xAngle = initialRotation.eulerAngles.x;
            // This pitch change is used only by the opening and final blocks and depends on
            // CameraSettings.HeightOffset.
            var deltaAngle = GetUvertureAngle();

			// When enabled, the first block ends pitched up by deltaAngle and the last block ends
			// pitched down by it. With a single block only the downward pitch applies, because the
			// second check overwrites xAngle.
			if (_trackFollowingProcessing.WithUvertureAndFinal)
            {
                //начало - камера задрана вверх
				if (i == 0)
                    xAngle = initialRotation.eulerAngles.x - deltaAngle;
				//финал - камера опущена вниз
				if (i == segmentCount - 1)
                    xAngle = initialRotation.eulerAngles.x + deltaAngle;
			}
			float yChangeAng = datas[i].Alpha1;
			// The target keeps the starting yaw plus datas[i].Alpha1 degrees, with roll set to
			// zero. Rotation is lerped from initialRotation with the same t that drives the
			// position.
			Quaternion targetRotation = Quaternion.Euler(xAngle, initialRotation.eulerAngles.y + yChangeAng, 0);

			// Advances in fixed-step increments and yields WaitForFixedUpdate, so a 2 s block at
			// 0.02 s steps takes about 100 iterations. A segmentTime of zero or less skips the
			// loop.
			while (elapsedTime < segmentTime) // Используем localTime
            {
                elapsedTime += Time.fixedDeltaTime;
                float t = Mathf.Clamp01(elapsedTime / segmentTime); // Нормализуем локальное время

                // Финал (заглубление)
                if (i == segmentCount - 1 && _trackFollowingProcessing.WithUvertureAndFinal)
                {
                    // Применяем ease-out формулу: 1 - (1 - t)^2 (например, для эффекта ease-out)
                    t = 1 - Mathf.Pow(1 - t, 2);  // Это дает замедление в конце
                }

                // Рассчитываем пройденное расстояние для текущего отрезка
                float distanceCovered = t * totalDistance;

                // Searches linearly from the block start for the anchor pair that contains
                // distanceCovered, then interpolates inside it. For example, pairs of length 10
                // and 30 with distanceCovered 25 land in the second pair at localT 0.5.
                float accumulatedDistance = 0;
                for (int j = startIndex; j <= endIndex; j++)
                {
                    // Stops at the final anchor so that anchors[j+1] is never read past the end of
                    // the list.
                    if (j == anchors.Count - 1)
                        break;

                    Vector3 currentAnchor = anchors[j];
                    Vector3 nextAnchor = anchors[j + 1];
                    float segmentDistance = (float)math.distance(currentAnchor, nextAnchor);

                    if (accumulatedDistance + segmentDistance >= distanceCovered)
                    {
                        float localT = (distanceCovered - accumulatedDistance) / segmentDistance;
                        _cameraMover.transform.position = math.lerp(currentAnchor, nextAnchor, localT);

                        //Интерполяция от текущего кватерниона к целевому
                        _cameraMover.transform.rotation = Quaternion.Lerp(initialRotation, targetRotation, t);

                        break;
                    }

                    accumulatedDistance += segmentDistance;
                }

                yield return new WaitForFixedUpdate();
            }

			// If the fixed steps finished early in game time, waits out the remainder so that each
			// block lasts at least segmentTime.
			float realSegmentTime = Time.fixedTime - startTime;

            if (realSegmentTime < segmentTime)
            {
                yield return new WaitForSeconds(segmentTime - realSegmentTime);
            }
		}
    }

    /// <summary>
    /// Maps HeightOffset linearly from the range 800..100000 onto 13..6 degrees, then clamps the
    /// result to 0..13. For example, 800 or less gives 13 and 50400 gives 9.5.
    /// </summary>
    private float GetUvertureAngle()
    {
        float rangeMin = 800;
        float rangeMax = 100_000;

		float angleAtMin = 13;
		float angleAtMax = 6;

        // Вычисляем коэффициент наклона
        float slope = (angleAtMax - angleAtMin) / (rangeMax - rangeMin);
		// Вычисляем значение
		float value = angleAtMin + slope * (CameraSettings.HeightOffset - rangeMin);
        // ограничение диапазона
		value = Math.Max(0, Math.Min(angleAtMin, value));
        return value;
	}

	/// <summary>
	/// onProgress receives t on every frame before the move and receives 1 once more at the end.
	/// offsetX adds extra pitch in degrees. Fewer than two positions ends the coroutine at once,
	/// with no progress reported.
	/// </summary>
	public IEnumerator MoveAlongPath(List<Vector3> positions, float totalTime, Vector3 focusPoint, System.Action<float> onProgress, float offsetX = 0f, bool useSmoothStep = false)
    {
        TrackFollowingProcessing.LOGClipTime = totalTime;

		int pointCount = positions.Count;

        if (pointCount < 2)
        {
            yield break;
        }

        // Рассчитываем общую длину пути
        float totalDistance = 0;
        for (int i = 0; i < pointCount - 1; i++)
        {
            totalDistance += Vector3.Distance(positions[i], positions[i + 1]);
        }

        float elapsedTime = 0f;

        // Steps by frame deltaTime and yields null, so this runs once per rendered frame rather
        // than per fixed step as MoveCamera does.
        while (elapsedTime < totalTime)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / totalTime);

            // Используем SmoothStep для более плавного перемещения
            if (useSmoothStep)
            {
                // SmoothStep eases both ends of the motion, and onProgress then receives the
                // reshaped value rather than the raw time fraction.
                t = Mathf.SmoothStep(0f, 1f, t);
            }

            onProgress?.Invoke(t);

            // Рассчитываем пройденное расстояние
            float distanceCovered = t * totalDistance;

            // Ищем текущие позиции на пути
            float accumulatedDistance = 0;
            for (int i = 0; i < pointCount - 1; i++)
            {
                Vector3 currentPosition = positions[i];
                Vector3 nextPosition = positions[i + 1];
                float segmentDistance = Vector3.Distance(currentPosition, nextPosition);

                // Uses the same pair search as MoveCamera, but it runs over the whole list from
                // the start on every frame.
                if (accumulatedDistance + segmentDistance >= distanceCovered)
                {
                    float localT = (distanceCovered - accumulatedDistance) / segmentDistance;
                    Vector3 newPosition = Vector3.Lerp(currentPosition, nextPosition, localT);

                    // Устанавливаем позицию и поворот камеры
                    SetObjectPositionAndRotation(newPosition, focusPoint, offsetX);
                    break;
                }

                accumulatedDistance += segmentDistance;
            }

            yield return null;
        }

        onProgress?.Invoke(1f);

        // Sets the final pose even when totalTime is zero or less and the loop never ran.
        SetObjectPositionAndRotation(positions[pointCount - 1], focusPoint, offsetX);
    }

    /// <summary>
    /// Places the object at position and aims its forward axis at focusPoint with world up, then
    /// adds offsetX to the Euler X angle.
    /// </summary>
    public void SetObjectPositionAndRotation(Vector3 position, Vector3 focusPoint, float offsetX)
    {
        _cameraMover.transform.position = position;
        Vector3 directionToTarget = (focusPoint - position).normalized;
        Vector3 upVector = Vector3.up;
        Quaternion rotation = Quaternion.LookRotation(directionToTarget, upVector);
        
        // Rebuilding the rotation from Euler angles keeps yaw and roll and shifts only pitch, so a
        // look-down of 30 with offsetX 5 becomes 35.
        rotation = Quaternion.Euler(rotation.eulerAngles.x + offsetX, rotation.eulerAngles.y, rotation.eulerAngles.z);
        // Устанавливаем кватернион поворота камеры
        _cameraMover.transform.rotation = rotation;
    }
}
