// Stand-in for the comparison engine library's deployment interfaces.
using ZalriLio.SQLCompare.Engine;

namespace ZalriLio.Shared.ComparisonInterfaces.Deployment;

public enum WarningSeverity
{
    Low,
    Medium,
    High,
}

public interface IDeploymentMessage
{
    IDatabaseObject? DatabaseObject { get; }
    WarningSeverity WarningSeverity { get; }
    string Text { get; }
    string MessageTypeID { get; }
}
