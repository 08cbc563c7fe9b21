/*
 * Immutable value pairing a screen click position with an ArcGISPoint; both fields are readonly
 * and are set only by the constructor.
 */
using Esri.GameEngine.Geometry;
using UnityEngine;

namespace Enviroment
{
    public struct MapEnviroment
    {
        public readonly Vector3 ScreenClickPosition;
        public readonly ArcGISPoint ArcGISPoint;
        public MapEnviroment(Vector3 screenClickPosition, ArcGISPoint arcGISPoint)
        {
            ScreenClickPosition = screenClickPosition;
            ArcGISPoint = arcGISPoint;
        }
    }
}
