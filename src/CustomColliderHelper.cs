using UnityEngine;

/// <summary>
/// Для регистрации коллизий объектов, от трех д до трех д 
/// </summary>
public class CustomColliderHelper : MonoBehaviour
{
    public bool IsCollided;
    
    private void OnTriggerEnter(Collider other)
    {
        IsCollided = true;
    }

    private void OnTriggerExit(Collider other)
    {
        IsCollided = false;
    }
}
