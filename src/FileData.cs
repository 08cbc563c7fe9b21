/*
 * Immutable bundle of one loaded file's name, path, routes and placemark table pairs. The
 * constructor replaces null lists with empty ones, so only Path can still be null after it runs.
 */
using System.Collections.Generic;

public struct FileData
{
    public readonly string Name;
    public readonly string Path;
    public readonly List<RouteData> RoutesData;
    public readonly List<(ObjectTable objectTable, PropertyObjectTable propertyObjectTable)> PlacemarksData;

    public FileData(string name,
        string path = null,
        List<RouteData> routesData = null,
        List<(ObjectTable objectTable, PropertyObjectTable propertyObjectTable)>
            placemarksData = null)
    {
        Name = name;
        Path = path;
        RoutesData = routesData ?? new List<RouteData>();
        PlacemarksData = placemarksData ?? new List<(ObjectTable objectTable, PropertyObjectTable propertyObjectTable)>();
    }
}
