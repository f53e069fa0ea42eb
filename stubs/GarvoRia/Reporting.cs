// Stand-in for the comparison tool's progress reporting.
namespace ZalriLio.GarvoRia.Reporting;

/// <summary>
/// Handed in by the tool; this engine calls none of its members.
/// </summary>
public interface IRgcProgressReporter;
