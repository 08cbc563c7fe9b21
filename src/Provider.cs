/*
 * Wraps two web APIs. SearchingCoordinatesByString geocodes an address through Mapbox and returns
 * the coordinates of the first match. GetDirectionByWaypoints asks TomTom routing for a route
 * through the given waypoints and returns its points in order. Each request uses its own
 * HttpClient, throws on a non-success status and is parsed with Newtonsoft JObject.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class Provider
{
    private readonly string _mapboxApiKey = "YOUR_MAPBOX_ACCESS_TOKEN";
    private readonly string _tomtomApiKey = "YOUR_TOMTOM_API_KEY";

    private const string DirectionsQueryURL = "https://api.tomtom.com/routing/1/calculateRoute/";
    private const string AddressQueryURL = "https://api.mapbox.com/geocoding/v5/mapbox.places/";

    public async Task<GeoPoint> SearchingCoordinatesByString(string address)
    {
        string responseBody = await SendAddressQuery(address);
        // After an error, or when no features are found, the returned GeoPoint keeps its default
        // values.
        GeoPoint result = new GeoPoint(); 

        // This is a plain substring test on the whole body, so any body containing the text takes
        // this branch and is read as error.message.
        if (responseBody.Contains("error"))
        {
            JObject errorObject = JObject.Parse(responseBody);
            string errorMessage = (string) errorObject.SelectToken("error").SelectToken("message");
            Debug.Log("ERROR: " + errorMessage); 
        }
        else
        {
            JObject dataObject = JObject.Parse(responseBody);
            JArray features = dataObject.SelectToken("features") as JArray;

            if (features != null && features.Count > 0) 
            {
                JToken firstFeature = features[0];
                JToken centerArray = firstFeature.SelectToken("center");
                // The center array holds longitude first, then latitude.
                double lon = (double) centerArray[0];
                double lat = (double) centerArray[1];
                result.Latitude = lat;
                result.Longitude = lon;
            }
            else
            {
                UnityEngine.Debug.Log("No features found.");
            }
        }

        return result;
    }

    private async Task<string> SendAddressQuery(string address)
    {
        // The address is percent-escaped so that spaces and slashes stay inside one path segment.
        string url = $"{AddressQueryURL}{System.Uri.EscapeDataString(address)}.json?access_token={_mapboxApiKey}";

        using HttpClient client = new HttpClient();
        HttpResponseMessage response = await client.GetAsync(url);
        // Throws HttpRequestException on a non-2xx status, so such responses never reach the
        // parsing in the caller.
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }

    public async Task<List<GeoPoint>> GetDirectionByWaypoints(List<GeoPoint> waypoints, ModeType modeType)
    {
        string profile = GetProfile(modeType);

        // Each waypoint becomes lat%2Clon with invariant-culture decimals, joined by %3A (an
        // escaped comma and colon), so (52.5, 13.4) and (48.1, 11.6) give
        // 52.5%2C13.4%3A48.1%2C11.6.
        string waypointString = string.Join("%3A", waypoints.ConvertAll(p => $"{p.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}%2C{p.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));

        // An unmapped mode gives a null profile, which leaves travelMode empty in the query.
        string url = $"{DirectionsQueryURL}{waypointString}/json?routeType=fastest&travelMode={profile}&key={_tomtomApiKey}";

        using HttpClient client = new HttpClient();
        HttpResponseMessage response = await client.GetAsync(url);
        response.EnsureSuccessStatusCode();

        string jsonResponse = await response.Content.ReadAsStringAsync();

        var path = new List<GeoPoint>();

        
        JArray routes = JObject.Parse(jsonResponse)["routes"] as JArray;
        if (routes != null && routes.Count > 0)
        {
            // Only the first route is read; the points of its legs, one leg a stretch between two
            // waypoints, are returned in order.
            JArray legs = routes[0]["legs"] as JArray;

            if (legs != null && legs.Count > 0)
            {
                // Flattens the points of all legs into one array; a leg without a points array
                // adds nothing.
                JArray points = new JArray(legs.SelectMany(leg => leg["points"] as JArray ?? new JArray()));
                
                if (points != null)
                {
                    foreach (JToken point in points)
                    {
                        double lon = (double) point["longitude"];
                        double lat = (double) point["latitude"];

                        // Longitude is passed before latitude here.
                        path.Add( new GeoPoint(lon, lat, null));
                    }
                }
            }
        }
        else
        {
            // With no routes, an empty list is returned.
            System.Console.WriteLine("No routes found.");
        }

        foreach (var point in path)
        {
            System.Console.WriteLine($"{point.Latitude}, {point.Longitude}");
        }
        
        return path;
    }

    private string GetProfile(ModeType modeType)
    {
        // Only Walking, Cycling and Driving map to a travel mode; any other value yields null.
        return modeType switch
        {
            ModeType.Walking => "pedestrian",
            ModeType.Cycling => "bicycle",
            ModeType.Driving => "car",
            _ => null
        };
    }
}
