using CommandLine;

using DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;
using DRANOZA.SqlCeToSQLiteMigration.Core.Common;

namespace DRANOZA.SqlCeToSQLiteMigration.Core;

public static class Program
{
    /// <summary>
    /// Parses the verb and exits with a Result code, as the fitting program reads it. The steps
    /// after the checks run the SQL CE manager and the SEE engine, which are licensed Windows builds
    /// not in this source: without them the verb reports the step that needs them as failed.
    /// </summary>
    public static int Main(string[] args)
    {
        return Parser.Default.ParseArguments<SqlCeToSQLiteMigrationOptions, DowngradeCipherToSEEOptions>(args)
            .MapResult(
                (SqlCeToSQLiteMigrationOptions options) => (int)Upgrade(options),
                (DowngradeCipherToSEEOptions options) => (int)Downgrade(options),
                _ => (int)Result.CommandLineError);
    }

    private static Result Upgrade(SqlCeToSQLiteMigrationOptions options)
    {
        using (options)
        {
            if (!File.Exists(options.SqlCeDatabasePath))
            {
                return Result.DatabaseDoesNotExist;
            }

            return Result.SqlCeScriptingFailed;
        }
    }

    private static Result Downgrade(DowngradeCipherToSEEOptions options)
    {
        return File.Exists(options.SQLiteDatabasePath) ? Result.SeeInvalidLicense : Result.DatabaseDoesNotExist;
    }
}
