using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MVC.Models.Builders;
using SFB;
using UnityEngine;

/// <summary>
/// Imports KML, KMZ and GPX files into the open event: their routes become tracks and their
/// placemarks become placemarks.
/// </summary>
public class FileManager : MonoBehaviour
{
    private readonly TrackContextBuilder _trackContextBuilder = new TrackContextBuilder();
    private readonly PlacemarkContextBuilder _placemarkContextBuilder = new PlacemarkContextBuilder();
    private EntityUploadProvider _entityUploadProvider;

    public void Init(EntityUploadProvider entityUploadProvider)
    {
        _entityUploadProvider = entityUploadProvider;
    }

    /// <summary>
    /// Asks for files and imports them in the order given, each file's tracks before its placemarks.
    /// A file that is not KML, KMZ or GPX, or cannot be read, is named in a warning and gives nothing;
    /// the others still come in. A cancelled dialog imports nothing.
    /// </summary>
    public async void OpenFiles(KMLDataMode mode)
    {
        var extensions = new[] { new ExtensionFilter("KML, KMZ, GPX", "kml", "kmz", "gpx") };
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Import", "", extensions, true);

        var entities = new List<IEntityClipContext>();
        var failed = new List<string>();
        foreach (string path in paths)
        {
            FileData? data = Parse(path);
            if (data == null)
            {
                failed.Add(Path.GetFileName(path));
                continue;
            }
            entities.AddRange(await ToEntities(data.Value));
        }

        if (failed.Count > 0)
        {
            MessageBoxService.Instance.Show(new SystemMsgRequest(
                $"Not imported, not a KML, KMZ or GPX file or damaged: {string.Join(", ", failed)}", MessageType.Warning).Ok(() => { }));
        }

        if (entities.Count > 0)
        {
            await _entityUploadProvider.CreateEntities(entities, withMapUpdate: true);
        }
    }

    /// <summary>
    /// The file's routes and placemarks, or null when it is not KML, KMZ or GPX or cannot be read.
    /// </summary>
    private static FileData? Parse(string path)
    {
        FileData? parsed = null;
        // A KMZ's files are deleted once it is parsed, so its icons are read while it is.
        Action<FileData> take = data => parsed = WithLocalIcons(data);
        KMLParser.OnFileParced += take;
        try
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".kml":
                    new KMLParser(path);
                    break;
                case ".kmz":
                    new KMZParser(path);
                    break;
                case ".gpx":
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.Load(path);
                    string fileName = Path.GetFileName(path);
                    parsed = new FileData(fileName, path, GPXRouteParser.ParseRoutes(doc, fileName), GPXPlacemarkParser.ParseWaypoints(doc));
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"File not imported {path}: {e.Message}");
        }
        finally
        {
            KMLParser.OnFileParced -= take;
        }
        return parsed;
    }

    /// <summary>
    /// Placemarks whose icon is a local file (absolute, or relative to the KML file) get its bytes.
    /// </summary>
    private static FileData WithLocalIcons(FileData data)
    {
        foreach (var (objectTable, _) in data.PlacemarksData)
        {
            string href = objectTable.ImageUrl;
            if (objectTable.ImageData != null || string.IsNullOrEmpty(href))
                continue;

            string iconPath = Uri.TryCreate(href, UriKind.Absolute, out Uri uri)
                ? (uri.IsFile ? uri.LocalPath : null)
                : Path.Combine(Path.GetDirectoryName(data.Path), href);
            if (iconPath != null && File.Exists(iconPath))
                objectTable.ImageData = File.ReadAllBytes(iconPath);
        }
        return data;
    }

    private async Task<List<IEntityClipContext>> ToEntities(FileData data)
    {
        var entities = new List<IEntityClipContext>();
        foreach (var route in data.RoutesData)
        {
            var table = new TrackTable { Name = route.Label, Type = route.Type, Distance = route.Distance };
            var points = route.Coordinates.Select((c, i) => new PointTable
            {
                Order = i,
                Longitude = c.Longitude,
                Latitude = c.Latitude,
                Altitude = c.Altitude ?? 0
            }).ToList();
            entities.Add(_trackContextBuilder.Build(table, points));
        }

        foreach (var (objectTable, properties) in data.PlacemarksData)
        {
            var point = new GeoPoint(objectTable.Longitude, objectTable.Latitude, objectTable.Altitude);
            entities.Add(await _placemarkContextBuilder.Build(objectTable.Name, point, imageUrl: objectTable.ImageUrl,
                imageData: objectTable.ImageData, nameSize: properties.NameSize, imageSize: properties.ImageSize));
        }
        return entities;
    }
}
