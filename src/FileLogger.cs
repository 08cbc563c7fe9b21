/*
 * Helpers for a file log target that number sessions from existing log files, write a session
 * banner and mark lines by severity. GetNextSessionNumber scans a directory, WriteHeader
 * overwrites the file at _path with a banner carrying _sessionNumber, and FormatForFile prefixes a
 * message with a severity mark.
 */
using System;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Text;

public class FileLogger : ILoggerTarget
{
    private readonly object _lock = new();
    private readonly string _path;
    private readonly int _sessionNumber;

    public FileLogger()
    {
    }

    /// <summary>
    /// Returns one more than the highest number after 'Session_', e.g. Session_003.log and
    /// Session_010.log give 11; names whose suffix is not an integer are skipped, and an empty
    /// folder or any exception gives 1.
    /// </summary>
    private static int GetNextSessionNumber(string runtimeDir)
    {
        try
        {
            var logFiles = Directory.GetFiles(runtimeDir, "Session_*.log");
            if (logFiles.Length == 0)
                return 1;

            int maxNumber = 0;
            foreach (var file in logFiles)
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (name.StartsWith("Session_"))
                {
                    if (int.TryParse(name.Substring("Session_".Length), out int num))
                        maxNumber = Math.Max(maxNumber, num);
                }
            }
            return maxNumber + 1;
        }
        catch
        {
            return 1;
        }
    }

    private void WriteHeader()
    {
        try
        {
            var header = new StringBuilder();
            header.AppendLine("===========================================");
            // D3 pads the number to three digits, e.g. 7 becomes 007.
            header.AppendLine($"   Session #{_sessionNumber:D3}");
            header.AppendLine($"   Started: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            header.AppendLine($"   Unity: {Application.unityVersion}");
            header.AppendLine($"   Platform: {Application.platform}");
            header.AppendLine("===========================================");
            header.AppendLine();

            // WriteAllText replaces any existing file; failures are logged to the console, not
            // thrown.
            File.WriteAllText(_path, header.ToString(), Encoding.UTF8);
        }
        catch (Exception ex)
        {
            Debug.LogError($"[FileLogger] Failed to create log file: {ex.Message}");
        }
    }

    private static string FormatForFile(ILogMessage log)
    {
        string msg = log.ToString();
        return log.Type switch
        {
            LogType.Warning => $"⚠️{msg}",
            LogType.Critical => $"❌{msg}",
            _ => msg,
        };
    }

    public void Log(ILogMessage log)
    {

    }
}
