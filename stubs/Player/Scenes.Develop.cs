// Stand-in for the Unity player: the main window's scene.
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using FFmpegOut;
using MVC;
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
            Root("UiBootstrap", typeof(UiBootstrap));
            EventSystem();
            GameObject map = Map();
            GameObject volume = Root("Sky and Fog Volume", typeof(Volume), typeof(HdrpSkyRuntimeSwitch));
            Set(volume.GetComponent<HdrpSkyRuntimeSwitch>(), "volume", volume.GetComponent<Volume>());
            // The capture starts disabled: an enabled CameraCapture records every frame.
            GameObject warmupper = Root("FFmpegWarmupper", typeof(FFmpegWarmupper));
            Child(warmupper, "_warmupCapture", typeof(CameraCapture)).GetComponent<CameraCapture>().enabled = false;

            GameObject canvas = Canvas();
            GameObject explorer = Child(canvas, "Explorer", typeof(CanvasGroup));
            explorer.tag = "Explorer";
            explorer.layer = LayerMask.NameToLayer("ExplorerPanel");
            Set(canvas.AddComponent<UIController>(), "explorerPanel", explorer.GetComponent<CanvasGroup>());
            Set(explorer.AddComponent<HorizontalPanelController>(), "panel", explorer.GetComponent<RectTransform>());
            Child(canvas, "UIScale", typeof(UIScaleManager), typeof(UIScaleController));
            GameObject switcher = Child(canvas, "MapLayerSwitcher", typeof(MapLayerSwitcher));
            Set(switcher.GetComponent<MapLayerSwitcher>(), "_mapComponent", map.GetComponent<ArcGISMapComponent>());
            GameObject watermarks = Child(canvas, "Watermarks", typeof(WatermarkController));
            Child(watermarks, "Watermark", typeof(Image)).tag = "Watermark";
            MessageBox(canvas);
        }

        // The map as the SDK's sample scenes have it: the map object (with its HPRoot) on layer Default, and below it
        // the camera tagged MainCamera, placed by its location component looking straight down on the whole globe.
        private static GameObject Map()
        {
            GameObject map = Root("ArcGISMap", typeof(HPRoot), typeof(ArcGISMapComponent), typeof(API.ArcGISMapService));
            GameObject camera = Child(map, "ArcGISCamera", typeof(Camera), typeof(HDAdditionalCameraData), typeof(ArcGISCameraComponent),
                typeof(ArcGISLocationComponent), typeof(ArcGISCameraControllerComponent), typeof(ClippingPlanesController), typeof(SkyColorController));
            camera.tag = "MainCamera";
            var location = camera.GetComponent<ArcGISLocationComponent>();
            location.Position = new ArcGISPoint(0, 30, 10_000_000, ArcGISSpatialReference.WGS84());
            location.Rotation = new ArcGISRotation(0, 0, 0);
            Set(camera.GetComponent<SkyColorController>(), "arGISLocation", location);
            return map;
        }
    }
}
