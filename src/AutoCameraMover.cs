/*
 * Moves an HPTransform camera across an ArcGIS map. MoveInGlobalDirection steps along a heading in
 * geographic coordinates and keeps the camera's orientation relative to the local east-north-up
 * frame. MoveInLocalDirection steps along a vector in universe space and clamps the resulting
 * altitude. Both do nothing until the map component exists and has a spatial reference.
 */
using UnityEngine;
using Unity.Mathematics;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.View;
using Esri.HPFramework;

public class AutoCameraMover : MonoBehaviour
{
    [SerializeField] private ArcGISMapComponent mapComponent;
    [SerializeField] private HPTransform hpTransform;

    public void MoveInGlobalDirection(double direction, double distance)
    {
        if (!mapComponent || !mapComponent.HasSpatialReference())
        {
            return;
        }

        double3 initialWorldPosition = hpTransform.UniversePosition;
        quaternion initialWorldRotation = hpTransform.UniverseRotation;

        double angle = math.radians(direction);
        // Direction is in degrees: 0 puts the whole distance on latitude and 90 puts it all on
        // longitude.
        double deltaX = distance * math.sin(angle);
        double deltaY = distance * math.cos(angle);
        var cameraPosition = mapComponent.View.WorldToGeographic(initialWorldPosition);
        
        // The longitude step is divided by cos(latitude): at latitude 60 a distance of 55,660
        // moves 55,660 / (111,320 × 0.5) = 1 degree, while at latitude 0 it moves half a degree.
        double newLon = cameraPosition.X + (deltaX / (111320 * math.cos(math.radians(cameraPosition.Y))));
        double newLat = cameraPosition.Y + (deltaY / 111320);
        // Latitude is held within ±85 degrees, and altitude is carried over unchanged.
        newLat = math.clamp(newLat, -85, 85);
        
        var dstPosition = new ArcGISPoint(newLon, newLat, cameraPosition.Z, cameraPosition.SpatialReference);
        var dstPositionWorld = mapComponent.View.GeographicToWorld(dstPosition);        

        double4x4 initialLocalSpace = mapComponent.View.GetENUReference(initialWorldPosition);
        double4x4 targetLocalSpace = mapComponent.View.GetENUReference(dstPositionWorld);

        // Removing the starting local frame leaves the rotation relative to that frame; applying
        // the target frame afterwards keeps the same tilt against the ground after the move.
        quaternion currentLocalRot = math.mul(
            math.inverse(initialLocalSpace.GetRotation()),
            initialWorldRotation);

        quaternion newWorldRot = math.mul(targetLocalSpace.GetRotation(), currentLocalRot);

        hpTransform.UniversePosition = dstPositionWorld;
        hpTransform.UniverseRotation = newWorldRot;
    }

    public void MoveInLocalDirection(double3 localDirection, double distance)
    {
        if (!mapComponent || !mapComponent.HasSpatialReference())
        {
            return;
        }

        double3 worldDirection = math.normalize(localDirection) * distance;
        double3 newPosition = hpTransform.UniversePosition + worldDirection;

        ArcGISPoint geoPositionCamera = mapComponent.View.WorldToGeographic(newPosition);
        // Altitude is kept between 1.8 and 11,000,000, so a step that ends at -5 is raised to 1.8.
        geoPositionCamera = new ArcGISPoint(
            geoPositionCamera.X,
            geoPositionCamera.Y,
            math.clamp(geoPositionCamera.Z, 1.8, 11000000),
            geoPositionCamera.SpatialReference
        );

        newPosition = mapComponent.View.GeographicToWorld(geoPositionCamera);
        hpTransform.UniversePosition = newPosition;
    }
}
