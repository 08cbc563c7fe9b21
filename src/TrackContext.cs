using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;

/// <summary>
/// A track of an event: its row and its points in order.
/// </summary>
public class TrackContext : IEntityClipContext
{
    public TrackTable Table { get; }
    IEntityTable IEntityContext.Table => Table;
    public List<PointTable> Points { get; }
    /// <summary>
    /// The points as universe positions, in order; worked out once, when first asked (the points have their
    /// altitudes by then).
    /// </summary>
    public List<double3> WorldPositions => _worldPositions ??= Points.Select(p => new GeoPoint(p.Longitude, p.Latitude, p.Altitude).ConvertGeographicToWorld()).ToList();

    private List<double3> _worldPositions;

    public bool IsVisible { get; set; } = true;
    public bool IsPrivate { get; set; }
    public bool IsClipOwner { get; set; }
    /// <summary>
    /// Whether the clip follows this track; starts as the track's own IsActive.
    /// </summary>
    public bool IsActiveInClip { get; set; }

    public TrackContext(TrackTable table, List<PointTable> points)
    {
        Table = table;
        Points = points ?? new List<PointTable>();
        IsActiveInClip = table.IsActive;
    }

    /// <summary>
    /// The centre of the points' extent. Altitude is a height from which the whole track is seen:
    /// the highest point plus the length of the extent's diagonal.
    /// </summary>
    public GeoPoint GetCoordinate()
    {
        if (Points.Count == 0) return default;

        double minLon = double.MaxValue, maxLon = double.MinValue;
        double minLat = double.MaxValue, maxLat = double.MinValue;
        double maxAlt = double.MinValue;
        foreach (var p in Points)
        {
            minLon = Math.Min(minLon, p.Longitude);
            maxLon = Math.Max(maxLon, p.Longitude);
            minLat = Math.Min(minLat, p.Latitude);
            maxLat = Math.Max(maxLat, p.Latitude);
            maxAlt = Math.Max(maxAlt, p.Altitude);
        }

        double extent = ArcGISHelper.GetDistanceByGeo(minLat, minLon, maxLat, maxLon);
        return new GeoPoint((minLon + maxLon) / 2, (minLat + maxLat) / 2, maxAlt + extent);
    }

    /// <summary>
    /// A track has no object row: only what every entity row has (event, order, name) is taken.
    /// </summary>
    void IEntityClipContext.MigrateTable(ObjectTable from)
    {
        if (from == null) return;
        Table.EventTableId = from.EventTableId;
        Table.Order = from.Order;
        Table.Name = from.Name;
    }

    /// <summary>
    /// A track keeps no property table, so there is nothing to take over.
    /// </summary>
    void IEntityClipContext.MigratePropertiesTable(PropertyObjectTable from)
    {
    }
}
