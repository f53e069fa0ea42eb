// Replacement for the connection string converter library: SQL Server connection models.
namespace ZalriLio.ConnectionStringConverter.ModelConverters.SqlServer;

public record ConversionResult<T>(T? Result, IReadOnlyList<string> Errors)
{
    public T ResultOrThrowIfErrors() =>
        Errors.Count == 0 ? Result! : throw new FormatException(string.Join(Environment.NewLine, Errors));
}

public class JdbcSqlServerConnection
{
    public string Host { get; set; } = "";
    public string? InstanceName { get; set; }
    public int? Port { get; set; }
    public string? DatabaseName { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
    public string? ApplicationName { get; set; }
    public bool? Encrypt { get; set; }
    public bool? TrustServerCertificate { get; set; }
    public int? LoginTimeout { get; set; }
    public bool? IntegratedSecurity { get; set; }
}

public class AdoSqlServerConnection
{
    public string DataSource { get; set; } = "";
    public string? InitialCatalog { get; set; }
    public string? UserId { get; set; }
    public string? Password { get; set; }
    public string? ApplicationName { get; set; }
    public bool? Encrypt { get; set; }
    public bool? TrustServerCertificate { get; set; }
    public int? ConnectTimeout { get; set; }
    public bool? IntegratedSecurity { get; set; }
}

/// <summary>
/// Turns the JDBC model into the ADO.NET one; "host\instance" with port 1433 becomes the data source
/// "host\instance,1433".
/// </summary>
public class AdoSqlServerToJdbcSqlServerConverter
{
    public ConversionResult<AdoSqlServerConnection> Convert(JdbcSqlServerConnection jdbc) => new(new AdoSqlServerConnection
    {
        DataSource = jdbc.Host + (jdbc.InstanceName == null ? "" : $"\\{jdbc.InstanceName}") + (jdbc.Port == null ? "" : $",{jdbc.Port}"),
        InitialCatalog = jdbc.DatabaseName,
        UserId = jdbc.UserName,
        Password = jdbc.Password,
        ApplicationName = jdbc.ApplicationName,
        Encrypt = jdbc.Encrypt,
        TrustServerCertificate = jdbc.TrustServerCertificate,
        ConnectTimeout = jdbc.LoginTimeout,
        IntegratedSecurity = jdbc.IntegratedSecurity,
    }, []);
}
