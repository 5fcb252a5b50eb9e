namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

/// <summary>
/// Enumeration of valid HMAC algorithms.
/// </summary>
public enum CipherHmacAlgorithm
{
    /// <summary>
    /// The HMAC SHA512 algorithm.
    /// </summary>
    HMAC_SHA512, 
    
    /// <summary>
    /// The HMAC SHA256 algorithm.
    /// </summary>
    HMAC_SHA256, 
    
    /// <summary>
    /// The HMAC SHA1 algorithm.
    /// </summary>
    HMAC_SHA1,
}
