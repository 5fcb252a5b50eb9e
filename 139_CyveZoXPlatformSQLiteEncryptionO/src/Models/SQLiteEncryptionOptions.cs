using System.Security;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;

/// <summary>
/// A class to represent the encryption options for an OpenSQLCipher SQLite database.
/// </summary>
public class SQLiteEncryptionOptions : IDisposable
{
    /// <summary>
    /// Gets or sets the HMAC algorithm that SQLite will use when encrypting a database.
    /// </summary>
    public CipherHmacAlgorithm CipherHmacAlgorithm { get; set; } = CipherHmacAlgorithm.HMAC_SHA256;

    /// <summary>
    /// Gets or sets the KDF algorithm that SQLite will use when encrypting a database.
    /// </summary>
    public CipherKdfAlgorithm CipherKdfAlgorithm { get; set; } = CipherKdfAlgorithm.PBKDF2_HMAC_SHA256;

    /// <summary>
    /// Gets or sets the page size that SQLite will use when encrypting a database.
    /// </summary>
    public CipherPageSize CipherPageSize { get; set; } = CipherPageSize.Size8192;

    /// <summary>
    /// Gets or sets the journal mode that SQLite will use when encrypting a database.
    /// </summary>
    public JournalMode JournalMode { get; set; } = JournalMode.WAL;

    /// <summary>
    /// Gets or sets the synchronous mode that SQLite will use when encrypting a database.
    /// </summary>
    public SynchronousMode SynchronousMode { get; set; } = SynchronousMode.NORMAL;

    /// <summary>
    /// Gets or sets the temporary store that SQLite will use when encrypting a database.
    /// </summary>
    public TempStore TempStore { get; set; }

    /// <summary>
    /// Gets or sets the busy timeout in milliseconds that SQLite will use when encrypting a database.
    /// </summary>
    public int BusyTimeoutMs { get; set; }

    /// <summary>
    /// Gets or sets the key used to encrypt a database.
    /// </summary>
    public SecureString? Key { get; set; }

    /// <summary>
    /// Gets or sets the salt used to encrypt a database.
    /// </summary>
    public SecureString? Salt { get; set; }

    /// <summary>
    /// Gets or sets the number of key derivation function (KDF) iterations that SQLite will use when encrypting a database.
    /// The number of iterations that should be used, must be set to at least 4000.
    /// The larger the number of iterations that are used, the harder it will be for
    /// an attacker to obtain the database contents by brute force, but the more time will be spent performing
    /// key derivation each time the database is opened or closed.
    /// Increasing the number of iterations used by an encrypted database slows down
    /// database connection initialization, but provides better protection against attackers attempting to "crack" the
    /// database encryption password using brute force.
    /// </summary>
    public uint KdfIterations { get; set; } = 10_000U;

    /// <summary>
    /// An override of <see cref="object.ToString"/> to return a string representation of the <see cref="SQLiteEncryptionOptions"/> object.
    /// </summary>
    /// <returns>A string representation of the <see cref="SQLiteEncryptionOptions"/> object.</returns>
    public override string ToString()
    {
        // Key and Salt are left out, so this string can be logged without exposing secrets. Enum
        // settings print by name (JournalMode=WAL), but the page size is cast to print its number
        // (CipherPageSize=8192) instead of "Size8192".
        return $"CipherHmacAlgorithm={this.CipherHmacAlgorithm}, " +
            $"CipherKdfAlgorithm={this.CipherKdfAlgorithm}, " +
            $"CipherPageSize={(int)this.CipherPageSize}, " +
            $"JournalMode={this.JournalMode}, " +
            $"SynchronousMode={this.SynchronousMode}, " +
            $"TempStore={this.TempStore}, " +
            $"KdfIterations={this.KdfIterations}, " +
            $"BusyTimeoutMs={this.BusyTimeoutMs}";
    }

    /// <summary>
    /// Disposes the resources held by the <see cref="SQLiteEncryptionOptions"/> object.
    /// </summary>
    public void Dispose()
    {
        // The null checks let unset secrets pass. Key and Salt are disposed, so the caller gives
        // up ownership of any SecureString assigned here.
        this.Key?.Dispose();
        this.Salt?.Dispose();
    }
}
