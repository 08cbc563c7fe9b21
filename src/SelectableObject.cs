/*
 * Forwards pointer clicks through the Clicked event and keeps the object's selection flag in step
 * with its style state and its selection effect. SetSelected and SwapEffect both end in
 * UpdateEffect, which uses the flag and the effect type to decide whether the effect is shown or
 * hidden.
 */
using System;
using PeldarenGIS.Geointerface;
using UnityEngine.EventSystems;

/// <summary>
/// A map object that can be clicked and selected; its selection effect shows whether it is selected or
/// open in the properties panel.
/// </summary>
public abstract class SelectableObject : SceneObject, IPointerClickHandler
{
    internal event Action<SelectableObject, PointerEventData> Clicked;

    public SelectionEffect SelectionEffect { get; set; }

    private bool _isSelected;
    private EffectType _effectType = EffectType.Selected;

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        Clicked?.Invoke(this, eventData);
    }

    public void SetSelected(bool isSelected)
    {
        _isSelected = isSelected;
        if (StyleState != null)
        {
            StyleState.IsSelected = isSelected;
            RefreshStyle();
        }
        UpdateEffect();
    }

    public void SwapEffect(EffectType effectType)
    {
        _effectType = effectType;
        UpdateEffect();
    }

    private void UpdateEffect()
    {
        if (SelectionEffect == null)
        {
            return;
        }
        // The Property effect shows even when the object is not selected: SwapEffect(Property) on
        // an unselected object shows it, and SwapEffect(Selected) afterwards hides it again.
        if (_isSelected || _effectType == EffectType.Property)
        {
            SelectionEffect.Show(this, _effectType);
        }
        else
        {
            SelectionEffect.Hide();
        }
    }

    protected virtual void OnDestroy()
    {
        SelectionEffect?.Hide();
    }
}
