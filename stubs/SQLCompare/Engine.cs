// Stand-in for the schema comparison engine library, not the engine: a database is a list of
// objects, each with the CREATE text that makes it, compared by type and name.
using System.Data;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using ZalriLio.Shared.ComparisonInterfaces;
using ZalriLio.Shared.ComparisonInterfaces.SqlServer;

namespace ZalriLio.SQLCompare.Engine;

/// <summary>
/// In the order they are created in; they are dropped in the reverse order.
/// </summary>
public enum ObjectType
{
    Schema,
    Table,
    View,
    StoredProcedure,
    Function,
}

public interface IDatabaseObject
{
    ObjectType ObjectType { get; }
    string Name { get; }
    string Owner { get; }
    string FullyQualifiedName { get; }
    string QualifiedName { get; }
    string ScriptObject(Options options);
}

/// <summary>
/// A schema has no owner.
/// </summary>
public record DatabaseObject(ObjectType ObjectType, string Owner, string Name, string Definition) : IDatabaseObject
{
    public static DatabaseObject Schema(string name) => new(ObjectType.Schema, "", name, $"CREATE SCHEMA [{name}]");

    [JsonIgnore]
    public string QualifiedName => Owner == "" ? $"[{Name}]" : $"[{Owner}].[{Name}]";

    [JsonIgnore]
    public string FullyQualifiedName => QualifiedName;

    public string ScriptObject(Options options) => Definition;
}

/// <summary>
/// A set of the named options below.
/// </summary>
public sealed class Options
{
    public static readonly Options IgnoreWhiteSpace = new(1);
    public static readonly Options IgnoreCase = new(2);

    public static Options Default => IgnoreWhiteSpace;

    private static readonly FieldInfo[] Named = typeof(Options).GetFields(BindingFlags.Public | BindingFlags.Static);

    private readonly int _flags;

    private Options(int flags) => _flags = flags;

    public bool Has(Options option) => (_flags & option._flags) == option._flags;

    /// <summary>
    /// Reads names such as "IgnoreWhiteSpace,IgnoreCase"; an unknown name throws.
    /// </summary>
    public static Options FromString(string names) => new(names
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(name => Named.FirstOrDefault(x => x.Name == name)?.GetValue(null) as Options
                        ?? throw new ArgumentException($"Unknown option '{name}'"))
        .Aggregate(0, (flags, option) => flags | option._flags));

    public override string ToString() => string.Join(",", Named.Where(x => Has((Options)x.GetValue(null)!)).Select(x => x.Name));
}

public record Difference(DifferenceType Type, IDatabaseObject? ObjectIn1, IDatabaseObject? ObjectIn2);

public class Database
{
    internal static readonly JsonSerializerOptions Json = new() { Converters = { new JsonStringEnumConverter() } };

    public List<DatabaseObject> Objects { get; private set; } = [];

    public void SaveToStream(Stream stream) => JsonSerializer.Serialize(stream, Objects, Json);

    public void LoadFromStream(Stream stream, Options options) =>
        Objects = JsonSerializer.Deserialize<List<DatabaseObject>>(stream, Json) ?? throw new InvalidDataException("The snapshot holds no database");

    /// <summary>
    /// Pairs the objects by type and name, this database being database 1, and gives one
    /// difference for each object or pair.
    /// </summary>
    public IReadOnlyList<Difference> CompareWith(Database other, Options options)
    {
        var unpaired = other.Objects.ToDictionary(Key, StringComparer.OrdinalIgnoreCase);
        var differences = new List<Difference>();
        foreach (var mine in Objects)
        {
            if (!unpaired.Remove(Key(mine), out var theirs))
                differences.Add(new Difference(DifferenceType.OnlyIn1, mine, null));
            else
                differences.Add(new Difference(
                    Same(mine, theirs, options) ? DifferenceType.Equal : DifferenceType.Different, mine, theirs));
        }
        differences.AddRange(unpaired.Values.Select(theirs => new Difference(DifferenceType.OnlyIn2, null, theirs)));
        return differences;
    }

    private static string Key(DatabaseObject x) => $"{x.ObjectType} {x.QualifiedName}";

