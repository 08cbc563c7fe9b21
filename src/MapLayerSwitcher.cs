/*
 * Toggles the map between two basemaps on each button click. One is an imagery basemap with
 * elevation enabled and the regular top materials; the other is a vector tile basemap with
 * elevation disabled and the chromakey top materials. The click listener is registered in Awake
 * and nothing is applied at startup, so the scene's initial setup stands until the first click.
 */
using UnityEngine;
using UnityEngine.UI;

using Esri.ArcGISMapsSDK.Components;

public class MapLayerSwitcher : MonoBehaviour
{
    [SerializeField] private Button _switchButton;
    [SerializeField] private ArcGISMapComponent _mapComponent;


    [SerializeField] Material _chromakeyNorthMaterial;
    [SerializeField] Material _chromakeySouthMaterial; 


    [SerializeField] private Material _northTopMaterial;
    [SerializeField] private Material _southTopMaterial;
    [SerializeField] private Renderer _northTopRenderer;
    [SerializeField] private Renderer _southTopRenderer;

    /// <summary>
    /// Starts at 0, so the first click selects index 1 (the vector tile basemap) and the second
    /// click returns to 0.
    /// </summary>
    private int _index = 0;
    internal const string Imagery = "https://portal.example/home/item.html?id=970ca7dab146435d9a7e0e7a4847d8ed";
    internal const string OSM = "https://portal.example/home/item.html?id=b0b65495426840f1beb09310d2a8354f";
    private void Awake()
    {
        _switchButton.onClick.AddListener(Switch);
    }

    private void Switch()
    {
        _index++;
        if (_index > 1) 
        {
            _index = 0;
        }
        SetBaseMapByIndex(_index);
    }

    private void SetBaseMapByIndex(int index)
    {
        switch (index)
        {
            case 0:
                _mapComponent.Basemap = Imagery;
                _mapComponent.BasemapType = BasemapTypes.Basemap;
                // Only the first elevation source is toggled, and the map must have at least one.
                _mapComponent.MapElevation.ElevationSources[0].IsEnabled = true;
                _northTopRenderer.material = _northTopMaterial;
                _southTopRenderer.material = _southTopMaterial;
                break;
            case 1:
                _mapComponent.Basemap = OSM;
                _mapComponent.BasemapType = BasemapTypes.VectorTileLayer;
                _mapComponent.MapElevation.ElevationSources[0].IsEnabled = false;
                _northTopRenderer.material = _chromakeyNorthMaterial;
                _southTopRenderer.material = _chromakeySouthMaterial;
                break;
        }
    }
}
