/*
 * Reports the platform and CPU architecture the process runs as, plus the application version. On
 * macOS it reads kernel values through libc's sysctlbyname. A process translated by Rosetta is
 * reported as Intel even on Apple Silicon; otherwise the hardware decides between ARM64 and Intel.
 * Elsewhere only Windows is recognised.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class BuildInfo
{
    public enum Architecture
    {
        Unknown,
        Windows,
        macOS_ARM64, // M1/M2
        macOS_Intel
    }

    public static Architecture GetBuildArchitecture
    {
        get
        {
            if (IsRunningOnRosetta())
                return Architecture.macOS_Intel;
            else
                return GetProcessorArchitecture;
        }
    }

    /// <summary>
    /// Какой процессор реально под капотом (Rosetta или нативный)
    /// </summary>
    public static Architecture GetProcessorArchitecture {
        get { 
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                 return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Architecture.Windows : Architecture.Unknown;
            if (IsAppleSilicon())
                 return Architecture.macOS_ARM64;
            else
                 return Architecture.macOS_Intel;
        }
    }

    /// <summary>
    /// Returns true only when the call succeeds, returns at least one byte and that byte is 1. Any
    /// exception from the native call, such as libc failing to load on Windows, gives false, which
    /// lets GetBuildArchitecture call this on every platform.
    /// </summary>
    private static bool IsRunningOnRosetta()
    {
        try
        {
            byte[] result = new byte[4];
            uint resultLen = (uint)result.Length;

            if (sysctlbyname("sysctl.proc_translated", result, ref resultLen, null, 0) == 0 && resultLen >= 1)
                return result[0] == 1;

            return false;
        }
        catch
        {
            return false;
        }
    }
    private static bool IsAppleSilicon()
    {
        try
        {
            byte[] result = new byte[4];
            uint resultLen = (uint)result.Length;

            return sysctlbyname("hw.optional.arm64", result, ref resultLen, null, 0) == 0 && result[0] == 1;
        }
        catch
        {
            return false;
        }

    }

    [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "sysctlbyname")]
    private static extern int sysctlbyname(string name, byte[] oldp, ref uint oldlenp, byte[] newp, uint newlen);

    public static string GetVersion =>
        Application.version;
}
