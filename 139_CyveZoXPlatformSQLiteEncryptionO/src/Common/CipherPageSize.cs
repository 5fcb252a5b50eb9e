namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

/// <summary>
/// Enumeration of valid cipher page sizes.
/// </summary>
public enum CipherPageSize
{
    /// <summary>
    /// A page size of 512 bytes.
    /// </summary>
    Size512 = 512, 
    
    /// <summary>
    /// A page size of 1024 bytes.
    /// </summary>
    Size1024 = 1024, 
    
    /// <summary>
    /// A page size of 2048 bytes.
    /// </summary>
    Size2048 = 2048,
    
    /// <summary>
    /// A page size of 4096 bytes.
    /// </summary>
    Size4096 = 4096, 
    
    /// <summary>
    /// A page size of 8192 bytes.
    /// </summary>
    Size8192 = 8192, 
    
    /// <summary>
    /// A page size of 16384 bytes.
    /// </summary>
    Size16384 = 16384, 
    
    /// <summary>
    /// A page size of 32768 bytes.
    /// </summary>
    Size32768 = 32768, 
    
    /// <summary>
    /// A page size of 65536 bytes.
    /// </summary>
    Size65536 = 65536,
}
