// Stand-in for the comparison tool's shared engine helpers.
using ZalriLio.GarvoRia.Error;
using ZalriLio.GarvoRia.Shared.Reporting;

namespace ZalriLio.GarvoRia.EngineShared.ConnectionStrings;

public static class ConnectionStringConversionLogging
{
    public static void LogConnectionStringConversion(IRgcLogger logger, SensitiveString from, SensitiveString to) =>
        logger.Log(new SensitiveString($"Converted connection string {from.Text} to {to.Text}", from.IsSafe && to.IsSafe));
}
