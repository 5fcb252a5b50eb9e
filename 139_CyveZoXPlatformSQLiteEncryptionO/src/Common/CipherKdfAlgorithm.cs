namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

/// <summary>
/// Enumeration of valid KDF algorithms.
/// </summary>
public enum CipherKdfAlgorithm
{
    /// <summary>
    /// The PBKDF2 HMAC SHA512 algorithm.
    /// </summary>
    PBKDF2_HMAC_SHA512, 
    
    /// <summary>
    /// The PBKDF2 HMAC SHA256 algorithm.
    /// </summary>
    PBKDF2_HMAC_SHA256, 
    
    /// <summary>
    /// The PBKDF2 HMAC SHA1 algorithm.
    /// </summary>
    PBKDF2_HMAC_SHA1,
}
