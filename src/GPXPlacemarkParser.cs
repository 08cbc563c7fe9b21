/*
 * Turns the GPX waypoint elements of a loaded XML document into pairs of placemark records. One
 * record holds the name, position, elevation and an optional symbol image URL; the other holds
 * fixed display settings. Finding the waypoint nodes falls back from the GPX 1.1 namespace to 1.0,
 * then to unprefixed paths, so documents with either schema or none still yield points. Each
 * waypoint is parsed on its own, so a malformed entry is logged and skipped without stopping the
 * rest.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Globalization;

public static class GPXPlacemarkParser
{
    public static List<(ObjectTable, PropertyObjectTable)> ParseWaypoints(XmlDocument doc)
    {
        var waypoints = new List<(ObjectTable, PropertyObjectTable)>();

        XmlNodeList wptNodes = null;
        XmlNamespaceManager nsmgrPlacemark = new XmlNamespaceManager(doc.NameTable);


        nsmgrPlacemark.AddNamespace("gpx", "http://www.topografix.com/GPX/1/1");
        // The "//" axis searches the whole document, so waypoints nested at any depth are found,
        // not just direct children of the root.
        wptNodes = doc.SelectNodes("//gpx:wpt", nsmgrPlacemark);


        if (wptNodes == null || wptNodes.Count == 0)
        {
            // A fresh manager maps "gpx" to the 1.0 namespace alone. The same manager is reused
            // below for child lookups, so child elements are searched in whichever GPX namespace
            // was tried last.
            nsmgrPlacemark = new XmlNamespaceManager(doc.NameTable);
            nsmgrPlacemark.AddNamespace("gpx", "http://www.topografix.com/GPX/1/0");
            wptNodes = doc.SelectNodes("//gpx:wpt", nsmgrPlacemark);
        }


        if (wptNodes == null || wptNodes.Count == 0)
        {
            wptNodes = doc.SelectNodes("//wpt");
        }


        if (wptNodes == null || wptNodes.Count == 0)
        {
            // GetElementsByTagName matches by qualified name, so this catches unprefixed wpt
            // elements that sit in a default namespace other than the two GPX ones.
            wptNodes = doc.GetElementsByTagName("wpt");
        }

        foreach (XmlNode wptNode in wptNodes)
        {
            try
            {

                // A missing lat or lon attribute throws here, and the catch turns that into a log
                // entry, so the waypoint is dropped rather than placed at 0,0. Invariant culture
                // makes "52.5" read as 52.5 whatever the system locale is.
                double lat = double.Parse(wptNode.Attributes["lat"].Value, CultureInfo.InvariantCulture);
                double lon = double.Parse(wptNode.Attributes["lon"].Value, CultureInfo.InvariantCulture);
                // Elevation stays 0 when the ele element is absent or empty.
                double ele = 0;

                XmlNode eleNode = null;
                if (nsmgrPlacemark != null)
                {
                    eleNode = wptNode.SelectSingleNode("gpx:ele", nsmgrPlacemark);
                }
                if (eleNode == null)
                {
                    eleNode = wptNode.SelectSingleNode("ele");
                }

                if (eleNode != null && !string.IsNullOrEmpty(eleNode.InnerText))
                {
                    ele = double.Parse(eleNode.InnerText, CultureInfo.InvariantCulture);
                }


                // The name is looked up unprefixed first and then in the GPX namespace; if both
                // are empty, the fixed label is used.
                string name = wptNode.SelectSingleNode("name")?.InnerText;
                if (string.IsNullOrEmpty(name) && nsmgrPlacemark != null)
                {
                    name = wptNode.SelectSingleNode("gpx:name", nsmgrPlacemark)?.InnerText;
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = "Waypoint";
                }


                string symbol = wptNode.SelectSingleNode("sym")?.InnerText;
                if (string.IsNullOrEmpty(symbol) && nsmgrPlacemark != null)
                {
                    symbol = wptNode.SelectSingleNode("gpx:sym", nsmgrPlacemark)?.InnerText;
                }
                // The symbol text is inserted into the URL as it is, so sym "Flag" gives a path
                // ending in "/symbols/Flag.png". A missing or empty symbol leaves ImageUrl null.
                string imageUrl = string.IsNullOrEmpty(symbol) ? null : $"https://your.domain/symbols/{symbol}.png";


                var objectTable = new ObjectTable
                {
                    Name = name,
                    ObjectType = ObjectType.Placemark,
                    Latitude = lat,
                    Longitude = lon,
                    Altitude = ele,
                    ImageUrl = imageUrl
                };

                // These display settings are constant for GPX waypoints, unlike KML placemarks,
                // whose sizes come from their styles.
                var propertyObjectTable = new PropertyObjectTable
                {
                    ImageSize = 1f,
                    NameSize = 1f,
                    Scale = 1f,
                    Opacity = 1f,
                    FacingToViewerFlag = true,
                    Autoscale = true
                };
                waypoints.Add((objectTable, propertyObjectTable));
            }
            catch (Exception ex)
            {
                Debug.LogError("Error parsing waypoint: " + ex.Message);
            }
        }
        return waypoints;
    }
}
