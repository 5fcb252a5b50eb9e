namespace DRANOZA.SQLiteManager.Core.Common;

/// <summary>
/// How the query verb runs its query.
/// </summary>
public enum SQLiteExecutionType
{
    Scalar,
    NonQuery,
    Reader,
}