    private static bool Same(DatabaseObject x, DatabaseObject y, Options options) => string.Equals(
        Normalize(x.Definition, options),
        Normalize(y.Definition, options),
        options.Has(Options.IgnoreCase) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    private static string Normalize(string sql, Options options) =>
        options.Has(Options.IgnoreWhiteSpace) ? Regex.Replace(sql, @"\s+", " ").Trim() : sql;

    /// <summary>
    /// Reads the schemas, tables with their columns, views, procedures and functions of the live
    /// database that the instructions name, while the log recorder listens on the connection.
    /// </summary>
    public void Register(DbConnectionInstructions instructions, Options options)
    {
        using var connection = instructions.ConnectToDatabase(instructions.DatabaseName);
        connection.Open();
        var session = instructions.LogRecorder.StartSession(connection, _ => { });

        var schemas = Read(connection, SchemasSql, row => DatabaseObject.Schema(row.GetString(0)));
        var tables = Read(connection, ColumnsSql, row => (Owner: row.GetString(0), Table: row.GetString(1),
                Column: $"[{row.GetString(2)}] {row.GetString(3)} {(row.GetBoolean(4) ? "NULL" : "NOT NULL")}"))
            .GroupBy(x => (x.Owner, x.Table))
            .Select(table => new DatabaseObject(ObjectType.Table, table.Key.Owner, table.Key.Table,
                $"CREATE TABLE [{table.Key.Owner}].[{table.Key.Table}]\n(\n    {string.Join(",\n    ", table.Select(x => x.Column))}\n)"));
        var modules = Read(connection, ModulesSql, row => new DatabaseObject(
            Enum.Parse<ObjectType>(row.GetString(2)), row.GetString(0), row.GetString(1), row.GetString(3)));

        var errors = session.StopRecording();
        if (errors.Count > 0)
            throw new InvalidOperationException($"SQL Server reported errors while reading the database: {string.Join(" ", errors)}");
        Objects = [.. schemas, .. tables, .. modules];
    }

    private static List<T> Read<T>(IDbConnection connection, string sql, Func<IDataRecord, T> map)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        using var reader = command.ExecuteReader();
        var rows = new List<T>();
        while (reader.Read())
            rows.Add(map(reader));
        return rows;
    }

    // dbo, and the schemas that users made: the system and role schemas are left out.
    private const string SchemasSql = "SELECT name FROM sys.schemas WHERE schema_id = 1 OR schema_id BETWEEN 5 AND 16383";

    private const string ColumnsSql = """
        SELECT s.name, t.name, c.name, ty.name + CASE
                WHEN ty.name IN ('char', 'varchar', 'binary', 'varbinary')
                    THEN '(' + IIF(c.max_length = -1, 'max', CAST(c.max_length AS varchar(5))) + ')'
                WHEN ty.name IN ('nchar', 'nvarchar')
                    THEN '(' + IIF(c.max_length = -1, 'max', CAST(c.max_length / 2 AS varchar(5))) + ')'
                WHEN ty.name IN ('decimal', 'numeric')
                    THEN '(' + CAST(c.precision AS varchar(3)) + ',' + CAST(c.scale AS varchar(3)) + ')'
                ELSE '' END,
            c.is_nullable
        FROM sys.tables t
        JOIN sys.schemas s ON s.schema_id = t.schema_id
        JOIN sys.columns c ON c.object_id = t.object_id
        JOIN sys.types ty ON ty.user_type_id = c.user_type_id
        WHERE t.is_ms_shipped = 0
        ORDER BY s.name, t.name, c.column_id
        """;

    private const string ModulesSql = """
        SELECT s.name, o.name, CASE o.type WHEN 'V' THEN 'View' WHEN 'P' THEN 'StoredProcedure' ELSE 'Function' END,
            m.definition
        FROM sys.objects o
        JOIN sys.schemas s ON s.schema_id = o.schema_id
        JOIN sys.sql_modules m ON m.object_id = o.object_id
        WHERE o.is_ms_shipped = 0 AND o.type IN ('V', 'P', 'FN', 'IF', 'TF')
        """;
}
