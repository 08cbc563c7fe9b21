/*
 * Lowers a child marker's parent line in geographic altitude, one step at a time, for as long as a
 * downward physics ray from the marker finds ground. Start turns the box collider into a trigger,
 * takes the ArcGISLocationComponent of the parent and launches one coroutine. If the parent or its
 * component is missing, it logs an error and nothing moves. The coroutine reads and writes the
 * parent's geographic position, not this object's.
 */
using System.Collections;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(ArcGISLocationComponent))]
public class GeoCenterDropController : MonoBehaviour
{
    [SerializeField] private float minZ;
    [SerializeField] private float dropSpeed = 0.1f; // метры в секунду
    [SerializeField] private float checkInterval = 10f; // проверяем раз в 10 секунд
    [SerializeField] private float raycastLength = 100000f; // увеличенная длина под сцену
    [SerializeField] private LayerMask groundMask = ~0; // все слои

    private ArcGISLocationComponent lineLocation;
    private Coroutine dropCoroutine;

    void Start()
    {
        // коллайдер-триггер не мешает raycast
        GetComponent<BoxCollider>().isTrigger = true;

        // целевой объект падения — родительская линия
        var parent = transform.parent;
        if (parent == null)
        {
            Debug.LogError("GeoCenter has no parent!");
            return;
        }

        lineLocation = parent.GetComponent<ArcGISLocationComponent>();
        if (lineLocation == null)
        {
            Debug.LogError("Parent does not have ArcGISLocationComponent!");
            return;
        }

        dropCoroutine = StartCoroutine(DropRoutine());
    }

    private IEnumerator DropRoutine()
    {
        while (true)
        {
            // The position is read again on each pass, so changes made to the parent elsewhere are
            // picked up. The loop ends for good once Z reaches minZ or goes below it.
            var geoPoint = lineLocation.Position;

            // если уже достигли «дна», выходим
            if (geoPoint.Z <= minZ)
            {
                yield break;
            }
            
            // raycast из текущей позиции вниз (Unity-space)
            bool hitGround = Physics.Raycast(
                transform.position,
                Vector3.down,
                raycastLength,
                groundMask
            );

            // With no hit within raycastLength on groundMask, the position is left unchanged and
            // the check repeats after the interval.
            if (hitGround)
            {
                // опускаем по Z (героограф)
                var newGeo = new ArcGISPoint(
                    geoPoint.X,
                    geoPoint.Y,
                    geoPoint.Z - dropSpeed * checkInterval
                );
                // Each step lowers Z by dropSpeed times checkInterval, which is 1 unit per
                // 10-second check with the defaults 0.1 and 10. Z can end below minZ by up to one
                // step.
                lineLocation.Position = newGeo;
            }

            yield return new WaitForSeconds(checkInterval);
        }
    }

    void OnDrawGizmos()
    {
        // визуализируем луч
        Gizmos.color = Color.green;
        Gizmos.DrawLine(transform.position,
                        transform.position + Vector3.down * raycastLength);
        Gizmos.color = Color.red;
        // Marks the end of the ray with a 2000-unit sphere so the full raycastLength stays visible
        // in the editor at scene scale.
        Gizmos.DrawSphere(transform.position + Vector3.down * raycastLength, 2000f);
    }
}
