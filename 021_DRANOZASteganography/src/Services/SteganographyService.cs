/*
 * Locates an encrypted yek payload on Windows, either in DPAPI-protected files next to the app or
 * in registry values under HKLM, and uses it to open the SQLCipher database or to create and fill
 * it. InitializeAsync decrypts the payload's value and hands its password, salt and options to the
 * database service. CreateDatabaseAsync only needs a payload to exist; it then creates the table
 * and stores key/value pairs gathered from "Yek:" configuration entries and cloud subscription
 * keys. Every lookup catches and logs its own exceptions and returns null, so a missing or
 * unreadable source moves the search on to the next one, and a search that finds nothing makes
 * both operations do nothing.
 */
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using DRANOZA.Steganography.Interfaces;
using DRANOZA.Steganography.Models;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Common.Configuration.Cloud;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.Encryption.Interfaces;
using static System.Buffers.Binary.BinaryPrimitives;
using static System.IO.File;
using static System.IO.Path;
using static System.Security.Cryptography.DataProtectionScope;
using static System.Security.Cryptography.ProtectedData;
using static System.Text.Encoding;
using static System.Text.Json.JsonSerializer;

namespace DRANOZA.Steganography.Services;

[SupportedOSPlatform("windows")]
public class SteganographyService(
    IConfiguration configuration,
    ICyveZoAesEncryption cyvezoAesEncryption,
    ISteganographyDatabaseService steganographyDatabaseService,
    IOptions<SubscriptionKeys>? subscriptionKeys = null,
    ILogger<SteganographyDatabaseService>? logger = null) : ISteganographyService
{
    private readonly IConfiguration _Configuration = configuration;
    /// <summary>
    /// Stays null when no options were injected, which makes ConvertToCloudKeyValuePairs return no
    /// entries.
    /// </summary>
    private readonly SubscriptionKeys? _SubscriptionKeys = subscriptionKeys?.Value!;
    private readonly ILogger<SteganographyDatabaseService>? _Logger = logger;

    public ICyveZoAesEncryption CyveZoAesEncryption { get; } = cyvezoAesEncryption;
    public ISteganographyDatabaseService SteganographyDatabaseService { get; } = steganographyDatabaseService;

    public Task InitializeAsync(string yekPath, string yekRegistryPath, string databasePath) =>
        InitializeAsyncCore(yekPath, yekRegistryPath, databasePath);
    public Task CreateDatabaseAsync(string yekPath, Brand brand) => CreateDatabaseAsyncCore(yekPath, brand);

    public void Dispose() => SteganographyDatabaseService?.Dispose();

    private async Task InitializeAsyncCore(string yekPath, string yekRegistryPath, string databasePath)
    {
        // If no payload is found, the method returns without touching the database or reporting
        // anything.
        var model = await GetSteganographyModelAsync(yekPath, yekRegistryPath);

        if (model != null)
        {
            // The SQLitePCL provider is registered before the database service is initialized,
            // because SQLite calls need a provider in place.
            SQLitePCL.Batteries_V2.Init();
            var decryptedData = await CyveZoAesEncryption.DecryptAsync(model.Value!, model.Password!, model.Salt!);
            
            SteganographyDatabaseService.Initialize(databasePath, model.Password!.ToSecureString(), 
                model.Salt!.ToSecureString(), model.Options!);
            // The decrypted buffer is wiped once the database service has been initialized.
            decryptedData?.AsSpan().Clear();
        }
    }

    private async Task CreateDatabaseAsyncCore(string yekPath, Brand brand)
    {
        // No registry path is passed, so the registry steps find nothing and only yek files can
        // supply the payload. Here the payload serves only as a gate.
        var model = await GetSteganographyModelAsync(yekPath);

        if (model != null)
        {
            // The cast throws InvalidCastException if another ISteganographyDatabaseService
            // implementation was injected. The open mode and pooling are set before the database
            // is created.
            var service = (SteganographyDatabaseService)SteganographyDatabaseService;
            service.SqliteOpenMode = SqliteOpenMode.ReadWrite;
            service.IsPooling = false;

            await service.CreateDatabaseAsync();
            await service.CreateTableAsync();

            // A key "Yek:A:B" becomes "A_B". ToDictionary throws if two keys collapse to the same
            // name, such as "Yek:A_B" and "Yek:A:B".
            var appSettingsKeyValuePairs = _Configuration.AsEnumerable()
            .Where(kvp => kvp.Value != null && (kvp.Key?.StartsWith("Yek:") ?? false))
            .ToDictionary(
                kvp => kvp.Key!["Yek:".Length..].Replace(':', '_'),
                kvp => UTF8.GetBytes(kvp.Value!));

            // ToDictionary also throws here if two cloud entries share a name, for example when
            // Api and RegionalKey have a property with the same name.
            var cloudKeyValuePairs = ConvertToCloudKeyValuePairs(_SubscriptionKeys, brand)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Cloud entries are copied second, so they overwrite an app-settings entry with the
            // same name.
            var keyValuePairs = new Dictionary<string, byte[]>(appSettingsKeyValuePairs.Count + cloudKeyValuePairs.Count);
            foreach (var kvp in appSettingsKeyValuePairs)
                keyValuePairs[kvp.Key] = kvp.Value;
            foreach (var kvp in cloudKeyValuePairs)
                keyValuePairs[kvp.Key] = kvp.Value;

            await service.SetValuesAsync(keyValuePairs);
        }
    }

    /// <summary>
    /// Builds names such as "IXDETOR_&lt;environment&gt;_&lt;property&gt;" from every cloud
    /// environment for the given brand, plus "A1P_" entries for Telriria only. Null keys give an
    /// empty list.
    /// </summary>
    private List<KeyValuePair<string, byte[]>> ConvertToCloudKeyValuePairs(SubscriptionKeys? keys, Brand brand)
    {
        var keyValuePairs = new List<KeyValuePair<string, byte[]>>();

        if (keys != null)
        {
            var apiProperties = typeof(Api).GetProperties();
            var regionalKeysProperties = typeof(RegionalKey).GetProperties();

            // Each environment contributes up to three groups under the same prefix: API keys, the
            // brand's regional keys and its legacy key. A missing dictionary entry yields null and
            // adds nothing.
            foreach (IxdetorCloudEnvironment ixdetorEnvironment in Enum.GetValues(typeof(IxdetorCloudEnvironment)))
            {
                var prefix = $"IXDETOR_{ixdetorEnvironment}_";
                
                keyValuePairs.AddRange(ExtractKeyValues(prefix, apiProperties, 
                    keys.Api.GetValueOrDefault(ixdetorEnvironment)!));
                
                keyValuePairs.AddRange(ExtractKeyValues(prefix, regionalKeysProperties, 
                    keys.Regional.GetValueOrDefault(brand)?.Environment.GetValueOrDefault(ixdetorEnvironment)!));
                
                // This overload adds at most one entry, named prefix plus "Legacy".
                keyValuePairs.AddRange(ExtractKeyValues(prefix, "Legacy", 
                    keys.Legacy.GetValueOrDefault(brand)?.Environment.GetValueOrDefault(ixdetorEnvironment)!));
            }

            if (brand == Brand.Telriria)
            {
                var telririaProperties = typeof(TelririaKey).GetProperties();
                foreach (TelririaCloudEnvironment telririaEnvironment in Enum.GetValues(typeof(TelririaCloudEnvironment)))
                {
                    var prefix = $"A1P_{telririaEnvironment}_";
                    
                    keyValuePairs.AddRange(ExtractKeyValues(prefix, telririaProperties, 
                        keys.Telriria.GetValueOrDefault(telririaEnvironment)!));
                }
            }
        }

        return keyValuePairs;
    }

    private List<KeyValuePair<string, byte[]>> ExtractKeyValues(string prefix, PropertyInfo[] properties, object? obj)
    {
        var keyValuePairs = new List<KeyValuePair<string, byte[]>>();

        if (obj != null)
        {
            foreach (var property in properties)
            {
                // Only string-valued properties with visible text are kept, encoded as UTF-8;
                // other property types and blank strings are skipped.
                if (property.GetValue(obj) is string value && !string.IsNullOrWhiteSpace(value))
                    keyValuePairs.Add(new KeyValuePair<string, byte[]>(prefix + property.Name, UTF8.GetBytes(value)));
            }
        }

        return keyValuePairs;
    }

    private List<KeyValuePair<string, byte[]>> ExtractKeyValues(string prefix, string suffix, string value)
    {
        var keyValuePairs = new List<KeyValuePair<string, byte[]>>();

        if (!string.IsNullOrWhiteSpace(value))
            keyValuePairs.Add(new KeyValuePair<string, byte[]>(prefix + suffix, UTF8.GetBytes(value)));

        return keyValuePairs;
    }

    private async Task<SteganographyModel?> GetSteganographyModelAsync(string? yekPath = null, string? yekRegistryPath = null)
    {
        // Sources are tried in a fixed order and the first non-null payload wins:
        // machine-protected file, machine-protected registry value, user-protected file,
        // user-protected registry value, then an unprotected registry value.
        SteganographyModel? model = await GetSteganographyModelFromFileAsync(yekPath, LocalMachine);
        
        model ??= GetSteganographyModelFromRegistry(yekRegistryPath, LocalMachine);
        model ??= await GetSteganographyModelFromFileAsync(yekPath, CurrentUser);
        model ??= GetSteganographyModelFromRegistry(yekRegistryPath, CurrentUser);
        model ??= GetSteganographyModelFromRegistry(yekRegistryPath);

        return model;
    }

    private async Task<SteganographyModel?> GetSteganographyModelFromFileAsync(
        string? path = null, DataProtectionScope? dataProtectionScope = null)
    {
        SteganographyModel? model = null;
        try
        {
            // When the given directory is missing or blank, the entry assembly's directory is used
            // instead. In a single-file app Location is empty, so no file is read.
            var hasPath = !string.IsNullOrWhiteSpace(path) && System.IO.Path.Exists(path);

            if (!hasPath)
            {
                var entryLocation = Assembly.GetEntryAssembly()?.Location;
                if (!string.IsNullOrEmpty(entryLocation))
                {
                    path = GetDirectoryName(entryLocation)!;
                    hasPath = true;
                }
            }

            if (hasPath)
            {
                // Files are named "yek" plus the scope suffix, which gives "yek-m" for
                // LocalMachine and "yek-u" for CurrentUser.
                var yekName = GetYekName(dataProtectionScope);
                var filename = Combine(path!, "yek" + yekName);

                if (System.IO.File.Exists(filename))
                {
                    var fileBytes = await ReadFile(filename);
                    // Unprotect is called with no extra entropy. Data protected for the other
                    // scope, or for another machine or user, throws, and the catch turns that into
                    // a null result.
                    var jsonBytes = dataProtectionScope.HasValue
                        ? Unprotect(fileBytes, null, dataProtectionScope.Value)
                        : fileBytes;

                    var json = UTF8.GetString(jsonBytes);
                    model = Deserialize<SteganographyModel>(json);
                }
            }
        }
        catch (Exception ex)
        {
            // Logging is optional, so with no logger a failure leaves no trace beyond the null
            // return.
            _Logger?.LogError(ex, ex.Message);
        }

        return model;
    }

    private SteganographyModel? GetSteganographyModelFromRegistry(
        string? subKey, DataProtectionScope? dataProtectionScope = null)
    {
        SteganographyModel? model = null;

        try
        {
            var yekName = GetYekName(dataProtectionScope);
            // Even for CurrentUser protection the value is read from the LocalMachine hive. The
            // scope only picks the value name and how the bytes are unprotected.
            var fileBytes = TryReadFromRegistries(subKey!, yekName);

            if (fileBytes != null)
            {
                // Without a scope the stored bytes are taken in reverse order, so a value whose
                // last byte is '{' yields JSON that starts with '{'.
                var jsonBytes = dataProtectionScope.HasValue
                    ? Unprotect(fileBytes, null, dataProtectionScope.Value)
                    : fileBytes.Reverse().ToArray();

                var json = UTF8.GetString(jsonBytes);
                model = Deserialize<SteganographyModel>(json);
            }
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, ex?.Message);
        }

        return model;
    }

    private byte[]? TryReadFromRegistries(string subKey, string suffix = "")
    {
        // The 64-bit registry view is checked first, then the 32-bit view.
        var value = TryReadFromRegistry(RegistryView.Registry64, subKey!, suffix);
        value ??= TryReadFromRegistry(RegistryView.Registry32, subKey!, suffix);
        return value;
    }

    private byte[]? TryReadFromRegistry(RegistryView registryView, string subKey, string suffix = "")
    {
        byte[]? value = null;

        try
        {
            var name = "yek" + suffix;
            using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            using var key = hklm.OpenSubKey(subKey, false);

            if (key != null)
            {
                var internalValue = key.GetValue(name);
                // Only binary values are returned; a string or DWORD stored under that name is
                // treated as absent.
                if (internalValue is byte[] bytes)
                    value = bytes;
            }
        }
        catch (Exception ex)
        {
            _Logger?.LogError(ex, ex?.Message);
        }

        return value;
    }

    /// <summary>
    /// A null scope maps to an empty suffix, which gives the plain name "yek".
    /// </summary>
    private string GetYekName(DataProtectionScope? dataProtectionScope) =>
        dataProtectionScope switch
        {
            CurrentUser => "-u",
            LocalMachine => "-m",
            _ => string.Empty
        };

    /// <summary>
    /// Reads the whole file into memory in one asynchronous call.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "Virtualization", Exclude = false)]
    private Task<byte[]> ReadFile(string filename) => ReadAllBytesAsync(filename);
}
