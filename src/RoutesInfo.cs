/*
 * Process-wide table of loaded file data, keyed by string.
 */
using System.Collections.Generic;

public static class RoutesInfo
{
    public static Dictionary<string, FileData> FileData = new Dictionary<string, FileData>();
}
