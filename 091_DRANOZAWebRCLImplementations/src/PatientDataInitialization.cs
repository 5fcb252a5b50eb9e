/*
 * Configures the patient data store with a connection string and encryption options for the
 * standalone SQLite database. The path comes from the StandaloneDatabasePath application
 * preference. The key, salt, cipher algorithms, page size and KDF iterations are read concurrently
 * from the steganography database service. They are then written to the registered
 * IPatientDataConfiguration. The same service provider is returned, so the call can be chained
 * during startup.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

public static class PatientDataInitialization
{
    public static async Task<IServiceProvider> InitializePatientData(this IServiceProvider serviceProvider, IConfigMan configMan, ISteganographyService steganographyService)
    {
        var databasePath = Path.Combine(configMan.GetApplicationPreference("StandaloneDatabasePath"), "SADataDB.db");

        // ReadWrite mode does not create the file, so SADataDB.db must already exist in that
        // folder.
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Pooling = true,
            Mode = SqliteOpenMode.ReadWrite
        }.ConnectionString;

        var db = steganographyService.SteganographyDatabaseService;

        // Secrets are named through the ToDatabaseKey extension. Algorithm settings use the plain
        // prefixed name, for example StandaloneDatabase_CipherPageSize.
        Func<DatabaseSuffix, string> keyNorm = suffix => suffix.ToDatabaseKey("StandaloneDatabase");
        Func<string, string> algoNorm = name => $"StandaloneDatabase_{name}";

        var keyTask = db.GetSecureStringValueAsync(keyNorm(DatabaseSuffix.Password));
        var saltTask = db.GetSecureStringValueAsync(keyNorm(DatabaseSuffix.Salt));

        var hmacTask = db.GetEnumValueAsync<CipherHmacAlgorithm>(algoNorm(nameof(CipherHmacAlgorithm)));
        var kdfTask = db.GetEnumValueAsync<CipherKdfAlgorithm>(algoNorm(nameof(CipherKdfAlgorithm)));
        var pageSizeTask = db.GetEnumValueAsync<CipherPageSize>(algoNorm(nameof(CipherPageSize)));

        var kdfIterationsTask = db.GetValueTypeAsync<uint>(algoNorm(nameof(SQLiteEncryptionOptions.KdfIterations)));

        // All six reads run together. Awaiting them all first means the Result reads below return
        // at once instead of blocking.
        await Task.WhenAll(keyTask, saltTask,
                           hmacTask, kdfTask, pageSizeTask,
                           kdfIterationsTask);

        var configuration = serviceProvider.GetRequiredService<IPatientDataConfiguration>();
        configuration.ConnectionString = connectionString;
        // The enum and iteration values are nullable. .Value throws InvalidOperationException when
        // a setting was not found.
        configuration.SQLiteEncryptionOptions = new SQLiteEncryptionOptions
        {
            Key = keyTask.Result,
            Salt = saltTask.Result,

            CipherHmacAlgorithm = hmacTask.Result.Value,
            CipherKdfAlgorithm = kdfTask.Result.Value,
            CipherPageSize = pageSizeTask.Result.Value,

            KdfIterations = kdfIterationsTask.Result.Value
        };

        return serviceProvider;
    }
}
