/*
 * Pressing Z starts or stops an endless altitude sweep of an ArcGIS location. Its Z goes from
 * 4,000,000 down to 3,000 and back, each leg taking movementDuration seconds, while X and Y are
 * kept.
 */
using System.Collections;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;

public class AutoArcGisCameraMovement : MonoBehaviour
{
    [SerializeField] private ArcGISLocationComponent arcgisCameraLocation;
    public float movementDuration = 10f;

    private Coroutine moveCoroutine;
    
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Z))
        {
            // Z toggles the endless loop; stopping all coroutines also ends the leg it is waiting on.
            if (moveCoroutine == null)
            {
                moveCoroutine = StartCoroutine(MoveCamera(4000000f, 3000f, movementDuration));
            }
            else
            {
                StopAllCoroutines();
                moveCoroutine = null;
            }
        }
    }
    
    private IEnumerator MoveCamera(float startZ, float endZ, float duration)
    {
        while (true)
        {
            // Each leg is awaited in full before the reverse leg starts.
            yield return StartCoroutine(MoveToPosition(startZ, endZ, duration));
            yield return StartCoroutine(MoveToPosition(endZ, startZ, duration));
        }
    }
    
    private IEnumerator MoveToPosition(float fromZ, float toZ, float duration)
    {
        float elapsedTime = 0f;
        
        while (elapsedTime < duration)
        {
            // t is elapsed/duration; after 5 of 10 seconds on the way down, Z = 4,000,000 + (3,000
            // - 4,000,000) × 0.5 = 2,001,500.
            float currentZ = Mathf.Lerp(fromZ, toZ, elapsedTime / duration);
            arcgisCameraLocation.Position = new ArcGISPoint(
                arcgisCameraLocation.Position.X, 
                arcgisCameraLocation.Position.Y, 
                currentZ);
            
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // The last frame inside the loop has t below 1, so this snaps Z exactly to the target;
        // with a duration of zero or less the loop is skipped and only this runs.
        arcgisCameraLocation.Position = new ArcGISPoint(
            arcgisCameraLocation.Position.X, 
            arcgisCameraLocation.Position.Y, 
            toZ);
    }
}
