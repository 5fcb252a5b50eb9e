namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

/// <summary>
/// A static class containing the constants used in SQLite pragmas.
/// </summary>
public static class PragmaConstants
{
    /// <summary>
    /// The name of the pragma.
    /// </summary>
    public const string Pragma = "PRAGMA";

    /// <summary>
    /// The busy_timeout pragma.
    /// </summary>
    public const string BusyTimeout = "busy_timeout";
    
    /// <summary>
    /// The cipher_hmac_algorithm pragma.
    /// </summary>
    public const string CipherHmacAlgorithm = "cipher_hmac_algorithm";
    
    /// <summary>
    /// The cipher_kdf_algorithm pragma.
    /// </summary>
    public const string CipherKdfAlgorithm = "cipher_kdf_algorithm";
    
    /// <summary>
    /// The cipher_page_size pragma.
    /// </summary>
    public const string CipherPageSize = "cipher_page_size";
    
    /// <summary>
    /// The journal_mode pragma.
    /// </summary>
    public const string JournalMode = "journal_mode";
    
    /// <summary>
    /// The synchronous pragma.
    /// </summary>
    public const string Synchronous = "synchronous";
    
    /// <summary>
    /// The temp_store pragma.
    /// </summary>
    public const string TempStore = "temp_store";
    
    /// <summary>
    /// The kdf_iter pragma.
    /// </summary>
    public const string KdfIterations = "kdf_iter";
    
    /// <summary>
    /// The key pragma.
    /// </summary>
    public const string Key = "key";
    
    /// <summary>
    /// The rekey pragma.
    /// </summary>
    public const string Rekey = "rekey";
}
