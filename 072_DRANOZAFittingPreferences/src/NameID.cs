using System.Xml.Serialization;

namespace DRANOZA.Fitting.Preferences;

/// <summary>
/// Class describing the Name with ID and DefaultValue
/// </summary>
public class NameID : IEquatable<NameID>
{
    /// <summary>
    /// Gets or sets the ID of the XML element.
    /// </summary>
    [XmlAttribute("ID")]
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the default value.
    /// </summary>
    [XmlAttribute("DefaultValue")]
    public string? DefaultValue { get; set; }

    #region Methods
    /// <summary>
    /// Overrides the equals.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>True / False</returns>
    public override bool Equals(object? obj)
    {
        // Non-NameID objects, including other types, go through the typed overload as null.
        return Equals(obj as NameID);
    }

    /// <summary>
    /// Determines whether the specified other is equal.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>True / False </returns>
    public bool Equals(NameID? other)
    {
        // Identity is the Id alone. DefaultValue plays no part, so two names with the same Id and
        // different defaults are equal.
        return other?.Id == Id;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // Hashes only Id, matching the fields Equals compares.
        return HashCode.Combine(Id);
    }

    /// <summary>
    /// Gets the id as the string representation.
    /// </summary>
    /// <returns>A string that represents this instance.</returns>
    public override string? ToString()
    {
        // Returns null when Id is unset.
        return Id;
    }
    #endregion
}
