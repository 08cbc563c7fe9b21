/*
 * Reveals the open clip's active track lines in sequence by feeding shader properties to each
 * LineRenderer. Clip controller events rebuild the list of renderers from the scene entity storage
 * and measure each line. progressAll, from 0 to 1, is the hot position along the combined length;
 * a cool position follows it over coolDuration seconds when moving forward and snaps to it on
 * rewind. Each frame every track gets its normalised start, length, hot and cool values, and its
 * sorting order rises the first time the hot position reaches it.
 */
using System.Collections.Generic;
using MVC.Entity;
using UnityEngine;

/// <summary>
/// Раскрывает линии треков по одной за раз.
/// Контролируется полем progressAll
/// </summary>
public class TrackAnimator : MonoBehaviour
{
    [SerializeField] private float coolDuration = 2.0f;
    /// <summary>
    /// The three lists are parallel and share an index per track.
    /// </summary>
    readonly List<LineRenderer> tracks = new();
    readonly List<bool> trackActivated = new();
    readonly List<float> trackLens = new();

    [Range(0, 1)] public float progressAll;

    SceneEntitiesController _sceneEntitiesController;
    ClipContext _currentClipContext;

    MaterialPropertyBlock mpb;
    float totalLen;
    float hotPos; // Горячая точка
    float coolPos; // Холодная точка
    /// <summary>
    /// Incremented each time a track activates, so tracks reached later draw above earlier ones.
    /// </summary>
    int currentSortingOrder = 0;
    bool isCooling = false;
    float coolStartTime = 0f;
    float coolStartPos = 0f;
    float coolTargetPos = 0f;
    float prevHotPos = 0f;

    public void Init(SceneEntitiesController sceneEntitiesController, ClipController clipController)
    {
        _sceneEntitiesController = sceneEntitiesController;
        clipController.OnClipOpened += SetCurrentClipContext;
        clipController.OnClipDataChanged += SetClipTracks;
        clipController.OnQuitButtonClicked += Clear;
    }

    private void SetCurrentClipContext(ClipContext clipContext)
    {
        _currentClipContext = clipContext;
        SetClipTracks();
    }

    /// <summary>
    /// Needs an opened clip; it clears first and then collects the LineRenderers of tracks active
    /// in the clip. If the event table has no entities, the lists stay empty and Update does
    /// nothing.
    /// </summary>
    private void SetClipTracks()
    {
        if (_currentClipContext == null)
        {
            return;
        }

        Clear();
        mpb = new MaterialPropertyBlock();
        var clipTableId = _currentClipContext.EventTable.Id;
        if (!_sceneEntitiesController.SceneObjectsStorage.SceneEntities.TryGetValue(clipTableId,
                out var eventEntities))
        {
            return;
        }

        foreach (var entityClipContext in _currentClipContext.Entities)
        {
            if (entityClipContext is TrackContext trackContext)
            {
                if (!trackContext.IsActiveInClip)
                {
                    continue;
                }

                // Entities are keyed by table id together with the context's runtime type.
                if (eventEntities.TryGetValue((entityClipContext.Table.Id, entityClipContext.GetType()),
                        out var entityObject)
                    && entityObject.SceneObject != null)
                {
                    LineRenderer trackRenderer = entityObject.SceneObject.GetComponent<LineRenderer>();
                    if (trackRenderer == null)
                    {
                        continue;
                    }

                    tracks.Add(trackRenderer);
                    trackActivated.Add(false);
                }
            }
        }

        ComputeTrackLengths();
    }

    /// <summary>
    /// Sums the polyline's segment lengths; the points (0,0,0), (3,0,0) and (3,4,0) give 3 + 4 = 7.
    /// </summary>
    private void ComputeTrackLengths()
    {
        trackLens.Clear();
        totalLen = 0f;
        foreach (var t in tracks)
        {
            float len = 0f;
            for (int i = 1; i < t.positionCount; i++)
            {
                len += Vector3.Distance(t.GetPosition(i - 1), t.GetPosition(i));
            }

            trackLens.Add(len);
            totalLen += len;
        }

        // A tiny nonzero total keeps the per-track division in Update finite when every line has
        // zero length.
        if (totalLen <= 0f) totalLen = 0.0001f;
    }

