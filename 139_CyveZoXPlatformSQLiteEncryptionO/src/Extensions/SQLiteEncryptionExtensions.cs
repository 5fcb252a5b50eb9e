using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;
using CyveZo.XPlatform.Encryption.Extensions;

namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;

/// <summary>
/// Extension class for the <see cref="SQLiteEncryptionOptions"/> class.
/// </summary>
public static class SQLiteEncryptionExtensions
{
    /// <summary>
    /// Generates a string of SQL commands to set the encryption pragmas for a SQLite database.
    /// </summary>
    /// <param name="options">The encryption options to use.</param>
    /// <param name="prefix">The prefix to use for the pragmas.</param>
    /// <returns>The SQL commands to set the encryption pragmas.</returns>
    public static string ToPragmaCommandText(this SQLiteEncryptionOptions options, string? prefix = null)
    {
        var sb = new StringBuilder();

        // Null options give an empty string rather than an exception.
        if (options != null)
        {
            var canonicalPrefix = string.IsNullOrEmpty(prefix) ? string.Empty : $"{prefix}.";

            // busy_timeout is sent only when positive. The default of 0 or a negative value leaves
            // the connection's current timeout as it is.
            if (options.BusyTimeoutMs > 0)
            {
                sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.BusyTimeout} = {options.BusyTimeoutMs};");
            }

            // KDF Iterations
            sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.KdfIterations} = {options.KdfIterations};");

