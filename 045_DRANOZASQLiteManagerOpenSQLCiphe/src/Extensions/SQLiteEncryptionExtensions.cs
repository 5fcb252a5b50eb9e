/*
 * Turns parsed command-line options into SQLiteEncryptionOptions, builds SQLite connection
 * strings, and binds query parameters. BaseOptions maps directly to encryption settings.
 * ChangePasswordOptions can produce either the current settings or the target settings, depending
 * on useNew. The two remaining helpers are independent of each other.
 */
using Microsoft.Data.Sqlite;

using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.Extensions;

using CommandLine;

public static class SQLiteEncryptionExtensions
{
    /// <summary>
    /// Copies seven settings; the password and salt bytes are not part of the result.
    /// </summary>
    public static SQLiteEncryptionOptions ToEncryptionOptions(this BaseOptions options) => new()
    {
        CipherHmacAlgorithm = options.CipherHmacAlgorithm,
        CipherKdfAlgorithm = options.CipherKdfAlgorithm,
        CipherPageSize = options.CipherPageSize,
        JournalMode = options.JournalMode,
        SynchronousMode = options.SynchronousMode,
        TempStore = options.TempStore,
        KdfIterations = options.KdfIterations,
    };

    /// <summary>
    /// With useNew set, each nullable new value falls back to the current one. For example,
    /// NewKdfIterations null and KdfIterations 256000 gives 256000. Journal, synchronous and
    /// temp-store always take the new value.
    /// </summary>
    public static SQLiteEncryptionOptions ToEncryptionOptions(this ChangePasswordOptions options, bool useNew) => new()
    {
        CipherHmacAlgorithm = useNew
            ? options.NewCipherHmacAlgorithm ?? options.CipherHmacAlgorithm
            : options.CipherHmacAlgorithm,
        CipherKdfAlgorithm = useNew
            ? options.NewCipherKdfAlgorithm ?? options.CipherKdfAlgorithm
            : options.CipherKdfAlgorithm,
        CipherPageSize = useNew
            ? options.NewCipherPageSize ?? options.CipherPageSize
            : options.CipherPageSize,
        JournalMode = useNew
            ? options.NewJournalMode
            : options.JournalMode,
        SynchronousMode = useNew
            ? options.NewSynchronousMode
            : options.SynchronousMode,
        TempStore = useNew
            ? options.NewTempStore
            : options.TempStore,
        KdfIterations = useNew
            ? options.NewKdfIterations ?? options.KdfIterations
            : options.KdfIterations,
    };
    
    /// <summary>
    /// Gets the connection string for the database.<br/>
    /// DataSource: <paramref name="path"/> and Pooling: True and Mode: <paramref name="mode"/>
    /// </summary>
    /// <param name="mode">Mode=ReadWrite</param>
    public static SqliteConnectionStringBuilder GenerateConnectionString(
        this string path, SqliteOpenMode mode = SqliteOpenMode.ReadWrite)
    {
        // Pooling is enabled, so connections opened with this string use the provider's connection
        // pool.
        return new SqliteConnectionStringBuilder()
        {
            DataSource = path,
            Pooling = true,
            Mode = mode
        };
    }

    public static void AddParameters(this SqliteCommand command, IEnumerable<string> parameterPairs)
    {
        foreach (var pair in parameterPairs)
        {
            // Blank entries are skipped, such as the empty item left by a trailing ';'.
            if (string.IsNullOrWhiteSpace(pair))
                continue;

            // The limit of 2 keeps any later '=' in the value, so "token=a=b" gives the name
            // "token" and the value "a=b".
            var parts = pair.Split('=', 2);
            // An entry with no '=' throws, and any parameters bound before it stay on the command.
            if (parts.Length != 2)
            {
                throw new ArgumentException($"Invalid parameter format: {pair}. Expected format: name=value");
            }

            // The name and value are trimmed, and the name gets an "@" prefix; every value is
            // bound as a string.
            command.Parameters.AddWithValue($"@{parts[0].Trim()}", parts[1].Trim());
        }
    }
}
