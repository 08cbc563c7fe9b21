/*
 * Makes a one-point track at the clicked map point, named "Track", marked active, and uploads it
 * through the provider.
 */
using System.Collections.Generic;
using Enviroment;
using MVC.Models.Builders;

namespace MVC.Controllers.EntityFactory
{
    /// <summary>
    /// A new track that starts at the clicked point.
    /// </summary>
    public class TrackCreator : EntityCreator
    {
        private readonly TrackContextBuilder _builder = new();

        public TrackCreator(EntityUploadProvider provider) : base(provider)
        {
        }

        public override async void Execute(MapEnviroment enviroment)
        {
            if (enviroment.ArcGISPoint == null) return;

            var point = enviroment.ArcGISPoint;
            var table = new TrackTable { Name = "Track", IsActive = true };
            // The point's X goes to Longitude, Y to Latitude and Z to Altitude.
            var points = new List<PointTable> { new PointTable { Longitude = point.X, Latitude = point.Y, Altitude = point.Z } };
            await Provider.CreateEntities(new List<IEntityClipContext> { _builder.Build(table, points) });
        }
    }
}
