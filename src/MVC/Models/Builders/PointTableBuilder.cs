using System.Collections.Generic;
using System.Linq;

namespace MVC.Models.Builders
{
    public class PointTableBuilder
    {
        /// <summary>
        /// New, unsaved copies of the points (Id and TrackTableId 0), in the same order.
        /// </summary>
        public List<PointTable> Build(IEnumerable<PointTable> points) => points.Select(p => new PointTable
        {
            Order = p.Order,
            Latitude = p.Latitude,
            Longitude = p.Longitude,
            Altitude = p.Altitude
        }).ToList();
    }
}
