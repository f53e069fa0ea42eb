// Stand-in for the comparison engine library's deployment.
using System.Data;
using System.Text;
using ZalriLio.Shared.ComparisonInterfaces;
using ZalriLio.Shared.ComparisonInterfaces.Deployment;

namespace ZalriLio.SQLCompare.Engine.Deployment;

public record DeploymentMessage(IDatabaseObject? DatabaseObject, WarningSeverity WarningSeverity, string Text, string MessageTypeID)
    : IDeploymentMessage;

public interface IExecutionBlock
{
    IReadOnlyList<string> Batches { get; }
}

public class ExecutionBlock(IReadOnlyList<string> batches) : IExecutionBlock
{
    public IReadOnlyList<string> Batches { get; } = batches;

    /// <summary>
    /// The script, each batch followed by a GO line.
    /// </summary>
    public Stream GetStream() => new MemoryStream(Encoding.UTF8.GetBytes(string.Concat(Batches.Select(x => $"{x}\nGO\n"))));
}

/// <summary>
/// The batches that make database 2 like database 1: what is only in 2 or changed is dropped, then
/// what is only in 1 or changed is created.
/// </summary>
public class Work(string isolationLevel)
{
    private readonly List<Difference> _selected = [];
    private readonly List<IDeploymentMessage> _warnings = [];
    private Options _options = Options.Default;
    private bool _inTransaction;

    public IReadOnlyList<IDeploymentMessage> Warnings => _warnings;

    public ExecutionBlock ExecutionBlock { get; private set; } = new([]);

    public void BuildFromDifferences(IEnumerable<Difference> differences, Options options, bool inTransaction)
    {
        _selected.AddRange(differences);
        _options = options;
        _inTransaction = inTransaction;
    }

    /// <summary>
    /// Adds the differences that the selected ones need (none when null) and runs the work,
    /// building the execution block and the warnings.
    /// </summary>
    public void SetImplicitlySelectedDifferences(IEnumerable<Difference>? implicitlySelected)
    {
        _selected.AddRange(implicitlySelected ?? []);
        var changes = _selected.Where(x => x.Type != DifferenceType.Equal).ToList();
        var drops = changes.Select(x => x.ObjectIn2).OfType<IDatabaseObject>().OrderByDescending(x => x.ObjectType).ToList();
        var creates = changes.Select(x => x.ObjectIn1).OfType<IDatabaseObject>().OrderBy(x => x.ObjectType);

        _warnings.Clear();
        _warnings.AddRange(drops.Where(x => x.ObjectType == ObjectType.Table).Select(x => new DeploymentMessage(
            x, WarningSeverity.High, "The table is dropped, and the data in it lost.", "TableDropped")));

        var batches = new List<string>();
        if (_inTransaction)
            batches.Add($"SET XACT_ABORT ON\nSET TRANSACTION ISOLATION LEVEL {isolationLevel}\nBEGIN TRANSACTION");
        batches.AddRange(drops.Select(x =>
            $"DROP {(x.ObjectType == ObjectType.StoredProcedure ? "PROCEDURE" : x.ObjectType.ToString().ToUpperInvariant())} {x.QualifiedName}"));
        batches.AddRange(creates.Select(x => x.ScriptObject(_options)));
        if (_inTransaction)
            batches.Add("COMMIT TRANSACTION");
        ExecutionBlock = new ExecutionBlock(batches);
    }
}

public class BlockExecutor
{
    /// <summary>
    /// Runs each batch as it is given, opening the connection first when it is not open.
    /// </summary>
    public void ExecuteBlock(IExecutionBlock block, IDbConnection connection)
    {
        if (connection.State != ConnectionState.Open)
            connection.Open();
        foreach (var batch in block.Batches)
        {
            using var command = connection.CreateCommand();
            command.CommandText = batch;
            command.ExecuteNonQuery();
        }
    }
}
