/*
 * SQLite data context for the patient database that adds encryption keying to the base
 * SQLDataContext. It takes its connection string from the injected configuration. Each time
 * PostOpenAsync runs on a connection, it keys or rekeys the database and applies the configured
 * settings.
 */
using System;
using System.Threading.Tasks;
using DRANOZA.Patients.Interfaces;
using Microsoft.Data.Sqlite;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;

namespace DRANOZA.Patients.StandAlone.SQL;

internal class PatientSQLDataContext : SQLDataContext, IPatientSQLDataContext
{
    private readonly IPatientDataConfiguration _PatientDataConfiguration;

    /// <summary>
    /// The null check runs inside the base-constructor argument, so a null configuration throws
    /// before the base is constructed.
    /// </summary>
    public PatientSQLDataContext(IPatientDataConfiguration patientDataConfiguration) : base(
        (patientDataConfiguration ?? throw new ArgumentNullException(nameof(patientDataConfiguration)))
        .ConnectionString)
    {
        _PatientDataConfiguration = patientDataConfiguration;
    }

    protected override async Task PostOpenAsync(SqliteConnection sqliteConnection)
    {
        // Key and salt stay null when no encryption options are set, and both nulls are still
        // passed to KeyOrRekeyDatabaseAsync.
        byte[] key = null;
        byte[] salt = null;
        try
        {
            if (_PatientDataConfiguration.SQLiteEncryptionOptions != null)
            {
                key = _PatientDataConfiguration.SQLiteEncryptionOptions.Key?.ToUnsecureUtf8ByteArray();
                salt = _PatientDataConfiguration.SQLiteEncryptionOptions.Salt?.ToUnsecureUtf8ByteArray();
            }

            await sqliteConnection.KeyOrRekeyDatabaseAsync(key, salt)
                .ConfigureAwait(false);

            // Settings are initialized only after keying, using the same options object, which may
            // be null.
            await sqliteConnection
                .InitializeDatabaseSettingsAsync(
                    _PatientDataConfiguration.SQLiteEncryptionOptions, null)
                .ConfigureAwait(false);
        }
        finally
        {
            // The UTF-8 byte copies are passed to Clear in finally, so this happens whether keying
            // succeeds or throws.
            key?.Clear();
            salt?.Clear();
        }
    }

    /// <summary>
    /// Disposing the context also disposes the shared configuration and, through it, its encryption
    /// options.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _PatientDataConfiguration.Dispose();
    }
}
