// Stand-in for the comparison tool's shared option parsing.
using System.Diagnostics.CodeAnalysis;
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.Error;

namespace ZalriLio.GarvoRia.EngineShared.Options;

public interface IEngineOption
{
    OptionMetadata Metadata { get; }

    bool TryParse(
        GenericOptions input,
        [NotNullWhen(true)] out object? result,
        [NotNullWhen(false)] out (ErrorCode code, SensitiveString message)? error);
}

public interface IEngineOption<T> : IEngineOption;

public static class OptionDescriptorShared
{
    /// <summary>
    /// Gives the option's value, or its default when it is not given; a list option is split on
    /// commas into a string[]. A value outside the valid values is an ENGINE_OPTIONS error.
    /// </summary>
    public static bool TryParse(
        OptionMetadata metadata,
        GenericOptions input,
        out object? result,
        [NotNullWhen(false)] out (ErrorCode code, SensitiveString message)? error)
    {
        if (!metadata.TryGet(input, out var value))
            value = metadata.DefaultValue;

        string[] values = value == null ? []
            : metadata.IsList ? value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            : [value];
        var invalid = values.FirstOrDefault(x => metadata.ValidValues != null && !metadata.ValidValues.Contains(x));
        if (invalid != null)
        {
            result = null;
            error = (ErrorCode.ENGINE_OPTIONS, SensitiveString.From(
                $"'{invalid}' is not a valid value of {metadata.Key}; valid values: {string.Join(", ", metadata.ValidValues!)}"));
            return false;
        }

        result = metadata.IsList ? values : value;
        error = null;
        return true;
    }
}

public class GenericOptionsParser(IEnumerable<IEngineOption> options)
{
    /// <summary>
    /// Parses every option, throwing the first option's error that it meets.
    /// </summary>
    public GenericOptionsParseResult Parse(GenericOptions input) => new(options.ToDictionary(
        option => option,
        option => option.TryParse(input, out var result, out var error)
            ? result
            : throw new RgcException(error.Value.code, error.Value.message)));
}

public class GenericOptionsParseResult(IReadOnlyDictionary<IEngineOption, object> values)
{
    public T GetValue<T>(IEngineOption<T> option) => (T)values[option];
}
