/*
 * Holds the cipher settings for a destination database ("new") and, optionally, for an existing
 * one ("old"), parsed from command-line options. Passwords and salts arrive as base64 text and are
 * stored only as the decoded byte arrays. Their string properties re-encode those bytes when read.
 * AreSettingsEqual compares the old and new cipher parameters. Dispose clears the four byte
 * arrays, so the options should be disposed once the keys are no longer needed.
 */
using CommandLine; 
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;


namespace DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;

public abstract class SqlCipherDestinationOptions : BaseOptions, IDisposable
{
    [Option("new-password", Required = true, HelpText = "New password (base64 encoded).")]
    [System.ComponentModel.TypeConverter(typeof(ByteArrayConverter))]
    public required string NewPassword
    {
        // Reading encodes the stored bytes again, so the result is the standard base64 form of
        // whatever was decoded, not the original text.
        get => Convert.ToBase64String(NewPasswordBytes ?? []);
        set
        {
            // For example, "AQID" decodes to the bytes 1, 2 and 3, and an empty string gives an
            // empty array. Text that is not valid base64 makes FromBase64String throw
            // FormatException.
            NewPasswordBytes = Convert.FromBase64String(value ?? String.Empty);
            value.Clear();
        }
    }

    /// <summary>
    /// Starts as an empty array, so NewPassword reads as an empty string until it is set.
    /// </summary>
    public byte[] NewPasswordBytes { get; private set; } = [];

    [Option("new-salt", HelpText = "New salt (base64 encoded).")]
    [System.ComponentModel.TypeConverter(typeof(ByteArrayConverter))]
    public string NewSalt
    {
        get => Convert.ToBase64String(NewSaltBytes ?? []);
        set
        {
            NewSaltBytes = Convert.FromBase64String(value ?? String.Empty);
            value.Clear();
        }
    }

    /// <summary>
    /// Also starts empty; the salt is optional, so this can stay empty after parsing.
    /// </summary>
    public byte[] NewSaltBytes { get; private set; } = [];

    [Option("new-cipher-hmac",  Required = true, HelpText = "Cipher HMAC Algorithm.")]
    public required CipherHmacAlgorithm NewCipherHmacAlgorithm { get; set; }

    [Option("new-cipher-kdf",  Required = true, HelpText = "Cipher KDF Algorithm.")]
    public required CipherKdfAlgorithm NewCipherKdfAlgorithm { get; set; }


    [Option("new-cipher-pagesize",  Required = true, HelpText = "Cipher page size.")]
    public required CipherPageSize NewCipherPageSize { get; set; }

    [Option("new-journal-mode",  Required = false, Default = JournalMode.WAL, HelpText = "SQLite journal mode.")]
    public JournalMode NewJournalMode { get; set; } = JournalMode.WAL;

    [Option("new-temp-store", Default = TempStore.DEFAULT, HelpText = "SQLite temp store.")]
    public TempStore NewTempStore { get; set; }

    [Option("new-synchronous",  Required = false, Default = SynchronousMode.NORMAL, HelpText = "SQLite synchronous mode.")]
    public SynchronousMode NewSynchronousMode { get; set; } = SynchronousMode.NORMAL;

    [Option("new-kdf-iterations",  Required = true, HelpText = "KDF iteration count.")]
    public required uint NewKdfIterations { get; set; }


    [Option("old-password",  Required = false, HelpText = "Old password (base64 encoded).")]
    [System.ComponentModel.TypeConverter(typeof(ByteArrayConverter))]
    public string OldPassword
    {
        get => Convert.ToBase64String(OldPasswordBytes ?? []);
        set
        {
            OldPasswordBytes = Convert.FromBase64String(value ?? String.Empty);
            value.Clear();
        }
    }

    /// <summary>
    /// Stays empty when --old-password is omitted, since this option is not required.
    /// </summary>
    public byte[] OldPasswordBytes { get; private set; } = [];

    [Option("old-salt", Required = false, HelpText = "Old salt (base64 encoded).")]
    [System.ComponentModel.TypeConverter(typeof(ByteArrayConverter))]
    public string OldSalt
    {
        get => Convert.ToBase64String(OldSaltBytes ?? []);
        set
        {
            OldSaltBytes = Convert.FromBase64String(value ?? String.Empty);
            value.Clear();
        }
    }

    public byte[] OldSaltBytes { get; private set; } = [];


    [Option("old-cipher-hmac",  Required = false, HelpText = "Cipher HMAC Algorithm.")]
    public CipherHmacAlgorithm? OldCipherHmacAlgorithm { get; set; }


    [Option("old-cipher-kdf",  Required = false, HelpText = "Cipher KDF Algorithm.")]
    public CipherKdfAlgorithm? OldCipherKdfAlgorithm { get; set; }


    /// <summary>
    /// The old cipher values are nullable, so an omitted option can be told apart from an explicit
    /// value.
    /// </summary>
    [Option("old-cipher-pagesize",  Required = false, HelpText = "Cipher page size.")]
    public CipherPageSize? OldCipherPageSize { get; set; }

    [Option("old-journal-mode", Required = false, Default = JournalMode.WAL, HelpText = "SQLite journal mode.")]
    public JournalMode OldJournalMode { get; set; } = JournalMode.WAL;

    [Option("old-temp-store", Required = false, Default = TempStore.DEFAULT, HelpText = "SQLite temp store.")]
    public TempStore OldTempStore { get; set; }

    [Option("old-synchronous",  Required = false, Default = SynchronousMode.NORMAL, HelpText = "SQLite synchronous mode.")]
    public SynchronousMode OldSynchronousMode { get; set; } = SynchronousMode.NORMAL;

    [Option("old-kdf-iterations",  Required = false, HelpText = "KDF iteration count.")]
    public uint? OldKdfIterations { get; set; }

    /// <summary>
    /// Compares only the HMAC algorithm, KDF algorithm, page size and KDF iteration count. Journal
    /// mode, temp store, synchronous mode, passwords and salts are ignored. The old values are
    /// nullable, so leaving any of these four old settings unset makes the result false, because a
    /// non-null value never equals null.
    /// </summary>
    public bool AreSettingsEqual()
    {
        return 
            NewCipherHmacAlgorithm == OldCipherHmacAlgorithm 
            && NewCipherKdfAlgorithm == OldCipherKdfAlgorithm 
            && NewCipherPageSize == OldCipherPageSize
            && NewKdfIterations == OldKdfIterations;
    }

    /// <summary>
    /// Virtual, so derived option types can clear their own data as well. The null checks guard
    /// against arrays that were never assigned.
    /// </summary>
    public virtual void Dispose()
    {
        NewPasswordBytes?.Clear();
        NewSaltBytes?.Clear();  
        OldPasswordBytes?.Clear();
        OldSaltBytes?.Clear();
    }
}
