using System;

using CyveZo.XPlatform.Common;

using System.Diagnostics;

using System.Text.Json.Serialization;

using System.Collections.Generic;

namespace DRANOZA.Markets.Products;

/// <summary>
/// Describes a product's earpiece
/// </summary>
[DebuggerDisplay("{PropertyId,nq}")]
public class EarPiece : BaseEntity, ICloneable, IEquatable<EarPiece>
{
    #region Properties

    /// <summary>
    /// The property id
    /// </summary>
    public string PropertyId { get; set; } = String.Empty;

    /// <summary>
    /// The name id
    /// </summary>
    public string NameId { get; set; } = String.Empty;

    /// <summary>
    /// The value on device
    /// </summary>
    public string ValueOnDevice { get; set; } = String.Empty;

    /// <summary>
    /// Gets or sets if this <see cref="EarPiece"/>
    /// affects the fitting of a receiver
    /// </summary>
    public bool AffectsFitting { get; set; }

    /// <summary>
    /// Determine if an earpiece has multiple sizes
    /// </summary>
    public bool HasMultipleSizes { get; set; }

    /// <summary>
    /// Determine if an earpiece has multiple tube lengths
    /// </summary>
    public bool SupportsMultipleTubeLengths { get; set; }

    /// <summary>
    /// JsonIgnore keeps the receiver links out of System.Text.Json output and input.
    /// </summary>
    [JsonIgnore]
    public List<Receiver> Receivers { get; set; } = new List<Receiver>();

    /// <summary>
    /// Gets or set the <see cref="VentTypes"/> 
    /// </summary>
    public VentTypes VentType { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="HookAttachments"/>
    /// </summary>
    public HookAttachments HookAttachment { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TubeAttachments"/> 
    /// </summary>
    public TubeAttachments TubeAttachment { get; set; }

    #endregion Properties

    #region Methods
    /// <summary>
    /// Clone this <see cref="EarPiece"/>
    /// </summary>
    /// <returns>The <see cref="EarPiece"/> clone</returns>
    public object Clone()
    {
        // The clone copies Id, the three string ids and the three flags. Receivers starts as a new
        // empty list.
        return new EarPiece
        {
            Id = Id,
            PropertyId = PropertyId,
            NameId = NameId,
            ValueOnDevice = ValueOnDevice,
            AffectsFitting = AffectsFitting,
            HasMultipleSizes=HasMultipleSizes,
            SupportsMultipleTubeLengths=SupportsMultipleTubeLengths
        };
    }

    /// <summary>
    /// Determine if object is equal to some other object
    /// </summary>
    /// <param name="obj">The other object</param>
    /// <returns>True if we are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as EarPiece);
    }
    
    public bool Equals(EarPiece? other)
    {
        // The key is the three strings and the three flags. VentType, HookAttachment,
        // TubeAttachment, Receivers and Id are not compared, so ear pieces that differ only there
        // are equal.
        return other is not null &&
               PropertyId == other.PropertyId &&
               NameId == other.NameId &&
               ValueOnDevice == other.ValueOnDevice &&
               AffectsFitting == other.AffectsFitting &&
               HasMultipleSizes == other.HasMultipleSizes &&
               SupportsMultipleTubeLengths == other.SupportsMultipleTubeLengths;
    }

    public override int GetHashCode()
    {
        // Hashes exactly the six fields Equals compares, so equal ear pieces share a hash. Editing
        // any of them while the item is a set or dictionary key strands it.
        return HashCode.Combine(PropertyId, NameId, ValueOnDevice, AffectsFitting,HasMultipleSizes,SupportsMultipleTubeLengths);
    }

    public static bool operator ==(EarPiece? left, EarPiece? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(EarPiece? left, EarPiece? right)
    {
        return !(left == right);
    }
    #endregion       
}
