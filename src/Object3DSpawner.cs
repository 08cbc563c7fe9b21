/*
 * Keeps an upload provider handed in through Init, plus a serialized camera location component.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

public class Object3DSpawner : MonoBehaviour
{
    [SerializeField] private ArcGISLocationComponent cameraLocation;
    private EntityUploadProvider _provider;

    public void Init(EntityUploadProvider provider)
    {
        _provider = provider;
    }

    async void Update()
    {
    }
}
