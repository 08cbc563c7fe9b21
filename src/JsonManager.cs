/*
 * Writes VideoData as indented JSON to a RecoderVideoNew folder in the parent of
 * Application.dataPath, creating the folder first, with one file per call.
 */
using System.IO;
using UnityEngine;

public class JsonManager : MonoBehaviour
{
    public void SaveData(VideoData data)
    {
        string path = Path.Combine(Application.dataPath, "..", "RecoderVideoNew");
        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        // Names resolve to the second, so saves within one second share a path and the later one
        // replaces the earlier.
        string dateStr = System.DateTime.Now.ToString("yy-MM-dd (HH-mm-ss)");
        string fileName = dateStr + ".json";
        string fullPath = Path.Combine(path, fileName);

        try
        {
            string json = JsonUtility.ToJson(data, true);

            if (string.IsNullOrEmpty(json) || json == "{}")
            {
                Debug.LogError("Serialized JSON is empty or invalid");
                return;
            }

            File.WriteAllText(fullPath, json);
            Debug.Log("JSON file created successfully at: " + fullPath);

        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
        }
    }
}
