// Replacement for the connection string converter library: JDBC URLs in, ADO.NET strings out.
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using ZalriLio.ConnectionStringConverter.ModelConverters.SqlServer;

namespace ZalriLio.ConnectionStringConverter.StringConverters.SqlServer;

public class JdbcSqlServerConnectionStringConverter
{
    private const string Prefix = "jdbc:sqlserver://";

    /// <summary>
    /// Reads jdbc:sqlserver://host[\instance][:port][;key=value...]; a wrong prefix, an unknown key,
    /// a bad port or a bad value is an error.
    /// </summary>
    public ConversionResult<JdbcSqlServerConnection> FromConnectionString(string url)
    {
        if (!url.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            return new(null, [$"A SQL Server JDBC URL starts with {Prefix}"]);

        var errors = new List<string>();
        var parts = url[Prefix.Length..].Split(';');
        var server = Regex.Match(parts[0], @"^([^\\:]*)(?:\\([^:]*))?(?::(.*))?$");
        var connection = new JdbcSqlServerConnection
        {
            Host = server.Groups[1].Value,
            InstanceName = server.Groups[2].Success ? server.Groups[2].Value : null,
        };
        if (server.Groups[3].Success)
            connection.Port = int.TryParse(server.Groups[3].Value, out var port) && port is > 0 and < 65536
                ? port
                : Invalid<int>("port", server.Groups[3].Value);

        foreach (var property in parts.Skip(1).Where(x => x.Trim() != ""))
        {
            var pair = property.Split('=', 2);
            var (key, value) = (pair[0].Trim(), pair.ElementAtOrDefault(1)?.Trim() ?? "");
            switch (key.ToLowerInvariant())
            {
                case "databasename": connection.DatabaseName = value; break;
                case "user": connection.UserName = value; break;
                case "password": connection.Password = value; break;
                case "applicationname": connection.ApplicationName = value; break;
                case "encrypt": connection.Encrypt = Boolean(key, value); break;
                case "trustservercertificate": connection.TrustServerCertificate = Boolean(key, value); break;
                case "integratedsecurity": connection.IntegratedSecurity = Boolean(key, value); break;
                case "logintimeout":
                    connection.LoginTimeout = int.TryParse(value, out var seconds) ? seconds : Invalid<int>(key, value);
                    break;
                default: errors.Add($"Unknown JDBC property '{key}'"); break;
            }
        }
        return new(connection, errors);

        bool? Boolean(string key, string value) => bool.TryParse(value, out var flag) ? flag : Invalid<bool>(key, value);

        T? Invalid<T>(string key, string value) where T : struct
        {
            errors.Add($"'{value}' is not a valid {key}");
            return null;
        }
    }
}

public class AdoSqlServerConnectionStringConverter
{
    public ConversionResult<string> ToConnectionString(AdoSqlServerConnection ado)
    {
        var builder = new SqlConnectionStringBuilder { DataSource = ado.DataSource };
        var values = new Dictionary<string, object?>
        {
            ["Initial Catalog"] = ado.InitialCatalog,
            ["User ID"] = ado.UserId,
            ["Password"] = ado.Password,
            ["Application Name"] = ado.ApplicationName,
            ["Encrypt"] = ado.Encrypt,
            ["Trust Server Certificate"] = ado.TrustServerCertificate,
            ["Connect Timeout"] = ado.ConnectTimeout,
            ["Integrated Security"] = ado.IntegratedSecurity,
        };
        foreach (var (key, value) in values.Where(x => x.Value != null))
            builder[key] = value;
        return new(builder.ConnectionString, []);
    }
}
