using UnityEngine;
using System.IO;
using SFB;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    public Text output;
    private byte[] _textureBytes = null;

    // Puts the basic SFB save example texture as a PNG to _textureBytes
    void Awake()
    {
        // first make a test texture
        int width = 100;
        int height = 100;
        var texture2d = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                texture2d.SetPixel(x, y, Color.red);

        texture2d.Apply();
        _textureBytes = texture2d.EncodeToPNG();
        // The texture is no longer needed once encoded.
        Destroy(texture2d);
    }

    // Called by the EventSystem when a Pointer click occurs.
    public void OnPointerDown(PointerEventData eventData)
    {
        // Not Used
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    // Opens a save file window and writes the bytes if a path was chosen
    public void OnClick()
    {
        var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        // Null or empty means the dialog was cancelled. An existing file at the path is
        // overwritten.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
