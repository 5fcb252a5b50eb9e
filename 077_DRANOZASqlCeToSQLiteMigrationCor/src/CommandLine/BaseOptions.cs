/*
 * Base class for command verbs; adds a hidden debug switch that defaults to false.
 */
using CommandLine;

namespace DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;


public class BaseOptions
{
    [Option("idebug", Hidden = true, Default = false)]
    public bool? IsDebug { get; set; } = false;
}
