using System;
using UnityEngine;

/// <summary>
/// Base of the clip processings: turns the open clip into a camera path.
/// </summary>
public abstract class ClipProcessing : MonoBehaviour
{
    public event Action OnInvalidRequest;

    public ClipController ClipController { get; private set; }

    public virtual void Init(ClipController clipController)
    {
        ClipController = clipController;
    }

    /// <summary>
    /// Computes the path of the open clip; false when the clip cannot be computed.
    /// </summary>
    public abstract bool RecalculateProcessing(bool isFirstProcessing = false);

    public virtual void HandleInvalidRequest(ValidationResult result, bool isFirstProcessing)
    {
        OnInvalidRequest?.Invoke();
    }
}
