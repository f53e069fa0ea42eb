/*
 * Runs each SQL compare engine operation on two JSON model files: comparing models, reading and
 * defaulting them, generating a deployment script, the unsupported folder operations and
 * converting JDBC URLs. The test class is also the engine's logger and progress reporter, so every
 * logged message lands in _log, where a test can check it. Helpers turn "name=value" strings into
 * options and turn comparison results into Id-to-Type dictionaries, so each test can assert on
 * them directly.
 */
using Microsoft.Data.SqlClient;
using Xunit;
using ZalriLio.GarvoRia.CompareEngineApi.Engine;
using ZalriLio.GarvoRia.DomainTypes.Options;
using ZalriLio.GarvoRia.Error;
using ZalriLio.GarvoRia.FileSystem;
using ZalriLio.GarvoRia.Reporting;
using ZalriLio.GarvoRia.Shared.Reporting;

namespace ZalriLio.GarvoRia.SqlCompareEngine.Tests;

/// <summary>
/// Each operation of the engine, on the example's models: the source alone has the procedure
/// GetCustomer and the column Customers.Email, the target alone the table AuditLog, and the view
/// CustomerOrders differs only in white space.
/// </summary>
public class SqlCompareEngineTests : IRgcLogger, IRgcProgressReporter
{
    private const string Source = "models/source.json", Target = "models/target.json";
    /// <summary>
    /// xUnit makes a new instance for each test, so this holds only the current test's messages;
    /// the single-entry check in the connection string test relies on that.
    /// </summary>
    private readonly List<string> _log = [];
    private readonly SqlCompareEngine _engine;

    public SqlCompareEngineTests() => _engine = new SqlCompareEngine(this);

    void IRgcLogger.Log(SensitiveString message) => _log.Add(message.Text);

    /// <summary>
    /// Each argument is split at its first '=' only, so "a=b=c" gives key "a" and value "b=c". An
    /// argument with no '=' leaves x[1] out of range, and a repeated key makes ToDictionary throw.
    /// </summary>
    private static GenericOptions Options(params string[] pairs) =>
        new(pairs.Select(x => x.Split('=', 2)).ToDictionary(x => x[0], x => x[1]));

    private ComparisonResult Compare(string source, string target, params string[] options) => _engine.Compare(
        new FilePath(source).AssertExists(), new FilePath(target).AssertExists(), Options(options), this);

    /// <summary>
    /// Keyed by difference Id, so two differences with the same Id would make ToDictionary throw.
    /// </summary>
    private Dictionary<string, string> Compare(params string[] options) =>
        Compare(Source, Target, options).Differences.ToDictionary(x => x.Id, x => x.Type);

    [Fact]
    public void Metadata_lists_the_operations_object_types_and_options()
    {
        var metadata = _engine.GetMetadata();

        Assert.Equal(SupportedOperations.Compare | SupportedOperations.ModelFile | SupportedOperations.ModelLive
            | SupportedOperations.Deploy, metadata.SupportedOperations);
        // Among all object types, only Table is marked as a group.
        Assert.Equal("Table", Assert.Single(metadata.ObjectTypes, x => x.IsGroup).Id);
        Assert.Equal("IgnoreWhiteSpace", Assert.Single(metadata.Options.ModelDefault).DefaultValue);
    }

    [Fact]
    public void ModelDefault_compared_with_itself_is_all_same()
    {
        // The default model is written to a temp file so Compare can read it by path, and the same
        // path serves as both source and target.
        var path = Path.GetTempFileName();
        File.WriteAllText(path, _engine.ModelDefault(Options()).Model.Contents);

        // A single Same difference shows the default model holds exactly one object and that it
        // matches itself.
        Assert.Equal("Same", Assert.Single(Compare(path, path).Differences).Type);
    }

    [Fact]
    public void ModelFile_gives_the_model_as_it_is() =>
        Assert.Equal(File.ReadAllText(Source), _engine.ModelFile(new FilePath(Source).AssertExists(), Options()).Contents);

    [Fact]
    public void Compare_shows_added_changed_deleted_and_same_objects_with_their_sql()
    {
        var result = Compare(Source, Target);

        Assert.Equal(new Dictionary<string, string>
        {
            ["Schema:[dbo]"] = "Same",
            ["Table:[dbo].[Customers]"] = "Changed",
            ["Table:[dbo].[Orders]"] = "Same",
            ["View:[dbo].[CustomerOrders]"] = "Same",
            ["StoredProcedure:[dbo].[GetCustomer]"] = "Added",
            ["Table:[dbo].[AuditLog]"] = "Deleted",
        }, result.Differences.ToDictionary(x => x.Id, x => x.Type));
        var added = Assert.Single(result.Differences, x => x.Type == "Added");
        Assert.Null(added.Target);
        Assert.StartsWith("CREATE PROCEDURE [dbo].[GetCustomer]", added.Source!.Sql);
        // GetCustomer is only in the source, AuditLog only in the target and Customers differs.
        // The schema, Orders and the view count as equal, which gives 1, 1, 1 and 3.
        Assert.Equal(["1", "1", "1", "3"], new[] { "only-in-source", "only-in-target", "different", "equal" }
            .Select(x => result.FurData.Properties[$"{x}-count"]));
    }

