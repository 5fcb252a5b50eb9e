/*
 * Holds the patient database connection string and optional SQLite encryption options; disposing
 * it disposes those options when set.
 */
using DRANOZA.Patients.Interfaces;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;

namespace DRANOZA.Patients.StandAlone.SQL;

internal class PatientDataConfiguration : IPatientDataConfiguration
{
    public void Dispose()
    {
        SQLiteEncryptionOptions?.Dispose();
    }

    public string ConnectionString { get; set; }
    public SQLiteEncryptionOptions SQLiteEncryptionOptions { get; set; }
}
