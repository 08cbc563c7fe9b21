/*
 * Extracts KML Placemarks with point geometry into pairs of records. One record holds the name,
 * position, icon URL and downloaded icon bytes; the other holds display sizes taken from the
 * placemark's style. For each placemark, the code cleans up the name, looks up the style through
 * StyleApplier, downloads the icon synchronously and parses the coordinates. A placemark without a
 * readable longitude and latitude is skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;
using System.Net;
using System.IO;

internal static class PlacemarkParser
{
    public static List<(ObjectTable, PropertyObjectTable)> ParsePlacemarks(XmlDocument doc, XmlNamespaceManager nsmgr, string fileName)
    {
        var placemarks = new List<(ObjectTable, PropertyObjectTable)>();
        // Each kml:Placemark anywhere in the document is visited, including those holding lines;
        // those have no Point and are dropped by ParsePlacemark.
        XmlNodeList placemarkNodes = doc.SelectNodes("//kml:Placemark", nsmgr);
        string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
        
        foreach (XmlNode placemarkNode in placemarkNodes)
        {
            var placemarkData = ParsePlacemark(placemarkNode, nsmgr, fileNameWithoutExt);
            if (placemarkData != null)
            {
                placemarks.Add(placemarkData.Value);
            }
        }

        return placemarks;
    }

    private static (ObjectTable, PropertyObjectTable)? ParsePlacemark(XmlNode placemarkNode, XmlNamespaceManager nsmgr, string fileNameWithoutExtension)
    {
        if (placemarkNode == null) return null;


        // A missing name becomes "// " plus the file name, so the cut below turns it into the file
        // name: file "trip" gives "// trip", which is cut to "" and then replaced by "trip".
        string name = placemarkNode.SelectSingleNode("kml:name", nsmgr)?.InnerText.Trim() ?? "// " + fileNameWithoutExtension;

        // Text from the first "//" onward is dropped, so "Camp 3 // note" becomes "Camp 3", while
        // "// note" falls back to the file name.
        if (name.Contains("//"))
        {
            int delimiterIndex = name.IndexOf("//");
            name = name.Substring(0, delimiterIndex).Trim();

            if (string.IsNullOrEmpty(name))
            {
                name = fileNameWithoutExtension;
            }
        }

        string styleUrl = placemarkNode.SelectSingleNode("kml:styleUrl", nsmgr)?.InnerText.Trim();
        float spriteScaleSize = 1f;
        float labelScaleSize = 1f;
        string spritePath = null;
        byte[] imageBytes = null;


        if (!string.IsNullOrEmpty(styleUrl))
        {
            // StyleApplier overwrites the ref values only when it finds matching style nodes;
            // otherwise the 1f defaults and the null path remain.
            StyleApplier.ExtractStyleInfo(styleUrl, placemarkNode, ref spritePath, ref spriteScaleSize, ref labelScaleSize, nsmgr);
            // Only absolute http or https icon paths are downloaded. Relative paths keep the path
            // in ImageUrl but get no ImageData.
            if (!string.IsNullOrEmpty(spritePath)
                && Uri.TryCreate(spritePath, UriKind.Absolute, out Uri iconUri)
                && (iconUri.Scheme == Uri.UriSchemeHttp || iconUri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        // The download blocks the calling thread, once per placemark. A failure
                        // only logs a warning and leaves ImageData null.
                        imageBytes = client.DownloadData(iconUri);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"Ошибка загрузки изображения: {ex.Message}");
                }
            }
        }


        var coordinatesText = placemarkNode.SelectSingleNode("kml:Point/kml:coordinates", nsmgr)?.InnerText.Trim();
        // Point coordinates read "lon,lat[,alt]"; for example, "37.62,55.75,140" splits into three
        // parts, giving longitude 37.62, latitude 55.75 and altitude 140.
        var coordParts = coordinatesText?.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (coordParts == null || coordParts.Length < 2)
            return null;

        if (!double.TryParse(coordParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
            return null;

        if (!double.TryParse(coordParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude))
            return null;

        double altitude = 0;
        if (coordParts.Length >= 3)
            double.TryParse(coordParts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out altitude);

        var objectTable = new ObjectTable()
        {
            Name = name,
            ImageUrl = spritePath,
            ImageData = imageBytes,
            ObjectType = ObjectType.Placemark,
            Latitude = latitude,
            Longitude = longitude,
            Altitude = altitude
        };

        var propertyObjectTable = new PropertyObjectTable
        {
            ImageSize = spriteScaleSize,
            NameSize = labelScaleSize,
            Scale = 1f,
            Opacity = 1f,
            FacingToViewerFlag = true,
            Autoscale = true
        };
        return (objectTable, propertyObjectTable);
    }

}
