/*
 * Builds a route from two typed place names: both are geocoded through Provider and directions are
 * requested for the mode chosen in ProfileButtonsController. The points and two lengths from
 * WayDiagnostics are wrapped in a FileData and sent to FileDataRecived subscribers. The save
 * button stores the last built route in the shared RoutesInfo.FileData dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RouteSearchEngine : MonoBehaviour
{
    [SerializeField] 
    private DataBridge _routeBuilder;
    [SerializeField]
    private ProfileButtonsController _profileButtonsController;
    [SerializeField] 
    private TMP_InputField _firstField;
    [SerializeField] 
    private TMP_InputField _secondField;
    [SerializeField]
    private Button _searchButton; 
    [SerializeField]
    private Button _saveDataButton;

    private string _routeName;
    private string _firstPlaceName;
    private string _secondPlaceName;

    private FileData _currentFileData;
    public Action<FileData> FileDataRecived; 

    private void Awake()
    {
        _searchButton.onClick.AddListener(BuildWay);
        _saveDataButton.onClick.AddListener(SaveData);
    }

    /// <summary>
    /// As an async void click handler, an escaping exception would reach no caller, so it is caught
    /// and logged. An empty field ends the build quietly and keeps the previous route.
    /// </summary>
    private async void BuildWay()
    {
        try
        {
            var points = await StartSearching();
            if (points == null)
                return;

            // StartSearching sets both names, so this must follow the await; "Paris" and "Lyon"
            // give "Paris - Lyon".
            _routeName = _firstPlaceName + " - " + _secondPlaceName;
            var totalWaylenght = WayDiagnostics.GetTotalWayLenght(points);
            var minimalWaylenght = WayDiagnostics.GetDistanceFromStartToEnd(points);

            List<RouteData> routes = new List<RouteData> { new RouteData(_routeName, RouteType.Ground, points, totalWaylenght, minimalWaylenght) };
            _currentFileData = new FileData(_routeName, null, routes, null); 
            FileDataRecived?.Invoke(_currentFileData);
            Debug.Log($"Route '{_routeName}' built and sent for processing.");
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error in BuildWay: {ex.Message}");
        }
    }

    private async Task<List<GeoPoint>> StartSearching()
    {
        // Only exactly empty text stops the search; text of just spaces still goes to geocoding.
        if (_firstField.text == String.Empty || _secondField.text == String.Empty)
            return null;

        var provider = new Provider();
        _firstPlaceName = _firstField.text;
        _secondPlaceName = _secondField.text;
        var firstPlaceCoord = await provider.SearchingCoordinatesByString(_firstPlaceName);
        var secondPlaceCoord = await provider.SearchingCoordinatesByString(_secondPlaceName);

        var direction = await provider.GetDirectionByWaypoints(new List<GeoPoint> { firstPlaceCoord, secondPlaceCoord}, ProfileButtonsController.CurrentModeType);
        Debug.Log(direction.Count);
        return direction;
    }

    private void SaveData()
    {
        // Nothing is saved before a route is built, and an existing name is never overwritten, so
        // saving the same route twice does nothing.
        if (_routeName == null || RoutesInfo.FileData.ContainsKey(_routeName))
            return;

        RoutesInfo.FileData[_routeName] = _currentFileData;
        Debug.Log($"The route {_routeName} saved");
    }
}
