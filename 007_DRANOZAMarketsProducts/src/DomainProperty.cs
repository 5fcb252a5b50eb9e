using System;
using System.Collections.Generic;

using System.Diagnostics;

using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products;

/// <summary>
/// Describes a property
/// </summary>
[DebuggerDisplay("{PropertyName,nq}")]
public class DomainProperty : BaseEntity, ICloneable, IEquatable<DomainProperty>
{
    #region Properties

    /// <summary>
    /// The name of the property
    /// </summary>
    public string PropertyName { get; set; } = String.Empty;

    /// <summary>
    /// All the products that use this property (optional)
    /// </summary>
    [JsonIgnore]
    public List<Product> Products { get; set; } = new List<Product>(0);

    /// <summary>
    /// All the features that use this property (optional)
    /// </summary>
    [JsonIgnore]
    public List<Feature> Features { get; set; } = new List<Feature>(0);

    /// <summary>
    /// All the feature values that use this property (optional)
    /// </summary>
    [JsonIgnore]
    public List<FeatureValue> FeatureValues { get; set; } = new List<FeatureValue>(0);


    #endregion

    #region Methods
    /// <summary>
    /// Clone this <see cref="DomainProperty"/>
    /// </summary>
    /// <returns>The <see cref="DomainProperty"/> clone</returns>
    public object Clone()
    {
        // The clone carries Id and PropertyName only. Its Products, Features and FeatureValues
        // lists start empty, so back-links are not copied.
        return new DomainProperty
        {
            Id = Id,
            PropertyName = PropertyName
        };
    }

    /// <summary>
    /// Determine if object is equal to some other object
    /// </summary>
    /// <param name="obj">The other object</param>
    /// <returns>True if we are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as DomainProperty);
    }

    /// <summary>
    /// Is a <see cref="DomainProperty"/> equal to another <see cref="DomainProperty"/>
    /// </summary>
    /// <param name="other">The other object</param>
    /// <returns>True if both <see cref="DomainProperty"/> are equal</returns>
    public bool Equals(DomainProperty? other)
    {
        // Equality is by PropertyName alone, exact and case-sensitive; the three link lists and Id
        // take no part.
        return other is not null &&
               PropertyName == other.PropertyName;
    }

    /// <summary>
    /// Hashes PropertyName only, so the name must stay unchanged while the property is a set or
    /// dictionary key.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(PropertyName);
    }

    /// <summary>
    /// object.Equals(left, right) returns true for the same reference or two nulls and false when
    /// only one is null, before it calls Equals.
    /// </summary>
    public static bool operator ==(DomainProperty? left, DomainProperty? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(DomainProperty? left, DomainProperty? right)
    {
        return !(left == right);
    }
    #endregion    
}
