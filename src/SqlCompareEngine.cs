/*
 * Implements the compare-engine operations for SQL Server using a Database model object. A model
 * is JSON holding an engine tag and the Database saved to a stream as base64. ModelDefault and
 * ModelLive produce that JSON, Compare reads it from files, and GenerateScript reads it from
 * strings before building deployment work. RunScript and live modelling turn a JDBC URL plus
 * optional credentials into an ADO connection string. The folder operations always throw.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalriLio.ConnectionStringConverter.ModelConverters.SqlServer;
using ZalriLio.ConnectionStringConverter.StringConverters.SqlServer;
using ZalriLio.GarvoRia.CompareEngineApi.Engine;
using ZalriLio.GarvoRia.DomainTypes;
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.EngineShared.ConnectionStrings;
using ZalriLio.GarvoRia.Error;
using ZalriLio.GarvoRia.FileSystem;
using ZalriLio.GarvoRia.Reporting;
using ZalriLio.GarvoRia.Shared.Reporting;
using ZalriLio.GarvoRia.Telemetry;
using ZalriLio.SQLCompare.Engine;
using ZalriLio.SQLCompare.Engine.Deployment;
using ZalriLio.SQLCompare.Engine.Model;
using ZalriLio.SQLCompare.Engine.Mappings;
using ZalriLio.SQLCompare.Engine.ReadFromFolder;
using ZalriLio.SQLCompare.Engine.Registration;
using DifferenceType = ZalriLio.GarvoRia.Api.DifferenceType;

namespace ZalriLio.GarvoRia.SqlCompareEngine;

using Difference = SQLCompare.Engine.Difference;
using SqlDifferenceType = ZalriLio.Shared.ComparisonInterfaces.DifferenceType;

public class SqlCompareEngine(IRgcLogger logger) : ICompareEngine
{
    public ModelResult ModelDefault(GenericOptions options)
    {
        // Starts from an empty target and adds the default objects, so the model describes a
        // database with nothing user-created.
        var database = ModelFactory.DatabaseFactory.CreateEmptyTarget(isToolboxMetadata: false);
        DatabaseDefaults.CreateDefaultObjects(database);

        using var stream = new MemoryStream();
        database.SaveToStream(stream);
        // The saved bytes are base64-encoded so they fit in the JSON string property of
        // SqlServerModel.
        var snapshot = Convert.ToBase64String(stream.ToArray());
        
        var transformedModel = new SqlServerModel(
            "sqlserver",
            snapshot
        );

        // Fur data is taken from the same Database instance that was just serialized.
        var furData = FurDataUtils.GetFurDataForDatabase(database);

        return new ModelResult(new FileContents(JsonSerializer.Serialize(transformedModel)), furData);
    }
    
    public FileContents ModelFile(ExistingFilePath filePath, GenericOptions options)
    {
        // The file text is returned as is, without checking that it is valid model JSON.
        return new FileContents(File.ReadAllText(filePath.Value));
    }
    
    public async Task<ModelResult> ModelLive(ConnectionInfo connectionInfo, GenericModelLiveOptions options, IRgcProgressReporter progress)
    {
        var modelOptions = OptionsParsing.ParseModelOptions(options.AsGenericOptions());
        
        // The username and password may be null; ToConnectionString then keeps whatever
        // credentials the URL carries.
        var (url, username, password) = connectionInfo;
        
        // The database is read from the live server while being registered, using the parsed model
        // options.
        var database = GetDatabase(url, username, password, modelOptions.Options);
        
        await using var stream = new MemoryStream();
        database.SaveToStream(stream);
        var snapshot = Convert.ToBase64String(stream.ToArray());
        
        var transformedModel = new SqlServerModel(
            "sqlserver",
            snapshot
        );

        var furData = FurDataUtils.GetFurDataForDatabase(database);

        return new ModelResult(new FileContents(JsonSerializer.Serialize(transformedModel)), furData);
    }

    public ModelResult ModelFolder(ExistingFolderPath sourceFolder, GenericOptions options, IRgcProgressReporter progress)
    {
        throw new RgcException(
            ErrorCode.RgcUnknownError,
            SensitiveString.KnownSafe("model-folder command not supported for SQL Compare Engine"));
    }

    public ComparisonResult Compare(ExistingFilePath sourceFile, ExistingFilePath targetFile, GenericOptions options, IRgcProgressReporter progress)
    {
        var comparisonOptions = OptionsParsing.ParseComparisonOptions(options);

        // Both files are loaded with the same options that are then passed to CompareWith.
        var server1Db = ReadSnapshot(sourceFile.Value, comparisonOptions.Options);
        var server2Db = ReadSnapshot(targetFile.Value, comparisonOptions.Options);

        // This type annotation helps the Rider analyzer understand the variance here
        IEnumerable<Difference> differences = server1Db.CompareWith(server2Db, comparisonOptions.Options);
        // The filter is applied after the comparison, so fur data and the returned differences
        // both see only the filtered set.
        differences = comparisonOptions.Filter.FilterDifferences(differences);

        var furData = FurDataUtils.GetFurDataForComparison(server1Db, server2Db, differences);
        
        return new ComparisonResult(ConvertDifferences(differences), furData);
    }

    public ScriptGenerationResult GenerateScript(
        FileContents sourceModel,
        FileContents targetModel,
        GenericDeploymentOptions options, IRgcProgressReporter progress)
    {
        var comparisonOptions = OptionsParsing.ParseComparisonOptions(options);

        // Models come in as JSON strings rather than file paths, so ReadSnapshotFromJson is used
        // instead of ReadSnapshot.
        var server1Db = ReadSnapshotFromJson(sourceModel.Contents, comparisonOptions.Options);
        var server2Db = ReadSnapshotFromJson(targetModel.Contents, comparisonOptions.Options);

        // No difference filter is applied here, unlike in Compare, so the work is built from every
        // difference.
        var differences = server1Db.CompareWith(server2Db, comparisonOptions.Options);

        var deploymentWork = new Work("SERIALIZABLE");
        deploymentWork.BuildFromDifferences(differences, comparisonOptions.Options, true);
        // Work tasks must be run before getting execution block to avoid deployment script to be built
        deploymentWork.SetImplicitlySelectedDifferences(null);
        
        // Warnings are read after the work is built and before the script stream is taken.
        var warnings = deploymentWork.Warnings.Select(FormatMessage).ToArray();

        // The stream is disposed when the method returns, after ReadToEnd has already copied the
        // whole script into a string.
        using var scriptStream = deploymentWork.ExecutionBlock.GetStream();
        return new ScriptGenerationResult(
            new DeploymentScript(new StreamReader(scriptStream).ReadToEnd(), warnings),
            FurDataUtils.GetFurDataForComparison(server1Db, server2Db, differences)
        );
    }

    public ScriptCollection GenerateFolder(FileContents sourceModel, GenericOptions options,
        IRgcProgressReporter progress)
    {
        throw new RgcException(
            ErrorCode.RgcUnknownError,
            SensitiveString.KnownSafe("generate-folder command not supported for SQL Compare Engine"));
    }

    public ScriptCollection GenerateGoalFolder(FileContents sourceModel, FileContents targetModel,
        GenericDeploymentOptions options, IRgcProgressReporter progress)
    {
        throw new RgcException(
            ErrorCode.RgcUnknownError,
            SensitiveString.KnownSafe("generate goal-folder operation not supported for SQL Compare Engine"));
    }

    public Task<FurData> RunScript(ConnectionInfo target, ScriptFile sql, GenericOptions options, IRgcProgressReporter progress)
    {
        // The script text is parsed into an execution block before any connection is opened.
        IExecutionBlock block = BlockLoader.LoadFromString(sql.ScriptContents);

        var instructions =  ConnectionInstructions.InstructionsFactory.FromConnectionString(ToConnectionString(target.JdbcUrl, target.Username, target.Password));
        
        // The connection targets the catalog named in the converted connection string and is
        // disposed at the end of the method.
        using var connection = instructions.ConnectToDatabase(instructions.DatabaseName);
        var executor = new BlockExecutor();
        executor.ExecuteBlock(block, connection);
        
        // The script runs synchronously, so a completed task with no fur data is returned.
        return Task.FromResult(FurData.None);
    }

    public EngineMetadata GetMetadata()
    {
        // One metadata entry is produced per ObjectType value, using the helper's text once with
        // the flag unset and once with it set.
        var objectTypes = Enum.GetValues<ObjectType>().Select(x => new ObjectTypeMetadata(
            x.ToString(),
            ObjectTypeHelper.GetTextForObjectType(x),
            ObjectTypeHelper.GetTextForObjectType(x, true),
            x == ObjectType.Table // Tables are treated like group objects in RgC Server
        )).ToArray();

        // The flags list Compare, ModelFile, ModelLive and Deploy, and the option lists below give
        // modelDefault only engine options, modelLive engine and filter options, and compare and
        // deploy none.
        return new EngineMetadata(
            SupportedOperations.Compare | SupportedOperations.ModelFile | SupportedOperations.ModelLive
                 | SupportedOperations.Deploy,
            objectTypes,
            new OptionsPerCommand(
                modelDefault: new[] {OptionsParsing.EngineOptionsOption.Metadata},
                modelLive: new[] {OptionsParsing.EngineOptionsOption.Metadata, OptionsParsing.FilterOption.Metadata},
                compare: Array.Empty<OptionMetadata>(),
                deploy: Array.Empty<OptionMetadata>()
            )
        );
    }
    
    private static DeploymentWarning FormatMessage(ZalriLio.Shared.ComparisonInterfaces.Deployment.IDeploymentMessage message)
    {
        // Messages without a database object get an empty name, giving text such as "severity:  -
        // text" with two spaces.
        var objectName = message.DatabaseObject != null ? message.DatabaseObject.QualifiedName : string.Empty;
        var text = $"{message.WarningSeverity}: {objectName} - {message.Text}";
        return new DeploymentWarning(message.MessageTypeID, text);
    }
    
    /// <summary>
    /// Reads a SQLCompare.Engine.Database object from a JSON file
    /// </summary>
    private static Database ReadSnapshot(string source, Options options)
    {
        var database = new Database();
        // Reverses what ModelDefault and ModelLive write: the JSON is read, the Snapshot property
        // is base64-decoded, and those bytes are loaded; the engine tag is not checked.
        var model = JsonSerializer.Deserialize<SqlServerModel>(File.ReadAllText(source));
        var bytes = Convert.FromBase64String(model.Snapshot);
        var stream = new MemoryStream(bytes);
        database.LoadFromStream(stream, options);        
        return database;
    }

    /// <summary>
    /// Reads a SQLCompare.Engine.Database object from a JSON string
    /// </summary>
    private static Database ReadSnapshotFromJson(string snapshotJson, Options options)
    {
        var database = new Database();
        // Same steps as ReadSnapshot, but the JSON comes from memory.
        var model = JsonSerializer.Deserialize<SqlServerModel>(snapshotJson);
        var bytes = Convert.FromBase64String(model.Snapshot);
        var stream = new MemoryStream(bytes);
        database.LoadFromStream(stream, options);        
        return database;
    }

    /// <summary>
    /// Converts a collection of SQLCompare.Engine.Difference to a collection of ZalriLio.GarvoRia.CompareEngineApi.Output.Difference
    /// </summary>
    private static IEnumerable<ZalriLio.GarvoRia.CompareEngineApi.Output.Difference> ConvertDifferences(IEnumerable<Difference> differences)
    {
        // The id is built from both qualified names, and the type from whichever side exists,
        // preferring ObjectIn1; for an added object only one side is present, so the other
        // converted side is null. Select is lazy, so this runs when the result is enumerated.
        return differences.Select(difference => new ZalriLio.GarvoRia.CompareEngineApi.Output.Difference(
            ZalriLio.GarvoRia.EngineShared.Comparison.DifferenceIdChooser.GenerateId(difference.ObjectIn1?.FullyQualifiedName, difference.ObjectIn2?.FullyQualifiedName, (difference.ObjectIn1 ?? difference.ObjectIn2).ObjectType.ToString()),
            ConvertDifferenceType(difference.Type),
            ConvertObjectWithSql(difference.ObjectIn1),
            ConvertObjectWithSql(difference.ObjectIn2)
        ));
    }

    private static string ConvertDifferenceType(ZalriLio.Shared.ComparisonInterfaces.DifferenceType type)
    {
        // NoChange maps to Same. Any value not listed throws instead of passing through an unknown
        // name.
        return type switch
        {
            SqlDifferenceType.Added => DifferenceType.Added.ToString(),
            SqlDifferenceType.Changed => DifferenceType.Changed.ToString(),
            SqlDifferenceType.Deleted => DifferenceType.Deleted.ToString(),
            SqlDifferenceType.NoChange => DifferenceType.Same.ToString(),
            _ => throw RgcAssertions.UnhandledException(
                SensitiveString.From($"Could not convert difference type - unknown difference type: {type}"))
        };
    }

    private static ZalriLio.GarvoRia.CompareEngineApi.Output.ObjectWithSql? ConvertObjectWithSql(IDatabaseObject? databaseObject)
    {
        // A missing side of a difference maps to null instead of an object with empty fields.
        if (databaseObject == null)
        {
            return null;
        }

        // The SQL is scripted with Options.Default, not with the options used for the comparison.
        return new ZalriLio.GarvoRia.CompareEngineApi.Output.ObjectWithSql(
            databaseObject.ObjectType.ToString(),
            databaseObject.Name,
            databaseObject.Owner,
            databaseObject.ScriptObject(Options.Default).ToString()
        );
    }

    private Database GetDatabase(string url, string username, string password, Options options)
    {
        var database = new Database();
        // Registration uses instructions built from the same JDBC-to-ADO conversion that RunScript
        // uses.
        var instructions = ConnectionInstructions.InstructionsFactory.FromConnectionString(ToConnectionString(url, username, password));
        database.Register(instructions, options);
        return database;
    }

    internal string ToConnectionString(string url, string? username, string? password)
    {
        var jdbcParser = new JdbcSqlServerConnectionStringConverter();
        var jdbcAdoConverter = new AdoSqlServerToJdbcSqlServerConverter();
        var adoConverter = new AdoSqlServerConnectionStringConverter();

        var jdbcConnection = jdbcParser.FromConnectionString(url).ResultOrThrowIfErrors();
        
        // Only null leaves the URL's value in place; an empty string still replaces it.
        if (username != null)
            jdbcConnection.UserName = username;
        if (password != null)
            jdbcConnection.Password = password;
        
        var adoConnection = jdbcAdoConverter.Convert(jdbcConnection).ResultOrThrowIfErrors();
        // The application name is set only when the converted connection has none.
        adoConnection.ApplicationName ??= "Zalrilio Compare";
        
        var connectionString = adoConverter.ToConnectionString(adoConnection).ResultOrThrowIfErrors();
        // Both the input URL and the resulting string are passed to the logger marked as unsafe
        // strings.
        ConnectionStringConversionLogging.LogConnectionStringConversion(logger,
            SensitiveString.Unsafe(url), SensitiveString.Unsafe(connectionString));
        return connectionString;
    }

    /// <summary>
    /// Serializes as {"database-engine": "sqlserver", "Snapshot": "&lt;base64&gt;"}, because only
    /// DatabaseEngine has a renamed JSON property.
    /// </summary>
    record SqlServerModel(
        [property: JsonPropertyName("database-engine")]string DatabaseEngine,
        string Snapshot
    );
}
