// Stand-in for the comparison tool's difference kinds.
namespace ZalriLio.GarvoRia.Api;

public enum DifferenceType
{
    Added,
    Changed,
    Deleted,
    Same,
}
