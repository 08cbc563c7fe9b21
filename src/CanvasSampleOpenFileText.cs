using UnityEngine;
using System.Collections;
using SFB;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    // Called by the EventSystem when a Pointer click occurs.
    public void OnPointerDown(PointerEventData eventData)
    {
        // Not Used
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    // Opens the file explorer, and returns the string of the file's text
    // The data is retrieved asynchronously through the www class
    private void OnClick()
    {
        // Same single-file picker, filtered to txt.
        string[] url = StandaloneFileBrowser.OpenFilePanel("Title", "", "txt", false);
        if (url.Length != 0)
            StartCoroutine(OutputRoutine(new System.Uri(url[0]).AbsoluteUri));
    }

    private IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        yield return loader;
        // Runs only after the load has finished, replacing any earlier text.
        output.text = loader.text;
    }
}
