using UnityEngine;

/// <summary>
/// Scene link that the route builders hold; nothing is read from it.
/// </summary>
public class DataBridge : MonoBehaviour
{
}
