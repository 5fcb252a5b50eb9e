namespace CyveZo.Fuse2.Connection.Models;

/// <summary>
/// Defines an enum for hearing instrument connection type
/// </summary>
public enum ComInterfaceType
{
    /// <summary>
    /// Wired interface configuration
    /// </summary>
    Wired,

    /// <summary>
    /// Wireless interface configuration
    /// </summary>
    Wireless
}
