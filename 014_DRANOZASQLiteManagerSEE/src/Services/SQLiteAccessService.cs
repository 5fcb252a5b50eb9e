/*
 * Checks that an encrypted SQLite database can be opened and read with the given license and
 * password, and reports a Result rather than throwing. RunAsync first initializes encryption from
 * the options' license strings. It then builds a connection string with the password bytes, opens
 * a connection and runs the sqlite_master count through TestDatabaseAsync.
 */
using DRANOZA.SQLiteManager.Core.Common;
using DRANOZA.SQLiteManager.SEE.CommandLine;
using DRANOZA.SQLiteManager.SEE.Extensions;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using DRANOZA.SQLiteManager.SEE.Models;

namespace DRANOZA.SQLiteManager.SEE.Services;

public class SQLiteAccessService
{
    ILogger<SQLiteAccessService> _Logger;

    public SQLiteAccessService(ILogger<SQLiteAccessService> logger)
    {
        _Logger = logger;
    }

    public Task<Result> RunAsync(CheckAccessOptions options)
    {
        return RunAsyncCore(options);
    }

    private Task<Result> RunAsyncCore(CheckAccessOptions options)
    {
        // After one successful call in the process, Initialize skips its setup because no force
        // flag is passed, so EnableTrace here only matters if this is the first successful
        // initialization.
        SQLiteEncryption.Initialize(options.LicenseIdSecureString, options.LicenseEntitySecureString, new SQLiteEncryptionOptions() { EnableTrace = true});

        var connectionStringBuilder = options.DatabasePath.GenerateConnectionString(options.PasswordBytes);

        return CheckAccessAsync(connectionStringBuilder.ConnectionString);
    }

    private async Task<Result> CheckAccessAsync(string connectionString)
    {
        var result = Result.Success;
        try
        {
            await using var connection = new SQLiteConnection(connectionString);
            await connection.OpenAsync();
            var rc = await connection.TestDatabaseAsync();
            // A null count is reported as SEENotLicensed. A wrong key surfaces instead as the
            // NotADb exception below.
            if (rc == null)
                result = Result.SEENotLicensed;
        }
        catch (SQLiteException ex)
        {
            // SQLite reports a wrong key as "not a database", so NotADb becomes IncorrectPassword;
            // any other SQLite code becomes Error.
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
