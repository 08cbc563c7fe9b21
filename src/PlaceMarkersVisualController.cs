/*
 * Keeps a table of one row per placemark with the clip time it is due. BuildVisibilityTable needs
 * _fullTrack set first: it measures the route, places each visible placemark on it and resets the
 * display to time zero. Rewind then shows or hides each row when its due state flips.
 * EnableAllPlacemarks overrides every row at once, and quitting the clip calls it. Rows whose map
 * object has been destroyed are skipped by both.
 */
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Shows the track-following clip's placemarks as the camera reaches them: each appears the
/// version's LabelsAppear seconds before the clip time at which the route passes its nearest
/// point, and hides again when the time is rewound before that. Leaving the clip shows them all.
/// </summary>
public class PlaceMarkersVisualController : MonoBehaviour
{
    [SerializeField] private SceneEntitiesController _sceneEntitiesController;
    [SerializeField] private TrackFollowingProcessing _trackFollowingProcessing;

    /// <summary>
    /// The route of the clip, start to finish, as TrackBuilder last built it.
    /// </summary>
    internal List<double3> _fullTrack;

    private readonly List<Placemark> _placemarks = new List<Placemark>();
    private ClipController _clipController;

    /// <summary>
    /// Shows and drops the previous table first, so placemarks missing from the new table stay
    /// visible rather than stuck hidden.
    /// </summary>
    public void BuildVisibilityTable(float clipTime)
    {
        EnableAllPlacemarks(true);
        _placemarks.Clear();

        ClipController clipController = _trackFollowingProcessing.ClipController;
        // Subscribing only when the ClipController instance changes keeps repeated builds from
        // stacking quit handlers.
        if (_clipController != clipController)
        {
            _clipController = clipController;
            _clipController.OnQuitButtonClicked += () => EnableAllPlacemarks(true);
        }

        // With fewer than two route points there is no length to measure, so the table stays empty
        // and every placemark stays shown.
        if (_fullTrack == null || _fullTrack.Count < 2)
        {
            return;
        }

        // lengths[i] is the distance along the route to point i. For example, legs of 3 and 4 give
        // 0, 3, 7, so a placemark nearest point 1 sits at progress 3/7.
        var lengths = new List<float> { 0f };
        for (int i = 1; i < _fullTrack.Count; i++)
        {
            lengths.Add(lengths[i - 1] + (float)math.distance(_fullTrack[i - 1], _fullTrack[i]));
        }

        ClipContext context = clipController.GetContext;
        var shown = context.Keys.Cast<IEntityClipContext>().Concat(context.Entities).OfType<PlacemarkContext>().Where(p => p.IsVisible);
        foreach (PlacemarkContext placemark in shown)
        {
            // Placemarks without a built map object or a PlaceMarkersVisibility component get no
            // row, so Rewind never touches them.
            if (!_sceneEntitiesController.SceneObjectsStorage.TryGetEntity(placemark, out var connection) || connection.SceneObject == null
                || !connection.SceneObject.TryGetComponent(out PlaceMarkersVisibility visibility))
            {
                continue;
            }

            double3 position = ArcGISHelper.ConvertGeographicToWorld(connection.SceneObject.GetComponent<ArcGISLocationComponent>().Position);
            int index = MathHelper.FindClosestPoint(position, _fullTrack).closestIndex;
            float passTime = _trackFollowingProcessing.TrackAnimControllerTf.GetTimeFromProgress(lengths[index] / lengths[^1]);
            _placemarks.Add(new Placemark
            {
                Visibility = visibility,
                AppearTime = Mathf.Clamp(passTime - _trackFollowingProcessing.FadeValue, 0f, clipTime),
                IsShown = true
            });
        }

        // Every row starts with IsShown true, so this hides each placemark due after zero and
        // leaves those due at zero shown.
        Rewind(0f);
    }

    public void Rewind(float time)
    {
        foreach (Placemark placemark in Alive())
        {
            bool isDue = time >= placemark.AppearTime;
            // Show or hide is called only on a change, so scrubbing back and forth does not
            // restart it on placemarks already in the right state.
            if (isDue == placemark.IsShown)
            {
                continue;
            }

            placemark.IsShown = isDue;
            if (isDue)
            {
                placemark.Visibility.ShowPlaceMarker();
            }
            else
            {
                placemark.Visibility.HidePlaceMarker();
            }
        }
    }

    public void EnableAllPlacemarks(bool isEnabled)
    {
        foreach (Placemark placemark in Alive())
        {
            // IsShown is kept in step so that a later Rewind compares against what is really on
            // screen.
            placemark.IsShown = isEnabled;
            if (isEnabled)
            {
                placemark.Visibility.ShowPlaceMarkerImmediate();
            }
            else
            {
                placemark.Visibility.HidePlaceMarkerImmediate();
            }
        }
    }

    // A placemark deleted since the table was built is passed over.
    private IEnumerable<Placemark> Alive() => _placemarks.Where(p => p.Visibility != null);

    private class Placemark
    {
        public PlaceMarkersVisibility Visibility;
        public float AppearTime;
        public bool IsShown;
    }
}
