/*
 * Times a block inside a using statement and reports slow runs through LogManager. The stopwatch
 * starts in the constructor and stops on the first Dispose, and later Dispose calls do nothing.
 * Runs above thresholdMs are logged with name, elapsed time, caller location and any AddInfo text,
 * as a warning or, above criticalThresholdMs, as critical.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

public struct PerformanceScope : IDisposable
{
    private readonly Stopwatch _sw;
    private readonly string _name;
    private readonly int _thresholdMs;
    private readonly int _criticalThresholdMs;
    private readonly string _callerFile;
    private readonly string _callerMember;
    private readonly int _callerLine;
    private StringBuilder _extraInfo;
    private bool _disposed;

    /// <summary>
    /// Compares with the critical threshold, not thresholdMs, and reads the running time until
    /// Dispose.
    /// </summary>
    public bool IsExceeded => _sw.ElapsedMilliseconds > _criticalThresholdMs;

    /// <summary>
    /// A scope made with no arguments takes the defaults too (its caller is not known).
    /// </summary>
    public PerformanceScope() : this(100, callerFile: "", callerMember: "", callerLine: 0)
    {
    }

    public PerformanceScope(int thresholdMs = 100, int criticalThresholdMs = 10000, string name = null,
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = 0)
    {
        _name = name;
        _thresholdMs = thresholdMs;
        _criticalThresholdMs = criticalThresholdMs;
        _callerFile = callerFile;
        _callerMember = callerMember;
        _callerLine = callerLine;
        _extraInfo = null;
        _disposed = false;
        _sw = Stopwatch.StartNew();
    }

    public void AddInfo(string info)
    {
        // The builder is made on first use only, so scopes without extra info allocate none.
        _extraInfo ??= new StringBuilder();
        _extraInfo.AppendLine(info);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _sw.Stop();
        long elapsedMs = _sw.ElapsedMilliseconds;
        // e.g. with defaults, 80 ms logs nothing, 250 ms logs a warning and 12000 ms logs a
        // critical.
        if (elapsedMs <= _thresholdMs) return;

        string fileName = Path.GetFileNameWithoutExtension(_callerFile);
        string baseMessage = $"{_name} took {elapsedMs} ms  ({_callerMember}:{_callerLine})";
        string extra = _extraInfo?.ToString()?.Trim();
        // Extra info follows on new lines, trimmed at both ends.
        string fullMessage = string.IsNullOrEmpty(extra) ? baseMessage : baseMessage + "\n" + extra;

        if (elapsedMs > _criticalThresholdMs)
        {
            LogManager.Instance.Critical($"{fileName}: {fullMessage}");
        }
        else
        {
            LogManager.Instance.Warn($"{fileName}: {fullMessage}");
        }
    }
}
