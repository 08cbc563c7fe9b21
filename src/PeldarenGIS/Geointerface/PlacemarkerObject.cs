/*
 * Placemark scene objects with a UI label, an icon and a cursor-style selection effect. Init
 * builds the style controller from the serialized component bundle and reads the coordinate from
 * the ArcGIS location component on the same object. RefreshStyle writes the placemark's table name
 * into the label state before the base class pushes the state to the controller.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldarenGIS.Geointerface
{
    /// <summary>
    /// Inspector-assigned UI parts of a placemark; the whole bundle is handed to
    /// PlacemarkStyleController.
    /// </summary>
    [System.Serializable]
    public class PlacemarkComonents
    {
        public Canvas Canvas;
        public CanvasGroup CanvasGroupPanel;
        public GameObject LableBackground;
        public Mask MaskWrapper;
        public Mask MaskText;
        public Image Icon;

        public TextMeshProUGUI Lable;
        public RectTransform LableTransform;
        public VerticalLayoutGroup VerticalGroup;

        internal string RootLable;

        public CustomColliderHelper CustomColliderHelper;
        public BoxCollider ColliderHelper;

        public Sprite SelectedSprite;
        public Sprite PropertySprite;
    }

    public class PlacemarkerObject : SelectableObject, IPointerClickHandler, IDraggable
    {
        [SerializeField] internal PlacemarkComonents Comonents;
        [SerializeField] private GameObject cursorPrefab;
        public override GeoPoint Coordinate { get; set; }
        public override StyleState StyleState => _styleState;
        public override IObjectStyleUpdatable ObjectStyle => _styleController;
        private PlacemarkStyleController _styleController;
        private PlacemarkStyleState _styleState = new PlacemarkStyleState();

        public override void Init(IEntityContext context)
        {
            _styleController = new PlacemarkStyleController(Comonents);
            // Requires an ArcGISLocationComponent on this object before Init, because X, Y and Z
            // are copied from its position.
            ArcGISPoint point = GetComponent<ArcGISLocationComponent>().Position;
            Coordinate = new GeoPoint
            (
                point.X,
                point.Y,
                point.Z
            );

            // The cursor effect is created under this object's parent, not under the object
            // itself.
            SelectionEffect = new CursorEffect(
                cursorPrefab,
                transform.parent,
                Comonents.SelectedSprite,
                Comonents.PropertySprite);

            // The base Init runs last, because its RefreshStyle needs the style controller created
            // above.
            base.Init(context);
        }

        public override void RefreshStyle()
        {
            // The label changes only for placemark contexts; other contexts keep the previous
            // label.
            if (Context is PlacemarkContext placemark) {
                _styleState.Lable = placemark.Table.Name;
            }

            base.RefreshStyle();
        }
    }
}
