using System;
using System.Linq;
using System.Reflection;
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.Error;
using ZalriLio.GarvoRia.EngineShared.Options;
using ZalriLio.SQLCompare.Engine;
using Options = ZalriLio.SQLCompare.Engine.Options;

namespace ZalriLio.GarvoRia.SqlCompareEngine;

/// <summary>
/// Turns the option's string list into SQL Compare engine options, reporting an ENGINE_OPTIONS
/// error with the engine's message when they don't parse.
/// </summary>
public class EngineOptionsOption : IEngineOption<Options>
{
    public bool TryParse(
        GenericOptions input,
        // ReSharper disable once RedundantNullableFlowAttribute
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out object? result,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out (ErrorCode code, SensitiveString message)? error)
    {
        if (!OptionDescriptorShared.TryParse(Metadata, input, out result, out error))
        {
            return false;
        }

        RgcAssertions.FailIf(result == null, SensitiveString.KnownSafe($"result == null"));

        // The shared parser yields the comma-split list; it is rejoined so Options.FromString sees
        // one comma-separated string, e.g. ["A","B"] becomes "A,B".
        var value = (string[]) result!;

        try
        {
            result = Options.FromString(string.Join(",", value));
            error = null;
            return true;
        }
        catch (Exception e)
        {
            error = (ErrorCode.ENGINE_OPTIONS, SensitiveString.From($"Failed to parse engine options: {e.Message}"));
            return false;
        }
    }

    /// <summary>
    /// The default value is the engine's own default options rendered as a string, so omitting the
    /// option matches Options.Default.
    /// </summary>
    public OptionMetadata Metadata { get; } = new(
        "options",
        "engine options",
        "Comma-separated list of SQL Compare options.",
        true,
        DefaultOptionsString,
        true,
        ValidSqlCompareOptions,
        true,
        ["schema-options"]
    );

    /*
     * This is here to produce better error messages, but isn't sufficient since SQL Compare doesn't always use the
     * options it's given on the command line, so any validation done here will fail to account for that.
     */
    private static string[] ValidSqlCompareOptions { get; } = typeof(Options)
        .GetFields(BindingFlags.Static | BindingFlags.Public)
        .Where(x => x.FieldType == typeof(Options))
        .Select(x => x.Name)
        .ToArray();

    private static string DefaultOptionsString { get; } = Options.Default.ToString();
}
