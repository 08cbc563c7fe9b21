/*
 * Turns placemark markers into a chain of curve points. Init appends markers, and UpdateData
 * rebuilds two anchors per marker at a height read from the marker's label or from the defaults.
 * CreateBezierWays then joins consecutive anchors with curves from OrbitalCurveBuilder, and the
 * combined points are exposed as Double3Positions.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;
using PeldarenGIS.Geointerface;
using ZendeLor.MapsSDK.UI;

public class PointToPointBuilder : MonoBehaviour
{
    [SerializeField] BreadcrumbCreator _breadcrumbCreator = new BreadcrumbCreator();

    [SerializeField] PoitToPointProcessing _poitToPointProcessing;
    [SerializeField] DataBridge _dataBridge;
    [SerializeField] MapUpdater _mapUpdater;
    [SerializeField] LineCreator _lineCreator;

    /// <summary>
    /// Each Init call appends to this list, so markers accumulate across calls.
    /// </summary>
    internal List<GameObject> Markers = new();
    internal List<BezierData> AnchorDatas = new();
    /// <summary>
    /// This is replaced with the list built by the last CreateBezierWays call, so a previously read
    /// list is left unchanged.
    /// </summary>
    internal List<double3> Double3Positions = new();
    List<RouteData> _routeDatas = new();
    List<RouteObjectData> _routeObjectDatas = new();
    List<double3> _double3Positions = new();

    internal void Init(List<GameObject> markers, List<RouteData> routeDatas, List<double3> sectionDouble3List)
    {
        Markers.AddRange(markers);
        _routeDatas.AddRange(routeDatas);
    }

    public void UpdateData(float flyTime, float height, float delay)
    {
        UpdateAnchorMarkers(flyTime, height, delay);
        var anchorMarkers = Markers.Select(m => m.GetComponent<HPTransform>().UniversePosition).ToList();
        UpdateRoutes(anchorMarkers);
    }

    void UpdateAnchorMarkers(float flyTime, float height, float delay)
    {
        AnchorDatas.Clear();

        var anchorMarkers = Markers.Select(marker => marker.GetComponent<HPTransform>().UniversePosition).ToList();
        // The parser returns one entry per marker, so index i here matches anchorMarkers[i].
        var markerDatas = GetParcedMarkerDatas(Markers);
        
        for (int i = 0; i < markerDatas.Count; i++)
        {
            var markerData = markerDatas[i];

            // Only a positive value from the label overrides the default; 0 means nothing was
            // given.
            float currentTime = markerData.Time > 0 ? markerData.Time : flyTime;
            float currentHeight = markerData.Height > 0 ? markerData.Height : height;
            
            var adjustedMarkerPosition = ArcGISHelper.ConvertWithHeightAdjustment(anchorMarkers[i], currentHeight);
            // The two anchors share one position, so even-numbered segments go from a marker to
            // itself and odd-numbered segments fly between markers. For markers m0 and m1 the
            // segments are m0→m0, m0→m1, m1→m1.
            AnchorDatas.Add(new BezierData(delay, adjustedMarkerPosition,0, quaternion.identity, new BezierControlPointsData()));
            AnchorDatas.Add(new BezierData(currentTime, adjustedMarkerPosition,0, quaternion.identity, new BezierControlPointsData()));
        }

        CreateBezierWays(AnchorDatas);
        Double3Positions = _double3Positions;
    }
    
    void UpdateRoutes(List<double3> markers)
    {
    }

    /// <summary>
    /// Unity destroys the children at the end of the frame, so they remain visible to code that
    /// runs in the same frame.
    /// </summary>
    void ClearLineContainer()
    {
        // Удаляем ВСЕ дочерние объекты у _lineCreator config
        foreach (Transform childTransform in _lineCreator.transform)
        {
            Object.Destroy(childTransform.gameObject);
        }

        _routeObjectDatas.Clear();
    }

    /// <summary>
    /// Builds a fresh list each call. An odd segment gets a raised arc whose extra height is half
    /// its length below 5,000,000 and its full length at or above it; for example, 1,000,000 adds
    /// 500,000. An even, zero-length segment uses the short Bezier.
    /// </summary>
    public void CreateBezierWays(List<BezierData> anchorDatas)
    {
        _double3Positions = new List<double3>();
        
        for (int i = 0; i < anchorDatas.Count - 1; i++)
        {
            double3 pointA = anchorDatas[i].Position;
            double3 pointB = anchorDatas[i + 1].Position;

            double realDistance = math.distance(pointA, pointB);

            if (realDistance < 5000000)
            {
                _double3Positions.AddRange(i % 2 != 0
                    ? OrbitalCurveBuilder.CreateShortBezierWayWithHeight(pointA,pointB,(float)(realDistance / 2))
                    : OrbitalCurveBuilder.CreateShortBezierWay(pointA, pointB));
            }
            else
            {
                _double3Positions.AddRange(i % 2 != 0
                    ? OrbitalCurveBuilder.CreateShortBezierWayWithHeight(pointA,pointB,(float)realDistance)
                    : OrbitalCurveBuilder.CreateLongBezierWay(pointA, pointB));
            }
        }
    }

    /// <summary>
    /// Example: "A (1200/5)" gives height 1200 and time 5; "(x)(800)" skips the unparsable group
    /// and gives 800 and 0; a label with no parentheses gives 0 and 0.
    /// </summary>
    public List<MarkerData> GetParcedMarkerDatas(List<GameObject> Markers)
    {
        var resultDataList = new List<MarkerData>();

        foreach (var marker in Markers)
        {
            int count = resultDataList.Count;
            // Regex для захвата числа в скобках
            var matches = Regex.Matches(
                marker.GetComponent<PlacemarkerObject>().Comonents.RootLable, 
                @"\(([^)]+)\)"
            );

            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    var raw = match.Groups[1].Value;
                    
                    // Разделяем строку
                    var parts = raw.Split('/', System.StringSplitOptions.None);

                    // Пытаемся извлечь высоту (float)
                    if (parts.Length >= 1 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float height))
                    {
                        float time = 0; // Значение по умолчанию
                        
                        // Пытаемся извлечь время (float), если оно есть
                        if (parts.Length >= 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float parsedTime))
                        {
                            time = parsedTime;
                        }
                        
                        // Сохраняем кортеж в список
                        resultDataList.Add(new MarkerData(height, time));
                        // The first group that parses wins, so at most one entry is added per
                        // marker.
                        break;
                    }
                }
            }
            // An unchanged count means no group parsed, and the default entry keeps the output
            // one-to-one with the markers.
            if (resultDataList.Count == count)
            {
                // Если совпадений с числом нет, добавляем данные по умолчанию
                resultDataList.Add(new MarkerData(0, 0));
            }
        }
        return resultDataList;
    }
}
