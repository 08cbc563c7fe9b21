using UnityEngine;
using System.Collections;
using SFB;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileImage : MonoBehaviour, IPointerDownHandler
{
    public RawImage output;

    // Called by the EventSystem when a Pointer click occurs.
    public void OnPointerDown(PointerEventData eventData)
    {
        // Not Used
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    // Opens the file explorer, and returns a tex2d representation of the image
    private void OnClick()
    {
        // Single-file picker filtered to png. An empty result means nothing was chosen and nothing
        // loads.
        string[] url = StandaloneFileBrowser.OpenFilePanel("Title", "", ".png", false);
        if (url.Length != 0)
            StartCoroutine(OutputRoutine(new System.Uri(url[0]).AbsoluteUri));
    }

    private IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        yield return loader;
        output.texture = loader.texture;
    }
}
