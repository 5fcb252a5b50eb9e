/*
 * Defines the tool kinds and the result codes. Every Result member has an explicit number, so
 * reordering the members does not change any code's value.
 */
namespace DRANOZA.SqlCeToSQLiteMigration.Core.Common
{
    /// <summary>
    /// No values are given here, so they follow declaration order: CE is 0, SEE is 1 and
    /// OpenSQLCipher is 2.
    /// </summary>
    public enum ToolType
    {
        CE,
        SEE,
        OpenSQLCipher
    }

    public enum Result
    {
        /// <summary>
        /// This is the only negative code. Ok is 0, and each failure kind has its own positive
        /// number from 1 to 16.
        /// </summary>
        UnknownError = -1,
        Ok = 0,
        SqlQueryFailed = 1,
        SeePasswordChangeFailed = 2,
        SeeInvalidLicense = 3,
        InvalidPassword = 4,
        OpenCipherPasswordChangeFailed = 5,
        DatabaseDoesNotExist = 6,
        SEEDatabaseExist = 7,
        ValidationFailure = 8,
        MigrationScriptFailed = 9,
        TableCreationFailed = 10,
        DataInsertFailed = 11,
        FileIOError = 12,
        FinalizationFailed = 13,
        ParsingError = 14,
        CommandLineError = 15,
        SqlCeScriptingFailed = 16
    }
}
