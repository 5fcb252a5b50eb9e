using CommandLine;

namespace DRANOZA.SQLiteManager.SEE.CommandLine;

/// <summary>
/// Represents the command-line options specific to database access verification operations.
/// </summary>
[Verb("check-access", HelpText = "Check if the database is accessible.")]
public class CheckAccessOptions : BaseOptions;
