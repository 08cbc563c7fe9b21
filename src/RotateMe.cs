/*
 * Spins the object each frame around the mean of its child renderers' bounds centres, computed
 * once in Start, turning 10 degrees per second about world up and 15 about world forward.
 */
using UnityEngine;

public class RotateMe : MonoBehaviour
{
    Vector3 center_to_ratate;
    void Start()
    {
        center_to_ratate = new Vector3(0, 0, 0);

        Component[] allChild = this.gameObject.GetComponentsInChildren(typeof(Renderer));

        foreach (Component child in allChild) {
            Vector3 center = (child as Renderer).bounds.center;

            center_to_ratate = center_to_ratate + center;
        }

        center_to_ratate = center_to_ratate / allChild.Length;
    }

    void Update()
    {
        this.gameObject.transform.RotateAround(center_to_ratate, Vector3.up, 10 * Time.deltaTime);
        this.gameObject.transform.RotateAround(center_to_ratate, Vector3.forward, 15 * Time.deltaTime);
    }
}
