using System.Xml.Serialization;

namespace DRANOZA.Fitting.Preferences;

/// <summary>
/// Class for deserializing the Offset.
/// </summary>
public class Offset : IEquatable<Offset>
{
    /// <summary>
    /// Gets or sets the Input Level which the Offset should be applied to.
    /// </summary>
    [XmlAttribute("IL")]
    public string? IL { get; set; }

    /// <summary>
    /// Gets or sets the Offset value.
    /// </summary>
    [XmlText]
    public string? Value { get; set; }

    #region Methods
    /// <summary>
    /// Returns a string that represents this instance.
    /// </summary>
    /// <returns>A <see cref="string" /> that represents this instance.</returns>
    public override string ToString()
    {
        // A null part concatenates as empty. For example, IL null with Value "5" gives " 5".
        return IL + " " + Value;
    }

    /// <summary>
    /// Overrides the equals.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>True / False</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Offset);
    }

    /// <summary>
    /// Determines whether the specified other is equal.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>True / False</returns>
    public bool Equals(Offset? other)
    {
        // Both parts are compared as raw strings with ordinal equality. So "3" and "3.0" are
        // different offsets, as are "3" and " 3".
        return other?.Value == Value && other?.IL == IL;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // Uses the same two fields as Equals, so offsets that are equal always hash alike.
        return HashCode.Combine(IL, Value);
    }
    #endregion
}
