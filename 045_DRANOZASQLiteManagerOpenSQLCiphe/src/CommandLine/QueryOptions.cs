/*
 * Holds the options for the query verb: the SQL text, how it is executed, and its parameters. Each
 * parameter is a name=value string, and AddParameters binds it as an @name command parameter.
 */
using CommandLine;

using DRANOZA.SQLiteManager.Core.Common;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;

[Verb("query", HelpText = "Run a query against the database and write results to standard output.")]
public class QueryOptions : BaseOptions
{
    [Option("query", Required = true, HelpText = "SQL query to execute.")]
    public required string Query { get; set; }

    /// <summary>
    /// Scalar is used when --execution-type is omitted.
    /// </summary>
    [Option("execution-type", HelpText = "How the query should be executed: Scalar, NonQuery, or Reader.", Default = SQLiteExecutionType.Scalar)]
    public SQLiteExecutionType ExecutionType { get; set; }

    /// <summary>
    /// The values are split on ';', so --param "id=5;name=x" yields two entries.
    /// </summary>
    [Option("param", HelpText = "Query parameters in the format name=value.", Separator = ';')]
    public IEnumerable<string> Parameters { get; set; } = [];
}
