/*
 * Defines the upgrade verb that moves a SQL CE or SEE database into a new SQLCipher database. Its
 * destination cipher settings come from the inherited SqlSEEDestinationOptions. Both database
 * paths are required. The tool folders default to named subfolders of the application's base
 * directory, and the output defaults to a temp folder.
 */
using CommandLine;

namespace DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;

[Verb("upgrade-ce-or-see-to-cipher", HelpText = "Upgrade CE/SEE to Cipher")]
public class SqlCeToSQLiteMigrationOptions : SqlSEEDestinationOptions
{
    [Option("sqlce-database-path", Required = true, HelpText = "Path to the SQL CE database.")]
    public required string SqlCeDatabasePath { get; set; }

    [Option("sqlite-database-path", Required = true, HelpText = "Path to the new SQLite database (SQLCipher).")]
    public required string SQLiteDatabasePath { get; set; }

    /// <summary>
    /// Builds a folder under the system temp directory, named after this assembly or given a random
    /// name when the assembly has no name. It then creates the folder; CreateDirectory leaves an
    /// existing folder in place.
    /// </summary>
    private static string GetTempPath()
    {
        string? assemblyName = typeof(SqlCeToSQLiteMigrationOptions).Assembly.GetName().Name;
        string path = Path.Combine(Path.GetTempPath(), string.IsNullOrWhiteSpace(assemblyName) ? Path.GetRandomFileName() : assemblyName);
        Directory.CreateDirectory(path);
        return path;
    }

    [Option("sqlce-tools-path", HelpText = "Path to DRANOZA.Tools.SQLCEManager.")]
    public string SQLCEToolsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "DRANOZA.Tools.SQLCEManager");

    [Option("opensqlcipher-tools-path", HelpText = "Path to DRANOZA.Tools.SQLiteManager.OpenSQLCipher.")]
    public string OpenSQLCipherToolsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "DRANOZA.Tools.SQLiteManager.OpenSQLCipher");

    [Option("see-tools-path", HelpText = "Path to DRANOZA.Tools.SQLiteManager.SEE.")]
    public string SEEToolsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "DRANOZA.Tools.SQLiteManager.SEE");

    /// <summary>
    /// The default is that directory rather than a file name. Because the initializer runs on each
    /// construction, the directory is created even when --output is supplied.
    /// </summary>
    [Option("output", HelpText = "Path to the output file with name.")]
    public string OutputFilePath { get; set; } = GetTempPath();
}
