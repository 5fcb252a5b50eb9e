using System;

using CyveZo.XPlatform.Common;

using System.Diagnostics;

namespace DRANOZA.Markets.Products;

/// <summary>
/// Describes a device Led
/// </summary>
[DebuggerDisplay("{Category,nq} - {Command,nq}")]
public class DeviceLed : BaseEntity, IEquatable<DeviceLed>
{
    #region Properties

    /// <summary>
    /// The led type
    /// </summary>
    public LedFeatureCategory Category { get; set; }

    /// <summary>
    /// The led command
    /// </summary>
    public string Command { get; set; } = String.Empty;

    /// <summary>
    /// The name ID of the Led
    /// </summary>
    public string NameId { get; set; } = String.Empty;


    #endregion

    #region Methods

    /// <summary>
    /// Determine if object is equal to some other object
    /// </summary>
    /// <param name="obj">The other object</param>
    /// <returns>True if we are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as DeviceLed);
    }

    public bool Equals(DeviceLed? other)
    {
        // Command and Category form the key; NameId and Id are ignored, so two LEDs that differ
        // only in NameId are equal.
        return other is not null &&
               Command == other.Command &&
               Category == other.Category;
    }

    public override int GetHashCode()
    {
        // Combines the same two fields Equals checks. Changing either while the LED is a set or
        // dictionary key loses it there.
        return HashCode.Combine(Command, Category);
    }

    public static bool operator ==(DeviceLed? left, DeviceLed? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(DeviceLed? left, DeviceLed? right)
    {
        return !(left == right);
    }
    #endregion
}
