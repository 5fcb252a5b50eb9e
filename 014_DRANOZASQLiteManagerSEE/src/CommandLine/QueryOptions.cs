using CommandLine;
using DRANOZA.SQLiteManager.Core.Common;
using System.Collections.Generic;

namespace DRANOZA.SQLiteManager.SEE.CommandLine;

/// <summary>
/// Represents the command-line options specific to query database operations, extending the base options with the query details.
/// </summary>
[Verb("query", HelpText = "Run a query against the database and write results to standard output.")]
public class QueryOptions : BaseOptions
{
    /// <summary>
    /// Gets the SQL query string to be executed against the database.
    /// </summary>
    [Option("query", Required = true, HelpText = "SQL query to execute.")]
    public required string Query { get; set; }

    /// <summary>
    /// Gets the type of execution.
    /// </summary>
    [Option("execution-type", Default = SQLiteExecutionType.Scalar, HelpText = "How the query should be executed: Scalar, NonQuery, or Reader.")]
    public SQLiteExecutionType ExecutionType { get; set; }

    /// <summary>
    /// Gets the sequence of parameters to use in the query.
    /// </summary>
    [Option("param", HelpText = "Query parameters in the format name=value.", Separator = ';')]
    public IEnumerable<string> Parameters { get; set; } = [];
}