            // Cipher HMAC Algorithm
            sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.CipherHmacAlgorithm} = {options.CipherHmacAlgorithm};");

            // KDF Algorithm
            sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.CipherKdfAlgorithm} = {options.CipherKdfAlgorithm};");

            // Page Size
            sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.CipherPageSize} = {(int)options.CipherPageSize};");

            // Journal Mode
            sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.JournalMode} = {options.JournalMode};");

            // Synchronous
            sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.Synchronous} = {options.SynchronousMode};");

            // Temp Store
            sb.AppendLine($"{PragmaConstants.Pragma} {canonicalPrefix}{PragmaConstants.TempStore} = {options.TempStore};");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Initializes the database settings using the specified encryption options.
    /// </summary>
    /// <param name="connection">The SqliteConnection to initialize.</param>
    /// <param name="options">The encryption options to use.</param>
    /// <param name="prefix">The prefix to use for the database settings.</param>
    public static async Task InitializeDatabaseSettingsAsync(this SqliteConnection connection, SQLiteEncryptionOptions options, string? prefix = null)
    {
        await using var command = connection.CreateCommand();
        {
            // A timeout of 0 means no timeout, so a long key derivation is never cut short.
            command.CommandTimeout = 0;
            command.CommandText = ToPragmaCommandText(options, prefix);

            await command.ExecuteNonQueryAsync();
        };
    }

    /// <summary>
    /// Tests the database connection.
    /// </summary>
    /// <param name="connection">The SqliteConnection to test.</param>
    /// <returns>The result of the database connection test.</returns>
    public static async Task<object?> TestDatabaseAsync(this SqliteConnection connection)
    {
        await using var command = connection.CreateCommand();
        {
            command.CommandTimeout = 0;
            // Reading sqlite_master touches database pages. A wrong key or wrong cipher settings
            // therefore show up here as an exception, not at open. A new empty database returns 0.
            command.CommandText = "SELECT count(*) FROM sqlite_master;";

            return await command.ExecuteScalarAsync();
        };
    }

    /// <summary>
    /// Keys or rekeys a SQLite database using the specified key.
    /// </summary>
    /// <param name="connection">The database connection.</param>
    /// <param name="key">The encryption key to use.</param>
    /// <param name="salt">The encryption salt to use.</param>
    /// <param name="isRekey">Indicates the operation being performed is a key or rekey operation.</param>
    /// <param name="isClear">Indicates whether secrets should be cleared from memory after use.</param>
    public static async Task KeyOrRekeyDatabaseAsync(this SqliteConnection connection, byte[] key, byte[] salt, bool isRekey = false, bool isClear = false)
    {
        try
        {
            await using var command = connection.CreateCommand();
            {
                // With a key, the value becomes "x'HEX'": 64 hex characters of key hash, then 2
                // per salt byte (a 16-byte salt gives 96 characters). A null or empty key sends ''
                // and ignores the salt.
                var encryptionHex = key != null && key.Length > 0 ? $"\"x'{ToHexKey(key, salt)}'\"" : "''";
                var operation = isRekey ? PragmaConstants.Rekey : PragmaConstants.Key;

                command.CommandTimeout = 0;
                command.CommandText = $"{PragmaConstants.Pragma} {operation} = {encryptionHex};";

                await command.ExecuteNonQueryAsync();
            };
        }
        finally
        {
            if (isClear)
            {
                key.Clear();
                salt.Clear();
            }
        }
    }

    /// <summary>
    /// Closes and disposes the database connection.
    /// </summary>
    /// <param name="connection">The SqliteConnection to close and dispose.</param>
    public static async Task CloseAndDisposeAsync(this SqliteConnection connection)
    {
        // A null connection is a no-op.
        if (connection != null)
        {
            try
            {
                await connection.CloseAsync();
            }
            catch { /* Consumption of any error is by design */ }

            // Close and dispose have separate try blocks, so a failed close still lets dispose
            // run.
            try
            {
                await connection.DisposeAsync();
            }
            catch { /* Consumption of any error is by design */ }
        }
    }

    /// <summary>
    /// Converts the specified byte array to a hexadecimal string.
    /// </summary>
    /// <param name="key">The applications encryption key.</param>
    /// <param name="salt">The encryption salt.</param>
    /// <returns>A hex string combining the application key and database salt.</returns>
    public static string ToHexKey(this byte[]? key, byte[]? salt)
    {
        // SHA-256 always yields 32 bytes, so the key part of the hex is a fixed 64 characters
        // whatever the key length.
        Span<byte> keyHash = stackalloc byte[32];
        if (key != null && key.Length > 0)
        {
            SHA256.HashData(key, keyHash);
        }
        else
        {
            // A null or empty key still fills the 32-byte prefix, so the output layout never
            // changes.
            SHA256.HashData(ReadOnlySpan<byte>.Empty, keyHash);
        }

        var saltBytes = salt != null ? salt.Length : 0;
        // For example, a 16-byte salt gives 32 + 16 = 48 bytes and 96 hex characters. With no
        // salt, the result is 32 bytes.
        var combined = keyHash.Length + saltBytes;
        var bytes = new byte[combined];

        keyHash.CopyTo(bytes); // bytes[0..32]
        if (saltBytes > 0)
        {
            Buffer.BlockCopy(salt!, 0, bytes, keyHash.Length, saltBytes);
        }

        return bytes.ToHex();
    }

    /// <summary>
    /// Converts the specified byte array to a hexadecimal string.
    /// </summary>
    /// <param name="bytes">The bytes to convert to hex.</param>
    /// <returns>The hexadecimal string representation of the specified byte array.</returns>
    public static string ToHex(this byte[]? bytes)
    {
        var sb = new StringBuilder();

        // Null or empty input returns an empty string.
        if (bytes != null && bytes.Length > 0)
        {
            sb.EnsureCapacity(bytes.Length * 2);

            foreach (var b in bytes)
            {
                // Each byte becomes two uppercase digits, so 0x0A becomes "0A" and the length is
                // twice the byte count.
                sb.Append(b.ToString("X2"));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Determines whether a specified byte array is not initialized with data.
    /// </summary>
    /// <param name="bytes">The bytes to check.</param>
    /// <returns>True if the specified byte array is not initialized with data.</returns>
    public static bool IsNullOrEmpty(this byte[]? bytes)
    {
        return bytes == null || bytes.Length == 0;
    }
}
