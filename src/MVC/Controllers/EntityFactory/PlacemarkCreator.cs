/*
 * Makes a placemark at the map point the menu was opened on. It builds the placemark, uploads it
 * through the provider, and only then opens the properties panel on it. The panel therefore shows
 * an entity the provider has already created.
 */
using System.Collections.Generic;
using Enviroment;
using MVC.EntityProperty;
using MVC.Models.Builders;

namespace MVC.Controllers.EntityFactory
{
    /// <summary>
    /// A placemark at the clicked point, saved and listed; its properties open with the name field
    /// focused.
    /// </summary>
    public class PlacemarkCreator : EntityCreator
    {
        private readonly PropPanelController _propPanelController;
        private readonly PlacemarkContextBuilder _builder = new();

        public PlacemarkCreator(EntityUploadProvider provider, PropPanelController propPanelController) : base(provider)
        {
            _propPanelController = propPanelController;
        }

        /// <summary>
        /// Async void, so the caller does not wait for the upload. Without a clicked map point
        /// nothing is built.
        /// </summary>
        public override async void Execute(MapEnviroment enviroment)
        {
            if (enviroment.ArcGISPoint == null) return;

            var placemark = await _builder.Build("New Point", enviroment.ArcGISPoint.ToGeoPoint());
            await Provider.CreateEntities(new List<IEntityClipContext> { placemark });
            _propPanelController.OpenPanelIfNeeded(placemark, focusNameField: true);
        }
    }
}
