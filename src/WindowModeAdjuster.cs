/*
 * Each frame, applies the AnchorRebuilder preset while windowed and restores the original anchors
 * in fullscreen.
 */
using UnityEngine;

public class WindowModeAdjuster : MonoBehaviour
{
    private AnchorRebuilder _anchorRebuilder;

    void Start()
    {
        _anchorRebuilder = GetComponent<AnchorRebuilder>();
    }

    void Update()
    {
        if (!Screen.fullScreen)
        {
            _anchorRebuilder.ApplyPreset();
        }
        else
        {
            _anchorRebuilder.RestoreOriginal();
        }
    }
}
