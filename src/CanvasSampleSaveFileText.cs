using UnityEngine;
using System.IO;
using SFB;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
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
	
	private string _data = "Example text created by StandaloneFileBrowser";

	// Opens a save file window and writes the text if a path was chosen
	public void OnClick()
	{
		// Suggests "sample.txt"; a null or empty path writes nothing, and an existing file is
		// overwritten.
		var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
		if (!string.IsNullOrEmpty(path))
		{
			File.WriteAllText(path, _data);
		}
	}
}
