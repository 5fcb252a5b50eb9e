/*
 * Declares two disposable services. One is an encrypted SQLite key/value store. The other exposes
 * that store together with an AES encryption service and sets both up from file and registry
 * paths.
 */
using System.Security;

using DRANOZA.Steganography.Models;

using Microsoft.Extensions.DependencyInjection;

using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Encryption.Interfaces;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;

namespace DRANOZA.Steganography.Interfaces;

/// <summary>
/// Values are read and written by string key as raw bytes, Base64, strings, SecureStrings, enums or
/// nullable value types. SetValuesAsync takes many entries at once, and each setter or remover
/// reports success as a bool.
/// </summary>
public interface ISteganographyDatabaseService : IDisposable
{
    Task< TEnum ?> GetEnumValueAsync<TEnum>(string key) where TEnum : struct, Enum;
    Task< string > GetStringValueAsync(string key);
    Task< byte[] > GetValueAsync(string        key);
    Task< byte[] > GetValueBase64Async(string  key);
    
    Task<T?> GetValueTypeAsync<T>(string key) where T : struct;

    Microsoft.Data.Sqlite.SqliteOpenMode SqliteOpenMode { get; }
    bool             IsPooling { get; }
    Task             CreateDatabaseAsync();
    Task             CreateTableAsync();
    Task<SecureString> GetSecureStringValueAsync(string key);

    /// <summary>
    /// Takes the database path, the key and salt as SecureStrings, and SQLCipher encryption
    /// options. It also exposes the open mode and pooling flag it uses.
    /// </summary>
    void Initialize(string                   path,
                    SecureString                  key,
                    SecureString                  salt,
                    SQLiteEncryptionOptions options);
    
    Task< bool > SetEnumValueAsync<TEnum>(string key, TEnum value) where TEnum : struct, Enum;
    Task< bool > RemoveValueAsync(string        key);
    Task< bool > SetSecureStringValueAsync(string key, SecureString value);

    Task< bool > SetStringValueAsync(string key, string value);

    Task< bool > SetValueAsync(string                     key,
                               byte[]                     value);

    Task< bool > SetValuesAsync(Dictionary<string, byte[]> entries);

    Task< bool > SetValueTypeAsync<T>(string key, T value) where T : struct;
}

/// <summary>
/// Gives access to the AES encryption and database services. CreateDatabaseAsync takes a yekPath
/// and a Brand.
/// </summary>
public interface ISteganographyService : IDisposable
{
    ICyveZoAesEncryption            CyveZoAesEncryption       { get; }
    ISteganographyDatabaseService SteganographyDatabaseService { get; }
    Task                              CreateDatabaseAsync(string      yekPath,
                                                          Brand brand);

    /// <summary>
    /// Takes three separate locations: the yek file, a yek registry path and the database file.
    /// </summary>
    Task InitializeAsync(string yekPath,
                         string yekRegistryPath,
                         string databasePath);
}
