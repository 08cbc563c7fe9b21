/*
 * Keeps its game object alive across scene loads, starting from Awake.
 */
using UnityEngine;

public class EternalObject : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
