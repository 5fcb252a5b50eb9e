/*
 * Runs one SQL statement against a database that may be encrypted and writes its output to the
 * log. RunAsyncCore sets up the native provider and a read-write connection string. RunQuery then
 * opens the connection, applies the key and cipher settings, binds the parameters, and executes
 * the statement as a scalar, a non-query or a reader, as the options request. Query results go
 * only to the log, and the returned Result reports success or the kind of failure.
 */
using DRANOZA.SQLiteManager.Core.Common;
using DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;
using DRANOZA.SQLiteManager.OpenSQLCipher.Extensions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.Services;

public class SQLiteQueryService
{
    private ILogger<SQLiteQueryService> _Logger;

    public SQLiteQueryService(ILogger<SQLiteQueryService> logger)
    {
        _Logger = logger;
    }

    public Task<Result> RunAsync(QueryOptions options)
    {
        return RunAsyncCore(options);
    }

    private Task<Result> RunAsyncCore(QueryOptions options)
    {
        // Native provider setup has to come before the connection below is opened.
        SQLitePCL.Batteries_V2.Init();

        var connectionString = Extensions.SQLiteEncryptionExtensions.GenerateConnectionString(options.DatabasePath, SqliteOpenMode.ReadWrite);

        return RunQuery(
            connectionString: connectionString.ConnectionString,
            key: options.PasswordBytes,
            salt: options.SaltBytes,
            options: options
        );
    }


    private async Task<Result> RunQuery(string connectionString, byte[] key, byte[] salt, QueryOptions options)
    {
        // The result stays Success unless an exception is caught. An ExecutionType that matches no
        // case executes nothing and still returns Success.
        var result = Result.Success;

        try
        {
            // RunQuery receives the whole QueryOptions object, so ToEncryptionOptions runs inside
            // the try, and a throw from it is logged and mapped like any other error.
            using (var connection = new SqliteConnection(connectionString))
            {
                // Open SQLite database connection
                await connection.OpenAsync();

                // Query and Test test database via encryption state
                await connection.KeyOrRekeyDatabaseAsync(key, salt, false, false);

                // Initialize SQLite database settings
                await connection.InitializeDatabaseSettingsAsync(options.ToEncryptionOptions(), null);

                // The key and settings are applied on this connection before the command is
                // created, so the statement runs against the keyed database.
                using (var command = connection.CreateCommand())
                {
                    command.CommandTimeout = default; // Disable query timeout
                    command.CommandText = options.Query;
                    // AddParameters binds options.Parameters to this command before it runs.
                    command.AddParameters(options.Parameters);

                    switch (options.ExecutionType)
                    {
                        case SQLiteExecutionType.Scalar:
                            // ExecuteScalarAsync returns the first column of the first row, or
                            // null when there are no rows, which logs as an empty value.
                            var scalarResult = await command.ExecuteScalarAsync();
                            _Logger.LogInformation($"Scalar: {scalarResult}");
                            break;
                        case SQLiteExecutionType.NonQuery:
                            var rowsAffected = await command.ExecuteNonQueryAsync();
                            _Logger.LogInformation($"Rows affected: {rowsAffected}");
                            break;
                        case SQLiteExecutionType.Reader:
                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                // Each row logs one line per column in the form name=value, so 2
                                // rows of 3 columns produce 6 log lines. Nothing is returned to
                                // the caller.
                                while (await reader.ReadAsync())
                                {
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        _Logger.LogInformation($"Reader: {reader.GetName(i)}={reader[i]}");
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
        catch (SqliteException ex)
        {
            // Code 1 (generic SQL error, such as bad syntax) maps to ExecuteQuery. Code 26, which
            // a wrong key produces, maps to LoginInvalid.
            result = ex.SqliteErrorCode switch
            {
                1 => Result.ExecuteQuery,
                26 => Result.LoginInvalid,
                _ => Result.Failure
            };
            _Logger.LogError(ex, ex.Message);
        }
        catch (Exception ex)
        {
            // Any exception other than a SqliteException becomes Failure, whatever its cause.
            result = Result.Failure;
            _Logger.LogError(ex, ex.Message);
        }

        return result;
    }
}
