namespace CyveZo.Fuse2.Summary.Models;

/// <summary>
/// Type of the Accessory List
/// </summary>
public enum AccessoryListType
{
    /// <summary>
    /// None means no accessory list.
    /// </summary>
    None,
    UnNamedAccessory,
    NamedAccessory,
}
