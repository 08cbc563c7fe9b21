/*
 * Runs the capture pipeline once before real recording. For ten frames it points the warmup camera
 * at a small temporary render texture and calls Capturing, under a temporary object name. It then
 * puts back the camera target, the capture's enabled state and the object name, and waits. It then
 * tries to delete the temp.mp4 file from a subfolder of the user's Videos folder, with retries
 * while the file stays locked. A flag makes later calls do nothing.
 */
using UnityEngine;
using FFmpegOut;
using System.Threading.Tasks;
using System.IO;
using System;

public class FFmpegWarmupper : MonoBehaviour
{
    [SerializeField] private Camera _warmupCamera;
    [SerializeField] private CameraCapture _warmupCapture;
    private RenderTexture _warmupRT;
    private bool _isWarmedUp = false;
    
    public async Task WarmupIfNeeded()
    {
        // The flag is set only at the very end, so a call that returns early because of a missing
        // reference runs the warmup again next time.
        if (_isWarmedUp) return;
        if (_warmupCapture == null || _warmupCamera == null)
        {
            Debug.LogWarning("FFmpegWarmupper: Camera or Capture not assigned");
            return;
        }
        
        Debug.Log("Warming up FFmpeg on macOS...");
        
        // Сохраняем оригинальные настройки
        var originalTargetTexture = _warmupCamera.targetTexture;
        // The enabled state, the target and the name are saved so they can be put back after the
        // warmup loop.
        var originalEnabled = _warmupCapture.enabled;
        var originalName = _warmupCapture.gameObject.name;
        
        // Временное имя для warmup
        string warmupFileName = "temp";
        // The object is renamed to the same base name that the cleanup later looks for as
        // temp.mp4.
        _warmupCapture.gameObject.name = warmupFileName;
        
        // Создаем временную текстуру
        _warmupRT = new RenderTexture(64, 64, 24, RenderTextureFormat.ARGB32);
        // The 64 by 64 texture keeps the warmup render small. It is released and destroyed right
        // after the loop.
        _warmupRT.Create();
        
        _warmupCamera.targetTexture = _warmupRT;
        _warmupCapture.enabled = true;
        
        // Делаем 10 фреймов для warmup
        for (int i = 0; i < 10; i++)
        {
            _warmupCamera.Render();
            // Ten passes with 33 ms waits take about a third of a second of rendering and
            // capturing.
            _warmupCapture.Capturing(warmupFileName, false); // не фиксируем
            await Task.Delay(33);
        }
        
        // Восстанавливаем оригинальные настройки
        _warmupCapture.enabled = originalEnabled;
        _warmupCamera.targetTexture = originalTargetTexture;
        
        _warmupRT.Release();
        DestroyImmediate(_warmupRT);
        _warmupRT = null;
        
        // The original name is restored before the half-second wait and the file search.
        _warmupCapture.gameObject.name = originalName;
        
        // Ждем дольше на macOS для закрытия ffmpeg
        await Task.Delay(500);
        
        // Путь к файлу
        string targetFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
            "JJClips"
        );
        // The file name only matches if the capture wrote temp.mp4 into this folder.
        string fileToDelete = Path.Combine(targetFolder, "temp.mp4");
        
        Debug.Log($"Trying to delete: {fileToDelete}");
        
        if (File.Exists(fileToDelete))
        {
            try
            {
                // Сначала ждем, пока файл освободится
                await DeleteFileWithRetry(fileToDelete);
                Debug.Log("Temporary warmup file deleted");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Could not delete temp file: {e.Message}");
            }
        }
        else
        {
            Debug.Log($"File not found: {fileToDelete}");
            
            // Покажем что есть в папке для отладки
            if (Directory.Exists(targetFolder))
            {
                // When the file is missing, the .mp4 names in the folder are only logged. Nothing
                // is deleted.
                string[] files = Directory.GetFiles(targetFolder, "*.mp4");
                Debug.Log($"Files in folder: {files.Length}");
                foreach (var f in files)
                {
                    Debug.Log($"  - {Path.GetFileName(f)}");
                }
            }
        }
        
        // The flag is set whether or not the file was found or deleted, so later calls return at
        // once.
        _isWarmedUp = true;
        Debug.Log("FFmpeg warmup completed");
    }
    
    /// <summary>
    /// Makes up to maxRetries attempts. An IOException waits one second and tries again, and any
    /// other exception is logged and ends the loop. With the default of 5, a file that stays locked
    /// costs about five seconds and is left in place, without an exception reaching the caller.
    /// </summary>
    private async Task DeleteFileWithRetry(string filePath, int maxRetries = 5)
    {
        for (int i = 0; i < maxRetries; i++)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    Debug.Log($"Deleted: {Path.GetFileName(filePath)}");
                }
                // Ends the loop after a successful delete, and also when the file is already gone.
                break;
            }
            catch (IOException)
            {
                Debug.Log($"File locked, retry {i + 1}/{maxRetries}");
                await Task.Delay(1000); // ждем 1 секунду перед следующей попыткой
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Error: {e.Message}");
                break;
            }
        }
    }
}
