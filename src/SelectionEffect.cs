/*
 * Two selection effects sit behind one Show/Hide contract that SelectableObject drives.
 * CursorEffect creates its cursor instance lazily, places it at the target and picks a sprite by
 * effect type; Hide destroys it, so the next Show creates a fresh one. WaveEffect widens the
 * target's line once and undoes that on Hide.
 */
using UnityEngine;
using UnityEngine.UI;

public enum EffectType
{
    Selected,
    Property
}

/// <summary>
/// What a selected map object shows around itself.
/// </summary>
public abstract class SelectionEffect
{
    public abstract void Show(SelectableObject target, EffectType type);
    public abstract void Hide();
}

/// <summary>
/// A cursor sprite over a placemark: one sprite while selected, the other while its properties are open.
/// </summary>
public class CursorEffect : SelectionEffect
{
    private readonly GameObject _cursorPrefab;
    private readonly Transform _parent;
    private readonly Sprite _selectedSprite;
    private readonly Sprite _propertySprite;
    private GameObject _cursor;

    public CursorEffect(GameObject cursorPrefab, Transform parent, Sprite selectedSprite, Sprite propertySprite)
    {
        _cursorPrefab = cursorPrefab;
        _parent = parent;
        _selectedSprite = selectedSprite;
        _propertySprite = propertySprite;
    }

    public override void Show(SelectableObject target, EffectType type)
    {
        // Repeated Show calls reuse one cursor, so switching from Selected to Property only swaps
        // the sprite.
        if (_cursor == null)
        {
            _cursor = Object.Instantiate(_cursorPrefab, _parent);
        }
        // The cursor is placed at the target's position when Show runs; this class does not move
        // it afterwards.
        _cursor.transform.position = target.transform.position;
        _cursor.SetActive(true);
        var image = _cursor.GetComponentInChildren<Image>();
        if (image != null)
        {
            image.sprite = type == EffectType.Property ? _propertySprite : _selectedSprite;
        }
    }

    public override void Hide()
    {
        if (_cursor != null)
        {
            Object.Destroy(_cursor);
            _cursor = null;
        }
    }
}

/// <summary>
/// A selected track line is drawn wider.
/// </summary>
public class WaveEffect : SelectionEffect
{
    private const float WidthFactor = 2f;
    private LineRenderer _line;

    public override void Show(SelectableObject target, EffectType type)
    {
        // Guards against widening twice: a width of 1 becomes 2 once, not 4 on a second Show. The
        // effect type is not used here.
        if (_line != null)
        {
            return;
        }
        _line = target.GetComponent<LineRenderer>();
        if (_line != null)
        {
            _line.widthMultiplier *= WidthFactor;
        }
    }

    public override void Hide()
    {
        if (_line != null)
        {
            // Dividing by the same factor restores the width, for example 3 to 6 and back to 3.
            _line.widthMultiplier /= WidthFactor;
            _line = null;
        }
    }
}
