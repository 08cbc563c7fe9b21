/*
 * Unity component exposing the four camera-mode processing components, a fixed file name and a
 * place-marker list that is new and empty on each read.
 */
using System.Collections.Generic;
using UnityEngine;

public class GeneralRecordingInfo : MonoBehaviour
{
    [SerializeField] public TrackFollowingProcessing _trackFollowingProcessing;
    [SerializeField] public ZoomProcessing _zoomProcessing;
    [SerializeField] public PoitToPointProcessing _ptpProcessing;
    [SerializeField] public CirclingAroundProcessing _circlingProcessing;

    public string FileName => "Default name";

    public List<string> PlaceMarkersPath => new List<string>();
}
