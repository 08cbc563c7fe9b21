/*
 * Builds the clip processing parts as bare components, each on an object of its own, fills their
 * private fields by reflection and calls their computing methods directly. The parts covered are
 * the track-following validator, the camera path and track builders, the line and marker
 * animators, and the circling and point-to-point processings with their recording. Most tests make
 * a map object first, so that geographic points convert to world positions. Where a test needs
 * time to pass, it runs host frames, with the capture frame rate fixing each frame's time step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using MVC.Entity;
using PeldarenGIS.Geointerface;
using Processing.CameraCore;
using Processing.Validation;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

// The clip processings on small sets of objects: the map, the camera and the parts each one uses.
[Collection("Host")]
public class ProcessingTests
{
    /// <summary>
    /// DeclaredOnly limits a lookup to the members of that type alone. Set reaches inherited
    /// members by walking up the base types; Get reads only fields declared on the runtime type.
    /// </summary>
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // A component on an inactive object of its own (no Awake yet), its serialized fields set.
    private static T Inactive<T>(params (string name, object value)[] fields) where T : Component
    {
        // The object is made inactive before the component is added, so Unity does not call Awake
        // until Awake<T> activates it, after the fields are set.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        foreach (var (name, value) in fields)
            Set(component, name, value);
        return component;
    }

    private static T Awake<T>(T component) where T : Component
    {
        // Activating runs the component's Awake and OnEnable, with the fields already in place.
        component.gameObject.SetActive(true);
        return component;
    }

    private static void Set(object target, string name, object value)
    {
        // Looks on each type, from the runtime type up to object, for a field and then a property
        // of that name, and sets the first match.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            if (type.GetField(name, Members) is FieldInfo field) { field.SetValue(target, value); return; }
            if (type.GetProperty(name, Members) is PropertyInfo property) { property.SetValue(target, value); return; }
        }
        // No match anywhere throws, naming the type and the member.
        throw new MissingMemberException(target.GetType().Name, name);
    }

    private static object Get(object target, string name) => target.GetType().GetField(name, Members).GetValue(target);

    private static ArcGISMapComponent NewMap()
    {
        // Host.Reset clears the scene first. The map object needs an HPRoot beside it, and the
        // tests make it before any World call.
        Host.Reset();
        return new GameObject("ArcGISMap", typeof(HPRoot), typeof(ArcGISMapComponent)).GetComponent<ArcGISMapComponent>();
    }

    /// <summary>
    /// Converts at altitude 0, in WGS84 coordinates.
    /// </summary>
    private static double3 World(double lon, double lat) => ArcGISHelper.ConvertGeographicToWorld(new ArcGISPoint(lon, lat, 0, ArcGISSpatialReference.WGS84()));

    // A key placemark of event 1 with its map object at (lon, 46).
    private static PlacemarkContext Key(SceneEntitiesController scene, int id, double lon, SegmentType type)
    {
        // The marker stands at altitude 30.
        var key = new PlacemarkContext(new ObjectTable { Id = id, EventTableId = 1, Name = "P" + id, Longitude = lon, Latitude = 46 }, null) { SegmentType = type };
        var marker = new GameObject(key.Table.Name, typeof(ArcGISLocationComponent), typeof(PlacemarkerObject));
        marker.GetComponent<ArcGISLocationComponent>().Position = new ArcGISPoint(lon, 46, 30, ArcGISSpatialReference.WGS84());
        // The key is registered in the scene storage under event 1 and the pair (id,
        // PlacemarkContext), and the event's dictionary is created on first use. This lets the
        // code under test find the key's marker.
        if (!scene.SceneObjectsStorage.SceneEntities.TryGetValue(1, out var entities))
            scene.SceneObjectsStorage.SceneEntities[1] = entities = new Dictionary<(int, Type), EntityConnection>();
        entities[(id, typeof(PlacemarkContext))] = new EntityConnection { Context = key, SceneObject = marker.GetComponent<PlacemarkerObject>() };
        return key;
    }

    [Fact]
    public void TrackFollowingNeedsAnActiveTrackAndAStartAndNoBreakingPointOutsideStartToFinish()
    {
        NewMap();
        var scene = Inactive<SceneEntitiesController>();
        // Six track points from 7.00 to 7.05 at 46°N; the track starts out inactive in the clip.
        var track = new TrackContext(new TrackTable { Id = 1, EventTableId = 1, IsActive = false },
            Enumerable.Range(0, 6).Select(i => new PointTable { Order = i, Longitude = 7 + i * 0.01, Latitude = 46 }).ToList());
        // The start is at 7.01 and the finish at 7.04: early lies before the start, middle between
        // them, late after the finish.
        var start = Key(scene, 1, 7.01, SegmentType.StartPoint);
        var early = Key(scene, 2, 7.00, SegmentType.BreakingPoint);
        var middle = Key(scene, 3, 7.02, SegmentType.BreakingPoint);
        var finish = Key(scene, 4, 7.04, SegmentType.FinishPoint);
        var late = Key(scene, 5, 7.05, SegmentType.BreakingPoint);
        var clip = new ClipContext(new EventTable { Id = 1 }, new ClipTable { ClipType = (int)ClipType.TrackFollowing },
            new List<IEntityClipContext> { track }, new List<IKeyContext> { early, middle, finish, late });
        var validator = new TrackFollowingValidator();

        // An inactive track gives NoTrack; once the track is active, the missing start point gives
        // NoStartPoint.
        Assert.True(validator.Validate(clip, scene).HasError(ValidationErrorType.NoTrack));
        track.IsActiveInClip = true;
        Assert.True(validator.Validate(clip, scene).HasError(ValidationErrorType.NoStartPoint));

        // The start is put first in the key list, ahead of the others.
        clip.Keys.Insert(0, start);
        var result = validator.Validate(clip, scene);
        Assert.True(result.HasError(ValidationErrorType.InvalidBreakingPointsStart));
        Assert.True(result.HasError(ValidationErrorType.InvalidBreakingPointsEnd));
        // Both errors name both keys, so "Yes" clears every misplaced breaking point.
        Assert.Equal(new IEntityClipContext[] { early, late }, result.InvalidEntities);

        // Once the misplaced keys are set to None, the clip is valid, with middle left as a
        // breaking point.
        early.SegmentType = SegmentType.None;
        late.SegmentType = SegmentType.None;
        Assert.True(validator.Validate(clip, scene).IsValid);
    }

    [Fact]
    public void CameraPathSegmentsJoinAtTheTurnsAndTurnTheCameraWithTheRoute()
    {
        NewMap();
        var processing = Inactive<TrackFollowingProcessing>();
        var core = new TrackFollowingCameraCore(processing, null);
        // East for about 2.3 km, then north: a left turn.
        var route = new List<double3> { World(7, 46), World(7.03, 46), World(7.03, 46.02) };

        // Each pass sets the uverture-and-final flag on the processing and builds the path again.
        foreach (bool withUvertureAndFinal in new[] { false, true })
        {
            Set(processing, "WithUvertureAndFinal", withUvertureAndFinal);
            var (path, datas, turns, _) = core.GenerateBezierPoints(500, route, 10);
            // lead counts the segment added before the first turn when uverture and final are on.
            int lead = withUvertureAndFinal ? 1 : 0;

            // One data entry for each gap between turns, plus one each for the uverture and the
            // final when they are on.
            Assert.Equal(turns.Count - 1 + 2 * lead, datas.Count);
            // Each data entry gives 51 path points, with entries sharing their joining point, plus
            // the very last point: 51·n + 1.
            Assert.Equal(51 * datas.Count + 1, path.Count);
            for (int i = 0; i < turns.Count; i++)
                Assert.Equal(turns[i].Position, path[51 * (i + lead)]);
            Assert.All(datas.Zip(datas.Skip(1)), pair => Assert.True(pair.First.Time < pair.Second.Time));
            // The last time is the 10 s passed in, or 16 s with 3 s added at each end.
            Assert.Equal(withUvertureAndFinal ? 3 + 10 + 3 : 10, datas[^1].Time, 3);
            // The Alpha1 values add up to about -90°, the quarter turn from east to north.
            Assert.InRange(datas.Sum(d => d.Alpha1), -95, -85);
        }
    }

    [Fact]
    public void AStartMidTrackKeepsABreakingPointJustAfterItAndTheTrimmedRouteHasEachPointOnce()
    {
        var map = NewMap();
        var scene = Inactive<SceneEntitiesController>();
        // The processing stays inactive and holds a map mover that carries the map; the builder is
        // activated with the scene and the processing.
        var processing = Inactive<TrackFollowingProcessing>(("_mapMover", Inactive<MapMover>(("_mapComponent", map))));
        var builder = Awake(Inactive<TrackBuilder>(("sceneEntitiesController", scene), ("_trackFollowingProcessing", processing)));
        // East in steps of about 80 m to 7.004, then north-east; the start at 7.003, a breaking point by 7.005 two points on.
        var track = new TrackContext(new TrackTable { Id = 1, EventTableId = 1 }, Enumerable.Range(0, 25)
            .Select(i => new PointTable { Order = i, Longitude = 7 + i * 0.001, Latitude = 46 + Math.Max(i - 4, 0) * 0.0007 }).ToList());
        // The start at 7.003 is point 3; the breaking point at 7.0055 lies between points 5 and 6.
        var keys = new List<IKeyContext> { Key(scene, 1, 7.003, SegmentType.StartPoint), Key(scene, 2, 7.0055, SegmentType.BreakingPoint) };

        var (position, _) = builder.GetInitialCameraPose(new List<TrackContext> { track }, 500, 0, 0, 0, false, World(7.003, 46), keys);

        // The camera starts behind the first section, eastwards from the start to the breaking point.
        var (path, _, _, _) = new TrackFollowingCameraCore(processing, null).GenerateBezierPoints(500, new List<double3> { World(7.003, 46), World(7.004, 46) }, 1);
        // The initial pose must lie within 5 m of that path's first point.
        Assert.InRange(math.distance(position, path[0]), 0, 5);

        var route = track.WorldPositions;
        // The private trimming method is called through reflection.
        var trim = typeof(TrackBuilder).GetMethod("GetTrimmedWorldPositions", Members);
        // Trimming from point 3 to point 7 gives the five points 3 to 7, with none repeated.
        Assert.Equal(route.GetRange(3, 5), (List<double3>)trim.Invoke(builder, new object[] { route, route[3], route[7] }));
        // A zero end point keeps everything from the start to the end of the route.
        Assert.Equal(route.Skip(3), (List<double3>)trim.Invoke(builder, new object[] { route, route[3], double3.zero }));
    }

    [Fact]
    public void AnArcBetweenEqualPointsAndAPathFromARepeatedPointStayOnThatPoint()
    {
        NewMap();
        double3 hut = World(7, 46);

        // Rounding puts the cosine of their zero angle at 1 at some latitudes, just above it at others.
        foreach (double3 point in Enumerable.Range(400, 101).Select(i => World(7, i / 10.0)))
            Assert.All(OrbitalCurveBuilder.CreateShortBezierWayWithHeight(point, point, 100), p => Assert.InRange(math.distance(p, point), 0, 0.01));
        var sampler = new PathSampler();
        // A route whose first point is repeated: sampling at 0 gives that point.
        sampler.Build(new List<double3> { hut, hut, World(7.01, 46) });
        Assert.Equal(hut, sampler.Sample(0));
    }

    [Fact]
    public void ADrawnLineEndsAtItsTipAndCoversTheWholeTrackAtTheEnd()
    {
        Host.Reset();
        var line = new GameObject("Line", typeof(LineRenderer)).GetComponent<LineRenderer>();
        // Two turns of 51 points each, 1.01 s each (the last step of each runs past its time), along x from 1000 m.
        var points = Enumerable.Range(0, 102).Select(i => new Vector3(1000 + i, 0, 0)).ToList();
        // Each turn carries only a time; its position, rotation and other values are zero.
        var turns = new[] { 1.01f, 2.02f }.Select(time => new ZigZagData(double3.zero, Quaternion.identity, time, 0, 0, 0, false)).ToList();
        Vector3[] Drawn()
        {
            var drawn = new Vector3[line.positionCount];
            line.GetPositions(drawn);
            return drawn;
        }

        // FillLine returns an enumerator, which is stepped by hand here instead of run as a
        // coroutine.
        var drawing = new LineAnimator().FillLine(line, points, turns);
        drawing.MoveNext();
        // After the first step only the first points, x 1000 to 1002, are drawn.
        Assert.All(Drawn(), p => Assert.InRange(p.x, 1000, 1002));
        // Running the enumerator to its end draws all 102 points in order.
        while (drawing.MoveNext()) { }
        Assert.Equal(points, Drawn());
    }

    [Fact]
    public void TwoSectionsWaitOnceBetweenThemAndTheFlightReachesTheFinish()
    {
        var map = NewMap();
        var camera = new GameObject("Camera", typeof(HPTransform)).GetComponent<HPTransform>();
        // The mover, the data filler and the processing share one map and one camera transform,
        // and the processing is activated with all its parts set.
        var mover = Inactive<MapMover>(("_mapComponent", map), ("_mapCameraHpTransform", camera));
        var processing = Awake(Inactive<TrackFollowingProcessing>(("_mapMover", mover), ("_mapCameraHpTransform", camera),
            ("timelineDataFiller", Inactive<TimelineDataFiller>(("_mapComponent", map), ("_mapMover", mover))),
            ("trackAnimator", Inactive<TrackAnimator>()), ("placeMarkersVisualController", Inactive<PlaceMarkersVisualController>()),
            ("_trackBuilder", Inactive<TrackBuilder>()), ("_trackFollowingView", Inactive<TrackFollowingView>())));
        var core = new TrackFollowingCameraCore(processing, null);
        // Two sections of three points, 0.01° apart, starting at 7.00 and at 7.03, each built as a
        // 5 s path.
        var anchors = new[] { 7.0, 7.03 }.Select(lon =>
        {
            var section = new List<double3> { World(lon, 46), World(lon + 0.01, 46), World(lon + 0.02, 46) };
            var (path, datas, turns, points) = core.GenerateBezierPoints(500, section, 5);
            return new AnchorData(path, datas, turns, points, section);
        }).ToList();

        processing.FillData(anchors);

        // The private list of camera states, read by reflection.
        var states = (List<AcgGisCameraData>)Get(processing, "cameraStates");
        // 5 s + one 1 s wait + a 1 s change + 5 s = 12 s.
        Assert.Equal(5 + 1 + 1 + 5, processing.ClipTime);
        // Section time, one wait, the change: the second section starts at 7 s, as the line does.
        Assert.InRange(math.distance(states[7000].Position, anchors[1].BezierPositions[0]), 0, 20);
        // The last state lies within 20 m of the second section's last path point.
        Assert.InRange(math.distance(states[^1].Position, anchors[1].BezierPositions[^1]), 0, 20);
    }

    [Fact]
    public void RecordingTiltsTheCameraAsThePreviewDoes()
    {
        Host.Reset();
        // A frame puts in the player's main-thread context, which logs the error of a recording that fails.
        Host.RunFrame();
        var recordingInfo = Awake(Inactive<RecordingInfo>());
        var processing = Awake(Inactive<TrackFollowingProcessing>(("_trackBuilder", Inactive<TrackBuilder>()),
            ("_trackFollowingView", Inactive<TrackFollowingView>()), ("placeMarkersVisualController", Inactive<PlaceMarkersVisualController>()),
            ("_recordingInfo", recordingInfo)));

        // Tilt 25°, clip time 10 s, altitude 800 m, with nothing computed beforehand.
        processing.Record(new TrackFollowingContext(new TrackFollowingTable { TiltAngle = 25, ClipTime = 10, Altitude = 800 }));

        // The preview puts the tilt angle into the pitch (X) offset and leaves the yaw (Y) offset.
        Assert.Equal(25f, Get(processing, "_angleOffsetX"));
        // -10 is the value the yaw offset keeps.
        Assert.Equal(-10f, Get(processing, "_angleOffsetY"));
        // With no clip to compute the recording fails, and its time is not taken.
        Assert.False(((System.Diagnostics.Stopwatch)Get(recordingInfo, "_stopwatch")).IsRunning);
    }

    [Fact]
    public void APlacemarkAppearsItsLeadTimeBeforeTheRoutePassesIt()
    {
        NewMap();
        var scene = Inactive<SceneEntitiesController>();
        // The hut is registered as a key of event 1, at 7.05.
        var hut = Key(scene, 1, 7.05, SegmentType.None);
        GameObject marker = scene.SceneObjectsStorage.SceneEntities[1][(1, typeof(PlacemarkContext))].SceneObject.gameObject;
        // The canvas group's alpha is read as the marker's visibility.
        var group = marker.AddComponent<CanvasGroup>();
        marker.AddComponent<PlaceMarkersVisibility>();
        // Inactive, the marker shows and hides at once instead of fading.
        marker.SetActive(false);
        var processing = Awake(Inactive<TrackFollowingProcessing>(("_trackBuilder", Inactive<TrackBuilder>()),
            ("_trackFollowingView", Inactive<TrackFollowingView>()), ("FadeValue", 2f)));
        // Made without running a constructor; only its context is set, which Init reads.
        var clipController = (ClipController)RuntimeHelpers.GetUninitializedObject(typeof(ClipController));
        Set(clipController, "_context", new ClipContext(new EventTable { Id = 1 }, new ClipTable(), new List<IEntityClipContext> { hut }));
        processing.Init(clipController);
        // Eleven points from 7.00 to 7.10, 0.01° apart, covered in 10 s.
        var route = Enumerable.Range(0, 11).Select(i => World(7 + i * 0.01, 46)).ToList();
        // The route is passed as both the route and the full track, with a single 10 s time.
        processing.TrackAnimControllerTf.UpdateValues(route, route, new List<double3>(), new List<float> { 10 }, new List<AnchorData>(), new List<TrackContext>());
        var visual = Inactive<PlaceMarkersVisualController>(("_sceneEntitiesController", scene), ("_trackFollowingProcessing", processing), ("_fullTrack", route));

        // The route passes the hut halfway, at 5 s of 10; it shows from 5 - 2 s on.
        visual.BuildVisibilityTable(10);
        // At time 0 the hut is hidden.
        Assert.Equal(0f, group.alpha);
        visual.Rewind(2.9f);
        Assert.Equal(0f, group.alpha);
        visual.Rewind(3.1f);
        Assert.Equal(1f, group.alpha);
        // Rewinding to before 3 s hides the hut again.
        visual.Rewind(1f);
        Assert.Equal(0f, group.alpha);
    }

    // A marker hidden while its delayed show is pending stays hidden, and one shown while its delayed hide is pending
    // stays shown.
    [Fact]
    public void AMarkerKeepsTheLastVisibilityAskedThoughAnOtherIsPending()
    {
        NewMap();
        // At 20 frames a second each frame advances time by 0.05 s, so the 20 frames below cover 1
        // s, well past the 0.2 s delay.
        Time.captureFramerate = 20;
        var group = new GameObject("Marker", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        var visibility = group.gameObject.AddComponent<PlaceMarkersVisibility>();
        // First pass: hidden, a show is queued, then it is hidden at once. Second pass: shown, a
        // hide is queued, then it is shown at once.
        foreach (bool shown in new[] { false, true })
        {
            group.alpha = shown ? 1 : 0;
            if (shown) visibility.HidePlaceMarkerWithDelay(0.2f); else visibility.ShowPlaceMarkerWithDelay(0.2f);
            if (shown) visibility.ShowPlaceMarker(); else visibility.HidePlaceMarker();
            for (int frame = 0; frame < 20; frame++)
                Host.RunFrame();
            Assert.Equal(shown ? 1f : 0f, group.alpha);
        }
    }

    [Fact]
    public void CirclingStartsAtTheStartAngleAndSweepsTheFlightAngleRoundTheShownEntities()
    {
        var map = NewMap();
        var camera = new GameObject("Camera", typeof(HPTransform)).GetComponent<HPTransform>();
        var processing = Awake(Inactive<CirclingAroundProcessing>(("_versionView", Inactive<CirclingAroundView>()),
            ("_timelineDataFiller", Inactive<TimelineDataFiller>(("_mapComponent", map))), ("_trackAnimator", Inactive<TrackAnimator>()),
            ("_mapMover", Inactive<MapMover>(("_mapComponent", map), ("_mapCameraHpTransform", camera)))));
        var hut = new PlacemarkContext(new ObjectTable { Longitude = 7, Latitude = 46 }, null);
        // Hidden, and far away at 20°E 10°N; the checks below find the camera circling the hut
        // alone.
        var hidden = new PlacemarkContext(new ObjectTable { Longitude = 20, Latitude = 10 }, null) { IsVisible = false };
        // Made without running a constructor; only the context that Init reads is set.
        var clipController = (ClipController)RuntimeHelpers.GetUninitializedObject(typeof(ClipController));
        Set(clipController, "_context", new ClipContext(new EventTable(), new ClipTable(), new List<IEntityClipContext> { hut, hidden }));
        processing.Init(clipController);
        // 10 s, 30 km up, a 20 km radius, a 90° sweep, eased.
        processing.ClipTime = 10;
        processing.Altitude = 30000;
        processing.Radius = 20000;
        processing.FlightAngle = 90;
        processing.isSmooth = true;

        // True while there is a visible entity to circle.
        Assert.True(processing.RecalculateProcessing());

        double3 centre = World(7, 46);
        // The hut's world position and its local east-north-up frame there.
        double4x4 enu = map.View.GetENUReference(centre);
        double Bearing(float time)
        {
            processing.Rewind(time);
            double3 offset = camera.UniversePosition - centre;
            // The angle of the camera's offset within that frame, measured from its first axis
            // toward its third, in degrees.
            return Math.Atan2(math.dot(offset, enu.c2.xyz), math.dot(offset, enu.c0.xyz)) * 180 / Math.PI;
        }
        Assert.InRange(Bearing(0), -1, 1);
        ArcGISPoint start = ArcGISHelper.ConvertWorldToGeographic(camera.UniversePosition);
        // About 30 km up and about 20 km from the hut over the ground.
        Assert.InRange(start.Z, 29500, 30500);
        Assert.InRange(ArcGISHelper.GetDistanceByGeo(46, 7, start.Y, start.X), 19500, 20500);
        float3 forward = math.mul(camera.UniverseRotation, math.forward());
        // The camera's forward vector points at the centre: the cosine between them is above
        // 0.999.
        Assert.True(math.dot(math.normalize(centre - camera.UniversePosition), (double3)forward) > 0.999);
        // Eased: a quarter of the time covers 15.6 % of the angle.
        Assert.InRange(Bearing(2.5f), 13, 15);
        // By the end the whole 90° has been swept.
        Assert.InRange(Bearing(10), 89, 91);

        hut.IsVisible = false;
        // With no visible entity left, recalculation fails.
        Assert.False(processing.RecalculateProcessing());
    }

    [Fact]
    public void APointsClipHasNoProcessingToPlay()
    {
        Host.Reset();
        var player = Inactive<VideoPlayer>();
        // The private factory is reached by reflection.
        var getProcessing = typeof(VideoPlayer).GetMethod("GetProcessing", Members);

        // The Points clip type maps to no processing.
        Assert.Null(getProcessing.Invoke(player, new object[] { ClipType.Points }));
    }

    [Fact]
    public void APointToPointKeyTakesHeightAndTimeFromTheFirstNumberInBracketsOfItsOwnLabel()
    {
        NewMap();
        var builder = Inactive<PointToPointBuilder>();
        // The hut's label has brackets but no number. The peak's first brackets hold 2000/5, and
        // the second pair, (300), is ignored.
        foreach (var (lon, label) in new[] { (7.0, "Hut (old)"), (7.1, "Peak (2000/5) (300)") })
        {
            var marker = new GameObject("Marker", typeof(HPTransform), typeof(PlacemarkerObject));
            marker.GetComponent<HPTransform>().UniversePosition = World(lon, 46);
            var components = new PlacemarkComonents();
            Set(components, "RootLable", label);
            Set(marker.GetComponent<PlacemarkerObject>(), "Comonents", components);
            ((List<GameObject>)Get(builder, "Markers")).Add(marker);
        }

        // The hut takes these values: a 6 s flight, 1000 m, and the 1.5 s pauses.
        builder.UpdateData(6, 1000, 1.5f);

        // Each key is a pause and a flight: the hut at the clip's height and flight time, the peak at its own.
        var anchors = (List<BezierData>)Get(builder, "AnchorDatas");
        Assert.Equal(new[] { 1.5f, 6, 1.5f, 5 }, anchors.Select(a => a.Time));
        // The heights are read back as geographic altitude and rounded.
        Assert.Equal(new[] { 1000.0, 1000, 2000, 2000 }, anchors.Select(a => Math.Round(ArcGISHelper.ConvertWorldToGeographic(a.Position).Z)));
    }

    // A point-to-point processing from a marker at 7.0E to one at 7.1E (46N), with its map updater and the recorder of
    // the world camera; the capture is on an inactive object: it writes no file here.
    private static (PoitToPointProcessing, List<GameObject> markers, VideoRecorder, FFmpegOut.CameraCapture) PointToPoint()
    {
        var map = NewMap();
        // 20 frames a second makes each host frame 0.05 s.
        Time.captureFramerate = 20;
        var view = new GameObject("MapView", typeof(ArcGISLocationComponent), typeof(ArcGISCameraComponent));
        // The map updater gets a view with location and camera components, and an inactive LOD
        // field.
        var updater = Inactive<MapUpdater>(("mapLocationComponent", view.GetComponent<ArcGISLocationComponent>()),
            ("_cameraComponent", view.GetComponent<ArcGISCameraComponent>()), ("tileLODField", Inactive<TMP_InputField>()));
        var builder = Inactive<PointToPointBuilder>();
        foreach (double lon in new[] { 7.0, 7.1 })
        {
            var marker = new GameObject("Marker", typeof(HPTransform), typeof(PlacemarkerObject));
            marker.GetComponent<HPTransform>().UniversePosition = World(lon, 46);
            var components = new PlacemarkComonents();
            // Empty labels, so both markers take the clip's height and time.
            Set(components, "RootLable", "");
            Set(marker.GetComponent<PlacemarkerObject>(), "Comonents", components);
            ((List<GameObject>)Get(builder, "Markers")).Add(marker);
        }
        var capture = Inactive<FFmpegOut.CameraCapture>();
        // Every camera and capture part of the recorder is inactive.
        var recorder = Inactive<VideoRecorder>(("_worldCamera", Inactive<Camera>()), ("_mapUiCamera", Inactive<Camera>()),
            ("_worldUiCamera", Inactive<Camera>()), ("_worldUiRecorder", capture), ("_worldUiRateController", Inactive<FFmpegOut.FrameRateController>()),
            ("_worldUiLoadController", Inactive<FFmpegOut.CaptureTileLoadController>()));
        var processing = Awake(Inactive<PoitToPointProcessing>(("_pointToPointBuilder", builder), ("_mapUpdater", updater), ("_videoRecorder", recorder),
            ("_timelineDataFiller", Inactive<TimelineDataFiller>(("_mapComponent", map))),
            ("_mapCameraHpTransform", new GameObject("Camera", typeof(HPTransform)).GetComponent<HPTransform>()),
            ("_recordingInfo", Awake(Inactive<RecordingInfo>())), ("_pauseValue", Inactive<TMP_InputField>()), ("_flightTimeValue", Inactive<TMP_InputField>())));
        // Returned with the builder's own marker list, so tests can move the markers.
        return (processing, (List<GameObject>)Get(builder, "Markers"), recorder, capture);
    }

    [Fact]
    public void PointToPointRecordingCapturesReportsProgressAndFinishesWhenTheFlightEnds()
    {
        var (processing, _, _, capture) = PointToPoint();
        float progress = 0;
        bool finished = false;
        processing.OnProgress += value => progress = value;
        processing.RecordingFinished += () => finished = true;

        // 20 km up, a 1 s flight, no pause.
        processing.Record(new PointToPointContext(new PtpTable { Altitude = 20000, FlightDuration = 1, PauseDuration = 0 }));
        // Recording switches the capture on at once.
        Assert.True(capture.enabled);
        // 40 frames of 0.05 s give 2 s, more than the flight takes.
        for (int frame = 0; frame < 40 && !finished; frame++)
            Host.RunFrame();

        Assert.True(finished);
        // At the end the capture is off again, and the last progress reported is 1.
        Assert.False(capture.enabled);
        Assert.Equal(1f, progress);
    }

    [Fact]
    public void PointToPointRecordsTheMarkersWhereTheyAreLetsGoOfItsCaptureTexturesAndPlaysOneFlightAtATime()
    {
        var (processing, markers, recorder, _) = PointToPoint();
        var camera = (HPTransform)Get(processing, "_mapCameraHpTransform");
        var worldCamera = (Camera)Get(recorder, "_worldCamera");
        // The mover's static current time, read and reset by reflection.
        var currentTime = typeof(MapMover).GetProperty("CurrentTime", BindingFlags.Static | BindingFlags.NonPublic);
        // 1 s flights with no delay, set on private fields.
        Set(processing, "DefaultFlyTime", 1f);
        Set(processing, "DefaulDelay", 0f);
        bool finished = false;
        processing.RecordingFinished += () => finished = true;

        // Recorded before any play, then with the second marker moved: the flight ends above the marker where it is. The
        // recorder, switched on before, lets go of that texture and of the recording's, and gives the camera its own back.
        recorder.SwitchRecorder(true);
        // The texture the camera holds with the recorder switched on is kept, so its release can
        // be checked.
        var textures = new List<RenderTexture> { worldCamera.targetTexture };
        foreach (double lon in new[] { 7.1, 7.2 })
        {
            // The second marker moves before each recording, to 7.1 and then 7.2.
            markers[1].GetComponent<HPTransform>().UniversePosition = World(lon, 46);
            finished = false;
            processing.Record();
            textures.Add(worldCamera.targetTexture);
            for (int frame = 0; frame < 40 && !finished; frame++)
                Host.RunFrame();
            Assert.True(finished);
            // The camera ends at the marker's current longitude, to two decimal places.
            Assert.Equal(lon, ArcGISHelper.ConvertWorldToGeographic(camera.UniversePosition).X, 2);
        }
        // Unity's == null is true for destroyed objects, so every collected texture has been
        // destroyed.
        Assert.All(textures, texture => Assert.True(texture == null));
        Assert.Null(worldCamera.targetTexture);

        // Played twice, the flight runs once: 20 frames a second.
        currentTime.SetValue(null, 0f);
        processing.Play();
        processing.Play();
        for (int frame = 0; frame < 10; frame++)
            Host.RunFrame();
        // After ten frames the time is near 0.6, the progress of a single flight: the second Play
        // added no flight alongside the first.
        Assert.InRange((float)currentTime.GetValue(null), 0.55f, 0.65f);
    }
}
