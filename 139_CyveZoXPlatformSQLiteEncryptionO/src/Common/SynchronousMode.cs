namespace CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

/// <summary>
/// Enumeration of valid synchronous modes.
/// </summary>
public enum SynchronousMode
{
    /// <summary>
    /// The 'off' without "synchronous".
    /// </summary>
    OFF, 
    
    /// <summary>
    /// The 'normal' without "synchronous". 
    /// </summary>
    NORMAL, 
    
    /// <summary>
    /// The 'full' without "synchronous".  
    /// </summary>
    FULL, 
    
    /// <summary>
    /// The 'extra' without "synchronous".
    /// </summary>
    EXTRA,
}
