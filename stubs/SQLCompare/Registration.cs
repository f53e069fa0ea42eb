// Stand-in for the comparison engine library's registration defaults.
namespace ZalriLio.SQLCompare.Engine.Registration;

public static class DatabaseDefaults
{
    /// <summary>
    /// Adds what a fresh database holds, as Database.Register would read it.
    /// </summary>
    public static void CreateDefaultObjects(Database database) => database.Objects.Add(DatabaseObject.Schema("dbo"));
}
