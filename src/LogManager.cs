/*
 * Process-wide singleton that fans log calls out to registered ILoggerTarget objects. Log takes
 * the caller's file, member and line from caller attributes and uses the file name without
 * extension as sender. It appends member and line to the text and passes one LogMessage to every
 * target in list order. Warn and Critical forward their caller info, so the location reported is
 * their caller's.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

public sealed class LogManager
{
    private static readonly LogManager _instance = new();
    public static LogManager Instance => _instance;

    private readonly List<ILoggerTarget> _targets = new();

    private LogManager() { }

    public void Init(IEnumerable<ILoggerTarget> targets)
    {
        _targets.Clear();
        _targets.AddRange(targets);
    }

    public void AddTarget(ILoggerTarget target)
    {
        // Duplicates are skipped here, but Init copies its sequence as given.
        if (!_targets.Contains(target))
            _targets.Add(target);
    }

    public void RemoveTarget(ILoggerTarget target)
    {
        _targets.Remove(target);
    }

    public void ClearTargets()
    {
        _targets.Clear();
    }

    private void LogInternal(LogType type, string message, string sender)
    {
        var log = new LogMessage(type, sender, message);
        foreach (var target in _targets)
        {
            target.Log(log);
        }
    }

    public void Log(LogType type, string message, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
    {
        string fileName = Path.GetFileNameWithoutExtension(file);
        string fullMes = $"{message}  ({member}:{line})";
        LogInternal(type, fullMes, fileName);
    }

    public void Warn(string message, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
    {
        Log(LogType.Warning, message, file, member, line);
    }

    public void Critical(string message, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
    {
        Log(LogType.Critical, message, file, member, line);
    }
}
