/*
 * Turns a clip's active tracks and key markers into camera flight data for track-following
 * animation. PrepareRouteData flattens all track points into world positions and resolves start,
 * finish and section markers from their scene objects, with double3.zero standing for an absent
 * start or finish. InitAndDisplayRoutes validates the clip and stores those markers in fields.
 * ProcessRoute then trims the path between them and picks a camera height, and RebuildRoute splits
 * the path at section markers into Bezier anchor data for the processing and animation
 * controllers. GetInitialCameraPose repeats the route preparation on its own to give the first
 * camera position and orientation. SetController and SetTrackAnimationController must be called
 * before InitAndDisplayRoutes, because both stored references are dereferenced on that path.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.View;
using Processing;
using Processing.CameraCore;
using Processing.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using MVC.Entity;
using static MVC.Entity.TrackFollowingController;


public class TrackBuilder : MonoBehaviour
{
    [SerializeField] private SceneEntitiesController sceneEntitiesController;
    [SerializeField] private ArcGISMapComponent _arcGISMapComponent;
    [SerializeField] TrackFollowingProcessing _trackFollowingProcessing;
    [SerializeField] PlaceMarkersVisualController _placeMarkersVisual;
    [SerializeField] LineCreator _lineCreator;
    /// <summary>
    /// Raised with the automatically chosen camera height, and not raised when a custom altitude is
    /// used or while recording.
    /// </summary>
    internal Action<float> OnRecommendAltitudeSet;
    /// <summary>
    /// Geographic form of the trimmed route, replaced each time ProcessRoute runs.
    /// </summary>
    internal List<Esri.GameEngine.Geometry.ArcGISPoint> RouteCoordinates;
    /// <summary>
    /// Marker positions captured by InitAndDisplayRoutes and read later by ProcessRoute and
    /// RebuildRoute; zero means no start or finish marker was found.
    /// </summary>
    double3 _startPosition = double3.zero;
    double3 _finishPosition = double3.zero;
    List<double3> _sectionPositions = new List<double3>();
    private BreadcrumbCreator _breadcrumbsCreator = new BreadcrumbCreator();
    TrackFollowingValidator _validator = new TrackFollowingValidator();
    TrackFollowingCameraCore _cameraCore;
    TrackFollowingController _trackFollowingController;
    TrackAnimationContollerTF _trackAnimController;
    private void Awake()
    {
        // Created on Awake so it exists before any route method runs; it takes the serialized
        // processing and line creator references, so those must be assigned in the inspector.
        _cameraCore = new TrackFollowingCameraCore(_trackFollowingProcessing, _lineCreator);
    }
    public void SetTrackAnimationController(TrackAnimationContollerTF trackAnimController) => _trackAnimController = trackAnimController;
    public void SetController(TrackFollowingController trackFollowingController) => _trackFollowingController = trackFollowingController;

    public (double3 position, quaternion rotation) GetInitialCameraPose(
    List<TrackContext> trackContexts,
    float altitude,
    float angleOffsetX,
    float angleOffsetY,
    float sideFlyOffset,
    bool withUvertureAndFinal,
    double3 startPoint,
    List<IKeyContext> keysContext = null)
    {
        var (trackWorldPositions, startWorldPosition, sectionWorldPositions, finishWorldPosition, distance) = PrepareRouteData(trackContexts, keysContext);

        // A route of fewer than two points has no direction, so the identity pose at the origin is
        // returned.
        if (trackWorldPositions == null || trackWorldPositions.Count < 2)
        {
            return (double3.zero, quaternion.identity);
        }

        // Обрезка трека, если задана стартовая точка
        List<double3> worldPositions = trackWorldPositions;
        List<double3> sectionPositions = sectionWorldPositions;
        // A zero start point means none was given. Otherwise the track begins at its closest
        // vertex, unless that vertex is the first or last, in which case the full track is kept.
        if (!math.all(startPoint == double3.zero))
        {
            var (closestPoint, closestIndex) = MathHelper.FindClosestPoint(startPoint, worldPositions);
            if (closestIndex > 0 && closestIndex < worldPositions.Count - 1)
                worldPositions = worldPositions.Skip(closestIndex).ToList();


            // Sections are matched against the untrimmed track so their indices compare with
            // closestIndex. With closestIndex 5, a section nearest vertex 3 is dropped and one
            // nearest vertex 8 is kept.
            sectionPositions = sectionPositions.Where(sectionPos =>
            {
                var result = MathHelper.FindClosestPoint(sectionPos, trackWorldPositions);
                return result.closestIndex >= closestIndex;
            }).ToList();
        }

        // Camera settings must be initialised with the altitude before Bezier points are generated
        // below.
        CameraSettings.Init(altitude);

        var anchorDatas = new List<AnchorData>();
        if (sectionPositions.Count > 0)
        {
            anchorDatas = GenerateSegmentedRoute(worldPositions, sectionPositions, altitude);
        }
        else
        {


            var (bezierPositions, pathControlPoints, zigzagTurns, originCameraPositions) = _cameraCore.GenerateBezierPoints(altitude, worldPositions, _trackFollowingProcessing.GeneralClipTime);
            if (bezierPositions == null)
                return (double3.zero, quaternion.identity);

            anchorDatas = new List<AnchorData>
{
                new AnchorData(
                    bezierPositions: bezierPositions,
                    controlPointList: pathControlPoints,
                    zigzagDataList: zigzagTurns,
                    originCameraPositions: originCameraPositions,
                    wayPoints: worldPositions)
            };
        }

        // GenerateSegmentedRoute returns null when any section is empty, and that case also ends
        // here with the identity pose.
        if (anchorDatas == null || anchorDatas.Count == 0 || anchorDatas[0].BezierPositions.Count == 0)
            return (double3.zero, quaternion.identity);

        // The camera starts at the first Bezier point of the first anchor and is aimed toward the
        // second route vertex; only the rotation from MapMover is kept.
        double3 position = anchorDatas[0].BezierPositions[0];
        double3 nextPoint = worldPositions.Count > 1 ? worldPositions[1] : worldPositions[0];
        bool isStart = true;
        bool isEnd = anchorDatas.Count == 1;
        quaternion rotation = _trackFollowingProcessing.MapMover.CalculateCameraPositionAndRotation(position, nextPoint, angleOffsetX, angleOffsetY).Item2;

        // The side-fly adjustment runs only when the overture option is on and the side offset
        // magnitude exceeds 0.001.
        if (withUvertureAndFinal && Math.Abs(sideFlyOffset) > 0.001f)
        {
            float abs = Mathf.Abs(sideFlyOffset);
            float signs = Mathf.Sign(sideFlyOffset);
            float t;
            const float infl1 = 0.5f;    // перелом интенсивности для «резкого» старта
            const float s1 = 0.7f;
            const float s2 = 2.5f;

            // t rises gently up to 90 and steeply beyond, meeting at 0.65 so the curve is
            // continuous. For example, 45 gives about 0.5 + 0.616 * 0.15 ≈ 0.59, 90 gives 0.65 and
            // 180 gives 0.95.
            if (abs <= 90)
            {
                t = infl1 + Mathf.Pow(abs / 90f, s1) * 0.15f;
            }
            else
            {
                // Остальное: остальные единицы сворачиваем по s2
                float a = (abs - 90f) / 90f;  // [0..1]
                t = 0.65f + Mathf.Pow(a, s2) * 0.3f;
            }

            // «Эфемерный» x для множителя, чтобы не трогать остальной код:
            float x = 0;  

            float yaw = 0f;
            float bank = 0f;

            if (isStart)
            {
                // 🟢 Начало — яв ввод вправо/влево, затем возврат
                yaw = abs * t * signs;
                // Bank is the clamped offset plus a third of it scaled by t, with the sign
                // opposite to the yaw. For an offset of 90, bank is -90 - 90 * 0.65 / 3 = -109.5.
                bank = -GetUvertureAngle(sideFlyOffset) + (-GetUvertureAngle(sideFlyOffset) * t / 3f);
            }
            else if (isEnd)
            {
                // 🔴 Конец — обратный ввод
                 yaw = -abs * t * signs * 0.8f;
                bank = GetUvertureAngle(sideFlyOffset) + (GetUvertureAngle(sideFlyOffset) * t / 3f);
            }
            
            bank = Mathf.Lerp(0f, bank, x); // ← X всегда контролирует плавность
            yaw = Mathf.Lerp(0f, yaw, x);

            // 🎯 Применение
            var arcMatrix = ArcGISViewExtensions.GetENUReference(_arcGISMapComponent.View, position);
            float3 rotatedLeftAxis = math.mul(rotation, math.right());
            float3 upAxis = (float3)new double3(arcMatrix.c1.x, arcMatrix.c1.y, arcMatrix.c1.z);

            var bankRotation = quaternion.AxisAngle(rotatedLeftAxis, math.radians(bank));
            var yawRotation = quaternion.AxisAngle(math.normalize(upAxis), math.radians(yaw));

            // Bank is applied to the current orientation first, and the yaw about local up is
            // applied on top of it.
            rotation = math.mul(yawRotation, math.mul(bankRotation, rotation));
        }

        return (position, rotation);
    }


    /// <summary>
    /// Splits the path at the vertices nearest each section marker and builds one anchor per
    /// section, sharing the clip time in proportion to section length. Returns null if any section
    /// comes out empty.
    /// </summary>
    private List<AnchorData> GenerateSegmentedRoute(
    List<double3> worldPositions,
    List<double3> sectionPositions,
    float cameraHeight
)
    {
        // Конвертация путевых точек
        var vector3Positions = ArcGISHelper.ConvertingDouble3ToVector3(worldPositions);

        // Результат: список AnchorData
        List<AnchorData> result = new();

        // Найти индексы ближайших точек к секциям (контрольным)
        List<int> sectionPositionsIndexes = new();
        foreach (var pos in sectionPositions)
        {
            int index = MathHelper.FindClosestPoint(pos, worldPositions).closestIndex;
            sectionPositionsIndexes.Add(index);
        }

        // Генерация куска "хлебных крошек"
        var sections = _breadcrumbsCreator.GenerateBreadcrumbPaths(vector3Positions, sectionPositionsIndexes);
        var doubleSections = sections.Select(section => ArcGISHelper.ConvertingVector3ToDouble3(section)).ToList();

        foreach (var section in doubleSections)
        {
            if (section.Count == 0)
            {
                return null;
            }
        }

        // Нормализация длины секций
        List<float> lengths = doubleSections.Select(section => MathHelper.GetDouble3Length(section)).ToList();
        float totalLength = lengths.Sum();
        List<float> normalTimes = new();
        foreach (var length in lengths)
        {
            // For example, sections of 300 and 100 with a clip time of 20 get 15 and 5.
            var normalTime = length / totalLength * _trackFollowingProcessing.GeneralClipTime;
            normalTimes.Add(normalTime);
        }


        // Плавная траектория
        for (int i = 0; i < sections.Count; i++)
        {
            var (bezierPositions, pathControlPoints, zigzagTurns, originCameraPositions) = _cameraCore.GenerateBezierPoints(cameraHeight, doubleSections[i], normalTimes[i]);

            result.Add(new AnchorData(
            bezierPositions: bezierPositions,
            controlPointList: pathControlPoints,
            zigzagDataList: zigzagTurns,
            originCameraPositions: originCameraPositions,
            wayPoints: doubleSections[i]));
        }

        return result;
    }

    private float GetUvertureAngle(float sideFlyOffset)
    {
        // Limits the offset to the range -180 to 180, so 200 becomes 180.
        return Mathf.Clamp((sideFlyOffset), -180f, 180f);
    }


    /// <summary>
    /// Инициализирует узлы кэша для трэк-анимации, расчитывает параметры анимации, отображает трэк.
    /// </summary>
    public (ValidationResult result, bool isRouteBuilt) InitAndDisplayRoutes(ClipContext clipContext)
    {
        // Only tracks marked active in this clip take part, and their points are concatenated in
        // list order.
        var trackContexts = clipContext.Entities
                                .OfType<TrackContext>()
                                .Where(t => t.IsActiveInClip)
                                .ToList();
        var keysContexts = clipContext.Keys.OfType<IKeyContext>().ToList();
        var (fullWorldPositions, startPosition, sectionPosition, finishPosition, distance) = PrepareRouteData(trackContexts, keysContexts);
        var targets = new List<double3> { startPosition, finishPosition };
        targets.AddRange(sectionPosition);
        // On validation failure nothing is stored, so the marker fields keep the values from the
        // previous successful call.
        var validationResult = _validator.Validate(clipContext, sceneEntitiesController);
        if (!validationResult.IsValid)
        {
            UnityEngine.Debug.LogError("InitAndDisplayRoutes: Валидация не пройдена");
            return (validationResult, false);
        }

        // These fields must be set before ProcessRoute runs, because it trims and sections the
        // route from them.
        _startPosition = startPosition;
        _sectionPositions = sectionPosition ?? new List<double3>();
        _finishPosition = finishPosition;
        bool customAltitudeMode = _trackFollowingController.GetCurrentContext().IsCustomAlitudeModeActivated;

        bool isRouteBuilt = ProcessRoute(fullWorldPositions, customAltitudeMode, trackContexts);
        return (validationResult, isRouteBuilt);
    }
    /// <summary>
    /// Flattens the track points to world positions and sums each track's table distance. Start and
    /// finish come from the first key of each type. Every breaking-point key with a scene object
    /// adds a section position, and keys without one are skipped. A null key list yields no
    /// markers, and a missing start or finish stays at zero.
    /// </summary>
    private (List<double3> worldPositions, double3 startPosition, List<double3> sectionPositions, double3 finishPosition, float totalDistance)
    PrepareRouteData(
    List<TrackContext> trackContexts,
    List<IKeyContext> keysContext)
    {
        var worldPositions = trackContexts
            .SelectMany(t => t.Points)
            .ToList()
            .Select(p => ArcGISHelper.ConvertGeographicToWorld(new GeoPoint(p.Longitude, p.Latitude, p.Altitude)))
            .ToList();

        float totalDistance = trackContexts.Sum(t => ((TrackTable)t.Table).Distance);

        // Start point
        var startContext = keysContext
            ?.FirstOrDefault(k => k.SegmentType == SegmentType.StartPoint);

        double3 startPosition = default;
        if (startContext != null &&
            sceneEntitiesController.SceneObjectsStorage.TryGetEntity(startContext, out var startConnection) &&
            startConnection.SceneObject != null)
        {
            // The marker's geographic location is read from its ArcGISLocationComponent, so each
            // marker object needs one.
            var geo = startConnection.SceneObject.gameObject
                        .GetComponent<ArcGISLocationComponent>()
                        .Position;
            startPosition = ArcGISHelper.ConvertGeographicToWorld(geo);
        }

        // Section points
        var sectionKeys = keysContext?
            .Where(k => k.SegmentType == SegmentType.BreakingPoint)
            .ToList() ?? new List<IKeyContext>();

        var sectionPositions = new List<double3>();
        foreach (var section in sectionKeys)
        {
            if (sceneEntitiesController.SceneObjectsStorage.TryGetEntity(section, out var conn) &&
                conn.SceneObject != null)
            {
                var geo = conn.SceneObject.gameObject
                              .GetComponent<ArcGISLocationComponent>()
                              .Position;
                sectionPositions.Add(ArcGISHelper.ConvertGeographicToWorld(geo));
            }
        }

        // Finish point
        var finishContext = keysContext
            ?.FirstOrDefault(k => k.SegmentType == SegmentType.FinishPoint);
        double3 finishPosition = default;
        if (finishContext != null &&
            sceneEntitiesController.SceneObjectsStorage.TryGetEntity(finishContext, out var finishConnection) &&
            finishConnection.SceneObject != null)
        {
            var geo = finishConnection.SceneObject.gameObject
                       .GetComponent<ArcGISLocationComponent>()
                       .Position;
            finishPosition = ArcGISHelper.ConvertGeographicToWorld(geo);
        }

        return (worldPositions, startPosition, sectionPositions, finishPosition, totalDistance);
    }
    private bool ProcessRoute(List<double3> worldPositions, bool isCustomAltitudeMode, List<TrackContext> trackContexts)
    {
        // While recording, the stored altitude is always used and no recommendation is raised.
        if (RecorderController.IsRecording)
        {
            isCustomAltitudeMode = true;
        }

        // Проверяем, не совпадают ли начальная или конечная точки с какими-либо точками маршрута 
        var trimmedPositions = GetTrimmedWorldPositions(worldPositions, _startPosition, _finishPosition);
        // The trimmed path also feeds the place markers and RouteCoordinates, while RebuildRoute
        // still receives the full path to pass to the animation controller.
        _placeMarkersVisual._fullTrack = trimmedPositions;

        float wayLength = WayDiagnostics.GetTotalWayLength(trimmedPositions);

        RouteCoordinates = ArcGISHelper.ConvertWorldToGeographic(trimmedPositions);

        float cameraHeight = 0f;

        if (isCustomAltitudeMode)
        {
            cameraHeight = _trackFollowingProcessing.Altitude;
        }
        else
        {
            // A computed height below the altitude control's minimum is replaced with 800, and a
            // zero that remains after that check aborts the build.
            cameraHeight = GetBestHeight(wayLength, trimmedPositions);

            var minHeights = _trackFollowingProcessing.VersionView.GetAltitudeArrowControl.GetMinValue;
            if (cameraHeight < minHeights)
                cameraHeight = 800f;
            if (cameraHeight == 0)
                return false;

            OnRecommendAltitudeSet?.Invoke(cameraHeight);
        }


        return RebuildRoute(cameraHeight, worldPositions, trimmedPositions, trackContexts);
    }

    /// <summary>
    /// Returns a copy of the path cut between the vertices nearest the start and finish markers;
    /// with start index 2 and finish index 6 on ten vertices, it returns vertices 2 through 6.
    /// Coinciding indices return the full path, and with no markers the copy is unchanged.
    /// </summary>
    private List<double3> GetTrimmedWorldPositions(List<double3> worldPositions, double3 startPosition, double3 finishPosition)
    {
        if (worldPositions == null || worldPositions.Count == 0)
            return new List<double3>();

        bool hasStart = !math.all(startPosition == double3.zero);
        bool hasFinish = !math.all(finishPosition == double3.zero);

        // Нет ни начала, ни конца — возвращаем полный путь
        if (!hasStart && !hasFinish)
            return new List<double3>(worldPositions);

        var (startIndex, finishIndex) = FindOptimalStartFinishIndices(worldPositions, startPosition, finishPosition);

        if (startIndex == finishIndex)
            return new List<double3>(worldPositions);
        var result = new List<double3>();

        // Стартовая точка
        result.Add(!hasStart ? worldPositions[0] : (FindExactIntersection(startPosition, worldPositions, startIndex) ?? worldPositions[startIndex]));

        // Средняя часть — цикл-обёртка по кольцу
        if (startIndex <= finishIndex)
            result.AddRange(worldPositions.GetRange(startIndex + 1, finishIndex - startIndex - 1));
        else
        {
            // Wrap-around case: vertices from after the start to the end of the list, then from
            // the beginning up to the finish. Start 7 and finish 2 on ten vertices give 7, 8, 9,
            // 0, 1, 2.
            result.AddRange(worldPositions.GetRange(startIndex + 1, worldPositions.Count - (startIndex + 1)));
            result.AddRange(worldPositions.GetRange(0, finishIndex));
        }

        // Конечная точка
        result.Add(!hasFinish ? worldPositions[worldPositions.Count - 1] : (FindExactIntersection(finishPosition, worldPositions, finishIndex) ?? worldPositions[finishIndex]));

        return result;
    }

    // Универсальный метод поиска стартового и финишного индексов
    private (int startIndex, int finishIndex) FindOptimalStartFinishIndices(List<double3> worldPositions, double3 startPosition, double3 finishPosition)
    {
        int startIndex = 0;
        int finishIndex = worldPositions.Count - 1;

        // Поиск стартового индекса
        if (!math.all(startPosition == double3.zero))
        {
            (_, startIndex) = MathHelper.FindClosestPoint(startPosition, worldPositions);
        }

        // Поиск финишного индекса
        if (!math.all(finishPosition == double3.zero))
        {
            (_, finishIndex) = MathHelper.FindClosestPoint(finishPosition, worldPositions);

            // Если финишная точка встречается раньше стартовой — ищем только в подпути после старта
            if (finishIndex < startIndex)
            {
                // If the vertex nearest the finish lies before the start, the search is repeated
                // only from the start onward and the relative index is shifted back; start 4 with
                // relative finish 3 gives 7.
                var subPoints = worldPositions.Skip(startIndex).ToList();
                if (subPoints.Count > 0)
                {
                    var (_, relFinishIndex) = MathHelper.FindClosestPoint(finishPosition, subPoints);
                    finishIndex = startIndex + relFinishIndex;
                }
            }
        }

        return (startIndex, finishIndex);
    }


    // Поиск точки пересечения с маршрутом для стартовой или финишной точки
    private double3? FindExactIntersection(double3 point, List<double3> worldPositions, int referenceIndex)
    {
        // Проверка на пересечение точно по индексу
        if (referenceIndex >= 0 && referenceIndex < worldPositions.Count)
        {
            return worldPositions[referenceIndex];
        }
        // An out-of-range index gives null, and callers then index the list directly with the same
        // index.
        return null;
    }



    /// <summary>
    /// Builds anchor data for the trimmed path at the given height, either as one section with the
    /// whole clip time or split at section markers with time in proportion to length. It then
    /// pushes the result to the processing component and the animation controller. Returns false
    /// for an empty path or any empty section.
    /// </summary>
    private bool RebuildRoute(float cameraHeight, List<double3> fullWorldPositions, List<double3> trimmedWorldPositions, List<TrackContext> trackContexts)
    {
        // Подготавливаем данные
        InitCameraSettings(cameraHeight);
        var worldPositions = trimmedWorldPositions;
        var anchorGeoCoordinates = new List<AnchorData>();

        if (worldPositions.Count == 0)
            return false;

        List<float> sectionDistances = new();
        List<float> sectionDurations = new();

        if (_sectionPositions.Count > 0)
        {
            // Ищем индекс точек, которые привязаны к секционным точкам
            List<int> sectionPositionsIndexes = new();
            foreach (var pos in _sectionPositions)
            {
                // Section markers are matched against the trimmed path, so the indices refer to
                // the same list that the breadcrumbs split.
                int index = MathHelper.FindClosestPoint(pos, trimmedWorldPositions).closestIndex;
                sectionPositionsIndexes.Add(index);
            }
            var vector3Positions = ArcGISHelper.ConvertingDouble3ToVector3(trimmedWorldPositions);
            var sections = _breadcrumbsCreator.GenerateBreadcrumbPaths(vector3Positions, sectionPositionsIndexes);
            var doubleSections = sections.Select(section => ArcGISHelper.ConvertingVector3ToDouble3(section)).ToList();

            foreach (var section in doubleSections)
            {
                if (section.Count == 0)
                {
                    return false;
                }
                sectionDistances.Add(MathHelper.GetDouble3Length(section));
            }

            float totalDistance = sectionDistances.Sum();

            foreach (var distance in sectionDistances)
            {
                sectionDurations.Add(distance / totalDistance * _trackFollowingProcessing.GeneralClipTime);
            }


            for (int i = 0; i < doubleSections.Count; i++)
            {
                var (bezierPositions, pathControlPoints, zigzagTurns, originCameraPositions) = _cameraCore.GenerateBezierPoints(cameraHeight, doubleSections[i], sectionDurations[i]);


                anchorGeoCoordinates.Add(new AnchorData(
                    bezierPositions: bezierPositions,
                    controlPointList: pathControlPoints,
                    zigzagDataList: zigzagTurns,
                    originCameraPositions: originCameraPositions,
                    wayPoints: doubleSections[i]));
            }
        }
        else
        {
            sectionDurations.Add(_trackFollowingProcessing.GeneralClipTime);
            var (bezierPositions, pathControlPoints, zigzagTurns, originCameraPositions) = _cameraCore.GenerateBezierPoints(cameraHeight, trimmedWorldPositions, _trackFollowingProcessing.GeneralClipTime);
            anchorGeoCoordinates.Add(new AnchorData(
                    bezierPositions: bezierPositions,
                    controlPointList: pathControlPoints,
                    zigzagDataList: zigzagTurns,
                    originCameraPositions: originCameraPositions,
                    wayPoints: trimmedWorldPositions));
        }


        // While recording, the processing component keeps its existing data, but the animation
        // controller is updated in either case.
        if (!_trackFollowingProcessing.isRecording)
            _trackFollowingProcessing.FillData(anchorGeoCoordinates);

        
        _trackAnimController.UpdateValues(fullWorldPositions, trimmedWorldPositions, _sectionPositions, sectionDurations, anchorGeoCoordinates, trackContexts);
        return true;
    }

    // Область вычислений оптимальной высоты пролета камеры


    private void InitCameraSettings(float cameraHeight)
    {
        CameraSettings.Init(cameraHeight);
    }
    /// <summary>
    /// Bisects the camera height between 0.2 and 1.8 times a first guess of distance over twice the
    /// clip time, aiming for a screen time of 2.5. A result below target raises the lower bound;
    /// otherwise the upper bound comes down. The tested height closest to target is returned. For
    /// example, distance 12000 and clip time 30 give a guess of 200 and bounds of 40 to 360, and
    /// four evaluations run before the interval shrinks to 20. Fewer than two points return 0.
    /// </summary>
    private float GetBestHeight(float distance, List<double3> worldPositions)
    {
        if (worldPositions.Count < 2)
            return 0f;

        float mediana = distance / (_trackFollowingProcessing.GeneralClipTime * 2f);

        float minDist = mediana - mediana * 0.8f; // начальная граница для расчета по дихотомии
        float maxDist = mediana + mediana * 0.8f; // конечная граница для расчета по дихотомии
        float bestDist = mediana;                 // конечная переменная, содержащая 
        float bestError = float.MaxValue;
        const float target = 2.5f;
        while ((maxDist - minDist) > mediana * 0.1f)
        {
            float mid = (minDist + maxDist) / 2f;
            List<ZigZagData> zigzagDatas = new();
            float result = MathHelper.CalculateScreenTime(_cameraCore.GetMathematicBesierPoints(mid, out zigzagDatas, worldPositions), zigzagDatas, worldPositions[0]);
            float error = Math.Abs(result - target);

            if (error < bestError)
            {
                bestError = error;
                bestDist = mid;
            }
            if (result < target) // выбираем следующий отрезок
                minDist = mid;
            else
                maxDist = mid;

            // Each evaluated screen time is published for monitoring, so the value left is from
            // the last evaluation, not the best one.
            MonitorState.ScreenTime = result;
        }

        return bestDist;
    }
}
