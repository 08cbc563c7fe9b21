/*
 * Lets the user drag a target around a pivot on a circle of fixed radius and reports the angle,
 * which can also be typed into an input field. Update starts a drag only when the mouse goes down
 * over the target and turns the pointer position into an angle by the chosen AngleMode. It then
 * places and turns the target and refreshes the field. Three modes map a direction straight to an
 * angle, while the 0..720 mode adds up frame-to-frame changes so the value can pass a full turn.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Generic;
using System;

public class RotateAroundPointUI : MonoBehaviour
{
    public enum AngleMode
    {
        Bottom0_Right90_LeftMinus90,
        Left0_BottomMinus90_Top90,
        Bottom0_UpTo720_ClockwiseOnly,
        GeoDirection_North0_East90_WestMinus90
    }

    [Header("Settings")]
    public float radius = 100f;

    [Header("References")]
    public RectTransform rotationPoint;
    public RectTransform target;
    public TMP_InputField indicatorInput;

    public AngleMode angleMode;

    private bool isDragging = false;
    private bool firstDragFrame = true;

    /// <summary>
    /// angle is the reported value. In the cumulative mode, cumulativeAngle carries the running
    /// total and lastRawAngle holds the previous frame's raw direction.
    /// </summary>
    private float angle = 0f;
    private float lastRawAngle = 0f;
    private float cumulativeAngle = 0f;

    public event Action<float> OnAngleChanged;

    public float Angle => angle;

    private void Awake()
    {
        if (indicatorInput != null)
        {
            indicatorInput.onEndEdit.AddListener(OnIndicatorEdit);
            // Selecting the field shows the rounded current angle in place of any unfinished text.
            indicatorInput.onSelect.AddListener(_ =>
            {
                indicatorInput.text = Mathf.Round(angle).ToString();
            });
        }
    }

    private void OnIndicatorEdit(string value)
    {
        if (float.TryParse(value, out float newAngle))
        {
            SetAngle(newAngle);
            OnAngleChanged?.Invoke(newAngle);
        }
        else
        {
            // Input that cannot be parsed is replaced by the current angle.
            indicatorInput.text = Mathf.Round(angle).ToString();
        }
    }

    public float GetAngle()
    {
        return angle;
    }

    public void SetAngle(float newAngle, bool notify = true)
    {
        angle = newAngle;
        // Also resets the running total, so a later cumulative drag continues from the angle that
        // was set.
        cumulativeAngle = newAngle;

        UpdateTargetPosition();
        UpdateTargetRotation();
        UpdateIndicator();

        if (notify)
            OnAngleChanged?.Invoke(angle);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && IsPointerOverTarget())
        {
            isDragging = true;
            firstDragFrame = true;
        }

        if (Input.GetMouseButtonUp(0))
            isDragging = false;

        if (isDragging)
        {
            Vector2 localMousePos;
            // No camera is passed, which fits a Screen Space Overlay canvas. If the point cannot
            // be mapped, the frame is skipped.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rotationPoint.parent as RectTransform,
                Input.mousePosition,
                null,
                out localMousePos))
                return;

            Vector2 direction = localMousePos - rotationPoint.anchoredPosition;

            float previousAngle = angle;

            if (angleMode == AngleMode.Bottom0_UpTo720_ClockwiseOnly)
            {
                float rawAngle = GetRawAngle(direction);

                if (firstDragFrame)
                {
                    // Seeding the last raw angle when the drag starts makes the first delta zero,
                    // so the value does not jump.
                    lastRawAngle = rawAngle;
                    firstDragFrame = false;
                }

                // DeltaAngle gives the last raw angle minus the current one, wrapped to -180..180.
                // Raw going from 0 to -90 (bottom to left) adds 90, and going from 179 to -179
                // adds -2, not 358.
                float delta = Mathf.DeltaAngle(rawAngle, lastRawAngle);
                cumulativeAngle += delta;
                // The total is held to two turns. Because lastRawAngle still updates at a limit,
                // reversing the drag moves the value again at once.
                cumulativeAngle = Mathf.Clamp(cumulativeAngle, 0f, 720f);
                angle = cumulativeAngle;
                lastRawAngle = rawAngle;
            }
            else
            {
                angle = CalculateAngle(direction);
            }

            UpdateTargetPosition();
            UpdateTargetRotation();
            UpdateIndicator();

            if (!Mathf.Approximately(angle, previousAngle))
                OnAngleChanged?.Invoke(angle);
        }
    }

    private float CalculateAngle(Vector2 direction)
    {
        switch (angleMode)
        {
            case AngleMode.Left0_BottomMinus90_Top90:
                // Left is 0, top 90 and bottom -90.
                return Mathf.Atan2(direction.y, -direction.x) * Mathf.Rad2Deg;
            case AngleMode.GeoDirection_North0_East90_WestMinus90:
                // Up is 0, right 90 and left -90, as on a compass.
                return Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
            case AngleMode.Bottom0_Right90_LeftMinus90:
            default:
                return Mathf.Atan2(direction.x, -direction.y) * Mathf.Rad2Deg;
        }
    }

    private float GetRawAngle(Vector2 direction)
    {
        // Bottom is 0, right 90 and left -90, the same convention as the default mode.
        return Mathf.Atan2(direction.x, -direction.y) * Mathf.Rad2Deg;
    }

    private void UpdateTargetPosition()
    {
        float angleRad = angle * Mathf.Deg2Rad;
        Vector2 offset;

        switch (angleMode)
        {
            case AngleMode.Left0_BottomMinus90_Top90:
                offset = new Vector2(-Mathf.Cos(angleRad), Mathf.Sin(angleRad)) * radius;
                break;
            case AngleMode.Bottom0_UpTo720_ClockwiseOnly:
                // Inverse of the cumulative angle: 0 is bottom and 90 is left, so a rising total
                // moves the target clockwise on screen.
                offset = new Vector2(-Mathf.Sin(angleRad), -Mathf.Cos(angleRad)) * radius;
                break;
            case AngleMode.GeoDirection_North0_East90_WestMinus90:
                offset = new Vector2(Mathf.Sin(angleRad), Mathf.Cos(angleRad)) * radius;
                break;
            case AngleMode.Bottom0_Right90_LeftMinus90:
            default:
                offset = new Vector2(Mathf.Sin(angleRad), -Mathf.Cos(angleRad)) * radius;
                break;
        }

        target.anchoredPosition = rotationPoint.anchoredPosition + offset;
    }

    private void UpdateTargetRotation()
    {
        // dir points from the target to the pivot, and adding 180 turns the target's x axis
        // outward. For example, a target to the right of the pivot gets rotation 0.
        Vector2 dir = rotationPoint.anchoredPosition - target.anchoredPosition;
        float angleZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        target.rotation = Quaternion.Euler(0f, 0f, angleZ + 180f);
    }

    private void UpdateIndicator()
    {
        if (indicatorInput != null)
            indicatorInput.text = Mathf.Round(angle).ToString();
    }

    private bool IsPointerOverTarget()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        foreach (var result in results)
        {
            // A hit on the target or on any of its children counts.
            if (result.gameObject.transform.IsChildOf(target.transform))
                return true;
        }

        return false;
    }

    private void OnDrawGizmosSelected()
    {
        if (rotationPoint != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(rotationPoint.position, radius);
        }
    }
}
