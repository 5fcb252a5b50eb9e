using System.ComponentModel;

using CommandLine;

using DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;

using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

namespace DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;

using CyveZo.XPlatform.Encryption.Extensions;

public abstract class BaseOptions : IDisposable
{
    [Option("database-path", Required = true, HelpText = "Path to the database.")]
    public required string DatabasePath { get; set; }
    
    [Option("password", HelpText = "Password (base64 encoded).")]
    [TypeConverter(typeof(ByteArrayConverter))]
    public string Password
    {
        // A null PasswordBytes falls back to an empty array, so the getter returns an empty
        // string.
        get => Convert.ToBase64String(PasswordBytes ?? []);
        set
        {
            // Null input is decoded as empty text and gives an empty array; text that is not valid
            // base64 makes Convert.FromBase64String throw FormatException.
            PasswordBytes = Convert.FromBase64String(value ?? string.Empty);
            value.Clear();
        }
    }

    [Option("salt", HelpText = "Salt (base64 encoded).")]
    [TypeConverter(typeof(ByteArrayConverter))]
    public string Salt
    {
        get => Convert.ToBase64String(SaltBytes ?? []);
        set
        {
            SaltBytes = Convert.FromBase64String(value ?? string.Empty);
            value.Clear();
        }
    }
    
    /// <summary>
    /// These options are enforced twice: Required for the parser and the C# required modifier for
    /// object construction.
    /// </summary>
    [Option("cipher-hmac", Required = true, HelpText = "Cipher HMAC Algorithm.")]
    public required CipherHmacAlgorithm CipherHmacAlgorithm { get; set; }

    [Option("cipher-kdf", Required = true, HelpText = "Cipher KDF Algorithm.")]
    public required CipherKdfAlgorithm CipherKdfAlgorithm { get; set; }

    [Option("cipher-pagesize", Required = true, HelpText = "Cipher page size.")]
    public required CipherPageSize CipherPageSize { get; set; }

    /// <summary>
    /// These initializers repeat the attribute defaults, so the values stay the same even when the
    /// object is built without the parser.
    /// </summary>
    [Option("journal-mode", Default = JournalMode.WAL, HelpText = "SQLite journal mode.")]
    public JournalMode JournalMode { get; set; } = JournalMode.WAL;
    
    [Option("synchronous", Default = SynchronousMode.NORMAL, HelpText = "SQLite synchronous mode.")]
    public SynchronousMode SynchronousMode { get; set; } = SynchronousMode.NORMAL;

    [Option("temp-store", Default = TempStore.DEFAULT, HelpText = "SQLite temp store.")] 
    public TempStore TempStore { get; set; } = TempStore.DEFAULT;

    [Option("kdf-iterations", Required = true, HelpText = "PBKDF2 iteration count.")]
    public required uint KdfIterations { get; set; }

    /// <summary>
    /// This option is hidden from help output; it is nullable but starts as false.
    /// </summary>
    [Option("idebug", Default = false, Hidden = true)]
    public bool? IsDebug { get; set; } = false;

    /// <summary>
    /// Both arrays start empty, so omitting --password or --salt leaves them empty rather than
    /// null.
    /// </summary>
    public byte[] PasswordBytes { get; private set; } = [];
    public byte[] SaltBytes { get; private set; } = [];
    
    /// <summary>
    /// Dispose is virtual so that ChangePasswordOptions can clear its new key arrays after these
    /// ones.
    /// </summary>
    public virtual void Dispose()
    {
        PasswordBytes?.Clear();
        SaltBytes?.Clear();
    }
}
