namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

/// <summary>
/// Enumeration of valid temp store values.
/// </summary>
public enum TempStore
{
    /// <summary>
    /// The default uses the SQLITE_TEMP_STORE which is 0 or 'default'.
    /// </summary>
    DEFAULT, 
    
    /// <summary>
    /// Use the 1 or 'file' mode.
    /// </summary>
    FILE, 
    
    /// <summary>
    /// Use the 2 or 'memory' mode.
    /// </summary>
    MEMORY,
}
