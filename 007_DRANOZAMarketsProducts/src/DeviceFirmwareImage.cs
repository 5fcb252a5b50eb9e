using System;

using System.Collections.Generic;

using System.Diagnostics;

namespace DRANOZA.Markets.Products;

/// <summary>
/// Defines a firmware image used on a device
/// </summary>
[DebuggerDisplay("{Firmware,nq}")]
public class DeviceFirmwareImage : BaseEntity, ICloneable, IEquatable<DeviceFirmwareImage>
{
    #region Properties

    /// <summary>
    /// Device firmware stored in string value
    /// </summary>
    public string Firmware { get; set; } = String.Empty;

    /// <summary>
    /// The product list
    /// </summary>
    public List<Product> Products { get; set; } = new List<Product>(0);

    #endregion

    #region Methods
    /// <summary>
    /// Clone this <see cref="DeviceFirmwareImage"/>
    /// </summary>
    /// <returns>The <see cref="DeviceFirmwareImage"/> clone</returns>
    public object Clone()
    {
        // The clone keeps Id and Firmware only. Products is a new empty list, so the copy is
        // detached from its products.
        return new DeviceFirmwareImage
        {
            Id = Id,
            Firmware = Firmware
        };
    }

    /// <summary>
    /// Determine if object is equal to some other object
    /// </summary>
    /// <param name="obj">The other object</param>
    /// <returns>True if we are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as DeviceFirmwareImage);
    }

    /// <summary>
    /// Is a <see cref="DeviceFirmwareImage"/> equal to another <see cref="DeviceFirmwareImage"/>
    /// </summary>
    /// <param name="other">The other object</param>
    /// <returns>True if both <see cref="DeviceFirmwareImage"/> are equal</returns>
    public bool Equals(DeviceFirmwareImage? other)
    {
        // Two images are equal when their Firmware strings match exactly and case-sensitively; Id
        // and Products are ignored.
        return other is not null && Firmware == other.Firmware;
    }

    /// <summary>
    /// Hashes Firmware only, consistent with Equals. Changing Firmware while the image is a set or
    /// dictionary key strands it.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Firmware);
    }

    public static bool operator ==(DeviceFirmwareImage? left, DeviceFirmwareImage? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(DeviceFirmwareImage? left, DeviceFirmwareImage? right)
    {
        return !(left == right);
    }

    #endregion
}
