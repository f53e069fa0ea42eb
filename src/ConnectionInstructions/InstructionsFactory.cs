/*
 * Builds SQL Server connection instructions from an ADO connection string, and records server info
 * messages raised on a connection. FromConnectionString returns a factory that sets the requested
 * database on one captured builder before opening each connection. The recorder's session
 * subscribes to InfoMessage when created and unsubscribes in StopRecording.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.SqlClient;
using ZalriLio.Shared.ComparisonInterfaces.SqlServer;

namespace ZalriLio.GarvoRia.SqlCompareEngine.ConnectionInstructions;

[ExcludeFromCodeCoverage]
public static class InstructionsFactory
{
    public static DbConnectionInstructions FromConnectionString(string connectionString)
    {
        // The builder is captured by the lambda below, so every connection request reuses and
        // mutates this same instance.
        var dcsb = new SqlConnectionStringBuilder {ConnectionString = connectionString};
            
        return new DbConnectionInstructions(
            dcsb.InitialCatalog,
            db =>
            {
                // Both keyword spellings are set to the requested name, so the string built next
                // targets db rather than the catalog parsed from the original string.
                dcsb.Add("Database", db);
                dcsb.Add("Initial Catalog", db);
                return new SqlConnection(dcsb.ConnectionString);
            },
            new SqlServerLogRecorder(),
            dcsb.DataSource);
    }
}

[ExcludeFromCodeCoverage]
public class SqlServerLogRecorder : ISqlServerLogRecorder
{
    public ISqlServerLogRecorderSession StartSession(IDbConnection connection, Action<string> onError)
    {
        return new SqlServerLogRecorderSession(connection, onError);
    }
}

internal sealed class SqlServerLogRecorderSession : ISqlServerLogRecorderSession
{
    private readonly Action<string> _onError;
    private readonly ICollection<string> _errors;
    private readonly SqlConnection _conn;

    public SqlServerLogRecorderSession(IDbConnection connection, Action<string> onError)
    {
        _errors = new List<string>();
        _onError = onError;
        // Only SqlConnection exposes InfoMessage, so any other IDbConnection is rejected with
        // ArgumentException before subscribing.
        _conn = (connection as SqlConnection) ?? throw new ArgumentException("Connection must be of type SqlConnection");
        _conn.InfoMessage += SqlInfoMessageEventHandler;
    }
    public IReadOnlyCollection<string> StopRecording()
    {
        // Unsubscribing first stops later server messages from reaching this session once its
        // results are returned.
        _conn.InfoMessage -= SqlInfoMessageEventHandler;
        // ToList returns a new list, so callers get a snapshot that does not share the internal
        // collection.
        return _errors.ToList();
    }
    
    private void SqlInfoMessageEventHandler(object sender, SqlInfoMessageEventArgs args)
    {
        // One event can carry several SqlError entries; each is stored and forwarded to the
        // callback in the order given.
        foreach (SqlError err in args.Errors)
        {
            _errors.Add(err.Message);
            _onError(err.Message);
        }
    }
}
