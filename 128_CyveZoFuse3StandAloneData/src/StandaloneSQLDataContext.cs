/*
 * Provides the SQLite data context for the standalone database file SADataDB.db in the configured
 * folder, opened read-write with pooling. When PostOpenAsync runs on an opened connection, it
 * reads the key, salt and cipher settings from the steganography secret store in parallel, keys
 * the connection, and then applies those settings. A failure before a key has been read leaves the
 * connection unkeyed. In every case the key and salt buffers are cleared afterward.
 */
using DRANOZA.Patients.StandAlone.SQL;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using Microsoft.Data.Sqlite;
using CyveZo.Fuse2.IStandAloneDataProvider;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.StandAloneData
{
    public class StandaloneSQLDataContext : SQLDataContext, IStandaloneSQLDataContext
    {
        private readonly ISteganographyService _SteganographyService;

        /// <summary>
        /// The connection string is computed statically because it must be passed to the base
        /// constructor before any instance field exists.
        /// </summary>
        public StandaloneSQLDataContext(IConfigMan configMan, ISteganographyService steganographyService) : base(GetConnectionString(configMan))
        {
            _SteganographyService = steganographyService;
        }

        private static string GetConnectionString(IConfigMan configMan)
        {
            var standaloneDatabasePath = configMan.GetApplicationPreference("StandaloneDatabasePath");
            // ReadWrite does not create the file, so opening fails if SADataDB.db is missing.
            // Path.Combine throws if the preference is null.
            var options = new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(standaloneDatabasePath, "SADataDB.db"),
                Pooling = true,
                Mode = SqliteOpenMode.ReadWrite
            };
            return options.ToString();
        }

        protected override async Task PostOpenAsync(SqliteConnection sqliteConnection)
        {
            byte[] key = null;
            byte[] salt = null;
            try
            {
                var databaseService = _SteganographyService.SteganographyDatabaseService;

                var keyTask = databaseService.GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("StandaloneDatabase"));
                var saltTask = databaseService.GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("StandaloneDatabase"));

                string ToDatabaseName(string name) => $"StandaloneDatabase_{name}";
                var hmacTask = databaseService.GetEnumValueAsync<CipherHmacAlgorithm>(ToDatabaseName(nameof(CipherHmacAlgorithm)));
                var kdfTask = databaseService.GetEnumValueAsync<CipherKdfAlgorithm>(ToDatabaseName(nameof(CipherKdfAlgorithm)));
                var pageSizeTask = databaseService.GetEnumValueAsync<CipherPageSize>(ToDatabaseName(nameof(CipherPageSize)));
                var kdfIterationsTask = databaseService.GetValueTypeAsync<uint>(ToDatabaseName(nameof(SQLiteEncryptionOptions.KdfIterations)));

                // All six lookups run concurrently, and WhenAll rethrows if any of them faults,
                // before key is assigned.
                await Task.WhenAll(keyTask, saltTask, hmacTask, kdfTask, pageSizeTask, kdfIterationsTask);

                key = keyTask.Result;
                salt = saltTask.Result;

                // Result!.Value throws InvalidOperationException when a stored setting is absent.
                // Because key is already set at this point, that error reaches the caller. The
                // using statement disposes the options when the method ends.
                using var encryptionOptions = new SQLiteEncryptionOptions
                {
                    CipherHmacAlgorithm = hmacTask.Result!.Value,
                    CipherKdfAlgorithm = kdfTask.Result!.Value,
                    CipherPageSize = pageSizeTask.Result!.Value,
                    KdfIterations = kdfIterationsTask.Result!.Value
                };

                // The connection is keyed before the cipher settings are applied, which keeps the
                // key step ahead of the settings step.
                await sqliteConnection.KeyOrRekeyDatabaseAsync(key, salt, false, false);
                await sqliteConnection.InitializeDatabaseSettingsAsync(encryptionOptions);
            }
            catch (Exception) when (key is null)
            {
                // No key in the secret store (no key store installed): the connection is used
                // unkeyed. A keying or settings failure with a key is thrown to the caller.
            }
            finally
            {
                // This runs on success and on every failure path. The null-conditional operator
                // skips buffers that were never read.
                key?.Clear();
                salt?.Clear();
            }
        }
    }
}
