using Esri.GameEngine.Geometry;

namespace MVC.View.Explorer.ContextMenu
{
    /// <summary>
    /// Published when a context menu opens over the map: the geographic point under the click.
    /// </summary>
    public class ClickedOnMapMsg
    {
        public ArcGISPoint Point { get; }

        public ClickedOnMapMsg(ArcGISPoint point)
        {
            Point = point;
        }
    }
}
