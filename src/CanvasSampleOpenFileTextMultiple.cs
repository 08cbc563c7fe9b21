/*
 * A button click opens a file panel that allows several files, then loads each chosen file as text
 * through WWW and shows all of it joined together in one Text element.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SFB;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    // Called by the EventSystem when a Pointer click occurs.
    public void OnPointerDown(PointerEventData eventData)
    {
        // Not Used
    }

    // Opens the file explorer, and returns the string of the multiple files' text
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        // The empty filter string puts no extension limit on the panel, and the final true allows
        // more than one file to be picked.
        string[] fileLocationArr = StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (fileLocationArr.Length != 0)
        {
            List<string> urlStrList = new List<string>(fileLocationArr.Length);
            for (int i = 0; i < fileLocationArr.Length; i++)
            {
                urlStrList.Add(new System.Uri(fileLocationArr[i]).AbsoluteUri);
            }
            StartCoroutine(OutputRoutine(urlStrList.ToArray()));
        }
    }

    private IEnumerator OutputRoutine(string[] urlArr)
    {
        string outputText = "";

        // Files load one after another in the order they were picked. Their texts are joined with
        // no separator, and the output is set only after the last file has loaded.
        for (int i = 0; i < urlArr.Length; i++)
        {
            var loader = new WWW(urlArr[i]);
            yield return loader;
            outputText += loader.text;
        }
        output.text = outputText;
    }
}
