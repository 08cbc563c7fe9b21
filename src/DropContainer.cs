using UnityEngine;

/// <summary>
/// Marks a list that dragged rows can be dropped into.
/// </summary>
public class DropContainer : MonoBehaviour
{
}
