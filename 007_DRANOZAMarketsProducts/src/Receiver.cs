/*
 * Describes a receiver by short and full name ids and its Power configuration. It holds lists of
 * ear pieces, sizes, tube lengths, fitting ranges, specifications and button positions, plus
 * single EarPiece, EarpieceSize and TubeLength values beside those lists. Equality and the hash
 * use ShortNameId, FullNameId and Power only. Products and Product link to products and are
 * excluded from JSON.
 */
using CyveZo.XPlatform.BleIdentifier;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products;

[DebuggerDisplay("{Power,nq}")]
public class Receiver : BaseEntity, IEquatable<Receiver?>, ICloneable
{
    public string ShortNameId { get; set; }
    public string FullNameId { get; set; }
    public DeviceConfiguration Power { get; set; }
    public List<EarPiece> EarPieces { get; set; } = new();
    public List<EarPieceSize> EarpieceSizes { get; set; } = new();
    public List<TubeLength> TubeLengths { get; set; } = new();
    public string ImagePath { get; set; }
    public string ImageFileName { get; set; }
    /// <summary>
    /// Not part of equality, so two receivers that differ only in this flag are equal.
    /// </summary>
    public bool IsRecommended { get; set; }
    public EarPiece? EarPiece { get; set; } = null;
    public EarPieceSize EarpieceSize { get; set; }
    public TubeLength? TubeLength { get; set; } = null;
    public List<FittingRange> FittingRanges { get; set; } = new();
    public List<Specification> Specifications { get; set; } = new();
    public List<ButtonPosition> ButtonPositions { get; set; } = new();

    [JsonIgnore]
    public List<Product> Products { get; set; } = new();
    
    [JsonIgnore]
    public Product Product { get; set; } = null;
    public override bool Equals(object? obj)
    {
        return Equals(obj as Receiver);
    }

    public bool Equals(Receiver? other)
    {
        // The type pattern rejects null, so a null other returns false.
        return other is Receiver r &&
               r.ShortNameId == this.ShortNameId &&
               r.FullNameId == this.FullNameId &&
               r.Power == this.Power;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(ShortNameId, FullNameId, Power);
    }

    public static bool operator ==(Receiver? left, Receiver? right)
    {
        return EqualityComparer<Receiver>.Default.Equals(left, right);
    }

    public static bool operator !=(Receiver? left, Receiver? right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Shallow copy: every list, plus the EarPiece and TubeLength references, is shared with the
    /// source. Products stays a new empty list and Product is left null.
    /// </summary>
    public object Clone()
    {
        return new Receiver { Id = Id, ShortNameId = ShortNameId, FullNameId = FullNameId, Power = Power, ImagePath = ImagePath, ImageFileName = ImageFileName, IsRecommended = IsRecommended, EarPieces = EarPieces, EarPiece = this.EarPiece, EarpieceSizes = EarpieceSizes, EarpieceSize = EarpieceSize, TubeLengths = TubeLengths, TubeLength = this.TubeLength, FittingRanges = FittingRanges, Specifications = Specifications, ButtonPositions = ButtonPositions };
    }
}