    [Fact]
    public void Compare_honours_the_engine_options_given_under_their_alias() =>
        // Naming IgnoreCase alone makes white space count.
        Assert.Equal("Changed", Compare("schema-options=IgnoreCase")["View:[dbo].[CustomerOrders]"]);

    [Fact]
    public void Compare_leaves_out_the_types_that_the_filter_file_excludes()
    {
        // Of the six differences in the full comparison, only the view is left out, leaving five.
        var differences = Compare("filter-file=models/no-views.filter.json");

        Assert.Equal(5, differences.Count);
        Assert.DoesNotContain("View:[dbo].[CustomerOrders]", differences.Keys);
    }

    /// <summary>
    /// The cases are an unknown name in the options list, a blank filter path, a path that does not
    /// exist, and an existing file that is a model rather than a filter.
    /// </summary>
    [Theory]
    [InlineData("options=IgnoreWhiteSpace,Nope", ErrorCode.ENGINE_OPTIONS)]
    [InlineData("filter-file= ", ErrorCode.ENGINE_OPTIONS)]
    [InlineData("filter-file=missing.json", ErrorCode.FILE_NOT_FOUND)]
    [InlineData("filter-file=" + Source, ErrorCode.ENGINE_FILTER_FILE)]
    public void Compare_reports_a_bad_option_or_filter_file_with_its_code(string option, ErrorCode code) =>
        Assert.Equal(code, Assert.Throws<RgcException>(() => Compare(option)).Code);

    [Fact]
    public void GenerateScript_creates_drops_and_replaces_with_a_warning_for_each_dropped_table()
    {
        var result = _engine.GenerateScript(new FileContents(File.ReadAllText(Source)),
            new FileContents(File.ReadAllText(Target)), new GenericDeploymentOptions(Options().Values), this);

        // Splitting on LF-delimited GO lines should give six batches: the transaction preamble,
        // two drops, the recreated Customers table, the new procedure and the commit.
        var batches = result.Script.Script.Split("\nGO\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.EndsWith("SERIALIZABLE\nBEGIN TRANSACTION", batches[0]);
        // The range [1..3] takes indexes 1 and 2, the two drops. Customers is dropped and then
        // created again with its new Email column in batch 3.
        Assert.Equal(["DROP TABLE [dbo].[Customers]", "DROP TABLE [dbo].[AuditLog]"], batches[1..3]);
        Assert.Contains("[Email] nvarchar(200) NULL", batches[3]);
        Assert.StartsWith("CREATE PROCEDURE [dbo].[GetCustomer]", batches[4]);
        Assert.Equal("COMMIT TRANSACTION", batches[^1]);
        Assert.Equal(6, batches.Length);
        // The warnings follow the drop order, so index 1 belongs to AuditLog, the second table
        // dropped.
        Assert.Equal("High: [dbo].[AuditLog] - The table is dropped, and the data in it lost.", result.Script.Warnings[1].Text);
    }

    [Fact]
    public void Folder_operations_are_not_supported()
    {
        var model = new FileContents(File.ReadAllText(Source));

        // Each of the three folder calls must throw an RgcException with the RgcUnknownError code.
        Assert.All(new Action[]
        {
            () => _engine.ModelFolder(new ExistingFolderPath("models"), Options(), this),
            () => _engine.GenerateFolder(model, Options(), this),
            () => _engine.GenerateGoalFolder(model, model, new GenericDeploymentOptions(Options().Values), this),
        }, operation => Assert.Equal(ErrorCode.RgcUnknownError, Assert.Throws<RgcException>(operation).Code));
    }

    /// <summary>
    /// In the first case a named instance with a port becomes "db\prod,1500", the given user and
    /// password replace the URL's, and with no applicationName the name "Zalrilio Compare" is used.
    /// In the second case the URL's own credentials and application name are kept.
    /// </summary>
    [Theory]
    [InlineData("jdbc:sqlserver://db\\prod:1500;databaseName=Shop;user=app;password=old", "sa", "new",
        "db\\prod,1500 sa new Zalrilio Compare")]
    [InlineData("jdbc:sqlserver://db;databaseName=Shop;user=app;password=old;applicationName=Deploy", null, null,
        "db app old Deploy")]
    public void ToConnectionString_turns_the_jdbc_url_into_an_ado_net_connection_string(
        string url, string? user, string? password, string expected)
    {
        var connection = new SqlConnectionStringBuilder(_engine.ToConnectionString(url, user, password));

        Assert.Equal(expected, $"{connection.DataSource} {connection.UserID} {connection.Password} {connection.ApplicationName}");
        Assert.Equal("Shop", connection.InitialCatalog);
        // Exactly one message is logged, and it contains the URL.
        Assert.Contains(url, Assert.Single(_log));
    }

    /// <summary>
    /// Rejected: a scheme other than sqlserver, an unknown property, and a port that is not a
    /// number.
    /// </summary>
    [Theory]
    [InlineData("jdbc:mysql://db:3306/Shop")]
    [InlineData("jdbc:sqlserver://db;databaseName=Shop;color=blue")]
    [InlineData("jdbc:sqlserver://db:port;databaseName=Shop")]
    public void ToConnectionString_rejects_a_bad_url(string url) =>
        Assert.Throws<FormatException>(() => _engine.ToConnectionString(url, "sa", "secret"));
}
