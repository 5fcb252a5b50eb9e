/*
 * Changes a database's encryption by building a new copy rather than editing the file itself. The
 * source is opened (keyed with the old key when there is one), a temporary file is attached with
 * the new key or with none, sqlcipher_export copies the contents into it, and the copy is
 * detached. The copy is then reopened and probed with the new settings. Only if that succeeds are
 * connection pools cleared and the copy moved over the original. ChangePasswordAsync picks one of
 * three routes from which keys are empty, and every route returns a Result instead of throwing.
 */
using DRANOZA.SQLiteManager.Core.Common;
using DRANOZA.SQLiteManager.Core.Extensions;
using DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;
using DRANOZA.SQLiteManager.OpenSQLCipher.Extensions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.Services;

public class SQLitePasswordService
{
    private ILogger<SQLitePasswordService> _Logger;

    public SQLitePasswordService(ILogger<SQLitePasswordService> logger)
    {
        _Logger = logger;
    }

    public Task<Result> RunAsync(ChangePasswordOptions options)
    {
        return RunAsyncCore(options);
    }

    private Task<Result> RunAsyncCore(ChangePasswordOptions options)
    {
        // Native provider setup has to come before the first connection is opened.
        SQLitePCL.Batteries_V2.Init();

        // This service requests ReadWriteCreate, while the access and query services request
        // ReadWrite.
        var connectionString = Extensions.SQLiteEncryptionExtensions.GenerateConnectionString(options.DatabasePath, SqliteOpenMode.ReadWriteCreate);
        // One options object yields both sets of settings: ToEncryptionOptions(false) for the
        // current file and ToEncryptionOptions(true) for the copy, each paired with the matching
        // password and salt bytes.
        return ChangePasswordAsync(
            connectionString: connectionString,
            oldKey: options.PasswordBytes,
            oldSalt: options.SaltBytes,
            oldOptions: options.ToEncryptionOptions(false),
            newKey: options.NewPasswordBytes,
            newSalt: options.NewSaltBytes,
            newOptions: options.ToEncryptionOptions(true)
        );
    }

