/*
 * Holds serialized references to a rect prefab, a container and two scale components, with no
 * behaviour of its own.
 */
using UnityEngine;

public class AnchoredVerticalAdder : MonoBehaviour
{
    [SerializeField] RectTransform rectPrefab;
    [SerializeField] Transform container;
    [SerializeField] UIScaleGroup uIScaleGroup;
    [SerializeField] UIScaleController uIScaleController;
}
