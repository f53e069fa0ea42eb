// Stand-in for the comparison engine library's usage facts.
namespace ZalriLio.SQLCompare.Engine.Facts;

public static class DatabaseFurFacts
{
    /// <summary>
    /// The kind of database and how many objects of each type it holds.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, string>> GetPropertiesForDatabase(Database database, string kind) =>
        Enum.GetValues<ObjectType>()
            .Select(type => KeyValuePair.Create(
                $"{type.ToString().ToLowerInvariant()}-count",
                database.Objects.Count(x => x.ObjectType == type).ToString()))
            .Prepend(KeyValuePair.Create("kind", kind));
}
