/*
 * Reads the "filter-file" engine option and turns it into a SQL Compare DifferenceFilter loaded
 * from disk. An absent option still succeeds with a default-constructed filter. A blank value
 * fails with ENGINE_OPTIONS, and a load failure fails with ENGINE_FILTER_FILE carrying the
 * exception message.
 */
using System;
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.Error;
using ZalriLio.GarvoRia.EngineShared.Options;
using ZalriLio.GarvoRia.FileSystem;
using Filter = ZalriLio.SQLCompare.Engine.Filter;

namespace ZalriLio.GarvoRia.SqlCompareEngine;

public class FilterOption : IEngineOption<Filter.DifferenceFilter>
{
    public bool TryParse(
        GenericOptions input,
        // ReSharper disable once RedundantNullableFlowAttribute
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out object? result,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out (ErrorCode code, SensitiveString message)? error)
    {
        // An absent key is not an error: a new DifferenceFilter stands in, so callers get a filter
        // whenever this returns true.
        if (!Metadata.TryGet(input, out string? value))
        {
            result = new Filter.DifferenceFilter();
            error = null;
            return true;
        }

        // A key that is given with an empty or whitespace-only value, such as "   ", is rejected
        // rather than treated as absent.
        if (string.IsNullOrWhiteSpace(value))
        {
            result = null;
            error = (ErrorCode.ENGINE_OPTIONS,
                SensitiveString.KnownSafe(
                    $"Engine option {Metadata.Name} ({Metadata.Key}) requires a value if specified."));
            return false;
        }

        // This existence check runs outside the try, so anything it throws is not turned into an
        // ENGINE_FILTER_FILE error.
        ExistingFilePath path = new FilePath(value).AssertExists();

        try
        {
            result = Filter.NamedFilter.LoadFromDisk(path.Value).Filter;
        }
        catch (Exception e)
        {
            result = null;
            // The exception text is marked Unsafe, unlike the KnownSafe message above that is
            // built only from option metadata.
            error = (ErrorCode.ENGINE_FILTER_FILE, SensitiveString.Unsafe(e.Message));
            return false;
        }

        error = null;
        return true;
    }

    public OptionMetadata Metadata { get; } = new(
        "filter-file",
        "comparison filter",
        "The path to a SQL Compare comparison filter. Comparison filters can be created in the SQL Compare UI: https://docs.example/sc/reviewing-the-comparison-results/using-filters",
        true,
        null,
        false,
        null,
        true,
        null);
}
