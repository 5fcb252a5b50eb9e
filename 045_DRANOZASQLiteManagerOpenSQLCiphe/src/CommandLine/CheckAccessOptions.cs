/*
 * Check-access verb; it adds no options beyond the shared BaseOptions.
 */
using CommandLine;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;

[Verb("check-access", HelpText = "Check if the SQLCipher database is accessible.")]
public class CheckAccessOptions : BaseOptions
{
}
