using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace DRANOZA.SQLiteManager.SEE.Extensions;

/// <summary>
/// Provides extension methods for SQLite encryption and connection string generation.
/// </summary>
public static class SQLiteEncryptionExtensions
{
    /// <summary>
    /// Generates a SQLite connection string builder with the specified data source and optional password.
    /// </summary>
    /// <param name="path">The path to the SQLite database file.</param>
    /// <param name="hexPassword">
    /// An optional password in hexadecimal format. If the array is not <c>null</c> and not empty, 
    /// it is used as the database encryption key.
    /// </param>
    /// <returns>
    /// A <see cref="SQLiteConnectionStringBuilder"/> instance configured with the specified data source, encryption settings, 
    /// and other connection options such as foreign key support, version, journal mode, and pooling.
    /// </returns>
    public static SQLiteConnectionStringBuilder GenerateConnectionString(this string path, byte[]? hexPassword = default)
    {
        // Every connection uses foreign keys, WAL journaling and pooling; pooling is why a
        // password change must clear the pools.
        var builder = new SQLiteConnectionStringBuilder
        {
            DataSource = path,
            ForeignKeys = true,
            Version = 3,
            JournalMode = SQLiteJournalModeEnum.Wal,
            Pooling = true,
        };
        // A null or empty array leaves the password unset, so an empty password means an
        // unencrypted database.
        if (hexPassword is { Length: > 0 })
            builder.HexPassword = hexPassword;

        return builder;
    }

    /// <summary>
    /// Adds SQL parameters to the specified <see cref="SQLiteCommand"/> from a collection of key=value strings.
    /// </summary>
    /// <param name="command">The <see cref="SQLiteCommand"/> to which the parameters will be added.</param>
    /// <param name="parameterPairs">
    /// A collection of strings in the format "name=value". Each string is split at the first '=' character,
    /// where the left-hand side is treated as the parameter name and the right-hand side as its value.
    /// Leading and trailing whitespace is trimmed from both name and value, and parameter names are prefixed with '@'.
    /// Null or empty entries in the collection are ignored.
    /// </param>
    /// <exception cref="ArgumentException">
    /// Thrown when any non-empty entry in <paramref name="parameterPairs"/> does not conform to the "name=value" format.
    /// </exception>
    public static void AddParameters(this SQLiteCommand command, IEnumerable<string> parameterPairs)
    {
        foreach (var pair in parameterPairs)
        {
            // Blank entries are skipped, so "a=1;;b=2" adds two parameters.
            if (string.IsNullOrWhiteSpace(pair))
                continue;

            // The split is only at the first '=', so "q=a=b" gives @q with the value "a=b"; every
            // value is added as a string.
            var parts = pair.Split('=', 2);
            if (parts.Length != 2)
                throw new ArgumentException($"Invalid parameter format: {pair}. Expected format: name=value");

            command.Parameters.AddWithValue("@" + parts[0].Trim(), parts[1].Trim());
        }
    }

    /// <summary>
    /// Asynchronously tests the database connection by executing a simple count query on the SQLite master table.
    /// </summary>
    /// <param name="connection">The SQLite database connection to test.</param>
    /// <returns>
    /// A <see cref="Task{TResult}"/> representing the result of the asynchronous operation. The task result contains
    /// the scalar value returned by the query, typically the count of entries in the sqlite_master table.
    /// </returns>
    public static async Task<object?> TestDatabaseAsync(this SQLiteConnection connection)
    {
        // The count is never null for a working database, so callers read a null result as a
        // licensing failure.
        await using var command = connection.CreateCommand();
        command.CommandTimeout = 0;
        command.CommandText = "SELECT count(*) FROM sqlite_master;";
        return await command.ExecuteScalarAsync();
    }
}
