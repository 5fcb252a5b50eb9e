using System;

using System.Diagnostics;

using System.Text.Json.Serialization;

using System.Collections.Generic;

namespace DRANOZA.Markets.Products;

/// <summary>
/// Button position and type (if any) for a receiver
/// </summary>
[DebuggerDisplay("StartX: {StartX,nq} StartY: {StartY,nq} EndX: {EndX,nq} EndY: {EndY,nq}")]
public class ButtonPosition : BaseEntity, ICloneable, IEquatable<ButtonPosition>
{
    #region Properties

    /// <summary>
    /// The X-coordinate for the starting point of the touch area being covered by the button
    /// </summary>
    public double StartX { get; set; }

    /// <summary>
    /// The Y-coordinate for the starting point of the touch area being covered by the button
    /// </summary>
    public double StartY { get; set; }

    /// <summary>
    /// The X-coordinate for the ending point of the touch area being covered by the button
    /// </summary>
    public double EndX { get; set; }

    /// <summary>
    /// The Y-coordinate for the ending point of the touch area being covered by the button
    /// </summary>
    public double EndY { get; set; }

    /// <summary>
    /// The button type - Can be a single button "o" or both buttons "om"
    /// </summary>
    public string ButtonType { get; set; } = String.Empty;

    [JsonIgnore]
    /// <summary>
    /// The receivers this button position is assigned to
    /// </summary>
    public List<Receiver> Receivers { get; set; } = new List<Receiver>();

    #endregion

    public override bool Equals(object? obj)
    {
        return Equals(obj as ButtonPosition);
    }

    public bool Equals(ButtonPosition? other)
    {
        // Coordinates compare with exact double ==, so values that differ only by rounding are
        // unequal and a NaN coordinate never matches. ButtonType compares case-sensitively, so "o"
        // and "O" differ.
        return other is not null &&

               StartX == other.StartX &&
               StartY == other.StartY &&
               EndX == other.EndX &&
               EndY == other.EndY &&
               ButtonType == other.ButtonType;
    }

    public static bool operator ==(ButtonPosition? left, ButtonPosition? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(ButtonPosition? left, ButtonPosition? right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public object Clone()
    {
        // The copy has Id, all four coordinates and the type, but an empty Receivers list.
        return new ButtonPosition
        {
            Id = Id,
            StartX = StartX,
            StartY = StartY,
            EndX = EndX,
            EndY = EndY,
            ButtonType = ButtonType
        };
    }

    public override int GetHashCode()
    {
        // Hashes the same five fields Equals compares, so equal positions always share a hash.
        return HashCode.Combine(StartX, StartY, EndX, EndY, ButtonType);
    }
}
