/*
 * Builds a geolocated LineRenderer as a child of this object from a list of geographic points, and
 * returns it once its positions are filled. The GameObject is anchored at the first coordinate, so
 * an empty list fails at coordinates[0]. The points are stored in local space, relative to that
 * anchor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;
using UnityEngine.Rendering;
using PeldarenGIS.Geointerface;

public class LineCreator : MonoBehaviour
{
    [SerializeField] private Material _trackBackgroundMaterial;
    [SerializeField] private Material _trackAnimationMaterial;
    [SerializeField] private Material _baseMaterial;

    public async Task<LineRenderer> CreateLine(List<GeoPoint> coordinates)
    {
        var lineObj = new GameObject("Line");
        lineObj.transform.SetParent(transform, false);

        var location = lineObj.AddComponent<ArcGISLocationComponent>();

        ArcGISLocationComponent.SetPositionAndRotation(lineObj, coordinates[0].ToArcGisPoint(), default);

        // Параметры LineRenderer прямо на GameObject
        var lr = lineObj.AddComponent<LineRenderer>();
        
        // Local space is needed because FillLinePositions writes positions relative to the
        // anchored GameObject.
        lr.useWorldSpace = false;
        lr.shadowCastingMode = ShadowCastingMode.Off;

        // Настраиваем поддерживаемые свойства:
        lr.materials = new[]
        {
            new Material(_trackBackgroundMaterial),
            new Material(_trackAnimationMaterial), 
            new Material(_baseMaterial),
        };
        
        var trackObject = lineObj.AddComponent<TrackObject>();
       
        
        // The LineRenderer is already added, so the listener's RequireComponent uses it instead of
        // adding another.
        lineObj.AddComponent<LineClickListener>();

        await FillLinePositions(lr, coordinates);
        return lr;
    }
    
    private async Task FillLinePositions(LineRenderer line, List<GeoPoint> coordinates)
    {
        await Task.Yield();
        // The world-to-local matrix is read only after these two yields, so it reflects the line's
        // transform at that later point rather than at creation.
        await Task.Yield();
        // Трансформируем ArcGIS-координаты в Unity Vector3
        var worldPoints = ArcGISHelper.ConvertGeographicToVector3(coordinates);
        
        // пересчитываем их в локальное пространство объекта линии
        var localPoints = new Vector3[worldPoints.Count];
        var world2Local = line.transform.worldToLocalMatrix;
        for (int i = 0; i < worldPoints.Count; i++)
            localPoints[i] = world2Local.MultiplyPoint3x4(worldPoints[i]);

        line.positionCount = localPoints.Length;
        line.SetPositions(localPoints);
    }
}
