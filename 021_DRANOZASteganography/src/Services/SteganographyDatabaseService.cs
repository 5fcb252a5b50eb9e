using DRANOZA.Steganography.Interfaces;

using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;

using System.Data.Common;
using System.Security;
using System.Text;

namespace DRANOZA.Steganography.Services;

/// <summary>
/// <see cref="ISteganographyDatabaseService"/> Interface implementation
/// </summary>
public class SteganographyDatabaseService(ILogger<SteganographyDatabaseService> logger = default) : ISteganographyDatabaseService, IDisposable
{
    #region Fields

    private readonly ILogger<SteganographyDatabaseService> _Logger = logger;

    private SecureString? _Key;

    private SecureString? _Salt;

    private SQLiteEncryptionOptions _Options;

    /// <summary>
    /// The application base directory until Initialize sets it (as Initialize takes a null path),
    /// so a service that no key store initialized reads nothing instead of failing on its path.
    /// </summary>
    private string _Path = AppContext.BaseDirectory;

    #endregion Fields

    #region ISteganographyDatabaseService Interface Implementation

    /// <summary>
    /// Gets or Sets Database <see cref="SqliteOpenMode"/>
    /// </summary>
    public SqliteOpenMode SqliteOpenMode { get; internal set; } = SqliteOpenMode.ReadOnly;

    #region Properties

    /// <summary>
    /// Gets or Sets whether connection pooling is enable.
    /// </summary>
    public bool IsPooling { get; internal set; } = true;

    #endregion Properties

    #region Methods

    /// <summary>
    /// Initialize SQLite Database connection parameter settings.
    /// </summary>
    /// <param name="path">SQLite Database directory path</param>
    /// <param name="key">SQLite Database encryption key</param>
    /// <param name="salt">SQLite Database encryption salt</param>
    /// <param name="options">SQLite Database <see cref="SQLiteEncryptionOptions"/> settings</param>
    public void Initialize(string path, SecureString key, SecureString? salt, SQLiteEncryptionOptions? options = default)
    {
        // A null path falls back to the application base directory. The file name itself is fixed
        // in GetConnectionString.
        _Path = path ?? AppContext.BaseDirectory;

        // The service takes ownership of the key and salt. A previous pair is disposed when
        // replaced, and the current pair is disposed in Dispose, so callers must not dispose them
        // while the service is in use.
        _Key?.Dispose();
        _Key = key;

        _Salt?.Dispose();
        _Salt = salt;

        // When no options are passed, default options are used. Any database created this way must
        // be opened with the same defaults.
        _Options = options ?? new SQLiteEncryptionOptions();
    }

    /// <summary>
    /// Create the empty, local settings SQLite Database file.
    /// </summary>
    public Task CreateDatabaseAsync()
    {
        return CreateDatabaseCoreAsync();
    }

    /// <summary>
    /// Create the schema table for the configuration table.
    /// </summary>
    public Task CreateTableAsync()
    {
        return CreateTableCoreAsync();
    }

    /// <summary>
    /// Gets a byte[] value based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <returns>Byte[] value associated with the key or null</returns>
    public Task<byte[]?> GetValueAsync(string key)
    {
        return GetValueCoreAsync(key);
    }

    /// <summary>
    /// Gets the decoded value of a base64 string value based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <returns>Decoded base64 value associated with the key or null</returns>
    public Task<byte[]?> GetValueBase64Async(string key)
    {
        return GetValueBase64CoreAsync(key);
    }

    /// <summary>
    /// Gets a value of the value-type represented by the unique key.
    /// </summary>
    /// <typeparam name="T">The value-type of value to return.</typeparam>
    /// <param name="key">Unique key of the value to return</param>
    /// <returns>A value represented by the unique key or null</returns>
    public Task<T?> GetValueTypeAsync<T>(string key) where T : struct
    {
        return GetValueTypeCoreAsync<T>(key);
    }

