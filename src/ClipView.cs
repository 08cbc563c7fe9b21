using System;
using System.Collections.Generic;
using UnityEngine;

public class ClipView : MonoBehaviour
{
    [SerializeField] private CirclingAroundView circlingAroundView;
    [SerializeField] private PointToPointView pointToPointView;
    [SerializeField] private TrackFollowingView trackFollowingView;

    public CirclingAroundView CirclingAroundView => circlingAroundView;
    public PointToPointView PointToPointView => pointToPointView;
    public TrackFollowingView TrackFollowingView => trackFollowingView;

    public event Action<IEntityContext, string> OnEntityNameChanged;
    public event Action<IEntityClipContext> OnEntityUISelected;
    public event Action<IEntityContext> OnEntityUIDoubleClicked;
    public event Action<IEntityClipContext, int, int> OnEntityUIDropped;
    public event Action<IKeyContext, int> OnEntityUIDroppedToKeys;
    public event Action<IKeyContext, int, int> OnKeyUIDropped;
    public event Action<IKeyContext, int> OnKeyUIDroppedToEntities;
    public event Action<IVersionContext> OnVersionUIClicked;
    public event Action<IVersionContext> OnVersionUIDeleted;
    public event Action OnVersionViewEdited;
    public event Action OnSaveVersionButtonClicked;
    public event Action OnComputeButtonClicked;
    public event Action OnComputeAndPlayButtonClicked;
    public event Action OnQuitButtonClicked;
    public event Action<string> OnClipNameChanged;
    public event Action<IEntityClipContext, bool> OnEntityVisibilityChanged;
    public event Action<bool> OnFlashlightChanged;
    public event Action<IEntityClipContext, bool> OnEntityTrackActiveChanged;

    public void RefreshEntitiesUI(List<IEntityContext> contexts) => throw new NotImplementedException("TODO-FILL");
    public void OnFlashlightToggleChanged(bool isActive) => throw new NotImplementedException("TODO-FILL");
    public void PrepareNewClipPanel(ClipContext context, bool isNewClip) => throw new NotImplementedException("TODO-FILL");
    public void RefreshAfterSorting(List<IEntityClipContext> entities, List<IKeyContext> keys) => throw new NotImplementedException("TODO-FILL");
    public void SetVersionView(IVersionContext version) => throw new NotImplementedException("TODO-FILL");
    public void CreateVersionUI(IVersionContext version) => throw new NotImplementedException("TODO-FILL");
    public void HighlightVersion(IVersionContext version) => throw new NotImplementedException("TODO-FILL");
    public void ClearHighlightedVersion() => throw new NotImplementedException("TODO-FILL");
    public void RemoveVersionUI(IVersionContext version) => throw new NotImplementedException("TODO-FILL");
    public void UpdateSelectionVisual(IEntityContext context, bool isSelected) => throw new NotImplementedException("TODO-FILL");
    public void UpdateEntityVisibility(IEntityClipContext entity, bool isVisible) => throw new NotImplementedException("TODO-FILL");
    public void MoveEntityToKeys(IKeyContext key, IKeyContext keyUI, int index) => throw new NotImplementedException("TODO-FILL");
    public void MoveKeyToEntities(IKeyContext key, IKeyContext keyUI, int index) => throw new NotImplementedException("TODO-FILL");
    public void RefreshAllEntitiesUI() => throw new NotImplementedException("TODO-FILL");
    public void UpdateClipName(string name) => throw new NotImplementedException("TODO-FILL");
    public void ToggleFlashlight() => throw new NotImplementedException("TODO-FILL");
    public void MoveNavigationSelection(NavigationDirection direction) => throw new NotImplementedException("TODO-FILL");
    public void AddEntityUI(IEntityClipContext entity) => throw new NotImplementedException("TODO-FILL");
    public void UpdateEntityPrivateState(IEntityClipContext entity) => throw new NotImplementedException("TODO-FILL");
    public void RemoveEntityUI(IEntityClipContext entity) => throw new NotImplementedException("TODO-FILL");
}
