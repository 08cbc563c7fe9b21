using UnityEngine;

public class UiBootstrap : MonoBehaviour
{
    void Start()
    {
    }
}
