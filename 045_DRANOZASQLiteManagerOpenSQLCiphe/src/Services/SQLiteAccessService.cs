/*
 * Checks whether a database file can be opened and read with a given key, salt and cipher
 * settings, and turns the outcome into a Result. RunAsync sets up the native SQLite provider and
 * builds a read-write connection string from the options. CheckAccessAsync then opens a
 * connection, applies the key and the settings in that order, and probes the database. Errors are
 * logged and mapped to a Result rather than rethrown.
 */
using DRANOZA.SQLiteManager.Core.Common;
using DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;
using DRANOZA.SQLiteManager.OpenSQLCipher.Extensions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;
using System.Data.Common;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.Services;

public class SQLiteAccessService
{
    private ILogger<SQLiteAccessService> _Logger;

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
        // Sets up the SQLitePCLRaw native provider, which has to be done before any
        // SqliteConnection is opened.
        SQLitePCL.Batteries_V2.Init();

        var connectionString = Extensions.SQLiteEncryptionExtensions.GenerateConnectionString(options.DatabasePath, SqliteOpenMode.ReadWrite);
        return CheckAccessAsync(
            connectionString: connectionString.ConnectionString,
            key: options.PasswordBytes,
            salt: options.SaltBytes,
            options: options.ToEncryptionOptions());
    }

    private async Task<Result> CheckAccessAsync(string connectionString, byte[] key, byte[] salt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions options)
    {
        // The result starts as Success, and only a null probe or a caught exception changes it.
        var result = Result.Success;

        try
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                // Open SQLite database connection
                await connection.OpenAsync();

                // Query and Test test database via encryption state
                await connection.KeyOrRekeyDatabaseAsync(key, salt, false, false);

                // Initialize SQLite database settings
                await connection.InitializeDatabaseSettingsAsync(options, null);

                // A null state from the probe counts as a wrong key, not as a general failure.
                var encryptedState = await connection.TestDatabaseAsync();
                if (encryptedState is null)
                {
                    result = Result.LoginInvalid;
                }
            }
        }
        catch (SqliteException ex)
        {
            // SQLite code 26 (file is not a database) is what an encrypted file gives when the key
            // is wrong, so it maps to LoginInvalid. Every other SQLite error maps to Failure.
            result = ex.SqliteErrorCode switch
            {
                26 => Result.LoginInvalid,
                _ => Result.Failure
            };
            _Logger.LogError(ex, ex.Message);
        }
        catch (Exception ex)
        {
            result = Result.Failure;
            _Logger.LogError(ex, ex.Message);
        }

        return result;
    }
}
