// Stand-in for the comparison tool's engine interface and results.
using ZalriLio.GarvoRia.DomainTypes;
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.FileSystem;
using ZalriLio.GarvoRia.Reporting;
using ZalriLio.GarvoRia.Telemetry;
using Difference = ZalriLio.GarvoRia.CompareEngineApi.Output.Difference;

namespace ZalriLio.GarvoRia.CompareEngineApi.Engine;

/// <summary>
/// What the tool calls on an engine that it loads.
/// </summary>
public interface ICompareEngine
{
    ModelResult ModelDefault(GenericOptions options);

    FileContents ModelFile(ExistingFilePath filePath, GenericOptions options);

    Task<ModelResult> ModelLive(ConnectionInfo connectionInfo, GenericModelLiveOptions options, IRgcProgressReporter progress);

    ModelResult ModelFolder(ExistingFolderPath sourceFolder, GenericOptions options, IRgcProgressReporter progress);

    ComparisonResult Compare(ExistingFilePath sourceFile, ExistingFilePath targetFile, GenericOptions options, IRgcProgressReporter progress);

    ScriptGenerationResult GenerateScript(FileContents sourceModel, FileContents targetModel,
        GenericDeploymentOptions options, IRgcProgressReporter progress);

    ScriptCollection GenerateFolder(FileContents sourceModel, GenericOptions options, IRgcProgressReporter progress);

    ScriptCollection GenerateGoalFolder(FileContents sourceModel, FileContents targetModel,
        GenericDeploymentOptions options, IRgcProgressReporter progress);

    Task<FurData> RunScript(ConnectionInfo target, ScriptFile sql, GenericOptions options, IRgcProgressReporter progress);

    EngineMetadata GetMetadata();
}

public record ModelResult(FileContents Model, FurData FurData);

public record ComparisonResult(IEnumerable<Difference> Differences, FurData FurData);

public record DeploymentWarning(string MessageTypeId, string Text);

public record DeploymentScript(string Script, DeploymentWarning[] Warnings);

public record ScriptGenerationResult(DeploymentScript Script, FurData FurData);

/// <summary>
/// The scripts of a folder; no operation of this engine gives one.
/// </summary>
public record ScriptCollection;

[Flags]
public enum SupportedOperations
{
    Compare = 1,
    ModelFile = 2,
    ModelLive = 4,
    Deploy = 8,
}

public record ObjectTypeMetadata(string Id, string DisplayName, string DisplayNamePlural, bool IsGroup);

public record EngineMetadata(SupportedOperations SupportedOperations, ObjectTypeMetadata[] ObjectTypes, OptionsPerCommand Options);

public class OptionsPerCommand(
    OptionMetadata[] modelDefault,
    OptionMetadata[] modelLive,
    OptionMetadata[] compare,
    OptionMetadata[] deploy)
{
    public OptionMetadata[] ModelDefault { get; } = modelDefault;
    public OptionMetadata[] ModelLive { get; } = modelLive;
    public OptionMetadata[] Compare { get; } = compare;
    public OptionMetadata[] Deploy { get; } = deploy;
}
