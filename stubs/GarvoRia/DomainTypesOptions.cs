// Stand-in for the comparison tool's option types.
namespace ZalriLio.GarvoRia.DomainTypes.Options;

/// <summary>
/// The options as the tool got them, key to value.
/// </summary>
public record GenericOptions(IReadOnlyDictionary<string, string> Values);

public record GenericDeploymentOptions(IReadOnlyDictionary<string, string> Values) : GenericOptions(Values);

public record GenericModelLiveOptions(IReadOnlyDictionary<string, string> Values)
{
    public GenericOptions AsGenericOptions() => new(Values);
}

public record OptionMetadata(
    string Key,
    string Name,
    string Description,
    bool IsEngineOption,
    string? DefaultValue,
    bool IsList,
    string[]? ValidValues,
    bool IsOptional,
    string[]? Aliases)
{
    /// <summary>
    /// Finds the option's value under its key or, failing that, under one of its aliases.
    /// </summary>
    public bool TryGet(GenericOptions input, out string? value)
    {
        string[] keys = [Key, .. Aliases ?? []];
        value = keys.Where(input.Values.ContainsKey).Select(key => input.Values[key]).FirstOrDefault();
        return value != null;
    }
}