    private void Clear()
    {
        tracks.Clear();
        trackActivated.Clear();
        trackLens.Clear();
        totalLen = 0f;
        currentSortingOrder = 0;

        isCooling = false;
        coolPos = 0f;
        progressAll = 0f;
        prevHotPos = 0f;
    }

    /// <summary>
    /// Empty track lists skip all work, including the cooling state.
    /// </summary>
    private void Update()
    {
        if (tracks.Count == 0) return;

        hotPos = progressAll;

        // === ЛОГИКА ОХЛАЖДЕНИЯ ===

        // Если мы идем вперед (горячая точка оторвалась от холодной)
        if (hotPos > prevHotPos)
        {
            // Если горячая точка ТОЛЬКО ЧТО оторвалась (не охлаждается)
            // ИЛИ если она ушла еще дальше, чем куда мы целились
            // -> ПРИНУДИТЕЛЬНО сбрасываем и начинаем заново
            if (!isCooling || hotPos > coolTargetPos)
            {
                // Cooling restarts from the current cool position; with coolPos 0.2 and hotPos
                // 0.5, the cool point moves from 0.2 to 0.5 over coolDuration seconds.
                isCooling = true;
                coolStartTime = Time.time;
                coolStartPos = coolPos;
                coolTargetPos = hotPos;
            }

            // Если мы уже охлаждаемся и hotPos еще не дальше цели — НИЧЕГО НЕ ДЕЛАЕМ.
            // Охлаждение продолжит тикать само в блоке isCooling ниже.
        }
        // Если мы идем назад (перемотка)
        else if (hotPos < prevHotPos)
        {
            isCooling = false;
            coolPos = hotPos; // Моментально догоняем
            coolTargetPos = hotPos;
        }


        // === ТИК ИНТЕРПОЛЯЦИИ ===

        if (isCooling)
        {
            float elapsed = Time.time - coolStartTime;
            float t = Mathf.Clamp01(elapsed / coolDuration);

            // At t 0.5 with a start of 0.2 and a target of 0.5, coolPos is 0.35.
            coolPos = Mathf.Lerp(coolStartPos, coolTargetPos, t);

            if (t >= 1f)
            {
                isCooling = false;
            }
        }

        // Запоминаем текущую горячую точку для следующего кадра
        prevHotPos = hotPos;

        // === ОТРИСОВКА ===
        float cumLen = 0f;
        for (int seg = 0; seg < tracks.Count; seg++)
        {
            // Track lengths of 30 and 70 give the first track start 0 and length 0.3, and the
            // second start 0.3 and length 0.7.
            float segLenNorm = trackLens[seg] / totalLen;
            float segStartNorm = cumLen;
            cumLen += segLenNorm;

            // The block is read and written for material index 1 only, so other materials on the
            // line are untouched.
            tracks[seg].GetPropertyBlock(mpb, 1);
            mpb.SetFloat("_SegStart", segStartNorm);
            mpb.SetFloat("_SegLen", segLenNorm);
            mpb.SetFloat("_HotPos", hotPos);
            mpb.SetFloat("_CoolPos", coolPos); // Передаем холодную точку в шейдер
            tracks[seg].SetPropertyBlock(mpb, 1);

            // Force an update on the renderer
            tracks[seg].enabled = false;
            tracks[seg].enabled = true;

            // Handle sorting
            if (!trackActivated[seg] && hotPos >= segStartNorm)
            {
                trackActivated[seg] = true;
                currentSortingOrder++;
                tracks[seg].sortingOrder = currentSortingOrder;
            }
        }
    }
}
