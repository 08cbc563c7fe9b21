/*
 * Turns a pointer press into OnHoldStart and the first pointer up or exit after it into OnHoldEnd,
 * so dragging off the button ends the hold just as releasing it does.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reports when the button it sits on is pressed and released.
/// </summary>
public class ButtonHoldTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public event Action OnHoldStart;
    public event Action OnHoldEnd;

    private bool _isHeld;

    public void OnPointerDown(PointerEventData eventData)
    {
        _isHeld = true;
        OnHoldStart?.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData) => Release();

    public void OnPointerExit(PointerEventData eventData) => Release();

    private void Release()
    {
        // An up after an exit, or an exit with no press, finds the flag clear and raises nothing.
        if (!_isHeld) return;
        _isHeld = false;
        OnHoldEnd?.Invoke();
    }
}
