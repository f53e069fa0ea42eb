/*
 * Parses generic option input into typed option records for two operations. Model building reads
 * only the engine options, while comparison also reads the filter file. Both operations share the
 * same static option instances, which serve as keys when GetValue reads back each parsed value.
 */
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.EngineShared.Options;
using ZalriLio.SQLCompare.Engine;
using Filter = ZalriLio.SQLCompare.Engine.Filter;

namespace ZalriLio.GarvoRia.SqlCompareEngine;

internal static class OptionsParsing
{
    public static readonly EngineOptionsOption EngineOptionsOption = new();
    public static readonly FilterOption FilterOption = new();

    public static ModelOptions ParseModelOptions(GenericOptions inputOptions)
    {
        // Only the engine options are registered here, so no filter is parsed for model building.
        var parser = new GenericOptionsParser([
            EngineOptionsOption
        ]);
        var parseResult = parser.Parse(inputOptions);

        var options = parseResult.GetValue(EngineOptionsOption);

        return new ModelOptions(options);
    }

    public static ComparisonOptions ParseComparisonOptions(GenericOptions inputOptions)
    {
        // Registering FilterOption means a comparison always receives a filter, and it falls back
        // to an empty DifferenceFilter when the key is absent.
        var parser = new GenericOptionsParser([
            EngineOptionsOption,
            FilterOption
        ]);
        var parseResult = parser.Parse(inputOptions);

        var options = parseResult.GetValue(EngineOptionsOption);
        var filter = parseResult.GetValue(FilterOption);

        return new ComparisonOptions(options, filter);
    }

    public record ModelOptions(Options Options);

    public record ComparisonOptions(Options Options, Filter.DifferenceFilter Filter);
}
