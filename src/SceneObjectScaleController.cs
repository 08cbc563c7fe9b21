using UnityEngine;

/// <summary>
/// Scales its object by a multiplier of the scale it started with.
/// </summary>
public class SceneObjectScaleController : MonoBehaviour
{
    private Vector3 _baseScale;
    private bool _hasBase;

    public void UpdateBaseScale(float multiplier)
    {
        if (!_hasBase)
        {
            _baseScale = transform.localScale;
            _hasBase = true;
        }
        transform.localScale = _baseScale * multiplier;
    }
}
