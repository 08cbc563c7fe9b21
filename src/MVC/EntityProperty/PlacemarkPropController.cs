/*
 * Acts as the property source for placemarks. Given a context, it finds the placemark's scene
 * object, builds a controller around its location, scale and levitation components, and pushes the
 * property table's size, height, levitation and label style onto the object. SetEntityContext must
 * run before any property or name change, since UpdateSceneObjectProperties relies on the
 * controller and components it stores. Each change reported by the properties view reapplies the
 * whole table and then raises OnChanged. The label takes one of two looks: a width-fitted
 * background badge with a length cap, or outlined text below an optional icon.
 */
using System;
using UnityEngine;
using MVC.EntityProperty.Object3D.Properties;
using Esri.ArcGISMapsSDK.Components;
using PeldarenGIS.Geointerface;

namespace MVC.EntityProperty
{
    public class PlacemarkPropController : IPropertySource
    {
        /// <summary>
        /// Longest label kept while Beldashka is on; longer names are cut to this many characters.
        /// </summary>
        private const int MaxBeldashkaCharacters = 20;
        /// <summary>
        /// The badge width grows linearly from this base for one character, adding
        /// BeldashkaCharWidth per extra character. Five characters give 187.5 + 4 × 37.5 = 337.5,
        /// and the 20-character cap gives 900.
        /// </summary>
        private const float BeldashkaBaseWidth = 187.5f;
        private const float BeldashkaCharWidth = 37.5f;
        /// <summary>
        /// Without the badge, the text sits this many of its own heights below its anchor; a text
        /// 50 units high gets y = -70.
        /// </summary>
        private const float TextOffsetMultiplier = 1.4f;

        private PlacemarkContext _currentPlacemarkContext;
        private readonly PropertiesView _view;
        /// <summary>
        /// Looked up by type once in the constructor and reused for every context.
        /// </summary>
        private SceneEntitiesController _entitiesController;

        private GameObject _currentObject;
        private ArcGISLocationComponent _objectLocationComponent;

        private PlacemarkComonents _placemarkComonents; // Компоненты плейсмарка
        private ArcGisObjectController _objectController;
        public event Action<IEntityContext> OnChanged;
        /// <summary>
        /// Must be set before SetEntityContext, which passes it to the scene object lookup.
        /// </summary>
        public int EventId { get; set; }
        public PlacemarkPropController(PropertiesView view)
        {
            _view = view;
            // Every property edit in the view comes back through OnPropertyChanged.
            _view.PropertyChanged += OnPropertyChanged;
            _entitiesController = GameObject.FindAnyObjectByType<SceneEntitiesController>();
        }

        public void OnNameChanged()
        {
            UpdateSceneObjectProperties();
        }

        public void SetEntityContext(IEntityContext context)
        {
            // The cast throws InvalidCastException for any other context type, so only placemark
            // contexts may be passed here.
            _currentPlacemarkContext = (PlacemarkContext)context;

            _currentObject = _entitiesController.GetObjectById(EventId, _currentPlacemarkContext.Table.Id, context.GetType());

            // With no scene object, the method stops before touching the view or the scene.
            if (_currentObject == null)
                return;

            _objectLocationComponent = _currentObject.GetComponent<ArcGISLocationComponent>();

            // The object must carry a PlacemarkerObject; otherwise reading Comonents throws.
            _placemarkComonents = _currentObject.GetComponent<PlacemarkerObject>().Comonents;
            var sceneObjectScaleController = _currentObject.GetComponent<SceneObjectScaleController>();
            var levitation = _currentObject.GetComponent<ArcGisObjectLevitation>();

            _objectController = new ArcGisObjectController(_objectLocationComponent, sceneObjectScaleController, levitation);

            // The height is seeded from the scene first, so the view shows it and the update that
            // follows applies it instead of zero.
            SyncSceneToTable();
            _view.Init(_currentPlacemarkContext);
            UpdateSceneObjectProperties();
        }

        private void SyncSceneToTable()
        {
            var table = _currentPlacemarkContext.PropertyObjectTable;

            // Only a table with no height yet takes the builder's offset; a saved height stays.
            if (_objectLocationComponent != null && table != null && table.Height == 0)
            {
                table.Height = (float)_objectLocationComponent.SurfacePlacementOffset;
            }
        }

        /// <summary>
        /// The scene is updated before OnChanged fires, so listeners already see it matching the
        /// table.
        /// </summary>
        private void OnPropertyChanged()
        {
            UpdateSceneObjectProperties();
            OnChanged?.Invoke(_currentPlacemarkContext);
        }

        /// <summary>
        /// Applies every table value each time rather than only the changed one; a missing property
        /// table leaves the scene untouched.
        /// </summary>
        private void UpdateSceneObjectProperties()
        {
            var table = _currentPlacemarkContext.PropertyObjectTable;

            if (table == null)
                return;

            _objectController.SetObjectSize(table.ObjectSize);
            _objectController.SetRelativeGroundOffset(table.Height);
            _objectController.LaunchLevitation(table.LevitationEnabled, table.LevitationFrequency, table.LevitationAmplitude);

            // Badge look: the icon mask is hidden, the background is shown, the text is
            // single-line and centred on the anchor, the outline is removed and the face is
            // thinned.
            if (table.Beldashka)
            {
                _placemarkComonents.MaskWrapper.gameObject.SetActive(false);
                _placemarkComonents.LableBackground.SetActive(true);
                _placemarkComonents.Lable.enableWordWrapping = false;
                _placemarkComonents.MaskText.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                // The label's current text is read back and truncated before being written again,
                // so a 25-character name keeps its first 20.
                string nameText = _placemarkComonents.Lable.text;
                if (nameText.Length > MVC.EntityProperty.PlacemarkPropController.MaxBeldashkaCharacters)
                    nameText = nameText.Substring(0, MVC.EntityProperty.PlacemarkPropController.MaxBeldashkaCharacters);

                RectTransform rect = _placemarkComonents.LableTransform;
                float width = MVC.EntityProperty.PlacemarkPropController.BeldashkaBaseWidth + ((nameText.Length - 1) * MVC.EntityProperty.PlacemarkPropController.BeldashkaCharWidth);
                rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
                _placemarkComonents.Lable.fontMaterial.SetFloat("_OutlineWidth", 0f);
                _placemarkComonents.Lable.fontMaterial.SetFloat("_FaceDilate", -0.14f);
                _placemarkComonents.Lable.text = nameText;
            }
            else
            {
                // The icon area shows only when the table asks for it and a sprite is actually
                // assigned.
                bool isIconOn = table.IsIconOn && _placemarkComonents.Icon.sprite != null;
                _placemarkComonents.MaskWrapper.gameObject.SetActive(isIconOn);
                _placemarkComonents.LableBackground.SetActive(false);

                RectTransform rectTransform = _placemarkComonents.MaskText.GetComponent<RectTransform>();
                float offsetY = -rectTransform.rect.height * MVC.EntityProperty.PlacemarkPropController.TextOffsetMultiplier;

                rectTransform.anchoredPosition = new Vector2(0f, offsetY);
                // These outline and dilate values undo the badge settings above whenever the flag
                // is off.
                _placemarkComonents.Lable.fontMaterial.SetFloat("_OutlineWidth", 0.35f);
                _placemarkComonents.Lable.fontMaterial.SetFloat("_FaceDilate", 0.28f);
            }
        }
    }
}
