using UnityEngine;

/// <summary>
/// Для регистрации коллизий объектов, от трех д до трех д 
/// </summary>
public class CustomColliderHelper : MonoBehaviour
{
    public bool IsCollided;
    private int _overlaps;
    
    private void OnTriggerEnter(Collider other)
    {
        IsCollided = ++_overlaps > 0;
    }

    private void OnTriggerExit(Collider other)
    {
        IsCollided = --_overlaps > 0;
    }
}
