/*
 * Loads a KML file, extracts its routes and placemarks with a shared namespace manager, stores the
 * result in a global table keyed by file name and announces it through a static callback. All the
 * work happens inside the constructor, so creating an instance is the whole parse.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

/// <summary>
/// Главный класс парсинга.
/// </summary>
public class KMLParser
{
    private readonly string _fileName;
    private readonly XmlNamespaceManager _nsmgr;
    private readonly XmlDocument _doc;

    public static Action<FileData> OnFileParced { get; set; }

    public KMLParser(string path)
    {
        _fileName = Path.GetFileName(path);

        _doc = new XmlDocument();
        // With no resolver, Load does not fetch external DTDs or entities that the file
        // references.
        _doc.XmlResolver = null;
        _doc.Load(path);

        _nsmgr = new XmlNamespaceManager(_doc.NameTable);
        _nsmgr.AddNamespace("kml", "http://www.opengis.net/kml/2.2");
        // Both prefixes must be registered before parsing, because the route and placemark XPath
        // queries use "kml:" and "gx:".
        _nsmgr.AddNamespace("gx", "http://www.google.com/kml/ext/2.2");

        ParseFile(path);

    }

    private void ParseFile(string path)
    {
        using var perf = new PerformanceScope(500, 1500);

        var routes = RouteParser.ParseRoutes(_doc, _nsmgr, _fileName);

        var placemarks = PlacemarkParser.ParsePlacemarks(_doc, _nsmgr, _fileName);

        var allCoords = new List<GeoPoint>();
        foreach (var route in routes)
        {
            // allCoords is used only for the point count in the performance log.
            allCoords.AddRange(route.Coordinates);
        }

        var fileData = new FileData(
            _fileName,
            path,
            routes,
            placemarks);

        // The key is the file name alone, so parsing another file with the same name replaces the
        // earlier entry.
        RoutesInfo.FileData[_fileName] = fileData;

        perf.AddInfo($"fileName: {_fileName}, routes: {routes.Count}, "
                     + $"placemarks: {placemarks.Count}, сoorinates: {allCoords.Count}");

        OnFileParced?.Invoke(fileData);
    }

}
