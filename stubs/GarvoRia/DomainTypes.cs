// Stand-in for the comparison tool's domain types.
namespace ZalriLio.GarvoRia.DomainTypes;

public record ConnectionInfo(string JdbcUrl, string? Username, string? Password);

public record ScriptFile(string ScriptContents);
