// Stand-in for the comparison engine library's script reading.
using System.Text.RegularExpressions;
using ZalriLio.SQLCompare.Engine.Deployment;

namespace ZalriLio.SQLCompare.Engine.ReadFromFolder;

public static class BlockLoader
{
    /// <summary>
    /// Splits a script into its batches on the GO lines.
    /// </summary>
    public static ExecutionBlock LoadFromString(string sql) => new(Regex
        .Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
        .Select(x => x.Trim())
        .Where(x => x != "")
        .ToList());
}
