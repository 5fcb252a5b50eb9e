namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

/// <summary>
/// Enumeration of valid journal modes.
/// </summary>
public enum JournalMode
{
    /// <summary>
    /// Journal mode that uses 'delete' mode.
    /// </summary>
    DELETE,
    
    /// <summary>
    /// Journal mode that uses 'truncate' mode.  
    /// </summary>
    TRUNCATE,
    
    /// <summary>
    /// Journal mode that uses 'persist' mode.
    /// </summary>
    PERSIST,
    
    /// <summary>
    /// Journal mode that uses 'memory' mode.   
    /// </summary>
    MEMORY,
    
    /// <summary>
    /// Journal mode that uses 'wal' mode.
    /// </summary>
    WAL,
    
    /// <summary>
    /// Journal mode that uses 'off' mode.
    /// </summary>
    OFF,
}
