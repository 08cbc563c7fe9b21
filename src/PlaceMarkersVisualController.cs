using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class PlaceMarkersVisualController : MonoBehaviour
{
    internal List<double3> _fullTrack;

    public void BuildVisibilityTable(float clipTime) => throw new System.NotImplementedException("TODO-FILL");

    public void Rewind(float time) => throw new System.NotImplementedException("TODO-FILL");

    public void EnableAllPlacemarks(bool isEnabled) => throw new System.NotImplementedException("TODO-FILL");
}
