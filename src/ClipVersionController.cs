/*
 * Routes a clip version context to one of three per-type editing controllers, each bound to a
 * sub-view of the clip view, and reads the edited context back by clip type. Contexts are cloned
 * before a controller gets them, so panel edits work on a copy and the caller's object stays as it
 * was. The track-following controller also has a custom altitude mode. Clicking a version or
 * opening one for editing turns it on. Initial loads and any drag-and-drop between keys and
 * entities turn it off.
 */
using MVC.Entity;
using MVC.Models.Builders;

public class ClipVersionController
{
    private readonly ClipView _view;
    private readonly CirclingAroundController _circlingController;
    private readonly PointToPointController _pointToPointController;
    private readonly TrackFollowingController _trackFollowingController;

    private readonly VersionContextBuilder _versionContextBuilder;

    /// <summary>
    /// Exposes the same track-following instance that the constructor links to the track builder.
    /// </summary>
    internal TrackFollowingController GetTrackFollowingController => _trackFollowingController;

    public ClipVersionController(ClipView view, ProcessingSettingsContainer settingsContainer, TrackBuilder trackBuilder)
    {
        _view = view;

        _versionContextBuilder = new VersionContextBuilder(settingsContainer);

        _circlingController = new(_view.CirclingAroundView);
        _pointToPointController = new(_view.PointToPointView);
        // Only the track-following controller takes the track builder. The builder is linked back
        // to the controller at the end of the constructor, once the controller exists.
        _trackFollowingController = new(_view.TrackFollowingView, trackBuilder);

        (view.OnVersionUIClicked) += (_) => _trackFollowingController.ActivateCustomAltitudeMode();
        (view.OnKeyUIDroppedToEntities) += (_, _) => _trackFollowingController.DeactivateCustomAltitudeMode();
        (view.OnEntityUIDroppedToKeys) += (_, _) => _trackFollowingController.DeactivateCustomAltitudeMode();
        (view.OnEntityUIDropped) += (_, _, _) => _trackFollowingController.DeactivateCustomAltitudeMode();
        (view.OnKeyUIDropped) += (_,_, _) => _trackFollowingController.DeactivateCustomAltitudeMode();

        trackBuilder.SetController(_trackFollowingController);
    }
    
    /// <summary>
    /// Picks the sub-controller by the context's runtime type. A context of any other type is
    /// ignored without error.
    /// </summary>
    private void SetTypeVersionController(IVersionContext version)
    {
        switch (version)
        {
            case CirclingAroundContext circling:
                _circlingController.Init(circling);
                break;
            case TrackFollowingContext track:
                _trackFollowingController.Init(track);
                break;
            case PointToPointContext p2p:
                _pointToPointController.Init(p2p);
                break;
        }
    }

    public void UpdateVersionPanel(IVersionContext version)
    {
        // Cloning keeps the caller's context unchanged while the panel edits it.
        // UpdateInitVersionPanel differs only in turning the custom altitude mode off instead of
        // on.
        var versionClone = version.Clone();
        SetTypeVersionController(versionClone);
        _trackFollowingController.ActivateCustomAltitudeMode();
    }

    public void UpdateInitVersionPanel(IVersionContext version)
    {
        var versionClone = version.Clone();
        SetTypeVersionController(versionClone);
        _trackFollowingController.DeactivateCustomAltitudeMode();
    }

    public IVersionContext GetNewVersionPrint(ClipType clipType)
    {
        // Returns whatever the matching sub-controller currently holds, or null for any clip type
        // not listed.
        return clipType switch
        {
            ClipType.CirclingAround => _circlingController.GetCurrentContext(),
            ClipType.TrackFollowing => _trackFollowingController.GetCurrentContext(),
            ClipType.PointToPoint => _pointToPointController.GetCurrentContext(),
            _ => null
        };
    }

    public IVersionContext CreateDefaultVersion(ClipType clipType)
    {
        var defaultVersion = _versionContextBuilder.Build(clipType);

        // Only track-following defaults are pushed into their controller, and as a clone. The
        // value returned is the uncloned default that was built.
        if (clipType == ClipType.TrackFollowing)
        {
            var versionClone = defaultVersion.Clone();
            SetTypeVersionController(versionClone);
        }

        return defaultVersion;
    }
}
