// Stand-in for the comparison tool's comparison output.
namespace ZalriLio.GarvoRia.CompareEngineApi.Output;

public record Difference(string Id, string Type, ObjectWithSql? Source, ObjectWithSql? Target);

public record ObjectWithSql(string ObjectType, string Name, string Owner, string Sql);
