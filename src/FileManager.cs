using UnityEngine;

public class FileManager : MonoBehaviour
{
    public void OpenFiles(KMLDataMode mode) => throw new System.NotImplementedException("TODO-FILL");
}