    private async Task<Result> ChangePasswordAsync(SqliteConnectionStringBuilder connectionString,
        byte[] oldKey, byte[] oldSalt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions oldOptions,
        byte[] newKey, byte[] newSalt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions newOptions)
    {
        // Failure is only a placeholder here, because each matched route returns its own result.
        // The catches below handle throws from the emptiness checks or from a route.
        var result = Result.Failure;

        try
        {
            // Route table: old empty and new set encrypts a plain file, old set and new empty
            // decrypts, and both set re-encrypts under the new key. For example, an empty old key
            // with an 8-byte new key goes to UnencryptedToEncryptedDatabase.
            if (oldKey.IsNullOrEmpty() && !newKey.IsNullOrEmpty())
            {
                result = await UnencryptedToEncryptedDatabase(connectionString, newKey, newSalt, newOptions);
                return result;
            }
            if (!oldKey.IsNullOrEmpty() && newKey.IsNullOrEmpty())
            {
                result = await EncryptedToUnencryptedDatabase(connectionString, oldKey, oldSalt, oldOptions);
                return result;
            }
            if (!oldKey.IsNullOrEmpty() && !newKey.IsNullOrEmpty())
            {
                result = await EncryptedToEncryptedDatabase(connectionString, oldKey, oldSalt, oldOptions, newKey, newSalt, newOptions);
                return result;
            }

            // Reached only when both keys are empty, so there is nothing to change, the file is
            // not touched, and Unknown is returned.
            result = Result.Unknown;

        }
        catch (SqliteException ex)
        {
            result = Result.Failure;
            _Logger.LogError(ex, ex.Message);
        }
        catch (Exception ex)
        {
            result = Result.Failure;
            _Logger.LogError(ex, ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Encrypts a plain database: the main file is opened with no key, an encrypted temporary copy
    /// is written and verified with the new key, and then the copy replaces the source.
    /// </summary>
    private async Task<Result> UnencryptedToEncryptedDatabase(SqliteConnectionStringBuilder builder, byte[] key, byte[] salt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions options)
    {
        // The temporary file's name is derived from the source path, and that file holds the copy
        // until the final move.
        var tempDatabase = builder.DataSource.GetTempDatabaseName();
        var result = Result.Failure;

        try
        {
            // The move happens only after this using block ends, so this connection has already
            // been disposed by the time the file is replaced.
            using (var connection = new SqliteConnection(builder.ConnectionString))
            {
                // Open SQLite database connection
                await connection.OpenAsync();
                // This local helper runs one statement on this connection without reading results,
                // and it carries the ATTACH, export and DETACH below. In the ATTACH, single quotes
                // in the temp path are doubled so the path stays one SQL string literal. The
                // schema name is the class name, and the key goes in as SQLCipher x'…' hex text
                // built by ToHexKey from the key and salt. The settings call after it targets that
                // attached schema by name, so the copy gets the settings and the plain main file
                // does not.
                async Task SqliteExecuteAsync(string sql)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        await command.ExecuteNonQueryAsync();
                    }
                }

                // Create attachment and set password
                await SqliteExecuteAsync($"ATTACH DATABASE '{tempDatabase.Replace("'", "''")}' AS {nameof(SQLitePasswordService)} KEY \"x'{key.ToHexKey(salt)}'\";");

                // Initialize SQLite database settings
                await connection.InitializeDatabaseSettingsAsync(options, nameof(SQLitePasswordService));

                // Export and Detach
                await SqliteExecuteAsync($"SELECT sqlcipher_export('{nameof(SQLitePasswordService)}');");
                await SqliteExecuteAsync($"DETACH DATABASE {nameof(SQLitePasswordService)};");

                // Success is set only after both the export and the detach finish. A throw from
                // either one leaves the result at Failure or LoginInvalid, and the move is
                // skipped.
                result = Result.Success;
            }
        }
        catch (SqliteException ex)
        {
            // Code 26 (not a database) maps to LoginInvalid, and every other SQLite error maps to
            // Failure.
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

        // Only a fully exported copy gets verified and moved. Any earlier failure is returned as
        // it is.
        if (result is Result.Success)
        {
            var tempConnectionString = Extensions.SQLiteEncryptionExtensions.GenerateConnectionString(tempDatabase, SqliteOpenMode.ReadWrite);
            // Reopens the copy on a separate connection with the new key, salt and settings, so a
            // copy that cannot be read back never replaces the source.
            result = await VerifyPasswordAsync(tempConnectionString.ConnectionString, key, salt, options);
            if (result is Result.Success)
            {
                try
                {
                    // In Microsoft.Data.Sqlite, pooled connections keep file handles open after
                    // Dispose. Clearing the pools releases them so the move can overwrite the
                    // source. This clears the pools for every database in the process, not just
                    // this one.
                    SqliteConnection.ClearAllPools();
                    // overwrite: true lets the verified copy replace the existing source file.
                    File.Move(tempDatabase, builder.DataSource, overwrite: true); ;
                }
                catch (Exception ex)
                {
                    // FinalizeTransaction separates a verified copy that could not be moved from a
                    // conversion that failed.
                    result = Result.FinalizeTransaction;
                    _Logger?.LogError(ex, "Failed to finalize database file operations.");
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Decrypts a database: the main file is keyed with the old key and settings, an unencrypted
    /// temporary copy is exported, the copy is checked without a key, and then it replaces the
    /// source.
    /// </summary>
    private async Task<Result> EncryptedToUnencryptedDatabase(SqliteConnectionStringBuilder builder, byte[] key, byte[] salt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions options)
    {
        var tempDatabase = builder.DataSource.GetTempDatabaseName();
        var result = Result.Failure;

        try
        {
            // The main connection is keyed with the old key and given the old settings before
            // anything reads it, so sqlcipher_export can read the encrypted pages.
            using (var connection = new SqliteConnection(builder.ConnectionString))
            {
                // Open SQLite database connection
                await connection.OpenAsync();

                // Query and Test test database via encryption state
                await connection.KeyOrRekeyDatabaseAsync(key, salt, false, false);

                // Initialize SQLite database settings
                await connection.InitializeDatabaseSettingsAsync(options, null);

                // Here the ATTACH uses KEY '', which in SQLCipher makes the attached database
                // unencrypted. No settings call follows for the attached schema.
                async Task SqliteExecuteAsync(string sql)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        await command.ExecuteNonQueryAsync();
                    }
                }

                // Create attachment and set password
                await SqliteExecuteAsync($"ATTACH DATABASE '{tempDatabase.Replace("'", "''")}' AS {nameof(SQLitePasswordService)} KEY '';");

                // Export and Detach
                await SqliteExecuteAsync($"SELECT sqlcipher_export('{nameof(SQLitePasswordService)}');");
                await SqliteExecuteAsync($"DETACH DATABASE {nameof(SQLitePasswordService)};");

                // Success is reached only after the detach completes. Otherwise the catches below
                // set the result.
                result = Result.Success;
            }
        }
        catch (SqliteException ex)
        {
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

        if (result is Result.Success)
        {
            var tempConnectionString = Extensions.SQLiteEncryptionExtensions.GenerateConnectionString(tempDatabase, SqliteOpenMode.ReadWrite);
            // The plain copy is probed the same way as an encrypted one, but with a null key, salt
            // and settings.
            result = await VerifyPasswordAsync(tempConnectionString.ConnectionString, null, null, null);
            if (result is Result.Success)
            {
                try
                {
                    // As in the encryption route, the pools are cleared so no pooled handle blocks
                    // replacing the source file.
                    SqliteConnection.ClearAllPools();
                    File.Move(tempDatabase, builder.DataSource, overwrite: true); ;
                }
                catch (Exception ex)
                {
                    // The copy has passed verification but could not be moved, so the original
                    // file stays in place.
                    result = Result.FinalizeTransaction;
                    _Logger?.LogError(ex, "Failed to finalize database file operations.");
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Re-encrypts a database under a new key: the main file is opened with the old key and
    /// settings, and the copy is attached with the new key and settings, exported, verified, and
    /// moved over the source.
    /// </summary>
    private async Task<Result> EncryptedToEncryptedDatabase(SqliteConnectionStringBuilder builder,
        byte[] oldKey, byte[] oldSalt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions oldOptions,
        byte[] newKey, byte[] newSalt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions newOptions)
    {
        var tempDatabase = builder.DataSource.GetTempDatabaseName();
        var result = Result.Failure;

        try
        {
            // The old settings go to the main schema (null schema name) and the new settings to
            // the attached schema by name. The second call has to come after the ATTACH, because
            // the attached schema does not exist before it.
            using (var connection = new SqliteConnection(builder.ConnectionString))
            {
                // Open SQLite database connection
                await connection.OpenAsync();

                // Query and Test test database via encryption state
                await connection.KeyOrRekeyDatabaseAsync(oldKey, oldSalt, false, false);

                // Initialize SQLite database settings
                await connection.InitializeDatabaseSettingsAsync(oldOptions, null);

                async Task SqliteExecuteAsync(string sql)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        await command.ExecuteNonQueryAsync();
                    }
                }

                // Create attachment and set password
                await SqliteExecuteAsync($"ATTACH DATABASE '{tempDatabase.Replace("'", "''")}' AS {nameof(SQLitePasswordService)} KEY \"x'{newKey.ToHexKey(newSalt)}'\";");

                // Initialize SQLite database settings
                await connection.InitializeDatabaseSettingsAsync(newOptions, nameof(SQLitePasswordService));

                // Export and Detach
                await SqliteExecuteAsync($"SELECT sqlcipher_export('{nameof(SQLitePasswordService)}');");
                await SqliteExecuteAsync($"DETACH DATABASE {nameof(SQLitePasswordService)};");

                // Success here only means the export finished. The copy still has to pass
                // verification below before it can replace anything.
                result = Result.Success;
            }
        }
        catch (SqliteException ex)
        {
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

        if (result is Result.Success)
        {
            var tempConnectionString = Extensions.SQLiteEncryptionExtensions.GenerateConnectionString(tempDatabase, SqliteOpenMode.ReadWrite);
            // The copy is verified with the new key, salt and settings, the same ones used to
            // write it.
            result = await VerifyPasswordAsync(tempConnectionString.ConnectionString, newKey, newSalt, newOptions);
            if (result is Result.Success)
            {
                try
                {
                    SqliteConnection.ClearAllPools();
                    // The pools are cleared just before this move so the overwrite is not blocked
                    // by a handle still held open on the source.
                    File.Move(tempDatabase, builder.DataSource, overwrite: true); ;
                }
                catch (Exception ex)
                {
                    result = Result.FinalizeTransaction;
                    _Logger?.LogError(ex, "Failed to finalize database file operations.");
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Runs the same open, key, settings and probe sequence as the access check, but against the
    /// temporary copy. The result is Success unless the probe returns null or an exception is
    /// thrown. The parameters named newKey and newSalt carry null in the decryption route.
    /// </summary>
    private async Task<Result> VerifyPasswordAsync(string connectionString, byte[] newKey, byte[] newSalt, CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions options)
    {
        var result = Result.Success;

        try
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                // Open SQLite database connection
                await connection.OpenAsync();

                // Query and Test test database via encryption state
                await connection.KeyOrRekeyDatabaseAsync(newKey, newSalt, false, false);

                // Initialize SQLite database settings
                await connection.InitializeDatabaseSettingsAsync(options, null);

                var encryptedState = await connection.TestDatabaseAsync();
                if (encryptedState is null)
                {
                    result = Result.LoginInvalid;
                }
            }
        }
        catch (SqliteException ex)
        {
            // Code 26 maps to LoginInvalid and every other SQLite error to Failure, so a copy that
            // cannot be read with the given key is reported as a login problem.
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
