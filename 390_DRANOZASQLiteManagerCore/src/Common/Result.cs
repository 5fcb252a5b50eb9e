namespace DRANOZA.SQLiteManager.Core.Common;

/// <summary>
/// Outcome of a SQLite manager verb; the tool exits with its number, so Success is 0.
/// </summary>
public enum Result
{
    Success,
    Failure,
    Unknown,
    Error,
    LoginInvalid,
    IncorrectPassword,
    ExecuteQuery,
    ConstraintError,
    FinalizeTransaction,
    NotSupported,
    SEENotLicensed,
}
