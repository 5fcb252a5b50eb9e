/*
 * Runs one SQL statement from the command line against an encrypted SQLite database and logs the
 * outcome. RunAsyncCore initializes encryption and builds the connection string from the path and
 * password. RunQuery binds the name=value parameters and executes according to ExecutionType. It
 * then writes the scalar, the affected-row count, or every column of every row at Information
 * level. Errors are logged and mapped to a Result instead of propagating.
 */
using DRANOZA.SQLiteManager.Core.Common;
using DRANOZA.SQLiteManager.SEE.CommandLine;
using DRANOZA.SQLiteManager.SEE.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using DRANOZA.SQLiteManager.SEE.Models;

namespace DRANOZA.SQLiteManager.SEE.Services;

public class SQLiteQueryService
{
    ILogger<SQLiteQueryService> _Logger;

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
        SQLiteEncryption.Initialize(options.LicenseIdSecureString, options.LicenseEntitySecureString, new SQLiteEncryptionOptions() { EnableTrace = true });

        var connectionStringBuilder = options.DatabasePath.GenerateConnectionString(options.PasswordBytes);
        return RunQuery(connectionStringBuilder.ConnectionString, options);
    }

    private async Task<Result> RunQuery(string connectionString, QueryOptions options)
    {
        var result = Result.Success;
        try
        {
            await using var connection = new SQLiteConnection(connectionString);
            await connection.OpenAsync();

            await using var command = connection.CreateCommand();
            // A timeout of 0 removes the time limit, as in TestDatabaseAsync.
            command.CommandTimeout = 0;
            command.CommandText = options.Query;
            // An entry such as id=5 becomes @id bound to the string "5", so values always arrive
            // as text. An entry without '=' throws ArgumentException, which the general catch
            // below turns into Result.Error.
            command.AddParameters(options.Parameters);

            // An ExecutionType value outside these three cases executes nothing and still returns
            // Success.
            switch (options.ExecutionType)
            {
                case SQLiteExecutionType.Scalar:
                    var scalarResult = await command.ExecuteScalarAsync();

                    // A null scalar, for example from a query that matches no rows, logs just
                    // "Scalar: ".
                    _Logger.LogInformation("Scalar: " + scalarResult?.ToString());
                    break;
                case SQLiteExecutionType.NonQuery:
                    var rowsAffected = await command.ExecuteNonQueryAsync();

                    _Logger.LogInformation($"Rows affected: {rowsAffected}");
                    break;
                case SQLiteExecutionType.Reader:
                    await using (var reader = await command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            // Each column is a separate log entry, so a row with columns id and
                            // name gives two lines, such as "Reader: id=1" and "Reader: name=x".
                            for (var i = 0; i < reader.FieldCount; i++)
                                _Logger.LogInformation($"Reader: {reader.GetName(i)}={reader[i]}");
                        }
                    }
                    break;
            }
        }
        catch (SQLiteException ex)
        {
            // The generic SQLite Error code, which also covers syntax errors, is reported as
            // ConstraintError. NotADb from a wrong key becomes IncorrectPassword, and every other
            // code becomes Error.
            result = ex.ResultCode switch
            {
                SQLiteErrorCode.Error => Result.ConstraintError,
                SQLiteErrorCode.NotADb => Result.IncorrectPassword,
                _ => Result.Error
            };
            _Logger.LogError(ex, ex.Message);
        }
        catch (Exception ex)
        {
            result = Result.Error;
            _Logger.LogError(ex, ex.Message);
        }
        return result;
    }

}