    /// <summary>
    /// Gets an encrypted secure string value associated with the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <returns>Encrypted secured string value associated with the key or null</returns>
    public Task<SecureString?> GetSecureStringValueAsync(string key)
    {
        return GetSecureStringValueCoreAsync(key);
    }

    /// <summary>
    /// Gets an enumerated value constant represented by a string associated with the unique key.
    /// </summary>
    /// <typeparam name="TEnum">Enumerated type</typeparam>
    /// <param name="key">The unique key</param>
    /// <returns>The enumerated value or null when not found</returns>
    public Task<TEnum?> GetEnumValueAsync<TEnum>(string key) where TEnum : struct, Enum
    {
        return GetEnumValueCoreAsync<TEnum>(key);
    }

    /// <summary>
    /// Gets a string value based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <returns>String value associated with the key or null</returns>
    public Task<string?> GetStringValueAsync(string key)
    {
        return GetStringValueCoreAsync(key);
    }

    /// <summary>
    /// Sets a byte[] value based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <param name="value">The value to be stored associated with the key</param>
    /// <returns><c>true</c> the operation was successful; <c>false</c> otherwise</returns>
    public Task<bool> SetValueAsync(string key, byte[] value)
    {
        return SetValueCoreAsync(key, value);
    }

    /// <summary>
    /// Sets multiple byte[] values based on the unique keys.
    /// </summary>
    /// <param name="entries">Unique key-value pair entries to store</param>
    /// <returns><c>true</c> the operation was successful; <c>false</c> otherwise</returns>
    public Task<bool> SetValuesAsync(Dictionary<string, byte[]> entries)
    {
        return SetValuesCoreAsync(entries);
    }

    /// <summary>
    /// Sets a value-type value based on the unique key.
    /// </summary>
    /// <typeparam name="T">The value-type of value to store.</typeparam>
    /// <param name="key">Unique key of the value to return</param>
    /// <param name="value">The value to be stored associated with the key</param>
    /// <returns><c>true</c> the operation was successful; <c>false</c> otherwise</returns>
    public Task<bool> SetValueTypeAsync<T>(string key, T value) where T : struct
    {
        return SetValueTypeCoreAsync(key, value);
    }

    /// <summary>
    /// Sets an encrypted secure string value based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <param name="value">The secure string value to store</param>
    /// <returns><c>true</c> the operation was successful; <c>false</c> otherwise</returns>
    public Task<bool> SetSecureStringValueAsync(string key, SecureString value)
    {
        return SetSecureStringValueCoreAsync(key, value);
    }

    /// <summary>
    /// Sets a string value based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <param name="value">The string value to store</param>
    /// <returns><c>true</c> the operation was successful; <c>false</c> otherwise</returns>
    public Task<bool> SetStringValueAsync(string key, string value)
    {
        return SetStringValueCoreAsync(key, value);
    }

    /// <summary>
    /// Sets an enumerated value constant based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <param name="value">The enumerated value to be stored</param>
    /// <returns><c>true</c> the operation was successful; <c>false</c> otherwise</returns>
    public Task<bool> SetEnumValueAsync<TEnum>(string key, TEnum value) where TEnum : struct, Enum
    {
        return SetEnumValueCoreAsync(key, value);
    }

    /// <summary>
    /// Remove the key/value pair entry based on the unique key.
    /// </summary>
    /// <param name="key">Unique key of the value to return</param>
    /// <returns><c>true</c> the operation was successful; <c>false</c> otherwise</returns>
    public Task<bool> RemoveValueAsync(string key)
    {
        return RemoveValueCoreAsync(key);
    }

    /// <summary>
    /// Disposes the key and salt handed over in Initialize. Later calls would key connections with
    /// disposed strings.
    /// </summary>
    public void Dispose()
    {
        _Key?.Dispose();
        _Salt?.Dispose();
    }
    #endregion Methods

