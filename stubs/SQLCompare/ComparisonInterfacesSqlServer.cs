// Stand-in for the comparison engine library's SQL Server connection interfaces.
using System.Data;

namespace ZalriLio.Shared.ComparisonInterfaces.SqlServer;

public record DbConnectionInstructions(
    string DatabaseName,
    Func<string, IDbConnection> Connect,
    ISqlServerLogRecorder LogRecorder,
    string ServerName)
{
    public IDbConnection ConnectToDatabase(string databaseName) => Connect(databaseName);
}

public interface ISqlServerLogRecorder
{
    ISqlServerLogRecorderSession StartSession(IDbConnection connection, Action<string> onError);
}

public interface ISqlServerLogRecorderSession
{
    IReadOnlyCollection<string> StopRecording();
}
