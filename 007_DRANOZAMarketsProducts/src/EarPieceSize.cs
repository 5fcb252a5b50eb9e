using System;

using System.Diagnostics;

using System.Text.Json.Serialization;

using System.Collections.Generic;

namespace DRANOZA.Markets.Products;

/// <summary>
/// Defines a given earpiece size
/// </summary>
[DebuggerDisplay("{PropertyId,nq}")]
public class EarPieceSize : BaseEntity, ICloneable, IEquatable<EarPieceSize>
{
    #region Properties

    /// <summary>
    /// The name id
    /// </summary>
    public string NameId { get; set; }

    /// <summary>
    /// The property id
    /// </summary>
    public string PropertyId { get; set; }

    [JsonIgnore]
    public List<Receiver> Receivers { get; set; } = new List<Receiver>(0);

    #endregion Properties

    #region Methods
    /// <summary>
    /// Clone this <see cref="EarPieceSize"/>
    /// </summary>
    /// <returns>The <see cref="EarPieceSize"/> clone</returns>
    public object Clone()
    {
        // The copy keeps Id and both ids; Receivers starts empty.
        return new EarPieceSize
        {
            Id = Id,
            NameId = NameId,
            PropertyId = PropertyId
        };
    }

    /// <summary>
    /// Determine if object is equal to some other object
    /// </summary>
    /// <param name="obj">The other object</param>
    /// <returns>True if we are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as EarPieceSize);
    }

    /// <summary>
    /// NameId and PropertyId form the key. They have no initializer and may be null, and two nulls
    /// in the same field compare equal.
    /// </summary>
    public bool Equals(EarPieceSize? other)
    {
        return other is not null &&
               NameId == other.NameId &&
               PropertyId == other.PropertyId;
    }

    public override int GetHashCode()
    {
        // HashCode.Combine accepts null strings, so an unset size still hashes, consistent with
        // Equals.
        return HashCode.Combine(NameId, PropertyId);
    }

    public static bool operator ==(EarPieceSize? left, EarPieceSize? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(EarPieceSize? left, EarPieceSize? right)
    {
        return !(left == right);
    }
    #endregion      
}
