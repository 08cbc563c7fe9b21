/*
 * Wraps a track row and its points in a TrackContext, adding nothing.
 */
using System.Collections.Generic;

namespace MVC.Models.Builders
{
    public class TrackContextBuilder
    {
        public TrackContext Build(TrackTable table, List<PointTable> points) => new TrackContext(table, points);
    }
}
