using System.Xml.Serialization;

using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.Preferences;

/// <summary>
/// Class for deserializing the PreferenceValue.
/// </summary>
public class PreferenceValue : IEquatable<PreferenceValue>
{
    /// <summary>
    /// Gets the name of the found preference in the Name presentation.
    /// </summary>
    [XmlIgnore]
    public string Name => NameId?.Id ?? string.Empty;

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    [XmlAttribute("ID")]
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    [XmlAttribute("Type")]
    public string? Type { get; set; }

    /// <summary>
    /// Gets or sets the base type.
    /// </summary>
    [XmlAttribute("BaseType")]
    public string? BaseType { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [XmlElement("Name")]
    public NameID? NameId { get; set; }

    /// <summary>
    /// Gets or sets the default value.
    /// </summary>
    [XmlAttribute("DefaultValue")]
    public string? DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets the base offsets.
    /// </summary>
    [XmlArray("BaseOffset")]
    [XmlArrayItem(ElementName = "Offset")]
    public List<Offset>? BaseOffset { get; set; }

    /// <summary>
    /// Gets the base type enum.
    /// </summary>
    /// <returns>The type enum.</returns>
    public FittingRuleTypes GetBaseTypeEnum()
    {
        // BaseType must hold a FittingRuleTypes member name (case-sensitive) or a number. Null
        // throws ArgumentNullException, and an unknown name throws ArgumentException.
        // ShouldSerializeBaseType treats null and empty as absent, but this method does not.
        return (FittingRuleTypes)Enum.Parse(typeof(FittingRuleTypes), BaseType!);
    }

    #region Methods
    /// <summary>
    /// Gets the id as string to show in Fitting GUI.
    /// </summary>
    /// <returns>A string that represents this instance.</returns>
    public override string ToString()
    {
        // Never returns null, so display code gets an empty string for a missing Id.
        return Id ?? string.Empty;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    ///   <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as PreferenceValue);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The other object to compare with the current object.</param>
    /// <returns>
    ///   <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(PreferenceValue? other)
    {
        // Identity is the Id alone. Type, BaseType, DefaultValue and BaseOffset are ignored.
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
        return HashCode.Combine(Name, Id);
    }

    /// <summary>
    /// Determines whether the <see cref="BaseType"/> property should be serialized.
    /// </summary>
    /// <returns>True / False</returns>
    public bool ShouldSerializeBaseType()
    {
        // XmlSerializer calls ShouldSerialize<Property> by name. The BaseType attribute is left
        // out when null or empty.
        return !string.IsNullOrEmpty(BaseType);
    }

    /// <summary>
    /// Determines whether the <see cref="BaseOffset"/> property should be serialized.
    /// </summary>
    /// <returns>True / False</returns>
    public bool ShouldSerializeBaseOffset()
    {
        // A null or empty offset list writes no BaseOffset element.
        return BaseOffset is { Count: > 0 };
    }
    #endregion
}
