/*
 * Keeps two anchor pairs for one RectTransform, those it had at Awake and a serialized preset that
 * by default stretches over the whole parent, and sets either on request, in any order.
 */
using UnityEngine;

/// <summary>
/// Switches its RectTransform between its own anchors and a preset for windowed mode.
/// </summary>
public class AnchorRebuilder : MonoBehaviour
{
    [SerializeField] private Vector2 presetAnchorMin = Vector2.zero;
    [SerializeField] private Vector2 presetAnchorMax = Vector2.one;

    private RectTransform _rect;
    private Vector2 _originalMin;
    private Vector2 _originalMax;

    private void Awake()
    {
        // The cast throws unless the object carries a RectTransform.
        _rect = (RectTransform)transform;
        _originalMin = _rect.anchorMin;
        _originalMax = _rect.anchorMax;
    }

    public void ApplyPreset()
    {
        _rect.anchorMin = presetAnchorMin;
        _rect.anchorMax = presetAnchorMax;
    }

    public void RestoreOriginal()
    {
        _rect.anchorMin = _originalMin;
        _rect.anchorMax = _originalMax;
    }
}
