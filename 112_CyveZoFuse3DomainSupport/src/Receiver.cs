/*
 * Receiver model whose identity rests only on its short name, full name and Power; its option
 * lists and the chosen ear piece, size and tube length take no part in equality or hashing.
 */
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse3.DomainSupport;

public class Receiver : BaseEntity, IEquatable<Receiver>
{
    public string ShortNameId { get; set; }
    public string FullNameId { get; set; }
    public DeviceConfiguration Power { get; set; }
    public string ImagePath { get; set; }
    public string ImageFileName { get; set; }
    public bool IsRecommended { get; set; }

    public List<EarPiece> EarPieces { get; set; } = [];

    public List<EarPieceSize> EarpieceSizes { get; set; } = [];

    public List<TubeLength> TubeLengths { get; set; } = [];

    public List<FittingRange> FittingRanges { get; set; } = [];

    public List<Specification> Specifications { get; set; } = [];

    public List<ButtonPositions> ButtonPositions { get; set; } = [];

    public EarPiece EarPiece { get; set; }

    public EarPieceSize EarpieceSize { get; set; }

    public TubeLength TubeLength { get; set; }

    /// <summary>
    /// A null or a non-Receiver becomes null through the as cast, so the typed overload returns
    /// false for it.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as Receiver);

    public bool Equals(Receiver other) => other != null &&
                                          ShortNameId == other.ShortNameId &&
                                          FullNameId == other.FullNameId &&
                                          Power == other.Power;

    /// <summary>
    /// Hashes the same three values Equals compares, so equal receivers hash alike in sets and
    /// dictionaries.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(ShortNameId, FullNameId, Power);

    /// <summary>
    /// The default comparer counts two nulls as equal and one null as unequal before calling
    /// Equals.
    /// </summary>
    public static bool operator ==(Receiver left, Receiver right) => EqualityComparer<Receiver>.Default.Equals(left, right);

    public static bool operator !=(Receiver left, Receiver right) => !(left == right);
}
