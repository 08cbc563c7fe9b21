// Stand-in for the Unity player: the main window's scene.
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using FFmpegOut;
using MVC;
using MVC.Entity;
using MVC.EntityProperty;
using MVC.EntityProperty.Object3D.Movement;
using MVC.EntityProperty.Object3D.Properties;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using MVC.EntityProperty.Object3D.Properties.Operator;
using MVC.EntityProperty.Object3D.Properties.VerticalMovement;
using Controls;
using ObjectsBrowser.Scripts.View;
using PeldarenGIS.Geointerface;
using Preview;
using TMPro;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace Player
{
    internal static partial class SceneTable
    {
        [Scene]
        private static void DevelopScene()
        {
            // A dragged row makes its own placeholder and finds its own list.
            LeaveEmpty(typeof(UIDragReorderItem), "placeholder", "currentParent");
            GameObject bootstrap = Root("UiBootstrap", typeof(UiBootstrap), typeof(HotkeyRouter));
            Root("FileManager", typeof(FileManager));
            EventSystem();
            GameObject map = Map();
            GameObject volume = Root("Sky and Fog Volume", typeof(Volume), typeof(HdrpSkyRuntimeSwitch));
            Set(volume.GetComponent<HdrpSkyRuntimeSwitch>(), "volume", volume.GetComponent<Volume>());
            Set(bootstrap.GetComponent<UiBootstrap>(), "mapCamera", map.GetComponentInChildren<Camera>().GetComponent<HPTransform>());
            Set(bootstrap.GetComponent<UiBootstrap>(), "processingSettings", new ProcessingSettingsContainer
            {
                CirclingSettings = ScriptableObject.CreateInstance<CirclingAroundSettings>(),
                TrackSettings = TrackFollowingDefaults(),
                PointToPointSettings = ScriptableObject.CreateInstance<PointToPointSettings>()
            });
            SceneEntities(map);
            Processing(map);

            GameObject canvas = Canvas();
            GameObject explorer = Child(canvas, "Explorer", typeof(CanvasGroup), typeof(ExplorerPanelCMB));
            explorer.tag = "Explorer";
            explorer.layer = LayerMask.NameToLayer("ExplorerPanel");
            Set(canvas.AddComponent<UIController>(), "explorerPanel", explorer.GetComponent<CanvasGroup>());
            Set(explorer.AddComponent<HorizontalPanelController>(), "panel", explorer.GetComponent<RectTransform>());
            ExplorerPanels(explorer);
            VersionViewControls(explorer.transform.Find("ClipPanel").gameObject);
            TopBar(canvas);
            PropPanel(canvas);
            Child(canvas, "UIScale", typeof(UIScaleManager), typeof(UIScaleController));
            GameObject switcher = Child(canvas, "MapLayerSwitcher", typeof(MapLayerSwitcher));
            Set(switcher.GetComponent<MapLayerSwitcher>(), "_mapComponent", map.GetComponent<ArcGISMapComponent>());
            GameObject watermarks = Child(canvas, "Watermarks", typeof(WatermarkController));
            Child(watermarks, "Watermark", typeof(Image)).tag = "Watermark";
            Timeline(canvas);
            ContextMenu(canvas);
            map.AddComponent<MapCMB>();
            ObjectsBrowser(canvas);
            Recorder(canvas, map);
            MessageBox(canvas);
            MapView(map, canvas, volume);
        }

        // Around the map: mouse navigation and the Z and M flights on the camera (the orbit's point, hidden until an orbit
        // starts, on the map; the M flight at 1000 m/s), the sky switch on the volume (whose profile has the HDRI sky),
        // the scaled panels' groups, the explorer's width (left, full height), the top bar's anchors in a window (along
        // the top), the timeline's resizable top edge.
        private static void MapView(GameObject map, GameObject canvas, GameObject volume)
        {
            GameObject camera = map.transform.Find("ArcGISCamera").gameObject;
            Add(camera, new[] { typeof(GroundElevationTracker), typeof(ArcGISCameraMovementComponent), typeof(AutoArcGisCameraMovement),
                typeof(AutoCameraMover), typeof(AutoCameraController) });
            var location = camera.GetComponent<ArcGISLocationComponent>();
            GameObject rotationPoint = Child(map, "RotationPoint", typeof(ArcGISLocationComponent));
            rotationPoint.SetActive(false);
            Set(camera.GetComponent<ArcGISCameraMovementComponent>(), "rotationPoint", rotationPoint.GetComponent<ArcGISLocationComponent>());
            Set(camera.GetComponent<AutoArcGisCameraMovement>(), "arcgisCameraLocation", location);
            Set(camera.GetComponent<AutoCameraMover>(), "hpTransform", camera.GetComponent<HPTransform>());
            Set(camera.GetComponent<AutoCameraController>(), "speed", 1000f);

            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.Add<VisualEnvironment>().skyType.value = (int)SkyType.HDRI;
            volume.GetComponent<Volume>().sharedProfile = profile;
            Set(volume.AddComponent<SkySwitcherToggle>(), "skyToggle", Child(canvas, "SkyToggle", typeof(Toggle)).GetComponent<Toggle>());

            var explorer = (RectTransform)canvas.transform.Find("Explorer");
            explorer.anchorMin = Vector2.zero;
            explorer.anchorMax = new Vector2(0, 1);
            explorer.pivot = new Vector2(0, 0.5f);
            explorer.sizeDelta = new Vector2(480, 0);
            foreach (string panel in new[] { "Explorer/WorkspacePanel", "Explorer/EventPanel", "Explorer/ClipPanel", "TopBar", "PropPanel" })
            {
                Transform scaled = canvas.transform.Find(panel);
                scaled.gameObject.AddComponent<UIScaleGroup>().rectList.Add((RectTransform)scaled);
            }

            GameObject topBar = canvas.transform.Find("TopBar").gameObject;
            Set(topBar.AddComponent<AnchorRebuilder>(), "presetAnchorMin", new Vector2(0, 1));
            topBar.AddComponent<WindowModeAdjuster>();
            canvas.transform.Find("Timeline").gameObject.AddComponent<ResizableVerticalPanel>();
        }

        // The map as the SDK's sample scenes have it: the map object (with its HPRoot) on layer Default, and below it
        // the camera tagged MainCamera, placed by its location component looking straight down on the whole globe.
        private static GameObject Map()
        {
            GameObject map = Root("ArcGISMap", typeof(HPRoot), typeof(ArcGISMapComponent), typeof(API.ArcGISMapService), typeof(MapUpdater),
                typeof(ElevationHelper), typeof(MapMover));
            GameObject camera = Child(map, "ArcGISCamera", typeof(Camera), typeof(HDAdditionalCameraData), typeof(ArcGISCameraComponent),
                typeof(ArcGISLocationComponent), typeof(ArcGISCameraControllerComponent), typeof(ClippingPlanesController), typeof(SkyColorController),
                typeof(FocusCameraJumper));
            camera.tag = "MainCamera";
            var location = camera.GetComponent<ArcGISLocationComponent>();
            location.Position = new ArcGISPoint(0, 30, 10_000_000, ArcGISSpatialReference.WGS84());
            location.Rotation = new ArcGISRotation(0, 0, 0);
            Set(camera.GetComponent<SkyColorController>(), "arGISLocation", location);
            Set(map.GetComponent<MapUpdater>(), "mapLocationComponent", location);
            Set(camera.GetComponent<FocusCameraJumper>(), "mapLocation", location);
            Set(map.GetComponent<MapMover>(), "_mapCameraHpTransform", camera.GetComponent<HPTransform>());
            Set(camera.GetComponent<FocusCameraJumper>(), "mapCameraHpTransform", camera.GetComponent<HPTransform>());
            camera.AddComponent<UnityEngine.EventSystems.PhysicsRaycaster>().eventMask = new LayerMask { value = 1 << SceneObjectLayer };
            return map;
        }

        private static TrackFollowingSettings TrackFollowingDefaults()
        {
            var settings = ScriptableObject.CreateInstance<TrackFollowingSettings>();
            settings.ClipTime = 10;
            settings.Altitude = 3000;
            settings.LabelsAppear = 2;
            settings.TiltAngle = 30;
            return settings;
        }

        // The builders of the map objects and the prefabs they copy: a placemark is a world-space canvas with its
        // icon and label; a 3D object's placeholder stands until its model is loaded.
        private static void SceneEntities(GameObject map)
        {
            GameObject entities = Child(map, "SceneEntities", typeof(SceneEntitiesController));
            Child(entities, "Placemarks", typeof(PlacemarkObjectBuilder));
            Set(Child(entities, "Objects3D", typeof(Object3DBuilder)).GetComponent<Object3DBuilder>(), "prefab", Object3DPlaceholder());
            Child(entities, "Tracks", typeof(LineCreator));
            Set(entities.GetComponentInChildren<PlacemarkObjectBuilder>(), "_markerPrefab", PlacemarkPrefab());
            Set(entities.GetComponentInChildren<PlacemarkObjectBuilder>(), "_uiCamera", map.GetComponentInChildren<Camera>());
        }

        private static GameObject PlacemarkPrefab()
        {
            GameObject marker = Prefab("Placemark", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(HPTransform),
                typeof(ArcGISLocationComponent), typeof(BoxCollider), typeof(PlacemarkerObject), typeof(SceneObjectScaleController),
                typeof(ArcGisObjectLevitation), typeof(PlaceMarkersVisibility), typeof(SceneObjectCMB));
            marker.layer = SceneObjectLayer;
            GameObject panel = Child(marker, "Panel", typeof(CanvasGroup), typeof(VerticalLayoutGroup));
            GameObject maskWrapper = Child(panel, "MaskWrapper", typeof(Image), typeof(Mask));
            GameObject icon = Child(maskWrapper, "Icon", typeof(Image));
            GameObject background = Child(panel, "LableBackground", typeof(Image));
            GameObject maskText = Child(panel, "MaskText", typeof(Image), typeof(Mask));
            GameObject label = Child(maskText, "Lable", typeof(TextMeshProUGUI));
            GameObject helper = Child(marker, "ColliderHelper", typeof(BoxCollider), typeof(CustomColliderHelper));
            // The colliders span the marker's canvas (100 m across, as its rect): the builder widens them to the label.
            marker.GetComponent<BoxCollider>().size = new Vector3(100, 100, 100);
            helper.GetComponent<BoxCollider>().size = new Vector3(100, 100, 100);
            Set(marker.GetComponent<PlacemarkerObject>(), "Comonents", new PlacemarkComonents
            {
                Canvas = marker.GetComponent<Canvas>(),
                CanvasGroupPanel = panel.GetComponent<CanvasGroup>(),
                LableBackground = background,
                MaskWrapper = maskWrapper.GetComponent<Mask>(),
                MaskText = maskText.GetComponent<Mask>(),
                Icon = icon.GetComponent<Image>(),
                Lable = label.GetComponent<TextMeshProUGUI>(),
                LableTransform = label.GetComponent<RectTransform>(),
                VerticalGroup = panel.GetComponent<VerticalLayoutGroup>(),
                CustomColliderHelper = helper.GetComponent<CustomColliderHelper>(),
                ColliderHelper = helper.GetComponent<BoxCollider>()
            });
            return marker;
        }

        private static GameObject Object3DPlaceholder()
        {
            GameObject placeholder = Prefab("Object3DPlaceholder", typeof(HPTransform), typeof(ArcGISLocationComponent), typeof(BoxCollider),
                typeof(Object3D), typeof(ArcGisObjectMovement), typeof(FadeOuter), typeof(SceneObjectCMB));
            placeholder.layer = SceneObjectLayer;
            Child(placeholder, "Model");
            return placeholder;
        }

        // The camera paths of the clips and what they drive.
        private static void Processing(GameObject map)
        {
            GameObject processing = Root("Processing", typeof(TrackFollowingProcessing), typeof(CirclingAroundProcessing), typeof(PoitToPointProcessing),
                typeof(TrackBuilder), typeof(TimelineDataFiller), typeof(PointToPointBuilder), typeof(TrackAnimator), typeof(PlaceMarkersVisualController),
                typeof(ModeSwitcher), typeof(RayController), typeof(VideoRecorder), typeof(RecordingInfo), typeof(JsonManager), typeof(AutoTrackRebaseController),
                typeof(GlobalLineScaler), typeof(DataBridge));
            HPTransform camera = map.GetComponentInChildren<Camera>().GetComponent<HPTransform>();
            Set(processing.GetComponent<TrackFollowingProcessing>(), "_mapCameraHpTransform", camera);
            // A track-following recording flies the camera by its Unity transform.
            Set(processing.GetComponent<TrackFollowingProcessing>(), "_cameraMoverTransform", camera.transform);
            Set(processing.GetComponent<ModeSwitcher>(), "_camera", camera.gameObject);
            Set(processing.GetComponent<PoitToPointProcessing>(), "_mapCameraHpTransform", camera);
            Set(processing.GetComponent<RayController>(), "_target", camera.gameObject);

            // The recording cameras: the map UI one draws while previewing, the world UI one while recording. Their
            // captures, frame rate and tile controllers start disabled (an enabled capture records every frame).
            var recorder = processing.GetComponent<VideoRecorder>();
            Set(recorder, "_worldCamera", camera.GetComponent<Camera>());
            Set(recorder, "_mapCamera", camera.GetComponent<Camera>());
            foreach (string rig in new[] { "mapUi", "worldUi" })
            {
                GameObject rigCamera = Child(camera.gameObject, rig + "Camera", typeof(Camera), typeof(CameraCapture), typeof(FrameRateController),
                    typeof(CaptureTileLoadController));
                rigCamera.GetComponent<CameraCapture>().enabled = false;
                rigCamera.GetComponent<FrameRateController>().enabled = false;
                rigCamera.GetComponent<CaptureTileLoadController>().enabled = false;
                rigCamera.GetComponent<Camera>().enabled = rig == "mapUi";
                Set(recorder, "_" + rig + "Camera", rigCamera.GetComponent<Camera>());
                Set(recorder, "_" + rig + "Recorder", rigCamera.GetComponent<CameraCapture>());
                Set(recorder, "_" + rig + "RateController", rigCamera.GetComponent<FrameRateController>());
                Set(recorder, "_" + rig + "LoadController", rigCamera.GetComponent<CaptureTileLoadController>());
            }
            Set(processing.GetComponent<ModeSwitcher>(), "_uiMapCamera", camera.transform.Find("mapUiCamera").GetComponent<Camera>());
        }

        // The explorer shows one panel at a time: the workspace's events, the open event's entities, the open clip.
        private static void ExplorerPanels(GameObject explorer)
        {
            GameObject workspace = Child(explorer, "WorkspacePanel", typeof(WorkspaceView));
            Set(workspace.GetComponent<WorkspaceView>(), "eventsContainer", List(workspace, "events").transform);
            Set(workspace.GetComponent<WorkspaceView>(), "eventUIPrefab", EventRow());

            GameObject eventPanel = Child(explorer, "EventPanel", typeof(EventView));
            Set(eventPanel.GetComponent<EventView>(), "container", List(eventPanel, "entities").transform);
            Set(eventPanel.GetComponent<EventView>(), "entityStringPrefab", EntityRow());

            GameObject clip = Child(explorer, "ClipPanel", typeof(ClipView));
            Child(clip, "circlingAroundView", typeof(CirclingAroundView));
            Child(clip, "pointToPointView", typeof(PointToPointView));
            Child(clip, "trackFollowingView", typeof(TrackFollowingView));
            Set(clip.GetComponent<ClipView>(), "keysContainer", List(clip, "keys").transform);
            Set(clip.GetComponent<ClipView>(), "entitiesContainer", List(clip, "entities").transform);
            Set(clip.GetComponent<ClipView>(), "versionsContainer", Child(clip, "versions", typeof(VerticalLayoutGroup)).transform);
            Set(clip.GetComponent<ClipView>(), "entityStringPrefab", EntityRow());
            Set(clip.GetComponent<ClipView>(), "versionStringPrefab", VersionRow());

            var switcher = explorer.AddComponent<ExplorerPanelSwitcher>();
            Set(switcher, "workspacePanel", workspace);
            Set(switcher, "eventPanel", eventPanel);
            Set(switcher, "clipPanel", clip);
        }

        // The version views' dials and arrow controls: each field its own control (filling would give one to all).
        private static void VersionViewControls(GameObject clip)
        {
            foreach (string view in new[] { "trackFollowingView", "circlingAroundView" })
            {
                Component owner = clip.transform.Find(view).GetComponent<MonoBehaviour>();
                Set(owner, "_altitudeControl", Child(owner.gameObject, "_altitudeControl", typeof(AltitudeArrowControl)).GetComponent<AltitudeArrowControl>());
                string[] dials = view == "trackFollowingView" ? new[] { "_sideViewAngleControl", "_tiltAngleControl" } : new[] { "_startAngleControl", "_sideTiltControl" };
                foreach (string dial in dials)
                {
                    Set(owner, dial, Child(owner.gameObject, dial, typeof(RotateAroundPointUI)).GetComponent<RotateAroundPointUI>());
                }
            }
            // The radius slider is logarithmic over 100 m to 1000 km.
            GameObject radius = Child(clip.transform.Find("circlingAroundView").gameObject, "_radiusLogSlider", typeof(Slider), typeof(LogSlider));
            radius.GetComponent<Slider>().minValue = 100;
            radius.GetComponent<Slider>().maxValue = 1_000_000;
            Set(radius.GetComponent<LogSlider>(), "_slider", radius.GetComponent<Slider>());
        }

        // A list that rows are dragged in: stacked top to bottom.
        private static GameObject List(GameObject panel, string name) => Child(panel, name, typeof(VerticalLayoutGroup), typeof(DropContainer));

        private static GameObject EventRow()
        {
            GameObject row = Prefab("EventRow", typeof(RectTransform), typeof(CanvasGroup), typeof(EventStringInfo), typeof(UIDragReorderItem));
            row.layer = UiLayer;
            return row;
        }

        private static GameObject EntityRow()
        {
            GameObject row = Prefab("EntityRow", typeof(RectTransform), typeof(CanvasGroup), typeof(EntityStringInfo), typeof(UIDragReorderItem));
            row.layer = UiLayer;
            return row;
        }

        private static GameObject VersionRow()
        {
            GameObject row = Prefab("VersionRow", typeof(RectTransform), typeof(Image), typeof(Button), typeof(VersionStringInfo));
            row.layer = UiLayer;
            return row;
        }

        // The top bar's buttons are found by name.
        private static void TopBar(GameObject canvas)
        {
            GameObject bar = Child(canvas, "TopBar", typeof(TopBarView));
            bar.tag = "TopBar";
            GameObject buttons = Child(bar, "ExplorerButtonsSection");
            foreach (string name in new[] { "ImportButton", "AddEventButton", "SearchingButton" })
            {
                Child(buttons, name, typeof(Image), typeof(Button));
            }
            Set(bar.GetComponent<TopBarView>(), "ExplorerButtonsSection", buttons.transform);
        }

        // The properties panel: one sections view for 3D objects, one for placemarks, the track view; the save box.
        // Both start hidden.
        private static void PropPanel(GameObject canvas)
        {
            GameObject panel = Child(canvas, "PropPanel", typeof(CanvasGroup), typeof(PropPanelView));
            GameObject object3D = Child(panel, "Object3DProperties", typeof(PropertiesView));
            GameObject placemark = Child(panel, "PlacemarkProperties", typeof(PropertiesView));
            Set(panel.GetComponent<PropPanelView>(), "mode3DView", object3D.GetComponent<PropertiesView>());
            Set(panel.GetComponent<PropPanelView>(), "mode2DView", placemark.GetComponent<PropertiesView>());
            Child(panel, "sharingContainer", typeof(Toggle));
            Child(panel, "visibleButton", typeof(Image), typeof(Button));
            GameObject save = Child(canvas, "SaveConfirmView", typeof(CanvasGroup), typeof(SaveConfirmView));
            foreach (string name in new[] { "SaveBtn", "DontSaveBtn", "CancelBtn" })
            {
                Child(save, name, typeof(Image), typeof(Button));
            }
            foreach (var group in new[] { panel.GetComponent<CanvasGroup>(), save.GetComponent<CanvasGroup>() })
            {
                (group.alpha, group.interactable, group.blocksRaycasts) = (0, false, false);
            }
            Root("SceneObjectDrag", typeof(SceneObjectDragController));
            foreach (GameObject view in new[] { object3D, placemark })
            {
                MainSection(view);
                GameObject levitation = Section(view, "LevitationSection", typeof(LevitationSectionView));
                Child(levitation, "LevitationToggle", typeof(Toggle));
                InputWithReset(levitation, "FrequencyInput", "Frequency");
                InputWithReset(levitation, "AmplitudeInput", "Amplitude");
            }
            GameObject vertical = Section(object3D, "VMovementSection", typeof(VMovementSectionView));
            Child(vertical, "IsUpToggle", typeof(Slider), typeof(CustomToggleButton));
            Child(vertical, "SpeedInput", typeof(TMP_InputField));
            OperatorSection(object3D);
        }

        // A section of the properties: its header button turns the arrow, the content root below a frame holds the
        // controls, found by name.
        private static GameObject Section(GameObject view, string name, System.Type type)
        {
            GameObject section = Child(view, name, type);
            Child(Child(section, "OpenBtn", typeof(Image), typeof(Button), typeof(OpenSectionButtonView)), "Arrow", typeof(Image));
            return Child(Child(section, "Content"), "ContentRoot");
        }

        // A value field with its reset button, named after the value it resets.
        private static void InputWithReset(GameObject parent, string name, string value)
        {
            GameObject field = Child(parent, name, typeof(InputWithResetView));
            Child(field, "Input", typeof(TMP_InputField));
            Child(field, value, typeof(Image), typeof(Button));
        }

        private static void MainSection(GameObject view)
        {
            GameObject main = Section(view, "MainSection", typeof(MainSectionView));
            foreach (string name in new[] { "FacingToViewerFlagToggle", "AutoscaleToggle", "ClockwiseToggle" })
            {
                Child(main, name, typeof(Toggle));
            }
            Child(main, "DirectionIcon", typeof(Image));
            Child(main, "BeldashkaToggle", typeof(Slider), typeof(CustomToggleButton));
            Child(main, "FlagList", typeof(TMP_Dropdown));
            InputWithReset(main, "OpacityInput", "Opacity");
            foreach (string name in new[] { "Height", "ObjectSize" })
            {
                Child(main, name + "Input", typeof(TMP_InputField));
                Child(main, name + "ArrowControl", typeof(AltitudeArrowControl));
            }
            Child(main, "YDegControl", typeof(RotateAroundPointUI));
            InputWithReset(main, "RotationSpeedInput", "RotationSpeed");
        }

        // The operator's catalogue fields (the section hides itself from other users).
        private static void OperatorSection(GameObject view)
        {
            GameObject content = Section(view, "OperatorSection", typeof(OperatorSectionView));
            foreach (string name in new[] { "UploadBtn", "MakeFramesBtn", "DeletePreviewBtn", "IconBtn" })
            {
                Child(content, name, typeof(Image), typeof(Button));
            }
            foreach (string name in new[] { "SizeInput", "FramesInput", "RotateInput", "GroupInput", "SortInput", "SearchInput", "AliasInput" })
            {
                Child(content, name, typeof(TMP_InputField));
            }
            Child(content, "ClockwiseToggle", typeof(Toggle));
            Child(content, "UploadToggle", typeof(Toggle));
            Child(content, "FramesCount", typeof(TextMeshProUGUI));
            Child(content, "RotateDir");
            Child(content, "IconImage", typeof(Image));
            Child(content, "RotationModeBtn", typeof(Slider), typeof(CustomToggleButton));
            Child(content, "SizeControl", typeof(FloatArrowControl));
        }

        // The right-click menu (hidden until shown) with its item prefab; the handler that opens it.
        private static void ContextMenu(GameObject canvas)
        {
            GameObject menu = Child(canvas, "ContextMenu", typeof(ContextMenuController));
            var controller = menu.GetComponent<ContextMenuController>();
            controller.Container = Child(menu, "Container").GetComponent<RectTransform>();
            controller.SubMenuContainer = Child(menu, "SubMenuContainer").GetComponent<RectTransform>();
            GameObject item = Prefab("ContextMenuItem", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ContextMenuItem));
            item.layer = UiLayer;
            Set(item.GetComponent<ContextMenuItem>(), "Button", item.GetComponent<Button>());
            controller.ItemPrefab = item.GetComponent<ContextMenuItem>();
            menu.SetActive(false);
            Child(canvas, "ContextMenuInput", typeof(ContextMenuInputHandler));
        }

        // The 3D browser, closed (its canvas disabled): a scroll view whose content (250 wide) takes the category names
        // (30 high) and the item tiles (100 by 100, a white border); the preview maker of the operator's frames.
        private static void ObjectsBrowser(GameObject canvas)
        {
            GameObject browser = Child(canvas, "ObjectBrowserView", typeof(Canvas), typeof(ObjectBrowserView));
            browser.GetComponent<Canvas>().enabled = false;
            var view = browser.GetComponent<ObjectBrowserView>();
            view.contentRect = Child(Child(browser, "Scroll", typeof(ScrollRect)), "Content").GetComponent<RectTransform>();
            view.contentRect.sizeDelta = new Vector2(250, 0);
            GameObject tile = Prefab("ItemView", typeof(RectTransform), typeof(Image), typeof(ItemView));
            tile.layer = UiLayer;
            tile.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            tile.GetComponent<Image>().color = Color.white;
            Child(tile, "TagsTMP", typeof(TextMeshProUGUI));
            Child(tile, "AliasTMP", typeof(TextMeshProUGUI));
            view.itemPrefab = tile.GetComponent<ItemView>();
            GameObject name = Prefab("CategoryNameView", typeof(RectTransform), typeof(CategoryNameView));
            name.layer = UiLayer;
            name.GetComponent<RectTransform>().sizeDelta = new Vector2(250, 30);
            view.categoryNameViewPrefab = name.GetComponent<CategoryNameView>();
            Root("PreviewMaker", typeof(PreviewMaker));
        }

        // The timeline under the map: the slider, its hover detector, the play button.
        private static void Timeline(GameObject canvas)
        {
            GameObject timeline = Child(canvas, "Timeline", typeof(TimelineCursorController), typeof(VideoPlayer));
            GameObject line = Child(timeline, "timeLine", typeof(TimelineHoverDetector));
            // A strip along the bottom of the screen (the player's UI clicks leave the mouse at 0,0, off it); the
            // slider and its areas fill it, and show with the label and the play button while it does.
            ((RectTransform)timeline.transform).anchoredPosition = new Vector2(960, 60);
            ((RectTransform)timeline.transform).sizeDelta = new Vector2(1600, 80);
            GameObject slider = Stretch(Child(line, "slider", typeof(Slider), typeof(SliderHoverDetector)));
            Stretch(line);
            var controller = timeline.GetComponent<TimelineCursorController>();
            Set(controller, "_timeLine", slider.GetComponent<Slider>());
            Set(controller, "_sliderHoverDetector", slider.GetComponent<SliderHoverDetector>());
            Set(controller, "_slideArea", slider.transform);
            Set(controller, "_tickArea", Stretch(Child(line, "ticks")).transform);
            Set(controller, "_timeText", Child(line, "timeText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            Set(timeline.GetComponent<VideoPlayer>(), "_togglePlayPauseButton", Child(line, "playButton", typeof(Image), typeof(Button)).GetComponent<Button>());
        }

        private static GameObject Stretch(GameObject child)
        {
            var rect = (RectTransform)child.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return child;
        }

        // The record button and what a recording switches: the aspect ratio view with its frame, the progress circle,
        // the generation panel, the input blocker; the encoder's warm-up on the recorder.
        private static void Recorder(GameObject canvas, GameObject map)
        {
            GameObject recorder = Child(canvas, "Recorder", typeof(RecorderController), typeof(FFmpegWarmupper), typeof(UIBlocker));
            var controller = recorder.GetComponent<RecorderController>();
            // Shown while a clip is open.
            GameObject top = Child(recorder, "RecordingTopPanel");
            Set(controller, "RecordingTopPanel", top);
            Set(controller, "recordButton", Child(top, "recordButton", typeof(Image), typeof(Button)).GetComponent<Button>());
            GameObject ratio = Child(top, "AspectRatio", typeof(AspectRatio.AspectRatioView));
            Set(controller, "aspectRatioView", ratio.GetComponent<AspectRatio.AspectRatioView>());
            GameObject frame = Child(ratio, "_panelsParent");
            foreach (string side in new[] { "Top", "Bottom", "Left", "Right" })
            {
                Child(frame, side, typeof(Image));
            }
            top.SetActive(false);
            GameObject progress = Child(recorder, "progressContainer");
            Set(controller, "progressCircle", Child(progress, "progressCircle", typeof(Image)).GetComponent<Image>());
            progress.SetActive(false);
            GameObject generation = Child(canvas, "RecordingGeneration", typeof(RecordingGeneration));
            GameObject panel = Child(generation, "recordingPanel", typeof(TextMeshProUGUI));
            panel.GetComponent<TextMeshProUGUI>().text = "Generating video";
            panel.SetActive(false);
            Set(controller, "recordingController", generation.GetComponent<RecordingGeneration>());
            Set(recorder.GetComponent<UIBlocker>(), "blockedGroup", canvas.AddComponent<CanvasGroup>());
            // The warm-up's capture starts disabled: an enabled CameraCapture records every frame.
            GameObject warmup = Child(recorder, "warmupCamera", typeof(Camera), typeof(CameraCapture));
            warmup.GetComponent<Camera>().enabled = false;
            warmup.GetComponent<CameraCapture>().enabled = false;
            Set(recorder.GetComponent<FFmpegWarmupper>(), "_warmupCamera", warmup.GetComponent<Camera>());
            Set(recorder.GetComponent<FFmpegWarmupper>(), "_warmupCapture", warmup.GetComponent<CameraCapture>());
            Set(controller, "recordingCanvas", canvas.GetComponent<Canvas>());
            Set(controller, "mainCamera", map.GetComponentInChildren<Camera>());
            CameraCapture world = map.transform.Find("ArcGISCamera/worldUiCamera").GetComponent<CameraCapture>();
            CameraCapture mapUi = map.transform.Find("ArcGISCamera/mapUiCamera").GetComponent<CameraCapture>();
            Set(controller, "_mainCameraCapture", world);
            Set(controller, "cameraCaptures", new[] { world, mapUi });
        }
    }
}
