/*
 * Defines the encrypt verb's options: Base64 secrets, image paths, and SQLCipher and SQLite
 * settings. The Value, Password and Salt setters decode their Base64 text straight into byte
 * arrays that act as the real storage, and the getters re-encode those arrays, so the string form
 * is never stored. Dispose passes each of the three arrays to the Clear extension.
 */
using CommandLine;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;
using static System.AppContext;
using static System.Array;
using static System.Convert;
using static System.IO.Path;
using static CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common.JournalMode;
using static CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common.SynchronousMode;
using static CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common.TempStore;

namespace DRANOZA.Steganography.Models;

[Verb("encrypt", HelpText = "Encrypt data into an image.")]
public class EncryptOptions : IDisposable
{
    [Option('v', "value", Required = true, HelpText = "Value to Encrypt (Base64 encoded).")]
    public required string Value
    {
        get { return ToBase64String(ValueBytes ?? Empty<byte>()); }
        set
        {
            // A null value becomes an empty array. Text that is not valid Base64 makes
            // FromBase64String throw a FormatException, leaving the earlier bytes in place.
            ValueBytes = FromBase64String(value ?? string.Empty);
            value.Clear();
        }
    }
    [Option('p', "password", Required = true, HelpText = "Encryption password (Base64 encoded).")]
    public required string Password
    {
      get { return ToBase64String(PasswordBytes ?? Empty<byte>()); }
      set
      {
        PasswordBytes = FromBase64String(value ?? string.Empty);
        value.Clear();
      }
    }
    [Option('t', "salt", Required = true, HelpText = "Encryption salt (Base64 encoded).")]
    public required string Salt
    {
      get { return ToBase64String(SaltdBytes ?? Empty<byte>()); }
      set
      {
        SaltdBytes = FromBase64String(value ?? string.Empty);
        value.Clear();
      }
    }
    [Option('b', "bitshift", HelpText = "Bit shift value.")]
    public int BitShift { get; set;} = default;
    /// <summary>
    /// Unlike Output, this default is a bare dotted name that is not joined to the base directory.
    /// </summary>
    [Option('i', "input", HelpText = "Path to the input image.")]
    public string Input { get; set;} = "GN.Tools.Steganography.GN Icon.png";
    [Option('o', "output", HelpText = "Path to the output image.")]
    public string Output { get; set;} = Combine(BaseDirectory, "GN Icon.png");
    [Option("cipher-hmac", Required = true, HelpText = "Cipher HMAC Algorithm.")]
    public required CipherHmacAlgorithm CipherHmacAlgorithm { get; set; }
    [Option("cipher-kdf", Required = true, HelpText = "Cipher KDF Algorithm.")]
    public required CipherKdfAlgorithm CipherKdfAlgorithm { get; set; }
    [Option("cipher-pagesize", Required = true, HelpText = "Cipher page size.")]
    public required CipherPageSize CipherPageSize { get; set; }
    [Option("journal-mode", Default = JournalMode.WAL, HelpText = "SQLite journal mode.")]
    public JournalMode JournalMode { get; set; } = JournalMode.WAL;
    [Option("synchronous", Default = SynchronousMode.NORMAL, HelpText = "SQLite synchronous mode.")]
    public SynchronousMode SynchronousMode { get; set; } = SynchronousMode.NORMAL;
    /// <summary>
    /// Unlike the two settings above, this one has no initializer, so an instance built without the
    /// parser keeps the enum's zero value rather than the declared Default.
    /// </summary>
    [Option("temp-store", Default = TempStore.DEFAULT, HelpText = "SQLite temp store.")]
    public TempStore TempStore { get; set; }
    [Option("kdf-iterations", Required = true, HelpText = "PBKDF2 iteration count.")]
    public required uint KdfIterations { get; set; }
    [Option("idebug", Default = false, Hidden = true)]
    public bool? IsDebug { get; set; } = false;
    /// <summary>
    /// Only the Base64 setters above replace these arrays, and each starts out empty.
    /// </summary>
    public byte[] ValueBytes { get; private set; } = Empty<byte>();
    public byte[] PasswordBytes { get; private set; } = Empty<byte>();
    public byte[] SaltdBytes { get; private set; } = Empty<byte>();

    public virtual void Dispose()
    {
        ValueBytes?.Clear();
        PasswordBytes?.Clear();
        SaltdBytes?.Clear();
    }
}
