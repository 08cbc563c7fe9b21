using UnityEngine;

/// <summary>
/// The panel shown while a video is being generated.
/// </summary>
public class RecordingGeneration : MonoBehaviour
{
    [SerializeField] private GameObject recordingPanel;

    public void OpenRecordingPanel() => recordingPanel.SetActive(true);

    public void CloseRecordingPanel() => recordingPanel.SetActive(false);
}
