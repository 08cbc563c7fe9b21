/*
 * Resizes every watermark found by tag at Awake to a square whose size depends on the capture
 * resolution, and turns the Image on this object's children on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class WatermarkController : MonoBehaviour
{
    private float _baseSize = 215f;
    private GameObject[] _watermarks;
    private void Awake()
    {
        // The search runs once, so watermarks created or activated later are not resized.
        // FindGameObjectsWithTag returns only active objects.
        _watermarks = GameObject.FindGameObjectsWithTag("Watermark");
    }

    public void SetResolution(int width, int height)
    {
        float scale = 1f;
        // Four exact width and height pairs get a smaller scale, and any other pair keeps 1. For
        // example, 2160 by 3840 gives 215 × 0.75 = 161.25 on both sides.
        if (width == 2160 && height == 3840)
        {
            scale = 0.75f;
        }
        else if (width == 2160 && height == 2160)
        {
            scale = 0.85f;
        }
        else if (width == 2880 && height == 2160)
        {
            scale = 0.9f;
        }
        else if (width == 3840 && height == 1600)
        {
            scale = 0.95f;
        }

        var size = _baseSize * scale;
        
        foreach (var watermark in _watermarks)
        {
            var rect =  watermark.GetComponent<RectTransform>();
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,size);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        }
    }

    public void SetWatermarksVisible(bool visible)
    {
        // Only direct children of this transform are changed, and only when they have an Image
        // component.
        foreach (Transform child in transform)
        {
            var img = child.GetComponent<Image>();
            if (img != null)
            {
                img.enabled = visible;
            }
        }
    }
}
