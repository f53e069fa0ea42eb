// Stand-in for the comparison engine library's filters.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalriLio.SQLCompare.Engine.Filter;

/// <summary>
/// Leaves out the differences of the excluded object types; an empty filter keeps everything.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public record DifferenceFilter(ObjectType[] Exclude)
{
    public DifferenceFilter() : this([])
    {
    }

    public IEnumerable<Difference> FilterDifferences(IEnumerable<Difference> differences) =>
        differences.Where(x => !Exclude.Contains((x.ObjectIn1 ?? x.ObjectIn2)!.ObjectType));
}

/// <summary>
/// A filter saved as a JSON file such as {"Exclude": ["View", "StoredProcedure"]}.
/// </summary>
public record NamedFilter(string Name, DifferenceFilter Filter)
{
    public static NamedFilter LoadFromDisk(string path) => new(
        Path.GetFileNameWithoutExtension(path),
        JsonSerializer.Deserialize<DifferenceFilter>(File.ReadAllText(path), Database.Json)
        ?? throw new InvalidDataException($"{path} holds no filter"));
}
