// Stand-in for the comparison tool's usage data types.
namespace ZalriLio.GarvoRia.Telemetry;

public record FurData(IReadOnlyDictionary<string, string> Properties)
{
    public static FurData None { get; } = new(new Dictionary<string, string>());
}

public static class FurSupport
{
    public static FurData ApplyPrefixToFurData(string prefix, FurData data) =>
        new(data.Properties.ToDictionary(x => $"{prefix}-{x.Key}", x => x.Value));

    /// <summary>
    /// Merges the records into one; a key found in two of them throws.
    /// </summary>
    public static FurData CombineFurData(params FurData[] data) => new(data.SelectMany(x => x.Properties).ToDictionary());
}
