using System.Collections.Generic;
using System.Linq;
using Esri.GameEngine.Geometry;
using Unity.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Unity.Jobs;

/// <summary>
/// Creator eventSceneLines.
/// </summary>
public class BreadcrumbCreator
{
    public List<Vector3> AdjustHeight(List<Vector3> positions, float elevationOffset)
    {
        var count = positions.Count;
        if (count == 0) return positions; // пустой список — возвращаем как есть

        // для каждой точки бросаем луч
        var heightOffset = 50000f;
        var rayLength = heightOffset * 2;

        int layerMask = LayerMask.GetMask("Default");
        var adjusted = new List<Vector3>(count);

        for (int i = 0; i < count; i++)
        {

            var geoPos = positions[i];
            var localUp = ArcGISHelper.GetWorldUp(geoPos);
            
            Vector3 rayOrigin = geoPos + localUp * heightOffset; // луч стартует на 50 км вверх по локальному up-хосту
            Vector3 rayDir = -localUp;  // вниз
            
            Debug.DrawRay(rayOrigin, rayDir*rayLength, Color.red);

            // бросаем луч вертикально вниз со стартовой высотой 50 км (плюс для верности берем двойное расстражние луча); берем слой только у базовой карты (таким образом свое изображение не отображается!)
            if (Physics.Raycast(rayOrigin, rayDir, out var hit, rayLength, layerMask))
            {
              
                // если попали в базовый рельеф - берем точку и добаляем отступ для лучшей видимости (для возможного перекрытия такой линии с рельефом)
                Vector3 elevatedPos = hit.point + localUp * elevationOffset;
                adjusted.Add(elevatedPos);
                
                Debug.DrawLine(rayOrigin, hit.point, Color.green, duration: 10);
            }
            else
            {
                // при неудачной попытке бросить луч оставляем старую точку
                adjusted.Add(geoPos);
                
                Debug.DrawLine(rayOrigin, rayOrigin + rayDir*rayLength, Color.red, duration: 10);
            }
        }

        return adjusted;
    }

    /// <summary>
    /// Пакетный вариант AdjustHeight: кидает все лучи разом, ждёт и читит результаты.
    /// </summary>
    public List<Vector3> AdjustHeightsBatch(List<Vector3> positions, float elevationOffset)
    {
        int count = positions.Count;
        if (count == 0) return positions;

        // параметры рейкаста
        float heightOffset    = 50000f;
        float rayLength       = heightOffset * 2f;

        // Подготавливаем Job-исходники
        var commands = new NativeArray<RaycastCommand>(count, Allocator.TempJob);
        var results  = new NativeArray<RaycastHit>(count, Allocator.TempJob);

        int layerMask = LayerMask.GetMask("Default");
        
        // Заполняем команды
        for (int i = 0; i < count; i++)
        {
            var localUp      = ArcGISHelper.GetWorldUp(positions[i]);
            Vector3 origin   = positions[i] + localUp * heightOffset;
            Vector3 direction= -localUp;
            commands[i] = new RaycastCommand(origin, direction, rayLength, layerMask);
        }

        // Планируем пачку лучей и ждём её завершения
        JobHandle handle = RaycastCommand.ScheduleBatch(commands, results, 64);
        handle.Complete();

        // Собираем результаты и пишем дебаг-логи
        var adjusted = new List<Vector3>(count);
        var rayDetails = new List<(Vector3 origin, Vector3 endPos, Color color)>(count);

        for (int i = 0; i < count; i++)
        {
            var origin = commands[i].from;
            var dir    = commands[i].direction;

            if (results[i].collider != null)
            {
                var hitPoint = results[i].point;
                var localUp = ArcGISHelper.GetWorldUp(positions[i]);
                adjusted.Add(hitPoint + localUp * elevationOffset);

                rayDetails.Add((origin, hitPoint, Color.green));
            }
            else
            {
                // рейкаст не попал — остаётся исходная точка
                adjusted.Add(positions[i]);

                // в дебаге рисуем красную линию до максимальной длины луча
                rayDetails.Add((origin, origin + dir * rayLength, Color.red));
            }
        }

        // освобождаем ресурсы
        commands.Dispose();
        results.Dispose();

        // вывод дебаг-лучей
        foreach (var info in rayDetails)
        {
            Debug.DrawLine(info.origin, info.endPos, info.color, 10f);
        }

        return adjusted;
    }

    public List<Vector3> CreateBreadcrumbs(List<GeoPoint> coordinates, float elevationOffset = 0)
    {
        List<Vector3> vectorPositionList = new(coordinates.Count);
        foreach (var coordinate in coordinates)
        {
            var altitude = coordinate.Altitude ?? 0;
            var point = new ArcGISPoint(coordinate.Longitude, coordinate.Latitude, altitude, ArcGISSpatialReference.WGS84());
            var vector = ArcGISHelper.ConvertGeographicToVector3(point);
            
            vectorPositionList.Add(vector);
        }

        return vectorPositionList;
    }

    /// <summary>
    /// Генерирует сегменты пути "хлебных крошек" на основе их отсортированных позиций и точек разделения маршрутов.
    /// </summary>
    /// <param name="breadcrumbsPositions">Позиции хлебных крошек.</param>
    /// <param name="sectionPointIndexOnRoutes">Индексы точек на маршруте, где начинаются разделы.</param>
    /// <returns>Список сегментов хлебных крошек, разделенных точками маршрута.</returns>
    public List<List<Vector3>> GenerateBreadcrumbPaths(List<Vector3> breadcrumbsPositions, List<int> sectionPointIndexOnRoutes)
    {
        if (breadcrumbsPositions == null || breadcrumbsPositions.Count == 0)
            return new List<List<Vector3>>();

        if (sectionPointIndexOnRoutes == null || sectionPointIndexOnRoutes.Count == 0)
            return new List<List<Vector3>> { breadcrumbsPositions };

        sectionPointIndexOnRoutes.Sort();

        List<List<Vector3>> result = new List<List<Vector3>>();

        var firstSegment = breadcrumbsPositions.GetRange(0, sectionPointIndexOnRoutes[0]);
        result.Add(firstSegment);
        for (int i = 0; i < sectionPointIndexOnRoutes.Count - 1; i++)
        {
            int startIndex = sectionPointIndexOnRoutes[i];
            int range = sectionPointIndexOnRoutes[i + 1] - startIndex;
            List<Vector3> segment = breadcrumbsPositions.GetRange(startIndex, range);
            result.Add(segment);
        }

        var last = sectionPointIndexOnRoutes.Last();
        var lastSegment = breadcrumbsPositions.GetRange(last, breadcrumbsPositions.Count - last);
        result.Add(lastSegment);

        return result;
    }
}
