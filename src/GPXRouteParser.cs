/*
 * Reads GPX tracks and, only when none of them yields points, GPX routes. Each one becomes a
 * RouteData holding its points, total path length and start-to-finish distance. The namespace
 * mapping is chosen as 1.1 or 1.0, and at each level (tracks, segments, points) the lookup falls
 * back to unprefixed paths, so partly namespaced files are still read. All segments of a track are
 * joined into one coordinate list. Points that fail to parse are logged and skipped, and tracks or
 * routes left with no points are dropped.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using System;

public static class GPXRouteParser
{
    public static List<RouteData> ParseRoutes(XmlDocument doc, string fileName)
    {
        var routes = new List<RouteData>();
        // Used as the name when a track or route has none of its own; for example,
        // "C:/trips/hike.gpx" gives "hike".
        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);

        var nsmgrTrack = new XmlNamespaceManager(doc.NameTable);
        nsmgrTrack.AddNamespace("gpx", "http://www.topografix.com/GPX/1/1");

        var trkNodes = doc.SelectNodes("//gpx:trk", nsmgrTrack);
        // The 1.0 mapping is chosen from the root element's namespace, not from an empty 1.1
        // result. nsmgrTrack keeps the chosen mapping for every later lookup in this method,
        // including routes.
        if (doc.DocumentElement?.NamespaceURI == "http://www.topografix.com/GPX/1/0")
        {
            nsmgrTrack = new XmlNamespaceManager(doc.NameTable);
            nsmgrTrack.AddNamespace("gpx", "http://www.topografix.com/GPX/1/0");
            trkNodes = doc.SelectNodes("//gpx:trk", nsmgrTrack);
        }
        if (trkNodes == null || trkNodes.Count == 0)
        {
            // An unprefixed XPath name only matches elements in no namespace, so this finds tracks
            // in files that declare no GPX namespace.
            trkNodes = doc.SelectNodes("//trk");
        }

        foreach (XmlNode trkNode in trkNodes)
        {
            // Names fall back in this order: namespaced name, unprefixed name, file name, then a
            // fixed label. The last applies only when the file name itself is empty.
            var routeName = trkNode.SelectSingleNode("gpx:name", nsmgrTrack)?.InnerText;
            if (string.IsNullOrEmpty(routeName))
            {
                routeName = trkNode.SelectSingleNode("name")?.InnerText;
            }
            if (string.IsNullOrEmpty(routeName))
            {
                routeName = fileNameWithoutExt;
            }
            if (string.IsNullOrEmpty(routeName))
            {
                routeName = "Unnamed Track";
            }


            var coordinates = new List<GeoPoint>();
            // Segments are not kept apart: points from all trkseg children go into one list in
            // document order.
            XmlNodeList segNodes = trkNode.SelectNodes("gpx:trkseg", nsmgrTrack);
            if (segNodes == null || segNodes.Count == 0)
            {
                segNodes = trkNode.SelectNodes("trkseg");
            }

            foreach (XmlNode segNode in segNodes)
            {
                XmlNodeList ptNodes = segNode.SelectNodes("gpx:trkpt", nsmgrTrack);
                if (ptNodes == null || ptNodes.Count == 0)
                {
                    ptNodes = segNode.SelectNodes("trkpt");
                }

                foreach (XmlNode ptNode in ptNodes)
                {
                    try
                    {
                        // A missing lat or lon throws and is caught below, so only that point is
                        // lost; of 100 points where one lacks lon, 99 are kept.
                        double lat = double.Parse(ptNode.Attributes["lat"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        double lon = double.Parse(ptNode.Attributes["lon"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        double ele = 0;

                        // If the namespaced ele exists but is empty, the unprefixed one is tried
                        // before elevation defaults to 0.
                        XmlNode eleNode = ptNode.SelectSingleNode("gpx:ele", nsmgrTrack);
                        if (eleNode == null || string.IsNullOrEmpty(eleNode.InnerText))
                        {
                            eleNode = ptNode.SelectSingleNode("ele");
                        }

                        if (eleNode != null && !string.IsNullOrEmpty(eleNode.InnerText))
                        {
                            ele = double.Parse(eleNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // GeoPoint is built with longitude first, then latitude, then elevation.
                        coordinates.Add(new GeoPoint(lon, lat, ele));
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Error parsing track point: " + ex.Message);
                    }
                }
            }

            // A track with no usable points produces no RouteData, so the list holds no empty
            // routes.
            if (coordinates.Count > 0)
            {
                // Both distances are computed once here from the joined list and stored in the
                // RouteData.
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

        // Routes (rte) are read only when no track yielded a RouteData, so a file that has both
        // keeps its tracks and ignores its routes.
        if (routes.Count > 0)
            return routes;


        // Reuses nsmgrTrack, so the rte search uses whichever GPX version was chosen for tracks.
        var rteNodes = doc.SelectNodes("//gpx:rte", nsmgrTrack);
        if (rteNodes == null || rteNodes.Count == 0)
        {
            rteNodes = doc.SelectNodes("//rte");
        }

        foreach (XmlNode rteNode in rteNodes)
        {
            var routeName = rteNode.SelectSingleNode("gpx:name", nsmgrTrack)?.InnerText;
            if (string.IsNullOrEmpty(routeName))
            {
                routeName = rteNode.SelectSingleNode("name")?.InnerText;
            }
            if (string.IsNullOrEmpty(routeName))
            {
                routeName = fileNameWithoutExt;
            }
            if (string.IsNullOrEmpty(routeName))
            {
                routeName = "Unnamed Route";
            }

            var coordinates = new List<GeoPoint>();
            XmlNodeList ptNodes = rteNode.SelectNodes("gpx:rtept", nsmgrTrack);
            if (ptNodes == null || ptNodes.Count == 0)
            {
                ptNodes = rteNode.SelectNodes("rtept");
            }

            // Route points follow the same rules as track points: invariant-culture numbers,
            // elevation falling back to 0, and a failed point logged and skipped.
            foreach (XmlNode ptNode in ptNodes)
            {
                try
                {
                    double lat = double.Parse(ptNode.Attributes["lat"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    double lon = double.Parse(ptNode.Attributes["lon"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    double ele = 0;

                    XmlNode eleNode = ptNode.SelectSingleNode("gpx:ele", nsmgrTrack);
                    if (eleNode == null || string.IsNullOrEmpty(eleNode.InnerText))
                    {
                        eleNode = ptNode.SelectSingleNode("ele");
                    }

                    if (eleNode != null && !string.IsNullOrEmpty(eleNode.InnerText))
                    {
                        ele = double.Parse(eleNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    coordinates.Add(new GeoPoint(lon, lat, ele));
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error parsing route point: " + ex.Message);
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

        // Empty when the document has neither usable tracks nor usable routes; never null.
        return routes;
    }
}
