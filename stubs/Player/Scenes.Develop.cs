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
using PeldarenGIS.Geointerface;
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
            // The capture starts disabled: an enabled CameraCapture records every frame.
            GameObject warmupper = Root("FFmpegWarmupper", typeof(FFmpegWarmupper));
            Child(warmupper, "_warmupCapture", typeof(CameraCapture)).GetComponent<CameraCapture>().enabled = false;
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
            Recorder(canvas, map);
            MessageBox(canvas);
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
                typeof(ArcGisObjectMovement2), typeof(PlaceMarkersVisibility), typeof(SceneObjectCMB));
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

        // The timeline under the map: the slider, its hover detector, the play button.
        private static void Timeline(GameObject canvas)
        {
            GameObject timeline = Child(canvas, "Timeline", typeof(TimelineCursorController), typeof(VideoPlayer));
            Child(timeline, "timeLine", typeof(TimelineHoverDetector));
        }

        // The record button and what a recording switches: the aspect ratio view, the progress circle.
        private static void Recorder(GameObject canvas, GameObject map)
        {
            GameObject recorder = Child(canvas, "Recorder", typeof(RecorderController));
            GameObject ratio = Child(recorder, "AspectRatio", typeof(AspectRatio.AspectRatioView));
            Set(recorder.GetComponent<RecorderController>(), "recordingCanvas", canvas.GetComponent<Canvas>());
            Set(recorder.GetComponent<RecorderController>(), "mainCamera", map.GetComponentInChildren<Camera>());
            CameraCapture world = map.transform.Find("ArcGISCamera/worldUiCamera").GetComponent<CameraCapture>();
            CameraCapture mapUi = map.transform.Find("ArcGISCamera/mapUiCamera").GetComponent<CameraCapture>();
            Set(recorder.GetComponent<RecorderController>(), "_mainCameraCapture", world);
            Set(recorder.GetComponent<RecorderController>(), "cameraCaptures", new[] { world, mapUi });
        }
    }
}
