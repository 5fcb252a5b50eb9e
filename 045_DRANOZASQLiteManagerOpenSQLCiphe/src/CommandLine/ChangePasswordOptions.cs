/*
 * Holds the options for the change-password verb. It inherits the current database settings and
 * adds optional target settings. New password and salt text is base64-decoded into
 * NewPasswordBytes and NewSaltBytes, in the same way as the inherited Password and Salt. The
 * nullable cipher, KDF and iteration options mean "keep the current value", because
 * ToEncryptionOptions with useNew set falls back to the old setting when they are null. The
 * journal, synchronous and temp-store options are not nullable, so they always replace the current
 * values.
 */
using System.ComponentModel;

using CommandLine;

using DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;

using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;

[Verb("change-password", HelpText = "Change the SQLCipher database password.")]
public class ChangePasswordOptions : BaseOptions, IDisposable
{
    [Option("new-password", HelpText = "New password (base64 encoded).") ]
    [TypeConverter(typeof(ByteArrayConverter))]
    public string NewPassword
    {
        get => Convert.ToBase64String(NewPasswordBytes ?? []);
        set
        {
            // Invalid base64 throws FormatException here, during parsing.
            NewPasswordBytes = Convert.FromBase64String(value ?? string.Empty);
            value.Clear();
        }
    }

    [Option("new-salt", HelpText = "New salt (base64 encoded).")]
    [TypeConverter(typeof(ByteArrayConverter))]
    public string NewSalt
    {
        get => Convert.ToBase64String(NewSaltBytes ?? []);
        set
        {
            NewSaltBytes = Convert.FromBase64String(value ?? string.Empty);
            value.Clear();
        }
    }

    /// <summary>
    /// A null value here leaves the current CipherHmacAlgorithm in effect; see
    /// ToEncryptionOptions(useNew: true).
    /// </summary>
    [Option("new-cipher-hmac", HelpText = "Cipher HMAC Algorithm.")]
    public CipherHmacAlgorithm? NewCipherHmacAlgorithm { get; set; }

    [Option("new-cipher-kdf", HelpText = "Cipher KDF Algorithm.")]
    public CipherKdfAlgorithm? NewCipherKdfAlgorithm { get; set; }

    [Option("new-cipher-pagesize", HelpText = "Cipher page size.")]
    public CipherPageSize? NewCipherPageSize { get; set; }

    /// <summary>
    /// These options default to WAL, NORMAL and DEFAULT rather than to the current JournalMode,
    /// SynchronousMode and TempStore. Omitting them therefore still applies these defaults.
    /// </summary>
    [Option("new-journal-mode", Default = JournalMode.WAL, HelpText = "SQLite journal mode.")]
    public JournalMode NewJournalMode { get; set; } = JournalMode.WAL;
    
    [Option("new-synchronous", Default = SynchronousMode.NORMAL, HelpText = "SQLite synchronous mode.")]
    public SynchronousMode NewSynchronousMode { get; set; } = SynchronousMode.NORMAL;

    [Option("new-temp-store", Default = TempStore.DEFAULT, HelpText = "SQLite temp store.")] 
    public TempStore NewTempStore { get; set; } = TempStore.DEFAULT;

    [Option("new-kdf-iterations", HelpText = "PBKDF2 iteration count.")]
    public uint? NewKdfIterations { get; set; }

    /// <summary>
    /// Both arrays default to empty, so NewPassword returns an empty string when --new-password is
    /// omitted.
    /// </summary>
    public byte[] NewPasswordBytes { get; private set; } = [];
    public byte[] NewSaltBytes { get; private set; } = [];

    /// <summary>
    /// The base arrays are cleared first, then the two new ones.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        NewPasswordBytes?.Clear();
        NewSaltBytes?.Clear();
    }
}
