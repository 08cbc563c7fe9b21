/*
 * Unpacks a KMZ archive into a unique temporary folder, finds its main KML file and hands it to
 * KMLParser, then deletes the folder. Everything runs in the constructor. Extraction and parse
 * errors are logged rather than thrown, and cleanup runs in every case.
 */
using System;
using UnityEngine;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Главный класс парсинга.
/// </summary>
public class KMZParser
{
    private readonly string _fileName;
    private readonly string _tempDir;

    public KMZParser(string path)
    {
        _fileName = Path.GetFileName(path);

        // A new GUID folder keeps repeated or concurrent extractions of the same archive apart.
        _tempDir = Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString());
        Directory.CreateDirectory(_tempDir);
        try
        {
            ZipFile.ExtractToDirectory(path, _tempDir);
            string kmlPath = FindMainKmlFile(_tempDir);
            if (!string.IsNullOrEmpty(kmlPath))
            {
                // KMLParser parses synchronously in its constructor, so the KML is fully read
                // before the finally block deletes the folder.
                new KMLParser(kmlPath);
            }
            else
            {
                Debug.LogError($"Main KML file not found in KMZ archive: {_fileName}");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to parse KMZ file {_fileName}: {e.Message}");
        }
        finally
        {
            CleanupTempFiles();
        }
    }

    private string FindMainKmlFile(string directory)
    {
        // doc.kml at the archive root is preferred. Otherwise the first .kml found in any
        // subfolder is used, in whatever order the file system lists them.
        string mainKmlPath = Path.Combine(directory, "doc.kml");
        if (File.Exists(mainKmlPath))
        {
            return mainKmlPath;
        }


        string[] kmlFiles = Directory.GetFiles(directory, "*.kml", SearchOption.AllDirectories);
        if (kmlFiles.Length == 0)
        {
            return null;
        }

        return kmlFiles[0];
    }

    private void CleanupTempFiles()
    {
        try
        {
            if (Directory.Exists(_tempDir))
            {
                Directory.Delete(_tempDir, true);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Failed to clean up temp files: {e.Message}");
        }
    }
}
