/*
 * Slides the object back and forth by half a unit per frame, reversing after world z drops below
 * -260 and again after it rises above 0.
 */
using UnityEngine;

public class MoveMe : MonoBehaviour
{
    private float delta = 0.5f;

    void Start()
    {}

    private bool forwarding;

    void Update()
    {
        if (forwarding)
        {
            if (gameObject.transform.position.z > 0)
            {
                forwarding = false;
            }
        }
        else
        {
            if (gameObject.transform.position.z < -260)
            {
                forwarding = true;
            }
        }

        gameObject.transform.Translate(0, 0, forwarding ? delta : -delta);
    }
}
