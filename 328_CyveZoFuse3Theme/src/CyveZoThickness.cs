/*
 * Holds four edge lengths as doubles in left, top, right, bottom order, built from one uniform
 * value or from four values, with value equality over all four fields.
 */
namespace CyveZo.Fuse3.Theme;

using System;

public struct CyveZoThickness : IEquatable<CyveZoThickness>
{
    public double Left { get; set; }
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }

    /// <summary>
    /// Copies the single length to all four edges, so new CyveZoThickness(2) equals new
    /// CyveZoThickness(2, 2, 2, 2).
    /// </summary>
    public CyveZoThickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
    public CyveZoThickness(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public override bool Equals(object obj) => obj is CyveZoThickness other && this.Equals(other);
    /// <summary>
    /// Compares each edge with == and also treats two NaN values as equal, which == alone would
    /// not.
    /// </summary>
    public bool Equals(CyveZoThickness other) => (other.Left == Left || (double.IsNaN(other.Left) && double.IsNaN(Left))) && (other.Top == Top || (double.IsNaN(other.Top) && double.IsNaN(Top))) && (other.Right == Right || (double.IsNaN(other.Right) && double.IsNaN(Right))) && (other.Bottom == Bottom || (double.IsNaN(other.Bottom) && double.IsNaN(Bottom)));
    /// <summary>
    /// Starts at 13, then for each edge multiplies by 7 and adds that edge's hash, in the same
    /// order that Equals compares them.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 13;
        hash = (hash * 7) + this.Left.GetHashCode();
        hash = (hash * 7) + this.Top.GetHashCode();
        hash = (hash * 7) + this.Right.GetHashCode();
        hash = (hash * 7) + this.Bottom.GetHashCode();
        return hash;
    }

    public static bool operator ==(CyveZoThickness left, CyveZoThickness right) => left.Equals(right);
    public static bool operator !=(CyveZoThickness left, CyveZoThickness right) => !(left == right);
}
