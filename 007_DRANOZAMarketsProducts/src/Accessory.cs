using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Markets.Products;

/// <summary>
/// Describes an accessory for a device
/// </summary>
[DebuggerDisplay("{AccessoryName,nq}")]
public class Accessory : BaseEntity, ICloneable, IEquatable<Accessory>
{
    #region Properties

    /// <summary>
    /// The name of the accessory
    /// </summary>
    public virtual string AccessoryName { get; set; } = String.Empty;

    /// <summary>
    /// The type of accessory
    /// </summary>
    public virtual FuseAccessoryType AccessoryType { get; set; }

    /// <summary>
    /// All the products that use this accessory
    /// </summary>
    [JsonIgnore]
    public List<Product> Products { get; set; } = new List<Product>();

    #endregion

    #region Methods
    /// <summary>
    /// Clone this <see cref="Accessory"/>
    /// </summary>
    /// <returns>The <see cref="Accessory"/> clone</returns>
    public object Clone()
    {
        // The copy keeps Id, name and type, but its Products list starts empty, so the links to
        // products are not carried over.
        return new Accessory
        {
            Id = Id,
            AccessoryName = AccessoryName,
            AccessoryType = AccessoryType
        };
    }

    /// <summary>
    /// Determine if object is equal to some other object
    /// </summary>
    /// <param name="obj">The other object</param>
    /// <returns>True if we are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Accessory);
    }

    /// <summary>
    /// Hashes the one field Equals compares. Changing AccessoryType while the item is a set or
    /// dictionary key leaves it under its old hash.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(AccessoryType);
    }

    /// <summary>
    /// Only AccessoryType is compared, so two accessories of the same type are equal even when
    /// their names or Ids differ.
    /// </summary>
    public bool Equals(Accessory? other)
    {
        return other is not null &&

               AccessoryType == other.AccessoryType;
    }

    public static bool operator ==(Accessory? left, Accessory? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(Accessory? left, Accessory? right)
    {
        return !(left == right);
    }

    #endregion
}
