/*
 * Drives an object browser panel through messages from Dispatcher.Default, all subscribed in the
 * constructor. An open message shows the panel in either new-object or replace mode, a selection
 * message keeps one selected item id, and a close message clears it and hides the panel. Applying
 * builds a placemark or 3D entity context at the last clicked map point, or at the replaced
 * object's coordinate with its tables migrated. It then uploads the context, deletes the replaced
 * one and closes the panel. InitAsync must run before these messages arrive, because every handler
 * but the map-click one uses the view it sets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using MVC.Models.Builders;
using MVC.View.Explorer.ContextMenu;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.DTO;
using ObjectsBrowser.Scripts.Messages;
using ObjectsBrowser.Scripts.View;
using Shared;
using UnityEngine;

namespace ObjectsBrowser.Scripts.Controller
{
    public class ObjectsBrowserController
    {
        private ObjectBrowserView _objectBrowserView;
        /// <summary>
        /// Key into CategoryItemsCache.CategoryItems for the highlighted item; null or empty means
        /// nothing is selected.
        /// </summary>
        private string _selectedItemId;
        private EntityUploadProvider _entityUploadProvider;
        private Object3DContextBuilder _3DcontextBuilder;
        private PlacemarkContextBuilder _placemarkContextBuilder;
        private ArcGISLocationComponent _cameraLocation;
        /// <summary>
        /// Overwritten by every map click and used as the placement point for new objects.
        /// </summary>
        private ArcGISPoint _clickedOnMapPoint;
        public Vector3 _posStash;
        private IEntityClipContext _replacableObjectContext;
        /// <summary>
        /// Set together with _replacableObjectContext on each open, so the two always describe the
        /// same mode.
        /// </summary>
        private bool _isReplacing;

        public async Task InitAsync(
            ObjectBrowserView objectBrowserView,
            EntityUploadProvider provider,
            ArcGISLocationComponent cameraLocation)
        {
            this._objectBrowserView    = objectBrowserView;
            _entityUploadProvider      = provider;
            _cameraLocation            = cameraLocation;
            _3DcontextBuilder          = new Object3DContextBuilder();
            _placemarkContextBuilder   = new PlacemarkContextBuilder();
            
            var builder = new BrowserBuilder(
                _objectBrowserView.contentRect,
                _objectBrowserView.filterInput,
                _objectBrowserView.itemPrefab, 
                _objectBrowserView.categoryNameViewPrefab);
            
            // The content stays hidden until BuildAsync completes; if the build throws,
            // ShowContent is never reached.
            _objectBrowserView.HideContent();
            await builder.BuildAsync();
            _objectBrowserView.ShowContent();
        }

        public ObjectsBrowserController()
        {
            Dispatcher.Default.Sub<Open3DBrowserMsg>(TryOpen3DBrowser);

            Dispatcher.Default.Sub<ObjectSelectedMsg>(OnObjectSelected);
            Dispatcher.Default.Sub<ApplyObjectMsg>(OnApplyObject);
            Dispatcher.Default.Sub<Close3DBrowserMsg>(OnClose3DBrowser);
            //запоминаем куда кликнули
            Dispatcher.Default.Sub<ClickedOnMapMsg>(OnClickedOnMap);
        }


        private void OnClickedOnMap(ClickedOnMapMsg obj)
        {
            _clickedOnMapPoint = obj.Point;
        }

        private void OnClose3DBrowser(Close3DBrowserMsg obj)
        {
            UnSelect(_selectedItemId);
            _objectBrowserView.Hide();
        }

        /// <summary>
        /// Needs a selected item. The item's cached type picks the builder, the mode picks the
        /// coordinate, and the resulting context is uploaded before the panel closes.
        /// </summary>
        private async void OnApplyObject(ApplyObjectMsg obj)
        {
            GeoPoint geoPoint = default;
            PropertyObjectTable oldPropsTable = default;
            if (string.IsNullOrWhiteSpace(_selectedItemId))
            {
                Debug.LogError("Не выбран объект для добавления");
                return;
            }
            //если прошло по старту, то у нас есть вьюшка с типом
            ObjectTypeDTO type;
            // Ids missing from the cache fall back to Object2D, so an uncached id is built as a
            // placemark.
            if (CategoryItemsCache.CategoryItems.TryGetValue(_selectedItemId, out var itemView))
            {
                type = itemView.ItemType;
            }
            else
            {
                type = ObjectTypeDTO.Object2D; 
            }            
            
            // The coordinate and property table come from the replaced context. If it is neither
            // an ObjectContext nor a PlacemarkContext, both stay at their defaults.
            if (_isReplacing)
            {
                var objectContext = _replacableObjectContext as ObjectContext;
                if (objectContext != null)
                {
                    geoPoint = objectContext.GetCoordinate();
                    oldPropsTable = objectContext.PropertyObjectTable;
                }
                
                var placemarkContext = _replacableObjectContext as PlacemarkContext;
                if (placemarkContext != null)
                {
                    geoPoint = placemarkContext.GetCoordinate();
                    oldPropsTable = placemarkContext.PropertyObjectTable;
                }
            }
            else
            {
                geoPoint = _clickedOnMapPoint.ToGeoPoint();
            }

            IEntityClipContext context = null;
            // The type chooses the builder and the ObjectType stamped on its table; any other enum
            // value throws before anything is uploaded.
            switch (type)
            {
                case ObjectTypeDTO.Object2D:
                    context = await _placemarkContextBuilder.Build("Placemark", geoPoint, 0, 0, null, null, 1f, 1f, _selectedItemId);
                    ((ObjectTable)context.Table).ObjectType = ObjectType.Placemark;
                    break;
                case ObjectTypeDTO.Object3D:
                    context = await _3DcontextBuilder.Build("", _selectedItemId, geoPoint, 0, 0);
                    ((ObjectTable)context.Table).ObjectType = ObjectType.Object3D;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (_isReplacing)
            {
                // PrefabId is assigned after the migration, so it always ends as the newly
                // selected item id.
                context.MigrateTable((ObjectTable)_replacableObjectContext.Table);
                context.MigratePropertiesTable(oldPropsTable);
                ((ObjectTable)context.Table).PrefabId = _selectedItemId;
            }

            // Deletion waits for creation to finish; if creation throws, the delete, unselect and
            // hide steps are all skipped.
            await _entityUploadProvider.CreateEntities(new List<IEntityClipContext> { context }, false);
            await _entityUploadProvider.DeleteEntity(_replacableObjectContext);

            UnSelect(_selectedItemId);
            _objectBrowserView.Hide();
        }

        private async void OnObjectSelected(ObjectSelectedMsg obj)
        {
            UnSelect(_selectedItemId);
            Select(obj.Id);
        }

        /// <summary>
        /// Clears whatever _selectedItemId holds and disables the select button; it does nothing
        /// when nothing is selected.
        /// </summary>
        private void UnSelect(string itemId)
        {
            if (!string.IsNullOrEmpty(_selectedItemId))
            {
                CategoryItemsCache.CategoryItems[_selectedItemId].UnSelect();
                _objectBrowserView.SetSelectButtonActive(false);
                _selectedItemId = null;
            }
        }

        /// <summary>
        /// Selecting stores the id first, because the cache lookup and the Select call below both
        /// read _selectedItemId.
        /// </summary>
        private void Select(string itemId)
        {
            _selectedItemId = itemId;
            CategoryItemsCache.CategoryItems[_selectedItemId].Select();
            _objectBrowserView.SetSelectButtonActive(true);
        }
       

        private void TryOpen3DBrowser(Open3DBrowserMsg obj)
        {
            // Operators open the browser at once; other users see an info box first and get the
            // browser only through its Continue callback.
            if (UserHolder.UserInfo.IsOperator)
                OnOpen3DBrowserMsg(obj);
            else
            {
                MessageBoxService.Instance.Show(new SystemMsgRequest(
                    "The 3D objects section is under development. You can test it, but we're still working...",
                    MessageType.Info).Continue(() =>
                {
                    OnOpen3DBrowserMsg(obj);
                }));
            }
        }

        private void OnOpen3DBrowserMsg(Open3DBrowserMsg obj)
        {
            // An existing object's message switches to replace mode with its context; a new-object
            // message clears any earlier replacement target.
            if (!obj.NewObject)
            {
                _isReplacing = true;
                _replacableObjectContext = obj.Context;
            }
            else
            {
                _isReplacing = false;
                _replacableObjectContext = null;
            }
            _objectBrowserView.Show();
            _posStash = new Vector3(obj.X, obj.Y, obj.Z);
        }
    }
}
