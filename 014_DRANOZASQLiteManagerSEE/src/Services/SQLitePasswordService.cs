/*
 * Changes the encryption key of a SQLite database and then confirms that the new key opens it.
 * RunAsyncCore initializes encryption and opens the database with the current password. It then
 * calls ChangePassword with the new bytes. Only when that returns Success does it switch the
 * builder's HexPassword to the new key and reopen to run the sqlite_master count. Failures are
 * logged and returned as Result values.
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

public class SQLitePasswordService
{
    ILogger<SQLitePasswordService> _Logger;

    public SQLitePasswordService(ILogger<SQLitePasswordService> logger)
    {
        _Logger = logger;
    }

    public Task<Result> RunAsync(ChangePasswordOptions options)
    {
        return RunAsyncCore(options);
    }

    private async Task<Result> RunAsyncCore(ChangePasswordOptions options)
    {
        SQLiteEncryption.Initialize(options.LicenseIdSecureString, options.LicenseEntitySecureString, new SQLiteEncryptionOptions() { EnableTrace = true });

        var builder = options.DatabasePath.GenerateConnectionString(options.PasswordBytes);


        // The builder still carries the old password here, because the database must be opened
        // with its current key before the key can be changed.
        var result = await ChangePasswordAsync(builder.ConnectionString, options.NewPasswordBytes);
        if (result == Result.Success)
        {
            // An empty new password resets HexPassword to null, so verification connects without a
            // key. This mirrors GenerateConnectionString, which also omits empty keys.
            builder.HexPassword = options.NewPasswordBytes.Length == 0 ? default : options.NewPasswordBytes;
            result = await VerifyPasswordAsync(builder.ConnectionString);
        }

        return result;
    }

    private async Task<Result> ChangePasswordAsync(string connectionString, byte[] newPassword)
    {
        var result = Result.Success;
        try
        {
            await using var connection = new SQLiteConnection(connectionString);
            await connection.OpenAsync();
            connection.ChangePassword(newPassword);
        }
        catch (NotSupportedException ex)
        {
            // NotSupportedException gets its own NotSupported result, distinct from the generic
            // Error.
            result = Result.NotSupported;
            _Logger.LogError(ex, ex.Message);
        }
        catch (Exception ex)
        {
            result = Result.Error;
            _Logger.LogError(ex, ex.Message);
        }

        // Runs after every attempt, successful or not. Pooling is enabled in
        // GenerateConnectionString, so clearing the pools keeps the verification open from reusing
        // a connection opened under the old key.
        SQLiteConnection.ClearAllPools();

        return result;
    }

    private async Task<Result> VerifyPasswordAsync(string connectionString)
    {
        var result = Result.Success;
        try
        {
            await using var connection = new SQLiteConnection(connectionString);
            await connection.OpenAsync();
            var rc = await connection.TestDatabaseAsync();
            if (rc == null)
                result = Result.SEENotLicensed;
        }
        catch (SQLiteException ex)
        {
            // Same mapping as the access check: NotADb, which a wrong key produces, becomes
            // IncorrectPassword.
            result = ex.ResultCode == SQLiteErrorCode.NotADb ? Result.IncorrectPassword : Result.Error;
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