    #endregion ISteganographyDatabaseService Interface Implementation

    #region Methods

    private async Task CreateDatabaseCoreAsync()
    {
        // Creation overrides SqliteOpenMode with ReadWriteCreate, since the default ReadOnly mode
        // cannot create a file.
        SqliteConnectionStringBuilder builder = GetConnectionString(SqliteOpenMode.ReadWriteCreate);
        try
        {
            // Creating the database always starts from an empty file: any existing file at this
            // path is deleted first, with all stored values.
            if (File.Exists(builder.DataSource))
            {
                File.Delete(builder.DataSource);
            }

            await using SqliteConnection connection = new(builder.ConnectionString);

            await connection.OpenAsync();
            // Keying must follow opening and come before any other statement, or SQLCipher cannot
            // read the encrypted pages. The same key and salt must be used on every later
            // connection.
            await connection.KeyOrRekeyDatabaseAsync(_Key?.ToUnsecureUtf8ByteArray(),
                                                     _Salt?.ToUnsecureUtf8ByteArray());

            // Settings from _Options are applied to every connection after keying. They have to
            // match the ones used at creation, or the file will not open.
            await connection.InitializeDatabaseSettingsAsync(_Options);

            // The result is only checked for null. A null result is turned into an exception,
            // which the handlers below log instead of rethrowing.
            object test = await connection.TestDatabaseAsync() ?? throw new InvalidOperationException("Database validation failed.");
        }
        catch (SqliteException ex)
        {
            _Logger?.LogError(ex, $"Sqlite error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, $"An unexpected error occurred: {ex.Message}");
        }
    }

    private async Task CreateTableCoreAsync()
    {
        // Uses the configured SqliteOpenMode, which defaults to ReadOnly. Table creation and all
        // writes need it set to a writable mode.
        SqliteConnectionStringBuilder builder = GetConnectionString();
        try
        {
            await using SqliteConnection connection = new(builder.ConnectionString);

            await connection.OpenAsync();

            await connection.KeyOrRekeyDatabaseAsync(_Key?.ToUnsecureUtf8ByteArray(),
                                                     _Salt?.ToUnsecureUtf8ByteArray());

            await connection.InitializeDatabaseSettingsAsync(_Options);

            // Key is the primary key, so each key holds at most one value. Values are stored as
            // BLOBs whatever their original type.
            string sql = @"
                CREATE TABLE IF NOT EXISTS Configuration (
	                Key TEXT NOT NULL UNIQUE,
	                Value BLOB NOT NULL,
	                PRIMARY KEY(Key)
                );";

            await using SqliteCommand command = connection.CreateCommand();

            command.CommandText = sql;

            await command.ExecuteNonQueryAsync();
        }
        catch (SqliteException ex)
        {
            _Logger?.LogError(ex, $"Sqlite error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, $"An unexpected error occurred: {ex.Message}");
        }
    }

    private async Task<SecureString?> GetSecureStringValueCoreAsync(string key)
    {
        byte[] data = await GetValueCoreAsync(key);

        return data?.ToSecureString();
    }

    private async Task<TEnum?> GetEnumValueCoreAsync<TEnum>(string key) where TEnum : struct, Enum
    {
        // A missing value gives a null string, which Enum.TryParse rejects, so the result is null.
        // Numeric text also parses, so "1" yields the member with value 1.
        string data = await GetStringValueCoreAsync(key);

        bool success = Enum.TryParse(data, out TEnum result);

        return success ? result : null;
    }

    private async Task<string?> GetStringValueCoreAsync(string key)
    {
        byte[] value = await GetValueCoreAsync(key);

        // Text values are always stored and read as UTF-8, matching the setters below.
        return value != null ? Encoding.UTF8.GetString(value) : null;
    }

    private async Task<byte[]?> GetValueBase64CoreAsync(string key)
    {
        string data = await GetStringValueCoreAsync(key);

        // Whitespace or empty text is treated as no value and returns null instead of an empty
        // array.
        return !string.IsNullOrWhiteSpace(data) ? Convert.FromBase64String(data) : null;
    }

    private async Task<byte[]?> GetValueCoreAsync(string key)
    {
        // Stays null when the key is absent, when the stored value is not a byte array, or when
        // any error is logged below.
        byte[] value = null;
        SqliteConnectionStringBuilder builder = GetConnectionString();
        try
        {
            await using SqliteConnection connection = new(builder.ConnectionString);

            await connection.OpenAsync();

            await connection.KeyOrRekeyDatabaseAsync(_Key?.ToUnsecureUtf8ByteArray(),
                                                     _Salt?.ToUnsecureUtf8ByteArray());

            await connection.InitializeDatabaseSettingsAsync(_Options);

            string sql = @"SELECT Value FROM Configuration WHERE [Key] = @Key";

            await using SqliteCommand command = connection.CreateCommand();

            command.CommandText = sql;
            command.Parameters.AddWithValue("@Key", key);

            await using DbDataReader reader = await command.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                // The as cast yields null rather than throwing if the column holds something other
                // than a BLOB.
                value = reader["Value"] as byte[];
            }
        }
        catch (SqliteException ex)
        {
            _Logger?.LogError(ex, $"Sqlite error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, $"An unexpected error occurred: {ex.Message}");
        }

        return value;
    }

    private async Task<T?> GetValueTypeCoreAsync<T>(string key) where T : struct
    {
        string data = await GetStringValueCoreAsync(key);

        T? value = null;

        // Empty or whitespace text is treated as absent and yields null without parsing.
        if (!string.IsNullOrWhiteSpace(data))
        {
            if (TryParse(data, out T result))
                value = result;
        }

        return value;
    }

    private Task<bool> SetSecureStringValueCoreAsync(string key, SecureString value)
    {
        // The secure string is stored as plain UTF-8 text. Its protection here comes only from the
        // database encryption.
        var plainText = value.ToUnsecureString();

        return SetStringValueCoreAsync(key, plainText);
    }

    private Task<bool> SetStringValueCoreAsync(string key, string value)
    {
        byte[] data = Encoding.UTF8.GetBytes(value);

        return SetValueCoreAsync(key, data);
    }

    private Task<bool> SetEnumValueCoreAsync<TEnum>(string key, TEnum value) where TEnum : struct, Enum
    {
        // Enums are stored by name, for example "Blue" rather than 2. Renaming a member makes
        // older stored values fail to parse and return null.
        var name = value.ToString();

        var data = Encoding.UTF8.GetBytes(name);

        return SetValueCoreAsync(key, data);
    }

    private async Task<bool> SetValueCoreAsync(string key, byte[] value)
    {
        bool success = false;
        SqliteConnectionStringBuilder builder = GetConnectionString();
        try
        {
            await using SqliteConnection connection = new(builder.ConnectionString);

            await connection.OpenAsync();

            await connection.KeyOrRekeyDatabaseAsync(_Key?.ToUnsecureUtf8ByteArray(),
                                                     _Salt?.ToUnsecureUtf8ByteArray());

            await connection.InitializeDatabaseSettingsAsync(_Options);

            // This is an upsert. A new key inserts a row and an existing key overwrites its value,
            // so both cases affect one row and report success.
            string sql = @"
                    INSERT INTO Configuration ([Key], Value)
                    VALUES (@Key, @Value)
                    ON CONFLICT([Key]) DO UPDATE SET Value = excluded.Value;";

            await using SqliteCommand command = connection.CreateCommand();

            command.CommandText = sql;
            command.Parameters.AddWithValue("@Key", key);
            command.Parameters.AddWithValue("@Value", value);

            int result = await command.ExecuteNonQueryAsync();

            // The upsert affects exactly one row when it succeeds, so zero here means nothing was
            // written.
            success = result > 0;
        }
        catch (SqliteException ex)
        {
            _Logger?.LogError(ex, $"SQLite error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, $"Unexpected error: {ex.Message}");
        }

        return success;
    }

    private async Task<bool> SetValuesCoreAsync(Dictionary<string, byte[]> entries)
    {
        bool success = false;

        SqliteConnectionStringBuilder builder = GetConnectionString();
        try
        {
            await using SqliteConnection connection = new(builder.ConnectionString);

            await connection.OpenAsync();

            await connection.KeyOrRekeyDatabaseAsync(_Key?.ToUnsecureUtf8ByteArray(),
                                                     _Salt?.ToUnsecureUtf8ByteArray());

            await connection.InitializeDatabaseSettingsAsync(_Options);

            // Every insert below runs inside this one transaction. Disposing it without a commit,
            // as happens when an exception leaves the block, discards all rows written so far.
            await using DbTransaction? transaction = await connection.BeginTransactionAsync();

            string sql = @"
                    INSERT INTO Configuration ([Key], Value)
                    VALUES (@Key, @Value)
                    ON CONFLICT([Key]) DO UPDATE SET Value = excluded.Value;";

            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            // The command must be bound to the open transaction. Microsoft.Data.Sqlite rejects
            // executing a command on a connection with a pending transaction unless the command
            // carries it.
            command.Transaction = transaction as SqliteTransaction;

            // Prepare parameters once
            var keyParam = command.CreateParameter();
            keyParam.ParameterName = "@Key";
            command.Parameters.Add(keyParam);

            var valueParam = command.CreateParameter();
            valueParam.ParameterName = "@Value";
            command.Parameters.Add(valueParam);

            foreach (var entry in entries)
            {
                keyParam.Value = entry.Key;
                valueParam.Value = entry.Value;

                await command.ExecuteNonQueryAsync();
            }

            await transaction.CommitAsync();
            // Success is set only after the commit returns, so any failing entry rolls back the
            // whole batch and the method reports false. An empty dictionary commits an empty
            // transaction and still returns true.
            success = true;
        }
        catch (SqliteException ex)
        {
            _Logger?.LogError(ex, $"Sqlite error during batch write: {ex.Message}");
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, $"Unexpected error during batch write: {ex.Message}");
        }

        return success;
    }

    private Task<bool> SetValueTypeCoreAsync<T>(string key, T value) where T : struct
    {
        // Value types are stored as their ToString text and read back through TryParse. The round
        // trip uses the current culture both ways, so 1.5 may be written as "1,5" under some
        // cultures.
        string text = value.ToString();

        byte[] data = Encoding.UTF8.GetBytes(text);

        return SetValueCoreAsync(key, data);
    }

    private async Task<bool> RemoveValueCoreAsync(string key)
    {
        bool success = false;
        SqliteConnectionStringBuilder builder = GetConnectionString();
        try
        {
            await using SqliteConnection connection = new(builder.ConnectionString);

            await connection.OpenAsync();

            await connection.KeyOrRekeyDatabaseAsync(_Key?.ToUnsecureUtf8ByteArray(),
                                                     _Salt?.ToUnsecureUtf8ByteArray());

            await connection.InitializeDatabaseSettingsAsync(_Options);

            string sql = "DELETE FROM Configuration WHERE [Key] = @Key";

            await using SqliteCommand command = connection.CreateCommand();

            command.CommandText = sql;
            command.Parameters.AddWithValue("@Key", key);

            int result = await command.ExecuteNonQueryAsync();

            // False when no row held the key, as well as on error, so callers cannot tell a
            // missing key from a failure.
            success = result > 0;
        }
        catch (SqliteException ex)
        {
            _Logger?.LogError(ex, $"Sqlite error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, $"An unexpected error occurred: {ex.Message}");
        }

        return success;
    }

    /// <summary>
    /// Without an explicit mode, the SqliteOpenMode property applies. Pooling follows IsPooling, so
    /// with pooling on, connections to this file may be reused across calls.
    /// </summary>
    private SqliteConnectionStringBuilder GetConnectionString(SqliteOpenMode? openMode = default)
    {
        string path = Path.Combine(_Path, "yek.db");

        return new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Pooling = IsPooling,
            Mode = openMode ?? SqliteOpenMode,
        };
    }

    private string GetTempDatabaseName(string dataSource)
    {
        string? name = GetType().Assembly.GetName().Name;

        // Falls back to a random folder name when the assembly has no name, so the folder then
        // differs on every call.
        string folder = Path.Combine(Path.GetTempPath(), string.IsNullOrWhiteSpace(name) ? Path.GetRandomFileName() : name);

        Directory.CreateDirectory(folder);

        // A timestamp to the second, for example name.bak.20240101_120000, so two calls within the
        // same second produce the same name.
        string filename = $"{Path.GetFileNameWithoutExtension(dataSource)}.bak.{DateTime.Now:yyyyMMdd_HHmmss}";

        return Path.Combine(folder, filename);
    }

    /// <summary>
    /// Only the listed primitive types, DateTime and Guid are supported. Any other T, or text that
    /// fails to parse, returns false with result set to default.
    /// </summary>
    private bool TryParse<T>(string input, out T result) where T : struct
    {
        bool success = true;
        object value = null;

        Type type = typeof(T);

        if (type == typeof(bool) &&
            bool.TryParse(input, out bool b))
        {
            value = b;
        }
        else if (type == typeof(byte) &&
                 byte.TryParse(input, out byte by))
        {
            value = by;
        }
        else if (type == typeof(sbyte) &&
                 sbyte.TryParse(input, out sbyte sby))
        {
            value = sby;
        }
        else if (type == typeof(char) &&
                 char.TryParse(input, out char c))
        {
            value = c;
        }
        else if (type == typeof(decimal) &&
                 decimal.TryParse(input, out decimal de))
        {
            value = de;
        }
        else if (type == typeof(double) &&
                 double.TryParse(input, out double d))
        {
            value = d;
        }
        else if (type == typeof(float) &&
                 float.TryParse(input, out float f))
        {
            value = f;
        }
        else if (type == typeof(int) &&
                 int.TryParse(input, out int i))
        {
            value = i;
        }
        else if (type == typeof(uint) &&
                 uint.TryParse(input, out uint ui))
        {
            value = ui;
        }
        else if (type == typeof(nint) &&
                 long.TryParse(input, out long l))
        {
            // nint and nuint are parsed as 64-bit values and then cast. On a 32-bit process the
            // cast may truncate values outside the 32-bit range.
            value = (nint)l;
        }
        else if (type == typeof(nuint) &&
                 ulong.TryParse(input, out ulong ul))
        {
            value = (nuint)ul;
        }
        else if (type == typeof(long) &&
                 long.TryParse(input, out long ll))
        {
            value = ll;
        }
        else if (type == typeof(ulong) &&
                 ulong.TryParse(input, out ulong ull))
        {
            value = ull;
        }
        else if (type == typeof(short) &&
                 short.TryParse(input, out short s))
        {
            value = s;
        }
        else if (type == typeof(ushort) &&
                 ushort.TryParse(input, out ushort us))
        {
            value = us;
        }
        else if (type == typeof(DateTime) &&
                 DateTime.TryParse(input, out DateTime dt))
        {
            value = dt;
        }
        else if (type == typeof(Guid) &&
                 Guid.TryParse(input, out Guid gui))
        {
            value = gui;
        }
        else
        {
            success = false;
        }

        // The unboxing cast is valid because each branch boxes exactly the type T that was tested.
        result = !success ? default : (T)value;

        return success;
    }

    #endregion Methods
}
