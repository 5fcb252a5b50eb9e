using System.Xml.Serialization;

using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.Preferences;

/// <summary>
/// Class for deserializing the Preference.
/// </summary>
public class Preference : IEquatable<Preference>
{
    /// <summary>
    /// Gets or sets the ID of the group.
    /// </summary>
    [XmlAttribute("ID")]
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    [XmlAttribute("DefaultValue")]
    public string? Value { get; set; }

    /// <summary>
    /// Gets or sets the edit value.
    /// </summary>
    /// <value>
    /// The edit value.
    /// </value>
    [XmlIgnore]
    public string? EditValue { get; set; }

    /// <summary>
    /// Gets ur sets the last saved value.
    /// </summary>
    [XmlIgnore]
    public string? LastSavedValue { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    [XmlAttribute("Type")]
    public string? Type { get; set; }

    /// <summary>
    /// Gets or sets the preference values.
    /// </summary>
    [XmlArray("Values")]
    [XmlArrayItem(ElementName = "Value")]
    public List<PreferenceValue>? Values { get; set; }

    /// <summary>
    /// Gets the Name from result of a preference lookup.
    /// </summary>
    [XmlIgnore]
    public string Name => NameId?.Id ?? string.Empty;

    /// <summary>
    /// Gets or sets the value of a found a preference lookup.
    /// </summary>
    [XmlElement("Name")]
    public NameID? NameId { get; set; }

    /// <summary>
    /// Gets an indication whetehr the value has changed from last save or load.
    /// </summary>
    public bool IsModified => EditValue != LastSavedValue;

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="Preference"/> class.
    /// </summary>
    public Preference()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Preference"/> class.
    /// </summary>
    /// <param name="sourcePreference">The source preference.</param>
    public Preference(Preference sourcePreference)
    {
        Id = sourcePreference.Id;
        Value = sourcePreference.Value;
        EditValue = sourcePreference.EditValue;
        LastSavedValue = sourcePreference.LastSavedValue;
        Type = sourcePreference.Type;

        // Cloning the list means edits to the copy's values leave the source untouched. A source
        // with no list gives the copy an empty list, not null, and ShouldSerializeValues still
        // omits it.
        Values = sourcePreference.Values != null
            ? Utils.Clone(sourcePreference.Values) as List<PreferenceValue>
            : new();

        // The copy always gets a fresh NameID, even when the source has none. Name still yields an
        // empty string then, because Id stays null.
        NameId = new()
        {
            Id = sourcePreference.NameId?.Id,
            DefaultValue = sourcePreference.NameId?.DefaultValue
        };
    }
    #endregion

    #region Methods
    /// <summary>
    ///  Gets the type enum.
    /// </summary>
    /// <typeparam name="T">The type.</typeparam>
    /// <returns>The enum.</returns>
    public T GetTypeEnum<T>()
    {
        // Type must hold an enum member name (case-sensitive) or a number. Null throws
        // ArgumentNullException, and an unknown name throws ArgumentException.
        return (T)Enum.Parse(typeof(T), Type!);
    }

    /// <summary>
    /// Initializes this instance with the default value.
    /// </summary>
    public void Initialize()
    {
        // Both are set from the loaded default, so IsModified is false until EditValue is changed.
        EditValue = Value;
        LastSavedValue = Value;
    }

    /// <summary>
    /// Gets the preference value.
    /// </summary>
    /// <returns>The preference value.</returns>
    public PreferenceValue? GetPreferenceValue()
    {
        // Matches on Value, not EditValue. Returns null when there is no list or no value with
        // that Id.
        return Values?.FirstOrDefault(pv => pv.Id == Value);
    }

    /// <summary>
    /// Adds the preference value.
    /// </summary>
    /// <param name="preferenceValue">The preference value.</param>
    public void AddPreferenceValue(PreferenceValue preferenceValue)
    {
        // A null argument is ignored without error.
        if (preferenceValue != null)
        {
            // Only the first value added to a missing list becomes the default Value. If the list
            // already exists, even empty, Value is left as it is.
            if (Values == null)
            {
                Values = new List<PreferenceValue>();
                Value = preferenceValue.Id;
            }

            Values.Add(preferenceValue);
        }
    }

    /// <summary>
    /// Determines whether the <see cref="Values"/> property should be serialized.
    /// </summary>
    /// <returns>True / False</returns>
    public bool ShouldSerializeValues()
    {
        // XmlSerializer calls ShouldSerialize<Property> by name. A null or empty list writes no
        // Values element.
        return Values is { Count: > 0 };
    }

    /// <summary>
    /// Overrides the equals.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>True / False</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Preference);
    }

    /// <summary>
    /// Determines whether the specified other is equal.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>True / False</returns>
    public bool Equals(Preference? other)
    {
        // Identity is the Id alone. Value, EditValue, Type and Values are ignored, so an edited
        // copy equals its source.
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
    /// Gets the id as the presentation string.
    /// </summary>
    /// <returns>A string that represents this instance.</returns>
    public override string? ToString()
    {
        return Id;
    }
    #endregion
}
