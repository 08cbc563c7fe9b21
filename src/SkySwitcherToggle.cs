/*
 * Ties a UI toggle to the sky type of this object's HDRP volume: on selects value 2 and off
 * selects 1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class SkySwitcherToggle : MonoBehaviour
{
    [SerializeField] private Toggle skyToggle;

    private Volume volume;

    private void Awake()
    {
        volume = GetComponent<Volume>();

        if (volume != null && volume.profile != null &&
            volume.profile.TryGet(out VisualEnvironment visualEnv))
        {
            visualEnv.skyType.overrideState = true;

            // Any sky type other than 1 or 2 is reset to 1, so the toggle state maps onto one of
            // the two.
            if (visualEnv.skyType.value != 1 && visualEnv.skyType.value != 2)
                visualEnv.skyType.value = 1;

            // The toggle is synced before the listener is added, so this initial set does not call
            // OnToggleChanged.
            if (skyToggle != null)
                skyToggle.isOn = visualEnv.skyType.value == 2;
        }

        if (skyToggle != null)
            skyToggle.onValueChanged.AddListener(OnToggleChanged);
    }

    private void OnToggleChanged(bool isOn)
    {
        if (volume != null && volume.profile != null &&
            volume.profile.TryGet(out VisualEnvironment visualEnv))
        {
            // The volume is disabled while the sky type changes and re-enabled afterward.
            volume.enabled = false;
            visualEnv.skyType.overrideState = true;
            visualEnv.skyType.value = isOn ? 2 : 1;
            volume.enabled = true;
        }
    }
}
