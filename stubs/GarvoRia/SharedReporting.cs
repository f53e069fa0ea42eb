// Stand-in for the comparison tool's logging.
using ZalriLio.GarvoRia.Error;

namespace ZalriLio.GarvoRia.Shared.Reporting;

public interface IRgcLogger
{
    void Log(SensitiveString message);
}
