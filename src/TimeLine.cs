/*
 * Detects each frame whether the mouse is inside a UI rectangle and reports changes through an
 * event, a messenger message and overridable enter and exit hooks. TimelineHoverDetector is the
 * concrete, empty subclass used for the timeline.
 */
using System;
using UnityEngine;
using MVC.Entity;

/// <summary>
/// Детектор наведения мыши на дочерние элементы UI.
/// </summary>
public sealed class TimelineHoverDetector : UIHoverDetector { }


public abstract class UIHoverDetector : MonoBehaviour
{
    private RectTransform _rect;

    public event Action<bool> OnHoverChanged;
    public bool IsHovered { get; private set; }

    /// <summary>
    /// The cast gives null if the object has no RectTransform, so the detector belongs on UI
    /// elements.
    /// </summary>
    protected virtual void Awake() => _rect = transform as RectTransform;

    protected virtual void Update()
    {
        // A null camera suits a screen space overlay canvas, where screen and canvas coordinates
        // match.
        bool overChild = RectTransformUtility.RectangleContainsScreenPoint(
            _rect, Input.mousePosition, null);

        // While video plays the stored state is frozen, so a hover change during playback is
        // reported on the first frame after it stops.
        if (VideoPlayer.IsPlaying) return;

        if (overChild == IsHovered) return;

        // Listeners fire only on a change, in this order: the property is set, then the event, the
        // message and finally the hook.
        IsHovered = overChild;
        OnHoverChanged?.Invoke(overChild);
        Nenuacho.SimpleMessenger.Scripts.Dispatcher.Default.
            Pub(new ClipTimeline.TimelineHoverChangedMsg(overChild));
        if (overChild)
        {
            OnHoverEnter();
        }
        else
        {
            OnHoverExit();
        }
    }

    protected virtual void OnHoverEnter()
    {
    }

    protected virtual void OnHoverExit()
    {
    }
}
