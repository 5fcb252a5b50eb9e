using System;

using System.Diagnostics;

using CyveZo.XPlatform.BleIdentifier;


namespace DRANOZA.Markets.Products;

/// <summary>
/// Defines the properties and behavior of a battery
/// </summary>
[DebuggerDisplay("{BatterySize,nq}")]
public class Battery : BaseEntity, IEquatable<Battery>
{
    #region Properties

    /// <summary>
    /// The size of the battery
    /// </summary>
    public BatterySize BatterySize { get; set; }

    /// <summary>
    /// Battery 'name id' for token replacement
    /// </summary>
    public string? NameId { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Checks for equality
    /// </summary>
    /// <param name="obj">The object to compare with</param>
    /// <returns>True if both are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Battery);
    }

    /// <summary>
    /// Checks for equality on the battery type
    /// </summary>
    /// <param name="other">The object to compare with</param>
    /// <returns>True if equal</returns>
    public bool Equals(Battery? other)
    {
        // Equality rests on BatterySize alone; NameId and Id are ignored, so two entries of one
        // size with different name ids are equal.
        return other is not null &&
               BatterySize == other.BatterySize;
    }

    /// <summary>
    /// object.Equals returns true for two nulls or the same reference before it calls Equals, so
    /// null == null holds.
    /// </summary>
    public static bool operator ==(Battery? left, Battery? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(Battery? left, Battery? right)
    {
        return !(left == right);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(BatterySize);
    }

    #endregion
}
