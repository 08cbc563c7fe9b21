/*
 * Builds RouteData from KML geometry in three tiers: gx:Track elements first, then LineString,
 * then LinearRing. Each later tier is read only when the earlier ones produced no route. Each
 * geometry takes its name from the nearest enclosing Placemark, falling back to the file name, and
 * gets its total length and start-to-finish distance from WayDiagnostics. Number parsing here is
 * not wrapped in try/catch, so a malformed coordinate throws out of ParseRoutes to the caller.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;

public static class RouteParser
{
    public static List<RouteData> ParseRoutes(XmlDocument doc, XmlNamespaceManager nsmgr, string fileName)
    {
        var routes = new List<RouteData>();
        var fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(fileName);

        // GX:Track
        var gxTracks = doc.SelectNodes("//gx:Track", nsmgr);
        foreach (XmlNode trackNode in gxTracks)
        {
            // Only an altitudeMode of "absolute" (in any case, after trimming) marks a track as
            // Air; any other value, or no value, leaves it Ground.
            RouteType type = RouteType.Ground;
            var altMode = trackNode.SelectSingleNode("kml:altitudeMode", nsmgr);
            if (altMode != null)
            {
                string altModeText = altMode.InnerText.Trim().ToLowerInvariant();
                if (altModeText == "absolute")
                {
                    type = RouteType.Air;
                }
            }

            var routeName = fileNameWithoutExt;
            XmlNode placemarkParent = trackNode.ParentNode;
            // Walks up the ancestors to the first Placemark, matched by qualified or local name,
            // so tracks nested deeper inside a Placemark still take its name. If no Placemark is
            // found, the file name stays.
            while (placemarkParent != null && placemarkParent.Name != "Placemark" && placemarkParent.LocalName != "Placemark")
            {
                placemarkParent = placemarkParent.ParentNode;
            }
            if (placemarkParent != null)
            {
                var placemarkName = placemarkParent.SelectSingleNode("kml:name", nsmgr);
                if (placemarkName != null && !string.IsNullOrWhiteSpace(placemarkName.InnerText))
                {
                    routeName = placemarkName.InnerText.Trim();
                }
            }

            var coordNodes = trackNode.SelectNodes("gx:coord", nsmgr);
            var coordinates = new List<GeoPoint>();
            foreach (XmlNode coordNode in coordNodes)
            {
                // gx:coord holds "lon lat alt" separated by spaces; "37.6 55.7 150" gives lon
                // 37.6, lat 55.7 and alt 150. Entries with fewer than three parts are skipped.
                var parts = coordNode.InnerText.Trim().Split(' ');
                if (parts.Length >= 3)
                {
                    double lat = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    double lon = double.Parse(parts[0], CultureInfo.InvariantCulture);
                    double alt = double.Parse(parts[2], CultureInfo.InvariantCulture);
                    coordinates.Add(new GeoPoint(lon, lat, alt));
                }
            }

            // A track with no valid coord entries adds nothing.
            if (coordinates.Count > 0)
            {
                var distance = WayDiagnostics.GetTotalWayLenght(coordinates);
                var distanceStartFinish = WayDiagnostics.GetDistanceFromStartToEnd(coordinates);
                routes.Add(new RouteData(
                    routeName,
                   type,
                    coordinates,
                    distance,
                    distanceStartFinish));
            }
        }

        // If any gx:Track produced a route, the method returns here, so LineStrings in the same
        // file are not read, even in other Placemarks.
        if (routes.Count > 0)
            return routes;

        // KML:Linestring
        var lineStrings = doc.SelectNodes("//kml:LineString", nsmgr);
        foreach (XmlNode lineStringNode in lineStrings)
        {
            var routeName = fileNameWithoutExt;
            XmlNode placemarkParent = lineStringNode.ParentNode;
            while (placemarkParent != null && placemarkParent.Name != "Placemark" && placemarkParent.LocalName != "Placemark")
            {
                placemarkParent = placemarkParent.ParentNode;
            }
            if (placemarkParent != null)
            {
                var placemarkName = placemarkParent.SelectSingleNode("kml:name", nsmgr);
                if (placemarkName != null && !string.IsNullOrWhiteSpace(placemarkName.InnerText))
                {
                    routeName = placemarkName.InnerText.Trim();
                }
            }

            var coordinatesNode = lineStringNode.SelectSingleNode("kml:coordinates", nsmgr);
            var coordinates = new List<GeoPoint>();

            if (coordinatesNode != null)
            {
                // Tuples are split on spaces and line breaks with empty entries removed, then each
                // tuple is split on commas.
                var coordsArray = coordinatesNode.InnerText.Trim().Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var coordStr in coordsArray)
                {
                    var parts = coordStr.Split(',');
                    if (parts.Length >= 2)
                    {
                        double lat = double.Parse(parts[1], CultureInfo.InvariantCulture);
                        double lon = double.Parse(parts[0], CultureInfo.InvariantCulture);
                        // Altitude is read only when a tuple has exactly three parts;
                        // "37.6,55.7,120 37.7,55.8" gives two points, at altitudes 120 and 0.
                        double alt = (parts.Length == 3) ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 0;
                        coordinates.Add(new GeoPoint(lon, lat, alt));
                    }
                }
            }

            if (coordinates.Count > 0)
            {
                var distance = WayDiagnostics.GetTotalWayLenght(coordinates);
                var distanceStartFinish = WayDiagnostics.GetDistanceFromStartToEnd(coordinates);
                // LineStrings are always Ground; their altitudeMode is not read.
                routes.Add(new RouteData(
                    routeName,
                    RouteType.Ground,
                    coordinates,
                    distance,
                    distanceStartFinish));
            }
        }

        // LinearRings are used only when the file yielded no tracks or line strings.
        if (routes.Count > 0)
            return routes;


        // LinearRing
        var linearRings = doc.SelectNodes("//kml:LinearRing", nsmgr);
        foreach (XmlNode linearRingNode in linearRings)
        {
            var routeName = fileNameWithoutExt;
            XmlNode placemarkParent = linearRingNode.ParentNode;
            while (placemarkParent != null && placemarkParent.Name != "Placemark" && placemarkParent.LocalName != "Placemark")
            {
                placemarkParent = placemarkParent.ParentNode;
            }
            if (placemarkParent != null)
            {
                var placemarkName = placemarkParent.SelectSingleNode("kml:name", nsmgr);
                if (placemarkName != null && !string.IsNullOrWhiteSpace(placemarkName.InnerText))
                {
                    routeName = placemarkName.InnerText.Trim();
                }
            }

            var coordinatesNode = linearRingNode.SelectSingleNode("kml:coordinates", nsmgr);
            var coordinates = new List<GeoPoint>();

            if (coordinatesNode != null)
            {
                // Every tuple is kept as written, so when a ring repeats its first tuple at the
                // end, the list ends where it starts.
                var coordsArray = coordinatesNode.InnerText.Trim().Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var coordStr in coordsArray)
                {
                    var parts = coordStr.Split(',');
                    if (parts.Length >= 2)
                    {
                        double lat = double.Parse(parts[1], CultureInfo.InvariantCulture);
                        double lon = double.Parse(parts[0], CultureInfo.InvariantCulture);
                        double alt = (parts.Length == 3) ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 0;
                        coordinates.Add(new GeoPoint(lon, lat, alt));
                    }
                }
            }

            if (coordinates.Count > 0)
            {
                var distance = WayDiagnostics.GetTotalWayLenght(coordinates);
                var distanceStartFinish = WayDiagnostics.GetDistanceFromStartToEnd(coordinates);
                routes.Add(new RouteData(
                    routeName,
                    RouteType.Ground,
                    coordinates,
                    distance,
                    distanceStartFinish));
            }
        }
        // Empty when no tier produced a route; never null.
        return routes;
    }
}
