// Stand-in for the comparison engine library's shared interfaces.
namespace ZalriLio.Shared.ComparisonInterfaces;

/// <summary>
/// How an object differs between database 1 (the source) and database 2 (the target). The last four
/// names are the first four seen from the source: only in the source is added.
/// </summary>
public enum DifferenceType
{
    OnlyIn1,
    OnlyIn2,
    Different,
    Equal,
    Added = OnlyIn1,
    Deleted = OnlyIn2,
    Changed = Different,
    NoChange = Equal,
}
