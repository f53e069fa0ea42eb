// The comparison tool's part, which is not in this repo: creates the engine and runs one of its
// operations from the command line, e.g. `compare source.json target.json options=IgnoreCase`.
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using ZalriLio.GarvoRia.CompareEngineApi.Engine;
using ZalriLio.GarvoRia.DomainTypes;
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.Error;
using ZalriLio.GarvoRia.FileSystem;
using ZalriLio.GarvoRia.Reporting;
using ZalriLio.GarvoRia.Shared.Reporting;
using ZalriLio.GarvoRia.SqlCompareEngine;
using ZalriLio.GarvoRia.Telemetry;

// An argument made of a key of word characters or hyphens, an equals sign and any value is an
// option; every other argument after the command is positional, so `model-file schema.json depth=2
// x` gives arguments [schema.json, x] and values {depth: 2}.
var optionPattern = new Regex(@"^([\w-]+)=(.*)$");
var arguments = args.Skip(1).Where(x => !optionPattern.IsMatch(x)).ToArray();
// ToDictionary throws on a repeated key, and because this runs before the try, giving an option
// twice ends the program with an unhandled exception instead of exit code 1.
var values = args.Skip(1).Select(x => optionPattern.Match(x)).Where(x => x.Success)
    .ToDictionary(x => x.Groups[1].Value, x => x.Groups[2].Value);
var options = new GenericOptions(values);
var reporting = new ConsoleReporting();
var engine = new SqlCompareEngine(reporting);

try
{
    // Positional arguments are read by index, and a missing one throws inside the try and exits
    // with 1. For run-script the URL is argument 0, the script argument 1, and the credentials
    // arguments 2 and 3. An unknown or absent command gives null, which the switch below turns
    // into the usage error.
    object? result = args.FirstOrDefault() switch
    {
        "metadata" => engine.GetMetadata(),
        "model-default" => engine.ModelDefault(options),
        "model-file" => engine.ModelFile(Existing(0), options),
        "model-live" => await engine.ModelLive(Connection(1), new GenericModelLiveOptions(values), reporting),
        "model-folder" => engine.ModelFolder(new ExistingFolderPath(arguments[0]), options, reporting),
        "compare" => engine.Compare(Existing(0), Existing(1), options, reporting),
        "generate-script" => engine.GenerateScript(Read(0), Read(1), new GenericDeploymentOptions(values), reporting),
        "generate-folder" => engine.GenerateFolder(Read(0), options, reporting),
        "generate-goal-folder" => engine.GenerateGoalFolder(Read(0), Read(1), new GenericDeploymentOptions(values), reporting),
        "run-script" => await engine.RunScript(Connection(2), new ScriptFile(Read(1).Contents), options, reporting),
        _ => null,
    };
    // Splits a result into what goes to standard output and the usage data that goes to standard
    // error. A bare FurData, as run-script returns, prints only that data. Any other result, such
    // as the metadata or the FileContents of model-file, is printed whole.
    var (output, furData) = result switch
    {
        ModelResult x => ((object?)x.Model, (FurData?)x.FurData),
        ComparisonResult x => (x.Differences, x.FurData),
        ScriptGenerationResult x => (x.Script, x.FurData),
        FurData x => (null, x),
        null => throw new ArgumentException("usage: COMMAND ARGS [key=value ...], COMMAND being one of metadata, model-default, "
            + "model-file, model-live, model-folder, compare, generate-script, generate-folder, generate-goal-folder, run-script"),
        _ => (result, null),
    };
    var json = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
    if (output != null)
        Console.WriteLine(output is FileContents model ? model.Contents : JsonSerializer.Serialize(output, json));
    if (furData != null)
        Console.Error.WriteLine(JsonSerializer.Serialize(furData.Properties, json));
    return 0;
}
catch (Exception e)
{
    // An RgcException is prefixed with its code, giving for example "FILE_NOT_FOUND: File not
    // found: a.json".
    Console.Error.WriteLine(e is RgcException error ? $"{error.Code}: {error.Message}" : e.Message);
    return 1;
}

// Fails with FILE_NOT_FOUND before the engine is called when the named file does not exist.
ExistingFilePath Existing(int index) => new FilePath(arguments[index]).AssertExists();

// The engine gets the whole text of the file, not its path.
FileContents Read(int index) => new(File.ReadAllText(Existing(index).Value));

// The URL, then the user and password when given.
ConnectionInfo Connection(int credentials) =>
    new(arguments[0], arguments.ElementAtOrDefault(credentials), arguments.ElementAtOrDefault(credentials + 1));

/// <summary>
/// Log lines go to standard error, so they never mix with the result on standard output. The same
/// object is handed in as the progress reporter.
/// </summary>
class ConsoleReporting : IRgcLogger, IRgcProgressReporter
{
    /// <summary>
    /// Writes the text whether or not the message is marked safe.
    /// </summary>
    public void Log(SensitiveString message) => Console.Error.WriteLine(message.Text);
}
