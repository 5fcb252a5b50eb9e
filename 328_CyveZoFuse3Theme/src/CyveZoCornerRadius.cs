/*
 * Holds four corner radii as doubles, set from a comma-separated string, from one uniform value or
 * from four values. Two instances compare equal field by field, and a NaN in the same corner on
 * both sides still counts as equal.
 */
namespace CyveZo.Fuse3.Theme;

using System;

public struct CyveZoCornerRadius : IEquatable<CyveZoCornerRadius>
{
    public double TopLeft { get; set; }
    public double TopRight { get; set; }
    public double BottomRight { get; set; }
    public double BottomLeft { get; set; }

    /// <summary>
    /// Reads up to four comma-separated numbers in the order top-left, top-right, bottom-right,
    /// bottom-left. A missing or unparsable entry becomes 0, and entries past the fourth are
    /// ignored, so "4, 8" gives 4, 8, 0, 0.
    /// </summary>
    public CyveZoCornerRadius(string radius)
    {
        // A null string is treated as a single "0", so every corner ends up 0.
        string[] parts = radius?.Split(',') ?? new[] { "0" };

        // TryParse leaves size at 0 when parsing fails, and it reads the number with the current
        // culture's format.
        if (parts.Length > 0) { double.TryParse(parts[0].Trim(), out double size); this.TopLeft = size; }
        else this.TopLeft = 0;

        if (parts.Length > 1) { double.TryParse(parts[1].Trim(), out double size); this.TopRight = size; }
        else this.TopRight = 0;

        if (parts.Length > 2) { double.TryParse(parts[2].Trim(), out double size); this.BottomRight = size; }
        else this.BottomRight = 0;

        if (parts.Length > 3) { double.TryParse(parts[3].Trim(), out double size); this.BottomLeft = size; }
        else this.BottomLeft = 0;
    }

    public CyveZoCornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }

    public CyveZoCornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
    {
        TopLeft = topLeft;
        TopRight = topRight;
        BottomRight = bottomRight;
        BottomLeft = bottomLeft;
    }

    public override bool Equals(object obj) => obj is CyveZoCornerRadius other && this.Equals(other);
    /// <summary>
    /// NaN never equals itself with ==, so each pair of fields also counts as equal when both sides
    /// are NaN.
    /// </summary>
    public bool Equals(CyveZoCornerRadius other) => (other.TopLeft == TopLeft || (double.IsNaN(other.TopLeft) && double.IsNaN(TopLeft))) && (other.TopRight == TopRight || (double.IsNaN(other.TopRight) && double.IsNaN(TopRight))) && (other.BottomRight == BottomRight || (double.IsNaN(other.BottomRight) && double.IsNaN(BottomRight))) && (other.BottomLeft == BottomLeft || (double.IsNaN(other.BottomLeft) && double.IsNaN(BottomLeft)));
    public override int GetHashCode()
    {
        int hash = 13;
        hash = (hash * 7) + this.TopLeft.GetHashCode();
        hash = (hash * 7) + this.TopRight.GetHashCode();
        hash = (hash * 7) + this.BottomRight.GetHashCode();
        hash = (hash * 7) + this.BottomLeft.GetHashCode();
        return hash;
    }

    public static bool operator ==(CyveZoCornerRadius left, CyveZoCornerRadius right) => left.Equals(right);
    public static bool operator !=(CyveZoCornerRadius left, CyveZoCornerRadius right) => !(left == right);
}
