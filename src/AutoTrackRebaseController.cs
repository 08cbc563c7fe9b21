/*
 * Keeps the line renderers of the open event's tracks fitted to terrain-aware altitudes near the
 * camera. Init connects event, clip and recorder notifications so that they start or stop a single
 * RebaseLoop coroutine, using isActive, hardStop and currentContext as shared switches. Each pass
 * copies the event's entities, picks at most pointsPerFrame focused points from at most
 * tracksPerFrame tracks, and passes them to ProcessTrackCoroutine. That coroutine awaits
 * ElevationHelper and writes back only results that stay close to the track's own altitude. Line
 * positions and TrackContext.Points are matched by index, and ResetTracksFromContext rebuilds
 * every line from the raw points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class AutoTrackRebaseController : MonoBehaviour
{
    /// <summary>
    /// This is the lower bound of the allowed gap between a received altitude and the track's own
    /// altitude. Example: at a track altitude of 800, 800 * 0.002 = 1.6, so the tolerance stays at
    /// 3.
    /// </summary>
    [Header("Ограничение отклонения от эталонной высоты")] [SerializeField]
    private float minAltitudeDelta = 3.0f;

    /// <summary>
    /// This is the proportional part of the tolerance. Example: at a track altitude of 10000 the
    /// tolerance is max(3, 20) = 20, so 10015 is accepted and 10025 is rejected.
    /// </summary>
    [SerializeField] private float relativeAltitudeFactor = 0.002f;

    /// <summary>
    /// The distance is squared into FocusParams.MaxDistSqr, so points can be compared by
    /// sqrMagnitude without a square root.
    /// </summary>
    [Header("Фокус камеры")] [SerializeField]
    private float focusDistance = 10000f; // Расстояние от камеры, на котором линии активно перестраиваются

    /// <summary>
    /// Its cosine is compared directly with the dot product, so a point passes when it lies within
    /// this many degrees of the camera's forward axis. With 20 degrees the dot product must be at
    /// least about 0.94.
    /// </summary>
    [SerializeField]
    private float focusAngle = 20f; // Угол отклонения камеры, на котором линии активно перестраиваются

    /// <summary>
    /// This is checked as an absolute vertical difference, so it applies the same above and below
    /// the camera.
    /// </summary>
    [Header("Ограничения высоты")] [SerializeField] 
    private float rebaseLimitHeight = 15000f; // Если трасса выше на rebaseLimitHeight, либо ниже, чем камера, то скипаем

    /// <summary>
    /// The interval is cached in a WaitForSeconds when RebaseLoop starts, so an edit made while the
    /// loop runs takes effect only on its next restart.
    /// </summary>
    [Header("Тюнинг")] [SerializeField] private float updateInterval = 0.15f;
    /// <summary>
    /// The cap applies per track and keeps the earliest qualifying indices in line order.
    /// </summary>
    [SerializeField] private int pointsPerFrame = 128; // Сколько точек максимум обрабатываем за кадр
    /// <summary>
    /// Only tracks that reach elevation processing count toward this; tracks skipped by the
    /// visibility or focus tests do not.
    /// </summary>
    [SerializeField] private int tracksPerFrame = 1; // Сколько треков максимум обрабатываем за кадр

    // Буферы living outside Update
    private readonly List<int> indicesBuffer = new List<int>(512);
    private readonly List<ArcGISPoint> geoPointsBuffer = new List<ArcGISPoint>(512);
    /// <summary>
    /// This buffer only grows and is shared by RebaseLoop and ResetTracksFromContext.
    /// </summary>
    private Vector3[] positionBuffer = Array.Empty<Vector3>();
    /// <summary>
    /// This buffer is kept separate from positionBuffer and is re-read after the elevation request
    /// finishes, because the line may have changed during the wait.
    /// </summary>
    private Vector3[] workingBuffer = Array.Empty<Vector3>();

    // --- СТАНДАРТНЫЕ ПОЛЯ ---
    [SerializeField] private float elevationOffset;
    [SerializeField] private SceneEntitiesController sceneEntitiesController;
    [SerializeField] private ElevationHelper elevationHelper;

    /// <summary>
    /// The flag is checked at the top of each pass and again after an elevation request, so a
    /// disable that arrives mid-request discards the pending write.
    /// </summary>
    private bool hardStop;
    /// <summary>
    /// The handle is kept so that a restart can stop the previous loop before starting a new one.
    /// </summary>
    private Coroutine rebaseCoroutine;
    private bool isActive;
    private EventController eventController;
    private ClipController clipController;
    /// <summary>
    /// A null context means no event is open, so EnableRebase cannot start a loop.
    /// </summary>
    private EventContext currentContext;

    /// <summary>
    /// Must be called before the events fire. The clip and recorder handlers are lambdas, so
    /// Unsubscribe cannot detach them.
    /// </summary>
    public void Init(EventController controller, ClipController clipController,
        RecorderController recorderController)
    {
        eventController = controller;
        eventController.OnEventOpened += OnEventOpened;
        eventController.OnEventQuit += OnEventQuit;
        clipController.OnQuitButtonClicked += DisableRebase;
        clipController.OnClipOpened += _ => EnableRebase();

        // StartCoroutine runs the body up to its first yield at once, so the toggle happens within
        // this call.
        recorderController.OnRecordingEnable += (bool value) => { StartCoroutine(OnRecorderEnable(value)); };
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        Unsubscribe();
    }

    private void Unsubscribe()
    {
        // This covers an object that is destroyed before Init ran.
        if (eventController == null)
            return;

        eventController.OnEventOpened -= OnEventOpened;
        eventController.OnEventQuit -= OnEventQuit;
    }

    private IEnumerator OnRecorderEnable(bool isEnabled)
    {
        if (isEnabled)
            DisableRebase();
        else
            EnableRebase();

        yield return null;
    }

    /// <summary>
    /// Clears the context, so EnableRebase stays inert until a new event opens.
    /// </summary>
    private void OnEventQuit(EventContext ctx)
    {
        hardStop = true;
        StopAllCoroutines();
        currentContext = null;
        isActive = false;
    }

    /// <summary>
    /// StopAllCoroutines also ends any nested ProcessTrackCoroutine from the previous event before
    /// the context is replaced.
    /// </summary>
    private void OnEventOpened(EventContext ctx)
    {
        hardStop = false;
        StopAllCoroutines();

        currentContext = ctx;
        isActive = true;

        // Перезапуск цикла
        if (rebaseCoroutine != null)
            StopCoroutine(rebaseCoroutine);
        rebaseCoroutine = StartCoroutine(RebaseLoop());
    }

    /// <summary>
    /// Clears hardStop even when no event is open, but only starts the loop if a context exists.
    /// </summary>
    private void EnableRebase()
    {
        hardStop = false;
        if (currentContext == null)
            return;

        isActive = true;
        if (rebaseCoroutine != null)
            StopCoroutine(rebaseCoroutine);
        rebaseCoroutine = StartCoroutine(RebaseLoop());
    }

    /// <summary>
    /// Keeps currentContext, so a later EnableRebase resumes the same event.
    /// </summary>
    private void DisableRebase()
    {
        hardStop = true;
        isActive = false;
        if (rebaseCoroutine != null)
        {
            StopCoroutine(rebaseCoroutine);
            rebaseCoroutine = null;
        }
    }

    private IEnumerator RebaseLoop()
    {
        // The first pass is delayed by one second after each start.
        yield return new WaitForSeconds(1.0f);

        WaitForSeconds wait = new WaitForSeconds(updateInterval);

        // Запрашиваем треки из контекста
        // SceneEntities[EventId] -> Dictionary<(Id, Type), EntityConnection>

        while (isActive && currentContext != null)
        {
            if (hardStop)
                break;

            // While recording, the loop idles instead of exiting.
            if (RecorderController.IsRecording)
            {
                yield return wait;
                continue;
            }

            var cam = Camera.main;
            if (cam == null)
            {
                yield return wait;
                continue;
            }

            // -- Предварительные вычисления --
            FocusParams focus = new FocusParams
            {
                CamPos = cam.transform.position,
                CamFwd = cam.transform.forward,
                CosHalfAngle = Mathf.Cos(focusAngle * Mathf.Deg2Rad),
                MaxDistSqr = focusDistance * focusDistance
            };

            // Получение актуального списка объектов
            if (!sceneEntitiesController.SceneObjectsStorage.SceneEntities.TryGetValue(
                    currentContext.EventTable.Id, out var entities))
            {
                // The event may have no entities yet, so the loop waits and retries.
                yield return wait;
                continue;
            }

            // Итерация по фиксированному снимку списка
            int processedTracks = 0;
            // The values are copied because the loop yields mid-iteration and the dictionary may
            // change meanwhile.
            var entitiesSnapshot = entities.Values.ToList();

            foreach (var entity in entitiesSnapshot)
            {
                if (processedTracks >= tracksPerFrame)
                    break;

                if (entity.Context is not TrackContext ctx)
                    continue;

                var sceneObj = entity.SceneObject;
                var lr = sceneObj?.GetComponent<LineRenderer>();

                if (lr == null || lr.positionCount == 0)
                    continue;

                // Visibility Check
                var state = sceneObj.StyleState;
                // Hidden, unrevealed tracks are skipped only while the Clip panel is current; in
                // other panels they are still processed.
                if (!state.IsVisible && !state.IsRevealed && ExplorerPanelSwitcher.CurrentPanel == ExplorerPanelType.Clip)
                    continue;

                int lrCount = lr.positionCount;
                if (positionBuffer.Length < lrCount)
                    positionBuffer = new Vector3[lrCount];

                lr.GetPositions(positionBuffer);

                // Indices refer to line positions but are later used as indices into ctx.Points,
                // so the two must stay aligned.
                GetIndicesInFocus(positionBuffer, lr.transform.localToWorldMatrix, focus, indicesBuffer);
                if (indicesBuffer.Count == 0)
                    continue;

                // Yielding an IEnumerator runs the nested coroutine to its end before continuing,
                // so tracks are processed one elevation request at a time.
                yield return ProcessTrackCoroutine(ctx, lr, indicesBuffer);
                processedTracks++;
            }

            yield return wait;
        }
    }

    /// <summary>
    /// Built once per pass, so every track in the pass is tested against the same camera pose.
    /// </summary>
    private struct FocusParams
    {
        public Vector3 CamPos;
        public Vector3 CamFwd;
        public float CosHalfAngle;
        public float MaxDistSqr;
    }

    private void GetIndicesInFocus(
        Vector3[] positions,
        Matrix4x4 localToWorld,
        FocusParams focus,
        List<int> indicesOut)
    {
        indicesOut.Clear();

        for (int i = 0; i < positions.Length; i++)
        {
            // Positions are stored in the line's local space, while the camera values are in world
            // space.
            Vector3 worldPos = localToWorld.MultiplyPoint3x4(positions[i]);
            Vector3 dir = worldPos - focus.CamPos;

            if (dir.sqrMagnitude > focus.MaxDistSqr)
                continue;

            // A point exactly at the camera position normalizes to a zero vector, gives a dot
            // product of 0, and is excluded.
            if (Vector3.Dot(focus.CamFwd, dir.normalized) < focus.CosHalfAngle)
                continue;

            if (Mathf.Abs(worldPos.y - focus.CamPos.y) > rebaseLimitHeight)
                continue;

            indicesOut.Add(i);
            if (indicesOut.Count >= pointsPerFrame)
                break;
        }
    }

    /// <summary>
    /// Reads track points at the focused indices, queries elevation for them, and updates the
    /// matching line positions that pass the altitude tolerance.
    /// </summary>
    private IEnumerator ProcessTrackCoroutine(TrackContext ctx, LineRenderer lr, List<int> indices)
    {
        if (hardStop) yield break;
        
        int pointsCount = ctx.Points?.Count ?? 0;
        if (pointsCount == 0) yield break;

        // -- Формирование буфера запроса --
        // Собираем ArcGISPoint'ы из исходных точек трека
        geoPointsBuffer.Clear();
        for (int i = 0; i < indices.Count; i++)
        {
            int idx = indices[i];
            // Indices beyond the track's points are dropped from the request.
            if (idx < 0 || idx >= pointsCount)
                continue;

            var p = ctx.Points[idx];
            geoPointsBuffer.Add(new ArcGISPoint(p.Longitude, p.Latitude, p.Altitude, ArcGISSpatialReference.WGS84()));
        }

        if (geoPointsBuffer.Count == 0)
            yield break;

        // Fetch & waiting
        // Получаем высоты рельефа
        var task = elevationHelper.GetPointsWithElevationAsync(geoPointsBuffer,
            elevationOffset, pointSpacing: 200);

        // The task is polled once per frame so the coroutine resumes on the main thread. Result
        // rethrows the task's exception if the task failed.
        while (!task.IsCompleted)
            yield return null;

        var result = task.Result;
        if (result == null || result.Count == 0) yield break;
        // -- Обработка результатов --

        // Обновляем LineRenderer
        int lrCount = lr.positionCount;
        if (workingBuffer.Length < lrCount)
            workingBuffer = new Vector3[lrCount];

        lr.GetPositions(workingBuffer);

        Matrix4x4 worldToLocal = lr.transform.worldToLocalMatrix;
        bool anyChanged = false;

        int resultCount = result.Count;
        // Result i is paired with indices[i]; anything past the shorter list is ignored.
        int minCount = Mathf.Min(indices.Count, resultCount);

        for (int i = 0; i < minCount; i++)
        {
            int linePointIdx = indices[i];
            if (linePointIdx < 0 || linePointIdx >= workingBuffer.Length)
                continue;

            var geoPoint = result[i];
            // A NaN Z marks a point the helper did not resolve, and the existing position is kept.
            if (double.IsNaN(geoPoint.Z))
                continue;

            float referenceAlt = (float)ctx.Points[linePointIdx].Altitude;
            float receivedAlt = (float)geoPoint.Z;

            float threshold =
                Mathf.Max(minAltitudeDelta, Mathf.Abs(referenceAlt) * relativeAltitudeFactor);
            if (Mathf.Abs(receivedAlt - referenceAlt) > threshold)
                continue;
            
            // The result is converted to world space and then back into the line's local space to
            // match the stored positions.
            Vector3 worldPos = ArcGISHelper.ConvertGeographicToVector3(geoPoint);
            Vector3 localPos = worldToLocal.MultiplyPoint3x4(worldPos);

            // Only real changes are recorded, so an unchanged line is not rewritten.
            if (workingBuffer[linePointIdx] != localPos)
            {
                workingBuffer[linePointIdx] = localPos;
                anyChanged = true;
            }
        }

        if (hardStop)
            yield break;

        if (anyChanged)
            lr.SetPositions(workingBuffer);
    }

    /// <summary>
    /// Rebuilds every track line from its stored points and altitudes, undoing earlier rebases.
    /// positionCount is reset to the point count, which restores the index alignment the loop
    /// relies on.
    /// </summary>
    public void ResetTracksFromContext()
    {
        if (currentContext == null) return;

        if (!sceneEntitiesController.SceneObjectsStorage.SceneEntities.TryGetValue(
                currentContext.EventTable.Id, out var entities))
            return;

        var snapshot = entities.Values.ToList();
        foreach (var entity in snapshot)
        {
            if (entity.Context is not TrackContext ctx) continue;

            var lr = entity.SceneObject?.GetComponent<LineRenderer>();
            if (lr == null) continue;
            
            int count = ctx.Points?.Count ?? 0;
            if (count == 0) continue;
            
            if (positionBuffer.Length < count)
                positionBuffer = new Vector3[count];

            for (int i = 0; i < count; i++)
            {
                var p = ctx.Points[i];
                ArcGISPoint geo = new ArcGISPoint(p.Longitude, p.Latitude, p.Altitude, ArcGISSpatialReference.WGS84());
                positionBuffer[i] = lr.transform.worldToLocalMatrix.MultiplyPoint3x4(ArcGISHelper.ConvertGeographicToVector3(geo));
            }
            
            lr.positionCount = count;
            lr.SetPositions(positionBuffer);
        }
    }
}
